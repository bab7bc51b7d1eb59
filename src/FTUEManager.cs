/*
 * Owns every FTUE instance, makes sure at most one runs at a time, and persists their state. Start
 * requests gather in a pending list. The next LateUpdate starts the highest-priority request and
 * drops the rest. OnFTUEOver frees the active slot and raises the static completion event. Save
 * and load walk m_AllFTUE in a fixed order through SaveManager, gated by SAVE_VERSION.
 */
using System;
using System.Collections.Generic;
using BelmeZa;
using UnityEngine;
using System.IO;

/// <summary>
/// One queued start request, ranked by m_Priority.
/// </summary>
public class PrioritizedFTUE
{
    public FTUE m_FTUE;
    public int m_Priority;
}

public class FTUEManager : MonoSingleton<FTUEManager>, ISavable
{
    const int SAVE_VERSION = 9;
    #region Public Vars
    public FTUEMonster m_MonsterFTUE;
    public FTUEPlanet1Boss m_BossFTUE;
    public FTUEPlanet1Face1Wave1 m_Planet1Face1Wave1FTUE;
    public FTUEPlanet1Face2Wave1 m_Planet1Face2Wave1FTUE;
    public FTUEPlanet1Face2Wave2 m_Planet1Face2Wave2FTUE;
    public FTUEPlanet1Face3 m_Planet1Face3FTUE;
    public FTUEPlanet2Intro m_Planet2IntroFTUE;
    public FTUEWaitForFace6 m_WaitForFace6FTUE;
    public FTUEIntroFingerPowerup m_IntroFingerPowerupFTUE;
    public FTUEIntroMonsterPowerup m_IntroMonsterPowerupFTUE;
    public FTUEIntroArmageddonPowerup m_IntroArmageddonPowerupFTUE;
    public FTUEIntroPrestige m_IntroPrestige;
    public FTUEArtifacts m_Artifacts;
    public FTUEShopHelp m_ShopHelp;
    public FTUEFrenzyBar m_FrenzyBar;
    public FTUEMegaBoss m_MegaBossFTUE;
    public FairyFTUE m_FairyFTUE;
    public FTUEEveryplayTuto m_EveryplayFTUE;
    public FTUEPlanetBossBlocked m_BossBlockedFTUE;
    public FTUEPrestigeChoice m_PrestigeChoiceFTUE;
    public FTUEFaceSelector m_FaceSelectorFTUE;
    public FTUEPlanet1Face4 m_Planet1Face4FTUE;
    public FTUEDailyQuests m_DailyQuestFTUE;
    public FTUETapFirstMob m_TapFirstMob;
    #endregion

    FTUE m_ActiveFtue;
    /// <summary>
    /// The order of this list is the save-file layout: each FTUE reads and writes its block in this
    /// sequence, so reordering or inserting entries breaks existing saves.
    /// </summary>
    private List<FTUE> m_AllFTUE = new List<FTUE>();
    public List<WaveConfig> m_FTUEFingerWaves;
    [System.Obsolete("m_OnStepCompleted is legacy, please use m_OnFTUECompleted now.")]
    public AllalorEvent<FTUEBaseStep> m_OnStepCompleted;
    /// <summary>
    /// Static and raised only for the FTUE that held the active slot.
    /// </summary>
    public static AllalorEvent<FTUE> m_OnFTUECompleted;

    private bool m_Initialized;
    public bool Initialized { get { return m_Initialized; } }
    private List<PrioritizedFTUE> m_PendingFTUEList = new List<PrioritizedFTUE>();


    /// <summary>
    /// Saved after all FTUE blocks and read back only from save version 5 on.
    /// </summary>
    public string m_FeedBack = string.Empty;
    public bool m_CanDisplayUpgrade = true;

