/*
 * Builds low-poly 3D models for town amenities out of Unity primitives, placed through three
 * wrappers over OnsenStyle. Create passes tree kinds and kinds flagged by TownDetails.IsNew to
 * other art classes. Landscape kinds get a flat garden scene from Landscape, which reuses the
 * Bench and Lantern helpers. Every other kind gets a walled shell turned toward the entrance, with
 * a door gap, a roof, a sign and kind-specific props. An interior and a FacilityVisual use point
 * are then added in the same rotated frame.
 */
using TMPro;
using UnityEngine;

namespace DralaRo {
    public static class TownAmenitiesArt {
        /// <summary>
        /// Shared palette; each color also sets the material key the wrappers pass on, so parts of
        /// one color share a key.
        /// </summary>
        static readonly Color Wood = new Color(0.32f, 0.24f, 0.17f), Green = new Color(0.28f, 0.44f, 0.29f), Pale = new Color(0.87f, 0.85f, 0.74f), Stone = new Color(0.53f,0.55f,0.49f), Glass = new Color(0.28f,0.48f,0.48f);

        /// <summary>
        /// Each wrapper prefixes the color's six-digit RGB hex string with "Amenity" to form the
        /// material key, so any two calls with the same Color pass the same key.
        /// </summary>
        static GameObject Box(Transform p,string n,Vector3 v,Vector3 s,Color c)=>OnsenStyle.Box(p,n,v,s,"Amenity"+ColorUtility.ToHtmlStringRGB(c),c);
        static GameObject Round(Transform p,string n,Vector3 v,Vector3 s,Color c,PrimitiveType shape=PrimitiveType.Sphere)=>OnsenStyle.Round(p,n,shape,v,s,"Amenity"+ColorUtility.ToHtmlStringRGB(c),c);
        static void Beam(Transform p,string n,Vector3 a,Vector3 b,float width,Color c)=>OnsenStyle.Beam(p,n,a,b,width,width,"Amenity"+ColorUtility.ToHtmlStringRGB(c),c);

