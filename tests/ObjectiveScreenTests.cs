/*
 * Tests the objective result screen, its planet markers, and FXManager's pooled effects inside a
 * running game. The constructor registers the star-burst effect and the screens, starts the host,
 * changes planet, and waits until GameUI and FXManager are ready, so every test starts in the game
 * scene. Child and Marker build the UI hierarchy by hand: Child adds a named child carrying one
 * component, and Marker assembles an ObjectiveCompletePlanetUI with the label, sprites and
 * checkmarks it switches. NewScreen wires a complete ObjectiveCompleteScreen with six planet
 * markers, a boss and a mega boss; it starts inactive, so Show is what activates it. Events
 * fetches the receiver the tests use to fire animation events by name.
 */
using System.Collections.Generic;
using System.Linq;
using BelmeZa;
using UnityEngine;
using Xunit;

public class ObjectiveScreenTests : EngineTest
{
    /// <summary>
    /// The child is parented without keeping its world position, so it sits at its parent's local
    /// origin; MainFlowTests uses this helper too.
    /// </summary>
    internal static T Child<T>(GameObject aParent, string aName) where T : Component
    {
        GameObject child = new GameObject(aName);
        child.transform.SetParent(aParent.transform, false);
        return child.AddComponent<T>();
    }

    /// <summary>
    /// TweenScale is added because the focus animation enables it; the two checkmarks are loose
    /// objects, not children of the marker.
    /// </summary>
    static ObjectiveCompletePlanetUI Marker(GameObject aParent, string aName)
    {
        ObjectiveCompletePlanetUI marker = Child<ObjectiveCompletePlanetUI>(aParent, aName);
        marker.gameObject.AddComponent<TweenScale>();
        marker.m_TextLabel = Child<UILabel>(marker.gameObject, "Text");
        marker.m_Incomplete = Child<UISprite>(marker.gameObject, "Incomplete").gameObject;
        marker.m_Next = Child<UISprite>(marker.gameObject, "Next").gameObject;
        marker.m_Completed = Child<UISprite>(marker.gameObject, "Completed").gameObject;
        marker.m_Checkmark = new GameObject("Checkmark");
        marker.m_FailCheckmark = new GameObject("FailCheckmark");
        return marker;
    }

    /// <summary>The player enters the game from the start: the level load starts the effects, the game screen shows.</summary>
    public ObjectiveScreenTests()
    {
        GameObject burst = new GameObject("UI_StarBurst");
        Resources.Register("FX/UI_StarBurst", burst);
        burst.AddComponent<ParticleSystem>();
        MainFlowTests.RegisterScreens();
        EngineHost.Start(typeof(MainManager).Assembly);
        MainManager.Instance.ChangePlanet();
        Assert.True(EngineHost.RunUntil(() => GameManager.Instance.m_GameUI != null && FXManager.Instance.Initialized, 100));
    }

    static ObjectiveCompleteScreen NewScreen()
    {
        // The upgrade panel is opened first, so the test can check that Show closes it.
        GameManager.Instance.m_UpgradeScreen.SetPanelOpenState(true, UpgradeScreen.UpgradeSection.Monster, 0, false, false);

        GameObject root = new GameObject("ObjectiveComplete");
        // Starts inactive, since the tests assert that Show activates the screen and closing
        // deactivates it.
        root.SetActive(false);
        ObjectiveCompleteScreen screen = root.AddComponent<ObjectiveCompleteScreen>();
        screen.m_ScreenCamera = root.AddComponent<Camera>();
        screen.m_ScreenAnimator = Child<Animator>(root, "Animator");
        screen.m_ScreenAnimator.gameObject.AddComponent<AnimationEventReceiver>();
        screen.m_ContinueButton = Child<UIButtonMob>(root, "Continue");
        screen.m_PlanetNavigationLine = Child<UISprite>(root, "Line");
        screen.m_TitleLabel = Child<UILabel>(root, "Title");
        screen.m_NextAction1TitleLabel = Child<UILabel>(root, "ActionTitle");
        screen.m_NextAction1DescLabel = Child<UILabel>(root, "ActionDesc");
        screen.m_NextAction1Icon = Child<UISprite>(root, "ActionIcon");
        screen.m_NextAction1Button = Child<UIButtonMob>(root, "ActionButton");
        // Six markers, named Planet0 to Planet5.
        screen.m_PlanetList = Enumerable.Range(0, 6).Select(i => Marker(root, "Planet" + i)).ToList();
        screen.m_Boss = Marker(root, "Boss");
        screen.m_MegaBoss = Marker(root, "MegaBoss");
        return screen;
    }

