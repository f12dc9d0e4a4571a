// Stand-in for Unity's engine API: UnityEngine.SceneManagement (scenes built by registered builders; loads happen at the end of the frame).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal int handle;
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded { get { var h = handle; return SceneManager.Loaded.Exists(s => s.handle == h); } }
        public bool IsValid() => handle != 0;
        /// <summary>
        /// A scene that is not loaded just gives an empty array here, whereas Unity throws an
        /// ArgumentException for it.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            var h = handle;
            return Lifecycle.Roots().FindAll(g => g.sceneField.handle == h).ToArray();
        }
        public bool Equals(Scene o) => handle == o.handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        sealed class Op { public string name; public LoadSceneMode mode; public bool unload; public AsyncOperation async; }

        static readonly List<(string name, Action build)> Builders = new List<(string, Action)>();
        internal static readonly List<Scene> Loaded = new List<Scene>();
        static readonly List<Op> Queue = new List<Op>();
        internal static readonly Scene DontDestroyScene = new Scene { handle = -1, name = "DontDestroyOnLoad", buildIndex = -1 };
        static readonly Scene Untitled = new Scene { handle = 1, name = "", buildIndex = -1 };
        static Scene active = Untitled;
        static Scene? building;
        static int nextHandle = 1;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        internal static Scene SceneForNew => building ?? active;
        /// <summary>
        /// Before any registered scene loads, this is 0 and the active scene is the untitled
        /// placeholder, whereas Unity always reports at least one loaded scene at runtime.
        /// </summary>
        public static int sceneCount => Loaded.Count;
        public static Scene GetActiveScene() => active;

        // Stand-in only: the player registers how each scene is built (the builder creates its GameObjects).
        public static void Register(string name, Action build)
        {
            Builders.RemoveAll(b => b.name == name);
            Builders.Add((name, build));
        }

        static string NameOf(int index) => index >= 0 && index < Builders.Count ? Builders[index].name : "#" + index;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Builders.Exists(b => b.name == sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new Op { name = sceneName, mode = mode, async = new AsyncOperation { progress = 0.9f } };
            Queue.Add(op);
            return op.async;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            // Unloading the last loaded scene is allowed here and leaves the untitled placeholder
            // active, whereas Unity rejects unloading the last loaded scene and logs an error.
            if (!Loaded.Exists(s => s.name == sceneName)) { Debug.LogError("Scene to unload is invalid: " + sceneName); return null; }
            var op = new Op { name = sceneName, unload = true, async = new AsyncOperation() };
            Queue.Add(op);
            return op.async;
        }
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene.name);

        internal static void ProcessPending()
        {
            foreach (var op in Queue.ToArray())
            {
                if (!op.unload && !op.async.allowSceneActivation) continue;
                Queue.Remove(op);
                if (op.unload) Unload(op); else Load(op);
            }
        }

        static void Load(Op op)
        {
            var scene = new Scene { handle = ++nextHandle, name = op.name, buildIndex = Builders.FindIndex(b => b.name == op.name) };
            if (op.mode == LoadSceneMode.Single)
            {
                foreach (var go in Lifecycle.Roots())
                    if (go.sceneField.handle != DontDestroyScene.handle) Lifecycle.DestroyNow(go);
                var old = Loaded.ToArray();
                Loaded.Clear();
                foreach (var s in old) Raise(() => sceneUnloaded?.Invoke(s));
                active = scene;
            }
            Loaded.Add(scene);
            building = scene;
            try { Builders[scene.buildIndex].build(); }
            catch (Exception e) { Loop.Report(e); }
            finally { building = null; }
            op.async.Complete();
            Raise(() => sceneLoaded?.Invoke(scene, op.mode));
        }

        static void Unload(Op op)
        {
            var scene = Loaded.Find(s => s.name == op.name);
            if (!scene.IsValid()) { op.async.Complete(); return; }
            foreach (var go in scene.GetRootGameObjects()) Lifecycle.DestroyNow(go);
            Loaded.Remove(scene);
            if (active == scene) active = Loaded.Count > 0 ? Loaded[0] : Untitled;
            op.async.Complete();
            Raise(() => sceneUnloaded?.Invoke(scene));
        }

        static void Raise(Action a) { try { a(); } catch (Exception e) { Loop.Report(e); } }

        internal static void ResetState()
        {
            Queue.Clear(); Loaded.Clear(); active = Untitled; building = null;
            sceneLoaded = null; sceneUnloaded = null;
        }
    }
}
