// Stand-in for UnityEngine.Application: the app's identity, play state, log events and stack-trace settings.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum StackTraceLogType
    {
        None = 0,
        ScriptOnly = 1,
        Full = 2
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static readonly Dictionary<LogType, StackTraceLogType> s_StackTraceTypes = new Dictionary<LogType, StackTraceLogType>();

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        public static string identifier => EngineHost.identifier;
        /// <summary>The host's folder, made when first asked for, as the player has it ready.</summary>
        public static string persistentDataPath => System.IO.Directory.CreateDirectory(EngineHost.persistentDataPath).FullName;
        public static string temporaryCachePath => System.IO.Directory.CreateDirectory(EngineHost.temporaryCachePath).FullName;
        public static string version => EngineHost.version;
        /// <summary>Kept only: the host's loop sets the pace.</summary>
        public static int targetFrameRate { get; set; } = -1;
        public static bool isPlaying { get; internal set; }
        public static bool isEditor => false;

        /// <summary>Opens nothing: the URL is recorded in EngineHost.openedURLs for the host to show.</summary>
        public static void OpenURL(string url) => EngineHost.openedURLs.Add(url);
        /// <summary>Quits at the end of the frame.</summary>
        public static void Quit() => EngineHost.RequestQuit();

        public static StackTraceLogType GetStackTraceLogType(LogType logType)
        {
            lock (s_StackTraceTypes)
                return s_StackTraceTypes.TryGetValue(logType, out var type) ? type : StackTraceLogType.ScriptOnly;
        }
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType)
        {
            lock (s_StackTraceTypes) s_StackTraceTypes[logType] = stackTraceType;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type, bool threaded)
        {
            if (GetStackTraceLogType(type) == StackTraceLogType.None) stackTrace = "";
            (threaded ? logMessageReceivedThreaded : logMessageReceived)?.Invoke(condition, stackTrace, type);
        }
    }
}
