/*
 * Turns an RDataSnapshot into semicolon-separated text for log4net and sends log4net events to
 * Unity's log. The renderer writes header lines first, then an optional memory total, then a
 * detail table whose columns depend on the snapshot's flags. The TriStateBool helpers turn a
 * three-state value into a bool. The appender maps each event's level to a Unity log type and
 * passes the rendered text, plus any context, to LogMessageUtils.CropAndLog.
 */
namespace BelmeZa {
    public sealed class RDataSnapshotCsvRenderer : ObjectRendererSkeleton {
        // Members
        private readonly char SEPARATOR = ';';

        // Constructor
        public RDataSnapshotCsvRenderer() {
        }

        protected override bool ValidateRenderedType(object aObj) {
            // DoRenderObject casts aObj directly, so it relies on getting only objects that pass
            // this check.
            return aObj is RDataSnapshot;
        }

        protected override void DoRenderObject(log4net.ObjectRenderer.RendererMap aRendererMap, object aObj, System.IO.TextWriter aWriter) {
            RDataSnapshot rDataSnapshotObj = (RDataSnapshot) aObj;

            // Headers
            aWriter.WriteLine("RDATA SNAPSHOT ({0:G})", rDataSnapshotObj.Flags);
            // N0 writes the count with group separators and no decimals; under an en-US culture,
            // 12345 becomes "12,345".
            aWriter.WriteLine("Total References on RDatas{0}{1:N0}", SEPARATOR, rDataSnapshotObj.RefCountTotal);

            // The blank line is written only in this branch, so when the memory flag is off the
            // headers run straight into the table.
            if (rDataSnapshotObj.Flags.HasAllFlags(SnapshotFlags.RDataMemorySnapshot)) {
                // The blank line separates headers from the body.
                aWriter.WriteLine("Total RData Memory{0}{1:N0}", SEPARATOR, rDataSnapshotObj.TotalRDataMemory ?? 0);
                aWriter.WriteLine();
            }

            // Body
            if (rDataSnapshotObj.Flags.HasAllFlags(SnapshotFlags.RDataDetailsSnapshot)) {
                // The MEMORY column appears only when this flag is set as well; otherwise each row
                // has five columns instead of six.
                if (rDataSnapshotObj.Flags.HasAllFlags(SnapshotFlags.RDataDetailsMemorySnapshot)) {
                    aWriter.WriteLine("TYPE{0}NAME{0}PATH{0}COUNT{0}MEMORY{0}LOADED", SEPARATOR);
                    foreach (RDataDetails details in rDataSnapshotObj.RDataDetails) {
                        // Placeholder 0 is the separator, so the row fields start at 1 and line up
                        // with the header order.
                        aWriter.WriteLine("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}",
                            /*0*/SEPARATOR,
                            /*1*/details.Type,
                            /*2*/details.Name,
                            /*3*/details.Path,
                            /*4*/details.Count,
                            /*5*/details.Memory ?? 0,
                            /*6*/details.Loaded
                        );
                    }
                } else {
                    aWriter.WriteLine("TYPE{0}NAME{0}PATH{0}COUNT{0}LOADED", SEPARATOR);
                    foreach (RDataDetails details in rDataSnapshotObj.RDataDetails) {
                        aWriter.WriteLine("{1}{0}{2}{0}{3}{0}{4}{0}{5}",
                            /*0*/SEPARATOR,
                            /*1*/details.Type,
                            /*2*/details.Name,
                            /*3*/details.Path,
                            /*4*/details.Count,
                            /*5*/details.Loaded
                        );
                    }
                }
            }
        }
    }

    /* Extensions */
    public static class TriStateBoolExtension {
        /// <summary>
        /// Only Undefined counts as not defined; True and False both return true here.
        /// </summary>
        public static bool IsDefined(this TriStateBool vTsb) {
            return vTsb != TriStateBool.Undefined;
        }

        /// <summary>
        /// Undefined throws InvalidCastException, so callers must check IsDefined first when the
        /// value may be unset.
        /// </summary>
        public static bool ToBool(this TriStateBool vTsb) {
            if (vTsb.IsDefined()) {
                return vTsb == TriStateBool.True;
            } else {
                throw new System.InvalidCastException("TriStateBool.Undefined cannot be converted to a bool value.");
            }
        }
    }

    public class UnityDebugAppender : log4net.Appender.AppenderSkeleton {
        /// <summary>
        /// The handler is read once, when the class is first used, and every appender instance
        /// shares it.
        /// </summary>
        private static UnityEngine.ILogHandler m_UnityLogHandler = UnityEngine.Debug.logger.logHandler;

        /* Constructor */
        public UnityDebugAppender() {
        }

        /* Properties */
        protected override bool RequiresLayout {
            // Returning true makes RenderLoggingEvent format messages through the configured
            // layout.
            get { return true; }
        }

        /* Methods */
        protected override void Append(log4net.Core.LoggingEvent loggingEvent) {
            UnityEngine.LogType logType;
            // Info and lower levels map to Log, levels above Info up to Warn map to Warning, and
            // anything higher, such as Error or Fatal, maps to Error.
            if (loggingEvent.Level <= log4net.Core.Level.Info) {
                logType = UnityEngine.LogType.Log;
            } else if (loggingEvent.Level <= log4net.Core.Level.Warn) {
                logType = UnityEngine.LogType.Warning;
            } else {
                logType = UnityEngine.LogType.Error;
            }

            // A context is passed only for LogMessageWithContext messages; all other messages log
            // with a null context.
            if (loggingEvent.MessageObject is LogMessageWithContext) {
                LogMessageUtils.CropAndLog(RenderLoggingEvent(loggingEvent), m_UnityLogHandler, logType, ((LogMessageWithContext) loggingEvent.MessageObject).Context);
            } else {
                LogMessageUtils.CropAndLog(RenderLoggingEvent(loggingEvent), m_UnityLogHandler, logType, null);
            }
        }
    }
}
