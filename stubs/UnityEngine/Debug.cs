// Stand-in for the game engine (UnityEngine): the engine log (Debug, its Logger and log handler).
// The default handler writes each message to the standard output and raises
// Application.logMessageReceived, as the engine's console would receive it.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public interface ILogHandler
    {
        void LogFormat(LogType aLogType, Object aContext, string aFormat, params object[] aArgs);
        void LogException(Exception aException, Object aContext);
    }

    public class Logger : ILogHandler
    {
        public Logger(ILogHandler aLogHandler)
        {
            logHandler = aLogHandler;
            logEnabled = true;
            filterLogType = LogType.Log;
        }

        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; }
        public LogType filterLogType { get; set; }

        /// <summary>Errors and exceptions always pass; other types pass up to the filter, in the enum's order.</summary>
        public bool IsLogTypeAllowed(LogType aLogType)
        {
            if (!logEnabled) return false;
            return aLogType == LogType.Exception || filterLogType == LogType.Exception || aLogType <= filterLogType;
        }

        public void LogFormat(LogType aLogType, Object aContext, string aFormat, params object[] aArgs)
        {
            if (IsLogTypeAllowed(aLogType)) logHandler.LogFormat(aLogType, aContext, aFormat, aArgs);
        }

        public void LogFormat(LogType aLogType, string aFormat, params object[] aArgs) { LogFormat(aLogType, null, aFormat, aArgs); }

        /// <summary>
        /// A null message is formatted into an empty string here, whereas Unity logs the word Null.
        /// </summary>
        public void Log(LogType aLogType, object aMessage) { LogFormat(aLogType, null, "{0}", aMessage); }

        public void LogException(Exception aException, Object aContext)
        {
            if (logEnabled) logHandler.LogException(aException, aContext);
        }
    }

    internal sealed class DebugLogHandler : ILogHandler
    {
        public void LogFormat(LogType aLogType, Object aContext, string aFormat, params object[] aArgs)
        {
            string message = aArgs == null || aArgs.Length == 0 ? aFormat : string.Format(aFormat, aArgs);
            Console.WriteLine(aLogType == LogType.Log ? message : aLogType + ": " + message);
            // The stack trace passed on is always empty in this stub, unlike Unity, which passes
            // the call's trace according to its stack trace settings.
            Application.RaiseLogMessage(message, string.Empty, aLogType);
        }

        public void LogException(Exception aException, Object aContext)
        {
            Console.WriteLine("Exception: " + aException);
            Application.RaiseLogMessage(aException.GetType().Name + ": " + aException.Message, aException.StackTrace ?? string.Empty, LogType.Exception);
        }
    }

    public static class Debug
    {
        static readonly Logger s_Logger = new Logger(new DebugLogHandler());

        public static Logger unityLogger { get { return s_Logger; } }

        [Obsolete("Debug.logger is obsolete. Please use Debug.unityLogger instead")]
        public static Logger logger { get { return s_Logger; } }

        public static void Log(object aMessage) { s_Logger.Log(LogType.Log, aMessage); }
        public static void Log(object aMessage, Object aContext) { s_Logger.LogFormat(LogType.Log, aContext, "{0}", aMessage); }
        public static void LogWarning(object aMessage) { s_Logger.Log(LogType.Warning, aMessage); }
        public static void LogWarning(object aMessage, Object aContext) { s_Logger.LogFormat(LogType.Warning, aContext, "{0}", aMessage); }
        public static void LogError(object aMessage) { s_Logger.Log(LogType.Error, aMessage); }
        public static void LogError(object aMessage, Object aContext) { s_Logger.LogFormat(LogType.Error, aContext, "{0}", aMessage); }
        public static void LogException(Exception aException) { s_Logger.LogException(aException, null); }
        public static void LogFormat(string aFormat, params object[] aArgs) { s_Logger.LogFormat(LogType.Log, aFormat, aArgs); }
        public static void LogWarningFormat(string aFormat, params object[] aArgs) { s_Logger.LogFormat(LogType.Warning, aFormat, aArgs); }
        public static void LogErrorFormat(string aFormat, params object[] aArgs) { s_Logger.LogFormat(LogType.Error, aFormat, aArgs); }
    }
}
