/*
 * Turns eased progress into values for each value type. STweenState holds any tween through the
 * non-generic base and calls Apply with eased progress. The generic layer keeps the target, both
 * ends and the setter, and writes setter(target, Lerp(from, to, t)), so each concrete class
 * decides only how two ends mix. Nothing here clamps t, so curves that overshoot push the value
 * past either end.
 */
using System;
using UnityEngine;

namespace AlvoVel.TweenAction
{
    /// <summary>
    /// The values of one tween: its target, its two ends and the setter that writes a value to the target.
    /// </summary>
    public abstract class STweenAction
    {
        /// <summary>
        /// Typed as object so STweenState.Step can test whether a destroyed Unity target ends the
        /// tween without knowing TTarget.
        /// </summary>
        internal abstract object Target { get; }
        /// <summary>Writes the value at eased progress <paramref name="t"/> (0 = from, 1 = to; may overshoot).</summary>
        internal abstract void Apply(float t);
    }

    public abstract class STweenAction<TTarget, TValue> : STweenAction
    {
        public TTarget target;
        public TValue from;
        public TValue to;
        public Action<TTarget, TValue> setter;

        internal override object Target => target;
        internal override void Apply(float t) => setter(target, Lerp(from, to, t));
        protected abstract TValue Lerp(TValue a, TValue b, float t);

        /// <summary>
        /// Worked: Mix(10, 20, 0.25) is 12.5, and with an overshooting t of 1.2 it gives 22, beyond
        /// the end.
        /// </summary>
        protected static float Mix(float a, float b, float t) => a + (b - a) * t;
    }

    public class ActionFloatObject<T> : STweenAction<T, float>
    {
        protected override float Lerp(float a, float b, float t) => Mix(a, b, t);
    }

    public class ActionIntObject<T> : STweenAction<T, int>
    {
        /// <summary>
        /// Rounded after mixing, so a tween from 0 to 3 at t = 0.4 writes 1, and the value moves in
        /// whole steps.
        /// </summary>
        protected override int Lerp(int a, int b, float t) => Mathf.RoundToInt(a + (b - a) * t);
    }

    public class ActionVector2Object<T> : STweenAction<T, Vector2>
    {
        protected override Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * t;
    }

    public class ActionVector3Object<T> : STweenAction<T, Vector3>
    {
        protected override Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
    }

    public class ActionVector4Object<T> : STweenAction<T, Vector4>
    {
        protected override Vector4 Lerp(Vector4 a, Vector4 b, float t) => a + (b - a) * t;
    }

    public class ActionQuaternionObject<T> : STweenAction<T, Quaternion>
    {
        /// <summary>
        /// Unclamped so an overshooting easing carries the rotation past b, like the other types.
        /// </summary>
        protected override Quaternion Lerp(Quaternion a, Quaternion b, float t) => Quaternion.SlerpUnclamped(a, b, t);
    }

    public class ActionColorObject<T> : STweenAction<T, Color>
    {
        protected override Color Lerp(Color a, Color b, float t) => a + (b - a) * t;
    }

    public class ActionBoundsObject<T> : STweenAction<T, Bounds>
    {
        /// <summary>
        /// Mixes center and size, so the extents follow the size.
        /// </summary>
        protected override Bounds Lerp(Bounds a, Bounds b, float t) => new Bounds(a.center + (b.center - a.center) * t, a.size + (b.size - a.size) * t);
    }

    public class ActionRectObject<T> : STweenAction<T, Rect>
    {
        protected override Rect Lerp(Rect a, Rect b, float t) => new Rect(Mix(a.x, b.x, t), Mix(a.y, b.y, t), Mix(a.width, b.width, t), Mix(a.height, b.height, t));
    }

    public class ActionRectOffsetObject<T> : STweenAction<T, RectOffset>
    {
        /// <summary>
        /// Each side is rounded to an int, and a new RectOffset is made on every Apply.
        /// </summary>
        protected override RectOffset Lerp(RectOffset a, RectOffset b, float t)
            => new RectOffset(Mathf.RoundToInt(Mix(a.left, b.left, t)), Mathf.RoundToInt(Mix(a.right, b.right, t)), Mathf.RoundToInt(Mix(a.top, b.top, t)), Mathf.RoundToInt(Mix(a.bottom, b.bottom, t)));
    }
}