    static AnimationEventReceiver Events(ObjectiveCompleteScreen aScreen)
    {
        return aScreen.m_ScreenAnimator.GetComponent<AnimationEventReceiver>();
    }

    [Fact]
    public void ShowMarksThePlanetsAndPromotesWhatApplies()
    {
        ObjectiveCompleteScreen screen = NewScreen();
        LevelManager.Instance.FaceLevel = 10;
        int closed = 0;
        // true marks the objective as complete; the callback counts how many times the close
        // finishes.
        screen.Show(true, () => closed++, null);
        EngineHost.RunFrame();

        // Showing pauses the game, blurs the background, hides the hud and the powerup feedback,
        // closes the upgrade panel, and holds back the continue button until the result animation
        // is done.
        Assert.True(GameManager.Instance.IsPaused);
        Assert.True(BlurCamera.Instance.IsBlurred);
        Assert.False(GameManager.Instance.m_GameUI.m_Hud.activeSelf);
        Assert.False(GameManager.Instance.m_GameUI.m_FairyHud.m_PowerupFeedback.activeSelf);
        Assert.False(GameManager.Instance.m_UpgradeScreen.IsPanelOpen);
        Assert.Equal("Objective complete!", screen.m_TitleLabel.text);
        Assert.Equal("UI_Anim_Face_Result", screen.m_ScreenAnimator.playingState);
        Assert.False(screen.m_ContinueButton.gameObject.activeSelf);

        // Face 10 ends face 9, the third of planet 2 (faces 7 to 12), which a mega boss follows.
        Assert.Equal(new[] { true, true, true, false, false, false }, screen.m_PlanetList.Select(p => p.m_Completed.activeSelf));
        // Only the marker of the current face has focus.
        Assert.Equal(new[] { false, false, true, false, false, false }, screen.m_PlanetList.Select(p => p.HasFocus()));
        // Markers read planet-position, so the first marker of planet 2 reads "2-1".
        Assert.Equal("2-1", screen.m_PlanetList[0].m_TextLabel.text);
        Assert.Equal("ico_planet_02_UI", screen.m_PlanetList[0].m_Incomplete.GetComponent<UISprite>().spriteName);
        Assert.Equal("Boss", screen.m_Boss.m_TextLabel.text);
        Assert.True(screen.m_MegaBoss.gameObject.activeSelf);
        Assert.Equal("Mega boss", screen.m_MegaBoss.m_TextLabel.text);
        Assert.Equal(1060, screen.m_PlanetNavigationLine.width);

        // No juice and nothing unlocked: the shop is the one tip that applies.
        Assert.Equal("Visit the shop", screen.m_NextAction1TitleLabel.text);
        Assert.Equal("Bundles speed up your progress.", screen.m_NextAction1DescLabel.text);
        Assert.Equal("ico_bundle_01_UI", screen.m_NextAction1Icon.spriteName);

        // ResultInDone starts the marking; after it, the continue button shows, the focused marker
        // gets its checkmark, and the select sound plays.
        Events(screen).OnAnimationEvent("ResultInDone");
        // 70 frames leave room for the focus animation, which takes more than 30 frames according
        // to the marker test.
        EngineHost.RunFrames(70);
        Assert.True(screen.m_ContinueButton.gameObject.activeSelf);
        Assert.True(screen.m_PlanetList[2].m_Checkmark.activeSelf);
        Assert.Equal("SFX_GUI_Select_SelectArtifact", AudioController.Played.Last());

        // Continue plays the out animation and lifts the blur at once; the screen closes only on
        // ResultOutDone.
        screen.OnClickContinue();
        Assert.Equal("UI_Anim_Face_ResultOut", screen.m_ScreenAnimator.playingState);
        Assert.False(BlurCamera.Instance.IsBlurred);
        Events(screen).OnAnimationEvent("ResultOutDone");
        // The second ResultOutDone must not close again, so the callback runs once.
        Events(screen).OnAnimationEvent("ResultOutDone");
        Assert.Equal(1, closed);
        Assert.False(screen.gameObject.activeSelf);
        Assert.False(GameManager.Instance.IsPaused);
        // Closing unpauses the game and brings back the powerup feedback that Show hid.
        Assert.True(GameManager.Instance.m_GameUI.m_FairyHud.m_PowerupFeedback.activeSelf);
    }

