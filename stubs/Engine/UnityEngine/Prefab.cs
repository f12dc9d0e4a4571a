// Stand-in for Unity's engine API: prefab assets. Builds a template GameObject (kept out of the scene, never awoken) from a small text file.
//
// Prefab file (Resources/<path>.prefab): one directive a line; blank lines and lines starting with '#' are ignored. A <path> names an
// object relative to the prefab root by GameObject names joined with '/'; "." is the root itself (named after the file).
//   <path>: <Type>[, <Type>...]      components on the object at <path> (objects along the path are created). A type is a full name
//                                    (Studio.BC.BCLoginView, UnityEngine.UI.Button) or a simple name that is unique among components.
//   inactive <path>                  the object starts inactive in every instance
//   tag <path> <tag>                 GameObject.tag (e.g. Fish)
//   layer <path> <name|number>       GameObject.layer (names as LayerMask.NameToLayer)
//   size <path> <field> <N>          the array/list field <field> of a component on <path> gets N children <field>_0 .. <field>_N-1
//   set <path> <member> <value>      a field or property of the first component on <path> that has it (<member> may be Type.member).
//                                    <value> is the rest of the line: text ("..." quotes optional; "" is empty), number, true/false,
//                                    enum name, x,y[,z] vector, #RRGGBB[AA] color; for a GameObject/Component member the path of an
//                                    object in this prefab, or @<resource path> of another prefab (e.g. an item template); for an
//                                    array/list of them, the paths separated by ',' (an inspector list of objects placed anywhere);
//                                    null leaves a GameObject/Component member empty (set after the automatic filling)
//   <path> -> <Method>               Button.onClick wiring: the Button at <path> (added if missing) calls <Method>() on the first
//                                    component of the root that has such a method, else of the nearest object from <path> up that
//                                    has one (a seat's own component); kept by Instantiate (like a persistent call)
// Inspector references: after the components and the reference 'set's, every public or [SerializeField] field (not [HideInInspector])
// of a game component whose type is GameObject or a concrete Component type (Graphic -> Image, Selectable -> Button,
// Collider -> BoxCollider) and that is still null gets a child GameObject named after the field (an existing child of that
// name is used) holding that component; game components made so are filled the same way unless their type is already on the path.
// Art fields (Sprite, AudioClip, Material, Texture2D, ... but not TextAsset) get a blank placeholder named after the field.
// Array/list fields of such types get the 'size' elements (else stay empty); other null strings/arrays/lists become ""/empty.
// Then inactive/tag/layer, value 'set's and wirings are applied, so they may name the filled children.
// Example, MessageBox.prefab:
//   .: Studio.BC.BCMessageBox
//   Panel/Message: UnityEngine.UI.Text
//   set . MessageText Panel/Message
//   set Panel/Message text Hello
//   size . Buttons 2
//   CloseButton -> OnClickClose
//   inactive Panel
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
    static class Prefab
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly Engine = typeof(Object).Assembly;
        static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        internal static GameObject Load(string file, string name)
        {
            var lines = File.ReadAllLines(file);
            return AsAsset(() =>
            {
                var root = new GameObject(name);
                var sizes = new Dictionary<string, int>();
                var later = new List<(int line, string text)>();
                for (int i = 0; i < lines.Length; i++)
                {
                    var l = lines[i].Trim();
                    if (l.Length == 0 || l.StartsWith("#")) continue;
                    Try(file, i, () =>
                    {
                        var p = l.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        if (p[0] == "size") sizes[Norm(p[1]) + "|" + p[2]] = int.Parse(p[3]);
                        else if (p[0] is "inactive" or "tag" or "layer" or "set" || l.Contains("->")) later.Add((i, l));
                        else if (l.Contains(':'))
                        {
                            var go = Ensure(root, l.Substring(0, l.IndexOf(':')).Trim());
                            foreach (var tn in l.Substring(l.IndexOf(':') + 1).Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                var t = FindType(tn);
                                if (go.GetComponent(t) == null) go.AddComponent(t);
                            }
                        }
                        else throw new FormatException("unknown directive");
                    });
                }
                var done = new HashSet<int>();
                foreach (var (i, l) in later) if (l.StartsWith("set ")) Try(file, i, () => { if (Set(root, l, true)) done.Add(i); });
                Fill(root, sizes);
                foreach (var (i, l) in later) if (!done.Contains(i)) Try(file, i, () => Apply(root, l));
                return root;
            });
        }

        internal static Component FromComponent(Type type, string name) => AsAsset(() =>
        {
            var root = new GameObject(name);
            root.AddComponent(type);
            Fill(root, new Dictionary<string, int>());
            return root;
        }).GetComponent(type);

        static GameObject AsAsset(Func<GameObject> build)
        {
            bool prev = GameObject.loadingAsset;
            GameObject.loadingAsset = true;
            try { return build(); } finally { GameObject.loadingAsset = prev; }
        }

        static void Try(string file, int line, Action a)
        {
            try { a(); }
            catch (Exception e) when (!(e is InvalidDataException)) { throw new InvalidDataException(file + ":" + (line + 1) + ": " + e.Message, e); }
        }

        static string Norm(string path) { path = path.Trim().Trim('/'); return path == "." ? "" : path; }

        static GameObject Resolve(GameObject root, string path)
        {
            var p = Norm(path);
            var t = p.Length == 0 ? root.tr : root.tr.Find(p);
            return t != null ? t.gameObject : throw new FormatException("no object at path '" + path + "'");
        }

        static GameObject Ensure(GameObject root, string path)
        {
            var go = root;
            foreach (var seg in Norm(path).Split('/', StringSplitOptions.RemoveEmptyEntries))
                go = go.tr.Find(seg)?.gameObject ?? Child(go, seg);
            return go;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.tr.Attach(parent.tr, false);
            return go;
        }

        static string PathOf(GameObject root, GameObject go)
        {
            var s = "";
            for (Transform t = go.tr; t != null && t != root.tr; t = t.parentField) s = s.Length == 0 ? t.name : t.name + "/" + s;
            return s;
        }

        static void Apply(GameObject root, string line)
        {
            var p = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (p[0])
            {
                case "inactive": Resolve(root, p[1]).activeSelfField = false; return;
                case "tag": Resolve(root, p[1]).tag = p[2]; return;
                case "layer": Resolve(root, p[1]).layer = int.TryParse(p[2], out var n) ? n : LayerMask.NameToLayer(string.Join(" ", p, 2, p.Length - 2)); return;
                case "set": Set(root, line, false); return;
            }
            var arrow = line.IndexOf("->");
            var go = Resolve(root, line.Substring(0, arrow));
            var method = line.Substring(arrow + 2).Trim();
            // the root first, else the nearest object from the button up (a seat's own component)
            var owners = new List<GameObject> { root };
            for (Transform o = go.tr; o != null && o != root.tr; o = o.parentField) owners.Add(o.gameObject);
            foreach (var owner in owners)
                foreach (var c in owner.components)
                    for (var t = c.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                    {
                        var m = t.GetMethod(method, All, null, Type.EmptyTypes, null);
                        if (m == null) continue;
                        (go.GetComponent<Button>() ?? go.AddComponent<Button>()).onClick.AddPersistent(c, m);
                        return;
                    }
            throw new FormatException("no component of the root or above " + line.Substring(0, arrow).Trim() + " has a method " + method + "()");
        }

        // set <path> <member> <value>; with refsOnly, applies only members of GameObject/Component type and says whether it did.
        static bool Set(GameObject root, string line, bool refsOnly)
        {
            var p = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length < 3) throw new FormatException("set <path> <member> <value>");
            var value = p.Length > 3 ? p[3].Trim() : "";
            var member = p[2];
            Type only = null;
            if (member.Contains('.')) { only = FindType(member.Substring(0, member.LastIndexOf('.'))); member = member.Substring(member.LastIndexOf('.') + 1); }
            var go = root.tr.Find(Norm(p[1]))?.gameObject;
            if (go == null) return refsOnly ? false : throw new FormatException("no object at path '" + p[1] + "'");
            foreach (var c in go.components)
            {
                if (only != null && !only.IsInstanceOfType(c)) continue;
                for (var t = c.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                {
                    var f = t.GetField(member, All);
                    var prop = f == null ? t.GetProperty(member, All) : null;
                    if (f == null && (prop == null || !prop.CanWrite)) continue;
                    var mt = f?.FieldType ?? prop.PropertyType;
                    bool isRef = typeof(Object).IsAssignableFrom(mt);
                    if (refsOnly && !isRef) return false;
                    object v;
                    if (isRef && value == "null") { if (refsOnly) return false; v = null; }   // an inspector reference left empty
                    else try { v = Parse(root, value, mt); }
                    catch (FormatException) when (refsOnly) { return false; }
                    if (f != null) f.SetValue(c, v); else prop.SetValue(c, v);
                    return true;
                }
            }
            return refsOnly ? false : throw new FormatException("no component on '" + p[1] + "' has a member " + p[2]);
        }

        static object Parse(GameObject root, string s, Type t)
        {
            var inv = CultureInfo.InvariantCulture;
            if (t == typeof(string)) return s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t.IsPrimitive) return Convert.ChangeType(s, t, inv);
            if (t == typeof(Vector2) || t == typeof(Vector3))
            {
                var v = Array.ConvertAll(s.Split(','), x => float.Parse(x, inv));
                return t == typeof(Vector2) ? new Vector2(v[0], v[1]) : new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0);
            }
            if (t == typeof(Color)) return ColorUtility.TryParseHtmlString(s, out var col) ? col : throw new FormatException("bad color " + s);
            if (s.StartsWith("@")) return Resources.Load(s.Substring(1), t) ?? throw new FormatException("no resource " + s);
            if (t == typeof(GameObject)) return Resolve(root, s);
            if (typeof(Component).IsAssignableFrom(t)) { var go = Resolve(root, s); return go.GetComponent(t) ?? go.AddComponent(Concrete(t)); }
            var et = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
            if (et != null && (et == typeof(GameObject) || typeof(Component).IsAssignableFrom(et)))
            {
                var paths = s.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                var items = Array.CreateInstance(et, paths.Length);
                for (int i = 0; i < paths.Length; i++) items.SetValue(Parse(root, paths[i], et), i);
                return t.IsArray ? items : Activator.CreateInstance(t, items);
            }
            throw new FormatException("cannot set a value of type " + t.Name);
        }

        static Type Concrete(Type t) =>
            !t.IsAbstract ? t : t == typeof(Graphic) || t == typeof(MaskableGraphic) ? typeof(Image) : t == typeof(Selectable) ? typeof(Button) : t == typeof(Collider) ? typeof(BoxCollider) : null;

        static bool IsRef(Type t) => t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && Concrete(t) != null || IsArt(t);
        static bool IsArt(Type t) => typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject) && t != typeof(TextAsset) && !t.IsAbstract;

        static void Fill(GameObject root, Dictionary<string, int> sizes)
        {
            foreach (var c in root.GetComponentsInChildren<Component>(true))
                if (c.GetType().Assembly != Engine) FillComponent(root, c, new List<Type> { c.GetType() }, sizes);
        }

        static void FillComponent(GameObject root, Component c, List<Type> path, Dictionary<string, int> sizes)
        {
            for (var t = c.GetType(); t != null && t.Assembly != Engine; t = t.BaseType)
                foreach (var f in t.GetFields(All))
                {
                    if (!Cloner.IsSerialized(f) || f.IsDefined(typeof(HideInInspector), true)) continue;
                    var ft = f.FieldType;
                    var v = f.GetValue(c);
                    var et = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                    if (IsRef(ft))
                    {
                        if (v is Object o && o != null) continue;
                        // Each unassigned reference gets a generated child object holding the
                        // field's component, so it is never left null. For an abstract type, the
                        // component added is the concrete one Concrete picks, such as Image for
                        // Graphic. A Unity prefab instead keeps an unassigned serialized reference
                        // null.
                        f.SetValue(c, Make(root, c.gameObject, f.Name, ft, path, sizes));
                    }
                    else if (et != null && IsRef(et))
                    {
                        if (v is ICollection col && col.Count > 0) continue;
                        sizes.TryGetValue(PathOf(root, c.gameObject) + "|" + f.Name, out var n);
                        var items = Array.CreateInstance(et, n);
                        // Each entry of a reference array or list is a generated child, never a
                        // null entry as an unassigned slot of a Unity inspector list would be.
                        for (int i = 0; i < n; i++) items.SetValue(Make(root, c.gameObject, f.Name + "_" + i, et, path, sizes), i);
                        f.SetValue(c, ft.IsArray ? items : Activator.CreateInstance(ft, items));
                    }
                    else if (v == null)
                    {
                        if (ft == typeof(string)) f.SetValue(c, "");
                        else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(et, 0));
                        else if (!typeof(Object).IsAssignableFrom(ft))
                            try { f.SetValue(c, Activator.CreateInstance(ft, true)); } catch { }
                    }
                }
        }

        static object Make(GameObject root, GameObject parent, string name, Type type, List<Type> path, Dictionary<string, int> sizes)
        {
            // An asset field such as a Sprite or AudioClip gets a blank instance named after the
            // field. Unity leaves an unassigned asset field null.
            if (IsArt(type)) { var art = (Object)Activator.CreateInstance(type, true); art.name = name; return art; }
            var child = parent.tr.Find(name)?.gameObject ?? Child(parent, name);
            if (type == typeof(GameObject)) return child;
            var comp = child.GetComponent(type) ?? child.AddComponent(Concrete(type));
            var ct = comp.GetType();
            if (ct.Assembly != Engine && !path.Contains(ct))
                FillComponent(root, comp, new List<Type>(path) { ct }, sizes);
            return comp;
        }

        internal static Type FindType(string name)
        {
            if (Types.TryGetValue(name, out var hit)) return hit;
            for (int attempt = 0; attempt < 2; attempt++)
            {
                if (attempt == 1) LoadReferencedAssemblies();
                var simple = new List<Type>();
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var an = asm.GetName().Name;
                    if (an.StartsWith("System") || an.StartsWith("Microsoft") || an == "netstandard" || an == "mscorlib") continue;
                    var t = asm.GetType(name);
                    if (t != null && typeof(Component).IsAssignableFrom(t)) return Types[name] = t;
                    if (name.Contains('.')) continue;
                    Type[] all;
                    try { all = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { all = Array.FindAll(e.Types, x => x != null); }
                    foreach (var x in all) if (x.Name == name && typeof(Component).IsAssignableFrom(x)) simple.Add(x);
                }
                if (simple.Count == 1) return Types[name] = simple[0];
                if (simple.Count > 1) throw new FormatException("ambiguous type " + name + ": " + string.Join(", ", simple.ConvertAll(x => x.FullName)));
            }
            throw new FormatException("unknown component type " + name);
        }

        static void LoadReferencedAssemblies()
        {
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            foreach (var a in queue) seen.Add(a.GetName().Name);
            while (queue.Count > 0)
                foreach (var r in queue.Dequeue().GetReferencedAssemblies())
                    if (seen.Add(r.Name)) try { queue.Enqueue(Assembly.Load(r)); } catch { }
        }
    }
}
