using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DralaRo;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace DralaRo.Tests
{
    // DralaRo as its title scene starts it: a data folder of its own, the scene booted through the stand-in player, then
    // driven by the controls a player clicks.
    static class Town
    {
        public static StudyGame Game => UnityEngine.Object.FindAnyObjectByType<StudyGame>();

        // A data folder of a test's own (what STANDIN_DATA points Application.persistentDataPath at).
        public static string Data(string prefix = "") => Path.Combine(Path.GetTempPath(), "dralaro-tests", prefix + Guid.NewGuid().ToString("N"));

        // Points STANDIN_DATA at the given data folder, or at a new one of the test's own; returns the folder.
        public static string UseData(string data = null)
        {
            // With no folder given, a fresh one is used, so tests never share saves.
            data ??= Data();
            // The variable must be set before Player.Start, because the boot reads the data path
            // from it.
            Environment.SetEnvironmentVariable("STANDIN_DATA", data);
            return data;
        }

        // The title is up: the game ready, no loading overlay, the title sequence played through.
        public static bool TitleReady() => Game != null && Game.Ready && !StudyLoading.Active && UnityEngine.Object.FindAnyObjectByType<StudyTitleSequence>() is { Complete: true };

        public static Player Boot(string data = null)
        {
            UseData(data);
            Player p = Player.Start(StudyEntry.TitleScene);
            Until(p, TitleReady, "the title");
            return p;
        }

        public static void Until(Player p, Func<bool> done, string what, float seconds = 60)
        {
            // The loop steps in quarter seconds, so 60 seconds is at most 240 steps. It stops
            // early once done or once the player quits, and the assert then fails a quit that came
            // before done.
            for (float t = 0; t < seconds && !done() && !p.Quit; t += .25f) p.Seconds(.25f);
            Assert.True(done(), "waited in vain for " + what);
        }

        /// <summary>
        /// Inactive buttons are ignored. The result is null if no button matches, and
        /// SingleOrDefault throws if two active buttons share the name.
        /// </summary>
        public static Button Control(string name) =>
            UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None).SingleOrDefault(b => b.name == name && b.isActiveAndEnabled);

        // A left click on a cell, where the player's mouse would aim at it (the ground, or an upper floor's plane).
        public static void PickCell(Player p, int x, int z, int floor = 0)
        {
            // Floor 0 aims at the terrain height of the cell. Upper floors aim at their plane,
            // which rises by FloorHeight per floor.
            Vector3 at = StudyWorld.Position(x, z); at.y = floor == 0 ? TownAccess.Ground(Game.Save, x, z) : .13f + floor * StudyRules.FloorHeight;
            // Two frames pass between the aim and the press.
            p.Aim(at); p.Frames(2); p.Press("left"); p.Seconds(.5f);
        }

        // 建てる (key B) → the catalogue card → この施設を建てる.
        public static void Choose(Player p, string item) { p.Key("B"); p.Seconds(.25f); Click(p, item); Click(p, "PlaceFacility"); }

        // The cells around the inn ring by ring, nearest first: ring r is the cells r steps from (5,4), for r below reach.
        public static IEnumerable<Vector2Int> Rings(int reach)
        {
            // The rings go by Chebyshev distance. Ring 0 is just (5,4) and ring r has 8r cells, so
            // Rings(2) gives 1 + 8 = 9 cells.
            for (int r = 0; r < reach; r++)
                for (int x = 5 - r; x <= 5 + r; x++)
                    for (int z = 4 - r; z <= 4 + r; z++)
                        if (Mathf.Max(Mathf.Abs(x - 5), Mathf.Abs(z - 4)) == r) yield return new Vector2Int(x, z);
        }

        // The nearest free site around the inn where a building of this kind joins the entrance.
        public static Vector2Int Site(BuildingKind kind)
        {
            foreach (Vector2Int at in Rings(20))
            {
                // The cheap placement check runs first and rules out blocked cells before any
                // clone is made.
                if (!StudyRules.CanPlace(Game.Save, kind, at.x, at.y, false, out _)) continue;
                // Placement is tried on a clone, so the live save is never changed by the search.
                StudySave c = StudyRules.Clone(Game.Save);
                // The check takes the last building as the one Place added.
                if (StudyRules.Place(c, kind, at.x, at.y, false, out _) && StudyRules.Connected(c).Contains(c.buildings.Last())) return at;
            }
            // This throws only after 20 rings, a 39 by 39 square around the inn.
            throw new Xunit.Sdk.XunitException("no site joins a " + kind);
        }

        // StartAndSettleMonth (or the given button) and the wait for that month's report (月末帳簿).
        public static Player ToResults(Player p, string button = "StartAndSettleMonth")
        {
            // The month is captured before the click, and the wait requires exactly the next
            // month.
            int month = Game.Save.month;
            Click(p, button);
            Until(p, () => Game.Phase == StudyPhase.Results && Game.Save.month == month + 1, "the month-end report");
            return p;
        }

        // The wait for a planning month with no loading overlay.
        public static void Planning(Player p, string what) => Until(p, () => Game.Phase == StudyPhase.Planning && !StudyLoading.Active, what);

        // 従業員 without an office shows the requirement; 事務室を建てる opens the catalogue on the office; a click places it.
        public static Building BuildOffice(Player p)
        {
            Click(p, "StaffQuick");
            Assert.Contains("事務室が必要です", p.Show());
            Click(p, "BuildOffice"); Click(p, "PlaceFacility");
            // The site is looked up only once the catalogue stands on the office.
            Vector2Int site = Site(BuildingKind.Office);
            PickCell(p, site.x, site.y);
            // Escape leaves placement mode.
            p.Key("Escape"); p.Seconds(.25f);
            // The game's message becomes the failure text if the office does not count.
            Assert.True(AdministrationRules.Available(Game.Save), Game.Message);
            return Game.Save.buildings.Single(b => b.kind == BuildingKind.Office);
        }

        // A click, then a moment for the screen it opens, as a player's next click would come.
        public static void Click(Player p, string name) { p.Click(name); p.Seconds(.25f); }

        // 新しく始める with the trial's first difficulty, through the opening story, to the first planning month.
        public static Player NewTown(bool tutorial = true)
        {
            Player p = Boot();
            Click(p, "NewGame"); Click(p, "Difficulty0");
            // Clicking the toggle turns the opening guide off, since it starts on.
            if (!tutorial) Click(p, "ScenarioTutorial");
            Click(p, "StartScenario"); Click(p, "StorySkip");
            Planning(p, "the first planning month");
            return p;
        }
    }
}
