// Stand-in for UnityEngine.Sprite: a 2D image asset (src only passes sprites around).
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
