/*
 * Serializable record of one logging event, holding logger name, messages, thread, timestamps,
 * location, exception, user details, a Unity context object and the level as plain get/set
 * properties with no validation.
 */
using System;
using UnityEngine;

namespace BelmeZa {
    [Serializable]
    public class ConsolePlusEvent {
        #region Constant/Readonly

        /// <summary>
        /// LevelDisplayName indexes this array by the integer value of LevelIndex, so the order
        /// here decides which name each level gets.
        /// </summary>
        private static readonly string[] mLevelNames = { "DEBUG", "INFO", "WARN", "ERROR", "FATAL" };

        #endregion Constant/Readonly

        #region Fields

        private string mLaidOutMessage;
        private UnityEngine.Object mUnityContext;
        private LevelIndices mLevelIndex;

        private string mLoggerName;
        private string mRenderedMessage;
        private string mThreadName;
        private DateTime mTimeStamp;
        /// <summary>
        /// Kept separately from TimeStamp; nothing here keeps the two in step. RenderTimeStamp_ms
        /// prints it followed by "ms ".
        /// </summary>
        private long mTimeStamp_ms;
        /// <summary>
        /// May be null; ConsolePlusAlert checks it before rendering stack frames, and the location
        /// render helpers read it without a check.
        /// </summary>
        private LocationInfo mLocationInformation;
        private Exception mExceptionObject;

        private string mUserName;
        private string mDomain;
        private string mIdentity;

        #endregion Fields

        #region Properties

        public string LoggerName {
            get { return mLoggerName; }
            set { mLoggerName = value; }
        }

        public string RenderedMessage {
            get { return mRenderedMessage; }
            set { mRenderedMessage = value; }
        }

        public string ThreadName {
            get { return mThreadName; }
            set { mThreadName = value; }
        }

        public DateTime TimeStamp {
            get { return mTimeStamp; }
            set { mTimeStamp = value; }
        }

        public long TimeStamp_ms {
            get { return mTimeStamp_ms; }
            set { mTimeStamp_ms = value; }
        }

        public LocationInfo LocationInformation {
            get { return mLocationInformation; }
            set { mLocationInformation = value; }
        }

        public Exception ExceptionObject {
            get { return mExceptionObject; }
            set { mExceptionObject = value; }
        }

        public string UserName {
            get { return mUserName; }
            set { mUserName = value; }
        }

        public string Domain {
            get { return mDomain; }
            set { mDomain = value; }
        }

        public string Identity {
            get { return mIdentity; }
            set { mIdentity = value; }
        }

        /// <summary>
        /// The text ConsolePlusAlert queues for display, appended as-is by RenderLaidOutMessage.
        /// </summary>
        public string LaidOutMessage {
            get { return mLaidOutMessage; }
            set { mLaidOutMessage = value; }
        }

        public UnityEngine.Object UnityContext {
            get { return mUnityContext; }
            set { mUnityContext = value; }
        }

        public LevelIndices LevelIndex {
            get { return mLevelIndex; }
            set { mLevelIndex = value; }
        }

        /// <summary>
        /// Indexes mLevelNames by the level's integer value, e.g. 3 yields "ERROR"; a value outside
        /// 0 to 4 throws IndexOutOfRangeException.
        /// </summary>
        public string LevelDisplayName { get { return mLevelNames[(int)mLevelIndex]; } }

        #endregion Properties
    }
}
