// Stand-in for UnityEngine.UI.RawImage: a UI image showing a texture.
namespace UnityEngine.UI
{
    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }
}
