/*
 * Applies demo limits to study saves: a six-month cap, only Relaxed or Standard difficulty, and a
 * fixed list of buildings, which Validate checks on a loaded save. It also scans an import folder
 * for saves that meet the same limits and copies a chosen one into the first free manual slot.
 * Import rescans the folder and matches the chosen entry by path and content hash, then does its
 * checks and the write inside StudyStorage.Locked. Because Enabled returns true, CanBuild checks
 * the list, ImportEntries returns an empty list and Import throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    public static class StudyDemo
    {
        public const int Months = 6;
        public const string FolderName = "DemoSaveLibrary-v1";

        public static bool Enabled
        {
            get { return true; }
        }

        public static bool Complete(StudySave s)
        {
            // A null save gives false; month 6 counts as complete, month 5 does not.
            return Enabled && s != null && s.month >= Months;
        }

        public static bool DifficultyAllowed(EconomyDifficulty d)
        {
            return d == EconomyDifficulty.Relaxed || d == EconomyDifficulty.Standard;
        }

        public static readonly BuildingKind[] Buildings = new BuildingKind[] {
            BuildingKind.Path, BuildingKind.Stairs, BuildingKind.Room, BuildingKind.SingleRoom, BuildingKind.FamilyRoom,
            BuildingKind.Kitchen, BuildingKind.Dining, BuildingKind.Bath, BuildingKind.OpenBath, BuildingKind.Shop,
            BuildingKind.Office, BuildingKind.StaffRoom, BuildingKind.Laundry, BuildingKind.Training, BuildingKind.Street,
            BuildingKind.Bridge, BuildingKind.TeaHouse, BuildingKind.PublicBath, BuildingKind.Souvenir, BuildingKind.Footbath,
            BuildingKind.SobaShop, BuildingKind.CoffeeShop, BuildingKind.TableTennis, BuildingKind.PublicToilet, BuildingKind.Garden,
            BuildingKind.GardenBench, BuildingKind.MapleTree, BuildingKind.CherryTree, BuildingKind.Flowerbed, BuildingKind.StoneLantern,
            BuildingKind.BambooFence, BuildingKind.Hedge, BuildingKind.RestPavilion, BuildingKind.PoliceBox, BuildingKind.FireDepot
        };

        /// <summary>
        /// When Enabled is false every kind passes; otherwise only the 35 kinds in Buildings do.
        /// </summary>
        public static bool CanBuild(BuildingKind k) { return !Enabled || Buildings.Contains(k); }

        public static void Validate(StudySave s)
        {
            if (!Enabled) return;
            // Rejects a save not started in the demo, past the month cap, sandbox, under survival
            // rules, or on another difficulty; s must not be null.
            if (!s.demoOrigin || s.month > Months || s.sandbox || SurvivalRules.Active(s) || !DifficultyAllowed(s.difficulty))
                throw new InvalidDataException("体験版では、体験版で始めた6か月以内の記録を読み込めます。");
            // Throws as soon as any building has a kind that CanBuild refuses.
            if (s.buildings.Any(b => !CanBuild(b.kind)))
                throw new InvalidDataException("体験版では利用できない施設が含まれています。");
        }

        public static string ImportRoot
        {
            get
            {
                // Isolated storage keeps the source in DemoSource under the storage root;
                // otherwise it lives in FolderName under the persistent data path.
                return StudyStorage.IsIsolated
                    ? Path.Combine(StudyStorage.RootFolder, "DemoSource")
                    : Path.Combine(Application.persistentDataPath, FolderName);
            }
        }

        public static List<StudySaveEntry> ImportEntries()
        {
            var list = new List<StudySaveEntry>();
            // Returns an empty list while Enabled is true or when the import folder is missing.
            if (Enabled || !Directory.Exists(ImportRoot)) return list;
            var paths = new List<string> { Path.Combine(ImportRoot, "dralaro.json") };
            // Adds ten manual paths, slot-01.json to slot-10.json, since the format "00" pads to
            // two digits.
            for (int i = 1; i <= 10; i++) paths.Add(Path.Combine(ImportRoot, "Manual", "slot-" + i.ToString("00") + ".json"));
            string autos = Path.Combine(ImportRoot, "Auto");
            // Only subfolders named with exactly 32 hex digits are scanned, each adding
            // auto-1.json to auto-3.json.
            if (Directory.Exists(autos)) foreach (var d in Directory.GetDirectories(autos).Where(dir => Path.GetFileName(dir).Length == 32 && Path.GetFileName(dir).All(Uri.IsHexDigit)))
                for (int i = 1; i <= 3; i++) paths.Add(Path.Combine(d, "auto-" + i + ".json"));
            foreach (var p in paths.Where(File.Exists))
                try {
                    string raw = File.ReadAllText(p);
                    var s = StudyStorage.DecodeValidated(raw);
                    // Uses the same limits as Validate, but skips a failing save instead of
                    // throwing.
                    if (!s.demoOrigin || s.month > Months || s.sandbox || SurvivalRules.Active(s) || !DifficultyAllowed(s.difficulty)) continue;
                    // The token is the hash of the raw text, so Import can tell whether the file
                    // changed after listing.
                    list.Add(new StudySaveEntry { path=p, token=StudySaveLibrary.Hash(raw), save=s, exists=true });
                } catch (Exception) { }
            // Newest entries come first.
            return list.OrderByDescending(e => e.Time).ToList();
        }

        public static bool AlreadyImported(string townId)
        {
            // Looks through manual, auto and main-file entries for a valid save with the same
            // townId.
            return StudySaveLibrary.Manuals().Concat(StudySaveLibrary.Autos())
                .Append(StudySaveLibrary.Entry(StudyStorage.FileName, 0, false))
                .Any(e => e.Valid && e.save.townId == townId);
        }

        public static StudySaveEntry Import(StudySaveEntry source)
        {
            if (Enabled) throw new InvalidOperationException("引き継ぎは製品版から行ってください。");
            // Needs the same full path (case ignored) and the same hash, so a file edited since
            // listing finds no match.
            StudySaveEntry current = ImportEntries().FirstOrDefault(e => string.Equals(Path.GetFullPath(e.path), Path.GetFullPath(source.path), StringComparison.OrdinalIgnoreCase) && e.token == source.token);
            if (current == null) throw new IOException("体験版の記録が変更されたか、読み込めません。一覧を開き直してください。");
            return StudyStorage.Locked(() =>
            {
                if (AlreadyImported(current.save.townId)) throw new InvalidOperationException("この街は取り込み済みです。「つづきから」で製品版の記録を選んでください。");
                // Takes the first manual slot that has no file and is not a backup, so no existing
                // save is overwritten.
                StudySaveEntry m = StudySaveLibrary.Manuals().FirstOrDefault(e => !e.exists && !e.backup);
                if (m == null) throw new IOException("製品版の手動スロットに空きがありません。既存の記録は上書きしていません。");
                // The copy is tagged as a manual save with a label, written to the slot, and its
                // entry is read back from that path.
                StudySave copy = StudySaveLibrary.Snapshot(current.save, "manual", "体験版から引き継ぎ", 0);
                StudyStorage.SaveFile(m.path, copy, true);
                return StudySaveLibrary.Entry(m.path, m.slot, false);
            });
        }
    }
}
