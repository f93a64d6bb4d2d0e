/*
 * Records, for each guest-room kind, a month's room counts, capacity, person-nights, rate
 * multiplier, cleaning weight and lodging revenue, and checks loaded month reports against the
 * same rules. Capture either hands the month to the service-policy planner and returns its usage,
 * or builds schema-2 rows from saved and connected buildings. It then splits the report's nights
 * across kinds by bed share and assigns revenue, using a legacy suite-weighted total or per-kind
 * rates. Validate picks the expected kind set from the schema and row count, checks each row and
 * the report totals, and for schema 3 also walks every reservation and its room assignments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DralaRo
{
    /// <summary>保存済みの建物 kind ごとに月の実客室数を記録する。種類一覧、部屋数、人数、
    /// 料金・清掃負担および実部屋の結果を保持し、明細画面の表示と保存検証を同じ規則に通す。</summary>
    public static class RoomUsageRules
    {
        // schema 1 の保存が持つ種類。拡張客室を含まない保存は離れ・露天付き離れ・
        // 大部屋を加えた 6 種を、それ以外は一人用・和洋室・露天付き客室を加えた 9 種を読む。
        private static readonly BuildingKind[] LegacyKinds =
            { BuildingKind.Room, BuildingKind.Suite, BuildingKind.Lodge };
        /// <summary>
        /// The six-kind set: TrackedKinds uses it when no expanded guest room is built, and
        /// Validate expects it when a non-schema-1 record holds exactly six rows.
        /// </summary>
        private static readonly BuildingKind[] PreviousKinds =
            { BuildingKind.Room, BuildingKind.Suite, BuildingKind.Lodge, BuildingKind.DetachedRoom,
              BuildingKind.DetachedBathRoom, BuildingKind.FamilyRoom };

        /// <summary>今後の客室棟を増やしても過去の月内容が変わらないよう、記録対象は
        /// 設計済みの種類をこの順で列挙した固定集合にする。</summary>
        public static readonly BuildingKind[] Kinds =
            { BuildingKind.Room, BuildingKind.Suite, BuildingKind.Lodge, BuildingKind.DetachedRoom,
              BuildingKind.DetachedBathRoom, BuildingKind.FamilyRoom, BuildingKind.SingleRoom,
              BuildingKind.JapaneseWesternRoom, BuildingKind.OpenAirBathRoom };

        /// <summary>
        /// One shared exception for every reservation or allocation failure in
        /// ValidateReservations, so all those checks report the same message.
        /// </summary>
        internal static InvalidDataException InvalidAllocation() => new InvalidDataException("保存内の組予約・実部屋割当が不正です。");

        /// <summary>拡張客室が一つもない保存では、従来の 6 種だけを集計する。</summary>
        public static BuildingKind[] TrackedKinds(StudySave save)
            => save.buildings.Any(b => ExpandedGuestRooms.Kinds.Contains(b.kind))
                ? Kinds : PreviousKinds;

        /// <summary>
        /// Display labels for the kind list; any kind outside the nine falls back to a generic room
        /// label.
        /// </summary>
        public static string Name(BuildingKind kind) => kind switch
        {
            BuildingKind.Room => "一般客室",
            BuildingKind.Suite => "高級客室",
            BuildingKind.Lodge => "客室棟",
            BuildingKind.DetachedRoom => "離れ",
            BuildingKind.DetachedBathRoom => "露天付き離れ",
            BuildingKind.FamilyRoom => "大部屋",
            BuildingKind.SingleRoom => "一人用客室",
            BuildingKind.JapaneseWesternRoom => "和洋室",
            BuildingKind.OpenAirBathRoom => "露天付き客室",
            _ => "客室"
        };

        public static string Description(BuildingKind kind) => kind switch
        {
            BuildingKind.Room => "和室・1室2人",
            BuildingKind.Suite => "上級和室・1室2人",
            BuildingKind.Lodge => "1棟：3人部屋×2室",
            BuildingKind.DetachedRoom => "独立した1室・2人",
            BuildingKind.DetachedBathRoom => "専用露天風呂付き・1室2人",
            BuildingKind.FamilyRoom => "広い和室・1室4人",
            BuildingKind.SingleRoom => "ベッド1台・1室1人",
            BuildingKind.JapaneseWesternRoom => "ベッド2台＋布団1組・3人",
            BuildingKind.OpenAirBathRoom => "本館の専用露天・1室2人",
            _ => "客室"
        };

        /// <summary>
        /// A Lodge building counts as two rooms and every other kind as one; this scales
        /// installedRooms and openRooms and bounds roomIndex in reservations.
        /// </summary>
        public static int Rooms(BuildingKind kind) => kind == BuildingKind.Lodge ? 2 : 1;
        /// <summary>
        /// Validate requires capacity to equal openRooms times this value, so a row captured from
        /// building beds passes only if StudyRules.Def(kind).beds equals Rooms(kind) times this,
        /// for example a Lodge at 2 × 3 = 6 beds.
        /// </summary>
        public static int PeoplePerRoom(BuildingKind kind) => kind switch
        {
            BuildingKind.SingleRoom => 1,
            BuildingKind.Lodge or BuildingKind.JapaneseWesternRoom => 3,
            BuildingKind.FamilyRoom => 4,
            _ => 2
        };

        /// <summary>月末時点の施設状態を、過去月を計算し直せるように取る。</summary>
        public static MonthlyRoomUsage Capture(
            StudySave save, MonthReport report, IReadOnlyCollection<Building> connected)
        {
            // With a service policy active, the planner gets the larger of demand and nights,
            // report.nights is overwritten with its person-nights, and its usage is returned,
            // skipping the split below.
            if (ServicePolicyRules.Active(save))
            {
                report.servicePolicy = ServicePolicyRules.Plan(
                    save, Math.Max(report.demand, report.nights), connected, out var roomUsage);
                report.nights = report.servicePolicy.personNights;
                return roomUsage;
            }
            var usage = new MonthlyRoomUsage { schema = 2, days = StudyRules.Days(report.month) };
            foreach (var kind in TrackedKinds(save))
            {
                // installed counts every saved building of the kind, while rows holds only the
                // connected ones that supply open rooms and capacity.
                int installed = save.buildings.Count(b => b.kind == kind);
                var rows = connected.Where(b => b.kind == kind).ToArray();
                int beds = StudyRules.Def(kind).beds;
                // With open buildings, rate is the bed-weighted mean of each building's own
                // multiplier; with none, the kind's base multiplier is stored so the row still
                // carries a rate.
                int capacity = rows.Length * beds;
                float rate = capacity > 0
                    ? (float)(rows.Sum(b => (double)beds * GuestRoomRules.RateMultiplier(save, b, connected)) / capacity)
                    : GuestRoomRules.BaseRateMultiplier(kind);
                usage.kinds.Add(new RoomKindUsage
                {
                    kind = kind,
                    installedRooms = installed * Rooms(kind),
                    openRooms = rows.Length * Rooms(kind),
                    installedCapacity = installed * beds,
                    capacity = capacity,
                    rateMultiplier = rate,
                    cleaningWeight = GuestRoomRules.CleaningWeight(kind)
                });
            }

            // When report.beds is zero no nights are split, and every row keeps its default
            // person-nights.
            if (report.beds > 0)
            {
                // 床数で種類別の宿泊人数を按分する。余りは端数が大きい
                // 種類へ 1 ずつ渡し、宿泊総数を変えない。
                foreach (var row in usage.kinds)
                    row.personNights = (int)((long)report.nights * row.capacity / report.beds);
                // Example: 10 nights over capacities 4 and 2 (6 beds) gives floors 6 and 3 with
                // remainders 40 % 6 = 4 and 20 % 6 = 2, so the one leftover night goes to the
                // first kind (7 + 3 = 10); ties fall to the lower enum value.
                int unallocated = report.nights - usage.kinds.Sum(k => k.personNights);
                foreach (var row in usage.kinds.Where(k => k.capacity > 0)
                         .OrderByDescending(k => (long)report.nights * k.capacity % report.beds)
                         .ThenBy(k => k.kind).Take(unallocated)) row.personNights++;
            }

            // 旧来の 3 種だけが稼働している月は旧料率つきの総売上を按分し、
            // それ以外は種類ごとの料率で売上を求める。
            var tuning = EconomyTuning.Current(save);
            // The legacy branch applies only when no kind outside Room, Suite and Lodge has open
            // capacity.
            if (!usage.kinds.Any(k => k.capacity > 0 && !LegacyKinds.Contains(k.kind)))
            {
                // The suite share of beds raises the whole month's rate by up to 25 percent; for
                // example 100 nights at price 1000 with 4 of 8 beds in suites gives 100 × 1000 ×
                // 1.125 = 112500 before spending scaling.
                float suiteBeds = connected.Where(b => b.kind == BuildingKind.Suite)
                    .Sum(b => StudyRules.Def(b.kind).beds);
                long rateRevenue = EconomyTuning.Money(
                    (long)Math.Round(report.nights * save.price
                        * (report.beds == 0 ? 1 : 1 + suiteBeds / report.beds * 0.25)),
                    tuning.spending);
                AllocateLegacyRevenue(usage.kinds, rateRevenue);
            }
            else foreach (var k in usage.kinds)
                k.lodgingRevenue = EconomyTuning.Money(
                    (long)Math.Round(k.personNights * (double)save.price * k.rateMultiplier),
                    tuning.spending);
            return usage;
        }

        /// <summary>
        /// Splits a total in proportion to person-nights × rate, flooring each share and then
        /// giving one unit each to the largest fractional parts (ties by kind), so the shares add
        /// up exactly to revenue. Example: 100 over weights 1 and 2 gives 33.33 and 66.67, floored
        /// to 33 and 66, and the leftover 1 makes the second 67. With zero total weight, no row is
        /// assigned anything.
        /// </summary>
        private static void AllocateLegacyRevenue(IReadOnlyCollection<RoomKindUsage> rows, long revenue)
        {
            decimal weight = rows.Sum(k => (decimal)k.personNights * (decimal)k.rateMultiplier);
            if (weight <= 0m) return;
            var fractions = new List<(RoomKindUsage Row, decimal Value)>();
            foreach (var k in rows)
            {
                decimal exact = revenue * ((decimal)k.personNights * (decimal)k.rateMultiplier) / weight;
                k.lodgingRevenue = (long)decimal.Floor(exact);
                fractions.Add((k, exact - k.lodgingRevenue));
            }
            // Each floor drops less than one unit, so the remainder is smaller than the number of
            // rows and the cast to int cannot overflow.
            int remainder = (int)(revenue - rows.Sum(k => k.lodgingRevenue));
            foreach (var (row, _) in fractions.OrderByDescending(k => k.Value).ThenBy(k => k.Row.kind)
                                             .Take(remainder)) row.lodgingRevenue++;
        }

        /// <summary>
        /// Occupancy as a percentage of capacity × days; for example 60 person-nights over 4 beds
        /// and 30 days gives 50. Zero or negative capacity or days yields 0, and the long product
        /// keeps large capacities from overflowing.
        /// </summary>
        public static double Occupancy(int personNights, int capacity, int days)
            => capacity <= 0 || days <= 0 ? 0 : personNights * 100.0 / ((long)capacity * days);

        /// <summary>保存読み込み時の検証。不正な記録は InvalidDataException で知らせる。</summary>
        public static void Validate(MonthReport report)
        {
            var usage = report.roomUsage;
            // A missing record or schema 0 is accepted without checks.
            if (usage == null || usage.schema == 0) return;
            // Schema 1 expects the three legacy kinds; later schemas expect six kinds when exactly
            // six rows are present and all nine otherwise.
            var expected = usage.schema == 1 ? LegacyKinds :
                usage.kinds?.Count == PreviousKinds.Length ? PreviousKinds : Kinds;
            // Comparing the sorted kind lists against a set of distinct kinds rejects both
            // duplicates and foreign kinds, while allowing rows in any order.
            if (!usage.Valid || usage.days != StudyRules.Days(report.month)
                || usage.kinds == null || usage.kinds.Count != expected.Length
                || usage.kinds.Any(k => k == null)
                || !usage.kinds.Select(k => k.kind).OrderBy(k => k).SequenceEqual(expected.OrderBy(k => k)))
                throw new InvalidDataException("保存内の客室利用記録の形式が不正です。");
            foreach (var row in usage.kinds)
            {
                // Per-row invariants are open ≤ installed rooms, capacities derived from room
                // counts, and person-nights no more than capacity × days; long products keep the
                // comparisons from overflowing.
                if (row.installedRooms < 0 || row.openRooms < 0 || row.openRooms > row.installedRooms
                    || row.installedCapacity != (long)row.installedRooms * PeoplePerRoom(row.kind)
                    || row.capacity != (long)row.openRooms * PeoplePerRoom(row.kind)
                    || row.personNights < 0 || row.personNights > (long)row.capacity * usage.days)
                    throw new InvalidDataException("保存内の客室数・定員・宿泊人数が一致しません。");
                // Schema 2 and later also store money and rates, so revenue must be non-negative
                // and zero when no one stayed, and both multipliers must be finite and positive.
                if (usage.schema >= 2 && (row.lodgingRevenue < 0
                    || row.personNights == 0 && row.lodgingRevenue != 0
                    || float.IsNaN(row.rateMultiplier) || float.IsInfinity(row.rateMultiplier)
                    || row.rateMultiplier <= 0 || float.IsNaN(row.cleaningWeight)
                    || float.IsInfinity(row.cleaningWeight) || row.cleaningWeight <= 0))
                    throw new InvalidDataException("保存内の客室料金・清掃負担・宿泊売上が不正です。");
            }
            // The per-kind capacities and nights must add up exactly to the report's bed and night
            // totals.
            if (usage.kinds.Sum(k => (long)k.capacity) != report.beds
                || usage.kinds.Sum(k => (long)k.personNights) != report.nights)
                throw new InvalidDataException("保存内の種類別宿泊人数と旅館全体の記録が一致しません。");
            if (usage.schema >= 2 && usage.kinds.Sum(k => (decimal)k.lodgingRevenue) != report.lodging)
                throw new InvalidDataException("保存内の種類別宿泊売上と旅館全体の記録が一致しません。");
            // Only schema 3 records carry individual reservations to check.
            if (usage.schema == 3) ValidateReservations(report);
        }

        /// <summary>
        /// Checks every reservation against the month's service-policy settings, then checks that
        /// the per-kind rows match the sums of the assigned rooms.
        /// </summary>
        private static void ValidateReservations(MonthReport report)
        {
            var usage = report.roomUsage;
            var servicePolicy = report.servicePolicy;
            var settings = servicePolicy?.settings;
            if (servicePolicy?.Valid != true || settings == null
                || settings.schema != 1
                || usage.reservations == null
                || usage.reservations.Count > 1000000
                || usage.reservations.Any(v => v == null))
                throw InvalidAllocation();
            // ids rejects duplicate booking numbers; used claims each (building, room, day) once;
            // physical pins each real room to a single kind, capacity and smoking flag.
            var ids = new HashSet<int>();
            var used = new HashSet<(int, int, int)>();
            var physical = new Dictionary<(int Building, int Room), (BuildingKind Kind, int People, bool Smoking)>();
            // Room revenue is checked with the report's own normalized tuning, not the save's
            // current tuning.
            var standardEconomy = EconomyTuning.Normalize(report.economicTuning);
            foreach (var b in usage.reservations)
            {
                // Range checks on the booking itself. Stays must end by month end. Extension hours
                // are capped by the setting and by checkIn − checkOut − 2, for example 15 − 10 − 2
                // = 3. A bus trip needs a transport building and no cars, and a transport building
                // without a bus needs at least one car and a route. Preference version 1 requires
                // partyKind and purpose to match the values derived from party, size and interest.
                if (b.bookingId < 1 || !ids.Add(b.bookingId) || b.arrivalDay < 0 || b.nights < 1
                    || b.nights > 4 || b.arrivalDay + b.nights > usage.days
                    || b.people < 1 || b.people > 6 || b.children < 0 || b.children > b.people - 1
                    || b.pets < 0 || b.pets > 1 || !Enum.IsDefined(typeof(PartyTarget), b.party)
                    || b.party == PartyTarget.Any
                    || !Enum.IsDefined(typeof(GuestPurpose), b.purpose)
                    || b.rooms == null || b.rooms.Count == 0 || b.rooms.Count > 6
                    || b.rooms.Any(v => v == null) || b.extensionHours < 0
                    || b.extensionHours > settings.extensionMaxHours
                    || b.extensionHours > Math.Max(0, settings.checkInHour - settings.checkOutHour - 2)
                    || !settings.paidExtension && b.extensionHours != 0
                    || b.transportBuildingId < 0 || b.transportBuildingId == int.MaxValue
                    || b.parkedCars < 0 || b.parkedCars > 2 || b.byBus && (b.transportBuildingId == 0 || b.parkedCars != 0)
                    || (b.transportBuildingId > 0 && !b.byBus && b.parkedCars == 0)
                    || b.transportRouteNodes < 0 || b.transportRouteNodes > RoadTransportRules.MaximumRouteNodes
                    || b.transportBuildingId > 0 && b.transportRouteNodes == 0
                    || b.preferenceVersion < 0 || b.preferenceVersion > 1
                    || b.preferenceVersion == 0 && b.party == PartyTarget.Friends
                    || b.preferenceVersion == 1 && (
                        !Enum.IsDefined(typeof(TravelPartyKind), b.partyKind)
                        || !Enum.IsDefined(typeof(TravelInterest), b.groupInterest)
                        || b.partyKind != GuestPreferenceRules.Kind(b.party, b.people)
                        || b.purpose != GuestPreferenceRules.LegacyPurpose(b.groupInterest)))
                    throw InvalidAllocation();
                // Party shapes: for example a Family of 4 must have exactly 2 children, and only
                // LongStay may stay more than one night, with at most two people.
                bool validParty = b.party switch
                {
                    PartyTarget.Solo => b.people == 1 && b.nights == 1,
                    PartyTarget.Couple => b.people == 2 && b.nights == 1,
                    PartyTarget.Family => b.people is >= 3 and <= 4 && b.children == b.people - 2 && b.nights == 1,
                    PartyTarget.Group => b.people >= 5 && b.nights == 1,
                    PartyTarget.Friends => b.people is >= 3 and <= 4 && b.nights == 1,
                    PartyTarget.LongStay => b.people <= 2 && b.nights >= 2, _ => true };
                // A smoking request is allowed only where the policy permits it, children only in
                // families, and groups, pets and meals only when the settings enable them.
                if (!validParty || b.smokingRequired && (settings.smoking == SmokingPolicy.NonSmoking
                    || settings.smoking == SmokingPolicy.SmokingArea && !servicePolicy.smokingAreaReady)
                    || b.party != PartyTarget.Family && b.children != 0
                    || !settings.acceptChildren && b.children > 0
                    || !settings.acceptGroups && b.party == PartyTarget.Group
                    || !settings.acceptPets && b.pets > 0
                    || b.requestBreakfast && !settings.breakfastEnabled
                    || b.requestDinner && !settings.dinnerEnabled)
                    throw InvalidAllocation();
                // A family split over several rooms must be in Lodge rooms of a single building,
                // and since the same room cannot be claimed twice on one day, that means at most
                // the Lodge's two rooms.
                if (b.party == PartyTarget.Family && b.rooms.Count > 1)
                {
                    if (b.rooms.Any(v => v.kind != BuildingKind.Lodge)
                        || b.rooms.Select(v => v.buildingId).Distinct().Count() != 1)
                        throw InvalidAllocation();
                }
                if (b.transportBuildingId > 0)
                {
                    // A transported party must arrive at a node with y equal to 0 inside the map
                    // bounds.
                    if (b.arrivalNode.y != 0 || !StudyRules.Inside(b.arrivalNode.x, b.arrivalNode.z))
                        throw InvalidAllocation();
                }
                foreach (var room in b.rooms)
                {
                    // Each room must be a tracked kind with an in-range index and its kind's fixed
                    // capacity. Pets are allowed only in detached kinds. The smoking flag must be
                    // off unless the policy is SmokingRooms, in which case it must match the
                    // booking's request.
                    if (!Kinds.Contains(room.kind) || room.buildingId < 1
                        || room.buildingId == int.MaxValue || room.roomIndex < 0
                        || room.roomIndex >= Rooms(room.kind) || room.capacity != PeoplePerRoom(room.kind)
                        || room.people < 1 || room.people > room.capacity
                        || room.lodgingRevenue < 0 || room.lodgingRevenue > ServicePolicyRules.MaximumMoney
                        || b.pets > 0 && !GuestRoomRules.IsDetached(room.kind)
                        || settings.smoking != SmokingPolicy.SmokingRooms && room.smoking
                        || settings.smoking == SmokingPolicy.SmokingRooms && room.smoking != b.smokingRequired)
                        throw InvalidAllocation();
                    // Expected revenue is the settings rate × people × nights, scaled by spending;
                    // for example 8000 × 2 × 3 = 48000 before scaling.
                    if (room.lodgingRevenue != EconomyTuning.Money(
                        (long)ServicePolicyRules.Rate(settings, room.kind) * room.people * b.nights,
                        standardEconomy.spending))
                        throw InvalidAllocation();
                    var phys = (room.buildingId, room.roomIndex);
                    var state = (room.kind, room.capacity, room.smoking);
                    // A room already seen in another booking must carry the same kind, capacity
                    // and smoking flag.
                    if (physical.TryGetValue(phys, out var prior) && prior != state) throw InvalidAllocation();
                    physical[phys] = state;
                    // Each night of the stay claims the room for that day, so overlapping stays in
                    // one room fail.
                    for (int day = b.arrivalDay; day < b.arrivalDay + b.nights; day++)
                        if (!used.Add((room.buildingId, room.roomIndex, day))) throw InvalidAllocation();
                }
                // Room occupants must add up exactly to the party size.
                if (b.rooms.Sum(v => v.people) != b.people) throw InvalidAllocation();
            }
            // Meals are checked only after every booking has passed the checks above.
            GuestMealService.Validate(usage, servicePolicy);
            foreach (var row in usage.kinds)
            {
                // For each kind, the assigned rooms must reproduce the row's person-nights,
                // room-nights and revenue, and use no more distinct rooms than are open.
                var rows = usage.reservations.SelectMany(b => b.rooms.Where(room => room.kind == row.kind)
                    .Select(room => (booking: b, room))).ToArray();
                if (row.roomNights < 0 || row.roomNights > (long)row.openRooms * usage.days
                    || rows.Sum(v => (long)v.booking.nights * v.room.people) != row.personNights
                    || rows.Sum(v => (long)v.booking.nights) != row.roomNights
                    || rows.Sum(v => (decimal)v.room.lodgingRevenue) != row.lodgingRevenue
                    || rows.Select(v => (v.room.buildingId, v.room.roomIndex)).Distinct().Count() > row.openRooms)
                    throw InvalidAllocation();
            }
        }
    }
}