        /// <summary>
        /// The entrance is read as an offset from the building's centre in the root's local space;
        /// its direction picks the street-facing side and its position picks the door.
        /// </summary>
        public static GameObject Create(Building b,Vector3 entrance,TMP_FontAsset font=null){
            if(GardenTreeArt.IsTree(b.kind))return GardenTreeArt.Create(b);
            if(TownDetails.IsNew(b.kind))return TownDetailsArt.Create(b,entrance,font);
            // The InnFont fallback applies only below this point, so the tree and TownDetails
            // paths receive the font exactly as passed.
            if(font==null)font=Resources.Load<TMP_FontAsset>("InnFont");
            GameObject r=new GameObject(StudyRules.Def(b.kind).name);Transform t=r.transform;
            if(TownAmenities.IsLandscape(b.kind)){Landscape(t,b.kind);return r;}
            // X and Z are the footprint in world units less 0.32, so the walls sit slightly inside
            // the cell boundary.
            BuildingDef def=StudyRules.Def(b.kind);float X=def.w*StudyRules.CellSize-.32f,Z=def.h*StudyRules.CellSize-.32f;
            // The facing axis is the one where the entrance lies farthest out relative to that
            // half-extent. For example, with X=4, Z=2 and entrance (1.5,0,0.8), the ratios are
            // 0.75 against 0.8, so the front faces +Z.
            Vector3 o=Mathf.Abs(entrance.x)/(X*.5f)>Mathf.Abs(entrance.z)/(Z*.5f)?new Vector3(Mathf.Sign(entrance.x),0,0):new Vector3(0,0,Mathf.Sign(entrance.z));if(o.sqrMagnitude<.5f)o=Vector3.back;
            // LookRotation(-o) turns the group so its local -Z points along o. When the front
            // faces along X, X and Z are swapped so X is always the front's width and Z its depth
            // inside g.
            Transform g=OnsenStyle.Group(t,"街路へ向けた正面");g.localRotation=Quaternion.LookRotation(-o);if(o.x!=0){float q=Z;Z=X;X=q;}
            bool mart=b.kind==BuildingKind.ConvenienceStore,police=b.kind==BuildingKind.PoliceBox,toilet=b.kind==BuildingKind.PublicToilet;Transform shell=OnsenStyle.Group(g,"外観の壁");
            // f is the front plane in g's frame; the back and side walls are built first, and the
            // front is filled in later around the door.
            float roofY=mart?2.48f:2.2f,f=-Z*.5f;
            Box(g,"敷地内の基礎",new Vector3(0,.01f,0),new Vector3(X,.18f,Z),Stone);
            Box(shell,"背面の壁",new Vector3(0,roofY*.5f,Z*.5f-.08f),new Vector3(X,roofY,.16f),Pale);
            foreach(float side in new[]{-1f,1f})Box(shell,"側面の壁",new Vector3(side*(X*.5f-.08f),roofY*.5f,0),new Vector3(.16f,roofY,Z),Pale);
            // Wainscot color depends on kind: green for the mart, blue-grey for the police box,
            // wood otherwise.
            Color bandColor=mart?new Color(.23f,.48f,.39f):police?new Color(.36f,.43f,.45f):Wood;
            Box(shell,"裏手の腰壁",new Vector3(0,.39f,Z*.5f+.015f),new Vector3(X-.08f,.62f,.035f),bandColor);
            Box(shell,"裏手の窓枠",new Vector3(0,1.45f,Z*.5f+.025f),new Vector3(X*.62f,.65f,.045f),Wood);
            Box(shell,toilet?"高窓のすりガラス":"裏手の採光窓",new Vector3(0,1.45f,Z*.5f+.052f),new Vector3(X*.62f-.08f,.56f,.018f),Glass);
            foreach(float side in new[]{-1f,1f}){
                Box(shell,"側面の腰壁",new Vector3(side*(X*.5f+.015f),.39f,0),new Vector3(.035f,.62f,Z-.08f),bandColor);
                Box(shell,"側面の窓枠",new Vector3(side*(X*.5f+.025f),1.45f,Z*.1f),new Vector3(.045f,.65f,Z*.52f),Wood);
                Box(shell,"側面の採光窓",new Vector3(side*(X*.5f+.052f),1.45f,Z*.1f),new Vector3(.018f,.56f,Z*.52f-.08f),Glass);
                if(mart){
                    // Only the mart wraps its fascia band and orange stripe around the sides,
                    // matching the front bands added later.
                    Box(shell,"コンビニの回り込む帯",new Vector3(side*(X*.5f+.025f),roofY-.22f,0),new Vector3(.055f,.38f,Z),bandColor);
                    Box(shell,"側面の橙ライン",new Vector3(side*(X*.5f+.028f),roofY-.46f,0),new Vector3(.06f,.06f,Z),new Color(.89f,.57f,.27f));
                }
            }
            // The entrance is rotated into g's frame and its x clamped, so the 0.76-wide gap stays
            // at least 0.53 from each side. With X=3, doorX lies in [-0.97, 0.97].
            float doorX=Mathf.Clamp((Quaternion.Inverse(g.localRotation)*entrance).x,-X*.5f+.53f,X*.5f-.53f),dh=.38f;
            // The front is split into the wall span left of the door gap and the span right of it;
            // spans narrower than 0.01 are skipped.
            foreach(Vector2 span in new[]{new Vector2(-X*.5f,doorX-dh),new Vector2(doorX+dh,X*.5f)}){float sw=span.y-span.x;
                if(sw<.01f)continue;float cx=(span.x+span.y)*.5f;
                Box(shell,mart?"ガラスの売場":"窓口の壁",new Vector3(cx,1.02f,f+.07f),new Vector3(sw,1.86f,.1f),mart?Glass:Pale);
                // Non-mart fronts only get a window when the span is wider than 0.7, leaving 0.12
                // of wall on each side of the glass.
                if(!mart&&sw>.7f)Box(shell,"案内窓",new Vector3(cx,1.26f,f-.015f),new Vector3(sw-.24f,.72f,.035f),Glass);
                Box(shell,"窓下の腰壁",new Vector3(cx,.38f,f-.02f),new Vector3(sw,.48f,.16f),police?new Color(.36f,.43f,.45f):Wood);
                // Mart mullions start 0.08 in from the span's left edge and repeat every 0.68
                // until they pass its right end.
                if(mart)for(float x=span.x+.08f;x<span.y;x+=.68f)Box(shell,"ガラスの縦枠",new Vector3(x,1.34f,f-.035f),new Vector3(.035f,1.32f,.05f),Pale);
            }
            Box(shell,"入口上の梁",new Vector3(doorX,roofY-.16f,f+.05f),new Vector3(dh*2,.32f,.16f),Pale);
            Box(shell,"入口の敷居",new Vector3(doorX,.11f,f+.02f),new Vector3(.76f,.04f,.27f),Stone);
            // The portal is a child of the root, not g. Its position is the door point rotated
            // into root space, and it copies g's rotation so it faces the street too.
            Transform portal=OnsenStyle.Group(t,"街施設の共通入口",g.localRotation*new Vector3(doorX,0,f));portal.localRotation=g.localRotation;
            if(mart){
                Box(shell,"平屋の陸屋根",new Vector3(0,roofY+.04f,0),new Vector3(X+.12f,.18f,Z+.12f),new Color(.68f,.72f,.67f));
                Box(shell,"コンビニの緑の帯",new Vector3(0,roofY-.22f,f-.04f),new Vector3(X,.38f,.13f),new Color(.23f,.48f,.39f));
                Box(shell,"コンビニの橙の細帯",new Vector3(0,roofY-.46f,f-.045f),new Vector3(X,.06f,.14f),new Color(.89f,.57f,.27f));
                // Sign width follows the facade but is capped at 2.65 so it stays readable on wide
                // stores.
                OnsenStyle.Sign(shell,"やまざと MART",new Vector3(0,roofY-.22f,f-.05f),Mathf.Min(X-.16f,2.65f),new Color(.23f,.48f,.39f),font);
                Box(shell,"屋上の空調機",new Vector3(X*.22f,roofY+.31f,Z*.15f),new Vector3(.85f,.42f,.58f),Stone);
                for(int i=0;i<4;i++)Box(shell,"空調のルーバー",new Vector3(X*.22f,roofY+.19f+i*.07f,Z*.15f-.3f),new Vector3(.64f,.025f,.025f),Wood);
            }else{
                OnsenStyle.HipRoof(shell,X+.16f,Z+.16f,roofY,.42f);
                OnsenStyle.Sign(shell,police?"交番":toilet?"お手洗い":"観光案内",new Vector3(0,roofY-.24f,f-.08f),Mathf.Min(X-.18f,2.2f),police?new Color(.29f,.37f,.45f):Green,font);
                if(police){
                    Round(shell,"交番の赤い灯",new Vector3(0,roofY+.52f,0),new Vector3(.23f,.28f,.23f),new Color(.81f,.21f,.19f));
                    Transform bike=OnsenStyle.Group(shell,"敷地内の巡回自転車",new Vector3(X*.12f,0,Z*.1f));
                    foreach(float wx in new[]{-.38f,.38f}){
                        // Cylinders stand along local Y; the 90° X rotation lays each wheel's axis
                        // along Z so the tyres face sideways.
                        Round(bike,"自転車のタイヤ",new Vector3(wx,.41f,0),new Vector3(.58f,.045f,.58f),Wood,PrimitiveType.Cylinder).transform.localRotation=Quaternion.Euler(90,0,0);
                        Round(bike,"車輪の内側",new Vector3(wx,.41f,-.026f),new Vector3(.45f,.046f,.45f),Pale,PrimitiveType.Cylinder).transform.localRotation=Quaternion.Euler(90,0,0);
                    }
                    Beam(bike,"自転車フレーム",new Vector3(-.38f,.41f,0),new Vector3(0,.76f,0),.055f,Stone);
                    Beam(bike,"自転車フレーム",new Vector3(0,.76f,0),new Vector3(.38f,.41f,0),.055f,Stone);
                    Box(bike,"サドル",new Vector3(-.06f,.87f,0),new Vector3(.23f,.07f,.16f),Wood);
                    Beam(bike,"ハンドル",new Vector3(.31f,.55f,0),new Vector3(.26f,.95f,0),.04f,Wood);
                }else if(toilet){
                    // Three pictograms at x = -0.53, 0 and 0.53 are parented to g rather than the
                    // shell: blue on the left, red on the right, green in the middle.
                    for(int s=-1;s<=1;s++){
                        Transform pict=OnsenStyle.Group(g,"トイレのピクトグラム",new Vector3(s*.53f,1.45f,f-.08f));
                        Color pc=s<0?new Color(.25f,.43f,.64f):s>0?new Color(.65f,.34f,.34f):Green;
                        Box(pict,"ピクトの地",Vector3.zero,new Vector3(.38f,.47f,.025f),Pale);
                        Round(pict,"人の頭",new Vector3(0,.1f,-.025f),new Vector3(.09f,.09f,.025f),pc);
                        Box(pict,"人の胴",new Vector3(0,-.04f,-.025f),new Vector3(.13f,.16f,.025f),pc);
                        foreach(float lx in new[]{-.043f,.043f})Box(pict,"人の脚",new Vector3(lx,-.16f,-.025f),new Vector3(.04f,.1f,.025f),pc);
                    }
                }else{
                    // The map board sits just inside the back wall, with the river and three paths
                    // stacked slightly in front of it.
                    Box(shell,"地図の掲示板",new Vector3(0,1.28f,Z*.5f-.18f),new Vector3(X-.48f,1.1f,.05f),Pale);
                    Box(shell,"地図の川",new Vector3(.05f,1.28f,Z*.5f-.215f),new Vector3(.1f,.91f,.02f),Glass);
                    for(int i=-1;i<=1;i++)Box(shell,"地図の道",new Vector3(0,1.25f+i*.25f,Z*.5f-.23f),new Vector3(X-.7f,.045f,.025f),Wood);
                    Box(shell,"パンフレット台",new Vector3(X*.27f,.51f,0),new Vector3(.4f,.75f,.32f),Wood);
                }
            }
            // The rim and interior get the swapped X/Z and doorX, so they line up with the shell
            // inside g.
            FacilityInteriorArt.CutawayRim(g,X,Z,doorX,.44f);
            FacilityInteriorArt.Create(g,X,Z,b.kind,doorX);
            // The use point is 0.5 inside the front plane at the door, rotated into root space;
            // localLook at the origin aims at the building's centre.
            FacilityVisual fv=r.AddComponent<FacilityVisual>();fv.localUse=g.localRotation*new Vector3(doorX,.22f,f+.5f);fv.localLook=Vector3.zero;
            return r;
        }

