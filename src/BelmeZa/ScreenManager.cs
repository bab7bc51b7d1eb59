/*
 * A persistent singleton that creates one child root per layer listed in the LayerSettings
 * resource. It instantiates screen prefabs referenced by RData under their layer, keeping at most
 * one live screen per RData, and destroys them on request. Level changes also go through it. While
 * a scene loads, show requests are queued and then replayed in order once loading ends. A full
 * change hides every screen first. OnScreenDestroyed reports each removed screen with its key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BelmeZa.CommonInterface.ScreenService;
using BelmeZa.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BelmeZa
{
    /// <summary>
    /// Shows screens from their prefab reference on the layers of the LayerSettings asset, and
    /// changes levels. The manager and its screens live across level changes.
    /// </summary>
    public class ScreenManager : MonoSingleton<ScreenManager>
    {
        /// <summary>
        /// A screen layer: the game object its screens are shown under.
        /// </summary>
        public class Layer
        {
            public readonly string Name;
            public readonly Transform Root;

            public Layer(string aName, Transform aRoot)
            {
                Name = aName;
                Root = aRoot;
            }
        }

        public const string LAYER_SETTINGS_PATH = "LayerSettings";

        private static TaggedLogger m_Logger = TaggedLogger.Get(typeof(ScreenManager).ToString());

        /// <summary>
        /// Static, so handlers stay attached whatever happens to the manager instance.
        /// </summary>
        public static event Action<RData, UIScreen> OnScreenDestroyed;

        private readonly List<Layer> m_Layers = new List<Layer>();
        /// <summary>
        /// A value can be a screen destroyed by other code; GetScreen treats such an entry as
        /// absent.
        /// </summary>
        private readonly Dictionary<RData, UIScreen> m_Screens = new Dictionary<RData, UIScreen>();
        private readonly List<LoadingBreakData> m_LoadingBreaks = new List<LoadingBreakData>();
        private bool m_IsLoadingLevel;

        protected override void Init()
        {
            DontDestroyOnLoad(gameObject);
            // The asset must sit in a Resources folder. The layer order decides the roots' order,
            // and the first layer serves as fallback.
            LayerSettings settings = Resources.Load<LayerSettings>(LAYER_SETTINGS_PATH);
            foreach (ILayerInfos infos in settings.Layers)
            {
                GameObject root = new GameObject(infos.Name);
                // Parent given with false, so the new root keeps default local values under the
                // manager.
                root.transform.SetParent(transform, false);
                m_Layers.Add(new Layer(infos.Name, root.transform));
            }
        }

        public Layer GetLayerByName(string aName)
        {
            // The first layer with that name, or null if there is none.
            return m_Layers.Find(l => l.Name == aName);
        }

        public UIScreen GetScreen(RData aScreen)
        {
            UIScreen screen;
            // Unity's null check catches screens destroyed elsewhere; their stale entry stays
            // until it is replaced or hidden.
            return m_Screens.TryGetValue(aScreen, out screen) && screen != null ? screen : null;
        }

        /// <summary>
        /// Shows the screen under its layer with its arguments and hands it to the callback; asked
        /// while a level loads, the show is held until the level has loaded.
        /// </summary>
        public Coroutine ShowScreen(RData aScreen, object aArgs = null, Action<UIScreen> aCallback = null)
        {
            if (m_IsLoadingLevel)
            {
                // Queued with its arguments and callback; the method returns null and the callback
                // runs only after the level has loaded.
                m_LoadingBreaks.Add(new LoadingBreakData(aScreen, aArgs, aCallback));
                return null;
            }
            return StartCoroutine(DoShowScreen(aScreen, aArgs, aCallback));
        }

        private IEnumerator DoShowScreen(RData aScreen, object aArgs, Action<UIScreen> aCallback)
        {
            // An existing screen is reused and re-initialized with the new arguments instead of
            // being instantiated again.
            UIScreen screen = GetScreen(aScreen);
            if (screen == null)
            {
                GameObject prefab = aScreen.target as GameObject;
                UIScreen prefabScreen = prefab != null ? prefab.GetComponent<UIScreen>() : null;
                if (prefabScreen == null)
                {
                    m_Logger.LogFormat(LogType.Error, "{0}::ShowScreen -- [{1}] is no screen prefab.", GetType(), aScreen);
                    yield break;
                }
                // An unknown layer name falls back to the first layer, so LayerSettings must list
                // at least one.
                Layer layer = GetLayerByName(prefabScreen.m_Layer) ?? m_Layers[0];
                screen = Instantiate(prefab, layer.Root).GetComponent<UIScreen>();
                // The indexer overwrites any stale entry left by a screen destroyed elsewhere.
                m_Screens[aScreen] = screen;
            }
            // InitInfos runs on every show, before the callback.
            screen.InitInfos(aArgs);
            if (aCallback != null)
            {
                aCallback(screen);
            }
        }

        public Coroutine HideScreen(RData aScreen)
        {
            return StartCoroutine(DoHideScreens((key, screen) => key.Equals(aScreen)));
        }

        public Coroutine HideScreenLayer(Layer aLayer)
        {
            // Matches only live screens parented directly to the layer root; destroyed entries
            // fail the null test and stay in the table.
            return StartCoroutine(DoHideScreens((key, screen) => screen != null && screen.transform.parent == aLayer.Root));
        }

        private IEnumerator DoHideScreens(Func<RData, UIScreen, bool> aWhich)
        {
            // Iterates a copy because matching entries are removed from the table inside the loop.
            foreach (KeyValuePair<RData, UIScreen> pair in new List<KeyValuePair<RData, UIScreen>>(m_Screens))
            {
                RData key = pair.Key;
                UIScreen screen = pair.Value;
                if (aWhich(key, screen))
                {
                    m_Screens.Remove(key);
                    if (screen != null)
                    {
                        // Unity destroys at the end of the frame, so handlers called just below
                        // still receive the object.
                        Destroy(screen.gameObject);
                    }
                    if (OnScreenDestroyed != null)
                    {
                        // Also raised for entries whose screen was destroyed elsewhere, with a
                        // screen that compares equal to null.
                        OnScreenDestroyed(key, screen);
                    }
                }
            }
            // All the work happens in the first step; the iterator form only lets it be started
            // and yielded on as a coroutine.
            yield break;
        }

        /// <summary>
        /// Hides every screen, then loads the level.
        /// </summary>
        public Coroutine ChangeLevel(string aSceneName)
        {
            return StartCoroutine(DoChangeLevel(aSceneName, true));
        }

        /// <summary>
        /// Loads the level; the screens shown stay.
        /// </summary>
        public Coroutine ChangeLevelWithoutTransition(string aSceneName)
        {
            return StartCoroutine(DoChangeLevel(aSceneName, false));
        }

        private IEnumerator DoChangeLevel(string aSceneName, bool aTransition)
        {
            if (aTransition)
            {
                // Hiding finishes before the loading flag is set, so shows requested meanwhile are
                // not queued.
                yield return DoHideScreens((key, screen) => true);
            }
            m_IsLoadingLevel = true;
            // The manager is kept by DontDestroyOnLoad, so this coroutine survives the scene
            // change.
            yield return SceneManager.LoadSceneAsync(aSceneName);
            m_IsLoadingLevel = false;

            // The queue is copied and emptied before replay, leaving it empty for the next level
            // change.
            List<LoadingBreakData> breaks = new List<LoadingBreakData>(m_LoadingBreaks);
            m_LoadingBreaks.Clear();
            foreach (LoadingBreakData data in breaks)
            {
                // Replayed in request order, each show finishing before the next begins.
                yield return StartCoroutine(DoShowScreen(data.m_Screen, data.m_Args, data.m_Callback));
            }
        }
    }
}
