/*
 * Places guest activity points in a room and plans walking routes to them around furniture.
 * InnActivityPoint.Add creates a child marker that faces a direction and holds the pose, an
 * optional seat height and the furniture. InnRoomWalk.Bake has to run after furniture and points
 * exist: it collects the points, turns mesh bounds into room-local obstacle rectangles and marks
 * blocked grid cells. Route then snaps the start to a cell, searches the free grid breadth-first,
 * picks a reachable cell with a clear line to the target, and returns corner points in world
 * space.
 */
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    /// <summary>客が過ごす目的の場所。椅子を使う場合は座面の高さと家具を持つ。</summary>
    public sealed class InnActivityPoint : MonoBehaviour
    {
        public GuestPose pose;
        public Transform furniture;
        /// <summary>
        /// -1 means no seat, and SeatBase then exempts nothing.
        /// </summary>
        public float seatHeight = -1;

        public static InnActivityPoint Add(Transform parent, Vector3 at, Vector3 facing, GuestPose pose, float seat = -1, Transform furniture = null)
        {
            var root = new GameObject("客の利用位置 " + pose).transform;
            root.SetParent(parent, false); root.localPosition = at;
            root.localRotation = Quaternion.LookRotation(facing);
            var site = root.gameObject.AddComponent<InnActivityPoint>();
            site.pose = pose; site.seatHeight = seat; site.furniture = furniture;
            return site;
        }
    }

    /// <summary>家具を避け、部屋ローカルのグリッド上を歩く経路を定める。</summary>
    public sealed class InnRoomWalk : MonoBehaviour
    {
        const float Cell = 0.2f;
        const float Radius = 0.15f;
        static readonly Vector2Int[] Directions = { Vector2Int.left, Vector2Int.right, Vector2Int.up, Vector2Int.down };
        bool[] blocked;
        int nx, nz;
        float width, depth;
        /// <summary>
        /// Room-local XZ rectangles of meshes that reach into the guest height band, each paired
        /// with the transform that owns it.
        /// </summary>
        readonly System.Collections.Generic.List<(Rect rect, Transform owner)> obstacles = new();
        /// <summary>
        /// Top height of each obstacle transform, which lets a low chair base avoid blocking its
        /// own seat.
        /// </summary>
        readonly System.Collections.Generic.Dictionary<Transform, float> obstacleTops = new();
        public InnActivityPoint[] points;

        /// <summary>生成済みの家具・設備を部屋内へ事前計算する。異層の床・壁には干渉しない。</summary>
        public void Bake(float w, float d)
        {
            obstacles.Clear(); obstacleTops.Clear();
            // 0.17 is trimmed from each side: a 4 × 3 room gives a 3.66 × 2.66 area, which becomes
            // 19 × 14 cells of about 0.193 × 0.19.
            width = w - 0.34f; depth = d - 0.34f;
            nx = Mathf.Max(2, Mathf.CeilToInt(width / Cell));
            nz = Mathf.Max(2, Mathf.CeilToInt(depth / Cell));
            points = GetComponentsInChildren<InnActivityPoint>();
            foreach (var f in GetComponentsInChildren<MeshFilter>())
            {
                if (f.sharedMesh == null) continue;
                var bounds = f.sharedMesh.bounds;
                var min = Vector3.one * float.PositiveInfinity;
                var max = Vector3.one * float.NegativeInfinity;
                // All eight corners of the mesh bounds are moved into room space, so rotated or
                // scaled parts still get a box that covers them.
                for (int i = 0; i < 8; i++)
                {
                    var point = bounds.center + Vector3.Scale(bounds.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    var local = transform.InverseTransformPoint(f.transform.TransformPoint(point));
                    min = Vector3.Min(min, local); max = Vector3.Max(max, local);
                }
                // Parts lying wholly below 0.32 or wholly above 1.35 in room-local height are not
                // obstacles.
                if (max.y < 0.32f || min.y > 1.35f) continue;
                obstacles.Add((Rect.MinMaxRect(min.x, min.z, max.x, max.z), f.transform));
                obstacleTops[f.transform] = max.y;
            }
            blocked = new bool[nx * nz];
            for (int i = 0; i < blocked.Length; i++)
            {
                var local = Local(i);
                // A cell is blocked when its centre lies within Radius of any obstacle rectangle.
                blocked[i] = obstacles.Any(r => Hits(r.rect, local));
            }
        }

        static bool Hits(Rect r, Vector3 p)
        {
            // Distance from the point to the rectangle in XZ, where the rect's y holds z; a point
            // inside gives 0 and so always hits.
            float dx = Mathf.Max(r.xMin - p.x, 0, p.x - r.xMax), dz = Mathf.Max(r.yMin - p.z, 0, p.z - r.yMax);
            return dx * dx + dz * dz < Radius * Radius;
        }

        /// <summary>
        /// Cell centre in room-local space, at column i % nx and row i / nx, with the grid centred
        /// on the room origin at height 0.22.
        /// </summary>
        Vector3 Local(int i) => new(-width * .5f + (i % nx + .5f) * width / nx, .22f, -depth * .5f + (i / nx + .5f) * depth / nz);

        /// <summary>
        /// Returns the closest free cell that p can reach along an unobstructed straight line, or
        /// -1 if there is none.
        /// </summary>
        int Nearest(Vector3 p)
        {
            int result = -1; float best = float.PositiveInfinity;
            for (int i = 0; i < blocked.Length; i++)
            {
                if (blocked[i]) continue;
                float dist = (Local(i) - p).sqrMagnitude;
                if (dist < best && ClearSegment(p, Local(i))) { best = dist; result = i; }
            }
            return result;
        }

        /// <summary>目的の椅子の土台のみ経路作成時に免除する。</summary>
        public bool SeatBase(Transform part, InnActivityPoint point)
        {
            if (point == null || point.furniture == null || point.seatHeight < 0) return false;
            bool sameFurniture = part == point.furniture || part.IsChildOf(point.furniture);
            float seatY = transform.InverseTransformPoint(point.transform.position).y + point.seatHeight;
            // Exempts a part of the target's own furniture only when its top is no more than 0.08
            // above the seat surface, so taller parts still block.
            return sameFurniture && obstacleTops.TryGetValue(part, out float top) && top <= seatY + .08f;
        }

        bool ClearSegment(Vector3 from, Vector3 to, InnActivityPoint point = null)
        {
            // Samples about every 0.035 units with both ends included; with a null point, SeatBase
            // exempts nothing.
            var steps = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(from, to) / .035f));
            for (int i = 0; i <= steps; i++)
            {
                var p = Vector3.Lerp(from, to, (float)i / steps);
                foreach (var obstacle in obstacles) if (!SeatBase(obstacle.owner, point) && Hits(obstacle.rect, p)) return false;
            }
            return true;
        }

        /// <summary>ワールド座標の開始点から目的地点への経路。目的地点へ直進できる到達可能なセルがなければ null を返す。</summary>
        public System.Collections.Generic.List<Vector3> Route(Vector3 worldStart, InnActivityPoint point)
        {
            var start = transform.InverseTransformPoint(worldStart);
            var goal = transform.InverseTransformPoint(point.transform.position);
            int from = Nearest(start); if (from < 0) return null;
            var previous = new int[blocked.Length]; System.Array.Fill(previous, -1);
            // previous[from] = from marks the start as visited; every other cell keeps -1 until it
            // is reached.
            var queue = new System.Collections.Generic.Queue<int>(); queue.Enqueue(from); previous[from] = from;
            while (queue.Count > 0)
            {
                int current = queue.Dequeue();
                var xz = new Vector2Int(current % nx, current / nx);
                foreach (var direction in Directions)
                {
                    var next = xz + direction;
                    if (next.x < 0 || next.y < 0 || next.x >= nx || next.y >= nz) continue;
                    int index = next.y * nx + next.x;
                    if (blocked[index] || previous[index] >= 0) continue;
                    previous[index] = current; queue.Enqueue(index);
                }
            }
            // Only reachable cells within 1.05 of the goal that have a clear line to it, with the
            // seat base exempted, can end the route; the nearest one wins.
            int end = -1; float bestDistance = 1.05f * 1.05f;
            for (int i = 0; i < previous.Length; i++)
            {
                if (previous[i] < 0) continue;
                var cell = Local(i); float dist = (cell - goal).sqrMagnitude;
                if (dist < bestDistance && ClearSegment(cell, goal, point)) { end = i; bestDistance = dist; }
            }
            if (end < 0) return null;
            var cells = new System.Collections.Generic.List<int>();
            // Walks back through previous from the end cell to the start and then reverses the
            // list.
            for (int i = end; i != from; i = previous[i]) cells.Add(i); cells.Add(from); cells.Reverse();
            var path = new System.Collections.Generic.List<Vector3>();
            for (int i = 0; i < cells.Count; i++)
            {
                // Keeps the first and last cells plus any cell where the index step changes: steps
                // of +1, +1, then +nx keep only the corner cell. The route ends at that last cell,
                // not at the activity point itself.
                if (i == 0 || i == cells.Count - 1 || cells[i] - cells[i - 1] != cells[i + 1] - cells[i])
                    path.Add(transform.TransformPoint(Local(cells[i])));
            }
            return path;
        }
    }
}
