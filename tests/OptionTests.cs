/*
 * Tests the options screen and the services behind its buttons: the profile switches, the
 * achievements and leaderboard that need a sign-in, the other service buttons, and
 * EveryplayManager's recording state. The constructor resets the Everyplay and Play Games host
 * state and the played-sound list, registers the screens and starts the host. It then builds an
 * inactive OptionScreen by reflection: every public GameObject field gets a child carrying a
 * UISprite and a UIButtonMob, so every switch or button the screen touches exists. Toggle reads a
 * switch's state from its button's normal sprite. Several tests set EveryplayManager's private
 * m_DelayToReASK to DateTime.MinValue, so the next support query is not held back by its delay.
 */
using System.Linq;
using System.Reflection;
using BelmeZa;
using GooglePlayGames;
using UnityEngine;
using Xunit;

public class OptionTests : EngineTest
{
    /// <summary>
    /// The screen under test, built again by the constructor for every test.
    /// </summary>
    readonly OptionScreen m_Screen;

    public OptionTests()
    {
        Everyplay.HostReset();
        PlayGamesPlatform.Instance.HostReset();
        AudioController.Played.Clear();
        MainFlowTests.RegisterScreens();
        EngineHost.Start(typeof(MainManager).Assembly);

        GameObject root = new GameObject("Options");
        root.SetActive(false);
        m_Screen = root.AddComponent<OptionScreen>();
        foreach (FieldInfo field in typeof(OptionScreen).GetFields().Where(f => f.FieldType == typeof(GameObject)))
        {
            GameObject child = new GameObject(field.Name);
            child.transform.SetParent(root.transform, false);
            child.AddComponent<UISprite>();
            child.AddComponent<UIButtonMob>();
            field.SetValue(m_Screen, child);
        }
        // The language flag is a UISprite on the root itself.
        m_Screen.m_LangFlag = root.AddComponent<UISprite>();
    }

