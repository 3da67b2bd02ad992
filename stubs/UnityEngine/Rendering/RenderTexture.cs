// Stand-in for UnityEngine.RenderTexture: a render target described by its size and format.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public RenderTextureFormat format { get; set; }
        public bool enableRandomWrite { get; set; }

        /// <summary>Allocates the GPU surface in Unity; there is no GPU here.</summary>
        public bool Create()
        {
            return true;
        }

        public void Release()
        {
        }
    }
}
