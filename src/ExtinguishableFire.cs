using UnityEngine;

/// <summary>
/// A fire that water particles put out: extinguishing turns its object off.
/// </summary>
public class ExtinguishableFire : MonoBehaviour
{
    public void Extinguish()
    {
        gameObject.SetActive(false);
    }
}
