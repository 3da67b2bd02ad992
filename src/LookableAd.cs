/*
 * Shows the lookable hint with the ad's localized name while the player looks at it, and clears
 * both when they look away.
 */
using System.Numerics;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

public class LookableAd : MonoBehaviour, ILookable
{
    public Vector3? ShowAt => transform.position;

    [SerializeField]
    private LocalizedString adName;

    public void OnStartedLooking(PlayerController player)
    {
        StaticInstance<InGameUI>.Instance.ShowLookable();
        StaticInstance<InGameUI>.Instance.ShowAd(adName);
    }

    public void OnStoppedLooking()
    {
        StaticInstance<InGameUI>.Instance.StopShowingLookable();
        StaticInstance<InGameUI>.Instance.ShowAd(null);
    }
}
