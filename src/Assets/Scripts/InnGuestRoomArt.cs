/*
 * Builds procedural guest-room models for an inn out of scaled primitive boxes, rounded primitives
 * and a shared bevel mesh. Create sizes the footprint from the building definition. It turns an
 * interior group so that the room's front faces the entry, then hands off to one layout method per
 * room kind. Each layout places shared furniture builders (beds, futons, tea tables, storage
 * chests, alcoves, shoji, walls, baths) at fixed local offsets. Pieces go into three groups: the
 * turned interior, an exterior group for the walls and doorway, and a roof group. Soft pieces need
 * an InnInteriorRoot above them, so Create adds one before any layout runs.
 */
using UnityEngine;
namespace DralaRo {
public static class InnGuestRoomArt {
    /// <summary>
    /// Colours used by this class's own bedding, tatami, garden moss and bath pieces, alongside the
    /// shared OnsenStyle palette.
    /// </summary>
    static readonly Color Linen = new Color(.94f, .93f, .85f);
    static readonly Color Tatami = new Color(.66f, .68f, .47f);
    static readonly Color Moss = new Color(.40f, .49f, .31f);
    static readonly Color Water = new Color(.32f, .65f, .63f);
    static readonly Color Hinoki = new Color(.69f, .55f, .35f);
    /// <summary>
    /// Height above a seat group's origin at which the chair and cushion activity points are
    /// registered.
    /// </summary>
    const float Floor = 0.22f;
    /// <summary>
    /// Box, Round and Group only forward to OnsenStyle. Round moves the optional shape argument
    /// into third place for the underlying call.
    /// </summary>
    static GameObject Box(Transform p, string name, Vector3 at, Vector3 size,
        string material, Color color)
        => OnsenStyle.Box(p, name, at, size, material, color);
    static GameObject Round(Transform p, string name, Vector3 at, Vector3 size,
        string material, Color color,
        PrimitiveType shape = PrimitiveType.Sphere)
        => OnsenStyle.Round(p, name, shape, at, size, material, color);
    static Transform Group(Transform p, string name, Vector3 at)
        => OnsenStyle.Group(p, name, at);

    /// <summary>
    /// Builds a rounded piece by hand instead of through OnsenStyle, so that it can use the Bevel
    /// mesh of the nearest InnInteriorRoot in the parent chain. That component has to exist before
    /// the call. Without it, GetComponentInParent returns null and reading Bevel throws. The
    /// material key gets an "Onsen" prefix before it is passed to the inn material lookup.
    /// </summary>
    static GameObject Soft(Transform p, string name, Vector3 at, Vector3 size,
        string material, Color color) {
        var item = new GameObject(name,
            typeof(MeshFilter), typeof(MeshRenderer));
        // SetParent with false keeps the local values, so at and size are read in the parent's
        // space, just like the Box helpers.
        item.transform.SetParent(p, false);
        item.transform.localPosition = at;
        item.transform.localScale = size;
        item.GetComponent<MeshFilter>().sharedMesh = p
            .GetComponentInParent<InnInteriorRoot>().Bevel;
        item.GetComponent<MeshRenderer>().sharedMaterial = MountainInn.InnArt
            .Mat("Onsen" + material, color);
        return item;
    }

    public static GameObject Create(Building b, Vector3 entry,
        bool standalone, int displayFloor) {
        // The footprint is the definition's cell counts times the cell size, less a 0.18 margin. A
        // 3-by-2 definition at cell size c gives 3c-0.18 by 2c-0.18.
        var def = StudyRules.Def(b.kind);
        float w = def.w * StudyRules.CellSize - 0.18f;
        float d = def.h * StudyRules.CellSize - 0.18f;
        var root = new GameObject(def.name);
        var interior = Group(root.transform, "通路の入口へ向けた客室",
            Vector3.zero);
        // Picks the wall the entry lies on by comparing the entry coordinates, each divided by its
        // half extent. For example, w=4, d=2 and entry (1.5,0,-1) give 0.75 against 1.0, so the z
        // axis wins and outward is (0,0,-1).
        var outward = Mathf.Abs(entry.x) / (w * .5f) > Mathf.Abs(entry.z) / (d * .5f)
            ? new Vector3(Mathf.Sign(entry.x), 0, 0)
            : new Vector3(0, 0, Mathf.Sign(entry.z));
        if (outward.sqrMagnitude < .5f) outward = Vector3.back;
        // Aiming the interior's forward at -outward puts its local -Z on the entry side. Every
        // layout treats -Z as the front: Shell side 0, the door and the corridors.
        interior.localRotation = Quaternion.LookRotation(-outward);
        // Expresses the entry in the turned frame, so layouts can read entry.x as the door's
        // position along the front wall.
        var localEntry = Quaternion.Inverse(interior.localRotation) * entry;
        // After a quarter turn the footprint's axes swap. Swapping w and d keeps w measured along
        // the interior's local X.
        if (outward.x != 0) (w, d) = (d, w);
        // Added before any layout runs because Soft looks it up. It records the kind and the
        // post-swap dimensions.
        var art = interior.gameObject.AddComponent<InnInteriorRoot>();
        art.kind = b.kind;
        art.width = w;
        art.depth = d;
        // Upper floors get a thin timber floor frame at 0.015. Ground floors get a thicker stone
        // footing sunk to -0.05.
        Box(interior, displayFloor > 0
            ? "階間の木造床組み" : "離れと客室の切石基礎",
            new Vector3(0f, displayFloor > 0 ? .015f : -.05f, 0f),
            new Vector3(w, displayFloor > 0 ? .15f : .3f, d),
            displayFloor > 0 ? "Timber" : "Stone",
            displayFloor > 0 ? OnsenStyle.Timber : OnsenStyle.Stone);
        Box(interior, "木組みを受ける板床", new Vector3(0f, .13f, 0f),
            new Vector3(w - .06f, .12f, d - .06f), "Siding",
            OnsenStyle.Siding);
        // Both groups are children of the interior, so they share its turn and its origin. Shell
        // and Entrance depend on that when they offset wall pieces by a room's center.
        var exterior = Group(interior, "外観の壁", Vector3.zero);
        var roof = Group(interior, "外観表示", Vector3.zero);
        // Any kind not listed here falls through to Detached. The bath garden is chosen only for
        // DetachedBathRoom. The bath layouts also take root, because they attach steam to it.
        if (b.kind == BuildingKind.SingleRoom)
            Single(interior, exterior, roof, w, d, localEntry, standalone);
        else if (b.kind == BuildingKind.JapaneseWesternRoom)
            JapaneseWestern(interior, exterior, roof, w, d, localEntry, standalone);
        else if (b.kind == BuildingKind.OpenAirBathRoom)
            AttachedBath(root, interior, exterior, roof, w, d, localEntry);
        else if (b.kind == BuildingKind.FamilyRoom)
            Family(interior, exterior, roof, w, d, localEntry, standalone);
        else Detached(root, interior, exterior, roof, w, d, localEntry,
            b.kind == BuildingKind.DetachedBathRoom);
        return root;
    }

