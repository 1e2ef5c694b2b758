using System;
using System.Collections.Generic;
using System.Reflection;
using DranoNex.ScreenshotCreator;
using UnityEngine;
using Xunit;

// One class: the utility and the stand-in keep static state, so these tests must not run in parallel.
public class ScreenshotUtilityTests : IDisposable
{
    /// <summary>
    /// Blue's alpha of 0.5 lets a test tell kept alpha from dropped alpha, which reads as 1.
    /// </summary>
    static readonly Color Blue = new Color(0f, 0f, 1f, 0.5f), Red = new Color(1f, 0f, 0f, 1f), Green = new Color(0f, 1f, 0f, 1f);

    static Camera AddCamera(float depth, Rect rect, Color color)
    {
        var camera = new GameObject("Camera").AddComponent<Camera>();
        camera.depth = depth;
        camera.rect = rect;
        camera.backgroundColor = color;
        return camera;
    }

    public void Dispose()
    {
        // FindObjectsOfType returns a copied array, so destroying objects inside the loop does not
        // change what is being enumerated.
        foreach (var gameObject in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
            UnityEngine.Object.DestroyImmediate(gameObject);
        // Back to 0, which the anti-aliasing test expects to be read as 1.
        QualitySettings.antiAliasing = 0;
    }

    [Fact]
    public void SceneCaptureDrawsLowestDepthFullThenOthersInDepthOrder()
    {
        var top = AddCamera(2f, new Rect(0.5f, 0.5f, 0.5f, 0.5f), Green);
        var overlay = AddCamera(1f, new Rect(0.5f, 0f, 0.5f, 1f), Red);
        var lowest = AddCamera(-1f, new Rect(0f, 0f, 0.5f, 0.5f), Blue);

        // A 4x2 size with scale 2 gives the 8x4 texture checked next.
        var tex = ScreenshotUtility.RenderCamera(4, 2, 2, false, true);

        Assert.Equal((8, 4), (tex.width, tex.height));
        // The top-left pixel lies outside the lowest camera's bottom-left rect, so it is blue only
        // if that camera is drawn over the whole frame.
        Assert.Equal(Blue, tex.GetPixel(0, 3));
        // Bottom-right is outside the green top-right quarter, so the red overlay shows there,
        // while green at top-right shows the depth 2 camera was drawn last.
        Assert.Equal(Red, tex.GetPixel(7, 0));
        Assert.Equal(Green, tex.GetPixel(7, 3));
        // The full-frame draw must not leave the rect changed, and target textures and the busy
        // flag must be reset too.
        Assert.Equal(new Rect(0f, 0f, 0.5f, 0.5f), lowest.rect);
        Assert.All(new[] { top, overlay, lowest }, c => Assert.Null(c.targetTexture));
        Assert.False(ScreenshotUtility.busyTakingScreenshot);
    }

    [Fact]
    public void SceneCaptureWithoutCameraGivesNull()
    {
        // The only camera is inactive, so no camera is found.
        AddCamera(0f, new Rect(0f, 0f, 1f, 1f), Blue).gameObject.SetActive(false);

        Assert.Null(ScreenshotUtility.RenderCamera(4, 2, 1, false, true));
    }

    [Fact]
    public void ChosenCameraSkipsNullAndInactiveOverlaysAndPutsTargetsBack()
    {
        // Depth 5 is higher than the overlay's, yet the chosen camera is drawn first and covered
        // by the overlay.
        var chosen = AddCamera(5f, new Rect(0f, 0f, 0.5f, 0.5f), Blue);
        var overlay = AddCamera(0f, new Rect(0f, 0f, 0.5f, 1f), Red);
        var inactive = AddCamera(1f, new Rect(0f, 0f, 1f, 1f), Green);
        inactive.gameObject.SetActive(false);
        var ownTarget = new RenderTexture(1, 1, 0, RenderTextureFormat.ARGB32);
        // Both start with their own target, which must be put back afterwards.
        chosen.targetTexture = overlay.targetTexture = ownTarget;

        var tex = ScreenshotUtility.RenderCamera(chosen, new List<Camera> { inactive, null, overlay }, 4, 4, 1, false, true);

        // Top-left is in the red overlay's left half, and top-right shows the chosen camera's blue
        // drawn over the whole frame.
        Assert.Equal(Red, tex.GetPixel(0, 3));
        Assert.Equal(Blue, tex.GetPixel(3, 3));
        Assert.Same(ownTarget, chosen.targetTexture);
        Assert.Same(ownTarget, overlay.targetTexture);
        Assert.Equal(new Rect(0f, 0f, 0.5f, 0.5f), chosen.rect);
    }

    [Fact]
    public void AlphaIsKeptOrDropped()
    {
        var camera = AddCamera(0f, new Rect(0f, 0f, 1f, 1f), Blue);

        Assert.Equal(0.5f, ScreenshotUtility.RenderCamera(camera, null, 2, 2, 1, false, true).GetPixel(1, 1).a);
        Assert.Equal(1f, ScreenshotUtility.RenderCamera(camera, null, 2, 2, 1, false, false).GetPixel(1, 1).a);
    }

    [Fact]
    public void FailedCreateGivesNullAndClearsBusyThenNextCaptureWorks()
    {
        var camera = AddCamera(0f, new Rect(0f, 0f, 1f, 1f), Blue);

        Assert.Null(ScreenshotUtility.RenderCamera(camera, null, 4, 2, 0, false, true));
        Assert.False(ScreenshotUtility.busyTakingScreenshot);
        Assert.Equal(Blue, ScreenshotUtility.RenderCamera(camera, null, 4, 2, 1, false, true).GetPixel(3, 1));
    }

    [Fact]
    public void AntiAliasingComesFromQualitySettingsWithZeroAsOneAndReplacedTexturesAreReleased()
    {
        var camera = AddCamera(0f, new Rect(0f, 0f, 1f, 1f), Blue);
        // Reads private static fields of the utility by reflection.
        RenderTexture Texture(string name) =>
            (RenderTexture)typeof(ScreenshotUtility).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        int Capture(bool useAntiAliasing)
        {
            ScreenshotUtility.RenderCamera(camera, null, 2, 2, 1, useAntiAliasing, true);
            return Texture("renderTexture").antiAliasing;
        }

        // QualitySettings starts at 0 and is read as 1.
        Assert.Equal(1, Capture(true));
        var replaced = new[] { Texture("renderTexture"), Texture("renderTextureBlitDestinationTexture") };
        QualitySettings.antiAliasing = 4;
        Assert.Equal(4, Capture(true));
        // The textures from the first capture were replaced and released.
        Assert.All(replaced, old => Assert.False(old.IsCreated()));
        // With anti-aliasing off, the value is 1 even though the setting is 4.
        Assert.Equal(1, Capture(false));
    }
}
