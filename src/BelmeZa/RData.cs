using System;
using UnityEngine;

namespace BelmeZa {
    /// <summary>
    /// A reference to a resource by its name and path; target is the resource itself, given by the
    /// engine's Resources.
    /// </summary>
    [Serializable]
    public class RData {
        public string name = string.Empty;
        public string path = string.Empty;

        public UnityEngine.Object target {
            get { return Resources.Load(path); }
        }

        public override bool Equals(object aOther) {
            RData other = aOther as RData;
            return other != null && other.path == path;
        }

        public override int GetHashCode() {
            return path.GetHashCode();
        }

        public override string ToString() {
            return name + " (" + path + ")";
        }
    }
}
