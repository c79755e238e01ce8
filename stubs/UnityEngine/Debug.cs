// Stand-in for Unity's Debug: logs go to the console (warnings and errors to stderr) and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static readonly object s_Lock = new object();
        static void Write(LogType type, object message, string stackTrace = "")
        {
            var text = message == null ? "Null" : message.ToString();
            lock (s_Lock)
            {
                if (type == LogType.Log) Console.Out.WriteLine(text);
                else Console.Error.WriteLine(type + ": " + text + (stackTrace != "" ? "\n" + stackTrace : ""));
            }
            Application.RaiseLog(text, stackTrace, type);
        }
        /// <summary>
        /// Log, LogWarning and LogError pass an empty stack trace here, where Unity normally
        /// supplies the calling stack.
        /// </summary>
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? ""); }
    }
}
