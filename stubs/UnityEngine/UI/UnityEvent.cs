// Stand-in for UnityEngine.Events (UnityEvent, UnityAction) of the Unity engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Listeners added at run time are not serialized, so a clone starts without them, as in Unity.
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> listeners;

        private List<Delegate> List => listeners ?? (listeners = new List<Delegate>());

        protected void AddDelegate(Delegate d)
        {
            if (d != null) List.Add(d);
        }

        protected void RemoveDelegate(Delegate d)
        {
            if (d == null) return;
            int i = List.LastIndexOf(d);
            if (i >= 0) List.RemoveAt(i);
        }

        protected Delegate[] Snapshot()
        {
            return List.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);

        public void RemoveListener(UnityAction call) => RemoveDelegate(call);

        public void Invoke()
        {
            foreach (Delegate d in Snapshot()) ((UnityAction)d)();
        }
    }
}
