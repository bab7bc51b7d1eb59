/*
 * Holds juice, prestige points and hard currency, changed through Add/Remove methods that fire
 * change events and feed AnalyticsManager totals. State persists through SaveManager: Init
 * registers and loads or resets, Update saves every 15 seconds, and prestige and hard-currency
 * changes save at once while juice changes wait for the periodic save. Hard currency is kept as
 * separate earned and bought counters.
 */
using UnityEngine;
using System.IO;
using BelmeZa;

public class CurrencyManager : MonoSingleton<CurrencyManager>, ISavable
{
    public enum JuiceSource
    {
        MOB,
        BOSS,
        FAIRY,
        QUEST,
        CHEAT,
        IDLE,
        UPGRADE,
        PERK,
        PERFECT,
        IPOP,
        APP_UPDATE,
        PRESTIGE_PLANET
    };

    public enum PrestigeSource
    {
        BOSS = 0,
        MEGABOSS,
        QUEST,
        PRESTIGE,
        PERFECT_WAVE,
        IPOP,
        APP_UPDATE
    };

    private const int SAVE_VERSION = 0;
    
    /// <summary>
    /// Lifetime juice gained; only positive AddJuice amounts raise it, and only PrestigeReset,
    /// reset and upgrade cleanup zero it.
    /// </summary>
    MobUnit m_JuiceCumulative = 0;
    MobUnit m_JuiceQuantity = 0;

    int m_PrestigePoint;
    /// <summary>
    /// Split by origin so RemoveHardCurrency can spend bought units first and analytics can track
    /// each pool; HardCurrency reports their sum.
    /// </summary>
    int m_HardCurrencyEarned;
    int m_HardCurrencyBought;

    public MobsEvent<JuiceGain> m_JuiceAdded;  //amount added
    public MobsEvent m_HardCurrencyChanged;
    public MobsEvent m_PrestigeCurrencyChanged;

    /// <summary>
    /// Seconds since the last save; Save() zeroes it, so any explicit save restarts the 15-second
    /// interval.
    /// </summary>
    float m_PeriodicSaveTime = 0.0f;
    float m_PeriodicSaveTimer = 15.0f;  


    #region Properties    
    public MobUnit JuiceQuantity { get { return m_JuiceQuantity; } }
    public MobUnit JuiceCumulative { get { return m_JuiceCumulative; } }
    public int PrestigePoint { get { return m_PrestigePoint; } }
    public int HardCurrency { get { return m_HardCurrencyEarned + m_HardCurrencyBought; } }
    public int HardCurrencyBought { get { return m_HardCurrencyBought; } }

    #endregion
    #region MonoSingleton

    protected override void Init()
    {
        // Registers under the manager id name before loading; if Load reports failure, Reset puts
        // the manager in its reset state.
        SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.CurrencyManager.ToString(), this);

