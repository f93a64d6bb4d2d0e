/*
 * Moves guests and visitors through the operating inn each frame, and builds the cable-car loops
 * and the plot grid mesh. LateUpdate first ticks lift doors, transport and ropeway cabins, then
 * walks every actor toward the current point of its route. An actor is held in place for timed
 * waits, seats taken by others, full facilities and lifts. Reaching a point starts a use, leaves a
 * facility or advances the step, and the end of a route starts a new lap. Seats are shared through
 * the occupied map, keyed by building and slot, so one actor's release frees the spot for another.
 * CableCircuit turns a span into a closed, timed point loop that Sample reads by clock; PlotGrid
 * builds thin strip meshes along plot edges.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace DralaRo
{
	/// <summary>The operating model: residents' assigned jobs, guests' plan and the shared building state.</summary>
	public sealed partial class StudyWorld : MonoBehaviour
	{
		// A visitor on a reserved town route hurries while his whole leg lies outside the camera's view.
		float ApproachDisplaySpeed(Vector3 from, Vector3 to, bool visitor)
		{
			if (!visitor || cam == null)
				return 1f;
			// World position becomes a grid cell by dividing by the cell size and adding 5.5 on x
			// and 4.5 on z; LateUpdate and the road snap use the same mapping.
			Vector2Int fromCell = new Vector2Int(Mathf.RoundToInt(from.x / StudyRules.CellSize + 5.5f),
				Mathf.RoundToInt(from.z / StudyRules.CellSize + 4.5f));
			Vector2Int toCell = new Vector2Int(Mathf.RoundToInt(to.x / StudyRules.CellSize + 5.5f),
				Mathf.RoundToInt(to.z / StudyRules.CellSize + 4.5f));
			// Both ends of the leg must lie on reserved cells, otherwise the normal speed is kept.
			if (!TownAccess.Reserved(game.Save, fromCell.x, fromCell.y) || !TownAccess.Reserved(game.Save, toCell.x, toCell.y))
				return 1f;
			Vector3 a = cam.WorldToViewportPoint(from), b = cam.WorldToViewportPoint(to);
			// A viewport z of zero or less means the point is behind the camera, where viewport x
			// and y give no usable answer.
			if (a.z <= 0f || b.z <= 0f) return 1f;
			// Both ends must pass the same edge by the 0.12 margin. For example, a.x = -0.2 with
			// b.x = 0.5 crosses the view and is not counted as offscreen.
			bool offscreen = (a.x < -.12f && b.x < -.12f) || (a.x > 1.12f && b.x > 1.12f) ||
				(a.y < -.12f && b.y < -.12f) || (a.y > 1.12f && b.y > 1.12f);
			return offscreen ? 4f : 1f;
		}
		void LateUpdate()
		{
			// While paused, in a modal, in the prologue or outside the operating phase, the frame
			// is skipped whole, so no waits or timers count down.
			if (game == null || game.Phase != StudyPhase.Operating || game.Paused || game.Hud.ModalOpen ||
				StudyPrologue.GameplayBlocked) return;
			// Vehicles, lift doors and cabins advance before the actor loop, so actors read their
			// state from this frame.
			AdvanceApproachWorks(game.Progress);
			TickLiftDoors(Time.unscaledDeltaTime * game.Speed);
			TickTransport(Time.unscaledDeltaTime * game.Speed);
			TickRopewayCirculation(Time.unscaledDeltaTime * game.Speed);
			// Positions are recorded before anyone moves, so the crowding test below does not
			// depend on the order of the actor list.
			foreach (Actor a in actors) a.framePosition = a.model.transform.position;
			foreach (Actor a in actors)
			{
				// Unscaled time times the game speed, so Time.timeScale has no effect on walking.
				float dt = Time.unscaledDeltaTime * game.Speed;
				if (HoldTransportActor(a))
				{
					a.motion.Tick(0, dt, GuestPose.Idle);
					ApplyActorVisibility(a);
					continue;
				}
				// A guest about to arrive keeps waiting while another walker still stands on his spot.
				if (a.waitingArrival && a.wait <= dt && actors.Any(v => v != a && !v.waitingArrival && v.model.activeInHierarchy &&
					Vector3.Distance(v.framePosition, a.framePosition) < .55f))
					a.wait = dt + .08f;
				if (a.wait > 0)
				{
					// While using a facility he faces it and holds its pose.
					if (a.usingFacility)
						a.model.transform.rotation = Quaternion.RotateTowards(a.model.transform.rotation,
							Quaternion.LookRotation(a.activeUse.facing), Time.unscaledDeltaTime * game.Speed * 540f);
					a.motion.Tick(0, dt, a.usingFacility ? a.activeUse.pose : GuestPose.Idle,
						a.usingFacility ? a.activeUse.seatHeight / Mathf.Max(.1f, a.model.transform.lossyScale.y) : -1f);
					a.wait -= dt;
					// The wait ran out this frame, which ends any facility use and the arrival
					// hold.
					if (a.wait <= 0)
					{
						// The seat is vacated only when his onward journey actually begins.
						if (a.usingFacility) ReleaseUse(a);
						a.waitingArrival = false;
					}
					ApplyActorVisibility(a); continue;
				}
				// With an empty route the actor is not moved, and its visibility is not updated
				// either.
				if (a.route.Count == 0) continue;
				a.waitingArrival = false;
				// A seat still taken by someone else holds him where he stands.
				if (a.uses.TryGetValue(a.step, out Use seated) &&
					occupied.TryGetValue((seated.buildingId, seated.slot), out Actor occupant) && occupant != a)
				{
					a.motion.Tick(0, dt, GuestPose.Idle);
					ApplyActorVisibility(a);
					continue;
				}
				// A full facility keeps him in its admission queue.
				if (a.entryUses.TryGetValue(a.step, out Use approachedEntry) &&
					!TryEnterFacility(a, approachedEntry, false))
				{
					MoveAdmissionQueue(a, approachedEntry, dt);
					continue;
				}
				// The route point for the current step; the step only advances on arrival further
				// down.
				Vector3 target = a.route[a.step];
				if (WaitForLift(a, target, dt))
				{
					a.motion.Tick(0, dt, GuestPose.Idle);
					ApplyActorVisibility(a);
					continue;
				}
				// Counts each actor that got past every hold this frame.
				MovingFrames++;
				Vector2Int cell = new Vector2Int(Mathf.RoundToInt(target.x / StudyRules.CellSize + 5.5f),
					Mathf.RoundToInt(target.z / StudyRules.CellSize + 4.5f));
				// Mathf.Lerp clamps its factor, so the variation stays between 0.88 and 1.12. For
				// example, a visitor on a reserved cell with variation 0.5 gets 3 × 1.0, then 4.2
				// after the 1.4 visitor factor; a senior guest off reserved cells gets 2.2 × 1.0 ×
				// 0.82 = 1.804.
				float speed = (a.visitor && TownAccess.Reserved(game.Save, cell.x, cell.y) ? 3f : 2.2f) *
					Mathf.Lerp(.88f, 1.12f, WalkingVariation(a, 1));
				// The age factor is skipped on reserved town cells, where everyone keeps the route
				// pace.
				if (a.guest != null && !TownAccess.Reserved(game.Save, cell.x, cell.y))
					speed *= a.guest.age == GuestAge.Senior ? .82f : a.guest.age == GuestAge.Young ? 1.05f : 1f;
				speed = PartyWalkingSpeed(a, speed);
				if (a.visitor) speed *= 1.4f;
				Vector3 p = a.model.transform.position, approach = target - p;
				float ease = ApproachDisplaySpeed(p, target, a.visitor);
				// An offscreen reserved leg gives ease 4, so speed is multiplied by 4 × 1.85 =
				// 7.4; the visitor from the example above moves at 31.08.
				speed *= ease > 1f ? ease * 1.85f : 1f;
				approach.y = 0;
				if (a.walkingSteps.Contains(a.step) && approach.sqrMagnitude > .01f)
				{
					// At a path corner he turns first and slows while his heading is still off.
					float heading = Vector3.Angle(a.model.transform.forward, approach);
					// Examples: a heading of 45° gives Lerp(1, .6, .5) = 0.8; 90° up to 100° gives
					// 0.6; past 100° the speed drops to 0.2 so he mostly turns on the spot.
					speed *= heading > 100f ? .2f : Mathf.Lerp(1f, .6f, Mathf.Clamp01(heading / 90f));
				}
				// When the ropeway does not move him, FollowCrowd gives the new position from the
				// per-frame step length speed × dt.
				if (!MoveByRopeway(a, target, dt))
					a.model.transform.position = FollowCrowd(a, target, speed * dt);
				// Outdoors on streets, bridges, motor roads and town routes he follows the road surface.
				bool conveyed = false;
				// Steps inside buildings, at a use or in a cabin keep their own height and are not
				// snapped.
				if (!a.inRopeway && !a.indoorSteps.ContainsKey(a.step) && !a.uses.ContainsKey(a.step))
				{
					Vector3 q = a.model.transform.position;
					// The cell is taken from the new position, not the target, so the surface
					// matches where he now stands.
					int x = Mathf.RoundToInt(q.x / StudyRules.CellSize + 5.5f), z = Mathf.RoundToInt(q.z / StudyRules.CellSize + 4.5f);
					BuildingKind? kind = StudyRules.At(game.Save, x, z, 0)?.kind;
					if (kind == BuildingKind.Street || kind == BuildingKind.Bridge || kind == BuildingKind.MotorRoad ||
						TownAccess.Reserved(game.Save, x, z))
					{
						q.y = RoadSurface.WalkHeight(Landscape, q.x, q.z,
							kind == BuildingKind.Bridge || RoadSurface.WaterSpan(game.Save, x, z));
						a.model.transform.position = q;
						conveyed = true;
					}
				}
				// Only horizontal motion turns him; moves under 0.001 m (sqrMagnitude 1e-6) leave
				// his facing as it was.
				Vector3 move = a.model.transform.position - p; move.y = 0;
				if (move.sqrMagnitude > 1e-6f)
					a.model.transform.rotation = Quaternion.RotateTowards(a.model.transform.rotation, Quaternion.LookRotation(move), Time.unscaledDeltaTime * game.Speed * 540f);
				UpdateLiftCar(a);
				// Lifts and moving cabins carry him without steps.
				float distance = a.inLift || a.inRopeway && !RopewayWalking(a) ? 0f :
					Vector3.ProjectOnPlane(a.model.transform.position - p, Vector3.up).magnitude;
				Use useHere = null;
				float seatBlend = 0;
				// seated is null when no use exists at this step, and the property pattern then
				// fails without a null check.
				if (seated is { sit: true })
				{
					useHere = seated;
					float horizontal = Vector3.ProjectOnPlane(target - a.model.transform.position, Vector3.up).magnitude;
					// The blend rises as he nears the seat: 0.55 away gives 0, 0.275 gives
					// SmoothStep 0.5, and 0 gives 1.
					seatBlend = Mathf.SmoothStep(0, 1, 1f - horizontal / .55f);
				}
				else if (a.departingUse is { } departed)
				{
					useHere = departed;
					float horizontal = Vector3.ProjectOnPlane(a.model.transform.position - a.departureOrigin, Vector3.up).magnitude;
					// After leaving a seat the pose fades back over the first 0.55 of travel, and
					// the departure record is dropped at that distance.
					seatBlend = 1f - Mathf.SmoothStep(0, 1, horizontal / .55f);
					if (horizontal >= .55f) a.departingUse = null;
				}
				if (useHere != null && seatBlend > 0)
				{
					a.model.transform.rotation = Quaternion.RotateTowards(a.model.transform.rotation,
						Quaternion.LookRotation(useHere.facing), dt * 720f);
					a.motion.Tick(distance, dt, GuestPose.Rest, useHere.seatHeight / Mathf.Max(.1f, a.model.transform.lossyScale.y),
						seatBlend);
				}
				else a.motion.Tick(distance, dt, GuestPose.Idle);
				// A guest held to the road surface arrives by horizontal distance.
				Vector3 remaining = a.model.transform.position - target;
				// A snapped height can differ from the route point's height, so only horizontal
				// distance is compared.
				if (conveyed) remaining.y = 0;
				// This checks the target cell, and it scans every building for each walking actor
				// on each frame.
				bool stairOrLift = game.Save.buildings.Any(b => (b.kind == BuildingKind.Stairs || b.kind == BuildingKind.Elevator) &&
					b.Contains(cell.x, cell.y));
				// Stairs and lifts need a tighter arrival radius than open walking steps.
				float arrival = a.walkingSteps.Contains(a.step) && !stairOrLift ? .14f : .03f;
				// Squared lengths are compared, e.g. 0.14² = 0.0196 for open walking steps.
				if (remaining.sqrMagnitude < arrival * arrival)
				{
					// In a cabin, the point counts only once the ropeway reports arrival.
					if (!a.inRopeway || RopewayArrived(a))
					{
						// If the use cannot start, the step is not advanced and arrival is tried
						// again next frame.
						if (a.uses.TryGetValue(a.step, out Use use) && !StartUse(a, use, false))
						{
							ApplyActorVisibility(a);
							continue;
						}
						// The facility is left before the step moves on, so the exit takes effect
						// on this point.
						if (a.exitUses.ContainsKey(a.step)) LeaveFacility(a);
						a.step++;
						// The route is over and no transport walk continues it, so the actor
						// restarts at the first point for another lap.
						if (a.step >= a.route.Count && !FinishTransportWalk(a))
						{
							if (a.visitor) ReturnedVisitors++;
							ReleaseUse(a);
							LeaveFacility(a);
							a.walkLap++;
							a.step = 0;
							a.model.transform.position = a.route[0];
							// Visitors wait their return gap and are flagged as arriving, so the
							// crowding hold applies to them again; guests pause 0.6.
							a.wait = a.visitor ? a.returnGap : .6f;
							a.waitingArrival = a.visitor;
						}
					}
				}
				ApplyActorVisibility(a);
			}
			// Separation runs after every actor has moved, on the final positions of this frame.
			SeparateWalkingBodies(Time.unscaledDeltaTime * game.Speed);
			TickRobotPatrols(Time.unscaledDeltaTime * game.Speed);
		}
		int lastX = -99, lastZ = -99, lastFloor = -1;
		readonly Dictionary<int, InnBuildingFirePresentation> firePresentations = new Dictionary<int, InnBuildingFirePresentation>();
		sealed class FacilitySession
		{
			/// <summary>
			/// The gender the shared site is serving now; queued guests are those of another
			/// gender.
			/// </summary>
			public GuestGender gender;
			// Every guest using the shared site at this moment.
			public readonly HashSet<Actor> inside = new HashSet<Actor>();
			// Guests from another gender who arrived while the shared site was waiting to empty.
			public readonly List<Actor> queue = new List<Actor>();
		}
		readonly Dictionary<int, FacilitySession> facilitySessions = new Dictionary<int, FacilitySession>();
		sealed class OperationPlaque { public Transform root; public TextMeshPro label; public Renderer face; public Building building; public Vector3 anchor; public string text; }
		readonly Dictionary<int, OperationPlaque> operationPlaques = new Dictionary<int, OperationPlaque>();
		readonly Dictionary<int, GameObject> closedGates = new Dictionary<int, GameObject>();
		int stateMonth = -1, statePrivate = -1;
		sealed class LiftCar { public Transform platform; public Actor owner; public float pickup; public InnLiftLanding[] landings; public bool travelling; }
		readonly Dictionary<int, LiftCar> liftCars = new Dictionary<int, LiftCar>();
		readonly List<ConstructionGhost> lineGhosts = new List<ConstructionGhost>();
		readonly Dictionary<int, Transform> officeModels = new Dictionary<int, Transform>();
		readonly Dictionary<Renderer, bool> officeHidden = new Dictionary<Renderer, bool>();
		public int OfficeBuildingId { get; private set; } = -1;
		sealed class WalkingParty { public readonly List<Actor> members = new List<Actor>(); }
		sealed class RobotPatrol { public Transform body; public List<Vector3> route; public int step; public int floor; public float wait; }
		readonly List<RobotPatrol> robotPatrols = new List<RobotPatrol>();
		// A completed cable span carries its circulating cabins.
		sealed class CableLine { public RopewayLink link; public Vector3[] path; public Vector3 side; public RopewayStationVisual a, b; public readonly List<CableCabin> fleet = new List<CableCabin>(); public CableCircuit circuit; public float clock; public bool linked, operating; }
		sealed class CableCabin { public Transform root; public CableRide rider; public float offset, phase; public int leg; }
		// The circuit runs up one edge of the span and back down the other, with every cabin reversing
		// inside a half loop at each station.
		sealed class CableCircuit
		{
			public readonly Vector3[] points;
			public readonly float[] times;
			public readonly int[] legs; // 0 up the span, 1 turn at its head, 2 down, 3 turn at its foot
			/// <summary>
			/// Cumulative time at the last point, that is, the seconds one cabin takes for a full
			/// loop.
			/// </summary>
			public float Duration => times[^1];
			public CableCircuit(CableLine line)
			{
				// The loop starts at the foot, offset by the side vector; the climb runs on +side
				// and the descent on -side.
				var path = new List<Vector3> { line.path[0] + line.side };
				var sections = new List<int>();
				Vector3 foot = line.path[0], head = line.path[^1], along = Horizontal(head - foot);
				for (int i = 1; i < line.path.Length; i++) Run(line.path[i] + line.side, 0);
				Loop(head, along, line.side, 1);
				for (int i = line.path.Length - 2; i >= 0; i--) Run(line.path[i] - line.side, 2);
				Loop(foot, -along, -line.side, 3);
				// times[0] stays 0, and each later entry adds its segment's travel time.
				points = path.ToArray(); legs = sections.ToArray(); times = new float[points.Length];
				for (int i = 1; i < points.Length; i++)
				{
					// Cabins slow near either station and run at full speed along the open span; turns keep the slow pace.
					float speed = .8f;
					// legs[i - 1] is the leg of the segment from point i - 1 to point i, because
					// sections gets one entry per point added after the first.
					if (legs[i - 1] is 0 or 2)
					{
						float at = Vector3.Dot((points[i - 1] + points[i]) * .5f - foot, along);
						float length = Vector3.Dot(head - foot, along);
						float clearance = Mathf.Min(Mathf.Abs(at), Mathf.Abs(length - at));
						// A clearance of .75 or less gives 0.8, 3 or more gives 6, and 1.875 gives
						// SmoothStep(.8, 6, .5) = 3.4.
						speed = Mathf.SmoothStep(.8f, 6f, Mathf.Clamp01((clearance - .75f) / 2.25f));
					}
					times[i] = times[i - 1] + Vector3.Distance(points[i - 1], points[i]) / speed;
				}

				// Lays the straight run to the target in steps of at most 0.1 m.
				void Run(Vector3 target, int leg)
				{
					Vector3 last = path[^1];
					float distance = Vector3.Distance(last, target);
					// Skipping a zero-length run keeps consecutive points apart; a repeated point
					// would give two equal times and a zero divisor in Sample.
					if (distance < 1e-5f) return;
					// For example, a run of 0.25 gives ceil(2.5) = 3 points spaced 0.0833 apart.
					int count = Mathf.CeilToInt(distance / .1f);
					for (int s = 1; s <= count; s++)
					{
						path.Add(Vector3.Lerp(last, target, (float)s / count));
						sections.Add(leg);
					}
				}

				// Turns half a circle about a point just beyond the station, from one side onto the other.
				void Loop(Vector3 station, Vector3 heading, Vector3 side, int leg)
				{
					// The half circle has radius |side| around a centre 0.48 past the station, and
					// 24 rotations of 7.5° take +side to -side.
					Vector3 center = station + heading * .48f;
					Run(center + side, leg);
					for (int s = 1; s <= 24; s++)
						Run(center + Quaternion.AngleAxis(s * 180f / 24f, Vector3.up) * side, leg);
					// This returns from the far side of the turn to the station on the opposite
					// edge, where the next straight run begins.
					Run(station - side, leg);
				}
			}
			public void Sample(float clock, out float phase, out int leg,
				out Vector3 position, out Vector3 heading)
			{
				// Repeat wraps the clock into one loop, so phase runs from 0 up to just below 1.
				float at = Mathf.Repeat(clock, Duration);
				phase = at / Duration;
				int i = System.Array.BinarySearch(times, at);
				// When there is no exact match, BinarySearch returns the complement of the
				// insertion index, so ~i - 1 is the last time below at. With times {0, 1, 2} and
				// at 1.5 that gives segment 1.
				if (i < 0) i = ~i - 1;
				// The clamp keeps i + 1 inside the array when at matches the final time exactly.
				i = Mathf.Clamp(i, 0, points.Length - 2);
				position = Vector3.Lerp(points[i], points[i + 1], (at - times[i]) / (times[i + 1] - times[i]));
				leg = legs[i];
				heading = StudyWorld.Horizontal(TrafficPaths.Tangent(points, i + 1, position));
			}
		}
		// A passenger's walk between a station's platform and its cabin: climbs run slower than level steps.
		sealed class CableTransfer
		{
			readonly Vector3[] points;
			readonly float[] times;
			public readonly float duration;
			public Vector3 Start => points[0];
			public Vector3 End => points[^1];
			public CableTransfer(Vector3[] path)
			{
				points = path;
				times = new float[path.Length - 1];
				for (int i = 0; i < times.Length; i++)
				{
					Vector3 leg = path[i + 1] - path[i];
					// A segment with almost no horizontal extent (squared length under 0.001)
					// counts as a climb, at 2.4 per second against 3 on level ground.
					bool vertical = Vector3.ProjectOnPlane(leg, Vector3.up).sqrMagnitude < .001f;
					times[i] = leg.magnitude / (vertical ? 2.4f : 3f);
					duration += times[i];
				}
			}
			public Vector3 Sample(float elapsed, out bool walking)
			{
				for (int i = 0; i < times.Length; i++)
				{
					// Segments already fully elapsed, or of zero length, are subtracted and
					// skipped. For example, times {1, 1} with elapsed 1.5 land halfway along the
					// second segment.
					if (elapsed > times[i] || times[i] < 1e-5f)
					{
						elapsed -= times[i];
						continue;
					}
					Vector3 leg = points[i + 1] - points[i];
					walking = Vector3.ProjectOnPlane(leg, Vector3.up).sqrMagnitude > .001f;
					return Vector3.Lerp(points[i], points[i + 1], elapsed / times[i]);
				}
				// Past the end the passenger stays at the last point and is reported as not
				// walking.
				walking = false;
				return points[^1];
			}
		}
		readonly List<CableLine> cableLines = new List<CableLine>();
		readonly Dictionary<Actor, CableRide> cableRides = new Dictionary<Actor, CableRide>();
		readonly Dictionary<Vector2Int, GameObject> motorTileModels = new Dictionary<Vector2Int, GameObject>();
		readonly Dictionary<Vector2Int, GameObject> legacyAccessModels = new Dictionary<Vector2Int, GameObject>();
		readonly List<TransportVehicle> transportVehicles = new List<TransportVehicle>();
		readonly Dictionary<Actor, TransportPassenger> transportPassengers = new Dictionary<Actor, TransportPassenger>();
		// A collider counts as absent when it is missing or belongs to an inactive legacy access shell.
		bool InactiveLegacyCollider(MeshCollider c) => c == null || (!c.gameObject.activeInHierarchy &&
			legacyAccessModels.Values.Any(v => v != null && c.transform.IsChildOf(v.transform)));
		readonly List<Renderer> coveredStone = new List<Renderer>();
		/// <summary>
		/// Every material name gets the "Transport" prefix.
		/// </summary>
		static void TransportBox(string name, Vector3 p, Vector3 size, string material, Color color, Transform root)
			=> MountainInn.InnArt.Box(root, name, p, size, "Transport" + material, color);
		/// <summary>
		/// A building counts on every floor its storeys span: floor 1 with 2 storeys covers floors
		/// 1 and 2.
		/// </summary>
		int BuildingsOnFloor(int f) => game.Save.buildings.Count(b => b.floor <= f && b.floor + b.Storeys > f);
		float yaw = 35f, zoom = 16f;
		readonly List<(Transform label, Building building, int floor)> labels = new List<(Transform, Building, int)>();
		readonly List<Transform> storeys = new List<Transform>();
		readonly List<InnComplexExterior> exteriors = new List<InnComplexExterior>();
		readonly List<MeshCollider> walkSurfaces = new List<MeshCollider>();
		readonly Dictionary<int, FacilityVisual> facilityVisuals = new Dictionary<int, FacilityVisual>();
		readonly Dictionary<int, InnRoomWalk> activityRooms = new Dictionary<int, InnRoomWalk>();
		readonly Dictionary<int, InnActivityPoint[]> outdoorActivities = new Dictionary<int, InnActivityPoint[]>();
		readonly Dictionary<(int building, int slot), Actor> occupied = new Dictionary<(int, int), Actor>();
		readonly Dictionary<int, int> assigned = new Dictionary<int, int>();
		Dictionary<int, Vector3Int> entrances = new Dictionary<int, Vector3Int>();
		public readonly HashSet<int> VisualTownStops = new HashSet<int>(), CompletedTownStops = new HashSet<int>();
		readonly List<Actor> actors = new List<Actor>();
		readonly Dictionary<int, Vector3> centers = new Dictionary<int, Vector3>();
		// The construction grid: each plot edge becomes a thin strip, laid on the terrain for the ground floor
		// and flat for upper floors.
		Transform PlotGrid(bool ground, IEnumerable<(Vector2Int a, Vector2Int b)> edges)
		{
			// The height cache is shared by every strip in one call, so strip ends at the same
			// grid point share a single raycast.
			Dictionary<Vector2, float> heights = new Dictionary<Vector2, float>();
			List<Vector3> vertices = new();
			List<int> triangles = new();
			foreach ((Vector2Int a, Vector2Int b) in edges)
			{
				// Each edge is cut into thirds, so ground strips bend with the terrain at those
				// points.
				for (int i = 0; i < 3; i++)
				{
					Vector2 p = Vector2.Lerp(a, b, i / 3f), q = Vector2.Lerp(a, b, (i + 1) / 3f);
					// The side offset of 0.012 grid units on each hand gives a strip 0.024 wide
					// before scaling by the cell size.
					Vector2 along = (q - p).normalized, side = new Vector2(-along.y, along.x) * .012f;
					int start = vertices.Count;
					// Both corners at one end take their height from the centre point p, so the
					// strip stays level across its width.
					vertices.Add(PlotGridPoint(p - side, p, ground, heights));
					vertices.Add(PlotGridPoint(p + side, p, ground, heights));
					vertices.Add(PlotGridPoint(q + side, q, ground, heights));
					vertices.Add(PlotGridPoint(q - side, q, ground, heights));
					triangles.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
				}
			}
			// 32-bit indices let a single grid mesh go past 65535 vertices.
			Mesh mesh = new() { name = ground ? "地形に沿う建設グリッド" : "上階の建設グリッド", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
			mesh.SetVertices(vertices); mesh.SetTriangles(triangles, 0); mesh.RecalculateNormals(); mesh.RecalculateBounds();
			GameObject o = new(mesh.name, typeof(MeshFilter), typeof(MeshRenderer)); o.transform.SetParent(plotGuides, false);
			o.GetComponent<MeshFilter>().sharedMesh = mesh; MeshRenderer r = o.GetComponent<MeshRenderer>();
			r.sharedMaterial = MountainInn.InnArt.Mat("BasinPlotLines", new Color(.69f, .73f, .51f));
			r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; r.receiveShadows = false;
			o.AddComponent<InnCombinedOwner>().meshes = new[] { mesh }; return o.transform;
		}
		float PlotGridHeight(Vector2 p, Dictionary<Vector2, float> heights)
		{
			if (heights.TryGetValue(p, out float cached)) return cached;
			// Grid points map to world space as (p - 6) and (p - 5) times the cell size, so grid
			// point (6, 5) sits at the world origin.
			float x = (p.x - 6f) * StudyRules.CellSize, z = (p.y - 5f) * StudyRules.CellSize;
			// A ray cast down from height 100 finds the surface; when it misses, the landscape
			// height function is used.
			bool hit = Landscape.Raycast(new Ray(new Vector3(x, 100, z), Vector3.down), out Vector3 h);
			// The line floats 0.12 above the surface and never drops below -0.28.
			cached = Mathf.Max(-.28f, (hit ? h.y : Landscape.Height(x, z)) + .12f);
			heights[p] = cached; return cached;
		}
		Vector3 PlotGridPoint(Vector2 p, Vector2 center, bool ground, Dictionary<Vector2, float> heights)
			=> new((p.x - 6f) * StudyRules.CellSize, ground ? PlotGridHeight(center, heights) : .13f, (p.y - 5f) * StudyRules.CellSize);
	}
}
