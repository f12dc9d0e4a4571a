// Stand-in for Unity's engine API: colliders, trigger messages (OnTriggerEnter/Stay/Exit by box overlap in x/y; sent to disabled scripts too, as Unity does) and Physics.Raycast.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.one;
        public Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                var size = Vector3.Scale(LocalSize, s);
                return new Bounds(transform.position + Vector3.Scale(LocalCenter, s), new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
            }
        }
        internal bool Active => !destroyed && enabled && go != null && go.activeInHierarchy;
        internal override void OnAdded() { if (!go.asset) Physics.Colliders.Add(this); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize
        {
            get
            {
                float d = radius * 2f, h = Mathf.Max(height, d);
                return direction == 0 ? new Vector3(h, d, d) : direction == 2 ? new Vector3(d, d, h) : new Vector3(d, h, d);
            }
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        internal static readonly List<Collider> Colliders = new List<Collider>();
        static Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();

        /// <summary>
        /// The default layer mask here is -1, which covers every layer, whereas Unity defaults to
        /// DefaultRaycastLayers, which leaves out the Ignore Raycast layer.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, -1);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, -1);
        // The ray is taken as pointing into the screen: a collider is hit when its box contains the ray origin in x/y.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Collider best = null;
            foreach (var c in Colliders.ToArray())
            {
                if (!c.Active || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var b = c.bounds;
                // maxDistance is never checked in this stub, so a collider at any depth can be
                // hit, whereas Unity ignores colliders beyond maxDistance.
                if (ray.origin.x < b.min.x || ray.origin.x > b.max.x || ray.origin.y < b.min.y || ray.origin.y > b.max.y) continue;
                if (best == null || b.center.z < best.bounds.center.z) best = c;
            }
            if (best == null) return false;
            hitInfo = new RaycastHit { collider = best, point = new Vector3(ray.origin.x, ray.origin.y, best.bounds.center.z), distance = Mathf.Abs(best.bounds.center.z - ray.origin.z) };
            return true;
        }

        internal static void Step()
        {
            Colliders.RemoveAll(c => c.destroyed);
            var active = Colliders.FindAll(c => c.Active);
            var boxes = active.ConvertAll(c => c.bounds);
            var now = new Dictionary<(Collider, Collider), bool>();
            var enter = new List<(Collider, Collider)>();
            for (int i = 0; i < active.Count; i++)
                for (int j = i + 1; j < active.Count; j++)
                {
                    Bounds a = boxes[i], b = boxes[j];
                    // Pairs are matched on box overlap alone, without checking isTrigger or any
                    // Rigidbody. Unity sends trigger messages only when one of the two colliders
                    // is a trigger and a Rigidbody is involved.
                    if (active[i].go == active[j].go || a.min.x > b.max.x || a.max.x < b.min.x || a.min.y > b.max.y || a.max.y < b.min.y) continue;
                    var key = active[i].GetInstanceID() < active[j].GetInstanceID() ? (active[i], active[j]) : (active[j], active[i]);
                    now[key] = true;
                    if (!touching.ContainsKey(key)) enter.Add(key);
                }
            var stay = new List<(Collider, Collider)>();
            var exit = new List<(Collider, Collider)>();
            foreach (var k in touching.Keys)
                if (now.ContainsKey(k)) stay.Add(k);
                else if (k.Item1.Active && k.Item2.Active) exit.Add(k);
            touching = now;
            foreach (var (a, b) in enter) { Send(a, b, m => m.OnTriggerEnter); Send(b, a, m => m.OnTriggerEnter); }
            foreach (var (a, b) in stay) { Send(a, b, m => m.OnTriggerStay); Send(b, a, m => m.OnTriggerStay); }
            foreach (var (a, b) in exit) { Send(a, b, m => m.OnTriggerExit); Send(b, a, m => m.OnTriggerExit); }
        }

        static void Send(Collider self, Collider other, System.Func<Messages, System.Reflection.MethodInfo> pick)
        {
            if (!self.Active || other.destroyed) return;
            foreach (var c in self.go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Lifecycle.Call(mb, pick(Messages.For(mb.GetType())), other);
        }

        internal static void ResetState() { Colliders.Clear(); touching.Clear(); }
    }
}
