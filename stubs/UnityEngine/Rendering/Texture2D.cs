// Stand-in for UnityEngine.Texture2D: a texture with a real pixel array.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private readonly Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors)
        {
            colors.CopyTo(pixels, 0);
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        /// <summary>Fills the pixels from raw RGBA32 bytes, row by row.</summary>
        public void LoadRawTextureData(byte[] data)
        {
            for (int i = 0; i < pixels.Length && i * 4 + 3 < data.Length; i++)
            {
                pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
            }
        }

        /// <summary>Uploads to the GPU in Unity; there is no GPU here.</summary>
        public void Apply()
        {
        }
    }
}
