/*
 * Builds the inn's low-poly scenery and figures from Unity primitives, with no imported meshes.
 * Mat keeps one material per name in a static cache, and every part built by Part, Box and Post
 * takes its shared material from it. Part also removes each primitive's collider. FacilityModel
 * lays a common deck, low walls and corner posts, then adds furniture for the given Facility.
 * Person assembles a guest or staff figure from InnPersonArt shapes and small spheres, with the
 * robe colour chosen by id.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MountainInn
{
    public static class InnArt
    {
        /// <summary>
        /// Keyed only by material name, so the first colour passed for a name wins and later calls
        /// with another colour get the cached material.
        /// </summary>
        static readonly Dictionary<string, Material> palette = new Dictionary<string, Material>();

        /// <summary>Shared URP materials, cached by name. A material from Resources is preferred; otherwise a coloured Lit material is created.</summary>
        public static Material Mat(string name, Color color)
        {
            Material m;
            // A Unity null check, so a cached material that has since been destroyed is loaded or
            // created again.
            if (palette.TryGetValue(name, out m) && m) return m;
            // When a Resources material exists, the color argument is ignored.
            m = Resources.Load<Material>("Materials/" + name);
            if (!m)
            {
                Shader shader = Shader.Find("Universal Render Pipeline/Lit");
                // Throws rather than returning a material that has no shader.
                if (!shader) throw new System.Exception("URP Lit shader missing");
                m = new Material(shader) { name = name };
                // _BaseColor and _Smoothness are the URP Lit colour and gloss properties.
                m.SetColor("_BaseColor", color);
                m.SetFloat("_Smoothness", 0.15f);
            }
            palette[name] = m;
            return m;
        }
        public static readonly Color Cedar = new Color(0.32f, 0.19f, 0.12f), Wood = new Color(0.58f, 0.38f, 0.23f);
        public static readonly Color Cream = new Color(0.91f, 0.87f, 0.72f), Tatami = new Color(0.62f, 0.65f, 0.43f);
        public static readonly Color Indigo = new Color(0.15f, 0.27f, 0.32f);

        public static GameObject Part(Transform parent, string name, PrimitiveType type, Vector3 pos, Vector3 scale, string mat, Color color)
        {
            GameObject go = GameObject.CreatePrimitive(type);
            // SetParent with worldPositionStays false makes pos and scale local to the parent, so
            // every model is built in its root's own space.
            go.name = name; go.transform.SetParent(parent, false);
            go.transform.localPosition = pos; go.transform.localScale = scale;
            go.GetComponent<Renderer>().sharedMaterial = Mat(mat, color);
            var col = go.GetComponent<Collider>();
            // Strips the collider so the parts never block clicks or physics. Destroy is deferred
            // and only allowed in play mode, so edit mode uses DestroyImmediate.
            if (Application.isPlaying) Object.Destroy(col); else Object.DestroyImmediate(col);
            return go;
        }

        public static GameObject Box(Transform p, string n, Vector3 pos, Vector3 size, string mat, Color c)
        { return Part(p, n, PrimitiveType.Cube, pos, size, mat, c); }
        /// <summary>
        /// Centres the unit cube at h / 2 so the post stands on y = 0; with the default 1.1 it
        /// spans 0 to 1.1.
        /// </summary>
        static void Post(Transform p, float x, float z, float h = 1.1f)
        { Box(p, "柱", new Vector3(x, h / 2, z), new Vector3(0.11f, h, 0.11f), "Cedar", Cedar); }

        /// <summary>A warm, low-poly interior.  Walls stop below eye height so work and life remain visible.</summary>
        public static GameObject FacilityModel(Facility f)
        {
            // The root is named after the facility and holds every part, so destroying it removes
            // the whole model.
            GameObject root = new GameObject(f.ToString()); Transform r = root.transform;
            // Tatami deck with its traditional pressed edging.
            Box(r, "木枠の床", new Vector3(0f, 0.06f, 0f), new Vector3(3.45f, 0.18f, 3.6f), "Wood", Wood);
            // Sits inside the frame, whose top is at 0.15, and reaches 0.20, just above it.
            Box(r, "畳床", new Vector3(0f, 0.17f, 0f), new Vector3(3.24f, 0.06f, 3.35f), "Tatami", Tatami);
            // Three edging strips at x = -1.06, 0 and 1.06 rest on the tatami surface.
            for (int a = -1; a <= 1; a++) Box(r, "畳縁", new Vector3(a * 1.06f, 0.21f, 0f), new Vector3(0.035f, 0.012f, 3.3f), "Moss", new Color(0.29f, 0.39f, 0.29f));
            // Runs twice, for side -1 and +1, giving front and back walls at z = ±1.73.
            for (int side = -1; side <= 1; side += 2)
            {
                // Centred at 0.46 with height 0.50, so it spans 0.21 to 0.71 and stays below the
                // rail at 0.75.
                Box(r, "腰壁", new Vector3(0f, 0.46f, side * 1.73f), new Vector3(3.42f, 0.50f, 0.08f), "Plaster", Cream);
                Box(r, "横木", new Vector3(0f, 0.75f, side * 1.73f), new Vector3(3.46f, 0.07f, 0.12f), "Cedar", Cedar);
                // Posts at x = ±1.67 mark the four corners of the deck.
                Post(r, -1.67f, side * 1.73f); Post(r, 1.67f, side * 1.73f);
            }
            // The side walls are lower, spanning 0.21 to 0.59.
            for (int side = -1; side <= 1; side += 2) Box(r, "側面腰壁", new Vector3(side * 1.7f, 0.40f, 0f), new Vector3(0.08f, 0.38f, 3.4f), "Plaster", Cream);

            // The facility blocks are separate ifs; a value matching none gets only the bare deck.
            if (f == Facility.Room)
            {
                // Two futon sets at x = -0.67 and +0.67.
                for (int b = -1; b <= 1; b += 2)
                {
                    Box(r, "敷布団", new Vector3(b * 0.67f, 0.25f, 0.15f), new Vector3(0.93f, 0.12f, 1.92f), "Linen", new Color(0.95f, 0.92f, 0.83f));
                    Box(r, "掛布団", new Vector3(b * 0.67f, 0.34f, -0.08f), new Vector3(0.94f, 0.14f, 1.4f), "Quilt", new Color(0.46f, 0.58f, 0.55f));
                    Box(r, "枕", new Vector3(b * 0.67f, 0.37f, 0.88f), new Vector3(0.55f, 0.13f, 0.28f), "Linen", new Color(0.95f, 0.92f, 0.83f));
                    Box(r, "帯の柄", new Vector3(b * 0.67f, 0.415f, -0.5f), new Vector3(0.94f, 0.015f, 0.07f), "Cream", Cream);
                }
                // Tokonoma with a small flower vase.
                Box(r, "床の間", new Vector3(0f, 0.26f, 1.36f), new Vector3(1.0f, 0.12f, 0.35f), "Cedar", Cedar);
                Part(r, "花器", PrimitiveType.Cylinder, new Vector3(0f, 0.46f, 1.36f), new Vector3(0.14f, 0.14f, 0.14f), "Ceramic", new Color(0.8f, 0.74f, 0.58f));
                Part(r, "枝葉", PrimitiveType.Sphere, new Vector3(0.04f, 0.68f, 1.36f), new Vector3(0.4f, 0.28f, 0.25f), "Moss", new Color(0.29f, 0.39f, 0.29f));
            }
            if (f == Facility.Dining)
            {
                Box(r, "食卓", new Vector3(0, 0.66f, 0.1f), new Vector3(1.45f, 0.14f, 2.45f), "Cedar", Cedar);
                // Nested loops over x and z in {-1, 1} give four place settings, one per corner of
                // the table.
                for (int x = -1; x <= 1; x += 2) for (int z = -1; z <= 1; z += 2)
                    {
                        // Cushions sit at x = ±1.12, outside the table's half-width of 0.725,
                        // while trays at x = ±0.37 rest on its top at 0.73.
                        Box(r, "座布団", new Vector3(x * 1.12f, .29f, z * .65f), new Vector3(.55f, .12f, .6f), "Cushion", new Color(.54f, .27f, .19f));
                        Box(r, "お盆", new Vector3(x * .37f, .755f, z * .65f), new Vector3(.55f, .03f, .59f), "Wood", Wood);
                        Part(r, "ご飯茶碗", PrimitiveType.Sphere, new Vector3(x * .40f, .82f, z * .65f), new Vector3(.23f, .11f, .23f), "Linen", new Color(.95f, .92f, .83f));
                        Box(r, "箸", new Vector3(x * .40f, .78f, z * .65f - .19f), new Vector3(.34f, .025f, .035f), "Cedar", Cedar);
                    }
                Box(r, "配膳台", new Vector3(0, .52f, 1.43f), new Vector3(2.5f, .60f, .40f), "Wood", Wood);
            }
            if (f == Facility.Bath)
            {
                // Stone tiling covers the tatami, whose top is at 0.20.
                Box(r, "石張り床", new Vector3(0f, 0.21f, 0f), new Vector3(3.26f, 0.045f, 3.37f), "Stone", new Color(0.51f, 0.54f, 0.51f));
                Box(r, "湯船の底", new Vector3(0.2f, 0.35f, 0.27f), new Vector3(2.35f, 0.25f, 2.1f), "Cedar", Cedar);
                Box(r, "温泉", new Vector3(0.2f, 0.52f, 0.27f), new Vector3(2.13f, 0.12f, 1.85f), "Water", new Color(0.37f, 0.68f, 0.66f));
                // Each of the two passes adds one rim along z and one along x, so four rims
                // surround the water.
                for (int a = -1; a <= 1; a += 2) { Box(r, "湯船の縁", new Vector3(0.2f + a * 1.18f, .56f, .27f), new Vector3(.13f, .30f, 2.22f), "Wood", Wood); Box(r, "湯船の縁", new Vector3(.2f, .56f, .27f + a * 1.06f), new Vector3(2.46f, .30f, .14f), "Wood", Wood); }
                // Two bucket and stool pairs, placed 1.25 apart along z.
                for (int k = 0; k < 2; k++) { Part(r, "桶", PrimitiveType.Cylinder, new Vector3(-1.26f, 0.36f, -.5f + k * 1.25f), new Vector3(.34f, .15f, .34f), "Wood", Wood); Box(r, "腰掛け", new Vector3(-1.26f, 0.33f, -.96f + k * 1.25f), new Vector3(.33f, .25f, .3f), "Wood", Wood); }
                // Three steam puffs step right and upward with i, and each InnSteam gets its index
                // as seed so the puffs differ.
                for (int i = 0; i < 3; i++) Part(r, "湯けむり", PrimitiveType.Sphere, new Vector3(-.55f + i * .7f, .96f + i * .10f, .4f), new Vector3(.25f, .4f, .23f), "Steam", new Color(.73f, .83f, .8f)).AddComponent<InnSteam>().seed = i;
            }
            if (f == Facility.Lounge)
            {
                Box(r, "茶卓", new Vector3(0f, 0.53f, 0f), new Vector3(1.3f, 0.13f, 1.2f), "Wood", Wood);
                Part(r, "急須", PrimitiveType.Sphere, new Vector3(0f, 0.7f, 0f), new Vector3(0.30f, 0.20f, 0.30f), "Ceramic", new Color(.8f, .74f, .58f));
                // Here x itself is the position, so the cushions sit at x = -1 and +1.
                for (int x = -1; x <= 1; x += 2) Box(r, "座布団", new Vector3(x, .27f, 0f), new Vector3(.55f, .1f, .6f), "Quilt", new Color(.46f, .58f, .55f));
                Box(r, "縁側", new Vector3(0, .24f, 1.28f), new Vector3(2.7f, 0.12f, .6f), "Cedar", Cedar);
                Part(r, "植木鉢", PrimitiveType.Cylinder, new Vector3(1.20f, .42f, 1.15f), new Vector3(.35f, .25f, .35f), "Ceramic", new Color(.8f, .74f, .58f));
                Part(r, "緑", PrimitiveType.Sphere, new Vector3(1.2f, .93f, 1.15f), new Vector3(.7f, .8f, .65f), "Moss", new Color(.29f, .39f, .29f));
            }
            return root;
        }

        public static GameObject Person(int id, bool staff = false)
        {
            // Takes a non-negative id, because a negative id % 4 is a negative array index.
            GameObject root = new GameObject(staff ? "従業員" : "宿泊客"); Transform p = root.transform;
            Color[] robeColors = { new Color(.42f, .56f, .63f), new Color(.67f, .43f, .37f), new Color(.53f, .61f, .40f), new Color(.58f, .51f, .65f) };
            // The material name carries the same index as the colour, e.g. id 6 gives colour 2 and
            // "Yukata2". The name-keyed cache therefore keeps one material per robe colour, and
            // all staff share "Staff" in Indigo.
            Color robeColor = staff ? Indigo : robeColors[id % robeColors.Length]; string robeMaterial = staff ? "Staff" : "Yukata" + (id % robeColors.Length);
            Color skin = new Color(.89f, .71f, .53f), ink = new Color(.19f, .16f, .13f);
            InnPersonArt.Part(p, "浴衣", InnPersonArt.Robe, new Vector3(0, .57f, 0), new Vector3(.33f, .32f, .27f), robeMaterial, robeColor);
            InnPersonArt.Part(p, "帯", InnPersonArt.Belt, new Vector3(0, .50f, 0), new Vector3(.34f, .108f, .29f), "Cream", Cream);
            InnPersonArt.Part(p, "帯結び", InnPersonArt.Belt, new Vector3(0, .50f, -.142f), new Vector3(.16f, .103f, .09f), "Cream", Cream);
            InnPersonArt.Part(p, "浴衣の合わせ襟", InnPersonArt.Collar, new Vector3(0, 0, 0), Vector3.one, "GuestCollar", new Color(.95f, .92f, .80f));
            // Head with hair, brow and mouth strokes.
            InnPersonArt.Part(p, "頭", InnPersonArt.Face, new Vector3(0, 1.01f, 0), new Vector3(.30f, .32f, .295f), "Skin", skin);
            InnPersonArt.Part(p, "髪", InnPersonArt.Hair, new Vector3(0, 1.10f, -.009f), new Vector3(.32f, .22f, .31f), "Hair", ink);
            InnPersonArt.Part(p, "眉と口元", InnPersonArt.Features, new Vector3(0, 0, 0), Vector3.one, "GuestFeatures", new Color(.34f, .21f, .18f));
            Part(p, "鼻", PrimitiveType.Sphere, new Vector3(0f, .995f, .139f), new Vector3(.038f, .045f, .036f), "Skin", skin);
            // a = -1 builds the left sleeve, leg, sandal, eye and ear, and a = 1 the right.
            for (int a = -1; a <= 1; a += 2)
            {
                InnPersonArt.Part(p, "袖", InnPersonArt.Sleeve, new Vector3(a * .212f, .59f, 0), new Vector3(.166f, .21f, .19f), robeMaterial, robeColor);
                InnPersonArt.Part(p, a < 0 ? "LeftLeg" : "RightLeg", InnPersonArt.Leg, new Vector3(a * .09f, .18f, 0), new Vector3(.11f, .34f, .13f), robeMaterial, robeColor);
                GameObject sandal = InnPersonArt.Part(p, "草履", InnPersonArt.Sandal, new Vector3(a * .090f, .035f, .045f), new Vector3(.14f, .06f, .24f), "Cedar", Cedar);
                // Parented to the sandal, so its position and scale are fractions of the sandal's
                // size.
                Part(sandal.transform, "足袋", PrimitiveType.Sphere, new Vector3(0, .5f, .015f), new Vector3(.82f, .91f, .76f), "Linen", new Color(.95f, .92f, .83f));
                InnPersonArt.Part(sandal.transform, "鼻緒", InnPersonArt.Thong, new Vector3(0, 0, 0), Vector3.one, "SandalCord", new Color(.34f, .22f, .17f));
                Part(p, "目", PrimitiveType.Sphere, new Vector3(a * 0.063f, 1.024f, 0.129f), new Vector3(0.032f, 0.040f, 0.018f), "GuestInk", new Color(0.16f, 0.115f, 0.105f));
                Part(p, "耳", PrimitiveType.Sphere, new Vector3(a * .143f, 1.008f, .002f), new Vector3(.041f, .069f, .052f), "Skin", skin);
            }
            if (staff)
            {
                InnPersonArt.Part(p, "前掛け", InnPersonArt.Apron, new Vector3(0, .394f, .149f), new Vector3(.29f, .27f, .026f), "Linen", new Color(.95f, .92f, .83f));
                // A rounded hachimaki fold and its knot.
                InnPersonArt.Part(p, "鉢巻", InnPersonArt.Belt, new Vector3(0, 1.08f, -.008f), new Vector3(.335f, .048f, .323f), "Linen", new Color(.95f, .92f, .83f));
                var knot = InnPersonArt.Part(p, "鉢巻の結び目", InnPersonArt.Apron, new Vector3(.102f, 1.055f, -.139f), new Vector3(.072f, .113f, .052f), "Linen", new Color(.95f, .92f, .83f));
                // Tilts the knot so it hangs at the back of the headband.
                knot.transform.localRotation = Quaternion.Euler(-19, 0, 26);
            }
            return root;
        }
    }
}
