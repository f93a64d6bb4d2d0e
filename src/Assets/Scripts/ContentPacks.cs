/*
 * Finds add-on content packs in two content roots, checks each pack.json manifest, and turns the
 * packs into save records, inn articles and textures for the game. Loading is lazy: most public
 * members call EnsureLoaded, which runs LoadRoots once until Clear resets the shared static state.
 * Settle copies each event whose conditions a finished month meets into the save's
 * ContentPackProgress. Articles later lists that month's pack news together with the recorded
 * events. Images are stored under "pack/image" keys that loading maps to files, and Image decodes
 * them on demand into a cache of at most eight entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace DralaRo
{
    /// <summary>
    /// Settle checks the min* thresholds against a finished month. after names another event in the
    /// same pack that must already be recorded in an earlier month, and requiredBuilding must spell
    /// a BuildingKind name exactly.
    /// </summary>
    [Serializable] public sealed class ContentPackEvent { public string id, title, speaker, text, body, image, requiredBuilding, after; public int minMonth, minNights, minDayVisitors; public long minProfit; }
    /// <summary>
    /// Validate keeps category between 1 and 4, and Articles shows the item only in the month given
    /// by month.
    /// </summary>
    [Serializable] public sealed class ContentPackNews { public string id, title, lead, body, image; public int month, category = 2; }
    /// <summary>
    /// Stores a copy of the event text, credits and pack title in the save, so the record no longer
    /// depends on the pack once it is granted.
    /// </summary>
    [Serializable] public sealed class ContentPackRecord { public string id, pack, title, speaker, text, body, image, credits; public int month, packVersion; public bool seen; public BusinessReport Report() { return new BusinessReport { id = id, title = title, speaker = speaker, text = text, month = month }; } }
    [Serializable] public sealed class ContentPackProgress { public int schema = 1; public List<ContentPackRecord> records = new List<ContentPackRecord>(); }

    /// <summary>Read-only, validated add-on content.</summary>
    public static class ContentPacks
    {
        private sealed class Pack { public ContentPackManifest manifest; public string folder; }
        private static readonly List<Pack> packs = new List<Pack>();
        /// <summary>
        /// Keys have the form "packId/imageId" and map to full file paths already checked by
        /// Inside. Entries exist only for packs that loaded without error.
        /// </summary>
        private static readonly Dictionary<string, string> imagePaths = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// A null value marks a failed or unknown key. It is cached like a hit so the same miss is
        /// not looked up again.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>(StringComparer.Ordinal);
        /// <summary>
        /// Holds the least recently used key first and is kept in step with the textures
        /// dictionary.
        /// </summary>
        private static readonly List<string> textureOrder = new List<string>();
        private static readonly List<string> diagnostics = new List<string>();
        private static bool loaded;
        /// <summary>
        /// When this is set, packs it rejects are skipped without a warning. When it is null, every
        /// valid pack is admitted.
        /// </summary>
        public static Func<string, bool> IsEntitled;

        /// <summary>
        /// Runs before any scene loads, so play sessions that skip the domain reload still start
        /// with no packs or textures.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reset() { Clear(); IsEntitled = null; }
        private static void Clear()
        {
            // Object.Destroy cannot be used in edit mode, so outside play mode textures are freed
            // with DestroyImmediate.
            foreach (Texture2D texture in textures.Values) if (texture != null) { if (Application.isPlaying) UnityEngine.Object.Destroy(texture); else UnityEngine.Object.DestroyImmediate(texture); }
            textures.Clear(); textureOrder.Clear(); imagePaths.Clear(); packs.Clear(); diagnostics.Clear(); loaded = false;
        }

        public static IReadOnlyList<string> Diagnostics { get { EnsureLoaded(); return diagnostics; } }
        public static IEnumerable<string> Credits { get { EnsureLoaded(); return packs.Select(p => p.manifest.title + " (" + p.manifest.id + " v" + p.manifest.version + ")\n" + p.manifest.credits); } }
        public static int LoadedCount { get { EnsureLoaded(); return packs.Count; } }
        /// <summary>
        /// Does not trigger loading, and counts only real textures, not cached misses.
        /// </summary>
        public static int CachedImageCount { get { return textures.Values.Count(t => t != null); } }
        private static void Warn(string text) { diagnostics.Add(text); Debug.LogWarning("ContentPacks: " + text); }
        /// <summary>
        /// Accepts 1 to 40 characters: a lowercase letter, then lowercase letters, digits, '_' or
        /// '-'. \z also rejects a trailing newline.
        /// </summary>
        private static bool Token(string value) { return value != null && Regex.IsMatch(value, @"\A[a-z][a-z0-9_-]{0,39}\z"); }
        /// <summary>
        /// A null value always fails, even when required is false. An optional value may be empty
        /// or blank, but it may never contain '&lt;' or '&gt;'.
        /// </summary>
        private static bool Plain(string value, int max, bool required = true) { return value != null && value.Length <= max && (!required || !string.IsNullOrWhiteSpace(value)) && !value.Contains('<') && !value.Contains('>'); }
        /// <summary>
        /// For example, pack "spa" and event "visit" give "addon.spa.visit".
        /// </summary>
        private static string Id(string pack, string local) { return "addon." + pack + "." + local; }
        private static string ImageId(string pack, string local) { return string.IsNullOrEmpty(local) ? null : pack + "/" + local; }
        private static void Require(bool condition, string message) { if (!condition) throw new InvalidDataException(message); }

        /// <summary>
        /// Returns the full path of relative inside folder, or throws InvalidDataException.
        /// </summary>
        private static string Inside(string folder, string relative)
        {
            // Rejects rooted paths, anything with a drive colon, and any "." or ".." segment. For
            // example, "img/../x.png" fails here.
            Require(!string.IsNullOrWhiteSpace(relative) && !Path.IsPathRooted(relative) && !relative.Contains(':') && !relative.Split(new[] { '/', '\\' }).Any(p => p == ".." || p == "."), "Invalid relative path");
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, full = Path.GetFullPath(Path.Combine(folder, relative));
            // The trailing separator on root stops "packs/a" from matching a sibling folder such
            // as "packs/ab".
            Require(full.StartsWith(root, StringComparison.OrdinalIgnoreCase), "Path outside pack");
            Require((new DirectoryInfo(folder).Attributes & FileAttributes.ReparsePoint) == 0, "Linked pack folder");
            string cursor = folder;
            // Checks each path segment that exists for a link. A segment that does not exist
            // passes here and fails later, when the file is read.
            foreach (string part in relative.Split(new[] { '/', '\\' })) { cursor = Path.Combine(cursor, part); if (File.Exists(cursor) || Directory.Exists(cursor)) Require((File.GetAttributes(cursor) & FileAttributes.ReparsePoint) == 0, "Linked pack file"); }
            return full;
        }

        /// <summary>
        /// Throws on the first rule that fails, and changes the manifest by replacing null arrays
        /// with empty ones.
        /// </summary>
        private static void Validate(ContentPackManifest m)
        {
            Require(m != null && m.schema == 1 && m.version > 0 && Token(m.id) && Plain(m.title, 80) && Plain(m.credits, 4000), "Unsupported schema or invalid pack header");
            if (m.images == null) m.images = new ContentPackImage[0]; if (m.events == null) m.events = new ContentPackEvent[0]; if (m.news == null) m.news = new ContentPackNews[0];
            Require(m.images.Length <= 64 && m.events.Length <= 64 && m.news.Length <= 64, "Pack too large");
            HashSet<string> assets = new HashSet<string>();
            // Checks only the file extension here; LoadRoots resolves each file path through
            // Inside.
            foreach (ContentPackImage image in m.images) Require(image != null && Token(image.id) && assets.Add(image.id) && image.file != null && image.file.EndsWith(".png", StringComparison.OrdinalIgnoreCase), "Invalid/duplicate image");
            // An empty image reference is allowed. Any other value must name an image declared in
            // this manifest.
            bool Image(string key) { return string.IsNullOrEmpty(key) || assets.Contains(key); }
            // News ids are added to this same set, so a news id may not repeat an event id.
            HashSet<string> ids = new HashSet<string>();
            foreach (ContentPackEvent e in m.events)
            {
                Require(e != null && Token(e.id) && ids.Add(e.id) && Plain(e.title, 80) && Plain(e.speaker, 20) && Plain(e.text, 160) && Plain(e.body, 6000) && Image(e.image) && e.minMonth >= 0 && e.minMonth < 1200 && e.minNights >= 0 && e.minDayVisitors >= 0 && e.minProfit >= 0, "Invalid/duplicate event");
                // TryParse also accepts numeric strings. "3" can parse to a defined kind, but its
                // ToString is the name and not "3", so it is rejected.
                if (!string.IsNullOrEmpty(e.requiredBuilding)) { BuildingKind kind; Require(Enum.TryParse(e.requiredBuilding, out kind) && Enum.IsDefined(typeof(BuildingKind), kind) && kind.ToString() == e.requiredBuilding, "Unknown building"); }
            }
            foreach (ContentPackEvent e in m.events)
            {
                HashSet<string> chain = new HashSet<string> { e.id }; ContentPackEvent next = e;
                // Follows the after links and fails on a missing id or a repeat. With a→b→a the
                // chain holds {a, b}, so adding a again fails; an event that names itself fails at
                // once.
                while (!string.IsNullOrEmpty(next.after)) { Require(ids.Contains(next.after) && chain.Add(next.after), "Missing/cyclic event prerequisite"); next = m.events.First(x => x.id == next.after); }
            }
            // Category must be between 1 and 4.
            foreach (ContentPackNews n in m.news) Require(n != null && Token(n.id) && ids.Add(n.id) && Plain(n.title, 80) && Plain(n.lead, 160) && Plain(n.body, 6000) && Image(n.image) && n.month >= 0 && n.month < 1200 && n.category >= 1 && n.category <= 4, "Invalid/duplicate news");
        }

        /// <summary>
        /// Looks in StreamingAssets/ContentPacks and in a ContentPacks folder next to the data
        /// folder. Distinct drops the second path when both resolve to the same text.
        /// </summary>
        private static void EnsureLoaded() { if (!loaded) LoadRoots(new[] { Path.Combine(Application.streamingAssetsPath, "ContentPacks"), Path.Combine(Path.GetDirectoryName(Application.dataPath), "ContentPacks") }); }
        private static void LoadRoots(IEnumerable<string> roots)
        {
            // Set first, so a root that throws still counts as loaded and is not scanned again on
            // every access.
            loaded = true;
            foreach (string root in roots.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    if (!Directory.Exists(root)) continue;
                    Require((File.GetAttributes(root) & FileAttributes.ReparsePoint) == 0, "Linked content root");
                    // Ordinal sorting fixes the load order, so when two packs share an id the
                    // first one loaded keeps it and the second gets a warning.
                    foreach (string folder in Directory.GetDirectories(root).OrderBy(p => p, StringComparer.Ordinal).Take(32))
                    try
                    {
                        // The limit of 32 packs counts across both roots.
                        if (packs.Count >= 32) break;
                        // Folders without a pack.json are skipped without a warning.
                        string manifestPath = Inside(folder, "pack.json"); if (!File.Exists(manifestPath)) continue;
                        Require(new FileInfo(manifestPath).Length <= 1024 * 1024, "Manifest exceeds 1 MB");
                        var manifest = JsonUtility.FromJson<ContentPackManifest>(File.ReadAllText(manifestPath));
                        Validate(manifest);
                        Require(!packs.Any(p => p.manifest.id == manifest.id), "Duplicate pack ID " + manifest.id);
                        // The entitlement check comes after validation and the duplicate check, so
                        // broken packs still produce warnings.
                        if (IsEntitled != null && !IsEntitled(manifest.id)) continue;
                        // Every image path is resolved before the pack is added. A bad path throws
                        // into the catch below, so no partial pack or image entries are left
                        // behind.
                        Dictionary<string, string> staged = manifest.images.ToDictionary(i => ImageId(manifest.id, i.id), i => Inside(folder, i.file));
                        packs.Add(new Pack { manifest = manifest, folder = folder });
                        foreach (var item in staged) imagePaths.Add(item.Key, item.Value);
                    }
                    catch (Exception e) { Warn(Path.GetFileName(folder) + ": " + e.Message); }
                }
                catch (Exception e) { Warn("Content root: " + e.Message); }
            }
        }

        /// <summary>
        /// Drops null records and records with no id, and keeps only the first record for each id,
        /// in the original order. A null contentPacks is left as it is.
        /// </summary>
        public static void Normalize(StudySave save) { if (save.contentPacks != null) save.contentPacks.records = (save.contentPacks.records ?? new List<ContentPackRecord>()).Where(r => r != null && !string.IsNullOrEmpty(r.id)).GroupBy(r => r.id).Select(g => g.First()).ToList(); }

        public static void Settle(StudySave save, MonthReport report)
        {
            // Only a report that is already in the save's history and belongs to a month before
            // the current one is settled.
            if (save == null || report == null || report.month >= save.month || !save.history.Contains(report)) return;
            EnsureLoaded(); if (packs.Count == 0) return;
            // Until the first event is granted this may be a temporary list. It is pointed at the
            // saved list after each add.
            List<ContentPackRecord> records = save.contentPacks?.records ?? new List<ContentPackRecord>();
            // Collects the building kinds counted as connected by StudyRules.Connected and not
            // fire-damaged.
            HashSet<string> active = StudyRules.Connected(save).Where(b => !b.fireDamaged).Select(b => b.kind.ToString()).ToHashSet(StringComparer.Ordinal);
            foreach (Pack pack in packs) foreach (ContentPackEvent e in pack.manifest.events)
            {
                string id = Id(pack.manifest.id, e.id);
                // An event is granted once, and a minProfit of 0 skips the profit check. The
                // prerequisite must be recorded in an earlier month, so a chain a→b grants a in
                // month 3 and b in month 4 at the earliest.
                if (records.Any(r => r.id == id) || report.month < e.minMonth || report.nights < e.minNights || (report.town?.dayVisitors ?? 0) < e.minDayVisitors || (e.minProfit > 0 && report.profit < e.minProfit) || (!string.IsNullOrEmpty(e.requiredBuilding) && !active.Contains(e.requiredBuilding)) || (!string.IsNullOrEmpty(e.after) && !records.Any(r => r.id == Id(pack.manifest.id, e.after) && r.month < report.month))) continue;
                // Copies the text, credits, title and version, then stores the record and passes
                // its report to BusinessReports.Remember.
                var record = new ContentPackRecord { id = id, pack = pack.manifest.title, packVersion = pack.manifest.version, title = e.title, speaker = e.speaker, text = e.text, body = e.body, image = ImageId(pack.manifest.id, e.image), credits = pack.manifest.credits, month = report.month };
                (save.contentPacks ?? (save.contentPacks = new ContentPackProgress())).records.Add(record); records = save.contentPacks.records; BusinessReports.Remember(save.storyEvents, record.Report());
            }
        }
        public static ContentPackRecord Recorded(StudySave s, string id) { return s.contentPacks?.records?.FirstOrDefault(r => r.id == id); }
        /// <summary>
        /// Returns the first unseen record in list order; nothing here sets seen.
        /// </summary>
        public static ContentPackRecord NextUnread(StudySave s) { return s.contentPacks?.records?.FirstOrDefault(r => !r.seen); }
        /// <summary>
        /// Runs lazily as it is enumerated. Static pack news comes first, then recorded events of
        /// the same month.
        /// </summary>
        public static IEnumerable<InnArticle> Articles(StudySave s, int month)
        {
            EnsureLoaded();
            foreach (Pack pack in packs) foreach (ContentPackNews n in pack.manifest.news.Where(n => n.month == month))
            {
                // The id includes the era and the month, while key keeps the stable addon id.
                var article = new InnArticle { id = "news1/" + ((int)s.era) + "/" + month + "/" + Id(pack.manifest.id, n.id), key = Id(pack.manifest.id, n.id), month = month, category = n.category, picture = 9, title = n.title, lead = n.lead, body = n.body, image = ImageId(pack.manifest.id, n.image), label = "追加コンテンツ・創作", source = pack.manifest.title + "\n" + pack.manifest.credits };
                yield return article;
            }
            // Pack news is still listed when the save has no progress.
            if (s.contentPacks?.records == null) yield break;
            foreach (ContentPackRecord r in s.contentPacks.records.Where(r => r.month == month))
            {
                // The lead is the speaker, a full-width colon, then the short text; category is
                // always 2.
                var article = new InnArticle { id = "news1/" + ((int)s.era) + "/" + month + "/" + r.id, key = r.id, month = month, category = 2, picture = 9, title = r.title, lead = r.speaker + "：" + r.text, body = r.body, image = r.image, label = "温泉街の追加イベント", source = r.pack + "\n" + r.credits };
                yield return article;
            }
        }
        // Small LRU cache: retain the primary selections without holding unlimited GPU memory.
        public static Texture2D Image(string key)
        {
            EnsureLoaded(); if (string.IsNullOrEmpty(key)) return null;
            // A hit moves the key to the end of the order, marking it as most recently used.
            Texture2D cached; if (textures.TryGetValue(key, out cached)) { textureOrder.Remove(key); textureOrder.Add(key); return cached; }
            Texture2D texture = null;
            // An unknown key leaves texture null and is cached as a miss without a warning.
            if (imagePaths.TryGetValue(key, out string path)) try
            {
                Require(File.Exists(path) && new FileInfo(path).Length <= 8 * 1024 * 1024, "Image missing or exceeds 8 MB");
                byte[] bytes = File.ReadAllBytes(path);
                // Reads a big-endian unsigned 32-bit number at the given byte offset.
                uint Number(int at) { return (uint)bytes[at] << 24 | (uint)bytes[at + 1] << 16 | (uint)bytes[at + 2] << 8 | bytes[at + 3]; }
                // Checks the first four bytes of the PNG signature and needs at least 24 bytes, so
                // the header width at offset 16 and height at offset 20 can be read.
                Require(bytes.Length >= 24 && bytes[0] == 137 && bytes[1] == 80 && bytes[2] == 78 && bytes[3] == 71, "Not a PNG");
                // Limits width and height to 1 through 2048 before any decoding.
                Require(Number(16) > 0 && Number(16) <= 2048 && Number(20) > 0 && Number(20) <= 2048, "Image exceeds 2048 pixels");
                // The 2×2 size is a placeholder that LoadImage replaces. Passing true to LoadImage
                // drops the CPU copy of the pixels.
                texture = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = "PackImage:" + key, filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
                Require(texture.LoadImage(bytes, true), "PNG decoding failed");
            }
            catch (Exception e) { if (texture != null) { if (Application.isPlaying) UnityEngine.Object.Destroy(texture); else UnityEngine.Object.DestroyImmediate(texture); } texture = null; Warn(key + ": " + e.Message); }
            // Evicts before inserting, so the cache holds at most 8 entries, misses included. With
            // 8 cached, a new key evicts the oldest and the count stays at 8.
            while (textureOrder.Count >= 8) { string oldest = textureOrder[0]; textureOrder.RemoveAt(0); if (textures[oldest] != null) { if (Application.isPlaying) UnityEngine.Object.Destroy(textures[oldest]); else UnityEngine.Object.DestroyImmediate(textures[oldest]); } textures.Remove(oldest); }
            // Cache misses too, so a broken reference cannot retry file I/O every rendered frame.
            textures[key] = texture; textureOrder.Add(key); return texture;
        }
    }

    /// <summary>Soft teal vertical wash that fades out towards the top.</summary>
    public sealed class DialogueInkWash : UnityEngine.UI.MaskableGraphic
    {
        /// <summary>
        /// Draws a vertical gradient from fixed tints, ignoring the Graphic's color. Fractions run
        /// from the bottom (0) to the top (1), where alpha reaches 0.
        /// </summary>
        protected override void OnPopulateMesh(UnityEngine.UI.VertexHelper mesh)
        {
            mesh.Clear(); Rect r = rectTransform.rect;
            AddRow(mesh,r,0f,new Color(.055f,.105f,.130f,.97f));
            AddRow(mesh,r,.29f,new Color(.071f,.140f,.160f,.95f));
            AddRow(mesh,r,.73f,new Color(.090f,.170f,.180f,.89f));
            AddRow(mesh,r,.87f,new Color(.110f,.180f,.180f,.66f));
            AddRow(mesh,r,1f,new Color(.120f,.190f,.190f,0f));
        }
        private static void AddRow(UnityEngine.UI.VertexHelper mesh,Rect r,float fraction,Color tint)
        {
            int start = mesh.currentVertCount; float y = Mathf.Lerp(r.yMin,r.yMax,fraction);
            mesh.AddVert(new Vector3(r.xMin,y),tint,Vector2.zero); mesh.AddVert(new Vector3(r.xMax,y),tint,Vector2.zero);
            // The first row has no row below it, so it adds vertices but no triangles.
            if (start < 2) return;
            // Joins the previous row's two vertices with this row's two, making one quad of two
            // triangles.
            mesh.AddTriangle(start - 2,start,start - 1); mesh.AddTriangle(start - 1,start,start + 1);
        }
    }
}
