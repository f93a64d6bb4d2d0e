/*
 * Builds and stores the short reports from 夏希 and 琴音. Create copies a fixed story by id, and
 * Ending picks the ending story or falls back to a generic one. Monthly composes the month-end
 * room and ledger reports from a MonthReport, and Remember adds a report to a StoryEventProgress
 * list once, keeping the list ordered by month.
 */
using System;
using System.Linq;

namespace DralaRo
{
    // 夏希と琴音からの報告。小話の見出しと、月末の客室・帳簿の報告を同じ形で記録する。
    [Serializable] public sealed class BusinessReport
    {
        public string id, title, speaker, text;
        public int month;
        public ReportExpression expression;
        // 月末帳簿で「今月の小話」を選ぶ目印。報告した月の番号。
        public int chartThemeIndex => month;
    }

    public static class BusinessReports
    {
        /// <summary>
        /// Lookup table for Create; ids are matched exactly and the first match wins.
        /// </summary>
        static readonly (string id, string title, string speaker, ReportExpression face, string text)[] Stories =
        {
            ("reception-practice", "開業の日", "夏希", ReportExpression.Normal, "暖簾を掛けたら開業よ。最初のお客さんは三人で迎えるんだから、立つ場所、ちゃんと決めといて。"),
            ("first-guest", "最初の宿泊", "夏希", ReportExpression.Smile, "玄関に、私たち三人のじゃない靴が並んでるの。うちに初めて、お客さんが泊まったんだよ。"),
            ("footbath-socks", "足湯の落とし物", "夏希", ReportExpression.Normal, "足湯広場に靴下が片っぽ。みんな裸足だから、持ち主探しがひと苦労よ。"),
            ("detached-room", "離れまでの道", "琴音", ReportExpression.Normal, "離れまで、お客さまの歩幅で歩いてみたの。庭を抜けるあいだに、ちゃんと旅の気分になれるわ。"),
            ("office-nameplate", "事務室の湯呑み", "琴音", ReportExpression.Normal, "事務室の机に湯呑みが並んだわ。帳簿も採用の書類も、これからはここで広げられるわね。"),
            ("first-operating-profit", "はじめての黒字", "夏希", ReportExpression.Smile, "今月の営業、初めて黒字！　帳簿に赤鉛筆で、大きな丸をつけちゃった。"),
            ("operating-deficit", "赤字の月", "琴音", ReportExpression.Serious, "今月の営業は赤字ね。どこで足が出たのか、帳簿を一緒に見直しましょう。"),
            ("anime-visitors", "同じ角度の写真", "夏希", ReportExpression.Normal, "タイアップのお客さん、みんな同じ角で写真を撮っていくの。あそこ、毎日掃いといてよかった。"),
            ("idol-meeting", "企画のあとで", "琴音", ReportExpression.Smile, "企画に来たお客さんに、夏希が振りを教わってたわ。本人は内緒にしてほしいみたいだけど。"),
            ("bus-arrival", "バス停から", "夏希", ReportExpression.Shy, "バスを降りたお客さんを、宿まで一緒に歩いて案内したよ。帰りのバスの時刻まで聞かれちゃった。"),
            ("airship-view", "空から手を振る", "琴音", ReportExpression.Smile, "飛行船のお客さまが、こっちに手を振ってくれたの。夏希と二人で振り返したわ。"),
            ("watermill-lunch", "水車の見える席", "夏希", ReportExpression.Normal, "水車そば処の窓際の席、食べ終わっても水車を眺めてるお客さんが多いのよ。"),
            ("solar-tradeoff", "屋根の上の発電所", "琴音", ReportExpression.Normal, "太陽光の分、維持費が浮いたわ。その代わり、窓からの眺めはずいぶん変わったわね。"),
            ("first-review", "最初の審査票", "琴音", ReportExpression.Normal, "品評会の審査票が届いたわ。宿の名前も、ちゃんと載ってるわよ。"),
            ("first-anniversary", "一年目の暖簾", "夏希", ReportExpression.Normal, "開業してから一年。暖簾、去年よりは真っすぐ掛けられたでしょ？"),
            ("final-quarter", "最後の三か月", "琴音", ReportExpression.Normal, "最終審査まで、あと三か月。最初の審査票は、今も大事に取ってあるの。"),
            ("ending-champion", "総合優勝", "琴音", ReportExpression.Smile, "品評会で総合一位よ。一番の宿が橋の向こうにあるって、これで胸を張って言えるわ。"),
            ("ending-restart", "三年間の品評会", "夏希", ReportExpression.Serious, "一番には届かなかった。でも三年分の帳簿はここにある。明日も暖簾、掛けるよ。"),
            ("ending-records", "三年間の記録", "琴音", ReportExpression.Serious, "最終審査に必要な採点がそろわなかったわ。それでも、三年分の営業の記録はここに残ってる。")
        };

        public static readonly string[] Ids = Stories.Select(s => s.id).ToArray();

        /// <summary>
        /// Stamps the month before save.month, never below 0, and uses 0 for a null save;
        /// save.month 5 gives 4. An unknown id returns null.
        /// </summary>
        public static BusinessReport Create(string id, StudySave save)
        {
            foreach (var s in Stories)
                if (s.id == id)
                    return new BusinessReport { id = s.id, title = s.title, speaker = s.speaker, text = s.text, expression = s.face, month = save == null ? 0 : Math.Max(0, save.month - 1) };
            return null;
        }

