// Stand-in for Unity's engine API: GameObject (components, activation, tag/layer, scene membership).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static bool loadingAsset;
        internal readonly List<Component> components = new List<Component>();
        internal readonly RectTransform tr;
        internal bool activeSelfField = true, asset;
        internal Scene sceneField;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }
        public GameObject(string name)
        {
            this.name = name;
            asset = loadingAsset;
            sceneField = SceneManager.SceneForNew;
            // Every GameObject gets a RectTransform here. In Unity a plain GameObject gets a
            // Transform, and a RectTransform only on UI objects.
            tr = new RectTransform();
            Attach(tr);
            if (!asset) Lifecycle.Objects.Add(this);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        /// <summary>
        /// The setter takes any string, unlike Unity, which throws when the tag is not defined in
        /// the Tag Manager. The layer setter below also takes any int, where Unity only accepts 0
        /// to 31.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => !destroyed && ActiveChain(out var root) && !root.asset;
        public Scene scene => tr.root.gameObject.sceneField;
        public bool CompareTag(string t) => tag == t;

        internal bool ActiveChain(out GameObject root)
        {
            root = this;
            for (Transform t = tr; t != null; t = t.parentField)
            {
                root = t.go;
                if (!t.go.activeSelfField) return false;
            }
            return true;
        }

        public void SetActive(bool value)
        {
            if (activeSelfField == value || destroyed) return;
            activeSelfField = value;
            Lifecycle.RefreshTree(this);
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            c.OnAdded();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return tr;
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: " + type + " is not a concrete Component type");
                return null;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb) Lifecycle.Refresh(mb);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in components) if (c is T t) l.Add(t); return l.ToArray(); }
        public Component[] GetComponents(Type type) => components.FindAll(type.IsInstanceOfType).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { var l = Collect<T>(includeInactive, true); return l.Count > 0 ? l[0] : default; }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            Array.Find(GetComponentsInChildren<Component>(includeInactive), type.IsInstanceOfType);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Collect<T>(includeInactive, false).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); result.AddRange(Collect<T>(includeInactive, false)); }

        List<T> Collect<T>(bool includeInactive, bool first)
        {
            var list = new List<T>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.ActiveChain(out _)) return;
                foreach (var c in g.components) if (c is T t) { list.Add(t); if (first) return; }
                foreach (var child in g.tr.children.ToArray()) { if (first && list.Count > 0) return; Walk(child.go); }
            }
            Walk(this);
            return list;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = tr; t != null; t = t.parentField)
                if (t.go.ActiveChain(out _)) { var c = t.go.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
    }
}
