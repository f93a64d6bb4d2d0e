/*
 * Builds the parts of an onsen-style building from boxes and Unity primitives placed under child
 * group transforms. It holds a shared color palette and thin wrappers that prefix every material
 * key with "Onsen" before handing off to MountainInn.InnArt. On top of these sit composite
 * builders (window, sign, noren, lantern, planter, canopy and hip roof). Each composite first
 * creates a group at the given local position and then places its pieces in that group's local
 * space, layering facing parts toward negative local z. HipRoof also builds its own tile mesh and
 * passes it to an InnMeshOwner component.
 */
using System.Linq;
using UnityEngine;
using TMPro;

namespace DralaRo
{
    public static class OnsenStyle
    {
        /// <summary>
        /// Shared palette: Beam falls back to Timber, and window, railing and rafter slats use
        /// Siding, so changing one of these recolors every builder that passes it.
        /// </summary>
        public static readonly Color Timber = new Color(0.25f, 0.19f, 0.145f);
        public static readonly Color Siding = new Color(0.46f, 0.335f, 0.23f);
        public static readonly Color Plaster = new Color(0.87f, 0.835f, 0.72f);
        public static readonly Color Stone = new Color(0.47f, 0.49f, 0.445f);
        public static readonly Color Paper = new Color(0.84f, 0.79f, 0.6f);
        public static readonly Color Glass = new Color(0.25f, 0.36f, 0.355f);
        public static readonly Color Indigo = new Color(0.18f, 0.34f, 0.38f);
        public static readonly Color Tea = new Color(0.43f, 0.29f, 0.22f);
        public static readonly Color Plum = new Color(0.43f, 0.285f, 0.34f);

        /// <summary>
        /// Adds "Onsen" to the front of the material name, so "Timber" here becomes "OnsenTimber"
        /// by the time InnArt receives it.
        /// </summary>
        public static GameObject Box(Transform p, string name, Vector3 pos, Vector3 size,
            string material, Color color)
        {
            return MountainInn.InnArt.Box(p, name, pos, size, "Onsen" + material, color);
        }

        public static GameObject Round(Transform p, string name, PrimitiveType shape,
            Vector3 pos, Vector3 size, string material, Color color)
        {
            return MountainInn.InnArt.Part(p, name, shape, pos, size,
                "Onsen" + material, color);
        }

        /// <summary>
        /// Parenting with worldPositionStays false means pos is read in the parent's local space;
        /// the default places the group at the parent's origin.
        /// </summary>
        public static Transform Group(Transform p, string name, Vector3 pos = default)
        {
            var group = new GameObject(name).transform;
            group.SetParent(p, false);
            group.localPosition = pos;
            return group;
        }

        /// <summary>
        /// Produces a box whose local z runs from a to b: it is centered at the midpoint, its z
        /// size is the distance between them, and LookRotation aims it along b - a. Because of
        /// this, callers must keep a and b apart.
        /// </summary>
        public static void Beam(Transform p, string name, Vector3 a, Vector3 b,
            float width, float depth, string material = "Timber", Color? color = null)
        {
            var piece = Box(p, name, (a + b) * 0.5f,
                new Vector3(width, depth, Vector3.Distance(a, b)), material,
                color ?? Timber);
            piece.transform.localRotation = Quaternion.LookRotation(b - a, Vector3.up);
        }

