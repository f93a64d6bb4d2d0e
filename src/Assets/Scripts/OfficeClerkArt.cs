/*
 * Builds a seated clerk figure at run time as a tree of GameObjects under one root, with every
 * curved part generated as a mesh rather than taken from primitives. The generators (Loft,
 * Ellipsoid, Tube, Lock, HairCap, EyeWhite) fill vertex and index lists and hand them to Build,
 * which adds normals and bounds. MeshPart wraps each mesh in a colored GameObject and passes the
 * mesh to the OfficeClerkMotion component through Own. Create assembles body, legs, arms, hands
 * and head, stores the transforms it later needs in that component's fields, and calls
 * Initialize(variant) only after all of them are set.
 */
using System.Collections.Generic;
using MountainInn;
using UnityEngine;

namespace DralaRo
{
    // A seated paper doll. Everything grows from shared-vertex meshes, loft rings and smooth tubes
    // instead of visible primitive edges.
    public static class OfficeClerkArt
    {
        /// <summary>
        /// Each color also serves as its material key, because Mat and Box build the key from the
        /// color's hex value, so parts that share a color share a key.
        /// </summary>
        static readonly Color Navy = new Color(.16f, .25f, .29f), NavyLight = new Color(.22f, .32f, .35f);
        static readonly Color Ivory = new Color(.91f, .88f, .77f), Skin = new Color(.87f, .66f, .49f);
        static readonly Color SkinLight = new Color(.94f, .76f, .59f), Hair = new Color(.25f, .145f, .095f);
        static readonly Color HairLight = new Color(.36f, .215f, .14f), Ink = new Color(.135f, .105f, .085f);
        static readonly Color Shoe = new Color(.22f, .18f, .15f), Gold = new Color(.66f, .49f, .25f);

        /// <summary>
        /// The key uses ToHtmlStringRGB, so alpha is ignored and two colors that round to the same
        /// RRGGBB map to the same key.
        /// </summary>
        static Material Mat(Color c)
        { return InnArt.Mat("OfficeClerk" + ColorUtility.ToHtmlStringRGB(c), c); }

        /// <summary>
        /// SetParent with worldPositionStays false makes the local position relative to the parent,
        /// so a group sits exactly at the given offset from its parent.
        /// </summary>
        static Transform Group(Transform parent, string name, Vector3 at)
        { var g = new GameObject(name).transform; g.SetParent(parent, false); g.localPosition = at; return g; }

        /// <summary>
        /// The part stays at its parent's origin. Callers either bake the offset into the vertices
        /// or move the object afterwards, as Oval does.
        /// </summary>
        static GameObject MeshPart(Transform parent, string name, Mesh mesh, Color color, OfficeClerkMotion owner)
        {
            var g = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            g.transform.SetParent(parent, false);
            g.GetComponent<MeshFilter>().sharedMesh = mesh;
            g.GetComponent<MeshRenderer>().sharedMaterial = Mat(color);
            owner.Own(mesh);
            return g;
        }

