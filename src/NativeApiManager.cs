using System;
using System.Collections.Generic;
using BelmeZa;
using GooglePlayGames;
using UnityEngine;

public enum OptionButton
{
    QUIT,
    HOME,
    CLOUD,
    EVERYPLAY,
    CREDITS,
    INFO
}

/// <summary>
/// The game's leaderboards on the games service.
/// </summary>
[Serializable]
public class LeaderboardConfig
{
    public string m_TotalPlanetsAndroid = "leaderboard_total_planets";
}

/// <summary>
/// The player's account on the games service: sign-in, cloud saves and leaderboards.
/// </summary>
public class NativeApiManager : MonoSingleton<NativeApiManager>
{
    public LeaderboardConfig m_LeaderboardConfig = new LeaderboardConfig();

    public bool IsWaiting { get; private set; }

    public bool IsAuthenticated
    {
        get { return PlayGamesPlatform.Instance.IsAuthenticated(); }
    }

    protected override void Init()
    {
        PlayGamesPlatform.Activate();
    }

    /// <summary>
    /// Signs the player in; the callback says whether it worked.
    /// </summary>
    public void Auth(Action<bool> aCallback, bool aSilent, bool aForce)
    {
        IsWaiting = true;
        PlayGamesPlatform.Instance.Authenticate(aWorked =>
        {
            IsWaiting = false;
            if (aCallback != null)
            {
                aCallback(aWorked);
            }
        });
    }

    public void ShowCloudSaveDialog()
    {
        PlayGamesPlatform.Instance.ShowSavedGamesUI();
    }
}

/// <summary>
/// The prestige of the player, while it runs.
/// </summary>
public class PrestigeManager : MonoSingleton<PrestigeManager>
{
    public bool isDoingPrestige;
}

/// <summary>
/// The device's back button: the handler registered last gets the press first; one that answers
/// true has handled it.
/// </summary>
public class BackButtonManager : MonoSingleton<BackButtonManager>
{
    readonly List<KeyValuePair<object, Func<bool>>> m_Handlers = new List<KeyValuePair<object, Func<bool>>>();

    public static void Add(object aOwner, Func<bool> aHandler)
    {
        Instance.m_Handlers.Add(new KeyValuePair<object, Func<bool>>(aOwner, aHandler));
    }

    public static void Remove(object aOwner)
    {
        if (IsInstantiated)
        {
            Instance.m_Handlers.RemoveAll(h => h.Key == aOwner);
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            for (int i = m_Handlers.Count - 1; i >= 0; i--)
            {
                if (m_Handlers[i].Value())
                {
                    break;
                }
            }
        }
    }
}

/// <summary>
/// The home screen.
/// </summary>
public class MainScreen : UIScreen
{
    public bool IsOverlay { get; private set; }

    public void SetToBeOverlay(bool aOverlay)
    {
        IsOverlay = aOverlay;
    }
}

/// <summary>
/// The level selector, with the main screen over it.
/// </summary>
public class MainLevelSelector : UIScreen
{
    public MainScreen MainScreen { get; private set; }

    public void SetMainScreen(MainScreen aMainScreen)
    {
        MainScreen = aMainScreen;
    }
}
