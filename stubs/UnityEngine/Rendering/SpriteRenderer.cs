// Stand-in for UnityEngine.SpriteRenderer: the renderer of a sprite.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }
}