    static void Single(Transform p, Transform exterior, Transform roof,
        float w, float d, Vector3 entry, bool standalone) {
        // standalone is passed to Shell as its full flag, so upper walls, windows and the roof
        // appear only on a standalone room.
        RoomFloor(p, Vector3.zero, w - .28f, d - .28f);
        Shell(p, exterior, Vector3.zero, w, d, entry.x, standalone);
        Entrance(p, exterior, entry, OnsenStyle.Indigo, false);
        // A wider-than-deep room uses the first set of fixed offsets and turns the bed 90 degrees.
        // A deeper room uses the second set.
        bool across = w > d;
        Bed(p, across ? new Vector3(.70f, 0, .32f) : new Vector3(-.36f, 0, .90f),
            .94f, 1.94f, across ? 90 : 0, OnsenStyle.Indigo);
        Desk(p, across ? new Vector3(-1.59f, 0, .07f) : new Vector3(.48f, 0, -.91f),
            90f);
        // The chair sits in its own group so that the seat and its activity point turn together.
        // The turn is 90 or -90 depending on the layout.
        var seat = Group(p, "一人用客室の作業椅子",
            across ? new Vector3(-.95f, 0, .07f) : new Vector3(-.19f, 0, -.91f));
        seat.localRotation = Quaternion.Euler(0, across ? 90 : -90, 0);
        Chair(seat, OnsenStyle.Tea);
        InnActivityPoint.Add(seat, new Vector3(0, Floor, 0), Vector3.back,
            GuestPose.Rest, .40f, seat);
        Box(p, "一人用の手荷物ラック",
            across ? new Vector3(-.74f, .44f, .70f) : new Vector3(.52f, .44f, 1.85f),
            new Vector3(.43f, .44f, .38f), "Siding", OnsenStyle.Siding);
        // The shoji sits just outside the back wall (d/2+0.075), turned 180 degrees to face
        // inward. Its width is capped at 1.65 and at w-0.45.
        Shoji(exterior, new Vector3(0f, 1.3f, d * .5f + .075f),
            Mathf.Min(w - .45f, 1.65f), .9f, 180f);
        if (standalone) OnsenStyle.HipRoof(roof, w + .10f, d + .10f, 2.13f, .48f);
    }

    static void JapaneseWestern(Transform p, Transform exterior, Transform roof,
        float w, float d, Vector3 entry, bool standalone) {
        // A board floor covers the whole room. Only part of it is then covered with tatami, and
        // the beds stand on the bare boards.
        Box(p, "ベッド側の板張り床", new Vector3(0f, .18f, 0f),
            new Vector3(w - .26f, .04f, d - .26f), "Siding", OnsenStyle.Siding);
        Shell(p, exterior, Vector3.zero, w, d, entry.x, standalone);
        Entrance(p, exterior, entry, OnsenStyle.Plum, false);
        if (w > d) {
            // Across layout: tatami on the left half (centered at -w/4, 0.47w wide) with a futon
            // on it. Two beds sit at w*0.22 plus or minus 0.6 on the right.
            RoomFloor(p, new Vector3(-w * .25f, 0f, 0f), w * .47f, d - .30f);
            foreach (int side in new[] { -1, 1})
                Bed(p, new Vector3(w * .22f + side * .6f, 0f, .68f),
                    1.00f, 1.94f, 0f, OnsenStyle.Plum);
            Futon(p, new Vector3(-w * .25f, 0f, .82f), 1.02f, 1.88f,
                OnsenStyle.Tea, "JapaneseWestern");
            Tea(p, new Vector3(-w * .18f, 0, -d * .5f + .87f),
                .87f, .52f, OnsenStyle.Plum);
        } else {
            // Deep layout: tatami fills the front half (centered at z=-0.82). The beds sit side by
            // side toward the back at x=±0.67.
            RoomFloor(p, new Vector3(0f, 0f, -.82f), w - .30f, d * .48f);
            foreach (int side in new[] { -1, 1})
                Bed(p, new Vector3(side * .67f, 0f, 1.48f),
                    1.03f, 1.94f, 0f, OnsenStyle.Plum);
            Futon(p, new Vector3(1.12f, 0f, -.89f), .95f, 1.82f,
                OnsenStyle.Tea, "JapaneseWestern");
            Tea(p, new Vector3(-.62f, 0, -d * .5f + .9f), .82f, .51f,
                OnsenStyle.Plum);
        }
        Storage(p, new Vector3(-w * .5f + .59f, 0, d * .5f - .37f), .77f);
        Shoji(exterior, new Vector3(0f, 1.3f, d * .5f + .075f), Mathf.Min(2.6f, w - .55f), 1.08f, 180f);
        if (standalone) OnsenStyle.HipRoof(roof, w + .10f, d + .10f, 2.13f, .57f);
    }

