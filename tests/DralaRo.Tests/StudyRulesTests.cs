/*
 * Calls the town's rules, storage, campaign and catalogue code directly on a StudySave, with no
 * scene running. Every test starts from StudySave.New(7), so the coordinates used throughout, such
 * as the cross path's end at (10,4) and the genkan path at (5,0), refer to the same starter
 * layout. Placement and removal return a reason string, Forecast builds a MonthReport, Apply
 * settles that report once, and Validate or InvalidDataException messages mark a save as refused.
 */
using System;
using System.IO;
using System.Linq;
using DralaRo;
using UnityEngine;
using Xunit;

namespace DralaRo.Tests
{
    // DralaRo's rules through the entry points StudyGame calls them by: placing and removing, a month, saving, campaigns, the catalogue.
    public sealed class StudyRulesTests
    {
        /// <summary>
        /// The same argument in every test keeps the starter layout, and so every coordinate below,
        /// fixed.
        /// </summary>
        static StudySave NewTown() => StudySave.New(7);
        static Building Last(StudySave s) => s.buildings.Last();

        [Fact]
        public void PlaceARoomJoinedToThePathAndRefuseOverlapsAndUnjoinedStairs()
        {
            // Cash is captured before placing so the drop can be compared with the room's recorded
            // investment.
            StudySave s = NewTown(); long cash = s.cash;
            // Beside the end of the starter inn's cross path (10,4).
            Assert.True(StudyRules.Place(s, BuildingKind.Room, 11, 4, false, out string reason), reason);
            Assert.Equal("1階に和室を建設しました。", reason);
            Building room = Last(s);
            Assert.Equal(cash - room.investment, s.cash);
            Assert.Contains(room, StudyRules.Connected(s));
            // In these Vector3Int values, y is the floor and x and z are the grid cell, so
            // (10,0,4) is the ground-floor path cell the room opens onto.
            Assert.True(FloorRules.TryEntrance(s, room, out Vector3Int door));
            Assert.Equal(new Vector3Int(10, 0, 4), door);
            Assert.Contains(door, FloorRules.Reachable(s));
            Assert.Equal(new Vector3Int(10, 0, 4), FloorRules.Entrances(s)[room.id]);

            // (12,5) falls inside the room just placed at (11,4), so the room covers more than one
            // cell.
            Assert.False(StudyRules.Place(s, BuildingKind.Room, 12, 5, false, out reason));
            Assert.Equal("ほかの施設と重なっています。", reason);
            // Stairs climb from their lower approach, which must be on the walk from the genkan.
            Assert.False(StudyRules.Place(s, BuildingKind.Stairs, -12, 12, false, out reason));
            Assert.Equal("下側の上がり口を、玄関につながる通路へ接続してください。", reason);
            // The trailing argument is the floor; a room on floor 3 at (5,0) is refused.
            Assert.False(StudyRules.Place(s, BuildingKind.Room, 5, 0, false, out reason, 3));

            // A room far from any path is built, but stands outside the connected inn.
            Assert.True(StudyRules.Place(s, BuildingKind.Room, -12, 12, false, out reason), reason);
            Building lone = Last(s);
            Assert.DoesNotContain(lone, StudyRules.Connected(s));
            Assert.False(FloorRules.TryEntrance(s, lone, out _));
            // The forecast counts the lone room as disconnected, and the count drops to 0 once the
            // path reaches it.
            Assert.Equal(1, StudyRules.Forecast(s).disconnected);
            // A path from the cross path's end to the room joins it.
            for (int z = 5; z <= 12; z++) Assert.True(StudyRules.Place(s, BuildingKind.Path, 10, z, false, out reason), reason);
            // The row at z=12 runs from x=9 down to x=-10, stopping beside the room at x=-12; the
            // x in the message shows which cell failed.
            for (int x = -10; x <= 9; x++) Assert.True(StudyRules.Place(s, BuildingKind.Path, x, 12, false, out reason), $"{x}: {reason}");
            Assert.Contains(lone, StudyRules.Connected(s));
            Assert.Equal(0, StudyRules.Forecast(s).disconnected);
        }

