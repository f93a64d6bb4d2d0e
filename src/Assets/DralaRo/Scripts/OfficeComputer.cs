/*
 * Swings a hinged lid between -90° (shut) and 14° (open) and reports where its screen sits.
 * Initialize poses the lid open to cache the screen centre and rotation in this object's space,
 * then snaps it shut. After that, SetOpen sets the target and Tick eases toward it. Hit tests
 * clicks against child renderer bounds, and ScreenRect projects the screen corners to place an
 * overlay.
 */
using UnityEngine;

namespace DralaRo
{
    public sealed class OfficeComputer : MonoBehaviour
    {
        private const float ShutAngle = -90f, OpenAngle = 14f;
        public Transform Hinge, Screen;
        private float amount;
        private bool opened;
        private Vector3 displayLocal;
        private Quaternion displayRotationLocal;
        /// <summary>
        /// This becomes true only once the opening animation has finished, not as soon as
        /// SetOpen(true) is called.
        /// </summary>
        public bool Opened => amount >= 0.999f;
        public float OpenAmount => amount;
        public Vector3 DisplayCenter => transform.TransformPoint(displayLocal);
        public Quaternion DisplayRotation => transform.rotation * displayRotationLocal;
        /// <summary>
        /// A viewing point 0.54 out from the display along its -Z face and 0.04 below its centre.
        /// </summary>
        public Vector3 WorkEye => DisplayCenter - DisplayRotation * Vector3.forward * 0.54f
                                  - DisplayRotation * Vector3.up * 0.04f;

        // 現行モデルでは裏面（-Zを向く面）が画面。
        public void Initialize()
        {
            // The screen pose is captured only here, so the hinge must be at the open angle at
            // this moment.
            Hinge.localRotation = Quaternion.Euler(OpenAngle, 0f, 0f);
            displayLocal = transform.InverseTransformPoint(Screen.TransformPoint(new Vector3(0f, 0f, -0.501f)));
            displayRotationLocal = Quaternion.Inverse(transform.rotation) * Screen.rotation;
            SetOpen(false, true);
        }

        public void SetOpen(bool value, bool instant = false)
        {
            opened = value;
            if (instant)
            {
                // Without instant, only the target changes, and Tick carries out the motion.
                amount = value ? 1 : 0;
                Pose();
            }
        }

        public void Tick(float dt)
        {
            // A step of dt/0.4 gives a full swing in 0.4 s; the SmoothStep in Pose eases both
            // ends.
            amount = Mathf.MoveTowards(amount, opened ? 1 : 0, dt / 0.4f);
            Pose();
        }

        private void Pose() => Hinge.localRotation = Quaternion.Euler(
            Mathf.Lerp(ShutAngle, OpenAngle, Mathf.SmoothStep(0, 1, amount)), 0, 0);

        // クリック検査 — 子のレンダラーの境界のどれかに8以内で当たるか。
        public bool Hit(Ray ray)
        {
            foreach (var renderer in GetComponentsInChildren<MeshRenderer>())
                if (renderer.bounds.IntersectRay(ray, out float distance) && distance < 8f) return true;
            return false;
        }

        // 画面の四隅を画面座標へ写して、映像をぴったり重ねる領域。
        public bool ScreenRect(Camera camera, out Rect rect)
        {
            var min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
            var max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
            foreach (float x in new[] { -0.5f, 0.5f })
                foreach (float y in new[] { -0.5f, 0.5f })
                {
                    var point = camera.WorldToScreenPoint(Screen.TransformPoint(new Vector3(x, y, -0.501f)));
                    // If any corner is behind the camera, there is no meaningful rectangle, so the
                    // method fails.
                    if (point.z <= 0) { rect = default; return false; }
                    min = Vector2.Min(min, point);
                    max = Vector2.Max(max, point);
                }
            rect = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
            // Rectangles of 20 pixels or less in either direction are rejected.
            return rect.width > 20 && rect.height > 20;
        }
    }
}