    static void AttachedBath(GameObject root, Transform p, Transform exterior,
        Transform roof, float w, float d, Vector3 entry) {
        // The bath strip takes a third of the width, clamped to 1.55–2.18. For w=5 that is 1.7,
        // leaving roomW=5-1.7-0.16=3.14 with the room centered at bathX=-0.93. The room therefore
        // sits on -X and the bath on +X.
        float bath = Mathf.Clamp(w * .34f, 1.55f, 2.18f);
        float roomW = w - bath - .16f;
        float roomD = d - .72f;
        float bathX = -bath * .5f - .08f;
        // The room is pushed 0.36 toward the back, which leaves the strip between the lot front
        // and the room front as a corridor.
        float frontZ = .36f;
        var room = Group(p, "本館の露天付き客間",
            new Vector3(bathX, 0f, frontZ));
        RoomFloor(room, Vector3.zero, roomW - .24f, roomD - .24f);
        // The door's x is measured from the room's center and clamped to stay 0.56 inside the
        // room's ends. That leaves wall panels on both sides of the 0.98 opening.
        float localEntry = Mathf.Clamp(entry.x - bathX,
            -roomW * .5f + .56f, roomW * .5f - .56f);
        // bathAccess opens the room's +X wall (Shell side 3) at its middle, giving a way onto the
        // bath deck.
        Shell(room, exterior, new Vector3(bathX, 0f, frontZ), roomW, roomD,
            localEntry, true, true);
        // The corridor runs from the lot front (-d/2) to the room's front wall. Its length is that
        // gap plus 0.04 of overlap.
        float inward = -d * .5f;
        float outerFront = frontZ - roomD * .5f;
        float depth = outerFront - inward;
        Box(p, "客室と湯庭へ続く前の板廊下", new Vector3(0, .175f,
                inward + depth * .5f),
            new Vector3(w - .15f, .09f, depth + .04f), "Siding", OnsenStyle.Siding);
        // The entry frame stands at the lot entry, not on the room wall, so the guest first steps
        // onto the corridor.
        Entrance(p, exterior, entry, OnsenStyle.Tea, false);
        for (int side = 0; side < 2; side++)
            Futon(room, new Vector3((side - .5f) * 1.13f, 0f, .57f),
                .93f, 1.83f, OnsenStyle.Tea, "AttachedBath");
        Tea(room, new Vector3(0f, 0, -roomD * .5f + .85f), .70f, .48f,
            OnsenStyle.Tea);
        Storage(room, new Vector3(-roomW * .5f + .49f, 0, roomD * .5f - .34f), .69f);
        // The roof is offset to the room's center and sized only to the room, so the bath deck
        // stays open to the sky.
        OnsenStyle.HipRoof(Group(roof, "露天側を覆わない客室の瓦屋根",
                new Vector3(bathX, 0f, frontZ)),
            roomW + .16f, roomD + .12f, 2.20f, .52f);
        // The deck spans from just past the room's +X edge to 0.12 inside the lot edge, and from
        // 0.43 behind the room front to 0.16 before the back.
        float x0 = bathX + roomW * .5f + .08f;
        float x1 = w * .5f - .12f;
        float cx = (x0 + x1) * .5f;
        float width = x1 - x0;
        float deckZ0 = outerFront + .43f;
        float deckZ1 = d * .5f - .16f;
        float deckD = deckZ1 - deckZ0;
        Box(p, "露天風呂を囲む高い板デッキ",
            new Vector3(cx, .27f, (deckZ0 + deckZ1) * .5f),
            new Vector3(width, .20f, deckD), "Siding", OnsenStyle.Siding);
        // Water size is capped at 1.55 by 1.66 and kept 0.27 narrower and 0.84 shallower than the
        // deck. The tub is shifted 0.18 toward the back.
        float depthWater = Mathf.Min(1.66f, deckD - .84f);
        float widthWater = Mathf.Min(1.55f, width - .27f);
        float waterZ = (deckZ0 + deckZ1) * .5f + .18f;
        PrivateBath(p, new Vector3(cx, 0, waterZ), widthWater, depthWater);
        // Screens close the deck's back edge (yaw 0) and its outer +X side (yaw 90). The open
        // sides face the room and the corridor.
        Screen(p, new Vector3(cx, 0, deckZ1 - .03f), width, 1.43f, 0);
        Screen(p, new Vector3(x1 - .03f, 0, (deckZ0 + deckZ1) * .5f), deckD,
            1.30f, 90);
        OnsenStyle.Lantern(exterior,
            new Vector3(x0 + .10f, 1.57f, deckZ0 + .10f), .48f);
        // Steam is attached to the unturned root, so the tub position is turned by the interior's
        // rotation first. The interior sits at the root origin, so no offset is needed.
        var steam = p.localRotation * new Vector3(cx, .95f, waterZ);
        root.AddComponent<TownSteam>().Create(steam, .42f);
    }

    static void Bed(Transform p, Vector3 at, float w, float d, float yaw,
        Color quilt) {
        // The bed gets its own group, so yaw turns every part together. Inside the group, +Z is
        // the head end where the pillow and headboard are.
        var bed = Group(p, "木枠のシングルベッド", at);
        bed.localRotation = Quaternion.Euler(0, yaw, 0);
        Box(bed, "ベッドを支える木枠", new Vector3(0, .38f, 0),
            new Vector3(w + .08f, .26f, d + .06f), "Timber", OnsenStyle.Timber);
        foreach (int side in new[] { -1, 1})
            Box(bed, "丸みのあるベッド脚", new Vector3(side * (w * .5f - .1f),
                    .31f, -d * .32f),
                new Vector3(.12f, .18f, .12f), "Siding", OnsenStyle.Siding);
        Soft(bed, "厚みのあるベッドマットレス", new Vector3(0, .56f, 0),
            new Vector3(w, .20f, d), "Linen", Linen);
        // The quilt's material key carries the colour's hex code, so each quilt colour gets its
        // own key.
        Soft(bed, "ベッドの色布団", new Vector3(0, .71f, -d * .13f),
            new Vector3(w + .015f, .17f, d * .72f), "BedQuilt" + ColorUtility
                .ToHtmlStringRGB(quilt), quilt);
        Soft(bed, "ベッドの白い折り返し", new Vector3(0, .80f, d * .22f),
            new Vector3(w, .025f, .18f), "Linen", Linen);
        Soft(bed, "ベッドの枕", new Vector3(0, .73f, d * .37f),
            new Vector3(w * .67f, .18f, .30f), "Linen", Linen);
        Soft(bed, "木のヘッドボード", new Vector3(0, .72f, d * .5f),
            new Vector3(w + .10f, .82f, .10f), "Siding", OnsenStyle.Siding);
    }

    /// <summary>
    /// The desk group is turned by yaw. Its two legs run along local Z on either side of the top.
    /// </summary>
    static void Desk(Transform p, Vector3 at, float yaw) {
        var desk = Group(p, "窓辺の一人用文机", at);
        desk.localRotation = Quaternion.Euler(0, yaw, 0);
        foreach (int side in new[] { -1, 1})
            Box(desk, "文机の脚", new Vector3(side * .39f, .56f, 0f),
                new Vector3(.065f, .68f, .40f), "Timber", OnsenStyle.Timber);
        Soft(desk, "文机の天板", new Vector3(0, .94f, 0),
            new Vector3(1f, .085f, .49f), "Siding", OnsenStyle.Siding);
        Box(desk, "机に置いた便箋", new Vector3(-.16f, .99f, .03f),
            new Vector3(.29f, .018f, .22f), "Paper", OnsenStyle.Paper);
        Box(desk, "便箋に添えた筆記具", new Vector3(-.13f, 1.005f, -.04f),
            new Vector3(.22f, .012f, .018f), "Timber", OnsenStyle.Timber);
        Round(desk, "机の湯呑み", new Vector3(.32f, 1.03f, .06f),
            new Vector3(.12f, .09f, .12f), "GuestCeramic",
            new Color(.61f, .65f, .53f), PrimitiveType.Cylinder);
    }

