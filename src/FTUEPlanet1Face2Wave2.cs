/*
 * Runs the weapon-upgrade tutorial step on world face 2. Update watches the wave and the objective
 * progress, and requests a start once the objective passes 33 while enemies are active. Starting
 * pauses the game and shows a two-slide text-and-image bubble. Its close opens a text bubble whose
 * slide display points a finger at the quick-upgrade button behind a pierced blocker. Upgrading
 * the FINGER curve then unpauses the game, hides those screens and completes the step. The skip
 * check runs at manager creation, on each face level change and in Update, and completes the step
 * early for advanced players.
 */
using System;
using UnityEngine;
using System.IO;

/// <summary>
/// 1.2.2
/// Weapons 
/// 
/// Upgraded
/// Over
/// 
/// </summary>
/// 

[System.Serializable]
public class FTUEPlanet1Face2Wave2 : FTUEBaseStep, FTUE
{
    /// <summary>
    /// Saved completion flag. It decides whether SendEvent is sent and keeps CanDisplayQuickUpgrade
    /// true.
    /// </summary>
    bool m_IsCompleted = false;
    /// <summary>
    /// The two display flags are not saved, and IsComplete reads only them, so after a load
    /// IsComplete stays false until Complete sets both again.
    /// </summary>
    bool m_DisplayedBubble = false;
    bool m_DisplayedText = false;
    /// <summary>
    /// Set when the blocker around the quick-upgrade button is shown; saved.
    /// </summary>
    bool m_CanDisplayQuickUpgrade = false;

    private System.Action<FTUE> m_OnFTUEOverDel = (FTUE val) => { };

    public FTUEPlanet1Face2Wave2()
         
    {
    }

    public bool IsComplete
    {
        get
        {
            return m_DisplayedBubble
                && m_DisplayedText;
        }
    }

    public bool IsEarlyGameFtue
    {
        get
        {
            return true;
        }
    }

    public bool CanDisplayQuickUpgrade
    {
        // True once the blocker has been shown or the step has completed.
        get { return m_CanDisplayQuickUpgrade || m_IsCompleted; }
    }

    public void Save(BinaryWriter aWriter)
    {
        aWriter.Write(m_IsCompleted);
        aWriter.Write(m_CanDisplayQuickUpgrade);
    }

    public void Load(BinaryReader aReader, int aVersion)
    {
        if (aVersion >= 1)
        {
            m_IsCompleted = aReader.ReadBoolean();
            m_CanDisplayQuickUpgrade = aReader.ReadBoolean();
        }
    }

    public void ResetGame()
    {
        // m_IsCompleted is left as it is, so CanDisplayQuickUpgrade stays true and a later
        // Complete does not send the event again.
        m_DisplayedBubble = false;
        m_DisplayedText = false;
        m_CanDisplayQuickUpgrade = false;
    }

    public void OnGameManagersCreated()
    {
        // The lambda wraps CheckSkipStep, so its bool result is dropped. The direct call after it
        // covers a player who is already past the step.
        BelmeZa.MonoSingleton<LevelManager>.Instance.OnFaceLevelChanged.Register(() => {
            CheckSkipStep();
        }, this);
        CheckSkipStep();
    }

    public void StartFTUE()
    {
        string[] textsBubble = new string[]
        {
            BelmeZa.MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_2_WAVE_2_1"),
            BelmeZa.MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_2_WAVE_2_3"),
        };

        // The image paths pair with the texts above by index.
        string[] textsImageBubble = new string[]
        {
            "GenericUI/HD/StillFrames/Tuto_img_01_UI",
            "GenericUI/HD/StillFrames/Tuto_img_02_UI",
        };

        BelmeZa.MonoSingleton<BubbleScreenManager>.Instance.ShowTextImageBubble(textsBubble, textsImageBubble,
            OnBubbleSlide, OnBubbleComplete);

        // The pause key must match the one in OnUpgrade, which is the only place here that lifts
        // this pause.
        BelmeZa.MonoSingleton<GameManager>.Instance.Paused(true, "FTUE-Planet1Face2Wave2");

        // Set here so that Update stops requesting a start on later frames.
        m_DisplayedBubble = true;
    }

