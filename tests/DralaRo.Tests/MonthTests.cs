using System.Linq;
using System.Reflection;
using DralaRo;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static DralaRo.Tests.Town;

namespace DralaRo.Tests
{
    // The month loop as a player goes round it: start a month, operate to the month-end report (月末帳簿), open each of its
    // buttons, go on to the next month and on to the trial's six-month end; beside it the news, the market and the stories;
    // the full edition's ending is reached from behind the trial's check, as the game's ending-dialogue check does.
    public sealed class MonthTests
    {
        // Opens a control and checks its screen, then leaves it by the named way back and checks the report is there again.
        static void Visit(Player p, string open, string shows, string back)
        {
            Click(p, open);
            Assert.Contains(shows, p.Show());
            Click(p, back);
            // Every way back must land on the report with the phase still Results.
            Assert.Contains("今月の税引後利益", p.Show());
            Assert.Equal(StudyPhase.Results, Game.Phase);
        }

        [Fact]
        public void StartMonthPausesSpeedsUpAndSettlesAtMonthEnd()
        {
            Player p = NewTown(false);
            Click(p, "StartMonth");
            Assert.Equal(StudyPhase.Operating, Game.Phase);
            Assert.Contains("ただいま営業中", p.Show());
            // Space pauses. A full second then passes without any progress.
            p.Key("Space"); p.Seconds(.25f);
            float progress = Game.Progress;
            p.Seconds(1);
            Assert.Equal(progress, Game.Progress);
            Assert.Contains("▶ 再開", p.Show());
            Click(p, "Pause");
            // F2 sets speed 3, and the progress moves on from where the pause left it.
            p.Key("F2"); p.Seconds(.25f);
            Assert.Equal(3, Game.Speed);
            Assert.Contains("1倍速へ", p.Show());
            Assert.True(Game.Progress > progress);
            Click(p, "Settle");
            Assert.Equal(StudyPhase.Results, Game.Phase);
            // Settling moves the month from 0 to 1, adds one history entry, and titles the report
            // with the settled month, 4月.
            Assert.Equal(1, Game.Save.month);
            Assert.Single(Game.Save.history);
            Assert.Contains("1年目 4月　月末帳簿", p.Show());
        }

        [Fact]
        public void MonthRunsOutAndSettlesByItself()
        {
            Player p = NewTown(false);
            Click(p, "StartMonth");
            p.Key("F2");
            // At speed 3 the month has to end by itself within the longer limit given here.
            Until(p, () => Game.Phase == StudyPhase.Results, "the month to run out", 120);
            Assert.Equal(1, Game.Save.month);
            Assert.Contains("月次決算", p.Show());
        }

        [Fact]
        public void MonthEndReportOpensEachOfItsButtonsAndComesBack()
        {
            Player p = ToResults(NewTown(false));
            string report = p.Show();
            Assert.Contains("今月の税引後利益", report);
            Assert.Contains("帳場からの報告", report);
            Assert.Contains($"{Game.Last.nights:#,0} 人泊", report);
            // Viewing the report's screens must leave the save as it was. It is compared at the
            // end.
            string before = JsonUtility.ToJson(Game.Save);
            Visit(p, "ResultLedger", "損益計算書", "CloseFinance");
            Visit(p, "ResultDiagnostics", "損益計算書", "CloseFinance");
            Visit(p, "ResultGuests", "1年目 4月　お客さんの声", "BackToResults");
            Click(p, "ResultCompetition");
            Assert.Contains("審査基準・内訳", p.Show());
            Click(p, "NationalGuide");
            Assert.Contains("全国旅館名鑑", p.Show());
            Click(p, "CloseNationalGuide");
            Click(p, "CloseCompetition");
            Visit(p, "ResultPolicyCampaign", "営業施策の実績", "ClosePolicyCampaign");
            Click(p, "ResultStory");
            Assert.Contains("今月の小話", p.Show());
            Click(p, "最初の宿泊");
            Assert.Contains("1 / 3", p.Show());
            Click(p, "StoryNext");
            Assert.Contains("2 / 3", p.Show());
            Click(p, "StorySkip");
            Assert.Contains("今月の小話", p.Show());
            Click(p, "CloseMonthlyStories");
            Assert.Contains("今月の税引後利益", p.Show());
            Assert.Equal(before, JsonUtility.ToJson(Game.Save));
        }

