// Stand-in for Unity's API (render), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public partial struct RaycastHit
    {
        internal Collider hitCollider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int triangleIndex { get; internal set; }
        public Collider collider => hitCollider;
    }

    // Ray tests are done in the collider's own space (so scale and rotation are exact) and reported in world space.
    public partial class Collider : Component
    {
        static readonly List<Collider> colliders = new List<Collider>();

        public Collider() { colliders.Add(this); }
        internal static void ResetAll() => colliders.Clear();
        internal static Collider[] Live() { colliders.RemoveAll(c => c == null); return colliders.ToArray(); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal bool Active => enabled && gameObject.activeInHierarchy;

        internal virtual bool LocalRaycast(Vector3 o, Vector3 d, float max, bool mirrored, out float t, out Vector3 normal, out int triangle) { t = 0; normal = default; triangle = -1; return false; }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!Active) return false;
            var dir = ray.direction;
            if (dir.sqrMagnitude < 1e-12f) return false;
            var toWorld = transform.localToWorldMatrix; var toLocal = toWorld.inverse;
            Vector3 o = toLocal.MultiplyPoint3x4(ray.origin), d = toLocal.MultiplyVector(dir);
            if (!LocalRaycast(o, d, maxDistance, toWorld.determinant < 0, out float t, out var n, out int tri) || t > maxDistance) return false;
            hitInfo = new RaycastHit
            {
                hitCollider = this, point = ray.origin + dir * t, distance = t, triangleIndex = tri,
                normal = toLocal.transpose.MultiplyVector(n).normalized
            };
            return true;
        }
    }

    public partial class BoxCollider : Collider
    {
        Vector3 c, s = Vector3.one; bool fitted;
        // Unity sizes a new box to the object's mesh; here that happens on first use unless the game set it.
        void Fit()
        {
            if (fitted) return; fitted = true;
            var f = GetComponent<MeshFilter>();
            if (f != null && f.sharedMesh != null) { var b = f.sharedMesh.bounds; c = b.center; s = b.size; }
        }
        public Vector3 center { get { Fit(); return c; } set { fitted = true; c = value; } }
        public Vector3 size { get { Fit(); return s; } set { fitted = true; s = value; } }

        internal override bool LocalRaycast(Vector3 o, Vector3 d, float max, bool mirrored, out float t, out Vector3 normal, out int triangle)
        {
            triangle = -1; normal = default; t = 0;
            Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
            float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity; int axis = -1; float sign = 0;
            for (int a = 0; a < 3; a++)
            {
                if (Mathf.Abs(d[a]) < 1e-12f) { if (o[a] < lo[a] || o[a] > hi[a]) return false; continue; }
                float n = (lo[a] - o[a]) / d[a], f = (hi[a] - o[a]) / d[a], sg = d[a] < 0 ? 1 : -1;
                if (n > f) (n, f) = (f, n);
                if (n > t0) { t0 = n; axis = a; sign = sg; }
                t1 = Mathf.Min(t1, f);
            }
            // A ray starting inside the box does not hit it (as in Unity).
            if (t0 > t1 || t0 < 0 || axis < 0 || t0 > max) return false;
            t = t0; normal = Vector3.zero; normal[axis] = sign;
            return true;
        }
    }

    public partial class MeshCollider : Collider
    {
        Mesh mesh; bool assigned;
        public Mesh sharedMesh
        {
            get
            {
                // Unity fills sharedMesh from the MeshFilter when the collider is added; here that
                // happens on first read, so a mesh put on the filter after the collider was added
                // is still picked up.
                if (!assigned) { assigned = true; var f = GetComponent<MeshFilter>(); if (f != null) mesh = f.sharedMesh; }
                return mesh;
            }
            set { assigned = true; mesh = value; }
        }

        internal override bool LocalRaycast(Vector3 o, Vector3 d, float max, bool mirrored, out float t, out Vector3 normal, out int triangle)
        {
            t = 0; normal = default; triangle = -1;
            var m = sharedMesh;
            if (m == null) return false;
            // The tree is built from the live mesh and dropped whenever its vertices or triangles
            // are replaced, so edits show up in later ray tests; Unity's collider keeps the shape
            // it had when sharedMesh was assigned until it is assigned again.
            m.bvh ??= new MeshBvh(m);
            if (!m.bvh.Raycast(o, d, max, mirrored, out t, out triangle, out normal)) return false;
            return true;
        }
    }

    public static partial class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public static bool queriesHitTriggers { get; set; } = true;

        static bool Wants(Collider c, int mask, QueryTriggerInteraction q)
        {
            if (!c.Active || ((1 << c.gameObject.layer) & mask) == 0) return false;
            if (c.isTrigger && (q == QueryTriggerInteraction.Ignore || q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers)) return false;
            return true;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Collider.Live())
                if (Wants(c, layerMask, queryTriggerInteraction) && c.Raycast(ray, out var hit, maxDistance)) hits.Add(hit);
            return hits.ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default; bool any = false;
            foreach (var hit in RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction))
                if (!any || hit.distance < hitInfo.distance) { hitInfo = hit; any = true; }
            return any;
        }
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask, queryTriggerInteraction);
    }
}
