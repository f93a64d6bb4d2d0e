/*
 * Turns the save's solar arrays into economy numbers. Reduction gives the upkeep discount from the
 * count of active arrays, while TownSceneryPenalty and RoomSceneryPenalty give the scenery cost of
 * all arrays. Capture gathers these into a month-end SolarMonthReport. Active counting and the
 * room penalty take an optional connection set and otherwise use StudyRules.Connected(save), and
 * Capture returns null when the save holds no array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DralaRo {
    // Versioned end-of-month summary of the solar facility.
    [Serializable]
    public sealed class SolarMonthReport {
        public int schema;
        public int totalArrays, activeArrays;
        public int townSceneryPenalty;
        public long upkeepSavings;
        public float roomPenalty;

        /// <summary>
        /// A report passes only with schema 1, no more active than total arrays, non-negative
        /// savings, and both penalties within their caps, the room one also finite.
        /// </summary>
        public bool Valid => schema == 1 && totalArrays >= 0 && activeArrays >= 0 &&
            activeArrays <= totalArrays && upkeepSavings >= 0 && townSceneryPenalty >= 0 &&
            townSceneryPenalty <= SolarPowerRules.MaximumTownPenalty && !float.IsNaN(roomPenalty) &&
            !float.IsInfinity(roomPenalty) && roomPenalty >= 0 && roomPenalty <= SolarPowerRules.MaximumRoomPenalty;
    }

    // Rules for solar arrays: their power lowers the upkeep of other buildings, while the
    // arrays themselves lower town and room scenery.
    public static class SolarPowerRules {
        public const float FirstArrayReduction = .35f;
        public const float MaximumReduction = .50f;
        public const int TownPenaltyPerArray = 4;
        public const int MaximumTownPenalty = 16;
        public const float RoomRadius = 8, RoomPenaltyPerArray = 8, MaximumRoomPenalty = 12;

        /// <summary>
        /// Every array in the save, including damaged, upper-floor and unconnected ones; a null
        /// save or building list gives an empty array.
        /// </summary>
        static Building[] Arrays(StudySave save) =>
            save?.buildings?.Where(b => b != null && b.kind == BuildingKind.SolarArray).ToArray()
            ?? Array.Empty<Building>();

        public static bool Present(StudySave save) => save != null && save.buildings != null &&
            save.buildings.Any(b => b != null && b.kind == BuildingKind.SolarArray);

        // Only ground-floor, undamaged arrays reached through the connected plot count; a caller
        // may pass its own connection set, such as that of a pending plan.
        static int ActiveArrays(StudySave save, IEnumerable<Building> connected = null) {
            Building[] arrays = Arrays(save);
            if (arrays.Length == 0) return 0;
            // Ids of the arrays in the connection set; an array counts only if its own id is among
            // them.
            HashSet<int> reached = (connected ?? StudyRules.Connected(save))
                .Where(b => b != null && b.kind == BuildingKind.SolarArray)
                .Select(b => b.id).ToHashSet();
            return arrays.Count(b => b.floor == 0 && !b.fireDamaged && reached.Contains(b.id));
        }

        /// <summary>
        /// Steps rather than scales: no active array gives 0, one gives .35, and two or more give
        /// the .50 cap.
        /// </summary>
        public static float Reduction(StudySave save, IEnumerable<Building> connected = null) =>
            ActiveArrays(save, connected) switch { 1 => FirstArrayReduction, 0 => 0,
                _ => MaximumReduction };

        // Solar arrays do not get their own upkeep discount and cannot power themselves.
        public static bool Eligible(BuildingKind kind) => Enum.IsDefined(typeof(BuildingKind), kind)
            && kind != BuildingKind.SolarArray && kind != BuildingKind.Stairs
            && !FloorRules.Walkable(kind) && !TownAmenities.IsLandscape(kind);

        /// <summary>
        /// Counts every array, active or not, at 4 each, so four arrays reach the cap of 16.
        /// </summary>
        public static int TownSceneryPenalty(StudySave save) =>
            Math.Min(MaximumTownPenalty, Arrays(save).Length * TownPenaltyPerArray);

        /// <summary>
        /// Gap between two footprints: zero when they touch or overlap, else the straight line
        /// between nearest edges. Example: a at x=0 with W=2 and b at x=5, with no z gap, gives
        /// dx=3. A null building gives infinity, which adds no penalty.
        /// </summary>
        public static float PlotDistance(Building a, Building b) {
            if (a == null || b == null) return float.PositiveInfinity;
            float dx = Mathf.Max(0, a.x - (b.x + b.W), b.x - (a.x + a.W));
            float dz = Mathf.Max(0, a.z - (b.z + b.H), b.z - (a.z + a.H));
            return Mathf.Sqrt(dx * dx + dz * dz);
        }

        // The penalty falls off with the distance to each array's footprint, is capped per
        // bedroom building and is averaged over all beds.
        public static float RoomSceneryPenalty(StudySave save,
                                               IEnumerable<Building> connected = null) {
            Building[] arrays = Arrays(save);
            if (arrays.Length == 0) return 0;
            // Hosts are undamaged buildings with beds in the connection set. The arrays are all
            // arrays, so a damaged or unconnected one still lowers room scenery.
            Building[] hosts = (connected ?? StudyRules.Connected(save))
                .Where(b => b != null && !b.fireDamaged && StudyRules.Def(b.kind).beds > 0)
                .ToArray();
            float weighted = 0, beds = 0;
            foreach (Building host in hosts) {
                int count = StudyRules.Def(host.kind).beds;
                float raw = 0;
                // Each array adds 8 at distance 0, falling linearly to 0 at 8; arrays at distances
                // 2 and 4 give 6+4=10, under the cap of 12.
                foreach (Building source in arrays)
                    raw += RoomPenaltyPerArray * Mathf.Clamp01(1f - PlotDistance(host, source) /
                        RoomRadius);
                weighted += Mathf.Min(MaximumRoomPenalty, raw) * count;
                beds += count;
            }
            // Bed-weighted mean: a 2-bed host at 12 and a 4-bed host at 3 give (24+12)/6=6, and no
            // beds gives 0.
            return beds > 0 ? weighted / beds : 0;
        }

        public static SolarMonthReport Capture(StudySave save, MonthReport report, float reduction) {
            if (!Present(save)) return null;
            // A non-finite reduction counts as none; any other is kept between 0 and .50.
            float active = float.IsNaN(reduction) || float.IsInfinity(reduction) ? 0
                : Mathf.Clamp(reduction, 0, MaximumReduction);
            // Uses the report's market when present, otherwise the current economy.
            EconomySnapshot economy = report?.market ?? JapanEconomy.Current(save);
            long saved = 0;
            foreach (Building b in save.buildings.Where(b => b != null && Eligible(b.kind))) {
                long before = JapanEconomy.Upkeep(save, b.kind, economy);
                long after = JapanEconomy.Upkeep(save, b.kind, economy, active);
                // Each building's saving is floored at 0 and follows the passed reduction, while
                // the report's counts and penalties are recomputed from the save with the default
                // connection set.
                saved += Math.Max(0, before - after);
            }
            return new SolarMonthReport { schema = 1, totalArrays = Arrays(save).Length,
                activeArrays = ActiveArrays(save), upkeepSavings = saved,
                townSceneryPenalty = TownSceneryPenalty(save),
                roomPenalty = RoomSceneryPenalty(save) };
        }
    }
}
