/*
 * Builds and shows a see-through preview of a building candidate: Show places the ghost at the
 * candidate's anchor and rotation, and rebuilds the shared mesh only when the GeometryKey changes.
 * Build creates the real art model for the candidate, merges every visible mesh filter into one
 * combined mesh in the ghost's local space, records how each part should follow the ground, and
 * then destroys the model. FitTerrain rewrites the copied vertices against the landscape or bridge
 * surface plan when the landscape, plan, anchor or rotation differs from the last fit. Two child
 * renderers share the one mesh. A depth-only pass at queue 3099 writes the nearest depth, then the
 * colour pass at 3100 uses ZTest Equal, so only the front-most faces blend.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DralaRo
{
    public sealed class ConstructionGhost : MonoBehaviour
    {
        StudyGame game;
        Building candidate;
        /// <summary>
        /// Identity of the geometry now in mesh; hasKey stays false until the first Build, so the
        /// first Show always builds.
        /// </summary>
        GeometryKey key;
        bool hasKey;
        /// <summary>
        /// True when at least one part of the current mesh has a Fit other than None, meaning
        /// FitTerrain must deform it.
        /// </summary>
        bool terrainFit;
        Mesh mesh;
        Material surface;
        Material depth;
        MeshFilter colorFilter;
        MeshFilter depthFilter;
        /// <summary>
        /// Vertex positions as Build produced them; FitTerrain restores from these each time, so
        /// deformations never pile up.
        /// </summary>
        Vector3[] original;
        /// <summary>
        /// Scratch buffer of the same length as original that FitTerrain fills and uploads to mesh.
        /// </summary>
        Vector3[] vertices;
        /// <summary>
        /// Inputs of the last FitTerrain run; Show compares them with the current inputs to skip
        /// refitting. A null fittedLandscape forces the next fit.
        /// </summary>
        InnLandscape fittedLandscape;
        BridgeSurfacePlan fittedPlan;
        Vector3 fittedAnchor;
        Quaternion fittedRotation;

        /// <summary>
        /// Returns a fresh copy on each read, so callers cannot change the stored candidate.
        /// </summary>
        public Building Candidate { get { return candidate != null ? Clone(candidate) : null; } }
        public bool Valid { get; private set; }
        public int BuildCount { get; private set; }
        /// <summary>
        /// Two only after Initialize has created both the depth layer and the colour layer.
        /// </summary>
        public int RendererCount { get { return colorFilter != null && depthFilter != null ? 2 : 0; } }
        public Mesh PreviewMesh { get { return mesh; } }
        public Material SurfaceMaterial { get { return surface; } }
        public bool Visible { get { return mesh != null && gameObject.activeInHierarchy; } }
        public Vector3 Anchor { get; private set; }

        /// <summary>
        /// Only the first call creates materials and layers; later calls return early and just
        /// replace the game reference.
        /// </summary>
        public void Initialize(StudyGame game)
        {
            this.game = game;
            if (surface != null) return;
            // Layer 2 is Unity's built-in Ignore Raycast layer; the child layers use it as well.
            gameObject.layer = 2;
            var shader = Resources.Load<Shader>("ConstructionGhost");
            if (shader == null) throw new InvalidOperationException("ConstructionGhost shader is missing from Resources.");
            // Colour pass: it writes no depth and tests for equal depth, so it only draws where
            // the depth pass left this exact surface. It alpha-blends on top of the scene.
            surface = new Material(shader) { name = "建設見本の透過ネオン", hideFlags = HideFlags.DontSave, renderQueue = 3100 };
            surface.SetFloat("_ZWrite", 0f); surface.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.Equal);
            surface.SetFloat("_ColorMask", (float)UnityEngine.Rendering.ColorWriteMask.All);
            surface.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            surface.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            // Depth pass: queue 3099 draws before the colour pass at 3100, and ColorMask 0 keeps
            // it from changing the colour buffer.
            depth = new Material(shader) { name = "建設見本の一番手前の面", hideFlags = HideFlags.DontSave, renderQueue = 3099 };
            depth.SetFloat("_ZWrite", 1f); depth.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.LessEqual);
            depth.SetFloat("_ColorMask", 0f);
            depth.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.One);
            depth.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.Zero);
            depthFilter = Layer("建設外観の深度", depth);
            colorFilter = Layer("半透明の建設外観", surface);
            // The ghost stays hidden until Show gives it a candidate.
            Hide();
        }

        /// <summary>
        /// Creates a child that shares the ghost's transform (local identity through SetParent with
        /// false). Shadows, probes and motion vectors are turned off so the preview only draws its
        /// material.
        /// </summary>
        MeshFilter Layer(string name, Material material)
        {
            var node = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer)) { layer = 2 };
            node.transform.SetParent(transform, false);
            var view = node.GetComponent<MeshRenderer>();
            view.sharedMaterial = material;
            view.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; view.receiveShadows = false;
            view.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            view.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            view.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
            return node.GetComponent<MeshFilter>();
        }

        public void Show(StudySave save, Building candidate, InnLandscape landscape, bool valid, BridgeSurfacePlan surfacePlan = null)
        {
            // Any missing input hides the ghost instead of throwing.
            if (candidate == null || save == null || landscape == null) { Hide(); return; }
            if (surfacePlan == null) surfacePlan = landscape.SurfacePlan;
            // Initialize runs lazily here if it has not run yet.
            if (surface == null) Initialize(game);
            this.candidate = Clone(candidate); Valid = valid;
            // Centre of the footprint in world space: with x=5 and W=3 it is cell 6, and with W=2
            // it falls halfway between x and x+1.
            var center = StudyWorld.Position(candidate.x + (candidate.W - 1) * 0.5f, candidate.z + (candidate.H - 1) * 0.5f);
            // Street, motor road and path are never rotated; other kinds turn by QuarterTurns
            // times 90 degrees.
            var rotation = Quaternion.Euler(0f,
                candidate.kind == BuildingKind.Street || candidate.kind == BuildingKind.MotorRoad || candidate.kind == BuildingKind.Path
                    ? 0f : candidate.QuarterTurns * 90f, 0f);
            // Default entrance offset in unrotated local space: half the footprint depth in world
            // units behind the centre, less 0.09.
            var entry = Vector3.back * (StudyRules.Def(candidate.kind).h * StudyRules.CellSize * 0.5f - 0.09f);
            if (EntrancePlacement.HasEntrance(candidate.kind))
            {
                var resolved = EntrancePlacement.Resolve(save, candidate);
                // Turns the resolved world entrance into an unrotated offset from the centre at
                // floor height. It is rounded to millimetres and y is dropped, so tiny float noise
                // cannot change the GeometryKey.
                entry = Quaternion.Inverse(rotation) *
                    (resolved.position - center - Vector3.up * (candidate.floor * StudyRules.FloorHeight));
                entry.x = Mathf.Round(entry.x * 1000f) * 0.001f; entry.y = 0f;
                entry.z = Mathf.Round(entry.z * 1000f) * 0.001f;
            }
            // Bridges are always elevated, and streets or motor roads are elevated when their cell
            // spans water.
            bool elevated = candidate.kind == BuildingKind.Bridge ||
                            ((candidate.kind == BuildingKind.Street || candidate.kind == BuildingKind.MotorRoad) &&
                             RoadSurface.WaterSpan(save, candidate.x, candidate.z));
            int road = RoadKey(save, candidate, elevated);
            var nextKey = new GeometryKey(candidate, entry, road);
            // The anchor starts at floor height. Ground-floor natural-ground kinds sit 0.13 above
            // the terrain. Ground-floor elevated pieces sit 0.0975 below the deck, taken from the
            // plan or from the required deck when the plan gives none.
            Anchor = center + Vector3.up * (candidate.floor * StudyRules.FloorHeight);
            if (candidate.floor == 0 && TownAmenities.NaturalGround(candidate.kind))
                Anchor = new Vector3(center.x, landscape.Height(center.x, center.z) + 0.13f, center.z);
            if (candidate.floor == 0 && elevated)
                Anchor = new Vector3(center.x,
                    (surfacePlan?.DeckAt(center.x, center.z)
                     ?? BridgeSurfacePlan.RequiredDeck(landscape, center.x, center.z)) - 0.0975f, center.z);
            transform.SetPositionAndRotation(Anchor, rotation);
            // Rebuilding happens only when the shape-defining data changes. Clearing
            // fittedLandscape makes sure the new mesh is fitted at least once.
            if (!hasKey || !key.Equals(nextKey))
            {
                Build(save, candidate, entry, elevated);
                key = nextKey; hasKey = true; fittedLandscape = null;
            }
            // Refits when any of the recorded fit inputs differs, including a different surface
            // plan instance.
            if (terrainFit && (fittedLandscape != landscape || !ReferenceEquals(fittedPlan, surfacePlan) ||
                               fittedAnchor != Anchor || fittedRotation != rotation)) FitTerrain(landscape, surfacePlan);
            // Both passes get the same overlay flag. The tint is teal for a valid placement and
            // red for an invalid one.
            depth.SetFloat("_Overlay", valid ? 0f : 1f);
            surface.SetFloat("_Overlay", valid ? 0f : 1f);
            surface.SetColor("_BaseColor", valid
                ? new Color(0.1f, 0.95f, 0.8f, 0.36f) : new Color(1f, 0.19f, 0.13f, 0.4f));
            // Stays inactive if no mesh has been built yet.
            gameObject.SetActive(mesh != null);
        }

        /// <summary>
        /// Packs the neighbour-dependent road shape into an int for the GeometryKey. Kinds that are
        /// not roads or bridges get 0, so their key depends only on its other fields.
        /// </summary>
        static int RoadKey(StudySave save, Building b, bool bridge)
        {
            if (b.kind == BuildingKind.MotorRoad)
            {
                // Motor roads hash their position and, for each direction, the neighbour kind (-1
                // for none), the reservation flag and the opening count of a motor road imagined
                // there. Each step multiplies by 31.
                int k = 17 + b.x * 397 + b.z;
                foreach (var d in StudyRules.Directions)
                {
                    var n = StudyRules.At(save, b.x + d.x, b.z + d.y, 0);
                    k = k * 31 + (int)(n == null ? (BuildingKind)(-1) : n.kind);
                    k = k * 31 + (TownAccess.Reserved(save, b.x + d.x, b.z + d.y) ? 1 : 0);
                    var edge = new Building { kind = BuildingKind.MotorRoad, x = b.x + d.x, z = b.z + d.y };
                    k = k * 31 + MotorRoadArt.Openings(save, edge, TownAccess.Reserved(save, edge.x, edge.z)).Count;
                }
                return k;
            }
            // Bridge continuations set one bit per direction, starting at bit 6, and only when the
            // piece is elevated.
            int cues = 0, bit = 1 << 6;
            foreach (var d in StudyRules.Directions)
            {
                if (bridge && RoadSurface.BridgeContinuations(save, b, false).Contains(d)) cues |= bit;
                bit <<= 1;
            }
            if (b.kind == BuildingKind.Bridge) return cues;
            if (b.kind != BuildingKind.Street) return 0;
            // Street layout: bit 5 marks a bridge, and openings set one bit per direction from bit
            // 0. For a bridge street with openings in the first and third directions, the value is
            // 32|1|4 = 37 plus any continuation bits.
            int result = (bridge ? 1 << 5 : 0) | cues;
            int open = 1;
            var bridgeEdges = bridge ? RoadSurface.Openings(save, b.x, b.z) : null;
            foreach (var d in StudyRules.Directions)
            {
                if (bridge ? bridgeEdges.Contains(d) : StreetConnects(save, b, d)) result |= open;
                open <<= 1;
            }
            // On the ground, every cell where x+z is a multiple of 4 and that has no connection
            // downward gets bit 4, so the key follows that street variant.
            if (!bridge && (b.x + b.z) % 4 == 0 && !StreetConnects(save, b, Vector2Int.down))
                result |= 1 << 4;
            return result;
        }

        /// <summary>
        /// The street connects toward d if the neighbour is reserved for access, or if this cell is
        /// the first access cell and the neighbour lies outside the grid. It also connects if any
        /// other ground-floor building covers the neighbour.
        /// </summary>
        static bool StreetConnects(StudySave save, Building b, Vector2Int d)
        {
            if (TownAccess.Reserved(save, b.x + d.x, b.z + d.y) ||
                save.access?.cells?.Count > 0 && save.access.cells[0] == new Vector2Int(b.x, b.z) &&
                !StudyRules.Inside(b.x + d.x, b.z + d.y)) return true;
            foreach (var n in save.buildings)
                if (!ReferenceEquals(n, b) && n.floor == 0 && n.Contains(b.x + d.x, b.z + d.y)) return true;
            return false;
        }

        /// <summary>
        /// Copies only the listed fields into a new Building.
        /// </summary>
        static Building Clone(Building b)
        {
            return new Building { id = b.id, x = b.x, z = b.z, floor = b.floor, kind = b.kind,
                rotated = b.rotated, reversed = b.reversed, investment = b.investment };
        }

        /// <summary>
        /// Builds the combined preview mesh. The temporary model is always destroyed, and the old
        /// mesh is replaced only after the new one is complete.
        /// </summary>
        void Build(StudySave save, Building b, Vector3 entry, bool bridge)
        {
            GameObject model = null; Mesh next = null;
            try
            {
                if (b.kind == BuildingKind.MotorRoad)
                {
                    model = MotorRoadArt.Create(save, b, false);
                    RoadSurface.MotorNames(model);
                }
                else if (bridge) model = TownArt.Bridge(0f, b.kind == BuildingKind.Street
                    ? RoadSurface.Openings(save, b.x, b.z) : null, RoadSurface.BridgeContinuations(save, b, true));
                else if (b.kind == BuildingKind.Street) model = TownArt.Street(save, b);
                else if (b.kind == BuildingKind.Path)
                {
                    model = new GameObject("通路の建設見本");
                    MountainInn.InnArt.Box(model.transform, "木の通路", Vector3.zero, new Vector3(2.28f, 0.16f, 2.28f), "RyokanDeck",
                        new Color(0.58f, 0.4f, 0.24f));
                    for (var i = -3; i <= 3; i++) MountainInn.InnArt.Box(model.transform, "通路の板目", new Vector3(i * 0.29f, 0.085f, 0f),
                        new Vector3(0.015f, 0.012f, 2.25f), "RyokanJoint", new Color(0.3f, 0.33f, 0.29f));
                }
                else model = TownEconomy.IsTownFacility(b.kind)
                    ? TownArt.Create(b, entry, game != null ? game.Font : null) : InnArchitecture.Create(
                        b, entry, true, b.floor);
                // Deactivating the root does not drop any parts: Include stops before the root,
                // and GetComponentsInChildren(true) also returns inactive children.
                model.SetActive(false);
                // Per-build state is reset before Describe reads curbs and adds to parts.
                parts.Clear();
                curbs.Clear();
                terrainFit = false;
                if (b.kind == BuildingKind.Street || b.kind == BuildingKind.MotorRoad)
                {
                    // Only ground-level streets and motor roads get rebuilt curbs and the
                    // deformable foundation; bridge roads keep their modelled shape.
                    if (!bridge) PrepareStreet(model);
                }
                var vertices = new List<Vector3>();
                var normals = new List<Vector3>();
                var triangles = new List<int>();
                foreach (var filter in model.GetComponentsInChildren<MeshFilter>(true))
                {
                    var view = filter.GetComponent<MeshRenderer>();
                    var source = filter.sharedMesh;
                    if (source == null || view == null || !view.enabled || !Include(filter.transform, model.transform)) continue;
                    var sourceVertices = source.vertices;
                    var sourceNormals = source.normals;
                    // Maps each filter into the model root's space, which becomes the ghost's
                    // local space because the layer children sit at local identity.
                    var localToWorld = model.transform.worldToLocalMatrix * filter.transform.localToWorldMatrix;
                    // The inverse transpose keeps normals perpendicular to surfaces when the scale
                    // is not uniform.
                    var normalToWorld = localToWorld.inverse.transpose;
                    // Offset that moves this filter's triangle indices to its slice of the
                    // combined vertex list.
                    int first = vertices.Count;
                    for (int i = 0; i < sourceVertices.Length; i++)
                    {
                        vertices.Add(localToWorld.MultiplyPoint3x4(sourceVertices[i]));
                        // If a source mesh has no normal per vertex, up is used instead.
                        normals.Add(sourceNormals.Length == sourceVertices.Length
                            ? normalToWorld.MultiplyVector(sourceNormals[i]).normalized : Vector3.up);
                    }
                    // All submeshes are merged into submesh 0, since both layers draw with a
                    // single material.
                    for (int submesh = 0; submesh < source.subMeshCount; submesh++)
                        foreach (int local in source.GetTriangles(submesh))
                            triangles.Add(first + local);
                    var description = Describe(filter, model.transform, b, bridge);
                    description.start = first; description.count = sourceVertices.Length;
                    // source keeps the filter's own mesh-space vertices; FitTerrain reads their y
                    // values and the curb matrix applies to them directly.
                    description.source = sourceVertices;
                    // Parts with Fit.None are left out; their vertices stay as built.
                    if (description.fit != Fit.None)
                    {
                        parts.Add(description);
                        terrainFit = true;
                    }
                }
                // 32-bit indices let the merged mesh go beyond 65535 vertices.
                next = new Mesh {
                    name = "現在の施設だけの建設外観", hideFlags = HideFlags.DontSave,
                    indexFormat = UnityEngine.Rendering.IndexFormat.UInt32
                };
                next.SetVertices(vertices);
                next.SetNormals(normals);
                next.SetTriangles(triangles, 0);
                next.RecalculateBounds();
                if (terrainFit) next.MarkDynamic();
                if (mesh != null) Destroy(mesh);
                mesh = next;
                // Clearing next keeps the finally block from destroying the mesh that is now in
                // use.
                next = null;
                original = vertices.ToArray();
                this.vertices = new Vector3[original.Length];
                colorFilter.sharedMesh = mesh;
                depthFilter.sharedMesh = mesh;
                BuildCount++;
            }
            finally
            {
                // Curb keys point at transforms of the model that is about to be destroyed, so
                // they are dropped even when an exception occurs.
                curbs.Clear();
                if (next != null) Destroy(next);
                if (model != null) { model.SetActive(false); Destroy(model); }
            }
        }

        /// <summary>
        /// Walks from the item up to, but not including, the root. A node is excluded if it or any
        /// ancestor below the root is inactive, holds text, holds a particle system, or has one of
        /// the three listed names.
        /// </summary>
        static bool Include(Transform item, Transform root)
        {
            for (var node = item; node != root && node != null; node = node.parent)
            {
                if (!node.gameObject.activeSelf || node.GetComponent<TMPro.TMP_Text>() != null ||
                    node.GetComponent<ParticleSystem>() != null) return false;
                if (node.name is "温泉の湯けむり" or "湯けむり" or "噴水の水滴") return false;
            }
            return true;
        }

        /// <summary>
        /// Chooses how one merged filter follows the ground, using the building kind and node
        /// names. Anything not matched keeps Fit.None.
        /// </summary>
        Part Describe(MeshFilter filter, Transform root, Building b, bool bridge)
        {
            var part = new Part();
            var node = filter.transform;
            // The motor road surface and its lines are pressed onto the surface; the line is
            // lifted 0.008 through center.y.
            if (b.kind == BuildingKind.MotorRoad && (node.name == "車道のアスファルト" || node.name == "車道の白線") && !bridge)
            { part.fit = Fit.MotorSurface; part.center = Vector3.up * (node.name == "車道の白線" ? 0.008f : 0f); return part; }
            if (bridge && node.name == "水中の橋脚") { part.fit = Fit.BridgePier; part.center = node.localPosition; return part; }
            // On a ground-level street or motor road, any other piece is fitted as the foundation,
            // a curb section, a lamp (by its top-level ancestor's name) or a paving stone.
            if ((b.kind == BuildingKind.Street || b.kind == BuildingKind.MotorRoad) && !bridge)
            {
                if (node.name == "連続した道路の基礎")
                {
                    part.fit = Fit.RoadBase;
                    return part;
                }
                if (curbs.TryGetValue(node, out var section))
                {
                    part.fit = Fit.RoadCurb; part.a = section.Item1; part.b = section.Item2;
                }
                else
                {
                    var piece = node;
                    while (piece.parent != root) piece = piece.parent;
                    if (piece.name == "通りの行灯")
                    {
                        part.fit = Fit.RoadLamp; part.center = piece.localPosition;
                    }
                    else
                    {
                        // A stone uses its local x and z scale as its footprint when FitTerrain
                        // fits a plane under it.
                        part.fit = Fit.RoadStone;
                        part.center = node.localPosition;
                        part.width = node.localScale.x;
                        part.depth = node.localScale.z;
                    }
                }
            }
            else if (GardenTreeArt.IsTree(b.kind)) part.fit = Fit.Tree;
            else if (b.kind == BuildingKind.BambooFence || b.kind == BuildingKind.StoneWall || b.kind == BuildingKind.RiversideRail)
                part.fit = Fit.Ground;
            return part;
        }

        /// <summary>
        /// Replaces the street's ground slab and curb with pieces that FitTerrain can deform.
        /// Children are snapshotted first, because new children are added while iterating.
        /// </summary>
        void PrepareStreet(GameObject model)
        {
            var old = new List<Transform>();
            foreach (Transform child in model.transform) old.Add(child);
            foreach (var child in old)
            {
                if (child.name == "敷石の地盤")
                    child.gameObject.SetActive(false);
                else if (child.name == "通りの縁石")
                {
                    child.gameObject.SetActive(false);
                    // Each curb section becomes its own copy that shares the curb mesh, keyed to
                    // its two endpoints so it can be stretched between surface points later.
                    var sections = RoadJunctionArt.CurbSections(child, model.transform);
                    foreach (var section in sections)
                    {
                        var copy = new GameObject("形を保った縁石", typeof(MeshFilter), typeof(MeshRenderer));
                        copy.transform.SetParent(model.transform, false);
                        copy.GetComponent<MeshFilter>().sharedMesh = child.GetComponent<MeshFilter>().sharedMesh;
                        curbs.Add(copy.transform, section);
                    }
                }
            }
            // Two 9 by 9 vertex grids across one cell: level 0 (indices 0 to 80) and level 1 (81
            // to 161). FitTerrain later drops level 0 onto the road top and level 1 onto the
            // ground.
            var v = new List<Vector3>();
            var triangles = new List<int>();
            for (int level = 0; level < 2; level++)
                for (int y = 0; y <= 8; y++)
                    for (int x = 0; x <= 8; x++) v.Add(new Vector3((x/8f-0.5f)*StudyRules.CellSize,level,(y/8f-0.5f)*StudyRules.CellSize));
            // The top face only uses level 0: for cell x=0, y=0, i=0 gives triangles 0,9,1 and
            // 1,9,10.
            for (int y = 0; y < 8; y++) for (int x = 0; x < 8; x++)
            {
                int i=y*9+x;
                triangles.AddRange(new[]{i,i+9,i+1,i+1,i+9,i+10});
            }
            const int offset=81;
            // Side joins border vertices a and b to their level-1 partners 81 higher, forming a
            // skirt along all four edges.
            void Side(int a,int b)=>triangles.AddRange(new[]{a,b+offset,b,a,a+offset,b+offset});
            for (int y=0;y<8;y++){Side(y+1,y);Side(72+y,73+y);Side(y*9,(y+1)*9);Side((y+1)*9+8,y*9+8);}
            var foundation=new Mesh{name="建設見本の道路基礎"}; foundation.SetVertices(v); foundation.SetTriangles(triangles,0); foundation.RecalculateNormals();
            var node=new GameObject("連続した道路の基礎",typeof(MeshFilter),typeof(MeshRenderer),typeof(InnMeshOwner));
            node.transform.SetParent(model.transform,false); node.GetComponent<MeshFilter>().sharedMesh=foundation; node.GetComponent<InnMeshOwner>().mesh=foundation;
        }

        /// <summary>
        /// Starts from the unmodified vertices each time, then gives every described part a height
        /// rule based on terrain or surface samples.
        /// </summary>
        void FitTerrain(InnLandscape landscape, BridgeSurfacePlan surfacePlan)
        {
            Array.Copy(original, vertices, original.Length);
            // Terrain height under the anchor; Ground and Tree parts move by the difference from
            // this height.
            float centerHeight = landscape.Height(Anchor.x, Anchor.z);
            foreach (var part in parts)
            {
                float planeHeight = 0f, slopeX = 0f, slopeZ = 0f; Matrix4x4 matrix = Matrix4x4.identity;
                // Fits a plane through the surface heights at the stone's four corners, then lifts
                // it by the largest gap so no corner is left above it. With a=b=c=0, d=0.4 and
                // width=depth=1: plane 0.1, both slopes 0.2, largest gap 0.1, final height 0.2.
                if (part.fit == Fit.RoadStone)
                {
                    Vector3 global = transform.TransformPoint(part.center); float wide = part.width, deep = part.depth;
                    float a = Top(global.x - wide*.5f, global.z - deep*.5f, landscape, surfacePlan);
                    float b = Top(global.x + wide*.5f, global.z - deep*.5f, landscape, surfacePlan);
                    float c = Top(global.x - wide*.5f, global.z + deep*.5f, landscape, surfacePlan);
                    float d = Top(global.x + wide*.5f, global.z + deep*.5f, landscape, surfacePlan);
                    planeHeight = (a+b+c+d)*.25f; slopeX = (b+d-a-c)/(2f*wide); slopeZ = (c+d-a-b)/(2f*deep);
                    planeHeight += Mathf.Max(0f,a-planeHeight+slopeX*wide*.5f+slopeZ*deep*.5f,b-planeHeight-slopeX*wide*.5f+slopeZ*deep*.5f,
                        c-planeHeight+slopeX*wide*.5f-slopeZ*deep*.5f,d-planeHeight-slopeX*wide*.5f-slopeZ*deep*.5f);
                }
                else if (part.fit == Fit.RoadCurb)
                {
                    // The curb endpoints drop onto the surface plus 0.0535. The matrix places the
                    // unit curb between them, 0.12 wide and 0.16 tall, 0.006 longer than the gap,
                    // and expressed in local space.
                    Vector3 a = transform.TransformPoint(part.a), b = transform.TransformPoint(part.b);
                    a.y = Top(a.x,a.z,landscape,surfacePlan) + .0535f;
                    b.y = Top(b.x,b.z,landscape,surfacePlan) + .0535f;
                    Vector3 center = (a+b)*.5f; Vector3 ahead = (b-a).normalized;
                    matrix = transform.worldToLocalMatrix * Matrix4x4.TRS(center,Quaternion.LookRotation(ahead,Vector3.up),
                        new Vector3(.12f,.16f,Vector3.Distance(a,b)+.006f));
                }
                else if (part.fit == Fit.RoadLamp)
                {
                    // The lamp's offset is the surface height there plus FootClearance minus 0.22;
                    // it is added to each lamp vertex's height.
                    Vector3 center = transform.TransformPoint(part.center);
                    planeHeight = Top(center.x, center.z, landscape, surfacePlan)
                                  + RoadSurface.FootClearance - .22f;
                }
                for (int i = 0; i < part.count; i++)
                {
                    int index = part.start + i;
                    Vector3 world = transform.TransformPoint(original[index]);
                    if (part.fit == Fit.Ground) world.y += landscape.Height(world.x, world.z) - centerHeight;
                    else if (part.fit == Fit.Tree)
                    {
                        var ground = landscape.Height(world.x, world.z) - centerHeight;
                        // Tree vertices take the full ground offset at or below source height
                        // 0.05, fading to none at 0.65. At 0.35 the fade factor is 0.5, so they
                        // take half the offset.
                        world.y += ground * (1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(.05f, .65f, part.source[i].y)));
                    }
                    else if (part.fit == Fit.RoadStone)
                    {
                        Vector3 center = transform.TransformPoint(part.center);
                        // Stone vertices lie on the fitted plane; vertices below the stone's own
                        // origin are pushed a further 0.1 down.
                        world.y = planeHeight + slopeX * (world.x - center.x) + slopeZ * (world.z - center.z)
                                  - (part.source[i].y < 0f ? .1f : 0f);
                    }
                    else if (part.fit == Fit.RoadCurb) { vertices[index] = matrix.MultiplyPoint3x4(part.source[i]); continue; }
                    else if (part.fit == Fit.RoadLamp) { world.y += planeHeight; }
                    else if (part.fit == Fit.MotorSurface) world.y = Top(world.x, world.z, landscape, surfacePlan) + part.center.y;
                    else if (part.fit == Fit.RoadBase)
                        world.y = part.source[i].y < .5f
                            ? Top(world.x, world.z, landscape, surfacePlan) - .045f
                            : RoadSurface.Ground(landscape, world.x, world.z) - .04f;
                    else if (part.fit == Fit.BridgePier)
                    {
                        Vector3 center = transform.TransformPoint(part.center);
                        // The pier is centred between the ground under it and the deck, both
                        // lowered by 0.13, and scaled by source y times the span (at least 0.04).
                        // With support 1 and deck 3, source y 0.5 gives 3.
                        float support = RoadSurface.Ground(landscape, center.x, center.z) - .13f;
                        float deck = Anchor.y - .13f;
                        world.y = (support + deck) * .5f
                            + part.source[i].y * Mathf.Max(.04f, deck - support);
                    }
                    vertices[index] = transform.InverseTransformPoint(world);
                }
            }
            // Normals and bounds are recomputed after the move, and the inputs are recorded so
            // Show can skip identical refits.
            mesh.vertices = vertices; mesh.RecalculateNormals(); mesh.RecalculateBounds();
            fittedLandscape = landscape;
            fittedPlan = surfacePlan; fittedAnchor = Anchor; fittedRotation = transform.rotation;
        }

        /// <summary>
        /// Uses the plan's surface when a plan is given and returns a value; otherwise it uses the
        /// walk height less the foot clearance.
        /// </summary>
        static float Top(float x, float z, InnLandscape landscape, BridgeSurfacePlan plan) =>
            plan?.Top(x, z) ?? RoadSurface.WalkHeight(landscape, x, z, false) - RoadSurface.FootClearance;

        enum Fit { None, Ground, Tree, RoadStone, RoadCurb, RoadLamp, RoadBase, BridgePier, MotorSurface }
        /// <summary>
        /// start and count mark the part's slice of the merged vertex arrays. center, a, b, width
        /// and depth hold the values that Describe set for the part's Fit.
        /// </summary>
        sealed class Part { public int start,count; public Fit fit; public Vector3 center,a,b; public float width,depth; public Vector3[] source; }
        readonly List<Part> parts=new List<Part>();
        /// <summary>
        /// Maps each curb copy to its section endpoints in model space; it is only filled between
        /// PrepareStreet and Describe within one Build.
        /// </summary>
        readonly Dictionary<Transform, (Vector3,Vector3)> curbs=new Dictionary<Transform, (Vector3,Vector3)>();

        public void Hide() => gameObject.SetActive(false);

        /// <summary>
        /// Forces a refit on the next Show after the ghost is reactivated.
        /// </summary>
        void OnDisable() { fittedLandscape = null; }

        void OnDestroy()
        {
            if (mesh != null) Destroy(mesh);
            if (surface != null) Destroy(surface);
            if (depth != null) Destroy(depth);
            mesh = null;
            surface = null;
            depth = null;
            parts.Clear();
            curbs.Clear();
            original = null;
            vertices = null;
        }

        /// <summary>
        /// Captures everything that decides the preview's shape. The position only matters through
        /// the road hash, so moving a building across flat ground reuses the mesh and only moves
        /// the transform.
        /// </summary>
        readonly struct GeometryKey : IEquatable<GeometryKey>
        {
            readonly BuildingKind kind;
            readonly int rotation, floor, variant, road;
            readonly Vector2Int entrance;
            public GeometryKey(Building b, Vector3 entry, int road)
            {
                kind = b.kind; rotation = b.QuarterTurns; floor = b.floor;
                // Only trees have a variant; every other kind compares as 0.
                variant = GardenTreeArt.IsTree(b.kind) ? GardenTreeArt.Variant(b) : 0;
                this.road = road;
                // Entrance offset in whole millimetres, matching the rounding in Show.
                entrance = new Vector2Int(
                    Mathf.RoundToInt(entry.x * 1000f), Mathf.RoundToInt(entry.z * 1000f));
            }
            public bool Equals(GeometryKey other) => kind == other.kind &&
                rotation == other.rotation && floor == other.floor && variant == other.variant &&
                road == other.road && entrance == other.entrance;
        }
    }
}
