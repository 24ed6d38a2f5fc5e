/*
 * Builds a table of easing functions indexed by SEasingType from ten In curves. Each In curve f
 * gives three entries. Out reflects it as 1 - f(1 - t). InOut runs f at double speed on the first
 * half and the reflected curve on the second, each halved. The order of s_In must therefore match
 * the enum's groups.
 */
using System;
using UnityEngine;

namespace AlvoVel
{
    /// <summary>
    /// The easing curves of the tweens: Linear, then each Penner curve as In, Out and InOut.
    /// </summary>
    public enum SEasingType
    {
        Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InBack, OutBack, InOutBack,
        InElastic, OutElastic, InOutElastic,
        InBounce, OutBounce, InOutBounce,
    }

    /// <summary>
    /// Easing functions: progress 0..1 to eased progress (0 at 0, 1 at 1; Back and Elastic overshoot between).
    /// </summary>
    public static class SEasing
    {
        /// <summary>
        /// Entry i fills enum values 1+3i to 3+3i, so Sine, Quad and so on through Bounce must keep
        /// the enum's order. Expo is guarded at 0 because 2^-10 is not 0, and Elastic at both ends.
        /// For Back, 2.70158 - 1.70158 = 1 makes t = 1 land on 1.
        /// </summary>
        static readonly Func<float, float>[] s_In =
        {
            t => 1f - (float)Math.Cos(t * Math.PI / 2.0),
            t => t * t,
            t => t * t * t,
            t => t * t * t * t,
            t => t * t * t * t * t,
            t => t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f),
            t => 1f - Mathf.Sqrt(1f - t * t),
            t => 2.70158f * t * t * t - 1.70158f * t * t,
            t => t <= 0f ? 0f : t >= 1f ? 1f : -Mathf.Pow(2f, 10f * t - 10f) * (float)Math.Sin((t * 10f - 10.75f) * (2.0 * Math.PI / 3.0)),
            t => 1f - BounceOut(1f - t),
        };

        static readonly Func<float, float>[] s_Funcs = Build();

        static Func<float, float>[] Build()
        {
            var funcs = new Func<float, float>[1 + s_In.Length * 3];
            funcs[0] = t => t;
            for (int i = 0; i < s_In.Length; i++)
            {
                // Each lambda captures the curve of its own iteration.
                var f = s_In[i];
                funcs[1 + i * 3] = f;
                // Worked: OutQuad at 0.5 is 1 - 0.5² = 0.75.
                funcs[2 + i * 3] = t => 1f - f(1f - t);
                // Worked: InOutQuad at 0.25 is f(0.5)/2 = 0.125.
                funcs[3 + i * 3] = t => t < 0.5f ? f(2f * t) / 2f : 1f - f(2f - 2f * t) / 2f;
            }
            return funcs;
        }

        /// <summary>
        /// Four parabola pieces; the last ends at BounceOut(1) = 1, which InBounce reflects to
        /// start at 0.
        /// </summary>
        static float BounceOut(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) return n * (t -= 1.5f / d) * t + 0.75f;
            if (t < 2.5f / d) return n * (t -= 2.25f / d) * t + 0.9375f;
            return n * (t -= 2.625f / d) * t + 0.984375f;
        }

        /// <summary>
        /// A value outside the enum's range throws IndexOutOfRangeException.
        /// </summary>
        public static Func<float, float> GetFunc(SEasingType type) => s_Funcs[(int)type];
    }
}
