// Stand-in for the game engine (UnityEngine.SceneManagement): scene loading. Engine scenes are not
// part of this project: a loaded scene starts empty. Loading ends at the next frame, when every
// object of the old scene (all but those kept by DontDestroyOnLoad) is destroyed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string aName) { name = aName; }
        public string name { get; private set; }
        public bool IsValid() { return name != null; }
    }

    public static class SceneManager
    {
        static Scene s_Active = new Scene(string.Empty);
        static readonly List<KeyValuePair<string, AsyncOperation>> s_Loading = new List<KeyValuePair<string, AsyncOperation>>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return s_Active; }

        public static AsyncOperation LoadSceneAsync(string aSceneName)
        {
            AsyncOperation operation = new AsyncOperation();
            s_Loading.Add(new KeyValuePair<string, AsyncOperation>(aSceneName, operation));
            return operation;
        }

        public static void LoadScene(string aSceneName) { LoadSceneAsync(aSceneName); }

        /// <summary>Called by the engine at the start of a frame.</summary>
        internal static void FinishLoads()
        {
            foreach (KeyValuePair<string, AsyncOperation> load in s_Loading.ToList())
            {
                s_Loading.Remove(load);
                foreach (GameObject go in Engine.s_GameObjects.ToList())
                {
                    if (go.transform.parent == null && !go.m_DontDestroyOnLoad && !go.m_IsAsset) Engine.DestroyNow(go);
                }
                s_Active = new Scene(load.Key);
                Time.LevelLoaded();
                load.Value.isDone = true;
                if (sceneLoaded != null) sceneLoaded(s_Active, LoadSceneMode.Single);
            }
        }

        internal static void Reset()
        {
            s_Loading.Clear();
            s_Active = new Scene(string.Empty);
        }
    }
}
