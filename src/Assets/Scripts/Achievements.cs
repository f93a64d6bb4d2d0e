/*
 * Tracks achievement progress for the current storage folder, in files kept apart from the save.
 * Evaluate turns a save's completed month reports into one progress number per achievement id.
 * Observe clamps each number to its target and merges it into the profile read from the primary
 * and backup JSON files. It stamps an earned time when a target is reached and writes both files.
 * Ids earned during a notifying observation wait in a queue tied to the storage root until
 * TakeNotices drains them, and read or write failures surface through LastError instead of
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    [Serializable]
    public sealed class AchievementProgress
    {
        public string id;
        // 取得した瞬間を、後から見ても同じ日時として扱う。
        public string earnedUtc;
        // 各実績の進捗（回数・日数・人数など）。
        public long value;
        /// <summary>
        /// A record counts as earned once any earnedUtc text is present; Decode separately requires
        /// that text to parse as a date.
        /// </summary>
        public bool Earned { get { return !string.IsNullOrEmpty(earnedUtc); } }
    }

    [Serializable]
    public sealed class AchievementProfile
    {
        public int schema = 1;
        public List<AchievementProgress> records = new List<AchievementProgress>();
    }

    public sealed class AchievementDefinition
    {
        public readonly string id;
        public readonly string title;
        public readonly string description;
        public readonly string progressNote;
        // 目標に達した時に取得日時を保存する。
        public readonly long target;

        /// <summary>
        /// target defaults to 1, so an achievement defined without one is earned by any positive
        /// progress value.
        /// </summary>
        public AchievementDefinition(string id, string title, string description, long target = 1, string progressNote = "進捗は、ひとつの街での最高記録")
        {
            this.id = id;
            this.title = title;
            this.description = description;
            this.target = target;
            this.progressNote = progressNote;
        }
    }

    // 実績は帳簿へ触れない独立ファイルに置く。
    public static class StudyAchievements
    {
        /// <summary>
        /// Built-in definitions come first, then the expansion's; Evaluate keys a dictionary by id,
        /// so an id repeated across both lists makes ToDictionary throw.
        /// </summary>
        public static readonly AchievementDefinition[] Definitions = new[]
        {
            new AchievementDefinition("first_month", "はじめの一歩", "最初の1か月の営業を終える。"),
            new AchievementDefinition("nights_100", "百人泊のおもてなし", "ひとつの街で累計100人泊を迎える。", 100),
            new AchievementDefinition("nights_1000", "また来たい宿へ", "ひとつの街で累計1,000人泊を迎える。", 1000),
            new AchievementDefinition("profit", "商いの手応え", "月の営業利益を黒字にする。補助金・馬券収支は含めない。"),
            new AchievementDefinition("profit_streak", "続く黒字", "3か月続けて営業利益を黒字にする。", 3),
            new AchievementDefinition("occupancy", "にぎわう客室", "営業した月の客室稼働率を90%以上にする。", 90),
            new AchievementDefinition("town_visits", "湯めぐり、店めぐり", "ひとつの街で街の施設が累計1,000回利用される。", 1000),
            new AchievementDefinition("town_variety", "寄り道のある街", "同じ月に街の5施設が実際に利用される。", 5),
            new AchievementDefinition("year", "ひと巡りの四季", "ひとつの街で12か月の営業を終える。", 12),
            new AchievementDefinition("score", "五百点の宿", "月末の総合評価で500点以上を獲得する。", 500),
            new AchievementDefinition("horse_boom", "競馬場に新しい風", "競走少女ゲームのブームで、日帰りのファンが来訪する。"),
            new AchievementDefinition("horse_regulars", "ブームのその先へ", "ブーム収束後の定着期にも、ゲームのファンを迎える。"),
            new AchievementDefinition("win_tailwind", "追い風をつかんで", "難易度「追い風」の3年目の最終品評会で優勝する。"),
            new AchievementDefinition("win_relaxed", "穏やかな歩み", "難易度「穏やか」の3年目の最終品評会で優勝する。"),
            new AchievementDefinition("win_standard", "風を読む経営者", "難易度「風まかせ」の3年目の最終品評会で優勝する。"),
            new AchievementDefinition("win_severe", "向かい風を越えて", "難易度「向かい風」の3年目の最終品評会で優勝する。"),
            new AchievementDefinition("win_storm", "荒波の名旅館", "難易度「荒波」の3年目の最終品評会で優勝する。")
        }.Concat(AchievementExpansion.Definitions).ToArray();

        public static string ProfilePath { get { return Path.Combine(StudyStorage.RootFolder, "achievements-v1.json"); } }
        public static string LastError { get; private set; }
        /// <summary>
        /// Holds ids earned during notifying observations until the UI takes them; queueRoot
        /// records the storage root they belong to.
        /// </summary>
        static readonly Queue<string> notices = new Queue<string>();
        static string queueRoot;
        // 別の街を開いた時、未表示の取得通知が別の街の画面に出ないようにする。
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        internal static void Reset() { queueRoot = null; notices.Clear(); LastError = null; }
        /// <summary>
        /// TakeNotices, ReadProfile and Observe call this first, so a change of
        /// StudyStorage.RootFolder drops queued notices and the last error before any other work.
        /// </summary>
        static void Scope()
        {
            if (queueRoot == StudyStorage.RootFolder) return;
            queueRoot = StudyStorage.RootFolder;
            notices.Clear();
            LastError = null;
        }

        /// <summary>
        /// Returns queued ids in the order they were earned and empties the queue, so each notice
        /// is handed out once.
        /// </summary>
        public static string[] TakeNotices()
        {
            Scope();
            string[] values = notices.ToArray();
            notices.Clear();
            return values;
        }

        /// <summary>
        /// Any wrong schema, list, id, negative value or unparsable earned time throws, as does a
        /// failed file read, so Read skips the whole file rather than taking part of it.
        /// </summary>
        static AchievementProfile Decode(string path)
        {
            AchievementProfile profile = JsonUtility.FromJson<AchievementProfile>(File.ReadAllText(path));
            if (profile == null || profile.schema != 1 || profile.records == null || profile.records.Any(r => r == null || string.IsNullOrEmpty(r.id) || r.value < 0 || (r.Earned && !DateTimeOffset.TryParse(r.earnedUtc, out DateTimeOffset _))))
                throw new InvalidDataException("実績記録の形式が不正です。");
            return profile;
        }

        // 主記録が読めない場合でも、副記録側で読める実績と進捗を失わないよう、
        // ファイルに何かあり読めた場合は統合に成功扱いにする（記録の保護を優先する）。
        static AchievementProfile Read()
        {
            AchievementProfile profile = new AchievementProfile();
            int existing = 0, valid = 0;
            // The primary file is read first, then the backup. For an id in both, the higher value
            // wins and the primary's earned time is kept when present: primary {40} and backup
            // {100, earned} merge into 100 with the backup's time.
            foreach (string file in new[] { ProfilePath, ProfilePath + ".bak" })
            {
                if (!File.Exists(file)) continue;
                existing++;
                AchievementProfile c;
                try { c = Decode(file); } catch (Exception) { continue; }
                valid++;
                foreach (AchievementProgress r in c.records)
                {
                    AchievementProgress existingProgress = profile.records.Find(x => x.id == r.id);
                    if (existingProgress == null) profile.records.Add(r); else { existingProgress.value = Math.Max(existingProgress.value, r.value); if (!existingProgress.Earned && r.Earned) existingProgress.earnedUtc = r.earnedUtc; }
                }
            }
            // With no files an empty profile is returned, but if files exist and none decode this
            // throws, so Observe never overwrites them with a fresh profile.
            if (existing > 0 && valid == 0) throw new InvalidDataException("実績の記録を読み込めません。元の記録は保持しています。");
            return profile;
        }

        public static AchievementProfile ReadProfile()
        {
            Scope();
            // On failure the message is kept for display and an empty profile is returned instead
            // of throwing.
            try { AchievementProfile profile = Read(); LastError = null; return profile; }
            catch (Exception e) { LastError = e.Message; return new AchievementProfile(); }
        }

        public static Dictionary<string, long> Evaluate(StudySave save)
        {
            // Every id starts at 0, so later steps and callers can index any definition id without
            // checking.
            var progress = Definitions.ToDictionary(d => d.id, d => 0L);
            if (save == null || save.sandbox) return progress; // 開発用の確認操作が実績へ混ざらないようにする
            AchievementExpansion.ConstructionProgress(save, progress);
            // Only reports with a month from 0 to before save.month count. A month reported twice
            // counts once, using its first report, and sorting by month lets the streak loop see
            // consecutive months.
            var completed = (save.history ?? new List<MonthReport>()).Where(r => r != null && r.month >= 0 && r.month < save.month).GroupBy(r => r.month).Select(g => g.First()).OrderBy(r => r.month).ToArray();
            if (completed.Length == 0) return progress;
            progress["first_month"] = 1;
            // ひとつの街の記録は、実際に完了した月を積み上げて判定する。
            progress["nights_100"] = progress["nights_1000"] = Math.Max(save.totalNights, completed.Sum(r => (long)Math.Max(0, r.nights)));
            progress["town_visits"] = Math.Max(save.totalTownVisits, completed.Sum(r => (long)Math.Max(0, r.town == null ? 0 : r.town.totalVisits)));
            progress["year"] = completed.Length;
            // lastMonth starts at -2, so the first profitable month always starts a streak of 1.
            // With months 0,1 profitable, 2 a loss and 3,4,5 profitable, the streaks run
            // 1,2,0,1,2,3, giving profit_streak 3; a month gap restarts at 1.
            int streak = 0, lastMonth = -2;
            foreach (MonthReport r in completed)
            {
                AchievementExpansion.MonthProgress(r, progress);
                if (r.OperatingProfit > 0) { progress["profit"] = 1; streak = r.month == lastMonth + 1 ? streak + 1 : 1; } else streak = 0;
                lastMonth = r.month;
                progress["profit_streak"] = Math.Max(progress["profit_streak"], streak);
                // 対象外の空月を高い稼働率として記録しないようにする。
                if (r.nights > 0) progress["occupancy"] = Math.Max(progress["occupancy"], r.occupancy);
                // Counts distinct building ids with at least one visit that month, so two
                // facilities sharing a building id count once.
                progress["town_variety"] = Math.Max(progress["town_variety"], r.town == null || r.town.facilities == null ? 0 : r.town.facilities.Where(f => f != null && f.visits > 0).Select(f => f.buildingId).Distinct().Count());
                if (r.assessment != null && r.assessment.Valid && r.assessment.Total > progress["score"]) progress["score"] = r.assessment.Total;
                if (r.horseGameBoom != null && r.horseGameBoom.Valid && r.horseGameBoom.dayFans > 0)
                {
                    progress["horse_boom"] = 1;
                    if (r.horseGameBoom.phase == HorseGameBoomPhase.Regulars) progress["horse_regulars"] = 1;
                }
            }
            if (JapanEconomy.Enabled(save) && InnCompetition.Champion(save))
            {
                // A win is keyed by the save's difficulty; a difficulty outside these five sets
                // nothing.
                string key = save.difficulty == EconomyDifficulty.Tailwind ? "win_tailwind" : save.difficulty == EconomyDifficulty.Relaxed ? "win_relaxed"
                    : save.difficulty == EconomyDifficulty.Standard ? "win_standard" : save.difficulty == EconomyDifficulty.Severe ? "win_severe"
                    : save.difficulty == EconomyDifficulty.Storm ? "win_storm" : null;
                if (key != null) progress[key] = 1;
            }
            return progress;
        }

        static void WriteProfileFile(string path, string json)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Writes to a uniquely named sibling file and then swaps it in, so a failed write
            // leaves the previous file whole; the finally block removes the temp file if the swap
            // never happened.
            string temp = path + ".tmp-" + Guid.NewGuid().ToString("N");
            try { File.WriteAllText(temp, json); if (File.Exists(path)) File.Replace(temp, path, null); else File.Move(temp, path); }
            finally { if (File.Exists(temp)) File.Delete(temp); }
        }

        // 月次保存の成功を見てから、同じ保存データを元に取得状況を更新する。
        internal static void ObserveSaved(StudySave save) { Observe(save, true); }

        /// <summary>
        /// Loaded saves update progress under StudyStorage.Locked but queue no notices; failures,
        /// including from the lock, go to LastError and the log instead of being thrown.
        /// </summary>
        public static void ObserveLoaded(StudySave save)
        {
            if (save == null || save.sandbox) return;
            try { StudyStorage.Locked(() => { Observe(save, false); return true; }); }
            catch (Exception e) { LastError = e.Message; Debug.LogWarning("実績の確認を保留しました：" + e.Message); }
        }

        static void Observe(StudySave save, bool notify)
        {
            Scope();
            if (save == null || save.sandbox) return;
            try
            {
                Dictionary<string, long> progress = Evaluate(save);
                // When every value is 0, the files are neither read nor written.
                if (!progress.Values.Any(v => v > 0)) return;
                AchievementProfile profile = Read(); bool changed = false; var newlyEarned = new List<string>();
                foreach (AchievementDefinition d in Definitions)
                {
                    // Progress above the target is stored as the target, so 250 nights becomes 100
                    // for nights_100 but stays 250 for nights_1000. Stored values only rise, so a
                    // save with less progress never lowers them.
                    long value = Math.Clamp(progress[d.id], 0, d.target);
                    if (value == 0) continue;
                    AchievementProgress existing = profile.records.Find(x => x.id == d.id);
                    if (existing == null) { existing = new AchievementProgress { id = d.id }; profile.records.Add(existing); changed = true; }
                    if (value > existing.value) { existing.value = value; changed = true; }
                    // The earned time is set once, as round-trip UTC text that Decode can parse,
                    // and later observations never replace it.
                    if (!existing.Earned && existing.value >= d.target) { existing.earnedUtc = DateTime.UtcNow.ToString("O"); newlyEarned.Add(d.id); changed = true; }
                }
                if (!changed) { LastError = null; return; }
                string json = JsonUtility.ToJson(profile, true);
                // 副記録、主記録の順に同じ内容を書く。
                // どちらかが破損しても残りから安全に取得状況を戻せるようにする。
                WriteProfileFile(ProfilePath + ".bak", json);
                WriteProfileFile(ProfilePath, json);
                LastError = null;
                // Notices are queued only after both files are written, so a failed write
                // announces nothing.
                if (notify) foreach (string id in newlyEarned) notices.Enqueue(id);
            }
            catch (Exception e) { LastError = e.Message; Debug.LogWarning("実績の記録を保存できませんでした。街の保存は継続します：" + e.Message); }
        }
    }
}
