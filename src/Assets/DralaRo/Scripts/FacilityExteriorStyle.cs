/*
 * Adds decorative exterior pieces to a facility building as child objects of the transforms it is
 * given: windows, storefront props, an awning or canopy, lanterns, a roof and rooftop signs. For
 * turns a BuildingKind into a Style record, and Front and Roof read it to choose shapes, depths
 * and colours. Window instead branches on the kind directly. Every piece is built through
 * OnsenStyle helpers or the nested Geometry accumulator, which gathers triangles and then emits
 * one mesh object when Make is called. Nothing is stored between calls, so each call adds fresh
 * objects under its parent.
 */
using System.Collections.Generic;
using MountainInn;
using TMPro;
using UnityEngine;

namespace DralaRo
{
public static class FacilityExteriorStyle
{
    /// <summary>
    /// Roof's switch has one case for each value, so a new value would produce a roof group with no
    /// roof surface unless a case is added.
    /// </summary>
    public enum RoofForm { Hip, Gable, Shed, Barrel, TwinGable }
    /// <summary>
    /// Immutable per-kind look: roof selects Roof's branch, recess sets how deep Front's awning or
    /// canopy reaches, wall tints gable and upper walls, and accent colours the striped canvas.
    /// </summary>
    public readonly struct Style
    {
        public readonly RoofForm roof; public readonly float height, recess;
        public readonly Color wall, accent; public readonly bool openFront, noren;
        /// <summary>
        /// openFront and noren default to false and true, and the fallback row in For relies on
        /// those defaults.
        /// </summary>
        public Style(RoofForm roof, float height, float recess, Color wall, Color accent, bool openFront = false, bool noren = true)
        { this.roof = roof; this.height = height; this.recess = recess; this.wall = wall; this.accent = accent; this.openFront = openFront; this.noren = noren; }
    }
    /// <summary>
    /// Shared palette reused by the style rows and by the props and signs below, so changing one
    /// entry recolours every place that uses it.
    /// </summary>
    static readonly Color Cream = new Color(.89f, .86f, .75f), Coffee = new Color(.28f, .40f, .36f),
        Red = new Color(.59f, .24f, .20f), Clay = new Color(.64f, .40f, .28f), Wood = new Color(.47f, .34f, .22f), DarkWood = new Color(.29f, .235f, .2f), Iron = new Color(.24f, .28f, .28f);
    /// <summary>
    /// Returns a new value on every call, so Front and Roof each call it independently. Any kind
    /// not listed falls to the last row: a hip roof with recess .28 in OnsenStyle plaster and tea
    /// colours. For example, CoffeeShop gives a shed roof with recess .68 and no noren.
    /// </summary>
    public static Style For(BuildingKind kind) => kind switch
    {
        BuildingKind.Arcade => new Style(RoofForm.Shed, 2.55f, 0f, Cream, new Color(.37f,.38f,.53f), false, true),
        BuildingKind.BoardGameSalon => new Style(RoofForm.Hip, 2.55f, 0f, Cream, Coffee, false, true),
        BuildingKind.BilliardsDarts => new Style(RoofForm.Gable, 2.55f, 0f, Cream, Coffee, false, true),
        BuildingKind.PhotoStudio => new Style(RoofForm.Shed, 2.55f, 0f, Cream, Red, false, true),
        BuildingKind.AfterBathLounge => new Style(RoofForm.Gable, 2.55f, 0f, Cream, Iron, false, true),
        BuildingKind.TeaCeremony => new Style(RoofForm.Gable, 2.55f, 0f, Cream, Coffee, false, true),
        BuildingKind.HistoryMuseum => new Style(RoofForm.TwinGable, 2.55f, 0f, Cream, Wood, false, true),
        BuildingKind.PrivateTheater => new Style(RoofForm.Shed, 2.55f, 0f, Cream, Iron, false, true),
        BuildingKind.BuffetRestaurant => new Style(RoofForm.Hip, 2.55f, 0f, Cream, Red, false, true),
        BuildingKind.ConferenceRoom => new Style(RoofForm.Gable, 2.55f, 0f, Cream, Iron, false, true),
        BuildingKind.WorkLounge => new Style(RoofForm.Shed, 2.55f, 0f, Cream, Coffee, false, true),
        BuildingKind.TableTennis => new Style(RoofForm.Gable, 2.55f, 0f, Cream, Coffee, false, true),
        BuildingKind.Karaoke => new Style(RoofForm.Shed, 2.55f, 0f, new Color(.76f,.73f,.72f), new Color(.42f,.28f,.38f), false, true),
        BuildingKind.KidsRoom => new Style(RoofForm.Gable, 2.55f, 0f, Cream, new Color(.81f,.64f,.32f), false, true),
        BuildingKind.WagashiWorkshop => new Style(RoofForm.TwinGable, 2.55f, 0f, Cream, Red, false, true),
        BuildingKind.StoneSpa => new Style(RoofForm.Hip, 2.55f, 0f, Cream, Iron, false, true),
        BuildingKind.RelaxSalon => new Style(RoofForm.Shed, 2.55f, 0f, Cream, Coffee, false, true),
        BuildingKind.BanquetHall => new Style(RoofForm.Hip, 2.55f, 0f, Cream, new Color(.28f,.44f,.56f), false, true),
        BuildingKind.CoffeeShop => new Style(RoofForm.Shed, 2.65f, .68f, Cream, Coffee, false, false),
        BuildingKind.SobaShop => new Style(RoofForm.Gable, 2.35f, .46f, Wood, OnsenStyle.Indigo, false, true),
        BuildingKind.RamenShop => new Style(RoofForm.Shed, 2.35f, .46f, Cream, Red, true, true),
        BuildingKind.ManjuShop => new Style(RoofForm.Gable, 2.27f, .40f, Cream, new Color(.58f,.37f,.26f), true, false),
        BuildingKind.Izakaya => new Style(RoofForm.Gable, 2.35f, .46f, DarkWood, Red, false, true),
        BuildingKind.SteamRestaurant => new Style(RoofForm.TwinGable, 2.65f, .46f, Cream, OnsenStyle.Indigo, false, true),
        BuildingKind.TeaHouse => new Style(RoofForm.Hip, 2.18f, .50f, Cream, new Color(.51f,.24f,.24f), false, true),
        BuildingKind.Souvenir => new Style(RoofForm.Gable, 2.36f, .46f, Cream, OnsenStyle.Plum, true, true),
        BuildingKind.CraftShop => new Style(RoofForm.Gable, 2.25f, .46f, Wood, new Color(.31f,.37f,.32f), true, false),
        BuildingKind.ProduceShop => new Style(RoofForm.Shed, 2.22f, .56f, Wood, new Color(.36f,.46f,.27f), true, false),
        BuildingKind.YukataRental => new Style(RoofForm.Hip, 2.50f, .46f, Cream, OnsenStyle.Indigo, true, true),
        BuildingKind.ShootingGallery => new Style(RoofForm.Gable, 2.40f, .52f, DarkWood, Red, true, false),
        BuildingKind.SmartballHall => new Style(RoofForm.Barrel, 2.28f, .48f, Cream, new Color(.33f,.46f,.39f), true, false),
        BuildingKind.PotteryStudio => new Style(RoofForm.TwinGable, 2.28f, .46f, new Color(.70f,.55f,.39f), Clay, false, false),
        BuildingKind.MangaLibrary => new Style(RoofForm.Shed, 3.05f, .50f, Cream, new Color(.39f,.43f,.50f), false, false),
        BuildingKind.PublicBath => new Style(RoofForm.Gable, 2.90f, .46f, Cream, OnsenStyle.Indigo, false, true),
        BuildingKind.PrivateBathhouse => new Style(RoofForm.Hip, 2.32f, .46f, DarkWood, OnsenStyle.Indigo, false, true),
        BuildingKind.SaunaHouse => new Style(RoofForm.Barrel, 2.32f, .46f, Wood, new Color(.30f,.35f,.29f), false, false),
        BuildingKind.SteamBathhouse => new Style(RoofForm.Hip, 2.68f, .46f, new Color(.73f,.74f,.68f), OnsenStyle.Indigo, false, true),
        _ => new Style(RoofForm.Hip, 2.30f, .28f, OnsenStyle.Plaster, OnsenStyle.Tea),
    };
    /// <summary>
    /// Thin forwards to OnsenStyle with the same argument order, to keep the many call sites below
    /// short.
    /// </summary>
    static GameObject Box(Transform p, string n, Vector3 at, Vector3 size, string mat, Color color) => OnsenStyle.Box(p, n, at, size, mat, color);
    static GameObject Round(Transform p, string n, PrimitiveType type, Vector3 at, Vector3 size, string mat, Color color) => OnsenStyle.Round(p, n, type, at, size, mat, color);

