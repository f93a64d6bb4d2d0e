/*
 * Procedurally assembles a town shop or public bath as a tree of box primitives, sized from the
 * building definition's grid footprint. Create first picks the wall that faces the entrance point.
 * It then walks all four walls, splitting the entrance wall around a clamped door opening and
 * dressing it with posts, sill, curtain, sign and lantern. A door marker placed on that wall is
 * later read back to give the facility's use point. After the walls come the roof, and for baths a
 * steam vent, followed by a door-aligned interior root with cutaway rim and furnishings. Catalogue
 * kinds flagged as new get extra art from AdditionalFacilityArt and skip some default
 * front-of-shop decoration.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using static DralaRo.OnsenStyle;

namespace DralaRo
{
    // Small town shops and public customer-use bathing buildings.
    public static class OnsenBuildings
    {
        static GameObject Box(Transform p,string n,Vector3 at,Vector3 size,string mat,Color c)=>OnsenStyle.Box(p,n,at,size,mat,c);
        public static GameObject Create(Building b,Vector3 entrance,TMP_FontAsset font)
        {
            var offer = FacilityCatalogue.Offer(b.kind); var style = FacilityExteriorStyle.For(b.kind);
            // Baths and tea houses are recognised by the catalogue offer's group, so a kind
            // without an offer counts as neither.
            var bath=offer!=null&&offer.group==BuildingKind.PublicBath;var tea=offer!=null&&offer.group==BuildingKind.TeaHouse;
            // Each footprint dimension is cells times cell size, less 0.6 to leave a gap between
            // neighbouring buildings.
            float width=StudyRules.Def(b.kind).w*StudyRules.CellSize-0.6f,depth=StudyRules.Def(b.kind).h*StudyRules.CellSize-0.6f,height=style.height;
            var root=new GameObject(StudyRules.Def(b.kind).name);var t=root.transform;
            var facade=OnsenStyle.Group(t,"外観の壁",Vector3.zero);var exterior=OnsenStyle.Group(t,"外観表示",Vector3.zero);
            // Entrance offsets are compared as fractions of each half-extent. With width 3.4,
            // depth 2.4 and an entrance at (1, 0, -1.2), x gives 0.59 and z gives 1.0, so z wins
            // and the door goes on the back wall.
            var towardEntrance=Mathf.Abs(entrance.x)/(width*0.5f)>Mathf.Abs(entrance.z)/(depth*0.5f)?new Vector3(Mathf.Sign(entrance.x),0,0):new Vector3(0,0,Mathf.Sign(entrance.z));
            if(towardEntrance.sqrMagnitude<0.5f)towardEntrance=Vector3.back;
            Box(t,"切石の基礎",new Vector3(0,-0.025f,0),new Vector3(width+0.08f,0.26f,depth+0.08f),"Stone",Stone);
            Box(t,"店と浴場の床",new Vector3(0,0.13f,0),new Vector3(width,0.1f,depth),"Siding",Siding);
            // Manju shops get a narrower 0.88 doorway; other kinds get 1.30.
            Transform entranceSide=null;float entranceCenter=0f;float halfDoor=b.kind==BuildingKind.ManjuShop?0.44f:0.65f;
            foreach(var outward in new[]{Vector3.forward,Vector3.back,Vector3.left,Vector3.right})
            {
                var entranceSideThis=outward==towardEntrance;
                var length=outward.z!=0?width:depth;
                // Each wall group sits on the footprint edge along its outward axis; the entrance
                // wall is pulled inward by the style's recess to form a porch.
                var side=OnsenStyle.Group(facade,"規格をそろえた外壁",new Vector3(outward.x*(width*0.5f-(entranceSideThis?style.recess:0)),0,outward.z*(depth*0.5f-(entranceSideThis?style.recess:0))));
                void Panel(float a,float z2)
                {
                    // Fills the wall between local x positions a and z2 and skips slivers narrower
                    // than 3 cm; the door gap is left by calling it for each side of the doorway.
                    var span=z2-a;if(span<0.03f)return;var center=(a+z2)*0.5f;
                    var openDisplay=entranceSideThis&&style.openFront&&span>0.74f;
                    if(openDisplay)
                    {
                        // Open-front businesses show a sales room behind a low wall instead of a closed facade.
                        Box(side,"開いた売場の腰壁",new Vector3(center,0.38f,0),new Vector3(span,0.76f,0.12f),"PurposeWall"+b.kind,style.wall);
                        // The upper wall starts at 1.88, so an open front leaves a gap from 0.76
                        // to 1.88 for viewing the sales room.
                        Box(side,"売場の上壁",new Vector3(center,(height+1.88f)*0.5f,0),new Vector3(span,height-1.88f,0.12f),"PurposeWall"+b.kind,style.wall);
                    }
                    else Box(side,"業種に合わせた壁面",new Vector3(center,height*0.5f,0),new Vector3(span,height,0.12f),"PurposeWall"+b.kind,style.wall);
                    // Negative local z places trim outward, because the wall's local +z faces into
                    // the building.
                    Box(side,"街並みにそろえた腰板",new Vector3(center,0.46f,-0.07f),new Vector3(span,0.55f,0.055f),"Siding",Siding);
                    if(b.kind==BuildingKind.SaunaHouse)
                        // Heavy horizontal boards give steam rooms a different texture from the
                        // even panels used by retail/food businesses.
                        for(float y0=0.28f;y0<height-0.10f;y0+=0.22f)Box(side,"サウナ小屋の横板",new Vector3(center,y0,-0.075f),new Vector3(span,0.08f,0.09f),"Siding",Siding);
                    else for(float d=a+0.12f;d<z2-0.05f;d+=0.22f)Box(side,"腰板の目地",new Vector3(d,0.46f,-0.105f),new Vector3(0.012f,0.54f,0.012f),"Timber",Timber);
                    if(span>0.74f)
                    {
                        // Window width leaves 14 cm at each end and is capped: a 1.2 span gives
                        // 0.92.
                        var windowWidth=Mathf.Min(span-0.28f,bath?1.75f:1.48f);
                        if(!openDisplay)FacilityExteriorStyle.Window(side,center,windowWidth,entranceSideThis,b.kind);
                        if(entranceSideThis&&!bath)
                        {
                            Box(side,"店先の飾り棚",new Vector3(center,1.03f,-0.18f),new Vector3(windowWidth,0.07f,0.28f),"Siding",Siding);
                            if(FacilityCatalogue.IsNew(b.kind))
                            {
                                // New kinds get their own window display and return from Panel
                                // here, skipping the three default window items.
                                AdditionalFacilityArt.WindowDisplay(side,center,windowWidth,b.kind);return;
                            }
                            for(int i=0;i<3;i++)
                            {
                                // The three items sit at -25%, 0 and +25% of the window width
                                // around its center.
                                var x=center+(i-1)*windowWidth*0.25f;
                                if(tea)Round(side,"窓辺の茶器",PrimitiveType.Cylinder,new Vector3(x,1.14f,-0.19f),new Vector3(0.12f,0.075f,0.12f),"Ceramic",new Color(0.72f,0.72f,0.58f));
                                else Box(side,"店先に見える土産箱",new Vector3(x,1.17f,-0.19f),new Vector3(windowWidth*0.20f,0.21f,0.16f),"WindowGift"+i,i==0?Plum:i==1?PaperColor():Indigo);
                            }
                        }
                    }
                }
                // The rotation is set before the door position is computed, since that position
                // comes from mapping the entrance into this wall's local frame.
                side.localRotation=Quaternion.LookRotation(-outward);
                // The door center is clamped so the opening plus a 13 cm margin for posts stays on
                // the wall: with length 3.4 and half-door 0.65 it lies within ±0.92.
                var center=entranceSideThis?Mathf.Clamp((Quaternion.Inverse(side.localRotation)*(entrance-side.localPosition)).x,
                    -length*0.5f+halfDoor+0.13f,
                    length*0.5f-halfDoor-0.13f):0f;
                if(entranceSideThis)
                {
                    entranceSide=side;entranceCenter=center;
                    // Panels on both sides of the door plus the header above leave the opening
                    // itself without wall geometry.
                    Panel(-length*0.5f,center-halfDoor);Panel(center+halfDoor,length*0.5f);
                    Box(side,"入口の上壁",new Vector3(center,(height+1.88f)*0.5f,0),
                        new Vector3(halfDoor*2,height-1.88f,0.12f),"PurposeWall"+b.kind,style.wall);
                    // One exact local marker keeps the doorway position on the same side wall;
                    // the facility's use point is taken from it.
                    OnsenStyle.Group(t,"街施設の共通入口",side.localPosition+side.localRotation*new Vector3(center,0,0)).localRotation=side.localRotation;
                    foreach(var sign in new float[]{-1,1}){
                        // Posts sit just outside each door edge, and the open sliding lattice
                        // doors are left out for manju shops.
                        Box(side,"入口の太い柱",new Vector3(center+sign*(halfDoor+0.02f),0.99f,-0.035f),new Vector3(0.12f,1.98f,0.18f),"Timber",Timber);
                        if(b.kind!=BuildingKind.ManjuShop)Box(side,"開いた格子引戸",new Vector3(center+sign*0.55f,0.86f,0.05f),new Vector3(0.16f,1.48f,0.075f),"Siding",Siding);
                    }
                    Box(side,"通れる敷居",new Vector3(center,0.10f,-0.025f),new Vector3(halfDoor*2-0.08f,0.12f,0.24f),"Stone",Stone);
                    var accent=style.accent;
                    if(style.noren)Noren(side,new Vector3(center,1.86f,-0.14f),1.22f,accent);
                    if(bath&&style.noren){
                        var mon=OnsenStyle.Group(side,"暖簾の湯けむり紋",new Vector3(center,1.63f,-0.162f));
                        Box(mon,"湯船の紋",new Vector3(0,-0.06f,0),new Vector3(0.18f,0.025f,0.01f),"Linen",Paper);
                        for(int h=-1;h<=1;h++)Box(mon,"三本の湯気",new Vector3(h*0.055f,0.012f,0),new Vector3(0.018f,0.11f,0.01f),"Linen",Paper).transform.localRotation=Quaternion.Euler(0,0,-13);
                    }
                    // New kinds show their definition name, while older kinds get one of three
                    // fixed signs chosen by bath, tea house or shop.
                    var name=FacilityCatalogue.IsNew(b.kind)?StudyRules.Def(b.kind).name:bath?"湯処 山の湯":tea?"茶と甘味":"山里のおみやげ";
                    Sign(side,name,new Vector3(center,height-0.14f,-0.14f),Mathf.Min(2.05f,length-0.18f),accent,font);
                    // The lantern hangs 0.94 to the door's right, kept at least 22 cm from either
                    // wall end.
                    OnsenStyle.Lantern(side,new Vector3(Mathf.Clamp(center+0.94f,-length*0.5f+0.22f,length*0.5f-0.22f),1.63f,-0.12f),0.6f);
                    FacilityExteriorStyle.Front(side,center,length,height,b.kind,font);
                    Box(side,"軒下の踏み込み",new Vector3(0,0.12f,-0.14f),new Vector3(length-0.1f,0.08f,0.35f),"Stone",Stone);
                }
                else Panel(-length*0.5f,length*0.5f);
                foreach(var sign in new float[]{-1,1})Box(side,"外壁の柱",new Vector3(sign*(length*0.5f-0.06f),height*0.5f,-0.06f),new Vector3(0.12f,height,0.16f),"Timber",Timber);
                foreach(var y in new float[]{0.18f,0.78f,height-0.10f})
                {
                    // On the entrance wall, rails at or below 1.9 are split into two runs that
                    // stop at the door edges, and a run of zero length is skipped.
                    if(!entranceSideThis||y>1.9f) Box(side,"外壁の横架材",new Vector3(0,y,-0.075f),new Vector3(length,0.075f,0.16f),"Timber",Timber);
                    else foreach(var run in new[]{new Vector2(-length*0.5f,center-halfDoor),new Vector2(center+halfDoor,length*0.5f)}) if(run.y>run.x)Box(side,"入口を避けた横架材",new Vector3((run.x+run.y)*0.5f,y,-0.075f),new Vector3(run.y-run.x,0.075f,0.16f),"Timber",Timber);
                }
            }
            // The roof is 0.4 larger than the walls in each direction, giving a 20 cm overhang on
            // every side.
            FacilityExteriorStyle.Roof(exterior,width+0.4f,depth+0.4f,height+0.12f,b.kind,towardEntrance);
            if(FacilityCatalogue.IsNew(b.kind))AdditionalFacilityArt.RoofDetail(exterior,width,depth,height,b.kind);
            if(bath){
                // Saunas and private bathhouses get no raised steam vent; only the other bath
                // kinds do.
                if(b.kind!=BuildingKind.SaunaHouse&&b.kind!=BuildingKind.PrivateBathhouse){
                    // A higher steam opening marks the public bathing hall from the courtyard.
                    var steam=OnsenStyle.Group(exterior,"浴場を識別する湯気抜き",new Vector3(0,height+0.90f,0));
                    Box(steam,"湯気抜きの暗い開口",new Vector3(0,0.25f,0),new Vector3(1.95f,0.65f,0.94f),"Timber",Timber);
                    foreach(var side in new float[]{-1,1})for(int i=0;i<5;i++)Box(steam,"湯気抜きの羽目板",new Vector3(0,0.03f+i*0.12f,side*0.49f),new Vector3(1.91f,0.045f,0.035f),"Siding",Siding);
                    OnsenStyle.HipRoof(steam,2.18f,1.20f,0.64f,0.28f);
                }
                // Scenery and tubs/machines live in their own door-relative transform.
                var interiorRoot=OnsenStyle.Group(t,"入口の向きにそろえた温浴室",Vector3.zero);
                // Rotating the interior to face away from the entrance lets the interior code
                // treat the door wall as its front, so interior width is that wall's length.
                interiorRoot.localRotation=Quaternion.LookRotation(-towardEntrance);
                var interiorWidth=towardEntrance.z!=0?width:depth;
                var interiorDepth=towardEntrance.z!=0?depth:width;
                FacilityInteriorArt.CutawayRim(interiorRoot,interiorWidth,interiorDepth,entranceCenter,halfDoor);
                FacilityInteriorArt.Create(interiorRoot,interiorWidth,interiorDepth,b.kind);
                root.AddComponent<TownSteam>().Create(new Vector3(0,height+1.95f,0),0.42f);
            }
            else{
                var interiorRoot=OnsenStyle.Group(t,"入口の向きにそろえた店内",Vector3.zero);
                interiorRoot.localRotation=Quaternion.LookRotation(-towardEntrance);
                var interiorWidth=towardEntrance.z!=0?width:depth;
                var interiorDepth=towardEntrance.z!=0?depth:width;
                FacilityInteriorArt.CutawayRim(interiorRoot,interiorWidth,interiorDepth,entranceCenter,halfDoor);
                // These new catalogue kinds still use the full default interior; other new kinds
                // get a finished shell plus their own furnishings.
                var preserveOriginalArt=b.kind==BuildingKind.SobaShop||b.kind==BuildingKind.RamenShop||
                    b.kind==BuildingKind.CoffeeShop||b.kind==BuildingKind.Izakaya||b.kind==BuildingKind.SteamRestaurant;
                if(!FacilityCatalogue.IsNew(b.kind)||preserveOriginalArt)
                    FacilityInteriorArt.Create(interiorRoot,interiorWidth,interiorDepth,b.kind);
                else
                {
                    FacilityInteriorArt.FinishExisting(interiorRoot,interiorWidth,interiorDepth,b.kind);
                    AdditionalFacilityArt.Interior(interiorRoot,interiorWidth,interiorDepth,b.kind);
                }
                if(!FacilityCatalogue.IsNew(b.kind))
                {
                    // Relies on the loop having set the entrance wall; the display group sits 0.3
                    // inward from it.
                    var front=OnsenStyle.Group(entranceSide,tea?"甘味処の店先":"土産店の店先",new Vector3(0,0,0.3f));
                    // The planter goes to the side opposite the door, at 23% of the width, or 20%
                    // of the depth on side walls, then is kept 44 cm inside the interior width.
                    var x=entranceCenter>0?-width*0.23f:width*0.23f;
                    if(towardEntrance.z==0)x=Mathf.Sign(-entranceCenter)*depth*0.2f;
                    x=Mathf.Clamp(x,-interiorWidth*0.5f+0.44f,interiorWidth*0.5f-0.44f);
                    OnsenStyle.Planter(front,new Vector3(x,0.06f,0),0.72f);
                    if(tea)
                    {
                        Box(front,"赤い毛氈の腰掛け",new Vector3(x,0.48f,0.42f),new Vector3(0.88f,0.1f,0.38f),"BenchCloth",new Color(0.56f,0.24f,0.22f));
                        foreach(var leg in new float[]{-1,1})Box(front,"腰掛けの脚",new Vector3(x+leg*0.31f,0.26f,0.42f),new Vector3(0.075f,0.42f,0.27f),"Timber",Timber);
                    }
                }
            }
            if(!FacilityCatalogue.IsNew(b.kind))
            {
                // The door marker named here is the one created on the entrance wall; its local +z
                // faces inward.
                var raisedDoor=t.Find("街施設の共通入口");
                var visual=root.AddComponent<FacilityVisual>();
                // The use point is 0.65 inside the doorway and 0.22 up, measured in the marker's
                // rotated frame, and the look target is the building origin.
                visual.localUse=raisedDoor.localPosition+raisedDoor.localRotation*new Vector3(0,0.22f,0.65f);
                visual.localLook=Vector3.zero;
            }
            return root;
            }
        static Color PaperColor()=>new(0.8f,0.72f,0.51f);
    }
}
