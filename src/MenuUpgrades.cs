/*
 * Plain data holders: three pair objective feedback data with a hard, prestige or juice currency
 * gain, and one stores a monster unlock's face level and attacker flag.
 */
using UnityEngine;
using BelmeZa;
using System;

public class HardCurrencyObjectiveFeedback
{
    public ObjectiveFeedbackData m_ObjectiveFeedbackData;
    public HardCurrencyGain m_Gain;
}
public class PrestigeCurrencyObjectiveFeedback
{
    public ObjectiveFeedbackData m_ObjectiveFeedbackData;
    public PrestigeGain m_Gain;
}
public class JuiceCurrencyObjectiveFeedback
{
    public ObjectiveFeedbackData m_ObjectiveFeedbackData;
    public JuiceGain m_Gain;
}

[System.Serializable]
public class MonsterUnlockLevelOrder
{
    public int m_UnlockFaceLevel;
    public bool m_Attacker;
}
