/*
 * Options menu with music, SFX, quality, notification and recording toggles stored on
 * PlayerProfile, plus buttons for achievements, leaderboard, cloud save, language, credits, info,
 * support and home. Show does nothing while DisableOptions is true; otherwise it registers a back
 * button handler and a device support listener, which Hide removes. OnEnable and OnDisable pause
 * and unpause the game under the "OptionScreen" key. m_Processing blocks repeated navigation taps
 * until the screen is disabled. m_CancelRetryAuth suppresses sign-in failure popups that arrive
 * after the player has left. Button actions report the chosen OptionButton through
 * m_OnOpenOrCloseAScreen.
 */
using UnityEngine;
using System.Collections;
using BelmeZa;
using System.Collections.Generic;

public class OptionScreen : UIScreen
{
	/// <summary>
	/// Built once per instance, so a toggle tap does not convert the enum to a string each time.
	/// </summary>
	private readonly string activateSound = ESFXs.SFX_GUI_OptionMenu_Activate.ToString();
	private readonly string deactivateSound = ESFXs.SFX_GUI_OptionMenu_Desactivate.ToString();

	public FrimaEvent m_OnHomeClick = new FrimaEvent();
    public FrimaEvent m_OnCloseClick = new FrimaEvent();
	/// <summary>
	/// Receives QUIT from Hide, plus HOME, CLOUD, EVERYPLAY, CREDITS and INFO from the matching
	/// buttons.
	/// </summary>
	public MobsEvent<OptionButton> m_OnOpenOrCloseAScreen = new MobsEvent<OptionButton>();

    /// <summary>
    /// Sprite names written into every visual state of a toggle button.
    /// </summary>
    private const string TOGGLE_ON_ID = "btn_toggle_on_UI";
    private const string TOGGLE_OFF_ID = "btn_toggle_off_UI";

    /// <summary>
    /// Set by Home, Back and Language and cleared only in OnDisable, so once it is set, navigation
    /// taps are ignored until the screen deactivates.
    /// </summary>
    private bool m_Processing = false;
    
    public GameObject m_Music;
    public GameObject m_SFX;
    public GameObject m_Quality;
    public GameObject m_Notification;
    public GameObject m_Leaderboard;
    public GameObject m_Achievement;
    public GameObject m_Cloud;
    public GameObject m_Lang;
    public UISprite m_LangFlag;
    public GameObject m_Credits;
    public GameObject m_Support;
    public GameObject m_Home;
    public GameObject m_RecordAndShare;

    public UILabel m_Version;

	/// <summary>
	/// Set when the player navigates away; the next sign-in failure callback skips its popup and
	/// then resets the flag to false.
	/// </summary>
	private bool m_CancelRetryAuth = false;

    /// <summary>
    /// Where the options were opened from, which decides what Back and Home show; Back resets it to
    /// GameUI, so the opener must set it again before the next use.
    /// </summary>
    public EScreen m_SourceScreen = EScreen.MainSelector;
    public bool DisableOptions
    {
        get
        {
            // Any one condition blocks the options: upgrade panel open, spawn manager refusing,
            // prestige running, boss dying, or a transition. Only the first and last clauses check
            // GameManager.IsInstantiated.
            bool isDisabled = (GameManager.IsInstantiated
                && GameManager.Instance.m_UpgradeScreen
                && GameManager.Instance.m_UpgradeScreen.IsPanelOpen)
                    || !SpawnManager.Instance.CanShowOptions
                    || (PrestigeManager.Instance.isDoingPrestige)
                    || (GameManager.Instance.m_GameUI && GameManager.Instance.m_GameUI.m_BossDying)
                    || (GameManager.IsInstantiated && GameManager.Instance.m_IsDoingTransition);
            return isDisabled;
        }
    }

	public void Show()
	{
        // Returning here skips activation, so there is no pause and no back handler.
        if (DisableOptions)
            return;

		gameObject.SetActive(true);
		
		m_CancelRetryAuth = false;

		// The hardware back button acts like the Back button; the lambda reports the press as
		// handled by returning true.
		BackButtonManager.Add(this, () => { OnClickBack(); return true; });
		SetLangFlag();
		RefreshToggleSwitch();
		
		// Show and Hide must pair up: each Show adds one subscription and each Hide removes one.
		EveryplayManager.Instance.OnDeviceSupportChanged += EveryplayManager_OnDeviceSupportChanged;
	}

	public void Hide()
	{
		BackButtonManager.Remove(this);
		gameObject.SetActive(false);

		// QUIT is raised on every close, so Home produces HOME, then QUIT, then m_OnHomeClick.
		m_OnOpenOrCloseAScreen.Invoke(OptionButton.QUIT);

		EveryplayManager.Instance.OnDeviceSupportChanged -= EveryplayManager_OnDeviceSupportChanged;
	}