        static void Landscape(Transform t,BuildingKind k) {
            // Rock and pond gardens get a 4.42 base; every other landscape kind gets 2.12.
            float land = k == BuildingKind.RockGarden || k == BuildingKind.PondGarden ? 4.42f : 2.12f;
            Box(t, "庭の低い地盤", new Vector3(0, -.025f, 0), new Vector3(land, .11f, land), new Color(.43f, .51f, .34f));
            if (k == BuildingKind.Hedge) {
                // Three clipped bushes at x = -0.61, 0 and 0.61 form the hedge; no other garden
                // parts follow.
                for (int j = -1; j <= 1; j++) Round(t, "刈り込んだ生垣", new Vector3(j * .61f, .58f, 0),new Vector3(.85f,1.06f,.65f), Green);
                return;
            }
            if (k == BuildingKind.GardenBench) { Bench(t, Vector3.zero); return; }
            if (k == BuildingKind.StoneLantern) { Lantern(t, Vector3.zero); return; }
            if (k == BuildingKind.Flowerbed) {
                // Each pass adds one X-side and one Z-side curb, so the two passes close a square
                // rim at ±0.93.
                foreach (float sx in new[] { -1f, 1 }) {
                    Box(t, "花壇の石縁", new Vector3(sx*.93f,.16f,0), new Vector3(.13f, .3f, 1.98f), Stone);
                    Box(t, "花壇の石縁", new Vector3(0,.16f,sx*.93f), new Vector3(1.98f, .3f, .13f), Stone);
                }
                // The flowerbed is a 4×3 grid. i%4 gives x from -0.675 to 0.675 in steps of 0.45,
                // and i/4 gives z of -0.52, 0 or 0.52. Flower colors cycle every three: for i=5,
                // fx=-0.225, fz=0 and the flower is Pale.
                for (int i = 0; i < 12; i++) {
                    float fx = (i%4-1.5f)*.45f, fz = (i/4-1)*.52f;
                    Round(t, "花壇の葉", new Vector3(fx, .31f, fz), new Vector3(.4f, .25f, .4f), Green);
                    Round(t, "小さな花", new Vector3(fx, .48f, fz), new Vector3(.23f, .16f, .23f), i%3==0 ? new Color(.88f,.54f,.57f) : i%3==1 ? new Color(.95f,.79f,.37f) : Pale);
                }
                return;
            }
            // Any kind still unhandled here, not only a rock garden, is drawn as the raked-sand
            // variant.
            bool pond = k == BuildingKind.PondGarden;
            Box(t, pond ? "池の石縁" : "白砂の庭", new Vector3(0, .04f, 0),new Vector3(4.18f,.16f,4.18f), pond ? Stone : new Color(.79f, .78f, .65f));
            if (pond) {
                Round(t, "庭池の水面", new Vector3(-.25f,.13f,.15f), new Vector3(2.9f,.025f,2.35f), new Color(.28f,.58f,.56f), PrimitiveType.Cylinder);
                for (int i = 0; i < 11; i++) {
                    // Eleven stones sit evenly around an ellipse with radii 1.43 and 1.16, centred
                    // on the pond's (-0.25, 0.15) offset.
                    float a = i * Mathf.PI * 2 / 11; Round(t, "池畔の自然石", new Vector3(-.25f+Mathf.Cos(a)*1.43f,.2f,.15f+Mathf.Sin(a)*1.16f), new Vector3(.47f,.31f,.39f), Stone);
                }
                for (int i = 0; i < 3; i++) Round(t, "水面の浮葉", new Vector3(-.6f+i*.4f,.17f,.32f), new Vector3(.25f,.012f,.23f), Green, PrimitiveType.Cylinder);
            } else {
                // Nine raked lines are spaced 0.39 apart, from z=-1.65 to about 1.47, across the
                // 3.78-wide sand.
                for (int i = 0; i < 9; i++) Box(t, "砂紋の平行線", new Vector3(0,.13f,-1.65f+i*.39f), new Vector3(3.78f,.012f,.035f), new Color(.63f,.64f,.55f));
                // Each stone's height is 1.8 times its centre height, so its base lands near the
                // ground. For y=0.36, the height is 0.648 and the bottom sits at 0.036.
                foreach (Vector3 p in new[]{new Vector3(-.6f,.36f,.3f),new Vector3(.15f,.25f,.63f),new Vector3(-.24f,.51f,.85f)}) Round(t, "庭の景石", p, new Vector3(.63f,p.y*1.8f,.55f), Stone);
            }
            // Both garden variants share this corner lantern, the three back bushes and the front
            // stepping stones.
            Lantern(t, new Vector3(1.4f, 0, 1.43f));
            for (int i = 0; i < 3; i++) Round(t, "丸い刈り込み", new Vector3(-1.55f+i*.52f,.3f,1.65f), new Vector3(.7f,.6f,.7f), Green);
            for (int i = 0; i < 3; i++) Round(t, "入口の飛び石", new Vector3(-.9f+i*.78f, .16f, -1.65f), new Vector3(.48f,.045f,.42f), Stone, PrimitiveType.Cylinder);
        }

