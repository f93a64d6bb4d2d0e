/*
 * Moves actors through staged ropeway rides, spawns a few representative buses and cars with their
 * passengers, and paves the town's approach road cell by cell. It also exposes counters and routes
 * for inspection. Ride state lives in cableRides, and vehicle and passenger state in
 * transportVehicles and transportPassengers. The road works share worksRoot, pavedSections,
 * coveredStone, legacyAccessModels, motorTileModels and walkSurfaces. StartApproachWorks creates
 * worksRoot, AdvanceApproachWorks paves sections as progress rises, and either EndApproachWorks
 * cancels the works or RefreshTransportAccess opens the finished road.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    public sealed partial class StudyWorld : MonoBehaviour
    {
        // 連絡索道の往路・復路を同時に動かす。
        bool MoveByRopeway(Actor actor, Vector3 target, float dt)
        {
            // A ride belongs to one route step. Once the actor moves on to another step, its cabin
            // is released and the ride is dropped so a new line can be searched.
            if (cableRides.TryGetValue(actor, out var ride) && ride.step != actor.step) { ReleaseCableCabin(ride); cableRides.Remove(actor); ride = null; }
            actor.inRopeway = false;
            // A search needs the previous route point as its origin, so it only runs from step 1
            // onward.
            if (ride == null && actor.step > 0)
            {
                var from = actor.route[actor.step - 1];
                foreach (var line in cableLines)
                {
                    if (!line.operating) continue;
                    var lineFrom = NodePoint(line.link.from); var lineTo = NodePoint(line.link.to);
                    var reverse = false;
                    // A line matches forward when the origin lies within 1.2 of its start node and
                    // the target within 1.2 of its end node; failing that, the reversed pairing is
                    // tried, and otherwise the line is skipped.
                    if (!(Vector3.Distance(from, lineFrom) < 1.2f && Vector3.Distance(target, lineTo) < 1.2f))
                    {
                        if (!(Vector3.Distance(from, lineTo) < 1.2f && Vector3.Distance(target, lineFrom) < 1.2f)) continue;
                        reverse = true;
                    }
                    var dir = (line.path[line.path.Length - 1] - line.path[0]).normalized;
                    var side = line.side * (reverse ? -1 : 1);
                    // The boarding station sits 0.48 to one side of the departure end, and the
                    // side vector is flipped for reverse trips.
                    var station = line.path[reverse ? line.path.Length - 1 : 0] + side.normalized * 0.48f;
                    // The arrival station takes the same sideways offset and is also pulled 0.5
                    // back from the terminal toward the line's interior.
                    var arrivalStation = line.path[reverse ? 0 : line.path.Length - 1] + side.normalized * 0.48f + (reverse ? dir : -dir) * .5f;
                    ride = new CableRide { line = line, goal = target, step = actor.step, reverse = reverse, stage = CableRideStage.Approach,
                        boarding = StationTransfer(actor.model.transform.position, station, reverse ? line.b : line.a, true),
                        alighting = StationTransfer(target, arrivalStation, reverse ? line.a : line.b, false) };
                    // The first operating line that matches wins.
                    cableRides[actor] = ride; break;
                }
            }
            // With no ride, the actor's position is left untouched and false is returned.
            if (ride == null) return false;
            actor.inRopeway = true;
            // The walking flag is reset every frame, so only the stages that sample or set it
            // report walking.
            ride.walking = false;
            ride.elapsed += dt;
            var position = actor.model.transform.position;
            switch (ride.stage)
            {
                case CableRideStage.Approach:
                    position = ride.boarding.Sample(ride.elapsed, out ride.walking);
                    // When the approach walk ends, the rider starts waiting and takes the next
                    // number from a running ticket counter.
                    if (ride.elapsed >= ride.boarding.duration) { ride.stage = CableRideStage.Waiting; ride.ticket = nextCableTicket++; ride.elapsed = 0; }
                    break;
                case CableRideStage.Waiting:
                    position = ride.boarding.End;
                    var cabin = AvailableCableCabin(ride);
                    // The cabin and ride are linked both ways, and the platform position is stored
                    // as the start of the boarding step.
                    if (cabin != null) { ride.vehicle = cabin; cabin.rider = ride; ride.start = position; ride.stage = CableRideStage.Boarding; ride.elapsed = 0; RopewayBoardings++; }
                    break;
                case CableRideStage.Boarding:
                    // Boarding lasts 0.35 s. For example, at elapsed .175 the rider is halfway
                    // between the platform and the cabin.
                    position = Vector3.Lerp(ride.start, ride.cabin.position, Mathf.Clamp01(ride.elapsed / .35f)); ride.walking = true;
                    if (ride.elapsed >= .35f) { ride.stage = CableRideStage.Flight; ride.elapsed = 0; position = ride.cabin.position; }
                    break;
                case CableRideStage.Flight:
                    position = ride.cabin.position;
                    // The rider stays locked to the cabin until it reaches the destination end.
                    if (CabinAtDestination(ride)) { ride.start = position; ride.stage = CableRideStage.Disembarking; ride.elapsed = 0; }
                    break;
                case CableRideStage.Disembarking:
                    position = Vector3.Lerp(ride.start, ride.alighting.Start, Mathf.Clamp01(ride.elapsed / .35f)); ride.walking = true;
                    // The cabin is freed only after the 0.35 s step off.
                    if (ride.elapsed >= .35f) { ReleaseCableCabin(ride); ride.stage = CableRideStage.Alighting; ride.elapsed = 0; }
                    break;
                case CableRideStage.Alighting:
                    position = ride.alighting.Sample(ride.elapsed, out ride.walking);
                    // Completion is counted once because the stage moves to Complete, and the
                    // rider snaps to the goal.
                    if (ride.elapsed >= ride.alighting.duration) { ride.completed = true; ride.stage = CableRideStage.Complete; RopewayCompleted++; position = ride.goal; }
                    break;
                // A completed ride keeps the actor at its goal and still returns true until the
                // step changes.
                default: position = ride.goal; break;
            }
            actor.model.transform.position = position;
            return true;
        }
        public int TransportVehicleCount => transportVehicles.Count;
        public int TransportBusCount => transportVehicles.Count(v => v.connection.bus);
        public int TransportCarCount => transportVehicles.Count(v => !v.connection.bus);
        public int TransportPassengerCount => transportPassengers.Count;
        public int TransportReleasedPassengers => transportPassengers.Values.Count(p => p.released);
        public int TransportReturnedPassengers => transportPassengers.Values.Count(p => p.returned);
        /// <summary>
        /// Any state other than "Arriving" counts as arrived.
        /// </summary>
        public int TransportArrivedVehicles => transportVehicles.Count(v => v.state != "Arriving");
        public int TransportExitedVehicles => transportVehicles.Count(v => v.state == "Exited");
        public int TransportMovingFrames { get; private set; }
        public Transform[] TransportVehicles => transportVehicles.Select(v => v.root).ToArray();
        public Transform[] TransportGuestModels => transportPassengers.Keys.Select(a => a.model.transform).ToArray();
        /// <summary>
        /// Each route joins incoming, the three optional parking legs (null treated as empty) and
        /// outgoing, in that order.
        /// </summary>
        public Vector3[][] TransportRoutes => transportVehicles.Select(v => v.incoming.Concat(v.parkingIn ?? Enumerable.Empty<Vector3>())
            .Concat(v.parkingReverse ?? Enumerable.Empty<Vector3>()).Concat(v.parkingOut ?? Enumerable.Empty<Vector3>()).Concat(v.outgoing).ToArray()).ToArray();
        public Vector3Int[][] TransportVehicleNodes => transportVehicles.Select(v => v.connection.route.ToArray()).ToArray();
        /// <summary>
        /// An out-of-range index yields "Absent" instead of throwing.
        /// </summary>
        public string TransportVehicleState(int index) => index >= 0 && index < transportVehicles.Count ? transportVehicles[index].state : "Absent";
        /// <summary>
        /// Progress is travelled over distance, with distance floored at .01 to avoid division by
        /// zero. For example, 5 of 20 gives 0.25.
        /// </summary>
        public float TransportVehicleProgress(int index) => index >= 0 && index < transportVehicles.Count ? Mathf.Clamp01(transportVehicles[index].travelled / Mathf.Max(.01f, transportVehicles[index].distance)) : 0;
        public (int building, bool bus, Vector3Int node, Vector3 origin, Vector3 destination, bool released, bool returned)[] TransportGuestOrigins =>
            transportPassengers.Values.Select(p => (p.vehicle.connection.buildingId, p.vehicle.connection.bus, p.node, p.actor.route[0], p.actor.route[p.actor.route.Count - 1], p.released, p.returned)).ToArray();
        /// <summary>
        /// The caption is empty while no vehicle is shown.
        /// </summary>
        public string TransportDisplayCaption => TransportVehicleCount == 0 ? "" :
            $"代表表示：バス{TransportBusCount}台・車{TransportCarCount}台・交通客{TransportPassengerCount}人（月の全来訪者数とは別）";

        void ClearTransportDisplay()
        {
            // The root is deactivated first because Destroy only takes effect at the end of the
            // frame.
            if (transportRoot != null) { transportRoot.gameObject.SetActive(false); Destroy(transportRoot.gameObject); }
            transportRoot = null; transportVehicles.Clear(); transportPassengers.Clear(); TransportMovingFrames = 0;
        }
        int BeginTransportGuests(IEnumerable<TownTrip> trips, int budget, HashSet<int> covered)
        {
            // Nothing is spawned with no budget or while road transport is locked.
            if (budget <= 0 || !RoadTransportRules.Current(game.Save).unlocked) return 0;
            var connections = RoadTransportRules.Connections(game.Save).ToDictionary(c => c.buildingId);
            // A trip qualifies when it is not overnight and its transport building has a
            // connection whose bus flag and node match the trip.
            var eligible = trips.Where(t => !t.overnight && t.transportBuildingId > 0 &&
                connections.TryGetValue(t.transportBuildingId, out var connection) && connection.bus == t.byBus && connection.node == t.arrivalNode).ToArray();
            if (eligible.Length == 0) return 0;
            transportRoot = new GameObject("道路交通の代表車両").transform; transportRoot.SetParent(people, false);
            // At most min(6, budget) trips are chosen, and covered is copied so the chooser cannot
            // change the caller's set.
            var chosen = RepresentativeTrips(eligible, Mathf.Min(6, budget), new HashSet<int>(covered));
            var order = 0;
            // Each bus carries all chosen bus trips for one building and starts 1.6 s after the
            // previous vehicle.
            foreach (var group in chosen.Where(t => t.byBus).GroupBy(t => t.transportBuildingId))
                AddTransportVehicle(connections[group.Key], group.ToList(), order++ * 1.6f);
            // Car trips are grouped by party key into at most two cars, offset by an extra 1.8 s.
            // With one bus at 0, the cars start at 3.4 and 5.0.
            foreach (var party in chosen.Where(t => !t.byBus).Select((t, i) => (trip: t, key: GuestDisplaySampler.PartyKey(t, i))).GroupBy(x => x.key).Take(2))
                AddTransportVehicle(connections[party.First().trip.transportBuildingId], party.Select(x => x.trip).ToList(), 1.8f + order++ * 1.6f);
            // Only trips whose guest actually became a passenger mark their stops covered, using
            // itinerary when it is non-empty and stops otherwise.
            foreach (var trip in chosen.Where(t => transportPassengers.Keys.Any(a => a.guest == t.guest)))
                foreach (var stop in trip.itinerary.Count > 0 ? trip.itinerary : trip.stops) covered.Add(stop);
            // The return value is the number of passengers created, not the number of trips
            // chosen.
            return transportPassengers.Count;
        }
        internal bool ApproachUnderConstruction => worksRoot != null;
        void StartApproachWorks()
        {
            // Works start only with an access root, at least one access cell and paving due this
            // month.
            if (accessRoot == null || game.Save.access?.cells?.Count is not > 0 || !RoadTransportRules.PavingThisMonth(game.Save, game.Pending)) return;
            worksRoot = new GameObject("入口道の舗装工事").transform; worksRoot.SetParent(accessRoot, false);
        }
        void AdvanceApproachWorks(float progress)
        {
            if (worksRoot == null) return;
            // The paved target follows progress between .05 and .94. For 10 cells at progress .5,
            // InverseLerp gives about .506, so the target is 6.
            var cells = game.Save.access.cells; var target = Mathf.CeilToInt(cells.Count * Mathf.InverseLerp(.05f, .94f, progress));
            // At most one section is paved per call, so the works catch up gradually.
            if (pavedSections < target) PaveApproachSection(cells[pavedSections++]);
        }
        void PaveApproachSection(Vector2Int cell)
        {
            var tile = new Building { kind = BuildingKind.MotorRoad, x = cell.x, z = cell.y };
            var model = MotorRoadArt.Create(game.Save, tile, true); model.transform.SetParent(worksRoot, false);
            model.transform.localPosition = Position(cell.x, cell.y);
            var surface = RoadSurface.WaterSpan(game.Save, cell.x, cell.y) ?
                RoadSurface.ConformMotorBridge(model, Landscape) : RoadSurface.ConformMotorRoad(model, Landscape);
            // The new surface stays disabled during works; opening the road enables its
            // MeshCollider again.
            surface.enabled = false;
            // Old entrance renderers under the new tile are hidden and recorded so the works can
            // be undone.
            if (legacyAccessModels.TryGetValue(cell, out var old) && old != null)
                foreach (var renderer in old.GetComponentsInChildren<Renderer>())
                    if (!renderer.forceRenderingOff) { renderer.forceRenderingOff = true; coveredStone.Add(renderer); }
            Batch(model);
        }
        void EndApproachWorks()
        {
            // Renderers destroyed in the meantime are skipped.
            foreach (var renderer in coveredStone) if (renderer != null) renderer.forceRenderingOff = false;
            coveredStone.Clear(); pavedSections = 0;
            if (worksRoot != null) { worksRoot.gameObject.SetActive(false); Destroy(worksRoot.gameObject); worksRoot = null; }
        }
        void ResetTransportRoadModels()
        {
            // Only references are cleared here; accessRoot itself is not destroyed.
            EndApproachWorks();
            accessRoot = null;
            motorTileModels.Clear(); legacyAccessModels.Clear();
        }
        /// <summary>
        /// A node counts as motor-walking on the ground floor when it holds a motor road, or when
        /// it is a reserved access cell and transport is unlocked.
        /// </summary>
        bool MotorWalkingNode(Vector3Int node) => node.y == 0 &&
            (StudyRules.At(game.Save, node.x, node.z, 0)?.kind == BuildingKind.MotorRoad ||
             (TownAccess.Reserved(game.Save, node.x, node.z) && RoadTransportRules.Current(game.Save).unlocked));
        // 町の入口予約地にある地上の建物モデルを旧入口として記録する。
        void RegisterLegacyAccess(Building building, GameObject model)
        { if (building.floor == 0 && TownAccess.Reserved(game.Save, building.x, building.z)) legacyAccessModels[new Vector2Int(building.x, building.z)] = model; }
        GameObject BuildMotorTile(Building building, Transform parent, bool access)
        {
            var model = MotorRoadArt.Create(game.Save, building, access);
            model.name = access ? "自動整備された入口車道" : "車道・道路橋 #" + building.id;
            model.transform.SetParent(parent, false); model.transform.localPosition = Position(building.x, building.z);
            var water = RoadSurface.WaterSpan(game.Save, building.x, building.z);
            // The tile's conformed collider joins walkSurfaces, and the model replaces any earlier
            // entry for its cell.
            walkSurfaces.Add(water ? RoadSurface.ConformMotorBridge(model, Landscape) : RoadSurface.ConformMotorRoad(model, Landscape));
            motorTileModels[new Vector2Int(building.x, building.z)] = model;
            return model;
        }
        // 保存済みの車道を即時に表示へ反映する。
        public void RefreshTransportAccess()
        {
            if (game == null || models == null) return;
            // 工事中に建設できる状態なら、残りを舗装して入口道を開通させる。
            if (worksRoot != null && pavedSections > 0 && RoadTransportRules.CanBuild(game.Save))
            {
                var cells = game.Save.access.cells; while (pavedSections < cells.Count) PaveApproachSection(cells[pavedSections++]);
                foreach (var old in legacyAccessModels.Values) if (old != null) { old.SetActive(false); Destroy(old); }
                walkSurfaces.RemoveAll(collider => collider == null);
                legacyAccessModels.Clear();
                // This relies on worksRoot's children being the paved cells in cell order, one
                // child per cell.
                for (var i = 0; i < cells.Count; i++)
                {
                    var model = worksRoot.GetChild(i).gameObject; model.name = "自動整備された入口車道";
                    var collider = model.GetComponent<MeshCollider>(); collider.enabled = true;
                    walkSurfaces.Add(collider); motorTileModels[cells[i]] = model;
                }
                // The opened road stays in the scene; only the reference is cleared, so
                // EndApproachWorks will not destroy it.
                coveredStone.Clear(); pavedSections = 0; worksRoot.name = "開通した入口道"; worksRoot = null;
                return;
            }
            // Otherwise any works are cancelled and the access road is rebuilt from scratch.
            EndApproachWorks();
            if (accessRoot != null)
            {
                var old = accessRoot; old.gameObject.SetActive(false);
                // Colliders and tile entries under the old root are removed before it is
                // destroyed, so no stale references remain.
                walkSurfaces.RemoveAll(collider => collider == null || collider.transform.IsChildOf(old));
                foreach (var key in motorTileModels.Where(p => p.Value == null || p.Value.transform.IsChildOf(old)).Select(p => p.Key).ToArray()) motorTileModels.Remove(key);
                Destroy(old.gameObject); accessRoot = null;
            }
            var open = RoadTransportRules.Current(game.Save).unlocked;
            foreach (var entry in legacyAccessModels)
            {
                if (entry.Value == null) continue;
                // The legacy entrance is shown only while transport is locked, and once it is open
                // its colliders leave the walk surfaces.
                entry.Value.SetActive(!open);
                if (open) walkSurfaces.RemoveAll(collider => collider == null || collider.transform.IsChildOf(entry.Value.transform));
            }
            BuildAccess();
        }
        Vector3 MotorShoulder(Vector3Int node, Vector3 point)
        {
            if (!MotorWalkingNode(node)) return point;
            // Openings decide the road's direction: if any opening has a nonzero y, the point
            // shifts 0.85 along -x, otherwise along +z, and the height is then resampled for road
            // or bridge.
            var open = MotorRoadArt.Openings(game.Save, new Building { x = node.x, z = node.z }, TownAccess.Reserved(game.Save, node.x, node.z));
            var lengthwise = open.Any(side => side.y != 0);
            point += (lengthwise ? Vector3.left : Vector3.forward) * .85f;
            point.y = RoadSurface.WalkHeight(Landscape, point.x, point.z, RoadSurface.WaterSpan(game.Save, node.x, node.z));
            return point;
        }
    }
}
