/*
 * Plays a scripted sequence of beats on its own overlay canvas, in two forms: the opening
 * prologue, loaded asynchronously by Begin and Prepare, and short story events, loaded
 * synchronously by BeginEvent. Both entry points fill the texture table, call Create to build a
 * 1280×720 stage, publish the instance as Current and apply the first beat; after that, Update
 * drives typing, fades, timed advancing and the pause menu each frame. Each beat passes through
 * ApplyBeat and ApplyPresentation, or their event versions, which pose portraits, the memory slip,
 * inserts, movies and camera effects from the beat's cue and its elapsed seconds. Close ends the
 * run, invokes the finish or cancel callback and keeps GameplayBlocked true until the following
 * frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Video;

namespace DralaRo
{
    /// <summary>
    /// ゲーム冒頭のプロローグと小話イベントの再生。
    /// 立ち絵、地名の札、記憶の紙片、電話メモ、下部の字幕、挿入画像、
    /// ボタン / キー送り、オート進行、スキップ確認。
    /// </summary>
    public sealed class StudyPrologue : MonoBehaviour
    {
        /// <summary>
        /// The single running instance. It is set by the builders once Create succeeds and cleared
        /// by Close, OnDestroy or a failed BeginEvent.
        /// </summary>
        public static StudyPrologue Current { get; private set; }
        public static bool Active => Current != null;
        /// <summary>
        /// シーン切り替えの入力が同じフレームに重ならないよう抑えるための共通機能。
        /// </summary>
        private static int inputFence = -1;
        /// <summary>プロローグ表示中やFence中は、ゲーム本体の入力を止める。</summary>
        public static bool GameplayBlocked => Active || Time.frameCount <= inputFence;
        /// <summary>
        /// Empty until the first beat has been applied and BeatIndex has left -1.
        /// </summary>
        public string BeatId => BeatIndex < 0 ? "" : story.beats[BeatIndex].id;
        public int BeatCount => story?.beats?.Length ?? 0;
        public float BeatAge => age;
        /// <summary>
        /// True while the reveal counter still hides some of the laid-out characters. This depends
        /// on ApplyBeat calling ForceMeshUpdate, so that characterCount matches the current text.
        /// </summary>
        public bool Typing => dialogue.maxVisibleCharacters < dialogue.textInfo.characterCount;
        public bool MenuOpen => pausePanel != null && pausePanel.activeSelf;
        /// <summary>
        /// Input counts only after the first Update has marked the run presented, no fade is
        /// running, and the beat has been shown for more than sceneFade seconds. This drops a press
        /// that lands in the same moment a beat appears.
        /// </summary>
        public bool ReadyForInput => presented && transition <= 0f && age > sceneFade;
        /// <summary>
        /// Resource textures keyed by prologue names, event keys or background names. Every lookup
        /// in the presentation code indexes this table directly, so a missing key throws.
        /// </summary>
        private readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        /// <summary>
        /// The index of the beat on screen. It stays -1 until the first ApplyBeat call.
        /// </summary>
        public int BeatIndex { get; private set; } = -1;
        /// <summary>現在のレイアウト id。</summary>
        public string Layout => layout;
        /// <summary>背景・立ち絵・字幕を載せる Canvas。</summary>
        public UnityEngine.Canvas StoryCanvas { get; private set; }
        /// <summary>台詞。表示は38字/秒で順送りされる。</summary>
        public TextMeshProUGUI Dialogue => dialogue;
        /// <summary>記憶の紙片の本文。</summary>
        public TextMeshProUGUI MemoryText => memoBody;
        /// <summary>記憶の紙片の見出し。</summary>
        public string MemoryTitle => memoHeading.text;
        /// <summary>夏希の立ち絵（小話では左側）。</summary>
        public RawImage Childhood => childhood;
        /// <summary>回想の立ち絵。</summary>
        public RawImage School => school;
        /// <summary>立ち絵を載せるステージ（1280×720 基準、アスペクトはレターボックスで保つ）。</summary>
        public RectTransform Stage => stage;
        /// <summary>琴音の立ち絵（小話では右側）。</summary>
        public RawImage Daughter => daughter;
        /// <summary>背景（cover フィットで敷く）。</summary>
        public RawImage Background => background;
        /// <summary>オート進行中か。</summary>
        public bool AutoMode => autoMode;
        /// <summary>
        /// Typing speed for dialogue. Update adds dt × 38 to the reveal counter, so a 76-character
        /// line is fully shown after two seconds.
        /// </summary>
        private const float CharactersPerSecond = 38f;
        /// <summary>
        /// The duration of a fade to black, and the minimum time a beat is shown before input is
        /// accepted. It is also reused as the length of several small eases.
        /// </summary>
        private const float sceneFade = 0.15f;
        /// <summary>
        /// The duration of the fade back in after a scene change, and the length of several slide
        /// and fade eases.
        /// </summary>
        private const float sceneCut = 0.25f;
        /// <summary>
        /// These two cues run the timed introduction sequence with the memory slip, and Update
        /// advances them automatically after 6.5 seconds.
        /// </summary>
        private static bool Introduction(string cue) => cue == "childhood-intro" || cue == "daughter-intro";
        /// <summary>
        /// In auto mode, a finished line waits 1.3 seconds plus 0.025 seconds for each character
        /// before it advances.
        /// </summary>
        private const float autoReadWait = 1.3f;
        private const float autoReadPerLetter = 0.025f;
        /// <summary>
        /// The short text shown on the memory slip before it expands. During an introduction cue,
        /// after 4.92 seconds, it is replaced by the full recollection text.
        /// </summary>
        private const string ChildhoodPrefix = "同じ村で育った昔からの腐れ縁。家も近くて、気づけば隣にいた。勝ち気で照れ屋。";
        private const string DaughterPrefix = "同じ村で育った元村長の娘。物腰は上品、好奇心は人一倍。昔から、いたずら好き。";
        /// <summary>
        /// The parsed script. Update does nothing until this is set.
        /// </summary>
        private PrologueStory story;
        private string recollection, daughterRecollection;
        private TMP_FontAsset font;
        private Action finish, cancel;
        private RectTransform stage, dialogueRoot, memoRoot, memoClip;
        private TextMeshProUGUI dialogue, speaker, place, nextLabel;
        private TextMeshProUGUI memoHeading, memoBody;
        private TextMeshProUGUI phoneText;
        private RawImage background, childhood, school, daughter;
        private Image curtain;
        private CanvasGroup memoGroup;
        private GameObject pausePanel, phone, sketch;
        /// <summary>
        /// age is the number of seconds the current beat has been shown, and revealed is the
        /// fractional count of visible characters. transition is the time left in a scene fade, and
        /// autoAge is the time a finished line has waited in auto mode.
        /// </summary>
        private float age, revealed, transition, autoAge;
        /// <summary>
        /// fadeTotal is the whole length of a scene fade, and fadeIn is its closing fade-in part.
        /// Update compares transition against both values to pick the curtain direction.
        /// </summary>
        private float fadeTotal, fadeIn;
        /// <summary>
        /// True when the applied beat switched to a new background. Portraits then fade in at their
        /// target poses instead of sliding from their previous ones.
        /// </summary>
        private bool freshScene;
        /// <summary>
        /// Poses captured before a beat changes, packed by Pose as x, top-down y, height and alpha.
        /// An alpha of 0 means the portrait was hidden.
        /// </summary>
        private Vector4 previousChild, previousDaughter;
        /// <summary>
        /// lastAdvanceFrame lets each frame advance at most once. pendingBeat holds the beat to
        /// apply at the midpoint of a fade, and -1 means no beat is pending.
        /// </summary>
        private int lastAdvanceFrame = -1, pendingBeat = -1;
        /// <summary>
        /// Layout and expressions persist across beats, because a beat changes them only when its
        /// own field is non-empty.
        /// </summary>
        private string layout = "none", childExpression = "welcome", daughterExpression = "casual", backdrop = "";
        /// <summary>
        /// Texture keys for the event-mode left and right actors, plus the keys from the previous
        /// beat. The old keys decide whether an actor slides or fades in.
        /// </summary>
        private string eventLeft = "none", eventRight = "none", oldEventLeft = "none", oldEventRight = "none";
        private UnityEngine.UI.Button autoButton;
        private Material outlinedMaterial;
        private UnityEngine.UI.Button[] pauseButtons;
        private int pauseSelection;
        /// <summary>
        /// navigationCaptured and oldNavigation record the EventSystem navigation setting taken on
        /// the first frame, so it can be restored exactly once.
        /// </summary>
        private bool presented, closed, navigationCaptured, oldNavigation, autoMode;
        private bool eventMode;
        private string eventContext;
        private Action<int> eventProgress;
        private RectTransform movieRoot;
        private RawImage movieImage;
        private TextMeshProUGUI movieMessage;
        private VideoPlayer moviePlayer;
        private RenderTexture movieTarget;
        private bool movieFinished, movieFailed;
        private float moviePrepareAge, moviePlayAge;
        private CanvasGroup episodeInsert;
        private RawImage episodeInsertImage;
        private TextMeshProUGUI episodeInsertTitle, episodeFanBase, episodeFanTea, episodeFanThanks;
        private TextMeshProUGUI episodeModeText, episodeCountdown;
        private GameObject episodeCameraFrame;
        private Image episodeCameraFlash;
        private bool episodeFlashArmed;
        /// <summary>
        /// Cue and index of the previous event beat. They decide whether insert and cue timers
        /// carry over into the next beat.
        /// </summary>
        private string previousEpisodeCue;
        /// <summary>
        /// Seconds accumulated over earlier consecutive beats. ApplyEpisodeStage adds them to age,
        /// so effects that span several beats do not restart at each beat.
        /// </summary>
        private float episodeInsertElapsed, episodeCueElapsed;
        /// <summary>
        /// Refuses to start while a run or a loading screen is active. Otherwise it hands Prepare
        /// to StudyLoading.Run as the coroutine, with a progress title and an error callback that
        /// shows the message on the HUD.
        /// </summary>
        public static bool Begin(StudyGame game, Action finished, Action cancelled)
        {
            if (Active || StudyLoading.Active) return false;
            return StudyLoading.Run("プロローグを準備しています",
                () => Prepare(game, finished, cancelled),
                error => game.Hud.Info("プロローグを開けませんでした", error.Message), true);
        }
        /// <summary>
        /// A coroutine that yields on each resource request in turn: script, fixed backgrounds and
        /// portraits, title art, then the expression portraits the script needs. It throws on the
        /// first missing asset, and it creates the component only after every asset has loaded.
        /// </summary>
        private static IEnumerator Prepare(StudyGame game, Action finished, Action cancelled)
        {
            var storyRequest = Resources.LoadAsync<TextAsset>("Prologue/Story");
            yield return storyRequest;
            // The script is JSON read with JsonUtility. A script with no beats is rejected,
            // because ApplyBeat(0) and every beat lookup assume at least one beat.
            var parsed = JsonUtility.FromJson<PrologueStory>(((TextAsset)storyRequest.asset).text);
            if (parsed?.beats == null || parsed.beats.Length == 0) throw new InvalidOperationException("プロローグ台本がありません。");
            var loaded = new Dictionary<string, Texture2D>();
            foreach (var name in new[] {
                "ReturnRoom","VillageCleared","Street","Genkan","LivingRoom","ChildhoodWelcome","ChildhoodConcern","SchoolMemory",
                "DaughterCasual","DaughterSerious","DaughterSchoolMemory"})
            {
                StudyLoading.Report("背景と立ち絵を準備しています");
                var image = Resources.LoadAsync<Texture2D>(StudyPortraitExpressions.DisplayResource("Prologue/" + name)); yield return image;
                if (image.asset == null) throw new InvalidOperationException("プロローグ素材がありません：" + name);
                loaded[name] = (Texture2D)image.asset;
            }
            // Title images are stored under prologue-side keys, so work-layout portraits and other
            // lookups can find them. For example, Title/ChildhoodPortrait is stored under
            // ChildhoodWork.
            foreach (var pair in new[] {
                ("OnsenDay", "OnsenDay"),
                ("ChildhoodWork", "ChildhoodPortrait"),
                ("DaughterWork", "DaughterPortrait")})
            {
                var image = Resources.LoadAsync<Texture2D>(StudyPortraitExpressions.DisplayResource("Title/" + pair.Item2));
                yield return image;
                if (image.asset == null) throw new InvalidOperationException("タイトル素材がありません：" + pair.Item2);
                loaded[pair.Item1] = (Texture2D)image.asset;
            }
            // Expression keys come from the parsed script. Only the portraits a beat names are
            // loaded, each under the same key that ApplyPresentation later builds with
            // PrologueKey.
            foreach (var name in StudyPortraitExpressions.PrologueKeys(parsed))
            {
                var image = Resources.LoadAsync<Texture2D>(StudyPortraitExpressions.DisplayResource(StudyPortraitExpressions.Resource(name))); yield return image;
                if (image.asset == null) throw new InvalidOperationException("表情の素材がありません：" + name);
                loaded[name] = (Texture2D)image.asset;
            }
            // Prefers the prologue font and falls back to the general UI font. It fails only when
            // both are absent.
            var regularFontAsset = Resources.Load<TMP_FontAsset>("Prologue/PrologueFont") ?? Resources.Load<TMP_FontAsset>("InnUiFont");
            var noteAsset = Resources.Load<TextAsset>("Prologue/Recollection");
            var daughterNoteAsset = Resources.Load<TextAsset>("Prologue/DaughterRecollection");
            if (regularFontAsset == null || noteAsset == null || daughterNoteAsset == null) throw new InvalidOperationException("プロローグの文字素材がありません。");
            var intro = new GameObject("StudyPrologue").AddComponent<StudyPrologue>();
            intro.story = parsed; intro.font = regularFontAsset; intro.recollection = noteAsset.text;
            intro.finish = finished; intro.cancel = cancelled;
            intro.daughterRecollection = daughterNoteAsset.text;
            foreach (var pair in loaded) intro.textures.Add(pair.Key, pair.Value);
            // Create runs before Current is set. If Create or the first beat throws, the
            // half-built object is destroyed and the error goes back to the loading runner.
            try { intro.Create(); Current = intro; intro.ApplyBeat(0); }
            catch { Destroy(intro.gameObject); throw; }
        }
        /// <summary>
        /// Builds a rect anchored and pivoted at the parent's top-left corner, with y measured
        /// downward. For example, x = 34 and y = 25 give anchoredPosition (34, -25). Every layout
        /// number in this class uses that convention.
        /// </summary>
        private static RectTransform Rect(string name, Transform parent, float x, float y, float w, float h)
        {
            var rt = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rt.SetParent(parent, false);
            rt.anchorMin = rt.anchorMax = new Vector2(0, 1);
            rt.pivot = new Vector2(0, 1);
            rt.anchoredPosition = new Vector2(x, -y);
            rt.sizeDelta = new Vector2(w, h);
            return rt;
        }

        /// <summary>
        /// Solid-colour image that ignores raycasts by default. Callers switch raycastTarget back
        /// on where the panel must catch clicks.
        /// </summary>
        private static Image Panel(string name, Transform parent, float x, float y, float w, float h, Color color)
        {
            var img = Rect(name, parent, x, y, w, h).gameObject.AddComponent<Image>();
            img.color = color;
            img.raycastTarget = false;
            return img;
        }

        /// <summary>
        /// Uses the shared outlined material, so Create must build outlinedMaterial before the
        /// first Label call. Rich text is off, so tags in script text show literally.
        /// </summary>
        private TextMeshProUGUI Label(string name, Transform parent, string value, float x, float y, float w, float h, int size)
        {
            var text = Rect(name, parent, x, y, w, h).gameObject.AddComponent<TextMeshProUGUI>();
            text.font = font; text.fontSharedMaterial = outlinedMaterial; text.fontSize = size; text.text = value;
            text.color = Color.white; text.richText = false; text.raycastTarget = false;
            text.textWrappingMode = TextWrappingModes.Normal;
            text.overflowMode = TextOverflowModes.Overflow;
            text.lineSpacing = 7; text.extraPadding = true;
            return text;
        }

        /// <summary>
        /// The pivot moves to the top centre, so x is the horizontal centre of the figure. The 2:3
        /// starting size is replaced at once by SetPortrait, which uses the texture's real aspect
        /// ratio.
        /// </summary>
        private RawImage Portrait(string name, string texture, float x, float y, float height)
        {
            var image = Rect(name, stage, x, y, height * 2f / 3f, height).gameObject.AddComponent<RawImage>();
            image.rectTransform.pivot = new Vector2(.5f, 1); image.raycastTarget = false;
            image.texture = textures[texture]; SetPortrait(image, x, y, height, 1); return image;
        }
        /// <summary>
        /// Width follows the texture aspect at the given height. For example, a 1000×1500 texture
        /// at height 1120 becomes about 746.7 wide. A zero alpha also deactivates the object, which
        /// Pose then reads as hidden.
        /// </summary>
        private void SetPortrait(RawImage image, float x, float y, float h, float alpha)
        {
            image.rectTransform.anchoredPosition = new Vector2(x, -y);
            image.rectTransform.sizeDelta = new Vector2(h * image.texture.width / image.texture.height, h);
            image.color = new Color(1, 1, 1, alpha); image.gameObject.SetActive(alpha > 0);
        }
        /// <summary>
        /// A 40-unit-high button whose clear root image is the click target, with a coloured child
        /// named Face. SelectPause and RefreshAuto look up that child by the name Face, so it must
        /// not be renamed.
        /// </summary>
        private UnityEngine.UI.Button Button(string name, Transform parent, string value, float x, float y, float w, Action action)
        {
            var root = Rect(name, parent, x, y, w, 40);
            var border = root.gameObject.AddComponent<Image>(); border.color = Color.clear;
            var button = root.gameObject.AddComponent<UnityEngine.UI.Button>();
            button.targetGraphic = border;
            var face = Panel("Face", root, 0, 0, w, 40, new Color(.08f, .13f, .15f, .78f));
            var text = Label("Label", face.transform, value, 0, 0, w, 40, 19);
            text.alignment = TextAlignmentOptions.Center;
            root.gameObject.AddComponent<StudyUiLift>().face = face.rectTransform;
            // Keyboard navigation is disabled on each button; the pause menu moves its own
            // highlight in Update instead.
            button.navigation = new UnityEngine.UI.Navigation { mode = UnityEngine.UI.Navigation.Mode.None };
            button.onClick.AddListener(() => action()); return button;
        }
        /// <summary>
        /// Builds the whole canvas hierarchy once. Sibling order sets the drawing order:
        /// background, portraits, gradient, advance area, dialogue, place tag, memo, phone,
        /// buttons, sketch, and then the pause menu above the curtain. eventMode must already be
        /// set, because the outline width, gradient and menu labels depend on it.
        /// </summary>
        private void Create()
        {
            outlinedMaterial = new Material(font.material);
            outlinedMaterial.name = "Prologue outline (instance)";
            // Copies the font material, so the outline settings do not change the shared font
            // asset. OnDestroy destroys this copy.
            outlinedMaterial.SetFloat("_OutlineWidth", eventMode ? 0.13f : 0.1f);
            outlinedMaterial.SetColor("_OutlineColor", new Color(.03f, .05f, .05f, .95f));
            outlinedMaterial.EnableKeyword("OUTLINE_ON");
            StoryCanvas = new GameObject("PrologueCanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster)).GetComponent<Canvas>();
            StoryCanvas.transform.SetParent(transform, false);
            // A screen-space overlay at sorting order 200, scaled from a 1280×720 reference.
            // Expand mode keeps the whole reference area on screen.
            StoryCanvas.renderMode = RenderMode.ScreenSpaceOverlay; StoryCanvas.sortingOrder = 200;
            var scaler = StoryCanvas.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; scaler.referenceResolution = new Vector2(1280, 720);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            var letterbox = Panel("Letterbox", StoryCanvas.transform, 0, 0, 1280, 720, Color.black);
            letterbox.rectTransform.anchorMin = Vector2.zero; letterbox.rectTransform.anchorMax = Vector2.one;
            letterbox.rectTransform.offsetMin = letterbox.rectTransform.offsetMax = Vector2.zero;
            // The full-screen black letterbox catches raycasts, so clicks outside the stage do not
            // reach UI behind this canvas.
            letterbox.raycastTarget = true;
            stage = Rect("Stage", StoryCanvas.transform, 0, 0, 1280, 720);
            stage.anchorMin = stage.anchorMax = new Vector2(.5f, .5f); stage.pivot = new Vector2(.5f, .5f);
            stage.anchoredPosition = Vector2.zero;
            // RectMask2D clips everything on the stage to the 1280×720 frame, including portraits
            // drawn larger than the screen.
            stage.gameObject.AddComponent<RectMask2D>();
            background = Rect("Background", stage, 0, 0, 1280, 720).gameObject.AddComponent<RawImage>();
            background.raycastTarget = false;
            school = Portrait("SchoolMemory", "SchoolMemory", 640, 18, 1120);
            childhood = Portrait("Childhood", "ChildhoodWelcome", 835, 18, 1120);
            daughter = Portrait("Daughter", "DaughterCasual", 955, 18, 1080);
            var gradient = Rect("DialogueGradient", stage, 0, 420, 1280, 300).gameObject.AddComponent<PrologueGradient>();
            gradient.raycastTarget = false;
            gradient.readingContrast = eventMode;
            // A clear click area covering the stage below y = 65. The top strip holds the auto,
            // skip and pause buttons, which end at y = 64, so those buttons are not covered by it.
            var advance = Panel("AdvancePrologue", stage, 0, 65, 1280, 655, Color.clear);
            advance.raycastTarget = true; var advanceButton = advance.gameObject.AddComponent<UnityEngine.UI.Button>();
            advanceButton.transition = Selectable.Transition.None; advanceButton.onClick.AddListener(Advance);
            advanceButton.navigation = new UnityEngine.UI.Navigation { mode = UnityEngine.UI.Navigation.Mode.None };
            dialogueRoot = Rect("Dialogue", stage, 79, 520, 1110, 180);
            speaker = Label("Speaker", dialogueRoot, "", 0, 0, 1060, 42, 24);
            speaker.color = new Color(1, .96f, .86f); dialogue = Label("DialogueText", dialogueRoot, "", 0, 48, 1100, 125, StudyPreferences.DialoguePoints);
            // Auto sizing shrinks long lines down to 18 points, so they fit the 125-unit-high text
            // box.
            dialogue.enableAutoSizing = true; dialogue.fontSizeMax = StudyPreferences.DialoguePoints; dialogue.fontSizeMin = 18;
            var placeTag = Panel("PlaceTag", stage, 34, 25, 360, 36, new Color(.07f, .13f, .12f, .78f));
            place = Label("Place", placeTag.transform, "", 14, 0, 330, 36, 18); place.alignment = TextAlignmentOptions.MidlineLeft;
            memoRoot = Rect("Memories", stage, 100, 194, 740, 526);
            // The memory slip is for display only and does not block clicks to the advance area
            // beneath it.
            memoGroup = memoRoot.gameObject.AddComponent<CanvasGroup>(); memoGroup.blocksRaycasts = false;
            memoHeading = Label("MemoryHeading", memoRoot, "小坂 夏希", 0, 0, 500, 70, 43);
            memoHeading.color = new Color(1, .977f, .915f);
            // A masked window whose height ApplyPresentation raises from 108 to several hundred
            // units. This reveals more of the 2200-unit-tall body text as the slip unrolls.
            memoClip = Rect("MemoryReveal", memoRoot, 0, 89, 740, 108);
            memoClip.gameObject.AddComponent<RectMask2D>();
            memoBody = Label("MemoryBody", memoClip, ChildhoodPrefix, 2, 0, 400, 2200, 25); memoBody.lineSpacing = 11;
            phone = Panel("PhoneCall", stage, 65, 225, 350, 130, new Color(.05f, .12f, .14f, .88f)).gameObject;
            phoneText = Label("PhoneText", phone.transform, "", 22, 20, 305, 100, 23);
            autoButton = Button("PrologueAuto", stage, "自動 OFF", 917, 24, 116, () => { autoMode = !autoMode; RefreshAuto(); });
            Button("PrologueSkip", stage, "スキップ", 1043, 24, 116, () => ShowPause(skip: true));
            Button("ProloguePause", stage, "中断", 1169, 24, 80, () => ShowPause(skip: false));
            var next = Button("PrologueNext", stage, "次へ　▶", 1100, 660, 140, Advance);
            nextLabel = next.GetComponentInChildren<TextMeshProUGUI>();
            sketch = Panel("Sketch", stage, 482, 320, 320, 175, new Color(.96f, .95f, .91f, .98f)).gameObject;
            var drawing = Rect("InnDrawing", sketch.transform, 15, 8, 290, 160).gameObject.AddComponent<PrologueSketch>();
            drawing.raycastTarget = false;
            // The pause menu darkens the stage and catches every click while it is open. MenuOpen
            // reads its active state.
            pausePanel = Panel("ProloguePauseMenu", stage, 0,0,1280,720, new Color(0,0,0,.80f)).gameObject;
            pausePanel.GetComponent<Image>().raycastTarget = true;
            var pauseTitle = Label("PauseHeading", pausePanel.transform, eventMode ? story.title : "プロローグ", 180, 185, 920, 60, 32); pauseTitle.alignment = TextAlignmentOptions.Center;
            var resume = Button("PrologueResume", pausePanel.transform, "読むのを続ける", 490, 275, 300, Resume);
            var confirm = Button("PrologueConfirmSkip", pausePanel.transform, eventMode ? "この話をスキップ" : "開業準備へ進む", 490, 340, 300, () => Close(true));
            var returnTitle = Button("PrologueReturnTitle", pausePanel.transform, eventMode ? "あとで読む" : "タイトルへ戻る", 490, 405, 300, () => Close(false));
            // The order of this array sets the keyboard selection order used by Update and
            // SelectPause.
            pauseButtons = new[] { resume, confirm, returnTitle };
            curtain = Panel("SceneFade", stage, 0,0,1280,720,Color.black); curtain.raycastTarget = false;
            // The menu is moved above the curtain created just before it, so it stays visible and
            // clickable during a fade.
            pausePanel.transform.SetAsLastSibling(); pausePanel.SetActive(false);
            memoGroup.alpha = 0; phone.SetActive(false); sketch.SetActive(false);
        }
        /// <summary>
        /// Ignored before the first Update, during loading and after Close. It also clears any
        /// camera flash and pauses a playing movie through SyncMoviePlayback.
        /// </summary>
        private void ShowPause(bool skip = false)
        {
            if (!presented || StudyLoading.Active || closed) return;
            pausePanel.SetActive(true);
            PauseEpisodeStage();
            SyncMoviePlayback();
            pauseSelection = 0; SelectPause();
            // This finds the heading because it was the first label created under the pause panel.
            var title = pausePanel.GetComponentInChildren<TextMeshProUGUI>();
            title.text = eventMode ? (skip ? "この話をスキップしますか？" : story.title) : skip ? "プロローグをスキップしますか？" : "プロローグ";
        }
        /// <summary>
        /// Recording the current frame as an advance prevents the Enter, Space or click that chose
        /// Resume from also advancing the story in the same frame.
        /// </summary>
        private void Resume()
        {
            pausePanel.SetActive(false);
            lastAdvanceFrame = Time.frameCount;
            SyncMoviePlayback();
        }
        private void SelectPause()
        {
            for (var i = 0; i < pauseButtons.Length; i++)
                pauseButtons[i].transform.Find("Face").GetComponent<Image>().color = i == pauseSelection ? new Color(.23f, .35f, .30f, .98f) : new Color(.08f, .13f, .15f, .78f);
        }
        /// <summary>
        /// The text and colour of the auto button mirror autoMode, using the same highlight colours
        /// as the pause selection.
        /// </summary>
        private void RefreshAuto()
        {
            var label = autoButton.GetComponentInChildren<TextMeshProUGUI>();
            label.text = autoMode ? "自動 ON" : "自動 OFF";
            autoButton.transform.Find("Face").GetComponent<Image>().color = autoMode ? new Color(.23f,.35f,.30f,.96f) : new Color(.08f,.13f,.15f,.78f);
        }

        /// <summary>
        /// Per-frame driver. In order, it captures navigation on the first frame, scales the stage,
        /// handles Escape and the menu, runs a scene fade, runs a movie, and only then reveals text
        /// and applies timed advancing. Each early return stops the later steps for that frame.
        /// </summary>
        private void Update()
        {
            if (closed || StudyLoading.Active || story == null) return;
            SyncMoviePlayback();
            // The first presented frame saves the EventSystem navigation setting and turns
            // navigation off, so arrow keys cannot move UI selection behind the story.
            // RestoreNavigation puts the saved value back.
            if (!presented) { presented = true; age = 0; if (EventSystem.current != null) { oldNavigation = EventSystem.current.sendNavigationEvents; navigationCaptured = true; EventSystem.current.sendNavigationEvents = false; EventSystem.current.SetSelectedGameObject(null); } }
            var canvasRect = (RectTransform)StoryCanvas.transform;
            // Fits the 1280×720 stage inside the canvas rect. For example, a 1280×800 rect gives
            // min(1, 1.11) = 1, so the stage stays centred and the extra 80 units show the black
            // letterbox.
            var scale = Mathf.Min(canvasRect.rect.width / 1280f, canvasRect.rect.height / 720f);
            stage.localScale = Vector3.one * scale;
            if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                if (MenuOpen) Resume(); else ShowPause();
                return;
            }
            if (MenuOpen)
            {
                if (Keyboard.current != null)
                {
                    if (Keyboard.current.downArrowKey.wasPressedThisFrame) { pauseSelection = (pauseSelection + 1) % pauseButtons.Length; SelectPause(); }
                    // Adding Length before taking the modulo keeps the result non-negative. With
                    // three buttons, pressing up from 0 gives (0 + 3 - 1) % 3 = 2.
                    if (Keyboard.current.upArrowKey.wasPressedThisFrame) { pauseSelection = (pauseSelection + pauseButtons.Length - 1) % pauseButtons.Length; SelectPause(); }
                    if (Keyboard.current.enterKey.wasPressedThisFrame || Keyboard.current.spaceKey.wasPressedThisFrame) pauseButtons[pauseSelection].onClick.Invoke();
                }
                return;
            }
            // In a built player, an unfocused window freezes typing, fades, timers and movie
            // timeouts. The editor keeps running even without focus.
            if (!Application.isFocused && !Application.isEditor) return;
            // dt is capped at 0.05 seconds, so a long hitch moves animations and timers forward by
            // no more than one normal step.
            var dt = Mathf.Min(Time.unscaledDeltaTime, .05f);
            if (transition > 0)
            {
                // With fadeTotal = 0.15 + 0.25 = 0.4, the first 0.15 seconds raise black from 0 to
                // 1 by (0.4 - transition) / 0.15. The remaining 0.25 seconds lower it by
                // transition / 0.25. For example, transition 0.325 gives 0.5 darkening, and
                // transition 0.125 gives 0.5 lightening.
                transition -= dt; var black = transition > fadeIn ? (fadeTotal - transition) / sceneFade : transition / fadeIn;
                curtain.color = new Color(0,0,0,Mathf.Clamp01(black));
                // The pending beat is applied once the screen is fully black, so the background
                // and portraits change out of sight.
                if (pendingBeat >= 0 && transition <= fadeIn) { var pending = pendingBeat; pendingBeat = -1; ApplyBeat(pending); }
                if (transition <= 0) curtain.color = Color.clear;
                return;
            }
            curtain.color = Color.clear;
            age += dt;
            if (MovieActive)
            {
                // While a movie covers the stage, the button label says the movie can be skipped,
                // or offers Next if it failed. Enter or Space goes through Advance, which passes
                // straight to AdvancePage because no text is typing.
                nextLabel.text = MovieFailed ? "次へ　▶" : "映像を飛ばす";
                if (Keyboard.current != null && (Keyboard.current.enterKey.wasPressedThisFrame || Keyboard.current.spaceKey.wasPressedThisFrame)) Advance();
                if (MovieActive) TickMovie(dt);
                return;
            }
            // The reveal counter keeps growing past the text length. Typing turns false as soon as
            // the floored count reaches the character count.
            revealed += dt * CharactersPerSecond;
            dialogue.maxVisibleCharacters = Mathf.FloorToInt(revealed);
            ApplyPresentation();
            nextLabel.text = autoMode ? "自動　▶" : Typing ? "表示　▶" : "次へ　▶";
            if (Keyboard.current != null && (Keyboard.current.enterKey.wasPressedThisFrame || Keyboard.current.spaceKey.wasPressedThisFrame)) Advance();
            // Automatic advancing takes the first matching rule: an event overflow beat after 4.15
            // seconds, then an event beat with a hold time and no text, then an introduction after
            // 6.5 seconds, and finally auto mode once typing is done. autoAge resets whenever the
            // last rule does not apply.
            bool introPause = Introduction(story.beats[BeatIndex].cue);
            if (eventMode && story.beats[BeatIndex].cue == "overflow") { if (age >= 4.15f) AdvancePage(); }
            else if (eventMode && story.beats[BeatIndex].holdSeconds > 0 && string.IsNullOrEmpty(story.beats[BeatIndex].text)) { if (age >= story.beats[BeatIndex].holdSeconds) AdvancePage(); }
            else if (introPause) { if (age >= 6.5f) AdvancePage(); }
            else if (autoMode && !Typing) { autoAge += dt; if (autoAge > autoReadWait + dialogue.text.Length * autoReadPerLetter) AdvancePage(); }
            else autoAge = 0;
        }
        /// <summary>Space/Enter/クリック共通。同じフレームの重複入力、メニュー、遷移中は無視する。</summary>
        public void Advance()
        {
            // The shared handler for clicks, Enter and Space. The first call in a frame wins, so a
            // key press and a click on the same frame advance only once.
            if (!ReadyForInput || MenuOpen || closed) return;
            if (lastAdvanceFrame == Time.frameCount) return;
            lastAdvanceFrame = Time.frameCount;
            // A press during typing only completes the line; a second press is needed to move on.
            if (Typing) { revealed = 100000; dialogue.maxVisibleCharacters = int.MaxValue; }
            else AdvancePage();
        }
        /// <summary>
        /// Closing as completed after the last beat means reaching the end has the same effect as
        /// choosing to skip forward in the menu.
        /// </summary>
        private void AdvancePage()
        {
            if (closed || transition > 0) return;
            if (BeatIndex + 1 >= BeatCount) { Close(true); return; }
            var next = story.beats[BeatIndex + 1];
            // 背景が変わるときは暗転してから次のビートへ切り替える。
            if (!string.IsNullOrEmpty(next.background) && next.background != backdrop)
            { pendingBeat = BeatIndex + 1; fadeIn = sceneCut; fadeTotal = sceneFade + fadeIn; transition = fadeTotal; }
            else ApplyBeat(BeatIndex + 1);
        }
        /// <summary>
        /// Event runs use their own beat logic. For the prologue, the current poses are saved
        /// first, so the next presentation can slide portraits from where they stood.
        /// </summary>
        private void ApplyBeat(int index)
        {
            if (eventMode) { ApplyEventBeat(index); return; }
            previousChild = Pose(childhood); previousDaughter = Pose(daughter);
            // Resetting age restarts every cue timer. Resetting revealed hides the new line until
            // typing starts over.
            BeatIndex = index; age = 0; autoAge = 0; revealed = 0;
            var beat = story.beats[index];
            freshScene = !string.IsNullOrEmpty(beat.background) && beat.background != backdrop;
            if (!string.IsNullOrEmpty(beat.background))
            {
                // A beat that names no background keeps the previous backdrop and its crop.
                backdrop = beat.background; background.texture = textures[backdrop];
                var w = (float)background.texture.width / background.texture.height;
                // Crops the texture centrally to 16:9. For a 4:3 image (w ≈ 1.333), uw = min(1,
                // 1.778 / 1.333) = 1 and uh = min(1, 1.333 / 1.778) = 0.75, so uvRect is (0,
                // 0.125, 1, 0.75) and the top and bottom eighths are cut.
                float uw = Mathf.Min(1, (16f / 9) / w), uh = Mathf.Min(1, w / (16f / 9));
                background.uvRect = new Rect((1 - uw) / 2, (1 - uh) / 2, uw, uh);
            }
            if (!string.IsNullOrEmpty(beat.location)) place.text = beat.location;
            if (!string.IsNullOrEmpty(beat.layout)) layout = beat.layout;
            if (!string.IsNullOrEmpty(beat.child)) childExpression = beat.child;
            if (!string.IsNullOrEmpty(beat.daughter)) daughterExpression = beat.daughter;
            speaker.text = beat.speaker; dialogue.text = beat.text;
            dialogue.maxVisibleCharacters = 0;
            // Rebuilding the mesh now updates textInfo.characterCount for the new text. Typing and
            // the click handling depend on that count in the same frame.
            dialogue.ForceMeshUpdate(false, false);
            // Restores the full-width dialogue box, because introduction cues move it right and
            // narrow it.
            dialogueRoot.anchoredPosition = new Vector2(79, -520);
            dialogue.rectTransform.sizeDelta = new Vector2(1100, 125);
            ApplyPresentation();
        }
        private static float Ease(float time, float start, float duration) => Mathf.SmoothStep(0, 1, Mathf.Clamp01((time - start) / duration));
        /// <summary>
        /// Recomputed every frame, so all movement is a function of the beat's age rather than of
        /// accumulated state. Layout selects who is present: street shows only the left portrait,
        /// door only the right, room and work both, and any other layout neither.
        /// </summary>
        private void ApplyPresentation()
        {
            if (eventMode) { ApplyEventPresentation(); return; }
            var beat = story.beats[BeatIndex]; bool intro = Introduction(beat.cue);
            bool daughterIntro = beat.cue == "daughter-intro";
            school.texture = textures[daughterIntro ? "DaughterSchoolMemory" : "SchoolMemory"];
            bool working = layout == "work";
            // The work layout uses the title art. Otherwise the concern or serious expression
            // picks the alternative portrait, and any other value uses the default one.
            childhood.texture = textures[working ? "ChildhoodWork" : childExpression == "concern" ? "ChildhoodConcern" : "ChildhoodWelcome"];
            daughter.texture = textures[working ? "DaughterWork" : daughterExpression == "serious" ? "DaughterSerious" : "DaughterCasual"];
            // A per-beat expression name overrides the layout choice, through the same key builder
            // that Prepare used to load it.
            if (!string.IsNullOrEmpty(beat.natsukiExpression))
                childhood.texture = textures[StudyPortraitExpressions.PrologueKey(true, working, beat.natsukiExpression, null)];
            if (!string.IsNullOrEmpty(beat.kotoneExpression))
                daughter.texture = textures[StudyPortraitExpressions.PrologueKey(false, working, beat.kotoneExpression, null)];
            float childX = layout == "street" ? 835 : 355, childY = 18, childH = layout == "street" ? 1120 : 1040;
            const float daughterX = 950;
            float daughterY = 18, daughterH = 1040;
            bool childPresent = layout == "street" || layout == "room" || layout == "work";
            bool daughterPresent = layout == "door" || layout == "room" || layout == "work";
            // On arrive, the portrait starts 90 units right and eases into place over 0.6 seconds.
            // A retort does a half-sine jolt of up to 16 units over 0.7 seconds.
            if (beat.cue == "arrive") childX += 90 * (1f - Ease(age, 0, 0.6f));
            if (beat.cue == "retort") childX += 16f * Mathf.Sin(Mathf.PI * Mathf.Clamp01(age / 0.7f));
            if (childExpression == "concern" && layout == "street") { childX -= 34; childH *= 1.025f; }
            if (beat.cue == "bow") daughterY += 12f * Mathf.Sin(Mathf.PI * Mathf.Clamp01(age / 0.8f));
            if (beat.cue == "lean") daughterH *= 1f + 0.018f * Ease(age, 0, 0.45f);
            if (beat.cue == "together") childX += 42 * Ease(age, 0, 0.65f);
            float daughterTargetX = beat.cue == "together" ? daughterX - 42 * Ease(age, 0, 0.65f) : daughterX;
            float schoolAlpha = 0;
            // Introduction timeline in seconds: the portrait slides toward x = 1010 from 1.2, the
            // memory photo fades in from 1.9, the slip appears at 2.55, shifts left at 4.8,
            // switches to the full text and unrolls from 4.92, everything withdraws around 6.02 to
            // 6.12, and Update advances at 6.5.
            if (intro)
            {
                var holdIn = Ease(age, 1.2f, .65f); var holdOut = Ease(age, 6.12f, sceneCut);
                if (daughterIntro) daughterTargetX = Mathf.Lerp(Mathf.Lerp(950, 1010, holdIn), 950, holdOut);
                else childX = Mathf.Lerp(Mathf.Lerp(835, 1010, holdIn), 835, holdOut);
                // The memory photo reaches at most 75% opacity, then fades out over sceneFade from
                // 6.02 seconds.
                schoolAlpha = .75f * Ease(age, 1.9f, .45f) * (1 - Ease(age, 6.02f, sceneFade));
                var hide = Ease(age, 6.02f, .12f);
                // 紙片は左へ寄ってから本文を広げ、最後に左へ引いて消える。
                var returnToLeft = Ease(age, 4.8f, .12f);
                var recoveredProgress = Ease(age, 4.92f, 1f);
                // The slip moves from x = 100 to 8 and then 350 further left as it hides. At full
                // hide it is at x = -342 and its alpha is 0.
                memoRoot.anchoredPosition = new Vector2(Mathf.Lerp(100, 8, returnToLeft) - 350 * hide, -194);
                memoGroup.alpha = Ease(age, 2.55f, sceneCut) * (1 - hide);
                var recovered = age > 4.92f;
                memoHeading.text = daughterIntro ? "藤宮 琴音" : "小坂 夏希";
                memoBody.text = recovered ? (daughterIntro ? daughterRecollection : recollection) : (daughterIntro ? DaughterPrefix : ChildhoodPrefix);
                memoBody.rectTransform.sizeDelta = new Vector2(recovered ? 680 : 400, 2200);
                // The body text drifts left as the slip unrolls, from x = 2 to -36 when the unroll
                // is complete.
                memoBody.rectTransform.anchoredPosition = new Vector2(2f - CharactersPerSecond * recoveredProgress, 0f);
                memoClip.sizeDelta = new Vector2(740, Mathf.Lerp(108, 437, recoveredProgress));
                var dialogueShift = Ease(age, 4.92f, .12f);
                dialogueRoot.anchoredPosition = new Vector2(Mathf.Lerp(79, 680, dialogueShift), -520);
                dialogue.rectTransform.sizeDelta = new Vector2(Mathf.Lerp(1100, 560, dialogueShift), 125);
            }
            else memoGroup.alpha = 0;
            // Skipped for introductions, which place the portraits themselves, and after a scene
            // cut. Otherwise each visible portrait eases from its saved pose to its new target
            // over 0.26 seconds.
            if (!intro && !freshScene)
            {
                var hold = Ease(age, 0, 0.26f);
                // Sliding the hidden opposite sprite on a scene cut creates a second reveal after the fade.
                if (previousChild.w > 0) { childX = Mathf.Lerp(previousChild.x, childX, hold); childY = Mathf.Lerp(previousChild.y, childY, hold); childH = Mathf.Lerp(previousChild.z, childH, hold); }
                if (previousDaughter.w > 0) { daughterTargetX = Mathf.Lerp(previousDaughter.x, daughterTargetX, hold); daughterY = Mathf.Lerp(previousDaughter.y, daughterY, hold); daughterH = Mathf.Lerp(previousDaughter.z, daughterH, hold); }
            }
            var childAlpha = childPresent ? 1f : 0f; var daughterAlpha = daughterPresent ? 1f : 0f;
            // After a scene cut or an arrival, both portraits fade in over 0.4 seconds on top of
            // their presence alpha.
            if (freshScene || beat.cue == "arrive") { var entering = Ease(age, 0, .4f); childAlpha *= entering; daughterAlpha *= entering; }
            SetPortrait(childhood, childX, childY, childH, childAlpha);SetPortrait(daughter, daughterTargetX, daughterY, daughterH, daughterAlpha);
            background.rectTransform.pivot = new Vector2(.5f, .5f);
            background.rectTransform.anchoredPosition = new Vector2(640, -360);
            background.rectTransform.localScale = Vector3.one;
            // The memory portrait used in the second introduction sits higher and larger, at
            // height 1366 with y = -44, to frame a different image.
            SetPortrait(school, daughterIntro ? 634 : 640, daughterIntro ? -44 : 18, daughterIntro ? 1366 : 1120, schoolAlpha);
            bool showPhone = beat.cue == "phone-unavailable" || beat.cue == "phone-mother" || beat.cue == "contact";
            phone.SetActive(showPhone);
            // The text is updated even when the phone panel is hidden. Only the three phone cues
            // show it.
            phoneText.text = beat.cue == "phone-unavailable" ? "実家（固定電話）\n接続できません" : beat.cue == "phone-mother" ? "母\n通話中　●" : "小坂 夏希\n連絡先を登録しました";
            sketch.SetActive(beat.cue == "sketch" || beat.cue == "together");
        }
        /// <summary>
        /// Packs a portrait's pose as x, top-down y, height and alpha. An inactive portrait records
        /// alpha 0, which tells the next beat to fade it in instead of sliding it.
        /// </summary>
        private static Vector4 Pose(RawImage actor) => new Vector4(actor.rectTransform.anchoredPosition.x, -actor.rectTransform.anchoredPosition.y, actor.rectTransform.sizeDelta.y, actor.gameObject.activeSelf ? actor.color.a : 0);
        /// <summary>
        /// Runs at most once. It fences input for one more frame, stops any movie, restores
        /// navigation and hides the canvas before invoking the callback. Destroy takes effect
        /// later, so the callback runs after Current is cleared but while the object still exists.
        /// </summary>
        private void Close(bool complete)
        {
            if (closed) return; closed = true; inputFence = Time.frameCount + 1; EndMovie(); RestoreNavigation();
            Current = null; StoryCanvas.gameObject.SetActive(false);
            var action = complete ? finish : cancel;
            Destroy(gameObject);
            action?.Invoke();
        }
        private void RestoreNavigation()
        {
            if (navigationCaptured && EventSystem.current != null) { EventSystem.current.sendNavigationEvents = oldNavigation; navigationCaptured = false; }
        }
        /// <summary>
        /// Covers destruction without Close, for example on a scene unload. It stops the movie,
        /// restores navigation, clears Current only if it still points here, and frees the material
        /// copy.
        /// </summary>
        private void OnDestroy() { EndMovie(); RestoreNavigation(); if (Current == this) Current = null; if (outlinedMaterial != null) Destroy(outlinedMaterial); }
        // =================== 小話イベント ===================
        /// <summary>小話の再生モード（今回の小話 / 試し読み / 回想）。</summary>
        public StoryPlaybackMode PlaybackMode { get; private set; }
        public string EventId => eventMode ? story.id : "";
        private int previousEpisodeBeat = -1;
        /// <summary>
        /// Loads every event resource synchronously, builds the stage, and starts at the resume
        /// beat. Any exception is shown on the HUD and returns false instead of propagating.
        /// </summary>
        public static bool BeginEvent(StudyGame game, PrologueStory episode, int resume, Action finished, Action postponed, Action<int> progress,
            StoryPlaybackMode mode = StoryPlaybackMode.Current)
        {
            // Also refuses an episode whose id HorseGameBoomNews.IsEvent accepts.
            if (Active || StudyLoading.Active || episode?.beats == null || episode.beats.Length == 0 || HorseGameBoomNews.IsEvent(episode.id)) return false;
            StudyPrologue intro = null;
            try
            {
                intro = new GameObject("StudyStoryEvent").AddComponent<StudyPrologue>();
                intro.eventMode = true; intro.PlaybackMode = mode; intro.story = episode;
                // The place-tag prefix comes from ManagementSceneRules when it returns a value,
                // and otherwise from TownEpisodeRules.
                intro.eventContext = ManagementSceneRules.Context(game.Save, episode.id) ?? TownEpisodeRules.Context(episode.id);
                intro.finish = finished; intro.cancel = postponed; intro.eventProgress = progress;
                intro.font = Resources.Load<TMP_FontAsset>("Prologue/PrologueFont") ?? Resources.Load<TMP_FontAsset>("InnUiFont");
                if (intro.font == null) throw new InvalidOperationException("小話のフォントを読み込めませんでした。");
                intro.LoadEventTexture("childhood", "Title/ChildhoodPortrait");
                intro.LoadEventTexture("daughter", "Title/DaughterPortrait");
                intro.LoadEventTexture("childhood-smile", "Events/ChildhoodWorkSmile");
                intro.LoadEventTexture("childhood-calm", "Events/ChildhoodWorkCalm");
                intro.LoadEventTexture("daughter-calm", "Events/DaughterWorkCalm");
                intro.LoadEventTexture("daughter-concern", "Events/DaughterWorkConcern");
                // 台本に出てくる表情の立ち絵を読み込む。
                foreach (var beat in episode.beats)
                    foreach (var side in new[] { beat.left ?? "none", beat.right ?? "none" })
                    {
                        // Each side's name is turned into a texture key using the beat, and each
                        // distinct key is loaded once. A key with no resource path throws, which
                        // aborts the whole start.
                        var key = StudyPortraitExpressions.EventKey(side, beat);
                        if (key != "none" && !intro.textures.ContainsKey(key))
                            intro.LoadEventTexture(key, StudyPortraitExpressions.EventResource(key)
                                ?? throw new InvalidOperationException("小話の人物が不正です：" + key));
                    }
                // プロローグ用のキーを小話の立ち絵で埋めておく。
                intro.textures["ChildhoodWelcome"] = intro.textures["childhood"];
                intro.textures["SchoolMemory"] = intro.textures["childhood"];
                intro.textures["DaughterCasual"] = intro.textures["daughter"];
                // Background names are used directly as resource paths and as texture keys.
                foreach (var beat in episode.beats)
                    if (!string.IsNullOrEmpty(beat.background) && !intro.textures.ContainsKey(beat.background))
                        intro.LoadEventTexture(beat.background, beat.background);
                intro.Create();
                intro.CreateEpisodeStage();
                // Current is set before the first beat is applied. The resume index is clamped to
                // the script, so 99 with 10 beats starts at beat 9, and -1 starts at 0.
                Current = intro; intro.ApplyBeat(Mathf.Clamp(resume, 0, episode.beats.Length - 1));
                return true;
            }
            catch (Exception error)
            {
                // Destroys the partly built object and clears Current if the failure came after
                // Current was set.
                if (intro != null) Destroy(intro.gameObject); if (Current == intro) Current = null;
                game.Hud.Info("小話を開けませんでした", error.Message);
                return false;
            }
        }
        /// <summary>
        /// Loads synchronously and throws when the texture is missing. A second load under the same
        /// key replaces the first.
        /// </summary>
        private void LoadEventTexture(string key, string resource)
        {
            var texture = Resources.Load<Texture2D>(StudyPortraitExpressions.DisplayResource(resource));
            if (texture == null) throw new InvalidOperationException("小話の画像がありません：" + resource);
            textures[key] = texture;
        }
        /// <summary>小話のビートを適用する。</summary>
        private void ApplyEventBeat(int index)
        {
            EndMovie();
            previousChild = Pose(childhood); previousDaughter = Pose(daughter);
            oldEventLeft = eventLeft; oldEventRight = eventRight;
            BeginEpisodeStageBeat(index);
            BeatIndex = index; age = 0; autoAge = 0; revealed = 0;
            var beat = story.beats[index];
            // Only the shutter beat arms the flash. The pause menu disarms it, so reopening the
            // story does not replay the flash.
            episodeFlashArmed = beat.cue == "photo-shutter";
            freshScene = !string.IsNullOrEmpty(beat.background) && backdrop != beat.background;
            if (!string.IsNullOrEmpty(beat.background)) backdrop = beat.background;
            layout = "event";
            // Unlike the prologue, the backdrop is reassigned and cropped every beat, and the
            // colour is reset to undo any lights-out tint.
            background.texture = textures[backdrop];
            var w = (float)background.texture.width / background.texture.height;
            float uw = Mathf.Min(1, (16f / 9f) / w), uh = Mathf.Min(1, w / (16f / 9f));
            background.uvRect = new Rect((1 - uw) / 2, (1 - uh) / 2, uw, uh);
            background.color = Color.white;
            // The context prefix and the beat's location are joined with a full-width space. Auto
            // sizing lets longer tags shrink down to 12 points.
            place.text = string.IsNullOrEmpty(eventContext) ? beat.location : eventContext + "　" + beat.location;
            place.enableAutoSizing = true; place.fontSizeMin = 12; place.fontSizeMax = 18;
            eventLeft = StudyPortraitExpressions.EventKey(string.IsNullOrEmpty(beat.left) ? "none" : beat.left, beat);
            eventRight = StudyPortraitExpressions.EventKey(string.IsNullOrEmpty(beat.right) ? "none" : beat.right, beat);
            speaker.text = beat.speaker ?? ""; dialogue.text = beat.text ?? "";
            dialogue.maxVisibleCharacters = 0;
            dialogue.ForceMeshUpdate(false, false);
            dialogueRoot.anchoredPosition = new Vector2(79, -520);
            dialogue.rectTransform.sizeDelta = new Vector2(1100, 125);
            // 表示したビートを進捗として知らせる。
            eventProgress?.Invoke(index);
            ApplyEventPresentation();
            // The trailer cue replaces the normal presentation with a movie. Otherwise the
            // next-button label is set immediately instead of waiting for the next Update.
            if (beat.cue == "horse-game-pv") BeginMovie("Events/HorseGamePV");
            else nextLabel.text = autoMode ? "自動　▶" : Typing ? "表示　▶" : "次へ　▶";
        }
        /// <summary>小話の立ち絵、記憶の紙片、挿入画像、消灯の演出。</summary>
        private void ApplyEventPresentation()
        {
            var beat = story.beats[BeatIndex];
            school.gameObject.SetActive(false);
            phone.SetActive(false); sketch.SetActive(false);
            background.rectTransform.pivot = new Vector2(.5f, .5f);
            background.rectTransform.anchoredPosition = new Vector2(640, -360);
            background.rectTransform.localScale = Vector3.one;
            ApplyEventActor(childhood, eventLeft, oldEventLeft, left: true, beat.cue, previousChild);
            ApplyEventActor(daughter, eventRight, oldEventRight, left: false, beat.cue, previousDaughter);
            memoGroup.alpha = 0;
            // Overflow timeline in seconds: the slip fades in at 0.2, moves left at 2.35, switches
            // to the full body and unrolls from 2.47 over one second, and slides away from 3.65 to
            // 3.83. Update then advances the beat at 4.15.
            if (beat.cue == "overflow")
            {
                var hold = Ease(age, 2.35f, 0.12f);
                var recoveredProgress = Ease(age, 2.47f, 1f);
                var recollected = Ease(age, 3.65f, 0.18f);
                memoRoot.anchoredPosition = new Vector2(Mathf.Lerp(100, 8, hold) - 350 * recollected, -178);
                memoGroup.alpha = Ease(age, 0.2f, sceneFade) * (1 - recollected);
                memoHeading.text = story.memoTitle ?? "";
                var revealed = age >= 2.47f;
                memoBody.text = revealed ? story.memoBody : story.memoPrefix;
                memoBody.fontSize = revealed ? 31 : 25;
                memoBody.lineSpacing = revealed ? 14 : 11;
                memoBody.rectTransform.sizeDelta = new Vector2(revealed ? 620 : 420, 2200);
                memoBody.rectTransform.anchoredPosition = new Vector2(2f - CharactersPerSecond * recoveredProgress, 0f);
                memoClip.sizeDelta = new Vector2(740f, Mathf.Lerp(108f, 453f, recoveredProgress));
                // The dialogue shift waits for the unroll to begin after 2.47 seconds, so during
                // the 0.12-second window before that it stays at the full-width position.
                dialogueRoot.anchoredPosition = new Vector2(Mathf.Lerp(79, 704, recoveredProgress > 0 ? hold : 0), -520);
                dialogue.rectTransform.sizeDelta = new Vector2(Mathf.Lerp(1100, 510, recoveredProgress > 0 ? hold : 0), 125);
            }
            ApplyEpisodeStage(beat);
            // Lights-out tints the background toward a cool blue between 0.1 and 0.6 seconds.
            if (beat.cue == "lights-out") background.color = Color.Lerp(Color.white, new Color(.57f, .63f, .76f), Ease(age, 0.1f, 0.5f));
        }
        /// <summary>小話の立ち絵を左右に置き、話していない側を少し暗くする。</summary>
        private void ApplyEventActor(RawImage image, string who, string previous, bool left, string cue, Vector4 oldPose)
        {
            if (who == "none") { image.gameObject.SetActive(false); return; }
            image.texture = textures[who];
            bool solo = left ? eventRight == "none" : eventLeft == "none";
            bool wide = story.framing == "wide";
            float x = wide ? solo ? 1020 : left ? 250 : 1030 : solo ? 700 : left ? 365 : 940;
            // Keys starting with "daughter" are drawn at 965 high and all others at 945. Wide
            // framing scales these by 0.84, giving about 811 and 794.
            float h = who.StartsWith("daughter") ? 965 : 945; if (wide) h *= .84f; float y = 68;
            float alpha = 1f;
            // The same actor key on the same side slides from its old x over 0.25 seconds. A new
            // actor or a scene cut fades in over 0.3 seconds instead.
            if (!freshScene && previous == who && oldPose.w > 0) x = Mathf.Lerp(oldPose.x, x, Ease(age, 0, sceneCut));
            if (freshScene || previous == "none") alpha *= Ease(age, 0, .3f);
            var p = left ? "left" : "right";
            if (cue == p + "-enter")
            {
                // An enter cue brings the actor in from 680 units off its own side over 0.55
                // seconds. An exit cue moves it 740 units outward while it fades from 0.15 to 0.5
                // seconds.
                x += (left ? -680 : 680) * (1 - Ease(age, 0, 0.55f));
                alpha *= Ease(age, 0, .3f);
            }
            if (cue == p + "-exit") { x += (left ? -740 : 740) * Ease(age, 0, 0.5f); alpha *= 1 - Ease(age, 0.15f, 0.35f); }
            if (cue == p + "-nod") y += 10f * Mathf.Sin(Mathf.PI * Mathf.Clamp01(age / 0.6f));
            // During insert cues, both actors move to the screen edges and shrink, leaving the
            // centre for the insert card.
            if (EpisodeInsertCue(cue)) { x = left ? 220 : 1060; h *= 0.83f; }
            if (cue == "photo-ready" || cue == "photo-countdown" || cue == "photo-shutter")
            {
                float target = left ? 475 : 815;
                // Compares only the part before the first hyphen. For example, "childhood-smile"
                // after "childhood" still counts as the same actor, so it slides toward the camera
                // position instead of jumping.
                bool same = who.Split('-')[0] == previous?.Split('-')[0] && oldPose.w > 0;
                x = Mathf.Lerp(same ? oldPose.x : x, target, Ease(age, 0, 0.55f));
                h *= 0.93f;
                // The countdown bob is a sine of 3 units that stops changing after three seconds.
                if (cue == "photo-countdown") y += 3f * Mathf.Sin(Mathf.Min(age, 3f) * Mathf.PI);
            }
            SetPortrait(image, x, y, h, alpha);
            string speakingPrefix = story.beats[BeatIndex].speaker switch { "夏希" => "childhood", "琴音" => "daughter", _ => null };
            // When the speaker matches one of the two names, the other actor is dimmed to 90%
            // brightness. With any other speaker, both stay at full brightness.
            float brightness = speakingPrefix == null || who.StartsWith(speakingPrefix) ? 1f : 0.9f;
            image.color = new Color(brightness, brightness, brightness, image.color.a);
        }
        // ---------------- 小話の動画 ----------------
        /// <summary>動画イベント中か（画面を動画が覆っている間）。</summary>
        public bool MovieActive => movieRoot != null;
        /// <summary>動画の準備完了か。</summary>
        public bool MoviePrepared => moviePlayer != null && moviePlayer.isPrepared;
        /// <summary>動画の再生に失敗したか（失敗しても「次へ」で話を続けられる）。</summary>
        public bool MovieFailed => movieFailed;
        /// <summary>回帰試験用：再生中の経過秒。</summary>
        public double MovieTime => moviePlayer != null ? moviePlayer.time : 0;
        /// <summary>回帰試験用：再生中のフレーム番号。</summary>
        public long MovieFrame => moviePlayer != null ? moviePlayer.frame : -1;
        /// <summary>回帰試験用：映像を描いている RawImage。</summary>
        public RawImage MovieImage => movieImage;

        /// <summary>
        /// Covers the stage with a black panel that holds the video texture and a status label. It
        /// hides portraits, dialogue, the place tag and props, then prepares the clip. Playback
        /// starts through MovieReady and SyncMoviePlayback, and any setup failure becomes
        /// FailMovie, so the story can continue.
        /// </summary>
        private void BeginMovie(string resource)
        {
            EndMovie();
            movieFinished = false; movieFailed = false;
            moviePrepareAge = 0; moviePlayAge = 0;
            movieRoot = Panel("EventMovie", stage, 0, 0, 1280, 720, Color.black).rectTransform;
            // Placing the movie at the advance area's old index pushes the advance area above it,
            // so clicks on the stage still reach Advance while the movie covers the portraits.
            movieRoot.SetSiblingIndex(stage.Find("AdvancePrologue").GetSiblingIndex()); // 進行ボタンより下
            movieImage = Rect("EventMovieImage", movieRoot, 0, 0, 1280, 720).gameObject.AddComponent<RawImage>();
            movieImage.raycastTarget = false;
            movieImage.color = Color.white;
            // 準備中／失敗時に出す文字。
            movieMessage = Label("EventMovieStatus", movieRoot, "映像を開いています…", 190, 315, 900, 80, 25);
            movieMessage.alignment = TextAlignmentOptions.Center;
            // 再生中は立ち絵・字幕・地名の札を隠す。
            childhood.gameObject.SetActive(false); daughter.gameObject.SetActive(false); school.gameObject.SetActive(false);
            dialogueRoot.gameObject.SetActive(false);
            place.transform.parent.gameObject.SetActive(false); // 地名の札
            memoGroup.alpha = 0; phone.SetActive(false); sketch.SetActive(false);
            nextLabel.text = "映像を飛ばす";
            try
            {
                var clip = Resources.Load<VideoClip>(resource);
                if (clip == null) { FailMovie("missing clip: " + resource); return; }
                // The render target is cleared to black before it is shown, so nothing undefined
                // appears before the first decoded frame.
                movieTarget = new RenderTexture(1280, 720, 0, RenderTextureFormat.ARGB32)
                { name = "Story trailer target", filterMode = FilterMode.Bilinear };
                movieTarget.Create();
                RenderTexture prev = RenderTexture.active;
                RenderTexture.active = movieTarget;
                GL.Clear(true, true, Color.black);
                RenderTexture.active = prev;
                movieImage.texture = movieTarget;
                moviePlayer = movieRoot.gameObject.AddComponent<VideoPlayer>();
                moviePlayer.playOnAwake = false;
                moviePlayer.isLooping = false;
                moviePlayer.source = VideoSource.VideoClip;
                moviePlayer.clip = clip;
                moviePlayer.renderMode = VideoRenderMode.RenderTexture;
                moviePlayer.targetTexture = movieTarget;
                moviePlayer.aspectRatio = VideoAspectRatio.FitInside;
                moviePlayer.audioOutputMode = VideoAudioOutputMode.None;
                // Playback follows game time. waitForFirstFrame holds the clock until a frame is
                // ready, and skipOnDrop is off, so slow decoding delays frames instead of dropping
                // them.
                moviePlayer.timeUpdateMode = VideoTimeUpdateMode.GameTime;
                moviePlayer.waitForFirstFrame = true;
                moviePlayer.skipOnDrop = false; // フレームを飛ばさない
                moviePlayer.prepareCompleted += MovieReady;
                moviePlayer.loopPointReached += MovieEnded;
                moviePlayer.errorReceived += MovieError;
                moviePlayer.Prepare();
            }
            catch (Exception error) { FailMovie(error.Message); }
        }

        /// <summary>
        /// Ignores callbacks from a player that has since been replaced or ended. It hides the
        /// loading text and starts playback only if the menu, focus and loading state allow it.
        /// </summary>
        private void MovieReady(VideoPlayer sender)
        {
            if (sender != moviePlayer || !MovieActive) return;
            movieMessage.gameObject.SetActive(false);
            SyncMoviePlayback();
        }

        private void MovieEnded(VideoPlayer sender)
        {
            // TickMovie reads this flag on the next Update and advances the story.
            if (sender == moviePlayer && MovieActive && !movieFailed) movieFinished = true;
        }

        private void MovieError(VideoPlayer sender, string message)
        {
            if (sender == moviePlayer && MovieActive) FailMovie(message);
        }

        /// <summary>動画を失敗扱いにして、「次へ」で話が続くようにする。</summary>
        private void FailMovie(string reason)
        {
            if (!MovieActive || movieFailed) return;
            movieFailed = true;
            if (moviePlayer != null) moviePlayer.Stop();
            movieMessage.text = "映像を再生できませんでした。\n「次へ」で話を続けられます。";
            movieMessage.gameObject.SetActive(true);
            nextLabel.text = "次へ　▶";
            Debug.LogWarning("Story trailer could not play: " + reason);
        }

        /// <summary>メニューやフォーカス喪失に合わせて映像を止める／戻す。</summary>
        private void SyncMoviePlayback()
        {
            if (!MovieActive || !MoviePrepared || movieFailed || movieFinished) return;
            bool wanted = !closed && !MenuOpen && !StudyLoading.Active &&
                (Application.isFocused || Application.isEditor);
            if (wanted && !moviePlayer.isPlaying) moviePlayer.Play();
            else if (!wanted && moviePlayer.isPlaying) moviePlayer.Pause();
        }

        /// <summary>終端なら次のビートへ進み、準備／再生の猶予切れなら失敗にする。</summary>
        private void TickMovie(float dt)
        {
            if (!MovieActive || movieFailed) return;
            // Marking this frame as an advance stops a click later in the same frame from skipping
            // the beat that follows the movie.
            if (movieFinished) { lastAdvanceFrame = Time.frameCount; AdvancePage(); return; }
            if (!MoviePrepared)
            {
                moviePrepareAge += dt; // ポーズ中は進まない
                if (moviePrepareAge >= 8f) FailMovie("prepare timeout");
            }
            else
            {
                moviePlayAge += dt;
                double limit = Math.Max(20d,
                    (moviePlayer.clip != null ? moviePlayer.clip.length : 0) + 10d);
                if (moviePlayAge >= limit) FailMovie("playback timeout");
            }
        }

        private void OnApplicationFocus(bool focused)
        {
            if (!focused && moviePlayer != null && moviePlayer.isPlaying) moviePlayer.Pause();
            else if (focused) SyncMoviePlayback();
        }

        private void OnApplicationPause(bool paused)
        {
            if (paused && moviePlayer != null && moviePlayer.isPlaying) moviePlayer.Pause();
            else if (!paused) SyncMoviePlayback();
        }

        /// <summary>
        /// Safe to call repeatedly, and used before each event beat, on Close and on destroy. It
        /// unhooks the events before stopping the player, so no late callback sees a half-cleared
        /// state. It then releases the render texture and shows the dialogue and place tag again.
        /// </summary>
        private void EndMovie()
        {
            if (moviePlayer != null)
            {
                moviePlayer.prepareCompleted -= MovieReady;
                moviePlayer.loopPointReached -= MovieEnded;
                moviePlayer.errorReceived -= MovieError;
                moviePlayer.Stop();
                moviePlayer.targetTexture = null;
                moviePlayer.clip = null;
                moviePlayer = null;
            }
            if (movieImage != null) movieImage.texture = null;
            if (movieTarget != null) { movieTarget.Release(); Destroy(movieTarget); movieTarget = null; }
            if (movieRoot != null) { movieRoot.gameObject.SetActive(false); Destroy(movieRoot.gameObject); movieRoot = null; }
            movieImage = null; movieMessage = null;
            movieFinished = false; movieFailed = false;
            if (dialogueRoot != null) dialogueRoot.gameObject.SetActive(true);
            if (place != null) place.transform.parent.gameObject.SetActive(true);
        }

        #region 小話の挿入画像とカメラ演出
        public string EpisodeModeLabel => episodeModeText?.text;
        public float EpisodeInsertAlpha => episodeInsert?.alpha ?? 0;
        public int EpisodeTeaCharacters => episodeFanTea?.maxVisibleCharacters ?? 0;
        public RawImage EpisodeInsertImage => episodeInsertImage;
        public float EpisodeFlashAlpha => episodeCameraFlash != null ? episodeCameraFlash.color.a : 0;

        /// <summary>
        /// Decides, before age is reset, whether timers carry over. Only a beat directly after the
        /// previous one counts as continuous. If a fan-note beat lasted 2 seconds and fan-tea
        /// follows, the insert timer becomes 2, so the card does not fade in again. The cue timer
        /// carries over only when the cue repeats.
        /// </summary>
        private void BeginEpisodeStageBeat(int index)
        {
            var cue = story.beats[index].cue;
            bool continuous = index == previousEpisodeBeat + 1;
            bool insertContinues = continuous && EpisodeInsertCue(cue) && EpisodeInsertCue(previousEpisodeCue);
            episodeInsertElapsed = insertContinues ? episodeInsertElapsed + age : 0f;
            episodeCueElapsed = continuous && cue == previousEpisodeCue ? episodeCueElapsed + age : 0f;
            previousEpisodeCue = cue;
            previousEpisodeBeat = index;
        }

        /// <summary>
        /// Clears any flash and disarms it when the pause menu opens, so the white frame does not
        /// linger behind the menu.
        /// </summary>
        private void PauseEpisodeStage()
        {
            if (episodeCameraFlash == null) return;
            episodeFlashArmed = false;
            episodeCameraFlash.color = Color.clear;
        }

        /// <summary>
        /// Empty whenever the viewfinder is hidden, even if the label still holds the last number.
        /// </summary>
        public string EpisodeCountdown =>
            episodeCountdown != null && episodeCameraFrame.activeSelf ? episodeCountdown.text : "";

        private static bool EpisodeInsertCue(string cue) =>
            cue == "blocks-photo" || cue == "fan-note" || cue == "fan-tea" || cue == "fan-thanks";

        /// <summary>
        /// Adds the event-only elements once, after Create. It loads only the insert art the script
        /// uses, adds the playback-mode badge, moves the place tag right to make room for it, and
        /// builds the insert card, viewfinder and flash. Finally it returns the curtain and menu to
        /// the top of the drawing order.
        /// </summary>
        private void CreateEpisodeStage()
        {
            // 挿入画像は使う小話のときだけ読み込む。
            if (story.beats.Any(b => b.cue == "blocks-photo"))
                LoadEventTexture("episode-blocks", "Events/BlocksInnPhoto");
            if (story.beats.Any(b => b.cue?.StartsWith("fan-") == true))
                LoadEventTexture("episode-fan", "Events/UchiwaBlank");
            var modeColor = PlaybackMode == StoryPlaybackMode.Preview ? OnsenStyle.Tea : OnsenStyle.Indigo;
            var mode = Panel("EpisodeReadMode", stage, 34, 25, 116, 36, modeColor).transform;
            episodeModeText = Label("EpisodeReadModeLabel", mode, PlaybackMode switch
            {
                StoryPlaybackMode.Preview => "試し読み",
                StoryPlaybackMode.Recollection => "回想",
                _ => "今回の小話"
            }, 0, 0, 116, 36, 18);
            episodeModeText.alignment = TextAlignmentOptions.Center;
            var placeRoot = (RectTransform)place.transform.parent;
            // The badge spans x = 34 to 150, so the place tag starts at x = 160.
            placeRoot.anchoredPosition = new Vector2(160, -25);
            placeRoot.sizeDelta = new Vector2(638, 36);
            place.rectTransform.sizeDelta = new Vector2(620, 28);
            // 中央の挿入画像。紙と影で組む。
            RectTransform rect;
            rect = Rect("EpisodeInsert", stage, 425, 112, 430, 402);
            episodeInsert = rect.gameObject.AddComponent<CanvasGroup>();
            episodeInsert.blocksRaycasts = false;
            Panel("InsertShadow", rect, 5, 7, 430, 402, new Color(0.06f, 0.10f, 0.09f, 0.33f));
            Panel("InsertPaper", rect, 0, 0, 430, 402, new Color(0.98f, 0.96f, 0.89f));
            episodeInsertImage = Rect("EpisodeInsertImage", rect, 14, 14, 402, 306).gameObject.AddComponent<RawImage>();
            episodeInsertImage.raycastTarget = false;
            episodeInsertTitle = Label("EpisodeInsertTitle", rect, "", 18, 335, 394, 48, 23);
            episodeInsertTitle.color = OnsenStyle.Indigo;
            // Text on the paper card uses the plain font material instead of the outlined copy,
            // because it is drawn as ink on a light background.
            episodeInsertTitle.fontSharedMaterial = font.material;
            episodeInsertTitle.alignment = TextAlignmentOptions.Center;
            episodeFanBase = Label("FanBaseNote", rect, "がんばれ、\nあと少し", 68, 50, 294, 75, 24);
            episodeFanTea = Label("FanTeaNote", rect, "冷たいお茶、\n入れてきます", 68, 130, 294, 65, 20);
            episodeFanThanks = Label("FanThanksNote", rect, "ありがとう", 115, 193, 200, 32, 18);
            foreach (var medium in new[] { episodeFanBase, episodeFanTea, episodeFanThanks })
            {
                medium.fontSharedMaterial = font.material;
                medium.color = OnsenStyle.Tea;
                medium.alignment = TextAlignmentOptions.Center;
                medium.fontStyle = FontStyles.Bold;
            }
            episodeFanThanks.color = OnsenStyle.Plum;
            episodeInsert.alpha = 0;
            // The background is the stage's first child, with the three portraits after it. Index
            // 4 therefore places the card above the portraits and below the dialogue gradient and
            // text.
            rect.SetSiblingIndex(background.transform.GetSiblingIndex() + 4);
            // カメラのファインダー枠とセルフタイマー。
            rect = Rect("EpisodeCameraFrame", stage, 325, 109, 630, 378);
            episodeCameraFrame = rect.gameObject;
            foreach (var corner in new[] { new Vector2(0,0), new Vector2(630,0), new Vector2(0,378), new Vector2(630,378) })
            {
                // Each corner gets a 36×4 horizontal bar and a 4×36 vertical bar. Offsets such as
                // 594 = 630 - 36 and 342 = 378 - 36 keep each bar inside the 630×378 frame.
                var x = corner.x == 0 ? 0 : 594;
                var y = corner.y == 0 ? 0 : 374;
                Panel("ViewfinderCorner", rect, x, y, 36, 4, OnsenStyle.Paper);
                Panel("ViewfinderCorner", rect, corner.x == 0 ? 0 : 626, corner.y == 0 ? 0 : 342, 4, 36, OnsenStyle.Paper);
            }
            var countdownLegend = Label("CameraTimerHeading", rect, "セルフタイマー", 180,10,270,38,22);
            countdownLegend.alignment = TextAlignmentOptions.Center;
            episodeCountdown = Label("CameraTimer", rect, "", 260,72,110,100,66);
            episodeCountdown.alignment = TextAlignmentOptions.Center;
            episodeCameraFrame.SetActive(false);
            episodeCameraFlash = Panel("EpisodeCameraFlash", stage, 0,0,1280,720, new Color(1,1,1,0));
            episodeCameraFlash.raycastTarget = false;
            // 暗転とメニューを最前面に戻す。
            curtain.transform.SetAsLastSibling();
            pausePanel.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Applied every frame after the actors. It fades the insert card in using the carried-over
        /// insert time, and reveals the fan notes using the carried-over cue time. It also sets the
        /// viewfinder countdown and the decaying shutter flash.
        /// </summary>
        private void ApplyEpisodeStage(PrologueBeat beat)
        {
            bool insert = EpisodeInsertCue(beat.cue);
            episodeInsert.gameObject.SetActive(insert);
            if (insert)
            {
                episodeInsert.alpha = Ease(episodeInsertElapsed + age, 0, sceneCut);
                bool photo = beat.cue == "blocks-photo";
                episodeInsertImage.texture = textures[photo ? "episode-blocks" : "episode-fan"];
                var imageRect = episodeInsertImage.rectTransform;
                imageRect.anchoredPosition = photo ? new Vector2(14,-14) : new Vector2(40,-8);
                imageRect.sizeDelta = photo ? new Vector2(402,306) : new Vector2(350,383);
                episodeInsertTitle.text = photo ? "お客様が作った、積み木の旅館" : "";
                episodeFanBase.gameObject.SetActive(!photo);
                // The tea note appears from fan-tea onward. The thanks note appears only on
                // fan-thanks, where the tea note is shown in full immediately.
                episodeFanTea.gameObject.SetActive(!photo && beat.cue != "fan-note");
                episodeFanThanks.gameObject.SetActive(beat.cue == "fan-thanks");
                if (!photo)
                {
                    // Reveals up to 40 tea-note characters over 0.8 seconds. The thanks note
                    // reveals up to 20 characters, starting 0.15 seconds into the cue.
                    episodeFanTea.maxVisibleCharacters =
                        Mathf.FloorToInt(40 * (beat.cue == "fan-thanks" ? 1 : Ease(episodeCueElapsed + age, 0, 0.8f)));
                    episodeFanThanks.maxVisibleCharacters =
                        Mathf.FloorToInt(20 * Ease(episodeCueElapsed + age, sceneFade, 0.8f));
                }
            }
            // 撮影のビートではファインダー枠とカウントダウンを出す。
            bool camera = beat.cue == "photo-ready" || beat.cue == "photo-countdown" || beat.cue == "photo-shutter";
            episodeCameraFrame.SetActive(camera);
            if (camera)
            {
                // Walks back to the first beat of the current run of countdown beats. The first
                // countdown beat shows 3, the next 2 and the next 1; any further countdown beats
                // keep showing 1.
                var first = BeatIndex; while (first > 0 && story.beats[first - 1].cue == "photo-countdown") first--;
                episodeCountdown.text = beat.cue == "photo-countdown" ? Mathf.Max(1, 3 - (BeatIndex - first)).ToString() : "";
            }
            // シャッターのビートでは白く光らせてすぐ消す。
            float flash = episodeFlashArmed && age < sceneCut ? 0.68f * (1 - Mathf.Clamp01(age / sceneCut)) : 0;
            episodeCameraFlash.color = new Color(1, 1, 1, flash);
        }
        #endregion
    }
}
