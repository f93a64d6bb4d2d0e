/*
 * Keeps play records in ten manual slots and, per town folder, up to three rotating automatic
 * slots, all under StudyStorage.RootFolder. Each listed entry carries a SHA-256 token of its file
 * text, so a later read, overwrite or restore fails if the file changed after listing. Snapshot
 * clones the game state, clears the save metadata, fingerprints what remains, then stamps a new id
 * and UTC time; an automatic save is skipped when a slot of the same town already holds that
 * fingerprint. Checks and writes run inside StudyStorage.Locked. EnsureInitialized copies one
 * older single-file save into manual slot 1 and the continue file when no current data exists.
 * StudySavePreview renders a camera into a PNG that is stored as a thumbnail named by save id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace DralaRo
{
 /// <summary>遊び方の違うデータを別々に保護し、自動保存で手動記録を上書きしない。</summary>
 /// <remarks>旧 Saves/ の単一JSONは保存構造更新の時点でだけ、元ファイルを変えずに読み、
 /// 10枠の新しい領域へコピーする。街ごとの自動領域はJSONに保存された32文字の街IDに従い、街名では移動しない。
 /// 自動・手動領域はすべて既存の保存ルートの下に閉じ込める。</remarks>
 public sealed class StudySaveEntry
 {
  /// <summary>
  /// token is the hash of the file text at listing time, or "empty" when there was no file, and
  /// CheckEntry compares it later; error holds the message of a failed read, in which case save
  /// stays null.
  /// </summary>
  public string path,token,error;
  public StudySave save;
  /// <summary>
  /// backup comes from StudyStorage.ValidBackup, so a slot can appear as backup-only when its main
  /// file is missing or unreadable.
  /// </summary>
  public int slot; public bool automatic,exists,backup;
  public bool Valid=>save!=null;
  public DateTime Time
  {
   get
   {
    // Uses the savedUtc stamp in round-trip format, converted to local time. Without it, the file
    // write time is used, and MinValue if there is no file, so such entries sort last in Autos.
    if(save!=null&&DateTime.TryParse(save.savedUtc,null,System.Globalization.DateTimeStyles.RoundtripKind,out var when))return when.ToLocalTime();
    return File.Exists(path)?File.GetLastWriteTime(path):DateTime.MinValue;
   }
  }
  /// <summary>
  /// Survival is checked before sandbox. Without a save, the title tells apart an existing
  /// unreadable file, a backup only, and an empty slot.
  /// </summary>
  public string Title=>SurvivalRules.Active(save)?"[サバイバル] "+save.innName:save?.sandbox==true?"[検証] "+save.innName:save?.innName??(exists?"読み込めない記録":backup?"バックアップのみ":"空きスロット");
  /// <summary>
  /// Demo completion is checked before survival, sandbox and the normal month display.
  /// </summary>
  public string Date=>save==null?"":StudyDemo.Complete(save)?"体験版の6か月を終了":SurvivalRules.Active(save)?$"{save.month}か月終了 / "+SurvivalRules.Status(save):save.sandbox?"サンドボックス　"+StudyRules.Date(save.month):save.month<StudyRules.LastMonth?StudyRules.Date(save.month):"3年間の営業を終了";
 }

 public static partial class StudySaveLibrary
 {
  public const int ManualSlots=10, AutoSlots=3;
  public static string Hash(string text)
  {
   // Produces 64 lowercase hex characters; NormalizeIdentity keeps the first 32 of them as a town
   // id.
   using(SHA256 s=SHA256.Create())return BitConverter.ToString(s.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-","").ToLowerInvariant();
  }
  public static void NormalizeIdentity(StudySave save,string original=null)
  {
   // A town id that is not 32 lowercase hex characters is replaced by a hash prefix of the given
   // original text, or of the current JSON, so identical content yields the same id. The hash is
   // taken before the name is cleaned.
   if(!IsId(save.townId))save.townId=Hash(original??JsonUtility.ToJson(save)).Substring(0,32);
   save.innName=CleanName(save.innName);
  }
  /// <summary>
  /// Uppercase hex is rejected. A Guid in "N" format is 32 lowercase hex characters, so saveId
  /// values from Snapshot also pass.
  /// </summary>
  public static bool IsId(string id)=>id!=null&&id.Length==32&&id.All(c=>c>='0'&&c<='9'||c>='a'&&c<='f');
  public static string CleanName(string name)
  {
   name=(name??"").Replace("\n","").Replace("\r","").Trim();
   // For example, a name of only spaces becomes the default name, and a 30-character name keeps
   // its first 24 characters.
   return name.Length==0?"山あいの宿":name.Substring(0,Math.Min(24,name.Length));
  }
  public static StudySave Snapshot(StudySave source,string kind=null,string reason=null,long ordinal=0)
  {
   // NormalizeIdentity changes the source itself before it is cloned. All metadata is cleared
   // before hashing, so two snapshots of the same game state get equal fingerprints whatever their
   // time, kind or reason.
   NormalizeIdentity(source);StudySave c=StudyRules.Clone(source);c.saveId=null;c.savedUtc=null;c.saveKind=null;c.saveReason=null;c.saveFingerprint=null;c.saveOrdinal=0;
   // The fingerprint is computed before the id and the time are set, so neither of them affects
   // it.
   c.saveFingerprint=Hash(JsonUtility.ToJson(c));c.saveId=Guid.NewGuid().ToString("N");c.savedUtc=DateTime.UtcNow.ToString("O");
   c.saveKind=kind;c.saveReason=reason;c.saveOrdinal=ordinal;return c;
  }
  public static string ManualPath(int slot)
  {
   // Valid slots are 1 to 10; for example, slot 3 maps to Manual/slot-03.json.
   if(slot<1||slot>ManualSlots)throw new ArgumentOutOfRangeException(nameof(slot));
   return Path.Combine(StudyStorage.RootFolder,"Manual","slot-"+slot.ToString("00")+".json");
  }
  static string AutoFolder(string townId)
  {
   // The id check keeps the folder name to hex characters, so the path stays directly under Auto.
   if(!IsId(townId))throw new InvalidDataException("街の識別番号が不正です。");
   return Path.Combine(StudyStorage.RootFolder,"Auto",townId);
  }
  /// <summary>
  /// A missing file gives "empty", so saving into a slot listed as empty fails if a file has
  /// appeared there since.
  /// </summary>
  static string Token(string path)=>File.Exists(path)?Hash(File.ReadAllText(path)):"empty";
  public static StudySaveEntry Entry(string path,int slot,bool automatic=false)
  {
   StudySaveEntry e=new StudySaveEntry{path=path,slot=slot,automatic=automatic,exists=File.Exists(path)};
   // The token is taken before validation, so an unreadable file still gets a token and can be
   // overwritten or restored.
   try{e.token=Token(path);if(e.exists)e.save=StudyStorage.ReadValidated(path);}catch(Exception x){e.error=x.Message;}
   e.backup=StudyStorage.ValidBackup(path);return e;
  }
  /// <summary>
  /// Always returns ten entries, including empty slots.
  /// </summary>
  public static List<StudySaveEntry> Manuals()=>Enumerable.Range(1,ManualSlots).Select(i=>Entry(ManualPath(i),i,false)).ToList();
  public static List<StudySaveEntry> Autos()
  {
   string root=Path.Combine(StudyStorage.RootFolder,"Auto");if(!Directory.Exists(root))return new List<StudySaveEntry>();
   // Only folders named with a valid id are scanned. Slots with neither a file nor a backup are
   // dropped, and the rest are sorted newest first across all towns.
   return Directory.GetDirectories(root).Where(d=>IsId(Path.GetFileName(d))).SelectMany(d=>Enumerable.Range(1,AutoSlots).Select(i=>Entry(Path.Combine(d,"auto-"+i+".json"),i,true))).Where(e=>e.exists||e.backup).OrderByDescending(e=>e.Time).ToList();
  }
  static void CheckEntry(StudySaveEntry entry)
  {
   // Adding the separator to the root stops a sibling folder whose name starts with the root name
   // from passing the prefix check.
   string full=Path.GetFullPath(entry.path),root=Path.GetFullPath(StudyStorage.RootFolder)+Path.DirectorySeparatorChar;
   if(!full.StartsWith(root,StringComparison.OrdinalIgnoreCase)||!full.EndsWith(".json",StringComparison.OrdinalIgnoreCase))throw new InvalidDataException("保存先がライブラリの範囲外です。");
   // An entry that was never tokenised is rejected; otherwise the current file must hash to the
   // listed token.
   if(entry.token==null||Token(full)!=entry.token)throw new IOException("この記録は別の操作で変更されました。一覧を更新して、もう一度選んでください。");
  }
  public static StudySave SaveManual(int slot,string expectedToken,StudySave source,byte[] png)
  {
   // The token check, snapshot, thumbnail and file write all happen under one lock, with the
   // thumbnail written before the save file.
   return StudyStorage.Locked(()=>{string path=ManualPath(slot);CheckEntry(new StudySaveEntry{path=path,token=expectedToken});StudySave snapshot=Snapshot(source,"manual","手動保存",0);WriteThumbnail(snapshot,png);StudyStorage.SaveFile(path,snapshot);return snapshot;});
  }
  public static bool SaveAuto(StudySave source,byte[] png,string reason)
  {
   return StudyStorage.Locked(()=>SaveAutoUnlocked(source,png,reason));
  }
  static bool SaveAutoUnlocked(StudySave source,byte[] png,string reason,bool observeAchievements=true)
  {
   StudySave save=Snapshot(source,"auto",reason,0);string folder=AutoFolder(save.townId);
   List<StudySaveEntry> slots=Enumerable.Range(1,AutoSlots).Select(i=>Entry(Path.Combine(folder,"auto-"+i+".json"),i,true)).ToList();
   // A matching fingerprint means this state is already stored for the town; only a missing
   // thumbnail is added, and false tells the caller nothing new was saved.
   var same=slots.FirstOrDefault(e=>e.Valid&&e.save.saveFingerprint==save.saveFingerprint);
   if(same!=null){if(png!=null&&!File.Exists(ThumbnailPath(same.save)))WriteThumbnail(same.save,png);return false;}
   // The next ordinal is the highest valid one plus one; for example, slots holding 4, 5 and 6
   // give 7.
   save.saveOrdinal=(slots.Where(e=>e.Valid).Select(e=>e.save.saveOrdinal).DefaultIfEmpty(0).Max())+1;
   // An empty slot is used first. Otherwise, unreadable files sort first as long.MinValue, then
   // the oldest ordinal; for example, ordinals 5, 6 and 7 replace the slot holding 5.
   StudySaveEntry target=slots.FirstOrDefault(e=>!e.exists)??slots.OrderBy(e=>e.Valid?e.save.saveOrdinal:long.MinValue).First();
   WriteThumbnail(save,png);StudyStorage.SaveFile(target.path,save,observeAchievements);return true;
  }
  public static void ArchiveContinue()
  {
   // Called already inside the lock, so it uses the unlocked save directly. Invalid or unreadable
   // continue data is skipped so the switch can still go ahead, and achievement observation is
   // turned off for this archive write.
   StudyStorage.Locked(()=>{if(File.Exists(StudyStorage.FileName)){try{StudySave current=StudyStorage.Load();SaveAutoUnlocked(current,ReadThumbnail(current),"街を切り替える前",false);}catch(InvalidDataException){}catch(ArgumentException){}}return true;});
  }
  /// <summary>
  /// The token is checked again under the lock before reading, so a file changed after listing is
  /// refused.
  /// </summary>
  public static StudySave ReadEntry(StudySaveEntry entry)=>StudyStorage.Locked(()=>{CheckEntry(entry);return StudyStorage.ReadValidated(entry.path);});
  public static void RestoreEntry(StudySaveEntry entry)=>StudyStorage.Locked(()=>{CheckEntry(entry);StudyStorage.RestoreFile(entry.path);return true;});

  /// <summary>
  /// Returns null unless saveId is a 32-hex id; EnsureThumbnail checks for this before writing.
  /// </summary>
  static string ThumbnailPath(StudySave save)=>IsId(save?.saveId)?Path.Combine(StudyStorage.RootFolder,"Thumbnails",save.saveId+".png"):null;
  internal static void WriteThumbnail(StudySave save,byte[] png)
  {
   // A null or empty image writes nothing.
   if(png==null||png.Length==0)return;string path=ThumbnailPath(save);Directory.CreateDirectory(Path.GetDirectoryName(path));File.WriteAllBytes(path,png);
  }
  public static byte[] ReadThumbnail(StudySave save)
  {
   string path=ThumbnailPath(save);if(path!=null&&File.Exists(path))return File.ReadAllBytes(path);
   // A continue save with no thumbnail of its own borrows one from any manual or automatic entry
   // of the same town with the same fingerprint. This lists and hashes every slot file.
   if(save?.saveKind=="continue"&&!string.IsNullOrEmpty(save.saveFingerprint))
    foreach(var entry in Manuals().Concat(Autos()).Where(e=>e.Valid&&e.save.townId==save.townId&&e.save.saveFingerprint==save.saveFingerprint))
    {
     path=ThumbnailPath(entry.save);if(path!=null&&File.Exists(path))return File.ReadAllBytes(path);
    }
   return null;
  }
  public static void EnsureThumbnail(StudySave save,byte[] png)
  {
   // File existence is checked again inside the lock, so a thumbnail written meanwhile is kept.
   if(ThumbnailPath(save)!=null&&png!=null)StudyStorage.Locked(()=>{if(!File.Exists(ThumbnailPath(save)))WriteThumbnail(save,png);return true;});
  }

  public static void EnsureInitialized(IEnumerable<string> explicitLegacyPaths=null)
  {
   StudyStorage.ResumeReset();
   StudyStorage.Locked(()=>
   {
    // After a reset, no migration takes place.
    if(StudyStorage.WasReset)return true;
    string marker=Path.Combine(StudyStorage.RootFolder,"migration-v1.txt");
    // Migration runs only when there is no continue file, no continue backup, no manual file or
    // backup, and no automatic entry; the marker file is not consulted.
    if(File.Exists(StudyStorage.FileName)||File.Exists(StudyStorage.BackupFileName)||Manuals().Any(e=>e.exists||e.backup)||Autos().Count>0)return true;
    // Explicit paths take precedence; isolated storage and the demo search no default locations.
    var legacy=explicitLegacyPaths??((StudyStorage.IsIsolated||StudyDemo.Enabled)?(IEnumerable<string>)Array.Empty<string>():LegacyPaths());
    // A candidate counts if its main file or its .bak exists. Duplicates are removed
    // case-insensitively, candidates are ordered by the newer write time of the main file (or the
    // .bak when the main file is missing), and only the first is imported.
    var found=legacy.Where(p=>File.Exists(p)||File.Exists(p+".bak")).Distinct(StringComparer.OrdinalIgnoreCase).OrderByDescending(p=>File.GetLastWriteTimeUtc(File.Exists(p)?p:p+".bak")).ToList();
    if(found.Count>0)
    {
     // The folder name joins a UTC timestamp with 8 hex characters, so repeated imports get
     // separate folders.
     string source=found[0],folder=Path.Combine(StudyStorage.RootFolder,"LegacyImports",DateTime.UtcNow.ToString("yyyyMMdd-HHmmss")+"-"+Guid.NewGuid().ToString("N").Substring(0,8));
     // Copies of the source files, plus its path, are kept here; the source files are only read.
     Directory.CreateDirectory(folder);if(File.Exists(source))File.Copy(source,Path.Combine(folder,"dralaro.json"));if(File.Exists(source+".bak"))File.Copy(source+".bak",Path.Combine(folder,"dralaro.json.bak"));File.WriteAllText(Path.Combine(folder,"source.txt"),source);
     string text=File.Exists(source)?File.ReadAllText(source):null;try
     {
      // A backup-only source, like invalid or undecodable data, goes to CopyUnreadable, which
      // copies the raw files without decoding them.
      if(text==null)throw new InvalidDataException("バックアップのみの記録です。復元を選んでください。");StudySave save=Snapshot(StudyStorage.DecodeValidated(text),"manual","以前の版から引き継ぎ",0);
      // Snapshot stamps the current time, so a legacy save without its own time takes the source
      // file's write time instead.
      if(string.IsNullOrEmpty(JsonUtility.FromJson<StudySave>(text).savedUtc))save.savedUtc=File.GetLastWriteTimeUtc(source).ToString("O");
      // The same snapshot becomes manual slot 1 and the continue file.
      StudyStorage.SaveFile(ManualPath(1),save);StudyStorage.SaveFile(StudyStorage.FileName,save);
     }catch(InvalidDataException){CopyUnreadable(source);}catch(ArgumentException){CopyUnreadable(source);}
    }
    // The marker is written whether or not a legacy file was found.
    File.WriteAllText(marker,"SaveLibrary-v1 initialized "+DateTime.UtcNow.ToString("O")+"\nOriginal files were not modified.");return true;
   });
  }
  static void CopyUnreadable(string source)
  {
   Directory.CreateDirectory(Path.GetDirectoryName(ManualPath(1)));if(File.Exists(source)){File.Copy(source,ManualPath(1));File.Copy(source,StudyStorage.FileName);}if(File.Exists(source+".bak")){File.Copy(source+".bak",ManualPath(1)+".bak");File.Copy(source+".bak",StudyStorage.BackupFileName);}
  }
  static IEnumerable<string> LegacyPaths()
  {
   // In the editor the search starts at the working directory; in a player build it starts at the
   // folder that contains the data folder.
   return DiscoverLegacyPaths(Application.isEditor?Directory.GetCurrentDirectory():Path.GetDirectoryName(Application.dataPath),Application.isEditor);
  }
  /// <summary>旧データ候補のパスだけを列挙する。ファイルの内容は見ず、編集・上書きもしない。</summary>
  public static IEnumerable<string> DiscoverLegacyPaths(string local,bool editor)
  {
   yield return Path.Combine(local,"Saves","dralaro.json");
   // In the editor, Builds is under the base folder. In a player build, the parent folder is used
   // only if it is named Builds; otherwise only the local path is returned.
   string builds=editor?Path.Combine(local,"Builds"):string.Equals(Directory.GetParent(local)?.Name,"Builds",StringComparison.OrdinalIgnoreCase)?Directory.GetParent(local).FullName:null;
   if(builds==null)yield break;
   foreach(string release in new[]{"WindowsCurrent","WindowsOld"})
    {
     string candidate=Path.Combine(builds,release,"Saves","dralaro.json");
     // Skips a release path equal to the local one, for example when running from
     // Builds/WindowsCurrent.
     if(!string.Equals(candidate,Path.Combine(local,"Saves","dralaro.json"),StringComparison.OrdinalIgnoreCase))yield return candidate;
    }
  }
 }

 /// <summary>保存対象カメラの見た目を16:9のPNGにする。</summary>
 public static class StudySavePreview
 {
  public static byte[] Capture(Camera camera)
  {
   if(camera==null)return null;
   // The camera and render-target state saved here is restored in the finally block.
   RenderTexture oldTarget=camera.targetTexture,oldActive=RenderTexture.active;Rect oldRect=camera.rect;float oldAspect=camera.aspect;
   RenderTexture tmp=RenderTexture.GetTemporary(640,360,24,RenderTextureFormat.ARGB32);Texture2D image=null;
   // The finally block restores the camera. If the old aspect matched the pixel ratio, the camera
   // goes back to automatic aspect; then the temporary texture is released and the image
   // destroyed, even when an exception occurs.
   try
   {
    // A full viewport and a fixed 16:9 aspect make the render fill the 640x360 target whatever the
    // camera's screen rect.
    camera.rect=new Rect(0,0,1,1);camera.aspect=16f/9f;camera.targetTexture=tmp;camera.Render();RenderTexture.active=tmp;
    // ReadPixels reads from RenderTexture.active, which is why tmp was made active just before.
    image=new Texture2D(640,360,TextureFormat.RGB24,false);image.ReadPixels(new Rect(0,0,640,360),0,0);image.Apply();return image.EncodeToPNG();
   }finally{camera.targetTexture=oldTarget;camera.rect=oldRect;if(Mathf.Approximately(oldAspect,(float)camera.pixelWidth/camera.pixelHeight))camera.ResetAspect();else camera.aspect=oldAspect;RenderTexture.active=oldActive;RenderTexture.ReleaseTemporary(tmp);if(image!=null)UnityEngine.Object.Destroy(image);}
  }
 }
}
