using System; using System.Collections.Generic; using System.Linq; using UnityEngine;

namespace DralaRo {
// Cells are Vector3Int(x, floor, z). The walking graph joins walkable cells on one floor, stairs between floors,
// lifts at their fronts, the town's entry road, and (for walkers) paired ropeway stations.
public static class FloorRules {
    /// <summary>
    /// The genkan cell, one of the two cells every step count starts from.
    /// </summary>
    static readonly Vector3Int Genkan=new Vector3Int(5,0,0);
    public static bool Walkable(BuildingKind k)=>k==BuildingKind.Path||k==BuildingKind.Street||k==BuildingKind.Bridge||k==BuildingKind.MotorRoad||InnExpansion.Passage(k);
    public static bool Outdoor(BuildingKind k)=>k==BuildingKind.Garden||k==BuildingKind.OpenBath||k==BuildingKind.Street||k==BuildingKind.Bridge||k==BuildingKind.MotorRoad||k==BuildingKind.SolarArray
        ||TownAmenities.IsLandscape(k)||MoreGuestFacilities.Outdoor(k)||FacilityCatalogue.Offer(k)?.openAir==true;
    // Bus stops and car parks are reached by the arriving vehicles themselves.
    public static bool ArrivalEquipment(BuildingKind k)=>k==BuildingKind.BusShelter||k==BuildingKind.ParkingLot;
    // A roofed building carries the floor above it.
    public static bool Roofed(Building b)=>!Outdoor(b.kind)&&!GuestRoomRules.HasOwnRoof(b.kind);
    /// <summary>
    /// Every cell a building fills on every storey. A 2×1 footprint with two storeys at floor 0
    /// yields four cells.
    /// </summary>
    public static IEnumerable<Vector3Int> Occupied(Building b){for(int y=b.floor;y<b.floor+b.Storeys;y++)for(int z=b.z;z<b.z+b.H;z++)for(int x=b.x;x<b.x+b.W;x++)yield return new Vector3Int(x,y,z);}
    /// <summary>
    /// Drops the floor, so cells stacked on other floors never appear here.
    /// </summary>
    public static HashSet<Vector2Int> OnFloor(IEnumerable<Vector3Int> cells,int floor)=>cells.Where(c=>c.y==floor).Select(c=>new Vector2Int(c.x,c.z)).ToHashSet();
    public static Vector3 Point(Vector3Int cell)=>StudyWorld.Position(cell.x,cell.z)+Vector3.up*(cell.y*StudyRules.FloorHeight);
    public static bool CanReach(HashSet<Vector3Int> reachable,Vector3Int cell)=>reachable.Contains(cell);

    // Stairs (and lifts) face their quarter turn: turn 0 climbs toward +z, each turn 90 degrees clockwise.
    public static Vector3Int StairDirection(Building b)=>(b.QuarterTurns&3) switch{1=>new Vector3Int(1,0,0),2=>new Vector3Int(0,0,-1),3=>new Vector3Int(-1,0,0),_=>new Vector3Int(0,0,1)};
    // [0] the lower step on the stair's floor, [1] the upper step one floor up.
    public static Vector3Int[] StairEnds(Building b){var d=StairDirection(b);var a=new Vector3Int(b.x,b.floor,b.z);var c=new Vector3Int(b.x+b.W-1,b.floor,b.z+b.H-1);
        // A stair climbing toward -x or -z starts at the far corner. With x=2, z=3, W=1, H=2 and
        // turn 2, the lower end is (2,0,4) and the upper end is (2,1,3).
        if(d.x+d.z<0)(a,c)=(c,a);return new[]{a,c+Vector3Int.up};}
    // The cells in front of each end: the only way onto the stair, never from its sides.
    public static Vector3Int[] StairApproaches(Building b){var e=StairEnds(b);var d=StairDirection(b);return new[]{e[0]-d,e[1]+d};}
    /// <summary>
    /// Builds a fresh walking graph on each call.
    /// </summary>
    public static bool StairAccessConnected(StudySave s,Building b)=>Reachable(s).Contains(StairApproaches(b)[0]);

