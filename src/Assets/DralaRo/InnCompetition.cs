/*
 * Scores an inn simulation month by month across six categories, and ranks the player's inn
 * against five fixed rival inns over three‑month review periods. Assess turns a save and its month
 * report into an InnAssessment: six 0–100 points with matching detail and hint text. Review then
 * averages the valid saved assessments in the current period, and Standings places that mean
 * beside rival scores that rise with the month. ReviewName labels the result, and Champion checks
 * the final standing. Criteria text comes from the saved assessment when present, or is rebuilt
 * from the report by LegacyCriteriaFor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    // Fixed schema for the saved result.
    // Do not rename fields: old saves must keep importing.
    [Serializable] public sealed class InnAssessment
    {
        public int schema; // 1
        public int[] points;
        public string[] details;
        public string[] hints;
        public string[] criteria;
        /// <summary>
        /// An assessment counts only when all six points are in 0–100 and schema is 1, so a
        /// malformed or partly loaded save is left out of averages rather than skewing them.
        /// </summary>
        public bool Valid => schema == 1 && points != null && points.Length == InnCompetition.CategoryCount && points.All(p => p >= 0 && p <= 100);
        /// <summary>
        /// Returns 0 for an invalid assessment instead of summing bad data.
        /// </summary>
        public int Total => Valid ? points.Sum() : 0;
    }
    public sealed class InnLeagueEntry
    {
        public string name;
        public string style;
        public bool player;
        public int rank;
        public int portrait;
        public int[] points;
        /// <summary>
        /// Unlike InnAssessment.Total, there is no validity guard: a null points array makes Sum
        /// throw.
        /// </summary>
        public int Total => points.Sum();
    }
    public sealed class InnLeagueReview
    {
        public int endMonth;
        public int samples;
        public bool official;
        public bool reference;
        public bool sandbox;
        public InnAssessment score;
        public List<InnLeagueEntry> entries;
        /// <summary>
        /// First throws when no entry is flagged; entries built by Standings always contain exactly
        /// one player entry.
        /// </summary>
        public InnLeagueEntry Player => entries.First(e => e.player);
    }
    public static class InnCompetition
    {
        public const int CategoryCount = 6;
        /// <summary>
        /// Five rivals plus the player give one inn per category count, so both constants stay at
        /// six.
        /// </summary>
        public const int InnCount = CategoryCount;
        /// <summary>
        /// Reviews cover three months; month boundaries and averaging windows are multiples of
        /// this.
        /// </summary>
        public const int Period = 3;
        /// <summary>
        /// The operating margin that earns the full 40 finance points; reports without finance data
        /// use the legacy 25% target instead.
        /// </summary>
        public const float FinanceMarginTarget = 0.08f;
        public const float LegacyMarginTarget = 0.25f;
        public static readonly string[] Categories = { "客室", "温泉", "料理", "接客", "景観・回遊", "経営" };
        public static readonly string[] Criteria = {
            "基本40点。備品で最大25点、客室品質は上級和室換算100%で25点、客室の近くの庭で10点。清掃の充足を全体に掛け、部門100点が上限。庭は1室2つまで。離れの庭や静けさも客室品質に反映。",
            "基本50点。露天風呂22点、実際に使われた外湯は種類ごと6点（18点まで）、入浴の余裕で10点。混雑すると全体を減点。内湯・露天風呂・私湯付き客室のいずれかが必要。",
            "基本45点。料理の段階で最大28点、疲労を反映した料理担当の平均実力×0.22点、使われた飲食店の種類で最大7点。調理や食事処の不足で減点。",
            "基本35点。受付と給仕の担当者の平均実力×0.55点、経験で最大8点、休憩室5点。受付・給仕の不足で減点し、疲労も実力に反映。",
            "街の魅力の半分（50点まで）＋客室近くの庭の充実（25点まで）＋2施設以上を回った割合（25点まで）。利用客がいない月は未評価。",
            FinanceCriteria(true),
        };
        /// <summary>
        /// Prints the target as a whole percent, so true gives 8% and false gives 25%.
        /// </summary>
        static string FinanceCriteria(bool finance) => $"営業利益率 {((finance ? FinanceMarginTarget : LegacyMarginTarget) * 100f):0}%で40点、現金費用3か月分の資金で30点、客室稼働100%で30点。赤字中は35点、資金不足は15点が上限。";
        /// <summary>
        /// Prefers criteria text stored with the report's assessment, so a saved month shows the
        /// rules it was scored under; falls back to text rebuilt from the report.
        /// </summary>
        public static string CriteriaFor(MonthReport report, int category)
        {
            if (category < 0 || category >= Categories.Length) throw new ArgumentOutOfRangeException(nameof(category));
            var saved = report?.assessment?.criteria;
            // A stored array is used only when it has exactly six entries and this entry is not
            // blank.
            if (saved != null && saved.Length == Categories.Length && !string.IsNullOrWhiteSpace(saved[category])) return saved[category];
            return LegacyCriteriaFor(report, category);
        }
        internal static string LegacyCriteriaFor(MonthReport report, int category)
        {
            // A null report or one with no HasFinance value is described with the finance (8%)
            // target.
            if (category == 5) return FinanceCriteria(report?.HasFinance ?? true);
            var setting = report?.servicePolicy?.settings;
            // The room‑only and breakfast‑only texts match the overrides Assess applies to
            // category 2, and they need a valid service policy.
            if (category == 2 && report?.servicePolicy?.Valid == true && setting != null && !setting.breakfastEnabled && !setting.dinnerEnabled) return "素泊まりの館内料理は未提供。実際に使われた街の飲食店があれば20点に種類ごと15点を加算（2種類まで、最大50点）。宿泊がない月は0点。";
            if (category == 2 && report?.servicePolicy?.Valid == true && setting != null && setting.breakfastEnabled && !setting.dinnerEnabled) return Criteria[category] + " 朝食のみの場合は、丸めた通常点の65%を再度丸めます。";
            return Criteria[category];
        }
        /// <summary>
        /// Rounds with Unity's RoundToInt, which sends halves to the even integer (62.5 becomes
        /// 62), then clamps to 0–100.
        /// </summary>
        static int Score(float value) => Mathf.Clamp(Mathf.RoundToInt(value), 0, 100);
        public static InnAssessment Assess(StudySave s, MonthReport r)
        {
            var connected = StudyRules.Connected(s);
            var rooms = connected.Where(b => StudyRules.Def(b.kind).beds > 0).ToArray();
            // Average room quality weighted by beds, where 15 quality points per bed counts as
            // 100%. Example: two 2‑bed rooms at 15 and 9 give (30+18)/(4×15) = 0.8. This value is
            // not capped; the final Score clamp bounds the result.
            float beds = rooms.Sum(b => StudyRules.Def(b.kind).beds), quality = beds > 0 ? rooms.Sum(b => StudyRules.Def(b.kind).beds * GuestRoomRules.QualityPoints(s, b, connected)) / (beds * 15f) : 0;
            int privateBath = rooms.Count(b => GuestRoomRules.PrivateBathShare(b.kind) > 0);
            // For each guest room, sums garden weight from connected buildings under 4 cells away,
            // caps it at 2, averages over rooms and halves it, so two gardens by every room give
            // 1.0.
            float garden = rooms.Length == 0 ? 0 : rooms.Average(b => Mathf.Min(2f, connected.Where(g => Vector2Int.Distance(g.Cell, b.Cell) < 4f).Sum(g => TownAmenities.GardenWeight(g.kind)))) / 2f;
            int Count(BuildingKind k) => connected.Count(b => b.kind == k);
            // Fatigue scales skill from ×1 at 0 down to ×0.55 at 100 (Lerp clamps t). Example:
            // skill 80 at fatigue 50 gives 80×0.775 = 62. A role with no staff scores 0.
            float Skill(StaffRole role) { var list = s.staff.Where(e => e.role == role).ToArray(); return list.Length == 0 ? 0 : list.Average(e => e.Skill(role) * Mathf.Lerp(1f, 0.55f, e.fatigue / 100f)); }
            // Distinct building kinds of connected town facilities that had visits this month.
            // Facilities whose building id is absent from the save are dropped, and a missing town
            // gives an empty set.
            var facilityKinds = r.town?.facilities.Where(f => f.connected && f.visits > 0).Select(f => { var b = s.buildings.Find(x => x.id == f.buildingId); return b?.kind; }).Where(k => k.HasValue).Select(k => k.Value).Distinct().ToArray() ?? Array.Empty<BuildingKind>();
            int baths = facilityKinds.Count(k => k is BuildingKind.PublicBath or BuildingKind.PrivateBathhouse or BuildingKind.SaunaHouse or BuildingKind.StoneBathhouse or BuildingKind.SteamBathhouse);
            int restaurants = facilityKinds.Count(k => FacilityCatalogue.Category(k) == 2);
            // Experience saturates at 36 per staff member, so the average lies in 0–1.
            float experience = s.staff.Count == 0 ? 0 : (float)s.staff.Average(e => Mathf.Min(36, e.experience)) / 36;
            int visitors = (r.town?.dayVisitors ?? 0) + (r.town?.overnightVisitors ?? 0);
            float multi = visitors == 0 ? 0 : Mathf.Clamp01((r.town?.multiStopVisitors ?? 0) / (float)visitors);
            float margin = r.HasFinance ? FinanceMarginTarget : LegacyMarginTarget;
            // Fraction of the margin target reached. Example: sales 1,000,000, operating profit
            // 40,000 and an 8% target give 40,000/80,000 = 0.5, which is 20 points.
            float profitPoints = r.Sales <= 0 ? 0 : Mathf.Clamp01((float)r.OperatingProfit / ((float)r.Sales * margin));
            // Months of cash expenses covered by end‑of‑month cash, divided by three. With finance
            // data depreciation is taken out because it is not cash. Max(1, …) blocks division by
            // zero.
            float cashMonths = Mathf.Clamp01((s.cash + r.SettlementCashChange) / (Mathf.Max(1f, r.Expenses - (r.HasFinance ? r.finance.depreciation : 0L)) * 3f));
            bool hosted = r.nights > 0; // no hospitality to rate without bookings
            var a = new InnAssessment { schema = 1, points = new int[CategoryCount], details = new string[CategoryCount], hints = new string[CategoryCount] };
            // Example: amenities 1, quality 0.8, garden 0.5 give 40+12.5+20+5 = 77.5; cleaning 0.9
            // turns that into 69.75, which rounds to 70.
            a.points[0] = hosted ? Score((40 + s.amenities * 12.5f + quality * 25 + garden * 10f) * r.cleaningRatio) : 0;
            // bathRatio acts twice, as up to 10 bonus points and as the multiplier. Example: open
            // bath, two outer bath kinds and ratio 0.9 give (50+22+12+9)×0.9 = 83.7, which rounds
            // to 84.
            a.points[1] = hosted && Count(BuildingKind.Bath) + Count(BuildingKind.OpenBath) + privateBath > 0
                ? Score((50 + Mathf.Min(1, Count(BuildingKind.OpenBath)) * 22 + Mathf.Min(3, baths) * 6 + 10 * r.bathRatio) * r.bathRatio) : 0;
            a.points[2] = hosted ? Score((45 + s.meal * 14 + Skill(StaffRole.Cooking) * .22f + Mathf.Min(2, restaurants) * 3.5f) * Mathf.Min(r.cookingRatio, r.diningRatio)) : 0;
            // A breakfast‑only month keeps 65% of the rounded score, rounded again; 70 becomes
            // 45.5, which goes to 46.
            if (r.servicePolicy?.Valid == true && r.servicePolicy.settings.breakfastEnabled && !r.servicePolicy.settings.dinnerEnabled) a.points[2] = Score(a.points[2] * 0.65f);
            // A room‑only month replaces the meal formula: 35 for one restaurant kind used, 50 for
            // two or more, otherwise 0.
            if (hosted && r.servicePolicy?.Valid == true && !r.servicePolicy.settings.breakfastEnabled && !r.servicePolicy.settings.dinnerEnabled) a.points[2] = restaurants > 0 ? Score(20 + Mathf.Min(2, restaurants) * 15) : 0;
            // Summing both roles times 0.275 equals their average times 0.55. Whichever of
            // reception and service is more short‑staffed scales the whole score.
            a.points[3] = hosted ? Score((35 + (Skill(StaffRole.Reception)+Skill(StaffRole.Service))*.275f + experience*8 + (Count(BuildingKind.StaffRoom)>0?5:0)) * Mathf.Min(r.receptionRatio, r.serviceRatio)) : 0;
            // Scenery depends on town visitors, not on bookings, so it can score in a month with
            // no stays.
            a.points[4] = visitors > 0 ? Score((r.town?.appeal ?? 0) * .5f + garden*25 + multi*25) : 0;
            // Occupancy is a percentage, so 100% adds 30. Finance is scored even with no stays.
            a.points[5] = Score(profitPoints*40 + cashMonths*30 + r.occupancy*.30f);
            if (r.profit < 0) a.points[5] = Mathf.Min(35, a.points[5]);
            // Both caps can apply, and negative end cash wins with its limit of 15.
            if (s.cash + r.SettlementCashChange < 0) a.points[5] = Mathf.Min(15, a.points[5]);
            // s.amenities and s.meal index three‑label arrays, so they must stay within 0–2.
            a.details[0] = $"備品 {(new[]{"簡素","標準","上質"})[s.amenities]}・客室品質 {quality:P0}\n清掃の充足 {r.cleaningRatio:P0}・庭の近さ {garden:P0}";
            a.details[1] = $"露天風呂 {Mathf.Min(1, Count(BuildingKind.OpenBath))}種・客室私湯 {privateBath}室・利用のある外湯 {baths}種\n入浴の受入能力 {r.bathRatio:P0}";
            a.details[2] = $"{(new[]{"定食","季節の御膳","会席料理"})[s.meal]}・料理担当の実力 {Skill(StaffRole.Cooking):F0}\n調理 {r.cookingRatio:P0}・食事処 {r.diningRatio:P0}";
            a.details[3] = $"受付 {Skill(StaffRole.Reception):F0}・給仕 {Skill(StaffRole.Service):F0}（疲労反映）\n受付 {r.receptionRatio:P0}・給仕 {r.serviceRatio:P0}";
            a.details[4] = $"街の魅力 {r.town?.appeal ?? 0}/100・客室近くの庭の充実 {garden:P0}\n2施設以上を回った割合 {multi:P0}";
            // Unlike the score, this shows uncapped months of cash cover and does not divide by
            // three.
            a.details[5] = $"営業利益率 {(r.Sales>0?(double)r.OperatingProfit/r.Sales:0):P1}・稼働 {r.occupancy}%\n月末資金で賄える現金費用 {(double)(s.cash+r.SettlementCashChange)/Math.Max(1,r.Expenses-(r.HasFinance?r.finance.depreciation:0)):F1}か月分";
            // Hints follow a priority chain: the first unmet condition, checked in order, picks
            // the message.
            a.hints[0] = r.cleaningRatio < .95f ? "清掃担当や洗濯室で、客室の手入れを十分に。" : s.amenities < 2 ? "方針の客室備品を上質に。毎月の原価も確認。" : quality < .8f ? "上級和室や離れで客室品質を育てられます。清掃や費用も確認しましょう。" : "客室から4区画未満に庭を添えましょう。庭は1室あたり2つまで評価。";
            a.hints[1] = r.bathRatio < .95f ? "内湯や露天風呂の混雑を解消しましょう。" : "露天風呂と、実際に使われる種類の違う外湯を組み合わせましょう。";
            a.hints[2] = Math.Min(r.cookingRatio,r.diningRatio)<.95f?"厨房・料理担当・食事処の足りない部分を補いましょう。":s.meal<2?"会席料理に挑戦。料理原価と料金の釣合いも確認。":"料理担当の研修と、利用される飲食店の種類が加点につながります。";
            if (r.servicePolicy?.Valid == true && !r.servicePolicy.settings.breakfastEnabled && !r.servicePolicy.settings.dinnerEnabled) { a.details[2] = $"素泊まり営業。館内の料理は未提供。利用のあった街の飲食店 {restaurants}種"; a.hints[2] = "料理部門を伸ばすには食事の提供と調理・給仕の充足を整えましょう。素泊まりは負担を抑える代わりに館内料理の加点がありません。"; }
            if (r.servicePolicy?.Valid == true) {
                // The service setting is cast to int to index three labels, so its values must
                // fall within 0–2.
                a.details[3] += "\n接客方針 " + (new[]{"セルフ中心","標準","手厚い接客"})[(int)r.servicePolicy.settings.service];
                if (r.servicePolicy.settings.breakfastEnabled && !r.servicePolicy.settings.dinnerEnabled) { a.details[2] += "\n朝食のみの提供（料理部門は通常の65%）"; a.hints[2]="夕食を提供すると料理の評価対象が広がります。調理・給仕と食材費も増えるので収支と比較しましょう。"; }
            }
            a.hints[3] = Math.Min(r.receptionRatio, r.serviceRatio)<.95f?"受付と給仕の担当を確保。片方の不足も接客に響きます。":"得意な担当への配置、休養、研修で接客の実力を磨きましょう。";
            a.hints[4] = "客室の近くの庭と、街路で巡れる施設の組合せを整えましょう。";
            a.hints[5] = r.profit<0?"赤字の店・空室・固定費を見直して黒字化を。赤字中は35点が上限。":$"営業利益率 {margin:P0}、現金費用3か月分の資金、稼働100%がそれぞれの満点の目安。";
            InnStyleAssessment.Apply(s, r, a, quality, garden, Skill(StaffRole.Cooking));
            if (r.solar?.Valid == true) { a.details[4] += $"\n太陽光設備の景観負担：街の魅力 -{r.solar.townSceneryPenalty}（上の街の魅力へ反映済み）"; a.hints[4] = "発電設備の費用削減と景観の負担を比較し、客室から離す配置も検討しましょう。"; }
            // Runs after every other hint, so months with no stays always show this message for
            // categories 0–3.
            if (!hosted) for (int i = 0; i < 4; i++) a.hints[i] = "宿泊の実績がないため未評価（0点）。客室を玄関につなぎ、営業しましょう。";
            return a;
        }
        // Five rival inns plus the player.
        static readonly Rival[] rivals = {
            new("月見亭","旬の料理が自慢", new[]{58,56,76,62,48,65}, new[]{80,81,98,86,78,83}),
            new("白樺荘","きめ細かな接客", new[]{55,51,57,79,61,64}, new[]{85,81,83,98,88,85}),
            new("湯の峰閣","上質な客室と名湯", new[]{70,78,74,75,70,76}, new[]{91,95,89,90,83,92}),
            new("こもれびの宿","庭と散策を楽しむ宿", new[]{51,59,55,64,80,58}, new[]{82,86,81,86,98,82}),
            new("さくらや","堅実で無駄のない経営", new[]{55,53,60,57,55,81}, new[]{86,84,87,88,82,98}),
        };
        public static List<InnLeagueEntry> Standings(InnAssessment score, int endMonth)
        {
            // Integer division snaps the month down to a review boundary before converting to a
            // fraction of the last month. Example: month 8 gives 6/LastMonth. Rivals therefore
            // improve only at review steps.
            float t = Mathf.Clamp01(endMonth / Period * Period / (float)StudyRules.LastMonth);
            // Each rival's category score is interpolated from its start to its finish array.
            // Portraits 2–6 go to rivals and 1 to the player.
            var list = rivals.Select((r,index)=>new InnLeagueEntry{name=r.name,style=r.style,portrait=index+2,points=Enumerable.Range(0,Categories.Length).Select(i=>Score(Mathf.Lerp(r.start[i],r.finish[i],t))).ToArray()}).ToList();
            // The player's points are copied so the entry does not share the assessment's array.
            list.Add(new InnLeagueEntry{name="あなたの旅館",style="6部門を育てて総合優勝へ",portrait=1,player=true,points=score.points.ToArray()});
            // Standard competition ranking; the player is listed first among ties.
            foreach (var entry in list) entry.rank = 1 + list.Count(other => other.Total > entry.Total);
            return list.OrderBy(e => e.rank).ThenByDescending(e => e.player).ThenBy(e => e.name, StringComparer.Ordinal).ToList();
        }
        /// <summary>
        /// Only points are averaged; details, hints and criteria are left null. Callers pass a
        /// non‑empty array, since Average throws on an empty one.
        /// </summary>
        static InnAssessment Mean(InnAssessment[] scores) => new InnAssessment{schema=1,points=Enumerable.Range(0,Categories.Length).Select(i=>Score((float)scores.Average(a=>a.points[i]))).ToArray()};
        public static InnLeagueReview Review(StudySave s, MonthReport current = null)
        {
            int end = Math.Min(s.month, StudyRules.MonthLimit(s));
            // In sandbox mode, when the current month already has a valid saved assessment, the
            // window extends to include that month.
            if (s.sandbox && current!=null && s.history.Any(r=>r.month==current.month && r.assessment?.Valid==true)) end = Math.Min(current.month+1, end);
            else if (!s.sandbox) end = end / Period * Period;
            // Sandbox takes the latest three valid reports before end, wherever they fall; a
            // normal game takes only valid reports inside the fixed three‑month window.
            var reports = s.sandbox ? s.history.Where(r=>r.month<end && r.assessment?.Valid==true).OrderByDescending(r=>r.month).Take(Period).OrderBy(r=>r.month).ToArray() : s.history.Where(r=>r.month>=end-Period && r.month<end && r.assessment?.Valid==true).OrderBy(r=>r.month).ToArray();
            // Official only when all three months of a completed period have valid assessments.
            bool official = !s.sandbox && end>0 && reports.Length==Period;
            // Before the first boundary, every valid report so far is averaged; official was
            // already set false above.
            if (end==0) reports = s.history.Where(r=>r.assessment?.Valid==true).OrderBy(r=>r.month).ToArray();
            // Falls back to the current report's assessment, then to the forecast, so standings
            // always have points.
            var score = reports.Length > 0 ? Mean(reports.Select(r=>r.assessment).ToArray()) : current?.assessment?.Valid == true ? current.assessment : StudyRules.Forecast(s).assessment;
            return new InnLeagueReview{endMonth=end,samples=reports.Length,official=official,reference=s.sandbox||reports.Length==0,sandbox=s.sandbox,score=score,entries=Standings(score,end)};
        }
        /// <summary>
        /// The next multiple of Period strictly after the month, capped at the last month; both 6
        /// and 7 give 9.
        /// </summary>
        public static int NextReview(int month) => Mathf.Min(StudyRules.LastMonth, (month / Period + 1) * Period);
        /// <summary>
        /// Sandbox caps by the save's month limit instead of the last month.
        /// </summary>
        public static int NextReview(StudySave s) => s.sandbox ? Math.Min(StudyRules.MonthLimit(s), (s.month / Period + 1) * Period) : NextReview(s.month);
        /// <summary>
        /// A player who ties for first still has rank 1 and counts as champion. The review is
        /// computed twice.
        /// </summary>
        public static bool Champion(StudySave s) => s!=null && !s.sandbox && !SurvivalRules.Active(s) && s.month>=StudyRules.LastMonth && s.cash>=0 && Review(s).official && Review(s).Player.rank==1;
        /// <summary>
        /// Official reviews are numbered by endMonth / Period, and the last month gets the final
        /// label. Unofficial ones show how many of the three months count.
        /// </summary>
        public static string ReviewName(InnLeagueReview r) => r.sandbox ? "サンドボックス参考採点" : r.official ? r.endMonth==StudyRules.LastMonth ? "最終審査" : $"第{r.endMonth/Period}回 品評会" : r.samples>0 ? $"途中経過（{r.samples}/{Period}か月）" : "参考採点（未確定）";
        sealed class Rival { public string name, style; public int[] start, finish; public Rival(string n,string s,int[] a,int[] b){name=n;style=s;start=a;finish=b;} }
    }
}
