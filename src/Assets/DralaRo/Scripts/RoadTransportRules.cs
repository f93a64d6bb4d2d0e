/*
 * Decides when motor roads may be built, and estimates bus and car visitors from a saved game.
 * Current is the core: it validates the save, totals visitors from the monthly history and merges
 * that with any stored transport state. Most public methods call it first. ObserveSettlement adds
 * a month's visitors before that report enters history. VehicleGraph builds a grid of road and
 * access cells, Connections searches it breadth-first from the first access cell to bus shelters
 * and parking lots, and Plan turns the shortest routes into visitor counts. ValidateReport checks
 * a stored report's bounds and route shapes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DralaRo {
    public static class RoadTransportRules {
        public const int RequiredMonths = 3, RequiredVisitors = 1000;
        public const int BaseBusVisitors = 80, BaseCarVisitors = 60, BusVisitorCap = 240, CarVisitorCap = 180;
        public const int MaximumBusVisitors = 1200, MaximumCarVisitors = 900, MaximumOutput = 2100;
        public const int MaximumRouteNodes = 3780;
        public const long MaximumVisitors = 1000000000000;

        /// <summary>
        /// Every malformed transport record in a save raises this same exception type.
        /// </summary>
        static InvalidDataException Invalid() => new InvalidDataException("保存内の道路交通・来訪認可の記録が不正です。");
        /// <summary>
        /// If the town's guestVersion is not 1, including when town is null, the report counts its
        /// nights. For version 1 it counts day plus overnight visitors, widened to long first so
        /// that two large ints cannot overflow.
        /// </summary>
        static long ReportVisitors(MonthReport report) {
            if (report == null || report.nights < 0) throw Invalid();
            if (report.town?.guestVersion != 1) return report.nights;
            if (report.town.dayVisitors < 0 || report.town.overnightVisitors < 0) throw Invalid();
            return (long)report.town.dayVisitors + report.town.overnightVisitors;
        }
        /// <summary>
        /// A null history gives 0. A null entry throws through ReportVisitors. The running total is
        /// checked against the long range and against MaximumVisitors after each report.
        /// </summary>
        public static long KnownVisitors(StudySave save) {
            if (save == null) throw new ArgumentNullException(nameof(save));
            long visitors = 0;
            foreach (var report in save.history ?? Enumerable.Empty<MonthReport>()) {
                visitors = checked(visitors + ReportVisitors(report));
                if (visitors > MaximumVisitors) throw Invalid();
            }
            return visitors;
        }
        /// <summary>
        /// A missing transport record is allowed. A schema 0 record must be locked and hold zero
        /// visitors.
        /// </summary>
        static void ValidateSource(StudySave save) {
            if (save == null || save.month < 0 || save.month > StudyRules.MonthLimit(save)) throw Invalid();
            RoadTransportState state = save.transport;
            if (state == null) return;
            if (state.schema < 0 || state.schema > 1 || state.visitors < 0 || state.visitors > MaximumVisitors ||
                (state.schema == 0 && (state.unlocked || state.visitors != 0))) throw Invalid();
        }
        public static RoadTransportState Current(StudySave save) {
            ValidateSource(save);
            long recorded = KnownVisitors(save);
            bool legacy = save.transport == null || save.transport.schema == 0;
            // Schema 1 takes the larger of the stored and recounted totals, so neither source can
            // lower it. For example, stored 900 and history 1,050 give 1,050.
            long visitors = legacy ? recorded : Math.Max(save.transport.visitors, recorded);
            // Legacy saves unlock on months alone. Schema 1 keeps its stored flag, and the line
            // below can only add to it.
            bool unlocked = legacy ? save.month >= RequiredMonths : save.transport.unlocked;
            // && binds tighter than ||, so sandbox always unlocks. Otherwise both thresholds must
            // hold: month 3 with 1,000 visitors unlocks, but month 2 with 5,000 does not.
            unlocked |= save.sandbox || save.month >= RequiredMonths && visitors >= RequiredVisitors;
            return new RoadTransportState { schema = 1, unlocked = unlocked, visitors = visitors };
        }
        /// <summary>
        /// Throws if a MotorRoad exists while roads are locked. The computed state is written only
        /// when the record is missing or schema 0, so schema 1 records stay as stored.
        /// </summary>
        public static void ValidateAndMigrate(StudySave save) {
            ValidateSource(save);
            RoadTransportState state = Current(save);
            if (!state.unlocked && save.buildings.Any(b => b.kind == BuildingKind.MotorRoad)) throw Invalid();
            if (save.transport == null || save.transport.schema == 0) save.transport = state;
        }
        static bool MeetsPermit(int months, long visitors) => months >= RequiredMonths && visitors >= RequiredVisitors;
        /// <summary>
        /// True only in the month the permit is first reached. The report's visitors are added, and
        /// month + 1 counts the month being settled. For example, at month 2 with 950 visitors, a
        /// report of 60 gives 3 months and 1,010 visitors, so the result is true.
        /// </summary>
        internal static bool PavingThisMonth(StudySave save, MonthReport report) {
            if (report == null || report.month != save.month) return false;
            RoadTransportState state = Current(save);
            return !state.unlocked &&
                   MeetsPermit(save.month + 1, state.visitors + ReportVisitors(report));
        }
        /// <summary>
        /// Must run before the report is appended to history, because a month already in history is
        /// rejected. Calls at or past the month limit also throw.
        /// </summary>
        public static void ObserveSettlement(StudySave save, MonthReport report) {
            if (save == null || report == null) throw new ArgumentNullException(save == null ? nameof(save) : nameof(report));
            if (save.month >= StudyRules.MonthLimit(save) || report.month != save.month ||
                save.history?.Any(old => old != null && old.month == report.month) == true)
                throw new InvalidOperationException("この月の来訪実績は認可へ追加できません。");
            RoadTransportState current = Current(save);
            long visitors = checked(current.visitors + ReportVisitors(report));
            if (visitors > MaximumVisitors) throw Invalid();
            // The unlock is sticky: once true, it stays true whatever the new totals are.
            save.transport = new RoadTransportState { schema = 1, visitors = visitors,
                unlocked = current.unlocked || MeetsPermit(save.month + 1, visitors) };
        }
        public static bool CanBuild(StudySave save) => Current(save).unlocked;
        public static bool CanBuild(StudySave save, out string reason) { bool ok = CanBuild(save); reason = Requirement(save); return ok; }
        public static string Requirement(StudySave save) {
            RoadTransportState state = Current(save);
            return state.unlocked
                ? "車道の建設が認可されています。入口から車道をつなぎ、バス停や駐車場へ接続できます。"
                : $"車道は営業{RequiredMonths}か月・累計延べ来訪1,000人で認可されます。\n" +
                  $"営業 {Math.Min(save.month, RequiredMonths)} / {RequiredMonths}か月　延べ来訪 {state.visitors:#,0} / 1,000人";
        }
        public static Dictionary<Vector3Int, List<Vector3Int>> VehicleGraph(StudySave save) {
            Dictionary<Vector3Int, List<Vector3Int>> graph = new();
            // While roads are locked the graph is empty, so Connections and Plan find nothing.
            if (!Current(save).unlocked) return graph;
            // Only ground-floor MotorRoad cells count as nodes. Access cells are Vector2Int, with
            // y used as z.
            HashSet<Vector3Int> nodes = save.buildings
                .Where(building => building.floor == 0 && building.kind == BuildingKind.MotorRoad)
                .Select(building => new Vector3Int(building.x, 0, building.z)).ToHashSet();
            if (save.access?.cells != null)
                foreach (var cell in save.access.cells) nodes.Add(new Vector3Int(cell.x, 0, cell.y));
            foreach (var node in nodes) graph[node] = new List<Vector3Int>();
            // An edge runs only to a neighbour that is also a node, so the graph never points
            // outside the node set.
            foreach (var node in nodes) foreach (var step in StudyRules.Directions) {
                Vector3Int neighbour = new(node.x + step.x, 0, node.z + step.y);
                if (nodes.Contains(neighbour)) graph[node].Add(neighbour);
            }
            return graph;
        }
        public static List<RoadTransportConnection> Connections(StudySave save) {
            List<RoadTransportConnection> results = new();
            // Only access.cells[0] is a search start. Any other access cells just serve as road
            // nodes.
            if (!Current(save).unlocked || save.access?.cells == null || save.access.cells.Count == 0) return results;
            var graph = VehicleGraph(save);
            Vector2Int startXZ = save.access.cells[0];
            Vector3Int start = new(startXZ.x, 0, startXZ.y);
            if (!graph.ContainsKey(start)) return results;

            Dictionary<Vector3Int, Vector3Int> parent = new() { { start, start } };
            Dictionary<Vector3Int, int> distance = new() { { start, 0 } };
            Queue<Vector3Int> breadth = new(); breadth.Enqueue(start);
            while (breadth.Count > 0) {
                Vector3Int node = breadth.Dequeue();
                foreach (var next in graph[node]) if (!parent.ContainsKey(next)) {
                    parent[next] = node; distance[next] = distance[node] + 1; breadth.Enqueue(next);
                }
            }
            Dictionary<int, Vector3Int> footEntrances = FloorRules.Entrances(save);
            // Reachable cells in xz form. The doors found from them are later looked up in
            // distance and parent, so a door has to be one of these reached cells.
            HashSet<Vector2Int> stopPassages = distance.Keys.Select(node => new Vector2Int(node.x, node.z)).ToHashSet();
            // Only ground-floor shelters and lots that are not fire damaged qualify, taken in id
            // order. Buildings with no foot entrance are skipped.
            foreach (var building in save.buildings.Where(b => b.floor == 0 && !b.fireDamaged &&
                     (b.kind == BuildingKind.BusShelter || b.kind == BuildingKind.ParkingLot)).OrderBy(b => b.id)) {
                if (!footEntrances.ContainsKey(building.id)) continue;
                // The cell matching the building's foot entrance comes first, then the nearest
                // cell, then x and z to break ties, so the choice does not depend on set order.
                Vector3Int[] destinations = StudyRules.Doors(building, stopPassages)
                    .Select(cell => new Vector3Int(cell.x, 0, cell.y))
                    .OrderBy(node => node.Equals(footEntrances[building.id]) ? 0 : 1)
                    .ThenBy(node => distance[node]).ThenBy(node => node.x).ThenBy(node => node.z).ToArray();
                if (destinations.Length == 0) continue;
                Vector3Int end = destinations[0];
                List<Vector3Int> route = new() { end };
                Vector3Int walk = end;
                // Follows parents back to the start, then reverses, so each route runs from the
                // start to the stop and route.Count - 1 is its step count.
                while (!walk.Equals(start)) { walk = parent[walk]; route.Add(walk); }
                route.Reverse();
                results.Add(new RoadTransportConnection { buildingId = building.id,
                    bus = building.kind == BuildingKind.BusShelter, node = end, route = route });
            }
            return results;
        }
        /// <summary>
        /// Uses the fewest steps among the mode's routes as minutes. Example for a bus: 30 steps
        /// with season and travel at 1 gives 80 / 1.5 = 53.3, which rounds to 53. Arrivals are
        /// clamped to 0..cap and rounded half to even.
        /// </summary>
        static int Visitors(StudySave save, List<RoadTransportConnection> connections, bool bus) {
            RoadTransportConnection[] mode = connections.Where(connection => connection.bus == bus).ToArray();
            if (mode.Length == 0) return 0;
            int minutes = mode.Min(connection => connection.route.Count - 1);
            EconomySnapshot economy = JapanEconomy.Current(save);
            EconomyTuning tuning = EconomyTuning.Current(save);
            int likely = bus ? BaseBusVisitors : BaseCarVisitors, cap = bus ? BusVisitorCap : CarVisitorCap;
            int arrivals = (int)Math.Round(Math.Clamp(likely / (1 + minutes / 60.0)
                * StudyRules.Season(save.month) * Math.Max(0, economy.Travel), 0, cap), MidpointRounding.ToEven);
            // The tuning value is clamped first. The result is then limited to cap × visitorDays /
            // 100, worked out in long to avoid overflow.
            int visitorDays = Math.Clamp(tuning.dayVisitors, EconomyTuning.Minimum, EconomyTuning.Maximum);
            return Math.Clamp(EconomyTuning.People(arrivals, visitorDays), 0, (int)((long)cap * visitorDays / 100));
        }
        public static RoadTransportReport Plan(StudySave save) {
            RoadTransportState state = Current(save);
            RoadTransportReport report = new() { schema = 1, unlocked = state.unlocked };
            // When locked or at the month limit, the report keeps its default connections and zero
            // visitors.
            if (!state.unlocked || save.month >= StudyRules.MonthLimit(save)) return report;
            report.connections = Connections(save);
            report.busVisitors = Visitors(save, report.connections, true);
            report.carVisitors = Visitors(save, report.connections, false);
            return report;
        }
        /// <summary>
        /// y must be 0, and x and z must fall within the grid's half-open bounds.
        /// </summary>
        static bool Coordinate(Vector3Int node) => node.y == 0 && node.x >= StudyRules.MinX && node.x < StudyRules.MinX + StudyRules.Width && node.z >= StudyRules.MinZ && node.z < StudyRules.MinZ + StudyRules.Height;
        /// <summary>
        /// A null snapshot passes. Schema 0 must be empty. Schema 1 is bounded by the per-mode
        /// maxima, and a locked schema 1 report must have no visitors and no connections.
        /// </summary>
        public static void ValidateReport(RoadTransportReport snapshot) {
            if (snapshot == null) return;
            if (snapshot.schema == 0) {
                if (snapshot.unlocked || snapshot.busVisitors != 0 || snapshot.carVisitors != 0 || snapshot.connections?.Count > 0)
                    throw Invalid();
                return;
            }
            if (snapshot.schema != 1 || snapshot.busVisitors < 0 || snapshot.busVisitors > MaximumBusVisitors || snapshot.carVisitors < 0 ||
                snapshot.carVisitors > MaximumCarVisitors || snapshot.connections == null || snapshot.connections.Count > 10000 ||
                (!snapshot.unlocked && (snapshot.TotalVisitors != 0 || snapshot.connections.Count != 0))) throw Invalid();
            // Any bus or car visitors need at least one connection of that mode.
            if ((snapshot.busVisitors > 0 && !snapshot.connections.Any(c => c != null && c.bus)) ||
                (snapshot.carVisitors > 0 && !snapshot.connections.Any(c => c != null && !c.bus))) throw Invalid();
            HashSet<int> ids = new();
            Vector3Int? end = null;
            foreach (var connection in snapshot.connections) {
                // Building ids must be unique and at least 1. The node must be in the grid. Each
                // route must be non-empty, no longer than MaximumRouteNodes, end at the node, stay
                // in the grid and repeat no cell.
                if (connection == null || connection.buildingId < 1 || connection.buildingId == int.MaxValue || !ids.Add(connection.buildingId) ||
                    !Coordinate(connection.node) || connection.route == null || connection.route.Count == 0 ||
                    connection.route.Count > MaximumRouteNodes || !connection.route[connection.route.Count - 1].Equals(connection.node) ||
                    connection.route.Any(node => !Coordinate(node)) || connection.route.Distinct().Count() != connection.route.Count) throw Invalid();
                // Every route must start from the same cell, as Connections starts every route at
                // one access cell.
                if (end.HasValue && !end.Value.Equals(connection.route[0])) throw Invalid();
                end = connection.route[0];
                // Consecutive cells must be exactly one grid step apart: their x and z differences
                // must add up to 1.
                for (int i = 1; i < connection.route.Count; i++)
                    if (Math.Abs(connection.route[i].x - connection.route[i - 1].x)
                        + Math.Abs(connection.route[i].z - connection.route[i - 1].z) != 1) throw Invalid();
            }
            if ((snapshot.busVisitors > 0 && !snapshot.connections.Any(connection => connection.bus)) ||
                (snapshot.carVisitors > 0 && !snapshot.connections.Any(connection => !connection.bus))) throw Invalid();
        }
    }
}
