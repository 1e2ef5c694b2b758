using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace DranoNex.ScreenshotCreator
{
    // It sets about doing the same thing Camera.Render renders to the Game View (this can include post processing if it's applied to the camera)
    // but it renders it to a Texture2D
    public static class ScreenshotUtility
    {
        private static RenderTexture renderTexture = null;
        private static RenderTexture renderTextureBlitDestinationTexture = null;
        private static bool _busyTakingScreenshot = false;
        private static int renderTextureAntiAliasing = -1;

        public static bool busyTakingScreenshot
        {
            get { return _busyTakingScreenshot; }
        }

        public static Texture2D RenderCamera(int width, int height, int scale, bool useAntiAliasing, bool allowAlphaChannel)
        {
            //Find and sort all cameras
            var cameras = new List<Camera>();
            foreach (UnityEngine.Object cam in UnityEngine.Object.FindObjectsOfType(typeof(Camera)))
                cameras.Add(cam as Camera);

            //If no camera is found, this script serves no purpose, return
            if (cameras.Count < 1)
                return null;

            //Sort the cameras by depth
            cameras = cameras.OrderBy(o => o.depth).ToList();

            // The lowest-depth camera draws first, and the others then draw over it in ascending
            // depth order.
            //Obtain the primary camera (the one with the lowest depth), then remove it from the cameras list.
            var primaryCamera = cameras[0];
            cameras.RemoveAt(0);

            return RenderCamera(primaryCamera, cameras, width, height, scale, useAntiAliasing, allowAlphaChannel);
        }

        public static Texture2D RenderCamera(Camera camera, List<Camera> secondaryCameras, int width, int height, int scale, bool useAntiAliasing, bool allowAlphaChannel)
        {
            // The busy flag only covers this synchronous call; it is never true between calls.
            _busyTakingScreenshot = true;

            //How much of the target this camera is rendering to...
            Rect captureRatio = new Rect(0f, 0f, 1f, 1f);

            // Calculations are based on the target texture size (note that 'scale' uniformly scales the texture)
            // The output is the requested size multiplied by scale; for example 1920x1080 at scale
            // 2 gives a 3840x2160 texture.
            int aaWidth = width * scale;
            int aaHeight = height * scale;
            // With anti-aliasing on, a quality setting of 0 becomes 1, i.e. a single sample; -1
            // marks it off, so switching the option forces a rebuild below.
            int antiAliasing = useAntiAliasing ? QualitySettings.antiAliasing > 0 ? QualitySettings.antiAliasing : 1 : -1; //Use the project quality settings if above 0, else 1x; -1 when anti-aliasing is not used

            // Both textures are recreated whenever the size or anti-aliasing level changes, since
            // a created render texture keeps the settings it was made with; the old ones are
            // released first so their GPU memory is not leaked.
            if (renderTexture == null || renderTexture.width != aaWidth || renderTexture.height != aaHeight || renderTextureAntiAliasing != antiAliasing)
            {
                if (renderTexture != null)
                {
                    renderTexture.Release();
                    renderTextureBlitDestinationTexture.Release();
                }
                renderTexture = new RenderTexture(aaWidth, aaHeight, 32, RenderTextureFormat.ARGB32);
                renderTextureBlitDestinationTexture = new RenderTexture(aaWidth, aaHeight, 32, RenderTextureFormat.ARGB32);
            }

            //Wasn't created, but needs to be. Create the render texture
            if(renderTexture.IsCreated() == false)
            {
                //Anti-aliasing is in use, set it's value if it's found
                if(useAntiAliasing == true)
                {
                    // The antiAliasing property is set by reflection and only when it exists; if
                    // it is absent, the texture is created without anti-aliasing.
                    PropertyInfo pInfo = renderTexture.GetType().GetProperty("antiAliasing");
                    if(pInfo != null)
                    {
                        // This must happen before Create, because anti-aliasing cannot be changed
                        // on a texture that is already created.
                        pInfo.SetValue(renderTexture, antiAliasing, null);
                    }
                }

                //Attempt to create the texture, this will fail if the settings are wrong, so check and handle it
                try
                {
                    // Every early return clears the busy flag first, or busyTakingScreenshot would
                    // stay true after a failed capture.
                    if (renderTexture.Create() == false)
                    {
                        _busyTakingScreenshot = false;
                        return null;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    _busyTakingScreenshot = false;
                    return null;
                }

                //Created, set the anti-aliasing value
                renderTextureAntiAliasing = antiAliasing;
            }

            // Without alpha, RGB24 drops the transparency rendered into the ARGB32 render texture.
            var tex = new Texture2D(renderTexture.width, renderTexture.height, allowAlphaChannel ? TextureFormat.ARGB32 : TextureFormat.RGB24, false);

            //Render the image
            // Get the camera target texture & viewport rectangle.
            var     prevCameraTargetTexture = camera.targetTexture;
            Rect    prevCameraRect          = camera.rect;

            // Adjust camera to take screenshot.
            camera.targetTexture    = renderTexture;
            // Forcing the full rect makes the primary camera fill the whole texture even if it
            // normally draws to part of the screen.
            camera.rect             = captureRatio;

            // Render the camera's view.
            camera.RenderDontRestore();

            //Get the render texture ready
            RenderTexture.active = renderTexture;

            if (secondaryCameras != null)
            {
                foreach (Camera cam in secondaryCameras)
                {
                    // Null or inactive secondary cameras are skipped, and each one gets its own
                    // target texture back after it renders.
                    if (cam == null || cam.gameObject.activeInHierarchy == false)
                        continue;

                    var prevSecondaryCameraTargetTexture = cam.targetTexture;

                    cam.targetTexture = renderTexture;
                    cam.RenderDontRestore();

                    cam.targetTexture = prevSecondaryCameraTargetTexture;
                }
            }

            // The blit copies into a second texture while renderTexture stays active, so the later
            // ReadPixels reads renderTexture, not the blit destination.
            Graphics.Blit(renderTexture, renderTextureBlitDestinationTexture);

            // Read pixels from screen.
            tex.ReadPixels(new Rect(0f, 0f, tex.width, tex.height), 0, 0, false);

            // Release render texture.
            RenderTexture.active = null;

            // Restore camera state
            camera.targetTexture    = prevCameraTargetTexture;
            camera.rect             = prevCameraRect;

            //Done taking screenshot
            _busyTakingScreenshot = false;

            return tex;
        }
    }
}
