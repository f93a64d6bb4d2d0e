/*
 * Builds the staff welfare modal and its previous-month statement, and holds the shared HUD state,
 * palette colours, dialogue scripts and ledger helpers that the rest of this partial class uses.
 * ShowStaffWelfare builds one description and one toggle per welfare item, then calls
 * RefreshStaffWelfare to fill them from the current plan and a fresh snapshot. Each toggle click
 * reads the current plan, cycles one item, passes the plan to game.SetWelfarePlan and refreshes
 * again. ShowWelfareStatement shows the newest history report that carries a welfare snapshot and
 * leads back to ShowStaffWelfare. RefreshStaffWelfare needs welfareDescriptions, welfareToggles,
 * welfareTotal and welfareFeedback to be assigned first, so it runs only at the end of
 * ShowStaffWelfare and from the toggles it built.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo
{
    public sealed partial class StudyHud
    {
        public void ShowStaffWelfare()
        {
            // The modal opens only outside the title phase, when no load is running, and when
            // RequireOffice returns true; otherwise nothing is built.
            if (game.Phase == StudyPhase.Title || StudyLoading.Active || !RequireOffice()) return;
            RectTransform m = Modal("従業員の福利厚生", 1120, 820);
            Text("WelfareHelp", m, "必要な支援を選ぶ。建物の維持費は別途。営業中は変更できません。",
                new Vector2(0, 1), Vector2.one, new Vector2(28, -118), new Vector2(-28, -78), 18,
                Muted, TextAlignmentOptions.TopLeft).lineSpacing = 0;
            // The scroll area stops at y 165 above the bottom edge. That leaves room below it for
            // the total at 113–154, the feedback at 72–110 and the buttons at 20–64, so these do
            // not overlap.
            RectTransform scroll = Scroll("WelfareScroll", m, new Vector2(28, 165), new Vector2(-28, -126));
            // Both arrays are indexed by welfare item number, not by display order, so
            // RefreshStaffWelfare can loop 0–6 and reach the right card. The groups below list
            // each index 0–6 exactly once, which fills every slot; dropping an index would leave a
            // null that the refresh would dereference.
            welfareDescriptions = new TextMeshProUGUI[7];
            welfareToggles = new Button[7];
            // Display order by item number: group 0 shows items 2 and 3, group 1 shows 4, 0 and 1
            // in that order, and group 2 shows 5 and 6.
            int[][] groups = { new[] { 2, 3 }, new[] { 4, 0, 1 }, new[] { 5, 6 } };
            string[] labels = { "暮らしを支える", "休養・家族を支える", "学び・街を楽しむ" };
            for (int g = 0; g < 3; g++)
            {
                // The group header and its cards are all created under the same scroll parent,
                // with the header created first, rather than nesting the cards inside the header
                // row.
                RectTransform group = Row(scroll, "WelfareGroup" + g, 40, Paper);
                Text("GroupLabel", group, labels[g], Vector2.zero, Vector2.one, new Vector2(15, 0), new Vector2(-15, 0),
                    21, Green, TextAlignmentOptions.TopLeft).fontStyle = FontStyles.Bold;
                for (int j = 0; j < groups[g].Length; j++)
                {
                    // k is declared inside the loop body so that each button's lambda captures its
                    // own item number; capturing j, the for-loop variable shared across
                    // iterations, would give every button the final index.
                    int k = groups[g][j];
                    RectTransform card = Row(scroll, "WelfareCard" + k, 174, Pale);
                    Text("WelfareName", card, WelfareRules.Names[k], new Vector2(0, 1), Vector2.one,
                        new Vector2(18, -45), new Vector2(-235, -8), 24, Green, TextAlignmentOptions.TopLeft).fontStyle = FontStyles.Bold;
                    welfareDescriptions[k] = Text("WelfareDescription" + k, card, "", Vector2.zero, Vector2.one,
                        new Vector2(18, 9), new Vector2(-18, -49), 17, Ink, TextAlignmentOptions.TopLeft);
                    welfareDescriptions[k].lineSpacing = 0;
                    // enabled is fixed at creation from game.Locked, and RefreshStaffWelfare sets
                    // interactable again on every refresh.
                    welfareToggles[k] = Button("WelfareToggle" + k, card, "", new Vector2(1, 1), Vector2.one,
                        new Vector2(-222, -46), new Vector2(-18, -8), () =>
                        {
                            // Each click reads the plan from the save again instead of keeping one
                            // from when the modal was built, so successive clicks start from
                            // whatever plan was last set.
                            WelfarePlan p = WelfareRules.Current(game.Save);
                            WelfareRules.Cycle(p, k);
                            game.SetWelfarePlan(p);
                            RefreshStaffWelfare();
                        }, enabled: !game.Locked);
                }
            }
            welfareTotal = Text("WelfareTotal", m, "", Vector2.zero, new Vector2(1, 0),
                new Vector2(28, 113), new Vector2(-28, 154), 21, Green, TextAlignmentOptions.TopLeft);
            welfareTotal.fontStyle = FontStyles.Bold;
            welfareFeedback = Text("WelfareFeedback", m, "", Vector2.zero, new Vector2(1, 0),
                new Vector2(28, 72), new Vector2(-28, 110), 16, Muted, TextAlignmentOptions.TopLeft);
            welfareFeedback.lineSpacing = 0;
            // The ledger button is enabled only when some history report has a welfare snapshot,
            // which is the same test ShowWelfareStatement uses to find its report.
            Button("WelfareLedger", m, "前月の内訳", new Vector2(.5f, 0), new Vector2(.5f, 0),
                new Vector2(-315, 20), new Vector2(-15, 64), ShowWelfareStatement,
                game.Save.history.Any(r => r.welfare != null));
            Button("WelfareClose", m, "従業員へ戻る", new Vector2(.5f, 0), new Vector2(.5f, 0),
                new Vector2(15, 20), new Vector2(315, 64), CloseModal, true, null);
            RefreshStaffWelfare();
        }
        private void ShowWelfareStatement()
        {
            // LastOrDefault takes the last matching report in history order. The null return is a
            // second guard for when no report has a snapshot.
            MonthReport r = game.Save.history.LastOrDefault(v => v.welfare != null);
            if (r == null) return;
            RectTransform m = Modal("福利厚生費の内訳", 940, 740);
            WelfareSnapshot s = r.welfare;
            // The year is month / 12 + 1 and the displayed month is (month + 3) % 12 + 1. Month 0
            // gives year 1, month 4; month 9 gives (12 % 12) + 1 = 1; month 12 gives year 2, month
            // 4 again, so each displayed year starts in month 4.
            Text("WelfarePeriod", m, $"{r.month / 12 + 1}年目 {(r.month + 3) % 12 + 1}月の実績 ／ {s.staffCount}人",
                new Vector2(0, 1), Vector2.one, new Vector2(28, -116), new Vector2(-28, -78), 21, Green, TextAlignmentOptions.TopLeft);
            RectTransform scroll = Scroll("WelfareStatementScroll", m, new Vector2(28, 160), new Vector2(-28, -126));
            // The loop assumes s.costs has at least seven entries, one per welfare item. Rows
            // alternate Pale and Paper by even and odd index.
            for (int i = 0; i < 7; i++)
            {
                RectTransform row = Row(scroll, "WelfareLedgerRow" + i, 50, i % 2 == 0 ? Pale : Paper);
                Text("Label", row, WelfareRules.Names[i], Vector2.zero, new Vector2(.68f, 1), new Vector2(16, 2), new Vector2(-8, -2), 21, Ink, TextAlignmentOptions.TopLeft);
                // Setting alignment afterwards overrides the TopLeft passed to Text, so the amount
                // sits right-aligned in the row's right 32 percent.
                Text("Amount", row, StudyRules.Money(s.costs[i]), new Vector2(.68f, 0), Vector2.one, new Vector2(0, 2), new Vector2(-16, -2), 21, Green, TextAlignmentOptions.TopLeft).alignment = TextAlignmentOptions.MidlineRight;
            }
            Text("WelfareLedgerTotal", m, "合計 " + StudyRules.Money(s.TotalCost) + "　（帳簿の福利厚生費に計上済み）",
                Vector2.zero, new Vector2(1, 0), new Vector2(28, 108), new Vector2(-28, 153), 22, Green, TextAlignmentOptions.TopLeft);
            Text("WelfareLedgerUse", m, $"食事 {s.mealUsers}人 ／ 住居 {s.housingUsers}人 ／ 学習 {s.learningUsers}人 ／ 優待 {s.familyRoomNights}室泊",
                Vector2.zero, new Vector2(1, 0), new Vector2(28, 72), new Vector2(-28, 107), 18, Muted, TextAlignmentOptions.TopLeft);
            // Going back rebuilds the welfare modal through ShowStaffWelfare, so its phase,
            // loading and office guards run again.
            Button("WelfareLedgerBack", m, "福利厚生へ戻る", new Vector2(.5f, 0), new Vector2(.5f, 0),
                new Vector2(-180, 20), new Vector2(180, 64), ShowStaffWelfare, true, null);
        }
        private void RefreshStaffWelfare()
        {
            WelfarePlan p = WelfareRules.Current(game.Save);
            // The snapshot is evaluated from the save on every refresh, so costs and user counts
            // follow the plan just set by a toggle.
            WelfareSnapshot s = WelfareRules.Evaluate(game.Save, true, null);
            for (int i = 0; i < 7; i++)
            {
                bool on = WelfareRules.Enabled(p, i);
                // The checks run in priority order: off, then not ready, then no staff, then
                // running. An item that is on but lacks facilities reports the shortage even when
                // staffCount is 0.
                string state = !on ? "未実施" : !s.ready[i] ? "施設不足で休止中" : s.staffCount == 0 ? "対象者なし" : "実施中";
                // Only items 2, 3 and 5 get a usage suffix. These match the meal, housing and
                // learning user counts that the statement shows.
                string use = i == 2 ? $"　利用 {s.mealUsers}/{s.staffCount}人" :
                    i == 3 ? $"　対象 {s.housingUsers}/{s.staffCount}人" :
                    i == 5 ? $"　学習対象 {s.learningUsers}人" : "";
                // Item 0 alone labels its monthly amount as an upper limit. Every card then lists
                // its requirements, effects and cost text on separate lines.
                welfareDescriptions[i].text = state + use + "　／　月額" + (i == 0 ? "上限" : "") + " " + StudyRules.Money(s.costs[i]) +
                    "\n必要：" + WelfareRules.Requirements[i] + "\n" + WelfareRules.Effects[i] + "\n" + WelfareRules.Costs[i];
                // Item 3 has three states, and p.housing indexes the three labels directly, so it
                // must stay within 0–2 or the lookup throws. Every other item shows on or off.
                welfareToggles[i].GetComponentInChildren<TextMeshProUGUI>().text =
                    i == 3 ? new[] { "支援なし", "家賃補助 →", "寮利用 →" }[p.housing] : on ? "設定：オン" : "設定：オフ";
                SetButtonSelected(welfareToggles[i], on);
                // interactable is recomputed here, so a lock that changes after the modal opens
                // takes effect on the next refresh.
                welfareToggles[i].interactable = !game.Locked;
            }
            // The upper bound of the fatigue range falls back to 0 when the fatigueRelief array is
            // empty, because Max on an empty sequence throws InvalidOperationException.
            welfareTotal.text = $"月額上限 {StudyRules.Money(s.TotalCost)}　／　{s.staffCount}人　疲労軽減 {s.FatigueRelief}～{(s.fatigueRelief.Length > 0 ? s.fatigueRelief.Max() : 0)}";
            // A pending save error replaces the recruitment line. The credit is shown as a
            // percentage with at most one decimal, so 0.125 shows as 12.5 and 0.2 as 20.
            welfareFeedback.text = game.SaveError != null ? "未保存：" + game.SaveError :
                $"採用の待遇評価 +{s.RecruitmentCredit * 100:0.#}%相当（上限22%）。給与契約は変更せず、応募条件に反映。";
        }
        private int leagueCategory = -1, catalogueCategory = -1;
        private string catalogueQuery = "", guideQuery = "";
        private int guideCategory = -1, guideRegion = -1;
        private readonly List<BuildingKind> recentBuilds = new List<BuildingKind>();
        private int newsMonth = -1; private float newsPosition = 1;
        private int notifiedMonth = -1;
        private int operatingDepartmentFocus = -1;
        private string constructionFeedback = "";
        private bool constructionWarning = true;
        private readonly Dictionary<ConstructionSection, Button> catalogueTabs = new Dictionary<ConstructionSection, Button>();
        private readonly Dictionary<ConstructionArea, Button> catalogueAreas = new Dictionary<ConstructionArea, Button>();
        /// <summary>
        /// This FIFO queue pairs each building kind with one reaction line, so entries come out in
        /// the order they were enqueued.
        /// </summary>
        private readonly System.Collections.Generic.Queue<(BuildingKind kind, ConstructionReactions.Line line)> constructionLines =
            new System.Collections.Generic.Queue<(BuildingKind, ConstructionReactions.Line)>();
        private EconomyDifficulty chosenDifficulty = EconomyDifficulty.Standard;
        private bool chosenTutorial = true;
        private bool chosenPublicBath = true;
        private readonly Button[] scenarioDifficulties = new Button[5];
        private readonly Dictionary<BuildingKind, StudyBookCardMotion> catalogueCards = new Dictionary<BuildingKind, StudyBookCardMotion>();
        private bool guestReportGroups = true;
        private readonly Button[] helpBookTabs = new Button[7];
        private readonly List<Button> floorButtons = new List<Button>();
        private int navigationRestoreFrame = -1;
        private readonly Dictionary<StudyCommand, Button> keyButtons = new Dictionary<StudyCommand, Button>();
        private int lastMonth = -1, lastRep = -1;
        private long lastCash = long.MinValue;
        private long lastNights = -1;
        private readonly TextMeshProUGUI[] saveJournalStats = new TextMeshProUGUI[3];
        private readonly Button[] saveTabs = new Button[2];
        private readonly List<Button> saveRows = new List<Button>();
        private readonly Dictionary<Selectable, bool> saveConfirmStates = new Dictionary<Selectable, bool>();
        private int managementScrollTab = -1;
        private int policyResultsReturnPage = -1;
        private readonly float[] policyScrollOffsets = new float[5];
        private readonly Button[] settingsTabs = new Button[4];
        private int tutorialReviewPage = -1;
        private readonly Vector3[] tutorialCorners = new Vector3[4];
        private readonly List<Button> guideButtons = new List<Button>(5);
        private readonly Dictionary<Button, Navigation> guideNavigation = new Dictionary<Button, Navigation>();
        private readonly List<Button> oldGuideButtons = new List<Button>(5);
        private readonly Vector2[] guideTile = new Vector2[4];
        private int titleHudChildCount = -1;
        private static readonly int[] categoryPictures = { 0, 1, 2, 6, 5, 10 };
        // Muted first editions for the building catalogue covers.
        private static readonly Color[] BookTints = { new Color(.75f, .84f, .67f), new Color(.56f, .78f, .77f),
            new Color(.88f, .65f, .46f), new Color(.81f, .66f, .69f), new Color(.72f, .68f, .83f),
            new Color(.63f, .79f, .55f), new Color(.66f, .76f, .80f), new Color(.76f, .75f, .66f) };

        // Financial statements are white paper with a black notebook ledger.  The few colours carry meaning.
        private static readonly Color LedgerPaper = new Color(.99f, .985f, .955f);
        private static readonly Color LedgerRule = new Color(.53f, .58f, .52f);
        private static readonly Color LedgerTint = new Color(.89f, .93f, .87f);

        // The guide is grouped by player intentions, not by how the simulation is implemented internally.
        private static readonly string[] HelpBookTopics =
            { "基本操作", "建てる・直す", "接続・階層", "経営を整える", "営業と結果", "保存・設定", "目標と改善" };

        private static readonly Color Paper = new Color(.973f, .961f, .914f);
        private static readonly Color Ink = new Color(.204f, .267f, .239f);
        private static readonly Color Green = new Color(.200f, .369f, .325f);
        private static readonly Color Pale = new Color(.925f, .937f, .886f);
        private static readonly Color Gold = new Color(.870f, .770f, .530f);
        private static readonly Color ButtonRest = new Color(.966f, .969f, .933f);
        private static readonly Color TravelCream = new Color32(255, 249, 230, 255);
        private static readonly Color TravelGold = new Color32(239, 209, 153, 255);
        private static readonly Color NewsBlue = new Color(.14f, .29f, .46f);  // 看板アートから拾った新聞帯の藍色
        private static readonly Color NewsWhite = new Color(.97f, .98f, 1f);   // 記事領域の白
        private static readonly Color Vermilion = new Color(.682f, .341f, .278f);  // 建設工房の朱（見出し罫・記号・要点）
        private static readonly Color JournalRed = new Color(.65f, .29f, .22f);    // 赤字・前月比の悪化
        private static readonly Color JournalGrey = new Color(.43f, .46f, .40f);   // 前月比の横ばい

        private static readonly string[] ServicePages = { "料金・食事", "接客・館内", "受入・客層", "温泉・交通" };
        private static readonly Color SettingsPaper = new Color(.974f, .965f, .926f);
        private static readonly Color SettingsGreen = new Color(.20f, .38f, .31f);
        private static readonly Color SettingsMuted = new Color(.42f, .46f, .40f);
        private static readonly string[] JournalSettingsTitles = { "画面設定", "操作設定", "ゲーム設定", "音の設定" };
        private static readonly string[] JournalSettingsHints =
        {
            "表示サイズ・画質・画面の動き", "キー割り当て・カメラ操作",
            "営業・建設操作・タイトル演出", "BGM・効果音・環境音"
        };
        private static readonly float[] StaffColumns = { 0f, .17f, .28f, .54f, .65f, .76f, .875f, 1f };
        private static readonly string[] StaffColumnLabels =
            { "従業員", "担当", "", "本人の能力 / 日", "疲労", "月給", "勤務契約" };
        /// <summary>
        /// Each beat holds a place, a scenery key, a speaker, a line and an optional expression.
        /// Beats built directly with the constructor leave standingPortrait null and default the
        /// expression to Normal.
        /// </summary>
        private static readonly DialogueBeat[] HomecomingBeats =
        {
            new DialogueBeat("村の跡", "VillageRuins", "主人公",
                "電話にも出ないし、玄関に板まで……。親父？\u3000母さん？\u3000俺、帰ってきたんだけど。"),
            Standing("麓のバス停", "Foothill", "夏希", "ちょっと、あんた！\u3000またバス停ひとつ通り過ぎるとこよ。……山まで行ってきたの？", ReportExpression.Smile),
            new DialogueBeat("麓のバス停", "Foothill", "主人公",
                "夏希。うちの親、どこにいるか知らないか。実家、戸が開かなくて。", ReportExpression.Normal),
            Standing("麓のバス停", "Foothill", "夏希",
                "二人とも元気。今は麓よ。ほら、私の電話使って。……おばさん？\u3000ちょっと代わるね。", ReportExpression.Serious),
            new DialogueBeat("麓のバス停", "Foothill", "主人公",
                "母さん？\u3000うん、帰ってきた。出張も片づいたし、二人を旅行にでもって。……わかった。顔出すよ。", ReportExpression.Normal),
            Standing("麓のバス停", "Foothill", "夏希", "ほら、今の番号、あんたのにも入れときなさいよ。……ついでに私のも。山のことは琴音に聞こ。", ReportExpression.Shy),
            Standing("元村長の家", "Doorway", "琴音", "おかえり。山を見てきたんですって？\u3000最後のお店が閉まって、うちもこっちへ下りたのよ。", ReportExpression.Normal),
            new DialogueBeat("元村長の家", "Doorway", "主人公", "あそこの湯は？\u3000あれまで止まったのか？"),
            Standing("元村長の家", "Doorway", "琴音", "今も湧いてるわ。心配なのは橋のほう。三年後に架け替えの審査があるの。", ReportExpression.Serious),
            Standing("元村長の家", "Doorway", "琴音", "品評会で一番の宿が橋の向こうにあるって言えたら、父も話をしやすいんだけど。今は泊まるところもないでしょう？"),
            new DialogueBeat("元村長の家", "Doorway", "主人公",
                "じゃあ宿にしよう。あの湯に親父たちともう一回入ってさ、帰りの坂のこと考えずに寝たいよ。"),
            new DialogueBeat("元村長の家", "Doorway", "夏希", "ちょっと待って。あんた、いつ泊まる側から建てる側に回ったのよ。お金は？", ReportExpression.Smile),
            new DialogueBeat("元村長の家", "Doorway", "主人公",
                "持ってた株が上がってさ。売れば小さな宿一軒から始められる。……二人とも、手、貸してくれるか。"),
            Standing("開業の日", "GuestRoom", "夏希", "ほら、手、貸して。暖簾のそっち持って。もうちょい右。……うん、道から名前が読める。じゃ、開けよっか。")
        };

        /// <summary>
        /// These beats use the same five-argument shape; places and scenery keys change partway
        /// through, from the guest room to the inn entrance.
        /// </summary>
        private static readonly DialogueBeat[] ChampionMorning =
        {
            Standing("優勝の翌朝", "GuestRoom", "琴音", "父から電話よ。橋、架け替えてもらえるって。", ReportExpression.Smile),
            Standing("優勝の翌朝", "GuestRoom", "夏希", "ほんとに？\u3000ちょっと代わって。私からもおめでとうって……あれ、もう切ったの？", ReportExpression.Smile),
            Standing("優勝の翌朝", "GuestRoom", "琴音", "「みんなに知らせてくる」って、それっきり。私だってまだ言ってないのよ。"),
            new DialogueBeat("優勝の翌朝", "GuestRoom", "主人公",
                "みんなって、うちの親にもか？\u3000参ったな。迎えに行って、俺から話すつもりだったのに。"),
            Standing("優勝の翌朝", "GuestRoom", "琴音", "じゃあ、急いで。うちの父、こういうときだけ足が速いわよ。", ReportExpression.Smile),
            Standing("旅館の玄関", "Title/OnsenDay", "夏希",
                "おかえり、おじさん、おばさん。……ちょっと、なんであんたまで帳場に回るのよ。"),
            new DialogueBeat("旅館の玄関", "Title/OnsenDay", "主人公",
                "あ、そっか。いつもの癖で。……親父、ちょっと詰めて。俺もそっちだ。"),
            Standing("旅館の玄関", "Title/OnsenDay", "夏希", "ふふ。ようこそ、三名さま。お待ちしておりました。", ReportExpression.Shy)
        };

        private static readonly DialogueBeat[] AfterFinalReview =
        {
            Standing("品評会の翌朝", "GuestRoom", "夏希", "ねえ、昨日みんなが帰ったあと、あんた結果を見に戻ってたでしょ。", ReportExpression.Serious),
            new DialogueBeat("品評会の翌朝", "GuestRoom", "主人公", "見てたのか。三回も戻ったの、俺だけだろうな。"),
            Standing("品評会の翌朝", "GuestRoom", "夏希", "三回？\u3000私が見たのは二回だよ。"),
            Standing("品評会の翌朝", "GuestRoom", "琴音", "じゃあ夏希も二回、あそこにいたのね。", ReportExpression.Smile),
            Standing("品評会の翌朝", "GuestRoom", "夏希", "……そうよ。悔しかったんだもん。琴音、おじさんにはもう話した？", ReportExpression.Shy),
            Standing("品評会の翌朝", "GuestRoom", "琴音", "これからよ。橋のこと、父も気にしてるから。", ReportExpression.Serious),
            new DialogueBeat("品評会の翌朝", "GuestRoom", "主人公",
                "だったら俺も行っていいか。琴音ひとりに頼むの、なんか違うよ。"),
            Standing("品評会の翌朝", "GuestRoom", "琴音", "うん。一緒に来て。さっき父には「ひとりで平気」って言ったけど、ちっとも平気じゃなかったわ。", ReportExpression.Shy),
            Standing("品評会の翌朝", "GuestRoom", "夏希", "私も行く。……ちょっと待って、二人とも。私のお茶、まだ熱いんだから。")
        };
        private static readonly Color TitleInk = new Color(.12f, .28f, .23f);
        private static readonly Color TitleRust = new Color(.698f, .341f, .224f);
        private static readonly Color Muted = new Color(.416f, .451f, .404f);
        private static readonly Color Light = new Color(.919f, .937f, .886f);
        private static readonly Color Red = new Color(.65f, .23f, .17f);
        private static readonly Color WarmPaper = new Color(.985f, .978f, .94f);

        /// <summary>
        /// All fields are readonly and set once in the constructor, so a beat cannot change after
        /// creation. The optional parameters default the expression to Normal and the portrait to
        /// null.
        /// </summary>
        private readonly struct DialogueBeat
        {
            public readonly string place, scenery, speaker, line, standingPortrait;
            public readonly ReportExpression expression;
            public DialogueBeat(string place, string scenery, string speaker, string line,
                ReportExpression expression = ReportExpression.Normal, string standingPortrait = null)
            { this.place = place; this.scenery = scenery; this.speaker = speaker; this.line = line;
              this.expression = expression; this.standingPortrait = standingPortrait; }
        }

        /// <summary>
        /// These wrappers give parameterless entry points that fix the bool argument of
        /// ShowCompetition or ShowNationalGuide, or forward to game.RequestTitle.
        /// </summary>
        private void OpenCompetition() { ShowCompetition(false); }

        private void OpenCompetitionAlternate() { ShowCompetition(true); }

        private void OpenNationalGuide() { ShowNationalGuide(false); }

        private void ReturnToTitle() { game.RequestTitle(); }

        /// <summary>
        /// The three lists are parallel: index i in keys, labels and amounts describes one row, so
        /// they must always be inserted into together and kept the same length.
        /// </summary>
        private struct LedgerRows { public List<string> keys, labels; public List<long> amounts; }

        /// <summary>
        /// Finds the row keyed before and inserts the new row at that index in all three lists,
        /// pushing the existing row down. For example, keys [a, total] with before "total" and key
        /// "b" become [a, b, total]. before must already be present, because IndexOf returns -1
        /// otherwise and List.Insert throws ArgumentOutOfRangeException.
        /// </summary>
        private static void InsertRowBefore(string before, string key, string label, long delta, ref LedgerRows rows)
        {
            int at = rows.keys.IndexOf(before);
            rows.keys.Insert(at, key); rows.labels.Insert(at, label); rows.amounts.Insert(at, delta);
        }

        /// <summary>
        /// "#,0" groups thousands with the current culture's separator and drops decimals, so
        /// 1234567 formats as "1,234,567 円" under a comma culture and -1234 as "-1,234 円".
        /// </summary>
        internal static string FormatYen(long v) { return v.ToString("#,0") + " 円"; }
    }
}
