/*
 * Drives scene loading for the game. The first load goes through DoLoadScene, and later planet
 * switches go through DoChangePlanetSequence; both wait on GameManager.Initialized before they
 * continue. It also saves on pause and on quit, reloads the game after a cloud restore, and
 * schedules asset unloading whenever a screen is destroyed. It forwards loading-screen calls to
 * ScreenManagerMobs and tracks the time since the last pause. Init raises OnManagerReadyEvent and
 * subscribes to the static ScreenManager.OnScreenDestroyed; OnDestroy removes that subscription.
 */
using UnityEngine;
using BelmeZa;
using System.Collections;
using System.Collections.Generic;
using com.garrarel.mobs.module.shop.template;

/// <summary>
/// Main to All manager inherated from
/// use to init, edit, get,all manager in the game
/// </summary>

[AllalorManager]
public class MainManager : MonoSingleton<MainManager> 
{
    /// <summary>
    /// OnManagerReadyEvent is raised only inside Init. A handler added after Init has run is not
    /// called for that initialization.
    /// </summary>
    public delegate void OnManagerReady();
    public event OnManagerReady OnManagerReadyEvent;
    
   
    
    /// <summary>
    /// Set to 0 on every pause and resume callback, and increased by deltaTime in each Update. It
    /// therefore counts seconds since the application last paused or resumed.
    /// </summary>
    private float m_TimeSinceLastPause;

    private bool m_LoadedViaEditor;
	private bool m_Initialized = false;

    /// <summary>
    /// RestartGame sets this to false after it has loaded the saves.
    /// </summary>
    public bool m_IsRestoringCloudSave;

    /// <summary>
    /// Cleared after the first DoLoadScene completes, so "InitialLoading_Completed" is reported
    /// only once for each instance.
    /// </summary>
    bool m_IsFirstGlobalLoading = true;

    public BelmeZa.AllalorEvent m_OnStartPlanetChange;
    public BelmeZa.AllalorEvent m_OnTransitionToMegaBossStarted;

    /// <summary>
    /// Set by IncrementPlanet before each planet change and reset by PrestigeReset.
    /// </summary>
    bool m_ShowMegaBossLevel = false;

    /// <summary>
    /// Assigned through SetFadeTransition. While it is null, SetLoadingProgression does nothing.
    /// </summary>
    FadeTransition m_FadeScreen;

    public bool IsShowingLoading
    {
        get
        {
            return MonoSingleton<ScreenManagerMobs>.Instance.IsLoadingScreenShown();
        }
    }

    protected override void Init()
    {
		m_Initialized = true;

        // The null check covers the case where there are no subscribers, which would otherwise
        // throw.
        if( OnManagerReadyEvent != null )
        {
            OnManagerReadyEvent();
        }

        // Paired with the removal in OnDestroy. Without that removal, the static event would keep
        // calling a destroyed manager.
        ScreenManager.OnScreenDestroyed += ScreenManager_OnScreenDestroyed;
    }

    void OnApplicationPause(bool aPausing)
    {
        // Reset on both pausing and resuming; only pausing triggers a save.
        m_TimeSinceLastPause = 0f;
        if (aPausing)
        {
            MonoSingleton<SaveManager>.Instance.SaveAll();
        }
    }

    void OnDoingNothing()
    {
    }

    void OnApplicationQuit()
    {
        // Saves only when both SaveManager and ProfileManager instances still exist at quit time.
        if (MonoSingleton<SaveManager>.Instance != null && ProfileManager.Instance != null )
        {
            MonoSingleton<SaveManager>.Instance.SaveAll();
        }
    }

    public bool LoadedViaEditor
    {
        get
        {
            return m_LoadedViaEditor;
        }
        set
        {
            m_LoadedViaEditor = value;
        }
    }

    public void LoadMainScreen()
    {
        m_LoadedViaEditor = false;
        // The first-loading path goes straight to DoLoadScene and skips both IncrementPlanet and
        // m_OnStartPlanetChange.
        ChangePlanet(true);
    }

    private void IncrementPlanet()
    {
        // For example, with CurrentFaceLevel 5 the check is made for planet 4. The flag is set
        // only when a mega boss follows that planet and the game is not already in a mega boss.
        if (MonoSingleton<LevelManager>.Instance.IsMegaBossAfterThisPlanet(MonoSingleton<EndlessDataCenter>.Instance.CurrentFaceLevel - 1) && !MonoSingleton<GameManager>.Instance.m_IsMegaBoss)
        {
            m_ShowMegaBossLevel = true;
        }
        else
        {
            m_ShowMegaBossLevel = false;
        }
    }

