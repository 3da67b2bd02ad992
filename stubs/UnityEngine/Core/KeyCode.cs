// Stand-in for UnityEngine.KeyCode: the keys src reads, with Unity's values (the digit keys are cast from int).
namespace UnityEngine
{
    public enum KeyCode
    {
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha8 = 56,
        C = 99,
        H = 104,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        LeftShift = 304,
        LeftControl = 306
    }
}
