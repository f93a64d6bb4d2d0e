/*
 * Drives the menu, save records, settings, help, credits, achievements and factory reset through
 * the shared Town helpers, pressing controls by name and reading the screen text. Save tests check
 * the files on disk with StudyStorage after each action, so what the screen reports is matched
 * against what was written. Settings tests boot twice on one data directory to stand for a
 * restart, and the finally block restores default key bindings so later tests start from them.
 * Several tests wait with Until for loading to end, because saving, loading and resetting finish
 * over time.
 */
using System;
using System.IO;
using System.Linq;
using DralaRo;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static DralaRo.Tests.Town;

namespace DralaRo.Tests
{
    // The menu, the save journal, settings, help, credits, achievements and the factory reset, as a player reaches them.
    public sealed class MenuTests
    {
        /// <summary>
        /// Saving, overwriting and loading end only when StudyLoading is inactive, so the checks on
        /// files wait for that.
        /// </summary>
        static void Settled(Player p, string what) => Until(p, () => !StudyLoading.Active, what);

        // Menu, manual save, restore a slot's backup, load a record, achievements from the menu.
        [Fact]
        public void MenuSavesToASlotRestoresItsBackupAndLoadsItBack()
        {
            Player p = NewTown(false);
            p.Key("Escape"); p.Seconds(.25f);
            string menu = p.Show();
            foreach (string entry in new[] { "[Resume] 街へ戻る", "[MenuSave] 記録を保存", "[MenuLoad] 記録を読み込む", "[MenuSettings] 設定・キー割り当て", "[Help] 遊び方", "[MenuFinance] 月次収支を見る", "[MenuAchievements] 実績を見る", "[ToTitle] 保存してタイトルへ　→" })
                Assert.Contains(entry, menu);
            // Full-edition menu entries are absent, so no control by either name exists.
            Assert.True(Control("EconomyTuning") == null && Control("StoryLibrary") == null);
            // Moving down from Help selects the achievements entry.
            Assert.Equal(Control("MenuAchievements"), Control("Help").navigation.selectOnDown);

            // The first manual save writes month 0 to the file at ManualPath(1).
            Click(p, "MenuSave"); Click(p, "SaveRecordAction"); Settled(p, "the manual save");
            Assert.Contains("スロット 01 に保存しました。", p.Show());
            Assert.Equal(0, StudyStorage.ReadValidated(StudySaveLibrary.ManualPath(1)).month);
            p.Key("Escape"); p.Seconds(.25f);

            ToResults(p);
            Click(p, "NextMonth"); Planning(p, "the second month");
            Assert.Equal(1, Game.Save.month);
            // F5 is the save key by default, which the settings test below shows by swapping it
            // with help.
            p.Key("F5"); p.Seconds(.25f);
            // SaveSlot0 is the same slot 01 file, so saving there asks to overwrite, and the file
            // then holds month 1.
            Click(p, "SaveSlot0"); Click(p, "SaveRecordAction");
            Assert.Contains("この枠を上書きしますか？", p.Show());
            Click(p, "ConfirmSaveRecord"); Settled(p, "the overwrite");
            Assert.Equal(1, StudyStorage.ReadValidated(StudySaveLibrary.ManualPath(1)).month);
            p.Key("Escape"); p.Seconds(.25f);

            p.Key("Escape"); p.Seconds(.25f);
            Click(p, "MenuAchievements"); Click(p, "AchievementFilter1");
            Assert.Contains("はじめの一歩", p.Show());
            Assert.DoesNotContain("荒波の名旅館", p.Show());
            p.Key("Escape"); p.Seconds(.25f);

            // Loading lists the overwritten record, which now shows the second month.
            Click(p, "MenuLoad"); Click(p, "SaveSlot1");
            Assert.Contains("1年目 5月", p.Show());
            // Restoring the slot's backup puts the month 0 record back, so the overwrite kept the
            // earlier record as its backup.
            Click(p, "ManageSaveRecords"); Click(p, "RecoverRecord"); Click(p, "ConfirmSaveRecord");
            Assert.Contains("復元しました。", p.Show());
            Assert.Equal(0, StudyStorage.ReadValidated(StudySaveLibrary.ManualPath(1)).month);
            Click(p, "SaveRecordAction");
            Assert.Contains("この記録から再開しますか？", p.Show());
            // Resuming loads month 0, and the latest save is rewritten with that month too.
            Click(p, "ConfirmSaveRecord"); Planning(p, "the loaded town");
            Assert.Equal(0, Game.Save.month);
            Assert.Equal(0, StudyStorage.Load().month);
        }

