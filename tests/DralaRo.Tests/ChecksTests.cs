using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using DralaRo;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static DralaRo.Tests.Town;

namespace DralaRo.Tests
{
    // The game's own command-line checks, run in-process as StudyLaunchCheck starts them: saves isolated
    // in a QA folder, the check's coroutine on a runner that outlives scene loads, its steps read from demo-flow.txt.
    public sealed class ChecksTests
    {
        sealed class CheckRunner : MonoBehaviour
        {
            public bool Done;
            /// <summary>
            /// The follow-up runs only after the check's coroutine ends, and Done is set only after
            /// both. An iterator such as FigureReview runs none of its body when created at the
            /// StartCoroutine call.
            /// </summary>
            public IEnumerator Drive(IEnumerator check, IEnumerator then) { yield return check; if (then != null) yield return then; Done = true; }
        }

        // Boots the title with saves in <data>/<saves>, then runs the check (a StudyDemoPlayerChecks coroutine) to its end
        // or its first failed step, and then what follows it; returns the lines of demo-flow.txt.
        static string[] RunCheck(string check, string data = null, string saves = "Saves", Action booted = null, Func<string, IEnumerator> then = null)
        {
            data ??= Data();
            string output = Path.Combine(data, "QA", "Launch");
            Directory.CreateDirectory(output);
            // Set before Boot so the title reads and writes saves only in the QA folder. Cleared
            // in finally so later tests use the default folder again.
            StudyStorage.OverrideFolder = Path.Combine(data, "QA", saves);
            try
            {
                Player p = Boot(data);
                booted?.Invoke();
                Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);   // as StudyLaunchCheck leaves the window for the checks
                p.Frames(2);
                var runner = new GameObject("Isolated release launch check").AddComponent<CheckRunner>();
                // Kept across scene loads, or the checks' new game and reloads would destroy the
                // runner and stop the coroutine.
                UnityEngine.Object.DontDestroyOnLoad(runner.gameObject);
                // A null check runs the whole demo flow. Otherwise the name is a private static
                // StudyDemoPlayerChecks method taking (game, output folder).
                IEnumerator routine = check == null ? StudyDemoPlayerChecks.Run(Game, output, _ => { })
                    : (IEnumerator)typeof(StudyDemoPlayerChecks).GetMethod(check, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Game, output });
                runner.StartCoroutine(runner.Drive(routine, then?.Invoke(output)));
                string flow = Path.Combine(output, "demo-flow.txt");
                // The file does not exist until the check writes its first step.
                string[] Lines() => File.Exists(flow) ? File.ReadAllLines(flow) : new string[0];
                // Stops at the first FAIL line without waiting for the coroutine, so a failed run
                // ends early and its lines show which step broke.
                Until(p, () => runner.Done || Lines().Any(l => l.StartsWith("FAIL")), check + " to finish", 600);
                return Lines();
            }
            finally { StudyStorage.OverrideFolder = null; }
        }

        static void AllPass(string[] flow, int steps)
        {
            // The step count must match exactly, so an added or missing step fails with the whole
            // flow as the message.
            Assert.True(steps == flow.Length, string.Join("\n", flow));
            Assert.All(flow, line => Assert.StartsWith("PASS ", line));
        }

        // --demo-flow-check: credits, new game, the opening under its curtain page by page (the reunion's figure clear of
        // the speech box), the tutorial, six trial months, the demo end and its reload; every step passes.
        // --figure-review then runs as the flow runs it with the flag (a test host's command line can't carry it).
        [Fact]
        public void DemoFlowCheckPassesEveryStepAndTheFigureReviewChecksTheRig()
        {
            string data = Data();
            string[] flow = RunCheck(null, data, then: FigureReview);
            Assert.True(flow.LastOrDefault() == "COMPLETE", string.Join("\n", flow));
            // Every line before the final COMPLETE must be a PASS.
            Assert.All(flow.SkipLast(1), line => Assert.StartsWith("PASS ", line));
            Assert.Contains("PASS lower hand clears dialogue on right; head and sleeve fit 1920x1080", flow.Single(l => l.Contains("lower hand")));
            Assert.StartsWith("PASS:", File.ReadAllText(Path.Combine(data, "QA", "Launch", "people-rig.txt")));
        }

        // The flow's --figure-review steps: a new Standard town in operation, then StudyFigureChecks.Capture.
        static IEnumerator FigureReview(string output)
        {
            // A refused request ends the routine early; Done is still set and the people-rig
            // assertion then fails.
            if (!Game.RequestNewDifficulty(EconomyDifficulty.Standard, 604461949, false, true)) yield break;
            while (StudyLoading.Active || Game.Phase != StudyPhase.Planning) yield return null;
            if (!Game.RequestStartMonth()) yield break;
            while (StudyLoading.Active || Game.Phase != StudyPhase.Operating) yield return null;
            yield return typeof(StudyGame).Assembly.GetType("DralaRo.StudyFigureChecks").GetMethod("Capture").Invoke(null, new object[] { Game, output });
        }

        // --factory-reset-check (first process) in a QA player (company "QAFr…", saves in <QA>/FactoryResetSaves):
        // a town and slot 1, reset refused in play, cancel keeps everything, reset at the title clears it and reloads.
        [Fact]
        public void FactoryResetCheckClearsEverythingAndBringsAFreshTitle()
        {
            FieldInfo company = typeof(Application).GetField("s_company", BindingFlags.NonPublic | BindingFlags.Static);
            try { AllPass(RunCheck("FactoryResetCheck", Data("QAFrTests-"), "FactoryResetSaves", () => company.SetValue(null, "QAFrTests")), 11); }
            finally { company.SetValue(null, null); }
        }

        // --menu-editions-check: title settings' backdrops and demo import, the menu's entries of the trial edition.
        [Fact]
        public void MenuEditionsCheckPasses() => AllPass(RunCheck("MenuEditionCheck"), 12);

        // --construction-reaction-check: a tea house and a laundry bring their speaker's reaction; undo and reload.
        [Fact]
        public void ConstructionReactionCheckPasses() => AllPass(RunCheck("ConstructionReactionCheck"), 15);

        // --performance-report, started by its flag file: frame samples per phase, written on quit.
        [Fact]
        public void PerformanceReportIsWrittenPerPhaseOnQuit()
        {
            string flag = Path.Combine(Path.GetDirectoryName(Application.dataPath), "Logs", "measure-performance.flag");
            Directory.CreateDirectory(Path.GetDirectoryName(flag));
            // The flag must exist while the town starts, and it is deleted right after so later
            // tests run without measuring.
            File.WriteAllText(flag, "");
            Player p;
            try { p = NewTown(false); }
            finally { File.Delete(flag); }
            var diagnostics = UnityEngine.Object.FindAnyObjectByType<StudyDiagnostics>();
            // The report path is read before quitting; the report is written only on
            // Application.Quit.
            string report = (string)typeof(StudyDiagnostics).GetField("output", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(diagnostics);
            p.Seconds(5);
            Application.Quit();
            try
            {
                string text = File.ReadAllText(report);
                Assert.Contains("Title / exterior / modal / 1440x900: frames=", text);
                Assert.Contains("Planning / exterior / ", text);
            }
            finally { File.Delete(report); }
        }

        // The HUD's calendar names the season of every month of the trial (month 5 is August, summer).
        [Fact]
        public void TheHudDateNamesTheSeasonOfEachTrialMonth()
        {
            Player p = NewTown(false);
            // Five results and five NextMonth calls. The HUD then shows the sixth trial month,
            // which the assertion expects as September, autumn.
            for (int month = 1; month < 6; month++)
            {
                Assert.True(Game.RequestOperateToResults());
                Until(p, () => Game.Phase == StudyPhase.Results, "month " + month + "'s results");
                Game.NextMonth();
                p.Frames(1);
            }
            Assert.Contains("1年目 9月 秋", p.Show());
        }
    }
}
