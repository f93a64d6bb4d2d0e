/*
 * Builds the scene object for one two-lane motor road cell from the save grid. Create reads the
 * four neighbouring cells to find which sides connect to road, through Openings and IsMotorNode.
 * It then stacks a bed, a paving surface, curbs and, over water, railings and piers, and passes
 * the connected sides to PaintRoad. PaintRoad picks a marking layout from the shape of those
 * connections: a quarter-turn curve, a junction, or a straight or dead end. Every marking goes
 * through PaintPath, which builds a flat ribbon mesh just above the road top; positions are local
 * to the cell, with markings reaching ±1.15.
 */
using System.Collections.Generic; 
using System.Linq; 
using UnityEngine; 
 
namespace DralaRo 
{ 
    public static class MotorRoadArt 
    { 
        /// <summary>
        /// PaintPath compares marking colours against Line to pick the centre-line material, so any
        /// other colour gets the white-line material.
        /// </summary>
        static readonly Color Asphalt = new Color(.280f, .300f, .290f), Concrete = new Color(.660f, .650f, .570f), White = new Color(.910f, .890f, .770f), Line = new Color(.880f, .730f, .360f); 
        static GameObject Box(Transform p, string name, Vector3 at, Vector3 size, string material, Color color) => MountainInn.InnArt.Box(p, name, at, size, "MotorRoad" + material, color); 
        /// <summary>
        /// A cell counts as road if it holds a MotorRoad building or, while unlocked stays true, if
        /// TownAccess reserves it.
        /// </summary>
        public static bool IsMotorNode(StudySave save, int x, int z, bool unlocked = true) => StudyRules.At(save, x, z)?.kind == BuildingKind.MotorRoad || (unlocked && TownAccess.Reserved(save, x, z)); 
        /// <summary>
        /// With access set, directions that step outside the grid also count as open, so an edge
        /// cell can connect off the map.
        /// </summary>
        public static HashSet<Vector2Int> Openings(StudySave save, Building b, bool access = false) 
        { 
            var result = new HashSet<Vector2Int>(); 
            foreach (var direction in StudyRules.Directions) 
            { 
                var p = new Vector2Int(b.x + direction.x, b.z + direction.y); 
                if (IsMotorNode(save, p.x, p.y) || (access && !StudyRules.Inside(p.x, p.y))) result.Add(direction); 
            } 
            return result; 
        } 
        public static GameObject Create(StudySave save, Building b, bool access = false) 
        { 
            // A side is walkable when the neighbour is reserved or holds a building on floor 0;
            // such sides get no curb and no railing even when they are not road openings.
            bool WalkableOpening(Vector2Int direction) { var x = b.x + direction.x; var z = b.z + direction.y; var adjacent = StudyRules.At(save, x, z); return TownAccess.Reserved(save, x, z) || (adjacent != null && adjacent.floor == 0); } 
            bool bridge = RoadSurface.WaterSpan(save, b.x, b.z); 
            var root = new GameObject(bridge ? "二車線のコンクリート車道橋" : "二車線の車道"); var t = root.transform; 
            var open = Openings(save, b, access); 
            // Road top height. The paving box centre is .0225 below it and the box is .045 tall,
            // so on a bridge its top lands at .0975, the height that curbs and markings are placed
            // from.
            var heightOffset = bridge ? .0975f : .0725f; 
            Box(t, "車道の路盤", new Vector3(0, bridge ? -.0125f : -.105f, 0), new Vector3(StudyRules.CellSize, bridge ? .2f : .3f, StudyRules.CellSize), bridge ? "Concrete" : "Bed", Concrete); 
            var paving = Box(t, "車道のアスファルト", new Vector3(0, heightOffset - .0225f, 0), new Vector3(StudyRules.CellSize, .045f, StudyRules.CellSize), "Asphalt", Asphalt); 
            // The box mesh is replaced with the subdivided top-face grid from PavingMesh, which is
            // built fresh for each cell and registered on InnCombinedOwner.
            var surface = PavingMesh(); paving.GetComponent<MeshFilter>().sharedMesh = surface; paving.AddComponent<InnCombinedOwner>().meshes = new[] { surface }; 
            // Curbs are left out on road openings and on walkable sides; CurbEdges turns the
            // remaining sides into segments.
            var curbOpenings = new HashSet<Vector2Int>(open); foreach (var direction in StudyRules.Directions) if (WalkableOpening(direction)) curbOpenings.Add(direction); 
            // Each curb is stretched to its segment length plus .003, and LookRotation turns its
            // long z axis along the segment.
            foreach (var (start, end) in RoadJunctionArt.CurbEdges(curbOpenings)) { var span = end - start; var marginCenter = (start + end) * .5f; Box(t, "車道の縁石", new Vector3(marginCenter.x, heightOffset + .052f, marginCenter.y), new Vector3(.12f, .14f, span.magnitude + .003f), "Concrete", Concrete).transform.localRotation = Quaternion.LookRotation(new Vector3(span.x, 0, span.y)); } 
            foreach (var direction in StudyRules.Directions) if (!open.Contains(direction)) { 
                // east is true for north/south directions (x == 0), where the rail runs along x.
                var east = direction.x == 0; var off = new Vector3(direction.x * 1.085f, heightOffset + .052f, direction.y * 1.085f); 
                // Only bridge sides that are neither road openings nor walkable get a railing;
                // ordinary road cells add nothing here.
                if (bridge && !WalkableOpening(direction)) { 
                    Box(t, "コンクリ橋の欄干", off + Vector3.up * .49f, east ? new Vector3(StudyRules.CellSize, .11f, .10f) : new Vector3(.10f, .11f, StudyRules.CellSize), "Concrete", Concrete); 
                    foreach (int side in new[] { -1, 1 }) Box(t, "コンクリ橋の欄干柱", new Vector3(direction.x * 1.085f + (east ? side * .96f : 0), heightOffset + .32f, direction.y * 1.085f + (east ? 0 : side * .96f)), new Vector3(.12f, .64f, .12f), "Concrete", Concrete); 
                } 
            } 
            PaintRoad(save, b, t, open, heightOffset); 
            // Four piers at ±.74 on both axes hang below the bridge deck.
            if (bridge) foreach (int x in new[] { -1, 1 }) foreach (int z in new[] { -1, 1 }) Box(t, "コンクリ橋の橋脚", new Vector3(x * .74f, -.43f, z * .74f), new Vector3(.19f, .60f, .19f), "Pier", new Color(.490f, .500f, .450f)); 
            return root; 
        } 
        static void PaintRoad(StudySave save, Building building, Transform p, HashSet<Vector2Int> open, float top) 
        { 
            var directions = open.ToArray(); 
            // Two perpendicular openings form a corner, which is painted as quarter arcs.
            if (directions.Length == 2 && Vector2.Dot(directions[0], directions[1]) == 0) 
            { 
                // Example with a=(1,0) and b=(0,1): center is (1.15,1.15). At(0,1.15) gives
                // (1.15,0), the middle of the a side, and At(π/2,1.15) gives (0,1.15), the middle
                // of the b side.
                var a = (Vector2)directions[0]; var b = (Vector2)directions[1]; var center = (a + b) * 1.15f; 
                Vector2 At(float angle, float radius) => center - (b * Mathf.Cos(angle) + a * Mathf.Sin(angle)) * radius; 
                // Twenty-five samples at i·π/48 sweep exactly 0 to π/2. The radii .31 and 1.99 are
                // 1.15 ∓ .84, matching the ±.84 edge lines on straight cells.
                foreach (var radius in new[] { .31f, 1.99f }) PaintPath(p, Enumerable.Range(0, 25).Select(i => At(i * Mathf.PI / 48, radius)).ToArray(), .026f, top, White); 
                // Dash k starts at k/5 of the quarter arc and covers .13 of it, leaving gaps of
                // .07; four points keep each dash curved.
                for (var dash = 0; dash < 5; dash++) PaintPath(p, Enumerable.Range(0, 4).Select(i => At((dash / 5f + i / 3f * .13f) * Mathf.PI * .5f, 1.15f)).ToArray(), .035f, top, Line); 
                return; 
            } 
            if (open.Count >= 3) { 
                foreach (var direction in open) { 
                    var x = building.x + direction.x; var z = building.z + direction.y; 
                    if (IsMotorNode(save, x, z)) { 
                        // The neighbour's own openings are counted, with -direction added so the
                        // shared edge counts. If the neighbour is also a junction, this arm gets
                        // no markings.
                        var opposite = Openings(save, new Building { kind = BuildingKind.MotorRoad, x = x, z = z }, TownAccess.Reserved(save, x, z)); opposite.Add(-direction); 
                        if (opposite.Count >= 3) continue; 
                    } 
                    var alongOpen = (Vector2)direction; var acrossOpen = new Vector2(direction.y, -direction.x); 
                    // An arm gets a centre stub from .98 to 1.15, edge lines at ±.84, a
                    // five-stripe crosswalk spaced .24, and a stop line at 1.015 on the
                    // positive-across half only.
                    PaintPath(p, new[] { alongOpen * .98f, alongOpen * 1.15f }, .035f, top, Line); 
                    foreach (int side in new[] { -1, 1 }) PaintPath(p, new[] { alongOpen * .94f + acrossOpen * (side * .84f), alongOpen * 1.15f + acrossOpen * (side * .84f) }, .026f, top, White); 
                    for (var piece = -2; piece <= 2; piece++) PaintPath(p, new[] { alongOpen * .59f + acrossOpen * (piece * .24f), alongOpen * .86f + acrossOpen * (piece * .24f) }, .14f, top, White); 
                    PaintPath(p, new[] { alongOpen * 1.015f + acrossOpen * .09f, alongOpen * 1.015f + acrossOpen * .77f }, .045f, top, White); 
                } 
                return; 
            } 
            // along is the first opening, or +z when there is none. A crosswalk through the middle
            // is added when a perpendicular neighbour is a walkable floor-0 building that is not
            // road. With two opposite openings, either choice of along paints the same result,
            // because every layout below is then symmetric about the centre.
            var along = open.Count == 0 ? Vector2.up : (Vector2)directions[0]; var alongForwardCrossings = StudyRules.Directions.Any(d => Vector2.Dot(d, along) == 0 && StudyRules.At(save, building.x + d.x, building.z + d.y) is { } crossing && crossing.floor == 0 && FloorRules.Walkable(crossing.kind) && !IsMotorNode(save, crossing.x, crossing.z)); var across = new Vector2(along.y, -along.x); 
            // With one or no opening the road ends: lines start at -.76 instead of -1.15 and a cap
            // line closes them.
            var stopForwardMedian = open.Count <= 1; 
            float medianStart = stopForwardMedian ? -.76f : -1.15f; 
            // Centre dashes .37 long sit at -.72, 0 and .72. The middle dash is dropped for a
            // crosswalk, and the -.72 dash is dropped when the road ends.
            foreach (var offset in new[] { -.72f, 0f, .72f })
                if (!alongForwardCrossings || Mathf.Abs(offset) >= .1f)
                    if (!stopForwardMedian || offset > -.5f) PaintPath(p, new[] { along * (offset - .185f), along * (offset + .185f) }, .035f, top, Line); 
            foreach (int side in new[] { -1, 1 }) 
            { 
                // The edge lines break between -.34 and .34 to leave room for the crosswalk
                // stripes.
                if (alongForwardCrossings) 
                { 
                    PaintPath(p, new[] { along * medianStart + across * (side * .84f), along * -.34f + across * (side * .84f) }, .026f, top, White); 
                    PaintPath(p, new[] { along * .34f + across * (side * .84f), along * 1.15f + across * (side * .84f) }, .026f, top, White); 
                } 
                else 
                    PaintPath(p, new[] { along * medianStart + across * (side * .84f), along * 1.15f + across * (side * .84f) }, .026f, top, White); 
            } 
            if (stopForwardMedian) 
                PaintPath(p, new[] { along * medianStart - across * .84f, along * medianStart + across * .84f }, .026f, top, White); 
            if (alongForwardCrossings) for (var piece = -2; piece <= 2; piece++) 
                PaintPath(p, new[] { along * -.23f + across * (piece * .3f), along * .23f + across * (piece * .3f) }, .16f, top, White); 
        } 
        static void PaintPath(Transform root, Vector2[] points, float width, float top, Color color) 
        { 
            var sampled = new List<Vector2>(); 
            for (var i = 1; i < points.Length; i++) 
            { 
                // Example: a segment of length .27 gives ceil(1.93)=2 steps, sampled at its start
                // and midpoint. The final point is appended once after the loop, so joints between
                // segments are not duplicated.
                var steps = Mathf.Max(1, Mathf.CeilToInt(Vector2.Distance(points[i - 1], points[i]) / .14f)); 
                for (var j = 0; j < steps; j++) sampled.Add(Vector2.Lerp(points[i - 1], points[i], j / (float)steps)); 
            } 
            sampled.Add(points[points.Length - 1]); points = sampled.ToArray(); 
            var vertices = new List<Vector3>(); var triangles = new List<int>(); 
            for (var i = 0; i < points.Length; i++) 
            { 
                // The direction is taken from the neighbouring samples, one-sided at the ends, so
                // the ribbon bends smoothly along curves.
                var forward = (points[Mathf.Min(i + 1, points.Length - 1)] - points[Mathf.Max(0, i - 1)]).normalized; 
                var side = new Vector2(forward.y, -forward.x) * (width * .5f); 
                foreach (int s in new[] { -1, 1 }) { var q = points[i] + side * s; vertices.Add(new Vector3(q.x, top + .0080f, q.y)); } 
                // Two triangles join each pair of vertex rows; this winding makes
                // RecalculateNormals point them upward.
                if (i + 1 < points.Length) { var j = i * 2; triangles.AddRange(new[] { j, j + 2, j + 1, j + 1, j + 2, j + 3 }); } 
            } 
            var mesh = new Mesh { name = "接続方向に沿う路面標示" }; mesh.SetVertices(vertices); mesh.SetTriangles(triangles, 0); mesh.RecalculateNormals(); mesh.RecalculateBounds(); 
            // Each marking gets its own GameObject and mesh, registered on InnCombinedOwner like
            // the paving.
            var path = new GameObject("車道の白線", typeof(MeshFilter), typeof(MeshRenderer), typeof(InnCombinedOwner)); path.transform.SetParent(root, false); path.GetComponent<MeshFilter>().sharedMesh = mesh; path.GetComponent<MeshRenderer>().sharedMaterial = MountainInn.InnArt.Mat(color == Line ? "MotorRoadCenterLine" : "MotorRoadWhiteLine", color); path.GetComponent<InnCombinedOwner>().meshes = new[] { mesh }; 
        } 
        /// <summary>
        /// With the 8×8 default the mesh has 81 vertices and 128 triangles over a unit square at
        /// y=.5, the top face of a unit cube.
        /// </summary>
        static Mesh PavingMesh(int nx = 8, int nz = 8) 
        { 
            var vertices = new List<Vector3>(); var triangles = new List<int>(); 
            // i is the vertex at row z, column x; the two triangles share the diagonal from i+1 to
            // i+nx+1.
            for (var z = 0; z <= nz; z++) for (var x = 0; x <= nx; x++) { vertices.Add(new Vector3((float)x / nx - .5f, .5f, (float)z / nz - .5f)); if (x < nx && z < nz) { var i = z * (nx + 1) + x; triangles.AddRange(new[] { i, i + nx + 1, i + 1, i + 1, i + nx + 1, i + nx + 2 }); } } 
            var mesh = new Mesh { name = "共有路面高さに沿う車道舗装" }; mesh.SetVertices(vertices); mesh.SetTriangles(triangles, 0); mesh.RecalculateNormals(); mesh.RecalculateBounds(); return mesh; 
        } 
    } 
} 
