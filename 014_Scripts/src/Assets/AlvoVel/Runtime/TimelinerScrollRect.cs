/*
 * Extension methods on Unity's ScrollRect that tween its settings through STween.Play. The float
 * settings are deceleration rate, elasticity, scroll sensitivity, both scrollbar spacings and the
 * horizontal and vertical normalized positions. The Vector2 settings are normalized position and
 * velocity. Each property follows one pattern: a static readonly delegate wrapping a one-line
 * setter, an overload that takes its start from the property at call time, and an overload with an
 * explicit start. The action type given to Play, ActionFloatObject or ActionVector2Object, matches
 * the property's value type. These properties are assigned directly, with no struct copy.
 */
using AlvoVel.TweenAction;
using System;
using UnityEngine;
using UnityEngine.UI;

public static class STweenScrollRectExtension
{
    /// <summary>
    /// The delegate is stored once, so each Play call receives the same delegate instance rather
    /// than a new one per call.
    /// </summary>
    private static readonly Action<ScrollRect, float> _changeScrollRectDecelerationRate
        = __changeScrollRectDecelerationRate;

    private static void __changeScrollRectDecelerationRate(ScrollRect scrollRect, float val) 
        => scrollRect.decelerationRate = val;

    public static STweenState twnDecelerationRate(this ScrollRect scrollRect, float to, float duration)
        => STween.Play<ActionFloatObject<ScrollRect>, ScrollRect, float>(scrollRect, scrollRect.decelerationRate, to, duration, _changeScrollRectDecelerationRate);

    /// <summary>
    /// In this overload Play receives from as the first value instead of decelerationRate, so the
    /// rect's present rate plays no part in where the tween starts.
    /// </summary>
    public static STweenState twnDecelerationRate(this ScrollRect scrollRect, float from, float to, float duration)
        => STween.Play<ActionFloatObject<ScrollRect>, ScrollRect, float>(scrollRect, from, to, duration, _changeScrollRectDecelerationRate);

    private static readonly Action<ScrollRect, float> _changeScrollRectElasticity
        = __changeScrollRectElasticity;

    /// <summary>
    /// Elasticity is the amount of spring used when the content moves beyond the scroll rect's
    /// bounds.
    /// </summary>
    private static void __changeScrollRectElasticity(ScrollRect scrollRect, float val)
        => scrollRect.elasticity = val;

    public static STweenState twnElasticity(this ScrollRect scrollRect, float to, float duration)
        => STween.Play<ActionFloatObject<ScrollRect>, ScrollRect, float>(scrollRect, scrollRect.elasticity, to, duration, _changeScrollRectElasticity);

    public static STweenState twnElasticity(this ScrollRect scrollRect, float from, float to, float duration)
        => STween.Play<ActionFloatObject<ScrollRect>, ScrollRect, float>(scrollRect, from, to, duration, _changeScrollRectElasticity);

    private static readonly Action<ScrollRect, float> _changeScrollRectHorizontalNormalizedPosition
        = __changeScrollRectHorizontalNormalizedPosition;

    /// <summary>
    /// In Unity, 0 shows the left edge of the content and 1 the right edge, so a tween from 0 to 1
    /// scrolls across the whole width.
    /// </summary>
    private static void __changeScrollRectHorizontalNormalizedPosition(ScrollRect scrollRect, float val)
        => scrollRect.horizontalNormalizedPosition = val;

    public static STweenState twnHorizontalNormalizedPosition(this ScrollRect scrollRect, float to, float duration)
        => STween.Play<ActionFloatObject<ScrollRect>, ScrollRect, float>(scrollRect, scrollRect.horizontalNormalizedPosition, to, duration, _changeScrollRectHorizontalNormalizedPosition);

    public static STweenState twnHorizontalNormalizedPosition(this ScrollRect scrollRect, float from, float to, float duration)
        => STween.Play<ActionFloatObject<ScrollRect>, ScrollRect, float>(scrollRect, from, to, duration, _changeScrollRectHorizontalNormalizedPosition);

    private static readonly Action<ScrollRect, float> _changeScrollRectHorizontalScrollbarSpacing
        = __changeScrollRectHorizontalScrollbarSpacing;

    /// <summary>
    /// Spacing is the gap between the horizontal scrollbar and the viewport.
    /// </summary>
    private static void __changeScrollRectHorizontalScrollbarSpacing(ScrollRect scrollRect, float val)
        => scrollRect.horizontalScrollbarSpacing = val;

    public static STweenState twnHorizontalScrollbarSpacing(this ScrollRect scrollRect, float to, float duration)
        => STween.Play<ActionFloatObject<ScrollRect>, ScrollRect, float>(scrollRect, scrollRect.horizontalScrollbarSpacing, to, duration, _changeScrollRectHorizontalScrollbarSpacing);

    public static STweenState twnHorizontalScrollbarSpacing(this ScrollRect scrollRect, float from, float to, float duration)
        => STween.Play<ActionFloatObject<ScrollRect>, ScrollRect, float>(scrollRect, from, to, duration, _changeScrollRectHorizontalScrollbarSpacing);

    private static readonly Action<ScrollRect, float> _changeScrollRectScrollSensitivity
        = __changeScrollRectScrollSensitivity;

