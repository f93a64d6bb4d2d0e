/*
 * Builds a furnished office interior under a given transform, using scaled box meshes and cylinder
 * primitives. Create is the entry point. It attaches an OfficeRoomScene, lays the floor and desk
 * pieces itself, then calls Chair, Storage, Enclosure and Clock. Along the way the scene component
 * receives its dynamic root, computer, enclosure object and second-hand pivot. Every part is made
 * through Box, Round or Group, so each position and size is local to the parent passed in. Colours
 * come from the static palette at the end of the class.
 */
using UnityEngine;

namespace DralaRo
{
    // 帳場の事務スペース。床、机、小型事務用PC、台帳、収納、壁と天井、掛け時計を組み立てる。
    public static class OfficeRoomArt
    {
        // 実カメラ画像で、視路と机が大きく欠けない上下幅を選び直した画角。
        public const float Lens = 50f;
        // 室内の壁と柱の下端の高さ。
        private const float Floor = 0.22f;

        /// <summary>
        /// Creates an empty child with no components, used as a pivot or grouping parent. SetParent
        /// with false keeps the new object's local transform at identity, so pos becomes a plain
        /// local offset from p.
        /// </summary>
        private static Transform Group(Transform p, string name, Vector3 pos)
        {
            var t = new GameObject(name).transform;
            t.SetParent(p, false);
            t.localPosition = pos;
            return t;
        }

        // 面取り済みメッシュを直接持たせ、面取り量は先祖のルートから受ける。
        private static GameObject Box(
            Transform p,
            string name,
            Vector3 pos,
            Vector3 size,
            Color color,
            string finish = "plain"
        )
        {
            // MeshFilter and MeshRenderer are added at creation, so the lines below can fetch them
            // with GetComponent.
            var g = new GameObject(
                name,
                new System.Type[] { typeof(MeshFilter), typeof(MeshRenderer) }
            );
            g.transform.SetParent(p, false);
            g.transform.localPosition = pos;
            // Size is applied as localScale. Any child later placed under a Box-made part has its
            // position and scale multiplied by these numbers, as with the pen tip and book labels
            // further down.
            g.transform.localScale = size;

            // GetComponentInParent checks p itself and then its ancestors. If none of them carries
            // InnInteriorRoot, root is null and the next line throws, so every Box call needs such
            // a component somewhere above its parent.
            var root = p.GetComponentInParent<InnInteriorRoot>();
            g.GetComponent<MeshFilter>().sharedMesh = OfficeRoomMaterials.Shape(root.Bevel);
            g.GetComponent<MeshRenderer>().sharedMaterial = OfficeRoomMaterials.Get(color, finish);
            return g;
        }

        /// <summary>
        /// Unity's cylinder primitive is two units tall and one unit wide at unit scale, so scale.y
        /// is half the height. The cup below, with y 0.075 at y 0.075, spans 0 to 0.15, and the tea
        /// surface at 0.152 sits just on top of it.
        /// </summary>
        private static GameObject Round(
            Transform p,
            string name,
            Vector3 pos,
            Vector3 scale,
            Color color
        )
        {
            var obj = MountainInn.InnArt.Part(
                p,
                name,
                PrimitiveType.Cylinder,
                pos,
                scale,
                "OfficeRounded" + ColorUtility.ToHtmlStringRGB(color),
                color
            );
            // The material Part assigned is replaced here with the ceramic finish, so every round
            // part uses that finish whatever its colour.
            obj.GetComponent<Renderer>().sharedMaterial = OfficeRoomMaterials.Get(color, "ceramic");
            return obj;
        }