        /// <summary>
        /// Falls back to a generic closing report when EndingId names no story in the table.
        /// </summary>
        public static BusinessReport Ending(StudySave save) => Create(ManagementSceneRules.EndingId(save), save) ?? new BusinessReport {
            id = "ending", title = "営業の区切り", speaker = "琴音", expression = ReportExpression.Normal, month = save == null ? 0 : Math.Max(0, save.month - 1),
            text = "ここまでの営業、お疲れさま。帳簿は最後の月まで、きちんと締めておいたわ。" };

        // 月末の帳場の報告：夏希が客室とお客さん、琴音が帳簿。
        public static BusinessReport[] Monthly(MonthReport r)
        {
            // Pairs each staffing ratio with its station name; the lowest is chosen, and OrderBy
            // is stable, so ties name the station listed first.
            var shortages = new[] { (r.receptionRatio, "受付"), (r.cookingRatio, "料理"), (r.cleaningRatio, "清掃"), (r.serviceRatio, "給仕"), (r.bathRatio, "お風呂"), (r.diningRatio, "食事の席") };
            var (lowest, station) = shortages.OrderBy(x => x.Item1).First();
            string rooms; ReportExpression roomFace;
            // First match wins: no nights and no beds means unreachable rooms, then no guests,
            // unconnected facilities, a station under 0.9, near-full with turned-away demand, and
            // otherwise a summary. Example: 120 nights, 95% occupancy, demand 150, all ratios ≥0.9
            // and nothing disconnected gives ほぼ満室 with 30 refused.
            if (r.nights == 0 && r.beds == 0) { rooms = "泊まれる客室が玄関につながってないみたい。客室と通路をつないで、お客さんを迎えよう。"; roomFace = ReportExpression.Serious; }
            else if (r.nights == 0) { rooms = "今月は泊まりのお客さんがいなかった。料金と宣伝、一緒に見直そっか。"; roomFace = ReportExpression.Serious; }
            else if (r.disconnected > 0) { rooms = $"{r.nights:#,0}人泊を迎えたけど、玄関から行けない施設が{r.disconnected}か所あるよ。通路か街路でつないであげて。"; roomFace = ReportExpression.Serious; }
            else if (lowest < .9f) { rooms = $"{r.nights:#,0}人泊を迎えたよ。でも{station}の手が足りなくて、お客さんを待たせちゃった。"; roomFace = ReportExpression.Serious; }
            else if (r.occupancy >= 90 && r.demand > r.nights) { rooms = $"ほぼ満室！　{r.demand - r.nights:#,0}人泊ぶんはお断りしたよ。客室を増やせば、もっと迎えられる。"; roomFace = ReportExpression.Smile; }
            else { rooms = $"{r.nights:#,0}人泊のお客さんを迎えたよ。客室の稼働は{r.occupancy}%、宿泊満足は{r.satisfaction}点。"; roomFace = r.satisfaction >= 75 ? ReportExpression.Smile : ReportExpression.Normal; }
            var costs = new[] { (r.wages, "人件費"), (r.upkeep, "施設の維持費"), (r.food, "食材費"), (r.promotion, "宣伝費"), (r.consumables, "消耗品費"), (r.training, "研修費") };
            // Largest cost item; ties go to the first listed.
            var (heaviest, cost) = costs.OrderByDescending(x => x.Item1).First();
            // Visits count as 0 when there is no town data.
            int visits = r.town?.totalVisits ?? 0;
            // Profit, break-even and loss each get their own line; a loss shows -profit as a
            // positive amount and names the heaviest cost.
            string ledger = r.profit > 0 ? $"売上は{StudyRules.Money(r.Sales)}、利益は{StudyRules.Money(r.profit)}の黒字よ。" + (visits > 0 ? $"街の施設も延べ{visits:#,0}回使われたわ。" : "この調子で帳簿を締めておくわね。")
                : r.profit == 0 ? $"売上は{StudyRules.Money(r.Sales)}。費用とちょうど釣り合って、利益は出なかったわ。"
                : $"今月は{StudyRules.Money(-r.profit)}の赤字ね。いちばん重かったのは{cost}の{StudyRules.Money(heaviest)}よ。";
            // Ids include the month, so each month's pair is stored at most once by Remember.
            return new[] {
                new BusinessReport { id = "monthly-" + r.month + "-rooms", title = "客室の報告", speaker = "夏希", text = rooms, month = r.month, expression = roomFace },
                new BusinessReport { id = "monthly-" + r.month + "-ledger", title = "帳簿の報告", speaker = "琴音", text = ledger, month = r.month,
                    expression = r.profit > 0 ? ReportExpression.Smile : r.profit < 0 ? ReportExpression.Serious : ReportExpression.Normal }
            };
        }

        // 同じ報告は一度だけ、月の順に残す。
        public static void Remember(StoryEventProgress progress, BusinessReport report)
        {
            // Null reports and ids already stored are ignored.
            if (report == null || progress.reports.Any(r => r.id == report.id)) return;
            // Inserts after the last report whose month is ≤ the new one, so equal months keep
            // arrival order. Months [1,3,3,5] with a new 3 go in at index 3; with none ≤,
            // FindLastIndex gives -1 and the report goes first.
            progress.reports.Insert(progress.reports.FindLastIndex(r => r.month <= report.month) + 1, report);
        }
    }
}
