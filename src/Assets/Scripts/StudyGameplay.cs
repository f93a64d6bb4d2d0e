/*
 * Builds several panels of the study HUD by reading the current save and the latest operating
 * report, passing them through the rule classes, and laying out rows, text and buttons with the
 * shared helpers (Row, Text, Button, FlowText and the Ledger* family). The recruitment panel
 * compares the normalized draft with the saved terms. It lists applicants only while the two
 * match, and its hire buttons call the panel's own refresh again. The road, transport-facility,
 * room-usage and safety views only format recorded data, choosing what to show from validity flags
 * and the record's schema number. The sandbox modal opens only from the title phase and starts a
 * new sandbox game once unlocked.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

namespace DralaRo
{
    public sealed partial class StudyHud : MonoBehaviour
    {
        /// <summary>
        /// Rebuilds the whole recruitment panel from recruitmentDraft and the save, replacing
        /// earlier applicant rows. Each hire button calls it again, so one call must fully reflect
        /// a new hiring state.
        /// </summary>
        void RefreshRecruitment()
        {
            // The normalized draft is written back first, so every display below and the Same
            // comparison use the same corrected values.
            recruitmentDraft = RecruitmentRules.Normalize(recruitmentDraft);
            // SetTextWithoutNotify writes the field without raising its value-changed event.
            recruitmentSalary.SetTextWithoutNotify(recruitmentDraft.monthlyWage.ToString());
            recruitmentHours.text = recruitmentDraft.dailyHours
                + " 時間 / 日";
            recruitmentDays.text = "週休 "
                + recruitmentDraft.weeklyDaysOff + " 日";
            recruitmentRole.text = RecruitmentRules.TargetNames[
                recruitmentDraft.targetRole];
            // A temporary Employee carrying only the draft wage is passed to JapanEconomy.Wage, so
            // the label shows the per-person wage after the adjustments that Wage applies, not the
            // raw draft number.
            long loadedWage = JapanEconomy.Wage(game.Save,
                new Employee { wage = recruitmentDraft.monthlyWage });
            recruitmentPay.text = "適用する月給　"
                + StudyRules.Money(loadedWage)
                + " / 人\n相場・給与倍率反映／事業主負担は別途15%";
            float work = RecruitmentRules.WorkFactor(recruitmentDraft);
            WelfareSnapshot welfare =
                WelfareRules.Evaluate(game.Save, false);
            // Weekly hours are dailyHours × (7 − weeklyDaysOff); for example, 8 hours with 2 days
            // off gives 8 × 5 = 40.
            recruitmentWork.text = string.Format(
                "週{0}時間・仕事量 {1:0.00}人分\n福利厚生：{2}\n短時間：仕事量減／長時間：疲労増",
                recruitmentDraft.dailyHours
                    * (7 - recruitmentDraft.weeklyDaysOff),
                work,
                welfare.Label);
            // changed is true while the draft differs from the saved terms. It disables Apply when
            // false and hides the applicant list when true.
            bool changed = !RecruitmentRules.Same(recruitmentDraft,
                RecruitmentRules.Current(game.Save));
            recruitmentApply.interactable = !game.Locked && changed;
            // Clearing before rebuilding keeps rows from piling up when the panel is refreshed
            // after a hire.
            Clear(recruitmentApplicants);
            var applicants = RecruitmentRules.Candidates(game.Save,
                recruitmentDraft);
            var intro = Row(recruitmentApplicants,
                "RecruitmentApplicantIntro", 72, Color.clear);
            var caption = Text("ApplicantCaption", intro, changed
                ? "募集条件を編集中" : "今月の応募者", new Vector2(0,1),
                Vector2.one, new Vector2(4,-37), new Vector2(-4,-1), 23,
                Green, TMPro.TextAlignmentOptions.TopLeft);
            caption.fontStyle = TMPro.FontStyles.Bold;
            caption.lineSpacing = 0f;
            // The staff and monthly-hire limits in this line are literal text. Keep them in step
            // with the limits checked in the empty-list message below.
            var counts = Text("ApplicantCounts", intro, string.Format(
                "在籍 {0}/12人　今月の採用 {1}/3人　採用費10万円/人",
                game.Save.staff.Count, RecruitmentRules.HiredThisMonth(
                    game.Save)), Vector2.zero, Vector2.one,
                new Vector2(4,2), new Vector2(-4,-38), 16, Muted,
                TMPro.TextAlignmentOptions.TopLeft);
            counts.lineSpacing = 0f;
            // While the draft is edited, this status text stands and the method returns before the
            // applicant rows and the final status assignment.
            if (changed)
            {
                recruitmentStatus.text =
                    "条件は未更新です。更新・保存してから応募者を確認できます。";
                FlowText(recruitmentApplicants, "RecruitmentDraftNote",
                    "条件を更新すると、応募者を確認できます。", 18);
                return;
            }
            for (int i = 0; i < applicants.Length; i++)
            {
                Employee e = applicants[i];
                // The normalized terms are captured per row, so the hire closure uses the terms in
                // force when the row was built.
                var terms = RecruitmentRules.Normalize(recruitmentDraft);
                // The closure captures this id, not the Employee object.
                int applicantId = e.id;
                var r = Row(recruitmentApplicants,
                    "Applicant" + applicantId, 150);
                Face("ApplicantPortrait", r, new Vector2(12,74),
                    new Vector2(78,142), applicantId, 0);
                var name = Text("ApplicantName", r, e.name + "　得意："
                    + StudyRules.Roles[(int)e.role] + " "
                    + e.Skill(e.role), new Vector2(0,1), Vector2.one,
                    new Vector2(92,-37), new Vector2(-108,-5), 19,
                    Green, TMPro.TextAlignmentOptions.TopLeft);
                name.fontStyle = TMPro.FontStyles.Bold;
                name.lineSpacing = 0f;
                // Shows the adjusted monthly wage beside the applicant's base wage e.wage.
                var salary = Text("ApplicantSalary", r,
                    StudyRules.Money(JapanEconomy.Wage(game.Save, e))
                    + " / 月（基本 " + StudyRules.Money(e.wage)
                    + "）", new Vector2(0,1), Vector2.one,
                    new Vector2(92,-64), new Vector2(-12,-38), 15, Muted,
                    TMPro.TextAlignmentOptions.TopLeft);
                salary.lineSpacing = 0f;
                // Capacity is computed for the applicant's own best role. {2:0.#} shows at most
                // one decimal, so 1.0 prints as "1" and 1.25 as "1.3".
                var contract = Text("ApplicantContract", r, string.Format(
                    "1日{0}h・週休{1}日　人員対応{2:0.#}人/日",
                    e.contract.dailyHours,
                    e.contract.weeklyDaysOff,
                    StudyRules.EmployeeDailyCapacity(e, e.role)),
                    new Vector2(0,1), Vector2.one, new Vector2(92,-86),
                    new Vector2(-12,-65), 14, Muted,
                    TMPro.TextAlignmentOptions.TopLeft);
                contract.lineSpacing = 0f;
                var skills = Text("ApplicantSkills", r, string.Format(
                    "受付 {0}　　 料理 {1}\n清掃 {2}　　 給仕 {3}",
                    e.reception, e.cooking, e.cleaning, e.service),
                    Vector2.zero, Vector2.one, new Vector2(14,8),
                    new Vector2(-14,-88), 16, Ink,
                    TMPro.TextAlignmentOptions.TopLeft);
                skills.lineSpacing = 0f;
                // Hire, then rebuild, then show game.Message only when saving succeeded. The order
                // matters: the rebuild writes its own status, and the message must overwrite it.
                // The enabled state is fixed when the row is built, using lock, changed and cash ≥
                // HiringFee. The next refresh recalculates it.
                Button("RecruitHire" + applicantId, r, "採用",
                    new Vector2(1,1), Vector2.one, new Vector2(-98,-45),
                    new Vector2(-12,-9), () =>
                {
                    game.HireApplicant(applicantId, terms);
                    RefreshRecruitment();
                    if (game.SaveError == null)
                        recruitmentStatus.text = game.Message;
                }, !game.Locked && !changed && game.Save.cash >= RecruitmentRules.HiringFee);
            }
            // The reason for an empty list is chosen in order: the staff cap of 12 comes first,
            // then the monthly hire limit, otherwise the current terms attract no one.
            if (applicants.Length == 0)
            {
                string message = game.Save.staff.Count >= 12
                    ? "在籍上限（12人）です。"
                    : RecruitmentRules.HiredThisMonth(game.Save) >= RecruitmentRules.MonthlyLimit
                    ? "今月の採用は3人までです。\n翌月に応募者が更新されます。"
                    : "応募している人がいません。\n給与・勤務時間・休日を見直してください。";
                var none = Row(recruitmentApplicants, "NoApplicants", 132, Pale);
                Text("NoApplicantsText", none, message,
                    Vector2.zero, Vector2.one, new Vector2(18,18),
                    new Vector2(-18,-18), 19, Ink,
                    TMPro.TextAlignmentOptions.Center);
            }
            // A save error takes precedence over the locked message, which takes precedence over
            // the other status texts.
            recruitmentStatus.text = game.SaveError != null
                ? "未保存：" + game.SaveError
                : game.Locked ? "営業中は条件変更・採用不可。"
                : changed
                    ? "更新前は採用できません。"
                      + "「募集を更新・保存」してください。"
                : "募集条件：保存済み";
            // Red only on a save error, so the locked message still shows in green.
            recruitmentStatus.color = game.SaveError != null ? Red : Green;
            // Forces the layout to size the new rows immediately instead of on the next layout
            // pass.
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(recruitmentApplicants);
        }

        /// <summary>
        /// Appends the road-building progress text and a catalogue button to body. The text depends
        /// on whether RoadTransportRules reports the roads unlocked.
        /// </summary>
        void RoadTransportSummary()
        {
            var state = RoadTransportRules.Current(game.Save);
            var actual = LatestOperatingReport?.town?.transport;
            // The month shown is capped at RequiredMonths. At month 5 with 3 required, it shows "3
            // / 3".
            string progress = string.Format(
                "営業 {0} / 3か月\n延べ来訪 {1:#,0} / 1,000人",
                Mathf.Min(game.Save.month, RoadTransportRules.RequiredMonths),
                state.visitors);
            // Roads are unlocked although the visitor count is still below the requirement, so an
            // extra line gives the inheritance message instead of leaving the shortfall
            // unexplained.
            if (state.unlocked
                && game.Save.month >= RoadTransportRules.RequiredMonths
                && state.visitors < RoadTransportRules.RequiredVisitors)
                progress += "\n既存の街の道路整備権を引き継いでいます。";
            string connected = state.unlocked
                ? "入口道から車道でバス停・駐車場へ接続。" : "条件達成で車道を解放。";
            if (state.unlocked)
            {
                // Each connection has a bus flag: true counts as a bus stop, false as a car park.
                var links = RoadTransportRules.Connections(game.Save);
                connected += string.Format(
                    "\n車道接続：バス停 {0}・駐車場 {1}",
                    links.Count(c => c.bus), links.Count(c => !c.bus));
                // The null-conditional chain plus == true skips the actual-results line when the
                // report, its town, its transport record or its validity is missing.
                if (actual?.Valid == true)
                    connected += string.Format(
                        "\n{0}実績：バス {1:#,0}人・車 {2:#,0}人",
                        StudyRules.Date(LatestOperatingReport.month),
                        actual.busVisitors, actual.carVisitors);
            }
            FlowText(body, "RoadTransportProgress",
                "<b>道路整備 " + (state.unlocked ? "解放済み" : "未解放")
                + "</b>\n" + progress + "\n" + connected, 17);
            var entry = Row(body, "RoadTransportEntry", 52);
            // Closes administration, preselects MotorRoad and opens the town build catalogue with
            // argument 8. The button label changes with the unlock state, but the action does not.
            Button("RoadTransportCatalogue", entry,
                state.unlocked ? "車道を整備する　→"
                    : "解放条件と車道を見る　→", Vector2.zero, Vector2.one,
                new Vector2(8,5), new Vector2(-8,-5), () =>
            {
                CloseAdministration();
                cataloguePreview = BuildingKind.MotorRoad;
                ShowBuildCatalogue(8, ConstructionArea.Town);
            });
        }

        /// <summary>
        /// Returns the info text for a transport facility. Before the unlock, it gives no
        /// connection or upkeep details.
        /// </summary>
        string TransportFacilityInfo(Building building)
        {
            string name = StudyRules.Def(building.kind).name;
            if (!RoadTransportRules.Current(game.Save).unlocked)
                return name + "\n交通の来訪は道路整備の認可後\n"
                    + "現在も街歩きの支援施設です。";
            // The building counts as connected when any connection entry carries its id.
            bool connected = RoadTransportRules.Connections(game.Save)
                .Any(c => c.buildingId == building.id);
            return name + "\n" + (connected ? "車道接続済：乗降できます。"
                : "車道未接続：入口道から車道を。")
                + "\n維持 " + StudyRules.Money(JapanEconomy.Upkeep(game.Save,
                    building.kind)) + " / 月";
        }

        /// <summary>
        /// Draws a ledger sheet of room usage for one report. A full per-kind table appears only
        /// when the report holds a valid breakdown, otherwise a summary and a legacy note.
        /// </summary>
        void RoomUsageSheet(RectTransform content, MonthReport report,
            bool actual)
        {
            // RecordedReport may substitute the report or return null. Null means no operating
            // record, so only a message is shown.
            report = RecordedReport(report);
            if (report == null)
            {
                FlowText(content, "NoRoomUsageRecords",
                    "営業実績はまだありません。", 23);
                return;
            }
            actual = true;
            var usage = report.roomUsage;
            // Without a valid breakdown the kinds array is empty. Lodge entries with no installed
            // rooms are dropped, while other kinds stay even at zero rooms.
            bool hasBreakdown = usage?.Valid == true;
            var kinds = hasBreakdown
                ? usage.kinds.Where(k => k.kind != BuildingKind.Lodge
                    || k.installedRooms > 0).ToArray()
                : Array.Empty<RoomKindUsage>();
            // Sheet height is 370 + rows × 96. Four kinds give 754. Without a breakdown, 3 rows
            // are reserved, giving 658.
            int rows = hasBreakdown ? kinds.Length : 3;
            var sheet = LedgerSheet(content, "客 室 の 利 用 状 況",
                report, actual, 370 + rows * 96,
                "室数：室　／　定員：人　／　宿泊：人泊　／　売上：円");

            // Days in the report's month feed the summary occupancy and the monthly capacity.
            int days = StudyRules.Days(report.month);
            string[] summaryTitles =
            {
                "営業できる客室 / 設置室数", "宿泊定員",
                "月間の延べ宿泊人数", "定員の稼働率"
            };
            // summaryTitles, summaryValues and notes are parallel arrays read by index in the
            // 4-card loop, so all three must keep four entries in matching order.
            string[] summaryValues =
            {
                hasBreakdown
                    ? string.Format("{0:#,0} / {1:#,0} 室",
                        usage.OpenRooms, usage.InstalledRooms)
                    : "室数は未記録",
                string.Format("{0:#,0} 人 / 日", report.beds),
                string.Format("{0:#,0} 人泊", report.nights),
                report.beds > 0
                    ? string.Format("{0:F1}%",
                        RoomUsageRules.Occupancy(report.nights,
                            report.beds, days))
                    : "―"
            };
            // Casting beds to long before multiplying keeps beds × days from overflowing int. 40
            // beds over 30 days gives 1,200 person-nights.
            string[] notes =
            {
                hasBreakdown
                    ? string.Format("未接続 {0:#,0}室は営業できません",
                        usage.InstalledRooms - usage.OpenRooms)
                    : "過去の部屋数は推測しません",
                string.Format("月の受入上限 {0:#,0} 人泊",
                    (long)report.beds * days),
                "1人が1泊すると1人泊",
                string.Format("{0}日間の定員に対する利用割合", days)
            };
            // Each card spans a quarter of the width, from i/4 to (i+1)/4, with alternating tint.
            for (int i = 0; i < 4; i++)
            {
                var card = LedgerBox("RoomSummary" + i,
                    sheet, i / 4f, (i + 1) / 4f, 78, 96,
                    i % 2 == 0 ? LedgerTint : LedgerPaper);
                Text("RoomSummaryTitle", card, summaryTitles[i],
                    new Vector2(0,1), Vector2.one, new Vector2(10,-29),
                    new Vector2(-10,-2), 16, Green,
                    TMPro.TextAlignmentOptions.TopLeft).fontStyle
                        = TMPro.FontStyles.Bold;
                Text("RoomSummaryValue", card, summaryValues[i],
                    new Vector2(0,1), Vector2.one, new Vector2(10,-68),
                    new Vector2(-10,-27), 25, Ink,
                    TMPro.TextAlignmentOptions.MidlineLeft).fontStyle
                        = TMPro.FontStyles.Bold;
                Text("RoomSummaryNote", card, notes[i], Vector2.zero,
                    new Vector2(1,0), new Vector2(10,3),
                    new Vector2(-10,28), 13, Muted,
                    TMPro.TextAlignmentOptions.TopLeft);
                LedgerLine(card, false);
            }
            // Unmet demand is clamped at zero. Demand 900 with 750 nights gives 150, and demand
            // below nights gives 0. The label wording depends on schema 3.
            LedgerNote(sheet, "RoomDemand", string.Format(
                "宿泊需要 {0:#,0} 人泊　／　受入 {1:#,0} 人泊　／　{2} {3:#,0} 人泊",
                report.demand, report.nights,
                usage?.schema == 3
                    ? "未受入の需要" : "定員不足で受けられない分",
                Math.Max(0, report.demand - report.nights)), 178, 36);

            // Older records without a breakdown stop after the summary and note, before any table
            // is drawn.
            if (!hasBreakdown)
            {
                LedgerNote(sheet, "RoomLegacy",
                    "この月の保存には客室の種類別記録がありません。\n"
                    + "全体の定員と宿泊人数のみ表示します。"
                    + "次の営業から種類別の利用状況を記録します。",
                    239, 110);
                return;
            }

            // Column boundaries as fractions of the sheet width: six columns need seven guides,
            // and heading i spans guides[i] to guides[i+1]. Row and total cells repeat the same
            // fractions as literals, so a changed guide must also be changed there.
            float[] guides = { 0, .24f, .38f, .49f, .64f, .79f, 1 };
            string[] headings =
            {
                "客室の種類", "営業 / 設置", "定員 / 日", "月間の宿泊",
                "定員稼働率", "宿泊売上"
            };
            var header = LedgerBox("RoomColumnHeading", sheet,
                0, 1, 220, 36, LedgerTint);
            for (int i = 0; i < headings.Length; i++)
            {
                LedgerText("RoomHeading" + i, header, headings[i],
                    guides[i], guides[i + 1], 16, true,
                    i == 0 ? TMPro.TextAlignmentOptions.MidlineLeft
                        : TMPro.TextAlignmentOptions.MidlineRight);
                // Rules are drawn only at inner boundaries, not at the left edge.
                if (i > 0) LedgerEdge(header, guides[i], 1.25f);
            }
            LedgerLine(header, false);

            for (int i = 0; i < kinds.Length; i++)
            {
                var usageRow = kinds[i];
                // Rows start at y 256 and step by 96, matching the height formula and totalY
                // below.
                var row = LedgerBox("RoomKind" + usageRow.kind,
                    sheet, 0, 1, 256 + i * 96, 96,
                    i % 2 == 0 ? LedgerPaper
                        : new Color(.95f, .96f, .93f));
                Text("RoomKindName", row,
                    RoomUsageRules.Name(usageRow.kind), new Vector2(0,1),
                    new Vector2(.24f,1), new Vector2(10,-38),
                    new Vector2(-8,-3), 20, Ink).fontStyle
                        = TMPro.FontStyles.Bold;
                Text("RoomKindDescription", row,
                    RoomUsageRules.Description(usageRow.kind),
                    new Vector2(0,1), new Vector2(.24f,1),
                    new Vector2(10,-64), new Vector2(-8,-38), 13, Muted);
                // Shows "not installed", "all connected" or the count of unconnected rooms, and
                // turns red whenever some installed rooms cannot open.
                Text("RoomKindConnection", row,
                    usageRow.installedRooms == 0 ? "未設置"
                    : usageRow.openRooms == usageRow.installedRooms
                        ? "すべて接続"
                        : string.Format("未接続 {0}室",
                            usageRow.installedRooms
                            - usageRow.openRooms),
                    Vector2.zero, new Vector2(.24f,0),
                    new Vector2(10,5), new Vector2(-8,28), 13,
                    usageRow.openRooms < usageRow.installedRooms
                        ? Red : Muted);
                LedgerText("RoomKindRooms", row, string.Format(
                    "{0:#,0} / {1:#,0} 室", usageRow.openRooms,
                    usageRow.installedRooms), .24f, .38f, 18);
                LedgerText("RoomKindCapacity", row,
                    string.Format("{0:#,0} 人", usageRow.capacity),
                    .38f, .49f, 18);
                LedgerText("RoomKindNights", row,
                    string.Format("{0:#,0} 人泊",
                        usageRow.personNights), .49f, .64f, 18, true);
                // Per-kind occupancy uses the day count stored in the usage record, while the
                // summary and total rows use days from the report month.
                double rate = RoomUsageRules.Occupancy(
                    usageRow.personNights, usageRow.capacity,
                    usage.days);
                Text("RoomKindRate", row, usageRow.capacity > 0
                        ? string.Format("{0:F1}%", rate) : "―",
                    new Vector2(.64f,1), new Vector2(.79f,1),
                    new Vector2(10,-49), new Vector2(-10,-2), 19,
                    usageRow.capacity > 0 ? Green : Muted,
                    TMPro.TextAlignmentOptions.MidlineRight).fontStyle
                        = TMPro.FontStyles.Bold;
                // The fill's right anchor is rate / 100 of the track, so 62.5% puts it at x 0.625.
                // It is drawn only for a positive rate with capacity.
                var track = LedgerBlock("RoomRateTrack", row,
                    new Vector2(.64f,0), new Vector2(.79f,0),
                    new Vector2(12,20), new Vector2(-12,30),
                    new Color(.85f,.88f,.82f));
                if (usageRow.capacity > 0 && rate > 0)
                    LedgerBlock("RoomRateFill", track, Vector2.zero,
                        new Vector2((float)(rate / 100),1), Vector2.zero,
                        Vector2.zero, Green);
                // Per-kind lodging revenue exists only from schema 2 on.
                Text("RoomKindRevenue", row,
                    usage.schema >= 2
                        ? LedgerMoney(usageRow.lodgingRevenue) + " 円"
                        : "未記録", new Vector2(.79f,1), Vector2.one,
                    new Vector2(8,-49), new Vector2(-8,-2), 18, Ink,
                    TMPro.TextAlignmentOptions.MidlineRight).fontStyle
                        = TMPro.FontStyles.Bold;
                // Schema 3 with a valid service policy shows the room-only rate and room-nights.
                // Schema below 2 shows a past-record label. Otherwise it shows the rate multiplier
                // and cleaning weight.
                Text("RoomKindFactors", row,
                        usage.schema == 3
                        && report.servicePolicy?.Valid == true
                        ? string.Format("素泊まり {0:#,0}円\n{1}室泊",
                            ServicePolicyRules.Rate(
                                report.servicePolicy.settings,
                                usageRow.kind), usageRow.roomNights)
                        : usage.schema < 2
                            ? "過去の記録" : string.Format(
                        "料金 {0:F2}倍\n清掃 {1:F2}倍",
                        usageRow.rateMultiplier,
                        usageRow.cleaningWeight),
                    new Vector2(.79f,0), new Vector2(1,0), new Vector2(8,4),
                    new Vector2(-8,43), 12, Muted,
                    TMPro.TextAlignmentOptions.MidlineRight);
                for (int g = 1; g < guides.Length - 1; g++)
                    LedgerEdge(row, guides[g], 1.25f);
                LedgerLine(row, false);
            }

            // The total row sits right after the last kind row. The basis note goes 42 units
            // further down.
            float totalY = 256 + kinds.Length * 96;
            var total = LedgerBox("RoomKindTotal", sheet,
                0, 1, totalY, 36, LedgerTint);
            LedgerText("RoomTotalLabel", total, "合計", 0, .24f, 18,
                true, TMPro.TextAlignmentOptions.MidlineLeft);
            LedgerText("RoomTotalRooms", total, string.Format(
                "{0:#,0} / {1:#,0} 室", usage.OpenRooms,
                usage.InstalledRooms), .24f, .38f, 18, true);
            LedgerText("RoomTotalCapacity", total,
                string.Format("{0:#,0} 人", report.beds), .38f, .49f,
                18, true);
            LedgerText("RoomTotalNights", total,
                string.Format("{0:#,0} 人泊", report.nights),
                .49f, .64f, 18, true);
            // Totals come from the report-wide beds, nights and lodging figures rather than from
            // summing the rows.
            LedgerText("RoomTotalRate", total, report.beds > 0
                ? string.Format("{0:F1}%",
                    RoomUsageRules.Occupancy(report.nights,
                        report.beds, days)) : "―", .64f, .79f, 18, true);
            LedgerText("RoomTotalRevenue", total,
                LedgerMoney(report.lodging) + " 円", .79f, 1, 18, true);
            for (int i = 1; i < guides.Length - 1; i++)
                LedgerEdge(total, guides[i], 1.25f);
            LedgerLine(total, true);
            // The explanation matches how the record was produced: schema 3 allocated actual group
            // stays to rooms, while earlier schemas split person-nights by open capacity.
            LedgerNote(sheet, "RoomUsageBasis",
                usage.schema == 3
                    ? "組人数・到着日・泊数を空き客室へ割り当てた記録です。"
                      + "素泊まり売上のみ表示し、食事と追加サービスは別計上。\n"
                      + "稼働率は人泊 ÷（定員 × 月の日数）。"
                      + "室泊は実際に部屋を使用した延べ泊数で、"
                      + "人泊とは異なります。"
                    : "稼働率 ＝ 宿泊人数（人泊）"
                      + "÷（宿泊定員 × 月の日数）。"
                      + "定員ベースの指標です。\n"
                      + "種類別の人泊は営業定員の比率で配分。"
                      + "種類・庭・騒音で料金が変わり、"
                      + "種類に応じた清掃負担がかかります。"
                      + "個別の予約選択や部屋別の人気差は"
                      + "計算していません。", totalY + 42, 72);
        }

        /// <summary>
        /// Adds the latest safety summary to body only when the record is valid and there is
        /// something to report: the lender open, venues recorded, or a racecourse built.
        /// </summary>
        void TownSafetySummary()
        {
            TownReport town = LatestOperatingReport?.town;
            TownSafetyReport safety = town?.safety;
            if (safety?.Valid != true
                || (!safety.lenderOpen
                    && !(safety.venues?.Count > 0)
                    && !game.Save.buildings.Any(
                        b => b.kind == BuildingKind.Racecourse)))
                return;
            // An empty string when the lender is closed, so the summary simply omits that line.
            string lender = safety.lenderOpen ? string.Format("融資窓口　治安 −{0} ／ 追加注文 {1}\n",
                    15,
                    StudyRules.Money(town.lenderPurchases)) : "";
            FlowText(body, "TownSafetySummary",
                "<b>" + StudyRules.Date(LatestOperatingReport.month)
                + "の治安記録</b>\n"
                + string.Format("治安 {0} / 100（高いほど良い）\n",
                    safety.score) + lender + string.Format(
                "トラブル {0:#,0}件／交番で{1:#,0}件抑制\n",
                    safety.incidents, safety.preventedIncidents)
                + "対応費 " + StudyRules.Money(safety.responseCost)
                + "\n混雑対策：交番へ近い道をつなぐ。", 17);
        }

        /// <summary>
        /// Writes the safety and racecourse-guest text for a town report. historic marks a past
        /// month, and only then is a missing record explained rather than silently skipped.
        /// </summary>
        void SafetyGuestSummary(RectTransform content, TownReport town,
            bool historic)
        {
            TownSafetyReport safety = town?.safety;
            if (safety?.Valid != true)
            {
                if (historic)
                    FlowText(content, "SafetyGuestUnrecorded",
                        "この月の治安と、従来の競馬客の追加人数は未記録です。"
                        + "過去の状況は追計算していません。", 18);
                return;
            }
            // Returns when nothing happened. For the current month, an existing racecourse still
            // keeps the section, while a historic view ignores present buildings.
            if (!safety.lenderOpen && !(safety.venues?.Count > 0)
                && safety.extraDayVisitors <= 0
                && safety.unprotectedIncidents <= 0
                && (historic || !game.Save.buildings.Any(
                    b => b.kind == BuildingKind.Racecourse)))
                return;
            if (safety.lenderOpen)
                FlowText(content, "LoanGuestSummary", string.Format(
                    "<b>融資窓口の営業</b>　街歩き予算 +20% ／ "
                    + "治安 −{0}\n飲食・買物の追加注文　{1}"
                    + "　　今月の治安 {2} / 100",
                    15,
                    StudyRules.Money(town.lenderPurchases),
                    safety.score), 18);
            // The lender paragraph can appear alone. The racecourse paragraph needs at least one
            // recorded venue.
            if (!(safety.venues?.Count > 0)) return;
            FlowText(content, "SafetyGuestSummary", string.Format(
                "<b>従来の競馬客 {0:#,0}人</b>"
                + "（就労世代男性）\n", safety.extraDayVisitors)
                + string.Format(
                    "治安 {0} / 100（高いほど良い）"
                    + "・トラブル {1:#,0}件\n",
                    safety.score, safety.incidents)
                + string.Format(
                    "接続交番 {0:#,0}軒："
                    + "{1:#,0}→{2:#,0}件（{3:#,0}件抑制）\n",
                    safety.connectedPoliceBoxes,
                    safety.unprotectedIncidents,
                    safety.incidents,
                    safety.preventedIncidents)
                + "対応費 " + StudyRules.Money(
                    safety.responseCost)
                + "は月次会計へ計上。"
                + "入口間の道の距離で交番の効果が変わります。\n"
                + "観戦の混雑や近隣の飲酒でトラブルが増えます。"
                + "交番を近い道沿いに配置しましょう。", 18);
        }

        /// <summary>
        /// Opens the sandbox modal only from the title phase. The same panel serves as an unlock
        /// explanation when SandboxUnlock reports it unavailable, with the start button disabled.
        /// </summary>
        public void ShowSandboxOptions()
        {
            if (game.Phase != StudyPhase.Title) return;
            bool unlocked = SandboxUnlock.Available();
            var panel = Modal(unlocked ? "自由建築" : "自由建築・解放条件",
                870, 570);
            scenarioOpen = true;
            Text("SandboxIntro", panel,
                "期限を気にせず、温泉街づくり", new Vector2(0,1),
                Vector2.one, new Vector2(35,-118), new Vector2(-35,-78),
                24, Green).fontStyle = TMPro.FontStyles.Bold;
            var rules = Panel("SandboxRules", panel, new Vector2(0,1),
                Vector2.one, new Vector2(35,-324), new Vector2(-35,-135),
                Light);
            Text("SandboxFeatures", rules,
                "<b>資金10億円</b>　必要なときに補充\n"
                + "<b>3年の終了なし</b>　その先も営業を続ける\n"
                + "<b>道路・事務作業を解放</b>　配置と運営を試す",
                Vector2.zero, Vector2.one, new Vector2(22,14),
                new Vector2(-22,-14), 22, Ink).lineSpacing = 10;
            Text("SandboxExplanation", panel,
                unlocked
                ? "料金・需要・建設費・運営費の計算は通常と同じです。\n"
                  + "現在の記録を保護し、検証用の新しい街で始めます。\n"
                  + "保存した記録には「検証」と表示されます。"
                : "難易度「風まかせ」以上で、3年目の最終品評会に優勝すると解放。\n"
                  + "「向かい風」「荒波」での優勝も対象です。\n"
                  + "解放後は、新しい街でも自由建築を選べます。",
                Vector2.zero, new Vector2(1,0), new Vector2(35,112),
                new Vector2(-35,225), 18, Muted);
            Button("CancelSandbox", panel, "タイトルへ戻る", Vector2.zero,
                Vector2.zero, new Vector2(35,30), new Vector2(411,82), ShowTitle);
            // Clears titleReturnChoice before requesting the new sandbox game. The button is
            // interactable only when unlocked.
            Button("SandboxStart", panel,
                unlocked ? "自由建築を始める　→" : "まだ解放されていません",
                new Vector2(1,0), new Vector2(1,0), new Vector2(-411,30),
                new Vector2(-35,82), () =>
            {
                titleReturnChoice = null;
                game.RequestNewSandbox();
            }, unlocked, Gold);
        }
    }
}