        /// <summary>
        /// Builds the whole room under t, with w as the extent along x and d along z, both centred
        /// on t's origin. The scene component is added and initialized before any part exists, and
        /// the sub-builders receive it so they can store their references in it.
        /// </summary>
        public static void Create(Transform t, float w, float d)
        {
            // 子を静的な背景へ残さないよう、動き専用の親を先に作る。
            var scene = t.gameObject.AddComponent<OfficeRoomScene>();
            scene.Initialize();
            var dynamicRoot = Group(t, "室内の小さな動き", Vector3.zero);
            scene.DynamicRoot = dynamicRoot;

            // 手前から奥へ抜ける細幅の床板。三枚ごとに少しだけ色を落とす。
            int boards = 12;
            float startX = -w * 0.5f + 0.24f;
            float endX = w * 0.5f - 0.24f;
            float boardWidth = (endX - startX) / boards;
            for (int i = 0; i < boards; i++)
            {
                float x = startX + (i + 0.5f) * boardWidth;
                // A centre at y 0.233 with thickness 0.035 puts the board top at 0.2505.
                // Multiplying a Color by a float scales alpha as well, so boards 0, 3, 6 and 9
                // pass alpha 0.94 along with their darker RGB.
                Box(
                    t,
                    "細幅の床板",
                    new Vector3(x, 0.233f, 0f),
                    new Vector3(boardWidth - 0.012f, 0.035f, d - 0.42f),
                    Oak * (i % 3 == 0 ? 0.94f : 1.0f),
                    "floor"
                );
                // 継ぎ目の位置を三枚周期でずらし、床の単調さを見えにくく抑える。
                for (int p = 0; p < 2; p++)
                {
                    // Seams sit at y 0.254, just above the board top. With d = 4, pass p = 0 gives
                    // z = -1.08 and p = 1 gives z = 0.92. Each is shifted by 0, 0.23 or 0.46
                    // according to i % 3, which keeps every seam inside the board length of ±1.79.
                    Box(
                        t,
                        "床の継ぎ目",
                        new Vector3(x, 0.254f, -d * 0.27f + p * d * 0.5f + (i % 3) * 0.23f),
                        new Vector3(boardWidth - 0.025f, 0.003f, 0.006f),
                        Walnut
                    );
                }
            }

            // 一枚板の天板、二本の脚、前板と袖の引出しを持つ木製机。
            var desk = Group(t, "事務の机", new Vector3(0f, 0f, 0.12f));

            // A top centred at 0.95 and 0.1 thick puts the working surface at y 1.0. The mat,
            // ledger, tray and cup groups below are all placed relative to that height.
            Box(
                desk,
                "面取りした一枚天板",
                new Vector3(0, 0.95f, 0),
                new Vector3(2.32f, 0.1f, 0.92f),
                Oak,
                "desk"
            );
            Box(
                desk,
                "天板の木口",
                new Vector3(0, 0.915f, -0.025f),
                new Vector3(2.27f, 0.04f, 0.85f),
                Walnut,
                "desk"
            );
            // Each leg spans y 0.22 to 0.92, from the Floor level up to the underside of the edge
            // strip.
            foreach (float x in new float[] { -0.88f, 0.88f })
            {
                Box(desk, "机の脚", new Vector3(x, 0.57f, 0.18f), new Vector3(0.085f, 0.7f, 0.085f), Walnut, "desk");
            }

            Box(desk, "机の前板", new Vector3(0, 0.68f, -0.3f), new Vector3(1.75f, 0.33f, 0.06f), Walnut, "desk");
            // i runs from -5 to 5, giving eleven slats 0.15 apart across x -0.75 to 0.75. They sit
            // 0.04 in front of the front panel, toward the camera.
            for (int i = -5; i <= 5; i++)
            {
                Box(desk, "前板の縦木", new Vector3(i * 0.15f, 0.68f, -0.34f), new Vector3(0.022f, 0.3f, 0.02f), Oak);
            }
            // The plate is offset to the left of centre on the front panel, near its top edge.
            Box(
                desk,
                "宿の小さな銘板",
                new Vector3(-0.43f, 0.835f, -0.38f),
                new Vector3(0.6f, 0.16f, 0.018f),
                new Color(0.8f, 0.72f, 0.53f),
                "metal"
            );

            // The drawer group only offsets x and z; its pieces carry their own heights. Fronts
            // sit at 0.37, 0.56 and 0.75, and each pull is 0.01 higher and 0.029 nearer the viewer
            // than its front.
            var drawer = Group(desk, "袖の引出し", new Vector3(0.82f, 0f, 0.04f));
            Box(drawer, "収納の箱", new Vector3(0, 0.57f, 0f), new Vector3(0.45f, 0.66f, 0.72f), Walnut, "desk");
            for (int i = 0; i < 3; i++)
            {
                Box(
                    drawer,
                    "引出しの前面",
                    new Vector3(0, 0.37f + i * 0.19f, -0.38f),
                    new Vector3(0.4f, 0.17f, 0.04f),
                    Oak,
                    "desk"
                );
                Box(
                    drawer,
                    "真鍮の引手",
                    new Vector3(0, 0.38f + i * 0.19f, -0.409f),
                    new Vector3(0.12f, 0.018f, 0.025f),
                    Brass,
                    "metal"
                );
            }

            // 小型の事務用PC。
            var laptop = Group(desk, "小型の事務用PC", new Vector3(-0.04f, 1.033f, 0.02f));
            // The laptop parts are laid out at half size, and the whole group is doubled later.
            // The keyboard's 0.0125 half-thickness therefore becomes 0.025, and its underside
            // lands at 1.033 - 0.025 = 1.008, on top of the mat.
            Box(
                laptop,
                "薄いキーボード",
                new Vector3(0, 0, -0.09f),
                new Vector3(0.39f, 0.025f, 0.27f),
                new Color(0.57f, 0.62f, 0.61f),
                "metal"
            );
            // Four rows of eight keys, with x from -0.14 to 0.14 in 0.04 steps and z from -0.09 to
            // 0.0. Each key's underside at 0.015 sits just above the keyboard top at 0.0125.
            for (int r = 0; r < 4; r++)
            {
                for (int col = 0; col < 8; col++)
                {
                    Box(
                        laptop,
                        "キーボードのキー",
                        new Vector3(-0.14f + col * 0.04f, 0.017f, -0.09f + r * 0.03f),
                        new Vector3(0.031f, 0.004f, 0.02f),
                        Ink
                    );
                }
            }

            Box(
                laptop,
                "タッチパッド",
                new Vector3(0, 0.015f, -0.168f),
                new Vector3(0.12f, 0.002f, 0.055f),
                new Color(0.36f, 0.41f, 0.4f),
                "metal"
            );
            // 蓋は蝶番を軸に回す。
            var hinge = Group(laptop, "PCの蓋の蝶番", new Vector3(0f, 0.012f, 0.04f));
            // The lid group sits 0.125 above the hinge, which is half the 0.25 back-panel height.
            // Turning the hinge therefore swings the lid about its lower edge rather than its
            // centre.
            var lid = Group(hinge, "PCの開いた画面", new Vector3(0f, 0.125f, 0f));
            Box(
                lid,
                "PCの薄い背面",
                Vector3.zero,
                new Vector3(0.4f, 0.25f, 0.018f),
                Indigo,
                "metal"
            );
            // The screen face sits 0.012 toward -z from the back panel, and the info rows another
            // 0.006 beyond it. Each layer thus stays in front of the one behind it as seen from
            // the camera.
            var screen = Box(
                lid,
                "画面",
                new Vector3(0f, 0f, -0.012f),
                new Vector3(0.35f, 0.205f, 0.008f),
                new Color(0.38f, 0.55f, 0.57f)
            );
            // The rows are centred at y 0.065, 0.026, -0.013 and -0.052 on the lid.
            for (int i = 0; i < 4; i++)
            {
                Box(
                    lid,
                    "画面の情報行",
                    new Vector3(0f, 0.065f - i * 0.039f, -0.018f),
                    new Vector3(0.25f, 0.009f, 0.004f),
                    Paper
                );
            }

            // Scaling after the children are built doubles all their local offsets and sizes
            // together. The layout numbers above are therefore in half-scale units.
            laptop.localScale = Vector3.one * 2.0f;
            // Hinge and Screen are assigned before Initialize is called. Screen takes the
            // Transform of the Box returned above.
            scene.Computer = laptop.gameObject.AddComponent<OfficeComputer>();
            scene.Computer.Hinge = hinge;
            scene.Computer.Screen = screen.transform;
            scene.Computer.Initialize();
            // The mat spans y 1.0 to 1.008, so it lies directly on the desk top.
            Box(desk, "手元のデスクマット", new Vector3(-0.04f, 1.004f, -0.09f), new Vector3(1.11f, 0.008f, 0.68f), new Color(0.47f, 0.57f, 0.51f), "fabric");
            // 右手側に開いた帳簿を置いて、この事務室にしかない用途を室内から読めるようにする。
            var ledger = Group(desk, "開いた宿泊台帳", new Vector3(0.73f, 1.008f, 0.13f));
            // The ledger group starts at the mat top, 1.008, and this turn of -4 degrees about y
            // slants all of its pages, lines and pen together.
            ledger.localRotation = Quaternion.Euler(0f, -4f, 0f);
            Box(ledger, "台帳の布表紙", Vector3.zero, new Vector3(0.67f, 0.012f, 0.4f), Indigo, "fabric");
            Box(ledger, "台帳の紙束", new Vector3(0f, 0.012f, 0f), new Vector3(0.63f, 0.012f, 0.37f), Paper, "paper");
            Box(ledger, "台帳の綴じ目", new Vector3(0f, 0.02f, 0f), new Vector3(0.014f, 0.003f, 0.36f), Walnut);
            // page takes only -1 and 1. This places seven lines on each half, at x ±0.163 and z
            // from -0.14 to 0.124 in 0.044 steps.
            for (int page = -1; page <= 1; page += 2)
            {
                for (int line = 0; line < 7; line++)
                {
                    Box(
                        ledger,
                        "細い台帳の罫線",
                        new Vector3(page * 0.163f, 0.02f, -0.14f + line * 0.044f),
                        new Vector3(0.26f, 0.002f, 0.0025f),
                        new Color(0.62f, 0.65f, 0.6f)
                    );
                }
            }

            Box(ledger, "書きかけの赤い印", new Vector3(-0.2f, 0.021f, 0.06f), new Vector3(0.06f, 0.002f, 0.045f), Rust);
            Box(ledger, "ページのしおり", new Vector3(0.26f, 0.012f, -0.2f), new Vector3(0.023f, 0.005f, 0.1f), Rust);
            Box(ledger, "台帳に置いたペン", new Vector3(0.16f, 0.026f, 0.025f), new Vector3(0.16f, 0.009f, 0.012f), Ink).transform.localRotation = Quaternion.Euler(0f, -22f, 0f);
            // Transform.Find looks up a direct child by name, so it finds the pen only while that
            // name stays unique among the ledger's children. The tip is a child of the scaled pen,
            // so 0.43 becomes 0.43 × 0.16 = 0.069 along the pen. The 1.02 factors make the tip
            // slightly thicker than the body so that it shows around it.
            Box(ledger.Find("台帳に置いたペン"), "ペン先の金具", new Vector3(0.43f, 0f, 0f), new Vector3(0.12f, 1.02f, 1.02f), Brass, "metal");

            // 届いた書類を重ねる浅い書類トレー。
            var orderTray = Group(desk, "届いた書類のトレー", new Vector3(-0.92f, 1.01f, 0.13f));
            Box(orderTray, "浅い書類トレー", Vector3.zero, new Vector3(0.33f, 0.045f, 0.33f), Walnut, "desk");
            // Each sheet moves 0.005 right, 0.01 up and 0.004 nearer than the one before, so the
            // three read as a loose pile rather than one block.
            for (int i = 0; i < 3; i++)
            {
                Box(orderTray, "重ねた書類", new Vector3(i * 0.005f, 0.029f + i * 0.01f, -i * 0.004f), new Vector3(0.28f, 0.009f, 0.28f), Paper, "paper");
            }

            // 机の手前に置いた湯呑みと茶托。
            var cupGroup = Group(desk, "ひと息の湯呑み", new Vector3(-0.79f, 1.02f, -0.27f));
            Round(cupGroup, "湯呑みの陶器", new Vector3(0, 0.075f, 0f), new Vector3(0.13f, 0.075f, 0.13f), Sage);
            Round(cupGroup, "お茶の表面", new Vector3(0, 0.152f, 0f), new Vector3(0.104f, 0.003f, 0.104f), new Color(0.28f, 0.35f, 0.2f));
            Round(cupGroup, "木の茶托", new Vector3(0, -0.005f, 0f), new Vector3(0.18f, 0.012f, 0.18f), Walnut);

            // 机の奥からこちらを向く事務椅子。
            Chair(t);

            // 奥の収納や掲示は画面の重心から外し、机と帳場の書類動線を妨げない。
            Storage(t, w, d);

            // Enclosure runs after the furniture, so only walls, ceiling, window, lamp and lights
            // end up under the parent that it hides. The floor and furniture stay directly under
            // t. The clock is parented to dynamicRoot, so hiding the enclosure leaves it in view.
            Enclosure(t, w, d, scene);
            // 奥壁に掛け時計を置き、室内の時刻演出として読めるようにする。
            Clock(dynamicRoot, new Vector3(1.78f, 1.54f, d * 0.5f - 0.29f), scene);
        }