        /// <summary>
        /// privacy swaps the paper pane for glass and changes the group name; balcony adds a rail
        /// and balusters below the sill.
        /// </summary>
        public static void Window(Transform p, Vector3 pos, float width, float height,
            bool privacy = false, bool balcony = false)
        {
            var group = Group(p, privacy ? "浴場の高い目隠し窓" : "統一規格の格子窓", pos);
            Box(group, "格子窓の木枠", Vector3.zero, new Vector3(width + .10f,
                height + .10f, .10f), "Timber", Timber);
            Box(group, "窓面", new Vector3(0, 0, -.065f), new Vector3(width,
                height, .025f), privacy ? "Glass" : "Paper",
                privacy ? Glass : Paper);
            // Sets the number of lattice bays at about one per 0.22 of width, with at least 2. For
            // width 0.9, 0.9/0.22 ≈ 4.09 rounds to 4, and the loop places 3 bars at x = -0.225, 0
            // and 0.225.
            int count = Mathf.Max(2, Mathf.RoundToInt(width / .22f));
            for (int i = 1; i < count; i++)
            {
                Box(group, "細い格子", new Vector3(-width * .5f + i * width / count,
                    0, -.095f), new Vector3(.026f, height, .025f), "Lattice",
                    Siding);
            }
            Box(group, "窓の横桟", new Vector3(0, 0, -.105f),
                new Vector3(width, .025f, .025f), "Lattice", Siding);
            Box(group, "水切りの窓台", new Vector3(0, -height * .5f - .065f, -.09f),
                new Vector3(width + .16f, .065f, .21f), "Timber", Timber);
            // When there is no balcony, the window stops at the sill.
            if (!balcony) return;
            Box(group, "窓下の手すり", new Vector3(0, -.29f, -.25f),
                new Vector3(width + .16f, .065f, .075f), "Timber", Timber);
            // The 0.01 tolerance makes sure a baluster still lands at the right edge even when the
            // 0.23 steps pick up float error.
            for (float x = -width * .5f; x <= width * .5f + .01f; x += .23f)
            {
                Box(group, "窓下の手すり子", new Vector3(x, -.43f, -.25f),
                    new Vector3(.034f, .28f, .034f), "Lattice", Siding);
            }
        }

        /// <summary>
        /// Builds a framed board with a TextMeshPro label in front of it. The label's font is the
        /// only asset the caller has to provide.
        /// </summary>
        public static void Sign(Transform p, string text, Vector3 pos, float width,
            Color color, TMP_FontAsset font)
        {
            var group = Group(p, "用途の分かる木看板", pos);
            Box(group, "看板の木縁", Vector3.zero,
                new Vector3(width, .40f, .10f), "Timber", Timber);
            // The face's material key ends in the color's RGB hex, so every sign color gets its
            // own key.
            Box(group, "看板の地", new Vector3(0, 0, -.06f),
                new Vector3(width - .07f, .325f, .025f),
                "Sign" + ColorUtility.ToHtmlStringRGB(color), color);
            var label = new GameObject("収まる店名")
                .AddComponent<TextMeshPro>();
            label.transform.SetParent(group, false);
            label.transform.localPosition = new Vector3(0, 0, -.082f);
            label.font = font;
            label.text = text;
            label.fontSize = 4f;
            // Auto-sizing shrinks long names from 4 down to a minimum of 1. With wrapping off, the
            // text stays on a single line inside a rect that is 0.15 narrower than the board.
            label.enableAutoSizing = true;
            label.fontSizeMin = 1f;
            label.fontSizeMax = 4f;
            label.alignment = TextAlignmentOptions.Center;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.rectTransform.sizeDelta = new Vector2(width - .15f, .29f);
            label.color = new Color(.96f, .91f, .75f);
        }

        /// <summary>
        /// Hangs panels of equal width from a rod that is 0.14 wider than the cloth. With panels of
        /// 0 or less, only the rod is built.
        /// </summary>
        public static void Noren(Transform p, Vector3 pos, float width, Color color,
            int panels = 3)
        {
            var group = Group(p, "三つ割りの暖簾", pos);
            Box(group, "暖簾竿", new Vector3(0, .035f, 0), new Vector3(width
                + .14f, .045f, .045f), "Timber", Timber);
            for (int i = 0; i < panels; i++)
            {
                // Centers each panel in its slot. For width 1.2 and 3 panels, (i - 1) * 0.4 gives
                // x = -0.4, 0 and 0.4.
                float x = (i - (panels - 1) * .5f) * width / panels;
                Box(group, "布の一枚", new Vector3(x, -.21f, 0), new Vector3(
                    width / panels - .018f, .43f, .025f),
                    "Noren" + ColorUtility.ToHtmlStringRGB(color), color);
                Box(group, "暖簾の裾模様", new Vector3(x, -.382f, -.017f),
                    new Vector3(width / panels - .04f, .018f, .008f), "Linen",
                    Paper);
            }
        }

