/*
 * Shows fire damage on one building. It scans the building's meshes once, then darkens them,
 * overlays scorch patches and a label, and plays a short flame burst. Initialize must run first.
 * It records each eligible renderer with its original property blocks and base colors, collects
 * upward-facing triangles in root-local space, and picks an anchor point on that surface.
 * SetDamage then builds the effect objects on first use and either tints and hides decor and the
 * race scene or restores all of them. Update animates smoke and flames in unscaled time while
 * damaged and ends the burst after FlameDuration seconds.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace DralaRo
{
    public sealed class InnBuildingFirePresentation : MonoBehaviour
    {
        /// <summary>
        /// Seconds the flame burst lasts. Update clamps elapsed to this value and spends the last
        /// 1.15 s of it fading out.
        /// </summary>
        public const float FlameDuration = 4f;

        /// <summary>
        /// Cached shader property id, used both to read each material's base color and to write the
        /// tint.
        /// </summary>
        private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");

        private StudyWorld world;
        private StudyGame game;
        private InnRacecourseScene race;
        /// <summary>
        /// One entry per tinted renderer, holding what SetDamage needs to undo the tint.
        /// </summary>
        private readonly List<Surface> surfaces = new List<Surface>();
        /// <summary>
        /// Upward-facing triangles of the chosen roof surface in this object's local space. RoofY,
        /// ScorchMesh and the anchor all depend on it, and it may stay empty.
        /// </summary>
        private readonly List<Triangle> roof = new List<Triangle>();
        /// <summary>
        /// Objects hidden while damaged, mapped to their activeSelf when first recorded, so
        /// clearing damage restores that state.
        /// </summary>
        private readonly Dictionary<GameObject, bool> closedDecor = new Dictionary<GameObject, bool>();
        /// <summary>
        /// CreateDamageVisuals fills flames, burstSmoke and flameBases together with six entries
        /// each, and Update indexes them in parallel.
        /// </summary>
        private readonly List<Transform> flames = new List<Transform>();
        private readonly List<Transform> burstSmoke = new List<Transform>();
        private readonly List<Transform> wisps = new List<Transform>();
        private readonly List<Vector3> flameBases = new List<Vector3>();
        private bool raceWasEnabled;
        private Transform smokeRoot;
        private Transform roofScorch;
        private TextMeshPro label;
        private Bounds roofBounds;
        private Vector3 anchor;
        private float elapsed;
        private bool pulse;
        /// <summary>
        /// Fire month of the damage currently shown, or -1 when undamaged. A different month counts
        /// as a fresh fire.
        /// </summary>
        private int damageMonth = -1;

        public int BuildingId { get; private set; }
        public bool Damaged { get; private set; }
        /// <summary>
        /// True from a triggered burst until elapsed reaches FlameDuration. Elapsed only advances
        /// while the flame root is active.
        /// </summary>
        public bool FlamePending => pulse && elapsed < FlameDuration;
        public bool FlameActive => FlameRoot && FlameRoot.gameObject.activeInHierarchy;
        public float FlameElapsed => elapsed;
        public Transform ScorchRoot { get; private set; }
        public Transform FlameRoot { get; private set; }
        public int TintRendererCount => surfaces.Count;
        /// <summary>
        /// Renderers skipped in Initialize because they belong to guests or race animation. They
        /// are never tinted.
        /// </summary>
        public int ProtectedRendererCount { get; private set; }

        private struct Triangle
        {
            public Vector3 a;
            public Vector3 b;
            public Vector3 c;

            public Triangle(Vector3 a, Vector3 b, Vector3 c)
            {
                this.a = a;
                this.b = b;
                this.c = c;
            }
        }

        /// <summary>
        /// Per-renderer record, with colors and original indexed by material slot.
        /// </summary>
        private struct Surface
        {
            public Renderer renderer;
            public Color[] colors;
            public MaterialPropertyBlock[] original;
        }

        internal void Initialize(StudyWorld world, StudyGame game, Building b)
        {
            this.world = world;
            this.game = game;
            BuildingId = b.id;
            race = GetComponent<InnRacecourseScene>();
            // The race scene's enabled state is saved so SetDamage can restore it after disabling
            // the scene.
            raceWasEnabled = race && race.enabled;
            Bounds localBounds = new Bounds(Vector3.zero, Vector3.one);
            bool any = false;
            float bestRoof = 0f, bestBody = 0f;
            List<Triangle> bodyTriangles = new List<Triangle>();
            // Filters run in order: protected parts are counted, text is skipped, steam and spray
            // puffs are only recorded for hiding, and non-architecture names are dropped.
            // Everything left is tinted.
            foreach (MeshRenderer part in GetComponentsInChildren<MeshRenderer>(true))
            {
                if (Protected(part.transform)) { ProtectedRendererCount++; continue; }
                if (part.GetComponentInParent<TMP_Text>()) continue;
                if (IsAmbientPuff(part.transform)) { RememberClosed(part.gameObject); continue; }
                if (!Architecture(part.transform, b.kind)) continue;
                Material[] materials = part.sharedMaterials;
                MaterialPropertyBlock[] originals = new MaterialPropertyBlock[materials.Length];
                Color[] colors = new Color[materials.Length];
                for (int i = 0; i < materials.Length; i++)
                {
                    originals[i] = new MaterialPropertyBlock();
                    // Each slot's current block is copied so restoring can reapply it exactly.
                    // Materials without the base color property fall back to white.
                    part.GetPropertyBlock(originals[i], i);
                    colors[i] = materials[i] != null && materials[i].HasProperty(BaseColor)
                        ? materials[i].GetColor(BaseColor) : Color.white;
                }
                surfaces.Add(new Surface { renderer = part, colors = colors, original = originals });
                Bounds local = LocalBounds(part.bounds);
                // The first part replaces the placeholder unit box instead of being merged into
                // it.
                if (!any) { localBounds = local; any = true; }
                else localBounds.Encapsulate(local);
                bool roofPart = RoofPart(part.transform);
                MeshFilter filter = part.GetComponent<MeshFilter>();
                // Parts without a mesh are still tinted and counted in the bounds but contribute
                // no triangles.
                if (!filter || filter.sharedMesh == null) continue;
                // The combined matrix maps mesh vertices into this object's local space, so stored
                // triangles stay valid if the building is moved.
                Matrix4x4 toRoot = transform.worldToLocalMatrix * filter.transform.localToWorldMatrix;
                Vector3[] vertices = filter.sharedMesh.vertices;
                int[] triangles = filter.sharedMesh.triangles;
                List<Triangle> partTriangles = new List<Triangle>();
                float partArea = 0f;
                for (int i = 0; i + 2 < triangles.Length; i += 3)
                {
                    Vector3 a = toRoot.MultiplyPoint3x4(vertices[triangles[i]]);
                    Vector3 c = toRoot.MultiplyPoint3x4(vertices[triangles[i + 2]]);
                    Vector3 second = toRoot.MultiplyPoint3x4(vertices[triangles[i + 1]]);
                    Vector3 normal = Vector3.Cross(second - a, c - a);
                    // Skips degenerate triangles and keeps those whose cross-product normal, with
                    // this vertex order, is within about 66 degrees of straight up (normalized y
                    // at least 0.4).
                    if (normal.sqrMagnitude < 0.00001f || normal.normalized.y < 0.4f) continue;
                    partTriangles.Add(new Triangle(a, second, c));
                    // Half the normal's y is the triangle's area projected onto the horizontal
                    // plane. For example, a flat right triangle with unit legs adds 0.5.
                    partArea += Mathf.Abs(normal.y) * 0.5f;
                }
                if (roofPart)
                {
                    // Only the single roof part with the largest horizontal area supplies
                    // triangles; the others are discarded.
                    if (partArea > bestRoof)
                    {
                        bestRoof = partArea;
                        roof.Clear();
                        roof.AddRange(partTriangles);
                    }
                }
                else
                {
                    string name = part.name;
                    // Parts recognized as wooden by part name or material name get a 100x weight.
                    // A timber deck of area 0.5 (weighted 50) therefore beats a non-wooden floor
                    // of area 10.
                    bool wooden = name.Contains("木") || name.Contains("デッキ") || name.Contains("桟橋") || name.Contains("柵") ||
                        materials.Any(m => m && (m.name.Contains("Timber") || m.name.Contains("Siding") || m.name.Contains("Wood")));
                    float weighted = partArea * (wooden ? 100f : 1f);
                    if (weighted > bestBody)
                    {
                        bestBody = weighted;
                        bodyTriangles.Clear();
                        bodyTriangles.AddRange(partTriangles);
                    }
                }
            }
            // When no roof part was found, the winning body surface stands in as the roof.
            if (roof.Count == 0) roof.AddRange(bodyTriangles);
            if (roof.Count > 0)
            {
                roofBounds = new Bounds(roof[0].a, Vector3.zero);
                foreach (Triangle t in roof) { roofBounds.Encapsulate(t.a); roofBounds.Encapsulate(t.b); roofBounds.Encapsulate(t.c); }
                anchor = roofBounds.center;
                // The anchor sits at the centre of the roof bounds, lifted to the roof surface
                // there plus 0.025 so effects rest just above it.
                anchor.y = RoofY(anchor.x, anchor.z) + 0.025f;
            }
            else
            {
                // With no usable triangles, the anchor comes from the building definition's
                // footprint and the rendered height, and a small flat box stands in for the roof
                // bounds.
                BuildingDef d = StudyRules.Def(b.kind);
                anchor = new Vector3(-d.w * StudyRules.CellSize * 0.32f, Mathf.Max(0.3f, localBounds.max.y * 0.55f), d.h * StudyRules.CellSize * 0.3f);
                roofBounds = new Bounds(anchor, new Vector3(0.95f, 0.02f, 0.72f));
            }
            if (race)
            {
                // For the race scene, its dynamic root and the named spectator nodes are added to
                // the hide list.
                if (race.DynamicRoot) RememberClosed(race.DynamicRoot.gameObject);
                foreach (Transform child in GetComponentsInChildren<Transform>(true))
                    if (child.name == "座ってレースを眺める観客") RememberClosed(child.gameObject);
            }
        }

        /// <summary>
        /// Converts a world AABB into a local AABB by transforming all eight corners. For a rotated
        /// building, the result grows to contain the rotated box.
        /// </summary>
        private Bounds LocalBounds(Bounds worldBounds)
        {
            Bounds result = new Bounds(transform.InverseTransformPoint(worldBounds.center), Vector3.zero);
            // Bits 0, 1 and 2 of i pick the sign on x, y and z; for example, i = 5 gives (+, -,
            // +).
            for (int i = 0; i < 8; i++)
                result.Encapsulate(transform.InverseTransformPoint(worldBounds.center +
                    Vector3.Scale(worldBounds.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return result;
        }

        /// <summary>
        /// A part is protected if the race scene animates it, or if it or any ancestor below this
        /// root carries a guest component or the spectator name.
        /// </summary>
        private bool Protected(Transform part)
        {
            if (race && race.Animated(part)) return true;
            for (Transform t = part; t != null && t != transform; t = t.parent)
                if (t.name == "座ってレースを眺める観客" || t.GetComponent<InnGuestMotion>() || t.GetComponent<GuestVisualStyle>()) return true;
            return false;
        }

        /// <summary>
        /// Racecourses tint only parts under the two named stand nodes. Other kinds tint every part
        /// whose own name contains none of the listed substrings.
        /// </summary>
        private bool Architecture(Transform part, BuildingKind kind)
        {
            if (kind == BuildingKind.Racecourse)
            {
                for (Transform t = part; t != null && t != transform; t = t.parent)
                    if (t.name == "温泉街の木と漆喰の観客スタンド" || t.name == "観客スタンドの低い瓦屋根") return true;
                return false;
            }
            string n = part.name;
            return !n.Contains("水面") && !n.Contains("温泉") && !n.Contains("の湯") && !n.Contains("芝生") &&
                   !n.Contains("苔") && !n.Contains("地盤") && !n.Contains("舗装") && !n.Contains("池の水");
        }

        /// <summary>
        /// A part counts as roof if it or any ancestor below this root has either substring in its
        /// name.
        /// </summary>
        private bool RoofPart(Transform part)
        {
            for (Transform t = part; t != null && t != transform; t = t.parent)
                if (t.name.Contains("屋根") || t.name.Contains("ドーム")) return true;
            return false;
        }

        private static bool IsAmbientPuff(Transform part) =>
            part.name == "温泉の湯けむり" || part.name == "湯けむり" || part.name == "噴水の水滴";

        /// <summary>
        /// Keeps the first recorded activeSelf, so a later call cannot capture an already hidden
        /// state.
        /// </summary>
        private void RememberClosed(GameObject part)
        {
            if (!closedDecor.ContainsKey(part)) closedDecor.Add(part, part.activeSelf);
        }

        internal void SetDamage(Building b, bool playFlames)
        {
            // True on the transition into damage, or when the building burns again in a different
            // month. Only then may a flame burst restart.
            bool firstDamageThisMonth = b.fireDamaged && (!Damaged || damageMonth != b.fireMonth);
            if (b.fireDamaged)
            {
                // The tint is applied only on the transition from undamaged to damaged.
                if (!Damaged) ApplyTint();
                Damaged = true;
                damageMonth = b.fireMonth;
                // Effect objects are built once, on the first damage, and reused afterwards.
                if (!ScorchRoot) CreateDamageVisuals();
                foreach (var row in closedDecor) if (row.Key) row.Key.SetActive(false);
                if (race) race.enabled = false;
                // Restarts the burst from zero. Repeat calls within the same fire month leave a
                // running burst alone.
                if (firstDamageThisMonth && playFlames) { pulse = true; elapsed = 0f; }
                SetVisibility();
                return;
            }
            else if (Damaged)
            {
                // Reapplies each slot's recorded block. Empty blocks are passed as null, which
                // clears the slot's override.
                foreach (Surface s in surfaces)
                    if (s.renderer)
                        for (int i = 0; i < s.original.Length; i++)
                            s.renderer.SetPropertyBlock(s.original[i].isEmpty ? null : s.original[i], i);
            }
            {
                // This block runs on every undamaged call, even for a building that was never
                // damaged. Resetting damageMonth to -1 makes the next fire count as a first fire.
                Damaged = false; pulse = false; elapsed = 0f; damageMonth = -1;
                foreach (var row in closedDecor) if (row.Key) row.Key.SetActive(row.Value);
                if (race) race.enabled = raceWasEnabled;
                if (ScorchRoot) ScorchRoot.gameObject.SetActive(false);
                if (FlameRoot) FlameRoot.gameObject.SetActive(false);
                if (smokeRoot) smokeRoot.gameObject.SetActive(false);
            }
        }

        private void ApplyTint()
        {
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            foreach (Surface s in surfaces)
            {
                if (!s.renderer) continue;
                for (int i = 0; i < s.colors.Length; i++)
                {
                    // Worked value for white (grayscale 1): charred is about (0.364, 0.34, 0.31),
                    // and the 72% blend gives about (0.54, 0.52, 0.50), with alpha kept.
                    Color orig = s.colors[i];
                    float g = orig.grayscale;
                    Color charred = Color.Lerp(new Color(g * 0.48f, g * 0.46f, g * 0.43f, orig.a),
                        new Color(0.19f, 0.16f, 0.13f, orig.a), 0.40f);
                    block.Clear();
                    // The existing block is read first so other overrides in that slot survive;
                    // only the base color is replaced.
                    s.renderer.GetPropertyBlock(block, i);
                    block.SetColor(BaseColor, Color.Lerp(orig, charred, 0.72f));
                    s.renderer.SetPropertyBlock(block, i);
                }
            }
        }

        /// <summary>
        /// Finds the first roof triangle whose XZ projection contains (x, z) using barycentric
        /// weights, with a small tolerance at the edges. It interpolates that triangle's y, or
        /// falls back to the top of the roof bounds.
        /// </summary>
        private float RoofY(float x, float z)
        {
            foreach (Triangle t in roof)
            {
                float denominator = (t.b.z - t.c.z) * (t.a.x - t.c.x) + (t.c.x - t.b.x) * (t.a.z - t.c.z);
                // Triangles that are edge-on in the XZ plane are skipped to avoid dividing by a
                // near-zero value.
                if (Mathf.Abs(denominator) < 0.00001f) continue;
                // Example: a=(0,1,0), b=(2,1,0), c=(0,3,2) give a denominator of 4. At (0,1),
                // wa=0.5, wb=0 and wc=0.5, so y=2, the midpoint of a and c.
                float wa = ((t.b.z - t.c.z) * (x - t.c.x) + (t.c.x - t.b.x) * (z - t.c.z)) / denominator;
                float wb = ((t.c.z - t.a.z) * (x - t.c.x) + (t.a.x - t.c.x) * (z - t.c.z)) / denominator;
                float wc = 1f - wa - wb;
                if (wa >= -0.001f && wb >= -0.001f && wc >= -0.001f) return wa * t.a.y + wb * t.b.y + wc * t.c.y;
            }
            return roofBounds.max.y;
        }

        private void CreateDamageVisuals()
        {
            ScorchRoot = OnsenStyle.Group(transform, "焼損の焦げ跡", Vector3.zero);
            roofScorch = OnsenStyle.Group(ScorchRoot, "屋根表面に沿った焦げ跡", Vector3.zero);
            // Builds two scorch patches: a full-size brown one, and a black one at 64% size lifted
            // slightly higher so it draws over the first.
            foreach (float factor in new[] { 1f, 0.64f })
            {
                Mesh mesh = ScorchMesh(factor);
                GameObject patch = new GameObject("建物だけの焦げ跡",
                    typeof(MeshFilter), typeof(MeshRenderer), typeof(InnMeshOwner));
                patch.transform.SetParent(roofScorch, false);
                patch.GetComponent<MeshFilter>().sharedMesh = mesh;
                patch.GetComponent<InnMeshOwner>().mesh = mesh;
                patch.GetComponent<MeshRenderer>().sharedMaterial = MountainInn.InnArt.Mat(
                    factor > 0.8f ? "FireCharBrown" : "FireCharBlack",
                    factor > 0.8f ? new Color(0.24f, 0.18f, 0.12f) : new Color(0.105f, 0.085f, 0.065f));
            }
            // The label is created only when the game has a font. As a child of ScorchRoot, it
            // follows ScorchRoot's visibility rather than that of the roof patches.
            if (game.Font)
            {
                GameObject lg = new GameObject("焼損の建物表示");
                lg.transform.SetParent(ScorchRoot, false); lg.transform.localPosition = anchor + Vector3.up * 0.65f;
                label = lg.AddComponent<TextMeshPro>(); label.font = game.Font; label.text = "焼損";
                label.fontSize = 3f; label.enableAutoSizing = true; label.fontSizeMin = 1.4f; label.fontSizeMax = 3f;
                label.rectTransform.sizeDelta = new Vector2(1.8f, 0.44f); label.alignment = TextAlignmentOptions.Center;
                label.color = new Color(0.98f, 0.76f, 0.44f); label.GetComponent<Renderer>().sortingOrder = 3;
            }
            FlameRoot = OnsenStyle.Group(transform, "火災の短い炎と煙", Vector3.zero);
            FlameRoot.gameObject.SetActive(false);
            Mesh flameMesh = FlameMesh();
            FlameRoot.gameObject.AddComponent<InnMeshOwner>().mesh = flameMesh;
            // The flame spread is 22% and 20% of the roof size, clamped. A roof 2 units wide gives
            // ex 0.44, so the columns sit at anchor.x minus 0.30, plus 0 and plus 0.30.
            float ex = Mathf.Clamp(roofBounds.size.x * 0.22f, 0.025f, 1.12f), ez = Mathf.Clamp(roofBounds.size.z * 0.2f, 0.025f, 0.63f);
            for (int i = 0; i < 6; i++)
            {
                // Six flames in two rows of three: i%3 picks the column and i<3 picks the row at
                // -0.3 or +0.3 of ez. Each flame sits 0.032 above the roof surface.
                float x = anchor.x + ((i % 3) - 1) * ex * 0.68f, z = anchor.z + ((i < 3 ? -0.3f : 0.3f) * ez);
                Vector3 b = new Vector3(x, RoofY(x, z) + 0.032f, z); Transform flame = OnsenStyle.Group(FlameRoot, "建物の屋根に限った炎" + i, b);
                flameBases.Add(b); flames.Add(flame);
                FlamePart(flame, "小さな橙の炎", flameMesh, new Vector3(0.32f, 0.9f, 0.28f), "FireOrange", new Color(1f, 0.38f, 0.035f));
                FlamePart(flame, "炎の黄色い芯", flameMesh, new Vector3(0.19f, 0.59f, 0.17f), "FireYellow", new Color(1f, 0.8f, 0.2f));
                // One burst smoke puff per flame, created at the anchor. Update moves it relative
                // to the matching flameBases entry.
                GameObject s = MountainInn.InnArt.Part(FlameRoot, "短時間の火災煙" + i, PrimitiveType.Sphere, anchor, new Vector3(.30f, .25f, .30f), "FireSmoke", new Color(.34f,.33f,.30f));
                NoShadow(s.GetComponent<Renderer>()); burstSmoke.Add(s.transform);
            }
            smokeRoot = OnsenStyle.Group(transform, "焼損の薄い煙", Vector3.zero);
            // Two thin wisps that keep rising the whole time the building is damaged, independent
            // of the burst.
            for (int i = 0; i < 2; i++)
            {
                GameObject s = MountainInn.InnArt.Part(smokeRoot, "焦げ跡からの薄い煙" + i, PrimitiveType.Sphere, anchor + Vector3.up * .30f, Vector3.one * .16f, "FireResidualSmoke", new Color(.42f,.41f,.37f));
                NoShadow(s.GetComponent<Renderer>()); wisps.Add(s.transform);
            }
        }

        private static void NoShadow(Renderer renderer)
        {
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
        }

        private static void FlamePart(Transform parent, string name, Mesh mesh, Vector3 size, string material, Color color)
        {
            GameObject part = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            part.transform.SetParent(parent, false);
            part.transform.localScale = size;
            part.GetComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = part.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = MountainInn.InnArt.Mat(material, color);
            NoShadow(renderer);
        }

        /// <summary>
        /// Clips each roof triangle to an octagon around the anchor using eight half-planes, so the
        /// patch follows the roof's shape and height.
        /// </summary>
        private Mesh ScorchMesh(float factor)
        {
            // Octagon half-widths: a roof 4 wide gives 4 * 0.28 = 1.12, or 0.7168 for the 0.64
            // patch.
            float ex = Mathf.Clamp(roofBounds.size.x * 0.28f, 0.38f, 2f) * factor, ez = Mathf.Clamp(roofBounds.size.z * 0.31f, 0.3f, 1.35f) * factor;
            List<Vector3> vertices = new List<Vector3>();
            List<int> indices = new List<int>();
            // Without roof triangles, a flat 1.2 by 0.9 rectangle at the anchor is clipped
            // instead.
            List<Triangle> source = roof.Count > 0 ? roof : new List<Triangle>
            {
                new Triangle(anchor + new Vector3(-.6f, 0, -.45f), anchor + new Vector3(-.6f, 0, .45f), anchor + new Vector3(.6f, 0, .45f)),
                new Triangle(anchor + new Vector3(-.6f, 0, -.45f), anchor + new Vector3(.6f, 0, .45f), anchor + new Vector3(.6f, 0, -.45f))
            };
            foreach (Triangle triangle in source)
            {
                List<Vector3> polygon = new List<Vector3> { triangle.a, triangle.b, triangle.c };
                for (int p = 0; p < 8 && polygon.Count > 0; p++)
                {
                    float angle = p * Mathf.PI * 0.25f; float nx = Mathf.Cos(angle) / ex, nz = Mathf.Sin(angle) / ez;
                    // D is zero on the plane at angle p * 45 degrees, which touches the ellipse
                    // with half-axes ex and ez. Points with D <= 0 are inside and kept.
                    float D(Vector3 pt) => (pt.x - anchor.x) * nx + (pt.z - anchor.z) * nz - 1f;
                    List<Vector3> clipped = new List<Vector3>();
                    Vector3 prev = polygon[polygon.Count - 1]; float pd = D(prev);
                    foreach (Vector3 curr in polygon)
                    {
                        float cd = D(curr);
                        // When an edge crosses the plane, the crossing point is interpolated by
                        // the ratio of the two signed distances.
                        if ((pd <= 0f) != (cd <= 0f)) clipped.Add(Vector3.Lerp(prev, curr, pd / (pd - cd)));
                        if (cd <= 0f) clipped.Add(curr);
                        prev = curr; pd = cd;
                    }
                    polygon = clipped;
                }
                // A triangle lying entirely outside leaves fewer than three points and is skipped.
                if (polygon.Count < 3) continue;
                int baseIndex = vertices.Count;
                vertices.AddRange(polygon.Select(p => p + Vector3.up * (factor > 0.8f ? 0.019f : 0.027f)));
                // The clipped polygon stays convex, so a fan from its first vertex triangulates
                // it.
                for (int i = 1; i < polygon.Count - 1; i++) indices.AddRange(new[] { baseIndex, baseIndex + i, baseIndex + i + 1 });
            }
            Mesh mesh = new Mesh { name = "対象建物の表面だけの焦げ跡" }; mesh.SetVertices(vertices); mesh.SetTriangles(indices, 0); mesh.RecalculateNormals(); mesh.RecalculateBounds(); return mesh;
        }

        /// <summary>
        /// Builds an open four-sided pyramid: a unit square base at y 0 and an apex at (0.12, 1,
        /// 0), slightly off-centre. The one shared mesh is scaled per flame part.
        /// </summary>
        private static Mesh FlameMesh()
        {
            Vector3[] b = { new Vector3(-.5f,0,-.5f), new Vector3(.5f,0,-.5f), new Vector3(.5f,0,.5f), new Vector3(-.5f,0,.5f) };
            List<Vector3> v = new List<Vector3>(); List<int> i = new List<int>();
            for (int k = 0; k < 4; k++) { int a = v.Count; v.AddRange(new[] { b[k], new Vector3(.12f,1,0), b[(k + 1) % 4] }); i.AddRange(new[] { a, a + 1, a + 2 }); }
            Mesh m = new Mesh { name = "共有する小さな低ポリ炎" }; m.SetVertices(v); m.SetTriangles(i, 0); m.RecalculateNormals(); m.RecalculateBounds(); return m;
        }

        /// <summary>
        /// Flames show only during play, with no modal, loading screen, prologue, office view or
        /// interior active.
        /// </summary>
        private bool CanPlay() => game && world && game.Hud && !game.Hud.ModalOpen && game.Phase != StudyPhase.Title && !StudyLoading.Active && !StudyPrologue.Active && !world.OfficeViewActive && !world.Interior;
        private void SetVisibility()
        {
            // Roof patches and residual smoke hide in interiors, while ScorchRoot itself follows
            // Damaged alone.
            bool visible = Damaged && world && !world.Interior;
            if (ScorchRoot) ScorchRoot.gameObject.SetActive(Damaged);
            if (roofScorch) roofScorch.gameObject.SetActive(visible);
            if (smokeRoot) smokeRoot.gameObject.SetActive(visible);
            // The flame root is active only while a burst is pending and play allows it. This in
            // turn decides whether elapsed advances in Update.
            if (FlameRoot) FlameRoot.gameObject.SetActive(visible && FlamePending && CanPlay());
        }

        private void Update()
        {
            if (!Damaged) return;
            SetVisibility();
            if (label && world?.Camera) label.transform.rotation = world.Camera.transform.rotation;
            // Unscaled time keeps the effects moving while the game's time scale is paused or
            // slowed.
            float t = Time.unscaledTime;
            for (int i = 0; i < wisps.Count; i++)
            {
                // Each wisp loops every 1/0.27 ≈ 3.7 s, and the two are offset by half a cycle.
                // Size swells to 0.23 mid-rise and shrinks to zero at both ends.
                float cycle = Mathf.Repeat(t * .27f + i * .5f, 1f);
                float scale = Mathf.Sin(cycle * Mathf.PI) * .23f;
                wisps[i].localPosition = anchor + new Vector3(Mathf.Sin(cycle * 4f + i) * .07f, .2f + cycle * .48f, 0);
                wisps[i].localScale = new Vector3(scale, scale * .65f, scale);
            }
            if (!FlameActive) return;
            elapsed = Mathf.Min(FlameDuration, elapsed + Time.unscaledDeltaTime);
            // Full strength until the last 1.15 s, then linear to zero. At elapsed 3.5, for
            // example, fade is 0.5 / 1.15 ≈ 0.43.
            float fade = Mathf.Clamp01((FlameDuration - elapsed) / 1.15f);
            for (int i = 0; i < flames.Count; i++)
            {
                // Flicker height ranges from 0.66 to 0.98, phase-shifted per flame.
                float flicker = .82f + Mathf.Sin(elapsed * 12f + i * 1.7f) * .16f;
                flames[i].localScale = new Vector3(1, flicker * fade, 1);
                // Each puff rises 1.35 above its base over one cycle of about 2.3 s, staggered by
                // a sixth of a cycle per flame.
                float c = Mathf.Repeat(elapsed * .43f + i / 6f, 1f);
                burstSmoke[i].localPosition = flameBases[i] + new Vector3(Mathf.Sin(c * 3f + i) * .12f, .35f + c * 1.35f, 0);
                float scale = Mathf.Sin(c * Mathf.PI) * .45f * fade;
                burstSmoke[i].localScale = new Vector3(scale, scale * .73f, scale);
            }
            // Ending the burst clears pulse, so FlamePending turns false and SetVisibility keeps
            // the flames hidden.
            if (elapsed >= FlameDuration) { pulse = false; FlameRoot.gameObject.SetActive(false); }
        }
    }
}
