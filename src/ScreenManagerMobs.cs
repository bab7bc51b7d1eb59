using System;
using System.Collections.Generic;
using BelmeZa;
using UnityEngine;

public enum EScreen
{
    CreditsScreen,
    GameUI,
    MainScreen,
    MainSelector,
    NormalTransition
}

/// <summary>
/// The game's screens by EScreen, an asset of the game.
/// </summary>
public class ScreenEnumMapper : EnumMapperAsset<ScreenEnumMapper, EScreen, RData>
{
}

/// <summary>
/// The game's side of the screen manager: loading screens by id, the planet transition and the
/// level selector, on the transition and selector screens of ScreenEnumMapper.
/// </summary>
public class ScreenManagerMobs : MonoSingleton<ScreenManagerMobs>
{
    readonly HashSet<int> m_LoadingIds = new HashSet<int>();
    int m_NextLoadingId;

    public Coroutine ShowScreen(RData aScreen, object aArgs = null, Action<UIScreen> aCallback = null)
    {
        return ScreenManager.Instance.ShowScreen(aScreen, aArgs, aCallback);
    }

    /// <summary>
    /// Shows the screen; the value is the screen once the coroutine has ended.
    /// </summary>
    public Coroutine<UIScreen> ShowAndGetScreen(RData aScreen, object aArgs)
    {
        Coroutine<UIScreen> result = new Coroutine<UIScreen>();
        result.coroutine = ShowScreen(aScreen, aArgs, s => result.Value = s);
        return result;
    }

    public const string LANGUAGE_POPUP_PATH = "Screens/LanguagePopup";

    public Coroutine ShowLanguagePopup()
    {
        return ShowScreen(new RData { name = "LanguagePopup", path = LANGUAGE_POPUP_PATH });
    }

    public Coroutine HideScreen(RData aScreen)
    {
        return ScreenManager.Instance.HideScreen(aScreen);
    }

    /// <summary>
    /// Shows the loading screen unless it is up; the id it gives hides it again with HideLoadingScreen.
    /// </summary>
    public int ShowLoadingScreen()
    {
        if (!IsLoadingScreenShown())
        {
            ShowScreen(ScreenEnumMapper.Value[EScreen.NormalTransition]);
        }
        m_LoadingIds.Add(++m_NextLoadingId);
        return m_NextLoadingId;
    }

    /// <summary>
    /// The loading screen goes once every id that showed it is hidden.
    /// </summary>
    public void HideLoadingScreen(int aId)
    {
        if (m_LoadingIds.Remove(aId) && m_LoadingIds.Count == 0)
        {
            HideScreen(ScreenEnumMapper.Value[EScreen.NormalTransition]);
        }
    }

    public void ForceHideLoadingScreen()
    {
        m_LoadingIds.Clear();
        HideScreen(ScreenEnumMapper.Value[EScreen.NormalTransition]);
    }

    public bool IsLoadingScreenShown()
    {
        return ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[EScreen.NormalTransition]) != null;
    }

    public void ShowInterPlanetTransition()
    {
        ShowScreen(ScreenEnumMapper.Value[EScreen.NormalTransition]);
    }

    public void HideInterPlanetTransitionInstant()
    {
        HideScreen(ScreenEnumMapper.Value[EScreen.NormalTransition]);
    }

    /// <summary>
    /// Shows the level selector once the fade delay has passed.
    /// </summary>
    public Coroutine ShowLevelSelector(float aFadeDelay, bool aAllowBacking)
    {
        return StartCoroutine(DoShowLevelSelector(aFadeDelay, aAllowBacking));
    }

    System.Collections.IEnumerator DoShowLevelSelector(float aFadeDelay, bool aAllowBacking)
    {
        yield return new WaitForSeconds(aFadeDelay);
        yield return ShowScreen(ScreenEnumMapper.Value[EScreen.MainSelector], aAllowBacking);
    }
}

/// <summary>
/// A popup with one button.
/// </summary>
public class GenericOkPopup
{
    public string m_Title;
    public string m_Message;
    public string m_OkLabel;
    public Action m_OnOk;
    public Action m_OnClose;
}

/// <summary>
/// The game's popups, shown one after another.
/// </summary>
public class PopupManagerMobs : MonoSingleton<PopupManagerMobs>
{
    public readonly List<GenericOkPopup> m_Popups = new List<GenericOkPopup>();

    public GenericOkPopup CurrentPopup
    {
        get { return m_Popups.Count > 0 ? m_Popups[0] : null; }
    }

    public void ShowGenericOkPopup(string aTitle, string aMessage, string aOkLabel, Action aOnOk = null, Action aOnClose = null)
    {
        m_Popups.Add(new GenericOkPopup { m_Title = aTitle, m_Message = aMessage, m_OkLabel = aOkLabel, m_OnOk = aOnOk, m_OnClose = aOnClose });
    }

    public void ShowGameInfoPopup()
    {
        LocManager loc = LocManager.Instance;
        ShowGenericOkPopup(loc.GetString(LocData.SECTION_POPUP, "POPUP_GAME_INFO_TITLE"),
            loc.GetString(LocData.SECTION_POPUP, "POPUP_GAME_INFO_VERSION", Application.version), loc.GetString(LocData.SECTION_POPUP, "POPUP_OK"));
    }

    /// <summary>
    /// The player pressed the current popup's button.
    /// </summary>
    public void OnClickOk()
    {
        GenericOkPopup popup = CurrentPopup;
        if (popup != null)
        {
            m_Popups.RemoveAt(0);
            if (popup.m_OnOk != null) popup.m_OnOk();
            if (popup.m_OnClose != null) popup.m_OnClose();
        }
    }
}

/// <summary>
/// The loading screen: its progress label and bar, which the main manager sets.
/// </summary>
public class FadeTransition : UIScreen
{
    public UILabel m_CompletionLabel;
    public UISlider m_ProgressBar;

    void Awake()
    {
        MonoSingleton<MainManager>.Instance.SetFadeTransition(this);
    }
}
