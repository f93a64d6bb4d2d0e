/*
 * Builds filled and stroked vector shapes into a UI VertexHelper. Every shape is reduced to a
 * polygon and passed to Fill, which ear-clips it into triangles and adds a transparent outer ring
 * whose width comes from the physical size given at construction. Points live in a 64-unit square
 * with y up, scaled by the rect's shorter side and centred in it, and colours are tinted as each
 * vertex is written.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo
{
    /// <summary>Small vector-path canvas. Coordinates are top-left pixels;
    /// quads are mapped into the caller's UI rect.</summary>
    internal sealed partial class StudyIconCanvas
    {
        private readonly VertexHelper mesh;
        private readonly Rect rect;
        private readonly Color tint;
        private readonly float fringe;
        private readonly bool monochrome;

        public StudyIconCanvas(VertexHelper mesh, Rect rect, Color tint, float physicalSize, bool monochrome = false)
        {
            this.mesh = mesh;
            this.rect = rect;
            this.tint = tint;
            this.monochrome = monochrome;
            // Fringe is in 64-unit space and shrinks as the icon grows: physicalSize 24 gives
            // 41.6/24 ≈ 1.73; 12 or smaller gives 3.47, clamped to 3; 200 gives .21, raised to
            // .25.
            fringe = Mathf.Clamp(41.6f / Mathf.Max(physicalSize, 12), .25f, 3);
        }

        /// <summary>
        /// Monochrome keeps only the source alpha and takes RGB from the tint; otherwise colours
        /// multiply component-wise.
        /// </summary>
        private Color C(Color c) => monochrome
            ? new Color(tint.r, tint.g, tint.b, c.a * tint.a)
            : c * tint;

        // 64 units square, y up, centred in the rect.
        private Vector3 P(Vector2 p) => new Vector3(rect.center.x + (p.x - 32) * Mathf.Min(rect.width, rect.height) / 64, rect.center.y + (p.y - 32) * Mathf.Min(rect.width, rect.height) / 64);

        private int V(Vector2 p, Color c)
        {
            int index = mesh.currentVertCount;
            mesh.AddVert(P(p), C(c), Vector2.zero);
            return index;
        }

        /// <summary>
        /// Twice the signed triangle area: positive when a→b→c turns counterclockwise.
        /// </summary>
        private static float Cross(Vector2 a, Vector2 b, Vector2 c) =>
            (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);

        public void Fill(Color color, params Vector2[] points)
        {
            if (points.Length < 3) return;
            // Consecutive points closer than 0.01 are merged and a repeated closing point is
            // dropped; fewer than three distinct points draw nothing.
            List<Vector2> cleaned = new List<Vector2>(points.Length);
            foreach (Vector2 p in points)
                if (cleaned.Count == 0 || (cleaned[cleaned.Count - 1] - p).sqrMagnitude > .0001f)
                    cleaned.Add(p);
            if (cleaned.Count > 2 && (cleaned[0] - cleaned[cleaned.Count - 1]).sqrMagnitude < .0001f)
                cleaned.RemoveAt(cleaned.Count - 1);
            if (cleaned.Count < 3) return;
            // Shoelace sum; a negative total means clockwise order, which is reversed so the ear
            // and fringe steps can assume counterclockwise winding.
            float area = 0;
            for (int i = 0; i < cleaned.Count; i++)
                area += cleaned[i].x * cleaned[(i + 1) % cleaned.Count].y - cleaned[(i + 1) % cleaned.Count].x * cleaned[i].y;
            if (area < 0) cleaned.Reverse();
            int start = mesh.currentVertCount;
            foreach (Vector2 p in cleaned) V(p, color);
            List<int> remaining = new List<int>();
            for (int i = 0; i < cleaned.Count; i++) remaining.Add(i);
            // Ear clipping: each pass removes one convex vertex whose triangle holds no other
            // remaining vertex. The n² guard bounds the loop, and a pass that finds no ear stops
            // it, leaving the rest untriangulated.
            int guard = cleaned.Count * cleaned.Count;
            while (remaining.Count > 2 && guard-- > 0)
            {
                bool cut = false;
                for (int r = 0; r < remaining.Count; r++)
                {
                    int previous = remaining[(r + remaining.Count - 1) % remaining.Count];
                    int current = remaining[r];
                    int next = remaining[(r + 1) % remaining.Count];
                    if (Cross(cleaned[previous], cleaned[current], cleaned[next]) <= .0001f) continue;
                    bool blocked = false;
                    // Points lying on the candidate triangle's edges also block it, because of the
                    // small negative tolerance.
                    foreach (int test in remaining)
                        if (test != previous && test != current && test != next &&
                            Cross(cleaned[previous], cleaned[current], cleaned[test]) > -.0001f &&
                            Cross(cleaned[current], cleaned[next], cleaned[test]) > -.0001f &&
                            Cross(cleaned[next], cleaned[previous], cleaned[test]) > -.0001f)
                        {
                            blocked = true;
                            break;
                        }
                    if (blocked) continue;
                    mesh.AddTriangle(start + previous, start + current, start + next);
                    remaining.RemoveAt(r);
                    cut = true;
                    break;
                }
                if (!cut) break;
            }
            // A zero-alpha outward ring approximates anti-aliasing.
            Color clear = new Color(color.r, color.g, color.b, 0);
            for (int i = 0; i < cleaned.Count; i++)
            {
                int previous = (i + cleaned.Count - 1) % cleaned.Count;
                int next = (i + 1) % cleaned.Count;
                Vector2 a = (cleaned[i] - cleaned[previous]).normalized;
                Vector2 b = (cleaned[next] - cleaned[i]).normalized;
                // With counterclockwise winding the right-hand normal (y, -x) points outward;
                // averaging both edge normals gives the corner direction.
                Vector2 normal = (new Vector2(a.y, -a.x) + new Vector2(b.y, -b.x)).normalized;
                V(cleaned[i] + normal * fringe, clear);
                // These quads join each edge to its outer copy; the next outer vertex may be added
                // in a later iteration, and all exist once the loop ends.
                mesh.AddTriangle(start + i, start + next, start + cleaned.Count + i);
                mesh.AddTriangle(start + next, start + cleaned.Count + next, start + cleaned.Count + i);
            }
        }

        public void Oval(float x, float y, float rx, float ry, Color color)
        {
            // 28 points about 12.9 degrees apart; Fill closes the polygon itself.
            var p = new Vector2[28];
            for (int i = 0; i < p.Length; i++)
            {
                float a = i * Mathf.PI * 2 / p.Length;
                p[i] = new Vector2(x + Mathf.Cos(a) * rx, y + Mathf.Sin(a) * ry);
            }
            Fill(color, p);
        }

        public void Stroke(Color color, float width, params Vector2[] p)
        {
            for (int i = 1; i < p.Length; i++)
            {
                // Left-hand normal scaled to half the width; a zero-length segment gives a zero
                // normal, a degenerate quad that Fill discards.
                var n = new Vector2(-(p[i] - p[i - 1]).y, (p[i] - p[i - 1]).x).normalized * width / 2f;
                Fill(color, p[i - 1] + n, p[i] + n, p[i] - n, p[i - 1] - n);
            }
            // Eight-segment discs round off the caps and joins.
            foreach (var point in p)
            {
                var ring = new Vector2[8];
                for (int i = 0; i < ring.Length; i++)
                {
                    float a = i * Mathf.PI / 4f;
                    ring[i] = point + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * width / 2f;
                }
                Fill(color, ring);
            }
        }

        public static readonly Color Edge = new Color(.294f, .231f, .196f);

        public void Outline(Color color, float width, params Vector2[] p)
        {
            // Only the interior uses color; the border is drawn in Edge. The points are copied
            // with the first repeated at the end so the stroke closes.
            Fill(color, p);
            var closed = new Vector2[p.Length + 1];
            p.CopyTo(closed, 0);
            closed[p.Length] = p[0];
            Stroke(Edge, width, closed);
        }

        public void Ring(float x, float y, float rx, float ry, float width, Color c)
        {
            // 29 points over 28 steps make the last point equal the first, closing the stroke.
            var p = new Vector2[29];
            for (int i = 0; i < p.Length; i++)
            {
                float a = i * Mathf.PI * 2 / (p.Length - 1);
                p[i] = new Vector2(x + Mathf.Cos(a) * rx, y + Mathf.Sin(a) * ry);
            }
            Stroke(c, width, p);
        }

        public void Round(float x, float y, float w, float h, float radius, Color color)
        {
            radius = Mathf.Min(radius, Mathf.Min(w, h) * .5f);
            var p = new List<Vector2>();
            // Corners run counterclockwise from top-right (0) through top-left and bottom-left to
            // bottom-right, each a 90-degree arc of six points at 18-degree steps. When radius is
            // half the shorter side, arc ends meet and Fill's merging removes the duplicates.
            for (int corner = 0; corner < 4; corner++)
            {
                float cx = corner == 0 || corner == 3 ? x + w - radius : x + radius;
                var center = new Vector2(cx, corner < 2 ? y + h - radius : y + radius);
                for (int i = 0; i <= 5; i++)
                {
                    float a = (corner * 90 + i * 18) * Mathf.Deg2Rad;
                    p.Add(center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * radius);
                }
            }
            Fill(color, p.ToArray());
        }

        public void Curve(Color color, float width, Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            // Eleven samples of the cubic Bézier at t = 0, 0.1, …, 1, including both end points.
            var p = new Vector2[11];
            for (int i = 0; i < p.Length; i++)
            {
                float t = i / 10f, m = 1 - t;
                p[i] = m * m * m * a + 3 * m * m * t * b + 3 * m * t * t * c + t * t * t * d;
            }
            Stroke(color, width, p);
        }

        public void Bezier(Color fill, float width, params Vector2[] control)
        {
            // After the start point, controls are read in threes (two handles, then an end point),
            // each segment sampled at eight steps; a leftover group of one or two is ignored.
            // Seven controls give two segments and 17 points.
            var points = new List<Vector2> { control[0] };
            for (int i = 1; i + 2 < control.Length; i += 3)
            {
                Vector2 a = points[points.Count - 1];
                for (int step = 1; step <= 8; step++)
                {
                    float t = step / 8f, m = 1 - t;
                    points.Add(m * m * m * a + 3 * m * m * t * control[i] +
                               3 * m * t * t * control[i + 1] + t * t * t * control[i + 2]);
                }
            }
            // A positive width adds an Edge-coloured border around the fill.
            if (width > 0) Outline(fill, width, points.ToArray());
            else Fill(fill, points.ToArray());
        }
    }
}
