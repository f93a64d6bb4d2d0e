/*
 * Decides which story scenes a save has earned from finished monthly reports, connected buildings
 * and staff, and gives each scene's requirement text and retrospective label. Available is the
 * core: it gathers the ending and milestone ids, optionally weighing only last month's report.
 * EndingId picks one ending once the last month is reached. AutoCandidate filters Available(save,
 * true) through AutomaticOrder and the save's unlocked, seen and caller-deferred sets to offer at
 * most one scene. Completed is the shared filter that keeps reports to months already finished.
 */
using System.Collections.Generic;
using System.Linq;

namespace DralaRo
{
    /// <summary>記録から確かめられる経験を、好感度と別の場面記憶として数える規則。</summary>
    public static class ManagementSceneRules
    {
        /// <summary>
        /// Each id here has a Requirement text, and Available can return each of them, with the
        /// three endings coming through EndingId.
        /// </summary>
        public static readonly string[] Ids = {
            "first-guest",
            "footbath-socks",
            "detached-room",
            "office-nameplate",
            "first-operating-profit",
            "operating-deficit",
            "anime-visitors",
            "bus-arrival",
            "airship-view",
            "watermill-lunch",
            "solar-tradeoff",
            "first-review",
            "first-anniversary",
            "final-quarter",
            "ending-champion",
            "ending-restart",
            // 保守的な規則後の条件を満たさない時だけ出る、正式記録不足の案内も一作品の中で見る。
            "ending-records"
        };

        /// <summary>追跡一から順に見る場所。初回品評会の通知は「第一回」が出た時であり、四月の月初を待たない。</summary>
        public static readonly string[] AutomaticOrder = {
            "first-anniversary",
            "first-guest",
            "first-review",
            "first-operating-profit",
            "operating-deficit"
        };

        /// <summary>
        /// Unknown ids yield an empty string, not null.
        /// </summary>
        public static string Requirement(string id) => id switch
        {
            "first-guest" => "実際の営業で、宿泊客を初めて迎える。",
            "footbath-socks" => "接続した足湯広場に、実際に利用客を迎える。",
            "detached-room" => "離れか露天風呂付き離れを玄関につなぎ、営業を1か月以上終える。",
            "office-nameplate" => "事務室が接続され、従業員がいる状態で営業を1か月以上終える。",
            "first-operating-profit" => "月末実績の営業利益が黒字になる。",
            "operating-deficit" => "直近の月末実績の営業利益が赤字になる。",
            "anime-visitors" => "アニメとのタイアップを実施し、月末実績に参加者がいる。",
            "bus-arrival" => "道路につながるバス停へ、実際にバス客が到着する。",
            "airship-view" => "接続した飛行船遊覧基地に、実際に利用客を迎える。",
            "watermill-lunch" => "水辺に接続した水車そば処に、実際に利用客を迎える。",
            "solar-tradeoff" => "稼働した太陽光設備で、月末実績に維持費の削減が出る。",
            "first-review" => "3か月分の採点がそろい、初めて正式な品評会結果が出る。",
            "first-anniversary" => "通常モードで1年間を過ごし、営業実績を残す。",
            "final-quarter" => "通常の経営で最終審査の対象期間を迎える。",
            "ending-champion" => "通常モードの最終審査で正式な総合1位となり、資金が0円以上で終える。",
            "ending-restart" => "通常モードで最終の正式成績を残し、総合優勝の条件に届かず終える。",
            "ending-records" => "3年間を終え、正式な最終審査に必要な過去の採点がそろっていない。",
            _ => ""
        };

        /// <summary>
        /// Keeps non-null reports whose month lies in [0, save.month), sorted by month, so the
        /// unfinished current month and any later entries never count; a null save or history gives
        /// an empty array.
        /// </summary>
        private static MonthReport[] Completed(StudySave save) =>
            (save?.history?.Where(r => r != null && r.month >= 0 && r.month < save.month)
             .OrderBy(r => r.month).ToArray()) ?? System.Array.Empty<MonthReport>();

        /// <summary>場面の時系列。直近の体験として語る時だけ、該当実績を評価しない。</summary>
        public static string Context(StudySave save, string id)
        {
            // A null save counts as month 0, which matches no case below, so the result is null.
            int month = save?.month ?? 0;
            // A label appears only once the save has moved past the event's month; for example
            // first-review at month 4 gives the retrospective label, while month 3 gives null.
            return id switch
            {
                "first-guest" when month > 1 => "開業時の回想",
                "first-review" when month > 3 => "初回品評会の回想",
                "first-anniversary" when month > 12 => "一年目の回想",
                _ => null
            };
        }

        /// <summary>3年間を終えた時の結末を一作品だけ返す。</summary>
        public static string EndingId(StudySave save)
        {
            if (save == null || save.sandbox || SurvivalRules.Active(save) || save.month < StudyRules.LastMonth) return null;
            // Only the last quarter counts: months from 33 up to, but not including, LastMonth
            // whose assessment is valid.
            var records = Completed(save).Where(r => r.month >= 33 && r.month < StudyRules.LastMonth && (r.assessment?.Valid ?? false)).ToArray();
            // Counting distinct months stops duplicate reports for one month from filling the
            // quota; missing scores give the records ending before the championship is even
            // checked.
            if (records.Select(r => r.month).Distinct().Count() != 3) return "ending-records";
            if (!InnCompetition.Champion(save)) return "ending-restart";
            return "ending-champion";
        }

