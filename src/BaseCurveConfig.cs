/*
 * Empty ScriptableObject base type, plus a data class holding one level number.
 */
using UnityEngine;

public class BaseCurveConfig : ScriptableObject
{
}

public class BaseCurveData
{
    public int m_Level;
}
