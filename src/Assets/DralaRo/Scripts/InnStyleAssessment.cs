/*
 * Rescores the room, dining and service categories of an InnAssessment against the service style
 * chosen for assessment. Other categories keep their points. Apply is the entry point: it returns
 * at once unless Applies accepts the report, resets every criteria text from InnCompetition, then
 * rewrites categories 0 and 2 and scales category 3. Category 3 points are multiplied in place, so
 * they must already hold a score before Apply runs. The private helpers turn raw ratios into
 * clamped unit values, 0–100 points and percent strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    public static class InnStyleAssessment
    {
        /// <summary>
        /// Share of overnight visitors who must dine in town for full coverage; with 100 visitors,
        /// 45 diners give 1.0.
        /// </summary>
        public const float DiningCoverageTarget = 0.45f;
        public const float CookSkillTarget = 85f;
        public const float TownDiningSatisfactionTarget = 90f;
        private const float StandardSelfFactor = 0.75f;
        private const float PremiumStandardFactor = 0.85f;
        private const float PremiumSelfFactor = 0.65f;

        /// <summary>
        /// Room quality ratio each style expects; Budget's 0 makes Apply skip the quality division
        /// and give that half of roomConsistency full credit.
        /// </summary>
        private static float RoomQualityTarget(ServicePolicyMode mode)
        {
            return mode == ServicePolicyMode.Budget ? 0f
                : mode == ServicePolicyMode.Standard ? 0.35f : 0.8f;
        }
        /// <summary>
        /// Satisfaction at which the satisfaction half of roomConsistency reaches 1; a satisfaction
        /// of 40 maps to 0.
        /// </summary>
        private static float SatisfactionTarget(ServicePolicyMode mode)
        {
            return mode == ServicePolicyMode.Budget ? 85
                : mode == ServicePolicyMode.Standard ? 90 : 95;
        }
        private static string Percent(float value)
        {
            return $"{value * 100:0}%";
        }
        private static int Points(float value)
        {
            return Mathf.Clamp(Mathf.RoundToInt(value), 0, 100);
        }
        /// <summary>
        /// Maps NaN and infinities to 0 and clamps to 0..1, so a division by a zero or tiny
        /// denominator scores nothing instead of spreading.
        /// </summary>
        private static float Unit(float value)
        {
            return float.IsNaN(value) || float.IsInfinity(value) ? 0f : Mathf.Clamp01(value);
        }
        /// <summary>
        /// Share of meals actually served: 8 served and 2 missed give 0.8. A disabled meal or none
        /// served scores 0, and negative missed counts are treated as 0.
        /// </summary>
        private static float MealDelivery(bool enabled, int served, int missed)
        {
            if (!enabled || served <= 0) return 0f;
            return Unit(served / (float)Math.Max(1, served + Math.Max(0, missed)));
        }
        /// <summary>
        /// The assessment style wins unless it is Manual, in which case the live policy mode is
        /// used; a null report yields Manual.
        /// </summary>
        public static ServicePolicyMode Style(MonthReport report)
        {
            return report == null ? ServicePolicyMode.Manual
                : report.serviceAssessmentStyle == ServicePolicyMode.Manual
                    ? report.servicePolicyMode : report.serviceAssessmentStyle;
        }
        /// <summary>
        /// Requires a valid policy with settings and a style between Budget and Premium by enum
        /// order; Apply does nothing otherwise.
        /// </summary>
        public static bool Applies(MonthReport report)
        {
            return report?.servicePolicy?.Valid == true && report.servicePolicy.settings != null
                && Style(report) >= ServicePolicyMode.Budget
                && Style(report) <= ServicePolicyMode.Premium;
        }
        /// <summary>
        /// Fraction of category 3 points kept when staff give less service than the style promises.
        /// Budget never reduces; Premium keeps 0.85 with Standard service and 0.65 with any service
        /// other than Attentive or Standard.
        /// </summary>
        private static float ServicePromise(ServicePolicyMode mode, ServiceStyle actual)
        {
            switch (mode)
            {
                case ServicePolicyMode.Budget:
                    return 1f;
                case ServicePolicyMode.Standard:
                    return actual != ServiceStyle.Self ? 1f : StandardSelfFactor;
                default:
                    return actual == ServiceStyle.Attentive ? 1f
                        : actual == ServiceStyle.Standard ? PremiumStandardFactor
                        : PremiumSelfFactor;
            }
        }
        /// <summary>
        /// Counts trips with guests that used at least one connected, undamaged, visited food
        /// facility (catalogue category 2). Returns the total diners and the distinct kinds of food
        /// building used. It also returns coverage against DiningCoverageTarget and average trip
        /// satisfaction mapped from 40→0 to 90→1, so 65 gives 0.5.
        /// </summary>
        private static (int diners, int kinds, float coverage, float satisfactionCoverage) TownDining(
            StudySave save, MonthReport report)
        {
            var foodIds = new HashSet<int>(
                (report.town?.facilities ?? new List<TownFacilityResult>()).Where(f => f.connected
                    && !f.fireDamaged && f.visits > 0).Where(f => save.buildings.Any(b => b.id == f.buildingId
                    && FacilityCatalogue.Category(b.kind) == 2))
                .Select(f => f.buildingId));
            var trips = (report.town?.trips ?? new List<TownTrip>()).Where(t =>
                t.guests > 0 && t.facilityIds.Any(foodIds.Contains)).ToArray();
            // Ids in foodIds were already matched to an existing building, so First always finds
            // one.
            int kinds = trips.SelectMany(t => t.facilityIds.Where(foodIds.Contains).Distinct()
                .Select(id => save.buildings.First(b => b.id == id).kind)).Distinct().Count();
            int visitors = Math.Max(0, report.town?.overnightVisitors ?? 0);
            int diners = trips.Sum(t => t.guests);
            // Zero visitors give zero coverage; otherwise 36 diners of 100 visitors give 36 / 45 =
            // 0.8.
            float coverage = visitors == 0 ? 0f : Unit(diners / (visitors * DiningCoverageTarget));
            float satisfactionCoverage = trips.Length == 0 ? 0f
                : Unit(((float)trips.Average(t => t.satisfaction) - 40f) / 50f);
            return (diners, kinds, coverage, satisfactionCoverage);
        }
        public static void Apply(StudySave save, MonthReport report, InnAssessment score,
            float roomQualityRatio, float gardenRatio, float cookSkill)
        {
            if (!Applies(report)) return;
            var mode = Style(report);
            var serving = report.servicePolicy;
            var settings = serving.settings;
            // Promise level is one below the mode's enum value. Quality is later compared as
            // (quality + 1) / (promise + 1), so quality equal to the promise scores 1.
            int promise = (int)mode - 1;
            string label = SimpleServicePolicyRules.Name(mode);
            // Rebuilds every criteria text from the legacy wording first, so the append to
            // category 3 starts from a fresh string.
            score.criteria = Enumerable.Range(0, InnCompetition.CategoryCount)
                .Select(i => InnCompetition.LegacyCriteriaFor(report, i)).ToArray();
            float fairQualityTarget = RoomQualityTarget(mode);
            float satisfactionTarget = SatisfactionTarget(mode);
            score.criteria[0] = $"{label}：清掃の充足を全体に掛けます。基本35点、約束した備品20点、客室品質と宿泊満足20点、近くの庭15点、料金の妥当性10点。"
                + (mode == ServicePolicyMode.Budget ? $"簡素な備品と基本客室でも、満足{satisfactionTarget:0}点が目安。"
                : $"品質は上級客室換算{Percent(fairQualityTarget)}、満足{satisfactionTarget:0}点が目安。")
                + "備品は方式の品質・提供方法、庭は1室2つまで。安売りだけでは満点になりません。";
            // Average of quality fit and satisfaction fit. Standard example: quality 0.175 of
            // target 0.35 gives 0.5, and satisfaction 65 gives (65−40)/(90−40) = 0.5, so the
            // result is 0.5.
            float roomConsistency = ((fairQualityTarget == 0 ? 1 : Unit(roomQualityRatio / fairQualityTarget))
                + Unit((report.satisfaction - 40) / (satisfactionTarget - 40))) * 0.5f;
            float amenityConsistency = Unit((serving.amenityQuality + 1f) / (promise + 1f));
            // Non-Budget styles promise included amenities, so any other amenity policy halves the
            // score; Budget is halved only when amenities are paid.
            if (mode != ServicePolicyMode.Budget && settings.amenities != AmenityPolicy.Included)
                amenityConsistency *= 0.5f;
            if (mode == ServicePolicyMode.Budget && settings.amenities == AmenityPolicy.Paid)
                amenityConsistency *= 0.5f;
            // Rate the inn could justify: a base, plus reputation and room-quality terms, plus
            // meal and service adjustments, times market spending (1 without market data).
            float expectedAdr = (12500 + save.reputation * 35 + Math.Max(0f, roomQualityRatio) * 15f * 160f
                + (settings.breakfastEnabled ? 600 : 0) + (settings.dinnerEnabled ? 1800 : 0)
                + (settings.service == ServiceStyle.Attentive ? 1200 : settings.service == ServiceStyle.Self ? -900 : 0))
                * (report.market?.spending ?? 1f);
            var beds = StudyRules.Connected(save).Where(b => GuestRoomRules.IsRoom(b.kind)).ToArray();
            int bedCount = beds.Sum(b => StudyRules.Def(b.kind).beds);
            // Bed-weighted average of the per-kind policy rates; with no connected room beds the
            // flat room rate is used.
            float policyAdr = bedCount == 0 ? settings.roomRate
                : (float)beds.Sum(b => (double)StudyRules.Def(b.kind).beds * ServicePolicyRules.Rate(settings, b.kind)) / bedCount;
            float mealValue = serving.personNights <= 0 ? 0f
                : (serving.breakfastRevenue + serving.dinnerRevenue) / (float)serving.personNights;
            // Full marks while the expected rate covers the room rate plus meal revenue per
            // person-night. Charging more lowers it in proportion: 15000 expected against 20000
            // charged gives 0.75. Max keeps the divisor at least 1.
            float priceFit = Unit(expectedAdr / Math.Max(1f, policyAdr + mealValue));
            // At most 100 points, scaled by cleaning: every part at 1 with cleaning 0.8 gives 80.
            // A month with no nights scores 0.
            score.points[0] = report.nights <= 0 ? 0 : Points((35
                + 20 * amenityConsistency + 20 * roomConsistency + 15 * Unit(gardenRatio) + 10 * priceFit)
                * Unit(report.cleaningRatio));
            score.details[0] = $"{label}・備品の約束 {amenityConsistency:P0}・客室の快適さ {roomConsistency:P0}\n"
                + $"清掃 {report.cleaningRatio:P0}・庭 {gardenRatio:P0}・料金の妥当性 {priceFit:P0}";
            // Shows the hint for the first check below 95%, starting with cleaning.
            score.hints[0] = report.cleaningRatio < .95f ? "清掃担当や洗濯室で、実際の清掃不足を直しましょう。"
                : amenityConsistency < .95f ? "方針に合う備品の品質と提供方法を整えましょう。"
                : roomConsistency < .95f ? "客室の品質と宿泊客の満足を確認。豪華さの目安は経営方針で異なります。"
                : gardenRatio < .95f ? "客室の近くに庭を添えると、安価な客室でもくつろぎを育てられます。"
                : "料金の妥当性と、清潔で落ち着ける客室を維持しましょう。";

            var town = TownDining(save, report);
            // Two different kinds of food building give full kind coverage; one gives 0.5.
            float kindCoverage = Unit(town.kinds / 2f);
            // Coverage counts twice. For example, coverage 0.8, one kind and full satisfaction
            // give (40 + 12.5 + 25) × 0.8 = 62.
            float townDining = (50 * town.coverage + 25 * kindCoverage + 25 * town.satisfactionCoverage)
                * town.coverage;
            float breakfastDelivery = MealDelivery(settings.breakfastEnabled,
                serving.breakfastMeals, serving.unservedBreakfasts);
            float dinnerDelivery = MealDelivery(settings.dinnerEnabled,
                serving.dinnerMeals, serving.unservedDinners);
            // The weaker of cooking and dining capacity limits every meal score.
            float mealInfrastructure = Unit(Math.Min(report.cookingRatio, report.diningRatio));
            float cookSkillRatio = Unit(cookSkill / CookSkillTarget);
            if (mode == ServicePolicyMode.Budget)
            {
                // For Budget, breakfast is optional: the score is the larger of town dining alone
                // and a 60/40 blend, so a weak breakfast never pulls it below townDining.
                float staffedBreakfast = (70 + 30 * cookSkillRatio) * breakfastDelivery * mealInfrastructure;
                score.points[2] = report.nights <= 0 ? 0 : Points(Math.Max(townDining,
                    0.6f * staffedBreakfast + 0.4f * townDining));
                score.criteria[2] = $"お手頃の食事体験：宿泊客の街飲食利用{Percent(DiningCoverageTarget)}で利用率の目安。"
                    + $"飲食利用率50点、実際に利用した飲食2種類で25点、その利用客の街歩き満足{TownDiningSatisfactionTarget:0}で25点に、利用率の充足を掛けます。"
                    + $"朝食は基本70点＋料理技能{CookSkillTarget:0}で30点に、提供できた割合と調理・食事処の充足を掛けます。街飲食の点と、朝食60%＋街飲食40%の高い方を採用。素泊まりも実利用があれば評価。置いただけ・日帰り客だけの利用は加点しません。";
                score.hints[2] = town.diners == 0
                    ? "宿泊客が実際に利用できる飲食店を、歩ける距離と予算で整えましょう。朝食を出す場合は厨房・料理担当・給仕も必要です。"
                    : town.coverage < .95f ? "宿泊客が街で食事を楽しめているか確認。道・距離・予算・店の受入枠を見直せます。"
                    : town.kinds < 2 ? "宿泊客に実際に利用される種類の異なる飲食店を組み合わせましょう。"
                    : "宿泊客の街での食事と、提供する朝食の質を維持しましょう。";
            }
            else
            {
                // Both meals weigh equally, so a disabled meal delivers 0 and halves hospitality.
                float mealHospitality = (breakfastDelivery + dinnerDelivery) * 0.5f;
                float mealQuality = Unit((serving.mealQuality + 1f) / (promise + 1f));
                // Hospitality is also applied as a final multiplier, so delivery shortfalls count
                // twice.
                score.points[2] = report.nights <= 0 ? 0 : Points((45 * mealHospitality + 25 * mealQuality
                    + 20 * cookSkillRatio + 10 * kindCoverage) * mealInfrastructure * mealHospitality);
                score.criteria[2] = $"{label}：朝夕食の提供の充足45点、約束した料理品質25点、疲労込みの料理技能{CookSkillTarget:0}で20点、宿泊客が利用した街の飲食2種類で10点。全体に調理・食事処と朝夕食提供の充足を掛けます。"
                    + (mode == ServicePolicyMode.Standard ? "季節の御膳が品質の目安。" : "会席料理が品質の目安。") + "食事を停止して負担を減らしても、約束した食事の評価は上がりません。";
                score.hints[2] = mealHospitality < .95f ? "方針が約束する朝食と夕食を実際に届けられているか確認。厨房・料理担当・給仕・席を整えましょう。"
                    : mealQuality < .95f ? "方針に合う料理を提供できる人員と設備を整えましょう。"
                    : mealInfrastructure < .95f ? "実際の調理や食事処の不足を解消しましょう。"
                    : "料理担当の実力と、宿泊客が利用できる街の飲食を育てましょう。";
            }
            score.details[2] = $"{label}・朝食の提供 {breakfastDelivery:P0}・夕食の提供 {dinnerDelivery:P0}\n"
                + $"料理技能 {cookSkill:F0}・宿泊客の街飲食 {town.diners}人 / {report.town?.overnightVisitors ?? 0}人"
                + $"・{town.kinds}種類\n"
                + $"街飲食の利用率充足 {town.coverage:P0}・食事利用客の街歩き満足の充足 {town.satisfactionCoverage:P0}";

            float promiseRatio = ServicePromise(mode, settings.service);
            // Scales category 3 points, computed before Apply, by the promise ratio; no nights
            // forces 0.
            score.points[3] = report.nights <= 0 ? 0 : Points(score.points[3] * promiseRatio);
            score.criteria[3] += " 審査方針で約束した接客も評価。手動に切り替えても基準は維持。標準がセルフに縮小すると"
                + $"{Percent(StandardSelfFactor)}、上質が標準に縮小すると{Percent(PremiumStandardFactor)}、セルフに縮小すると{Percent(PremiumSelfFactor)}。お手頃はセルフ中心を約束します。";
            score.details[3] += $"\n方針の接客を実施 {promiseRatio:P0}";
            // The hint is replaced only when service was cut; otherwise the earlier hint stays.
            if (promiseRatio < 1f)
                score.hints[3] = "人手不足で方針が約束する接客を縮小しています。受付・給仕の人員と疲労を確認しましょう。";
        }
    }
}
