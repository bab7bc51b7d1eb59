// Stand-in for the game engine (UnityEngine): the transform hierarchy (parent, children, local and
// world position, rotation and scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }
        public int childCount { get { return m_Children.Count; } }
        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException from the list here, whereas
        /// Unity throws UnityException.
        /// </summary>
        public Transform GetChild(int aIndex) { return m_Children[aIndex]; }
        /// <summary>
        /// The children are copied first, so reparenting during a foreach still visits every child.
        /// Unity's enumerator walks the live children by index.
        /// </summary>
        public IEnumerator GetEnumerator() { return new List<Transform>(m_Children).GetEnumerator(); }

        /// <summary>
        /// Only direct children are matched, by exact name. Unity's Find also takes a
        /// slash-separated path to reach deeper descendants.
        /// </summary>
        public Transform Find(string aName)
        {
            foreach (Transform child in m_Children) if (child.name == aName) return child;
            return null;
        }

        public bool IsChildOf(Transform aParent)
        {
            for (Transform t = this; t != null; t = t.m_Parent) if (t == aParent) return true;
            return false;
        }

        internal void AttachRaw(Transform aParent) { m_Parent = aParent; aParent.m_Children.Add(this); }

        public void SetParent(Transform aParent) { SetParent(aParent, true); }

        public void SetParent(Transform aParent, bool aWorldPositionStays)
        {
            if (ReferenceEquals(aParent, null) || aParent.m_Destroyed) aParent = null;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasLive = gameObject.IsLive;
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = aParent;
            if (aParent != null) aParent.m_Children.Add(this);
            if (aWorldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = aParent == null ? Vector3.one : aParent.lossyScale;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            if (gameObject.IsLive != wasLive) Engine.PropagateActive(gameObject, !wasLive);
        }

        static float Divide(float aValue, float aBy) { return aBy == 0f ? aValue : aValue / aBy; }

        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? localRotation : m_Parent.rotation * localRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 lossyScale { get { return m_Parent == null ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale); } }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 TransformPoint(Vector3 aPoint) { return position + rotation * Vector3.Scale(lossyScale, aPoint); }

        public Vector3 InverseTransformPoint(Vector3 aPoint)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (aPoint - position);
            Vector3 scale = lossyScale;
            return new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
        }

        public void LookAt(Vector3 aWorldPosition) { rotation = Quaternion.LookRotation(aWorldPosition - position); }
        public void LookAt(Transform aTarget) { LookAt(aTarget.position); }
    }
}