    public static Dictionary<Vector3Int,List<Vector3Int>> Graph(StudySave s,bool walking=false){
        var cells=new Dictionary<Vector3Int,Building>();
        // Where walkable buildings share a cell, the one listed last owns it.
        foreach(var b in s.buildings.Where(b=>Walkable(b.kind)))foreach(var c in Occupied(b))cells[c]=b;
        // Entry-road cells never replace a building's cell. A null owner opens to every side.
        if(s.access?.cells!=null)foreach(var p in s.access.cells)cells.TryAdd(new Vector3Int(p.x,0,p.y),null);
        var g=cells.Keys.ToDictionary(c=>c,c=>new List<Vector3Int>());bool roads=RoadTransportRules.CanBuild(s);
        // A bridge opens only along its span: unrotated along z, rotated along x. It also opens
        // sideways on a reserved ground-level entry-road cell once roads can be built. A skywalk
        // opens along its longer axis, and a square one along x.
        bool Opens(Building b,Vector3Int c,Vector3Int n)=>b==null?true:b.kind==BuildingKind.Bridge?(b.rotated?n.z==c.z:n.x==c.x)||(c.y==0&&roads&&TownAccess.Reserved(s,c.x,c.z))
            :b.kind==BuildingKind.Skywalk?(b.W>=b.H?n.z==c.z:n.x==c.x):true;
        foreach(var kv in cells)foreach(var d in StudyRules.Directions){var n=kv.Key+new Vector3Int(d.x,0,d.y);
            // Both cells must open toward each other, so these edges always come in pairs.
            if(cells.TryGetValue(n,out var other)&&Opens(kv.Value,kv.Key,n)&&Opens(other,n,kv.Key))g[kv.Key].Add(n);}
        // Quietly skips a cell absent from the graph, so stair and lift nodes must exist before
        // linking.
        void Link(Vector3Int a,Vector3Int b){if(!g.ContainsKey(a)||!g.ContainsKey(b))return;if(!g[a].Contains(b))g[a].Add(b);if(!g[b].Contains(a))g[b].Add(a);}
        var stairs=s.buildings.Where(b=>b.kind==BuildingKind.Stairs).ToArray();var lifts=s.buildings.Where(b=>b.kind==BuildingKind.Elevator).ToArray();
        foreach(var b in stairs)foreach(var e in StairEnds(b))g.TryAdd(e,new List<Vector3Int>());
        // A lift is one column at its (x,z) corner, with one node per storey.
        foreach(var b in lifts)for(int f=b.floor;f<b.floor+b.Storeys;f++)g.TryAdd(new Vector3Int(b.x,f,b.z),new List<Vector3Int>());
        // An approach that is not a walkable cell stays unlinked, which leaves that end cut off.
        foreach(var b in stairs){var e=StairEnds(b);var a=StairApproaches(b);Link(e[0],e[1]);Link(e[0],a[0]);Link(e[1],a[1]);}
        // Each storey joins the one below it and its own front.
        foreach(var b in lifts)for(int f=b.floor;f<b.floor+b.Storeys;f++){var c=new Vector3Int(b.x,f,b.z);if(f>b.floor)Link(c-Vector3Int.up,c);Link(c,InnExpansion.LiftFront(b,f));}
        // The ropeway sees only the nodes gathered so far, copied before any ropeway link is
        // added.
        if(walking)foreach(var l in RopewayRules.Links(s,new HashSet<Vector3Int>(g.Keys)))Link(l.from,l.to);
        return g;
    }
    // Walking steps from the inn's genkan and the town's entry road, over the given walking graph or a fresh one.
    static Dictionary<Vector3Int,int> Steps(StudySave s,Dictionary<Vector3Int,List<Vector3Int>> g=null){g??=Graph(s,true);var steps=new Dictionary<Vector3Int,int>();var q=new Queue<Vector3Int>();
        // Both roots start at zero, so each count is the walk from the nearer one. A root missing
        // from the graph is skipped, and TryAdd keeps a shared root from being queued twice.
        foreach(var r in new[]{Genkan,TownAccess.Root(s)})if(g.ContainsKey(r)&&steps.TryAdd(r,0))q.Enqueue(r);
        // Breadth-first order means the first count recorded is the shortest.
        while(q.Count>0){var c=q.Dequeue();foreach(var n in g[c])if(steps.TryAdd(n,steps[c]+1))q.Enqueue(n);}
        return steps;}
    public static HashSet<Vector3Int> Reachable(StudySave s)=>new HashSet<Vector3Int>(Steps(s).Keys);
    // Shortest route by breadth-first search: the nodes after `from` up to `to`; empty when already there or unreachable.
    public static List<Vector3Int> Route(Dictionary<Vector3Int,List<Vector3Int>> graph,Vector3Int from,Vector3Int to){
        var route=new List<Vector3Int>();if(from==to||!graph.ContainsKey(from)||!graph.ContainsKey(to))return route;
        // from maps to itself so the start counts as visited.
        var prev=new Dictionary<Vector3Int,Vector3Int>{[from]=from};var q=new Queue<Vector3Int>();q.Enqueue(from);
        // Stops expanding as soon as to has been discovered.
        while(q.Count>0&&!prev.ContainsKey(to)){var c=q.Dequeue();foreach(var n in graph[c])if(prev.TryAdd(n,c))q.Enqueue(n);}
        // Excludes from and includes to: A→B→C gives [B, C].
        if(!prev.ContainsKey(to))return route;for(var c=to;c!=from;c=prev[c])route.Add(c);route.Reverse();return route;
    }

