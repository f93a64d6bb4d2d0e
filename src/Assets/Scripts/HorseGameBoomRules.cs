/*
 * Runs the monthly progression of the game-driven racecourse boom and checks that saved data
 * follows it. Plan reads the saved counters and finds ground-floor, undamaged racecourses
 * reachable from the town root. It counts connected months, may start the boom through a
 * deterministic roll, and derives phase, day fans and lodging demand from months since the start.
 * Apply validates a report against the saved state and then writes its counters back; it throws
 * unless the report's month equals save.month. Validate rechecks the saved state against the whole
 * chain of history records.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace DralaRo
{
    [Serializable]
    public sealed class HorseGameBoomState
    {
        /// <summary>
        /// Plan treats any schema other than 1 as no state, and Validate treats 0 as absent.
        /// </summary>
        public int schema = 1;
        /// <summary>
        /// Cumulative count of months in which a racecourse was connected; it gates the start roll.
        /// </summary>
        public int operatingMonths;
        /// <summary>
        /// -1 until the boom starts; once it is 0 or more, validation rejects any later change.
        /// </summary>
        public int startMonth = -1;
    }

    [Serializable]
    public sealed class HorseGameBoomReport
    {
        public int schema = 1;
        public int month;
        public int operatingMonths;
        public int startMonth = -1;
        public bool connected;
        public HorseGameBoomPhase phase;
        public int dayFans;
        public int lodgingDemandPercent;
        /// <summary>
        /// Boom data with any other schema is skipped by the news and by the history chain check in
        /// Validate.
        /// </summary>
        public bool Valid => schema == 1;
    }

    /// <summary>
    /// ゲーム由来の競馬場ブームの純粋計算。
    /// 全体の可否は月ごとの抽選、段階は開始月から再計算可能な保存値を使う。
    /// </summary>
    public static class HorseGameBoomRules
    {
        /// <summary>
        /// Connected months needed before the start roll is tried; the start month itself also
        /// counts, so a started boom's report always holds at least 4.
        /// </summary>
        public const int RequiredOperatingMonths = 3;
        public const int ChancePercent = 25;
        public const int TransientMonths = 6;
        public const int MaximumDayFans = 6000;
        /// <summary>
        /// Both tables are indexed by months since the start, 0 to 5; from month 6 on, the
        /// constants 0.35 and 6 in Plan and ValidateReport take over.
        /// </summary>
        static readonly float[] FanRatios = { 1.20f, 2.40f, 2.80f, 1.80f, 0.90f, 0.45f };
        static readonly int[] LodgingPercent = { 15, 40, 55, 35, 20, 10 };

        /// <summary>
        /// elapsed -1 gives None, 0 Rising, 1–2 Peak, 3–5 Cooling and 6 or more Regulars; Plan and
        /// ValidateReport both derive the phase here, so they stay in agreement.
        /// </summary>
        public static HorseGameBoomPhase Phase(int elapsed) => elapsed switch
        {
            < 0 => HorseGameBoomPhase.None,
            0 => HorseGameBoomPhase.Rising,
            < 3 => HorseGameBoomPhase.Peak,
            < TransientMonths => HorseGameBoomPhase.Cooling,
            _ => HorseGameBoomPhase.Regulars
        };

        public static string PhaseName(HorseGameBoomPhase phase) => phase switch
        {
            HorseGameBoomPhase.Rising => "ゲーム人気が波及",
            HorseGameBoomPhase.Peak => "競馬場巡りが大ブーム",
            HorseGameBoomPhase.Cooling => "ブームが落ち着く",
            HorseGameBoomPhase.Regulars => "新しい常連客が定着",
            _ => "通常営業"
        };

        /// <summary>
        /// Deterministic 0–99 roll mixed from the town id characters, the terrain seed and the
        /// month, so replaying the same month of the same town gives the same outcome; a null id or
        /// terrain counts as empty or 0.
        /// </summary>
        static int Roll(StudySave save)
        {
            uint h = 2166136261u;
            foreach (var c in save.townId ?? "") { h ^= c; h *= 16777619u; }
            h ^= (uint)(save.terrain?.seed ?? 0); h *= 16777619u;
            h ^= (uint)(save.month + 1); h *= 16777619u;
            h ^= 0xb004f12du; h ^= h >> 16; h *= 0x7feb352du; h ^= h >> 15; h *= 0x846ca68bu; h ^= h >> 16;
            return (int)(h % 100);
        }

        /// <summary>
        /// A breadth-first search from the town root over the floor graph gives each cell's step
        /// count; each course is listed with its entrance cell's distance, and courses whose
        /// entrance is missing or unreachable are left out.
        /// </summary>
        static List<(Building building, int distance)> ConnectedCourses(StudySave save)
        {
            var courses = save.buildings.Where(b => b.kind == BuildingKind.Racecourse && b.floor == 0 && !b.fireDamaged).ToArray();
            var result = new List<(Building, int)>();
            if (courses.Length == 0) return result;
            var graph = FloorRules.Graph(save, true);
            var root = TownAccess.Root(save);
            // If the root is not a graph node, no course counts as connected.
            if (!graph.ContainsKey(root)) return result;
            var distance = new Dictionary<Vector3Int, int> { { root, 0 } };
            var queue = new Queue<Vector3Int>(); queue.Enqueue(root);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                foreach (var next in graph[current]) if (!distance.ContainsKey(next)) { distance[next] = distance[current] + 1; queue.Enqueue(next); }
            }
            var entrances = FloorRules.Entrances(save);
            foreach (var course in courses)
                if (entrances.TryGetValue(course.id, out var cell) && distance.TryGetValue(cell, out var d))
                    result.Add((course, d));
            return result;
        }

        public static HorseGameBoomReport Plan(StudySave save)
        {
            if (save == null) throw new ArgumentNullException(nameof(save));
            var state = save.horseGameBoom;
            bool valid = state?.schema == 1;
            int operatingMonths = valid ? state.operatingMonths : 0;
            int start = valid ? state.startMonth : -1;
            var courses = ConnectedCourses(save);
            // Connected needs at least one course entrance within 89 steps and a month before the
            // month limit.
            bool connected = courses.Any(c => c.distance < 90) && save.month < StudyRules.MonthLimit(save);
            // The roll is tried only while the boom has not started: with 3 operating months, a
            // roll of 17 starts it this month, while a roll of 40 waits for a later month.
            if (start < 0 && connected && operatingMonths >= RequiredOperatingMonths && Roll(save) < ChancePercent) start = save.month;
            int elapsed = start < 0 ? -1 : save.month - start;
            int visitorBonus = connected ? TownSafetyRules.VisitorBonus(save, courses) : 0;
            // With a visitor bonus of 2000 at elapsed 2, fans are 2000 × 2.80 = 5600; a bonus of
            // 3000 gives 8400, clamped to 6000. A disconnected town gets a bonus of 0 and so 0
            // fans, though its phase still advances.
            float share = elapsed < 0 ? 0 : (elapsed < TransientMonths ? FanRatios[elapsed] : 0.35f);
            return new HorseGameBoomReport
            {
                month = save.month,
                connected = connected,
                operatingMonths = operatingMonths + (connected ? 1 : 0),
                startMonth = start,
                phase = Phase(elapsed),
                dayFans = Mathf.Clamp(Mathf.RoundToInt(visitorBonus * share), 0, MaximumDayFans),
                lodgingDemandPercent = connected && elapsed >= 0 ? (elapsed < TransientMonths ? LodgingPercent[elapsed] : 6) : 0
            };
        }

        /// <summary>
        /// Checks that the report follows from the state saved before it. The month must match,
        /// operating months must rise by one only when connected, and an existing start must be
        /// kept. A new start is allowed only in this month, while connected, after at least 3
        /// earlier connected months.
        /// </summary>
        public static void ValidateTransition(StudySave save, MonthReport report)
        {
            ValidateReport(report);
            var boom = report.horseGameBoom;
            if (boom?.Valid != true) return;
            int previousOperatingMonths = save.horseGameBoom?.schema == 1 ? save.horseGameBoom.operatingMonths : 0;
            int previousStart = save.horseGameBoom?.schema == 1 ? save.horseGameBoom.startMonth : -1;
            bool valid = boom.month == save.month && boom.operatingMonths == previousOperatingMonths + (boom.connected ? 1 : 0)
                && (previousStart < 0 || boom.startMonth == previousStart)
                && (previousStart >= 0 || boom.startMonth < 0 || (boom.startMonth == save.month && previousOperatingMonths >= RequiredOperatingMonths && boom.connected));
            if (!valid) throw new InvalidDataException("競馬場ブームの月次進行が一致しません。");
        }

        /// <summary>
        /// Throws before writing anything if validation fails; a report without valid boom data
        /// leaves the state untouched.
        /// </summary>
        public static void Apply(StudySave save, MonthReport report)
        {
            ValidateTransition(save, report);
            var boom = report.horseGameBoom;
            if (boom?.Valid == true) save.horseGameBoom = new HorseGameBoomState
            {
                operatingMonths = boom.operatingMonths,
                startMonth = boom.startMonth
            };
        }

        /// <summary>
        /// Checks one report on its own; boom data that is absent or has schema 0 passes without
        /// checks.
        /// </summary>
        public static void ValidateReport(MonthReport report)
        {
            var boom = report?.horseGameBoom;
            if (boom == null || boom.schema == 0) return;
            int elapsed = boom.startMonth < 0 ? -1 : boom.month - boom.startMonth;
            int expectedLodgingPercent = boom.connected && elapsed >= 0
                ? (elapsed < TransientMonths ? LodgingPercent[elapsed] : 6) : 0;
            bool valid = boom.Valid && boom.month == report.month
                && boom.operatingMonths >= 0 && boom.operatingMonths <= boom.month + 1
                && boom.startMonth >= -1 && boom.startMonth <= boom.month
                && (boom.startMonth < 0 || boom.startMonth >= RequiredOperatingMonths)
                && boom.phase == Phase(boom.startMonth < 0 ? -1 : boom.month - boom.startMonth)
                && (boom.startMonth < 0 || boom.operatingMonths >= 4)
                && boom.dayFans >= 0 && boom.dayFans <= MaximumDayFans
                && boom.lodgingDemandPercent == expectedLodgingPercent
                && (boom.connected && boom.phase != HorseGameBoomPhase.None || (boom.dayFans == 0 && boom.lodgingDemandPercent == 0))
                && (report.town == null || boom.dayFans <= report.town.dayVisitors);
            if (!valid) throw new InvalidDataException("競馬場ブームの営業記録が不正です。");
        }

        public static void Validate(StudySave save)
        {
            var state = save.horseGameBoom;
            // Latest valid boom record in history, compared with the saved counters at the end.
            var last = save.history?.Where(r => r?.horseGameBoom?.Valid == true).OrderByDescending(r => r.month).FirstOrDefault()?.horseGameBoom;
            if (state == null || state.schema == 0)
            {
                // History that has boom records but no saved state is rejected.
                if (last != null) throw new InvalidDataException("競馬場ブームの進行情報が欠けています。");
                return;
            }
            if (state.schema != 1 || state.operatingMonths < 0 || state.operatingMonths > save.month
                || state.startMonth < -1 || state.startMonth >= save.month || state.startMonth >= 0 && (state.startMonth < RequiredOperatingMonths || state.operatingMonths < 4))
                throw new InvalidDataException("競馬場ブームの保存情報が不正です。");
            HorseGameBoomReport previousBoom = null;
            foreach (var report in (save.history ?? new List<MonthReport>()).Where(r => r?.horseGameBoom?.Valid == true).OrderBy(r => r.month))
            {
                ValidateReport(report);
                var boom = report.horseGameBoom;
                // Across successive valid records, operating months never fall and a set start
                // never changes. A new start must come after the earlier record's month, and for
                // adjacent months it must equal the newer month. Adjacent months must also add
                // exactly one operating month when connected.
                if (previousBoom != null && (boom.operatingMonths < previousBoom.operatingMonths || (previousBoom.startMonth >= 0 && boom.startMonth != previousBoom.startMonth)
                    || (previousBoom.startMonth < 0 && boom.startMonth >= 0 && (boom.startMonth <= previousBoom.month || (boom.month == previousBoom.month + 1 && boom.startMonth != boom.month)))
                    || (boom.month == previousBoom.month + 1 && boom.operatingMonths != previousBoom.operatingMonths + (boom.connected ? 1 : 0))))
                    throw new InvalidDataException("競馬場ブームの営業履歴がつながっていません。");
                previousBoom = boom;
            }
            // The saved counters must equal those of the latest valid record.
            if (last != null && (last.operatingMonths != state.operatingMonths || last.startMonth != state.startMonth))
                throw new InvalidDataException("競馬場ブームの保存と営業履歴が一致しません。");
        }
    }
}
