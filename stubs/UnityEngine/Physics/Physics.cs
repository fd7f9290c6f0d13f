// Stand-in for UnityEngine.Physics (Unity engine), kept simple: overlap and cast queries against the colliders' shapes,
// Rigidbody velocity integration on the fixed step, and trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        internal static void Register(Component c)
        {
            if (c is Collider col) colliders.Add(col);
            else if (c is Rigidbody rb) bodies.Add(rb);
        }

        internal static void Clear()
        {
            colliders.Clear();
            bodies.Clear();
            touching.Clear();
        }

        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            colliders.RemoveAll(c => c.destroyed);
            bool hitTriggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (Collider c in colliders.ToArray())
                if (c.Active && (layerMask & (1 << c.gameObject.layer)) != 0 && (hitTriggers || !c.isTrigger))
                    yield return c;
        }

        /// <summary>Whether two convex shapes share a point: alternating projections meet inside both when they overlap.</summary>
        internal static bool Overlaps(Collider a, Collider b)
        {
            float reach = a.BoundingRadius() + b.BoundingRadius();
            if ((a.WorldCenter - b.WorldCenter).sqrMagnitude > reach * reach) return false;
            Vector3 p = a.WorldCenter;
            // Overlap is declared once the two projections come within 0.001 of each other inside
            // twelve rounds, so shapes that barely touch or barely miss can be judged unlike
            // Unity's exact test.
            for (int i = 0; i < 12; i++)
            {
                Vector3 q = b.ClosestPoint(p);
                p = a.ClosestPoint(q);
                if ((p - q).sqrMagnitude < 1e-6f) return true;
            }
            return false;
        }

        static bool SphereTouches(Collider c, Vector3 center, float radius) => (c.ClosestPoint(center) - center).sqrMagnitude <= radius * radius;

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Candidates(layerMask, queryTriggerInteraction).Where(c => SphereTouches(c, position, radius)).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Quaternion rot = orientation.w == 0f && orientation.x == 0f && orientation.y == 0f && orientation.z == 0f ? Quaternion.identity : orientation;
            var probe = new GameObject("OverlapBoxProbe");
            try
            {
                probe.transform.position = center;
                probe.transform.rotation = rot;
                var box = probe.AddComponent<BoxCollider>();
                box.size = halfExtents * 2f;
                colliders.Remove(box);
                return Candidates(layerMask, queryTriggerInteraction).Where(c => Overlaps(box, c)).ToArray();
            }
            finally
            {
                World.DestroyNow(probe);
            }
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation = default, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapBox(center, halfExtents, orientation, mask, queryTriggerInteraction), results);

        static int Fill<T>(T[] found, T[] results)
        {
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                float d = c.RayDistance(origin, dir, radius);
                if (d < 0f || d > maxDistance) continue;
                Vector3 at = origin + dir * d;
                // A shape already overlapping the sphere at the start gets distance 0 here as
                // well, but Unity then gives a zero point and a normal against the sweep, not this
                // closest point.
                hits.Add(RaycastHit.Make(c, radius > 0f ? c.ClosestPoint(at) : at, d));
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(SphereCastAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), results);

        /// <summary>One fixed step: moves the rigidbodies, then sends the trigger messages for pairs that began, go on or ended touching.</summary>
        internal static void Simulate(float dt)
        {
            bodies.RemoveAll(b => b.destroyed);
            foreach (Rigidbody rb in bodies.ToArray()) rb.Integrate(dt);

            colliders.RemoveAll(c => c.destroyed);
            Collider[] active = colliders.Where(c => c.Active).ToArray();
            // Only trigger pairs are tracked; Unity also sends OnCollisionEnter, OnCollisionStay
            // and OnCollisionExit for touching solid colliders, which never happen here.
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider trigger in active)
            {
                if (!trigger.isTrigger) continue;
                foreach (Collider other in active)
                {
                    if (other == trigger || other.gameObject == trigger.gameObject) continue;
                    if (other.isTrigger && other.GetInstanceID() < trigger.GetInstanceID()) continue;
                    if (trigger.attachedRigidbody == null && other.attachedRigidbody == null) continue;
                    if (Overlaps(trigger, other)) now.Add((trigger, other));
                }
            }
            foreach (var pair in now)
                SendPair(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in touching)
                if (!now.Contains(pair) && pair.Item1.Active && pair.Item2.Active) SendPair(pair, "OnTriggerExit");
            touching = now;
        }

        static void SendPair((Collider a, Collider b) pair, string message)
        {
            Send(pair.a, pair.b, message);
            Send(pair.b, pair.a, message);
        }

        static void Send(Collider to, Collider other, string message)
        {
            if (to.destroyed || other.destroyed) return;
            GameObject target = to.gameObject;
            foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
                if (mb.gameObject.activeInHierarchy) Messages.Send(mb, message, other);
            Rigidbody rb = to.attachedRigidbody;
            if (rb != null && rb.gameObject != target)
                foreach (MonoBehaviour mb in rb.gameObject.GetComponents<MonoBehaviour>())
                    if (mb.gameObject.activeInHierarchy) Messages.Send(mb, message, other);
        }
    }
}
