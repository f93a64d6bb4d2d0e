/*
 * Migrates saves that keep building wings as separate rectangles into a layout made only of
 * buildings. Convert first checks every wing and collects each (x, floor, z) cell it covers. It
 * then checks every building against those cells. Finally, any cell under an upper-floor building
 * that has nothing below it gets a new Path building, and s.wings is cleared. Each inconsistency
 * throws InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.Rendering.Universal;

namespace DralaRo
{
 /// <summary>
 /// A wing is a w×h block of cells with its corner at (x, z), standing storeys high from floor 0.
 /// </summary>
 [Serializable] public sealed class BuildingWing
 { public int id, x, z, w, h; public WingKind kind; public int storeys = 1;
  public bool Contains(int px, int pz, int floor = 0) => floor >= 0 && floor < storeys && px >= x && px < x + w && pz >= z && pz < z + h;
  /// <summary>
  /// Yields cells row by row with z in the outer loop, so a 2×1 wing at (3, 4) gives (3, 4) and
  /// then (4, 4).
  /// </summary>
  public IEnumerable<Vector2Int> Cells() { for (int iz = z; iz < z + h; iz++) for (int ix = x; ix < x + w; ix++) yield return new Vector2Int(ix, iz); }
 }

 public static class LegacyWingMigration
 {
  public static void Convert(StudySave s)
  {
   // A save with no wings needs no migration, and an empty list is set to null just as it is after
   // a finished migration.
   if (s.wings == null || s.wings.Count == 0) { s.wings = null; return; }
   if (s.version != 3) throw new InvalidDataException("棟の保存バージョンが不正です。");
   HashSet<Vector3Int> wingCells = new();
   HashSet<int> wingIds = new();
   foreach (BuildingWing g in s.wings)
   {
    // Ids must be unique, kind must be one of the values 0 to 3, and a Walkway may only have one
    // storey.
    if (g == null || !wingIds.Add(g.id) || g.w < 1 || g.h < 1 || g.w > StudyRules.Width || g.h > StudyRules.Height || g.storeys < 1 || g.storeys > StudyRules.Floors || (int)g.kind < 0 || (int)g.kind > 3 || g.kind == WingKind.Walkway && g.storeys != 1)
     throw new InvalidDataException("棟の情報が不正です。");
    // Cells are stored as (x, floor, z), which matches the cells from FloorRules.Occupied checked
    // below. Adding each one to the set makes two wings that share a storey cell fail.
    foreach (Vector2Int c in g.Cells())
     for (int y = 0; y < g.storeys; y++)
      if (!StudyRules.Unlocked(s, c.x, c.y) || !wingCells.Add(new Vector3Int(c.x, y, c.y)))
       throw new InvalidDataException("棟が重複するか、敷地からはみ出しています。");
   }
   HashSet<Vector3Int> building = new();
   foreach (Building b in s.buildings)
   {
    if (b == null || !Enum.IsDefined(typeof(BuildingKind), b.kind) || b.floor < 0 || b.floor + b.Storeys > StudyRules.Floors) throw new InvalidDataException("施設の情報が不正です。");
    foreach (Vector3Int c in FloorRules.Occupied(b))
    {
     if (!StudyRules.Unlocked(s, c.x, c.z) || !building.Add(c)) throw new InvalidDataException("施設の重複または敷地外の施設があります。");
     // Garden and OpenBath must sit on the ground outside every wing. Every other building must
     // sit inside a wing, except a Path on floor 0.
     bool outdoor = b.kind is BuildingKind.Garden or BuildingKind.OpenBath;
     if (outdoor && (c.y != 0 || wingCells.Contains(c))) throw new InvalidDataException("屋外施設と棟が重なっています。");
     if (!outdoor && (b.kind != BuildingKind.Path || b.floor > 0) && !wingCells.Contains(c)) throw new InvalidDataException("屋内施設が棟の外にあります。");
    }
   }
   // New ids start past both the saved counter and the largest id in use. For example,
   // nextBuilding 5 with a top id of 9 gives 10.
   int next = Math.Max(s.nextBuilding, s.buildings.Select(b => b.id).DefaultIfEmpty(0).Max() + 1);
   // The loop runs from floor 2 down so that Paths added on floor 1 are caught by the floor-1
   // pass, which queries the list later, and get support on floor 0. ToArray takes a snapshot
   // because the loop adds to s.buildings.
   for (int floor = 2; floor > 0; floor--)
    foreach (Building upper in s.buildings.Where(b => b.floor == floor).ToArray())
     for (int z = upper.z; z < upper.z + upper.H; z++)
      for (int x = upper.x; x < upper.x + upper.W; x++)
      {
       Building below = StudyRules.At(s, x, z, floor - 1);
       if (below != null)
       {
        if (!FloorRules.Roofed(below)) throw new InvalidDataException("上階を支えられない施設があります。");
       }
       else
       {
        // An empty cell below is allowed only where a wing covered that storey. The new Path fills
        // it so the building above has something beneath it.
        if (!wingCells.Contains(new Vector3Int(x, floor - 1, z))) throw new InvalidDataException("上階の支持情報がありません。");
        s.buildings.Add(new Building { id = next++, kind = BuildingKind.Path, x = x, z = z, floor = floor - 1 });
       }
      }
   s.nextBuilding = next;
   s.wings = null;
  }
 }
}