    /// <summary>
    /// center is the window's local x on the wall group, and negative z places pieces in front of
    /// the wall face. Three branches: a large framed pane for the cafe and library, a round window
    /// for the sauna and private bathhouse, and OnsenStyle.Window for every other kind.
    /// </summary>
    public static void Window(Transform side, float center, float width, bool front, BuildingKind kind)
    {
        if (kind == BuildingKind.CoffeeShop || kind == BuildingKind.MangaLibrary)
        {
            bool library = kind == BuildingKind.MangaLibrary;
            // The library window is taller and hung higher (1.55 high, centred at 1.45) than the
            // cafe's (1.22 high, centred at 1.27).
            float h = library ? 1.55f : 1.22f, y = library ? 1.45f : 1.27f;
            // Each later layer steps further toward negative z (-.065, -.09, -.095, -.12), so
            // overlapping pieces never share a plane and stay visible in front of the glass.
            Transform adornment = OnsenStyle.Group(side, library ? "読書館の縦長窓" : "喫茶店の大きなガラス窓", new Vector3(center, y, -.075f));
            Box(adornment, "細い窓枠", Vector3.zero, new Vector3(width + .1f, h + .1f, .1f), "Timber", OnsenStyle.Timber);
            Box(adornment, "外が見える青緑のガラス", new Vector3(0, 0, -.065f), new Vector3(width, h, .025f), "CafeGlass", new Color(.34f, .51f, .51f));
            // With i equal to 1 and 2, mullions sit at one third and two thirds of the width from
            // the left edge. For a width of 1.2 that gives x = -0.2 and 0.2.
            for (int i = 1; i < 3; i++) Box(adornment, "大窓の縦方立", new Vector3(-width * .5f + i * width / 3f, 0, -.09f), new Vector3(.045f, h, .04f), "Timber", OnsenStyle.Timber);
            Box(adornment, "窓の反射", new Vector3(-width * .24f, .03f, -.095f), new Vector3(width * .075f, h * .82f, .012f), "WindowReflection", new Color(.60f, .71f, .67f));
            // Only the front wall of the library shows six spines. The offsets (i - 2.5) * width *
            // .13 are symmetric about the centre; for a width of 1 they run from -.325 to .325.
            // Colours alternate by index parity, and each index gets its own material name.
            if (library && front)
                for (int i = 0; i < 6; i++) Box(adornment, "外から見える本の背", new Vector3((i - 2.5f) * width * .13f, -h * .25f, -.12f), new Vector3(width * .1f, .38f, .1f), "LibrarySpine" + i, i % 2 == 0 ? OnsenStyle.Plum : OnsenStyle.Paper);
            // The return keeps these kinds from also receiving the generic window below.
            return;
        }
        if (kind == BuildingKind.SaunaHouse || kind == BuildingKind.PrivateBathhouse)
        {
            // circular steam window
            float r = Mathf.Min(width * .42f, .38f);
            // The radius is capped at .38 so a wide opening still gets a modest circle. For a
            // width of .6, r = .252.
            Transform adornment = OnsenStyle.Group(side, "温浴室の丸窓", new Vector3(center, 1.56f, -.08f));
            // Cylinders are rotated 90 degrees about X so their flat face points along z. Their
            // small y scale then becomes the depth of the frame and the glass.
            Round(adornment, "丸窓の木枠", PrimitiveType.Cylinder, Vector3.zero, new Vector3(r * 2, .04f, r * 2), "Timber", OnsenStyle.Timber).transform.localRotation = Quaternion.Euler(90, 0, 0);
            Round(adornment, "丸窓の曇りガラス", PrimitiveType.Cylinder, new Vector3(0, 0, -.05f), new Vector3(r * 1.7f, .025f, r * 1.7f), "Glass", OnsenStyle.Glass).transform.localRotation = Quaternion.Euler(90, 0, 0);
            Box(adornment, "丸窓の横桟", new Vector3(0, 0, -.085f), new Vector3(r * 1.8f, .04f, .04f), "Timber", OnsenStyle.Timber);
            return;
        }
        // If Offer returns null, the ?. makes the comparison false, so an uncatalogued kind gets
        // an ordinary window. Any kind whose group is PublicBath counts as a bath here, not just
        // PublicBath itself.
        bool publicBath = FacilityCatalogue.Offer(kind)?.group == BuildingKind.PublicBath;
        // Bath windows sit higher (1.84) and are shorter (.43). Izakaya uses .56 and all other
        // kinds .85.
        OnsenStyle.Window(side, new Vector3(center, publicBath ? 1.84f : 1.28f, -.075f), width, publicBath ? .43f : kind == BuildingKind.Izakaya ? .56f : .85f, publicBath, false);
    }

