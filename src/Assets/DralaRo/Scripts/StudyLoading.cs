/*
 * Keeps one persistent screen-space overlay that hides the scene while a coroutine or action runs,
 * and publishes that run's timing in static properties. Ensure builds the overlay lazily on a
 * DontDestroyOnLoad object, and Bootstrap does so before the first scene loads. Run starts one
 * operation at a time: it locks UI navigation and shows the overlay either at once or, via Update,
 * after 0.12 seconds. Execute then steps nested enumerators, holds the overlay for at least
 * MinimumVisibleSeconds on success, and records stages, frames, seconds and the longest step.
 * ShowFailure turns the same overlay into an error screen with an exit button, and
 * StudyLoadingDots draws the animated dots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace DralaRo
{
    /// <summary>Persistent loading overlay, shown after a short delay unless requested immediately.</summary>
    public sealed class StudyLoading : MonoBehaviour
    {
        /// <summary>
        /// Seconds the overlay stays up after a successful run, counted from when it became visible
        /// rather than from when the run began.
        /// </summary>
        public const float MinimumVisibleSeconds = 3;
        static StudyLoading instance;
        Canvas canvas;
        CanvasGroup group;
        RectTransform dotsRect;
        Text fallback;
        TextMeshProUGUI heading;
        TextMeshProUGUI detail;
        StudyLoadingDots dots;
        /// <summary>
        /// When true, the heading shows the title and the detail line is visible; only ShowFailure
        /// sets it and Run clears it.
        /// </summary>
        bool failureView;
        string title, status;
        bool active, visible;
        /// <summary>
        /// began and beganFrame mark the start of Run, visibleBegan marks when the overlay
        /// appeared, and maxStep is the longest single MoveNext in seconds.
        /// </summary>
        float began, visibleBegan, maxStep;
        int beganFrame;
        public static bool Active => instance != null && instance.active;
        public static bool Visible => instance != null && instance.visible;
        public static string Status => instance != null ? instance.status : "";
        public static string[] LastStages { get; private set; } = Array.Empty<string>();
        /// <summary>
        /// Counts frames in Update while the overlay is visible during the current run; Run resets
        /// it.
        /// </summary>
        public static int PresentedFrames { get; private set; }
        public static int LastFrames { get; private set; }
        public static double LastSeconds { get; private set; }
        public static double LastMaxStepMilliseconds { get; private set; }
        public static string LastError { get; private set; }
        public static int CurrentStory => -1;
        public static int StoryPresentationCount { get; private set; }

        readonly List<string> stages = new List<string>();

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            instance = null;
            StoryPresentationCount = LastFrames = PresentedFrames = 0;
            LastSeconds = LastMaxStepMilliseconds = 0;
            LastStages = Array.Empty<string>();
            LastError = null;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Bootstrap()
        {
            Ensure();
        }

        /// <summary>
        /// Creates the host object, component and hidden canvas once. Every public entry point goes
        /// through here, so the overlay exists even when called before Bootstrap.
        /// </summary>
        static StudyLoading Ensure()
        {
            if (instance != null) return instance;
            var host = new GameObject("共通ロード画面");
            instance = host.AddComponent<StudyLoading>();
            DontDestroyOnLoad(host);
            instance.Create();
            return instance;
        }

        /// <summary>
        /// min and max are the anchors; a and b become offsetMin and offsetMax in canvas units.
        /// </summary>
        static RectTransform Rect(string name, Transform parent, Vector2 min, Vector2 max,
            Vector2 a, Vector2 b)
        {
            var rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.anchorMin = min;
            rect.anchorMax = max;
            rect.offsetMin = a;
            rect.offsetMax = b;
            return rect;
        }

        void Create()
        {
            canvas = new GameObject("LoadingCanvas", typeof(RectTransform), typeof(Canvas),
                typeof(CanvasScaler), typeof(GraphicRaycaster)).GetComponent<Canvas>();
            canvas.transform.SetParent(transform, false);
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A sorting order of 30000 places this overlay above overlay canvases with lower
            // orders.
            canvas.sortingOrder = 30000;
            var scaler = canvas.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1440, 900);
            // Expand mode with a 1440x900 reference keeps the whole layout inside the screen at
            // any aspect ratio.
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            // The group's alpha keeps a delayed run invisible, and blocksRaycasts stops clicks
            // from reaching the scene underneath.
            group = canvas.gameObject.AddComponent<CanvasGroup>();
            var paper = Rect("Paper", canvas.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            paper.gameObject.AddComponent<Image>().color = new Color(0.980f, 0.969f, 0.941f);
            dotsRect = Rect("LoadingDots", paper, new Vector2(.5f, .5f), new Vector2(.5f, .5f),
                new Vector2(-14, -96), new Vector2(14, -76));
            dotsRect.gameObject.AddComponent<CanvasRenderer>();
            dots = dotsRect.gameObject.AddComponent<StudyLoadingDots>();
            dots.color = new Color(.40f, .47f, .34f);
            dots.raycastTarget = false;
            // Built-in legacy text is shown until UseFont supplies a TextMeshPro font.
            fallback = Rect("StartingText", paper, new Vector2(.5f, .5f), new Vector2(.5f, .5f),
                new Vector2(-400, -20), new Vector2(400, 20)).gameObject.AddComponent<Text>();
            fallback.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            fallback.fontSize = 23;
            fallback.alignment = TextAnchor.MiddleCenter;
            fallback.color = new Color(.40f, .47f, .34f);
            fallback.raycastTarget = false;
            fallback.text = "LOADING";
            LayoutIndicator();
            // Stays hidden until Run or ShowFailure activates it.
            canvas.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only the first non-null font takes effect: once heading exists, later calls return. The
        /// TextMeshPro labels replace the fallback text, which is hidden.
        /// </summary>
        public static void UseFont(TMP_FontAsset font)
        {
            if (font == null) return;
            var loading = Ensure();
            if (loading.heading != null) return;
            loading.heading = loading.Label("LoadingTitle", font, new Vector2(-400, -20), new Vector2(400, 20), 23);
            loading.detail = loading.Label("LoadingStage", font, new Vector2(-620, -88), new Vector2(620, -33), 19);
            loading.fallback.gameObject.SetActive(false);
            loading.UpdateText();
        }

        TextMeshProUGUI Label(string name, TMP_FontAsset font, Vector2 a, Vector2 b, int size)
        {
            var text = Rect(name, canvas.transform, new Vector2(.5f, .5f), new Vector2(.5f, .5f), a, b)
                .gameObject.AddComponent<TextMeshProUGUI>();
            text.font = font;
            text.fontSize = size;
            text.color = new Color(.23f, .42f, .34f);
            text.alignment = TextAlignmentOptions.Center;
            text.raycastTarget = false;
            // Rich text is off so status strings appear literally; auto-sizing shrinks long text
            // from the given size down to 14.
            text.richText = false;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.enableAutoSizing = true;
            text.fontSizeMin = 14;
            text.fontSizeMax = size;
            return text;
        }

        void UpdateText()
        {
            // Outside failure view the heading shows a fixed loading text and the detail line is
            // hidden; status is still written so it is ready if failure view is turned on.
            if (heading != null) heading.text = failureView ? title : "読み込み中";
            if (detail != null)
            {
                detail.text = status;
                detail.gameObject.SetActive(failureView);
            }
            LayoutIndicator();
        }

        /// <summary>
        /// Sizes the visible label to its text and places the dots just past its right edge. For a
        /// preferred width of 100, the label becomes 106 wide and is centred 19 units left
        /// (spanning -72 to 34), and the dots are centred at 55. In failure view the label stays
        /// centred. Widths are clamped to 20..1000.
        /// </summary>
        void LayoutIndicator()
        {
            float width = heading != null ? heading.preferredWidth : fallback.preferredWidth;
            width = Mathf.Clamp(width, 20, 1000);
            RectTransform label = heading != null ? heading.rectTransform : fallback.rectTransform;
            label.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width + 6f);
            label.anchoredPosition = new Vector2(failureView ? 0 : -19f, 0);
            dotsRect.anchoredPosition = new Vector2(width * .5f + 5f, -4);
        }

        void ShowOverlay()
        {
            // Idempotent within a run: visibleBegan is set only on the first call, and the
            // minimum-visible wait measures from that point.
            if (visible) return;
            visible = true;
            visibleBegan = Time.realtimeSinceStartup;
            group.alpha = 1;
            UpdateText();
        }

        public static void Report(string text)
        {
            var loading = Ensure();
            loading.status = text;
            // Status always updates, but a stage is appended only when it differs from the last
            // one, so repeated reports of the same text leave a single entry.
            if (loading.stages.Count == 0 || loading.stages[loading.stages.Count - 1] != text)
                loading.stages.Add(text);
            loading.UpdateText();
        }

        /// <summary>
        /// Returns false, without queueing, while a run is active. Unless immediate, the overlay
        /// starts at alpha 0 and Update reveals it after 0.12 seconds; note that Run defaults to
        /// immediate while RunAction does not.
        /// </summary>
        public static bool Run(string label, Func<IEnumerator> operation,
            Action<Exception> failed = null, bool immediate = true)
        {
            var loading = Ensure();
            if (loading.active) return false;
            loading.active = true;
            loading.visible = false;
            loading.failureView = false;
            loading.dots.gameObject.SetActive(true);
            loading.began = Time.realtimeSinceStartup;
            loading.maxStep = 0;
            loading.beganFrame = Time.frameCount;
            PresentedFrames = 0;
            LastError = null;
            loading.stages.Clear();
            loading.title = label;
            loading.status = "";
            loading.group.alpha = 0;
            if (immediate) loading.ShowOverlay();
            loading.UpdateText();
            loading.canvas.gameObject.SetActive(true);
            loading.group.blocksRaycasts = true;
            loading.LockInput();
            loading.StartCoroutine(loading.Execute(operation, failed));
            return true;
        }
        public static bool RunAction(string label, Action action, Action<Exception> failed = null,
            bool immediate = false)
        {
            // Wraps the action as a one-step coroutine, so it runs after Execute's first frame
            // and, on success, still holds the overlay for the minimum time.
            return Run(label, () => ActionRoutine(action), failed, immediate);
        }

        /// <summary>
        /// Switches the overlay into a failure screen and adds an Exit button that quits. If no
        /// EventSystem exists, one is created with default input actions so the button can be
        /// clicked.
        /// </summary>
        public static void ShowFailure(string message)
        {
            var loading = Ensure();
            loading.failureView = true;
            loading.title = "起動できませんでした";
            loading.status = message;
            loading.fallback.text = "INITIALIZATION FAILED";
            loading.dots.gameObject.SetActive(false);
            loading.UpdateText();
            loading.canvas.gameObject.SetActive(true);
            loading.group.alpha = 1;
            loading.group.blocksRaycasts = true;
            if (EventSystem.current == null)
                new GameObject("LoadingErrorEvents", typeof(EventSystem), typeof(InputSystemUIInputModule))
                    .GetComponent<InputSystemUIInputModule>().AssignDefaultActions();
            RectTransform button = Rect("ExitAfterLoadingFailure", loading.canvas.transform,
                new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(-100, -250), new Vector2(100, -197));
            button.gameObject.AddComponent<Image>().color = new Color(.23f, .42f, .34f);
            var selectable = button.gameObject.AddComponent<Button>();
            var label = Rect("ExitLabel", button, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero)
                .gameObject.AddComponent<Text>();
            label.font = loading.fallback.font;
            label.text = "EXIT";
            label.fontSize = 22;
            label.alignment = TextAnchor.MiddleCenter;
            label.color = Color.white;
            label.raycastTarget = false;
            selectable.onClick.AddListener(() => Application.Quit());
        }

        static IEnumerator ActionRoutine(Action action) { action(); yield break; }

        /// <summary>
        /// Steps the operation through a stack so nested IEnumerators run inline. An exception at
        /// any depth ends the loop and is reported rather than stopping the coroutine.
        /// </summary>
        IEnumerator Execute(Func<IEnumerator> operation, Action<Exception> failed)
        {
            yield return null; // Guarantee a rendered loading frame before work.
            Stack<IEnumerator> routines = new Stack<IEnumerator>();
            Exception error = null;
            try { routines.Push(operation()); }
            catch (Exception exception) { error = exception; }
            while (error == null && routines.Count > 0)
            {
                object yielded = null;
                bool more = false;
                float step = Time.realtimeSinceStartup;
                try
                {
                    more = routines.Peek().MoveNext();
                    if (more) yielded = routines.Peek().Current;
                }
                catch (Exception exception) { error = exception; break; }
                // maxStep measures only synchronous work inside one MoveNext, not time spent
                // waiting across frames.
                maxStep = Mathf.Max(maxStep, Time.realtimeSinceStartup - step);
                // Finished enumerators are disposed as they are popped.
                if (!more)
                {
                    (routines.Pop() as IDisposable)?.Dispose();
                    continue;
                }
                if (yielded is IEnumerator nested) routines.Push(nested);
                else yield return yielded;
            }
            // After an error, enumerators still on the stack are disposed from the innermost
            // outward, which runs their pending finally blocks; the first error is the one kept.
            while (routines.Count > 0)
            {
                try { (routines.Pop() as IDisposable)?.Dispose(); }
                catch (Exception exception) { if (error == null) error = exception; }
            }
            // On success the overlay is shown if it never appeared, then held until three seconds
            // after it became visible. For example, an action that takes 0.05 seconds with
            // immediate false never reached the 0.12 second reveal, so the overlay appears now and
            // the run lasts a little over 3 seconds. Failures skip this hold.
            if (error == null)
            {
                ShowOverlay();
                while (Time.realtimeSinceStartup - visibleBegan < MinimumVisibleSeconds) yield return null;
            }
            // These results are published after the hold, so LastSeconds and LastFrames include
            // the minimum-visible time.
            LastSeconds = Time.realtimeSinceStartup - began;
            LastMaxStepMilliseconds = maxStep * 1000;
            LastFrames = Time.frameCount - beganFrame;
            LastStages = stages.ToArray();
            LastError = error?.Message;
            active = visible = false;
            canvas.gameObject.SetActive(false);
            UnlockInput();
            // The callback runs after the overlay is hidden and input is unlocked, so it can start
            // another run or show the failure screen.
            if (error != null)
            {
                if (failed != null) failed(error);
                else Debug.LogException(error);
            }
        }

        EventSystem lockedEvents;
        bool previousNavigation;

        void LockInput()
        {
            // If the current EventSystem has changed, the one locked earlier gets its previous
            // navigation setting back before the new one is locked.
            if (EventSystem.current == null || lockedEvents == EventSystem.current) return;
            UnlockInput();
            lockedEvents = EventSystem.current;
            previousNavigation = lockedEvents.sendNavigationEvents;
            lockedEvents.sendNavigationEvents = false;
        }

        void UnlockInput()
        {
            if (lockedEvents != null) lockedEvents.sendNavigationEvents = previousNavigation;
            lockedEvents = null;
        }

        void Update()
        {
            if (!active) return;
            // Locking again each frame also covers an EventSystem created during the run.
            LockInput();
            float elapsed = Time.realtimeSinceStartup - began;
            // The overlay appears once 0.12 seconds have passed; until then frames are not counted
            // and the dots do not animate.
            if (!visible && elapsed >= .12f) ShowOverlay();
            if (!visible) return;
            PresentedFrames++;
            // Unscaled time keeps the dots moving even when timeScale is zero.
            dots.phase = Time.unscaledTime;
            dots.SetVerticesDirty();
        }

        void OnDestroy()
        {
            UnlockInput();
            // Clears the static only for its own instance, so the next Ensure builds a fresh
            // overlay.
            if (instance == this) instance = null;
        }
    }

    /// <summary>
    /// Draws three dots as triangle fans inside the rect; StudyLoading sets phase on every visible
    /// frame and marks the vertices dirty so they redraw.
    /// </summary>
    public sealed class StudyLoadingDots : MaskableGraphic
    {
        public float phase;

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect bounds = rectTransform.rect;
            // A staggered three-dot bounce, not a continuously spinning wheel.
            for (int i = 0; i < 3; i++)
            {
                // One cycle lasts 1.4 seconds, and each dot lags the previous one by 0.1142857 of
                // a cycle, which is 0.16 seconds. A dot bounces during the first 42 percent of its
                // cycle, about 0.59 seconds, then rests.
                float local = Mathf.Repeat(phase / 1.4f - i * .1142857f, 1);
                float alpha = local < .42f ? Mathf.Sin(local / .42f * Mathf.PI) : 0;
                // Squaring the sine softens the start and end of the bounce. The result scales
                // opacity between 0.5 and 1 of the colour's alpha, and lifts the dot by up to 5
                // units.
                alpha *= alpha;
                Color color = this.color;
                color.a *= .5f + .5f * alpha;
                // Dots are spaced 9 units apart, starting 5 units in from the left edge, each with
                // a radius of 3.
                Vector2 center = new Vector2(bounds.xMin + 5 + i * 9, 5 * alpha);
                int start = vh.currentVertCount;
                vh.AddVert(center, color, Vector2.zero);
                // The 25 rim vertices repeat the first angle at the end to close the circle; each
                // step after the first adds one triangle from the centre, 24 in all.
                for (int step = 0; step <= 24; step++)
                {
                    float angle = step * Mathf.PI * 2 / 24;
                    vh.AddVert(center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * 3, color, Vector2.zero);
                    if (step > 0) vh.AddTriangle(start, start + step, start + step + 1);
                }
            }
        }
    }
}