    static void Chair(Transform p, Color accent) {
        // Four legs, one at each corner combination of ±0.18 on x and ±0.17 on z. The backrest is
        // on the +Z side.
        foreach (int x in new[]{-1,1}) foreach (int z in new[]{-1,1})
            Box(p,"椅子の脚",new Vector3(x*.18f,.38f,z*.17f),
                new Vector3(.055f,.32f,.055f),"Timber",OnsenStyle.Timber);
        Soft(p,"椅子の座面",new Vector3(0,.57f,0),new Vector3(.47f,.11f,.44f),
            "GuestChair"+ColorUtility.ToHtmlStringRGB(accent),accent);
        Soft(p,"椅子の背もたれ",new Vector3(0,.88f,.20f),
            new Vector3(.45f,.51f,.065f),"Siding",OnsenStyle.Siding);
    }

    static void Family(Transform p, Transform exterior, Transform roof,
        float w, float d, Vector3 entry, bool standalone) {
        RoomFloor(p, Vector3.zero, w - .30f, d - .30f);
        Shell(p, exterior, Vector3.zero, w, d, entry.x, standalone);
        // The entry's height is dropped to 0 before it is passed on. x and z are kept.
        Entrance(p, exterior, new Vector3(entry.x, 0, entry.z), OnsenStyle.Plum, false);
        bool across = w > d;
        float tableZ = -d * .5f + .91f;
        // Across rooms get four futons in a row at (i-1.5)*1.12, which is -1.68, -0.56, 0.56 and
        // 1.68. Deep rooms get a 2-by-2 grid at x=±1.04 and z=-0.73 or 1.35.
        if (across)
            for (int i = 0; i < 4; i++)
                Futon(p, new Vector3((i - 1.5f) * 1.12f, 0, .42f),
                    .89f, 1.67f, OnsenStyle.Indigo, "Family");
        else for (int row = 0; row < 2; row++)
                foreach (int side in new[] { -1, 1})
                    Futon(p, new Vector3(side * 1.04f, 0,
                            -.73f + row * 2.08f), 1.02f, 1.77f,
                        OnsenStyle.Indigo, "Family");
        Tea(p, new Vector3(0f, 0, tableZ), 1.13f, .56f, OnsenStyle.Plum);
        Storage(p, new Vector3(w * .5f - .68f, 0, d * .5f - .38f), .91f);
        Alcove(p, new Vector3(-w * .5f + .78f, 0, d * .5f - .31f), 1.04f);
        Shoji(exterior, new Vector3(0f, 1.28f, d * .5f + .075f), Mathf.Min(2.4f, w - .65f), 1.1f, 180f);
        if (standalone) OnsenStyle.HipRoof(roof, w + .10f, d + .10f, 2.13f, .57f);
    }

