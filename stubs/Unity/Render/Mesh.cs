// Stand-in for Unity's API (render), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    // Arrays are replaced, never changed in place, so a memberwise copy (Instantiate) never shares edits.
    public sealed partial class Mesh : Object
    {
        /// <summary>
        /// Only positions, normals and the first UV channel are kept; colours, tangents and further
        /// UV channels of Unity meshes have no storage here.
        /// </summary>
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uv0 = new Vector2[0];
        int[][] subs = { new int[0] };
        Bounds box;
        internal MeshBvh bvh;

        public Mesh() { }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public int vertexCount => verts.Length;
        public Bounds bounds { get => box; set => box = value; }
        public int subMeshCount
        {
            get => subs.Length;
            set { var n = new int[Math.Max(0, value)][]; for (int i = 0; i < n.Length; i++) n[i] = i < subs.Length ? subs[i] : new int[0]; subs = n; bvh = null; }
        }
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => Assign(Copy(value)); }
        /// <summary>
        /// Any length is accepted here; Unity logs an error when the array size differs from the
        /// vertex count.
        /// </summary>
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = Copy(value); }
        /// <summary>
        /// Any length is accepted here; Unity logs an error when the array size differs from the
        /// vertex count.
        /// </summary>
        public Vector2[] uv { get => (Vector2[])uv0.Clone(); set => uv0 = Copy(value); }
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in subs) all.AddRange(s); return all.ToArray(); }
            set
            {
                var t = Copy(value);
                if (t.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return; }
                if (!InRange(t)) return;
                subs = new[] { t }; bvh = null; RecalculateBounds();
            }
        }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
        static T[] Copy<T>(List<T> a) => a == null ? new T[0] : a.ToArray();

        public void SetVertices(List<Vector3> inVertices) => Assign(Copy(inVertices));
        public void SetVertices(Vector3[] inVertices) => Assign(Copy(inVertices));
        void Assign(Vector3[] v)
        {
            if (indexFormat == IndexFormat.UInt16 && v.Length > 65535)
            { Debug.LogError("Mesh.vertices is too large. A mesh may not have more than 65535 vertices when using the 16 bit index format."); return; }
            verts = v; bvh = null;
        }
        bool InRange(int[] t)
        {
            foreach (int i in t)
                if (i < 0 || i >= verts.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + t.Length + ", VertexCount: " + verts.Length); return false; }
            return true;
        }
        public void SetNormals(List<Vector3> inNormals) => norms = Copy(inNormals);
        public void SetNormals(Vector3[] inNormals) => norms = Copy(inNormals);
        public void SetUVs(int channel, List<Vector2> uvs) => SetUVs(channel, Copy(uvs));
        /// <summary>
        /// Only channel 0 is kept; Unity stores up to eight UV channels, so data sent to any other
        /// channel is dropped here without a message.
        /// </summary>
        public void SetUVs(int channel, Vector2[] uvs) { if (channel == 0) uv0 = Copy(uvs); }
        public void SetTriangles(List<int> tris, int submesh, bool calculateBounds = true) => SetTriangles(Copy(tris), submesh, calculateBounds);
        public void SetTriangles(int[] tris, int submesh, bool calculateBounds = true)
        {
            if (submesh < 0 || submesh >= subs.Length) { Debug.LogError("Failed setting triangles. Submesh index is out of bounds."); return; }
            if (tris.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return; }
            if (!InRange(tris)) return;
            var n = (int[][])subs.Clone(); n[submesh] = Copy(tris); subs = n; bvh = null;
            if (calculateBounds) RecalculateBounds();
        }
        public int[] GetTriangles(int submesh)
        {
            if (submesh >= 0 && submesh < subs.Length) return (int[])subs[submesh].Clone();
            Debug.LogError("Failed getting triangles. Submesh index is out of bounds."); return new int[0];
        }

        /// <summary>
        /// Empty; in Unity this only hints that the buffers will change often and does not alter
        /// the mesh data.
        /// </summary>
        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { box = default; return; }
            Vector3 lo = verts[0], hi = verts[0];
            foreach (var v in verts) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
            box = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            foreach (var s in subs)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    int a = s[i], b = s[i + 1], c = s[i + 2];
                    var face = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                    n[a] += face; n[b] += face; n[c] += face;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }

        /// <summary>
        /// Does nothing, since this stub keeps no tangents; Unity computes them from the normals
        /// and UVs.
        /// </summary>
        public void RecalculateTangents() { }

        internal Vector3[] Verts => verts;

        // Unity's built-in primitive meshes: same sizes and facing, coarser tessellation.
        internal static Mesh Primitive(PrimitiveType type)
        {
            var b = new Builder();
            switch (type)
            {
                case PrimitiveType.Cube:
                    foreach (var n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
                    {
                        Vector3 u = Mathf.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up, r = Vector3.Cross(u, n);
                        Vector3 c = n * 0.5f, du = u * 0.5f, dr = r * 0.5f;
                        b.Quad(c - dr - du, c - dr + du, c + dr + du, c + dr - du, n);
                    }
                    break;
                case PrimitiveType.Plane:
                    for (int z = 0; z <= 10; z++) for (int x = 0; x <= 10; x++)
                            b.Vertex(new Vector3(5 - x, 0, 5 - z), Vector3.up, new Vector2(x / 10f, z / 10f));
                    for (int z = 0; z < 10; z++) for (int x = 0; x < 10; x++)
                        {
                            int a = z * 11 + x;
                            b.Face(a, a + 1, a + 12, Vector3.up); b.Face(a, a + 12, a + 11, Vector3.up);
                        }
                    break;
                case PrimitiveType.Quad:
                    b.Quad(new Vector3(-.5f, -.5f, 0), new Vector3(-.5f, .5f, 0), new Vector3(.5f, .5f, 0), new Vector3(.5f, -.5f, 0), Vector3.back);
                    break;
                case PrimitiveType.Sphere: b.Round(0.5f, 0f, 24, 16); break;
                case PrimitiveType.Capsule: b.Round(0.5f, 0.5f, 24, 16); break;
                case PrimitiveType.Cylinder:
                    {
                        const int seg = 24;
                        int side = b.Count;
                        for (int i = 0; i <= seg; i++)
                        {
                            float a = i * Mathf.PI * 2 / seg; var d = new Vector3(Mathf.Cos(a) * .5f, 0, Mathf.Sin(a) * .5f);
                            b.Vertex(d + Vector3.down, d.normalized, new Vector2(i / (float)seg, 0));
                            b.Vertex(d + Vector3.up, d.normalized, new Vector2(i / (float)seg, 1));
                        }
                        for (int i = 0; i < seg; i++)
                        {
                            int a = side + i * 2; var mid = b.Mid(a, a + 3);
                            b.Face(a, a + 1, a + 3, mid); b.Face(a, a + 3, a + 2, mid);
                        }
                        foreach (float y in new[] { 1f, -1f })
                        {
                            var n = new Vector3(0, y, 0); int center = b.Vertex(n, n, new Vector2(.5f, .5f));
                            for (int i = 0; i <= seg; i++)
                            {
                                float a = i * Mathf.PI * 2 / seg;
                                b.Vertex(new Vector3(Mathf.Cos(a) * .5f, y, Mathf.Sin(a) * .5f), n, new Vector2(Mathf.Cos(a) * .5f + .5f, Mathf.Sin(a) * .5f + .5f));
                            }
                            for (int i = 0; i < seg; i++) b.Face(center, center + 1 + i, center + 2 + i, n);
                        }
                        break;
                    }
            }
            var mesh = new Mesh { name = type.ToString() };
            mesh.verts = b.V.ToArray(); mesh.norms = b.N.ToArray(); mesh.uv0 = b.U.ToArray(); mesh.subs = new[] { b.T.ToArray() };
            mesh.RecalculateBounds();
            return mesh;
        }

        sealed class Builder
        {
            public readonly List<Vector3> V = new List<Vector3>(), N = new List<Vector3>();
            public readonly List<Vector2> U = new List<Vector2>();
            public readonly List<int> T = new List<int>();
            public int Count => V.Count;
            public int Vertex(Vector3 p, Vector3 n, Vector2 uv) { V.Add(p); N.Add(n); U.Add(uv); return V.Count - 1; }
            public Vector3 Mid(int a, int b) => (V[a] + V[b]) * 0.5f;
            // Adds the triangle wound so that its front (clockwise, Unity's convention) faces `outward`.
            public void Face(int a, int b, int c, Vector3 outward)
            {
                var n = Vector3.Cross(V[b] - V[a], V[c] - V[a]);
                if (n.sqrMagnitude < 1e-14f) return;
                if (Vector3.Dot(n, outward) >= 0) { T.Add(a); T.Add(b); T.Add(c); } else { T.Add(a); T.Add(c); T.Add(b); }
            }
            public void Quad(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 n)
            {
                int a = Vertex(p0, n, new Vector2(0, 0)), b = Vertex(p1, n, new Vector2(0, 1)), c = Vertex(p2, n, new Vector2(1, 1)), d = Vertex(p3, n, new Vector2(1, 0));
                Face(a, b, c, n); Face(a, c, d, n);
            }
            // Sphere (stretch 0) or capsule (hemispheres moved apart by ±stretch along Y).
            public void Round(float r, float stretch, int lon, int lat)
            {
                int first = Count, rows = 0;
                for (int j = 0; j <= lat; j++)
                {
                    float t = j * Mathf.PI / lat;
                    var offsets = stretch > 0 && j == lat / 2 ? new[] { stretch, -stretch } : new[] { j < lat / 2 ? stretch : j > lat / 2 ? -stretch : 0f };
                    foreach (float off in offsets)
                    {
                        for (int i = 0; i <= lon; i++)
                        {
                            float a = i * Mathf.PI * 2 / lon;
                            var n = new Vector3(Mathf.Sin(t) * Mathf.Cos(a), Mathf.Cos(t), Mathf.Sin(t) * Mathf.Sin(a));
                            float height = 1f + 2f * stretch;
                            var p = n * r + new Vector3(0, off, 0);
                            Vertex(p, n, new Vector2(i / (float)lon, p.y / height + 0.5f));
                        }
                        rows++;
                    }
                }
                for (int j = 0; j + 1 < rows; j++)
                    for (int i = 0; i < lon; i++)
                    {
                        int a = first + j * (lon + 1) + i, c = a + lon + 1;
                        var mid = (V[a] + V[c + 1]) * 0.5f; var axis = new Vector3(0, Mathf.Clamp(mid.y, -stretch, stretch), 0);
                        Face(a, a + 1, c + 1, mid - axis); Face(a, c + 1, c, mid - axis);
                    }
            }
        }
    }

    // Bounding-volume tree over a mesh's triangles, in the mesh's own space, for ray tests.
    internal sealed class MeshBvh
    {
        readonly Vector3[] v, cent; readonly float[] keys; readonly int[] tri, order; readonly Node[] nodes; int used;
        struct Node { public Vector3 lo, hi; public int left, right, start, count; }

        public MeshBvh(Mesh mesh)
        {
            v = mesh.Verts; tri = mesh.triangles; int n = tri.Length / 3;
            order = new int[n]; for (int i = 0; i < n; i++) order[i] = i;
            nodes = new Node[Math.Max(1, 2 * n)]; cent = new Vector3[n]; keys = new float[n];
            for (int i = 0; i < n; i++) cent[i] = (v[tri[i * 3]] + v[tri[i * 3 + 1]] + v[tri[i * 3 + 2]]) / 3f;
            if (n > 0) Build(0, n);
        }

        int Build(int start, int count)
        {
            int id = used++;
            Vector3 lo = v[tri[order[start] * 3]], hi = lo;
            for (int i = start; i < start + count; i++) for (int k = 0; k < 3; k++) { var p = v[tri[order[i] * 3 + k]]; lo = Vector3.Min(lo, p); hi = Vector3.Max(hi, p); }
            nodes[id] = new Node { lo = lo, hi = hi, left = -1, start = start, count = count };
            if (count <= 6) return id;
            var ext = hi - lo; int axis = ext.x >= ext.y && ext.x >= ext.z ? 0 : ext.y >= ext.z ? 1 : 2;
            for (int i = start; i < start + count; i++) keys[i] = cent[order[i]][axis];
            Array.Sort(keys, order, start, count);
            int half = count / 2;
            int l = Build(start, half), r = Build(start + half, count - half);
            nodes[id].left = l; nodes[id].right = r; nodes[id].count = 0;
            return id;
        }

        static bool HitBox(Vector3 lo, Vector3 hi, Vector3 o, Vector3 inv, float max)
        {
            float t0 = 0, t1 = max;
            for (int a = 0; a < 3; a++)
            {
                float n = (lo[a] - o[a]) * inv[a], f = (hi[a] - o[a]) * inv[a];
                if (float.IsNaN(n) || float.IsNaN(f)) { if (o[a] < lo[a] || o[a] > hi[a]) return false; continue; }
                if (n > f) (n, f) = (f, n);
                t0 = Math.Max(t0, n); t1 = Math.Min(t1, f);
                if (t0 > t1) return false;
            }
            return true;
        }

        // Nearest front-facing hit along o + t·d (t in units of d); flip = the mesh is mirrored.
        public bool Raycast(Vector3 o, Vector3 d, float max, bool flip, out float best, out int face, out Vector3 normal)
        {
            best = max; face = -1; normal = default;
            if (tri.Length == 0) return false;
            var inv = new Vector3(1f / d.x, 1f / d.y, 1f / d.z);
            var stack = new Stack<int>(); stack.Push(0);
            while (stack.Count > 0)
            {
                var node = nodes[stack.Pop()];
                if (!HitBox(node.lo, node.hi, o, inv, best)) continue;
                if (node.left >= 0) { stack.Push(node.left); stack.Push(node.right); continue; }
                for (int i = node.start; i < node.start + node.count; i++)
                {
                    int f = order[i];
                    Vector3 a = v[tri[f * 3]], e1 = v[tri[f * 3 + 1]] - a, e2 = v[tri[f * 3 + 2]] - a;
                    var fn = Vector3.Cross(e1, e2); if (flip) fn = -fn;
                    if (Vector3.Dot(fn, d) >= 0) continue; // back face: Unity's queries skip it
                    var p = Vector3.Cross(d, e2); float det = Vector3.Dot(e1, p);
                    if (Math.Abs(det) < 1e-12f) continue;
                    float invDet = 1f / det; var s = o - a;
                    const float edge = 1e-5f;   // a ray along a shared edge hits one of its triangles whatever the rounding
                    float u = Vector3.Dot(s, p) * invDet; if (u < -edge || u > 1 + edge) continue;
                    var q = Vector3.Cross(s, e1); float w = Vector3.Dot(d, q) * invDet; if (w < -edge || u + w > 1 + edge) continue;
                    float t = Vector3.Dot(e2, q) * invDet;
                    if (t >= 0 && t <= best) { best = t; face = f; normal = fn; }
                }
            }
            return face >= 0;
        }

    }
}