    string Toggle(GameObject aSwitch) { return aSwitch.GetComponent<UIButtonMob>().normalSprite; }
    static UIScreen Shown(EScreen aScreen) { return ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[aScreen]); }

    [Fact]
    public void ShowPausesRefreshesAndTheBackButtonLeaves()
    {
        // Show does nothing while SpawnManager forbids options.
        SpawnManager.Instance.CanShowOptions = false;
        m_Screen.Show();
        Assert.False(m_Screen.gameObject.activeSelf);
        SpawnManager.Instance.CanShowOptions = true;

        // With SFX off, Show pauses and refreshes: the SFX switch is read from its UISprite, and
        // the other switches from the button's normal sprite.
        PlayerProfile.Instance.SFXEnabled = false;
        m_Screen.Show();
        Assert.True(m_Screen.gameObject.activeSelf);
        Assert.True(GameManager.Instance.IsPaused);
        Assert.Equal("ico_language_english_UI", m_Screen.m_LangFlag.spriteName);
        Assert.Equal("btn_toggle_on_UI", Toggle(m_Screen.m_Music));
        Assert.Equal("btn_toggle_off_UI", m_Screen.m_SFX.GetComponent<UISprite>().spriteName);
        Assert.Equal("btn_toggle_off_UI", Toggle(m_Screen.m_RecordAndShare));
        Assert.Equal("btn_toggle_on_UI", Toggle(m_Screen.m_Quality));

        // The recording switch comes back on screen when the device turns out to support it.
        Everyplay.HostSetRecordingSupported(true);
        PlayerProfile.Instance.RecordAndShare = true;
        EveryplayManager.Instance.GetType();
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        EngineHost.RunFrame();
        // Clearing the re-ask delay lets the support query run now.
        typeof(EveryplayManager).GetField("m_DelayToReASK", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(EveryplayManager.Instance, System.DateTime.MinValue);
        Everyplay.HostReady(true);
        Assert.Equal("btn_toggle_on_UI", Toggle(m_Screen.m_RecordAndShare));

        OptionButton? last = null;
        m_Screen.m_OnOpenOrCloseAScreen.Register(b => last = b);
        // Escape acts as back: it closes the screen, unpauses, reports QUIT, and shows the main
        // screen as an overlay, while the source screen stays GameUI.
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.RunFrames(3);
        Assert.False(m_Screen.gameObject.activeSelf);
        Assert.False(GameManager.Instance.IsPaused);
        Assert.Equal(OptionButton.QUIT, last);
        Assert.True(((MainScreen)Shown(EScreen.MainScreen)).IsOverlay);
        Assert.Equal(EScreen.GameUI, m_Screen.m_SourceScreen);

        // Show is refused while a boss is dying.
        GameManager.Instance.m_GameUI = new GameObject("GameUI").AddComponent<GameUI>();
        GameManager.Instance.m_GameUI.m_BossDying = true;
        m_Screen.Show();
        Assert.False(m_Screen.gameObject.activeSelf);
    }

    [Fact]
    public void SwitchesFlipTheProfileAndTheirSprites()
    {
        m_Screen.Show();
        // Each click flips the profile value and the switch sprite; music also flips the audio
        // controller.
        m_Screen.OnClickMusic();
        Assert.False(PlayerProfile.Instance.MusicEnabled);
        Assert.False(AudioController.MusicEnabled);
        Assert.Equal("btn_toggle_off_UI", Toggle(m_Screen.m_Music));
        m_Screen.OnClickSFX();
        Assert.False(PlayerProfile.Instance.SFXEnabled);
        m_Screen.OnClickQuality();
        Assert.Equal(PlayerProfile.MobQuality.LOW, PlayerProfile.Instance.Quality);
        Assert.Equal("btn_toggle_off_UI", Toggle(m_Screen.m_Quality));
        m_Screen.OnClickQuality();
        Assert.Equal(PlayerProfile.MobQuality.HIGH, PlayerProfile.Instance.Quality);
        // Notifications end able to be activated but turned off, and the deactivate sound plays.
        m_Screen.OnClickNotifications();
        Assert.True(PlayerProfile.Instance.CanActivateNotifications);
        Assert.False(PlayerProfile.Instance.EnableNotification);
        Assert.Equal("SFX_GUI_OptionMenu_Desactivate", AudioController.Played.Last());

        // Offline: turning recording on is refused with the internet popup.
        m_Screen.OnClickRecordAndShare();
        Assert.False(PlayerProfile.Instance.RecordAndShare);
        Assert.Equal("This needs an internet connection.", PopupManagerMobs.Instance.CurrentPopup.m_Message);

        // Online on a device that cannot record: refused with its own popup.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        EngineHost.RunFrame();
        m_Screen.OnClickRecordAndShare();
        // The second popup is queued behind the first, so it is read from the end of m_Popups.
        Assert.Equal("Recording videos is not supported on this device.", PopupManagerMobs.Instance.m_Popups.Last().m_Message);
        Assert.False(PlayerProfile.Instance.RecordAndShare);

        // With support and no delay, turning recording on works and reports EVERYPLAY; a second
        // click turns it off.
        Everyplay.HostSetRecordingSupported(true);
        typeof(EveryplayManager).GetField("m_DelayToReASK", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(EveryplayManager.Instance, System.DateTime.MinValue);
        OptionButton? last = null;
        m_Screen.m_OnOpenOrCloseAScreen.Register(b => last = b);
        m_Screen.OnClickRecordAndShare();
        Assert.True(PlayerProfile.Instance.RecordAndShare);
        Assert.Equal(OptionButton.EVERYPLAY, last);
        m_Screen.OnClickRecordAndShare();
        Assert.False(PlayerProfile.Instance.RecordAndShare);

        // Music, SFX and notifications stay off after EngineHost.Reset.
        EngineHost.Reset();
        Assert.False(PlayerProfile.Instance.MusicEnabled || PlayerProfile.Instance.SFXEnabled || PlayerProfile.Instance.EnableNotification);
    }

    [Fact]
    public void AchievementsAndLeaderboardNeedTheSignIn()
    {
        m_Screen.Show();
        PlayGamesPlatform games = PlayGamesPlatform.Instance;
        // Offline, the failed sign-in gives a single internet popup, even though both buttons were
        // pressed while it was waiting.
        m_Screen.OnClickAchievements();
        Assert.True(NativeApiManager.Instance.IsWaiting);
        m_Screen.OnClickLeaderboard();
        games.HostAnswerSignIn(false);
        Assert.Equal(new[] { "This needs an internet connection." }, PopupManagerMobs.Instance.m_Popups.Select(p => p.m_Message));

        // Online, a failed sign-in shows the popup of the button pressed; the achievements message
        // adds its own text after the colon.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        m_Screen.OnClickLeaderboard();
        games.HostAnswerSignIn(false);
        Assert.Equal("Sign in to see the leaderboard.", PopupManagerMobs.Instance.m_Popups.Last().m_Message);
        m_Screen.OnClickAchievements();
        games.HostAnswerSignIn(false);
        Assert.Equal("Sign in to see your achievements: Achievements", PopupManagerMobs.Instance.m_Popups.Last().m_Message);

        // Leaving the screen while the sign-in waits: its failure shows nothing.
        m_Screen.OnClickAchievements();
        // Opening the language popup leaves the options, so the later failure adds no popup and
        // the count stays at three.
        m_Screen.OnClickLanguage();
        Assert.NotNull(ScreenManager.Instance.GetScreen(new RData { path = ScreenManagerMobs.LANGUAGE_POPUP_PATH }));
        games.HostAnswerSignIn(false);
        Assert.Equal(3, PopupManagerMobs.Instance.m_Popups.Count);

        // After a successful sign-in the achievements UI opens, and the leaderboard then opens
        // straight away on leaderboard_total_planets.
        m_Screen.Show();
        m_Screen.OnClickAchievements();
        games.HostAnswerSignIn(true);
        m_Screen.OnClickLeaderboard();
        Assert.Equal(new[] { "achievements", "leaderboard:leaderboard_total_planets" }, games.HostShown);
    }

    [Fact]
    public void OtherButtonsReachTheirService()
    {
        m_Screen.Show();
        // Cloud opens the saved-games UI that is checked at the end of this block.
        m_Screen.OnClickCloud();
        m_Screen.OnClickCredits();
        Assert.NotNull(Shown(EScreen.CreditsScreen));
        m_Screen.OnClickGameInfo();
        Assert.Equal("Version 1.0.0.0", PopupManagerMobs.Instance.CurrentPopup.m_Message);
        m_Screen.OnClickSupport();
        Assert.Equal(new[] { ApplicationConfig.SUPPORT_URL }, Application.HostOpenedURLs);
        // Restoring purchases is refused here with its own popup.
        m_Screen.OnRestoreClic();
        Assert.Equal("This can only be done on an ios device.", PopupManagerMobs.Instance.m_Popups.Last().m_Message);
        Assert.Equal("saved games", PlayGamesPlatform.Instance.HostShown.Single());

        int homes = 0;
        m_Screen.m_OnHomeClick.Register(() => homes++);
        // Home from the main screen fires m_OnHomeClick, closes the options, and keeps the main
        // screen.
        m_Screen.m_SourceScreen = EScreen.MainScreen;
        m_Screen.OnClickHome();
        Assert.Equal(1, homes);
        Assert.False(m_Screen.gameObject.activeSelf);
        Assert.NotNull(Shown(EScreen.MainScreen));

        m_Screen.m_SourceScreen = EScreen.GameUI;
        m_Screen.Show();
        // Stepping the coroutine once puts GameUI on screen, so Home has a game to leave; from
        // GameUI, Home ends on the level selector in outer space.
        GameManager.Instance.SwitchFromOuterSpaceToGame().MoveNext();
        Assert.NotNull(Shown(EScreen.GameUI));
        m_Screen.OnClickHome();
        Assert.Null(Shown(EScreen.GameUI));
        Assert.True(EngineHost.RunUntil(() => Shown(EScreen.MainSelector) != null, 60));
        Assert.Equal(CameraManager.View.OuterSpace, CameraManager.Instance.CurrentView);
    }

    [Fact]
    public void EveryplayWaitsToBeOnlineThenFollowsTheSdk()
    {
        EveryplayManager everyplay = EveryplayManager.Instance;
        // Offline, StartRecording does nothing and the SDK is never initialized.
        everyplay.StartRecording();
        Assert.False(everyplay.IsInitialized || everyplay.IsRecording());
        Assert.False(Everyplay.HostInitialized);

        // Being online initializes it on the next frame; the connection then drops and comes back.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        EngineHost.RunFrame();
        Assert.True(everyplay.IsInitialized);
        Application.internetReachability = NetworkReachability.NotReachable;
        EngineHost.RunFrame();
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        EngineHost.RunFrame();

        System.Collections.Generic.List<string> events = new System.Collections.Generic.List<string>();
        everyplay.OnDeviceSupportChanged += s => events.Add("support " + s);
        everyplay.OnContentAvailabilityChange += c => events.Add("content " + c);
        everyplay.OnRecordingStarted += () => events.Add("started");
        everyplay.OnRecordingStopped += () => events.Add("stopped");
        // A completed upload reports content as unavailable.
        Everyplay.HostUploadComplete(1);
        Assert.Equal(new[] { "content False" }, events);
        events.Clear();

        FieldInfo delay = typeof(EveryplayManager).GetField("m_DelayToReASK", BindingFlags.NonPublic | BindingFlags.Instance);
        // Two reads inside the delay cost one query; after the loop of cleared reads the count is
        // five.
        delay.SetValue(everyplay, System.DateTime.MinValue);
        Assert.False(everyplay.IsDeviceSupported);
        Assert.False(everyplay.IsDeviceSupported);
        Assert.Equal(1, Everyplay.HostSupportQueries);
        for (int i = 0; i < 5; i++)
        {
            delay.SetValue(everyplay, System.DateTime.MinValue);
            Assert.False(everyplay.IsDeviceSupported);
        }
        Assert.Equal(5, Everyplay.HostSupportQueries);

        // After a reset, on a supported device online: ready fetches the supported devices,
        // StartRecording records, and ready false stops recording and allows sharing until an
        // upload completes.
        EngineHost.Reset();
        Everyplay.HostReset();
        Everyplay.HostSetRecordingSupported(true);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        everyplay = EveryplayManager.Instance;
        everyplay.OnDeviceSupportChanged += s => events.Add("support " + s);
        everyplay.OnContentAvailabilityChange += c => events.Add("content " + c);
        everyplay.OnRecordingStarted += () => events.Add("started");
        everyplay.OnRecordingStopped += () => events.Add("stopped");
        delay.SetValue(everyplay, System.DateTime.MinValue);
        Everyplay.HostReady(true);
        Assert.True(everyplay.FetchedSupportedDevices);
        everyplay.StartRecording();
        Assert.True(everyplay.IsRecording());
        Assert.False(everyplay.CanShare);
        Everyplay.HostReady(false);
        Assert.False(everyplay.IsRecording());
        Assert.True(everyplay.CanShare);
        Everyplay.HostUploadComplete(7);
        Assert.False(everyplay.CanShare);
        everyplay.ShowSharingModal();
        Assert.Equal(1, Everyplay.HostSharingModalsShown);
        // Only this sequence is recorded, so the handlers attached to the instance from before the
        // reset add nothing.
        Assert.Equal(new[] { "support True", "started", "stopped", "content True", "content False" }, events);
    }
}