    #region UNITY FUNCTIONS
    protected override void Init()
    {
        GameManager.ManagersCreated.Register( OnGameManagersCreated, this );
        m_AllFTUE.Add( m_MonsterFTUE );
        m_AllFTUE.Add( m_BossFTUE );
        m_AllFTUE.Add( m_Planet1Face1Wave1FTUE );
        m_AllFTUE.Add( m_Planet1Face2Wave2FTUE );
        m_AllFTUE.Add( m_Planet1Face2Wave1FTUE );
        m_AllFTUE.Add( m_Planet1Face3FTUE );
        m_AllFTUE.Add( m_Planet2IntroFTUE );
        m_AllFTUE.Add( m_WaitForFace6FTUE );
        m_AllFTUE.Add( m_IntroFingerPowerupFTUE );
        m_AllFTUE.Add( m_IntroMonsterPowerupFTUE );
        m_AllFTUE.Add( m_IntroArmageddonPowerupFTUE);
        m_AllFTUE.Add( m_IntroPrestige );
        m_AllFTUE.Add( m_Artifacts );
        m_AllFTUE.Add( m_ShopHelp );
        m_AllFTUE.Add( m_FrenzyBar );
        m_AllFTUE.Add( m_MegaBossFTUE );
        m_AllFTUE.Add( m_FairyFTUE );
        m_AllFTUE.Add( m_EveryplayFTUE );
        m_AllFTUE.Add( m_BossBlockedFTUE );
        m_AllFTUE.Add( m_PrestigeChoiceFTUE );
        m_AllFTUE.Add( m_FaceSelectorFTUE );
        m_AllFTUE.Add( m_Planet1Face4FTUE );
        m_AllFTUE.Add( m_DailyQuestFTUE );
        m_AllFTUE.Add( m_TapFirstMob );

        // Reset puts every FTUE and m_FeedBack into its default state before Load applies saved
        // data.
        SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.FTUEManager.ToString(), this );
        SaveManager.Instance.Reset( this );
        SaveManager.Instance.Load( this );
        m_CanDisplayUpgrade = true;
        m_Initialized = true;
    }

    protected override void OnDestroy()
    {
        if ( SaveManager.IsInstantiated )
        {
            SaveManager.Instance.Unregister( this );
        }
        base.OnDestroy();
    }

    void LateUpdate()
    {
        if (m_PendingFTUEList.Count == 0)
        {
            return;
        }

        // Picks the highest priority, and ties go to the earliest request because the comparison
        // is strict. For priorities 0, 3 and 3, the first 3 wins.
        PrioritizedFTUE tResult = m_PendingFTUEList[0];
        foreach (PrioritizedFTUE tFTUE in m_PendingFTUEList)
        {
            if( tFTUE.m_Priority > tResult.m_Priority)
            {
                tResult = tFTUE;
            }
        }
        // The over-callback is registered before StartFTUE, so an FTUE that finishes during its
        // own start is still reported.
        tResult.m_FTUE.RegisterOnFTUEOver(OnFTUEOver);
        m_ActiveFtue = tResult.m_FTUE;
        // Losing requests are discarded, not kept for later.
        m_PendingFTUEList.Clear();
        tResult.m_FTUE.StartFTUE();
    }
    #endregion

    #region Save Load Functions


    #region ISavable

    public void OnLoadFromFile( BinaryReader reader, int version )
    {
        // Saves of version 0 or lower begin with an extra int; it is read and thrown away only to
        // keep the stream aligned.
        if( version <= 0 ){
            int lLegacyOldIsPastFirstLevel = reader.ReadInt32();
        }

        for (int i = 0; i < m_AllFTUE.Count; ++i )
        {
            // Each FTUE reads its own block in m_AllFTUE order and receives the version so it can
            // handle older layouts.
            m_AllFTUE[i].Load(reader, version);
        }

        if( version > 4 )
        {
            m_FeedBack = reader.ReadString();
        }
    }

    public void OnSaveToFile( BinaryWriter writer )
    {
        for ( int i = 0; i < m_AllFTUE.Count; ++i )
        {
            // Writes the current layout: no legacy leading int and always the feedback string,
            // which matches what a load at SAVE_VERSION expects.
            m_AllFTUE[i].Save(writer);
        }
        writer.Write( m_FeedBack );
    }

    public void OnResetData()
    {
        for ( int i = 0; i < m_AllFTUE.Count; ++i )
        {
            m_AllFTUE[i].ResetGame();
        }

        m_FeedBack = string.Empty;
    }

    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }


    public void CleanDataForAppVersionUpgrade( ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion )
    {
        if ( a_TargetVersion.IsVersion( 1, 1, 0, 0 ) )
        {
            for ( int i = 0; i < m_AllFTUE.Count; ++i )
            {
                m_AllFTUE[i].ResetGame();
            }

            m_FeedBack = string.Empty;
        }
    }

    #endregion
    #endregion

    public void RequestStartFTUE( FTUE a_Ftue, int a_Priority = 0 )
    {
        // Requests made while an FTUE is active are dropped, not queued. Several requests in the
        // same frame compete in LateUpdate.
        if (HasActiveFtue)
        {
            return;
        }
        PrioritizedFTUE tResult = new PrioritizedFTUE();
        tResult.m_FTUE = a_Ftue;
        tResult.m_Priority = a_Priority;
        m_PendingFTUEList.Add(tResult);
    }

    private void OnFTUEOver(FTUE a_Ftue)
    {
        a_Ftue.UnregisterOnFTUEOver(OnFTUEOver);
        // Only the active FTUE frees the slot and raises m_OnFTUECompleted; any other FTUE just
        // unsubscribes.
        if (a_Ftue == m_ActiveFtue)
        {
            m_OnFTUECompleted.Invoke(a_Ftue);
            m_ActiveFtue = null;
        }
    }

    #region Ftue Interaction Text
    void OnGameManagersCreated()
    {
        for (int i = 0; i < m_AllFTUE.Count; ++i )
        {
            m_AllFTUE[i].OnGameManagersCreated();
        }
    }
    #endregion

    #region public Methods
    public void Save()
    {
        SaveManager.Instance.Save( this );
        // Also saves SpawnManager when it exists, so both are written together.
        if( SpawnManager.IsInstantiated )
        {
            SpawnManager.Instance.Save();
        }
    }

    public void UpdateTutosToShow(List<InterractiveObject> aInterractiveObject)
    {
        m_MonsterFTUE.UpdateTutosToShow(aInterractiveObject);
    }
    #endregion
    #region Public Accessors

    public bool HasCompletedEarlyGameFtues
    {
        get
        {
            // Returns true when no early-game FTUE is incomplete, which includes the case of an
            // empty list.
            for (int i = 0; i < m_AllFTUE.Count; ++i )
            {
                FTUE tFTUE = m_AllFTUE[i];
                if (tFTUE.IsEarlyGameFtue && ! tFTUE.IsComplete)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public bool IsPastFirstLevel
    {
        get
        {
            // Derived from star progress each time it is read, not stored.
            return StarManager.Instance.FurthestAccesibleFace > 1;
        }
    }

    public bool CanDisplayQuickUpgrade
    {
        get
        {
            // Allowed either through that FTUE's state or once the maximum face level exceeds 2.
            return m_Planet1Face2Wave2FTUE.CanDisplayQuickUpgrade || AnalyticsManager.Instance.MaxFaceLevel > 2;
        }
    }

    public bool CanDisplayFairy
    {
        get
        {
            // Requires a maximum face level of at least 7.
            return AnalyticsManager.Instance.MaxFaceLevel > 6;
        }
    }

    public bool CanDisplayUpgradeMenu
    {
        get
        {
            return m_CanDisplayUpgrade;
        }
    }

    public float RageModifier
    {
        get 
        { 
            return m_FrenzyBar.RageModifier; 
        }
    }

    public bool HasActiveFtue
    {
        get { return m_ActiveFtue != null; }
    }

    #endregion

    #region ISavable implementation
    /// <summary>
    /// Cloud saving writes nothing and cloud loading returns an empty string, so FTUE state travels
    /// only through the file stream.
    /// </summary>
    public void OnSaveToCloud(string a_GuidSave)
    {

    }

    public string OnLoadToCloud()
    {
        string tFeedBack = string.Empty;
        return tFeedBack;
    }
    #endregion
}
