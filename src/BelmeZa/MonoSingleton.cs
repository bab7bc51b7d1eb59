using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BelmeZa
{
    /// <summary>
    /// The framework's behaviour base.
    /// </summary>
    public abstract class UnityBehaviour : MonoBehaviour
    {
    }

    /// <summary>
    /// One component of type T in the game: Instance gives the awoken one, or creates it on a game
    /// object of its own that lives across level changes; Init runs once, when the instance wakes.
    /// </summary>
    public abstract class MonoSingleton<T> : UnityBehaviour where T : MonoSingleton<T>
    {
        private static T m_Instance;

        public static T Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    GameObject gameObject = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(gameObject);
                    gameObject.AddComponent<T>();
                }
                return m_Instance;
            }
        }

        public static bool IsInstantiated
        {
            get { return m_Instance != null; }
        }

        protected void Awake()
        {
            if (m_Instance != null && m_Instance != this)
            {
                // A second copy of a singleton removes itself.
                Destroy(gameObject);
                return;
            }
            m_Instance = (T)this;
            Init();
        }

        protected virtual void Init()
        {
        }

        protected virtual void OnDestroy()
        {
            if (m_Instance == this)
            {
                m_Instance = null;
            }
        }
    }

    /// <summary>
    /// Marks a MonoSingleton that the game creates when it starts.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class AllalorManagerAttribute : Attribute
    {
        /// <summary>
        /// Creates the instance of every [AllalorManager] manager of the game; the engine calls it
        /// before the first scene loads.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void CreateManagers()
        {
            foreach (Type type in typeof(AllalorManagerAttribute).Assembly.GetTypes().Where(t => t.IsDefined(typeof(AllalorManagerAttribute), false)))
            {
                typeof(MonoSingleton<>).MakeGenericType(type).GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null, null);
            }
        }
    }
}
