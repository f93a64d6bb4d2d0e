/*
 * Builds an elevator landing and a separate car out of coloured boxes, and slides the landing's
 * two doors open or shut. Create assembles the shaft walls, floor lights, call panel and doors,
 * and stores both door transforms on the component it adds. Request only sets a target; each Tick
 * call moves OpenAmount toward it and repositions both doors from it. Nothing here drives Tick, so
 * the caller must call it every frame, and only once both door fields are set.
 */
using UnityEngine;

namespace DralaRo
{
    /// <summary>
    /// 室内のエレベーター乗場を置く。階数表示、呼出ボタン、引き戸を揃える。
    /// </summary>
    public sealed class InnLiftLanding : MonoBehaviour
    {
        public int floor;
        public Transform leftDoor, rightDoor;
        public float OpenAmount { get; private set; }
        public bool RequestedOpen { get; private set; }
        /// <summary>
        /// Both thresholds leave 0.01 of slack at each end; while the doors are moving between
        /// them, neither Open nor Closed is true.
        /// </summary>
        public bool Open => OpenAmount >= 0.99f;
        public bool Closed => OpenAmount <= 0.01f;
        /// <summary>
        /// True for either door or anything parented under one, such as the gold trim strips Create
        /// attaches to each door.
        /// </summary>
        public bool Animated(Transform t) => t == leftDoor || t == rightDoor || t.IsChildOf(leftDoor) || t.IsChildOf(rightDoor);
        public void Request(bool open) => RequestedOpen = open;
        public void Tick(float dt)
        {
            // At 3.8 per second, a full open or close takes about 0.26 s. At OpenAmount 1 each
            // door has shifted 0.55 outward, from x ±0.27 to ±0.82, next to the pockets at ±0.85.
            // The y and z values are rewritten every call and must match the ones Create uses.
            OpenAmount = Mathf.MoveTowards(OpenAmount, RequestedOpen ? 1f : 0f, dt * 3.8f);
            float half = OpenAmount * 0.55f;
            leftDoor.localPosition = new Vector3(-0.27f - half, 1.12f, -0.99f);
            rightDoor.localPosition = new Vector3(0.27f + half, 1.12f, -0.99f);
        }
        static readonly Color Metal = new Color(0.58f, 0.65f, 0.63f), Dark = new Color(0.16f, 0.23f, 0.22f), Gold = new Color(0.76f, 0.64f, 0.4f);
        /// <summary>
        /// The key string is "Lift" plus the colour's hex RGB, so boxes of equal colour pass the
        /// same key.
        /// </summary>
        static GameObject Box(Transform p, string name, Vector3 at, Vector3 size, Color color) => MountainInn.InnArt.Box(p, name, at, size, "Lift" + ColorUtility.ToHtmlStringRGB(color), color);
        public static GameObject Create(int level)
        {
            var go = new GameObject("エレベーター乗場"); var t = go.transform; var lift = go.AddComponent<InnLiftLanding>(); lift.floor = level;
            // Level 2 gets a lower shaft than the other levels.
            float h = level == 2 ? 2.4f : 2.8f;
            var walls = new GameObject("外観の壁").transform; walls.SetParent(t, false);
            // The upper walls span 0.78 to h: for h = 2.8 the centre is 1.79 and the height 2.02.
            // The part below 0.78 is built on the root, not in this group.
            Box(walls, "昇降路の背壁", new Vector3(0, (h + 0.78f) * 0.5f, 1.04f), new Vector3(2.22f, h - 0.78f, 0.18f), OnsenStyle.Plaster);
            foreach (float s in new[] { -1f, 1f })
            {
                Box(walls, "昇降路の側壁", new Vector3(s * 1.04f, (h + 0.78f) * 0.5f, 0), new Vector3(0.18f, h - 0.78f, 2.08f), OnsenStyle.Plaster);
                Box(t, "昇降路の腰壁", new Vector3(s * 1.04f, 0.39f, 0), new Vector3(0.18f, 0.78f, 2.08f), OnsenStyle.Siding);
                Box(walls, "案内レール", new Vector3(s * 0.93f, h * 0.5f, 0.67f), new Vector3(0.045f, h, 0.055f), Metal);
                Box(t, "入口の戸袋", new Vector3(s * 0.85f, 1.12f, -1.08f), new Vector3(0.56f, 2.08f, 0.14f), OnsenStyle.Plaster);
                Box(t, "金属の縦枠", new Vector3(s * 0.59f, 1.14f, -1.12f), new Vector3(0.09f, 2.12f, 0.1f), Gold);
                Box(t, "腰壁の笠木", new Vector3(s * 1.04f, 0.82f, 0), new Vector3(0.2f, 0.07f, 2.08f), OnsenStyle.Timber);
            }
            Box(t, "昇降路の背の腰壁", new Vector3(0, 0.39f, 1.04f), new Vector3(2.22f, 0.78f, 0.18f), OnsenStyle.Siding);
            Box(t, "乗場の敷居", new Vector3(0, 0.04f, -1.04f), new Vector3(2.24f, 0.08f, 0.22f), Metal);
            Box(t, "扉の上枠", new Vector3(0, 2.2f, -1.08f), new Vector3(2.24f, 0.18f, 0.2f), OnsenStyle.Timber);
            Box(t, "入口上の幕板", new Vector3(0, 2.39f, -1.04f), new Vector3(2.24f, 0.22f, 0.18f), OnsenStyle.Plaster);
            Box(t, "階床表示の黒い窓", new Vector3(0, 2.39f, -1.145f), new Vector3(0.62f, 0.22f, 0.035f), Dark);
            // Three lights sit at x −0.17, 0 and 0.17 for levels 0 to 2. Only the one whose index
            // equals level is gold, so a level outside 0–2 lights none.
            for (int i = 0; i < 3; i++) Box(t, "階床灯", new Vector3((i - 1) * 0.17f, 2.39f, -1.17f), new Vector3(0.09f, 0.1f, 0.02f), i == level ? Gold : new Color(0.30f, 0.36f, 0.33f));
            Box(t, "呼出ボタンの盤", new Vector3(0.84f, 1.14f, -1.17f), new Vector3(0.19f, 0.39f, 0.045f), Dark);
            foreach (float y in new[] { 1.06f, 1.22f }) Box(t, "呼出ボタン", new Vector3(0.84f, y, -1.20f), new Vector3(0.085f, 0.085f, 0.02f), Gold);
            lift.leftDoor = Box(t, "左の引き戸", new Vector3(-0.27f, 1.12f, -0.99f), new Vector3(0.532f, 2.04f, 0.055f), Metal).transform;
            lift.rightDoor = Box(t, "右の引き戸", new Vector3(0.27f, 1.12f, -0.99f), new Vector3(0.532f, 2.04f, 0.055f), Metal).transform;
            // Each trim strip is placed at its door's position, then reparented while keeping its
            // world position, so it slides with the door and counts as animated.
            foreach (var d in new[] { lift.leftDoor, lift.rightDoor }) Box(t, "扉の縦化粧", d.localPosition + new Vector3(0, 0, -0.034f), new Vector3(0.025f, 1.87f, 0.012f), Gold).transform.SetParent(d, true);
            return go;
        }
        /// <summary>
        /// Builds the car with no component attached; its entrance frame is on the −z side, the
        /// same side as the landing doors.
        /// </summary>
        public static GameObject CreateCar()
        {
            var go = new GameObject("昇降するかご"); var t = go.transform;
            Box(t, "かご床", new Vector3(0, 0.02f, 0), new Vector3(1.77f, 0.12f, 1.73f), Metal);
            Box(t, "かごの床マット", new Vector3(0, 0.083f, 0), new Vector3(1.55f, 0.006f, 1.51f), new Color(0.36f, 0.48f, 0.40f));
            Box(t, "かごの背板", new Vector3(0, 0.67f, 0.84f), new Vector3(1.77f, 1.18f, 0.07f), new Color(0.73f, 0.76f, 0.67f));
            foreach (float s in new[] { -1f, 1f })
            {
                Box(t, "かごの側板", new Vector3(s * 0.85f, 0.67f, 0), new Vector3(0.07f, 1.18f, 1.68f), new Color(0.73f, 0.76f, 0.67f));
                Box(t, "かご内の手すり", new Vector3(s * 0.78f, 0.91f, 0.1f), new Vector3(0.045f, 0.045f, 1.3f), Gold);
                Box(t, "かご入口の縦枠", new Vector3(s * 0.85f, 1.13f, -0.81f), new Vector3(0.07f, 2.1f, 0.07f), Metal);
            }
            Box(t, "かご入口の上枠", new Vector3(0, 2.17f, -0.81f), new Vector3(1.77f, 0.08f, 0.07f), Metal);
            Box(t, "かご奥の手すり", new Vector3(0, 0.91f, 0.77f), new Vector3(1.5f, 0.045f, 0.045f), Gold);
            return go;
        }
    }
}
