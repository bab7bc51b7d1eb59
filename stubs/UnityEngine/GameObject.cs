// Stand-in for the game engine (UnityEngine): game objects, components and behaviours, with the
// lifecycle messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnGUI)
// found by name as the engine does; and the Camera and Gizmos.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        internal bool m_IsAsset;
        readonly Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string aName, params Type[] aComponents)
        {
            name = aName;
            tag = "Untagged";
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Engine.Register(this);
            foreach (Type type in aComponents) AddComponent(type);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; }
        public int layer { get; set; }
        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get { return m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>Active in the running game: in the hierarchy and not an asset a host registered.</summary>
        internal bool IsLive { get { return activeInHierarchy && !m_Transform.root.gameObject.m_IsAsset && !m_Destroyed; } }

        public void SetActive(bool aValue)
        {
            if (m_ActiveSelf == aValue) return;
            bool wasLive = IsLive;
            m_ActiveSelf = aValue;
            if (IsLive != wasLive) Engine.PropagateActive(this, !wasLive);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type aType)
        {
            Component component = (Component)Activator.CreateInstance(aType, true);
            component.m_GameObject = this;
            Serialization.FillDefaults(component);
            m_Components.Add(component);
            if (IsLive) Engine.Wake(component);
            return component;
        }

        public T GetComponent<T>() { return m_Components.OfType<T>().FirstOrDefault(); }
        public Component GetComponent(Type aType) { return m_Components.FirstOrDefault(aType.IsInstanceOfType); }
        public T[] GetComponents<T>() { return m_Components.OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>(bool aIncludeInactive = false) { return GetComponentsInChildren<T>(aIncludeInactive).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool aIncludeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(this, aIncludeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject aGameObject, bool aIncludeInactive, List<T> aFound)
        {
            if (!aIncludeInactive && !aGameObject.activeInHierarchy) return;
            aFound.AddRange(aGameObject.m_Components.OfType<T>());
            foreach (Transform child in aGameObject.transform.m_Children.ToList()) Collect(child.gameObject, aIncludeInactive, aFound);
        }

        /// <summary>
        /// Inactive parents are searched too, unlike Unity's overload without includeInactive,
        /// which only returns components on active game objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public static GameObject Find(string aName)
        {
            // The name must match whole, whereas Unity's Find treats a name containing '/' as a
            // path down the hierarchy.
            return Engine.LiveGameObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == aName);
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(Type aType) { return m_GameObject.GetComponent(aType); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool aIncludeInactive = false) { return m_GameObject.GetComponentInChildren<T>(aIncludeInactive); }
        public T[] GetComponentsInChildren<T>(bool aIncludeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(aIncludeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }

        internal bool m_Awoken;
        internal bool m_Started;
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_Awoken && gameObject.IsLive) Engine.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && gameObject != null && gameObject.IsLive; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator aRoutine) { return Engine.StartCoroutine(this, aRoutine, null); }

        public Coroutine StartCoroutine(string aMethodName, object aValue = null)
        {
            IEnumerator routine = (IEnumerator)Engine.Invoke(this, aMethodName, aValue == null ? new object[0] : new[] { aValue });
            return Engine.StartCoroutine(this, routine, aMethodName);
        }

        public void StopCoroutine(Coroutine aRoutine) { Engine.StopCoroutines(c => c == aRoutine); }
        public void StopCoroutine(IEnumerator aRoutine) { Engine.StopCoroutines(c => c.m_Owner == this && c.m_Root == aRoutine); }
        public void StopCoroutine(string aMethodName) { Engine.StopCoroutines(c => c.m_Owner == this && c.m_MethodName == aMethodName); }
        public void StopAllCoroutines() { Engine.StopCoroutines(c => c.m_Owner == this); }

        public static void print(object aMessage) { Debug.Log(aMessage); }
    }
}

namespace UnityEngine
{
    /// <summary>A camera looking down its local +z: perspective, or orthographic, over the whole screen.</summary>
    public class Camera : Behaviour
    {
        public float depth { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        /// <summary>
        /// The aspect is always the screen's width over its height and has no setter, unlike Unity,
        /// where it can be set and follows the camera's viewport rect.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera"); } }

        /// <summary>Half the view's height at a distance along the view.</summary>
        float HalfHeight(float aDistance)
        {
            return orthographic ? orthographicSize : aDistance * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
        }

        public Vector3 WorldToScreenPoint(Vector3 aPosition)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (aPosition - transform.position);
            float halfHeight = HalfHeight(local.z);
            return new Vector3((local.x / (halfHeight * aspect) + 1f) / 2f * Screen.width, (local.y / halfHeight + 1f) / 2f * Screen.height, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 aPosition)
        {
            float halfHeight = HalfHeight(aPosition.z);
            Vector3 local = new Vector3((aPosition.x / Screen.width * 2f - 1f) * halfHeight * aspect, (aPosition.y / Screen.height * 2f - 1f) * halfHeight, aPosition.z);
            return transform.position + transform.rotation * local;
        }
    }

    /// <summary>Gizmos are not drawn: each shape asked for is kept, for the host to read.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>Host-facing: the cubes drawn, as (center, size, colour).</summary>
        public static readonly List<KeyValuePair<Vector3, KeyValuePair<Vector3, Color>>> HostCubes = new List<KeyValuePair<Vector3, KeyValuePair<Vector3, Color>>>();

        public static void DrawCube(Vector3 aCenter, Vector3 aSize)
        {
            HostCubes.Add(new KeyValuePair<Vector3, KeyValuePair<Vector3, Color>>(aCenter, new KeyValuePair<Vector3, Color>(aSize, color)));
        }
    }
}
