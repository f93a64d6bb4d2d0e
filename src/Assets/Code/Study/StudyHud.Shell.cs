/*
 * Builds and updates the paper cards on the right of the study HUD, the external-market button,
 * the opening-guide card with its two highlight outlines, and the left construction drawer. Each
 * Create method makes its Unity UI objects once and keeps them in fields. The Refresh methods
 * rewrite the text from game.Save and return at once while their card has not been created yet.
 * TickReception decides on each call which cards are visible. The reception note and the tutorial
 * card sit in the same top-right corner, so the tick hides the note while the tutorial card is
 * showing.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo {
	public sealed partial class StudyHud : MonoBehaviour {
		// 右上の帳場の覚え書き：客室定員・前月の稼働・帳場からのひとこと（game.Message）。
		void CreateReceptionNote() {
			// Anchored to the top-right corner, the note is 306 units wide (from -326 to -20) and
			// runs from 145 to 415 units below the top edge. The tutorial card starts at the same
			// corner with the same width, which is why TickReception never shows both.
			receptionNote = Rect("ReceptionNote", root, Vector2.one, Vector2.one, new Vector2(-326, -415), new Vector2(-20, -145));
			// With raycastTarget on, the card itself receives pointer raycasts across its whole
			// rectangle.
			var paper = receptionNote.gameObject.AddComponent<StudyReceptionBook>(); paper.raycastTarget = true;
			var heading = Text("ReceptionNoteTitle", receptionNote, "帳場の覚え書き", new Vector2(0, 1), Vector2.one, new Vector2(16, -40), new Vector2(-16, -10), 19, Green, TextAlignmentOptions.MidlineLeft);
			ReceptionHeading(heading);
			receptionCapacity = Text("ReceptionCapacity", receptionNote, "", new Vector2(0, 1), Vector2.one, new Vector2(16, -68), new Vector2(-16, -42), 15, Ink, TextAlignmentOptions.MidlineLeft);
			receptionOccupancy = Text("ReceptionOccupancy", receptionNote, "", new Vector2(0, 1), Vector2.one, new Vector2(16, -94), new Vector2(-16, -68), 15, Muted, TextAlignmentOptions.MidlineLeft);
			// Zero line spacing keeps each one-line row inside its 26-unit band under the heading.
			receptionCapacity.lineSpacing = receptionOccupancy.lineSpacing = 0;
			// A one-unit-high rule separates the two figure rows from the free message below it.
			FlatPaper("ReceptionNoteRule", receptionNote, new Vector2(0, 1), Vector2.one, new Vector2(14, -100), new Vector2(-14, -99), new Color(.69f, .63f, .49f, .45f));
			// The message stretches from 106 units below the top down to 52 units above the
			// bottom, so it takes whatever space the figure rows and the button strip leave.
			message = Text("Message", receptionNote, "", Vector2.zero, Vector2.one, new Vector2(16, 52), new Vector2(-16, -106), 16, Ink, TextAlignmentOptions.TopLeft);
			// Auto-sizing between 13 and 16 points shrinks a long message to fit instead of
			// letting it overflow onto the button.
			message.lineSpacing = 2; message.enableAutoSizing = true; message.fontSizeMin = 13; message.fontSizeMax = 16;
			// The button fills the bottom strip and opens the management view at page 0.
			receptionAction = Button("ReceptionRecords", receptionNote, "宿の実績を見る　→", Vector2.zero, new Vector2(1, 0), new Vector2(12, 10), new Vector2(-12, 44), () => OpenManagement(0));
			PaperButton(receptionAction);
		}

		void RefreshReception() {
			if (!receptionNote) return;
			var connected = StudyRules.Connected(game.Save);
			// The capacity sums the bed counts of the definitions of the connected buildings only.
			// For example, connected buildings with 4 and 2 beds give 6 people per day and 2
			// buildings.
			receptionCapacity.text = $"客室定員 <b>{connected.Sum(b => StudyRules.Def(b.kind).beds)}</b>人 / 日　接続施設 {connected.Count}軒";
			var report = LatestOperatingReport;
			// When there is no report, a fixed line is shown instead of figures. Otherwise the
			// "#,0" format groups the nights, so 1234 prints as 1,234.
			receptionOccupancy.text = report == null ? "営業実績はまだありません" : $"{StudyRules.Date(report.month)}　稼働 {report.occupancy}%　{report.nights:#,0}人泊";
			// The records button is switched off while StudyLoading is active and switched back on
			// by the next refresh.
			receptionAction.interactable = !StudyLoading.Active;
		}

		void TickReception() {
			if (!receptionNote) return;
			// The street view here means any phase after the title screen, with the management
			// panel fully closed (amount 0 or less) and no modal open.
			bool street = game.Phase != StudyPhase.Title && managementAmount <= 0 && !ModalOpen;
			// The note also stays hidden while the tutorial card is visible, because both cards
			// occupy the same rectangle.
			receptionNote.gameObject.SetActive(street && !(tutorialCard && tutorialCard.gameObject.activeSelf));
			// The goal card does not depend on the tutorial card, so it can remain visible next to
			// it.
			if (receptionGoal) receptionGoal.gameObject.SetActive(street);
		}

		// 品評会（サバイバルでは大会）の目標札。位置は LayoutTutorialGoal が案内札に合わせて動かす。
		TextMeshProUGUI receptionGoalCaption;
		void CreateReceptionGoal() {
			// The goal card starts 423 units below the top, 8 units under the reception note's
			// bottom edge at 415.
			receptionGoal = Rect("ReceptionGoal", root, Vector2.one, Vector2.one, new Vector2(-326, -623), new Vector2(-20, -423));
			var paper = receptionGoal.gameObject.AddComponent<StudyReceptionBook>(); paper.raycastTarget = true;
			AwardArt("GoalCrest", receptionGoal, AwardOrnamentKind.Laurel, new Vector2(0, 1), new Vector2(0, 1), new Vector2(12, -50), new Vector2(50, -12), Green);
			receptionGoalCaption = Text("GoalCaption", receptionGoal, "", new Vector2(0, 1), Vector2.one, new Vector2(58, -44), new Vector2(-12, -12), 18, Green, TextAlignmentOptions.MidlineLeft);
			ReceptionHeading(receptionGoalCaption);
			leagueBadge = Text("GoalRank", receptionGoal, "", new Vector2(0, 1), Vector2.one, new Vector2(16, -86), new Vector2(-16, -48), 27, Ink, TextAlignmentOptions.MidlineLeft);
			leagueBadge.lineSpacing = 0; leagueBadge.fontStyle = FontStyles.Bold;
			leagueForecast = Text("GoalForecast", receptionGoal, "", new Vector2(0, 1), Vector2.one, new Vector2(16, -112), new Vector2(-16, -88), 15, Ink, TextAlignmentOptions.MidlineLeft);
			leagueSchedule = Text("GoalSchedule", receptionGoal, "", new Vector2(0, 1), Vector2.one, new Vector2(16, -138), new Vector2(-16, -112), 14, Muted, TextAlignmentOptions.MidlineLeft);
			leagueForecast.lineSpacing = leagueSchedule.lineSpacing = 0;
			leagueForecast.enableAutoSizing = leagueSchedule.enableAutoSizing = true; leagueForecast.fontSizeMin = leagueSchedule.fontSizeMin = 11;
			// The two buttons split the bottom strip at its midpoint, with 4 units of margin on
			// each side of the split.
			PaperButton(Button("OpenCompetition", receptionGoal, "順位を見る", Vector2.zero, new Vector2(.5f, 0), new Vector2(12, 10), new Vector2(-4, 46), OpenCompetition));
			PaperButton(Button("OpenCompetitionScores", receptionGoal, "採点の内訳", new Vector2(.5f, 0), new Vector2(1, 0), new Vector2(4, 10), new Vector2(-12, 46), OpenCompetitionAlternate));
		}

		void RefreshReceptionGoal() {
			if (!receptionGoal) return;
			var s = game.Save;
			// In survival mode RefreshSurvivalGoal fills the caption and returns here, so none of
			// the labels below are written.
			if (SurvivalRules.Active(s)) { RefreshSurvivalGoal(receptionGoalCaption); return; }
			receptionGoalCaption.text = s.sandbox ? "参考採点（自由建築）" : "山里温泉品評会";
			// A history record counts only when its assessment exists and is Valid; a null
			// assessment compares as not true.
			bool scored = s.history.Any(r => r.assessment?.Valid == true);
			// The review is computed only once a scored month exists, so each use of review below
			// sits behind the same scored check.
			var review = scored ? InnCompetition.Review(s) : null;
			// The rank is followed by the entry count in a smaller 16-point size; before any
			// scoring, a waiting line is shown instead.
			leagueBadge.text = scored ? LeagueRank(review, review.Player) + $" <size=16>/ {review.entries.Count}軒</size>" : "営業後に採点";
			leagueForecast.text = scored ? $"{InnCompetition.ReviewName(review)}　{review.Player.Total}点 / 600点" : "6部門・総合600点で競います";
			int next = InnCompetition.NextReview(s);
			// Sandbox mode, the last month and the normal case each get their own line. The date
			// shown is the month before NextReview's value, since the review follows that month's
			// operation. For example, a next value of 12 prints Date(11).
			leagueSchedule.text = s.sandbox ? "3年の終了なし・検証用の参考値" : s.month >= StudyRules.LastMonth ? "最終審査を終えました" : $"次の審査　{StudyRules.Date(next - 1)}の営業後";
		}

		// 外部市場の入口。札には前月からの国内需要の動きを示す。
		void CreateMarketButton() {
			// The click clears marketFromNews before ShowMarket, so the market opens as a visit
			// from this button rather than from the news.
			var market = Button("Market", root, "外部市場", new Vector2(0, 1), new Vector2(0, 1), new Vector2(180, -137), new Vector2(362, -97), () => { marketFromNews = false; ShowMarket(); }, true);
			// The button's own label doubles as the badge, so RefreshMarketBadge can write the
			// trend arrow into it.
			marketBadge = market.GetComponentInChildren<TextMeshProUGUI>();
			marketBadge.fontSizeMax = 16; marketBadge.fontSizeMin = 13;
		}

		void RefreshMarketBadge() {
			if (marketBadge == null) return;
			var s = game.Save;
			// At month 0 or below there is no previous month to compare, so the label carries no
			// arrow.
			if (s.month <= 0) { marketBadge.text = "外部市場"; return; }
			float now = JapanEconomy.Current(s).Travel, before = JapanEconomy.Current(s, s.month - 1).Travel;
			// A 1% dead band keeps small drifts flat. With travel demand of 100 before, 102 gives
			// ↑, 101 gives → (it is not above 101), and 98 gives ↓.
			marketBadge.text = "外部市場 " + (now > before * 1.01f ? "↑" : now < before * .99f ? "↓" : "→");
		}

		// 開業ガイドの案内札。中身は RefreshTutorialHud、主ボタンは TutorialPrimary。
		void CreateTutorialHud() {
			// The card is 36 units taller than the reception note, with the same top-right corner
			// and width.
			tutorialCard = Rect("TutorialCard", root, Vector2.one, Vector2.one, new Vector2(-326, -451), new Vector2(-20, -145));
			var paper = tutorialCard.gameObject.AddComponent<StudyReceptionBook>(); paper.raycastTarget = true;
			FlatPaper("TutorialEdge", tutorialCard, new Vector2(0, 1), Vector2.one, new Vector2(0, -4), Vector2.zero, Vermilion);
			// The portrait is 56 units square at the top left, and the step label and title begin
			// at x 76, just to its right.
			tutorialHost = ReportPortrait(tutorialCard, new Vector2(0, 1), new Vector2(12, -70), 56);
			// The step label ends 92 units from the right edge, clear of the close button placed
			// at -86 to -10.
			tutorialStepLabel = Text("TutorialStep", tutorialCard, "", new Vector2(0, 1), Vector2.one, new Vector2(76, -40), new Vector2(-92, -12), 15, Vermilion, TextAlignmentOptions.MidlineLeft);
			tutorialStepLabel.lineSpacing = 0; tutorialStepLabel.fontStyle = FontStyles.Bold;
			// After skipping, RefreshTutorialHud runs at once so the card reacts within the same
			// click.
			Button("TutorialSkip", tutorialCard, "閉じる", Vector2.one, Vector2.one, new Vector2(-86, -42), new Vector2(-10, -10), () => { game.SkipTutorial(); RefreshTutorialHud(); }, true, Light);
			tutorialTitle = Text("TutorialTitle", tutorialCard, "", new Vector2(0, 1), Vector2.one, new Vector2(76, -72), new Vector2(-12, -42), 18, Green, TextAlignmentOptions.MidlineLeft);
			ReceptionHeading(tutorialTitle); tutorialTitle.enableAutoSizing = true; tutorialTitle.fontSizeMin = 14; tutorialTitle.fontSizeMax = 18;
			tutorialBody = Text("TutorialBody", tutorialCard, "", Vector2.zero, Vector2.one, new Vector2(14, 60), new Vector2(-14, -80), 15, Ink, TextAlignmentOptions.TopLeft);
			tutorialBody.lineSpacing = 2; tutorialBody.enableAutoSizing = true; tutorialBody.fontSizeMin = 12; tutorialBody.fontSizeMax = 15;
			tutorialAction = Button("TutorialAction", tutorialCard, "", Vector2.zero, new Vector2(1, 0), new Vector2(12, 10), new Vector2(-12, 52), TutorialPrimary, true, Gold);
			// The label is kept because the primary button's text changes with each tutorial step.
			tutorialActionLabel = tutorialAction.GetComponentInChildren<TextMeshProUGUI>();
			// This button takes the left half of a strip above the primary button and starts
			// hidden until a step has a site to show.
			tutorialShowSite = Button("TutorialShowSite", tutorialCard, "場所を映す", Vector2.zero, new Vector2(.5f, 0), new Vector2(12, 56), new Vector2(-4, 88), ShowTutorialSite);
			tutorialShowSite.gameObject.SetActive(false);
			// The centre outline is anchored at the screen middle, while the metric outline below
			// is anchored bottom-left. Both start at zero size and are positioned later.
			tutorialFocus = Rect("TutorialFocus", root, new Vector2(.5f, .5f), new Vector2(.5f, .5f), Vector2.zero, Vector2.zero);
			tutorialFocus.gameObject.AddComponent<CanvasRenderer>(); tutorialFocus.gameObject.AddComponent<StudyTutorialOutline>().color = Gold;
			tutorialMetricFocus = Rect("TutorialMetricFocus", root, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero);
			tutorialMetricFocus.gameObject.AddComponent<CanvasRenderer>(); tutorialMetricFocus.gameObject.AddComponent<StudyTutorialOutline>().color = Gold;
			// raycastTarget is turned off so an outline drawn around a control never catches the
			// click meant for it. Both outlines start hidden.
			foreach (var outline in new[] { tutorialFocus, tutorialMetricFocus }) { outline.GetComponent<Graphic>().raycastTarget = false; outline.gameObject.SetActive(false); }
			tutorialCard.gameObject.SetActive(false);
		}

		// 左の引き出し「道・増築」：通路・階段と道路を選んで並べる。ほかの施設は施設案内から。
		static readonly BuildingKind[] SidebarTools = { BuildingKind.Path, BuildingKind.WideCorridor, BuildingKind.Engawa, BuildingKind.Stairs, BuildingKind.Street, BuildingKind.Bridge, BuildingKind.MotorRoad };
		void BuildSidebar(bool open) {
			var heading = Text("ConstructionHeading", left, "道・増築", new Vector2(0, 1), Vector2.one, new Vector2(16, -46), new Vector2(-16, -8), 23, Green);
			heading.fontStyle = FontStyles.Bold;
			// The open flag only changes the hint text and the interactable state of the tool
			// buttons; the rows are listed either way.
			Text("ConstructionNote", left, open ? "選んでから街をドラッグして並べます。" : "営業中は建設できません。", new Vector2(0, 1), Vector2.one, new Vector2(16, -74), new Vector2(-16, -48), 14, Muted).lineSpacing = 0;
			var list = Scroll("ConstructionTools", left, new Vector2(12, 110), new Vector2(-12, -82));
			foreach (var kind in SidebarTools) {
				if (!ConstructionCatalogue.IsOffered(kind)) continue;
				// allowed comes from StudyDemo.CanBuild, and a row's button is interactable only
				// when the drawer is open and the kind is allowed.
				var def = StudyRules.Def(kind); bool allowed = StudyDemo.CanBuild(kind);
				var row = Row(list, "Tool" + (int)kind, 58, Color.clear);
				// Choosing a tool also closes the build panel and redraws, so the selected
				// highlight below is set again on the next build.
				var b = Button("Tool" + (int)kind, row, "", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, () => { game.Choose(kind); buildOpen = false; Refresh(); }, open && allowed);
				var label = b.GetComponentInChildren<TextMeshProUGUI>(); label.alignment = TextAlignmentOptions.MidlineLeft; label.fontSizeMax = 16;
				// The small second line shows the cost on the current floor, with " / 区画" added
				// for kinds that LinearConstructionPlan supports. Kinds that are not allowed show
				// a product-version line instead of a price.
				label.text = def.name + "\n<size=13>" + (allowed ? StudyRules.Money(JapanEconomy.ConstructionCost(game.Save, kind, game.World.CurrentFloor)) + (LinearConstructionPlan.Supports(kind) ? " / 区画" : "") : "製品版で建設できます") + "</size>";
				SetButtonSelected(b, game.Tool == kind);
			}
			// Forcing the layout rebuild lets the scroll content take the size of the new rows in
			// the same frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate(list);
			Button("SidebarCatalogue", left, "施設案内を開く", Vector2.zero, new Vector2(1, 0), new Vector2(12, 60), new Vector2(-12, 100), () => RequestBuildCatalogue(-1), open);
			// This button gets no open flag, so a tool can always be put away. Its label depends
			// on whether a tool is currently chosen.
			Button("SidebarEndTool", left, game.Tool.HasValue ? "配置をやめる" : "道具をしまう", Vector2.zero, new Vector2(1, 0), new Vector2(12, 14), new Vector2(-12, 52), () => { game.Tool = null; buildOpen = false; Refresh(); });
		}

		void RefreshAll() {
			// Delegates everything to Refresh.
			Refresh();
		}
	}
}
