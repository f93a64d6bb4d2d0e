/*
 * Animates a seated clerk figure in procedural steps each time Tick runs. A clock advances, and
 * breathing bobs the torso. A repeating cycle raises the head for a stretch, and blinking runs on
 * its own period. Both arms are rebuilt as stretched segments from fixed shoulders and elbows to
 * computed wrists, and the right wrist's writing wiggle fades out while the head is up. Initialize
 * needs the part transforms assigned first, and meshes passed to Own are destroyed with the
 * component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DralaRo
{
    public sealed class OfficeClerkMotion : MonoBehaviour
    {
        internal Transform Torso, Head, LeftUpper, LeftLower, LeftCuff, RightUpper, RightLower, RightCuff, LeftHand, RightHand;
        internal Transform LeftEye, RightEye, LeftPupil, RightPupil;
        private readonly List<Mesh> ownedMeshes = new();
        private float clock, variation;
        private bool wasBlinking;
        public bool Working => isActiveAndEnabled;
        public bool LookingUp { get; private set; }
        public int BlinkCount { get; private set; }
        public float MotionClock => clock;
        public Mesh[] OwnedMeshes => ownedMeshes.ToArray();
        /// <summary>
        /// A fixed offset in the right hand's space is taken to world space and then into this
        /// object's local space; it is zero when there is no right hand.
        /// </summary>
        public Vector3 PenTipLocal => RightHand == null ? Vector3.zero : transform.InverseTransformPoint(
            RightHand.TransformPoint(new Vector3(-0.018f, -0.030f, 0.142f)));

        internal void Own(Mesh mesh)
        {
            // Null and repeated meshes are skipped, so each one is destroyed only once in
            // OnDestroy.
            if (mesh != null && !ownedMeshes.Contains(mesh)) ownedMeshes.Add(mesh);
        }

        internal void Initialize(int variant)
        {
            // The offset de-syncs breathing, the look-up cycle and blinking between clerks; for
            // example, variant 2 gives 1.14. Tick(0) poses the figure without advancing the clock.
            variation = variant * 0.57f;
            Tick(0f);
        }

        /// <summary>
        /// Turns local +Y onto the a→b direction and stretches Y to its length, so geometry running
        /// one unit up from the pivot spans a to b. For example, a length of 0.25 gives a Y scale
        /// of 0.25.
        /// </summary>
        private static void Segment(Transform part, Vector3 a, Vector3 b)
        {
            part.localPosition = a;
            var vector = b - a;
            part.localRotation = Quaternion.FromToRotation(Vector3.up, vector.normalized);
            part.localScale = new Vector3(1f, vector.magnitude, 1f);
        }

        private void Arm(int side, Vector3 wrist, float breath)
        {
            // A side of -1 mirrors the X offsets for the left arm. The shoulder takes the full
            // breath offset and the elbow only a quarter of it.
            var shoulder = new Vector3(side * 0.213f, 1.035f + breath, 0.018f);
            var elbow = new Vector3(side * 0.252f, 0.787f + breath * 0.25f, 0.228f);
            var upper = side < 0 ? LeftUpper : RightUpper;
            var lower = side < 0 ? LeftLower : RightLower;
            var cuff = side < 0 ? LeftCuff : RightCuff;
            var hand = side < 0 ? LeftHand : RightHand;
            Segment(upper, shoulder, elbow);
            Segment(lower, elbow, wrist);
            // The cuff covers the last 18% of the forearm and ends just past the wrist.
            Segment(cuff, Vector3.Lerp(elbow, wrist, 0.82f), wrist + new Vector3(0f, -0.004f, 0.007f));
            hand.localPosition = wrist;
            hand.localRotation = Quaternion.identity;
        }

        public void Tick(float dt)
        {
            if (Head == null || Torso == null) return;
            // A negative dt is clamped, so the clock never runs backwards.
            clock += Mathf.Max(0f, dt);
            var phase = clock + variation * 0.4f;
            // 呼吸は肩の線を画面の奥行き方向へほとんど動かさない。
            float breath = Mathf.Sin(clock * 1.65f + variation) * 0.003f;
            Torso.localPosition = Vector3.up * breath;
            // The 13.6 s cycle ramps lookUp from 0 to 1 between 8.7 and 9.3, holds it, and drops
            // it between 10.7 and 11.5. A cycle of 10 gives 1, and a cycle of 12 gives 0.
            float cycle = Mathf.Repeat(phase, 13.6f);
            float lookUp = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(8.7f, 9.3f, cycle))
                           * (1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(10.7f, 11.5f, cycle)));
            LookingUp = lookUp > 0.55f;
            Head.localRotation = Quaternion.Euler(Mathf.Lerp(11f, -3f, lookUp),
                Mathf.Lerp(-3f, 2f, lookUp) + Mathf.Sin(clock * 0.47f) * 1.3f,
                Mathf.Sin(clock * 0.65f + variation) * 0.8f);
            float blinkPhase = Mathf.Repeat(clock + 1.8f + variation, 4.35f);
            // Every 4.35 s the lid closes to 0.055 over 0.075 s and reopens over 0.105 s. For
            // example, a blinkPhase of 0.05 gives 1 − 0.945·0.667 ≈ 0.37.
            float eyeOpen = blinkPhase < 0.075f ? Mathf.Lerp(1f, 0.055f, blinkPhase / 0.075f)
                : blinkPhase < 0.180f ? Mathf.Lerp(0.055f, 1f, (blinkPhase - 0.075f) / 0.105f) : 1f;
            bool blinkingNow = eyeOpen < 0.4f;
            // Counted once per blink, on the frame eyeOpen first drops below 0.4.
            if (blinkingNow && !wasBlinking) BlinkCount++;
            wasBlinking = blinkingNow;
            LeftEye.localScale = RightEye.localScale = new Vector3(1f, eyeOpen, 1f);
            float lookInV = Mathf.Lerp(-0.007f, 0.002f, lookUp);
            LeftPupil.localPosition = RightPupil.localPosition = new Vector3(0f, lookInV, 0.014f);

            // 右手は万年筆で書き、左手はほぼ静止したまま机上に置く。
            float strokePhase = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.2f, 0.55f, lookUp));
            // Strokes run at full size while lookUp is at most 0.2 and stop from 0.55 upward.
            float strokeAmount = 1f - strokePhase;
            Vector3 rightWrist = new Vector3(
                0.180f + Mathf.Sin(clock * 5.7f) * 0.011f * strokeAmount,
                0.838f,
                0.500f + Mathf.Sin(clock * 3.8f) * 0.014f * strokeAmount);
            Vector3 leftWrist = new Vector3(-0.181f + Mathf.Sin(clock * 0.61f) * 0.003f, 0.839f, 0.505f);
            Arm(-1, leftWrist, breath);
            Arm(1, rightWrist, breath);
        }

        private void OnDestroy()
        {
            foreach (var mesh in ownedMeshes)
                if (mesh != null) Destroy(mesh);
            ownedMeshes.Clear();
        }
    }
}
