/*
 * Runs the name-request tutorial step, whose completion is read from the player profile's name
 * validity, so the step keeps no real progress of its own. While the name is not valid, each wave
 * start sends the base step event and, from face 2 on, asks the tutorial manager to start the
 * step. Starting shows a two-entry top bubble; when it closes, a second bubble built with the
 * player's name appears, and closing that one raises the over callbacks. Both managers are saved
 * before each bubble appears.
 */
using System;
using System.IO;

/// <summary>
/// 1.2.1
/// Get name
/// 
/// Name assigned
/// </summary>
/// 
[System.Serializable]
public class FTUEPlanet1Face2Wave1 : FTUEBaseStep, FTUE
{
    /// <summary>
    /// Its only use is as the one boolean this step writes and reads, which keeps the step's slot
    /// in the save stream one byte long.
    /// </summary>
    bool m_UnusedBool = false;

    /// <summary>
    /// Starts as a no-op lambda, so it can be invoked without a null check even when no listeners
    /// are registered.
    /// </summary>
    private System.Action<FTUE> m_OnFTUEOverDel = (FTUE val) => { };

    public FTUEPlanet1Face2Wave1()
    {
    }

    public bool IsComplete
    {
        get
        {
            return BelmeZa.MonoSingleton<PlayerProfile>.Instance.IsNameValid;
        }
    }

    public bool IsEarlyGameFtue
    {
        get
        {
            return true;
        }
    }

    public void Save(BinaryWriter aWriter)
    {
        aWriter.Write(m_UnusedBool);
    }

    public void Load(BinaryReader aReader, int aVersion)
    {
        if (aVersion >= 1)
        {
            m_UnusedBool = aReader.ReadBoolean();
        }
    }

    /// <summary>
    /// Nothing to clear here, because IsComplete comes from the player profile.
    /// </summary>
    public void ResetGame()
    {
    }

    public void OnGameManagersCreated()
    {
        BelmeZa.MonoSingleton<SpawnManager>.Instance.OnWavesStarted.Register(OnSpawnStarted, this);
    }

    public void StartFTUE()
    {
        // Unsubscribed first, so wave starts during the tutorial cannot request it again.
        BelmeZa.MonoSingleton<SpawnManager>.Instance.OnWavesStarted.Unregister(OnSpawnStarted);

        // Two bubble entries; the second joins two localized strings with a '|' between them.
        string[] textsBubble = new string[]
        {
            BelmeZa.MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_2_WAVE_1_1"),
            BelmeZa.MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_2_WAVE_1_2") + '|' +  
                BelmeZa.MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_2_WAVE_1_2A"),
        };

        BelmeZa.MonoSingleton<FTUEManager>.Instance.Save();
        BelmeZa.MonoSingleton<SpawnManager>.Instance.Save();

        BubbleScreenManager.TextBubbleCreationInfo bubbleInfo = new BubbleScreenManager.TextBubbleCreationInfo
        {
            m_Texts = textsBubble,
            m_Position = TextBubblePosition.Top,
            m_RequestNameIndex = 1,
            m_OnClose = OnBubbleComplete
        };
        BelmeZa.MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(bubbleInfo);
    }

    public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
        m_OnFTUEOverDel += aCallback;
    }

    public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
        m_OnFTUEOverDel -= aCallback;
    }

    void OnSpawnStarted()
    {
        if (!IsComplete)
        {
            // SendEvent runs on every wave start while the name is invalid, including on face 1,
            // before the face check.
            SendEvent();
            int faceNumber = BelmeZa.MonoSingleton<LevelManager>.Instance.PlayerProgression.m_FaceNumber;
            // Example: face 1 sends the event but does not start the step; face 2 or later
            // requests a start with argument 0.
            if (faceNumber >= 2)
            {
                BelmeZa.MonoSingleton<FTUEManager>.Instance.RequestStartFTUE(this, 0);
            }
        }
    }

    void OnBubbleComplete(BubbleScreenManager.TextBubbleInfo info)
    {
        // Detached from the closed bubble's info before the follow-up bubble is shown.
        info.m_OnClose -= OnBubbleComplete;

        // The last localized string is built with the player's current name as its extra argument.
        string[] textsBubble = new string[]
        {
            BelmeZa.MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_2_WAVE_1_3",
                BelmeZa.MonoSingleton<PlayerProfile>.Instance.PlayerName),
        };

        BelmeZa.MonoSingleton<FTUEManager>.Instance.Save();
        BelmeZa.MonoSingleton<SpawnManager>.Instance.Save();

        BubbleScreenManager.TextBubbleCreationInfo textBubbleInfo = new BubbleScreenManager.TextBubbleCreationInfo
        {
            m_Texts = textsBubble,
            m_Position = TextBubblePosition.Top,
            m_RequestNameIndex = 1,
            m_OnClose = OnSecondBubbleComplete,
        };
        BelmeZa.MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(textBubbleInfo);
    }

    void OnSecondBubbleComplete(BubbleScreenManager.TextBubbleInfo info)
    {
        info.m_OnClose -= OnSecondBubbleComplete;

        // Ends the step for listeners; completion itself still depends on the profile name being
        // valid.
        m_OnFTUEOverDel(this);
    }
}
