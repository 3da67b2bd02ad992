/*
 * Shows the configured UI hint through the in-game UI on each activation, on the machine where
 * Activate runs.
 */
using UnityEngine;

public class ShowHintOnActivation : MonoBehaviour, IActivatable
{
    [SerializeField] private UIHints hintToShow;

    public void Activate()
    {
        StaticInstance<InGameUI>.Instance.ShowHint(hintToShow);
    }
}
