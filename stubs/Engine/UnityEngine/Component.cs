// Stand-in for Unity's engine API: Component, Behaviour and MonoBehaviour (coroutine starters; messages are sent by Lifecycle/Loop).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.tr;
        public override string name { get => go?.name ?? ""; set { if (go != null) go.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.tag == t;

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public Component[] GetComponents(Type type) => go.GetComponents(type);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => go.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => go.GetComponentsInChildren(includeInactive, result);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();

        internal virtual void OnAdded() { }
        internal virtual void OnCloned() { }
        internal virtual void ResetForClone(Component source) { go = null; }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true, awoken, live, started;
        public bool enabled
        {
            get => enabledField;
            set { if (enabledField == value) return; enabledField = value; if (this is MonoBehaviour mb) Lifecycle.Refresh(mb); }
        }
        public bool isActiveAndEnabled => enabledField && go != null && go.activeInHierarchy;

        internal override void ResetForClone(Component source)
        {
            base.ResetForClone(source);
            enabledField = ((Behaviour)source).enabledField;
            awoken = live = started = false;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal override void OnAdded() { if (!go.asset) Lifecycle.Behaviours.Add(this); }

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = null;
            for (var t = GetType(); t != null && m == null; t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == methodName && typeof(IEnumerator).IsAssignableFrom(mi.ReturnType) && mi.GetParameters().Length == (value == null ? 0 : 1)) { m = mi; break; }
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, value == null ? null : new[] { value }, null);
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(c => c == routine);
        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(c => c.owner == this && c.routine == routine);
        public void StopCoroutine(string methodName) => Coroutines.Stop(c => c.owner == this && c.method == methodName);
        public void StopAllCoroutines() => Coroutines.Stop(c => c.owner == this);
    }
}
