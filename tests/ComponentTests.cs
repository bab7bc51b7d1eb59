using System.Linq;
using BelmeZa;
using UnityEngine;
using Xunit;

public class ComponentTests : EngineTest
{
    [Fact]
    public void PiercedBlockerHoleFollowsItsTargetThroughBothCameras()
    {
        // The blocker is shown through the running game, so the host is started and the test
        // waits, for at most 100 frames, until the game UI is set.
        MainFlowTests.RegisterScreens();
        EngineHost.Start(typeof(MainManager).Assembly);
        MainManager.Instance.ChangePlanet();
        Assert.True(EngineHost.RunUntil(() => GameManager.Instance.m_GameUI != null, 100));

        // The prefab is registered under the same path that ShowScreen is given below, so the
        // screen is built from it together with its camera and hole.
        GameObject prefab = new GameObject("Blocker");
        Resources.Register("Screens/Blocker", prefab);
        PiercedBlockerScreen blocker = prefab.AddComponent<PiercedBlockerScreen>();
        blocker.m_Layer = "Popup";
        Camera screenCamera = prefab.AddComponent<Camera>();
        screenCamera.orthographic = true;
        // Orthographic size 1 means the screen camera's view spans one unit up and down from its
        // centre at x 100.
        screenCamera.orthographicSize = 1f;
        prefab.transform.position = new Vector3(100, 0, 0);
        blocker.m_ScreenCameras = new[] { screenCamera };
        blocker.m_Hole = new GameObject("Hole").transform;
        blocker.m_Hole.SetParent(prefab.transform, false);
        Transform target = new GameObject("Target").transform;
        target.position = new Vector3(0, 0, 10);

        PiercedBlockerScreen screen = null;
        ScreenManager.Instance.ShowScreen(new RData { name = "Blocker", path = "Screens/Blocker" }, new PiercedBlockerInfo { m_Transform = target }, s => screen = (PiercedBlockerScreen)s);
        EngineHost.RunFrame();
        // A target at x 0, y 0 maps to the screen camera's centre, and the hole keeps the target's
        // z of 10.
        Assert.Equal(new Vector3(100, 0, 10), screen.m_Hole.position);

        // Half way to the top right corner of the game camera's view is half way there in the screen's view.
        target.position = new Vector3(5f * 16f / 9f, 5f, 10f);
        EngineHost.RunFrame();
        // Worked through: half of the screen view's half extents of 16/9 by 1 is 0.889 by 0.5.
        // Added to the camera at x 100, that gives (100.889, 0.5, 10).
        Assert.Equal(new Vector3(100f + 0.5f * 16f / 9f, 0.5f, 10f), screen.m_Hole.position);
    }

    [Fact]
    public void AnimationTriggersPlayNowOrAfterTheirDelay()
    {
        GameObject root = new GameObject("Buff");
        Animator animator = root.AddComponent<Animator>();
        NewBuffScreenAnimationTriggers triggers = root.AddComponent<NewBuffScreenAnimationTriggers>();
        // PlayIn() with no argument waits for its delay before setting the in trigger, while
        // PlayIn(false) sets it at once and clears the out trigger, as the asserts below expect.
        triggers.m_InDelay = 1f;
        triggers.m_OutDelay = 0.5f;
        int inTrigger = NewBuffScreenAnimationTriggers.InTriggerName, outTrigger = NewBuffScreenAnimationTriggers.OutTriggerName;

        triggers.PlayIn();
        Assert.False(triggers.IsTriggerSet(inTrigger));
        EngineHost.RunFrames(30);
        triggers.PlayOut();
        EngineHost.RunFrames(40);
        Assert.False(triggers.IsTriggerSet(inTrigger));
        Assert.True(triggers.IsTriggerSet(outTrigger));

        triggers.PlayIn(false);
        Assert.True(triggers.IsTriggerSet(inTrigger));
        Assert.False(triggers.IsTriggerSet(outTrigger));
        triggers.InstantOut();
        Assert.False(triggers.IsTriggerSet(inTrigger));

        triggers.PlayRollIn();
        triggers.PlayRollOut();
        triggers.PlayActive();
        triggers.PlayActiveOff();
        // A trigger set from outside survives ResetAllTriggers, which clears only the component's
        // own triggers.
        triggers.SetTrigger(Animator.StringToHash("Other"));
        Assert.True(new[] { NewBuffScreenAnimationTriggers.RollIn, NewBuffScreenAnimationTriggers.RollOut, NewBuffScreenAnimationTriggers.Active, NewBuffScreenAnimationTriggers.ActiveOff }.All(triggers.IsTriggerSet));
        triggers.ResetAllTriggers();
        Assert.False(new[] { inTrigger, outTrigger, NewBuffScreenAnimationTriggers.RollIn, NewBuffScreenAnimationTriggers.Active }.Any(triggers.IsTriggerSet));
        Assert.True(triggers.IsTriggerSet(Animator.StringToHash("Other")));

        // With no Animator, the play calls and InstantIn(null) are expected to pass quietly, while
        // ResetAllTriggers is expected to throw.
        NewBuffScreenAnimationTriggers withoutAnimator = new GameObject("None").AddComponent<NewBuffScreenAnimationTriggers>();
        withoutAnimator.PlayIn(false);
        withoutAnimator.PlayOut(false);
        withoutAnimator.PlayRollIn();
        NewBuffScreenAnimationTriggers.InstantIn(null);
        Assert.Throws<System.NullReferenceException>(() => withoutAnimator.ResetAllTriggers());
    }