        /// <summary>
        /// Everything goes into a single submesh. Because rings share vertices, RecalculateNormals
        /// averages across neighboring faces, which gives smooth shading with no hard seams.
        /// </summary>
        static Mesh Build(string name, List<Vector3> vertices, List<int> triangles)
        {
            var m = new Mesh { name = name };
            m.SetVertices(vertices);
            m.SetTriangles(triangles, 0);
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// The two triangles are a-b-c and a-c-d, so a, b, c, d must run around the quad in one
        /// direction, and that direction decides which side faces out.
        /// </summary>
        static void Quad(List<int> indices, int a, int b, int c, int d)
        { indices.AddRange(new[] { a, b, c, a, c, d }); }

        // Rings are height, width, depth and center-z. They are connected into one continuous mesh.
        static Mesh Loft(string name, Vector4[] rings, int sides = 32)
        {
            // Vertex index equals ring * sides + side. For example, with 32 sides, ring 2 side 5
            // is index 69.
            var v = new List<Vector3>(); var t = new List<int>();
            for (int r = 0; r < rings.Length; r++)
                for (int s = 0; s < sides; s++)
                {
                    // Width and depth act as radii along x and z. Side 0 lies at +z, the front,
                    // and side sides/4 lies at +x, with the ring shifted along z by its center
                    // value.
                    float a = s * Mathf.PI * 2 / sides; var ring = rings[r];
                    v.Add(new Vector3(Mathf.Sin(a) * ring.y, ring.x, Mathf.Cos(a) * ring.z + ring.w));
                }
            // The modulo joins the last column back to the first. With 32 sides, column 31
            // connects to column 0, so the ring closes.
            for (int r = 0; r < rings.Length - 1; r++)
                for (int s = 0; s < sides; s++)
                    Quad(t, r * sides + s, r * sides + (s + 1) % sides, (r + 1) * sides + (s + 1) % sides, (r + 1) * sides + s);
            // Two center vertices cap the ends as triangle fans: one on the first ring's height
            // and center z, one on the last ring's. The two fans list their ring indices in
            // opposite order so that both caps face away from the body.
            int bottom = v.Count; v.Add(new Vector3(0, rings[0].x, rings[0].w));
            int top = v.Count; v.Add(new Vector3(0, rings[rings.Length - 1].x, rings[rings.Length - 1].w));
            for (int s = 0; s < sides; s++)
            {
                t.AddRange(new[] { bottom, (s + 1) % sides, s,
                    top, (rings.Length - 1) * sides + s, (rings.Length - 1) * sides + (s + 1) % sides });
            }
            return Build(name, v, t);
        }

        static Mesh Ellipsoid(string name, Vector3 radius, int rings = 14, int sides = 28)
        {
            // Builds rings + 1 latitude rings running from the bottom pole to the top pole and
            // lofts them, so the ellipsoid is centered on the local origin.
            var list = new Vector4[rings + 1];
            for (int r = 0; r <= rings; r++)
            {
                // As a goes from 0 to π, the height runs from -radius.y to +radius.y. The ring
                // scale sin(a) is clamped to .002 so the pole rings keep a tiny size instead of
                // collapsing. With 14 rings, r = 7 gives a = π/2, height 0 and full width.
                float a = Mathf.PI * r / rings, w = Mathf.Max(.002f, Mathf.Sin(a));
                list[r] = new Vector4(-Mathf.Cos(a) * radius.y, w * radius.x, w * radius.z, 0);
            }
            return Loft(name, list, sides);
        }

        /// <summary>
        /// Each call builds a new mesh, even for equal radii. The name is used for both the mesh
        /// and the object.
        /// </summary>
        static GameObject Oval(Transform parent, string name, Vector3 at, Vector3 radius, Color color, OfficeClerkMotion owner)
        {
            var go = MeshPart(parent, name, Ellipsoid(name, radius), color, owner);
            go.transform.localPosition = at;
            return go;
        }

        /// <summary>
        /// Box uses InnArt.Box with the same key scheme as Mat. It takes no owner, so nothing from
        /// it is passed to Own.
        /// </summary>
        static GameObject Box(Transform parent, string name, Vector3 at, Vector3 size, Color color)
        { return InnArt.Box(parent, name, at, size, "OfficeClerk" + ColorUtility.ToHtmlStringRGB(color), color); }

        /// <summary>
        /// Sweeps a ring around each point of a polyline. The radius array needs at least as many
        /// entries as there are points. Depth scales one cross-section axis, so below 1 the tube
        /// turns oval, as with the fingers at .82.
        /// </summary>
        static Mesh Tube(string name, Vector3[] points, float[] radius, float depth = 1, int sides = 10)
        {
            var v = new List<Vector3>(); var t = new List<int>();
            for (int p = 0; p < points.Length; p++)
            {
                // The tangent is a central difference of the two neighbors, clamped at the ends.
                // With four points, p = 0 uses points[1] - points[0] and p = 1 uses points[2] -
                // points[0]. If the two neighbors coincide, the normalized tangent becomes zero
                // and that ring shrinks to a point.
                var direction = (points[Mathf.Min(p + 1, points.Length - 1)] - points[Mathf.Max(0, p - 1)]).normalized;
                // Crossing with forward fails when the tangent is nearly parallel to it, so up is
                // used instead once |dot| reaches .88. The frame is chosen independently at each
                // point.
                var side = Vector3.Cross(Mathf.Abs(Vector3.Dot(direction, Vector3.forward)) < .88f ? Vector3.forward : Vector3.up, direction).normalized;
                var normal = Vector3.Cross(direction, side).normalized;
                for (int s = 0; s < sides; s++)
                {
                    float a = s * Mathf.PI * 2 / sides;
                    // The cosine term runs along side and the sine term along normal scaled by
                    // depth, giving an ellipse of radius[p] by radius[p] * depth.
                    v.Add(points[p] + (side * Mathf.Cos(a) + normal * Mathf.Sin(a) * depth) * radius[p]);
                }
            }
            // Uses the same index layout and wraparound as Loft, with one ring per point.
            for (int p = 0; p < points.Length - 1; p++)
                for (int s = 0; s < sides; s++)
                    Quad(t, p * sides + s, p * sides + (s + 1) % sides, (p + 1) * sides + (s + 1) % sides, (p + 1) * sides + s);
            // The end caps center on the first and last points, so each end is a flat disc through
            // the path's end.
            int bottom = v.Count; v.Add(points[0]);
            int top = v.Count; v.Add(points[points.Length - 1]);
            for (int s = 0; s < sides; s++)
            {
                t.AddRange(new[] { bottom, (s + 1) % sides, s,
                    top, (points.Length - 1) * sides + s, (points.Length - 1) * sides + (s + 1) % sides });
            }
            return Build(name, v, t);
        }

        /// <summary>
        /// A constant-radius, round, 10-sided Tube. With two points, such as the pencil, it is a
        /// straight cylinder.
        /// </summary>
        static void Curve(Transform parent, string name, Vector3[] points, float radius, Color color, OfficeClerkMotion owner)
        {
            var radii = new float[points.Length];
            for (int i = 0; i < radii.Length; i++) radii[i] = radius;
            MeshPart(parent, name, Tube(name, points, radii, 1, 10), color, owner);
        }

        /// <summary>
        /// A grid of 15 rows by 40 columns on a slightly offset ellipsoid. Row 0 sits just below
        /// the top pole, and each column runs down to its own polar limit, so the lower edge
        /// follows a curved hairline and stays open.
        /// </summary>
        static Mesh HairCap()
        {
            var v = new List<Vector3>(); var t = new List<int>();
            for (int row = 0; row <= 14; row++)
                for (int column = 0; column < 40; column++)
                {
                    float angle = column * Mathf.PI * 2 / 40;
                    // front is 1 at angle 0 (+z, the face side) and 0 at the back.
                    float front = (Mathf.Cos(angle) + 1) * .5f;
                    // The temple line is rich at both sides and never rises over the crown.
                    float limit = Mathf.Lerp(2.31f, 1.16f, Mathf.Pow(front, 2.4f));
                    // The limit is 2.31 rad at the back and 1.16 at the front. The power 2.4 keeps
                    // it near the back value for most of the way around: at the sides (angle π/2,
                    // front .5) it is about 2.31 - .189 * 1.15 ≈ 2.09. Theta then runs linearly
                    // from .012 down to that limit across the rows.
                    float theta = Mathf.Lerp(.012f, limit, row / 14f);
                    v.Add(new Vector3(Mathf.Sin(angle) * Mathf.Sin(theta) * .238f,
                        Mathf.Cos(theta) * .248f + .018f, Mathf.Cos(angle) * Mathf.Sin(theta) * .226f + .002f));
                }
            for (int row = 0; row < 14; row++)
                for (int column = 0; column < 40; column++)
                    Quad(t, row * 40 + column, (row + 1) * 40 + column, (row + 1) * 40 + (column + 1) % 40, row * 40 + (column + 1) % 40);
            // Row 0 stops at theta .012, which leaves a small hole at the top. This crown vertex,
            // slightly above the row-0 ring, closes it with a fan over indices 0 to 39.
            int crown = v.Count; v.Add(new Vector3(0, .267f, .002f));
            for (int column = 0; column < 40; column++) t.AddRange(new[] { crown, column, (column + 1) % 40 });
            return Build("耳と額の輪郭に沿うまとめ髪", v, t);
        }

        /// <summary>
        /// A ribbon with three vertices per center: one edge, a middle lifted .018 along +z, and
        /// the other edge. Across is perpendicular to the tangent only within the xy plane, because
        /// the tangent's z is dropped, so the width is laid out in xy.
        /// </summary>
        static Mesh Lock(string name, Vector3[] centers, float[] widths)
        {
            var v = new List<Vector3>(); var t = new List<int>();
            for (int s = 0; s < centers.Length; s++)
            {
                // Uses the same clamped central-difference tangent as Tube.
                var along = (centers[Mathf.Min(s + 1, centers.Length - 1)] - centers[Mathf.Max(0, s - 1)]).normalized;
                var across = new Vector3(along.y, -along.x, 0).normalized;
                v.Add(centers[s] - across * widths[s]);
                v.Add(centers[s] + Vector3.forward * .018f);
                v.Add(centers[s] + across * widths[s]);
            }
            for (int s = 0; s < centers.Length - 1; s++)
                for (int edge = 0; edge < 2; edge++)
                {
                    // a and b lie in one vertex column at consecutive centers, and c and d in the
                    // next column, so each step has two quads: edge-to-middle and middle-to-edge.
                    int a = s * 3 + edge, b = (s + 1) * 3 + edge, c = b + 1, d = a + 1;
                    // The winding is checked per quad against +z and reversed when the a-b-c
                    // triangle points the other way. This keeps every quad oriented the same way
                    // relative to +z, whichever direction the centers run.
                    if (Vector3.Cross(v[b] - v[a], v[c] - v[a]).z < 0) Quad(t, a, d, c, b);
                    else Quad(t, a, b, c, d);
                }
            return Build(name, v, t);
        }

        // The whole eye is one clear white crescent/ball.
        static Mesh EyeWhite(string name)
        {
            // The center vertex sits .011 forward of the flat rim, so the fan bulges slightly
            // instead of lying flat.
            var v = new List<Vector3> { new Vector3(0, 0, .011f) }; var t = new List<int>();
            for (int i = 0; i < 24; i++)
            {
                float angle = i * Mathf.PI * 2 / 24;
                float x = Mathf.Cos(angle) * .044f;
                // The upper half reaches .028 high and the lower half only .028 * .76 ≈ .021,
                // which makes the outline flatter underneath.
                float y = Mathf.Sin(angle) * .028f * (Mathf.Sin(angle) > 0 ? 1 : .76f);
                v.Add(new Vector3(x, y, 0));
            }
            // Rim vertices start at index 1 because 0 is the center. (i + 1) % 24 + 1 wraps the
            // last rim vertex back to 1.
            for (int i = 0; i < 24; i++) t.AddRange(new[] { 0, i + 1, (i + 1) % 24 + 1 });
            return Build(name, v, t);
        }

        /// <summary>
        /// A negative side builds the left hand and any other value the right. The group is created
        /// at the parent origin and gets no pose here.
        /// </summary>
        static Transform Hand(Transform parent, int side, OfficeClerkMotion owner)
        {
            var hand = Group(parent, side < 0 ? "紙を押さえる左手" : "ペンを持つ右手", Vector3.zero);
            Oval(hand, "手の甲", new Vector3(0, -.006f, .053f), new Vector3(.044f, .027f, .061f), SkinLight, owner);
            for (int i = 0; i < 4; i++)
            {
                // For i = 0 to 3, the finger x positions are -.0285, -.0095, .0095 and .0285, and
                // each finger's length comes from the inline table.
                float x = (i - 1.5f) * .019f, length = new[] { .057f, .075f, .07f, .052f }[i];
                // Left fingers reach forward and droop downward. Right fingers curve up and then
                // back, with the last point at z .11 behind the .131 before it. Finger 0 alone is
                // raised higher.
                var finger = side < 0
                    ? new[] { new Vector3(x, -.009f, .089f), new Vector3(x, -.015f, .106f + length * .3f), new Vector3(x, -.022f, .089f + length), new Vector3(x, -.019f, .095f + length) }
                    : new[] { new Vector3(x, -.009f, .087f), new Vector3(x, i == 0 ? .012f : -.006f, .118f), new Vector3(x, i == 0 ? -.007f : -.026f, .131f), new Vector3(x, -.028f, .11f) };
                // There are four tapering radii for the four points. A depth of .82 flattens each
                // finger's cross section.
                MeshPart(hand, "指 " + i, Tube("なだらかに曲がった指", finger, new float[] { .0115f, .011f, .009f, .004f }, .82f, 8), SkinLight, owner);
            }
            // The thumb mirrors in x, sitting at +x on the left hand and -x on the right.
            var thumb = side < 0
                ? new[] { new Vector3(.037f, -.005f, .025f), new Vector3(.057f, -.012f, .062f), new Vector3(.045f, -.019f, .089f) }
                : new[] { new Vector3(-.037f, -.005f, .025f), new Vector3(-.047f, -.002f, .068f), new Vector3(-.019f, .006f, .105f) };
            MeshPart(hand, "向かい合う親指", Tube("親指", thumb, new float[] { .015f, .013f, .006f }, .9f, 10), Skin, owner);
            if (side > 0)
            {
                // The shaft ends at exactly the point where the lead starts, (-.018, -.021, .131),
                // so the two tubes meet without a gap.
                Curve(hand, "持っている鉛筆", new[] { new Vector3(-.018f, .088f, -.004f), new Vector3(-.018f, -.021f, .131f) }, .0055f, Gold, owner);
                Curve(hand, "紙に触れる鉛筆の芯", new[] { new Vector3(-.018f, -.021f, .131f), new Vector3(-.018f, -.03f, .142f) }, .003f, Ink, owner);
                Box(hand, "鉛筆の金具", new Vector3(-.018f, .075f, .012f), new Vector3(.013f, .012f, .015f), Gold);
            }
            return hand;
        }

        /// <summary>
        /// variant is not used while building. It only goes to Initialize at the end.
        /// </summary>
        public static GameObject Create(int variant = 1)
        {
            var root = new GameObject("事務室専用の旅館スタッフ");
            var clerk = root.AddComponent<OfficeClerkMotion>();
            var rt = root.transform;
            // Parts parented to Torso move with it. The skirt, legs, arms and hands hang from the
            // root and do not.
            clerk.Torso = Group(rt, "呼吸する上半身", Vector3.zero);

            // A continuous fitted cardigan and soft skirt: one sculpted mass, not stacked bands.
            var body = new[] { new Vector4(.54f, .175f, .12f, 0), new Vector4(.63f, .185f, .127f, 0), new Vector4(.73f, .153f, .112f, .007f),
                new Vector4(.87f, .19f, .14f, .01f), new Vector4(.99f, .216f, .138f, .012f), new Vector4(1.055f, .225f, .111f, .008f), new Vector4(1.105f, .124f, .082f, .009f) };
            MeshPart(clerk.Torso, "肩と腰をつなぐカーディガン", Loft("縫い目のない上衣", body), Navy, clerk);
            // The ring centers move from z .18 at the lowest ring back to 0 at the top, so the
            // skirt slopes forward over the lap.
            MeshPart(rt, "椅子に沿った紺のスカート", Loft("座って広がる裾", new[] { new Vector4(.44f, .195f, .2f, .18f), new Vector4(.5f, .205f, .235f, .17f),
                new Vector4(.58f, .183f, .147f, .055f), new Vector4(.63f, .173f, .121f, 0) }), Navy, clerk);

            // The ivory blouse is also one smooth front sheet behind the cardigan openings.
            MeshPart(clerk.Torso, "前身頃の生成りブラウス", Lock("自然なブラウスのふくらみ",
                new[] { new Vector3(0, .64f, .13f), new Vector3(0, .77f, .147f), new Vector3(0, .92f, .157f), new Vector3(0, 1.055f, .123f), new Vector3(0, 1.105f, .085f) },
                new[] { .068f, .071f, .087f, .111f, .069f }), Ivory, clerk);
            MeshPart(clerk.Torso, "首", Loft("首の曲面", new[] { new Vector4(1.065f, .066f, .062f, 0), new Vector4(1.18f, .064f, .059f, -.012f), new Vector4(1.235f, .077f, .067f, -.008f) }, 24), Skin, clerk);
            // The loop runs only for side -1 and 1. Multiplying x by side mirrors every part
            // across the two halves.
            for (int side = -1; side <= 1; side += 2)
            {
                MeshPart(clerk.Torso, "折り返した襟", Lock("シャツの襟", new[] {
                    new Vector3(side * .036f, 1.155f, .061f), new Vector3(side * .095f, 1.095f, .118f), new Vector3(side * .065f, 1.035f, .146f) },
                    new[] { .03f, .035f, .006f }), new Color(.97f, .945f, .86f), clerk);
                Curve(clerk.Torso, "カーディガンの前立て", new[] { new Vector3(side * .116f, 1.055f, .125f), new Vector3(side * .083f, .91f, .157f),
                    new Vector3(side * .07f, .74f, .147f), new Vector3(side * .068f, .65f, .13f) }, .008f, NavyLight, clerk);
                Oval(root.transform, "靴下のふくらはぎ", new Vector3(side * .105f, .255f, .36f), new Vector3(.07f, .215f, .078f), new Color(.34f, .33f, .31f), clerk);
                Oval(root.transform, "膝", new Vector3(side * .105f, .477f, .315f), new Vector3(.083f, .077f, .113f), Navy, clerk);
                Oval(root.transform, "丸いつま先の仕事靴", new Vector3(side * .105f, .062f, .438f), new Vector3(.087f, .064f, .16f), Shoe, clerk);
                Box(root.transform, "靴の薄い底", new Vector3(side * .105f, .018f, .438f), new Vector3(.16f, .026f, .28f), Ink);
                Oval(root.transform, "足首", new Vector3(side * .105f, .095f, .354f), new Vector3(.06f, .064f, .061f), new Color(.34f,.33f,.31f), clerk);

                // The arm lofts run from height 0 to 1 along local y and are left at the root
                // origin. Create does not place them; it only stores their transforms in the
                // clerk's fields.
                var upper = MeshPart(root.transform, side < 0 ? "左の上腕" : "右の上腕", Loft("丸い肩から肘への袖", new[] {
                    new Vector4(0, .07f, .072f, 0), new Vector4(.12f, .078f, .077f, 0), new Vector4(.78f, .063f, .063f, 0), new Vector4(1, .058f, .057f, 0) }, 20), Navy, clerk).transform;
                var lower = MeshPart(root.transform, side < 0 ? "左の前腕" : "右の前腕", Loft("肘から手首への袖", new[] {
                    new Vector4(0, .06f, .06f, 0), new Vector4(.2f, .064f, .062f, 0), new Vector4(.8f, .048f, .049f, 0), new Vector4(1, .043f, .044f, 0) }, 20), NavyLight, clerk).transform;
                var cuff = MeshPart(root.transform, "生成りの袖口", Loft("袖口", new[] { new Vector4(0, .046f, .045f, 0), new Vector4(1, .045f, .043f, 0) }, 20), Ivory, clerk).transform;
                var hand = Hand(root.transform, side, clerk);
                if (side < 0) { clerk.LeftUpper = upper; clerk.LeftLower = lower; clerk.LeftCuff = cuff; clerk.LeftHand = hand; }
                else { clerk.RightUpper = upper; clerk.RightLower = lower; clerk.RightCuff = cuff; clerk.RightHand = hand; }
            }

            // Places four buttons at y .72, .803, .886 and .969.
            for (int i = 0; i < 4; i++)
                Oval(clerk.Torso, "ブラウスの小さなボタン", new Vector3(0, .72f + i * .083f, .165f), new Vector3(.008f, .008f, .003f), Gold, clerk);
            // The tag group is turned -15° about y, and its three boxes are offset along the
            // group's own z so they stack in front of one another.
            var name = Group(clerk.Torso, "胸元の名札", new Vector3(-.156f, .975f, .118f));
            name.localRotation = Quaternion.Euler(0, -15, 0);
            Box(name, "名札の縁", Vector3.zero, new Vector3(.076f, .046f, .009f), Gold);
            Box(name, "名札の紙", new Vector3(0, 0, .006f), new Vector3(.066f, .035f, .005f), Ivory);
            Box(name, "名前の罫線", new Vector3(.005f, -.003f, .01f), new Vector3(.04f, .004f, .002f), Navy);

            // Head parts use coordinates relative to this group, which sits 1.385 up on Torso, so
            // the whole head moves with both the head and the torso.
            clerk.Head = Group(clerk.Torso, "表情と視線の頭", new Vector3(0, 1.385f, .024f));
            // The rings rise from -.224 to .234 and are narrow at both ends, so the loft closes
            // into a rounded head. Center z drifts from +.006 to -.015 to shape the profile.
            var face = new[] {
                new Vector4(-.224f, .018f, .035f, .003f), new Vector4(-.204f, .087f, .105f, .006f), new Vector4(-.159f, .147f, .154f, .008f),
                new Vector4(-.087f, .199f, .184f, .006f), new Vector4(.005f, .217f, .198f, 0), new Vector4(.09f, .211f, .193f, -.005f),
                new Vector4(.165f, .175f, .165f, -.008f), new Vector4(.213f, .117f, .115f, -.012f), new Vector4(.234f, .012f, .02f, -.015f) };
            MeshPart(clerk.Head, "頬と顎のある顔", Loft("頬と顎の連続曲面", face, 40), SkinLight, clerk);
            MeshPart(clerk.Head, "後頭部を包むまとめ髪", HairCap(), Hair, clerk);
            Oval(clerk.Head, "後ろに結んだ髪", new Vector3(0, .008f, -.221f), new Vector3(.126f, .123f, .084f), Hair, clerk);
            Curve(clerk.Head, "お団子の流れる毛束", new[] { new Vector3(-.085f, .075f, -.254f), new Vector3(-.026f, .106f, -.283f),
                new Vector3(.06f, .076f, -.286f), new Vector3(.097f, .008f, -.263f) }, .014f, HairLight, clerk);
            MeshPart(clerk.Head, "斜めに流れる前髪", Lock("分け目から流れる前髪", new[] { new Vector3(-.105f, .19f, .127f), new Vector3(-.044f, .151f, .182f),
                new Vector3(.035f, .105f, .208f), new Vector3(.11f, .074f, .197f), new Vector3(.166f, .018f, .152f) }, new[] { .05f, .058f, .058f, .043f, .005f }), Hair, clerk);
            MeshPart(clerk.Head, "左の柔らかい前髪", Lock("左の前髪", new[] { new Vector3(-.16f, .14f, .125f), new Vector3(-.158f, .079f, .162f),
                new Vector3(-.169f, .008f, .148f) }, new[] { .038f, .033f, .004f }), HairLight, clerk);
            for (int side = -1; side <= 1; side += 2)
            {
                Oval(clerk.Head, "耳", new Vector3(side * .214f, -.034f, -.001f), new Vector3(.035f, .057f, .038f), Skin, clerk);
                MeshPart(clerk.Head, "耳に沿う後れ毛", Lock("頬に沿う髪", new[] { new Vector3(side * .188f, .086f, .099f), new Vector3(side * .205f, .009f, .085f),
                    new Vector3(side * .19f, -.093f, .056f) }, new[] { .029f, .023f, .004f }), Hair, clerk);
                float x = side * .087f;
                // Each eye sits at x ±.087 and is turned side * 22° about y so it follows the
                // curve of the face.
                var eye = Group(clerk.Head, "まばたきする目", new Vector3(x, .022f, .178f)); eye.localRotation = Quaternion.Euler(0, side * 22f, 0);
                MeshPart(eye, "白目の曲面", EyeWhite("まぶたに沿う白目"), new Color(.98f,.955f,.89f), clerk);
                // The stored pupil transform is the iris oval. The dark dot and the highlight are
                // its children, so moving it carries both along.
                var pupil = Oval(eye, "茶色の虹彩", new Vector3(0,-.004f,.014f), new Vector3(.019f,.023f,.007f), new Color(.32f,.205f,.13f), clerk).transform;
                Oval(pupil, "瞳孔", new Vector3(0,.002f,.007f), new Vector3(.0095f,.014f,.003f), Ink, clerk);
                Oval(pupil, "瞳の小さな光", new Vector3(-.006f,.008f,.01f), new Vector3(.0047f,.0053f,.002f), new Color(.99f,.97f,.91f), clerk);
                Curve(eye, "上まぶた", new[] { new Vector3(-.043f, .001f, .002f), new Vector3(-.022f, .022f, .009f), new Vector3(.012f, .027f, .01f), new Vector3(.041f, .006f, .002f) }, .0045f, Ink, clerk);
                // The brows hang from the head rather than the eye group, so they do not take the
                // eye's rotation.
                Curve(clerk.Head, "自然な眉", new[] { new Vector3(side*.051f,.078f,.19f), new Vector3(side*.087f,.088f,.185f), new Vector3(side*.123f,.078f,.167f) }, .0065f, Hair, clerk);
                if (side < 0) { clerk.LeftEye = eye; clerk.LeftPupil = pupil; } else { clerk.RightEye = eye; clerk.RightPupil = pupil; }
            }
            Oval(clerk.Head, "小さな鼻", new Vector3(0,-.038f,.197f), new Vector3(.021f,.027f,.021f), SkinLight, clerk);
            Curve(clerk.Head, "穏やかな口元", new[] { new Vector3(-.032f,-.107f,.175f), new Vector3(0,-.116f,.186f), new Vector3(.032f,-.107f,.175f) }, .0045f, new Color(.48f,.255f,.18f), clerk);
            Curve(clerk.Head, "髪留め", new[] { new Vector3(.192f,.11f,.063f), new Vector3(.211f,.055f,.065f) }, .007f, Gold, clerk);
            // Initialize runs last so every field assigned above is already set when it is called.
            clerk.Initialize(variant);
            return root;
        }
    }
}
