// Stand-in for Unity's engine API: coroutines and yield instructions (WaitForSeconds, WaitForEndOfFrame, AsyncOperation, ...) and their scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < until;
                if (!wait) until = -1;
                return wait;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> onDone;
        internal bool done;
        public bool isDone => done;
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed { add { if (done) value(this); else onDone += value; } remove => onDone -= value; }
        internal void Complete() { done = true; progress = 1f; onDone?.Invoke(this); onDone = null; }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object assetField;
        public Object asset => assetField;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string method;
        internal object wait;
        internal float until;
        internal int stepFrame = -1;
        internal bool running, finished;
        internal Coroutine child, waiter;
        internal bool ownsChild;
    }

    static class Coroutines
    {
        internal enum Phase { Fixed, Update, EndOfFrame }
        internal static readonly List<Coroutine> All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (owner.gameObject == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, method = method };
            All.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            if (c.finished) return;
            c.running = true;
            c.stepFrame = Time.frameCount;
            bool more = false;
            object y = null;
            try { more = c.routine.MoveNext(); if (more) y = c.routine.Current; }
            catch (Exception e) { Loop.Report(e); }
            c.running = false;
            if (c.finished) return;
            if (!more) { Finish(c); return; }
            c.wait = y; c.child = null; c.ownsChild = false;
            switch (y)
            {
                case WaitForSeconds w: c.until = Time.time + w.seconds; break;
                case Coroutine child: c.child = child; if (!child.finished) child.waiter = c; break;
                case CustomYieldInstruction: break;
                case IEnumerator nested:
                    c.child = Start(c.owner, nested, null);
                    c.ownsChild = true;
                    if (c.child != null && !c.child.finished) c.child.waiter = c;
                    break;
            }
        }

        static void Finish(Coroutine c)
        {
            c.finished = true;
            var w = c.waiter;
            if (w != null && !w.finished && !w.running && w.child == c) Step(w);
        }

        static bool Ready(Coroutine c, Phase phase)
        {
            bool nextFrame = c.stepFrame != Time.frameCount;
            switch (c.wait)
            {
                case WaitForEndOfFrame: return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate: return phase == Phase.Fixed;
            }
            if (phase != Phase.Update || !nextFrame) return false;
            switch (c.wait)
            {
                case WaitForSeconds: return Time.time >= c.until;
                case Coroutine: case IEnumerator when c.child != null || c.ownsChild: return c.child == null || c.child.finished;
                case CustomYieldInstruction cy:
                    try { return !cy.keepWaiting; } catch (Exception e) { Loop.Report(e); return true; }
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        internal static void Tick(Phase phase)
        {
            foreach (var c in All.ToArray())
            {
                if (c.finished) continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { c.finished = true; continue; }
                if (Ready(c, phase)) Step(c);
            }
            All.RemoveAll(c => c.finished);
        }

        internal static void Stop(Predicate<Coroutine> match)
        {
            foreach (var c in All.ToArray())
                if (!c.finished && match(c)) StopOne(c);
        }

        static void StopOne(Coroutine c)
        {
            c.finished = true;
            if (c.ownsChild && c.child != null) StopOne(c.child);
        }
    }
}
