using System.IO;
using System.Linq;
using DralaRo;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static DralaRo.Tests.Town;

namespace DralaRo.Tests
{
    // Building in the town as a player does it: the catalogue, a click (or a drag) on a ground cell through the camera, the
    // selection card, the footer's rate sheet and upper-floor check, and the view bar.
    public sealed class ConstructionTests
    {
        /// <summary>
        /// Floor 0 is the ground floor. The lookup finds a building by any cell it covers, not just
        /// its origin: At(8, 8) returns the kitchen placed at (8, 7) with H 2.
        /// </summary>
        static Building At(int x, int z, int floor = 0) => StudyRules.At(Game.Save, x, z, floor);

        [Fact]
        public void CatalogueChoosesAFacilityThatIsRotatedPlacedDraggedAndCancelled()
        {
            Player p = NewTown(false);
            // Read before the catalogue opens, so the refused placement can be shown to cost
            // nothing and add no building.
            long cash = Game.Save.cash; int count = Game.Save.buildings.Count;
            p.Key("B"); p.Seconds(.25f);
            Assert.Contains("温泉街の施設案内", p.Show());
            Click(p, "CatalogueAreaTown");
            Assert.Contains("[CatalogueItem15] 甘味処", p.Show());
            Click(p, "CatalogueAreaInn"); Click(p, "CatalogueItem2");   // 上級和室: the full edition's
            Assert.Contains("[PlaceFacility] 製品版で建設できます", p.Show());
            // The full-edition item's button only shows its notice, so the click leaves Game.Tool
            // null. Choosing the kitchen next is what sets a tool.
            Click(p, "PlaceFacility");
            Assert.Null(Game.Tool);
            Click(p, "CatalogueItem4"); Click(p, "PlaceFacility");
            Assert.Equal(BuildingKind.Kitchen, Game.Tool);
            Assert.Contains("厨房：空き区画をクリック。Rで回転、Escで解除。", p.Show());
            p.Key("R"); p.Seconds(.1f);
            Assert.True(Game.Rotated);

            // The placement is refused here, and cash and count still equal the values read at the
            // start.
            PickCell(p, 3, 2);   // the starter inn's room
            Assert.Contains("ほかの施設と重なっています。", p.Show());
            Assert.Equal((cash, count), (Game.Save.cash, Game.Save.buildings.Count));

            PickCell(p, 8, 7);
            Assert.Contains("1階に厨房を建設しました。", p.Show());
            Building kitchen = At(8, 8);
            Assert.Equal((BuildingKind.Kitchen, 8, 7, 1, 2), (kitchen.kind, kitchen.x, kitchen.z, kitchen.W, kitchen.H));
            // The cash falls by exactly the building's investment. The reload on the next line
            // shows the new building is already in the stored save.
            Assert.Equal(cash - kitchen.investment, Game.Save.cash);
            Assert.Contains(StudyStorage.Load().buildings, b => b.id == kitchen.id);
            p.Key("Escape"); p.Seconds(.25f);
            Assert.Null(Game.Tool);
            Assert.Contains("建設を解除しました。", p.Show());

            // A path is dragged: pressed on (5,9), let go on (5,12).
            Choose(p, "CatalogueItem0");
            // The same drag runs twice. The first lays path on z 9 to 12 (Range(9, 4) gives 9, 10,
            // 11, 12). The second covers cells that are already laid and must bring the no-cost
            // notice.
            for (int i = 0; i < 2; i++)
            {
                p.Aim(StudyWorld.Position(5, 9)); p.Frames(2); p.Press("left"); p.Aim(StudyWorld.Position(5, 12)); p.Seconds(.5f);
            }
            Assert.All(Enumerable.Range(9, 4), z => Assert.Equal(BuildingKind.Path, At(5, z).kind));
            Assert.Contains("この範囲はすでに敷設済みです。費用はかかりません。", p.Show());
        }

