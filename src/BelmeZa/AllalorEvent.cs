/*
 * Event fields whose listeners can be tied to a Unity object owner. Register stores each listener
 * with its optional owner. Before every Invoke, Listeners() drops entries whose owner has been
 * destroyed. The remaining listeners are then called in registration order. FrimaEvent and
 * MobsEvent add nothing to the arities they derive from.
 */
using System;
using System.Collections.Generic;

namespace BelmeZa
{
    /// <summary>
    /// An event field of a component: listeners registered with an owner are dropped once that
    /// owner is destroyed.
    /// </summary>
    [Serializable]
    public abstract class AllalorEventBase<TAction> where TAction : Delegate
    {
        /// <summary>
        /// A list, not a set: a listener registered twice stays in twice and is called twice.
        /// </summary>
        private readonly List<KeyValuePair<TAction, UnityEngine.Object>> m_Listeners = new List<KeyValuePair<TAction, UnityEngine.Object>>();

        public void Register(TAction aListener, UnityEngine.Object aOwner = null)
        {
            m_Listeners.Add(new KeyValuePair<TAction, UnityEngine.Object>(aListener, aOwner));
        }

        public void Unregister(TAction aListener)
        {
            // Removes every registration matching the delegate, whatever owner it was registered
            // with.
            m_Listeners.RemoveAll(l => l.Key == aListener);
        }

        /// <summary>
        /// The listeners to call now, in their order.
        /// </summary>
        protected List<TAction> Listeners()
        {
            // A destroyed Unity object compares equal to null through its overloaded ==, while
            // ReferenceEquals still sees the reference. So only entries with a real owner that has
            // been destroyed are dropped; listeners registered with no owner are kept until
            // unregistered.
            m_Listeners.RemoveAll(l => !ReferenceEquals(l.Value, null) && l.Value == null);
            // Returns a new list, so listeners that register or unregister during Invoke do not
            // disturb the loop in progress.
            return m_Listeners.ConvertAll(l => l.Key);
        }
    }

    [Serializable]
    public class AllalorEvent : AllalorEventBase<Action>
    {
        public void Invoke()
        {
            foreach (Action listener in Listeners())
            {
                listener();
            }
        }
    }

    [Serializable]
    public class AllalorEvent<T> : AllalorEventBase<Action<T>>
    {
        public void Invoke(T aArg)
        {
            foreach (Action<T> listener in Listeners())
            {
                listener(aArg);
            }
        }
    }

    [Serializable]
    public class AllalorEvent<T1, T2> : AllalorEventBase<Action<T1, T2>>
    {
        public void Invoke(T1 aArg1, T2 aArg2)
        {
            foreach (Action<T1, T2> listener in Listeners())
            {
                listener(aArg1, aArg2);
            }
        }
    }

    [Serializable]
    public class FrimaEvent : AllalorEvent
    {
    }

    [Serializable]
    public class MobsEvent : AllalorEvent
    {
    }

    [Serializable]
    public class MobsEvent<T> : AllalorEvent<T>
    {
    }
}