        if (!SaveManager.Instance.Load(this))
        {
            SaveManager.Instance.Reset(this);
        }
    }

    protected override void OnDestroy()
    {
        if (SaveManager.IsInstantiated)
        {
            SaveManager.Instance.Unregister(this);
        }

        base.OnDestroy();
    }

    #endregion
    

    void Update()
    {
        m_PeriodicSaveTime += Time.deltaTime;

        if (m_PeriodicSaveTime >= m_PeriodicSaveTimer)
        {
            // The subtraction keeps overshoot, but Save() then zeroes the accumulator anyway.
            m_PeriodicSaveTime -= m_PeriodicSaveTimer;
            Save();
        }
    }

    void Save()
    {
        m_PeriodicSaveTime = 0.0f;
        SaveManager.Instance.Save(this);
    }

    #region ISavable Members

    public void OnSaveToCloud(string a_GuidSave)
    {
    }

    public string OnLoadToCloud()
    {
        return string.Empty;
    }

    public void OnSaveToFile(BinaryWriter a_BinWriter)
    {
        // Order and types must match OnLoadFromFile: each MobUnit goes out as Unit (read back as
        // Int32) then Value (read back as Double), followed by three Int32 counters.
        a_BinWriter.Write(m_JuiceCumulative.Unit);
        a_BinWriter.Write(m_JuiceCumulative.Value);
        a_BinWriter.Write(m_JuiceQuantity.Unit);
        a_BinWriter.Write(m_JuiceQuantity.Value);
        a_BinWriter.Write(m_PrestigePoint);
        a_BinWriter.Write(m_HardCurrencyEarned);
        a_BinWriter.Write(m_HardCurrencyBought);
    }

    public void OnLoadFromFile(BinaryReader a_BinReader, int a_Version)
    {
        // a_Version is not consulted, so every save version is read with this one layout.
        int l_Unit = a_BinReader.ReadInt32();
        double l_Value = a_BinReader.ReadDouble();
        m_JuiceCumulative = new MobUnit(l_Value, l_Unit);

        l_Unit = a_BinReader.ReadInt32();
        l_Value = a_BinReader.ReadDouble();
        m_JuiceQuantity = new MobUnit(l_Value, l_Unit);

        m_PrestigePoint = a_BinReader.ReadInt32();
        m_HardCurrencyEarned = a_BinReader.ReadInt32();
        m_HardCurrencyBought = a_BinReader.ReadInt32();
    }

    public void OnResetData()
    {
        m_JuiceCumulative = 0;
        m_JuiceQuantity = 0;
        m_PrestigePoint = 0;
        m_HardCurrencyEarned = 0;
        m_HardCurrencyBought = 0;
    }

    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }

    public void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
    {
        if (a_TargetVersion.IsVersion(1, 1, 0, 0))
        {
            m_JuiceCumulative = 0;
            m_JuiceQuantity = 0;
            m_PrestigePoint = 0;
        }
    }
    #endregion

    /// <summary>
    /// Negative amounts act as spending. Quantity is clamped at zero and the returned gain reflects
    /// that: with 10 held and -15 passed, quantity becomes 0 and AmountGained is -10. Only positive
    /// amounts reach the cumulative total and analytics. The event fires on every call, but nothing
    /// is saved here.
    /// </summary>
    public JuiceGain AddJuice(MobUnit aToAdd, JuiceSource aJuiceSource) 
    {
        JuiceGain l_JuiceGain = new JuiceGain();
        l_JuiceGain.m_AmountBefore = JuiceQuantity;
        l_JuiceGain.m_Source = aJuiceSource;
    
        m_JuiceQuantity += aToAdd;
        l_JuiceGain.m_AmountAfter = JuiceQuantity;
        if (aToAdd > 0)
        {
            m_JuiceCumulative += aToAdd;
            AnalyticsManager.Instance.AddTotalJuice(aToAdd);
           
        }

        if (m_JuiceQuantity < 0)
        {
            m_JuiceQuantity = 0;
            l_JuiceGain.m_AmountAfter = 0;
        }
        m_JuiceAdded.Invoke(l_JuiceGain);

        return l_JuiceGain;
    }

    /// <summary>
    /// Negative amounts return a gain with before equal to after, and fire no event and no save;
    /// zero passes and still fires and saves. IPOP and APP_UPDATE have no case in the switch, so
    /// they count only in the all-source total.
    /// </summary>
    public PrestigeGain AddPrestigePoint(int aToAdd, PrestigeSource aSource)
    {
        PrestigeGain l_PrestigeGain = new PrestigeGain();
        l_PrestigeGain.m_AmountBefore = PrestigePoint;
        l_PrestigeGain.m_AmountAfter = PrestigePoint;
        l_PrestigeGain.m_PrestigeSource = aSource;
    
        if (aToAdd < 0)
        {           
            return l_PrestigeGain;
        }
        
        m_PrestigePoint += aToAdd;
        l_PrestigeGain.m_AmountAfter = PrestigePoint;

        AnalyticsManager.Instance.TotalPCReceivedAllSource += aToAdd;

        switch (aSource)
        {
            case PrestigeSource.BOSS:
                AnalyticsManager.Instance.TotalPCReceivedBoss += aToAdd;
                break;
            case PrestigeSource.MEGABOSS:
                AnalyticsManager.Instance.TotalPCReceivedMegaBoss += aToAdd;
                break;
            case PrestigeSource.QUEST:
                AnalyticsManager.Instance.TotalPCReceivedQuest += aToAdd;
                break;
            case PrestigeSource.PRESTIGE:
                AnalyticsManager.Instance.TotalPCReceivedPrestige += aToAdd;
                break;
            case PrestigeSource.PERFECT_WAVE:
                AnalyticsManager.Instance.TotalPCReceivedPerfectWave += aToAdd;
                break;
        }




        m_PrestigeCurrencyChanged.Invoke();
        Save();

        return l_PrestigeGain;
    }

    /// <summary>
    /// Negative amounts are ignored; otherwise the points are subtracted as given, listeners
    /// notified and state saved.
    /// </summary>
    public void RemovePrestigePoint(int aToRemove)
    {
        if (aToRemove < 0)
        {
            return;
        }

        m_PrestigePoint -= aToRemove;

        m_PrestigeCurrencyChanged.Invoke();
        Save();
    }

    /// <summary>
    /// aBought picks which counter and analytics total receive the amount; before and after hold
    /// the combined HardCurrency. Negative amounts return an unchanged gain with no event or save.
    /// </summary>
    public HardCurrencyGain AddHardCurrency(int aToAdd, bool aBought)
    {
        HardCurrencyGain l_HardCurrencyGain = new HardCurrencyGain();
        l_HardCurrencyGain.m_AmountBefore = HardCurrency;
        l_HardCurrencyGain.m_AmountAfter = HardCurrency;

        if (aToAdd < 0)
        {
            return l_HardCurrencyGain;
        }
        
        if (aBought)
        {
            AnalyticsManager.Instance.TotalHardCurrencyBought += aToAdd;
            m_HardCurrencyBought += aToAdd;
        }
        else
        {
            AnalyticsManager.Instance.TotalHardCurrencyEarned += aToAdd;
            m_HardCurrencyEarned += aToAdd;
        }

        l_HardCurrencyGain.m_AmountAfter = HardCurrency;
        m_HardCurrencyChanged.Invoke();
        Save();

        return l_HardCurrencyGain;
    }

    /// <summary>
    /// Spends bought currency first, then earned: with 5 bought and 20 earned, removing 8 leaves 0
    /// bought and 17 earned, adding 5 to bought-spent and 3 to earned-spent.
    /// </summary>
    public void RemoveHardCurrency(int aToRemove)
    {
        if (aToRemove < 0)
        {
            return;
        }
        if (m_HardCurrencyBought >= aToRemove)
        {
            AnalyticsManager.Instance.TotalHardCurrencyBoughtSpent += aToRemove;
            m_HardCurrencyBought -= aToRemove;
        }
        else
        {
            aToRemove -= m_HardCurrencyBought;
            AnalyticsManager.Instance.TotalHardCurrencyBoughtSpent += m_HardCurrencyBought;
            m_HardCurrencyBought = 0;

            m_HardCurrencyEarned -= aToRemove;
            AnalyticsManager.Instance.TotalHardCurrencyEarnedSpent += aToRemove;
        }

        m_HardCurrencyChanged.Invoke();
        Save();
    }

    /// <summary>
    /// Clears juice only; prestige points and hard currency stay, and no event or save happens
    /// here.
    /// </summary>
    public void PrestigeReset()
    {
        m_JuiceQuantity = 0;
        m_JuiceCumulative = 0;
    }
}
