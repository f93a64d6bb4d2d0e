/*
 * Builds the reception-screen HUD for the partial StudyHud class. CreateReceptionShell lays out
 * the side panels, the bottom action dock with its quick buttons, the drawer toggles, the calendar
 * strip and the floor and view buttons. It keeps references to the pieces that other parts of the
 * class update later, then calls further Create methods to add the remaining widgets.
 * ReceiptEntry, DrawProfitHistory and ResultChange are layout helpers that place labelled figures
 * and a small profit bar chart under a given parent.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo {
	public sealed partial class StudyHud : MonoBehaviour {
		void CreateReceptionShell() {
			CreateWarmHeader();
			left = Panel("Construction", root, Vector2.zero, new Vector2(0, 1), new Vector2(14, 194), new Vector2(294, -146), Paper);
			right = Panel("Management", root, new Vector2(1, 0), Vector2.one, new Vector2(-392, 194), new Vector2(-14, -146), Paper);
			footer = Rect("ActionShelf", root, Vector2.zero, new Vector2(1, 0), new Vector2(14, 12), new Vector2(-14, 124));
			var dock = Rect("GameDock", footer, Vector2.zero, new Vector2(0, 1), Vector2.zero, new Vector2(582, 0));
			MountainBand("DeskCloth", dock, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
			Text("DeskName", dock, "帳 場", new Vector2(0, 1), new Vector2(0, 1), new Vector2(15, -28), new Vector2(100, -3), 16, TravelGold, TextAlignmentOptions.MidlineLeft).fontStyle = FontStyles.Bold;
			// SetAsFirstSibling moves this strip to the start of the footer's children, so Unity
			// draws it before, and therefore beneath, the dock added earlier.
			FlatPaper("ShiftControls", footer, new Vector2(1, 0), Vector2.one, new Vector2(-300, 0), new Vector2(-5, 0), new Color(.12f, .25f, .27f, .95f)).SetAsFirstSibling();
			buildCatalogueButton = PictureButton("OpenCatalogue", dock, "建てる", new Vector2(10, 8), new Vector2(116, 83), () => RequestBuildCatalogue(-1));
			Preview(buildCatalogueButton.transform, BuildingKind.Room, Vector2.zero, Vector2.one, new Vector2(8, 28), new Vector2(-8, -1));
			var policy = PictureButton("PolicyQuick", dock, "経営方針", new(124, 8), new(230, 83), () => OpenServicePolicies());
			Icon("PolicyPicture", policy.transform, 15, new(33, 33), new(71, 71));
			var publicity = PictureButton("PublicityQuick", dock, "広報", new(238, 8), new(344, 83), () => OpenPublicity());
			Icon("PublicityPicture", publicity.transform, 14, new(33, 33), new(71, 71));
			var staff = PictureButton("StaffQuick", dock, "従業員", new(352, 8), new(458, 83), () => OpenManagement(2));
			Icon("StaffPicture", staff.transform, 26, new(33, 32), new(73, 71));
			var account = PictureButton("FinanceQuick", dock, "帳簿", new(466, 8), new(572, 83), () => ShowFinance());
			Icon("AccountPicture", account.transform, 13, new(33, 33), new(71, 71));
			phaseText = Text("Phase", dock, "", new(0, 1), Vector2.one, new(110, -28), new(-12, -3), 16, TravelCream, TextAlignmentOptions.MidlineRight);
			phaseText.lineSpacing = 0;
			// Each click flips buildOpen and always clears managementOpen, so opening the
			// construction drawer from here never leaves the management drawer open as well.
			var buildFold = Button("FoldConstruction", root, "道・増築", new(0, 1), new(0, 1), new(20, -137), new(172, -97), () => { buildOpen = !buildOpen; managementOpen = false; }, true);
			drawerLeftLabel = buildFold.GetComponentInChildren<TextMeshProUGUI>();
			var managementFold = Button("FoldManagement", root, "経営", new(1, 1), new(1, 1), new(-172, -137), new(-20, -97), ToggleManagement, true);
			drawerRightLabel = managementFold.GetComponentInChildren<TextMeshProUGUI>();
			worldStatus = Panel("WorldStatus", root, new(.5f, 1), new(.5f, 1), new(-220, -137), new(220, -97), Green);
			time = Text("Calendar", worldStatus, "", Vector2.zero, Vector2.one, new(12, 7), new(-12, -7), 15, Paper, TextAlignmentOptions.Center);
			time.lineSpacing = 0; time.enableAutoSizing = true; time.fontSizeMin = 12; time.fontSizeMax = 15;
			viewControls = Panel("ViewControls", root, new(.5f, 0), new(.5f, 0), new(-248, 136), new(248, 180), Paper);
			Button("Interior", viewControls, "外観 / 室内", Vector2.zero, new(0, 1), new(6, 6), new(138, -6), () => game.World.ToggleInterior(), true);
			// Floor buttons are 46 px wide on a 52 px pitch starting at x 146, so floor 0 spans
			// 146–192 and floor 1 spans 198–244.
			for (int i = 0; i < StudyRules.Floors; i++) {
				// The loop variable is copied first because a C# for-loop has a single i shared by
				// all iterations. Capturing it directly would make every button call SetFloor with
				// StudyRules.Floors.
				int floor = i;
				floorButtons.Add(Button("Floor" + i, viewControls, (i + 1) + "階", Vector2.zero, new(0, 1), new(146 + i * 52, 6), new(192 + i * 52, -6), () => game.World.SetFloor(floor), true));
			}
			Button("Overview", viewControls, "全景", Vector2.zero, new(0, 1), new(310, 6), new(390, -6), () => game.World.Overview(), true);
			Button("HomeView", viewControls, "宿へ", Vector2.zero, new(0, 1), new(398, 6), new(490, -6), () => game.World.Home(), true);
			CreateReceptionNote();
			CreateLeagueButton();
			CreateMarketButton();
			CreateNewsControls();
			CreateConstructionUndo();
			CreateFinalAssessmentBanner();
			CreateSandboxEntry();
			CreateTutorialHud();
		}

		/// <summary>
		/// Draws one receipt row starting `top` pixels below the parent's top, with the label in
		/// the left 49% and the amount in the rest. Rows that are not totals also get a one-pixel
		/// rule just under them.
		/// </summary>
		void ReceiptEntry(Transform parent, string name, string label, long amount, float top, bool total = false) {
			if (!total) FlatPaper(name + "Rule", parent, new(0, 1), Vector2.one, new(0, -top - 38), new(0, -top - 37), new(.77f, .76f, .68f, .38f));
			Text(name + "Label", parent, label, new(0, 1), new(.49f, 1), new(0, -top - 30), new(-4, -top), total ? 19 : 17, total ? Green : Ink, TextAlignmentOptions.TopLeft).lineSpacing = 0;
			// A negative amount is red even on the total row; otherwise totals are green and
			// ordinary rows use ink.
			var number = Text(name + "Amount", parent, StudyRules.Money(amount), new(.49f, 1), Vector2.one, new(2, -top - 31), new(0, -top), total ? 23 : 21, amount < 0 ? Red : total ? Green : Ink, TextAlignmentOptions.TopRight);
			number.fontStyle = total ? FontStyles.Bold : FontStyles.Normal;
			// With wrapping off and auto-sizing on, a long amount shrinks toward 17 pt to stay on
			// one line instead of breaking.
			number.lineSpacing = 0; number.textWrappingMode = TextWrappingModes.NoWrap; number.enableAutoSizing = true;
			number.fontSizeMin = 17; number.fontSizeMax = total ? 23 : 21;
		}

		void DrawProfitHistory(Transform parent, MonthReport report) {
			// The window holds at most six months ending at the report. For month 7, first is 2,
			// giving months 2–6 from history plus the report; for month 2, first is 0.
			int first = Mathf.Max(0, report.month - 5);
			// The report is appended rather than looked up in history, so rows is never empty and
			// the Max below always has a value.
			var rows = game.Save.history.Where(m => m.month >= first && m.month < report.month).Concat(new[] { report }).OrderBy(m => m.month).ToArray();
			double maximum = rows.Max(m => Math.Abs((double)m.profit));
			var graph = Rect("ProfitHistory", parent, new(1, 1), new(1, 1), new(-228, -163), new(0, -93));
			FlatPaper("ProfitZero", graph, new(0, .58f), new(1, .58f), Vector2.zero, new(0, 1), new(.68f, .71f, .64f));
			foreach (var row in rows) {
				int column = row.month - first;
				// Bars scale to the largest absolute profit, with 24 px as the tallest. A loss of
				// 300 against a maximum of 600 draws 12 px below the baseline; if every profit is
				// zero, all heights are zero.
				float height = maximum > 0 ? (float)(Math.Abs((double)row.profit) / maximum) * 24 : 0;
				// Each column is centred in one sixth of the graph's width, and the zero line sits
				// at 58% of its height.
				var anchor = new Vector2((column + .5f) / 6f, .58f);
				FlatPaper("MonthColumn" + column, graph, anchor, anchor, new(-9, row.profit < 0 ? -height : 0), new(9, row.profit < 0 ? 0 : height), row.profit < 0 ? Vermilion : Green);
				var label = new Vector2(anchor.x, 0);
				Text("ColumnMonth" + column, graph, StudyRules.CalendarMonth(row.month) + "月", label, label, new(-18, -4), new(18, 14), 12, Muted, TextAlignmentOptions.Center);
			}
			// A single row means there is no earlier history in the window, so the caption drops
			// the month count.
			Text("HistoryCaption", parent, rows.Length == 1 ? "月別の利益" : "直近" + rows.Length + "か月の利益", new(0, 1), new(0, 1), new(0, -126), new(210, -100), 17, Green, TextAlignmentOptions.TopLeft).fontStyle = FontStyles.Bold;
		}

		/// <summary>
		/// Stacks a title, a large bold figure and a small change note downward from y. The figure
		/// shrinks from 29 to 21 pt to stay on one line, and the block spans about 98 px.
		/// </summary>
		void ResultChange(Transform parent, string name, string title, string value, string change, float y) {
			Text(name + "Title", parent, title, new(0, 1), Vector2.one, new(3, y - 22), new(-3, y), 15, Muted, TextAlignmentOptions.Top).lineSpacing = 0;
			var figure = Text(name + "Value", parent, value, new(0, 1), Vector2.one, new(2, y - 61), new(-2, y - 25), 29, Green, TextAlignmentOptions.Top);
			figure.fontStyle = FontStyles.Bold; figure.lineSpacing = 0; figure.textWrappingMode = TextWrappingModes.NoWrap;
			figure.enableAutoSizing = true; figure.fontSizeMin = 21; figure.fontSizeMax = 29;
			var changed = Text(name + "Change", parent, change, new(0, 1), Vector2.one, new(4, y - 98), new(-4, y - 67), 13, Muted, TextAlignmentOptions.Top);
			changed.lineSpacing = 0; changed.enableAutoSizing = true; changed.fontSizeMin = 12; changed.fontSizeMax = 13;
		}
	}
}
