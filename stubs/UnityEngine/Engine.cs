// Stand-in for the game engine (UnityEngine): the engine's own loop, which a host drives one frame
// at a time through EngineHost, calling each behaviour's messages by name as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The host-facing side of the stand-in: what the engine would do by itself.</summary>
    public static class EngineHost
    {
        /// <summary>Runs one frame: Start, Update, coroutines, LateUpdate, OnGUI, then the frame's destroys.</summary>
        public static void RunFrame(float aSeconds = 1f / 60f) { Engine.RunFrame(aSeconds); }

        public static void RunFrames(int aCount, float aSeconds = 1f / 60f)
        {
            for (int i = 0; i < aCount; i++) Engine.RunFrame(aSeconds);
        }

        /// <summary>Runs frames until the condition holds; false when it still fails after aMaxFrames.</summary>
        public static bool RunUntil(Func<bool> aCondition, int aMaxFrames = 10000, float aSeconds = 1f / 60f)
        {
            for (int i = 0; i < aMaxFrames && !aCondition(); i++) Engine.RunFrame(aSeconds);
            return aCondition();
        }

        /// <summary>Starts the game as the engine does: the [RuntimeInitializeOnLoadMethod] methods of the game's assemblies, those before the scene loads first.</summary>
        public static void Start(params Assembly[] aGameAssemblies)
        {
            var methods = aGameAssemblies.SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => new { Method = m, Attribute = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() })
                .Where(m => m.Attribute != null)
                .OrderByDescending(m => m.Attribute.loadType == RuntimeInitializeLoadType.BeforeSceneLoad).ToList();
            // All methods run back to back here, BeforeSceneLoad ones first, whereas Unity runs
            // the AfterSceneLoad ones only after the first scene has loaded and its objects have
            // woken.
            foreach (var entry in methods) entry.Method.Invoke(null, null);
        }

        /// <summary>The application goes to the background (true) or comes back: OnApplicationPause on every live behaviour.</summary>
        public static void SetApplicationPaused(bool aPaused) { Engine.Broadcast("OnApplicationPause", aPaused); }

        /// <summary>The application quits: OnApplicationQuit on every live behaviour.</summary>
        public static void Quit() { Engine.Broadcast("OnApplicationQuit"); }

        /// <summary>The editor draws the gizmos: OnDrawGizmos on every live behaviour, into Gizmos.HostCubes.</summary>
        public static void DrawGizmos()
        {
            Gizmos.HostCubes.Clear();
            Engine.Broadcast("OnDrawGizmos");
        }

        /// <summary>The key goes down in the next frame.</summary>
        public static void PressKey(KeyCode aKey) { Engine.s_KeysToPress.Add(aKey); }

        /// <summary>What the last frame's OnGUI passes showed: "Label: text" and "Button: text".</summary>
        public static IList<string> ShownGUI { get { return GUI.s_Shown.ToArray(); } }

        /// <summary>Clicks the button of that text in the next OnGUI pass.</summary>
        public static void ClickButton(string aText) { GUI.s_Clicks.Add(aText); }

        /// <summary>Destroys every object of the game, forgets the registered assets and restarts the clock.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Engine.s_GameObjects.ToList()) if (go.transform.parent == null) Engine.DestroyNow(go);
            Engine.s_GameObjects.Clear();
            Engine.s_Coroutines.Clear();
            Engine.s_PendingDestroys.Clear();
            Resources.s_Assets.Clear();
            GUI.s_Shown.Clear();
            GUI.s_Clicks.Clear();
            SceneManagement.SceneManager.Reset();
            Time.Reset();
            Application.internetReachability = NetworkReachability.NotReachable;
            Application.HostOpenedURLs.Clear();
        }
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<Object, float>> s_PendingDestroys = new List<KeyValuePair<Object, float>>();
        internal static readonly List<KeyCode> s_KeysToPress = new List<KeyCode>();
        static readonly Dictionary<string, MethodInfo> s_Messages = new Dictionary<string, MethodInfo>();

        internal static void Register(GameObject aGameObject) { s_GameObjects.Add(aGameObject); }

        internal static IEnumerable<GameObject> LiveGameObjects() { return s_GameObjects.Where(go => go.IsLive).ToList(); }

        internal static GameObject GameObjectOf(Object aObject)
        {
            GameObject go = aObject as GameObject;
            if (go != null) return go;
            Component component = aObject as Component;
            return component != null ? component.gameObject : null;
        }

        static MethodInfo FindMessage(Type aType, string aName, int aArgCount)
        {
            string key = aType.FullName + "." + aName + "/" + aArgCount;
            MethodInfo method;
            if (s_Messages.TryGetValue(key, out method)) return method;
            for (Type type = aType; method == null && type != null && type != typeof(object); type = type.BaseType)
            {
                method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == aName && m.GetParameters().Length == aArgCount && !m.ContainsGenericParameters);
            }
            s_Messages[key] = method;
            return method;
        }

        internal static bool HasMessage(Object aTarget, string aName) { return FindMessage(aTarget.GetType(), aName, 0) != null; }

        /// <summary>Calls a message by name; an IEnumerator that it returns runs as a coroutine.</summary>
        internal static void Send(Object aTarget, string aName, params object[] aArgs)
        {
            MethodInfo method = FindMessage(aTarget.GetType(), aName, aArgs.Length);
            if (method == null) return;
            object result = Invoke(aTarget, method, aArgs);
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour behaviour = aTarget as MonoBehaviour;
            // Any message that returns an IEnumerator runs as a coroutine here, even Awake or
            // Update, whereas Unity runs only some messages, such as Start, as coroutines.
            if (routine != null && behaviour != null) StartCoroutine(behaviour, routine, null);
        }

        internal static object Invoke(object aTarget, string aName, object[] aArgs)
        {
            MethodInfo method = FindMessage(aTarget.GetType(), aName, aArgs.Length);
            if (method == null) throw new MissingMethodException(aTarget.GetType().FullName, aName);
            return Invoke(aTarget, method, aArgs);
        }

        static object Invoke(object aTarget, MethodInfo aMethod, object[] aArgs)
        {
            try
            {
                return aMethod.Invoke(aTarget, aArgs);
            }
            catch (TargetInvocationException e)
            {
                // The inner exception is rethrown with its own trace, so an exception in any
                // message ends the whole RunFrame call; Unity instead logs it and goes on with the
                // other objects.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                return null;
            }
        }

        /// <summary>Awake, then OnEnable for an enabled behaviour, as the engine does when a component goes live.</summary>
        internal static void Wake(Component aComponent)
        {
            if (!aComponent.m_Awoken)
            {
                aComponent.m_Awoken = true;
                Send(aComponent, "Awake");
            }
            Behaviour behaviour = aComponent as Behaviour;
            if (behaviour != null && behaviour.enabled && !aComponent.m_Destroyed && aComponent.gameObject.IsLive) Send(aComponent, "OnEnable");
        }

        /// <summary>A game object's subtree went live (Awake, OnEnable) or stopped being live (OnDisable, coroutines stopped).</summary>
        internal static void PropagateActive(GameObject aGameObject, bool aLive)
        {
            foreach (Component component in aGameObject.m_Components.ToList())
            {
                if (component is Transform || component.m_Destroyed) continue;
                if (aLive) Wake(component);
                else Sleep(component);
            }
            foreach (Transform child in aGameObject.transform.m_Children.ToList())
            {
                if (child.gameObject.activeSelf) PropagateActive(child.gameObject, aLive);
            }
        }

        static void Sleep(Component aComponent)
        {
            Behaviour behaviour = aComponent as Behaviour;
            if (aComponent.m_Awoken && behaviour != null && behaviour.enabled) Send(aComponent, "OnDisable");
            StopCoroutines(c => c.m_Owner == aComponent);
        }

        internal static void QueueDestroy(Object aObject, float aDelay)
        {
            if (ReferenceEquals(aObject, null)) return;
            s_PendingDestroys.Add(new KeyValuePair<Object, float>(aObject, Time.time + aDelay));
        }

        internal static void DestroyNow(Object aObject)
        {
            if (ReferenceEquals(aObject, null) || aObject.m_Destroyed) return;
            GameObject go = aObject as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.m_Children.ToList()) DestroyNow(child.gameObject);
                bool live = go.IsLive;
                foreach (Component component in go.m_Components.ToList()) DestroyComponent(component, live);
                go.m_Destroyed = true;
                go.transform.m_Destroyed = true;
                if (go.transform.parent != null) go.transform.parent.m_Children.Remove(go.transform);
                s_GameObjects.Remove(go);
                return;
            }
            Component target = aObject as Component;
            if (target != null)
            {
                // Destroying a Transform is silently ignored here, whereas Unity refuses it with
                // an error in the log.
                if (target is Transform) return;
                DestroyComponent(target, target.gameObject.IsLive);
                target.gameObject.m_Components.Remove(target);
                return;
            }
            aObject.m_Destroyed = true;
            ScriptableObject asset = aObject as ScriptableObject;
            // A destroyed ScriptableObject gets only OnDestroy here, whereas Unity calls its
            // OnDisable before OnDestroy.
            if (asset != null) Send(asset, "OnDestroy");
        }

        static void DestroyComponent(Component aComponent, bool aLive)
        {
            if (aComponent is Transform || aComponent.m_Destroyed) return;
            if (aLive) Sleep(aComponent);
            StopCoroutines(c => c.m_Owner == aComponent);
            if (aComponent.m_Awoken) Send(aComponent, "OnDestroy");
            aComponent.m_Destroyed = true;
        }

        /// <summary>A copy of a game object with its components and children, or of a component's game object.</summary>
        internal static Object Clone(Object aOriginal, Transform aParent, Vector3? aPosition, Quaternion? aRotation)
        {
            if (ReferenceEquals(aOriginal, null) || aOriginal.m_Destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = GameObjectOf(aOriginal);
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(aOriginal.GetType(), true);
                CopySerialized(aOriginal, copy, new Dictionary<Object, Object>());
                copy.name = aOriginal.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = CloneHierarchy(source, map);
            clone.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (!(pair.Key is Transform) && !(pair.Key is GameObject)) CopySerialized(pair.Key, pair.Value, map);
            }
            if (aParent != null) clone.transform.SetParent(aParent, false);
            if (aPosition.HasValue) clone.transform.position = aPosition.Value;
            if (aRotation.HasValue) clone.transform.rotation = aRotation.Value;
            if (clone.IsLive) PropagateActive(clone, true);
            return aOriginal is GameObject ? (Object)clone : map[aOriginal];
        }

        /// <summary>The engine serializes the original and deserializes the copy, with the callbacks of both.</summary>
        static void CopySerialized(Object aOriginal, Object aCopy, Dictionary<Object, Object> aMap)
        {
            ISerializationCallbackReceiver original = aOriginal as ISerializationCallbackReceiver;
            if (original != null) original.OnBeforeSerialize();
            Serialization.CopyFields(aOriginal, aCopy, aMap);
            ISerializationCallbackReceiver copy = aCopy as ISerializationCallbackReceiver;
            if (copy != null) copy.OnAfterDeserialize();
        }

        static GameObject CloneHierarchy(GameObject aSource, Dictionary<Object, Object> aMap)
        {
            GameObject clone = new GameObject(aSource.name);
            clone.m_ActiveSelf = aSource.m_ActiveSelf;
            clone.tag = aSource.tag;
            clone.layer = aSource.layer;
            aMap[aSource] = clone;
            aMap[aSource.transform] = clone.transform;
            clone.transform.localPosition = aSource.transform.localPosition;
            clone.transform.localRotation = aSource.transform.localRotation;
            clone.transform.localScale = aSource.transform.localScale;
            foreach (Component component in aSource.m_Components)
            {
                if (component is Transform) continue;
                Component copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.m_GameObject = clone;
                clone.m_Components.Add(copy);
                aMap[component] = copy;
            }
            foreach (Transform child in aSource.transform.m_Children)
            {
                GameObject childClone = CloneHierarchy(child.gameObject, aMap);
                childClone.transform.AttachRaw(clone.transform);
            }
            return clone;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour aOwner, IEnumerator aRoutine, string aMethodName)
        {
            if (aRoutine == null) throw new ArgumentNullException("routine");
            Coroutine coroutine = new Coroutine(aOwner, aRoutine, aMethodName);
            if (!aOwner.gameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + aOwner.name + "' is inactive!");
                coroutine.m_Done = true;
                return coroutine;
            }
            s_Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal static void StopCoroutines(Predicate<Coroutine> aWhich)
        {
            foreach (Coroutine coroutine in s_Coroutines.Where(c => aWhich(c)).ToList())
            {
                coroutine.m_Done = true;
                s_Coroutines.Remove(coroutine);
            }
        }

        internal static void RunFrame(float aSeconds)
        {
            Time.Advance(aSeconds);
            Input.s_Down.Clear();
            Input.s_Down.UnionWith(s_KeysToPress);
            s_KeysToPress.Clear();
            SceneManagement.SceneManager.FinishLoads();
            List<Behaviour> behaviours = s_GameObjects.Where(go => go.IsLive).SelectMany(go => go.m_Components).OfType<Behaviour>().ToList();
            foreach (Behaviour behaviour in behaviours)
            {
                if (!behaviour.m_Started && behaviour.isActiveAndEnabled)
                {
                    behaviour.m_Started = true;
                    Send(behaviour, "Start");
                }
            }
            foreach (Behaviour behaviour in behaviours) if (behaviour.m_Started && behaviour.isActiveAndEnabled) Send(behaviour, "Update");
            foreach (Coroutine coroutine in s_Coroutines.ToList()) if (!coroutine.m_Done && coroutine.IsReady()) coroutine.Step();
            foreach (Behaviour behaviour in behaviours) if (behaviour.m_Started && behaviour.isActiveAndEnabled) Send(behaviour, "LateUpdate");
            GUI.BeginFrame();
            foreach (Behaviour behaviour in behaviours) if (behaviour.m_Started && behaviour.isActiveAndEnabled && HasMessage(behaviour, "OnGUI")) GUI.RunOnGUI(() => Send(behaviour, "OnGUI"));
            foreach (Coroutine coroutine in s_Coroutines.ToList()) if (!coroutine.m_Done && coroutine.Current is WaitForEndOfFrame) coroutine.Step();
            foreach (KeyValuePair<Object, float> pending in s_PendingDestroys.ToList())
            {
                if (pending.Value > Time.time) continue;
                s_PendingDestroys.Remove(pending);
                DestroyNow(pending.Key);
            }
        }

        /// <summary>Tells every live behaviour that the application pauses, resumes or quits.</summary>
        internal static void Broadcast(string aMessage, params object[] aArgs)
        {
            foreach (Behaviour behaviour in s_GameObjects.Where(go => go.IsLive).SelectMany(go => go.m_Components).OfType<Behaviour>().ToList())
            {
                if (behaviour.enabled) Send(behaviour, aMessage, aArgs);
            }
        }
    }
}

namespace UnityEngine
{
    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1 }

    /// <summary>A static method the engine calls when the game starts.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType aLoadType) { loadType = aLoadType; }
        public RuntimeInitializeLoadType loadType { get; private set; }
    }
}
