// Stand-in for Unity's UnityEngine.Events, for running the game's scripts without the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // The listeners added with AddListener; Invoke calls them in the order they were added, from a
    // copy of the list, so listeners may add or remove others while running.
    public abstract class UnityEventBase
    {
        internal List<Delegate> calls = new List<Delegate>();

        public void RemoveAllListeners()
        {
            calls.Clear();
        }

        internal void AddCall(Delegate call)
        {
            if (call != null)
            {
                calls.Add(call);
            }
        }

        internal void RemoveCall(Delegate call)
        {
            if (call != null)
            {
                calls.RemoveAll(d => d.Equals(call));
            }
        }

        // A copy for Instantiate: same event type, and no listeners, as added ones are not saved
        // with the object.
        internal UnityEventBase CloneInternal()
        {
            return (UnityEventBase)Activator.CreateInstance(GetType(), true);
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveCall(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in calls.ToArray())
            {
                ((UnityAction)call)();
            }
        }
    }

    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in calls.ToArray())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}
