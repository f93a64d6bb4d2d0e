/*
 * Drives the town view's construction preview and facility admission. A candidate building is
 * checked at the hovered cell and drawn as a ghost with an outline, and every input is cached so
 * ConstructionPreviewChanged can tell when a redraw is needed. Guests entering facilities go
 * through per-building sessions that hold an inside set and a queue: TryEnterFacility admits,
 * MoveAdmissionQueue lines waiters up behind the front actor, and LeaveFacility removes them.
 * Operation plaques show a closure reason or the current bath gender, are refreshed when the month
 * or private-bath policy changes, and are re-projected to face the camera. Walkers are offset into
 * lanes and pushed apart sideways while staying on road cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.UI;
using TMPro;

namespace DralaRo
{
    public sealed partial class StudyWorld : MonoBehaviour
    {
        /// <summary>
        /// Snapshot of the inputs behind the last drawn preview; ConstructionPreviewChanged
        /// compares against it, and HideConstructionPreview clears the tool so the next hover
        /// always redraws.
        /// </summary>
        int lastLayout=-1; bool lastRotate, lastReversed; BuildingKind? lastTool;
        StudySave previewSave; long previewCash = -1; EconomyTuning previewTuning;
        /// <summary>
        /// State of a drag that lays a linear route from lineStart to linePointer;
        /// CancelConstructionLine, called when the preview hides, ends it.
        /// </summary>
        bool lineDragging, lineInitialRotation; Vector2Int lineStart, linePointer; BuildingKind lineKind;
        int lineFloor, lineMonth, lineLayout; long lineCash; StudySave lineSave; LinearConstructionPlan linePlan;
        ViewBookmark officeReturn; Vector3 officeFrom, officeTarget; Quaternion officeFromRotation, officeRotation;
        float officeBlend; Vector2 officeLook; GameObject officeEnclosure; OfficeRoomScene officeScene;
        float computerBlend; Vector3 computerRoomEye; Quaternion computerRoomRotation; Vector2 computerReturnLook;
        Transform connectionTrace; Building tracedBuilding; Material traceRed, traceGreen;
        const int CableFleetSize = 6;
        int nextCableTicket; Transform cableRoot;
        const float TrafficLane = .34f;
        Transform accessRoot, transportRoot, worksRoot; int pavedSections;
        StudyGame game;
        Transform models, people, marker, preview, previewOutline, plotGuides, groundGuides, upperGuides;
        ConstructionEntranceGuide entranceGuide;
        Camera cam; Material facilityLabelInk;
        Dictionary<Vector3Int, List<Vector3Int>> walkGraph;
        Vector3 pan; Vector2 dragLast; bool worldDrag;
        HashSet<Vector2Int> paths;
        bool viewingFinishedTown;
        public ConstructionGhost ConstructionGhost { get; private set; }
        /// <summary>
        /// True only while the preview object is active in the hierarchy and the ghost reports
        /// itself visible; false makes ConstructionPreviewChanged report a change.
        /// </summary>
        public bool ConstructionPreviewVisible => preview != null && preview.gameObject.activeInHierarchy && ConstructionGhost != null && ConstructionGhost.Visible;
        /// <summary>
        /// Order-dependent fingerprint of every building's id, kind, cell, floor and quarter turns
        /// plus each access cell. It is folded with a 17/31 multiply-add in unchecked arithmetic,
        /// so overflow wraps instead of throwing. Placing, removing or rotating anything normally
        /// changes it, and layouts with equal fingerprints are treated as the same.
        /// </summary>
        int ConstructionLayout()
        {
            int value = 17;
            foreach (var b in game.Save.buildings) { unchecked { value = value * 31 + b.id; value = value * 31 + (int)b.kind; value = value * 31 + b.x; value = value * 31 + b.z; value = value * 31 + b.floor; value = value * 31 + b.QuarterTurns; } }
            // Access cells are optional; a null access block or cell list adds nothing.
            if (game.Save.access?.cells != null) foreach (var c in game.Save.access.cells) { unchecked { value = value * 31 + c.x; value = value * 31 + c.y; } }
            return value;
        }
        /// <summary>
        /// Reports a change when any preview input differs from the snapshot
        /// ShowConstructionPreview took: cell, rotation, direction, tool, floor, save object, cash,
        /// tuning object or layout fingerprint. Save and tuning are compared by reference, so
        /// loading another save forces a redraw even when values match.
        /// </summary>
        bool ConstructionPreviewChanged(int x,int z)
        {
            return !ConstructionPreviewVisible || x!=lastX || z!=lastZ || game.Rotated!=lastRotate ||
                game.Reversed!=lastReversed || game.Tool!=lastTool || CurrentFloor!=lastFloor ||
                !ReferenceEquals(previewSave,game.Save) || previewCash != game.Save.cash ||
                !ReferenceEquals(previewTuning,game.Save.economicTuning) ||
                lastLayout != ConstructionLayout();
        }
        /// <summary>
        /// Draws the ghost for the current tool at cell (x, z) and returns whether it can be
        /// placed; any blocking state hides everything and returns false.
        /// </summary>
        public bool ShowConstructionPreview(int x, int z)
        {
            if (game == null || game.Hud == null || !game.Tool.HasValue || game.Locked ||
                game.Hud.ModalOpen || StudyLoading.Active || StudyPrologue.Active ||
                OfficeViewActive || ConstructionGhost == null) { HideConstructionPreview(); return false; }

            // The candidate takes the next free building id, matching what placement would create;
            // reversed survives only for four-way watermill kinds.
            Building b = new Building {
                id = game.Save.nextBuilding, kind = game.Tool.Value, x = x, z = z,
                rotated = game.Rotated, reversed = WatermillRules.FourWay(game.Tool.Value) && game.Reversed, floor = CurrentFloor
            };
            bool ok = StudyRules.CanPlace(game.Save, b.kind, x, z, b.rotated, out string why, b.floor, b.reversed);
            bool connectExisting = false;
            // Route kinds are judged by a one-cell linear plan instead of CanPlace. If that plan
            // is valid but changes nothing, the cell already holds the route, so the existing
            // building is previewed and the message says it is kept and can be extended by
            // dragging.
            if (LinearConstructionPlan.Route(b.kind))
            {
                LinearConstructionPlan route = LinearConstructionPlan.Create(game.Save, b.kind, new Vector2Int(x,z), new Vector2Int(x,z), b.floor, b.rotated);
                ok = route.valid; why = route.reason;
                connectExisting = ok && route.ChangedCount == 0;
                if (connectExisting) b = StudyRules.At(game.Save, x, z, b.floor) ?? b;
            }
            // An empty string clears the message; the second argument marks it as an error.
            game.Hud.SetConstructionFeedback(connectExisting ? "既設の道はそのまま残します。ドラッグで延長。" : ok ? "" : why, !ok);
            preview.gameObject.SetActive(true); previewOutline.gameObject.SetActive(true);
            Outline(previewOutline, x, z, b.W, b.H,
                ok ? new Color(.20f, .80f, .40f) : new Color(.90f, .22f, .15f), ok ? "StudyValid" : "StudyInvalid", true);
            ConstructionGhost.Show(game.Save, b, Landscape, ok, null);
            entranceGuide.Show(game.Save, b, Landscape, ok, true);
            // The snapshot is taken after drawing, so the next change check compares against what
            // is on screen.
            lastX=x; lastZ=z; lastFloor=CurrentFloor; lastRotate=game.Rotated; lastReversed=game.Reversed; lastTool=game.Tool;
            previewSave=game.Save;
            previewCash=game.Save.cash; previewTuning=game.Save.economicTuning; lastLayout = ConstructionLayout(); return ok;
        }
        /// <summary>
        /// Also cancels any line drag. Setting lastX to -99 and lastTool to null makes the next
        /// change check report a difference even if the pointer returns to the same cell.
        /// </summary>
        public void HideConstructionPreview()
        {
            CancelConstructionLine();
            if (preview != null) preview.gameObject.SetActive(false);
            if (ConstructionGhost != null) ConstructionGhost.Hide();
            lastX=-99; lastTool=null;
        }
        /// <summary>
        /// Hides the preview when the component is disabled so no ghost or drag outlives it.
        /// </summary>
        void OnDisable()
        {
            HideConstructionPreview();
        }

        /// <summary>
        /// Fire visuals go only on ground-floor buildings. The racecourse always qualifies; other
        /// kinds need a catalogue offer that is not open-air and costs more than zero. Each
        /// presentation is stored by building id for RefreshFireDamage.
        /// </summary>
        void RegisterFireDamageModel(Building b, GameObject model)
        {
            var offer = FacilityCatalogue.Offer(b.kind);
            if (b.floor != 0 || (b.kind != BuildingKind.Racecourse &&
                (offer == null || offer.openAir || offer.price <= 0))) return;
            var presentation = model.AddComponent<InnBuildingFirePresentation>();
            presentation.Initialize(this, game, b);
            firePresentations[b.id] = presentation;
        }

        /// <summary>
        /// Pushes each saved building's damage state to its presentation; ids without one, or whose
        /// component was destroyed, are skipped.
        /// </summary>
        public void RefreshFireDamage(bool playFlames = false)
        {
            if (game?.Save?.buildings == null) return;
            foreach (var b in game.Save.buildings)
                if (firePresentations.TryGetValue(b.id, out var v) && v != null) v.SetDamage(b, playFlames);
        }

        // Known bath models only.
        static bool GenderDisplayBath(BuildingKind kind) =>
            GuestSegments.GenderBath(kind) || kind == BuildingKind.Bath ||
            kind == BuildingKind.OpenBath;

        /// <summary>
        /// Actors without guest data count as male for bath gender checks.
        /// </summary>
        static GuestGender BathGender(Actor a) => a.guest?.gender ?? GuestGender.Male;
        /// <summary>
        /// Admits the actor or queues it and returns false, creating the session on first use.
        /// While nobody is inside, the queue front sets the session gender. Entry is refused on a
        /// gender-gate mismatch, an earlier queuer of another gender, a taken slot, another inside
        /// actor not yet using the facility within .95 of the anchor, or, unless immediate, the
        /// actor being over .22 from the anchor.
        /// </summary>
        bool TryEnterFacility(Actor a,Use use,bool immediate=false)
        {
            if (!facilitySessions.TryGetValue(use.buildingId,out var session)) { session=new FacilitySession(); facilitySessions[use.buildingId]=session; }
            // An actor already inside just re-affirms its visit, so repeated calls do no harm.
            if (session.inside.Contains(a)) { a.insideVisit=use; a.waitingFacility=0; return true; }
            // Queue entries are unique; calling again keeps the original position.
            if (!session.queue.Contains(a)) session.queue.Add(a);
            a.waitingFacility=use.buildingId;
            if (session.inside.Count==0) session.gender=BathGender(session.queue[0]);
            bool earlierDifferentGender=use.genderGate && session.queue.TakeWhile(v=>v!=a).Any(v=>BathGender(v)!=session.gender);
            bool occupiedSlot=session.inside.Any(v=>v.insideVisit?.slot==use.slot)||occupied.ContainsKey((use.buildingId,use.slot));
            // The entry anchor is the route point just before the current step, clamped to the
            // first point when the step is 0.
            Vector3 anchor=a.route[Mathf.Max(0,a.step-1)];
            bool loiteringQueuer=!immediate&&session.inside.Any(v=>v!=a&&!v.usingFacility&&Vector3.Distance(v.model.transform.position,anchor)<.95f);
            if ((use.genderGate && session.gender!=BathGender(a)) || earlierDifferentGender || occupiedSlot || loiteringQueuer ||
                (!immediate && Vector3.Distance(a.model.transform.position,anchor)>.22f)) return false;
            // On admission the actor moves from queue to inside, and the plaque refreshes to show
            // the session gender.
            session.queue.Remove(a); session.inside.Add(a); a.insideVisit=use; a.waitingFacility=0;
            RefreshBathPlaque(use.buildingId); return true;
        }
        /// <summary>
        /// Removes the actor from the session it was in or waiting for; with id 0 only the actor's
        /// own fields are cleared.
        /// </summary>
        void LeaveFacility(Actor a)
        {
            int id=a.insideVisit?.buildingId ?? a.waitingFacility;
            if (id!=0 && facilitySessions.TryGetValue(id,out var session)) { session.inside.Remove(a); session.queue.Remove(a); RefreshBathPlaque(id); }
            a.insideVisit=null; a.waitingFacility=0;
        }
        /// <summary>
        /// Walks a queued actor toward its place in line. The line runs from the front actor's stop
        /// point back through its consecutive walking steps, and queuer number index aims index
        /// times .64 units along it (index 2 aims 1.28 units back) at up to 2.2 units per second.
        /// </summary>
        void MoveAdmissionQueue(Actor a,Use use,float dt)
        {
            if (!facilitySessions.TryGetValue(use.buildingId,out var session)) return;
            int index=session.queue.IndexOf(a);
            if (index<0) return;
            Actor front=session.queue[0]; int stopIndex=front.step;
            var trail=new List<Vector3>{front.route[Mathf.Max(0,stopIndex-1)]};
            // Stops at the first step that is not a walking step and drops points within .01 of
            // the previous one.
            for (int w=stopIndex-2;w>=0&&front.walkingSteps.Contains(w);w--)
                if (Vector3.Distance(trail[trail.Count-1],front.route[w])>.01f) trail.Add(front.route[w]);
            Vector3 previous=a.model.transform.position;
            Vector3 next=QueueStep(previous,trail,index*.64f,2.2f*dt);
            Vector3 direction=next-previous; direction.y=0;
            a.model.transform.position=next;
            // Turns only when actually moving, easing toward the move direction.
            if (direction.sqrMagnitude>.000001f) a.model.transform.rotation=Quaternion.Slerp(a.model.transform.rotation,Quaternion.LookRotation(direction),dt*10);
            a.motion.Tick(Vector3.Distance(previous,a.model.transform.position),dt);
            ApplyActorVisibility(a);
        }
        /// <summary>
        /// Moves from toward the point target units along the trail, by at most step per call. With
        /// one point it walks straight there; with none it stays put. If from is over .08 off the
        /// trail it first heads to the nearest trail point. Otherwise that point's arc length moves
        /// toward target, clamped to the trail length, and is mapped back to a position; two unit
        /// segments with target 1.28 give .28 along the second.
        /// </summary>
        static Vector3 QueueStep(Vector3 from,IReadOnlyList<Vector3> trail,float target,float step)
        {
            if (trail.Count<2) return trail.Count==0?from:Vector3.MoveTowards(from,trail[0],step);
            float best=float.PositiveInfinity,walked=0,walkedAtNear=0,routeLength=0;
            Vector3 near=trail[0];
            for (int i=1;i<trail.Count;i++)
            {
                Vector3 a=trail[i-1],span=trail[i]-a;float length=span.magnitude;
                if (length<.001f) continue;
                float fraction=Mathf.Clamp01(Vector3.Dot(from-a,span)/(length*length));
                Vector3 point=a+span*fraction;float d=(point-from).sqrMagnitude;
                if (d<best) { best=d; near=point; walkedAtNear=walked+fraction*length; }
                walked+=length;
            }
            routeLength=walked;
            // Squared distances are compared, so no square root is needed.
            if (best>.08f*.08f) return Vector3.MoveTowards(from,near,step);
            float forward=Mathf.MoveTowards(walkedAtNear,Mathf.Clamp(target,0,routeLength),step);
            walked=0;
            for (int i=1;i<trail.Count;i++)
            {
                float length=Vector3.Distance(trail[i-1],trail[i]);
                // A zero-length segment returns its start point instead of dividing by zero.
                if (forward<=walked+length) return Vector3.Lerp(trail[i-1],trail[i],length>.001f?(forward-walked)/length:0);
                walked+=length;
            }
            // A distance beyond the total length ends at the last point.
            return trail[trail.Count-1];
        }

        /// <summary>
        /// Returns why a town facility is closed, or an empty string when it is open or not a
        /// facility. Checks run in order, so fire damage outranks a missing entrance, the
        /// river-play season and a closed private-bath policy.
        /// </summary>
        string Closure(Building b)
        {
            if (!TownEconomy.IsTownFacility(b.kind)) return "";
            if (b.fireDamaged) return "火災休業・要修繕";
            if (!entrances.ContainsKey(b.id)) return "未接続";
            // River play has zero capacity in its off-season months, which counts as closed.
            if (b.kind==BuildingKind.RiverPlay && TownEconomy.Capacity(b.kind,game.Save.month)==0) return "休業中・6〜9月営業";
            // The private-bath policy is honoured only under schema 1.
            if (b.kind==BuildingKind.PrivateBathhouse &&
                game.Save.servicePolicy?.schema==1 && game.Save.servicePolicy.privateBath==PrivateBathPolicy.Closed) return "休止中";
            return "";
        }
        /// <summary>
        /// A closure reason wins; otherwise an occupied session shows its current gender, and an
        /// empty one shows the general rotation notice.
        /// </summary>
        void RefreshBathPlaque(int id)
        {
            if (!operationPlaques.TryGetValue(id,out var p)) return;
            string why=Closure(p.building);
            string state=why.Length>0?why
                :(facilitySessions.TryGetValue(id,out var session)&&session.inside.Count>0
                    ?(session.gender==GuestGender.Female?"入替制・女湯":"入替制・男湯")
                    :"男女入替制");
            SetPlaque(p,state,why.Length>0);
        }
        /// <summary>
        /// Layout is redone only when the text changes. The font resets to 5.2 and is scaled down,
        /// never up, until the preferred size fits 3.15 by .96; a preferred width of 6.3 halves it.
        /// Colour is set on every call.
        /// </summary>
        void SetPlaque(OperationPlaque p,string state,bool closed)
        {
            string composed=StudyRules.Def(p.building.kind).name+"\n"+state;
            if (p.text!=composed)
            {
                p.text=composed; p.label.text=composed; p.label.fontSize=5.2f;
                Vector2 size=p.label.GetPreferredValues(composed,Mathf.Infinity,Mathf.Infinity);
                p.label.fontSize*=Mathf.Min(1,3.15f/Mathf.Max(.01f,size.x),.96f/Mathf.Max(.01f,size.y));
                p.label.ForceMeshUpdate();
            }
            p.label.color=closed?new Color(0.55f,0.22f,0.16f):new Color(0.16f,0.29f,0.26f);
        }
        /// <summary>
        /// Creates, updates and hides plaques and river-play gate bars. Without force it runs only
        /// when the month or private-bath policy changed; a missing policy counts as value 1.
        /// </summary>
        void RefreshFacilityStates(bool force=false)
        {
            if (game?.Save==null || models==null || cam==null || game.Font==null) return;
            int month=game.Save.month, privateBath=game.Save.servicePolicy==null?1:(int)game.Save.servicePolicy.privateBath;
            if (!force && stateMonth==month && statePrivate==privateBath) return;
            stateMonth=month; statePrivate=privateBath;
            foreach (var b in game.Save.buildings.Where(b=>TownEconomy.IsTownFacility(b.kind) || GenderDisplayBath(b.kind)))
            {
                string why=Closure(b);
                bool enclosedBath=GenderDisplayBath(b.kind);
                // A plaque is needed when the facility is closed or when it is a bath, which
                // always shows its gender state.
                bool active=why.Length>0 || enclosedBath;
                // Plaques are built only for active buildings, so an open facility gets none until
                // it closes.
                if (!operationPlaques.TryGetValue(b.id,out var p) && active)
                {
                    Vector3 center=Position(b.x+(b.W-1)*.5f,b.z+(b.H-1)*.5f);
                    // The anchor is the entrance node when connected, otherwise .15 past the lot's
                    // edge on the -z side.
                    Vector3 anchor=entrances.TryGetValue(b.id,out var n)?NodePoint(n):center+Vector3.back*(b.H*StudyRules.CellSize*.5f+.15f);
                    // The normal points from centre to anchor on the ground plane, falling back to
                    // -z when the two nearly coincide; the plaque sits .95 to the side, .12 out
                    // and 1.55 up.
                    Vector3 normal=anchor-center;normal.y=0;if(normal.sqrMagnitude<.01f)normal=Vector3.back;normal.Normalize();
                    var root=new GameObject("営業状態の札 #"+b.id).transform; root.SetParent(models,false);
                    root.position=anchor+Vector3.Cross(normal,Vector3.up)*.95f+normal*.12f+Vector3.up*1.55f;
                    MountainInn.InnArt.Box(root,"札の縁",Vector3.zero,new Vector3(3.6f,1.24f,.08f),"OperationPlaqueRim",new Color(.33f,.27f,.19f));
                    GameObject paper=MountainInn.InnArt.Box(root,"札の和紙面",new Vector3(0,0,-.055f),new Vector3(3.47f,1.11f,.035f),"OperationPlaquePaper",new Color(.97f,.94f,.81f));
                    var label=new GameObject("営業状態").AddComponent<TextMeshPro>(); label.transform.SetParent(root,false);
                    label.transform.localPosition=new Vector3(0,0,-.082f); label.font=game.Font; label.fontSharedMaterial=game.Font.material;
                    label.fontSize=5.2f; label.enableAutoSizing=false; label.alignment=TextAlignmentOptions.Center; label.textWrappingMode=TextWrappingModes.NoWrap;
                    label.rectTransform.sizeDelta=new Vector2(3.33f,1.08f);label.GetComponent<MeshRenderer>().sortingOrder=4;
                    foreach (var r in root.GetComponentsInChildren<Renderer>()) { r.shadowCastingMode=ShadowCastingMode.Off; r.receiveShadows=false; }
                    p=new OperationPlaque{root=root,label=label,face=paper.GetComponent<Renderer>(),building=b,anchor=root.position}; operationPlaques[b.id]=p;
                }
                if (p!=null)
                {
                    // Hidden when inactive or, indoors, on another floor.
                    p.root.gameObject.SetActive(active && (!Interior || b.floor==CurrentFloor));
                    if (active)
                    {
                        if (enclosedBath) RefreshBathPlaque(b.id);
                        else SetPlaque(p,why,true);
                    }
                }
                // River-play gates get a crossbar, built once under the child named as the outdoor
                // gate and shown only while closed. If no such child exists nothing is cached, and
                // the search repeats on the next refresh.
                if (b.kind==BuildingKind.RiverPlay && facilityVisuals.TryGetValue(b.id,out var visual))
                {
                    if (!closedGates.TryGetValue(b.id,out var beam))
                    {
                        var gate=visual.GetComponentsInChildren<Transform>(true).FirstOrDefault(t=>t.name=="屋外施設の門");
                        if (gate!=null) { beam=OnsenStyle.Box(gate,"休業中の門の横木",new Vector3(0,.85f,0),new Vector3(1.33f,.13f,.12f),"ClosedGateWood",new Color(.45f,.29f,.15f)); closedGates[b.id]=beam; }
                    }
                    if (beam!=null) beam.SetActive(why.Length>0);
                }
            }
            PositionOperationPlaques();
        }

        /// <summary>
        /// Projects each plaque's anchor to the viewport and places the plaque .5 past the near
        /// clip plane, facing the camera, so it keeps a steady on-screen size. Visibility here
        /// replaces what RefreshFacilityStates set: hidden behind the camera, while viewing the
        /// finished town, when neither closed nor a bath, or indoors on another floor.
        /// </summary>
        void PositionOperationPlaques()
        {
            foreach (var p in operationPlaques.Values)
            {
                if (p.root==null) continue;
                Vector3 screen=cam.WorldToViewportPoint(p.anchor);
                p.root.position=cam.ViewportToWorldPoint(new Vector3(screen.x,screen.y,cam.nearClipPlane+.5f));
                p.root.rotation=cam.transform.rotation;
                p.root.gameObject.SetActive(!viewingFinishedTown && screen.z>cam.nearClipPlane &&
                    (Closure(p.building).Length>0 || GenderDisplayBath(p.building.kind)) &&
                    (!Interior || p.building.floor==CurrentFloor));
            }
        }

        /// <summary>
        /// Returns the point a walker aims for at node. Off stairs and lifts, and when the move
        /// from previous is longer than .1, the point shifts left of travel (.14 on motor walking
        /// nodes, .25 elsewhere), so opposite directions use opposite sides. On ground-floor
        /// street, bridge, motor-road or reserved access cells the height snaps to the road walking
        /// surface.
        /// </summary>
        Vector3 WalkLane(Actor a, Vector3Int node, Vector3 previous)
        {
            Vector3 point=NodePoint(node);
            Vector3 direction=point-previous;direction.y=0;
            if (!game.Save.buildings.Any(b=>(b.kind==BuildingKind.Stairs || b.kind==BuildingKind.Elevator) && b.Contains(node.x,node.z)) &&
                direction.sqrMagnitude>.01f)
            {
                // Keep people on the paving strip even at corners. Stairs/lifts stay centered.
                point+=Vector3.Cross(direction.normalized,Vector3.up)*(MotorWalkingNode(node)?.14f:.25f);
                if (node.y==0)
                {
                    BuildingKind? k=StudyRules.At(game.Save,node.x,node.z,0)?.kind;
                    if (k==BuildingKind.Street || k==BuildingKind.Bridge || k==BuildingKind.MotorRoad || TownAccess.Reserved(game.Save,node.x,node.z))
                        point.y=RoadSurface.WalkHeight(Landscape,point.x,point.z,k==BuildingKind.Bridge || RoadSurface.WaterSpan(game.Save,node.x,node.z));
                }
            }
            return point;
        }

        /// <summary>
        /// Pushes overlapping walkers apart sideways in two passes over every pair. Bodies closer
        /// than .44 on the ground plane and within .35 in height overlap. The one with the larger
        /// priority value moves, so exiting actors (-10000) and queue fronts (-5000) stand firm,
        /// and crowd order settles the rest.
        /// </summary>
        void SeparateWalkingBodies(float dt)
        {
            // Outside walkers stay on the integer road graph. Physics may close a body gap, but
            // never move anyone diagonally across an impassable lot or the void beyond a road edge.
            bool Outside(Actor w)=>w.insideVisit==null && !w.inRopeway && !w.inLift && !w.waitingArrival &&
                !w.usingFacility && w.model.activeInHierarchy && w.step<w.route.Count &&
                (!w.indoorSteps.ContainsKey(w.step) ||
                 w.waitingFacility!=0 || w.entryUses.ContainsKey(w.step) || w.exitUses.ContainsKey(w.step+1));
            int Priority(Actor actor)
            {
                if (actor.exitUses.ContainsKey(actor.step) && actor.insideVisit!=null) return -10000+actor.crowdOrder;
                if (actor.waitingFacility!=0 && facilitySessions.TryGetValue(actor.waitingFacility,out var session) && session.queue.Count>0 && ReferenceEquals(session.queue[0],actor)) return -5000+actor.crowdOrder;
                return actor.crowdOrder;
            }
            const float minimum=.44f,minimumSquared=minimum*minimum;
            for (int pass=0;pass<2;pass++)
            {
                for (int i=0;i<actors.Count;i++)
                {
                    Actor actor=actors[i];
                    if (!Outside(actor)) continue;
                    for (int j=0;j<i;j++)
                    {
                        Actor other=actors[j];
                        if (!Outside(other)) continue;
                        Vector3 aPosition=actor.model.transform.position,bPosition=other.model.transform.position;
                        if (Mathf.Abs(aPosition.y-bPosition.y)>.35f) continue;
                        Vector3 separation=aPosition-bPosition; separation.y=0;
                        if (separation.sqrMagnitude>=minimumSquared) continue;

                        Actor moved=Priority(actor)<Priority(other)?other:actor;
                        Actor neighbour=ReferenceEquals(moved,actor)?other:actor;
                        Vector3 from=moved.model.transform.position;
                        Vector3 motion=from-neighbour.model.transform.position; motion.y=0;
                        Vector3 ahead=moved.route[moved.step]-from; ahead.y=0;
                        if (ahead.sqrMagnitude<.01f) ahead=moved.model.transform.forward;
                        Vector3 lateral=Vector3.Cross(ahead.normalized,Vector3.up);
                        float signedSide=Vector3.Dot(motion,lateral);
                        // The push goes away from the neighbour, across the heading; an exact tie
                        // uses crowd order so the two choose opposite sides.
                        if (signedSide<0 || (Mathf.Abs(signedSide)<.001f && moved.crowdOrder<neighbour.crowdOrder)) lateral=-lateral;
                        // The step is capped at one unit per second and at the remaining gap; at
                        // dt .02 with .3 of sideways gap it moves .02.
                        float step=Mathf.Min(1f*dt,minimum-Mathf.Abs(signedSide));
                        Vector3 next=KeepWalkingOnPath(moved,from,from+lateral*step);
                        // The new position is rounded back to a ground cell; a push onto stairs is
                        // dropped, and on road-like cells the height snaps to the walk surface.
                        int cellX=Mathf.RoundToInt(next.x/StudyRules.CellSize+5.5f);
                        int cellZ=Mathf.RoundToInt(next.z/StudyRules.CellSize+4.5f);
                        BuildingKind? nextRoad=StudyRules.At(game.Save,cellX,cellZ,0)?.kind;
                        if (nextRoad==BuildingKind.Stairs) continue;
                        if (nextRoad==BuildingKind.Street ||
                            nextRoad==BuildingKind.Bridge || nextRoad==BuildingKind.MotorRoad ||
                            TownAccess.Reserved(game.Save,cellX,cellZ))
                            next.y=RoadSurface.WalkHeight(Landscape,next.x,next.z,nextRoad==BuildingKind.Bridge || RoadSurface.WaterSpan(game.Save,cellX,cellZ));
                        moved.model.transform.position=next;
                    }
                }
            }
        }
    }
}
