// Stand-in for the game engine (UnityEngine): coroutines and the yield instructions the engine
// waits on (null for one frame, WaitForSeconds, another Coroutine, a nested IEnumerator, ...).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float aSeconds) { m_Seconds = aSeconds; }
    }

    /// <summary>
    /// Here it derives from YieldInstruction and is timed by Coroutine.IsReady, whereas Unity's
    /// WaitForSecondsRealtime is a CustomYieldInstruction driven by keepWaiting.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSecondsRealtime(float aSeconds) { m_Seconds = aSeconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> aPredicate) { m_Predicate = aPredicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> aPredicate) { m_Predicate = aPredicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Only 0 or 1 in this stub, unlike Unity, which reports intermediate progress while the
        /// operation runs.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public bool allowSceneActivation { get; set; } = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly string m_MethodName;
        internal bool m_Done;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        int m_WaitFrame;
        float m_WaitUntil;
        float m_WaitUntilRealtime;

        internal Coroutine(MonoBehaviour aOwner, IEnumerator aRoutine, string aMethodName)
        {
            m_Owner = aOwner;
            m_Root = aRoutine;
            m_MethodName = aMethodName;
            m_Stack.Push(aRoutine);
        }

        internal object Current { get; private set; }

        internal bool IsReady()
        {
            if (Time.frameCount < m_WaitFrame) return false;
            object current = Current;
            if (current is WaitForSeconds) return Time.time >= m_WaitUntil;
            if (current is WaitForSecondsRealtime) return Time.realtimeSinceStartup >= m_WaitUntilRealtime;
            if (current is WaitForEndOfFrame) return false;
            Coroutine nested = current as Coroutine;
            if (nested != null) return nested.m_Done;
            AsyncOperation operation = current as AsyncOperation;
            if (operation != null) return operation.isDone;
            return true;
        }

        /// <summary>Runs the routine up to its next yield; a yielded IEnumerator runs nested in place.</summary>
        internal void Step()
        {
            while (!m_Done)
            {
                IEnumerator top = m_Stack.Peek();
                if (!top.MoveNext())
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) Finish();
                    continue;
                }
                object current = top.Current;
                IEnumerator nested = current as IEnumerator;
                if (nested != null && !(current is CustomYieldInstruction && !((CustomYieldInstruction)current).keepWaiting))
                {
                    m_Stack.Push(nested);
                    continue;
                }
                Current = current;
                m_WaitFrame = Time.frameCount + 1;
                WaitForSeconds seconds = current as WaitForSeconds;
                if (seconds != null) m_WaitUntil = Time.time + seconds.m_Seconds;
                WaitForSecondsRealtime realtime = current as WaitForSecondsRealtime;
                if (realtime != null) m_WaitUntilRealtime = Time.realtimeSinceStartup + realtime.m_Seconds;
                if (current is WaitForEndOfFrame) m_WaitFrame = Time.frameCount;
                return;
            }
        }

        void Finish()
        {
            m_Done = true;
            Engine.s_Coroutines.Remove(this);
        }
    }
}
