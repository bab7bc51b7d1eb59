/*
 * Suspend silences a log4net hierarchy logger by setting its level to Off, and Resume restores its
 * earlier level. The old level is kept in a ConditionalWeakTable keyed by the logger, so the table
 * does not keep an abandoned logger alive. Loggers of any other kind are ignored by both methods.
 */
using System.Runtime.CompilerServices;
using log4net.Core;

namespace BelmeZa
{
    public static class LoggerExtension
    {
        private sealed class SuspendedLevel
        {
            public Level m_Level;
        }

        private static readonly ConditionalWeakTable<ILogger, SuspendedLevel> m_Suspended = new ConditionalWeakTable<ILogger, SuspendedLevel>();

        /// <summary>
        /// Stops the logger from writing (its level is set to Off) until Resume.
        /// </summary>
        public static void Suspend(this ILogger aLogger)
        {
            log4net.Repository.Hierarchy.Logger logger = aLogger as log4net.Repository.Hierarchy.Logger;
            SuspendedLevel suspended;
            // A second Suspend does nothing, so the saved level is never overwritten with Off.
            if (logger != null && !m_Suspended.TryGetValue(aLogger, out suspended))
            {
                m_Suspended.Add(aLogger, new SuspendedLevel { m_Level = logger.Level });
                logger.Level = Level.Off;
            }
        }

        /// <summary>
        /// Gives a suspended logger back the level it had.
        /// </summary>
        public static void Resume(this ILogger aLogger)
        {
            log4net.Repository.Hierarchy.Logger logger = aLogger as log4net.Repository.Hierarchy.Logger;
            SuspendedLevel suspended;
            if (logger != null && m_Suspended.TryGetValue(aLogger, out suspended))
            {
                // The entry is removed after restoring, so the logger can be suspended again
                // later. A logger that was never suspended is left untouched.
                logger.Level = suspended.m_Level;
                m_Suspended.Remove(aLogger);
            }
        }
    }
}
