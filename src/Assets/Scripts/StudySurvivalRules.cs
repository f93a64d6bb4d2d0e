/*
 * Runs a monthly elimination contest between the player's inn and 99 generated rival inns, plus a
 * shared cache of procedurally drawn UI sprites. Create seeds the rivals. Each month Prepare
 * builds a ranked round from the player's assessment and simulated rival spending without touching
 * the save, and Commit then copies rival state and the outcome back. Commit advances
 * survival.rounds to month+1, which is the exact precondition of the next Prepare, so the two
 * calls must pair once per month. Rivals knocked out accumulate per style in lostStyles, which
 * ExtraDemand turns into extra demand for the player. Validate replays every stored round with the
 * same ranking and cutoff rules, and SurvivalUnlock records in a profile file that a qualifying
 * cleared save exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    public static class StudyWarmUiSkin
    {
        /// <summary>
        /// The property getters create sprites lazily and share them; users counts Retain calls so
        /// that Release frees them only when the last holder lets go.
        /// </summary>
        static Sprite paper, wood, seal, backdrop; static int users;
        public static void Retain(){users++;}
        public static Sprite Paper{get{return paper!=null?paper:paper=Make("Washi status plaque",false,false,true);}}
        public static Sprite Wood{get{return wood!=null?wood:wood=Make("Pale wood button",true,false,true);}}
        public static Sprite Seal{get{return seal!=null?seal:seal=Make("Raised paper medallion",false,true,true);}}
        public static Sprite Backdrop{get{return backdrop!=null?backdrop:backdrop=Make("Washi header rail",false,false,false);}}
        /// <summary>
        /// Integer hash of the pixel coordinates; multiplication wraps on overflow, and the low 16
        /// bits are scaled to 0..1.
        /// </summary>
        static float Noise(int x,int y){int h=x*374761393+y*668265263+7193;return (uint)((h^(h>>13))*1274126177&65535)/65535f;}
        static Sprite Make(string title,bool timber,bool round,bool framed)
        {
            Color[] pixels=new Color[128*128];
            for(int y=0;y<128;y++)for(int x=0;x<128;x++)
            {
                float px=x+.5f,py=y+.5f;
                // Inset is the distance in pixels inside the shape's edge: a circle of radius 63,
                // or a rectangle with a flat core of 54 either side of centre and corners rounded
                // to radius 10. For example, x=0, y=64 gives px=.5, so 9.5 past the core and an
                // inset of .5.
                float inset=round?63f-Vector2.Distance(new Vector2(px,py),new Vector2(64,64)):10f-Mathf.Sqrt(Mathf.Pow(Mathf.Max(Mathf.Abs(px-64)-54,0f),2)+Mathf.Pow(Mathf.Max(Mathf.Abs(py-64)-54,0f),2));
                float grain=timber?(Mathf.Sin(y*.58f+Mathf.Sin(x*.035f)*1.9f)*.022f+Mathf.Sin(y*1.62f+x*.017f)*.012f):0,noise=(Noise(x,y)-.5f)*(timber?.025f:.055f);
                // Coarser coordinates (x/4, y/2) make each darker speck cover a 4 by 2 pixel block
                // on non-timber surfaces.
                if(!timber && Noise(x/4,y/2)>.87f)noise-=.025f;
                float light=Mathf.Clamp01(.975f+grain+noise);Color c=new Color(light,light*.985f,light*.94f,1);
                if(framed)
                {
                    // The border colour fills the outermost 4 pixels on timber and 1.5 pixels
                    // otherwise; timber also gets darker rows at the bottom and lighter rows at
                    // the top.
                    if(inset<(timber?4:1.5f))c=timber?new Color(.37f,.23f,.13f,1):new Color(.7f,.73f,.66f,1);
                    else if(timber && y<10)c=new Color(.69f,.49f,.28f,1);
                    else if(timber && py>117)c=new Color(1f,.985f,.86f,1);
                    // Alpha follows the inset, so edge pixels fade and anything outside the shape
                    // is transparent; unframed sprites stay fully opaque.
                    c.a=Mathf.Clamp01(inset);
                }
                pixels[y*128+x]=c;
            }
            // HideAndDontSave keeps the texture out of scene saving and unloading, so only Release
            // destroys it.
            Texture2D tex=new Texture2D(128,128,TextureFormat.RGBA32,false){name=title,hideFlags=HideFlags.HideAndDontSave};
            // SetPixels must come before Apply; the second Apply argument makes the texture
            // non-readable, so it cannot be redrawn afterwards.
            tex.filterMode=FilterMode.Bilinear;tex.wrapMode=TextureWrapMode.Repeat;tex.SetPixels(pixels);tex.Apply(false,true);
            // Only framed rectangles get a 14 pixel nine-slice border, so they stretch without
            // distorting corners; circles and the unframed backdrop scale whole.
            Sprite s=Sprite.Create(tex,new Rect(0,0,128,128),new Vector2(.5f,.5f),100f,0,SpriteMeshType.FullRect,framed&&!round?new Vector4(14,14,14,14):Vector4.zero);
            s.name=title;s.hideFlags=HideFlags.HideAndDontSave;return s;
        }
        public static void Release()
        {
            // The count is clamped at zero, so extra Release calls cannot push it negative.
            users=Mathf.Max(0,users-1);if(users>0)return;
            // The texture is destroyed separately because destroying a Sprite does not destroy its
            // texture.
            foreach(Sprite s in new[]{paper,wood,seal,backdrop})if(s!=null){UnityEngine.Object.Destroy(s.texture);UnityEngine.Object.Destroy(s);}
            // Clearing the fields lets the getters rebuild the sprites on the next use.
            backdrop=seal=wood=paper=null;
        }
    }
    [Serializable] public sealed class SurvivalRival
    {
        public int id,style,eliminatedMonth;
        public string name; public int[] points; public long cash,invested;
    }
    [Serializable] public sealed class SurvivalEntry
    {
        public int id,rank,style;
        public string name,investment; public int[] points; public long cash,invested;
        public bool eliminated;
        /// <summary>
        /// Total sums all six axes; ranking, cutoffs and rival spending all compare this value.
        /// </summary>
        public int Total{get{return points.Sum();}}
    }
    [Serializable] public sealed class SurvivalRound
    {
        public int schema,month,before,remaining,cutoff,eliminated;
        public int transferredDemand;
        public bool grace,final;
        public SurvivalOutcome outcome;
        public List<SurvivalEntry> entries=new List<SurvivalEntry>();
        /// <summary>
        /// The player is always the entry with id 0; First throws if a round lacks it.
        /// </summary>
        public SurvivalEntry Player{get{return entries.First(e=>e.id==0);}}
    }
    [Serializable] public sealed class SurvivalState
    {
        public int schema,rounds,balanceVersion;
        public SurvivalOutcome outcome;
        public List<SurvivalRival> rivals=new List<SurvivalRival>();
        public int[] lostStyles=new int[6];
    }
    public static class SurvivalRules
    {
        /// <summary>
        /// Months 0 to 2 cut nobody and month 12 is the final; FinalMonth is the month value
        /// reached after the final round commits.
        /// </summary>
        public const int GraceMonths=3,FinalMonth=13;
        public static bool Active(StudySave s){return s!=null && s.survival!=null && s.survival.schema==1;}
        /// <summary>
        /// Survival saves end when the outcome leaves Running; other non-sandbox saves end at
        /// StudyRules.LastMonth.
        /// </summary>
        public static bool Ended(StudySave s){return Active(s)?s.survival.outcome!=SurvivalOutcome.Running:s!=null && !s.sandbox && s.month>=StudyRules.LastMonth;}
        public static SurvivalRound Last(StudySave s){return Active(s)?s.history.LastOrDefault()?.survival:null;}
        /// <summary>
        /// Counts rivals never eliminated, plus one for the player unless the run ended without a
        /// win. After a final win this gives 0 rivals plus 1.
        /// </summary>
        public static int Remaining(StudySave s){return Active(s)?s.survival.rivals.Count(r=>r.eliminatedMonth==0)+(Ended(s)&&s.survival.outcome!=SurvivalOutcome.Winner?0:1):0;}
        public static string Status(StudySave s)
        {
            if(!Active(s))return "";
            switch(s.survival.outcome)
            {
                case SurvivalOutcome.Winner: return "総合優勝";
                case SurvivalOutcome.Eliminated: return "予選脱落";
                case SurvivalOutcome.Bankrupt: return "資金不足で終了";
                case SurvivalOutcome.Finalist: return "決勝終了";
                // Months 0 to 2 show a preparation count, month 12 the final, and later months a
                // round number of month minus 2, so month 3 is round 1.
                default: return s.month<GraceMonths?"準備 "+(s.month+1)+"/3か月目":s.month==12?"決勝月":"第"+(s.month-2)+"回 脱落審査";
            }
        }
        public static StudySave New(int? seed=null) { return Create(seed, 2); }
        internal static StudySave Create(int? seed, int balanceVersion)
        {
            var s=StudySave.New(seed);
            // Balance version 2, the default from New, uses the Storm difficulty; any other
            // version uses Standard.
            JapanEconomy.Configure(s,EconomyEra.Contemporary,balanceVersion>=2?EconomyDifficulty.Storm:EconomyDifficulty.Standard);
            s.cash=10000000;s.innName="挑戦者の宿";
            s.survival=new SurvivalState{schema=1,balanceVersion=balanceVersion};
            // The rival generator is seeded from the same seed, or the terrain seed, so a given
            // seed always produces the same field.
            var rng=new System.Random(seed??s.terrain.seed);
            string[] first={"月見","白樺","夕凪","こもれび","湯の峰","山桜","朝霧","星見","清流","花咲","水鏡"};
            string[] second={"亭","荘","庵","館","の宿","温泉","ホテル","別邸","楼"};
            // Ids run 1 to 99 and style cycles through 0 to 5. Names pair first[(i-1)%11] with
            // second[(i-1)/11]; i=99 gives indices 10 and 8, so all 11×9 names are distinct.
            for(int i=1;i<=99;i++)
            {
                int style=(i-1)%6;
                // Each axis is drawn from 48 to 66 (version 2) or 40 to 58, since Next excludes
                // its upper bound, plus 14 on the rival's own style. Starting cash ranges from
                // 1,500,000 to 2,450,000.
                var points=Enumerable.Range(0,6).Select(k=>rng.Next(balanceVersion>=2?48:40,balanceVersion>=2?67:59)+(k==style?14:0)).ToArray();
                s.survival.rivals.Add(new SurvivalRival{id=i,style=style,name=first[(i-1)%first.Length]+second[(i-1)/first.Length],points=points,cash=1500000+rng.Next(20)*50000});
            }
            return s;
        }
        public static int ExtraDemand(StudySave s,int baseline)
        {
            if(!Active(s)||Ended(s)||baseline<=0)return 0;
            int[] lost=s.survival.lostStyles;
            // Maps the player's purpose target to a style index, with Walking and Play both
            // mapping to 4; any other target gives -1 and only the general share.
            int category=ServicePolicyRules.Current(s).purposeTarget==ServicePurposeTarget.HotSpring?1:ServicePolicyRules.Current(s).purposeTarget==ServicePurposeTarget.Food?2:ServicePolicyRules.Current(s).purposeTarget==ServicePurposeTarget.Quiet?0:ServicePolicyRules.Current(s).purposeTarget==ServicePurposeTarget.Work?3:ServicePolicyRules.Current(s).purposeTarget==ServicePurposeTarget.Walking?4:ServicePolicyRules.Current(s).purposeTarget==ServicePurposeTarget.Play?4:ServicePolicyRules.Current(s).purposeTarget==ServicePurposeTarget.Value?5:-1;
            // Share is 0.25% per eliminated rival plus 0.7% per eliminated rival of the matching
            // style, capped at 40%. With 30 lost, 5 matching and a baseline of 1000:
            // .075+.035=.11, giving 110.
            float share=Mathf.Min(.4f,lost.Sum()*.0025f+(category>=0?lost[category]*.007f:0));return Mathf.RoundToInt(baseline*share);
        }
        public static SurvivalRound Prepare(StudySave s,MonthReport r)
        {
            if(!Active(s))return null;
            // Prepare may run only once per month, before Commit, and needs a valid assessment.
            if(Ended(s)||s.survival.rounds!=s.month||r.assessment==null||!r.assessment.Valid)throw new InvalidOperationException("サバイバルの月次状態が不正です。");
            var round=new SurvivalRound{schema=1,month=s.month,grace=s.month<GraceMonths,final=s.month==12,transferredDemand=r.survivalExtraDemand};
            // Player cash includes this month's settlement, so bankruptcy is judged on cash after
            // settlement.
            round.entries.Add(new SurvivalEntry{id=0,name=s.innName,points=(int[])r.assessment.points.Clone(),cash=s.cash+r.SettlementCashChange,investment="あなたの営業実績"});
            foreach(SurvivalRival source in s.survival.rivals.Where(v=>v.eliminatedMonth==0))
            {
                // Points are cloned so the simulation leaves the saved rival unchanged until
                // Commit copies the result back.
                SurvivalEntry e=new SurvivalEntry{id=source.id,name=source.name,style=source.style,points=(int[])source.points.Clone(),cash=source.cash,invested=source.invested};
                bool recalibrated=s.survival.balanceVersion>=2;
                long income=(recalibrated?360000:300000)+source.id%7*20000;e.cash+=income;
                // Each step costs 30,000 and must leave 700,000 in reserve. For example, version 2
                // with id 12 earns 460,000; starting from 1,000,000 it can afford 25 steps, but
                // its base budget of 10+2 limits it to 12.
                int budget=Math.Min((recalibrated?10:8)+source.id%5,(int)Math.Max(0,(e.cash-700000)/30000));
                int invested=0;
                for(int j=0;j<budget;j++)
                {
                    // Recalibrated rivals stop improving once their total reaches 520 plus 4 per
                    // (id mod 7).
                    if(recalibrated && e.Total>=520+source.id%7*4)break;
                    // Every third step raises the rival's own style while it is below 96; other
                    // steps raise its weakest axis, taking the first one on a tie.
                    int axis=j%3==0 && e.points[e.style]<96?e.style:Array.IndexOf(e.points,e.points.Min());
                    // The loop stops as soon as the chosen axis is already 96, so spending never
                    // pushes a point past 96.
                    if(e.points[axis]>=96)break;e.points[axis]++;invested++;
                }
                e.cash-=invested*30000;e.invested+=invested*30000;e.investment=InnCompetition.Categories[e.style]+"を軸に設備・人材へ "+StudyRules.Money(invested*30000);
                round.entries.Add(e);
            }
            // Rank also sorts the entries, which the cutoff lookup below relies on.
            round.before=round.entries.Count;Rank(round.entries);
            if(round.final)
            {
                // In the final the cutoff is the top total, and everyone without rank 1 is
                // eliminated; tied leaders all keep rank 1.
                round.cutoff=round.entries.Max(e=>e.Total);foreach(var e in round.entries)e.eliminated=e.rank!=1;
            }
            else if(!round.grace)
            {
                // The cutoff is the total at position count-10 in rank order, and only totals
                // strictly below it are cut, so ties survive. With 100 entries, entries[89] sets
                // the cutoff and at most 10 fall. With 11 or fewer, everyone below the leader's
                // total falls.
                int cut=Math.Max(1,round.entries.Count-10);round.cutoff=round.entries[cut-1].Total;
                foreach(var e in round.entries)e.eliminated=e.Total<round.cutoff;
            }
            var player=round.Player;
            // Bankruptcy is checked first and overrides both the final result and ordinary
            // elimination.
            if(player.cash<=0){player.eliminated=true;round.outcome=SurvivalOutcome.Bankrupt;}
            else if(round.final){round.outcome=player.rank==1?SurvivalOutcome.Winner:SurvivalOutcome.Finalist;}
            else if(player.eliminated){round.outcome=SurvivalOutcome.Eliminated;}
            round.eliminated=round.entries.Count(e=>e.eliminated);round.remaining=round.before-round.eliminated;
            return round;
        }
        public static void Rank(List<SurvivalEntry> entries)
        {
            // Ties share a rank of 1 plus the number of strictly higher totals, so totals 300,
            // 300, 290 rank 1, 1, 3.
            foreach(var e in entries)e.rank=1+entries.Count(other=>other.Total>e.Total);
            // Ordering by rank and then id makes the order deterministic among tied entries.
            entries.Sort((a,b)=>a.rank!=b.rank?a.rank.CompareTo(b.rank):a.id.CompareTo(b.id));
        }
        public static void Commit(StudySave s,MonthReport r,SurvivalRound round)
        {
            // Prepare returns null when survival is inactive, so Commit then does nothing.
            if(round==null)return;
            foreach(var e in round.entries.Where(e=>e.id!=0))
            {
                var source=s.survival.rivals.First(v=>v.id==e.id);
                source.points=(int[])e.points.Clone();source.cash=e.cash;source.invested=e.invested;
                // The elimination month is stored as month+1 so that 0 can mean still in play;
                // lostStyles feeds ExtraDemand.
                if(e.eliminated){source.eliminatedMonth=round.month+1;s.survival.lostStyles[source.style]++;}
            }
            // Advancing rounds to month+1 satisfies the precondition of the next Prepare.
            r.survival=round;s.survival.rounds=round.month+1;s.survival.outcome=round.outcome;
        }
        public static void Validate(StudySave s)
        {
            // Saves without a survival block, or with schema 0, skip every check.
            if(s.survival==null || s.survival.schema==0)return;
            var v=s.survival;bool bad=v.schema!=1 || (v.balanceVersion!=0 && v.balanceVersion!=2) || s.sandbox || s.month>FinalMonth || v.rounds!=s.month || !Enum.IsDefined(typeof(SurvivalOutcome),v.outcome) || v.rivals?.Count!=99 || v.lostStyles==null || v.lostStyles.Length!=6;
            bad=bad||v.rivals.Any(r=>r==null || r.id<1 || r.id>99 || r.style<0 || r.style>5 || string.IsNullOrEmpty(r.name) || r.points?.Length!=6 || r.points.Any(p=>p<0 || p>100) || r.cash<0 || r.invested<0 || r.eliminatedMonth<0 || r.eliminatedMonth>s.month);
            bad=bad||v.rivals.Select(r=>r.id).Distinct().Count()!=99;
            // lostStyles must equal, style by style, the number of rivals with an elimination
            // month.
            bad=bad||Enumerable.Range(0,6).Any(i=>v.lostStyles[i]!=v.rivals.Count(r=>r.style==i && r.eliminatedMonth>0));
            // There must be one history entry per month, each carrying a round for that month.
            bad=bad||s.history.Count!=s.month || s.history.Where((r,i)=>r.month!=i || r.survival?.schema!=1 || r.survival.month!=i || r.survival.entries==null || r.survival.entries.Count<1).Any();
            if(!bad && s.month>0){var last=Last(s);bad|=last.outcome!=v.outcome || last.entries.Count(e=>e.id==0)!=1 || last.entries.Any(e=>e.points?.Length!=6 || e.points.Any(p=>p<0 || p>100)) || last.remaining!=Remaining(s);}
            bad|=(s.month==FinalMonth && v.outcome==SurvivalOutcome.Running) || (s.month==0 && v.outcome!=SurvivalOutcome.Running);
            if(!bad)
            {
                // Play starts with ids 0 to 99, the player plus all rivals; each round must list
                // exactly that set, and its survivors become the set for the next round.
                var alive=Enumerable.Range(0,100).ToHashSet();
                for(int i=0;i<s.history.Count && !bad;i++)
                {
                    var round=s.history[i].survival;
                    bad=round.before!=alive.Count || round.entries.Count!=alive.Count || round.entries.Any(e=>e==null) || !alive.SetEquals(round.entries.Select(e=>e.id));
                    if(bad)break;
                    bad=round.entries.Any(e=>e.points?.Length!=6 || e.points.Any(p=>p<0 || p>100)) ||
                        round.grace!=(i<GraceMonths) || round.final!=(i==12);
                    if(bad)break;
                    var ranked=round.entries.OrderByDescending(e=>e.Total).ToArray();
                    // Recomputes the cutoff the same way Prepare does: top total in the final, 0
                    // during grace, and otherwise position count-10.
                    int cutoff=round.final?ranked[0].Total:round.grace?0:ranked[Math.Max(1,ranked.Length-10)-1].Total;
                    // An entry must be eliminated exactly when it falls below a non-grace cutoff,
                    // or when it is the player with cash of zero or less.
                    bad=round.cutoff!=cutoff || round.entries.Any(e=>e.rank!=1+round.entries.Count(other=>other.Total>e.Total) || e.eliminated!=(!round.grace && e.Total<cutoff || e.id==0 && !(e.cash>0)));
                    if(bad)break;
                    var player=round.Player;SurvivalOutcome expected=player.cash<=0?SurvivalOutcome.Bankrupt:round.final?(player.rank==1?SurvivalOutcome.Winner:SurvivalOutcome.Finalist):player.eliminated?SurvivalOutcome.Eliminated:SurvivalOutcome.Running;
                    // Only the latest round may carry an outcome other than Running.
                    bad=round.outcome!=expected || (i<s.month-1 && round.outcome!=SurvivalOutcome.Running) || round.eliminated!=round.entries.Count(e=>e.eliminated) || round.remaining!=round.before-round.eliminated;
                    alive=round.entries.Where(e=>!e.eliminated).Select(e=>e.id).ToHashSet();
                }
                if(!bad && s.month>0)foreach(var source in v.rivals)
                {
                    // Each rival's saved state must match its last appearance in history.
                    var stored=s.history.SelectMany(r=>r.survival.entries).Last(e=>e.id==source.id);
                    // The actual elimination month is one past the first round that marked the
                    // rival eliminated, or 0 if none did.
                    int actual=s.history.Where(r=>r.survival.entries.Any(e=>e.id==source.id && e.eliminated)).Select(r=>r.month+1).FirstOrDefault();
                    if(source.eliminatedMonth!=actual || !source.points.SequenceEqual(stored.points) || source.cash!=stored.cash || source.invested!=stored.invested){bad=true;break;}
                }
            }
            if(bad)throw new InvalidDataException("温泉街サバイバルの保存記録が不正です。");
        }
    }
    public static class SurvivalUnlock
    {
        [Serializable] sealed class Record{public int schema=1;public bool unlocked;public EconomyDifficulty difficulty;public string townId;public string earnedUtc;}
        public const string Requirement="難易度「荒波」で、3年目の最終品評会に優勝すると解放";
        public static string ProfilePath{get{return Path.Combine(StudyStorage.RootFolder,"survival-unlock-v1.json");}}
        public static bool EligibleDifficulty(EconomyDifficulty d){return d==EconomyDifficulty.Storm;}
        public static bool Qualifies(StudySave save){return save!=null && JapanEconomy.Enabled(save) && EligibleDifficulty(save.difficulty) && InnCompetition.Champion(save);}
        static bool ReadRecord(string path){
            // Any read or parse failure counts as not recorded.
            try{var r=JsonUtility.FromJson<Record>(File.ReadAllText(path));return r!=null && r.schema==1 && r.unlocked && EligibleDifficulty(r.difficulty);}catch(Exception){return false;}
        }
        /// <summary>
        /// The backup copy also counts, so one damaged file does not lose the unlock.
        /// </summary>
        static bool Recorded(){return ReadRecord(ProfilePath) || ReadRecord(ProfilePath+".bak");}
        internal static void ObserveSaved(StudySave save)
        {
            // The record is written only once, for the first qualifying save seen.
            if(!Qualifies(save) || Recorded())return;
            try
            {
                var record=new Record{unlocked=true,difficulty=save.difficulty,townId=save.townId,earnedUtc=DateTime.UtcNow.ToString("O")};
                StudyStorage.WriteAtomic(ProfilePath,JsonUtility.ToJson(record,true),true);
                // The backup is created only if it is missing; a failure here is only logged,
                // because Available can find the cleared save again.
                if(!File.Exists(ProfilePath+".bak"))File.Copy(ProfilePath,ProfilePath+".bak");
            }catch(Exception caught){Debug.LogWarning("サバイバルの解放記録を保存できませんでした。クリア済みセーブから再確認します："+caught.Message);}
        }
        static IEnumerable<string> ExistingPaths()
        {
            yield return StudyStorage.FileName;
            // Scans the main save, manual slots 1 to 10, and auto saves 1 to 3 in each auto
            // folder.
            for(int i=1;i<=10;i++)yield return StudySaveLibrary.ManualPath(i);
            string root=Path.Combine(StudyStorage.RootFolder,"Auto");if(!Directory.Exists(root))yield break;
            foreach(var dir in Directory.GetDirectories(root))for(int i=1;i<=3;i++)yield return Path.Combine(dir,"auto-"+i+".json");
        }
        static StudySave ReadClear(string path)
        {
            // A missing, unreadable or non-qualifying save gives null, so the scan can move on.
            try{if(!File.Exists(path))return null;var save=StudyStorage.ReadValidated(path);return Qualifies(save)?save:null;}catch(Exception){return null;}
        }
        public static bool Available()
        {
            // Demo builds never unlock; an existing record ends the search before any saves are
            // read.
            if(StudyDemo.Enabled)return false;if(Recorded())return true;
            try
            {
                foreach(var path in ExistingPaths())
                {
                    var save=ReadClear(path)??ReadClear(path+".bak");
                    // The first qualifying save, or its .bak copy, is recorded under the storage
                    // lock and ends the search.
                    if(save!=null){StudyStorage.Locked(()=>{ObserveSaved(save);return true;});return true;}
                }
            }catch(Exception caught){Debug.LogWarning("サバイバルのクリア記録を確認できませんでした："+caught.Message);}
            return false;
        }
    }
}
