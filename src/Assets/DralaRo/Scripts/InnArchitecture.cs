/*
 * Builds Unity object trees for inn buildings out of boxes, spheres and two hand-built meshes: a
 * hipped roof and a sloped stair wall. Create first hands several building kinds to other art
 * classes. For the rest it lays a base and deck, then returns a staircase, garden or open bath, or
 * goes on to build a timber-and-plaster shell, an interior turned toward the entrance, entrance
 * signs and, for standalone buildings only, a roof. Every part is placed in local coordinates
 * under its parent, and the entrance point is measured from the footprint centre.
 */
using System.Linq;
using MountainInn;
using UnityEngine;

namespace DralaRo {
public static class InnArchitecture {
    static readonly Color Timber = new Color(.27f, .19f, .13f);
    static readonly Color Plaster = new Color(.88f, .83f, .67f);
    static readonly Color Roof = new Color(.22f, .29f, .30f);
    static readonly Color Stone = new Color(.48f, .49f, .43f);
    static readonly Color Paper = new Color(.89f, .87f, .72f);
    /// <summary>
    /// Both helpers prepend "Ryokan" to the material key, so callers below pass only the suffix,
    /// such as "Timber" or "Stone".
    /// </summary>
    static GameObject Box(Transform p, string n, Vector3 at, Vector3 size, string m, Color c) => InnArt.Box(p, n, at, size, "Ryokan" + m, c);
    static GameObject Round(Transform p, string n, Vector3 at, Vector3 size, string m, Color c) => InnArt.Part(p, n, PrimitiveType.Sphere, at, size, "Ryokan" + m, c);

