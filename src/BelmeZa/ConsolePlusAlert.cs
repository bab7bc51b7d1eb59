/*
 * Shows error and fatal log entries one at a time in an on-screen panel at runtime. Init
 * subscribes OnNewLoggingEvent to the log listener and replays its history, so entries logged
 * before the component existed are queued too, each stored in mLogs as a rendered string. Update
 * moves to the next queued entry once the current one has timed out and is not pinned. OnGUI draws
 * that entry with Close, countdown and Console buttons and recomputes the elapsed time.
 * ActivateAlertError is the entry point that creates or destroys the single instance.
 */
using AllalorTools.Reflection;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BelmeZa {
    public class ConsolePlusAlert : MonoSingleton<ConsolePlusAlert> {
        #region Constant/Readonly

        /// <summary>
        /// Sizes are read from Screen once, when the component is created, so a later resolution
        /// change does not resize the panel.
        /// </summary>
        private readonly float mSizeButton = Screen.height * 0.1f;
        private readonly float mSizePanelLogHeight = Screen.height * 0.3f;
        private readonly float mSizePanelLogWidth = Screen.width;

        /// <summary>
        /// Seconds each entry stays on screen unless pinned.
        /// </summary>
        private const float TIME_DISPLAY = 10f;

        #endregion Constant/Readonly

        #region Fields

        static Color mColorText = Color.red;
        /// <summary>
        /// Index into mLogs of the entry being shown; -1 means none yet, and OnGUI never draws in
        /// that state because mCurrentTime starts at TIME_DISPLAY.
        /// </summary>
        int mCurrentLogDisplay = -1;
        float mCurrentTime = TIME_DISPLAY;
        Texture2D mErrorIcon;
        List<string> mLogs = new List<string>(256);
        /// <summary>
        /// Set by the countdown button; while true the entry stays up and Update does not advance
        /// past it.
        /// </summary>
        bool mKeepDisplay;
        Vector2 mScrollPos = Vector2.one;
        /// <summary>
        /// Real-time moment the current entry appeared; elapsed time is measured from it.
        /// </summary>
        float mTimeRef;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Static and write-only, so the colour applies to whichever instance draws next.
        /// </summary>
        public static Color ColorAlertText { set { mColorText = value; } }

        #endregion Properties

        #region Unity methods

        protected override void Init() {
            Log4NetListener.SubscribeToLoggingEvents(OnNewLoggingEvent);
            // History is replayed after subscribing, passing a null sender.
            foreach (ConsolePlusEvent logEvent in Log4NetListener.GetHistory()) {
                OnNewLoggingEvent(null, logEvent);
            }

            // The icon comes from a resource embedded in the assembly; LoadImage replaces the
            // placeholder 24x24 size with the image's own.
            Stream imageIcon = typeof(ConsolePlusAlert).GetAssembly().GetManifestResourceStream("BelmeZa.Console.Resources.error.png");
            using (BinaryReader reader = new BinaryReader(imageIcon)) {
                mErrorIcon = new Texture2D(24, 24);
                mErrorIcon.LoadImage(reader.ReadBytes((int)imageIcon.Length));

                // Kept across scene loads so queued errors survive level changes.
                DontDestroyOnLoad(gameObject);
            }
        }

        protected override void OnDestroy() {
            // Unsubscribing first stops the listener from calling into this destroyed component;
            // the queued entries are then released.
            Log4NetListener.UnsubscribeFromLoggingEvents(OnNewLoggingEvent);
            mLogs.Clear();
            mLogs = null;
            base.OnDestroy();
        }

        private void Update() {
            // Advances only when the timer has run out, the entry isn't pinned and a newer entry
            // exists; e.g. with 3 entries and index 1 it moves to 2, then stops there.
            if (mCurrentTime >= TIME_DISPLAY && !mKeepDisplay && mCurrentLogDisplay < mLogs.Count - 1) {
                mCurrentTime = 0;
                mTimeRef = Time.realtimeSinceStartup;

                mCurrentLogDisplay++;
            }
        }

        private void OnGUI() {
            if (mCurrentTime < TIME_DISPLAY || mKeepDisplay) {
                // While the full console screen exists nothing is drawn and mCurrentTime isn't
                // refreshed, so Update cannot advance; once it is gone, elapsed time is recomputed
                // from mTimeRef and includes the hidden period.
                if (!ConsolePlusScreen.IsInstantiated) {
                    // realtimeSinceStartup ignores Time.timeScale, so the countdown runs even when
                    // the game is paused.
                    mCurrentTime = Time.realtimeSinceStartup - mTimeRef;

                    GUIStyle styleGroup = GUI.skin.box;
                    GUILayout.BeginHorizontal(styleGroup, GUILayout.Height(mSizePanelLogHeight), GUILayout.Width(mSizePanelLogWidth));

                    GUIStyle styleMessage = new GUIStyle();
                    styleMessage.fontStyle = FontStyle.Bold;
                    styleMessage.fontSize = 18;
                    styleMessage.normal.textColor = mColorText;
                    GUILayout.BeginVertical();
                    // Shows a one-based position, e.g. index 1 of 5 entries reads "2 / 5".
                    GUILayout.Label(new GUIContent(mCurrentLogDisplay + 1 + " / " + mLogs.Count), styleMessage);
                    GUILayout.FlexibleSpace();

                    if (GUILayout.Button("Close", GUILayout.Width(mSizeButton), GUILayout.Height(mSizeButton))) {
                        // Forcing the timer to its limit hides the panel and lets Update show the
                        // next entry on its next run.
                        mCurrentTime = TIME_DISPLAY;
                        mKeepDisplay = false;
                    }

                    if (!mKeepDisplay) {
                        // Countdown label, e.g. 10 - 3.26 gives "6.7"; pressing it pins the entry.
                        float remainingTime = TIME_DISPLAY - mCurrentTime;
                        if (GUILayout.Button(remainingTime.ToString("0.0"), GUILayout.Width(mSizeButton), GUILayout.Height(mSizeButton))) {
                            mKeepDisplay = true;
                        }
                    }

                    if (mKeepDisplay) {
                        if (GUILayout.Button("Console", GUILayout.Width(mSizeButton), GUILayout.Height(mSizeButton))) {
                            ConsolePlusScreen.ActivateDebuggerDevice(true, true);
                        }
                    }

                    GUILayout.EndVertical();

                    // Same style object reused at a smaller size for the entry's text.
                    styleMessage.fontSize = 15;
                    mScrollPos = GUILayout.BeginScrollView(mScrollPos);
                    foreach (string item in LogMessageUtils.Crop(mLogs[mCurrentLogDisplay])) {
                        GUILayout.Label(item, styleMessage);
                    }
                    GUILayout.EndScrollView();

                    GUILayout.EndHorizontal();
                }
            }
        }

        #endregion Unity methods

        #region Public methods

        /// <param name="aEvenIfInEditor">Debug purpose only</param>
        public static void ActivateAlertError(bool aActivate, bool aEvenIfInEditor = false) {
            if (!ConsolePlusAlert.IsInstantiated) {
                if (aActivate) {
                    // Nothing is created inside the editor unless aEvenIfInEditor is set.
                    if (aEvenIfInEditor || !Application.isEditor) {
                        GameObject obj = new GameObject("_AlertPopup");
                        obj.AddComponent<ConsolePlusAlert>();
                    }
                }
            }

            // Deactivation destroys the instance's GameObject immediately, which runs OnDestroy
            // and drops all queued entries.
            if (!aActivate && ConsolePlusAlert.IsInstantiated) {
                DestroyImmediate(ConsolePlusAlert.Instance.gameObject);
            }
        }

        public void OnNewLoggingEvent(object aSender, ConsolePlusEvent aLogEvt) {
            // Only Error and Fatal events are queued; other levels are ignored.
            switch (aLogEvt.LevelIndex) {
                case LevelIndices.Error:
                case LevelIndices.Fatal: {
                    System.Text.StringBuilder builder = new System.Text.StringBuilder();

                    ConsolePlusRendering.RenderLaidOutMessage(builder, aLogEvt);
                    // Stack frames are appended only when location info exists, since
                    // RenderStackFrames dereferences it.
                    if (aLogEvt.LocationInformation != null) {
                        ConsolePlusRendering.RenderStackFrames(builder, aLogEvt);
                    }
                    mLogs.Add(builder.ToString());
                }
                    break;
            }
        }

        #endregion Public methods
    }
}