        /// <summary>
        /// The scale is set on the group, so the paper, corner posts, frames and hanger all scale
        /// together around the group origin.
        /// </summary>
        public static void Lantern(Transform p, Vector3 pos, float scale = 1)
        {
            var group = Group(p, "木枠の軒灯", pos);
            group.localScale = Vector3.one * scale;
            Box(group, "灯りの和紙", Vector3.zero, new Vector3(.26f, .42f,
                .26f), "Lantern", new Color(.95f, .77f, .45f));
            // The four corner posts sit at ±0.15, just outside the 0.26-wide paper body.
            foreach (float x in new[] { -.15f, .15f })
            {
                foreach (float z in new[] { -.15f, .15f })
                {
                    Box(group, "灯籠の隅木", new Vector3(x, 0, z),
                        new Vector3(.028f, .47f, .028f), "Timber", Timber);
                }
            }
            foreach (float y in new[] { -.23f, .23f })
            {
                Box(group, "灯籠の枠", new Vector3(0, y, 0), new Vector3(.34f,
                    .045f, .34f), "Timber", Timber);
            }
            Box(group, "灯籠の吊り金具", new Vector3(0, .34f, 0),
                new Vector3(.025f, .2f, .025f), "Iron",
                new Color(.2f, .23f, .22f));
        }

        /// <summary>
        /// Unity's cylinder primitive is 2 units tall. The pot, with a y scale of 0.16, therefore
        /// spans 0 to 0.32, and the soil disc sits at 0.325, just above its rim.
        /// </summary>
        public static void Planter(Transform p, Vector3 pos, float scale = 1)
        {
            var group = Group(p, "軒先の鉢植え", pos);
            group.localScale = Vector3.one * scale;
            Round(group, "陶器の鉢", PrimitiveType.Cylinder, new Vector3(0,
                .16f, 0), new Vector3(.30f, .16f, .30f), "Pot",
                new Color(.43f, .34f, .27f));
            Round(group, "鉢の土", PrimitiveType.Cylinder, new Vector3(0, .325f,
                0), new Vector3(.265f, .012f, .265f), "Soil",
                new Color(.25f, .22f, .16f));
            Round(group, "常緑の葉", PrimitiveType.Sphere, new Vector3(0, .48f,
                0), new Vector3(.47f, .40f, .42f), "Leaf",
                new Color(.27f, .39f, .28f));
            Round(group, "常緑の葉", PrimitiveType.Sphere, new Vector3(.1f, .62f,
                .03f), new Vector3(.28f, .28f, .27f), "LeafLight",
                new Color(.35f, .45f, .3f));
        }

        /// <summary>
        /// Produces a front canopy. Its group is shifted by -depth/2, so the slab runs from the
        /// wall at z = 0 out to z = -depth.
        /// </summary>
        public static void Canopy(Transform p, float x, float y, float width,
            float depth)
        {
            var group = Group(p, "入口の片流れ庇", new Vector3(x, y, -depth * .5f));
            // Tilts the slab -9° about x so that it slopes along its depth.
            Box(group, "庇の瓦", Vector3.zero, new Vector3(width, .09f, depth),
                "Slate", new Color(.29f, .34f, .34f)).transform.localRotation
                = Quaternion.Euler(-9, 0, 0);
            Box(group, "庇の鼻隠し", new Vector3(0, -depth * .075f, -depth * .5f),
                new Vector3(width, .12f, .10f), "Timber", Timber);
            // Adds one bracket per side, inset 0.15 from the slab's edges. Each runs from low
            // under the back of the slab up to the front.
            foreach (float side in new[] { -1f, 1f })
            {
                Beam(group, "庇の持ち送り", new Vector3(side * (width * .5f - .15f),
                    -.29f, depth * .38f), new Vector3(side * (width * .5f - .15f),
                    -.05f, -depth * .3f), .065f, .065f);
            }
        }

