using UnityEngine;

namespace BelmeZa.Extension.Unity {
    public static class TransformExtension {
        /// <summary>
        /// Moves the transform under a new parent, keeping its local position, rotation and scale.
        /// </summary>
        public static void ChangeParentExt(this Transform aTransform, Transform aParent) {
            aTransform.SetParent(aParent, false);
        }
    }
}
