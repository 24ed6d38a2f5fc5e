using System;
using System.Collections.Generic;
using AlvoVel;
using AlvoVel.TweenAction;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Receives the end of a tween (STweenState.SetDelegater).
/// </summary>
public interface ITweenComplete
{
    void OnTweenComplete(STweenState state);
}

/// <summary>
/// A completion receiver that is a value of its own (such as TweenActivator).
/// </summary>
public interface ITweenCallback : ITweenComplete
{
}

/// <summary>
/// The tween engine: each tween moves a value from one end to the other over its duration through its easing,
/// writing it with its setter every frame, then calls its completion callbacks.
/// </summary>
public static class STween
{
    static readonly List<STweenState> s_Running = new List<STweenState>();
    static Runner s_Runner;

    /// <summary>Advances the running tweens once a frame; lives on a hidden object that outlives scenes.</summary>
    sealed class Runner : MonoBehaviour
    {
        void Update()
        {
            foreach (var state in s_Running.ToArray())
                if (!state.Step(Time.deltaTime)) s_Running.Remove(state);
        }
    }

    /// <summary>Starts a tween of <paramref name="target"/> from <paramref name="from"/> to <paramref name="to"/>; TAction interpolates the values.</summary>
    public static STweenState Play<TAction, TTarget, TValue>(TTarget target, TValue from, TValue to, float duration, Action<TTarget, TValue> setter)
        where TAction : STweenAction<TTarget, TValue>, new()
    {
        if (!s_Runner)
        {
            var go = new GameObject(nameof(STween)) { hideFlags = HideFlags.HideAndDontSave };
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_Runner = go.AddComponent<Runner>();
        }
        var state = new STweenState(new TAction { target = target, from = from, to = to, setter = setter }, duration);
        s_Running.Add(state);
        return state;
    }

    /// <summary>Tweens a number and hands each value to <paramref name="setter"/>.</summary>
    public static STweenState value(float from, float to, float duration, Action<float> setter)
        => Play<ActionFloatObject<Action<float>>, Action<float>, float>(setter, from, to, duration, (s, v) => s(v));

    /// <summary>A tween that only waits: its completion callbacks run after <paramref name="delay"/> seconds.</summary>
    public static STweenState delayCall(float delay)
        => Play<ActionFloatObject<object>, object, float>(null, 0f, 1f, delay, (t, v) => { });

    /// <summary>Fades the alpha of every graphic under <paramref name="go"/> from the current one to <paramref name="to"/>.</summary>
    public static STweenState alpha(GameObject go, float to, float duration)
    {
        var first = go.GetComponentInChildren<Graphic>(true);
        return Play<ActionFloatObject<GameObject>, GameObject, float>(go, first != null ? first.color.a : to, to, duration, s_SetAlpha);
    }

    static readonly Action<GameObject, float> s_SetAlpha = (go, a) =>
    {
        foreach (var graphic in go.GetComponentsInChildren<Graphic>(true))
        {
            var color = graphic.color;
            color.a = a;
            graphic.color = color;
        }
    };
}

/// <summary>
/// A running tween: its easing, its end and how to stop it.
/// </summary>
public class STweenState
{
    readonly STweenAction action;
    readonly float duration;
    float elapsed;
    Func<float, float> easing = SEasing.GetFunc(SEasingType.Linear);
    Action onComplete;
    ITweenComplete delegater;

    public bool IsPlaying { get; private set; } = true;

    internal STweenState(STweenAction action, float duration)
    {
        this.action = action;
        this.duration = duration;
        action.Apply(duration > 0f ? 0f : 1f);
    }

    public STweenState SetEasing(SEasingType type)
    {
        easing = SEasing.GetFunc(type);
        return this;
    }

    /// <summary>Called when the tween reaches its end.</summary>
    public STweenState SetOnComplete(Action action)
    {
        onComplete += action;
        return this;
    }

    /// <summary>Told when the tween reaches its end.</summary>
    public STweenState SetDelegater(ITweenComplete delegater)
    {
        this.delegater = delegater;
        return this;
    }

    /// <summary>Stops the tween where it is, or at its end value when <paramref name="complete"/>; no completion callback runs.</summary>
    public void Stop(bool complete)
    {
        if (!IsPlaying) return;
        IsPlaying = false;
        if (complete) action.Apply(1f);
    }

    /// <summary>One frame: false once the tween has ended, was stopped or its Unity target was destroyed.</summary>
    internal bool Step(float deltaTime)
    {
        if (!IsPlaying) return false;
        if (action.Target is UnityEngine.Object o && !o) return IsPlaying = false;
        elapsed += deltaTime;
        float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
        action.Apply(easing(t));
        if (t < 1f) return true;
        IsPlaying = false;
        onComplete?.Invoke();
        delegater?.OnTweenComplete(this);
        return false;
    }

    public static implicit operator STweenCK(STweenState state) => new STweenCK(state);
}

/// <summary>
/// A handle on a tween that may be kept as a default value: a handle to nothing is not playing and stops nothing.
/// </summary>
public struct STweenCK
{
    readonly STweenState state;

    public STweenCK(STweenState state) { this.state = state; }

    public bool IsPlaying => state != null && state.IsPlaying;

    public void Stop(bool complete) => state?.Stop(complete);
}