        static void Bench(Transform p,Vector3 at){
            Transform b=OnsenStyle.Group(p,"木組みのベンチ",at);
            foreach(float x in new[]{-.62f,.62f})foreach(float z in new[]{-.22f,.22f})Box(b,"ベンチの脚",new Vector3(x,.28f,z),new Vector3(.09f,.52f,.09f),Wood);
            for(int i=0;i<4;i++)Box(b,"座面の板",new Vector3(0,.55f,(i-1.5f)*.14f),new Vector3(1.65f,.07f,.12f),new Color(.63f,.45f,.28f));
            foreach(float x in new[]{-.62f,.62f})Box(b,"背もたれの柱",new Vector3(x,.8f,.29f),new Vector3(.08f,.7f,.08f),Wood);
            for(int i=0;i<3;i++)Box(b,"背もたれの板",new Vector3(0,.79f+i*.13f,.3f),new Vector3(1.65f,.1f,.07f),new Color(.63f,.45f,.28f));
            // Two rest points at x=±0.4 are registered on the bench group, each facing
            // Vector3.back.
            foreach(float x in new[]{-.4f,.4f})InnActivityPoint.Add(b,new Vector3(x,.03f,0),Vector3.back,GuestPose.Rest,.555f,b);
        }

        static void Lantern(Transform p,Vector3 at){
            // Parts stack from the 0.16 base up to the finial at 1.42; the lit box stays inside
            // the four corner posts at ±0.17.
            Transform l=OnsenStyle.Group(p,"笠付きの石灯籠",at);
            Box(l,"灯籠の台石",new Vector3(0,.08f,0),new Vector3(.62f,.16f,.62f),Stone);
            Round(l,"灯籠の竿",new Vector3(0,.47f,0),new Vector3(.2f,.36f,.2f),Stone,PrimitiveType.Cylinder);
            Box(l,"火袋の底",new Vector3(0,.89f,0),new Vector3(.48f,.13f,.48f),Stone);
            Box(l,"火袋の灯り",new Vector3(0,1.08f,0),new Vector3(.22f,.25f,.22f),new Color(.9f,.73f,.4f));
            foreach(float x in new[]{-.17f,.17f})foreach(float z in new[]{-.17f,.17f})Box(l,"火袋の隅柱",new Vector3(x,1.08f,z),new Vector3(.07f,.3f,.07f),Stone);
            Box(l,"灯籠の笠",new Vector3(0,1.27f,0),new Vector3(.7f,.12f,.7f),Stone);
            Round(l,"笠の宝珠",new Vector3(0,1.42f,0),new Vector3(.18f,.2f,.18f),Stone);
        }
    }
}
