/*
 * Extension methods on Unity UI's Selectable that tween one entry of its ColorBlock through
 * STween.Play: the disabled, highlighted, normal or pressed color, or the color multiplier. Each
 * entry has a cached setter delegate and a private writer that copies the block, changes one field
 * and assigns the block back. Each entry also has two public overloads. One starts from the
 * entry's current value and the other from a value the caller gives. Both return Play's
 * STweenState.
 */
using AlvoVel.TweenAction;
using System;
using UnityEngine;
using UnityEngine.UI;

public static class STweenButtonExtension
{
    /// <summary>
    /// The delegate is stored once so every call passes the same object. Converting the method
    /// group at each call would create a new delegate each time.
    /// </summary>
    private static readonly Action<Selectable, Color> _changeSelectableDisabledColor
        = __changeSelectableDisabledColor;

    /// <summary>
    /// ColorBlock is a struct and Selectable.colors returns a copy. So the field is changed on a
    /// local copy and the whole block is written back. Assigning selectable.colors.disabledColor
    /// directly would not compile.
    /// </summary>
    private static void __changeSelectableDisabledColor(Selectable selectable, Color val)
    {
        var tmp = selectable.colors;
        tmp.disabledColor = val;
        selectable.colors = tmp;
    }

    /// <summary>
    /// The start value is read at the moment of the call. If disabledColor is gray now, the tween
    /// runs from gray to the given color over duration.
    /// </summary>
    public static STweenState twnDisabledColor(this Selectable selectable, Color to, float duration)
        => STween.Play<ActionColorObject<Selectable>, Selectable, Color>(selectable, selectable.colors.disabledColor, to, duration, _changeSelectableDisabledColor);

    public static STweenState twnDisabledColor(this Selectable selectable, Color from, Color to, float duration)
        => STween.Play<ActionColorObject<Selectable>, Selectable, Color>(selectable, from, to, duration, _changeSelectableDisabledColor);

    private static readonly Action<Selectable, Color> _changeSelectableHighlightedColor
        = __changeSelectableHighlightedColor;

    /// <summary>
    /// This uses the same copy-and-assign-back step for highlightedColor. The other fields of the
    /// block keep whatever values they had.
    /// </summary>
    private static void __changeSelectableHighlightedColor(Selectable selectable, Color val)
    {
        var tmp = selectable.colors;
        tmp.highlightedColor = val;
        selectable.colors = tmp;
    }

    public static STweenState twnHighlightedColor(this Selectable selectable, Color to, float duration)
        => STween.Play<ActionColorObject<Selectable>, Selectable, Color>(selectable, selectable.colors.highlightedColor, to, duration, _changeSelectableHighlightedColor);

    public static STweenState twnHighlightedColor(this Selectable selectable, Color from, Color to, float duration)
        => STween.Play<ActionColorObject<Selectable>, Selectable, Color>(selectable, from, to, duration, _changeSelectableHighlightedColor);

    private static readonly Action<Selectable, Color> _changeSelectableNormalColor
        = __changeSelectableNormalColor;

    private static void __changeSelectableNormalColor(Selectable selectable, Color val)
    {
        var tmp = selectable.colors;
        tmp.normalColor = val;
        selectable.colors = tmp;
    }

    public static STweenState twnNormalColor(this Selectable selectable, Color to, float duration)
        => STween.Play<ActionColorObject<Selectable>, Selectable, Color>(selectable, selectable.colors.normalColor, to, duration, _changeSelectableNormalColor);

    public static STweenState twnNormalColor(this Selectable selectable, Color from, Color to, float duration)
        => STween.Play<ActionColorObject<Selectable>, Selectable, Color>(selectable, from, to, duration, _changeSelectableNormalColor);

    private static readonly Action<Selectable, Color> _changeSelectablePressedColor
        = __changeSelectablePressedColor;

    private static void __changeSelectablePressedColor(Selectable selectable, Color val)
    {
        var tmp = selectable.colors;
        tmp.pressedColor = val;
        selectable.colors = tmp;
    }

    public static STweenState twnPressedColor(this Selectable selectable, Color to, float duration)
        => STween.Play<ActionColorObject<Selectable>, Selectable, Color>(selectable, selectable.colors.pressedColor, to, duration, _changeSelectablePressedColor);

    public static STweenState twnPressedColor(this Selectable selectable, Color from, Color to, float duration)
        => STween.Play<ActionColorObject<Selectable>, Selectable, Color>(selectable, from, to, duration, _changeSelectablePressedColor);

    private static readonly Action<Selectable, float> _changeSelectableColorMultiplier
        = __changeSelectableColorMultiplier;

    /// <summary>
    /// The same pattern is applied to a float field, so Play gets ActionFloatObject as its action
    /// type instead of ActionColorObject.
    /// </summary>
    private static void __changeSelectableColorMultiplier(Selectable selectable, float val)
    {
        var tmp = selectable.colors;
        tmp.colorMultiplier = val;
        selectable.colors = tmp;
    }

    /// <summary>
    /// Example: with colorMultiplier at 1 when called, twnColorMultiplier(5f, 0.3f) starts the
    /// tween at 1, with 5 as the target and 0.3 as the duration.
    /// </summary>
    public static STweenState twnColorMultiplier(this Selectable selectable, float to, float duration)
        => STween.Play<ActionFloatObject<Selectable>, Selectable, float>(selectable, selectable.colors.colorMultiplier, to, duration, _changeSelectableColorMultiplier);

    public static STweenState twnColorMultiplier(this Selectable selectable, float from, float to, float duration)
        => STween.Play<ActionFloatObject<Selectable>, Selectable, float>(selectable, from, to, duration, _changeSelectableColorMultiplier);
}