    static void Detached(GameObject root, Transform p, Transform exterior,
        Transform roof, float w, float d, Vector3 entry, bool bath) {
        // A side strip is set aside on +X. It is min(2.88, 0.37w) for the bath variant, otherwise
        // min(1.44, 0.24w). For w=6 with a bath, this gives 2.22, roomW=6-2.22-0.30=3.48 and
        // roomX=-1.09.
        float decoration = bath ? Mathf.Min(2.88f, w * .37f)
            : Mathf.Min(1.44f, w * .24f);
        float roomW = w - decoration - .30f;
        // 1.44 of depth goes to the front veranda. The cottage is then pushed 0.4 toward the back.
        float roomD = d - 1.44f;
        float roomX = -decoration * .5f + .02f;
        float roomFront = .4f;
        float inner = -d * .5f;
        float outerFront = roomFront - roomD * .5f;
        // centerX is the cottage's +X wall. The garden or bath area starts just past it.
        float centerX = roomX + roomW * .5f;
        var cottage = Group(p, bath ? "露天風呂を添えた離れの客間"
                : "庭を望む一棟の離れ",
            new Vector3(roomX, 0, roomFront));
        RoomFloor(cottage, Vector3.zero, roomW - .25f, roomD - .25f);
        // As in the attached layout, the door is clamped into the cottage wall, here keeping 0.63
        // from each end.
        float localEntry = Mathf.Clamp(entry.x - roomX,
            -roomW * .5f + .63f, roomW * .5f - .63f);
        Shell(cottage, exterior, new Vector3(roomX, 0, roomFront),
            roomW, roomD, localEntry, true);
        // Unlike the other layouts, the sliding entrance sits on the cottage's own front wall at
        // the clamped x. The lot entry instead gets the step stone and raised step built below.
        Entrance(cottage, exterior, new Vector3(roomX + localEntry, 0,
                outerFront),
            bath ? OnsenStyle.Tea : OnsenStyle.Indigo, true);
        float verandaLength = outerFront - inner + .04f;
        Box(p, "入口から客間へ続く前縁側", new Vector3(0, .175f, inner +
                verandaLength * .5f),
            new Vector3(w - .18f, .09f, verandaLength), "Siding",
            OnsenStyle.Siding);
        // Plank joints are drawn every 0.32 across the veranda, starting 0.22 in from the left
        // edge and stopping 0.13 short of the right.
        for (float x = -w * .5f + .22f; x < w * .5f - .13f; x += .32f)
            Box(p, "前縁側の板の目地", new Vector3(x, .223f, inner +
                    verandaLength * .5f),
                new Vector3(.014f, .009f, verandaLength - .08f),
                "Timber", OnsenStyle.Timber);
        var doorway = Group(p, "通路へ向いた入口",
            new Vector3(entry.x, 0, entry.z));
        Box(doorway, "正しい通路に重なる踏石", new Vector3(0f, .055f, .045f),
            new Vector3(.98f, .11f, .30f), "Stone", OnsenStyle.Stone);
        Box(doorway, "前縁側への上り框", new Vector3(0f, .15f, .17f),
            new Vector3(1.02f, .12f, .20f), "Timber", OnsenStyle.Timber);
        // The front rail runs along the lot front with a gap at the lot entry's x, so the step
        // stone stays clear.
        FrontRail(p, w, inner, entry.x);
        for (int side = 0; side < 2; side++)
            Futon(cottage, new Vector3((side - .5f) * 1.43f, 0f, .38f), 1.02f,
                1.88f,
                bath ? new Color(.58f, .38f, .29f) : new Color(.36f, .52f, .44f),
                bath ? "BathDetached" : "Detached");
        Tea(cottage, new Vector3(0f, 0f, -roomD * .5f + 1.08f), 1.16f, .62f,
            bath ? OnsenStyle.Tea : OnsenStyle.Indigo);
        Storage(cottage, new Vector3(roomW * .5f - .65f, 0, roomD * .5f - .37f), .91f);
        Alcove(cottage, new Vector3(-roomW * .5f + .74f, 0, roomD * .5f - .30f), 1.02f);
        Shoji(exterior, new Vector3(roomX, 1.29f, roomFront + roomD * .5f + .075f),
            Mathf.Min(2.54f, roomW - .64f), 1.13f, 180f);
        OnsenStyle.HipRoof(Group(roof, "離れ専用の低い瓦屋根",
                new Vector3(roomX, 0f, roomFront)),
            roomW + .2f, roomD + .22f, 2.30f, .66f);
        // The eave over the veranda is tilted -7 degrees about X, which slopes it toward the
        // front.
        Box(roof, "前縁側を守る低い瓦庇",
            new Vector3(roomX, 2.13f, inner + verandaLength * .53f),
            new Vector3(roomW + .12f, .10f, verandaLength + .18f), "Slate",
            new Color(.29f, .34f, .34f)).transform.localRotation = Quaternion.Euler(-7f, 0f, 0f);
        Box(roof, "縁側の庇の鼻隠し",
            new Vector3(roomX, 2.02f, inner + .07f),
            new Vector3(roomW + .12f, .14f, .10f), "Timber", OnsenStyle.Timber);
        foreach (int side in new[] { -1, 1})
            Box(exterior, "離れの縁側柱",
                new Vector3(roomX + side * (roomW * .5f - .12f), 1.10f, inner + .2f),
                new Vector3(.105f, 1.82f, .105f), "Timber", OnsenStyle.Timber);
        OnsenStyle.Lantern(exterior,
            new Vector3(roomX + localEntry + .65f, 1.67f, outerFront - .13f), .58f);
        // The garden spans from 0.13 past the cottage wall to 0.13 inside the lot edge.
        float gardenX0 = centerX + .13f, gardenX1 = w * .5f - .13f;
        float gardenW = gardenX1 - gardenX0;
        float gardenCx = (gardenX0 + gardenX1) * .5f;
        // The bath variant builds a deck, a narrow garden strip in front of it, a tub, two screens
        // and a low stone divider, then returns. The later plain-garden code runs only when there
        // is no bath.
        if (bath) {
            // The deck starts 1.04 behind the cottage front, which leaves room for the 0.78-deep
            // garden strip centered 0.47 behind that front.
            float deckFront = outerFront + 1.04f;
            float deckBack = d * .5f - .20f;
            Box(p, "湯庭を歩行室から分ける高い木のデッキ",
                new Vector3(gardenCx, .265f, (deckFront + deckBack) * .5f),
                new Vector3(gardenW, .19f, deckBack - deckFront),
                "Siding", OnsenStyle.Siding);
            Garden(p, new Vector3(gardenCx, 0, outerFront + .47f),
                gardenW, .78f, false);
            float widthWater = Mathf.Min(1.88f, gardenW - .40f);
            float depthWater = Mathf.Min(1.86f, deckBack - deckFront - .68f);
            float waterZ = (deckFront + deckBack) * .5f + .18f;
            PrivateBath(p, new Vector3(gardenCx, 0, waterZ),
                widthWater, depthWater);
            Screen(p, new Vector3(gardenCx, 0, deckBack - .04f),
                gardenW, 1.59f, 0);
            Screen(p, new Vector3(gardenX1 - .04f, 0,
                    (deckFront + deckBack) * .5f),
                deckBack - deckFront - .12f, 1.45f, 90);
            Box(p, "客間と湯庭を隔てる石の腰仕切り",
                new Vector3(gardenX0 - .035f, .46f, (deckFront + deckBack) * .5f),
                new Vector3(.10f, .48f, deckBack - deckFront),
                "Stone", OnsenStyle.Stone);
            // The steam position is turned into root space, as in AttachedBath.
            var bathSteam = p.localRotation
                * new Vector3(gardenCx, .95f, waterZ);
            root.AddComponent<TownSteam>().Create(bathSteam, .52f);
            InnArchitecture.Lantern(p, new Vector3(gardenX0 + .24f, .35f,
                    deckFront + .30f), .43f);
            return;
        }
        // Without a bath, a planted garden fills the strip from the cottage front to 0.18 before
        // the back, with a screen along the back edge.
        float innerTreeBack = d * .5f - .18f;
        Garden(p, new Vector3(gardenCx, 0, (outerFront + innerTreeBack) * .5f),
            gardenW, innerTreeBack - outerFront, true);
        Screen(p, new Vector3(gardenCx, 0, d * .5f - .16f), gardenW, 1.12f, 0);
        InnArchitecture.Lantern(p, new Vector3(gardenCx, .36f,
            outerFront + .7f), .45f);
    }

    static void RoomFloor(Transform p, Vector3 at, float w, float d) {
        Box(p, "客間に敷き詰めた畳", at + new Vector3(0, .198f, 0),
            new Vector3(w, .044f, d), "GuestTatami", Tatami);
        // Border strips are drawn at divisions+1 evenly spaced x positions, including both edges.
        // For w=3, round(3.19)=3 gives lines at -1.5, -0.5, 0.5 and 1.5. At least 2 divisions are
        // always used.
        int divisions = Mathf.Max(2, Mathf.RoundToInt(w / .94f));
        for (int i = 0; i <= divisions; i++)
            Box(p, "畳の濃い織り縁", at + new Vector3(-w * .5f + i * w / divisions,
                .223f, 0f), new Vector3(.027f, .008f, d), "GuestTatamiBorder",
                new Color(.31f, .43f, .32f));
        // Cross seams are placed every 1.65 from the front. The loop stops 0.10 short of the back,
        // so d=3 gives one seam at z=0.15 and d under 1.75 gives none.
        for (float z = -d * .5f + 1.65f; z < d * .5f - .10f; z += 1.65f)
            Box(p, "畳の短い継ぎ目", at + new Vector3(0f, .223f, z),
                new Vector3(w, .007f, .015f), "GuestTatamiBorder",
                new Color(.31f, .43f, .32f));
    }

