/*
 * Builds the scene object for a solar array lot out of boxes and beams. Create sizes the lot from
 * the building's definition and turns an inner group so its local -z edge faces the entrance. In
 * that frame it lays out gravel and paths, a grid of tilted modules, three inverters, a
 * substation, a fence and a sign. Module adds one module's frame, cells and supports, and every
 * module's cell renderer shares the single mesh from CellSurface, which the root keeps through an
 * InnMeshOwner. Fence rings the lot and leaves a gap at the entrance, and the helpers pass through
 * to OnsenStyle with a material key built from each colour.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace DralaRo {
    // Surface PV array plot. Every module reuses one shared mesh for its cells.
    public static class SolarArrayArt {
        static Transform Group(Transform p, string name, Vector3 at) { return OnsenStyle.Group(p, name, at); }
        /// <summary>
        /// Material keys are "Solar" plus the colour's hex, so boxes of one colour ask for the same
        /// key; Beam follows the same rule and passes its width as both cross-section sizes.
        /// </summary>
        static GameObject Box(Transform p, string name, Vector3 at, Vector3 size, Color color) {
            return OnsenStyle.Box(p, name,
                at, size, "Solar" + ColorUtility.ToHtmlStringRGB(color), color);
        }
        static void Beam(Transform p, string name, Vector3 a, Vector3 b, float width, Color color) {
            OnsenStyle.Beam(p, name, a, b, width, width,
                "Solar" + ColorUtility.ToHtmlStringRGB(color), color);
        }

        public static GameObject Create(Building building, Vector3 entrance, TMP_FontAsset font = null) {
            BuildingDef d = StudyRules.Def(building.kind);
            // Lot size in world units, shrunk by .3 so the art sits .15 in from each edge of the
            // lot.
            float w = d.w * StudyRules.CellSize - .3f, dz = d.h * StudyRules.CellSize - .3f;
            GameObject root = new GameObject(d.name);
            // Turn the facility toward the side of the lot that holds the entrance; when it
            // faces sideways, the lot's width and depth swap.
            Vector3 outward = Mathf.Abs(entrance.x) / (w * .5f)
                > Mathf.Abs(entrance.z) / (dz * .5f)
                ? new Vector3(Mathf.Sign(entrance.x), 0, 0)
                : new Vector3(0, 0, Mathf.Sign(entrance.z));
            if (outward.sqrMagnitude < .1f) outward = Vector3.back;
            Transform art = Group(root.transform, "保守入口へ向けた太陽光設備", Vector3.zero);
            // LookRotation(-outward) points the group's +z away from the entrance, so its local -z
            // edge is the entrance side; every z position in Create, Module and Fence is laid out
            // in that frame.
            art.localRotation = Quaternion.LookRotation(-outward);
            // Example: with w=6, dz=4 and the entrance at (3.2,0,.5), 3.2/3≈1.07 beats .5/2=.25,
            // so the lot faces +x and the group then treats 4 as its width and 6 as its depth.
            if (outward.x != 0) {
                float swap = dz; dz = w; w = swap;
            }
            // The entrance is expressed in the group's frame and only its x is kept. It is clamped
            // .72 inside each side edge, so the 1.25-wide gate pad stays on the gravel; for w=6
            // the range is -2.28 to 2.28.
            float entranceX = Mathf.Clamp(
                (Quaternion.Inverse(art.localRotation) * entrance).x,
                -w * .5f + .72f, w * .5f - .72f);
            // Marker group at the entrance itself, outside the rotated group, given the same
            // facing.
            Group(root.transform, "街施設の共通入口", entrance).localRotation = art.localRotation;
            Box(art, "パネル敷地の砕石地盤", new Vector3(0, -.025f, 0),
                new Vector3(w, .18f, dz), Gravel);
            // Entrance edge of the lot in the group frame, .1 in from the gravel's -z edge; the
            // path, gate pad, module rows and sign are all placed from it.
            float entranceZ = -dz * .5f + .1f;
            Box(art, "正門から続く保守通路", new Vector3(0, .084f, entranceZ + .6f), new Vector3(w - .36f, .035f, 1.06f),
                new Color(.66f, .65f, .55f));
            Box(art, "街路と接続する保守入口", new Vector3(entranceX, .095f, entranceZ + .1f),
                new Vector3(1.25f, .035f, .38f), OnsenStyle.Stone);

            // One shared cell mesh is reused by every module in this lot; the modules stand in
            // regularly spaced rows and columns behind the service path.
            Mesh cells = CellSurface();
            // The root component keeps the one mesh that every module renderer references.
            root.AddComponent<InnMeshOwner>().mesh = cells;
            // Columns and rows follow the module pitch, 1.98 across and 2.05 deep, and are never
            // fewer than two. Example: w=9.7 gives floor(8.6/1.98)=4 columns at x=-2.97, -.99, .99
            // and 2.97, and dz=9.7 gives floor(7.1/2.05)=3 rows.
            int columns = Mathf.Max(2, Mathf.FloorToInt((w - 1.1f) / 1.98f));
            int rows = Mathf.Max(2, Mathf.FloorToInt((dz - 2.6f) / 2.05f));
            // The first row stands 2.17 behind the entrance edge, past the service path, which
            // ends at entranceZ+1.13.
            float firstZ = entranceZ + 2.17f;
            for (int r = 0; r < rows; r++) for (int c = 0; c < columns; c++) {
                float x = (c - (columns - 1) * .5f) * 1.98f;
                float z = firstZ + r * 2.05f;
                Module(art, cells, new Vector3(x, 1.02f, z), r, c);
            }

            // Three inverters and a small substation stand along the back of the lot.
            float serviceZ = dz * .5f - .67f;
            // Inverters stand at x=-1.13, 0 and 1.13, .67 in from the far edge. Their door seam,
            // slits and status lamp sit on the -z face, toward the modules, and each cable runs
            // from .31 to .95 in front of its cabinet.
            for (int i = 0; i < 3; i++) {
                float x = -1.13f + i * 1.13f;
                Transform inv = Group(art, "背面のパワーコンディショナ" + i, new Vector3(x, 0, serviceZ));
                Box(inv, "パワコンのコンクリート台", new Vector3(0, .19f, 0), new Vector3(.88f, .19f, .76f), OnsenStyle.Stone);
                Box(inv, "電力変換器の金属筐体", new Vector3(0, .86f, 0), new Vector3(.70f, 1.19f, .54f), Cabinet);
                Box(inv, "保守扉の目地", new Vector3(0, .86f, -.278f), new Vector3(.018f, .99f, .013f), Steel);
                for (int slit = 0; slit < 4; slit++)
                    Box(inv, "放熱用の横スリット", new Vector3(0, .55f + slit * .09f, -.286f),
                        new Vector3(.47f, .022f, .013f), DarkSteel);
                Box(inv, "変換器の状態表示", new Vector3(.17f, 1.17f, -.287f),
                    new Vector3(.10f, .055f, .015f), OnsenStyle.Indigo);
                Beam(art, "列から変換器へのケーブル管", new Vector3(x, .18f, serviceZ - .31f),
                    new Vector3(x, .18f, serviceZ - .95f), .052f, DarkSteel);
            }
            // The substation sits 1.05 in from the +x edge and .15 nearer the modules than the
            // inverter row.
            float mainX = w * .5f - 1.05f;
            Transform main = Group(art, "小型の受変電設備", new Vector3(mainX, 0, serviceZ - .15f));
            Box(main, "受変電設備の基礎", new Vector3(0, .19f, 0), new Vector3(1.23f, .22f, 1.06f), OnsenStyle.Stone);
            Box(main, "受変電設備の本体", new Vector3(0, .98f, 0), new Vector3(1.03f, 1.36f, 0.83f), Steel);
            Box(main, "施錠した受変電扉", new Vector3(0, .96f, -.427f), new Vector3(.89f, 1.16f, .027f), Cabinet);
            Box(main, "感電注意の黄色い標識", new Vector3(0, 1.19f, -.448f), new Vector3(.34f, .25f, .018f),
                new Color(.80f, .65f, .28f));
            Box(main, "受変電扉の取っ手", new Vector3(.29f, .86f, -.459f), new Vector3(.047f, .18f, .035f), DarkSteel);

            // The fence opening is centred on the clamped entranceX, so it lines up with the gate
            // pad.
            Fence(art, w, dz, entranceX);

            // A small board beside the entrance names the facility.
            float postX = Mathf.Clamp(entranceX + (entranceX > 0 ? -1 : 1) * 1.02f, -w * .5f + .95f, w * .5f - .95f);
            Transform sign = Group(art, "入口の設備案内板", new Vector3(postX, 0, entranceZ + .15f));
            Box(sign, "案内板の支柱", new Vector3(0, .57f, 0), new Vector3(.095f, 1.09f, .095f), DarkSteel);
            // Without a font only the post is built and the text label is skipped.
            if (font)
                OnsenStyle.Sign(sign, "自家発電設備", new Vector3(0, 1.05f, 0),
                    1.55f, OnsenStyle.Indigo, font);
            return root;
        }

        /// <summary>
        /// Panel parts are children of the tilted group m. Rails, posts, footings and the brace are
        /// parented to p instead, placed by rotating module-local points with tilt and adding at,
        /// so their ground ends can be set at fixed heights.
        /// </summary>
        static void Module(Transform p, Mesh cells, Vector3 at, int row, int column) {
            // -24° about x raises the module's +z edge, so the cell face leans toward the entrance
            // side.
            Quaternion tilt = Quaternion.Euler(-24, 0, 0);
            Transform m = Group(p, "架台につながる太陽電池モジュール " + row + "-" + column, at);
            m.localRotation = tilt;
            Box(m, "太陽電池の裏面", new Vector3(0,-.025f,0), new Vector3(1.78f,.055f,1.37f), DarkSteel);
            foreach (float side in new [] { -1f, 1f }) {
                Box(m, "パネル両側のアルミ枠", new Vector3(side*1.78f*.5f,.018f,0),
                    new Vector3(.045f,.073f,1.415f), Steel);
                Box(m, "パネル前後のアルミ枠", new Vector3(0,.018f,side*1.37f*.5f),
                    new Vector3(1.78f,.073f,.045f), Steel);
            }
            // Mesh and material are both shared, so changing either on one module changes it on
            // every module.
            GameObject surface = new GameObject("規則正しく分割された太陽電池セル",
                typeof(MeshFilter), typeof(MeshRenderer));
            surface.transform.SetParent(m, false);
            surface.GetComponent<MeshFilter>().sharedMesh = cells;
            surface.GetComponent<MeshRenderer>().sharedMaterial =
                MountainInn.InnArt.Mat("OnsenSolarCell", Cell);
            // Thin conductors run between the cell columns and rows of the shared mesh.
            for (int i = 1; i < 4; i++)
                Box(m, "セル間の細い縦導体", new Vector3(-.89f + i * 1.78f / 4, .048f, 0),
                    new Vector3(.012f, .006f, 1.26f), Grid);
            foreach (float z in new [] { -.245f, .245f })
                Box(m, "セル間の横導体", new Vector3(0, .048f, z), new Vector3(1.68f, .006f, .012f), Grid);
            // Two rails sit at module-local z=±.46, each on legs at x=±.67. Traced through the
            // tilt, the leg tops land near y=.74 for z=-.46 and 1.12 for z=.46, so the posts are
            // longer under the raised edge.
            foreach (float z in new [] { -.46f, .46f }) {
                Vector3 left = at + tilt * new Vector3(-.71f, -.10f, z);
                Vector3 right = at + tilt * new Vector3(.71f, -.10f, z);
                Beam(p, "パネル裏の横受け桁", left, right, .065f, Steel);
                foreach (float x in new [] { -.67f, .67f }) {
                    Vector3 leg = at + tilt * new Vector3(x, -.10f, z);
                    // Footings and post bottoms take only the leg's x and z, so they stay at
                    // heights .16 and .23 whatever the tilt.
                    Box(p, "架台脚の独立コンクリート基礎", new Vector3(leg.x, .16f, leg.z),
                        new Vector3(.31f, .15f, .29f), OnsenStyle.Stone);
                    Beam(p, "受け桁まで届く金属支柱", new Vector3(leg.x, .23f, leg.z),
                        leg, .065f, Steel);
                }
            }
            // The brace runs from the ground point under the lower front-left leg to the top of
            // the raised back-right leg.
            Vector3 low = at + tilt * new Vector3(-.67f, -.10f, -.46f);
            Vector3 high = at + tilt * new Vector3(.67f, -.10f, .46f);
            Beam(p, "架台を揺れから支える筋交い", new Vector3(low.x, .24f, low.z),
                high, .045f, Steel);
        }

        /// <summary>
        /// Builds 12 quads, 4 columns by 3 rows, over 1.67 by 1.26 at height .043, just above the
        /// backing's top near .003. Each cell is inset .012 on every side, leaving .024 between
        /// neighbours.
        /// </summary>
        static Mesh CellSurface() {
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            const int columns = 4, rows = 3;
            const float gap = .012f;
            for (int c = 0; c < columns; c++) for (int r = 0; r < rows; r++) {
                // Example: column 0 spans -.823 to about -.430, and row 0 spans -.618 to -.222.
                float left = -.835f + c * 1.67f / columns + gap, right = -.835f + (c + 1) * 1.67f / columns - gap;
                float back = -.63f + r * 1.26f / rows + gap, front = -.63f + (r + 1) * 1.26f / rows - gap;
                int start = vertices.Count;
                // Vertices go left-back, left-front, right-front, right-back. With triangles 0-1-2
                // and 0-2-3 this is clockwise seen from above, the side Unity renders, so
                // RecalculateNormals points the face up.
                vertices.AddRange(new [] {
                    new Vector3(left,.043f,back), new Vector3(left,.043f,front),
                    new Vector3(right,.043f,front), new Vector3(right,.043f,back)
                });
                triangles.AddRange(new[]{start,start+1,start+2,start,start+2,start+3});
            }
            Mesh m = new Mesh { name = "太陽光モジュール共有セル面" };
            m.SetVertices(vertices);
            m.SetTriangles(triangles, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Here back is the entrance edge at -z. The far edge and both sides get full runs, and the
        /// entrance edge is split into two runs that leave 1.4 open around door. If the opening
        /// reaches a corner, that side's run is dropped, and runs meeting at a corner each place
        /// their own end post.
        /// </summary>
        static void Fence(Transform p, float w, float d, float door) {
            void Run(Vector3 a, Vector3 b) {
                // Posts are at most 1.18 apart and include both ends: a 9.4 run gives ceil(7.97)=8
                // segments and 9 posts, and a zero-length run still gets one segment.
                int segments = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(a, b) / 1.18f));
                for (int i = 0; i <= segments; i++) {
                    Vector3 at = Vector3.Lerp(a, b, (float)i / segments);
                    Box(p, "敷地外へ出ないフェンス支柱", at + Vector3.up * .69f,
                        new Vector3(.055f, 1.22f, .055f), Steel);
                }
                foreach (float h in new [] { .46f, 1.17f })
                    Beam(p, "設備を囲むフェンスの横桟", a + Vector3.up * h, b + Vector3.up * h,
                        .038f, Steel);
            }
            float x = w * .5f - .15f, back = -d * .5f + .10f, front = d * .5f - .10f;
            Run(new Vector3(-x, 0, front), new Vector3(x, 0, front));
            Run(new Vector3(-x, 0, back), new Vector3(-x, 0, front));
            Run(new Vector3(x, 0, back), new Vector3(x, 0, front));
            if (door - .7f > -x) Run(new Vector3(-x, 0, back), new Vector3(door - .7f, 0, back));
            if (door + .7f < x) Run(new Vector3(door + .7f, 0, back), new Vector3(x, 0, back));
        }
        /// <summary>
        /// Each colour also fixes the material key that Box and Beam build from its hex value.
        /// </summary>
        static readonly Color Steel = new Color(.37f,.43f,.43f), DarkSteel = new Color(.23f,.28f,.29f);
        static readonly Color Cell = new Color(.105f,.22f,.34f), Grid = new Color(.48f,.57f,.59f);
        static readonly Color Gravel = new Color(.53f,.54f,.45f), Cabinet = new Color(.70f,.74f,.68f);
    }
}