    /// <summary>
    /// entrance is a local point on the footprint edge; null gives a per-kind default. standalone
    /// false drops the upper walls, windows and roof. displayFloor at or below 0, including the
    /// default -1, counts as ground level.
    /// </summary>
    public static GameObject Create(Building b, Vector3? entrance = null, bool standalone = true, int displayFloor = -1) {
        // Each of these kinds returns a finished object from another art class and skips
        // everything below. The default entrance is pushed out along -z by an amount that depends
        // on the kind.
        if (b.kind == BuildingKind.RopewayStation) return GuestFacilityArt.CreateRopewayStation(b, entrance ?? Vector3.back * 2.3f);
        if (InnExpansion.Route(b.kind) || InnExpansion.Plaza(b.kind))
            return InnExpansionArt.Create(b, entrance ?? Vector3.back * StudyRules.Def(b.kind).h * 1.15f, displayFloor);
        if (b.kind == BuildingKind.SolarArray) return SolarArrayArt.Create(b, entrance ?? Vector3.back * (StudyRules.Def(b.kind).h * StudyRules.CellSize / 2 - .09f));
        if (b.kind is BuildingKind.DetachedRoom or BuildingKind.DetachedBathRoom or BuildingKind.FamilyRoom
            or BuildingKind.SingleRoom or BuildingKind.JapaneseWesternRoom
            or BuildingKind.OpenAirBathRoom)
            return InnGuestRoomArt.Create(b, entrance ?? Vector3.back * (StudyRules.Def(b.kind).h * StudyRules.CellSize / 2 - .09f), standalone, displayFloor);
        if (TownAmenities.IsNew(b.kind)) return TownAmenitiesArt.Create(b, entrance ?? Vector3.back * StudyRules.Def(b.kind).h * 1.15f);
        var def = StudyRules.Def(b.kind);
        var go = new GameObject(def.name);
        Transform t = go.transform;
        // The footprint in cells is scaled by CellSize, then trimmed by .18. Each side loses .09,
        // so touching footprints keep a visible gap.
        float w = def.w * StudyRules.CellSize - .18f, d = def.h * StudyRules.CellSize - .18f;
        // Stairs and Garden return before the stone base because they draw their own fixed-size
        // base.
        if (b.kind == BuildingKind.Stairs) { Staircase(t); return go; }
        if (b.kind == BuildingKind.Garden) { Garden(t); return go; }
        // Ground floors sit on a stone plinth. Upper floors get a thinner timber floor frame
        // instead.
        if (displayFloor <= 0) Box(t, "切石の基礎", new Vector3(0, -.05f, 0), new Vector3(w, .3f, d), "Stone", Stone);
        else Box(t, "階間の木造床組み", new Vector3(0, .015f, 0), new Vector3(w, .15f, d), "Timber", Timber);
        Box(t, "縁側の床板", new Vector3(0, .13f, 0), new Vector3(w - .1f, .12f, d - .1f), "Deck", new Color(.58f, .4f, .24f));
        // Joint lines run every .28 across the width, starting .28 in from the left edge, and stop
        // before the right edge.
        for (float x = -w * .5f + .28f; x < w * .5f; x += .28f) Box(t, "床板の目地", new Vector3(x, .194f, 0), new Vector3(.014f, .01f, d - .18f), "Joint", Timber);
        // The open bath ends after the deck, with no walls, interior or roof.
        if (b.kind == BuildingKind.OpenBath) { Bath(t, w, d, true); return go; }
        // Only a standalone lodge reaches 3.5. Shell also reads any h above 3 as two storeys and
        // adds a second window row and a floor beam.
        float h = b.kind == BuildingKind.Lodge && standalone ? 3.5f : 1.86f;
        Shell(t, w, d, h, b.kind, entrance ?? new Vector3(0, 0, -d * .5f), standalone);
        Vector3 ep = entrance ?? new Vector3(0, 0, -d * .5f);
        // The entrance axis is whichever coordinate lies nearer its own edge in relative terms.
        // For example, with w 2, d 4 and ep (1, 0, -1), 1/1 beats 1/2, so facing becomes (+1, 0,
        // 0).
        Vector3 facing = Mathf.Abs(ep.x) / (w * .5f) > Mathf.Abs(ep.z) / (d * .5f)
            ? new Vector3(Mathf.Sign(ep.x), 0, 0) : new Vector3(0, 0, Mathf.Sign(ep.z));
        if (facing.sqrMagnitude < .5f) facing = Vector3.back;
        Transform interior = OnsenStyle.Group(t, "入口にそろえた室内", Vector3.zero);
        // LookRotation(-facing) points the interior's local +z inward, so its local -z side faces
        // the entrance.
        interior.localRotation = Quaternion.LookRotation(-facing);
        // For side entrances, width and depth are swapped so the interior always gets the
        // entrance-side length first.
        FacilityInteriorArt.Create(interior, facing.z != 0 ? w : d, facing.z != 0 ? d : w, b.kind);
        if (SpecialFacilities.IsNew(b.kind) || SpecialInfrastructure.IsNew(b.kind)) {
            // 側方に置いた隣棟でもないよう、玄関側へ同じ位置と向きで呼ぶ。
            var s = new GameObject("特別設備の入口表示").transform;
            s.SetParent(t, false);
            // The sign group sits at the entrance point with the same turn as the interior, so the
            // plaque offsets are measured from the doorway.
            s.localPosition = ep;
            s.localRotation = Quaternion.LookRotation(-facing);
            Box(s, "設備用途の色札", new Vector3(.72f, 1.28f, -.12f), new Vector3(.4f, .6f, .07f), "SpecialPlaque",
                b.kind == BuildingKind.DirectBookingCenter ? new Color(.29f, .47f, .45f) :
                b.kind == BuildingKind.ReserveWarehouse ? new Color(.65f, .48f, .28f) : new Color(.32f, .47f, .61f));
            if (SpecialFacilities.IsNew(b.kind)) GuestFacilityArt.SpecialEmblem(s, b.kind);
            GuestFacilityArt.InfrastructureEntrance(s, b.kind);
            GuestFacilityArt.AutomationEntrance(s, b.kind);
        }
        if (b.kind == BuildingKind.StaffDormitory) {
            var g = OnsenStyle.Group(t, "従業員寮の入口", ep);
            g.localRotation = Quaternion.LookRotation(-facing);
            GuestFacilityArt.DormitoryEntrance(g);
        }
        // Shared rooms inside a larger structure stop here without a roof or exterior details.
        if (!standalone) return go;
        // 屋根・棟・瓦は単独棟で固有表示する。
        var rf = new GameObject("外観表示").transform;
        rf.SetParent(t, false);
        var tone = b.kind == BuildingKind.Bath ? new Color(.25f, .39f, .40f) :
            b.kind == BuildingKind.Dining ? new Color(.39f, .30f, .23f) : b.kind == BuildingKind.Kitchen ? new Color(.34f, .34f, .30f) : b.kind == BuildingKind.Shop ? new Color(.43f, .28f, .24f) : Roof;
        // The eave sits .22 above the wall top and the ridge .72 higher, tinted per building kind.
        RoofMesh(rf, w, d, h + .22f, .72f, tone);
        if (b.kind == BuildingKind.Bath) {
            Box(rf, "湯気抜きの木枠", new Vector3(0, h + 1.02f, 0), new Vector3(1.1f, .46f, .77f), "Timber", Timber);
            for (int i = 0; i < 3; i++)
                Box(rf, "湯気抜きの横格子", new Vector3(0, h + .88f + i * .12f, -.4f), new Vector3(.91f, .04f, .03f), "Lattice", new Color(.56f, .43f, .27f));
            // The steam vent gets its own small hipped roof, .23 above the vent frame.
            RoofMesh(rf, 1.2f, .9f, h + 1.25f, .25f, tone);
        }
        if (b.kind == BuildingKind.Kitchen) {
            Box(rf, "換気煙突", new Vector3(-d * .25f, h + .8f, .1f), new Vector3(.36f, 1, .36f), "Metal", new Color(.46f, .49f, .46f));
            Box(rf, "煙突の笠", new Vector3(-d * .25f, h + 1.32f, .1f), new Vector3(.55f, .09f, .55f), "Roof", Roof);
        }
        return go;
    }