        [Fact]
        public void NextMonthPlansOnAndSixMonthsEndInTheTrialRecord()
        {
            Player p = ToResults(NewTown(false));
            Click(p, "NextMonth");
            Assert.Equal(StudyPhase.Planning, Game.Phase);
            Assert.Contains("営業を眺める", p.Show());
            Assert.Contains("1年目 4月　稼働", p.Show());
            Click(p, "ReceptionRecords"); Click(p, "OperatingMealDetails");
            Assert.Contains("営業の振り返り", p.Show());
            Click(p, "CloseOperatingDiagnostics"); Click(p, "CloseManagement");
            ToResults(p);
            // This variant goes on to the next month and settles it in one step.
            ToResults(p, "NextMonthAndSettle");
            // The third month closes the first competition: its button opens the ceremony.
            Click(p, "ResultCompetition");
            Assert.Contains("第1回　山里温泉品評会", p.Show());
            Click(p, "StageSkipReplay");
            Assert.Contains("今回の審査結果", p.Show());
            Click(p, "CloseCompetition");
            // With StudyDemo.Months at 6, this settles months 4 to 6.
            for (int month = 4; month <= StudyDemo.Months; month++) { p.Seconds(.5f); ToResults(p, "NextMonthAndSettle"); }
            string last = p.Show();
            Assert.Contains("6か月の記録へ", last);
            // On the last month, the button that goes on and settles the next month is gone.
            Assert.DoesNotContain("翌月も結果まで営業", last);
            Click(p, "NextMonth");
            Assert.Contains("体験版　6か月の記録", p.Show());
            Assert.Equal(6, Game.Save.history.Count);
            Assert.True(Game.Locked);
            Click(p, "CloseDemoComplete");
            // Once locked, the game refuses to start another month.
            Assert.False(Game.RequestStartMonth());
            Click(p, "DemoSummary");
            Assert.Contains("6か月の営業を終えました", p.Show());
            Assert.Equal(6, Game.Save.month);
        }

        [Fact]
        public void ReadingAnArticleMarksItReadAndTheMarketSavesTheTuning()
        {
            Player p = NewTown(false);
            // The first article is taken from the edition before the news is opened, so its lead
            // can be matched.
            InnArticle first = InnNews.Edition(Game.Save, 0).articles[0];
            Click(p, "News");
            Assert.Contains("● 未読", p.Show());
            Click(p, "NewsArticle0");
            Assert.Contains(first.lead, p.Show());
            // The read mark is checked on the stored record, so reading writes it to disk.
            Assert.True(InnNews.Read(StudyStorage.Load(), first.id));
            Click(p, "ArticleMarket");
            Assert.Contains("外部市場と経済の倍率", p.Show());
            Click(p, "TuningPlus0"); Click(p, "TuningApply");
            Assert.Contains("保存しました", p.Show());
            // The tuning is checked on the stored record, so applying writes it to storage.
            Assert.Equal(110, EconomyTuning.Current(StudyStorage.Load()).Get(0));
            Click(p, "CloseMarket");
            Assert.Contains("湯けむりニュース", p.Show());
            Click(p, "CloseNews");
            Assert.False(Game.Hud.ModalOpen);
        }

