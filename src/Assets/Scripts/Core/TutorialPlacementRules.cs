/*
 * Computes where the tutorial's guest room and its connecting path cells should go, and draws gold
 * outlines and numbered labels for them in the world. The static rules run a breadth-first search
 * from the cells bordering a room to the reachable path network. For an existing target room they
 * route to it; otherwise they try a preferred site and then nearby sites in distance order. The
 * guide component rebuilds the plan only when a hash of the relevant save state changes, at most
 * every 0.2 s. It rebuilds the marker mesh and labels only when the drawn geometry would differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace DralaRo
{
    public static class TutorialPlacementRules
    {
        /// <summary>
        /// CandidateLimit caps the ranked sites tried. SearchLimit caps dequeues across every Route
        /// call on one Search. RouteLimit stops expanding cells 64 steps from the room edge.
        /// </summary>
        private const int CandidateLimit=256,SearchLimit=4096,RouteLimit=64;
        /// <summary>
        /// One Search serves one floor of one save and is reused across candidate sites, so its
        /// caches and its examined counter carry over between Route calls.
        /// </summary>
        private sealed class Search
        {
            private readonly StudySave save;
            private readonly int floor;
            /// <summary>
            /// Cells on this floor already reachable from the network; a route ends as soon as it
            /// touches one through an allowed side.
            /// </summary>
            private readonly HashSet<Vector2Int> connected;
            /// <summary>
            /// Memo of Legal per cell, kept valid across sites because it depends only on existing
            /// buildings, not on the proposed room.
            /// </summary>
            private readonly Dictionary<Vector2Int,bool> legal=new();
            /// <summary>
            /// Maps each cell to the building covering it on this floor, including taller buildings
            /// whose storeys span it.
            /// </summary>
            private readonly Dictionary<Vector2Int,Building> occupied=new();
            private readonly bool publicRoads;
            /// <summary>
            /// Counts dequeues over all routes so a long run of failing sites stops once
            /// SearchLimit is reached.
            /// </summary>
            private int examined;
            /// <summary>
            /// A building spans this floor when floor lies in [b.floor, b.floor+Storeys); for
            /// example, floor 0 with two storeys covers floors 0 and 1.
            /// </summary>
            public Search(StudySave save,int floor){this.save=save;this.floor=floor;publicRoads=RoadTransportRules.CanBuild(save);connected=FloorRules.OnFloor(FloorRules.Reachable(save),floor);foreach(var b in save.buildings)if(b.floor<=floor&&b.floor+b.Storeys>floor)for(int z=b.z;z<b.z+b.H;z++)for(int x=b.x;x<b.x+b.W;x++)occupied[new(x,z)]=b;}
            /// <summary>
            /// A cell can hold a new path only if it is inside the study area, unoccupied here, and
            /// a Path on this floor passes FloorRules.CanBuild.
            /// </summary>
            private bool Legal(Vector2Int cell){if(legal.TryGetValue(cell,out var known))return known;known=StudyRules.Inside(cell.x,cell.y)&&!occupied.ContainsKey(cell)&&FloorRules.CanBuild(save,new(){kind=BuildingKind.Path,x=cell.x,z=cell.y,floor=floor},out _);legal[cell]=known;return known;}
            /// <summary>
            /// Decides whether a connected cell may be entered from the neighbouring cell `from`;
            /// open ground and ordinary buildings allow any side.
            /// </summary>
            private bool Allows(Vector2Int connectedCell,Vector2Int from)
            {
                if(!occupied.TryGetValue(connectedCell,out var building))return true;
                if(building.kind==BuildingKind.Bridge)
                {
                    // A reserved town-access cell under a bridge on the ground floor, with public
                    // roads buildable, may be joined from any side.
                    if(floor==0&&publicRoads&&TownAccess.Reserved(save,connectedCell.x,connectedCell.y))return true;
                    // Otherwise a bridge is entered only along its axis: rotated bridges need the
                    // same row (y), unrotated ones the same column (x).
                    return building.rotated?connectedCell.y==from.y:connectedCell.x==from.x;
                }
                if(building.kind!=BuildingKind.Stairs)return true;
                var ends=FloorRules.StairEnds(building);
                var approach=FloorRules.StairApproaches(building);
                // Stairs allow entry only at one of their ends and only from that end's matching
                // approach cell.
                for(int i=0;i<ends.Length;i++)if(ends[i]==new Vector3Int(connectedCell.x,floor,connectedCell.y)&&approach[i]==new Vector3Int(from.x,floor,from.y))return true;
                return false;
            }
            /// <summary>
            /// True when any of the four neighbours is connected and lets this cell step into it.
            /// </summary>
            private bool Reaches(Vector2Int cell){foreach(var direction in StudyRules.Directions){var next=cell+direction;if(connected.Contains(next)&&Allows(next,cell))return true;}return false;}
            /// <summary>
            /// Returns true with an empty path when the room already has an entrance. Otherwise the
            /// path runs from the cell touching the network back to the cell touching the room.
            /// </summary>
            public bool Route(Building room,out List<Vector2Int> path)
            {
                path=new();
                if(connected.Count==0)return false;
                if(FloorRules.TryEntrance(save,room,out _))return true;
                var starts=new List<Vector2Int>();
                // Collects the ring around the room without corners: a 2×2 room at (0,0) yields
                // eight cells such as (0,-1), (0,2), (-1,0) and (2,1).
                for(int x=room.x;x<room.x+room.W;x++){starts.Add(new(x,room.z-1));starts.Add(new(x,room.z+room.H));}
                for(int z=room.z;z<room.z+room.H;z++){starts.Add(new(room.x-1,z));starts.Add(new(room.x+room.W,z));}
                var previous=new Dictionary<Vector2Int,Vector2Int>();
                var distance=new Dictionary<Vector2Int,int>();
                var queue=new Queue<Vector2Int>();
                foreach(var start in starts)
                    if(Legal(start)&&!previous.ContainsKey(start))
                    {
                        // A start cell already next to the network is a one-cell path, so no
                        // search is needed.
                        if(Reaches(start)){path.Add(start);return true;}
                        // A start cell is its own predecessor, which marks where the backtrack
                        // stops.
                        previous[start]=start;distance[start]=1;queue.Enqueue(start);
                    }
                int expansions=0;
                // Besides the shared limit, each call stops after 1024 expansions so one site
                // cannot use the whole budget.
                while(queue.Count>0&&examined<SearchLimit&&expansions<1024)
                {
                    var cell=queue.Dequeue();examined++;expansions++;
                    if(Reaches(cell))
                    {
                        path.Add(cell);
                        // Follows predecessors until a self-linked start; the first cell added is
                        // the one next to the network.
                        while(previous[cell]!=cell){cell=previous[cell];path.Add(cell);}
                        return true;
                    }
                    // Cells at the distance limit are still tested by Reaches but are not expanded
                    // further.
                    if(distance[cell]>=RouteLimit)continue;
                    foreach(var direction in StudyRules.Directions)
                    {
                        var next=cell+direction;
                        // The room's own cells are excluded, since the path must go around the
                        // room rather than through it.
                        if(room.Contains(next.x,next.y)||previous.ContainsKey(next)||!Legal(next))continue;
                        previous[next]=cell;distance[next]=distance[cell]+1;queue.Enqueue(next);
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Returns a default plan outside the BuildRoom and ConnectRoom steps; in those steps it
        /// routes to an existing target room or searches for a new ground-floor site.
        /// </summary>
        public static TutorialPlacementPlan Plan(StudySave save)
        {
            var plan=new TutorialPlacementPlan();
            if(!TutorialRules.Active(save))return plan;
            var step=save.tutorial.step;
            if(step!=TutorialStep.BuildRoom&&step!=TutorialStep.ConnectRoom)return plan;
            var target=TutorialRules.Target(save);
            if(target!=null)
            {
                // A target room keeps its position and floor; only the path is planned, on that
                // room's floor.
                SetRoom(plan,target);plan.targetRoomId=target.id;
                var existing=new Search(save,target.floor);
                if(existing.Route(target,out var existingPath))Complete(plan,save,existingPath);
                else plan.issue=target.floor>0?"この階へつながる階段と通路を確認してください。安全な通路の候補が見つかりません。":"この客室へつながる空き地の通路が見つかりません。建物や川を避けて、玄関側から接続してください。";
                return plan;
            }
            // roomCost is set only when a new room is planned; Complete adds it to the path cost
            // for the cash check.
            plan.roomCost=JapanEconomy.ConstructionCost(save,BuildingKind.Room,0);
            // One ground-floor Search is shared by every TrySite call, so later sites reuse its
            // cache and its remaining budget.
            var finder=new Search(save,0);
            bool TrySite(int x,int z)
            {
                var proposed=new Building{kind=BuildingKind.Room,x=x,z=z};
                if(!FloorRules.CanBuild(save,proposed,out _)||!finder.Route(proposed,out var path))return false;
                SetRoom(plan,proposed);Complete(plan,save,path);return true;
            }
            // The preferred site is tried first; the ranked grid below skips it.
            if(TrySite(-2,4))return plan;
            var extended=new List<Vector2Int>();
            // Builds a 25×25 grid, x from -7 to 17 and z from -8 to 16, giving 625 candidate
            // origins.
            for(int z=-8;z<=16;z++)for(int x=-7;x<=17;x++)extended.Add(new(x,z));
            // Sorts by squared distance from (5,4), breaking ties by x then y, so the order is
            // deterministic; only the first 256 are tried.
            var order=extended.OrderBy(p=>(p-new Vector2Int(5,4)).sqrMagnitude).ThenBy(p=>p.x).ThenBy(p=>p.y);
            foreach(var candidate in order.Take(CandidateLimit))
            {
                if(candidate.x==-2&&candidate.y==4)continue;
                if(TrySite(candidate.x,candidate.y))return plan;
            }
            plan.issue="宿の近くに、和室と通路を置ける空き地が見つかりません。建設プレビューで平地の空き区画を選んでください。";
            return plan;
        }
        /// <summary>
        /// Copies the room's position, floor and rotation into the plan for drawing and framing.
        /// </summary>
        private static void SetRoom(TutorialPlacementPlan plan,Building room){plan.roomX=room.x;plan.roomZ=room.z;plan.floor=room.floor;plan.roomRotated=room.rotated;}
        /// <summary>
        /// A shortage of cash sets an issue message but leaves the plan valid, so the markers still
        /// show; pathCost is the cell count times the per-cell path cost on the plan's floor.
        /// </summary>
        private static void Complete(TutorialPlacementPlan plan,StudySave save,List<Vector2Int> path){plan.valid=true;plan.path=path;plan.pathCost=path.Count*JapanEconomy.ConstructionCost(save,BuildingKind.Path,plan.floor);if(save.cash<plan.roomCost+plan.pathCost)plan.issue="和室と残りの通路に必要な資金が足りません。所持金と建設費を確認してください。";}
    }
    /// <summary>
    /// Serializable tutorial progress stored in the save; schema, step and the room and building
    /// ids feed the guide's state hash.
    /// </summary>
    [System.Serializable]
    public sealed class TutorialProgress
    {
        public int schema;
        public bool active,completed;
        public TutorialStep step;
        public int startMonth,startBuildingId,targetRoomId,reviewPage;
        public bool reviewAdjusted;
    }
    public sealed class TutorialPlacementGuide:MonoBehaviour
    {
        private readonly List<TMPro.TextMeshPro> labels=new();
        private readonly Dictionary<Material,Material> labelOverlays=new();
        private StudyGame game;
        private TutorialPlacementPlan plan=new();
        private Transform markers;
        private Material gold,ink;
        private Mesh mesh;
        private StudySave cachedSave;
        private int cachedState,drawnRoomWidth,drawnRoomHeight;
        private bool cached;
        private float nextCheck;
        /// <summary>
        /// Reading Plan refreshes on first use, when the save object changes, or after the 0.2 s
        /// throttle runs out.
        /// </summary>
        public TutorialPlacementPlan Plan{get{if(!cached||!ReferenceEquals(cachedSave,game?.Save)||Time.unscaledTime>=nextCheck)RefreshPlan();return plan;}}
        public bool Visible=>markers!=null&&markers.gameObject.activeInHierarchy;
        public void Initialize(StudyGame game)
        {
            this.game=game;
            // Markers go on layer 2 so they stay out of normal raycasts.
            var root=new GameObject("開業ガイドの目印"){layer=2};markers=root.transform;markers.SetParent(transform,false);
            var shader=Resources.Load<Shader>("EntranceGuideOverlay");
            // The gold outline draws just before the labels (3999), so text stays on top of the
            // frame.
            gold=new(shader){name="開業ガイドの落ち着いた金",renderQueue=3997};gold.SetColor("_BaseColor",new(.84f,.65f,.24f));
            ink=new(game.Font.material){name="開業ガイドの文字",renderQueue=3999};
            OverlayInk(ink);
            RefreshPlan();
        }
        /// <summary>
        /// Builds a 17/31 rolling hash; unchecked lets it wrap on overflow instead of throwing.
        /// </summary>
        private static int State(StudySave save)
        {
            if(save==null)return 0;
            int h=17;void Add(int value)=>h=unchecked(h*31+value);
            if(save.tutorial!=null){Add(save.tutorial.schema);Add(save.tutorial.active?1:0);Add(save.tutorial.completed?1:0);Add((int)save.tutorial.step);Add(save.tutorial.targetRoomId);Add(save.tutorial.startBuildingId);}
            // Outside the two placement steps only the tutorial fields are hashed, so world edits
            // there do not trigger replanning.
            if(!TutorialRules.Active(save)||(save.tutorial.step!=TutorialStep.BuildRoom&&save.tutorial.step!=TutorialStep.ConnectRoom))return h;
            Add(save.month);Add(save.cash.GetHashCode());Add(JapanEconomy.ConstructionCost(save,BuildingKind.Room,0).GetHashCode());Add(JapanEconomy.ConstructionCost(save,BuildingKind.Path,0).GetHashCode());
            foreach(var building in save.buildings){Add(building.id);Add((int)building.kind);Add(building.x);Add(building.z);Add(building.floor);Add(building.QuarterTurns);}
            if(save.access?.cells!=null)foreach(var cell in save.access.cells){Add(cell.x);Add(cell.y);}
            Add(RoadTransportRules.CanBuild(save)?1:0);
            if(save.terrain!=null){Add(save.terrain.seed);Add(save.terrain.width);Add(save.terrain.depth);Add(save.terrain.mountainRise.GetHashCode());if(save.terrain.heights!=null)foreach(var value in save.terrain.heights)Add(value.GetHashCode());if(save.terrain.cells!=null)foreach(var kind in save.terrain.cells)Add((int)kind);}
            return h;
        }
        public void RefreshPlan()
        {
            if(game==null)return;
            // Sets the next throttled check 0.2 s ahead whether or not the plan changes.
            nextCheck=Time.unscaledTime+.2f;
            var save=game.Save;var state=State(save);
            if(!cached||!ReferenceEquals(cachedSave,save)||cachedState!=state)
            {
                var proposed=TutorialPlacementRules.Plan(save);
                var target=TutorialRules.Target(save);
                // Mesh and labels are rebuilt only when marker geometry changes or the drawn room
                // size differs from the target's (2×2 without a target); a changed issue or cost
                // alone keeps them.
                bool rebuild=!cached||!ReferenceEquals(cachedSave,save)||!SameMarkers(plan,proposed)||drawnRoomWidth!=(target?.W??2)||drawnRoomHeight!=(target?.H??2);
                cached=true;cachedSave=save;cachedState=state;plan=proposed;
                if(rebuild)RebuildMarkers();
            }
            RefreshVisibility();
        }
        /// <summary>
        /// Compares only fields that affect drawing; costs and issue text are ignored.
        /// </summary>
        private static bool SameMarkers(TutorialPlacementPlan a,TutorialPlacementPlan b)=>a.valid==b.valid&&a.roomX==b.roomX&&a.roomZ==b.roomZ&&a.floor==b.floor&&a.roomRotated==b.roomRotated&&a.targetRoomId==b.targetRoomId&&a.path.SequenceEqual(b.path);
        /// <summary>
        /// Markers show only in planning, with no modal or loading overlay, on the plan's floor,
        /// and for a valid plan.
        /// </summary>
        private bool CanShow()=>game!=null&&game.Ready&&game.Phase==StudyPhase.Planning&&TutorialRules.Active(game.Save)&&!StudyLoading.Active&&!StudyPrologue.Active&&game.Hud!=null&&!game.Hud.ModalOpen&&game.World!=null&&!game.World.OfficeViewActive&&game.World.CurrentFloor==plan.floor&&plan.valid&&(game.Save.tutorial.step==TutorialStep.BuildRoom||game.Save.tutorial.step==TutorialStep.ConnectRoom);
        private void RefreshVisibility(){if(markers!=null)markers.gameObject.SetActive(CanShow());}
        public void ShowSite()
        {
            RefreshPlan();
            // Framing is skipped for an invalid plan or while another screen has focus.
            if(!plan.valid||game==null||game.Phase!=StudyPhase.Planning||game.Hud.ModalOpen||StudyLoading.Active||StudyPrologue.Active)
                return;
            var target=TutorialRules.Target(game.Save);
            game.World.FrameTutorialSite(plan.roomX,plan.roomZ,target?.W??2,target?.H??2,plan.floor);
            RefreshVisibility();
        }
        public void Clear()
        {
            // Dropping the cache makes the next refresh recompute the plan and rebuild the
            // markers.
            cached=false;cachedSave=null;plan=new();
            ClearMarkers();
            if(markers!=null)markers.gameObject.SetActive(false);
        }
        private void ClearMarkers()
        {
            labels.Clear();
            // Children are deactivated first because Destroy takes effect later, which would leave
            // them visible for the rest of the frame.
            if(markers!=null)foreach(Transform child in markers){child.gameObject.SetActive(false);Destroy(child.gameObject);}
            // Each overlay is stored under both its source and itself, so Distinct stops it from
            // being destroyed twice.
            foreach(var overlay in labelOverlays.Values.Distinct())if(overlay!=null)Destroy(overlay);
            labelOverlays.Clear();
            if(mesh!=null){Destroy(mesh);mesh=null;}
        }
        private static void OverlayInk(Material material)
        {
            material.renderQueue=3999;
            material.SetFloat(TMPro.ShaderUtilities.ShaderTag_ZTestMode,(float)CompareFunction.Always);
            material.SetColor(TMPro.ShaderUtilities.ID_OutlineColor,new(.17f,.2f,.15f));
            material.SetFloat(TMPro.ShaderUtilities.ID_OutlineWidth,.24f);
            material.EnableKeyword("OUTLINE_ON");
        }
        private void LabelOverlay(TMPro.TextMeshPro label)
        {
            foreach(var renderer in label.GetComponentsInChildren<MeshRenderer>(true))
            {
                renderer.gameObject.layer=2;renderer.sortingOrder=4;renderer.shadowCastingMode=ShadowCastingMode.Off;renderer.receiveShadows=false;
                // Materials already using the ink overlay are left as they are.
                var source=renderer.sharedMaterial;if(source==null||source==ink)continue;
                if(!labelOverlays.TryGetValue(source,out var overlay))
                {
                    overlay=new Material(source){name="開業ガイドの補助文字"};
                    // Maps the overlay to itself so a renderer that already has it reuses it on
                    // the next pass instead of making another copy.
                    OverlayInk(overlay);labelOverlays[source]=overlay;labelOverlays[overlay]=overlay;
                }
                renderer.sharedMaterial=overlay;
            }
        }
        private void RebuildMarkers()
        {
            if(markers==null)return;
            ClearMarkers();if(!plan.valid)return;
            var vertices=new List<Vector3>();var triangles=new List<int>();
            // Outlines sit 0.21 above the floor; on the ground floor they also follow the terrain
            // height, clamped at zero.
            float GuideHeight(float x,float z)=>plan.floor*StudyRules.FloorHeight+.21f+(plan.floor==0?Mathf.Max(0,game.World.Landscape.Height(x,z)):0);
            void Ribbon(Vector3 a,Vector3 b,float halfWidth=.045f)
            {
                // Turns a segment into a flat quad of width twice halfWidth and samples height at
                // each corner, so it drapes over terrain.
                var side=Vector3.Cross(Vector3.up,(b-a).normalized)*halfWidth;int start=vertices.Count;
                Vector3[] points={a-side,a+side,b-side,b+side};
                foreach(var point in points)vertices.Add(new(point.x,GuideHeight(point.x,point.z),point.z));
                triangles.AddRange(new[]{start,start+1,start+2,start+2,start+1,start+3});
            }
            void Footprint(int x,int z,int w,int h)
            {
                // Centres the rectangle on the middle of w×h cells and insets it 0.1 from the cell
                // edges; for w=2 the centre is x+0.5.
                var center=StudyWorld.Position(x+(w-1)*.5f,z+(h-1)*.5f);float hw=w*StudyRules.CellSize*.5f-.1f,hd=h*StudyRules.CellSize*.5f-.1f;
                Vector3[] corners={center+new Vector3(-hw,0,-hd),center+new Vector3(hw,0,-hd),center+new Vector3(hw,0,hd),center+new Vector3(-hw,0,hd)};
                // Each edge is split into eight ribbons so the outline bends with the ground.
                for(int i=0;i<4;i++)for(int segment=0;segment<8;segment++)Ribbon(Vector3.Lerp(corners[i],corners[(i+1)%4],segment/8f),Vector3.Lerp(corners[i],corners[(i+1)%4],(segment+1)/8f));
            }
            void Label(string name,string caption,int x,int z,int w=1,int h=1,float lift=.45f,float size=7,bool bold=false)
            {
                var go=new GameObject(name){layer=2};go.transform.SetParent(markers,false);
                var label=go.AddComponent<TMPro.TextMeshPro>();label.font=game.Font;label.fontSharedMaterial=ink;label.UpdateMeshPadding();label.alignment=TMPro.TextAlignmentOptions.Center;label.fontSize=size;label.fontStyle=bold?TMPro.FontStyles.Bold:TMPro.FontStyles.Normal;label.rectTransform.sizeDelta=new(w*StudyRules.CellSize,1);label.textWrappingMode=TMPro.TextWrappingModes.NoWrap;label.raycastTarget=false;label.text=caption;label.color=new(1,.9f,.6f);
                var anchor=StudyWorld.Position(x+(w-1)*.5f,z+(h-1)*.5f);go.transform.position=new(anchor.x,GuideHeight(anchor.x,anchor.z)+lift,anchor.z);
                // Re-applies overlay materials on every text rebuild, catching submesh renderers
                // that appear after creation.
                label.OnPreRenderText+=_=>LabelOverlay(label);
                labels.Add(label);
            }
            var target=TutorialRules.Target(game.Save);
            // Without a target room the footprint is drawn as 2×2, matching the size that
            // RefreshPlan checks.
            int w=target?.W??2,h=target?.H??2;drawnRoomWidth=w;drawnRoomHeight=h;
            Footprint(plan.roomX,plan.roomZ,w,h);
            // A new site also gets a small ring on its origin cell, with a raised, single-cell
            // label.
            if(target==null)
            {
                var center=StudyWorld.Position(plan.roomX,plan.roomZ);
                for(int segment=0;segment<16;segment++)
                {
                    float start=segment*Mathf.PI*2/16,end=(segment+1)*Mathf.PI*2/16;
                    Ribbon(center+new Vector3(Mathf.Cos(start),0,Mathf.Sin(start))*.36f,center+new Vector3(Mathf.Cos(end),0,Mathf.Sin(end))*.36f,.075f);
                }
                Label("開業ガイドの客室位置","①",plan.roomX,plan.roomZ,1,1,1.1f,7,true);
            }
            else Label("開業ガイドの客室位置","①",plan.roomX,plan.roomZ,w,h,.45f,5.75f,true);
            // Labels number path cells from 1 in path order, so the first label is the cell beside
            // the existing network.
            for(int i=0;i<plan.path.Count;i++)
            {
                var cell=plan.path[i];Footprint(cell.x,cell.y,1,1);Label("開業ガイドの通路 "+(i+1),"②-"+(i+1),cell.x,cell.y);
            }
            // All ribbons share one mesh and one renderer with the gold material.
            mesh=new Mesh{name="開業ガイドの床の金枠"};mesh.SetVertices(vertices);mesh.SetTriangles(triangles,0);mesh.RecalculateBounds();
            var overlay=new GameObject("開業ガイドの床の金枠",typeof(MeshFilter),typeof(MeshRenderer)){layer=2};
            overlay.transform.SetParent(markers,false);
            overlay.GetComponent<MeshFilter>().sharedMesh=mesh;var overlayRenderer=overlay.GetComponent<MeshRenderer>();overlayRenderer.sharedMaterial=gold;overlayRenderer.shadowCastingMode=ShadowCastingMode.Off;overlayRenderer.receiveShadows=false;
        }
        private void LateUpdate()
        {
            if(game==null)return;
            if(Time.unscaledTime>=nextCheck)RefreshPlan();else RefreshVisibility();
            // Labels copy the camera's rotation each frame so they face the viewer.
            if(Visible&&game.World.Camera!=null)foreach(var label in labels)label.transform.rotation=game.World.Camera.transform.rotation;
        }
        private void OnDisable(){if(markers!=null)markers.gameObject.SetActive(false);}
        /// <summary>
        /// Destroys the generated mesh, the label copies and the two materials made in Initialize.
        /// </summary>
        private void OnDestroy(){ClearMarkers();if(markers!=null)Destroy(markers.gameObject);if(gold!=null)Destroy(gold);if(ink!=null)Destroy(ink);}
    }
}
