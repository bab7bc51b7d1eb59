/*
 * Bridges log4net to the debug console. As an appender, it copies each logging event into a
 * ConsolePlusEvent of plain values, appends it to a history and hands it to subscribers. The
 * history and the subscriber list are static, so every appender instance shares them. They last
 * for the life of the process. LevelIndices reduces log4net's levels to five, and LocationInfo and
 * StackFrameItem are serializable copies of log4net's location data.
 */
using System;
using System.Collections.Generic;
using log4net.Appender;
using log4net.Core;

namespace BelmeZa {
    public enum LevelIndices {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    [Serializable]
    public class StackFrameItem {
        public string ClassName { get; set; }
        public string MethodName { get; set; }
        public string FileName { get; set; }
        public string LineNumber { get; set; }
    }

    /// <summary>
    /// Where a log call was made, with the call stack above it.
    /// </summary>
    [Serializable]
    public class LocationInfo : StackFrameItem {
        public StackFrameItem[] StackFrames { get; set; }
    }

    /// <summary>
    /// A log4net appender that turns each logging event into a ConsolePlusEvent, keeps it in the
    /// history and raises it to the subscribers.
    /// </summary>
    public class Log4NetListener : AppenderSkeleton {
        private static readonly List<ConsolePlusEvent> mHistory = new List<ConsolePlusEvent>();
        /// <summary>
        /// Static: subscribers stay attached across scenes until they unsubscribe.
        /// </summary>
        private static event Action<object, ConsolePlusEvent> mLoggingEvent;

        public static void SubscribeToLoggingEvents(Action<object, ConsolePlusEvent> aHandler) {
            mLoggingEvent += aHandler;
        }

        public static void UnsubscribeFromLoggingEvents(Action<object, ConsolePlusEvent> aHandler) {
            mLoggingEvent -= aHandler;
        }

        public static IEnumerable<ConsolePlusEvent> GetHistory() {
            // Returns a snapshot array, so callers can enumerate while new events keep arriving.
            return mHistory.ToArray();
        }

        protected override void Append(LoggingEvent aLoggingEvent) {
            ConsolePlusEvent logEvent = new ConsolePlusEvent();
            logEvent.LoggerName = aLoggingEvent.LoggerName;
            logEvent.RenderedMessage = aLoggingEvent.RenderedMessage;
            logEvent.ThreadName = aLoggingEvent.ThreadName;
            logEvent.TimeStamp = aLoggingEvent.TimeStamp;
            // Milliseconds since log4net's start time, truncated; an event 1.5 s after start gives
            // 1500.
            logEvent.TimeStamp_ms = (long)(aLoggingEvent.TimeStampUtc - LoggingEvent.StartTimeUtc).TotalMilliseconds;
            logEvent.LocationInformation = ToLocationInfo(aLoggingEvent.LocationInformation);
            logEvent.ExceptionObject = aLoggingEvent.ExceptionObject;
            logEvent.UserName = aLoggingEvent.UserName;
            logEvent.Domain = aLoggingEvent.Domain;
            logEvent.Identity = aLoggingEvent.Identity;
            // With no layout configured, the rendered message is used as is.
            logEvent.LaidOutMessage = Layout != null ? RenderLoggingEvent(aLoggingEvent) : aLoggingEvent.RenderedMessage;
            // Only messages wrapped in LogMessageWithContext carry a Unity context object; all
            // others get null.
            LogMessageWithContext withContext = aLoggingEvent.MessageObject as LogMessageWithContext;
            logEvent.UnityContext = withContext != null ? withContext.Context : null;
            logEvent.LevelIndex = ToLevelIndex(aLoggingEvent.Level);

            // Every event is kept; nothing here trims the history.
            mHistory.Add(logEvent);
            // The delegate is copied to a local so the same value is tested and then called.
            Action<object, ConsolePlusEvent> handler = mLoggingEvent;
            if (handler != null) {
                handler(this, logEvent);
            }
        }

        private static LevelIndices ToLevelIndex(Level aLevel) {
            // Tested from the highest level down, so each level lands in the largest bucket it
            // reaches. A custom level between Warn and Error becomes Warn, and anything below Info
            // becomes Debug.
            if (aLevel >= Level.Fatal) return LevelIndices.Fatal;
            if (aLevel >= Level.Error) return LevelIndices.Error;
            if (aLevel >= Level.Warn) return LevelIndices.Warn;
            if (aLevel >= Level.Info) return LevelIndices.Info;
            return LevelIndices.Debug;
        }

        private static LocationInfo ToLocationInfo(log4net.Core.LocationInfo aLocation) {
            if (aLocation == null) {
                return null;
            }
            List<StackFrameItem> frames = new List<StackFrameItem>();
            // A location without frames gets an empty array, never null.
            if (aLocation.StackFrames != null) {
                foreach (log4net.Core.StackFrameItem frame in aLocation.StackFrames) {
                    frames.Add(new StackFrameItem { ClassName = frame.ClassName, MethodName = frame.Method.Name, FileName = frame.FileName, LineNumber = frame.LineNumber });
                }
            }
            return new LocationInfo {
                ClassName = aLocation.ClassName,
                MethodName = aLocation.MethodName,
                FileName = aLocation.FileName,
                LineNumber = aLocation.LineNumber,
                StackFrames = frames.ToArray()
            };
        }
    }
}
