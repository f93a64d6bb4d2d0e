/*
 * Animates a guest figure's body parts frame by frame and leaves movement to a destination to
 * other code. Initialize must run once before Tick: it puts shoulder and head pivots in place,
 * records the resting positions of the upper-body children, and creates hidden shins, a hidden cup
 * and a contact shadow. Tick turns the distance travelled into a stride phase. It then bobs the
 * upper body, places each leg as a stretched segment between hip and ankle, and blends toward a
 * seated layout. Last, it eases the arm pivots toward a pose angle and turns the head. The phase
 * and clock carry over between Tick calls.
 */
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    /// 宿泊客の動作付けだけを担当する。目的地への移動には関与しない。
    public sealed class InnGuestMotion : MonoBehaviour
    {
        /// <summary>
        /// rest[i] is upper[i]'s local position at initialization, and Tick rewrites it as rest
        /// plus a vertical offset, so the lift never builds up from frame to frame.
        /// </summary>
        Transform[] upper, arms, legs, shoes; Vector3[] rest; Transform head; GameObject[] shins; GameObject cup;
        public GuestPose Pose { get; private set; }
        float phase, clock;
        GuestVisualStyle style;
        public float WalkPhase => phase;

        public void Initialize(int variation)
        {
            style = GetComponent<GuestVisualStyle>();
            // 草履の子が袖でも誤検出されないように、部位名を明示的に解決する。
            legs = new[] { transform.Find("LeftLeg"), transform.Find("RightLeg") };
            shoes = transform.Cast<Transform>().Where(t => t.name == "草履").ToArray();
            // At least two sleeve children are needed, and index 0 becomes the left pivot in child
            // order. With fewer, the loop below throws.
            var sleeves = transform.Cast<Transform>().Where(t => t.name == "袖").ToArray();
            arms = new Transform[2];
            for (int i = 0; i < 2; i++)
            {
                float x = sleeves[i].localPosition.x;
                var pivot = new GameObject(i == 0 ? "左肩の動作軸" : "右肩の動作軸").transform;
                pivot.SetParent(transform, false);
                // Reparenting while keeping the world position leaves the sleeve in place, so
                // rotating the pivot swings it about the shoulder point.
                pivot.localPosition = new Vector3(x, 0.73f, 0); sleeves[i].SetParent(pivot, true);
                arms[i] = pivot;
                MountainInn.InnArt.Part(pivot, "手", PrimitiveType.Sphere, new Vector3(0, -0.324f, 0.026f),
                    new Vector3(.086f, .112f, .091f), "Skin", new Color(0.89f, 0.71f, 0.53f));
            }
            // 肩に対する首の位置を固定し、会釈・視線移動でめり込ませない。
            var headParts = transform.Cast<Transform>().Where(t => t.name == "頭" || t.name == "髪" || t.name == "目" ||
                t.name == "眉と口元" || t.name == "鼻" || t.name == "耳" || t.name == "鉢巻" || t.name == "鉢巻の結び目").ToArray();
            head = new GameObject("顔を向ける動作軸").transform; head.SetParent(transform, false);
            head.localPosition = new Vector3(0, .94f, 0);
            // The face parts keep their world placement, so rotating the head pivot turns them
            // about the neck point at height 0.94.
            foreach (var t in headParts) t.SetParent(head, true);
            // This runs after the pivots are made, so upper holds the pivots rather than their
            // reparented children. The shins, cup and shadow are created later and are left out of
            // the bob.
            upper = transform.Cast<Transform>().Where(t => !legs.Contains(t) && !shoes.Contains(t)).ToArray();
            rest = upper.Select(t => t.localPosition).ToArray();
            shins = new GameObject[2];
            for (int i = 0; i < 2; i++)
            {
                var shin = new GameObject("着席時の膝下", typeof(MeshFilter), typeof(MeshRenderer));
                shin.transform.SetParent(transform, false);
                var src = legs[i].GetComponent<MeshFilter>(); var mr = legs[i].GetComponent<Renderer>();
                shin.GetComponent<MeshFilter>().sharedMesh = src.sharedMesh;
                shin.GetComponent<MeshRenderer>().sharedMaterial = mr.sharedMaterial;
                shin.transform.localScale = Vector3.one * .1f; shins[i] = shin; shin.SetActive(false);
            }
            cup = MountainInn.InnArt.Part(transform, "手に持つ湯呑み", PrimitiveType.Cylinder, Vector3.zero,
                new Vector3(.12f, .07f, .12f), "GuestCup", new Color(.42f, .59f, .53f));
            cup.SetActive(false);
            MountainInn.InnArt.Part(transform, "足元の影", PrimitiveType.Cylinder, new Vector3(0, .012f, 0),
                new Vector3(.45f, .003f, .33f), "GuestContactShadow", new Color(.26f, .32f, .25f));
            // Different variations desynchronize guests: for example, variation 2 starts at phase
            // 1.46 and clock 0.38.
            phase = variation * 0.73f; clock = variation * 0.19f;
        }

        public void Tick(float distance, float dt, GuestPose pose = GuestPose.Idle, float seatHeight = -1f, float seatedAmount = 1f)
        {
            Pose = pose; clock += dt;
            // Without a style, stride and arm swing fall back to 1.
            float stride = style != null ? style.stride : 1f, swing = style != null ? style.armSwing : 1f;
            // With distance 0.1, stride 1 and scale 1, phase gains 1.02 radians. Longer strides or
            // larger guests cycle more slowly per metre. The Max keeps a zero scale from dividing
            // by zero.
            phase += distance * 10.2f / (stride * Mathf.Max(.1f, transform.lossyScale.z));
            // 複数フレームにまたがって遷移するため、全フレームで目標姿勢を決める。
            float seated = seatHeight >= 0 ? Mathf.Clamp01(seatedAmount) : 0f;
            bool walking = distance > 0.0001f, sitting = seated > 0;
            float gait = walking ? Mathf.Sin(phase) : 0;
            // 着席姿勢は、椅子の上端に置いた足首へ骨盤を合わせる。座面の底へ沈ませない。
            float idle = walking ? Mathf.Abs(Mathf.Sin(phase)) * .018f : Mathf.Sin(clock * 1.7f) * .005f;
            // With seatHeight 0.45 and seated 1, the body rises by 0.2. At seated 0 only the idle
            // or walking bob remains.
            float bodyRaise = Mathf.Lerp(idle, seatHeight - .25f, seated);
            for (int i = 0; i < upper.Length; i++) upper[i].localPosition = rest[i] + Vector3.up * bodyRaise;
            for (int i = 0; i < 2; i++)
            {
                // cyc is the fraction of the stride cycle, and the right leg runs half a cycle
                // behind the left.
                float side = i == 0 ? -1 : 1; float cyc = Mathf.Repeat(phase / (2 * Mathf.PI) + i * .5f, 1f);
                float foreAft = 0, lift = 0;
                if (walking)
                {
                    // 前振りを長く、離地を速くし、踏み込みを急にして「持ち上げて置く」足運びにする。
                    float range = .61599857f * stride;
                    // For the first 60% of the cycle the planted foot slides from +0.3 to -0.3 of
                    // range. The last 40% smoothsteps it back with a sine lift that peaks at
                    // 0.065, so cyc 1 meets cyc 0.
                    if (cyc < .6f) foreAft = (.3f - cyc) * range;
                    else { float u = (cyc - .6f) / .4f; foreAft = Mathf.Lerp(-.3f, .3f, Mathf.SmoothStep(0, 1, u)) * range;
                        lift = Mathf.Sin(u * Mathf.PI) * .065f; }
                }
                var hip = new Vector3(side * .09f, .35f, 0);
                var ankle = new Vector3(side * .09f, .065f + lift, foreAft);
                // The leg's y scale is set to the hip-to-ankle length, centred at the midpoint and
                // pointed along the segment.
                legs[i].localPosition = (hip + ankle) * .5f; legs[i].localScale = new Vector3(.11f, Vector3.Distance(hip, ankle), .13f);
                legs[i].localRotation = Quaternion.FromToRotation(Vector3.up, (hip - ankle).normalized);
                shoes[i].localPosition = new Vector3(side * .09f, .035f + lift, foreAft + .045f); shoes[i].localRotation = Quaternion.identity;
                if (sitting)
                {
                    // Seats below 0.24 count as floor seating, with the shins folded back and the
                    // shoes behind the body instead of in front.
                    bool floorSeat = seatHeight < .24f;
                    legs[i].localPosition = Vector3.Lerp(legs[i].localPosition, new Vector3(side * .09f, seatHeight + (floorSeat ? -.025f : .035f),
                        floorSeat ? .02f : .14f), seated);
                    legs[i].localRotation = Quaternion.Slerp(legs[i].localRotation, Quaternion.identity, seated);
                    legs[i].localScale = Vector3.Lerp(legs[i].localScale, new Vector3(.11f, .11f, floorSeat ? .28f : .32f), seated);
                    shins[i].transform.localPosition = new Vector3(side * .09f, floorSeat ? .075f : seatHeight * .5f, floorSeat ? -.16f : .31f);
                    // Scaling by seated grows the shins in and shrinks them out rather than
                    // popping.
                    shins[i].transform.localScale = new Vector3(.1f, floorSeat ? .11f : Mathf.Max(.1f, seatHeight - .03f), floorSeat ? .25f : .11f) * seated;
                    shoes[i].localPosition = Vector3.Lerp(shoes[i].localPosition, new Vector3(side * .09f, .035f, floorSeat ? -.25f : .34f), seated);
                }
                shins[i].SetActive(sitting);
                float armX = walking ? -side * gait * 16f * swing * (1f - seated) : 0;
                // Pose offsets apply only when the guest stands still. Drink, Eat, Browse and
                // Greet move only the right pivot, while Wash and Work move both, phase-shifted by
                // i.
                if (!walking) armX += pose switch
                {
                    GuestPose.Drink => i == 1 ? -58 - 16 * Mathf.Sin(clock * 2) : -14,
                    GuestPose.Eat => i == 1 ? -42 - 18 * Mathf.Sin(clock * 2.8f) : -20,
                    GuestPose.Browse => i == 1 ? -38 - 16 * Mathf.Sin(clock * 2.2f) : 0,
                    GuestPose.Wash => -55 - 15 * Mathf.Sin(clock * 3.4f + i),
                    GuestPose.Work => -28 - 18 * Mathf.Sin(clock * 3f + i),
                    GuestPose.Greet => i == 1 ? -90 + 18 * Mathf.Sin(clock * 4) : 0,
                    _ => sitting ? -20 : 0
                };
                var q = Quaternion.Euler(armX, 0, side * (walking ? 3 : (sitting ? 10 : 0)));
                // The exponential factor makes easing independent of frame rate: at dt 1/60 each
                // frame closes about 28% of the gap. A dt of zero or less snaps straight to the
                // target.
                arms[i].localRotation = dt <= 0f ? q : Quaternion.Slerp(arms[i].localRotation, q, 1f - Mathf.Exp(-20f * dt));
            }
            // 会釈以外の見るだけの姿勢では、顔を過度に揺らしてロボットにしない。
            float tilt = style != null ? style.headTilt : 0;
            // Eat and Work pitch the head down 7 degrees, and sitting keeps 30% of the style tilt.
            // Yaw sways up to 13 degrees only when the guest stands still in Browse or Rest.
            head.localRotation = Quaternion.Euler(pose == GuestPose.Eat || pose == GuestPose.Work ? 7 : (sitting ? tilt * .3f : tilt),
                (!walking && (pose == GuestPose.Browse || pose == GuestPose.Rest) ? Mathf.Sin(clock) * 13 : 0), 0);
            bool showCup = !walking && (pose == GuestPose.Drink || pose == GuestPose.Eat);
            cup.SetActive(showCup);
            // A fixed offset is rotated by this frame's eased right-arm rotation, so the cup
            // follows the hand.
            if (showCup) cup.transform.localPosition = arms[1].localPosition + arms[1].localRotation * new Vector3(-.08f, -.31f, .06f);
        }
    }
}
