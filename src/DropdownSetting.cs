/*
 * Dropdown-backed setting whose value is the selected option index. On Initialize, a non-null
 * defaultValues, which must be a list of TMP option data, replaces the dropdown's options, and
 * user selections report changes through the base class.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class DropdownSetting : GameSetting
{
    [SerializeField] TMP_Dropdown dropdown;

    public List<TMP_Dropdown.OptionData> Options => dropdown.options;
    public TMP_Dropdown Dropdown => dropdown;

    public override void Initialize(object defaultValues, in LocalizedString settingName, Func<SettingsSave, object> initValue, Action<object> onSaved)
    {
        FontManager.ApplyGameFontToCurrent(dropdown.itemText, dropdown.captionText);

        if (defaultValues != null)
        {
            dropdown.options = (List<TMP_Dropdown.OptionData>)defaultValues;
        }

        dropdown.onValueChanged.AddListener(OnDropdownValueChanged);

        base.Initialize(defaultValues, settingName, initValue, onSaved);
    }

    void OnDropdownValueChanged(int newValue)
    {
        OnValueChanged();
    }

    /// <summary>
    /// value must be a boxed int; any other type throws InvalidCastException on unboxing.
    /// </summary>
    public override void SetValueWithoutNotify(object value) => dropdown.SetValueWithoutNotify((int)value);

    protected override object GetValue()
        => dropdown.value;
}
