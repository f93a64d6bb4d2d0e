/*
 * Provides the sandbox mode's fresh save, the rule that unlocks it, and an automatic
 * service-policy planner. SandboxUnlock writes a small JSON record, with a one-time backup, once a
 * qualifying save is observed. If no record can be read, Available scans the main, manual and auto
 * save files, including their .bak copies, and writes the record from the first qualifying save.
 * SimpleServicePolicyRules turns a Budget, Standard or Premium choice into full settings. Build
 * estimates daily guests from demand and bed capacity, lowers the service style and meal quality
 * until staff and facilities can cover them, then sets prices from the month's market figures.
 * Materialize writes that plan into a save, and ApplyToCopy does so on a copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DralaRo {
    // An optional sandbox, not part of the official career rules.
    // Starting one creates a new save; it never edits a career save in place.
    public static class SandboxRules {
        public const long InitialFunds = 1000000000L;
        /// <summary>
        /// Cash is assigned after Configure, so the save keeps InitialFunds whatever Configure set.
        /// </summary>
        public static StudySave New(int? seed = null) {
            var save = StudySave.New(seed);
            JapanEconomy.Configure(save, EconomyEra.Practice, EconomyDifficulty.Standard);
            save.sandbox = true;
            save.cash = InitialFunds;
            save.innName = "検証用の温泉街";
            return save;
        }
    }

    // Unlocking is small, local and separate from the career save:
    // winning the final competition on an eligible difficulty unlocks the sandbox.
    public static class SandboxUnlock {
        public const string Requirement = "難易度「風まかせ」以上で、3年目の最終品評会に優勝すると解放";
        public static string ProfilePath {
            get { return Path.Combine(StudyStorage.RootFolder, "sandbox-unlock-v1.json"); }
        }
        /// <summary>
        /// Standard, Severe and Storm are the only difficulties that unlock the sandbox.
        /// </summary>
        public static bool EligibleDifficulty(EconomyDifficulty d) {
            return d == EconomyDifficulty.Standard || d == EconomyDifficulty.Severe || d == EconomyDifficulty.Storm;
        }
        public static bool Qualifies(StudySave save) {
            return save != null && JapanEconomy.Enabled(save) && EligibleDifficulty(save.difficulty) &&
                InnCompetition.Champion(save);
        }
        /// <summary>
        /// Any failure, whether a missing file, bad JSON or an IO error, counts as no record. A
        /// record counts only with schema 1, unlocked set, and an eligible difficulty.
        /// </summary>
        static bool ReadRecord(string path) {
            try {
                var record = JsonUtility.FromJson<Record>(File.ReadAllText(path));
                return record != null && record.schema == 1 && record.unlocked && EligibleDifficulty(record.difficulty);
            } catch(Exception) { return false; }
        }
        static bool Recorded() {
            return ReadRecord(ProfilePath) || ReadRecord(ProfilePath + ".bak");
        }
        /// <summary>
        /// Nothing is written when the save does not qualify or a readable record already exists.
        /// The backup copy is made only if none exists, so an existing .bak is never overwritten.
        /// Failures are logged rather than thrown, because Available can recover the unlock later
        /// from a cleared save.
        /// </summary>
        internal static void ObserveSaved(StudySave save) {
            if(!Qualifies(save) || Recorded()) return;
            try {
                var record = new Record {
                    unlocked = true,
                    difficulty = save.difficulty,
                    townId = save.townId,
                    earnedUtc = DateTime.UtcNow.ToString("O")
                };
                StudyStorage.WriteAtomic(ProfilePath, JsonUtility.ToJson(record, true), true);
                if(!File.Exists(ProfilePath + ".bak")) File.Copy(ProfilePath, ProfilePath + ".bak");
            } catch(Exception e) {
                Debug.LogWarning("自由建築の解放記録を保存できませんでした。クリア済みセーブから再確認します：" + e.Message);
            }
        }
        /// <summary>
        /// The paths are yielded lazily in this order: the main save, manual slots 1 to 10, then
        /// auto-1 to auto-3 in each subfolder of Auto. The Auto folder is listed only when
        /// enumeration reaches it, so its IO errors surface inside Available's try block.
        /// </summary>
        static IEnumerable<string> ExistingPaths() {
            yield return StudyStorage.FileName;
            for(int slot = 1; slot <= 10; slot++) yield return StudySaveLibrary.ManualPath(slot);
            string root = Path.Combine(StudyStorage.RootFolder, "Auto");
            if(!Directory.Exists(root)) yield break;
            foreach(string dir in Directory.GetDirectories(root))
                for(int ordinal = 1; ordinal <= 3; ordinal++)
                    yield return Path.Combine(dir, "auto-" + ordinal + ".json");
        }
        /// <summary>
        /// Returns null for a missing file, a save that fails validation or does not qualify, or
        /// any exception.
        /// </summary>
        static StudySave ReadClear(string path) {
            try {
                if(!File.Exists(path)) return null;
                var save = StudyStorage.ReadValidated(path);
                return Qualifies(save) ? save : null;
            } catch(Exception) { return null; }
        }
        /// <summary>
        /// Demo mode never offers the sandbox. Otherwise the stored record is checked first, and
        /// then each save path is tried, with its .bak as a fallback. The first qualifying save
        /// writes the record under the storage lock and returns true, even if that write fails.
        /// </summary>
        public static bool Available() {
            if(StudyDemo.Enabled) return false;
            if(Recorded()) return true;
            try {
                foreach(string path in ExistingPaths()) {
                    var save = ReadClear(path) ?? ReadClear(path + ".bak");
                    if(save == null) continue;
                    StudyStorage.Locked(() => { ObserveSaved(save); return true; });
                    return true;
                }
            } catch(Exception e) {
                Debug.LogWarning("自由建築のクリア記録を確認できませんでした：" + e.Message);
            }
            return false;
        }

        [Serializable]
        sealed class Record {
            public bool unlocked;
            public EconomyDifficulty difficulty;
            public string townId;
            public string earnedUtc;
            public int schema = 1;
        }
    }

    // Existing settings and operations remain the single implementation; this
    // module merely chooses a complete assessment profile.
    public sealed class SimpleServicePolicyPlan {
        /// <summary>
        /// This is a plan from Build; Materialize copies its settings, meal and amenity quality
        /// into a save.
        /// </summary>
        public ServicePolicyMode mode;
        public ServicePolicySettings settings;
        public int mealQuality, amenityQuality;
        public string[] notes;
        public float estimatedGuestsPerDay;
    }

    public static class SimpleServicePolicyRules {
        /// <summary>
        /// This is an enum range check, so only Budget, Standard, Premium and any values ordered
        /// between them count as automatic.
        /// </summary>
        public static bool Active(StudySave save) {
            return save != null && save.servicePolicyMode >= ServicePolicyMode.Budget &&
                   save.servicePolicyMode <= ServicePolicyMode.Premium;
        }
        // Effective assessment profile.
        public static ServicePolicyMode AssessmentStyle(StudySave save) {
            // A null save reads as Manual. A manual save reports its stored assessment style
            // rather than its policy mode.
            return Active(save) ? save.servicePolicyMode : save == null ? ServicePolicyMode.Manual : save.serviceAssessmentStyle;
        }
        public static string Name(ServicePolicyMode mode) {
            switch(mode) {
                case ServicePolicyMode.Budget: return "お手頃・気軽";
                case ServicePolicyMode.Standard: return "標準・くつろぎ";
                case ServicePolicyMode.Premium: return "上質・手厚い";
                default: return "手動設定";
            }
        }
        public static void ValidateState(StudySave save) {
            // Rejects a null save and any mode or style value outside the enum.
            if(save == null || !Enum.IsDefined(typeof(ServicePolicyMode), save.servicePolicyMode) ||
               !Enum.IsDefined(typeof(ServicePolicyMode), save.serviceAssessmentStyle)) {
                throw new System.IO.InvalidDataException("保存内の経営方針の自動調整モードが不正です。");
            }
        }
        // Must be called on a transaction-private candidate before it is
        // committed. In manual mode there is deliberately no hidden override.
        public static StudySave ApplyToCopy(StudySave save) {
            if(!Active(save)) return save;
            var candidate = save.ServicePolicyCopy();
            Materialize(candidate);
            return candidate;
        }
        public static void Materialize(StudySave save) {
            if(!Active(save)) return;
            var plan = Build(save, save.servicePolicyMode);
            save.servicePolicy = plan.settings;
            save.meal = plan.mealQuality;
            save.amenities = plan.amenityQuality;
            // The assessment style is overwritten with the mode, which is what AssessmentStyle
            // reports while the mode is active.
            save.serviceAssessmentStyle = save.servicePolicyMode;
        }

        static float StyleWork(ServiceStyle style) {
            return style == ServiceStyle.Attentive ? 1.5f : style == ServiceStyle.Self ? 0.6f : 1f;
        }
        /// <summary>
        /// The value is clamped, rounded to the nearest 100, then clamped again, because rounding
        /// can leave the bounds. Example: 9449 becomes 9400, and 10070 with a 10000 maximum stays
        /// 10000.
        /// </summary>
        static int Price(float value, int minimum = 0, int maximum = 100000) {
            return Mathf.Clamp(Mathf.RoundToInt(Mathf.Clamp(value, minimum, maximum) / 100f) * 100, minimum, maximum);
        }

        public static SimpleServicePolicyPlan Build(StudySave save, ServicePolicyMode mode) {
            // Manual mode returns the current settings, meal and amenity levels with no notes and
            // a zero guest estimate.
            if(save == null) throw new ArgumentNullException("save");
            if(!Enum.IsDefined(typeof(ServicePolicyMode), mode)) throw new ArgumentOutOfRangeException("mode");
            var current = ServicePolicyRules.Current(save);
            var result = new SimpleServicePolicyPlan {
                mode = mode,
                settings = current,
                mealQuality = save.meal,
                amenityQuality = save.amenities,
                notes = Array.Empty<string>()
            };
            if(mode == ServicePolicyMode.Manual) return result;

            var connected = StudyRules.Connected(save);
            var snap = JapanEconomy.Current(save);
            var tuning = EconomyTuning.Current(save);
            int capacity = connected.Sum(b => StudyRules.Def(b.kind).beds);
            // The month is capped one below the month limit before its day count is looked up.
            int days = StudyRules.Days(Math.Min(save.month, StudyRules.MonthLimit(save) - 1));
            bool kitchen = connected.Any(b => b.kind == BuildingKind.Kitchen);
            bool dining = connected.Any(b => InnExpansion.Dining(b.kind));
            bool bath = connected.Any(b => b.kind == BuildingKind.Bath || b.kind == BuildingKind.OpenBath ||
                                          GuestRoomRules.PrivateBathShare(b.kind) > 0f);
            bool townPrograms = connected.Count(b => TownEconomy.IsTownFacility(b.kind)) >= 2;
            float cookingBase = connected.Count(b => b.kind == BuildingKind.Kitchen) * 12;
            float cooking = Mathf.Min(cookingBase, StudyRules.StaffDailyCapacity(save, StaffRole.Cooking));
            float waiting = StudyRules.StaffDailyCapacity(save, StaffRole.Service);
            float reception = StudyRules.StaffDailyCapacity(save, StaffRole.Reception);
            float seasonEffect = StudyRules.Season(save.month);
            float households = snap.food * .30f + snap.energy * .20f + snap.wages * .50f;
            // Rate factors stay within bounds. Market pressure is held between 0.75 and 1.6, and
            // season moves prices by at most 6 percent. Reputation scales prices from 0.937 at 0
            // to 1.087 at 100, with 42 as neutral.
            float rateFactor = Mathf.Clamp(snap.spending * .65f + households * .35f, .75f, 1.6f);
            float seasonFactor = Mathf.Clamp(1f + (seasonEffect - 1f) * .14f, .94f, 1.06f);
            float reputationFactor = 1f + Mathf.Clamp(save.reputation - 42, -42, 58) * .0015f;
            // Target indexes the three-entry quality and price tables, so it must fall in 0..2 for
            // every non-manual mode.
            int target = (int)mode - 1;

            var notes = new List<string>();
            // Advertising and tie-up campaigns raise the expected demand.
            float differentiation = 1f;
            if(CampaignRules.Active(save)) {
                var marketingCampaign = CampaignRules.Current(save);
                // The advertising bonus is capped at 0.40, which a budget of 320,000 already
                // reaches. A tie-up adds 0.08 per unit of campaign scale.
                if(CampaignRules.HasAdvertising(save)) differentiation += Mathf.Clamp(marketingCampaign.budget / 800000f, 0f, .40f);
                if(CampaignRules.TieUpActive(marketingCampaign, save.month)) differentiation += .08f * marketingCampaign.scale;
            }
            float roomDemand = (105f + save.reputation * 2.6f + save.advertising * 55) * seasonEffect *
                               snap.Travel * (tuning.lodgingDemand / 100f) * differentiation;
            roomDemand *= mode == ServicePolicyMode.Premium ? .9f : mode == ServicePolicyMode.Budget ? 1.18f : 1f;
            // Demand is spread across the month's days, floored at 0 and capped by bed capacity.
            // Example: demand 900 over 30 days gives 30 guests, which a 20-bed inn cuts to 20.
            float guests = Mathf.Min(capacity, Mathf.Max(0f, roomDemand / days));
            result.estimatedGuestsPerDay = guests;

            float peak = guests * 1.15f;
            ServiceStyle initialStyle = mode == ServicePolicyMode.Premium ? ServiceStyle.Attentive :
                mode == ServicePolicyMode.Budget ? ServiceStyle.Self : ServiceStyle.Standard;
            ServiceStyle style = initialStyle;

            // The closure reads style at call time, so meal checks use the style left after the
            // downgrade loop below. Quality indexes three-entry cost and wage tables. A meal fits
            // only if cooking covers food work, waiting covers service work, and dining seats
            // cover the larger sitting.
            bool MealFits(int quality, bool morning, bool evening) {
                if(guests < .001f || !kitchen || !dining || cooking < .001f || waiting < .001f) return false;
                float cost = new[] { .80f, 1.00f, 1.30f }[quality];
                float wage = new[] { .90f, 1.00f, 1.20f }[quality];
                float breakfastMeals = morning ? peak * .85f : 0f;
                float dinnerMeals = evening ? peak * .85f : 0f;
                float foodWork = (breakfastMeals * .40f + dinnerMeals * .70f) * cost;
                float serviceWork = (peak * .25f + (breakfastMeals + dinnerMeals) * .45f * wage * InnExpansion.DiningWork(connected)) *
                                    StyleWork(style) + peak * .10f;
                return cooking >= foodWork && waiting >= serviceWork &&
                       InnExpansion.DiningCapacity(connected) >= Mathf.Max(breakfastMeals, dinnerMeals);
            }

            float roomRate0;
            // Room prices are computed on demand from roomRate0. roomRate0 is assigned before this
            // function is first called.
            int roomRate(BuildingKind kind) { return Price(roomRate0 * GuestRoomRules.BaseRateMultiplier(kind), ServicePolicyRules.MinimumRate, ServicePolicyRules.MaximumRate); }
            // Availability comes before cost. Never choose a style that would
            // knowingly publish an unavailable reception promise.
            while(style > ServiceStyle.Self && (reception < peak * StyleWork(style) * 1.15f ||
                                                      waiting < peak * .35f * StyleWork(style))) {
                style--;
            }
            result.settings.service = style;
            if(style != initialStyle) notes.Add("受付・給仕の人手に合わせ、接客を" + (style == ServiceStyle.Standard ? "標準対応" : "セルフ中心") + "に調整します。");

            int targetQuality = target;
            bool foundBreakfast = false;
            bool foundDinner = false;
            // Budget stays breakfast-only.
            if(mode != ServicePolicyMode.Budget) {
                for(int q = target; q >= 0; q--) {
                    if(MealFits(q, true, true)) { targetQuality = q; foundBreakfast = foundDinner = true; break; }
                }
            }
            if(!foundBreakfast) for(int q = target; q >= 0; q--) if(MealFits(q, true, false)) { targetQuality = q; foundBreakfast = true; break; }
            if(!foundBreakfast) targetQuality = 0;
            result.settings.breakfastEnabled = foundBreakfast;
            result.settings.dinnerEnabled = foundDinner;
            result.mealQuality = targetQuality;
            if(!foundBreakfast) notes.Add(guests < .001f ? "接続された客室がないため、食事提供は停止しています。" : "厨房・食事処・担当者の余裕が足りず、食事は提供しません。");
            else if(!foundDinner && mode != ServicePolicyMode.Budget) notes.Add("食事の負担を抑え、朝食のみ提供します。朝夕食を整えると方針に合う料理評価を伸ばせます。");
            else if(targetQuality < target) notes.Add("厨房・給仕の余裕に合わせて、料理を" + (targetQuality == 0 ? "定食" : "季節の御膳") + "に調整します。");
            else notes.Add(mode == ServicePolicyMode.Budget ? "朝食を基本に、気軽な滞在を案内します。品評会は宿泊客の街での食事も評価します。" : "朝夕の食事を、設備と担当者が支えられる内容で提供します。");

            result.settings.amenities = mode == ServicePolicyMode.Budget ? AmenityPolicy.OnRequest : AmenityPolicy.Included;
            result.amenityQuality = target;
            result.settings.partyTarget = mode == ServicePolicyMode.Premium ? PartyTarget.Couple : PartyTarget.Any;
            // Budget always targets value-seekers. Premium targets food only with dinner at top
            // quality. Otherwise a bath, then two or more town facilities, then any purpose
            // decides the target.
            result.settings.purposeTarget = mode == ServicePolicyMode.Budget ? ServicePurposeTarget.Value :
                (mode == ServicePolicyMode.Premium && foundDinner && targetQuality == 2) ? ServicePurposeTarget.Food :
                bath ? ServicePurposeTarget.HotSpring : townPrograms ? ServicePurposeTarget.Walking : ServicePurposeTarget.Any;

            // Example: Standard starts at 9500. That base is cut 8 percent after a drop to Self, 4
            // percent after a drop to Standard, and 4 percent without a bath. Market factors of
            // 1.1, 1.0 and 1.03 then give 10763.5, which rounds to 10800 for a kind whose
            // multiplier is 1.
            roomRate0 = new[] { 7000f, 9500f, 12500f }[target];
            if(style != initialStyle) roomRate0 *= style == ServiceStyle.Self ? .92f : .96f;
            if(!bath) roomRate0 *= .96f;
            roomRate0 *= rateFactor * seasonFactor * reputationFactor;
            result.settings.roomRate = roomRate(BuildingKind.Room);
            result.settings.suiteRate = roomRate(BuildingKind.Suite);
            result.settings.lodgeRate = roomRate(BuildingKind.Lodge);
            result.settings.detachedRate = roomRate(BuildingKind.DetachedRoom);
            result.settings.detachedBathRate = roomRate(BuildingKind.DetachedBathRoom);
            result.settings.familyRate = roomRate(BuildingKind.FamilyRoom);
            result.settings.singleRate = roomRate(BuildingKind.SingleRoom);
            result.settings.japaneseWesternRate = roomRate(BuildingKind.JapaneseWesternRoom);
            result.settings.openAirBathRate = roomRate(BuildingKind.OpenAirBathRoom);

            float mealFactor = Mathf.Clamp(snap.food * .65f + snap.spending * .35f, .75f, 1.6f);
            // Meal prices follow the chosen quality and are set even when a meal is disabled.
            // Breakfast is capped at 10000 and dinner at 20000.
            result.settings.breakfastPrice = Price(new[] { 800f, 1200f, 1800f }[targetQuality] * mealFactor, 0, 10000);
            result.settings.dinnerPrice = Price(new[] { 2000f, 3500f, 5500f }[targetQuality] * mealFactor, 0, 20000);
            notes.Add("料金は今月の季節・物価・評判をもとに調整します。黒字や満室を保証するものではありません。" );
            // Normalization runs last, so it has the final say over every field chosen above.
            result.settings = ServicePolicyRules.Normalize(result.settings);
            result.notes = notes.ToArray();
            return result;
        }
    }
}
