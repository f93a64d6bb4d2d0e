/*
 * Defines a watermill soba shop as a town facility: a spec registered as one building definition
 * and one offer, a builder that assembles the model from primitives, and a component that turns
 * the wheel. Create is the entry point. It clamps the door to the front wall, places the shared
 * entrance marker and the use and look points, then builds the shop, its approach and, last, the
 * wheel assembly. That final step adds WatermillMotion and calls Initialize with the wheel group.
 * Bind is a separate call that supplies the building whose fire damage stops the wheel.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DralaRo
{
    /// <summary>
    /// A riverside settlement soba shop. The building stands on land;
    /// the wheel turns in the natural water surface.
    /// </summary>
    public static class WatermillFacility
    {
        /// <summary>
        /// The arguments are positional, so their order must match FacilitySpec's constructor,
        /// which defines what each one means.
        /// </summary>
        static readonly FacilitySpec Spec = new FacilitySpec(
            BuildingKind.WatermillSoba, BuildingKind.TeaHouse, "watermill-soba",
            2, "水車そば処", 3, 2, 5500000, 82000, 1600, 360, 40, 700, 22,
            "川岸の水車でそばをひく小さな名物店。建物は陸地、水車は自然の水面へ。ほかの飲食店と需要を分け合います。");
        /// <summary>
        /// Each array holds exactly one entry from the spec, so this file contributes one
        /// definition and one offer.
        /// </summary>
        public static readonly BuildingDef[] Definitions = { Spec.definition };
        public static readonly TownOffer[] Offers = { Spec.offer };
    }

    /// <summary>
    /// Spins the watermill wheel in LateUpdate using unscaled time; the wheel stops
    /// while the bound building is fire damaged.
    /// </summary>
    public sealed class WatermillMotion : MonoBehaviour
    {
        /// <summary>
        /// Set only by Bind. While it is null, the null-conditional check in LateUpdate yields null
        /// rather than true, so an unbound wheel keeps spinning.
        /// </summary>
        Building building;
        /// <summary>
        /// Rotation about the wheel's local X axis in degrees, kept within [0, 360) by
        /// Mathf.Repeat.
        /// </summary>
        float angle;
        public Transform Wheel { get; private set; }

        /// <summary>
        /// Until this runs, Wheel is null and LateUpdate returns at once. The starting angle comes
        /// from the wheel's current local X Euler angle, so turning begins from its present pose.
        /// </summary>
        public void Initialize(Transform wheel)
        {
            Wheel = wheel;
            angle = wheel.localEulerAngles.x;
        }

        /// <summary>
        /// Optional. It only lets LateUpdate consult fireDamaged and is never required for the
        /// wheel to move.
        /// </summary>
        public void Bind(Building source)
        {
            building = source;
        }

        /// <summary>True for only the spinning wheel; the axle and supports keep their shared behavior.</summary>
        public bool Animated(Transform part) =>
            Wheel != null && part != null && (part == Wheel || part.IsChildOf(Wheel));

        /// <summary>
        /// Unscaled delta time keeps the wheel turning even when Time.timeScale is zero. The angle
        /// falls by 14 degrees per second, one revolution in about 25.7 seconds. A frame at 60 fps
        /// subtracts about 0.233 degrees.
        /// </summary>
        void LateUpdate()
        {
            // The flag is read every frame, so the wheel stops while fireDamaged is true and
            // resumes once it clears.
            if (Wheel == null || building?.fireDamaged == true) return;
            // Repeat wraps negative results, so an angle of -0.2 becomes 359.8 and the value never
            // drifts without bound.
            angle = Mathf.Repeat(angle - Time.unscaledDeltaTime * 14f, 360f);
            // The whole rotation is overwritten with an X-only Euler, which discards any Y or Z
            // rotation on the wheel.
            Wheel.localRotation = Quaternion.Euler(angle, 0f, 0f);
        }
    }

    /// <summary>Settlement shop: plastered plank walls, low eaves, a water wheel
    /// off one gable, and a soba-making room with millstone and dining seats.</summary>
    public static class WatermillArt
    {
        /// <summary>
        /// Width runs along x and Depth along z. Floor is the standing height used for the use
        /// point and the seat activity points.
        /// </summary>
        const float Width = 4.25f;
        const float Depth = 3.15f;
        const float Floor = 0.22f;
        const float WallHeight = 2.38f;
        /// <summary>
        /// The shop group is centered here, and the shop's walls, roof and interior use coordinates
        /// relative to it. The approach and the wheel parts use root space. With Width 4.25, the
        /// shop spans root x from -3.275 to 0.975.
        /// </summary>
        static readonly Vector3 House = new Vector3(-1.15f, 0f, 0.525f);
        static readonly Color Wood = new Color(0.46f, 0.32f, 0.205f);
        static readonly Color LightWood = new Color(0.63f, 0.48f, 0.3f);
        static readonly Color Dark = new Color(0.25f, 0.205f, 0.16f);
        static readonly Color Iron = new Color(0.28f, 0.32f, 0.31f);
        static readonly Color Linen = new Color(0.88f, 0.85f, 0.71f);
        static readonly Color Leaf = new Color(0.35f, 0.46f, 0.32f);

        static Transform Group(Transform parent, string name, Vector3 at) =>
            OnsenStyle.Group(parent, name, at);
        /// <summary>
        /// Box and Round pass a material key of "Mill" plus the color's RGB hex, so parts with the
        /// same color pass the same key.
        /// </summary>
        static GameObject Box(Transform p, string name, Vector3 at, Vector3 size, Color color) =>
            OnsenStyle.Box(p, name, at, size, "Mill" + ColorUtility.ToHtmlStringRGB(color), color);
        static GameObject Round(Transform p, string name, PrimitiveType type, Vector3 at, Vector3 size, Color color) =>
            OnsenStyle.Round(p, name, type, at, size, "Mill" + ColorUtility.ToHtmlStringRGB(color), color);
        /// <summary>
        /// A box is centered between a and b and stretched along Y to their distance, then its Y
        /// axis is turned to point from a to b. For a brace from (x, -0.57, 0.78) to (x, 1.18, 0),
        /// that gives a length of about 1.92.
        /// </summary>
        static void Beam(Transform p, string name, Vector3 a, Vector3 b, float thickness, Color color)
        {
            var bar = Box(p, name, (a + b) * .5f, new Vector3(thickness, Vector3.Distance(a, b), thickness), color).transform;
            bar.localRotation = Quaternion.FromToRotation(Vector3.up, b - a);
        }
        /// <summary>
        /// A Unity cylinder primitive is two units tall at scale 1, so length * .5 in Y gives the
        /// requested length. The 90-degree Z turn lays its axis along X.
        /// </summary>
        static void CylinderX(Transform p, string name, Vector3 at, float diameter, float length, Color color)
        {
            var part = Round(p, name, PrimitiveType.Cylinder, at, new Vector3(diameter, length * .5f, diameter), color).transform;
            part.localRotation = Quaternion.Euler(0f, 0f, 90f);
        }

        public static GameObject Create(Building b, Vector3 entrance, TMP_FontAsset font)
        {
            var root = new GameObject(StudyRules.Def(b.kind).name);
            Transform t = root.transform;
            // The door center stays at least 0.76 inside each side wall. That allows root x from
            // -2.515 to 0.215, so entrance.x of 1.0 becomes 0.215, which is local 1.365. The
            // opening spans ±0.64 around it.
            float door = Mathf.Clamp(entrance.x, House.x - Width * .5f + .76f, House.x + Width * .5f - .76f);
            // Exterior and Interior work inside the shop group, so they receive the door relative
            // to House.
            float localDoor = door - House.x;
            Group(t, "街施設の共通入口", new Vector3(door, 0f, entrance.z));
            var visual = root.AddComponent<FacilityVisual>();
            // The use point sits at floor height, 0.38 behind the front wall, which lies at root z
            // -1.05 (0.525 - 1.575).
            visual.localUse = new Vector3(door, Floor, -.67f);
            visual.localLook = House + Vector3.forward * .3f;

            Transform shop = Group(t, "岸の陸地に建つそば処", House);
            Box(shop, "陸地だけの切石の基礎", new Vector3(0f, -.025f, 0f), new Vector3(Width, .26f, Depth), OnsenStyle.Stone);
            Box(shop, "磨かれた店の木の床", new Vector3(0f, .14f, 0f), new Vector3(Width - .07f, .14f, Depth - .07f), LightWood);
            Transform exterior = Group(shop, "外観の壁", Vector3.zero);
            Transform exteriorRoof = Group(shop, "外観表示", Vector3.zero);
            Exterior(exterior, localDoor, font);
            // The roof is 0.15 wider and 0.1 deeper than the walls and sits 0.12 above wall
            // height. It uses the SobaShop roof style and Vector3.back.
            FacilityExteriorStyle.Roof(exteriorRoof, Width + .15f, Depth + .1f, WallHeight + .12f,
                BuildingKind.SobaShop, Vector3.back);
            Transform cutawayInterior = Group(shop, "水車でひくそばの店内", Vector3.zero);
            // The cutaway group carries the building kind and the footprint through
            // InnInteriorRoot. The interior props that follow are its children.
            var cutaway = cutawayInterior.gameObject.AddComponent<InnInteriorRoot>();
            cutaway.kind = b.kind;
            cutaway.width = Width;
            cutaway.depth = Depth;
            Interior(cutawayInterior, localDoor);

            // The approach and wheel are built in root space, outside the shop group.
            Approach(t, door, entrance.z);
            // This runs last because it is the step that adds WatermillMotion and binds it to the
            // finished wheel group.
            WheelAndDrive(root);
            return root;
        }

        static void Exterior(Transform walls, float door, TMP_FontAsset font)
        {
            float hw = Width * .5f, hd = Depth * .5f;
            Box(walls, "そば処の白い背壁", new Vector3(0f, WallHeight * .5f, hd), new Vector3(Width, WallHeight, .12f), OnsenStyle.Plaster);
            foreach (float side in new[] { -1f, 1f })
            {
                Transform gable = Group(walls, "木と漆喰の妻側", new Vector3(side * hw, 0f, 0f));
                // Turning +90 or -90 degrees about Y points each gable's local -z outward. That is
                // why siding, window and battens use negative local z to sit on the outer face.
                gable.localRotation = Quaternion.Euler(0f, side < 0f ? 90f : -90f, 0f);
                Box(gable, "妻側の漆喰", new Vector3(0f, WallHeight * .5f, 0f), new Vector3(Depth, WallHeight, .12f), OnsenStyle.Plaster);
                Box(gable, "妻側の羽目板", new Vector3(0f, .49f, -.07f), new Vector3(Depth, .66f, .055f), Wood);
                ShallowWindow(gable, new Vector3(side < 0f ? -.28f : .6f, 1.45f, -.065f));
                // Battens start 0.12 in from one edge and repeat every 0.31 while below half
                // depth, giving ten strips from -1.455 to 1.335.
                for (float x = -Depth * .5f + .12f; x < Depth * .5f; x += .31f)
                    Box(gable, "羽目板の縦目地", new Vector3(x, .49f, -.11f), new Vector3(.018f, .64f, .025f), Dark);
            }

            Transform front = Group(walls, "そば処の正面", new Vector3(0f, 0f, -hd));
            // Builds plaster and a wood dado for one wall span beside the door. Spans narrower
            // than 0.02 are skipped. A window appears only on spans wider than 1, leaving 0.24 of
            // margin and capped at 1.57. With the door at 0, the left span is 1.485 wide and gets
            // a 1.245 window.
            void FrontPanel(float lo, float hi)
            {
                if (hi - lo < .02f) return;
                float center = (lo + hi) * .5f;
                Box(front, "扉を避けた正面の漆喰", new Vector3(center, WallHeight * .5f, 0f), new Vector3(hi - lo, WallHeight, .12f), OnsenStyle.Plaster);
                Box(front, "正面の木の腰壁", new Vector3(center, .49f, -.08f), new Vector3(hi - lo, .66f, .055f), Wood);
                if (hi - lo > 1f) OnsenStyle.Window(front, new Vector3(center, 1.38f, -.09f), Mathf.Min(hi - lo - .24f, 1.57f), .77f, false, false);
                for (float x = lo + .13f; x < hi - .03f; x += .3f)
                    Box(front, "正面の板目", new Vector3(x, .49f, -.12f), new Vector3(.018f, .64f, .025f), Dark);
            }
            // The two spans stop 0.64 short of the door on each side, leaving a 1.28 opening that
            // matches the lintel below.
            FrontPanel(-hw, door - .64f);
            FrontPanel(door + .64f, hw);
            // At y 2.22 with height 0.32, the lintel fills 2.06 to 2.38, exactly up to WallHeight.
            Box(front, "入口の上の白壁", new Vector3(door, 2.22f, 0f), new Vector3(1.28f, .32f, .12f), OnsenStyle.Plaster);
            foreach (float side in new[] { -1f, 1f })
            {
                Box(front, "そば処入口の柱", new Vector3(door + side * .67f, 1.08f, -.045f), new Vector3(.12f, 2.16f, .17f), Dark);
                Box(front, "左右へ開いた格子戸", new Vector3(door + side * .57f, .94f, .08f), new Vector3(.11f, 1.64f, .08f), Wood);
            }
            Box(front, "入口の敷居", new Vector3(door, .14f, -.06f), new Vector3(1.17f, .1f, .27f), OnsenStyle.Stone);
            OnsenStyle.Noren(front, new Vector3(door, 1.98f, -.17f), 1.22f, OnsenStyle.Indigo, 3);
            if (font != null) OnsenStyle.Sign(front, "水車そば処", new Vector3(door, 2.25f, -.13f), 1.78f, OnsenStyle.Indigo, font);
            OnsenStyle.Canopy(front, door, 2.5f, 1.94f, .47f);
            // The lantern is clamped 0.22 inside the side walls. A door at local 1.365 would put
            // it at 2.415, so it is pulled back to 1.905.
            OnsenStyle.Lantern(front, new Vector3(Mathf.Clamp(door + 1.05f, -hw + .22f, hw - .22f), 1.69f, -.17f), .67f);

            foreach (float x in new[] { -hw + .06f, hw - .06f })
                foreach (float z in new[] { -hd, hd })
                    Box(walls, "軒を受ける通し柱", new Vector3(x, WallHeight * .5f, z), new Vector3(.13f, WallHeight, .16f), Dark);
            foreach (float z in new[] { -hd, hd })
                Box(walls, "屋根と壁をつなぐ横桁", new Vector3(0f, 2.43f, z), new Vector3(Width, .18f, .13f), Dark);
            foreach (float x in new[] { -hw, hw })
                Box(walls, "屋根と壁をつなぐ側桁", new Vector3(x, 2.43f, 0f), new Vector3(.13f, .18f, Depth), Dark);

            // Horizontal framing along the back and both sides.
            foreach (float y in new[] { .18f, .82f, 2.32f })
            {
                Box(walls, "背面をつなぐ横架材", new Vector3(0f, y, hd + .065f), new Vector3(Width, .085f, .075f), Dark);
                foreach (float x in new[] { -hw - .065f, hw + .065f })
                    Box(walls, "側面の横架材", new Vector3(x, y, 0f), new Vector3(.075f, .085f, Depth), Dark);
            }
        }

        static void ShallowWindow(Transform side, Vector3 at)
        {
            Transform window = Group(side, "岸の敷地からはみ出さない格子窓", at);
            Box(window, "格子窓の細い木枠", Vector3.zero, new Vector3(1.45f, .84f, .06f), Dark);
            Box(window, "格子窓の明るい面", new Vector3(0f, 0f, -.041f), new Vector3(1.35f, .74f, .018f), OnsenStyle.Paper);
            // Offsets of (i - 2.5) * 0.2 center the six bars from -0.5 to 0.5.
            for (int i = 0; i < 6; i++)
                Box(window, "窓の縦格子", new Vector3((i - 2.5f) * .2f, 0f, -.059f), new Vector3(.025f, .74f, .022f), Wood);
            Box(window, "窓の横格子", new Vector3(0f, 0f, -.06f), new Vector3(1.35f, .026f, .025f), Wood);
            Box(window, "薄い水切り窓台", new Vector3(0f, -.45f, -.035f), new Vector3(1.51f, .06f, .12f), Dark);
        }

        static void Approach(Transform t, float door, float entryZ)
        {
            // This is the z of the stone just outside the front wall: 0.525 - 1.575 - 0.17 = -1.22
            // in root space.
            float currentDoorZ = House.z - Depth * .5f - .17f;
            float innerZ = Mathf.Clamp(entryZ, -2.08f, -1.75f);
            // At least two steps are used. Because the loop is inclusive, steps + 1 stones are
            // laid. With entryZ -1.9 the gap is 0.68, so steps is 2 and stones fall at z -1.9,
            // -1.56 and -1.22.
            int steps = Mathf.Max(2, Mathf.CeilToInt((currentDoorZ - innerZ) / .43f));
            for (int i = 0; i <= steps; i++)
                Box(t, "入口と暖簾へ続く敷石", new Vector3(door, .105f, Mathf.Lerp(innerZ, currentDoorZ, i / (float)steps)),
                    new Vector3(1.13f, .12f, .42f), i % 2 == 0 ? OnsenStyle.Stone : new Color(.55f, .56f, .49f));

            // The bench goes to the side away from the door. A door left of root x -1.95 puts it
            // at 0.45, and any other door puts it at -2.72.
            float benchX = door < House.x - .8f ? .45f : -2.72f;
            Transform bench = Group(t, "軒先の待合腰掛け", new Vector3(benchX, 0f, -1.62f));
            Box(bench, "木の長椅子の座面", new Vector3(0f, .49f, 0f), new Vector3(1f, .11f, .38f), Wood);
            foreach (float x in new[] { -1f, 1f })
                Box(bench, "長椅子の脚", new Vector3(x * .44f, .27f, 0f), new Vector3(.1f, .44f, .29f), Dark);
            Box(bench, "紺の細い座布", new Vector3(0f, .556f, 0f), new Vector3(.91f, .025f, .31f), OnsenStyle.Indigo);
            for (int i = 0; i < 3; i++)
                Round(t, "川岸の自然石", PrimitiveType.Sphere, new Vector3(.95f, .02f, -1.95f + i * .32f),
                    new Vector3(.3f, .22f, .27f), OnsenStyle.Stone);
        }

        static void Interior(Transform room, float door)
        {
            FacilityInteriorArt.CutawayRim(room, Width, Depth, door, .64f);
            Box(room, "店内の板床", new Vector3(0f, .195f, 0f), new Vector3(Width - .24f, .05f, Depth - .24f), LightWood);
            // Seams start at -1.855 and step 0.32 while below 1.945, giving twelve lines.
            for (float x = -1.855f; x < 1.945f; x += .32f)
                Box(room, "板床の目地", new Vector3(x, .223f, 0f), new Vector3(.012f, .006f, Depth - .26f), Wood);
            // Both tables sit at x -0.55, leaving the right side of the room clear for the
            // millstone.
            foreach (float z in new[] { -.5f, .35f })
                DiningTable(room, new Vector3(-.55f, 0f, z));

            // Rear soba preparation station.
            Transform kitchen = Group(room, "奥のそば打ち厨房", new Vector3(-.55f, 0f, 1.2f));
            Box(kitchen, "厨房の木の調理台", new Vector3(0f, .64f, 0f), new Vector3(2.55f, .84f, .52f), Wood);
            Box(kitchen, "粉を打つ白い調理天板", new Vector3(0f, 1.08f, 0f), new Vector3(2.61f, .065f, .57f), Linen);
            Box(kitchen, "伸ばしたそばの生地", new Vector3(-.37f, 1.123f, -.07f), new Vector3(.73f, .016f, .42f), new Color(.69f, .61f, .43f));
            Round(kitchen, "長いそば打ちの麺棒", PrimitiveType.Cylinder, new Vector3(-.39f, 1.165f, .02f), new Vector3(.055f, .53f, .055f), LightWood)
                .transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
            Round(kitchen, "そばを茹でる大釜", PrimitiveType.Cylinder, new Vector3(.85f, 1.22f, 0f), new Vector3(.55f, .15f, .55f), Iron);
            Round(kitchen, "大釜の開口", PrimitiveType.Cylinder, new Vector3(.85f, 1.375f, 0f), new Vector3(.45f, .008f, .45f), Dark);
            for (int i = 0; i < 3; i++)
                Box(kitchen, "そばを盛る木のせいろ", new Vector3(-.85f, 1.14f + i * .065f, .03f), new Vector3(.59f, .055f, .4f), Wood);

            Transform shelf = Group(room, "厨房背面の器棚", new Vector3(-.55f, 0f, 1.43f));
            foreach (float y in new[] { 1.38f, 1.79f })
            {
                Box(shelf, "器棚の棚板", new Vector3(0f, y, 0f), new Vector3(2.4f, .065f, .2f), Dark);
                for (int i = 0; i < 4; i++)
                    Round(shelf, "棚に並ぶそば猪口", PrimitiveType.Cylinder, new Vector3((i - 1.5f) * .5f, y + .1f, -.025f), new Vector3(.17f, .065f, .17f), i % 2 == 0 ? Linen : OnsenStyle.Indigo);
            }

            // Millstone with a gear driven by the wheel axle.
            Transform mill = Group(room, "水車の軸につながる製粉石臼", new Vector3(1.35f, 0f, -.525f));
            Box(mill, "石臼の木の台", new Vector3(0f, .38f, 0f), new Vector3(.9f, .32f, .94f), Dark);
            Round(mill, "下臼の石", PrimitiveType.Cylinder, new Vector3(0f, .63f, 0f), new Vector3(.89f, .13f, .89f), OnsenStyle.Stone);
            Round(mill, "上臼の石", PrimitiveType.Cylinder, new Vector3(0f, .88f, 0f), new Vector3(.85f, .12f, .85f), new Color(.59f, .6f, .53f));
            Round(mill, "そばの実の投入口", PrimitiveType.Cylinder, new Vector3(0f, 1.007f, 0f), new Vector3(.23f, .012f, .23f), Dark);
            Round(mill, "製粉の縦軸", PrimitiveType.Cylinder, new Vector3(0f, 1.15f, 0f), new Vector3(.1f, .2f, .1f), Wood);
            CylinderX(mill, "水車から石臼へ伝える木の歯車", new Vector3(.11f, 1.1f, 0f), .43f, .15f, Wood);
            // Ten teeth are spaced 36 degrees apart on a 0.25 radius around the gear's X axis.
            // Each is turned by the same angle so it stands radially.
            for (int i = 0; i < 10; i++)
            {
                float angle = i * Mathf.PI / 5f;
                Box(mill, "石臼の動力歯車の歯", new Vector3(.11f, 1.1f + Mathf.Cos(angle) * .25f, Mathf.Sin(angle) * .25f),
                    new Vector3(.15f, .1f, .1f), LightWood).transform.localRotation = Quaternion.Euler(i * 36f, 0f, 0f);
            }
            Box(mill, "粉受けの升", new Vector3(.4f, .4f, -.22f), new Vector3(.28f, .23f, .36f), LightWood);
            Box(mill, "升にたまるそば粉", new Vector3(.4f, .522f, -.22f), new Vector3(.22f, .015f, .29f), Linen);

            foreach (float z in new[] { .32f, .75f })
            {
                GameObject sack = Round(room, "石臼脇のそばの実の袋", PrimitiveType.Capsule, new Vector3(1.55f, .54f, z), new Vector3(.48f, .32f, .42f), Linen);
                Box(sack.transform, "袋の結び口", new Vector3(0f, .94f, 0f), new Vector3(.24f, .15f, .2f), Wood);
            }
        }

        static void DiningTable(Transform room, Vector3 at)
        {
            Transform table = Group(room, "せいろそばの食卓", at);
            foreach (float x in new[] { -.27f, .27f })
                foreach (float z in new[] { -.17f, .17f })
                    Box(table, "食卓の脚", new Vector3(x, .56f, z), new Vector3(.07f, .68f, .07f), Dark);
            Box(table, "食卓の天板", new Vector3(0f, .94f, 0f), new Vector3(.8f, .1f, .52f), Wood);
            Box(table, "竹のせいろの木枠", new Vector3(-.08f, 1.02f, 0f), new Vector3(.43f, .06f, .31f), LightWood);
            for (int i = 0; i < 5; i++)
                Box(table, "せいろに盛ったそば", new Vector3(-.22f + i * .07f, 1.058f, 0f), new Vector3(.032f, .015f, .22f), new Color(.65f, .59f, .42f));
            Round(table, "そばつゆの猪口", PrimitiveType.Cylinder, new Vector3(.27f, 1.06f, -.06f), new Vector3(.17f, .07f, .17f), OnsenStyle.Indigo);
            for (int i = 0; i < 2; i++)
                Box(table, "そろえた箸", new Vector3(.14f + i * .05f, 1.01f, .1f), new Vector3(.02f, .025f, .28f), Linen);
            foreach (float side in new[] { -1f, 1f })
            {
                // Seats are parented to the room, not the table, at ±0.7 in x. The ±90-degree turn
                // swings each backrest, at local +z, to the side away from the table.
                Transform seat = Group(room, "そば処の食事椅子", at + new Vector3(side * .7f, 0f, 0f));
                seat.localRotation = Quaternion.Euler(0f, side * 90f, 0f);
                foreach (float x in new[] { -.17f, .17f })
                    foreach (float z in new[] { -.15f, .15f })
                        Box(seat, "椅子の脚", new Vector3(x, .44f, z), new Vector3(.05f, .44f, .05f), Dark);
                Box(seat, "紺の椅子座面", new Vector3(0f, .68f, 0f), new Vector3(.49f, .1f, .46f), OnsenStyle.Indigo);
                Box(seat, "格子椅子の背", new Vector3(0f, .95f, .19f), new Vector3(.49f, .45f, .065f), Wood);
                // Each seat receives one eating point at floor height, so each table offers two.
                InnActivityPoint.Add(seat, new Vector3(0f, Floor, 0f), Vector3.back, GuestPose.Eat, .51f, seat);
            }
        }

        static void WheelAndDrive(GameObject root)
        {
            Transform t = root.transform;
            // Posts, braces and bearings for the wheel axle.
            foreach (float x in new[] { 2.13f, 3.37f })
            {
                Box(t, "自然の川底へ立つ水車軸受の柱", new Vector3(x, .25f, 0f), new Vector3(.15f, 1.86f, .19f), Dark);
                foreach (float side in new[] { -1f, 1f })
                    Beam(t, "軸受柱の斜めの控え", new Vector3(x, -.57f, side * .78f), new Vector3(x, 1.18f, 0f), .12f, Wood);
                Box(t, "水車軸受の鉄の台", new Vector3(x, 1.1f, 0f), new Vector3(.13f, .26f, .31f), Iron);
            }
            // Timber frame of the channel below the wheel.
            foreach (float x in new[] { 2.02f, 3.37f })
                Box(t, "自然水面をふさがない水路の木枠", new Vector3(x, -.27f, 0f), new Vector3(.13f, .17f, 4.2f), Wood);
            // At x 1.82 with length 3.24, the axle runs from root x 0.2 to 3.44. It reaches the
            // mill gear near 0.31 and passes both posts.
            CylinderX(t, "石臼まで一本につながる水車の軸", new Vector3(1.82f, 1.1f, 0f), .19f, 3.24f, Wood);
            CylinderX(t, "壁にある水車軸の受け金具", new Vector3(1.01f, 1.1f, 0f), .34f, .25f, Iron);

            // Every wheel part is a child of this group, so WatermillMotion rotating it turns
            // rims, spokes, paddles and hub together. With a 1.59 outer radius, the bottom dips to
            // y -0.49, below the shop floor line.
            Transform wheel = Group(t, "自然の水面に浸かる木の水車", new Vector3(2.85f, 1.1f, 0f));
            foreach (float x in new[] { -.3f, .3f })
            {
                Annulus(wheel, "組木の円い水車輪", x, 1.56f, 1.41f, .045f, Wood);
                Annulus(wheel, "円周を締める細い鉄帯", x, 1.59f, 1.55f, .055f, Iron);
                // Eight spokes per rim, 45 degrees apart, run from the hub edge at 0.18 to 1.45,
                // just inside the wooden ring's inner radius of 1.41 to 1.56.
                for (int i = 0; i < 8; i++)
                {
                    float angle = i * Mathf.PI / 4f;
                    Vector3 spokeDirection = new Vector3(0f, Mathf.Cos(angle), Mathf.Sin(angle));
                    Beam(wheel, "軸から円周へつながる木の腕", Vector3.right * x + spokeDirection * .18f,
                        Vector3.right * x + spokeDirection * 1.45f, .105f, LightWood);
                }
            }
            // Sixteen paddles, 22.5 degrees apart, sit at radius 1.54, each turned by its own
            // angle so it lies tangent to the rim.
            for (int i = 0; i < 16; i++)
            {
                float angle = i * Mathf.PI / 8f;
                Box(wheel, "流水を受ける横板", new Vector3(0f, Mathf.Cos(angle) * 1.54f, Mathf.Sin(angle) * 1.54f),
                    new Vector3(.78f, .17f, .3f), Wood).transform.localRotation = Quaternion.Euler(i * 22.5f, 0f, 0f);
                foreach (float x in new[] { -.32f, .32f })
                {
                    Round(wheel, "横板を留める木栓", PrimitiveType.Sphere, new Vector3(x, Mathf.Cos(angle) * 1.48f, Mathf.Sin(angle) * 1.48f), Vector3.one * .07f, LightWood);
                }
            }
            CylinderX(wheel, "水車の中心の太い木の輪", Vector3.zero, .43f, .81f, Dark);
            root.AddComponent<WatermillMotion>().Initialize(wheel);
        }

        /// <summary>Builds one flat ring mesh around the X axis with outer, inner and side faces.</summary>
        static void Annulus(Transform parent, string name, float x, float outer, float inner,
            float halfDepth, Color color)
        {
            // Every triangle gets three new vertices with none shared, so RecalculateNormals
            // produces flat faces with hard edges.
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            Vector3 Point(float side, float radius, float angle) =>
                new Vector3(x + side * halfDepth, Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            void Tri(Vector3 a, Vector3 b, Vector3 c, Vector3 normal)
            {
                // Swaps two corners when the winding disagrees with the intended normal, so Quad
                // callers need not order corners consistently.
                if (Vector3.Dot(Vector3.Cross(b - a, c - a), normal) < 0f) (b, c) = (c, b);
                int start = vertices.Count;
                vertices.AddRange(new[] { a, b, c });
                triangles.AddRange(new[] { start, start + 1, start + 2 });
            }
            void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 normal)
            {
                Tri(a, b, c, normal);
                Tri(a, c, d, normal);
            }

            // Each segment adds four quads, which is eight triangles or 24 vertices. Forty
            // segments give 960 vertices per ring, within the 16-bit index limit.
            const int segments = 40;
            for (int i = 0; i < segments; i++)
            {
                float angleA = i * Mathf.PI * 2f / segments;
                float angleB = (i + 1) * Mathf.PI * 2f / segments;
                float middle = (angleA + angleB) * .5f;
                var outward = new Vector3(0f, Mathf.Cos(middle), Mathf.Sin(middle));
                // The outer face, inner face and two side faces together close the ring into a
                // solid band around the X axis, offset by x.
                Quad(Point(-1f, outer, angleA), Point(1f, outer, angleA), Point(1f, outer, angleB), Point(-1f, outer, angleB), outward);
                Quad(Point(-1f, inner, angleA), Point(-1f, inner, angleB), Point(1f, inner, angleB), Point(1f, inner, angleA), -outward);
                foreach (float side in new[] { -1f, 1f })
                    Quad(Point(side, inner, angleA), Point(side, outer, angleA), Point(side, outer, angleB), Point(side, inner, angleB), Vector3.right * side);
            }
            var mesh = new Mesh { name = name };
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            GameObject gear = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer), typeof(InnMeshOwner));
            gear.transform.SetParent(parent, false);
            gear.GetComponent<MeshFilter>().sharedMesh = mesh;
            // The material key here uses the "OnsenMill" prefix and comes from
            // MountainInn.InnArt.Mat, not the "Mill" key passed by Box and Round.
            gear.GetComponent<MeshRenderer>().sharedMaterial = MountainInn.InnArt.Mat("OnsenMill" + ColorUtility.ToHtmlStringRGB(color), color);
            gear.GetComponent<InnMeshOwner>().mesh = mesh;
        }
    }
}