        [Fact]
        public void StairsLiftTheWalkToTheUpperFloorAndItsSupportCannotBeRemoved()
        {
            StudySave s = NewTown();
            // The vertical path (5,0..8) ends at (5,8): stairs at (5,9)-(5,10) climb toward +z.
            Assert.True(StudyRules.Place(s, BuildingKind.Stairs, 5, 9, false, out string reason), reason);
            Building stairs = Last(s);
            // The lower approach is the path end at (5,0,8), and the upper approach is one floor
            // up at (5,1,11), just past the stairs' far cell.
            Assert.Equal(new[] { new Vector3Int(5, 0, 8), new Vector3Int(5, 1, 11) }, FloorRules.StairApproaches(stairs));
            Assert.True(StudyRules.Place(s, BuildingKind.Room, 4, 11, false, out reason), reason);
            // Floor-1 path cells are placed over the ground-floor room at (4,11) and at (5,11),
            // which is the stairs' upper approach.
            Assert.True(StudyRules.Place(s, BuildingKind.Path, 4, 11, false, out reason, 1), reason);
            Assert.True(StudyRules.Place(s, BuildingKind.Path, 5, 11, false, out reason, 1), reason);
            Assert.Contains(new Vector3Int(4, 1, 11), FloorRules.Reachable(s));
            // The third step of the route from the lower approach is the upper approach, so the
            // walk to (4,1,11) passes through the stairs.
            Assert.Equal(new Vector3Int(5, 1, 11), FloorRules.Route(FloorRules.Graph(s), new Vector3Int(5, 0, 8), new Vector3Int(4, 1, 11))[2]);
        }

        [Fact]
        public void RemoveRefundsAThirdAndKeepsTheGenkanAndWhatHoldsAnUpperFloor()
        {
            StudySave s = NewTown();
            Assert.True(StudyRules.Place(s, BuildingKind.Room, 11, 4, false, out string reason), reason);
            Building room = Last(s); long cash = s.cash;
            // A floor-1 path over the room makes the room a support, so the room can only be
            // removed after the path above it.
            Assert.True(StudyRules.Place(s, BuildingKind.Path, 11, 4, false, out reason, 1), reason);
            Building upper = Last(s);
            Assert.False(StudyRules.CanRemove(s, room.id, out reason));
            Assert.Equal("上階を支えています。上の施設を先に撤去してください。", reason);
            Assert.True(StudyRules.Remove(s, upper.id, out reason), reason);
            // Cash is taken again after removing the upper path so that only the room's refund is
            // measured.
            cash = s.cash;
            Assert.True(StudyRules.Remove(s, room.id, out reason), reason);
            Assert.Equal("撤去し、建設時の費用の3分の1を回収しました。", reason);
            // The refund is a third of the investment, using integer division.
            Assert.Equal(cash + room.investment / 3, s.cash);
            Assert.DoesNotContain(room, s.buildings);

            Building genkan = s.buildings.First(b => b.kind == BuildingKind.Path && b.x == 5 && b.z == 0);
            Assert.False(StudyRules.Remove(s, genkan.id, out reason));
            Assert.Equal("玄関の通路は撤去できません。", reason);
            // An id that matches no building is refused.
            Assert.False(StudyRules.CanRemove(s, -1, out reason));
        }

        [Fact]
        public void ForecastThenApplySettlesOneMonth()
        {
            StudySave s = NewTown(); long cash = s.cash;
            MonthReport r = StudyRules.Forecast(s);
            Assert.True(r.beds > 0 && r.nights > 0, r.diagnosis);
            Assert.Equal(0, r.disconnected);
            StudyRules.Apply(s, r);
            Assert.Equal(1, s.month);
            // Cash changes by exactly the report's SettlementCashChange, and the report object
            // itself becomes the only history entry.
            Assert.Equal(cash + r.SettlementCashChange, s.cash);
            Assert.Same(r, Assert.Single(s.history));
            Assert.Equal(r.reputation, s.reputation);
            Assert.Equal(r.nights, s.totalNights);
            // Applying the same report a second time throws, so a report settles only one month.
            Assert.Throws<InvalidOperationException>(() => StudyRules.Apply(s, r));
            StudyRules.Validate(s);
        }

        [Fact]
        public void SaveThenLoadPassesValidateAndATamperedSaveIsRefused()
        {
            Town.UseData();
            StudySave s = NewTown();
            Assert.True(StudyRules.Place(s, BuildingKind.Room, 11, 4, false, out string reason), reason);
            StudyRules.Apply(s, StudyRules.Forecast(s));
            // Saving twice leaves a replaced save behind, which the backup checks at the end of
            // the test rely on.
            StudyStorage.Save(s); StudyStorage.Save(s);
            StudySave loaded = StudyStorage.Load();
            Assert.Equal(s.townId, loaded.townId);
            Assert.Equal(1, loaded.month);
            Assert.Equal(s.cash, loaded.cash);
            Assert.Equal(s.buildings.Count, loaded.buildings.Count);
            Assert.Single(loaded.history);
            Assert.Equal(s.terrain.heights, loaded.terrain.heights);

            string json = File.ReadAllText(StudyStorage.FileName);
            // Changing the month on disk makes Load refuse the file. The replacement depends on
            // the exact text "month": 1, in the saved JSON; if that text is absent, nothing
            // changes and the assertion fails.
            File.WriteAllText(StudyStorage.FileName, json.Replace("\"month\": 1,", "\"month\": 99,"));
            Assert.Equal("保存データの形式が異なります。", Assert.Throws<InvalidDataException>(() => StudyStorage.Load()).Message);
            StudySave twin = JsonUtility.FromJson<StudySave>(json);
            // Two buildings sharing an id are refused by Validate.
            twin.buildings[1].id = twin.buildings[0].id;
            Assert.Equal("施設の情報が不正です。", Assert.Throws<InvalidDataException>(() => StudyRules.Validate(twin)).Message);
            // The save it replaced is kept as a backup and restores.
            Assert.True(StudyStorage.BackupAvailable);
            // The backup holds the month-1 save, and restoring it leaves a loadable save with the
            // same cash.
            Assert.Equal(1, StudyStorage.RestoreBackup().month);
            Assert.Equal(s.cash, StudyStorage.Load().cash);
        }

