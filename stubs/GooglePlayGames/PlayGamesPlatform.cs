// Stand-in for the outside games sign-in service (GooglePlayGames). No service answers here: a
// sign-in waits until a host answers it (HostAnswerSignIn); the service's screens are not drawn,
// only counted.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        static readonly PlayGamesPlatform s_Instance = new PlayGamesPlatform();
        readonly List<Action<bool>> m_Waiting = new List<Action<bool>>();
        bool m_Authenticated;

        public static PlayGamesPlatform Instance { get { return s_Instance; } }

        /// <summary>Host-facing: the screens of the service asked for ("achievements", "leaderboard:id", "saved games").</summary>
        public readonly List<string> HostShown = new List<string>();

        /// <summary>Host-facing: the player signs in, or the sign-in fails.</summary>
        public void HostAnswerSignIn(bool aSignedIn)
        {
            m_Authenticated = aSignedIn;
            List<Action<bool>> waiting = new List<Action<bool>>(m_Waiting);
            m_Waiting.Clear();
            foreach (Action<bool> callback in waiting) callback(aSignedIn);
        }

        public void HostReset()
        {
            m_Authenticated = false;
            m_Waiting.Clear();
            HostShown.Clear();
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = s_Instance;
            return s_Instance;
        }

        public void Authenticate(Action<bool> aCallback) { m_Waiting.Add(aCallback); }
        public bool IsAuthenticated() { return m_Authenticated; }
        public void ShowAchievementsUI() { HostShown.Add("achievements"); }
        public void ShowLeaderboardUI(string aLeaderboardId) { HostShown.Add("leaderboard:" + aLeaderboardId); }
        public void ShowSavedGamesUI() { HostShown.Add("saved games"); }
    }
}
