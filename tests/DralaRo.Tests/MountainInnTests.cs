/*
 * Drives the mountain-inn scene the way a player would and checks the inn's save, phase and
 * on-screen text after each step. Boot starts every test from the same state: it clears the save
 * file and its .bak and .tmp copies, optionally writes a given save, and then starts the scene.
 * Click and PickPlot each wait a moment afterwards so the HUD can redraw. Test parallelization is
 * turned off for the whole assembly because every test shares one save path and one running scene.
 */
using System.IO;
using System.Linq;
using MountainInn;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DralaRo.Tests
{
    // 山あいの宿 as a player meets it: its scene started through the stand-in player, controls clicked by name or label.
    public sealed class MountainInnTests
    {
        /// <summary>
        /// A null save starts with no save on disk; any other text is written as the save file
        /// exactly as given, even if it is not valid.
        /// </summary>
        static Player Boot(string save = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(InnStorage.PathName));
            foreach (string f in new[] { "", ".bak", ".tmp" }) File.Delete(InnStorage.PathName + f);
            if (save != null) File.WriteAllText(InnStorage.PathName, save);
            // The directory is created first so that the deletes and the write succeed on a first
            // run.
            return Player.Start(InnEntry.Scene);
        }
        /// <summary>
        /// Looked up again on every access, so after the scene is restarted this returns that
        /// scene's InnGame rather than one kept from earlier.
        /// </summary>
        static InnGame Game => Object.FindAnyObjectByType<InnGame>();
        // The HUD redraws every 0.15 s, so a click is followed by a moment, as a player's would be.
        static void Click(Player p, string name) { p.Click(name); p.Seconds(.2f); }
        static Player NewInn() { Player p = Boot(); Click(p, "新しく始める"); return p; }
        static void PickPlot(Player p, int index)
        {
            // First throws if no plot has the index, so a wrong index fails here and not at a
            // later assertion.
            InnPlot plot = Object.FindObjectsByType<InnPlot>(FindObjectsSortMode.None).First(x => x.index == index);
            // A plot is picked in the world, not through a named control: the pointer aims half a
            // unit above the plot's position and the left button is pressed.
            p.Aim(plot.transform.position + Vector3.up * .5f); p.Press("left"); p.Seconds(.2f);
        }
        // The operating day left to run to its report, for up to 200 seconds.
        static void RunOutTheDay(Player p) { for (int i = 0; i < 200 && Game.Phase == InnPhase.Operating; i++) p.Seconds(1); }

        [Fact]
        public void NewInnPlaceRoomRunDayAndGoOnToNextDay()
        {
            Player p = Boot();
            Assert.Contains("山あいの宿", p.Show());
            Click(p, "新しく始める");
            Assert.Equal(InnPhase.Planning, Game.Phase);
            Assert.True(File.Exists(InnStorage.PathName));
            PickPlot(p, 2);
            Assert.Equal(2, Game.Selected);
            Click(p, "Build1");
            Assert.Equal(Facility.Room, Game.Save.plots[2]);
            // Building a room on plot 2 takes 650000 - 180000 = 470000 from the cash.
            Assert.Equal(650000 - 180000, Game.Save.cash);
            Assert.Contains("客室を設置しました。", p.Show());
            Click(p, "営業を始める →");
            Assert.Equal(InnPhase.Operating, Game.Phase);
            Click(p, "StartDay");
            Assert.Equal(3, Game.Speed);
            RunOutTheDay(p);
            Assert.Contains("第1営業日のご報告", p.Show());
            // After the first report, the save's day has already moved on to 2.
            Assert.Equal(2, Game.Save.day);
            Click(p, "次の日の準備へ →");
            Assert.Equal(InnPhase.Planning, Game.Phase);
            // The advice from the first history entry is shown on the next planning screen.
            Assert.Contains(Game.Save.history[0].Advice(), p.Show());
        }

        [Fact]
        public void ContinueLoadsTheSavedInnAfterMenuToTitle()
        {
            Player p = NewInn();
            Click(p, "PolicyTab"); Click(p, "PolicyPlus0");
            Click(p, "保存");
            Assert.Contains("旅館の配置と方針を保存しました。", p.Show());
            p.Key("Escape");
            Assert.Contains("ひと休み", p.Show());
            Click(p, "タイトルへ");
            // The scene is started again without Boot, so the save written above stays on disk for
            // the continue control.
            p = Player.Start(InnEntry.Scene);
            Click(p, "つづきから");
            Assert.Equal(InnPhase.Planning, Game.Phase);
            Assert.Equal(16000, Game.Save.price);
            Assert.Contains("保存した旅館を読み込みました。", p.Show());
        }

        [Fact]
        public void RemoveRefundsHalfTheBuildingCost()
        {
            Player p = NewInn();
            PickPlot(p, 3);
            Click(p, "撤去 / 建設費の半額を回収");
            Assert.Equal(Facility.Empty, Game.Save.plots[3]);
            // Clearing plot 3 refunds half its building cost: 650000 + 140000 / 2 = 720000.
            Assert.Equal(650000 + 140000 / 2, Game.Save.cash);
        }

        [Fact]
        public void PolicyMinusAtItsFloorStaysAtTheFloor()
        {
            Player p = NewInn();
            Click(p, "PolicyTab");
            // Five minus clicks are enough to reach the floor; the assertion checks that the price
            // stays there rather than going lower.
            for (int i = 0; i < 5; i++) Click(p, "PolicyMinus0");
            Assert.Equal(10000, Game.Save.price);
            Click(p, "PolicyMinus2");
            Assert.Equal(1, Game.Save.front);
        }

        [Fact]
        public void StartDayWithNoRoomIsRefused()
        {
            Player p = NewInn();
            // With plots 0 and 1 cleared, starting the day is refused and the phase stays
            // Planning.
            foreach (int plot in new[] { 0, 1 }) { PickPlot(p, plot); Click(p, "Remove"); }
            Click(p, "営業を始める →");
            Assert.Equal(InnPhase.Planning, Game.Phase);
            Assert.Contains("営業には客室が1室以上必要です。", p.Show());
        }

        [Fact]
        public void ContinueWithABrokenSaveShowsItCouldNotLoad()
        {
            // A save with only a version field, which the continue path cannot load.
            Player p = Boot("{ \"version\": 9 }");
            Click(p, "つづきから");
            Assert.Equal(InnPhase.Title, Game.Phase);
            Assert.Contains("読み込めませんでした", p.Show());
        }

        [Fact]
        public void HowToPlayOpensTheGuideAndGoesBackToTitle()
        {
            Player p = Boot();
            Click(p, "遊び方");
            Assert.Contains("旅館のしおり", p.Show());
            Click(p, "戻る");
            Assert.Contains("新しく始める", p.Show());
        }

        [Fact]
        public void QuitEndsTheGame()
        {
            Player p = Boot();
            // Clicked without the helper's wait, since the player has already quit.
            p.Click("終了");
            Assert.True(p.Quit);
            Assert.Equal(0, p.ExitCode);
        }

        [Fact]
        public void CameraTurnsAndZoomsAndSpacePausesTheDay()
        {
            Player p = NewInn();
            // Rotation and zoom are captured before any input so the changes below can be measured
            // against them.
            Transform cam = Camera.main.transform; Quaternion turned = cam.rotation; float size = Camera.main.orthographicSize;
            Click(p, "左");
            Assert.NotEqual(turned, cam.rotation);
            p.Point(1000, 490).Scroll(3).Seconds(.2f);   // a wheel notch zooms .65, a ＋ click 1
            // Three notches at .65 each take 1.95 off the orthographic size, and the ＋ click then
            // takes off 1 more, for 2.95; both are compared to 3 decimal places.
            Assert.Equal(size - 1.95f, Camera.main.orthographicSize, 3);
            Click(p, "ZoomIn");
            Assert.Equal(size - 2.95f, Camera.main.orthographicSize, 3);
            Click(p, "営業を始める →");
            p.Key("Space"); p.Seconds(.2f);
            Assert.True(Game.Paused);
            Assert.Contains("営業・停止中", p.Show());
        }

        [Fact]
        public void ADayThatKeepsTheGoalShowsTheGoalReport()
        {
            // A ninth-day save with a high reputation and an existing profit streak, so that one
            // more operating day reaches the goal report.
            Player p = Boot("{\"version\":1,\"day\":9,\"reputation\":90,\"price\":14000,\"meal\":1,\"front\":1,\"cooks\":1,\"totalGuests\":40,\"profitStreak\":5,\"cash\":650000,\"plots\":[1,1,0,2,0,0,0,0,3,0],\"history\":[]}");
            Click(p, "つづきから");
            Click(p, "営業を始める →"); Click(p, "StartDay");
            RunOutTheDay(p);
            Assert.Contains("また来たい、評判の宿に。", p.Show());
        }
    }
}
