/*
 * Provides static logging shortcuts that all forward to one shared SLogger, created on first use.
 * Each method turns its optional tag and message into strings, then calls the matching level
 * method on that logger: Develog, Debug, Info, Warn, Error or Exception. The Format variants run
 * the message through ToFormat with the given arguments first. The Ctx variants set the shared
 * logger's context for exactly one call and then clear it. GetLogger instead builds a separate
 * SLogger per call.
 */
using UnityEngine;

public static class SLog
{
    public const string DEFAULT_TAG = "SLog";

    /// <summary>
    /// Backing field for Default; stays null until the getter first runs.
    /// </summary>
    private static SLogger _default;
    public static SLogger Default
    {
        get
        {
            // The first read assigns a new SLogger built with DEFAULT_TAG, and every later read
            // returns that same instance, so context changes made by the Ctx methods are seen by
            // all callers.
            return _default ??
                   (_default = new SLogger(DEFAULT_TAG));
        }
    }

    /// <summary>
    /// Returns a new SLogger on every call, never a cached one, so two calls with the same tag give
    /// two distinct instances.
    /// </summary>
    public static SLogger GetLogger(object tag)
    {
        // Order matters: a UnityEngine.Object is checked first so its name, not its ToString text,
        // becomes the tag. A GameObject named "Player" gives an SLogger constructed with the
        // string "Player".
        if (tag is Object)
            return new SLogger(((Object)tag).name);
        else if (tag is string)
            return new SLogger((string)tag);
        else if (tag is System.Type)
            return new SLogger((System.Type)tag);

        // Anything not matched above reaches the object overload, including a null tag, since null
        // fails every is-check.
        return new SLogger(tag);
    }

    private static string ToTag(object tag)
    {
        // A null tag falls back to the shared logger's own tag; any other value uses its ToString,
        // so an int 5 gives "5".
        return tag != null ? tag.ToString() : Default.tag;
    }

    private static string ToMsg(object msg)
    {
        // A null message becomes a single space rather than null, so the level methods always
        // receive a non-null string.
        return msg != null ? msg.ToString() : " ";
    }

    public static void Develog(object message)
    {
        Default.Develog(ToTag(null), ToMsg(message));
    }
    public static void Develog(object tag, object message)
    {
        Default.Develog(ToTag(tag), ToMsg(message));
    }

    /// <summary>
    /// The NT forms take no tag and log under the shared logger's tag, like the one-argument
    /// overloads.
    /// </summary>
    public static void DevelogFormatNT(string message, params object[] args)
    {
        Default.Develog(ToTag(null), ToMsg(message).ToFormat(args));
    }
    /// <summary>
    /// The message passes through ToMsg before ToFormat, so a null format string is formatted as "
    /// ".
    /// </summary>
    public static void DevelogFormat(object tag, string message, params object[] args)
    {
        Default.Develog(ToTag(tag), ToMsg(message).ToFormat(args));
    }

    public static void Debug(object message)
    {
        Default.Debug(ToTag(null), ToMsg(message));
    }
    public static void Debug(object tag, object message)
    {
        Default.Debug(ToTag(tag), ToMsg(message));
    }

    public static void DebugFormatNT(string message, params object[] args)
    {
        Default.Debug(ToTag(null), ToMsg(message).ToFormat(args));
    }
    public static void DebugFormat(object tag, string message, params object[] args)
    {
        Default.Debug(ToTag(tag), ToMsg(message).ToFormat(args));
    }

    public static void Info(object message)
    {
        Default.Info(ToTag(null), ToMsg(message));
    }
    public static void Info(object tag, object message)
    {
        Default.Info(ToTag(tag), ToMsg(message));
    }

    public static void InfoFormatNT(string message, params object[] args)
    {
        Default.Info(ToTag(null), ToMsg(message).ToFormat(args));
    }
    public static void InfoFormat(object tag, string message, params object[] args)
    {
        Default.Info(ToTag(tag), ToMsg(message).ToFormat(args));
    }


    public static void Warn(object message)
    {
        Default.Warn(ToTag(null), ToMsg(message));
    }
    public static void Warn(object tag, object message)
    {
        Default.Warn(ToTag(tag), ToMsg(message));
    }

    public static void WarnFormatNT(string message, params object[] args)
    {
        Default.Warn(ToTag(null), ToMsg(message).ToFormat(args));
    }
    public static void WarnFormat(object tag, string message, params object[] args)
    {
        Default.Warn(ToTag(tag), ToMsg(message).ToFormat(args));
    }

    
    public static void Error(object message)
    {
        Default.Error(ToTag(null), ToMsg(message));
    }
    public static void Error(object tag, object message)
    {
        Default.Error(ToTag(tag), ToMsg(message));
    }