        /// <summary>
        /// Builds the chair at z 1.01, on the far side of the desk from Eye at z -1.72. The posts
        /// and backrest sit at local z +0.23, away from the camera, so the seat faces the viewer.
        /// Legs span y 0.22 to 0.70 and the seat spans 0.645 to 0.735.
        /// </summary>
        private static void Chair(Transform p)
        {
            var g = Group(p, "座面と背のある事務椅子", new Vector3(0, 0, 1.01f));
            foreach (float x in new float[] { -0.2f, 0.2f })
            {
                foreach (float z in new float[] { -0.2f, 0.2f })
                {
                    Box(
                        g,
                        "椅子の木脚",
                        new Vector3(x, 0.46f, z),
                        new Vector3(0.055f, 0.48f, 0.055f),
                        Walnut,
                        "desk"
                    );
                }
            }

            Box(
                g,
                "椅子の座面",
                new Vector3(0, 0.69f, 0),
                new Vector3(0.51f, 0.09f, 0.49f),
                Indigo,
                "fabric"
            );
            // 座った人の背を守る支柱と低い背板で、二次元の平面椅子に見えないようにする。
            foreach (float x in new float[] { -0.23f, 0.23f })
            {
                // Posts span y 0.56 to 1.24, overlapping the seat and carrying the backrest, which
                // spans 0.87 to 1.23.
                Box(g, "背の支柱", new Vector3(x, 0.9f, 0.23f), new Vector3(0.055f, 0.68f, 0.055f), Walnut, "desk");
            }

            Box(
                g,
                "椅子の背もたれ",
                new Vector3(0, 1.05f, 0.23f),
                new Vector3(0.47f, 0.36f, 0.055f),
                Indigo,
                "fabric"
            );
        }

