// Stand-in for the game engine (UnityEngine): scriptable objects and Resources. Assets a host would
// hold (prefabs) are registered by the host; data assets are JSON files under Resources.Root.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type aType)
        {
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(aType, true);
            Serialization.FillDefaults(instance);
            Engine.Send(instance, "Awake");
            Engine.Send(instance, "OnEnable");
            return instance;
        }
    }

    public sealed class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

        /// <summary>The folder of the data asset files (path + ".json").</summary>
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Host-facing: the asset that Load gives for a path. A game object registered here is a prefab, outside the running game.</summary>
        public static void Register(string aPath, Object aAsset)
        {
            GameObject prefab = aAsset as GameObject;
            if (prefab != null)
            {
                bool wasLive = prefab.IsLive;
                prefab.m_IsAsset = true;
                if (wasLive) Engine.PropagateActive(prefab, false);
            }
            s_Assets[aPath] = aAsset;
        }

        public static Object Load(string aPath) { return Load(aPath, typeof(Object)); }

        public static T Load<T>(string aPath) where T : Object { return Load(aPath, typeof(T)) as T; }

        public static Object Load(string aPath, Type aType)
        {
            Object asset;
            if (!s_Assets.TryGetValue(aPath, out asset) || asset == null)
            {
                string file = Path.Combine(Root, aPath + ".json");
                if (!File.Exists(file)) return null;
                asset = Serialization.ReadAsset(File.ReadAllText(file), Path.GetFileName(aPath));
                s_Assets[aPath] = asset;
            }
            return aType.IsInstanceOfType(asset) ? asset : null;
        }

        public static ResourceRequest LoadAsync(string aPath) { return LoadAsync(aPath, typeof(Object)); }

        public static ResourceRequest LoadAsync(string aPath, Type aType)
        {
            return new ResourceRequest { asset = Load(aPath, aType), isDone = true };
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            GC.Collect();
            return new AsyncOperation { isDone = true };
        }
    }
}
