using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using DralaRo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static DralaRo.Tests.Town;

namespace DralaRo.Tests
{
    public sealed class TitleTests
    {
        /// <summary>
        /// The title sequence in the scene right now, or null if there is none.
        /// </summary>
        static StudyTitleSequence Sequence => UnityEngine.Object.FindAnyObjectByType<StudyTitleSequence>();

        // A mode's start as its handler (RequestNewSurvival, RequestNewSandbox) runs it once the unlock check has passed
        // (the trial never lets it pass): the routine under the loading overlay, TransitionFailed if it throws.
        static void StartBehindTheCheck(Player p, string routine, string label, string failure)
        {
            StudyGame game = Game;
            // The routines and the failure handler are private instance members of StudyGame, so
            // they are reached through reflection.
            MethodInfo Private(string name) => typeof(StudyGame).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
            // The state before the start is captured first, because TransitionFailed is handed it
            // along with the failure text and the exception.
            object previous = Private("CaptureTransition").Invoke(game, null);
            // Run must accept the start. The routine is called with a nullable int, and the
            // handler receives the captured state, the failure text and the exception.
            Assert.True(StudyLoading.Run(label, () => (IEnumerator)Private(routine).Invoke(game, new object[] { (int?)7 }),
                e => Private("TransitionFailed").Invoke(game, new[] { previous, failure, e })));
            // Only once the overlay is gone are the error and the title page final.
            Until(p, () => !StudyLoading.Active, label);
        }

        [Fact]
        public void NewGameLeadsThroughTheOpeningStoryToTheFirstPlanningMonth()
        {
            Player p = NewTown();
            Assert.Equal(0, Game.Save.month);
            Assert.Equal(EconomyDifficulty.Relaxed, Game.Save.difficulty);
            Assert.Contains("宿をひと部屋広げよう", p.Show());
        }

        // The loading overlay first, then the title with its choices; nothing to continue on a first start.
        [Fact]
        public void BootShowsTheLoadingOverlayThenTheTitle()
        {
            UseData();
            // Only two frames pass, so the overlay is still up before the title has loaded.
            Player p = Player.Start(StudyEntry.TitleScene).Frames(2);
            Assert.True(StudyLoading.Active && StudyLoading.Visible);
            Until(p, TitleReady, "the title");
            string title = p.Show();
            Assert.Contains("湯けむりリスタート", title);
            Assert.Contains("体験版", title);
            foreach (string name in new[] { "NewGame", "TitleSettings", "TitleCredits", "TitleAchievements", "TitleSurvival", "TitleSandbox" })
                Assert.True(Control(name).interactable, name);
            // The data folder is new, so there is no save to continue.
            Assert.False(Control("Continue").interactable);
            Assert.False(Sequence.town);
            Assert.Equal(StudyPhase.Title, Game.Phase);
        }

        // A start that cannot open the save library shows the failure page, whose EXIT quits.
        [Fact]
        public void StartupFailureShowsTheFailurePageAndExitQuits()
        {
            string data = UseData();
            string root = Path.Combine(data, "DemoSaveLibrary-v1");
            Directory.CreateDirectory(Path.Combine(root, "reset-generation.txt")); // the interrupted reset cannot finish
            // With the pending marker present, the start tries the reset that the directory above
            // blocks.
            File.WriteAllText(Path.Combine(root, "reset-pending.txt"), "x");
            Player p = Player.Start(StudyEntry.TitleScene);
            // This wait is capped at 20 seconds instead of the default 60.
            Until(p, () => p.Show().Contains("INITIALIZATION FAILED"), "the failure page", 20);
            Assert.False(Game.Ready);
            Assert.Contains("reset-generation.txt", Game.SaveError);
            Click(p, "EXIT");
            Assert.True(p.Quit);
        }

        // The trial's locked difficulties refuse; the chosen one starts without guide and opening bath when they are off.
        [Fact]
        public void NewGameStartsOnlyTheTrialDifficultiesWithTheChosenGuideAndBath()
        {
            Player p = Boot();
            Click(p, "NewGame");
            Assert.False(Control("Difficulty2").interactable);
            // A click on the locked difficulty still shows its description, but the request below
            // refuses it.
            Click(p, "Difficulty2");
            Assert.Contains("風まかせ / 好況と不況のある市場", p.Show());
            Assert.False(Game.RequestNewDifficulty(EconomyDifficulty.Storm));
            // Clicking the two scenario toggles turns the guide and the opening bath off.
            Click(p, "Difficulty0"); Click(p, "ScenarioTutorial"); Click(p, "ScenarioPublicBath");
            string options = p.Show();
            Assert.Contains("開業ガイド：なし", options);
            Assert.Contains("外湯のない更地から街をつくります。", options);
            Click(p, "StartScenario");
            Assert.Contains("1 / 14", p.Show());
            Click(p, "StorySkip");
            Planning(p, "the first planning month");
            Assert.Equal(EconomyDifficulty.Relaxed, Game.Save.difficulty);
            Assert.Null(Game.Save.tutorial);
            Assert.DoesNotContain(Game.Save.buildings, b => b.kind == BuildingKind.PublicBath);
            Assert.StartsWith("穏やか", Game.Message);
            Assert.EndsWith("。外部市場を見ながら3年後の品評会へ備えましょう。", Game.Message);
            // Reaching the first planning month has written the save file and an autosave entry
            // for this town.
            Assert.True(File.Exists(StudyStorage.FileName));
            Assert.Contains(StudySaveLibrary.Autos(), e => e.Valid && e.save.townId == Game.Save.townId);
        }