	/// <summary>
	/// This runs on SetActive(true) inside Show, so the game pauses here; if the upgrade panel is
	/// open, Hide closes the screen and the pause is skipped.
	/// </summary>
	private void OnEnable()
    {
        if (DestroyIfUpgradeScreenOpen())
            return;

        if (GameManager.IsInstantiated)
        {
            GameManager.Instance.Paused(true, "OptionScreen");
        }
        
        m_CancelRetryAuth = false;
    }

    /// <summary>
    /// Clearing m_Processing lets the next opening accept taps; the unpause uses the same key as
    /// the pause in OnEnable.
    /// </summary>
    private void OnDisable()
    {
        m_Processing = false;
        if (GameManager.IsInstantiated)
        {
            GameManager.Instance.Paused(false, "OptionScreen");
        }
    }

    /// <summary>
    /// Hides the screen if the upgrade screen is opened
    /// </summary>
    private bool DestroyIfUpgradeScreenOpen()
    {
        if (GameManager.IsInstantiated
            && GameManager.Instance.m_UpgradeScreen
            && GameManager.Instance.m_UpgradeScreen.IsPanelOpen)
        {
            Hide();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Redraws the switches from the saved profile without sound; quality shows on only for HIGH,
    /// and any other value shows off.
    /// </summary>
    private void RefreshToggleSwitch()
    {
        ToggleSwitch(m_Music, PlayerProfile.Instance.MusicEnabled, false);
        ToggleSwitch(m_SFX, PlayerProfile.Instance.SFXEnabled, false);
        ToggleSwitch(m_Notification, PlayerProfile.Instance.EnableNotification, false);
        ToggleSwitch(m_RecordAndShare, PlayerProfile.Instance.RecordAndShare, false);
        if (PlayerProfile.Instance.Quality == PlayerProfile.MobQuality.HIGH)
        {
            ToggleSwitch(m_Quality, true, false);
        }
        else
        {
            ToggleSwitch(m_Quality, false, false);
        }
    }

    /// <summary>
    /// Every sprite state of the button is set so the toggle cannot flicker back to the old image
    /// on hover or press. The toggle sound plays for a tap, not for a refresh.
    /// </summary>
    private void ToggleSwitch(GameObject aVisual, bool aOn, bool aPlaySound = true)
    {
        if (aOn)
        {
            aVisual.GetComponent<UISprite>().spriteName = TOGGLE_ON_ID;
            aVisual.GetComponent<UIButtonMob>().normalSprite = TOGGLE_ON_ID;
            aVisual.GetComponent<UIButtonMob>().hoverSprite = TOGGLE_ON_ID;
            aVisual.GetComponent<UIButtonMob>().pressedSprite = TOGGLE_ON_ID;
            if (aPlaySound) AudioController.Play(activateSound);
        }
        else
        {
            aVisual.GetComponent<UISprite>().spriteName = TOGGLE_OFF_ID;
            aVisual.GetComponent<UIButtonMob>().normalSprite = TOGGLE_OFF_ID;
            aVisual.GetComponent<UIButtonMob>().hoverSprite = TOGGLE_OFF_ID;
            aVisual.GetComponent<UIButtonMob>().pressedSprite = TOGGLE_OFF_ID;
            if (aPlaySound) AudioController.Play(deactivateSound);
        }
        aVisual.GetComponent<UISprite>().MarkAsChanged();
    }

    private void SetLangFlag()
    {
        // The flag changes only when the profile language has an icon entry; otherwise the
        // previous flag stays.
        if (LocData.CodesAndIcon.ContainsKey(PlayerProfile.Instance.Lang))
        {
            m_LangFlag.spriteName = LocData.CodesAndIcon[PlayerProfile.Instance.Lang];
            m_LangFlag.MarkAsChanged();
        }
    }

    #region Button Callback

    public void OnClickAchievements()
    {
        // Ignored while a native sign-in is pending, so auth requests cannot stack; if not
        // authenticated, it signs in first and OnRetryAchievements finishes the job.
        if(!m_Processing && !NativeApiManager.Instance.IsWaiting)
        {
            if (NativeApiManager.Instance.IsAuthenticated)
            {
                Social.ShowAchievementsUI();
            }
            else
            {
                NativeApiManager.Instance.Auth(OnRetryAchievements, false, false);
            }
        }
    }

	/// <summary>
	/// On failure the popup tells a missing internet connection apart from a refused login, unless
	/// the player already left; the flag is reset afterwards, so only one callback is suppressed.
	/// </summary>
	public void OnRetryAchievements(bool aWorked)
	{
        if (aWorked)
        {
            Social.ShowAchievementsUI();
        }
        else
        {
            if (!m_CancelRetryAuth)
            {
                if (!ServerManager.Instance.InternetAvailable)
                {
                    PopupManagerMobs.Instance.ShowGenericOkPopup(
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_INTERNET_REQUIREMENT"),
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"));
                }
                else
                {
					// The localized achievement menu title is passed as an argument into the login
					// requirement message.
					string achievementKey = "ACHIEVEMENT_MENU_ACHIEVEMENTS_TITLE_ANDROID";
                    PopupManagerMobs.Instance.ShowGenericOkPopup(
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_LOGIN_REQUIREMENT_FOR_ACHIEVEMENTS", LocManager.Instance.GetString(LocData.SECTION_ACHIEVEMENT_MENU, achievementKey)),
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"));
                }
            }
        }
        
		m_CancelRetryAuth = false;
	}

	public void OnRestoreClic()
	{
		IAPManager.Instance.UserCanRestore();
		PopupManagerMobs.Instance.ShowGenericOkPopup("Oops", "This can only be done on an ios device.", "Ok");
	}

    /// <summary>
    /// From the main screen this just shows it again; from any other source it shows the level
    /// selector with the configured fade and tells GameManager the level is being quit.
    /// </summary>
    public void OnClickHome()
    {
        if (!m_Processing)
        {
            m_Processing = true;
            if (GameManager.IsInstantiated)
            {
                GameManager.Instance.Paused(false, "OptionScreen");
            }

            if (m_SourceScreen == EScreen.MainScreen)
            {
                ScreenManagerMobs.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.MainScreen]);
            }
            else
            {
                ScreenManagerMobs.Instance.ShowLevelSelector(CameraManager.Instance.m_FadeDelays["FaceSelector FadeOut"], false);
                GameManager.Instance.OnQuitButton();
            }


            m_OnOpenOrCloseAScreen.Invoke(OptionButton.HOME);
            Hide();
            m_OnHomeClick.Invoke();
            m_CancelRetryAuth = true;
        }
    }

    /// <summary>
    /// The profile is saved on every back press, even when m_Processing blocks the rest. From
    /// MainScreen it is shown again, from MainSelector it opens as an overlay, and from any other
    /// source the screen only hides.
    /// </summary>
    public void OnClickBack()
    {
		SaveManager.Instance.Save(ApplicationConfig.ManagerId.PlayerProfile.ToString());
        if (!m_Processing)
        {
            m_Processing = true;
            if (GameManager.IsInstantiated)
            {
                GameManager.Instance.Paused(false, "OptionScreen");
            }

            if (m_SourceScreen == EScreen.MainScreen)
            {
                ScreenManagerMobs.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.MainScreen]);
            }
            else if (m_SourceScreen == EScreen.MainSelector)
            { 
                // Runs on MainManager because Hide deactivates this object right away, and that
                // would stop a coroutine started here.
                MainManager.Instance.StartCoroutine(ShowMainScreenFromSelector());
            }
            m_SourceScreen = EScreen.GameUI;


            Hide();
			m_CancelRetryAuth = true;
        }
    }