    /// <summary>
    /// Returns the Coroutine so that callers can yield on the whole load or change sequence.
    /// </summary>
    public Coroutine ChangePlanet(bool aFirstLoading = false)
    {
        if (aFirstLoading)
        {
            return StartCoroutine(DoLoadScene());
        }

        IncrementPlanet();
        // Listeners run synchronously, before the coroutine shows the inter-planet transition.
        m_OnStartPlanetChange.Invoke();
       
        return StartCoroutine(DoChangePlanetSequence());
    }

    /// <summary>
    /// Cleans up GameManager only if it exists, then waits for the MainMenu layer to hide before
    /// changing to EmptyScene.
    /// </summary>
    public IEnumerator LoadEmptyScene()
    {
        if (MonoSingleton<GameManager>.IsInstantiated)
        {
            MonoSingleton<GameManager>.Instance.CleanupBeforeSceneClosure();
        }
        yield return ScreenManager.Instance.HideScreenLayer(ScreenManager.Instance.GetLayerByName("MainMenu"));
        yield return ScreenManager.Instance.ChangeLevel("EmptyScene");
    }

    //called from SAVEMANAGER when user choose a cloud save to overwrite his actual save
    public void RestartGame()
    {
        System.GC.Collect();
        System.GC.Collect();
        System.GC.Collect();
        System.GC.Collect();
        System.GC.Collect();
        System.GC.Collect();
        System.GC.Collect();
        System.GC.Collect();

        // The restored save replaces the in-memory data before the flag is cleared and the popup
        // is shown.
        MonoSingleton<SaveManager>.Instance.LoadAll();
        m_IsRestoringCloudSave = false;

        MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(
            MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CLOUD_TITLE"),
            MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CLOUD_DOWNLOAD_SUCCESSFUL"),
            MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"), null, null);
        


        // Starts the delayed asset unload; LoadMainScreen then starts DoLoadScene, so the two
        // coroutines run side by side.
        DoCleanMemory();

        LoadMainScreen();
    }

    IEnumerator DoChangePlanetSequence()
    {
        // The transition is shown before the scene swap so that it covers the load.
        MonoSingleton<ScreenManagerMobs>.Instance.ShowInterPlanetTransition();

        MonoSingleton<WorldManager>.Instance.SetActiveWorldFaceInstant(1);

        // Loads the current level's scene without ScreenManager's own transition, because the
        // inter-planet transition is already covering the screen.
        yield return ScreenManager.Instance.ChangeLevelWithoutTransition(MonoSingleton<LevelManager>.Instance.GetCurrentLevelDefinition.m_Scene);
        // InitManager is called only after the new scene has loaded. The loop below then polls
        // once per frame; if Initialized never becomes true, the sequence never finishes.
        MonoSingleton<GameManager>.Instance.InitManager();

        System.GC.Collect();
        // Runs after the swap so that assets used only by the previous planet can be freed.
        Resources.UnloadUnusedAssets();

        while (!MonoSingleton<GameManager>.Instance.Initialized)
        {
            yield return null;
        }

        // Gives the weather one update with this frame's delta before the transition is hidden.
        MonoSingleton<WeatherManager>.Instance.UpdateManager(UnityEngine.Time.deltaTime);

        yield return new WaitForSeconds(0.5f);

        MonoSingleton<ScreenManagerMobs>.Instance.HideInterPlanetTransitionInstant();

        // Either opens the planet selector from outer space or waits for the switch into the game.
        // LoadedViaEditor is cleared only after the chosen branch.
        if (MonoSingleton<GameManager>.Instance.m_UseMainSelector)
        {
            MonoSingleton<CameraManager>.Instance.SetToOuterSpace();
            MonoSingleton<GameManager>.Instance.OnNewSelector(MonoSingleton<CameraManager>.Instance.m_FadeDelays["FaceSelector After Planet Change"]);
        }
        else
        {
            yield return StartCoroutine(MonoSingleton<GameManager>.Instance.SwitchFromOuterSpaceToGame());
        }

        m_LoadedViaEditor = false;
    }
    
    IEnumerator DoLoadScene()
    {
        yield return ScreenManager.Instance.ChangeLevelWithoutTransition(MonoSingleton<LevelManager>.Instance.GetCurrentLevelDefinition.m_Scene);
        MonoSingleton<GameManager>.Instance.InitManager();

        while (!MonoSingleton<GameManager>.Instance.Initialized )
        {
            yield return null;
        }

        // Hack to restore the sound/music settings
        MonoSingleton<PlayerProfile>.Instance.MusicEnabled = MonoSingleton<PlayerProfile>.Instance.MusicEnabled;
        MonoSingleton<PlayerProfile>.Instance.SFXEnabled = MonoSingleton<PlayerProfile>.Instance.SFXEnabled;
       
        // The main screen is shown and the home camera is set before the NormalTransition screen
        // is hidden, so the menu is already in place when it is revealed.
        yield return MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.MainScreen]);
        MonoSingleton<CameraManager>.Instance.SetHomeMenuView();

