/*
 * Builds the management screens that review a month's operating results, link short departments to
 * staff and facility views, give modals and buttons a paper look, show the rate sheet, and pick
 * the guidance line. Each diagnostics entry point captures an OperatingDiagnosticsSnapshot from
 * the save, optionally for a given report, renders its texts with FlowText, and adds Buttons whose
 * callbacks move to management, facility or policy screens. Shared state includes the cached paper
 * button sprites that ReleasePaperUi destroys, the operatingDepartmentFocus index and
 * operatingDiagnosticsOpen flag, and the message timing fields that TickGuidance reads on every
 * tick.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace DralaRo
{
    public sealed partial class StudyHud : MonoBehaviour
    {
        /// <summary>
        /// Returns the recorded diagnosis text for the candidate report. A line of unserved meal
        /// counts is added only when the service policy record is valid and the two counts sum
        /// above zero. For example, 0 breakfasts and 3 dinners adds the line, while 0 and 0 returns
        /// the diagnosis alone.
        /// </summary>
        string OperatingDiagnosisText(MonthReport candidate)
        {
            var snapshot = OperatingDiagnosticsSnapshot.Capture(game.Save, candidate);
            // A null report means no month has been recorded yet, so a fixed message stands in for
            // the diagnosis.
            if (snapshot.report == null) return "営業実績はまだありません。";
            var text = RecordedResultText(snapshot.report.diagnosis);
            var policy = snapshot.report.servicePolicy;
            return policy?.Valid == true && policy.unservedBreakfasts + policy.unservedDinners > 0 ? $"{text}\n食事の未提供：朝食 {policy.unservedBreakfasts}食・夕食 {policy.unservedDinners}食。日別の混雑・提供上限を確認。" : text;
        }
        /// <summary>
        /// Compact summary for an existing panel, always captured for the latest report (null
        /// candidate). It shows the month comparison, then the meal shortfall summary with a button
        /// to the full modal, then at most three short departments.
        /// </summary>
        void OperatingDiagnostics(RectTransform content)
        {
            var snapshot = OperatingDiagnosticsSnapshot.Capture(game.Save, null);
            if (snapshot.report == null) return;
            FlowText(content, "OperatingMonthComparison", snapshot.MonthComparison(), 16);
            var shortfalls = snapshot.MealShortfalls();
            if (shortfalls.Length > 0)
            {
                FlowText(content, "OperatingMealShortfallSummary", shortfalls, 16);
                var row = Row(content, "OperatingMealShortfallAction", 48, Color.clear);
                Button("OperatingMealDetails", row, "食事の提供と対応を見る →", Vector2.zero, Vector2.one, new Vector2(4, 3), new Vector2(-4, -3), () => ShowOperatingDiagnostics(snapshot.report));
            }
            // Keeps only departments flagged short, lowest recorded coverage first, capped at
            // three. Coverages 0.9, 0.4, 0.7 and 0.6 would show 0.4, 0.6 and 0.7 in that order.
            var shortages = snapshot.departments.Where(d => d.wasShort).OrderBy(d => d.recordedCoverage).Take(3).ToArray();
            if (shortages.Length == 0) return;
            FlowText(content, "OperatingShortagePeriod", $"{StudyRules.Date(snapshot.report.month)}の不足と、現在の体制", 17);
            foreach (var item in shortages) OperatingDiagnosticRow(content, snapshot, item, true);
        }
        /// <summary>
        /// Pairs the recorded month's figures with current capacity. That is load and shortage per
        /// day when a load was recorded, otherwise coverage as a whole percentage. Action buttons
        /// are added only for departments that were short.
        /// </summary>
        void OperatingDiagnosticRow(RectTransform content, OperatingDiagnosticsSnapshot data, OperatingDepartmentDiagnostic item, bool compact = false)
        {
            var amount = $"{StudyRules.Date(data.report.month)}" + (item.hasRecordedLoad
                ? $"：仕事量 {item.recordedLoad:0.#}人分/日 ／ 対応不足 {item.recordedShortage:0.#}人分/日"
                : $"：充足率 {item.recordedCoverage:P0}");
            var capacity = $"現在の対応能力 {item.currentCapacity:0.#}人分/日";
            FlowText(content, "OperatingDepartment" + item.index, $"<b>{item.name}</b>　{item.cause}\n{amount}\n{capacity}", compact ? 15 : 17);
            if (!item.wasShort) return;
            var row = Row(content, "OperatingActions" + item.index, 48, Color.clear);
            // Index mapping: indices 0 to 3 have a staff role, and indices 1, 2 and 4 or above
            // have a facility. So index 1 or 2 gets two half-width buttons, 0 and 3 get only the
            // staff button, and 4 or above gets only the facility button.
            bool namedRole = item.index < 4, namedFacility = item.index == 1 || item.index == 2 || item.index >= 4;
            // The staff button takes the left half when a facility button shares the row,
            // otherwise the full width. The index is cast straight to StaffRole.
            if (namedRole)
                Button("OperatingStaff" + item.index, row, $"{item.name}担当を確認", Vector2.zero, new Vector2(namedFacility ? .5f : 1, 1), new Vector2(4, 3), new Vector2(-4, -3), () => OpenOperatingDepartment((StaffRole)item.index));
            if (namedFacility)
            {
                // Index 1 maps to the kitchen, 2 to laundry, 4 to the bath, and any other index
                // reaching here (5 or above) to dining.
                var kind = item.index == 1 ? BuildingKind.Kitchen : item.index == 2 ? BuildingKind.Laundry : item.index == 4 ? BuildingKind.Bath : BuildingKind.Dining;
                Button("OperatingFacility" + item.index, row,
                    $"{StudyRules.Def(kind).name}を確認", new Vector2(namedRole ? .5f : 0, 0), Vector2.one, new Vector2(4, 3), new Vector2(-4, -3),
                    () => OpenOperatingFacility(kind));
            }
        }
        /// <summary>
        /// Only roles 0 to 3 are accepted, matching the staff indices above. The focus is stored
        /// before the modal closes and management page 2 opens, so that page already has it when it
        /// builds.
        /// </summary>
        public void OpenOperatingDepartment(StaffRole role)
        {
            if ((int)role < 0 || (int)role > 3) return;
            operatingDepartmentFocus = (int)role; CloseModal(); OpenManagement(2);
        }
        /// <summary>
        /// Closes both overlays, then selects, focuses and refreshes the first matching building,
        /// preferring connected buildings over unconnected ones. Dining matches any kind
        /// InnExpansion.Dining accepts. With no match, facility help is shown instead.
        /// </summary>
        public void OpenOperatingFacility(BuildingKind kind)
        {
            CloseModal(); CloseAdministration();
            var connected = StudyRules.Connected(game.Save);
            // OrderBy is a stable sort, so buildings within each group keep their save order and
            // the first saved connected match wins.
            var matches = game.Save.buildings.Where(b => kind == BuildingKind.Dining ? InnExpansion.Dining(b.kind) : b.kind == kind)
                .OrderBy(b => connected.Contains(b) ? 0 : 1);
            var building = matches.FirstOrDefault();
            if (building != null) { game.Selected = building.id; game.World.Focus(building.id); Refresh(); }
            else ShowFacilityHelp(kind, false);
        }
        /// <summary>
        /// Full review modal. It sets operatingDiagnosticsOpen, and its close button goes through
        /// ReturnFromOperatingDiagnostics instead of closing directly. A null report yields only
        /// the no-records message and the close button.
        /// </summary>
        public void ShowOperatingDiagnostics(MonthReport candidate = null)
        {
            var data = OperatingDiagnosticsSnapshot.Capture(game.Save, candidate);
            var m = Modal("営業の振り返り", 1080, 780);
            operatingDiagnosticsOpen = true;
            var content = Scroll("OperatingDiagnosticsList", m, new Vector2(30, 102), new Vector2(-30, -90));
            if (data.report == null) FlowText(content, "OperatingNoRecords", "営業実績はまだありません。", 20);
            else
            {
                FlowText(content, "OperatingRecordPeriod", $"{StudyRules.Date(data.report.month)}の実績 ／ 対応能力は現在の配置・設備です。", 18);
                FlowText(content, "OperatingMonthComparison", data.MonthComparison(), 17);
                // Only a negative profit adds the expense button; a zero profit does not. The
                // button opens ShowFinance for this report with 1 as its second argument.
                if (data.report.profit < 0)
                {
                    var costAction = Row(content, "OperatingCostAction", 48, Color.clear);
                    Button("OperatingCostDetails", costAction, "赤字の経費明細を見る →", Vector2.zero, Vector2.one, new Vector2(4, 3), new Vector2(-4, -3), () => ShowFinance(data.report, 1));
                }
                var shortfalls = data.MealShortfalls();
                if (shortfalls.Length > 0)
                {
                    FlowText(content, "OperatingMealShortfallSummary", shortfalls, 18);
                    var reviewRow = Row(content, "OperatingMealReviewActions", 48, Color.clear);
                    // During the tutorial's Review step, the click continues the tutorial;
                    // otherwise it closes the modal and opens service policies on page 0. The last
                    // argument enables the button only in Planning, or in Results while the
                    // tutorial is active.
                    Button("OperatingMealPolicy", reviewRow, "料金・食事を確認 →", Vector2.zero, new Vector2(.5f, 1), new Vector2(4, 3), new Vector2(-4, -3), () => { if (TutorialRules.Active(game.Save) && game.Save.tutorial.step == TutorialStep.Review) BeginTutorialPolicy(); else { CloseModal(); OpenServicePolicies(0); } }, game.Phase == StudyPhase.Planning || (game.Phase == StudyPhase.Results && TutorialRules.Active(game.Save)));
                    Button("OperatingDiningReview", reviewRow, "食事処を映す →", new Vector2(.5f, 0), Vector2.one, new Vector2(4, 3), new Vector2(-4, -3), () => OpenOperatingFacility(BuildingKind.Dining));
                    // The note is shown only when AdministrationRules.Available is false for the
                    // save.
                    if (!AdministrationRules.Available(game.Save)) FlowText(content, "OperatingOfficeRequirement", "担当変更・採用は、玄関につながる事務室を建ててから。料金・サービスの確認は事務室なしで行えます。", 16);
                }
                // The null-conditional skips reports without a special facility record; the robot
                // figure is shown with one optional decimal.
                if (data.report.specialFacilities?.Valid == true) FlowText(content, "OperatingRobotWork", $"ロボットの床清掃代行 {data.report.specialFacilities.robotWork:0.#}仕事（人手の清掃仕事量から控除済み）", 16);
                // Every department is listed here, not only short ones, at the larger non-compact
                // text size.
                foreach (var item in data.departments) OperatingDiagnosticRow(content, data, item);
                var policy = data.report.servicePolicy;
                // Served and unserved meal counts are shown only for a valid policy record, after
                // the department rows.
                if (policy?.Valid == true) FlowText(content, "OperatingMealShortfalls", $"実際の食事提供：朝食 {policy.breakfastMeals}食・夕食 {policy.dinnerMeals}食\n提供できなかった食事：朝食 {policy.unservedBreakfasts}食・夕食 {policy.unservedDinners}食", 18);
                FlowText(content, "OperatingWorkExplanation", "仕事量はその月に発生した負荷です。対応不足は営業時点の能力から算出した日平均で、雇用人数を示すものではありません。日ごとの混雑や食事の提供不足は別に記録しています。", 15);
            }
            Button("CloseOperatingDiagnostics", m, "戻る", new Vector2(.5f, 0), new Vector2(.5f, 0), new Vector2(-160, 26), new Vector2(160, 73), () => ReturnFromOperatingDiagnostics());
        }
        /// <summary>
        /// Shows, for the given report, the snapshot's applied policy, its changes and the
        /// adjustment reasons, in that order.
        /// </summary>
        void AppliedOperatingPolicy(RectTransform content, MonthReport report)
        {
            var data = OperatingDiagnosticsSnapshot.Capture(game.Save, report);
            FlowText(content, "PolicyAppliedSettings", data.AppliedPolicy(), 18);
            FlowText(content, "PolicyAppliedChanges", data.PolicyChanges(), 16);
            FlowText(content, "PolicyAppliedReasons", data.AdjustmentReason(), 16);
        }
        /// <summary>
        /// Shows the publicity outcome, the month comparison and the guest rejection counts.
        /// data.report may be null, and the null-conditional then skips the rejection breakdown.
        /// </summary>
        void PublicityOperatingOutcome(RectTransform content, MonthReport report)
        {
            var data = OperatingDiagnosticsSnapshot.Capture(game.Save, report);
            FlowText(content, "PublicityOperatingOutcome", data.PublicityOutcome(), 18);
            FlowText(content, "PublicityMonthComparison", data.MonthComparison(), 16);
            var policy = data.report?.servicePolicy;
            if (policy?.Valid == true) FlowText(content, "PublicityRejections", $"見送りの内訳：空室・定員 {policy.rejectedCapacity}人 ／ 予算 {policy.rejectedPrice}人 ／ 日程 {policy.rejectedDates}人\n受入条件：子供連れ {policy.rejectedChildren}人 ／ 団体 {policy.rejectedGroups}人 ／ ペット連れ {policy.rejectedPets}人 ／ 喫煙 {policy.rejectedSmoking}人", 16);
        }
        /// <summary>
        /// Turns a modal card into paper. It clears the card's image colour, disables its shadow if
        /// present, and inserts a full-size bound sheet as the first sibling so it draws behind the
        /// card's existing children.
        /// </summary>
        void PaperModal(RectTransform card)
        {
            card.GetComponent<Image>().color = Color.clear;
            var shadow = card.GetComponent<Shadow>(); if (shadow != null) shadow.enabled = false;
            PaperSheet("LedgerPaper", card, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, true).SetAsFirstSibling();
        }
        /// <summary>
        /// The surface is not a raycast target, so it never takes clicks meant for controls above
        /// it.
        /// </summary>
        RectTransform PaperSheet(string name, Transform parent, Vector2 min, Vector2 max, Vector2 a, Vector2 b, bool binding = false)
        {
            var panel = Rect(name, parent, min, max, a, b);
            var surface = panel.gameObject.AddComponent<StudyPaperSurface>(); surface.binding = binding; surface.raycastTarget = false;
            return panel;
        }
        /// <summary>
        /// Anchored to the parent's top-left corner; a and b are the offsets from that point. The
        /// badge surface does not block raycasts.
        /// </summary>
        void PaperMonthBadge(Transform parent, string text, Vector2 a, Vector2 b)
        {
            var stamp = Rect("PaperMonthBadge", parent, new Vector2(0,1), new Vector2(0,1), a, b);
            var surface = stamp.gameObject.AddComponent<StudyPaperSurface>(); surface.badge = true; surface.raycastTarget = false;
            var month = Text("MonthBadgeText", stamp, text, Vector2.zero, Vector2.one, new Vector2(7,6), new Vector2(-7,-5), 24, Green, TextAlignmentOptions.Center);
            month.lineSpacing = -2; ReceptionHeading(month);
        }
        /// <summary>
        /// Restyles a button with sliced sprites. The tab and action shapes are each built once,
        /// cached in fields and shared by all buttons. A FixedShadow child copies the sprite with a
        /// faint tint. Tabs also get an edge and a hidden SelectedStripe.
        /// </summary>
        void PaperButton(Button button, bool tab = false)
        {
            if (button == null) return;
            // Buttons whose target graphic is not an Image are left unchanged.
            var image = button.targetGraphic as Image; if (image == null) return;
            if (tab && paperTabShape == null) paperTabShape = StudyPaperSurface.ButtonShape(true);
            if (!tab && paperActionShape == null) paperActionShape = StudyPaperSurface.ButtonShape(false);
            image.sprite = tab ? paperTabShape : paperActionShape; image.type = Image.Type.Sliced; image.pixelsPerUnitMultiplier = 1;
            var shadow = button.transform.Find("FixedShadow")?.GetComponent<Image>();
            if (shadow != null)
            {
                shadow.sprite = image.sprite; shadow.type = Image.Type.Sliced; shadow.pixelsPerUnitMultiplier = 1;
                shadow.color = new Color(.19f, .25f, .20f, .14f);
            }
            if (tab)
            {
                var content = ButtonContent(button.transform);
                // The Find check stops repeat calls on the same tab from adding a second edge and
                // stripe.
                if (content.Find("TabEdge") == null)
                {
                    var edge = Rect("TabEdge", content, Vector2.zero, new Vector2(0, 1), new Vector2(1, 5), new Vector2(3, -5)).gameObject.AddComponent<Image>();
                    edge.color = new Color(.69f, .63f, .45f, .75f); edge.raycastTarget = false;
                    var selection = Rect("SelectedStripe", content, Vector2.zero, new Vector2(0,1), new Vector2(1,5), new Vector2(4,-5));
                    var selectionImage = selection.gameObject.AddComponent<Image>(); selectionImage.color = Gold;
                    selectionImage.raycastTarget = false; selection.gameObject.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Destroys each cached sprite and its texture, then nulls both fields so PaperButton
        /// builds fresh shapes on its next call.
        /// </summary>
        void ReleasePaperUi()
        {
            foreach (var sprite in new[] { paperActionShape, paperTabShape })
                if (sprite != null) { Destroy(sprite.texture); Destroy(sprite); }
            paperActionShape = paperTabShape = null;
        }
        /// <summary>
        /// Adds the rate sheet button to the footer. When upper-floor rooms are disconnected, it
        /// also adds a button whose label and colour follow the connection trace state. The
        /// disconnected list is captured when the button is built.
        /// </summary>
        void PlanningShortcuts()
        {
            var upper = game.World.DisconnectedUpperRooms();
            var trace = game.World.ConnectionTraceVisible;
            Button("RateSheet", footer, "宿の料金表", new Vector2(1,0), new Vector2(1,0), new Vector2(-498,55), new Vector2(-308,101), ShowRateSheet);
            // Click order: an active trace is ended first; otherwise a single room is inspected
            // directly, and several open the chooser.
            if (upper.Length > 0) Button("UpperConnections", footer, trace ? "接続表示を閉じる" : $"上階の未接続　{upper.Length}件", new Vector2(1,0), new Vector2(1,0), new Vector2(-498,12), new Vector2(-308,48), () => { if (game.World.ConnectionTraceVisible) { game.World.EndConnectionTrace(); Refresh(); } else if (upper.Length == 1) InspectUpper(upper[0]); else ChooseUpper(upper); }, true, trace ? Light : (Color)new Color32(249,211,184,255));
        }
        void ChooseUpper(Building[] buildings)
        {
            var m = Modal("上階の未接続施設", 720, 570);
            var content = Scroll("UpperList", m, new Vector2(30,90), new Vector2(-30,-84));
            // Floor is zero-based, so floor 0 is labelled as the first floor; the label ends with
            // the building's x and z coordinates.
            foreach(var b in buildings){ var row=Row(content, "Facility" + b.id, 55); Button("Locate" + b.id, row, $"{b.floor+1}階　{StudyRules.Def(b.kind).name}　（{b.x}, {b.z}）　→", Vector2.zero, Vector2.one, new Vector2(4,3), new Vector2(-4,-3), () => InspectUpper(b)); }
            Button("Back", m, "戻る", Vector2.zero, Vector2.zero, new Vector2(30,22), new Vector2(166,65), CloseModal);
        }
        void InspectUpper(Building b)
        {
            // Closes the modal and the build and management panels, clears the tool and the
            // selection (-1), then frames the building's footprint and traces its connection.
            CloseModal(); buildOpen = false; managementOpen = false; game.Tool = null; game.Selected = -1;
            game.World.FrameTutorialSite(b.x, b.z, b.W, b.H, b.floor); game.World.TraceUpper(b); Refresh();
        }
        /// <summary>
        /// Builds a two-column rate sheet from the basis returned by
        /// SimpleServicePolicyRules.ApplyToCopy rather than from game.Save directly. Room rates go
        /// on the left and meals and extras on the right, and the modal height follows the longer
        /// column.
        /// </summary>
        void ShowRateSheet()
        {
            RectTransform Page(RectTransform parent, string heading)
            {
                FlatPaper("HeadingRule", parent, new Vector2(0,1), Vector2.one, new Vector2(0,-45), new Vector2(0,-43), Gold);
                Text("Heading", parent, heading, new Vector2(0,1), Vector2.one, new Vector2(8,-41), new Vector2(-8,0), 22, Green, TextAlignmentOptions.TopLeft).fontStyle = TMPro.FontStyles.Bold;
                return Scroll("Rows", parent, new Vector2(0,0), new Vector2(0,-51));
            }
            void Entry(RectTransform list, string label, string value)
            {
                var row = Row(list, label, 44, Color.clear);
                Text("Item", row, label, Vector2.zero, new Vector2(.5f,1), new Vector2(7,0), Vector2.zero, 17, Ink, TextAlignmentOptions.MidlineLeft); Text("Rate", row, value, new Vector2(.52f,0), Vector2.one, Vector2.zero, new Vector2(-9,0), 17, Green, TextAlignmentOptions.MidlineRight);
                FlatPaper("Rule", row, Vector2.zero, new Vector2(1,0), Vector2.zero, new Vector2(0,1), Light);
            }
            // Zero prints as free. Other amounts are yen with thousands separators plus the unit,
            // so 12000 with "1人1泊" becomes "12,000円 / 1人1泊".
            string Price(int amount, string unit) { return amount == 0 ? "無料" : $"{amount:#,0}円 / {unit}"; }
            var basis = SimpleServicePolicyRules.ApplyToCopy(game.Save);
            var effective = ServicePolicyRules.Current(basis); bool revenue = ServicePolicyRules.Active(basis);
            string mode = SimpleServicePolicyRules.Active(basis) ? "おまかせ中　" + SimpleServicePolicyRules.Name(basis.servicePolicyMode) : "手動設定中";
            var m = Modal("宿の料金表", 1040, 710);
            Text("RateMode", m, StudyRules.Date(basis.month) + "　／　" + mode, new Vector2(0,1), Vector2.one, new Vector2(32,-116), new Vector2(-32,-76), 19, Green, TextAlignmentOptions.TopLeft);
            var roomPage = Rect("RoomPage", m, Vector2.zero, new Vector2(.5f,1), new Vector2(25,91), new Vector2(-12,-126));
            var servicePage = Rect("ServicePage", m, new Vector2(.5f,0), Vector2.one, new Vector2(12,91), new Vector2(-25,-126));
            var rooms = Page(roomPage, revenue ? "素泊まり　・　1人1泊" : "宿泊基本料　・　1人1泊");
            var services = Page(servicePage, "食事・追加サービス");
            // One entry per distinct room kind present, sorted by enum value, so duplicate rooms
            // of a kind share a line.
            var stock = basis.buildings.Where(b => GuestRoomRules.IsRoom(b.kind)).Select(b => b.kind).Distinct().OrderBy(k=>k).ToArray();
            // When the revenue policy is inactive, only the base price appears, with a note in the
            // service column.
            if (!revenue) { Entry(rooms, "基本料金", Price(basis.price, "1人1泊")); FlowText(services, "LegacyRate", "旧料金方式で営業中。個別の料金は経営方針で設定できます。", 17); }
            else
            {
                foreach (var kind in stock) Entry(rooms, StudyRules.Def(kind).name, $"{ServicePolicyRules.Rate(effective, kind):#,0}円");
                if (stock.Length == 0) FlowText(rooms, "NoRooms", "客室を建てると料金が載ります。", 17);
                Entry(services, "朝食", effective.breakfastEnabled ? Price(effective.breakfastPrice, "1人1食") : "提供なし"); Entry(services, "夕食", effective.dinnerEnabled ? Price(effective.dinnerPrice, "1人1食") : "提供なし");
                if (effective.amenities == AmenityPolicy.Paid) Entry(services, "タオル・浴衣", Price(effective.amenityRentalPrice, "人"));
                if (effective.paidExtension && effective.extensionMaxHours > 0) Entry(services, "滞在延長", Price(effective.extensionHourlyPrice, "1室1時間"));
                // Optional services need both the policy setting and a supporting facility,
                // counting only connected buildings not fire-damaged.
                var connected = StudyRules.Connected(basis).Where(b => !b.fireDamaged).ToArray();
                if (effective.acceptPets && connected.Any(b => GuestRoomRules.IsDetached(b.kind))) Entry(services, "ペット同伴", Price(effective.petFee, "1頭1泊"));
                if (effective.privateBath != PrivateBathPolicy.Closed && connected.Any(b => b.kind == BuildingKind.PrivateBathhouse)) Entry(services, "貸切湯屋", Price(effective.privateBath == PrivateBathPolicy.Free ? 0 : effective.privateBathPrice, "回"));
                if (effective.dayBathEnabled && effective.dayBathDailyLimit > 0 && connected.Any(b => b.kind == BuildingKind.Bath || b.kind == BuildingKind.OpenBath)) Entry(services, "日帰り入浴", Price(effective.dayBathPrice, "人"));
                var transports = RoadTransportRules.Connections(basis);
                // Shuttle needs a bus connection and parking a non-bus connection, each from
                // RoadTransportRules.Connections.
                if (effective.shuttleEnabled && transports.Any(v => v.bus)) Entry(services, "送迎", Price(effective.shuttlePrice, "1人往復"));
                if (effective.parkingEnabled && transports.Any(v => !v.bus)) Entry(services, "駐車", Price(effective.parkingPrice, "1台1泊"));
            }
            // Height is 291 plus 50 per row of the longer column, clamped to 460–710. For example,
            // 2 rows give 391, raised to 460; 5 give 541; 10 give 791, cut to 710.
            int rows = Mathf.Max(rooms.childCount, services.childCount);
            m.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Clamp(291 + rows * 50, 460, 710)); FitModal(m);
            Button("RateBack", m, "閉じる", Vector2.zero, Vector2.zero, new Vector2(30,24), new Vector2(185,69), CloseModal);
            // Editing is enabled only while the game is not locked.
            Button("EditRates", m, "料金を変更する　→", new Vector2(1,0), new Vector2(1,0), new Vector2(-263,24), new Vector2(-30,69), () => OpenServicePolicies(0), !game.Locked, Gold);
        }
        /// <summary>
        /// A null reason is stored as an empty string. When the label exists it updates at once,
        /// red for a warning and green otherwise.
        /// </summary>
        public void SetConstructionFeedback(string reason, bool warning = true)
        {
            constructionFeedback = reason ?? "";
            constructionWarning = warning;
            if (constructionReason != null) { constructionReason.text = constructionFeedback; constructionReason.color = warning ? Red : Green; }
        }
        /// <summary>
        /// Priority each tick: a save error shows a fixed red text; then a message changed within
        /// the last 4.5 seconds, or any while a tool is active; then a default that depends on the
        /// phase.
        /// </summary>
        void TickGuidance()
        {
            message.color = game.SaveError == null ? Ink : Red;
            if (game.SaveError != null) { message.text = "記録を保存できていません。右上の「保存」から詳細を確認して再保存してください。"; return; }
            // The timer restarts only when the message string changes, and uses unscaled time so
            // pausing or speeding up the game does not alter the 4.5-second hold.
            if (previousMessage != game.Message) { previousMessage = game.Message; messageUntil = Time.unscaledTime + 4.5f; }
            if (Time.unscaledTime < messageUntil || game.Tool.HasValue) { message.text = game.Message; return; }
            if (game.Phase == StudyPhase.Planning)
                message.text = LatestOperatingReport == null
                    ? "道や従業員、料金を整えたら、1か月営業してみましょう。"
                    : "営業実績を振り返り、次の営業に向けて宿を整えましょう。";
            else if (game.Phase == StudyPhase.Operating)
                message.text = $"表示：宿泊の代表客 {game.World.HotelActorCount}人・日帰り {game.World.DayActorCount}人。人数は需要に応じて増減します。月末に全員分を精算。";
            else
                message.text = game.Message;
        }
    }
}
