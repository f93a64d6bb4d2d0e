/*
 * Campaign rules for a monthly advertising budget and an optional tie-up event: they clean up
 * saved plans, turn them into booking and day-visitor multipliers, score each month's results, and
 * reject inconsistent saves. Current normalizes the saved plan against the save's month limit.
 * Facilities builds a Readiness from connected, undamaged buildings and the service policy. Lift
 * and Evaluate both rely on that Readiness, so fit and venue capacity shape both demand and
 * participants. ValidateReport re-derives the fields Evaluate writes. LockedContract reads report
 * history so that a tie-up already under way cannot be altered mid-contract.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DralaRo {
    public static class CampaignRules {
        /// <summary>
        /// Preset monthly budget steps, running from zero up to the MaximumBudget value.
        /// </summary>
        public static readonly long[] Budgets = { 0, 50000, 120000, 300000, 600000, 1000000 };
        /// <summary>
        /// Name indexes this by (int)CampaignMedia, so the entry order has to follow the enum's
        /// numeric values.
        /// </summary>
        public static readonly string[] MediaNames = { "なし", "ネット広告", "予約サイト特集", "雑誌・テレビ", "旅行系配信者招待" };
        public static readonly string[] PurposeNames = { "宿全体", "温泉とくつろぎ", "料理", "家族旅行", "遊びと交流" };
        /// <summary>
        /// Name indexes this by (int)CampaignTieUp, so the entry order has to follow the enum.
        /// </summary>
        public static readonly string[] TieUpNames = { "なし", "架空アニメタイアップ", "アイドル撮影会", "アイドルライブ", "アイドル交流宿泊", "地元企業共同企画" };
        public static readonly string[] ScaleNames = { "小規模", "中規模", "大規模" };
        public const long MaximumBudget = 1000000;
        /// <summary>
        /// Upper bound for every stored yen amount and for the summed cost and revenue totals in
        /// ValidateReport.
        /// </summary>
        public const long MaximumMoney = 1000000000000;
        /// <summary>
        /// Longest contract in months; Normalize and ValidatePlan both enforce it.
        /// </summary>
        public const int MaximumMonths = 3;
        public const int MaximumScale = 3;
        /// <summary>
        /// Cap on venue capacity in Facilities and on report capacity in ValidateReport.
        /// </summary>
        public const int MaximumParticipants = 2000;
        /// <summary>
        /// Lift clamps the overnight multiplier to at most this value and the day-visitor
        /// multiplier to MaximumDayVisitorMultiplier.
        /// </summary>
        public const float MaximumDemandMultiplier = 1.75f;
        public const float MaximumDayVisitorMultiplier = 1.9f;
        // 保存された月限に合わせて必ず clamp する。保存されたままの契約期間は使わない。
        public static CampaignPlan Normalize(CampaignPlan p, int monthLimit = StudyRules.LastMonth) {
            // A missing plan or a schema-0 plan becomes a schema-1 plan of one month at scale 1,
            // with every other field left at its default.
            if (p == null || p.schema == 0)
                return new CampaignPlan { schema = 1, months = 1, scale = 1 };
            // An unknown schema throws instead of being read under the current field meanings.
            if (p.schema != 1)
                throw new InvalidDataException("広告企画の保存形式が異なります。");
            // Clamping the limit to at least 1 keeps the start range 0..limit-1 from being empty.
            monthLimit = Math.Clamp(monthLimit, 1, StudyRules.MaxRecordedMonth);
            int start = Mathf.Clamp(p.startMonth, 0, monthLimit - 1);
            // Undefined enum values fall back to neutral choices, and months is cut so the
            // contract ends by the limit. For example, with limit 12 and start 10, months can be
            // at most min(3, 2) = 2.
            return new CampaignPlan {
                schema = 1,
                media = Defined(p.media) ? p.media : CampaignMedia.None,
                budget = Math.Max(0, Math.Min(MaximumBudget, p.budget)),
                purpose = Defined(p.purpose) ? p.purpose : CampaignPurpose.General,
                target = Defined(p.target) ? p.target : GuestTarget.Everyone,
                tieUp = Defined(p.tieUp) ? p.tieUp : CampaignTieUp.None,
                startMonth = start,
                months = Mathf.Clamp(p.months, 1, Math.Min(MaximumMonths, monthLimit - start)),
                scale = Mathf.Clamp(p.scale, 1, MaximumScale)
            };
        }
        /// <summary>
        /// Enum.IsDefined rejects out-of-range integers cast into the enum, which can arrive from
        /// saved data.
        /// </summary>
        static bool Defined<T>(T value) where T : struct => Enum.IsDefined(typeof(T), value);
        /// <summary>
        /// Matches an unset plan. months and scale may be 0 or 1 here because an unrecorded plan
        /// can hold zeros.
        /// </summary>
        static bool Empty(CampaignPlan p) => p == null || p.media == CampaignMedia.None && p.budget == 0 &&
            p.purpose == CampaignPurpose.General && p.target == GuestTarget.Everyone &&
            p.tieUp == CampaignTieUp.None && p.startMonth == 0 && p.months <= 1 && p.months >= 0 && p.scale <= 1 &&
            p.scale >= 0;
        public static CampaignPlan Current(StudySave s) => Normalize(s?.campaign, StudyRules.MonthLimit(s));
        public static string Name(CampaignMedia m) => Defined(m) ? MediaNames[(int)m] : "広告";
        public static string Name(CampaignPurpose p) => Defined(p) ? PurposeNames[(int)p] : "宿全体";
        public static string Name(CampaignTieUp t) => Defined(t) ? TieUpNames[(int)t] : "企画";
        /// <summary>
        /// The three idol tie-ups share a single title. Any other kind gets a generic title.
        /// </summary>
        public static string FictionalTitle(CampaignTieUp t) => t switch {
            CampaignTieUp.Anime => "湯めぐり日和・星あかりの便り",
            CampaignTieUp.IdolPhoto or CampaignTieUp.IdolLive or CampaignTieUp.IdolStay => "こもれび小町",
            CampaignTieUp.Local => "山里つながる市",
            _ => "温泉旅の企画"
        };
        public static bool MediaAvailable(StudySave s, CampaignMedia media) => MediaAvailable(s, media, out _);
        /// <summary>
        /// The only check is that the medium is a defined enum value. reason stays empty on
        /// success.
        /// </summary>
        public static bool MediaAvailable(StudySave s, CampaignMedia media, out string reason) {
            reason = Defined(media) ? "" : "広告媒体が不正です。";
            return Defined(media);
        }
        /// <summary>
        /// Active for months in [startMonth, startMonth + months) that are also below
        /// MaxRecordedMonth. A plan without schema 1 is never active, so an un-normalized schema-0
        /// plan has no effect.
        /// </summary>
        public static bool TieUpActive(CampaignPlan p, int month) => p != null && p.schema == 1 &&
            p.tieUp != CampaignTieUp.None && month >= p.startMonth && month < p.startMonth + p.months &&
            month < StudyRules.MaxRecordedMonth;
        /// <summary>
        /// Advertising needs the save's month to be before its month limit, a medium other than
        /// None, and a positive budget.
        /// </summary>
        static bool AdvertisingActive(StudySave s, CampaignPlan p) => s != null &&
            s.month < StudyRules.MonthLimit(s) && p.media != CampaignMedia.None && p.budget > 0 &&
            MediaAvailable(s, p.media);
        public static bool HasAdvertising(StudySave s) => s != null && AdvertisingActive(s, Current(s));
        /// <summary>
        /// Raises demand weight only for the guest age that the campaign targets. Target values sit
        /// one above GuestAge values, leaving room for Everyone. A budget of 300000 gives 1.4. The
        /// 0.8 cap would need 1,200,000, which is above MaximumBudget, so the real maximum is about
        /// 1.73 at 1,000,000.
        /// </summary>
        public static float AudienceWeight(StudySave s, GuestAge age) {
            if (!HasAdvertising(s)) return 1;
            var p = Current(s);
            if (p.target == GuestTarget.Everyone || p.target != (GuestTarget)((int)age + 1)) return 1;
            return 1 + Mathf.Min(.8f, .4f * Mathf.Sqrt(p.budget / 300000f));
        }
        /// <summary>
        /// True if either advertising or a tie-up applies this month.
        /// </summary>
        public static bool Active(StudySave s) {
            if (s == null) return false; var p = Current(s);
            return AdvertisingActive(s, p) || TieUpActive(p, s.month);
        }
        // 規模1の契約費。経済指標と運営費の補正で換算して使う。
        public static long BaseContractCost(CampaignTieUp kind) => kind switch {
            CampaignTieUp.Anime => 450000, CampaignTieUp.IdolPhoto => 350000, CampaignTieUp.IdolLive => 900000,
            CampaignTieUp.IdolStay => 700000, CampaignTieUp.Local => 180000, _ => 0
        };
        /// <summary>
        /// Base cost times scale, adjusted by the average of the wage and spending indices and then
        /// by the upkeep tuning. For example, an IdolLive contract at scale 2 starts from 1,800,000
        /// before adjustment.
        /// </summary>
        public static long ContractCost(StudySave s, CampaignPlan p) {
            if (p == null || p.tieUp == CampaignTieUp.None) return 0;
            EconomySnapshot m = JapanEconomy.Current(s);
            long baseCost = BaseContractCost(p.tieUp) * p.scale;
            EconomyTuning tuning = EconomyTuning.Current(s);
            return EconomyTuning.Money(JapanEconomy.Scale(baseCost, (m.wages + m.spending) * .5f), tuning.upkeep);
        }
        // タイアップ・開始月・期間・規模が同じ契約かを比べます。
        static bool SameContract(CampaignPlan a, CampaignPlan b) => a != null && b != null &&
            a.tieUp == b.tieUp && a.startMonth == b.startMonth && a.months == b.months && a.scale == b.scale;
        // 今月も実施中の記録済み契約のうち、最新の記録のものを返します。
        static CampaignPlan LockedContract(StudySave s) => (s?.history?
            .Where(r => r != null && r.campaign?.Valid == true && TieUpActive(r.campaign.plan, s.month) &&
                r.month >= r.campaign.plan.startMonth && r.month < r.campaign.plan.startMonth + r.campaign.plan.months)
            .OrderByDescending(r => r.month)
            .Select(r => r.campaign.plan)
            .FirstOrDefault());
        /// <summary>
        /// Validates the raw plan first so malformed input reports the validation message, then
        /// checks the normalized plan against the contract that is locked in history.
        /// </summary>
        public static bool CanChangeTieUp(StudySave s, CampaignPlan next, out string reason) {
            reason = "";
            try { ValidatePlan(next, StudyRules.MonthLimit(s)); }
            catch (InvalidDataException e) { reason = e.Message; return false; }
            CampaignPlan n = Normalize(next, StudyRules.MonthLimit(s));
            CampaignPlan locked = LockedContract(s);
            // While a recorded contract runs, any different contract is refused. This includes
            // switching to no tie-up.
            if (locked != null && !SameContract(locked, n)) {
                reason = "実施中のタイアップは契約終了まで変更できません。";
                return false;
            }
            // A new tie-up may not start in a past month unless it is identical to the plan
            // already stored in the save.
            if (n.tieUp != CampaignTieUp.None && locked == null && n.startMonth < s.month &&
                !SameContract(Current(s), n)) {
                reason = "新しい企画は今月以降に開始してください。";
                return false;
            }
            // Even an identical plan is refused if it already runs this month but no history
            // record shows that it started.
            if (n.tieUp != CampaignTieUp.None && locked == null && n.startMonth < s.month && TieUpActive(n, s.month)) {
                reason = "開始済みの企画記録がありません。今月以降に開始してください。";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Scratch results from Facilities. After Facilities, fit lies in 0..1, officeFactor is 1
        /// or 0.65, and venueCapacity lies in 0..MaximumParticipants.
        /// </summary>
        sealed class Readiness {
            public float fit, officeFactor;
            public int venueCapacity;
            public bool office, shop, road, accepts;
            public Building[] connected;
        }
        /// <summary>
        /// Derives purpose fit and tie-up venue capacity from the buildings that are open and
        /// connected, adjusted by the service policy when one is active.
        /// </summary>
        static Readiness Facilities(StudySave s, CampaignPlan p) {
            // Under an active policy that closes private baths, private bathhouses are dropped
            // from every count below.
            bool privateClosed = ServicePolicyRules.Active(s) &&
                ServicePolicyRules.Current(s).privateBath == PrivateBathPolicy.Closed;
            var open = StudyRules.Connected(s).Where(b => !b.fireDamaged && (!privateClosed || b.kind != BuildingKind.PrivateBathhouse)).ToArray();
            // Counts open buildings of the listed kinds. MarketSquare appears in both the shop
            // list and the social list, so it adds to both.
            int Count(params BuildingKind[] kinds) => open.Count(b => kinds.Contains(b.kind));
            // A sandbox save counts as having an office. accepts starts true, and only the
            // group-stay check below can clear it.
            var q = new Readiness {
                connected = open, office = s.sandbox || Count(BuildingKind.Office) > 0,
                shop = Count(BuildingKind.Shop, BuildingKind.Souvenir, BuildingKind.CraftShop, BuildingKind.ProduceShop, BuildingKind.MarketSquare) > 0,
                road = RoadTransportRules.Connections(s).Count > 0, accepts = true
            };
            q.officeFactor = q.office ? 1 : .65f;
            int bath = Count(BuildingKind.Bath, BuildingKind.OpenBath, BuildingKind.PublicBath, BuildingKind.PrivateBathhouse);
            int diners = open.Count(b => InnExpansion.Dining(b.kind));
            int kitchen = Count(BuildingKind.Kitchen);
            int feature = Count(BuildingKind.MangaLibrary, BuildingKind.PotteryStudio, BuildingKind.Observatory);
            int restaurant = Count(BuildingKind.TeaHouse, BuildingKind.SobaShop, BuildingKind.RamenShop,
                BuildingKind.SteamRestaurant, BuildingKind.CoffeeShop);
            int social = Count(BuildingKind.Dining, BuildingKind.GrandDining, BuildingKind.PrivateDining,
                BuildingKind.RestPavilion, BuildingKind.ViewDeck, BuildingKind.FountainSquare, BuildingKind.ArrivalSquare,
                BuildingKind.MarketSquare, BuildingKind.FestivalSquare, BuildingKind.RiverTerrace);
            int beds = open.Sum(b => StudyRules.Def(b.kind).beds);
            // Fit for the advertised purpose, based on whether supporting facilities exist. A
            // general purpose always gets 0.85.
            q.fit = p.purpose switch {
                CampaignPurpose.HotSpring => bath > 0 ? 1 : .25f,
                CampaignPurpose.Gourmet => diners > 0 && kitchen > 0 && s.meal > 0 ? 1 :
                    restaurant > 0 ? .75f : .25f,
                CampaignPurpose.Family => Count(BuildingKind.FamilyRoom) > 0 ? 1 : beds >= 4 ? .7f : .3f,
                CampaignPurpose.Entertainment => feature + social > 0 ? 1 : .35f,
                _ => .85f
            };
            // With an active policy, a Family purpose loses fit when children are refused, and
            // Gourmet is judged again using the breakfast and dinner flags instead of s.meal.
            if (ServicePolicyRules.Active(s)) {
                ServicePolicySettings sp = ServicePolicyRules.Current(s);
                if (p.purpose == CampaignPurpose.Family && !sp.acceptChildren) q.fit *= .35f;
                if (p.purpose == CampaignPurpose.Gourmet)
                    // 受付方針があるときは、朝食・夕食の提供設定で判断します。
                    q.fit = diners > 0 && kitchen > 0 && (sp.breakfastEnabled || sp.dinnerEnabled) ? 1 :
                        restaurant > 0 ? .75f : .25f;
                // A group-stay idol tie-up cannot run when the policy refuses groups. Capacity is
                // zeroed below.
                if (p.tieUp == CampaignTieUp.IdolStay && !sp.acceptGroups) q.accepts = false;
            }
            // pool is the participant ceiling per scale step, and space is the capacity the
            // buildings provide. The smaller of the two sets venue capacity.
            int pool = p.tieUp switch {
                CampaignTieUp.Anime => 120, CampaignTieUp.IdolPhoto => 100, CampaignTieUp.IdolLive => 160,
                CampaignTieUp.IdolStay => 80, CampaignTieUp.Local => 160, _ => 0
            };
            int space = p.tieUp switch {
                CampaignTieUp.Anime => (q.shop ? 100 : 0) + feature * 90,
                CampaignTieUp.IdolPhoto => social * 100,
                CampaignTieUp.IdolLive => social * 120,
                CampaignTieUp.IdolStay => beds * StudyRules.Days(s.month) / 3,
                CampaignTieUp.Local => Count(BuildingKind.ProduceShop, BuildingKind.CraftShop, BuildingKind.Shop, BuildingKind.Souvenir, BuildingKind.MarketSquare) * 140,
                _ => 0
            };
            // Events above scale 1 without any road connection run at 55% capacity.
            float roadEfficiency = p.scale > 1 && !q.road ? .55f : 1;
            // Example: IdolLive at scale 2 with 3 social buildings and no office gives space 360
            // and pool 320. min(360, 320) = 320, then 320 × 0.65 = 208.
            q.venueCapacity = Mathf.Clamp(Mathf.FloorToInt(Math.Min(space, pool * p.scale) * q.officeFactor * roadEfficiency), 0, MaximumParticipants);
            if (!q.accepts) q.venueCapacity = 0;
            // For a targeted age, fit is scaled by the average affinity of the distinct town
            // facility kinds, clamped to 0.65–1.15. Fit can therefore exceed 1 until the final
            // clamp.
            if (p.target != GuestTarget.Everyone) {
                GuestAge age = (GuestAge)((int)p.target - 1);
                BuildingKind[] support = open.Where(b => TownEconomy.IsTownFacility(b.kind))
                    .Select(b => b.kind).Distinct().ToArray();
                if (support.Length > 0)
                    q.fit *= Mathf.Clamp(support.Average(k => GuestSegments.Affinity(k, age)), .65f, 1.15f);
            }
            // The office factor applies to fit as well as to capacity, so a missing office lowers
            // both.
            q.fit = Mathf.Clamp01(q.fit * q.officeFactor);
            return q;
        }
        /// <summary>
        /// Gain per medium for day visitors versus overnight guests, scaled by the square root of
        /// budget relative to 300000 and by fit. An OTA campaign at 300000 with fit 1 adds 0.30
        /// overnight but only 0.08 for day visitors.
        /// </summary>
        static float AdvertisingLift(StudySave s, CampaignPlan p, Readiness q, bool day) {
            if (!AdvertisingActive(s, p)) return 0;
            float mediaGain = p.media switch {
                CampaignMedia.Online => day ? .22f : .22f,
                CampaignMedia.OTA => day ? .08f : .30f,
                CampaignMedia.PrintTV => day ? .27f : .23f,
                CampaignMedia.Creator => day ? .26f : .26f,
                _ => 0
            };
            return mediaGain * Mathf.Sqrt(p.budget / 300000f) * q.fit;
        }
        /// <summary>
        /// Returns 1 when nothing is active. Otherwise adds the advertising lift and a tie-up lift,
        /// which counts only when the venue can take people.
        /// </summary>
        static float Lift(StudySave s, bool day) {
            if (s == null || !Active(s)) return 1;
            CampaignPlan p = Current(s);
            Readiness q = Facilities(s, p);
            float tieUp = TieUpActive(p, s.month) && q.venueCapacity > 0
                ? (day ? .12f : .09f) * p.scale * q.fit : 0;
            // A group stay shifts its effect toward overnight guests. At scale 3 and fit 1 the
            // overnight term is 0.27 × 1.4 = 0.378, and the day term is 0.36 × 0.35 = 0.126.
            if (p.tieUp == CampaignTieUp.IdolStay) tieUp *= day ? .35f : 1.4f;
            return Mathf.Clamp(1 + AdvertisingLift(s, p, q, day) + tieUp, 1,
                day ? MaximumDayVisitorMultiplier : MaximumDemandMultiplier);
        }
        public static float DemandMultiplier(StudySave s) => Lift(s, false);
        public static float DayVisitorMultiplier(StudySave s) => Lift(s, true);
        /// <summary>
        /// True if any valid history report holds the same contract within its contract months.
        /// Evaluate uses this to avoid charging the start fee twice.
        /// </summary>
        static bool ContractRecorded(StudySave s, CampaignPlan p) => s.history != null &&
            s.history.Any(r => r != null && r.campaign?.Valid == true && SameContract(r.campaign.plan, p) &&
                r.month >= p.startMonth && r.month < p.startMonth + p.months);
        /// <summary>
        /// Builds the month's campaign report from the month report, the current plan and
        /// Readiness. Returns null when no campaign is active.
        /// </summary>
        public static CampaignReport Evaluate(StudySave s, MonthReport r, int baselineDemand) {
            if (s == null || r == null || !Active(s)) return null;
            CampaignPlan p = Current(s);
            Readiness q = Facilities(s, p);
            // Prefers the economy snapshot stored in the report, so the figures match that month's
            // market.
            EconomySnapshot m = r.market ?? JapanEconomy.Current(s);
            EconomyTuning tuning = EconomyTuning.Current(s);
            // Arrivals come from the service policy when its record is valid, and from nights
            // otherwise. ValidateReport checks against the same source.
            int arrivals = r.servicePolicy?.Valid == true ? r.servicePolicy.arrivalPeople : r.nights;
            var c = new CampaignReport {
                schema = 1, month = r.month, plan = p, baselineDemand = Math.Max(0, baselineDemand),
                expectedDemand = Math.Max(0, r.demand), actualNights = Math.Max(0, r.nights), actualArrivals = Math.Max(0, arrivals),
                dayVisitors = Math.Max(0, r.town?.dayVisitors ?? 0),
                officeConnected=q.office, shopConnected=q.shop, roadConnected=q.road, fit=q.fit,
                advertisingCost=AdvertisingActive(s,p)?p.budget:0, title=TieUpActive(p,s.month)?FictionalTitle(p.tieUp):Name(p.media)
            };
            // Both values are floored at zero, and ValidateReport recomputes them exactly.
            c.estimatedDemandIncrease = Mathf.Max(0, c.expectedDemand - c.baselineDemand);
            c.lostDemand = Mathf.Max(0, c.expectedDemand - c.actualNights);
            bool tieActive = TieUpActive(p, s.month);
            if (tieActive) {
                // 開始月で契約がまだ記録されていなければ、契約費を計上する。
                if (r.month == p.startMonth && !ContractRecorded(s, p)) c.contractCost = ContractCost(s, p);
                // Group stays count only overnight arrivals. Other tie-ups add day visitors. The
                // total is capped at 20000.
                int arrived = (int)Math.Min(20000L, p.tieUp == CampaignTieUp.IdolStay
                    ? c.actualArrivals : (long)c.actualArrivals + c.dayVisitors);
                // 企画ごとの参加希望率。施設の適合度で補正する。
                float appeal = p.tieUp switch {
                    CampaignTieUp.Anime => .28f, CampaignTieUp.IdolPhoto => .22f,
                    CampaignTieUp.IdolLive => .30f, CampaignTieUp.IdolStay => .25f,
                    CampaignTieUp.Local => .32f, _ => 0
                };
                // Example: 1000 arrivals for a Local tie-up at fit 0.5 gives round(1000 × 0.32 ×
                // 0.5) = 160 requests.
                c.requestedParticipants = Math.Min(arrived, Mathf.RoundToInt(arrived * appeal * q.fit));
                int days = StudyRules.Days(r.month);
                float arrivalsForService = r.servicePolicy?.Valid == true
                    ? r.servicePolicy.serviceWork : r.nights;
                // Spare service capacity is twice the month's service staff capacity minus the
                // service workload, floored at zero. Daily capacity 50 over 30 days with 1200
                // workload gives (1500 − 1200) × 2 = 600.
                int spare = Mathf.Max(0, Mathf.FloorToInt((StudyRules.StaffDailyCapacity(s,StaffRole.Service)*days-arrivalsForService) * 2));
                c.capacity = Math.Min(q.venueCapacity, spare);
                c.participants = Mathf.Min(c.requestedParticipants, c.capacity);
                // Pressure is requests divided by capacity, clamped to 0–4. A capacity of 0
                // divides by 1, so any request count of 4 or more reaches the cap.
                c.pressure = c.requestedParticipants == 0 ? 0 : Mathf.Clamp((float)c.requestedParticipants / Math.Max(1, c.capacity), 0, 4);
                // Goods sell only when a shop is connected, at one unit for every two
                // participants, rounded down.
                c.goodsUnits = q.shop ? Mathf.FloorToInt(c.participants * .5f) : 0;
                // グッズ単価は企画ごとに異なる。
                long itemYen = p.tieUp == CampaignTieUp.Local ? 1000 : p.tieUp == CampaignTieUp.Anime ? 1500 : 1800;
                c.goodsRevenue = EconomyTuning.Money(JapanEconomy.Scale(
                    c.goodsUnits * itemYen, m.spending), tuning.spending);
                // Event fees apply only to idol photo, live and stay tie-ups.
                long eventYen = p.tieUp switch { CampaignTieUp.IdolPhoto => 500, CampaignTieUp.IdolLive => 1500, CampaignTieUp.IdolStay => 800, _ => 0 };
                c.eventRevenue = EconomyTuning.Money(JapanEconomy.Scale(c.participants * eventYen, m.spending), tuning.spending);
                // Goods cost 650 yen per unit before adjustment, scaled by the food index and the
                // supplies tuning.
                c.goodsCost = EconomyTuning.Money(JapanEconomy.Scale(c.goodsUnits * 650L, m.food), tuning.supplies);
                long workYen = p.tieUp == CampaignTieUp.IdolLive ? 650 : p.tieUp == CampaignTieUp.IdolStay ? 400 : 250;
                c.productionCost = EconomyTuning.Money(JapanEconomy.Scale(c.participants * workYen, m.wages), tuning.upkeep);
            }
            // Poor fit costs up to 3 points, but only when anyone arrived or visited.
            int fitMisses = c.actualArrivals + c.dayVisitors == 0 ? 0 : Mathf.RoundToInt((1 - q.fit) * 3);
            // Overcrowding costs 2 points per unit of pressure above 1. Pressure 2.5 gives 3.
            int strainMisses = Mathf.RoundToInt(Mathf.Max(0, c.pressure - 1) * 2);
            int tieGain = c.participants > 0 && c.pressure <= 1 && q.fit >= .8f ? 2 : 0;
            // Example: participants with pressure 1 and fit 0.9 give 2 − round(0.3) − 0 = 2. The
            // result is kept within −8..3, the same range ValidateReport enforces.
            c.satisfactionDelta = Mathf.Clamp(tieGain - fitMisses - strainMisses, -8, 3);
            // Only the first matching problem is reported. A missing office takes priority over
            // capacity, overcrowding, lost bookings and a missing shop.
            c.diagnosis = !q.office ? "事務室を接続すると企画の運営能力が上がります。"
                : tieActive && c.capacity == 0 ? "会場・受入方針・給仕の余力を確認してください。"
                : c.pressure > 1 ? "企画の希望人数が受入枠を超えています。"
                : c.lostDemand > 0 ? "予約需要の一部を受け入れられません。客室とサービスを確認してください。"
                : tieActive && !q.shop ? "売店を接続すると企画グッズを扱えます。"
                : "受入能力に合わせて実施できます。";
            return c;
        }
        /// <summary>
        /// Unlike Normalize, this refuses out-of-range values instead of clamping them. A null plan
        /// passes, and a schema-0 plan passes only when it is empty.
        /// </summary>
        static void ValidatePlan(CampaignPlan p, int monthLimit) {
            if (p == null) return;
            if (p.schema == 0) { if (!Empty(p)) throw new InvalidDataException("未記録の広告企画に設定があります。"); return; }
            if (p.schema != 1 || !Defined(p.media) || !Defined(p.purpose) || !Defined(p.target) || !Defined(p.tieUp) || p.budget < 0 || p.budget > MaximumBudget ||
                p.media == CampaignMedia.None && p.budget != 0 || p.startMonth < 0 || p.startMonth >= monthLimit ||
                p.months < 1 || p.months > MaximumMonths || p.startMonth + p.months > monthLimit || p.scale < 1 || p.scale > MaximumScale)
                throw new InvalidDataException("広告媒体・予算・契約期間が不正です。");
        }
        /// <summary>
        /// Checks the stored plan, then its agreement with any locked contract, then every history
        /// report, then that no start month was charged a contract fee twice.
        /// </summary>
        public static void Validate(StudySave s) {
            if (s == null) throw new InvalidDataException("広告企画の保存がありません。");
            ValidatePlan(s.campaign, StudyRules.MonthLimit(s));
            CampaignPlan locked = LockedContract(s);
            CampaignPlan current = Current(s);
            if (locked != null && !SameContract(locked, current)) throw new InvalidDataException("実施中の広告企画と契約記録が一致しません。");
            // A tie-up that began before this month must have a recorded start in history.
            if (TieUpActive(current,s.month) && current.startMonth<s.month && locked==null) throw new InvalidDataException("開始済みの企画記録がありません。");
            if (s.history != null) {
                foreach (var r in s.history) ValidateReport(r, StudyRules.MonthLimit(s));
                // At most one valid report per start month may carry a contract cost.
                if (s.history.Where(r => r?.campaign?.Valid == true && r.campaign.contractCost > 0)
                    .GroupBy(r => r.campaign.plan.startMonth).Any(g => g.Count() > 1))
                    throw new InvalidDataException("広告企画の開始費が重複しています。");
            }
        }
        static bool Money(long value) => value >= 0 && value <= MaximumMoney;
        /// <summary>
        /// Rejects NaN and infinity, which range comparisons alone would not catch.
        /// </summary>
        static bool Finite(float value) => !float.IsNaN(value) && !float.IsInfinity(value);
        /// <summary>
        /// Recomputes every field that Evaluate derives from the month report, so an edited report
        /// or one copied from another month fails.
        /// </summary>
        public static void ValidateReport(MonthReport r, int monthLimit = StudyRules.MaxRecordedMonth) {
            if (r == null) return;
            CampaignReport c = r.campaign;
            if (c == null) return;
            // An unrecorded report must be entirely zero, false and empty.
            if (c.schema == 0) {
                if (!Empty(c.plan) || c.month != 0 || c.baselineDemand != 0 || c.expectedDemand != 0 || c.estimatedDemandIncrease != 0 ||
                    c.actualNights != 0 || c.actualArrivals != 0 || c.dayVisitors != 0 || c.participants != 0 || c.requestedParticipants != 0 ||
                    c.capacity != 0 || c.lostDemand != 0 || c.goodsUnits != 0 || c.satisfactionDelta != 0 ||
                    c.advertisingCost != 0 || c.contractCost != 0 || c.productionCost != 0 || c.goodsCost != 0 ||
                    c.goodsRevenue != 0 || c.eventRevenue != 0 || c.fit != 0 || c.pressure != 0 ||
                    c.officeConnected || c.shopConnected || c.roadConnected)
                    throw new InvalidDataException("未記録の広告実績に金額・人数があります。");
                return;
            }
            ValidatePlan(c.plan, monthLimit);
            // Covers the report's own month, the demand and night copies, capacity and participant
            // ordering (participants ≤ capacity ≤ MaximumParticipants, participants ≤ requests ≤
            // arrivals plus visitors), fit and pressure ranges, and money limits, with totals
            // summed as decimal to avoid overflow.
            if (!c.Valid || c.plan?.schema != 1 || c.month != r.month || c.month < 0 || c.month >= monthLimit || c.baselineDemand < 0 ||
                c.expectedDemand < 0 || c.expectedDemand != r.demand ||
                c.estimatedDemandIncrease != Math.Max(0, c.expectedDemand - c.baselineDemand) ||
                c.actualNights != r.nights || c.actualArrivals < 0 ||
                c.actualArrivals > c.actualNights || c.dayVisitors != (r.town?.dayVisitors ?? 0) ||
                c.capacity < 0 || c.capacity > MaximumParticipants || c.participants < 0 || c.participants > c.capacity ||
                c.requestedParticipants < c.participants || c.requestedParticipants > (long)c.actualArrivals + c.dayVisitors ||
                c.lostDemand != Math.Max(0, c.expectedDemand - c.actualNights) || c.goodsUnits < 0 || c.goodsUnits > c.participants ||
                !Finite(c.fit) || c.fit < 0 || c.fit > 1 || !Finite(c.pressure) || c.pressure < 0 || c.pressure > 4 ||
                c.satisfactionDelta < -8 || c.satisfactionDelta > 3 || !Money(c.advertisingCost) || c.advertisingCost > MaximumBudget || !Money(c.contractCost) ||
                !Money(c.productionCost) || !Money(c.goodsCost) || !Money(c.goodsRevenue) || !Money(c.eventRevenue) ||
                (decimal)c.contractCost + c.productionCost + c.goodsCost > MaximumMoney || (decimal)c.goodsRevenue + c.eventRevenue > MaximumMoney)
                throw new InvalidDataException("広告企画の実績・金額が不正です。");
            // Advertising cost must equal the plan's budget, or zero when there is no medium.
            if (c.advertisingCost != (c.plan.media == CampaignMedia.None ? 0 : c.plan.budget))
                throw new InvalidDataException("広告費と月額予算が一致しません。");
            if (c.actualArrivals != (r.servicePolicy?.Valid == true ? r.servicePolicy.arrivalPeople : r.nights))
                throw new InvalidDataException("企画対象の到着人数が実績と一致しません。");
            // The first month of an active tie-up must carry its contract fee.
            if (TieUpActive(c.plan,c.month) && c.month == c.plan.startMonth && c.contractCost == 0)
                throw new InvalidDataException("広告企画の開始費が記録されていません。");
            // Outside the tie-up period all event fields must be zero. The contract fee belongs
            // only to the start month. With no participants there can be no production, goods or
            // revenue. Goods need a shop, and group-stay participants cannot exceed overnight
            // arrivals.
            if (!TieUpActive(c.plan, c.month) && (c.participants != 0 || c.requestedParticipants != 0 || c.capacity != 0 ||
                c.contractCost != 0 || c.productionCost != 0 || c.goodsCost != 0 || c.Revenue != 0) ||
                c.contractCost > 0 && c.month != c.plan.startMonth || c.participants == 0 && (c.productionCost != 0 || c.goodsUnits != 0 || c.Revenue != 0 || c.goodsCost != 0) ||
                !c.shopConnected && (c.goodsUnits != 0 || c.goodsRevenue != 0 || c.goodsCost != 0) ||
                c.plan.tieUp == CampaignTieUp.IdolStay && c.participants > c.actualArrivals)
                throw new InvalidDataException("企画期間・実利用と費用が一致しません。");
        }
    }
}