        // The opening subtitle plays by itself in the first month; a first building of a kind gets its reaction card; the
        // story library (a full-edition menu entry, opened here through its handler) rereads stories without changing the town.
        [Fact]
        public void StoriesPlayAsSubtitlesReactionsAndRereadsFromTheLibrary()
        {
            Player p = NewTown(false);
            // Named returns null when no text by that name exists, hence the null checks below.
            string Named(string name) => Game.Hud.Canvas.GetComponentsInChildren<TextMeshProUGUI>().FirstOrDefault(t => t.name == name)?.text;
            Until(p, () => Named("ReportSpeaker") == "夏希 ／ 開業の日", "the opening subtitle");
            Assert.Contains("reception-practice", Game.Save.storyEvents.seen);
            // Choose and Pick set the tea house without the catalogue clicks.
            Game.Choose(BuildingKind.TeaHouse);
            Vector2Int plot = Site(BuildingKind.TeaHouse);
            Game.Pick(plot.x, plot.y);
            p.Key("Escape");
            Until(p, () => Named("ReactionSpeaker")?.StartsWith("琴音") == true, "the construction reaction");
            Assert.Contains("甘味処", Named("ReactionSpeaker"));
            Assert.False(string.IsNullOrEmpty(Named("ReactionLine")));
            Game.Hud.ClearConstructionReactions();
            ToResults(p); Click(p, "NextMonth");
            // Rereading from the library must not change the town.
            string town = JsonUtility.ToJson(Game.Save);
            Game.Hud.ShowStoryLibrary();
            Assert.Contains("報告記録", p.Show());
            Click(p, "小話を読む");
            // Up to 8 clicks take the story through to the library.
            for (int i = 0; i < 8 && !Game.Hud.StoryLibraryOpen; i++) Click(p, "StoryNext");
            Assert.True(Game.Hud.StoryLibraryOpen);
            Click(p, "ReadHomecoming");
            Assert.Contains("[StoryNext]", p.Show());
            Click(p, "StorySkip");
            Assert.True(Game.Hud.StoryLibraryOpen);
            Assert.Equal(town, JsonUtility.ToJson(Game.Save));
        }

        // Behind the trial: a full game's record through its 36th month, loaded as the ending-dialogue check loads it.
        [Fact]
        public void EndingAfterThreeYearsOpensTheChampionsMorningAndTheTownView()
        {
            Player p = Boot();
            StudySave save = StudySave.New(2703);
            save.cash = 50_000_000;
            // The trial settles no month past its sixth, so the later months' reports are forecast and filed as settled.
            while (save.month < StudyDemo.Months) StudyRules.Apply(save, StudyRules.Forecast(save));
            // These months are filed without Apply, so month is stepped by hand up to LastMonth.
            while (save.month < StudyRules.LastMonth) { save.history.Add(StudyRules.Forecast(save)); save.month++; }
            // From month 33 on, each report gets 100 on each of its six assessment points.
            foreach (MonthReport r in save.history.Where(r => r.month >= 33)) r.assessment.points = Enumerable.Repeat(100, 6).ToArray();
            // The trial's storage refuses such a record, so it goes straight to the handler LoadGame hands a read record to.
            typeof(StudyGame).GetMethod("ApplyLoaded", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Game, new object[] { save });
            p.Seconds(.5f);
            Assert.Equal(StudyPhase.Ending, Game.Phase);
            string ending = p.Show();
            Assert.Contains("[EndingTitle]", ending);
            Assert.Contains("[EndingStory] 優勝の翌朝へ", ending);
            // Reading the ending story must leave the save unchanged.
            string kept = JsonUtility.ToJson(Game.Save);
            Click(p, "EndingStory");
            Assert.Contains("1 / 8", p.Show());
            // The cap of 12 stops the loop if the town view's button never shows.
            for (int i = 0; i < 12 && !p.Show().Contains("[TownToResults]"); i++) Click(p, "StoryNext");
            Click(p, "TownToResults");
            Assert.Contains("[EndingStory]", p.Show());
            Assert.Equal(kept, JsonUtility.ToJson(Game.Save));
        }
    }
}