    /// <summary>
    /// Four walls are built: 0 front (-z), 1 back, 2 left and 3 right. Only the entry wall is split
    /// around a .96-wide opening, and a gate with posts, floor, noren and step stone is added
    /// there.
    /// </summary>
    static void Shell(Transform p, float w, float d, float h, BuildingKind kind, Vector3 entrance, bool standalone) {
        var o = new GameObject(standalone ? "外観の壁" : "室内の建具").transform;
        o.SetParent(p, false);
        // A side wall is chosen only when |entrance.x| comes within .12 of the side edge.
        // Otherwise the sign of z picks front or back. For example, w 2 and entrance (.95, 0, 0)
        // gives 3, the right wall.
        int entry = Mathf.Abs(entrance.x) > w * .5f - .12f ? (entrance.x < 0 ? 2 : 3) : entrance.z < 0 ? 0 : 1;
        Transform entryOpening = null; float entryX = 0;
        for (int i = 0; i < 4; i++) {
            float l = i < 2 ? w : d;
            var wall = new GameObject("木組みの壁" + i).transform; wall.SetParent(p, false);
            // Each wall is inset .1 from its footprint edge.
            wall.localPosition = i == 0 ? new Vector3(0, 0, -d * .5f + .1f) : i == 1 ? new Vector3(0, 0, d * .5f - .1f) :
                i == 2 ? new Vector3(-w * .5f + .1f, 0, 0) : new Vector3(w * .5f - .1f, 0, 0);
            // The rotations turn each wall's local x to run along it, with local -z pointing
            // outward. This is why windows use side -1.
            wall.localRotation = Quaternion.Euler(0, i == 0 ? 0 : i == 1 ? 180 : i == 2 ? 90 : -90, 0);
            var high = new GameObject("上壁と障子" + i).transform;
            // Segment fills one stretch of wall between two local x values. It skips stretches
            // narrower than .08, such as the leftovers beside a door clamped to the wall end.
            void Segment(float left, float right) {
                float width = right - left; if (width < .08f) return;
                float cx = (left + right) * .5f;
                Box(wall, "漆喰の腰壁", new Vector3(cx, .47f, 0), new Vector3(width, .5f, .14f), "Plaster", Plaster);
                // Plaster above the rail goes to the separate high group and is drawn only for
                // standalone buildings.
                if (standalone) Box(high, "漆喰の上壁", new Vector3(cx, (h + .73f) * .5f, 0), new Vector3(width, h - .73f, .12f), "Plaster", Plaster);
                Box(wall, "腰の横木", new Vector3(cx, .74f, -.04f), new Vector3(width, .07f, .12f), "Timber", Timber);
                // Each window bay is at most 1.3 wide. For example, a width of 2.8 gives 2 panels
                // of 1.4 each, and each window is min(1.15, 1.2) = 1.15 wide.
                int panels = Mathf.Max(1, Mathf.FloorToInt(width / 1.3f));
                for (int k = 0; k < panels; k++) {
                    float x = left + (k + .5f) * width / panels;
                    if (standalone && width / panels > .65f) Window(high, new Vector3(x, 1.25f, -.1f), Mathf.Min(1.15f, width / panels - .2f), .76f, -1);
                    if (standalone && h > 3 && width / panels > .65f) Window(high, new Vector3(x, 2.75f, -.1f), Mathf.Min(1.15f, width / panels - .2f), .84f, -1);
                }
            }
            // The high group copies the wall's pose but hangs under the shell root o rather than
            // under p.
            high.SetParent(o, false); high.localPosition = wall.localPosition; high.localRotation = wall.localRotation;
            // The entrance point is mapped into this wall's local x using the rotations above. The
            // left wall turns 90 degrees, so its local x is -z; the back wall is mirrored, so its
            // local x is -x.
            float entryCoordinate = i == 2 ? -entrance.z : i == 1 ? -entrance.x : i == 0 ? entrance.x : entrance.z;
            // The clamp keeps the door centre .56 from each wall end. That leaves .08 beyond the
            // .48 half-opening for the corner.
            float doorX = Mathf.Clamp(entryCoordinate, -l * .5f + .56f, l * .5f - .56f);
            bool thisEntry = i == entry;
            if (thisEntry) {
                // 入口の開口を挟んで、壁を左右の部品に分ける。
                Segment(-l * .5f + .06f, doorX - .48f);
                Segment(doorX + .48f, l * .5f - .06f);
                // The beam fills the space above the opening from 1.78 up to the wall height.
                Box(high, "入口上の梁", new Vector3(doorX, (h + 1.78f) * .5f, 0), new Vector3(.98f, h - 1.78f, .14f), "Timber", Timber);
                entryOpening = high; entryX = doorX;
            } else {
                Segment(-l * .5f + .06f, l * .5f - .06f);
            }
            for (int k = 0; k < 3; k++) {
                // Three posts stand at both ends and at the centre, .08 in from each end.
                float x = (k - 1) * (l * .5f - .08f);
                if (thisEntry && Mathf.Abs(x - doorX) < .48f) continue; // 入口開口から柱を外す
                Box(wall, "腰の柱", new Vector3(x, .63f, -.05f), new Vector3(.1f, .88f, .13f), "Timber", Timber);
                if (standalone) Box(high, "柱の上部", new Vector3(x, (h + 1.07f) * .5f, -.05f), new Vector3(.1f, h - 1.07f, .13f), "Timber", Timber);
            }
            if (standalone && h > 3) Box(high, "二階の水平梁", new Vector3(0, 2.05f, -.05f), new Vector3(l, .18f, .17f), "Timber", Timber);
        }
        // 入口が隣の通路へ開いて見えるよう、門構えを戸口より外へ置く。
        var ent = new GameObject("通路へ向いた入口").transform;
        // The gate hangs on the entry wall's high group, so entryX and the -.04 outward offset are
        // in that wall's frame. This works in both modes because the group is created either way.
        ent.SetParent(entryOpening, false);
        ent.localPosition = new Vector3(entryX, 0, -.04f);
        foreach (int s in new[] { -1, 1 }) Box(ent, "入口の柱", new Vector3(s * .48f, 1.03f, 0), new Vector3(.09f, 1.64f, .17f), "Timber", Timber);
        Box(ent, "入口の奥の木床", new Vector3(0, .2f, .1f), new Vector3(.87f, .08f, .35f), "Deck", new Color(.58f, .4f, .24f));
        var flag = kind == BuildingKind.Bath ? new Color(.27f, .48f, .52f) :
            kind == BuildingKind.Dining ? new Color(.55f, .3f, .21f) :
            kind == BuildingKind.Shop ? new Color(.48f, .29f, .39f) :
            kind == BuildingKind.Suite ? new Color(.58f, .46f, .23f) : new Color(.18f, .3f, .34f);
        // These three kinds get no noren. The material key includes the kind, giving each kind its
        // own noren entry.
        if (kind != BuildingKind.ReserveWarehouse && kind != BuildingKind.CleaningRobotBase && kind != BuildingKind.JointProcurementCenter)
            foreach (int s in new[] { -1, 1 }) Box(ent, "暖簾", new Vector3(s * .21f, 1.51f, -.09f), new Vector3(.4f, .57f, .035f), "Noren" + kind, flag);
        Box(ent, "入口の段石", new Vector3(0, .02f, -.1f), new Vector3(1.06f, .13f, .26f), "Stone", Stone);
    }

