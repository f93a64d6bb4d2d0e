/*
 * Builds the exterior of an inn layout: one continuous tiled roof per wing, eave and ridge trim,
 * roof accents, wall facades and the main entry. Create is the single entry point and runs in a
 * fixed order. It assigns each grid cell a roof level, floods same-level cells into Wings and
 * refines each wing onto a fine grid. It then splits the fine samples that neighbouring wings
 * share, and builds roofs, accents, facades and the entry in that order. Height turns a plan
 * position into a roof height from its distance to the wing outline, and both roofs and facades
 * read it. levels, wingAt, coveredCells, Wings and RoofAccents are filled once by Create and read
 * by everything after it.
 */
using System.Collections.Generic;
using System.Linq;
using MountainInn;
using TMPro;
using UnityEngine;
namespace DralaRo
{
    // The exterior grid and its interior ownership remain unchanged. The roof,
    // however, is solved as one continuous surface: exposed wings at the same
    // level use one eave height and share neighbouring ridges.
    public sealed class InnComplexExterior : MonoBehaviour
    {
        /// <summary>
        /// One connected block of same-level cells. cells is its grid footprint and exposedCells
        /// the part not under an upper storey. fine holds the fine-grid samples that carry roof
        /// surface. boundary outlines fine, while profileBoundary outlines the untrimmed exposed
        /// footprint and drives Height. maxY is the highest roof or accent point, which RoofHeight
        /// reports.
        /// </summary>
        public sealed class Wing
        {
            public int level; public float eave, maxY; public bool mainEntry = true;
            /// <summary>
            /// Counts of joined ridge, valley and flashing runs, written by JoinedRoof after
            /// merging; nothing in this class reads them back.
            /// </summary>
            public int ridgeRuns, valleyRuns, flashingRuns;
            public readonly HashSet<Vector2Int> cells = new(), exposedCells = new(), fine = new();
            public readonly List<Boundary> boundary = new(), profileBoundary = new();
        }
        /// <summary>
        /// A segment in plan; the vector's y component holds world z.
        /// </summary>
        public struct Boundary { public Vector2 a, b; public Boundary(Vector2 p, Vector2 q) { a = p; b = q; } }
        /// <summary>
        /// Accumulates loose triangles with planar UVs until Mesh turns them into a Unity mesh.
        /// </summary>
        private sealed class Geometry
        {
            public readonly List<Vector3> vertices = new();
            private readonly List<int> triangles = new();
            private readonly List<Vector2> uv = new();
            public void Triangle(Vector3 a, Vector3 b, Vector3 c, bool roof = false)
            {
                // Each triangle appends its own three vertices and shares none, so
                // RecalculateNormals later gives every face a flat, faceted normal.
                int i = vertices.Count; vertices.AddRange(new[] { a, b, c }); triangles.AddRange(new[] { i, i + 1, i + 2 });
                Vector3 n = Vector3.Cross(b - a, c - a);
                // Roof faces that slope toward ±x (normal more x than z) swap the projection axes,
                // so tile rows run across the slope on both slope orientations.
                foreach (Vector3 v in new[] { a, b, c })
                    uv.Add(roof && Mathf.Abs(n.x) > Mathf.Abs(n.z) ? new Vector2(v.z * 0.6f, v.x * 0.45f) : new Vector2(v.x * 0.6f, v.z * 0.45f));
            }
            /// <summary>
            /// Splits the quad along the a–c diagonal, so a, b, c, d must go around the perimeter
            /// in order.
            /// </summary>
            public void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d) { Triangle(a, b, c); Triangle(a, c, d); }
            /// <summary>
            /// Emits a closed six-sided box around the segment a–b. width is measured horizontally
            /// across the run and height straight up, so a sloping run keeps a vertical
            /// cross-section.
            /// </summary>
            public void Beam(Vector3 a, Vector3 b, float width, float height)
            {
                Vector3 direction = b - a;
                // Runs shorter than about 0.001 units are dropped rather than normalised.
                if (direction.sqrMagnitude < .000001f) return;
                Vector3 side = Vector3.Cross(direction.normalized, Vector3.up).normalized * width * .5f, vert = Vector3.up * height * .5f;
                Quad(a - side + vert, a + side + vert, b + side + vert, b - side + vert); Quad(a + side - vert, a - side - vert, b - side - vert, b + side - vert);
                Quad(a - side - vert, a - side + vert, b - side + vert, b - side - vert); Quad(a + side + vert, a + side - vert, b + side - vert, b + side + vert);
                Quad(a - side - vert, a + side - vert, a + side + vert, a - side + vert); Quad(b - side + vert, b + side + vert, b + side - vert, b - side - vert);
            }
            public Mesh Mesh(string name)
            {
                // 16-bit indices can address at most 65536 vertices, so larger meshes switch to
                // 32-bit indices.
                Mesh m = new() { name = name, indexFormat = vertices.Count > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16 };
                m.SetVertices(vertices); m.SetTriangles(triangles, 0); m.SetUVs(0, uv); m.RecalculateNormals(); m.RecalculateBounds(); return m;
            }
        }
        // A local, purely decorative roof projection.
        public sealed class RoofAccent
        {
            /// <summary>
            /// front is the accent's base point, and inward is the unit plan direction from there
            /// into the roof. width is measured across inward and depth along it. top is filled in
            /// by BuildRoofAccent.
            /// </summary>
            public Wing wing; public string kind; public Vector2 front, inward; public float width, depth, top;
        }
        private struct RoofRun { public Vector3 a, b; public RoofRun(Vector3 first, Vector3 last) { a = first; b = last; } }
        /// <summary>
        /// Each grid cell is divided into this many fine cells along each axis.
        /// </summary>
        public const int Subdivisions = 8;
        public readonly List<Wing> Wings = new();
        public readonly List<RoofAccent> RoofAccents = new();
        /// <summary>
        /// Roof level per grid cell: 0 for paths and passages, 1 for enclosed rooms, 2 for a lodge
        /// in the full exterior view.
        /// </summary>
        private readonly Dictionary<Vector2Int, int> levels = new();
        private readonly Dictionary<Vector2Int, Wing> wingAt = new();
        /// <summary>
        /// In a single-floor view, cells where a roofed building occupies the storey above; roofs
        /// and walls there are suppressed.
        /// </summary>
        private readonly HashSet<Vector2Int> coveredCells = new();
        private Transform outside;
        /// <summary>
        /// Meshes created through Make; OnDestroy destroys them.
        /// </summary>
        private readonly List<Mesh> owned = new();
        private StudySave layout;
        private TMP_FontAsset signageFont;
        /// <summary>
        /// -1 means the full exterior; any other value renders one storey.
        /// </summary>
        private int viewFloor = -1;
        /// <summary>
        /// Static, so one tile material and texture are shared by every instance once TileMaterial
        /// has built them.
        /// </summary>
        private static Material tiles;
        private static readonly Color Timber = OnsenStyle.Timber, Siding = OnsenStyle.Siding, Plaster = OnsenStyle.Plaster, Glass = OnsenStyle.Glass;
        private static readonly Vector2Int[] Directions = { Vector2Int.down, Vector2Int.up, Vector2Int.left, Vector2Int.right };
        /// <summary>
        /// Used as the width of one fine cell when snapping boundary lines and converting positions
        /// back to fine indices.
        /// </summary>
        private const float Step = 0.2875f;
        public IReadOnlyDictionary<Vector2Int, int> Levels => levels;
        public static bool Enclosed(BuildingKind kind) => kind != BuildingKind.Path && !InnExpansion.Passage(kind) && !FloorRules.Outdoor(kind) && !GuestRoomRules.HasOwnRoof(kind);
        /// <summary>
        /// The material key gets a "Complex" prefix, so "Stone" is requested as "ComplexStone".
        /// </summary>
        private static GameObject Box(Transform p, string n, Vector3 at, Vector3 size, string material, Color color) => InnArt.Box(p, n, at, size, "Complex" + material, color);
        /// <summary>
        /// Nothing here is cleared first, so a second call on the same component appends more
        /// wings, accents and geometry to the existing ones.
        /// </summary>
        public void Create(StudySave save, TMP_FontAsset font, int floor = -1)
        {
            layout = save; signageFont = font; viewFloor = floor;
            if (floor >= 0)
            {
                // A roofed building covers a cell when it spans the storey above the viewed one.
                // For example, with floor 0 a building on floor 0 with two storeys covers its own
                // cells, because 0 <= 1 and 0 + 2 > 1.
                foreach (Building b in save.buildings.Where(b => FloorRules.Roofed(b) && b.floor <= floor + 1 && b.floor + b.Storeys > floor + 1))
                    for (int z = b.z; z < b.z + b.H; z++) for (int x = b.x; x < b.x + b.W; x++) coveredCells.Add(new Vector2Int(x, z));
            }
            // In a floor view only buildings present on that storey count; with floor < 0 every
            // building counts.
            foreach (Building b in save.buildings)
                if ((floor < 0 || (b.floor <= floor && b.floor + b.Storeys > floor)) && (Enclosed(b.kind) || b.kind == BuildingKind.Path || InnExpansion.Passage(b.kind)))
                {
                    // A later building overwrites an earlier one's level on the same cell.
                    int l = b.kind == BuildingKind.Path || InnExpansion.Passage(b.kind) ? 0 : b.kind == BuildingKind.Lodge && floor < 0 ? 2 : 1;
                    for (int z = b.z; z < b.z + b.H; z++) for (int x = b.x; x < b.x + b.W; x++) levels[new Vector2Int(x, z)] = l;
                }
            // A path cell squeezed between two level-1 cells, left and right or above and below,
            // is promoted to level 1. The loop repeats because each promotion can complete another
            // cell's pair. A path two cells wide is never filled, since neither cell has a level-1
            // neighbour on both sides.
            bool filled; do { filled = false;
                // The open cells are copied to an array first because levels is changed inside the
                // loop.
                foreach (Vector2Int open in levels.Where(kv => kv.Value == 0).Select(kv => kv.Key).ToArray())
                    if (Q(open + Vector2Int.left) && Q(open + Vector2Int.right) || Q(open + Vector2Int.up) && Q(open + Vector2Int.down)) { levels[open] = 1; filled = true; }
                bool Q(Vector2Int p) => levels.TryGetValue(p, out int v) && v == 1; } while (filled);
            HashSet<Vector2Int> pending = levels.Keys.ToHashSet();
            while (pending.Count > 0)
            {
                // Starting from the lowest y, then the lowest x, keeps wing order, and with it
                // accent placement and fine-sample ownership, the same for the same layout.
                Vector2Int start = pending.OrderBy(p => p.y).ThenBy(p => p.x).First();
                int l = levels[start];
                // Base eave heights: 4.15 for level 2, 1.93 for level 0, 2.51 for level 1.
                Wing wing = new() { level = l, eave = l == 2 ? 4.15f : l == 0 ? 1.93f : 2.51f, mainEntry = floor <= 0 };
                // Cells leave pending when they are enqueued, so no cell is queued twice or joins
                // two wings.
                Queue<Vector2Int> q = new(); q.Enqueue(start); pending.Remove(start);
                while (q.Count > 0)
                {
                    Vector2Int c = q.Dequeue(); wing.cells.Add(c); wingAt[c] = wing;
                    foreach (Vector2Int d in Directions)
                        if (levels.TryGetValue(c + d, out int v) && v == l && pending.Remove(c + d)) q.Enqueue(c + d);
                }
                wing.exposedCells.UnionWith(wing.cells.Where(p => !coveredCells.Contains(p)));
                // The first pass fills fine with every exposed cell plus a one-fine-cell margin
                // and fixes profileBoundary for good.
                Prepare(wing); Wings.Add(wing);
            }
            // Two same-level wings can only meet diagonally, since edge neighbours would have been
            // flooded together. Their margins then overlap on a few fine samples, and each shared
            // sample must end up in exactly one wing.
            Dictionary<(int, Vector2Int), Wing> sharedFacade = new();
            foreach (Wing wing in Wings)
                foreach (Vector2Int fine in wing.fine.ToArray())
                {
                    var key = (wing.level, fine);
                    // The first wing to claim a sample keeps it unless a later wing's own grid
                    // cell contains it. Example: wings at cells (0,0) and (1,1) both hold fine
                    // (8,8). That sample lies in cell (1,1), so it moves to the second wing.
                    if (!sharedFacade.TryGetValue(key, out Wing owner)) { sharedFacade[key] = wing; continue; }
                    // FloorToInt on a float division keeps negative margin samples in the correct
                    // cell; fine x = -1 maps to cell -1, not 0.
                    Vector2Int cell = new(Mathf.FloorToInt(fine.x / (float)Subdivisions), Mathf.FloorToInt(fine.y / (float)Subdivisions));
                    if (wing.cells.Contains(cell) && !owner.cells.Contains(cell)) { owner.fine.Remove(fine); sharedFacade[key] = wing; }
                    else wing.fine.Remove(fine);
                }
            // Fine samples inside covered cells are removed so no lower roof is generated where an
            // upper storey stands.
            if (floor >= 0) foreach (Wing wing in Wings) wing.fine.RemoveWhere(p => coveredCells.Contains(new Vector2Int(Mathf.FloorToInt(p.x / (float)Subdivisions), Mathf.FloorToInt(p.y / (float)Subdivisions))));
            // The second pass only rebuilds boundary from the trimmed fine set. profileBoundary
            // keeps the first-pass outline, so roof slopes do not shift where samples were
            // removed.
            foreach (Wing wing in Wings) Prepare(wing, false);
            outside = new GameObject("連続屋根と外装").transform; outside.SetParent(transform, false);
            // AddRoofAccents must follow Roof for each wing, because JoinedRoof resets maxY and
            // the accents then raise it. AccentFits also checks against the accents of wings
            // already processed.
            foreach (Wing w in Wings) { Roof(w); AddRoofAccents(w); }
            Facades(); if (floor <= 0) Entry(font);
            // Meshes present before combining are recorded so that only the meshes created by
            // StaticBatchingUtility.Combine are handed to InnCombinedOwner. owned still tracks the
            // originals.
            var original = outside.GetComponentsInChildren<MeshFilter>().Select(f => f.sharedMesh).ToHashSet();
            StaticBatchingUtility.Combine(outside.gameObject);
            outside.gameObject.AddComponent<InnCombinedOwner>().meshes = outside.GetComponentsInChildren<MeshFilter>().Select(f => f.sharedMesh)
                .Where(m => m != null && !original.Contains(m)).Distinct().ToArray();
        }
        /// <summary>
        /// Maps a fine-grid vertex index to a plan position. x = 48 gives (48/8 - 6) × CellSize =
        /// 0, and x = 52 gives half a cell.
        /// </summary>
        private static Vector2 Point(int x, int z) => new((x / (float)Subdivisions - 6f) * StudyRules.CellSize, (z / (float)Subdivisions - 5f) * StudyRules.CellSize);
        private static Vector3 XYZ(Vector2 p, float y) => new(p.x, y, p.y);
        /// <summary>
        /// With fill true, builds the fine sample set and the profile outline from exposedCells; in
        /// every case, rebuilds boundary from fine.
        /// </summary>
        private static void Prepare(Wing wing, bool fill = true)
        {
            if (fill)
            {
                // Indices from -1 to Subdivisions give each exposed cell Subdivisions + 2 samples
                // per axis, overhanging its footprint by one fine cell on every side as the eave.
                // Cell (2,3) fills fine x 15..24 and z 23..32.
                foreach (Vector2Int exposed in wing.exposedCells)
                for (int z = -1; z <= Subdivisions; z++) for (int x = -1; x <= Subdivisions; x++) wing.fine.Add(new Vector2Int(exposed.x * Subdivisions + x, exposed.y * Subdivisions + z));
                var profile = new HashSet<Vector2Int>();
                foreach (Vector2Int exposed in wing.exposedCells)
                for (int z = -1; z <= Subdivisions; z++) for (int x = -1; x <= Subdivisions; x++) profile.Add(new Vector2Int(exposed.x * Subdivisions + x, exposed.y * Subdivisions + z));
                Boundaries(profile, wing.profileBoundary);
            }
            Boundaries(wing.fine, wing.boundary);
        }
        /// <summary>
        /// Collects a unit edge on each fine-cell side with no filled neighbour, then merges
        /// collinear touching edges into long segments. The merged segments always run from the
        /// lower to the higher coordinate, so their direction no longer tells which side is inside.
        /// </summary>
        private static void Boundaries(HashSet<Vector2Int> fine, List<Boundary> boundary)
        {
            boundary.Clear();
            foreach (Vector2Int c in fine)
            {
                if (!fine.Contains(c + Vector2Int.down)) boundary.Add(new(Point(c.x, c.y), Point(c.x + 1, c.y)));
                if (!fine.Contains(c + Vector2Int.up)) boundary.Add(new(Point(c.x + 1, c.y + 1), Point(c.x, c.y + 1)));
                if (!fine.Contains(c + Vector2Int.left)) boundary.Add(new(Point(c.x, c.y + 1), Point(c.x, c.y)));
                if (!fine.Contains(c + Vector2Int.right)) boundary.Add(new(Point(c.x + 1, c.y), Point(c.x + 1, c.y + 1)));
            }
            var merged = new List<Boundary>();
            // Edges are grouped by orientation and by their fixed coordinate divided by Step and
            // rounded. This absorbs floating-point noise, so edges on the same grid line share a
            // group.
            foreach (var line in boundary.GroupBy(e => (vertical: Mathf.Abs(e.a.x - e.b.x) < .001f, key: Mathf.RoundToInt((Mathf.Abs(e.a.x - e.b.x) < .001f ? e.a.x : e.a.y) / Step))))
            {
                bool vertical = line.Key.vertical; float at = line.Key.key * Step;
                var spans = line.Select(e => (lo: Mathf.Min(vertical ? e.a.y : e.a.x, vertical ? e.b.y : e.b.x), hi: Mathf.Max(vertical ? e.a.y : e.a.x, vertical ? e.b.y : e.b.x))).OrderBy(e => e.lo).ToArray();
                float lo = spans[0].lo, hi = spans[0].hi; void Add() => merged.Add(vertical ? new Boundary(new(at, lo), new(at, hi)) : new Boundary(new(lo, at), new(hi, at)));
                // Sorted spans that touch within 0.001 extend the current segment, and a gap
                // starts a new one. For example, [0, 0.2875], [0.2875, 0.575] and [0.8625, 1.15]
                // become [0, 0.575] and [0.8625, 1.15].
                foreach (var s in spans.Skip(1)) { if (s.lo <= hi + .001f) hi = Mathf.Max(hi, s.hi); else { Add(); lo = s.lo; hi = s.hi; } }
                Add();
            }
            boundary.Clear(); boundary.AddRange(merged);
        }
        /// <summary>
        /// The roof height is the eave plus a slope times the distance to the nearest outline
        /// segment, measured as the larger of the x and z gaps. That gives hip roofs whose ridges
        /// meet corners at 45° in plan. At level 1, a point 1.0 from the nearest edge sits at 2.51
        /// + 0.43 = 2.94.
        /// </summary>
        public static float Height(Wing wing, Vector2 p)
        {
            // A wing with no outline is flat at its eave height.
            if (wing.profileBoundary.Count == 0) return wing.eave;
            float m = float.MaxValue;
            foreach (Boundary e in wing.profileBoundary)
            {
                // dx and dz are zero when p lies within the segment's extent on that axis, so they
                // measure the gap to the segment, not to its line.
                float dx = Mathf.Max(Mathf.Max(Mathf.Min(e.a.x, e.b.x) - p.x, p.x - Mathf.Max(e.a.x, e.b.x)), 0);
                float dz = Mathf.Max(Mathf.Max(Mathf.Min(e.a.y, e.b.y) - p.y, p.y - Mathf.Max(e.a.y, e.b.y)), 0);
                m = Mathf.Min(m, Mathf.Max(dx, dz));
            }
            float h = wing.eave + m * (wing.level == 0 ? .38f : .43f);
            // The broad lean-to roof gathers above the small open genkan.
            if (wing.mainEntry && wing.level == 0 && wing.exposedCells.Contains(new Vector2Int(5, 0)))
            {
                Vector3 d = StudyWorld.Position(5, 0);
                float along = 1f - Mathf.SmoothStep(0, 1, Mathf.Clamp01((p.y - d.z - 1.5f) / 2.5f));
                float side = Mathf.Clamp01(1 - Mathf.Abs(p.x - d.x) / 1.4375f);
                h = Mathf.Max(h, wing.eave + .92f * side * along);
            }
            return h;
        }
        /// <summary>
        /// Rounding after adding 5.5 and 4.5 picks the same cell as flooring after adding 6 and 5,
        /// except at exact half-cell values. A point at x / CellSize = 0.3 rounds 5.8 to 6, and
        /// floor(6.3) is also 6.
        /// </summary>
        public float RoofHeight(Vector3 p)
        {
            Vector2Int cell = new(Mathf.RoundToInt(p.x / StudyRules.CellSize + 5.5f), Mathf.RoundToInt(p.z / StudyRules.CellSize + 4.5f));
            // Reports the tallest roof or accent point of the wing at that cell, and 2.2 where no
            // wing exists.
            return wingAt.TryGetValue(cell, out Wing w) ? w.maxY : 2.2f;
        }
        private void Roof(Wing wing) => JoinedRoof(wing);
        /// <summary>
        /// The material and its texture are built once and cached statically for every later call.
        /// </summary>
        public static Material TileMaterial()
        {
            if (tiles != null) return tiles;
            tiles = InnArt.Mat("ComplexSlate", new Color(.34f, .39f, .39f));
            Texture2D tex = new(128, 128, TextureFormat.RGBA32, true) { name = "独自制作の瓦の繰り返し", wrapMode = TextureWrapMode.Repeat, filterMode = FilterMode.Trilinear, anisoLevel = 4 };
            Color[] pixels = new Color[128 * 128];
            for (int y = 0; y < 128; y++) for (int x = 0; x < 128; x++)
            {
                // Tiles are 32 × 16 pixels and odd rows shift by 16 for a staggered bond. Pixel y
                // = 20 lies in row 1 (ry 4), so its column is shifted by half a tile.
                int row = y / 16, col = (x + row % 2 * 16) % 32, ry = y % 16;
                // A sine across each tile's width adds up to 0.065 brightness at its middle, so
                // each tile looks rounded.
                float shade = .85f + Mathf.Sin(col / 31f * Mathf.PI) * .065f;
                if (ry < 1 || col < 1) shade = .69f; // lower-edge and lap shadow
                else if (ry == 2 || col == 3) shade = .95f; // raised highlight
                // A small position-based dither between -0.0075 and +0.0075 breaks up flat bands.
                shade += ((x * 13 + y * 7) % 11 - 5) * .0015f;
                pixels[x + y * 128] = new Color(shade, shade, shade, 1);
            }
            // Apply(true, true) regenerates mipmaps and then frees the CPU-side pixel copy.
            tex.SetPixels(pixels); tex.Apply(true, true); tiles.SetTexture("_BaseMap", tex); tiles.SetFloat("_Smoothness", .14f); return tiles;
        }
        /// <summary>
        /// Walks every levelled cell and places a foundation or floor slab. Toward each neighbour
        /// it builds a wall unit unless one of the skip rules below hides the side. Each unit is a
        /// child transform rotated to face out, so its trim is placed in local coordinates.
        /// </summary>
        private void Facades()
        {
            foreach (var kv in levels)
            {
                Vector2Int c = kv.Key; int l = kv.Value; bool upper = coveredCells.Contains(c);
                // Covered cells use 2.8 whatever their level, so walls reach the storey above.
                float eaveHeight = upper ? 2.8f : l == 2 ? 3.89f : l == 0 ? 1.67f : 2.25f;
                Vector3 centre = StudyWorld.Position(c.x, c.y);
                if (viewFloor <= 0) Box(outside, "つながった石積み基礎", centre + new Vector3(0, -.13f, 0), new Vector3(StudyRules.CellSize, .28f, StudyRules.CellSize), "Stone", new Color(.40f, .42f, .37f));
                else Box(outside, "階間の木造床組み", centre + new Vector3(0, -.015f, 0), new Vector3(StudyRules.CellSize, .16f, StudyRules.CellSize), "Timber", Timber);
                foreach (Vector2Int d in Directions)
                {
                    bool neighbour = levels.TryGetValue(c + d, out int nl);
                    // The sides skipped are, in order: toward a covered neighbour, toward a
                    // same-level neighbour, and every side of a path cell. The last two apply only
                    // when this cell is uncovered.
                    if (neighbour && coveredCells.Contains(c + d)) continue;
                    if (neighbour && nl == l && !upper) continue;
                    if (neighbour && l == 0 && !upper) continue;
                    float lip = 0;
                    if (neighbour)
                    {
                        // The lip is the neighbour's roof height on the shared wall plane, 1.12
                        // out from the centre. The wall starts there instead of passing down
                        // through that roof. If the centre sits at height 0, a level-2 cell next
                        // to a flat level-1 eave of 2.51 gets lip 2.485 and plaster from 2.485 to
                        // 3.89.
                        Vector3 q = centre + new Vector3(d.x * 1.12f, 0, d.y * 1.12f);
                        float n = Height(wingAt[c + d], new Vector2(q.x, q.z));
                        lip = Mathf.Max(lip, n - centre.y - .025f);
                        // When the neighbouring roof reaches within 0.08 of this wall's eave, no
                        // wall shows, so the side is skipped.
                        if (lip >= eaveHeight - .08f) continue;
                    }
                    // In ground or full views, the front side of the entry cell (5,0) holds the
                    // genkan instead of a wall.
                    bool bridge = viewFloor <= 0 && l == 0 && c == new Vector2Int(5, 0) && d == Vector2Int.down;
                    Transform face = new GameObject("連続した外壁").transform; face.SetParent(outside, false);
                    face.localPosition = centre + new Vector3(d.x * 1.12f, 0, d.y * 1.12f);
                    // The face looks back toward the cell, so local -z points outward. That is why
                    // trim boxes use negative z offsets to stand proud of the plaster.
                    face.localRotation = Quaternion.LookRotation(new Vector3(-d.x, 0, -d.y));
                    if (bridge)
                    {
                        Genkan(face);
                        if (upper) Box(face, "上階を支える玄関の上壁", new Vector3(0, (1.8f + eaveHeight) / 2, 0), new Vector3(StudyRules.CellSize, eaveHeight - 1.8f, .12f), "Plaster", Plaster);
                        continue;
                    }
                    float y = 2.3f;
                    Box(face, "木組みの漆喰", new Vector3(0, (lip + eaveHeight) / 2, 0), new Vector3(y, eaveHeight - lip, .12f), "Plaster", Plaster);
                    // Lower details only appear while the lip is low. Siding needs a lip below
                    // 0.7, ground windows below 0.9, and drip rail, rafter ends and noren below
                    // 0.1.
                    if (lip < .7f)
                    {
                        Box(face, "連続する腰板", new Vector3(0, .47f, -.08f), new Vector3(y, .55f, .07f), "Siding", Siding);
                        for (int s = -4; s <= 4; s++)
                            Box(face, "腰板の縦目", new Vector3(s * .25f, .47f, -.125f), new Vector3(.018f, .53f, .018f), "Timber", Timber);
                    }
                    foreach (float cornerX in new[] { -1.11f, 1.11f })
                        Box(face, "外壁の通し柱", new Vector3(cornerX, (eaveHeight + .2f) / 2, -.09f), new(.12f, eaveHeight - .2f, .15f), "Timber", Timber);
                    foreach (float rail in new[] { .77f, eaveHeight - .05f })
                        if (rail >= lip) Box(face, "長くそろった横架材", new(0, rail, -.09f), new(y, .1f, .16f), "Timber", Timber);
                    if (lip < .9f)
                    {
                        // A negative viewFloor is clamped to 0, so the full view checks
                        // ground-floor buildings.
                        Building b = StudyRules.At(layout, c.x, c.y, Mathf.Max(0, viewFloor));
                        if (b?.kind != BuildingKind.Elevator)
                            Window(face, 1.2f, l == 0 ? Glass : OnsenStyle.Paper);
                    }
                    var diningHere = StudyRules.At(layout, c.x, c.y, Mathf.Max(0, viewFloor));
                    // Curtain and sign only go on cells in the dining building's first column
                    // (north/south faces) or first row (east/west faces). They also need the side
                    // to be level with the ground (lip below 0.1).
                    if (diningHere != null && diningHere.kind == BuildingKind.Dining && lip < .1f && (d.y != 0 && c.x == diningHere.x || d.x != 0 && c.y == diningHere.z))
                    {
                        // Only the service end may carry curtain and sign.
                        OnsenStyle.Noren(face, new Vector3(0, 1.79f, -.18f), 1.76f, new Color(.59f, .24f, .20f), 3);
                        OnsenStyle.Sign(face, "食事処", new Vector3(0, eaveHeight - .17f, -.17f), 1.7f, new Color(.42f, .25f, .19f), signageFont);
                    }
                    // Level-2 wings get a second window at 2.75. The floor band at 2.05 is added
                    // only while it sits above a neighbouring roof.
                    if (l == 2 && lip < 3.12f)
                    {
                        if (lip < 2.14f)
                            Box(face, "二階の胴差", new(0, 2.05f, -.09f), new(y, .18f, .16f), "Timber", Timber);
                        Window(face, 2.75f, OnsenStyle.Paper);
                    }
                    // Drip rail, rafter ends and the storey band are placed only on true outer
                    // walls with no neighbour.
                    if (!neighbour && lip < .1f)
                    {
                        Box(face, "外壁の水切り", new Vector3(0, .14f, -.13f), new(y, .07f, .16f), "Timber", Timber);
                        if (!upper) for (int i = -1; i <= 1; i++)
                                Box(face, "軒を支える垂木", new(i * .65f, eaveHeight + .11f, -.17f), new(.055f, .075f, .34f), "Siding", Siding);
                        // One taller storey needs a horizontal wall/fascia line,
                        // otherwise plaster, timber posts and windows only appear
                        // to stop.
                        if (upper || l == 2) Box(face, "階の水平な化粧帯", new Vector3(0, 2.13f, -.13f), new(y, .075f, .2f), "Siding", Siding);
                    }
                }
            }
        }
        /// <summary>
        /// Panes in Glass colour are flagged as glass, and windows above height 2 use the
        /// upper-storey variant.
        /// </summary>
        private static void Window(Transform p, float y, Color pane) => OnsenStyle.Window(p, new Vector3(0, y, -.12f), 1.76f, .7f, pane == Glass, y > 2);
        /// <summary>
        /// Two posts and two open sliding panels at ±x, then signboard, step stone and noren, all
        /// in the face's local frame.
        /// </summary>
        private static void Genkan(Transform p)
        {
            foreach (int s in new[] { -1, 1 })
            {
                Box(p, "玄関の太柱", new Vector3(s * .99f, .86f, -.12f), new(.19f, 1.65f, .24f), "Timber", Timber);
                Box(p, "開いた玄関の引戸", new Vector3(s * .8f, .86f, 0), new(.31f, 1.44f, .08f), "Siding", Siding);
            }
            Box(p, "宿名の木看板", new Vector3(0, 1.56f, -.2f), new(1.65f, .34f, .13f), "Sign", new Color(.59f, .43f, .25f));
            Box(p, "玄関の沓脱石", new Vector3(0, .02f, -.27f), new(2.12f, .2f, .6f), "Stone", new Color(.40f, .42f, .37f));
            OnsenStyle.Noren(p, new Vector3(0, 1.44f, -.18f), 1.4f, OnsenStyle.Indigo, 3);
        }
        /// <summary>
        /// Adds the entry gable, name sign, lanterns and planters in front of cell (5,0), and the
        /// reception desk inside cell (5,1).
        /// </summary>
        private void Entry(TMP_FontAsset font)
        {
            Vector3 centre = StudyWorld.Position(5, 0);
            // The gable stands 1.2 in front of the entry cell's centre, spanning 1.82 at the eaves
            // to 2.76 at the ridge.
            Geometry gable = new(); float z = centre.z - 1.2f;
            Vector3 leftEave = new(centre.x - 1.39f, 1.82f, z), rightEave = new(centre.x + 1.39f, 1.82f, z), ridge = new(centre.x, 2.76f, z);
            // The gable is left out when an upper storey covers the entry cell.
            if (!coveredCells.Contains(new Vector2Int(5, 0)))
            {
                gable.Triangle(leftEave, ridge, rightEave);
                Make("玄関の破風の漆喰", gable, InnArt.Mat("ComplexPlaster", Plaster));
                Geometry frame = new(); frame.Beam(leftEave, ridge, .1f, .1f); frame.Beam(ridge, rightEave, .1f, .1f); frame.Beam(leftEave, rightEave, .1f, .1f);
                Make("玄関の破風の木組み", frame, InnArt.Mat("ComplexTimber", Timber));
            }
            TextMeshPro sign = new GameObject("宿の表札").AddComponent<TextMeshPro>(); sign.transform.SetParent(outside, false); sign.transform.position = centre + new Vector3(0, 1.55f, -1.34f); sign.font = font; sign.text = "山あいの宿"; sign.fontSize = 5.2f; sign.textWrappingMode = TextWrappingModes.NoWrap; sign.alignment = TextAlignmentOptions.Center; sign.rectTransform.sizeDelta = new(1.5f, .33f); sign.color = new(.95f, .9f, .7f); sign.enableAutoSizing = true; sign.fontSizeMin = 1; sign.fontSizeMax = 4.5f;
            // The desk is parented to this component rather than outside, so ShowInterior leaves
            // it visible and static batching does not include it.
            Box(transform, "玄関の受付卓", StudyWorld.Position(5, 1) + new Vector3(.73f, .65f, 0), new Vector3(.61f, 1, 1.45f), "Siding", Siding);
            foreach (int s in new[] { -1, 1 }) { OnsenStyle.Lantern(outside, StudyWorld.Position(5, 0) + new Vector3(s, 1.2f, -1.43f), .72f); OnsenStyle.Planter(outside, StudyWorld.Position(5, 0) + new Vector3(s * 1.02f, .02f, -1.38f), .8f); }
        }
        /// <summary>
        /// Requires Create to have run, since outside is assigned there.
        /// </summary>
        public void ShowInterior(bool interior) => outside.gameObject.SetActive(!interior);
        private void Make(string name, Geometry geometry, Material material)
        {
            // Empty geometry creates no object, so materials with nothing to draw leave no empty
            // renderers.
            if (geometry.vertices.Count == 0) return;
            GameObject o = new(name, typeof(MeshFilter), typeof(MeshRenderer)); o.transform.SetParent(outside, false);
            Mesh m = geometry.Mesh(name); owned.Add(m); o.GetComponent<MeshFilter>().sharedMesh = m; o.GetComponent<MeshRenderer>().sharedMaterial = material;
        }
        private void OnDestroy() { foreach (Mesh m in owned) if (m != null) Destroy(m); }
        // All footprint samples and edges must be supported by the same wing,
        // otherwise the diagonal could float over a lower neighbouring eave.
        private bool AccentFits(Wing wing, Vector2 front, Vector2 inward, float width, float depth, RoofAccent ignore = null)
        {
            Vector2 side = new(inward.y, -inward.x); const float testStep = .2f;
            for (float along = -.18f; along <= depth + .19f; along += testStep)
                for (float across = -width / 2 - .18f; across <= width / 2 + .19f; across += testStep)
                {
                    Vector2 at = front + side * across + inward * along;
                    // Floor after adding 6 and 5 maps a plan position back to its grid cell,
                    // inverting Point at cell resolution.
                    if (!wing.exposedCells.Contains(new Vector2Int(Mathf.FloorToInt(at.x / StudyRules.CellSize + 6f), Mathf.FloorToInt(at.y / StudyRules.CellSize + 5f)))) return false;
                    if (RoofCovered(wing, at)) return false;
                    foreach (Vector2Int covered in coveredCells)
                    {
                        Vector3 centre = StudyWorld.Position(covered.x, covered.y);
                        if (Mathf.Abs(at.x - centre.x) < 1.55f && Mathf.Abs(at.y - centre.z) < 1.55f) return false;
                    }
                }
            Vector2 center = front + inward * depth / 2;
            return RoofAccents.All(a => a == ignore || Vector2.Distance(a.front + a.inward * a.depth / 2, center) > Mathf.Max(width, a.width) / 2 + 1.5f);
        }
        /// <summary>
        /// Places at most one vent over a bath, then eave-side dormers along the longest outline
        /// sides. All of a wing's accents share one set of meshes per material.
        /// </summary>
        private void AddRoofAccents(Wing wing)
        {
            // Path wings and wings under 12 exposed cells get no accents. The dormer limit is one
            // per 12 cells, capped at 4, so 30 cells allow 2.
            if (wing.level == 0 || wing.exposedCells.Count < 12) return;
            int maximum = Mathf.Clamp(wing.exposedCells.Count / 12, 1, 4);
            Geometry roof = new(), walls = new(), wood = new(), glass = new(), metal = new();
            // Picks the lowest-id bath or open bath on the viewed storey that overlaps this wing's
            // exposed cells.
            Building bath = layout.buildings.Where(b => b.floor == Mathf.Max(0, viewFloor) && (b.kind == BuildingKind.Bath || b.kind == BuildingKind.OpenBath)).OrderBy(b => b.id).FirstOrDefault(b => wing.exposedCells.Any(p => b.Contains(p.x, p.y)));
            // The vent does not count toward maximum. It tries the bath's cells from the highest
            // roof point down and keeps the first that fits.
            if (bath != null && wing.exposedCells.Count >= 16)
                foreach (Vector2 at in wing.exposedCells.Where(p => bath.Contains(p.x, p.y)).Select(p =>
                {
                    Vector3 world = StudyWorld.Position(p.x, p.y); return new Vector2(world.x, world.z);
                }).OrderByDescending(p => Height(wing, p)).ThenBy(p => p.y).ThenBy(p => p.x))
                {
                    // Shifting front back by 0.65 centres the 1.3-deep vent on the cell centre.
                    Vector2 head = at - Vector2.up * .65f;
                    if (!AccentFits(wing, head, Vector2.up, 1.8f, 1.3f))
                        continue;
                    var a = new RoofAccent { wing = wing, kind = "棟上の換気屋根", front = head, inward = Vector2.up, width = 1.8f, depth = 1.3f };
                    BuildRoofAccent(a, roof, walls, wood, glass, metal, true); RoofAccents.Add(a);
                    break;
                }
            int accents = 0;
            foreach (var side in wing.boundary.OrderByDescending(b => Vector2.Distance(b.a, b.b)).ThenBy(b => b.a.y).ThenBy(b => b.a.x))
            {
                float span = Vector2.Distance(side.a, side.b);
                // Only sides at least 6.8 long carry dormers, tried longest first.
                if (span < 6.8f) continue;
                Vector2 along = (side.b - side.a).normalized; Vector2 normal = new(-along.y, along.x);
                Vector2 mid = (side.a + side.b) * .5f + normal * .6f;
                Vector2Int outsideCell = new(Mathf.FloorToInt(mid.x / StudyRules.CellSize + 6f), Mathf.FloorToInt(mid.y / StudyRules.CellSize + 5f));
                // Merged boundary segments do not record which side is inside. A probe 0.6 along
                // the left normal decides it, and the normal is flipped when the probe falls
                // outside the wing.
                if (!wing.exposedCells.Contains(outsideCell)) normal = -normal;
                // One bay per 6 units of length, from 1 to 3. A 13-long side gets 2 bays, centred
                // at 25% and 75% along it.
                int bays = Mathf.Clamp(Mathf.FloorToInt(span / 6f), 1, 3);
                for (int i = 0; i < bays && accents < maximum; i++)
                {
                    Vector2 at = Vector2.Lerp(side.a, side.b, (i + .5f) / bays) + normal * .9f;
                    // A parity hash of position and floor alternates the two dormer kinds, the
                    // same way for the same layout.
                    bool ventBay = Mathf.Abs(Mathf.RoundToInt(at.x * 7 + at.y * 11) + Mathf.Max(0, viewFloor)) % 2 == 0;
                    float width = ventBay ? 2.25f : 1.75f, depth = 1.4f;
                    if (!AccentFits(wing, at, normal, width, depth)) continue;
                    Vector2 tangent = new(normal.y, -normal.x); float eave = Height(wing, at);
                    // The roof must rise at least 0.3 over the dormer's depth and stay within 0.08
                    // of level across its width. Dormers therefore sit on a plain slope, not
                    // across a hip or valley.
                    if (Height(wing, at + normal * depth) - eave < .3f) continue;
                    if (Mathf.Abs(Height(wing, at + tangent * width / 2) - eave) > .08f || Mathf.Abs(Height(wing, at - tangent * width / 2) - eave) > .08f) continue;
                    var a = new RoofAccent { wing = wing, kind = ventBay ? "横長の連子窓" : "千鳥破風風の格子小窓", front = at, inward = normal, width = width, depth = depth };
                    BuildRoofAccent(a, roof, walls, wood, glass, metal, false); RoofAccents.Add(a); accents++;
                }
                if (accents >= maximum) break;
            }
            Make("屋根飾り_瓦と庇", roof, TileMaterial()); Make("屋根飾り_漆喰の小壁", walls, InnArt.Mat("ComplexPlaster", Plaster)); Make("屋根飾り_破風と連子格子", wood, InnArt.Mat("ComplexTimber", Timber)); Make("屋根飾り_奥まった小窓", glass, InnArt.Mat("ComplexDormerGlass", new Color(.29f, .4f, .39f))); Make("屋根飾り_水切り", metal, InnArt.Mat("ComplexRoofMetal", Color.Lerp(OnsenStyle.Indigo, Timber, .55f)));
        }
        /// <summary>
        /// Builds one accent in a local frame: along runs across the width, rise is absolute height
        /// and inward runs into the roof. Walls start 0.045 below the roof surface so no gap shows.
        /// </summary>
        private void BuildRoofAccent(RoofAccent a, Geometry roof, Geometry walls, Geometry wood, Geometry glass, Geometry metal, bool vent)
        {
            void Face(Geometry geometry, Vector3 at, Vector3 b, Vector3 third, Vector3 fourth, Vector3 normal)
            { if (Vector3.Dot(Vector3.Cross(b - at, third - at), normal) < 0) geometry.Quad(at, fourth, third, b); else geometry.Quad(at, b, third, fourth); }
            void Tri(Geometry geometry, Vector3 at, Vector3 b, Vector3 third, Vector3 normal)
            { if (Vector3.Dot(Vector3.Cross(b - at, third - at), normal) < 0) geometry.Triangle(at, third, b); else geometry.Triangle(at, b, third); }
            Vector3 forward = new(a.inward.x, 0, a.inward.y), right = Vector3.Cross(Vector3.up, forward), origin = new(a.front.x, 0, a.front.y);
            Vector3 P(float along, float rise, float inward) => origin + right * along + Vector3.up * rise + forward * inward;
            float Ground(float along, float inward) { Vector3 p = P(along, 0, inward); return Height(a.wing, new Vector2(p.x, p.z)); }
            void Bar(Geometry g, float along, float rise, float inward, float width, float height, float thickness)
            {
                Vector3 p0 = P(along - width / 2, rise - height / 2, inward - thickness / 2), p1 = P(along + width / 2, rise - height / 2, inward - thickness / 2), p2 = P(along + width / 2, rise - height / 2, inward + thickness / 2), p3 = P(along - width / 2, rise - height / 2, inward + thickness / 2), top = Vector3.up * height;
                Face(g, p0, p1, p1 + top, p0 + top, -forward); Face(g, p3, p3 + top, p2 + top, p2, forward); Face(g, p0, p0 + top, p3 + top, p3, -right); Face(g, p1, p2, p2 + top, p1 + top, right); Face(g, p0 + top, p1 + top, p2 + top, p3 + top, Vector3.up); Face(g, p0, p3, p2, p1, Vector3.down);
            }
            // For a vent, top is 0.6 above the highest of three roof samples and the back matches
            // the front. A dormer's front reaches eaveA + 0.86, and its back at least 0.22 above
            // the roof behind and 0.1 above the front. With Ground(0,0) = 2.6 and a back roof of
            // 3.2, top is 3.415 and hip 3.515.
            float half = a.width / 2, depth = a.depth, eaveA = Ground(0, 0) - .045f, eaveB = Ground(0, depth), top = vent ? Mathf.Max(eaveA, eaveB, Ground(0, depth / 2)) + .6f : eaveA + .86f, hip = vent ? top : Mathf.Max(top + .1f, eaveB + .22f);
            Vector3 ba = P(-half, Ground(-half, 0) - .045f, 0), bb = P(half, Ground(half, 0) - .045f, 0), fa = P(-half, Ground(-half, depth) - .045f, depth), fb = P(half, Ground(half, depth) - .045f, depth);
            Face(walls, ba, bb, P(half, top, 0), P(-half, top, 0), -forward); Face(walls, fa, P(-half, hip, depth), P(half, hip, depth), fb, forward); Face(walls, ba, P(-half, top, 0), P(-half, hip, depth), fa, -right); Face(walls, bb, fb, P(half, hip, depth), P(half, top, 0), right);
            bool wide = a.kind == "横長の連子窓"; float hipRise = vent ? .34f : wide ? .18f : .43f;
            if (vent)
            {
                // The vent cap is a four-sided pyramid overhanging the walls by 0.15, with its
                // apex 0.34 above top at the middle of the depth.
                Vector3 hipA = P(0, top + hipRise, depth / 2);
                Tri(roof, P(-half - .15f, top, -.15f), P(half + .15f, top, -.15f), hipA, Vector3.up); Tri(roof, P(half + .15f, top, -.15f), P(half + .15f, top, depth + .15f), hipA, Vector3.up); Tri(roof, P(half + .15f, top, depth + .15f), P(-half - .15f, top, depth + .15f), hipA, Vector3.up); Tri(roof, P(-half - .15f, top, depth + .15f), P(-half - .15f, top, -.15f), hipA, Vector3.up);
                for (int s = 0; s < 2; s++)
                {
                    float inw = s == 0 ? -.025f : depth + .025f;
                    Bar(glass, 0, top - .27f, inw, a.width - .16f, .4f, .025f);
                    for (int i = 0; i < 3; i++) Bar(wood, 0, top - .12f - i * .12f, inw + (s == 0 ? -.02f : .02f), a.width, .035f, .055f);
                }
                Bar(wood, 0, top - .02f, 0, a.width + .32f, .09f, .12f); Bar(wood, 0, top - .02f, depth, a.width + .32f, .09f, .12f);
            }
            else
            {
                // The dormer roof is a gable with a 0.13 overhang, whose ridge runs from the front
                // apex to the back apex. The wide kind uses a flatter 0.18 rise against 0.43 for
                // the narrow kind.
                Vector3 fl = P(-half - .13f, top, -.13f), fp = P(0, top + hipRise, -.13f), fr = P(half + .13f, top, -.13f), bl = P(-half - .13f, hip, depth + .13f), bp = P(0, hip + hipRise, depth + .13f), br = P(half + .13f, hip, depth + .13f);
                Face(roof, fl, fp, bp, bl, Vector3.up); Face(roof, fp, fr, br, bp, Vector3.up); Tri(walls, P(-half, top, 0), P(half, top, 0), P(0, top + hipRise, 0), -forward); Tri(walls, P(-half, hip, depth), P(0, hip + hipRise, depth), P(half, hip, depth), forward);
                wood.Beam(fl, fp, .09f, .09f); wood.Beam(fp, fr, .09f, .09f); wood.Beam(fl, bl, .07f, .1f); wood.Beam(fr, br, .07f, .1f); roof.Beam(fp + Vector3.up * .04f, bp + Vector3.up * .04f, .13f, .09f);
                float lower = eaveA + .17f, upper = top - .11f;
                Bar(glass, 0, (lower + upper) / 2, -.025f, a.width - .28f, upper - lower, .035f);
                Bar(wood, 0, lower, -.055f, a.width - .15f, .07f, .08f); Bar(wood, 0, upper, -.055f, a.width - .15f, .07f, .08f);
                // Vertical lattice bars are spaced evenly between the side frames: 8 for the wide
                // kind and 6 for the narrow kind.
                int bars = wide ? 7 : 5; for (int i = 0; i <= bars; i++) Bar(wood, Mathf.Lerp(-half + .12f, half - .12f, i / (float)bars), (lower + upper) / 2, -.06f, .038f, upper - lower, .065f);
                Bar(wood, 0, (lower + upper) / 2, -.07f, a.width - .23f, .035f, .06f);
                Bar(metal, 0, eaveA + .08f, -.09f, a.width + .18f, .04f, .23f);
            }
            // Raising the wing's maxY makes RoofHeight account for the accent.
            a.top = Mathf.Max(top, hip) + hipRise + .1f; a.wing.maxY = Mathf.Max(a.wing.maxY, a.top);
        }
        /// <summary>
        /// Quantises to 0.0001, so endpoints that differ only by float noise produce the same key.
        /// </summary>
        private static Vector3Int RunKey(Vector3 p) => new(Mathf.RoundToInt(p.x * 10000), Mathf.RoundToInt(p.y * 10000), Mathf.RoundToInt(p.z * 10000));
        private static List<RoofRun> JoinedRuns(List<RoofRun> source)
        {
            // Each run is flipped to point toward +x, or +z when x is equal, and the list is
            // sorted by start. Chains are then always built from their first piece forward.
            RoofRun[] runs = source.Select(s => s.a.x > s.b.x + .00001f || (Mathf.Abs(s.a.x - s.b.x) < .00001f && s.a.z > s.b.z) ? new RoofRun(s.b, s.a) : s).OrderBy(s => s.a.x).ThenBy(s => s.a.z).ThenBy(s => s.a.y).ToArray();
            var starts = new Dictionary<Vector3Int, List<int>>();
            for (int i = 0; i < runs.Length; i++) { Vector3Int key = RunKey(runs[i].a); if (!starts.TryGetValue(key, out List<int> list)) starts[key] = list = new(); list.Add(i); }
            var used = new HashSet<int>(); var result = new List<RoofRun>();
            for (int i = 0; i < runs.Length; i++)
            {
                if (!used.Add(i)) continue;
                RoofRun r = runs[i]; Vector3 direction = (r.b - r.a).normalized;
                while (starts.TryGetValue(RunKey(r.b), out List<int> candidates))
                {
                    int next = -1;
                    foreach (int j in candidates)
                        if (!used.Contains(j) && Vector3.Dot(direction, (runs[j].b - runs[j].a).normalized) > .9999f) { next = j; break; }
                    if (next < 0) break; used.Add(next); r.b = runs[next].b;
                }
                result.Add(r);
            }
            return result;
        }
        // Covered neighbouring wings are not roof. The fine blocker is enough.
        private bool RoofCovered(Wing wing, Vector2 at)
        {
            Vector2Int fine = new(Mathf.FloorToInt(at.x / Step + 48f), Mathf.FloorToInt(at.y / Step + 40f));
            return Wings.Any(other => other != wing && other.fine.Contains(fine) && Height(other, at) >= Height(wing, at) - .015f);
        }
        /// <summary>
        /// Triangulates the wing's fine grid into one tiled surface. It then derives eave,
        /// flashing, ridge and valley trims from the outline and from creases between triangles.
        /// </summary>
        private void JoinedRoof(Wing wing)
        {
            wing.maxY = wing.eave;
            if (wing.fine.Count == 0) return;
            Geometry surface = new(), eave = new(), eaveTiles = new(), bed = new(), cap = new(), valley = new(), flashing = new();
            // Each fine vertex's height is computed once and cached, so neighbouring triangles
            // share exact positions. Each sample also raises maxY.
            Dictionary<Vector2Int, Vector3> sampled = new();
            // For every undirected triangle edge this stores the opposite vertex of each triangle
            // using it. Interior edges end with two entries and outline edges with one.
            Dictionary<(Vector2Int, Vector2Int), List<Vector3>> edges = new();
            Vector3 Sample(Vector2Int p)
            {
                if (!sampled.TryGetValue(p, out Vector3 value)) { Vector2 at = Point(p.x, p.y); value = XYZ(at, Height(wing, at)); sampled[p] = value; wing.maxY = Mathf.Max(wing.maxY, value.y); }
                return value;
            }
            void Edge(Vector2Int a, Vector2Int b, Vector2Int opposite)
            {
                if (a.x > b.x || (a.x == b.x && a.y > b.y)) (a, b) = (b, a);
                var key = (a, b); if (!edges.TryGetValue(key, out List<Vector3> values)) edges[key] = values = new();
                values.Add(Sample(opposite));
            }
            void Tri(Vector2Int a, Vector2Int b, Vector2Int c) { surface.Triangle(Sample(a), Sample(b), Sample(c), true); Edge(a, b, c); Edge(b, c, a); Edge(c, a, b); }
            foreach (Vector2Int cell in wing.fine.OrderBy(p => p.y).ThenBy(p => p.x))
            {
                Vector2Int leftTop = cell, rightTop = cell + Vector2Int.right, rightBottom = cell + Vector2Int.one, leftBottom = cell + Vector2Int.up;
                float centerHeight = Height(wing, (Point(cell.x, cell.y) + Point(cell.x + 1, cell.y + 1)) / 2);
                // Each fine cell is split along the diagonal whose midpoint height best matches
                // the true height at the cell centre, so diagonal hips and valleys follow the mesh
                // edges. On a tie, the leftTop–rightBottom diagonal is used.
                if (Mathf.Abs((Sample(leftTop).y + Sample(rightBottom).y) / 2 - centerHeight) <= Mathf.Abs((Sample(rightTop).y + Sample(leftBottom).y) / 2 - centerHeight))
                { Tri(leftTop, leftBottom, rightBottom); Tri(leftTop, rightBottom, rightTop); }
                else { Tri(leftTop, leftBottom, rightTop); Tri(rightTop, leftBottom, rightBottom); }
            }
            List<RoofRun> eaveRuns = new(), ridgeRuns = new(), valleyRuns = new(), flashingRuns = new();
            foreach (Boundary b in wing.boundary)
            {
                // Outline segments are cut into pieces no longer than Step, so each piece can be
                // classified on its own.
                int steps = Mathf.Max(1, Mathf.CeilToInt(Vector2.Distance(b.a, b.b) / Step));
                for (int i = 0; i < steps; i++)
                {
                    Vector2 a = Vector2.Lerp(b.a, b.b, i / (float)steps), c = Vector2.Lerp(b.a, b.b, (i + 1) / (float)steps), mid = (a + c) / 2;
                    Vector2 outward = new Vector2(-(c - a).y, (c - a).x).normalized * .03f;
                    RoofRun run = new(XYZ(a, Height(wing, a)), XYZ(c, Height(wing, c)));
                    // Probes 0.03 to each side of the piece. A covered cell there makes it
                    // flashing against an upper wall. Otherwise the piece becomes eave unless
                    // another wing's roof covers it, in which case it gets no trim.
                    if (BesideCoveredCell(mid + outward) || BesideCoveredCell(mid - outward)) flashingRuns.Add(run);
                    else if (!RoofCovered(wing, mid)) eaveRuns.Add(run);
                }
            }
            foreach (var edge in edges)
            {
                if (edge.Value.Count != 2) continue;
                Vector3 a = Sample(edge.Key.Item1), b = Sample(edge.Key.Item2), axis = b - a;
                Vector3 na = Vector3.Cross(axis, edge.Value[0] - a).normalized, nb = Vector3.Cross(axis, edge.Value[1] - a).normalized;
                // The triangle normals are turned upward so their comparison ignores winding.
                if (na.y < 0) na = -na; if (nb.y < 0) nb = -nb;
                // Edges whose two faces differ by less than about 2° are flat and get no trim.
                if (Vector3.Dot(na, nb) > .9994f) continue;
                Vector3 mid = (a + b) / 2; Vector2 midpoint = new(mid.x, mid.z);
                if (RoofCovered(wing, midpoint)) continue;
                float center = Height(wing, midpoint);
                // Edges whose mesh midpoint strays more than 0.005 from the true height lie across
                // slopes, not on a real crease, and are skipped.
                if (Mathf.Abs(center - mid.y) > .005f) continue;
                Vector2 across = new Vector2(-axis.z, axis.x).normalized * .09f;
                // A second difference across the edge decides the crease type. Heights 2.96, 3.0,
                // 2.96 give -0.08, a ridge; a positive result is a valley.
                float concavity = Height(wing, midpoint + across) + Height(wing, midpoint - across) - 2 * center;
                if (concavity < -.004f) ridgeRuns.Add(new(a, b));
                else if (concavity > .004f) valleyRuns.Add(new(a, b));
            }
            foreach (RoofRun run in JoinedRuns(eaveRuns))
            {
                Vector3 axis = run.b - run.a, over = axis.normalized * .008f;
                // Beams extend 0.008 past each end so joined pieces overlap without seams. The
                // fascia sits 0.12 below the roof line.
                eave.Beam(run.a - over - Vector3.up * .12f, run.b + over - Vector3.up * .12f, .11f, .13f);
                eaveTiles.Beam(run.a - over - Vector3.up * .015f, run.b + over - Vector3.up * .015f, .14f, .055f);
            }
            var joinedRidges = JoinedRuns(ridgeRuns); var joinedValleys = JoinedRuns(valleyRuns); var joinedFlashing = JoinedRuns(flashingRuns);
            wing.ridgeRuns = joinedRidges.Count; wing.valleyRuns = joinedValleys.Count; wing.flashingRuns = joinedFlashing.Count;
            foreach (RoofRun run in joinedRidges)
            {
                Vector3 axis = run.b - run.a, over = axis.normalized * .012f;
                bed.Beam(run.a - over + Vector3.up * .018f, run.b + over + Vector3.up * .018f, .21f, .07f);
                cap.Beam(run.a - over + Vector3.up * .08f, run.b + over + Vector3.up * .08f, .135f, .09f);
            }
            foreach (RoofRun run in joinedValleys)
                valley.Beam(run.a + Vector3.up * .018f, run.b + Vector3.up * .018f, .12f, .025f);
            foreach (RoofRun run in joinedFlashing)
                flashing.Beam(run.a + Vector3.up * .05f, run.b + Vector3.up * .05f, .09f, .12f);
            // 0.13 covers the ridge cap, whose top reaches 0.08 + 0.045 = 0.125 above the surface.
            wing.maxY += .13f;
            Make("一続きの棟屋根 level" + wing.level, surface, TileMaterial());
            Make("外周だけの軒と鼻隠し", eave, InnArt.Mat("ComplexFascia", Timber));
            Make("軒先の瓦の重なり", eaveTiles, InnArt.Mat("ComplexRidge", new Color(.32f, .38f, .38f)));
            Make("連続した棟瓦の台座", bed, InnArt.Mat("ComplexRidgeBed", Color.Lerp(OnsenStyle.Indigo, Timber, .4f)));
            Make("途切れない棟瓦", cap, InnArt.Mat("ComplexRidge", new Color(.32f, .38f, .38f)));
            Make("入隅をつなぐ谷樋", valley, InnArt.Mat("ComplexRoofMetal", Color.Lerp(OnsenStyle.Indigo, Timber, .55f)));
            Make("上階壁際の雨押え", flashing, InnArt.Mat("ComplexRoofMetal", Color.Lerp(OnsenStyle.Indigo, Timber, .55f)));
            // Maps a plan sample to its grid cell with the same floor conversion as AccentFits.
            bool BesideCoveredCell(Vector2 sample) => coveredCells.Contains(new Vector2Int(Mathf.FloorToInt(sample.x / StudyRules.CellSize + 6f), Mathf.FloorToInt(sample.y / StudyRules.CellSize + 5f)));
        }
    }
}
