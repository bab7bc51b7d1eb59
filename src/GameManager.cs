using System.Collections;
using System.Collections.Generic;
using BelmeZa;
using UnityEngine;

/// <summary>
/// A manager the game manager drives.
/// </summary>
public interface IManager
{
    bool Initialized { get; }
    void InitManager();
    void UpdateManager(float aDeltaTime);
    void CleanupBeforeSceneClosure();
}

public enum EHudState
{
    Hidden
}

/// <summary>
/// The game: its screens, and the pause asked for by each key.
/// </summary>
public class GameManager : MonoSingleton<GameManager>
{
    public GameUI m_GameUI;
    public UpgradeScreen m_UpgradeScreen;
    public bool m_IsMegaBoss;
    public bool m_UseMainSelector;
    public bool m_IsDoingTransition;

    readonly HashSet<string> m_PauseKeys = new HashSet<string>();
    List<IManager> m_Managers;

    /// <summary>
    /// True once every manager of the game is ready.
    /// </summary>
    public bool Initialized
    {
        get { return m_Managers != null && m_Managers.TrueForAll(m => m.Initialized); }
    }

    /// <summary>
    /// Starts the managers of the game for the level just loaded.
    /// </summary>
    public void InitManager()
    {
        m_Managers = new List<IManager> { MonoSingleton<FXManager>.Instance };
        foreach (IManager manager in m_Managers)
        {
            manager.InitManager();
        }
    }

    void Update()
    {
        if (m_Managers != null && !IsPaused)
        {
            foreach (IManager manager in m_Managers)
            {
                manager.UpdateManager(Time.deltaTime);
            }
        }
    }

    public void CleanupBeforeSceneClosure()
    {
        if (m_Managers != null)
        {
            foreach (IManager manager in m_Managers)
            {
                manager.CleanupBeforeSceneClosure();
            }
        }
    }

    /// <summary>
    /// The player leaves the running game: its screen goes and the camera looks at the planets.
    /// </summary>
    public void OnQuitButton()
    {
        MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.Value[EScreen.GameUI]);
        m_GameUI = null;
        MonoSingleton<CameraManager>.Instance.SetToOuterSpace();
    }

    /// <summary>
    /// Shows the level selector after the fade delay.
    /// </summary>
    public void OnNewSelector(float aFadeDelay)
    {
        MonoSingleton<ScreenManagerMobs>.Instance.ShowLevelSelector(aFadeDelay, false);
    }

    /// <summary>
    /// From the planet seen from space to the game: the game camera and the game screen, with the
    /// upgrade panel it holds.
    /// </summary>
    public IEnumerator SwitchFromOuterSpaceToGame()
    {
        MonoSingleton<CameraManager>.Instance.SetGameView();
        yield return MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.GameUI], null, s =>
        {
            m_GameUI = s as GameUI;
            m_UpgradeScreen = s.GetComponentInChildren<UpgradeScreen>(true);
        });
    }

    public bool IsPaused
    {
        get { return m_PauseKeys.Count > 0; }
    }

    /// <summary>
    /// The game's managers stand still while any key keeps it paused; the engine's time and the
    /// screens go on.
    /// </summary>
    public void Paused(bool aPause, string aKey)
    {
        if (aPause)
        {
            m_PauseKeys.Add(aKey);
        }
        else
        {
            m_PauseKeys.Remove(aKey);
        }
    }
}

/// <summary>
/// The in-game screen: the HUD and the fairy's.
/// </summary>
public class GameUI : UIScreen
{
    public FairyHud m_FairyHud;
    public GameObject m_Hud;
    public bool m_BossDying;

    public IEnumerator SetHud(EHudState aState)
    {
        if (m_Hud != null)
        {
            m_Hud.SetActive(aState != EHudState.Hidden);
        }
        yield break;
    }
}

public class FairyHud : UnityBehaviour
{
    public GameObject m_PowerupFeedback;

    public void ShowPowerupFeedback()
    {
        m_PowerupFeedback.SetActive(true);
    }

    public void HidePowerupFeedback()
    {
        m_PowerupFeedback.SetActive(false);
    }
}

/// <summary>
/// The upgrade panel, open on one section.
/// </summary>
public class UpgradeScreen : UIScreen
{
    public enum UpgradeSection
    {
        None,
        Monster,
        PowerUps,
        Shop
    }

    public bool IsPanelOpen { get; private set; }
    public Animator m_Animator;

    public void SetPanelOpenState(bool aOpen, UpgradeSection aSection, int aIndex, bool aAnimate, bool aPlaySound)
    {
        IsPanelOpen = aOpen;
    }

    /// <summary>
    /// Plays the panel's out animation.
    /// </summary>
    public void Out()
    {
        if (m_Animator != null)
        {
            m_Animator.Play("Out");
        }
    }
}
