/*
 * Builds the hand-made models for town facilities and landscape pieces from primitive boxes,
 * spheres and cylinders. Create is the entry point: trees go to GardenTreeArt, landscape kinds are
 * tagged and drawn by Scenery, and every other kind gets a rotated frontage frame whose front edge
 * faces the given entrance. The open-air kinds (parking, shelter, lockers, vending, shrine,
 * fountain) return early after their own helper. Enclosed kinds get a wall shell, a roof, a sign,
 * kind-specific props, and then the interior cutaway and interior from FacilityInteriorArt.
 * ConformGround runs after placement, bending only fence and wall meshes to follow the terrain.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace DralaRo
{
    /// <summary>手作りの街施設と景観の模型。</summary>
    public static class TownDetailsArt
    {
        /// <summary>
        /// Shared palette for the parts; several kinds reuse these colours instead of defining
        /// their own.
        /// </summary>
        static readonly Color Wood = new Color(.32f, .235f, .16f),
            Pale = new Color(.87f, .84f, .73f), Stone = new Color(.52f, .54f, .48f),
            Green = new Color(.27f, .43f, .3f), Glass = new Color(.25f, .42f, .43f),
            Red = new Color(.66f, .27f, .22f), Blue = new Color(.27f, .43f, .57f);
        /// <summary>
        /// Each wrapper builds its material key from the colour's RGB hex, so every part drawn in
        /// the same colour passes the same key string to OnsenStyle.
        /// </summary>
        static GameObject Box(Transform p, string n, Vector3 at, Vector3 size, Color c)
        {
            return OnsenStyle.Box(p, n, at, size, "TownDetail" + ColorUtility.ToHtmlStringRGB(c), c);
        }
        static GameObject Round(Transform p, string n, Vector3 at, Vector3 size, Color c, PrimitiveType shape = PrimitiveType.Sphere)
        {
            return OnsenStyle.Round(p, n, shape, at, size, "TownDetail" + ColorUtility.ToHtmlStringRGB(c), c);
        }
        static void Beam(Transform p, string n, Vector3 a, Vector3 b, float width, Color c)
        {
            OnsenStyle.Beam(p, n, a, b, width, width, "TownDetail" + ColorUtility.ToHtmlStringRGB(c), c);
        }
        /// <summary>
        /// entrance is read in the model's own local space. Its position relative to the footprint
        /// chooses which side becomes the front and where along that side the door sits.
        /// </summary>
        public static GameObject Create(Building b, Vector3 entrance, TMP_FontAsset font = null)
        {
            // Trees are built entirely by GardenTreeArt and never receive a frontage, a
            // FacilityVisual or a font.
            if (GardenTreeArt.IsTree(b.kind)) return GardenTreeArt.Create(b);
            if (font == null) font = Resources.Load<TMP_FontAsset>("InnFont");
            GameObject g = new GameObject(StudyRules.Def(b.kind).name); Transform t = g.transform;
            BuildingKind k = b.kind;
            // Landscape pieces get no paving, no FacilityVisual and no frontage frame. The
            // TownGroundTag is what ConformGround checks later.
            if (TownDetails.IsLandscape(k)) { g.AddComponent<TownGroundTag>().kind = k; Scenery(t, k); return g; }
            BuildingDef d = StudyRules.Def(k);
            // 入口の方向から正面の向きを決め、1回の回転で入口へ合わせる。
            float w = d.w * StudyRules.CellSize - 0.3f, dep = d.h * StudyRules.CellSize - 0.3f;
            // The entrance offset on each axis is divided by the half-extent on that axis, so the
            // side it lies furthest out toward wins. Example: w=4, dep=2, entrance (1.5,0,-0.9)
            // gives 0.75 against 0.9, so the front faces -z.
            Vector3 dir = Mathf.Abs(entrance.x) / (w * .5f) > Mathf.Abs(entrance.z) / (dep * .5f)
                ? new Vector3(Mathf.Sign(entrance.x), 0, 0) : new Vector3(0, 0, Mathf.Sign(entrance.z));
            if (dir.sqrMagnitude < .5f) dir = Vector3.back;
            Transform f = OnsenStyle.Group(t, "街路に合わせた正面", Vector3.zero);
            // LookRotation(-dir) turns the frame so its local -z points at the entrance. That is
            // why every front-facing part below uses front = -dep/2.
            f.localRotation = Quaternion.LookRotation(-dir);
            // When the front faces along x, the frame's local x runs along the footprint's
            // original depth, so width and depth are swapped. All later sizes are then in frontage
            // terms.
            if (dir.x != 0) { float q = w; w = dep; dep = q; }
            // The door's x is the entrance moved into the frame's space. It is clamped so the
            // posts at door±.43 stay inside the corner posts. Example: w=3.7 allows door between
            // -1.33 and 1.33.
            float door = Mathf.Clamp((Quaternion.Inverse(f.localRotation) * entrance).x, -w * .5f + .52f, w * .5f - .52f), front = -dep * .5f;
            Transform access = OnsenStyle.Group(t, "街施設の共通入口", f.localRotation * new Vector3(door, 0, front)); access.localRotation = f.localRotation;
            FacilityVisual visual = g.AddComponent<FacilityVisual>();
            // The use point sits at the door, .48 in from the front edge and slightly above
            // ground. It is rotated back into model space because the FacilityVisual lives on the
            // root object, not on the frame.
            visual.localUse = f.localRotation * new Vector3(door, .21f, front + .48f);
            visual.localLook = Vector3.zero;
            // The paving slab is laid under every non-landscape kind before the early returns, so
            // the open-air kinds get it too.
            Box(f, "敷地内の舗装", new Vector3(0, .025f, 0), new Vector3(w, .16f, dep), Stone);
            // These kinds are open-air and return before the shell. They therefore get no cutaway
            // rim and no FacilityInteriorArt interior.
            if (k == BuildingKind.ParkingLot) { Parking(f, w, dep, font); return g; }
            if (k == BuildingKind.BusShelter) { Shelter(f, w, dep, font); return g; }
            if (k == BuildingKind.LuggageLockers) { Lockers(f, w, dep, font); return g; }
            if (k == BuildingKind.VendingCorner) { Vending(f, w, dep, font); return g; }
            if (k == BuildingKind.SmallShrine) { Shrine(f, w, dep, font); return g; }
            // The water-motion origin shares z .15 with the basin that Fountain draws, so the
            // moving water stays centred on the stone bowl.
            if (k == BuildingKind.FountainSquare) { Fountain(f, w, dep); g.AddComponent<TownWaterMotion>().Create(f, new Vector3(0, .6f, .15f)); return g; }
            Transform shell = OnsenStyle.Group(f, "外観の壁", Vector3.zero);
            float h = k == BuildingKind.FireDepot ? 2.55f : 2.28f;
            // Open fronts skip the front glass in Shell. The fire depot additionally passes
            // garage, which drops the low front wall panels.
            bool open = k == BuildingKind.Bakery || k == BuildingKind.LiquorShop || k == BuildingKind.CoinLaundry || k == BuildingKind.FireDepot;
            // The Clinic branch yields the same Pale as the default. Only the post office gets a
            // different wall colour.
            Shell(shell, w, dep, h, door, open, k == BuildingKind.Clinic ? Pale : k == BuildingKind.PostOffice ? new Color(.83f, .79f, .64f) : Pale, k == BuildingKind.FireDepot);
            // The accent only colours the name sign. Kinds not listed, such as TownLender,
            // TravelAgency and LiquorShop, fall through to Green.
            Color accent = k == BuildingKind.Bakery ? new Color(.62f, .39f, .22f) : k == BuildingKind.CoinLaundry ? Blue
                : k == BuildingKind.FireDepot ? Red : k == BuildingKind.Clinic ? Green : k == BuildingKind.PostOffice ? Red : Green;
            bool intendedFlat = k == BuildingKind.TownLender || k == BuildingKind.Clinic || k == BuildingKind.CoinLaundry;
            // Flat roofs are a box slightly larger than the walls, sitting at wall height. Every
            // other shelled kind gets a hip roof with .15 overhang.
            if (intendedFlat) Box(shell, "縁を回した陸屋根", new Vector3(0, h + .08f, 0), new Vector3(w + .12f, .2f, dep + .12f), new Color(.59f, .65f, .6f));
            else OnsenStyle.HipRoof(shell, w + .15f, dep + .15f, h, .44f);
            // The sign sits just in front of the front wall near its top. Its width is the
            // footprint width minus a margin, but never more than 2.55.
            OnsenStyle.Sign(shell, d.name, new Vector3(0, h - .24f, front - .04f), Mathf.Min(2.55f, w - .12f), accent, font);
            if (k == BuildingKind.PostOffice)
            {   // 入口を避けて、両側の外壁に赤い帯を回す。
                // The two segments run from each corner to .43 beside the door. A segment is
                // skipped when the door is clamped so close to that side that nothing remains.
                foreach (Vector2 beam in new[] { new Vector2(-w * .5f + .05f, door - .43f), new Vector2(door + .43f, w * .5f - .05f) })
                    if (beam.y > beam.x) Box(shell, "入口を避ける郵便局の赤い帯", new Vector3((beam.x + beam.y) * .5f, .61f, front + .015f), new Vector3(beam.y - beam.x, .16f, .06f), Red);
                // The mailbox stands just inside the left front corner, on the pavement in front
                // of the wall line.
                Transform mail = OnsenStyle.Group(shell, "敷地内の郵便ポスト", new Vector3(-w * .5f + .3f, 0, front + .38f));
                Box(mail, "ポストの脚", new Vector3(0, .41f, 0), new Vector3(.17f, .72f, .17f), Wood);
                Box(mail, "赤い郵便ポスト", new Vector3(0, .91f, 0), new Vector3(.43f, .61f, .38f), Red);
                Box(mail, "手紙の投函口", new Vector3(0, 1.03f, -.205f), new Vector3(.26f, .055f, .025f), Wood);
                // Two bars and a short stem form the postal mark on the right half of the front
                // wall.
                Box(shell, "郵便マークの横棒", new Vector3(w * .26f, 1.65f, front + .02f), new Vector3(.37f, .055f, .05f), Red);
                Box(shell, "郵便マークの横棒", new Vector3(w * .26f, 1.53f, front + .02f), new Vector3(.37f, .055f, .05f), Red);
                Box(shell, "郵便マークの縦棒", new Vector3(w * .26f, 1.39f, front + .02f), new Vector3(.055f, .27f, .05f), Red);
            }
            else if (k == BuildingKind.Clinic)
            {
                // The cross floats .43 above the wall top, on the right side at the depth centre.
                // It is built from two crossing boxes under one group.
                Transform cross = OnsenStyle.Group(shell, "緑の医療マーク", new Vector3(w * .29f, h + .43f, 0));
                Box(cross, "医療十字の縦", Vector3.zero, new Vector3(.14f, .52f, .09f), Green);
                Box(cross, "医療十字の横", Vector3.zero, new Vector3(.52f, .14f, .09f), Green);
            }
            else if (k == BuildingKind.FireDepot)
            {
                // The truck group is created under the shell, then moved to the frontage frame
                // with worldPositionStays false, so its local pose is kept but measured against
                // the frame. The ladder and light are added to it afterward and follow it.
                Transform bay = OnsenStyle.Group(shell, "格納庫の消防車", new Vector3(w * .2f, .05f, front + .97f));
                Car(bay, Red, .88f); bay.SetParent(f, false);
                // The shutter box spans roughly the right half of the front, above the truck bay.
                Box(shell, "格納庫のシャッター箱", new Vector3(w * .18f, 2.02f, front + .12f), new Vector3(w * .45f, .22f, .2f), Stone);
                Transform ladder = OnsenStyle.Group(bay, "消防車のはしご", new Vector3(0, 1.06f, .15f));
                foreach (float o in new[] { -.2f, .2f }) Box(ladder, "はしごの桁", new Vector3(o, 0, 0), new Vector3(.04f, .045f, .95f), Pale);
                // Six rungs at (i-2.5)*.16 run from -.4 to .4, centred between the rails.
                for (int i = 0; i < 6; i++) Box(ladder, "はしごの段", new Vector3(0, .01f, (i - 2.5f) * .16f), new Vector3(.43f, .04f, .035f), Pale);
                Box(bay, "赤色灯", new Vector3(0, 1.04f, -.4f), new Vector3(.48f, .1f, .12f), new Color(.9f, .27f, .16f));
            }
            else if (k == BuildingKind.Bakery)
            {
                // The bread-shaped sign floats above the roof. Its three slash marks sit on the
                // front face of the stretched sphere.
                Transform sign = OnsenStyle.Group(shell, "パン形の看板", new Vector3(0, h + .57f, front + .28f));
                Round(sign, "焼きたてのパン", Vector3.zero, new Vector3(1.25f, .57f, .47f), new Color(.79f, .53f, .28f));
                for (int i = -1; i <= 1; i++) Box(sign, "パンの切れ目", new Vector3(i * .25f, .17f, -.19f), new Vector3(.07f, .17f, .04f), Pale);
                Display(shell, w, dep, true);
            }
            else if (k == BuildingKind.TownLender)
            {
                // The terminal is placed on the side away from the door, slightly in front of the
                // wall. With door > 0 it goes to the left.
                Transform desk = OnsenStyle.Group(shell, "融資窓口の端末", new Vector3((door > 0 ? -1 : 1) * w * .29f, .05f, front - .09f));
                Box(desk, "端末", new Vector3(0, .57f, 0), new Vector3(.54f, 1.14f, .28f), Blue);
                Box(desk, "画面", new Vector3(0, .85f, -.15f), new Vector3(.39f, .24f, .03f), Glass);
            }
            else if (k == BuildingKind.TravelAgency)
            {
                Transform sign = OnsenStyle.Group(shell, "旅のトランクの看板", new Vector3(-w * .24f, h + .46f, front + .18f));
                Box(sign, "革のトランク", Vector3.zero, new Vector3(.84f, .52f, .23f), Blue);
                foreach (float bx in new[] { -.27f, .27f }) Box(sign, "トランクのベルト", new Vector3(bx, 0, -.13f), new Vector3(.06f, .52f, .035f), Pale);
                Box(sign, "持ち手", new Vector3(0, .31f, 0), new Vector3(.32f, .12f, .1f), Wood);
                // The poster board also takes the side opposite the door. It is made of three
                // layered boxes at small negative z, so the sky and hills show in front of the
                // case.
                Transform board = OnsenStyle.Group(shell, "旅先のポスター", new Vector3((door > 0 ? -1 : 1) * w * .25f, 1.05f, front - .035f));
                Box(board, "掲示ケース", Vector3.zero, new Vector3(.7f, .9f, .055f), Wood);
                Box(board, "青空の旅先", new Vector3(0, .12f, -.04f), new Vector3(.61f, .52f, .025f), new Color(.4f, .65f, .77f));
                Box(board, "旅先の山並み", new Vector3(0, -.18f, -.06f), new Vector3(.61f, .2f, .025f), Green);
            }
            else if (k == BuildingKind.LiquorShop)
            {
                Round(shell, "軒先の杉玉", new Vector3(w * .3f, 1.66f, front + .19f), new Vector3(.47f, .47f, .47f), Green);
                Display(shell, w, dep, false);
                Round(shell, "店先の酒樽", new Vector3(-w * .3f, .36f, front + .38f), new Vector3(.47f, .3f, .47f), Wood, PrimitiveType.Cylinder);
                // The hoops are cylinders just wider than the barrel and set at two heights along
                // it.
                foreach (float y in new[] { .16f, .56f }) Round(shell, "酒樽のたが", new Vector3(-w * .3f, y, front + .38f), new Vector3(.49f, .022f, .49f), Stone, PrimitiveType.Cylinder);
            }
            // Only enclosed kinds reach this point. The cutaway rim and the interior are given the
            // same swapped w, dep and clamped door as the shell, so they line up with its opening.
            FacilityInteriorArt.CutawayRim(f, w, dep, door, .44f);
            FacilityInteriorArt.Create(f, w, dep, k, door);
            return g;
        }
        /// <summary>
        /// Side and back wall boxes are .14 thick and inset by half of that. Wainscots and windows
        /// are pushed slightly outside the wall faces so they are drawn on top.
        /// </summary>
        static void Shell(Transform f, float w, float d, float h, float door, bool open, Color wall, bool garage = false)
        {
            Box(f, "背面の壁", new Vector3(0, h * .5f, d * .5f - .07f), new Vector3(w, h, .14f), wall);
            foreach (float side in new[] { -1f, 1f })
            {
                Box(f, "側面の壁", new Vector3(side * (w * .5f - .07f), h * .5f, 0), new Vector3(.14f, h, d), wall);
                Box(f, "側面の腰板", new Vector3(side * (w * .5f + .012f), .45f, 0), new Vector3(.035f, .65f, d - .04f), Wood);
                Box(f, "側面の採光窓", new Vector3(side * (w * .5f + .04f), 1.36f, d * .13f), new Vector3(.035f, .63f, d * .43f), Glass);
            }
            Box(f, "背面の腰板", new Vector3(0, .45f, d * .5f + .012f), new Vector3(w - .04f, .65f, .035f), Wood);
            Box(f, "背面の採光窓", new Vector3(0, 1.36f, d * .5f + .04f), new Vector3(w * .63f, .63f, .035f), Glass);
            float front = -d * .5f;
            // The front is split into two segments at door±.38, leaving a .76 opening that matches
            // the threshold width. A segment of zero or negative width is skipped.
            foreach (Vector2 beam in new[] { new Vector2(-w * .5f, door - .38f), new Vector2(door + .38f, w * .5f) })
            {
                float span = beam.y - beam.x; if (span <= 0) continue;
                float cx = (beam.x + beam.y) * .5f;
                if (!garage) Box(f, "入口以外の腰壁", new Vector3(cx, .27f, front + .04f), new Vector3(span, .42f, .12f), Wood);
                // The glass band and the low panel are optional by flag. The upper wall strip is
                // always drawn, so even open fronts have a lintel.
                if (!open) Box(f, "正面の窓", new Vector3(cx, 1.28f, front + .05f), new Vector3(span, .98f, .045f), Glass);
                Box(f, "上壁", new Vector3(cx, h - .15f, front + .05f), new Vector3(span, .3f, .13f), wall);
            }
            // Posts stand at both front corners and at .43 on each side of the door, just outside
            // the .38 opening.
            foreach (float p in new[] { -w * .5f + .05f, w * .5f - .05f, door - .43f, door + .43f })
                Box(f, "入口と隅の柱", new Vector3(p, h * .5f, front + .055f), new Vector3(.075f, h, .12f), Wood);
            Box(f, "入口の敷居", new Vector3(door, .12f, front + .04f), new Vector3(.76f, .045f, .24f), Stone);
        }
        static void Chair(Transform p, Vector3 at, Color c)
        {
            Box(p, "待合の座面", at + new Vector3(0, .47f, 0), new Vector3(.48f, .1f, .46f), c);
            Box(p, "背もたれ", at + new Vector3(0, .73f, .19f), new Vector3(.48f, .5f, .065f), c);
            foreach (float x in new[] { -.16f, .16f }) Box(p, "腰掛けの脚", at + new Vector3(x, .25f, 0), new Vector3(.055f, .43f, .34f), Wood);
        }
        /// <summary>
        /// Parts are built at unit size inside a scaled group, so the scale argument shrinks the
        /// whole car evenly. Its front, with the windscreen and lights, faces local -z.
        /// </summary>
        static void Car(Transform p, Color c, float scale)
        {
            Transform s = OnsenStyle.Group(p, "駐車した車", Vector3.zero);
            s.localScale = Vector3.one * scale;
            Box(s, "車体", new Vector3(0, .47f, 0), new Vector3(.88f, .43f, 1.62f), c);
            Box(s, "車の屋根", new Vector3(0, .82f, .04f), new Vector3(.73f, .36f, .94f), c);
            Box(s, "フロントガラス", new Vector3(0, .83f, -.45f), new Vector3(.66f, .24f, .025f), Glass);
            Box(s, "後部ガラス", new Vector3(0, .83f, .53f), new Vector3(.66f, .24f, .025f), Glass);
            foreach (float x in new[] { -1f, 1f }) foreach (float z in new[] { -.52f, .52f })
                    Round(s, "接地したタイヤ", new Vector3(x * .43f, .26f, z), new Vector3(.36f, .1f, .36f), Wood, PrimitiveType.Cylinder).transform.localRotation = Quaternion.Euler(0, 0, 90);
            foreach (float x in new[] { -.28f, .28f }) Box(s, "車のライト", new Vector3(x, .48f, -.83f), new Vector3(.17f, .12f, .035f), Pale);
        }
        static void Parking(Transform f, float w, float d, TMP_FontAsset font)
        {
            Box(f, "駐車場のアスファルト", new Vector3(0, .13f, 0), new Vector3(w - .04f, .035f, d - .04f), new Color(.32f, .36f, .34f));
            // There is at least one bay, plus one more for every 1.6 of width. The bays share the
            // width minus .16 margins. Example: w=5.3 gives 3 bays of 1.66, with the first centred
            // at -1.66.
            int per = Mathf.Max(1, Mathf.FloorToInt(w / 1.6f)); float step = (w - .32f) / per;
            for (int i = 0; i < per; i++)
            {
                float x = -w * .5f + .16f + (i + .5f) * step;
                // Each bay gets one line, on its left edge just inside the bay boundary.
                Box(f, "駐車区画の白線", new Vector3(x - step * .48f, .155f, d * .13f), new Vector3(.035f, .018f, d * .6f), Pale);
                Box(f, "車止め", new Vector3(x, .21f, d * .4f), new Vector3(step * .59f, .15f, .13f), Pale);
                // Only even-numbered bays hold a car. The first is beige and the rest are blue.
                if (i % 2 == 0) Car(OnsenStyle.Group(f, "駐車中の車", new Vector3(x, .08f, d * .12f)), i == 0 ? new Color(.7f, .68f, .53f) : Blue, .83f);
            }
            Box(f, "P標識の柱", new Vector3(-w * .5f + .22f, 1.05f, -d * .22f), new Vector3(.075f, 2f, .075f), Wood);
            OnsenStyle.Sign(f, "P 駐車場", new Vector3(-w * .5f + .62f, 1.94f, -d * .22f), 1.02f, Blue, font);
        }
        static void Shelter(Transform f, float w, float d, TMP_FontAsset font)
        {
            // Four posts stand at the corners, inset .18, under a low hip roof.
            foreach (float x in new[] { -w * .5f + .18f, w * .5f - .18f }) foreach (float z in new[] { -d * .5f + .18f, d * .5f - .18f })
                    Box(f, "バス停の支柱", new Vector3(x, 1.02f, z), new Vector3(.09f, 2.05f, .09f), Wood);
            Box(f, "待合の背板", new Vector3(0, 1.05f, d * .5f - .12f), new Vector3(w - .2f, 1.75f, .07f), Pale);
            OnsenStyle.HipRoof(f, w + .12f, d + .12f, 2.09f, .26f);
            // One seat is placed per .7 of width, minus one, and never fewer than one. Example:
            // w=2.9 gives 3 seats at -.63, 0 and .63.
            int seats = Mathf.Max(1, Mathf.FloorToInt(w / .7f) - 1);
            // Each seat also registers a resting activity point just above the seat surface,
            // facing -z toward the street side.
            for (int i = 0; i < seats; i++) { var seat = new Vector3((i - (seats - 1) * .5f) * .63f, 0, d * .24f); Chair(f, seat, Wood); InnActivityPoint.Add(f, seat + Vector3.up * .105f, Vector3.back, GuestPose.Rest, .415f, f); }
            Box(f, "路線図の地", new Vector3(w * .3f, 1.43f, d * .5f - .17f), new Vector3(.4f, .69f, .035f), Pale);
            for (int i = 0; i < 3; i++) Box(f, "路線図の線", new Vector3(w * .3f, 1.25f + i * .14f, d * .5f - .195f), new Vector3(.3f, .025f, .02f), Blue);
            OnsenStyle.Sign(f, "温泉通り バス", new Vector3(0, 1.91f, -d * .5f + .04f), Mathf.Min(2.2f, w - .15f), Blue, font);
        }
        static void Lockers(Transform f, float w, float d, TMP_FontAsset font)
        {
            // A 3×3 locker grid. The colours alternate by column only, and each lock sits on the
            // door's front face.
            for (int x = 0; x < 3; x++) for (int y = 0; y < 3; y++)
                {
                    float px = (x - 1) * .48f, py = .37f + y * .43f;
                    Box(f, "荷物ロッカーの扉", new Vector3(px, py, d * .18f), new Vector3(.45f, .4f, .44f), x % 2 == 0 ? Pale : Blue);
                    Box(f, "ロッカーの鍵", new Vector3(px + .14f, py, d * .18f - .235f), new Vector3(.045f, .08f, .025f), Wood);
                }
            Box(f, "ロッカーの日よけ", new Vector3(0, 1.69f, d * .17f), new Vector3(w - .08f, .11f, 1.08f), Wood);
            OnsenStyle.Sign(f, "手荷物", new Vector3(0, 1.53f, d * .17f - .57f), 1.2f, Blue, font);
        }
        static void Vending(Transform f, float w, float d, TMP_FontAsset font)
        {
            // The two machines sit at x ±.38 with the same layout and different body colours. Each
            // carries a 2×3 grid of drink faces behind its glass.
            for (int m = 0; m < 2; m++)
            {
                float x = (m - .5f) * .76f, z = d * .16f;
                Color body = m == 0 ? new Color(.37f, .58f, .62f) : new Color(.67f, .43f, .33f);
                Box(f, "飲料自販機", new Vector3(x, .91f, z), new Vector3(.7f, 1.61f, .57f), body);
                Box(f, "商品窓", new Vector3(x, 1.13f, z - .3f), new Vector3(.56f, .65f, .035f), Glass);
                for (int row = 0; row < 2; row++) for (int col = 0; col < 3; col++)
                        Box(f, "並んだ飲料", new Vector3(x + (col - 1) * .16f, .96f + row * .28f, z - .33f), new Vector3(.09f, .19f, .025f), col % 2 == 0 ? Pale : new Color(.85f, .65f, .28f));
                Box(f, "取出口", new Vector3(x, .42f, z - .31f), new Vector3(.43f, .16f, .03f), Wood);
                Box(f, "釣銭とボタン", new Vector3(x + .23f, .68f, z - .325f), new Vector3(.09f, .16f, .02f), Pale);
            }
            Box(f, "分別容器", new Vector3(w * .37f, .29f, -d * .33f), new Vector3(.32f, .45f, .33f), Green);
        }
        static void Shrine(Transform f, float w, float d, TMP_FontAsset font)
        {
            // The shrine sits toward the back of the plot and the torii toward the front. Four
            // stepping stones run from the front edge toward the shrine at .51 spacing.
            Transform shrine = OnsenStyle.Group(f, "里の小さな社殿", new Vector3(0, 0, d * .23f));
            Box(shrine, "社の石基壇", new Vector3(0, .23f, 0), new Vector3(1.69f, .34f, 1.37f), Stone);
            Box(shrine, "社殿の壁", new Vector3(0, .98f, 0), new Vector3(1.45f, 1.25f, 1.1f), Wood);
            Box(shrine, "格子の扉", new Vector3(0, 1.03f, -.57f), new Vector3(.77f, .93f, .06f), Pale);
            for (int i = -2; i <= 2; i++) Box(shrine, "社の格子", new Vector3(i * .14f, 1.03f, -.61f), new Vector3(.032f, .94f, .025f), Wood);
            OnsenStyle.HipRoof(shrine, 1.99f, 1.66f, 1.66f, .59f);
            Transform arch = OnsenStyle.Group(f, "参道の鳥居", new Vector3(0, 0, -d * .26f));
            foreach (float x in new[] { -.84f, .84f }) Round(arch, "鳥居の柱", new Vector3(x, 1.06f, 0), new Vector3(.14f, 1.02f, .14f), Red, PrimitiveType.Cylinder);
            Box(arch, "鳥居の笠木", new Vector3(0, 2.1f, 0), new Vector3(2.1f, .15f, .23f), Wood); Box(arch, "鳥居の貫", new Vector3(0, 1.78f, 0), new Vector3(1.93f, .1f, .14f), Red);
            for (int i = 0; i < 4; i++) Box(f, "社へ続く飛び石", new Vector3(0, .14f, -d * .33f + i * .51f), new Vector3(.65f, .055f, .39f), Stone);
        }
        static void Fountain(Transform f, float w, float d)
        {   // 水の動きはTownWaterMotionに任せ、ここでは変わらない噴水の形だけを置く。
            Round(f, "噴水の石水盤", new Vector3(0, .28f, .15f), new Vector3(2.15f, .21f, 2.15f), Stone, PrimitiveType.Cylinder);
            Round(f, "噴水の水面", new Vector3(0, .49f, .15f), new Vector3(1.89f, .025f, 1.89f), new Color(.31f, .61f, .62f), PrimitiveType.Cylinder);
            Round(f, "噴水の中央柱", new Vector3(0, .74f, .15f), new Vector3(.2f, .23f, .2f), Stone, PrimitiveType.Cylinder);
            Round(f, "細い噴水", new Vector3(0, 1.24f, .15f), new Vector3(.07f, .4f, .07f), new Color(.58f, .78f, .75f), PrimitiveType.Cylinder);
            // Two benches are placed on each side of the basin, at z ±.35.
            foreach (float x in new[] { -w * .37f, w * .37f }) for (int i = 0; i < 2; i++) Chair(f, new Vector3(x, 0, (i - .5f) * .7f), Wood);
        }
        static void Display(Transform f, float w, float d, bool bread)
        {
            foreach (float side in new[] { -1f, 1f })
            {
                // Each shelf sits just behind the front edge on either side. Its width tracks the
                // plot width but is capped at .8, and the three items spread across it.
                Transform shelf = OnsenStyle.Group(f, bread ? "店先のパン棚" : "地酒の瓶棚", new Vector3(side * w * .3f, 0, -d * .5f + .36f));
                float shelfWidth = Mathf.Min(.8f, w * .29f);
                Box(shelf, "陳列台", new Vector3(0, .6f, 0), new Vector3(shelfWidth, .13f, .47f), Wood);
                // The bread flag chooses between loaves and bottles, and each bottle gets a label
                // on its front.
                for (int i = -1; i <= 1; i++) if (bread)
                        Round(shelf, "並んだパン", new Vector3(i * shelfWidth * .26f, .74f, 0), new Vector3(shelfWidth * .24f, .16f, .28f), new Color(.77f, .51f, .28f));
                    else
                    {
                        Round(shelf, "酒瓶", new Vector3(i * shelfWidth * .26f, .86f, 0), new Vector3(.11f, .22f, .11f), Green, PrimitiveType.Cylinder);
                        Box(shelf, "酒瓶のラベル", new Vector3(i * shelfWidth * .26f, .83f, -.06f), new Vector3(.08f, .16f, .01f), Pale);
                    }
            }
        }
        static void Scenery(Transform t, BuildingKind k)
        {
            if (k == BuildingKind.BambooFence || k == BuildingKind.RiversideRail)
            {   // 柱を地面まで届かせ、横桟と縦格子を渡す。
                bool fence = k == BuildingKind.BambooFence;
                Color dark = fence ? new Color(.57f, .51f, .3f) : new Color(.3f, .38f, .36f);
                // The posts are 1.24 tall, centred at .47, so they reach slightly below ground
                // level. Ten slats start at -.91 with .202 spacing and end near .91, inside the
                // 2.1 rails.
                foreach (float x in new[] { -.97f, 0f, .97f }) Box(t, "地面に届く柵柱", new Vector3(x, .47f, 0), new Vector3(.095f, 1.24f, .095f), Wood);
                foreach (float y in new[] { .26f, .86f }) Box(t, "柵の横桟", new Vector3(0, y, 0), new Vector3(2.1f, .075f, .075f), dark);
                for (int i = 0; i < 10; i++)
                {
                    float x = -.91f + i * .202f;
                    if (fence) Box(t, "編み竹", new Vector3(x, .54f, 0), new Vector3(.12f, .79f, .055f), dark);
                    else Box(t, "金属柵の縦格子", new Vector3(x, .56f, 0), new Vector3(.034f, .59f, .035f), dark);
                }
            }
            else if (k == BuildingKind.StoneWall)
            {
                // Three rows of four stones with alternating row colours, under a capstone of
                // about the wall's full length.
                for (int row = 0; row < 3; row++) for (int col = 0; col < 4; col++)
                        Box(t, "積んだ石塀", new Vector3((col - 1.5f) * .5f, .02f + row * .25f, 0), new Vector3(.48f, .235f, .4f), row % 2 == 0 ? Stone : new Color(.45f, .48f, .43f));
                Box(t, "石塀の笠石", new Vector3(0, .7f, 0), new Vector3(2.12f, .12f, .49f), Stone);
            }
            else if (k == BuildingKind.Hydrangea)
            {
                for (int i = 0; i < 5; i++)
                {
                    // Five clumps sit on an ellipse at 72° steps. Each carries three flower heads
                    // whose colour alternates by clump.
                    float a = i * Mathf.PI * 2 / 5; Vector3 p = new Vector3(Mathf.Cos(a) * .45f, .26f, Mathf.Sin(a) * .42f);
                    Round(t, "紫陽花の葉", p, new Vector3(.84f, .7f, .81f), Green);
                    for (int j = 0; j < 3; j++) Round(t, "青紫の花房", p + new Vector3((j - 1) * .15f, .38f, 0), new Vector3(.32f, .27f, .32f), i % 2 == 0 ? new Color(.52f, .53f, .76f) : new Color(.48f, .64f, .75f));
                }
            }
            else
            {   // 苔の土台に景石を置く。
                Round(t, "苔の土台", new Vector3(0, -.07f, 0), new Vector3(1.93f, .18f, 1.75f), Green);
                // The four stones fill a 2×2 grid: i%2 chooses x ±.35 and i/2 chooses z ±.33. Each
                // later stone sits higher and is taller.
                for (int i = 0; i < 4; i++) Round(t, "自然な景石", new Vector3((i % 2 - .5f) * .7f, .12f + i * .08f, (i / 2 - .5f) * .66f), new Vector3(.64f, .61f + i * .1f, .59f), i % 2 == 0 ? Stone : new Color(.43f, .46f, .43f));
            }
        }
        public static void ConformGround(GameObject model, InnLandscape landscape)
        {
            GardenTreeArt.ConformGround(model, landscape);
            // A model without a TownGroundTag gives a null kind, which matches none of these
            // three, so it returns here. Only fences, rails and stone walls are bent to the
            // ground.
            var kind = model.GetComponent<TownGroundTag>()?.kind; if (kind != BuildingKind.BambooFence && kind != BuildingKind.StoneWall && kind != BuildingKind.RiversideRail) return;
            // The anchor is the terrain height under the model origin. Vertices move by the
            // terrain difference from that point, so the origin itself stays in place.
            var meshes = new List<Mesh>(); float anchor = landscape.Height(model.transform.position.x, model.transform.position.z);
            foreach (MeshFilter filter in model.GetComponentsInChildren<MeshFilter>())
            {   // 頂点ごとに、足元の起伏と設置点の高さの差だけ上下させる。
                // Each filter gets its own mesh copy before editing, and that copy replaces
                // sharedMesh. Example: with the anchor at 2.0 and the ground under a vertex at
                // 2.3, the vertex rises .3.
                Mesh m = Object.Instantiate(filter.sharedMesh); var v = m.vertices;
                for (int i = 0; i < v.Length; i++) { Vector3 world = filter.transform.TransformPoint(v[i]); world.y += landscape.Height(world.x, world.z) - anchor; v[i] = filter.transform.InverseTransformPoint(world); }
                m.vertices = v; m.RecalculateNormals(); m.RecalculateBounds(); filter.sharedMesh = m; meshes.Add(m);
            }
            // The edited mesh copies are handed to the InnCombinedOwner component added to the
            // model.
            model.AddComponent<InnCombinedOwner>().meshes = meshes.ToArray();
        }
    }
}