    /// <summary>
    /// Stairs are entered only from their lower approach. Other buildings use door cells within a
    /// ring one cell wider on each side, on their own floor.
    /// </summary>
    static IEnumerable<Vector3Int> Fronts(Building b)=>b.kind==BuildingKind.Elevator?Enumerable.Range(b.floor,b.Storeys).Select(f=>InnExpansion.LiftFront(b,f))
        :b.kind==BuildingKind.Stairs?new[]{StairApproaches(b)[0]}
        :StudyRules.Doors(b,Enumerable.Range(b.x-1,b.W+2).SelectMany(x=>Enumerable.Range(b.z-1,b.H+2).Select(z=>new Vector2Int(x,z))).ToHashSet()).Select(p=>new Vector3Int(p.x,b.floor,p.y));
    // The entrance is the reachable cell beside the building nearest (by walking) to the genkan.
    static bool Door(Building b,Dictionary<Vector3Int,int> steps,out Vector3Int door){
        // Fewest steps wins. Ties go to the lower floor, then smaller x, then smaller z, so the
        // pick is stable.
        var best=Fronts(b).Where(steps.ContainsKey).OrderBy(c=>steps[c]).ThenBy(c=>c.y).ThenBy(c=>c.x).ThenBy(c=>c.z).ToArray();
        // With no candidate, door is (0,0,0) and the result is false.
        door=best.FirstOrDefault();return best.Length>0;}
    public static bool TryEntrance(StudySave s,Building b,out Vector3Int door)=>Door(b,Steps(s),out door);
    public static Dictionary<int,Vector3Int> Entrances(StudySave s)=>Entrances(s,Graph(s,true),out _);
    // For a caller holding the walking graph: one search gives both the reachable cells and the entrances.
    public static Dictionary<int,Vector3Int> Entrances(StudySave s,Dictionary<Vector3Int,List<Vector3Int>> graph,out ICollection<Vector3Int> reachable){
        // reachable is the step table's key view.
        var steps=Steps(s,graph);reachable=steps.Keys;var doors=new Dictionary<int,Vector3Int>();
        // Paths, landscape and stairs get no entrance; lifts do.
        foreach(var b in s.buildings)if(!Walkable(b.kind)&&!TownAmenities.IsLandscape(b.kind)&&b.kind!=BuildingKind.Stairs&&Door(b,steps,out var d))doors[b.id]=d;
        return doors;}
    // Landscape needs no access; stairs and lifts count once the walk reaches them; anything else needs a reachable cell beside it.
    public static bool ExternalAccessPoint(Building b,HashSet<Vector3Int> reachable)=>TownAmenities.IsLandscape(b.kind)
        ||(b.kind==BuildingKind.Stairs?reachable.Contains(StairEnds(b)[0]):b.kind==BuildingKind.Elevator?Enumerable.Range(b.floor,b.Storeys).Any(f=>reachable.Contains(new Vector3Int(b.x,f,b.z))):Fronts(b).Any(reachable.Contains));