    [Fact]
    public void BubbleEventsPlayTheirSounds()
    {
        NewBuffScreenBubbleSounds sounds = new GameObject("Bubbles").AddComponent<NewBuffScreenBubbleSounds>();
        // Played is a shared static list, so it is emptied first to allow the exact two-item
        // comparison.
        AudioController.Played.Clear();
        sounds.PlayBubbleIn();
        sounds.PlayBubbleOut();
        Assert.Equal(new[] { "SFX_GUI_Feedback_BubbleIn", "SFX_GUI_Feedback_BubbleOut" }, AudioController.Played);
    }

    [Fact]
    public void LookAtCameraFacesAwayFromTheMainCameraKeepingConstrainedAxes()
    {
        Camera camera = new GameObject("Main").AddComponent<Camera>();
        // The MainCamera tag marks this camera, left at the origin, as the one the components turn
        // away from.
        camera.tag = "MainCamera";
        LookAtCamera free = new GameObject("Free").AddComponent<LookAtCamera>();
        free.transform.position = new Vector3(10, 0, 0);
        LookAtCamera constrained = new GameObject("Constrained").AddComponent<LookAtCamera>();
        constrained.m_ConstraintY = true;
        constrained.transform.position = new Vector3(0, 10, 10);
        constrained.transform.rotation = Quaternion.Euler(0, 30, 0);
        LookAtCamera rolled = new GameObject("Rolled").AddComponent<LookAtCamera>();
        rolled.transform.position = new Vector3(0, 0, 10);
        rolled.transform.rotation = Quaternion.Euler(0, 30, 90);

        EngineHost.RunFrame();
        Assert.Equal(Vector3.right, free.transform.forward);
        // Looking from the origin to (0, 10, 10) rises 45 degrees, which Euler angles give as x
        // 315. The constrained yaw of 30 is kept.
        Vector3 angles = constrained.transform.eulerAngles;
        Assert.Equal(30f, angles.y, 3);
        Assert.Equal(315f, angles.x, 3);
        // The roll of 90 degrees survives: turning about z by 90 maps up onto left, while forward
        // becomes +z, away from the camera.
        Assert.Equal(Vector3.forward, rolled.transform.forward);
        Assert.Equal(Vector3.left, rolled.transform.up);
    }

    [Fact]
    public void BoxGizmoDrawsACubeOfItsColourAndEdge()
    {
        BoxGizmo box = new GameObject("Box").AddComponent<BoxGizmo>();
        box.transform.position = new Vector3(1, 2, 3);
        box.m_Scale = 2f;
        box.m_Color = Color.red;
        EngineHost.DrawGizmos();
        // Each entry holds the centre, then the size and the colour. m_Scale 2 gives a 2 by 2 by 2
        // cube.
        var cube = Gizmos.HostCubes.Single();
        Assert.Equal(new Vector3(1, 2, 3), cube.Key);
        Assert.Equal(new Vector3(2, 2, 2), cube.Value.Key);
        Assert.Equal(Color.red, cube.Value.Value);
    }
}
