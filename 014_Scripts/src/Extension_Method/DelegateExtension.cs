/*
 * Extension methods that invoke an Action or Func only when the delegate is non-null, so optional
 * callbacks can be fired without a separate null check. The Func overloads return default(R), or a
 * fallback supplied by the caller, when the delegate is null. Each Run method forwards to the
 * TryInvoke overload with the same parameters.
 */
using System;

public static class DelegateExtension
{
    /// <summary>
    /// Calling this on a null variable is legal because an extension method receives its receiver
    /// as an ordinary argument, so a null delegate makes the call a no-op.
    /// </summary>
    public static void TryInvoke(this Action act)
    {
        if (act != null)
            act();
    }
    public static void TryInvoke<A>(this Action<A> act, A val)
    {
        if (act != null)
            act(val);
    }
    public static void TryInvoke<A, B>(this Action<A, B> act, A val, B val2)
    {
        if (act != null)
            act(val, val2);
    }
    public static void TryInvoke<A, B, C>(this Action<A, B, C> act, A val, B val2, C val3)
    {
        if (act != null)
            act(val, val2, val3);
    }

    /// <summary>
    /// When act is null the result is default(R): null for reference types, 0 for numbers and false
    /// for bool. Exceptions thrown by the delegate itself are not caught.
    /// </summary>
    public static R TryInvoke<R>(this Func<R> act)
    {
        return act != null ? act() : default(R);
    }
    public static R TryInvoke<A, R>(this Func<A, R> act, A val)
    {
        return act != null ? act(val) : default(R);
    }
    public static R TryInvoke<A, B, R>(this Func<A, B, R> act, A val, B val2)
    {
        return act != null ? act(val, val2) : default(R);
    }

    public static R TryInvoke<A, B, C, R>(this Func<A, B, C, R> act, A val, B val2, C val3)
    {
        return act != null ? act(val, val2, val3) : default(R);
    }

    /// <summary>
    /// Here def replaces default(R) when act is null. For example, a null Func&lt;int&gt; with def
    /// 5 returns 5, while a non-null one returns its own result even when that result is 0.
    /// </summary>
    public static R TryInvoke<R>(this Func<R> act, R def)
    {
        return act != null ? act() : def;
    }
    public static R TryInvoke<A, R>(this Func<A, R> act, A val, R def)
    {
        return act != null ? act(val) : def;
    }
    public static R TryInvoke<A, B, R>(this Func<A, B, R> act, A val, B val2, R def)
    {
        return act != null ? act(val, val2) : def;
    }

    public static R TryInvoke<A, B, C, R>(this Func<A, B, C, R> act, A val, B val2, C val3, R def)
    {
        return act != null ? act(val, val2, val3) : def;
    }

    /// <summary>
    /// The Obsolete attribute has its error flag set to true, so any call to a Run method fails to
    /// compile.
    /// </summary>
    [Obsolete("Unkown", true)]
    public static void Run(this Action act) => act.TryInvoke();
    [Obsolete("Unkown", true)]
    public static void Run<A>(this Action<A> act, A val) => act.TryInvoke(val);
    [Obsolete("Unkown", true)]
    public static void Run<A, B>(this Action<A, B> act, A val, B val2) => act.TryInvoke(val, val2);
    [Obsolete("Unkown", true)]
    public static void Run<A, B, C>(this Action<A, B, C> act, A val, B val2, C val3) => act.TryInvoke(val, val2, val3);

    /// <summary>
    /// The explicit type arguments select the TryInvoke overload without a def parameter.
    /// </summary>
    [Obsolete("Unkown", true)]
    public static R Run<R>(this Func<R> act) => TryInvoke<R>(act);
    [Obsolete("Unkown", true)]
    public static R Run<A, R>(this Func<A, R> act, A val) => TryInvoke<A, R>(act, val);
    [Obsolete("Unkown", true)]
    public static R Run<A, B, R>(this Func<A, B, R> act, A val, B val2) => TryInvoke<A, B, R>(act, val, val2);

    [Obsolete("Unkown", true)]
    public static R Run<A, B, C, R>(this Func<A, B, C, R> act, A val, B val2, C val3) => TryInvoke<A, B, C, R>(act, val, val2, val3);

    [Obsolete("Unkown", true)]
    public static R Run<R>(this Func<R> act, R def) => TryInvoke<R>(act, def);
    [Obsolete("Unkown", true)]
    public static R Run<A, R>(this Func<A, R> act, A val, R def) => TryInvoke<A, R>(act, val, def);
    [Obsolete("Unkown", true)]
    public static R Run<A, B, R>(this Func<A, B, R> act, A val, B val2, R def) => TryInvoke<A, B, R>(act, val, val2, def);

    [Obsolete("Unkown", true)]
    public static R Run<A, B, C, R>(this Func<A, B, C, R> act, A val, B val2, C val3, R def) => TryInvoke<A, B, C, R>(act, val, val2, val3, def);

}