        // The title shows both modes locked and their handlers refuse, even with unlock records on disk.
        [Fact]
        public void SurvivalAndSandboxStayLockedInTheTrial()
        {
            Player p = Boot();
            // The records are written after the boot, and the title shown afterwards still reads
            // locked.
            foreach (string record in new[] { SurvivalUnlock.ProfilePath, SandboxUnlock.ProfilePath })
                File.WriteAllText(record, "{\"schema\":1,\"unlocked\":true,\"difficulty\":4}");
            string title = p.Show();
            Assert.Contains("サバイバル（未解放）", title);
            Assert.Contains("自由建築（未解放）", title);
            Click(p, "TitleSurvival");
            Assert.Contains("難易度「荒波」で、3年目の最終品評会に優勝すると解放。", p.Show());
            Assert.False(Control("SurvivalStart").interactable);
            Assert.False(Game.RequestNewSurvival());
            Click(p, "CancelSurvival");
            Click(p, "TitleSandbox");
            Assert.Contains("自由建築・解放条件", p.Show());
            Assert.False(Control("SandboxStart").interactable);
            Assert.False(Game.RequestNewSandbox());
            Assert.Equal(SandboxUnlock.Requirement, Game.Message);
            Click(p, "CancelSandbox");
            Assert.True(Control("NewGame").interactable);
            Assert.Equal(StudyPhase.Title, Game.Phase);
        }

        // Survival and sandbox from behind the unlock check: each start builds its town (archive, world, HUD) up to the save, where the
        // trial's save rule refuses a tournament or sandbox town; the title and its record stay as they were.
        [Fact]
        public void SurvivalAndSandboxStartBehindTheUnlockCheckButTheTrialKeepsNoSuchTown()
        {
            Player p = Boot();
            foreach (var (routine, label, failure) in new[] { ("NewSurvivalRoutine", "サバイバル大会を準備しています", "大会を開始できませんでした"),
                ("NewSandboxRoutine", "検証用の温泉街を準備しています", "サンドボックスを開始できませんでした") })
            {
                StartBehindTheCheck(p, routine, label, failure);
                // This message is the trial's save rule, which refuses the town at the point of
                // saving.
                Assert.Equal("体験版では、体験版で始めた6か月以内の記録を読み込めます。", StudyLoading.LastError);
                Assert.Contains(failure, p.Show());
                Assert.Equal(StudyPhase.Title, Game.Phase);
                Assert.False(SurvivalRules.Active(Game.Save) || Game.Save.sandbox);
                Click(p, "CloseInfo");
                Assert.True(Control("NewGame").interactable);
            }
            // No save file at the end means neither town was kept.
            Assert.False(File.Exists(StudyStorage.FileName));
        }

        // After a town, the title can show it as backdrop; reloading the title scene brings a new game that continues it.
        [Fact]
        public void ReloadedTitleShowsTheSavedTownAndContinuesIt()
        {
            Player p = NewTown(false);
            string town = Game.Save.townId;
            // Escape opens the in-game menu, which holds ToTitle.
            p.Key("Escape"); Click(p, "ToTitle");
            Until(p, () => Game.Phase == StudyPhase.Title && !StudyLoading.Active, "the title");
            Click(p, "TitleSettings"); Click(p, "SettingsTab2"); Click(p, "TitleBackdrop1"); Click(p, "CloseTitleSettings");
            Assert.True(Sequence.town);
            // The old instance is kept so the wait can tell the reloaded game apart from it.
            StudyGame old = Game;
            SceneManager.LoadScene(StudyEntry.TitleScene);
            Until(p, () => Game != old && TitleReady(), "the reloaded title");
            Assert.True(Sequence.town);
            Assert.True(Control("Continue").interactable);
            Click(p, "Continue");
            // Continue first asks which record to visit.
            Assert.Contains("もう一度、訪れる街をえらぶ", p.Show());
            Click(p, "SaveRecordAction");
            Planning(p, "the continued town");
            Assert.Equal(town, Game.Save.townId);
        }
    }
}
