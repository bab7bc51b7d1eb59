/*
 * Holds a number as a value scaled by a power of 1000, and supports adding, subtracting, comparing
 * and printing it. Every construction runs Normalize, and the operators build their results
 * through the constructor, so CompareTo can compare units before it compares values.
 */
using System;

/// <summary>
/// The game's large numbers: Value times 1000 to the power Unit, kept with 1 &lt;= |Value| &lt; 1000
/// when Unit is above 0.
/// </summary>
[Serializable]
public struct MobUnit : IComparable<MobUnit>
{
    const double UNIT_BASE = 1000.0;

    public double m_Value;
    public int m_Unit;

    public MobUnit(double a_Value, int a_Unit)
    {
        m_Value = a_Value;
        m_Unit = a_Unit;
        Normalize();
    }

    public double Value { get { return m_Value; } }
    public int Unit { get { return m_Unit; } }

    /// <summary>
    /// Divides down while the value has four or more integer digits, and multiplies up while it is
    /// below 1 and the unit is positive, so unit 0 keeps fractions. For example, (1500, 0) becomes
    /// (1.5, 1), (0.5, 2) becomes (500, 1), (0.5, 0) stays as it is, and zero always ends with unit
    /// 0.
    /// </summary>
    void Normalize()
    {
        if (m_Value == 0)
        {
            m_Unit = 0;
            return;
        }
        while (Math.Abs(m_Value) >= UNIT_BASE)
        {
            m_Value /= UNIT_BASE;
            m_Unit++;
        }
        while (Math.Abs(m_Value) < 1 && m_Unit > 0)
        {
            m_Value *= UNIT_BASE;
            m_Unit--;
        }
    }

    /// <summary>
    /// The value in the given unit (small against it when the unit is much larger).
    /// </summary>
    double ValueIn(int a_Unit)
    {
        return m_Value * Math.Pow(UNIT_BASE, m_Unit - a_Unit);
    }

    public static implicit operator MobUnit(int a_Value)
    {
        return new MobUnit(a_Value, 0);
    }

    /// <summary>
    /// Both sides are read in the larger unit before they are added: 1.5 at unit 2 plus 250 at unit
    /// 1 gives 1.5 + 0.25 = 1.75 at unit 2.
    /// </summary>
    public static MobUnit operator +(MobUnit a_Left, MobUnit a_Right)
    {
        int l_Unit = Math.Max(a_Left.m_Unit, a_Right.m_Unit);
        return new MobUnit(a_Left.ValueIn(l_Unit) + a_Right.ValueIn(l_Unit), l_Unit);
    }

    public static MobUnit operator -(MobUnit a_Value)
    {
        return new MobUnit(-a_Value.m_Value, a_Value.m_Unit);
    }

    public static MobUnit operator -(MobUnit a_Left, MobUnit a_Right)
    {
        return a_Left + -a_Right;
    }

    /// <summary>
    /// Different signs, or two zeros, are decided by sign alone. With the same nonzero sign, a
    /// higher unit means a larger magnitude, so the unit comparison is flipped for negatives: -2 at
    /// unit 3 is below -500 at unit 2.
    /// </summary>
    public int CompareTo(MobUnit a_Other)
    {
        int l_Sign = Math.Sign(m_Value);
        int l_OtherSign = Math.Sign(a_Other.m_Value);
        if (l_Sign != l_OtherSign || l_Sign == 0)
        {
            return l_Sign.CompareTo(l_OtherSign);
        }
        if (m_Unit != a_Other.m_Unit)
        {
            return m_Unit.CompareTo(a_Other.m_Unit) * l_Sign;
        }
        return m_Value.CompareTo(a_Other.m_Value);
    }

    public static bool operator <(MobUnit a_Left, MobUnit a_Right) { return a_Left.CompareTo(a_Right) < 0; }
    public static bool operator >(MobUnit a_Left, MobUnit a_Right) { return a_Left.CompareTo(a_Right) > 0; }
    public static bool operator <=(MobUnit a_Left, MobUnit a_Right) { return a_Left.CompareTo(a_Right) <= 0; }
    public static bool operator >=(MobUnit a_Left, MobUnit a_Right) { return a_Left.CompareTo(a_Right) >= 0; }
    public static bool operator ==(MobUnit a_Left, MobUnit a_Right) { return a_Left.CompareTo(a_Right) == 0; }
    public static bool operator !=(MobUnit a_Left, MobUnit a_Right) { return a_Left.CompareTo(a_Right) != 0; }

    public override bool Equals(object a_Other)
    {
        return a_Other is MobUnit && this == (MobUnit)a_Other;
    }

    public override int GetHashCode()
    {
        return m_Value.GetHashCode() ^ m_Unit;
    }

    public override string ToString()
    {
        // Each unit is three decimal digits, so 1.5 at unit 2 prints as 1.5e6, and unit 0 prints
        // the plain value with up to two decimals.
        return m_Unit == 0 ? m_Value.ToString("0.##") : m_Value.ToString("0.##") + "e" + (3 * m_Unit);
    }
}
