/*
 * Moves parts of an automation facility each frame using unscaled time, so they keep moving while
 * game time is paused or scaled. Each assigned part is offset from its remembered rest pose, and
 * unassigned parts are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DralaRo
{
    // 自動倉庫のクレーンと荷台、コンベヤの荷箱、整備ドックのロボットとアームを、覚えた静止位置から動かす。
    public sealed class AutomationFacilityMotion : MonoBehaviour
    {
        public Transform carriage, lift, load, dockRobot, arm;
        public float travel, beltTravel;
        readonly Dictionary<Transform, (Vector3 position, Quaternion rotation)> rest = new();

        /// <summary>
        /// Records the current local pose as the rest pose; calling it again overwrites the earlier
        /// one.
        /// </summary>
        public void Track(Transform t) => rest[t] = (t.localPosition, t.localRotation);
        // 覚えていない部品(荷台)は最初に動かす時の位置を静止位置にする。
        (Vector3 position, Quaternion rotation) Rest(Transform t) { if (!rest.ContainsKey(t)) Track(t); return rest[t]; }

        void LateUpdate()
        {
            // shuttle eases 0→1→0, taking about 11 seconds for a full cycle (2 / 0.18).
            float time = Time.unscaledTime, shuttle = Mathf.SmoothStep(0, 1, Mathf.PingPong(time * .18f, 1));
            if (carriage != null) carriage.localPosition = Rest(carriage).position + Vector3.forward * travel * shuttle;
            if (lift != null) lift.localPosition = Rest(lift).position + Vector3.up * .96f * Mathf.SmoothStep(0, 1, Mathf.PingPong(time * .31f, 1));
            // Repeat moves the load forward and then snaps it back, once every 1/0.22 ≈ 4.5
            // seconds.
            if (load != null) load.localPosition = Rest(load).position + Vector3.forward * beltTravel * Mathf.Repeat(time * .22f, 1);
            if (dockRobot != null) dockRobot.localPosition = Rest(dockRobot).position + Vector3.back * .45f * Mathf.SmoothStep(0, 1, Mathf.PingPong(time * .15f, 1));
            // The arm swings ±40° about its local Y axis from its rest rotation.
            if (arm != null) arm.localRotation = Rest(arm).rotation * Quaternion.Euler(0, Mathf.Sin(time * .7f) * 40, 0);
        }
    }
}
