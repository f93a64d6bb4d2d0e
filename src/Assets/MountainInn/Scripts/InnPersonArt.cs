/*
 * Builds the meshes for the inn's figures in code and spawns objects that show them, and defines
 * the per-guest simulation record. Most shapes are lofted: BuildRings turns a list of rings into
 * 16-sided cross-sections, stitches neighbouring rings together and caps both ends. Finish uploads
 * the vertex and triangle lists and recomputes normals and bounds. The facial features, sandal
 * strap, collar and glasses are instead built from hand-placed quads. Each mesh is built on first
 * read of its property and cached, and Part attaches a cached mesh under a parent with a material
 * from InnArt.Mat. Guest holds one guest's phase, waits and path, and Status turns them into a
 * label.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MountainInn
{
    public static class InnPersonArt
    {
        /// <summary>
        /// Each cache stays null until its property is first read. Unity's bool test on Object also
        /// treats a destroyed mesh as missing, so it is rebuilt.
        /// </summary>
        static Mesh robe, sleeve, belt, face, hair, sandal, apron, collar, bob, glasses, features, thong, leg;
        /// <summary>
        /// Each ring is (height, half-width, half-depth). The float is the roundness exponent:
        /// values below 1 push the section towards a square. At 45° with .74, the corner moves from
        /// .707 to about .774 of the half-extent.
        /// </summary>
        public static Mesh Robe => robe ? robe : robe=Loft("浴衣の身頃",.74f,new Vector3(-1,.52f,.54f),new Vector3(-.86f,.52f,.54f),new Vector3(-.27f,.445f,.48f),new Vector3(.04f,.44f,.45f),new Vector3(.63f,.54f,.52f),new Vector3(.76f,.51f,.47f),new Vector3(.94f,.27f,.3f));
        public static Mesh Sleeve => sleeve ? sleeve : sleeve=Loft("袂",.67f,new Vector3(-.74f,.54f,.54f),new Vector3(-.61f,.56f,.55f),new Vector3(.23f,.49f,.46f),new Vector3(.69f,.46f,.44f),new Vector3(.89f,.28f,.28f));
        public static Mesh Belt => belt ? belt : belt=Loft("胴に沿う帯",.77f,new Vector3(-.5f,.505f,.505f),new Vector3(-.4f,.515f,.52f),new Vector3(.42f,.5f,.5f),new Vector3(.5f,.48f,.49f));
        public static Mesh Face => face ? face : face=Loft("頬と顎",1f,new Vector3(-.49f,.16f,.22f),new Vector3(-.39f,.32f,.34f),new Vector3(-.14f,.48f,.47f),new Vector3(.12f,.5f,.5f),new Vector3(.31f,.45f,.46f),new Vector3(.48f,.28f,.3f));
        /// <summary>
        /// Passes true for the hairline flag, which bends the heights of the first two rings into a
        /// shaped edge.
        /// </summary>
        public static Mesh Hair => hair ? hair : hair=BuildRings("生え際と襟足",1f,true,new Vector3(-.44f,.5f,.5f),new Vector3(-.28f,.515f,.52f),new Vector3(.18f,.48f,.49f),new Vector3(.4f,.34f,.37f),new Vector3(.49f,.14f,.17f));
        public static Mesh Bob => bob ? bob : bob=Loft("丸く収めた後ろ髪",.9f,new Vector3(-.49f,.45f,.38f),new Vector3(-.39f,.5f,.48f),new Vector3(.18f,.49f,.5f),new Vector3(.46f,.35f,.4f));
        public static Mesh Sandal => sandal ? sandal : sandal=Loft("丸い爪先の草履",.72f,new Vector3(-.5f,.45f,.47f),new Vector3(-.3f,.5f,.5f),new Vector3(.29f,.5f,.5f),new Vector3(.48f,.44f,.46f));
        public static Mesh Apron => apron ? apron : apron=Loft("台形の前掛け",.58f,new Vector3(-.5f,.51f,.35f),new Vector3(-.45f,.53f,.41f),new Vector3(.32f,.46f,.47f),new Vector3(.5f,.44f,.44f));
        public static Mesh Leg => leg ? leg : leg=Loft("足首にすぼまる裾",.7f,new Vector3(-.5f,.44f,.43f),new Vector3(-.32f,.53f,.51f),new Vector3(.12f,.61f,.57f),new Vector3(.5f,.57f,.52f));
        /// <summary>
        /// Builds one quad per eyebrow, mirrored at x=±.061, and one quad for the mouth. All
        /// positions are fixed model-space coordinates.
        /// </summary>
        public static Mesh Features { get { if(features) return features; var v=new List<Vector3>();var t=new List<int>();for(int side=-1;side<=1;side+=2){int i=v.Count;float x=side*.061f;v.Add(new Vector3(x-.024f,1.054f,.147f));v.Add(new Vector3(x+.023f,1.054f,.147f));v.Add(new Vector3(x+.018f,1.063f,.147f));v.Add(new Vector3(x-.018f,1.064f,.147f));t.AddRange(new[]{i,i+1,i+2,i,i+2,i+3});}int m=v.Count;v.Add(new Vector3(-.028f,.970f,.139f));v.Add(new Vector3(.005f,.965f,.146f));v.Add(new Vector3(.030f,.973f,.139f));v.Add(new Vector3(.005f,.974f,.146f));t.AddRange(new[]{m+0,m+1,m+3,m+1,m+2,m+3});return features=Finish("眉と口元",v,t);} }
        /// <summary>
        /// Builds the same six-vertex strap on each side. The index loop is reversed for the right
        /// side so the mirrored triangles keep outward-facing winding.
        /// </summary>
        public static Mesh Thong { get { if(thong) return thong;var v=new List<Vector3>();var t=new List<int>();for(int side=-1;side<=1;side+=2){int i=v.Count;v.Add(new Vector3(side*.35f,.73f,-.13f));v.Add(new Vector3(side*.37f,.76f,-.018f));v.Add(new Vector3(side*.18f,1f,.084f));v.Add(new Vector3(side*.185f,.97f,.18f));v.Add(new Vector3(0,.88f,.263f));v.Add(new Vector3(0,.75f,.337f));int[]loop={0,1,2,1,3,2,2,3,4,3,5,4};if(side>0)Array.Reverse(loop);foreach(int index in loop)t.Add(i+index);}return thong=Finish("草履の鼻緒",v,t);} }
        /// <summary>
        /// Strip makes a ribbon of the given width along X through the listed centres. Each centre
        /// adds two vertices and each segment adds two triangles. The two strips form the
        /// overlapping collar edges.
        /// </summary>
        public static Mesh Collar { get { if(collar) return collar;var v=new List<Vector3>();var t=new List<int>(); void Strip(float width,params Vector3[]c){int s=v.Count;for(int i=0;i<c.Length;i++){v.Add(c[i]-Vector3.right*width*.5f);v.Add(c[i]+Vector3.right*width*.5f);if(i>0){int k=s+(i-1)*2;t.AddRange(new[]{k,k+2,k+1,k+1,k+2,k+3});}}} Strip(.042f,new Vector3(-.059f,.877f,.078f),new Vector3(-.060f,.844f,.126f),new Vector3(-.037f,.802f,.150f),new Vector3(.012f,.745f,.153f));Strip(.048f,new Vector3(.058f,.879f,.080f),new Vector3(.061f,.844f,.129f),new Vector3(.045f,.803f,.153f),new Vector3(-.010f,.740f,.158f),new Vector3(-.075f,.644f,.144f));return collar=Finish("重ねた半襟",v,t);} }
        /// <summary>
        /// Each lens is a 12-segment band between an outer ellipse (.046×.031) and an inner one
        /// (.038×.025). z is pulled back by .19·|x| to follow the face. A final quad forms the
        /// bridge between the lenses.
        /// </summary>
        public static Mesh Glasses { get { if(glasses) return glasses;var v=new List<Vector3>();var t=new List<int>();foreach(int side in new[]{-1,1}){int start=v.Count;for(int i=0;i<12;i++){float angle=i*Mathf.PI*2/12;for(int ring=0;ring<2;ring++){float x=side*.060f+Mathf.Cos(angle)*(.046f-ring*.008f);v.Add(new Vector3(x,1.024f+Mathf.Sin(angle)*(.031f-ring*.006f),.157f-.19f*Mathf.Abs(x)));}int a=start+i*2,b=start+((i+1)%12)*2;t.AddRange(new[]{a,b,a+1,a+1,b,b+1});}}{int i=v.Count;v.Add(new Vector3(-.018f,1.027f,.154f));v.Add(new Vector3(.018f,1.027f,.154f));v.Add(new Vector3(-.018f,1.035f,.154f));v.Add(new Vector3(.018f,1.035f,.154f));t.AddRange(new[]{i,i+1,i+2,i+2,i+1,i+3});}return glasses=Finish("丸眼鏡の細い縁",v,t);} }
        static Mesh Loft(string name,float roundness,params Vector3[] rings)=>BuildRings(name,roundness,false,rings);
        /// <summary>
        /// th steps by π/8, so 16 points go once round each ring. A ring's x becomes the Y height,
        /// and y and z scale the sideways extents. Side triangles join ring r-1 to r, using
        /// (s+1)%16 to close the seam. Each cap copies its ring's vertices so cap normals do not
        /// blend with the sides, then fans from a centre vertex. The start cap's winding is
        /// reversed so it faces outward. A mesh with n rings has (n-1)*32 side triangles plus 32
        /// cap triangles.
        /// </summary>
        static Mesh BuildRings(string name,float roundness,bool shapeHairline,params Vector3[] rings){var v=new List<Vector3>();var t=new List<int>();for(int r=0;r<rings.Length;r++){var o=rings[r];for(int s=0;s<16;s++){float th=s*Mathf.PI*.5f/4f,sx=Mathf.Sin(th),cz=Mathf.Cos(th);float x=o.x;if(shapeHairline&&r<2){float rounded=Mathf.Lerp(-.31f,.33f,(cz+1f)*.5f)-.16f*Mathf.Max(0,cz)*Mathf.Sin(th*3+.45f);x+=rounded*(r==0?1f:.62f);}v.Add(new Vector3(Mathf.Sign(sx)*Mathf.Pow(Mathf.Abs(sx),roundness)*o.y,x,Mathf.Sign(cz)*Mathf.Pow(Mathf.Abs(cz),roundness)*o.z));if(r!=0){int a=(r-1)*16+s,b=(r-1)*16+(s+1)%16;t.AddRange(new[]{a,b,a+16,b,b+16,a+16});}}}foreach(bool end in new[]{false,true}){int source=end?rings.Length-1:0,start=v.Count;for(int s=0;s<16;s++)v.Add(v[source*16+s]);int center=v.Count;v.Add(new Vector3(0,rings[source].x,0));for(int s=0;s<16;s++){int a=start+s,b=start+(s+1)%16;t.AddRange(end?new[]{center,a,b}:new[]{center,b,a});}}return Finish(name,v,t);}
        /// <summary>
        /// All triangles go into submesh 0. Normals are recalculated after the triangles are set
        /// because they depend on them.
        /// </summary>
        static Mesh Finish(string name,List<Vector3> vertices,List<int> triangles){Mesh m=new Mesh{name=name};m.SetVertices(vertices);m.SetTriangles(triangles,0);m.RecalculateNormals();m.RecalculateBounds();return m;}
        /// <summary>
        /// SetParent with worldPositionStays false makes at and size local to the parent.
        /// sharedMesh lets every part reuse the single cached mesh instead of copying it.
        /// </summary>
        public static GameObject Part(Transform parent,string name,Mesh mesh,Vector3 at,Vector3 size,string material,Color colour){var o=new GameObject(name,typeof(MeshFilter),typeof(MeshRenderer));var t=o.transform;t.SetParent(parent,false);t.localPosition=at;t.localScale=size;o.GetComponent<MeshFilter>().sharedMesh=mesh;o.GetComponent<MeshRenderer>().sharedMaterial=InnArt.Mat(material,colour);return o;}
    }
    public sealed class Guest
    {
        /// <summary>
        /// target and seat start at -1. path is a queue of waypoints, and Status reports the guest
        /// as moving while it is non-empty.
        /// </summary>
        public int id,room,target=-1,seat=-1,preference; public string name; public GuestPhase phase; public Vector3 position; public Queue<Vector3> path=new Queue<Vector3>();
        public float spawn,timer,wait,checkWait,dinnerWait,bathWait,moving; public bool active,serving,food,bathed,relaxed; public float score; public bool Done=>phase==GuestPhase.Done;
        /// <summary>
        /// Checks run in order: an inactive guest comes first, and any pending path overrides the
        /// phase. serving separates being served from waiting only in the check-in, dining and bath
        /// phases.
        /// </summary>
        public string Status=>!active?"到着待ち":path.Count>0?"移動中":phase==GuestPhase.CheckIn?(serving?"受付中":"受付待ち"):phase==GuestPhase.Dining?(serving?"食事中":"食事待ち"):phase==GuestPhase.Bath?(serving?"入浴中":"温泉待ち"):phase==GuestPhase.Lounge?"お茶で一息":phase==GuestPhase.Room?"客室へ":phase==GuestPhase.Rest?"客室で休息":phase==GuestPhase.Leaving?"お帰り":"到着";
    }
}