    [Fact]
    public void AFailedBossShowsTheBossTipAndCloseHidesAtOnce()
    {
        ObjectiveCompleteScreen screen = NewScreen();
        // Face 7, failed while grinding: the boss marker has focus and the finger tip is chosen.
        LevelManager.Instance.FaceLevel = 7;
        SpawnManager.Instance.IsGrinding = true;
        screen.Show(false, null, null);
        EngineHost.RunFrame();

        Assert.Equal("Objective failed", screen.m_TitleLabel.text);
        // On failure, the continue button is shown straight away.
        Assert.True(screen.m_ContinueButton.gameObject.activeSelf);
        Assert.True(screen.m_Boss.HasFocus());
        Assert.False(screen.m_MegaBoss.gameObject.activeSelf);
        Assert.Equal(980, screen.m_PlanetNavigationLine.width);
        Assert.Equal("Upgrade your finger to beat the boss", screen.m_NextAction1TitleLabel.text);
        Assert.Equal("Finger", screen.m_NextAction1DescLabel.text);
        Assert.Equal("ico_finger_UI", screen.m_NextAction1Icon.spriteName);

        // Close(false) hides the screen at once and unpauses the game.
        screen.Close(false);
        Assert.False(screen.gameObject.activeSelf);
        Assert.False(GameManager.Instance.IsPaused);
    }

    [Fact]
    public void PlanetMarkersShowTheirStateAndAnimateOnlyWhenFocused()
    {
        GameObject root = new GameObject("Markers");
        ObjectiveCompletePlanetUI planet = Marker(root, "Planet");
        // Face 14 reads "3-2"; with these flags the marker shows completed, next and the
        // checkmark, and because it has no focus its TweenScale stays off.
        planet.Init(14, false, true, false, false, false);
        Assert.Equal("3-2", planet.m_TextLabel.text);
        Assert.True(planet.m_Completed.activeSelf && planet.m_Next.activeSelf && planet.m_Checkmark.activeSelf);
        Assert.False(planet.GetComponent<TweenScale>().enabled);

        ObjectiveCompletePlanetUI boss = Marker(root, "Boss");
        // The boss's checkmarks stay hidden until its focus animation ends.
        boss.Init(12, false, true, true, false, true, false);
        Assert.Equal("Boss", boss.m_TextLabel.text);
        Assert.False(boss.m_Checkmark.activeSelf || boss.m_FailCheckmark.activeSelf);
        bool done = false;
        // The animation ends between 30 and 70 frames later; it then shows the fail checkmark,
        // enables the scale tween, plays a sound, and spawns one star burst under FXManager.
        boss.DoFocusAnimation(() => done = true);
        EngineHost.RunFrames(30);
        Assert.False(done);
        EngineHost.RunFrames(40);
        Assert.True(done);
        Assert.True(boss.m_FailCheckmark.activeSelf);
        Assert.False(boss.m_Checkmark.activeSelf);
        Assert.True(boss.GetComponent<TweenScale>().enabled);
        Assert.Equal("SFX_GUI_Select_PauseMenuSlideOut", AudioController.Played.Last());
        Assert.Equal(Vector3.zero, boss.transform.localPosition);
        Assert.Single(FXManager.Instance.GetComponentsInChildren<ParticleSystem>());

        ObjectiveCompletePlanetUI other = Marker(root, "Other");
        // This marker has no focus, so DoFocusAnimation never runs its callback.
        other.Init(13, false, false, false, true, true);
        Assert.Equal("Mega boss", other.m_TextLabel.text);
        bool otherDone = false;
        other.DoFocusAnimation(() => otherDone = true);
        EngineHost.RunFrames(70);
        Assert.False(otherDone);
    }

