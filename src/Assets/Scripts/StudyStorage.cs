/*
 * Keeps the save library under one root folder (the override folder if set, else a demo or normal
 * folder in persistent data). A lock file held with no sharing serialises access, and a
 * reset-generation token detects a reset made by another running instance. Saves are validated,
 * older or unreadable files are first copied to stamped backups, and writing goes through a temp
 * file and File.Replace that leaves a .bak. A reset writes a pending marker, deletes save folders
 * and files, writes a new generation, then removes the marker. ResumeReset can finish an
 * interrupted reset, and Locked refuses to run until it does.
 */
using System;
using System.IO;
using UnityEngine;

namespace DralaRo
{
    public static class StudyStorage
    {
        public static string OverrideFolder;
        public const string TestRootKey = "OnsenInn.SaveTestRoot";
        /// <summary>
        /// Generation text this process last saw for KnownRoot; it is re-recorded whenever the root
        /// changes.
        /// </summary>
        static string KnownRoot, KnownGeneration;
        const string GenerationFile = "reset-generation.txt";
        const string PendingFile = "reset-pending.txt";

        public static string RootFolder
        {
            get
            {
                if (!string.IsNullOrEmpty(OverrideFolder)) return Path.GetFullPath(OverrideFolder);
                return Path.Combine(Application.persistentDataPath, StudyDemo.Enabled ? "DemoSaveLibrary-v1" : "SaveLibrary-v1");
            }
        }
        public static bool IsIsolated => !string.IsNullOrEmpty(OverrideFolder);

        public static string FileName => Path.Combine(RootFolder, "dralaro.json");
        public static string BackupFileName => FileName + ".bak";
        public static bool BackupAvailable => ValidBackup(FileName);
        /// <summary>
        /// True only when path + ".bak" reads, decodes and passes validation; any exception yields
        /// false.
        /// </summary>
        public static bool ValidBackup(string path)
        {
            try { ReadValidated(path + ".bak"); return true; }
            catch (Exception) { return false; }
        }
        internal static bool WasReset => File.Exists(Path.Combine(RootFolder, GenerationFile));
        internal static bool ResetPending => File.Exists(Path.Combine(RootFolder, PendingFile));