    /// <summary>
    /// Builds four walls: side 0 front (-Z), 1 back, 2 left (-X) and 3 right (+X). Each is turned
    /// so its panels run along local X. Low walls go under lowParent at the local offset. Upper
    /// walls go under exterior at center plus that offset, because exterior sits at the interior
    /// origin while lowParent may be an offset room group.
    /// </summary>
    static void Shell(Transform lowParent, Transform exterior, Vector3 center,
        float w, float d, float door, bool full, bool bathAccess = false) {
        for(int side=0;side<4;side++){
            float len=side<2?w:d;
            Vector3 local=side==0?new Vector3(0,0,-d*.5f+.07f)
                :side==1?new Vector3(0,0,d*.5f-.07f)
                :side==2?new Vector3(-w*.5f+.07f,0,0):new Vector3(w*.5f-.07f,0,0);
            float yaw=side==0?0:side==1?180:side==2?90:-90;
            var low=Group(lowParent, "客間の低い腰壁", local);
            low.localRotation=Quaternion.Euler(0,yaw,0);
            var high=Group(exterior, "木組みの上壁", center+local);
            // Panel fills one span between left and right and skips spans under 0.035, which
            // happens when a door runs into a wall end. The upper wall, a window (only if wider
            // than 0.95) and posts every 1.26 are added only when full.
            void Panel(float left,float right){
                float width=right-left; if(width<.035f) return;
                float mid=(left+right)*.5f;
                Box(low,"漆喰の腰壁",new Vector3(mid,.43f,0),new Vector3(width,.42f,.12f),"Plaster",OnsenStyle.Plaster);
                Box(low,"腰壁の笠木",new Vector3(mid,.67f,-.025f),new Vector3(width,.065f,.15f),"Timber",OnsenStyle.Timber);
                if(!full) return;
                Box(high,"淡い漆喰の上壁",new Vector3(mid,1.40f,0),new Vector3(width,1.40f,.12f),"Plaster",OnsenStyle.Plaster);
                if(width>.95f) OnsenStyle.Window(high,new Vector3(mid,1.31f,-.082f),Mathf.Min(1.43f,width-.32f),.82f,false,false);
                for(float x=left+.13f;x<right-.07f;x+=1.26f)
                    Box(high,"上壁の木柱",new Vector3(x,1.40f,-.045f),new Vector3(.085f,1.43f,.12f),"Timber",OnsenStyle.Timber);
            }
            high.localRotation = low.localRotation;
            // An opening leaves a 0.98 gap centered on the door, built as two panels at ±0.49. The
            // front wall uses the door's x. The bath-access side wall is opened at its middle.
            if(side==0 || (bathAccess && side==3)){
                float opening = side==0 ? door : 0f;
                Panel(-len*.5f+.06f,opening-.49f);Panel(opening+.49f,len*.5f-.06f);
                if(full) Box(high,"通れる入口上の梁",new Vector3(opening,1.99f,0),
                    new Vector3(1.04f,.20f,.16f),"Timber",OnsenStyle.Timber);
            } else Panel(-len*.5f+.06f,len*.5f-.06f);
            if(full) Box(high,"軒下の水平梁",new Vector3(0,2.08f,-.035f),
                new Vector3(len,.12f,.16f),"Timber",OnsenStyle.Timber);
        }
    }

    static void Entrance(Transform floorParent, Transform exterior, Vector3 at,
        Color accent, bool cottage) {
        // The door is given in exterior space. It is passed through world space into floorParent's
        // space so the threshold lands under it even when floorParent is an offset cottage group.
        var doorWorld = exterior.TransformPoint(at);
        var doorLocal = floorParent.InverseTransformPoint(doorWorld);
        Box(floorParent, "客間へ通れる敷居", doorLocal + new Vector3(0, .195f, .06f),
            new Vector3(.93f, .08f, .25f), "Timber", OnsenStyle.Timber);
        // The posts and the sliding doors sit at ±0.5 and ±0.63 around the opening. The noren
        // hangs across the top.
        var item = Group(exterior, cottage
            ? "離れの客間の引戸入口" : "通路へ向いた入口", at);
        foreach (int side in new[] { -1, 1}) {
            Box(item, "入口の木柱", new Vector3(side * .5f, 1.10f, .02f),
                new Vector3(.09f, 1.76f, .16f), "Timber", OnsenStyle.Timber);
            Box(item, "両脇へ開いた格子引戸", new Vector3(side * .63f, 1.02f, .055f),
                new Vector3(.16f, 1.48f, .06f), "Siding", OnsenStyle.Siding);
        }
        OnsenStyle.Noren(item, new Vector3(0f, 1.91f, -.08f), .91f, accent, 2);
    }

    static void FrontRail(Transform p, float w, float z, float door) {
        // The rail is split into the spans on either side of a 1.18 gap centered on door. A span
        // shorter than 0.08 is skipped, which happens when the door is near a lot edge.
        float doorHalf = .59f;
        foreach (var part in new[] {
            new Vector2(-w * .5f + .13f, door - doorHalf),
            new Vector2(door + doorHalf, w * .5f - .13f)}) {
            float length = part.y - part.x;
            if (length < .08f) continue;
            float mid = (part.x + part.y) * .5f;
            Box(p, "踏石を避けた前縁側の手摺", new Vector3(mid, .62f,
                    z + .09f),
                new Vector3(length, .065f, .065f), "Timber", OnsenStyle.Timber);
            // The balusters are parts+1 evenly spaced posts, ends included. A 2.0 span gives
            // ceil(2.78)=3 parts and posts at 0, 1/3, 2/3 and 1 of the span.
            int parts = Mathf.Max(1, Mathf.CeilToInt(length / .72f));
            for (int i = 0; i <= parts; i++)
                Box(p, "低い前縁側の手摺子", new Vector3(Mathf.Lerp(part.x,
                        part.y, i / (float)parts), .43f, z + .09f),
                    new Vector3(.045f, .36f, .045f), "Siding",
                    OnsenStyle.Siding);
        }
    }

