/*
 * Builds the finance pages of the monthly report as paper-ledger sheets inside a scrolling content
 * area. PopulateFinance picks a page. Pages 1, 2 and 3 go to their own sheet builders. Any other
 * page number draws the two-column profit statement and, when finance data exists, a year-to-date
 * tax breakdown. Every block sits at an absolute pixel offset from the sheet top. Each optional
 * row (policy, campaign, race, loan, fire, safety and others) is spliced into parallel
 * key/label/value arrays, and the same row count also grows the sheet's preferred height and
 * pushes later blocks down, so these must change together.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo
{
    public sealed partial class StudyHud
    {
        /// <summary>
        /// Creates the common sheet frame: a 40 px title band and a 28 px meta band, 68 px in all.
        /// Callers therefore start their own blocks at 76. The height argument becomes the layout's
        /// preferred height, so it must cover every block the caller adds below.
        /// </summary>
        RectTransform LedgerSheet(RectTransform content, string title, MonthReport r, bool actual, int height,
            string units = "金額：円　｜　△：マイナス")
        {
            // The page stretches over its parent; the LayoutElement added next decides its
            // vertical size in the content list.
            RectTransform page = LedgerBlock("AccountingSheet", content, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, LedgerPaper);
            var layout = page.gameObject.AddComponent<LayoutElement>(); layout.preferredHeight = height;
            RectTransform head = LedgerBox("StatementHeading", page, 0f, 1f, 0f, 40f);
            LedgerText("StatementTitle", head, title, 0f, .53f, 25, true, TextAlignmentOptions.MidlineLeft);
            LedgerText("StatementPeriod", head, StudyRules.Date(r.month) + "　／　実績", .53f, 1f, 19, false, TextAlignmentOptions.MidlineRight);
            // The basis text tells records with finance data (monthly aggregate) apart from
            // old-accounting records.
            RectTransform meta = LedgerBox("StatementMeta", page, 0f, 1f, 40f, 28f);
            LedgerText("StatementBasis", meta, r.HasFinance ? "旅館・温泉街　月次集計" : "旅館・温泉街　旧会計の記録", 0f, .58f, 15, false, TextAlignmentOptions.MidlineLeft, Muted);
            LedgerText("StatementUnits", meta, units, .58f, 1f, 15, false, TextAlignmentOptions.MidlineRight, Muted);
            // The rule under the meta band separates the sheet header from the caller's content.
            LedgerLine(meta); return page;
        }

        /// <summary>
        /// Section title band, 32 px tall. LedgerHeader is placed directly beneath it at top + 32.
        /// </summary>
        void LedgerCaption(Transform parent, string title, float top)
        {
            RectTransform section = LedgerBox("StatementSection", parent, 0f, 1f, top, 32f, LedgerTint);
            LedgerText("SectionTitle", section, title, 0f, 1f, 18, true, TextAlignmentOptions.MidlineLeft);
            LedgerLine(section);
        }
        /// <summary>
        /// Column heading band, 30 px tall. Its three columns split at .53 and .85, and LedgerEntry
        /// reuses those same splits so row values line up under the headings.
        /// </summary>
        void LedgerHeader(Transform parent, float top)
        {
            RectTransform heading = LedgerBox("ColumnHeading", parent, 0f, 1f, top, 30f, LedgerTint);
            LedgerText("ItemHeading", heading, "科　目", 0f, .53f, 16, true, TextAlignmentOptions.MidlineLeft);
            LedgerText("AmountHeading", heading, "金　額", .53f, .85f, 16, true, TextAlignmentOptions.MidlineRight);
            LedgerText("ShareHeading", heading, "売上比", .85f, 1f, 14, true, TextAlignmentOptions.MidlineRight);
            LedgerEdge(heading, .53f, 1.25f); LedgerEdge(heading, .85f, 1.25f);
            LedgerLine(heading);
        }
        /// <summary>
        /// Draws one 36 px statement row: a muted code, then the label, amount and share of sales.
        /// Total rows get the tinted background and bold label. A negative value shows red, or
        /// green when refund is set, as for a tax refund. hideShare replaces the ratio with a dash
        /// for rows where a share of sales would mislead.
        /// </summary>
        void LedgerEntry(Transform parent, string key, string code, string label, long value, long sales, float top,
            bool total = false, bool refund = false, bool hideShare = false)
        {
            RectTransform row = LedgerBox("Ledger" + key, parent, 0f, 1f, top, 36f, total ? LedgerTint : LedgerPaper);
            LedgerText("LedgerCode", row, code, 0f, .075f, 13, false, TextAlignmentOptions.MidlineLeft, Muted);
            LedgerText("LedgerLabel", row, label, .075f, .53f, 17, total, TextAlignmentOptions.MidlineLeft);
            // The mspace tag gives every digit the same width, so right-aligned amounts line up
            // column-wise.
            LedgerText("LedgerValue", row, "<mspace=0.55em>" + LedgerMoney(value) + "</mspace>", .53f, .85f, 19, total,
                TextAlignmentOptions.MidlineRight, value < 0 ? (refund ? Green : Red) : Ink);
            LedgerText("LedgerShare", row, hideShare ? "―" : LedgerRatio(value, sales), .85f, 1f, 14, false, TextAlignmentOptions.MidlineRight, Muted);
            LedgerEdge(row, .53f, 1.25f); LedgerEdge(row, .85f, 1.25f);
            LedgerLine(row, total);
        }
        /// <summary>
        /// Muted free-text box spanning the parent. The text is inset 10 px left and right and 4 px
        /// top and bottom inside the given height.
        /// </summary>
        void LedgerNote(Transform parent, string name, string value, float top, int height = 48)
        {
            RectTransform note = LedgerBox(name, parent, 0f, 1f, top, height);
            TMP_Text label = Text("NoteText", note, value, Vector2.zero, Vector2.one, new Vector2(10f, 4f), new Vector2(-10f, -4f), 15, Muted, TextAlignmentOptions.MidlineLeft);
            label.lineSpacing = 0f;
        }

        /// <summary>
        /// Counts the optional policy rows, 0 to 2. A null or invalid servicePolicy or campaign
        /// adds nothing. The statement, expense and tax layouts all use this count to grow by 36 px
        /// per row.
        /// </summary>
        static int PolicyFinanceRows(MonthReport r) => ((r.servicePolicy?.Valid ?? false) ? 1 : 0)
            + ((r.campaign?.Valid ?? false) ? 1 : 0);

        /// <summary>
        /// Dispatches on page. Only page values other than 1, 2 and 3 reach the profit statement
        /// built below.
        /// </summary>
        void PopulateFinance(RectTransform content, MonthReport r, int page, bool actual)
        {
            // Both ledgers are called for every page, before the page-specific sheet.
            SpecialFacilityLedger(content, r, page);
            InfrastructureLedger(content, r, page);
            if (page == 3) { RoomUsageSheet(content, r, actual); return; }
            if (page == 1) { FinanceExpenseSheet(content, r, actual); return; }
            if (page == 2) { FinanceCashSheet(content, r, actual); return; }
            // Without finance data a freshly constructed MonthlyFinance stands in, so the f.*
            // reads below need no null checks.
            MonthlyFinance f = r.HasFinance ? r.finance : new MonthlyFinance();
            // The race row appears only when money was actually staked or paid out.
            bool race = f.raceStake > 0 || f.racePayout > 0;
            int financeExtra = PolicyFinanceRows(r) + (f.loanInterest > 0 ? 1 : 0);
            // With finance data, 790 px fits the 424 px statement, the tax heading, 4 tax rows and
            // 2 notes. Each extra row adds 36. For example, race plus a loan adds 72 for 862.
            // Without finance the sheet stops at 580, just after the two formula notes.
            RectTransform sheet = LedgerSheet(content, "損 益 計 算 書", r, actual, r.HasFinance ? 790 + (race ? 36 : 0) + financeExtra * 36 : 580);
            // 424 = 64 px of caption and heading plus 10 base rows of 36. Both half-width columns
            // share this height, leaving a gap between .492 and .508.
            RectTransform statement = LedgerBox("ProfitCalculation", sheet, 0f, .492f, 76f, 424 + (race ? 36 : 0) + financeExtra * 36);
            RectTransform expenses = LedgerBox("ExpenseSummary", sheet, .508f, 1f, 76f, 424 + (race ? 36 : 0) + financeExtra * 36);
            LedgerCaption(statement, "Ⅰ　売上から利益まで", 0f);
            LedgerHeader(statement, 32f);
            LedgerCaption(expenses, "Ⅱ　費用の内訳", 0f);
            LedgerHeader(expenses, 32f);
            // The keys, labels and values arrays are parallel. Every insertion below must hit the
            // same index in all three.
            string[] rowKeys = { "Lodging", "Shop", "Town", "TotalSales", "OperatingExpenses", "OperatingProfit", "Support", "PreTaxProfit", "IncomeTax", "NetProfit" };
            string[] rowLabels = { "宿泊売上", "旅館売店売上", "温泉街売上", "売上高合計", "営業費用", "営業利益", "支援金", "税引前利益",
                f.incomeTax < 0 ? "利益への税・還付" : "利益への税", r.HasFinance ? "税引後利益" : "記録された利益" };
            // The town sales value falls back to 0 when there is no town record.
            long[] rowValues = { r.lodging, r.shop, r.town?.revenue ?? 0L, r.Sales, r.OperatingExpenses, r.OperatingProfit,
                r.support, r.PreTaxProfit, f.incomeTax, r.profit };
            if (PolicyFinanceRows(r) > 0)
            {
                var keys = new List<string>(rowKeys);
                var labels = new List<string>(rowLabels);
                var values = new List<long>(rowValues);
                // Policy sales go after the third row (Town) and before TotalSales. add++ after
                // the service row keeps the campaign row after it, not before.
                int add = 3;
                if (r.servicePolicy?.Valid ?? false)
                {
                    keys.Insert(add, "Services"); labels.Insert(add, "食事・追加サービス売上"); values.Insert(add++, r.servicePolicy.Revenue);
                }
                if (r.campaign?.Valid ?? false)
                {
                    keys.Insert(add, "Campaign"); labels.Insert(add, "企画・限定物販売上"); values.Insert(add, r.campaign.Revenue);
                }
                rowKeys = keys.ToArray(); rowLabels = labels.ToArray(); rowValues = values.ToArray();
            }
            // The race net row goes directly before PreTaxProfit, below Support.
            if (race)
            {
                List<string> statementKeys = new List<string>(rowKeys);
                List<string> statementLabels = new List<string>(rowLabels);
                List<long> statementValues = new List<long>(rowValues);
                int insert = statementKeys.IndexOf("PreTaxProfit");
                statementKeys.Insert(insert, "RaceNet");
                statementLabels.Insert(insert, "馬券の差額（営業外）");
                statementValues.Insert(insert, r.RaceNet);
                rowKeys = statementKeys.ToArray();
                rowLabels = statementLabels.ToArray();
                rowValues = statementValues.ToArray();
            }
            // Inserted after the race row, so the order becomes Support, RaceNet, LoanInterest,
            // PreTaxProfit.
            if (f.loanInterest > 0)
            {
                int before = Array.IndexOf(rowKeys, "PreTaxProfit");
                var k = new List<string>(rowKeys); k.Insert(before, "LoanInterest"); rowKeys = k.ToArray();
                var lb = new List<string>(rowLabels); lb.Insert(before, "借入利息（営業外）"); rowLabels = lb.ToArray();
                // Interest is stored negated, so the statement shows it as a deduction in red.
                var v = new List<long>(rowValues); v.Insert(before, -f.loanInterest); rowValues = v.ToArray();
            }
            // Codes run 01, 02, … down the left column. TotalSales, OperatingProfit and NetProfit
            // are totals. IncomeTax uses the refund colour for negative values. IncomeTax and
            // RaceNet hide the share of sales.
            for (int i = 0; i < rowKeys.Length; i++) LedgerEntry(statement, rowKeys[i], (i + 1).ToString("00"), rowLabels[i], rowValues[i], r.Sales, 64 + i * 36,
                rowKeys[i] == "TotalSales" || rowKeys[i] == "OperatingProfit" || rowKeys[i] == "NetProfit", rowKeys[i] == "IncomeTax", rowKeys[i] == "IncomeTax" || rowKeys[i] == "RaceNet");

            // The expense column groups many detail fields into five summary figures. The
            // expense-detail page lists them one by one.
            long labour = r.wages + f.employerCosts + f.townStaff + f.staffWelfare;
            long materials = r.food + r.consumables + (r.town?.variableCost ?? 0L) + f.linen + f.stockLoss;
            long facility = r.upkeep + f.utilities + f.repairs + f.securityCost + f.fireResponseCost + f.fireRepairCost + f.specialOperating + f.infrastructureOperating;
            long fees = f.booking + f.administration;
            long promotion = r.promotion + r.training + f.hiring;
            // Ten base rows. The facility label switches to the incident wording when security or
            // fire response cost is positive.
            string[] detailKeys = { "People", "Raw", "Buildings", "Fees", "Promotion", "Depreciation", "AssetTax", "OperatingSubtotal", "IncomeTaxTotal", "TotalExpenses" };
            string[] detailLabels = { "人件費", "食材・仕入・リネン", f.securityCost + f.fireResponseCost > 0 ? "施設・光熱・事件対応" : "施設・光熱・修繕",
                "手数料・管理", "広告・研修・採用", "減価償却費", "固定資産税", "営業費用合計", "利益への税", "費用・税金合計" };
            long[] detailValues = { labour, materials, facility, fees, promotion, f.depreciation, f.propertyTax, r.OperatingExpenses, f.incomeTax, r.Expenses };
            if (PolicyFinanceRows(r) > 0)
            {
                var keys = new List<string>(detailKeys);
                var labels = new List<string>(detailLabels);
                var values = new List<long>(detailValues);
                // Policy cost rows go before Depreciation, at index 5, mirroring the sales
                // insertion on the left side.
                int add = 5;
                if (r.servicePolicy?.Valid ?? false)
                {
                    keys.Insert(add, "ServiceOperations"); labels.Insert(add, "追加サービス運営費"); values.Insert(add++, r.servicePolicy.ExtraCost);
                }
                if (r.campaign?.Valid ?? false)
                {
                    keys.Insert(add, "CampaignProduction"); labels.Insert(add, "企画契約・制作・グッズ原価"); values.Insert(add, r.campaign.ExtraCost);
                }
                detailKeys = keys.ToArray(); detailLabels = labels.ToArray(); detailValues = values.ToArray();
            }
            // Interest goes just before IncomeTaxTotal, positive here because this column lists
            // expenses.
            if (f.loanInterest > 0)
            {
                int loanPosition = Array.IndexOf(detailKeys, "IncomeTaxTotal");
                var k = new List<string>(detailKeys); k.Insert(loanPosition, "InterestExpense"); detailKeys = k.ToArray();
                var labels = new List<string>(detailLabels); labels.Insert(loanPosition, "支払利息"); detailLabels = labels.ToArray();
                var v = new List<long>(detailValues); v.Insert(loanPosition, f.loanInterest); detailValues = v.ToArray();
            }
            // Codes continue from the statement side. With 10 statement rows, the expense rows are
            // numbered 11 onward.
            for (int i = 0; i < detailKeys.Length; i++)
                LedgerEntry(expenses, detailKeys[i], (i + rowKeys.Length + 1).ToString("00"), detailLabels[i], detailValues[i], r.Sales, 64 + i * 36,
                    detailKeys[i] == "OperatingSubtotal" || detailKeys[i] == "TotalExpenses", detailKeys[i] == "IncomeTaxTotal", detailKeys[i] == "AssetTax" || detailKeys[i] == "IncomeTaxTotal");
            // Records without finance data get two formula notes at 504 and 538. They end at 580,
            // which matches the smaller sheet height.
            if (r.HasFinance) FinanceTaxBreakdown(sheet, r);
            else
            {
                LedgerNote(sheet, "ProfitFormula", "営業利益 ＝ 売上高 − 営業費用　　／　　税引後利益 ＝ 営業利益 ＋ 支援金 − 利益への税", 504, 34);
                LedgerNote(sheet, "ProfitExplanation", "旧会計の記録をそのまま表示。新しい費用や税金を過去の月へ追加していません。", 538, 42);
            }
        }

        /// <summary>
        /// Draws section III under the statement. It shows year-to-date pre-tax profit, taxable
        /// profit floored at zero, tax due minus tax already paid, and this month's settlement.
        /// </summary>
        void FinanceTaxBreakdown(RectTransform sheet, MonthReport r)
        {
            // rate only labels the heading and row. The tax figure itself comes from
            // FinanceRules.TaxDue.
            MonthlyFinance f = r.finance; decimal rate = 30.00m;
            // Repeats PopulateFinance's extra-row arithmetic so this block starts below the grown
            // statement. The race row counts here even though only the left column holds it.
            int extra = (f.raceStake > 0 || f.racePayout > 0 ? 36 : 0) + (PolicyFinanceRows(r) + (f.loanInterest > 0 ? 1 : 0)) * 36;
            // 510 = statement bottom (76 + 424) plus a 10 px gap. The {0:0.#} format prints 30.00
            // as 30.
            RectTransform caption = LedgerBox("ProfitTaxHeading", sheet, 0f, 1f, 510 + extra, 32f, LedgerTint);
            LedgerText("ProfitTaxTitle", caption, string.Format("Ⅲ　経費を差し引いた利益への税（年度累計・{0:0.#}%）", rate), 0f, 1f, 18, true, TextAlignmentOptions.MidlineLeft);
            LedgerLine(caption);
            string[] rowKeys = { "TaxYearProfit", "TaxableProfit", "TaxCalculation", "TaxSettlement" };
            string[] rowLabels = { "年度累計の税引前利益", "課税対象の利益（赤字は0円）", string.Format("年度の税額（{0:0.#}%） − 納付済み", rate), f.incomeTax < 0 ? "今月の還付額" : "今月の納付額" };
            // The taxable row is floored at zero: a year-to-date loss of −200000 shows as 0. The
            // last row prints the absolute amount, so its label, not the number, tells a refund
            // from a payment.
            string[] rowValues = { LedgerMoney(f.taxableYearToDate) + " 円", LedgerMoney(Math.Max(0L, f.taxableYearToDate)) + " 円",
                LedgerMoney(FinanceRules.TaxDue(f.taxableYearToDate)) + " − " + LedgerMoney(f.previousTaxPaid) + " 円", LedgerMoney(Math.Abs(f.incomeTax)) + " 円" };
            for (int i = 0; i < rowKeys.Length; i++)
            {
                // Rows are 32 px from 542, the caption bottom. The fourth row is the tinted, bold
                // settlement line, green when it is a refund.
                RectTransform row = LedgerBox(rowKeys[i], sheet, 0f, 1f, 542 + extra + i * 32, 32f, i == 3 ? LedgerTint : LedgerPaper);
                LedgerText("TaxItem", row, rowLabels[i], 0f, .60f, 17, i == 3, TextAlignmentOptions.MidlineLeft);
                LedgerText("TaxValue", row, rowValues[i], .6f, 1f, 18, i == 3, TextAlignmentOptions.MidlineRight, i == 3 && f.incomeTax < 0 ? Green : Ink);
                LedgerEdge(row, .60f, 1.25f); LedgerLine(row, i == 3);
            }
            // 678 is 8 px below the last tax row (542 + 4 × 32 = 670). The two notes end at 786,
            // inside the 790 sheet.
            LedgerNote(sheet, "ProfitTaxFormula", "税額は年度累計の利益で精算。過払いは還付。", 678 + extra, 56);
            LedgerNote(sheet, "ProfitExplanation", "固定資産税は別計上。「売上比」は税率ではありません。", 738 + extra, 48);
        }

        /// <summary>
        /// Builds a single-column table of every expense account, grouped, with its share of sales.
        /// Optional rows appear only when their amount or condition applies.
        /// </summary>
        void FinanceExpenseSheet(RectTransform content, MonthReport r, bool actual)
        {
            MonthlyFinance f = r.HasFinance ? r.finance : new MonthlyFinance();
            string[] keys = { "Wages", "Employer", "TownStaff", "StaffWelfare", "Food", "Consumables", "TownRaw",
                "Linen", "Upkeep", "Utilities", "Repairs", "Booking", "Administration", "Advertising", "Training", "Hiring",
                "Depreciation", "PropertyTax", "IncomeTax" };
            // The safety row shows whenever the town's safety record is valid, even if its cost is
            // zero.
            bool safety = r.town?.safety?.Valid == true || f.securityCost > 0;
            // Index 11 is Booking, so the safety row lands just after Repairs.
            if (safety) { List<string> visible = new List<string>(keys); visible.Insert(11, "SecurityCost"); keys = visible.ToArray(); }
            bool fireRepair = f.fireRepairCost > 0; bool fireResponse = f.fireResponseCost > 0;
            // Each later insertion at 11 pushes the earlier one down. The final order is
            // FireRepair, FireResponse, SecurityCost, Booking.
            if (fireResponse) { List<string> visible = new List<string>(keys); visible.Insert(11, "FireResponse"); keys = visible.ToArray(); }
            if (fireRepair) { List<string> visible = new List<string>(keys); visible.Insert(11, "FireRepair"); keys = visible.ToArray(); }
            // Policy, robot, infrastructure and stock-loss rows each insert directly before
            // Depreciation, so they keep the order they are added in.
            if (PolicyFinanceRows(r) > 0)
            {
                List<string> visible = new List<string>(keys); int position = visible.IndexOf("Depreciation");
                if (r.servicePolicy?.Valid ?? false) visible.Insert(position++, "ServiceOperations");
                if (r.campaign?.Valid ?? false) visible.Insert(position, "CampaignProduction");
                keys = visible.ToArray();
            }
            if (f.specialOperating > 0) { List<string> visible = new List<string>(keys); visible.Insert(visible.IndexOf("Depreciation"), "RobotOperations"); keys = visible.ToArray(); }
            if (f.infrastructureOperating > 0) { List<string> visible = new List<string>(keys); visible.Insert(visible.IndexOf("Depreciation"), "InfrastructureOperations"); keys = visible.ToArray(); }
            if (f.stockLoss > 0) { List<string> visible = new List<string>(keys); visible.Insert(visible.IndexOf("Depreciation"), "StockLoss"); keys = visible.ToArray(); }
            // Interest sits between PropertyTax and IncomeTax.
            if (f.loanInterest > 0) { List<string> visible = new List<string>(keys); visible.Insert(visible.IndexOf("IncomeTax"), "Interest"); keys = visible.ToArray(); }
            // Rows start at 108 (76 + 32 px heading) and take 36 px each. The total row sits right
            // after the last one.
            int noteTop = 108 + keys.Length * 36;
            // The sheet adds 114 for the total row and explanation note, and another 114 for the
            // solar note when present.
            RectTransform sheet = LedgerSheet(content, "経 費 明 細 書", r, actual, noteTop + 114 + ((r.solar?.Valid ?? false) ? 114 : 0));
            RectTransform heading = LedgerBox("ExpenseColumnHeading", sheet, 0f, 1f, 76f, 32f, LedgerTint);
            // Five columns split at these fractions. The amount and share columns (index 3 and up)
            // are right-aligned.
            float[] edges = { 0f, .065f, .25f, .61f, .86f, 1f }; string[] titles = { "No.", "集計区分", "勘定科目", "金額", "売上比" };
            for (int i = 0; i < 5; i++) { LedgerText("Heading" + i, heading, titles[i], edges[i], edges[i + 1], 16, true, i >= 3 ? TextAlignmentOptions.MidlineRight : TextAlignmentOptions.MidlineLeft); if (i > 0) LedgerEdge(heading, edges[i], 1.25f); }
            LedgerLine(heading);
            // groups, labels and values start aligned with the 19 base keys. The blocks below
            // splice optional rows into them in the same positions as keys.
            string[] groups = { "人件費", "人件費", "人件費", "人件費", "食材・仕入", "食材・仕入", "食材・仕入", "食材・仕入", "施設運営", "施設運営", "施設運営", "手数料・管理",
                "手数料・管理", "広告・研修", "広告・研修", "広告・研修", "償却", "税金", "税金" };
            string[] labels = { "給料賃金（旅館）", "社会保険等・事業主負担", "店舗スタッフ補填", "福利厚生費（7系統）", "宿泊客の食材", "客室備品・消耗品", "温泉街の仕入・原価",
                "リネン・外注清掃", "施設固定費", "水道光熱費", "修繕費", "予約送客手数料", "決済・管理費", "広告宣伝費", "従業員研修費", "採用費", "減価償却費（現金支出なし）",
                "固定資産税", f.incomeTax < 0 ? "利益への税・精算還付" : "利益への税（簡易）" };
            long[] values = { r.wages, f.employerCosts, f.townStaff, f.staffWelfare, r.food, r.consumables, r.town?.variableCost ?? 0L, f.linen, r.upkeep,
                f.utilities, f.repairs, f.booking, f.administration, r.promotion, r.training, f.hiring, f.depreciation, f.propertyTax, f.incomeTax };
            // FireRow and PolicyCost reassign the captured outer arrays. Each looks up its key's
            // index in the final keys. This is valid only because insertions happen front-to-back,
            // so every earlier row already exists in the partial arrays.
            void FireRow(string key, string label, long amount)
            {
                int position = Array.IndexOf(keys, key); List<string> visibleGroups = new List<string>(groups); visibleGroups.Insert(position, "施設運営"); groups = visibleGroups.ToArray();
                List<string> visibleLabels = new List<string>(labels); visibleLabels.Insert(position, label); labels = visibleLabels.ToArray();
                List<long> visibleValues = new List<long>(values); visibleValues.Insert(position, amount); values = visibleValues.ToArray();
            }
            void PolicyCost(string key, string group, string label, long amount)
            {
                int position = Array.IndexOf(keys, key); List<string> visibleGroups = new List<string>(groups); visibleGroups.Insert(position, group); groups = visibleGroups.ToArray();
                List<string> visibleLabels = new List<string>(labels); visibleLabels.Insert(position, label); labels = visibleLabels.ToArray();
                List<long> visibleValues = new List<long>(values); visibleValues.Insert(position, amount); values = visibleValues.ToArray();
            }
            // Safety goes in first at 11, so the fire rows found at 11 and 12 in keys slot in
            // ahead of it.
            if (safety)
            {
                List<string> visibleGroups = new List<string>(groups); visibleGroups.Insert(11, "施設運営"); groups = visibleGroups.ToArray();
                List<string> visibleLabels = new List<string>(labels); visibleLabels.Insert(11, "トラブル対応費"); labels = visibleLabels.ToArray();
                List<long> visibleValues = new List<long>(values); visibleValues.Insert(11, f.securityCost); values = visibleValues.ToArray();
            }
            if (fireRepair) FireRow("FireRepair", "被災施設の修繕費", f.fireRepairCost);
            if (fireResponse) FireRow("FireResponse", "火災の緊急対応費", f.fireResponseCost);
            if (r.servicePolicy?.Valid ?? false) PolicyCost("ServiceOperations", "サービス運営", "清掃追加・入浴・送迎・延長", r.servicePolicy.ExtraCost);
            if (r.campaign?.Valid ?? false) PolicyCost("CampaignProduction", "広告・企画", "企画契約・制作運営・グッズ原価", r.campaign.ExtraCost);
            if (f.specialOperating > 0) PolicyCost("RobotOperations", "施設運営", "清掃ロボット運転原価", f.specialOperating);
            if (f.infrastructureOperating > 0) PolicyCost("InfrastructureOperations", "施設運営", "共済・共同仕入れ・ロープウェー運行", f.infrastructureOperating);
            if (f.stockLoss > 0) PolicyCost("StockLoss", "食材・仕入", "備蓄在庫の損失（現金支出なし）", f.stockLoss);
            if (f.loanInterest > 0) PolicyCost("Interest", "営業外費用", "支払利息", f.loanInterest);
            // Rows alternate paper and a light green-grey for readability.
            for (int i = 0; i < keys.Length; i++)
            {
                RectTransform row = LedgerBox("Expense" + keys[i], sheet, 0f, 1f, 108 + i * 36, 36f, i % 2 == 0 ? LedgerPaper : new Color(.95f, .96f, .93f));
                LedgerText("ExpenseCode", row, (i + 1).ToString("00"), 0f, .065f, 14, false, TextAlignmentOptions.MidlineLeft, Muted);
                LedgerText("ExpenseGroup", row, groups[i], .065f, .25f, 16, false, TextAlignmentOptions.MidlineLeft, Muted);
                LedgerText("ExpenseLabel", row, labels[i], .25f, .61f, 18, false, TextAlignmentOptions.MidlineLeft);
                // A negative expense value, such as a tax refund, shows green.
                LedgerText("ExpenseValue", row, "<mspace=0.55em>" + LedgerMoney(values[i]) + "</mspace>", .61f, .86f, 20, false, TextAlignmentOptions.MidlineRight, values[i] < 0 ? Green : Ink);
                // Property tax and income tax show a dash, not a share of sales.
                LedgerText("ExpenseShare", row, keys[i] == "PropertyTax" || keys[i] == "IncomeTax" ? "―" : LedgerRatio(values[i], r.Sales), .86f, 1f, 16, false, TextAlignmentOptions.MidlineRight, Muted);
                for (int line = 1; line < 5; line++) LedgerEdge(row, edges[line], 1.25f);
                LedgerLine(row);
            }
            // The total row shows r.Expenses directly; it does not sum the rows drawn above.
            RectTransform total = LedgerBox("LedgerDetailTotal", sheet, 0f, 1f, noteTop, 36f, LedgerTint);
            LedgerText("ExpenseTotalCode", total, "計", 0f, .065f, 16, true, TextAlignmentOptions.MidlineLeft);
            LedgerText("ExpenseTotalLabel", total, "費用・税金合計", .065f, .61f, 18, true, TextAlignmentOptions.MidlineLeft);
            LedgerText("ExpenseTotalValue", total, "<mspace=0.55em>" + LedgerMoney(r.Expenses) + "</mspace>", .61f, .86f, 20, true, TextAlignmentOptions.MidlineRight, r.Expenses < 0 ? Green : Ink);
            LedgerText("ExpenseTotalShare", total, LedgerRatio(r.Expenses, r.Sales), .86f, 1f, 16, false, TextAlignmentOptions.MidlineRight, Muted);
            LedgerEdge(total, .065f, 1.25f); LedgerEdge(total, .61f, 1.25f); LedgerEdge(total, .86f, 1.25f); LedgerLine(total, true);
            // The explanation sits 44 px below the total row and is 70 px tall. It ends at noteTop
            // + 114, the base sheet height.
            LedgerNote(sheet, "ExpenseExplanation", r.HasFinance
                ? "税額はゲーム内の年度累計利益の30%を月次精算。赤字等で過払いがあれば還付（△表示）します。\n消費税・宿泊税・入湯税は省略した簡易会計です。固定資産税は赤字でも発生します。"
                : "旧会計の経費をそのまま表示。未記録の新しい経費や税金は加算していません。", noteTop + 44, 70);
            // The solar note starts at noteTop + 120. It shows active and total arrays, the upkeep
            // saved, the town-appeal penalty and the room penalty to one decimal.
            if (r.solar?.Valid == true) LedgerNote(sheet, "SolarOperatingSavings", string.Format("自家発電：稼働 {0}/{1}基　施設固定費を {2} 削減済み。\n", r.solar.activeArrays, r.solar.totalArrays, StudyRules.Money(r.solar.upkeepSavings)) + string.Format("上の施設固定費と店舗損益へ反映済み。ここでは再控除しません。別計上の水道光熱費・人件費は対象外。\n街の魅力 -{0}、近隣客室の満足への負担 {1:F1}点。", r.solar.townSceneryPenalty, r.solar.roomPenalty), noteTop + 120, 98);
        }
    }
}
