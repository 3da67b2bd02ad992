// Stand-in for TMPro.TMP_FontAsset: a font asset (src only passes fonts around).
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