    public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
        m_OnFTUEOverDel += aCallback;
    }

    public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
        m_OnFTUEOverDel -= aCallback;
    }

    bool CheckSkipStep()
    {
        // Any one condition skips the step: face level above 2, FINGER above level 1, or at least
        // one prestige. Example: FINGER at level 2 on face level 1 completes the step without
        // showing anything.
        if (BelmeZa.MonoSingleton<EndlessDataCenter>.Instance.CurrentFaceLevel > 2 ||
            BelmeZa.MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(ECurveId.FINGER) > 1 ||
            BelmeZa.MonoSingleton<AnalyticsManager>.Instance.NumberOfPrestige > 0)
        {
            Complete();
            return true;
        }
        return false;
    }

    public void Update()
    {
        if (IsComplete)
        {
            return;
        }

        // The remaining checks run in this order each frame. Each early return leaves the step
        // waiting for a later frame.
        if (!BelmeZa.MonoSingleton<SpawnManager>.IsInstantiated || !BelmeZa.MonoSingleton<SpawnManager>.Instance.IsAnyEnemyActiveInWave)
        {
            return;
        }

        if (m_DisplayedBubble)
        {
            return;
        }

        if (!BelmeZa.MonoSingleton<ObjectiveManager>.IsInstantiated)
        {
            return;
        }

        // With a zero quota the step never starts; it waits for a nonzero one.
        if (BelmeZa.MonoSingleton<ObjectiveManager>.Instance.JuiceQuota == 0)
        {
            return;
        }

        // Also run every frame, so a skip condition met between face level changes still completes
        // the step.
        if (CheckSkipStep())
        {
            return;
        }

        // The start needs more than 33 on the objective's hundred-based completion, so 33 waits
        // and 34 starts.
        if (BelmeZa.MonoSingleton<ObjectiveManager>.Instance.ObjectiveCompletionSur100 > 33)
        {
            int worldNumber = BelmeZa.MonoSingleton<WorldManager>.Instance.GetCurrentWorldFace().m_Id;
            // Integer division, so any CurrentFaceLevel below FACES_PER_PLANET gives 1.
            int levelOnCurrentWorld = BelmeZa.MonoSingleton<EndlessDataCenter>.Instance.CurrentFaceLevel / LevelManager.FACES_PER_PLANET + 1;

            // Only the first level combined with a current world face whose id is 2 qualifies. The
            // request repeats each frame until StartFTUE sets m_DisplayedBubble.
            if (levelOnCurrentWorld == 1 &&
                worldNumber == 2)
            {
                BelmeZa.MonoSingleton<FTUEManager>.Instance.RequestStartFTUE(this, 0);
            }
        }
    }

    void OnBubbleSlide(int slide)
    {
    }

    void ShowPiercedBlocker()
    {
        Transform quickUpgradeTransform = BelmeZa.MonoSingleton<GameManager>.Instance.m_GameUI.m_QuickUpgrade.GetFingerTransform();
        Camera cam = BelmeZa.MonoSingleton<GameManager>.Instance.m_GameUI.m_ScreenCameras[0];

        // The finger points at the quick-upgrade button's finger transform, as seen by the first
        // screen camera.
        FingerScreenInfo fingerInfo = new FingerScreenInfo(EFingerType.PointingFinger, cam, quickUpgradeTransform, -1, true);
        BelmeZa.MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen), fingerInfo);

        PiercedBlockerInfo pierceInfo = new PiercedBlockerInfo();
        pierceInfo.m_Transform = quickUpgradeTransform;
        // The pierced blocker uses the same transform as the finger.
        BelmeZa.MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.PiercedBlocker), pierceInfo);

        m_CanDisplayQuickUpgrade = true;
        BelmeZa.MonoSingleton<GameManager>.Instance.m_GameUI.m_QuickUpgrade.Show();

        BubbleTextScreen screen = (BubbleTextScreen)BelmeZa.ScreenManager.Instance.GetScreen(ScreenEnumMapper.GetValue(EScreen.BubbleText));
        // The bubble's own blocker and button are turned off.
        screen.SetBlocker(false);
        screen.HideButton();
        BelmeZa.MonoSingleton<UpgradeManager>.Instance.OnObjectUpgraded += OnUpgrade;

        // Stays false until OnUpgrade sets it back.
        BelmeZa.MonoSingleton<FTUEManager>.Instance.m_CanDisplayUpgrade = false;
    }

    void OnUpgrade(ECurveId curveId, int level, bool fromPrestige)
    {
        // Upgrades of other curves leave the finger and the blocker in place.
        if (curveId != ECurveId.FINGER)
        {
            return;
        }

        // Unsubscribed first, so a further FINGER upgrade cannot run this handler again.
        BelmeZa.MonoSingleton<UpgradeManager>.Instance.OnObjectUpgraded -= OnUpgrade;
        BelmeZa.MonoSingleton<GameManager>.Instance.Paused(false, "FTUE-Planet1Face2Wave2");

        BubbleTextScreen screen = (BubbleTextScreen)BelmeZa.ScreenManager.Instance.GetScreen(ScreenEnumMapper.GetValue(EScreen.BubbleText));
        screen.ShowNext();

        BelmeZa.MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.PiercedBlocker));
        BelmeZa.MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));

        BelmeZa.MonoSingleton<FTUEManager>.Instance.m_CanDisplayUpgrade = true;

        Complete();
    }

    void OnBubbleComplete(BubbleScreenManager.TextImageBubbleInfo info)
    {
        info.m_OnClose -= OnBubbleComplete;
        info.m_OnSlideDisplay -= OnBubbleSlide;

        string[] textsBubble = new string[]
        {
            BelmeZa.MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_2_WAVE_2_2"),
        };
        // Holds a single text at the bottom, with no name request index and no close handler. Its
        // slide display callback shows the blocker.
        BubbleScreenManager.TextBubbleCreationInfo textBubbleInfo = new BubbleScreenManager.TextBubbleCreationInfo
        {
            m_Texts = textsBubble,
            m_Position = TextBubblePosition.Bottom,
            m_RequestNameIndex = -1,
            m_OnSlideDisplay = OnTextSlide
        };
        BelmeZa.MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(textBubbleInfo);
    }

    void OnTextSlide(int aInd)
    {
        ShowPiercedBlocker();
    }

    void Complete()
    {
        // Listeners are told on every call, including skips and repeats; only the event is limited
        // to the first completion.
        m_OnFTUEOverDel(this);

        if (!m_IsCompleted)
        {
            SendEvent();
        }

        m_DisplayedBubble = true;
        m_DisplayedText = true;
        m_IsCompleted = true;
        m_CanDisplayQuickUpgrade = true;

        BelmeZa.MonoSingleton<FTUEManager>.Instance.Save();
    }
}
