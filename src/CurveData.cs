/*
 * Builds lookup tables over per-level curve settings and classifies curve ids. A CurveConfig asset
 * holds a list of CurveConfigLevel entries, and each entry holds four typed lists of property
 * data. Sort must run before any lookup: it indexes the levels by m_Level and has each level index
 * its property data by m_Type, and without it the lookup dictionaries stay null.
 * GetCurveConfigLevel then returns the pair of levels that brackets a requested level.
 * ECurveIdUtil resolves server enum field ids to ECurveId through TemplateManager and sorts ids
 * into groups by fixed membership lists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CurveConfig : ScriptableObject
{
    /// <summary>
    /// Pair of levels that brackets a requested level: both fields hold the same entry on an exact
    /// match or when the request is above the highest level, From is null when the request is below
    /// the lowest level, and both are null only when no levels are indexed.
    /// </summary>
    public struct GetCurveConfigLevelResult
    {
        public bool IsNull()
        {
            return ( m_From == null && m_To == null );
        }

        public CurveConfigLevel m_From;
        public CurveConfigLevel m_To;
    }


    public ECurveId m_CurveId;
    public List<CurveConfigLevel> m_CurveConfigLevels;
    public List<ECurveProperty> m_MobUnitCurveProperties;
    public List<ECurveProperty> m_IntCurveProperties;
    public List<ECurveProperty> m_FloatCurveProperties;
    public List<ECurveProperty> m_FormulaCurveProperties;
    /// <summary>
    /// Filled only by Sort; a duplicate m_Level keeps the entry that comes later in
    /// m_CurveConfigLevels.
    /// </summary>
    Dictionary<int, CurveConfigLevel> m_CurveConfigLevelsSortedByLevel;


    public void Sort()
    {
        m_CurveConfigLevelsSortedByLevel = new Dictionary<int, CurveConfigLevel>();
        for ( int i = 0; i < m_CurveConfigLevels.Count; ++i )
        {
            CurveConfigLevel tCurveConfigLevel = m_CurveConfigLevels[i];
            m_CurveConfigLevelsSortedByLevel[tCurveConfigLevel.m_Level] = tCurveConfigLevel;
            // Each level builds its own property index here, so one Sort call on the asset
            // prepares both lookup layers.
            tCurveConfigLevel.Sort( this );
        }
    }

    public GetCurveConfigLevelResult GetCurveConfigLevel( int aLevel )
    {
        GetCurveConfigLevelResult tResult = new GetCurveConfigLevelResult();

        CurveConfigLevel tConfigLevel = null;
        // With levels 1, 5 and 10, a request for 5 matches here and returns level 5 as both From
        // and To.
        if ( m_CurveConfigLevelsSortedByLevel.TryGetValue( aLevel, out tConfigLevel ) )
        {
            tResult.m_From = tConfigLevel;
            tResult.m_To = tConfigLevel;
            return tResult;
        }

        CurveConfigLevel tPrevious = null;
        // The scan treats the dictionary's enumeration order as ascending level order, which holds
        // when m_CurveConfigLevels lists levels in ascending order. With levels 1, 5 and 10, a
        // request for 7 passes 1 and 5 and stops at 10, giving From 5 and To 10. A request for 0
        // stops at once, giving From null and To 1.
        foreach ( KeyValuePair<int, CurveConfigLevel> tPair in m_CurveConfigLevelsSortedByLevel )
        {
            CurveConfigLevel tCurent = tPair.Value;

            if ( tCurent.m_Level > aLevel )
            {
                tResult.m_From = tPrevious;
                tResult.m_To = tCurent;
                return tResult;
            }
            tPrevious = tCurent;
        }

        // Reached when no level is above the request: with levels 1, 5 and 10, a request for 12
        // gives 10 as both From and To, and with no levels both stay null.
        tResult.m_From = tPrevious;
        tResult.m_To = tPrevious;

        return tResult;
    }

    public int GetMaxCurveConfigLevel()
    {
        // An empty config reports 1 rather than 0.
        if ( m_CurveConfigLevelsSortedByLevel.Count == 0 )
        {
            return 1;
        }
        // The last enumerated key is the highest level only under the same ascending insertion
        // order; ElementAt walks the keys linearly.
        return m_CurveConfigLevelsSortedByLevel.Keys.ElementAt( m_CurveConfigLevelsSortedByLevel.Count - 1 );
    }
}

[System.Serializable]
public class CurveConfigLevel
{
    public int m_Level;
    public List<MobUnitPropertyData> m_MobUnitPropertyDatas;
    public List<IntPropertyData> m_IntPropertyDatas;
    public List<FloatPropertyData> m_FloatPropertyDatas;
    public List<FormulaPropertyData> m_FormulaPropertyDatas;
    /// <summary>
    /// Filled only by Sort and shared by all four property kinds, so one property type maps to one
    /// entry whatever its kind.
    /// </summary>
    Dictionary<ECurveProperty, CurvePropertyData> m_CurvePropertyDatasSortedByCurveProperty;


    public void Sort( CurveConfig aParent )
    {
        // The lists are merged in a fixed order: mob unit, int, float, then formula. If one
        // property type appears more than once, the entry written last wins, so a formula entry
        // replaces a float entry of the same type.
        m_CurvePropertyDatasSortedByCurveProperty = new Dictionary<ECurveProperty, CurvePropertyData>();
        for ( int i = 0; i < m_MobUnitPropertyDatas.Count; ++i )
        {
            MobUnitPropertyData tData = m_MobUnitPropertyDatas[i];
            m_CurvePropertyDatasSortedByCurveProperty[tData.m_Type] = tData;
        }
        for ( int i = 0; i < m_IntPropertyDatas.Count; ++i )
        {
            IntPropertyData tData = m_IntPropertyDatas[i];
            m_CurvePropertyDatasSortedByCurveProperty[tData.m_Type] = tData;
        }
        for ( int i = 0; i < m_FloatPropertyDatas.Count; ++i )
        {
            FloatPropertyData tData = m_FloatPropertyDatas[i];
            m_CurvePropertyDatasSortedByCurveProperty[tData.m_Type] = tData;
        }
        for ( int i = 0; i < m_FormulaPropertyDatas.Count; ++i )
        {
            FormulaPropertyData tData = m_FormulaPropertyDatas[i];
            m_CurvePropertyDatasSortedByCurveProperty[tData.m_Type] = tData;
        }
    }

    public CurvePropertyData GetCurvePropertyData(ECurveProperty aCurveProperty)
    {
        // Returns null when this level defines no data for the property, so callers must check for
        // null before using the result.
        if (m_CurvePropertyDatasSortedByCurveProperty.ContainsKey(aCurveProperty))
        {
            return m_CurvePropertyDatasSortedByCurveProperty[aCurveProperty];
        }
        return null;
    }
}

///
/// Data Classes
/// ////
[System.Serializable]
public abstract class CurvePropertyData
{
    /// <summary>
    /// The key under which CurveConfigLevel.Sort indexes this entry.
    /// </summary>
    public ECurveProperty m_Type;
}

[System.Serializable]
public class MobUnitPropertyData : CurvePropertyData
{
    public MobUnit m_Value;

    public MobUnit GetValue()
    {
        return m_Value;
    }
}

[System.Serializable]
public class IntPropertyData : CurvePropertyData
{
    public int m_Value;

    public int GetValue()
    {
        return m_Value;
    }
}

[System.Serializable]
public class FloatPropertyData : CurvePropertyData
{
    public float m_Value;
    public float GetValue()
    {
        return m_Value;
    }
}

[System.Serializable]
public class FormulaPropertyData : CurvePropertyData
{
    public List<PolynomialParameterData> m_Polynomials;
    public List<ExponentialParam> m_Exponentials;
    public List<PolynomialParameterData> m_Value;

    /// <summary>
    /// Returns the m_Value list itself, so changes a caller makes to that list change this entry's
    /// data.
    /// </summary>
    public List<PolynomialParameterData> GetValue()
    {
        return m_Value;
    }
}

[System.Serializable]
public class PolynomialParameterData
{
    public float m_Base;
    public float m_Exponent;
    public float m_Value;
    public float GetValue()
    {
        return m_Value;
    }
}

[System.Serializable]
public class ExponentialParam
{
    public float m_Base;
    public float m_Multiplier;
    public float m_Value;
    public float GetValue()
    {
        return m_Value;
    }
}

///
/// Utility functions
/// ////
/// 
public static class ECurveIdUtil
{
    /// <summary>
    /// The template's enumFields value is cast straight to ECurveId without any range check.
    /// NOT_FOUND is returned only when no template exists for the id.
    /// </summary>
    public static ECurveId GetClientCurveIdByServerEnumFieldId( string a_EnumFieldId )
    {
        com.garrarel.mobs.module.clientenum.template.ClientEnumFieldTemplate tTemplate = com.garrarel.snowstorm.template.TemplateManager.Instance.GetTemplate<com.garrarel.mobs.module.clientenum.template.ClientEnumFieldTemplate>( a_EnumFieldId );
        if ( tTemplate != null )
        {
            return (ECurveId)tTemplate.enumFields;
        }
        else
        {
            return ECurveId.NOT_FOUND;
        }
    }

    public static EPowerUp GetEPowerUpByServerEnumFieldId( string a_EnumFieldId )
    {
        // Only the three power-up curve ids map to a power-up; any other id, including NOT_FOUND,
        // gives INVALID.
        ECurveId tCurveId = GetClientCurveIdByServerEnumFieldId( a_EnumFieldId );
        switch ( tCurveId )
        {
            case ECurveId.ARMAGEDDON_POWERUP:
                return EPowerUp.ARMAGEDDON;
            case ECurveId.FINGER_POWERUP:
                return EPowerUp.FINGER;
            case ECurveId.MONSTER_POWERUP:
                return EPowerUp.MONSTER;
        }
        return EPowerUp.INVALID;
    }

	/// <summary>
	/// Membership is a fixed list of ids, and the same applies to the other Curve checks below; an
	/// id in none of these lists makes every check return false.
	/// </summary>
	public static bool CurveIsMonster( ECurveId aCurve )
    {
        return ( aCurve == ECurveId.ALL_MONSTERS
              || aCurve == ECurveId.FLAME_THROWER
              || aCurve == ECurveId.SAW_MONSTER
              || aCurve == ECurveId.FREEZE_MONSTER
              || aCurve == ECurveId.ROTATING_RIFFLE_MONSTER
              || aCurve == ECurveId.PROXIMITY_MINE_MONSTER
              || aCurve == ECurveId.CHAIN_MONSTER
              || aCurve == ECurveId.VORTEX_MONSTER
              || aCurve == ECurveId.ELECTRIC_BOMB_MONSTER
              || aCurve == ECurveId.FAN_MONSTER
              || aCurve == ECurveId.VACUUM_MONSTER
              || aCurve == ECurveId.TELEPORT_MONSTER
              );
    }

    public static bool CurveIsPowerUp( ECurveId aCurve )
    {
        return ( aCurve == ECurveId.ARMAGEDDON_POWERUP
              || aCurve == ECurveId.FINGER_POWERUP
              || aCurve == ECurveId.MONSTER_POWERUP
              );
    }

    public static bool CurveIsPerk( ECurveId aCurve )
    {
        return ( aCurve == ECurveId.COOLDOWN_REDUCTION_PERK
              || aCurve == ECurveId.RESET_COOLDOWN_PERK
              || aCurve == ECurveId.DOOM
              || aCurve == ECurveId.MAKE_IT_JUICE
              || aCurve == ECurveId.PERK_ARMAGEDDON_CD_RESET
              || aCurve == ECurveId.PERK_FINGER_BUFF_CD_RESET
              || aCurve == ECurveId.PERK_MONSTER_BUFF_CD_RESET
              );
    }

    public static bool CurveIsArtefact( ECurveId aCurve )
    {
        return ( aCurve == ECurveId.BUFF_MONSTER_DMG_MULTIPLIER
              || aCurve == ECurveId.BUFF_FINGER_DMG_MULTIPLIER
              || aCurve == ECurveId.BUFF_JUICE_MULTIPLIER
              || aCurve == ECurveId.BUFF_BOSS_HP_MULTIPLIER
              || aCurve == ECurveId.BUFF_BOSS_DURATION_ADDITIVE
              || aCurve == ECurveId.BUFF_VINDICATIVE_CD_MULT
              || aCurve == ECurveId.BUFF_MONSTER_CD_MULT
              || aCurve == ECurveId.BUFF_ARMAGEDDON_CD_MULT
              || aCurve == ECurveId.BUFF_FRENZY_FILL_MULT
              || aCurve == ECurveId.BUFF_FRENZY_DURATION_ADD
              || aCurve == ECurveId.BUFF_FRENZY_JUICE_MULTIPLIER
              || aCurve == ECurveId.BUFF_ARMAGEDDON_DURATION
              || aCurve == ECurveId.BUFF_VINDICATIVE_DURATION
              || aCurve == ECurveId.BUFF_MONSTER_DURATION
              || aCurve == ECurveId.BUFF_UNLOCK_PRICE
              || aCurve == ECurveId.BUFF_REROLL_PRICE
              || aCurve == ECurveId.BUFF_COST_REDUCE
              );
    }

	public static bool CurvePropertyIsCurrency( ECurveProperty aProp )
    {
        // Only these four price properties count as currency.
        return ( aProp == ECurveProperty.PRICE_JUICE
              || aProp == ECurveProperty.PRICE_PRESTIGE
              || aProp == ECurveProperty.PRICE_HARD_CURRENCY
              || aProp == ECurveProperty.PRICE_STAR
              );
    }
}
