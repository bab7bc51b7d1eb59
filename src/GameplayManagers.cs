using System.Collections.Generic;
using BelmeZa;

/// <summary>
/// The wave and boss state of the face being played.
/// </summary>
public class SpawnManager : MonoSingleton<SpawnManager>
{
    public bool IsInBossWave;
    public bool BossBeaten;
    public bool IsGrinding;
    public bool IsInMegaBossWave;
    public bool MegaBossBeaten;
    public bool CanShowOptions = true;
}

/// <summary>
/// The power-ups: unlocked through their upgrade, then active or cooling down as the game drives them.
/// </summary>
public class PowerUpsManager : MonoSingleton<PowerUpsManager>
{
    static readonly ECurveId[] POWER_UP_CURVES = { ECurveId.ARMAGEDDON_POWERUP, ECurveId.FINGER_POWERUP, ECurveId.MONSTER_POWERUP };

    public List<EPowerUp> m_ActivePowerUps = new List<EPowerUp>();
    public List<EPowerUp> m_CoolingDownPowerUps = new List<EPowerUp>();

    static ECurveId ToCurve(EPowerUp aPowerUp)
    {
        return aPowerUp == EPowerUp.INVALID ? ECurveId.INVALID_ALL : POWER_UP_CURVES[(int)aPowerUp];
    }

    public bool IsPowerUpUnlocked(EPowerUp aPowerUp)
    {
        return aPowerUp != EPowerUp.INVALID && UpgradeManager.Instance.IsUnlocked(ToCurve(aPowerUp));
    }

    public bool IsPowerUpReadyToUse(EPowerUp aPowerUp)
    {
        return IsPowerUpUnlocked(aPowerUp) && !m_ActivePowerUps.Contains(aPowerUp) && !m_CoolingDownPowerUps.Contains(aPowerUp);
    }

    public bool IsAnyPowerupUnlocked()
    {
        return GetUnlockedPowerUps().Count > 0;
    }

    public bool IsAnyPowerUpActive()
    {
        return m_ActivePowerUps.Count > 0;
    }

    public List<ECurveId> GetLockedPowerUps()
    {
        return new List<ECurveId>(System.Array.FindAll(POWER_UP_CURVES, c => !UpgradeManager.Instance.IsUnlocked(c)));
    }

    public List<ECurveId> GetUnlockedPowerUps()
    {
        return new List<ECurveId>(System.Array.FindAll(POWER_UP_CURVES, c => UpgradeManager.Instance.IsUnlocked(c)));
    }
}

/// <summary>
/// The frenzy gauge: the frenzy can start once it is full.
/// </summary>
public class FrenzyManager : MonoSingleton<FrenzyManager>
{
    public float m_Gauge;
    public bool m_IsFrenzyActive;

    public bool CanActivateFrenzy()
    {
        return m_Gauge >= 1f && !m_IsFrenzyActive;
    }
}