        [Fact]
        public void ACampaignPlanValidatesAndIsPaidAndRecordedForItsMonth()
        {
            StudySave s = NewTown();
            // A one-month online campaign starting at month 0, so it is active in the month being
            // forecast.
            s.campaign = new CampaignPlan { schema = 1, media = CampaignMedia.Online, budget = 300000, purpose = CampaignPurpose.HotSpring, target = GuestTarget.Everyone, startMonth = 0, months = 1, scale = 1 };
            CampaignRules.Validate(s);
            Assert.True(CampaignRules.Active(s));
            Assert.True(CampaignRules.DemandMultiplier(s) > 1);
            MonthReport r = StudyRules.Forecast(s);
            Assert.True(r.campaign.Valid);
            Assert.Equal(300000, r.campaign.AdvertisingCost);
            // The whole 300000 budget is charged as advertising cost, and the forecast's demand is
            // recorded as the campaign's expected demand.
            Assert.Equal(r.demand, r.campaign.expectedDemand);
            StudyRules.Apply(s, r);
            // Validate runs on a clone after the month is settled, so the campaign recorded for
            // that month must still pass.
            StudyRules.Validate(StudyRules.Clone(s));

            s.campaign = new CampaignPlan { schema = 1, media = CampaignMedia.None, budget = 300000, months = 1, scale = 1, startMonth = 1 };
            // A plan with no media is refused with this message, even though its budget and length
            // are the same as the valid plan above.
            Assert.Equal("広告媒体・予算・契約期間が不正です。", Assert.Throws<InvalidDataException>(() => CampaignRules.Validate(s)).Message);
        }

        [Fact]
        public void TheCatalogueSortsEveryBuildableKindIntoAreasAndSearchFindsIt()
        {
            // Every kind in StudyDemo.Buildings must be offered by the catalogue.
            Assert.All(StudyDemo.Buildings, k => Assert.True(ConstructionCatalogue.IsOffered(k), k + " cannot be chosen"));
            Assert.Equal(new[] { ConstructionSection.InnRooms, ConstructionSection.InnService, ConstructionSection.InnWork, ConstructionSection.InnRoutes, ConstructionSection.InnGarden },
                ConstructionCatalogue.Sections(ConstructionArea.Inn));
            Assert.Equal(ConstructionArea.Town, ConstructionCatalogue.SectionArea(ConstructionSection.TownStay));
            Assert.Equal("旅館の増改築", ConstructionCatalogue.AreaName(ConstructionArea.Inn));
            Assert.Equal("温泉街の整備", ConstructionCatalogue.AreaName(ConstructionArea.Town));
            Assert.Equal(ConstructionSection.TownTransport, ConstructionCatalogue.PrimarySection(BuildingKind.Bridge));
            // A section of -1 lets the area alone decide: Bridge matches Town but not Inn, and
            // with area All it matches its transport section.
            Assert.True(ConstructionCatalogue.Matches(BuildingKind.Bridge, ConstructionArea.Town, -1));
            Assert.False(ConstructionCatalogue.Matches(BuildingKind.Bridge, ConstructionArea.Inn, -1));
            Assert.True(ConstructionCatalogue.Matches(BuildingKind.Bridge, ConstructionArea.All, (int)ConstructionSection.TownTransport));
            // The catalogue's search runs over name, detail and these terms.
            Assert.Equal(new[] { BuildingKind.OpenBath, BuildingKind.OpenAirBathRoom, BuildingKind.DetachedBathRoom }.OrderBy(k => k),
                ConstructionCatalogue.OfferedDefinitions.Where(d => ConstructionCatalogue.SearchTerms(d.kind).Contains("ろてんぶろ")).Select(d => d.kind).OrderBy(k => k));
        }
    }
}
