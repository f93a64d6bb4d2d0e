/*
 * Turns a save's service policy (room rates, meals, amenities, smoking, extensions, shuttle,
 * parking and day bathing) into a month of simulated reservations and service results, and checks
 * saved policies and month reports against the same rules. Current supplies the policy and derives
 * one from the legacy price and meal fields when no schema-1 policy is stored. Normalize clamps
 * every setting into range and serves as the canonical form for comparison and validation. Plan
 * draws parties until the requested person-nights are used up and places accepted ones in
 * day-by-day room slots. FinishServices then rations meals, transport and day baths and totals the
 * money and work, which ValidateReport later recomputes from the stored reservations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    public static class ServicePolicyRules
    {
        /// <summary>
        /// Every main room rate is clamped into this range by Current, Normalize and InheritedRate.
        /// The single, Japanese-Western and open-air rates may also be 0, which means the rate is
        /// inherited.
        /// </summary>
        public const int MinimumRate = 2000;
        public const int MaximumRate = 100000;
        /// <summary>
        /// Cap on the requested person-nights in Plan, and the upper bound for every count that
        /// ValidateReport checks.
        /// </summary>
        public const int MaximumPersonNights = 1000000;
        /// <summary>
        /// Largest value ValidateReport accepts for any single revenue or cost, and for the
        /// report's revenue and extra-cost totals.
        /// </summary>
        public const long MaximumMoney = 1000000000000;
        /// <summary>
        /// Cost per bus stop per day of the scheduled shuttle. FinishServices charges it even when
        /// no one rides.
        /// </summary>
        public const int ScheduledShuttleDailyCost = 800;
        /// <summary>
        /// Service work added for each bus stop on each day while the scheduled shuttle runs.
        /// </summary>
        public const float ScheduledShuttleDailyWork = .35f;

        /// <summary>
        /// A policy counts only when one is stored with schema 1. A null policy or any other schema
        /// leaves pricing to the legacy price and meal fields.
        /// </summary>
        public static bool Active(StudySave save) => save != null && save.servicePolicy?.schema == 1;

        /// <summary>
        /// Deep copy made by a JSON round trip, so callers can edit the result without changing the
        /// policy stored in the save.
        /// </summary>
        private static ServicePolicySettings Copy(ServicePolicySettings p) =>
            JsonUtility.FromJson<ServicePolicySettings>(JsonUtility.ToJson(p));

        /// <summary>
        /// An active save gets a copy of its stored policy. Otherwise the method builds an
        /// equivalent policy from the legacy single price and meal level.
        /// </summary>
        public static ServicePolicySettings Current(StudySave save)
        {
            if (Active(save))
                return Copy(save.servicePolicy);
            // The legacy meal level, clamped to 0..2, picks the dinner price. Breakfast is bundled
            // from level 1 upward.
            var meal = Mathf.Clamp(save.meal, 0, 2);
            int[] dinner = { 1800, 3500, 6000 };
            int breakfast = meal >= 1 ? 1500 : 0;
            // The legacy price included meals, so the room-only rate subtracts them. Example:
            // price 12000, multiplier 1 and meal level 1 give 12000 - 3500 - 1500 = 7000, which
            // lies inside 2000..100000.
            int Rate(BuildingKind kind) =>
                Mathf.Clamp(Mathf.RoundToInt(save.price * GuestRoomRules.BaseRateMultiplier(kind)) - dinner[meal] - breakfast,
                    MinimumRate, MaximumRate);
            // All other fields take fixed defaults. Fields not set here keep whatever a new
            // ServicePolicySettings holds, and IsUnchangedLegacy compares an installed policy
            // against exactly this object.
            return new ServicePolicySettings
            {
                schema = 1,
                roomRate = Rate(BuildingKind.Room), suiteRate = Rate(BuildingKind.Suite), lodgeRate = Rate(BuildingKind.Lodge),
                detachedRate = Rate(BuildingKind.DetachedRoom), detachedBathRate = Rate(BuildingKind.DetachedBathRoom),
                familyRate = Rate(BuildingKind.FamilyRoom), singleRate = Rate(BuildingKind.SingleRoom),
                japaneseWesternRate = Rate(BuildingKind.JapaneseWesternRoom), openAirBathRate = Rate(BuildingKind.OpenAirBathRoom),
                breakfastEnabled = meal >= 1, dinnerEnabled = true,
                breakfastPrice = 1500, dinnerPrice = dinner[meal], service = ServiceStyle.Standard,
                amenities = AmenityPolicy.Included, amenityRentalPrice = 500,
                smoking = SmokingPolicy.NonSmoking, smokingRoomPercent = 20,
                acceptChildren = true, acceptGroups = true, petFee = MinimumRate,
                partyTarget = PartyTarget.Any, purposeTarget = ServicePurposeTarget.Any,
                privateBath = PrivateBathPolicy.Paid, privateBathPrice = 1600,
                dayBathPrice = 1000, dayBathDailyLimit = 4,
                checkInHour = 15, checkOutHour = 10, paidExtension = true,
                extensionHourlyPrice = 1000, extensionMaxHours = 2, parkingEnabled = true
            };
        }

        /// <summary>
        /// Returns a clamped copy and never the input itself. A null source becomes a fresh
        /// instance, which is then clamped like any other.
        /// </summary>
        public static ServicePolicySettings Normalize(ServicePolicySettings source)
        {
            var p = source == null ? new ServicePolicySettings() : Copy(source);
            p.schema = 1;
            // The main rates are forced into 2000..100000, so a stored 0 here becomes 2000.
            p.roomRate = Mathf.Clamp(p.roomRate, MinimumRate, MaximumRate);
            p.suiteRate = Mathf.Clamp(p.suiteRate, MinimumRate, MaximumRate);
            p.lodgeRate = Mathf.Clamp(p.lodgeRate, MinimumRate, MaximumRate);
            p.detachedRate = Mathf.Clamp(p.detachedRate, MinimumRate, MaximumRate);
            p.detachedBathRate = Mathf.Clamp(p.detachedBathRate, MinimumRate, MaximumRate);
            p.familyRate = Mathf.Clamp(p.familyRate, MinimumRate, MaximumRate);
            // For these three kinds a 0 is kept, because Rate treats it as "inherit from
            // roomRate". Any other value, including a negative one, is clamped into the normal
            // range.
            p.singleRate = p.singleRate == 0 ? 0 : Mathf.Clamp(p.singleRate, MinimumRate, MaximumRate);
            p.japaneseWesternRate = p.japaneseWesternRate == 0 ? 0 : Mathf.Clamp(p.japaneseWesternRate, MinimumRate, MaximumRate);
            p.openAirBathRate = p.openAirBathRate == 0 ? 0 : Mathf.Clamp(p.openAirBathRate, MinimumRate, MaximumRate);
            p.breakfastPrice = Mathf.Clamp(p.breakfastPrice, 0, 20000);
            p.dinnerPrice = Mathf.Clamp(p.dinnerPrice, 0, 20000);
            p.amenityRentalPrice = Mathf.Clamp(p.amenityRentalPrice, 0, 10000);
            p.petFee = Mathf.Clamp(p.petFee, 0, 20000);
            p.privateBathPrice = Mathf.Clamp(p.privateBathPrice, 0, 20000);
            p.dayBathPrice = Mathf.Clamp(p.dayBathPrice, 0, 10000);
            p.dayBathDailyLimit = Mathf.Clamp(p.dayBathDailyLimit, 0, 50);
            p.smokingRoomPercent = Mathf.Clamp(p.smokingRoomPercent, 0, 100);
            // Check-in is clamped first because the check-out cap depends on it. Check-in at 12
            // allows check-out up to 10, and from 14 onward the cap is 12, so at least two hours
            // always remain for turnover.
            p.checkInHour = Mathf.Clamp(p.checkInHour, 12, 20);
            p.checkOutHour = Mathf.Clamp(p.checkOutHour, 6, Math.Min(12, p.checkInHour - 2));
            p.extensionHourlyPrice = Mathf.Clamp(p.extensionHourlyPrice, 0, 10000);
            p.extensionMaxHours = Mathf.Clamp(p.extensionMaxHours, 0, 4);
            p.shuttlePrice = Mathf.Clamp(p.shuttlePrice, 0, 10000);
            p.parkingPrice = Mathf.Clamp(p.parkingPrice, 0, 10000);
            // A scheduled shuttle cannot remain on while the shuttle itself is switched off.
            if (!p.shuttleEnabled)
                p.scheduledShuttle = false;
            // JSON can carry enum fields as integers outside the defined values. Such values fall
            // back to the same defaults that Current uses.
            if (!Enum.IsDefined(typeof(ServiceStyle), p.service)) p.service = ServiceStyle.Standard;
            if (!Enum.IsDefined(typeof(AmenityPolicy), p.amenities)) p.amenities = AmenityPolicy.Included;
            if (!Enum.IsDefined(typeof(SmokingPolicy), p.smoking)) p.smoking = SmokingPolicy.NonSmoking;
            if (!Enum.IsDefined(typeof(PartyTarget), p.partyTarget)) p.partyTarget = PartyTarget.Any;
            if (!Enum.IsDefined(typeof(ServicePurposeTarget), p.purposeTarget)) p.purposeTarget = ServicePurposeTarget.Any;
            if (!Enum.IsDefined(typeof(PrivateBathPolicy), p.privateBath)) p.privateBath = PrivateBathPolicy.Paid;
            return p;
        }

        /// <summary>
        /// Both sides are normalized before their JSON text is compared. Settings that clamp to the
        /// same values therefore count as equal, and either argument may be null.
        /// </summary>
        public static bool SameSettings(ServicePolicySettings first, ServicePolicySettings second) =>
            JsonUtility.ToJson(Normalize(first)) == JsonUtility.ToJson(Normalize(second));

        /// <summary>
        /// Legacy saves predate the service policy.  Their room rates are already applied
        /// directly to the visitor pool; installing an identical policy must
        /// not make the reservation calculation change behavior.
        /// </summary>
        public static bool IsUnchangedLegacy(StudySave save, ServicePolicySettings settings,
            int mealQuality = -1, int amenityQuality = -1) =>
            save != null && !Active(save) && !SimpleServicePolicyRules.Active(save) &&
            (mealQuality < 0 || Mathf.Clamp(mealQuality, 0, 2) == save.meal) &&
            (amenityQuality < 0 || Mathf.Clamp(amenityQuality, 0, 2) == save.amenities) &&
            SameSettings(Current(save), settings);

        /// <summary>
        /// Every failed save or report check throws this same exception with the same message, so
        /// the exception does not say which rule failed.
        /// </summary>
        static InvalidDataException Invalid() =>
            new InvalidDataException("保存内の営業方針・サービス実績が不正です。");

        /// <summary>
        /// A missing policy or schema 0 passes as legacy. A schema-1 policy must already be in
        /// normalized form, because any field that Normalize would change makes the two JSON
        /// strings differ.
        /// </summary>
        public static void ValidateState(StudySave save)
        {
            var p = save.servicePolicy;
            if (p == null || p.schema == 0) return;
            if (p.schema != 1 ||
                JsonUtility.ToJson(p) != JsonUtility.ToJson(Normalize(p)))
                throw Invalid();
        }

        /// <summary>
        /// A positive stored rate is used as it is. Zero or a negative value derives the rate from
        /// the standard room rate times the kind's base multiplier, clamped to the rate bounds.
        /// </summary>
        static int InheritedRate(ServicePolicySettings p, int value, BuildingKind kind) =>
            value > 0
                ? value
                : Mathf.Clamp(Mathf.RoundToInt(p.roomRate * GuestRoomRules.BaseRateMultiplier(kind)),
                    MinimumRate, MaximumRate);

        /// <summary>
        /// Maps each building kind to its rate field. Any kind not listed here, including the plain
        /// room, uses roomRate.
        /// </summary>
        public static int Rate(ServicePolicySettings p, BuildingKind kind) => kind switch
        {
            BuildingKind.Suite => p.suiteRate,
            BuildingKind.Lodge => p.lodgeRate,
            BuildingKind.DetachedRoom => p.detachedRate,
            BuildingKind.DetachedBathRoom => p.detachedBathRate,
            BuildingKind.FamilyRoom => p.familyRate,
            BuildingKind.SingleRoom => InheritedRate(p, p.singleRate, kind),
            BuildingKind.JapaneseWesternRoom => InheritedRate(p, p.japaneseWesternRate, kind),
            BuildingKind.OpenAirBathRoom => InheritedRate(p, p.openAirBathRate, kind),
            _ => p.roomRate
        };

        /// <summary>
        /// This overload resolves the policy through Current, so legacy saves get their derived
        /// rates as well.
        /// </summary>
        public static int Rate(StudySave save, BuildingKind kind) => Rate(Current(save), kind);

        /// <summary>
        /// Bed-weighted mean rate over the connected buildings; buildings without beds add nothing.
        /// Example: a 2-bed room at 8000 and a 4-bed suite at 14000 give (16000 + 56000) / 6 =
        /// 12000. With no beds at all the method returns roomRate instead of dividing by zero.
        /// </summary>
        public static float AverageRate(StudySave save, IReadOnlyCollection<Building> connected = null)
        {
            var p = Current(save);
            // When the caller passes no building set, the save's connected buildings are looked up
            // here.
            connected ??= StudyRules.Connected(save);
            int beds = connected.Sum(b => StudyRules.Def(b.kind).beds);
            if (beds <= 0)
                return p.roomRate;
            return (float)connected.Sum(b => (double)StudyRules.Def(b.kind).beds * Rate(p, b.kind)) / beds;
        }

        public static float PriceFactor(StudySave save, IReadOnlyCollection<Building> connected, float fairValue)
        {
            var p = Current(save);
            float spending = JapanEconomy.Current(save).spending;
            float averageRate = AverageRate(save, connected);
            // Meals count only partly toward the charge a guest weighs: 75 percent of the
            // breakfast price and 72 percent of the dinner price.
            float charge = averageRate +
                (p.breakfastEnabled ? p.breakfastPrice * .75f : 0f) +
                (p.dinnerEnabled ? p.dinnerPrice * .72f : 0f);
            // Value targeting uses a steeper exponent, so demand reacts more strongly to the
            // charge.
            float exponent = p.purposeTarget == ServicePurposeTarget.Value ? 1.7f : 1.25f;
            // Fair values below 3000 are raised to 3000, so a tiny or zero fair value cannot blow
            // up the overprice ratio.
            float reference = Mathf.Max(3000f, fairValue);
            float overpricePenalty = Mathf.Max(0f, charge / reference - 1f);
            // The base factor (14000 * spending / charge)^exponent is clamped to .15..1.8 and then
            // divided by 1 + 4 * overprice squared. Example: spending 1, charge 14000 and fair
            // value 10000 give a base of 1 and an overprice of .4. The divisor is 1.64, so the
            // result is about .61.
            return Mathf.Clamp(Mathf.Pow(14000f * spending / Mathf.Max(1f, charge),
                    exponent), .15f, 1.8f) / (1f + overpricePenalty * overpricePenalty * 4f);
        }

        /// <summary>
        /// Demand multiplier for the targeted purpose. It is about 1.05 to 1.06 when the connected
        /// buildings support that purpose and .76 to .85 when they do not. Quiet and Walking scale
        /// continuously, and policies without a purpose target stay at 1.
        /// </summary>
        public static float DemandMultiplier(StudySave save, IReadOnlyCollection<Building> connected)
        {
            var p = Current(save);
            var rooms = connected.Where(b => GuestRoomRules.IsRoom(b.kind)).ToArray();
            bool bath = connected.Any(b => b.kind == BuildingKind.Bath ||
                b.kind == BuildingKind.OpenBath || GuestRoomRules.PrivateBathShare(b.kind) > 0f);
            // Walking counts distinct facility groups among the town facilities, not buildings, so
            // two facilities in the same group add only one step of .05.
            int activities = connected.Where(b => TownEconomy.IsTownFacility(b.kind))
                .Select(b => FacilityCatalogue.Offer(b.kind).group).Distinct().Count();
            // Average noise over the room buildings. It is 0 when there are no rooms, so Average
            // is never called on an empty sequence, which would throw.
            float noise = rooms.Length == 0 ? 0f : rooms.Average(b => RoomNoise(save, b, connected));
            // Quiet example: a garden plus average noise .1 gives .98 + .06 - .1 = .94, inside the
            // .78..1.04 clamp. Walking with three groups gives .85 + .15 = 1.0, and five or more
            // groups reach the 1.1 cap.
            return p.purposeTarget switch
            {
                ServicePurposeTarget.HotSpring => bath ? 1.06f : .78f,
                ServicePurposeTarget.Food => p.dinnerEnabled &&
                    connected.Any(b => b.kind == BuildingKind.Kitchen) &&
                    connected.Any(b => !b.fireDamaged && InnExpansion.Dining(b.kind))
                        ? 1.06f : .76f,
                ServicePurposeTarget.Play => connected.Any(b => !b.fireDamaged &&
                    (b.kind == BuildingKind.Racecourse || b.kind == BuildingKind.ShootingGallery ||
                     b.kind == BuildingKind.SmartballHall ||
                     (GuestFacilities.IsNew(b.kind) && GuestFacilities.Category(b.kind) == 4 &&
                      b.kind != BuildingKind.ConferenceRoom))) ? 1.05f : .85f,
                ServicePurposeTarget.Quiet => Mathf.Clamp(.98f +
                    (connected.Any(b => TownAmenities.GardenWeight(b.kind) > 0f) ? .06f : 0f) - noise,
                    .78f, 1.04f),
                ServicePurposeTarget.Work => MoreGuestFacilities.HasBusiness(connected) ? 1.06f : .78f,
                ServicePurposeTarget.Walking => Mathf.Clamp(.85f + activities * .05f, .85f, 1.1f),
                _ => 1f
            };
        }

        /// <summary>
        /// Noise exposure of one room, summed from undamaged noise sources on the same floor. Each
        /// source fades linearly with the distance between footprint centres and contributes
        /// nothing from 6 tiles away. The total is capped at 1.
        /// </summary>
        public static float RoomNoise(StudySave save, Building room, IReadOnlyCollection<Building> connected)
        {
            // Footprint centre in tile units: a 2-wide building at x 4 has its centre at 4.5.
            float rx = room.x + (room.W - 1) * .5f, rz = room.z + (room.H - 1) * .5f;
            float exposure = 0f;
            foreach (var source in connected)
            {
                if (source.fireDamaged || source.floor != room.floor)
                    continue;
                float noise = GuestSegments.Noise(source.kind);
                if (noise <= 0f)
                    continue;
                float sx = source.x + (source.W - 1) * .5f, sz = source.z + (source.H - 1) * .5f;
                float distance = Mathf.Sqrt((rx - sx) * (rx - sx) + (rz - sz) * (rz - sz));
                // Example: a source with noise .5 at distance 3 adds .5 * (1 - .5) = .25.
                exposure += noise * Mathf.Clamp01(1f - distance / 6f);
            }
            return Mathf.Clamp01(exposure);
        }

        /// <summary>
        /// One bookable room inside a building, since a building may hold several rooms. It carries
        /// the room's per-day occupancy for the month and its smoking designation.
        /// </summary>
        private sealed class RoomSlot
        {
            public Building building;
            public int index;
            public bool smoking;
            /// <summary>
            /// Indexed by day of the month from 0, with one entry per day.
            /// </summary>
            public bool[] occupied;
        }

        /// <summary>
        /// Chooses rooms from a list the caller has already ranked, or returns null when the party
        /// cannot be housed. A party other than a group first takes the first single room that is
        /// large enough. Families and friends may then take every remaining slot of one lodge
        /// building. Friends and groups finally fill rooms in list order until the head count is
        /// covered.
        /// </summary>
        static List<RoomSlot> ChooseRooms(List<RoomSlot> available, PartyTarget party, int people)
        {
            if (party != PartyTarget.Group)
            {
                // A party always receives every room it reserved.  Two adults may
                // occupy a four-bed Japanese-Western room, but the room remains
                // sold out for the stay and cannot be diluted by adding strangers.
                var sufficient = available.FirstOrDefault(v =>
                    RoomUsageRules.PeoplePerRoom(v.building.kind) >= people);
                if (sufficient != null)
                    return new List<RoomSlot> { sufficient };
                // Solo, couple and long-stay parties are never split across rooms.
                if (party is not (PartyTarget.Family or PartyTarget.Friends))
                    return null;
                // A modest budget can still reserve an adjacent cabin without
                // inventing beds inside any one cabin.
                foreach (var block in available.Where(v => v.building.kind == BuildingKind.Lodge)
                                               .GroupBy(v => v.building.id))
                {
                    // Slots are grouped by building id, so a block is every candidate slot of one
                    // lodge. The whole block is returned, even when fewer of its slots would be
                    // enough.
                    if (block.Sum(v => RoomUsageRules.PeoplePerRoom(v.building.kind)) >= people)
                        return block.ToList();
                }
                if (party == PartyTarget.Family)
                    return null;
            }

            // Greedy fill in ranked order, so the cheapest-ranked rooms are taken first. The
            // method returns null when all the given rooms together are too small.
            var chosen = new List<RoomSlot>();
            int peopleChosen = 0;
            foreach (var slot in available)
            {
                chosen.Add(slot);
                peopleChosen += RoomUsageRules.PeoplePerRoom(slot.building.kind);
                if (peopleChosen >= people)
                    return chosen;
            }
            return null;
        }

        /// <summary>
        /// Weighted draw of a party type. The weight at index i belongs to PartyTarget value i + 1,
        /// so the enum order must stay in step with both arrays. In legacy mode there are only five
        /// weights, so a sixth type can never be drawn.
        /// </summary>
        static PartyTarget Party(ServicePolicySettings p, int number, int month, bool modern,
            float[] facilityWeights)
        {
            // Targeting adds weight to one clear choice instead of creating
            // impossible hard constraints.
            var weights = modern
                ? new[] { 25, 30, 18, 8, 4, 15 }      // solo, couple, family, group, longStay, friends
                : new[] { 30, 38, 20, 8, 4 };
            int total = 0;
            for (int i = 0; i < weights.Length; i++)
            {
                // In modern mode each base weight is scaled by the facility booking weight at the
                // same index. facilityWeights is read at indices 0 to 5.
                if (modern)
                    weights[i] = (int)Math.Round(weights[i] * facilityWeights[i]);
                // The targeted party type gets triple weight. Example in legacy mode with couples
                // targeted: the weights become 30, 114, 20, 8 and 4, for a total of 176.
                if ((int)p.partyTarget == i + 1) weights[i] *= 3;
                total += weights[i];
            }
            // The draw is walked against the weights in turn. In the example above a draw below 30
            // gives the first type and a draw from 30 to 143 gives the second. If the walk never
            // drops below zero, Solo is returned.
            int draw = GuestSegments.Draw(number, month, 420, total);
            for (int i = 0; i < weights.Length; i++)
            {
                draw -= weights[i];
                if (draw < 0) return (PartyTarget)(i + 1);
            }
            return PartyTarget.Solo;
        }

        /// <summary>
        /// A purpose target overrides the guest's own purpose. Hot spring, quiet and walking all
        /// map to the quiet purpose, and any other target keeps the purpose the guest was drawn
        /// with.
        /// </summary>
        static GuestPurpose Purpose(ServicePolicySettings p, GuestProfile guest) => p.purposeTarget switch
        {
            ServicePurposeTarget.Food => GuestPurpose.Food,
            ServicePurposeTarget.Play => GuestPurpose.Play,
            ServicePurposeTarget.HotSpring or ServicePurposeTarget.Quiet or ServicePurposeTarget.Walking =>
                GuestPurpose.Quiet,
            _ => guest.purpose
        };

        /// <summary>
        /// Simulates one month of reservations for an active policy and throws for a legacy save,
        /// so callers must check Active first. It returns the report and, through usage, the
        /// per-kind room usage and the accepted reservations that FinishServices then reads.
        /// </summary>
        public static ServicePolicyReport Plan(StudySave save, int requested,
            IReadOnlyCollection<Building> connected, out MonthlyRoomUsage usage)
        {
            if (!Active(save))
                throw new InvalidOperationException("保存済みの営業方針がありません。");
            var p = Current(save);
            var economy = JapanEconomy.Current(save);
            var tuning = EconomyTuning.Current(save);
            var facilityWeights = GuestFacilities.BookingWeights(connected);
            bool businessFacility = MoreGuestFacilities.HasBusiness(connected);
            int days = StudyRules.Days(save.month);
            // This clamped request is the figure that ValidateReport expects to equal accepted
            // plus rejected person-nights.
            var r = new ServicePolicyReport
            {
                schema = 1, settings = p, requestedPersonNights = Math.Clamp(requested, 0, MaximumPersonNights),
                mealQuality = Mathf.Clamp(save.meal, 0, 2), amenityQuality = Mathf.Clamp(save.amenities, 0, 2)
            };
            usage = new MonthlyRoomUsage { schema = 3, days = days };
            // Adds one usage row per tracked kind. Bookings later look up their row with First,
            // which throws when a booked kind has no row.
            foreach (var kind in RoomUsageRules.TrackedKinds(save))
            {
                int installed = save.buildings.Count(b => b.kind == kind);
                int open = connected.Count(b => b.kind == kind);
                // rateMultiplier relates each kind's rate to the standard room rate, with the
                // divisor kept at least 1. Counts multiply buildings by rooms or beds per
                // building.
                usage.kinds.Add(new RoomKindUsage
                {
                    kind = kind, installedRooms = installed * RoomUsageRules.Rooms(kind),
                    openRooms = open * RoomUsageRules.Rooms(kind),
                    installedCapacity = installed * StudyRules.Def(kind).beds,
                    capacity = open * StudyRules.Def(kind).beds,
                    rateMultiplier = (float)Rate(p, kind) / Math.Max(1, p.roomRate),
                    cleaningWeight = GuestRoomRules.CleaningWeight(kind)
                });
            }

            // One slot is created per room index, in building id order, skipping fire-damaged
            // rooms. This order decides which slots become smoking rooms and breaks ties in the
            // later rate ranking.
            var slots = new List<RoomSlot>();
            foreach (var room in connected.Where(b => GuestRoomRules.IsRoom(b.kind) && !b.fireDamaged)
                                         .OrderBy(b => b.id))
            {
                for (int index = 0; index < RoomUsageRules.Rooms(room.kind); index++)
                    slots.Add(new RoomSlot { building = room, index = index, occupied = new bool[days] });
            }
            // Example: 40 slots at 20 percent give 8 smoking slots. Any positive percentage gives
            // at least one smoking slot and never more than the slot count.
            int smokingRooms = p.smoking == SmokingPolicy.SmokingRooms && p.smokingRoomPercent > 0
                ? Math.Min(slots.Count, Math.Max(1, Mathf.RoundToInt(slots.Count * p.smokingRoomPercent / 100f)))
                : 0;
            // Set designation before any booking starts.  Iterating the large
            // customer draw would otherwise turn no-access rooms back into
            // requests as soon as the first booking reserved the smoking-room
            // target.
            for (int i = 0; i < smokingRooms; i++) slots[i].smoking = true;

            var doors = FloorRules.Entrances(save);
            // The designated area must be undamaged, reachable from an entrance and one of three
            // kinds. A smoking room is preferred, and then the lowest building id.
            var area = p.smoking == SmokingPolicy.SmokingArea
                ? connected.Where(b => !b.fireDamaged &&
                        (b.kind == BuildingKind.SmokingRoom || b.kind == BuildingKind.RestPavilion ||
                         b.kind == BuildingKind.GardenBench) && doors.ContainsKey(b.id))
                    .OrderBy(b => b.kind == BuildingKind.SmokingRoom ? 0 : 1).ThenBy(b => b.id)
                    .FirstOrDefault()
                : null;
            r.smokingAreaBuildingId = area?.id ?? 0;
            r.smokingAreaReady = area != null;
            // Pets can stay only in detached kinds, so pet readiness needs at least one such slot.
            r.petReady = slots.Any(v => GuestRoomRules.IsDetached(v.building.kind));
            r.kitchenReady = connected.Any(b => b.kind == BuildingKind.Kitchen);
            r.diningReady = connected.Any(b => !b.fireDamaged && InnExpansion.Dining(b.kind));
            // Any bus connection enables the shuttle, and any non-bus connection enables parking.
            var transport = RoadTransportRules.Connections(save);
            r.shuttleReady = transport.Any(v => v.bus);
            r.parkingReady = transport.Any(v => !v.bus);
            float[] ageMix = TownEconomy.AgeMix(save);
            // remaining counts down from the requested person-nights. serial numbers each drawn
            // party and goes into every draw for that party along with the month and a per-draw
            // constant. smokingAreaLoad counts smokers per day, and noiseTotal sums noise times
            // person-nights for satisfaction.
            int remaining = r.requestedPersonNights, serial = 0; var smokingAreaLoad = new int[days]; float noiseTotal = 0;

            // Every pass takes person-nights out of remaining, whether the party is accepted or
            // rejected, so the loop always ends. Rejected parties add to the rejected totals
            // instead of the accepted ones.
            while (remaining > 0)
            {
                serial++;
                var party = Party(p, serial, save.month, GuestPreferenceRules.Active(save), facilityWeights);
                // Couples are always 2 people. Family and friend parties start at 3, groups at 5
                // and long stays at 1, plus a draw; solo and any other type have 1 person.
                int people = party switch
                {
                    PartyTarget.Couple => 2,
                    PartyTarget.Family => 3 + GuestSegments.Draw(serial, save.month, 421, 2),
                    PartyTarget.Group => 5 + GuestSegments.Draw(serial, save.month, 422, 2),
                    PartyTarget.Friends => 3 + GuestSegments.Draw(serial, save.month, 421, 2),
                    PartyTarget.LongStay => 1 + GuestSegments.Draw(serial, save.month, 423, 2),
                    _ => 1
                };
                // Only long-stay parties stay more than one night; their stay is 2 plus a draw.
                int stay = party == PartyTarget.LongStay ? 2 + GuestSegments.Draw(serial, save.month, 424, 3) : 1;
                // The tail of the request is filled with one-night solo guests, so the total never
                // overshoots. Example: with 3 remaining, a family of 4 becomes one solo guest and
                // leaves 2.
                if (people * stay > remaining)
                {
                    party = PartyTarget.Solo; people = 1; stay = 1;
                }
                remaining -= people * stay;
                // A family always has two adults and the rest are children. Any child rules out a
                // smoker.
                int children = party == PartyTarget.Family ? people - 2 : 0;
                // A pet comes when a draw with limit 100 falls below 9. A smoker needs a
                // child-free party and a second draw below 18.
                int pets = GuestSegments.Draw(serial, save.month, 425, 100) < 9 ? 1 : 0;
                bool smoker = children == 0 && GuestSegments.Draw(serial, save.month, 426, 100) < 18;

                // Records a rejection: one party, its people and its person-nights, which are
                // already gone from remaining. The people are also counted under one reason, and
                // an unrecognised reason string counts as capacity.
                void Reject(string reason)
                {
                    r.rejectedParties++;
                    r.rejectedPeople += people;
                    r.rejectedPersonNights += people * stay;
                    switch (reason)
                    {
                        case "children": r.rejectedChildren += people; break;
                        case "groups": r.rejectedGroups += people; break;
                        case "pets": r.rejectedPets += people; break;
                        case "price": r.rejectedPrice += people; break;
                        case "smoking": r.rejectedSmoking += people; break;
                        case "dates": r.rejectedDates += people; break;
                        default: r.rejectedCapacity += people; break;
                    }
                }

                // The acceptance rules run in a fixed order and the first failure decides the
                // reason. A family with a pet, when children are barred, therefore counts only
                // under children.
                if (children > 0 && !p.acceptChildren) { Reject("children"); continue; }
                if (party == PartyTarget.Group && !p.acceptGroups) { Reject("groups"); continue; }
                if (pets > 0 && (!p.acceptPets || !r.petReady)) { Reject("pets"); continue; }
                // Smokers are refused outright under a non-smoking policy, or under the
                // smoking-area policy when no usable area exists.
                if (smoker && (p.smoking == SmokingPolicy.NonSmoking ||
                    (p.smoking == SmokingPolicy.SmokingArea && !r.smokingAreaReady)))
                { Reject("smoking"); continue; }

                // The guest's wished arrival hour is 14 plus a draw. A check-in hour more than two
                // hours later loses part of these parties, depending on a second draw below 40, as
                // date rejections.
                int reservedCheckIn = 14 + GuestSegments.Draw(serial, save.month, 427, 3);
                if (p.checkInHour > reservedCheckIn + 2 &&
                    GuestSegments.Draw(serial, save.month, 428, 100) < 40)
                { Reject("dates"); continue; }
                int extension = 0;
                // An extension needs a paid-extension policy with hours allowed, check-out before
                // noon, reception staff, a draw below 22, and an hourly price the guest accepts:
                // at most 1500 times spending times a drawn factor from .65. The hours are capped
                // by the policy maximum, the time left to noon and a two-hour turnover before
                // check-in. Example: check-out 10, check-in 15 and maximum 2 allow up to 2.
                if (p.paidExtension && p.extensionMaxHours > 0 && p.checkOutHour < 12 &&
                    StudyRules.StaffDailyCapacity(save, StaffRole.Reception) > 0f &&
                    GuestSegments.Draw(serial, save.month, 429, 100) < 22 &&
                    p.extensionHourlyPrice <= 1500f * economy.spending *
                        (.65f + GuestSegments.Draw(serial, save.month, 430, 101) / 100f))
                    extension = Math.Max(0, Math.Min(Math.Min(p.extensionMaxHours, Math.Min(12 - p.checkOutHour,
                        p.checkInHour - p.checkOutHour - 2)), 1 + GuestSegments.Draw(serial, save.month, 431, 2)));

                // The arrival day is drawn so that the whole stay fits in the month: with 30 days
                // and 3 nights the draw limit is 28.
                int start = GuestSegments.Draw(serial, save.month, 432, days - stay + 1);
                // Under the smoking-area policy a smoker party is refused if any night of its stay
                // would push the area past 24 people for a smoking room, or 12 for the other
                // kinds.
                if (smoker && p.smoking == SmokingPolicy.SmokingArea &&
                    Enumerable.Range(start, stay).Any(day => smokingAreaLoad[day] + people >
                        (area?.kind == BuildingKind.SmokingRoom ? 24 : 12)))
                { Reject("smoking"); continue; }

                // A candidate slot must be free on every night of the stay and detached when a pet
                // comes. Under the smoking-rooms policy it must also match the party's smoking
                // status exactly, so non-smokers never get a smoking slot.
                var roomsForBooking = slots.Where(v =>
                    Enumerable.Range(start, stay).All(day => !v.occupied[day]) &&
                    (pets == 0 || GuestRoomRules.IsDetached(v.building.kind)) &&
                    (p.smoking != SmokingPolicy.SmokingRooms || v.smoking == smoker)).ToList();
                // With no candidate left, a smoker party is rejected for smoking and any other
                // party for capacity.
                if (roomsForBooking.Count == 0)
                { Reject(smoker ? "smoking" : "capacity"); continue; }

                var guest = GuestSegments.Create(serial, save.month, ageMix);
                var reservationPurpose = Purpose(p, guest);
                var reservation = new RoomReservation
                {
                    bookingId = serial, arrivalDay = start, nights = stay, people = people, children = children,
                    pets = pets, party = party, purpose = reservationPurpose,
                    smokingRequired = smoker, extensionHours = extension
                };
                // PrepareBooking runs before the room ranking below, which reads
                // reservation.partyKind and groupInterest in modern mode.
                bool modernBooking = GuestPreferenceRules.Active(save);
                if (modernBooking)
                    GuestPreferenceRules.PrepareBooking(save, reservation, guest.age, p.purposeTarget,
                        businessFacility);
                // Budget per person per night: 9500 under value targeting, otherwise 13500 plus 35
                // per reputation point, times spending and a drawn factor from .7. Example:
                // reputation 20, spending 1 and factor 1.0 give 14200.
                float budget = (p.purposeTarget == ServicePurposeTarget.Value ? 9500 :
                    13500 + save.reputation * 35) * economy.spending *
                    (.7f + GuestSegments.Draw(serial, save.month, 433, 91) / 100f);
                // Rooms are ranked by an effective rate: the room rate plus 1500 per empty bed
                // (not for groups), minus 1800 per point of room preference above 1 in modern
                // mode. Ties go to building id and then room index. Example: a 4-bed room at 9000
                // for a couple ranks as 12000.
                var sortedRooms = roomsForBooking.Select(v => new
                {
                    Slot = v,
                    Rate = Rate(p, v.building.kind) + (party == PartyTarget.Group ? 0 :
                        Math.Max(0, RoomUsageRules.PeoplePerRoom(v.building.kind) - people) * 1500) -
                        (modernBooking ? (GuestPreferenceRules.RoomPreference(reservation.partyKind,
                            reservation.groupInterest, guest.age, v.building.kind) - 1) * 1800f : 0)
                })
                    .OrderBy(v => v.Rate).ThenBy(v => v.Slot.building.id).ThenBy(v => v.Slot.index)
                    .Select(v => v.Slot).ToList();
                // Affordability uses the plain room rate plus the pet fee shared per person. The
                // limit is the budget plus 180 per quality point, minus up to 4500 for noise when
                // the policy targets quiet.
                var acceptable = sortedRooms
                    .Where(v => Rate(p, v.building.kind) + (float)(pets * p.petFee) / people <= budget +
                        GuestRoomRules.QualityPoints(save, v.building, connected) * 180 -
                        (p.purposeTarget == ServicePurposeTarget.Quiet
                            ? RoomNoise(save, v.building, connected) * 4500 : 0))
                    .ToList();
                // If the affordable rooms cannot house the party, the full ranked list is tried as
                // well, to tell a price rejection from a capacity rejection.
                var chosen = ChooseRooms(acceptable, party, people);
                if (chosen == null)
                { Reject(ChooseRooms(sortedRooms, party, people) != null ? "price" : "capacity"); continue; }

                // Meal take-up chance: none above a price ceiling of 5000 (breakfast) or 12000
                // (dinner) times spending, and .95 when the meal is free. Otherwise the chance
                // rises as the price falls, clamped to .05..0.95. Example: breakfast at 1500 with
                // spending 1 gives 1500 / 1500 * .78 = .78.
                float breakfast = p.breakfastPrice > 5000f * economy.spending ? 0 :
                    p.breakfastPrice == 0 ? .95f :
                    Mathf.Clamp(1500f * economy.spending / Math.Max(1, p.breakfastPrice) * .78f, .05f, .95f);
                float dinner = p.dinnerPrice > 12000f * economy.spending ? 0 :
                    p.dinnerPrice == 0 ? .95f :
                    Mathf.Clamp(3500f * economy.spending / Math.Max(1, p.dinnerPrice) * .76f, .05f, .95f);
                // Modern parties with a food interest order meals more often, still capped at .95.
                if (modernBooking && reservation.groupInterest == TravelInterest.Food)
                {
                    breakfast = Mathf.Min(.95f, breakfast * 1.12f);
                    dinner = Mathf.Min(.95f, dinner * 1.2f);
                }
                // A meal is requested only when the policy offers it, so a disabled meal leaves no
                // demand for FinishServices.
                reservation.requestBreakfast = p.breakfastEnabled && GuestSegments.Draw(serial, save.month, 434, 1000) < breakfast * 1000;
                reservation.requestDinner = p.dinnerEnabled && GuestSegments.Draw(serial, save.month, 435, 1000) < dinner * 1000;
                // Spreads the party over its chosen rooms. Each room gets the rounded-up even
                // share, at least as many people as later rooms cannot hold, and at most its own
                // capacity. Example: 5 people in a 4-bed and a 2-bed room put 3 in the first
                // (bounds 3..4) and 2 in the second.
                int roomPeopleLeft = people;
                for (int roomOffset = 0; roomOffset < chosen.Count; roomOffset++)
                {
                    var slot = chosen[roomOffset];
                    int roomCapacity = RoomUsageRules.PeoplePerRoom(slot.building.kind);
                    int futureCapacity = chosen.Skip(roomOffset + 1)
                        .Sum(v => RoomUsageRules.PeoplePerRoom(v.building.kind));
                    int roomPeople = Math.Clamp((int)Math.Ceiling(roomPeopleLeft /
                        (double)(chosen.Count - roomOffset)),
                        Math.Max(1, roomPeopleLeft - futureCapacity), roomCapacity);
                    if (roomPeople <= 0) break;
                    roomPeopleLeft -= roomPeople;
                    // Lodging revenue is rate times people times nights, so a rate is per person
                    // per night. The total is then scaled through the spending tuning.
                    var room = new ReservedRoom
                    {
                        buildingId = slot.building.id, roomIndex = slot.index, kind = slot.building.kind,
                        capacity = RoomUsageRules.PeoplePerRoom(slot.building.kind), people = roomPeople,
                        smoking = slot.smoking,
                        lodgingRevenue = EconomyTuning.Money((long)Rate(p, slot.building.kind) * roomPeople * stay, tuning.spending)
                    };
                    reservation.rooms.Add(room);
                    // Marks the slot taken for every night of the stay, which removes it from
                    // later parties' candidates.
                    for (int day = start; day < start + stay; day++) slot.occupied[day] = true;
                    var kindUsage = usage.kinds.First(v => v.kind == slot.building.kind);
                    kindUsage.personNights += roomPeople * stay;
                    kindUsage.roomNights += stay;
                    kindUsage.lodgingRevenue += room.lodgingRevenue;
                    // Cleaning work per room grows with person-nights and adds a fixed 1.2 per
                    // room, weighted by the room kind and its linen factor. Smoking slots add .3
                    // per person-night.
                    r.cleaningWork += InnExpansion.LinenFactor(slot.building, connected) * kindUsage.cleaningWeight *
                        (roomPeople * stay * .65f + 1.2f) + (slot.smoking ? roomPeople * stay * .3f : 0);
                    if (slot.smoking)
                        r.smokingRoomNights += roomPeople * stay;
                    // Public bath work counts only the part of each guest that the room's private
                    // bath share does not cover.
                    r.publicBathWork += roomPeople * stay * (1f - GuestRoomRules.PrivateBathShare(slot.building.kind));
                    noiseTotal += RoomNoise(save, slot.building, connected) * roomPeople * stay;
                }
                // Area load is added only after acceptance, so the area check above sees earlier
                // accepted parties only.
                if (smoker && p.smoking == SmokingPolicy.SmokingArea)
                {
                    foreach (int day in Enumerable.Range(start, stay)) smokingAreaLoad[day] += people;
                    r.smokingAreaVisits += people * stay;
                }

                usage.reservations.Add(reservation);
                // These totals mirror the reservations. ValidateReport recomputes them from
                // usage.reservations, so they must stay in step, including extension hours counted
                // once per room.
                r.acceptedParties++; r.arrivalPeople += people; r.personNights += people * stay;
                r.roomNights += reservation.rooms.Count * stay;
                r.children += children; r.pets += pets; r.extensionHours += extension * reservation.rooms.Count;
                switch (party)
                {
                    case PartyTarget.Solo: r.soloParties++; break;
                    case PartyTarget.Couple: r.coupleParties++; break;
                    case PartyTarget.Family: r.familyParties++; break;
                    case PartyTarget.Group: r.groupParties++; break;
                    case PartyTarget.LongStay: r.longStayParties++; break;
                    case PartyTarget.Friends: r.friendParties++; break;
                }
                if (modernBooking)
                {
                    // Modern mode builds every guest profile for the booking in one call, passing
                    // the current guest count. Value targeting then raises the price sensitivity
                    // of each of those profiles.
                    var modernGuests = GuestPreferenceRules.BookingProfiles(save, reservation, ageMix,
                        r.overnightGuests.Count);
                    if (p.purposeTarget == ServicePurposeTarget.Value)
                        for (int i = 0; i < modernGuests.Length; i++)
                            modernGuests[i].priceSensitivity *= 1.35f;
                    r.overnightGuests.AddRange(modernGuests);
                }
                else
                {
                // A room package is expanded into individual guests only so the
                // wellbeing model can ask each person whether and where they
                // visited.
                for (int person = 0; person < people; person++)
                {
                    // Each person becomes a visitor keyed by the running guest count. The first
                    // children of a family are made young, matching the family's child count.
                    var visitor = GuestSegments.Create(r.overnightGuests.Count, save.month, ageMix);
                    if (person < children) visitor.age = GuestAge.Young;
                    visitor.purpose = reservationPurpose;
                    if (p.purposeTarget == ServicePurposeTarget.Quiet) visitor.quietPreference = 1.4f;
                    if (p.purposeTarget == ServicePurposeTarget.Value) visitor.priceSensitivity *= 1.35f;
                    r.overnightGuests.Add(visitor);
                }
                }
            }

            // The report shares the usage reservation list, and FinishServices writes transport
            // fields onto these same reservation objects.
            r.bookings = usage.reservations;
            FinishServices(save, r, usage, connected, transport, r.smokingRoomNights, noiseTotal);
            return r;
        }

        /// <summary>
        /// Turns the accepted reservations into services. Meals are rationed per day by kitchen,
        /// cooking and dining capacity, then amenity, pet, extension and cleaning figures follow.
        /// Shuttle and parking are assigned per booking, and day-bath visitors fill leftover bath
        /// and staff capacity. Satisfaction, notes and the diagnosis come last. It extends work
        /// totals that Plan started, so it must run after every booking is placed.
        /// </summary>
        static void FinishServices(StudySave save, ServicePolicyReport r, MonthlyRoomUsage usage,
            IReadOnlyCollection<Building> connected, List<RoadTransportConnection> transport, int smokingPersonNights,
            float noiseTotal)
        {
            var p = r.settings; var economy = JapanEconomy.Current(save); var tuning = EconomyTuning.Current(save);
            int days = usage.days;
            // Service style scales reception and service work: self .6, standard 1, attentive 1.5.
            float serviceFactor = p.service == ServiceStyle.Self ? .6f :
                p.service == ServiceStyle.Attentive ? 1.5f : 1f;
            // These tables are indexed by the clamped meal or amenity level, 0..2.
            float[] mealFactors = { .8f, 1, 1.3f };
            float[] foodFactors = { .75f, 1, 1.55f };
            float[] amenityFactors = { .9f, 1, 1.2f };
            // Daily cooking capacity is the lower of 12 per kitchen and the cooking staff
            // capacity.
            float foodCapacity = Mathf.Min(connected.Count(b => b.kind == BuildingKind.Kitchen) * 12,
                StudyRules.StaffDailyCapacity(save, StaffRole.Cooking));
            // Meals served per sitting each day: the lower of the dining capacity and the service
            // staff capacity divided by the service work per meal. Both breakfast and dinner are
            // limited by it every day.
            int dinnerCapacity = Math.Min(InnExpansion.DiningCapacity(connected),
                Math.Max(0, (int)Math.Floor(StudyRules.StaffDailyCapacity(save, StaffRole.Service) /
                    (.45f * amenityFactors[r.mealQuality] * serviceFactor *
                     InnExpansion.DiningWork(connected)))));
            // Each night of a booking adds its people to the demand for each meal it requested. It
            // also adds bath load for the part of its rooms' guests not covered by a private bath
            // share.
            var breakfastDemand = new int[days]; var dinnerDemand = new int[days];
            var bathLoad = new float[days];
            foreach (var booking in usage.reservations)
            {
                for (int day = booking.arrivalDay; day < booking.arrivalDay + booking.nights; day++)
                {
                    if (booking.requestBreakfast) breakfastDemand[day] += booking.people;
                    if (booking.requestDinner) dinnerDemand[day] += booking.people;
                    bathLoad[day] += booking.rooms.Sum(v => v.people * (1f - GuestRoomRules.PrivateBathShare(v.kind)));
                }
            }
            int totalBreakfast = breakfastDemand.Sum(), totalDinner = dinnerDemand.Sum();
            // Simulate the operating day.
            GuestMealService.Prepare(usage);
            // Dinner is served first from the day's cooking capacity, and breakfast gets what is
            // left. Example at meal level 1 with capacity 12: 10 dinners use 7, leaving 5, so at
            // most floor(5 / .4) = 12 breakfasts. Without both a kitchen and a dining room nothing
            // is served.
            for (int day = 0; day < days; day++)
            {
                float cookingCapacity = foodCapacity;
                int dinnerToday = r.kitchenReady && r.diningReady
                    ? Math.Min(dinnerDemand[day], Math.Min(dinnerCapacity,
                        (int)Math.Floor(cookingCapacity / (.7f * mealFactors[r.mealQuality]))))
                    : 0;
                cookingCapacity -= dinnerToday * .7f * mealFactors[r.mealQuality];
                int breakfastToday = r.kitchenReady && r.diningReady
                    ? Math.Min(breakfastDemand[day], Math.Min(dinnerCapacity,
                        (int)Math.Floor(cookingCapacity / (.4f * mealFactors[r.mealQuality]))))
                    : 0;
                r.breakfastMeals += breakfastToday;
                r.dinnerMeals += dinnerToday;
                // Hands the served counts to GuestMealService, which Prepare set up for this usage
                // before the loop.
                GuestMealService.Assign(usage, day, breakfastToday, dinnerToday);
                // Dining work counts the busier of the two meal sittings on each day.
                r.diningWork += Math.Max(breakfastDemand[day], dinnerDemand[day]);
            }
            // Unserved meals are demand minus served meals. Revenue uses served meals only, so
            // unserved meals are never charged.
            r.unservedBreakfasts = totalBreakfast - r.breakfastMeals;
            r.unservedDinners = totalDinner - r.dinnerMeals;
            r.breakfastRevenue = EconomyTuning.Money((long)r.breakfastMeals * p.breakfastPrice, tuning.spending);
            r.dinnerRevenue = EconomyTuning.Money((long)r.dinnerMeals * p.dinnerPrice, tuning.spending);
            // Food cost per meal is a base plus a share of the price, scaled by quality, food
            // prices and the supply tuning. When ColdFactor is below 1 the cost drops by 8
            // percent.
            r.mealFoodCost = EconomyTuning.Money(JapanEconomy.Scale((long)Math.Round(
                (r.breakfastMeals * (450 + p.breakfastPrice * .15) + r.dinnerMeals * (1200 + p.dinnerPrice * .18)) *
                foodFactors[r.mealQuality]), economy.food), tuning.supplies);
            if (InnExpansion.ColdFactor(connected) < 1f)
                r.mealFoodCost = (long)Math.Round(r.mealFoodCost * .92m);
            // Cooking work follows the full demand, not only the meals actually served.
            r.cookingWork = (totalBreakfast * .4f + totalDinner * .7f) * mealFactors[r.mealQuality];

            // Share of person-nights that rent amenities: all when included, .48 on request, and
            // for paid amenities .64 minus the price over 2500 times spending, floored at 0.
            // Example: a price of 500 at spending 1 gives .64 - .2 = .44.
            float rentalRate = p.amenities == AmenityPolicy.Included ? 1 :
                p.amenities == AmenityPolicy.OnRequest ? .48f :
                Mathf.Clamp(.64f - p.amenityRentalPrice / Mathf.Max(1f, 2500f * economy.spending),
                    0f, .64f);
            r.amenityRentals = Math.Min(r.personNights, Mathf.RoundToInt(r.personNights * rentalRate));
            // Only the paid policy collects rental money.
            if (p.amenities == AmenityPolicy.Paid)
                r.amenityRevenue = EconomyTuning.Money((long)r.amenityRentals * p.amenityRentalPrice, tuning.spending);
            // Supply cost per rental by amenity quality, on top of 200 per person-night for every
            // guest.
            long[] suppliesByQuality = { 250, 350, 550 };
            r.amenityCost = EconomyTuning.Money(JapanEconomy.Scale(
                r.personNights * 200L + r.amenityRentals * suppliesByQuality[r.amenityQuality], economy.food), tuning.supplies);
            // Pet fees are charged per pet per night of the stay.
            int petNights = usage.reservations.Sum(v => v.pets * v.nights);
            r.petRevenue = EconomyTuning.Money((long)petNights * p.petFee, tuning.spending);
            r.extensionRevenue = EconomyTuning.Money((long)r.extensionHours * p.extensionHourlyPrice, tuning.spending);
            // Cleaning cost adds pet, smoking-room and smoking-area consumables, plus a monthly
            // base of 3000 scaled by energy prices whenever a smoking area is ready.
            r.cleaningCost = EconomyTuning.Money(JapanEconomy.Scale(petNights * 400L + smokingPersonNights * 180L +
                r.smokingAreaVisits * 40L, economy.food), tuning.supplies) +
                (r.smokingAreaReady ? EconomyTuning.Money(JapanEconomy.Scale(3000L, economy.energy), tuning.upkeep) : 0);
            r.extensionCost = EconomyTuning.Money(JapanEconomy.Scale(r.extensionHours * 160L, economy.energy), tuning.supplies);
            // Cleaning work scales with the turnover window between check-out and check-in. Five
            // hours keeps it at 1 and three hours gives 1.67, clamped to .65..2.5; the two-hour
            // minimum kept by Normalize reaches 2.5.
            r.cleaningWork = (r.cleaningWork + petNights * .9f + r.extensionHours * .18f +
                              r.smokingAreaVisits * .08f) *
                             Mathf.Clamp(5f / (p.checkInHour - p.checkOutHour), .65f, 2.5f);
            // Robots take cleaning work first, up to what they can do, and only the rest stays
            // with staff.
            r.robotCleaningWork = Mathf.Min(r.cleaningWork, SpecialFacilities.RobotWork(save, usage, connected));
            r.cleaningWork -= r.robotCleaningWork;
            // Reception work scales the arrivals by service style and adds a share per party and
            // per extension hour.
            r.receptionWork = (r.arrivalPeople * serviceFactor + r.acceptedParties * .35f + r.extensionHours * .1f) *
                              InnExpansion.ReceptionFactor(connected);
            r.serviceWork = (r.personNights * .25f + (totalBreakfast + totalDinner) * .45f * amenityFactors[r.mealQuality] *
                             InnExpansion.DiningWork(connected)) * serviceFactor +
                            r.amenityRentals * .1f;

            var busStops = transport.Where(v => v.bus).ToArray();
            var carStops = transport.Where(v => !v.bus).ToArray();
            var transportPlan = RoadTransportRules.Plan(save);
            // Daily shuttle seats are 12 per bus stop minus the average daily bus visitors already
            // planned for the town. Car spaces are 2 per parking connection minus half the average
            // daily car visitors. Example: 2 stops and 300 bus visitors over 30 days leave 24 - 10
            // = 14 seats.
            int busDaily = Math.Max(0, busStops.Length * 12 - (int)Math.Ceiling(
                (double)transportPlan.busVisitors / days));
            int carDaily = Math.Max(0, carStops.Length * 2 - (int)Math.Ceiling(
                (double)transportPlan.carVisitors / (days * 2)));
            var busUsed = new int[days]; var carUsed = new int[days];
            long transportDistanceCost = 0;
            // Bookings are tried in acceptance order, so earlier bookings take seats and spaces
            // first. Parking is tried only for bookings the shuttle did not carry.
            foreach (var booking in usage.reservations)
            {
                bool served = false;
                // Shuttle seats are counted on the arrival day only, and parties with pets never
                // ride.
                if (p.shuttleEnabled && r.shuttleReady && p.shuttlePrice <= 4000f * economy.spending &&
                    booking.pets == 0 && busUsed[booking.arrivalDay] + booking.people <= busDaily)
                {
                    int demand = p.scheduledShuttle ? 85 : 65;
                    // The ride chance falls with the fare. Example: a scheduled shuttle at 1500
                    // gives 85 - 10 = 75, clamped to 5..95 (5..80 when not scheduled).
                    if (GuestSegments.Draw(booking.bookingId, save.month, 440, 100) < Mathf.Clamp(demand - p.shuttlePrice / 150, 5, p.scheduledShuttle ? 95 : 80))
                    {
                        busUsed[booking.arrivalDay] += booking.people; r.shuttlePassengers += booking.people;
                        // The stop is picked by booking id modulo the stop count. shuttleReady
                        // comes from the same transport list, so there is at least one bus stop.
                        var stop = busStops[booking.bookingId % busStops.Length];
                        booking.transportBuildingId = stop.buildingId;
                        booking.transportRouteNodes = stop.route.Count;
                        booking.byBus = true;
                        booking.arrivalNode = stop.node;
                        transportDistanceCost += booking.people * 450L + stop.route.Count * 35L; served = true;
                    }
                }
                if (!served && p.parkingEnabled && r.parkingReady && p.parkingPrice <= 3000f * economy.spending)
                {
                    // One car per four people, rounded up, is held every night of the stay. A
                    // booking parks only if every one of those nights has room.
                    int cars = (int)Math.Ceiling((double)booking.people / 4);
                    int demand = 72;
                    if (GuestSegments.Draw(booking.bookingId, save.month, 441, 100) <
                        Mathf.Clamp(demand - p.parkingPrice / 120, 5, 80) &&
                        Enumerable.Range(booking.arrivalDay, booking.nights).All(day =>
                            carUsed[day] + cars <= carDaily))
                    {
                        foreach (int day in Enumerable.Range(booking.arrivalDay, booking.nights))
                            carUsed[day] += cars;
                        booking.parkedCars = cars;
                        r.parkedCars += cars;
                        r.parkingRevenue += EconomyTuning.Money((long)cars * booking.nights * p.parkingPrice, tuning.spending);
                        transportDistanceCost += cars * booking.nights * 90L;
                        // parkingReady guarantees at least one car connection for the modulo pick.
                        var stop = carStops[booking.bookingId % carStops.Length];
                        booking.transportBuildingId = stop.buildingId;
                        booking.transportRouteNodes = stop.route.Count;
                        booking.arrivalNode = stop.node;
                    }
                }
            }
            // A scheduled shuttle costs and works per stop per day, whether or not anyone rides.
            if (p.shuttleEnabled && p.scheduledShuttle && r.shuttleReady)
            {
                r.scheduledShuttleStopDays = busStops.Length * days;
                r.scheduledShuttleCost = EconomyTuning.Money(JapanEconomy.Scale(
                    r.scheduledShuttleStopDays * (long)ScheduledShuttleDailyCost, economy.energy), tuning.supplies);
                r.serviceWork += r.scheduledShuttleStopDays * ScheduledShuttleDailyWork;
            }
            r.shuttleRevenue = EconomyTuning.Money((long)r.shuttlePassengers * p.shuttlePrice, tuning.spending);
            r.transportCost = EconomyTuning.Money(JapanEconomy.Scale(transportDistanceCost, economy.energy), tuning.supplies) +
                r.scheduledShuttleCost;
            r.receptionWork += r.shuttlePassengers * .2f + r.parkedCars * .15f;
            r.serviceWork += r.shuttlePassengers * .3f;

            // The standard bath and open-air bath are still meaningful daily
            // capacity. Small caps create a neighbourhood market instead of
            // making every facility an unlimited extra source of revenue.
            int bathDaily = connected.Count(b => b.kind == BuildingKind.Bath) * 8 +
                            connected.Count(b => b.kind == BuildingKind.OpenBath) * 12;
            // Monthly cleaning and reception capacity available for day bathing; a laundry raises
            // cleaning capacity by a quarter. Together with bathDaily these decide readiness.
            float bathCleaning = StudyRules.StaffDailyCapacity(save, StaffRole.Cleaning) *
                (connected.Any(b => b.kind == BuildingKind.Laundry) ? 1.25f : 1f) * days;
            float bathReception = StudyRules.StaffDailyCapacity(save, StaffRole.Reception) * days;
            r.dayBathReady = bathDaily > 0 && bathReception > 0 && bathCleaning > 0;
            if (p.dayBathEnabled && r.dayBathReady)
            {
                // Capacity sums, over the month, each day's free bath places left after resident
                // load, capped by the daily limit. It is then limited by spare reception (.4 per
                // visitor) and spare cleaning (.25 per visitor) after the month's other work.
                int capacity = Enumerable.Range(0, days).Sum(day =>
                    Math.Min(p.dayBathDailyLimit,
                        Math.Max(0, (int)Math.Floor(bathDaily - bathLoad[day]))));
                r.dayBathCapacity = Math.Min(capacity, Math.Min(
                    Math.Max(0, (int)Math.Floor((bathReception - r.receptionWork) / .4f)),
                    Math.Max(0, (int)Math.Floor((bathCleaning - r.cleaningWork) / .25f))));
                // Desire is 2 when bathing is free, otherwise (1000 * spending / price)^1.25
                // clamped to .05..2. Example: a price of 1000 at spending 1 gives a desire of 1.
                float desire = p.dayBathPrice == 0 ? 2 :
                    Mathf.Clamp(Mathf.Pow(1000f * economy.spending / Math.Max(1, p.dayBathPrice), 1.25f), .05f, 2);
                // A price above 4000 times spending attracts nobody. Otherwise potential visitors
                // grow with reputation, season and domestic demand and pass through the
                // day-visitor tuning.
                int potential = p.dayBathPrice > 4000f * economy.spending ? 0 :
                    EconomyTuning.People(Mathf.RoundToInt((24f + save.reputation * .9f) * StudyRules.Season(save.month) *
                                         Mathf.Max(0, economy.domestic) * desire), tuning.dayVisitors);
                r.dayBathVisitors = Math.Min(r.dayBathCapacity, potential);
                r.dayBathRevenue = EconomyTuning.Money((long)r.dayBathVisitors * p.dayBathPrice, tuning.spending);
                r.bathCost = EconomyTuning.Money(JapanEconomy.Scale(r.dayBathVisitors * 220L, economy.energy), tuning.supplies);
                r.publicBathWork += r.dayBathVisitors;
                r.receptionWork += r.dayBathVisitors * .4f;
                r.cleaningWork += r.dayBathVisitors * .25f;
                r.serviceWork += r.dayBathVisitors * .15f;
            }

            // Unserved shares cost up to 8 points for breakfast and 12 for dinner.
            float unservedMealPenalty = (totalBreakfast > 0 ? (float)r.unservedBreakfasts / totalBreakfast * 8 : 0) +
                                 (totalDinner > 0 ? (float)r.unservedDinners / totalDinner * 12 : 0);
            // Share of person-nights from food-purpose bookings. It costs up to 7 points when
            // dinner is disabled.
            float diningDemand = r.personNights == 0 ? 0 :
                (float)usage.reservations.Where(v => v.purpose == GuestPurpose.Food).Sum(v => v.people * v.nights) / r.personNights;
            // Private dining rooms add points in proportion to their 8 seats each within the total
            // dining capacity, times the share of meal demand actually served.
            float residentDining = (InnExpansion.DiningCapacity(connected) > 0 ?
                connected.Count(b => b.kind == BuildingKind.PrivateDining && !b.fireDamaged) * 8f / InnExpansion.DiningCapacity(connected) : 0) * 2f *
                Mathf.Clamp01((r.breakfastMeals + r.dinnerMeals) / (float)Math.Max(1, totalBreakfast + totalDinner));
            float standard = r.settings.service == ServiceStyle.Attentive ? 3 : r.settings.service == ServiceStyle.Self ? (r.settings.purposeTarget == ServicePurposeTarget.Value ? 1 : -2) : 0;
            float amenityExpectation = r.settings.amenities == AmenityPolicy.Included ? 2 :
                (r.settings.amenities == AmenityPolicy.Paid && r.settings.amenityRentalPrice > 1000 ? -3 : 0);
            float averageNoise = r.personNights == 0 ? 0 : noiseTotal / r.personNights;
            // Adds private dining, service style, amenity expectation and quality effects,
            // weighted by meals and rentals per person-night. Subtracts missed meals, missing
            // dinner for food guests, .7 per hour of check-in after 16, .5 per hour of check-out
            // before 10, and noise (times 10 under quiet targeting, else times 4). Rounds and
            // clamps the result to -25..8.
            r.satisfactionDelta = Mathf.Clamp(Mathf.RoundToInt(residentDining + standard + amenityExpectation +
                (r.personNights > 0 ? (r.mealQuality - 1) * 3f * (r.breakfastMeals + r.dinnerMeals) / (2 * r.personNights) +
                (r.amenityQuality - 1) * 2f * r.amenityRentals / r.personNights : 0) -
                unservedMealPenalty - (p.dinnerEnabled ? 0 : diningDemand * 7) -
                Math.Max(0, p.checkInHour - 16) * .7f -
                Math.Max(0, 10 - p.checkOutHour) * .5f -
                averageNoise * (p.purposeTarget == ServicePurposeTarget.Quiet ? 10 : 4)), -25, 8);

            // Notes explain services that are switched on but not possible, shortfalls, and fixed
            // costs that apply even when unused.
            if ((r.settings.breakfastEnabled || r.settings.dinnerEnabled) &&
                (!r.kitchenReady || !r.diningReady))
                r.notes.Add("食事には接続した厨房と食事処、料理担当が必要です。提供できない食事の代金は受け取りません。");
            if (r.unservedBreakfasts + r.unservedDinners > 0)
                r.notes.Add($"食事の提供不足：朝食{r.unservedBreakfasts}食・夕食{r.unservedDinners}食。厨房・担当者・食事処を確認。");
            if (r.settings.acceptPets && !r.petReady)
                r.notes.Add("ペット対応は接続された離れ・露天風呂付き離れのみ。対応客室がなくペット連れは受け入れません。");
            if (r.settings.smoking == SmokingPolicy.SmokingArea)
                r.notes.Add(r.smokingAreaReady
                    ? $"喫煙休憩所 #{r.smokingAreaBuildingId} を指定。管理費は基準月3,000円。一般の休憩先から外します。"
                    : "喫煙所には玄関から接続した喫煙室・東屋・ベンチが必要です。喫煙所を必要とする予約は受け入れません。");
            if (r.settings.shuttleEnabled && !r.shuttleReady)
                r.notes.Add("送迎には認可済み車道とつながるバス停が必要です。利用者・料金・運行費は0です。");
            if (r.settings.shuttleEnabled && r.settings.scheduledShuttle && r.shuttleReady)
                r.notes.Add($"定期送迎：接続バス停ごと毎日運行。固定運行費 {StudyRules.Money(r.scheduledShuttleCost)} は交通費に含み、利用0人でも発生します。");
            if (r.settings.parkingEnabled && !r.parkingReady)
                r.notes.Add("駐車には認可済み車道とつながる駐車場が必要です。利用者・料金は0です。");
            if (r.settings.dayBathEnabled && !r.dayBathReady)
                r.notes.Add("日帰り入浴には接続した内湯・露天風呂と受付・清掃担当が必要です。");
            if (r.settings.privateBath == PrivateBathPolicy.Closed)
                r.notes.Add("街の貸切風呂は休業設定です。客室専用露天風呂は宿泊者が利用できます。");
            // The diagnosis reports the first matching case: no bookings at all, capacity
            // rejections above a third of arrivals, unserved meals, price rejections above a
            // third, or else a neutral outlook line.
            r.diagnosis = r.acceptedParties == 0 && r.requestedPersonNights > 0
                ? "予約が成立していません。料金・受入条件・人数に合う客室を確認してください。"
                : r.rejectedCapacity > r.arrivalPeople / 3
                    ? "希望人数・泊数の部屋をまとめて確保できない予約があります。"
                : r.unservedBreakfasts + r.unservedDinners > 0 ? "食事の提供能力が不足しています。"
                : r.rejectedPrice > r.arrivalPeople / 3 ? "客室の設定料金が予約予算を上回っています。"
                : "予約単位と実利用に基づく営業見通しです。";
        }

        /// <summary>
        /// Maps a visitor index to its booking by walking the bookings in order and subtracting
        /// each party's size. Example: bookings of 2 and 3 people put visitors 0-1 in the first and
        /// 2-4 in the second; index 5 or more gives null.
        /// </summary>
        public static RoomReservation ReservationFor(ServicePolicyReport report, int visitor)
        {
            if (report?.bookings == null || visitor < 0) return null;
            foreach (var booking in report.bookings)
            {
                if (visitor < booking.people) return booking;
                visitor -= booking.people;
            }
            return null;
        }

        /// <summary>
        /// Throws when a month report's service section is inconsistent. A missing section or
        /// schema 0 passes. Otherwise the settings must be normalized, every count and amount must
        /// be in range and agree with the others, and the reservations in roomUsage must reproduce
        /// the counts, meals, smoking, extensions, transport and money.
        /// </summary>
        public static void ValidateReport(MonthReport report)
        {
            var r = report.servicePolicy;
            if (r == null || r.schema == 0) return;
            if (!r.Valid || r.settings == null || r.settings.schema != 1 ||
                JsonUtility.ToJson(r.settings) != JsonUtility.ToJson(Normalize(r.settings)) ||
                r.notes == null || r.notes.Any(v => v == null))
                throw Invalid();
            RoomUsageRules.Validate(report);
            // Every count must lie in 0..MaximumPersonNights. Person-nights must equal the
            // report's nights, accepted plus rejected must equal the request, and party and reason
            // breakdowns must add up to their totals.
            if (new[] { r.requestedPersonNights, r.rejectedPersonNights, r.personNights, r.arrivalPeople,
                    r.acceptedParties, r.rejectedParties, r.rejectedPeople, r.roomNights, r.children, r.pets,
                    r.soloParties, r.coupleParties, r.familyParties, r.groupParties, r.longStayParties,
                    r.friendParties, r.rejectedChildren, r.rejectedGroups, r.rejectedPets, r.rejectedCapacity,
                    r.rejectedPrice, r.rejectedSmoking, r.rejectedDates, r.breakfastMeals, r.dinnerMeals,
                    r.unservedBreakfasts, r.unservedDinners, r.amenityRentals, r.extensionHours,
                    r.shuttlePassengers, r.scheduledShuttleStopDays, r.parkedCars, r.dayBathVisitors,
                    r.dayBathCapacity, r.privateBathVisits, r.smokingAreaVisits, r.smokingRoomNights }
                .Any(v => v < 0 || v > MaximumPersonNights) || r.personNights != report.nights ||
                (long)r.personNights + r.rejectedPersonNights != r.requestedPersonNights ||
                r.arrivalPeople > r.personNights || r.mealQuality is < 0 or > 2 ||
                r.amenityQuality is < 0 or > 2 ||
                r.soloParties + r.coupleParties + r.familyParties + r.groupParties + r.longStayParties +
                    r.friendParties != r.acceptedParties ||
                (long)r.rejectedChildren + r.rejectedGroups + r.rejectedPets + r.rejectedCapacity +
                    r.rejectedPrice + r.rejectedSmoking + r.rejectedDates != r.rejectedPeople ||
                r.children > r.arrivalPeople || r.pets > r.acceptedParties || r.arrivalPeople < r.acceptedParties ||
                r.rejectedPeople < r.rejectedParties || r.smokingAreaBuildingId < 0 ||
                r.smokingAreaBuildingId == int.MaxValue || r.smokingAreaVisits > r.personNights ||
                r.smokingRoomNights > r.personNights ||
                r.breakfastMeals + r.unservedBreakfasts > r.personNights ||
                r.dinnerMeals + r.unservedDinners > r.personNights ||
                r.amenityRentals > r.personNights || r.shuttlePassengers > r.arrivalPeople ||
                r.parkedCars > r.arrivalPeople || r.dayBathVisitors > r.dayBathCapacity ||
                r.satisfactionDelta is < -25 or > 8)
                throw Invalid();
            // Each money figure, and the revenue and extra-cost totals, must lie in
            // 0..MaximumMoney.
            if (new[] { r.breakfastRevenue, r.dinnerRevenue, r.amenityRevenue, r.petRevenue, r.dayBathRevenue,
                    r.extensionRevenue, r.shuttleRevenue, r.parkingRevenue, r.mealFoodCost, r.amenityCost,
                    r.cleaningCost, r.bathCost, r.transportCost, r.extensionCost, r.scheduledShuttleCost }
                .Any(v => v is < 0 or > MaximumMoney) || r.Revenue > MaximumMoney || r.ExtraCost > MaximumMoney)
                throw Invalid();
            // Work figures must be finite, non-negative and at most 20,000,000.
            if (new[] { r.receptionWork, r.cookingWork, r.cleaningWork, r.serviceWork, r.diningWork, r.publicBathWork }
                .Any(v => float.IsNaN(v) || float.IsInfinity(v) || v < 0 || v > 20000000))
                throw Invalid();
            // A disabled service or a missing facility must leave zero counts and zero money. A
            // ready smoking area requires the smoking-area policy and a positive building id;
            // without one, the id and the visits must be 0.
            if ((!r.settings.breakfastEnabled && (r.breakfastMeals != 0 || r.unservedBreakfasts != 0 || r.breakfastRevenue != 0)) ||
                (!r.settings.dinnerEnabled && (r.dinnerMeals != 0 || r.unservedDinners != 0 || r.dinnerRevenue != 0)) ||
                (r.settings.amenities != AmenityPolicy.Paid && r.amenityRevenue != 0) ||
                (!r.settings.acceptPets && (r.pets != 0 || r.petRevenue != 0)) ||
                ((!r.settings.shuttleEnabled || !r.shuttleReady) && (r.shuttlePassengers != 0 || r.shuttleRevenue != 0)) ||
                ((!r.settings.parkingEnabled || !r.parkingReady) && (r.parkedCars != 0 || r.parkingRevenue != 0)) ||
                ((!r.settings.dayBathEnabled || !r.dayBathReady) && (r.dayBathVisitors != 0 || r.dayBathRevenue != 0)) ||
                (r.smokingAreaReady ?
                    r.settings.smoking != SmokingPolicy.SmokingArea || r.smokingAreaBuildingId < 1 :
                    r.smokingAreaBuildingId != 0 || r.smokingAreaVisits != 0) ||
                (!r.petReady && r.pets > 0) || ((!r.kitchenReady || !r.diningReady) && r.breakfastMeals + r.dinnerMeals > 0))
                throw Invalid();
            // The room usage must be schema 3 and carry its reservation list.
            var usage = report.roomUsage;
            if (usage is not { schema: 3 } || usage.reservations == null)
                throw Invalid();
            // The per-room breakdown must describe the same accepted arrivals;
            // otherwise a forged report could carry duplicate occupancy.
            long reservedPeople = usage.reservations.Sum(v => (long)v.people);
            // Sums are taken in long so that many large reservations cannot overflow before the
            // comparison.
            long reservedPersonNights = usage.reservations.Sum(v => (long)v.people * v.nights);
            long reservedRoomNights = usage.reservations.Sum(v => (long)v.rooms.Count * v.nights);
            if (reservedPeople != r.arrivalPeople || usage.reservations.Count != r.acceptedParties ||
                reservedPersonNights != r.personNights || reservedRoomNights != r.roomNights ||
                usage.reservations.Sum(v => v.children) != r.children ||
                usage.reservations.Sum(v => v.pets) != r.pets)
                throw Invalid();
            // Smoking-room nights are recomputed per room and smoking-area visits per smoker
            // booking, in the same way Plan added them.
            if (r.smokingRoomNights != usage.reservations.Sum(v =>
                    v.rooms.Where(room => room.smoking)
                        .Sum(room => room.people * v.nights)) ||
                r.smokingAreaVisits != (r.settings.smoking == SmokingPolicy.SmokingArea
                    ? usage.reservations.Where(v => v.smokingRequired)
                        .Sum(v => v.people * v.nights) : 0))
                throw Invalid();
            // Meal demand is recomputed from the request flags, so served plus unserved must equal
            // it exactly.
            int breakfastDemand = usage.reservations.Where(v => v.requestBreakfast)
                .Sum(v => v.people * v.nights), dinnerDemand = usage.reservations.Where(v => v.requestDinner)
                .Sum(v => v.people * v.nights);
            if (r.breakfastMeals + r.unservedBreakfasts != breakfastDemand ||
                r.dinnerMeals + r.unservedDinners != dinnerDemand ||
                r.extensionHours != usage.reservations.Sum(v => v.extensionHours * v.rooms.Count) ||
                r.shuttlePassengers != usage.reservations.Where(v => v.byBus).Sum(v => v.people) ||
                r.parkedCars != usage.reservations.Sum(v => v.parkedCars))
                throw Invalid();
            // Expected stop-days are the month's day count times the bus connections recorded in
            // the report's town transport. This matches busStops.Length * days in FinishServices.
            int stopCount = !r.settings.shuttleEnabled || !r.settings.scheduledShuttle || !r.shuttleReady
                ? 0
                : StudyRules.Days(report.month) * (report.town?.transport?.connections?.Count(v => v.bus) ?? 0);
            // A scheduled shuttle must show a positive cost that is part of the transport cost,
            // and none when it is not running.
            if (r.scheduledShuttleStopDays != stopCount ||
                r.scheduledShuttleCost > r.transportCost ||
                (stopCount == 0 && r.scheduledShuttleCost != 0) ||
                (stopCount > 0 && r.scheduledShuttleCost <= 0))
                throw Invalid();
            // Revenues are recomputed with the same Money scaling under the normalized tuning.
            // Parking is summed per booking, because FinishServices scaled each booking's parking
            // money separately.
            var p = r.settings; var tuning = EconomyTuning.Normalize(report.economicTuning);
            long M(long amount) => EconomyTuning.Money(amount, tuning.spending);
            if (r.breakfastRevenue != M((long)r.breakfastMeals * p.breakfastPrice) ||
                r.dinnerRevenue != M((long)r.dinnerMeals * p.dinnerPrice) ||
                r.amenityRevenue != (p.amenities == AmenityPolicy.Paid ? M((long)r.amenityRentals * p.amenityRentalPrice) : 0) ||
                r.petRevenue != M(usage.reservations.Sum(v => (long)v.pets * v.nights) * p.petFee) ||
                r.dayBathRevenue != M((long)r.dayBathVisitors * p.dayBathPrice) ||
                r.extensionRevenue != M((long)r.extensionHours * p.extensionHourlyPrice) ||
                r.shuttleRevenue != M((long)r.shuttlePassengers * p.shuttlePrice) ||
                r.parkingRevenue != usage.reservations.Sum(v => M((long)v.parkedCars * v.nights * p.parkingPrice)) ||
                report.food != r.mealFoodCost || report.consumables < r.amenityCost)
                throw Invalid();
            // The town's overnight visitors must match the arrivals, and its day visitors must
            // include the day-bath visitors.
            if (report.town != null && (report.town.overnightVisitors != r.arrivalPeople ||
                    report.town.dayVisitors < r.dayBathVisitors))
                throw Invalid();
            // Each booking that names a transport building must match a recorded connection's
            // mode, arrival node and route length.
            foreach (var booking in usage.reservations.Where(v => v.transportBuildingId > 0))
            {
                var link = report.town?.transport?.connections?.FirstOrDefault(v =>
                    v.buildingId == booking.transportBuildingId);
                if (link == null || link.bus != booking.byBus || link.node != booking.arrivalNode ||
                    link.route.Count != booking.transportRouteNodes)
                    throw Invalid();
            }
        }
    }
}
