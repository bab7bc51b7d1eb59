// Stand-in for the game engine (UnityEngine): the clock, the application and the screen.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get { return time - s_LevelLoadTime; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        static float s_LevelLoadTime;

        internal static void Advance(float aSeconds)
        {
            frameCount++;
            unscaledDeltaTime = aSeconds;
            unscaledTime += aSeconds;
            realtimeSinceStartup += aSeconds;
            deltaTime = aSeconds * timeScale;
            time += deltaTime;
        }

        internal static void LevelLoaded() { s_LevelLoadTime = time; }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = s_LevelLoadTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, Android, IPhonePlayer, WindowsEditor, OSXEditor, LinuxEditor }

    public static class Application
    {
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        /// <summary>The version of the built application; a host may set it.</summary>
        public static string version { get; set; } = "1.0.0.0";

        /// <summary>This host has no internet; a host may say otherwise.</summary>
        public static NetworkReachability internetReachability { get; set; }

        /// <summary>Host-facing: the URLs the game opened.</summary>
        public static readonly System.Collections.Generic.List<string> HostOpenedURLs = new System.Collections.Generic.List<string>();

        public static void OpenURL(string aUrl) { HostOpenedURLs.Add(aUrl); }

        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        /// <summary>Where the game keeps its saved files; a host may point it elsewhere.</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "game-persistent-data");

        public delegate void LogCallback(string aCondition, string aStackTrace, LogType aType);

        /// <summary>Raised for every message the engine log receives.</summary>
        public static event LogCallback logMessageReceived;

        internal static void RaiseLogMessage(string aCondition, string aStackTrace, LogType aType)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null) handler(aCondition, aStackTrace, aType);
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }
}
