/*
 * Checks the screen manager. Layer settings are loaded from resources and copied through engine
 * instantiation, and enum values map to layers through an attribute. Screens are shown into their
 * layer, looked up, hidden, and kept or dropped across level changes. ScreenPrefab registers a
 * fake screen resource carrying its layer name. The OnScreenDestroyed subscription is removed in
 * finally so it cannot leak into other tests.
 */
using System.Collections.Generic;
using BelmeZa;
using BelmeZa.CommonInterface.ScreenService;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ScreenTests : EngineTest
{
    /// <summary>
    /// Keeps whatever ShowScreen passes to InitInfos, so tests can see which arguments reached the
    /// screen.
    /// </summary>
    public class TestScreen : UIScreen
    {
        public object m_Infos;
        public override void InitInfos(object aInfos) { m_Infos = aInfos; }
    }

    /// <summary>
    /// Menu names the MainMenu layer through its attribute, while Nowhere carries none and so maps
    /// to no layer.
    /// </summary>
    public enum Where
    {
        [EScreenLayer("MainMenu")] Menu,
        Nowhere
    }

    static RData ScreenPrefab(string aPath, string aLayer)
    {
        GameObject prefab = new GameObject(aPath);
        Resources.Register(aPath, prefab);
        prefab.AddComponent<TestScreen>().m_Layer = aLayer;
        return new RData { name = aPath, path = aPath };
    }

    [Fact]
    public void LayerSettingsKeepTheirLayersThroughTheEngineSerialization()
    {
        LayerSettings settings = Resources.Load<LayerSettings>(ScreenManager.LAYER_SETTINGS_PATH);
        Assert.Contains(settings.Layers, l => l.Name == "MainMenu");
        settings.Layers.Add(new LayerInfos { m_Name = "Tooltip" });

        // Instantiate copies the asset, so the added Tooltip layer must survive serialization;
        // ToString lists each layer on its own line after two tabs.
        LayerSettings copy = Object.Instantiate(settings);
        Assert.Equal(settings.Layers.ConvertAll(l => l.Name), copy.Layers.ConvertAll(l => l.Name));
        Assert.Contains("\t\tLayer Tooltip", copy.ToString());
        Assert.StartsWith("LayerSettings:", copy.ToString());
    }

    [Fact]
    public void EnumValuesGiveTheirLayerOfTheRunningManagerOnly()
    {
        // Without a running manager ToScreenLayer returns null; reading Instance creates the
        // manager, after which Menu maps to the same object GetLayerByName returns.
        Assert.Null(Where.Menu.ToScreenLayer());
        Assert.False(ScreenManager.IsInstantiated);
        ScreenManager manager = ScreenManager.Instance;
        Assert.Same(manager.GetLayerByName("MainMenu"), Where.Menu.ToScreenLayer());
        Assert.Null(Where.Nowhere.ToScreenLayer());
    }

    [Fact]
    public void ScreensAreShownFoundHiddenAndHeldDuringALevelChange()
    {
        RData main = ScreenPrefab("Screens/Main", "MainMenu");
        RData popup = ScreenPrefab("Screens/Popup", "Popup");
        ScreenManager manager = ScreenManager.Instance;
        List<RData> destroyed = new List<RData>();
        System.Action<RData, UIScreen> onDestroyed = (r, s) => destroyed.Add(r);
        ScreenManager.OnScreenDestroyed += onDestroyed;
        try
        {
            UIScreen shown = null;
            manager.ShowScreen(main, "args", s => shown = s);
            Assert.Same(manager.GetLayerByName("MainMenu").Root, shown.transform.parent);
            Assert.Equal("args", ((TestScreen)shown).m_Infos);
            Assert.Same(shown, manager.GetScreen(main));
            Assert.Null(manager.GetScreen(popup));

            manager.ShowScreen(popup);
            // Hiding a layer removes only the screens on it; the destroy event fires with each
            // screen's resource, in the order the screens were hidden.
            manager.HideScreenLayer(manager.GetLayerByName("MainMenu"));
            Assert.Null(manager.GetScreen(main));
            Assert.NotNull(manager.GetScreen(popup));
            manager.HideScreen(popup);
            Assert.Equal(new[] { main, popup }, destroyed);
            EngineHost.RunFrame();
            Assert.True(shown == null);

            manager.ShowScreen(popup);
            GameObject levelObject = new GameObject("In the old level");
            // A screen shown during a level change is queued and not found until the next frame.
            // By then the scene is active, old-level objects are destroyed, the popup is kept, and
            // main shows with its late arguments.
            manager.ChangeLevelWithoutTransition("Game");
            manager.ShowScreen(main, "later");
            Assert.Null(manager.GetScreen(main));
            EngineHost.RunFrame();
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Assert.True(levelObject == null);
            Assert.NotNull(manager.GetScreen(popup));
            Assert.Equal("later", ((TestScreen)manager.GetScreen(main)).m_Infos);

            // After ChangeLevel the popup is no longer found, in contrast with the earlier change
            // made without a transition.
            manager.ChangeLevel("Empty");
            Assert.Null(manager.GetScreen(popup));
        }
        finally
        {
            ScreenManager.OnScreenDestroyed -= onDestroyed;
        }
    }
}
