/*
 * Plans a straight run of routes or fences between two cells by snapping the drag to one axis,
 * pricing and checking each cell, and marking cells that already hold a matching route as kept at
 * no cost. For route kinds, each placeable cell is also written into a preview copy of the save,
 * while placement checks still read the real save. Whole-plan limits on motor roads and cash are
 * applied after the per-cell pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DralaRo {
public sealed class LinearConstructionPlan {
    public BuildingKind kind;
    public int floor;
    public bool rotated;
    public bool valid;
    public long cost;
    public string reason;
    public StudySave previewSave;
    public readonly List<Vector2Int> cells = new List<Vector2Int>();
    public readonly List<bool> allowed = new List<bool>();
    public readonly List<bool> retained = new List<bool>();
    public int ChangedCount { get; private set; }
    public static bool Route(BuildingKind kind) {
        return kind == BuildingKind.Street || kind == BuildingKind.MotorRoad || kind == BuildingKind.Path;
    }
    static bool KeepExisting(StudySave save, BuildingKind kind, Vector2Int cell, int floor) {
        // On a reserved ground-floor town access cell, Street and MotorRoad count as kept whatever
        // stands there, but Path does not.
        if (!Route(kind)) return false; if (floor == 0 && TownAccess.Reserved(save, cell.x, cell.y)) return kind == BuildingKind.Street || kind == BuildingKind.MotorRoad;
        // A Street also keeps an existing MotorRoad or Bridge, so dragging streets over them
        // leaves them unchanged.
        var b = StudyRules.At(save, cell.x, cell.y, floor); return b != null && (b.kind == kind || (kind == BuildingKind.Street && (b.kind == BuildingKind.MotorRoad || b.kind == BuildingKind.Bridge)));
    }
    public static bool Supports(BuildingKind kind) {
        return Route(kind) || kind == BuildingKind.BambooFence || kind == BuildingKind.StoneWall || kind == BuildingKind.RiversideRail || kind == BuildingKind.Hedge;
    }
    public static LinearConstructionPlan Create(StudySave save, BuildingKind kind, Vector2Int start, Vector2Int end, int floor, bool singleRotated) {
        var plan = new LinearConstructionPlan { kind = kind, floor = floor, rotated = singleRotated };
        if (!Supports(kind) || !StudyRules.Inside(start.x, start.y) || !StudyRules.Inside(end.x, end.y)) { plan.reason = "盆地の中で道や柵を並べてください。"; return plan; }
        int dx = end.x - start.x, dz = end.y - start.y;
        // The longer axis wins, and a tie uses singleRotated: from (0,0) to (3,2), dx=3 beats
        // dz=2, so there are 4 cells, (0,0) to (3,0).
        bool alongZ = Mathf.Abs(dz) > Mathf.Abs(dx) || Mathf.Abs(dz) == Mathf.Abs(dx) && singleRotated;
        int count = Mathf.Abs(alongZ ? dz : dx) + 1;
        // A single cell keeps the caller's rotation; a longer run is rotated only when it runs
        // along z.
        if (count > 1) plan.rotated = alongZ;
        Vector2Int step = alongZ ? new Vector2Int(0, Math.Sign(dz)) : new Vector2Int(Math.Sign(dx), 0);
        plan.previewSave = Route(kind) ? save.ConstructionPreviewCopy() : save;
        long unit = JapanEconomy.ConstructionCost(save, kind, floor); plan.valid = true;
        for (int i = 0; i < count; i++) {
            var c = start + step * i; plan.cells.Add(c);
            bool keep = KeepExisting(save, kind, c, floor);
            plan.retained.Add(keep);
            if (keep) { plan.allowed.Add(true); continue; }
            // A checked add, so a total too large for a long throws instead of wrapping.
            plan.cost = checked(plan.cost + unit);
            plan.ChangedCount++;
            bool ok = StudyRules.CanPlace(save, kind, c.x, c.y, plan.rotated, out string miss, floor, false);
            plan.allowed.Add(ok);
            if (ok && Route(kind)) {
                var existing = StudyRules.At(plan.previewSave, c.x, c.y, floor); if (existing != null) plan.previewSave.buildings.Remove(existing);
                // Replacing reuses the old id; otherwise the id is nextBuilding plus the run
                // index.
                plan.previewSave.buildings.Add(new Building { id = existing?.id ?? save.nextBuilding + i, kind = kind, x = c.x, z = c.y, floor = floor, rotated = plan.rotated });
            }
            // Only the first failing cell's message is kept as the reason.
            if (!ok) { plan.valid = false; if (plan.reason == null) plan.reason = miss; }
        }
        // Whole-plan failures mark every cell not allowed and overwrite any per-cell reason.
        if (kind == BuildingKind.MotorRoad && !RoadTransportRules.CanBuild(save)) { plan.valid = false; plan.reason = RoadTransportRules.Requirement(save); for (int i = 0; i < count; i++) plan.allowed[i] = false; }
        // This runs last, so a cash shortfall's message wins over the motor road one.
        if (save.cash < plan.cost) { plan.valid = false; plan.reason = "合計の建設資金が足りません。"; for (int i = 0; i < count; i++) plan.allowed[i] = false; }
        return plan;
    }
    /// <summary>
    /// Shows changed count, unit word, total cost, and the kept count when any cells were kept,
    /// then a status line with the reason when invalid.
    /// </summary>
    public string Caption => ChangedCount + (Route(kind) ? "区画" : "個") + " / 合計 " + StudyRules.Money(cost) + (cells.Count > ChangedCount ? "（既設 " + (cells.Count - ChangedCount) + "）" : "") + "\n" + (valid ? ChangedCount == 0 ? "すべて敷設済みです。" : "離して建設・右クリックで取消" : "設置不可：" + reason);
}
}
