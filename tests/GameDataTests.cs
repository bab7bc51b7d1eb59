/*
 * Tests game data that persists or is looked up: currency amounts, events, analytics totals and
 * the delayed save file; version upgrades that clear or migrate saved values; curve level
 * brackets; curve ids loaded through a census of server templates; and language icons.
 * EngineHost.Reset acts as a restart, so instances read afterwards are rebuilt from the save
 * files. Application.version, set before that first read, decides what an upgrade clears.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.garrarel.mobs.module.clientenum.template;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.template.loaders;
using com.garrarel.snowstorm.versioning;
using UnityEngine;
using Xunit;

public class GameDataTests : EngineTest
{
    /// <summary>
    /// Save files are named after the saving manager, for example CurrencyManager.sav.
    /// </summary>
    static string SaveFile(string aId) { return Path.Combine(Application.persistentDataPath, aId + ".sav"); }

    [Fact]
    public void CurrencyManagerKeepsCurrenciesAndSavesThem()
    {
        CurrencyManager currency = CurrencyManager.Instance;
        Assert.Equal(0, currency.HardCurrency);
        List<MobUnit> juiceEvents = new List<MobUnit>();
        int hardEvents = 0, prestigeEvents = 0;
        currency.m_JuiceAdded.Register(g => juiceEvents.Add(g.AmountGained));
        currency.m_HardCurrencyChanged.Register(() => hardEvents++);
        currency.m_PrestigeCurrencyChanged.Register(() => prestigeEvents++);

        // MobUnit(1.5, 1) is expected to equal 1500, the first event amount.
        currency.AddJuice(new MobUnit(1.5, 1), CurrencyManager.JuiceSource.MOB);
        // Spending 2000 while holding only 1500 stops at zero. The event reports the actual
        // change, -1500, and the cumulative total counts only gains.
        JuiceGain spent = currency.AddJuice(-2000, CurrencyManager.JuiceSource.UPGRADE);
        Assert.Equal(new MobUnit[] { 1500, -1500 }, juiceEvents);
        Assert.Equal(0, spent.m_AmountAfter);
        Assert.Equal(1500, currency.JuiceCumulative);
        Assert.Equal(1500, AnalyticsManager.Instance.TotalJuice);
        Assert.False(File.Exists(SaveFile("CurrencyManager")));

        currency.AddJuice(300, CurrencyManager.JuiceSource.IDLE);
        // Nothing is saved at the moment of the change. With one-second frames, the file appears
        // on the fifteenth frame.
        EngineHost.RunFrames(14, 1f);
        Assert.False(File.Exists(SaveFile("CurrencyManager")));
        EngineHost.RunFrame(1f);
        Assert.True(File.Exists(SaveFile("CurrencyManager")));

        // A negative prestige amount gains nothing and raises no event, so the three events come
        // from the two gains and the removal. Unlike juice, removing 10 from 7 leaves -3.
        Assert.Equal(0, currency.AddPrestigePoint(-5, CurrencyManager.PrestigeSource.BOSS).AmountGained);
        currency.AddPrestigePoint(5, CurrencyManager.PrestigeSource.BOSS);
        currency.AddPrestigePoint(2, CurrencyManager.PrestigeSource.IPOP);
        Assert.Equal((7, 5), (AnalyticsManager.Instance.TotalPCReceivedAllSource, AnalyticsManager.Instance.TotalPCReceivedBoss));
        currency.RemovePrestigePoint(10);
        Assert.Equal(-3, currency.PrestigePoint);
        Assert.Equal(3, prestigeEvents);

        // Spending 8 takes the 5 bought units first and then 3 of the 10 earned ones, which leaves
        // 7 with none bought.
        currency.AddHardCurrency(5, true);
        currency.AddHardCurrency(10, false);
        currency.RemoveHardCurrency(8);
        Assert.Equal((7, 0), (currency.HardCurrency, currency.HardCurrencyBought));
        Assert.Equal((5, 3), (AnalyticsManager.Instance.TotalHardCurrencyBoughtSpent, AnalyticsManager.Instance.TotalHardCurrencyEarnedSpent));
        Assert.Equal(3, hardEvents);

        currency.AddHardCurrency(4, true);
        // After the restart: juice is 1500 - 1500 + 300 = 300, cumulative is 1500 + 300 = 1800,
        // and hard currency is 7 + 4 = 11, of which 4 were bought.
        EngineHost.Reset();
        currency = CurrencyManager.Instance;
        Assert.Equal(((MobUnit)300, (MobUnit)1800, -3, 11, 4), (currency.JuiceQuantity, currency.JuiceCumulative, currency.PrestigePoint, currency.HardCurrency, currency.HardCurrencyBought));

        // A prestige reset clears juice and its cumulative total but keeps the prestige points.
        currency.PrestigeReset();
        Assert.Equal(((MobUnit)0, (MobUnit)0, -3), (currency.JuiceQuantity, currency.JuiceCumulative, currency.PrestigePoint));
    }

    [Fact]
    public void TheUpgradeTo1100ClearsJuiceAndPrestige()
    {
        CurrencyManager.Instance.AddJuice(300, CurrencyManager.JuiceSource.IDLE);
        CurrencyManager.Instance.AddPrestigePoint(5, CurrencyManager.PrestigeSource.BOSS);
        CurrencyManager.Instance.AddHardCurrency(2, false);
        EngineHost.Reset();
        // Set after the restart but before the first Instance read, so the load sees 1.1.0.0. It
        // drops juice and prestige, while hard currency stays.
        Application.version = "1.1.0.0";

        CurrencyManager currency = CurrencyManager.Instance;
        Assert.Equal((0, 0, 2), ((int)currency.JuiceQuantity.Value, currency.PrestigePoint, currency.HardCurrency));
    }

    /// <summary>
    /// Writes the binary layout that the endless data center is expected to read: an int 0, the
    /// version string with BinaryWriter's length prefix, then the level.
    /// </summary>
    static void WriteLegacySave(int aLevel, string aVersion)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        using (BinaryWriter writer = new BinaryWriter(File.Create(SaveFile("EndlessDataManager"))))
        {
            writer.Write(0);
            writer.Write(aVersion);
            writer.Write(aLevel);
        }
    }

    [Fact]
    public void EndlessDataCenterKeepsItsLegacyLevel()
    {
        WriteLegacySave(7, "1.0.0.0");
        EndlessDataCenter data = EndlessDataCenter.Instance;
        Assert.Equal(7, data.LegacyFaceLevel);
        SaveManager.Instance.Reset(data);
        Assert.Equal(7, data.LegacyFaceLevel);
        LevelManager.Instance.FaceLevel = 12;
        Assert.Equal(12, data.CurrentFaceLevel);
        Assert.Equal("Level", data.CurrentFaceLevelID);
        EngineHost.Reset();

        Application.version = "1.2.0.0";
        Assert.Equal(1, EndlessDataCenter.Instance.LegacyFaceLevel);
        EngineHost.Reset();
        Assert.Equal(1, EndlessDataCenter.Instance.LegacyFaceLevel);
    }

    /// <summary>
    /// Sorts mixed property data into the level's four typed lists by runtime type.
    /// </summary>
    static CurveConfigLevel Level(int aLevel, params CurvePropertyData[] aProperties)
    {
        return new CurveConfigLevel
        {
            m_Level = aLevel,
            m_MobUnitPropertyDatas = aProperties.OfType<MobUnitPropertyData>().ToList(),
            m_IntPropertyDatas = aProperties.OfType<IntPropertyData>().ToList(),
            m_FloatPropertyDatas = aProperties.OfType<FloatPropertyData>().ToList(),
            m_FormulaPropertyDatas = aProperties.OfType<FormulaPropertyData>().ToList(),
        };
    }

    [Fact]
    public void CurveConfigBracketsLevelsAfterSort()
    {
        CurveConfig curve = ScriptableObject.CreateInstance<CurveConfig>();
        curve.Sort();
        // An empty config finds no level, yet it still reports a maximum of 1.
        Assert.True(curve.GetCurveConfigLevel(3).IsNull());
        Assert.Equal(1, curve.GetMaxCurveConfigLevel());

        curve.m_CurveConfigLevels.Add(Level(1, new IntPropertyData { m_Type = ECurveProperty.PRICE_JUICE, m_Value = 1 },
            new FloatPropertyData { m_Type = ECurveProperty.PRICE_JUICE, m_Value = 2f }));
        curve.m_CurveConfigLevels.Add(Level(5));
        curve.m_CurveConfigLevels.Add(Level(10));
        curve.Sort();

        // An exact hit gives the same entry twice, and a level between two entries gives both
        // neighbours. Below the first entry there is no From, and above the last entry both ends
        // are the last one.
        CurveConfig.GetCurveConfigLevelResult exact = curve.GetCurveConfigLevel(5);
        Assert.Equal((5, 5), (exact.m_From.m_Level, exact.m_To.m_Level));
        CurveConfig.GetCurveConfigLevelResult between = curve.GetCurveConfigLevel(7);
        Assert.Equal((5, 10), (between.m_From.m_Level, between.m_To.m_Level));
        CurveConfig.GetCurveConfigLevelResult below = curve.GetCurveConfigLevel(0);
        Assert.Null(below.m_From);
        Assert.Equal(1, below.m_To.m_Level);
        CurveConfig.GetCurveConfigLevelResult above = curve.GetCurveConfigLevel(20);
        Assert.Equal((10, 10), (above.m_From.m_Level, above.m_To.m_Level));
        Assert.Equal(10, curve.GetMaxCurveConfigLevel());

        CurveConfigLevel first = curve.GetCurveConfigLevel(1).m_From;
        // Level 1 holds PRICE_JUICE as both an int entry and a float entry, and the float one, 2,
        // is the one expected.
        Assert.Equal(2f, ((FloatPropertyData)first.GetCurvePropertyData(ECurveProperty.PRICE_JUICE)).GetValue());
        Assert.Null(first.GetCurvePropertyData(ECurveProperty.PRICE_STAR));
    }

    [Fact]
    public void CurveIdsComeFromTheServerEnumTemplates()
    {
        // The template cache is shared, so it is emptied both before and after, to keep e1 away
        // from other tests.
        TemplateManager.Instance.TemplateCache.Clear();
        TableLoader loader = new TableLoader();
        // The census lists one template, e1, of the client enum field type. Its file maps it to
        // FINGER_POWERUP, which the lookups below resolve.
        loader.m_Json["census.json"] = "{\"elements\":[{\"id\":\"e1\",\"path\":\"e1.json\",\"version\":1,\"type\":\"TEMPLATE\",\"canonicalName\":\"" +
            typeof(ClientEnumFieldTemplate).FullName + "\"}]}";
        loader.m_Json["e1.json"] = "{\"id\":\"e1\",\"enumFields\":\"FINGER_POWERUP\"}";
        CensusLoadingUtils.Load("census.json", 1, loader, ok => Assert.True(ok));
        new TemplateLoader(1, false).Load(loader, s => { }, (i, t) => { });

        Assert.Equal(ECurveId.FINGER_POWERUP, ECurveIdUtil.GetClientCurveIdByServerEnumFieldId("e1"));
        Assert.Equal(EPowerUp.FINGER, ECurveIdUtil.GetEPowerUpByServerEnumFieldId("e1"));
        Assert.Equal(ECurveId.NOT_FOUND, ECurveIdUtil.GetClientCurveIdByServerEnumFieldId("e2"));
        Assert.Equal(EPowerUp.INVALID, ECurveIdUtil.GetEPowerUpByServerEnumFieldId("e2"));

        Assert.True(ECurveIdUtil.CurveIsMonster(ECurveId.SAW_MONSTER) && !ECurveIdUtil.CurveIsMonster(ECurveId.DOOM));
        Assert.True(ECurveIdUtil.CurveIsPowerUp(ECurveId.MONSTER_POWERUP) && !ECurveIdUtil.CurveIsPowerUp(ECurveId.FINGER));
        Assert.True(ECurveIdUtil.CurveIsPerk(ECurveId.DOOM) && !ECurveIdUtil.CurveIsPerk(ECurveId.BUFF_COST_REDUCE));
        Assert.True(ECurveIdUtil.CurveIsArtefact(ECurveId.BUFF_COST_REDUCE) && !ECurveIdUtil.CurveIsArtefact(ECurveId.DOOM));
        Assert.True(ECurveIdUtil.CurvePropertyIsCurrency(ECurveProperty.PRICE_STAR));
        TemplateManager.Instance.TemplateCache.Clear();
    }

    [Fact]
    public void EveryLanguageCodeHasItsIcon()
    {
        // Reads the LANG_ fields of LocData by reflection. Each code must have an icon name in
        // CodesAndIcon.
        string[] codes = typeof(LocData).GetFields().Where(f => f.Name.StartsWith("LANG_")).Select(f => (string)f.GetValue(null)).ToArray();
        Assert.Equal(12, codes.Length);
        Assert.All(codes, c => Assert.StartsWith("ico_language_", LocData.CodesAndIcon[c]));
    }
}