    /// <summary>
    /// The quilt's material key comes from the caller's key string, not from the colour. Each
    /// layout passes its own key.
    /// </summary>
    static void Futon(Transform p, Vector3 at, float w, float d, Color quilt, string key) {
        var item = Group(p, "一人分の整えた布団", at);
        Soft(item, "厚みのある白い敷布団", new Vector3(0, .295f, 0),
            new Vector3(w, .15f, d), "Linen", Linen);
        Soft(item, "ふくらみのある掛布団", new Vector3(0, .42f, -d * .13f),
            new Vector3(w + .018f, .19f, d * .74f), "GuestQuilt" + key, quilt);
        Soft(item, "白い掛布団の折り返し", new Vector3(0, .522f, d * .23f),
            new Vector3(w, .025f, .17f), "Linen", Linen);
        Soft(item, "一人ずつの枕", new Vector3(0, .42f, d * .37f),
            new Vector3(w * .63f, .18f, .29f), "Linen", Linen);
        // Three thin bands are laid across the foot end of the quilt, 0.065 apart from -0.34d.
        for (int i = 0; i < 3; ++i)
            Box(item, "掛布団の織り帯", new Vector3(0, .523f, -d * .34f + i * .065f),
                new Vector3(w - .08f, .012f, .018f), "Paper", OnsenStyle.Paper);
    }

    static void Tea(Transform p, Vector3 at, float w, float d, Color accent) {
        var item = Group(p, "茶道具を整えた低い座卓", at);
        // Four legs are set 0.1 in from the ends and 0.08 in from the sides of the top.
        foreach (int x in new[] { -1, 1})
            foreach (int z in new[] { -1, 1})
                Box(item, "座卓の短い脚", new Vector3(x * (w * .5f - .1f), .36f,
                        z * (d * .5f - .08f)),
                    new Vector3(.075f, .28f, .075f), "Timber", OnsenStyle.Timber);
        Soft(item, "座卓の丸みのある天板", new Vector3(0, .54f, 0),
            new Vector3(w, .09f, d), "Siding", OnsenStyle.Siding);
        Soft(item, "茶器を載せる木の盆", new Vector3(0, .60f, 0),
            new Vector3(.54f, .035f, .33f), "Timber", OnsenStyle.Timber);
        Round(item, "丸い急須",
            new Vector3(0, .69f, .01f), new Vector3(.20f, .15f, .18f),
            "GuestCeramic", new Color(.61f, .65f, .53f));
        Box(item, "急須の取手",
            new Vector3(.14f, .71f, .015f), new Vector3(.12f, .045f, .045f),
            "Timber", OnsenStyle.Timber);
        foreach (int side in new[] { -1, 1}) {
            Round(item, "お客の湯呑み",
                new Vector3(side * .19f, .66f, -.06f),
                new Vector3(.10f, .055f, .10f), "Paper", OnsenStyle.Paper,
                PrimitiveType.Cylinder);
            // The cushions are parented to p at the table position plus seatX, not to the table
            // group. Each sits 0.46 beyond a table end, with its backrest on the outer side.
            float seatX=side*(w*.5f+.46f);
            var cushion = Group(p, "座卓を囲む座椅子", at + new Vector3(seatX, 0, 0));
            Soft(cushion, "織物の座布団", new Vector3(0, .285f, 0),
                new Vector3(.48f, .13f, .50f), "GuestSeat" +
                ColorUtility.ToHtmlStringRGB(accent), accent);
            Soft(cushion, "座椅子の木の背",
                new Vector3(side * .20f, .52f, 0), new Vector3(.07f, .40f, .48f),
                "Timber", OnsenStyle.Timber);
            // Each cushion registers a Drink activity point facing -side, which is toward the
            // table.
            InnActivityPoint.Add(cushion, new Vector3(0,Floor,0),
                new Vector3(-side,0,0), GuestPose.Drink, .13f, cushion);
        }
    }

    static void Storage(Transform p, Vector3 at, float w) {
        var item = Group(p, "浴衣と寝具の収納箪笥", at);
        Soft(item, "木の箪笥", new Vector3(0, .54f, 0),
            new Vector3(w, .64f, .44f), "Siding", OnsenStyle.Siding);
        // Three drawer lines and pulls are set 0.18 apart. The pulls stand a little further
        // forward than the lines.
        for (int i = 0; i < 3; ++i) {
            Box(item, "引き出しの木口", new Vector3(0, .34f + i * .18f, -.23f),
                new Vector3(w - .08f, .012f, .020f), "Timber", OnsenStyle.Timber);
            Box(item, "小さな引き出し金具", new Vector3(0,
                    .42f + i * .18f, -.25f),
                new Vector3(.13f, .025f, .030f), "Timber", OnsenStyle.Timber);
        }
        Soft(item, "たたんだ浴衣", new Vector3(0, .91f, 0),
            new Vector3(w * .64f, .09f, .29f), "Noren" + ColorUtility
                .ToHtmlStringRGB(OnsenStyle.Indigo), OnsenStyle.Indigo);
    }

    static void Alcove(Transform p, Vector3 at, float w) {
        var item = Group(p, "花をしつらえた床の間", at);
        Box(item, "床框の木台", new Vector3(0, .27f, 0),
            new Vector3(w, .10f, .35f), "Timber", OnsenStyle.Timber);
        Box(item, "床の間の細い棚", new Vector3(0, .50f, .03f),
            new Vector3(w - .08f, .06f, .23f), "Siding", OnsenStyle.Siding);
        // The vase, the branch and the flower share x≈-0.14 on the shelf, stacked from 0.64 up to
        // 1.04.
        Round(item, "小さな花器",
            new Vector3(-.14f, .64f, 0), new Vector3(.18f, .23f, .18f),
            "GuestCeramic", new Color(.61f, .65f, .53f));
        Box(item, "生け花の枝",
            new Vector3(-.14f, .88f, 0), new Vector3(.021f, .35f, .021f), "Leaf",
            new Color(.27f, .39f, .28f));
        Round(item, "枝に添えた花",
            new Vector3(-.09f, 1.04f, 0), new Vector3(.23f, .16f, .20f),
            "GuestFlower", new Color(.72f, .47f, .40f));
    }

