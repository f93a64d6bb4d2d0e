/*
 * Moves six horses around an oval track and animates their gait each frame. Initialize must run
 * first: it stores the rigs and places each horse at lap zero. SetProgress turns a lap count into
 * a lane position and heading through Sample, then calls Pose. Update adds time to each horse's
 * lap count while AutoRun is on and advances its gait phase while it is marked running. The
 * per-horse progress, phase and moving arrays are indexed by horse number.
 */
using System;
using UnityEngine;

namespace DralaRo
{
    /// <summary>6 頭の競走馬の走行位置と走りのポーズを更新する。</summary>
    public sealed class InnRacecourseScene : MonoBehaviour
    {
        public const int HorseCount = 6;
        internal const float HalfStraight = 6.1f;
        internal const float TurnRadius = 2.8f;
        internal const float TrackHalfWidth = 1.6f;
        internal const float CenterZ = 1.15f;
        internal const float TrackY = 0.105f;
        public Transform DynamicRoot { get; private set; }
        public Transform[] Horses { get; private set; } = Array.Empty<Transform>();
        public Vector3[] VisitorApproach { get; internal set; } = Array.Empty<Vector3>();
        public float AnimationTime { get; private set; }
        /// <summary>
        /// When true, Update moves every horse forward each frame and marks it as running.
        /// </summary>
        public bool AutoRun = true;

        private InnRacecourseHorseRig[] rigs = Array.Empty<InnRacecourseHorseRig>();
        /// <summary>
        /// Lap counts are stored unwrapped, so a value such as 2.3 means a third lap; Sample wraps
        /// them.
        /// </summary>
        private readonly float[] progress = new float[HorseCount];
        private readonly float[] phase = new float[HorseCount];
        private readonly bool[] moving = new bool[HorseCount];

        /// <summary>
        /// The rigs must be stored before the loop, because SetProgress and Pose ignore or index
        /// horses through that array.
        /// </summary>
        internal void Initialize(Transform dynamicRoot, InnRacecourseHorseRig[] horses)
        {
            DynamicRoot = dynamicRoot;
            rigs = horses;
            Horses = new Transform[horses.Length];
            for (int i = 0; i < horses.Length; i++)
            {
                Horses[i] = horses[i].root;
                // Each horse starts 0.57 radians further into its stride, so the horses do not
                // move their legs in step.
                phase[i] = i * 0.57f;
                SetProgress(i, 0f, true);
                Pose(i);
            }
        }

        public bool Animated(Transform item)
        {
            // Returns true for the dynamic root itself or anything beneath it, and false whenever
            // either side is null.
            return item != null && DynamicRoot != null && (item == DynamicRoot || item.IsChildOf(DynamicRoot));
        }

        public float Progress(int horse)
        {
            if (horse < 0 || horse >= rigs.Length) return 0f;
            return progress[horse];
        }

        public bool IsRunning(int horse)
        {
            return horse >= 0 && horse < rigs.Length && moving[horse];
        }

        public void SetProgress(int horse, float laps, bool running)
        {
            if (horse < 0 || horse >= rigs.Length) return;
            // NaN or infinite laps leave the horse unchanged, and negative laps are clamped to
            // zero.
            if (float.IsNaN(laps) || float.IsInfinity(laps)) return;
            progress[horse] = Mathf.Max(0f, laps);
            moving[horse] = running;
            // Each horse gets its own lane, 0.47 apart and centred on TurnRadius: horse 0 gets 2.8
            // - 2.5 × 0.47 = 1.625, and horse 5 gets 3.975.
            float radius = TurnRadius + (horse - (HorseCount - 1) * 0.5f) * 0.47f;
            Vector3 position;
            Vector3 tangent;
            Sample(progress[horse], radius, out position, out tangent);
            const float STAND_HEIGHT = 0.121f;
            rigs[horse].root.localPosition = position + Vector3.up * STAND_HEIGHT;
            // The horse faces along the track tangent, so it turns as it goes round the bends.
            rigs[horse].root.localRotation = Quaternion.LookRotation(tangent, Vector3.up);
            Pose(horse);
        }

