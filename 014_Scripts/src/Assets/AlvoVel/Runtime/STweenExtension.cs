using System;
using AlvoVel.TweenAction;
using UnityEngine;

/// <summary>
/// Tweens of transforms and audio, and stopping a tween that may not exist.
/// </summary>
public static class STweenExtension
{
    static readonly Action<Transform, Quaternion> s_SetLocalRotation = (t, q) => t.localRotation = q;
    static readonly Action<AudioSource, float> s_SetVolume = (s, v) => s.volume = v;

    public static STweenState twnRotateLocalQ(this Transform transform, Quaternion to, float duration)
        => STween.Play<ActionQuaternionObject<Transform>, Transform, Quaternion>(transform, transform.localRotation, to, duration, s_SetLocalRotation);

    public static STweenState twnVolume(this AudioSource source, float to, float duration)
        => STween.Play<ActionFloatObject<AudioSource>, AudioSource, float>(source, source.volume, to, duration, s_SetVolume);

    /// <summary>Stops the tween where it is, if there is one.</summary>
    public static void TryStop(this STweenState state) => state?.Stop(false);
}
