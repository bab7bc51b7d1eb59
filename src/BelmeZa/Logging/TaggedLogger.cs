/*
 * A per-tag front to Unity's logger. It prefixes each message with its tag in brackets and skips
 * log types the engine logger does not allow. Get returns the same instance for a given tag every
 * time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BelmeZa.Logging
{
    /// <summary>
    /// A logger whose messages go to the engine log under one tag, one logger per tag.
    /// </summary>
    public class TaggedLogger
    {
        /// <summary>
        /// Entries are never removed: one logger lives per distinct tag requested.
        /// </summary>
        private static readonly Dictionary<string, TaggedLogger> m_Loggers = new Dictionary<string, TaggedLogger>();

        private readonly string m_Tag;

        private TaggedLogger(string aTag)
        {
            m_Tag = aTag;
        }

        public static TaggedLogger Get(string aTag)
        {
            TaggedLogger logger;
            if (!m_Loggers.TryGetValue(aTag, out logger))
            {
                logger = new TaggedLogger(aTag);
                m_Loggers.Add(aTag, logger);
            }
            return logger;
        }

        public bool CanLog(LogType aLogType)
        {
            return Debug.unityLogger.IsLogTypeAllowed(aLogType);
        }

        public void LogFormat(LogType aLogType, string aFormat, params object[] aArgs)
        {
            if (CanLog(aLogType))
            {
                // The tag is prepended to the format string before formatting; tag Pool with
                // format "x {0}" and argument 3 gives "[Pool] x 3".
                Debug.unityLogger.LogFormat(aLogType, null, "[" + m_Tag + "] " + aFormat, aArgs);
            }
        }
    }
}
