/*
 * Sets up three cameras and prints the size and three corner pixels of two captures: one of the
 * whole scene, and one from a chosen camera with extra cameras drawn after it.
 */
using System;
using System.Collections.Generic;
using DranoNex.ScreenshotCreator;
using UnityEngine;

// A game's part: three cameras, then both captures.
var main = new GameObject("Main").AddComponent<Camera>();
main.depth = 0f;
main.rect = new Rect(0f, 0f, 0.5f, 1f);
main.backgroundColor = new Color(0f, 0f, 1f, 0.5f);

var overlay = new GameObject("Overlay").AddComponent<Camera>();
overlay.depth = 1f;
overlay.rect = new Rect(0.5f, 0.5f, 0.5f, 0.5f);
overlay.backgroundColor = new Color(1f, 0f, 0f, 1f);

var hidden = new GameObject("Hidden").AddComponent<Camera>();
hidden.depth = 2f;
hidden.backgroundColor = new Color(0f, 1f, 0f, 1f);
// Inactive, so the scene capture leaves it out and the chosen-camera capture skips it.
hidden.gameObject.SetActive(false);

Print("Scene, alpha kept", ScreenshotUtility.RenderCamera(4, 2, 2, true, true));
Print("Overlay camera first, then Main; alpha dropped",
    ScreenshotUtility.RenderCamera(overlay, new List<Camera> { main, hidden, null }, 4, 2, 2, false, false));

// Rows count from the bottom, so y = height - 1 is the top row.
static void Print(string title, Texture2D tex)
{
    Console.WriteLine($"{title}: {tex.width}x{tex.height}");
    Console.WriteLine($"  bottom-left (0,0): {tex.GetPixel(0, 0)}");
    Console.WriteLine($"  bottom-right ({tex.width - 1},0): {tex.GetPixel(tex.width - 1, 0)}");
    Console.WriteLine($"  top-right ({tex.width - 1},{tex.height - 1}): {tex.GetPixel(tex.width - 1, tex.height - 1)}");
}
