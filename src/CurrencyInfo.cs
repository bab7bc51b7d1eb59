/*
 * Snapshots of one currency change each, recording the amount before and after and, for juice and
 * prestige, its source; AmountGained is after minus before.
 */
using UnityEngine;

public struct JuiceGain
{
    public CurrencyManager.JuiceSource m_Source;
    public MobUnit m_AmountBefore;
    public MobUnit m_AmountAfter;

    public MobUnit AmountGained
    {
        get
        {
            // Negative for spends; AddJuice clamps the after value at zero, so spending 15 from 10
            // reports -10.
            return m_AmountAfter - m_AmountBefore;
        }
    }
};


public struct HardCurrencyGain
{
    public int m_AmountBefore;
    public int m_AmountAfter;

    public int AmountGained
    {
        get
        {
            return m_AmountAfter - m_AmountBefore;
        }
    }
};

public struct PrestigeGain
{
    public CurrencyManager.PrestigeSource m_PrestigeSource;
    public int m_AmountBefore;
    public int m_AmountAfter;

    public int AmountGained
    {
        get
        {
            return m_AmountAfter - m_AmountBefore;
        }
    }
};
