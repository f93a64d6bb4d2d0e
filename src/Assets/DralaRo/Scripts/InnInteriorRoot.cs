/*
 * Hangs off a building instance and builds one chamfered box mesh, which interior furniture
 * shares, only when Bevel is first read. The Bevel getter takes ring corners from OctagonCorner,
 * keeps the result in a field, and OnDestroy frees it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DralaRo
{
    /// <summary>
    /// 施設インスタンスにぶら下げる室内ルート。家具の共通メッシュは必要になるまで作らない。
    /// </summary>
    public sealed class InnInteriorRoot : MonoBehaviour
    {
        public BuildingKind kind;
        public float width;
        public float depth;

        /// <summary>
        /// Null until Bevel is first read; after that it holds the one mesh that every later read
        /// returns.
        /// </summary>
        private Mesh bevel;

        /// <summary>
        /// 室内家具の共通メッシュとなる面取り付きの八角柱。初回アクセスで作り、以降は使い回す。
        /// </summary>
        public Mesh Bevel
        {
            get
            {
                if (bevel != null) return bevel;
                var vertices = new System.Collections.Generic.List<Vector3>();
                var triangles = new System.Collections.Generic.List<int>();
                // Each quad gets four new vertices instead of sharing them, so RecalculateNormals
                // gives flat, hard-edged faces.
                void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
                {
                    int first = vertices.Count;
                    vertices.AddRange(new[] { a, b, c, d });
                    triangles.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
                }
                // 側面。4段の八角形リングを3層の四角形でつなぐ。
                for (int layer = 0; layer < 3; layer++)
                    for (int corner = 0; corner < 8; corner++)
                        Quad(OctagonCorner(layer, corner), OctagonCorner(layer + 1, corner), OctagonCorner(layer + 1, corner + 1), OctagonCorner(layer, corner + 1));
                // 上面と底面は中心からの三角形で閉じる。
                for (int corner = 0; corner < 8; corner++)
                {
                    int first = vertices.Count;
                    // The top and bottom fans list their corners in opposite order, so the two
                    // caps face opposite ways.
                    vertices.AddRange(new[] { new Vector3(0, .5f, 0), OctagonCorner(3, corner + 1), OctagonCorner(3, corner) });
                    triangles.AddRange(new[] { first, first + 1, first + 2 });
                    first = vertices.Count;
                    vertices.AddRange(new[] { new Vector3(0, -.5f, 0), OctagonCorner(0, corner), OctagonCorner(0, corner + 1) });
                    triangles.AddRange(new[] { first, first + 1, first + 2 });
                }
                bevel = new Mesh { name = "室内家具の共通面取り" };
                bevel.SetVertices(vertices);
                bevel.SetTriangles(triangles, 0);
                bevel.RecalculateNormals();
                bevel.RecalculateBounds();
                return bevel;
            }
        }

        void OnDestroy()
        {
            // A mesh made in code is not freed along with its GameObject, so it is destroyed here.
            if (bevel != null) Destroy(bevel);
        }

        internal static Vector3 OctagonCorner(int layer, int corner)
        {
            // Layers 0 to 3 sit at heights -0.5, -0.44, 0.44 and 0.5, and the outer two shrink to
            // half 0.44, which bevels the top and bottom edges.
            float height = layer == 2 ? .44f : layer == 1 ? -.44f : layer == 0 ? -.5f : .5f;
            float half = (layer == 0 || layer == 3) ? .44f : .5f;
            // With half 0.5, corner 1 is (0.44, -0.5) and corner 2 is (0.5, -0.44), leaving one
            // chamfer facet between them.
            float radius = half - .06f;
            // The modulo wraps corner + 1 = 8 back to corner 0, which closes each ring.
            Vector2 c = (corner % 8) switch
            {
                0 => new(-radius, -half), 1 => new(radius, -half), 2 => new(half, -radius), 3 => new(half, radius),
                4 => new(radius, half), 5 => new(-radius, half), 6 => new(-half, radius), _ => new(-half, -radius),
            };
            return new(c.x, height, c.y);
        }
    }
}