        /// <summary>
        /// Places the cabinet, books and plant, then the bulletin wall, duty roster and calendar.
        /// All of them are parented to p rather than to the enclosure, so they remain visible while
        /// the enclosure is hidden. With w = 4 and d = 4 the cabinet centre lands at (-1.4, 0,
        /// 1.36).
        /// </summary>
        private static void Storage(Transform p, float w, float d)
        {
            // 帳場側に棚付き収納を置き、壁を陳列として見せかけずに使われる道具にする。
            var storage = Group(
                p,
                "帳場の木製収納",
                new Vector3(-w * 0.35f, 0, d * 0.34f)
            );
            Box(
                storage,
                "収納の外枠",
                new Vector3(0, 0.76f, 0f),
                new Vector3(0.84f, 1.08f, 0.4f),
                Walnut,
                "desk"
            );
            for (int i = 0; i < 2; i++)
            {
                Box(
                    storage,
                    "棚の奥",
                    new Vector3(0f, 0.47f + i * 0.42f, -0.22f),
                    new Vector3(0.73f, 0.34f, 0.03f),
                    Ink
                );
                // j % 3 cycles the covers through Rust, Indigo, Sage and Rust across the four
                // books on each shelf.
                for (int j = 0; j < 4; j++)
                {
                    var book = Box(
                        storage,
                        "色を揃えた帳簿",
                        new Vector3(-0.27f + j * 0.18f, 0.5f + i * 0.42f, -0.25f),
                        new Vector3(0.13f, 0.31f, 0.24f),
                        j % 3 == 0 ? Rust : (j % 3 == 1 ? Indigo : Sage),
                        "fabric"
                    );
                    // The label is a child of the scaled book, so its local numbers are fractions
                    // of the book. z -0.51 × 0.24 = -0.122, which is 0.002 in front of the book's
                    // 0.12 half-depth. Its size works out to about 0.081 wide by 0.074 tall.
                    Box(
                        book.transform,
                        "背表紙のラベル",
                        new Vector3(0f, 0.1f, -0.51f),
                        new Vector3(0.62f, 0.24f, 0.018f),
                        Paper
                    );
                }
                Box(
                    storage,
                    "収納の棚板",
                    new Vector3(0f, 0.26f + i * 0.43f, -0.02f),
                    new Vector3(0.79f, 0.035f, 0.43f),
                    Oak,
                    "desk"
                );
            }
            Round(
                storage,
                "陶器の植木鉢",
                new Vector3(0.09f, 1.41f, 0),
                new Vector3(0.29f, 0.11f, 0.29f),
                new Color(0.64f, 0.57f, 0.46f)
            );
            // Stem i is tilted by (i × 8 - 15, 0, (i - 2) × 18) degrees, running from (-15, 0,
            // -36) for i = 0 to (17, 0, 36) for i = 4, which fans the stems out of the pot. Leaves
            // spread twice as wide and alternate height, depth and colour with i % 2.
            for (int i = 0; i < 5; i++)
            {
                Box(
                    storage,
                    "観葉植物の茎",
                    new Vector3(0.09f + (i - 2) * 0.035f, 1.62f, 0),
                    new Vector3(0.014f, 0.29f, 0.014f),
                    new Color(0.25f, 0.39f, 0.28f)
                ).transform.localRotation = Quaternion.Euler(
                    i * 8 - 15,
                    0f,
                    (i - 2) * 18
                );
                Box(
                    storage,
                    "観葉植物の葉",
                    new Vector3(0.09f + (i - 2) * 0.072f, 1.71f + (i % 2) * 0.05f, (i % 2) * 0.04f),
                    new Vector3(0.12f, 0.025f, 0.23f),
                    i % 2 == 0 ? Sage : new Color(0.28f, 0.43f, 0.33f)
                ).transform.localRotation = Quaternion.Euler(-15 + i * 12, i * 47, 10);
            }

            // The bulletin wall shares the z of the back wall built in Enclosure, d / 2 - 0.18.
            // Because it is parented to p, it stays in the scene even while that wall is hidden.
            Box(
                p,
                "帳場の掲示壁",
                new Vector3(0.76f, 0.995f, d * 0.5f - 0.18f),
                new Vector3(2.7f, 1.55f, 0.07f),
                Ivory,
                "plaster"
            );
            Box(
                p,
                "掲示壁の上桟",
                new Vector3(0.76f, 1.78f, d * 0.5f - 0.18f),
                new Vector3(2.72f, 0.045f, 0.09f),
                Walnut,
                "desk"
            );
            var board = Group(p, "従業員の勤務表", new Vector3(0.83f, 1.4f, d * 0.5f - 0.28f));
            Box(board, "勤務表の額", Vector3.zero, new Vector3(1.1f, 0.75f, 0.055f), Walnut, "desk");
            Box(
                board,
                "勤務表の紙",
                new Vector3(0, 0, -0.035f),
                new Vector3(1.01f, 0.66f, 0.012f),
                Paper,
                "paper"
            );
            // Five vertical lines from x -0.38 to 0.38 and, below, four horizontal lines from y
            // -0.22 to 0.14 draw the roster grid 0.011 in front of the paper.
            for (int c = 0; c < 5; c++)
            {
                Box(
                    board,
                    "勤務表の細い縦線",
                    new Vector3(-0.38f + c * 0.19f, -0.025f, -0.046f),
                    new Vector3(0.002f, 0.43f, 0.004f),
                    new Color(0.7f, 0.73f, 0.69f)
                );
            }
            for (int r = 0; r < 4; r++)
            {
                Box(
                    board,
                    "勤務表の細い横線",
                    new Vector3(0, -0.22f + r * 0.12f, -0.046f),
                    new Vector3(0.85f, 0.002f, 0.004f),
                    new Color(0.7f, 0.73f, 0.69f)
                );
            }
            // slot % 3 picks the column and slot / 3 the row. Slots 0 to 2 fill the top row at x
            // -0.27, -0.08 and 0.11 with y 0.11, and slot 3 starts the next row at x -0.27, y
            // -0.01. Colours alternate Sage and Rust.
            for (int slot = 0; slot < 4; slot++)
            {
                Box(
                    board,
                    "担当の小札",
                    new Vector3(-0.27f + (slot % 3) * 0.19f, 0.11f - (slot / 3) * 0.12f, -0.055f),
                    new Vector3(0.12f, 0.065f, 0.006f),
                    slot % 2 == 0 ? Sage : Rust
                );
            }
            var calendar = Group(
                p,
                "営業月のカレンダー",
                new Vector3(-0.3f, 1.45f, d * 0.5f - 0.29f)
            );
            Box(
                calendar,
                "カレンダーの台紙",
                Vector3.zero,
                new Vector3(0.43f, 0.55f, 0.025f),
                Rust,
                "paper"
            );
            Box(
                calendar,
                "カレンダーの白い紙",
                new Vector3(0, -0.017f, -0.021f),
                new Vector3(0.39f, 0.47f, 0.015f),
                Paper,
                "paper"
            );
            // i runs from -1 to 1, giving three binding clips at x -0.11, 0 and 0.11 along the top
            // edge of the backing.
            for (int i = -1; i <= 1; i++)
            {
                Box(
                    calendar,
                    "カレンダーの綴じ金具",
                    new Vector3(i * 0.11f, 0.25f, -0.025f),
                    new Vector3(0.017f, 0.045f, 0.025f),
                    Brass,
                    "metal"
                );
            }
        }

