using System;
using System.Collections;
using UnityEngine;

namespace BelmeZa {
    public class DynamicCyclingPoolOption : PoolOption {
        public readonly int m_InstancesPerFrame;

        public DynamicCyclingPoolOption(Type aImplementationType, bool aAutoLoad, int aInstancesPerFrame, Vector3 aParkPosition)
            : base(aImplementationType, aAutoLoad, aParkPosition) {
            m_InstancesPerFrame = aInstancesPerFrame;
        }

        public override bool Equals(object aOther) {
            return base.Equals(aOther) && ((DynamicCyclingPoolOption)aOther).m_InstancesPerFrame == m_InstancesPerFrame;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// A pool that hands out at most CurrentCap instances at once: past the cap, the instance handed
    /// out the longest ago is taken back and handed out again. Loading creates its start quantity a
    /// few instances a frame.
    /// </summary>
    public class DynamicCyclingPool : Pool {
        private int m_CurrentCap = -1;

        public int CurrentCap {
            get { return m_CurrentCap < 0 ? m_StartQuantity : m_CurrentCap; }
            set { m_CurrentCap = value; }
        }

        protected override IEnumerator FillRoutine() {
            DynamicCyclingPoolOption option = m_Option as DynamicCyclingPoolOption;
            int perFrame = option != null && option.m_InstancesPerFrame > 0 ? option.m_InstancesPerFrame : int.MaxValue;
            int created = 0;
            while (m_Original != null && Count < m_StartQuantity) {
                m_Available.Add(CreateInstance());
                if (++created % perFrame == 0) {
                    yield return null;
                }
            }
        }

        protected override GameObject TakeInstance() {
            if (IsLoaded && m_InUse.Count > 0 && m_InUse.Count >= CurrentCap) {
                GameObject oldest = m_InUse[0];
                m_InUse.RemoveAt(0);
                Park(oldest);
                m_InUse.Add(oldest);
                return oldest;
            }
            return base.TakeInstance();
        }
    }
}
