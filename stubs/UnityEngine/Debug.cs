// Stand-in for Unity's Debug log, for running the game's scripts without the engine.
using System;

namespace UnityEngine
{
    // Writes each message to the console as one line: "[Log] msg", "[Warning] msg" or "[Error] msg".
    public static class Debug
    {
        public static void Log(object message)
        {
            Write("Log", message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning", message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write("Warning", message);
        }

        public static void LogError(object message)
        {
            Write("Error", message);
        }

        private static void Write(string kind, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.Out.WriteLine("[" + kind + "] " + text);
        }
    }
}
