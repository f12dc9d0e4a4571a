// Stand-in for Unity's engine API: UnityEngine.Events (UnityEvent, UnityEvent<T...>, UnityAction; persistent calls wired by prefab files).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<(Object target, MethodInfo method)> persistent = new List<(Object, MethodInfo)>();
        internal List<Delegate> calls = new List<Delegate>();

        public void RemoveAllListeners() => calls.Clear();
        public int GetPersistentEventCount() => persistent.Count;
        public string GetPersistentMethodName(int index) => persistent[index].method.Name;
        internal void AddPersistent(Object target, MethodInfo method) => persistent.Add((target, method));
        protected void Add(Delegate d) { if (d != null) calls.Add(d); }
        protected void Remove(Delegate d) => calls.Remove(d);

        protected Delegate[] Prepare(params object[] args)
        {
            foreach (var (target, method) in persistent.ToArray())
                if (target != null)
                    method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : args, null);
            return calls.ToArray();
        }

        internal UnityEventBase CloneFor(IDictionary<object, object> map)
        {
            var e = (UnityEventBase)MemberwiseClone();
            e.calls = new List<Delegate>();
            e.persistent = persistent.ConvertAll(p => (map.TryGetValue(p.target, out var t) ? (Object)t : p.target, p.method));
            return e;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction d in Prepare()) d(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> d in Prepare(arg0)) d(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> d in Prepare(arg0, arg1)) d(arg0, arg1); }
    }
}
