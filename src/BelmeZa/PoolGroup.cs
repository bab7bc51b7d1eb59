/*
 * A component holding a group's pools, keyed by the object each was made from, an RData or a
 * GameObject. Each key gets at most one pool. It creates the pool type named by the option and
 * attaches base pools to itself. It loads the pools one after another, and routes get, release and
 * clear calls to the right pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BelmeZa.Logging;
using UnityEngine;

namespace BelmeZa {
    /// <summary>
    /// The pools of one group, by prefab (an RData or a game object), under the group's game object.
    /// </summary>
    public class PoolGroup : MonoBehaviour {
        private static TaggedLogger m_Logger = TaggedLogger.Get(typeof(PoolGroup).ToString());

        private readonly Dictionary<object, IPool> m_Pools = new Dictionary<object, IPool>();

        public string Name { get; private set; }

        public void Init(string aName) {
            Name = aName;
        }

        public IPool AddPool(RData aPrefabRData, int aStartQuantity, IPoolOption aPoolOption = null) {
            IPool pool = CreatePool(aPrefabRData, aPoolOption);
            if (pool != null) {
                pool.Init(aPrefabRData, aStartQuantity, aPoolOption);
            }
            return pool;
        }

        public IPool AddPool(GameObject aOriginal, int aStartQuantity, IPoolOption aPoolOption = null) {
            IPool pool = CreatePool(aOriginal, aPoolOption);
            if (pool != null) {
                pool.Init(aOriginal, aStartQuantity, aPoolOption);
            }
            return pool;
        }

        private IPool CreatePool(object aKey, IPoolOption aPoolOption) {
            // A second AddPool for the same key logs a warning and returns null; the existing pool
            // is left as it was and Init is skipped.
            if (m_Pools.ContainsKey(aKey)) {
                m_Logger.LogFormat(LogType.Warning, "{0}::AddPool -- A pool of [{1}] already exists in [{2}].", GetType(), aKey, Name);
                return null;
            }
            // The named type must have a public parameterless constructor and implement IPool, or
            // creation or the cast throws.
            Type type = aPoolOption != null ? aPoolOption.GetImplementationType() : typeof(Pool);
            IPool pool = (IPool)Activator.CreateInstance(type);
            Pool basePool = pool as Pool;
            // Only Pool subclasses get attached; other IPool implementations are not given this
            // group.
            if (basePool != null) {
                basePool.Attach(this);
            }
            m_Pools.Add(aKey, pool);
            return pool;
        }

        public bool HasPool(RData aPrefabRData) {
            return m_Pools.ContainsKey(aPrefabRData);
        }

        public bool HasPool(GameObject aOriginal) {
            return m_Pools.ContainsKey(aOriginal);
        }

        /// <summary>
        /// Loads every pool of the group, then calls back with the group.
        /// </summary>
        public Coroutine Load(Action<PoolGroup> aCallback) {
            return StartCoroutine(LoadRoutine(aCallback));
        }

        private IEnumerator LoadRoutine(Action<PoolGroup> aCallback) {
            // Iterates a copy, so pools added while this routine waits cannot break the loop;
            // those pools are not waited on.
            foreach (IPool pool in new List<IPool>(m_Pools.Values)) {
                if (!pool.IsLoaded) {
                    // Pools load one at a time, each awaited before the next; a pool already
                    // loading returns its running coroutine.
                    yield return pool.Load();
                }
            }
            if (aCallback != null) {
                aCallback(this);
            }
        }

        public GameObject GetInstance(RData aPrefabRData, Transform aParent = null) {
            IPool pool;
            // Null for an unknown key, and also from a pool whose prefab has not loaded yet.
            return m_Pools.TryGetValue(aPrefabRData, out pool) ? pool.GetInstance(aParent) : null;
        }

        public GameObject GetInstance(GameObject aOriginal, Transform aParent = null) {
            IPool pool;
            return m_Pools.TryGetValue(aOriginal, out pool) ? pool.GetInstance(aParent) : null;
        }

        /// <summary>
        /// Gives the instance back to the pool that owns it.
        /// </summary>
        public void ReleaseInstance(GameObject aInstance) {
            // Asks each pool in turn; an instance that no pool owns is ignored.
            foreach (IPool pool in m_Pools.Values) {
                if (pool.IsOwner(aInstance)) {
                    pool.ReleaseInstance(aInstance);
                    return;
                }
            }
        }

        public void Clear() {
            foreach (IPool pool in m_Pools.Values) {
                pool.Clear();
            }
            // Emptied after clearing, so the same keys can be given new pools.
            m_Pools.Clear();
        }
    }
}
