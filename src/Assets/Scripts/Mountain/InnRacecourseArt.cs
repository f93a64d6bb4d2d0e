/*
 * Builds the mountain racecourse model inside the building's footprint. It lays a turf base, a
 * dirt track as one generated ribbon mesh that follows InnRacecourseScene's centre line, white
 * rails, a roofed stand with seated spectators and rest points, a starters' board and six horse
 * rigs. The rigs go to InnRacecourseScene.Initialize to be animated, and the generated mesh is
 * handed to InnMeshOwner. A gate is turned to face inward from the entrance, and the visitor
 * approach and FacilityVisual use and look points are set on the returned root.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace DralaRo
{
    // 山あいの競馬場：楕円の走路と内外の白いラチ、木と漆喰の観客スタンド、出走案内板、六頭の走る馬。
    public static class InnRacecourseArt
    {
        static readonly Color Turf = new Color(.36f, .52f, .30f), Dirt = new Color(.62f, .48f, .33f), Rail = new Color(.93f, .92f, .86f), Tile = new Color(.27f, .31f, .33f);
        static readonly Color[] Silks = { new Color(.86f, .86f, .82f), new Color(.16f, .17f, .18f), new Color(.74f, .24f, .19f), new Color(.22f, .38f, .62f), new Color(.86f, .72f, .25f), new Color(.27f, .52f, .35f) };
        static Transform Group(Transform p, string n, Vector3 at) => OnsenStyle.Group(p, n, at);
        /// <summary>
        /// The material key is "Race" plus the colour's hex, so parts of the same colour get the
        /// same key.
        /// </summary>
        static GameObject Box(Transform p, string n, Vector3 at, Vector3 size, Color c) => OnsenStyle.Box(p, n, at, size, "Race" + ColorUtility.ToHtmlStringRGB(c), c);
        static GameObject Round(Transform p, string n, PrimitiveType type, Vector3 at, Vector3 size, Color c) => OnsenStyle.Round(p, n, type, at, size, "Race" + ColorUtility.ToHtmlStringRGB(c), c);

        // 中心線の点から、直線部の背骨を基準に半径rの点へ移す。
        static Vector3 Ring(float laps, float r)
        {
            // Samples the centre line at a lap fraction between 0 and 1. The spine point is the
            // sample's x clamped to ±HalfStraight on the CenterZ line. Along a straight, the spine
            // lies directly beside the sample, so the offset is sideways. In a turn, the spine is
            // the turn's centre, so the result lies r from that centre.
            InnRacecourseScene.Sample(laps, InnRacecourseScene.TurnRadius, out var at, out _);
            var spine = new Vector3(Mathf.Clamp(at.x, -InnRacecourseScene.HalfStraight, InnRacecourseScene.HalfStraight), 0, InnRacecourseScene.CenterZ);
            return spine + (at - spine).normalized * r;
        }

        public static GameObject Create(Building b, Vector3 entrance, TMP_FontAsset font)
        {
            var def = StudyRules.Def(b.kind);
            // The footprint in cells, times CellSize, less .16, leaves a small margin inside the
            // plot.
            float w = def.w * StudyRules.CellSize - .16f, d = def.h * StudyRules.CellSize - .16f;
            var root = new GameObject(def.name); var t = root.transform;
            Box(t, "競馬場の芝生の地盤", new Vector3(0, -.02f, 0), new Vector3(w, .16f, d), Turf);

            // 走路は一枚の帯メッシュ。内ラチと外ラチは同じ輪の上に立てる。
            const int samples = 72; float inner = InnRacecourseScene.TurnRadius - InnRacecourseScene.TrackHalfWidth, outer = InnRacecourseScene.TurnRadius + InnRacecourseScene.TrackHalfWidth;
            var vertices = new List<Vector3>(); var triangles = new List<int>();
            // i runs to samples inclusive, giving 73 inner/outer pairs, with the last at lap
            // fraction 1 to close the loop. Vertex 2i is inner and 2i+1 is outer, and each of the
            // 72 quads adds two triangles, so there are 432 indices.
            for (int i = 0; i <= samples; i++)
            {
                vertices.Add(Ring(i / (float)samples, inner) + Vector3.up * InnRacecourseScene.TrackY);
                vertices.Add(Ring(i / (float)samples, outer) + Vector3.up * InnRacecourseScene.TrackY);
                if (i < samples) triangles.AddRange(new[] { i * 2, i * 2 + 1, i * 2 + 2, i * 2 + 1, i * 2 + 3, i * 2 + 2 });
            }
            var mesh = new Mesh { name = "楕円のダート走路" }; mesh.SetVertices(vertices); mesh.SetTriangles(triangles, 0); mesh.RecalculateNormals(); mesh.RecalculateBounds();
            var track = new GameObject("楕円のダート走路", typeof(MeshFilter), typeof(MeshRenderer)); track.transform.SetParent(t, false);
            track.GetComponent<MeshFilter>().sharedMesh = mesh; track.GetComponent<MeshRenderer>().sharedMaterial = MountainInn.InnArt.Mat("Race" + ColorUtility.ToHtmlStringRGB(Dirt), Dirt);
            root.AddComponent<InnMeshOwner>().mesh = mesh;
            var rails = Group(t, "内外の白いラチ", Vector3.zero);
            // Each rail sits .08 beyond the track edge and is split into 40 segments. Each segment
            // has a post at its start and a bar stretched .02 past the next point, turned so its
            // local z runs along the segment.
            foreach (var r in new[] { inner - .08f, outer + .08f })
                for (int i = 0; i < 40; i++)
                {
                    Vector3 a = Ring(i / 40f, r), c = Ring((i + 1) / 40f, r);
                    Box(rails, "ラチの支柱", a + Vector3.up * .3f, new Vector3(.05f, .4f, .05f), Rail);
                    Box(rails, "ラチの横木", (a + c) * .5f + Vector3.up * .48f, new Vector3(.05f, .05f, Vector3.Distance(a, c) + .02f), Rail).transform.localRotation = Quaternion.LookRotation(c - a);
                }

            // 正面の観客スタンド。座席は走路へ向き、観客が何人か座る。
            float standZ = -d * .5f + 1.35f;
            var stand = Group(t, "温泉街の木と漆喰の観客スタンド", new Vector3(0, 0, standZ));
            for (int row = 0; row < 3; row++) Box(stand, "段になった観客席", new Vector3(0, .18f + row * .22f, .55f - row * .42f), new Vector3(9f, .36f + row * .44f, .42f), OnsenStyle.Timber);
            Box(stand, "スタンドの漆喰の背壁", new Vector3(0, 1.2f, -.42f), new Vector3(9.2f, 2.1f, .14f), OnsenStyle.Plaster);
            foreach (float x in new[] { -4.5f, -1.5f, 1.5f, 4.5f }) Box(stand, "屋根を支える柱", new Vector3(x, 1.25f, .72f), new Vector3(.14f, 2.5f, .14f), OnsenStyle.Timber);
            var roof = Group(stand, "観客スタンドの低い瓦屋根", new Vector3(0, 2.55f, .15f));
            roof.localRotation = Quaternion.Euler(-12, 0, 0);
            Box(roof, "スタンドの瓦", Vector3.zero, new Vector3(9.8f, .12f, 1.8f), Tile);
            Box(roof, "瓦屋根の軒先", new Vector3(0, -.02f, .9f), new Vector3(9.8f, .16f, .1f), OnsenStyle.Timber);
            var crowd = Group(stand, "座ってレースを眺める観客", Vector3.zero);
            for (int i = 0; i < 7; i++)
            {
                // Seven spectators are spaced 1.3 apart from x -3.9 to 3.9. i % 3 picks the seat
                // row, so each figure sits at that row's depth, and the silk colour times .8
                // darkens their clothes.
                var seat = new Vector3(-3.9f + i * 1.3f, .36f + (i % 3) * .22f + .22f, .55f - (i % 3) * .42f);
                Box(crowd, "観客の胴", seat + Vector3.up * .18f, new Vector3(.26f, .34f, .2f), Silks[(i + 2) % Silks.Length] * .8f);
                Round(crowd, "観客の頭", PrimitiveType.Sphere, seat + Vector3.up * .45f, Vector3.one * .17f, new Color(.86f, .72f, .58f));
            }
            // Four rest points along the front row face +z, toward the track.
            for (int i = 0; i < 4; i++) InnActivityPoint.Add(stand, new Vector3(-3.25f + i * 2.2f, .36f, .55f), Vector3.forward, GuestPose.Rest, .22f);

            // 内馬場の出走案内板。
            var board = Group(t, "内馬場の六頭の出走案内板", new Vector3(0, 0, InnRacecourseScene.CenterZ));
            foreach (float x in new[] { -1.3f, 1.3f }) Box(board, "案内板の脚", new Vector3(x, .55f, 0), new Vector3(.1f, 1.1f, .1f), OnsenStyle.Timber);
            Box(board, "案内板の面", new Vector3(0, 1.25f, 0), new Vector3(3f, .7f, .08f), new Color(.18f, .24f, .22f));
            // One colour chip per horse, spaced .48 apart; this needs HorseCount to be no more
            // than the six Silks colours.
            for (int i = 0; i < InnRacecourseScene.HorseCount; i++) Box(board, "枠番の色札", new Vector3(-1.2f + i * .48f, 1.25f, -.05f), new Vector3(.36f, .44f, .02f), Silks[i]);

            // 六頭の馬：胴・首と頭・騎手・尾、対角で動く四本の脚。
            var dynamicRoot = Group(t, "走る六頭の競走馬", Vector3.zero);
            var rigs = new InnRacecourseHorseRig[InnRacecourseScene.HorseCount];
            for (int i = 0; i < rigs.Length; i++)
            {
                var horse = Group(dynamicRoot, "競走馬 " + (i + 1), Vector3.zero);
                var body = Group(horse, "馬体", Vector3.zero);
                // Coat colour cycles through three shades by horse index.
                var coat = i % 3 == 0 ? new Color(.36f, .22f, .13f) : i % 3 == 1 ? new Color(.22f, .15f, .11f) : new Color(.55f, .36f, .2f);
                Box(body, "馬の胴", new Vector3(0, .5f, 0), new Vector3(.24f, .26f, .72f), coat);
                Box(body, "馬の首", new Vector3(0, .66f, .38f), new Vector3(.14f, .3f, .16f), coat).transform.localRotation = Quaternion.Euler(35, 0, 0);
                Box(body, "馬の頭", new Vector3(0, .78f, .52f), new Vector3(.12f, .13f, .26f), coat);
                Box(body, "騎手の勝負服", new Vector3(0, .74f, -.02f), new Vector3(.2f, .24f, .18f), Silks[i]);
                Round(body, "騎手の帽子", PrimitiveType.Sphere, new Vector3(0, .9f, .02f), Vector3.one * .13f, Silks[i]);
                var tail = Group(body, "馬の尾", new Vector3(0, .56f, -.36f));
                Box(tail, "尾の毛", new Vector3(0, -.12f, -.03f), new Vector3(.05f, .26f, .05f), new Color(.12f, .09f, .07f));
                var legs = new Transform[4];
                for (int leg = 0; leg < 4; leg++)
                {
                    // Leg pivots sit at hip height .4, with the box hung .2 below, so rotating a
                    // pivot swings the leg from the top. Indices 0 and 1 are the front legs, 2 and
                    // 3 the hind legs, and even indices are on the -x side.
                    legs[leg] = Group(body, leg < 2 ? "前脚" : "後脚", new Vector3(leg % 2 == 0 ? -.08f : .08f, .4f, leg < 2 ? .27f : -.27f));
                    Box(legs[leg], "脚", new Vector3(0, -.2f, 0), new Vector3(.06f, .4f, .06f), coat);
                }
                rigs[i] = new InnRacecourseHorseRig { root = horse, body = body, tail = tail, legs = legs };
            }
            // Initialize runs after every rig is built, so the scene gets a full array.
            var scene = root.AddComponent<InnRacecourseScene>();
            scene.Initialize(dynamicRoot, rigs);

            // 入口の門と看板。観戦客は門からスタンドの脇を回って前列へ出る。
            var gateAt = new Vector3(Mathf.Clamp(entrance.x, -w * .5f + .2f, w * .5f - .2f), 0, Mathf.Clamp(entrance.z, -d * .5f + .2f, d * .5f - .2f));
            // Compares how close the entrance is to each edge, relative to half the size, and
            // points inward from the nearer side. For example, with w 20, d 16 and an entrance at
            // (9, 0, 2), 9/10 = .9 beats 2/8 = .25, so inward is (-1, 0, 0).
            var inward = Mathf.Abs(entrance.x) / (w * .5f) > Mathf.Abs(entrance.z) / (d * .5f) ? new Vector3(-Mathf.Sign(entrance.x), 0, 0) : new Vector3(0, 0, -Mathf.Sign(entrance.z));
            if (inward.sqrMagnitude < .5f) inward = Vector3.forward;
            var gate = Group(t, "競馬場の入場門", gateAt); gate.localRotation = Quaternion.LookRotation(inward);
            foreach (float x in new[] { -.8f, .8f }) Box(gate, "門柱", new Vector3(x, .9f, 0), new Vector3(.16f, 1.8f, .16f), OnsenStyle.Timber);
            Box(gate, "門の冠木", new Vector3(0, 1.85f, 0), new Vector3(1.95f, .16f, .22f), OnsenStyle.Timber);
            if (font != null) OnsenStyle.Sign(gate, def.name, new Vector3(0, 2.2f, -.05f), 2.2f, OnsenStyle.Indigo, font);
            // The path runs down the stand's end at x ±5.1, just past the 9.8-wide roof, on the
            // same side as the gate.
            float side = gateAt.x < 0 ? -5.1f : 5.1f;
            // Three points: just inside the gate, then the side lane at the gate's depth (clamped
            // between near the front edge and the row in front of the stand), then the spot 1.1 in
            // front of the stand.
            scene.VisitorApproach = new[] { gateAt + inward * .6f + Vector3.up * .22f, new Vector3(side, .22f, Mathf.Clamp(gateAt.z + inward.z * .6f, -d * .5f + .5f, standZ + 1.1f)), new Vector3(side, .22f, standZ + 1.1f) };
            var visual = root.AddComponent<FacilityVisual>();
            // Guests use the front seat row and look toward the track centre.
            visual.localUse = stand.localPosition + new Vector3(0, .36f, .55f); visual.localLook = new Vector3(0, .5f, InnRacecourseScene.CenterZ);
            return root;
        }
    }
}
