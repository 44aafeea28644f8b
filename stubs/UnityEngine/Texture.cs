// Stand-in for the Unity engine: Texture, Texture2D, RenderTexture, their enums and ImageConversion; sizes and settings are kept, nothing draws.
namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum RenderTextureReadWrite { Default, Linear }
    public enum FilterMode { Point, Bilinear }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public float mipMapBias { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        internal Texture2D() : this(32, 32) { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// Format, mip chain and linear are ignored here; in Unity they set the texture's format
        /// and mip levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear = false) : this(width, height) { }

        public Color[] GetPixels() => (Color[])(pixels ??= new Color[width * height]).Clone();
        public void SetPixels(Color[] colors) => SetPixels(0, 0, width, height, colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            pixels ??= new Color[width * height];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
        }
        /// <summary>Nothing is rendered, so nothing is read: the pixels stay as they are.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
        internal bool Reinitialize(int width, int height) { this.width = width; this.height = height; pixels = null; return true; }
    }

    public static class ImageConversion
    {
        /// <summary>Takes the size from a PNG (IHDR) or JPEG (SOF) header; the pixels stay blank.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            int Be(int i, int n) { int v = 0; for (int k = 0; k < n; k++) v = v << 8 | data[i + k]; return v; }
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
                return tex.Reinitialize(Be(16, 4), Be(20, 4));
            for (int i = 2; data[0] == 0xFF && data[1] == 0xD8 && i + 9 < data.Length && data[i] == 0xFF; i += 2 + Be(i + 2, 2))
            {
                int m = data[i + 1];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    return tex.Reinitialize(Be(i + 7, 2), Be(i + 5, 2));
            }
            return false;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }

        /// <summary>
        /// This always makes a new texture and ignores format and read/write; Unity may hand back a
        /// pooled one of the same description.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0,
            RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
            => new RenderTexture(width, height, depthBuffer);

        public static void ReleaseTemporary(RenderTexture temp) { }
        public void DiscardContents() { }
    }
}
