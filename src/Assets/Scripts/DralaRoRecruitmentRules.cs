/*
 * Game rules for hiring staff. Saved recruitment terms are clamped into range and combined with
 * the current welfare key. From them the code derives up to three applicants per month, the same
 * ones each time for a given month; each applicant's asking wage depends on tier, workload and
 * welfare credit. Hire checks the advertised terms against the current ones, the 12-staff cap, the
 * 3-per-month limit and cash before it charges the fee and adds the applicant. Validate rejects
 * saves whose contracts fall outside the same ranges.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    /// <summary>募集条件、勤務枠、応募者、採用費を扱う手続きです。</summary>
    public static class RecruitmentRules
    {
        public const long HiringFee = 100000;
        public const long MinimumWage = 80000;
        public const long MaximumWage = 800000;
        public const int MonthlyLimit = 3;
        public static readonly string[] TargetNames =
            { "職種を問わない", "受付を募集", "料理を募集", "清掃を募集", "給仕を募集" };
        static readonly string[] Names =
        {
            "青木 はる", "石田 千秋", "桐山 直人", "遠山 ひなた", "白石 悠", "水野 楓",
            "藤原 まこと", "大野 つばき", "木村 奏", "中原 紗季", "河野 誠", "松岡 梓",
            "井上 遥", "岡田 航", "橘 真琴", "高橋 凪"
        };

        /// <summary>古い保存データの不足項目をゲーム用の既定値で補います。</summary>
        public static RecruitmentTerms Normalize(RecruitmentTerms source)
        {
            // A schema outside 0..1 throws. A null source or schema 0 gets a fresh default object,
            // so schema-0 values are dropped rather than clamped.
            if (source != null && (source.schema < 0 || source.schema > 1))
                throw new InvalidDataException("募集条件の保存形式が異なります。");
            if (source == null || source.schema == 0) return new RecruitmentTerms();
            return new RecruitmentTerms
            {
                monthlyWage = Math.Clamp(source.monthlyWage, MinimumWage, MaximumWage),
                dailyHours = Mathf.Clamp(source.dailyHours, 4, 10),
                weeklyDaysOff = Mathf.Clamp(source.weeklyDaysOff, 1, 4),
                targetRole = Mathf.Clamp(source.targetRole, 0, 4),
                welfareKey = Math.Max(0, source.welfareKey)
            };
        }
        public static RecruitmentTerms Defaults() => new RecruitmentTerms();
        public static long ClampWage(StudySave s, long wage) => Math.Clamp(wage, MinimumWage, MaximumWage);
        public static int SanitizeHours(int v) => Mathf.Clamp(v, 4, 10);
        public static int SanitizeHolidays(int v) => Mathf.Clamp(v, 1, 4);
        /// <summary>
        /// The upper bound is 4 because TargetNames has five entries. 0 means any role, and 1..4
        /// select role index 0..3.
        /// </summary>
        public static int SanitizeRole(int v) => Mathf.Clamp(v, 0, TargetNames.Length - 1);
        public static RecruitmentTerms Current(StudySave s)
        {
            // The saved welfareKey is replaced by the live evaluation, so Same in Hire notices
            // welfare changes made after the advertisement.
            RecruitmentTerms t = Normalize(s.recruitment);
            t.welfareKey = WelfareRules.Evaluate(s).Key;
            return t;
        }
        public static bool Same(RecruitmentTerms a, RecruitmentTerms b)
        {
            a = Normalize(a); b = Normalize(b);
            return a.monthlyWage == b.monthlyWage && a.dailyHours == b.dailyHours &&
                   a.weeklyDaysOff == b.weeklyDaysOff && a.targetRole == b.targetRole &&
                   a.welfareKey == b.welfareKey;
        }
        /// <summary>
        /// Workload is relative to a 40-hour week. For example, 10h with 1 day off gives 10*6/40 =
        /// 1.5, and 4h with 4 days off gives 0.3.
        /// </summary>
        public static float WorkFactor(RecruitmentTerms t) => t.dailyHours * (7 - t.weeklyDaysOff) / 40f;
        public static float WorkFactor(Employee e)
        {
            // A null contract or a legacy contract counts as one standard worker.
            return e.contract?.schema == 1
                ? e.contract.dailyHours * (7 - e.contract.weeklyDaysOff) / 40f
                : 1;
        }
        /// <summary>
        /// A factor of 1.5 gives round(0.5*12) = 6, and a factor of 0.3 gives round(-8.4) = -8.
        /// </summary>
        public static int FatigueAdjustment(Employee e) =>
            Mathf.RoundToInt((WorkFactor(e) - 1) * 12);
        public static string Schedule(Employee e)
        {
            return e.contract?.schema == 1
                ? $"1日{e.contract.dailyHours}h・週休{e.contract.weeklyDaysOff}日　仕事量{WorkFactor(e):0.00}人分"
                : "従来契約・標準勤務　仕事量1.00人分";
        }
        public static int HiredThisMonth(StudySave s)
        {
            // Legacy staff have no hiredMonth, so an id range stands in for it. In month 2, ids
            // 1006..1008 count.
            return s.staff.Count(e => e.contract?.schema == 1
                ? e.contract.hiredMonth == s.month
                : e.id >= 1000 + s.month * 3 && e.id < 1003 + s.month * 3);
        }

        /// <summary>
        /// Returns a number from 0 to 996 that depends only on its arguments. The same month
        /// therefore always produces the same applicant pool.
        /// </summary>
        static int Hash(int month, int index, int salt) => ((month + 1) * 131 + index * 67 + salt * 97) % 997;
        public static Employee[] Candidates(StudySave s, RecruitmentTerms preview = null)
        {
            // An empty list means hiring is closed: the final month has been reached, there are 12
            // staff, or 3 people were already hired this month.
            if (s.month >= StudyRules.MonthLimit(s) || s.staff.Count >= 12 || HiredThisMonth(s) >= MonthlyLimit)
                return Array.Empty<Employee>();
            // A preview lets the caller show applicants for terms that are not saved yet.
            RecruitmentTerms terms = Normalize(preview ?? s.recruitment);
            WelfareSnapshot welfare = WelfareRules.Evaluate(s);
            int[] baseWages = { 170000, 220000, 280000, 370000 };
            return Enumerable.Range(0, 16)
                .Select(i =>
                {
                    // Sixteen slots: tier = i%4 and role = i/4, so each of the four roles has one
                    // slot per tier. The jitter is 0..4.
                    int tier = i % 4, roleIndex = i / 4, wageJitter = Hash(s.month, i, 0) % 5;
                    // Example: tier 1 with jitter 2 is 230000. Workload 1.0 keeps it, and a
                    // welfare credit of 0.1 lowers it to about 207000. An applicant is skipped
                    // when the offered wage is below this or the role does not match the target.
                    long expected = (long)Math.Ceiling((baseWages[tier] + wageJitter * 5000) *
                        (.45 + .55 * WorkFactor(terms)) * (1 - welfare.RecruitmentCredit));
                    if (terms.monthlyWage < expected || terms.targetRole > 0 && roleIndex != terms.targetRole - 1) return null;
                    // Secondary skills range from 26 to 53.
                    int[] stats = Enumerable.Range(0, 4).Select(k => 26 + Hash(s.month, i, k + 1) % 28).ToArray();
                    int[] caps = { 42, 58, 74, 86 };
                    // The skill of the applicant's own role is raised by tier: tier 0 gives 42..53
                    // and tier 3 gives 86..94.
                    stats[roleIndex] = caps[tier] + Hash(s.month, i, 0) % (tier == 3 ? 9 : tier == 2 ? 10 : 12);
                    // The id is 100000 + month*32 + i. It is unique within a month because i < 16.
                    // The name list rotates by three each month.
                    return new Employee
                    {
                        id = 100000 + s.month * 32 + i, name = Names[(s.month * 3 + i) % Names.Length],
                        role = (StaffRole)roleIndex, wage = terms.monthlyWage, reception = stats[0],
                        cooking = stats[1], cleaning = stats[2], service = stats[3],
                        contract = new EmploymentContract { schema = 1, hiredMonth = s.month, dailyHours = terms.dailyHours, weeklyDaysOff = terms.weeklyDaysOff }
                    };
                }).Where(e => e != null && !s.staff.Any(h => h.id == e.id))
                .OrderByDescending(e => e.Skill(e.role)).ThenBy(e => e.id).Take(3).ToArray();
        }
        public static bool Hire(StudySave s, int id, RecruitmentTerms advertised, out string reason)
        {
            // Stale terms are rejected first so the player refreshes the list. Every check runs
            // before money moves, so a failed hire leaves the save unchanged.
            if (!Same(advertised, Current(s))) { reason = "募集条件や福利厚生が変わりました。最新の応募者を確認してください。"; return false; }
            if (s.staff.Count >= 12) { reason = "従業員は12人までです。"; return false; }
            if (HiredThisMonth(s) >= MonthlyLimit) { reason = "今月の採用枠3人を使い切りました。翌月に新しい応募者が来ます。"; return false; }
            if (s.staff.Any(e => e.id == id)) { reason = "その応募者は採用済みです。"; return false; }
            // The applicant must still be among the top three generated from the saved terms.
            Employee e = Candidates(s).FirstOrDefault(c => c.id == id);
            if (e == null) { reason = "現在の条件で応募している人を選んでください。"; return false; }
            if (s.cash < HiringFee) { reason = "採用費10万円が不足しています。"; return false; }
            s.cash -= HiringFee; s.monthHiring += HiringFee;
            s.staff.Add(e);
            reason = e.name + "さんを採用しました。募集時の給与・勤務条件で契約します。"; return true;
        }

        public static void Validate(StudySave s)
        {
            // Normalizing can throw for a bad schema. Null and schema-0 contracts are not checked.
            // Schema 1 needs hiredMonth in range and not in the future, hours 4..10, days off 1..4
            // and a wage between the limits. Any other schema throws.
            s.recruitment = Normalize(s.recruitment);
            foreach (Employee e in s.staff)
                if (e.contract != null && e.contract.schema != 0 && (e.contract.schema != 1 ||
                    e.contract.hiredMonth < 0 || e.contract.hiredMonth >= StudyRules.MonthLimit(s) ||
                    e.contract.hiredMonth > s.month || e.contract.dailyHours < 4 || e.contract.dailyHours > 10 ||
                    e.contract.weeklyDaysOff < 1 || e.contract.weeklyDaysOff > 4 || e.wage < MinimumWage || e.wage > MaximumWage))
                    throw new InvalidDataException("保存内の従業員の契約条件が不正です。");
        }
    }
}
