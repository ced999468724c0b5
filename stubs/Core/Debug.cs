// Stand-in for UnityEngine.Debug, LogType and UnityException (Unity engine): logs are recorded in Host.logs and written to the console.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public partial class UnityException : Exception
    {
    }

    public static partial class Debug
    {
        internal static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            Host.logs.Add((type, text));
            if (Host.logToConsole) Console.WriteLine($"[{type}] {text}");
        }

        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context is dropped here; Unity uses it only to point at the object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        public static void Break() { } // pauses the editor player: nothing to pause here
    }
}