        // Return to the title from the menu, then a corrupt latest save, 読み込めませんでした → バックアップを復元.
        [Fact]
        public void ToTitleSavesAndALoadFailureRestoresTheBackup()
        {
            Player p = NewTown(false);
            p.Key("Escape"); p.Seconds(.25f);
            // Returning to the title saves the town, so Continue is enabled and the stored town id
            // matches.
            Click(p, "ToTitle"); Until(p, () => Game.Phase == StudyPhase.Title && !StudyLoading.Active, "the title");
            Assert.True(Control("Continue").interactable);
            Assert.Equal(Game.Save.townId, StudyStorage.Load().townId);

            // Replacing the latest save with broken JSON makes the next load fail and offer the
            // backup.
            File.WriteAllText(StudyStorage.FileName, "{ broken");
            Game.LoadGame();
            p.Seconds(.25f);
            Assert.Contains("読み込めませんでした", p.Show());
            // The backup returns the town that was saved at the title, with the same town id and
            // first month.
            Click(p, "RestoreBackup"); Planning(p, "the restored town");
            Assert.Contains("1年目 4月", p.Show());
            Assert.Equal(Game.Save.townId, StudyStorage.Load().townId);
        }

        // Help book from F1 and from the menu (back returns to the menu), and ShowTutorialHelp starting the tutorial.
        // While a town is open, the factory reset stays disabled.
        [Fact]
        public void HelpBookOpensFromF1AndTheMenuAndStartsTheTutorial()
        {
            Player p = NewTown(false);
            p.Key("F1"); p.Seconds(.25f);
            // Topic 5 is the sixth page, shown as 06.
            Click(p, "HelpTopic5");
            Assert.Contains("06  /  保存・設定", p.Show());
            // Escape closes help opened with F1 without opening the menu.
            p.Key("Escape"); p.Seconds(.25f);
            Assert.DoesNotContain("温泉街づくりの手引き", p.Show());

            p.Key("Escape"); p.Seconds(.25f);
            Click(p, "MenuSettings"); Click(p, "SettingsTab2");
            // The factory reset stays disabled while a town is open.
            Assert.False(Control("ResetAll").interactable);
            p.Key("Escape"); p.Seconds(.25f);
            Click(p, "Help");
            Assert.Contains("温泉街づくりの手引き", p.Show());
            // Help opened from the menu goes back to the menu on Escape, shown by its resting
            // page.
            p.Key("Escape"); p.Seconds(.25f);
            Assert.Contains("ひと休みの頁", p.Show());

            // The tutorial help entry starts the guide in the running town.
            Click(p, "Help"); Click(p, "TutorialHelp");
            Assert.True(TutorialRules.Active(Game.Save));
            Assert.Contains("宿をひと部屋広げよう", p.Show());
        }

        // A setting, a key binding (with a swap) and the volume changed at the title are kept after a restart;
        // この分類を初期設定へ brings the keys back. The trial only says import belongs to the full edition.
        [Fact]
        public void SettingsKeyBindingsAndVolumeAreKeptAfterARestart()
        {
            // One data directory is used by both boots so the second boot reads what the first one
            // saved.
            string data = Data();
            try
            {
                Player p = Boot(data);
                Click(p, "TitleSettings"); Click(p, "KeySettings"); Click(p, "KeyGroup2");
                // Pressing F1 for save clashes with help, which already uses it, so the screen
                // offers a swap.
                Click(p, "KeySave"); p.Key("F1"); p.Seconds(.25f);
                Assert.Contains("「遊び方」に使用中です", p.Show());
                Click(p, "SwapKeys");
                Assert.Contains("割り当てを交換して保存しました。", p.Show());
                Click(p, "SettingsTab2"); Click(p, "ShowGrid1");
                Assert.Contains("製品版で引き継げます", p.Show());
                Assert.Null(Control("DemoImport"));
                Click(p, "SettingsTab3"); Click(p, "BgmVolume");
                Assert.Contains("50%", p.Show());
                Click(p, "CloseTitleSettings");

                // A second boot on the same data stands for a restart of the game.
                p = Boot(data);
                StudyKeyBindings.Reload(); // a new process reads the bindings afresh
                // After the swap save uses F1 and help uses F5.
                Assert.Equal("F1", StudyKeyBindings.Name(StudyCommand.Save));
                Assert.Equal("F5", StudyKeyBindings.Name(StudyCommand.Help));
                Assert.False(StudyPreferences.ShowGrid);
                Assert.Equal(.5f, StudyAudio.BgmVolume);
                Click(p, "TitleSettings"); Click(p, "KeySettings"); Click(p, "KeyGroup2");
                Assert.Contains("[KeySave] F1", p.Show());
                // Resetting the key group brings save back to F5 and help back to F1.
                Click(p, "ResetKeys"); Click(p, "ExecuteResetSettings");
                Assert.Contains("[KeySave] F5", p.Show());
                Assert.Equal("F1", StudyKeyBindings.Name(StudyCommand.Help));
            }
            finally { StudyKeyBindings.Reset(); }
        }

