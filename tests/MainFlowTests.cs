/*
 * Drives MainManager through the game's main flows on the engine host: the first load to the main
 * screen, planet changes into the game or the level selector, the loading overlay's handles,
 * saving on pause and quit, and restarting from a restored save. RegisterScreens, which the other
 * test classes use too, puts one prefab for each EScreen value into Resources before
 * EngineHost.Start, so the screens exist once the managers start. Shown maps an EScreen to its
 * RData through ScreenEnumMapper and asks ScreenManager for that screen; it gets null when the
 * screen is not shown. Most steps span several frames, so the tests advance the host with RunUntil
 * or RunFrames and give each wait an upper bound.
 */
using System.Collections;
using System.IO;
using System.Linq;
using BelmeZa;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MainFlowTests : EngineTest
{
    /// <summary>The screen prefabs the game's screen table names, as the engine would hold them.</summary>
    public static void RegisterScreens()
    {
        // Each enum value gets one prefab, registered under "Screens/" plus the value's name, with
        // the component that drives that screen, or a plain UIScreen otherwise.
        foreach (EScreen screen in System.Enum.GetValues(typeof(EScreen)))
        {
            GameObject prefab = new GameObject(screen.ToString());
            Resources.Register("Screens/" + screen, prefab);
            // The transition needs its label and slider wired, because the loading test reads the
            // progress through them.
            if (screen == EScreen.NormalTransition)
            {
                FadeTransition fade = prefab.AddComponent<FadeTransition>();
                fade.m_CompletionLabel = prefab.AddComponent<UILabel>();
                fade.m_ProgressBar = prefab.AddComponent<UISlider>();
                fade.m_Layer = "Transition";
            }
            else if (screen == EScreen.GameUI)
            {
                // GameUI gets a hud, a fairy hud with its powerup feedback, and an upgrade screen
                // as child objects; the objective screen tests toggle and check these.
                GameUI gameUI = prefab.AddComponent<GameUI>();
                gameUI.m_Layer = "Game";
                gameUI.m_Hud = ObjectiveScreenTests.Child<UIWidget>(prefab, "Hud").gameObject;
                gameUI.m_FairyHud = ObjectiveScreenTests.Child<FairyHud>(prefab, "Fairy");
                gameUI.m_FairyHud.m_PowerupFeedback = ObjectiveScreenTests.Child<UIWidget>(gameUI.m_FairyHud.gameObject, "Feedback").gameObject;
                ObjectiveScreenTests.Child<UpgradeScreen>(prefab, "Upgrades");
                gameUI.m_ScreenCameras = new[] { prefab.AddComponent<Camera>() };
                gameUI.m_ScreenCameras[0].fieldOfView = 90f;
            }
            else if (screen == EScreen.MainScreen) prefab.AddComponent<MainScreen>().m_Layer = "MainMenu";
            else if (screen == EScreen.MainSelector) prefab.AddComponent<MainLevelSelector>().m_Layer = "MainMenu";
            else prefab.AddComponent<UIScreen>().m_Layer = "MainMenu";
        }
        // The language popup lives outside the Screens/ table, under the path ScreenManagerMobs
        // exposes; OptionTests opens it.
        GameObject language = new GameObject("LanguagePopup");
        Resources.Register(ScreenManagerMobs.LANGUAGE_POPUP_PATH, language);
        language.AddComponent<UIScreen>().m_Layer = "Popup";
    }

    static UIScreen Shown(EScreen aScreen) { return ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[aScreen]); }

    public MainFlowTests()
    {
        // Clears GoogleIAB's host state before the engine starts, so nothing carries over from an
        // earlier test.
        GoogleIAB.HostReset();
        RegisterScreens();
        EngineHost.Start(typeof(MainManager).Assembly);
    }

    [Fact]
    public void LoadMainScreenLoadsTheLevelAndShowsTheMainScreen()
    {
        MainManager main = MainManager.Instance;
        Assert.True(main.Initialized);
        // A loading screen is shown first, to check that the flow hides it once the main screen is
        // up.
        main.ShowLoading();
        // The profile says music is off while the controller is switched on; after loading, the
        // controller must follow the profile.
        PlayerProfile.Instance.MusicEnabled = false;
        AudioController.EnableMusic(true);
        // Face level 8 leads to the scene Planet2 asserted below.
        LevelManager.Instance.FaceLevel = 8;

        main.LoadMainScreen();
        Assert.True(EngineHost.RunUntil(() => Shown(EScreen.MainScreen) != null, 100));
        Assert.Equal("Planet2", SceneManager.GetActiveScene().name);
        Assert.True(GameManager.Instance.Initialized);
        Assert.False(AudioController.MusicEnabled);
        // The analytics event is logged a few frames after the screen appears, hence this separate
        // short wait.
        Assert.True(EngineHost.RunUntil(() => LogCapture.Entries.Any(e => e.Message.StartsWith("Analytics event InitialLoading_Completed")), 3));
        Assert.Equal(CameraManager.View.HomeMenu, CameraManager.Instance.CurrentView);
        Assert.Null(Shown(EScreen.NormalTransition));
        Assert.Single(LogCapture.Entries, e => e.Message.StartsWith("Analytics event InitialLoading_Completed"));
        // The second load must not log InitialLoading_Completed again, so the event stays single
        // after 20 more frames.
        main.ShowLoading();
        Assert.NotNull(Shown(EScreen.NormalTransition));

        main.LoadMainScreen();
        EngineHost.RunFrames(20);
        Assert.Single(LogCapture.Entries, e => e.Message.StartsWith("Analytics event InitialLoading_Completed"));
    }

    [Fact]
    public void ChangePlanetRunsTheTransitionToTheGameOrTheSelector()
    {
        MainManager main = MainManager.Instance;
        int planetChanges = 0;
        // Counts the m_OnStartPlanetChange callbacks; each ChangePlanet call fires it once.
        main.m_OnStartPlanetChange.Register(() => planetChanges++);
        LevelManager.Instance.FaceLevel = 13;
        // GetType only forces the EndlessDataCenter singleton into existence before the change.
        EndlessDataCenter.Instance.GetType();

        // The callback, the transition screen and the world face change at once; the scene load
        // and GameUI follow over the next frames.
        main.ChangePlanet();
        Assert.Equal(1, planetChanges);
        Assert.NotNull(Shown(EScreen.NormalTransition));
        // Face level 13 gives world face 1 and the scene Planet3.
        Assert.Equal(1, WorldManager.Instance.ActiveWorldFace);
        Assert.True(EngineHost.RunUntil(() => Shown(EScreen.GameUI) != null, 100));
        Assert.Equal("Planet3", SceneManager.GetActiveScene().name);
        Assert.Null(Shown(EScreen.NormalTransition));
        Assert.Same(Shown(EScreen.GameUI), GameManager.Instance.m_GameUI);
        Assert.Equal(CameraManager.View.Game, CameraManager.Instance.CurrentView);

        // With m_UseMainSelector set, ChangePlanet ends on the level selector with the outer-space
        // camera instead of the game.
        GameManager.Instance.m_UseMainSelector = true;
        main.ChangePlanet();
        Assert.True(EngineHost.RunUntil(() => Shown(EScreen.MainSelector) != null, 200));
        Assert.Equal(CameraManager.View.OuterSpace, CameraManager.Instance.CurrentView);
        Assert.Equal(2, planetChanges);

        // LoadEmptyScene is a coroutine and runs only once it is started; the selector is gone
        // when EmptyScene becomes the active scene.
        IEnumerator empty = main.LoadEmptyScene();
        main.StartCoroutine(empty);
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "EmptyScene", 10));
        Assert.Null(Shown(EScreen.MainSelector));
    }

    [Fact]
    public void LoadingScreensProgressionPauseAndQuit()
    {
        MainManager main = MainManager.Instance;
        // Each ShowLoading returns a handle, and the overlay stays up until every handle has been
        // hidden.
        int first = main.ShowLoading();
        int second = main.ShowLoading();
        Assert.True(main.IsShowingLoading);
        // 45 shows as "45 %" on the label and as 0.45 on the slider.
        main.SetLoadingProgression(45);
        FadeTransition fade = (FadeTransition)Shown(EScreen.NormalTransition);
        Assert.Equal("45 %", fade.m_CompletionLabel.text);
        Assert.Equal(0.45f, fade.m_ProgressBar.value);
        main.HideLoading(first);
        Assert.True(main.IsShowingLoading);
        main.HideLoading(second);
        Assert.False(main.IsShowingLoading);
        main.ShowLoading();
        // HideAllLoading drops every open handle at once.
        main.HideAllLoading();
        Assert.False(main.IsShowingLoading);

        // Three frames of 0.5 seconds add up to 1.5 seconds since the last pause.
        EngineHost.RunFrames(3, 0.5f);
        Assert.Equal(1.5f, main.TimeSinceLastPause);
        // Pausing after a currency change writes the save file and resets the pause timer to 0.
        CurrencyManager.Instance.AddJuice(10, CurrencyManager.JuiceSource.MOB);
        EngineHost.SetApplicationPaused(true);
        Assert.Equal(0f, main.TimeSinceLastPause);
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "CurrencyManager.sav")));
        // The save is deleted, so its return proves that Quit saves again by itself.
        File.Delete(Path.Combine(Application.persistentDataPath, "CurrencyManager.sav"));
        EngineHost.Quit();
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "CurrencyManager.sav")));
    }

    [Fact]
    public void RestartGameReloadsTheSaveAndShowsTheMainScreen()
    {
        // Two saves holding 7 hard currency are copied aside as "cloud"; then 100 more is added
        // and the copy is put back, so the file holds 7 while memory holds 107.
        CurrencyManager.Instance.AddHardCurrency(3, false);
        CurrencyManager.Instance.AddHardCurrency(4, false);
        File.Copy(Path.Combine(Application.persistentDataPath, "CurrencyManager.sav"), Path.Combine(Application.persistentDataPath, "cloud"));
        CurrencyManager.Instance.AddHardCurrency(100, false);
        File.Copy(Path.Combine(Application.persistentDataPath, "cloud"), Path.Combine(Application.persistentDataPath, "CurrencyManager.sav"), true);
        // The restore flag makes RestartGame show the cloud-save popup and clear the flag.
        MainManager.Instance.m_IsRestoringCloudSave = true;

        // RestartGame reloads from disk, so the 107 in memory is replaced by the 7 on file.
        MainManager.Instance.RestartGame();
        Assert.Equal(7, CurrencyManager.Instance.HardCurrency);
        Assert.False(MainManager.Instance.m_IsRestoringCloudSave);
        Assert.Equal("Your cloud save was downloaded.", PopupManagerMobs.Instance.CurrentPopup.m_Message);
        Assert.True(EngineHost.RunUntil(() => Shown(EScreen.MainScreen) != null, 100));
    }
}
