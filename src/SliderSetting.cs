/*
 * Slider-backed setting whose defaultValues must be a (min, max, wholeNumbers) tuple of float,
 * float and bool; the value label shows two decimals, so 0.5 displays as 0.50.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SliderSetting : GameSetting
{
    [SerializeField] Slider slider;
    [SerializeField] TMP_Text valueText;

    public override void Initialize(object defaultValues, in LocalizedString settingName, Func<SettingsSave, object> initValue, Action<object> onSaved)
    {
        (float minValue, float maxValue, bool wholeNumbers) m = ((float, float, bool))defaultValues;

        slider.minValue = m.minValue;
        slider.maxValue = m.maxValue;
        slider.wholeNumbers = m.wholeNumbers;
        valueText.text = slider.value.ToString("0.00");

        slider.onValueChanged.AddListener(OnSliderValueChanged);

        base.Initialize(defaultValues, settingName, initValue, onSaved);
    }

    public void OnSliderValueChanged(float newValue)
    {
        valueText.text = newValue.ToString("0.00");
        OnValueChanged();
    }

    public override void SetValueWithoutNotify(object value)
    {
        slider.SetValueWithoutNotify((float)value);
        // Reads back slider.value rather than the argument because the slider clamps to its range
        // and rounds when wholeNumbers is set, so 12.7 with a max of 10 shows 10.00.
        valueText.text = slider.value.ToString("0.00");
    }

    protected override object GetValue() => slider.value;
}
