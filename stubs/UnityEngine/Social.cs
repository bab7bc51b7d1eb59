// Stand-in for the game engine (UnityEngine): the social API, its active platform, the device's
// input keys and its network reachability. A host presses keys and sets the network.
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        void ShowAchievementsUI();
    }
}

namespace UnityEngine
{
    public static class Social
    {
        sealed class NoPlatform : ISocialPlatform
        {
            public void ShowAchievementsUI() { }
        }

        public static ISocialPlatform Active { get; set; } = new NoPlatform();

        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();

        /// <summary>True in the frame the key went down.</summary>
        public static bool GetKeyDown(KeyCode aKey) { return s_Down.Contains(aKey); }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
}
