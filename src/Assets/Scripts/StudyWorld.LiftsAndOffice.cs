/*
 * Keeps walkers spaced in crowds, runs the lift cars that carry actors between floors, drives the
 * drag-to-build line tool and its ghost previews, switches the camera into a single office room
 * and onto its computer, and paces travel groups so their members walk together. For lifts,
 * WaitForLift finds or creates a car for a nearby elevator and claims it for one actor.
 * UpdateLiftCar then moves the car's platform with that rider, and TickLiftDoors frees cars whose
 * owner has gone. The line tool starts on a mouse press in TickConstructionLine, previews through
 * ShowConstructionLine, and places on release. EnterOffice stores a ViewBookmark and hides outside
 * renderers, TickOfficeView animates the room each frame, and LeaveOffice restores both.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace DralaRo {
public sealed partial class StudyWorld : MonoBehaviour {
    /// <summary>
    /// Returns the next position toward target, moving at most distance, but stops short by a gap
    /// behind any walker ahead in the same lane heading the same way. The result always advances at
    /// least 20% of distance, or reaches the target if that is closer.
    /// </summary>
    Vector3 FollowCrowd(Actor a, Vector3 target, float distance) {
        Vector3 current = a.model.transform.position;
        Vector3 forward = target - current;
        forward.y = 0f;
        float length = forward.magnitude;
        // A near-zero horizontal distance would divide by zero at the normalisation below, and
        // actors not on a walking step move without crowd checks.
        if (length < 0.001f || !a.walkingSteps.Contains(a.step)) {
            return Vector3.MoveTowards(current, target, distance);
        }
        forward /= length;
        // Mathf.Lerp clamps its factor, so the gap stays between 0.48 and 0.69 whatever
        // WalkingVariation returns.
        float gap = Mathf.Lerp(0.48f, 0.69f, WalkingVariation(a, 3));
        // Only walkers within the reachable distance plus the gap can shorten this move.
        float allowed = Mathf.Min(distance, Vector3.Distance(current, target));
        foreach (Actor other in actors) {
            // Skips riders, arrivals, missing or inactive models, and anyone more than 0.35 above
            // or below, such as on another floor.
            if (other == a || other.inRopeway || other.waitingArrival || other.model == null || !other.model.activeInHierarchy
                || Mathf.Abs(other.framePosition.y - current.y) > 0.35f) {
                continue;
            }
            Vector3 offset = other.framePosition - current;
            offset.y = 0f;
            // along is the distance ahead along the walking direction. With allowed 0.1 and gap
            // 0.5, a walker 0.55 ahead is checked and one 0.7 ahead is ignored.
            float along = Vector3.Dot(offset, forward);
            if (along <= 0.005f || along >= allowed + gap) {
                continue;
            }
            // lateral is the sideways distance from this walker's path line. Beyond TrafficLane
            // the other walker counts as being in another lane.
            float lateral = (offset - forward * along).magnitude;
            if (lateral > TrafficLane) {
                continue;
            }
            // heading stays zero for an actor past the end of its route, so the 0.72 test below
            // skips it.
            Vector3 heading = Vector3.zero;
            if (other.step < other.route.Count) {
                heading = other.route[other.step] - other.framePosition;
                heading.y = 0f;
                heading.Normalize();
            }
            // A dot product of at least 0.72 means the other walker heads within roughly 44
            // degrees of this one's direction.
            if (Vector3.Dot(forward, heading) < 0.72f) {
                continue;
            }
            // The other must be walking or queuing for a facility. A walker almost directly in
            // line always blocks. One slightly off the line blocks only when this actor's
            // crowdOrder is equal or higher, so of two offset walkers only one yields. With along
            // 0.9 and gap 0.6, allowed drops to 0.3.
            if ((other.walkingSteps.Contains(other.step) || other.waitingFacility != 0)
                && (lateral <= 0.12f || a.crowdOrder >= other.crowdOrder)) {
                allowed = Mathf.Min(allowed, Mathf.Max(0f, along - gap));
            }
        }
        // The 20% floor keeps a blocked walker creeping forward instead of stopping dead.
        return Vector3.MoveTowards(current, target, Mathf.Max(distance * 0.2f, allowed));
    }

    /// <summary>
    /// Counts lift trips. UpdateLiftCar adds one each time a car starts moving with its rider, and
    /// ClearLiftCars resets it.
    /// </summary>
    public int LiftRides { get; private set; }

    /// <summary>
    /// Outside interior view every platform shows. Inside, a platform more than 0.5 above the
    /// viewed floor's base height is hidden.
    /// </summary>
    void RefreshLiftVisibility() {
        foreach (LiftCar car in liftCars.Values) {
            if (car.platform != null) {
                car.platform.gameObject.SetActive(!Interior || car.platform.position.y <= CurrentFloor * StudyRules.FloorHeight + 0.5f);
            }
        }
    }

    /// <summary>
    /// Only requests closing. Doors move when their Tick runs.
    /// </summary>
    void CloseLiftDoors(LiftCar car) {
        foreach (InnLiftLanding door in car.landings) {
            door.Request(false);
        }
    }

    /// <summary>
    /// A car whose owner's model was destroyed or deactivated is released and closed. Then each
    /// landing door advances by dt.
    /// </summary>
    void TickLiftDoors(float dt) {
        foreach (LiftCar car in liftCars.Values) {
            if (car.owner != null && (car.owner.model == null || !car.owner.model.activeSelf)) {
                car.owner = null;
                CloseLiftDoors(car);
            }
            foreach (InnLiftLanding door in car.landings) {
                if (door != null) {
                    door.Tick(dt);
                }
            }
        }
    }

    /// <summary>
    /// Each door gets a close request and a one-second Tick before its platform is destroyed.
    /// Afterwards the dictionary is emptied and the ride count is reset.
    /// </summary>
    void ClearLiftCars() {
        foreach (LiftCar car in liftCars.Values) {
            foreach (InnLiftLanding door in car.landings) {
                if (door != null) {
                    door.Request(false);
                    door.Tick(1f);
                }
            }
            if (car.platform != null) {
                Destroy(car.platform.gameObject);
            }
        }
        liftCars.Clear();
        LiftRides = 0;
    }

    /// <summary>Opens the enclosed car only when an associated elevator is present.</summary>
    bool WaitForLift(Actor a, Vector3 target, float dt) {
        // Returns true while the actor must hold still for the lift. inLift is cleared on each
        // call and set again only when the actor stands within the car's footprint.
        a.inLift = false;
        Building lift = null;
        Vector3 current = a.model.transform.position;
        // The first elevator wins whose cell lies within about 0.71 of the target or within 1 of
        // the actor, measured horizontally.
        foreach (Building b in game.Save.buildings) {
            if (b.kind != BuildingKind.Elevator) {
                continue;
            }
            Vector3 pos = Position(b.x, b.z);
            if ((new Vector2(target.x - pos.x, target.z - pos.z).sqrMagnitude < 0.5f)
                || (new Vector2(current.x - pos.x, current.z - pos.z).sqrMagnitude < 1f)) {
                lift = b;
                break;
            }
        }
        // With no elevator near, any car this actor still owns is released with its doors closed,
        // and the actor walks on.
        if (lift == null) {
            foreach (LiftCar stale in liftCars.Values) {
                if (stale.owner == a) {
                    stale.owner = null;
                    CloseLiftDoors(stale);
                }
            }
            return false;
        }
        // Builds the car on first use, or again if its platform was destroyed. It faces the
        // building's quarter turns and collects, even from inactive models, every landing door
        // within about 0.32 of the shaft horizontally.
        if (!liftCars.TryGetValue(lift.id, out LiftCar car) || car.platform == null) {
            GameObject platform = InnLiftLanding.CreateCar();
            platform.name = "昇降中のかご #" + lift.id;
            platform.transform.SetParent(models, false);
            platform.transform.position = Position(lift.x, lift.z);
            platform.transform.rotation = Quaternion.Euler(0f, lift.QuarterTurns * 90f, 0f);
            Vector3 at = platform.transform.position;
            car = new LiftCar {
                platform = platform.transform,
                landings = models.GetComponentsInChildren<InnLiftLanding>(true)
                    .Where(v => (new Vector2(v.transform.position.x - at.x, v.transform.position.z - at.z)).sqrMagnitude < 0.1f).ToArray()
            };
            liftCars[lift.id] = car;
        }
        // One rider per car. Others wait until the owner is released.
        if (car.owner != null && car.owner != a) {
            return true;
        }
        if (car.owner == null) {
            car.owner = a;
            // pickup is the platform height for the actor's floor: the floor index from height
            // minus 0.22, rounded and clamped to 0..2, then times FloorHeight plus 0.13. An actor
            // at FloorHeight + 0.1 gives index 1 and pickup FloorHeight + 0.13.
            car.pickup = Mathf.Clamp(Mathf.Round((current.y - 0.22f) / StudyRules.FloorHeight), 0f, 2f) * StudyRules.FloorHeight + 0.13f;
        }
        Vector2 insideDistance = new Vector2(current.x - car.platform.position.x, current.z - car.platform.position.z);
        float distanceSquared = insideDistance.sqrMagnitude;
        // If the actor is outside the footprint (about 0.67 away) and the car is not at pickup
        // level, the car first closes all doors. Once every door reports closed, it rises or falls
        // toward pickup at 3.3 per second while the actor waits.
        if (distanceSquared > 0.45f && Mathf.Abs(car.platform.position.y - car.pickup) > 0.02f) {
            CloseLiftDoors(car);
            if (car.landings.Any(g => !g.Closed)) {
                return true;
            }
            var c = car.platform.position;
            c.y = Mathf.MoveTowards(c.y, car.pickup, 3.3f * dt);
            car.platform.position = c;
            RefreshLiftVisibility();
            return true;
        }
        a.inLift = distanceSquared < 0.45f;
        // When the next target is straight above or below (within 0.1 horizontally) this is the
        // vertical leg. The actor waits only until every door has closed. After that, false lets
        // the actor move and UpdateLiftCar carries the platform along.
        if (a.inLift && Mathf.Abs(target.y - current.y) > 0.0001f) {
            Vector2 landingDistance = new Vector2(target.x - current.x, target.z - current.z);
            if (landingDistance.sqrMagnitude < 0.01f) {
                CloseLiftDoors(car);
                return car.landings.Any(g => !g.Closed);
            }
        }
        // Otherwise only the landing on the actor's floor is asked to open, found from height
        // minus 0.09 rounded and clamped to 0..2, and every other landing is asked to close. The
        // actor waits until that landing is open. If no landing matches that floor, it doesn't
        // wait.
        int floor = Mathf.Clamp(Mathf.RoundToInt((current.y - 0.09f) / StudyRules.FloorHeight), 0, 2);
        foreach (InnLiftLanding door in car.landings) {
            door.Request(door.floor == floor);
        }
        InnLiftLanding landing = car.landings.FirstOrDefault(g => g.floor == floor);
        return landing != null && !landing.Open;
    }

    /// <summary>
    /// Puts each platform this rider owns 0.09 below the actor's feet and keeps pickup equal to
    /// that level. A move of more than 0.001 counts as travelling, and only the switch from still
    /// to travelling adds a ride.
    /// </summary>
    void UpdateLiftCar(Actor a) {
        foreach (LiftCar car in liftCars.Values) {
            if (car.owner == a && a.inLift) {
                Vector3 c = car.platform.position;
                float y = a.model.transform.position.y - 0.09f;
                bool traveling = Mathf.Abs(y - c.y) > 0.001f;
                if (traveling && !car.travelling) {
                    LiftRides++;
                    car.travelling = true;
                }
                if (!traveling) {
                    car.travelling = false;
                }
                c.y = y;
                car.platform.position = c;
                car.pickup = y;
            }
        }
        RefreshLiftVisibility();
    }

    /// <summary>
    /// True while a line drag is in progress.
    /// </summary>
    public bool ConstructionLineActive => lineDragging;

    /// <summary>Cancel an uncompleted line and leave no cursor preview behind.</summary>
    void CancelConstructionLine() {
        // HUD feedback is cleared only if a drag was running. ConstructionGhost itself is not in
        // lineGhosts, so this loop leaves it alone.
        if (lineDragging && game != null && game.Hud != null) {
            game.Hud.SetConstructionFeedback("", true);
        }
        lineDragging = false;
        linePlan = null;
        foreach (ConstructionGhost ghost in lineGhosts) {
            if (ghost != null) {
                ghost.Hide();
            }
        }
    }
    /// <summary>
    /// Losing application focus during a drag calls HideConstructionPreview.
    /// </summary>
    void OnApplicationFocus(bool focused) {
        if (!focused && lineDragging) {
            HideConstructionPreview();
        }
    }

    /// <summary>
    /// Returns false when no drag is running or starting, and true when the line tool handled this
    /// frame. A running drag is dropped if the tool, the loaded save, the month or the floor
    /// changes, or the game locks.
    /// </summary>
    bool TickConstructionLine(Mouse mouse, int x, int z) {
        if (lineDragging && (game.Tool != lineKind || !ReferenceEquals(game.Save, lineSave) || game.Save.month != lineMonth || CurrentFloor != lineFloor || game.Locked)) {
            HideConstructionPreview();
        }
        if (!lineDragging) {
            // A drag starts only on the press frame, with a tool that LinearConstructionPlan
            // supports, while unlocked and inside the basin. The start cell, kind, floor, month,
            // save and rotation recorded here are what the check above compares.
            if (!mouse.leftButton.wasPressedThisFrame || !game.Tool.HasValue || !LinearConstructionPlan.Supports(game.Tool.Value)
                || game.Locked || !StudyRules.Inside(x, z)) {
                return false;
            }
            lineDragging = true;
            lineKind = game.Tool.Value;
            lineFloor = CurrentFloor;
            lineMonth = game.Save.month;
            lineSave = game.Save;
            lineStart = new Vector2Int(x, z);
            lineInitialRotation = game.Rotated;
            linePlan = null;
        }
        // Escape, or a button that is no longer held and was not released this frame, ends the
        // drag without building. A release frame passes through to placement below.
        if ((Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame) || (!mouse.leftButton.isPressed && !mouse.leftButton.wasReleasedThisFrame)) {
            HideConstructionPreview();
            game.Hud.SetConstructionFeedback("", true);
            return true;
        }
        if (!StudyRules.Inside(x, z)) {
            HideConstructionPreview();
            game.Hud.SetConstructionFeedback("盆地の外に出たため、連続建設を取り消しました。", true);
            return true;
        }
        int layout = ConstructionLayout();
        Vector2Int pointer = new Vector2Int(x, z);
        // The plan is rebuilt only when the pointer cell, cash or construction layout changes, not
        // on every frame.
        if (linePlan == null || linePointer != pointer || lineCash != game.Save.cash || lineLayout != layout) {
            linePointer = pointer;
            lineCash = game.Save.cash;
            lineLayout = layout;
            linePlan = LinearConstructionPlan.Create(game.Save, lineKind, lineStart, pointer, lineFloor, lineInitialRotation);
            ShowConstructionLine(linePlan);
        }
        // The drag values are copied into locals before the preview is hidden, and placement runs
        // from the start cell to the release cell.
        if (mouse.leftButton.wasReleasedThisFrame) {
            Vector2Int from = lineStart;
            BuildingKind kind = lineKind;
            int floor = lineFloor;
            bool rotated = lineInitialRotation;
            HideConstructionPreview();
            game.PlaceConstructionLine(kind, from, pointer, floor, rotated);
        }
        return true;
    }

    /// <summary>
    /// Cell 0 uses ConstructionGhost, and cell i uses lineGhosts[i - 1]. A bridge surface plan is
    /// made only for route kinds on floor 0. Preview buildings take ids counting up from
    /// nextBuilding.
    /// </summary>
    void ShowConstructionLine(LinearConstructionPlan plan) {
        preview.gameObject.SetActive(true);
        previewOutline.gameObject.SetActive(false);
        entranceGuide.gameObject.SetActive(false);
        StudySave draftSave = plan.previewSave ?? game.Save;
        BridgeSurfacePlan surface = LinearConstructionPlan.Route(plan.kind) && plan.floor == 0 ? new BridgeSurfacePlan(draftSave, Landscape) : null;
        for (int i = 0; i < plan.cells.Count; i++) {
            ConstructionGhost ghost;
            if (i == 0) {
                ghost = ConstructionGhost;
            } else {
                // i grows by one per pass, so at most one ghost is created per cell, and it lands
                // at index i - 1.
                if (lineGhosts.Count < i) {
                    GameObject piece = new GameObject("連続建設の見本 " + i);
                    piece.transform.SetParent(preview, false);
                    ghost = piece.AddComponent<ConstructionGhost>();
                    ghost.Initialize(game);
                    lineGhosts.Add(ghost);
                }
                ghost = lineGhosts[i - 1];
            }
            Vector2Int cell = plan.cells[i];
            Building building = new Building {
                id = game.Save.nextBuilding + i,
                kind = plan.kind,
                x = cell.x,
                z = cell.y,
                floor = plan.floor,
                rotated = plan.rotated
            };
            // Cells both retained and allowed need no ghost. Every other cell is drawn with its
            // allowed flag.
            if (plan.retained[i] && plan.allowed[i]) {
                ghost.Hide();
            } else {
                ghost.Show(draftSave, building, Landscape, plan.allowed[i], surface);
            }
            if (i == plan.cells.Count - 1) {
                // Keep the final piece's door guidance for the whole run.
                entranceGuide.Show(game.Save, building, Landscape, plan.valid, false);
            }
        }
        // Ghost index i - 1 belongs to cell i, so hiding starts at cells - 1. With 4 cells,
        // lineGhosts[3] and later are hidden, and with no cells all of them are.
        for (int extra = Math.Max(0, plan.cells.Count - 1); extra < lineGhosts.Count; extra++) {
            lineGhosts[extra].Hide();
        }
        // The second argument is true when the plan is invalid.
        game.Hud.SetConstructionFeedback(plan.Caption, !plan.valid);
    }

    public bool OfficeViewActive { get; private set; }
    public bool OfficeComputerActive { get; private set; }
    /// <summary>True only while no room transition can move the eye onto its source transform.</summary>
    public bool OfficeComputerReady => OfficeComputerActive &&
        computerBlend >= 0.999f && OfficeComputer != null && OfficeComputer.Opened;
    /// <summary>
    /// While the computer is active, this is true until the blend reaches 0.999. After closing, it
    /// stays true until the blend is back at 0.
    /// </summary>
    public bool OfficeComputerTransitioning => OfficeComputerActive ? computerBlend < 0.999f : computerBlend > 0f;
    public OfficeComputer OfficeComputer => officeScene == null ? null : officeScene.Computer;
    /// <summary>Signed room-adjusted look angles (x: left/right, y: up/down).</summary>
    public Vector2 OfficeLookAngle => officeLook;
    /// <summary>Shows only the selected room while reusing the production prefab and floor exterior.</summary>
    public bool EnterOffice(int id) {
        // Inside an office already, the only check is whether the same building is open. Entry
        // fails when the building is missing, its kind can't open a computer, or no office model
        // is registered for it.
        if (OfficeViewActive) {
            return OfficeBuildingId == id;
        }
        Building source = game.Save.buildings.FirstOrDefault(v => v.id == id);
        if (source == null || !AdministrationRules.CanOpenComputer(source.kind)) {
            return false;
        }
        if (!officeModels.TryGetValue(id, out Transform selected)) {
            return false;
        }
        // LeaveOffice restores this view and camera state.
        officeReturn = new ViewBookmark {
            pan = pan, yaw = yaw, zoom = zoom, floor = CurrentFloor, interior = Interior,
            selected = game.Selected, orthographic = cam.orthographic, fov = cam.fieldOfView,
            near = cam.nearClipPlane, far = cam.farClipPlane
        };
        OfficeViewActive = true;
        OfficeBuildingId = id;
        officeBlend = 0f;
        // Switches to the room's floor in interior view, drops the active tool and selects the
        // room.
        CurrentFloor = source.floor;
        Complex = exteriors[source.floor];
        Interior = true;
        game.Tool = null;
        game.Selected = id;
        ApplyInterior();
        Select(id);

        // Hides every renderer outside the selected model, plus all marker and people renderers.
        // HideForOffice records each renderer's original flag.
        foreach (Renderer renderer in models.GetComponentsInChildren<Renderer>(true)) {
            if (!renderer.transform.IsChildOf(selected)) {
                HideForOffice(renderer);
            }
        }
        foreach (Renderer renderer in marker.GetComponentsInChildren<Renderer>(true)) {
            HideForOffice(renderer);
        }
        foreach (Renderer renderer in people.GetComponentsInChildren<Renderer>(true)) {
            HideForOffice(renderer);
        }
        // The eye is placed relative to the enclosure child when it exists, otherwise the model
        // root. officeFrom equals officeTarget, so the entry blend starts already at the room
        // pose.
        Transform enclosure = selected.Find("入口にそろえた室内");
        Transform eyeSpace = enclosure != null ? enclosure : selected;
        officeTarget = eyeSpace.TransformPoint(OfficeRoomArt.Eye);
        Vector3 focus = eyeSpace.TransformPoint(OfficeRoomArt.Focus);
        officeRotation = Quaternion.LookRotation(focus - officeTarget);
        officeFrom = officeTarget;
        officeFromRotation = officeRotation;
        officeLook = Vector2.zero;
        // Perspective camera with a 0.035 near plane for close-up room detail.
        cam.orthographic = false;
        cam.fieldOfView = 50f;
        cam.nearClipPlane = 0.035f;
        cam.farClipPlane = 35f;
        cam.transform.SetPositionAndRotation(officeFrom, officeRotation);
        // The wall-and-ceiling object is switched on only while inside the office.
        officeEnclosure = enclosure == null ? null : enclosure.Find("室内設備/室内視点用の壁と天井")?.gameObject;
        if (officeEnclosure != null) {
            officeEnclosure.SetActive(true);
        }
        // The paint projection component is added the first time it is needed.
        officeScene = enclosure?.GetComponentInChildren<OfficeRoomScene>();
        if (officeScene != null) {
            officeScene.Enter(game);
            if (!officeScene.TryGetComponent(out OfficePaintProjection paint)) paint = officeScene.gameObject.AddComponent<OfficePaintProjection>();
            paint.Enter(cam, officeScene, eyeSpace);
        }
        // Opening the computer right away captures the pose just set as the room pose to return
        // to.
        OpenOfficeComputer();
        return true;
    }

    /// <summary>
    /// Only the first hide records the flag, so repeated calls keep the original value that
    /// LeaveOffice restores.
    /// </summary>
    void HideForOffice(Renderer renderer) {
        if (!officeHidden.ContainsKey(renderer)) {
            officeHidden.Add(renderer, renderer.forceRenderingOff);
        }
        renderer.forceRenderingOff = true;
    }

    void TickOfficeView() {
        // The lens is recomputed every frame so the room framing follows the aspect ratio.
        cam.fieldOfView = OfficeRoomLens();
        // The blend uses unscaled time, so it runs over 0.45 seconds even when Time.timeScale is
        // zero.
        officeBlend = Mathf.Min(1f, officeBlend + Time.unscaledDeltaTime / 0.45f);
        float eased = Mathf.SmoothStep(0f, 1f, officeBlend);
        Mouse mouse = Mouse.current;
        // Room input is read only while no modal is open and the computer is neither focused nor
        // transitioning. A left click on the computer opens it, and a right drag turns the view by
        // 0.11 degrees per pixel.
        if (!game.Hud.ModalOpen && !OfficeComputerActive && !OfficeComputerTransitioning && mouse != null && mouse.added) {
            Vector2 position = mouse.position.ReadValue();
            if (mouse.leftButton.wasPressedThisFrame && cam.pixelRect.Contains(position)
                && (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject())
                && OfficeComputer != null && OfficeComputer.Hit(cam.ScreenPointToRay(position))) {
                OpenOfficeComputer();
            }
            if (mouse.rightButton.wasPressedThisFrame) {
                dragLast = position;
            }
            if (mouse.rightButton.isPressed) {
                Vector2 delta = position - dragLast;
                dragLast = position;
                if (cam.pixelRect.Contains(position)
                    && (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject())) {
                    LookAroundOffice(new Vector2(delta.x, delta.y) * 0.11f);
                }
            }
        }
        if (OfficeComputer != null) {
            OfficeComputer.SetOpen(OfficeComputerActive, false);
        }
        if (officeScene != null) {
            officeScene.Tick(Time.unscaledDeltaTime);
        }
        // Moves toward 1 while the computer is active and toward 0 otherwise, taking 0.4 seconds
        // for the full range.
        computerBlend = Mathf.MoveTowards(computerBlend, OfficeComputerActive ? 1f : 0f, Time.unscaledDeltaTime / 0.4f);
        // When the blend is complete, the camera sits at the computer's work eye with a 50-degree
        // field. While blending either way it holds the captured room pose, jumping rather than
        // interpolating. With no computer focus it uses the room pose plus the look offset, with x
        // as yaw and y as pitch.
        if ((OfficeComputerActive || computerBlend > 0f) && OfficeComputer != null) {
            if (OfficeComputerReady) {
                cam.fieldOfView = 50f;
                cam.transform.SetPositionAndRotation(OfficeComputer.WorkEye, OfficeComputer.DisplayRotation);
            } else {
                cam.transform.SetPositionAndRotation(computerRoomEye, computerRoomRotation);
            }
        } else {
            cam.transform.SetPositionAndRotation(
            Vector3.Lerp(officeFrom, officeTarget, eased),
            Quaternion.Slerp(officeFromRotation, officeRotation, eased) * Quaternion.Euler(-officeLook.y, officeLook.x, 0f));
        }
        // The build preview stays hidden for every office frame.
        preview.gameObject.SetActive(false);
    }

    public void LookAroundOffice(Vector2 delta) {
        // Ignored while the computer is focused or still blending. Each axis is clamped to plus or
        // minus LookLimit.
        if (!OfficeViewActive || OfficeComputerActive || OfficeComputerTransitioning) {
            return;
        }
        officeLook = new Vector2(
            Mathf.Clamp(officeLook.x + delta.x, -OfficeRoomArt.LookLimit.x, OfficeRoomArt.LookLimit.x),
            Mathf.Clamp(officeLook.y + delta.y, -OfficeRoomArt.LookLimit.y, OfficeRoomArt.LookLimit.y));
    }
    public void LeaveOffice() {
        if (!OfficeViewActive) {
            return;
        }
        // Restores renderer flags, skipping renderers destroyed in the meantime, then exits the
        // room scene and restores the bookmarked view. The floor is applied only if exteriors
        // still has it.
        OfficeViewActive = false;
        OfficeBuildingId = -1;
        OfficeComputerActive = false;
        computerBlend = 0f;
        foreach (var pair in officeHidden) {
            if (pair.Key != null) {
                pair.Key.forceRenderingOff = pair.Value;
            }
        }
        officeHidden.Clear();
        if (officeScene != null) {
            officeScene.Exit();
            if (officeScene.TryGetComponent(out OfficePaintProjection paint)) paint.Exit();
        }
        officeScene = null;
        if (officeEnclosure != null) {
            officeEnclosure.SetActive(false);
        }
        officeEnclosure = null;
        pan = officeReturn.pan;
        yaw = officeReturn.yaw;
        zoom = officeReturn.zoom;
        CurrentFloor = officeReturn.floor;
        Interior = officeReturn.interior;
        game.Selected = officeReturn.selected;
        if (exteriors.Count > CurrentFloor) {
            Complex = exteriors[CurrentFloor];
            ApplyInterior();
            Select(game.Selected);
        }
        cam.orthographic = officeReturn.orthographic;
        cam.fieldOfView = officeReturn.fov;
        cam.nearClipPlane = officeReturn.near;
        cam.farClipPlane = officeReturn.far;
        // The camera goes back to the full screen rectangle with its aspect recomputed before
        // CameraPose runs.
        cam.rect = new Rect(0, 0, 1, 1);
        cam.ResetAspect();
        CameraPose();
    }

    /// <summary>Focuses the room camera on the fitted monitor.</summary>
    public bool OpenOfficeComputer() {
        // Returns false outside the office or without a computer. It is already true if the
        // computer is open.
        if (!OfficeViewActive || OfficeComputer == null) {
            return false;
        }
        if (OfficeComputerActive) {
            return true;
        }
        // The room pose is captured only when the blend has fully returned to 0. Reopening during
        // a transition keeps the earlier pose.
        if (computerBlend <= 0f) {
            computerRoomEye = cam.transform.position;
            computerRoomRotation = cam.transform.rotation;
            computerReturnLook = officeLook;
        }
        OfficeComputerActive = true;
        return true;
    }
    /// <summary>Collapses the screen-focused pose back to the same wall view.</summary>
    public void CloseOfficeComputer() {
        // Snaps the camera and look offset back to the captured room pose. TickOfficeView then
        // lowers the blend over 0.4 seconds while holding that pose.
        if (!OfficeComputerActive) {
            return;
        }
        OfficeComputerActive = false;
        officeLook = computerReturnLook;
        cam.fieldOfView = OfficeRoomLens();
        cam.transform.SetPositionAndRotation(computerRoomEye, computerRoomRotation);
    }
    float OfficeRoomLens() {
        // Gives the vertical field that keeps a horizontal view equal to 50 degrees at aspect
        // 2.25, capped at 50. At aspect 3 it is about 38.5 degrees. At 16:9 it works out near 61,
        // so the cap gives 50.
        return Mathf.Min(50f, 2f * Mathf.Atan(Mathf.Tan(25f * Mathf.Deg2Rad) * 2.25f / Mathf.Max(0.1f, cam.aspect)) * Mathf.Rad2Deg);
    }

    public bool TryGetOfficeComputerScreen(out Rect rect) {
        rect = default;
        // The rectangle is filled only once the computer is fully focused.
        return OfficeComputerReady && OfficeComputer.ScreenRect(cam, out rect);
    }
    void AttachWalkingParty(Actor a) {
        // Only visitors whose guest has preferenceVersion 1 and a travel group of two or more join
        // a party.
        if (!a.visitor || a.guest == null || a.guest.preferenceVersion != 1 || a.guest.travelGroupSize < 2) {
            return;
        }
        // The actor joins the party of an earlier actor with the same dayVisitor flag and
        // travelGroupId, or starts a new one. partySlot is the join order.
        Actor created = actors.FirstOrDefault(v => v.visitor && v.dayVisitor == a.dayVisitor && v.guest != null
            && v.guest.preferenceVersion == 1 && v.guest.travelGroupId == a.guest.travelGroupId && v.party != null);
        a.party = created == null ? new WalkingParty() : created.party;
        a.partySlot = a.party.members.Count;
        a.party.members.Add(a);
    }

    /// <summary>Staggers the next walking step of each party's members from the earliest one.</summary>
    void ArrangeWalkingParties() {
        // Members in transport or starting inside are left out, and at least two others are
        // needed. Integer slot / 2 makes rows of two: slots 0 and 1 leave with the earliest wait,
        // 2 and 3 leave 0.38 later, and 4 and 5 leave 0.76 later.
        foreach (WalkingParty party in actors.Where(a => a.party != null).Select(a => a.party).Distinct()) {
            Actor[] syncing = party.members.Where(a => !transportPassengers.ContainsKey(a)
                && !a.initiallyInside).ToArray();
            if (syncing.Length < 2) {
                continue;
            }
            float firstStep = syncing.Min(a => a.wait);
            foreach (Actor member in syncing) {
                member.wait = firstStep + member.partySlot / 2 * 0.38f;
            }
        }
    }

    bool CanWalkWithParty(Actor a) {
        // An actor counts as walking with the party only when it is free to take a walking step
        // now.
        return !a.waitingArrival && !a.usingFacility && a.insideVisit == null && !a.inLift && !a.inRopeway
            && a.waitingFacility == 0 && a.wait <= 0f && a.step < a.route.Count && a.walkingSteps.Contains(a.step)
            && !HoldTransportActor(a);
    }

    /// <summary>
    /// Returns the building id of the nearest entry use at or after the current step, or 0 when
    /// none remains.
    /// </summary>
    int PartyDestination(Actor a) {
        int nearest = int.MaxValue;
        int building = 0;
        foreach (var pair in a.entryUses) {
            if (pair.Key >= a.step && pair.Key < nearest) {
                nearest = pair.Key;
                building = pair.Value.buildingId;
            }
        }
        return building;
    }

    /// <summary>
    /// A pace decision, not a second movement system: a walker slows down to as
    /// little as 45% for a party member that has fallen behind, or briefly speeds
    /// up to catch a member that has pulled ahead. The result is capped at 1.12x.
    /// </summary>
    float PartyWalkingSpeed(Actor a, float original) {
        WalkingParty party = a.party;
        // Returns the original speed when the actor has no party, the party has fewer than two
        // members, or the actor can't walk with it now. Otherwise the original speed is replaced
        // by a base speed times a multiplier.
        if (party == null || party.members.Count < 2 || !CanWalkWithParty(a)) {
            return original;
        }
        Vector3 current = a.model.transform.position;
        Vector3 forward = a.route[a.step] - current;
        forward.y = 0f;
        if (forward.sqrMagnitude < 0.01f) {
            return original;
        }
        forward.Normalize();
        // Converts the world position to a grid tile using offsets 5.5 and 4.5 cells.
        Vector2Int tile = new Vector2Int(Mathf.RoundToInt(current.x / StudyRules.CellSize + 5.5f),
            Mathf.RoundToInt(current.z / StudyRules.CellSize + 4.5f));
        // Any senior in the party slows everyone. A senior party off reserved tiles walks at 2.2 ×
        // 0.82 = 1.804.
        float agePace = party.members.Any(m => m.guest.age == GuestAge.Senior) ? 0.82f : 1f;
        float baseSpeed = (TownAccess.Reserved(game.Save, tile.x, tile.y) ? 3f : 2.2f) * agePace;
        int destination = PartyDestination(a);
        float multiplier = 1f;
        foreach (Actor mate in party.members) {
            // Only mates on the same lap heading for the same building are compared. They must be
            // within 9 horizontally and 0.35 vertically, and heading no more than about 75 degrees
            // away (dot product 0.25).
            if (mate == a || mate.walkLap != a.walkLap || !CanWalkWithParty(mate) || PartyDestination(mate) != destination) {
                continue;
            }
            Vector3 toMate = mate.framePosition - a.framePosition;
            toMate.y = 0f;
            if (toMate.magnitude > 9f || Mathf.Abs(mate.framePosition.y - a.framePosition.y) > 0.35f) {
                continue;
            }
            Vector3 mateForward = mate.route[mate.step] - mate.framePosition;
            mateForward.y = 0f;
            if (mateForward.sqrMagnitude > 0.01f && Vector3.Dot(forward, mateForward.normalized) < 0.25f) {
                continue;
            }
            float along = Vector3.Dot(toMate, forward);
            // Mates in different rows of two get 0.65 more tolerance per row.
            float lateral = Mathf.Abs(a.partySlot / 2 - mate.partySlot / 2) * 0.65f;
            if (along < -(1.05f + lateral)) {
                // A mate more than 1.05 plus that tolerance behind slows this walker. With
                // tolerance 0, a mate 1.95 behind gives a factor of 0.5 and a multiplier of 0.725.
                // Speeding up to 1.12 happens only if no slowdown was already chosen, and a later
                // slowdown overrides it through Min.
                multiplier = Mathf.Min(multiplier, Mathf.Lerp(1f, 0.45f, (-along - 1.05f - lateral) / 1.8f));
            } else if (along > 1.05f + lateral && multiplier >= 1f) {
                multiplier = 1.12f;
            }
        }
        return baseSpeed * multiplier;
    }

    internal string ConnectionLegend { get; private set; } = "";
    /// <summary>
    /// True only while a connection trace object exists and is active.
    /// </summary>
    internal bool ConnectionTraceVisible => connectionTrace != null && connectionTrace.gameObject.activeSelf;
}
}
