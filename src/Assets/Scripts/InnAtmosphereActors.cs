/*
 * Builds low-poly garden trees from procedural meshes and can later bend their bases to follow the
 * terrain. Create adds a GardenTreeInstance that records the kind, the variant and whether the
 * tree follows the ground. A Recipe then fills four Geometry buffers (wood, foliage, detail,
 * ground), drawing from a random sequence seeded only by kind and variant, and emits each buffer
 * as a child mesh with one material per submesh. ConformGround is a separate later step that
 * changes each instance once. GuestVisualStyle holds three numeric style fields.
 */
namespace DralaRo
{
    using System.Collections.Generic;
    using UnityEngine;
    using MountainInn;
    using static MountainInn.InnArt;

    /// <summary>
    /// Records what Create built, so ConformGround can tell whether this object should follow the
    /// terrain and whether it already has. followGround is true only when the tree is built through
    /// Create(Building).
    /// </summary>
    public sealed class GardenTreeInstance : MonoBehaviour
    {
        public BuildingKind kind;
        public int variant;
        public bool followGround;
        /// <summary>
        /// Set by ConformGround after it moves the vertices, so a second call cannot shift the base
        /// again.
        /// </summary>
        public bool conformed;
    }

    // 庭木（楓・桜・柳・松・竹）を幹・枝・樹冠・葉から手続き的に組み立てる。
    public static class GardenTreeArt
    {
        public static bool IsTree(BuildingKind k) => k == BuildingKind.MapleTree
            || k == BuildingKind.CherryTree || k == BuildingKind.WillowTree
            || k == BuildingKind.PineTree || k == BuildingKind.BambooGrove;

        // 配置から選ぶため、変種を保存しなくても同じ木を再構築できる。
        public static int Variant(Building b) => (int)(unchecked((uint)(b.x * 73856093 ^ b.z * 19349663 ^ b.id * 83492791)) % 3u);

        /// <summary>
        /// Variant hashes x, z and id into 0, 1 or 2. For example, x = 1, z = 0, id = 0 gives
        /// 73856093, which leaves remainder 2, so the tree gets variant 2.
        /// </summary>
        public static GameObject Create(Building b) => Create(b.kind, Variant(b), true);

        /// <summary>
        /// The shape depends only on kind and variant, so equal arguments rebuild identical
        /// geometry.
        /// </summary>
        public static GameObject Create(BuildingKind kind, int variant = 0, bool followGround = false)
        {
            GameObject model = new GameObject(StudyRules.Def(kind).name);
            GardenTreeInstance instance = model.AddComponent<GardenTreeInstance>();
            instance.kind = kind;
            instance.variant = variant;
            instance.followGround = followGround;
            // The Recipe is used once and dropped; its meshes survive only in the child objects it
            // emits under model.
            new Recipe(kind, variant).Build(model.transform);
            return model;
        }

