/*
 * Builds the whole inn interface in code at runtime and keeps it in step with the game's save
 * data, phase and simulation. Create must run once with the owning game before anything else,
 * because every label uses the game's font and every button calls back into the game. Create lays
 * out a stretching header, a left planning sidebar with two tab pages, a right forecast panel,
 * camera buttons and a footer. Refresh rewrites their text, colours and interactability, at most
 * every 0.15 s unless forced. The title, confirmation, menu, help and results screens share one
 * overlay, and opening one destroys the previous.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MountainInn
{
    /// <summary>作業画面に見える要素を領域ごとに分けるUI構造。</summary>
    public sealed class InnHud : MonoBehaviour
    {
        /// <summary>
        /// Set by Create; all button callbacks and Refresh go through it.
        /// </summary>
        InnGame game;
        Canvas canvas;
        /// <summary>
        /// Root panels kept so Refresh can hide or show them; overlay is non-null only while a
        /// modal screen is open.
        /// </summary>
        RectTransform overlay, sidebar, live, footer;
        TextMeshProUGUI cash, rep, date, summary, note, selected, selectedNote, liveText, phaseText;
        Button primary, remove, saveButton, pauseButton;
        /// <summary>
        /// Array sizes match the fixed loops below: two tabs and pages, four facility buttons for
        /// Facility ids 1 to 4, and four policy value labels.
        /// </summary>
        Button[] tabs = new Button[2];
        Button[] facilities = new Button[4];
        RectTransform[] pages = new RectTransform[2];
        TextMeshProUGUI[] policyValues = new TextMeshProUGUI[4];
        /// <summary>
        /// refreshAt is the unscaled time before which a non-forced Refresh returns at once.
        /// </summary>
        int page; float refreshAt;
        /// <summary>
        /// green on paper marks solid or active buttons; the unnamed beige literal used in Button
        /// and Choice marks inactive ones.
        /// </summary>
        readonly Color ink = new Color(0.16f,0.24f,0.22f), muted = new Color(0.38f,0.43f,0.37f), paper = new Color(.96f,.94f,.85f),
            green = new Color(.23f,.40f,.33f), line = new Color(.82f,.82f,.71f), gold = new Color(.71f,.48f,.20f);
        /// <summary>
        /// BlocksWorld is true from the moment an overlay is built until CloseOverlay clears the
        /// field.
        /// </summary>
        public bool BlocksWorld => overlay != null; public Canvas Canvas => canvas;

        public void Create(InnGame owner)
        {
            game = owner;
            // The GraphicRaycaster is what lets this canvas's buttons receive pointer clicks.
            var root = new GameObject("旅館のUI", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            canvas = root.GetComponent<Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // All positions below are pixels in a 1440×900 reference space, scaled with the screen
            // by blending width and height equally.
            var scaler = root.GetComponent<CanvasScaler>(); scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; scaler.referenceResolution = new Vector2(1440, 900); scaler.matchWidthOrHeight = .5f;
            // An EventSystem is created only when the scene has none; without one no button would
            // react to input.
            if (FindAnyObjectByType<EventSystem>() == null) new GameObject("EventSystem", typeof(EventSystem), typeof(UnityEngine.InputSystem.UI.InputSystemUIInputModule));

            // Width 1404 is 1440 minus two 18 px margins; setting anchorMax to (1,1) then
            // stretches the header with the screen while keeping those margins.
            var head = Panel(canvas.transform, "Header", new Vector2(18,-16), new Vector2(1404,86), paper, Vector2.up);
            head.anchorMax = new Vector2(1,1); head.offsetMax = new Vector2(-18,-16);
            Text(head, "Title", new Vector2(22,-7), new Vector2(235,50), "山あいの宿", 30, ink, true);
            Text(head, "Subtitle", new Vector2(24,-52), new Vector2(235,22), "小さな旅館を、少しずつ。", 13, muted);
            cash = Text(head, "Cash", new Vector2(290,-7), new Vector2(280,76), "", 14, ink);
            rep = Text(head, "Reputation", new Vector2(590,-7), new Vector2(240,76), "", 14, ink);
            date = Text(head, "Date", new Vector2(840,-13), new Vector2(220,58), "", 22, ink);
            saveButton = Button(head, "Save", new Vector2(1115,-14), new Vector2(110,54), "保存", () => game.ManualSave());
            // Right pins both buttons to the header's right edge so they follow it when it
            // stretches. The menu button spans −169 to −24 and the save button ends at −179,
            // leaving a 10 px gap.
            Right(saveButton, -179); Right(Button(head, "Menu", new Vector2(1235,-14), new Vector2(145,54), "メニュー", ToggleMenu, false), -24);

            // 左端に常設された小さな整理画面
            sidebar = Panel(canvas.transform, "PlanningPanel", new Vector2(18,-116), new Vector2(290,680), paper, Vector2.up);
            // Stretches vertically: 116 px below the screen top and 100 px above the bottom,
            // clearing the footer, with a fixed width of 290.
            sidebar.anchorMin = new Vector2(0,0); sidebar.offsetMin = new Vector2(18,100); sidebar.offsetMax = new Vector2(308,-116);
            // Only the first tab is built solid, but SetTab(0) at the end of Create recolours both
            // tabs anyway.
            tabs[0] = Button(sidebar, "FacilitiesTab", new Vector2(12,-12), new Vector2(128,38), "設備・配置", () => SetTab(0));
            tabs[1] = Button(sidebar, "PolicyTab", new Vector2(149,-12), new Vector2(128,38), "営業方針", () => SetTab(1), false);
            pages[0] = Rect(sidebar, "Facilities", new Vector2(12,-62), new Vector2(266,365));
            Text(pages[0], "Intro", new Vector2(0,0), new Vector2(266,48), "設備を選び、空き区画へ配置。\n客室は2人、設備は廊下につながります。", 14, muted);
            // id is copied per iteration so each lambda captures its own value. The buttons are 61
            // px apart, so the fourth sits at −242.
            for (int i = 0; i < 4; i++) { int id = i + 1; facilities[i] = Button(pages[0], "Build" + id, new Vector2(0,-59 - i*61), new Vector2(266,53), InnRules.Names[id] + "   " + InnRules.Money(InnRules.Costs[id]), () => game.Choose((Facility)id), false); }
            Button(pages[0], "Inspect", new Vector2(0,-303), new Vector2(266,35), "選択だけに戻す", () => game.Inspect(), false);
            pages[1] = Rect(sidebar, "Policies", new Vector2(12,-62), new Vector2(266,365));
            string[] labels = { "宿泊料金 / 1人・1泊2食", "夕食の内容", "接客担当 / 受付と案内", "料理担当 / 配膳の速さ" };
            // index is copied for the closures. Rows are 86 px apart, and their order of price,
            // meal, front staff and cooks matches the policyValues assignments in Refresh.
            for (int i = 0; i < 4; i++) { int index = i; float y = -i*86; Text(pages[1], "PolicyLabel"+i, new Vector2(0,y), new Vector2(266,22), labels[i], 14, muted); Button(pages[1], "PolicyMinus"+i, new Vector2(0,y-29), new Vector2(40,42), "−", () => game.Policy(index,-1), false); policyValues[i] = Text(pages[1], "PolicyValue"+i, new Vector2(43,y-29), new Vector2(179,43), "", 17, ink, true); policyValues[i].alignment = TextAlignmentOptions.Center; Button(pages[1], "PolicyPlus"+i, new Vector2(226,y-29), new Vector2(40,42), "＋", () => game.Policy(index,1), false); }
            // The position given to Panel is overwritten: anchoring and pivoting at the
            // bottom-left keeps the selection card 12 px from the sidebar's bottom corner as the
            // sidebar stretches.
            var sel = Panel(sidebar, "Selection", new Vector2(12,-449), new Vector2(266,215), Color.white); sel.anchorMax = sel.anchorMin = Vector2.zero; sel.pivot = Vector2.zero; sel.anchoredPosition = new Vector2(12,12);
            selected = Text(sel, "Selected", new Vector2(12,-12), new Vector2(242,28), "区画を選択", 19, ink, true); selectedNote = Text(sel, "SelectedNote", new Vector2(12,-48), new Vector2(242,115), "", 14, muted);
            // Enabled or disabled by Refresh according to the phase and the selected plot.
            remove = Button(sel, "Remove", new Vector2(12,-166), new Vector2(242,36), "撤去 / 建設費の半額を回収", () => game.Remove(), false);

            // 右端には営業状況と目標
            live = Panel(canvas.transform, "Operations", new Vector2(-18,-116), new Vector2(263,484), paper, Vector2.one);
            // The panel above is anchored and pivoted at the screen's top-right, so its negative x
            // moves it left from that corner.
            Text(live, "LiveTitle", new Vector2(16,-15), new Vector2(231,30), "本日の見通し", 20, ink, true);
            summary = Text(live, "Forecast", new Vector2(16,-57), new Vector2(231,156), "", 16, ink);
            Text(live, "LiveDivider", new Vector2(16,-225), new Vector2(231,30), "宿の目標", 17, green, true);
            liveText = Text(live, "LiveDetail", new Vector2(16,-259), new Vector2(231,208), "", 15, muted);

            // 右下はカメラ操作
            var cameraPanel = Panel(canvas.transform, "CameraControls", new Vector2(-18,96), new Vector2(263,42), paper, new Vector2(1,0));
            // Rotation steps are ±30; the zoom-in button passes −1 and the zoom-out button passes
            // 1.
            Button(cameraPanel, "RotateLeft", new Vector2(7,-5), new Vector2(55,32), "左", () => game.World.Rotate(-30), false);
            Button(cameraPanel, "RotateRight", new Vector2(68,-5), new Vector2(55,32), "右", () => game.World.Rotate(30), false);
            Button(cameraPanel, "ZoomIn", new Vector2(130,-5), new Vector2(55,32), "＋", () => game.World.Zoom(-1), false);
            Button(cameraPanel, "ZoomOut", new Vector2(192,-5), new Vector2(62,32), "−", () => game.World.Zoom(1), false);

            // 下端は営業の段階と主操作だけ
            footer = Panel(canvas.transform, "Footer", new Vector2(18,16), new Vector2(1404,66), paper, Vector2.zero);
            // offsetMax y of 82 is the 16 px margin plus the 66 px height, so the footer stretches
            // sideways without changing height.
            footer.anchorMax = new Vector2(1,0); footer.offsetMax = new Vector2(-18,82);
            phaseText = Text(footer, "Phase", new Vector2(15,-9), new Vector2(126,47), "準備", 20, green, true);
            note = Text(footer, "Notice", new Vector2(147,-11), new Vector2(766,47), "", 14, ink);
            // Only flips game.Paused; the button's label and visibility come from Refresh.
            pauseButton = Button(footer, "Pause", new Vector2(928,-10), new Vector2(112,46), "停止", () => game.Paused = !game.Paused, false);
            // Dual-purpose button: in Planning it starts the day, and in Operating it sets Speed
            // to 3 when it is 1 and to 1 otherwise. In any other phase a click does nothing.
            primary = Button(footer, "StartDay", new Vector2(1050,-10), new Vector2(338,46), "営業を始める →", () => { if (game.Phase == InnPhase.Planning) game.StartDay(); else if (game.Phase == InnPhase.Operating) game.Speed = game.Speed == 1 ? 3 : 1; });
            // With the right-edge anchor, the primary button spans −354 to −16 and the pause
            // button spans −476 to −364, leaving 10 px between them.
            Right(primary,-16); Right(pauseButton,-364);
            // The forced refresh bypasses the throttle so the labels are filled on the first
            // frame.
            SetTab(0); Refresh(true);
        }

        /// <summary>
        /// Anchor defaults to the parent's top-left, and pivot equals anchor, so pos is the offset
        /// of the element's matching corner from the parent's corner. SetParent(parent, false)
        /// keeps these local values.
        /// </summary>
        RectTransform Rect(Transform parent, string name, Vector2 pos, Vector2 size, Vector2? anchor = null)
        {
            var r = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            r.SetParent(parent, false); r.anchorMin = r.anchorMax = anchor ?? new Vector2(0,1); r.pivot = r.anchorMin; r.sizeDelta = size; r.anchoredPosition = pos; return r;
        }
        RectTransform Panel(Transform parent, string name, Vector2 pos, Vector2 size, Color c, Vector2? anchor = null)
        { var r = Rect(parent, name, pos, size, anchor); r.gameObject.AddComponent<Image>().color = c; return r; }
        /// <summary>
        /// raycastTarget is off so labels never intercept clicks meant for the button under them;
        /// game.Font requires game to be set first.
        /// </summary>
        TextMeshProUGUI Text(Transform parent, string name, Vector2 pos, Vector2 size, string value, float fontSize, Color c, bool bold = false)
        { var t = Rect(parent, name, pos, size).gameObject.AddComponent<TextMeshProUGUI>(); t.font = game.Font; t.fontSize = fontSize; t.text = value; t.color = c; t.fontStyle = bold ? FontStyles.Bold : FontStyles.Normal; t.raycastTarget = false; t.alignment = TextAlignmentOptions.TopLeft; t.textWrappingMode = TextWrappingModes.Normal; return t; }
        /// <summary>
        /// Solid buttons are green with paper text, others are beige with ink text. The label is
        /// inset 7 px on each side and 2 px vertically.
        /// </summary>
        Button Button(Transform p, string name, Vector2 pos, Vector2 size, string text, Action action, bool solid = true)
        {
            var r = Panel(p, name, pos, size, solid ? green : new Color(.88f,.89f,.80f));
            var b = r.gameObject.AddComponent<Button>(); b.targetGraphic = r.GetComponent<Image>(); b.onClick.AddListener(() => action());
            var label = Text(r, "Label", new Vector2(7,-2), size - new Vector2(14,4), text, 16, solid ? paper : ink, true); label.alignment = TextAlignmentOptions.Center; return b;
        }
        /// <summary>
        /// Recolours with the same two palettes Button uses, and finds the label as the first
        /// TextMeshProUGUI among the button's children.
        /// </summary>
        void Choice(Button b, bool active) { var i = b.GetComponent<Image>(); i.color = active ? green : new Color(.88f,.89f,.80f); var t = b.GetComponentInChildren<TextMeshProUGUI>(); t.color = active ? paper : ink; }
        /// <summary>
        /// Anchor and pivot move to the top-right; y is kept and x, normally negative, is measured
        /// from the parent's right edge.
        /// </summary>
        static void Right(Button button, float x)
        {
            RectTransform r = (RectTransform)button.transform; r.anchorMin = r.anchorMax = r.pivot = new Vector2(1,1);
            r.anchoredPosition = new Vector2(x, r.anchoredPosition.y);
        }
        public void SetTab(int i)
        {
            // An index outside 0–1 hides both pages and greys both tabs.
            page = i; for (int p = 0; p < 2; p++) { pages[p].gameObject.SetActive(p == i); Choice(tabs[p], p == i); }
        }
        public void Refresh(bool force = false)
        {
            // 表示の更新は一定間隔に間引く。
            if (!force && Time.unscaledTime < refreshAt) return; refreshAt = Time.unscaledTime + .15f;
            // Without a save nothing below runs, though refreshAt has already advanced.
            var s = game.Save; if (s == null) return;
            cash.text = "経営資金\n<size=28>" + InnRules.Money(s.cash) + "</size>";
            rep.text = "宿の評判\n<size=28>" + s.reputation + " / 100</size>";
            date.text = $"第{s.day}営業日\n<size=14>{InnRules.Weather(s.day)}</size>";
            bool setup = game.Phase == InnPhase.Planning, operating = game.Phase == InnPhase.Operating;
            // The sidebar and forecast panel are hidden only on the title phase.
            sidebar.gameObject.SetActive(game.Phase != InnPhase.Title); live.gameObject.SetActive(game.Phase != InnPhase.Title);
            // GetComponentsInChildren skips inactive objects by default, so policy buttons are
            // updated only while their tab is shown; after a tab switch, the next Refresh catches
            // them up.
            foreach (var b in facilities) b.interactable = setup; foreach (var b in pages[1].GetComponentsInChildren<Button>()) b.interactable = setup;
            // Highlights the button whose id equals the current tool: a tool of 2 lights
            // facilities[1], and tool values outside 1–4 light none.
            for (int i = 0; i < 4; i++) Choice(facilities[i], (int)game.Tool == i + 1);
            policyValues[0].text = InnRules.Money(s.price); policyValues[1].text = InnRules.Meals[s.meal]; policyValues[2].text = s.front + "人"; policyValues[3].text = s.cooks + "人";
            // A non-null error takes precedence over the ordinary message.
            note.text = game.Error ?? game.Message;
            // Saving is allowed only during Planning; the pause button exists on screen only while
            // operating.
            saveButton.interactable = setup; pauseButton.gameObject.SetActive(operating); pauseButton.GetComponentInChildren<TextMeshProUGUI>().text = game.Paused ? "再開" : "停止";
            phaseText.text = operating ? (game.Paused ? "営業・停止中" : "営業中") : "準備";
            // The label names the speed a click will switch to, so at 1× it offers 3×.
            primary.GetComponentInChildren<TextMeshProUGUI>().text = operating ? (game.Speed == 1 ? "早送り 3× →" : "通常速度 1× →") : "営業を始める →";
            // The primary button is disabled on the title and results phases.
            primary.interactable = setup || operating;
            // Planning forecast; while operating this text and the goal text below are replaced
            // with live guest figures.
            summary.text = $"客室 {InnRules.Count(s, Facility.Room)}室 / 定員{InnRules.Capacity(s)}人\n予約の目安 {InnRules.Demand(s):P0}\n\n人件費 {InnRules.Money(InnRules.Wages(s))}\n施設維持 {InnRules.Money(InnRules.Maintenance(s))}\n料理原価 {InnRules.Money(InnRules.FoodCosts[s.meal])}/人";
            liveText.text = $"評判70以上   {s.reputation}/70\n累計宿泊20人   {s.totalGuests}/20\n3日連続黒字   {s.profitStreak}/3\n\n" + (InnRules.Goal(s) ? "評判の宿になりました！\n引き続き経営できます。" : "小さな改善を積み重ねて、\nまた来たい宿にしましょう。");
            if (operating)
            {
                var sim = game.Simulation; int active = sim.guests.Count(g => g.active), done = sim.guests.Count(g => g.Done);
                // A guest counts as waiting when active in that phase, not being served and with
                // an empty path, that is, standing in place rather than walking.
                summary.text = $"到着 {active}/{sim.guests.Count}人\nお帰り {done}/{sim.guests.Count}人\n\n受付待ち {sim.guests.Count(g => g.active && g.phase == GuestPhase.CheckIn && !g.serving && g.path.Count == 0)}人\n食事待ち {sim.guests.Count(g => g.active && g.phase == GuestPhase.Dining && !g.serving && g.path.Count == 0)}人\n温泉待ち {sim.guests.Count(g => g.active && g.phase == GuestPhase.Bath && !g.serving && g.path.Count == 0)}人";
                // Lists at most seven guests who have arrived and not yet finished.
                liveText.text = string.Join("\n", sim.guests.Where(g => g.active && !g.Done).Take(7).Select(g => g.name + "  " + g.Status));
            }
            // A negative Selected means no plot is chosen; otherwise it indexes s.plots.
            int plot = game.Selected; Facility f = plot < 0 ? Facility.Empty : s.plots[plot];
            selected.text = plot < 0 ? "区画を選択" : $"区画{plot + 1} / {InnRules.Names[(int)f]}";
            // The comfort format shows a sign: 3 becomes "+3", −2 becomes "-2" and 0 becomes "0".
            // Empty plots get no upkeep line.
            selectedNote.text = plot < 0 ? "区画をクリックすると、\n設備と環境を確認できます。\n\nホイール：拡縮 / Q・E：回転" : InnRules.Description[(int)f] + (f == Facility.Room ? $"\n周辺の居心地：{InnRules.Comfort(s, plot):+0;-0;0}点" : "") + (f == Facility.Empty ? "" : "\n維持 " + InnRules.Money(InnRules.Upkeep[(int)f]) + "/日");
            // While operating, counts unfinished guests whose target is this plot.
            if (operating && plot >= 0) selectedNote.text += "\n利用・待機 " + game.Simulation.guests.Count(g => g.active && !g.Done && g.target == plot) + "人";
            remove.interactable = setup && plot >= 0 && f != Facility.Empty;
        }

        /// <summary>
        /// Allows one overlay at a time by closing the previous one first. The translucent backdrop
        /// is stretched over the whole canvas, so it covers the HUD beneath. The card is centred at
        /// the given size, and callers add content to it.
        /// </summary>
        RectTransform Overlay(string title, string subtitle, float width = 920, float height = 670)
        {
            CloseOverlay();
            overlay = Panel(canvas.transform, "Overlay", Vector2.zero, Vector2.zero, new Color(.08f,.15f,.13f,.68f)); overlay.anchorMin = Vector2.zero; overlay.anchorMax = Vector2.one; overlay.pivot = new Vector2(.5f,.5f); overlay.offsetMin = overlay.offsetMax = Vector2.zero;
            var card = Panel(overlay, "Card", Vector2.zero, new Vector2(width,height), paper, new Vector2(.5f,.5f)); card.pivot = new Vector2(.5f,.5f);
            Text(card, "Heading", new Vector2(30,-23), new Vector2(width-60,48), title, 30, ink, true); Text(card, "Subheading", new Vector2(32,-78), new Vector2(width-64,48), subtitle, 15, muted);
            return card;
        }
        /// <summary>
        /// The object is deactivated before Destroy, which is deferred to the end of the frame, so
        /// it vanishes at once; clearing the field makes BlocksWorld false immediately.
        /// </summary>
        public void CloseOverlay() { if (overlay != null) { overlay.gameObject.SetActive(false); Destroy(overlay.gameObject); overlay = null; } }
        public void Title()
        {
            var c = Overlay("山あいの宿", "配置を考え、営業を眺め、また来たい宿へ。", 740, 570);
            Text(c, "Welcome", new Vector2(34,-143), new Vector2(670,150), "山あいに残された、小さな温泉旅館。\n客室も、風呂も、人手も、最初は少しだけ。\n\nお客さんの声を頼りに、あなたの宿を育てましょう。", 21, ink);
            // An existing save file routes through a confirmation first, and without one a new
            // game starts directly; Continue below is enabled only when that file exists.
            Button(c, "NewGame", new Vector2(34,-333), new Vector2(672,56), "新しく始める", () => { if (System.IO.File.Exists(InnStorage.PathName)) ConfirmNew(); else game.NewGame(); });
            Button(c, "Continue", new Vector2(34,-400), new Vector2(330,54), "つづきから", () => game.LoadGame(), false).interactable = System.IO.File.Exists(InnStorage.PathName);
            Button(c, "HowTo", new Vector2(376,-400), new Vector2(330,54), "遊び方", () => Help(), false);
            Button(c, "Quit", new Vector2(34,-469), new Vector2(672,48), "終了", () => Application.Quit(), false);
        }
        void ConfirmNew()
        {
            var c = Overlay("新しく始めますか？", "この旅館ゲームの保存データを新しい旅館へ置き換えます。", 740, 350);
            Button(c, "ConfirmNew", new Vector2(34,-190), new Vector2(330,60), "新しい旅館を始める", () => game.NewGame());
            // Cancelling rebuilds the title overlay, replacing this one.
            Button(c, "CancelNew", new Vector2(376,-190), new Vector2(330,60), "戻る", () => Title(), false);
        }
        public void ToggleMenu()
        {
            // On the title phase the menu key only redraws the title screen.
            if (game.Phase == InnPhase.Title) { Title(); return; }
            // With an overlay open, the key closes it, except in Results, where it redraws the
            // report so the day can only be left through its own button.
            if (BlocksWorld) { if (game.Phase == InnPhase.Results) Results(game.Simulation.result); else CloseOverlay(); return; }
            var c = Overlay("ひと休み", "メニューを開いている間、営業は止まります。", 740, 450);
            Button(c, "Resume", new Vector2(34,-156), new Vector2(672,58), "旅館へ戻る", () => CloseOverlay());
            Button(c, "Help", new Vector2(34,-230), new Vector2(330,56), "遊び方", () => Help(), false);
            Button(c, "ToTitle", new Vector2(376,-230), new Vector2(330,56), "タイトルへ", () => game.BackToTitle(), false);
            // The note differs while operating, since a day in progress is not saved.
            Text(c, "SaveNote", new Vector2(34,-317), new Vector2(672,80), game.Phase == InnPhase.Operating ? "営業途中は保存しません。タイトルに戻ると、営業前の準備から再開します。" : "配置・方針の変更と営業結果は自動保存されます。", 16, muted);
        }
        public void Help(string error = null)
        {
            var c = Overlay("旅館のしおり", "一日の営業で結果を見て、次の準備へ。", 920, 680);
            // A supplied error string replaces the whole instruction text.
            string t = error ?? "1  準備：空き区画を選んで、設備を置きましょう。\n    客室は2人、食事処は4席、温泉は2人が同時に利用できます。\n\n2  方針：料金、料理、接客担当、料理担当を決めます。\n    高い料金は予約を減らし、人員を増やすと費用と処理速度が上がります。\n\n3  営業：客が歩き、食事・温泉・休息を楽しみます。\n    受付、食事、温泉の待ちを観察。3倍速と停止も使えます。\n\n4  結果：利益、混雑、お客さんの声を確認して改善しましょう。\n    客室の隣の風呂・食堂は騒音、休憩処は居心地に影響します。\n\n左クリック：区画選択   ホイール：拡縮   Q/E：回転\nSpace：営業の停止・再開   Esc：メニュー";
            Text(c, "Instructions", new Vector2(34,-145), new Vector2(852,425), t, 19, ink);
            // Returns to the screen the phase calls for: title, results report, or plain HUD.
            Button(c, "CloseHelp", new Vector2(34,-598), new Vector2(852,54), "戻る", () => { if (game.Phase == InnPhase.Title) Title(); else if (game.Phase == InnPhase.Results) Results(game.Simulation.result); else CloseOverlay(); });
        }
        public void Results(DayReport r)
        {
            // Reaching the goal changes only the heading and subheading; the report body is the
            // same.
            bool goal = InnRules.Goal(game.Save);
            var c = Overlay(goal ? "また来たい、評判の宿に。" : $"第{r.day}営業日のご報告", goal ? "目標達成！ このあとも、あなたの旅館を育てられます。" : "お客さんの声を、次の営業へ。", 1060, 740);
            var left = Panel(c, "Accounts", new Vector2(30,-139), new Vector2(450,400), Color.white);
            Text(left, "ProfitTitle", new Vector2(20,-17), new Vector2(410,26), "本日の利益", 18, muted);
            // The "+" is added only for zero or positive profit, and a loss is drawn in red.
            Text(left, "Profit", new Vector2(20,-57), new Vector2(410,50), (r.profit >= 0 ? "+" : "") + InnRules.Money(r.profit), 34, r.profit >= 0 ? green : new Color(.67f,.28f,.20f), true);
            Text(left, "Breakdown", new Vector2(20,-133), new Vector2(410,238), $"宿泊売上       {InnRules.Money(r.revenue)}\n料理の原価     −{InnRules.Money(r.food)}\n人件費           −{InnRules.Money(r.wages)}\n施設維持・共通費  −{InnRules.Money(r.maintenance)}\n\n宿泊 {r.guests}/{r.capacity}人  /  稼働率 {r.occupancy}%\n満足度 {r.satisfaction}/100\n平均待ち：受付{r.checkWait:F1}秒・食事{r.dinnerWait:F1}秒・温泉{r.bathWait:F1}秒", 17, ink);
            var right = Panel(c, "Reviews", new Vector2(495,-139), new Vector2(535,400), Color.white);
            Text(right, "ReviewsTitle", new Vector2(20,-17), new Vector2(495,34), "お客さんの声", 21, ink, true);
            // Shows the three least-satisfied reviews, lowest score first, or fewer if fewer
            // exist; rows are 109 px apart.
            var reviews = r.reviews.OrderBy(v => v.satisfaction).Take(3).ToList();
            for (int i = 0; i < reviews.Count; i++) { var v = reviews[i]; Text(right, "Review"+i, new Vector2(20,-62-i*109), new Vector2(495,101), $"<b>{v.guest} / {v.preference}  {v.satisfaction}点</b>\n{v.text}", 17, ink); }
            // The entry before the last in history is taken as the previous day; with one entry or
            // none, the first-result message is shown.
            var previous = game.Save.history.Count > 1 ? game.Save.history[game.Save.history.Count - 2] : null;
            // Signed formats: a profit change of 12000 prints "+12,000", −500 prints "-500", and 0
            // prints "0".
            string compare = previous == null ? "最初の営業結果です。次は配置や方針を一つ変えて比較してみましょう。" : $"前回比：利益 {r.profit - previous.profit:+#,0;-#,0;0}円 / 満足度 {r.satisfaction - previous.satisfaction:+0;-0;0}点 / 宿泊 {r.guests - previous.guests:+0;-0;0}人";
            Text(c, "Comparison", new Vector2(32,-557), new Vector2(996,31), compare, 16, gold, true);
            Text(c, "Advice", new Vector2(32,-602), new Vector2(996,54), r.Advice(), 17, ink);
            // Continuing to the next day is left entirely to game.NextDay.
            Button(c, "NextDay", new Vector2(32,-670), new Vector2(996,48), "次の日の準備へ →", () => game.NextDay());
        }
    }
}
