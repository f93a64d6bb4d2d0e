/*
 * Decides from the save and month, with no randomness beyond a seeded hash, whether a low town
 * safety score sets one building on fire, and stores the outcome. Evaluate reads the month's
 * safety score and hashes the save, month and a salt to get both the roll and the target. A
 * breadth-first walk over the floor graph keeps targets near a racecourse, and the best-placed
 * fire depot lowers the chance. Apply then marks the burned building on the save, after
 * ValidateReport has checked that the report's numbers agree with each other. ValidateState checks
 * the fire fields kept on each building.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    [Serializable]
    public sealed class TownSafetyVenue
    {
        public int buildingId;
        public int visits;
        public int rawIncidents;
        public int incidents;
        public int preventedIncidents;
        public int policeId;
        public int policeDistance;
        public float coverage;
        public long responseCost;
    }

    [Serializable]
    public sealed class TownSafetyReport
    {
        public int schema;
        public int score;
        public int incidents;
        public int unprotectedIncidents;
        public int preventedIncidents;
        public int extraDayVisitors;
        public int satisfactionPenalty;
        public int connectedPoliceBoxes;
        public long responseCost;
        public string diagnosis;
        public bool lenderOpen;
        public List<TownSafetyVenue> venues = new List<TownSafetyVenue>();

        /// <summary>
        /// Evaluate produces no fire report unless this is true, and ValidateReport rejects a
        /// schema-1 fire report whose safety report fails it.
        /// </summary>
        public bool Valid => schema == 1;
    }

    /// <summary>月次の街治安に起因する、被害・修復要請の純粋な判定。</summary>
    public static class TownFireRules
    {
        /// <summary>
        /// Upper bound for repair quotes, response costs and the month's fire repair total.
        /// </summary>
        public const long MaximumCost = 1_000_000_000_000L;
        public const long MinimumRepairCost = 30_000L;
        public const long BaseResponseCost = 100_000L;
        public const int ExtremeScore = 25;
        /// <summary>
        /// Steps along the floor graph from a racecourse entrance within which a building can be
        /// chosen to burn.
        /// </summary>
        public const int CandidateRange = 18;
        public const int FullDepotDistance = 4;
        /// <summary>
        /// A depot counts only up to 13 steps from the target, because coverage reaches zero at 14
        /// steps.
        /// </summary>
        public const int DepotRange = 14;
        public const float MaximumCoverage = .8f;

        /// <summary>
        /// Racecourses can always burn; other kinds need a catalogue offer that is indoors and has
        /// a positive price, and undefined enum values never qualify.
        /// </summary>
        static bool BurnableKind(BuildingKind kind)
        {
            if (!Enum.IsDefined(typeof(BuildingKind), kind)) return false;
            if (kind == BuildingKind.Racecourse) return true;
            var offer = FacilityCatalogue.Offer(kind);
            return offer != null && !offer.openAir && offer.price > 0;
        }
        public static bool CanBurn(Building building)
        {
            // Only undamaged ground-floor buildings can burn, so a building cannot catch fire
            // twice while it is still damaged.
            return building != null && building.floor == 0 && !building.fireDamaged && BurnableKind(building.kind);
        }
        public static long RepairQuote(Building building)
        {
            if (building == null) throw new ArgumentNullException(nameof(building));
            if (!Enum.IsDefined(typeof(BuildingKind), building.kind)) throw new ArgumentException("施設の種類が不正です。", nameof(building));
            var price = Math.Max(0L, StudyRules.AcquisitionCost(building));
            // A quarter of the acquisition cost, rounded to the nearest 100 and clamped. For
            // example, a cost of 5,000,000 gives 12,500 × 100 = 1,250,000, and a cost of 0 gives
            // 30,000. The result is always a multiple of 100, which the validators require.
            return (long)Math.Clamp(Math.Round(price / 400m, 0, MidpointRounding.AwayFromZero) * 100m, MinimumRepairCost, MaximumCost);
        }

        /// <summary>
        /// Applies FNV-1a to the terrain seed, town id, month and salt, so evaluating the same
        /// month again reproduces the same value. Each salt gives a separate draw.
        /// </summary>
        static uint Draw(StudySave save, int month, uint salt)
        {
            uint h = 2166136261u;
            void Mix(uint value)
            {
                for (var i = 0; i < 4; i++)
                {
                    h = (h ^ (byte)value) * 16777619u;
                    value >>= 8;
                }
            }
            Mix((uint)(save.terrain?.seed ?? 0));
            // Each UTF-16 char is mixed in whole rather than byte by byte; a null town id adds
            // nothing.
            foreach (var ch in save.townId ?? "") h = (h ^ ch) * 16777619u;
            Mix((uint)month);
            Mix(salt);
            // Avalanche finalizer, so that nearby months and salts give unrelated low digits for
            // the modulo that follows.
            h ^= h >> 16;
            h *= 0x7feb352du;
            h ^= h >> 15;
            h *= 0x846ca68bu;
            h ^= h >> 16;
            return h;
        }

        /// <summary>
        /// Breadth-first step counts from one tile, covering every reachable tile at most limit
        /// steps away, including the start at 0. If the start is not in the graph, the result is
        /// empty.
        /// </summary>
        static Dictionary<Vector3Int, int> Distances(Dictionary<Vector3Int, List<Vector3Int>> graph, Vector3Int from, int limit)
        {
            var distances = new Dictionary<Vector3Int, int>();
            if (!graph.ContainsKey(from)) return distances;
            var queue = new Queue<Vector3Int>();
            queue.Enqueue(from);
            distances[from] = 0;
            while (queue.Count > 0)
            {
                var tile = queue.Dequeue();
                var distance = distances[tile] + 1;
                // The tile itself is already recorded; this only stops expanding from tiles that
                // sit at the limit.
                if (distance > limit) continue;
                foreach (var next in graph[tile])
                {
                    // Neighbours that are not graph keys are skipped, so the walk never looks up a
                    // missing adjacency list.
                    if (!graph.ContainsKey(next) || distances.ContainsKey(next)) continue;
                    distances[next] = distance;
                    queue.Enqueue(next);
                }
            }
            return distances;
        }

        /// <summary>
        /// Returns null when there is no valid safety report or the month is outside the limit.
        /// Otherwise the report always carries the roll, and carries more the further the score
        /// falls.
        /// </summary>
        public static TownFireReport Evaluate(StudySave save, MonthReport report)
        {
            if (save == null) throw new ArgumentNullException(nameof(save));
            if (report == null) throw new ArgumentNullException(nameof(report));
            var safety = report.town?.safety;
            if (safety?.Valid != true) return null;
            if (report.month < 0 || report.month >= StudyRules.MonthLimit(save)) return null;
            if (report.month != save.month) throw new InvalidOperationException("別の月の火災を予測することはできません。");

            // The roll is 0–99, and a fire happens only when it is below chancePercent.
            var fire = new TownFireReport
            {
                schema = 1,
                month = report.month,
                roll = (int)(Draw(save, report.month, 379) % 100)
            };
            // Scores above 25 get no chance at all, leaving chancePercent and baseChancePercent at
            // their defaults.
            if (safety.score > ExtremeScore) return fire;

            // Each point below 25 adds 3 to the chance, between 15 and 60. For example, score 20
            // gives 30, and scores of 10 or less give the cap of 60.
            fire.baseChancePercent = Math.Clamp(15 + (ExtremeScore - safety.score) * 3, 15, 60);
            var facilities = report.town.facilities ?? new List<TownFacilityResult>();
            // ToDictionary throws if two buildings share an id.
            var buildings = save.buildings.ToDictionary(building => building.id);
            var graph = FloorRules.Graph(save);
            var doors = FloorRules.Entrances(save);
            // A building can be a target only if it is connected, visited this month, able to burn
            // and has an entrance tile that is in the graph.
            var burnable = facilities.Where(row => row != null && row.connected && row.visits > 0
                && buildings.TryGetValue(row.buildingId, out var building) && CanBurn(building)
                && doors.TryGetValue(building.id, out var door) && graph.ContainsKey(door)).ToArray();
            var racecourses = burnable.Where(row => buildings[row.buildingId].kind == BuildingKind.Racecourse).ToArray();
            var nearby = new HashSet<Vector3Int>();
            // The tiles within 18 steps of any racecourse entrance; each racecourse is itself a
            // candidate at distance 0.
            foreach (var row in racecourses) nearby.UnionWith(Distances(graph, doors[row.buildingId], CandidateRange).Keys);
            // Sorting by id keeps the index from the second draw stable.
            var candidates = burnable.Where(row => nearby.Contains(doors[row.buildingId])).OrderBy(row => row.buildingId).ToArray();
            // With no racecourse among the eligible buildings there is no target, so chancePercent
            // stays at its default even though baseChancePercent is set.
            if (candidates.Length == 0) return fire;

            var target = buildings[candidates[Draw(save, report.month, 593) % candidates.Length].buildingId];
            // Limit 13 matches the validator's rule that a depot's distance is below DepotRange.
            var targetDistances = Distances(graph, doors[target.id], DepotRange - 1);
            foreach (var depot in save.buildings.Where(building => building.kind == BuildingKind.FireDepot
                && building.floor == 0 && !building.fireDamaged).OrderBy(building => building.id))
            {
                if (!doors.TryGetValue(depot.id, out var door) || !targetDistances.TryGetValue(door, out var distance)) continue;
                // Distances up to 4 give the full 0.8, and coverage then falls by 0.08 per step.
                // For example, distance 9 gives 0.8 × 0.5 = 0.4.
                var coverage = MaximumCoverage * (float)Math.Clamp((DepotRange - distance) / 10.0, 0, 1);
                // Only a strictly better depot replaces the current one, so on equal coverage the
                // lowest id wins.
                if (coverage <= fire.coverage) continue;
                fire.coverage = coverage;
                fire.fireDepotId = depot.id;
                fire.fireDepotDistance = distance;
            }

            // For example, a base of 30 with coverage 0.4 gives 18. With a target present, even a
            // base of 15 at full coverage still rounds to 3.
            fire.chancePercent = (int)Math.Round(fire.baseChancePercent * (1d - fire.coverage), MidpointRounding.AwayFromZero);
            // A roll at or above the chance means no fire, and the report keeps no event and no
            // response cost.
            if (fire.roll >= fire.chancePercent) return fire;
            fire.events.Add(new TownFireEvent { buildingId = target.id, kind = target.kind, month = report.month, repairCost = RepairQuote(target) });
            var economy = JapanEconomy.Current(save);
            // The base response cost, scaled by the current wage level and then by the upkeep
            // tuning.
            fire.responseCost = EconomyTuning.Money(JapanEconomy.Scale(BaseResponseCost, economy.wages), EconomyTuning.Current(save).upkeep);
            return fire;
        }

        /// <summary>発生済みの火災を一つの検証済み保存更新にする。</summary>
        public static void Apply(StudySave save, MonthReport report)
        {
            if (save == null) throw new ArgumentNullException(nameof(save));
            if (report == null) throw new ArgumentNullException(nameof(report));
            if (save.month != report.month) throw new InvalidOperationException("この月の火災は反映できません。");
            ValidateReport(report);
            var fire = report.fire;
            // A missing, old-schema or fire-free report leaves the save untouched.
            if (fire?.Valid != true || fire.events.Count == 0) return;
            // Every event is checked before any building changes, so a throw leaves the save
            // unmodified.
            var targets = new List<(Building building, TownFireEvent incident)>();
            foreach (var incident in fire.events)
            {
                var building = save.buildings.FirstOrDefault(item => item.id == incident.buildingId);
                if (building == null || building.kind != incident.kind || building.floor != 0 || !BurnableKind(building.kind))
                    throw new InvalidOperationException("火災対象の施設が変わっています。月の計画を確認してください。");
                // A building already damaged by this same event is skipped, so applying the same
                // report twice has no further effect.
                if (building.fireDamaged)
                {
                    if (building.fireMonth != incident.month || building.fireRepairCost != incident.repairCost)
                        throw new InvalidOperationException("この施設には別の火災が記録されています。");
                    continue;
                }
                targets.Add((building, incident));
            }
            foreach (var target in targets)
            {
                target.building.fireDamaged = true;
                target.building.fireMonth = target.incident.month;
                target.building.fireRepairCost = target.incident.repairCost;
            }
        }

        static InvalidDataException Invalid() => new InvalidDataException("保存内の火災・被災施設の記録が不正です。");
        /// <summary>
        /// Buildings that are not damaged must have zero fire fields. Damaged ones must be
        /// ground-floor and of a kind that can burn, with a fire month earlier than save.month and
        /// a repair cost that is a multiple of 100 within range.
        /// </summary>
        public static void ValidateState(StudySave save)
        {
            if (save == null || save.month < 0 || save.month > StudyRules.MonthLimit(save) || save.buildings == null
                || save.monthFireRepairs < 0 || save.monthFireRepairs > MaximumCost) throw Invalid();
            foreach (var building in save.buildings)
            {
                if (building == null) throw Invalid();
                if (!building.fireDamaged) { if (building.fireMonth != 0 || building.fireRepairCost != 0) throw Invalid(); continue; }
                if (building.floor != 0 || !BurnableKind(building.kind) || building.fireMonth < 0 || building.fireMonth >= save.month
                    || building.fireRepairCost < MinimumRepairCost || building.fireRepairCost > MaximumCost || building.fireRepairCost % 100 != 0) throw Invalid();
            }
        }
        public static void ValidateReport(MonthReport report)
        {
            if (report == null) throw Invalid();
            var fire = report.fire;
            if (fire == null) return;
            // Schema 0 stands for an empty report: every field must be zero, except that the depot
            // distance may also be -1.
            if (fire.schema == 0)
            {
                // && binds tighter than ||, so this rejects a distance other than 0 or -1.
                if (fire.month != 0 || fire.chancePercent != 0 || fire.baseChancePercent != 0 || fire.roll != 0 || fire.fireDepotId != 0
                    || fire.fireDepotDistance != 0 && fire.fireDepotDistance != -1 || fire.coverage != 0 || fire.responseCost != 0 || fire.events?.Count > 0) throw Invalid();
                return;
            }
            // baseChancePercent must be 0 or between 15 and 60, and the chance may not exceed it.
            // There can be at most one event.
            if (fire.schema != 1 || fire.month != report.month || fire.month < 0 || fire.month >= StudyRules.MaxRecordedMonth || report.town?.safety?.Valid != true
                || fire.baseChancePercent != 0 && (fire.baseChancePercent < 15 || fire.baseChancePercent > 60) || fire.chancePercent < 0
                || fire.chancePercent > fire.baseChancePercent || fire.roll < 0 || fire.roll > 99 || float.IsNaN(fire.coverage)
                || float.IsInfinity(fire.coverage) || fire.coverage < 0 || fire.coverage > MaximumCoverage || fire.responseCost < 0
                || fire.responseCost > MaximumCost || fire.events == null || fire.events.Count > 1) throw Invalid();
            // Without a depot, the distance must be -1 and the coverage 0. With one, the distance
            // must be 0–13 and the coverage positive.
            if (fire.fireDepotId == 0)
            {
                if (fire.fireDepotDistance != -1 || fire.coverage != 0) throw Invalid();
            }
            else if (fire.fireDepotId < 1 || fire.fireDepotId == int.MaxValue || fire.fireDepotDistance < 0
                || fire.fireDepotDistance >= DepotRange || fire.coverage <= 0) throw Invalid();
            // A chance of 0 means no target was found, so no depot search, event or response cost
            // can be present.
            if (fire.chancePercent == 0)
            {
                if (fire.events.Count != 0 || fire.responseCost != 0 || fire.fireDepotId != 0 || fire.coverage != 0) throw Invalid();
            }
            else
            {
                // Recomputes Evaluate's formula on the stored float coverage. An event must be
                // present exactly when the roll is below the chance.
                var expected = (int)Math.Round(fire.baseChancePercent * (1d - fire.coverage), MidpointRounding.AwayFromZero);
                if (fire.chancePercent != expected || (fire.roll < fire.chancePercent) != (fire.events.Count == 1)) throw Invalid();
            }
            if (fire.events.Count == 0) { if (fire.responseCost != 0) throw Invalid(); return; }
            if (fire.responseCost <= 0) throw Invalid();
            var ids = new HashSet<int>();
            foreach (var incident in fire.events)
            {
                // Event ids must be positive and unique and must differ from the depot's id. The
                // repair cost must follow RepairQuote's range and multiple-of-100 rule.
                if (incident == null || incident.buildingId < 1 || incident.buildingId == int.MaxValue || !ids.Add(incident.buildingId)
                    || incident.buildingId == fire.fireDepotId || !BurnableKind(incident.kind) || incident.month != fire.month || incident.repairCost < MinimumRepairCost
                    || incident.repairCost > MaximumCost || incident.repairCost % 100 != 0) throw Invalid();
            }
        }
    }
}