        // 幹や葉の底を地形の高さに合わせて下から緩くそろえる。
        // 傾いた地面でも浮かせず、埋め込まない。
        public static void ConformGround(GameObject model, InnLandscape landscape)
        {
            GardenTreeInstance instance = model.GetComponent<GardenTreeInstance>();
            // Trees built from a bare kind, trees already conformed, and objects without the
            // component are all left untouched.
            if (instance == null || !instance.followGround || instance.conformed) return;
            // The terrain height under the pivot is the reference. Each vertex moves only by how
            // far the terrain under its own x and z differs from it, so on flat ground nothing
            // moves.
            float baseHeight = landscape.Height(model.transform.position.x, model.transform.position.z);
            foreach (MeshFilter filter in model.GetComponentsInChildren<MeshFilter>())
            {
                Mesh mesh = filter.sharedMesh;
                Vector3[] vertices = mesh.vertices;
                for (int i = 0; i < vertices.Length; i++)
                {
                    // The weight fades with mesh-local height: 1 at y ≤ 0.05, 0 at y ≥ 0.65,
                    // smooth in between. A vertex at y = 0.35 gets weight 0.5, so if the terrain
                    // under it is 0.2 above the base it rises by 0.1, while the crown stays where
                    // it is.
                    float weight = 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.05f, 0.65f, vertices[i].y));
                    if (weight <= 0f) continue;
                    Vector3 world = filter.transform.TransformPoint(vertices[i]);
                    world.y += (landscape.Height(world.x, world.z) - baseHeight) * weight;
                    vertices[i] = filter.transform.InverseTransformPoint(world);
                }
                mesh.vertices = vertices;
                // Normals and bounds must be recomputed because the bent base changes surface
                // directions and can reach outside the old bounds.
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
            }
            instance.conformed = true;
        }

        /// <summary>
        /// Collects vertices plus one index list per color. Each color index becomes a submesh, so
        /// it picks the material at the same position in the array given to Emit.
        /// </summary>
        private sealed class Geometry
        {
            private readonly List<int>[] faces;
            private readonly List<Vector3> vertices = new List<Vector3>();
            public Geometry(int colors) { faces = new List<int>[colors]; for (int i = 0; i < colors; i++) faces[i] = new List<int>(); }
            /// <summary>
            /// Each vertex is pulled in horizontally to at most 1.065 from the vertical axis, which
            /// keeps every part inside a fixed footprint. For example, (1.2, y, 0) becomes (1.065,
            /// y, 0).
            /// </summary>
            public int V(Vector3 v) { float xz = new Vector2(v.x, v.z).magnitude; if (xz > 1.065f) { v.x *= 1.065f / xz; v.z *= 1.065f / xz; } vertices.Add(v); return vertices.Count - 1; }
            public void T(int a, int b, int c, int color = 0) { faces[color].Add(a); faces[color].Add(b); faces[color].Add(c); }
            // 薄くても面が消えないよう両面を持つ（葉や花弁に使う）。
            public void DoubleTri(Vector3 a, Vector3 b, Vector3 c, int color) { int p = V(a), q = V(b), r = V(c); T(p, q, r, color); p = V(a); q = V(b); r = V(c); T(p, r, q, color); }
            public void Emit(Transform parent, string name, Material[] materials)
            {
                // Empty geometry creates no child object. Bamboo never adds to foliage, so it gets
                // no crown piece.
                if (vertices.Count == 0) return;
                Mesh mesh = new Mesh { name = "GardenTree " + name };
                mesh.SetVertices(vertices);
                mesh.subMeshCount = faces.Length;
                for (int i = 0; i < faces.Length; i++) mesh.SetTriangles(faces[i], i);
                mesh.RecalculateNormals(); mesh.RecalculateBounds();
                GameObject piece = new GameObject(name); piece.transform.SetParent(parent, false);
                piece.AddComponent<MeshFilter>().sharedMesh = mesh;
                piece.AddComponent<MeshRenderer>().sharedMaterials = materials;
                // The mesh is built fresh for each piece and is also stored on InnMeshOwner next
                // to the MeshFilter.
                piece.AddComponent<InnMeshOwner>().mesh = mesh;
            }
            // 根元から先端へ半径を細め、両端を頂点で閉じる。
            public void Tube(Vector3[] path, float start, float end, int color = 0, int sides = 7)
            {
                // The path needs at least two points; with one, the radius interpolation below
                // divides zero by zero.
                int[,] rings = new int[path.Length, sides];
                for (int s = 0; s < path.Length; s++)
                {
                    // The tangent comes from the neighbouring points, one-sided at the ends. When
                    // it is nearly vertical, forward replaces up as the cross-product reference so
                    // the ring frame does not collapse.
                    Vector3 tangent = (path[Mathf.Min(s + 1, path.Length - 1)] - path[Mathf.Max(s - 1, 0)]).normalized;
                    Vector3 x = Vector3.Cross(tangent, Mathf.Abs(tangent.y) > 0.93f ? Vector3.forward : Vector3.up).normalized;
                    Vector3 z = Vector3.Cross(tangent, x);
                    // The radius changes linearly with the point index, not with distance along
                    // the path.
                    float radius = Mathf.Lerp(start, end, s / (float)(path.Length - 1));
                    for (int i = 0; i < sides; i++)
                    {
                        float angle = i * 2f * Mathf.PI / sides;
                        rings[s, i] = V(path[s] + (x * Mathf.Cos(angle) + z * Mathf.Sin(angle)) * radius);
                    }
                    if (s == 0) continue;
                    // Each pair of neighbouring ring vertices and the matching pair on the
                    // previous ring form a quad, split into two triangles.
                    for (int i = 0; i < sides; i++)
                    {
                        int j = (i + 1) % sides;
                        T(rings[s - 1, i], rings[s - 1, j], rings[s, i], color);
                        T(rings[s - 1, j], rings[s, j], rings[s, i], color);
                    }
                }
                // The caps fan out to apex vertices at the end centers, so they are flat. The two
                // fans use opposite winding so that each faces away from the tube.
                int apexA = V(path[0]), apexB = V(path[path.Length - 1]);
                for (int i = 0; i < sides; i++)
                {
                    int j = (i + 1) % sides;
                    T(apexA, rings[0, j], rings[0, i], color);
                    T(apexB, rings[path.Length - 1, i], rings[path.Length - 1, j], color);
                }
            }

            /// <summary>
            /// Builds a wobbly ellipsoid whose rows run from the top pole (r = 0) to the bottom
            /// pole (r = 7). lobes sets how many bulges go around the outline, and seed shifts them
            /// so neighbouring crowns differ.
            /// </summary>
            public void Crown(Vector3 center, Vector3 scale, float seed, int color, int lobes = 7)
            {
                const int rows = 8, cols = 21;
                int[,] grid = new int[rows, cols];
                for (int r = 0; r <= 7; r++) for (int c = 0; c < cols; c++)
                {
                    float polar = r * Mathf.PI / 7f, azimuth = c * 2f * Mathf.PI / cols;
                    float flutter = 1f + 0.055f * Mathf.Sin(azimuth * lobes + polar * 3f + seed) + 0.065f * Mathf.Sin(azimuth * 3f + polar * 4f + seed);
                    Vector3 p = new Vector3(Mathf.Sin(polar) * Mathf.Cos(azimuth) * flutter, Mathf.Cos(polar) * (1f + 0.06f * Mathf.Cos(azimuth * 4f + seed)), Mathf.Sin(polar) * Mathf.Sin(azimuth) * flutter);
                    grid[r, c] = V(center + Vector3.Scale(p, scale));
                }
                for (int r = 0; r < 7; r++) for (int c = 0; c < cols; c++)
                {
                    // Rows 4 to 6 form the lower half and always use submesh 0, which Build gives
                    // the shadow or soil material; the upper rows use color. The first triangle of
                    // row 0 and the second of row 6 are skipped because two of their vertices lie
                    // on the pole axis.
                    int n = (c + 1) % cols, shade = r >= 4 ? 0 : color;
                    if (r > 0) T(grid[r, c], grid[r, n], grid[r + 1, c], shade);
                    if (r < 6) T(grid[r, n], grid[r + 1, n], grid[r + 1, c], shade);
                }
            }

            // 平面に潰さず中心線の左右へ押し出す。椛は掌状・接合多角形にする。
            public void Leaf(Vector3 at, Vector3 direction, float length, float width, int color, bool maple = false)
            {
                // wide is horizontal and perpendicular to the leaf. A straight-up or straight-down
                // direction gives a near-zero cross product, so right is used instead.
                direction.Normalize();
                Vector3 wide = Vector3.Cross(direction, Vector3.up);
                if (wide.sqrMagnitude < 0.01f) wide = Vector3.right;
                wide.Normalize();
                // The hinge sits at 48% of the length and is raised by 16% of the width, so the
                // two halves fold along the midrib.
                Vector3 hinge = at + direction * length * 0.48f + Vector3.up * width * 0.16f;
                // A plain leaf is a creased diamond, made of base, tip and one side point for each
                // half.
                if (!maple) { DoubleTri(at, at + direction * length, hinge + wide * width, color); DoubleTri(at, hinge - wide * width, at + direction * length, color); return; }
                Vector3[] side = new Vector3[10];
                for (int k = 0; k < side.Length; k++)
                {
                    // The angles sweep symmetrically from -0.85π to 0.85π in nine steps. Even
                    // points reach full size and odd points reach 0.37, which gives five lobe tips
                    // with notches between them, all fanned from the hinge.
                    float a = -2.670354f + k * Mathf.PI * 1.7f / 9f, reach = k % 2 == 0 ? 1f : 0.37f;
                    side[k] = at + direction * (0.38f + Mathf.Cos(a) * reach * 0.6f) * length + wide * Mathf.Sin(a) * reach * width;
                }
                for (int k = 0; k < 9; k++) DoubleTri(hinge, side[k], side[k + 1], color);
            }

            public void Flower(Vector3 at, float size, float angle, int color)
            {
                // Each flower faces mostly upward and tilts by 0.35 toward angle, so flowers on a
                // crown's edge lean outward.
                Vector3 outward = new Vector3(Mathf.Cos(angle) * 0.35f, 0.9f, Mathf.Sin(angle) * 0.35f).normalized;
                Vector3 side = Vector3.Cross(outward, Vector3.forward).normalized;
                Vector3 height = Vector3.Cross(outward, side);
                for (int i = 0; i < 5; i++)
                {
                    float a = i * Mathf.PI * 2f / 5f;
                    Vector3 petal = side * Mathf.Cos(a) + height * Mathf.Sin(a), flank = Vector3.Cross(outward, petal);
                    // Each of the five petals is two double-sided triangles. It is widest at a
                    // waist at 55% of its length, and its tip is pushed slightly outward.
                    Vector3 waist = at + petal * size * 0.55f;
                    DoubleTri(at, waist + flank * size * 0.37f, at + petal * size + outward * size * 0.1f, color);
                    DoubleTri(at, at + petal * size + outward * size * 0.1f, waist - flank * size * 0.37f, color);
                }
            }
        }

        /// <summary>
        /// Holds the four buffers and the random state for one tree. Build emits whatever the
        /// buffers contain, so it is meant to run once.
        /// </summary>
        private sealed class Recipe
        {
            private readonly BuildingKind kind; private readonly int variant;
            private static Material M(string name, Color color) { return InnArt.Mat("GardenTree " + name, color); }
            /// <summary>
            /// The submesh counts match the material arrays in Build. wood: 0 bark or bamboo nodes,
            /// 1 young bark or stems. foliage and detail: 0 shadow, 1 middle, 2 light. ground: 0
            /// soil, 1 moss.
            /// </summary>
            private readonly Geometry wood = new Geometry(2), foliage = new Geometry(3), detail = new Geometry(3), ground = new Geometry(2);
            public Recipe(BuildingKind kind, int variant) { this.kind = kind; this.variant = variant; random = (uint)(7261 + (int)kind * 113 + variant * 1021); }

            private uint random;
            /// <summary>
            /// A linear congruential step; the top 24 bits divided by 2^24 give a value in [0, 1).
            /// Draws happen in a fixed order, so adding or reordering any R or J call changes every
            /// later twig of that tree.
            /// </summary>
            private float R() { random = random * 1664525u + 1013904223u; return (random >> 8) / 16777216f; }
            /// <summary>
            /// Returns a symmetric offset in [-span/2, span/2).
            /// </summary>
            private float J(float span) { return (R() - 0.5f) * span; }

            private static Vector3 Polar(float a, float r, float y) { return new Vector3(Mathf.Cos(a) * r, y, Mathf.Sin(a) * r); }
            private void Branch(Vector3 start, Vector3 bend, Vector3 end, float radius, float tip = 0.015f, int color = 0)
            {
                Vector3[] path = new Vector3[6];
                // Samples a quadratic Bézier at six points. bend is a control point that pulls the
                // curve toward it; the curve does not pass through it.
                for (int i = 0; i < path.Length; i++) { float t = i / (float)(path.Length - 1); path[i] = (1 - t) * (1 - t) * start + 2 * (1 - t) * t * bend + t * t * end; }
                wood.Tube(path, radius, tip, color);
            }

            public void Build(Transform parent)
            {
                // The ground disc is a very flat crown just under the roots, with moss (color 1)
                // on its upper half and soil below.
                ground.Crown(new Vector3(0, -0.13f, 0), new Vector3(0.43f, 0.035f, 0.4f), variant, 1, 5);
                // Five roots run from 0.31 out inward to the trunk foot and thicken from 0.027 to
                // 0.065 toward the trunk. Bamboo skips them.
                if (kind != BuildingKind.BambooGrove) for (int i = 0; i < 5; i++) { float a = i * Mathf.PI * 0.4f + variant * 0.4f; Branch(Polar(a, 0.31f, -0.14f), Polar(a, 0.14f, -0.11f), new Vector3(0.02f, 0.1f, 0.01f), 0.027f, 0.065f); }
                // Any kind not matched here, including maple and cherry, takes the broadleaf
                // recipe.
                if (kind == BuildingKind.PineTree) Pine();
                else if (kind == BuildingKind.WillowTree) Willow();
                else if (kind == BuildingKind.BambooGrove) Bamboo();
                else Broadleaf();
                wood.Emit(parent, "先細りの幹と分岐", kind == BuildingKind.BambooGrove ? new Material[] { M("bamboo nodes", new Color(.47f, .52f, .3f)), M("bamboo stems", new Color(.35f, .44f, .22f)) } : new Material[] { M("bark", new Color(.32f, .235f, .17f)), M("young bark", new Color(.46f, .35f, .24f)) });
                Color shadow, middle, light;
                if (kind == BuildingKind.MapleTree) { shadow = new Color(.48f, .2f, .13f); middle = new Color(.75f, .32f, .13f); light = new Color(.9f, .51f, .2f); }
                else if (kind == BuildingKind.CherryTree) { shadow = new Color(.65f, .39f, .44f); middle = new Color(.88f, .62f, .69f); light = new Color(.98f, .81f, .83f); }
                else if (kind == BuildingKind.PineTree) { shadow = new Color(.14f, .29f, .22f); middle = new Color(.25f, .42f, .29f); light = new Color(.38f, .53f, .32f); }
                else { shadow = new Color(.25f, .37f, .18f); middle = new Color(.43f, .55f, .27f); light = new Color(.59f, .66f, .34f); }
                // The order matters: Crown puts its lower halves on submesh 0, so index 0 must be
                // the shadow color.
                Material[] foliageMaterials = new Material[] { M(kind + " shadow", shadow), M(kind + " middle", middle), M(kind + " light", light) };
                foliage.Emit(parent, "枝先の樹冠", foliageMaterials);
                detail.Emit(parent, kind == BuildingKind.CherryTree ? "輪郭の五弁花" : kind == BuildingKind.PineTree ? "枝先の針葉" : "輪郭の葉", foliageMaterials);
                ground.Emit(parent, "根元の土と落葉", new Material[] { M("soil", new Color(.39f, .36f, .23f)), M("moss", new Color(.38f, .44f, .27f)) });
            }

            private void Broadleaf()
            {
                bool cherry = kind == BuildingKind.CherryTree;
                // Variants 0, 1 and 2 lean the fork to x = -0.1, 0 and +0.1.
                float lean = (variant - 1) * 0.10f;
                Vector3 fork = new Vector3(lean, 1.16f, 0.03f);
                Branch(new Vector3(0, -0.13f, 0), new Vector3(-0.12f, 0.48f, 0.04f), fork, 0.14f, 0.075f);
                Branch(fork, new Vector3(-0.09f, 1.73f, -0.04f), new Vector3(0.01f, 2.3f, 0.02f), 0.075f, 0.022f);
                // Each limb carries three twigs. Cherry gets 21 small crowns with six flowers
                // each; other kinds get 15 crowns with four leaves each.
                int limbs = cherry ? 7 : 5;
                for (int i = 0; i < limbs; i++)
                {
                    float azimuth = i * Mathf.PI * 2f / limbs + variant * 0.43f;
                    // i % 3 staggers the limb tips into three height bands, for example 1.65, 1.93
                    // and 2.21 before jitter on non-cherry trees.
                    float reach = 0.49f + J(0.13f), height = (cherry ? 1.96f : 1.65f) + (i % 3) * (cherry ? 0.18f : 0.28f) + J(0.1f);
                    Vector3 tip = Polar(azimuth, reach, height);
                    Branch(fork, Polar(azimuth, reach * 0.7f, 1.52f), tip, 0.055f, 0.016f);
                    for (int twig = 0; twig < 3; twig++)
                    {
                        float turn = azimuth + (twig - 1) * 0.57f;
                        Vector3 joint = tip + Polar(turn, 0.19f + R() * 0.1f, 0.11f + R() * 0.12f);
                        Branch(tip, tip + Vector3.up * 0.1f, joint, 0.016f, 0.006f, 1);
                        Vector3 center = joint + Vector3.up * 0.1f;
                        // The twig crowns alternate between the middle and light colors.
                        foliage.Crown(center, cherry ? new Vector3(0.36f, 0.27f, 0.34f) : new Vector3(0.4f, 0.17f, 0.35f), R() * 8f, 1 + twig % 2);
                        for (int k = 0; k < (cherry ? 6 : 4); k++)
                        {
                            float a = R() * Mathf.PI * 2f;
                            Vector3 at = center + Polar(a, cherry ? 0.24f : 0.34f, cherry ? 0.23f : 0.09f);
                            if (cherry) detail.Flower(at, 0.056f + R() * 0.015f, a, 2);
                            else detail.Leaf(at, Polar(a, 1, -0.15f), 0.14f, 0.1f, 1 + k % 2, true);
                        }
                    }
                }
                foliage.Crown(new Vector3(0, cherry ? 2.45f : 2.34f, 0), new Vector3(0.46f, cherry ? 0.29f : 0.18f, 0.43f), 2.7f, 2);
                // Twelve leaves or petals are scattered on the ground disc, 0.3 to 0.7 from the
                // trunk, at y = -0.105.
                for (int k = 0; k < 12; k++) { float a = R() * Mathf.PI * 2f; Vector3 at = Polar(a, 0.3f + R() * 0.4f, -0.105f); if (cherry) detail.Flower(at, 0.045f, a, 1); else detail.Leaf(at, Polar(a, 1, 0), 0.09f, 0.065f, 1, true); }
            }

            private void Pine()
            {
                // 幹は無地の円柱を避け、先端へ向かう自然な弧にする。
                Vector3[] trunk = { new Vector3(0, -0.13f, 0), new Vector3(-0.17f, 0.4f, 0.01f), new Vector3(0.09f, 0.96f, 0.05f), new Vector3(0.25f, 1.4f, 0.02f), new Vector3(0.1f, 1.98f, -0.04f), new Vector3(-0.06f, 2.56f, 0) };
                // The trunk follows the explicit bent path with nine sides, thinning from 0.16 to
                // 0.023.
                wood.Tube(trunk, 0.16f, 0.023f, 0, 9);
                for (int tier = 0; tier < 5; tier++)
                {
                    // Here reach is a height: the tiers rise from 1.02 to 2.14. The top two tiers
                    // get a shorter horizontal span.
                    float azimuth = tier * 2.35f + variant * 0.37f, reach = 1.02f + tier * 0.28f, span = tier < 3 ? 0.53f : 0.37f;
                    // Min clamps the indices, so tier 4 reuses the same trunk[4] to trunk[5] span
                    // as tier 3.
                    Vector3 attach = Vector3.Lerp(trunk[Mathf.Min(tier + 1, 4)], trunk[Mathf.Min(tier + 2, 5)], 0.22f);
                    Vector3 end = Polar(azimuth, span, reach);
                    Branch(attach, Polar(azimuth, span * 0.66f, reach - 0.13f), end, 0.05f - tier * 0.006f, 0.012f);
                    for (int twig = 0; twig < 3; twig++)
                    {
                        Vector3 tip = end + Polar(azimuth + (twig - 1) * 1.08f, 0.2f, 0.065f);
                        Branch(end, end + Vector3.up * 0.08f, tip, 0.014f, 0.005f, 1);
                        Vector3 center = tip + Vector3.up * 0.07f;
                        foliage.Crown(center, new Vector3(0.3f, 0.14f, 0.28f), R() * 9f, 1 + twig % 2, 9);
                        for (int needle = 0; needle < 7; needle++)
                        {
                            float a = R() * Mathf.PI * 2f; Vector3 at = center + Polar(a, 0.23f, 0.06f + J(0.08f));
                            // Each needle cluster is three narrow leaves fanned 0.3 radians apart
                            // and tilted upward.
                            for (int edge = 0; edge < 3; edge++) detail.Leaf(at, Polar(a + (edge - 1) * 0.3f, 1, 0.4f), 0.1f, 0.018f, 1 + needle % 2);
                        }
                    }
                }
                foliage.Crown(new Vector3(-0.06f, 2.6f, 0), new Vector3(0.39f, 0.18f, 0.34f), variant, 2, 9);
                // Thin young-bark strips run up the back (-z) of the three lowest trunk spans.
                for (int i = 0; i < 3; i++) { Vector3 at = trunk[i] + new Vector3(0, 0, -0.1f + i * 0.013f); Branch(at, Vector3.Lerp(at, trunk[i + 1], .5f) + Vector3.back * 0.08f, trunk[i + 1] + Vector3.back * .065f, 0.013f, 0.008f, 1); }
            }

            private void Willow()
            {
                Vector3 crown = new Vector3(0.12f, 1.58f, 0.02f);
                // The trunk ends at crown, height 1.58; the eight limbs then arch up to anchors
                // near 2.14.
                Branch(new Vector3(0, -0.13f, 0), new Vector3(-0.11f, 0.8f, 0), crown, 0.13f, 0.06f);
                for (int i = 0; i < 8; i++)
                {
                    float a = i * Mathf.PI * .25f + variant * .21f;
                    Vector3 anchor = Polar(a, .63f, 2.14f + J(.18f));
                    Branch(crown, Polar(a, .3f, 2.57f), anchor, .043f, .012f);
                    foliage.Crown(anchor + Vector3.up * .05f, new Vector3(.31f, .2f, .29f), R() * 5, 1 + i % 2, 7);
                    for (int wand = 0; wand < 4; wand++)
                    {
                        float turn = a + (wand - 1.5f) * .26f; Vector3 attach = anchor + Polar(turn, .12f, .01f);
                        float length = 1.08f + R() * .51f;
                        Vector3[] twig = new Vector3[8];
                        // Each wand hangs straight down over length and bows outward by up to 0.2,
                        // bulging most about 78% of the way down.
                        for (int s = 0; s < twig.Length; s++) { float t = s / (float)(twig.Length - 1); twig[s] = attach + Polar(turn, Mathf.Sin(t * Mathf.PI * .64f) * .2f, -length * t); }
                        wood.Tube(twig, .009f, .002f, 1, 4);
                        // Every point except the attachment gets one leaf on each side, which
                        // makes 14 leaves per wand.
                        for (int s = 1; s < twig.Length; s++) for (int e = -1; e <= 1; e += 2)
                        {
                            Vector3 direction = Polar(turn + e * 1.13f, .45f, -.88f);
                            detail.Leaf(twig[s], direction, .15f + R() * .05f, .028f, (s + wand) % 3 == 0 ? 2 : 1);
                        }
                    }
                }
                foliage.Crown(new Vector3(0.1f, 2.4f, 0), new Vector3(0.45f, 0.26f, 0.4f), variant, 2, 7);
            }

            private void Bamboo()
            {
                for (int i = 0; i < 6; i++)
                {
                    // The first culm stands at the center, and the others sit 0.27 to 0.42 out.
                    // Heights range from 2.4 to 2.9.
                    float a = i * 2.4f + variant * 0.3f, side = i == 0 ? 0 : 0.27f + R() * 0.15f, height = 2.4f + R() * 0.5f;
                    Vector3 at = Polar(a, side, -0.13f), lean = Polar(a, 0.08f, 0);
                    wood.Tube(new Vector3[] { at, at + Vector3.up * (height * 0.5f) + lean * 0.3f, at + Vector3.up * height + lean }, 0.041f, 0.027f, 1, 8);
                    // For example, height 2.4 gives nodes at 0.21, 0.53, …, 2.13. The next value,
                    // 2.45, passes 2.32, so the loop stops.
                    for (float nodeHeight = 0.21f; nodeHeight < height - 0.08f; nodeHeight += 0.32f)
                    {
                        Vector3 node = at + Vector3.up * nodeHeight + lean * (nodeHeight / height);
                        // The node collar has radius 0.047 against a culm of 0.041 to 0.027, so it
                        // stands out from the stem.
                        wood.Tube(new Vector3[] { node, node + Vector3.up * 0.025f }, 0.047f, 0.047f, 0, 8);
                        // Only nodes above 43% of the height branch. With height 2.4, that means
                        // the nodes from 1.17 up, four branches in all.
                        if (nodeHeight < height * 0.43f) continue;
                        float spin = a + nodeHeight * 3f; Vector3 tip = node + Polar(spin, 0.36f, 0.12f);
                        Branch(node, node + Polar(spin, 0.18f, 0.16f), tip, 0.012f, 0.004f, 1);
                        for (int leaf = 0; leaf < 7; leaf++)
                        {
                            // Seven leaves are spaced evenly from the node to the tip and
                            // alternate sides.
                            float t = leaf / 6f; Vector3 leafAt = Vector3.Lerp(node, tip, t);
                            int leafSide = leaf % 2 == 0 ? -1 : 1;
                            detail.Leaf(leafAt, Polar(spin + leafSide * .7f, 1, -.2f), .23f + J(.05f), .04f, 1 + leaf % 2);
                        }
                    }
                }
            }
        }
    }

    public sealed class GuestVisualStyle : MonoBehaviour
    {
        public float headTilt, stride = 1, armSwing = 1;
    }
}
