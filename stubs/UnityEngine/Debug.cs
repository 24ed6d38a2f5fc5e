// Stand-in for UnityEngine.Debug: log lines to standard output and to Application's log events.
using System;
using System.Threading;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        static readonly object s_Lock = new object();

        /// <summary>
        /// Log and LogWarning pass an empty stack trace to the log events, while Unity passes the
        /// caller's stack trace for these types too.
        /// </summary>
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", "");
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", "");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", Environment.StackTrace);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Write(LogType.Exception, $"{exception.GetType().FullName}: {exception.Message}", exception.StackTrace ?? "");
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

        static void Write(LogType type, string message, string stackTrace)
        {
            lock (s_Lock)
                Console.Out.WriteLine(type == LogType.Log ? message : $"{type}: {message}");
            if (Thread.CurrentThread.ManagedThreadId == EngineHost.s_MainThreadId)
                Application.RaiseLog(message, stackTrace, type, false);
            Application.RaiseLog(message, stackTrace, type, true);
        }
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>Unity's assertions: scripts import the namespace; nothing in the build asserts.</summary>
    public static class Assert { }
}