        /// <summary>
        /// Builds the walls, ceiling, beams, shoji, lamp and two lights under one parent and stores
        /// that parent in scene.Enclosure. The parent is deactivated as the last step, so
        /// everything added here, lights included, starts inactive.
        /// </summary>
        private static void Enclosure(Transform p, float w, float d, OfficeRoomScene scene)
        {
            // 室内視点でだけ表示する壁、天井、窓、照明を一つの親にまとめる。
            var wall = Group(p, "室内視点用の壁と天井", Vector3.zero);
            scene.Enclosure = wall.gameObject;
            // Walls are 2.4 tall and centred at Floor + 1.2 = 1.42. They span y 0.22 to 2.62,
            // where the ceiling slab is centred.
            float h = 2.4f;
            // s = -1 and 1 build each opposing pair in one pass. Side walls sit at x ±(w / 2 -
            // 0.18) and front and back walls at z ±(d / 2 - 0.18). Skirting sits 0.07 further in.
            // Each side also gets two corner posts, four in all.
            foreach (float s in new float[] { -1f, 1f })
            {
                Box(wall, "室内の漆喰壁", new Vector3(
                        s * (w * 0.5f - 0.18f),
                        Floor + h * 0.5f,
                        0f
                    ), new Vector3(0.1f, h, d - 0.27f), Ivory, "plaster");
                Box(wall, "事務室の前後壁", new Vector3(
                        0f,
                        Floor + h * 0.5f,
                        s * (d * 0.5f - 0.18f)
                    ), new Vector3(w - 0.27f, h, 0.1f), Ivory, "plaster");
                // 低い腰木は黒い線ではなく、壁との段差を柔らかく見せる木部。
                Box(wall, "壁の巾木", new Vector3(
                        s * (w * 0.5f - 0.25f),
                        0.31f,
                        0
                    ), new Vector3(0.045f, 0.18f, d - 0.37f), Walnut, "desk");
                Box(wall, "壁の横木", new Vector3(
                        0,
                        0.31f,
                        s * (d * 0.5f - 0.25f)
                    ), new Vector3(w - 0.37f, 0.18f, 0.045f), Walnut, "desk");
                foreach (float z in new float[] { -1f, 1f })
                {
                    Box(wall, "柱の木口", new Vector3(
                            s * (w * 0.5f - 0.26f),
                            Floor + h * 0.5f,
                            z * (d * 0.5f - 0.26f)
                        ), new Vector3(0.085f, h, 0.085f), Walnut, "desk");
                }
            }
            Box(wall, "事務室の天井", new Vector3(0, 2.62f, 0), new Vector3(w - 0.3f, 0.1f, d - 0.3f), Ivory, "plaster");
            for (int i = -1; i <= 1; i++)
            {
                // Beams sit at z = i × (d - 0.5) / 3, which with d = 4 is -1.167, 0 and 1.167.
                // Each is 0.07 below the ceiling centre.
                Box(wall, "天井の細梁", new Vector3(0, 2.55f, i * (d - 0.5f) / 3f), new Vector3(w - 0.39f, 0.1f, 0.07f), Walnut, "desk");
            }

            // 窓は外景ではなく、奥壁に組み込んだ和室らしい障子として読めるようにする。
            float shojiX = -0.91f;
            // shojiZ lies 0.07 inside the back wall's centre line. The paper, bars and sill step
            // further toward -z, so each layer stays in front of the frame.
            float shojiZ = d * 0.5f - 0.25f;
            Box(
                wall,
                "障子の木枠",
                new Vector3(shojiX, 1.8f, shojiZ),
                new Vector3(1.28f, 1.05f, 0.055f),
                Walnut,
                "desk"
            );
            Box(
                wall,
                "和紙を通した窓",
                new Vector3(shojiX, 1.8f, shojiZ - 0.04f),
                new Vector3(1.16f, 0.93f, 0.018f),
                new Color(0.9f, 0.94f, 0.91f),
                "window"
            );
            for (int i = -1; i <= 1; i++)
            {
                Box(
                    wall,
                    "障子の繊細な桟",
                    new Vector3(shojiX + i * 0.29f, 1.8f, shojiZ - 0.058f),
                    new Vector3(0.018f, 0.94f, 0.018f),
                    Oak,
                    "desk"
                );
            }
            foreach (float yy in new float[] { 1.56f, 1.88f })
            {
                Box(
                    wall,
                    "障子の横桟",
                    new Vector3(shojiX, yy, shojiZ - 0.058f),
                    new Vector3(1.16f, 0.018f, 0.018f),
                    Oak,
                    "desk"
                );
            }
            // The sill top at 1.265 sits just under the frame's lower edge at 1.8 - 0.525 = 1.275.
            Box(
                wall,
                "窓の敷居",
                new Vector3(shojiX, 1.24f, shojiZ - 0.07f),
                new Vector3(1.37f, 0.05f, 0.16f),
                Oak,
                "desk"
            );

            // 天井近くに下げる小さな和紙照明。
            var lampGroup = Group(wall, "小さな和紙照明", new Vector3(0.63f, 2.5f, -0.15f));
            Box(
                lampGroup,
                "照明の木枠",
                Vector3.zero,
                new Vector3(0.51f, 0.07f, 0.4f),
                Walnut,
                "desk"
            );
            Box(
                lampGroup,
                "照明の和紙面",
                new Vector3(0, -0.045f, 0),
                new Vector3(0.43f, 0.025f, 0.33f),
                new Color(0.96f, 0.91f, 0.79f),
                "lamp"
            );

            // 障子側から室内へ差す暖色の主光。
            var directLight = Group(wall, "障子の光が室内を回る主光", new Vector3(-1f, 2f, -1f))
                .gameObject.AddComponent<Light>();
            // A directional light ignores its position; only the rotation of 38 and 42 degrees
            // sets the direction the light comes from.
            directLight.type = LightType.Directional;
            directLight.intensity = 1.30f;
            directLight.color = new Color(1f, 0.92f, 0.8f);
            directLight.transform.localRotation = Quaternion.Euler(
                38f,
                42f,
                0f
            );
            directLight.shadows = LightShadows.Soft;
            directLight.shadowStrength = 0.55f;
            directLight.shadowBias = 0.035f;
            directLight.shadowNormalBias = 0.15f;

            var fill = Group(
                wall,
                "机と椅子の補助光",
                new Vector3(-0.65f, 1.95f, -0.65f)
            ).gameObject.AddComponent<Light>();
            // The fill light reaches only 4 units and casts no shadows, so it adds no second set
            // of shadows to the soft ones from the main light.
            fill.type = LightType.Point;
            fill.range = 4f;
            fill.intensity = 0.45f;
            fill.color = new Color(0.9f, 0.94f, 1f);
            fill.shadows = LightShadows.None;

            // 室内視点に入るまで、壁と天井はまとめて隠しておく。
            wall.gameObject.SetActive(false);
        }

