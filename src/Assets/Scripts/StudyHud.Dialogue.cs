/*
 * Builds StudyHud's story-reading screens and its timed business subtitle. ShowDialogue lays out a
 * full-stage illustration, an optional standing figure and a speech box. It then pages through an
 * array of beats using local closures that share one page index, and navigation ends in the done
 * or back callbacks. ReportConversation turns a report's id into a fixed short conversation, and
 * ShowStoryLibrary lists saved reports, opening either that conversation or the plain report and
 * returning to itself afterwards. ShowBusinessSubtitle fills a lazily created overlay and starts
 * an eight-second timer that TickBusinessSubtitle counts down only while the overlay may be shown.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DralaRo
{
    public sealed partial class StudyHud : MonoBehaviour
    {
        // ---------------- Dialogue beats ----------------

        void ShowDialogue(string heading, DialogueBeat[] beats, System.Action done, System.Action back, string finish, Texture2D finalIllustration = null, System.Action skip = null, bool paceHomecoming = false, int startPage = 0)
        {
            // The illustration fills the whole stage (object-fit: cover).
            Modal(heading, 1120, 728).gameObject.SetActive(false);
            // The panel that Modal returns is deactivated, and every layer below hangs from modal,
            // beginning with a backdrop stretched to its full size.
            RectTransform backdrop = Rect("StoryBackdrop", modal, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            RawImage art = Rect("Scenery", backdrop, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero).gameObject.AddComponent<RawImage>();
            art.raycastTarget = false;     // clicks still pass through to the UI
            AspectRatioFitter cover = art.gameObject.AddComponent<AspectRatioFitter>();
            cover.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;   // fill all four edges, cropping the overflow
            RawImage standing = null;
            // The standing-figure layer is built only when at least one beat names a
            // standingPortrait. When it exists, Apply hides the speech-box bust on every page,
            // even for beats that fall back to a speaker-based figure.
            if (System.Linq.Enumerable.Any(beats, beat => { return beat.standingPortrait != null; }))
            {
                // Both anchors share x 0.725 and run from just below the bottom to near the top,
                // so the figure's height follows the backdrop and HeightControlsWidth derives its
                // width from the ratio that Apply sets.
                RectTransform portrait = Rect("StandingPortrait", backdrop, new Vector2(0.725f, -0.069f), new Vector2(0.725f, 0.935f), Vector2.zero, Vector2.zero);
                portrait.pivot = new Vector2(0.5f, 0.5f);
                standing = portrait.gameObject.AddComponent<RawImage>();
                standing.raycastTarget = false;
                AspectRatioFitter standingFit = portrait.gameObject.AddComponent<AspectRatioFitter>();
                standingFit.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
            }
            // The speech box is a 196-unit strip across the bottom. The stage is a centred area
            // inside it, 1210 wide (offsets -605 to 605) and 228 tall, so it rises above the box;
            // it holds the bust, name, line and controls.
            RectTransform box = Rect("SpeechBox", modal, new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 0), new Vector2(0, 196));
            box.gameObject.AddComponent<DialogueInkWash>().raycastTarget = false;
            RectTransform stage = Rect("StoryStage", box, new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(-605, 0), new Vector2(605, 228));
            RawImage face = ReportPortrait(stage, Vector2.zero, new Vector2(0, -1), 240);
            face.rectTransform.sizeDelta = new Vector2(240, 280);   // give the bust a little extra room
            RectTransform placePlate = FlatPaper("StoryPlacePlate", modal, new Vector2(0, 1), new Vector2(0, 1), new Vector2(32, -69), new Vector2(210, -29), new Color(0.073f, 0.150f, 0.160f, 0.78f));
            FlatPaper("LocationAccent", placePlate, Vector2.zero, new Vector2(0, 1), new Vector2(0, 7), new Vector2(3, -7), TravelGold);
            TextMeshProUGUI place = Text("StoryPlace", placePlate, "", Vector2.zero, Vector2.one, new Vector2(16, 0), new Vector2(-10, 0), 18, TravelCream, TextAlignmentOptions.MidlineLeft);
            TextMeshProUGUI speaker = Text("DialogueSpeaker", stage, "", new Vector2(0, 1), Vector2.one, new Vector2(250, -52), new Vector2(-12, -10), 23, TravelGold, TextAlignmentOptions.MidlineLeft);
            speaker.fontStyle = FontStyles.Bold; speaker.lineSpacing = 0;
            RectTransform rule = FlatPaper("SpeechRule", stage, new Vector2(0, 1), Vector2.one, new Vector2(250, -55), new Vector2(-10, -54), new Color(0.900f, 0.790f, 0.570f, 0.450f));
            // The dialogue text scrolls between x 250, just right of the 240-wide bust, and the
            // stage's right edge, leaving 53 units below for the counter and buttons.
            RectTransform lines = Scroll("DialogueScroll", stage, new Vector2(250, 53), new Vector2(-5, -66));
            ScrollRect viewport = lines.GetComponentInParent<ScrollRect>();
            RectTransform layout = Row(lines, "DialogueRow", 82, Color.clear);
            TextMeshProUGUI line = Text("DialogueLine", layout, "", Vector2.zero, Vector2.one, new Vector2(0, 0), new Vector2(-6, 0), StudyPreferences.DialoguePoints, TravelCream, TextAlignmentOptions.TopLeft);
            line.lineSpacing = 3;
            TextMeshProUGUI count = Text("StoryPosition", stage, "", Vector2.zero, Vector2.zero, new Vector2(250, 9), new Vector2(380, 48), 16, new Color(0.810f, 0.840f, 0.790f), TextAlignmentOptions.MidlineLeft);
            // startPage is clamped to a real beat index, but beats still needs at least one
            // element, because Apply reads beats[page].
            int page = Mathf.Clamp(startPage, 0, beats.Length - 1);
            // next is assigned only after the closures below are declared, but before the first
            // Apply call, which sets next.interactable. Apply must therefore not run before
            // DialogueControl has created the button.
            Button next = null;
            StudyStoryCurtain tableCurtain = null;
            // Apply redraws the whole view from beats[page]: portrait, scenery, standing figure,
            // place, speaker, line and counter.
            void Apply()
            {
                DialogueBeat beat = beats[page];
                SetReportPortrait(face, beat.speaker, beat.expression);
                // Scenery is chosen in order: finalIllustration (last page only), then the
                // Resources path "StoryScenery/" plus the beat's scenery, then the bare scenery
                // name. If nothing is found, the art is left empty.
                art.texture = (page == beats.Length - 1 ? finalIllustration : null) ?? Resources.Load<Texture2D>("StoryScenery/" + beat.scenery) ?? Resources.Load<Texture2D>(beat.scenery);
                // When no texture loads, the fitter keeps the previous page's ratio.
                if (art.texture != null) cover.aspectRatio = (float)art.texture.width / art.texture.height;
                if (standing != null)
                {
                    // ?? binds looser than +, so an explicit standingPortrait wins outright.
                    // Otherwise the name is built from the speaker: speaker 夏希 with expression
                    // Smile gives "NatsukiStandingSmile". Any other speaker maps to null, which
                    // yields a name starting with "Standing", and the next step treats that as no
                    // figure.
                    string figure = beat.standingPortrait ?? (beat.speaker == "夏希" ? "Natsuki" : beat.speaker == "琴音" ? "Kotone" : null) + "Standing" + beat.expression;
                    standing.texture = figure.StartsWith("Standing") ? null : Resources.Load<Texture2D>("Innkeepers/" + figure);
                    // Hiding the bust is unconditional here, so while a standing layer exists the
                    // bust never shows.
                    standing.enabled = standing.texture != null; face.enabled = false;
                    // The ratio is updated only when a figure texture actually loaded.
                    if (standing.enabled) standing.GetComponent<AspectRatioFitter>().aspectRatio = (float)standing.texture.width / standing.texture.height;
                }
                place.text = beat.place;
                speaker.text = beat.speaker;
                line.text = beat.line;
                // Every page but the last shows "page / total", while the last shows an
                // ideographic space. With four beats the counter reads 1 / 4, 2 / 4, 3 / 4, then
                // blank.
                count.text = (page == beats.Length - 1 ? "　" : (page + 1) + " / " + beats.Length);
                // Forcing a canvas update first lets the scroll content resize to the new line
                // before the view jumps back to the top (normalized position 1).
                Canvas.ForceUpdateCanvases(); viewport.verticalNormalizedPosition = 1;
                next.interactable = true;
            }
            // Go clamps the new page, so stepping past either end reapplies the same beat. If a
            // curtain exists and the scenery differs between the old and new beat, Apply is handed
            // to ChangeScene with its timing values. Otherwise Apply runs at once.
            void Go(int offset) { int from = page; page = Mathf.Clamp(page + offset, 0, beats.Length - 1); if (tableCurtain != null && beats[from].scenery != beats[page].scenery) tableCurtain.ChangeScene(Apply, 0.35f, 0.18f, 0.68f); else Apply(); }
            void Previous()
            {
                // On the first beat, Previous leaves the dialogue through back instead of moving.
                if (page == 0) { back?.Invoke(); return; }
                Go(-1);
            }
            void Next()
            {
                // On the last beat, Next finishes through done. Right-click bypasses this and
                // calls Go(1), which on the last beat only reapplies it.
                if (page < beats.Length - 1) Go(1);
                else done?.Invoke();
            }
            // Control offsets are measured from the stage's bottom-right corner: next spans x -184
            // to -5, previous -438 to -345, and skip -340 to -194.
            next = DialogueControl("StoryNext", stage, "次へ　›", -184, -5, Next, true);
            // Previous, skip, the mouse hint and the curtain exist only for multi-beat dialogues.
            // A single beat shows just the next control, which calls done.
            if (beats.Length > 1)
            {
                DialogueControl("StoryPrev", stage, "戻る", -438, -345, Previous, false);
                // Skip falls back to done when no separate skip action is given.
                DialogueControl("StorySkip", stage, "読み飛ばす", -340, -194, skip ?? done);
            }
            if (beats.Length > 1)
            {
                Text("StoryMouseHint", stage, "右クリックで次へ", Vector2.zero, Vector2.zero, new Vector2(390, 9), new Vector2(584, 48), 16, new Color(0.810f, 0.840f, 0.790f), TextAlignmentOptions.MidlineLeft);
                // The curtain covers the whole modal and is added after the other layers. Its
                // RightClick hook advances one beat through Go.
                RectTransform storyCurtain = Rect("StoryCurtain", modal, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
                tableCurtain = storyCurtain.gameObject.AddComponent<StudyStoryCurtain>();
                tableCurtain.RightClick = () => Go(1);
            }
            // storyBack is pointed at this dialogue's Previous, so invoking it steps back exactly
            // as the previous control does.
            storyBack = Previous;
            Apply();
            // With paceHomecoming, the opening beat also runs a curtain transition with no
            // callback and a zero first timing. For a single beat tableCurtain is null and nothing
            // happens.
            if (paceHomecoming) {
                tableCurtain?.ChangeScene(null, 0f, 0.18f, 0.68f);
            }
            // Keyboard focus goes to the control created under the id StoryNext.
            FocusModalControl("StoryNext");
        }

        /// <summary>
        /// Builds a text button anchored to the bottom-right of parent, spanning x offsets left to
        /// right and y 6 to 49. The clear outer Image takes the clicks, while a white child face
        /// carries the tint from the button colours. Primary controls get a faint resting tint,
        /// larger type and the gold label colour.
        /// </summary>
        Button DialogueControl(string id, Transform parent, string caption, float left, float right,
            System.Action action, bool primary = false)
        {
            RectTransform rect = FlatPaper(id, parent, new Vector2(1, 0), new Vector2(1, 0),
                new Vector2(left, 6), new Vector2(right, 49), Color.clear);
            // Raycasts are turned on so the fully transparent container still receives clicks.
            rect.GetComponent<Image>().raycastTarget = true;
            Button button = rect.gameObject.AddComponent<Button>();
            RectTransform face = FlatPaper("MovingFace", rect, Vector2.zero, Vector2.one,
                Vector2.zero, Vector2.zero, Color.white);
            button.targetGraphic = face.GetComponent<Image>();
            ColorBlock colors = button.colors;
            colors.normalColor = primary ? new Color(0.650f, 0.760f, 0.690f, 0.180f) : Color.clear;
            colors.selectedColor = new Color(0.650f, 0.760f, 0.690f, 0.300f);
            colors.highlightedColor = new Color(0.650f, 0.760f, 0.690f, 0.360f);
            colors.pressedColor = new Color(0.650f, 0.760f, 0.690f, 0.500f);
            button.colors = colors;
            rect.gameObject.AddComponent<StudyUiLift>().face = face;
            TextMeshProUGUI label = Text("Label", rect, caption, Vector2.zero, Vector2.one,
                new Vector2(4, 0), new Vector2(-4, 0), primary ? 19 : 17, primary ? TravelGold : TravelCream, TextAlignmentOptions.Center);
            label.lineSpacing = 0;
            // The lambda looks up and calls action only when the button is clicked.
            button.onClick.AddListener(() => action());
            return button;
        }

        /// <summary>
        /// Set true only when ShowStoryLibrary opens.
        /// </summary>
        public bool StoryLibraryOpen { get; private set; }

        /// <summary>
        /// True while the subtitle timer has time left, whether or not the overlay is currently
        /// visible.
        /// </summary>
        public bool BusinessSubtitleBusy { get { return 0f < businessRemaining; } }
        /// <summary>
        /// Zeroing the timer hides the overlay now and keeps the next tick from showing it again
        /// until ShowBusinessSubtitle restarts the timer.
        /// </summary>
        public void ClearBusinessSubtitle()
        {
            businessRemaining = 0f;
            if (null != businessSubtitle) {
                businessSubtitle.gameObject.SetActive(false);
            }
        }

        public void ResetStoryLibraryView()
        {
        }

        void RememberStoryLibraryPosition() { }

        public void ShowBusinessSubtitle(BusinessReport report)
        {
            // Null reports are ignored. The overlay and its portrait, speaker and line texts are
            // created once under root and reused for every later report.
            if (report == null) return;
            if (null == businessSubtitle)
            {
                businessSubtitle = Rect("BusinessSubtitle", root, new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(-350, 195), new Vector2(350, 302));
                Image background = businessSubtitle.gameObject.AddComponent<Image>();
                background.color = new Color(0.080f, 0.150f, 0.140f, 0.900f);
                background.raycastTarget = false;
                CanvasGroup group = businessSubtitle.gameObject.AddComponent<CanvasGroup>();
                // Neither the background nor the group blocks raycasts, so the overlay never takes
                // pointer input away from what lies underneath.
                group.blocksRaycasts = false;
                group.interactable = false;
                businessPortrait = ReportPortrait(businessSubtitle, new Vector2(0, 0.5f), new Vector2(8, -46), 92);
                businessSpeaker = Text("ReportSpeaker", businessSubtitle, "", new Vector2(0, 1), Vector2.one, new Vector2(20, -34), new Vector2(-20, -9), 19, new Color(0.970f, 0.820f, 0.520f), TextAlignmentOptions.TopLeft);
                businessSpeaker.fontStyle = FontStyles.Bold;
                businessLine = Text("ReportSubtitle", businessSubtitle, "", Vector2.zero, Vector2.one, new Vector2(20, 10), new Vector2(-20, -40), 21, Color.white, TextAlignmentOptions.MidlineLeft);
                businessLine.lineSpacing = 0;
                businessLine.enableAutoSizing = false;
            }
            SetReportPortrait(businessPortrait, report.speaker, report.expression);
            // Text starts at x 112 when the portrait shows (the portrait sits at x 8 and is 92
            // wide), and at x 20 when it doesn't.
            float textLeft = businessPortrait.enabled ? 112 : 20;
            businessSpeaker.rectTransform.offsetMin = new Vector2(textLeft, -34);
            businessLine.rectTransform.offsetMin = new Vector2(textLeft, 10);
            businessSpeaker.text = report.speaker + " ／ " + report.title;
            businessLine.text = report.text;
            // Each report restarts an eight-second display. Calling the tick now sizes and shows
            // it without waiting for the next tick.
            businessRemaining = 8f;
            TickBusinessSubtitle();
        }

        void TickBusinessSubtitle()
        {
            if (null == businessSubtitle) return;
            // The overlay is shown only while time remains, the phase is Planning or Operating,
            // and none of the listed overlays, tool, loading screen or tutorial is active.
            bool visible = businessRemaining > 0f && !game.World.ConnectionTraceVisible && !ModalOpen && !StudyLoading.Active
                && !buildOpen && !managementOpen && !game.Tool.HasValue && !TutorialRules.Active(game.Save)
                && (game.Phase == StudyPhase.Planning || game.Phase == StudyPhase.Operating);
            // Font size follows the dialogue-size preference on every tick, so a preference change
            // applies at once.
            businessLine.fontSize = StudyPreferences.DialoguePoints;
            // Width is capped at 780 and kept 30 units clear of each side: a 1280-wide root gives
            // 780, a 700-wide root gives 640.
            float width = Mathf.Min(780f, root.rect.width - 60f);
            // Height fits the wrapped text at the overlay width minus the text's left inset and 20
            // more, plus 58 for the heading and padding, and is never below 107. At width 780 with
            // a portrait, the text wraps at 648.
            float height = Mathf.Max(107f, businessLine.GetPreferredValues(businessLine.text, width - businessLine.rectTransform.offsetMin.x - 20f, float.PositiveInfinity).y + 58f);
            // The overlay is lifted from 195 to 395 while newsToast is active in the hierarchy.
            float bottom = null != newsToast && newsToast.gameObject.activeInHierarchy ? 395 : 195;
            businessSubtitle.offsetMin = new Vector2(-width / 2f, bottom);
            businessSubtitle.offsetMax = new Vector2(width / 2f, bottom + height);
            businessSubtitle.gameObject.SetActive(visible);
            if (visible)
            {
                // Time runs down only while the overlay is visible, and uses unscaled time so the
                // game's time scale doesn't affect it. Time spent hidden does not count against
                // the eight seconds.
                businessRemaining = Mathf.Max(0f, businessRemaining - Time.unscaledDeltaTime);
                // Moving to the last sibling keeps it drawn over root's other children.
                businessSubtitle.SetAsLastSibling();
            }
        }

        // ---------------- Story record ----------------

        static DialogueBeat[] ReportConversation(BusinessReport report)
        {
            // Inn and Bus fix the place label and scenery name for the two settings. GuestRoom and
            // Foothill are the names Apply looks up under StoryScenery. Protagonist lines are
            // built directly with a null last argument instead of through these helpers.
            DialogueBeat Inn(string who, string words, ReportExpression face)
            {
                return Standing("宿の和室", "GuestRoom", who, words, face);
            }
            DialogueBeat Bus(string who, string words, ReportExpression face)
            {
                return Standing("麓のバス停", "Foothill", who, words, face);
            }
            // Ids without a script return null, which ShowStoryLibrary reads as a plain report
            // with no conversation.
            return report.id switch {
                // ------- 宿の営業 -------
                "reception-practice" => new DialogueBeat[] {
                    Inn("夏希", "暖簾よし。あんた、そこで何してるの？", ReportExpression.Normal),
                    new DialogueBeat("宿の和室", "GuestRoom", "主人公", "俺、どこに立ってればいい？　帳場か？", ReportExpression.Normal, null),
                    Inn("琴音", "まず一歩、横へ。社長さんが宿の名前を隠してるわよ。", ReportExpression.Smile),
                    Inn("夏希", "ここ。私の隣。最初のお客さんくらい、一緒に迎えよ。", ReportExpression.Shy),
                },
                "first-guest" => new DialogueBeat[] {
                    Inn("夏希", "玄関、ちょっと見に来て。ほら、私たち三人のじゃない靴。", ReportExpression.Smile),
                    new DialogueBeat("宿の和室", "GuestRoom", "主人公", "ああ。もうちょい端に寄せとくか？", ReportExpression.Normal, null),
                    Inn("夏希", "ううん、そのままでいい。朝までここにあるんだなあって。……それだけ。", ReportExpression.Shy),
                },
                "first-review" => new DialogueBeat[] {
                    Inn("琴音", "審査票、届いたわ。夏希、開けてくれる？", ReportExpression.Normal),
                    Inn("夏希", "開けるけど、二人とも近い！　手元が暗いって。", ReportExpression.Serious),
                    new DialogueBeat("宿の和室", "GuestRoom", "主人公", "悪い。……お、宿の名前、ちゃんと載ってる。", ReportExpression.Normal, null),
                    Inn("琴音", "そこ、私にも見せて。点数はあとでいいから。", ReportExpression.Smile),
                },
                "first-anniversary" => new DialogueBeat[] {
                    Inn("夏希", "暖簾のこっち、ちょっと持って。", ReportExpression.Normal),
                    new DialogueBeat("宿の和室", "GuestRoom", "主人公", "このへんか？　去年よりは真っすぐだろ。", ReportExpression.Normal, null),
                    Inn("琴音", "去年は二人がいつまでも掛け直すから、ずっと外で待ってたのよ。", ReportExpression.Smile),
                    Inn("夏希", "琴音！　そういうときは声かけてよ！", ReportExpression.Shy),
                },
                "final-quarter" => new DialogueBeat[] {
                    Inn("琴音", "最終審査まで、あと三か月ね。最初の審査票、覚えてる？", ReportExpression.Normal),
                    new DialogueBeat("宿の和室", "GuestRoom", "主人公", "俺がなくしそうだからって琴音が預かったやつか。まだ持ってるのか？", ReportExpression.Normal, null),
                    Inn("琴音", "ええ。最後の一枚が来たら、隣に並べたいの。", ReportExpression.Smile),
                },

                // ------- 麓のバス停 -------
                "bus-arrival" => new DialogueBeat[] {
                    Bus("夏希", "バスを降りたお客さんに宿はどっちか聞かれてさ。つい「うちのほう」って言っちゃった。", ReportExpression.Shy),
                    Bus("琴音", "それで、その人ちゃんと着いたの？", ReportExpression.Smile),
                    Bus("夏希", "うん。一緒に歩いた。帰りのバスの時間まで聞かれちゃった。", ReportExpression.Smile),
                },

                // ------- 営業の小話 -------
                "idol-meeting" => new DialogueBeat[] {
                    Inn("琴音", "夏希、あの子の名前、もう言える？", ReportExpression.Normal),
                    Inn("夏希", "言えるわよ。お客さんに振りまで教わったし。……今ここでやれって顔しないで。", ReportExpression.Shy),
                    Inn("琴音", "あら。まだ何も言ってないわよ？", ReportExpression.Smile),
                },
                "footbath-socks" => new DialogueBeat[] {
                    Inn("夏希", "琴音、さっきから靴下片っぽ持って何してんの？", ReportExpression.Normal),
                    Inn("琴音", "落とし物よ。誰のか見ようと思ったら、ここ、みんな裸足でしょう？", ReportExpression.Serious),
                    Inn("夏希", "そりゃそうだ。上がり口で待とっか。一緒に聞いてあげる。", ReportExpression.Smile),
                },
                "office-nameplate" => new DialogueBeat[] {
                    Inn("琴音", "机がひとつに、湯呑みがひとつ。ここ、あなた専用だったかしら？", ReportExpression.Normal),
                    new DialogueBeat("宿の和室", "GuestRoom", "主人公", "……俺のだ。あと二つ持ってくる。", ReportExpression.Normal, null),
                    Inn("琴音", "お願い。お茶は私がいれるわ。", ReportExpression.Smile),
                },
                "first-operating-profit" => new DialogueBeat[] {
                    Inn("夏希", "今月の営業、初めて黒字だって。ねえ、赤鉛筆貸して。丸つけたい。", ReportExpression.Smile),
                    new DialogueBeat("宿の和室", "GuestRoom", "主人公", "ほい。……でかい丸だな。来月の欄まで行ってるぞ。", ReportExpression.Normal, null),
                    Inn("夏希", "ほんとだ。……ま、数字は読めるでしょ。", ReportExpression.Shy),
                },
                "operating-deficit" => new DialogueBeat[] {
                    new DialogueBeat("宿の和室", "GuestRoom", "主人公", "今月の赤字、あとで俺が帳簿見とくよ。二人は先に休んでて。", ReportExpression.Normal, null),
                    Inn("琴音", "じゃあ、その「あとで」に呼んで。どこで足が出たのか、私も知りたいわ。", ReportExpression.Serious),
                    Inn("夏希", "私、お茶いれてくる。そこ一人ぶん空けといて。", ReportExpression.Normal),
                },

                // ------- 表示・設備の積み立て -------
                "detached-room" => new DialogueBeat[] {
                    Inn("琴音", "離れまで、お客さまのつもりで歩いてみない？", ReportExpression.Normal),
                    Inn("夏希", "じゃ、私が鞄を二つ持つ。琴音、先に戸を開けないでよ？", ReportExpression.Normal),
                    Inn("琴音", "……もう手をかけてたわ。", ReportExpression.Shy),
                },
                "anime-visitors" => new DialogueBeat[] {
                    Inn("夏希", "みんな、同じ角で写真撮ってくね。あそこに何かあるの？", ReportExpression.Normal),
                    Inn("琴音", "さっき画面を見せてもらったの。同じ角度で撮りたいんですって。夏希も見てみる？", ReportExpression.Normal),
                    Inn("夏希", "ちょっと待って。私、さっきからずっとあそこ掃いてたんだけど……。", ReportExpression.Shy),
                },
                "airship-view" => new DialogueBeat[] {
                    Inn("琴音", "あ、今こっちに手を振ったわ。", ReportExpression.Smile),
                    Inn("夏希", "え、どこ？　……いいや、振っちゃえ。琴音も！", ReportExpression.Smile),
                    Inn("琴音", "もう振ってるわよ。", ReportExpression.Smile),
                },
                "watermill-lunch" => new DialogueBeat[] {
                    new DialogueBeat("宿の和室", "GuestRoom", "主人公", "なあ、あの人、そば食べ終わってからずっと窓のほう見てるぞ。", ReportExpression.Normal, null),
                    Inn("夏希", "あの席、水車がちょうど正面なのよ。お盆取って。器だけ下げてくる。", ReportExpression.Normal),
                    new DialogueBeat("宿の和室", "GuestRoom", "主人公", "はいよ。……あ、ほんとだ。座るとよく見えるな。", ReportExpression.Normal, null),
                },
                "solar-tradeoff" => new DialogueBeat[] {
                    Inn("琴音", "太陽光の分、維持費が浮いたわ。ねえ、窓からも見てみて。", ReportExpression.Normal),
                    new DialogueBeat("宿の和室", "GuestRoom", "主人公", "うわ、こんなに並ぶのか。帳簿じゃ一行だったのに。", ReportExpression.Normal, null),
                },
                _                    => null
            };
        }

        public void ShowStoryLibrary()
        {
            // The save's story data is normalized before anything is read from it, then the log
            // modal opens and StoryLibraryOpen is set.
            StoryRules.Normalize(game.Save); RectTransform panel = Modal("報告記録", 1000, 730); StoryLibraryOpen = true;
            Text("ReportLogNote", panel, "夏希と琴音の小話と、これまでの営業報告。", new Vector2(0, 1), Vector2.one, new Vector2(35, -113), new Vector2(-35, -78), 18, Muted);
            Button("ReadHomecoming", panel, "帰郷を読み返す", new Vector2(1, 1), Vector2.one, new Vector2(-265, -115), new Vector2(-32, -73), OpenHomecoming, true);
            RectTransform content = Scroll("BusinessReportScroll", panel, new Vector2(32, 95), new Vector2(-32, -130));
            // Reports are listed in reverse of their stored order, so the last one stored appears
            // at the top.
            BusinessReport[] reports = game.Save.storyEvents.reports.AsEnumerable().Reverse().ToArray();
            // With no reports, a single placeholder row of height 112 is shown instead.
            if (reports.Length == 0) { RectTransform no = Row(content, "NoReports", 112, Color.clear); Text("NoReportsText", no, "まだ報告はありません。営業すると、月末の実績がここにも残ります。", Vector2.zero, Vector2.one, new Vector2(15, 18), new Vector2(-15, -18), 21, Muted); }
            foreach (BusinessReport report in reports)
            {
                RectTransform row = Row(content, "BusinessRecord_" + report.id, 128, Paper);
                RawImage portrait = ReportPortrait(row, new Vector2(0, 1), new Vector2(12, -88), 76);
                SetReportPortrait(portrait, report.speaker, report.expression);
                // Text starts at x 100 beside a portrait and at x 16 without one.
                int textLeft = portrait.enabled ? 100 : 16;
                // The heading stops at -156 from the right, leaving room for the read button,
                // which spans -144 to -12.
                TextMeshProUGUI heading = Text("ReportHeading", row, StudyRules.Date(report.month) + " ／ " + report.title + "　" + report.speaker, new Vector2(0, 1), Vector2.one, new Vector2(textLeft, -36), new Vector2(-156, -8), 18, Green); heading.fontStyle = FontStyles.Bold;
                // Each row looks up its own conversation, and the button's lambda captures that
                // row's value.
                DialogueBeat[] conversation = ReportConversation(report);
                Button("ReadReport", row, conversation != null ? "小話を読む" : "読む", new Vector2(1, 1), Vector2.one, new Vector2(-144, -43), new Vector2(-12, -5), () =>
                {
                    // Both paths pass ShowStoryLibrary as the way back, so leaving a conversation
                    // or a report rebuilds the log.
                    if (conversation != null) ShowEventBeats(report.title + "　" + StudyRules.Date(report.month), conversation, () => { }, ShowStoryLibrary, null, conversation);
                    else ShowBusinessReport(report, ShowStoryLibrary);
                }, true);
                TextMeshProUGUI text = Text("ReportText", row, report.text, Vector2.zero, Vector2.one, new Vector2(textLeft, 12), new Vector2(-16, -45), 21, Ink); text.lineSpacing = 0;
            }
            // Layout is forced first so each ReportText has a measured preferredHeight before the
            // rows are resized.
            Canvas.ForceUpdateCanvases();
            // Each row grows to fit its text plus 64 for the heading and padding, never below 128:
            // text 90 tall gives 154, while text 40 tall stays at 128. The placeholder row has no
            // ReportText and keeps its 112.
            foreach (Transform child in content) { TextMeshProUGUI textChild = child.GetComponentsInChildren<TextMeshProUGUI>().FirstOrDefault(text => text.name == "ReportText"); if (textChild != null) child.GetComponent<LayoutElement>().preferredHeight = Mathf.Max(128, textChild.preferredHeight + 64); }
            Button("CloseStories", panel, "戻る", new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(-140, 25), new Vector2(140, 75), CloseStories, true);
        }
    }
}
