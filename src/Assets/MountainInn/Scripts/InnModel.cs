/*
 * Keeps the inn's saved state, the fixed tables and formulas that act on it, and its JSON save and
 * load. InnSave is the one mutable object, and the static InnRules helpers read it (demand,
 * comfort, costs, goal) or change it (placing and removing facilities, cash). DayReport records
 * one simulated day's figures and picks one advice line from them. InnStorage writes saves through
 * a temporary file and runs Validate on every load, so bad structure throws and out-of-range
 * settings are clamped before use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace MountainInn
{
    [Serializable] public class Review{ public string guest; public string preference; public string text; public int satisfaction; public float wait; }
    [Serializable] public class DayReport{ public int day, guests, capacity, satisfaction, occupancy, front, cooks, meal, price; public long revenue, food, wages, maintenance, profit; public float checkWait, dinnerWait, bathWait, duration; public int bathMissed, dinnerMissed, timeouts; public string weather; public List<Review> reviews = new List<Review>();
        /// <summary>
        /// Conditions are tested in a fixed priority order and only the first match is returned. A
        /// day with missed dinners therefore reports that even when it also made a loss. An empty
        /// reviews list just fails the Exists test.
        /// </summary>
        public string Advice(){ if(guests == 0) return "宿泊客がいません。客室と料金を見直しましょう。"; if(dinnerMissed > 0) return "食事を提供できませんでした。食事処を用意しましょう。"; if(bathMissed > 0) return "温泉を利用できないお客さんがいました。温泉の設置を検討しましょう。"; if(dinnerWait > 7f) return "食事待ちが長めです。料理担当を増やすか、食事処を分散すると改善できます。"; if(bathWait > 7f) return "温泉が混雑しています。湯船を増やすと待ち時間が減ります。"; if(checkWait > 5f) return "受付が混雑しました。接客担当を増やすと案内が速くなります。"; if(occupancy < 70) return "空室が目立ちました。宿泊料金を下げて次の予約を増やす方法があります。"; if(profit < 0) return "赤字です。客数に対して人員・施設を増やしすぎていないか確認しましょう。"; if(reviews.Exists(r=>r.text.Contains("にぎやか"))) return "客室の隣の食事処・温泉は音が届きます。客室を離す配置も試せます。"; if(satisfaction < 70) return "料理の質や料金、客室の周辺環境を見直してみましょう。"; return "落ち着いた営業でした。客室を増やす際は、風呂・食事・人員にも余裕を残しましょう。";}
    }
    [Serializable] public class InnSave
    {
        /// <summary>
        /// These field initialisers are a new game's starting values. Validate rejects any save
        /// whose version is not 1.
        /// </summary>
        public int version = 1, day = 1, reputation = 48, price = 14000, meal = 1, front = 1, cooks = 1, totalGuests, profitStreak;
        public long cash = 650000; public Facility[] plots = new Facility[10]; public List<DayReport> history = new List<DayReport>(); public bool goalSeen;
        /// <summary>
        /// The ten plots form two rows of five (see Position). A new game gets rooms in plots 0 and
        /// 1, dining in plot 3 and a bath in plot 8.
        /// </summary>
        public static InnSave New(){var s=new InnSave(); s.plots[0]=s.plots[1]=Facility.Room; s.plots[3]=Facility.Dining; s.plots[8]=Facility.Bath; return s;}
    }
    public static class InnRules
    {
        /// <summary>
        /// Names, Costs, Upkeep and Description are indexed by (int)Facility, so their order must
        /// match the enum. FoodCosts and Meals are indexed by InnSave.meal, which Validate keeps in
        /// 0..2.
        /// </summary>
        public static readonly string[] Names={"空き区画","客室","食事処","温泉","休憩処"}; public static readonly int[] Costs={0,180000,140000,220000,80000}; public static readonly int[] Upkeep={0,1200,1800,2600,700}; public static readonly int[] FoodCosts={1200,2300,3800}; public static readonly string[] Meals={"素朴な定食","季節の御膳","料理長の会席"};
        public static readonly string[] Description={"設備を選んで設置できます。","2人が泊まれます。隣の騒音と休憩処が居心地に影響します。","4席。料理担当が多いほど配膳が速くなります。","一度に2人が入浴。混雑すると待ち時間が増えます。","お茶と庭を楽しむ場所。隣の客室も落ち着きます。"};
        /// <summary>
        /// plot%5-2 centres the columns, so x runs from -7.3 to 7.3. Plots 0–4 sit at z=3.15 and
        /// plots 5–9 at z=-3.15. Example: plot 8 is column 3, giving x=3.65 and z=-3.15.
        /// </summary>
        public static Vector3 Position(int plot)=>new Vector3((plot%5-2)*3.65f,.16f,plot<5?3.15f:-3.15f);
        /// <summary>
        /// Unset plots hold enum value 0, whose upkeep is 0. For the starting layout, maintenance
        /// is 2500+1200*2+1800+2600=9300 and wages are 6500+8500=15000.
        /// </summary>
        public static int Count(InnSave s,Facility f)=>Array.FindAll(s.plots,x=>x==f).Length; public static int Capacity(InnSave s)=>Count(s,Facility.Room)*2; public static long Wages(InnSave s)=>s.front*6500L+s.cooks*8500L; public static long Maintenance(InnSave s)=>2500+(long)Array.ConvertAll(s.plots,f=>Upkeep[(int)f]).Sum();
        /// <summary>
        /// All three thresholds must hold together.
        /// </summary>
        public static bool Goal(InnSave s)=>s.reputation>=70&&s.totalGuests>=20&&s.profitStreak>=3;
        /// <summary>
        /// Starting example (day 1, reputation 48, price 14000, meal 1): .86-.008-0+.025+0=.877.
        /// Every 2200 yen above 14000 lowers demand by .1. Every fourth day subtracts .08 and days
        /// with day%4==2 add .05. The result is clamped to .12..0.98.
        /// </summary>
        public static float Demand(InnSave s) { float market = s.day % 4 == 0 ? -.08f : s.day % 4 == 2 ? .05f : 0; return Mathf.Clamp(.86f + (s.reputation - 50) * .004f - (s.price - 14000) / 22000f + s.meal * .025f + market,.12f,.98f); }
        public static string Weather(int day) => day % 4 == 0 ? "雨 / 予約は控えめ" : day % 4 == 2 ? "行楽日和 / 予約が増加" : "晴れ / 穏やかな一日";
        /// <summary>
        /// Only the left and right neighbours count. The room/5==n/5 test stops plot 4 and plot 5
        /// counting as neighbours across the row break. Each adjacent dining or bath gives -7 and
        /// each lounge +5, so the range is -14..10.
        /// </summary>
        public static float Comfort(InnSave s,int room){float a=0;foreach(int n in new[]{room-1,room+1})if(n>=0&&n<10&&room/5==n/5){if(s.plots[n]==Facility.Dining||s.plots[n]==Facility.Bath)a-=7;if(s.plots[n]==Facility.Lounge)a+=5;}return a;}
        /// <summary>
        /// Every failure returns false with nothing changed: bad index, Empty, an occupied plot, or
        /// too little cash. Cost is deducted only on success.
        /// </summary>
        public static bool Place(InnSave s,int i,Facility f,out string message){if(i<0||i>=10||f==Facility.Empty){message="設備を選んでください。";return false;}if(s.plots[i]!=Facility.Empty){message="設備がある区画です。先に撤去してください。";return false;}if(s.cash<Costs[(int)f]){message="建設資金が不足しています。";return false;}s.cash-=Costs[(int)f];s.plots[i]=f;message=Names[(int)f]+"を設置しました。";return true;}
        /// <summary>
        /// Refunds half the build cost, rounded down by integer division. An empty or out-of-range
        /// plot returns false.
        /// </summary>
        public static bool Remove(InnSave s,int i){if(i<0||i>=10||s.plots[i]==Facility.Empty)return false;s.cash+=Costs[(int)s.plots[i]]/2;s.plots[i]=Facility.Empty;return true;}
        public static string Money(long n)=>n.ToString("#,0")+"円";
        /// <summary>
        /// Structural problems throw, while out-of-range settings are clamped silently. A null
        /// history is replaced so later code can append.
        /// </summary>
        public static void Validate(InnSave s){if(s==null||s.version!=1||s.plots==null||s.plots.Length!=10||Array.Exists(s.plots,f=>(int)f<0||(int)f>(int)Facility.Lounge))throw new Exception("保存データの形式が異なります。");s.price=Mathf.Clamp(s.price,10000,24000);s.meal=Mathf.Clamp(s.meal,0,2);s.front=Mathf.Clamp(s.front,1,3);s.cooks=Mathf.Clamp(s.cooks,1,3);if(s.history==null)s.history=new List<DayReport>();}
    }
    public static class InnStorage
    {
        /// <summary>
        /// In the editor the save goes under the working directory; in a build it goes next to the
        /// data folder.
        /// </summary>
        public static string PathName=>Path.Combine(Application.isEditor?Directory.GetCurrentDirectory():Path.GetDirectoryName(Application.dataPath),"Saves","inn.json");
        /// <summary>
        /// The JSON is written to a .tmp file first, so a failure while writing leaves the existing
        /// save untouched. File.Replace then swaps it in and keeps the previous save as .bak.
        /// </summary>
        public static void Save(InnSave s){Directory.CreateDirectory(Path.GetDirectoryName(PathName));var data=JsonUtility.ToJson(s,true);File.WriteAllText(PathName+".tmp",data);if(File.Exists(PathName))File.Replace(PathName+".tmp",PathName,PathName+".bak");else File.Move(PathName+".tmp",PathName);}
        /// <summary>
        /// A missing file, malformed JSON, or a Validate failure surfaces as an exception to the
        /// caller.
        /// </summary>
        public static InnSave Load(){var s=JsonUtility.FromJson<InnSave>(File.ReadAllText(PathName));InnRules.Validate(s);return s;}
    }
}