    /// <summary>
    /// side picks which face the paper and lattice are pushed toward. -1 moves them to local -z,
    /// which is the outside of every Shell wall.
    /// </summary>
    static void Window(Transform p, Vector3 at, float w, float h, int side) {
        Box(p, "障子の木枠", at, new Vector3(w + .09f, h + .09f, .055f), "Timber", Timber);
        Box(p, "障子紙", at + new Vector3(0, 0, side * .035f), new Vector3(w, h, .03f), "Paper", Paper);
        // The three vertical bars sit at -28%, 0 and +28% of the window width, crossed by one
        // horizontal bar at the centre.
        for (int i = -1; i <= 1; i++) Box(p, "障子の桟", at + new Vector3(i * w * .28f, 0, side * .055f), new Vector3(.025f, h, .02f), "Lattice", new Color(.56f, .43f, .27f));
        Box(p, "障子の横桟", at + new Vector3(0, 0, side * .055f), new Vector3(w, .025f, .02f), "Lattice", new Color(.56f, .43f, .27f));
    }

    /// <summary>
    /// This is a straight flight of 14 steps rising one FloorHeight over a 3.56 run, inside a 2.12
    /// by 4.42 box. The remaining .43 at each end is a landing, and the far one is raised to the
    /// upper floor level.
    /// </summary>
    public static void Staircase(Transform p) {
        const float rise = StudyRules.FloorHeight;
        void SlopedWall(int side) {
            // Each side wall is a closed prism .14 thick. Its top runs from .7 at the bottom end
            // to rise + .7 at the top end, so it stays .62 above the stair slope.
            float x = side * .99f, xin = x - .07f, xout = x + .07f, z0 = -1.78f, z1 = 1.78f;
            Vector3 a0 = new Vector3(xin, .08f, z0), a1 = new Vector3(xout, .08f, z0),
                b0 = new Vector3(xout, .7f, z0), c0 = new Vector3(xin, .7f, z0),
                a2 = new Vector3(xin, .08f, z1), b2 = new Vector3(xout, .08f, z1),
                b3 = new Vector3(xout, .08f + rise + .62f, z1), c3 = new Vector3(xin, .08f + rise + .62f, z1);
            var vs = new System.Collections.Generic.List<Vector3>(); var ts = new System.Collections.Generic.List<int>();
            // Q adds four new vertices and splits the quad into two triangles along its q0 to q2
            // diagonal.
            void Q(Vector3 q0, Vector3 q1, Vector3 q2, Vector3 q3) { int k = vs.Count; vs.AddRange(new[] { q0, q1, q2, q3 }); ts.AddRange(new[] { k, k + 1, k + 2, k, k + 2, k + 3 }); }
            Q(a0, c0, b0, a1); Q(a2, b2, b3, c3); Q(a0, a2, c3, c0); Q(a1, b0, b3, b2);
            Q(a0, a1, b2, a2); Q(c0, c3, b3, b0);
            var mesh = new Mesh { name = "階段室の傾斜した漆喰壁" }; mesh.SetVertices(vs); mesh.SetTriangles(ts, 0); mesh.RecalculateNormals(); mesh.RecalculateBounds();
            var o = new GameObject("木組みの階段室の側壁", typeof(MeshFilter), typeof(MeshRenderer), typeof(InnMeshOwner));
            o.transform.SetParent(p, false); o.GetComponent<MeshFilter>().sharedMesh = mesh;
            o.GetComponent<MeshRenderer>().sharedMaterial = InnArt.Mat("RyokanPlaster", Plaster); o.GetComponent<InnMeshOwner>().mesh = mesh;
        }
        // treadRun is 3.56/14, about .254. Each landing is (4.42 - 3.56)/2 = .43 deep.
        float treadRun = 3.56f / 14, landingDepth = (4.42f - 3.56f) * .5f;
        var darkStair = new Color(.43f, .30f, .19f);
        Box(p, "階段室の閉じた基礎", new Vector3(0, -.11f, 0), new Vector3(2.12f, .3f, 4.42f), "Stone", Stone);
        Box(p, "階段室を覆う木床", new Vector3(0, .055f, 0), new Vector3(2.12f, .05f, 4.42f), "Deck", new Color(.58f, .4f, .24f));
        for (int k = -3; k <= 3; k++) Box(p, "階段室の床板の目地", new Vector3(k * .28f, .084f, 0), new Vector3(.012f, .008f, 4.38f), "Joint", Timber);
        // The landing centre is (3.56 + .43)/2 = 1.995, midway between the flight end at 1.78 and
        // the footprint edge at 2.21.
        float landingCenter = (3.56f + landingDepth) * .5f;
        // A solid plaster block holds up the upper landing, and its top meets the landing slab.
        Box(p, "上の踊り場を受ける壁", new Vector3(0, .08f + (rise - .12f) * .5f, landingCenter), new Vector3(2.12f, rise - .12f, landingDepth), "Plaster", Plaster);
        Box(p, "上階へ続く踊り場", new Vector3(0, .08f + rise - .06f, landingCenter), new Vector3(2.12f, .12f, landingDepth), "Deck", new Color(.58f, .4f, .24f));
        for (int k = -3; k <= 3; k++) Box(p, "踊り場の床板の目地", new Vector3(k * .28f, .08f + rise + .004f, landingCenter), new Vector3(.012f, .008f, landingDepth - .03f), "Joint", Timber);
        for (int k = 0; k < 14; k++) {
            // Tread k tops out at (k + 1)/14 of the rise, so the last tread, k = 13, is flush with
            // the upper landing at .08 + rise.
            float y = (k + 1) * rise / 14, z = -1.78f + (k + .5f) * treadRun;
            // Risers are solid blocks from the floor up to each tread's underside, which closes
            // the space under the flight.
            Box(p, "階段の閉じた蹴込み", new Vector3(0, .08f + (y - .1f) * .5f, z), new Vector3(1.86f, y - .1f, treadRun + .006f), "StairRiser", darkStair);
            Box(p, "階段の踏板", new Vector3(0, .08f + y - .05f, z), new Vector3(1.88f, .1f, treadRun + .016f), "Deck", new Color(.58f, .4f, .24f));
            Box(p, "踏板の木口", new Vector3(0, .08f + y - .015f, z - treadRun * .5f), new Vector3(1.9f, .035f, .035f), "Timber", Timber);
        }
        // The negative angle tilts a box's +z end upward under Unity's X rotation, matching the
        // rise of the stair.
        float pitch = -Mathf.Atan2(rise, 3.56f) * Mathf.Rad2Deg; float slopeLength = Mathf.Sqrt(3.56f * 3.56f + rise * rise);
        foreach (int s in new[] { -1, 1 }) {
            SlopedWall(s);
            foreach (float offset in new[] { .62f, .98f }) {
                // The lower box at .62 caps the sloped wall, and the one at .98 is the handrail.
                // Both are centred at mid-flight and span the full slope length.
                Box(p, offset < .8f ? "漆喰の腰壁の笠木" : "階段の斜め手摺", new Vector3(s * .99f, .08f + rise * .5f + offset, 0), new Vector3(.14f, .08f, slopeLength + .025f), "Timber", Timber)
                    .transform.localRotation = Quaternion.Euler(pitch, 0, 0);
            }
            // Eight balusters are spaced evenly from the bottom to the top of the slope.
            for (int i = 0; i <= 7; i++) {
                float u = i / 7f;
                Box(p, "階段の手摺柱", new Vector3(s * .99f, .08f + u * rise + .79f, -1.78f + u * 3.56f), new Vector3(.085f, .45f, .085f), "Timber", Timber);
            }
            foreach (int end in new[] { -1, 1 }) {
                // end -1 is the lower landing at floor level, and end +1 is the raised one.
                float y = .08f + (end > 0 ? rise : 0), z = end * landingCenter;
                Box(p, "踊り場の漆喰の腰壁", new Vector3(s * .99f, y + .3f, z), new Vector3(.14f, .6f, landingDepth), "Plaster", Plaster);
                Box(p, "踊り場の腰壁の笠木", new Vector3(s * .99f, y + .62f, z), new Vector3(.16f, .08f, landingDepth), "Timber", Timber);
                Box(p, "踊り場の手摺", new Vector3(s * .99f, y + .98f, z), new Vector3(.14f, .08f, landingDepth), "Timber", Timber);
                Box(p, "踊り場の木柱", new Vector3(s * .99f, y + .52f, end * 2.165f), new Vector3(.11f, 1.04f, .11f), "Timber", Timber);
            }
        }
    }