        /// <summary>
        /// The first call for a root only records the token; later calls throw if the file's text
        /// changed, for instance after another instance wrote a new GUID. A missing file reads as
        /// an empty token.
        /// </summary>
        static void CheckGeneration()
        {
            string root = RootFolder;
            string file = Path.Combine(root, GenerationFile);
            string actual = File.Exists(file) ? File.ReadAllText(file) : "";
            if (root == KnownRoot && actual != KnownGeneration)
                throw new IOException("別のゲーム画面で初期化されました。ゲームを起動し直してください。");
            KnownRoot = root; KnownGeneration = actual;
        }
        internal static void ResetAll()
        {
            WithLibraryLock(() =>
            {
                CheckGeneration();
                string pending = Path.Combine(RootFolder, PendingFile);
                // The marker is written before anything is deleted, so a crash mid-reset leaves
                // ResetPending true; an existing marker is kept.
                if (!File.Exists(pending)) File.WriteAllText(pending, Guid.NewGuid().ToString("N"));
                CompleteReset();
                return true;
            });
        }
        internal static void ResumeReset()
        {
            if (ResetPending) WithLibraryLock(() => { if (ResetPending) CompleteReset(); return true; });
        }
        static void CompleteReset()
        {
            string root = RootFolder;
            string[] dirs = { "Manual", "Auto", "Thumbnails", "LegacyImports" };
            foreach (string name in dirs)
            {
                DirectoryInfo directory = new DirectoryInfo(Path.Combine(root, name));
                if (directory.Exists) RemoveSaveDirectory(directory);
            }
            string[] prefixes = { "dralaro.json", "achievements-v1.json", "sandbox-unlock-v1.json", "survival-unlock-v1.json", "migration-v1.txt" };
            // Only the exact name or the name followed by "." is deleted, so "dralaro.json.bak"
            // and temp files go but a file such as "dralaro.jsonx" stays.
            foreach (string prefix in prefixes)
                foreach (string file in Directory.GetFiles(root, prefix + "*"))
                    if (Path.GetFileName(file) == prefix || Path.GetFileName(file).StartsWith(prefix + ".", StringComparison.Ordinal)) File.Delete(file);
            StudyPreferences.ResetStoredSettings(); // 設定を先に削除してからリセット世代を進める
            string generation = Guid.NewGuid().ToString("N");
            // Storing the new generation in KnownGeneration too keeps this instance from failing
            // its own next check.
            File.WriteAllText(Path.Combine(root, GenerationFile), generation);
            KnownRoot = root; KnownGeneration = generation;
            // The pending marker is removed last, only after every earlier step succeeded.
            StudyAchievements.Reset(); File.Delete(Path.Combine(root, PendingFile));
        }
        static void RemoveSaveDirectory(DirectoryInfo dir)
        { 
            // Links (reparse points) are deleted without descending into them.
            if ((dir.Attributes & FileAttributes.ReparsePoint) == 0)
                foreach (FileSystemInfo info in dir.GetFileSystemInfos())
                    if (info is DirectoryInfo child) RemoveSaveDirectory(child); else info.Delete();
            dir.Delete();
        }
        public static T Locked<T>(Func<T> action)
        {
            // Under the lock, checks the generation and refuses while a reset is pending before
            // running the action.
            return WithLibraryLock(() => { CheckGeneration(); if (ResetPending) throw new IOException("初期化が中断されています。ゲームを起動し直してください。"); return action(); });
        }
        static T WithLibraryLock<T>(Func<T> action)
        {
            Directory.CreateDirectory(RootFolder);
            // FileShare.None makes a concurrent open fail with an exception rather than wait; the
            // lock is released when the stream is disposed.
            using (new FileStream(Path.Combine(RootFolder, "write.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None)) return action();
        }
        public static StudySave DecodeValidated(string json)
        {
            StudySave save = JsonUtility.FromJson<StudySave>(json);
            // NormalizeIdentity receives the raw JSON alongside the decoded save, after validation
            // passes.
            StudyRules.Validate(save); StudySaveLibrary.NormalizeIdentity(save, json);
            return save;
        }
        public static StudySave ReadValidated(string path) { return DecodeValidated(File.ReadAllText(path)); }
        static string Protect(string path, string reason)
        {
            // Name pattern is path.reason-UTC stamp with milliseconds-eight hex chars.bak, so
            // repeated copies never collide.
            string backup = path + "." + reason + "-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmssfff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".bak";
            File.Copy(path, backup); return backup;
        }
        internal static void WriteAtomic(string path, string json, bool backup = true)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A unique temp name per write; the finally removes it if Replace or Move did not
            // consume it.
            string temp = path + ".tmp-" + Guid.NewGuid().ToString("N");
            try
            {
                File.WriteAllText(temp, json);
                if (File.Exists(path))
                {
                    // With backup off, the replaced file goes to a unique .replaced-*.bak and the
                    // regular .bak is left as it was.
                    string backupPath = backup ? path + ".bak" : path + ".replaced-" + Guid.NewGuid().ToString("N") + ".bak";
                    File.Replace(temp, path, backupPath);
                }
                else File.Move(temp, path);
            }
            finally { if (File.Exists(temp)) File.Delete(temp); }
        }
        internal static void SaveFile(string path, StudySave save, bool observeAchievements = true)
        {
            StudyRules.Validate(save);
            bool backup = true;
            if (File.Exists(path))
            {
                string oldRaw = File.ReadAllText(path);
                StudySave old = null;
                // Readability is decided by DecodeValidated; old is decoded again without
                // normalisation so the checks below see the file as stored.
                try { DecodeValidated(oldRaw); old = JsonUtility.FromJson<StudySave>(oldRaw); }
                catch (Exception) { Protect(path, "unreadable"); backup = false; }
                // Each check makes its own copy; a version 4 file with guestSystemVersion 0 gets
                // pre-town-v4, pre-terrain-v4, pre-access-v4 and pre-guests copies.
                if (old != null && old.version == 3 && old.wings?.Count > 0) Protect(path, "wings-v3");
                if (old != null && old.version < 5) Protect(path, "pre-town-v" + old.version);
                if (old != null && old.version < 6) Protect(path, "pre-terrain-v" + old.version);
                if (old != null && old.version < 7) Protect(path, "pre-access-v" + old.version);
                if (old != null && old.guestSystemVersion == 0) Protect(path, "pre-guests");
            }
            WriteAtomic(path, JsonUtility.ToJson(save, true), backup);
            // Unlock observers run only after the write has succeeded.
            SandboxUnlock.ObserveSaved(save);
            SurvivalUnlock.ObserveSaved(save);
            if (observeAchievements) StudyAchievements.ObserveSaved(save);
        }
        public static void Save(StudySave save, byte[] preview = null)
        {
            Locked(() =>
            {
                StudySave snapshot = StudySaveLibrary.Snapshot(save, "continue", "最後に遊んだ記録", 0);
                SaveFile(FileName, snapshot);
                // Thumbnail failures are only logged, so the save written above stands.
                if (preview != null) { try { StudySaveLibrary.WriteThumbnail(snapshot, preview); } catch (IOException e) { Debug.LogWarning("記録の写真を保存できませんでした：" + e.Message); } catch (UnauthorizedAccessException e) { Debug.LogWarning("記録の写真を保存できませんでした：" + e.Message); } }
                return true;
            });
        }
        public static StudySave Load() { return ReadValidated(FileName); }
        /// <summary>
        /// Decodes the .bak first, so an invalid backup throws before anything changes; the current
        /// file is copied aside and the backup's raw text written with backup off, keeping .bak
        /// intact.
        /// </summary>
        internal static StudySave RestoreFile(string path)
        {
            string raw = File.ReadAllText(path + ".bak");
            StudySave restored = DecodeValidated(raw);
            if (File.Exists(path)) Protect(path, "pre-restore");
            WriteAtomic(path, raw, false);
            return restored;
        }
        public static StudySave RestoreBackup() { return Locked(() => RestoreFile(FileName)); }
    }
}
