/*
 * Checks where a watermill soba shop may be placed. Its footprint is a 2×2 block of dry cells plus
 * a 1×2 strip for the wheel. Cell maps local grid positions through the building's quarter turn,
 * and the cell sets, rectangles and world points are all built on it. CanSite samples natural
 * terrain height under the shop floor, along the wheel axle and around the lower wheel rim, and
 * returns a message whether or not the spot fits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
 public static class WatermillRules
 {
  public const float WheelRadius = 1.65f;
  /// <summary>
  /// The offset is taken from the building centre before rotation. The wheel circle lies in the
  /// local y-z plane, so local x runs along its axle.
  /// </summary>
  public static readonly Vector3 WheelCenter = new Vector3(2.85f, 1.1f, 0f);

  public static bool FourWay(BuildingKind kind)
   => kind is BuildingKind.Elevator or BuildingKind.Stairs or BuildingKind.WatermillSoba;

  /// <summary>
  /// The local grid is 3 columns (u) by 2 rows (v). For quarter turn 1, u=2, v=0 maps to offset (0,
  /// 0) and u=0, v=0 maps to (0, 2), so the footprint becomes 2 wide by 3 deep. The &amp; 3 keeps
  /// the turn between 0 and 3.
  /// </summary>
  public static Vector2Int Cell(Building b, int u, int v)
  {
   Vector2Int o = (b.QuarterTurns & 3) switch
   {
    1 => new Vector2Int(v, 2 - u),
    2 => new Vector2Int(2 - u, 1 - v),
    3 => new Vector2Int(1 - v, u),
    _ => new Vector2Int(u, v)
   };
   return new Vector2Int(b.x + o.x, b.z + o.y);
  }
  public static IEnumerable<Vector2Int> DryCells(Building b)
  {
   for (int v = 0; v < 2; v++) for (int u = 0; u < 2; u++) yield return Cell(b, u, v);
  }
  public static IEnumerable<Vector2Int> WaterCells(Building b)
  { for (int v = 0; v < 2; v++) yield return Cell(b, 2, v); }
  public static bool IsDryCell(Building b, int x, int z)
   => DryCells(b).Any(p => p.x == x && p.y == z);
  /// <summary>
  /// Each cell index is widened by half a cell so the rectangle covers the outer cell edges in
  /// world x/z.
  /// </summary>
  static Rect Bounds(IEnumerable<Vector2Int> cells)
  {
   Vector2Int[] cs = cells.ToArray();
   Vector3 min = StudyWorld.Position(cs.Min(v => v.x) - .5f, cs.Min(v => v.y) - .5f);
   Vector3 max = StudyWorld.Position(cs.Max(v => v.x) + .5f, cs.Max(v => v.y) + .5f);
   return Rect.MinMaxRect(min.x, min.z, max.x, max.z);
  }
  public static Rect DryRect(Building b) => Bounds(DryCells(b));
  public static Rect WaterRect(Building b) => Bounds(WaterCells(b));
  /// <summary>
  /// Local points rotate about the footprint centre. A 3×2 footprint at (4, 7) centres at grid (5,
  /// 7.5).
  /// </summary>
  public static Vector3 WorldPoint(Building b, Vector3 local)
   => StudyWorld.Position(b.x + (b.W - 1) * .5f, b.z + (b.H - 1) * .5f)
    + Quaternion.Euler(0, b.QuarterTurns * 90, 0) * local;
  public static bool EntranceAllowed(Building b, Vector2Int outside)
   => Enumerable.Range(0, 2).Any(u => Cell(b, u, -1) == outside);

  public static bool CanSite(StudySave s, Building b, out string reason)
  {
   if (b.floor != 0) { reason = "水車そば処は1階の川岸に配置してください。"; return false; }
   if (s.terrain == null) { reason = "水車には自然の水面が必要です。"; return false; }
   foreach (Vector2Int p in DryCells(b))
   {
    if (!StudyRules.Inside(p.x, p.y)) { reason = "店の敷地が盆地からはみ出します。"; return false; }
    if (RoadSurface.WaterSpan(s, p.x, p.y)) { reason = "店と前庭の2×2区画は陸地へ。水車だけ水面に合わせてください。"; return false; }
   }
   Rect r = DryRect(b);
   // Samples a 9×9 grid across the dry rectangle. Every sample's height must stay between -0.335
   // and 1.14, since 1.14 plus 0.11 equals 1.25.
   for (int v = 0; v <= 8; v++) for (int u = 0; u <= 8; u++)
   {
    float h = InnLandscape.NaturalHeight(s.terrain, Mathf.Lerp(r.xMin, r.xMax, u / 8f), Mathf.Lerp(r.yMin, r.yMax, v / 8f));
    if (h < -.335f) { reason = "店の床が水面へ張り出しています。陸地側へ寄せてください。"; return false; }
    if (h + .11f > 1.25f) { reason = "店の側が急斜面です。川岸の低い平地に配置してください。"; return false; }
   }
   // The axle's middle and both ends must all lie over ground lower than -0.48, so the wheel
   // stands in water.
   foreach (float side in new[] { -.35f, 0, .35f })
   {
    Vector3 p = WorldPoint(b, WheelCenter + Vector3.right * side);
    if (InnLandscape.NaturalHeight(s.terrain, p.x, p.z) > -.48f)
    { reason = "水車の下端を川の水面へ合わせてください。Rで向きを変えられます。"; return false; }
   }
   // The angles run from π to 2π, so the sine is never positive and only the lower half of the rim
   // is tested. That gives 33 points on each face, each needing 0.06 of clearance above the
   // terrain.
   for (int i = 0; i <= 32; i++) foreach (float side in new[] { -.42f, .42f })
   {
    float a = Mathf.PI + i * Mathf.PI / 32;
    Vector3 p = WorldPoint(b, WheelCenter + new Vector3(side, Mathf.Sin(a) * WheelRadius, Mathf.Cos(a) * WheelRadius));
    if (InnLandscape.NaturalHeight(s.terrain, p.x, p.z) > p.y - .06f)
    { reason = "水車が川岸に当たります。水車側を水面へ寄せてください。"; return false; }
   }
   reason = "店は陸地、水車は水面です。手前の入口を道につなぎます。";
   return true;
  }
 }
}
