/*
 * Extension methods on Unity's Slider that tween maxValue, minValue, normalizedValue and value
 * through STween.Play. Each uses a cached setter delegate and two overloads: one starts from the
 * slider's current value and the other from a start the caller gives. All four properties are
 * floats, so each call uses ActionFloatObject.
 */
using AlvoVel.TweenAction;
using System;
using UnityEngine;
using UnityEngine.UI;

public static class STweenSliderExtension
{
    private static readonly Action<Slider, float> _changeSliderMaxValue
        = __changeSliderMaxValue;

    /// <summary>
    /// Slider keeps value inside the min–max range. Tweening maxValue below the current value
    /// therefore pulls value down along with it.
    /// </summary>
    private static void __changeSliderMaxValue(Slider slider, float val)
        => slider.maxValue = val;

    public static STweenState twnMaxValue(this Slider slider, float to, float duration)
        => STween.Play<ActionFloatObject<Slider>, Slider, float>(slider, slider.maxValue, to, duration, _changeSliderMaxValue);

    public static STweenState twnMaxValue(this Slider slider, float from, float to, float duration)
        => STween.Play<ActionFloatObject<Slider>, Slider, float>(slider, from, to, duration, _changeSliderMaxValue);

    private static readonly Action<Slider, float> _changeSliderMinValue
        = __changeSliderMinValue;

    private static void __changeSliderMinValue(Slider slider, float val)
        => slider.minValue = val;

    public static STweenState twnMinValue(this Slider slider, float to, float duration)
        => STween.Play<ActionFloatObject<Slider>, Slider, float>(slider, slider.minValue, to, duration, _changeSliderMinValue);

    public static STweenState twnMinValue(this Slider slider, float from, float to, float duration)
        => STween.Play<ActionFloatObject<Slider>, Slider, float>(slider, from, to, duration, _changeSliderMinValue);

    private static readonly Action<Slider, float> _changeSliderNormalizedValue
        = __changeSliderNormalizedValue;

    /// <summary>
    /// normalizedValue maps 0..1 onto minValue..maxValue. With min 0 and max 10, a tween to 0.5
    /// ends with value at 5.
    /// </summary>
    private static void __changeSliderNormalizedValue(Slider slider, float val)
        => slider.normalizedValue = val;

    public static STweenState twnNormalizedValue(this Slider slider, float to, float duration)
        => STween.Play<ActionFloatObject<Slider>, Slider, float>(slider, slider.normalizedValue, to, duration, _changeSliderNormalizedValue);

    public static STweenState twnNormalizedValue(this Slider slider, float from, float to, float duration)
        => STween.Play<ActionFloatObject<Slider>, Slider, float>(slider, from, to, duration, _changeSliderNormalizedValue);

    private static readonly Action<Slider, float> _changeSliderValue
        = __changeSliderValue;

    private static void __changeSliderValue(Slider slider, float val)
        => slider.value = val;

    /// <summary>
    /// The start is value as read now. For example, with value at 3, twnValue(8, 1) tweens from 3
    /// toward 8 over a duration of 1, and each step is clamped to the slider's range.
    /// </summary>
    public static STweenState twnValue(this Slider slider, float to, float duration)
        => STween.Play<ActionFloatObject<Slider>, Slider, float>(slider, slider.value, to, duration, _changeSliderValue);

    public static STweenState twnValue(this Slider slider, float from, float to, float duration)
        => STween.Play<ActionFloatObject<Slider>, Slider, float>(slider, from, to, duration, _changeSliderValue);
}