    /// <summary>
    /// door is the door's local x on the front, span is the front's width and height is where the
    /// awning or canopy hangs. The order is cover first, then one prop group beside the door, then
    /// lanterns or manju stands.
    /// </summary>
    public static void Front(Transform front, float door, float span, float height, BuildingKind kind, TMP_FontAsset font)
    {
        // The recess is widened by .12 and capped at .68. CoffeeShop: .68 + .12 is capped to .68.
        // SobaShop: .58. Fallback kinds: .40.
        var s = For(kind); float recess = Mathf.Min(s.recess + .12f, .68f);
        // These six kinds get a striped canvas awning; every other kind gets OnsenStyle's canopy,
        // whose depth is further capped at .55.
        if (kind == BuildingKind.CoffeeShop || kind == BuildingKind.ProduceShop || kind == BuildingKind.ShootingGallery || kind == BuildingKind.SmartballHall || kind == BuildingKind.RamenShop || kind == BuildingKind.ManjuShop)
        {
            // The group is centred halfway into the recess, so slats of depth recess reach from
            // the wall out to the recess line.
            Transform awning = OnsenStyle.Group(front, "業種別の布の日よけ", new Vector3(0, height - .1f, -recess * .5f));
            const int stripes = 10;
            // Ten slats share span - .14. Each is .003 wider than its step so neighbours overlap
            // without gaps, and they are centred at (i - 4.5) * step. For a span of 3 the step is
            // .286 and the outer centres are ±1.287. Even slats are cream; odd slats use the
            // accent colour under a per-kind material name. All slats tilt 12 degrees.
            for (int i = 0; i < stripes; i++) Box(awning, "日よけのストライプ", new Vector3((i - (stripes - 1) * .5f) * (span - .14f) / stripes, 0, 0), new Vector3((span - .14f) / stripes + .003f, .075f, recess), i % 2 == 0 ? "CanvasLight" : "Canvas" + kind, i % 2 == 0 ? Cream : s.accent).transform.localRotation = Quaternion.Euler(-12, 0, 0);
            // The valance hangs at the outer edge of the awning, slightly below it, in the accent
            // colour.
            Box(awning, "日よけの垂れ", new Vector3(0, -recess * .12f, -recess * .5f + .02f), new Vector3(span - .14f, .20f, .045f), "Canvas" + kind, s.accent);
        }
        else
            OnsenStyle.Canopy(front, 0, height + .035f, span - .12f, Mathf.Min(recess, .55f));
        // The free width on each side of the door, minus .65 of clearance around the door. For a
        // span of 4 with the door at .5, the left side is 1.85 and the right side is .85.
        float sideLeft = (door + span * .5f - .65f), sideRight = (span * .5f - door - .65f);
        bool preferLeft = sideLeft > sideRight; float usable = Mathf.Max(sideLeft, sideRight);
        // cx is the midpoint of the wider free strip. In the example above, cx = (-2 + .5 - .65) /
        // 2 = -1.075, halfway between the left edge at -2 and the clearance edge at -.15.
        float cx = preferLeft ? (-span * .5f + door - .65f) * .5f : (door + .65f + span * .5f) * .5f;
        // When neither side has more than .64 free, no prop group is built at all. Lanterns and
        // manju stands below do not depend on this check.
        if (usable > .64f)
        {
            // Props get the usable width minus .12, capped at 1.45, so 1.85 becomes 1.45. The cafe
            // table and the cask ignore this width.
            Transform shop = OnsenStyle.Group(front, "業種別の店先", new Vector3(cx, 0, -.12f)); float width = Mathf.Min(usable - .12f, 1.45f);
            if (kind == BuildingKind.CoffeeShop)
            {
                Vector3 t = new Vector3(0, .68f, -.16f);
                Round(shop, "喫茶店の丸い屋外テーブル", PrimitiveType.Cylinder, t, new Vector3(.61f, .055f, .61f), "CafeTable", Wood);
                Box(shop, "カフェテーブルの支柱", new Vector3(0, .39f, -.16f), new Vector3(.08f, .56f, .08f), "Iron", Iron);
                // .79 sits just above the table top, which is centred at .68.
                Cup(shop, new Vector3(0, .79f, -.16f), .22f);
            }
            else if (kind == BuildingKind.ProduceShop)
            {
                Box(shop, "開いた直売の木箱", new Vector3(0, .45f, 0), new Vector3(width, .65f, .39f), "Siding", Wood);
                // Four spheres at (i - 1.5) * width * .2, that is ±.1 and ±.3 of the width.
                for (int i = 0; i < 4; i++) Round(shop, "店頭の野菜", PrimitiveType.Sphere, new Vector3((i - 1.5f) * width * .2f, .85f, -.02f), Vector3.one * .21f, "Produce", new Color(.35f, .48f, .28f));
            }
            else if (kind == BuildingKind.CraftShop || kind == BuildingKind.PotteryStudio)
            {
                Box(shop, "焼き物の低い台", new Vector3(0, .31f, 0), new Vector3(width, .45f, .34f), "Siding", Wood);
                // Three vessels at -.28, 0 and .28 of the width on top of the low stand.
                for (int i = -1; i <= 1; i++) Round(shop, "店頭の大きな陶器", PrimitiveType.Capsule, new Vector3(i * width * .28f, .78f, 0), new Vector3(.23f, .31f, .23f), "Clay", Clay);
            }
            else if (kind == BuildingKind.YukataRental)
            {
                // Three hanging robes at ±.30 of the width. The centre robe is plum and the outer
                // ones indigo, and each index gets its own material name.
                for (int i = -1; i <= 1; i++)
                {
                    Transform robe = OnsenStyle.Group(shop, "店頭に吊るす浴衣", new Vector3(i * width * .30f, 0, -.03f));
                    Box(robe, "展示の身頃", new Vector3(0, 1.25f, 0), new Vector3(.25f, .68f, .05f), "DisplayRobe" + i, i == 0 ? OnsenStyle.Plum : OnsenStyle.Indigo);
                    Box(robe, "展示の両袖", new Vector3(0, 1.43f, 0), new Vector3(.45f, .22f, .06f), "DisplayRobe" + i, i == 0 ? OnsenStyle.Plum : OnsenStyle.Indigo);
                    Box(robe, "白い帯", new Vector3(0, 1.23f, -.045f), new Vector3(.26f, .09f, .03f), "Linen", OnsenStyle.Paper);
                }
            }
            else if (kind == BuildingKind.Izakaya)
            {
                Round(shop, "軒下の地酒樽", PrimitiveType.Cylinder, new Vector3(0, .44f, 0), new Vector3(.5f, .35f, .5f), "SakeCask", Cream);
            }
        }
        // Three lanterns at -.28, 0 and .28 of the span. They are placed without regard to the
        // door position.
        if (kind == BuildingKind.Izakaya || kind == BuildingKind.RamenShop)
            for (int i = -1; i <= 1; i++) RedLantern(front, new Vector3(i * span * .28f, 1.79f, -.26f), .85f);
        // One stand is tried on each side of the door, .66 away. It is placed only if its outer
        // edge (centre + .16) stays .02 inside the half span. For a span of 2.4 with the door at
        // 0, .82 ≤ 1.18 and both stands are placed. With the door at .6, the right stand reaches
        // 1.42 and is skipped.
        if (kind == BuildingKind.ManjuShop)
            foreach (float side in new[] { -1f, 1f })
            {
                float center = door + side * .66f;
                if (Mathf.Abs(center) + .16f <= span * .5f - .02f)
                {
                    Box(front, "まんじゅう売場の小さな台", new Vector3(center, .71f, -.12f), new Vector3(.30f, .52f, .27f), "Siding", Wood);
                    Round(front, "店頭の蒸し籠", PrimitiveType.Cylinder, new Vector3(center, 1.02f, -.12f), new Vector3(.26f, .07f, .24f), "Basket", Wood);
                    Round(front, "店頭のまんじゅう", PrimitiveType.Sphere, new Vector3(center, 1.12f, -.12f), Vector3.one * .15f, "Linen", Cream);
                }
            }
    }
    /// <summary>
    /// A Unity cylinder is two units tall at scale 1, so the body is .8 × size tall and its top is
    /// at .4 × size. The coffee disc at .42 × size sits just above that rim.
    /// </summary>
    static void Cup(Transform p, Vector3 at, float size)
    {
        Round(p, "珈琲のカップ", PrimitiveType.Cylinder, at, new Vector3(size, size * .4f, size), "Ceramic", Cream);
        Round(p, "珈琲の水面", PrimitiveType.Cylinder, at + Vector3.up * size * .42f, new Vector3(size * .8f, .012f, size * .8f), "Coffee", new Color(.22f, .14f, .10f));
        // The handle is offset .6 × size to the right and rolled 90 degrees about Z so it stands
        // on edge beside the body.
        Round(p, "カップの取手", PrimitiveType.Cylinder, at + Vector3.right * size * .6f, new Vector3(size * .55f, size * .12f, size * .55f), "Ceramic", Cream).transform.localRotation = Quaternion.Euler(0, 0, 90);
    }
    static void RedLantern(Transform p, Vector3 at, float scale)
    {
        // The whole lantern scales through its group, so every child keeps its proportions at any
        // scale.
        Transform lantern = OnsenStyle.Group(p, "飲食店の赤提灯", at);
        lantern.localScale = Vector3.one * scale;
        Round(lantern, "赤い提灯の胴", PrimitiveType.Capsule, Vector3.zero, new Vector3(.26f, .27f, .26f), "RedLantern", Red);
        // Frame rings cap the top and bottom of the capsule body.
        foreach (float y in new[] { -.22f, .22f }) Box(lantern, "提灯の枠", new Vector3(0, y, 0), new Vector3(.24f, .05f, .24f), "Timber", DarkWood);
        Box(lantern, "提灯の白い札", new Vector3(0, 0, -.14f), new Vector3(.08f, .23f, .015f), "Linen", Cream);
    }
    /// <summary>
    /// outward is the direction the front faces. The group is rotated so its local -z points along
    /// outward, which is why front pieces below use -depth / 2.
    /// </summary>
    public static void Roof(Transform parent, float width, float depth, float eave, BuildingKind kind, Vector3 outward)
    {
        var s = For(kind); Transform roof = OnsenStyle.Group(parent, "用途で異なる屋根_" + kind, Vector3.zero);
        roof.localRotation = Quaternion.LookRotation(-outward);
        // A sideways-facing building has its footprint turned relative to the roof's local frame,
        // so width and depth are exchanged before anything is built.
        if (outward.x != 0) (width, depth) = (depth, width);
        // q from 0 to 16 sweeps a half circle: x runs from -width / 2 to +width / 2 and the height
        // peaks at eave + .92 when q = 8. Arch captures width after the swap above.
        Vector3 Arch(int q, float bl)
        {
            float a = Mathf.PI * q / 16f;
            return new Vector3(-Mathf.Cos(a) * width * .5f, eave + Mathf.Sin(a) * .92f, bl);
        }
        switch (s.roof)
        {
            case RoofForm.Hip:
                // The rise is lower for the private bathhouse (.43) and the tea house (.53) than
                // the default .80.
                OnsenStyle.HipRoof(roof, width, depth, eave, rise: kind == BuildingKind.PrivateBathhouse ? .43f : kind == BuildingKind.TeaHouse ? .53f : .80f);
                break;
            case RoofForm.Gable:
                Gable(roof, width, depth, eave, kind == BuildingKind.PublicBath ? 1.05f : .9f, s.wall); break;
            case RoofForm.TwinGable:
                // Two gables of half width, centred at ±width / 4, meet at the middle and together
                // cover the full width with a lower rise.
                foreach (float x in new[] { -1f, 1f }) Gable(OnsenStyle.Group(roof, "連なる作業棟の屋根", new Vector3(x * width * .25f, 0, 0)), width * .5f, depth, eave, .69f, s.wall);
                break;
            case RoofForm.Shed:
                // Coffee retains its longer platform.
                float depth2 = kind == BuildingKind.CoffeeShop ? .48f : 0;
                // The metal roof starts .48 behind the front edge for CoffeeShop. The group is
                // shifted by .24 and the roof depth is shortened by .48, leaving the front strip
                // of the footprint uncovered.
                Transform d = OnsenStyle.Group(roof, "片流れの金属屋根", new Vector3(0, 0, depth2 * .5f)); float z = depth - depth2;
                var g = new Geometry();
                // The slope rises .58 from the front (-z) edge to the back edge. The up normal
                // fixes the triangle winding.
                g.Quad(new Vector3(-width * .5f, eave, -z * .5f), new Vector3(width * .5f, eave, -z * .5f), new Vector3(width * .5f, eave + .58f, z * .5f), new Vector3(-width * .5f, eave + .58f, z * .5f), Vector3.up);
                g.Make(d, "折板の屋根面", InnArt.Mat("OnsenMetalRoof" + kind, kind == BuildingKind.CoffeeShop ? Coffee : kind == BuildingKind.ProduceShop ? new Color(.4f,.45f,.32f) : Iron));
                // Seams are spaced .30 apart starting .08 from the left edge. For a width of 3
                // that gives ten seams, from -1.42 to 1.28, raised .025 above the roof surface.
                for (float x = -width * .5f + .08f; x < width * .5f; x += .30f) OnsenStyle.Beam(d, "金属屋根の立ちはぜ", new Vector3(x, eave + .025f, -z * .5f), new Vector3(x, eave + .605f, z * .5f), .022f, .032f, "Iron", Iron);
                foreach (float x in new[] { -1f, 1f }) OnsenStyle.Beam(d, "片流れの破風", new Vector3(x * width * .5f, eave - .045f, -z * .5f), new Vector3(x * width * .5f, eave + .535f, z * .5f), .09f, .13f, "Timber");
                Box(d, "屋根前の鼻隠し", new Vector3(0, eave - .05f, -z * .5f), new Vector3(width, .13f, .1f), "Timber", OnsenStyle.Timber);
                // Two end triangles close the space under the slope at x = ±width / 2. The ±x hint
                // makes each one face outward.
                var wall = new Geometry(); foreach (float x in new[] { -1f, 1f }) wall.Tri(new Vector3(x * width * .5f, eave, -z * .5f), new Vector3(x * width * .5f, eave, z * .5f), new Vector3(x * width * .5f, eave + .58f, z * .5f), new Vector3(x, 0, 0));
                wall.Make(d, "片流れの妻壁", InnArt.Mat("OnsenUpperWall" + kind, s.wall));
                // This panel fills the tall back side between the eave and the high edge of the
                // roof.
                Box(d, "高い側の屋根下壁", new Vector3(0, eave + .25f, z * .5f), new Vector3(width, .55f, .1f), "UpperWall" + kind, s.wall);
                break;
            case RoofForm.Barrel:
                var arch = new Geometry(); var barrelEnd = new Geometry();
                // Sixteen segments per arch. Each step adds one curved quad, one fan triangle at
                // each end from the centre at eave height, and a timber edge along the front arc
                // only.
                for (int q = 0; q < 16; q++)
                {
                    arch.Quad(Arch(q, -depth * .5f), Arch(q, depth * .5f), Arch(q + 1, depth * .5f), Arch(q + 1, -depth * .5f), Vector3.up);
                    barrelEnd.Tri(new Vector3(0, eave, -depth * .5f), Arch(q, -depth * .5f), Arch(q + 1, -depth * .5f), Vector3.back);
                    barrelEnd.Tri(new Vector3(0, eave, depth * .5f), Arch(q, depth * .5f), Arch(q + 1, depth * .5f), Vector3.forward);
                    OnsenStyle.Beam(roof, "丸屋根の正面縁", Arch(q, -depth * .5f), Arch(q + 1, -depth * .5f), .075f, .075f, "Timber");
                }
                // The arched roof is wood for the sauna and green for every other barrel-roofed
                // kind.
                arch.Make(roof, "丸い温浴室か遊技場の屋根", InnArt.Mat("OnsenArchedRoof" + kind, kind == BuildingKind.SaunaHouse ? Wood : new Color(.31f,.45f,.39f)));
                barrelEnd.Make(roof, "丸屋根の妻壁", InnArt.Mat("OnsenUpperWall" + kind, s.wall));
                break;
        }
        // roof mounted business sign: cup, noodle bowl, steamed buns, shooting target, three balls, or open book.
        if (kind == BuildingKind.CoffeeShop)
        {
            // The cup sign sits over one side of the roof, at 23% of the width from the centre, on
            // a timber base.
            Box(roof, "カップ看板の台", new Vector3(width * .23f, eave + .35f, 0), new Vector3(.72f, .1f, .72f), "Timber", OnsenStyle.Timber); Cup(roof, new Vector3(width * .23f, eave + .65f, 0), .72f);
        }
        if (kind == BuildingKind.RamenShop)
        {
            Transform b = OnsenStyle.Group(roof, "麺鉢と箸の立体看板", new Vector3(width * .24f, eave + .64f, 0));
            Box(b, "麺鉢看板を支える金具", new Vector3(0, -.27f, 0), new Vector3(.10f,.30f,.10f), "Iron", Iron);
            Round(b, "大きなラーメン鉢", PrimitiveType.Sphere, Vector3.zero, new Vector3(.84f, .36f, .65f), "Ceramic", Cream);
            Round(b, "鉢のスープ", PrimitiveType.Cylinder, new Vector3(0,.12f,0), new Vector3(.66f, .025f, .54f), "Soup", new Color(.66f,.40f,.16f));
            for (int i = 0; i < 2; i++) OnsenStyle.Beam(b, "看板の二本の箸", new Vector3(-.29f + i*.10f, .10f, .04f), new Vector3(.22f + i*.10f, .59f, .04f), .035f, .035f, "Timber");
        }
        if (kind == BuildingKind.ManjuShop)
        {
            Transform b = OnsenStyle.Group(roof, "蒸し籠の立体看板", new Vector3(0, eave + 1.04f, 0));
            Round(b, "籠の胴", PrimitiveType.Cylinder, Vector3.zero, new Vector3(1.0f, .10f, .55f), "Basket", Wood);
            for (int i = -1; i <= 1; i++) Round(b, "三つの白いまんじゅう", PrimitiveType.Sphere, new Vector3(i * .29f, .17f, 0), new Vector3(.30f, .23f, .30f), "Linen", Cream);
        }
        if (kind == BuildingKind.ShootingGallery)
            foreach (float x in new[] { -1f, 1f })
            {
                // One target hangs just beyond each end of the roof. The board at +z is turned 180
                // degrees so it faces away from the building too.
                Transform board = OnsenStyle.Group(roof, "屋根の両端にある射的看板", new Vector3(0f, eave + .44f, x * (depth * .5f + .02f)));
                if (x > 0) board.localRotation = Quaternion.Euler(0, 180, 0);
                // Rings shrink and step .01 toward negative z each time, so smaller rings stay in
                // front of larger ones. Materials are named by colour hex, so rings of the same
                // colour share a name.
                int ring = 0; foreach (var item in new[] { (1.05f, Wood), (.88f, Cream), (.60f, Red), (.27f, Cream) })
                    Round(board, "射的の同心円", PrimitiveType.Cylinder, new Vector3(0, 0, -ring++ * .01f), new Vector3(item.Item1, .022f, item.Item1), "TargetRing" + ColorUtility.ToHtmlStringRGB(item.Item2), item.Item2).transform.localRotation = Quaternion.Euler(90, 0, 0);
            }
        if (kind == BuildingKind.SmartballHall)
            for (int i = -1; i <= 1; i++)
                Round(roof, "正面の大きな三つ玉", PrimitiveType.Sphere, new Vector3(i * .48f, eave + .35f, -depth * .5f + .1f), Vector3.one * .33f, "Ball", Cream);
        if (kind == BuildingKind.MangaLibrary)
        {
            Transform b = OnsenStyle.Group(roof, "開いた本の屋根看板", new Vector3(width * .20f, eave + .72f, 0));
            foreach (float side in new[] { -1f, 1f })
            {
                Transform leaf = OnsenStyle.Group(b, "本を開いた片側", new Vector3(side * .26f, 0, 0));
                // The two halves tilt ±17 degrees about Z and meet in a shallow V, like an open
                // book.
                leaf.localRotation = Quaternion.Euler(0, 0, side * 17);
                Box(leaf, "本を開いた表紙", Vector3.zero, new Vector3(.53f, .09f, .70f), "LibraryCover", OnsenStyle.Plum);
                Box(leaf, "看板の本のページ", new Vector3(0, .07f, 0), new Vector3(.45f, .05f, .60f), "Linen", Cream);
            }
        }
    }
    /// <summary>
    /// The ridge runs along z at x = 0. Two sloped tile quads rise from the eaves at ±w / 2 to
    /// height eave + rise, and triangular walls close the two ends. The wall material is named by
    /// colour hex, so kinds sharing a wall colour share the name.
    /// </summary>
    static void Gable(Transform p, float w, float d, float eave, float rise, Color wall)
    {
        Transform r = OnsenStyle.Group(p, "切妻の瓦屋根", Vector3.zero);
        var geometry = new Geometry();
        Vector3 a = new Vector3(-w * .5f, eave, -d * .5f), b = new Vector3(w * .5f, eave, -d * .5f), c = new Vector3(w * .5f, eave, d * .5f), e = new Vector3(-w * .5f, eave, d * .5f);
        Vector3 m1 = new Vector3(0, eave + rise, -d * .5f), m2 = new Vector3(0, eave + rise, d * .5f);
        geometry.Quad(a, e, m2, m1, Vector3.up); geometry.Quad(m1, m2, c, b, Vector3.up);
        geometry.Make(r, "用途を表す切妻の瓦面", InnComplexExterior.TileMaterial());
        var walls = new Geometry(); walls.Tri(a, b, m1, Vector3.back); walls.Tri(e, m2, c, Vector3.forward);
        walls.Make(r, "切妻の漆喰か板壁", InnArt.Mat("OnsenGableWall" + ColorUtility.ToHtmlStringRGB(wall), wall));
        OnsenStyle.Beam(r, "長い棟瓦", m1 + Vector3.up * .05f, m2 + Vector3.up * .05f, .12f, .12f, "Ridge", new Color(.32f, .38f, .38f));
        // Timber runs along the four rake edges and the two eave edges, a to e and b to c.
        foreach (var seg in new[] { (a, m1), (b, m1), (e, m2), (c, m2), (a, e), (b, c) }) OnsenStyle.Beam(r, "切妻の太い破風", seg.Item1, seg.Item2, .09f, .14f, "Timber");
    }
    /// <summary>
    /// Each triangle gets three new vertices and none are shared, so RecalculateNormals gives every
    /// face a flat normal. UVs are planar in x and z, scaled by .6.
    /// </summary>
    sealed class Geometry
    {
        readonly List<Vector3> vertices = new List<Vector3>(); readonly List<int> indices = new List<int>(); readonly List<Vector2> uv = new List<Vector2>();
        public void Tri(Vector3 a, Vector3 b, Vector3 c, Vector3 normal)
        {
            // If the edge cross product points against the hint, b and c are swapped. The visible
            // side and the recalculated normal then face the way the hint points.
            if (Vector3.Dot(Vector3.Cross(b - a, c - a), normal) < 0) (b, c) = (c, b);
            int i = vertices.Count; vertices.AddRange(new[] { a, b, c }); indices.AddRange(new[] { i,i+1,i+2 });
            foreach (var v in new[] { a,b,c }) uv.Add(new Vector2(v.x * .6f, v.z * .6f));
        }
        /// <summary>
        /// The quad is split along the diagonal a to c, so the corners must be given in order
        /// around the quad.
        /// </summary>
        public void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 normal) { Tri(a,b,c,normal); Tri(a,c,d,normal); }
        /// <summary>
        /// The new object is parented without keeping its world position, so vertex coordinates are
        /// read in p's local space. Each call wraps everything gathered so far in a new mesh.
        /// </summary>
        public void Make(Transform p, string name, Material material)
        {
            var m = new Mesh { name = name }; m.SetVertices(vertices); m.SetTriangles(indices, 0); m.SetUVs(0, uv); m.RecalculateNormals(); m.RecalculateBounds();
            var g = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer), typeof(InnMeshOwner)); g.transform.SetParent(p, false); g.GetComponent<MeshFilter>().sharedMesh = m; g.GetComponent<MeshRenderer>().sharedMaterial = material; g.GetComponent<InnMeshOwner>().mesh = m;
        }
    }
}
}
