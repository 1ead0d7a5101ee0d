// Stand-in for the Unity engine: UnityEngine.Events (UnityEvent, UnityEvent<T0> and their actions).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only listeners added from code are kept; unlike Unity's events there are no persistent
        /// calls set up in the Inspector, so Invoke calls just these.
        /// </summary>
        private readonly List<Delegate> calls = new List<Delegate>();

        internal void Add(Delegate call) => calls.Add(call);
        internal void Remove(Delegate call) => calls.RemoveAll(c => c.Equals(call));
        // A copy, so listeners added while invoking wait for the next Invoke.
        internal Delegate[] Snapshot() => calls.ToArray();
        public void RemoveAllListeners() => calls.Clear();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (Delegate call in Snapshot()) ((UnityAction)call)();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Snapshot()) ((UnityAction<T0>)call)(arg0);
        }
    }
}