        /// <summary>
        /// With current true, report-based conditions see only last month's report, so they reflect
        /// what just happened; first-guest, detached-room, first-review and first-anniversary still
        /// use every completed report.
        /// </summary>
        public static HashSet<string> Available(StudySave save, bool current = false)
        {
            var result = new HashSet<string>();
            if (save == null) return result;
            string ending = EndingId(save);
            // The ending is added before the empty-history exit, so a save past LastMonth with no
            // reports still gets ending-records.
            if (ending != null) result.Add(ending);
            var history = Completed(save);
            if (history.Length == 0) return result;
            // If the month just finished has no report, current mode has no evidence, and every
            // evidence-based scene is skipped.
            MonthReport latest = history.LastOrDefault(r => r.month == save.month - 1);
            var evidence = current ? (latest == null ? System.Array.Empty<MonthReport>() : new[] { latest }) : history;
            // Fire-damaged buildings are dropped, so a damaged facility cannot unlock a scene even
            // if earlier reports recorded visits there.
            var connected = StudyRules.Connected(save).Where(b => !b.fireDamaged).ToArray();
            bool Any(BuildingKind[] kinds) => connected.Any(b => kinds.Contains(b.kind));
            bool HasVisit(BuildingKind kind)
            {
                var ids = connected.Where(b => b.kind == kind).Select(b => b.id).ToHashSet();
                // A visit counts only when a report's facility entry matches one of these building
                // ids and was itself connected, undamaged and visited; reports whose town has no
                // facility list are skipped.
                return ids.Count > 0 && evidence.Any(r => r.town is { facilities: { } } && r.town.facilities.Any(f =>
                    f != null && f.connected && !f.fireDamaged && f.visits > 0 && ids.Contains(f.buildingId)));
            }
            void Add(bool ready, string id) { if (ready) result.Add(id); }

            Add(history.Any(r => r.nights > 0), "first-guest");
            Add(HasVisit(BuildingKind.Footbath), "footbath-socks");
            Add(Any(new[] { BuildingKind.DetachedRoom, BuildingKind.DetachedBathRoom }) &&
                history.Any(r => r.nights > 0), "detached-room");
            // This reads the present buildings and staff, not history, so it holds as soon as any
            // completed month exists.
            Add(Any(new[] { BuildingKind.Office }) && (save.staff?.Count ?? 0) > 0, "office-nameplate");
            Add(evidence.Any(r => r.OperatingProfit > 0), "first-operating-profit");
            Add(evidence.Any(r => r.OperatingProfit < 0), "operating-deficit");
            Add(evidence.Any(r => r.campaign is { Valid: true, plan: { tieUp: CampaignTieUp.Anime } } && r.campaign.participants > 0), "anime-visitors");
            Add(Any(new[] { BuildingKind.BusShelter }) && evidence.Any(r => r.town?.transport?.Valid == true && r.town.transport.busVisitors > 0), "bus-arrival");
            Add(HasVisit(BuildingKind.AirshipPort), "airship-view");
            Add(HasVisit(BuildingKind.WatermillSoba), "watermill-lunch");
            Add(Any(new[] { BuildingKind.SolarArray }) && evidence.Any(r => r.solar?.Valid == true && r.solar.activeArrays > 0 && r.solar.upkeepSavings > 0), "solar-tradeoff");
            // Valid assessments are grouped by quarter (month / 3), and a fully ended quarter with
            // three distinct months is needed; for example, valid months 0, 1 and 2 at save.month
            // 3 give key 0, and (0 + 1) * 3 = 3 <= 3 holds. Quarter 11 (months 33 to 35) is left
            // to EndingId.
            bool firstReview = history.Where(r => r.assessment?.Valid ?? false).GroupBy(r => r.month / 3)
                .Any(g => g.Key < 11 && (g.Key + 1) * 3 <= save.month && g.Select(r => r.month).Distinct().Count() == 3);
            Add(firstReview, "first-review");
            // In current mode this fires only in the month right after month 32 closes.
            Add(!save.sandbox && !SurvivalRules.Active(save) && evidence.Any(r => r.month == 32), "final-quarter");
            // Unlike final-quarter, this does not check survival mode, and it needs only one
            // booked night in any completed month.
            Add(!save.sandbox && save.month >= 12 && history.Any(r => r.nights > 0), "first-anniversary");
            return result;
        }

        /// <summary>
        /// 秒読みの種類を追加せず、時系列に最も近い未報告の体験を一つだけ渡す。
        /// 遅れた一年目の体験より、後から見えた初回品評会の通知を前に出さない。
        /// </summary>
        public static string AutoCandidate(StudySave save, ISet<string> deferred)
        {
            // Returns null from the last month on, leaving that period to EndingId; deferred must
            // not be null once an id passes the other checks.
            if (save?.storyEvents == null || save.sandbox || SurvivalRules.Active(save) || save.month >= StudyRules.LastMonth) return null;
            var available = Available(save, true);
            // Order decides ties: first-anniversary is checked before first-review, so a late
            // first-year scene is offered ahead of a review notice that became visible in the same
            // month.
            return AutomaticOrder.FirstOrDefault(id =>
                available.Contains(id) && save.storyEvents.unlocked.Contains(id) &&
                !save.storyEvents.seen.Contains(id) && !deferred.Contains(id));
        }
    }
}
