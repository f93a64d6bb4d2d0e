/*
 * Builds guest facilities, town infrastructure, dormitories and a cable-car station as 3D art,
 * entirely in code, by stacking boxes, rounded primitives and a few generated meshes under nested
 * Transform groups. Create and CreateOutdoor make a facility root and turn its body so the
 * entrance wall faces the given entry offset. They then hand an interior group to a per-kind
 * builder picked by a switch; the other public methods fill groups that callers supply. Most
 * pieces go through the Box, Round and Soft wrappers, which build a material key from the colour's
 * RGB. Soft, and so Seat and Table, needs an InnInteriorRoot on some ancestor, so each root adds
 * that component before any furniture is built. Moving parts are assigned to
 * AutomationFacilityMotion or RopewayStationVisual fields, and the ropeway pieces share one height
 * datum so the cabin grip meets the cable.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace DralaRo
{
    /// <summary>
    /// Newly added guest-use buildings are staged as a concrete indoor activity,
    /// rather than as a shop counter or display plinth.
    /// </summary>
    public static class GuestFacilityArt
    {
        /// <summary>
        /// Base height added to the y of furniture and activity points throughout, so they sit on
        /// the raised board floor (top near .19 to .25) rather than at the building origin.
        /// </summary>
        const float Floor = .22f;
        /// <summary>Suspension height of the cabin at its stopped position at a station deck. The cabin's
        /// hanger rests directly on the cable, so this value is also the cable height the head must share.</summary>
        public const float RopewaySuspensionHeight = 2.28f;
        /// <summary>Distance from the platform centre line to the two parallel cable lanes.</summary>
        public const float RopewayLaneRadius = 1.35f;
        public const float RopewayStationLead = .48f;
        /// <summary>Guaranteed height between an intercepting base and the cable passing above it.</summary>
        public const float RopewayMinimumCableHeight = 5.2f;
        public const float RopewayPlatformOffset = .48f;

        /// <summary>
        /// Shared palette. Box, Round and Soft turn each colour into a material key from its RGB
        /// alone, so every part drawn in the same palette entry shares one material key.
        /// </summary>
        static readonly Color Wood = new(.55f, .39f, .25f), Dark = new(.24f, .27f, .27f),
            Cream = new(.91f, .88f, .77f), White = new(.94f, .94f, .88f), Green = new(.26f, .48f, .39f),
            Blue  = new(.28f, .44f, .56f), Red = new(.68f, .31f, .27f), Gold = new(.81f, .64f, .32f),
            Plum = new(.42f, .28f, .38f), CableNavy = new(.18f, .29f, .34f),
            CabinBlue = new(.24f, .46f, .57f), CabinGlass = new(.30f, .64f, .73f, .27f);

        /// <summary>
        /// Draws an anti-slip floor inset .18 from each wall (w - .36 by d - .36) and two gold
        /// safety strips at x = ±.79, each .7 shorter than the depth. The strips are fixed offsets,
        /// not scaled by w.
        /// </summary>
        static void ServiceFloor(Transform p, float w, float d)
        {
            Box(p, "機械室の防滑床", new(0, .228f, 0), new(w - .36f, .018f, d - .36f), Color.Lerp(Dark, Cream, .55f));
            // side steps -1 then +1, which mirrors the strip across the centre line; the same
            // two-pass pattern recurs throughout the file.
            for (int side = -1; side <= 1; side += 2)
                Box(p, "搬送通路の安全境界", new(side * .79f, .243f, 0), new(.055f, .012f, d - .7f), Gold);
        }

        /// <summary>
        /// Draws one lidded tote centred at `at`: body, rim .16 above, a label on the -z face, and
        /// three barcode bars at x offsets -.055, 0 and .055. The label and bars sit just in front
        /// of the -z face, so a tote always shows its label toward -z of its parent.
        /// </summary>
        static void StockTote(Transform p, Vector3 at, float width, Color color)
        {
            Box(p, "ふた付き搬送コンテナ", at, new(width, .29f, .47f), color);
            Box(p, "コンテナの縁", at + Vector3.up * .16f, new(width + .025f, .045f, .49f), Dark);
            Box(p, "読み取り用の在庫ラベル", at + new Vector3(0, .005f, -.24f), new(width * .55f, .1f, .015f), White);
            for (int bar = -1; bar <= 1; ++bar)
                Box(p, "在庫バーコード", at + new Vector3(bar * .055f, .005f, -.25f), new(.018f, .073f, .009f), Dark);
        }

        /// <summary>
        /// Draws a roller conveyor along local z, centred on the parent origin and `length` long:
        /// frame, two side rails, four legs set .2 in from each end, and evenly spaced rollers.
        /// </summary>
        static void Conveyor(Transform p, float length)
        {
            Box(p, "ローラーコンベヤの機枠", new(0, .39f, 0), new(.78f, .15f, length), Blue);
            for (int side = -1; side <= 1; side += 2)
            {
                Box(p, "コンベヤの落下防止レール", new(side * .42f, .54f, 0), new(.07f, .14f, length), White);
                for (int end = -1; end <= 1; end += 2)
                    Box(p, "コンベヤの脚", new(side * .3f, .15f, end * (length * .5f - .2f)), new(.08f, .3f, .08f), Dark);
            }
            // Roller count is the length divided by .17, rounded up, and each roller sits at the
            // centre of its equal slot. For length 1.2, 1.2/.17 = 7.06 rounds to 8 rollers, .15
            // apart, from z = -.525 to .525. The 90° turn about z lays each cylinder's axis along
            // x, across the belt.
            int rollers = Mathf.CeilToInt(length / .17f);
            for (int roller = 0; roller < rollers; ++roller)
                Round(p, "搬送ローラー", new(0, .49f, -length * .5f + (roller + .5f) * length / rollers), new(.1f, .34f, .1f), White, PrimitiveType.Cylinder).transform.localRotation = Quaternion.Euler(0, 0, 90);
        }

        /// <summary>
        /// Lays out an automated storage room: service floor, two mirrored racks of totes, a
        /// stacker crane on floor rails, an in/out conveyor with a reader gate, and two control
        /// desks with work points. The moving crane, lift and belt tote go under one `machine`
        /// group with an AutomationFacilityMotion attached, and that component's fields are filled
        /// as each part is built.
        /// </summary>
        static void AutomatedWarehouse(Transform p, float w, float d)
        {
            ServiceFloor(p, w, d);
            Transform machine = Group(p, "自動倉庫の搬送装置", Vector3.zero);
            var motion = machine.gameObject.AddComponent<AutomationFacilityMotion>();
            // Rack spacing and aisle depth scale with the room. For w = 5, d = 4: racks at x =
            // ±1.6, aisle depth 2.4, and bay width 5 × .235 = 1.175.
            float rackX = w * .32f, aisleDepth = d * .6f;
            for (int side = -1; side <= 1; side += 2)
            {
                // side -1 and side +1 each get one rack with a different name and tote colour,
                // both pushed back by d × .12.
                Transform rack = Group(p, side < 0 ? "自動食材保管ラック" : "自動燃料保管ラック", new(side * rackX, 0, d * .12f));
                float bayWidth = w * .235f;
                foreach (int x in new[] { -1, 1 })
                    foreach (int z in new[] { -1, 1 })
                        Box(rack, "ラックの金属支柱", new(x * bayWidth * .5f, .99f, z * aisleDepth * .5f), new(.09f, 1.54f, .09f), Blue);
                // Three shelf levels at y = .33, .81 and 1.29. Each level holds 4 columns × 2
                // slots, so every rack carries 24 totes. The column centres split the aisle depth
                // into quarters.
                for (int level = 0; level < 3; ++level)
                {
                    float y = .33f + level * .48f;
                    Box(rack, "自動棚の受け台", new(0, y, 0), new(bayWidth + .08f, .07f, aisleDepth), Dark);
                    for (int column = 0; column < 4; ++column)
                        for (int slot = -1; slot <= 1; slot += 2)
                            StockTote(rack, new(slot * bayWidth * .255f, y + .2f, -aisleDepth * .5f + (column + .5f) * aisleDepth / 4), bayWidth * .38f, side < 0 ? Cream : Blue);
                }
                Box(rack, "保管棚の上梁", new(0, 1.79f, 0), new(bayWidth + .16f, .13f, aisleDepth + .12f), Blue);
                // The status lamps sit on the rack's inner face (-side), so on both racks they
                // face the central aisle.
                for (int light = 0; light < 3; ++light)
                    Box(rack, "保管棚の稼働ランプ", new(-side * (bayWidth * .5f + .055f), .48f + light * .48f, -aisleDepth * .5f + .15f), new(.04f, .07f, .16f), Green);
            }

            // The crane runs from trackZ0 to trackZ1. For d = 4 that is -.2 to 1.4, a travel of
            // 1.6. Each rail is travel + .4 long, so it extends .2 past both ends of the run.
            float trackZ0 = -d * .05f, trackZ1 = d * .35f;
            for (int side = -1; side <= 1; side += 2)
                Box(machine, "搬送クレーンの床レール", new(side * .25f, .27f, (trackZ0 + trackZ1) * .5f), new(.075f, .075f, trackZ1 - trackZ0 + .4f), Dark);
            // The carriage starts at trackZ0. Its lift is a child group, so moving the lift also
            // carries the tote on it.
            Transform carriage = Group(machine, "往復するスタッカークレーン", new(0, .3f, trackZ0));
            Box(carriage, "クレーンの走行台車", new(0, .09f, 0), new(.68f, .18f, .72f), Blue);
            for (int side = -1; side <= 1; side += 2)
                Box(carriage, "昇降用の支柱", new(side * .29f, .81f, .16f), new(.09f, 1.52f, .12f), Dark);
            Box(carriage, "クレーンの上梁", new(0, 1.52f, .16f), new(.7f, .12f, .18f), Gold);
            Transform lift = Group(carriage, "上下する荷台", new(0, .32f, -.16f));
            Box(lift, "コンテナを受けるフォーク", new(0, -.02f, 0), new(.62f, .08f, .66f), Blue);
            StockTote(lift, new(0, .17f, 0), .49f, Cream);
            // The motion component gets the carriage, lift and travel distance, then Track is
            // called for the carriage. The tote on the conveyor is added the same way below.
            motion.carriage = carriage;
            motion.lift = lift;
            motion.travel = trackZ1 - trackZ0;
            motion.Track(carriage);

            // The conveyor is placed at Floor height toward the front (z = -d × .3) and is d × .3
            // long. Its tote starts at z = -d × .105 within the belt group.
            Transform belt = Group(machine, "自動入出庫コンベヤ", new(0, Floor, -d * .3f));
            Conveyor(belt, d * .3f);
            Transform loadingTote = Group(belt, "コンベヤ上を流れる荷箱", new(0, .7f, -d * .105f));
            StockTote(loadingTote, Vector3.zero, .52f, Cream);
            motion.load = loadingTote;
            // Belt travel is d × .21, for example .84 when d = 4, which is shorter than the
            // conveyor length of d × .3 = 1.2.
            motion.beltTravel = d * .21f;
            motion.Track(loadingTote);
            for (int side = -1; side <= 1; side += 2)
            {
                Transform gate = Group(belt, "通過読取ゲート", new(side * .5f, .89f, d * .04f));
                Box(gate, "ゲートの支柱", Vector3.zero, new(.08f, .8f, .1f), Blue);
                Box(gate, "読み取り窓", new(-side * .06f, .2f, 0), new(.06f, .16f, .14f), Green);
            }
            Box(belt, "読取ゲートの上梁", new(0, 1.3f, d * .04f), new(1.08f, .1f, .12f), Blue);

            // Two control desks at x = ±w × .32. Each gets a booking screen on top and a Work
            // point .68 in front of it, facing +z toward the desk.
            for (int side = -1; side <= 1; side += 2)
            {
                float x = side * w * .32f, z = -d * .34f;
                Box(p, "入出庫を操作する制御盤", new(x, .73f, z), new(.82f, 1.02f, .48f), Blue);
                BookingScreen(p, new(x, 1.42f, z - .1f), .55f);
                InnActivityPoint.Add(p, new(x, Floor, z - .68f), Vector3.forward, GuestPose.Work);
            }
        }

        /// <summary>
        /// Builds a static repair arm and returns its root group. The arm is a turntable plus a
        /// shoulder tilted -25° about z; the upper arm, elbow, forearm and grippers are all
        /// children of the shoulder, so they lean with it.
        /// </summary>
        static Transform RepairArm(Transform parent, Vector3 at)
        {
            Transform arm = Group(parent, "ロボット整備アーム", at);
            Round(arm, "アームの旋回台", Vector3.zero, new(.37f, .1f, .37f), Dark, PrimitiveType.Cylinder);
            Transform shoulder = Group(arm, "アームの肩", new(0, .1f, 0));
            shoulder.localRotation = Quaternion.Euler(0, 0, -25);
            Box(shoulder, "アームの上腕", new(0, .24f, 0), new(.14f, .48f, .14f), Gold);
            Round(shoulder, "アームの肘関節", new(0, .49f, 0), new(.23f, .11f, .23f), Dark, PrimitiveType.Cylinder).transform.localRotation = Quaternion.Euler(90, 0, 0);
            Box(shoulder, "アームの前腕", new(.2f, .49f, 0), new(.4f, .12f, .12f), White);
            for (int side = -1; side <= 1; side += 2)
                Box(shoulder, "工具グリッパー", new(.43f, .43f, side * .08f), new(.1f, .17f, .045f), Dark);
            return arm;
        }

        /// <summary>
        /// Lays out a cleaning-robot base: three charging bays along the back, a wall control
        /// panel, a repair bench with a scaled-down robot and a separate moving arm, a battery
        /// cabinet, and two floor arrows. Only the centre bay's robot and the arm are handed to
        /// AutomationFacilityMotion.
        /// </summary>
        static void RobotOperationsBase(Transform p, float w, float d)
        {
            ServiceFloor(p, w, d);
            Transform machine = Group(p, "清掃ロボットの管制と整備", Vector3.zero);
            var motion = machine.gameObject.AddComponent<AutomationFacilityMotion>();
            float baseZ = d * .25f;
            // Bays at x = bay × w × .26 for bay -1, 0, 1; with w = 5 that gives -1.3, 0 and 1.3.
            // Each bay has a pad, a back unit, a socket, a light and two guide strips at ±.44.
            for (int bay = -1; bay <= 1; ++bay)
            {
                float x = bay * w * .26f;
                Box(p, "番号別の充電ベイ", new(x, .245f, baseZ), new(1.1f, .05f, 1.2f), Blue);
                Box(p, "充電ベイの背面設備", new(x, .56f, baseZ + .47f), new(1.08f, .65f, .19f), White);
                Box(p, "自動給排水の接続口", new(x, .46f, baseZ + .35f), new(.49f, .2f, .11f), Dark);
                Box(p, "充電状態の表示灯", new(x, .78f, baseZ + .35f), new(.61f, .045f, .025f), Green);
                foreach (int side in new[] { -1, 1 })
                    Box(p, "ドックへ誘導するガイド", new(x + side * .44f, .29f, baseZ - .15f), new(.07f, .08f, .84f), Gold);
                // Each bay's robot is built under `machine`, not under the bay parts. The centre
                // robot gets a different name and becomes dockRobot; the side robots stay still.
                Transform robot = RobotBody(machine);
                robot.name = bay == 0 ? "点検のため前進するロボット" : "待機中の清掃ロボット";
                robot.localPosition = new(x, .29f, baseZ - .1f);
                if (bay == 0) { motion.dockRobot = robot; motion.Track(robot); }
                // Bay markers count bay + 2 dots, centred on the bay. bay -1 gives one dot at
                // offset 0, bay 0 two dots at ±.055, and bay 1 three dots at -.11, 0 and .11.
                for (int number = 0; number <= bay + 1; ++number)
                    Box(p, "ベイ番号の識別点", new(x + (number - (bay + 1) * .5f) * .11f, .275f, baseZ - .55f), new(.065f, .02f, .065f), White);
            }
            Transform console = Group(p, "清掃エリアの管制盤", new(0, 0, d * .5f - .28f));
            Box(console, "壁面の管制パネル", new(0, 1.32f, 0), new(w - .65f, .97f, .14f), Dark);
            for (int zone = -1; zone <= 1; ++zone)
            {
                float x = zone * w * .26f;
                Box(console, "担当区域のモニター", new(x, 1.36f, -.09f), new(1.18f, .62f, .045f), Blue);
                for (int route = -1; route <= 1; ++route)
                    Box(console, "清掃ルートの表示", new(x + .08f * route, 1.36f + route * .15f, -.12f), new(.76f, .034f, .012f), White);
            }

            Transform workbench = Group(p, "ロボットの整備台", new(-w * .32f, 0, -d * .2f));
            Box(workbench, "整備作業台", new(0, .67f, 0), new(1.35f, .9f, 1.14f), Blue);
            Box(workbench, "整備用の天板", new(0, 1.16f, 0), new(1.43f, .09f, 1.2f), Dark);
            // The robot on the bench is a child of the workbench group, drawn at 85% scale and at
            // 1.22 high so it rests on the top board at about 1.16 to 1.2.
            Transform repaired = RobotBody(workbench);
            repaired.name = "整備中の清掃ロボット";
            repaired.localPosition = new(0, 1.22f, -.05f); repaired.localScale = Vector3.one * .85f;
            // The arm is built under `machine` at the workbench position offset by -.58 in x and
            // +.28 in z, so it is positioned by hand to stand beside the bench rather than
            // inheriting the bench group's transform.
            motion.arm = RepairArm(machine, new(-w * .32f - .58f, 1.21f, -d * .2f + .28f));
            motion.Track(motion.arm);
            InnActivityPoint.Add(p, new(-w * .32f, Floor, -d * .2f - 1), Vector3.forward, GuestPose.Work);

            Transform supplies = Group(p, "交換バッテリーと洗浄カートリッジ", new(w * .34f, 0, -d * .18f));
            Box(supplies, "補給品の収納庫", new(0, .86f, 0), new(1.04f, 1.28f, .67f), Dark);
            for (int shelf = 0; shelf < 2; ++shelf)
                for (int slot = -1; slot <= 1; ++slot)
                {
                    Box(supplies, "交換用バッテリー", new(slot * .28f, .54f + shelf * .55f, -.36f), new(.21f, .38f, .14f), White);
                    Box(supplies, "バッテリーの残量灯", new(slot * .28f, .62f + shelf * .55f, -.44f), new(.11f, .055f, .015f), Green);
                }
            InnActivityPoint.Add(p, new(w * .34f, Floor, -d * .18f - .8f), Vector3.forward, GuestPose.Work);

            for (int side = -1; side <= 1; side += 2)
                Box(p, "清掃機の出動方向", new(side * .16f, .248f, -d * .32f), new(.055f, .014f, .39f), Blue).transform.localRotation = Quaternion.Euler(0, side * 40, 0);
        }

        /// <summary>
        /// Adds the outside frame, canopy, status light and a terminal to an entrance group. It
        /// does this only for ReserveWarehouse and CleaningRobotBase; any other kind returns with
        /// nothing drawn. The terminal's name depends on which of the two kinds it is.
        /// </summary>
        public static void AutomationEntrance(Transform p, BuildingKind kind)
        {
            if (kind != BuildingKind.ReserveWarehouse && kind != BuildingKind.CleaningRobotBase) return;
            Transform sign = Group(p, "自動設備の外観表示", Vector3.zero);
            for (int side = -1; side <= 1; side += 2)
            { Box(sign, "機械設備の入口フレーム", new(side * .52f, .94f, -.16f), new(.11f, 1.49f, .17f), Blue); Box(sign, "入口フレームの注意帯", new(side * .52f, .64f, -.26f), new(.115f, .09f, .025f), Gold); }
            Box(sign, "搬入口の金属ひさし", new(0, 1.78f, -.27f), new(1.35f, .12f, .67f), Blue);
            Box(sign, "搬入口の稼働表示", new(0, 1.66f, -.37f), new(.39f, .055f, .03f), Green);
            Box(sign, kind == BuildingKind.ReserveWarehouse ? "自動入出庫の認証端末" : "ロボット管制の認証端末", new(-.77f, 1.13f, -.12f), new(.29f, .46f, .15f), Dark);
            Box(sign, "認証端末の状態窓", new(-.77f, 1.2f, -.21f), new(.19f, .16f, .025f), Blue);
        }
        /// <summary>
        /// Material key built from the colour's RGB hex only; alpha is dropped, so two colours with
        /// the same RGB but different alpha give the same key.
        /// </summary>
        static string Key(Color c) => "GuestFacility" + ColorUtility.ToHtmlStringRGB(c);
        static Transform Group(Transform p, string n, Vector3 v) => OnsenStyle.Group(p, n, v);
        /// <summary>
        /// Box and Round forward to OnsenStyle with the Key of the colour, so every call in this
        /// file shares the "GuestFacility" key namespace.
        /// </summary>
        static GameObject Box(Transform p, string n, Vector3 at, Vector3 size, Color c) => OnsenStyle.Box(p, n, at, size, Key(c), c);
        static GameObject Round(Transform p, string n, Vector3 at, Vector3 size, Color c, PrimitiveType type = PrimitiveType.Cylinder) => OnsenStyle.Round(p, n, type, at, size, Key(c), c);
        /// <summary>
        /// Makes a bevelled piece by hand instead of through OnsenStyle. It uses the Bevel mesh of
        /// the nearest InnInteriorRoot above `p` and the InnArt material for the same key Box would
        /// use. If no ancestor has an InnInteriorRoot, GetComponentInParent returns null and
        /// reading Bevel throws, so every caller's tree must carry that component first.
        /// </summary>
        static GameObject Soft(Transform p, string n, Vector3 at, Vector3 size, Color c)
        {
            GameObject o = new(n, typeof(MeshFilter), typeof(MeshRenderer));
            // SetParent with worldPositionStays false keeps `at` and `size` as local values under
            // `p`.
            o.transform.SetParent(p, false); o.transform.localPosition = at; o.transform.localScale = size;
            o.GetComponent<MeshFilter>().sharedMesh = p.GetComponentInParent<InnInteriorRoot>().Bevel;
            o.GetComponent<MeshRenderer>().sharedMaterial = MountainInn.InnArt.Mat(Key(c), c);
            return o;
        }

        /// <summary>
        /// Accent colour for signs and emblems. Kinds that MoreGuestFacilities.IsNew reports go to
        /// MoreAccent; otherwise the switch picks a colour, and any unlisted kind falls back to
        /// Blue.
        /// </summary>
        static Color Accent(BuildingKind k) => MoreGuestFacilities.IsNew(k) ? MoreAccent(k) : k switch
        {
            BuildingKind.TableTennis => Green, BuildingKind.Karaoke => Plum, BuildingKind.KidsRoom => Gold,
            BuildingKind.WagashiWorkshop => Red, BuildingKind.StoneSpa => Dark, BuildingKind.RelaxSalon => new(.47f,.59f,.49f),
            _ => Blue,
        };

        /// <summary>
        /// Builds a complete enclosed facility and returns its new root. It sizes the footprint
        /// from StudyRules cells, turns the body so the entrance faces `entry`, builds four walls
        /// with a doorway, the sign, roof and emblem, then the interior for the kind, and finally
        /// records a use point on a FacilityVisual. Outdoor kinds go to CreateOutdoor instead.
        /// </summary>
        public static GameObject Create(Building b, Vector3 entry, TMP_FontAsset font)
        {
            if (MoreGuestFacilities.Outdoor(b.kind)) return CreateOutdoor(b, entry, font);
            var def = StudyRules.Def(b.kind);
            // Footprint is the cell count times CellSize, less .6 for a margin. For example, 3
            // cells of 2 give 6 - .6 = 5.4.
            float width = def.w * StudyRules.CellSize - .6f, depth = def.h * StudyRules.CellSize - .6f;
            var root = new GameObject(def.name);
            Transform body = Group(root.transform, "用途に合わせた建築", Vector3.zero);
            // Chooses the wall the entry lies beyond by comparing each axis offset against that
            // axis's half-extent. For width 5.4, depth 3.4 and entry (3, 0, -1): 3/2.7 = 1.11
            // beats 1/1.7 = .59, so toward becomes +x.
            Vector3 toward = Mathf.Abs(entry.x) / (width * .5f) > Mathf.Abs(entry.z) / (depth * .5f) ? new(Mathf.Sign(entry.x), 0, 0) : new(0, 0, Mathf.Sign(entry.z));
            if (toward.sqrMagnitude < .5f) toward = Vector3.back;
            // LookRotation(-toward) points the body's local -z along toward, so the wall built for
            // Vector3.back below always becomes the entrance.
            body.localRotation = Quaternion.LookRotation(-toward);
            // Expresses the entry in body axes. Continuing the example, with toward = +x the
            // body's +x runs along world +z, so local = (-1, 0, -3).
            Vector3 local = Quaternion.Inverse(body.localRotation) * entry;
            // After a quarter turn the body's x axis lies along the footprint's depth, so width
            // and depth swap to stay in body axes. In the example, width becomes 3.4 and depth
            // 5.4.
            if (toward.x != 0) (width, depth) = (depth, width);
            float doorway = b.kind == BuildingKind.BanquetHall ? .85f : .65f;
            // Keeps the whole doorway plus .16 of wall inside each corner. With width 3.4 and
            // doorway .65 the range is -.89 to .89, so the example's local x of -1 clamps to -.89.
            float door = Mathf.Clamp(local.x, -width * .5f + doorway + .16f, width * .5f - doorway - .16f);
            // The walls go under `structure` and the roof and chimney under `sign`, kept separate
            // from the interior group made later.
            Transform structure = Group(body, "外観の壁", Vector3.zero), sign = Group(body, "外観表示", Vector3.zero);
            Box(body, "切石の基礎", new(0, .02f, 0), new(width + .1f, .25f, depth + .1f), OnsenStyle.Stone);
            Box(body, "建物の板床", new(0, .13f, 0), new(width, .12f, depth), Wood);
            Color accent = Accent(b.kind);
            foreach (Vector3 dir in new[] { Vector3.back, Vector3.forward, Vector3.left, Vector3.right })
            {
                // Only the -z wall (Vector3.back) is the entrance. along is the wall's own length:
                // depth for the two side walls, width for the front and back.
                bool entrance = dir.z < 0; float along = dir.z == 0 ? depth : width;
                // Each wall group sits at the middle of its edge. It is turned with
                // LookRotation(-dir) below, so its local -z faces outward and its local x runs
                // along the wall.
                Transform side = Group(structure, "木組みの外壁", new(dir.x * width * .5f, 0, dir.z * depth * .5f));
                // Draws one plaster-and-wainscot span from lo to hi along the wall. Spans under
                // .04 are skipped, which drops slivers beside a door pushed to a corner; a window
                // is added only when the span is longer than 1.
                void Panel(float lo, float hi) { float len = hi - lo; if (len < .04f) return; float mid = (lo + hi) * .5f;
                    Box(side, "漆喰の壁", new(mid, 1.275f, 0), new(len, 2.55f, .12f), b.kind == BuildingKind.Karaoke ? new(.76f, .73f, .72f) : Cream);
                    Box(side, "腰板", new(mid, .47f, -.08f), new(len, .7f, .07f), Wood);
                    // Window width is the span less .32, capped at 1.5; for a 1.2 span that gives
                    // .88. Karaoke gets a shorter window, and the first flag is set for StoneSpa
                    // and RelaxSalon.
                    if (len > 1) OnsenStyle.Window(side, new(mid, 1.56f, -.09f), Mathf.Min(len - .32f, 1.5f), b.kind == BuildingKind.Karaoke ? .44f : .69f, b.kind == BuildingKind.StoneSpa || b.kind == BuildingKind.RelaxSalon, false);
                }
                side.localRotation = Quaternion.LookRotation(-dir);
                if (entrance)
                {
                    // The entrance wall is split into two spans around [door - doorway, door +
                    // doorway]. The back wall needs no turn (LookRotation(+z) is identity), so its
                    // local x matches the body x that door was clamped in.
                    Panel(-along * .5f, door - doorway); Panel(door + doorway, along * .5f);
                    Box(side, "入口の上壁", new(door, 2.25f, 0), new(doorway * 2, .6f, .12f), Cream);
                    foreach (float x in new[] { -1f, 1f }) Box(side, "入口の木柱", new(door + x * (doorway + .02f), 1.02f, -.03f), new(.12f, 2.04f, .17f), OnsenStyle.Timber);
                    // body.TransformPoint gives world space. Root was just created at the origin
                    // with no rotation or scale, so that point also equals root-local space, and
                    // the entry marker can be placed directly under root.
                    var entryPoint = Group(root.transform, "街施設の共通入口", body.TransformPoint(new(door, 0, -depth * .5f)));
                    entryPoint.localRotation = body.localRotation;
                    // Sign width is capped at 3.2 or the wall length less .3. Its centre follows
                    // the door but is clamped so the sign stays .05 inside both wall ends. For
                    // along 5.4 and width 3.2 the centre stays within ±1.05.
                    float signWidth = Mathf.Min(3.2f, along - .3f);
                    float signX = Mathf.Clamp(door, -along * .5f + signWidth * .5f + .05f, along * .5f - signWidth * .5f - .05f);
                    OnsenStyle.Sign(side, def.name, new(signX, 2.36f, -.17f), signWidth, accent, font);
                    OnsenStyle.Noren(side, new(door, 1.89f, -.15f), doorway * 1.9f, accent, 3);
                    OnsenStyle.Canopy(side, door, 2.08f, doorway * 2.4f, .2f);
                    // The lantern sits .32 beyond the doorway's right jamb, clamped to .23 inside
                    // the wall ends.
                    OnsenStyle.Lantern(side, new(Mathf.Clamp(door + doorway + .32f, -along * .5f + .23f, along * .5f - .23f), 1.65f, -.18f), .65f);
                    // The emblem goes on the half of the wall away from the door, at ±.29 of its
                    // length.
                    Emblem(side, door < 0 ? along * .29f : -along * .29f, 1.55f, b.kind);
                }
                else Panel(-along * .5f, along * .5f);
                foreach (float x in new[] { -along * .5f + .05f, along * .5f - .05f })
                    Box(side, "端の柱", new(x, 1.275f, -.06f), new(.12f, 2.55f, .17f), OnsenStyle.Timber);
                Box(side, "軒下の梁", new(0, 2.51f, -.07f), new(along, .12f, .18f), OnsenStyle.Timber);
            }
            // The roof gets a .38 overhang on each dimension and is placed under `sign` with the
            // back direction.
            FacilityExteriorStyle.Roof(sign, width + .38f, depth + .38f, 2.61f, b.kind, Vector3.back);
            if (b.kind == BuildingKind.StoneSpa || b.kind == BuildingKind.WagashiWorkshop)
            {
                Box(sign, "設備の排気筒", new(width * .28f, 3.18f, depth * .26f), new(.28f, .95f, .28f), Dark);
                Box(sign, "排気筒の笠", new(width * .28f, 3.68f, depth * .26f), new(.46f, .09f, .46f), Dark);
            }
            Transform interior = Group(body, "室内設備", Vector3.zero);
            // The InnInteriorRoot goes on the interior group before any interior builder runs,
            // because Soft, Seat and Table look it up from their parent chain.
            var interiorRoot = interior.gameObject.AddComponent<InnInteriorRoot>(); interiorRoot.kind = b.kind; interiorRoot.width = width; interiorRoot.depth = depth;
            FacilityInteriorArt.FinishExisting(interior, width, depth, b.kind);
            FacilityInteriorArt.CutawayRim(interior, width, depth, door, doorway);
            // Kinds without a case here go to MoreInterior, which has its own list.
            switch (b.kind)
            {
                case BuildingKind.TableTennis: Tennis(interior, width, depth); break;
                case BuildingKind.Karaoke: Karaoke(interior, width, depth); break;
                case BuildingKind.KidsRoom: Kids(interior, width, depth); break;
                case BuildingKind.WagashiWorkshop: Wagashi(interior, width, depth); break;
                case BuildingKind.StoneSpa: Stone(interior, width, depth); break;
                case BuildingKind.RelaxSalon: Salon(interior, width, depth); break;
                case BuildingKind.BanquetHall: Banquet(interior, width, depth); break;
                default: MoreInterior(interior, width, depth, b.kind); break;
            }
            var visual = root.AddComponent<FacilityVisual>();
            // The use point is on the floor .65 inside the door, in root space for the same reason
            // as the entry marker. localLook is left at the origin.
            visual.localUse = body.TransformPoint(new Vector3(door, Floor, -depth * .5f + .65f)); visual.localLook = Vector3.zero;
            return root;
        }

        /// <summary>
        /// Draws the kind's emblem on a board at (x, y) of a wall group, at 72% scale. New kinds go
        /// to MoreEmblem; the final else covers StoneSpa, RelaxSalon and any other kind not tested
        /// here.
        /// </summary>
        static void Emblem(Transform p, float x, float y, BuildingKind k)
        {
            Transform g = Group(p, "施設の用途を示す紋", new(x, y, -.19f)); g.localScale = Vector3.one * .72f;
            Box(g, "看板の地", Vector3.zero, new(.7f, .65f, .09f), Accent(k));
            if (MoreGuestFacilities.IsNew(k)) { MoreEmblem(g, k); return; }
            if (k == BuildingKind.TableTennis)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    // Two rackets, tilted ±25° about z so they cross, one red and one white.
                    Transform racket = Group(g, "ラケット", new(side * .13f, .05f, -.08f)); racket.localRotation = Quaternion.Euler(0, 0, side * 25);
                    Round(racket, "ラケット面", Vector3.zero, new(.25f, .025f, .25f), side < 0 ? Red : White, PrimitiveType.Cylinder).transform.localRotation = Quaternion.Euler(90, 0, 0);
                    Box(racket, "グリップ", new(0, -.16f, 0), new(.065f, .19f, .04f), Wood);
                }
            }
            else if (k == BuildingKind.Karaoke)
                for (int i = 0; i < 2; ++i)
                {
                    Round(g, "音符", new((i - .5f) * .3f, -.13f, -.07f), new(.18f, .025f, .14f), Gold, PrimitiveType.Cylinder).transform.localRotation = Quaternion.Euler(90, 0, 0);
                    Box(g, "音符の軸", new((i - .5f) * .3f + .07f, .03f, -.07f), new(.035f, .35f, .035f), Gold);
                }
            else if (k == BuildingKind.KidsRoom)
                for (int i = 0; i < 3; ++i) Box(g, "積み木の印", new((i - 1) * .19f, (i % 2) * .13f - .08f, -.07f), new(.16f, .16f, .04f), i == 0 ? Red : i == 1 ? Blue : White);
            else if (k == BuildingKind.WagashiWorkshop)
                for (int i = -1; i <= 1; ++i) Round(g, "和菓子の印", new(i * .18f, 0, -.1f), Vector3.one * .18f, i == 0 ? Red : White, PrimitiveType.Sphere);
            else if (k == BuildingKind.BanquetHall)
            {
                Box(g, "お膳の印", new(0, -.1f, -.09f), new(.52f, .055f, .04f), Gold);
                for (int i = -1; i <= 1; ++i) Round(g, "お椀の印", new(i * .16f, .02f, -.08f), new(.13f, .04f, .13f), White, PrimitiveType.Cylinder).transform.localRotation = Quaternion.Euler(90, 0, 0);
            }
            else for (int i = -1; i <= 1; ++i) Round(g, "花と温石の印", new(i * .15f, Mathf.Abs(i) * -.07f, -.07f), new(.14f, .03f, .32f), White, PrimitiveType.Cylinder).transform.localRotation = Quaternion.Euler(90, i * 24, 0);
        }

        /// <summary>
        /// Builds a seat group at `at` and returns it so callers can turn it and attach an activity
        /// point. The seat top sits at Floor + height - .06. The legs sit at ±.2, ±.18 and run from
        /// Floor up to Floor + .76 × height; for height .4 that is .304. The backrest stands at
        /// local +z, so the sitter faces local -z.
        /// </summary>
        static Transform Seat(Transform p, Vector3 at, Color c, float height = .4f, bool back = true)
        {
            Transform g = Group(p, "使える腰掛け", at);
            Soft(g, "座面", new(0, Floor + height - .06f, 0), new(.6f, .12f, .58f), c);
            foreach (float x in new[] { -.2f, .2f }) foreach (float z in new[] { -.18f, .18f })
                    Box(g, "椅子の脚", new(x, Floor + height * .38f, z), new(.055f, height * .76f, .055f), Wood);
            if (back) Soft(g, "背もたれ", new(0, Floor + height + .24f, .25f), new(.6f, .48f, .07f), c);
            return g;
        }

        /// <summary>
        /// Table top at Floor + height. The legs are inset .1 from each edge, because ±.5 × (size -
        /// .2) equals ±(half size - .1). Both the top and the legs are built directly under `p`,
        /// not in a group.
        /// </summary>
        static void Table(Transform p, Vector3 at, Vector2 size, Color c, float height = .78f)
        {
            Soft(p, "天板", at + Vector3.up * (Floor + height), new(size.x, .09f, size.y), c);
            foreach (float x in new[] { -.5f, .5f }) foreach (float z in new[] { -.5f, .5f })
                    Box(p, "机の脚", at + new Vector3(x * (size.x - .2f), Floor + height * .48f, z * (size.y - .2f)), new(.065f, height - .05f, .065f), Wood);
        }

        /// <summary>
        /// Cup plus a thin dark disc .065 higher, so the cup reads as filled. Both use Round's
        /// default cylinder.
        /// </summary>
        static void Cup(Transform p, Vector3 at, Color c) { Round(p, "茶器", at, new(.13f, .06f, .13f), c); Round(p, "茶器の中", at + Vector3.up * .065f, new(.105f, .008f, .105f), Dark); }

        /// <summary>
        /// Open shelf whose back panel lies on its local +z side, so callers turn the group to face
        /// the room. The three boards sit at .28, .28 + (height - .12)/2 and .28 + height - .12;
        /// for height 1.25 that is .28, .845 and 1.41.
        /// </summary>
        static void Shelf(Transform p, Vector3 at, float width, float height, float depth)
        {
            Transform g = Group(p, "棚板が見える収納", at);
            Box(g, "棚の背板", new(0, Floor + height * .5f, depth * .5f - .025f), new(width, height, .05f), Wood);
            foreach (float x in new[] { -1f, 1f }) Box(g, "棚の側板", new(x * (width * .5f - .025f), Floor + height * .5f, 0), new(.05f, height, depth), Wood);
            for (int i = 0; i < 3; ++i) Box(g, "棚板", new(0, .28f + i * (height - .12f) * .5f, 0), new(width, .055f, depth), Wood);
        }

        /// <summary>
        /// Table-tennis room: court mat, table on the Table helper, net and strands, a ball, two
        /// facing Work points, and a side shelf of rackets turned -90° onto the left wall.
        /// </summary>
        static void Tennis(Transform p, float w, float d)
        {
            Box(p, "卓球コートの床", new(0, .232f, .15f), new(w - .55f, .015f, d - .6f), new(.43f, .54f, .46f));
            Table(p, new(0, 0, .12f), new(1.35f, 1.9f), Green, .76f);
            for (int side = -1; side <= 1; side += 2)
                Box(p, "卓球台の白線", new(side * .63f, 1.03f, .12f), new(.024f, .012f, 1.82f), White);
            Box(p, "ネット", new(0, 1.13f, .12f), new(1.39f, .18f, .018f), Dark);
            // Thirteen net strands, i from -6 to 6, .1 apart, spanning ±.6 of the 1.39-wide net.
            for (int i = -6; i <= 6; ++i) Box(p, "ネットの網目", new(i * .1f, 1.14f, .106f), new(.008f, .14f, .008f), White);
            Round(p, "卓球の白球", new(.31f, 1.07f, -.18f), Vector3.one * .07f, White, PrimitiveType.Sphere);
            // One Work point at each end, at z = -1.33 and 1.57. Each faces toward the table
            // centred at z = .12.
            foreach (float z in new[] { -1.33f, 1.57f })
                InnActivityPoint.Add(p, new(0, Floor, z), z < 0 ? Vector3.forward : Vector3.back, GuestPose.Work);

            Transform shelf = Group(p, "ラケットとタオルの棚", new(-w * .5f + .23f, 0, .35f));
            shelf.localRotation = Quaternion.Euler(0, -90, 0); Shelf(shelf, Vector3.zero, 1.05f, 1.25f, .26f);
            for (int i = 0; i < 3; ++i)
            {
                float x = (i - 1) * .27f;
                Round(shelf, "ラケットの面", new(x, 1.03f, -.18f), new(.2f, .025f, .2f), i == 1 ? Dark : Red, PrimitiveType.Cylinder).transform.localRotation = Quaternion.Euler(90, 0, 0);
                Box(shelf, "ラケットの握り", new(x, .84f, -.18f), new(.055f, .22f, .035f), Wood);
            }
        }

        /// <summary>
        /// Karaoke room: carpet, two side sofas with Drink points, a low table with cups, a screen
        /// on an AV rack at the back wall, two speakers, a mic stand and a Greet point.
        /// </summary>
        static void Karaoke(Transform p, float w, float d)
        {
            Box(p, "吸音カーペット", new(0, .23f, 0), new(w - .26f, .015f, d - .26f), Plum);
            foreach (int side in new[] { -1, 1 })
            {
                // Each sofa is turned ±90° about y. Its activity point is given in the sofa's own
                // frame, so the point turns with it.
                Transform sofa = Seat(p, new(side * (w * .5f - .57f), 0, .1f), new(.38f, .32f, .4f), .4f);
                sofa.localRotation = Quaternion.Euler(0, -side * 90, 0);
                InnActivityPoint.Add(sofa, new(0, Floor, 0), Vector3.back, GuestPose.Drink, .4f, sofa);
            }
            Table(p, new(0, 0, .1f), new(.86f, .75f), Dark, .56f);
            Cup(p, new(-.22f, .86f, .06f), White); Cup(p, new(.22f, .86f, .18f), White);
            Box(p, "画面を支えるAVラック", new(0, .54f, d * .5f - .3f), new(1.6f, .64f, .38f), Dark);
            Box(p, "モニターの脚", new(0, .98f, d * .5f - .18f), new(.13f, .34f, .12f), Dark);
            Box(p, "カラオケの大画面", new(0, 1.44f, d * .5f - .16f), new(1.45f, .85f, .1f), Dark);
            Box(p, "歌詞の背景", new(0, 1.44f, d * .5f - .22f), new(1.3f, .69f, .02f), Blue);
            for (int bar = 0; bar < 3; ++bar)
                Box(p, "画面の歌詞", new(0, 1.52f - bar * .18f, d * .5f - .24f), new(.9f - bar * .13f, .035f, .012f), White);
            for (int side = -1; side <= 1; side += 2)
            {
                Box(p, "スピーカーの脚", new(side * .98f, .62f, d * .5f - .2f), new(.09f, .81f, .09f), Dark);
                Box(p, "スピーカー", new(side * .98f, 1.4f, d * .5f - .2f), new(.3f, .65f, .3f), Dark);
                Round(p, "スピーカーの振動板", new(side * .98f, 1.44f, d * .5f - .37f), new(.21f, .02f, .21f), Blue, PrimitiveType.Cylinder).transform.localRotation = Quaternion.Euler(90, 0, 0);
            }
            Box(p, "マイクスタンド", new(.7f, .63f, d * .17f), new(.045f, .78f, .045f), Dark); Round(p, "マイク", new(.7f, 1.07f, d * .17f), new(.12f, .13f, .12f), Dark, PrimitiveType.Capsule);
            InnActivityPoint.Add(p, new(.55f, Floor, -.86f), Vector3.forward, GuestPose.Greet);
        }

        /// <summary>
        /// Children's room: a 3 × 3 grid of soft mats, a picture-book shelf, a slide, three blocks,
        /// two Browse points and a Rest seat.
        /// </summary>
        static void Kids(Transform p, float w, float d)
        {
            Color[] mat = { new(.78f, .61f, .38f), new(.52f, .67f, .61f), new(.66f, .56f, .64f) };
            // Mat colour index (x + z) % 3 is constant along each anti-diagonal, so the three
            // colours fall in diagonal stripes.
            for (int x = 0; x < 3; ++x) for (int z = 0; z < 3; ++z)
                    Soft(p, "柔らかい遊びマット", new((x - 1) * .79f, .245f, (z - 1) * .72f), new(.77f, .045f, .7f), mat[(x + z) % 3]);
            Transform shelf = Group(p, "子供用の絵本棚", new(-w * .5f + .28f, 0, d * .25f)); shelf.localRotation = Quaternion.Euler(0, -90, 0);
            Shelf(shelf, Vector3.zero, 1.18f, .78f, .4f);
            for (int i = 0; i < 5; ++i) Box(p, "絵本", new(-w * .5f + .51f, .69f, d * .25f + (i - 2) * .18f), new(.12f, .31f, .12f), mat[i % 3]);
            Transform slide = Group(p, "小さなすべり台", new(w * .5f - .88f, 0, d * .24f));
            Box(slide, "すべり台の踏台", new(0, .67f, .14f), new(.6f, .9f, .6f), Gold);
            Soft(slide, "角の丸い滑り面", new(0, .6f, -.35f), new(.58f, .1f, 1.1f), Red).transform.localRotation = Quaternion.Euler(-35, 0, 0);
            for (int i = 0; i < 3; ++i) Box(slide, "すべり台の段", new(0, .37f + i * .27f, .66f - i * .14f), new(.47f, .12f, .23f), Wood);
            foreach (float s in new[] { -1f, 1f }) Box(slide, "滑り面の縁", new(s * .28f, .7f, -.35f), new(.055f, .12f, 1.1f), Gold).transform.localRotation = Quaternion.Euler(-35, 0, 0);
            for (int i = 0; i < 3; ++i) Soft(p, "積み木", new((i - 1) * .29f, .37f, d * .5f - .52f), Vector3.one * .27f, mat[i]);
            // Browse points at x = ±.53, .5 in front of the centre, facing +z.
            foreach (int side in new[] { -1, 1 }) InnActivityPoint.Add(p, new(side * .53f, Floor, -.5f), Vector3.forward, GuestPose.Browse, .12f);
            Transform sofa = Seat(p, new(-w * .5f + .58f, 0, -d * .5f + .78f), Blue, .4f);
            InnActivityPoint.Add(sofa, new(0, Floor, 0), Vector3.forward, GuestPose.Rest, .4f, sofa);
        }

        /// <summary>
        /// Sweets workshop: three work tables with boards, half-made sweets, spatulas and a Work
        /// point each, plus a back shelf of ingredient jars.
        /// </summary>
        static void Wagashi(Transform p, float w, float d)
        {
            for (int i = -1; i <= 1; ++i)
            {
                float x = i * w * .27f;
                Table(p, new(x, 0, .47f), new(w * .24f, .85f), Wood, .76f);
                Box(p, "菓子づくりの板", new(x, 1.05f, .4f), new(.62f, .028f, .42f), Cream);
                for (int j = -1; j <= 1; ++j) Round(p, "作りかけの練り切り", new(x + j * .16f, 1.12f, .4f), new(.13f, .07f, .13f), j == 0 ? Red : j < 0 ? Green : White, PrimitiveType.Sphere);
                Box(p, "菓子のへら", new(x + .31f, 1.08f, .24f), new(.035f, .018f, .3f), Wood);
                InnActivityPoint.Add(p, new(x, Floor, -.36f), Vector3.forward, GuestPose.Work);
            }
            Shelf(p, new(0, 0, d * .5f - .32f), w - .65f, 1.5f, .43f);
            for (int row = 0; row < 2; ++row) for (int i = 0; i < 7; ++i)
                {
                    // Jar rows sit at .28 + (row + 1) × .69 + .14, which is 1.11 and 1.80. Seven
                    // jars per row sit w × .105 apart around the centre and alternate cream and
                    // red.
                    float y = .28f + (row + 1) * .69f + .14f;
                    Round(p, "餡と粉の容器", new((i - 3) * w * .105f, y, d * .5f - .34f), new(.25f, .12f, .25f), i % 2 == 0 ? Cream : Red);
                    Round(p, "材料容器のふた", new((i - 3) * w * .105f, y + .13f, d * .5f - .34f), new(.28f, .025f, .28f), Wood);
                }
        }

        /// <summary>
        /// Reclining bench shared by the stone spa (stone true) and the salon (stone false); the
        /// flag changes the group name and the base colour. The Rest point is given in the bench's
        /// frame, so callers can turn the bench with yaw.
        /// </summary>
        static void WarmBench(Transform p, Vector3 at, float yaw, Color color, bool stone)
        {
            Transform bench = Group(p, stone ? "温石の休憩ベンチ" : "施術リクライニングチェア", at);
            bench.localRotation = Quaternion.Euler(0, yaw, 0);
            Soft(bench, "ベンチの土台", new(0, .42f, 0), new(.82f, .4f, 1.35f), stone ? Dark : Wood);
            Soft(bench, "座面のマット", new(0, .65f, -.13f), new(.76f, .08f, .94f), color);
            Soft(bench, "傾いた背もたれ", new(0, .92f, .46f), new(.76f, .66f, .11f), color).transform.localRotation = Quaternion.Euler(-17, 0, 0);
            Soft(bench, "頭の枕とタオル", new(0, 1.24f, .51f), new(.6f, .12f, .17f), White);
            InnActivityPoint.Add(bench, new(0, Floor, -.15f), Vector3.back, GuestPose.Rest, .47f, bench);
        }

        /// <summary>
        /// Stone spa: floor finish, three stone benches at x = i × w × .27, a linen shelf turned
        /// onto the left wall, and a wall thermometer.
        /// </summary>
        static void Stone(Transform p, float w, float d)
        {
            Box(p, "温石の仕上げ床", new(0, .228f, 0), new(w - .24f, .013f, d - .24f), new(.49f, .48f, .43f));
            for (int i = -1; i <= 1; ++i) WarmBench(p, new(i * w * .27f, 0, .45f), 0, new(.64f, .61f, .52f), true);
            Transform linen = Group(p, "温浴着の収納", new(-w * .5f + .25f, 0, d * .3f)); linen.localRotation = Quaternion.Euler(0, -90, 0);
            Shelf(linen, Vector3.zero, .68f, 1.4f, .35f);
            for (int i = 0; i < 2; ++i) Soft(linen, "畳んだ温浴着", new(0, .38f + i * .64f, -.02f), new(.49f, .15f, .28f), i == 0 ? Cream : Green);
            Box(p, "温度計の支柱", new(0, .99f, d * .5f - .1f), new(.06f, 1.56f, .06f), Dark); Box(p, "壁の温度計", new(0, 1.79f, d * .5f - .1f), new(.34f, .22f, .04f), Dark);
            Box(p, "温度の表示", new(0, 1.79f, d * .5f - .13f), new(.23f, .07f, .012f), Gold);
        }

        /// <summary>
        /// Salon: two reclining chairs with a screen between them, a towel cart and an oil shelf
        /// turned onto the right wall.
        /// </summary>
        static void Salon(Transform p, float w, float d)
        {
            foreach (int i in new[] { -1, 1 }) WarmBench(p, new(i * w * .28f, 0, .48f), 0, new(.67f, .75f, .67f), false);
            Box(p, "施術席の目隠し", new(0, .97f, .62f), new(.08f, 1.42f, 1.62f), Cream);
            Transform cart = Group(p, "タオルとオイルのワゴン", new(-w * .5f + .33f, 0, -.78f));
            Table(cart, Vector3.zero, new(.48f, .52f), Wood, .6f);
            // Three rolled towels stacked .09 apart starting at .94.
            for (int i = 0; i < 3; ++i) Soft(cart, "巻いたタオル", new(0, .96f - .02f + i * .09f, 0), new(.36f, .08f, .22f), White);
            Transform shelf = Group(p, "施術用の小物棚", new(w * .5f - .26f, 0, -.65f)); shelf.localRotation = Quaternion.Euler(0, 90, 0);
            Shelf(shelf, Vector3.zero, .7f, .95f, .32f);
            for (int row = 0; row < 2; ++row) for (int i = -1; i <= 1; ++i)
                {
                    Round(shelf, "施術オイル", new(i * .19f, .40f + row * .415f, -.03f), new(.11f, .1f, .11f), Gold);
                    Round(shelf, "ボトルのキャップ", new(i * .19f, .51f + row * .415f, -.03f), new(.065f, .025f, .065f), Dark);
                }
        }

        /// <summary>
        /// Banquet hall: tatami floor with border lines, four low tables each with two cushions and
        /// place settings, and an alcove with a scroll and a vase.
        /// </summary>
        static void Banquet(Transform p, float w, float d)
        {
            Box(p, "宴会の畳敷き", new(0, .232f, 0), new(w - .25f, .018f, d - .25f), new(.67f, .69f, .49f));
            // Border lines start .5 in from the left edge and repeat every 1 while x < w/2. For w
            // = 5.4: -2.2, -1.2, -.2, .8 and 1.8, five lines.
            for (float x = -w * .5f + .5f; x < w * .5f; ++x) Box(p, "畳の縁", new(x, .247f, 0), new(.035f, .008f, d - .3f), Green);
            // Tables sit at the four combinations of x = ±w × .23 and z = ±d × .18.
            foreach (float x in new[] { -w * .23f, w * .23f }) foreach (float z in new[] { -d * .18f, d * .18f })
                {
                    Table(p, new(x, 0, z), new(1.72f, .65f), new(.39f, .27f, .22f), .43f);
                    foreach (int s in new[] { -1, 1 })
                    {
                        Transform g = Group(p, "食事席の座布団", new(x, .29f, z + s * .7f));
                        Soft(g, "座布団", Vector3.zero, new(.58f, .11f, .56f), Blue);
                        // Each cushion's Eat point faces (0, 0, -s), back toward the table across
                        // z, and its plate, food and cup are set on that side of the table.
                        InnActivityPoint.Add(g, new(0, -.07f, 0), new(0, 0, -s), GuestPose.Eat, .13f, g);
                        Round(p, "お膳の皿", new(x + s * .38f, .72f, z), new(.27f, .025f, .24f), White);
                        Round(p, "お膳の料理", new(x + s * .38f, .77f, z), new(.15f, .035f, .13f), s < 0 ? Red : Green, PrimitiveType.Sphere);
                        Cup(p, new(x + s * .62f, .76f, z + .07f), Blue);
                    }
                }
            Transform alcove = Group(p, "床の間", new(0, 0, d * .5f - .27f));
            Box(alcove, "床の間の板", new(0, .32f, 0), new(2.1f, .2f, .42f), Wood);
            Box(alcove, "床の間の独立背板", new(0, 1.15f, .13f), new(2f, 1.86f, .06f), Wood);
            Box(alcove, "掛軸", new(0, 1.35f, -.08f), new(.61f, 1.12f, .028f), Cream);
            Box(alcove, "掛軸の墨", new(0, 1.4f, -.1f), new(.1f, .52f, .012f), Dark);
            Round(alcove, "花器", new(.66f, .58f, 0), new(.21f, .22f, .21f), Blue);
            Box(alcove, "生け花の枝", new(.66f, .92f, 0), new(.025f, .45f, .025f), Green);
        }

        /// <summary>
        /// Builds the interior for InnMutualOffice, which returns early. Every other kind gets the
        /// joint-procurement layout: a shelf of totes, a sorting conveyor with a moving crate, a
        /// delivery cart and a desk. Seat and Table require an InnInteriorRoot above `p`.
        /// </summary>
        public static void InfrastructureInterior(Transform p, float w, float d, BuildingKind kind)
        {
            if (kind == BuildingKind.InnMutualOffice)
            {
                Transform desk = Group(p, "共済の相談カウンター", new(0, 0, d * .08f));
                Table(desk, Vector3.zero, new(w * .68f, .85f), Wood, .76f);
                Box(desk, "申請書の束", new(-.42f, 1.03f, 0), new(.57f, .1f, .43f), White);
                Box(desk, "申請書の表紙", new(-.42f, 1.09f, 0), new(.55f, .015f, .41f), Green);
                BookingScreen(desk, new(.62f, 1.28f, .12f), .45f);
                // The Rest point uses the seat's local position plus Floor and is added to `p`, so
                // it does not turn with the seat.
                Transform guest = Seat(p, new(0, 0, -d * .23f), Green); InnActivityPoint.Add(p, guest.localPosition + Vector3.up * Floor, Vector3.forward, GuestPose.Rest, .4f, guest);

                Transform records = Group(p, "共済の契約記録", new(0, 0, d * .5f - .32f));
                Shelf(records, Vector3.zero, w - .65f, 1.55f, .48f);
                for (int i = -4; i <= 4; ++i)
                    Box(records, "加入者の契約ファイル", new(i * .29f, .64f, 0), new(.21f, .53f, .32f), i % 2 == 0 ? Green : Cream);
                Box(records, "保管金庫", new(w * .28f, 1.34f, 0), new(.73f, .57f, .48f), Blue);
                Round(records, "金庫のダイヤル", new(w * .28f, 1.34f, -.26f), new(.17f, .035f, .17f), Gold, PrimitiveType.Cylinder).transform.localRotation = Quaternion.Euler(90, 0, 0);
                Shield(p, new(-w * .5f + .12f, 1.3f, 0), true);
                return;
            }
            // Procurement layout. The tote shelf is on the right (x = w × .29); the conveyor runs
            // down the middle.
            Box(p, "荷捌きの防滑床", new(0, .232f, 0), new(w - .4f, .02f, d - .4f), Color.Lerp(Dark, Cream, .5f));
            Transform storage = Group(p, "店舗別の共同仕入れ棚", new(w * .29f, 0, d * .14f));
            Shelf(storage, Vector3.zero, w * .29f, 1.6f, d * .48f);
            // 3 rows × 3 totes on the shelf, w × .08 apart. The middle one is blue.
            for (int row = 0; row < 3; ++row) for (int i = -1; i <= 1; ++i)
                    StockTote(storage, new(i * w * .08f, .46f + row * .52f, -d * .14f), w * .07f, i == 0 ? Blue : Cream);
            Transform sortLine = Group(p, "店舗別に仕分ける搬送台", new(0, Floor, -d * .05f));
            Conveyor(sortLine, d * .47f);
            Transform crate = Group(sortLine, "仕分け中の荷箱", new(0, .7f, -d * .15f));
            StockTote(crate, Vector3.zero, .52f, Cream);
            // The sorter's AutomationFacilityMotion sits on the conveyor group itself and gets
            // only load and beltTravel; carriage, lift and arm are left unset here.
            var sorter = sortLine.gameObject.AddComponent<AutomationFacilityMotion>();
            sorter.load = crate; sorter.beltTravel = d * .28f; sorter.Track(crate);

            Transform cart = Group(p, "共同配送の小型電動運搬車", new(-w * .28f, Floor, -d * .1f));
            Box(cart, "運搬車の荷台", new(0, .45f, .38f), new(1.15f, .22f, 1.65f), Blue);
            Box(cart, "運搬車の運転席", new(0, .78f, -.65f), new(1.15f, 1.1f, .72f), White);
            Box(cart, "運転席の前窓", new(0, 1f, -1.025f), new(.94f, .42f, .025f), Blue);
            for (int axle = -1; axle <= 1; axle += 2)
                for (int side = -1; side <= 1; side += 2)
                    Round(cart, "運搬車のタイヤ", new(axle * .6f, Floor, side * .67f), new(.42f, .11f, .42f), Dark, PrimitiveType.Cylinder).transform.localRotation = Quaternion.Euler(0, 0, 90);
            for (int load = -1; load <= 1; ++load) StockTote(cart, new(0, .73f, .3f + load * .45f), .7f, Cream);

            Table(p, new(-w * .29f, 0, d * .36f), new(1.7f, .72f), Wood, .76f);
            BookingScreen(p, new(-w * .29f, 1.3f, d * .36f), .55f);
            InnActivityPoint.Add(p, new(-w * .29f, Floor, d * .36f - .85f), Vector3.forward, GuestPose.Work);
            InnActivityPoint.Add(p, new(w * .29f, Floor, -d * .33f), Vector3.forward, GuestPose.Work);
        }
        /// <summary>
        /// Shield emblem. The lower point is a square turned 45° about z, and the house roof inside
        /// is another 45° square. With side true the whole group is turned 90° to hang on a side
        /// wall.
        /// </summary>
        static void Shield(Transform p, Vector3 at, bool side = false)
        {
            Transform g = Group(p, "共済の盾の紋", at); if (side) g.localRotation = Quaternion.Euler(0, 90, 0);
            Box(g, "共済の盾", Vector3.zero, new(.58f, .6f, .07f), Gold);
            Box(g, "盾の下端", new(0, -.28f, 0), new(.4f, .4f, .07f), Gold).transform.localRotation = Quaternion.Euler(0, 0, 45);
            Box(g, "盾の中の小さな宿", new(0, -.06f, -.05f), new(.25f, .24f, .03f), White); Box(g, "宿を守る屋根", new(0, .1f, -.05f), new(.23f, .23f, .03f), White).transform.localRotation = Quaternion.Euler(0, 0, 45);
        }

        /// <summary>
        /// Entrance decoration. InnMutualOffice gets a shield. JointProcurementCenter reuses the
        /// warehouse entrance, passing ReserveWarehouse so it gets past AutomationEntrance's kind
        /// check, and adds three tags. Any other kind draws nothing.
        /// </summary>
        public static void InfrastructureEntrance(Transform p, BuildingKind kind)
        {
            if (kind == BuildingKind.InnMutualOffice) Shield(p, new(.78f, 1.33f, -.17f));
            else if (kind == BuildingKind.JointProcurementCenter)
            {
                AutomationEntrance(p, BuildingKind.ReserveWarehouse);
                for (int i = -1; i <= 1; ++i) Box(p, "共同仕入れの荷札", new(.8f + i * .12f, 1.25f, -.2f), new(.1f, .24f, .045f), i == 0 ? Gold : Cream);
            }
        }

        /// <summary>
        /// Public entry points that forward to the detailed station and cabin builders below.
        /// </summary>
        public static GameObject CreateRopewayStation(Building b, Vector3 entry) => DetailedRopewayStation(b, entry);
        public static Transform RopewayCabin(Transform parent) => DetailedRopewayCabin(parent);

        /// <summary>
        /// Builds the interior for inn expansion rooms by kind: reception lobby, dining and staff
        /// canteen, smoking room, linen store, cold store and maintenance room. A kind matching
        /// none of the branches gets nothing.
        /// </summary>
        public static void ExpansionInterior(Transform p, float w, float d, BuildingKind k)
        {
            if (k == BuildingKind.ReceptionLobby)
            {
                Table(p, new(w * .22f, 0, d * .18f), new(w * .4f, .65f), Wood, 1);
                Box(p, "受付端末", new(w * .24f, 1.43f, d * .13f), new(.52f, .43f, .055f), Dark);
                Box(p, "鍵の仕分け棚", new(w * .22f, 1.45f, d * .5f - .3f), new(w * .4f, .65f, .17f), Wood);
                for (int i = 0; i < 8; ++i) Box(p, "部屋番号の札", new(w * .08f + i * .13f, 1.48f, d * .5f - .4f), new(.08f, .23f, .035f), Gold);
                InnActivityPoint.Add(p, new(w * .2f, Floor, d * .18f - .75f), Vector3.forward, GuestPose.Greet);
                // Three waiting seats on the left, .82 apart in z and turned 90°. Their Rest
                // points are added to `p` facing +x.
                for (int i = 0; i < 3; ++i) { Transform s = Seat(p, new(-w * .29f, 0, (i - 1) * .82f), Green); s.localRotation = Quaternion.Euler(0, 90, 0); InnActivityPoint.Add(p, s.localPosition + Vector3.up * Floor, Vector3.right, GuestPose.Rest, .4f, s); }
                Table(p, new(-.1f * w, 0, 0), new(.65f, 1.6f), Wood, .48f);
            }
            else if (InnExpansion.Dining(k) || k == BuildingKind.StaffCanteen)
            {
                bool priv = k == BuildingKind.PrivateDining;
                // GrandDining gets 3 tables and every other dining kind 2.
                int tables = k == BuildingKind.GrandDining ? 3 : 2;
                for (int i = 0; i < tables; ++i)
                {
                    // Tables are centred in z with spacing (d - .9)/tables. For d = 4 and 2
                    // tables, the spacing is 1.55, giving z = -.775 and .775.
                    float z = (i - (tables - 1) * .5f) * (d - .9f) / tables;
                    Table(p, new(0, 0, z), new(w * .45f, .72f), Wood, .68f);
                    for (int side = -1; side <= 1; side += 2)
                    {
                        Transform s = Seat(p, new(side * w * .32f, 0, z), priv ? Plum : Green);
                        s.localRotation = Quaternion.Euler(0, -side * 90, 0);
                        // Each seat faces (-side, 0, 0), toward the table between the pair at x =
                        // ±w × .32.
                        InnActivityPoint.Add(p, s.localPosition + Vector3.up * Floor, new(-side, 0, 0), GuestPose.Eat, .4f, s);
                        Cup(p, new(side * .32f, .98f, z), White);
                        Round(p, "食事の皿", new(side * .58f, .96f, z), new(.35f, .025f, .27f), White);
                    }
                    // Private dining gets a lattice screen halfway to the next table, so n tables
                    // get n - 1 screens.
                    if (priv && i < tables - 1) Box(p, "席を分ける透かし衝立", new(0, .86f, z + (d - .9f) / tables * .5f), new(w * .7f, 1.24f, .08f), Wood);
                }
                if (k == BuildingKind.StaffCanteen)
                {
                    Box(p, "給茶機", new(w * .5f - .36f, .86f, d * .5f - .39f), new(.48f, 1.18f, .48f), White);
                    Round(p, "炊飯器", new(-w * .5f + .42f, .84f, d * .5f - .39f), new(.52f, .23f, .46f), White, PrimitiveType.Cylinder);
                }
            }
            else if (k == BuildingKind.SmokingRoom)
            {
                Box(p, "専用排気ファン", new(0, 1.7f, d * .5f - .16f), new(.7f, .5f, .15f), Dark);
                for (int side = -1; side <= 1; side += 2)
                {
                    Table(p, new(side * w * .27f, 0, d * .15f), new(.65f, .42f), Wood, .9f);
                    Round(p, "卓上灰皿", new(side * w * .27f, 1.2f, d * .15f), new(.18f, .035f, .18f), Dark, PrimitiveType.Cylinder);
                    InnActivityPoint.Add(p, new(side * w * .27f, Floor, -d * .18f), Vector3.forward, GuestPose.Rest);
                }
            }
            else if (k == BuildingKind.LinenStore)
            {
                Shelf(p, new(0, 0, d * .5f - .31f), w - .6f, 1.68f, .42f);
                // 3 levels × 6 columns × 2 piles gives 36 folded stacks. Columns step (w - .8)/6,
                // which is .533 for w = 4, centred by (i - 2.5). Each stack is (w - .9)/7 wide, so
                // neighbours leave a small gap.
                for (int level = 0; level < 3; ++level) for (int i = 0; i < 6; ++i) for (int pile = 0; pile < 2; ++pile)
                            Soft(p, "畳んだタオルと浴衣", new((i - 2.5f) * (w - .8f) / 6f, .37f + level * .72f + pile * .08f, d * .5f - .34f), new((w - .9f) / 7f, .07f, .29f), i % 2 == 0 ? Cream : White);
                InnActivityPoint.Add(p, new(0, Floor, -.3f), Vector3.forward, GuestPose.Work);
            }
            else if (k == BuildingKind.ColdStore)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    Box(p, "業務用冷蔵庫", new(side * w * .27f, 1.05f, d * .24f), new(w * .34f, 1.72f, .75f), new(.65f, .7f, .68f));
                    Box(p, "断熱扉の継目", new(side * w * .27f, 1.07f, d * .24f - .39f), new(.025f, 1.5f, .018f), Dark);
                    Box(p, "扉の取手", new(side * w * .27f - .12f, 1.12f, d * .24f - .43f), new(.055f, .42f, .06f), Dark);
                    InnActivityPoint.Add(p, new(side * w * .27f, Floor, d * .24f - .88f), Vector3.forward, GuestPose.Work);
                }
                Box(p, "食材の搬入台車", new(0, .35f, -d * .22f), new(.8f, .22f, .65f), Wood);
            }
            else if (k == BuildingKind.MaintenanceRoom)
            {
                Table(p, new(0, 0, d * .25f), new(w - .65f, .74f), Wood, .88f);
                Box(p, "工具の壁掛け", new(0, 1.47f, d * .5f - .18f), new(w - .75f, .7f, .07f), Dark);
                for (int i = -3; i <= 3; ++i)
                {
                    Box(p, "整列した工具", new(i * .29f, 1.48f, d * .5f - .25f), new(.07f, .36f, .05f), Gold);
                    Round(p, "工具の頭", new(i * .29f, 1.68f, d * .5f - .25f), new(.15f, .035f, .15f), White, PrimitiveType.Cylinder).transform.localRotation = Quaternion.Euler(90, 0, 0);
                }
                Box(p, "配電盤", new(-w * .5f + .28f, 1, -d * .05f), new(.3f, 1.27f, .7f), White);
                InnActivityPoint.Add(p, new(0, Floor, d * .25f - .85f), Vector3.forward, GuestPose.Work);
            }
        }

        /// <summary>
        /// Fills open plazas. ArrivalSquare and RiverTerrace get two benches; ArrivalSquare adds a
        /// map board and RiverTerrace a waterside fence. Every other kind gets a row of stalls,
        /// plus lanterns when it is FestivalSquare.
        /// </summary>
        public static void ExpansionPlaza(Transform p, float w, float d, BuildingKind k, Vector3 entry)
        {
            if (k == BuildingKind.ArrivalSquare || k == BuildingKind.RiverTerrace)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    Transform seat = Seat(p, new(side * w * .26f, 0, d * .2f), Wood, .43f, true); InnActivityPoint.Add(p, seat.localPosition + Vector3.up * Floor, Vector3.back, GuestPose.Rest, .43f, seat);
                }
                if (k == BuildingKind.ArrivalSquare)
                { Box(p, "案内地図の支柱", new(0, 1, d * .32f), new(.14f, 1.7f, .14f), Wood); Box(p, "温泉街の案内図", new(0, 1.5f, d * .32f), new(1.5f, .94f, .09f), Cream); for (int i = 0; i < 3; ++i) Box(p, "案内図の通り", new((i - 1) * .36f, 1.5f, d * .32f - .06f), new(.08f, .65f, .02f), Green); }
                else
                {
                    float wallZ = d * .5f - .12f, wallW = w * .78f;
                    // The fence sits on the back (+z) edge, so the entrance breaks it only when
                    // the entry lies beyond that edge, tested with the same half-extent comparison
                    // Create uses.
                    bool entranceHere = entry.z > 0 && Mathf.Abs(entry.z) / (d * .5f) > Mathf.Abs(entry.x) / (w * .5f);
                    // The gap centre follows entry.x but stays .65 inside each fence end.
                    float doorX = Mathf.Clamp(entry.x, -wallW * .5f + .65f, wallW * .5f - .65f);
                    // The entrance lies wholly between the two rows of posts; both
                    // rails on that side become one continuous gap rather than
                    // cutting inside a post-to-post span.
                    bool Opening(float x) => entranceHere && Mathf.Abs(x - doorX) < .66f;
                    // Two rail heights, .42 and 1.19. Runs shorter than .02 are skipped, which
                    // happens when the gap meets a fence end.
                    void Rails(float from, float to) { if (to - from < .02f) return; foreach (float y in new[] { .42f, 1.19f }) Box(p, "水辺の連続した横桟", new((from + to) * .5f, y, wallZ), new(to - from, .075f, .09f), Wood); }
                    // Seven posts at i × w × .13. Any post within .66 of the gap centre is left
                    // out.
                    for (int i = -3; i <= 3; ++i) if (!Opening(i * w * .13f)) Box(p, "水辺に面した柵", new(i * w * .13f, .72f, wallZ), new(.09f, 1.02f, .09f), Wood);
                    // With an entrance, the rails stop at doorX ± .66 and new posts go at ± .7,
                    // just outside the gap. Both rail runs extend .045 (half a post) past the
                    // fence ends.
                    if (entranceHere)
                    { Rails(-wallW * .5f - .045f, doorX - .66f); Rails(doorX + .66f, wallW * .5f + .045f);
                      foreach (float x in new[] { doorX - .7f, doorX + .7f }) Box(p, "入口脇の柵柱", new(x, .72f, wallZ), new(.09f, 1.02f, .09f), Wood); }
                    else Rails(-wallW * .5f - .045f, wallW * .5f + .045f);
                    // Bars divide the fence into equal pieces of at most .23. For w = 4, wallW
                    // 3.12 gives ceil(13.6) = 14 pieces, so 13 inner bars about .223 apart, minus
                    // those in the gap.
                    int bars = Mathf.CeilToInt(wallW / .23f);
                    for (int i = 1; i < bars; ++i) { float x = -wallW * .5f + wallW * i / bars; if (!Opening(x)) Box(p, "水辺の落下防止格子", new(x, .8f, wallZ), new(.035f, .72f, .04f), Wood); }
                }
            }
            else
            {
                // FestivalSquare gets three stalls and every other kind reaching here gets two.
                int stalls = k == BuildingKind.FestivalSquare ? 3 : 2;
                for (int i = 0; i < stalls; ++i)
                {
                    // Stall centres step w/(stalls + .3) while stall bodies are w/(stalls + .55)
                    // wide, so bodies never touch. For w = 5 and 3 stalls the step is 1.515 and
                    // the width 1.408.
                    float x = (i - (stalls - 1) * .5f) * w / (stalls + .3f);
                    Transform stall = Group(p, "広場の屋台", new(x, 0, d * .23f));
                    float sw = w / (stalls + .55f);
                    Box(stall, "屋台の販売台", new(0, .69f, 0), new(sw, 1, .64f), Wood);
                    Box(stall, "日除けの屋根", new(0, 1.78f, 0), new(sw + .2f, .12f, 1.25f), i % 2 == 0 ? Red : Green);
                    foreach (float s in new[] { -1f, 1f }) Box(stall, "屋台の柱", new(s * (sw * .5f - .08f), 1.03f, .3f), new(.08f, 1.6f, .08f), Wood);
                    for (int j = -1; j <= 1; ++j) Round(stall, k == BuildingKind.MarketSquare ? "朝採りの果物" : "屋台の商品", new(j * sw * .23f, 1.26f, -.05f), new(.22f, .13f, .22f), k == BuildingKind.MarketSquare ? Gold : White, PrimitiveType.Sphere);
                    InnActivityPoint.Add(p, new(x, Floor, d * .23f - .85f), Vector3.forward, GuestPose.Browse);
                }
                if (k == BuildingKind.FestivalSquare)
                {
                    for (int i = -3; i <= 3; ++i) OnsenStyle.Lantern(p, new(i * w * .12f, 2.08f, -d * .3f), .55f);
                    Box(p, "提灯をつるす梁", new(0, 2.44f, -d * .3f), new(w - .6f, .07f, .07f), Wood); foreach (float s in new[] { -1f, 1f }) Box(p, "祭りの柱", new(s * (w * .5f - .3f), 1.29f, -d * .3f), new(.12f, 2.58f, .12f), Wood);
                }
            }
        }

        /// <summary>
        /// Accent colours for the kinds MoreGuestFacilities.IsNew reports; unlisted kinds get Gold.
        /// </summary>
        static Color MoreAccent(BuildingKind k) => k switch
        {
            BuildingKind.Arcade => new(.37f,.38f,.53f), BuildingKind.BoardGameSalon => Green,
            BuildingKind.BilliardsDarts => new(.25f,.40f,.35f), BuildingKind.PhotoStudio => Plum,
            BuildingKind.AfterBathLounge => Blue, BuildingKind.TeaCeremony => new(.44f,.51f,.30f),
            BuildingKind.HistoryMuseum => new(.53f,.39f,.26f), BuildingKind.PrivateTheater => new(.35f,.29f,.37f),
            BuildingKind.BuffetRestaurant => Red, BuildingKind.ConferenceRoom => Blue,
            BuildingKind.WorkLounge => Green, _ => Gold,
        };

        /// <summary>
        /// Emblem motifs for the newer kinds. Some kinds share a motif, and the last branch, a
        /// steaming bowl, covers every kind not named.
        /// </summary>
        static void MoreEmblem(Transform g, BuildingKind k)
        {
            if (k == BuildingKind.Arcade || k == BuildingKind.BoardGameSalon)
            { Box(g, "十字と盤の印", new(0,0,-.07f), new(.38f,.11f,.025f), White); Box(g, "十字の縦", new(0,0,-.08f), new(.11f,.38f,.025f), White); }
            else if (k == BuildingKind.PhotoStudio)
            { Box(g, "カメラの印", new(0,0,-.07f), new(.49f,.3f,.03f), White); Round(g, "レンズの印", new(0,0,-.1f), new(.23f,.02f,.23f), Dark, PrimitiveType.Cylinder).transform.localRotation=Quaternion.Euler(90,0,0); }
            else if (k == BuildingKind.ConferenceRoom || k == BuildingKind.WorkLounge || k == BuildingKind.PrivateTheater)
            { Box(g, "スクリーンの印", new(0,.04f,-.08f), new(.48f,.31f,.03f), White); Box(g, "スタンドの印", new(0,-.16f,-.08f), new(.04f,.18f,.03f), White); }
            else if (k == BuildingKind.HistoryMuseum)
            { for (int i=-1;i<=1;i++) Box(g, "資料館の柱", new(i*.15f,-.01f,-.08f), new(.07f,.31f,.03f), White); Box(g, "資料館の梁", new(0,.18f,-.08f), new(.52f,.055f,.03f), White); }
            else if (k == BuildingKind.BilliardsDarts)
            { for (int i=-1;i<=1;i++) Round(g, "遊技球の印", new(i*.16f,Mathf.Abs(i)*-.09f,-.08f), new(.16f,.02f,.16f), i==0?Gold:White, PrimitiveType.Cylinder).transform.localRotation=Quaternion.Euler(90,0,0); }
            else { Round(g, "器の印", new(0,0,-.08f), new(.38f,.02f,.24f), White, PrimitiveType.Cylinder).transform.localRotation=Quaternion.Euler(90,0,0); for (int i=-1;i<=1;i++) Box(g, "器の湯気", new(i*.11f,.19f,-.08f), new(.022f,.13f,.025f), White).transform.localRotation=Quaternion.Euler(0,0,-15); }
        }

        /// <summary>
        /// Dispatches the newer kinds to their room builders. There is no default branch, so an
        /// unlisted kind gets only what FinishExisting and CutawayRim drew.
        /// </summary>
        static void MoreInterior(Transform p, float w, float d, BuildingKind k)
        {
            switch (k)
            {
                case BuildingKind.Arcade: Arcade(p,w,d); break; case BuildingKind.BoardGameSalon: BoardGames(p,w,d); break;
                case BuildingKind.BilliardsDarts: Billiards(p,w,d); break; case BuildingKind.PhotoStudio: Photo(p,w,d); break;
                case BuildingKind.AfterBathLounge: Lounge(p,w,d); break; case BuildingKind.TeaCeremony: TeaRoom(p,w,d); break;
                case BuildingKind.HistoryMuseum: Museum(p,w,d); break; case BuildingKind.PrivateTheater: Theater(p,w,d); break;
                case BuildingKind.BuffetRestaurant: Buffet(p,w,d); break; case BuildingKind.ConferenceRoom: Conference(p,w,d); break;
                case BuildingKind.WorkLounge: WorkRoom(p,w,d); break;
            }
        }
        /// <summary>
        /// Three arcade cabinets along the back wall, one red in the centre and two blue, each with
        /// screen, controls and a Work point .7 in front.
        /// </summary>
        static void Arcade(Transform p,float w,float d)
        {
            Box(p,"遊技場の床",new(0,.23f,0),new(w-.25f,.015f,d-.25f),new(.4f,.4f,.47f));
            for(int i=-1;i<=1;i++){Transform g=Group(p,"アーケード筐体",new(i*w*.26f,0,d*.5f-.65f));Color col=i==0?Red:Blue;
                Soft(g,"筐体の足元",new(0,.64f,0),new(.69f,.84f,.66f),col); Soft(g,"筐体のモニター枠",new(0,1.39f,.12f),new(.72f,.76f,.38f),Dark); Box(g,"ゲーム画面",new(0,1.4f,-.08f),new(.58f,.53f,.025f),i==0?Plum:Green);
                for(int j=0;j<3;j++)Box(g,"ゲーム画面の図形",new((j-1)*.14f,1.41f,-.1f),new(.08f,.08f,.015f),j==0?Gold:White);
                Soft(g,"操作パネル",new(0,1.08f,-.22f),new(.71f,.1f,.35f),Dark);Round(g,"レバー",new(-.18f,1.21f,-.23f),Vector3.one*.1f,Red,PrimitiveType.Sphere);
                for(int j=0;j<3;j++)Round(g,"操作ボタン",new(.05f+j*.1f,1.15f,-.25f),new(.065f,.025f,.065f),Gold,PrimitiveType.Cylinder);
                InnActivityPoint.Add(p,new(i*w*.26f,Floor,d*.5f-1.35f),Vector3.forward,GuestPose.Work);
            }
        }
        /// <summary>
        /// Two game tables at x = ±w × .23, each with a board, six pieces and two seats, plus a
        /// shelf of game boxes at the back.
        /// </summary>
        static void BoardGames(Transform p,float w,float d)
        {
            foreach(float x in new[]{-w*.23f,w*.23f}){Table(p,new(x,0,.28f),new(.86f,.9f),Wood,.68f);Box(p,"ボードゲームの盤",new(x,.96f,.28f),new(.55f,.025f,.55f),Green);
                // Pieces form 2 rows of 3: i % 3 picks the column at -.15, 0 and .15, and i / 3
                // (integer) picks the row at z .15 or .40.
                for(int i=0;i<6;i++)Round(p,"盤上の駒",new(x+(i%3-1)*.15f,1.01f,.15f+i/3*.25f),new(.065f,.065f,.065f),i%2==0?Red:Gold,PrimitiveType.Cylinder);
                // The seat on the -z side is turned 180°, so both sitters face the table. The Work
                // point uses Vector3.back in the seat frame, which is the direction the sitter
                // faces.
                foreach(int s in new[]{-1,1}){Transform seat=Seat(p,new(x,0,.28f+s*.82f),Blue);seat.localRotation=Quaternion.Euler(0,s<0?180:0,0);InnActivityPoint.Add(seat,new(0,Floor,0),Vector3.back,GuestPose.Work,.4f,seat);}}
            Shelf(p,new(0,0,d*.5f-.22f),w-.65f,1.1f,.28f);
            for(int i=0;i<6;i++)Box(p,"ボードゲームの箱",new((i-2.5f)*w*.12f,.92f,d*.5f-.24f),new(w*.09f,.25f,.23f),i%2==0?Red:Green);
        }
        /// <summary>
        /// Billiard table with felt, rails and six pockets on the left, a cue on the wall, a ball
        /// cluster, and a dart board on the right with its own Greet point.
        /// </summary>
        static void Billiards(Transform p,float w,float d)
        {
            Table(p,new(-w*.12f,0,.15f),new(w*.45f,1.9f),Wood,.79f);Box(p,"ビリヤードのフェルト",new(-w*.12f,1.07f,.15f),new(w*.45f-.15f,.025f,1.74f),Green);
            foreach(float x in new[]{-w*.345f,w*.105f})Box(p,"ビリヤードの長いレール",new(x,1.11f,.15f),new(.09f,.09f,1.9f),Dark);
            foreach(float z in new[]{-.8f,1.1f})Box(p,"ビリヤードの短いレール",new(-w*.12f,1.11f,z),new(w*.45f,.09f,.09f),Dark);
            foreach(float x in new[]{-w*.33f,w*.09f})foreach(float z in new[]{-.73f,.15f,1.03f})Round(p,"ビリヤードのポケット",new(x,1.13f,z),new(.14f,.015f,.14f),Dark,PrimitiveType.Cylinder);
            OnsenStyle.Beam(p,"壁のキュー",new(-w*.43f,.28f,d*.38f),new(-w*.35f,1.63f,d*.38f),.026f,.026f,"Siding",Wood);
            // Seven balls placed by i % 3 across and i / 3 along, .14 apart, alternating gold and
            // red.
            for(int i=0;i<7;i++)Round(p,"ビリヤード球",new(-w*.12f+(i%3-1)*.14f,1.14f,.15f+i/3*.14f),Vector3.one*.075f,i%2==0?Gold:Red,PrimitiveType.Sphere);
            InnActivityPoint.Add(p,new(-w*.12f,Floor,-1.25f),Vector3.forward,GuestPose.Work);
            Transform rack=Group(p,"ダーツ台",new(w*.32f,0,d*.5f-.27f));
            Box(rack,"ダーツ台の支柱",new(0,1,0),new(.09f,1.56f,.12f),Wood);
            Box(rack,"ダーツの背板",new(0,1.47f,0),new(.83f,.94f,.09f),Wood);
            // Target rings are drawn from largest to smallest, each .01 nearer the viewer, so
            // smaller rings sit in front of larger ones.
            for(int i=3;i>=1;i--)Round(rack,"ダーツの的",new(0,1.5f,-.07f-(4-i)*.01f),new(i*.19f,.012f,i*.19f),i%2==0?Red:Dark,PrimitiveType.Cylinder).transform.localRotation=Quaternion.Euler(90,0,0);
            InnActivityPoint.Add(p,new(w*.32f,Floor,-.3f),Vector3.forward,GuestPose.Greet);
        }
        /// <summary>
        /// Photo corner: backdrop at the back wall, floor cloth, a tripod camera near the front
        /// looking back, two lights, and a Greet point where the subject stands, facing the camera.
        /// </summary>
        static void Photo(Transform p,float w,float d)
        {
            Transform back=Group(p,"写真撮影セット",new(0,0,d*.5f-.4f));
            Box(back,"背景の支柱",new(0,1.17f,.06f),new(w-.8f,1.9f,.07f),Wood);
            Box(back,"記念撮影の背景紙",new(0,1.15f,-.01f),new(w-1f,1.65f,.025f),new(.68f,.73f,.76f));
            Box(p,"撮影用の敷布",new(0,.232f,.4f),new(w-.8f,.015f,1.4f),new(.77f,.79f,.74f));
            Transform tripod=Group(p,"三脚のカメラ",new(0,0,-.82f));
            // Tripod legs go from the floor to a shared apex at 1.07, using the "Timber" key with
            // a null colour.
            foreach(float x in new[]{-.23f,.23f})OnsenStyle.Beam(tripod,"三脚の脚",new(x,Floor,.13f),new(0,1.07f,0),.035f,.035f,"Timber",null);
            OnsenStyle.Beam(tripod,"三脚の後脚",new(0,Floor,-.27f),new(0,1.07f,0),.035f,.035f,"Timber",null);
            Box(tripod,"カメラ本体",new(0,1.19f,0),new(.39f,.24f,.2f),Dark);
            Round(tripod,"撮影レンズ",new(0,1.19f,.16f),new(.18f,.1f,.18f),Dark,PrimitiveType.Cylinder).transform.localRotation=Quaternion.Euler(90,0,0);
            foreach(float x in new[]{-w*.35f,w*.35f}){Box(p,"撮影照明の支柱",new(x,.93f,.6f),new(.045f,1.42f,.045f),Dark);Soft(p,"撮影用の照明",new(x,1.67f,.6f),new(.45f,.36f,.08f),White);}
            InnActivityPoint.Add(p,new(0,Floor,.58f),Vector3.back,GuestPose.Greet);
        }
        /// <summary>
        /// After-bath lounge: two sofas with Rest points, a low table with a cup, and a back shelf
        /// topped by a water dispenser.
        /// </summary>
        static void Lounge(Transform p,float w,float d)
        {
            foreach(float x in new[]{-w*.28f,w*.28f}){Transform sofa=Seat(p,new(x,0,.2f),new(.48f,.64f,.65f));InnActivityPoint.Add(sofa,new(0,Floor,0),Vector3.back,GuestPose.Rest,.4f,sofa);}
            Table(p,new(0,0,-.28f),new(.6f,.48f),Wood,.44f);Cup(p,new(0,.74f,-.28f),White);
            Shelf(p,new(0,0,d*.5f-.23f),w-.65f,1.1f,.3f);Round(p,"湯上がりの給水器",new(0,1.53f,d*.5f-.23f),new(.32f,.2f,.32f),Blue);Box(p,"給水器の蛇口",new(0,1.41f,d*.5f-.45f),new(.055f,.06f,.17f),Dark);
        }
        /// <summary>
        /// Tea room: tatami, a low table, two cushions with Drink points and cups, an alcove with a
        /// scroll, and a kettle on a hearth board.
        /// </summary>
        static void TeaRoom(Transform p,float w,float d)
        {
            Box(p,"茶室の畳",new(0,.23f,0),new(w-.25f,.015f,d-.25f),new(.65f,.68f,.47f));
            Table(p,new(0,0,.18f),new(1.25f,.72f),Wood,.36f);
            // Cushion points are children of each cushion group at y -.07, which brings the
            // .29-high cushion group back to Floor height.
            foreach(float x in new[]{-.45f,.45f}){Transform g=Group(p,"茶室の座布団",new(x,.29f,-.55f));Soft(g,"座布団",Vector3.zero,new(.55f,.11f,.52f),Green);InnActivityPoint.Add(g,new(0,-.07f,0),Vector3.forward,GuestPose.Drink,.13f,g);Cup(p,new(x,.66f,.1f),Green);}
            Transform alcove=Group(p,"茶室の床の間",new(0,0,d*.5f-.28f));Box(alcove,"床の間の背板",new(0,1.12f,.11f),new(w-.8f,1.8f,.07f),Wood);Box(alcove,"掛軸の紙",new(0,1.31f,.05f),new(.47f,.89f,.025f),Cream);Box(alcove,"掛軸の墨",new(0,1.31f,.03f),new(.055f,.49f,.015f),Dark);
            Round(p,"茶釜",new(w*.31f,.42f,d*.26f),new(.43f,.2f,.43f),Dark);Box(p,"炉の敷板",new(w*.31f,.26f,d*.26f),new(.62f,.055f,.62f),Wood);
        }
        /// <summary>
        /// Three display tables, each with a Browse point; the centre one shows a jar and the side
        /// ones a tool and a label. Behind them hangs a wall map with five hills, raised with
        /// distance from the centre.
        /// </summary>
        static void Museum(Transform p,float w,float d)
        {
            for(int i=-1;i<=1;i++){float x=i*w*.27f;Table(p,new(x,0,d*.25f),new(w*.23f,.65f),Cream,.7f);
                if(i==0){Round(p,"古い甕",new(x,1.21f,d*.25f),new(.35f,.26f,.35f),Wood);Round(p,"甕の口",new(x,1.48f,d*.25f),new(.2f,.02f,.2f),Dark);}
                else{Box(p,"古い暮らしの道具",new(x,1.08f,d*.25f),new(.48f,.21f,.34f),Wood);Box(p,"展示説明板",new(x,1.02f,d*.25f-.25f),new(.32f,.12f,.025f),White);}InnActivityPoint.Add(p,new(x,Floor,-.12f),Vector3.forward,GuestPose.Browse);}
            Transform g=Group(p,"村の歴史の展示",new(0,0,d*.5f-.13f));Box(g,"展示の背板",new(0,1.35f,0),new(w-.7f,1.35f,.07f),Wood);Box(g,"昔の盆地の図",new(0,1.35f,-.06f),new(w-.95f,1.1f,.035f),Cream);
            for(int i=-2;i<=2;i++)Box(g,"図の里山",new(i*.38f,1.3f+Mathf.Abs(i)*.08f,-.09f),new(.25f,.2f,.025f),Green);
        }
        /// <summary>
        /// Back-wall projection screen shared by Theater and Conference: frame, screen surface, two
        /// legs and three coloured image patches.
        /// </summary>
        static void Screen(Transform p,float w,float d)
        {Box(p,"スクリーンを支える枠",new(0,1.38f,d*.5f-.17f),new(w-.65f,1.65f,.14f),Dark);Box(p,"映写スクリーン",new(0,1.38f,d*.5f-.26f),new(w-.9f,1.38f,.025f),new(.68f,.72f,.76f));foreach(float x in new[]{-w*.3f,w*.3f})Box(p,"スクリーンの支持脚",new(x,.65f,d*.5f-.16f),new(.08f,.86f,.1f),Dark);for(int i=-1;i<=1;i++)Box(p,"上映される山の風景",new(i*.42f,1.4f+Mathf.Abs(i)*.09f,d*.5f-.29f),new(.39f,.28f,.012f),i==0?Green:Blue);}
        /// <summary>
        /// Theater: carpet, screen, and 2 rows × 3 seats turned 180° so the sitters face the screen
        /// at +z.
        /// </summary>
        static void Theater(Transform p,float w,float d)
        {Box(p,"映画室のカーペット",new(0,.23f,0),new(w-.25f,.015f,d-.25f),Plum);Screen(p,w,d);foreach(float z in new[]{-.9f,.43f})for(int i=-1;i<=1;i++){Transform s=Seat(p,new(i*w*.22f,0,z),new(.4f,.29f,.36f));s.localRotation=Quaternion.Euler(0,180,0);InnActivityPoint.Add(s,new(0,Floor,0),Vector3.back,GuestPose.Rest,.4f,s);}}
        /// <summary>
        /// Buffet: a long serving table at the back with seven trays (x = i × (w - .95)/7) of three
        /// dishes each, and two dining tables in front with a seat on each side.
        /// </summary>
        static void Buffet(Transform p,float w,float d)
        {float f=d*.5f-.58f;Table(p,new(0,0,f),new(w-.85f,.72f),Cream,.8f);for(int i=-3;i<=3;i++){float x=i*(w-.95f)/7f;Soft(p,"料理のトレー",new(x,1.09f,f),new(.62f,.05f,.47f),Dark);for(int j=0;j<3;j++)Round(p,"料理と果物",new(x+(j-1)*.15f,1.17f,f),Vector3.one*.13f,j==0?Red:j==1?Green:Gold,PrimitiveType.Sphere);}
            foreach(float x in new[]{-w*.26f,w*.26f}){Table(p,new(x,0,-.42f),new(1.15f,1),Wood,.7f);foreach(int s in new[]{-1,1}){Transform c=Seat(p,new(x,0,-.42f+s*.9f),Blue);c.localRotation=Quaternion.Euler(0,s<0?180:0,0);InnActivityPoint.Add(c,new(0,Floor,0),Vector3.back,GuestPose.Eat,.4f,c);Cup(p,new(x+.3f,1.01f,-.42f+s*.22f),White);}}}
        /// <summary>
        /// Laptop at `at`: base, screen tipped back 12°, and a blue display just in front of the
        /// screen.
        /// </summary>
        static void Laptop(Transform p,Vector3 at){Box(p,"ノートPCの台",at,new(.42f,.025f,.3f),Dark);Box(p,"ノートPCの画面",at+new Vector3(0,.14f,.12f),new(.42f,.27f,.025f),Dark).transform.localRotation=Quaternion.Euler(-12,0,0);Box(p,"PCの表示",at+new Vector3(0,.15f,.1f),new(.34f,.2f,.012f),Blue);}
        /// <summary>
        /// Conference: screen plus 2 × 2 desks, each with a seat .55 in front turned 180° toward
        /// the screen.
        /// </summary>
        static void Conference(Transform p,float w,float d)
        {Screen(p,w,d);foreach(float z in new[]{-.85f,.45f})foreach(float x in new[]{-w*.24f,w*.24f}){Table(p,new(x,0,z),new(w*.3f,.53f),Wood,.74f);Box(p,"研修のノート",new(x,1.02f,z),new(.32f,.02f,.23f),White);Transform seat=Seat(p,new(x,0,z-.55f),Blue);seat.localRotation=Quaternion.Euler(0,180,0);InnActivityPoint.Add(seat,new(0,Floor,0),Vector3.back,GuestPose.Work,.4f,seat);}}
        /// <summary>
        /// Work lounge: two desks with laptops and seats turned toward them, plus a back shelf of
        /// six files.
        /// </summary>
        static void WorkRoom(Transform p,float w,float d)
        {foreach(float x in new[]{-w*.24f,w*.24f}){Table(p,new(x,0,.52f),new(w*.35f,.72f),Wood,.74f);Laptop(p,new(x,1.03f,.55f));Transform seat=Seat(p,new(x,0,-.18f),Green);seat.localRotation=Quaternion.Euler(0,180,0);InnActivityPoint.Add(seat,new(0,Floor,0),Vector3.back,GuestPose.Work,.4f,seat);}
            Shelf(p,new(0,0,d*.5f-.24f),w-.7f,1.2f,.3f);for(int i=0;i<6;i++)Box(p,"作業資料のファイル",new((i-2.5f)*.2f,1.01f,d*.5f-.26f),new(.14f,.32f,.24f),i%2==0?Green:White);}

        /// <summary>
        /// Outdoor counterpart of Create. It uses the same footprint and turn logic, but builds a
        /// fenced yard with a gate instead of walls and then fills it with a farm, a river play
        /// area or a dog run. The InnInteriorRoot goes on the body itself, before any Seat or Soft
        /// call.
        /// </summary>
        static GameObject CreateOutdoor(Building b,Vector3 entry,TMP_FontAsset font)
        {
            var def=StudyRules.Def(b.kind);float width=def.w*StudyRules.CellSize-.6f,depth=def.h*StudyRules.CellSize-.6f;
            var root=new GameObject(def.name);Transform body=Group(root.transform,"屋外の遊びと休憩",Vector3.zero);
            // Same wall choice as in Create: the axis whose offset is larger relative to its
            // half-extent wins.
            Vector3 toward=Mathf.Abs(entry.x)/(width*.5f)>Mathf.Abs(entry.z)/(depth*.5f)?new(Mathf.Sign(entry.x),0,0):new(0,0,Mathf.Sign(entry.z));if(toward.sqrMagnitude<.5f)toward=Vector3.back;
            body.localRotation=Quaternion.LookRotation(-toward);Vector3 local=Quaternion.Inverse(body.localRotation)*entry;if(toward.x!=0)(width,depth)=(depth,width);
            var interiorRoot=body.gameObject.AddComponent<InnInteriorRoot>();interiorRoot.kind=b.kind;interiorRoot.width=width;interiorRoot.depth=depth;
            Box(body,"屋外施設の整えた基盤",new(0,.05f,0),new(width,.3f,depth),OnsenStyle.Stone);Box(body,"芝と親水広場の地面",new(0,.21f,0),new(width-.04f,.04f,depth-.04f),b.kind==BuildingKind.RiverPlay?new(.72f,.7f,.6f):new(.52f,.63f,.38f));
            // The gate stays .85 inside each side fence.
            float door=Mathf.Clamp(local.x,-width*.5f+.85f,width*.5f-.85f);
            // Five fence runs, each .12 inside the edge: two along the front on either side of a
            // 1.34-wide gap centred on door, then the left, right and back sides.
            Fence(body,new(-width*.5f+.12f,0,-depth*.5f+.12f),new(door-.67f,0,-depth*.5f+.12f));Fence(body,new(door+.67f,0,-depth*.5f+.12f),new(width*.5f-.12f,0,-depth*.5f+.12f));Fence(body,new(-width*.5f+.12f,0,-depth*.5f+.12f),new(-width*.5f+.12f,0,depth*.5f-.12f));Fence(body,new(width*.5f-.12f,0,-depth*.5f+.12f),new(width*.5f-.12f,0,depth*.5f-.12f));Fence(body,new(-width*.5f+.12f,0,depth*.5f-.12f),new(width*.5f-.12f,0,depth*.5f-.12f));
            Transform gate=Group(body,"屋外施設の門",new(door,0,-depth*.5f+.11f));foreach(float x in new[]{-.7f,.7f})Box(gate,"門の柱",new(x,1.05f,0),new(.12f,1.75f,.12f),Wood);OnsenStyle.Sign(gate,def.name,new(0,1.91f,0),1.7f,Green,font);
            // The entry marker is placed in root space from a world point, which matches because
            // root is still at the origin.
            var frontDoor=Group(root.transform,"街施設の共通入口",body.TransformPoint(new(door,0,-depth*.5f)));frontDoor.localRotation=body.localRotation;
            // Only PettingFarm and RiverPlay are tested; every other outdoor kind gets the dog
            // run.
            if(b.kind==BuildingKind.PettingFarm)Farm(body,width,depth);else if(b.kind==BuildingKind.RiverPlay)River(body,width,depth,door);else Dogs(body,width,depth);
            var visual=root.AddComponent<FacilityVisual>();visual.localUse=body.TransformPoint(new Vector3(door,Floor,-depth*.5f+.6f));visual.localLook=Vector3.zero;return root;
        }
        /// <summary>
        /// Draws a fence from a to b. Runs under .03 are skipped. Posts number ceil(length/.75) + 1
        /// with both ends included: a 3-long run gives 5 posts .75 apart. Two Beam rails at .55 and
        /// .88 join the ends.
        /// </summary>
        static void Fence(Transform p,Vector3 a,Vector3 b)
        {float length=Vector3.Distance(a,b);if(length<.03f)return;int count=Mathf.Max(1,Mathf.CeilToInt(length/.75f));
            for(int i=0;i<=count;i++)Box(p,"柵の支柱",Vector3.Lerp(a,b,i/(float)count)+new Vector3(0,.64f,0),new(.07f,.84f,.07f),Wood);
            foreach(float y in new[]{.55f,.88f})OnsenStyle.Beam(p,"柵の横桟",a+Vector3.up*y,b+Vector3.up*y,.055f,.065f,"Siding",Wood);}
        /// <summary>
        /// Shade hut: four posts at ±.4 width and ±.38 depth, with a hip roof in a group named like
        /// the other exterior display groups.
        /// </summary>
        static void Shade(Transform p,Vector3 at,float width,float depth)
        {Transform g=Group(p,"日陰の休憩小屋",at);foreach(float x in new[]{-width*.4f,width*.4f})foreach(float z in new[]{-depth*.38f,depth*.38f})Box(g,"小屋の柱",new(x,.99f,z),new(.085f,1.54f,.085f),Wood);
            OnsenStyle.HipRoof(Group(g,"外観表示",Vector3.zero),width,depth,1.79f,.32f);}
        /// <summary>
        /// Simple quadruped: capsule body, four legs, head, snout, ears, eyes and tail. dog picks
        /// the name and colour; goats also get horns. yaw turns the whole animal.
        /// </summary>
        static void Animal(Transform p,Vector3 at,bool dog,float yaw=0)
        {Transform g=Group(p,dog?"運動場の犬":"ふれあい牧場のヤギ",at);g.localRotation=Quaternion.Euler(0,yaw,0);
            Color c=dog?new(.65f,.46f,.28f):new(.83f,.82f,.71f);Round(g,"動物の胴",new(0,.6f,0),new(.42f,.36f,.42f),c,PrimitiveType.Capsule).transform.localRotation=Quaternion.Euler(90,0,0);
            foreach(float x in new[]{-.14f,.14f})foreach(float z in new[]{-.23f,.23f})Box(g,"動物の脚",new(x,.39f,z),new(.085f,.34f,.085f),c);
            Round(g,"動物の頭",new(0,.88f,.33f),new(.3f,.31f,.31f),c,PrimitiveType.Sphere);Round(g,"動物の鼻先",new(0,.84f,.51f),new(.21f,.15f,.2f),Dark,PrimitiveType.Sphere);
            foreach(float x in new[]{-.15f,.15f}){Box(g,"動物の耳",new(x,1.03f,.31f),new(.12f,.19f,.08f),c).transform.localRotation=Quaternion.Euler(0,0,x<0?-25:25);Round(g,"動物の目",new(x*.66f,.93f,.46f),Vector3.one*.035f,Dark,PrimitiveType.Sphere);}
            Box(g,"動物のしっぽ",new(0,.71f,-.38f),new(.06f,.27f,.06f),c).transform.localRotation=Quaternion.Euler(-25,0,0);
            if(!dog)foreach(float x in new[]{-.08f,.08f})Box(g,"ヤギの角",new(x,1.13f,.29f),new(.055f,.19f,.055f),Wood);}
        /// <summary>
        /// Petting farm: an inner fence across the yard at z = .52, three goats 55% of the way from
        /// that fence to the back pen line, a feed trough, a shade hut with straw, and a Rest seat.
        /// The Work points stand .52 in front of the fence, facing it.
        /// </summary>
        static void Farm(Transform p,float w,float d)
        {float line=.52f,pen=d*.5f-.3f;Fence(p,new(-w*.4f,0,line),new(w*.4f,0,line));for(int i=-1;i<=1;i++){Animal(p,new(i*w*.23f,0,Mathf.Lerp(line,pen,.55f)),false,180+i*24);InnActivityPoint.Add(p,new(i*w*.22f,Floor,line-.52f),Vector3.forward,GuestPose.Work);}
            Transform haybox=Group(p,"牧草と水の飼槽",new(w*.28f,0,pen-.35f));Box(haybox,"飼槽の木枠",new(0,.42f,0),new(1.12f,.4f,.47f),Wood);Box(haybox,"飼槽の牧草",new(0,.62f,0),new(.98f,.035f,.35f),Gold);
            Shade(p,new(-w*.26f,0,pen-.7f),w*.31f,1.1f);for(int i=0;i<3;i++)Round(p,"小屋のわら束",new(-w*.26f+(i-1)*.25f,.45f,pen-.7f),new(.28f,.22f,.3f),Gold);
            Transform seat=Seat(p,new(w*.34f,0,-d*.27f),Wood);InnActivityPoint.Add(seat,new(0,Floor,0),Vector3.forward,GuestPose.Rest,.4f,seat);}
        /// <summary>
        /// Dog run: two dogs, five slalom poles alternating red and white, a low jump bar, a water
        /// bowl, a shade hut, and two Greet points.
        /// </summary>
        static void Dogs(Transform p,float w,float d)
        {Animal(p,new(-w*.2f,0,d*.22f),true,145);Animal(p,new(w*.22f,0,d*.26f),true,200);for(int i=-2;i<=2;i++)Box(p,"犬のジグザグ運動ポール",new(i*w*.13f,.48f,d*.25f),new(.065f,.52f,.065f),i%2==0?Red:White);
            foreach(float x in new[]{-.5f,.5f})Box(p,"飛越バーの脚",new(x,.5f,.05f),new(.075f,.56f,.075f),Blue);Box(p,"低い飛越バー",new(0,.58f,.05f),new(1.12f,.065f,.065f),White);
            Round(p,"犬の水皿",new(w*.37f,.29f,-d*.12f),new(.34f,.06f,.34f),Blue);Shade(p,new(-w*.32f,0,-d*.2f),1.05f,.95f);for(int side=-1;side<=1;side+=2)InnActivityPoint.Add(p,new(side*w*.16f,Floor,-d*.2f),Vector3.forward,GuestPose.Greet);}
        /// <summary>
        /// River play area: a stone basin w × .72 wide and d × .38 deep, centred at z = d × .22,
        /// with a shallow water layer, stone rims, five stepping stones, and a Wash point in front
        /// of each stone just outside the front rim. The shade hut goes to the side away from the
        /// gate.
        /// </summary>
        static void River(Transform p,float w,float d,float door)
        {float pool=w*.72f,water=d*.38f,center=d*.22f;Box(p,"親水区画の石底",new(0,.245f,center),new(pool,.05f,water),new(.55f,.61f,.58f));Box(p,"浅い水遊び区画",new(0,.28f,center),new(pool-.12f,.025f,water-.12f),new(.34f,.65f,.67f));
            foreach(float side in new[]{-1f,1f}){Box(p,"親水区画の石縁",new(side*pool*.5f,.32f,center),new(.12f,.2f,water+.12f),OnsenStyle.Stone);
                Box(p,"水遊びの前後の縁",new(0,.28f,center+side*water*.5f),new(pool,.12f,.12f),OnsenStyle.Stone);}
            for(int i=-2;i<=2;i++){Round(p,"浅瀬の丸石",new(i*pool*.15f,.3f,center+water*.22f),new(.21f,.08f,.15f),OnsenStyle.Stone,PrimitiveType.Sphere);
                InnActivityPoint.Add(p,new(i*pool*.15f,Floor,center-water*.5f-.43f),Vector3.forward,GuestPose.Wash);}
            Shade(p,new((door<0?1:-1)*(w*.5f-.62f),0,-d*.5f+.48f),1.1f,.8f);Box(p,"川遊びの道具箱",new(w*.35f,.42f,-d*.26f),new(.52f,.4f,.46f),Wood);}

        /// <summary>
        /// Returns the 8 corners of a chamfered rectangle at height y, in order around the outline:
        /// front edge, right, back, left, counter-clockwise seen from above. The cut is capped at
        /// 70% of the smaller half-extent. For 1.38 × 1.28 with cut .22, the cap is .448, so .22 is
        /// used.
        /// </summary>
        static Vector3[] ChamferRing(float width, float depth, float cut, float y)
        {
            float halfW = width * .5f, halfD = depth * .5f;
            float c = Mathf.Min(cut, Mathf.Min(halfW, halfD) * .7f);
            return new[]
            {
                new Vector3(-halfW + c, y, -halfD), new Vector3(halfW - c, y, -halfD),
                new Vector3(halfW, y, -halfD + c), new Vector3(halfW, y, halfD - c),
                new Vector3(halfW - c, y, halfD), new Vector3(-halfW + c, y, halfD),
                new Vector3(-halfW, y, halfD - c), new Vector3(-halfW, y, -halfD + c)
            };
        }

        /// <summary>
        /// Appends one quad as two triangles with its own four vertices and corner UVs. Unity
        /// treats clockwise winding as the front face, so a, b, c, d must run clockwise seen from
        /// outside.
        /// </summary>
        static void AddOutwardQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d,
            List<Vector3> vertices, List<int> triangles, List<Vector2> uvs)
        {
            int first = vertices.Count;
            vertices.AddRange(new[] { a, b, c, d });
            uvs.AddRange(new[] { Vector2.zero, Vector2.up, Vector2.one, Vector2.right });
            triangles.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
        }

        /// <summary>
        /// Builds a faceted tube through the RopewayVisualAssets.Geometry call under `key`. ys,
        /// widths and depths are parallel arrays, each entry one chamfered ring. Consecutive rings
        /// are joined by 8 quads, and caps optionally close the bottom and top rings with fans. The
        /// arrays need equal lengths of at least 2.
        /// </summary>
        static Mesh RopewayProfile(string key, float[] ys, float[] widths,
            float[] depths, float corner, bool caps = true)
            => RopewayVisualAssets.Geometry(key, () =>
            {
                var vertices = new List<Vector3>();
                var triangles = new List<int>();
                var uvs = new List<Vector2>();
                // Each band between ring y-1 and ring y adds 8 side quads. Lower, upper,
                // upper-next, lower-next runs clockwise seen from outside because the rings go
                // counter-clockwise from above, so the faces point outward.
                for (int y = 1; y < ys.Length; y++)
                {
                    var lower = ChamferRing(widths[y - 1], depths[y - 1], corner, ys[y - 1]);
                    var upper = ChamferRing(widths[y], depths[y], corner, ys[y]);
                    for (int side = 0; side < 8; side++)
                    {
                        int next = (side + 1) % 8;
                        AddOutwardQuad(lower[side], upper[side], upper[next], lower[next],
                            vertices, triangles, uvs);
                    }
                }
                // Each cap is a fan of 8 triangles from the centre. The bottom cap takes corners
                // side then next and the top cap next then side, so the bottom faces down and the
                // top faces up.
                if (caps)
                {
                    foreach (int y in new[] { 0, ys.Length - 1 })
                    {
                        var ring = ChamferRing(widths[y], depths[y], corner, ys[y]);
                        for (int side = 0; side < 8; side++)
                        {
                            int first = vertices.Count, next = (side + 1) % 8;
                            vertices.Add(new Vector3(0, ys[y], 0));
                            vertices.Add(ring[y == 0 ? side : next]);
                            vertices.Add(ring[y == 0 ? next : side]);
                            uvs.AddRange(new[] { Vector2.zero, Vector2.up, Vector2.one });
                            triangles.AddRange(new[] { first, first + 1, first + 2 });
                        }
                    }
                }
                // No vertex is shared between faces, so RecalculateNormals gives flat normals per
                // face and each facet shades separately. A three-ring profile with caps holds 16
                // quads and 16 cap triangles.
                var mesh = new Mesh { name = "索道共用メッシュ " + key };
                mesh.SetVertices(vertices);
                mesh.SetTriangles(triangles, 0);
                mesh.SetUVs(0, uvs);
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                return mesh;
            });

        /// <summary>
        /// Puts a generated mesh on a new child group. When glass is true the shared Glass material
        /// is used and the colour argument is ignored; otherwise the usual keyed material is used.
        /// </summary>
        static Transform CableMesh(Transform p, string name, Mesh mesh,
            Color color, bool glass = false)
        {
            var renderedPiece = Group(p, name, Vector3.zero);
            renderedPiece.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = renderedPiece.gameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = glass ? RopewayVisualAssets.Glass
                : MountainInn.InnArt.Mat(Key(color), color);
            if (glass)
            {
                // Transparent pixels cannot occlude their cabin interior, but
                // opaque support pieces continue to cast real shadows.
                renderer.shadowCastingMode = ShadowCastingMode.Off;
                renderer.receiveShadows = false;
            }
            return renderedPiece;
        }

        /// <summary>
        /// Draws a square bar from a to b: a box centred at the midpoint, as long in z as the
        /// distance, turned so its z axis points from a to b.
        /// </summary>
        static void MetalLink(Transform p, string name, Vector3 a, Vector3 b,
            float width, Color color)
        {
            Box(p, name, (a + b) * .5f, new(width, width, Vector3.Distance(a, b)),
                color).transform.localRotation = Quaternion.LookRotation(b - a);
        }

        /// <summary>
        /// Flat cable-car pictogram scaled by `scale`: a cable line, hanger, cabin and window
        /// stacked vertically around the group origin.
        /// </summary>
        static void CabinIcon(Transform p, Vector3 at, float scale)
        {
            Transform icon = Group(p, "索道のピクトグラム", at);
            icon.localScale = Vector3.one * scale;
            Box(icon, "絵のケーブル", new(0, .27f, 0), new(.54f, .035f, .025f), Cream);
            Box(icon, "絵の吊り手", new(0, .17f, 0), new(.035f, .2f, .025f), Gold);
            Box(icon, "絵の搬器", new(0, -.03f, 0), new(.37f, .28f, .025f), Cream);
            Box(icon, "絵の窓", new(0, .02f, -.02f), new(.29f, .12f, .018f), CabinBlue);
        }

        /// <summary>
        /// Builds a gondola whose origin is at the cabin floor. Profile meshes form the body,
        /// bumper, belt, glass, roof and roof band; metal links form the frames and the hanger; the
        /// grip sits at RopewaySuspensionHeight. A cabin placed with its origin that far below a
        /// cable therefore has its grip on the cable.
        /// </summary>
        static Transform DetailedRopewayCabin(Transform parent)
        {
            Transform cabin = Group(parent, "パノラマ窓の観光ゴンドラ", Vector3.zero);
            // Profile keys name each shape, so every cabin asks Geometry for the same key.
            CableMesh(cabin, "角を落とした丸い車体",
                RopewayProfile("CabinBody", new[] { -.045f, .13f, .48f },
                    new[] { 1.02f, 1.24f, 1.38f }, new[] { .93f, 1.12f, 1.28f }, .23f), CabinBlue);
            CableMesh(cabin, "下端の衝突バンパー",
                RopewayProfile("CabinBumper", new[] { -.05f, .04f },
                    new[] { 1.08f, 1.15f }, new[] { .99f, 1.04f }, .22f), CableNavy);
            CableMesh(cabin, "窓下の白い帯",
                RopewayProfile("CabinWhiteBelt", new[] { .43f, .52f },
                    new[] { 1.38f, 1.4f }, new[] { 1.28f, 1.3f }, .23f), White);
            // The glass band has no caps, so it is an open sleeve between the belt and the roof.
            CableMesh(cabin, "一周するパノラマガラス",
                RopewayProfile("CabinGlass", new[] { .53f, 1.31f, 1.4f },
                    new[] { 1.39f, 1.34f, 1.22f }, new[] { 1.29f, 1.25f, 1.13f }, .22f, false),
                CabinGlass, true);
            CableMesh(cabin, "丸みのある屋根",
                RopewayProfile("CabinRoof", new[] { 1.38f, 1.48f, 1.57f },
                    new[] { 1.3f, 1.49f, 1.25f }, new[] { 1.2f, 1.39f, 1.16f }, .25f), Cream);
            CableMesh(cabin, "屋根の青い縁",
                RopewayProfile("CabinRoofBand", new[] { 1.39f, 1.44f },
                    new[] { 1.46f, 1.49f }, new[] { 1.36f, 1.39f }, .25f), CabinBlue);
            // Eight thin frames rise from the chamfer corners of a 1.38 × 1.28 ring at .52 to 1.4.
            // Their tops are pulled in to 93% of the base x and z, so they lean inward with the
            // glass.
            foreach (Vector3 corner in ChamferRing(1.38f, 1.28f, .22f, 0))
                MetalLink(cabin, "細いガラスの縦枠", new(corner.x, .52f, corner.z),
                    new(corner.x * .93f, 1.4f, corner.z * .93f), .036f, Cream);
            // Doors and steps are on the ±x sides; .695 is about half of the 1.38 body width.
            foreach (int side in new[] { -1, 1 })
            {
                Box(cabin, "ホームに向く両開き扉の合わせ目", new(side * .695f, .93f, 0),
                    new(.025f, .81f, .025f), CableNavy);
                foreach (int leaf in new[] { -1, 1 })
                    Box(cabin, "側面扉の取手", new(side * .7f, .78f, leaf * .075f),
                        new(.022f, .15f, .025f), Gold);
                Box(cabin, "乗降側の小さなステップ", new(side * .65f, -.005f, 0),
                    new(.22f, .07f, .75f), CableNavy);
            }
            for (int side = -1; side <= 1; side += 2)
            {
                Box(cabin, "搬器内のベンチ", new(side * .45f, .3f, .03f), new(.25f, .12f, .69f), Green);
                Box(cabin, "搬器内の背もたれ", new(side * .55f, .47f, .03f), new(.07f, .27f, .69f), Green);
                Box(cabin, "ゴンドラの金色の側線", new(side * .66f, .35f, 0), new(.025f, .035f, .58f), Gold);
                // The two fork arms run from the roof shoulders at x = ±.28, y 1.54 to a joint at
                // (0, 1.82, .1). From there two links continue to (0, 2.1, .15) and then to the
                // grip at (0, 2.28, 0).
                MetalLink(cabin, "吊り金具の二股の根元", new(side * .28f, 1.54f, 0),
                    new(0, 1.82f, .1f), .085f, CableNavy);
            }
            MetalLink(cabin, "曲がったサスペンション", new(0, 1.82f, .1f), new(0, 2.1f, .15f),
                .09f, CableNavy);
            MetalLink(cabin, "ロープへ向く吊り腕", new(0, 2.1f, .15f),
                new(0, RopewaySuspensionHeight, 0), .095f, CableNavy);
            Box(cabin, "ロープをつかむグリップ", new(0, RopewaySuspensionHeight, 0),
                new(.28f, .12f, .18f), CableNavy);
            Box(cabin, "グリップの識別色", new(0, 2.345f, 0), new(.12f, .02f, .16f), Gold);
            return cabin;
        }

        /// <summary>
        /// Builds the drive wheel in a group at (0, .13, -.48) under `p`: a hollow gold rim mesh, a
        /// hub cylinder and six spokes. The group is returned so the caller can hold the wheel.
        /// </summary>
        public static Transform RopewayDriveWheel(Transform p)
        {
            Transform wheel = Group(p, "スポークの見える駆動滑車",
                new(0, .13f, -.48f));
            // Point puts its third argument on y, so the rim lies flat in the x-z plane as an
            // annulus between radius 1.24 and 1.43, .1 thick. The cable lanes at radius 1.35 fall
            // inside this band in plan. No UVs are set on this mesh.
            var rim = RopewayVisualAssets.Geometry("DriveAnnulusClearanceV2",
                () =>
                {
                    var vertices = new List<Vector3>();
                    var triangles = new List<int>();
                    const int sides = 24;
                    // 24 segments of 15°. Each adds four quads: outer wall, inner wall, top and
                    // bottom. That makes 96 quads and 192 triangles.
                    for (int side = 0; side < sides; side++)
                    {
                        float a = side * Mathf.PI * 2 / sides,
                              b = (side + 1) * Mathf.PI * 2 / sides;
                        Vector3 Point(float angle, float radius, float z)
                            => new(Mathf.Cos(angle) * radius, z,
                                   Mathf.Sin(angle) * radius);
                        void AddQuad(Vector3 c, Vector3 d, Vector3 e, Vector3 f)
                        {
                            int first = vertices.Count;
                            vertices.AddRange(new[] { c, d, e, f });
                            triangles.AddRange(new[]
                            { first, first + 1, first + 2, first, first + 2, first + 3 });
                        }
                        AddQuad(Point(a, 1.43f, -.05f), Point(a, 1.43f, .05f),
                                Point(b, 1.43f, .05f), Point(b, 1.43f, -.05f));
                        AddQuad(Point(a, 1.24f, .05f), Point(a, 1.24f, -.05f),
                                Point(b, 1.24f, -.05f), Point(b, 1.24f, .05f));
                        AddQuad(Point(a, 1.24f, .05f), Point(b, 1.24f, .05f),
                                Point(b, 1.43f, .05f), Point(a, 1.43f, .05f));
                        AddQuad(Point(a, 1.43f, -.05f), Point(b, 1.43f, -.05f),
                                Point(b, 1.24f, -.05f), Point(a, 1.24f, -.05f));
                    }
                    var mesh = new Mesh { name = "中空の駆動輪" };
                    mesh.SetVertices(vertices);
                    mesh.SetTriangles(triangles, 0);
                    mesh.RecalculateNormals();
                    mesh.RecalculateBounds();
                    return mesh;
                });
            CableMesh(wheel, "駆動輪の外周", rim, Gold);
            Round(wheel, "駆動輪のハブ", Vector3.zero, new(.31f, .14f, .31f),
                CableNavy, PrimitiveType.Cylinder);
            // Six spokes every 60°, each 1.33 long from the hub, which reaches past the rim's
            // inner radius of 1.24.
            for (int i = 0; i < 6; i++)
            {
                float angle = i * Mathf.PI / 3;
                Vector3 outer = new(Mathf.Cos(angle) * 1.33f, 0, Mathf.Sin(angle) * 1.33f);
                MetalLink(wheel, "駆動輪のスポーク", Vector3.zero, outer, .075f, Cream);
            }
            return wheel;
        }

        /// <summary>
        /// Builds a fixed 6.72 × 4.54 station with an entrance turned toward `entry`, railings, a
        /// ticket booth and a seat. It then builds a RopewayStationVisual with a raised head
        /// (wheel, looped cable, rollers, deck, hood and parked cabin), support legs and beams, and
        /// a lift bay. SetCable is called only once every field has been assigned.
        /// </summary>
        static GameObject DetailedRopewayStation(Building b, Vector3 entry)
        {
            var root = new GameObject("ロープウェー駅");
            Transform p = root.transform;
            var interior = root.AddComponent<InnInteriorRoot>();
            // The interior size matches the station base, 6.72 × 4.54.
            interior.kind = b.kind; interior.width = 6.72f; interior.depth = 4.54f;
            Box(p, "石張りの駅舎基礎", new(0, .08f, 0), new(6.72f, .3f, 4.54f), Cream);
            Box(p, "駅前の防滑床", new(0, .245f, 0), new(6.58f, .035f, 4.4f),
                Color.Lerp(Cream, Dark, .36f));
            // The half-extents are 3.36 and 2.27. For entry (4, 0, 1): 4/3.36 = 1.19 beats 1/2.27
            // = .44, so the entrance is on the +x side. A zero z offset on the other branch picks
            // +z.
            bool front = Mathf.Abs(entry.x) / 3.36f > Mathf.Abs(entry.z) / 2.27f;
            Vector3 outside = front ? new(Mathf.Sign(entry.x), 0, 0)
                : new(0, 0, entry.z >= 0 ? 1 : -1);
            // On an x side the door sits at x = ±3.125 with z clamped to ±.77, so entry (4, 0, 1)
            // gives (3.125, 0, .77). On a z side, x is clamped to ±1.86 and z is ±2.111.
            float doorX = front
                ? outside.x * 6.72f * .465f
                : Mathf.Clamp(entry.x, -1.86f, 1.86f);
            float doorZ = front
                ? Mathf.Clamp(entry.z, -.77f, .77f)
                : outside.z * 4.54f * .465f;
            Vector3 frontDoor = new(doorX, 0, doorZ);
            Transform body = Group(p, "道に面した駅入口", frontDoor);
            // As in Create, the body's -z faces outward, so the gates and header built at positive
            // local z sit inside the entrance line.
            body.localRotation = Quaternion.LookRotation(-outside);
            for (int side = -1; side <= 1; side += 2)
            {
                Box(body, "改札ゲート", new(side * .96f, .72f, .3f),
                    new(.19f, .94f, .38f), CabinBlue);
                Box(body, "改札の読み取り面", new(side * .96f, 1.2f, .3f),
                    new(.2f, .04f, .3f), CableNavy);
                Box(body, "駅入口の案内柱", new(side * 1.36f, 1.24f, .07f),
                    new(.11f, 2, .13f), CableNavy);
            }
            Box(body, "駅入口の案内ヘッダー", new(0, 2.25f, .05f),
                new(2.89f, .57f, .14f), CabinBlue);
            CabinIcon(body, new(-1.06f, 2.23f, -.05f), .9f);
            // The font comes from the first StudyGame found; when none gives one, both text signs
            // are skipped but the rest of the station is still built.
            TMP_FontAsset font = Object.FindAnyObjectByType<StudyGame>()?.Font;
            if (font != null)
                OnsenStyle.Sign(body, "ロープウェー", new(.29f, 2.23f, -.06f),
                    2.05f, CabinBlue, font);
            for (int side = -1; side <= 1; side += 2)
            {
                // Railings run along x = ±3.14. Only when the entrance is on that x side is the
                // rail split and posts left out.
                bool doorSide = front && outside.x == side;
                void Rail(float a, float b)
                {
                    if (b - a > .02f) Box(p, "駅の低い手すり", new(side * 3.14f,
                        .78f, (a + b) * .5f), new(.075f, .065f, b - a), CableNavy);
                }
                // The gap spans doorZ ± .85. For doorZ .77 the rails run -1.675 to -.08 and 1.62
                // to 1.875; Max and Min stop a run from reversing when the door is near an end.
                if (doorSide)
                {
                    Rail(-1.675f, Mathf.Max(-1.675f, doorZ - .85f));
                    Rail(Mathf.Min(1.875f, doorZ + .85f), 1.875f);
                }
                else Rail(-1.675f, 1.875f);
                for (int i = -1; i <= 1; i++)
                {
                    float z = i * 1.6f + .1f;
                    // Posts stand at z = -1.5, .1 and 1.7. For doorZ .77 only the post at .1 lies
                    // within .85 and is dropped.
                    if (!doorSide || Mathf.Abs(z - doorZ) > .85f)
                        Box(p, "手すり支柱", new(side * 3.14f, .51f, z),
                            new(.065f, .56f, .065f), CableNavy);
                }
            }

            // When the entry lies beyond x = -2.8 the booth moves in to x -2.08 and to z ±1.24 on
            // the side away from the entry's z, leaving the approach clear; otherwise it stands at
            // (-2.46, .1).
            Transform ticket = Group(p, "乗車券と運行の窓口", new(
                entry.x < -2.8f ? -2.08f : -2.46f, 0,
                entry.x < -2.8f ? (entry.z <= 0 ? 1.24f : -1.24f) : .1f));
            Box(ticket, "窓口の腰壁", new(0, .64f, 0), new(1.12f, .79f, 1.24f), Cream);
            Box(ticket, "窓口のガラス", new(0, 1.35f, 0),
                new(1.03f, .64f, 1.15f), CabinBlue);
            Box(ticket, "乗車券のカウンター", new(0, 1, -.69f),
                new(1.25f, .1f, .29f), Wood);
            Box(Group(ticket, "外観表示", Vector3.zero), "窓口の小さな屋根",
                new(0, 1.77f, 0), new(1.36f, .16f, 1.47f), CabinBlue);
            if (font != null) OnsenStyle.Sign(ticket, "きっぷ", new(0, 1.04f, -.87f),
                .82f, Green, font);
            // The seat mirrors the booth rule on the +x side, using 2.8 and ±1.24 the same way.
            Transform seat = Seat(p, new(entry.x > 2.8f ? 2.24f : 2.53f, 0,
                entry.x > 2.8f ? (entry.z <= 0 ? 1.24f : -1.24f) : -.1f), Green);
            InnActivityPoint.Add(p, seat.localPosition + Vector3.up * Floor, Vector3.forward,
                GuestPose.Rest, .4f, seat);
            var visual = root.AddComponent<RopewayStationVisual>();
            // The head group sits 3.95 up, and its y = 0 is the cable height. The deck, parked
            // cabin and cable below are all placed from that datum.
            visual.head = Group(p, "ケーブルに向く駅の機械部", Vector3.up * 3.95f);
            visual.supports = Group(p, "高さに合う駅の柱", Vector3.zero);
            var legs = new List<Transform>();
            for (int side = -1; side <= 1; side += 2)
                legs.Add(Box(visual.supports, "索道設備を支える柱",
                    new(side * .32f, 1.7f, 0), new(.2f, 3, .32f), Cream).transform);
            visual.legs = legs.ToArray();
            var beams = new List<Transform>();
            for (int side = -1; side <= 1; side += 2)
                beams.Add(Box(visual.supports, "柱を結ぶ上部横梁",
                    new(0, 0, side * .14f), new(3.7f, .2f, .22f), CableNavy).transform);
            visual.platformSupport = Box(visual.supports, "ホームの横受け梁",
                Vector3.zero, new(.88f, .16f, .32f), CableNavy).transform;
            visual.beams = beams.ToArray();
            // The wheel gets its usual offset of z -.48 inside the head, the same z about which
            // the cable loop below turns.
            visual.wheel = RopewayDriveWheel(visual.head);
            // The cable is deliberately continuous across the drive wheel's groove.
            for (int i = 0; i < 16; i++)
            {
                // Sixteen links trace a half turn from (1.35, 0, -.48) through (0, 0, -1.83) to
                // (-1.35, 0, -.48), joining the two lanes around the wheel. Each chord is about 2
                // × 1.35 × sin(π/32) ≈ .265 long.
                float a = i * Mathf.PI / 16, nextAngle = (i + 1) * Mathf.PI / 16;
                MetalLink(visual.head, "駆動輪を回り込むロープ",
                    new(Mathf.Cos(a) * RopewayLaneRadius, 0, -.48f - Mathf.Sin(a) * RopewayLaneRadius),
                    new(Mathf.Cos(nextAngle) * RopewayLaneRadius, 0, -.48f - Mathf.Sin(nextAngle) * RopewayLaneRadius),
                    .038f, CableNavy);
            }
            foreach (int side in new[] { -1, 1 })
            {
                // Each straight lane is 2.16 long, centred at z .6, so it runs from -.48, where
                // the loop ends, to 1.68.
                Box(visual.head, "駅から出る搬器ロープ",
                    new(side * RopewayLaneRadius, 0, .6f), new(.038f, .038f, 2.16f), CableNavy);
            }
            foreach (int side in new[] { -1, 1 })
            {
                // Five guide rollers per lane at z -.36, 0, .36, .72 and 1.08, .22 above the
                // cable. The 90° turn about z lays each roller's axis across the lanes.
                for (int i = 0; i < 5; i++)
                {
                    float z = -.36f + i * .36f;
                    Round(visual.head, "ケーブルの案内ローラー",
                        new(side * RopewayLaneRadius, .22f, z), new(.18f, .055f, .18f),
                        CableNavy, PrimitiveType.Cylinder).transform.localRotation =
                        Quaternion.Euler(0, 0, 90);
                    Box(visual.head, "案内ローラーの受け金",
                        new(side * 1.46f, .41f, z), new(.25f, .12f, .12f), CabinBlue);
                }
            }

            // The deck sits RopewaySuspensionHeight below the cable, 3.95 - 2.28 = 1.67 above the
            // root, so a cabin stopped on it hangs by its grip at cable height.
            Transform deck = Group(visual.head, "高架の乗降デッキ", new(0, -RopewaySuspensionHeight, 0));
            Box(deck, "乗降ホームの中央床", new(0, -.04f, .36f), new(.92f, .12f, 2.08f), Dark);
            for (int side = -1; side <= 1; side += 2)
                Box(deck, "ホームの黄色い安全線",
                    new(side * .47f, .025f, .4f), new(.06f, .015f, 1.7f), Gold);
            Box(deck, "ホームの奥の手すり", new(0, .62f, -.56f), new(.88f, .065f, .07f), Cream);
            foreach (int side in new[] { -1, 1 })
            {
                Box(visual.head, "機械部の天吊り梁", new(side * .85f, .95f, -.1f),
                    new(.12f, .16f, 3.3f), CableNavy);
                Box(visual.head, "機械カバーの吊り金具", new(side * .85f, .82f, -.2f),
                    new(.12f, .28f, .16f), Cream);
            }
            // The hood and its band go in a group with the same exterior-display name used by the
            // other builders.
            Transform covering = Group(visual.head, "外観表示", Vector3.zero);
            CableMesh(covering, "丸い駅の機械カバー",
                RopewayProfile("StationHoodClearanceV2",
                    new[] { .24f, .6f, .8f }, new[] { 3.45f, 3.7f, 3.37f },
                    new[] { 2.5f, 2.6f, 2.4f }, .45f), Cream);
            // The accent sits at the outer edge of the fixed capsule so it cannot poke through the cream shell.
            CableMesh(covering, "機械カバーの青い縁",
                RopewayProfile("StationHoodBandClearanceV2",
                    new[] { .23f, .36f }, new[] { 3.55f, 3.7f },
                    new[] { 2.55f, 2.6f }, .45f), CabinBlue);
            Box(covering, "機械カバーの点検ハッチ", new(0, .84f, -.32f),
                new(1.08f, .07f, .74f), CabinBlue);
            for (int i = -2; i <= 2; i++)
                Box(covering, "機械室の通風ルーバー", new(i * .16f, .52f, -1.26f),
                    new(.07f, .18f, .025f), CableNavy);
            // The parked cabin is a child of the head at x -1.35 (the left lane) and y -2.28. Its
            // grip at local 2.28 therefore lands at head y 0, on the left cable.
            visual.parked = DetailedRopewayCabin(visual.head);
            visual.parked.name = "駅で待機するゴンドラ";
            visual.parked.localPosition = new(-1.35f, -RopewaySuspensionHeight, 0);

            // Lift bay .82 forward of the centre. Its shaft, window and light are stored on the
            // visual so it can reach them later.
            Transform liftBay = Group(p, "高架乗り場への昇降口", new(0, 0, .82f));
            visual.shaft = Box(liftBay, "乗り場の昇降シャフト", new(0, .8f, 0),
                new(.83f, 1.1f, .87f), CabinBlue).transform;
            visual.liftWindow = Box(liftBay, "昇降機の縦長窓", new(0, .8f, -.46f),
                new(.53f, .9f, .035f), CableNavy).transform;
            visual.liftLight = Box(liftBay, "昇降口の表示灯", new(0, 1.4f, -.46f),
                new(.35f, .05f, .035f), Green).transform;
            // Runs after every visual field is set, passing the minimum cable height of 5.2, no
            // rotation and false.
            visual.SetCable(RopewayMinimumCableHeight, Quaternion.identity, false);
            return root;
        }

        /// <summary>
        /// Booking terminal centred at `at`: frame, a blue screen .035 in front, three white rows
        /// .075 apart, and a leg .29 below.
        /// </summary>
        static void BookingScreen(Transform p, Vector3 at, float width = .55f)
        {
            Box(p, "予約端末の画面枠", at, new(width, .39f, .055f), Dark);
            Box(p, "予約一覧の画面", at + new Vector3(0, 0, -.035f), new(width - .05f, .33f, .012f), Blue);
            for (int row = -1; row <= 1; row++)
                Box(p, "画面の予約行", at + new Vector3(0, row * .075f, -.045f), new(width - .14f, .024f, .008f), White);
            Box(p, "端末の脚", at + new Vector3(0, -.29f, .02f), new(.11f, .2f, .11f), Dark);
        }

        /// <summary>
        /// Interior for DirectBookingCenter: two desks with screens, keyboards, seats and phones, a
        /// back shelf of files, and a wall board. ReserveWarehouse gets the automated warehouse,
        /// and every other kind gets the robot base.
        /// </summary>
        public static void SpecialInterior(Transform p, float w, float d, BuildingKind kind)
        {
            if (kind == BuildingKind.DirectBookingCenter)
            {
                // The desks mirror at x = ±w × .27. Each Work point uses its seat's local position
                // at Floor height, facing +z toward the desk.
                for (int side = -1; side <= 1; side += 2)
                {
                    float x = side * w * .27f;
                    Table(p, new(x, 0, d * .14f), new(w * .34f, .78f), Wood, .76f);
                    BookingScreen(p, new(x, 1.3f, d * .21f), .55f);
                    Box(p, "予約受付のキーボード", new(x, 1.05f, d * .12f - .19f),
                        new(.58f, .025f, .17f), Dark);
                    Transform seat = Seat(p, new(x, 0, d * .14f - .85f), Green);
                    InnActivityPoint.Add(p, seat.localPosition + Vector3.up * Floor,
                        Vector3.forward, GuestPose.Work, .4f, seat);
                    Box(p, "受付用の電話", new(x + .42f, 1.07f, d * .12f), new(.23f, .09f, .3f), White);
                }

                Transform records = Group(p, "予約資料とパンフレット", new(0, 0, d * .5f - .28f));
                Shelf(records, Vector3.zero, w - .65f, 1.75f, .4f);
                for (int i = -4; i <= 4; i++)
                    Box(records, "宿泊プランのファイル", new(i * .23f, .75f, 0),
                        new(.15f, .6f, .25f), i % 2 == 0 ? Green : Gold);
                Box(p, "連泊予定の掲示板", new(-w * .5f + .1f, 1.45f, -d * .12f),
                    new(.06f, .75f, 1.16f), Cream);
            }
            else if (kind == BuildingKind.ReserveWarehouse)
                AutomatedWarehouse(p, w, d);
            else RobotOperationsBase(p, w, d);
        }

        /// <summary>
        /// Emblem at (.72, 1.28, -.17) on the entrance group: a calendar for DirectBookingCenter,
        /// stacked crates for ReserveWarehouse, and a robot disc for any other kind.
        /// </summary>
        public static void SpecialEmblem(Transform p, BuildingKind kind)
        {
            Transform g = Group(p, "特別設備の用途紋", new(.72f, 1.28f, -.17f));
            if (kind == BuildingKind.DirectBookingCenter)
            {
                Box(g, "予約カレンダーの枠", Vector3.zero, new(.28f, .34f, .025f), White);
                Box(g, "カレンダーの見出し", new(0, .11f, -.02f), new(.25f, .06f, .012f), Red);
                for (int row = 0; row < 2; row++)
                    for (int col = -1; col <= 1; col++)
                        Box(g, "予約日", new(col * .07f, -row * .08f + .015f, -.025f),
                            new(.045f, .045f, .012f), Green);
            }
            else if (kind == BuildingKind.ReserveWarehouse)
            {
                // Three crates in a pyramid: one on top at (0, .09) and two below at (±.08, -.07).
                for (int i = 0; i < 3; i++)
                {
                    float x = i == 0 ? 0 : i == 1 ? -.08f : .08f,
                        y = i == 0 ? .09f : -.07f;
                    Box(g, "積み荷の紋", new(x, y, 0), new(.13f, .13f, .035f), Cream);
                    Box(g, "荷箱の継ぎ目", new(x, y, -.025f), new(.018f, .12f, .01f), Wood);
                }
            }
            else
            {
                Round(g, "清掃機の紋", Vector3.zero, new(.26f, .02f, .26f), White,
                    PrimitiveType.Cylinder).transform.localRotation = Quaternion.Euler(90, 0, 0);
                Round(g, "清掃機のセンサー紋", new(0, .04f, -.035f), new(.07f, .02f, .07f),
                    Blue, PrimitiveType.Cylinder).transform.localRotation = Quaternion.Euler(90, 0, 0);
            }
        }

        /// <summary>
        /// Shared robot model built at the group origin: body disc, bumper, sensor, light and two
        /// side brushes. Callers rename, move and scale the returned group.
        /// </summary>
        public static Transform RobotBody(Transform parent)
        {
            Transform robot = Group(parent, "清掃ロボット", Vector3.zero);
            Round(robot, "丸い清掃機本体", new(0, .11f, 0), new(.58f, .11f, .58f), White,
                PrimitiveType.Cylinder);
            Round(robot, "ゴム製の衝突バンパー", new(0, .08f, 0), new(.6f, .035f, .6f),
                Dark, PrimitiveType.Cylinder);
            Round(robot, "上面の検知センサー", new(0, .24f, .04f), new(.15f, .045f, .15f),
                Blue, PrimitiveType.Cylinder);
            Box(robot, "稼働表示灯", new(0, .17f, -.27f), new(.19f, .035f, .035f), Green);
            for (int side = -1; side <= 1; side += 2)
                Box(robot, "床を掃くサイドブラシ",
                    new(side * .27f, .035f, -.18f), new(.2f, .025f, .04f), Wood);
            return robot;
        }

        /// <summary>
        /// Dormitory with four private corners, 2 rows × 2 sides, each with a bed, locker and desk,
        /// plus partitions, half walls, a shoe rack and four mailboxes.
        /// </summary>
        public static void DormitoryInterior(Transform t, float w, float d)
        {
            for (int room = 0; room < 2; room++)
                foreach (int side in new[] { -1, 1 })
                {
                    float x = side * w * .3f, z = (room == 0 ? -1 : 1) * d * .25f;
                    // Group names join the room index and side, so the four corners get distinct
                    // names.
                    Transform bed = Group(t, "寮の個室" + room + side, new(x, 0, z));
                    Box(bed, "個室のベッド枠", new(0, .4f, 0), new(1.05f, .3f, 1.85f), Wood);
                    Box(bed, "マットレス", new(0, .61f, 0), new(.97f, .17f, 1.77f), White);
                    Box(bed, "掛け布団", new(0, .72f, -.22f), new(.98f, .1f, 1.3f),
                        room == 0 ? Blue : Green);
                    Box(bed, "枕", new(0, .74f, .62f), new(.65f, .13f, .36f), Cream);
                    // The locker goes on the outer side (side × .85) and the desk on the inner
                    // side (-side × .83) of each bed.
                    Box(bed, "私物収納", new(side * .85f, .87f, .5f), new(.55f, 1.3f, .7f), Wood);
                    Box(bed, "収納扉", new(side * .85f, .87f, .13f), new(.48f, 1.18f, .04f), Cream);
                    Box(bed, "机", new(-side * .83f, .94f, .55f), new(.5f, .1f, .8f), Wood);
                    Box(bed, "机の脚", new(-side * .83f, .57f, .55f), new(.1f, .7f, .54f), Dark);
                    Box(bed, "読みかけの本", new(-side * .83f, .94f + .08f, .55f),
                        new(.32f, .05f, .38f), Blue);
                }
            foreach (int side in new[] { -1, 1 })
            {
                Box(t, "個室の間仕切り", new(side * w * .3f, .86f, 0),
                    new(w * .37f, 1.28f, .08f), Cream);
                Box(t, "廊下との腰壁", new(side * w * .18f, .67f, d * .22f),
                    new(.06f, .9f, d * .25f), Wood);
            }
            Box(t, "玄関の靴棚", new(w * .36f, .64f, -d * .43f), new(.9f, .84f, .35f), Wood);
            // Four mailboxes .43 apart from x -.65 to .64 along the back wall.
            for (int mailbox = 0; mailbox < 4; mailbox++)
                Box(t, "個人用の郵便受け", new(-.65f + mailbox * .43f, 1.26f, d * .47f),
                    new(.36f, .3f, .14f), Blue);
        }

        /// <summary>
        /// Entrance plate with a bed pictogram: frame line, pillow and two legs at x .6 and .86.
        /// </summary>
        public static void DormitoryEntrance(Transform t)
        {
            Box(t, "寮の入口札", new(.73f, 1.30f, -.12f), new(.42f, .66f, .07f), Green);
            Box(t, "札の寝台マーク", new(.73f, 1.23f, -.17f), new(.29f, .07f, .03f), White);
            Box(t, "札の枕", new(.64f, 1.32f, -.17f), new(.1f, .08f, .03f), White);
            foreach (float x in new[] { .6f, .86f })
                Box(t, "寝台の脚", new(x, 1.16f, -.17f), new(.035f, .12f, .03f), White);
        }

    }
}