    /// <summary>
    /// Makes a hipped roof with two trapezoid slopes, two triangular hip ends and .1-deep fascia
    /// strips under the front and back eaves. It also adds a ridge cap, tile lines and eave boards
    /// as boxes.
    /// </summary>
    public static void RoofMesh(Transform p, float w, float d, float eave, float rise, Color? tone = null) {
        Color c = tone ?? Roof; string ck = UnityEngine.ColorUtility.ToHtmlStringRGB(c);
        // The eaves overhang .07 on every side. The ridge is .65 shorter than the eave at each
        // end, but never under .14 half-length. For example, w 2 gives e 1.07 and ridge .42.
        float e = w * .5f + .07f, f = d * .5f + .07f, ridge = Mathf.Max(.14f, e - .65f);
        var a = new Vector3(-e, eave, -f); var b = new Vector3(e, eave, -f); var cc = new Vector3(-e, eave, f); var dd = new Vector3(e, eave, f);
        var l = new Vector3(-ridge, eave + rise, 0); var r = new Vector3(ridge, eave + rise, 0);
        var vs = new System.Collections.Generic.List<Vector3>(); var ts = new System.Collections.Generic.List<int>();
        // Every triangle gets its own three vertices. Because no vertices are shared,
        // RecalculateNormals gives flat-shaded faces.
        void T(Vector3 p, Vector3 q, Vector3 u) { int j = vs.Count; vs.AddRange(new[] { p, q, u }); ts.AddRange(new[] { j, j + 1, j + 2 }); }
        void Q(Vector3 a0, Vector3 b0, Vector3 c0, Vector3 d0) { T(a0, b0, c0); T(a0, c0, d0); }
        Q(a, l, r, b); Q(dd, r, l, cc); T(a, cc, l); T(dd, b, r);
        Q(b, a, a + Vector3.down * .1f, b + Vector3.down * .1f); Q(cc, dd, dd + Vector3.down * .1f, cc + Vector3.down * .1f);
        var mesh = new Mesh { name = "寄棟瓦屋根" }; mesh.SetVertices(vs); mesh.SetTriangles(ts, 0); mesh.RecalculateNormals(); mesh.RecalculateBounds();
        var go = new GameObject("寄棟瓦屋根", typeof(MeshFilter), typeof(MeshRenderer), typeof(InnMeshOwner));
        go.transform.SetParent(p, false); go.GetComponent<MeshFilter>().sharedMesh = mesh;
        // The material key carries the colour as RGB hex, so each tone has a separate roof
        // material key.
        go.GetComponent<MeshRenderer>().sharedMaterial = InnArt.Mat("RyokanRoof" + ck, c); go.GetComponent<InnMeshOwner>().mesh = mesh;
        Box(p, "棟瓦", new Vector3(0, eave + rise + .04f, 0), new Vector3(ridge * 2 + .15f, .12f, .16f), "Ridge" + ck, c + new Color(.07f, .07f, .07f, 0));
        // 寄棟の屋根面に並ぶ瓦の横目。
        for (int s = -1; s <= 1; s += 2) for (int i = 1; i < 5; i++) {
            // u is the fraction from ridge to eave. At u .4, the line sits .4 of the way down the
            // plane in z and y, and its length spans 2·lerp(ridge, e, .4).
            float u = i / 5f, z = s * f * u, y = eave + rise * (1 - u) + .016f, xx = Mathf.Lerp(ridge, e, u) * 2;
            Box(p, "瓦の横目", new Vector3(0, y, z), new Vector3(xx, .025f, .028f), "TileEdge" + ck, c + new Color(.045f, .045f, .045f, 0));
        }
        for (int s = -1; s <= 1; s += 2) Box(p, "軒の木口", new Vector3(0, eave - .08f, s * f), new Vector3(e * 2, .08f, .085f), "Timber", Timber);
    }

