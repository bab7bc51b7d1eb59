using System;
using BelmeZa;
using UnityEngine;

/// <summary>
/// The engine's part at the game's start, and no more: the assets the start needs (placeholder
/// prefabs carrying their screen classes, as the engine would load them), the game's start-up
/// code, the first scene's call to load the main screen, then frames until the main screen shows.
/// </summary>
public static class Program
{
    static void Prefab<T>(string aPath, string aLayer) where T : UIScreen
    {
        GameObject prefab = new GameObject(aPath);
        Resources.Register(aPath, prefab);
        prefab.AddComponent<T>().m_Layer = aLayer;
    }

    public static int Main()
    {
        Application.persistentDataPath = System.IO.Path.Combine(AppContext.BaseDirectory, "persistent-data");
        Prefab<MainScreen>("Screens/MainScreen", "MainMenu");
        GameObject starBurst = new GameObject("UI_StarBurst");
        Resources.Register("FX/UI_StarBurst", starBurst);
        starBurst.AddComponent<ParticleSystem>();

        EngineHost.Start(typeof(MainManager).Assembly);
        Debug.Log("Managers made: PoolManager " + PoolManager.IsInstantiated + ", MainManager " + MainManager.IsInstantiated);

        MainManager.Instance.LoadMainScreen();
        RData mainScreen = ScreenEnumMapper.Value[EScreen.MainScreen];
        bool shown = EngineHost.RunUntil(() => ScreenManager.Instance.GetScreen(mainScreen) != null, 600);

        Debug.Log("Level loaded: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + ", game manager ready: " + GameManager.Instance.Initialized);
        Debug.Log(shown ? "Screen up: " + ScreenManager.Instance.GetScreen(mainScreen).GetType().Name : "The main screen did not show.");
        return shown ? 0 : 1;
    }
}
