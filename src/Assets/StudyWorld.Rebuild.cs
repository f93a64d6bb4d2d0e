/*
 * Tears down and rebuilds the visible town from the save as a coroutine, passing each stage's
 * message to report and yielding frames so loading stays responsive. It clears old models and
 * registries, then drains the terrain layout routine. After that it builds one storey and exterior
 * per floor, places every building into those storeys while filling the lookup tables other
 * methods use, adds access roads and ropeways, and draws the plot grid. Finally it restores the
 * current floor, selection and camera. Storey and exterior lists are indexed by floor, so they
 * must exist before buildings are placed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace DralaRo
{
    public sealed partial class StudyWorld : MonoBehaviour
    {
        // 保存データから盆地・建物・道・入口道・索道・建設格子を作り直す。段ごとに知らせ、重い所ではフレームを譲る。
        public IEnumerator RebuildRoutine(Action<string> report = null)
        {
            var save = game.Save;
            report?.Invoke("盆地の地形を造成しています…");
            HideConstructionPreview(); LeaveOffice(); ClearActors(); ClearRopewayLines(); ResetTransportRoadModels();
            // Destroy takes effect only at the end of the frame, so children are deactivated first
            // to stop the old town showing or being found meanwhile.
            foreach (Transform child in models) { child.gameObject.SetActive(false); Destroy(child.gameObject); }
            storeys.Clear(); exteriors.Clear(); labels.Clear(); centers.Clear(); facilityVisuals.Clear(); activityRooms.Clear(); outdoorActivities.Clear();
            officeModels.Clear(); walkSurfaces.Clear(); firePresentations.Clear(); operationPlaques.Clear(); closedGates.Clear(); stateMonth = -1;
            var land = Landscape.UpdateLayoutRoutine(save);
            while (land.MoveNext()) yield return land.Current;
            Landscape.SetSeason(save.month);
            Landscape.SurfacePlan = new BridgeSurfacePlan(save, Landscape);
            // paths keeps the reachable cells on floor 0.
            walkGraph = FloorRules.Graph(save, true); entrances = FloorRules.Entrances(save, walkGraph, out var reachable); paths = FloorRules.OnFloor(reachable, 0);
            yield return null;

            for (var floor = 0; floor < StudyRules.Floors; floor++)
            {
                report?.Invoke($"{floor + 1}階の屋根と外壁を組んでいます…");
                // Each storey is raised by floor × FloorHeight, so list index matches floor
                // number.
                var storey = new GameObject($"{floor + 1}階の建物").transform; storey.SetParent(models, false); storey.localPosition = Vector3.up * (floor * StudyRules.FloorHeight);
                var exterior = new GameObject($"{floor + 1}階の連続屋根と外装").AddComponent<InnComplexExterior>(); exterior.transform.SetParent(storey, false);
                exterior.Create(save, game.Font, floor);
                storeys.Add(storey); exteriors.Add(exterior);
                yield return null;
            }

            // Yields after every eighth building, or once 20 ms have passed since the last yield,
            // and then resets the timer. For example, with 20 quick buildings it yields after
            // indices 7 and 15.
            var sliceStart = Time.realtimeSinceStartup;
            for (var i = 0; i < save.buildings.Count; i++)
            {
                var b = save.buildings[i]; var def = StudyRules.Def(b.kind);
                report?.Invoke($"建物と道を建てています… {i + 1} / {save.buildings.Count}");
                // The centre is the footprint midpoint. A 3-wide building at x 5 centres at 6.
                // centers also adds the floor height.
                var center = Position(b.x + (b.W - 1) * .5f, b.z + (b.H - 1) * .5f);
                centers[b.id] = center + Vector3.up * (b.floor * StudyRules.FloorHeight);
                // Stairs are built once on their own floor. Other kinds repeat per storey they
                // span, stopping at the storeys that exist.
                var levels = b.kind == BuildingKind.Stairs ? 1 : b.Storeys;
                for (var level = b.floor; level < b.floor + levels && level < storeys.Count; level++)
                {
                    // Only ground-floor pieces can be bridges: every Bridge, plus Street or
                    // MotorRoad tiles over a water span. A ground MotorRoad is handled by
                    // BuildMotorTile before this is used.
                    var bridge = b.floor == 0 && (b.kind == BuildingKind.Bridge || (b.kind == BuildingKind.Street || b.kind == BuildingKind.MotorRoad) && RoadSurface.WaterSpan(save, b.x, b.z));
                    GameObject model;
                    if (b.kind == BuildingKind.MotorRoad && b.floor == 0) model = BuildMotorTile(b, storeys[0], false);
                    else
                    {
                        model = bridge ? TownArt.Bridge(Landscape.NaturalHeight(center.x, center.z), b.kind == BuildingKind.Street ? RoadSurface.Openings(save, b.x, b.z) : null, RoadSurface.BridgeContinuations(save, b, true))
                            : b.kind == BuildingKind.Street ? TownArt.Street(save, b) : b.kind == BuildingKind.Path ? PathDeck() : Model(b, level);
                        model.name = def.name + " #" + b.id;
                        model.transform.SetParent(storeys[level], false);
                        // Natural-ground kinds on floor 0 sit .13 above the terrain, while
                        // everything else uses the grid centre.
                        model.transform.localPosition = b.floor == 0 && TownAmenities.NaturalGround(b.kind) ? new Vector3(center.x, Landscape.Height(center.x, center.z) + .13f, center.z) : center;
                        model.transform.localRotation = Quaternion.Euler(0, b.kind == BuildingKind.Street || b.kind == BuildingKind.Path ? 0 : b.QuarterTurns * 90, 0);
                        if (bridge) walkSurfaces.Add(RoadSurface.ConformBridge(model, Landscape));
                        else if (b.kind == BuildingKind.Street && b.floor == 0) walkSurfaces.Add(RoadSurface.Conform(model, Landscape));
                    }
                    // Only the base level registers, so a multi-storey building is recorded once,
                    // using its bottom model.
                    if (level != b.floor) continue;
                    RegisterLegacyAccess(b, model);
                    RegisterFireDamageModel(b, model);
                    var visual = model.GetComponent<FacilityVisual>(); if (visual != null) facilityVisuals[b.id] = visual;
                    foreach (var room in model.GetComponentsInChildren<InnInteriorRoot>())
                    {
                        var walk = room.gameObject.AddComponent<InnRoomWalk>(); walk.Bake(room.width, room.depth);
                        // Every room gets its walk baked, but only the first room with points is
                        // kept for the building.
                        if (walk.points.Length > 0 && !activityRooms.ContainsKey(b.id)) activityRooms[b.id] = walk;
                    }
                    var points = model.GetComponentsInChildren<InnActivityPoint>(); if (points.Length > 0) outdoorActivities[b.id] = points;
                    if (AdministrationRules.CanOpenComputer(b.kind)) officeModels[b.id] = model.transform;
                    // Name labels are made only for kinds with an entrance, and only when a font
                    // is loaded.
                    if (EntrancePlacement.HasEntrance(b.kind) && game.Font != null) labels.Add((Label(b), b, b.floor));
                }
                if (i % 8 == 7 || Time.realtimeSinceStartup - sliceStart >= .02f) { yield return null; sliceStart = Time.realtimeSinceStartup; }
            }

            report?.Invoke("温泉街への入口道と索道を整えています…");
            yield return null;
            BuildAccess();
            BuildRopewayLines();

            report?.Invoke("建設区画の格子を引いています…");
            yield return null;
            // Each inside cell adds its four edges with the lower corner first, so an edge shared
            // by two cells is the same tuple and the set keeps it once. For example, cells (0,0)
            // and (1,0) give 7 edges, not 8.
            var edges = new HashSet<(Vector2Int a, Vector2Int b)>();
            for (var z = StudyRules.MinZ; z < StudyRules.MinZ + StudyRules.Height; z++)
                for (var x = StudyRules.MinX; x < StudyRules.MinX + StudyRules.Width; x++)
                    if (StudyRules.Inside(x, z))
                    {
                        edges.Add((new Vector2Int(x, z), new Vector2Int(x + 1, z))); edges.Add((new Vector2Int(x, z + 1), new Vector2Int(x + 1, z + 1)));
                        edges.Add((new Vector2Int(x, z), new Vector2Int(x, z + 1))); edges.Add((new Vector2Int(x + 1, z), new Vector2Int(x + 1, z + 1)));
                    }
            plotGuides = new GameObject("建設区画の格子").transform; plotGuides.SetParent(models, false);
            // Both guide grids are drawn from the same edge set, one for the ground and one for
            // upper floors.
            groundGuides = PlotGrid(true, edges); upperGuides = PlotGrid(false, edges);

            report?.Invoke("街の眺めを整えています…");
            // The floor is clamped to the rebuilt storeys before its exterior is chosen, and the
            // later calls depend on that choice.
            CurrentFloor = Mathf.Clamp(CurrentFloor, 0, storeys.Count - 1); Complex = exteriors[CurrentFloor];
            ApplyInterior(); Select(game.Selected); RefreshFacilityStates(true); RefreshFireDamage(); CameraPose();
        }

        // 施設の名札。位置と大きさは PositionLabels が視点に合わせて決める。
        Transform Label(Building b)
        {
            // The label is sized to the footprint width plus 2 and starts hidden. It is auto-sized
            // and never wraps.
            var label = new GameObject(StudyRules.Def(b.kind).name + "の名札 #" + b.id).AddComponent<TextMeshPro>();
            label.transform.SetParent(models, false);
            label.font = game.Font; label.fontSharedMaterial = FacilityLabelInk; label.text = StudyRules.Def(b.kind).name;
            label.enableAutoSizing = true; label.alignment = TextAlignmentOptions.Center; label.textWrappingMode = TextWrappingModes.NoWrap;
            label.color = new Color(1, .97f, .81f); label.rectTransform.sizeDelta = new Vector2(b.W * StudyRules.CellSize + 2, 2);
            label.gameObject.SetActive(false);
            return label.transform;
        }

        // 館内の通路は板張りの床だけ。屋根と壁は階ごとの連続外装がかける。
        static GameObject PathDeck()
        {
            var deck = new GameObject("通路");
            // A 2.28-square deck with seven thin joints .29 apart, from -3 to 3.
            MountainInn.InnArt.Box(deck.transform, "木の通路", Vector3.zero, new Vector3(2.28f, .16f, 2.28f), "RyokanDeck", new Color(.58f, .4f, .24f));
            for (var i = -3; i <= 3; i++) MountainInn.InnArt.Box(deck.transform, "通路の板目", new Vector3(i * .29f, .085f, 0), new Vector3(.015f, .012f, 2.25f), "RyokanJoint", new Color(.3f, .33f, .29f));
            return deck;
        }
    }
}
