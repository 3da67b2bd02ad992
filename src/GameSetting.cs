/*
 * Base for a single settings row. Initialize stores the save callback and the function that reads
 * this setting from a SettingsSave; StartSaving passes the current control value to that callback,
 * and RevertChanges restores the value from a save without raising ChangesMade. Initialize must
 * run before either call.
 */
using System;
using TMPro;
using UnityEngine;

public abstract class GameSetting : MonoBehaviour
{
    [SerializeField] TMP_Text settingNameText;
    event Action<object> OnSaved;
    public event Action ChangesMade;
    Func<SettingsSave, object> initValue;

    public virtual void Initialize(object defaultValues, in LocalizedString settingName, Func<SettingsSave, object> initValue, Action<object> onSaved)
    {
        FontManager.ApplyGameFontToCurrent(settingNameText);
        settingNameText.text = settingName.SimpleLocalize();
        OnSaved = onSaved;
        this.initValue = initValue;
    }

    internal virtual void OnValueChanged() => ChangesMade?.Invoke();
    public abstract void SetValueWithoutNotify(object value);
    public void StartSaving() => OnSaved.Invoke(GetValue());
    public void RevertChanges(in SettingsSave save) => SetValueWithoutNotify(initValue.Invoke(save));
    protected abstract object GetValue();
}