    static void Shoji(Transform p, Vector3 at, float w, float h, float yaw) {
        var item = Group(p, "客間から庭を望む二枚の障子", at);
        item.localRotation = Quaternion.Euler(0, yaw, 0);
        // Two panes sit at ±w/4, each w/2-0.025 wide. Each pane has three vertical bars at its
        // center and ±half/4, and two horizontal bars at ±h/4. at.y is the panes' center height.
        foreach (int side in new[] { -1, 1}) {
            float half = w * .5f - .025f;
            float x = side * w * .25f;
            Box(item, "障子の木枠", new Vector3(x, 0, 0),
                new Vector3(half, h, .055f), "Timber", OnsenStyle.Timber);
            Box(item, "明るい障子紙", new Vector3(x, 0, -.035f),
                new Vector3(half - .065f, h - .065f, .018f), "Paper",
                OnsenStyle.Paper);
            for (int i = -1; i <= 1; ++i)
                Box(item, "障子の縦桟", new Vector3(x + i * half * .25f, 0,
                        -.052f), new Vector3(.024f, h - .06f, .019f), "Siding",
                    OnsenStyle.Siding);
            foreach (float y in new[] { -.25f, .25f})
                Box(item, "障子の横桟", new Vector3(x, y * h, -.052f),
                    new Vector3(half - .06f, .022f, .019f), "Siding",
                    OnsenStyle.Siding);
        }
    }

    static void Garden(Transform p, Vector3 at, float w, float d, bool tree) {
        var item = Group(p, "客間と区切られた小さな坪庭", at);
        Box(item, "歩行範囲から分ける高い坪庭の土台", new Vector3(0, .27f, 0),
            new Vector3(w, .18f, d), "Stone", OnsenStyle.Stone);
        Box(item, "坪庭の苔", new Vector3(0, .367f, 0),
            new Vector3(w - .10f, .025f, d - .10f), "GuestMoss", Moss);
        // Stones alternate between -0.20w and 0.21w, stepping back 0.18d from -0.30d. Each one is
        // turned by its index so they don't line up. The planted variant adds a fourth stone.
        int stones = tree ? 4 : 3;
        for (int i = 0; i < stones; ++i)
            Round(item, "苔の中の庭石", new Vector3((i % 2 == 0 ? -.20f : .21f) * w,
                    .44f, -d * .30f + i * d * .18f),
                new Vector3(.34f, .22f, .29f), "Stone", OnsenStyle.Stone)
                .transform.localRotation = Quaternion.Euler(i * 8f, i * 37f, 9f);
        if (!tree) return;
        // The tree stands toward the back, at most 0.48 from the garden center and less in shallow
        // gardens.
        float z = Mathf.Min(.48f, d * .19f);
        Box(item, "坪庭の若木の幹", new Vector3(0, .92f, z),
            new Vector3(.10f, 1.13f, .10f), "Timber", OnsenStyle.Timber);
        Round(item, "坪庭の若木の下枝", new Vector3(-.11f, 1.33f, z),
            new Vector3(w * .72f, .49f, .79f), "Leaf",
            new Color(.27f, .39f, .28f));
        Round(item, "坪庭の若木の上枝", new Vector3(.08f, 1.68f, z + .08f),
            new Vector3(w * .58f, .49f, .63f), "LeafLight",
            new Color(.35f, .45f, .30f));
    }

    static void Screen(Transform p, Vector3 at, float w, float h, float yaw) {
        var item = Group(p, "湯庭と坪庭の竹の目隠し", at);
        item.localRotation = Quaternion.Euler(0, yaw, 0);
        Box(item, "竹垣の落ち着いた下地", new Vector3(0, .36f + h * .5f, 0),
            new Vector3(w, h, .07f), "GuestBamboo",
            new Color(.52f, .55f, .34f));
        // Slats are count+1 posts spread evenly across the width, both ends included. There are
        // about one every 0.20 and never fewer than four. The panel's base sits 0.36 above the
        // group origin.
        int count = Mathf.Max(3, Mathf.CeilToInt(w / .20f));
        for (int i = 0; i <= count; ++i)
            Box(item, "竹の縦格子", new Vector3(-w * .5f + i * w / count,
                    .36f + h * .5f, -.048f),
                new Vector3(.045f, h, .045f), "Siding", OnsenStyle.Siding);
        // Two rails are fixed across the slats, one near the bottom at 0.48 and one 0.11 below the
        // top.
        foreach (float y in new[] { .48f, .36f + h - .11f})
            Box(item, "竹垣の押縁", new Vector3(0, y, -.065f),
                new Vector3(w + .05f, .065f, .060f), "Timber", OnsenStyle.Timber);
    }

    static void PrivateBath(Transform p, Vector3 at, float w, float d) {
        var item = Group(p, "離れ専用露天風呂", at);
        // The water is inset 0.19 from the base. The hinoki rims sit on each edge and run 0.16
        // past the corners so they overlap.
        Box(item, "露天風呂の厚い底", new Vector3(0, .44f, 0),
            new Vector3(w, .22f, d), "Timber", OnsenStyle.Timber);
        Box(item, "露天風呂の青緑の湯", new Vector3(0, .585f, 0),
            new Vector3(w - .19f, .06f, d - .19f), "GuestBathWater", Water);
        foreach (int side in new[] { -1, 1}) {
            Box(item, "露天風呂の檜の長縁", new Vector3(side * w * .5f, .61f, 0),
                new Vector3(.16f, .29f, d + .16f), "GuestHinoki", Hinoki);
            Box(item, "露天風呂の檜の短縁", new Vector3(0, .61f, side * d * .5f),
                new Vector3(w + .16f, .29f, .16f), "GuestHinoki", Hinoki);
        }
        // The spout and its falling stream sit on the +Z edge at -w/4. The bucket and stool stand
        // outside the -Z rim.
        Box(item, "湯口を受ける木枠", new Vector3(-w * .25f, .80f, d * .5f + .025f),
            new Vector3(.22f, .20f, .15f), "GuestHinoki", Hinoki);
        Box(item, "檜の小さな湯口", new Vector3(-w * .25f, .84f, d * .5f - .13f),
            new Vector3(.14f, .065f, .31f), "GuestHinoki", Hinoki);
        Box(item, "湯口から落ちる細い温泉", new Vector3(-w * .25f, .72f,
                d * .5f - .25f),
            new Vector3(.045f, .20f, .045f), "GuestBathWater", Water);
        Round(item, "露天風呂脇の手桶", new Vector3(w * .33f, .47f, -d * .5f - .29f),
            new Vector3(.28f, .10f, .28f), "GuestHinoki", Hinoki,
            PrimitiveType.Cylinder);
        Box(item, "露天風呂脇の腰掛け", new Vector3(-w * .32f, .46f, -d * .5f - .28f),
            new Vector3(.31f, .20f, .27f), "GuestHinoki", Hinoki);
    }
}
}