    [Fact]
    public void FXManagerPoolsEachEffectAndFollowsTheQuality()
    {
        // The pool is checked once the main screen is loaded: the FX group holds six FXHelper
        // objects, inactive ones included.
        MainManager.Instance.LoadMainScreen();
        Assert.True(EngineHost.RunUntil(() => ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[EScreen.MainScreen]) != null, 100));
        FXManager fx = FXManager.Instance;
        PoolGroup group = PoolManager.Instance.GetPoolGroup("FX");
        Assert.Equal(6, group.GetComponentsInChildren<FXHelper>(true).Length);

        Transform parent = new GameObject("Parent").transform;
        // A spawn with a parent lands at the given position under that parent.
        FXManager.FXData spawned = fx.SpawnFX(EFX.UI_STAR_BURST, new Vector3(1, 2, 3), parent);
        Assert.Equal(new Vector3(1, 2, 3), spawned.fx.transform.position);
        Assert.Same(parent, spawned.fx.transform.parent);
        // EFX.None spawns nothing and returns null.
        Assert.Null(fx.SpawnFX(EFX.None, Vector3.zero));

        // At LOW quality, spawns go under FXManager itself, and a further spawn reuses the first
        // spawned object and marks its earlier FXData as destroyed.
        PlayerProfile.Instance.Quality = PlayerProfile.MobQuality.LOW;
        FXManager.FXData second = fx.SpawnFX(EFX.UI_STAR_BURST, Vector3.zero);
        Assert.Same(fx.transform, second.fx.transform.parent);
        FXManager.FXData third = fx.SpawnFX(EFX.UI_STAR_BURST, Vector3.zero);
        Assert.Same(spawned.fx, third.fx);
        Assert.True(spawned.destroyed);

        GameObject target = new GameObject("Target");
        target.transform.position = new Vector3(5, 0, 0);
        // Asked with HIGH while the profile is LOW, nothing new appears: the two systems found are
        // the ones spawned above. The LOW call then plays at the target's position.
        fx.PlayAtComponent(EFX.UI_STAR_BURST, target.transform, PlayerProfile.MobQuality.HIGH);
        Assert.Equal(2, Object.FindObjectsOfType<ParticleSystem>().Length);
        fx.PlayAtComponent(EFX.UI_STAR_BURST, target.transform, PlayerProfile.MobQuality.LOW);
        ParticleSystem played = fx.GetComponentsInChildren<ParticleSystem>().Single(p => p.transform.position == new Vector3(5, 0, 0));
        Assert.True(played.isPlaying);

        fx.EnableEmission(played.gameObject, false);
        Assert.False(played.enableEmission);

        // PoolFx deactivates one effect, and CleanupBeforeSceneClosure takes every remaining one
        // away from FXManager, leaving six particle systems in the pool group.
        fx.PoolFx(second.fx);
        Assert.False(second.fx.activeSelf);
        fx.CleanupBeforeSceneClosure();
        Assert.Empty(fx.GetComponentsInChildren<ParticleSystem>());
        Assert.Equal(6, group.GetComponentsInChildren<ParticleSystem>(true).Length);
    }
}
