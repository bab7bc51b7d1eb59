/*
 * Tracks the first-mob tutorial step. It listens to the mob manager for a mob being created and a
 * mob being killed, and times the gap between them in Update. On the first kill, or at start if
 * the face level is already past 1, it marks itself done once, sends a timing analytics event,
 * saves the tutorial manager and fires the base step's event. Its three progress flags are saved
 * together and count as complete only when all three are set.
 */
using System;
using UnityEngine;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// 1.1.1 
/// Time to kill first mob
/// 
/// killed first mob, 
/// analytics time to kill first mobs
/// </summary>

[System.Serializable]
public class FTUEPlanet1Face1Wave1 : FTUEBaseStep, FTUE
{
    /// <summary>
    /// Seconds that Update adds up between the first mob creation and the first kill. Save does not
    /// write it, so after a load it restarts at zero.
    /// </summary>
    float m_TimeToKillFirstMob = 0f;
    bool m_MobCreated = false;
    bool m_MobKilled = false;
    bool m_Completed = false;

    private System.Action<FTUE> m_OnFTUEOverDel = (FTUE val) => { };

    public FTUEPlanet1Face1Wave1()
    {
    }

    /// <summary>
    /// The getter needs all three flags. The setter writes the same value to all of them, so
    /// Complete flips them as one unit.
    /// </summary>
    public bool IsComplete
    {
        get
        {
            return m_MobCreated && m_MobKilled && m_Completed;
        }
        set
        {
            m_MobCreated = value;
            m_MobKilled = value;
            m_Completed = value;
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
        // Load reads these back in this same order, so the two methods must stay in step.
        aWriter.Write(m_MobCreated);
        aWriter.Write(m_MobKilled);
        aWriter.Write(m_Completed);
    }

    public void Load(BinaryReader aReader, int aVersion)
    {
        // Saves older than version 1 hold no data for this step, so the flags keep their current
        // values.
        if (aVersion >= 1)
        {
            m_MobCreated = aReader.ReadBoolean();
            m_MobKilled = aReader.ReadBoolean();
            m_Completed = aReader.ReadBoolean();
        }
    }

    public void ResetGame()
    {
        m_MobCreated = false;
        m_MobKilled = false;
        m_Completed = false;
    }

    public void OnGameManagersCreated()
    {
        BelmeZa.MonoSingleton<MobManager>.Instance.MobCreated.Register(OnMobCreated, this);
        BelmeZa.MonoSingleton<MobManager>.Instance.MobKilled.Register(OnMobKilled, this);

        // Checked after registering, so a player already past face level 1 (for example level 2)
        // completes at once instead of waiting for a kill.
        CheckPassedWave();
    }

    public void StartFTUE()
    {
    }

    public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
    }

    public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
    }

    void CheckPassedWave()
    {
        if (BelmeZa.MonoSingleton<EndlessDataCenter>.Instance.CurrentFaceLevel > 1)
        {
            Complete();
        }
    }

    void OnMobCreated(Mob aMob)
    {
        m_MobCreated = true;
    }

    void OnMobKilled(EQuestRestriction aSource, ECurveId aMonster)
    {
        m_MobKilled = true;

        // Any kill completes the step, even if no creation was seen. Complete's IsComplete guard
        // makes later kills do nothing.
        Complete();
    }

    void SendAnalytics()
    {
        Dictionary<string, object> eventParameters = new Dictionary<string, object>();
        // Dictionary.Add throws if a key repeats, so the manager's ID keys must differ from each
        // other and from "Time".
        eventParameters.Add(BelmeZa.MonoSingleton<AnalyticsManager>.Instance.GameAgeID, BelmeZa.MonoSingleton<AnalyticsManager>.Instance.GameAge);
        eventParameters.Add(BelmeZa.MonoSingleton<AnalyticsManager>.Instance.SessionPlayedID, BelmeZa.MonoSingleton<AnalyticsManager>.Instance.SessionPlayed);
        eventParameters.Add("Time", m_TimeToKillFirstMob);
        eventParameters.Add(BelmeZa.MonoSingleton<AnalyticsManager>.Instance.GameTimeID, BelmeZa.MonoSingleton<AnalyticsManager>.Instance.UnpreciseGameTimeStr);

        ReportingUtil.SendEvent("FTUE_Time_To_Kill_First_Mob", eventParameters, true);
    }

    void Update()
    {
        // Time runs only in the window after a creation and before the first kill.
        if (m_MobCreated && !m_MobKilled)
        {
            m_TimeToKillFirstMob += Time.deltaTime;
        }
    }

    void Complete()
    {
        if (!IsComplete)
        {
            // The flags are set before the side effects, so the step already counts as complete
            // when the manager saves it.
            IsComplete = true;

            SendAnalytics();
            BelmeZa.MonoSingleton<FTUEManager>.Instance.Save();

            SendEvent();
        }
    }
}