    // An upper floor rests on roofed buildings below every cell (a skywalk only at its two ends).
    public static bool Supported(StudySave s,Building b,List<Building> ignore){
        // The ground floor always stands.
        if(b.floor==0)return true;
        var cells=b.kind==BuildingKind.Skywalk?new[]{new Vector2Int(b.x,b.z),new Vector2Int(b.x+b.W-1,b.z+b.H-1)}:Enumerable.Range(b.z,b.H).SelectMany(z=>Enumerable.Range(b.x,b.W).Select(x=>new Vector2Int(x,z))).ToArray();
        // Each cell needs some other roofed building spanning the floor just below. A two-storey
        // building at floor 0 carries floors 1 and 2. Different cells may rest on different
        // buildings.
        return cells.All(c=>s.buildings.Any(o=>o!=b&&(ignore==null||!ignore.Contains(o))&&o.floor<=b.floor-1&&o.floor+o.Storeys>b.floor-1&&o.Contains(c.x,c.y)&&Roofed(o)));
    }
    /// <summary>
    /// Removal is blocked only when something above stands now and would stop standing without b.
    /// Anything already unsupported does not block.
    /// </summary>
    public static bool CanRemove(StudySave s,Building b)=>!s.buildings.Any(u=>u!=b&&u.floor>b.floor&&Supported(s,u,null)&&!Supported(s,u,new List<Building>{b}));
    public static bool CanBuild(StudySave s,Building b,out string reason){
        // floor + Storeys may equal Floors but not exceed it.
        if(b.floor<0||b.floor+b.Storeys>StudyRules.Floors){reason=$"{StudyRules.Floors}階より上には建設できません。";return false;}
        if(b.floor>0&&(Outdoor(b.kind)||TownAmenities.IsUtility(b.kind)||b.kind==BuildingKind.RopewayStation)){reason="この施設は1階に建設してください。";return false;}
        var area=Enumerable.Range(b.z,b.H).SelectMany(z=>Enumerable.Range(b.x,b.W).Select(x=>new Vector2Int(x,z))).ToArray();
        if(area.Any(c=>!StudyRules.Unlocked(s,c.x,c.y))){reason="盆地の外には建設できません。";return false;}
        bool paving=b.kind==BuildingKind.MotorRoad&&b.floor==0;
        // Floor ranges overlap as half-open intervals. A ground motor road may pave over a ground
        // street.
        if(s.buildings.Any(o=>o!=b&&o.floor<b.floor+b.Storeys&&b.floor<o.floor+o.Storeys&&area.Any(c=>o.Contains(c.x,c.y))&&!(paving&&o.kind==BuildingKind.Street&&o.floor==0))){reason="ほかの施設と重なっています。";return false;}
        if(b.floor==0&&!Walkable(b.kind)&&area.Any(c=>TownAccess.Reserved(s,c.x,c.y))){reason="入口の道には建設できません。道の脇に配置してください。";return false;}
        // Only bridges, motor roads and the watermill may stand on water at ground level.
        if(b.floor==0&&b.kind!=BuildingKind.Bridge&&b.kind!=BuildingKind.MotorRoad&&b.kind!=BuildingKind.WatermillSoba&&area.Any(c=>RoadSurface.WaterSpan(s,c.x,c.y))){reason="川や湖の上には建設できません。水面は木の橋で渡ります。";return false;}
        if(b.floor>0&&!Supported(s,b,null)){reason="下の階に支えがありません。屋根のある施設か通路の上に建設してください。";return false;}
        // The lower approach must already be reachable; the upper end is not checked.
        if(b.kind==BuildingKind.Stairs&&!StairAccessConnected(s,b)){reason="下側の上がり口を、玄関につながる通路へ接続してください。";return false;}
        if(b.kind==BuildingKind.Elevator&&!Reachable(s).Contains(InnExpansion.LiftFront(b,0))){reason="1階の正面を、玄関につながる通路へ接続してください。";return false;}
        if(b.kind==BuildingKind.WatermillSoba&&!WatermillRules.CanSite(s,b,out reason))return false;
        // Runs for every kind and sets its own reason on failure.
        if(!RopewayRules.CanSite(s,b,out reason))return false;
        reason="設置できます。";return true;
    }
}}
