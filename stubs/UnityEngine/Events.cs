// Stand-in for the Unity engine: UnityEvent, UnityEvent<T0> and UnityAction (runtime listeners only).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are not serialized, so an Instantiate'd copy starts without them, as in Unity.
        [NonSerialized] internal List<Delegate> m_Calls = new List<Delegate>();

        internal void Add(Delegate d) { m_Calls.Add(d); }
        internal void Remove(Delegate d) { m_Calls.Remove(d); }

        public void RemoveAllListeners() { m_Calls.Clear(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }

        public void Invoke()
        {
            foreach (Delegate d in m_Calls.ToArray()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in m_Calls.ToArray()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