        [Fact]
        public void TrialRefusesDemoImport()
        {
            // Import is refused at the call itself, before any entry data is used.
            var e = Assert.Throws<InvalidOperationException>(() => StudyDemo.Import(new StudySaveEntry()));
            Assert.Equal("引き継ぎは製品版から行ってください。", e.Message);
        }

        // Trying a display size reverts by itself when it is not kept within 15 seconds.
        [Fact]
        public void UnconfirmedDisplaySizeRevertsAfterFifteenSeconds()
        {
            Player p = Boot();
            Click(p, "TitleSettings"); Click(p, "Resolution0"); Click(p, "ApplyDisplay");
            // The chosen size applies at once to 1280 wide and asks for confirmation.
            Assert.Equal(1280, Screen.width);
            Assert.Contains("この表示でよろしいですか？", p.Show());
            // With no answer in 15 seconds the width goes back to 1440.
            p.Seconds(15);
            Assert.Equal(1440, Screen.width);
            Assert.Contains("元の表示に戻しました。", p.Show());
        }

        // Credits and achievements from the title.
        [Fact]
        public void TitleShowsCreditsAndAchievements()
        {
            Player p = Boot();
            Click(p, "TitleCredits");
            string credits = p.Show();
            Assert.Contains("■ 音楽・効果音", credits);
            Assert.Contains("[CreditJump3] ライセンス", credits);
            Click(p, "CloseAudioCredits");
            Click(p, "TitleAchievements");
            // A fresh boot shows none of the 33 achievements earned.
            Assert.Contains("達成 0 / 33", p.Show());
            p.Key("Escape"); p.Seconds(.25f);
            Assert.Contains("[TitleAchievements] 実績", p.Show());
        }

        // 全データを初期化 — cancelling keeps everything; executing clears saves, achievements and settings and
        // reloads the title with a new game.
        [Fact]
        public void FactoryResetClearsAllDataAndReloadsTheTitle()
        {
            Player p = Boot();
            // A one-month record saved at the Relaxed difficulty gives the reset a save file to
            // remove.
            StudySave prior = StudySave.New(604461948);
            DifficultyPresets.Configure(prior, EconomyDifficulty.Relaxed);
            StudyRules.Apply(prior, StudyRules.Forecast(prior));
            StudyStorage.Save(prior);
            Assert.True(File.Exists(StudyAchievements.ProfilePath));
            Click(p, "TitleSettings"); Click(p, "SettingsTab2"); Click(p, "ShowGrid1");
            Click(p, "ResetAll");
            Assert.Contains("すべてのデータを初期化しますか？", p.Show());
            // Escape cancels the reset, and the save file and grid preference both stay.
            p.Key("Escape"); p.Seconds(.25f);
            Assert.True(File.Exists(StudyStorage.FileName) && PlayerPrefs.HasKey(StudyPreferences.GridKey));

            // The old game instance is kept so the wait below can tell that a new one has replaced
            // it.
            StudyGame old = Game;
            Click(p, "ResetAll"); Click(p, "ExecuteResetAll");
            Until(p, () => Game != null && Game != old && Game.Ready && !StudyLoading.Active && Game.Phase == StudyPhase.Title, "the reloaded title");
            // The save, its backup and the achievements profile are all deleted.
            Assert.False(File.Exists(StudyStorage.FileName) || File.Exists(StudyStorage.BackupFileName) || File.Exists(StudyAchievements.ProfilePath));
            Assert.False(PlayerPrefs.HasKey(StudyPreferences.GridKey));
            Until(p, () => Control("Continue") != null, "the title's choices");
            // With no save left, Continue is disabled on the reloaded title.
            Assert.False(Control("Continue").interactable);
        }
    }
}
