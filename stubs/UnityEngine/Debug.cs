// Stand-in for the Unity engine: Debug (log to the console, counts errors and exceptions for the tests).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static int errorCount, exceptionCount; // stand-in
        /// <summary>
        /// Fixed at true here; Unity gives false in a player built without the development option.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { Console.WriteLine(message); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }

        public static void LogError(object message)
        {
            errorCount++;
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }

        public static void LogException(Exception exception)
        {
            exceptionCount++;
            Console.Error.WriteLine("Exception: " + exception);
        }

        /// <summary>
        /// These draw calls do nothing in this stub; Unity draws the lines in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }
}
