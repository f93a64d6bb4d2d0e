/*
 * Plans and checks the entrance road that joins the town's walkable ground-floor network to the
 * basin edge. Generate floods from cell (5,0) to find a join cell, then runs a weighted
 * shortest-path search out to an edge cell below z -7. Validate rejects stored roads that are
 * broken or blocked.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace DralaRo {
[Serializable] public sealed class TownAccess { public List<Vector2Int> cells = new List<Vector2Int>();
 /// <summary>
 /// Generate stores the route from the exit back to the join, so the last cell is the join end; an
 /// empty road falls back to (5,0).
 /// </summary>
 public Vector3Int Join => cells.Count==0? new Vector3Int(5,0,0): new Vector3Int(cells[cells.Count-1].x,0,cells[cells.Count-1].y);
 public static Vector3Int Root(StudySave s)=>s.access?.cells?.Count>0?s.access.Join:new Vector3Int(5,0,0);
 public bool Contains(int x,int z)=>cells.Any(p=>p.x==x&&p.y==z); public static bool Reserved(StudySave s,int x,int z)=>s.access!=null&&s.access.Contains(x,z);
 public static float Ground(StudySave s,int x,int z){Vector3 p=StudyWorld.Position(x,z);return s.terrain.ContinuousGround(p.x/InnLandscape.Pitch+31.5f,p.z/InnLandscape.Pitch+23.5f);} public static bool OverWater(StudySave s,int x,int z)=>Ground(s,x,z)<-.32f;
 public static TownAccess Generate(StudySave s) {
  // Breadth-first flood over 4-neighbour walkable ground-floor cells; if (5,0) is not walkable,
  // seen stays empty.
  var used=new HashSet<Vector2Int>(s.buildings.Where(b=>b.floor==0&&FloorRules.Walkable(b.kind)).Select(b=>new Vector2Int(b.x,b.z)));var seen=new HashSet<Vector2Int>();var q=new Queue<Vector2Int>();Vector2Int start=new Vector2Int(5,0);if(used.Contains(start)){q.Enqueue(start);seen.Add(start);} while(q.Count>0){var p=q.Dequeue();foreach(var d in StudyRules.Directions)if(used.Contains(p+d)&&seen.Add(p+d))q.Enqueue(p+d);}
  // Join is the reached cell with the smallest z, nearest x 5 on ties. Only level-0 cells of solid
  // ground-floor buildings are blocked.
  Vector2Int join=seen.OrderBy(p=>p.y).ThenBy(p=>Math.Abs(p.x-5)).FirstOrDefault(); if(seen.Count==0)join=start; var blocked=new HashSet<Vector2Int>(s.buildings.Where(b=>b.floor==0&&!FloorRules.Walkable(b.kind)).SelectMany(b=>FloorRules.Occupied(b).Where(p=>p.y==0).Select(p=>new Vector2Int(p.x,p.z))));
  var pr=new SortedSet<(float w,int x,int z)>();var dist=new Dictionary<Vector2Int,float>{[join]=0};var prev=new Dictionary<Vector2Int,Vector2Int>();pr.Add((0,join.x,join.y));Vector2Int? exit=null;
  // Entries heavier than the best known distance are stale and skipped. The search stops at the
  // first settled cell below z -7 that touches the outside.
  while(pr.Count>0){var cur=pr.Min;pr.Remove(cur);Vector2Int p=new Vector2Int(cur.x,cur.z);if(cur.w>dist[p]+1e-4f)continue;if(p.y<-7&&StudyRules.Directions.Any(d=>!StudyRules.Inside(p.x+d.x,p.y+d.y))){exit=p;break;}
   // Step cost example: height 0.4 at x 7 gives 1 + 0.4 + 0.006 = 1.406, and any height below -0.3
   // adds 24.
   foreach(var d in StudyRules.Directions){var u=p+d;if(!StudyRules.Inside(u.x,u.y)||blocked.Contains(u))continue;float g=Ground(s,u.x,u.y);float step=1+Mathf.Max(0,g)*Mathf.Max(0,g)*2.5f+(g<-.3f?24:0)+Math.Abs(u.x-5)*.003f;float w=dist[p]+step;if(dist.TryGetValue(u,out var old)&&old<=w)continue;dist[u]=w;prev[u]=p;pr.Add((w,u.x,u.y));}}
  // Without a route, a single free edge cell nearest the join becomes the road; if none exists,
  // the build throws.
  var ta=new TownAccess();if(exit!=null){var cur=exit.Value;while(true){ta.cells.Add(cur);if(cur==join)break;cur=prev[cur];}}else {var fallback=Enumerable.Range(StudyRules.MinZ,StudyRules.Height).SelectMany(z=>Enumerable.Range(StudyRules.MinX,StudyRules.Width).Select(x=>new Vector2Int(x,z))).Where(p=>StudyRules.Inside(p.x,p.y)&&p.y<-7&&!blocked.Contains(p)&&StudyRules.Directions.Any(d=>!StudyRules.Inside(p.x+d.x,p.y+d.y))).OrderBy(p=>(p-join).sqrMagnitude).ToArray();if(fallback.Length==0)throw new InvalidDataException("入口を設けるための外周の空き区画がありません。");ta.cells.Add(fallback[0]);} return ta;}
 /// <summary>
 /// Cells must be distinct, inside the basin and one step apart, with at most 500 of them.
 /// </summary>
 public static void Validate(StudySave s){ if(s.access?.cells==null||s.access.cells.Count==0||s.access.cells.Count>500)throw new InvalidDataException("入口の道の保存データが不正です。");var seen=new HashSet<Vector2Int>();Vector2Int? prev=null;foreach(var p in s.access.cells){if(!StudyRules.Inside(p.x,p.y)||!seen.Add(p)||(prev!=null&&Math.Abs(p.x-prev.Value.x)+Math.Abs(p.y-prev.Value.y)!=1))throw new InvalidDataException("入口の道が途切れるか、盆地の外にあります。");if(s.buildings.Any(b=>b.floor==0&&b.Contains(p.x,p.y)&&!FloorRules.Walkable(b.kind)))throw new InvalidDataException("入口の道と建物が重なっています。");prev=p;}} }
}
