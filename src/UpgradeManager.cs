using System;
using System.Collections.Generic;
using BelmeZa;
using UnityEngine;

/// <summary>
/// What can be upgraded: its names, icon, unlock rule and its curve of prices by level.
/// </summary>
[Serializable]
public class UpgradableConfig
{
    public ECurveId m_CurveId;
    public string m_LocSection;
    public string m_NameId;
    public string m_UIIconName;
    public MobUnit m_UnlockPrice;
    public MonsterUnlockLevelOrder m_UnlockOrder;
    public int m_StartLevel;
    public CurveConfig m_Curve;

    public int UnlockLevel
    {
        get { return m_UnlockOrder.m_UnlockFaceLevel; }
    }
}

public class UpgradeSettings : ScriptableObject
{
    public List<UpgradableConfig> m_Configs;
}

/// <summary>
/// The level of each upgradable (0 while locked), with the rules to unlock and upgrade it from the
/// juice held, the face level reached and the curve prices.
/// </summary>
public class UpgradeManager : MonoSingleton<UpgradeManager>
{
    public const string SETTINGS_PATH = "UpgradeSettings";

    public Dictionary<ECurveId, int> m_Levels = new Dictionary<ECurveId, int>();
    readonly Dictionary<ECurveId, UpgradableConfig> m_Configs = new Dictionary<ECurveId, UpgradableConfig>();

    protected override void Init()
    {
        foreach (UpgradableConfig config in Resources.Load<UpgradeSettings>(SETTINGS_PATH).m_Configs)
        {
            config.m_Curve.Sort();
            m_Configs[config.m_CurveId] = config;
            m_Levels[config.m_CurveId] = config.m_StartLevel;
        }
    }

    public UpgradableConfig GetUpgradeConfig(ECurveId aCurveId)
    {
        return m_Configs[aCurveId];
    }

    public List<UpgradableConfig> GetMonsterConfigs()
    {
        List<UpgradableConfig> monsters = new List<UpgradableConfig>();
        foreach (UpgradableConfig config in m_Configs.Values)
        {
            if (ECurveIdUtil.CurveIsMonster(config.m_CurveId))
            {
                monsters.Add(config);
            }
        }
        return monsters;
    }

    public int GetLevel(ECurveId aCurveId)
    {
        int level;
        return m_Levels.TryGetValue(aCurveId, out level) ? level : 0;
    }

    public bool IsUnlocked(ECurveId aCurveId)
    {
        return GetLevel(aCurveId) > 0;
    }

    public bool CanUnlockUpgrade(ECurveId aCurveId)
    {
        UpgradableConfig config = GetUpgradeConfig(aCurveId);
        return !IsUnlocked(aCurveId) && LevelManager.Instance.FaceLevel >= config.UnlockLevel
            && CurrencyManager.Instance.JuiceQuantity >= config.m_UnlockPrice;
    }

    /// <summary>
    /// The juice price of the next level: the price of the curve's level at or below it.
    /// </summary>
    public MobUnit GetObjectUpgradePrice(ECurveId aCurveId)
    {
        CurveConfig.GetCurveConfigLevelResult levels = GetUpgradeConfig(aCurveId).m_Curve.GetCurveConfigLevel(GetLevel(aCurveId) + 1);
        CurveConfigLevel level = levels.m_From ?? levels.m_To;
        return ((MobUnitPropertyData)level.GetCurvePropertyData(ECurveProperty.PRICE_JUICE)).GetValue();
    }

    public bool CanUpgradeObject(ECurveId aCurveId)
    {
        int level = GetLevel(aCurveId);
        return level > 0 && level < GetUpgradeConfig(aCurveId).m_Curve.GetMaxCurveConfigLevel()
            && CurrencyManager.Instance.JuiceQuantity >= GetObjectUpgradePrice(aCurveId);
    }
}
