using System;
using System.Collections.Generic;
using BelmeZa;
using UnityEngine;

/// <summary>
/// One planet of the level table: its scene, its icon, and whether a mega boss follows it.
/// </summary>
[Serializable]
public class LevelDefinition
{
    public string m_Scene;
    public string m_PlanetIcon;
    public bool m_MegaBossAfter;
}

public class LevelSettings : ScriptableObject
{
    public List<LevelDefinition> m_Planets;
}

/// <summary>
/// The player's place in the game: the face level reached, counted in planets of six faces, the
/// sixth being the boss. Past the last planet of the table, the table starts again.
/// </summary>
public class LevelManager : MonoSingleton<LevelManager>
{
    public const string SETTINGS_PATH = "LevelSettings";
    public const int FACES_PER_PLANET = 6;

    public int FaceLevel = 1;
    List<LevelDefinition> m_Planets;

    protected override void Init()
    {
        m_Planets = Resources.Load<LevelSettings>(SETTINGS_PATH).m_Planets;
    }

    public int ToPlanetNumber(int aFaceLevel)
    {
        return (aFaceLevel - 1) / FACES_PER_PLANET + 1;
    }

    public int ToFaceNumber(int aFaceLevel)
    {
        return (aFaceLevel - 1) % FACES_PER_PLANET + 1;
    }

    public int GetStartingPlanetLevelByLevel(int aFaceLevel)
    {
        return aFaceLevel - (aFaceLevel - 1) % FACES_PER_PLANET;
    }

    LevelDefinition GetPlanet(int aFaceLevel)
    {
        return m_Planets[(ToPlanetNumber(aFaceLevel) - 1) % m_Planets.Count];
    }

    public LevelDefinition GetCurrentLevelDefinition
    {
        get { return GetPlanet(FaceLevel); }
    }

    public string GetPlanetIconByFaceLevel(int aFaceLevel)
    {
        return GetPlanet(aFaceLevel).m_PlanetIcon;
    }

    public bool IsMegaBossAfterThisPlanet(int aFaceLevel)
    {
        return GetPlanet(aFaceLevel).m_MegaBossAfter;
    }
}

/// <summary>
/// The game's formulas; it has nothing to load, so it is ready once made.
/// </summary>
public class FormulaManager : MonoSingleton<FormulaManager>
{
    public bool Initialized { get; private set; }

    protected override void Init()
    {
        Initialized = true;
    }
}

/// <summary>
/// What a currency objective feedback shows.
/// </summary>
public class ObjectiveFeedbackData
{
}
