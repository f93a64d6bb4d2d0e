/*
 * Computes and checks the monthly effects of three special buildings (a paired ropeway, a fire
 * mutual-aid office and a joint procurement centre), plus the rules that pair ropeway stations.
 * Complete builds the month's InfrastructureReport from the save, writes its cost into the finance
 * record and lowers facility variable costs for procurement. Apply then copies the report's
 * insurance awards onto the damaged buildings. ValidateState and ValidateReport re-derive the same
 * formulas to reject inconsistent saves and reports. RopewayRules pairs stations on placement,
 * checks their spacing and turns mutual, undamaged pairs into cable links between door cells.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    public static class SpecialInfrastructure
    {
        /// <summary>
        /// Indexed by kind minus RopewayStation, so the entries must stay in the same order as
        /// those three consecutive enum values.
        /// </summary>
        public static readonly BuildingDef[] Definitions =
        {
            new(BuildingKind.RopewayStation, "ロープウェー駅", 3, 2, 2_800_000, 45_000, 0, 6, "建設順に2駅一組。別々の通路を空中で接続します。無料の街内交通で、乗車時間と運行費が必要。1駅だけでは動きません。"),
            new(BuildingKind.InnMutualOffice, "旅館共済組合", 2, 2, 2_000_000, 18_000, 0, 6, "共済料を払い、加入中に発生した火災の復旧費70%・1件300万円までを補填。既に被災した施設には遡って適用しません。"),
            new(BuildingKind.JointProcurementCenter, "共同仕入れセンター", 4, 3, 3_500_000, 35_000, 0, 6, "入口から続く車道に接続。営業中の飲食・買物店を共同仕入れにし、1店舗2%・最大12%の原価軽減。店舗数に応じた運営費も発生。"),
        };

        public static bool IsNew(BuildingKind k) => k is >= BuildingKind.RopewayStation and <= BuildingKind.JointProcurementCenter;

        /// <summary>
        /// Any kind outside the three special ones gives an out-of-range index. The switch's
        /// default branch serves JointProcurementCenter.
        /// </summary>
        public static FacilityDescription Description(BuildingKind k)
        {
            var d = Definitions[(int)k - (int)BuildingKind.RopewayStation];
            string rule = k switch
            {
                BuildingKind.RopewayStation => "地上に2駅を建設し、両駅へ通路や街路を接続。駅間は4〜32区画。相手は保存され、撤去しても他の組へ勝手に付け替わりません。片方の撤去・損傷・接続不足で運休。乗車に約5〜8分、1組月4万円相当と乗車ごとの費用がかかります。",
                BuildingKind.InnMutualOffice => "営業開始時に接続している組合1棟分が有効。共済料は月1.2万円と加入対象施設の取得額の0.05%相当。補填額は発生時に確定し、修繕時には自己負担だけを支払います。緊急対応費・通常修繕・撤去は対象外。建てただけで過去の事故に請求はできません。",
                _ => "1階に設置。対象は接続済みで営業可能な飲食・買物店。宿の厨房や浴場は対象外。車道が認可され、入口道路とつながった車道に隣接することが必要。月1.8万円と参加店1軒6000円相当の運営費を負担。少数店・利用の少ない店だけでは固定費が上回ります。同種を重ねても割引率は増えません。",
            };
            return new(d.name, d.detail + " " + rule, k == BuildingKind.RopewayStation ? "2駅と、それぞれの駅の周囲へ道を接続。" : "玄関へつながる通路と接続。", $"基準建設費{d.cost:#,0}円・月維持費{d.upkeep:#,0}円。営業実績は帳簿の特別設備欄で確認できます。");
        }

        /// <summary>
        /// Runs a breadth-first search over the vehicle graph from the first access cell. It
        /// returns true only if a reachable node on the building's floor touches one of its doors,
        /// and false when there is no access cell or that cell is not in the graph.
        /// </summary>
        public static bool RoadLinked(StudySave s, Building b)
        {
            var g = RoadTransportRules.VehicleGraph(s);
            if (s.access?.cells == null || s.access.cells.Count == 0) return false;
            var a = s.access.cells[0]; var root = new Vector3Int(a.x, 0, a.y);
            if (!g.ContainsKey(root)) return false;
            var q = new Queue<Vector3Int>(); q.Enqueue(root);
            var seen = new HashSet<Vector3Int> { root };
            while (q.Count > 0) foreach (var n in g[q.Dequeue()]) if (seen.Add(n)) q.Enqueue(n);
            return StudyRules.Doors(b, seen.Where(n => n.y == b.floor).Select(n => new Vector2Int(n.x, n.z)).ToHashSet()).Any();
        }

        /// <summary>
        /// Only priced offers in the TeaHouse or Souvenir groups count. Buildings without a
        /// catalogue offer never take part.
        /// </summary>
        public static bool Participant(Building b)
        {
            var o = FacilityCatalogue.Offer(b.kind); return o != null && o.price > 0 && o.group is BuildingKind.TeaHouse or BuildingKind.Souvenir;
        }

        /// <summary>
        /// Pays 70% of the repair cost, capped at 3,000,000. For example, a gross of 2,000,000
        /// gives 1,400,000, while 5,000,000 gives 3,500,000, which is capped to 3,000,000.
        /// </summary>
        public static long Coverage(long gross) => Math.Min(3_000_000L, SpecialFacilities.Money(gross * 0.70m));
        public static long RepairCopay(Building b) => Math.Max(0L, b.fireRepairCost - b.fireInsurance);

        public static void Complete(StudySave s, MonthReport r)
        {
            // Months with no special building and no insurance payout produce no report, which
            // leaves r.infrastructure as it was.
            if (!s.buildings.Any(b => IsNew(b.kind)) && s.monthInsuranceCovered == 0) return;
            var report = new InfrastructureReport { schema = 1, month = r.month, insuranceCovered = s.monthInsuranceCovered };
            r.infrastructure = report;
            // Only connected, undamaged buildings can act as the insurer, the procurement centre
            // or ropeway stations this month.
            var bs = StudyRules.Connected(s).Where(b => !b.fireDamaged).ToArray();
            var t = EconomyTuning.Current(s);
            long Upkeep(long n) => EconomyTuning.Money(JapanEconomy.Scale(n, r.market.wages), t.upkeep);
            // The first qualifying office found is used, so extra offices add neither cover nor
            // premium.
            report.insuranceId = bs.FirstOrDefault(b => b.kind == BuildingKind.InnMutualOffice)?.id ?? 0;
            if (report.insuranceId > 0)
            {
                // The premium base is the acquisition cost of undamaged ground-floor buildings
                // that are either racecourses or priced, non-open-air offers. For example,
                // 40,000,000 eligible adds 20,000 to the fixed 12,000, giving 32,000 before wage
                // and tuning scaling.
                long eligible = s.buildings.Where(b => !b.fireDamaged && b.floor == 0 && (b.kind == BuildingKind.Racecourse || (FacilityCatalogue.Offer(b.kind) is { openAir: false, price: > 0 }))).Sum(b => StudyRules.AcquisitionCost(b));
                report.premium = Upkeep(12_000 + SpecialFacilities.Money(eligible * 0.0005m));
                // Every fire event in this month's report gets an award, but only while an office
                // is active.
                foreach (var e in r.fire?.events ?? new()) report.awards.Add(new InsuranceAward { buildingId = e.buildingId, gross = e.repairCost, covered = Coverage(e.repairCost) });
            }
            var p = bs.FirstOrDefault(b => b.kind == BuildingKind.JointProcurementCenter && RoadLinked(s, b));
            report.procurementId = p?.id ?? 0;
            if (p != null)
            {
                var targets = r.town.facilities.Where(v => v.connected && !v.fireDamaged && v.capacity > 0 && s.buildings.Any(b => b.id == v.buildingId && Participant(b))).ToArray();
                report.participants = targets.Length;
                // Each participant adds 2%, capped at 12% from six shops. With three shops the
                // rate is 6%, so a variable cost of 100,000 saves 6,000.
                decimal rate = Math.Min(0.12m, report.participants * 0.02m);
                report.procurementFee = Upkeep(18_000 + report.participants * 6_000);
                foreach (var v in targets)
                {
                    long saved = SpecialFacilities.Money(v.variableCost * rate);
                    report.savings.Add(new ProcurementSaving { buildingId = v.buildingId, before = v.variableCost, saved = saved });
                    // Saved amounts are subtracted from the facility and town records in place, so
                    // calling Complete twice on the same report discounts twice.
                    v.variableCost -= saved; v.contribution += saved; report.procurementSavings += saved;
                }
                r.town.variableCost -= report.procurementSavings;
            }
            var ids = bs.Select(b => b.id).ToHashSet();
            // A pair only counts when both of its stations are connected and undamaged.
            report.ropewayPairs = RopewayRules.Links(s, null).Count(l => ids.Contains(l.a.id) && ids.Contains(l.b.id));
            report.ropewayRides = r.town.trips?.Sum(trip => trip.ropewayRides) ?? 0;
            // Costs 40,000 per pair plus 50 per ride before scaling. Rides are still recorded but
            // cost nothing when no pair is active.
            report.ropewayCost = report.ropewayPairs > 0 ? Upkeep(report.ropewayPairs * 40_000L + report.ropewayRides * 50L) : 0;
            r.finance.infrastructureOperating = report.Cost;
        }

        /// <summary>
        /// Must run after Complete on the same report. Each award must still match a damaged
        /// building with an unchanged repair cost, otherwise the whole apply throws.
        /// </summary>
        public static void Apply(StudySave s, MonthReport r)
        {
            foreach (var a in r.infrastructure?.awards ?? new())
            {
                // Single throws unless exactly one building has the award's id.
                var b = s.buildings.Single(v => v.id == a.buildingId);
                if (!b.fireDamaged || b.fireRepairCost != a.gross) throw new InvalidOperationException("共済の対象事故が変わっています。");
                b.fireInsurance = a.covered;
            }
        }

        public static void ValidateState(StudySave s)
        {
            // Caps the month's payout between 0 and 1,000,000,000,000.
            if (s.monthInsuranceCovered is < 0 or > 1_000_000_000_000)
                throw new InvalidDataException("共済の月次補填額が不正です。");
            // Stored cover may never exceed what Coverage allows for the recorded repair cost, and
            // it must be zero on buildings that are not fire-damaged.
            foreach (var b in s.buildings)
                if (b.fireInsurance < 0 || b.fireInsurance > Coverage(b.fireRepairCost) || (!b.fireDamaged && b.fireInsurance != 0))
                    throw new InvalidDataException("共済の事故記録が不正です。");
            RopewayRules.Validate(s);
        }

        public static void ValidateReport(MonthReport r)
        {
            var i = r.infrastructure;
            // A missing report or schema 0 is accepted only when no infrastructure operating cost
            // was booked.
            if (i == null || i.schema == 0) { if ((r.finance?.infrastructureOperating ?? 0) != 0) throw new InvalidDataException("特別設備の費用記録がありません。"); return; }
            if (!i.Valid || i.month != r.month || i.savings == null || i.awards == null || new[] { i.premium, i.procurementFee, i.ropewayCost, i.procurementSavings, i.insuranceCovered }.Any(v => v < 0) || i.participants < 0 || i.ropewayPairs < 0 || i.ropewayRides < 0 || r.finance.infrastructureOperating != i.Cost)
                throw new InvalidDataException("特別設備の費用が不正です。");
            // Each saving is recomputed from its before value using the participant-count rate, so
            // the stored participants, savings and total must all agree. Building ids may not
            // repeat.
            if (i.savings.Sum(v => v.saved) != i.procurementSavings || i.savings.Select(v => v.buildingId).Distinct().Count() != i.savings.Count || i.savings.Any(v => v.before < 0 || v.saved < 0 || v.saved > v.before || v.saved != SpecialFacilities.Money(v.before * Math.Min(0.12m, i.participants * 0.02m))))
                throw new InvalidDataException("共同仕入れの記録が一致しません。");
            foreach (var a in i.awards)
            {
                // An award is valid only with an active insurer, the capped amount, and a fire
                // event for the same building with the same gross.
                if (i.insuranceId > 0 && a.covered == Coverage(a.gross) && r.fire?.events.Any(e => e.buildingId == a.buildingId && e.repairCost == a.gross) == true) continue;
                throw new InvalidDataException("共済の事故補填が一致しません。");
            }
        }
    }

    /// <summary>
    /// One active cable between two paired stations, running from the chosen ground-level door
    /// cells of a to those of b.
    /// </summary>
    public sealed class RopewayLink { public Building a, b; public Vector3Int from, to; }

    public static class RopewayRules
    {
        /// <summary>
        /// Pairs a newly placed station with the lowest-id station still unpaired, so stations
        /// placed in order pair first with second, third with fourth, and so on. With no such
        /// station, the new one stays unpaired until the next one arrives.
        /// </summary>
        public static void OnPlaced(StudySave s, Building b)
        {
            if (b.kind != BuildingKind.RopewayStation) return;
            var partner = s.buildings.Where(v => v != b && v.kind == b.kind && v.ropewayPartner == 0).OrderBy(v => v.id).FirstOrDefault();
            if (partner != null) { partner.ropewayPartner = b.id; b.ropewayPartner = partner.id; }
        }

        public static bool CanSite(StudySave s, Building b, out string reason)
        {
            reason = "設置できます。";
            if (b.kind != BuildingKind.RopewayStation) return true;
            // An unplaced station (id 0) is measured against the station OnPlaced would choose. A
            // placed one is measured against its recorded partner.
            var p = b.id != 0 ? s.buildings.FirstOrDefault(v => v.id == b.ropewayPartner) : s.buildings.Where(v => v.kind == b.kind && v.ropewayPartner == 0).OrderBy(v => v.id).FirstOrDefault();
            if (p == null) return true;
            // Uses straight-line distance between cells. For example, (0,0) to (30,12) is about
            // 32.3, which is rejected.
            float d = Vector2Int.Distance(b.Cell, p.Cell);
            if (d < 4 || d > 32) { reason = "相手の駅から4〜32区画の距離に設置してください。"; return false; }
            return true;
        }

        public static List<RopewayLink> Links(StudySave s, HashSet<Vector3Int> nodes = null)
        {
            if (!s.buildings.Any(b => b.kind == BuildingKind.RopewayStation)) return new();
            // When nodes is supplied, the access cells are added to the caller's own set.
            nodes ??= new(s.buildings.Where(b => FloorRules.Walkable(b.kind)).SelectMany(FloorRules.Occupied));
            if (s.access?.cells != null) foreach (var c in s.access.cells) nodes.Add(new(c.x, 0, c.y));
            var cells = nodes.Where(v => v.y == 0).Select(v => new Vector2Int(v.x, v.z)).ToHashSet();
            var links = new List<RopewayLink>();
            // Requiring partner > id handles each pair once, from its lower-id station.
            foreach (var a in s.buildings.Where(b => b.kind == BuildingKind.RopewayStation && !b.fireDamaged && b.ropewayPartner > b.id))
            {
                var b = s.buildings.FirstOrDefault(v => v.id == a.ropewayPartner && v.ropewayPartner == a.id && v.kind == a.kind && !v.fireDamaged);
                if (b == null) continue;
                // Doors are sorted by x, then y, so the same door cell is always chosen for a
                // station.
                var A = StudyRules.Doors(a, cells).OrderBy(v => v.x).ThenBy(v => v.y).ToArray();
                var B = StudyRules.Doors(b, cells).OrderBy(v => v.x).ThenBy(v => v.y).ToArray();
                if (A.Length > 0 && B.Length > 0) links.Add(new() { a = a, b = b, @from = new(A[0].x, 0, A[0].y), to = new(B[0].x, 0, B[0].y) });
            }
            return links;
        }

        /// <summary>
        /// Marks a ground-level step longer than one Manhattan cell, which only a cable link
        /// produces.
        /// </summary>
        public static bool CableHop(Vector3Int a, Vector3Int b) => a.y == 0 && b.y == 0 && Mathf.Abs(a.x - b.x) + Mathf.Abs(a.z - b.z) > 1;
        /// <summary>
        /// Adds one minute per 12 cells, capped at 3. A distance of 30 gives 5 + 2 = 7 minutes, and
        /// 36 or more gives 8.
        /// </summary>
        public static int RideMinutes(Vector3Int a, Vector3Int b) => 5 + Mathf.Min(3, Mathf.FloorToInt(Vector3Int.Distance(a, b) / 12f));

        public static void Validate(StudySave s)
        {
            // Re-checks the placement rules on loaded data: links must be mutual, both stations on
            // floor 0, and 4 to 32 cells apart.
            foreach (var a in s.buildings.Where(b => b.kind == BuildingKind.RopewayStation && b.ropewayPartner != 0))
            {
                var b = s.buildings.FirstOrDefault(v => v.id == a.ropewayPartner);
                if (b == null || b == a || b.kind != a.kind || b.ropewayPartner != a.id || a.floor != 0 || b.floor != 0 || Vector2Int.Distance(a.Cell, b.Cell) < 4 || Vector2Int.Distance(a.Cell, b.Cell) > 32) throw new InvalidDataException("ロープウェーの駅の組が不正です。");
            }
        }
    }
}