    /// <summary>
    /// Scroll sensitivity scales how far wheel and trackpad scrolling moves the content.
    /// </summary>
    private static void __changeScrollRectScrollSensitivity(ScrollRect scrollRect, float val)
        => scrollRect.scrollSensitivity = val;

    public static STweenState twnScrollSensitivity(this ScrollRect scrollRect, float to, float duration)
        => STween.Play<ActionFloatObject<ScrollRect>, ScrollRect, float>(scrollRect, scrollRect.scrollSensitivity, to, duration, _changeScrollRectScrollSensitivity);

    public static STweenState twnScrollSensitivity(this ScrollRect scrollRect, float from, float to, float duration)
        => STween.Play<ActionFloatObject<ScrollRect>, ScrollRect, float>(scrollRect, from, to, duration, _changeScrollRectScrollSensitivity);

    private static readonly Action<ScrollRect, float> _changeScrollRectVerticalNormalizedPosition
        = __changeScrollRectVerticalNormalizedPosition;

    /// <summary>
    /// This is the vertical counterpart, where 0 is the bottom and 1 is the top, so tweening to 1
    /// scrolls to the top of a list.
    /// </summary>
    private static void __changeScrollRectVerticalNormalizedPosition(ScrollRect scrollRect, float val)
        => scrollRect.verticalNormalizedPosition = val;

    public static STweenState twnVerticalNormalizedPosition(this ScrollRect scrollRect, float to, float duration)
        => STween.Play<ActionFloatObject<ScrollRect>, ScrollRect, float>(scrollRect, scrollRect.verticalNormalizedPosition, to, duration, _changeScrollRectVerticalNormalizedPosition);

    /// <summary>
    /// With from given, a list can be tweened from 1 (top) to 0 (bottom) no matter where it is
    /// scrolled now.
    /// </summary>
    public static STweenState twnVerticalNormalizedPosition(this ScrollRect scrollRect, float from, float to, float duration)
        => STween.Play<ActionFloatObject<ScrollRect>, ScrollRect, float>(scrollRect, from, to, duration, _changeScrollRectVerticalNormalizedPosition);

    private static readonly Action<ScrollRect, float> _changeScrollRectVerticalScrollbarSpacing
        = __changeScrollRectVerticalScrollbarSpacing;

    private static void __changeScrollRectVerticalScrollbarSpacing(ScrollRect scrollRect, float val)
        => scrollRect.verticalScrollbarSpacing = val;

    public static STweenState twnVerticalScrollbarSpacing(this ScrollRect scrollRect, float to, float duration)
        => STween.Play<ActionFloatObject<ScrollRect>, ScrollRect, float>(scrollRect, scrollRect.verticalScrollbarSpacing, to, duration, _changeScrollRectVerticalScrollbarSpacing);

    public static STweenState twnVerticalScrollbarSpacing(this ScrollRect scrollRect, float from, float to, float duration)
        => STween.Play<ActionFloatObject<ScrollRect>, ScrollRect, float>(scrollRect, from, to, duration, _changeScrollRectVerticalScrollbarSpacing);

    private static readonly Action<ScrollRect, Vector2> _changeScrollRectNormalizedPosition
        = __changeScrollRectNormalizedPosition;

    /// <summary>
    /// normalizedPosition sets both axes at once, with x horizontal and y vertical, so a target of
    /// (0, 1) is the top-left corner.
    /// </summary>
    private static void __changeScrollRectNormalizedPosition(ScrollRect scrollRect, Vector2 val) 
        => scrollRect.normalizedPosition = val;

    /// <summary>
    /// Example: if the rect sits at (0.5, 0.5) and to is (0, 1), the tween starts at (0.5, 0.5),
    /// read here, and ends at the top-left.
    /// </summary>
    public static STweenState twnNormalizedPosition(this ScrollRect scrollRect, Vector2 to, float duration) 
        => STween.Play<ActionVector2Object<ScrollRect>, ScrollRect, Vector2>(scrollRect, scrollRect.normalizedPosition, to, duration, _changeScrollRectNormalizedPosition);

    public static STweenState twnNormalizedPosition(this ScrollRect scrollRect, Vector2 from, Vector2 to, float duration) 
        => STween.Play<ActionVector2Object<ScrollRect>, ScrollRect, Vector2>(scrollRect, from, to, duration, _changeScrollRectNormalizedPosition);

    private static readonly Action<ScrollRect, Vector2> _changeScrollRectVelocity
        = __changeScrollRectVelocity;

    private static void __changeScrollRectVelocity(ScrollRect scrollRect, Vector2 val)
        => scrollRect.velocity = val;

    /// <summary>
    /// The start is whatever velocity the rect has at the call, which may be nonzero if it is still
    /// moving after a drag.
    /// </summary>
    public static STweenState twnVelocity(this ScrollRect scrollRect, Vector2 to, float duration)
        => STween.Play<ActionVector2Object<ScrollRect>, ScrollRect, Vector2>(scrollRect, scrollRect.velocity, to, duration, _changeScrollRectVelocity);

    public static STweenState twnVelocity(this ScrollRect scrollRect, Vector2 from, Vector2 to, float duration) 
        => STween.Play<ActionVector2Object<ScrollRect>, ScrollRect, Vector2>(scrollRect, from, to, duration, _changeScrollRectVelocity);
}
