/*
 * Computes pavement heights on a grid of cell corners. Each road cell takes its corner floors from
 * terrain sampled across the cell, and its corners start from blurred terrain. Corners facing
 * buildings or bridges are pinned to fixed heights. Six averaging passes then smooth the free
 * corners without letting them drop below their floor. Top interpolates these corners at any world
 * position and fills unknown corners lazily. RoadJunctionArt builds curb segments for a junction
 * tile from its open sides and splits a curb into short pieces.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    /// <summary>隣接する道路頂点を平滑化し、道路ごとの端を離さない共通舗装高さを作ります。</summary>
    public sealed class RoadGradePlan
    {
        readonly InnLandscape land;
        readonly Dictionary<Vector2Int, float> heights = new Dictionary<Vector2Int, float>();

        /// <summary>橋は専用の高さ、それ以外の道路は平滑後も最低路面高を保ちます。</summary>
        public RoadGradePlan(StudySave save, InnLandscape land, IReadOnlyDictionary<Vector2Int, float> bridges)
        {
            this.land = land;
            // Ground-floor streets and motor roads plus access cells, minus bridge cells, which
            // receive bridge heights later.
            HashSet<Vector2Int> cells = save.buildings.Where(b => b.floor == 0 && (b.kind == BuildingKind.Street || b.kind == BuildingKind.MotorRoad))
                .Select(b => new Vector2Int(b.x, b.z)).ToHashSet();
            if (save.access?.cells != null) cells.UnionWith(save.access.cells);
            cells.ExceptWith(bridges.Keys);
            var terrainFloor = new Dictionary<Vector2Int, float>();
            var connections = new Dictionary<Vector2Int, float>();
            foreach (Vector2Int cell in cells)
            {
                Vector3 p = StudyWorld.Position(cell.x, cell.y);
                // Max over a 5x5 grid of samples spanning the cell, plus 0.09, so the road clears
                // the highest ground beneath it.
                float track = float.NegativeInfinity;
                // 地形は面ごとに上り下りするため、路面幅に収まる許容値を使って
                // 車線や歩道の端が道路脇の旧高さへ戻らないようにします。
                for (int x = 0; x <= 4; x++)
                    for (int z = 0; z <= 4; z++)
                        track = Mathf.Max(track, RoadSurface.Ground(land, p.x + (x / 4f - .5f) * StudyRules.CellSize, p.z + (z / 4f - .5f) * StudyRules.CellSize) + .09f);
                foreach (Vector2Int corner in Corners(cell))
                {
                    // A corner shared by up to four road cells keeps the highest of their floors.
                    terrainFloor[corner] = Mathf.Max(terrainFloor.GetValueOrDefault(corner, float.NegativeInfinity), track);
                    heights[corner] = Mathf.Max(Smoothed(corner), terrainFloor[corner]);
                }
            }
            foreach (Vector2Int cell in cells)
                foreach (Vector2Int d in StudyRules.Directions)
                {
                    // Only a ground-floor neighbour that is not a road, bridge or natural ground
                    // pins the shared edge to 0.1965.
                    Building adjacent = StudyRules.At(save, cell.x + d.x, cell.y + d.y, 0);
                    if (adjacent == null || adjacent.floor != 0 || adjacent.kind == BuildingKind.Street ||
                        adjacent.kind == BuildingKind.Bridge || adjacent.kind == BuildingKind.MotorRoad ||
                        TownAmenities.NaturalGround(adjacent.kind)) continue;
                    // Keeps the two corners on the side facing d. For d = (-1,0), these are the
                    // corners with x == cell.x.
                    foreach (Vector2Int corner in Corners(cell))
                        if (d.x < 0 && corner.x == cell.x || d.x > 0 && corner.x == cell.x + 1 || d.y < 0 && corner.y == cell.y || d.y > 0 && corner.y == cell.y + 1)
                            connections[corner] = .1965f;
                }
            // Bridge heights are written after building pins, so they win on shared corners.
            foreach (KeyValuePair<Vector2Int, float> b in bridges)
                foreach (Vector2Int corner in Corners(b.Key)) connections[corner] = b.Value;
            foreach (KeyValuePair<Vector2Int, float> c in connections) heights[c.Key] = c.Value;
            // Pinned corners stay fixed. Each free corner becomes (2*self + existing 4-neighbours)
            // / (2 + count). For example, 1.0 with neighbours 1.2 and 1.2 gives 1.1. Reading from
            // the unchanged heights while writing to next keeps a pass independent of iteration
            // order.
            for (int pass = 0; pass < 6; pass++)
            {
                var next = new Dictionary<Vector2Int, float>(heights);
                foreach (KeyValuePair<Vector2Int, float> h in heights)
                {
                    if (connections.ContainsKey(h.Key)) continue;
                    float sum = h.Value * 2; int n = 2;
                    foreach (Vector2Int d in StudyRules.Directions)
                        if (heights.TryGetValue(h.Key + d, out float other)) { sum += other; n++; }
                    next[h.Key] = Mathf.Max(terrainFloor.GetValueOrDefault(h.Key, float.NegativeInfinity), sum / n);
                }
                heights.Clear();
                foreach (KeyValuePair<Vector2Int, float> h in next) heights[h.Key] = h.Value;
            }
        }
        float Smoothed(Vector2Int corner)
        {
            // Subtracting 0.5 turns a corner index into the position StudyWorld uses for cell
            // centres.
            Vector3 o = StudyWorld.Position(corner.x - .5f, corner.y - .5f);
            // The binomial weights form a 5x5 kernel summing to 256. It samples terrain at unit
            // offsets, and the result is raised by 0.3065.
            int[] w = { 1, 4, 6, 4, 1 };
            float sum = 0;
            for (int x = 0; x < 5; x++)
                for (int z = 0; z < 5; z++)
                    sum += RoadSurface.Ground(land, o.x + x - 2, o.z + z - 2) * w[x] * w[z];
            return sum / 256 + .3065f;
        }
        /// <summary>
        /// A corner outside the plan is filled with smoothed terrain and cached for later calls.
        /// </summary>
        float Height(Vector2Int c) => heights.TryGetValue(c, out float h) ? h : heights[c] = Smoothed(c);
        /// <summary>格子位置を連続した路面高さへ直線補間します。</summary>
        public float Top(float x, float z)
        {
            // The offsets 6 and 5 map world coordinates onto the corner indices used as keys in
            // heights.
            float gx = x / StudyRules.CellSize + 6, gz = z / StudyRules.CellSize + 5;
            int x0 = Mathf.FloorToInt(gx), z0 = Mathf.FloorToInt(gz);
            float tx = gx - x0, tz = gz - z0;
            // Bilinear blend of the four surrounding corners, never lower than 0.06 above the
            // local ground.
            return Mathf.Max(Mathf.Lerp(
                Mathf.Lerp(Height(new Vector2Int(x0, z0)), Height(new Vector2Int(x0 + 1, z0)), tx),
                Mathf.Lerp(Height(new Vector2Int(x0, z0 + 1)), Height(new Vector2Int(x0 + 1, z0 + 1)), tx), tz),
                RoadSurface.Ground(land, x, z) + .06f);
        }
        internal static IEnumerable<Vector2Int> Corners(Vector2Int c)
        {
            // The corners are the cell itself, then +x, +z (stored in y) and both.
            yield return c; yield return c + Vector2Int.right; yield return c + Vector2Int.up; yield return c + Vector2Int.one;
        }
    }
    /// <summary>縦横接続と路面高のずれを、連続した歩車道の線と傾斜面で覆います。</summary>
    public static class RoadJunctionArt
    {
        /// <summary>
        /// gaps holds the unit directions that open onto road. Each closed side gets a curb at
        /// 1.085 along d. The curb runs to 1.15 where the perpendicular side is open and stops at
        /// 0.885 otherwise.
        /// </summary>
        public static List<(Vector2 a, Vector2 b)> CurbEdges(HashSet<Vector2Int> gaps)
        {
            const float inner = .885f;
            const float outer = 1.15f;
            var result = new List<(Vector2 a, Vector2 b)>();
            foreach (Vector2Int d in StudyRules.Directions)
            {
                if (gaps.Contains(d)) continue;
                Vector2Int side = new Vector2Int(d.y, d.x);
                float left = gaps.Contains(-side) ? -outer : -inner;
                float right = gaps.Contains(side) ? outer : inner;
                result.Add(((Vector2)d * 1.085f + (Vector2)side * left, (Vector2)d * 1.085f + (Vector2)side * right));
            }
            // 道路に面していない広場の外周も、一目で分かる歩車道の段差に合わせます。
            foreach (int side in new[] { -1, 1 }) foreach (int along in new[] { -1, 1 })
            {
                // A corner gets an arc only when both adjacent sides are closed. The arc has
                // radius 0.2 around (±0.885, ±0.885) and is split into four π/8 steps covering a
                // quarter circle.
                if (gaps.Contains(new Vector2Int(side, 0)) || gaps.Contains(new Vector2Int(0, along))) continue;
                Vector2 c = new Vector2(side * inner, along * inner);
                for (int edge = 0; edge < 4; edge++)
                {
                    float a = edge * Mathf.PI / 8, b = (edge + 1) * Mathf.PI / 8;
                    result.Add((c + new Vector2(side * Mathf.Cos(a), along * Mathf.Sin(a)) * .2f,
                              c + new Vector2(side * Mathf.Cos(b), along * Mathf.Sin(b)) * .2f));
                }
            }
            return result;
        }
        public static List<(Vector3 from, Vector3 to)> CurbSections(Transform curb, Transform space)
        {
            // The longer of the local x and z scales gives the curb's axis. Its unit-length ends
            // are mapped into space.
            Vector3 axis = curb.localScale.x > curb.localScale.z ? Vector3.right : Vector3.forward;
            Vector3 a = space.InverseTransformPoint(curb.TransformPoint(-axis * .5f));
            Vector3 b = space.InverseTransformPoint(curb.TransformPoint(axis * .5f));
            // Pieces are at most 0.38 long, with at least one. A length of 1.0 gives three pieces
            // of about 0.333.
            int count = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(a, b) / .38f));
            var points = new List<(Vector3, Vector3)>();
            for (int i = 0; i < count; i++)
                points.Add((Vector3.Lerp(a, b, i / (float)count), Vector3.Lerp(a, b, (i + 1) / (float)count)));
            return points;
        }
    }
}
