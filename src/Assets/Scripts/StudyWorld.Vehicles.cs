/*
 * Spawns a representative bus or car for a group of visiting guests, drives it along a road route,
 * lets the passengers walk their itineraries, then drives it away. AddTransportVehicle checks the
 * route against the vehicle graph, builds lane paths with VehicleLane, tries ConfigureParking for
 * cars, builds the model with VehicleModel and gives each passenger an actor route that starts and
 * ends at the vehicle. TickTransport moves each vehicle through string states (Arriving, Parking,
 * Unloading, Waiting, Reversing, LeavingParking, Turning, Departing, Exited), with AdvanceVehicle
 * following paths and VehicleHeading pitching the body to the ground. Passengers stay hidden until
 * released and again once FinishTransportWalk marks them returned, and the vehicle leaves only
 * after every passenger has returned. Pedestrian lane helpers sit at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using MountainInn;
namespace DralaRo {
 public sealed partial class StudyWorld : MonoBehaviour {
  /// <summary>
  /// Creates nothing when the route is missing or empty or there are no trips; id is the vehicle's
  /// index before it is added to the list.
  /// </summary>
  void AddTransportVehicle(RoadTransportConnection connection,List<TownTrip> trips,float delay){
   if(connection.route==null||connection.route.Count==0||trips.Count==0)return;
   var graph=RoadTransportRules.VehicleGraph(game.Save);
   // Every node must be a graph key and each node after the first must be a neighbour of the one
   // before it; a single broken link drops the whole vehicle.
   for(var i=0;i<connection.route.Count;i++)if(!graph.ContainsKey(connection.route[i])||i>0&&!graph[connection.route[i-1]].Contains(connection.route[i]))return;
   var id=transportVehicles.Count;
   var vehicle=new TransportVehicle{connection=connection,delay=delay};
   vehicle.incoming=VehicleLane(connection.route,false);vehicle.outgoing=VehicleLane(connection.route,true);
   var end=connection.route[connection.route.Count-1];vehicle.turnCenter=VehicleGround(Position(end.x,end.z));
   // Forward is the direction of the final route segment, or for a one-node route the inward
   // direction from the map edge; the U-turn and the parking geometry are built from it.
   vehicle.forward=connection.route.Count==1?EntryForward(connection.route[0]):Horizontal(Position(end.x,end.z)-Position(connection.route[connection.route.Count-2].x,connection.route[connection.route.Count-2].z));
   vehicle.right=Vector3.Cross(Vector3.up,vehicle.forward);
   if(!connection.bus)ConfigureParking(vehicle);
   // Planned travel length: both lanes plus either a half circle of radius TrafficLane (π·r, about
   // 1.57 for r = 0.5) for the U-turn, or the three parking paths.
   vehicle.distance=PathDistance(vehicle.incoming)+PathDistance(vehicle.outgoing)+(vehicle.parkingIn==null?Mathf.PI*TrafficLane:PathDistance(vehicle.parkingIn)+PathDistance(vehicle.parkingReverse)+PathDistance(vehicle.parkingOut));
   // The car number counts cars already in the list, so the first car is 1.
   vehicle.root=VehicleModel(connection.bus,id,out vehicle.wheels);vehicle.root.name=connection.bus?"代表バス 1":"代表乗用車 "+(transportVehicles.Count(v=>!v.connection.bus)+1);
   // Steering pivots are found by the front-axle name that VehicleModel gives them.
   vehicle.root.SetParent(transportRoot,false);vehicle.steering=vehicle.root.GetComponentsInChildren<Transform>().Where(t=>t.name=="前輪の操舵軸").ToArray();
   vehicle.root.position=vehicle.incoming[0];vehicle.root.rotation=Quaternion.LookRotation(vehicle.incoming.Count>1?Horizontal(vehicle.incoming[1]-vehicle.incoming[0]):vehicle.forward);
   // Hidden while a delay remains; TickTransport shows it once the delay runs out.
   vehicle.root.gameObject.SetActive(delay<=0);
   transportVehicles.Add(vehicle);
   if(game.Font!=null){var label=new GameObject("代表車両の人数表示").AddComponent<TMPro.TextMeshPro>();label.transform.SetParent(vehicle.root,false);label.transform.localPosition=new Vector3(0,connection.bus?1.22f:.87f,0);label.font=game.Font;label.fontSharedMaterial=FacilityLabelInk;label.text=(connection.bus?"代表バス ":"代表車 ")+trips.Count+"人";label.fontSize=2.8f;label.alignment=TMPro.TextAlignmentOptions.Center;label.color=new Color(1,.97f,.81f);label.rectTransform.sizeDelta=new Vector2(3.2f,.6f);vehicle.label=label.transform;}
   // residentId starts at 90 plus the passenger count, giving each passenger a distinct model seed
   // and offset; waitingArrival holds the actor until the vehicle releases it.
   for(var i=0;i<trips.Count;i++){var trip=trips[i];var residentId=90+transportPassengers.Count;var actor=new Actor{model=MountainInn.InnArt.Person(residentId,false),guest=trip.guest,visitor=true,dayVisitor=true,waitingArrival=true,offset=residentId};PrepareActor(actor);actor.model.name=(connection.bus?"バスから降りる代表客 ":"車から降りる代表客 ")+trip.guest?.Label;
    // releaseAt staggers unloading after the stop: 0.25 s, 0.63 s, 1.01 s and so on.
    var passenger=new TransportPassenger{actor=actor,vehicle=vehicle,node=connection.node,releaseAt=.25f+i*.38f};transportPassengers[actor]=passenger;vehicle.passengers.Add(passenger);
    // The walk begins at the vehicle (the parking walkway's first point, or the road node), visits
    // the itinerary or else the stops, skips missing or fire-damaged buildings, and Visit moves
    // node forward by ref before travelling back to the connection node.
    var node=connection.node;var vehicleEnd=vehicle.passengerPath==null?NodePoint(node):vehicle.passengerPath[0];var route=actor.route;route.Add(vehicleEnd);if(vehicle.passengerPath!=null)route.AddRange(vehicle.passengerPath.Skip(1));foreach(var buildingId in trip.itinerary.Count>0?trip.itinerary:trip.stops){var destination=game.Save.buildings.Find(b=>b.id==buildingId);if(destination!=null&&!destination.fireDamaged)Visit(actor,ref node,destination,null);}route.AddRange(Travel(actor,node,connection.node));
    // The return leg retraces the parking walkway in reverse and ends where the walk began.
    if(vehicle.passengerPath!=null)route.AddRange(vehicle.passengerPath.AsEnumerable().Reverse());route.Add(vehicleEnd);actor.model.transform.position=vehicleEnd;
   }
  }

  /// <summary>
  /// Parks only when the building's visual has the named front and lot children and the turn centre
  /// lies in front of the lot and within its width; otherwise the vehicle keeps no parking paths
  /// and U-turns.
  /// </summary>
  void ConfigureParking(TransportVehicle vehicle){
   if(!facilityVisuals.TryGetValue(vehicle.connection.buildingId,out var lotVisual))return;
   var front=lotVisual.transform.Find("街路に合わせた正面");
   var lot=front?.Find("駐車場のアスファルト");
   if(lot==null)return;
   var lotWidth=lot.localScale.x+.04f;
   var lotLength=lot.localScale.z+.04f;
   var localTurn=front.InverseTransformPoint(vehicle.turnCenter);
   if(localTurn.z>=-lotLength*.5f||Mathf.Abs(localTurn.x)>lotWidth*.5f)return;
   // Slot count, e.g. width 4.04 gives 2 slots each (4.04 − 0.32) / 2 = 1.86 wide.
   var slots=Mathf.Max(1,Mathf.FloorToInt(lotWidth/1.6f));
   var slotWidth=(lotWidth-.32f)/slots;
   // Takes the lowest slot not held by another parked vehicle at the same building; when all are
   // taken the car does not park.
   var slot=Enumerable.Range(0,slots).Where(i=>!transportVehicles.Any(v=>v!=vehicle&&v.parkingIn!=null&&v.connection.buildingId==vehicle.connection.buildingId&&v.parkingSlot==i)).DefaultIfEmpty(-1).First();
   if(slot<0)return;
   vehicle.parkingSlot=slot;
   // Slot centre in lot-local x with a 0.16 margin: slot 0 of the example lands at −2.02 + 0.16 +
   // 0.93 = −0.93.
   var parkX=-lotWidth*.5f+.16f+(slot+.5f)*slotWidth;
   // Lot top surface, lifted slightly.
   var floor=lot.localPosition.y+lot.localScale.y*.5f+.008f;
   Vector3 LotPoint(float x,float z)=>front.TransformPoint(new Vector3(x,floor,z));
   var incoming=vehicle.incoming[vehicle.incoming.Count-1];
   var spaceX=Mathf.Clamp(localTurn.x,-lotWidth*.5f+.5f,lotWidth*.5f-.5f);
   // Street-edge point level with the turn centre, kept 0.5 in from the lot sides.
   var space=LotPoint(spaceX,-lotLength*.5f+.02f);
   var spaceInside=front.InverseTransformPoint(space).x;
   // Entry and slotInside lie 32% of the length before the lot centre, and parked lies 12% beyond
   // it.
   var entry=LotPoint(spaceInside,-lotLength*.32f);
   var slotInside=LotPoint(parkX,-lotLength*.32f);
   var parked=LotPoint(parkX,lotLength*.12f);
   vehicle.parkingIn=TrafficPaths.Round(new List<Vector3>{incoming,incoming+vehicle.forward*.48f,space,entry,slotInside,parked},.52f);
   var straightenX=Mathf.Sign(front.InverseTransformPoint(entry).x-parkX);
   if(Mathf.Abs(straightenX)<.1f)straightenX=-1;
   // Sideways shift when reversing, clamped between 0.28 and 0.65 and otherwise limited by the
   // room left to the lot edge.
   var straighteningOffset=Mathf.Min(.65f,Mathf.Max(.28f,lotWidth*.5f-.4f-Mathf.Abs(parkX)));
   var straightened=slotInside-front.right*straightenX*straighteningOffset;
   // Backs out from the parked point toward the slot front and sideways, so parkingOut can drive
   // forward from there.
   vehicle.parkingReverse=TrafficPaths.Round(new List<Vector3>{parked,slotInside,straightened},.58f);
   var outgoing=vehicle.outgoing[0];
   vehicle.parkingOut=TrafficPaths.Round(new List<Vector3>{straightened,entry,space,outgoing+vehicle.forward*.65f,outgoing},.52f);
   // Walk points are raised 0.0235, which VehicleGround subtracts, so they sit at walking height.
   var walkStart=parked+front.right*.52f+Vector3.up*.0235f;
   var gate=slotInside+front.right*.4f+Vector3.up*.0235f;
   var roadEntry=entry+Vector3.up*.0235f;
   var streetSide=space+Vector3.up*.0235f;
   // Ends at the road node, where the actor's walking route continues.
   vehicle.passengerPath=new List<Vector3>{walkStart,gate,roadEntry,streetSide,NodePoint(vehicle.connection.node)};
  }
  /// <summary>
  /// A zero-length or vertical direction falls back to world forward.
  /// </summary>
  static Vector3 Horizontal(Vector3 direction){direction.y=0;return direction.sqrMagnitude>.0001f?direction.normalized:Vector3.forward;}

  /// <summary>
  /// Returns the direction pointing inward from the first neighbour that lies outside the map; for
  /// an interior node, world forward.
  /// </summary>
  Vector3 EntryForward(Vector3Int node){foreach(var d in StudyRules.Directions)if(!StudyRules.Inside(node.x+d.x,node.z+d.y))return new Vector3(-d.x,0,-d.y);return Vector3.forward;}
  Vector3 VehicleGround(Vector3 point){
   // Converts the world position to grid indices for the water lookup; the height ends up 0.008
   // above the road surface, against 0.0235 for walkers.
   var ix=Mathf.RoundToInt(point.x/StudyRules.CellSize+5.5f);var iz=Mathf.RoundToInt(point.z/StudyRules.CellSize+4.5f);
   point.y=RoadSurface.WalkHeight(Landscape,point.x,point.z,RoadSurface.WaterSpan(game.Save,ix,iz))-.0235f+.008f;return point;
  }
  /// <summary>
  /// Offsets each node by TrafficLane to the left of travel; the forward lane starts one cell
  /// before the first node and the reversed lane ends one cell past the last, both outside the map.
  /// </summary>
  List<Vector3> VehicleLane(List<Vector3Int> nodes,bool reverse){
   var route=reverse?nodes.AsEnumerable().Reverse().ToArray():nodes.ToArray();var path=new List<Vector3>();
   for(var i=0;i<route.Length;i++){
    var node=route[i];var point=Position(node.x,node.z);
    // The reversed lane's first node takes its outgoing direction as incoming, and its last node
    // leaves outward from the edge.
    var incoming=i==0&&reverse?-EntryForward(node):i>0?Horizontal(point-Position(route[i-1].x,route[i-1].z)):reverse?-EntryForward(node):EntryForward(node);
    var outgoing=i+1<route.Length?Horizontal(Position(route[i+1].x,route[i+1].z)-point):incoming;if(i==0&&reverse)incoming=outgoing;if(i==route.Length-1&&reverse)outgoing=-EntryForward(node);
    if(i==0&&!reverse)path.Add(point-Vector3.Cross(Vector3.up,incoming)*TrafficLane-incoming*StudyRules.CellSize);
    // Rounds corners whose directions differ by more than about 26° but are not reversals;
    // straight runs and reversals add a single offset point.
    if(Vector3.Dot(incoming,outgoing)<.9f&&Vector3.Dot(incoming,outgoing)>-.9f)TrafficPaths.RoadCorner(path,point,incoming,outgoing,TrafficLane,.1f);
    else path.Add(point-Vector3.Cross(Vector3.up,incoming)*TrafficLane);
    if(i==route.Length-1&&reverse)path.Add(point-Vector3.Cross(Vector3.up,outgoing)*TrafficLane+outgoing*StudyRules.CellSize);
   }
   // Resampled at 0.1 spacing and dropped onto the ground.
   return TrafficPaths.Resample(path,.1f).Select(VehicleGround).ToList();
  }
  /// <summary>
  /// Sum of segment lengths; zero for fewer than two points.
  /// </summary>
  static float PathDistance(List<Vector3> path){float value=0;for(var i=1;i<path.Count;i++)value+=Vector3.Distance(path[i-1],path[i]);return value;}
  /// <summary>
  /// Hidden while still riding (not released) or after returning to the vehicle.
  /// </summary>
  bool TransportPassengerHidden(Actor actor)=>transportPassengers.TryGetValue(actor,out var passenger)&&(!passenger.released||passenger.returned);
  bool HoldTransportActor(Actor actor)=>TransportPassengerHidden(actor);
  /// <summary>
  /// Returns false for non-transport actors; for passengers it counts the return, frees the current
  /// use and parks the actor on its last route point, held and hidden.
  /// </summary>
  bool FinishTransportWalk(Actor actor){
   if(!transportPassengers.TryGetValue(actor,out var passenger))return false;
   passenger.returned=true;ReturnedVisitors++;ReleaseUse(actor);actor.step=actor.route.Count-1;actor.waitingArrival=true;
   return true;
  }
  void TickTransport(float dt){
   foreach(var vehicle in transportVehicles){
    // Exited vehicles are never processed again.
    if(vehicle.state=="Exited")continue;
    if(vehicle.delay>0){vehicle.delay-=dt;if(vehicle.delay>0)continue;vehicle.root.gameObject.SetActive(true);}
    if(vehicle.label!=null)vehicle.label.rotation=cam.transform.rotation;
    var oldPosition=vehicle.root.position;var oldForward=vehicle.root.forward;
    var reversing=vehicle.state=="Reversing";
    switch(vehicle.state){
     case "Arriving":
      // Each following path restarts at step 1, skipping its first point.
      if(AdvanceVehicle(vehicle,vehicle.incoming,dt)){vehicle.state=vehicle.parkingIn==null?"Unloading":"Parking";vehicle.step=1;vehicle.elapsed=0;}
      break;
     case "Parking":
      if(AdvanceVehicle(vehicle,vehicle.parkingIn,dt)){vehicle.state="Unloading";vehicle.elapsed=0;}
      break;
     case "Unloading":case "Waiting":
      vehicle.speed=0;vehicle.elapsed+=dt;
      // Passengers leave one by one at their releaseAt; Waiting starts at 1.8 s, and departure
      // needs at least 2.4 s and all passengers back.
      foreach(var passenger in vehicle.passengers)if(!passenger.released&&vehicle.elapsed>=passenger.releaseAt){passenger.released=true;passenger.actor.waitingArrival=false;}
      if(vehicle.elapsed>=1.8f)vehicle.state="Waiting";
      if(vehicle.elapsed>=2.4f&&vehicle.passengers.All(p=>p.returned)){vehicle.state=vehicle.parkingReverse==null?"Turning":"Reversing";vehicle.step=1;vehicle.turn=0;}
      break;
     case "Reversing":
      if(AdvanceVehicle(vehicle,vehicle.parkingReverse,dt)){vehicle.state="LeavingParking";vehicle.step=1;}
      break;
     case "LeavingParking":
      if(AdvanceVehicle(vehicle,vehicle.parkingOut,dt)){vehicle.state="Departing";vehicle.step=1;}
      break;
     case "Turning":
      var previousTurn=vehicle.turn;
      // Turn angle rises from 0 to π at 1.25 rad/s for a bus (about 2.5 s) or 1.7 rad/s for a car.
      vehicle.turn=Mathf.Min(Mathf.PI,vehicle.turn+dt*(vehicle.connection.bus?1.25f:1.7f));
      var angle=vehicle.turn;
      // Half circle of radius TrafficLane about turnCenter: angle 0 starts left of the centre
      // heading forward and π ends to its right heading back.
      vehicle.root.position=VehicleGround(vehicle.turnCenter-vehicle.right*(TrafficLane*Mathf.Cos(angle))+vehicle.forward*(TrafficLane*Mathf.Sin(angle)));
      vehicle.root.rotation=VehicleHeading(vehicle.root.position,vehicle.right*Mathf.Sin(angle)+vehicle.forward*Mathf.Cos(angle));
      vehicle.speed=(vehicle.connection.bus?1.25f:1.7f)*TrafficLane;vehicle.travelled+=(vehicle.turn-previousTurn)*TrafficLane;
      if(vehicle.turn>=Mathf.PI){vehicle.state="Departing";vehicle.step=1;}
      break;
     case "Departing":
      // travelled snaps to the planned distance so it ends exact.
      if(AdvanceVehicle(vehicle,vehicle.outgoing,dt)){vehicle.state="Exited";vehicle.travelled=vehicle.distance;vehicle.root.gameObject.SetActive(false);}
      break;
    }
    var moved=Vector3.Distance(oldPosition,vehicle.root.position);
    // Rolls wheels as if their radius were 0.12, backwards while reversing.
    if(moved>.00001f){TransportMovingFrames++;foreach(var wheel in vehicle.wheels)wheel.Rotate(Vector3.up,(reversing?-moved:moved)/.12f*Mathf.Rad2Deg,Space.Self);}
    // Bicycle steering: atan(heading change × axle spacing / distance moved), with 1.05 and 0.77
    // matching the front-to-rear axle spacing in VehicleModel, clamped to ±32°.
    var steerAngle=moved>.0001f?Mathf.Clamp(Mathf.Atan(Vector3.SignedAngle(oldForward,vehicle.root.forward,Vector3.up)*Mathf.Deg2Rad*(vehicle.connection.bus?1.05f:.77f)/(reversing?-moved:moved))*Mathf.Rad2Deg,-32,32):0;
    // Eases the pivots toward that angle at a frame-rate independent rate.
    foreach(var steering in vehicle.steering)steering.localRotation=Quaternion.Slerp(steering.localRotation,Quaternion.Euler(0,steerAngle,0),1-Mathf.Exp(-10*dt));
   }
  }
  /// <summary>
  /// Pitch comes from ground heights 0.28 ahead and behind, with the slope clamped to ±0.35.
  /// </summary>
  Quaternion VehicleHeading(Vector3 at,Vector3 tangent){
   var tangentDirection=Horizontal(tangent);
   var rear=VehicleGround(at-tangentDirection*.28f);
   var front=VehicleGround(at+tangentDirection*.28f);
   var heading=tangentDirection;
   heading.y=Mathf.Clamp((front.y-rear.y)/.56f,-.35f,.35f);
   return Quaternion.LookRotation(heading.normalized,Vector3.up);
  }

  /// <summary>
  /// Speed caps are 1.1 reversing, 1.6 for the other parking moves, 5.2 for a bus and 5.7 for a
  /// car; braking is 5.5 per second and acceleration 3.
  /// </summary>
  bool AdvanceVehicle(TransportVehicle vehicle,List<Vector3> route,float dt){
   var parking=vehicle.state=="Parking"||vehicle.state=="Reversing"||vehicle.state=="LeavingParking";
   var limit=parking?vehicle.state=="Reversing"?1.1f:1.6f:vehicle.connection.bus?5.2f:5.7f;
   var plannedSpeed=TrafficPaths.SpeedLimit(route,vehicle.step,vehicle.root.position,limit,vehicle.speed,5.5f);
   vehicle.speed=Mathf.MoveTowards(vehicle.speed,plannedSpeed,dt*(plannedSpeed<vehicle.speed?5.5f:3f));
   var remaining=dt*vehicle.speed;
   // May pass several points in one frame; on-road moves are scaled by ApproachDisplaySpeed, while
   // the budget shrinks by the unscaled amount.
   while(vehicle.step<route.Count&&remaining>0){
    var target=route[vehicle.step];var distance=Vector3.Distance(vehicle.root.position,target);
    var distanceScale=parking?1:ApproachDisplaySpeed(vehicle.root.position,target,true);
    var move=Mathf.Min(distance,remaining*distanceScale);vehicle.root.position=Vector3.MoveTowards(vehicle.root.position,target,move);
    vehicle.travelled+=move;remaining-=move/distanceScale;
    if(distance>move+.0001f)break;vehicle.step++;
   }
   if(vehicle.speed>.0001f){
    var tangent=TrafficPaths.Tangent(route,vehicle.step,vehicle.root.position);
    if(vehicle.state=="Reversing")tangent=-tangent;
    vehicle.root.rotation=VehicleHeading(vehicle.root.position,tangent);
   }
   // Finished only when every point is passed, and then the vehicle stops.
   if(vehicle.step<route.Count)return false;
   vehicle.speed=0;return true;
  }
  /// <summary>
  /// Builds the vehicle from primitives; cars alternate sand and blue by index parity.
  /// </summary>
  static Transform VehicleModel(bool bus,int index,out Transform[] wheels){
   var root=new GameObject(bus?"代表バス 1":"代表乗用車 "+(index+1)).transform;
   void Part(string name,Vector3 position,Vector3 scale,string material,Color color)=>InnArt.Part(root,name,PrimitiveType.Cube,position,scale,material,color);
   var color=bus?new Color(.24f,.43f,.35f):index%2==0?new Color(.73f,.68f,.5f):new Color(.43f,.55f,.62f);
   var material=bus?"Bus":(index%2==0?"CarSand":"CarBlue");
   var footprint=bus?new Vector2(.66f,1.64f):new Vector2(.56f,1.2f);
   Part("車体の下部",new Vector3(0,.29f,0),new Vector3(footprint.x,.3f,footprint.y),material,color);
   Part("車体の屋根",new Vector3(0,bus?.91f:.64f,bus?0:-.04f),new Vector3(footprint.x+.035f,.08f,bus?footprint.y:.78f),"Cream",new Color(.89f,.85f,.7f));
   Part("窓のある客室",new Vector3(0,bus?.66f:.49f,bus?0:-.04f),new Vector3(footprint.x-.035f,bus?.45f:.25f,bus?footprint.y-.08f:.75f),"Window",new Color(.2f,.32f,.34f));
   if(bus){
    foreach(var side in new[]{-1,1}){
     Part("バスの腰帯",new Vector3(side*footprint.x*.505f,.46f,0),new Vector3(.025f,.11f,footprint.y-.04f),"Cream",new Color(.89f,.85f,.7f));
     for(var window=-2;window<=2;window++)Part("バスの窓柱",new Vector3(side*footprint.x*.51f,.69f,window*.27f),new Vector3(.025f,.39f,.035f),"Cream",new Color(.89f,.85f,.7f));
    }
    Part("乗降口の枠",new Vector3(-footprint.x*.52f,.57f,.48f),new Vector3(.025f,.58f,.035f),"Cream",new Color(.89f,.85f,.7f));
    Part("バスの正面",new Vector3(0,.43f,footprint.y*.505f),new Vector3(footprint.x,.2f,.03f),material,color);
   }else Part("乗用車のボンネット",new Vector3(0,.41f,.41f),new Vector3(footprint.x,.12f,.38f),material,color);
   foreach(var side in new[]{-1,1}){
    Part("前照灯",new Vector3(side*footprint.x*.33f,bus?.39f:.31f,footprint.y*.51f),new Vector3(.12f,.08f,.025f),"Lamp",new Color(.96f,.9f,.6f));
    Part("尾灯",new Vector3(side*footprint.x*.33f,.3f,-footprint.y*.51f),new Vector3(.09f,.07f,.025f),"Tail",new Color(.66f,.22f,.16f));
   }
   var wheelTransforms=new List<Transform>();
   foreach(var side in new[]{-1,1})foreach(var end in new[]{-1,1}){
    // Four axles; only the front ones get the steering name that AddTransportVehicle looks for.
    var axle=new GameObject(end>0?"前輪の操舵軸":"後輪の軸").transform;axle.SetParent(root,false);axle.localPosition=new Vector3(side*footprint.x*.5f,.135f,end*footprint.y*.32f);
    var wheel=InnArt.Part(axle,"走る車輪",PrimitiveType.Cylinder,Vector3.zero,new Vector3(.25f,.045f,.25f),"TransportRubber",new Color(.17f,.18f,.17f)).transform;
    // The cylinder is turned 90° about z so Rotate about its local up rolls it forward.
    wheel.localRotation=Quaternion.Euler(0,0,90);wheelTransforms.Add(wheel);InnArt.Part(wheel,"車輪の軸",PrimitiveType.Cylinder,Vector3.zero,new Vector3(.48f,1.08f,.48f),"TransportHub",new Color(.64f,.65f,.6f));
   }
   wheels=wheelTransforms.ToArray();
   return root;
  }
  /// <summary>
  /// Golden-ratio sequence over crowdOrder giving a value in [0,1); salt shifts it for independent
  /// variations.
  /// </summary>
  static float WalkingVariation(Actor actor,int salt)=>Mathf.Repeat((actor.crowdOrder+1)*.618034f+salt*.41421357f,1);
  bool OpenWalkingNode(Vector3Int node){
   if(node.y!=0)return false;var kind=StudyRules.At(game.Save,node.x,node.z,0)?.kind;
   // Only ground-level street, bridge, or reserved access cells that are not motor nodes.
   return kind==BuildingKind.Street||kind==BuildingKind.Bridge||(TownAccess.Reserved(game.Save,node.x,node.z)&&!MotorWalkingNode(node));
  }
  /// <summary>
  /// Lane fraction: parties use fixed values by slot parity; solo walkers get 0.76–0.90 on roads,
  /// 0.2–0.53 on bridges, otherwise 0.12–0.68 with a ±0.055 sine shift, clamped to 0.08–0.74.
  /// </summary>
  float PersonalWalkingLane(Actor a,Vector3Int node,bool road){
   var variation=WalkingVariation(a,0);
   if(a.party!=null)return road?.83f:StudyRules.At(game.Save,node.x,node.z,0)?.kind==BuildingKind.Bridge?.38f:(a.partySlot%2==0?.12f:.70f);
   if(road)return Mathf.Lerp(.76f,.90f,variation);
   if(StudyRules.At(game.Save,node.x,node.z,0)?.kind==BuildingKind.Bridge)return Mathf.Lerp(.2f,.53f,variation);
   var organicShift=Mathf.Sin(node.x*.19f+node.z*.17f+WalkingVariation(a,2)*6.283f)*.055f;
   return Mathf.Clamp(Mathf.Lerp(.12f,.68f,variation)+organicShift,.08f,.74f);
  }
 }
}
