// Stand-in for Unity's engine API: Resources and TextAsset. Files under Resources.Root: <path>.json|.txt|.bytes|.xml|.csv give TextAssets,
// <path>.prefab gives a GameObject template (see Prefab.cs); art types (Sprite, AudioClip, Texture2D, ...) are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public byte[] bytes => data;
        public string text => new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF');
        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly string[] TextExtensions = { ".json", ".txt", ".bytes", ".xml", ".csv" };
        static string root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<string, Object> Cache = new Dictionary<string, Object>();
        static Dictionary<string, string> index;

        public static string Root { get => root; set { root = value; ClearCache(); } }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance;
            var key = type.FullName + "|" + path;
            if (Cache.TryGetValue(key, out var hit) && hit != null) return hit;
            Object result = null;
            string file;
            if ((type == typeof(Object) || type == typeof(TextAsset)) && (file = FindFile(path, TextExtensions)) != null)
                result = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            else if ((type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) && (file = FindFile(path, ".prefab")) != null)
            {
                var gkey = typeof(GameObject).FullName + "|" + path;
                if (!(Cache.TryGetValue(gkey, out var template) && template != null)) Cache[gkey] = template = Prefab.Load(file, Path.GetFileName(path));
                result = type == typeof(Object) || type == typeof(GameObject) ? template : ((GameObject)template).GetComponent(type);
            }
            else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                result = Prefab.FromComponent(type, Path.GetFileName(path));
            else if (type != typeof(Object) && type != typeof(TextAsset) && type != typeof(GameObject) && !type.IsAbstract && typeof(Object).IsAssignableFrom(type))
            {
                result = (Object)Activator.CreateInstance(type, true);
                result.name = Path.GetFileName(path);
            }
            if (result != null) Cache[key] = result;
            return result;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The load runs synchronously, so the request is already complete when it is returned,
            // whereas Unity finishes an async load on a later frame.
            var r = new ResourceRequest { assetField = Load(path, type) };
            r.Complete();
            return r;
        }

        public static T[] LoadAll<T>(string path) where T : Object => Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o);
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type type)
        {
            var list = new List<Object>();
            var dir = Path.Combine(root, path);
            if (!Directory.Exists(dir)) return list.ToArray();
            foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                var rel = Path.GetRelativePath(root, f);
                var o = Load(Path.ChangeExtension(rel, null).Replace('\\', '/'), type);
                if (o != null && type.IsInstanceOfType(o) && !list.Contains(o)) list.Add(o);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Nothing is released here, and assets stay in Cache until ClearCache runs, whereas Unity
        /// unloads assets that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }

        internal static void ClearCache() { Cache.Clear(); index = null; }

        // Unity's Resources paths are case-insensitive: fall back to a case-insensitive index of the files under Root.
        static string FindFile(string path, params string[] extensions)
        {
            foreach (var ext in extensions)
            {
                var f = Path.Combine(root, path + ext);
                if (File.Exists(f)) return f;
            }
            if (index == null)
            {
                index = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (Directory.Exists(root))
                    foreach (var f in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                        index[Path.GetRelativePath(root, f).Replace('\\', '/')] = f;
            }
            foreach (var ext in extensions)
                if (index.TryGetValue(path.Replace('\\', '/') + ext, out var f)) return f;
            return null;
        }
    }
}
