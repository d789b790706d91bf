// Stands in for Unity's engine (UnityEngine): Debug — logs to the console with a level prefix and raises Application.logMessageReceived.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static readonly object s_Lock = new object();
        [ThreadStatic] static bool s_InHandler;

        /// <summary>
        /// Always true here; Unity returns false in non-development player builds.
        /// </summary>
        public static bool isDebugBuild => true;
        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context object is ignored in every overload here; Unity uses it to select the object
        /// from the editor console.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context) =>
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, Trim(exception.StackTrace));
        /// <summary>
        /// DrawLine and DrawRay draw nothing here; Unity draws the lines in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }

        /// <summary>The stack trace less the reflection frames of the by-name message dispatch.</summary>
        static string Trim(string stackTrace) => stackTrace == null ? "" : string.Join(Environment.NewLine,
            stackTrace.Split(Environment.NewLine).Where(l => !l.TrimStart().StartsWith("at System.Reflection.") && !l.TrimStart().StartsWith("at InvokeStub_")));

        static void Write(LogType type, object message, string stackTrace = "")
        {
            string text = message == null ? "Null" : message.ToString();
            lock (s_Lock) Console.Out.WriteLine("[" + (type == LogType.Log ? "Log" : type.ToString()) + "] " + text + (stackTrace.Length > 0 ? Environment.NewLine + stackTrace : ""));
            if (s_InHandler) return;
            s_InHandler = true;
            try { Application.RaiseLog(text, stackTrace, type); }
            catch (Exception e) { lock (s_Lock) Console.Out.WriteLine("[Exception] in a log handler: " + e); }
            finally { s_InHandler = false; }
        }
    }
}
