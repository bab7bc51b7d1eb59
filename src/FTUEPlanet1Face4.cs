/*
 * Runs the planet 1, face 4 tutorial step. When waves start on exactly that face, it asks the
 * tutorial manager to start, shows four text bubbles, and completes when they close. Completion is
 * saved, removes the wave-start subscription and fires the base step event once. A player found at
 * or past that face when managers are created is completed at once, without the texts.
 */
using System;
using UnityEngine;
using System.IO;

[System.Serializable]
public class FTUEPlanet1Face4 : FTUEBaseStep, FTUE
{
    /// <summary>
    /// Public, static and writable; both checks below read them on each call.
    /// </summary>
    public static int PLANET_NUMBER = 1;
    public static int FACE_NUMBER = 4;

    private bool m_IsComplete = false;
    /// <summary>
    /// Not saved. It guards against registering the wave-start handler twice and tells
    /// UnregisterEvents whether there is anything to remove.
    /// </summary>
    private bool m_IsRegistered = false;

    private System.Action<FTUE> m_OnFTUEOverDel = (FTUE val) => { };


    public FTUEPlanet1Face4()
    {
    }

    public bool IsComplete
    {
        get
        {
            return m_IsComplete;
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
        aWriter.Write(m_IsComplete);
    }

    public void Load(BinaryReader aReader, int aVersion)
    {
        // Only saves from version 7 on carry this flag. Older saves leave it false, and
        // CheckPassedFace can still complete the step.
        if (aVersion >= 7)
        {
            m_IsComplete = aReader.ReadBoolean();
        }
    }

    public void ResetGame()
    {
        m_IsComplete = false;
    }

    public void OnGameManagersCreated()
    {
        // Skipped once complete, so a completed step never subscribes.
        if (!m_IsComplete && !m_IsRegistered)
        {
            BelmeZa.MonoSingleton<SpawnManager>.Instance.OnWavesStarted.Register(OnSpawnStarted, this);
            m_IsRegistered = true;

            // Checked after subscribing, so Complete can unsubscribe at once. Any face of a later
            // planet counts as passed: planet 2 face 3 is past planet 1 face 4.
            CheckPassedFace();
        }
    }

    public void StartFTUE()
    {
        ShowTexts();
    }

    public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
        m_OnFTUEOverDel += aCallback;
    }

    public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
        m_OnFTUEOverDel -= aCallback;
    }

    void CheckPassedFace()
    {
        PlayerProgression playerProgression = BelmeZa.MonoSingleton<LevelManager>.Instance.PlayerProgression;
        // Face 4 itself counts as passed, so a player on planet 1 face 4 at manager creation
        // completes without seeing the texts; planet 1 face 3 does not.
        if (playerProgression.m_PlanetNumber > PLANET_NUMBER
            || (playerProgression.m_PlanetNumber == PLANET_NUMBER && playerProgression.m_FaceNumber >= FACE_NUMBER))
        {
            Complete();
        }
    }

    void OnSpawnStarted()
    {
        if (IsComplete)
        {
            return;
        }

        PlayerProgression playerProgression = BelmeZa.MonoSingleton<LevelManager>.Instance.PlayerProgression;
        // Exact match only, so unlike CheckPassedFace, later faces never start the texts.
        if (playerProgression.m_PlanetNumber == PLANET_NUMBER
            && playerProgression.m_FaceNumber == FACE_NUMBER)
        {
            BelmeZa.MonoSingleton<FTUEManager>.Instance.RequestStartFTUE(this, 0);
        }
    }

    void ShowTexts()
    {
        string[] textsBubble = new string[]
        {
            BelmeZa.MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_3_WAVE_2_A"),
            BelmeZa.MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_3_WAVE_2_B"),
            BelmeZa.MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_3_WAVE_2_C"),
            BelmeZa.MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_3_WAVE_2_D"),
        };

        BubbleScreenManager.TextBubbleCreationInfo textBubbleInfo = new BubbleScreenManager.TextBubbleCreationInfo
        {
            m_Texts = textsBubble,
            m_Position = TextBubblePosition.Bottom,
            m_OnClose = OnBubbleComplete,
        };
        BelmeZa.MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(textBubbleInfo);
    }

    void OnBubbleComplete(BubbleScreenManager.TextBubbleInfo info)
    {
        info.m_OnClose -= OnBubbleComplete;

        Complete();
    }

    void UnregisterEvents()
    {
        if (m_IsRegistered)
        {
            BelmeZa.MonoSingleton<SpawnManager>.Instance.OnWavesStarted.Unregister(OnSpawnStarted);
            m_IsRegistered = false;
        }
    }

    void Complete()
    {
        // Listeners are told on every call; saving, unsubscribing and the event happen only the
        // first time.
        m_OnFTUEOverDel(this);

        if (!IsComplete)
        {
            m_IsComplete = true;
            UnregisterEvents();

            BelmeZa.MonoSingleton<FTUEManager>.Instance.Save();

            SendEvent();
        }
    }
}
