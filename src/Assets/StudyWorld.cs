/*
 * Builds and frames the study view of the inn town, and turns actors' grid routes into walkable
 * world checkpoints. WalkingNodes lazily converts a list of cells into lane-offset points, with
 * rounded corners on roads and open walks. As each point is yielded it records which route steps
 * it produced. KeepWalkingOnPath later uses those marks to hold targets inside the walk graph's
 * open sides. Create must run first, because it assigns game and cam, which every other member
 * reads. View methods change the shared pan, zoom, Interior and CurrentFloor, then call
 * ApplyInterior and CameraPose.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace DralaRo
{
    public sealed partial class StudyWorld : MonoBehaviour
    {
        /// <summary>
        /// A lazy iterator that turns each cell into one or more world checkpoints. Its side
        /// effects on actor.walkingSteps happen only as the caller enumerates. previous begins at
        /// from, so the first node's incoming direction comes from the starting cell.
        /// </summary>
        private IEnumerable<Vector3> WalkingNodes(Actor actor, IReadOnlyList<Vector3Int> nodes, Vector3Int from)
        {
            var previous = from;
            for (var i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                var point = Position(node.x, node.z);
                var before = Position(previous.x, previous.z);
                // The last node uses itself as next, so its outgoing vector is zero and the next
                // check replaces it with incoming.
                var next = i + 1 < nodes.Count ? nodes[i + 1] : node;
                var incoming = point - before; incoming.y = 0;
                var outgoing = Position(next.x, next.z) - point; outgoing.y = 0;
                // If from equals the first node, incoming borrows outgoing. If both are zero, road
                // and openWalk stay false, because each needs incoming.sqrMagnitude above .01, and
                // the node falls through to WalkLane.
                if (incoming.sqrMagnitude < .01f) incoming = outgoing;
                if (outgoing.sqrMagnitude < .01f) outgoing = incoming;
                var road = MotorWalkingNode(node) && incoming.sqrMagnitude > .01f;
                var openWalk = OpenWalkingNode(node) && incoming.sqrMagnitude > .01f;
                var lane = new List<Vector3>();
                // A neighbour on the same level but more than one cell away in Manhattan distance
                // counts as a jump. For example, previous (2,0,3) and node (2,0,5) are 2 apart.
                // Such nodes take the bare node point with no lane offset, and clearing road and
                // openWalk also skips the height resampling below.
                var floorElevator = (previous.y == node.y && Mathf.Abs(previous.x - node.x) + Mathf.Abs(previous.z - node.z) > 1) ||
                    (next.y == node.y && Mathf.Abs(next.x - node.x) + Mathf.Abs(next.z - node.z) > 1);
                if (floorElevator)
                {
                    lane.Add(NodePoint(node));
                    road = openWalk = false;
                }
                else if (road || openWalk)
                {
                    incoming.Normalize(); outgoing.Normalize();
                    var width = PersonalWalkingLane(actor, node, road);
                    // A corner needs both neighbours on the same level and each at most one cell
                    // away.
                    var turnsAtNode = previous.y == node.y && next.y == node.y &&
                        Mathf.Abs(previous.x - node.x) + Mathf.Abs(previous.z - node.z) <= 1 &&
                        Mathf.Abs(next.x - node.x) + Mathf.Abs(next.z - node.z) <= 1;
                    var corner = road ? MotorWalkingNode(previous) && MotorWalkingNode(next) : OpenWalkingNode(previous) && OpenWalkingNode(next);
                    // A dot product between -.9 and .9 means a real turn of about 26 to 154
                    // degrees, which gets a rounded RoadCorner. Otherwise the single point is
                    // shifted by width opposite Cross(up, incoming), which is to the left of the
                    // heading for a positive width.
                    if (turnsAtNode && corner && Vector3.Dot(incoming, outgoing) < .9f && Vector3.Dot(incoming, outgoing) > -.9f)
                        TrafficPaths.RoadCorner(lane, point, incoming, outgoing, width, .24f);
                    else lane.Add(point - Vector3.Cross(Vector3.up, incoming) * width);
                }
                else lane.Add(WalkLane(actor, node, NodePoint(previous)));
                foreach (var raw in lane)
                {
                    var checkpoint = raw;
                    // Only lane points on roads or open walks are dropped onto the walk surface.
                    // The bridge flag is set by a Bridge building on floor 0 or by a water span.
                    if (road || openWalk) checkpoint.y = RoadSurface.WalkHeight(Landscape, checkpoint.x, checkpoint.z, StudyRules.At(game.Save, node.x, node.z, 0)?.kind == BuildingKind.Bridge || RoadSurface.WaterSpan(game.Save, node.x, node.z));
                    // Stores the route index this checkpoint will presumably take, so
                    // KeepWalkingOnPath can tell which steps came from this iterator.
                    actor.walkingSteps.Add(actor.route.Count);
                    yield return checkpoint;
                }
                // previous advances only after all of this node's checkpoints are yielded, so
                // every lane point of a node shares the same incoming direction.
                previous = node;
            }
        }

        /// <summary>
        /// Adjusts a step's target so it cannot pass through a side of the destination cell that
        /// has no walk-graph link. When a target cannot be judged it is returned unchanged, and
        /// when the destination is off the graph the walker stays at from.
        /// </summary>
        private Vector3 KeepWalkingOnPath(Actor actor, Vector3 from, Vector3 point)
        {
            // Inverts Position on x and z and forces y to 0. For example, Position(6, z).x is .5 ×
            // CellSize, which maps back to .5 + 5.5 = 6.
            Vector3Int Node(Vector3 location)
            {
                return new Vector3Int(Mathf.RoundToInt(location.x / StudyRules.CellSize + 5.5f), 0, Mathf.RoundToInt(location.z / StudyRules.CellSize + 4.5f));
            }

            // Steps not produced by WalkingNodes are left unconstrained.
            if (!actor.walkingSteps.Contains(actor.step)) return point;
            var start = Node(from);
            var finish = Node(point);
            if (!walkGraph.ContainsKey(start)) return point;
            if (!walkGraph.ContainsKey(finish)) return from;
            var finishingKind = StudyRules.At(game.Save, finish.x, finish.z, 0)?.kind;
            // Only street, motor-road and bridge cells, plus reserved access cells, are clamped.
            if (finishingKind != BuildingKind.Street && finishingKind != BuildingKind.MotorRoad && finishingKind != BuildingKind.Bridge && !TownAccess.Reserved(game.Save, finish.x, finish.z)) return point;
            // A walker more than .45 above or below the destination's walk surface is not on that
            // surface, so it is left free.
            if (Mathf.Abs(from.y - RoadSurface.WalkHeight(Landscape, from.x, from.z, finishingKind == BuildingKind.Bridge || RoadSurface.WaterSpan(game.Save, finish.x, finish.z))) > .45f) return point;
            var blockage = Position(finish.x, finish.z);
            // For each direction lacking a link from finish, the point is clamped to stay within
            // .92 of the cell centre on that side. Linked sides remain open.
            foreach (var direction in StudyRules.Directions)
            {
                var adjacent = finish + new Vector3Int(direction.x, 0, direction.y);
                if (walkGraph.TryGetValue(finish, out var links) && links.Contains(adjacent)) continue;
                if (direction.x < 0) point.x = Mathf.Max(point.x, blockage.x - .92f);
                if (direction.x > 0) point.x = Mathf.Min(point.x, blockage.x + .92f);
                if (direction.y < 0) point.z = Mathf.Max(point.z, blockage.z - .92f);
                if (direction.y > 0) point.z = Mathf.Min(point.z, blockage.z + .92f);
            }

            return point;
        }

        /// <summary>
        /// Lazily creates one outlined font material shared by every facility label. It is marked
        /// DontSave and destroyed in OnDestroy.
        /// </summary>
        private Material FacilityLabelInk
        {
            get
            {
                if (facilityLabelInk != null) return facilityLabelInk;
                facilityLabelInk = new Material(game.Font.material) { name = "Shared facility label ink", hideFlags = HideFlags.DontSave };
                facilityLabelInk.SetColor(ShaderUtilities.ID_OutlineColor, new Color(.16f, .22f, .18f));
                facilityLabelInk.SetFloat(ShaderUtilities.ID_OutlineWidth, .22f);
                return facilityLabelInk;
            }
        }

        /// <summary>
        /// Destroys the preview hierarchy, which also holds the ghost and entrance guide, along
        /// with the runtime materials this component owns.
        /// </summary>
        private void OnDestroy()
        {
            if (preview != null) Destroy(preview.gameObject);
            if (facilityLabelInk != null) Destroy(facilityLabelInk);
            if (traceRed != null) Destroy(traceRed); if (traceGreen != null) Destroy(traceGreen);
        }
        public InnComplexExterior Complex { get; private set; }
        public int CurrentFloor { get; private set; }
        public bool Interior { get; private set; }
        public InnLandscape Landscape { get; private set; }
        public Camera Camera => cam;
        public int ActorCount => actors.Count;
        public int MovingFrames { get; private set; }

        /// <summary>
        /// Temporarily hides the selection and guide overlays so they do not show in the save
        /// thumbnail. The finally block restores each object's earlier active state even if the
        /// capture throws.
        /// </summary>
        public byte[] CaptureSavePreview()
        {
            // Null entries are dropped, and Distinct keeps an object listed twice from having its
            // already hidden state saved as its original state.
            var hide = new[] { marker, preview, previewOutline, plotGuides, groundGuides, upperGuides }.Where(t => t != null).Distinct().ToArray();
            var states = hide.Select(t => t.gameObject.activeSelf).ToArray();
            try
            {
                for (var i = 0; i < hide.Length; i++) hide[i].gameObject.SetActive(false);
                return StudySavePreview.Capture(cam);
            }
            finally
            {
                // Re-checks each object with Unity's null test, so any object destroyed during the
                // capture is skipped.
                for (var i = 0; i < hide.Length; i++) if (hide[i] != null) hide[i].gameObject.SetActive(states[i]);
            }
        }
        public int DayActorCount => actors.Count(a => a.dayVisitor);
        public int UsingActorCount => actors.Count(a => a.usingFacility);
        public int CompletedVisualVisits { get; private set; }
        public int HotelActorCount => actors.Count(a => a.visitor && !a.dayVisitor);
        /// <summary>
        /// An actor counts as visible if any one of its renderers is enabled and active in the
        /// hierarchy.
        /// </summary>
        public int VisibleActorCount => actors.Count(a => a.renderers.Any(r => r.enabled && r.gameObject.activeInHierarchy));
        public int IndoorUsingCount => actors.Count(a => a.usingFacility && a.activeUse.indoors);
        public int VisibleIndoorUsingCount => actors.Count(a => a.usingFacility && a.activeUse.indoors && a.renderers.Any(r => r.enabled && r.gameObject.activeInHierarchy));
        public Vector3[] VisitorPositions => actors.Where(a => a.visitor).Select(a => a.model.transform.position).ToArray();
        public Vector3[] IncomingVisitorPositions => actors.Where(a => a.visitor && !a.initiallyInside).Select(a => a.model.transform.position).ToArray();
        public Vector3[][] VisitorRoutes => actors.Where(a => a.visitor).Select(a => a.route.ToArray()).ToArray();
        public int ReturnedVisitors { get; private set; }
        /// <summary>
        /// Looks up the use at step - 1, the step just reached, and reports only actors whose use
        /// there is a sitting one.
        /// </summary>
        public (int id, Vector3 seat, Vector3 forward)[] SeatedVisitors => actors.Where(a => a.usingFacility && a.uses.TryGetValue(a.step - 1, out var use) && use.sit).Select(a => (a.uses[a.step - 1].buildingId, a.model.transform.position, a.model.transform.forward)).ToArray();

        /// <summary>
        /// Maps a cell coordinate to world space, with cell (5.5, 4.5) at the origin and y fixed at
        /// .13. For example, x = 6.5 lies one CellSize to the right of it. Fractional inputs such
        /// as x - .5 give cell corners.
        /// </summary>
        public static Vector3 Position(float x, float z) => new Vector3((x - 5.5f) * StudyRules.CellSize, .13f, (z - 4.5f) * StudyRules.CellSize);

        public void Create(StudyGame g, bool deferLandscape = false)
        {
            game = g;
            cam = Camera.main;
            // A backdrop camera that renders no layers (mask 0) and only clears to a solid colour.
            // Its lower depth makes it draw first, so it fills the margins left by the cropped
            // viewport of the main camera.
            var backdrop = new GameObject("画面全体の背景").AddComponent<Camera>();
            backdrop.depth = cam.depth - 10;
            backdrop.cullingMask = 0;
            backdrop.clearFlags = CameraClearFlags.SolidColor;
            backdrop.backgroundColor = new Color(.24f, .31f, .25f);
            backdrop.allowHDR = false;
            cam.rect = new Rect(.195f, .13f, .53f, .75f);
            cam.orthographic = true;
            cam.nearClipPlane = .1f;
            cam.farClipPlane = 400;
            CameraPose();
            Landscape = new GameObject("町の盆地を受け継いだ山里").AddComponent<InnLandscape>();
            // With deferLandscape set, the landscape object exists but has no terrain until the
            // caller runs Landscape.Create.
            if (!deferLandscape) Landscape.Create(g.Save);
            models = new GameObject("研究版の建物").transform;
            people = new GameObject("営業風景の代表客").transform;
            marker = new GameObject("選択枠").transform;
            preview = new GameObject("建設範囲").transform;
            previewOutline = new GameObject("建設の敷地枠").transform;
            // The outline, ghost and entrance guide are all parented under preview, so activating
            // or destroying preview covers them together.
            previewOutline.SetParent(preview, false);
            var ghost = new GameObject("建物の半透明プレビュー");
            ghost.transform.SetParent(preview, false);
            ConstructionGhost = ghost.AddComponent<ConstructionGhost>();
            ConstructionGhost.Initialize(game);
            var guide = new GameObject("入口の案内");
            guide.transform.SetParent(preview, false);
            entranceGuide = guide.AddComponent<ConstructionEntranceGuide>();
            entranceGuide.Initialize(cam, game.Font, FacilityLabelInk);
            preview.gameObject.SetActive(false);
        }

        /// <summary>
        /// Drives RebuildRoutine to completion synchronously, within the current frame.
        /// </summary>
        public void Rebuild()
        {
            var routine = RebuildRoutine();
            while (routine.MoveNext()) { }
        }

        /// <summary>
        /// Builds the entry road along save.access.cells. Once motor transport is unlocked, every
        /// cell gets a motor-road tile; before that, only empty cells get a bridge or a stone
        /// street.
        /// </summary>
        private void BuildAccess()
        {
            if (game.Save.access?.cells == null) return;
            var root = new GameObject("盆地の外から客が来る一本道").transform;
            root.SetParent(models, false); accessRoot = root;
            var motorConnected = RoadTransportRules.Current(game.Save).unlocked;
            var cells = game.Save.access.cells;
            for (var index = 0; index < cells.Count; index++)
            {
                var cell = cells[index];
                if (motorConnected)
                {
                    if (!motorTileModels.ContainsKey(cell))
                        BuildMotorTile(new Building { kind = BuildingKind.MotorRoad, x = cell.x, z = cell.y }, root, true);
                    continue;
                }
                // Cells already holding a ground-floor building keep that building's model.
                if (StudyRules.At(game.Save, cell.x, cell.y, 0) != null) continue;
                var p = Position(cell.x, cell.y);
                var bridge = RoadSurface.WaterSpan(game.Save, cell.x, cell.y);
                // A cell's connections come from its neighbours in the list. The first cell also
                // connects in every direction that leaves the grid, so the road visibly runs off
                // the edge of the map.
                var neighbors = new HashSet<Vector2Int>();
                if (index > 0) neighbors.Add(cells[index - 1] - cell);
                if (index + 1 < cells.Count) neighbors.Add(cells[index + 1] - cell);
                if (index == 0) foreach (var dir in StudyRules.Directions) if (!StudyRules.Inside(cell.x + dir.x, cell.y + dir.y)) neighbors.Add(dir);
                var g = bridge
                    ? TownArt.Bridge(Landscape.NaturalHeight(p.x, p.z), neighbors, RoadSurface.BridgeContinuations(game.Save, new Building { x = cell.x, z = cell.y }, false))
                    : TownArt.Street(game.Save, new Building { kind = BuildingKind.Street, x = cell.x, z = cell.y });
                legacyAccessModels[cell] = g; g.name = bridge ? "入口道の渡し橋" : "外部からの石畳";
                g.transform.SetParent(root, false);
                g.transform.localPosition = p;
                // Each model is conformed to the terrain, and the result is added to walkSurfaces.
                walkSurfaces.Add(bridge ? RoadSurface.ConformBridge(g, Landscape) : RoadSurface.Conform(g, Landscape));
            }

            if (cells.Count > 0)
            {
                var source = Position(cells[0].x, cells[0].y);
                var signTransform = new GameObject("温泉街の入口標識").transform;
                signTransform.SetParent(root, false);
                // The sign stands 1.65 units in +x from the first cell, with its height sampled
                // from the ground at that offset point and raised .11.
                signTransform.localPosition = source + new Vector3(1.65f, RoadSurface.Ground(Landscape, source.x + 1.65f, source.z) + .11f, 0);
                MountainInn.InnArt.Box(signTransform, "案内柱", new Vector3(0, 1.05f, 0), new Vector3(.15f, 2.1f, .15f), "AccessWood", new Color(.30f, .21f, .14f));
                MountainInn.InnArt.Box(signTransform, "入口の案内板", new Vector3(0, 1.8f, 0), new Vector3(1.45f, .6f, .13f), "AccessSign", new Color(.84f, .73f, .49f));
                var text = new GameObject("温泉街の表示").AddComponent<TextMeshPro>();
                text.transform.SetParent(signTransform, false);
                text.transform.localPosition = new Vector3(0, 1.8f, -.08f);
                text.transform.localRotation = Quaternion.Euler(0, 180, 0);
                text.font = game.Font; text.text = "温泉街"; text.fontSize = 3; text.alignment = TextAlignmentOptions.Center;
                text.color = new Color(.20f, .26f, .20f); text.rectTransform.sizeDelta = new Vector2(1.4f, .55f);
            }

            Batch(root.gameObject);
        }

        /// <summary>
        /// Static-batches a hierarchy and records the meshes that batching creates. The set of
        /// meshes is taken before combining, so only meshes that are new afterwards are appended to
        /// InnCombinedOwner. Meshes already listed there are kept, and Distinct removes repeats.
        /// </summary>
        private static void Batch(GameObject root)
        {
            var inheritedMeshes = root.GetComponentsInChildren<MeshFilter>().Select(f => f.sharedMesh).ToHashSet();
            // TextMeshPro objects are left out of the combine.
            StaticBatchingUtility.Combine(root.GetComponentsInChildren<MeshFilter>().Where(f => f.GetComponent<TMP_Text>() == null).Select(f => f.gameObject).ToArray(), root);
            var owner = root.GetComponent<InnCombinedOwner>() ?? root.AddComponent<InnCombinedOwner>();
            owner.meshes = (owner.meshes ?? System.Array.Empty<Mesh>()).Concat(root.GetComponentsInChildren<MeshFilter>()
                .Select(f => f.sharedMesh).Where(m => m != null && !inheritedMeshes.Contains(m))).Distinct().ToArray();
        }

        /// <summary>
        /// Creates two outline meshes for the current floor: one tracing the editable plots and one
        /// tracing the usable plots.
        /// </summary>
        private void BuildGuides()
        {
            var edges = new HashSet<(Vector2Int, Vector2Int)>();
            // Appends six vertices, read later as two consecutive triangles. Together they form a
            // strip running from .34 below to .34 above the segment, widened sideways by .028.
            void Line(List<Vector3> result, Vector3 a, Vector3 b)
            {
                const float width = .028f, raise = .34f;
                var lift = new Vector3(0, raise, 0);
                var outward = new Vector3(-(b.z - a.z), 0, b.x - a.x).normalized * width;
                result.AddRange(new[] { a - lift, b - lift, a + lift, a + lift - outward, b - lift, b - lift + outward });
            }
            // Each inside cell adds its four edges as corner pairs, always ordered from lower to
            // higher corner. That consistent order lets the HashSet merge edges shared by
            // neighbouring cells.
            for (var row = StudyRules.MinZ; row < StudyRules.MinZ + StudyRules.Height; row++)
                for (var column = StudyRules.MinX; column < StudyRules.MinX + StudyRules.Width; column++)
                    if (StudyRules.Inside(column, row))
                    {
                        var c = new Vector2Int(column, row);
                        edges.Add((c, c + Vector2Int.right)); edges.Add((c, c + Vector2Int.up));
                        edges.Add((c + Vector2Int.up, c + Vector2Int.one)); edges.Add((c + Vector2Int.right, c + Vector2Int.one));
                    }

            Transform Build(bool outer)
            {
                var cyan = MountainInn.InnArt.Mat("StudyGuide", new Color(.18f, .43f, .50f, .34f));
                var outline = MountainInn.InnArt.Mat("StudyOutline", new Color(.15f, .17f, .18f, .68f));
                var root = new GameObject(outer ? $"{(CurrentFloor + 1)}階、緑に見える外側のお世話する場所" : "小道の隣、青色で見えている中の見取り線".Replace("小道の隣、青色で見えている", $"{(CurrentFloor + 1)}階、青い線で見えている"));
                root.transform.SetParent(plotGuides, false);
                // Walks the flattened index p = y × W + x over the whole grid and decodes it back
                // to (x, y).
                var plots = Enumerable.Range(0, StudyRules.H).SelectMany(y => Enumerable.Range(0, StudyRules.W).Select(x => y * StudyRules.W + x))
                    .Where(p => outer ? StudyRules.PlotEditable(p % StudyRules.W, p / StudyRules.W, CurrentFloor) : StudyRules.PlotUsable(p % StudyRules.W, p / StudyRules.W))
                    .Select(p => new Vector2Int(p % StudyRules.W, p / StudyRules.W)).ToHashSet();
                IEnumerable<Vector2Int[]> Segments()
                {
                    // Keeps only boundary edges, where exactly one of the two cells beside the
                    // edge is a plot. For the horizontal edge from (2,3) to (3,3), those cells are
                    // (2,3) and (2,2), the one below.
                    var local = edges.Where(e => plots.Contains(Vector2Int.Min(e.Item1, e.Item2)) != plots.Contains(Vector2Int.Min(e.Item1, e.Item2) + (e.Item1.y == e.Item2.y ? Vector2Int.down : Vector2Int.left))).ToHashSet();
                    // Chains the boundary edges into polylines by repeatedly extending from the
                    // last point. Edges whose start is the current point are preferred.
                    while (local.Count > 0)
                    {
                        var first = local.First(); local.Remove(first);
                        var loop = new List<Vector2Int> { first.Item1, first.Item2 };
                        while (true)
                        {
                            var current = loop[loop.Count - 1];
                            var next = local.Where(e => e.Item1 == current || e.Item2 == current).OrderBy(e => e.Item1 == current ? 0 : 1).FirstOrDefault();
                            // The default tuple has zero length, so it can never equal a real edge
                            // and safely marks that no edge continues.
                            if (next == default) break;
                            local.Remove(next);
                            loop.Add(next.Item1 == current ? next.Item2 : next.Item1);
                        }
                        yield return loop.ToArray();
                    }
                }
                var segments = Segments().ToArray();
                var lines = new List<Vector3>();
                // Cell corners are found by subtracting .5, and the whole world vector is then
                // scaled by 0.82 about the origin.
                foreach (var segment in segments)
                    for (var i = 0; i + 1 < segment.Length; i++) Line(lines, Position(segment[i].x - .5f, segment[i].y - .5f) * 0.82f, Position(segment[i + 1].x - .5f, segment[i + 1].y - .5f) * 0.82f);
                // UInt32 indices allow more than 65535 vertices. Both meshes share the same
                // vertices and identity triangles: the root draws one with the cyan material and a
                // child ribbon draws the other with the outline material.
                var mesh = new Mesh { name = outer ? "緑の配置場所を示す線" : "青い中の見取り線" }; mesh.indexFormat = IndexFormat.UInt32; mesh.vertices = lines.ToArray(); mesh.triangles = Enumerable.Range(0, lines.Count).ToArray(); mesh.RecalculateNormals(); var outerMesh = new Mesh { name = "通路の幅を示す内外の境" }; outerMesh.indexFormat = IndexFormat.UInt32; outerMesh.vertices = lines.ToArray(); outerMesh.triangles = Enumerable.Range(0, lines.Count).ToArray(); outerMesh.RecalculateNormals();
                var filter = root.AddComponent<MeshFilter>(); filter.sharedMesh = mesh;
                GameObject AddRibbon(string name, Mesh shape) { var child = new GameObject(name); child.transform.SetParent(root.transform, false); child.AddComponent<MeshFilter>().sharedMesh = shape; return child; }
                var r = root.AddComponent<MeshRenderer>(); r.sharedMaterial = cyan;
                AddRibbon("配置場所の幅", outerMesh).AddComponent<MeshRenderer>().sharedMaterial = outline;
                return root.transform;
            }

            groundGuides = Build(true);
            upperGuides = Build(false);
        }

        private HashSet<Vector2Int> FloorPaths(int floor) => FloorRules.OnFloor(FloorRules.Reachable(game.Save), floor);

        public Vector2Int EntranceCell(Building b)
        {
            var entry = entrances[b.id];
            return new Vector2Int(entry.x, entry.z);
        }

        /// <summary>
        /// Stairs are always built without an entrance pivot. For other buildings, StudyRules.Doors
        /// is given the reachable paths on the building's floor before entrances is checked. A
        /// building with no entrance gets either a pivot behind it of 1.15 × its definition's h
        /// (for town facilities) or a null pivot.
        /// </summary>
        private GameObject Model(Building b, int displayFloor)
        {
            if (b.kind == BuildingKind.Stairs)
                return InnArchitecture.Create(b, null, false, displayFloor);
            StudyRules.Doors(b, FloorPaths(b.floor));
            if (!entrances.ContainsKey(b.id))
            {
                return TownEconomy.IsTownFacility(b.kind)
                    ? TownArt.Create(b, Vector3.back * StudyRules.Def(b.kind).h * 1.15f, game.Font)
                    : InnArchitecture.Create(b, null, false, displayFloor);
            }
            var d = entrances[b.id];
            var pivot = EntrancePlacement.LocalPoint(b, d);
            return TownEconomy.IsTownFacility(b.kind) ? TownArt.Create(b, pivot, game.Font) : InnArchitecture.Create(b, pivot, false, displayFloor);
        }

        public void ToggleInterior()
        {
            Interior = !Interior;
            ApplyInterior(); Select(game.Selected); CameraPose(); game.Hud.Refresh();
        }

        public void BeginConstruction()
        {
            Interior = true;
            ApplyInterior(); CameraPose();
        }

        /// <summary>
        /// The floor is clamped to 0..2, so it indexes exteriors directly. Any construction preview
        /// and selection are cleared first.
        /// </summary>
        public void SetFloor(int floor)
        {
            HideConstructionPreview(); game.Hud.SetConstructionFeedback("", true);
            CurrentFloor = Mathf.Clamp(floor, 0, 2);
            Complex = exteriors[CurrentFloor];
            Interior = true; game.Selected = -1;
            ApplyInterior(); Select(-1); CameraPose(); game.Hud.Refresh();
        }

        public void ResetView()
        {
            HideConstructionPreview(); LeaveOffice(); CurrentFloor = 0; Interior = false; pan = new Vector3(0, 0, -4); zoom = 20;
            CameraPose();
        }

        /// <summary>
        /// Fits the whole basin to the view at the current yaw. Rotating the basin's half-extents
        /// gives the projected width and depth; at yaw 0 they are simply BasinHalfWidth and
        /// BasinHalfDepth. Zoom is the larger of width / aspect and depth × 0.7072 + 10, times
        /// 1.06, clamped to 16..120.
        /// </summary>
        public void Overview()
        {
            pan = Vector3.zero;
            var radians = yaw * Mathf.Deg2Rad;
            var width = Mathf.Abs(Mathf.Cos(radians)) * StudyRules.BasinHalfWidth + Mathf.Abs(Mathf.Sin(radians)) * StudyRules.BasinHalfDepth;
            var depth = Mathf.Abs(Mathf.Sin(radians)) * StudyRules.BasinHalfWidth + Mathf.Abs(Mathf.Cos(radians)) * StudyRules.BasinHalfDepth;
            zoom = Mathf.Clamp(Mathf.Max(width / cam.aspect, depth * 0.7072f + 10) * 1.06f, 16, 120);
            CameraPose();
        }

        /// <summary>
        /// Frames every non-road building from outside. The returned delegate restores the earlier
        /// pan, zoom and interior mode and ends the finished-town view, so callers must invoke it
        /// to return.
        /// </summary>
        public System.Action FrameFinishedTown()
        {
            var previousPan = pan;
            var previousZoom = zoom;
            var previousInterior = Interior;
            viewingFinishedTown = true;
            Interior = false;
            ApplyInterior();
            // Streets, motor roads and bridges are left out, so only buildings set the frame. With
            // no buildings left, the view falls back to Overview.
            var buildings = game.Save.buildings.Where(b => b.kind != BuildingKind.Street && b.kind != BuildingKind.MotorRoad && b.kind != BuildingKind.Bridge).ToArray();
            if (buildings.Length > 0)
            {
                var box = new Bounds(Position(buildings[0].x, buildings[0].z), Vector3.zero);
                foreach (var b in buildings)
                {
                    box.Encapsulate(Position(b.x - .5f, b.z - .5f));
                    // The far corner is raised by the building's floor plus its storeys, so tall
                    // buildings fit vertically.
                    box.Encapsulate(Position(b.x + b.W - .5f, b.z + b.H - .5f) + Vector3.up * (b.floor + b.Storeys) * StudyRules.FloorHeight);
                }
                pan = box.center;
                var extents = box.extents;
                // Projects the box's half-extents onto a camera axis. Zoom is then sized to the
                // larger of the horizontal span (scaled by aspect) and the vertical span, with a
                // margin and a minimum of 12.
                float Span(Vector3 axis) => Mathf.Abs(axis.x) * extents.x + Mathf.Abs(axis.y) * extents.y + Mathf.Abs(axis.z) * extents.z;
                zoom = Mathf.Max(12, Mathf.Max(Span(cam.transform.right) / cam.aspect, Span(cam.transform.up)) * 1.18f + 2);
                CameraPose();
            }
            else Overview();
            return delegate
            {
                viewingFinishedTown = false;
                pan = previousPan; zoom = previousZoom; Interior = previousInterior;
                ApplyInterior(); CameraPose();
            };
        }

        /// <summary>
        /// Uses the same pan and zoom as ResetView, but leaves the floor, interior mode and preview
        /// as they are.
        /// </summary>
        public void Home()
        {
            pan = new Vector3(0, 0, -4); zoom = 20; CameraPose();
        }
    }
}
