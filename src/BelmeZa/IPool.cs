using BelmeZa.Logging;
using UnityEngine;

namespace BelmeZa {
    /// <summary>
    /// Pool contract: an instance comes from GetInstance and goes back through ReleaseInstance on
    /// the pool that owns it.
    /// </summary>
    public interface IPool {

        /// <summary>
        /// Check if the pool is loaded. It means prefab have been loaded in case of using RData.
        /// </summary>
        bool IsLoaded {
            // For pools built from a GameObject there is nothing to load; for RData pools this
            // stays false until Load has finished.
            get;
        }

        /// <summary>
        /// Initializes the pool.
        /// </summary>
        /// <param name="aPrefabRData">Prefab RData.</param>
        /// <param name="aStartQuantity">Start quantity.</param>
        /// <param name="aPoolOption">Option.</param>
        void Init(RData aPrefabRData, int aStartQuantity, IPoolOption aPoolOption);

        /// <summary>
        /// Initializes the pool.
        /// </summary>
        /// <param name="aOriginal">Original.</param>
        /// <param name="aStartQuantity">Start quantity.</param>
        /// <param name="aPoolOption">Option.</param>
        void Init(GameObject aOriginal, int aStartQuantity, IPoolOption aPoolOption);

        /// <summary>
        /// Load content of the pool (like prefab with RData)
        /// </summary>
        Coroutine Load();

        /// <summary>
        /// Returns a retrieved instance from the pool.
        /// </summary>
        /// <param name="aParent">The parent of the instance.</param>
        GameObject GetInstance(Transform aParent = null);

        /// <summary>
        /// Returns a retrieved instance from the pool.
        /// </summary>
        /// <param name="aResetScaleAndRotation">If set to <c>true</c> this is reset equal to transform prefab.</param>
        /// <param name="aParent">The parent of the instance.</param>
        GameObject GetInstance(bool aResetScaleAndRotation, Transform aParent = null);

        /// <summary>
        /// Returns a retrieved instance from the pool.
        /// </summary>
        /// <param name="aPosition">The position of the instance.</param>
        /// <param name="aRotation">The rotation of the instance.</param>
        /// <param name="aParent">The parent of the instance.</param>
        GameObject GetInstance(Vector3 aPosition, Quaternion aRotation, Transform aParent = null);

        /// <summary>
        /// Returns a retrieved instance from the pool.
        /// </summary>
        /// <param name="aPosition">The position of the instance.</param>
        /// <param name="aRotation">The rotation of the instance.</param>
        /// <param name="aScale">The scale of the instance.</param>
        /// <param name="aParent">The parent of the instance.</param>
        GameObject GetInstance(Vector3 aPosition, Quaternion aRotation, Vector3 aScale, Transform aParent = null);

        /// <summary>
        /// Releases the instance.
        /// </summary>
        /// <param name="aInstance">The instance to release.</param>
        void ReleaseInstance(GameObject aInstance);

        /// <summary>
        /// isn't an owner of the aInstance, means has been considered as destroyed.
        /// </summary>
        /// <param name="aInstance">The instance to tests.</param>
        bool IsOwner(GameObject aInstance);

        /// <summary>
        /// Clear all instances from the pool (available or unavailable)
        /// </summary>
        void Clear();

        /// <summary>
        /// Determines if the pool has the same option as the one passed.
        /// </summary>
        /// <returns><c>true</c> if has same option; otherwise, <c>false</c>.</returns>
        /// <param name="aPoolOption">Pool option.</param>
        bool HasSameOption(IPoolOption aPoolOption);

        /// <summary>
        /// Releases all instances from the pool.
        /// </summary>
        void RetreiveAllInstances();
    }
}