        yield return MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.Value[EScreen.NormalTransition]);

		if( m_IsFirstGlobalLoading )
		{
			ReportingUtil.SendEvent( "InitialLoading_Completed" );
			m_IsFirstGlobalLoading = false;
		}

		// Verify pending purchase
		if( MonoSingleton<IAPManager>.Instance.IsPendingPurchase() )
		{
			// The handler is registered before the verification starts so that its result is
			// caught. OnPurchaseEvent then unregisters itself, so it handles a single event.
			MonoSingleton<IAPManager>.Instance.OnPurchaseEvent.Register(OnPurchaseEvent, this);

			MonoSingleton<IAPManager>.Instance.VerifyPendingPurchase();
		}

		m_LoadedViaEditor = false;
    }

	/// <summary>
	/// Ignores both arguments; it only removes its own registration.
	/// </summary>
	void OnPurchaseEvent( bool aSuccess, string aProductId )
	{
		MonoSingleton<IAPManager>.Instance.OnPurchaseEvent.Unregister(OnPurchaseEvent);
	}

    /// <summary>
    /// Waits for GameManager to exist and initialize without loading any scene, then hides the
    /// NormalTransition screen.
    /// </summary>
    IEnumerator DoLoadSceneCheat()
    {
        while( !MonoSingleton<GameManager>.IsInstantiated )
        {
            yield return null;
        }

        MonoSingleton<GameManager>.Instance.InitManager();
        while (!MonoSingleton<GameManager>.Instance.Initialized)
        {
            yield return null;
        }
        yield return MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.Value[EScreen.NormalTransition]);
    }

    public void SetFadeTransition(FadeTransition aFadeScreen)
    {
        m_FadeScreen = aFadeScreen;
    }

    /// <summary>
    /// For example, 45 shows "45 %" and sets the bar to 0.45. The value is not clamped, so 150
    /// gives 1.5.
    /// </summary>
    public void SetLoadingProgression(int aPercent)
    {
        if (m_FadeScreen != null)
        {
            m_FadeScreen.m_CompletionLabel.text = aPercent + " %";
            m_FadeScreen.m_ProgressBar.value = aPercent / 100f;
        }
    }

	public bool Initialized
	{
		get
		{
			return m_Initialized;
		}
	}

    protected override void OnDestroy()
    {
        // The screen manager's event is static, so it outlives the screen manager itself.
        ScreenManager.OnScreenDestroyed -= ScreenManager_OnScreenDestroyed;

		m_Initialized = false;

        base.OnDestroy();
    }

    public void PrestigeReset()
    {
        m_ShowMegaBossLevel = false;
    }

    /// <summary>
    /// Any destroyed screen schedules an asset unload.
    /// </summary>
    void ScreenManager_OnScreenDestroyed(RData aRData, UIScreen aUiScreen)
    {
        DoCleanMemory();
    }

    public void DoCleanMemory()
    {
        // Stopping by name before starting again restarts the 0.2 s delay. A burst of calls
        // therefore ends in a single UnloadUnusedAssets after the last call.
        StopCoroutine("CleanMemory");
        StartCoroutine("CleanMemory");
    }
    
    IEnumerator CleanMemory()
    {
        
        yield return new WaitForSeconds(0.2f);
        Resources.UnloadUnusedAssets();
    }

    public void HideLoading(int aId)
    {
        MonoSingleton<ScreenManagerMobs>.Instance.HideLoadingScreen(aId);
    }

    /// <summary>
    /// Hides the loading screen whatever ids are outstanding, unlike HideLoading, which takes the
    /// id returned by ShowLoading.
    /// </summary>
    public void HideAllLoading()
    {
        MonoSingleton<ScreenManagerMobs>.Instance.ForceHideLoadingScreen();
    }

    /// <summary>
    /// Returns an id to pass to HideLoading later.
    /// </summary>
    public int ShowLoading()
    {
        return MonoSingleton<ScreenManagerMobs>.Instance.ShowLoadingScreen();
    }

    public float TimeSinceLastPause
    {
        get
        {
            return m_TimeSinceLastPause;
        }
    }

    void Update()
    {
        m_TimeSinceLastPause += UnityEngine.Time.deltaTime;
    }
}
