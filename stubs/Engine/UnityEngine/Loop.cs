// Stand-in for Unity's engine API: the player loop (stand-in-only Loop), Time, and the MonoBehaviour message dispatch (Lifecycle).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>
        /// Here this is the frame time summed by Loop, not the wall clock. Unity's
        /// realtimeSinceStartup keeps counting real seconds even when frames stall or time is
        /// paused.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    public static class Loop
    {
        public static Action<Exception> OnException;

        public static void Frame(float deltaTime = 1f / 30f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            // The deltaTime passed in is used as is. Unity caps Time.deltaTime at
            // Time.maximumDeltaTime, which is a third of a second by default.
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.NextFrame();
            SceneManager.ProcessPending();
            Lifecycle.StartPass();
            // FixedUpdate runs exactly once per frame here, whatever deltaTime and fixedDeltaTime
            // are, and Time.deltaTime inside it is the frame's value. Unity runs FixedUpdate zero
            // or more times a frame to keep pace with fixedDeltaTime, and reports fixedDeltaTime
            // as deltaTime there.
            Lifecycle.Send(m => m.FixedUpdate);
            Coroutines.Tick(Coroutines.Phase.Fixed);
            Lifecycle.Send(m => m.Update);
            Coroutines.Tick(Coroutines.Phase.Update);
            Lifecycle.Send(m => m.LateUpdate);
            // Physics steps once here, after LateUpdate. Unity simulates physics and sends trigger
            // messages in its fixed step, right after FixedUpdate and before Update.
            Physics.Step();
            Coroutines.Tick(Coroutines.Phase.EndOfFrame);
            Lifecycle.ProcessDestroys();
            SceneManager.ProcessPending();
            Lifecycle.Sweep();
        }

        public static void Run(float seconds, float deltaTime = 1f / 30f)
        {
            int n = Math.Max(1, (int)Math.Ceiling(seconds / deltaTime - 1e-4));
            for (int i = 0; i < n && !Application.QuitRequested; i++) { Frame(deltaTime); Breathe(); }
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds, float deltaTime = 1f / 30f)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end - 1e-4f) return false;
                Frame(deltaTime);
                Breathe();
            }
            return true;
        }

        // Lets answers from the network arrive: a short sleep between frames, longer while a WWW or SmartFox request waits.
        // With RealTime (the player's console), frames also keep pace with the wall clock, as a real game's do.
        static void Breathe()
        {
            Thread.Sleep(WWW.pending > 0 || Sfs2X.SmartFox.Awaiting ? 10 : 1);
            if (!RealTime) return;
            var ahead = Time.unscaledTime - realAnchorGame - realAnchor.Elapsed.TotalSeconds;
            if (ahead > 0) Thread.Sleep((int)(ahead * 1000));
        }

        static readonly System.Diagnostics.Stopwatch realAnchor = new System.Diagnostics.Stopwatch();
        static float realAnchorGame;
        static bool realTime;

        // stand-in only: game time follows the wall clock (the console), instead of running as fast as it can (tests)
        public static bool RealTime
        {
            get { return realTime; }
            set { realTime = value; realAnchor.Restart(); realAnchorGame = Time.unscaledTime; }
        }

        public static void Reset()
        {
            foreach (var go in Lifecycle.Roots()) Lifecycle.DestroyNow(go);
            Lifecycle.Objects.Clear(); Lifecycle.Behaviours.Clear(); Lifecycle.Pending.Clear(); Lifecycle.Delayed.Clear();
            Coroutines.All.Clear();
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = 0; Time.timeScale = 1; Time.frameCount = 0;
            Input.ResetState(); SceneManager.ResetState(); Resources.ClearCache(); Physics.ResetState();
            Application.ResetState(); Advertisements.Advertisement.ResetState(); Camera.cached = null; EventSystems.EventSystem.current = null;
            Debug.Errors.Clear();
            Random.InitState(0);
            RealTime = false;
        }

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException { InnerException: not null } t) e = t.InnerException;
            Debug.RecordError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
            try { OnException?.Invoke(e); } catch { }
        }
    }

    sealed class Messages
    {
        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnTriggerEnter, OnTriggerExit, OnTriggerStay;
        static readonly Dictionary<Type, Messages> Cache = new Dictionary<Type, Messages>();

        public static Messages For(Type t)
        {
            if (Cache.TryGetValue(t, out var m)) return m;
            m = new Messages();
            foreach (var f in typeof(Messages).GetFields())
                f.SetValue(m, Find(t, f.Name, f.Name.StartsWith("OnTrigger") ? typeof(Collider) : null));
            return Cache[t] = m;
        }

        static MethodInfo Find(Type t, string name, Type arg)
        {
            for (; t != null && t.Assembly != typeof(Messages).Assembly; t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name != name) continue;
                    var ps = mi.GetParameters();
                    if (arg == null ? ps.Length == 0 : ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(arg)) return mi;
                }
            return null;
        }
    }

    static class Lifecycle
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> Pending = new List<Object>();
        internal static readonly List<(Object obj, float due)> Delayed = new List<(Object, float)>();

        internal static List<GameObject> Roots() => Objects.FindAll(g => !g.destroyed && g.tr.parentField == null);

        internal static object Call(MonoBehaviour mb, MethodInfo m, object arg = null)
        {
            if (m == null) return null;
            try { return m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, arg == null ? null : new[] { arg }, null); }
            catch (Exception e) { Loop.Report(e); return null; }
        }

        internal static void RefreshTree(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb) Refresh(mb);
            foreach (var child in go.tr.children.ToArray()) RefreshTree(child.go);
        }

        internal static void Refresh(MonoBehaviour mb)
        {
            if (mb.destroyed || mb.go == null) return;
            var msgs = Messages.For(mb.GetType());
            if (!mb.awoken && mb.go.activeInHierarchy) { mb.awoken = true; Call(mb, msgs.Awake); }
            if (mb.destroyed) return;
            bool active = mb.go.activeInHierarchy, should = active && mb.enabledField && mb.awoken;
            if (should && !mb.live) { mb.live = true; Call(mb, msgs.OnEnable); }
            else if (!should && mb.live) { mb.live = false; Call(mb, msgs.OnDisable); }
            if (!active) Coroutines.Stop(c => ReferenceEquals(c.owner, mb));
        }

        internal static void StartPass()
        {
            foreach (var mb in Behaviours.ToArray())
            {
                if (!mb.live || mb.started || mb.destroyed) continue;
                mb.started = true;
                if (Call(mb, Messages.For(mb.GetType()).Start) is IEnumerator ie && mb.go.activeInHierarchy) mb.StartCoroutine(ie);
            }
        }

        internal static void Send(Func<Messages, MethodInfo> pick)
        {
            foreach (var mb in Behaviours.ToArray())
                if (mb.live && mb.started && !mb.destroyed) Call(mb, pick(Messages.For(mb.GetType())));
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            if (t > 0) Delayed.Add((obj, Time.time + t));
            else if (!Pending.Contains(obj)) Pending.Add(obj);
        }

        internal static void ProcessDestroys()
        {
            for (int round = 0; round < 8 && (Pending.Count > 0 || Delayed.Exists(d => d.due <= Time.time)); round++)
            {
                var now = new List<Object>(Pending);
                Pending.Clear();
                foreach (var d in Delayed) if (d.due <= Time.time) now.Add(d.obj);
                Delayed.RemoveAll(d => d.due <= Time.time);
                foreach (var o in now) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case GameObject go:
                    Teardown(go);
                    go.tr.parentField?.children.Remove(go.tr);
                    go.tr.parentField = null;
                    MarkDestroyed(go);
                    break;
                case Transform t: Debug.LogError("Destroying the Transform component of " + t.name + " is not permitted"); break;
                case Component c:
                    if (c is MonoBehaviour mb) End(mb);
                    c.go?.components.Remove(c);
                    c.destroyed = true;
                    break;
                default: obj.destroyed = true; break;
            }
        }

        static void Teardown(GameObject go)
        {
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb) End(mb);
            foreach (var child in go.tr.children.ToArray()) Teardown(child.go);
        }

        static void End(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            var msgs = Messages.For(mb.GetType());
            if (mb.live) { mb.live = false; Call(mb, msgs.OnDisable); }
            Coroutines.Stop(c => ReferenceEquals(c.owner, mb));
            if (mb.awoken) Call(mb, msgs.OnDestroy);
            mb.destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (var c in go.components) c.destroyed = true;
            foreach (var child in go.tr.children) MarkDestroyed(child.go);
        }

        internal static void Sweep()
        {
            Objects.RemoveAll(g => g.destroyed);
            Behaviours.RemoveAll(b => b.destroyed);
        }
    }
}
