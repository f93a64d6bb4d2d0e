/*
 * Stores player settings in PlayerPrefs, defines serializable prologue story data, draws two
 * procedural UI meshes (a line sketch and a dark vertical fade), and shows a race result on a
 * separate racecourse rendered into a RenderTexture. StudyPreferences getters read and clamp on
 * every access, and every setter saves at once. StudyRacecourseView needs Create to run first,
 * because Play and ShowFinished use the Scene it sets. After Play, Update advances elapsed
 * unscaled time and Pose turns that time into per-horse progress and a floating marker.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo
{
    public static class StudyPreferences
    {
        public const string PanKey = "OnsenInn.Settings.Pan";
        public const string ZoomKey = "OnsenInn.Settings.Zoom";
        public const string InvertKey = "OnsenInn.Settings.InvertZoom";
        public const string PauseKey = "OnsenInn.Settings.PauseUnfocused";
        public const string MotionKey = "OnsenInn.Settings.ReduceUiMotion";
        public const string DisplayKey = "OnsenInn.Settings.Fullscreen";
        public const string WidthKey = "OnsenInn.Settings.Width";
        public const string HeightKey = "OnsenInn.Settings.Height";
        public const string UiSizeKey = "OnsenInn.Settings.UiSize";
        public const string DialogueSizeKey = "OnsenInn.Settings.DialogueSize";
        public const string QualityKey = "OnsenInn.Settings.Quality";
        public const string ShadowsKey = "OnsenInn.Settings.Shadows";
        public const string FpsKey = "OnsenInn.Settings.Fps";
        public const string ContinueBuildKey = "OnsenInn.Settings.ContinueBuild";
        public const string KeepRotationKey = "OnsenInn.Settings.KeepRotation";
        public const string GridKey = "OnsenInn.Settings.Grid";
        public const string QuickMonthKey = "OnsenInn.Settings.QuickMonth";
        /// <summary>
        /// These are the settings ResetStoredSettings deletes as a group, ahead of its own list of
        /// other keys.
        /// </summary>
        public static readonly string[] ExtraKeys = new[] { UiSizeKey, DialogueSizeKey, QualityKey, ShadowsKey, FpsKey, QuickMonthKey, ContinueBuildKey, KeepRotationKey, GridKey };
        /// <summary>
        /// A missing or zero QuickMonth value gives 160 seconds; any nonzero value shortens it to
        /// 32.
        /// </summary>
        public static float BusinessSeconds => PlayerPrefs.GetInt(QuickMonthKey, 0) == 0 ? 160f : 32f;
        /// <summary>
        /// The stored index is clamped to 0..2 so it can index the three-entry table below; the
        /// default 1 gives a scale of 1, and a stored 5 reads as 2, giving 1.1.
        /// </summary>
        public static int UiSize => Mathf.Clamp(PlayerPrefs.GetInt(UiSizeKey, 1), 0, 2);
        public static float UiScale => new[] { .9f, 1f, 1.1f }[UiSize];
        public static int DialogueSize => Mathf.Clamp(PlayerPrefs.GetInt(DialogueSizeKey, 1), 0, 2);
        /// <summary>
        /// With the default index 1 this yields 28 points.
        /// </summary>
        public static int DialoguePoints => new[] { 24, 28, 32 }[DialogueSize];
        public static int GraphicsQuality => Mathf.Clamp(PlayerPrefs.GetInt(QualityKey, 1), 0, 2);
        public static int Shadows => Mathf.Clamp(PlayerPrefs.GetInt(ShadowsKey, 1), 0, 2);
        public static int Fps => Mathf.Clamp(PlayerPrefs.GetInt(FpsKey, 1), 0, 2);
        public static bool ContinueBuilding => PlayerPrefs.GetInt(ContinueBuildKey, 1) != 0;
        public static bool KeepRotation => PlayerPrefs.GetInt(KeepRotationKey, 1) != 0;
        public static bool ShowGrid => PlayerPrefs.GetInt(GridKey, 1) != 0;
        /// <summary>
        /// Values are clamped to 0..2 to match the three-choice getters, whatever the key.
        /// </summary>
        public static void Option(string key, int value) { PlayerPrefs.SetInt(key, Mathf.Clamp(value, 0, 2)); PlayerPrefs.Save(); }

        /// <summary>
        /// Both multipliers default to 1 and are clamped to .5–2 on read, the same range Float
        /// clamps to on write.
        /// </summary>
        public static float Pan => Mathf.Clamp(PlayerPrefs.GetFloat(PanKey, 1), .5f, 2);
        public static float Zoom => Mathf.Clamp(PlayerPrefs.GetFloat(ZoomKey, 1), .5f, 2);
        public static bool InvertZoom => PlayerPrefs.GetInt(InvertKey, 0) != 0;
        public static bool PauseUnfocused => PlayerPrefs.GetInt(PauseKey, 0) != 0;
        public static bool ReduceUiMotion => PlayerPrefs.GetInt(MotionKey, 0) != 0;
        /// <summary>
        /// Every value written through Float is clamped to .5–2, whatever the key.
        /// </summary>
        public static void Float(string key, float value) { PlayerPrefs.SetFloat(key, Mathf.Clamp(value, .5f, 2f)); PlayerPrefs.Save(); }
        public static void Bool(string key, bool value) { PlayerPrefs.SetInt(key, value ? 1 : 0); PlayerPrefs.Save(); }
        /// <summary>
        /// Besides the grouped keys, this deletes title, key-binding and volume keys, saves, then
        /// has StudyKeyBindings reload so bindings reflect the deletion.
        /// </summary>
        internal static void ResetStoredSettings()
        {
            foreach (var key in ExtraKeys) PlayerPrefs.DeleteKey(key);
            foreach (var key in new[] { PanKey, ZoomKey, InvertKey, PauseKey, MotionKey, DisplayKey, WidthKey, HeightKey, "OnsenInn.Title.Backdrop", "OnsenInn.Title.ReducedMotion", "OnsenInn.Keys.v1", "OnsenInn.Settings.BgmVolume", "OnsenInn.Settings.EffectsVolume" })
                PlayerPrefs.DeleteKey(key);
            PlayerPrefs.Save();
            StudyKeyBindings.Reload();
        }

        public static void ApplyDisplay()
        {
            // Nothing changes in the editor or while no display choice has been stored, leaving
            // the current window as it is.
            if (Application.isEditor || !PlayerPrefs.HasKey(DisplayKey)) return;
            // Width defaults to 1440 and is kept between 960 and the monitor's current width; a
            // stored 4000 on a 1920-wide screen becomes 1920.
            int width = Mathf.Clamp(PlayerPrefs.GetInt(WidthKey, 1440), 960, Screen.currentResolution.width);
            int height = Mathf.Clamp(PlayerPrefs.GetInt(HeightKey, 900), 600, Screen.currentResolution.height);
            // A nonzero display flag selects a borderless fullscreen window, otherwise a window.
            Screen.SetResolution(width, height, PlayerPrefs.GetInt(DisplayKey, 0) != 0 ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }
    }
    // ---------------------------------------------------------------- story
    [Serializable]
    public sealed class PrologueStory
    {
        public string id, title, memoTitle, memoPrefix, memoBody, framing;
        public PrologueBeat[] beats;
    }

    [Serializable]
    public sealed class PrologueBeat
    {
        public string id, speaker, text, background, location, layout, child, daughter, cue, left, right, natsukiExpression, kotoneExpression;
        public float holdSeconds;
    }

    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class PrologueSketch : MaskableGraphic
    {
        /// <summary>
        /// The sketch is a fixed set of segments whose coordinates are measured from the rect's
        /// top-left corner, x to the right and y downward.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            void Line(float x1, float y1, float x2, float y2)
            {
                var r = rectTransform.rect;
                // Subtracting from yMax flips y so larger values move down the rect.
                Vector2 a = new Vector2(r.xMin + x1, r.yMax - y1), b = new Vector2(r.xMin + x2, r.yMax - y2);
                // Offsetting 1.2 to each side makes every stroke a 2.4-unit-wide quad.
                Vector2 f = Vector2.Perpendicular((b - a).normalized) * 1.2f;
                // The index is taken before adding vertices so both triangles address this quad's
                // four corners.
                int i = vh.currentVertCount;
                var color = new Color(.29f, .34f, .34f, .9f);
                vh.AddVert(a - f, color, Vector2.zero);
                vh.AddVert(a + f, color, Vector2.zero);
                vh.AddVert(b + f, color, Vector2.zero);
                vh.AddVert(b - f, color, Vector2.zero);
                vh.AddTriangle(i, i + 1, i + 2);
                vh.AddTriangle(i, i + 2, i + 3);
            }
            vh.Clear();
            Line(25, 70, 80, 22);
            Line(80, 22, 199, 29);
            Line(199, 29, 252, 79);
            Line(252, 79, 25, 70);
            Line(46, 74, 45, 136);
            Line(45, 136, 232, 139);
            Line(232, 139, 231, 78);
            Line(121, 138, 124, 93);
            Line(124, 93, 153, 93);
            Line(153, 93, 154, 138);
            // The same four-segment outline is drawn at x 67 and x 184, giving two matching
            // shapes.
            foreach (float x in new[] { 67f, 184f })
            {
                Line(x, 92, x + 25, 94);
                Line(x + 25, 94, x + 24, 115);
                Line(x + 24, 115, x - 1, 115);
                Line(x - 1, 115, x, 92);
            }
            Line(192, 24, 201, 30);
            Line(199, 25, 193, 31);
            Line(179, 19, 220, 40);
            Line(200, 16, 263, 22);
            Line(263, 22, 258, 45);
            Line(258, 45, 204, 42);
            Line(48, 145, 241, 148);
            Line(36, 148, 55, 149);
        }
    }

    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class PrologueGradient : MaskableGraphic
    {
        public bool readingContrast;
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r = rectTransform.rect;
            float peak = readingContrast ? .78f : .7f;
            // Three vertex rows: a transparent top, a middle row 80% of the height down (60% with
            // readingContrast), and the bottom; with height 100 in normal mode the fade runs from
            // clear to alpha .7 over the top 80 units, then stays at .7.
            float[] ys = { r.yMax, r.yMax - r.height * (readingContrast ? .6f : .8f), r.yMin };
            float[] alpha = { 0, peak, peak };
            for (int i = 0; i < 3; i++)
            {
                var color = new Color(0, 0, 0, alpha[i]);
                vh.AddVert(new Vector3(r.xMin, ys[i]), color, Vector2.zero);
                vh.AddVert(new Vector3(r.xMax, ys[i]), color, Vector2.zero);
            }
            // Each band joins two consecutive rows, vertices 0–3 and then 2–5, into two triangles.
            for (int band = 0; band < 2; band++)
            {
                int a = band * 2;
                vh.AddTriangle(a, a + 1, a + 2);
                vh.AddTriangle(a + 1, a + 3, a + 2);
            }
        }
    }

    /// <summary>
    /// Draws an isolated animated 3D racecourse into a RenderTexture shown on
    /// a RawImage, and poses the six horses along a recorded race result.
    /// </summary>
    public sealed class StudyRacecourseView : MonoBehaviour
    {
        public InnRacecourseScene Scene { get; private set; }
        /// <summary>
        /// True once a result has been supplied and playback has stopped.
        /// </summary>
        public bool Complete => receipt != null && !playing;
        public bool Playing => playing;
        public float Elapsed => elapsed;

        GameObject model;
        GameObject cameraObject;
        Camera viewCamera;
        RenderTexture texture;
        /// <summary>
        /// The result being shown; null until Play or ShowFinished, which keeps Update, Skip and
        /// Pose idle.
        /// </summary>
        RaceResult receipt;
        float elapsed;
        bool playing;
        TextMeshPro runnerMarker;

        public void Create(TMP_FontAsset font)
        {
            var definition = StudyRules.Def(BuildingKind.Racecourse);
            var plan = new Building { kind = BuildingKind.Racecourse };
            // The plan carries only the kind; the model is offset backward by half the building's
            // depth in world units, less .09.
            model = InnRacecourseArt.Create(plan, Vector3.back * (definition.h * StudyRules.CellSize * .5f - .09f), font);
            model.name = "観戦用の競馬場";
            // A far, isolated slot keeps the course apart from the normal scene.
            model.transform.position = new Vector3(2200, 0, 2200);
            // Every child, inactive ones included, goes on layer 30, the only layer the viewing
            // camera's culling mask accepts.
            foreach (var item in model.GetComponentsInChildren<Transform>(true)) item.gameObject.layer = 30;
            Scene = model.GetComponent<InnRacecourseScene>();
            // The scene animates itself while idle; Play and ShowFinished switch this off so Pose
            // drives the horses.
            Scene.AutoRun = true;
            // A child with this exact name is hidden if it exists.
            var legacy = model.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == "内馬場の六頭の出走案内板");
            if (legacy != null) legacy.gameObject.SetActive(false);

            cameraObject = new GameObject("競馬の観戦カメラ");
            viewCamera = cameraObject.AddComponent<Camera>();
            viewCamera.orthographic = true;
            // This is a starting value, replaced once the course bounds are measured below.
            viewCamera.orthographicSize = 12.7f;
            viewCamera.nearClipPlane = .1f;
            viewCamera.farClipPlane = 95;
            viewCamera.cullingMask = 1 << 30;
            viewCamera.clearFlags = CameraClearFlags.SolidColor;
            viewCamera.backgroundColor = new Color(.28f, .39f, .31f);
            // Exclude text labels from the orthographic bounds.
            var scenery = model.GetComponentsInChildren<MeshRenderer>().Where(r => r.GetComponent<TMP_Text>() == null).ToArray();
            // The frame starts from the first renderer's bounds and grows to enclose the rest.
            var frame = scenery[0].bounds;
            foreach (var item in scenery.Skip(1)) frame.Encapsulate(item.bounds);
            viewCamera.transform.position = frame.center + new Vector3(13, 24, 25);
            viewCamera.transform.LookAt(frame.center);
            float needed = 0;
            // Each of the eight bounds corners is moved into camera space; since orthographicSize
            // is half the view height, the need is the larger of |y| and |x| divided by 16/9, so a
            // corner at local x 20, y 8 needs 11.25, or 11.925 after the margin.
            foreach (int x in new[] { -1, 1 })
            foreach (int y in new[] { -1, 1 })
            foreach (int z in new[] { -1, 1 })
            {
                var local = viewCamera.transform.InverseTransformPoint(frame.center + Vector3.Scale(frame.extents, new Vector3(x, y, z)));
                needed = Mathf.Max(needed, Mathf.Abs(local.y), Mathf.Abs(local.x) / (16f / 9f));
            }
            // A modest safety margin around the framed course.
            viewCamera.orthographicSize = needed * 1.06f;
            // The marker is parented to the model on layer 30 and stays hidden until Pose first
            // shows it.
            var marker = new GameObject("応援馬と勝馬の目印"); marker.transform.SetParent(model.transform, false); marker.layer = 30;
            runnerMarker = marker.AddComponent<TextMeshPro>();
            runnerMarker.font = font; runnerMarker.fontSize = 7; runnerMarker.alignment = TextAlignmentOptions.Center;
            runnerMarker.color = new Color(.98f, .84f, .34f); runnerMarker.rectTransform.sizeDelta = new Vector2(2.4f, 1.6f);
            runnerMarker.textWrappingMode = TextWrappingModes.NoWrap; marker.SetActive(false);
            // 960×540 matches the 16:9 aspect used when framing the camera.
            texture = new RenderTexture(960, 540, 16, RenderTextureFormat.ARGB32)
            {
                name = "競馬場のライブ観戦",
                antiAliasing = 2,
                filterMode = FilterMode.Bilinear
            };
            texture.Create();
            viewCamera.targetTexture = texture;
            // A RawImage must be on the same object; it shows the texture and ignores pointer
            // hits.
            var display = GetComponent<RawImage>();
            display.texture = texture;
            display.raycastTarget = false;
        }

        public void Play(RaceResult result)
        {
            // Playback restarts from zero and is posed at once, so horses start at the gate on the
            // first frame.
            receipt = result; elapsed = 0; playing = true;
            Scene.AutoRun = false;
            Pose();
        }

        public void ShowFinished(RaceResult result)
        {
            // Elapsed is set .1 s past the slowest finish with playback stopped, so Pose shows
            // every horse finished.
            receipt = result; Scene.AutoRun = false; elapsed = result.finishSeconds.Max() + .1F; playing = false; Pose();
        }

        public void Skip()
        {
            // Does nothing until a result has been supplied.
            if (receipt == null) return;
            elapsed = receipt.finishSeconds.Max() + .1F; playing = false; Pose();
        }

        void Update()
        {
            if (!playing || receipt == null) return;
            // Unscaled time keeps playback moving when the time scale is zero.
            elapsed += Time.unscaledDeltaTime;
            // Playback ends half a second after the slowest finish; Pose still runs on this last
            // frame.
            if (elapsed >= receipt.finishSeconds.Max() + .5F) playing = false;
            Pose();
        }

        void Pose()
        {
            if (receipt == null || Scene == null) return;
            if (runnerMarker != null)
            {
                // The marker follows the horse at index receipt.horse until the winner's finish
                // time, then moves to the winner with a first-place prefix; numbers are shown
                // one-based.
                bool final = elapsed >= receipt.finishSeconds[receipt.winner];
                int focused = final ? receipt.winner : receipt.horse;
                runnerMarker.gameObject.SetActive(true);
                runnerMarker.transform.position = Scene.Horses[focused].position + Vector3.up * 2.4F;
                // Copying the camera's rotation keeps the text facing the view.
                runnerMarker.transform.rotation = viewCamera.transform.rotation;
                runnerMarker.text = final ? $"1着 {focused + 1}\n▼" : $"{focused + 1}\n▼";
            }
            for (int index = 0; index < RacingRules.HorseCount; index++)
            {
                // Each horse advances in proportion to its own finish time; with a 40 s finish and
                // 10 s elapsed, progress is .25.
                float progress = Mathf.Clamp01(elapsed / receipt.finishSeconds[index]);
                // A bounded bob gives each horse distinct motion along its lane.
                float gaitOffset = .035F * Mathf.Sin(progress * Mathf.PI * 2F + index * Mathf.PI / 3) * Mathf.Sin(progress * Mathf.PI);
                // The last argument is true only while this horse is unfinished and playback is
                // running.
                Scene.SetProgress(index, progress + gaitOffset, progress < 1 && playing);
            }
            // Repositioned after SetProgress so the marker tracks where the focused horse moved
            // this frame.
            if (runnerMarker != null) runnerMarker.transform.position = Scene.Horses[elapsed >= receipt.finishSeconds[receipt.winner] ? receipt.winner : receipt.horse].position + Vector3.up * 2.4F;
        }

        void OnEnable() { if (viewCamera != null) viewCamera.enabled = true; if (Scene != null) Scene.enabled = true; }
        void OnDisable() { if (viewCamera != null) viewCamera.enabled = false; if (Scene != null) Scene.enabled = false; }
        void OnDestroy()
        {
            // The texture is detached from the camera before it is released and destroyed.
            if (viewCamera != null) viewCamera.targetTexture = null;
            if (texture != null) { texture.Release(); Destroy(texture); }
            if (model != null) { model.SetActive(false); Destroy(model); }
            if (cameraObject != null) Destroy(cameraObject);
        }
    }
}
