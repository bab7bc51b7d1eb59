/*
 * Object pooling, one prefab per Pool. A pool is attached to a PoolGroup, then initialized either
 * from an RData path or from a game object. An RData pool loads asynchronously on the group's
 * coroutines; a game-object pool fills at once. Instances are created inactive at the park
 * position under the group. GetInstance hands them out active with IPoolableObject callbacks, and
 * ReleaseInstance parks them again. A pool grows by one instance whenever none is parked.
 * PoolOption names the implementation type PoolGroup instantiates and compares by value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BelmeZa {
    /// <summary>
    /// Options of a Pool: whether a pool made from an RData loads at once, and where parked
    /// instances wait.
    /// </summary>
    public class PoolOption : IPoolOption {
        private readonly Type m_ImplementationType;
        public readonly bool m_AutoLoad;
        public readonly Vector3 m_ParkPosition;

        public PoolOption(Type aImplementationType, bool aAutoLoad, Vector3 aParkPosition) {
            m_ImplementationType = aImplementationType;
            m_AutoLoad = aAutoLoad;
            m_ParkPosition = aParkPosition;
        }

        public Type GetImplementationType() {
            return m_ImplementationType;
        }

        public override bool Equals(object aOther) {
            PoolOption other = aOther as PoolOption;
            // The GetType test keeps a subclass option from equalling a base option with the same
            // fields.
            return other != null && other.GetType() == GetType() && other.m_ImplementationType == m_ImplementationType
                && other.m_AutoLoad == m_AutoLoad && other.m_ParkPosition == m_ParkPosition;
        }

        public override int GetHashCode() {
            // Hashes only the type, which stays consistent with Equals; options differing only in
            // other fields simply share a hash.
            return m_ImplementationType.GetHashCode();
        }
    }

    /// <summary>
    /// Parked copies of one prefab, handed out active and taken back inactive under the pool
    /// group; it grows when none is parked.
    /// </summary>
    public class Pool : IPool {
        /// <summary>
        /// Must be set through Attach before Init, since loading uses the group's coroutines and
        /// instances are parented to its transform.
        /// </summary>
        protected PoolGroup m_Group;
        protected RData m_PrefabRData;
        protected GameObject m_Original;
        protected int m_StartQuantity;
        protected PoolOption m_Option;
        protected readonly List<GameObject> m_Available = new List<GameObject>();
        protected readonly List<GameObject> m_InUse = new List<GameObject>();
        private Coroutine m_Loading;

        public bool IsLoaded { get; private set; }

        internal void Attach(PoolGroup aGroup) {
            m_Group = aGroup;
        }

        /// <summary>
        /// Without auto-load the pool stays unloaded and hands out null until Load is called, for
        /// example by PoolGroup.Load.
        /// </summary>
        public void Init(RData aPrefabRData, int aStartQuantity, IPoolOption aPoolOption) {
            m_PrefabRData = aPrefabRData;
            InitCommon(aStartQuantity, aPoolOption);
            if (m_Option.m_AutoLoad) {
                Load();
            }
        }

        public void Init(GameObject aOriginal, int aStartQuantity, IPoolOption aPoolOption) {
            m_Original = aOriginal;
            InitCommon(aStartQuantity, aPoolOption);
            // Filled synchronously, so the pool is usable as soon as Init returns.
            Fill();
            IsLoaded = true;
        }

        private void InitCommon(int aStartQuantity, IPoolOption aPoolOption) {
            m_StartQuantity = aStartQuantity;
            // A null option or one of another type falls back to no auto-load and parking at the
            // origin.
            m_Option = aPoolOption as PoolOption ?? new PoolOption(GetType(), false, Vector3.zero);
        }

        public Coroutine Load() {
            // m_Loading is never cleared, so repeated calls return the same coroutine, running or
            // finished, instead of starting another load.
            if (m_Loading == null) {
                m_Loading = m_Group.StartCoroutine(LoadRoutine());
            }
            return m_Loading;
        }

        private IEnumerator LoadRoutine() {
            if (!IsLoaded) {
                ResourceRequest request = Resources.LoadAsync(m_PrefabRData.path, typeof(GameObject));
                yield return request;
                // m_Original is null when the asset is missing or not a GameObject; the fill then
                // creates nothing.
                m_Original = request.asset as GameObject;
                yield return FillRoutine();
                IsLoaded = true;
            }
        }

        private void Fill() {
            IEnumerator fill = FillRoutine();
            // FillRoutine is an iterator, so nothing runs until MoveNext; draining it runs the
            // whole fill within this call.
            while (fill.MoveNext()) {
            }
        }

        protected virtual IEnumerator FillRoutine() {
            // Tops up to the start quantity, counting instances in use: a start quantity of 5 with
            // 2 in use and 1 parked creates 2.
            while (m_Original != null && Count < m_StartQuantity) {
                m_Available.Add(CreateInstance());
            }
            yield break;
        }

        protected int Count {
            get { return m_Available.Count + m_InUse.Count; }
        }

        protected GameObject CreateInstance() {
            GameObject instance = UnityEngine.Object.Instantiate(m_Original, m_Option.m_ParkPosition, m_Original.transform.rotation);
            // Deactivated before reparenting, so the instance's components do not run while
            // parked.
            instance.SetActive(false);
            instance.transform.SetParent(m_Group.transform, true);
            return instance;
        }

        public GameObject GetInstance(Transform aParent = null) {
            return GetInstance(false, aParent);
        }

        public GameObject GetInstance(bool aResetScaleAndRotation, Transform aParent = null) {
            GameObject instance = TakeInstance();
            if (instance != null) {
                // World position is kept, so the instance stays at the park position until moved.
                // A null parent puts it at the scene root.
                instance.transform.SetParent(aParent, true);
                if (aResetScaleAndRotation) {
                    // Copies the prefab's local values, since reparenting while keeping world
                    // space can change the local ones.
                    instance.transform.localScale = m_Original.transform.localScale;
                    instance.transform.localRotation = m_Original.transform.localRotation;
                }
                // Activated only after placement, so enable handlers and OnExitPool see the final
                // transform.
                Exit(instance);
            }
            return instance;
        }

        public GameObject GetInstance(Vector3 aPosition, Quaternion aRotation, Transform aParent = null) {
            GameObject instance = TakeInstance();
            if (instance != null) {
                instance.transform.SetParent(aParent, true);
                instance.transform.position = aPosition;
                instance.transform.rotation = aRotation;
                Exit(instance);
            }
            return instance;
        }

        public GameObject GetInstance(Vector3 aPosition, Quaternion aRotation, Vector3 aScale, Transform aParent = null) {
            GameObject instance = GetInstance(aPosition, aRotation, aParent);
            if (instance != null) {
                // Scale is set after Exit has run, so OnExitPool callbacks still see the old
                // scale.
                instance.transform.localScale = aScale;
            }
            return instance;
        }

        /// <summary>
        /// A parked instance, or a new one; null while the prefab is not loaded.
        /// </summary>
        protected virtual GameObject TakeInstance() {
            if (!IsLoaded) {
                return null;
            }
            GameObject instance;
            if (m_Available.Count > 0) {
                // The oldest parked instance is handed out first.
                instance = m_Available[0];
                m_Available.RemoveAt(0);
            } else {
                instance = CreateInstance();
            }
            m_InUse.Add(instance);
            return instance;
        }

        private static void Exit(GameObject aInstance) {
            aInstance.SetActive(true);
            // includeInactive is true, so callbacks also reach components on disabled children.
            foreach (IPoolableObject poolable in aInstance.GetComponentsInChildren<IPoolableObject>(true)) {
                poolable.OnExitPool();
            }
        }

        protected void Park(GameObject aInstance) {
            // Callbacks run while the instance is still active, before it is deactivated and
            // moved.
            foreach (IPoolableObject poolable in aInstance.GetComponentsInChildren<IPoolableObject>(true)) {
                poolable.OnEnterPool();
            }
            aInstance.SetActive(false);
            aInstance.transform.SetParent(m_Group.transform, true);
            aInstance.transform.position = m_Option.m_ParkPosition;
        }

        public void ReleaseInstance(GameObject aInstance) {
            // An instance this pool does not hold in use, including one already released, is
            // ignored.
            if (m_InUse.Remove(aInstance)) {
                Park(aInstance);
                m_Available.Add(aInstance);
            }
        }

        public bool IsOwner(GameObject aInstance) {
            return m_InUse.Contains(aInstance) || m_Available.Contains(aInstance);
        }

        public void Clear() {
            foreach (GameObject instance in m_Available) {
                // Unity destroys at the end of the frame, while the lists are emptied at once.
                // IsLoaded and m_Original stay set, so a later GetInstance creates new instances.
                UnityEngine.Object.Destroy(instance);
            }
            foreach (GameObject instance in m_InUse) {
                UnityEngine.Object.Destroy(instance);
            }
            m_Available.Clear();
            m_InUse.Clear();
        }

        public bool HasSameOption(IPoolOption aPoolOption) {
            return m_Option.Equals(aPoolOption);
        }

        public void RetreiveAllInstances() {
            // Iterates a copy because ReleaseInstance removes from m_InUse.
            foreach (GameObject instance in m_InUse.ToArray()) {
                ReleaseInstance(instance);
            }
        }

        public List<GameObject> GetAllAvailableInstance() {
            return new List<GameObject>(m_Available);
        }
    }
}