        /// <summary>
        /// Builds the clock face, twelve ticks and three hands under p at the given position.
        /// </summary>
        private static void Clock(Transform p, Vector3 at, OfficeRoomScene scene)
        {
            var clock = Group(p, "小さな掛け時計", at);

            // Rotating the cylinder 90 degrees about x turns its axis toward z, so it becomes a
            // disc facing the room. Scale y 0.026 gives a rim 0.052 thick and 0.34 across.
            Round(
                clock,
                "時計の木枠",
                Vector3.zero,
                new Vector3(0.34f, 0.026f, 0.34f),
                Walnut
            ).transform.localRotation = Quaternion.Euler(90, 0, 0);

            Round(
                clock,
                "時計の白い文字盤",
                new Vector3(0, 0, -0.03f),
                new Vector3(0.3f, 0.007f, 0.3f),
                Paper
            ).transform.localRotation = Quaternion.Euler(90, 0, 0);

            // Using Sin for x and Cos for y puts tick 0 at twelve o'clock and moves clockwise.
            // Tick 3 has a = π / 2 and lands at (0.125, 0), and its -90 degree z rotation turns
            // that tick along the radius.
            for (int i = 0; i < 12; i++)
            {
                float a = i * Mathf.PI / 6f,
                    rr = 0.125f;
                Box(
                    clock,
                    "時計の目盛",
                    new Vector3(Mathf.Sin(a) * rr, Mathf.Cos(a) * rr, -0.041f),
                    new Vector3(0.009f, 0.023f, 0.006f),
                    Ink
                ).transform.localRotation = Quaternion.Euler(0, 0, -i * 30);
            }

            // 秒針だけは軸ごと場面側へ渡して回す。
            var seconds = Group(clock, "秒針の軸", new Vector3(0, 0, -0.053f));
            // The hand is offset 0.048 up from its pivot group and spans -0.0105 to 0.1065.
            // Rotating the group therefore turns it about a point near its tail. Only this pivot
            // is stored in the scene; the hour and minute hands below keep fixed angles of 55 and
            // -40 degrees.
            Box(
                seconds,
                "細い秒針",
                new Vector3(0, 0.048f, 0),
                new Vector3(0.004f, 0.117f, 0.006f),
                Rust
            );
            scene.SecondHand = seconds;

            Box(
                clock,
                "時計の短針",
                new Vector3(-0.034f, 0.024f, -0.049f),
                new Vector3(0.012f, 0.105f, 0.006f),
                Ink
            ).transform.localRotation = Quaternion.Euler(0, 0, 55);
            Box(
                clock,
                "時計の長針",
                new Vector3(0.042f, 0.047f, -0.05f),
                new Vector3(0.008f, 0.13f, 0.006f),
                Ink
            ).transform.localRotation = Quaternion.Euler(0, 0, -40);
        }

