namespace MINEZA.Utils
{
    /// <summary>
    /// SDK 로그 / The SDK's log, written to Unity's console.
    /// </summary>
    public static class Logger
    {
        public static void Debug(string message) => UnityEngine.Debug.Log(message);
        public static void Error(string message) => UnityEngine.Debug.LogError(message);
        public static void Exception(System.Exception e) => UnityEngine.Debug.LogException(e);

        /// <summary>
        /// Logs an error when the condition does not hold.
        /// </summary>
        public static void Assert(bool condition, string message = null)
        {
            if (!condition)
                UnityEngine.Debug.LogError("Assertion failed" + (message == null ? "" : ": " + message));
        }
    }
}
