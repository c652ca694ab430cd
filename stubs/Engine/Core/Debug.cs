// Stand-in for the Unity engine's UnityEngine.Debug (and ILogger bits): each Log* line is written to standard
// output (the stand-in's console); a Logged event lets tests and the console watch the log.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static readonly object s_Lock = new object();

        /// <summary>Stand-in helper: raised for each logged line (type, message).</summary>
        public static event Action<LogType, string> Logged;

        static string Ctx(Object context)
        {
            return Object.IsAlive(context) ? " [" + context.name + "]" : "";
        }

        internal static void Write(LogType type, string message)
        {
            string prefix;
            switch (type)
            {
                case LogType.Error: prefix = "[Error] "; break;
                case LogType.Assert: prefix = "[Assert] "; break;
                case LogType.Warning: prefix = "[Warning] "; break;
                case LogType.Exception: prefix = "[Exception] "; break;
                default: prefix = ""; break;
            }
            lock (s_Lock)
            {
                Console.Out.WriteLine(prefix + message);
                Console.Out.Flush();
            }
            var h = Logged;
            if (h != null)
            {
                try { h(type, message); } catch (Exception) { }
            }
        }

        static string Str(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Write(LogType.Log, Str(message)); }
        public static void LogWarning(object message) { Write(LogType.Warning, Str(message)); }
        public static void LogError(object message) { Write(LogType.Error, Str(message)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception == null ? "Null" : exception.ToString()); }
        public static void LogException(Exception exception, Object context) { Write(LogType.Exception, (exception == null ? "Null" : exception.ToString()) + Ctx(context)); }
    }
}
