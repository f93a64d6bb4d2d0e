/*
 * Defines three groups of achievements (constructing buildings, hosting a party type under a
 * service policy, and drawing an age group into town) and records progress for each into a
 * caller's dictionary keyed by achievement id. Definitions and both progress methods read the same
 * tables, so ids and targets stay aligned. ConstructionProgress overwrites its counts, while
 * MonthProgress only raises values it reads, so those ids must already be in the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace DralaRo
{
public static class AchievementExpansion
{
 static readonly (string id,BuildingKind kind,string title,int count)[] Construction={
  ("build_detached_bath",BuildingKind.DetachedBathRoom,"離れで湯ったり",1),("build_private_bath",BuildingKind.PrivateBathhouse,"ふたりじめの湯",1),("build_racecourse",BuildingKind.Racecourse,"温泉街の大一番",1),("build_radio",BuildingKind.RadioTelescope,"宇宙を見上げる街",1),("build_airship",BuildingKind.AirshipPort,"空から温泉めぐり",1),("build_solar",BuildingKind.SolarArray,"陽だまりの発電所",1),("build_robot",BuildingKind.CleaningRobotBase,"お掃除の新しい仲間",1),("build_ropeway",BuildingKind.RopewayStation,"山あいに二つの駅",2)};
 static readonly (string id,PartyTarget target,string title,string label)[] Parties={
  ("host_solo",PartyTarget.Solo,"ひとりでも、くつろげる","一人旅"),("host_couple",PartyTarget.Couple,"ふたりの思い出の宿","夫婦・カップル"),("host_family",PartyTarget.Family,"家族の定宿","子連れ家族"),("host_friends",PartyTarget.Friends,"友だちとまた来よう","友人グループ"),("host_group",PartyTarget.Group,"みんなを迎える宿","団体旅行")};
 static readonly (string id,GuestAge age,string title,string label)[] Ages={("welcome_young",GuestAge.Young,"若い笑顔の寄り道","若年客"),("welcome_adult",GuestAge.Adult,"忙しい日々にひと息","就労世代の客"),("welcome_senior",GuestAge.Senior,"ゆっくり巡れる温泉街","高齢客")};
 /// <summary>
 /// A count other than 1 switches the description to the two-station wording, as the ropeway entry
 /// with count 2 does.
 /// </summary>
 public static AchievementDefinition[] Definitions=>Construction.Select(c=>new AchievementDefinition(c.id,c.title,StudyRules.Def(c.kind).name+(c.count==1?"を建設する。":"を同じ街に2駅建設する。"),c.count,"同時に設置した数の最高記録"))
  .Concat(Parties.Select(p=>new AchievementDefinition(p.id,p.title,"「"+p.label+"」向けの方針で月10組以上を受け入れ、宿泊満足度80以上。",10L,"対象方針・満足度80以上の月の最大受入組数")))
  .Concat(Ages.Select(a=>new AchievementDefinition(a.id,a.title,"月に"+a.label+"50人以上が来訪。購入者10人以上、街歩きの平均満足度80以上。",50L,"購入者10人・平均満足度80以上の月の最大来訪人数"))).ToArray();
 /// <summary>
 /// Counts distinct building ids per kind, so repeated entries with one id count once; a null
 /// building list yields 0.
 /// </summary>
 public static void ConstructionProgress(StudySave save,Dictionary<string,long>result){foreach(var c in Construction)result[c.id]=save.buildings?.Where(b=>b!=null&&b.kind==c.kind).Select(b=>b.id).Distinct().LongCount()??0;}
 public static void MonthProgress(MonthReport report,Dictionary<string,long>result){var p=report.servicePolicy;
  // Only the target chosen in the policy is updated, using that target's party count, and Group is
  // the fallback branch.
  if(p?.Valid==true&&p.settings?.schema==1&&report.nights>0&&report.satisfaction>=80)foreach(var item in Parties)if(p.settings.partyTarget==item.target)result[item.id]=Math.Max(result[item.id],item.target==PartyTarget.Solo?p.soloParties:item.target==PartyTarget.Couple?p.coupleParties:item.target==PartyTarget.Family?p.familyParties:item.target==PartyTarget.Friends?p.friendParties:p.groupParties);
  var t=report.town; if(t?.guestVersion!=1||t.cohorts==null)return;
  // Negative visitors and buyers clamp to zero, and satisfaction is weighted by visitors: 30
  // visitors at 90 plus 20 at 70 give 4100 against 80×50=4000, so it passes.
  foreach(var age in Ages){var cs=t.cohorts.Where(c=>c!=null&&c.age==age.age).ToArray();long v=cs.Sum(c=>(long)Math.Max(0,c.visitors)),b=cs.Sum(c=>(long)Math.Max(0,c.buyers)),sat=cs.Sum(c=>(long)Math.Max(0,c.visitors)*c.satisfaction);
   if(v>0&&b>=10&&sat>=80*v)result[age.id]=Math.Max(result[age.id],v);}}
}
public sealed class FacilityVisual:MonoBehaviour{public Vector3 localUse;public Vector3 localLook;}
}
