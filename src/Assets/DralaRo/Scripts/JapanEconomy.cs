/*
 * Supplies the monthly market multipliers an inn save uses for demand, costs, wages, spending and
 * wage support, and turns base prices into current ones. Current builds an EconomySnapshot for one
 * month. Saves without the economy get neutral values. The contemporary era goes to
 * ContemporaryEconomy. Historical eras take year-by-year tables. Version-2 saves then finish in
 * DifficultyPresets, and version-1 saves get fixed difficulty scaling. The cost helpers take a
 * snapshot or call Current, scale the base value, then apply EconomyTuning for that category.
 * Configure must run on a fresh save before any month passes.
 */
using System;
using System.Linq;
using UnityEngine;
namespace DralaRo
{
    /// <summary>
    /// Market state for one month; every multiplier defaults to 1, which Current leaves in place
    /// for saves without the economy.
    /// </summary>
    [Serializable] public sealed class EconomySnapshot
    {
        public int schema, year, month;
        public EconomyEra era;
        public EconomyDifficulty difficulty;
        /// <summary>
        /// Only schema 1 counts as valid; Current sets 0 when the economy is off.
        /// </summary>
        public bool Valid { get { return schema == 1; } }
        /// <summary>
        /// Historical eras show the calendar year; other eras show a year counter that advances at
        /// month 4, so year 0 month 5 reads as year 1.
        /// </summary>
        public string Date
        {
            get { return JapanEconomy.Historical(era) ? $"{year}年{month}月"
                    : $"{year + (month >= 4 ? 1 : 0)}年目{month}月"; }
        }
        /// <summary>
        /// Weighs domestic demand 88% and inbound 12%; domestic 0.5 with inbound 0 gives 0.44.
        /// </summary>
        public float Travel { get { return domestic * .88f + inbound * .12f; } }
        public float domestic = 1, inbound = 1, food = 1, energy = 1, wages = 1;
        public float construction = 1, spending = 1;
        public float support;
        public string title, news, advice;
    }
    public static class JapanEconomy
    {
        /// <summary>
        /// Era tables are indexed by EconomyEra value and difficulty tables by EconomyDifficulty
        /// value, so every array must follow enum order.
        /// </summary>
        public static readonly string[] EraNames = { "平穏な経営", "訪日観光の成長", "コロナ禍を越えて", "回復と物価高", "現代型の架空経済" };
        public static readonly string[] DifficultyNames = { "穏やか", "風まかせ", "向かい風", "追い風", "荒波" };
        /// <summary>
        /// A start year of 0 makes the non-historical eras count years from zero.
        /// </summary>
        public static readonly int[] StartYears = { 0, 2017, 2019, 2022, 0};
        public static readonly string[] EraDescriptions =
        {
            "史実イベントなし。需要・物価は安定。採点と街づくりを学ぶ3年間。",
            "2017年4月〜2020年3月。訪日観光の成長と、終盤の需要減。",
            "2019年4月〜2022年3月。好調期に備え、旅行自粛と再流行を越える。",
            "2022年4月〜2025年3月。旅行需要が回復。食材・光熱費も上昇。", "好況と不況が巡る架空の3年間。料金・サービス・投資で波を乗り越える。"
        };
        public static readonly long[] InitialFunds = { 16000000L, 10000000L, 7500000L, 24000000L, 6000000L};
        private static readonly float[] DemandFactor = { 1.18f, 1f, .88f, 1.35f, .75f};
        private static readonly float[] CostFactor = { .90f, 1f, 1.12f, .80f, 1.25f};
        /// <summary>
        /// Current multiplies each historical deviation from 1 by this factor: a 0.48 demand dip
        /// becomes 0.792 at 0.4 and 0.22 at 1.5.
        /// </summary>
        private static readonly float[] Shock = { .65f, 1f, 1.2f, .4f, 1.5f};
        public static bool Historical(EconomyEra era)
        { return era == EconomyEra.Growth || era == EconomyEra.Pandemic || era == EconomyEra.Recovery; }
        /// <summary>
        /// Economy versions 1 and 2 are active; with any other value Current returns neutral
        /// multipliers.
        /// </summary>
        public static bool Enabled(StudySave s) { return s.economyVersion == 1 || s.economyVersion == 2; }
        public static void Configure(StudySave s, EconomyEra era, EconomyDifficulty difficulty)
        {
            // Only an unstarted save may change era and difficulty, because cash and building
            // investment are reset here.
            if (s.month != 0 || s.history.Count != 0)
                throw new InvalidOperationException("時代と難易度は新規開始時だけ変更できます。");
            if (!Enum.IsDefined(typeof(EconomyEra), era) || !Enum.IsDefined(typeof(EconomyDifficulty), difficulty))
                throw new ArgumentOutOfRangeException();
            // Existing buildings are repriced after era and version are set, because
            // ConstructionCost reads them through Current.
            s.economyVersion = 1; s.era = era; s.difficulty = difficulty; s.cash = InitialFunds[(int)difficulty];
            foreach (Building b in s.buildings)
                b.investment = ConstructionCost(s, b.kind);
        }
        /// <summary>
        /// Interpolates over a calendar year: January gives a, and December is 11/12 of the way to
        /// b. The year argument is unused. For example, 1.035 to 1.1 in July gives 1.0675.
        /// </summary>
        private static float LerpYear(int year, int month, float a, float b)
        { return Mathf.Lerp(a, b, (month - 1) / 12f); }
        public static EconomySnapshot Current(StudySave s, int? monthIndex = null)
        {
            // The month index is clamped to the save's range. The year adds (i + 3) / 12 to the
            // era start, so it first rolls over at index 9.
            int i = Mathf.Clamp(monthIndex ?? s.month, 0, StudyRules.MonthLimit(s) - 1), m = StudyRules.CalendarMonth(i);
            EconomySnapshot x = new EconomySnapshot { schema = Enabled(s) ? 1 : 0, era = s.era, difficulty = s.difficulty,
                month = m, year = StartYears[(int)s.era] + (i + 3) / 12 };
            x.title = Enabled(s) ? "平穏な旅行市場" : "従来の経営条件";
            x.news = Enabled(s) ? "季節と宿の魅力が予約を左右します。史実イベントは発生しません。"
                : "この保存は外部市場の導入前です。収支は従来通り。新規開始で難易度を選べます。";
            x.advice = "稼働と採点を見比べ、受入能力に合う投資を。";
            // Saves without the economy get neutral multipliers and schema 0 before any era logic.
            if (!Enabled(s)) return x;
            if (s.era == EconomyEra.Contemporary) return ContemporaryEconomy.Evaluate(x, i);
            if (Historical(s.era))
            {
                int y = x.year;
                // 2017 and 2018 sit below 1; 2019 and earlier years use 1.
                if (y <= 2019)
                {
                    x.domestic = y == 2018 ? .98f : y == 2017 ? .94f : 1f;
                    x.inbound = y == 2018 ? .94f : y == 2017 ? .81f : 1f;
                    x.food = y == 2018 ? .985f : y == 2017 ? .97f : 1f;
                    x.energy = y == 2018 ? .97f : y == 2017 ? .93f : 1f;
                    x.wages = y == 2018 ? .98f : y == 2017 ? .96f : 1f;
                    x.construction = y == 2018 ? .98f : y == 2017 ? .96f : 1f;
                    x.title = "訪日観光が成長"; x.news = "国内旅行に加え、海外からの来訪が旅館と温泉街の需要を支えています。";
                }
                else if (y == 2020)
                {
                    // Domestic demand for 2020, indexed by calendar month minus one.
                    float[] dom = { 1f, .82f, .48f, .17f, .16f, .35f, .57f, .62f, .68f, .79f, .78f, .66f };
                    x.domestic = dom[m - 1]; x.inbound = m == 3 ? .06f : m == 2 ? .42f : m == 1 ? .98f : .010f;
                    x.energy = .94f; x.spending = .92f;
                    if (m < 4) { x.title = "感染拡大で予約が減少"; x.news = "海外からの往来と国内の旅行需要が急減。これからの資金繰りに備える時期です。"; }
                    else if (m < 7) { x.title = "緊急事態宣言・旅行自粛"; x.news = "宿泊も日帰りも大幅に縮小。固定費は残り、値下げだけでは需要を戻せません。"; }
                    else { x.title = "Go To トラベル期"; x.news = "7月22日開始の旅行支援で国内旅行が部分回復。訪日需要は低迷したままです。12月28日から全国一時停止。"; }
                    // Wage support starts at month 4 of 2020.
                    x.support = m >= 4 ? .65f : 0f; x.advice = "宣伝と増築を抑え、低稼働の間に休養・研修。回復までの資金を確保しましょう。";
                }
                else if (y == 2021)
                {
                    x.domestic = new float[] { .35f, .38f, .46f, .44f, .38f, .41f, .48f, .44f, .46f, .65f, .77f, .8f }[m - 1];
                    x.inbound = .012f; x.food = 1.02f; x.energy = 1.05f; x.wages = 1.01f; x.construction = 1.05f; x.spending = .93f; x.support = .55f;
                    x.title = "再流行と需要低迷"; x.news = "感染拡大と旅行自粛が繰り返され、国内の回復も不安定。海外需要はごく少数です。";
                    x.advice = "固定費を増やさず体制を維持。休養中も給与はかかります。支援金は給与の一部だけです。";
                }
                else if (y == 2022)
                {
                    x.domestic = new float[] { .57f, .53f, .65f, .78f, .87f, .91f, .92f, .85f, .93f, 1.07f, 1.12f, 1.11f }[m - 1];
                    // Inbound stays near zero until June and is 0.14 through September. From
                    // October it climbs from 0.45 to 0.62 in December.
                    x.inbound = m < 6 ? .025f : m < 10 ? .14f : Mathf.Lerp(.45f, .62f, (m - 10) / 2f);
                    x.food = LerpYear(y, m, 1.035f, 1.1f); x.energy = LerpYear(y, m, 1.12f, 1.3f); x.wages = 1.025f;
                    x.construction = 1.12f; x.spending = 1.02f; x.support = m <= 3 ? .30f : 0f;
                    x.title = m < 10 ? "原材料・エネルギー高" : "旅行支援と水際対策緩和";
                    x.news = m < 10 ? "旅行が戻り始める一方、食材と光熱費が上昇。売上が戻っても利益率の確認が必要です。"
                        : "10月11日に全国旅行支援開始・ビザ免除再開。国内客と訪日客の回復が進みます。";
                    x.advice = "回復を見ながら投資。料理・備品・料金を一緒に比較し、原価高を吸収しましょう。";
                }
                else
                {
                    // Every year after 2022 lands here; years past 2024 keep the last values.
                    x.domestic = y == 2023 ? 1.03f : y == 2024 ? 1.02f : 1.01f;
                    x.inbound = y == 2023 ? LerpYear(y, m, .65f, 1.02f) : y == 2024 ? LerpYear(y, m, 1.08f, 1.22f) : 1.25f;
                    x.food = y == 2023 ? 1.14f : y == 2024 ? 1.20f : 1.24f; x.energy = y == 2023 ? 1.32f : y == 2024 ? 1.34f : 1.38f;
                    x.wages = y == 2023 ? 1.06f : y == 2024 ? 1.10f : 1.14f;
                    x.construction = y == 2023 ? 1.18f : y == 2024 ? 1.23f : 1.27f;
                    x.spending = y == 2023 ? 1.06f : 1.10f;
                    x.title = "インバウンド回復と物価高"; x.news = "訪日旅行の回復が集客を後押し。食材・人件費・建設費も高く、満室でも利益が残るとは限りません。";
                    x.advice = "先に人員と受入能力を確認。建設価格と営業実績を確認し、投資を進めましょう。";
                }
            }
            // Version-2 saves replace the fixed difficulty scaling below with the preset for that
            // month.
            if (s.economyVersion == 2) return DifficultyPresets.Apply(x, i);
            int d = (int)s.difficulty;
            // Adjust scales each deviation from 1 by Shock and floors it at 0.025. Inbound skips
            // Shock and is only floored at 0.001. Demand then takes DemandFactor and costs take
            // CostFactor, while spending and support stay unscaled.
            Func<float, float> Adjust = g => Mathf.Max(.025f, 1 + (g - 1) * Shock[d]); x.domestic = Adjust(x.domestic) * DemandFactor[d]; x.inbound = Mathf.Max(.001f, x.inbound) * DemandFactor[d];
            x.food = Adjust(x.food) * CostFactor[d]; x.energy = Adjust(x.energy) * CostFactor[d]; x.wages = Adjust(x.wages) * CostFactor[d]; x.construction = Adjust(x.construction) * CostFactor[d];
            return x;
        }
        /// <summary>
        /// Rounds halves away from zero in double precision, so 2.5 becomes 3.
        /// </summary>
        public static long Scale(long value, float multiplier)
        { return (long)Math.Round(value * (double)multiplier, MidpointRounding.AwayFromZero); }
        public static long ConstructionCost(StudySave s, BuildingKind k, int floor = 0)
        {
            long c = EconomyTuning.Money(Scale(StudyRules.Def(k).cost, Current(s).construction),
                EconomyTuning.Current(s).construction);
            // A path on an upper floor costs half, truncated by integer division.
            return floor > 0 && k == BuildingKind.Path ? c / 2 : c;
        }
        public static long Upkeep(StudySave s, BuildingKind k, EconomySnapshot m = null, float solarReduction = -1f)
        {
            m = m ?? Current(s);
            // Town facilities weigh wages most; other buildings weigh energy most.
            float weight = TownEconomy.IsTownFacility(k) ? (m.wages * .55f + m.energy * .30f + m.food * .15f)
                : (m.energy * .45f + m.wages * .25f + m.food * .30f);
            long u = EconomyTuning.Money(Scale(StudyRules.Def(k).upkeep, weight), EconomyTuning.Current(s).upkeep);
            if (!SolarPowerRules.Eligible(k)) return u;
            // A negative solarReduction means it is read from the save, and the reduction is
            // capped at 0.5.
            float reduction = solarReduction < 0 ? SolarPowerRules.Reduction(s)
                : solarReduction;
            if (reduction <= 0) return u;
            // The credit offsets part of the energy share. For example, 1000 base upkeep on a
            // non-town building with energy 1 and reduction 0.5 gives 225 before tuning.
            long credit = EconomyTuning.Money(Scale(StudyRules.Def(k).upkeep,
                (TownEconomy.IsTownFacility(k) ? .3f : .45f) * m.energy * Mathf.Clamp(reduction, 0, .5f)),
                EconomyTuning.Current(s).upkeep);
            // The credit is capped at the upkeep, so the result never goes negative.
            return Math.Max(0L, u - Math.Min(u, credit));
        }
        public static long Wage(StudySave s, Employee e, EconomySnapshot m = null)
        { m = m ?? Current(s);
            return EconomyTuning.Money(Scale(e.wage, m.wages), EconomyTuning.Current(s).wages); }
        public static int Ticket(EconomySnapshot m, BuildingKind k)
        { return Mathf.RoundToInt(TownEconomy.Price(k) * m.spending); }
        public static int Ticket(StudySave s, EconomySnapshot m, BuildingKind k)
        { return EconomyTuning.People(Ticket(m, k), EconomyTuning.Current(s).spending); }
        /// <summary>
        /// Food-category facilities follow food prices; others use the average of food and energy.
        /// </summary>
        public static long TownCost(EconomySnapshot m, BuildingKind k, long cost)
        { return Scale(cost, FacilityCatalogue.Category(k) == 2 ? m.food : (m.food + m.energy) / 2); }
        public static long TownCost(StudySave s, EconomySnapshot m, BuildingKind k, long cost)
        {
            return EconomyTuning.Money(TownCost(m, k, cost), EconomyTuning.Current(s).supplies);
        }
        /// <summary>
        /// Pays wages times the month's support share, capped at 650000.
        /// </summary>
        public static long Support(EconomySnapshot m, long wages) { return Math.Min(650000, Scale(wages, m.support)); }
        public static string Label(StudySave s)
        {
            // Version 2 shows difficulty and preset theme; version 1 shows era and difficulty.
            return !Enabled(s) ? "従来設定（外部市場なし）"
                : s.economyVersion == 2 ? DifficultyNames[(int)s.difficulty] + "・" + DifficultyPresets.Theme(s.difficulty)
                : EraNames[(int)s.era] + "・" + DifficultyNames[(int)s.difficulty];
        }
    }
}
