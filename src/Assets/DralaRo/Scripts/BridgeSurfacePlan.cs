/*
 * Plans one flat deck height for each connected run of ground-floor bridge cells, street or
 * motor-road cells over water, and access cells over water. The constructor floods each run and
 * gives all its cells the highest height any of them requires. DeckAt maps a world point to its
 * cell's deck height, and Top falls back to the ground road height elsewhere.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DralaRo {
// 橋と水面をまたぐ道を、つながった一続きごとに同じ高さの床板にそろえる計画。
public sealed class BridgeSurfacePlan {
    const float Half=StudyRules.CellSize*.5f,StreetRise=.3065f,MinimumDeck=InnLandscape.FloorGround+StreetRise;
    readonly InnLandscape land;
    readonly Dictionary<Vector2Int,float> decks=new Dictionary<Vector2Int,float>();
    public BridgeSurfacePlan(StudySave save,InnLandscape land){
        this.land=land;var cells=new HashSet<Vector2Int>();
        foreach(var b in save.buildings)if(b.floor==0)for(int z=b.z;z<b.z+b.H;z++)for(int x=b.x;x<b.x+b.W;x++)
            if(b.kind==BuildingKind.Bridge||(b.kind==BuildingKind.Street||b.kind==BuildingKind.MotorRoad)&&RoadSurface.WaterSpan(save,x,z))cells.Add(new Vector2Int(x,z));
        if(save.access?.cells!=null)foreach(var c in save.access.cells)if(RoadSurface.WaterSpan(save,c.x,c.y))cells.Add(c);
        foreach(var start in cells){
            if(decks.ContainsKey(start))continue;
            // Writing 0 marks a cell as visited during the flood; the run's real height replaces
            // it once the whole run is known.
            var run=new List<Vector2Int>{start};var queue=new Queue<Vector2Int>();queue.Enqueue(start);decks[start]=0;
            while(queue.Count>0){var p=queue.Dequeue();foreach(var d in StudyRules.Directions){var n=p+d;if(cells.Contains(n)&&!decks.ContainsKey(n)){decks[n]=0;run.Add(n);queue.Enqueue(n);}}}
            float deck=MinimumDeck;foreach(var c in run){var w=StudyWorld.Position(c.x,c.y);deck=Mathf.Max(deck,RequiredDeck(land,w.x,w.z));}
            foreach(var c in run)decks[c]=deck;
        }
    }
    // 床板の上面。水面の上へ出し、四隅と辺の中点の地面に載る道の高さより下げない。
    public static float RequiredDeck(InnLandscape land,float x,float z){
        float deck=MinimumDeck;
        // Samples the centre, the four corners and the four edge midpoints, each half a cell
        // apart, and keeps the highest ground-plus-rise value.
        for(int i=-1;i<=1;i++)for(int j=-1;j<=1;j++)deck=Mathf.Max(deck,RoadSurface.Ground(land,x+i*Half,z+j*Half)+StreetRise);
        return deck;
    }
    /// <summary>
    /// The world point is mapped back to a grid cell with the offsets 5.5 and 4.5 and rounding. The
    /// result is null for any cell outside a planned run.
    /// </summary>
    public float? DeckAt(float x,float z)=>decks.TryGetValue(new Vector2Int(Mathf.RoundToInt(x/StudyRules.CellSize+5.5f),Mathf.RoundToInt(z/StudyRules.CellSize+4.5f)),out float deck)?deck:(float?)null;
    public float Top(float x,float z)=>DeckAt(x,z)??RoadSurface.Ground(land,x,z)+StreetRise;
}
}
