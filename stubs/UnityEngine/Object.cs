// Stand-in for the game engine (UnityEngine): the base of every engine object, with the engine's
// null semantics (a destroyed object compares equal to null), Destroy at the end of the frame,
// Instantiate and DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, DontSave = 52 }

    public class Object
    {
        static int s_NextInstanceId;
        readonly int m_InstanceId = --s_NextInstanceId;
        string m_Name = string.Empty;
        internal bool m_Destroyed;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return m_InstanceId; }

        static bool IsNull(Object aObject) { return ReferenceEquals(aObject, null) || aObject.m_Destroyed; }

        public static bool operator ==(Object aLeft, Object aRight)
        {
            bool leftNull = IsNull(aLeft), rightNull = IsNull(aRight);
            if (leftNull || rightNull) return leftNull && rightNull;
            return ReferenceEquals(aLeft, aRight);
        }

        public static bool operator !=(Object aLeft, Object aRight) { return !(aLeft == aRight); }

        public static implicit operator bool(Object aObject) { return !IsNull(aObject); }

        public override bool Equals(object aOther)
        {
            if (aOther == null) return IsNull(this);
            Object other = aOther as Object;
            return !ReferenceEquals(other, null) && this == other;
        }

        public override int GetHashCode() { return m_InstanceId; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object aObject, float aDelay = 0f) { Engine.QueueDestroy(aObject, aDelay); }

        /// <summary>
        /// The second argument is ignored and any object is destroyed, unlike Unity, which refuses
        /// to destroy assets unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object aObject, bool aAllowDestroyingAssets = false) { Engine.DestroyNow(aObject); }

        public static void DontDestroyOnLoad(Object aTarget)
        {
            GameObject go = Engine.GameObjectOf(aTarget);
            // A child object marks its root here, whereas Unity only honours root objects and only
            // warns for a child.
            if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T aOriginal) where T : Object { return (T)Engine.Clone(aOriginal, null, null, null); }
        public static T Instantiate<T>(T aOriginal, Transform aParent) where T : Object { return (T)Engine.Clone(aOriginal, aParent, null, null); }
        public static T Instantiate<T>(T aOriginal, Vector3 aPosition, Quaternion aRotation) where T : Object { return (T)Engine.Clone(aOriginal, null, aPosition, aRotation); }
        public static T Instantiate<T>(T aOriginal, Vector3 aPosition, Quaternion aRotation, Transform aParent) where T : Object { return (T)Engine.Clone(aOriginal, aParent, aPosition, aRotation); }
        public static Object Instantiate(Object aOriginal) { return Engine.Clone(aOriginal, null, null, null); }
        public static Object Instantiate(Object aOriginal, Vector3 aPosition, Quaternion aRotation) { return Engine.Clone(aOriginal, null, aPosition, aRotation); }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.LiveGameObjects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.m_Components).OfType<T>().ToArray();
        }
    }
}
