// Stand-in for Unity's UnityEngine.Events, for running the game's scripts without the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // Listeners come in two kinds, as in Unity: persistent ones (wired in a scene; the host adds them
    // with AddPersistentListenerInternal) and runtime ones (AddListener). RemoveListener and
    // RemoveAllListeners only touch runtime listeners; Invoke calls persistent ones first.
    public abstract class UnityEventBase
    {
        internal List<Delegate> persistentCalls = new List<Delegate>();
        internal List<Delegate> runtimeCalls = new List<Delegate>();

        public void RemoveAllListeners()
        {
            runtimeCalls.Clear();
        }

        internal void AddCall(Delegate call)
        {
            if (call != null)
            {
                runtimeCalls.Add(call);
            }
        }

        internal void RemoveCall(Delegate call)
        {
            if (call != null)
            {
                runtimeCalls.RemoveAll(d => d.Equals(call));
            }
        }

        // All listeners at the moment of the call, so listeners may add or remove others while running.
        internal Delegate[] CallsSnapshot()
        {
            Delegate[] calls = new Delegate[persistentCalls.Count + runtimeCalls.Count];
            persistentCalls.CopyTo(calls, 0);
            runtimeCalls.CopyTo(calls, persistentCalls.Count);
            return calls;
        }

        internal void AddPersistentListenerInternal(Delegate call)
        {
            if (call != null)
            {
                persistentCalls.Add(call);
            }
        }

        internal int ListenerCountInternal
        {
            get { return persistentCalls.Count + runtimeCalls.Count; }
        }

        // A copy for Instantiate: same event type, persistent listeners kept, runtime listeners dropped.
        internal UnityEventBase CloneInternal()
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            copy.persistentCalls.AddRange(persistentCalls);
            return copy;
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
            foreach (Delegate call in CallsSnapshot())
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
            foreach (Delegate call in CallsSnapshot())
            {
                // A persistent listener may take no argument, as a scene can wire one.
                if (call is UnityAction action)
                {
                    action();
                }
                else
                {
                    ((UnityAction<T0>)call)(arg0);
                }
            }
        }
    }
}