    /// <summary>
    /// open adds rocks, a bamboo screen and a lantern around the same tub.
    /// </summary>
    static void Bath(Transform p, float w, float d, bool open) {
        Box(p, "洗い場の石床", new Vector3(0, .23f, 0), new Vector3(w - .24f, .08f, d - .24f), "Stone", Stone);
        // The tub covers about two-thirds of the deck. It is shifted to (.25, .18) so stools and
        // buckets fit on the -x side.
        float tubWidth = w * .65f, tubDepth = d * .64f;
        Box(p, "湯船の底", new Vector3(.25f, .37f, .18f), new Vector3(tubWidth, .25f, tubDepth), "Timber", Timber);
        Box(p, "青緑の湯", new Vector3(.25f, .51f, .18f), new Vector3(tubWidth - .13f, .08f, tubDepth - .13f), "BathWater", new Color(.3f, .64f, .63f));
        foreach (int s in new[] { -1, 1 }) {
            Box(p, "湯船の檜縁", new Vector3(.25f + s * tubWidth * .5f, .59f, .18f), new Vector3(.15f, .24f, tubDepth + .16f), "Hinoki", new Color(.67f, .53f, .32f));
            Box(p, "湯船の檜縁", new Vector3(.25f, .59f, .18f + s * tubDepth * .5f), new Vector3(tubWidth + .16f, .24f, .15f), "Hinoki", new Color(.67f, .53f, .32f));
        }
        for (int i = 0; i < 2; i++) {
            // Stools sit at z ±.575, and each bucket sits .3 further toward +z than its stool.
            Box(p, "風呂椅子", new Vector3(-w * .39f, .36f, (i - .5f) * 1.15f), new Vector3(.35f, .25f, .31f), "Hinoki", new Color(.67f, .53f, .32f));
            Round(p, "手桶", new Vector3(-w * .39f, .54f, (i - .5f) * 1.15f + .3f), new Vector3(.31f, .27f, .31f), "Hinoki", new Color(.67f, .53f, .32f));
        }
        // Each steam puff gets a different InnSteam seed, 0 to 2.
        for (int k = 0; k < 3; k++) Round(p, "湯けむり", new Vector3(-.4f + k * .65f, .98f, .3f), new Vector3(.22f, .33f, .22f), "Steam", new Color(.72f, .83f, .79f)).AddComponent<InnSteam>().seed = k;
        if (open) {
            for (int i = 0; i < 9; i++) {
                // Angles run from 0 to π in eighths, so the nine rocks trace only the +z half of
                // an ellipse just outside the tub rim.
                float a = i * Mathf.PI / 8;
                Round(p, "露天の自然石", new Vector3(.25f + Mathf.Cos(a) * (tubWidth * .5f + .12f), .54f, .18f + Mathf.Sin(a) * (tubDepth * .5f + .1f)), new Vector3(.7f, .6f, .65f), "Stone", Stone)
                    .transform.localRotation = Quaternion.Euler(i * 13, i * 29, 8);
            }
            // Bamboo posts stand every .25 along the back edge, starting .13 in from the left.
            for (float x = -w * .5f + .13f; x < w * .5f; x += .25f)
                Box(p, "竹の目隠し", new Vector3(x, 1.06f, d * .5f - .12f), new Vector3(.13f, 1.65f, .12f), "Bamboo", new Color(.52f, .55f, .30f));
            Lantern(p, new Vector3(-w * .38f, .2f, d * .32f), .72f);
        }
    }

