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

        public void Track(Transform t) => rest[t] = (t.localPosition, t.localRotation);

        void LateUpdate()
        {
            float time = Time.unscaledTime, shuttle = Mathf.SmoothStep(0, 1, Mathf.PingPong(time * .18f, 1));
            if (carriage != null && rest.TryGetValue(carriage, out var c)) carriage.localPosition = c.position + Vector3.forward * travel * shuttle;
            if (lift != null) { if (!rest.ContainsKey(lift)) Track(lift); lift.localPosition = rest[lift].position + Vector3.up * .96f * Mathf.SmoothStep(0, 1, Mathf.PingPong(time * .31f, 1)); }
            if (load != null && rest.TryGetValue(load, out var l)) load.localPosition = l.position + Vector3.forward * beltTravel * Mathf.Repeat(time * .22f, 1);
            if (dockRobot != null && rest.TryGetValue(dockRobot, out var r)) dockRobot.localPosition = r.position + Vector3.back * .45f * Mathf.SmoothStep(0, 1, Mathf.PingPong(time * .15f, 1));
            if (arm != null && rest.TryGetValue(arm, out var a)) arm.localRotation = a.rotation * Quaternion.Euler(0, Mathf.Sin(time * .7f) * 40, 0);
        }
    }
}
