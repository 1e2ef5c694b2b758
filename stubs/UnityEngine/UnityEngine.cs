// A plain stand-in for the Unity engine, so that the screenshot utility builds and runs without it.
// It holds only the members the utility calls and the few a script uses to set a scene up and read
// the result. Unity is not rebuilt: a camera "renders" by filling the part of its target texture
// that its rect covers with its background colour, and that is the whole renderer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> liveObjects = new List<Object>();

        protected Object() { liveObjects.Add(this); }

        // Like Unity, components of inactive game objects are left out.
        public static Object[] FindObjectsOfType(Type type) =>
            liveObjects.Where(o => type.IsInstanceOfType(o) && (!(o is Component c) || c.gameObject.activeInHierarchy)).ToArray();

        public static void DestroyImmediate(Object obj)
        {
            liveObjects.Remove(obj);
            if (obj is GameObject gameObject)
                liveObjects.RemoveAll(o => o is Component c && c.gameObject == gameObject);
        }
    }

    public class GameObject : Object
    {
        private bool active = true;

        public GameObject(string name) { this.name = name; }

        public string name { get; }
        public bool activeInHierarchy => active;

        public void SetActive(bool value) { active = value; }

        public T AddComponent<T>() where T : Component, new() => new T { gameObject = this };
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Camera : Component
    {
        public float depth { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }
        public Color backgroundColor { get; set; }

        public void RenderDontRestore()
        {
            var target = targetTexture;
            if (target == null)
                return;
            int left = Pixel(rect.x, target.width), right = Pixel(rect.x + rect.width, target.width);
            int bottom = Pixel(rect.y, target.height), top = Pixel(rect.y + rect.height, target.height);
            for (int y = bottom; y < top; y++)
                for (int x = left; x < right; x++)
                    target.pixels[y * target.width + x] = backgroundColor;
        }

        private static int Pixel(float viewport, int size) => Math.Max(0, Math.Min(size, (int)Math.Round(viewport * size)));
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public enum TextureFormat { ARGB32, RGB24 }

    public enum RenderTextureFormat { ARGB32 }

    // Every texture holds its pixels, row by row from the bottom.
    public class Texture : Object
    {
        internal readonly Color[] pixels;

        internal Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[Math.Max(0, width) * Math.Max(0, height)];
        }

        public int width { get; }
        public int height { get; }
    }

    public class RenderTexture : Texture
    {
        private bool created;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : base(width, height) { }

        public static RenderTexture active { get; set; }
        public int antiAliasing { get; set; } = 1;

        public bool IsCreated() => created;

        public bool Create() => created = width >= 1 && height >= 1;

        public void Release() { created = false; }
    }

    public class Texture2D : Texture
    {
        private readonly TextureFormat format;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height) { format = textureFormat; }

        // Copies from RenderTexture.active; RGB24 has no alpha, so it reads back as 1.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    var color = from.pixels[((int)source.y + y) * from.width + (int)source.x + x];
                    if (format == TextureFormat.RGB24)
                        color.a = 1f;
                    pixels[(destY + y) * width + destX + x] = color;
                }
        }

        public Color GetPixel(int x, int y) => pixels[y * width + x];
    }

    public static class Graphics
    {
        // Like Unity, a destination that is not created yet is created on use.
        public static void Blit(Texture source, RenderTexture dest)
        {
            dest.Create();
            Array.Copy(source.pixels, dest.pixels, source.pixels.Length);
        }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
    }

    public static class Debug
    {
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }
}
