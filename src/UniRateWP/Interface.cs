/*
 * Provides a static rating-prompt interface that does no platform work: market and prompt calls
 * pass a notice to Log, and queries return fixed defaults. No state is kept, so calls can come in
 * any order.
 */
using System.IO.IsolatedStorage;


namespace UniRateWP
{
    public enum UniRatePromptResult { None, Rate, Cancel, Later };

    public class Interface
    {
        public static string Test { get { return "Hello World"; } }

        public static void Log(string msg)
        {
        }
        public static void OpenWPMarket()
        {
            Log("This method is only available on a WP8 device.");
        }

        public static void ShowPrompt(string title, string msg, string rateTitle, string canceltitle, string remindTitle)
        {
            Log("This method is only available on a WP8 device.");
        }

        /// <summary>
        /// Always returns None here, so a caller polling for a choice never sees Rate, Cancel or
        /// Later.
        /// </summary>
        public static UniRatePromptResult PollResult()
        {
            return UniRatePromptResult.None;
        }

        public static string GetAppName()
        {
            return "";
        }

        public static string GetAppVersion()
        {
            return "";
        }
    }
}
