/*
 * Turns an Aseprite file into one shared texture plus sprites. Each frame or cel first becomes a
 * part holding its key, its size and its pixels. In frame mode, the visible layers of a frame are
 * flattened in ascending layer index, so higher-index layers are drawn on top. The parts are then
 * copied side by side into an RGBA32 texture with point filtering. A second pass creates a sprite
 * over each part's column range, and it must walk the parts in the same order as the copy.
 */
using System.Collections.Generic;
using System.Linq;
using Aseprite;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// Packs an Aseprite file into one texture, left to right: one sprite per frame (the visible
    /// layers drawn over each other), or one per cel in layer mode.
    /// </summary>
    public static class AtlasGenerator
    {
        public class Atlas
        {
            /// <summary>
            /// Keyed by Frame, or by Cel in layer mode.
            /// </summary>
            public Dictionary<object, Sprite> sprites = new Dictionary<object, Sprite>();
            public Texture2D texture;
        }

        public static Atlas GenerateAtlas(ASEFile file, Vector2 pivot, int pixelsPerUnit, bool importLayersMode, Vector4 border = default)
        {
            // Each entry: its key, size and pixels (row-major, top row first).
            var parts = new List<(object key, int w, int h, Color[] pixels)>();
            foreach (var frame in file.frames)
            {
                if (importLayersMode)
                {
                    foreach (var cel in frame.cels.Values)
                        parts.Add((cel, cel.width, cel.height, cel.colorBuffer));
                    continue;
                }
                var pixels = new Color[file.width * file.height];
                foreach (var layer in file.layers.Where(x => x.visible).OrderBy(x => x.index))
                {
                    // A layer with no cel in this frame adds nothing to the flattened image.
                    var cel = frame.cels.TryGetValue(layer.index);
                    if (cel == null) continue;
                    for (int y = 0; y < cel.height; y++)
                        for (int x = 0; x < cel.width; x++)
                        {
                            int px = cel.x + x, py = cel.y + y;
                            // Cels may reach past the canvas, and those pixels are dropped.
                            if (px < 0 || py < 0 || px >= file.width || py >= file.height) continue;
                            var src = cel.colorBuffer[y * cel.width + x];
                            var dst = pixels[py * file.width + px];
                            // Alpha blending of the source over the destination: a
                            // half-transparent red over opaque white gives colour (1, 0.5, 0.5)
                            // and alpha 0.5 + 1 × 0.5 = 1.
                            pixels[py * file.width + px] = Color.Lerp(dst, new Color(src.r, src.g, src.b, 1), src.a).SetA(src.a + dst.a * (1 - src.a));
                        }
                }
                parts.Add((frame, file.width, file.height, pixels));
            }

            // The width is the sum of the part widths, and the height is that of the tallest part;
            // for example, three 32×32 frames give 96×32, and a file with no parts still gives a
            // 1×1 texture.
            int width = Mathf.Max(1, parts.Sum(x => x.w)), height = Mathf.Max(1, parts.Select(x => x.h).DefaultIfEmpty(1).Max());
            var atlasPixels = new Color[width * height];
            int left = 0;
            foreach (var part in parts)
            {
                // Texture rows count from the bottom.
                for (int y = 0; y < part.h; y++)
                    for (int x = 0; x < part.w; x++)
                        atlasPixels[(part.h - 1 - y) * width + left + x] = part.pixels[y * part.w + x];
                left += part.w;
            }
            var atlas = new Atlas { texture = new Texture2D(width, height, TextureFormat.RGBA32, false, false) };
            atlas.texture.SetPixels(atlasPixels);
            atlas.texture.filterMode = FilterMode.Point;
            atlas.texture.Apply();
            // Restarting at zero makes each sprite rect match the columns its part was copied to.
            left = 0;
            foreach (var part in parts)
            {
                // Rects start at row 0, which is where the flipped copy placed each part, so
                // shorter parts sit at the bottom.
                atlas.sprites[part.key] = Sprite.Create(atlas.texture, new Rect(left, 0, part.w, part.h), pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, border);
                left += part.w;
            }
            return atlas;
        }
    }
}
