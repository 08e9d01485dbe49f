// Stand-in for Unity's UnityEngine.Events: UnityAction and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<Delegate> listeners = new List<Delegate>();
        /// <summary>The calls a scene wires in the inspector (host: UnityHost.Engine.Wire); a clone keeps them, aimed at its own copies.</summary>
        internal List<PersistentCall> persistent = new List<PersistentCall>();
        public void RemoveAllListeners() => listeners.Clear();
        /// <summary>
        /// Persistent calls here pass the event's value, one object or nothing. Unity's inspector
        /// calls can also pass a fixed int, float, string or bool.
        /// </summary>
        internal void CallPersistent(object[] args)
        {
            foreach (var c in persistent.ToArray())
                if (c.target) UnityHost.Engine.Call(c.target, c.method, c.passValue ? args : c.argument ? new object[] { c.argument } : null);
        }
    }

    internal class PersistentCall { public Object target; public string method; public bool passValue; public Object argument; }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { CallPersistent(null); foreach (UnityAction l in listeners.ToArray()) l(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { CallPersistent(new object[] { arg0 }); foreach (UnityAction<T0> l in listeners.ToArray()) l(arg0); }
    }
}