        /// <summary>
        /// 寄棟の瓦面メッシュと、厚みのある軒・雨樋・棟を同一の規則で作る。
        /// </summary>
        public static void HipRoof(Transform parent, float width, float depth,
            float eave, float rise)
        {
            var roof = Group(parent, "統一瓦の寄棟屋根", Vector3.zero);
            // Always keeps the ridge on the group's local x axis. When depth exceeds width, the
            // group is turned 90° and the two values are swapped, so afterwards width is the
            // longer side.
            bool ridgeX = depth <= width;
            if (!ridgeX)
            {
                roof.localRotation = Quaternion.Euler(0, 90, 0);
                float exchange = depth;
                depth = width;
                width = exchange;
            }
            // c, d, e and f are the eave corners. g and h are the ridge ends, each inset depth/2
            // from its end so that the hips rise at 45° in plan. For width 6 and depth 4, g = (-1,
            // eave+rise, 0) and h = (1, eave+rise, 0). For a square roof, g and h coincide at the
            // center.
            var c = new Vector3(-width * .5f, eave, -depth * .5f);
            var d = new Vector3(width * .5f, eave, -depth * .5f);
            var e = new Vector3(width * .5f, eave, depth * .5f);
            var f = new Vector3(-width * .5f, eave, depth * .5f);
            var g = new Vector3(-(width - depth) * .5f, eave + rise, 0);
            var h = new Vector3((width - depth) * .5f, eave + rise, 0);
            var vertices = new System.Collections.Generic.List<Vector3>();
            var triangles = new System.Collections.Generic.List<int>();
            var uv = new System.Collections.Generic.List<Vector2>();
            // Adds three new vertices for every triangle. Since no vertex is shared,
            // RecalculateNormals gives each face a flat normal.
            void Tri(Vector3 u, Vector3 v, Vector3 s)
            {
                int start = vertices.Count;
                vertices.AddRange(new[] { u, v, s });
                triangles.AddRange(new[] { start, start + 1, start + 2 });
                var normal = Vector3.Cross(v - u, s - u);
                foreach (var point in new[] { u, v, s })
                {
                    // Projects UVs onto the plan. The hip ends, whose normals lean toward x, map
                    // (z, x), while the long slopes map (x, z), so the tile rows run along each
                    // face's eave.
                    uv.Add(Mathf.Abs(normal.x) > Mathf.Abs(normal.z)
                        ? new Vector2(point.z * .6f, point.x * .45f)
                        : new Vector2(point.x * .6f, point.z * .45f));
                }
            }
            // Six triangles: two for the front slope, one for the right hip, two for the back
            // slope and one for the left hip. They meet at the ridge line g–h.
            Tri(c, g, h); Tri(c, h, d); Tri(d, h, e);
            Tri(e, h, g); Tri(e, g, f); Tri(f, g, c);
            var mesh = new Mesh { name = "厚みのある寄棟の瓦面" };
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.SetUVs(0, uv);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            // The mesh is built in code, so it is also assigned to the InnMeshOwner component next
            // to the filter.
            var tile = new GameObject(mesh.name,
                typeof(MeshFilter), typeof(MeshRenderer), typeof(InnMeshOwner));
            tile.transform.SetParent(roof, false);
            tile.GetComponent<MeshFilter>().sharedMesh = mesh;
            tile.GetComponent<MeshRenderer>().sharedMaterial =
                InnComplexExterior.TileMaterial();
            tile.GetComponent<InnMeshOwner>().mesh = mesh;
            // For side -1 and then +1, this adds the fascia along the long eaves and the gable-end
            // eaves, a gutter set 0.01 outside the eave line, and rafter ends.
            foreach (float side in new[] { -1f, 1f })
            {
                Box(roof, "軒の厚み", new Vector3(0, eave - .075f, side * depth * .5f),
                    new Vector3(width, .16f, .13f), "Timber", Timber);
                Box(roof, "妻側の軒", new Vector3(side * width * .5f, eave - .075f, 0),
                    new Vector3(.13f, .16f, depth), "Timber", Timber);
                Box(roof, "雨樋", new Vector3(0, eave - .12f, side * (depth * .5f + .01f)),
                    new Vector3(width, .055f, .065f), "Iron", new Color(.25f, .29f, .28f));
                // Places rafters every 0.48, starting 0.28 in from the left end and stopping
                // before the last 0.15 on the right.
                for (float x = -width * .5f + .28f; x < width * .5f - .15f; x += .48f)
                {
                    Box(roof, "軒下の垂木", new Vector3(x, eave - .16f,
                        side * (depth * .5f - .12f)),
                        new Vector3(.045f, .065f, .30f), "Siding", Siding);
                }
            }
            var ridgeTile = new Color(.32f, .38f, .38f);
            // The 0.001 nudge on the x axis keeps the ridge direction from being zero when g
            // equals h on a square roof. A zero direction would leave Beam's LookRotation without
            // a direction to face.
            Beam(roof, "屋根の棟瓦", g + Vector3.up * .045f, h + Vector3.up * .045f
                + Vector3.right * .001f, .12f, .12f, "Ridge", ridgeTile);
            // Adds one hip-ridge cap from each eave corner up to the ridge end nearest to it.
            foreach (var (a, b) in new[] { (c, g), (d, h), (e, h), (f, g) })
            {
                Beam(roof, "隅棟の押さえ", a + Vector3.up * .035f,
                    b + Vector3.up * .035f, .075f, .075f, "Ridge", ridgeTile);
            }
        }
    }
}