        /// <summary>
        /// Maps laps onto a stadium-shaped loop: a straight heading +X, a half circle around X =
        /// +HalfStraight, a straight heading −X, and a half circle around X = −HalfStraight.
        /// </summary>
        internal static void Sample(float laps, float radius, out Vector3 at, out Vector3 tangent)
        {
            float STRAIGHT = HalfStraight * 2f, TURN = Mathf.PI * radius;
            float loop = STRAIGHT * 2f + TURN * 2f;
            // The HalfStraight offset puts lap 0 at the middle of the first straight, so laps = 0
            // gives at.x = −6.1 + 6.1 = 0.
            float distance = Mathf.Repeat(laps * loop + HalfStraight, loop);
            if (distance < STRAIGHT)
            {
                at = new Vector3(-HalfStraight + distance, 0f, CenterZ - radius);
                tangent = Vector3.right;
                return;
            }
            distance -= STRAIGHT;
            if (distance < TURN)
            {
                // The angle runs from −π/2 to π/2, taking the horse from the near straight round
                // to the far one.
                float arg = -Mathf.PI * 0.5f + distance / radius;
                at = new Vector3(HalfStraight + Mathf.Cos(arg) * radius, 0f, CenterZ + Mathf.Sin(arg) * radius);
                tangent = new Vector3(-Mathf.Sin(arg), 0f, Mathf.Cos(arg));
                return;
            }
            distance -= TURN;
            if (distance < STRAIGHT)
            {
                at = new Vector3(HalfStraight - distance, 0f, CenterZ + radius);
                tangent = Vector3.left;
                return;
            }
            // The last half circle runs from π/2 to 3π/2, which brings the horse back to the start
            // of the first straight.
            float final = Mathf.PI * 0.5f + (distance - STRAIGHT) / radius;
            at = new Vector3(-HalfStraight + Mathf.Cos(final) * radius, 0f, CenterZ + Mathf.Sin(final) * radius);
            tangent = new Vector3(-Mathf.Sin(final), 0f, Mathf.Cos(final));
        }

        private void Update()
        {
            // Uses unscaled time, so horses keep moving even when Time.timeScale is zero.
            float delta = Time.unscaledDeltaTime;
            AnimationTime += delta;
            for (int i = 0; i < rigs.Length; i++)
            {
                // Speeds rise by 0.0007 laps per second for each horse index: horse 0 runs 0.034
                // laps/s, about 29 seconds per lap.
                if (AutoRun) SetProgress(i, progress[i] + delta * (0.034f + i * 0.0007f), true);
                if (moving[i]) phase[i] += delta * 10.5f;
                Pose(i);
            }
        }

        private void Pose(int horse)
        {
            InnRacecourseHorseRig rig = rigs[horse];
            float t = phase[horse];
            // While running, the body bobs between 0 and 0.036 at twice the stride rate; otherwise
            // it rests at zero.
            rig.body.localPosition = moving[horse] ? new Vector3(0f, 0.018f * (1f + Mathf.Sin(t * 2f)), 0f) : Vector3.zero;
            for (int leg = 0; leg < rig.legs.Length; leg++)
            {
                // Legs 0 and 3 swing together, half a cycle apart from the others. Each leg swings
                // ±27° about X while running.
                float offset = leg == 0 || leg == 3 ? 0f : Mathf.PI;
                float angle = moving[horse] ? Mathf.Sin(t + offset) * 27f : 0f;
                rig.legs[leg].localRotation = Quaternion.Euler(angle, 0f, 0f);
            }
            // The tail keeps a fixed 19° tilt and sways ±8° at half the stride rate while the
            // horse is running.
            if (rig.tail != null) rig.tail.localRotation = Quaternion.Euler(19f, 0f, moving[horse] ? Mathf.Sin(t * 0.5f) * 8f : 0f);
        }
    }

    internal sealed class InnRacecourseHorseRig
    {
        public Transform root;
        public Transform body;
        public Transform tail;
        public Transform[] legs;
    }
}
