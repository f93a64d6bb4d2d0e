/*
 * Turns progress through one tour into an airship pose: moored, climbing straight up over the
 * dock, one loop at constant height that starts and ends at the dock, then descending. The
 * constructor fixes the loop size and cruise height, and SeparateRoutes may restack heights before
 * Sample is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DralaRo
{
    /// <summary>
    /// 小型飛行船のターミナル巡回は、離陸 -> 巡回高度へ上昇 -> 周回 -> 発着地点への降下 の一周に固定する。
    /// 高度変更は離陸と着陸の区間へ限定し、周回中は巡回高度を維持する。
    /// </summary>
    public readonly struct AirshipTourPose
    {
        public readonly Vector3 position;
        public readonly Quaternion rotation;
        public readonly bool airborne;
        public AirshipTourPose(Vector3 p, Quaternion q, bool flying) { position = p; rotation = q; airborne = flying; }
    }

    public sealed class AirshipTourRoute
    {
        /// <summary>
        /// Phase boundaries for Sample; outside CastOff..Moored the ship sits at the dock and is
        /// not airborne.
        /// </summary>
        public const float CastOff = 0.08f;
        public const float CruiseStart = 0.20f;
        public const float CruiseEnd = 0.78f;
        public const float Moored = 0.94f;
        public const float Clearance = 4.8f;
        /// <summary>
        /// side is flipped by bankSign so the loop bulges toward the town centre; across and along
        /// are the loop's sideways and forward half-extents.
        /// </summary>
        private readonly Vector3 forward; private readonly Vector3 side; private readonly float across; private readonly float along; private readonly float bankSign;
        public Vector3 DockPosition { get; }
        public Quaternion DockRotation { get; }
        public float CruiseHeight { get; private set; }

        public AirshipTourRoute(Vector3 dock, Quaternion orientation, Vector3 townCenter, Func<float, float, float> groundHeight, float roofTop, int lane = 0)
        {
            DockPosition = dock; DockRotation = orientation;
            Vector3 flat = orientation * Vector3.right; flat.y = 0f;
            forward = flat.normalized; if (forward.sqrMagnitude < 0.5f) forward = Vector3.right;
            var fromCenter = townCenter - dock; side = Vector3.Cross(Vector3.up, forward);
            float sideDistance = Vector3.Dot(fromCenter, side);
            // If the centre lies within one unit of the forward line, the direction to the world
            // origin picks the side instead.
            if (Mathf.Abs(sideDistance) < 1f) sideDistance = Vector3.Dot(-dock, side);
            bankSign = sideDistance >= 0f ? 1f : -1f; side *= bankSign;
            // A centre 30 units to the side gives across = 10 + 9 = 19; a centre on the line gives
            // 10, which is clamped up to 12.
            across = Mathf.Clamp(10f + Mathf.Abs(sideDistance) * 0.30f, 12f, 24f);
            along = Mathf.Clamp(14f + Mathf.Abs(Vector3.Dot(fromCenter, forward)) * 0.12f, 16f, 25f);
            const int steps = 64;
            // Up to ten times, scale both extents by 0.82 until all 64 loop points fit x²/6400 +
            // z²/3600 ≤ 1.02; after ten tries the last size stays.
            for (int shrink = 0; shrink < 10; shrink++)
            {
                bool fits = true;
                for (int i = 0; i < steps; i++) { var p = Loop(i * Mathf.PI * 2f / steps); if ((p.x * p.x) / 6400f + (p.z * p.z) / 3600f > 1.02f) { fits = false; break; } }
                if (fits) break; across *= 0.82f; along *= 0.82f;
            }
            float required = Mathf.Max(dock.y + 8.2f, roofTop + Clearance);
            // 周回ループ上を細かく検査し、進行方向の前後と左右の余白も含めた地面の高さから巡回高度を決める。
            const int speedSteps = 128;
            for (int i = 0; i <= speedSteps; i++)
            {
                float angle = i * Mathf.PI * 2f / speedSteps;
                var point = Loop(angle);
                var speedDirection = (side * (across * Mathf.Sin(angle)) + forward * (along * Mathf.Cos(angle))).normalized;
                var cross = Vector3.Cross(Vector3.up, speedDirection);
                // Each loop point is checked on a 3x3 grid, ±7 along the travel direction and ±2
                // across it.
                foreach (var lateral in new[] { -7f, 0f, 7f })
                    foreach (var vertical in new[] { -2f, 0f, 2f })
                    {
                        var sample = point + speedDirection * lateral + cross * vertical;
                        required = Mathf.Max(required, groundHeight(sample.x, sample.z) + Clearance);
                    }
            }
            // The lane adds 0, 5 or 10 by abs(lane % 3), so lane 4 and lane -1 both add 5.
            CruiseHeight = required + Mathf.Abs(lane % 3) * 5f;
        }

        /// <summary>
        /// 同時に巡回する組へ共通の安全高度を与え、同じ高度層へ入らないように後続の便を5ずつ上げる。
        /// </summary>
        public static void SeparateRoutes(IReadOnlyList<AirshipTourRoute> routes)
        {
            if (routes == null || routes.Count < 2) return;
            float sharedHeight = 0f;
            foreach (var route in routes) sharedHeight = Mathf.Max(sharedHeight, route.CruiseHeight);
            // This replaces the lane offsets: heights of 30 and 42 become 42 and 47.
            for (int index = 0; index < routes.Count; index++) routes[index].CruiseHeight = sharedHeight + index * 5;
        }

        private Vector3 Loop(float angle) { return DockPosition + side * (across * (1f - Mathf.Cos(angle))) + forward * (along * Mathf.Sin(angle)); }
        /// <summary>
        /// Smootherstep: 0, 0.5 and 1 map to themselves, with zero slope at both ends.
        /// </summary>
        public static float Ease(float t) { t = Mathf.Clamp01(t); return t * t * t * (t * (t * 6f - 15f) + 10f); }

        public AirshipTourPose Sample(float progress)
        {
            float t = Mathf.Clamp01(progress);
            if (t <= CastOff || t >= Moored) return new AirshipTourPose(DockPosition, DockRotation, false);
            if (t < CruiseStart)
                return new AirshipTourPose(new Vector3(DockPosition.x, Mathf.Lerp(DockPosition.y, CruiseHeight, Ease((t - CastOff) / (CruiseStart - CastOff))), DockPosition.z), DockRotation, true);
            if (t >= CruiseEnd)
                return new AirshipTourPose(new Vector3(DockPosition.x, Mathf.Lerp(CruiseHeight, DockPosition.y, Ease((t - CruiseEnd) / (Moored - CruiseEnd))), DockPosition.z), DockRotation, true);
            // u spreads the cruise window over 0..1 and the loop angle is eased, so at t = 0.49, u
            // = 0.5 and the ship is halfway round.
            float u = (t - CruiseStart) / (CruiseEnd - CruiseStart), angle = Ease(u) * Mathf.PI * 2f;
            var pos = Loop(angle); pos.y = CruiseHeight;
            var speed = (side * (across * Mathf.Sin(angle)) + forward * (along * Mathf.Cos(angle))).normalized;
            // The yaw points the local x axis along the direction of travel, matching the
            // constructor's use of orientation * Vector3.right as forward.
            float heading = Mathf.Atan2(-speed.z, speed.x) * Mathf.Rad2Deg;
            // The ship banks up to 3 degrees about local x, peaking at u = 0.5 and falling to zero
            // at both ends of the loop.
            var rot = Quaternion.Euler(0f, heading, 0f) * Quaternion.AngleAxis(-bankSign * Mathf.Sin(u * Mathf.PI) * 3f, Vector3.right);
            return new AirshipTourPose(pos, rot, true);
        }
    }
}