    /// <summary>
    /// Waits until the main screen is shown, marks it as an overlay, then hands it to the level
    /// selector if that screen is a MainLevelSelector.
    /// </summary>
    private IEnumerator ShowMainScreenFromSelector()
    {
        Coroutine<UIScreen> mainScreenCoroutine = ScreenManagerMobs.Instance.ShowAndGetScreen(ScreenEnumMapper.Value[EScreen.MainScreen], null);
        yield return mainScreenCoroutine.coroutine;

        mainScreenCoroutine.Value.GetComponent<MainScreen>().SetToBeOverlay(true);

        MainLevelSelector mainLevelScreen = ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[EScreen.MainSelector]) as MainLevelSelector;
        if (mainLevelScreen != null)
        {
            mainLevelScreen.SetMainScreen(mainScreenCoroutine.Value as MainScreen);
        }
    }

    /// <summary>
    /// Not gated by m_Processing, and the options stay open behind the cloud dialog.
    /// </summary>
    public void OnClickCloud()
    {
		m_OnOpenOrCloseAScreen.Invoke(OptionButton.CLOUD);
        NativeApiManager.Instance.ShowCloudSaveDialog();
    }

    public void OnClickLanguage()
    {
        if (!m_Processing)
        {
            m_Processing = true;
            ScreenManagerMobs.Instance.ShowLanguagePopup();
            Hide();
            m_CancelRetryAuth = true;
        }
    }

    private void OnLanguageShown(UIScreen aScreen)
    {
        Hide();
    }

    /// <summary>
    /// The profile is written first, then the switch is redrawn from the new value with a sound.
    /// </summary>
    public void OnClickMusic()
    {
        PlayerProfile.Instance.MusicEnabled = !PlayerProfile.Instance.MusicEnabled;
        ToggleSwitch(m_Music, PlayerProfile.Instance.MusicEnabled);
    }

	/// <summary>
	/// Only turning recording on is checked: an unsupported device (once Everyplay is initialized)
	/// or no internet shows a popup and leaves it off. Turning it off is always allowed.
	/// </summary>
	public void OnClickRecordAndShare()
	{
		if(!PlayerProfile.Instance.RecordAndShare)
		{
			if (EveryplayManager.Instance.IsInitialized && !EveryplayManager.Instance.IsDeviceSupported)
			{
				PopupManagerMobs.Instance.ShowGenericOkPopup(
					LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_EVERYPLAY_NOT_SUPPORTED_TITLE"),
					LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_EVERYPLAY_NOT_SUPPORTED_DESCRIPTION"),
					LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"));
				return;
			}

			if (!ServerManager.Instance.InternetAvailable)
			{
				PopupManagerMobs.Instance.ShowGenericOkPopup(
					LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
					LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_INTERNET_REQUIREMENT"), 
					LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"));
				return;
			}
		}

        PlayerProfile.Instance.RecordAndShare = !PlayerProfile.Instance.RecordAndShare;
        ToggleSwitch(m_RecordAndShare, PlayerProfile.Instance.RecordAndShare);
		m_OnOpenOrCloseAScreen.Invoke(OptionButton.EVERYPLAY);
	}

    public void OnClickSFX()
    {
        PlayerProfile.Instance.SFXEnabled = !PlayerProfile.Instance.SFXEnabled;
        ToggleSwitch(m_SFX, PlayerProfile.Instance.SFXEnabled);
    }

    public void OnClickQuality()
    {
        if (PlayerProfile.Instance.Quality == PlayerProfile.MobQuality.HIGH)
        {
            PlayerProfile.Instance.Quality = PlayerProfile.MobQuality.LOW;
            ToggleSwitch(m_Quality, false);
        }
        else
        {
            PlayerProfile.Instance.Quality = PlayerProfile.MobQuality.HIGH;
            ToggleSwitch(m_Quality, true);
        }
    }

    public void OnClickNotifications()
    {
        // Any tap marks notifications as allowed before toggling, including a tap that turns them
        // off.
        PlayerProfile.Instance.CanActivateNotifications = true;
        PlayerProfile.Instance.EnableNotification = !PlayerProfile.Instance.EnableNotification;
        ToggleSwitch(m_Notification, PlayerProfile.Instance.EnableNotification);
    }

    public void OnClickLeaderboard()
    {
        if(!m_Processing && !NativeApiManager.Instance.IsWaiting)
        {
            if (NativeApiManager.Instance.IsAuthenticated)
            {
                DoShowLeaderboard();
            }
            else
            {
                NativeApiManager.Instance.Auth(OnRetryLeaderboard, false, false);
            }
        }    
    }

    private void DoShowLeaderboard()
    {
		// The leaderboard id comes from the config's Android total-planets field and is passed to
		// Google Play Games.
		string id = NativeApiManager.Instance.m_LeaderboardConfig.m_TotalPlanetsAndroid;
        
        GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(id);
    }

    /// <summary>
    /// Mirrors OnRetryAchievements, with the leaderboard login message in the popup.
    /// </summary>
    public void OnRetryLeaderboard(bool aWorked)
	{
        if (aWorked)
        {
            DoShowLeaderboard();
        }
        else
        {
            if (!m_CancelRetryAuth)
            {
                if (!ServerManager.Instance.InternetAvailable)
                {
                    PopupManagerMobs.Instance.ShowGenericOkPopup(
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_INTERNET_REQUIREMENT"),
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"));
                }
                else
                {
                    PopupManagerMobs.Instance.ShowGenericOkPopup(
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_LOGIN_REQUIREMENT_FOR_LEADERBOARD"),
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"));
                }
            }
        }
        
        m_CancelRetryAuth = false;
    }

    /// <summary>
    /// Credits opens without hiding the options or setting m_Processing.
    /// </summary>
    public void OnClickCredits()
    {
        if (!m_Processing)
        {
            m_OnOpenOrCloseAScreen.Invoke(OptionButton.CREDITS);
            ScreenManagerMobs.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.CreditsScreen]);
            m_CancelRetryAuth = true;
        }
    }

    public void OnClickGameInfo()
    {
        if (!m_Processing)
        {
            m_OnOpenOrCloseAScreen.Invoke(OptionButton.INFO);
            PopupManagerMobs.Instance.ShowGameInfoPopup();
        }
    }

    public void OnClickSupport()
    {
        if (!m_Processing)
        {
            PlayerProfile.Instance.CallSupportPage();
        }
    }

    void EveryplayManager_OnDeviceSupportChanged(bool a_Value)
    {
        // Redraws only when support becomes true; a change to false leaves the switches as they
        // are.
        if (a_Value)
            RefreshToggleSwitch();
    }
    #endregion
}
