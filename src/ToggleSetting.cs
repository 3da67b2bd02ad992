/*
 * Toggle-backed setting that stores a bool and ignores defaultValues; each user toggle is reported
 * as a change, while RevertChanges sets the state silently.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ToggleSetting : GameSetting
{
    [SerializeField] Toggle toggle;

    public override void Initialize(object defaultValues, in LocalizedString settingName, Func<SettingsSave, object> initValue, Action<object> onSaved)
    {
        toggle.onValueChanged.AddListener(OnToggleValueChanged);

        base.Initialize(defaultValues, settingName, initValue, onSaved);
    }

    void OnToggleValueChanged(bool arg0) => OnValueChanged();

    /// <summary>
    /// value must be a boxed bool.
    /// </summary>
    public override void SetValueWithoutNotify(object value) => toggle.SetIsOnWithoutNotify((bool)value);

    protected override object GetValue() => toggle.isOn;
}