    /// <summary>
    /// The garden uses a fixed 2.12 square and ignores the building definition size.
    /// </summary>
    static void Garden(Transform p) {
        Box(p, "苔と砂の庭", new Vector3(0, .03f, 0), new Vector3(2.12f, .17f, 2.12f), "Moss", new Color(.44f, .51f, .32f));
        for (int i = 0; i < 4; i++) Round(p, "庭石", new Vector3(-.65f + i * .39f, .19f, -.46f + i % 2 * .25f), new Vector3(.46f, .29f, .33f), "Stone", Stone)
            .transform.localRotation = Quaternion.Euler(0, i * 23, 10);
        // The pine comes from GardenTreeArt and is scaled to .72 after being reparented.
        var tree = GardenTreeArt.Create(BuildingKind.PineTree, 1, false);
        tree.transform.SetParent(p, false); tree.transform.localPosition = new Vector3(.25f, .21f, .15f); tree.transform.localScale = Vector3.one * .72f;
        Lantern(p, new Vector3(-.62f, .12f, .55f), .6f);
    }

    /// <summary>
    /// All lantern parts use unscaled local offsets. The parent's uniform scale resizes the whole
    /// stack from its base at at.
    /// </summary>
    public static void Lantern(Transform p, Vector3 at, float scale) {
        var o = new GameObject("石灯籠").transform; o.SetParent(p, false); o.localPosition = at; o.localScale = Vector3.one * scale;
        Box(o, "台石", new Vector3(0, .08f, 0), new Vector3(.57f, .16f, .57f), "Stone", Stone);
        Box(o, "竿", new Vector3(0, .46f, 0), new Vector3(.18f, .66f, .18f), "Stone", Stone);
        Box(o, "火袋", new Vector3(0, .93f, 0), new Vector3(.41f, .42f, .41f), "Stone", Stone);
        // The lit panel sits at -.213, just past the .205 half-depth of the fire box, so it shows
        // on the -z face.
        Box(o, "灯籠の明かり", new Vector3(0, .93f, -.213f), new Vector3(.21f, .22f, .02f), "Lantern", new Color(.9f, .7f, .39f));
        Box(o, "笠", new Vector3(0, 1.18f, 0), new Vector3(.65f, .17f, .65f), "Stone", Stone);
        Round(o, "宝珠", new Vector3(0, 1.34f, 0), new Vector3(.17f, .21f, .17f), "Stone", Stone);
    }

    /// <summary>
    /// A freestanding gate made of two posts .18 wide with their centres 2.02 apart, a lantern
    /// outside each, a beam and a small hipped roof in the default roof tone.
    /// </summary>
    public static GameObject Entrance() {
        var go = new GameObject("旅館の玄関門");
        Transform p = go.transform;
        foreach (int s in new[] { -1, 1 }) { Box(p, "門柱", new Vector3(s * 1.01f, .9f, 0), new Vector3(.18f, 1.8f, .22f), "Timber", Timber); Lantern(p, new Vector3(s * 1.6f, 0, -.25f), .68f); }
        Box(p, "門の梁", new Vector3(0, 1.8f, 0), new Vector3(2.25f, .2f, .3f), "Timber", Timber);
        RoofMesh(p, 2.22f, 1.1f, 1.95f, .47f);
        foreach (int s in new[] { -1, 1 }) Box(p, "玄関暖簾", new Vector3(s * .35f, 1.47f, -.18f), new Vector3(.67f, .63f, .035f), "Indigo", new Color(.18f, .3f, .34f));
        return go;
    }
}
}
