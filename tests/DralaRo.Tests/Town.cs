using System;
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

        public static Player Boot(string data = null)
        {
            data ??= Data();
            Environment.SetEnvironmentVariable("STANDIN_DATA", data);
            Player p = Player.Start(StudyEntry.TitleScene);
            Until(p, () => Game != null && Game.Ready && !StudyLoading.Active && UnityEngine.Object.FindAnyObjectByType<StudyTitleSequence>() is { Complete: true }, "the title");
            return p;
        }

        public static void Until(Player p, Func<bool> done, string what, float seconds = 60)
        {
            for (float t = 0; t < seconds && !done() && !p.Quit; t += .25f) p.Seconds(.25f);
            Assert.True(done(), "waited in vain for " + what);
        }

        public static Button Control(string name) =>
            UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None).SingleOrDefault(b => b.name == name && b.isActiveAndEnabled);

        // A left click on a cell, where the player's mouse would aim at it (the ground, or an upper floor's plane).
        public static void PickCell(Player p, int x, int z, int floor = 0)
        {
            Vector3 at = StudyWorld.Position(x, z); at.y = floor == 0 ? TownAccess.Ground(Game.Save, x, z) : .13f + floor * StudyRules.FloorHeight;
            p.Aim(at); p.Frames(2); p.Press("left"); p.Seconds(.5f);
        }

        // The nearest free site around the inn where a building of this kind joins the entrance.
        public static Vector2Int Site(BuildingKind kind)
        {
            for (int r = 0; r < 20; r++)
                for (int x = 5 - r; x <= 5 + r; x++)
                    for (int z = 4 - r; z <= 4 + r; z++)
                    {
                        if (Mathf.Max(Mathf.Abs(x - 5), Mathf.Abs(z - 4)) != r) continue;
                        StudySave c = StudyRules.Clone(Game.Save);
                        if (StudyRules.Place(c, kind, x, z, false, out _) && StudyRules.Connected(c).Contains(c.buildings.Last())) return new Vector2Int(x, z);
                    }
            throw new Xunit.Sdk.XunitException("no site joins a " + kind);
        }

        // 従業員 without an office shows the requirement; 事務室を建てる opens the catalogue on the office; a click places it.
        public static Building BuildOffice(Player p)
        {
            Click(p, "StaffQuick");
            Assert.Contains("事務室が必要です", p.Show());
            Click(p, "BuildOffice"); Click(p, "PlaceFacility");
            Vector2Int site = Site(BuildingKind.Office);
            PickCell(p, site.x, site.y);
            p.Key("Escape"); p.Seconds(.25f);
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
            if (!tutorial) Click(p, "ScenarioTutorial");
            Click(p, "StartScenario"); Click(p, "StorySkip");
            Until(p, () => Game.Phase == StudyPhase.Planning && !StudyLoading.Active, "the first planning month");
            return p;
        }
    }
}
