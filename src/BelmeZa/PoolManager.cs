/*
 * Keeps named PoolGroup components that persist across scene loads, each on its own child
 * GameObject under this singleton. GetPoolGroup is the entry point: it returns the group stored
 * under a name, creating and registering it on first request. DestroyPoolGroup clears a group,
 * destroys its GameObject and frees its name for reuse. Every method reads the dictionary built in
 * Init, so Init has to run before any of them.
 */
using UnityEngine;
using System.Collections.Generic;
using BelmeZa.Logging;
using BelmeZa.Extension.Unity;

namespace BelmeZa {
    [AllalorManager]
    public class PoolManager : MonoSingleton<PoolManager> {
        private static TaggedLogger m_Logger = TaggedLogger.Get(typeof(PoolManager).ToString());

        private Dictionary<string, PoolGroup> m_PoolGroups;

        protected override void Init() {
            // DontDestroyOnLoad is applied only in play mode, so an instance created in the editor
            // is left unmarked.
            if (Application.isPlaying) {
                DontDestroyOnLoad(gameObject);
            }
            m_PoolGroups = new Dictionary<string, PoolGroup>();
        }

        protected void OnDestroy() {
            m_PoolGroups = null;
            base.OnDestroy();
        }

        private void CreateNewPoolGroup(string aPoolGroupName) {
            if (string.IsNullOrEmpty(aPoolGroupName)) {
                m_Logger.LogFormat(LogType.Warning, "{0}::CreateNewPoolGroup -- Pool group name is null or empty.", GetType());
                return;
            }

            // A duplicate name keeps the existing group; the request is only logged.
            if (m_PoolGroups.ContainsKey(aPoolGroupName)) {
                m_Logger.LogFormat(LogType.Warning, "{0}::CreateNewPoolGroup -- Pool group name [{1}] is already used.", GetType(), aPoolGroupName);
                return;
            }

            GameObject poolGroupGameObject = new GameObject(aPoolGroupName);
            // Parenting to the manager makes the group share its persistence across scenes.
            poolGroupGameObject.transform.ChangeParentExt(transform);

            PoolGroup poolGroup = poolGroupGameObject.AddComponent<PoolGroup>();
            poolGroup.Init(aPoolGroupName);
            m_PoolGroups.Add(aPoolGroupName, poolGroup);
        }

        public void DestroyPoolGroup(PoolGroup aPoolGroup) {
            if (aPoolGroup == null) {
                m_Logger.LogFormat(LogType.Warning, "{0}::DestroyPoolGroup -- Pool group is null.", GetType());
                return;
            }

            // Both overloads funnel into the name-based lookup.
            DestroyPoolGroup(aPoolGroup.Name);
        }

        public void DestroyPoolGroup(string aPoolGroupName) {
            if (string.IsNullOrEmpty(aPoolGroupName)) {
                m_Logger.LogFormat(LogType.Warning, "{0}::DestroyPoolGroup -- Pool group name is null or empty.", GetType());
                return;
            }

            if (!m_PoolGroups.ContainsKey(aPoolGroupName)) {
                m_Logger.LogFormat(LogType.Warning, "{0}::DestroyPoolGroup -- Pool group name [{1}] doesn't exist.", GetType(), aPoolGroupName);
                return;
            }

            PoolGroup poolGroup = m_PoolGroups[aPoolGroupName];
            // The group's instances are cleared before the GameObject is destroyed, because
            // Destroy only takes effect at the end of the frame.
            poolGroup.Clear();
            Destroy(poolGroup.gameObject);

            // The name is removed at once, so the same name can be registered again in this frame.
            m_PoolGroups.Remove(aPoolGroupName);
        }

        /// <summary>
        /// Return pool group, it will get it if exist, if not, it will create.
        /// </summary>
        /// <param name="aPoolGroupName"></param>
        public PoolGroup GetPoolGroup(string aPoolGroupName) {
            if (!m_PoolGroups.ContainsKey(aPoolGroupName)) {
                CreateNewPoolGroup(aPoolGroupName);
            }

            return m_PoolGroups[aPoolGroupName];
        }

        public bool HasPoolGroup(string aPoolGroupName) {
            return m_PoolGroups.ContainsKey(aPoolGroupName);
        }


    }
}
