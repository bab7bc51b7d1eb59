/*
 * Runs the boss-beaten tutorial step. While the step is incomplete, each boss kill asks the
 * tutorial manager to start it. Starting pauses the game, shows three text bubbles at the top, and
 * marks the step complete right away, while the pause is lifted only when the bubble closes.
 * Completion unregisters the boss handler, notifies the manager's step-completed callback, saves
 * and fires the base step event once.
 */
using System;
using UnityEngine;
using System.IO;

[System.Serializable]
public class FTUEPlanet2Intro : FTUEBaseStep, FTUE
{
    private bool m_IsComplete = false;
    /// <summary>
    /// Face levels above 7 count as past the step; for example, level 8 skips it and level 7 does
    /// not.
    /// </summary>
    private const int PLANET_COMPLETION_TRESHOLD = 7;

    private System.Action<FTUE> m_OnFTUEOverDel = (FTUE val) => { };


    public FTUEPlanet2Intro()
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
        if (aVersion >= 1)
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
        BelmeZa.MonoSingleton<SpawnManager>.Instance.m_BossKilled.Register(OnBossDied, this);

        // Run after registering, so a player already past the threshold is unregistered at once.
        CheckPassedFace();
    }

    public void StartFTUE()
    {

        string[] textsBubble = new string[]
        {
            BelmeZa.MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_6_BOSS_BEATEN_A"),
            BelmeZa.MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_6_BOSS_BEATEN_B"),
            BelmeZa.MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_6_BOSS_BEATEN_C")
        };

        BubbleScreenManager.TextBubbleCreationInfo textBubbleInfo = new BubbleScreenManager.TextBubbleCreationInfo
        {
            m_Texts = textsBubble,
            m_Position = TextBubblePosition.Top,
            m_OnClose = (bubbleInfo) =>
            {
                // Uses the same key as the pause below, so closing the bubble lifts exactly that
                // pause.
                BelmeZa.MonoSingleton<GameManager>.Instance.Paused(false, "FTUE_BOSS_DEAD");
            }
        };

        BelmeZa.MonoSingleton<GameManager>.Instance.Paused(true, "FTUE_BOSS_DEAD");
        BelmeZa.MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(textBubbleInfo);
        // Called before the bubble closes, so the step is complete and saved while the texts are
        // still on screen.
        Complete();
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
        if (BelmeZa.MonoSingleton<EndlessDataCenter>.Instance.CurrentFaceLevel > PLANET_COMPLETION_TRESHOLD)
        {
            // This skip sets the flag without Complete, so no listeners are told, nothing is saved
            // and no event is sent.
            m_IsComplete = true;
            BelmeZa.MonoSingleton<SpawnManager>.Instance.m_BossKilled.Unregister(OnBossDied);
        }

    }

    void OnBossDied()
    {
        if (!m_IsComplete)
        {
            BelmeZa.MonoSingleton<FTUEManager>.Instance.RequestStartFTUE(this, 0);
        }
    }

    void Complete()
    {
        // Listeners are told on every call; the rest runs only the first time.
        m_OnFTUEOverDel(this);

        if (!IsComplete)
        {
            m_IsComplete = true;

            BelmeZa.MonoSingleton<SpawnManager>.Instance.m_BossKilled.Unregister(OnBossDied);
            BelmeZa.MonoSingleton<FTUEManager>.Instance.m_OnStepCompleted(this);

            BelmeZa.MonoSingleton<FTUEManager>.Instance.Save();

            SendEvent();
        }
    }
}
