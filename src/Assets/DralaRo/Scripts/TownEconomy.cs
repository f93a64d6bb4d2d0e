/*
 * Simulates one day of town business around the inn. It finds which town facilities can be reached
 * from the town root, scores the town's appeal, and turns that score and several other sources
 * into a count of travellers. Each traveller is then walked through their wishes one stop at a
 * time. Sites builds a working record per facility, and its TownFacilityResult objects are shared
 * with the report, so every visit, decline and sale recorded during the walk lands in the report
 * directly. Forecast drives the whole pass and calls RefreshDiagnosis last, because the issue
 * texts read the contributions computed after all trips. Capacity is used up in traveller order,
 * so earlier travellers get first pick of busy facilities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    // 商売の本体。宿が売るのは寝部屋だけで、風呂は街や共同浴場が売る。
    // 歩く・待つ・疲れる・書けるかは日ごとの確率ではなく、
    // 実座標と戸口を持つ道路・階段の上の移動として決まる。
    public static class TownEconomy
    {
        /// <summary>
        /// A kind counts as a town facility exactly when the catalogue has an offer for it. The
        /// other helpers here fall back to a default for kinds without an offer.
        /// </summary>
        public static bool IsTownFacility(BuildingKind kind) { return FacilityCatalogue.Offer(kind) != null; }
        public static int Price(BuildingKind kind) { return FacilityCatalogue.Offer(kind)?.price ?? 0; }
        /// <summary>
        /// Scales the catalogue capacity by the month's days over 30 and by the seasonal factor,
        /// then rounds. For example, capacity 60 in a 31-day month with factor 1 gives round(62.0)
        /// = 62. A factor of 0 closes the facility for the month.
        /// </summary>
        public static int Capacity(BuildingKind kind, int month)
        {
            return Mathf.RoundToInt((FacilityCatalogue.Offer(kind)?.capacity ?? 0) * StudyRules.Days(month) / 30f
                * MoreGuestFacilities.CapacityFactor(kind, month));
        }
        /// <summary>
        /// Stay length in minutes, used both in the time-budget check and in timeSpent. Kinds
        /// without an offer take 17 minutes.
        /// </summary>
        private static int Duration(BuildingKind kind) { return FacilityCatalogue.Offer(kind)?.minutes ?? 17; }
        /// <summary>
        /// Per-visit base cost passed to JapanEconomy.TownCost. It is 10 when the kind has no
        /// offer.
        /// </summary>
        private static long VariableCost(BuildingKind kind) { return FacilityCatalogue.Offer(kind)?.variableCost ?? 10; }
        /// <summary>
        /// Breadth-first search that gives each reachable cell its hop count from source. Cells
        /// never reached are absent, and an unknown source yields an empty map, which leaves every
        /// facility unconnected in Sites.
        /// </summary>
        private static Dictionary<Vector3Int, int> Distances(Dictionary<Vector3Int, List<Vector3Int>> graph, Vector3Int source)
        {
            var result = new Dictionary<Vector3Int, int>();
            if (!graph.ContainsKey(source)) return result;
            var open = new Queue<Vector3Int>();
            open.Enqueue(source); result[source] = 0;
            while (open.Count > 0)
            {
                var cell = open.Dequeue();
                foreach (var other in graph[cell])
                    if (!result.ContainsKey(other)) { result[other] = result[cell] + 1; open.Enqueue(other); }
            }
            return result;
        }
        /// <summary>
        /// Working record for one facility during a forecast. result is the object that also ends
        /// up in the report, while the other fields only steer guest choices and appeal.
        /// </summary>
        private sealed class Site
        {
            public Building building;
            public Vector3Int door;
            /// <summary>
            /// Hop count from the town root to the door, or int.MaxValue when unconnected.
            /// </summary>
            public int distance;
            /// <summary>
            /// Summed noise from nearby working facilities, compared against each guest's
            /// quietPreference.
            /// </summary>
            public float noise;
            public float placementBonus;
            public TownFacilityResult result;
        }
        /// <summary>
        /// Builds the sites in building-id order, and that order later decides ties between equally
        /// scored candidates.
        /// </summary>
        private static List<Site> Sites(StudySave s, Dictionary<Vector3Int, List<Vector3Int>> graph)
        {
            var distances = Distances(graph, TownAccess.Root(s));
            var entrances = FloorRules.Entrances(s);
            var result = new List<Site>();
            foreach (var b in s.buildings.Where(b => IsTownFacility(b.kind)).OrderBy(b => b.id))
            {
                // A facility is connected only if it stands on floor 0, has an entrance, and the
                // search from the root reached that entrance. Facilities on upper floors never
                // count as connected here.
                Vector3Int door = default; var connected = b.floor == 0 && entrances.TryGetValue(b.id, out door) && distances.ContainsKey(door);
                // Fire damage, or a closed private-bath policy, drops capacity to 0 while the
                // facility stays in the report.
                var capacity = b.fireDamaged ? 0 : Capacity(b.kind, s.month);
                if (ServicePolicyRules.Active(s) && b.kind == BuildingKind.PrivateBathhouse
                    && ServicePolicyRules.Current(s).privateBath == PrivateBathPolicy.Closed) capacity = 0;
                bool genderBath = GuestSegments.GenderBath(b.kind);
                // Women get the rounded share and men the remainder, so the two always add up to
                // capacity. For example, capacity 62 at a 45 percent share gives round(27.9) = 28
                // women and 34 men.
                var womenCapacity = Mathf.RoundToInt(capacity * GuestSegments.WomenShare(s) / 100f);
                result.Add(new Site
                {
                    building = b,
                    door = connected ? door : default,
                    distance = connected ? distances[door] : int.MaxValue,
                    result = new TownFacilityResult
                    {
                        buildingId = b.id, capacity = capacity,
                        connected = connected, fireDamaged = b.fireDamaged,
                        genderBath = genderBath,
                        womenCapacity = genderBath ? womenCapacity : 0,
                        menCapacity = genderBath ? capacity - womenCapacity : 0
                    }
                });
            }
            // Only connected, undamaged facilities feed the photo bonus and the noise sum below.
            // In the noise sum, each of them, the site itself included, adds its noise scaled
            // linearly from full at the same cell down to nothing at 6 cells. A neighbour 3 cells
            // away therefore adds half its noise.
            foreach (var site in result)
                site.placementBonus = MoreGuestFacilities.PhotoBonus(site.building,
                    result.Where(v => v.result.connected && !v.result.fireDamaged).Select(v => v.building));
            // 1施設ごとに街を回り直さず、かかる場所ごとの騒音を1回ずつ足し合わせる。
            foreach (var site in result)
                site.noise = result.Where(v => v.result.connected && !v.result.fireDamaged).Sum(v =>
                    GuestSegments.Noise(v.building.kind) * Mathf.Clamp01(1f - Vector2Int.Distance(v.building.Cell, site.building.Cell) / 6f));
            return result;
        }
        /// <summary>
        /// Scores the town from 0 to 100 using the best facility of each catalogue group, weighted
        /// by how close it is to the root.
        /// </summary>
        private static int Appeal(StudySave save, List<Site> sites)
        {
            // 近い業種が3つ以上で街なみの印象に足す。一本道の端も届くので、2つまではそのまま。
            float value = 0; int nearby = 0;
            // Only connected, undamaged facilities with capacity count. They are grouped by
            // catalogue group, so two shops of one group add only the better one.
            foreach (var group in sites.Where(s => s.result.connected && !s.result.fireDamaged && s.result.capacity > 0)
                .GroupBy(s => FacilityCatalogue.Offer(s.building.kind).group))
            {
                int distance = group.Min(s => s.distance);
                // Reach is full up to 15 hops and falls linearly to zero at 65. For example, 40
                // hops gives (65-40)/50 = 0.5. A group counts as nearby when its closest member is
                // under 55 hops.
                float reach = Mathf.Clamp01((65 - distance) / 50f);
                // Each group adds its best appeal weighted by that site's own reach. The winner
                // can be a farther but more appealing site than the closest one.
                value += group.Max(s => FacilityCatalogue.Offer(s.building.kind).appeal * Mathf.Clamp01((65 - s.distance) / 50f));
                if (reach > .2f) nearby++;
            }
            // Three nearby groups add 8, and five or more add 15 in total.
            if (nearby >= 3) value += 8;
            if (nearby >= 5) value += 7;
            // Amenity support is added only when at least one group is nearby.
            if (nearby > 0) value += TownAmenities.Support(save);
            // The score is rounded and held to 0–100 before the solar scenery penalty, then
            // floored at 0 again after it.
            return Mathf.Max(0, Mathf.Clamp(Mathf.RoundToInt(value), 0, 100) - SolarPowerRules.TownSceneryPenalty(save));
        }
        /// <summary>
        /// Rebuilds the sites from scratch and converts appeal into a demand fraction, so appeal
        /// 100 gives 0.35. Forecast stores the same figure without calling this.
        /// </summary>
        public static float DemandBonus(StudySave s)
        {
            return Appeal(s, Sites(s, FloorRules.Graph(s, true))) * .0035f;
        }
        /// <summary>
        /// Age mix built from the same working sites Forecast uses, each paired with its hop
        /// distance.
        /// </summary>
        public static float[] AgeMix(StudySave s)
        {
            return GuestSegments.Mix(s, Sites(s, FloorRules.Graph(s, true)).Where(v => v.result.connected && !v.result.fireDamaged)
                .Select(v => (v.building, v.distance)));
        }
        public static float LodgingPriceFactor(StudySave s, float spending, float fairValue = 0f)
        {
            // 高いほど高齢層、安いほど若い層が目立つ。客単価指数を価格弾力の手がかりにも使う。
            var mix = AgeMix(s);
            float weighted = 0; float[] exponent = { 1.65f, 1.05f, 1.25f };
            for (int i = 0; i < 3; i++)
                weighted += mix[i] * Mathf.Clamp(Mathf.Pow(14000f * spending / s.price, exponent[i]), .35f, 1.75f);
            // Without a given fair value, it is derived from reputation and meal grade. Reputation
            // 40 and meal 2 at spending 1 give 14000 + 1400 + 1800 = 17200.
            if (fairValue <= 0) fairValue = (14000 + s.reputation * 35 + (s.meal - 1) * 1800) * spending;
            float expensive = Mathf.Max(0f, s.price / Mathf.Max(1f, fairValue) - 1f);
            // Pricing above fair value is punished quadratically. Forty percent over gives a
            // divisor of 1 + 0.16 × 4 = 1.64, while at or below fair value the weighted term
            // stands unchanged.
            return weighted / (1 + expensive * expensive * 4);
        }
        /// <summary>
        /// A facility has room only while total visits are under capacity. Gender baths also check
        /// the guest's own side, and every guest not marked female draws on the men's count,
        /// matching how Visit records them.
        /// </summary>
        private static bool Space(Site site, GuestProfile guest)
        {
            var f = site.result; if (f.visits >= f.capacity) return false;
            return f.genderBath ? guest.gender == GuestGender.Female ? f.womenVisits < f.womenCapacity
                : f.menVisits < f.menCapacity : true;
        }
        public static string DeclineSummary(TownFacilityResult f)
        {
            int[] counts = { f.declinedWalk, f.declinedBudget, f.declinedTime, f.declinedNoise, f.declinedCapacity };
            // Reports only the most frequent decline reason. Ties go to the earlier reason in
            // walk, budget, time, noise, capacity order, and all-zero counts give an empty string.
            int i = Array.IndexOf(counts, counts.Max()); if (counts[i] == 0) return "";
            return i == 0 ? $"距離で{counts[0]}人が見送り" + (f.declinedChildrenWalk > 0 ? $"（子連れ{f.declinedChildrenWalk}人）" : "")
                : i == 1 ? $"予算で{counts[1]}人が見送り"
                : i == 2 ? $"時間で{counts[2]}人が見送り" : i == 3 ? $"騒音で{counts[3]}人が見送り" : $"満員で{counts[4]}人が見送り";
        }
        /// <summary>
        /// Writes each facility's issue text by taking the first matching state in the chain below,
        /// so an out-of-season river spot or a fire closure hides every later reason. Facilities
        /// whose building is no longer in the save keep their old text. Contributions must already
        /// be set, because the loss message reads them.
        /// </summary>
        public static void RefreshDiagnosis(StudySave save, TownReport report)
        {
            var byId = save.buildings.ToDictionary(b => b.id);
            foreach (var f in report.facilities) if (byId.TryGetValue(f.buildingId, out var b))
            {
                string text = b.kind == BuildingKind.RiverPlay && MoreGuestFacilities.CapacityFactor(b.kind, save.month) == 0f
                    ? "夏季営業：6〜9月。休業中も維持費は発生します。"
                    : f.fireDamaged ? "火災休業：修繕すると次の営業から再開。維持費は続きます。"
                    : !f.connected ? "未接続：玄関から街路をつなぐと利用されます。"
                    : f.capacity == 0 ? "休止中。固定維持費は発生します。" : f.visits == 0 ? "利用なし。維持費は発生しています。"
                    : Price(b.kind) == 0 ? "無料の立寄り所。回遊と宿泊需要を支えます。"
                    : f.contribution < 0 ? "赤字：利用に比べ維持・スタッフ費が重めです。"
                    : f.visits >= f.capacity ? "満員：同じ目的の施設へ客を分けられます。" : "営業中。来客は有限で、同業施設と分け合います。";
                var decline = DeclineSummary(f);
                // The decline line is appended only when DeclineSummary found a nonzero count.
                f.issue = text + (decline.Length > 0 ? "\n" + decline + "。" : "");
            }
            int disconnected = report.facilities.Count(f => !f.connected);
            long contribution = report.facilities.Sum(f => f.contribution);
            // The overall text also takes the first case that matches: no facilities, then any
            // unconnected facility, then a combined loss, and otherwise the success message.
            report.diagnosis = report.facilities.Count == 0 ? "街路と甘味処・共同浴場から、街歩きを始められます。"
                : disconnected > 0 ? $"街の施設{disconnected}件が未接続。維持費は発生しています。"
                : contribution < 0 ? "街の営業はスタッフ費込みで赤字。利用数と費用の内訳を確認しましょう。"
                : "街歩きが売上になっています。混雑と余裕のある施設を見比べて育てましょう。";
            // Safety incidents are put in front of the overall message only when the safety report
            // is valid.
            if (report.safety?.Valid == true && report.safety.incidents > 0)
                report.diagnosis = report.safety.diagnosis + " " + report.diagnosis;
        }
        /// <summary>
        /// Runs the full day. It sizes the visitor stream, walks each traveller in index order
        /// through their wishes while using up shared capacity, then totals money, satisfaction and
        /// diagnosis. Service and horse-boom reports are reused when given, and a missing
        /// horse-boom plan is computed here.
        /// </summary>
        public static TownReport Forecast(StudySave s, int nights, ServicePolicyReport service = null, HorseGameBoomReport horseBoom = null)
        {
            var market = JapanEconomy.Current(s);
            var tune = EconomyTuning.Current(s);
            float solarReduction = SolarPowerRules.Reduction(s);
            // Settings are null when the service policy is inactive, and then every ticket, the
            // private bath's included, comes from market prices.
            var serviceSettings = ServicePolicyRules.Active(s) ? ServicePolicyRules.Current(s) : null;
            // 貸切風呂だけは宿の方針の料金を使う。
            int Ticket(BuildingKind kind) => serviceSettings == null || kind != BuildingKind.PrivateBathhouse ? JapanEconomy.Ticket(s, market, kind)
                : serviceSettings.privateBath == PrivateBathPolicy.Closed ? 0 : serviceSettings.privateBathPrice;
            var graph = FloorRules.Graph(s, true);
            var sites = Sites(s, graph);
            int appeal = Appeal(s, sites);
            // Day visitors are zero when appeal is zero. Otherwise they come from appeal, season,
            // reputation and travel demand, capped at 1100. For example, appeal 50, season 1,
            // reputation 40 and travel 1 give 365 × 1.04 = 379.6, rounded to 380.
            int day = appeal == 0 ? 0 : Mathf.Clamp(Mathf.RoundToInt((65 + appeal * 6) * StudyRules.Season(s.month) * (.8f + s.reputation * .006f) * market.Travel), 0, 1100);
            // Each advertising level adds 3.5 percent, so 380 at level 2 becomes 406.6, rounded to
            // 407.
            day = Mathf.RoundToInt(day * (1 + s.advertising * .035f));
            day = EconomyTuning.People(day, tune.dayVisitors);
            day = Mathf.RoundToInt(day * CampaignRules.DayVisitorMultiplier(s));
            // Inn day-bath visitors from a valid service report are added even when appeal is
            // zero.
            int lodgingAccess = service?.Valid == true ? service.dayBathVisitors : 0;
            day += lodgingAccess;
            // walkIns is fixed before the safety, fan and transport visitors are added, because
            // those three come after the walk-ins and overnight guests in traveller order.
            int walkIns = day;
            int safetyBonus = TownSafetyRules.VisitorBonus(s, sites.Where(v => v.result.connected && !v.result.fireDamaged).Select(v => (v.building, v.distance)));
            var transport = RoadTransportRules.Plan(s);
            int transportVisitors = transport.TotalVisitors;
            horseBoom ??= HorseGameBoomRules.Plan(s);
            int fanVisitors = horseBoom.dayFans;
            day += safetyBonus + fanVisitors + transportVisitors;
            float[] mix = GuestSegments.Mix(s, sites.Where(v => v.result.connected && !v.result.fireDamaged)
                .Select(v => (v.building, v.distance)));
            var report = new TownReport
            {
                transport = transport,
                guestVersion = 1,
                cohorts = GuestSegments.EmptyCohorts(),
                ageMix = mix,
                dayVisitors = day,
                overnightVisitors = Mathf.Max(0, nights),
                appeal = appeal,
                demandBonus = appeal * .0035f,
                amenitySupport = sites.Any(v => v.result.connected) ? TownAmenities.Support(s) : 0
            };
            // report.facilities holds the same result objects as the sites, so every later update
            // through site.result appears in the report.
            foreach (var site in sites) report.facilities.Add(site.result);
            // Only connected, undamaged facilities with capacity can sell. This also keeps
            // capacity above zero in the occupancy term of the score.
            var buyers = sites.Where(v => v.result.connected && !v.result.fireDamaged && v.result.capacity > 0).ToArray();
            var root = TownAccess.Root(s);
            var entrances = FloorRules.Entrances(s);
            // Rest stops need an entrance, and the inn's smoking area is left out when the service
            // report is valid.
            var stops = s.buildings.Where(b => GuestSegments.IsRest(b.kind) && entrances.ContainsKey(b.id)
                && (service?.Valid != true || b.id != service.smokingAreaBuildingId))
                .Select(b => new GuestRestStop { buildingId = b.id, door = entrances[b.id] }).ToList();
            // The lender counts as open when it is undamaged and has an entrance; it does not have
            // to be connected.
            bool lenderOpen = s.buildings.Any(b => b.kind == BuildingKind.TownLender && !b.fireDamaged && entrances.ContainsKey(b.id));
            var planner = new GuestWalkPlanner(graph, stops);
            var byId = sites.ToDictionary(v => v.building.id);
            var restUses = new Dictionary<int, int>();
            // Connections are sorted by building id so the round-robin choice below stays stable
            // between runs.
            var bus = transport.connections.Where(c => c.bus).OrderBy(c => c.buildingId).ToArray();
            var car = transport.connections.Where(c => !c.bus).OrderBy(c => c.buildingId).ToArray();
            // Traveller indices run as follows: walk-ins and overnight guests mixed in [0,
            // peopleTotal), then safety-bonus visitors, then horse-game fans, then transport
            // arrivals with buses before cars.
            int peopleTotal = walkIns + report.overnightVisitors;
            int travellers = day + report.overnightVisitors;
            int serviceAt = 0, walkIn = 0;
            bool preferenceScale = GuestPreferenceRules.Active(s);
            var claimedTrips = new HashSet<int>();
            GuestProfile[] walkInGuests = null, overnightGuests = null, bonusGuests = null, fanGuests = null, busGuests = null, carGuests = null;
            // 空き枠の判定。経路上で先に使う分(pending)も数に入れる。
            bool Has(int id, Dictionary<int, int> pending) => !byId.TryGetValue(id, out var v) || v.result.visits + (pending != null && pending.TryGetValue(id, out int additional) ? additional : 0) < v.result.capacity;
            // Checks room against recorded visits only, with nothing counted in advance.
            Func<int, bool> available = id => Has(id, null);
            if (preferenceScale)
            {
                report.preferenceVersion = 1; report.groups = GuestPreferenceRules.EmptyGroups();
                // Regular walk-ins come first and inn day-bath guests last, which matches the loop
                // marking the final lodgingAccess walk-ins as day-bath guests. Each stream uses
                // its own seed base.
                walkInGuests = GuestPreferenceRules.DayProfiles(s, walkIns - lodgingAccess, mix, 2000000, 0, false)
                    .Concat(GuestPreferenceRules.DayProfiles(s, lodgingAccess, mix, 2100000, 0, true)).ToArray();
                // 予約台帳の宿泊客がいればそれを使い、いなければ新たに作る。
                overnightGuests = (service?.overnightGuests?.Count > 0) ? service.overnightGuests.ToArray()
                    : GuestPreferenceRules.DayProfiles(s, report.overnightVisitors, mix, 1000000, 0, false);
                bonusGuests = GuestPreferenceRules.DayProfiles(s, safetyBonus, mix, 3000000, 1, false);
                fanGuests = GuestPreferenceRules.DayProfiles(s, fanVisitors, mix, 4000000, 2, false);
                busGuests = GuestPreferenceRules.DayProfiles(s, transport.busVisitors, mix, 5000000, 0, false);
                carGuests = GuestPreferenceRules.DayProfiles(s, transport.carVisitors, mix, 6000000, 0, false);
            }
            for (int traveller = 0; traveller < travellers; traveller++)
            {
                // The three flags follow the index layout, so a traveller is at most one of them.
                bool transportArrival = traveller >= peopleTotal + safetyBonus + fanVisitors;
                bool horseGameFan = traveller >= peopleTotal + safetyBonus && !transportArrival;
                bool bonusVisitor = traveller >= peopleTotal && !horseGameFan && !transportArrival;
                // Overnight guests are spread evenly through the first peopleTotal indices,
                // because the integer quotient steps up exactly overnightVisitors times. With 10
                // people and 3 overnight, indices 3, 6 and 9 are overnight. The earlier flags
                // short-circuit the division, so it never runs when peopleTotal is zero.
                bool overnight = !bonusVisitor && !horseGameFan && !transportArrival && (long)(traveller + 1) * report.overnightVisitors / peopleTotal > (long)traveller * report.overnightVisitors / peopleTotal;
                var guest = horseGameFan ? GuestSegments.CreateHorseGameFan(traveller, s.month)
                    : bonusVisitor ? GuestSegments.CreateRaceVisitor(traveller, s.month)
                    : GuestSegments.Create(traveller, s.month, mix);
                // This traveller's position among overnight guests, read before serviceAt
                // advances.
                int member = serviceAt;
                var reservation = overnight ? ServicePolicyRules.ReservationFor(service, member) : null;
                bool innDayBath = false;
                if (overnight)
                {
                    if (service?.overnightGuests?.Count > 0)
                        guest = service.overnightGuests[serviceAt % service.overnightGuests.Count];
                    serviceAt++;
                }
                else if (!bonusVisitor && !horseGameFan && !transportArrival)
                {
                    // The last lodgingAccess walk-ins become inn day-bath guests with a quiet
                    // purpose.
                    if (walkIn >= walkIns - lodgingAccess) { guest.purpose = GuestPurpose.Quiet; innDayBath = true; }
                    walkIn++;
                }
                if (preferenceScale)
                {
                    // Preference mode swaps in the pre-generated profile for the same position.
                    // walkIn was already incremented, hence walkIn - 1.
                    if (overnight) guest = overnightGuests[member];
                    else if (bonusVisitor) guest = bonusGuests[traveller - peopleTotal];
                    else if (horseGameFan) guest = fanGuests[traveller - peopleTotal - safetyBonus];
                    else if (transportArrival)
                    {
                        int arrival = traveller - peopleTotal - safetyBonus - fanVisitors;
                        guest = arrival < transport.busVisitors ? busGuests[arrival] : carGuests[arrival - transport.busVisitors];
                    }
                    else guest = walkInGuests[walkIn - 1];
                }
                var groupRow = preferenceScale ? report.groups[(int)guest.partyKind] : null;
                if (groupRow != null)
                {
                    // A travel group is counted once, at its first member, while every member adds
                    // to visitors.
                    if (claimedTrips.Add(guest.travelGroupId)) { groupRow.groups++; groupRow.interests[(int)guest.groupInterest]++; }
                    groupRow.visitors++;
                    if (overnight) groupRow.overnight++; else groupRow.day++;
                }
                // Snapshots of the report-wide loss counters, so the group row receives only this
                // traveller's losses.
                int lostBudget0 = report.lostBudget, lostTime0 = report.lostTime, lostCapacity0 = report.lostCapacity, lostNoise0 = report.lostNoise;
                var cohort = report.cohorts[guest.Segment];
                cohort.visitors++;
                if (overnight) cohort.overnight++; else cohort.day++;
                var trip = new TownTrip
                {
                    guest = guest,
                    overnight = overnight,
                    purpose = guest.horseGameFan ? "ゲームからの観戦旅行"
                        : preferenceScale ? GuestPreferenceRules.InterestNames[(int)guest.groupInterest] : GuestSegments.PurposeNames[(int)guest.purpose],
                    budget = EconomyTuning.People(GuestSegments.Budget(guest, traveller, s.month, overnight, market.spending), tune.spending),
                    timeBudget = GuestSegments.TimeBudget(guest, traveller, s.month)
                };
                // 金貸しが開いていれば手持ち目安に2割上乗せする。
                if (lenderOpen) trip.budget += trip.budget / 5;
                trip.innDayBath = innDayBath;
                if (reservation != null)
                {
                    trip.bookingId = reservation.bookingId;
                    // 予約の中で何人目かを数え、その人の部屋を決める。
                    int slot = member; foreach (var r in service.bookings) { if (r == reservation) break; slot -= r.people; }
                    // slot is member minus the people of the bookings listed before this
                    // reservation, giving the guest's position inside it.
                    trip.bookingMember = slot;
                    // Walks the rooms in order and stops at the first one whose people count
                    // exceeds the remaining slot. For example, rooms of 2 and 3 with slot 3 pass
                    // the first (slot becomes 1) and settle on the second. A slot past every room
                    // leaves the last room assigned.
                    foreach (var room in reservation.rooms)
                    {
                        trip.roomBuildingId = room.buildingId;
                        trip.privateRoomBath = GuestRoomRules.PrivateBathShare(room.kind) > 0;
                        if (slot < room.people) break; slot -= room.people;
                    }
                    // 食事の予約を買ったかは、その予約の朝/夜フラグで関係する宿泊人分を数える。
                    if (reservation.mealServiceVersion == 1)
                        GuestMealService.Outing(reservation, trip.bookingMember, out trip.mealDay, out trip.mealMorning, out trip.hasInnMeals, out trip.missedInnMeal);
                    else trip.hasInnMeals = reservation.requestBreakfast && service.breakfastMeals > 0 || reservation.requestDinner && service.dinnerMeals > 0;
                }
                if (transportArrival)
                {
                    int index = traveller - peopleTotal - safetyBonus - fanVisitors;
                    trip.byBus = index < transport.busVisitors;
                    var lines = trip.byBus ? bus : car;
                    // Arrivals pick a connection round-robin by their index within their mode. In
                    // preference mode the travel group id is used instead, so members of one group
                    // share a connection.
                    var connection = lines[(preferenceScale ? guest.travelGroupId : trip.byBus ? index : index - transport.busVisitors) % lines.Length];
                    trip.transportBuildingId = connection.buildingId;
                    trip.arrivalNode = connection.node;
                }
                else if (reservation?.transportBuildingId > 0)
                {
                    // Overnight guests whose reservation names a transport building arrive where
                    // the booking says. Everyone else starts at the town root.
                    trip.transportBuildingId = reservation.transportBuildingId;
                    trip.byBus = reservation.byBus; trip.arrivalNode = reservation.arrivalNode;
                }
                else trip.arrivalNode = root;
                // The arrival point is also where every return route must end.
                var visitorEntry = trip.arrivalNode;
                var current = visitorEntry; int timeSpent = 0, missed = 0;
                var fulfilled = new HashSet<BuildingKind>();
                var wants = GuestSegments.Wants(guest, traveller, s.month);
                // A guest who missed an inn meal puts the tea house first and keeps at most three
                // wishes.
                if (trip.missedInnMeal) wants = new[] { BuildingKind.TeaHouse }.Concat(wants.Where(k => k != BuildingKind.TeaHouse)).Take(3).ToArray();
                // 施設の利用を記録する。金貸しがあれば一部の業種で買い増しが付く。
                void Visit(Site site, int ticket)
                {
                    int lenderFee = 0;
                    if (lenderOpen && ticket > 0)
                    {
                        int category = FacilityCatalogue.Category(site.building.kind);
                        if (category == 2 || category == 3)
                        {
                            // For category 2 and 3 facilities, the lender adds up to a tenth of
                            // the ticket, but never more than the budget left after the ticket.
                            // For example, a 1200 ticket with 80 left over adds 80. A third of the
                            // fee goes to variable cost.
                            lenderFee = System.Math.Min(ticket / 10, System.Math.Max(0, trip.budget - trip.spent - ticket));
                            ticket += lenderFee; report.lenderPurchases += lenderFee;
                        }
                    }
                    trip.spent += ticket;
                    trip.stops.Add(site.building.id); trip.paid.Add(ticket);
                    trip.itinerary.Add(site.building.id);
                    site.result.visits++;
                    if (guest.gender == GuestGender.Female) site.result.womenVisits++; else site.result.menVisits++;
                    site.result.revenue += ticket;
                    site.result.variableCost += lenderFee / 3 + JapanEconomy.TownCost(s, market, site.building.kind, TownEconomy.VariableCost(site.building.kind));
                    // Storing the group marks the wish as met, so later wishes for the same group
                    // are skipped.
                    fulfilled.Add(FacilityCatalogue.Offer(site.building.kind).group);
                    cohort.visits++; cohort.spent += ticket;
                    if (groupRow != null)
                    {
                        groupRow.visits++; groupRow.spent += ticket;
                        groupRow.services[GuestPreferenceRules.Service(site.building.kind)]++;
                        var usage = groupRow.facilities.FirstOrDefault(f => f.kind == site.building.kind);
                        if (usage == null) groupRow.facilities.Add(usage = new TownGroupFacilityUse { kind = site.building.kind });
                        usage.visits++; usage.spent += ticket;
                    }
                }
                // 歩いた道のりと、途中で寄った休み場を記録する。
                void Walk(GuestJourney leg)
                {
                    trip.ropewayRides += leg.ropewayRides;
                    foreach (var r in leg.rests)
                    {
                        trip.rests.Add(r);
                        report.restVisits++;
                        cohort.restVisits++;
                        restUses[r] = restUses.TryGetValue(r, out var n) ? n + 1 : 1;
                        // Rests that are also facilities are recorded as zero-price visits that
                        // use capacity. Other rests only join the itinerary.
                        if (byId.TryGetValue(r, out var rest)) Visit(rest, 0); else trip.itinerary.Add(r);
                    }
                    // The effort carried forward is the leg's final effort, reset wherever the leg
                    // rested.
                    trip.travelTime += leg.walkingMinutes; trip.walkSinceRest = leg.finalEffort;
                }
                // 施設から到着地点へ戻れるか。往路で使う休み場と施設の枠は先取りして数える。
                GuestJourney Departure(GuestJourney leg, Site candidate)
                {
                    var pending = leg.rests.GroupBy(id => id).ToDictionary(g => g.Key, g => g.Count());
                    pending[candidate.building.id] = pending.TryGetValue(candidate.building.id, out var n) ? n + 1 : 1;
                    // The return search starts at the candidate's door, with the effort left after
                    // using the facility, and has no range limit.
                    return planner.Find(candidate.door, visitorEntry, guest,
                        GuestSegments.EffortAfterFacility(guest, candidate.building.kind, leg.finalEffort),
                        id => Has(id, pending), int.MaxValue);
                }
                foreach (var want in wants)
                {
                    if (fulfilled.Contains(want)) continue;
                    // Candidates must be eligible for this guest, match the wished group (the
                    // racecourse by exact kind), and have a door reachable from the current
                    // position.
                    var candidates = buyers.Where(v => GuestFacilities.Eligible(guest, v.building.kind, trip.hasInnMeals)
                        && (want == BuildingKind.Racecourse ? v.building.kind == BuildingKind.Racecourse : FacilityCatalogue.Offer(v.building.kind).group == want)
                        && planner.Map(current).ContainsKey(v.door)).ToArray();
                    Site selected = null; GuestJourney journey = null; float score = float.NegativeInfinity;
                    bool walking = false, hours = false, money = false, tooLoud = false;
                    // Room, budget and noise are checked before any route search. Each failure
                    // adds to that candidate's decline counter, so one guest can add several
                    // declines across wishes.
                    foreach (var candidate in candidates)
                    {
                        if (!Space(candidate, guest))
                        {
                            candidate.result.declinedCapacity++;
                            continue;
                        }
                        int ticket = Ticket(candidate.building.kind);
                        if (trip.spent + ticket > trip.budget)
                        {
                            money = true; candidate.result.declinedBudget++; continue;
                        }
                        if (candidate.noise * guest.quietPreference > .85f)
                        {
                            tooLoud = true; candidate.result.declinedNoise++; continue;
                        }
                        var route = planner.Find(current, candidate.door, guest, trip.walkSinceRest, available, int.MaxValue);
                        if (route == null)
                        {
                            walking = true; candidate.result.declinedWalk++;
                            if (guest.childrenInParty) candidate.result.declinedChildrenWalk++;
                            continue;
                        }
                        var departure = Departure(route, candidate);
                        // When the full-range route leaves no way back, a route limited to half
                        // the guest's walk limit is tried. A different outbound route changes the
                        // effort and rests carried into the return search.
                        if (departure == null)
                        {
                            var halfRange = planner.Find(current, candidate.door, guest, trip.walkSinceRest,
                                available, guest.walkLimit / 2);
                            if (halfRange != null)
                            {
                                route = halfRange;
                                departure = Departure(halfRange, candidate);
                            }
                        }
                        if (departure == null)
                        {
                            walking = true; candidate.result.declinedWalk++;
                            if (guest.childrenInParty) candidate.result.declinedChildrenWalk++;
                            continue;
                        }
                        // The time check covers the outbound walk, the stay and the walk back to
                        // the arrival point.
                        if (timeSpent + route.minutes + Duration(candidate.building.kind) + departure.minutes > trip.timeBudget)
                        {
                            hours = true; candidate.result.declinedTime++; continue;
                        }
                        // Example: preference 1 gives 28, ten minutes for a non-senior costs 5.5,
                        // an 800 ticket on a 4000 budget at sensitivity 1 costs 4.4, and half
                        // occupancy costs 1.5. That leaves 16.6 before the placement, noise and
                        // fit terms.
                        float candidateScore = candidate.placementBonus + GuestSegments.Preference(guest, candidate.building.kind) * 28
                            - route.minutes * (guest.age == GuestAge.Senior ? .85f : .55f)
                            - (float)ticket / Mathf.Max(1, trip.budget) * 22f * guest.priceSensitivity
                            - candidate.noise * guest.quietPreference * 15f
                            - (float)candidate.result.visits / candidate.result.capacity * 3f
                            - (preferenceScale ? (1 - GuestPreferenceRules.CapacityFit(guest, candidate.result.capacity - candidate.result.visits)) * 16 : 0f);
                        // The comparison is strict, so ties keep the earlier candidate in
                        // building-id order.
                        if (candidateScore > score)
                        {
                            score = candidateScore; selected = candidate; journey = route;
                        }
                    }
                    // A lost wish is filed under one reason in a fixed priority: nothing eligible,
                    // all full, no room on the guest's bath side, then the walking, time, budget
                    // and noise flags. The order does not depend on how often each reason
                    // occurred.
                    if (selected == null)
                    {
                        report.lostVisits++;
                        missed++;
                        if (candidates.Length == 0)
                        { report.lostUnavailable++; cohort.lostUnavailable++; }
                        else if (candidates.All(v => v.result.visits >= v.result.capacity))
                        { report.lostCapacity++; cohort.lostCapacity++; }
                        else if (candidates.All(v => !TownEconomy.Space(v, guest))) { report.lostBath++; cohort.lostBath++; }
                        else if (walking) { report.lostWalk++; cohort.lostWalk++; }
                        else if (hours) { report.lostTime++; cohort.lostTime++; }
                        else if (money) { report.lostBudget++; cohort.lostBudget++; }
                        else if (tooLoud) { report.lostNoise++; cohort.lostNoise++; }
                        else { report.lostUnavailable++; cohort.lostUnavailable++; }
                        continue;
                    }
                    Walk(journey);
                    timeSpent += journey.minutes + Duration(selected.building.kind);
                    Visit(selected, Ticket(selected.building.kind));
                    // Effort after the stay becomes the start effort for the next leg, the same
                    // value the Departure check used.
                    trip.walkSinceRest = GuestSegments.EffortAfterFacility(guest, selected.building.kind, trip.walkSinceRest);
                    current = selected.door;
                }
                // 最後は到着した地点へ戻る。
                var ret = planner.Find(current, visitorEntry, guest, trip.walkSinceRest, available, int.MaxValue);
                // Every chosen stop passed the Departure check with this effort, so a missing
                // return means the plan is inconsistent, and the forecast stops with an exception.
                if (ret == null) throw new InvalidOperationException("帰路を予約できない訪問計画です。");
                Walk(ret);
                trip.timeSpent = timeSpent + ret.minutes;
                trip.remainingBudget = trip.budget - trip.spent;
                trip.remainingTime = trip.timeBudget - trip.timeSpent;
                if (trip.spent > 0) { report.buyers++; cohort.buyers++; }
                if (trip.stops.Distinct().Count() >= 2) report.multiStopVisitors++;
                // Each missed wish costs 17 and any rest adds 3, clamped to 20–98. For example,
                // two misses with a rest give 92 - 34 + 3 = 61.
                trip.satisfaction = Mathf.Clamp(92 - missed * 17 + (trip.rests.Count > 0 ? 3 : 0), 20, 98);
                cohort.satisfaction += trip.satisfaction;
                if (overnight) report.overnightSatisfaction += trip.satisfaction;
                // Missed wishes take priority over the rest message in the feedback.
                trip.feedback = missed > 0 ? "希望した立寄りを見送ったところがありました。" : trip.rests.Count > 0 ? "途中で休んで、もう一軒回れました。" : "目的に合う施設を無理なく回れました。";
                if (groupRow != null)
                {
                    if (trip.spent > 0) groupRow.buyers++;
                    // Only the losses this traveller caused are added to the group row.
                    groupRow.lostBudget += report.lostBudget - lostBudget0;
                    groupRow.lostTime += report.lostTime - lostTime0;
                    groupRow.lostCapacity += report.lostCapacity - lostCapacity0;
                    groupRow.lostNoise += report.lostNoise - lostNoise0;
                }
                report.trips.Add(trip);
            }
            // Safety is judged once, after all trips have filled the facility results.
            report.safety = TownSafetyRules.Evaluate(s, report.facilities, graph, safetyBonus, lenderOpen);
            int penalty = report.safety?.satisfactionPenalty ?? 0;
            if (penalty > 0)
            {
                // The overnight sum is rebuilt because each trip can drop. A trip loses the
                // penalty but not below 20, and its cohort sum loses the same amount.
                report.overnightSatisfaction = 0;
                foreach (var trip in report.trips)
                {
                    int value = Mathf.Max(20, trip.satisfaction - penalty); int lost = trip.satisfaction - value;
                    report.cohorts[trip.guest.Segment].satisfaction -= lost; trip.satisfaction = value;
                    if (trip.overnight) report.overnightSatisfaction += value;
                }
            }
            report.restUses = restUses.Select(v => new GuestRestUse { buildingId = v.Key, visits = v.Value }).ToList();
            // The overnight sum becomes an average per overnight visitor, and is 0 when there are
            // none.
            report.overnightSatisfaction = report.overnightVisitors == 0 ? 0 : Mathf.RoundToInt((float)report.overnightSatisfaction / report.overnightVisitors);
            // 属性ごとの外出内容をまとめる。
            foreach (var c in report.cohorts)
            {
                // Cohort sums become per-visitor averages, and are 0 for empty cohorts.
                c.satisfaction = c.visitors == 0 ? 0 : Mathf.RoundToInt((float)c.satisfaction / c.visitors);
                c.feedback = GuestSegments.Feedback(c);
            }
            // 売上・変動費は街歩きの積み上げを唯一の出所にする(二重計上しない)。固定費は施設ごとに足す。
            foreach (var site in sites)
            {
                var f = site.result;
                report.totalVisits += f.visits; report.revenue += f.revenue; report.variableCost += f.variableCost;
                // Contribution subtracts upkeep and security cost from what the trips recorded, so
                // revenue and variable cost are counted only once.
                f.contribution = f.revenue - f.variableCost - JapanEconomy.Upkeep(s, site.building.kind, market, solarReduction) - f.securityCost;
            }
            // Runs after contributions are set, because the loss messages read them.
            RefreshDiagnosis(s, report);
            // Private-bath use is written back into the service report so the inn side sees the
            // same count.
            if (service?.Valid == true) service.privateBathVisits = sites.Where(v => v.building.kind == BuildingKind.PrivateBathhouse).Sum(v => v.result.visits);
            GuestPreferenceRules.ValidateReport(report);
            return report;
        }
    }
}
