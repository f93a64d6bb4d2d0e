/*
 * Builds a fixed, lazily created directory of fictional inns, scores them by month, and turns one
 * of them into a monthly news article. Local inns are copied from the non-player entries of
 * InnCompetition standings; the rest are generated from a deterministic hash of their index, so
 * every run yields the same names and stats. Rivals scores every inn at a period-aligned month,
 * and Standings adds the player before Rank assigns tied ranks. Filter narrows a ranked list by
 * region and text, and MonthlyArticle picks an inn from the month and era and writes its story
 * with its current rank and change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    // 架空の全国旅館名鑑。固有名と来歴は実在の旅館と一切結び付けません。
    public static class NationalInnGuide
    {
        /// <summary>
        /// The generator loop makes RivalCount - 5 inns, while MonthlyArticle skips the first five
        /// list entries and its text describes a pool of 1,000 rivals.
        /// </summary>
        public const int RivalCount = 1000;
        public const int PageSize = 8;
        /// <summary>
        /// GuideInn.region indexes this array, and local and player inns use index 3. Filter reads
        /// Regions[e.inn.region] for every entry, so each region value must be a valid index.
        /// </summary>
        public static readonly string[] Regions =
            {"北の湖畔", "雪国", "東の高原", "山里", "西の古都", "瀬戸の島々", "南の山々", "海辺"};
        /// <summary>
        /// GuideInn.grade indexes this array and the five-entry base table in Points, so both must
        /// stay in the same order.
        /// </summary>
        public static readonly string[] Grades = {"小さな湯宿", "地元の人気宿", "評判の旅館", "名門旅館", "全国屈指の宿"};
        /// <summary>
        /// The six entries match the six score categories in Points and the six rows of signatures,
        /// and specialty indexes all three.
        /// </summary>
        public static readonly string[] Strengths =
            {"部屋でくつろぐ", "湯を楽しむ", "食を楽しむ", "人に会いに行く", "景色を巡る", "気軽に泊まる"};
        /// <summary>
        /// There are 64 prefixes and 16 suffixes, giving 1024 name combinations for the generator's
        /// noun index.
        /// </summary>
        static readonly string[] prefixes =
        {
            "青葉", "朝霧", "夕凪", "月舟", "星灯", "花霞", "若草", "白露", "山吹", "水鏡",
            "風花", "雪灯", "春風", "夏木", "秋月", "冬凪", "千草", "八雲", "清流", "小春",
            "楓葉", "銀杏", "椿野", "水鳥", "若竹", "松風", "梅里", "菊水", "芦音", "蛍川",
            "雲海", "星見", "翠嶺", "紅葉", "金峰", "湖月", "波音", "潮風", "浜木", "海月",
            "渓音", "山影", "森音", "野菊", "山桜", "花川", "天川", "川霧", "遠音", "雨音",
            "日向", "陽だまり", "灯里", "宵待", "小雪", "淡雪", "深緑", "葉風", "月影", "七彩",
            "藤波", "山百合", "穂波", "稲風"
        };

        static readonly string[] suffixes = {"亭", "荘", "館", "庵", "の宿", "旅館", "山荘", "温泉亭", "湯宿",
            "楼", "別邸", "の湯", "屋", "閣", "温泉館", "山水館"};
        /// <summary>
        /// There is one row per strength. Locals take column 0 of their favored row, and generated
        /// inns take a hashed column.
        /// </summary>
        static readonly string[][] signatures =
        {
            new[] {"窓辺の読書椅子", "小さな離れの客室", "布団の心地よさ", "朝日が入る縁側"},
            new[] {"夜明けの露天湯", "湯上がりの麦茶", "手入れの行き届く内湯", "夕暮れの貸切風呂"},
            new[] {"炊きたての朝ご飯", "季節の山菜料理", "料理長の小さな一皿", "地元野菜の朝市膳"},
            new[] {"手書きの道案内", "名前を覚える帳場", "子供向けの湯巡り地図", "帰り際の小さな見送り"},
            new[] {"借景の小さな庭", "川音のする散歩道", "私物の大きな望遠鏡", "何もしないためのベンチ"},
            new[] {"一泊朝食の気軽さ", "売り切れる分だけ作る売店", "平日の長居プラン", "無理をしない小さな営業"}
        };
        /// <summary>
        /// A local inn's position in the list indexes this array directly. Generated inns pick an
        /// entry by hash.
        /// </summary>
        static readonly string[] anecdotes =
        {
            "帳場で評判なのは、大きな改装より先に客の一言をノートへ残す習慣だ。『全部は変えられないけれど、一つなら今日も直せます』と主人。ページの端には、直した日付が小さく添えられていた。",
            "案内板の書き直しを頼まれた若女将は、まず初めて来た客と玄関から歩いてみた。迷う場所は説明文の短さより、曲がり角の見え方にあったという。新しい板より先に、植木鉢の位置が変わった。",
            "主人の話が長い、と常連から言われた日の翌朝。帳場には『お話は一杯のお茶まで』という札が置かれた。ただし主人は、二杯目を注ぐのも得意だ。今のところ、札の効果については意見が分かれている。",
            "新しい品書きの試食会で、一番真剣だったのは料理人ではなく帳場の担当者だった。『おいしいのは分かったので、続けられるかも聞きたい』。会議の最後には、原価表にもお茶の輪染みが一つ増えた。",
            "客がよく写真を撮る場所は、宿が用意した撮影台の反対側だった。主人も一度そこへ座って納得したという。撮影台は片付けず、今では荷物を置いて休む台として評判になっている。",
            "看板猫の昼寝場所を動かそうと、従業員が座布団を三つ用意した。翌朝は三つとも入口に集まっていた。番頭は動線の図に猫用の丸印を書き足し、『こちらが相談に乗ることにしました』と笑う。",
            "最近の人気は、立派な売店の品より帳場で配っていた手描きの散歩地図だ。複写したものより、主人が道順を書き足した一枚が欲しいという客もいる。地図係の机だけ、少しずつ広くなっている。",
            "枕の好みを尋ねる用紙で一番多かった回答は『家の枕』だった。落ち込んだ主人へ、常連が『家ではこんな朝ご飯は出ないから』と一言。今朝も厨房から呼ぶ声に、帳場が少しだけ誇らしそうに返事をした。"
        };
        /// <summary>
        /// This cache is filled on the first read of Inns and then reused.
        /// </summary>
        static GuideInn[] inns;
        public static IReadOnlyList<GuideInn> Inns => inns ?? (inns = Create());

        /// <summary>
        /// Deterministic integer hash of seed and salt. Masking with int.MaxValue keeps the result
        /// non-negative, so `% n` always yields 0..n-1.
        /// </summary>
        static int Mix(int seed, int salt)
        {
            var value = seed + salt * 374761393;
            value = (value ^ (int)((uint)value >> 13)) * 1274126177;
            return (value ^ (int)((uint)value >> 16)) & int.MaxValue;
        }

        static GuideInn[] Create()
        {
            var result = new List<GuideInn>();
            // Standings are evaluated with an all-zero assessment at month 0. The ordinal name
            // sort fixes the local order, and that order sets their ids, rooms, prices, seeds and
            // anecdotes.
            foreach (var local in InnCompetition.Standings(new InnAssessment { schema = 1, points = new int[InnCompetition.CategoryCount] }, 0).Where(e =>
                         !e.player).OrderBy(e => e.name, StringComparer.Ordinal).ToArray())
            {
                // The favored category is the first one holding the highest score, so ties go to
                // the lowest index.
                var favored = Array.IndexOf(local.points, local.points.Max());
                // Values scale with position. The second local (Count 1) gets id local-1, 16
                // rooms, price 15500 and seed 101.
                result.Add(new GuideInn
                {
                    id = "local-" + result.Count, name = local.name, style = local.style, region = 3,
                    specialty = favored, grade = 2, rooms = 12 + result.Count * 4,
                    price = 14000 + result.Count * 1500, portrait = local.portrait, local = true,
                    seed = 100 + result.Count, signature = signatures[favored][0], story = anecdotes[result.Count]
                });
            }

            for (var index = 0; index < RivalCount - 5; index++)
            {
                // Offsetting by 2048 keeps generated seeds apart from the local seeds, which start
                // at 100.
                var seed = index + 2048;
                var roll = Mix(seed, 1) % 100;
                // The roll runs 0..99, giving grade 0 for 18 values, grade 1 for 37, grade 2 for
                // 30, grade 3 for 12 and grade 4 for 3.
                var grade = roll < 18 ? 0 : roll < 55 ? 1 : roll < 85 ? 2 : roll < 97 ? 3 : 4;
                var specialty = Mix(seed, 2) % Strengths.Length;
                // Because 97 is odd and 1024 is a power of two, index*97 mod 1024 never repeats
                // for indices below 1024, so generated names are unique. Index 11 gives 1067 %
                // 1024 = 43, which is prefix 43/16 = 2 and suffix 43%16 = 11.
                var noun = index * 97 % (prefixes.Length * suffixes.Length);
                result.Add(new GuideInn
                {
                    id = "guide-" + index.ToString("D4"), name = prefixes[noun / suffixes.Length] + suffixes[noun % suffixes.Length],
                    region = Mix(seed, 3) % Regions.Length, specialty = specialty, grade = grade,
                    rooms = 5 + grade * 8 + Mix(seed, 4) % 18, price = 7500 + grade * 5500 + Mix(seed, 5) % 13 * 500,
                    portrait = 2 + Mix(seed, 6) % 5, trajectory = Mix(seed, 7) % 4, seed = seed,
                    style = Strengths[specialty], signature = signatures[specialty][Mix(seed, 8) % signatures[specialty].Length],
                    story = anecdotes[Mix(seed, 9) % anecdotes.Length]
                });
            }

            return result.ToArray();
        }

        public static GuideInn Find(string id)
        {
            return Inns.FirstOrDefault(i => i.id == id);
        }

        /// <summary>
        /// Clamps issue into 0..limit-1, adds one when history already holds a record for that
        /// month, floors the result to a multiple of Period, and caps it at the month limit.
        /// </summary>
        public static int PublishedMonth(StudySave s, int issue)
        {
            return Math.Min(StudyRules.MonthLimit(s), (Mathf.Clamp(issue, 0, StudyRules.MonthLimit(s) - 1) + (s.history.Any(r => r.month == issue) ? 1 : 0)) / InnCompetition.Period * InnCompetition.Period);
        }
        /// <summary>
        /// Rounds a score and clamps it to 5..98.
        /// </summary>
        static int Value(float v) { return Mathf.Clamp(Mathf.RoundToInt(v), 5, 98); }

        static int[] Points(GuideInn inn, int end, EconomySnapshot market)
        {
            // Progress grows by quarter (month/3) and saturates at quarter 12, which is month 36.
            var quarter = Mathf.Max(0, end / 3);
            var progress = Mathf.Clamp01(quarter / 12f);
            var baseValue = new[] {29, 45, 60, 75, 85}[inn.grade] + Mix(inn.seed, 10) % 11;
            // Trajectory 0 rises linearly to +7, trajectory 1 starts after 25% progress and
            // reaches +15, trajectory 2 arches with a mid-course peak and ends near +3, and
            // trajectory 3 rises to +11.
            var growth = inn.trajectory == 0 ? progress * 7f : inn.trajectory == 1 ? Mathf.Max(0f, progress - 0.25f) * 20f :
                inn.trajectory == 2 ? Mathf.Sin(progress * Mathf.PI) * 5f + progress * 3f : progress * 11f;
            return Enumerable.Range(0, 6).Select(c =>
            {
                // Each category gets base plus a fixed -7..+7 offset, +10 in the specialty, plus
                // growth. A grade 2 inn with hash extra 5 has base 65, so its specialty starts
                // around 68..82 at month 0.
                var value = baseValue + Mix(inn.seed, 20 + c) % 15 - 7f + (c == inn.specialty ? 10 : 0) + growth;
                // This jitter of -2..+2 is reseeded each quarter, so scores wobble between issues.
                if (quarter > 0) value += Mix(inn.seed, quarter * 13 + c) % 5 - 2;
                // Only category 5 reacts to the market. Travel above 1 raises it, and food plus
                // energy above 2 lowers it by 4 per unit; a null or invalid snapshot skips this
                // step.
                if (c == 5 && (market?.Valid ?? false))
                    value += (market.Travel - 1f) * (8 + Mix(inn.seed, 32) % 7) - (market.food + market.energy - 2f) * 4f;
                // The specialty may reach 98, but other categories are capped at a per-inn value
                // in 86..97.
                return Math.Min(c == inn.specialty ? 98 : 86 + Mix(inn.seed, 50 + c) % 12, Value(value));
            }).ToArray();
        }

        public static List<GuideStanding> Rivals(StudySave save, int end)
        {
            // Floors end to a period boundary and caps it at the month limit. The market snapshot
            // is taken at end-1, and the earlier one at end-4 pairs with the prior scores at
            // end-3.
            end = Mathf.Clamp(end / InnCompetition.Period * InnCompetition.Period, 0, StudyRules.MonthLimit(save));
            var market = JapanEconomy.Current(save, Math.Max(0, end - 1));
            var previous = JapanEconomy.Current(save, Math.Max(0, end - 4));
            var current = InnCompetition.Standings(new InnAssessment { schema = 1, points = new int[InnCompetition.CategoryCount] }, end)
                .Where(e => !e.player).ToDictionary(e => e.name, StringComparer.Ordinal);
            var prior = InnCompetition.Standings(new InnAssessment { schema = 1, points = new int[InnCompetition.CategoryCount] }, Math.Max(0, end - 3))
                .Where(e => !e.player).ToDictionary(e => e.name, StringComparer.Ordinal);
            return Inns.Select(i =>
            {
                // Locals take their points from the InnCompetition entry of the same name. The
                // clone keeps the returned array separate from that entry.
                var values = i.local ? (int[])current[i.name].points.Clone() : Points(i, end, market);
                var old = i.local ? prior[i.name].points : Points(i, Math.Max(0, end - 3), previous);
                // At month 0 there is no earlier score, so delta is 0 and hasPrevious is false.
                return new GuideStanding { inn = i, points = values, hasPrevious = end > 0, delta = end > 0 ? values.Sum() - old.Sum() : 0 };
            }).ToList();
        }

        /// <summary>
        /// Sorts by value descending, then by ordinal id for a stable order, and writes standard
        /// competition ranks into the entries. Values 90, 90, 85 get ranks 1, 1, 3. Categories
        /// outside -1..5 are clamped.
        /// </summary>
        public static List<GuideStanding> Rank(IEnumerable<GuideStanding> source, int category = -1)
        {
            category = Mathf.Clamp(category, -1, 5);
            var ordered = source.OrderByDescending(e => e.Value(category)).ThenBy(e => e.inn.id, StringComparer.Ordinal).ToList();
            var previousValue = int.MinValue;
            var rank = 0;
            for (var i = 0; i < ordered.Count; i++)
            {
                var value = ordered[i].Value(category);
                if (value != previousValue) { rank = i + 1; previousValue = value; }
                ordered[i].rank = rank;
            }
            return ordered;
        }

        public static List<GuideStanding> Standings(StudySave s, InnLeagueReview review, int category = -1)
        {
            var entries = Rivals(s, review.endMonth);
            // The player's earlier score is the per-category rounded average of valid history
            // records in months [end-6, end-3). Unless exactly three such records exist,
            // hasPrevious is false and the delta is 0.
            var previous = s.history.Where(r => r.month >= review.endMonth - 6 && r.month < review.endMonth - 3 && (r.assessment?.Valid ?? false)).ToArray();
            var previousTotal = previous.Length == 3
                ? Enumerable.Range(0, 6).Sum(c => Mathf.RoundToInt((float)previous.Average(r => r.assessment.points[c]))) : review.score.Total;
            entries.Add(new GuideStanding
            {
                inn = new GuideInn { id = "player", name = "あなたの旅館", region = 3, style = "配置と営業で育てる宿", portrait = 1 },
                player = true, points = (int[])review.score.points.Clone(), hasPrevious = previous.Length == 3, delta = review.score.Total - previousTotal
            });
            return Rank(entries, category);
        }

        public static IEnumerable<GuideStanding> Filter(IEnumerable<GuideStanding> entries, int region, string query)
        {
            // A null query is treated as empty and trimmed; a negative region disables the region
            // test.
            query = (query ?? "").Trim();
            return entries.Where(e => (region < 0 || e.inn.region == region) &&
                (query.Length == 0 || (e.inn.name + " " + Regions[e.inn.region] + " " + e.inn.style + " " + e.inn.signature)
                    .IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        public static InnArticle MonthlyArticle(StudySave s, int month)
        {
            // The month must be in 0..min(save month, limit-1).
            if (month < 0 || month > Math.Min(s.month, StudyRules.MonthLimit(s) - 1))
                throw new ArgumentOutOfRangeException(nameof(month));
            // The first five entries are skipped, and era shifts the pick. Month 2 in era 1 gives
            // 5 + 85 % (Count-5), which is entry 90.
            var inn = Inns[5 + (month * 37 + (int)s.era * 11) % (Inns.Count - 5)];
            var issue = PublishedMonth(s, month);
            // The rank is taken among directory inns only, since Rivals adds no player entry.
            var standing = Rank(Rivals(s, issue)).Single(r => r.inn.id == inn.id);
            var title = inn.name + "の帳場から　" + inn.signature;
            var lead = Regions[inn.region] + "の" + Grades[inn.grade] + "を訪ねる、全国旅館名鑑の小さな取材。";
            var body = Regions[inn.region] + "にある" + inn.name + "。名鑑に載る客室は" + inn.rooms +
                "室、一泊の目安は" + StudyRules.Money(inn.price) + "。売りは『" + inn.signature + "』だという。\n\n" +
                inn.story + "\n\n全国名鑑のライバル1,000軒の中では総合" + standing.rank + "位、" + standing.Total +
                "点。" + (standing.hasPrevious ? "前の公表から" + (standing.delta >= 0 ? "+" : "") + standing.delta + "点。" : "初回の参考評点。") +
                "得意なのは『" + inn.style + "』。宿の大きさとは別に、覚えて帰ってもらえるものを大切にしている。";
            // The id combines era, month, inn and issue, while key stays the same for every
            // article about the same inn.
            return new InnArticle { id = "news1/" + (int)s.era + "/" + month + "/national-" + inn.id + "-" + issue,
                key = "national-" + inn.id, month = month, category = 3, picture = 0, title = title, lead = lead, body = body,
                label = s.sandbox ? "サンドボックス参考名鑑＋架空取材" : "全国名鑑＋架空取材" };
        }
    }
}
