/*
 * Builds and runs the playful HUD layout: two side panels, a footer shelf of picture shortcuts,
 * drawer toggles, a calendar banner and camera view buttons. Selecting a building or holding a
 * placement tool makes RefreshSelectionPlaque destroy and rebuild a selection card and a floating
 * name tag. TickWorldTag then keeps that tag over the building on each call. The month report
 * opens as a modal that switches between a finance page and a scrollable review of metrics, hints
 * and guest comments. Most handlers change the shared fields buildOpen, managementOpen and tab,
 * then call Refresh to redraw.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace DralaRo
{
    public sealed partial class StudyHud
    {
        public StudyRacecourseView RaceView => raceView;

        public bool RaceViewing => raceOpen;

        void CreatePlayfulShell()
        {
            CreateWarmHeader();
            // The Panel calls give anchor pairs and then offset pairs. The side panels stretch
            // vertically, leaving 146 units at the bottom for the footer band and 98 at the top,
            // and the footer stretches the full width along the bottom edge.
            left = Panel("Construction", root, Vector2.zero, new Vector2(0f, 1f), new Vector2(12f, 146f), new Vector2(292f, -98f), Paper);
            right = Panel("Management", root, new Vector2(1f, 0f), Vector2.one, new Vector2(-390f, 146f), new Vector2(-12f, -98f), Paper);
            footer = Panel("ActionShelf", root, Vector2.zero, new Vector2(1f, 0f), new Vector2(12f, 12f), new Vector2(-12f, 124f), Paper);
            // The dock is 522 units wide. The five picture buttons start 102 apart (12, 114, 216,
            // 318, 420) and are each 94 wide, so the last ends at 514, and the attendant face
            // starts just past the dock at 536.
            var dock = Rect("GameDock", footer, Vector2.zero, new Vector2(0f, 1f), Vector2.zero, new Vector2(522f, 0f));
            var catalogue = PictureButton("OpenCatalogue", dock, "\u5efa\u3066\u308b", new Vector2(12f, 12f), new Vector2(106f, 100f),
                delegate { RequestBuildCatalogue(); }, Gold);
            // Only the catalogue button is stored in a field; the other shortcut buttons are kept
            // in locals and are out of reach once this method returns.
            buildCatalogueButton = catalogue;
            Preview(catalogue.transform, BuildingKind.Room, Vector2.zero, Vector2.one, new Vector2(4f, 31f), new Vector2(-4f, -5f));
            var policy = PictureButton("PolicyQuick", dock, "\u7d4c\u55b6\u65b9\u91dd", new Vector2(114f, 12f), new Vector2(208f, 100f), delegate { OpenServicePolicies(); });
            Icon("PolicyPicture", policy.transform, 15, new Vector2(22f, 35f), new Vector2(72f, 82f));
            var publicity = PictureButton("PublicityQuick", dock, "\u5e83\u5831", new Vector2(216f, 12f), new Vector2(310f, 100f), delegate { OpenPublicity(); });
            Icon("PublicityPicture", publicity.transform, 14, new Vector2(22f, 35f), new Vector2(72f, 82f));
            // The staff and town-results shortcuts open the management drawer straight onto tab 2
            // and tab 4.
            var staff = PictureButton("StaffQuick", dock, "\u5f93\u696d\u54e1", new Vector2(318f, 12f), new Vector2(412f, 100f), delegate { OpenManagement(2); });
            Icon("StaffPicture", staff.transform, 26, new Vector2(23f, 34f), new Vector2(73f, 84f));
            var result = PictureButton("TownQuick", dock, "\u8857\u306e\u6210\u7e3e", new Vector2(420f, 12f), new Vector2(514f, 100f), delegate { OpenManagement(4); });
            Preview(result.transform, BuildingKind.PublicBath, Vector2.zero, Vector2.one, new Vector2(4f, 31f), new Vector2(-4f, -5f));
            Icon("ResultBadge", result.transform, 11, new Vector2(58f, 34f), new Vector2(87f, 65f));
            Face("Attendant", footer, new Vector2(536f, 18f), new Vector2(602f, 94f), 1, 0);
            // Phase and message share the footer right of the attendant, from x 614 to 310 short
            // of the right edge. Autosizing between 14 and 16 lets a long message shrink instead
            // of overflowing.
            phaseText = Text("Phase", footer, "", Vector2.zero, Vector2.one, new Vector2(614f, 72f), new Vector2(-310f, -14f), 19, Green, TextAlignmentOptions.TopLeft);
            phaseText.fontStyle = FontStyles.Bold;
            message = Text("Message", footer, "", Vector2.zero, Vector2.one, new Vector2(614f, 13f), new Vector2(-310f, -43f), 16, Ink, TextAlignmentOptions.TopLeft);
            message.enableAutoSizing = true;
            message.fontSizeMin = 14;
            message.fontSizeMax = 16;
            // The two drawer toggles exclude each other: opening either one always clears the
            // other flag, so at most one drawer is open at a time.
            var leftDrawer = Button("FoldConstruction", root, "\u9053\u30fb\u5897\u7bc9 \u25b6", new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(16f, -137f), new Vector2(174f, -94f),
                delegate { buildOpen = !buildOpen; managementOpen = false; }, true);
            drawerLeftLabel = leftDrawer.GetComponentInChildren<TextMeshProUGUI>();
            var rightDrawer = Button("FoldManagement", root, "\u25c0 \u7d4c\u55b6", new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(-174f, -137f), new Vector2(-16f, -94f),
                delegate { managementOpen = !managementOpen; buildOpen = false; }, true);
            drawerRightLabel = rightDrawer.GetComponentInChildren<TextMeshProUGUI>();
            worldStatus = Panel("WorldStatus", root, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(-280f, -137f), new Vector2(280f, -94f), Green);
            time = Text("Calendar", worldStatus, "", Vector2.zero, Vector2.one, new Vector2(14f, 7f), new Vector2(-14f, -7f), 16, Paper, TextAlignmentOptions.Center);
            viewControls = Panel("ViewControls", root, new Vector2(.5f, 0), new Vector2(.5f, 0), new Vector2(-248, 136), new Vector2(248, 182), Paper);
            Button("Interior", viewControls, "\u5916\u89b3 / \u5ba4\u5185", Vector2.zero, new Vector2(0f, 1f), new Vector2(6f, 6f), new Vector2(138f, -6f), delegate { game.World.ToggleInterior(); });
            // Floor buttons are 46 wide and step 52 units from x 146. With three floors they would
            // span 146 to 296, just left of the Overview button at 310.
            for (var floor = 0; floor < StudyRules.Floors; floor++)
            {
                // A C# for loop shares one variable across all iterations. Without this copy,
                // every delegate would call SetFloor with the final value, StudyRules.Floors.
                var f = floor;
                floorButtons.Add(Button("Floor" + floor, viewControls, (floor + 1) + "階", Vector2.zero, new Vector2(0f, 1f), new Vector2(146 + floor * 52, 6), new Vector2(192 + floor * 52, -6), delegate { game.World.SetFloor(f); }));
            }
            Button("Overview", viewControls, "\u5168\u666f", Vector2.zero, new Vector2(0f, 1f), new Vector2(310f, 6f), new Vector2(390f, -6f), delegate { game.World.Overview(); });
            Button("HomeView", viewControls, "\u5bbf\u3078", Vector2.zero, new Vector2(0f, 1f), new Vector2(398f, 6f), new Vector2(490f, -6f), delegate { game.World.Home(); });
            CreateLeagueButton();
            CreateMarketButton();
            CreateFinanceButton();
            CreateNewsControls();
        }

        /// <summary>
        /// Both anchors sit at the parent's bottom-left, so a and b act as fixed corner offsets.
        /// The label is then squeezed into a 26-unit strip along the bottom (y 7 to 33), leaving
        /// the area above it for the picture or preview added afterwards.
        /// </summary>
        Button PictureButton(string name, Transform parent, string label, Vector2 a, Vector2 b, Action action, Color? fill = null)
        {
            var button = Button(name, parent, label, Vector2.zero, Vector2.zero, a, b, action, color: fill);
            var text = button.GetComponentInChildren<TextMeshProUGUI>();
            text.rectTransform.anchorMax = new Vector2(1f, 0f);
            text.rectTransform.offsetMin = new Vector2(3f, 7f);
            text.rectTransform.offsetMax = new Vector2(-3f, 33f);
            text.fontSizeMax = 19f;
            return button;
        }

        /// <summary>
        /// This mirrors the drawer toggles: it picks the tab, opens management and closes build, so
        /// the one-drawer rule holds. It also sets managementScrollTab to -1 before Refresh
        /// redraws.
        /// </summary>
        void OpenManagement(int page)
        {
            managementScrollTab = -1;
            tab = page;
            managementOpen = true;
            buildOpen = false;
            Refresh();
        }

        /// <summary>
        /// Each call rebuilds the card from nothing. The old objects are deactivated before Destroy
        /// because Unity only removes destroyed objects at the end of the frame, and deactivation
        /// hides them at once.
        /// </summary>
        void RefreshSelectionPlaque(Building selected, string info, bool active)
        {
            if (selectionPlaque != null)
            {
                selectionPlaque.gameObject.SetActive(false);
                Destroy(selectionPlaque.gameObject);
                selectionPlaque = null;
            }
            if (worldNameTag != null)
            {
                worldNameTag.gameObject.SetActive(false);
                Destroy(worldNameTag.gameObject);
                worldNameTag = null;
            }
            // The feedback text survives rebuilds while a tool is active, so a placement message
            // stays on screen.
            if (!game.Tool.HasValue) constructionFeedback = "";
            constructionReason = null;
            // With no selection and no tool there is nothing to describe, so the card stays
            // absent.
            if (selected == null && !game.Tool.HasValue) return;
            var racecourse = selected?.kind == BuildingKind.Racecourse;
            var repair = selected?.fireDamaged ?? false;
            var office = selected != null && AdministrationRules.CanOpenComputer(selected.kind);
            // Racecourse, fire-damaged, office-capable and lender buildings get an extra action
            // button at y 48 to 90. For these the card grows from 495 to 540 tall, and the
            // elements below that button move up to make room.
            var showsLoan = racecourse || repair || office || selected?.kind == BuildingKind.TownLender;
            selectionPlaque = Panel("SelectionCard", root, Vector2.zero, Vector2.zero, new Vector2(18f, 195f), new Vector2(450f, showsLoan ? 540 : 495), Paper);
            // The early return above guarantees Tool has a value whenever selected is null.
            var placementKind = selected != null ? selected.kind : game.Tool.Value;
            Preview(selectionPlaque, placementKind, Vector2.zero, new Vector2(0, 1), new Vector2(2, showsLoan ? 143 : 93), new Vector2(120, -6));
            var heading = Text("SelectionHeading", selectionPlaque, selected != null ? "\u3053\u306e\u65bd\u8a2d" : "\u3053\u3053\u306b\u5efa\u3066\u3088\u3046", new Vector2(0, 1), Vector2.one, new Vector2(124, -29), new Vector2(-142, -8), 14, Green, TextAlignmentOptions.TopLeft);
            heading.fontStyle = FontStyles.Bold;
            Button("FacilityHelp", selectionPlaque, "\u52b9\u679c\u3092\u898b\u308b", Vector2.one, Vector2.one, new Vector2(-130, -34), new Vector2(-12, -6), delegate { ShowFacilityHelp(placementKind); });
            var currentStatus = CurrentFacilityStatus(selected);
            var currentText = Text("SelectionCurrentStatus", selectionPlaque, currentStatus, new Vector2(0, 1), Vector2.one, new Vector2(124, -64), new Vector2(-14, -38), 15,
                currentStatus.Contains("\u672a\u63a5\u7d9a") || selected?.fireDamaged == true ? Red : Green, TextAlignmentOptions.TopLeft);
            currentText.enableAutoSizing = true;
            currentText.fontSizeMin = 12;
            currentText.fontSizeMax = 15;
            // A status containing this marker substring also turns red above. It adds a 20-unit
            // warning icon, and the heading moves from x 124 to 148 to clear it.
            if (currentStatus.Contains("\u672a\u63a5\u7d9a"))
            {
                Icon("ConnectionWarning", selectionPlaque, 16, new Vector2(124, showsLoan ? 312 : 267), new Vector2(144, showsLoan ? 332 : 287));
                heading.rectTransform.offsetMin = new Vector2(148, -29);
            }
            var infoText = Text("Selection", selectionPlaque, info, Vector2.zero, Vector2.one, new Vector2(124, showsLoan ? 143 : 93), new Vector2(-14, -70), 15, null, TextAlignmentOptions.TopLeft);
            infoText.enableAutoSizing = true;
            infoText.fontSizeMin = 13;
            infoText.fontSizeMax = 15;
            // Dismissing clears the tool and the selection in both game and world before
            // redrawing. Without a selection there is no move button, so this button widens to
            // 0.65 of the card instead of 0.34.
            Button("Inspect", selectionPlaque, game.Tool.HasValue ? "\u914d\u7f6e\u3092\u7d42\u3048\u308b" : "\u9078\u629e\u3092\u89e3\u9664", Vector2.zero, new Vector2(selected == null ? .65f : .34f, 0),
                new Vector2(12, 10), new Vector2(-5, 43), delegate { game.Tool = null; game.Selected = -1; game.World.Select(-1); Refresh(); }, active);
            if (selected != null)
                Button("MoveFacility", selectionPlaque, "\u79fb\u8a2d\u30fb\u56de\u8ee2", new Vector2(.34f, 0), new Vector2(.69f, 0), new Vector2(1, 10), new Vector2(-3, 43), delegate { ShowRelocation(selected); }, active);
            // Pre-assigned because the && short-circuit skips CanRemove when nothing is selected,
            // which would leave the out value unassigned.
            string removalReason = "";
            var canRemove = selected != null && StudyRules.CanRemove(game.Save, selected.id, out removalReason);
            // When not placing and removal is refused, the refusal reason replaces the feedback
            // line.
            if (!game.Tool.HasValue && !canRemove) constructionFeedback = removalReason;
            constructionReason = Text("ConstructionReason", selectionPlaque, constructionFeedback, Vector2.zero, new Vector2(1, 0), new Vector2(12, showsLoan ? 94 : 49),
                new Vector2(-12, showsLoan ? 137 : 92), 14, constructionWarning ? Red : Green, TextAlignmentOptions.MidlineLeft);
            constructionReason.enableAutoSizing = true;
            constructionReason.fontSizeMin = 12;
            constructionReason.fontSizeMax = 14;
            // Turned off so this overlaid text does not intercept pointer input.
            constructionReason.raycastTarget = false;
            // Removal needs all three: the card is active, CanRemove agreed, and no placement tool
            // is held.
            Button("Remove", selectionPlaque, "\u64a4\u53bb", new Vector2(selected == null ? .65f : .69f, 0), new Vector2(1, 0), new Vector2(5, 10), new Vector2(-12, 43),
                delegate { game.RequestRemoveSelection(); }, active && canRemove && !game.Tool.HasValue, new Color(.98f, .72f, .59f));
            // At most one action button appears, checked in this order: repair, lender,
            // racecourse, office. Repair is enabled only when cash covers fireRepairCost, and a
            // failed repair redraws the card. The lender counter takes its limit from forecast
            // sales.
            if (repair)
                Button("RepairFire", selectionPlaque, "\u4fee\u7e55\u3057\u3066\u55b6\u696d\u518d\u958b\u3000\u2192", Vector2.zero, new Vector2(1,0), new Vector2(12,48), new Vector2(-12,90), delegate { if (!game.RepairFireDamage(selected.id)) Refresh(); }, active && game.Save.cash >= selected.fireRepairCost, Gold);
            else if (selected?.kind == BuildingKind.TownLender)
                Button("LoanCounter", selectionPlaque, "\u878d\u8cc7\u7a93\u53e3\u3092\u958b\u304f", Vector2.zero, new Vector2(1,0), new Vector2(12,48), new Vector2(-12,90), delegate { ShowTownLoan(TownLoan.Limit(StudyRules.Forecast(game.Save).Sales)); }, active, Gold);
            else if (racecourse)
                Button("OpenRacecourse", selectionPlaque, "\u30ec\u30fc\u30b9\u30fb\u99ac\u5238\u3000\u2192", Vector2.zero, new Vector2(1,0), new Vector2(12,48), new Vector2(-12,90), delegate { ShowRacecourse(selected.id); }, true, Gold);
            else if (office)
                Button("EnterOffice", selectionPlaque, game.World.OfficeViewActive ? "\u4e8b\u52d9\u5ba4\u304b\u3089\u51fa\u308b" : "\u4e8b\u52d9\u5ba4\u306b\u5165\u308b\u3000\u2192", Vector2.zero, new Vector2(1,0), new Vector2(12,48), new Vector2(-12,90), delegate { if (game.World.OfficeViewActive) game.World.LeaveOffice(); else game.World.EnterOffice(selected.id); Refresh(); }, true, Gold);

            // The tag is anchored at root's centre here; TickWorldTag then moves it over the
            // building.
            if (selected != null)
            {
                worldNameTag = Panel("WorldSelectionTag", root, new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(-90, -19), new Vector2(90, 19), Green);
                worldNameTag.GetComponent<Image>().raycastTarget = false;
                var tagText = Text("SelectedName", worldNameTag, StudyRules.Def(selected.kind).name, Vector2.zero, Vector2.one, new Vector2(8, 5), new Vector2(-8, -5), 18, Paper, TextAlignmentOptions.Center);
                tagText.fontStyle = FontStyles.Bold;
                tagText.enableAutoSizing = true;
                tagText.fontSizeMin = 12;
                tagText.fontSizeMax = 18;
                tagText.textWrappingMode = TextWrappingModes.NoWrap;
            }
        }

        /// <summary>
        /// Keeps the tag hidden unless the selection still exists and shows on screen, and places
        /// it over the building when it does.
        /// </summary>
        void TickWorldTag()
        {
            if (worldNameTag == null) return;
            var selected = game.Save.buildings.Find(v => v.id == game.Selected);
            if (selected == null)
            {
                worldNameTag.gameObject.SetActive(false);
                return;
            }
            // The point is the centre of the footprint: x + (W - 1) / 2, so a 3-wide building at x
            // 4 centres on 5. Height is floor × FloorHeight plus 1.8 in interior view, 9 for
            // multi-storey buildings, or 5.4 otherwise.
            var worldPoint = StudyWorld.Position(selected.x + (selected.W - 1) * .5f, selected.z + (selected.H - 1) * .5f)
                + Vector3.up * (selected.floor * StudyRules.FloorHeight + (game.World.Interior ? 1.8f : selected.Storeys > 1 ? 9f : 5.4f));
            var screenPoint = game.World.Camera.WorldToScreenPoint(worldPoint);
            // z > 0 drops points behind the camera. The margins keep the tag 100 units from each
            // side, 205 from the bottom and 95 from the top. The tag also hides while a modal or
            // drawer is open, in interior view, or outside planning.
            var visible = !ModalOpen && !buildOpen && !managementOpen && !game.World.Interior && game.Phase == StudyPhase.Planning && screenPoint.z > 0
                && screenPoint.x > 100f && screenPoint.x < Screen.width - 100 && screenPoint.y > 205f && screenPoint.y < Screen.height - 95;
            worldNameTag.gameObject.SetActive(visible);
            if (!visible) return;
            // The screen point is converted into root's local space with no camera and used
            // directly as the tag's position.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(root, screenPoint, null, out var localPoint);
            worldNameTag.anchoredPosition = localPoint;
        }

        /// <summary>
        /// A CanvasRenderer is added before the portrait graphic. Raycasting is off so portraits
        /// never take clicks.
        /// </summary>
        void Face(string name, Transform parent, Vector2 a, Vector2 b, int variant = 0, int mood = 0)
        {
            var r = Rect(name, parent, Vector2.zero, Vector2.zero, a, b);
            r.gameObject.AddComponent<CanvasRenderer>();
            var face = r.gameObject.AddComponent<StudyUiPortrait>();
            face.variant = variant;
            face.mood = mood;
            face.raycastTarget = false;
        }

        void ShowPlayfulResults(MonthReport r)
        {
            var modal = Modal(StudyRules.Date(r.month) + "　営業報告〈実績〉", 1120, 840);
            var container = Rect("GuestResults", modal, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            // A profit of exactly zero counts as positive, giving the gold panel, the happy face
            // and a "+" sign.
            var profitPositive = r.profit >= 0;
            var summary = Panel("ResultSummary", container, new Vector2(0, 1), Vector2.one, new Vector2(24, -236), new Vector2(-24, -80),
                profitPositive ? new Color(1, .88f, .48f) : new Color(1, .79f, .65f));
            Face("ResultFace", summary, new Vector2(14, 22), new Vector2(122, 136), 1, profitPositive ? 0 : 2);
            var profitLabel = Text("ProfitLabel", summary, r.HasFinance ? "今月の税引後利益" : profitPositive ? "今月は黒字！" : "今月は赤字…",
                new Vector2(0, 1), Vector2.one, new Vector2(139, -45), new Vector2(-360, -15), 24, Ink, TextAlignmentOptions.TopLeft);
            profitLabel.fontStyle = FontStyles.Bold;
            var profit = Text("Profit", summary, (profitPositive ? "+" : "") + StudyRules.Money(r.profit), Vector2.zero, Vector2.one, new Vector2(138, 33), new Vector2(-360, -53), 40,
                profitPositive ? Green : Red, TextAlignmentOptions.TopLeft);
            profit.fontStyle = FontStyles.Bold;
            Text("ResultCash", summary, "月末資金　" + StudyRules.Money(game.Save.cash) + "　（営業の増減 " + StudyRules.Money(r.SettlementCashChange) + "）", Vector2.zero, new Vector2(1,0), new Vector2(140,9), new Vector2(-350,35), 15, Ink, TextAlignmentOptions.TopLeft);
            // Satisfaction shows a dash when nights is zero instead of printing the stored value.
            Text("ResultMetrics", summary, $"宿泊　<b>{r.nights:#,0}</b> 人泊\n街の利用　<b>{r.town?.totalVisits ?? 0:#,0}</b> 回\n満足　<b>{(r.nights > 0 ? r.satisfaction.ToString() : "―")}</b> / 100", new Vector2(1, 0), Vector2.one, new Vector2(-330, 20), new Vector2(-18, -19), 23, Ink, TextAlignmentOptions.MidlineLeft);

            var review = Scroll("AnalysisScroll", container, new Vector2(26, 112), new Vector2(-26, -253));
            CompetitionMonthRow(review, r);
            MarketMonthRow(review, r);
            NewsMonthRow(review, r);
            GuestMonthRow(review, r);
            // && binds tighter than ||, so low satisfaction only counts when there were guests. In
            // a weak month the hint goes above the guest comments; otherwise it goes after them.
            var weak = r.profit < 0 || r.disconnected > 0 || r.nights > 0 && r.satisfaction < 55;
            if (weak) ResultHint(review, r);
            var guestHeading = Row(review, "GuestHeading", 42, Paper);
            var heading = Text("Heading", guestHeading, r.comments.Count > 0 ? "お客さんから、こんな声が届きました" : "今回はお客さんの感想がありません", Vector2.zero, Vector2.one, new Vector2(8,4), new Vector2(-8,-4), 23, Green, TextAlignmentOptions.TopLeft);
            heading.fontStyle = FontStyles.Bold;
            if (r.comments.Count == 0)
            {
                var guide = Row(review, "NoGuestComments", 96, Light);
                Face("Guide", guide, new Vector2(12,12), new Vector2(75,82), 0, 2);
                Text("NoFeedback", guide, "来客・施設利用の数と改善ヒントを確認して、\n次の営業につなげましょう。", Vector2.zero, Vector2.one, new Vector2(92,16), new Vector2(-18,-16), 20, Ink, TextAlignmentOptions.MidlineLeft);
            }
            for (var i = 0; i < r.comments.Count; i++)
            {
                var text = r.comments[i];
                // A comment containing any of the four substrings gets the sad mood. The variant
                // follows the comment index so neighbouring guests look different.
                var sad = text.Contains("ない") || text.Contains("混ん") || text.Contains("気に") || text.Contains("高く");
                var comment = Row(review, "GuestComment" + i, 94, Light);
                Face("Guest", comment, new Vector2(12,12), new Vector2(75,82), i, sad ? 2 : 0);
                Text("Comment", comment, "「" + text + "」", Vector2.zero, Vector2.one, new Vector2(92,16), new Vector2(-18,-16), 20, Ink, TextAlignmentOptions.MidlineLeft);
            }
            if (!weak) ResultHint(review, r);

            // The finance page is left showing and the qualitative container is hidden, so the
            // modal opens on figures. The toggle's first label therefore points to the comments.
            var financePages = FinancePages(modal, r, 112, true);
            var figures = financePages.gameObject;
            var qualitative = container.gameObject;
            qualitative.SetActive(false);
            // Declared before assignment so the delegate can capture the variable and relabel its
            // own button.
            UnityEngine.UI.Button ledgerButton = null;
            ledgerButton = Button("ResultLedger", modal, "お客さんの声へ", Vector2.zero, new Vector2(0,0), new Vector2(28,30), new Vector2(288,87), delegate
            {
                var showFigures = !figures.activeSelf;
                figures.SetActive(showFigures);
                qualitative.SetActive(!showFigures);
                ledgerButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = showFigures ? "お客さんの声へ" : "収支の内訳を見る";
            });
            Button("ResultCompetition", modal, "品評会", Vector2.zero, new Vector2(0,0), new Vector2(301,30), new Vector2(511,87), delegate { ShowCompetition(false); });
            // Outside sandbox, from LastMonth on, this button is labelled for the final three-year
            // result; both labels call NextMonth.
            Button("NextMonth", modal, !game.Save.sandbox && game.Save.month >= StudyRules.LastMonth ? "3年間の結果へ" : "来月もがんばろう！　▶", new Vector2(1,0), new Vector2(1,0), new Vector2(-475,30), new Vector2(-28,87), delegate { game.NextMonth(); });
        }

        /// <summary>
        /// The town diagnosis is added only when non-empty and not already inside the main
        /// diagnosis, so it never repeats. A loss in month 0 lists lodging, wages and upkeep
        /// instead of the recorded text.
        /// </summary>
        void ResultHint(RectTransform review, MonthReport r)
        {
            var townHint = string.IsNullOrEmpty(r.town?.diagnosis) || r.diagnosis.Contains(r.town.diagnosis) ? "" : "\n" + r.town.diagnosis;
            var row = Row(review, "NextHint", 140, Paper);
            var text = Text("Analysis", row, "<b>来月はどうする？</b>\n" + (r.month == 0 && r.profit < 0
                ? "宿泊売上 " + StudyRules.Money(r.lodging) + "、賃金 " + StudyRules.Money(r.wages) + "、施設維持費 " + StudyRules.Money(r.upkeep) + "。詳しい内訳は帳簿へ。"
                : RecordedResultText(r.diagnosis)) + townHint + "\n評判 " + r.reputation + " / 100　品評会の部門別採点も確認しましょう。", Vector2.zero, Vector2.one, new Vector2(16,14), new Vector2(-16,-14), 19);
            // Forcing a canvas update makes review.rect.width current before measuring. The wrap
            // width is width minus 35, at least 300, and the height is the text height plus 30, at
            // least 130. For example, width 1000 wraps at 965, and an 80-unit text gives 110,
            // raised to 130.
            Canvas.ForceUpdateCanvases();
            row.GetComponent<LayoutElement>().preferredHeight = Mathf.Max(130, text.GetPreferredValues(text.text, Mathf.Max(300, review.rect.width - 35), Mathf.Infinity).y + 30);
        }
    }
}
