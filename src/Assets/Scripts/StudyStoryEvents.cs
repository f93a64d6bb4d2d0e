/*
 * Keeps story-event progress in a save: seen and unlocked ids, one bookmark per event with a
 * resume point, and remembered business reports. The catalogue builds a one-beat story for each
 * report id. Normalize repairs the lists and, for schemas below 3, remembers letters from past
 * monthly reports once; Refresh normalises and then unlocks what the save currently qualifies for.
 * Bookmark and Complete keep resumeId on the most recent remaining bookmark.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DralaRo
{
    [Serializable] public sealed class StoryBookmark { public string id; public int beat; }
    [Serializable] public sealed class StoryEventProgress
    {
        public int schema = 1;
        public int resumeBeat;
        public int autoShownMonth = -1;
        public bool openingPending;
        public string resumeId;
        public List<string> seen = new List<string>(), unlocked = new List<string>();
        public List<StoryBookmark> bookmarks = new List<StoryBookmark>();
        public List<BusinessReport> reports = new List<BusinessReport>();
    }
    [Serializable] public sealed class StoryEventCatalogue { public PrologueStory[] events; }

    public static partial class StoryRules
    {
        public static readonly string[] Ids = BusinessReports.Ids;
        public static PrologueStory[] Catalogue()
        {
            return Ids.Select(id => {
                // Created without a save; only title, speaker and text are used.
                BusinessReport report = BusinessReports.Create(id, null);
                return new PrologueStory { id = id, title = report.title,
                    beats = new[] { new PrologueBeat { id = id, speaker = report.speaker, text = report.text, left = "none", right = "none", background = "Title/OnsenDay" } } };
            }).ToArray();
        }
        public static void StartNew(StudySave save)
        {
            // Schema 3 makes Normalize skip the history migration for new saves; the opening is
            // pending only outside sandbox and survival.
            save.storyEvents = new StoryEventProgress { schema = 3, openingPending = !save.sandbox && !SurvivalRules.Active(save) };
            Normalize(save);
            if (save.storyEvents.openingPending) BusinessReports.Remember(save.storyEvents, BusinessReports.Create("reception-practice", save));
        }
        /// <summary>記録の欠けた一覧を補い、重複や空の項目を除く。古い記録は精算済みの月報から手紙を一度だけ補う。</summary>
        public static void Normalize(StudySave save)
        {
            StoryEventProgress p = save.storyEvents ?? (save.storyEvents = new StoryEventProgress());
            p.seen ??= new List<string>(); p.unlocked ??= new List<string>(); p.bookmarks ??= new List<StoryBookmark>(); p.reports ??= new List<BusinessReport>();
            // Walking backwards keeps the first occurrence: [a, b, a] drops index 2 because
            // IndexOf(a) is 0.
            foreach (List<string> ids in new[] { p.seen, p.unlocked }) { ids.RemoveAll(string.IsNullOrEmpty); for (int i = ids.Count - 1; i >= 0; i--) if (ids.IndexOf(ids[i]) != i) ids.RemoveAt(i); }
            p.bookmarks.RemoveAll(b => b == null || string.IsNullOrEmpty(b.id) || b.beat < 0);
            // Keeps the last bookmark per id: [x:1, y:2, x:4] becomes [y:2, x:4].
            for (int i = p.bookmarks.Count - 1; i >= 0; i--) if (p.bookmarks.FindLastIndex(b => b.id == p.bookmarks[i].id) != i) p.bookmarks.RemoveAt(i);
            p.reports.RemoveAll(r => r == null || string.IsNullOrEmpty(r.id));
            if (p.openingPending && !p.unlocked.Contains("reception-practice")) p.unlocked.Add("reception-practice");
            // A resumeId without a bookmark falls back to the last bookmark, or null and beat 0.
            if (p.resumeId != null && !HasBookmark(p, p.resumeId)) { StoryBookmark last = p.bookmarks.LastOrDefault(); p.resumeId = last?.id; p.resumeBeat = last?.beat ?? 0; }
            // A month outside -1..save.month is reset to -1.
            if (p.autoShownMonth < -1 || p.autoShownMonth > save.month) p.autoShownMonth = -1;
            if (p.schema >= 3) return;
            foreach (MonthReport r in (save.history ?? new List<MonthReport>()).Where(r => r != null && r.month < save.month))
                foreach (BusinessReport report in BusinessReports.Monthly(r)) BusinessReports.Remember(p, report);
            p.schema = 3;
        }
        public static bool HasBookmark(StoryEventProgress p, string id) { return p.bookmarks.Any(b => b.id == id); }
        public static int ResumeBeat(StoryEventProgress p, string id) { return p.bookmarks.FirstOrDefault(b => b.id == id)?.beat ?? 0; }
        public static void Bookmark(StoryEventProgress p, string id, int beat)
        {
            // Re-bookmarking moves the entry to the end, so it becomes the fallback for later
            // resumes.
            p.bookmarks.RemoveAll(b => b.id == id); p.bookmarks.Add(new StoryBookmark { id = id, beat = beat });
            p.resumeId = id; p.resumeBeat = beat;
        }
        public static void Complete(StoryEventProgress p, string id)
        {
            if (!p.seen.Contains(id)) p.seen.Add(id);
            p.bookmarks.RemoveAll(b => b.id == id);
            StoryBookmark last = p.bookmarks.LastOrDefault();
            p.resumeId = last?.id; p.resumeBeat = last?.beat ?? 0;
            if (id == "reception-practice") p.openingPending = false;
        }
        /// <summary>読み込んだ時点で条件を満たしているものだけを解放する。</summary>
        public static bool Refresh(StudySave save)
        {
            Normalize(save); StoryEventProgress p = save.storyEvents; bool changed = false;
            // Only catalogue ids count; changed turns true only for a newly added id.
            void Unlock(string id) { if (StoryRules.Ids.Contains(id) && !p.unlocked.Contains(id)) { p.unlocked.Add(id); changed = true; } }
            foreach (string id in ManagementSceneRules.Available(save, false)) Unlock(id);
            // Unlocks idol-meeting if any past month had a valid campaign with an idol tie-up and
            // at least one participant.
            if (save.history != null && save.history.Any(r => r.month < save.month && (r.campaign?.Valid ?? false) && r.campaign.plan != null && Idol(r.campaign.plan.tieUp) && r.campaign.participants > 0)) Unlock("idol-meeting");
            return changed;
        }
        public static string HorseAutoCandidate(StudySave save) { return null; }
        public static bool LegacyAutomaticContextAvailable(StudySave save, string id)
        {
            // False before month 1; welcome-home also needs a connected office not damaged by
            // fire, and any other id is true.
            if (save == null || save.month < 1) return false;
            System.Collections.Generic.IEnumerable<Building> buildings = StudyRules.Connected(save).Where(b => !b.fireDamaged);
            if (id == "welcome-home") return buildings.Any(b => b.kind == BuildingKind.Office);
            return true;
        }
        public static bool Idol(CampaignTieUp tie) { return tie == CampaignTieUp.IdolPhoto || tie == CampaignTieUp.IdolLive || tie == CampaignTieUp.IdolStay; }
        public static string Requirement(string id)
        {
            switch (id)
            {
                case "reception-practice": return "開業時の目標。";
                case "idol-meeting": return "アイドル企画の営業で参加実績が出る。";
                case "welcome-home": return "営業を1か月以上行い、事務室を通路につなぐ。";
                case "horse-game-arrival": return "競馬場へ、流行のゲームをきっかけにした客が訪れる。";
                case "horse-game-regulars": return "ブームが落ち着いても、ゲームから来た客が街に残る。";
                default: return TownEpisodeRules.Contains(id) ? TownEpisodeRules.Requirement(id) : ManagementSceneRules.Requirement(id);
            }
        }
    }
}
