// Stand-in for UnityEngine.Physics' queries (ray, sphere and box casts, Ray, RaycastHit): sweeps tested as plain geometry against the enabled colliders' world bounds.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public struct Ray
    {
        public Vector3 origin { get; }
        public Vector3 direction { get; }

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        /// <summary>The contact on the collider; zero for a sweep that starts inside it.</summary>
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider ? collider.transform : null;
    }

    public static partial class Physics
    {
        /// <summary>The nearest collider the ray enters within the distance; one it starts inside is not seen.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            foreach (var hit in Sweep(ray.origin, ray.direction, Vector3.zero, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal))
                if (hit.distance > 0f && (!hitInfo.collider || hit.distance < hitInfo.distance)) hitInfo = hit;
            return hitInfo.collider;
        }

        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Fill(Sweep(ray.origin, ray.direction, Vector3.one * radius, maxDistance, layerMask, queryTriggerInteraction), results);

        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3 x = orientation * new Vector3(halfExtents.x, 0f, 0f), y = orientation * new Vector3(0f, halfExtents.y, 0f), z = orientation * new Vector3(0f, 0f, halfExtents.z);
            return Fill(Sweep(center, direction.normalized, Collider.BoxExtents(x, y, z), maxDistance, layerMask, queryTriggerInteraction), results);
        }

        static int Fill(IEnumerable<RaycastHit> hits, RaycastHit[] results)
        {
            int count = 0;
            foreach (var hit in hits)
            {
                if (count == results.Length) break;
                results[count++] = hit;
            }
            return count;
        }

        internal static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction query)
        {
            bool triggers = query != QueryTriggerInteraction.Ignore;
            return EngineHost.FindObjects<Collider>(false).Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger)).ToArray();
        }

        /// <summary>How close counts as touching: a shape that only touches a collider and moves along or away from it does not hit it.</summary>
        const float Touch = 1e-4f;

        /// <summary>A shape of the given half size moved from the origin along the direction: each collider's bounds, grown by that size, met within the distance.</summary>
        static IEnumerable<RaycastHit> Sweep(Vector3 origin, Vector3 direction, Vector3 grow, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            foreach (var collider in Colliders(layerMask, query))
            {
                var bounds = collider.bounds;
                Vector3 min = bounds.min - grow, max = bounds.max + grow;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                for (int i = 0; i < 3 && enter <= exit; i++)
                {
                    if (Mathf.Abs(direction[i]) < 1e-8f)
                    {
                        if (origin[i] <= min[i] + Touch || origin[i] >= max[i] - Touch) exit = float.NegativeInfinity;
                        continue;
                    }
                    float a = (min[i] - origin[i]) / direction[i], b = (max[i] - origin[i]) / direction[i];
                    enter = Mathf.Max(enter, Mathf.Min(a, b));
                    exit = Mathf.Min(exit, Mathf.Max(a, b));
                }
                if (enter > exit || exit < Touch || enter > maxDistance) continue;
                if (enter <= 0f) { yield return new RaycastHit { collider = collider }; continue; }
                var at = origin + direction * enter;
                var point = new Vector3(Mathf.Clamp(at.x, bounds.min.x, bounds.max.x), Mathf.Clamp(at.y, bounds.min.y, bounds.max.y), Mathf.Clamp(at.z, bounds.min.z, bounds.max.z));
                yield return new RaycastHit { collider = collider, point = point, distance = enter };
            }
        }
    }
}
