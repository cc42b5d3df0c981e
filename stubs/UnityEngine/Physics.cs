// Stand-in for Unity's physics: sphere colliders, rigidbodies with drag kept out of solid colliders, overlap, ray and sphere-cast queries, OnTriggerEnter.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Acceleration }

    public enum QueryTriggerInteraction { Collide }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        Rigidbody body;
        bool bodyFound;

        public Rigidbody attachedRigidbody
        {
            get
            {
                // The lookup runs once and the result is cached, so a Rigidbody added to or
                // removed from the parents afterwards is not seen, whereas Unity's
                // attachedRigidbody always reports the current one.
                if (!bodyFound) { body = GetComponentInParent<Rigidbody>(); bodyFound = true; }
                return body;
            }
        }

        internal virtual float WorldRadius { get { return 0f; } }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float drag;
        internal Vector3 acceleration;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            acceleration += force;
        }

        /// <summary>
        /// The rotation is written to the transform at once, whereas Unity applies MoveRotation
        /// during the next physics step.
        /// </summary>
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    /// <summary>
    /// Queries see the colliders as the last simulation step left them (a new scene is read at once),
    /// kept in a grid on the ground plane so that hundreds of children stay cheap.
    /// </summary>
    public static class Physics
    {
        struct Entry
        {
            public Collider collider;
            public Vector3 position;
            public float radius;
            public int layer;
            public bool hasBody;
        }

        const float Cell = 4f;
        internal static List<Collider> colliders = new List<Collider>();
        internal static List<Rigidbody> bodies = new List<Rigidbody>();
        internal static bool dirty = true;
        static Entry[] entries = new Entry[256];
        static int count, rebuilds;
        static float maxRadius;
        static readonly Dictionary<long, List<int>> grid = new Dictionary<long, List<int>>();
        static HashSet<long> touching = new HashSet<long>();
        static HashSet<long> nowTouching = new HashSet<long>();
        static readonly List<int> found = new List<int>();

        internal static void Reset()
        {
            colliders.Clear(); bodies.Clear(); grid.Clear(); touching.Clear();
            count = 0; dirty = true;
        }

        static long Key(int cx, int cz) { return ((long)cx << 32) ^ (uint)cz; }
        static int CellOf(float v) { return (int)Math.Floor(v / Cell); }

        static void Rebuild()
        {
            dirty = false;
            if (++rebuilds % 100 == 0) colliders.RemoveAll(c => c.destroyed);
            foreach (List<int> list in grid.Values) list.Clear();
            count = 0;
            maxRadius = 0;
            foreach (Collider c in colliders)
            {
                if (!c.enabled || c.destroyed || !c.gameObject.activeSelf || !c.gameObject.activeInHierarchy) continue;
                if (count == entries.Length) Array.Resize(ref entries, count * 2);
                var e = new Entry { collider = c, position = c.transform.position, radius = c.WorldRadius, layer = c.gameObject.layer, hasBody = c.attachedRigidbody != null };
                maxRadius = Math.Max(maxRadius, e.radius);
                entries[count] = e;
                long key = Key(CellOf(e.position.x), CellOf(e.position.z));
                if (!grid.TryGetValue(key, out List<int> cell)) grid[key] = cell = new List<int>();
                cell.Add(count++);
            }
        }

        static bool Usable(ref Entry e, int mask, bool fresh = false)
        {
            return (mask & (1 << e.layer)) != 0 && (fresh || !e.collider.destroyed && e.collider.enabled && e.collider.gameObject.activeInHierarchy);
        }

        /// <summary>Indices of the entries that overlap the sphere, in the found list.</summary>
        static void Overlap(Vector3 position, float radius, int mask, bool fresh = false)
        {
            if (dirty) Rebuild();
            found.Clear();
            float reach = radius + maxRadius;
            int x0 = CellOf(position.x - reach), x1 = CellOf(position.x + reach);
            int z0 = CellOf(position.z - reach), z1 = CellOf(position.z + reach);
            for (int cx = x0; cx <= x1; cx++)
                for (int cz = z0; cz <= z1; cz++)
                {
                    if (!grid.TryGetValue(Key(cx, cz), out List<int> cell)) continue;
                    foreach (int i in cell)
                    {
                        if (!Usable(ref entries[i], mask, fresh)) continue;
                        float r = radius + entries[i].radius;
                        if ((entries[i].position - position).sqrMagnitude <= r * r) found.Add(i);
                    }
                }
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            Overlap(position, radius, layerMask);
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = entries[found[i]].collider;
            return n;
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return OverlapSphereNonAlloc(position, radius, results, layerMask);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            Overlap(position, radius, layerMask);
            var results = new Collider[found.Count];
            for (int i = 0; i < results.Length; i++) results[i] = entries[found[i]].collider;
            return results;
        }

        /// <summary>Distance along the ray to where it enters the sphere, or -1. A ray that starts inside misses.</summary>
        static float Hit(Vector3 origin, Vector3 dir, Vector3 center, float r)
        {
            Vector3 oc = center - origin;
            float c2 = oc.sqrMagnitude, r2 = r * r;
            if (c2 <= r2) return -1;
            float t = Vector3.Dot(oc, dir);
            if (t < 0) return -1;
            float d2 = c2 - t * t;
            if (d2 > r2) return -1;
            return t - (float)Math.Sqrt(r2 - d2);
        }

        static readonly RaycastHit[] rayHit = new RaycastHit[1];

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return SphereCastNonAlloc(origin, 0f, direction, rayHit, maxDistance, layerMask) > 0;
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask)
        {
            if (dirty) Rebuild();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return 0;
            int n = 0;
            for (int i = 0; i < count && n < results.Length; i++)
            {
                if (!Usable(ref entries[i], layerMask)) continue;
                float t = Hit(origin, dir, entries[i].position, entries[i].radius + radius);
                if (t >= 0 && t <= maxDistance) results[n++] = new RaycastHit { collider = entries[i].collider };
            }
            return n;
        }

        /// <summary>
        /// Moves each rigidbody's solid sphere back to the surface of the solid colliders without a rigidbody that it
        /// overlaps, and takes away the part of its velocity that points into them. Rigidbodies pass through each other.
        /// </summary>
        static bool Collide()
        {
            bool moved = false;
            for (int j = 0; j < count; j++)
            {
                if (entries[j].hasBody || entries[j].collider.isTrigger) continue;
                Overlap(entries[j].position, entries[j].radius, -1, true);
                foreach (int i in found)
                {
                    if (!entries[i].hasBody || entries[i].collider.isTrigger) continue;
                    Vector3 away = entries[i].position - entries[j].position;
                    float distance = away.magnitude, depth = entries[i].radius + entries[j].radius - distance;
                    if (depth <= 0 || distance == 0) continue;
                    Vector3 normal = away / distance;
                    Rigidbody body = entries[i].collider.attachedRigidbody;
                    body.transform.position += normal * depth;
                    entries[i].position += normal * depth;
                    float into = Vector3.Dot(body.velocity, normal);
                    if (into < 0) body.velocity -= normal * into;
                    moved = true;
                }
            }
            return moved;
        }

        /// <summary>One fixed step: rigidbodies move and are kept out of solid colliders, then triggers that begin to overlap a collider send OnTriggerEnter.</summary>
        internal static void Simulate(float dt)
        {
            if (rebuilds % 100 == 0) bodies.RemoveAll(b => b.destroyed);
            foreach (Rigidbody rb in bodies)
            {
                if (rb.destroyed || !rb.gameObject.activeSelf || !rb.gameObject.activeInHierarchy) { rb.velocity = Vector3.zero; rb.acceleration = Vector3.zero; continue; }
                // Bodies get no gravity here, whereas Unity pulls a Rigidbody down each step while
                // its useGravity, which defaults to true, is set.
                rb.velocity = (rb.velocity + rb.acceleration * dt) * Math.Max(0f, 1f - rb.drag * dt);
                rb.acceleration = Vector3.zero;
                if (rb.velocity != Vector3.zero) rb.transform.position += rb.velocity * dt;
            }
            Rebuild();
            if (Collide()) Rebuild();

            nowTouching.Clear();
            var entered = new List<KeyValuePair<Collider, Collider>>();
            for (int i = 0; i < count; i++)
            {
                if (!entries[i].collider.isTrigger) continue;
                Overlap(entries[i].position, entries[i].radius, -1, true);
                foreach (int j in found)
                {
                    if (j == i || !(entries[i].hasBody || entries[j].hasBody)) continue;
                    Collider a = entries[i].collider, b = entries[j].collider;
                    long key = a.id < b.id ? ((long)a.id << 32) | (uint)b.id : ((long)b.id << 32) | (uint)a.id;
                    if (nowTouching.Add(key) && !touching.Contains(key)) entered.Add(new KeyValuePair<Collider, Collider>(a, b));
                }
            }
            HashSet<long> swap = touching;
            touching = nowTouching;
            nowTouching = swap;

            foreach (var pair in entered)
            {
                if (pair.Key.gameObject.activeInHierarchy) Engine.SendTrigger(pair.Key.gameObject, pair.Value);
                if (pair.Value.gameObject.activeInHierarchy) Engine.SendTrigger(pair.Value.gameObject, pair.Key);
            }
        }
    }
}
