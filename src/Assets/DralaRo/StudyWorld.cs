/*
 * Builds the study world's diagnostic and animated extras: an overlay that shows why an
 * upper-floor facility has no entrance connection, cleaning robots that shuttle between a dock and
 * the nearest guest room, and ropeway lines with circulating cabins and boarding in ticket order.
 * TraceUpper draws the overlay through TraceLine and Ground, and tracedBuilding sets the drawing
 * height until EndConnectionTrace removes it. BeginRobotPatrols and BuildRopewayLines fill
 * robotPatrols and cableLines, which TickRobotPatrols and TickRopewayCirculation then advance by
 * dt. The Clear methods reset this shared state and the counters exposed for inspection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    public sealed partial class StudyWorld : MonoBehaviour
    {
        /// <summary>
        /// Lists upper-floor buildings whose kind takes an entrance but that have no key in
        /// entrances, skipping stairs, sorted by floor and then id so the lowest floor comes first.
        /// </summary>
        internal Building[] DisconnectedUpperRooms()
        {
            return game.Save.buildings.Where(b=>b.floor>0 && EntrancePlacement.HasEntrance(b.kind)
                && b.kind!=BuildingKind.Stairs && !entrances.ContainsKey(b.id))
                .OrderBy(b=>b.floor).ThenBy(b=>b.id).ToArray();
        }
        /// <summary>
        /// Clearing tracedBuilding makes Ground fall back to CurrentFloor. The overlay is
        /// deactivated before Destroy so it vanishes at once, because Destroy only takes effect at
        /// the end of the frame.
        /// </summary>
        internal void EndConnectionTrace(){
            tracedBuilding=null;
            if(connectionTrace!=null){connectionTrace.gameObject.SetActive(false);UnityEngine.Object.Destroy(connectionTrace.gameObject);connectionTrace=null;}
        }
        internal void TraceUpper(Building b)
        {
            // Any earlier overlay is removed first, so at most one building is traced at a time.
            EndConnectionTrace();tracedBuilding=b;
            var go=new GameObject("上階の接続診断");connectionTrace=go.transform;
            connectionTrace.SetParent(storeys[b.floor],true);
            var reachable=FloorRules.OnFloor(FloorRules.Reachable(game.Save),b.floor);
            var edges=new HashSet<Vector2Int>();
            // edges is the ring of cells touching the footprint on its four sides, without
            // corners; a 2×1 building at (3,5) gives (3,4), (4,4), (3,6), (4,6), (2,5) and (5,5).
            for(int x=b.x;x<b.x+b.W;x++) {edges.Add(new Vector2Int(x,b.z-1));edges.Add(new Vector2Int(x,b.z+b.H));}
            for(int z=b.z;z<b.z+b.H;z++) {edges.Add(new Vector2Int(b.x-1,z));edges.Add(new Vector2Int(b.x+b.W,z));}
            // Door cells that are not yet reachable are ranked by Manhattan distance to the
            // nearest reachable cell, all zero when the floor has none, with ties broken by x and
            // then y; missing[0] is therefore the candidate nearest the reachable network.
            var missing=StudyRules.Doors(b,edges).Where(p=>!reachable.Contains(p)).OrderBy(p=>reachable.Count==0?0:reachable.Min(q=>Mathf.Abs(q.x-p.x)+Mathf.Abs(q.y-p.y))).ThenBy(p=>p.x).ThenBy(p=>p.y).ToList();
            // Both materials are built once from the overlay shader and cached in traceRed and
            // traceGreen, so repeated traces reuse them.
            Material Ink(string name,Color color){var ink=new Material(Resources.Load<Shader>("EntranceGuideOverlay")){name=name};ink.SetColor("_BaseColor",color);return ink;}
            if(traceRed==null)traceRed=Ink("未接続の朱色",new Color(.87f,.13f,.08f));
            if(traceGreen==null)traceGreen=Ink("接続済みの青緑",new Color(.09f,.64f,.48f));
            // Each reachable cell gets a closed green square .64 wide centered on the cell.
            foreach(var r in reachable)TraceLine("接続済み",traceGreen,.13f,true,new[]{Ground(r.x-.32f,r.y-.32f),Ground(r.x+.32f,r.y-.32f),Ground(r.x+.32f,r.y+.32f),Ground(r.x-.32f,r.y+.32f)});
            // The footprint outline uses half-cell offsets because cell centers sit on integer
            // coordinates.
            TraceLine("未接続施設",traceRed,.16f,true,new[]{Ground(b.x-.5f,b.z-.5f),Ground(b.x+b.W-.5f,b.z-.5f),Ground(b.x+b.W-.5f,b.z+b.H-.5f),Ground(b.x-.5f,b.z+b.H-.5f)});
            // Only the first candidate is marked, with two crossing red strokes forming an X.
            if(missing.Count>0){var p=missing[0];TraceLine("接続候補",traceRed,.21f,false,new[]{Ground(p.x-.33f,p.y-.33f),Ground(p.x+.33f,p.y+.33f)});TraceLine("接続候補",traceRed,.21f,false,new[]{Ground(p.x-.33f,p.y+.33f),Ground(p.x+.33f,p.y-.33f)});}
            // The hint covers three cases: no reachable cell on the floor, reachable cells but no
            // candidate door cell, or a candidate to connect. The floor is shown as floor+1, so
            // floor 0 reads as the first floor.
            ConnectionLegend=$"{b.floor+1}階　{StudyRules.Def(b.kind).name}　｜　"+(reachable.Count==0?"この階に届く階段・昇降口を確認":missing.Count==0?"赤枠の隣に通路を置ける区画が必要":"緑の通路から赤い×までつなぐ");
        }
        // 診断中の階の床板より少し上の点（1階は地面・道の上）。
        Vector3 Ground(float x,float z){var p=Position(x,z);int f=tracedBuilding?.floor??CurrentFloor;p.y=f>0?f*StudyRules.FloorHeight+.36f:RoadSurface.WalkHeight(Landscape,p.x,p.z)+.05f;return p;}
        // 点列を平らな帯にして診断線として置く。closed なら最後の点から最初へも結ぶ。
        void TraceLine(string name,Material material,float width,bool closed,Vector3[] points){
            var go=new GameObject(name,typeof(MeshFilter),typeof(MeshRenderer));go.transform.SetParent(connectionTrace,false);
            var vertices=new List<Vector3>();var triangles=new List<int>();
            // Draws Length−1 segments, plus a closing segment only when closed and there are more
            // than two points: four closed points give four segments, and two closed points still
            // give one.
            for(int i=0;i+1<points.Length||closed&&i<points.Length&&points.Length>2;i++){
                // Each segment is a flat quad stretched half a width past both ends so
                // neighbouring segments overlap at corners; side is the horizontal perpendicular
                // of length width/2.
                Vector3 a=points[i],b=points[(i+1)%points.Length],along=b-a;along.y=0;along=along.normalized*width*.5f;var side=Vector3.Cross(Vector3.up,along);int s=vertices.Count;
                // Points are converted into the new object's local space, because it sits under
                // connectionTrace and inherits that transform.
                foreach(var v in new[]{a-along-side,a-along+side,b+along+side,b+along-side})vertices.Add(go.transform.InverseTransformPoint(v));
                // Both windings are listed, so the strip is visible from above and below.
                triangles.AddRange(new[]{s,s+1,s+2,s,s+2,s+3,s,s+2,s+1,s,s+3,s+2});
            }
            var mesh=new Mesh{name=name};mesh.SetVertices(vertices);mesh.SetTriangles(triangles,0);mesh.RecalculateNormals();mesh.RecalculateBounds();
            go.GetComponent<MeshFilter>().sharedMesh=mesh;go.AddComponent<InnMeshOwner>().mesh=mesh;
            // Shadows are off both ways, so the overlay neither casts onto nor receives shading
            // from the scene.
            var r=go.GetComponent<MeshRenderer>();r.sharedMaterial=material;r.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;r.receiveShadows=false;
        }

        /// <summary>
        /// Grows by one for each robot that actually moved in a tick, so several robots add several
        /// per frame; ClearRobotPatrols resets it.
        /// </summary>
        public int RobotMovingFrames{get;private set;}
        public int RobotPatrolCount=>robotPatrols.Count;
        /// <summary>
        /// Patrols whose body has been destroyed are skipped.
        /// </summary>
        public Vector3[] RobotPositions=>robotPatrols.Where(v=>v.body!=null).Select(v=>v.body.position).ToArray();
        void ClearRobotPatrols(){foreach(var p in robotPatrols)if(p.body!=null)Destroy(p.body.gameObject);robotPatrols.Clear();RobotMovingFrames=0;}
        void BeginRobotPatrols(){
            // Patrols are created only when the pending special facilities report robotWork above
            // zero.
            if(game.Pending?.specialFacilities==null||(game.Pending?.specialFacilities?.robotWork??0)<=0)return;
            var open=SpecialFacilities.Open(game.Save);var docks=SpecialFacilities.RobotBases(open);
            // Each robot base with a registered entrance gets at most one robot, sent to the
            // nearest same-floor guest room that has an entrance, a walk area and a route; docks
            // without an entrance are skipped.
            for(int i=0;i<docks.Length;i++){
                var dock=docks[i];if(!entrances.TryGetValue(dock.id,out var from))continue;
                var destinations=open.Where(b=>GuestRoomRules.IsRoom(b.kind)&&b.floor==dock.floor)
                    .OrderBy(b=>Vector2Int.Distance(dock.Cell,b.Cell));
                foreach(var target in destinations){
                    if(!entrances.TryGetValue(target.id,out var to)||!activityRooms.TryGetValue(target.id,out var walk))continue;
                    // An empty route is accepted only when dock and room share the same entrance
                    // node.
                    var nodes=FloorRules.Route(walkGraph,from,to);if(from!=to&&nodes.Count==0)continue;
                    var path=new List<Vector3>{NodePoint(from)+Vector3.up*.11f};
                    path.AddRange(nodes.Select(n=>NodePoint(n)+Vector3.up*.11f));
                    var target3=NodePoint(to);
                    // ロボット固有ではない既存の部屋入口そのものを使い、入口側の床から屋内の静止点へつなぐ。
                    var outside=to.x<target.x?Vector3.left:to.x>=target.x+target.W?Vector3.right:to.z<target.z?Vector3.back:Vector3.forward;
                    var entry=target3-outside*1.36f;entry.y=walk.transform.position.y+.22f;
                    // The first walk point that the room's own router reaches from entry becomes
                    // the resting end; a room with none is skipped and the next nearest is tried.
                    var best=walk.points.Select(p=>walk.Route(entry,p)).FirstOrDefault(route=>route!=null&&route.Count>0);if(best==null)continue;
                    path.Add(entry+Vector3.up*.02f);path.AddRange(best.Select(p=>p+Vector3.up*.02f));
                    // Mirrors the path without its last point so the robot returns to the dock:
                    // [A,B,C] becomes [A,B,C,B,A], always of odd length and ending where it
                    // started.
                    path.AddRange(path.Take(path.Count-1).Reverse().ToArray());
                    var body=GuestFacilityArt.RobotBody(models);body.name="巡回する代表清掃ロボット #"+dock.id;body.localScale=Vector3.one*.55f;
                    // step starts at 1 because the body already stands at path[0].
                    body.position=path[0];robotPatrols.Add(new RobotPatrol{body=body,route=path,floor=dock.floor,step=1,wait=.30f});
                    break;
                }
            }
        }
        void TickRobotPatrols(float dt){
            foreach(var v in robotPatrols){
                // In the interior view, robots on floors above the one shown are hidden; this runs
                // even while a robot is waiting.
                if(v.body==null)continue;v.body.gameObject.SetActive(!Interior||v.floor<=CurrentFloor);
                if(v.wait>0){v.wait-=dt;continue;}
                var target=v.route[v.step];var d=target-v.body.position;
                // 見回りは人と重なる位置では待つ。
                if(actors.Any(a=>a.model!=null&&a.model.activeInHierarchy&&Mathf.Abs(a.model.transform.position.y-v.body.position.y)<.5f&&Vector3.Distance(a.model.transform.position,v.body.position)<.6f))continue;
                // Speed is 1.25 units per second, and only a measurable move counts toward
                // RobotMovingFrames.
                var before=v.body.position;v.body.position=Vector3.MoveTowards(before,target,1.25f*dt);
                if((before-v.body.position).sqrMagnitude>1e-6f)RobotMovingFrames++;
                // Turning uses the flattened direction, so bodies never tilt.
                d.y=0;if(d.sqrMagnitude>.001f)v.body.rotation=Quaternion.Slerp(v.body.rotation,Quaternion.LookRotation(d),dt*8);
                if(Vector3.Distance(v.body.position,target)<.025f){
                    v.step++;
                    // 片道ごとに一度だけ短く休み、機械的な移動に間を作る。
                    if(v.step>=v.route.Count){v.step=1;v.wait=1.4f;}else if(v.step==v.route.Count/2)v.wait=1.8f;
                }
            }
        }

        // 一本の路線へ周回位相の違う複数台を置き、
        // 完全に一致した列車のまま重なる状態を避けます。施設の稼働状態は停留所に現れます。
        void BuildCableFleet(CableLine line){
            line.circuit=new CableCircuit(line);
            for(int i=0;i<CableFleetSize;i++){
                // Offsets spread the cabins evenly over one circuit; with a Duration of 60 and
                // three cabins they are 0, 20 and 40.
                var cabin=new CableCabin{root=GuestFacilityArt.RopewayCabin(cableRoot),offset=line.circuit.Duration*i/CableFleetSize};
                cabin.root.name="循環ゴンドラ "+line.link.a.id+"-"+(i+1);
                // Cabins are placed immediately but stay inactive until SetRopewayStationOperating
                // starts the line.
                PlaceCableCabin(line,cabin);cabin.root.gameObject.SetActive(false);line.fleet.Add(cabin);
            }
        }
        void PlaceCableCabin(CableLine line,CableCabin cabin){
            // Position, heading, phase and leg all come from sampling the circuit at the line
            // clock plus this cabin's offset.
            line.circuit.Sample(line.clock+cabin.offset,out cabin.phase,out cabin.leg,out var position,out var forward);
            cabin.root.SetPositionAndRotation(position,Quaternion.LookRotation(forward));
        }
        void TickRopewayCirculation(float dt){
            foreach(var l in cableLines){
                // Only operating lines advance their clock, so cabins on stopped lines stay where
                // they are.
                if(!l.operating)continue;l.clock+=dt;
                // RopewayMovingFrames grows by one for each cabin that moved, not once per frame.
                foreach(var c in l.fleet){var before=c.root.position;PlaceCableCabin(l,c);if((before-c.root.position).sqrMagnitude>1e-6f)RopewayMovingFrames++;}
            }
        }
        CableCabin AvailableCableCabin(CableRide ride){
            // A ride yields to any other waiting ride on the same line and direction with a lower
            // ticket, so riders board in ticket order.
            if(cableRides.Values.Any(v=>v!=ride&&v.line==ride.line&&v.reverse==ride.reverse&&v.stage==CableRideStage.Waiting&&v.ticket<ride.ticket))return null;
            // axis points from the departure end toward the arrival end; reverse rides flip it and
            // start from the last path point.
            var path=ride.line.path;var axis=Horizontal(path[path.Length-1]-ride.line.path[0])*(ride.reverse?-1:1);
            var start=ride.line.path[ride.reverse?ride.line.path.Length-1:0];
            foreach(var c in ride.line.fleet){
                // A cabin qualifies only when it has no rider, is on the departure leg (0
                // outbound, 2 reverse) and lies between -0.01 and 0.8 units past the start along
                // axis.
                if(c.rider!=null||c.leg!=(ride.reverse?2:0))continue;
                float along=Vector3.Dot(c.root.position-start,axis);
                if(along>=-.01f&&along<=.8f)return c;
            }
            return null;
        }
        static bool CabinAtDestination(CableRide ride)
        {
            // Leg 1 means arrived for outbound rides and leg 3 for reverse rides. On the departure
            // leg, a cabin also counts as arrived once less than 0.9 units along axis remain to
            // the far end; any other leg means not yet.
            int destination=ride.reverse?3:1;
            if(ride.vehicle.leg==destination)return true;
            if(ride.vehicle.leg!=(ride.reverse?2:0))return false;
            var path=ride.line.path;var axis=Horizontal(path[path.Length-1]-ride.line.path[0])*(ride.reverse?-1:1);
            return Vector3.Dot(ride.line.path[ride.reverse?0:ride.line.path.Length-1]-ride.cabin.position,axis)<.9f;
        }

        public int RopewayBoardings{get;private set;}
        public int RopewayCompleted{get;private set;}
        public int RopewayLineCount=>cableLines.Count;
        public int RopewayMovingFrames{get;private set;}
        /// <summary>
        /// Only active cabins are reported, so stopped lines contribute none.
        /// </summary>
        public Vector3[] RopewayCabins=>cableLines.SelectMany(l=>l.fleet).Where(c=>c.root!=null&&c.root.gameObject.activeSelf).Select(c=>c.root.position).ToArray();
        void SetRopewayStationOperating(bool running){
            // The search includes inactive children, so hidden stations are updated too.
            if(models!=null)foreach(var station in models.GetComponentsInChildren<RopewayStationVisual>(true))station.SetOperating(running);
            // A line runs only when stations are running and the line is linked, and its cabins
            // are shown or hidden with it.
            foreach(var l in cableLines){l.operating=running&&l.linked;foreach(var c in l.fleet)c.root.gameObject.SetActive(l.operating);}
        }
        /// <summary>
        /// The rider is cleared only while it is still this ride, so a cabin taken by another ride
        /// is left alone.
        /// </summary>
        static void ReleaseCableCabin(CableRide ride){if(ride.vehicle!=null&&ride.vehicle.rider==ride)ride.vehicle.rider=null;}
        void ClearRopewayRides(){foreach(var kv in cableRides)ReleaseCableCabin(kv.Value);SetRopewayStationOperating(false);cableRides.Clear();nextCableTicket=0;RopewayMovingFrames=RopewayBoardings=RopewayCompleted=0;}
        void ClearRopewayLines(){
            ClearRopewayRides();cableLines.Clear();
            // Deactivated before Destroy so the lines disappear immediately.
            if(cableRoot!=null){cableRoot.gameObject.SetActive(false);Destroy(cableRoot.gameObject);}
            cableRoot=null;
        }
        void BuildRopewayLines(){
            // Stations are found by the child name "<kind name> #<id>" under the ground storey; a
            // missing station yields null and the defaults below apply.
            RopewayStationVisual Station(Building endpoint)=>storeys[0].Find(StudyRules.Def(endpoint.kind).name+" #"+endpoint.id)?.GetComponent<RopewayStationVisual>();
            cableRoot=new GameObject("温泉街のロープウェー路線").transform;cableRoot.SetParent(models,false);
            var reachable=FloorRules.Reachable(game.Save);foreach(var link in RopewayRules.Links(game.Save)){
                // Endpoints use the footprint center: a building at x 4 with W 3 is centered at x
                // 5.
                var pa=Position(link.a.x+(link.a.W-1)*.5f,link.a.z+(link.a.H-1)*.5f);var pb=Position(link.b.x+(link.b.W-1)*.5f,link.b.z+(link.b.H-1)*.5f);
                // side is a horizontal perpendicular 1.35 long; the two ropes hang at plus and
                // minus side.
                var fromStation=Station(link.a);var toStation=Station(link.b);var direction=(pb-pa).normalized;var side=Vector3.Cross(direction,Vector3.up).normalized*1.35f;
                // Collects every non-walkable building except the two stations, with its center
                // and the height the rope must clear. That height is the highest of its top
                // storey, its renderers and the exterior roof at its center, plus the 2.28 cabin
                // drop and a .25 margin.
                var blockers=game.Save.buildings.Where(b=>!FloorRules.Walkable(b.kind)&&b.id!=link.a.id&&b.id!=link.b.id).Select(b=>{
                    var center=Position(b.x+(b.W-1)*.5f,b.z+(b.H-1)*.5f);var roof=(b.floor+b.Storeys)*StudyRules.FloorHeight;
                    for(int level=b.floor;level<b.floor+b.Storeys;level++){
                        var visual=storeys[level].Find(StudyRules.Def(b.kind).name+" #"+b.id);
                        if(visual!=null)foreach(var r in visual.GetComponentsInChildren<Renderer>(true))roof=Mathf.Max(roof,r.bounds.max.y);
                        roof=Mathf.Max(roof,level*StudyRules.FloorHeight+exteriors[level].RoofHeight(center));
                    }
                    return(b,center,roof+2.28f+.25f);
                }).ToArray();
                // Starting clearance is 5.2 above the higher station, measured from 0 where a
                // station is missing.
                float clear=Mathf.Max((fromStation!=null?fromStation.transform.position.y:0)+5.2f,(toStation!=null?toStation.transform.position.y:0)+5.2f);
                // One interval per .75 units, with at least 8: stations 12 units apart give 16
                // intervals, and 3 units apart give 8.
                int samples=Mathf.Max(8,Mathf.CeilToInt(Vector3.Distance(pa,pb)/.75f));
                for(int i=0;i<=samples;i++){
                    var p=Vector3.Lerp(pa,pb,i/(float)samples);
                    // Ground is checked under the centerline and 2.11 to each side, keeping the
                    // rope 5.2 above the highest point.
                    foreach(var side2 in new[]{-1,0,1}){var q=p+side.normalized*(side2*2.11f);clear=Mathf.Max(clear,Landscape.Height(q.x,q.z)+5.2f);}
                    // A blocker raises clear when a sample lies within half-extents of W*1.15+2.35
                    // and H*1.15+2.35 around its center.
                    foreach(var blocker in blockers)if(Mathf.Abs(p.x-blocker.center.x)<blocker.b.W*1.15f+1.35f+1&&Mathf.Abs(p.z-blocker.center.z)<blocker.b.H*1.15f+1.35f+1)clear=Mathf.Max(clear,blocker.Item3);
                }
                var path=new Vector3[17];
                // The 17 points run from .48 inside one station to .48 inside the other, all at
                // height clear except a sine sag that dips .22 at the middle.
                for(int i=0;i<path.Length;i++){float u=i/(float)(path.Length-1);path[i]=Vector3.Lerp(pa+direction*.48f,pb-direction*.48f,u)+Vector3.up*(clear-.22f*Mathf.Sin(u*Mathf.PI));}
                // The cabin path hangs 2.28 below the rope; the line is linked only when both
                // link.from and link.to are reachable.
                var cable=new CableLine{link=link,path=path.Select(p=>p-Vector3.up*2.28f).ToArray(),side=side,linked=reachable.Contains(link.from)&&reachable.Contains(link.to)};
                foreach(var end in new[]{(link.a,direction),(link.b,-direction)}){
                    var station=end.Item1==link.a?fromStation:toStation;if(end.Item1==link.a)cable.a=station;else cable.b=station;
                    // Both stations take the rope height from path[0], since the ends sit at equal
                    // height, and get a local rotation facing the other station.
                    if(station!=null)station.SetCable(path[0].y-station.transform.position.y,Quaternion.Inverse(station.transform.rotation)*Quaternion.LookRotation(end.Item2),cable.linked);
                }
                // Two parallel ropes are built from box segments spanning consecutive points.
                foreach(var offset in new[]{-1,1})for(int s=1;s<path.Length;s++){var d=path[s]-path[s-1];var rope=MountainInn.InnArt.Box(cableRoot,"二駅を結ぶ搬器ロープ",(path[s]+path[s-1])*.5f+side*offset,new Vector3(.045f,.045f,d.magnitude+.02f),"RopewayCable",new Color(.24f,.27f,.27f));rope.transform.rotation=Quaternion.LookRotation(d);}
                cableLines.Add(cable);BuildCableFleet(cable);
            }
        }
        static CableTransfer StationTransfer(Vector3 street,Vector3 cabin,RopewayStationVisual station,bool boarding){
            // Without a station, the lift collapses onto the street point and the platform sits
            // above the street at cabin height; alighting uses the same points in reverse order.
            var lift=station!=null?station.LiftEntrance:street;
            var platform=station!=null?station.LiftPlatform:new Vector3(street.x,cabin.y,street.z);
            var points=new[]{street,lift,platform,cabin};
            return new CableTransfer(boarding?points:points.Reverse().ToArray());
        }

        bool RopewayWalking(Actor actor)=>cableRides.TryGetValue(actor,out var ride)&&ride.walking&&!ride.completed;
        bool RopewayArrived(Actor actor)=>cableRides.TryGetValue(actor,out var ride)&&ride.completed;
    }
}