        [Fact]
        public void SelectedFacilityShowsItsHelpAndIsRemovedThenTheRemovalUndone()
        {
            Player p = NewTown(false);
            // Read before selecting, so the refund and the undo can both be measured from this
            // cash.
            Building room = At(3, 2); long cash = Game.Save.cash;
            PickCell(p, 3, 2);
            Assert.Equal(room.id, Game.Selected);
            string card = p.Show();
            Assert.Contains("この施設", card); Assert.Contains("現在：接続済", card); Assert.Contains("1階　和室", card);
            Assert.Contains("[Remove] 撤去", card);

            Click(p, "FacilityHelp");
            Assert.Contains("和室　効果・使い方", p.Show());
            Click(p, "CloseFacilityHelp");

            Click(p, "Remove");
            Assert.Contains("施設を撤去しますか", p.Show());
            Click(p, "ConfirmDemolition");
            Assert.Contains("撤去し、建設時の費用の3分の1を回収しました。", p.Show());
            Assert.Null(At(3, 2));
            // The refund is a third of the acquisition cost, using integer division. For example,
            // a cost of 1000 gives back 333.
            Assert.Equal(cash + StudyRules.AcquisitionCost(room) / 3, Game.Save.cash);
            Assert.DoesNotContain(StudyStorage.Load().buildings, b => b.id == room.id);

            Click(p, "UndoConstruction");
            Assert.Contains("和室の撤去を取り消しました。資金も戻しています。", p.Show());
            // The undo brings back the same id, not a new building, and restores the cash to the
            // exact amount before removal.
            Assert.Equal((room.id, cash), (At(3, 2).id, Game.Save.cash));
            Assert.Contains(StudyStorage.Load().buildings, b => b.id == room.id);
            // Show writes one control per line, so the trailing newline pins the button's label to
            // exactly this text with nothing appended.
            Assert.Contains("[UndoConstruction] 建設を戻す\n", p.Show());
        }

        [Fact]
        public void FireDamagedFacilityIsRepairedFromItsCardAndADamagedOneRemovedForNothing()
        {
            // No fire breaks out on cue: the town is saved after month 1 with its tea house and public bath burnt.
            string data = UseData();
            StudySave s = StudySave.New(7);
            DifficultyPresets.Configure(s, EconomyDifficulty.Relaxed); StoryRules.StartNew(s);
            s.month = 1;
            foreach (Building b in s.buildings.Where(b => b.kind is BuildingKind.TeaHouse or BuildingKind.PublicBath))
            { b.fireDamaged = true; b.fireMonth = 0; b.fireRepairCost = TownFireRules.RepairQuote(b); }
            StudyStorage.Save(s);
            // Single throws unless the new save holds exactly one tea house and one public bath,
            // so both lookups depend on the starting town's layout.
            Building tea = s.buildings.Single(b => b.kind == BuildingKind.TeaHouse), bath = s.buildings.Single(b => b.kind == BuildingKind.PublicBath);

            Player p = Boot(data);
            Click(p, "Continue"); Click(p, "SaveRecordAction");
            Planning(p, "the saved town");
            // Read after the saved town is loaded, so the repair cost is measured from the loaded
            // cash.
            long cash = Game.Save.cash;
            PickCell(p, tea.x, tea.z);
            Assert.Contains("現在：火災休業中・修繕が必要", p.Show());
            Click(p, "RepairFire");
            Assert.Contains("甘味処を修繕しました。次の営業から利用できます。", p.Show());
            Assert.Equal(cash - tea.fireRepairCost, Game.Save.cash);
            Assert.False(StudyStorage.Load().buildings.Single(b => b.id == tea.id).fireDamaged);
            Assert.Contains("現在：接続済", p.Show());

            PickCell(p, bath.x, bath.z);
            Click(p, "Remove"); Click(p, "ConfirmDemolition");
            Assert.Contains("被災した建物を撤去しました。回収できる資材はありません。", p.Show());
            // The cash is still only the repair cost below the loaded amount, so removing the
            // damaged bath refunded nothing.
            Assert.Equal(cash - tea.fireRepairCost, Game.Save.cash);
        }

