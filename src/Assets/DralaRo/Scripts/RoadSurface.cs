/*
 * Fits road and bridge art to the landscape so that the walked height, the visible paving and the
 * click collider agree. Heights come from WalkHeight, which prefers the landscape's surface plan
 * and otherwise uses a raycast ground height plus a fixed lift. Conform, ConformBridge and the
 * motor-road variants reshape child objects against that height and return a new MeshCollider,
 * handing generated meshes to an InnCombinedOwner. The set helpers check the neighbours in
 * StudyRules.Directions to decide which sides continue a bridge or open onto walkable ground, and
 * the closing serializable classes only carry road transport data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;
namespace DralaRo {
public static class RoadSurface {
    /// <summary>
    /// Added on top of every walk height; Conform and ConformMotorRoad subtract it again to place
    /// art on the bare surface.
    /// </summary>
    public const float FootClearance=0.0235f;
    /// <summary>
    /// Samples a 3 by 3 grid at offsets of 0.45 of a cell around (x,z), maps each world point to
    /// terrain grid coordinates centred on the terrain, and reports water when any sample lies
    /// below -0.335. A save without terrain counts as dry.
    /// </summary>
    public static bool WaterSpan(StudySave save,int x,int z){
        if(save.terrain==null) return false;
        foreach(float a in new[]{-.45f,0,.45f})foreach(float b in new[]{-.45f,0,.45f}){var p=StudyWorld.Position(x+a,z+b);
            if(save.terrain.ContinuousGround(p.x/InnLandscape.Pitch+(save.terrain.width-1)*.5f,p.z/InnLandscape.Pitch+(save.terrain.depth-1)*.5f)<-.335f)return true;}
        return false;
    }
    /// <summary>
    /// Casts down from y=100, so surfaces above that height are missed; with no hit it falls back
    /// to the landscape's height function.
    /// </summary>
    public static float Ground(InnLandscape land,float x,float z){
        return land.Raycast(new Ray(new Vector3(x,100,z),Vector3.down),out Vector3 hit)?hit.y:land.Height(x,z);
    }
    /// <summary>
    /// With a surface plan, its Top decides; without one, bridges use the required deck and other
    /// cells sit 0.3065 above the ground. FootClearance is added in both cases.
    /// </summary>
    public static float WalkHeight(InnLandscape land,float x,float z,bool bridge=false){
        var plan=land.SurfacePlan;float surface=plan==null?(bridge?BridgeSurfacePlan.RequiredDeck(land,x,z):Ground(land,x,z)+.3065f):plan.Top(x,z);return surface+FootClearance;
    }
    // Keep the pivot on the widened deck; keep the real underside coplanar over neighboring water tiles.
    public static MeshCollider ConformBridge(GameObject bridge,InnLandscape land){
        // The pivot goes 0.0975 below the deck, so the selection quad built below at local y
        // 0.0975 lies exactly on the deck.
        var tr=bridge.transform;var p=tr.position;
        float deck=land.SurfacePlan?.DeckAt(p.x,p.z)??BridgeSurfacePlan.RequiredDeck(land,p.x,p.z);
        tr.position=new Vector3(p.x,deck-.0975f,p.z);
        foreach(Transform child in bridge.transform)if(child.name=="水中の橋脚"){
            // Each pier spans from 0.13 under the ground to 0.2275 under the deck, centred between
            // them and at least 0.04 tall. Example: deck 1.0 and ground 0.2 give 0.07 and 0.7225,
            // so the centre is about 0.396 and the height about 0.6525.
            var c=child.position;float waterTop=Ground(land,c.x,c.z)-.13f;float low=deck-.2275f;
            child.position=new Vector3(c.x,(waterTop+low)*.5f,c.z);var s=child.localScale;s.y=Mathf.Max(.04f,low-waterTop);child.localScale=s;
        }
        // The selection quad is 2.3 units square around the pivot.
        float span=1.15f;
        var flat=new Mesh{name="水平な橋の選択面"};
        flat.vertices=new[]{new Vector3(-span,.0975f,-span),new Vector3(span,.0975f,-span),new Vector3(-span,.0975f,span),new Vector3(span,.0975f,span)};
        flat.triangles=new[]{0,2,1,1,2,3};flat.RecalculateBounds();
        var col=bridge.AddComponent<MeshCollider>();col.sharedMesh=flat;bridge.AddComponent<InnCombinedOwner>().meshes=new[]{flat};return col;
    }
    // Convert the old motorway art names without regenerating its curbs or markings.
    public static void MotorNames(GameObject road){
        // Only direct children are renamed; any other name is left as it is.
        foreach(Transform child in road.transform)
            if(child.name=="車道の路盤")child.name="敷石の地盤";
            else if(child.name=="車道の縁石")child.name="通りの縁石";
            else if(child.name=="コンクリ橋の橋脚")child.name="水中の橋脚";
    }
    public static MeshCollider ConformMotorRoad(GameObject road,InnLandscape land){
        MotorNames(road);
        var result=Conform(road,land);
        foreach(var mf in road.GetComponentsInChildren<MeshFilter>()){
            if(mf.name=="車道の白線"||mf.name=="車道のアスファルト"){
                var mesh=mf.sharedMesh;var vertices=mesh.vertices;
                for(int i=0;i<vertices.Length;i++){
                    var p=mf.transform.TransformPoint(vertices[i]);
                    p.y=WalkHeight(land,p.x,p.z)-FootClearance+(mf.name=="車道の白線"?.008f:0);
                    vertices[i]=mf.transform.InverseTransformPoint(p);
                }
                mesh.vertices=vertices;mesh.RecalculateNormals();mesh.RecalculateBounds();
            }
        }
        return result;
    }
    public static MeshCollider ConformMotorBridge(GameObject road,InnLandscape land){MotorNames(road);return ConformBridge(road,land);}
    // Keep footholds and the cursor together. The many thin strips around junctions once
    // compared as different objects whose heights and top/side contacts drifted a millimetre apart.
    public static MeshCollider Conform(GameObject road,InnLandscape land){
        // triangles and count are assigned before Side is first called; Side joins top vertices a
        // and b to their copies count places later, making one wall quad.
        var owned=new List<Mesh>();List<int> triangles;int count;
        float Top(float x,float z)=>WalkHeight(land,x,z)-FootClearance;
        void Side(int a,int b){ triangles.AddRange(new[]{a,b+count,b,a,a+count,b+count}); }
        // Children are copied to an array first because curb pieces are parented to the road
        // inside this loop.
        foreach(var child in road.transform.Cast<Transform>().ToArray()){
            if(child.name=="通りの行灯"){
                // Raises the lantern by the walk height minus 0.22, added to its current position
                // rather than replacing its y.
                var p=child.position;child.position=p+Vector3.up*(WalkHeight(land,p.x,p.z)-.22f);
            } else if(child.name=="敷石の地盤"){
                // Only hidden: its material is reused for the base plate at the end, so a child
                // with this name must exist.
                child.gameObject.SetActive(false);
            } else if(child.name=="通りの縁石"){
                var curbMesh=child.GetComponent<MeshFilter>().sharedMesh;
                var curbMaterial=child.GetComponent<MeshRenderer>().sharedMaterial;
                child.gameObject.SetActive(false);
                // The original curb is replaced by one stretched copy per section, with both ends
                // 0.0535 above the surface and 0.006 of extra length so neighbouring pieces
                // overlap.
                foreach(var section in RoadJunctionArt.CurbSections(child,road.transform)){
                    var start=road.transform.TransformPoint(section.Item1);var end=road.transform.TransformPoint(section.Item2);
                    start.y=Top(start.x,start.z)+.0535f;end.y=Top(end.x,end.z)+.0535f;
                    var piece=new GameObject("形を保った縁石",typeof(MeshFilter),typeof(MeshRenderer));
                    piece.transform.SetParent(road.transform,false);piece.transform.position=(start+end)*.5f;
                    piece.transform.rotation=Quaternion.LookRotation((end-start).normalized,Vector3.up);
                    piece.transform.localScale=new Vector3(.12f,.16f,Vector3.Distance(start,end)+.006f);
                    piece.GetComponent<MeshFilter>().sharedMesh=curbMesh;piece.GetComponent<MeshRenderer>().sharedMaterial=curbMaterial;
                }
            } else {
                foreach(var mf in child.GetComponentsInChildren<MeshFilter>()){
                    // Fits one plane to the walk heights at the four corners of the child's
                    // footprint, taken from its x and z scale: mean height plus x and z slopes
                    // from the side averages.
                    var p=child.position;var sx=child.localScale.x;var sz=child.localScale.z;float hx=sx*.5f;float hz=sz*.5f;
                    float y00=Top(p.x-hx,p.z-hz),y10=Top(p.x+hx,p.z-hz),y01=Top(p.x-hx,p.z+hz),y11=Top(p.x+hx,p.z+hz);
                    float mean=(y00+y10+y01+y11)*.25f;float slopeX=(y10+y11-y00-y01)/(2*sx);float slopeZ=(y01+y11-y00-y10)/(2*sz);
                    // Each term is how far a corner sits above the plane; the plane is raised by
                    // the largest so no corner stays buried. Example: size 1 with corners 0, 0, 0
                    // and 0.4 at +x+z gives mean 0.1, slopes 0.2, gaps of 0.1 at two corners, so
                    // mean becomes 0.2.
                    float clearance=Mathf.Max(0,Mathf.Max(Mathf.Max(y00-mean+slopeX*hx+slopeZ*hz,y10-mean-slopeX*hx+slopeZ*hz),
                        Mathf.Max(y01-mean+slopeX*hx-slopeZ*hz,y11-mean-slopeX*hx-slopeZ*hz)));
                    mean+=clearance;
                    // A copy is edited, leaving the source mesh intact; vertices below local zero
                    // are put 0.1 under the plane so the stone keeps a thickness.
                    var mesh=UnityEngine.Object.Instantiate(mf.sharedMesh);mesh.name="平面を保った敷石";
                    var vertices=mesh.vertices;
                    for(int i=0;i<vertices.Length;i++){
                        var w=mf.transform.TransformPoint(vertices[i]);
                        w.y=mean+slopeX*(w.x-p.x)+slopeZ*(w.z-p.z)-(vertices[i].y<0?.1f:0);
                        vertices[i]=mf.transform.InverseTransformPoint(w);
                    }
                    mesh.vertices=vertices;mesh.RecalculateNormals();mesh.RecalculateBounds();mf.sharedMesh=mesh;
                    owned.Add(mesh);
                }
            }
        }
        // The base covers one cell with a 9 by 9 vertex grid; stone holds the walk surface and
        // local the plate top 0.045 below it.
        const int segments=8;const float span=StudyRules.CellSize,plate=.045f;var stone=new List<Vector3>();var local=new List<Vector3>();
        var surface=new List<int>();triangles=new List<int>();var root=road.transform;
        for(int z=0;z<=segments;z++)for(int x=0;x<=segments;x++){
            var rim=root.TransformPoint(new Vector3((x/(float)segments-.5f)*span,0,(z/(float)segments-.5f)*span));
            rim.y=Top(rim.x,rim.z);stone.Add(root.InverseTransformPoint(rim));
            rim.y-=plate;local.Add(root.InverseTransformPoint(rim));
            // Two triangles per grid square, with a row stride of segments+1.
            if(x<segments&&z<segments){int a=z*(segments+1)+x;surface.AddRange(new[]{a,a+segments+1,a+1,a+1,a+segments+1,a+segments+2});}
        }
        // Each top vertex i has its bottom copy at i+count, 0.04 below the raw ground.
        count=local.Count;
        foreach(var stoneVertex in stone){
            var world=root.TransformPoint(stoneVertex);world.y=Ground(land,world.x,world.z)-.04f;
            local.Add(root.InverseTransformPoint(world));
        }
        triangles.AddRange(surface);
        // Walls run along the z=0 row, the z=segments row, the x=0 column and the x=segments
        // column, each with its own pair order.
        for(int i=0;i<segments;i++){Side(i+1,i);Side(segments*(segments+1)+i,segments*(segments+1)+i+1);
            Side(i*(segments+1),(i+1)*(segments+1));Side((i+1)*(segments+1)+segments,i*(segments+1)+segments);}
        var fullPlate=new Mesh{name="継ぎ目を共有する道路の基礎"};fullPlate.SetVertices(local);fullPlate.SetTriangles(triangles,0);
        fullPlate.RecalculateNormals();fullPlate.RecalculateBounds();owned.Add(fullPlate);
        var plateObject=new GameObject("連続した道路の基礎",typeof(MeshFilter),typeof(MeshRenderer));
        plateObject.transform.SetParent(root,false);plateObject.GetComponent<MeshFilter>().sharedMesh=fullPlate;
        plateObject.GetComponent<MeshRenderer>().sharedMaterial=root.Find("敷石の地盤").GetComponent<MeshRenderer>().sharedMaterial;
        // The collider reuses the stone surface, so clicks and footholds use the same heights the
        // paving was fitted to.
        var flat=new Mesh{name="道路の歩行と選択面"};flat.SetVertices(stone);flat.SetTriangles(surface,0);flat.RecalculateBounds();owned.Add(flat);
        var col=road.AddComponent<MeshCollider>();col.sharedMesh=flat;road.AddComponent<InnCombinedOwner>().meshes=owned.ToArray();return col;
    }
    /// <summary>
    /// A side counts when the neighbour is a bridge along that direction (x for rotated bridges, z
    /// otherwise), or when it is a street, motor road or reserved access cell over water.
    /// </summary>
    public static HashSet<Vector2Int> BridgeContinuations(StudySave save,Building b,bool local=false){
        var result=new HashSet<Vector2Int>();
        foreach(var d in StudyRules.Directions){
            int x=b.x+d.x,z=b.z+d.y;
            var other=StudyRules.At(save,x,z);bool bridge=other!=null&&other.kind==BuildingKind.Bridge&&(other.rotated?d.x!=0:d.y!=0);
            if(!bridge && ((other!=null&&other.kind==BuildingKind.Street)||(other!=null&&other.kind==BuildingKind.MotorRoad)||TownAccess.Reserved(save,x,z)))
                bridge=WaterSpan(save,x,z);
            // For a rotated building in local mode, (1,0) becomes (0,1) and (0,1) becomes (-1,0).
            if(bridge)result.Add(local&&b.rotated?new Vector2Int(-d.y,d.x):d);
        }
        return result;
    }
    /// <summary>
    /// Directions whose neighbour is reserved access or holds a walkable building kind.
    /// </summary>
    public static HashSet<Vector2Int> Openings(StudySave save,int x,int z){
        var result=new HashSet<Vector2Int>();
        foreach(var d in StudyRules.Directions){
            var p=new Vector2Int(x+d.x,z+d.y);var other=StudyRules.At(save,p.x,p.y);
            if(TownAccess.Reserved(save,p.x,p.y)||(other!=null&&FloorRules.Walkable(other.kind)))result.Add(d);
        }
        return result;
    }
}
[Serializable] public sealed class RoadTransportState{
    public int schema;
    public bool unlocked;
    public long visitors;
}
[Serializable] public sealed class RoadTransportReport{
    /// <summary>
    /// Only schema 1 is accepted.
    /// </summary>
    public bool Valid=>schema==1;
    public int schema;
    public bool unlocked;
    public int busVisitors;
    public int carVisitors;
    public int TotalVisitors=>busVisitors+carVisitors;
    public List<RoadTransportConnection> connections=new();
}
[Serializable] public sealed class RoadTransportConnection{
    public int buildingId;
    public bool bus;
    public Vector3Int node;
    public List<Vector3Int> route=new();
}
}
