/*
 * Tracks which party members of each room reservation received breakfast and dinner on each night
 * of the stay. Prepare must run first to give each reservation an empty record per night. Assign
 * then spreads a day's meal counts over staying guests as bitmasks, and Outing reports one
 * member's first missed or served meal. Validate checks saved records against the monthly meal
 * totals, and the two cohort classes hold serializable town-visit tallies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DralaRo
{
    [Serializable]
    public sealed class ReservedMealDay
    {
        /// <summary>
        /// Bit m of each mask marks party member m as served that meal.
        /// </summary>
        public int day;
        public int breakfastMask;
        public int dinnerMask;
    }

    public static class GuestMealService
    {
        public static void Prepare(MonthlyRoomUsage usage)
        {
            foreach (var b in usage.reservations)
            {
                // Replaces any earlier records with zeroed masks, one per night starting at
                // arrivalDay.
                b.mealServiceVersion = 1;
                b.mealDays = Enumerable.Range(b.arrivalDay, b.nights)
                    .Select(day => new ReservedMealDay { day = day }).ToList();
            }
        }

        /// <summary>
        /// Masks are OR-ed in and never cleared, so calling this twice for a day adds to the
        /// earlier marks. Breakfast is placed before dinner.
        /// </summary>
        public static void Assign(MonthlyRoomUsage usage, int day, int breakfast, int dinner)
        {
            void assign(bool morning, int count)
            {
                var eligible = usage.reservations.Where(b =>
                    day >= b.arrivalDay && day < b.arrivalDay + b.nights && (morning ? b.requestBreakfast : b.requestDinner))
                    .OrderBy(b => b.bookingId).ToArray();
                if (eligible.Length == 0)
                {
                    if (count != 0)
                        throw new InvalidOperationException("食事の提供先がありません。");
                    return;
                }
                for (int i = 0; i < eligible.Length && count > 0; i++)
                {
                    // Adding day rotates both the starting booking and the starting member.
                    // Example: day 2, bookings A (2 people) and B (3 people), count 3. The loop
                    // serves A members 0 and 1, then B member (0+2)%3=2, setting bit 4.
                    var b = eligible[(i + day) % eligible.Length];
                    // Single needs Prepare to have created exactly one record for this day.
                    var record = b.mealDays.Single(v => v.day == day);
                    for (int j = 0; j < b.people && count > 0; count--, j++)
                    {
                        int m = (j + day) % b.people, bit = 1 << m;
                        if (morning) record.breakfastMask |= bit;
                        else record.dinnerMask |= bit;
                    }
                }
                // Leftover count means more meals were supplied than the requesting guests could
                // take.
                if (count != 0)
                    throw new InvalidOperationException("食事の提供数が予約人数を超えています。");
            }
            assign(true, breakfast);
            assign(false, dinner);
        }

        public static void Outing(RoomReservation b, int member, out int day, out bool morning,
            out bool served, out bool missed)
        {
            day = b.arrivalDay;
            morning = false;
            served = missed = false;
            if (b.mealServiceVersion != 1 || b.mealDays == null)
                return;
            // The first pass (round true) looks for a requested meal the member missed, so a miss
            // outranks any served meal. The second pass takes the first served meal. Within a day,
            // dinner is checked before breakfast.
            foreach (bool round in new[] { true, false })
                foreach (var v in b.mealDays)
                    foreach (bool breakfast in new[] { false, true })
                    {
                        bool requested = breakfast ? b.requestBreakfast : b.requestDinner;
                        if (!requested)
                            continue;
                        bool got = ((breakfast ? v.breakfastMask : v.dinnerMask) & 1 << member) != 0;
                        if (round != got)
                        {
                            day = v.day;
                            morning = breakfast;
                            served = got;
                            missed = !got;
                            return;
                        }
                    }
        }

        /// <summary>
        /// This loop ends only for non-negative masks, because an arithmetic right shift keeps a
        /// negative value at -1. Validate rejects negative masks before counting.
        /// </summary>
        static int Count(int mask) { int n = 0; while (mask != 0) { n += mask & 1; mask >>= 1; } return n; }

        public static void Validate(MonthlyRoomUsage usage, ServicePolicyReport service)
        {
            // Reservations with all versions at 0, or an empty list, skip validation entirely.
            if (!usage.reservations.Any(b => b.mealServiceVersion != 0))
                return;
            if (usage.reservations.Any(b => b.mealServiceVersion != 1))
                throw new InvalidDataException("食事提供記録の世代が混在しています。");
            long breakfast = 0, dinner = 0;
            foreach (var b in usage.reservations)
            {
                if (b.mealDays == null || b.mealDays.Count != b.nights ||
                    b.mealDays.Any(v => v == null) || b.mealDays.Select(v => v.day).Distinct().Count() != b.nights)
                    throw new InvalidDataException("予約の日別食事記録が不正です。");
                // Example: 3 people gives 0b111. Any bit outside it names a member who does not
                // exist.
                int all = (1 << b.people) - 1;
                foreach (var v in b.mealDays)
                {
                    if (v.day < b.arrivalDay || v.day >= b.arrivalDay + b.nights ||
                        v.breakfastMask < 0 || v.dinnerMask < 0 || (v.breakfastMask & ~all) != 0 || (v.dinnerMask & ~all) != 0 ||
                        (!b.requestBreakfast && v.breakfastMask != 0) || (!b.requestDinner && v.dinnerMask != 0))
                        throw new InvalidDataException("食事の提供先が予約と一致しません。");
                    breakfast += Count(v.breakfastMask);
                    dinner += Count(v.dinnerMask);
                }
            }
            // The summed per-member bits must match the monthly breakfast and dinner totals
            // exactly.
            if (breakfast != service.breakfastMeals || dinner != service.dinnerMeals)
                throw new InvalidDataException("日別の食事記録と月次提供数が一致しません。");
        }
    }

    [Serializable]
    public sealed class TownGroupFacilityUse
    {
        /// <summary>
        /// One facility kind's visit count and spending within a cohort.
        /// </summary>
        public BuildingKind kind;
        public int visits;
        public long spent;
    }

    [Serializable]
    public sealed class TownGroupCohort
    {
        /// <summary>
        /// Running tallies for one travel party kind. The lost* counters sit beside fixed-size
        /// services and interests arrays.
        /// </summary>
        public TravelPartyKind kind;
        public int groups, visitors, overnight, day, visits, buyers;
        public int lostBudget, lostTime, lostCapacity, lostNoise;
        public long spent;
        public int[] services = new int[5];
        public int[] interests = new int[7];
        public List<TownGroupFacilityUse> facilities = new();
    }
}