    public static void ErrorFormatNT(string message, params object[] args)
    {
        Default.Error(ToTag(null), ToMsg(message).ToFormat(args));
    }
    public static void ErrorFormat(object tag, string message, params object[] args)
    {
        Default.Error(ToTag(tag), ToMsg(message).ToFormat(args));
    }

    
    /// <summary>
    /// The exception object is passed through unchanged; only the tag is converted.
    /// </summary>
    public static void Exception(System.Exception ex)
    {
        Default.Exception(ToTag(null), ex);
    }
    public static void Exception(object tag, System.Exception ex)
    {
        Default.Exception(ToTag(tag), ex);
    }
    /// <summary>
    /// Extension methods that let code write ex.PrintStackTrace(), routing the exception through
    /// the shared logger's Exception call.
    /// </summary>
    public static void PrintStackTrace(this System.Exception e)
    {
        Exception(e);
    }
    /// <summary>
    /// The TAG string goes through ToTag like any other tag, so passing null falls back to the
    /// default tag.
    /// </summary>
    public static void PrintStackTrace(this System.Exception e, string TAG)
    {
        Exception(TAG, e);
    }




    /// <summary>
    /// Every Ctx method uses the same three steps: assign the Unity object to Default.context, log
    /// once, then set context back to null.
    /// </summary>
    public static void DevelogCtx(Object context, object message)
    {
        Default.context = context;
        Default.Develog(ToTag(null), ToMsg(message));
        // Clearing here keeps this context from being attached to later calls that go through the
        // shared logger without one.
        Default.context = null;
    }
    public static void DevelogCtx(Object context, object tag, object message)
    {
        Default.context = context;
        Default.Develog(ToTag(tag), ToMsg(message));
        Default.context = null;
    }

    /// <summary>
    /// Formats with the shared logger's tag, as the non-Ctx NT form does, but with the context set
    /// for this one call.
    /// </summary>
    public static void DevelogFormatNTCtx(Object context, string message, params object[] args)
    {
        Default.context = context;
        Default.Develog(ToTag(null), ToMsg(message).ToFormat(args));
        Default.context = null;
    }
    public static void DevelogFormatCtx(Object context, object tag, string message, params object[] args)
    {
        Default.context = context;
        Default.Develog(ToTag(tag), ToMsg(message).ToFormat(args));
        Default.context = null;
    }

    public static void DebugCtx(Object context, object message)
    {
        Default.context = context;
        Default.Debug(ToTag(null), ToMsg(message));
        Default.context = null;
    }
    public static void DebugCtx(Object context, object tag, object message)
    {
        Default.context = context;
        Default.Debug(ToTag(tag), ToMsg(message));
        Default.context = null;
    }

    public static void DebugFormatCtx(Object context, object tag, string message, params object[] args)
    {
        Default.context = context;
        Default.Debug(ToTag(tag), ToMsg(message).ToFormat(args));
        Default.context = null;
    }

    public static void InfoCtx(Object context, object message)
    {
        Default.context = context;
        Default.Info(ToTag(null), ToMsg(message));
        Default.context = null;
    }
    public static void InfoCtx(Object context, object tag, object message)
    {
        Default.context = context;
        Default.Info(ToTag(tag), ToMsg(message));
        Default.context = null;
    }

    public static void InfoFormatCtx(Object context, object tag, string message, params object[] args)
    {
        Default.context = context;
        Default.Info(ToTag(tag), ToMsg(message).ToFormat(args));
        Default.context = null;
    }


    public static void WarnCtx(Object context, object message)
    {
        Default.context = context;
        Default.Warn(ToTag(null), ToMsg(message));
        Default.context = null;
    }
    public static void WarnCtx(Object context, object tag, object message)
    {
        Default.context = context;
        Default.Warn(ToTag(tag), ToMsg(message));
        Default.context = null;
    }

    public static void WarnFormatCtx(Object context, object tag, string message, params object[] args)
    {
        Default.context = context;
        Default.Warn(ToTag(tag), ToMsg(message).ToFormat(args));
        Default.context = null;
    }


    public static void ErrorCtx(Object context, object message)
    {
        Default.context = context;
        Default.Error(ToTag(null), ToMsg(message));
        Default.context = null;
    }
    public static void ErrorCtx(Object context, object tag, object message)
    {
        Default.context = context;
        Default.Error(ToTag(tag), ToMsg(message));
        Default.context = null;
    }

    public static void ErrorFormatCtx(Object context, object tag, string message, params object[] args)
    {
        Default.context = context;
        Default.Error(ToTag(tag), ToMsg(message).ToFormat(args));
        Default.context = null;
    }


    /// <summary>
    /// Same set, log and clear steps as the message overloads above, applied to an exception.
    /// </summary>
    public static void ExceptionCtx(Object context, System.Exception ex)
    {
        Default.context = context;
        Default.Exception(ToTag(null), ex);
        Default.context = null;
    }
    public static void ExceptionCtx(Object context, object tag, System.Exception ex)
    {
        Default.context = context;
        Default.Exception(ToTag(tag), ex);
        Default.context = null;
    }
}
