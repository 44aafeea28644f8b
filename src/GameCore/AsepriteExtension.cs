/*
 * Turns a parsed Aseprite file into Unity textures and flips its coordinates so y counts from the
 * bottom. Each texture is canvas-sized and cleared, then filled from the first cel of one frame;
 * frames without cels give no texture. FlipY changes the file in place, reversing each cel's pixel
 * rows and mirroring cel and slice positions, so it should run once, before textures are built.
 */
using System.Collections.Generic;
using System.Linq;
using Aseprite;
namespace GameCore
{
    public static class AsepriteExtension
    {
        /// <summary>
        /// Frames with no cels are skipped, so the n-th texture yielded is not always frame n.
        /// </summary>
        public static IEnumerable<UnityEngine.Texture2D> CreateTextures(this ASEFile ase)
        {
            for (int i = 0; i < ase.frames.Count; i++)
                if (ase.frames[i].cels.Count > 0)
                    yield return ase.CreateTexture(i);
        }

        public static UnityEngine.Texture2D CreateTexture(this ASEFile ase, int frameIndex = 0)
        {
            var frame = ase.frames.ElementAtOrDefault(frameIndex);
            if (frame == null || frame.cels.Count == 0) return null;
            // Only the first cel in the frame's collection is drawn; any further cels are ignored.
            var cel = frame.cels.Values.FirstOrDefault();
            var rect = new UnityEngine.Rect(cel.x, cel.y, cel.width, cel.height);
            rect = rect.Clamp(new UnityEngine.Rect(0, 0, ase.width, ase.height));
            var tex = new UnityEngine.Texture2D(ase.width, ase.height, UnityEngine.TextureFormat.ARGB32, false, false);
            var colors = cel.colorBuffer;
            if (rect.width != cel.width || rect.height != cel.height)
            {
                // Only the part of the cel inside the canvas is copied, row by row.
                colors = new UnityEngine.Color[(int)rect.width * (int)rect.height];
                for (int y = 0; y < (int)rect.height; y++)
                    System.Array.Copy(cel.colorBuffer, ((int)rect.y - cel.y + y) * cel.width + (int)rect.x - cel.x, colors, y * (int)rect.width, (int)rect.width);
            }
            // The whole texture is cleared first so pixels outside the cel stay transparent.
            tex.SetPixels(UnityEngine.Color.clear);
            tex.SetPixels((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height, colors);
            tex.filterMode = UnityEngine.FilterMode.Point;
            tex.Apply();
            return tex;
        }

        public static void FlipY(this ASEFile ase)
        {
            foreach (var frame in ase.frames)
            {
                foreach (var cel in frame.cels.Values)
                {
                    cel.colorBuffer = FlipY(cel.colorBuffer, cel.width);
                    // Mirrors the cel's top edge: on a canvas 32 high, a cel at y 4 with height 8
                    // moves to 32 - 4 - 8 = 20.
                    cel.y = ase.height - cel.y - cel.height;
                }
                foreach (var slice in frame.slices)
                {
                    foreach (var key in slice.keys)
                    {
                        if (key.bounds != null)
                        {
                            key.bounds.y = ase.height - key.bounds.y - key.bounds.h;
                        }
                        if (key.pivot != null)
                        {
                            // The pivot is relative to the slice bounds, so it is mirrored within
                            // their height rather than the canvas.
                            key.pivot.y = key.bounds.h - key.pivot.y;
                        }
                    }
                }
            }
        }

        public static UnityEngine.Color[] FlipY(UnityEngine.Color[] data, int width)
        {
            if (data == null) return null;
            var c = UnityEngine.Color.clear;
            // Swaps row i with row height-1-i in place and returns the same array; with width 3
            // and 12 entries, rows 0 and 3 swap and rows 1 and 2 swap, and an odd middle row stays
            // put.
            var height = data.Length / width;
            for (int i = 0; i < data.Length / width / 2; i++)
            {
                for (int j = 0; j < width; ++j)
                {
                    var first = (i * width) + j;
                    var second = (((height - i - 1) * width)) + j;
                    c = data[first];
                    data[first] = data[second];
                    data[second] = c;
                }
            }
            return data;
        }
    }
}
