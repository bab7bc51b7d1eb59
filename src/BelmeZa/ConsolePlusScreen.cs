/*
 * An on-screen debug console that survives scene loads. Each GUI pass draws every event in
 * Log4NetListener's history, level then laid-out message, inside one scroll view with a Close
 * button. ActivateDebuggerDevice creates or destroys the single instance.
 */
using UnityEngine;

namespace BelmeZa {
    /// <summary>
    /// The full console: every logged event of the history, laid out, in a scroll view.
    /// </summary>
    public class ConsolePlusScreen : MonoSingleton<ConsolePlusScreen> {
        private Vector2 mScrollPos = Vector2.zero;

        protected override void Init() {
            DontDestroyOnLoad(gameObject);
        }

        private void OnGUI() {
            // The returned position must be stored and fed back every pass, or the view jumps back
            // to the top.
            mScrollPos = GUILayout.BeginScrollView(mScrollPos);
            foreach (ConsolePlusEvent logEvent in Log4NetListener.GetHistory()) {
                // One builder per event, so each label holds exactly one event's text.
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                ConsolePlusRendering.RenderLevel(builder, logEvent);
                ConsolePlusRendering.RenderLaidOutMessage(builder, logEvent);
                GUILayout.Label(builder.ToString());
            }
            GUILayout.EndScrollView();
            if (GUILayout.Button("Close")) {
                ActivateDebuggerDevice(false);
            }
        }

        /// <param name="aEvenIfInEditor">Debug purpose only</param>
        public static void ActivateDebuggerDevice(bool aActivate, bool aEvenIfInEditor = false) {
            // Created only outside the editor unless forced, and only if none exists; activating
            // again while one exists does nothing.
            if (aActivate && !IsInstantiated && (aEvenIfInEditor || !Application.isEditor)) {
                new GameObject("_ConsolePlusScreen").AddComponent<ConsolePlusScreen>();
            } else if (!aActivate && IsInstantiated) {
                Destroy(Instance.gameObject);
            }
        }
    }
}
