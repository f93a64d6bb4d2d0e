/*
 * Builds the scenery for three facility kinds (radio telescope, airship port, dinosaur museum)
 * from primitives and hand-built meshes. Create sizes the footprint from StudyRules and picks the
 * footprint side nearest the entrance. It turns a "site" group so that its local -Z faces that
 * side, then lays the shared base, entrance pad and sign and sets the FacilityVisual use and look
 * points. It then hands the site-local width, depth and door X to one kind-specific builder.
 * Builders draw through helpers that forward to OnsenStyle with a color-derived material key, and
 * through a Geometry accumulator that MeshPart turns into a mesh object. Moving parts go to
 * OddFacilityMotion, and the museum replaces the use point that Create set.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
namespace DralaRo{ public static class OddFacilityArt{
 /// <summary>
 /// Shared palette; the Box, Round and Beam wrappers key their material as "Odd" plus the color's
 /// RGB hex, so parts of the same color get the same key.
 /// </summary>
 static readonly Color Linen=new Color(.91f,.89f,.79f),Metal=new Color(.36f,.43f,.44f),Paving=new Color(.65f,.64f,.55f),Mint=new Color(.42f,.62f,.56f),Copper=new Color(.57f,.34f,.23f),Bone=new Color(.84f,.8f,.64f);
 static Transform Group(Transform p,string n,Vector3 at)=>OnsenStyle.Group(p,n,at);
 static GameObject Box(Transform p,string n,Vector3 at,Vector3 size,Color c)=>OnsenStyle.Box(p,n,at,size,"Odd"+ColorUtility.ToHtmlStringRGB(c),c);
 static GameObject Round(Transform p,string n,PrimitiveType type,Vector3 at,Vector3 size,Color c)=>OnsenStyle.Round(p,n,type,at,size,"Odd"+ColorUtility.ToHtmlStringRGB(c),c);
 static void Beam(Transform p,string n,Vector3 a,Vector3 b,float width,Color color)=>OnsenStyle.Beam(p,n,a,b,width,width,"Odd"+ColorUtility.ToHtmlStringRGB(color),color);
 /// <summary>
 /// Lists the same three kinds Create dispatches on; Create throws ArgumentOutOfRangeException for
 /// any other kind.
 /// </summary>
 public static bool Supports(BuildingKind k)=>k==BuildingKind.RadioTelescope||k==BuildingKind.AirshipPort||k==BuildingKind.DinosaurMuseum;
 public static GameObject Create(Building b,Vector3 entrance,TMP_FontAsset font){
  var d=StudyRules.Def(b.kind);
  // Footprint in world units, inset by .3 so the base stays inside its cells; for example, 8 units
  // of cells gives w=7.7.
  float w=d.w*StudyRules.CellSize-.3f,dep=d.h*StudyRules.CellSize-.3f;
  var root=new GameObject(d.name);
  // Compares the entrance offset against each half-extent, so the side is chosen relative to the
  // footprint's shape. With w=8, dep=6 and entrance (3,0,2): 3/4=.75 beats 2/3≈.67, so the outward
  // direction is +X.
  Vector3 outward=Mathf.Abs(entrance.x)/(w*.5f)>Mathf.Abs(entrance.z)/(dep*.5f)?new Vector3(Mathf.Sign(entrance.x),0,0):new Vector3(0,0,Mathf.Sign(entrance.z));
  if(outward.sqrMagnitude<.1f)outward=Vector3.back;
  // LookRotation(-outward) points the site's forward away from the entrance, so everything drawn
  // at negative local Z faces the street.
  Transform site=Group(root.transform,"入口へ向けた変わり種の敷地",Vector3.zero);site.localRotation=Quaternion.LookRotation(-outward);
  float doorX,doorZ;bool turn=outward.x!=0;
  // A site turned to face ±X sees the footprint rotated a quarter turn, so width and depth swap.
  // From here on, w and dep are in the site's own frame, and that is what every builder receives.
  if(turn)(w,dep)=(dep,w);
  // Brings the entrance into the site frame and keeps its X at least .95 from each side, so the
  // 1.42-wide pad stays on the base. With w=7.7 the allowed range is ±2.9.
  doorX=Mathf.Clamp((Quaternion.Inverse(site.localRotation)*entrance).x,-w*.5f+.95f,w*.5f-.95f);
  Box(site,"敷地の切石基礎",new Vector3(0,-.035f,0),new Vector3(w,.18f,dep),OnsenStyle.Stone);
  Box(site,"歩ける見学広場",new Vector3(0,.075f,0),new Vector3(w-.12f,.05f,dep-.12f),Paving);
  // Door line sits just inside the front (street-side) edge of the base.
  doorZ=-dep*.5f+.13f;
  // Entrance marker at the given entrance point, turned the same way as the site so both share one
  // facing.
  Group(root.transform,"街施設の共通入口",entrance).localRotation=site.localRotation;
  Box(site,"隣の街路につながる入口",new Vector3(doorX,.12f,doorZ),new Vector3(1.42f,.045f,.52f),Linen);
  // The sign moves 1.02 toward the center from the door and .38 inward, which keeps the walkway
  // over the pad clear.
  var sign=Group(site,"通路を空けた案内板",new Vector3(doorX+(doorX>0?-1:1)*1.02f,0,doorZ+.38f));
  Box(sign,"案内板の脚",new Vector3(0,.52f,0),new Vector3(.12f,1.04f,.12f),OnsenStyle.Timber);
  if(font!=null)OnsenStyle.Sign(sign,d.name,new Vector3(0,1.1f,0),1.65f,OnsenStyle.Indigo,font);
  // The use point is one unit inside the door. It is rotated by the site rotation because the site
  // sits at the root origin, so site-local positions become root-local this way.
  root.AddComponent<FacilityVisual>().localUse=site.localRotation*new Vector3(doorX,.22f,doorZ+1);
  root.GetComponent<FacilityVisual>().localLook=site.localRotation*Vector3.up;
  // Each builder gets the swapped w and dep, the clamped door X and the font; it adds its own
  // parts under site.
  if(b.kind==BuildingKind.RadioTelescope)Telescope(root,site,w,dep,doorX,font);
  else if(b.kind==BuildingKind.AirshipPort)Airship(root,site,w,dep,doorX,font);
  else if(b.kind==BuildingKind.DinosaurMuseum)Museum(root,site,w,dep,doorX,font);
  else throw new ArgumentOutOfRangeException("kind");
  return root;
 }
 /// <summary>
 /// Bench top with two legs, .42 either side of center; "at" is the bench's ground point.
 /// </summary>
 static void Bench(Transform p,Vector3 at)
 {
  Box(p,"見学の長椅子",at+Vector3.up*.48f,new Vector3(1.15f,.12f,.42f),OnsenStyle.Siding);
  foreach(float x in new[]{-.42f,.42f})Box(p,"長椅子の脚",at+new Vector3(x,.28f,0),new Vector3(.1f,.42f,.29f),Metal);
 }
 static void Telescope(GameObject root,Transform site,float w,float d,float door,TMP_FontAsset font)
 {
  // The dish radius is 31.5% of the shorter side, and the whole antenna is nudged toward the back
  // by 8% of depth.
  float r=Mathf.Min(w,d)*.315f,y=d*.08f;
  Round(site,"アンテナの円形基礎",PrimitiveType.Cylinder,new Vector3(0,.28f,y),new Vector3(r*.95f,.18f,r*.95f),OnsenStyle.Stone);
  Transform pivot=Group(site,"電波望遠鏡の方位旋回台",new Vector3(0,.52f,y));
  Round(pivot,"方位軸の大型軸受",PrimitiveType.Cylinder,new Vector3(0,.19f,0),new Vector3(1.85f,.19f,1.85f),Metal);
  foreach(float x in new[]{-1f,1f}){
   Beam(pivot,"皿を受けるA型支持脚",new Vector3(x*1.22f,.28f,-.65f),new Vector3(x*.7f,2.45f,0),.28f,Linen);
   Beam(pivot,"皿を受ける後ろの支持脚",new Vector3(x*1.22f,.28f,.65f),new Vector3(x*.7f,2.45f,0),.28f,Linen);
   Round(pivot,"仰角軸の円い軸受",PrimitiveType.Sphere,new Vector3(x*.76f,2.43f,0),new Vector3(.42f,.45f,.45f),Metal);
  }
  // The dish is tilted 24 degrees about X, and the dish group is a child of the pivot, so it turns
  // with the azimuth turntable.
  Transform dish=Group(pivot,"凹面を持つ放物面アンテナ",new Vector3(0,2.48f,0));dish.localRotation=Quaternion.Euler(24,0,0);
  var front=new Geometry();var back=new Geometry();float depth=r*.28f;
  // Parabola point: height is depth*(rr/r)^2, so it is 0 at the center and equals depth at the
  // rim, where depth is 28% of the radius. Offset lowers the point along Y for the back skin and
  // ribs.
  Vector3 Point(float rr,float angle,float offset=0)=>new Vector3(Mathf.Cos(angle)*rr,depth*rr*rr/(r*r)+offset,Mathf.Sin(angle)*rr);
  // There are 7 rings by 36 angular steps. The back quads list their corners in the opposite
  // order, so their faces point the other way. The innermost ring starts at radius 0, so one
  // triangle of each center quad has zero area.
  for(int rr=0;rr<7;rr++)for(int a=0;a<36;a++){float r0=r*rr/7,r1=r*(rr+1)/7;float a0=a*Mathf.PI*2/36,a1=(a+1)*Mathf.PI*2/36;front.Quad(Point(r0,a0),Point(r0,a1),Point(r1,a1),Point(r1,a0));back.Quad(Point(r0,a0,-.075f),Point(r1,a0,-.075f),Point(r1,a1,-.075f),Point(r0,a1,-.075f));}
  MeshPart(dish,"中心が深く縁が高い受信反射面",front,Linen);
  MeshPart(dish,"アンテナ裏面の金属板",back,Metal);
  // The rim has 36 short beams. Every third step (12 spokes) gets 4 radial ribs .16 below the
  // surface. At steps 0, 9, 18 and 27, an arm runs from 84% of the radius up to the focal height
  // of depth+.37r.
  for(int a=0;a<36;a++){float a0=a*Mathf.PI*2/36,a1=(a+1)*Mathf.PI*2/36;Beam(dish,"円周につながる皿の縁",Point(r,a0),Point(r,a1),.085f,Linen);
   if(a%3==0)for(int rr=0;rr<4;rr++)Beam(dish,"裏面を支える放射状の肋材",Point(r*rr/4,a0,-.16f),Point(r*(rr+1)/4,a0,-.16f),.075f,Metal);
   if(a%9==0)Beam(dish,"焦点の受信器を支える四本腕",Point(r*.84f,a0),new Vector3(0,depth+r*.37f,0),.075f,Metal);
  }
  // The horn sits at depth+.35r, just below where the four arms meet, and the cap sits .33 above
  // it.
  Round(dish,"焦点にある受信ホーン",PrimitiveType.Cylinder,new Vector3(0,depth+r*.35f,0),new Vector3(.4f,.27f,.4f),OnsenStyle.Indigo);
  Round(dish,"受信器の白いキャップ",PrimitiveType.Sphere,new Vector3(0,depth+r*.35f+.33f,0),new Vector3(.28f,.16f,.28f),Linen);
  // The hut goes on the side opposite the door's X (a door at X≤0 puts it on the right), 1.65 in
  // from that edge.
  float side=door>0?-1:1;Transform hut=Group(site,"電波観測の制御室",new Vector3(side*(w*.5f-1.65f),0,d*.3f));
  ControlHut(hut,2.55f,1.9f,"観測室",font);
  for(int i=-1;i<=1;i++)Box(hut,"制御室の計器ラック",new Vector3(i*.57f,.76f,.4f),new Vector3(.43f,.98f,.31f),Metal);
  Bench(site,new Vector3(side*(w*.5f-1.35f),.02f,-d*.27f));
  // Only the pivot is handed to the motion component; the dish, supports and feed are all children
  // of it.
  root.AddComponent<OddFacilityMotion>().InitializeTelescope(pivot);
 }
 /// <summary>
 /// A small hut of width w and depth d, with its origin on the floor center. Walls and the sign go
 /// under "ext", and the roof goes under a separate "visual" group.
 /// </summary>
 static void ControlHut(Transform p,float w,float d,string title,TMP_FontAsset font)
 {
  Box(p,"管理小屋の床",new Vector3(0,.15f,0),new Vector3(w,.12f,d),OnsenStyle.Siding);
  Transform ext=Group(p,"外観の壁",Vector3.zero),visual=Group(p,"外観表示",Vector3.zero);
  Box(ext,"小屋の後壁",new Vector3(0,1.02f,d*.5f),new Vector3(w,1.8f,.12f),OnsenStyle.Plaster);
  foreach(float x in new[]{-1f,1f})Box(ext,"小屋の側壁",new Vector3(x*w*.5f,1.02f,0),new Vector3(.12f,1.8f,d),OnsenStyle.Plaster);
  // The front wall is split in two. Each piece is w*.5-.46 wide and centered at ±(w*.25+.23), so
  // its inner edge lands at ±.46. This leaves a .92-wide doorway under the .95 lintel.
  foreach(float x in new[]{-1f,1f})Box(ext,"小屋の正面の開口脇",new Vector3(x*(w*.25f+.23f),1.02f,-d*.5f),new Vector3(w*.5f-.46f,1.8f,.12f),OnsenStyle.Plaster);
  Box(ext,"入口の上枠",new Vector3(0,1.87f,-d*.5f),new Vector3(.95f,.23f,.16f),Metal);
  Box(visual,"小屋の片流れ屋根",new Vector3(0,2.02f,0),new Vector3(w+.12f,.14f,d+.12f),OnsenStyle.Indigo);
  if(font!=null)OnsenStyle.Sign(ext,title,new Vector3(0,1.68f,-d*.5f-.08f),1.15f,OnsenStyle.Indigo,font);
  Box(p,"小屋の作業卓",new Vector3(0,.72f,.38f),new Vector3(w-.35f,.12f,.5f),OnsenStyle.Siding);
  Box(p,"卓上モニター",new Vector3(0,1.02f,.35f),new Vector3(.48f,.38f,.1f),Metal);
  Box(p,"モニターの表示面",new Vector3(0,1.03f,.29f),new Vector3(.38f,.27f,.012f),Mint);
 }
 static void Airship(GameObject root,Transform site,float w,float d,float door,TMP_FontAsset font)
 {
  // The hull length is 76% of the site width, and the tail fins, rope anchor and hull all scale
  // from it.
  float length=w*.76f;
  // Eight ground stripes spaced .76 apart and centered on X=0: (i-3.5)*.76 spans -2.66 to 2.66.
  for(int i=0;i<8;i++)Box(site,"係留場の白い誘導線",new Vector3((i-3.5f)*.76f,.11f,d*.07f),new Vector3(.45f,.012f,.1f),Linen);
  Transform tower=Group(site,"飛行船の係留塔",new Vector3(w*.29f,0,d*.07f));
  // The four legs lean in from ±.43 at the ground to ±.15 at the 4.1 top.
  foreach(float x in new[]{-.43f,.43f})foreach(float z in new[]{-.43f,.43f})Beam(tower,"係留塔の四本脚",new Vector3(x,.15f,z),new Vector3(x*.35f,4.1f,z*.35f),.13f,Metal);
  for(int h=0;h<4;h++)foreach(float z in new[]{-.43f,.43f}){float y=.25f+h*.9f;Beam(tower,"係留塔の筋交い",new Vector3(-.4f,y,z),new Vector3(.4f,y+.85f,z),.065f,Metal);Beam(tower,"係留塔の逆筋交い",new Vector3(.4f,y,z),new Vector3(-.4f,y+.85f,z),.065f,Metal);}
  Round(tower,"係留頭の丸い受け",PrimitiveType.Sphere,new Vector3(0,4.13f,0),new Vector3(.45f,.32f,.45f),Copper);
  Transform ship=Group(site,"浮遊する遊覧飛行船",new Vector3(0,5.42f,d*.07f));
  // Ring 0..18 runs nose to tail along X, and side 0..20 goes around the hull. The taper is
  // sin(πz)^.72, which is 0 at both ends and 1 at mid-length. The cross-section is an ellipse, 1.3
  // tall by 1.42 wide; at ring 9 and side 0, the point is (0,0,1.42).
  Vector3 Hull(int ring,int side)
  {
   float z=ring/18f,x=side*Mathf.PI*2/20f;
   float taper=Mathf.Pow(Mathf.Max(0,Mathf.Sin(z*Mathf.PI)),.72f);
   return new Vector3((z-.5f)*length,Mathf.Sin(x)*1.3f*taper,Mathf.Cos(x)*1.42f*taper);
  }
  var hull=new Geometry();var stripe=new Geometry();
  // s%10<2 picks sides 0, 1, 10 and 11, which are two opposite two-panel bands. All other panels
  // go to the main hull mesh.
  for(int r=0;r<18;r++)for(int s=0;s<20;s++)(s%10<2?stripe:hull).Quad(Hull(r,s),Hull(r+1,s),Hull(r+1,s+1),Hull(r,s+1));
  MeshPart(ship,"多角形の長いガス嚢",hull,Linen);
  MeshPart(ship,"ガス嚢の縦の緑帯",stripe,Mint);
  // The four fins are spaced 90 degrees apart around the X axis, and each is two triangles near
  // the tail. They are single sheets, so they are built double-sided to be visible from both
  // faces.
  for(int i=0;i<4;i++){float angle=i*Mathf.PI/2;Vector3 side=new Vector3(0,Mathf.Sin(angle),Mathf.Cos(angle));var fin=new Geometry();Vector3 finRoot=new Vector3(-length*.33f,0,0);fin.Triangle(finRoot,new Vector3(-length*.48f,0,0)+side*.43f,new Vector3(-length*.45f,0,0)+side*2f);fin.Triangle(finRoot,new Vector3(-length*.45f,0,0)+side*2f,new Vector3(-length*.25f,0,0)+side*.77f);MeshPart(ship,"十字に広がる尾翼",fin,OnsenStyle.Indigo,true);}
  foreach(float z in new[]{-.65f,.65f})foreach(float x in new[]{-.36f,.36f})Beam(ship,"ゴンドラの吊り支柱",new Vector3(z,-.85f,x),new Vector3(z,-1.77f,x),.065f,Metal);
  Box(ship,"遊覧客のゴンドラ",new Vector3(0,-1.89f,0),new Vector3(2.0f,.56f,.94f),Mint);
  Box(ship,"ゴンドラの屋根",new Vector3(0,-1.57f,0),new Vector3(2.16f,.12f,1.04f),OnsenStyle.Indigo);
  // Three windows on each long side of the gondola, .55 apart.
  foreach(float x in new[]{-.48f,.48f})for(int i=-1;i<=1;i++)Box(ship,"ゴンドラの窓",new Vector3(i*.55f,-1.85f,x),new Vector3(.43f,.27f,.025f),OnsenStyle.Glass);
  var propellers=new List<Transform>();
  // Propellers hang on opposite sides, and each is joined to the gondola centerline by an arm from
  // z*.5 to z.
  foreach(float z in new[]{-.79f,.79f})
  {
   Transform prop=Group(ship,"飛行船の推進プロペラ",new Vector3(.62f,-1.93f,z));
   Round(prop,"プロペラの軸",PrimitiveType.Sphere,Vector3.zero,Vector3.one*.16f,Metal);
   Box(prop,"プロペラの羽根",Vector3.zero,new Vector3(.07f,.73f,.06f),Copper);
   propellers.Add(prop);
   Beam(ship,"エンジンの支持腕",new Vector3(.62f,-1.93f,z*.5f),new Vector3(.62f,-1.93f,z),.085f,Metal);
  }
  // The booking hut goes on the side opposite the door's X, and the bench goes on the door side.
  float side2=door>0?-1:1;
  Transform office=Group(site,"遊覧搭乗の受付小屋",new Vector3(side2*(w*.5f-1.7f),0,-d*.22f));
  ControlHut(office,2.7f,2.25f,"遊覧受付",font);
  Bench(site,new Vector3(-side2*w*.26f,.02f,-d*.27f));
  Box(site,"荷物置き場の木箱",new Vector3(w*.33f,.4f,d*.3f),new Vector3(.85f,.65f,.77f),OnsenStyle.Siding);
  Box(site,"係留作業の木箱",new Vector3(w*.25f,.32f,d*.32f),new Vector3(.6f,.48f,.6f),OnsenStyle.Siding);
  // A unit-length box along Z placed at the ship's origin; it has no length or direction of its
  // own until OddFacilityMotion moves it.
  Transform rope=Box(ship,"船首と係留塔をつなぐ索",Vector3.zero,new Vector3(.045f,.045f,1),Metal).transform;
  // The tower-head point is the tower position plus the 4.13 height of its sphere. The bow point
  // is 47% of the hull length forward, near the tip, whose taper reaches zero at 50%.
  root.AddComponent<OddFacilityMotion>().InitializeAirship(ship,propellers.ToArray(),rope,new Vector3(w*.29f,4.13f,d*.07f),new Vector3(length*.47f,-.04f,0));
 }
 static void Museum(GameObject root,Transform site,float w,float d,float door,TMP_FontAsset font)
 {
  // The hall is .9 narrower than the site and 63% of its depth, and it is pushed back by 15% of
  // depth. frontZ is its street-side wall line.
  float hallW=w-.9f,hallD=d*.63f,z0=d*.15f,frontZ=z0-hallD*.5f;
  // The doorway is centered on the door X, kept 1.05 from each hall side so the 1.5-wide gap and
  // the 1.6 lintel fit inside the front.
  float open=Mathf.Clamp(door,-hallW*.5f+1.05f,hallW*.5f-1.05f);
  Transform ext=Group(site,"外観の壁",Vector3.zero),visual=Group(site,"外観表示",Vector3.zero);
  Box(site,"博物館の展示床",new Vector3(0,.15f,z0),new Vector3(hallW,.1f,hallD),Linen);
  Box(ext,"博物館の後壁",new Vector3(0,1.30f,z0+hallD*.5f),new Vector3(hallW,2.35f,.16f),OnsenStyle.Plaster);
  foreach(float x in new[]{-1f,1f}){Box(ext,"博物館の側壁",new Vector3(x*hallW*.5f,1.3f,z0),new Vector3(.16f,2.35f,hallD),OnsenStyle.Plaster);Box(ext,"展示館の側面窓",new Vector3(x*(hallW*.5f+.085f),1.42f,z0),new Vector3(.018f,.85f,hallD*.54f),OnsenStyle.Glass);}
  // These are the front-wall spans on either side of the 1.5 gap. A span under .03 is skipped, and
  // a span gets a window only if it is wider than .62, leaving .12 of wall at each end.
  foreach(var span in new[]{new Vector2(-hallW*.5f,open-.75f),new Vector2(open+.75f,hallW*.5f)})
  {
   float segW=span.y-span.x;
   if(segW<.03f)continue;
   float segX=(span.x+span.y)*.5f;
   Box(ext,"入口を避けた博物館の正面",new Vector3(segX,1.25f,frontZ),new Vector3(segW,2.25f,.14f),Copper);
   if(segW>.62f)Box(ext,"展示室が見える大きな窓",new Vector3(segX,1.32f,frontZ-.08f),new Vector3(segW-.24f,1.27f,.028f),OnsenStyle.Glass);
  }
  Box(ext,"博物館入口の上枠",new Vector3(open,2.32f,frontZ),new Vector3(1.6f,.22f,.23f),Metal);
  Box(ext,"博物館の入口庇",new Vector3(open,2.48f,frontZ-.39f),new Vector3(2.03f,.13f,.94f),OnsenStyle.Indigo);
  if(font!=null)OnsenStyle.Sign(ext,"山里恐竜博物館",new Vector3(open,2.65f,frontZ-.36f),2.33f,OnsenStyle.Indigo,font);
  var roof=new Geometry();
  // Half-ellipse of the roof, .12 wider than the hall on each side and 1.53 high above 2.46. The
  // 18 quads cover angles 0 to π, and the roof runs .12 past the front and back walls.
  Vector3 Arc(float angle,float z)=>new Vector3(Mathf.Cos(angle)*(hallW*.5f+.12f),2.46f+Mathf.Sin(angle)*1.53f,z);
  for(int i=0;i<18;i++)roof.Quad(Arc(i*Mathf.PI/18,z0-hallD*.5f-.12f),Arc(i*Mathf.PI/18,z0+hallD*.5f+.12f),Arc((i+1)*Mathf.PI/18,z0+hallD*.5f+.12f),Arc((i+1)*Mathf.PI/18,z0-hallD*.5f-.12f));
  MeshPart(visual,"横長のアーチ屋根",roof,OnsenStyle.Indigo,true);
  var ends=new Geometry();
  foreach(float s in new[]{-1f,1f})
  {
   // Each end cap is a fan of 18 triangles from the arch's base center, placed .1 beyond the front
   // or back wall.
   float z=z0+s*(hallD*.5f+.1f);
   for(int i=0;i<18;i++)
   {
    Vector3 a=new Vector3(0,2.46f,z),b=new Vector3(Mathf.Cos(i*Mathf.PI/18)*(hallW*.5f+.11f),2.46f+Mathf.Sin(i*Mathf.PI/18)*1.52f,z),c=new Vector3(Mathf.Cos((i+1)*Mathf.PI/18)*(hallW*.5f+.11f),2.46f+Mathf.Sin((i+1)*Mathf.PI/18)*1.52f,z);
    ends.Triangle(a,b,c);
   }
   Box(visual,"端壁と正面壁をつなぐ無目",new Vector3(0,2.4f,z),new Vector3(hallW+.22f,.15f,.09f),OnsenStyle.Plaster);
  }
  MeshPart(visual,"アーチ屋根の閉じた前後端面",ends,OnsenStyle.Plaster,true);
  for(int rib=0;rib<7;rib++)
  {
   // Seven ribs with offsets from -3 to 3 times hallD/6, so the outer ribs sit exactly on the
   // front and back walls.
   float z=z0+(rib-3)*(hallD/6);
   for(int seg=0;seg<12;seg++){float a0=seg*Mathf.PI/12,a1=(seg+1)*Mathf.PI/12;Beam(visual,"アーチ屋根の曲線リブ",new Vector3(Mathf.Cos(a0)*(hallW*.5f+.14f),2.48f+Mathf.Sin(a0)*1.55f,z),new Vector3(Mathf.Cos(a1)*(hallW*.5f+.14f),2.48f+Mathf.Sin(a1)*1.55f,z),.065f,Metal);}
  }
  Transform exhibit=Group(site,"恐竜と化石の展示室",Vector3.zero);
  // The exhibit group is tagged as a museum interior and carries the site-local width and depth.
  exhibit.gameObject.AddComponent<InnInteriorRoot>().kind=BuildingKind.DinosaurMuseum;
  exhibit.GetComponent<InnInteriorRoot>().width=w;exhibit.GetComponent<InnInteriorRoot>().depth=d;
  Dinosaur(Group(exhibit,"展示台の大型恐竜骨格",new Vector3(0,.16f,z0+.25f)),true,1f);
  Box(exhibit,"恐竜骨格の低い展示台",new Vector3(0,.28f,z0+.25f),new Vector3(5.6f,.24f,2.2f),OnsenStyle.Stone);
  for(int i=0;i<3;i++)
  {
   Transform sample=Group(exhibit,"化石のガラスケース",new Vector3((i-1)*1.6f,.18f,z0+hallD*.5f-.6f));
   Box(sample,"展示ケースの木製台",new Vector3(0,.46f,0),new Vector3(1.1f,.65f,.65f),OnsenStyle.Siding);
   Box(sample,"化石の明るい台紙",new Vector3(0,.81f,0),new Vector3(.92f,.045f,.53f),Linen);
   for(int f=0;f<4;f++)Round(sample,"古生物の化石",PrimitiveType.Sphere,new Vector3((f-1.5f)*.18f,.87f,0),new Vector3(.22f,.1f,.2f),Bone);
   foreach(float x in new[]{-.53f,.53f})Box(sample,"ガラスケースの縁",new Vector3(x,1.01f,0),new Vector3(.025f,.35f,.61f),Metal);
  }
  Box(exhibit,"博物館の受付カウンター",new Vector3(hallW*.36f,.63f,frontZ+.9f),new Vector3(1.4f,.88f,.7f),OnsenStyle.Siding);
  float side=door>0?-1:1;
  Transform statue=Group(site,"入口広場の恐竜像",new Vector3(side*w*.28f,.2f,-d*.3f));
  statue.localRotation=Quaternion.Euler(0,side*17,0);
  Dinosaur(statue,false,.58f);
  Box(site,"恐竜像の台座",new Vector3(side*w*.28f,.2f,-d*.3f),new Vector3(3.4f,.28f,1.58f),OnsenStyle.Stone);
  // Two rest spots sit .77 inside each side wall and face the hall center. A third sits just
  // inside the front and faces +Z into the hall.
  foreach(float x in new[]{-1f,1f})InnActivityPoint.Add(exhibit,new Vector3(x*(hallW*.5f-.77f),.22f,z0),new Vector3(-x,0,0),GuestPose.Rest);
  InnActivityPoint.Add(exhibit,new Vector3(0,.22f,frontZ+.45f),Vector3.forward,GuestPose.Rest);
  // Replaces the use point Create set: it becomes the museum doorway, and the look target becomes
  // the hall center.
  var useZone=root.GetComponent<FacilityVisual>();
  useZone.localUse=site.localRotation*new Vector3(open,.22f,frontZ+.42f);
  useZone.localLook=site.localRotation*new Vector3(0,1,z0);
 }
 /// <summary>
 /// A two-legged figure facing +X. As a skeleton it uses thin bone-colored beams plus ribs and
 /// vertebrae; as a statue it uses thicker mint beams plus body and chest ellipsoids and stops
 /// before the ribs.
 /// </summary>
 static void Dinosaur(Transform parent,bool skeleton,float scale)
 {
  Transform body=Group(parent,skeleton?"二脚恐竜の組立骨格":"二脚恐竜のブロンズ像",Vector3.zero);
  body.localScale=Vector3.one*scale;
  var color=skeleton?Bone:Mint;
  Vector3 tailIn=new Vector3(-.25f,1.5f,0),chestIn=new Vector3(.8f,1.65f,0),neckIn=new Vector3(1.35f,2.08f,0),skull=new Vector3(1.86f,2.22f,0);
  if(!skeleton)
  {
   Round(body,"恐竜の胴",PrimitiveType.Sphere,new Vector3(.12f,1.53f,0),new Vector3(2.04f,.92f,.8f),color).transform.localRotation=Quaternion.Euler(0,0,12);
   Round(body,"恐竜の胸",PrimitiveType.Sphere,chestIn,new Vector3(.85f,1.05f,.72f),color);
  }
  Beam(body,"背骨",tailIn,chestIn,skeleton?.13f:.32f,color);
  Beam(body,"首の上がり",chestIn,neckIn,skeleton?.14f:.34f,color);
  Beam(body,"頭につながる頸骨",neckIn,skull,skeleton?.12f:.3f,color);
  var previous=tailIn;
  // Five tail segments run back from the hip, with a slight sideways wave. Each is 16% thinner
  // than the one before, so the last skeleton segment is .13*.36≈.047 wide.
  for(int i=0;i<5;i++){var next=new Vector3(-.7f-i*.56f,1.52f+i*.06f,Mathf.Sin(i*.45f)*.07f);Beam(body,"先細りの長い尾",previous,next,(skeleton?.13f:.35f)*(1-i*.16f),color);previous=next;}
  foreach(float s in new[]{-1f,1f})
  {
   var hip=new Vector3(-.04f,.83f,s*.4f);var foot=new Vector3(-.5f,.29f,s*.47f);
   Beam(body,"太腿",tailIn+Vector3.forward*s*.28f,hip,skeleton?.17f:.36f,color);
   Beam(body,"後ろに折れた脛",hip,foot,skeleton?.13f:.23f,color);
   // Three toes fan out .12 apart in Z from each foot toward a common forward point.
   for(int i=0;i<3;i++)Beam(body,"前を向く三本の趾",foot,new Vector3(.08f,.2f,s*.47f+(i-1)*.12f),skeleton?.055f:.085f,color);
   var arm=chestIn+new Vector3(.03f,-.52f,s*.49f);
   Beam(body,"短い前腕",chestIn+Vector3.forward*s*.28f,arm,skeleton?.06f:.14f,color);
   Beam(body,"二脚恐竜の小さな手",arm,arm+new Vector3(.3f,.03f,0),skeleton?.055f:.095f,color);
  }
  Box(body,"前へ長い恐竜の頭蓋",skull+new Vector3(.27f,.05f,0),new Vector3(1.06f,.38f,.54f),color);
  Box(body,"開いた恐竜の下顎",skull+new Vector3(.26f,-.25f,0),new Vector3(1.04f,.13f,.46f),color);
  foreach(float s in new[]{-1f,1f}){
   Round(body,"恐竜の眼窩",PrimitiveType.Sphere,skull+new Vector3(.03f,.09f,s*.275f),new Vector3(.13f,.13f,.028f),OnsenStyle.Timber);
   for(int i=0;i<6;i++)Box(body,"顎に並ぶ小さな歯",skull+new Vector3(-.13f+i*.15f,-.16f,s*.2f),new Vector3(.055f,.11f,.055f),skeleton?Bone:Linen);
  }
  if(!skeleton)return;
  // Eight rib rings run from X=-.51 to .82 and rise slightly toward the chest. Each ring is an
  // 8-beam ellipse with a vertebra at its top.
  for(int i=0;i<8;i++){float x=-.51f+i*.19f;float y=1.51f+(i/7f)*.17f;for(int s=0;s<8;s++){float a0=s*Mathf.PI*2/8,a1=(s+1)*Mathf.PI*2/8;Beam(body,"胴を囲む肋骨",new Vector3(x,y+Mathf.Cos(a0)*.45f,Mathf.Sin(a0)*.54f),new Vector3(x,y+Mathf.Cos(a1)*.45f,Mathf.Sin(a1)*.54f),.055f,color);}Round(body,"背骨の椎骨",PrimitiveType.Sphere,new Vector3(x,y+.45f,0),new Vector3(.18f,.19f,.19f),color);}
 }
 /// <summary>
 /// Builds the mesh and places it under p without changing its local transform. The material key is
 /// "OnsenOdd" plus the hex, which differs from the "Odd" keys the primitive wrappers use.
 /// InnMeshOwner keeps a reference to the generated mesh.
 /// </summary>
 static void MeshPart(Transform p,string name,Geometry geometry,Color color,bool doubleSided=false){var mesh=geometry.Build(name,doubleSided);var o=new GameObject(name,typeof(MeshFilter),typeof(MeshRenderer),typeof(InnMeshOwner));o.transform.SetParent(p,false);o.GetComponent<MeshFilter>().sharedMesh=mesh;o.GetComponent<MeshRenderer>().sharedMaterial=MountainInn.InnArt.Mat("OnsenOdd"+ColorUtility.ToHtmlStringRGB(color),color);o.GetComponent<InnMeshOwner>().mesh=mesh;}
 /// <summary>
 /// Every triangle gets its own three vertices, so RecalculateNormals gives flat per-face shading.
 /// Quad splits as (a,b,c) and (a,c,d). When double-sided, Build copies all vertices and adds each
 /// triangle again with reversed winding, so it faces the other way.
 /// </summary>
 sealed class Geometry{List<Vector3> v=new List<Vector3>();List<int> t=new List<int>();public void Triangle(Vector3 a,Vector3 b,Vector3 c){int i=v.Count;v.AddRange(new[]{a,b,c});t.AddRange(new[]{i,i+1,i+2});} public void Quad(Vector3 a,Vector3 b,Vector3 c,Vector3 d){Triangle(a,b,c);Triangle(a,c,d);} public Mesh Build(string name,bool doubleSided){if(doubleSided){int count=t.Count,offset=v.Count;v.AddRange(v.ToArray());for(int i=0;i<count;i+=3){t.Add(offset+t[i+2]);t.Add(offset+t[i+1]);t.Add(offset+t[i]);}}var mesh=new Mesh{name=name};mesh.SetVertices(v);mesh.SetTriangles(t,0);mesh.RecalculateNormals();mesh.RecalculateBounds();return mesh;}}
}}
