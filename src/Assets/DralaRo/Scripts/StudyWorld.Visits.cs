/*
 * Builds the animated population for a session and controls which facility slots its members hold
 * and whether they can be seen. Begin clears earlier actors and counters, reloads paths, the walk
 * graph and entrances from the save, then creates overnight guests, day visitors and staff as
 * Actors. Each Actor owns a list of world points in route. Arrive and Depart add the walking legs
 * in and out, and Visit adds a trip into one building and back out, storing Use records keyed by
 * route index in uses, entryUses and exitUses. At run time StartUse and ReleaseUse claim and free
 * (building id, slot) pairs in the shared occupied map, and ApplyActorVisibility switches
 * renderers by floor and interior view.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    public sealed partial class StudyWorld : MonoBehaviour
    {
        /// <summary>
        /// Adds a round trip into building b to actor.route and leaves current on the building's
        /// door node. A building with no entrance adds nothing. A non-null staffPose replaces the
        /// pose, fixes the duration at 4.2 and, in activity rooms, can stop the actor short of the
        /// point.
        /// </summary>
        void Visit(Actor actor, ref Vector3Int current, Building b, GuestPose? staffPose = null)
        {
            if (!entrances.ContainsKey(b.id)) return;
            // side points outward from the footprint through the door. For a building at x=3 with
            // W=2, a door at x=5 gives right; if x is not past either edge, the z tests choose
            // back or forward.
            var door = DoorNode(b); var p = NodePoint(door); var side = door.x < b.x ? Vector3.left : door.x >= b.x + b.W ? Vector3.right : door.z < b.z ? Vector3.back : Vector3.forward;
            actor.route.AddRange(Travel(actor, current, door));
            // When the last point is a walking step, it is pushed 0.27 along the cross of -side
            // and up, so arrivals keep to one side of the door. The exit point added near the end
            // of Visit uses the opposite cross and so keeps to the other side.
            if (actor.route.Count > 0 && actor.walkingSteps.Contains(actor.route.Count - 1))
                actor.route[actor.route.Count - 1] = p + Vector3.Cross(-side, Vector3.up) * .27f;
            // This is the index the first approach or use point will get, and it becomes the key
            // into entryUses.
            int entryWalkIndex = actor.route.Count;
            // && binds tighter than ||, so rest kinds count as open unless they are the after-bath
            // lounge; view decks, open baths and any catalogue offer marked openAir are open as
            // well.
            bool open = GuestSegments.IsRest(b.kind) && b.kind != BuildingKind.AfterBathLounge || b.kind == BuildingKind.ViewDeck || b.kind == BuildingKind.OpenBath || FacilityCatalogue.Offer(b.kind)?.openAir == true;
            // Open facilities default to the footprint centre raised to the floor height plus
            // 0.15; closed ones default to 1.5 inside the door.
            var use = open ? Position(b.x + (b.W - 1) * .5f, b.z + (b.H - 1) * .5f) + Vector3.up * (b.floor * StudyRules.FloorHeight + .15f) : p - side * 1.5f;
            var facing = -side; List<Vector3> approach = new(); float seatHeight = -1; GuestPose pose = GuestPose.Rest; int slot = 0;
            // A placed visual's use and look markers take priority; facing changes only when the
            // flat look vector has a squared length above 0.01.
            if (facilityVisuals.TryGetValue(b.id, out var visual))
            {
                use = visual.transform.TransformPoint(visual.localUse);
                var look = visual.transform.TransformPoint(visual.localLook) - use; look.y = 0; if (look.sqrMagnitude > .01f) facing = look.normalized;
            }
            // assigned counts every visit made to each building, so successive actors rotate
            // through its points; the first visitor gets index 0.
            int assignedIndex = assigned.TryGetValue(b.id, out var count) ? count : 0; assigned[b.id] = assignedIndex + 1;
            if (open && outdoorActivities.TryGetValue(b.id, out var points) && points.Length > 0)
            {
                // Points are handed out round-robin: with 3 points, the fourth visitor reuses
                // points[0].
                var point = points[assignedIndex % points.Length]; use = point.transform.position; facing = point.transform.forward; pose = point.pose; seatHeight = point.seatHeight; slot = point.GetInstanceID();
                // viewing lies 0.65 in front of the point and is the last approach step before the
                // use.
                var viewing = use + facing * .65f;
                // When the door lies behind the point, the actor walks round the footprint side
                // instead of crossing it.
                if (Vector3.Dot(p - use, facing) < -.05f)
                {
                    var right = point.transform.right;
                    // Takes the side of the point's right axis that is closer to the door.
                    var direction = Vector3.Dot(p - use, right) >= 0f ? 1f : -1f;
                    var center = centers[b.id]; center.y = use.y;
                    // Half the footprint length along the right axis; with right=(1,0,0) and W=3
                    // it is 1.5 cells.
                    var radius = (Mathf.Abs(right.x) * b.W + Mathf.Abs(right.z) * b.H) * StudyRules.CellSize * .5f;
                    // The two waypoints sit 0.08 beyond the footprint edge, one level with the
                    // door and one level with the viewing spot along facing.
                    var entry = center + right * direction * (radius + .08f);
                    var first = entry + facing * Vector3.Dot(p - center, facing); first.y = use.y; approach.Add(first);
                    var second = entry + facing * Vector3.Dot(viewing - center, facing); second.y = use.y; approach.Add(second);
                }
                approach.Add(viewing);
            }
            // Activity rooms serve closed buildings and outdoor or plaza kinds, so for those kinds
            // this block can replace the open-air approach chosen above.
            if ((!open || MoreGuestFacilities.Outdoor(b.kind) || InnExpansion.Plaza(b.kind)) && activityRooms.TryGetValue(b.id, out var room) && room.points.Length > 0)
            {
                // The path starts 1.36 inside the door, at the room's height plus 0.22.
                var start = p - side * 1.36f; start.y = room.transform.position.y + .22f; bool inside = false;
                // Tries the points in turn, starting at assignedIndex, and keeps the first one
                // room.Route can reach.
                for (int option = 0; option < room.points.Length; option++)
                {
                    var point = room.points[(assignedIndex + option) % room.points.Length];
                    var route = room.Route(start, point);
                    if (route == null) continue;
                    inside = true; approach.Clear(); approach.Add(start); approach.AddRange(route);
                    use = point.transform.position; facing = point.transform.forward;
                    pose = point.pose; seatHeight = point.seatHeight; slot = point.GetInstanceID();
                    // Staff with a pose other than Rest stand at the route's end, facing the point
                    // rather than sitting on it.
                    if (staffPose.HasValue && staffPose != GuestPose.Rest)
                    {
                        use = route[^1]; facing = (point.transform.position - use).normalized; seatHeight = -1;
                    }
                    break;
                }
                // When no point is reachable the visit ends at the door; the walk to the door
                // stays in the route and the assigned count has already gone up.
                if (!inside) { current = door; return; }
            }
            // Footbaths have three seats on each of two bands; the band is picked by which local
            // side the door faces.
            if (b.kind == BuildingKind.Footbath)
            {
                // local is side expressed in the building's unrotated frame.
                var rotation = Quaternion.Euler(0, b.rotated ? 90 : 0, 0); var local = Quaternion.Inverse(rotation) * side;
                // Seats 0, 1 and 2 give lateral offsets of -0.66, 0 and 0.66; slot becomes 100 to
                // 105, with 103 to 105 on the positive band.
                var seat = assignedIndex % 3; var band = local.z >= 0 ? 1 : -1; var lateral = (seat - 1) * .66f;
                slot = 100 + (band > 0 ? 3 : 0) + seat; seatHeight = .48f; pose = GuestPose.Rest;
                var center = Position(b.x + (b.W - 1) * .5f, b.z + (b.H - 1) * .5f) + Vector3.up * (b.floor * StudyRules.FloorHeight);
                // A door on a local x side first adds a waypoint past the end of the footprint, so
                // the actor goes round onto the band.
                if (Mathf.Abs(local.x) > .5f) approach.Add(center + rotation * new Vector3(local.x * (StudyRules.Def(b.kind).w * 1.15f), .09f, band * 1.06f));
                approach.Add(center + rotation * new Vector3(lateral, .09f, band * 1.06f));
                use = center + rotation * new Vector3(lateral, .13f, band * .76f);
                facing = rotation * new Vector3(0, 0, -band);
            }
            // A racecourse scene replaces the whole approach with its own points converted to
            // world space.
            if (b.kind == BuildingKind.Racecourse && facilityVisuals.TryGetValue(b.id, out var racecourse) && racecourse.GetComponent<InnRacecourseScene>() is var scene && scene != null)
            { approach.Clear(); approach.AddRange(scene.VisitorApproach.Select(scene.transform.TransformPoint)); }
            // Closed buildings pass the approach through AddIndoor with the floor instead of
            // adding it straight to the route.
            if (open) actor.route.AddRange(approach); else AddIndoor(actor, approach, b.floor);
            // Marks the index the use point will take as indoors on b.floor.
            if (!open) actor.indoorSteps[actor.route.Count] = b.floor;
            actor.route.Add(use);
            // Duration is 4.2 for staff, 2.4 for Browse, 3.4 for Rest and 3 otherwise; a near-zero
            // facing falls back to -side.
            actor.uses[actor.route.Count - 1] = new() { indoors = !open, seatHeight = seatHeight, duration = staffPose != null ? 4.2f : pose == GuestPose.Browse ? 2.4f : pose == GuestPose.Rest ? 3.4f : 3f, facing = facing.sqrMagnitude > .01f ? facing : -side, buildingId = b.id, slot = slot, floor = b.floor, pose = staffPose ?? pose, genderGate = GenderDisplayBath(b.kind) };
            var entryUse = actor.uses[actor.route.Count - 1];
            // Filing the same Use under entryWalkIndex links the first inner step to this visit.
            actor.entryUses[entryWalkIndex] = entryUse;
            // The approach is replayed in reverse, so the actor leaves by the way it came in.
            for (int i = approach.Count - 1; i >= 0; i--)
            {
                if (!open) actor.indoorSteps[actor.route.Count] = b.floor;
                actor.route.Add(approach[i]);
            }
            if (TownEconomy.IsTownFacility(b.kind)) VisualTownStops.Add(b.id);
            // Marks the exit point as a walking step; it is then offset sideways by the cross of
            // side and up.
            actor.walkingSteps.Add(actor.route.Count);
            actor.route.Add(p + Vector3.Cross(side, Vector3.up) * .27f);
            // The exit point carries the same Use, keyed at its own index.
            actor.exitUses[actor.route.Count - 1] = entryUse;
            current = door;
        }
        /// <summary>
        /// The optional covered set is handed to the sampler together with the limit.
        /// </summary>
        static List<TownTrip> RepresentativeTrips(IEnumerable<TownTrip> source, int maximum, HashSet<int> covered = null) =>
            GuestDisplaySampler.SelectParties(source, maximum, covered);
        /// <summary>
        /// Attaches the walking party first, then sets the parent, appearance and motion. Motion is
        /// seeded with offset×7 rounded, and crowdOrder is the actor's position in actors.
        /// </summary>
        void PrepareActor(Actor a)
        {
            AttachWalkingParty(a);
            a.model.transform.SetParent(people, false);
            GuestAppearance.Apply(a.model, a.guest);
            a.motion = a.model.AddComponent<InnGuestMotion>(); a.motion.Initialize(Mathf.RoundToInt(a.offset * 7));
            a.renderers = a.model.GetComponentsInChildren<Renderer>(true);
            a.crowdOrder = actors.Count;
            actors.Add(a);
        }
        void ApplyActorVisibility(Actor a)
        {
            // Ropeway riders are shown whenever they are not waiting to arrive, whatever the
            // floor.
            if (a.inRopeway)
            {
                foreach (var renderer in a.renderers) renderer.enabled = !a.waitingArrival;
                return;
            }
            // An actor counts as inside only when not waiting at a facility: the active use
            // decides this while in use, otherwise the indoor mark on the current step does.
            bool inside = a.waitingFacility == 0 && (a.usingFacility ? a.activeUse.indoors : a.indoorSteps.ContainsKey(a.step));
            // Without a stored floor, the floor comes from height: y = 0.13 + 1.5×FloorHeight
            // floors to 1, and negative results become 0.
            int floor = a.usingFacility ? a.activeUse.floor : a.indoorSteps.TryGetValue(a.step, out var value) ? value : Mathf.Max(0, Mathf.FloorToInt((a.model.transform.position.y - .13f) / StudyRules.FloorHeight));
            // Indoor actors show only in interior view on the current floor, and interior view
            // also hides anyone above the current floor.
            bool visible = !a.waitingArrival && !TransportPassengerHidden(a) && (!inside || Interior && floor == CurrentFloor) && (!Interior || floor <= CurrentFloor);
            foreach (var renderer in a.renderers) renderer.enabled = visible;
        }
        bool StartUse(Actor a, Use use, bool immediate = false)
        {
            // Only positive building ids go through TryEnterFacility; the staff reception fallback
            // uses a negative id and skips it.
            if (use.buildingId > 0 && !TryEnterFacility(a, use, immediate)) return false;
            var key = (use.buildingId, use.slot);
            // A slot held by another actor refuses the use; the same actor may claim it again.
            if (occupied.TryGetValue(key, out var current) && current != a) return false;
            occupied[key] = a;
            a.departingUse = null;
            a.activeUse = use; a.usingFacility = true; a.wait = use.duration;
            // Immediate starts snap the rotation and pose at once, dividing seat height by world
            // scale (at least 0.1).
            if (immediate)
            {
                a.model.transform.rotation = Quaternion.LookRotation(use.facing);
                a.motion.Tick(0, 0, use.pose, use.seatHeight / Mathf.Max(.1f, a.model.transform.lossyScale.y), 1);
            }
            return true;
        }
        void ReleaseUse(Actor a)
        {
            if (a.activeUse != null)
            {
                // A visit counts as completed only when its wait has run out; an early release
                // frees the slot without counting.
                if (a.usingFacility && a.wait <= 0)
                {
                    CompletedVisualVisits++;
                    if (VisualTownStops.Contains(a.activeUse.buildingId)) CompletedTownStops.Add(a.activeUse.buildingId);
                }
                occupied.Remove((a.activeUse.buildingId, a.activeUse.slot));
            }
            // The seated body keeps its rotation/height while it stands away.
            a.departingUse = a.activeUse != null && a.activeUse.sit ? a.activeUse : null;
            // departureOrigin records the spot the actor stands up from.
            a.departureOrigin = a.model.transform.position;
            a.usingFacility = false; a.activeUse = null;
        }
        void StartAlreadyInside(Actor a, int useIndex)
        {
            // Puts an actor straight into a use on its schedule; if the slot is taken, it leaves
            // the facility.
            if (!a.uses.TryGetValue(useIndex, out var use)) return;
            if (!StartUse(a, use, true)) { LeaveFacility(a); return; }
            // step becomes the index after the use, so movement resumes from there.
            a.initiallyInside = true; a.waitingArrival = false; a.step = useIndex + 1;
            a.model.transform.position = a.route[useIndex];
        }
        public void Begin()
        {
            // Counters and town-stop sets are reset before any Visit adds to them again.
            ClearActors();
            CompletedVisualVisits = 0;
            ReturnedVisitors = 0;
            VisualTownStops.Clear();
            CompletedTownStops.Clear();
            paths = StudyRules.Paths(game.Save);
            walkGraph = FloorRules.Graph(game.Save, true);
            entrances = FloorRules.Entrances(game.Save);
            var connected = StudyRules.Connected(game.Save);
            var beds = connected.Where(b => StudyRules.Def(b.kind).beds > 0).ToList();
            var trips = game.Pending.town?.trips ?? new List<TownTrip>();
            int nights = beds.Count == 0 ? 0 : Mathf.Min(14, Mathf.CeilToInt(game.Pending.nights / StudyRules.Days(game.Save.month)));
            // Scaled by 0.45 and capped at 16: 300 visitors over 30 days gives 4.5, rounded up to
            // 5.
            int dayVisitors = Mathf.Min(16, Mathf.CeilToInt((game.Pending.town?.dayVisitors ?? 0) / StudyRules.Days(game.Save.month) * .45f));
            if (dayVisitors > 0) dayVisitors = Mathf.Max(4, dayVisitors);
            if (nights > 0) nights = Mathf.Max(4, nights);
            // This one set goes to the transport, day and overnight selections, so each trip is
            // tracked across all three.
            var representedTrips = new HashSet<int>();
            int transportGuests = BeginTransportGuests(trips, dayVisitors, representedTrips);
            var dayTrips = RepresentativeTrips(trips.Where(t => !t.overnight && t.transportBuildingId == 0), dayVisitors - transportGuests, representedTrips);
            var overnightTrips = RepresentativeTrips(trips.Where(t => t.overnight), nights, representedTrips);
            // Sampled overnight trips set the actor count; without any, actors are made with a
            // null trip.
            if (overnightTrips.Count > 0) nights = overnightTrips.Count;
            for (int i = 0; i < nights; i++)
            {
                var trip = overnightTrips.Count == 0 ? null : overnightTrips[i % overnightTrips.Count];
                // Arrivals are staggered by 0.42 per index plus a golden-ratio fraction of 0.32,
                // so i=1 waits about 0.62; returnGap is 18/nights kept between 1.6 and 12.
                var a = new Actor { model = MountainInn.InnArt.Person(i, false), guest = trip?.guest, visitor = true,
                    waitingArrival = true, wait = i * .42f + Mathf.Repeat(i * .618034f, 1) * .32f, offset = i * 1.37f,
                    returnGap = Mathf.Clamp(18f / Mathf.Max(1, nights), 1.6f, 12f) };
                PrepareActor(a); a.model.name = $"宿泊の代表客 {i + 1} {a.guest?.Label}";
                Vector3Int current;
                // Transport arrivals start at the trip's arrival node instead of walking the
                // access cells.
                if (trip?.transportBuildingId > 0)
                {
                    current = trip.arrivalNode; a.route.Add(NodePoint(current)); a.model.transform.position = a.route[0];
                }
                else current = Arrive(a, true);
                // center is the middle of actor i's share of all beds. With capacities 4 and 2 and
                // 4 nights, i=0 gives 0.75 and the first bed; i=3 gives 5.25 and the second.
                var center = (i + .5f) * beds.Sum(b => StudyRules.Def(b.kind).beds) / nights;
                var bed = beds[0]; foreach (var b in beds) { bed = b; center -= StudyRules.Def(b.kind).beds; if (center < 0) break; }
                // A connected room named by the trip overrides the spread choice.
                if (trip?.roomBuildingId > 0) bed = beds.FirstOrDefault(b => b.id == trip.roomBuildingId) ?? bed;
                var stops = new List<Building> { bed };
                var lobby = connected.FirstOrDefault(b => b.kind == BuildingKind.ReceptionLobby); if (lobby != null) stops.Add(lobby);
                foreach (var kind in new[] { BuildingKind.Dining, BuildingKind.Bath, BuildingKind.OpenBath, BuildingKind.Shop })
                {
                    // With a valid service policy, dining is skipped without inn meals and baths
                    // are skipped for private-room baths.
                    if (game.Pending.servicePolicy?.Valid == true)
                    {
                        if (kind == BuildingKind.Dining && trip?.hasInnMeals != true) continue;
                        if ((kind == BuildingKind.Bath || kind == BuildingKind.OpenBath) && trip?.privateRoomBath == true) continue;
                    }
                    // One building per kind is added, rotated by i when there are several.
                    var choices = connected.Where(v => kind == BuildingKind.Dining ? InnExpansion.Dining(v.kind) : v.kind == kind).ToArray(); if (choices.Length > 0) stops.Add(choices[i % choices.Length]);
                }
                foreach (var stop in stops) Visit(a, ref current, stop);
                // The itinerary is used if it has entries, otherwise the stops; ids not found in
                // the save are skipped.
                if (trip != null) foreach (var id in trip.itinerary.Count > 0 ? trip.itinerary : trip.stops)
                    { var stop = game.Save.buildings.Find(v => v.id == id); if (stop != null) Visit(a, ref current, stop); }
                Depart(a, current);
                // Start a few residents inside now that their schedule exists.
                int initialInside = Mathf.Min(4, Mathf.CeilToInt(nights * .5f));
                if (i < initialInside && a.party == null && a.uses.Count > 0)
                {
                    var indexes = a.uses.Keys.OrderBy(v => v).ToArray();
                    // Spreads the starting uses across the schedule: with 4 actors, i=0 starts at
                    // the first use and i=3 at the last.
                    int index = initialInside == 1 ? 0 : Mathf.RoundToInt(i * (indexes.Length - 1f) / (initialInside - 1));
                    StartAlreadyInside(a, indexes[index]);
                }
            }
            int day = 0;
            foreach (var dayTrip in dayTrips)
            {
                var a = new Actor { model = MountainInn.InnArt.Person(60 + day, false), guest = dayTrip.guest,
                    visitor = true, dayVisitor = true, waitingArrival = true, wait = day * .62f + Mathf.Repeat(day * .618034f, 1) * .42f,
                    offset = day + 60, returnGap = Mathf.Clamp(22f / Mathf.Max(1, dayVisitors), 1.8f, 14f) };
                PrepareActor(a); a.model.name = $"日帰りの代表客 {a.guest?.Label} {dayTrip.purpose}";
                var current = Arrive(a, false);
                // Day visitors wanting the inn bath go first to the first connected bath or open
                // bath.
                if (dayTrip.innDayBath)
                {
                    var bath = connected.FirstOrDefault(b => b.kind == BuildingKind.Bath || b.kind == BuildingKind.OpenBath);
                    if (bath != null) Visit(a, ref current, bath);
                }
                foreach (var id in dayTrip.itinerary.Count > 0 ? dayTrip.itinerary : dayTrip.stops)
                { var stop = game.Save.buildings.Find(v => v.id == id); if (stop != null) Visit(a, ref current, stop); }
                Depart(a, current);
                // Integer division: 5 visitors give 1, and a single actor starts at its last use.
                int initialInside = dayVisitors / 3;
                if (day < initialInside && a.party == null && a.uses.Count > 0)
                {
                    var indexes = a.uses.Keys.OrderBy(v => v).ToArray();
                    int index = initialInside == 1 ? indexes.Length - 1 : Mathf.RoundToInt(day * (indexes.Length - 1f) / (initialInside - 1));
                    StartAlreadyInside(a, indexes[index]);
                }
                day++;
            }
            // Each staff member owns a deterministic interior routine.
            foreach (var e in game.Save.staff)
            {
                // Cooking goes to the kitchen, cleaning to rooms, service to dining, and other
                // roles to the staff room.
                var kind = e.role == StaffRole.Cooking ? BuildingKind.Kitchen : e.role == StaffRole.Cleaning ? BuildingKind.Room : e.role == StaffRole.Service ? BuildingKind.Dining : BuildingKind.StaffRoom;
                var task = connected.FirstOrDefault(b => kind == BuildingKind.Dining ? InnExpansion.Dining(b.kind) : b.kind == kind);
                // Staff whose index is below the meal count eat in the canteen; the others, or all
                // when there is no canteen, rest in the staff room.
                var canteen = game.Save.staff.IndexOf(e) < InnExpansion.StaffMeals(game.Save)
                    ? connected.FirstOrDefault(b => b.kind == BuildingKind.StaffCanteen) : null;
                canteen ??= connected.FirstOrDefault(b => b.kind == BuildingKind.StaffRoom);
                // Staff start and end their loop at node (5,0,0).
                var center = new Vector3Int(5, 0, 0); var current = center;
                var a = new Actor { model = MountainInn.InnArt.Person(e.id, true), offset = e.id * 1.37f, wait = e.id * .35f };
                PrepareActor(a); a.model.name = $"従業員 {e.name} / {e.role}";
                a.model.transform.position = NodePoint(center); a.route.Add(NodePoint(center));
                // Reception prefers an undamaged booking centre, then the lobby, and otherwise
                // greets at a fixed use stored at index 0.
                if (e.role == StaffRole.Reception && connected.Any(b => b.kind == BuildingKind.DirectBookingCenter && !b.fireDamaged))
                    Visit(a, ref current, connected.First(b => b.kind == BuildingKind.DirectBookingCenter && !b.fireDamaged), GuestPose.Work);
                else if (e.role == StaffRole.Reception && connected.Any(b => b.kind == BuildingKind.ReceptionLobby))
                    Visit(a, ref current, connected.First(b => b.kind == BuildingKind.ReceptionLobby), GuestPose.Greet);
                else if (e.role == StaffRole.Reception)
                    a.uses[0] = new Use { indoors = true, floor = 0, buildingId = -e.id, slot = 0, duration = 4.2f, pose = GuestPose.Greet, facing = Vector3.back };
                else if (task != null) Visit(a, ref current, task, e.role == StaffRole.Rest ? GuestPose.Rest : e.role == StaffRole.Service ? GuestPose.Greet : GuestPose.Work);
                if (canteen != null && canteen != task) Visit(a, ref current, canteen, GuestPose.Rest);
                a.route.AddRange(Travel(a, current, center)); if (a.route.Count == 0) a.route.Add(Position(5, 0));
            }
            // These steps run after every actor has its route, and visibility is set once
            // positions are placed.
            StartApproachWorks();
            ArrangeWalkingParties();
            foreach (var actor in actors) ApplyActorVisibility(actor);
            BeginRobotPatrols();
            SetRopewayStationOperating(true);
        }
        /// <summary>
        /// Returns the node that later travel starts from: (5,0,0) for overnight guests and the
        /// town access root for day visitors.
        /// </summary>
        Vector3Int Arrive(Actor actor, bool hotel)
        {
            if (game.Save.access?.cells?.Count > 0)
            {
                var cells = game.Save.access.cells.Select(p => new Vector3Int(p.x, 0, p.y)).ToArray();
                // The walk follows the access cells from the first cell onward.
                actor.route.AddRange(WalkingNodes(actor, cells, cells[0]));
                int walkingEnd = actor.route.Count - 1;
                bool nearInn = false;
                if (hotel)
                {
                    var target = game.Save.access.Join;
                    // Overnight guests carry on from the join point to node (5,0,0).
                    var route = FloorRules.Route(walkGraph, target, new Vector3Int(5, 0, 0));
                    actor.route.AddRange(WalkingNodes(actor, route, target));
                    nearInn = route.Count > 0;
                    var previous = target; foreach (var node in route)
                    {
                        // nearInn holds only when the route is non-empty, stays on y=0 and moves
                        // one cell per step from the join point.
                        if (node.y != 0 || Mathf.Abs(node.x - previous.x) + Mathf.Abs(node.z - previous.z) > 1) { nearInn = false; break; }
                        previous = node;
                    }
                    // A near route lets the starting position be placed along the inn leg as well.
                    if (nearInn) walkingEnd = actor.route.Count - 1;
                }
                PlaceApproachingGuest(actor, walkingEnd, nearInn);
            }
            else { actor.route.Add(NodePoint(new Vector3Int(5, 0, 0))); actor.model.transform.position = actor.route[0]; }
            return hotel ? new Vector3Int(5, 0, 0) : TownAccess.Root(game.Save);
        }
        // Stand back from the spawn node by the actual walking remainder.
        void PlaceApproachingGuest(Actor actor, int approachEnd, bool nearInn)
        {
            var route = actor.route;
            actor.model.transform.position = route[0];
            var representative = actor.party?.members[0] ?? actor;
            // The party's first member sets the shared distance, and partySlot spaces members 0.57
            // apart.
            float remaining = 2.3f + WalkingVariation(representative, 2) * (nearInn ? 4.6f : 12) + actor.partySlot * .57f;
            // Walks backwards from approachEnd, subtracting segment lengths. With 3 remaining, a
            // last segment of 2 and one of 4 before it, the actor stands 1 unit back from the
            // start of the last segment; if the route is too short, it stays at route[0].
            for (int i = approachEnd; i > 0; i--)
            {
                var delta = route[i] - route[i - 1]; float length = delta.magnitude;
                if (length < .001f) continue;
                if (remaining <= length)
                {
                    actor.model.transform.position = route[i] - delta * (remaining / length);
                    delta.y = 0;
                    if (delta.sqrMagnitude > .001f) actor.model.transform.rotation = Quaternion.LookRotation(delta);
                    // step = i sends the actor on towards route[i], and arrival waiting ends.
                    actor.step = i; actor.wait = 0; actor.waitingArrival = false;
                    return;
                }
                remaining -= length;
            }
        }
        void Depart(Actor actor, Vector3Int from)
        {
            // Return along the access cells; the hotel root remains when the save has none.
            if (game.Save.access?.cells?.Count > 0)
            {
                // Goes to the join point first, then walks the access cells in reverse.
                actor.route.AddRange(Travel(actor, from, game.Save.access.Join));
                var cells = game.Save.access.cells.AsEnumerable().Reverse().Select(p => new Vector3Int(p.x, 0, p.y)).ToArray();
                actor.route.AddRange(WalkingNodes(actor, cells, game.Save.access.Join));
                return;
            }
            // Without access cells, departure ends at node (5,0,0).
            actor.route.AddRange(Travel(actor, from, new Vector3Int(5, 0, 0)));
        }
    }
}
