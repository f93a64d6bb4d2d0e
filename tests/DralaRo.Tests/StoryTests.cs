using System.IO;
using System.Linq;
using DralaRo;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static DralaRo.Tests.Town;

namespace DralaRo.Tests
{
    // What the town shows beside its month loop: the office's painted interior, add-on content packs dropped beside the
    // game, and the road permit that three settled months open.
    public sealed class StoryTests
    {
        /// <summary>
        /// One month settled, then the next planning month reached before the test goes on.
        /// </summary>
        static void SettleAndGoOn(Player p)
        {
            ToResults(p);
            Click(p, "NextMonth");
            Until(p, () => Game.Phase == StudyPhase.Planning, "the next planning month");
        }

        // 事務室に入る: the room is painted with the office picture (Office/AnimeOffice) seen from the eye, its labels hidden;
        // 事務室から出る gives every renderer its own materials back.
        [Fact]
        public void OfficeViewPaintsTheRoomWithItsPictureAndLeavingRestoresIt()
        {
            Player p = NewTown(false);
            Building office = BuildOffice(p);
            PickCell(p, office.x, office.z);
            // A second for the view to switch before its label and materials are checked.
            Click(p, "EnterOffice"); p.Seconds(1);
            Assert.Contains("[EnterOffice] 事務室から出る", p.Show());
            OfficePaintProjection paint = Object.FindAnyObjectByType<OfficePaintProjection>();
            Assert.True(paint != null && paint.Active);
            Assert.Equal("AnimeOffice", paint.Artwork.name);
            OfficeRoomScene room = paint.GetComponent<OfficeRoomScene>();
            Assert.False(room.DynamicRoot.gameObject.activeSelf);
            // A wall is a renderer that is neither under the hidden dynamic root nor directly
            // under the projection, so it is room geometry that took the painted material.
            MeshRenderer wall = room.GetComponentsInChildren<MeshRenderer>(true).First(r => !r.transform.IsChildOf(room.DynamicRoot) && r.transform.parent != paint.transform);
            Assert.Equal("事務室・描いた光と色", wall.sharedMaterial.name);
            // The same button leaves the view again.
            Click(p, "EnterOffice");
            Assert.False(Game.World.OfficeViewActive || paint.Active);
            Assert.NotEqual("事務室・描いた光と色", wall.sharedMaterial.name);
            Assert.True(room.DynamicRoot.gameObject.activeSelf);
        }

        // A pack.json dropped into <game>/ContentPacks/<pack>/ puts its article in that month's news and, once the month
        // has settled, its event in the save and in the month's news; a broken pack beside it is skipped with its reason.
        [Fact]
        public void AContentPackShowsItsNewsAndItsEventAfterTheMonth()
        {
            // Packs are read from the folder beside the game's data folder.
            string root = Path.Combine(Path.GetDirectoryName(Application.dataPath), "ContentPacks");
            // Whether the test made the packs folder itself, so the finally block only removes
            // what the test made.
            bool made = !Directory.Exists(root);
            string good = Path.Combine(root, "storytests-good"), broken = Path.Combine(root, "storytests-broken");
            try
            {
                Directory.CreateDirectory(good); Directory.CreateDirectory(broken);
                File.WriteAllText(Path.Combine(good, "pack.json"), "{\"schema\":1,\"version\":1,\"id\":\"storytests\",\"title\":\"検証パック\",\"credits\":\"検証用\"," +
                    "\"events\":[{\"id\":\"welcome\",\"title\":\"追加の小話\",\"speaker\":\"夏希\",\"text\":\"追加パックから届いた小話です。\",\"body\":\"本文\"}]," +
                    "\"news\":[{\"id\":\"notice\",\"month\":0,\"title\":\"追加パックのお知らせ\",\"lead\":\"追加パックの記事です。\",\"body\":\"本文\",\"category\":2}]}");
                // This pack is skipped, and its reason appears in the diagnostics prefixed by its
                // folder name.
                File.WriteAllText(Path.Combine(broken, "pack.json"), "{\"schema\":1,\"version\":1,\"id\":\"Bad Id\",\"title\":\"壊れたパック\",\"credits\":\"\"}");
                Player p = NewTown(false);
                Click(p, "News");
                // The article is for month 0, so it is in the first month's news, under its
                // category's heading.
                Assert.Contains("追加コンテンツ・創作 / 追加パックのお知らせ / 追加パックの記事です。", p.Show());
                Assert.Contains(ContentPacks.Diagnostics, d => d.StartsWith("storytests-broken: "));
                Click(p, "CloseNews");
                SettleAndGoOn(p);
                // An event is recorded as "addon.<pack id>.<event id>", here
                // addon.storytests.welcome, and read back from the saved file.
                ContentPackRecord record = ContentPacks.Recorded(StudyStorage.Load(), "addon.storytests.welcome");
                Assert.Equal((0, "追加の小話", false), (record.month, record.title, record.seen));
                // After settling, the settled month's news is one page back.
                Click(p, "News"); Click(p, "NewsPrevious");
                Assert.Contains("温泉街の追加イベント / 追加の小話 / 夏希：追加パックから届いた小話です。", p.Show());
            }
            finally
            {
                // Removed even when an assertion fails, so later runs don't load these packs.
                Directory.Delete(good, true); Directory.Delete(broken, true);
                if (made) Directory.Delete(root, true);
            }
        }

        // 道路整備: locked through two settled months; the third, with over a thousand visitors, opens it and says so.
        [Fact]
        public void RoadsOpenAfterThreeSettledMonths()
        {
            Player p = NewTown(false);
            SettleAndGoOn(p); SettleAndGoOn(p);
            Assert.False(RoadTransportRules.CanBuild(Game.Save));
            // The requirement text counts settled months against the three needed.
            Assert.Contains("営業 2 / 3か月", RoadTransportRules.Requirement(Game.Save));
            SettleAndGoOn(p);
            // Read from storage, so the unlock is in the saved file and not only on screen.
            Assert.True(RoadTransportRules.CanBuild(StudyStorage.Load()));
            Assert.Contains("道路整備が解放されました！", p.Show());
        }
    }
}
