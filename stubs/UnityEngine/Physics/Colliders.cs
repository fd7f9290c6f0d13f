// Stand-in for the Unity engine's 3D colliders and Rigidbody, kept simple: shapes by their transform and size.
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public abstract class Collider : Component
    {
        [SerializeField] bool enabledFlag = true;
        [SerializeField] bool trigger;

        public bool enabled { get => enabledFlag; set => enabledFlag = value; }
        public bool isTrigger { get => trigger; set => trigger = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);

        internal bool Active => enabledFlag && !destroyed && gameObject.activeInHierarchy;
        internal abstract Vector3 WorldCenter { get; }
        internal abstract float BoundingRadius();

        /// <summary>The point of the shape nearest to p (p itself when inside).</summary>
        public abstract Vector3 ClosestPoint(Vector3 position);

        /// <summary>Distance along the ray to the shape's surface, or -1 when missed.</summary>
        internal abstract float RayDistance(Vector3 origin, Vector3 dir, float radius);

        protected static float MaxAbs(Vector3 v) => Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z)));

        protected static float RaySphere(Vector3 origin, Vector3 dir, Vector3 center, float radius)
        {
            Vector3 m = origin - center;
            float b = Vector3.Dot(m, dir), c = Vector3.Dot(m, m) - radius * radius;
            // An origin inside the sphere gives distance 0 here, and the box test does the same;
            // Unity's raycasts skip colliders that contain their origin.
            if (c <= 0f) return 0f;
            if (b > 0f) return -1f;
            float disc = b * b - c;
            if (disc < 0f) return -1f;
            return -b - Mathf.Sqrt(disc);
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 centerValue;
        [SerializeField] float radiusValue = 0.5f;

        public Vector3 center { get => centerValue; set => centerValue = value; }
        public float radius { get => radiusValue; set => radiusValue = value; }

        internal override Vector3 WorldCenter => transform.TransformPoint(centerValue);
        internal float WorldRadius => radiusValue * MaxAbs(transform.lossyScale);
        internal override float BoundingRadius() => WorldRadius;

        public override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = WorldCenter, d = p - c;
            float r = WorldRadius;
            return d.sqrMagnitude <= r * r ? p : c + d.normalized * r;
        }

        internal override float RayDistance(Vector3 origin, Vector3 dir, float radius) => RaySphere(origin, dir, WorldCenter, WorldRadius + radius);
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 centerValue;
        [SerializeField] Vector3 sizeValue = Vector3.one;

        public Vector3 center { get => centerValue; set => centerValue = value; }
        public Vector3 size { get => sizeValue; set => sizeValue = value; }

        internal override Vector3 WorldCenter => transform.TransformPoint(centerValue);
        internal override float BoundingRadius() => Vector3.Scale(sizeValue, transform.lossyScale).magnitude * 0.5f;

        public override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 local = transform.InverseTransformPoint(p) - centerValue, h = sizeValue * 0.5f;
            var clamped = new Vector3(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y), Mathf.Clamp(local.z, -h.z, h.z));
            return transform.TransformPoint(clamped + centerValue);
        }

        internal override float RayDistance(Vector3 origin, Vector3 dir, float radius)
        {
            Vector3 scale = transform.lossyScale;
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 o = inv * (origin - WorldCenter), d = inv * dir;
            Vector3 h = Vector3.Scale(sizeValue, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z))) * 0.5f + new Vector3(radius, radius, radius);
            float tMin = 0f, tMax = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z, da = axis == 0 ? d.x : axis == 1 ? d.y : d.z, ha = axis == 0 ? h.x : axis == 1 ? h.y : h.z;
                if (Mathf.Abs(da) < 1e-8f)
                {
                    if (oa < -ha || oa > ha) return -1f;
                    continue;
                }
                float t1 = (-ha - oa) / da, t2 = (ha - oa) / da;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Mathf.Max(tMin, t1);
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return -1f;
            }
            return tMin;
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 centerValue;
        [SerializeField] float radiusValue = 0.5f;
        [SerializeField] float heightValue = 2f;
        [SerializeField] int directionValue = 1;

        public Vector3 center { get => centerValue; set => centerValue = value; }
        public float radius { get => radiusValue; set => radiusValue = value; }
        public float height { get => heightValue; set => heightValue = value; }

        internal override Vector3 WorldCenter => transform.TransformPoint(centerValue);
        Vector3 Axis => directionValue == 0 ? Vector3.right : directionValue == 2 ? Vector3.forward : Vector3.up;
        float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radiusValue * (directionValue == 0 ? Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)) : directionValue == 2 ? Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)) : Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z)));
            }
        }
        void Segment(out Vector3 a, out Vector3 b)
        {
            // The straight part is trimmed by the radius in local units and only then scaled. So
            // height 2, radius 0.5 and scale (2, 1, 2) along y reach 1.5 from the center here,
            // while Unity's world height 2 against world radius 1 gives a sphere reaching 1.
            float half = Mathf.Max(0f, heightValue * 0.5f - radiusValue);
            a = transform.TransformPoint(centerValue + Axis * half);
            b = transform.TransformPoint(centerValue - Axis * half);
        }
        internal override float BoundingRadius()
        {
            Segment(out Vector3 a, out Vector3 b);
            return (a - b).magnitude * 0.5f + WorldRadius;
        }

        internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            float t = len < 1e-12f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
            return a + ab * t;
        }

        public override Vector3 ClosestPoint(Vector3 p)
        {
            Segment(out Vector3 a, out Vector3 b);
            Vector3 c = ClosestOnSegment(p, a, b), d = p - c;
            float r = WorldRadius;
            return d.sqrMagnitude <= r * r ? p : c + d.normalized * r;
        }

        internal override float RayDistance(Vector3 origin, Vector3 dir, float radius)
        {
            Segment(out Vector3 a, out Vector3 b);
            float best = -1f;
            // The capsule is tested as nine spheres along its axis, so a ray can pass between them
            // or hit slightly late, unlike Unity's exact capsule test.
            for (int i = 0; i <= 8; i++)
            {
                float d = RaySphere(origin, dir, Vector3.Lerp(a, b, i / 8f), WorldRadius + radius);
                if (d >= 0f && (best < 0f || d < best)) best = d;
            }
            return best;
        }
    }

    public class Rigidbody : Component
    {
        [SerializeField] float dragValue;
        [SerializeField] bool gravity = true;
        [SerializeField] bool kinematic;
        [SerializeField] RigidbodyConstraints constraintsValue;

        public Vector3 velocity { get; set; }
        public Vector3 linearVelocity { get => velocity; set => velocity = value; }
        public bool useGravity { get => gravity; set => gravity = value; }
        public bool isKinematic { get => kinematic; set => kinematic = value; }
        public RigidbodyConstraints constraints { get => constraintsValue; set => constraintsValue = value; }
        public bool freezeRotation
        {
            get => (constraintsValue & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraintsValue = value ? constraintsValue | RigidbodyConstraints.FreezeRotation : constraintsValue & ~RigidbodyConstraints.FreezeRotation;
        }

        internal void Integrate(float dt)
        {
            if (kinematic || destroyed || !gameObject.activeInHierarchy) return;
            Vector3 v = velocity;
            if (gravity) v += Physics.gravity * dt;
            v *= Mathf.Clamp01(1f - dragValue * dt);
            if ((constraintsValue & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((constraintsValue & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((constraintsValue & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            velocity = v;
            // The body moves by its velocity alone and passes through other colliders, where
            // Unity's solver would stop it at non-trigger shapes.
            transform.position += v * dt;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; private set; }

        internal static RaycastHit Make(Collider c, Vector3 point, float distance)
        {
            // The normal points from the shape's center to the hit, which matches Unity's surface
            // normal only on spheres; on a box face it leans toward the hit point here.
            Vector3 n = point - c.WorldCenter;
            return new RaycastHit { collider = c, point = point, distance = distance, normal = n.sqrMagnitude > 0f ? n.normalized : Vector3.up };
        }
    }
}
