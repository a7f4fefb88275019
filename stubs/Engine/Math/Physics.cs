// Stand-in of the Unity engine: Physics, colliders (all spheres) and Rigidbody.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        internal virtual float LocalRadius => 0.5f;
        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal Vector3 WorldCenter => transform.TransformPoint(LocalCenter);
        /// <summary>
        /// Every collider is a sphere scaled by its largest absolute scale axis, unlike Unity's
        /// true shapes; for example, radius 0.5 with scale (1, 3, 2) gives 1.5.
        /// </summary>
        internal float WorldRadius { get { var s = transform.lossyScale; return LocalRadius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        public Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = WorldCenter, d = p - c;
            float r = WorldRadius;
            return d.sqrMagnitude <= r * r ? p : c + d.normalized * r;
        }
        public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) => Cast(ray.origin, ray.direction, 0, maxDistance, out hit);
        internal bool Cast(Vector3 origin, Vector3 dir, float castRadius, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            dir = dir.normalized;
            Vector3 c = WorldCenter, m = origin - c;
            float r = WorldRadius + castRadius, b = Vector3.Dot(m, dir), cc = m.sqrMagnitude - r * r;
            if (cc <= 0)
            {
                if (castRadius <= 0) return false;
                hit = new RaycastHit { point = origin, normal = -dir, distance = 0, collider = this };
                return true;
            }
            float disc = b * b - cc;
            if (b > 0 || disc < 0) return false;
            float t = -b - Mathf.Sqrt(disc);
            if (t > maxDistance) return false;
            Vector3 n = (origin + dir * t - c).normalized;
            hit = new RaycastHit { point = c + n * WorldRadius, normal = n, distance = t, collider = this };
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        public Vector3 center;
        internal override float LocalRadius => radius;
        internal override Vector3 LocalCenter => center;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        /// <summary>
        /// A box acts as a sphere whose radius is half its largest side, unlike Unity's box shape.
        /// </summary>
        internal override float LocalRadius => Mathf.Max(size.x, Mathf.Max(size.y, size.z)) / 2;
        internal override Vector3 LocalCenter => center;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public Vector3 center;
        /// <summary>
        /// The capsule has no height or axis here, so it acts as a sphere of its radius, unlike
        /// Unity's capsule.
        /// </summary>
        internal override float LocalRadius => radius;
        internal override Vector3 LocalCenter => center;
    }

    public class MeshCollider : Collider
    {
        /// <summary>
        /// Uses the base sphere of radius 0.5 at the object's origin whatever mesh the object has,
        /// unlike Unity, which tests against the mesh.
        /// </summary>
        public bool convex;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1, drag, angularDrag = 0.05f;
        public bool useGravity = true, isKinematic;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
    }

    public static class Physics
    {
        public const int AllLayers = -1, DefaultRaycastLayers = ~4;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public static bool queriesHitTriggers = true;

        /// <summary>
        /// Moves bodies by gravity and drag only, with no collisions or rotation, unlike Unity's
        /// physics step.
        /// </summary>
        internal static void Simulate(float dt)
        {
            foreach (var rb in World.Live<Rigidbody>().ToArray())
            {
                if (!rb || rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                rb.velocity *= Mathf.Clamp01(1 - rb.drag * dt);
                rb.transform.position += rb.velocity * dt;
            }
        }

        static IEnumerable<Collider> Query(int mask, QueryTriggerInteraction q) => World.Live<Collider>().ToArray().Where(c => c && c.enabled
            && (mask & (1 << c.gameObject.layer)) != 0
            && (!c.isTrigger || q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers));

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Query(layerMask, q).Where(c => (c.WorldCenter - position).magnitude <= radius + c.WorldRadius).ToArray();

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Query(layerMask, q)) if (c.Cast(origin, direction, radius, maxDistance, out var h)) hits.Add(h);
            return hits.ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Query(layerMask, q)) if (c.Cast(origin, direction, 0, maxDistance, out var h)) hits.Add(h);
            return hits.ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            bool any = false;
            foreach (var h in RaycastAll(origin, direction, maxDistance, layerMask, q))
                if (!any || h.distance < hitInfo.distance) { hitInfo = h; any = true; }
            return any;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);
    }
}