        [Fact]
        public void CameraFollowsTheViewBarTheKeysAndTheWheel()
        {
            Player p = NewTown(false);
            Camera cam = Camera.main;
            Click(p, "Overview");
            Assert.True(cam.orthographicSize > 20);
            Click(p, "HomeView");
            Assert.Equal(20, cam.orthographicSize);
            p.Aim(StudyWorld.Position(5, 4)); p.Frames(2); p.Scroll(1); p.Frames(2);
            Assert.True(cam.orthographicSize < 20);
            // Position and forward are taken right after H, so the W and Q checks below are
            // measured from this view.
            p.Key("H"); p.Frames(2);
            Vector3 position = cam.transform.position, forward = cam.transform.forward;
            p.Key("W"); p.Frames(2);
            Assert.True(cam.transform.position.z > position.z);
            p.Key("Q"); p.Frames(2);
            // Both directions are projected onto the ground plane, so only the turn counts and not
            // the camera's pitch. The 45 degrees is allowed one degree either way.
            Assert.Equal(45, Vector3.Angle(Vector3.ProjectOnPlane(forward, Vector3.up), Vector3.ProjectOnPlane(cam.transform.forward, Vector3.up)), 1);
            p.Key("PageDown"); p.Frames(2);
            Assert.True(cam.orthographicSize > 20);
            p.Key("Home"); p.Frames(2);
            Assert.True(cam.orthographicSize > 30);

            bool interior = Game.World.Interior;
            p.Key("F"); p.Frames(2);
            Assert.NotEqual(interior, Game.World.Interior);
            float y = cam.transform.position.y;
            // Digit3 picks floor index 2 (floors count from 0, as Floor0 shows). The camera must
            // rise by two FloorHeight above the height read after F, checked to two decimals.
            p.Key("Digit3"); p.Frames(2);
            Assert.Equal((2, true), (Game.World.CurrentFloor, Game.World.Interior));
            Assert.Equal(y + 2 * StudyRules.FloorHeight, cam.transform.position.y, 2);
            Click(p, "Floor0");
            Assert.Equal(0, Game.World.CurrentFloor);
        }

        [Fact]
        public void FooterShowsTheRateSheetAndTracesAnUpperRoomUntilStairsJoinIt()
        {
            Player p = NewTown(false);
            Click(p, "RateSheet");
            string sheet = p.Show();
            Assert.Contains("宿の料金表", sheet); Assert.Contains("素泊まり　・　1人1泊", sheet); Assert.Contains("朝食", sheet);
            Click(p, "RateBack");
            // A fresh town has no unjoined upper room, so the footer shows no UpperConnections
            // control.
            Assert.DoesNotContain("[UpperConnections]", p.Show());

            // A room upstairs on the staff room, with no stairs to it.
            Click(p, "Floor1"); Choose(p, "CatalogueItem1"); PickCell(p, 8, 5, 1); p.Key("Escape"); p.Seconds(.25f);
            Building room = At(8, 5, 1);
            // The count is 1 because the room just placed on floor 1 has no stairs reaching it.
            Assert.Contains("[UpperConnections] 上階の未接続　1件", p.Show());
            Click(p, "UpperConnections");
            Assert.Contains("2階　和室　｜　この階に届く階段・昇降口を確認", p.Show());
            GameObject trace = GameObject.Find("上階の接続診断");
            Assert.Contains(trace.GetComponentsInChildren<MeshFilter>(), f => f.name == "未接続施設" && f.sharedMesh.vertexCount == 16);
            Click(p, "UpperConnections");
            // A second click on UpperConnections removes the trace object instead of adding
            // another.
            Assert.Null(GameObject.Find("上階の接続診断"));

            // Stairs from the path at (5,7) up to (8,7), a path under and on it, and the room is joined.
            Click(p, "Floor0"); Click(p, "HomeView");
            Choose(p, "CatalogueItem0"); PickCell(p, 8, 7);
            Choose(p, "CatalogueItem13"); p.Key("R"); PickCell(p, 6, 7);
            Click(p, "Floor1"); Choose(p, "CatalogueItem0"); PickCell(p, 8, 7, 1); p.Key("Escape"); p.Seconds(.25f);
            Assert.Equal(BuildingKind.Stairs, At(6, 7).kind);
            // The indicator disappears once stairs and a path on each floor reach the room, and
            // the connection check now includes the room.
            Assert.DoesNotContain("[UpperConnections]", p.Show());
            Assert.Contains(room, StudyRules.Connected(Game.Save));
        }
    }
}
