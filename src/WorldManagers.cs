using System.Collections;
using System.Collections.Generic;
using BelmeZa;
using UnityEngine;

/// <summary>
/// The planet's faces: the one the game shows.
/// </summary>
public class WorldManager : MonoSingleton<WorldManager>
{
    public int ActiveWorldFace { get; private set; }

    public void SetActiveWorldFaceInstant(int aFace)
    {
        ActiveWorldFace = aFace;
    }
}

/// <summary>
/// The weather of the planet; what moves it is not in this slice of the game.
/// </summary>
public class WeatherManager : MonoSingleton<WeatherManager>
{
    public void UpdateManager(float aDeltaTime)
    {
    }
}

/// <summary>
/// The camera's views, and the fade delays of the view changes.
/// </summary>
public class CameraManager : MonoSingleton<CameraManager>
{
    public enum View
    {
        Game,
        OuterSpace,
        HomeMenu
    }

    public Dictionary<string, float> m_FadeDelays = new Dictionary<string, float>
    {
        { "FaceSelector After Planet Change", 0.5f },
        { "FaceSelector FadeOut", 0.3f }
    };

    public View CurrentView { get; private set; }

    public void SetToOuterSpace()
    {
        CurrentView = View.OuterSpace;
    }

    public void SetHomeMenuView()
    {
        CurrentView = View.HomeMenu;
    }

    public void SetGameView()
    {
        CurrentView = View.Game;
    }
}
