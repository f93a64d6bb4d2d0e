/*
 * Builds the lighting, labels and animated parts of a first-floor office room, and keeps a
 * reference-counted cache of generated materials, textures and a re-UV'd cube mesh for it. Each
 * room takes one lease on the cache in Initialize and gives it back in OnDestroy, and the last
 * release destroys every cached asset. Enter swaps the global render settings for an indoor setup
 * and turns off outside directional lights. Exit puts them back. Tick drives the computer and the
 * clock hand, and refreshes the wall labels from the save data twice a second.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace DralaRo
{
    // Shared materials for the first-floor room. Textures are tiny deterministic generated arrays,
    // so the room has noticeable surface variation without shipping image assets.
    internal static class OfficeRoomMaterials
    {
        /// <summary>
        /// Materials are keyed by RGB hex plus finish name, so two colors that differ only in alpha
        /// share one material.
        /// </summary>
        static readonly Dictionary<string, Material> mats = new Dictionary<string, Material>();
        static readonly Dictionary<string, Texture2D> maps = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Number of rooms holding the cache; assets live while this is above zero.
        /// </summary>
        static int leases;
        static Mesh shape;

        public static void Retain() { leases++; }

        public static void Release()
        {
            // The reset to zero keeps an extra unmatched Release from leaving a negative count
            // that a later Retain would not lift above zero.
            if (--leases > 0) return;
            leases = 0;
            foreach (var item in mats.Values) Object.Destroy(item);
            foreach (var map in maps.Values) Object.Destroy(map);
            mats.Clear(); maps.Clear();
            if (shape != null) Object.Destroy(shape);
            shape = null;
        }

        // Unity's default cube has four non-overlapping UV islands. Without this remap the chamfered
        // boards would all sample the whole image around shared corner vertices, producing pinched or
        // mirrored seams. Every vertex belongs to the dominant face it participates in, then UVs are
        // generated from that face's two tangent coordinates.
        public static Mesh Shape(Mesh template)
        {
            // The first template passed in is the one cloned and cached; later calls return it
            // whatever template they pass.
            if (shape != null) return shape;
            shape = Object.Instantiate(template);
            shape.name = "事務室のUV付き面取り";
            var vertices = shape.vertices;
            var normals = shape.normals;
            var uv = new Vector2[vertices.Length];
            for (var i = 0; i < uv.Length; i++)
            {
                var n = normals[i]; var v = vertices[i];
                // The axis with the largest normal component picks the face. Y wins ties, and an
                // x/z tie falls to the (x, y) branch. Adding 0.5 moves the cube's -0.5..0.5 local
                // coordinates into 0..1, so each face samples the whole texture once.
                uv[i] = Mathf.Abs(n.y) >= Mathf.Abs(n.x) && Mathf.Abs(n.y) >= Mathf.Abs(n.z)
                    ? new Vector2(v.x + 0.5f, v.z + 0.5f)
                    : Mathf.Abs(n.x) > Mathf.Abs(n.z) ? new Vector2(v.z + 0.5f, v.y + 0.5f) : new Vector2(v.x + 0.5f, v.y + 0.5f);
            }
            shape.uv = uv;
            // Tangents are derived from the UVs, so they must be rebuilt after the new UVs are
            // assigned for normal-mapped lighting to line up.
            shape.RecalculateTangents();
            return shape;
        }

        static Texture2D Map(string kind)
        {
            if (maps.TryGetValue(kind, out var existing)) return existing;
            // Wood gets 256 pixels so its fiber bands stay smooth; the other kinds use 128.
            var size = kind == "wood" ? 256 : 128;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { name = "Office " + kind };
            tex.wrapMode = TextureWrapMode.Repeat; tex.filterMode = FilterMode.Bilinear; tex.hideFlags = HideFlags.DontSave;
            var pixels = new Color[size * size];
            for (var y = 0; y < size; y++)
            for (var x = 0; x < size; x++)
            {
                var u = (float)x / size; var v = (float)y / size;
                // Fixed Perlin offsets with no random seed produce the same texture on every run.
                var noise = Mathf.PerlinNoise(u * 31f + 3f, v * 27f + 11f);
                float value;
                if (kind == "wood")
                {
                    var fiber = Mathf.Sin((u * 19f + Mathf.PerlinNoise(u * 3f, v * 2f) * 0.9f) * Mathf.PI * 2f);
                    // Values stay just under white, roughly 0.96 to 0.99, so the map only faintly
                    // modulates the material's base color rather than tinting it.
                    value = 0.97f + 0.012f * fiber + 0.012f * noise;
                }
                else if (kind == "fabric")
                {
                    // A sine of x·π/2 repeats every 4 pixels in each axis, giving a fine woven
                    // grid on top of the noise.
                    value = 0.94f + 0.018f * Mathf.Sin(x * Mathf.PI * 0.5f) + 0.018f * Mathf.Sin(y * Mathf.PI * 0.5f) + noise * 0.02f;
                }
                else
                {
                    value = 0.96f + noise * 0.035f;
                }
                pixels[y * size + x] = new Color(value, value, value, 1f);
            }
            // Apply with makeNoLongerReadable true drops the CPU pixel copy after upload, so the
            // texture cannot be edited with SetPixels afterwards.
            tex.SetPixels(pixels); tex.Apply(false, true); maps[kind] = tex;
            return tex;
        }

        public static Material Get(Color color, string finish)
        {
            var key = ColorUtility.ToHtmlStringRGB(color) + finish;
            if (mats.TryGetValue(key, out var material)) return material;
            material = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Office " + key, hideFlags = HideFlags.DontSave };
            material.SetColor("_BaseColor", color);
            // Metal is shiniest at 0.34, ceramic 0.27, and every other finish shares a matte 0.1.
            material.SetFloat("_Smoothness", finish == "metal" ? 0.34f : finish == "ceramic" ? 0.27f : 0.1f);
            var mapKind = finish == "floor" || finish == "desk" ? "wood" : finish == "fabric" ? "fabric" : "paper";
            material.SetTexture("_BaseMap", Map(mapKind));
            // Floor boards stretch along one axis and repeat along the other; all other finishes
            // map the texture once per UV unit.
            material.SetTextureScale("_BaseMap", finish == "floor" ? new Vector2(0.55f, 2f) : Vector2.one);
            mats[key] = material;
            return material;
        }
    }

    public sealed class OfficeRoomScene : MonoBehaviour
    {
        public Transform DynamicRoot;
        public Transform SecondHand;
        public GameObject Enclosure;
        public OfficeComputer Computer;
        public bool Entered => entered;
        /// <summary>
        /// Remembers each outside directional light that Enter turned off and whether it was on, so
        /// Exit can restore the exact prior state.
        /// </summary>
        private readonly Dictionary<Light, bool> outsideLights = new Dictionary<Light, bool>();
        bool leased, entered;
        float clock;
        float ambientIntensity, reflectionIntensity;
        AmbientMode ambientMode;
        Color ambient;
        TextMeshPro month, year, roster, innName;
        StudyGame game;
        float labelTimer;

        public void Initialize()
        {
            // Guards against taking a second lease, which would keep the shared cache alive after
            // this room is destroyed.
            if (leased) return;
            OfficeRoomMaterials.Retain(); leased = true;
        }

        public bool Animated(Transform item)
        {
            // True when the transform sits under the dynamic root, which holds the labels and
            // clock hand, or under the computer.
            return DynamicRoot != null && item.IsChildOf(DynamicRoot)
                || Computer != null && item.IsChildOf(Computer.transform);
        }

        TextMeshPro Label(string name, string text, Vector3 position, Vector2 size, float fontSize,
            TextAlignmentOptions alignment, TMP_FontAsset font)
        {
            var go = new GameObject(name); go.transform.SetParent(DynamicRoot, false);
            go.transform.localPosition = position;
            var label = go.AddComponent<TextMeshPro>();
            label.font = font;
            // Using the font asset's own material keeps all labels on one shared material instead
            // of per-label instances.
            label.fontSharedMaterial = font.material;
            label.text = text; label.fontSize = fontSize; label.alignment = alignment;
            label.color = new Color(0.23f, 0.30f, 0.31f); label.richText = false; label.raycastTarget = false;
            label.textWrappingMode = TextWrappingModes.Normal; label.rectTransform.sizeDelta = size;
            // Auto-sizing lets text shrink to 65% of the requested size before truncation clips
            // it.
            label.enableAutoSizing = true; label.fontSizeMin = fontSize * 0.65f; label.fontSizeMax = fontSize;
            label.overflowMode = TextOverflowModes.Truncate;
            label.GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;
            return label;
        }

        void UpdateLabels(StudyGame game)
        {
            var font = Resources.Load<TMP_FontAsset>("InnMaruUiFont") ?? game.Font;
            // Needs an InnInteriorRoot on the same object; its depth places the front wall, and
            // the labels sit slightly in front of that wall's inner face.
            var depth = GetComponent<InnInteriorRoot>().depth;
            var frontZ = depth * 0.5f - 0.31f;
            // The four labels are created together on the first refresh and only have their text
            // rewritten afterwards.
            if (month == null)
            {
                month = Label("今月のカレンダー", "", new Vector3(-0.30f, 1.40f, frontZ - 0.025f),
                    new Vector2(0.34f, 0.22f), 1.25f, TextAlignmentOptions.Center, font);
                year = Label("カレンダーの見出し", "", new Vector3(-0.30f, 1.61f, frontZ - 0.025f),
                    new Vector2(0.36f, 0.12f), 0.36f, TextAlignmentOptions.Center, font);
                roster = Label("在籍者の勤務集計", "", new Vector3(0.83f, 1.48f, frontZ - 0.045f),
                    new Vector2(0.91f, 0.47f), 0.55f, TextAlignmentOptions.TopLeft, font);
                innName = Label("宿の銘板", "", new Vector3(-0.43f, 0.835f, -0.275f),
                    new Vector2(0.55f, 0.13f), 0.43f, TextAlignmentOptions.Center, font);
            }
            month.text = StudyRules.CalendarMonth(game.Save.month) + "月";
            // Month is a running count from zero, so 0–11 read as year 1 and 14 as year 2; the sum
            // is computed before the string is appended.
            year.text = game.Save.month / 12 + 1 + "年目";
            roster.text = "勤務表\n" + $"受付 {game.Save.staff.Count(e => e.role == StaffRole.Reception)}　" +
                $"料理 {game.Save.staff.Count(e => e.role == StaffRole.Cooking)}\n清掃 {game.Save.staff.Count(e => e.role == StaffRole.Cleaning)}　給仕 {game.Save.staff.Count(e => e.role == StaffRole.Service)}";
            // An empty or blank saved name falls back to a default inn name.
            innName.text = string.IsNullOrWhiteSpace(game.Save.innName) ? "山あいの宿" : game.Save.innName;
        }

        public void Enter(StudyGame game)
        {
            // Labels refresh on every call, but the render-settings swap below happens only on the
            // first entry until Exit.
            this.game = game; UpdateLabels(game);
            if (entered) return;
            entered = true;
            ambientMode = RenderSettings.ambientMode; ambient = RenderSettings.ambientLight;
            ambientIntensity = RenderSettings.ambientIntensity; reflectionIntensity = RenderSettings.reflectionIntensity;
            foreach (var light in Object.FindObjectsByType<Light>())
            {
                // Only directional lights outside this room are switched off; the room's own
                // lights stay as they are.
                if (light.type != LightType.Directional || light.transform.IsChildOf(transform)) continue;
                outsideLights[light] = light.enabled; light.enabled = false;
            }
            // Directional sun off, no sky: the wall away from the lamp would read pitch-black without
            // un-directional fill. Flat ambient supplies it.
            RenderSettings.ambientMode = AmbientMode.Flat;
            RenderSettings.ambientLight = new Color(0.43f, 0.42f, 0.38f);
            RenderSettings.ambientIntensity = 1f; RenderSettings.reflectionIntensity = 0.3f;
        }

        public void Tick(float dt)
        {
            if (Computer != null) Computer.Tick(dt);
            clock += dt;
            // Six degrees per second turns the hand once every 60 seconds; the negative angle sets
            // its direction about the local z axis.
            if (SecondHand != null) SecondHand.localRotation = Quaternion.Euler(0, 0, -clock * 6f);
            labelTimer += dt;
            // Labels refresh at most about twice a second, and only after Enter has supplied a
            // game.
            if (labelTimer > 0.5f && game != null) { labelTimer = 0; UpdateLabels(game); }
        }

        public void Exit()
        {
            // The computer is closed even when the room was never entered.
            if (Computer != null) Computer.SetOpen(false, true);
            if (!entered) return;
            entered = false;
            // Lights destroyed while inside compare equal to null and are skipped.
            foreach (var pair in outsideLights) if (pair.Key != null) pair.Key.enabled = pair.Value;
            outsideLights.Clear();
            RenderSettings.ambientMode = ambientMode; RenderSettings.ambientLight = ambient;
            RenderSettings.ambientIntensity = ambientIntensity; RenderSettings.reflectionIntensity = reflectionIntensity;
        }

        /// <summary>
        /// Exit runs first so the global lighting is restored even if the room is destroyed while
        /// occupied.
        /// </summary>
        void OnDestroy() { Exit(); if (leased) OfficeRoomMaterials.Release(); }
    }
}