        // 室内カメラの視線の振り幅、視点、注視点。
        public static readonly Vector2 LookLimit = new Vector2(
            18,
            8f
        );
        /// <summary>
        /// Eye sits 1.72 in front of the origin and looks toward Focus at z 0.9, across the desk at
        /// z 0.12 toward the chair at z 1.01.
        /// </summary>
        public static readonly Vector3 Eye = new Vector3(
            -0.06f,
            1.51f,
            -1.72f
        );
        public static readonly Vector3 Focus = new Vector3(
            -0.04f,
            1.47f,
            0.9f
        );
        /// <summary>
        /// Static readonly fields are initialised before any static method of the class runs. The
        /// builders above can therefore use these colours even though they are declared last.
        /// </summary>
        static readonly Color Walnut = new Color(0.43f, 0.29f, 0.2f),
            Oak = new Color(0.66f, 0.49f, 0.32f),
            Ivory = new Color(0.88f, 0.86f, 0.79f),
            Ink = new Color(0.2f, 0.27f, 0.28f),
            Indigo = new Color(0.24f, 0.35f, 0.4f);
        static readonly Color Sage = new Color(0.43f, 0.53f, 0.43f),
            Rust = new Color(0.63f, 0.37f, 0.29f),
            Paper = new Color(0.96f, 0.94f, 0.87f),
            Brass = new Color(0.64f, 0.53f, 0.32f);
    }
}
