/*
 * Toggles scene content by graphics setting through Inspector events whenever the settings change.
 * An index at or below minimumGraphicsRequired counts as enough; with a minimum of 1, indexes 0
 * and 1 pass and 2 does not. The two bool events receive that result and its inverse, then exactly
 * one plain event fires.
 */
using UnityEngine;
using UnityEngine.Events;

public class GraphicsSettingsUtil : MonoBehaviour
{
    [SerializeField, Tooltip("0 = Yuksek, 1 = Orta, 2 = Dusuk")]
    int minimumGraphicsRequired;
    [SerializeField]
    UnityEvent<bool> applyIfGraphicsAreEnough;
    [SerializeField]
    UnityEvent<bool> applyReversedIfGraphicsAreEnough;
    [SerializeField]
    UnityEvent onGraphicsAreEnough;
    [SerializeField]
    UnityEvent onGraphicsAreNotEnough;

    void OnEnable()
    {
        SaveSocket.OnSettingsChanged.SubscribeToEvent(OnSettingsChanged);
    }
    void OnDisable()
    {
        SaveSocket.OnSettingsChanged.UnsubscribeToEvent(OnSettingsChanged);
    }

    void OnSettingsChanged(SettingsSave save)
    {
        bool isEnough = save.graphicsIndex <= minimumGraphicsRequired;
        applyIfGraphicsAreEnough.Invoke(isEnough);
        applyReversedIfGraphicsAreEnough.Invoke(!isEnough);
        if (isEnough)
        {
            onGraphicsAreEnough.Invoke();
        }
        else
        {
            onGraphicsAreNotEnough.Invoke();
        }
    }
}
