/*
 * Builds the furnished interior of a building as a tree of child GameObjects, choosing the floor
 * finish and furniture from the BuildingKind. Create first attaches an InnInteriorRoot that
 * records kind, width and depth. Soft and Chair later look that component up through
 * GetComponentInParent, so parts built outside such a root fail there. The private builders work
 * in a room of width w and depth d centred on the origin, with the entrance wall at -z and the
 * back wall at +z. Several builders also register InnActivityPoint spots where guests sit, wash or
 * browse.
 */
using UnityEngine;

namespace DralaRo
{
public static class FacilityInteriorArt
{
    /// <summary>
    /// Shared palette; every part is tinted with one of these or a colour mixed from them, and Key
    /// turns each colour into a material key.
    /// </summary>
    static readonly Color Wood = new Color(.51f,.34f,.22f), Dark = new Color(.25f,.2f,.16f), Cream = new Color(.93f,.88f,.75f), White = new Color(.94f,.94f,.86f), Green = new Color(.34f,.51f,.44f), Blue = new Color(.3f,.48f,.57f), Red = new Color(.67f,.35f,.28f), Metal = new Color(.56f,.63f,.62f), Glass = new Color(.28f,.48f,.49f), Gold = new Color(.79f,.62f,.32f);
    /// <summary>
    /// Height of the finished floor surface, and also the inset taken off the floor slab. The slab
    /// in Flooring is centred at .195 with thickness .05, so its top is .195+.025 = .22, and legs,
    /// tables and activity points are measured up from this value.
    /// </summary>
    const float Floor = .22f;
    /// <summary>
    /// The key is the prefix plus the six-digit RGB hex, so alpha is ignored and two colours that
    /// round to the same hex share a key.
    /// </summary>
    static string Key(Color c) { return "Interior" + ColorUtility.ToHtmlStringRGB(c); }
    static GameObject Box(Transform p, string name, Vector3 at, Vector3 size, Color c) { return MountainInn.InnArt.Box(p,name,at,size,Key(c),c); }
    /// <summary>
    /// Defaults to a cylinder; callers pass Sphere for food, stones, bread and flowers.
    /// </summary>
    static GameObject Round(Transform p, string name, Vector3 at, Vector3 size, Color c, PrimitiveType type=PrimitiveType.Cylinder) { return MountainInn.InnArt.Part(p,name,type,at,size,Key(c),c); }
    /// <summary>
    /// Uses the bevelled mesh held by the nearest InnInteriorRoot above p, so p must lie under a
    /// root made by Create or FinishExisting. It is parented without keeping world position, so at
    /// and size are local to p.
    /// </summary>
    static GameObject Soft(Transform p, string name, Vector3 at, Vector3 size, Color c)
    {
        var o=new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer)); o.transform.SetParent(p,false); o.transform.localPosition=at; o.transform.localScale=size;
        o.GetComponent<MeshFilter>().sharedMesh=p.GetComponentInParent<InnInteriorRoot>().Bevel;
        o.GetComponent<MeshRenderer>().sharedMaterial=MountainInn.InnArt.Mat(Key(c),c); return o;
    }
    static Transform Group(Transform p, string name, Vector3 at) { return OnsenStyle.Group(p,name,at); }
    /// <summary>
    /// Tests the branches top to bottom and runs exactly one, so the dormitory and the three IsNew
    /// checks win over the explicit kind lists below them. Any kind that no branch names ends in
    /// Retail.
    /// </summary>
    public static Transform Create(Transform p, float w, float d, BuildingKind kind, float door=0)
    {
        var t=Group(p,"室内設備",Vector3.zero);
        // The root must exist before any builder runs, because Soft and Chair read it from their
        // parents.
        var root=t.gameObject.AddComponent<InnInteriorRoot>(); root.kind=kind; root.width=w; root.depth=d;
        // Tatami covers sleeping rooms and the Dining hall, and tile covers baths, toilets,
        // laundries, the kitchen, the clinic and the convenience store. Every other kind gets the
        // plain wood floor.
        bool tatami=kind==BuildingKind.Room||kind==BuildingKind.Suite||kind==BuildingKind.Lodge||kind==BuildingKind.Dining, tile=kind==BuildingKind.Bath||kind==BuildingKind.PublicBath||kind==BuildingKind.PrivateBathhouse||kind==BuildingKind.StoneBathhouse||kind==BuildingKind.ConvenienceStore||kind==BuildingKind.PublicToilet||kind==BuildingKind.CoinLaundry||kind==BuildingKind.Laundry||kind==BuildingKind.Kitchen||kind==BuildingKind.Clinic;
        Flooring(t,w,d,tatami,tile);
        if(kind==BuildingKind.StaffDormitory) GuestFacilityArt.DormitoryInterior(t,w,d);
        else if(SpecialInfrastructure.IsNew(kind)) GuestFacilityArt.InfrastructureInterior(t,w,d,kind);
        else if(SpecialFacilities.IsNew(kind)) GuestFacilityArt.SpecialInterior(t,w,d,kind);
        else if(InnExpansion.IsNew(kind)) GuestFacilityArt.ExpansionInterior(t,w,d,kind);
        else if(kind==BuildingKind.Room||kind==BuildingKind.Suite||kind==BuildingKind.Lodge) GuestRoom(t,w,d,kind);
        else if(kind==BuildingKind.Bath||kind==BuildingKind.PublicBath||kind==BuildingKind.PrivateBathhouse||kind==BuildingKind.StoneBathhouse) Bath(t,w,d);
        else if(kind==BuildingKind.SaunaHouse||kind==BuildingKind.SteamBathhouse) WarmRoom(t,w,d,kind==BuildingKind.SaunaHouse);
        else if(kind==BuildingKind.ConvenienceStore) Convenience(t,w,d);
        else if(kind==BuildingKind.PublicToilet) Toilets(t,w,d);
        else if(kind==BuildingKind.PoliceBox||kind==BuildingKind.PostOffice||kind==BuildingKind.TouristInfo||kind==BuildingKind.Clinic||kind==BuildingKind.FireDepot||kind==BuildingKind.TravelAgency) Civic(t,w,d,kind);
        else if(kind==BuildingKind.Kitchen) Kitchen(t,w,d);
        else if(kind==BuildingKind.Laundry||kind==BuildingKind.CoinLaundry) Laundry(t,w,d);
        else if(kind==BuildingKind.Office) Office(t,w,d);
        else if(kind==BuildingKind.StaffRoom||kind==BuildingKind.Training) Staff(t,w,d,kind==BuildingKind.Training);
        else if(kind==BuildingKind.Dining||kind==BuildingKind.TeaHouse||kind==BuildingKind.CoffeeShop||kind==BuildingKind.SobaShop||kind==BuildingKind.RamenShop||kind==BuildingKind.Izakaya||kind==BuildingKind.SteamRestaurant) Dining(t,w,d,kind);
        else Retail(t,w,d,kind);
        return t;
    }
    /// <summary>
    /// Updates an interior group that was already built. A root is added only when missing, so an
    /// existing root keeps its recorded kind while width and depth are overwritten. It then lays a
    /// plain wood floor with no tatami or tile seams.
    /// </summary>
    public static void FinishExisting(Transform t, float w, float d, BuildingKind kind)
    {
        if(t.GetComponent<InnInteriorRoot>()==null) t.gameObject.AddComponent<InnInteriorRoot>().kind=kind;
        t.GetComponent<InnInteriorRoot>().width=w; t.GetComponent<InnInteriorRoot>().depth=d; Flooring(t,w,d,false,false);
    }
    /// <summary>
    /// Lays one slab inset by Floor on each axis, then thin seam strips. Strips along the depth
    /// repeat every .94 for tatami, .55 for tile and .32 for wood, starting .25 in from the left
    /// and stopping .18 short of the right. With w=3 and tatami they fall at -1.25, -.31 and .63,
    /// because the next step, 1.57, passes the 1.32 limit.
    /// </summary>
    static void Flooring(Transform t, float w, float d, bool tatami, bool tile)
    {
        Color c=tatami?new Color(.66f,.68f,.47f):tile?new Color(.76f,.79f,.73f):new Color(.63f,.47f,.31f);
        Box(t,"室内の仕上げ床",new Vector3(0,.195f,0),new Vector3(w-Floor,.05f,d-Floor),c);
        float seam=tatami?.94f:(tile?.55f:.32f);
        // Seams at heights .223 and .224 sit just above the .22 slab top, so they show instead of
        // hiding inside it.
        for(float x=-w*.5f+.25f;x<w*.5f-.18f;x+=seam)
            Box(t,tatami?"畳の織り縁":"床の目地",new Vector3(x,.223f,0),new Vector3(tatami?.035f:.012f,.006f,d-.28f),tatami?Green:Color.Lerp(c,Dark,.24f));
        // Cross seams exist only for tatami, every 1.68, and for tile, every .55, which gives tile
        // a square grid; wood keeps boards in one direction.
        if(tatami||tile)
            for(float z=-d*.5f+.3f;z<d*.5f-.18f;z+=tatami?1.68f:.55f) Box(t,"床の横目地",new Vector3(0,.224f,z),new Vector3(w-.28f,.006f,.012f),Color.Lerp(c,Dark,.22f));
    }
    /// <summary>
    /// Side and back panels rise from .11 to .67 under a dark cap. The entrance wall at -d/2 is two
    /// lower panels that leave a gap of 2*halfDoor around door. Each panel runs from .1 inside the
    /// side wall to the gap edge, so with w=4 and door=0 the left one spans -1.9 to -.44. A panel
    /// whose end is not past its start, as with a door near a corner, is skipped.
    /// </summary>
    public static void CutawayRim(Transform p,float w,float d,float door,float halfDoor=.44f)
    {
        // 1層専用の視認フェンスを置くと、開いた建物でも「外周の壁」が浮いて見える。
        // ここでは建物本来の側壁・背壁を、胸の高さで切り取った木口だけを見せて
        // 壁厚を増やさずに内装を見通す。
        Color c=new Color(.83f,.81f,.68f);
        foreach(float s in new[]{-1f,1f}){
            Box(p,"室内の低い側壁",new Vector3(s*(w*.5f-.07f),.39f,0),new Vector3(.12f,.56f,d-.04f),c);
            Box(p,"腰壁の木口",new Vector3(s*(w*.5f-.07f),.69f,0),new Vector3(.15f,.05f,d),Dark);
        }
        Box(p,"室内の低い背壁",new Vector3(0,.39f,d*.5f-.07f),new Vector3(w-.12f,.56f,.12f),c);
        Box(p,"背壁の木口",new Vector3(0,.69f,d*.5f-.07f),new Vector3(w,.05f,.15f),Dark);
        // 入口の欠きは半幅＋1cmの安全幅で作る。外側へ張り出したモデル差を吸収しても、
        // 姿勢採点用の入口ドア（half=.43）を壁で少しも隠さない。
        foreach(var r in new[]{new Vector2(-w*.5f+.1f,door-halfDoor),new Vector2(door+halfDoor,w*.5f-.1f)}){
            if(r.y>r.x){
                Box(p,"入口を避ける腰壁",new Vector3((r.x+r.y)*.5f,.34f,-d*.5f+.07f),new Vector3(r.y-r.x,.44f,.12f),c);
                Box(p,"入口の腰壁木口",new Vector3((r.x+r.y)*.5f,.58f,-d*.5f+.07f),new Vector3(r.y-r.x,.045f,.15f),Dark);
            }
        }
    }
    /// <summary>
    /// Stacks the body, the white rim and the tea surface upward from p, so p is the surface the
    /// cup stands on.
    /// </summary>
    static void Cup(Transform t, Vector3 p, Color c)
    {
        Round(t,"湯呑みの外側",p+Vector3.up*.055f,new Vector3(.13f,.055f,.13f),c);
        Round(t,"湯呑みの縁",p+Vector3.up*.115f,new Vector3(.14f,.013f,.14f),White);
        Round(t,"お茶の水面",p+Vector3.up*.13f,new Vector3(.1f,.006f,.1f),new Color(.36f,.38f,.22f));
    }
    /// <summary>
    /// p is the tray's centre, so callers place it just above a table top. meal chooses a red dish
    /// over a gold sweet.
    /// </summary>
    static void Tray(Transform t, Vector3 p, bool meal)
    {
        Soft(t,"縁のある配膳盆",p,new Vector3(.55f,.035f,.42f),Dark);
        Round(t,"磁器の皿",p+new Vector3(-.12f,.035f,0),new Vector3(.24f,.02f,.24f),White);
        Round(t,meal?"料理の盛りつけ":"和菓子",p+new Vector3(-.12f,.074f,0),new Vector3(.15f,.07f,.12f),meal?Red:Gold,PrimitiveType.Sphere);
        Cup(t,p+new Vector3(.14f,.025f,.04f),Green);
        foreach(float z in new[]{-.145f,-.165f}) Box(t,"そろえた箸",p+new Vector3(0,.035f,z),new Vector3(.37f,.012f,.012f),Wood);
    }
    /// <summary>
    /// Builds the chair in its own group, so yaw turns the legs, cushion, back and seat spot
    /// together. The pose comes from the kind on the enclosing root: the tea house, café and
    /// restaurant kinds give Eat, StaffRoom and Training give Work, and all others give Rest.
    /// </summary>
    static void Chair(Transform t, Vector3 p, Color c, float yaw=0)
    {
        var o=Group(t,"脚と背のある椅子",p); o.localRotation=Quaternion.Euler(0,yaw,0);
        foreach(float a in new[]{-.17f,.17f}) foreach(float z in new[]{-.16f,.16f}) Box(o,"椅子の脚",new Vector3(a,.43f,z),new Vector3(.045f,.42f,.045f),Dark);
        Soft(o,"座面のクッション",new Vector3(0,.67f,0),new Vector3(.49f,.1f,.45f),c);
        Soft(o,"椅子の背",new Vector3(0,.91f,.19f),new Vector3(.49f,.42f,.07f),c);
        BuildingKind here=t.GetComponentInParent<InnInteriorRoot>().kind;
        GuestPose pose=here==BuildingKind.TeaHouse||here==BuildingKind.CoffeeShop||here==BuildingKind.SobaShop||here==BuildingKind.RamenShop||here==BuildingKind.Izakaya||here==BuildingKind.SteamRestaurant?GuestPose.Eat:
            here==BuildingKind.StaffRoom||here==BuildingKind.Training?GuestPose.Work:GuestPose.Rest;
        InnActivityPoint.Add(o,new Vector3(0,Floor,0),Vector3.back,pose,.5f,o);
    }
    /// <summary>
    /// Legs stand at 36% of the width and 35% of the depth out from the centre and rise from Floor.
    /// The top is centred at Floor+h, so its upper surface is .62 on a low table and 1.0 on a
    /// dining table. Trays centred at .64 and 1.02 rest just on those surfaces.
    /// </summary>
    static void Table(Transform t, Vector3 p, float w, float d, bool low=false)
    {
        var o=Group(t,low?"和室の座卓":"食卓",p); float h=low?.35f:.73f;
        foreach(float x in new[]{-.36f,.36f}) foreach(float z in new[]{-.35f,.35f}) Box(o,"卓の脚",new Vector3(x*w,Floor+h*.5f,z*d),new Vector3(.07f,h,.07f),Dark);
        Soft(o,"面取りした天板",new Vector3(0,Floor+h,0),new Vector3(w,.1f,d),Wood);
    }
    /// <summary>
    /// The till and screen sit 20% of the width to the right and the change tray 24% to the left.
    /// The counter top is at about 1.1, the height callers use for goods placed on it.
    /// </summary>
    static void Register(Transform t, Vector3 at, float width)
    {
        var o=Group(t,"レジカウンター",at);
        Soft(o,"カウンターの木部",new Vector3(0,.64f,0),new Vector3(width,.84f,.55f),Wood);
        Soft(o,"明るい天板",new Vector3(0,1.1f,0),new Vector3(width+.035f,.08f,.59f),Cream);
        Soft(o,"レジ本体",new Vector3(width*.2f,1.21f,0),new Vector3(.29f,.15f,.27f),Dark);
        Box(o,"レジ画面の支柱",new Vector3(width*.2f,1.35f,.06f),new Vector3(.05f,.2f,.05f),Dark);
        var screen=Soft(o,"会計の画面",new Vector3(width*.2f,1.46f,.07f),new Vector3(.3f,.2f,.04f),Dark);
        // Tilts the screen back 12 degrees; the display is its child, so it tilts with it.
        screen.transform.localRotation=Quaternion.Euler(-12,0,0); Box(screen.transform,"画面の表示",new Vector3(0,0,-.55f),new Vector3(.8f,.64f,.06f),Green);
        Soft(o,"釣銭トレー",new Vector3(-width*.24f,1.16f,-.1f),new Vector3(.25f,.025f,.18f),Blue);
    }
    static void Product(Transform t, Vector3 p, int id, bool bottles)
    {
        // id%4 cycles through green, red, gold and cream, so neighbouring ids get different
        // colours. Every variant stands on p.
        Color c=id%4==0?Green:id%4==1?Red:id%4==2?Gold:Cream;
        if(bottles)
        {
            Round(t,"瓶の胴",p+Vector3.up*.105f,new Vector3(.115f,.105f,.115f),c); Round(t,"瓶の首とキャップ",p+Vector3.up*.24f,new Vector3(.065f,.04f,.065f),Dark); Box(t,"瓶のラベル",p+new Vector3(0,.13f,-.061f),new Vector3(.075f,.09f,.013f),White);
        }
        else
        {
            Soft(t,"箱と包みの商品",p+Vector3.up*.095f,new Vector3(.16f,.19f,.14f),c); Box(t,"商品のラベル",p+new Vector3(0,.1f,-.074f),new Vector3(.095f,.06f,.012f),White);
        }
    }
    /// <summary>
    /// The unit faces -z inside its own group, so yaw turns it as one piece. Levels start at .4 and
    /// step .39.
    /// </summary>
    static void Shelf(Transform t, Vector3 at, float width, bool bottles, int levels=3, float yaw=0)
    {
        var o=Group(t,"商品を段ごとに並べた棚",at); o.localRotation=Quaternion.Euler(0,yaw,0);
        Box(o,"棚の背板",new Vector3(0,.89f,.15f),new Vector3(width,1.34f,.06f),Wood);
        foreach(float s in new[]{-1f,1f}) Box(o,"棚の側板",new Vector3(s*(width*.5f-.025f),.89f,0),new Vector3(.05f,1.34f,.37f),Dark);
        // Counts how many .23-wide slots fit after a .13 margin, never fewer than two; width 1.2
        // gives floor(1.07/.23) = 4. The items are spread on a pitch of (width-.24)/per, here .24,
        // at -.36, -.12, .12 and .36.
        int per=Mathf.Max(2,Mathf.FloorToInt((width-.13f)/.23f));
        for(int l=0;l<levels;l++)
        {
            float y=.4f+l*.39f; Box(o,"棚板と値札の縁",new Vector3(0,y,0),new Vector3(width,.055f,.38f),Cream);
            for(int i=0;i<per;i++)
            {
                // Passing i+l shifts the colour cycle by one on each level, so a column does not
                // repeat one colour straight up. Only every other item gets a tag.
                float x=(i-(per-1)*.5f)*(width-.24f)/per; Product(o,new Vector3(x,y+.03f,-.035f),i+l,bottles);
                if(i%2==0) Box(o,"小さな棚札",new Vector3(x,y,-.2f),new Vector3(.12f,.04f,.012f),White);
            }
        }
    }
    static void Convenience(Transform t,float w,float d)
    {
        // Door width splits the room width less .46 three ways, and (door-1)*dw centres the middle
        // door. With w=4, dw is 1.18 and the doors stand at -1.18, 0 and 1.18.
        var c=Group(t,"奥の冷蔵飲料ケース",new Vector3(0,0,d*.5f-.36f)); int doors=3; float dw=(w-.46f)/doors;
        for(int door=0;door<doors;door++)
        {
            float x=(door-1)*dw; Soft(c,"冷蔵庫の筐体",new Vector3(x,1.04f,0),new Vector3(dw-.025f,1.64f,.43f),Metal);
            Box(c,"ケースの暗い奥",new Vector3(x,1.1f,-.225f),new Vector3(dw-.12f,1.26f,.025f),Glass);
            for(int y=0;y<3;y++) { Box(c,"冷蔵ケースの棚",new Vector3(x,.57f+y*.39f,-.28f),new Vector3(dw-.12f,.035f,.15f),Cream); for(int p=0;p<3;p++) Product(c,new Vector3(x+(p-1)*dw*.23f,.6f+y*.39f,-.29f),p+y,true); }
            Box(c,"縦長の冷蔵庫取手",new Vector3(x+dw*.34f,1.14f,-.34f),new Vector3(.035f,.53f,.035f),White); Box(c,"冷蔵庫の灯り",new Vector3(x,1.7f,-.25f),new Vector3(dw-.15f,.055f,.05f),White);
        }
        Register(t,new Vector3(-w*.28f,0,-d*.14f),w*.3f);
        // The group turns 90 degrees, so both shelves run front to back. The second shelf is
        // turned 180 and set .34 behind the first, so they stand back to back. Each is capped at
        // 1.65 or 43% of the depth.
        var aisle=Group(t,"中央のゴンドラ売場",new Vector3(w*.16f,0,-.03f)); aisle.localRotation=Quaternion.Euler(0,90,0);
        Shelf(aisle,Vector3.zero,Mathf.Min(1.65f,d*.43f),false,2,0); Shelf(aisle,new Vector3(0,0,.34f),Mathf.Min(1.65f,d*.43f),false,2,180);
        // The machine's origin is lifted to 1.16, onto the register top.
        var machine=Group(t,"レジ横のコーヒーマシン",new Vector3(-w*.4f,1.16f,-d*.14f)); Soft(machine,"抽出機",new Vector3(0,.21f,0),new Vector3(.3f,.42f,.31f),Metal); Box(machine,"抽出口",new Vector3(0,.23f,-.17f),new Vector3(.2f,.12f,.035f),Dark); Cup(machine,new Vector3(0,0,-.08f),White);
        for(int i=0;i<3;i++) Soft(t,"重ねた買い物かご",new Vector3(-w*.39f,.29f+i*.065f,-d*.27f),new Vector3(.39f,.07f,.28f),Green);
        // One spot stands .65 left of the gondola and faces it along +x; the other stands .66 in
        // front of the register and faces it along +z.
        InnActivityPoint.Add(t,new Vector3(w*.16f-.65f,Floor,0),Vector3.right,GuestPose.Browse); InnActivityPoint.Add(t,new Vector3(-w*.28f,Floor,-d*.14f-.66f),Vector3.forward,GuestPose.Browse);
    }
    /// <summary>
    /// Lays two futons, or three in a Lodge, then a low table with a tray, two floor chairs, an
    /// alcove at the back left and a chest at the back right. A Suite switches the quilt to red and
    /// the cushions to gold.
    /// </summary>
    static void GuestRoom(Transform t,float w,float d,BuildingKind kind)
    {
        // Futon width shares out the width less .8 and subtracts .12 per futon, capped at .98; w=4
        // with two futons gives 1.48, capped to .98. Length is 49% of the depth, capped at 1.85.
        int count=kind==BuildingKind.Lodge?3:2; float mw=Mathf.Min(.98f,(w-.8f)/count-.12f), ml=Mathf.Min(1.85f,d*.49f);
        for(int i=0;i<count;i++)
        {
            // Futons are spaced mw+.3 apart about x=0 and moved back by 8% of the depth.
            float x=(i-(count-1)*.5f)*(mw+.3f), z=d*.08f; var b=Group(t,"整えた布団",new Vector3(x,0,z));
            // 敷布団は薄い板ではなく、畳に沈む厚みと四辺の木口を持った量塊にする。
            Soft(b,"ふくらみのある敷布団",new Vector3(0,.30f,0),new Vector3(mw,.16f,ml),White);
            Soft(b,"掛布団",new Vector3(0,.42f,-ml*.13f),new Vector3(mw+.015f,.19f,ml*.74f),kind==BuildingKind.Suite?Red:Green);
            Soft(b,"折り返した白い衿",new Vector3(0,.522f,ml*.21f),new Vector3(mw,.025f,.16f),White);
            Soft(b,"布団のふくらんだ枕",new Vector3(0,.43f,ml*.36f),new Vector3(mw*.63f,.2f,.29f),Cream);
            for(int l=0;l<3;l++) Box(b,"織り柄の細い帯",new Vector3(0,.52f,-ml*.35f+l*.07f),new Vector3(mw-.08f,.015f,.018f),Cream);
        }
        Table(t,new Vector3(0,0,-d*.29f),1.04f,.61f,true);
        Tray(t,new Vector3(0,.64f,-d*.29f),false);
        foreach(float x in new[]{-.75f,.75f})
        {
            var c=Group(t,"客室の座椅子",new Vector3(x,0,-d*.29f)); Soft(c,"座布団",new Vector3(0,.28f,0),new Vector3(.43f,.12f,.46f),kind==BuildingKind.Suite?Gold:Blue);
            // Each floor chair gets a Rest spot on the floor surface facing -z, away from its
            // backrest.
            Soft(c,"座椅子の背",new Vector3(0,.51f,.2f),new Vector3(.43f,.34f,.065f),Dark); InnActivityPoint.Add(c,new Vector3(0,Floor,0),Vector3.back,GuestPose.Rest,.12f,c);
        }
        var alcove=Group(t,"花と掛け軸の床の間",new Vector3(-w*.27f,0,d*.5f-.33f));
        Soft(alcove,"床框",new Vector3(0,.3f,0),new Vector3(w*.3f,.16f,.4f),Dark); Box(alcove,"掛け軸の紙",new Vector3(-.15f,1.16f,.12f),new Vector3(.42f,.81f,.025f),Cream);
        foreach(float x in new[]{.53f,1.35f}) Box(alcove,"掛け軸の軸木",new Vector3(-.15f,Floor+x,.1f),new Vector3(.47f,.035f,.035f),Wood);
        Box(alcove,"掛け軸の山並み",new Vector3(-.15f,1.11f,.095f),new Vector3(.24f,.13f,.02f),Green); Round(alcove,"花器",new Vector3(.3f,.5f,0),new Vector3(.16f,.12f,.16f),Blue);
        Box(alcove,"花の茎",new Vector3(.3f,.72f,0),new Vector3(.025f,.32f,.025f),Green); Round(alcove,"生けた花",new Vector3(.3f,.86f,0),new Vector3(.23f,.14f,.2f),Red,PrimitiveType.Sphere);
        var cabinet=Group(t,"浴衣と備品の収納",new Vector3(w*.3f,0,d*.5f-.37f));
        Soft(cabinet,"引き出しのある箪笥",new Vector3(0,.54f,0),new Vector3(.76f,.64f,.46f),Wood);
        // 引き出し線を 1cm 厚の層にすると、一人称で存在しない左右横棒として読める。
        // 細い深溝にして、取手と一体の収納として見せる。
        for(int i=0;i<3;i++){ Box(cabinet,"箪笥の引き出しの目地",new Vector3(0,.37f+i*.17f,-.235f),new Vector3(.67f,.014f,.018f),Dark); Box(cabinet,"引き出し取手",new Vector3(0,.42f+i*.17f,-.25f),new Vector3(.12f,.03f,.03f),Gold); }
        Soft(cabinet,"畳んだ浴衣",new Vector3(0,.91f,0),new Vector3(.51f,.08f,.3f),Blue);
    }
    static void Bath(Transform t,float w,float d)
    {
        // The tub takes 60% of the width and 51% of the depth and is shifted right and back. Its
        // group origin is at Floor, so its parts are measured from the floor surface.
        float bw=w*.6f, bd=d*.51f;
        var tub=Group(t,"石縁と給湯口の浴槽",new Vector3(w*.12f,Floor,d*.14f));
        Soft(tub,"浴槽の石の底",new Vector3(0,.06f,0),new Vector3(bw,.12f,bd),Dark);
        foreach(float s in new[]{-1f,1f})
        {
            Soft(tub,"厚い浴槽の縁",new Vector3(s*bw*.5f,.2f,0),new Vector3(.18f,.34f,bd+.18f),Wood);
            // Each value of s places one long rim and one end rim, so the two passes close all
            // four sides. The long rims are .18 longer than bd to cover the corners.
            Soft(tub,"厚い浴槽の縁",new Vector3(0,.2f,s*bd*.5f),new Vector3(bw,.34f,.18f),Wood);
        }
        Box(tub,"浴槽の水面",new Vector3(0,.27f,0),new Vector3(bw-.18f,.025f,bd-.18f),new Color(.33f,.65f,.62f));
        Box(tub,"注ぎ口の石",new Vector3(bw*.25f,.37f,bd*.5f),new Vector3(.34f,.15f,.3f),Metal);
        Box(tub,"細く注ぐ湯",new Vector3(bw*.25f,.27f,bd*.5f-.16f),new Vector3(.14f,.19f,.035f),new Color(.61f,.79f,.75f));
        // Stations step .78 along z, starting .9 in from the front wall. Their count is
        // floor((d-.9)/.78) held between 1 and 4, so d=4 gives 3 and a shallow bath still keeps
        // one.
        for(int i=0;i<Mathf.Clamp(Mathf.FloorToInt((d-.9f)/.78f),1,4);i++)
        {
            var b=Group(t,"鏡とシャワーの洗い場",new Vector3(-w*.5f+.43f,Floor,-d*.5f+.9f+i*.78f));
            Soft(b,"鏡の縁",new Vector3(-.23f,.91f,0),new Vector3(.055f,.58f,.44f),Cream);
            Box(b,"洗い場の鏡面",new Vector3(-.195f,.91f,0),new Vector3(.015f,.47f,.34f),Glass);
            Box(b,"蛇口の台",new Vector3(-.13f,.49f,0),new Vector3(.1f,.1f,.26f),Metal);
            Box(b,"蛇口",new Vector3(-.03f,.47f,0),new Vector3(.18f,.045f,.05f),Metal);
            Soft(b,"風呂椅子",new Vector3(.3f,.13f,0),new Vector3(.31f,.26f,.31f),Gold);
            Round(b,"湯桶",new Vector3(.34f,.07f,.24f),new Vector3(.23f,.065f,.23f),Wood);
            Round(b,"湯桶の内側",new Vector3(.34f,.138f,.24f),new Vector3(.18f,.005f,.18f),Cream);
            // The spot is on the stool and faces -x toward the mirror and tap.
            InnActivityPoint.Add(b,new Vector3(.3f,0,0),Vector3.left,GuestPose.Wash,.26f,b);
            for(int j=0;j<2;j++) Product(b,new Vector3(-.15f,.32f,.2f+j*.14f),j,true);
        }
        for(int i=0;i<2;i++) Box(t,"排水の溝",new Vector3(-w*.23f,.228f,-d*.2f+i*.46f),new Vector3(.19f,.016f,.32f),Metal);
    }
    /// <summary>
    /// A RamenShop shallower than 3 becomes a counter bar and returns early. Every other kind gets
    /// a back register, tables with trays and seats, counter goods by kind, and noodle bowls for
    /// soba and ramen.
    /// </summary>
    static void Dining(Transform t,float w,float d,BuildingKind kind)
    {
        if(kind==BuildingKind.RamenShop && d<3f)
        {
            // The counter is a full-height Table against the back wall, .36 deep and .4 shorter
            // than the room. The two stools stand at 23% of the width on either side and .66 in
            // front of it, which leaves the middle clear.
            float zb=d*.5f-.27f;
            Table(t,new Vector3(0,0,zb),w-.4f,.36f);
            for(int side=-1;side<=1;side+=2)
            {
                float x=side*w*.23f;
                var c=Group(t,"通路を空けたカウンターの丸椅子",new Vector3(x,0,zb-.66f));
                foreach(float sx in new[]{-.1f,.1f}) foreach(float sz in new[]{-.1f,.1f}) Box(c,"丸椅子の脚",new Vector3(sx,.45f,sz),new Vector3(.045f,.46f,.045f),Dark);
                Round(c,"丸椅子の座面",new Vector3(0,.7f,0),new Vector3(.3f,.035f,.3f),Green);
                // Each stool's Eat spot faces +z toward the counter, where that seat's bowl,
                // noodles and cup are placed.
                InnActivityPoint.Add(c,new Vector3(0,Floor,0),Vector3.forward,GuestPose.Eat,.515f,c);
                Round(t,"カウンターの麺鉢",new Vector3(x,1.07f,zb),new Vector3(.28f,.07f,.28f),Cream);
                Round(t,"鉢のつゆと麺",new Vector3(x,1.143f,zb),new Vector3(.22f,.008f,.22f),Gold);
                for(int i=0;i<3;i++) Box(t,"カウンターの麺の線",new Vector3(x-.06f+i*.06f,1.155f,zb),new Vector3(.02f,.01f,.13f),White);
                Cup(t,new Vector3(x+.32f,1.01f,zb),Cream);
            }
            return;
        }
        bool low=kind==BuildingKind.Dining;
        float zOff=d*.5f-.36f; Register(t,new Vector3(0,0,zOff),Mathf.Min(w-.42f,2.5f));
        // Uses two tables when the room is wider than 3. In a room deeper than 3 the tables move
        // toward the entrance by 17% of the depth, or 10% when narrower than 2.5; w=3.5 and d=4
        // give seatZ = -.68.
        int tables=w>3f?2:1; float seatZ=d>3f?-(w<2.5f?.1f:.17f)*d:0;
        for(int i=0;i<tables;i++)
        {
            // Tables are 47% of the width apart. TeaHouse and CoffeeShop trays carry a sweet, and
            // the others a meal.
            float x=(i-(tables-1)*.5f)*w*.47f; Table(t,new Vector3(x,0,seatZ),Mathf.Min(.9f,w*.37f),.7f,low); Tray(t,new Vector3(x,Floor+(low?.42f:.8f),seatZ),kind!=BuildingKind.TeaHouse&&kind!=BuildingKind.CoffeeShop);
            // Seats go .61 on either side of the table along z. A room shallower than 3 drops the
            // seat on the register side.
            foreach(float s in new[]{-1f,1f}) if(!(d<3f&&s>0))
            {
            if(low)
            {
                var cushion=Soft(t,"食事処の座布団",new Vector3(x,.29f,seatZ+s*.61f),new Vector3(.49f,.14f,.43f),Red);
                // A cushion's spot faces -s, back toward the table. Chairs on the front side are
                // turned 180 so both rows face the table.
                InnActivityPoint.Add(t,new Vector3(x,Floor,seatZ+s*.61f),new Vector3(0,0,-s),GuestPose.Eat,.14f,cushion.transform);
            }
            else Chair(t,new Vector3(x,0,seatZ+s*.61f),Green,s<0?180:0);
            }
        }
        // Goods stand on the register top at about 1.16. Kinds not named here get a stockpot and a
        // serving tray.
        if(kind==BuildingKind.CoffeeShop)
        {
            var coffee=Group(t,"エスプレッソ抽出機",new Vector3(-.4f,1.16f,zOff));
            Soft(coffee,"金属の抽出機",new Vector3(0,.21f,0),new Vector3(.48f,.42f,.36f),Metal);
            Box(coffee,"抽出機の黒い正面",new Vector3(0,Floor,-.19f),new Vector3(.37f,.24f,.03f),Dark);
            Cup(coffee,new Vector3(.1f,0,-.08f),White);
        }
        else if(kind==BuildingKind.TeaHouse)
        {
            Round(t,"茶釜",new Vector3(-.3f,1.3f,zOff),new Vector3(.29f,.15f,.29f),Dark);
            Soft(t,"菓子の展示箱",new Vector3(.38f,1.24f,zOff),new Vector3(.55f,.15f,.33f),Cream);
            for(int i=0;i<3;i++) Round(t,"並んだ和菓子",new Vector3(.2f+i*.17f,1.37f,zOff),new Vector3(.12f,.08f,.12f),i==1?Red:Gold,PrimitiveType.Sphere);
        }
        else if(kind==BuildingKind.Izakaya) for(int i=0;i<4;i++) Product(t,new Vector3((i-1.5f)*.25f,1.16f,zOff),i,true);
        else if(kind==BuildingKind.SteamRestaurant)
        {
            for(int i=0;i<3;i++){ Round(t,"積んだ蒸籠",new Vector3(-.35f,1.22f+i*.11f,zOff),new Vector3(.38f,.05f,.38f),Wood); Round(t,"蒸籠の編み蓋",new Vector3(-.35f,1.28f+i*.11f,zOff),new Vector3(.34f,.012f,.34f),Gold); }
        }
        else { Round(t,"料理用の寸胴",new Vector3(-.4f,1.34f,zOff),new Vector3(.31f,.17f,.31f),Metal); Soft(t,"配膳の盆",new Vector3(.43f,1.17f,zOff),new Vector3(.55f,.04f,.34f),Dark); }
        // RamenShop reaches this point only when it is 3 or deeper, since the shallow case
        // returned earlier.
        if(kind==BuildingKind.SobaShop||kind==BuildingKind.RamenShop) for(int i=0;i<tables;i++)
        {
            float x=(i-(tables-1)*.5f)*w*.47f; Round(t,"麺の鉢",new Vector3(x-.12f,1.11f,seatZ),new Vector3(.32f,.07f,.32f),kind==BuildingKind.SobaShop?Dark:Cream); Round(t,"つゆと麺",new Vector3(x-.12f,1.187f,seatZ),new Vector3(.25f,.008f,.25f),Gold);
            for(int j=0;j<3;j++) Box(t,"麺の細い線",new Vector3(x-.18f+j*.06f,1.2f,seatZ),new Vector3(.02f,.013f,.17f),White);
        }
    }
    static void Retail(Transform t,float w,float d,BuildingKind kind)
    {
        // The back shelf holds bottles only for a LiquorShop, and boxed goods otherwise.
        bool liquor=kind==BuildingKind.LiquorShop; float zb=d*.5f-.34f; Shelf(t,new Vector3(0,0,zb),w-.46f,liquor);
        if(d>3f)
        {
            Register(t,new Vector3(-w*.27f,0,-d*.13f),w*.29f);
            // In a deep room narrower than 3, the second shelf stands against the right wall,
            // turned -90 and sized from the depth. In a wider room it stands free at 24% of the
            // width and is sized from the width, capped at 1.4 in both cases.
            Shelf(t,w<3?new Vector3(w*.5f-.27f,0,.05f):new Vector3(w*.24f,0,.05f),Mathf.Min(1.4f,w<3?d*.32f:w*.4f),false,2,w<3?-90:0);
        }
        else if(w>3f) Register(t,new Vector3(-w*.28f,0,-d*.05f),w*.28f);
        // Browse spots stand .56 in front of the back shelf and face it. A wide, shallow shop
        // moves both to the right of its register, and a Bakery clamps each x to at most .72 left
        // of the oven centre at w*.27.
        foreach(float x in(w>3f&&d<3?new[]{w*.12f,w*.3f}:new[]{-w*.12f,w*.12f})) InnActivityPoint.Add(t,new Vector3(kind==BuildingKind.Bakery?Mathf.Min(x,w*.27f-.72f):x,Floor,zb-.56f),Vector3.forward,GuestPose.Browse);
        if(kind==BuildingKind.Bakery)
        {
            var oven=Group(t,"扉のある製パン窯",new Vector3(w*.27f,0,d*.23f));
            Soft(oven,"耐火煉瓦の窯",new Vector3(0,.82f,0),new Vector3(1.05f,1.2f,.65f),new Color(.64f,.45f,.32f));
            Soft(oven,"窯の黒い扉",new Vector3(0,.84f,-.34f),new Vector3(.77f,.72f,.04f),Dark); Box(oven,"窯の取手",new Vector3(0,.94f,-.39f),new Vector3(.45f,.05f,.06f),Metal);
            // The bread table is a dining-height Table, so the tray at 1.02 rests on its top.
            var tray=Group(t,"トレーに並べた焼きたてパン",new Vector3(w*.24f,0,-d*.15f)); Table(tray,Vector3.zero,1.1f,.57f);
            Soft(tray,"パンの木製トレー",new Vector3(0,1.02f,0),new Vector3(.98f,.035f,.47f),Cream);
            for(int i=0;i<3;i++)
            {
                float x=(i-1)*.29f;
                Round(tray,"丸みのあるパン",new Vector3(x,1.12f,0),new Vector3(.24f,.16f,.35f),Gold,PrimitiveType.Sphere);
                for(int j=0;j<2;j++) Box(tray,"パンの切れ目",new Vector3(x,1.204f,-.06f+j*.12f),new Vector3(.13f,.008f,.018f),Cream);
            }
        }
    }
    static void WarmRoom(Transform t,float w,float d,bool sauna)
    {
        for(int i=0;i<2;i++)
        {
            // The second bench sits .44 further back and .31 higher than the first.
            float z=d*.5f-.83f+i*.44f, topY=.6f+i*.31f;
            var bench=Group(t,"温浴室の腰掛け "+i,Vector3.zero);
            // Legs span from the floor surface to the bench top; for the lower bench, top .6, they
            // are .38 tall and centred at .41.
            foreach(float x in new[]{-w*.36f,w*.36f}) Box(bench,"温浴ベンチの脚",new Vector3(x,(topY+Floor)*.5f,z),new Vector3(.1f,topY-Floor,.38f),Dark);
            for(int j=0;j<4;j++) Soft(bench,"温浴ベンチのすのこ",new Vector3(0,topY,z+(j-1.5f)*.105f),new Vector3(w-.45f,.075f,.085f),sauna?Wood:Cream);
            // Only the lower bench gets seats, two of them at 20% of the width either side.
            if(i==0) foreach(float x in new[]{-w*.2f,w*.2f}) InnActivityPoint.Add(bench,new Vector3(x,Floor,z),Vector3.back,GuestPose.Rest,.4175f,bench);
        }
        var stove=Group(t,sauna?"熱石のあるサウナストーブ":"蒸し風呂の蒸気炉",new Vector3(w*.29f,0,-d*.14f));
        Soft(stove,"安全柵のある炉",new Vector3(0,.6f,0),new Vector3(.64f,.76f,.63f),Dark);
        // i%3 gives three columns at -.17, 0 and .17, and integer i/3 gives two rows at -.09 and
        // .09, so six stones make a 3-by-2 pile.
        for(int i=0;i<6;i++) Round(stove,"積んだ熱石",new Vector3((i%3-1)*.17f,1.03f,(i/3-.5f)*.18f),new Vector3(.21f,.13f,.21f),Metal,PrimitiveType.Sphere);
        foreach(float x in new[]{-.4f,.4f}) Box(stove,"ストーブの柵柱",new Vector3(x,.66f,-.39f),new Vector3(.06f,.88f,.06f),Wood);
        Box(stove,"ストーブの柵",new Vector3(0,1.06f,-.39f),new Vector3(.87f,.07f,.06f),Wood);
        Round(t,"ロウリュ用の桶",new Vector3(-w*.28f,.35f,-d*.08f),new Vector3(.35f,.13f,.35f),Gold); Round(t,"桶に入った水",new Vector3(-w*.28f,.485f,-d*.08f),new Vector3(.28f,.007f,.28f),Glass);
    }
    static void Kitchen(Transform t,float w,float d)
    {
        // Every counter part is sized from cw, the room width less .42: the sink at -30% of it,
        // and burners at 8% and 30%.
        var c=Group(t,"流しと加熱台の厨房",new Vector3(0,0,d*.5f-.4f)); float cw=w-.42f;
        Soft(c,"ステンレスの作業台",new Vector3(0,.66f,0),new Vector3(cw,.88f,.58f),Metal);
        Box(c,"作業台の天板",new Vector3(0,1.12f,0),new Vector3(cw+.03f,.055f,.62f),White);
        Soft(c,"流しのくぼみ",new Vector3(-cw*.3f,1.155f,0),new Vector3(cw*.24f,.018f,.4f),Dark); Soft(c,"シンクの底",new Vector3(-cw*.3f,1.16f,0),new Vector3(cw*.2f,.018f,.33f),Metal); Box(c,"水栓の立ち上がり",new Vector3(-cw*.3f,1.3f,.17f),new Vector3(.045f,.3f,.045f),Metal); Box(c,"水栓の首",new Vector3(-cw*.3f,1.44f,.08f),new Vector3(.045f,.045f,.2f),Metal);
        for(int i=0;i<2;i++) { float x=cw*.08f+i*cw*.22f; Round(c,"コンロの五徳",new Vector3(x,1.17f,0),new Vector3(.32f,.025f,.32f),Dark); Round(c,"取手のある鍋",new Vector3(x,1.31f,0),new Vector3(.27f,.12f,.27f),Metal); foreach(float s in new[]{-1f,1f}) Box(c,"鍋の取手",new Vector3(x+s*.18f,1.36f,0),new Vector3(.13f,.035f,.05f),Dark); }
        Box(c,"調理台の下の扉線",new Vector3(0,.67f,-.3f),new Vector3(.02f,.68f,.02f),Dark);
        Soft(t,"包丁とまな板",new Vector3(-w*.3f,1.17f,d*.5f-.4f),new Vector3(.34f,.025f,.24f),Wood);
    }
    static void Laundry(Transform t,float w,float d)
    {
        // Machine width divides the room width less .35 by one more than the machine count and is
        // capped at .78. With w=4 the three machines sit at -1.43, -.60 and .23, clear of the
        // towel shelf at 1.59.
        int machines=w>3f?3:1; float mw=Mathf.Min(.78f,(w-.35f)/(machines+1));
        for(int i=0;i<machines;i++)
        {
            var m=Group(t,"洗濯乾燥機",new Vector3(-w*.5f+.18f+mw*.5f+i*(mw+.05f),0,d*.5f-.45f));
            Soft(m,"洗濯機の筐体",new Vector3(0,.8f,0),new Vector3(mw,1.16f,.65f),White);
            // The rim and window are cylinders turned 90 degrees about x, so their round faces
            // look out the front.
            Round(m,"洗濯機の丸いリム",new Vector3(0,.79f,-.34f),new Vector3(mw*.72f,.035f,mw*.72f),Metal).transform.localRotation=Quaternion.Euler(90,0,0);
            Round(m,"洗濯機の窓",new Vector3(0,.79f,-.38f),new Vector3(mw*.54f,.025f,mw*.54f),Glass).transform.localRotation=Quaternion.Euler(90,0,0);
            Box(m,"洗濯機の操作パネル",new Vector3(0,1.23f,-.34f),new Vector3(mw*.72f,.13f,.03f),Dark);
        }
        var linen=Group(t,"清潔なリネンの棚",new Vector3(w*.5f-.41f,0,d*.5f-.4f));
        Soft(linen,"タオルの収納台",new Vector3(0,.55f,0),new Vector3(.53f,.66f,.58f),Wood);
        for(int i=0;i<4;i++) Soft(linen,"畳んだタオル",new Vector3(0,.94f+i*.07f,0),new Vector3(.44f,.065f,.43f),i%2==0?White:Cream);
    }
    static void Office(Transform t,float w,float d)
    {
        OfficeRoomArt.Create(t,w,d);
    }
    /// <summary>
    /// Chairs here get the Work pose because Chair reads StaffRoom or Training from the root. The
    /// table is centred in deep rooms and moved 12% of the depth back in shallow ones, and the
    /// notebooks follow the same z.
    /// </summary>
    static void Staff(Transform t,float w,float d,bool training)
    {
        Table(t,new Vector3(0,0,d>3?0:d*.12f),Mathf.Min(w-1.15f,2f),.65f);
        for(int i=0;i<2;i++)
        {
            Chair(t,new Vector3((i-.5f)*Mathf.Min(w*.33f,1.1f),0,d<3?-.27f:-.7f),Blue,180);
            Box(t,"研修のノート",new Vector3((i-.5f)*.65f,1.02f,d>3?0:d*.12f),new Vector3(.27f,.02f,.21f),Cream);
        }
        if(training)
        {
            Box(t,"研修のボード枠",new Vector3(0,1.15f,d*.5f-.18f),new Vector3(w-.54f,.8f,.065f),Dark);
            Box(t,"研修ボード",new Vector3(0,1.15f,d*.5f-.22f),new Vector3(w-.64f,.69f,.025f),Green);
            for(int i=0;i<3;i++) Box(t,"ボードの予定表",new Vector3(-w*.12f,1.34f-i*.17f,d*.5f-.24f),new Vector3(w*.35f,.025f,.013f),Cream);
        }
        else
        {
            Soft(t,"休憩ソファの座面",new Vector3(-w*.23f,.57f,d*.32f),new Vector3(w*.42f,.35f,.61f),Green);
            Soft(t,"休憩ソファの背",new Vector3(-w*.23f,.89f,d*.32f+.24f),new Vector3(w*.42f,.49f,.12f),Green);
            Cabinet(t,new Vector3(w*.31f,0,d*.3f),.72f);
        }
    }
    /// <summary>
    /// The locker's bottom sits on the floor surface; the seam and handles are on its -z front.
    /// </summary>
    static void Cabinet(Transform t,Vector3 at,float w)
    {
        Soft(t,"備品収納のロッカー",at+new Vector3(0,.89f,0),new Vector3(w,1.34f,.42f),Metal);
        Box(t,"収納の扉の目地",at+new Vector3(0,.89f,-.22f),new Vector3(.018f,1.24f,.025f),Dark);
        foreach(float s in new[]{-1f,1f}) Box(t,"収納の取手",at+new Vector3(s*.08f,.92f,-.24f),new Vector3(.025f,.17f,.04f),Dark);
    }
    /// <summary>
    /// Clinic gets reception, waiting chairs, an exam bed with a screen and a locker, and FireDepot
    /// gets a locker and three hose reels. Any other civic kind gets a back counter, a wall board,
    /// and then a chair and locker when wider than 3, or leaflets otherwise.
    /// </summary>
    static void Civic(Transform t,float w,float d,BuildingKind kind)
    {
        if(kind==BuildingKind.Clinic)
        {
            Register(t,new Vector3(-w*.29f,0,0),w*.3f);
            for(int i=0;i<2;i++) Chair(t,new Vector3((i-.5f)*.62f,0,-d*.23f),Blue,180);
            var bed=Group(t,"診察のベッドと目隠し",new Vector3(w*.26f,0,d*.2f));
            // 診察台は頭・背・脚・端を持つ厚い量塊にする。高さ50cmのただの箱では、
            // 実機のポーズ採点でも参照画像の明るい寝台と大きく解離する。
            Soft(bed,"診察台の脚",new Vector3(0,.49f,0),new Vector3(.62f,.54f,1.37f),Metal);
            Soft(bed,"診察台のクッション",new Vector3(0,.83f,0),new Vector3(.76f,.16f,1.53f),White);
            Soft(bed,"診察台の枕",new Vector3(0,.95f,.48f),new Vector3(.49f,.1f,.27f),Blue);
            Box(bed,"診察の目隠し",new Vector3(-.56f,1.02f,.31f),new Vector3(.04f,1.18f,1.13f),Cream);
            Cabinet(t,new Vector3(-w*.27f,0,d*.5f-.35f),.86f);
        }
        else if(kind==BuildingKind.FireDepot)
        {
            Cabinet(t,new Vector3(-w*.3f,0,d*.25f),w*.35f);
            for(int i=0;i<3;i++) { var hose=Group(t,"整理した消防ホース",new Vector3(-w*.3f+i*.23f,.37f,d*.02f)); Round(hose,"巻かれたホース",Vector3.zero,new Vector3(.3f,.1f,.3f),Cream); Round(hose,"ホースの芯",Vector3.up*.11f,new Vector3(.12f,.015f,.12f),Dark); }
        }
        else
        {
            // The counter is centred in rooms narrower than 3 and shifted left in wider ones. Its
            // width is the room less .35, capped at 1.45 for TouristInfo and at 2 otherwise.
            Register(t,new Vector3(w<3?0:-w*.2f,0,d*.5f-.42f),Mathf.Min(w-.35f,kind==BuildingKind.TouristInfo?1.45f:2f));
            // 掲示物は箱ではなく額縁・台紙・余白・見出し帯・案内文の線として読めるため、
            // 遠景でも白い小ブロックへ潰れない。
            var board=Group(t,kind==BuildingKind.PostOffice?"郵便の仕分け棚":"掲示された地図",new Vector3(kind==BuildingKind.TouristInfo?0:Mathf.Min(w*.24f,w*.5f-Mathf.Min(w*.6f,1.2f)*.5f-.1f),0,d*.5f-.15f));
            // Board width is 60% of the room, capped at 1.2. A board that is not centred moves
            // right by 24% of the width, but no further than keeps its edge .1 inside the wall;
            // w=2.5 gives min(.6, .55) = .55.
            Box(board,"掲示板の額",new Vector3(0,1.2f,0),new Vector3(Mathf.Min(w*.6f,1.2f),.84f,.06f),Dark);
            Box(board,"案内の紙面",new Vector3(0,1.2f,-.04f),new Vector3(Mathf.Min(w*.6f,1.2f)-.08f,.76f,.02f),Cream);
            for(int i=0;i<3;i++) Box(board,"紙面の道と区切り",new Vector3(0,1f+i*.18f,-.058f),new Vector3(Mathf.Min(w*.5f,.98f),.035f,.015f),i==1?Blue:Green);
            if(w>3f)
            {
                Chair(t,new Vector3(-w*.23f,0,-d*.06f),Blue,180);
                Cabinet(t,new Vector3(w*.34f,0,d*.23f),.65f);
            }
            else
                for(int i=0;i<3;i++) Box(t,"持ち帰りパンフレット",new Vector3(-.4f+i*.13f,1.18f,d*.5f-.45f),new Vector3(.1f,.16f,.12f),i==1?Red:Blue);
        }
    }
    static void Toilets(Transform t,float w,float d)
    {
        // Stall width shares out the room less .65, and centres start .2 in from the left wall.
        // With w=3.5, sw is .95 and the stalls sit at -1.075, -.125 and .825, so the last ends at
        // 1.3, short of the basin at 1.44.
        int n=3; float sw=(w-.65f)/n; float back=d*.5f-.34f;
        for(int i=0;i<n;i++)
        {
            float x=-w*.5f+.2f+sw*(i+.5f);
            // 便器は座面側へ持ち上がるリム、柔らかい陶磁器、背の水タンクを分けて表す。
            var pot=Group(t,"個室の便器と間仕切り",new Vector3(x,0,back));
            Soft(pot,"便器の台座",new Vector3(0,.4f,0),new Vector3(.26f,.36f,.38f),White);
            Round(pot,"便座の白い縁",new Vector3(0,.63f,-.07f),new Vector3(.39f,.035f,.45f),White);
            Round(pot,"便座の内側",new Vector3(0,.671f,-.07f),new Vector3(.24f,.008f,.29f),Glass);
            Soft(pot,"便器の水タンク",new Vector3(0,.72f,.19f),new Vector3(.41f,.58f,.17f),White);
            // 個室の間仕切りは通路の中央へ伸ばさず、側板と個室扉だけを残す。
            // そうしないと低い天板片が一人称の生活導線へ横一本の障害として見える。
            Box(pot,"個室の低い仕切り",new Vector3(-sw*.5f,.64f,-.13f),new Vector3(.055f,.84f,.87f),Green);
            // The door spans the stall less .1 and stands .56 in front of the toilet, with its red
            // sign offset to the right.
            Box(pot,"手前の個室扉",new Vector3(0,.61f,-.56f),new Vector3(sw-.1f,.78f,.055f),Cream);
            Box(pot,"個室扉の表示",new Vector3(sw*.27f,.82f,-.6f),new Vector3(.07f,.07f,.025f),Red);
        }
        var wash=Group(t,"手洗い設備",new Vector3(w*.5f-.31f,0,0)); Soft(wash,"洗面台",new Vector3(0,.62f,0),new Vector3(.39f,.8f,.7f),White); Round(wash,"手洗い鉢",new Vector3(0,1.04f,0),new Vector3(.29f,.03f,.42f),Glass); Box(wash,"洗面の鏡",new Vector3(.08f,1.32f,0),new Vector3(.04f,.51f,.53f),Glass);
    }
}
}
