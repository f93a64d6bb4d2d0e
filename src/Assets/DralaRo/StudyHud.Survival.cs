using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace DralaRo {
public sealed partial class StudyHud : MonoBehaviour {
 public void ShowSurvivalOptions(){ if(game.Phase!=StudyPhase.Title) return; bool unlocked=SurvivalUnlock.Available(); RectTransform p=Modal("温泉街サバイバル",940,650); scenarioOpen=true;
  Text("SurvivalIntro",p,"100軒から、最後の一軒へ。",new(0,1),Vector2.one,new(35,-128),new(-35,-78),28,Green,TextAlignmentOptions.TopLeft).fontStyle=FontStyles.Bold;
  Text("SurvivalRules",p,"<b>最初の3か月</b>　宿を整える準備期間。脱落はありません。\n<b>4～12か月目</b>　毎月の六部門採点で下位10軒が脱落。\n<b>13か月目</b>　残った旅館で決勝。最高得点の宿が優勝。\n\n同点は全軒残留し、決勝が10軒を超える場合もあります。\n月末の手元資金が0円以下になると、その時点で終了します。",new(0,1),Vector2.one,new(35,-380),new(-35,-145),21,Ink,TextAlignmentOptions.TopLeft).lineSpacing=7f;
  Text("SurvivalStartNote",p,unlocked?"資金1,000万円・小さな旅館から開始。需要・物価は「荒波」。倍率は固定。\nライバルは毎月投資。脱落した宿の需要の一部が翌月から移ります。\n今の街を保存し、大会専用の新しい街を作ります。":"難易度「荒波」で、3年目の最終品評会に優勝すると解放。\nクリア済みの記録があれば、自動で解放を確認します。",Vector2.zero,new(1,0),new(35,116),new(-35,236),18,Muted,TextAlignmentOptions.TopLeft);
  Button("CancelSurvival",p,"タイトルへ戻る",Vector2.zero,Vector2.zero,new(35,30),new(445,84),ShowTitle,true);Button("SurvivalStart",p,unlocked?"大会を始める　→":"まだ解放されていません",new(1,0),new(1,0),new(-445,30),new(-35,84),()=>{titleReturnChoice=null;game.RequestNewSurvival();},unlocked,Gold);
 }
 void RefreshSurvivalGoal(TextMeshProUGUI caption){var s=game.Save;var rd=SurvivalRules.Last(s);caption.text="温泉街サバイバル";leagueBadge.text=rd==null?"100軒で開幕":$"{rd.Player.rank}位 <size=16>/ {rd.before}軒　月次成績</size>";leagueForecast.text=rd==null?"営業後に採点されます":$"{rd.Player.Total}点 / 600点　残存{rd.remaining}軒";leagueSchedule.text=SurvivalRules.Status(s);}
 public void ShowSurvivalBoard(bool details=false){var s=game.Save;if(!SurvivalRules.Active(s))return;var rd=SurvivalRules.Last(s);bool over=SurvivalRules.Ended(s); RectTransform p=Modal("温泉街サバイバル",1200,820);leagueOpen=false;leagueEntryOpen=false;leagueCategory=-1;
  string status=over?SurvivalRules.Status(s):rd==null?"100軒で開幕":$"{rd.month+1}か月目の結果　あなたは{rd.Player.rank}位";
  Text("SurvivalStatus",p,status,new(0,1),Vector2.one,new(32,-118),new(-32,-75),29,over&&s.survival.outcome!=SurvivalOutcome.Winner?Vermilion:Green,TextAlignmentOptions.TopLeft).fontStyle=FontStyles.Bold;
  string line=rd==null?"まず3か月は準備期間。小さな宿を磨き、毎月の採点で競います。":rd.grace?"準備期間：脱落なし。4か月目から下位10軒を審査します。":rd.final?$"決勝の最高点 {rd.cutoff}点　優勝 {rd.entries.Count(e=>e.rank==1&&!e.eliminated)}軒":$"生存ライン {rd.cutoff}点　あなたは {rd.Player.Total-rd.cutoff:+0;-0;0}点差　今回 {rd.eliminated}軒脱落 / 残存 {rd.remaining}軒";
  Text("SurvivalCutoff",p,line,new(0,1),Vector2.one,new(32,-161),new(-32,-125),19,Ink,TextAlignmentOptions.TopLeft);
  // A view switch must not move the controls used to switch back.
  Button("SurvivalRanking",p,"順位とライバル",new(0,1),new(0,1),new(32,-215),new(345,-174),()=>ShowSurvivalBoard(false));
  Button("SurvivalScores",p,"自分の六部門採点",new(0,1),new(0,1),new(360,-215),new(675,-174),()=>ShowSurvivalBoard(true),rd!=null);
  Button("SurvivalNearLine",p,"自分の順位へ",new(0,1),new(0,1),new(690,-215),new(1168,-174),ShowSurvivalNearLine,rd!=null);
  if(details&&rd!=null){var cs=Scroll("SurvivalScoresScroll",p,new(32,140),new(-32,-230));for(int i=0;i<6;i++){var r=Row(cs,"SurvivalCategory"+i,130,Light);Text("Score",r,InnCompetition.Categories[i]+"　"+rd.Player.points[i]+" / 100",new(0,1),Vector2.one,new(14,-40),new(-12,-8),23,Green,TextAlignmentOptions.TopLeft).fontStyle=FontStyles.Bold;var reason=Text("Reason",r,game.Last.assessment.details[i]+"\n"+game.Last.assessment.hints[i],Vector2.zero,Vector2.one,new(14,12),new(-14,-44),16,Ink,TextAlignmentOptions.TopLeft);reason.lineSpacing=0;Canvas.ForceUpdateCanvases();var el=r.GetComponent<LayoutElement>();el.preferredHeight=Mathf.Max(120,reason.GetPreferredValues(reason.text,Mathf.Max(300,r.rect.width-28),float.PositiveInfinity).y+62);}}
  else{var t=Scroll("SurvivalTable",p,new(32,140),new(-32,-230));var rows=rd?.entries??s.survival.rivals.Select(r=>new SurvivalEntry{id=r.id,name=r.name,style=r.style,points=r.points,cash=r.cash,investment="開幕前"}).ToList();var contenders=rows;if(rd==null){contenders.Add(new SurvivalEntry{id=0,name=s.innName,points=new int[6],cash=s.cash,investment="営業後に初回採点"});contenders=contenders.OrderBy(e=>e.id).ToList();}
   foreach(var h in contenders){var r=Row(t,"SurvivalRow"+h.id,68,h.id==0?new(.86f,.91f,.77f):h.eliminated?new(.93f,.86f,.83f):Light);Text("Rank",r,rd==null?"—":h.rank+"位",Vector2.zero,new(.09f,1),new(10,3),new(-4,-3),22,h.eliminated?Vermilion:Green,TextAlignmentOptions.TopLeft);Text("Name",r,(h.id==0?"あなた：":"")+h.name,new(.09f,.45f),new(.48f,1),new(4,0),new(-3,-5),20,Ink,TextAlignmentOptions.TopLeft);Text("Investment",r,h.investment,new(.09f,0),new(.77f,.45f),new(4,6),new(-4,0),14,Muted,TextAlignmentOptions.TopLeft);Text("Points",r,rd==null&&h.id==0?"未採点":h.Total+"点",new(.49f,.4f),new(.67f,1),Vector2.zero,new(-4,-4),22,Green,TextAlignmentOptions.TopLeft);Text("Cash",r,h.id==0?"手元 "+StudyRules.Money(h.cash):"運転資金 "+StudyRules.Money(h.cash),new(.67f,.4f),new(.86f,1),Vector2.zero,new(-2,-4),14,Muted,TextAlignmentOptions.TopLeft);Text("State",r,rd==null?(h.id==0?"あなた":InnCompetition.Categories[h.style]+"型"):h.eliminated?"脱落":rd.final?"優勝":rd.grace?"準備中":"残留",new(.87f,0),Vector2.one,new(0,6),new(-8,-6),20,h.eliminated?Vermilion:Green,TextAlignmentOptions.TopLeft);}}
  Text("SurvivalFootnote",p,rd==null?"六部門各100点。ライバルは別の地域の宿で、得意部門と弱点へ投資します。":"今月のみの採点 / 同点救済・同時優勝あり　　他の宿から移った予約需要：" +rd.transferredDemand+"人泊（受入可能数は別）",Vector2.zero,new(1,0),new(32,92),new(-32,125),16,Muted,TextAlignmentOptions.TopLeft);
  if(over)Button("SurvivalTitle",p,"タイトルへ戻る",new(.5f,0),new(.5f,0),new(-230,26),new(230,75),()=>game.RequestTitle(),true,Gold);
  else Button("SurvivalReturn",p,game.Phase==StudyPhase.Results?"月末帳簿へ":"街へ戻る",new(.5f,0),new(.5f,0),new(-230,26),new(230,75),()=>{if(game.Phase==StudyPhase.Results)ShowResults(game.Pending??game.Last);else CloseModal();},true);
 }
 void ShowSurvivalNearLine(){ShowSurvivalBoard();Canvas.ForceUpdateCanvases();var rd=SurvivalRules.Last(game.Save);if(rd==null)return;var sr=modal.GetComponentsInChildren<ScrollRect>().FirstOrDefault(r=>r.name=="SurvivalTable"||r.content.name.Contains("SurvivalTable"))??modal.GetComponentInChildren<ScrollRect>();if(!sr)return;int me=rd.entries.FindIndex(e=>e.id==0);int cutLine=rd.entries.FindIndex(e=>e.Total<=rd.cutoff);float y=(me>=0?me:Mathf.Max(0,cutLine))*76;sr.verticalNormalizedPosition=1-Mathf.Clamp01(y/Mathf.Max(1,sr.content.rect.height-sr.viewport.rect.height));}
 void ReturnFromOperatingDiagnostics(){CloseModal();if(game.Phase==StudyPhase.Results)ShowResults(game.Pending??game.Last);else if(game.Phase==StudyPhase.Ending)ShowEnding();}
 void CreateFinalAssessmentBanner(){finalAssessmentBanner=Panel("FinalAssessmentBanner",root,new(.5f,1),new(.5f,1),new(-310,-209),new(310,-145),new(.98f,.94f,.80f));finalAssessmentBanner.GetComponent<Image>().raycastTarget=false;finalAssessmentStatus=Text("FinalAssessmentStatus",finalAssessmentBanner,"",new(0,1),Vector2.one,new(12,-29),new(-12,-4),17,Green,TextAlignmentOptions.Center);finalAssessmentMonths=Text("FinalAssessmentMonths",finalAssessmentBanner,"",Vector2.zero,new(1,0),new(12,4),new(-12,31),14,Muted,TextAlignmentOptions.Center);}
 void RefreshFinalAssessmentBanner(){if(quickNextMonthButton)quickNextMonthButton.interactable=game.CanAdvanceQuickMonth; if(!finalAssessmentBanner)return;finalAssessmentBanner.gameObject.SetActive(!game.Save.sandbox&&game.Phase!=StudyPhase.Title&&game.Save.month>=32&&!managementOpen&&!buildOpen&&!ModalOpen);finalAssessmentStatus.text=FinalPeriodStatus();finalAssessmentMonths.text=FinalPeriodMonths();}
 public string CurrentFacilityStatus(Building building){if(building==null)return"配置する向きと入口を確認";if(building.fireDamaged)return"現在：火災休業中・修繕が必要";if(TownAmenities.IsLandscape(building.kind))return"現在：景観用・接続不要";bool connected=StudyRules.Connected(game.Save).Any(b=>b.id==building.id);return connected||FloorRules.Reachable(game.Save).Contains(new Vector3Int(building.x,building.floor,building.z))?"現在：接続済":"現在：未接続・通路と階段を確認";}
 public void ShowDemolitionConfirmation(int id)
 {
  var b = game.Save.buildings.FirstOrDefault(v => v.id == id);
  if (b == null || game.Locked) return;
  if (!StudyRules.CanRemove(game.Save, id, out string why)) { Info("撤去できません", why); return; }
  long cost = StudyRules.AcquisitionCost(b), refund = StudyRules.DemolitionRecovery(b);
  var p = Modal("施設を撤去しますか", 760, 530);
  Text("DemolitionFacility", p, $"{b.floor + 1}階　{StudyRules.Def(b.kind).name}", new(0, 1), Vector2.one, new(35, -128), new(-35, -82), 27, Green, TextAlignmentOptions.TopLeft).fontStyle = FontStyles.Bold;
  Text("DemolitionCost", p, "建設時の支払　" + StudyRules.Money(cost), new(0, 1), Vector2.one, new(35, -185), new(-35, -143), 21, Ink, TextAlignmentOptions.TopLeft);
  Text("DemolitionRefund", p, "戻る資金　" + StudyRules.Money(refund), new(0, 1), Vector2.one, new(35, -238), new(-35, -194), 26, Green, TextAlignmentOptions.TopLeft).fontStyle = FontStyles.Bold;
  Text("DemolitionLoss", p, "回収できない額　" + StudyRules.Money(cost - refund), new(0, 1), Vector2.one, new(35, -285), new(-35, -245), 21, Red, TextAlignmentOptions.TopLeft);
  Text("DemolitionScope", p, "選択した施設1件を撤去します。\n同じ準備月は「建設を戻す」で取り消せます（直近20件）。\n回収した資金を使うと、撤去を戻せない場合があります。", new(0, 1), Vector2.one, new(35, -407), new(-35, -306), 17, Muted, TextAlignmentOptions.TopLeft);
  Button("CancelDemolition", p, "やめる", Vector2.zero, Vector2.zero, new(35, 25), new(338, 80), CloseModal);
  Button("ConfirmDemolition", p, "撤去して資材を回収", new(1, 0), new(1, 0), new(-386, 25), new(-35, 80), () => { CloseModal(); if (game.Selected == id && !game.Locked) game.Remove(); }, true, Vermilion);
 }
 void CreateConstructionUndo() { constructionUndoButton = Button("UndoConstruction", root, "建設を戻す", Vector2.zero, Vector2.zero, new(20, 136), new(200, 180), () => game.UndoConstruction()); }
 void RefreshConstructionUndo() { if(!constructionUndoButton)return; constructionUndoButton.gameObject.SetActive(game.Phase!=StudyPhase.Title); constructionUndoButton.interactable=game.CanUndoConstruction; constructionUndoButton.GetComponentInChildren<TextMeshProUGUI>().text=game.CanUndoConstruction?"建設を戻す（"+game.ConstructionUndoCount+"）":"建設を戻す";}
 string FinalPeriodStatus(){if(game.Save.month>=36)return"最終審査の対象：最後の3か月の平均";if(game.Save.month>=33)return"最終審査の対象期間です（残り"+(36-game.Save.month)+"か月）";if(game.Save.month==32)return"あと1か月の営業で、最終審査の対象期間へ";return"最終審査は3年目の最後の3か月平均";}
 string FinalPeriodMonths()=>game.Save.month<32?"地域6軒で総合1位・資金0円以上が目標":string.Join("　",Enumerable.Range(33,3).Select(m=>(StudyRules.CalendarMonth(m)+"月 "+(game.Save.history.Any(r=>r.month==m&&(r.assessment?.Valid??false))?"採点済":"未営業"))));
 void FinalPeriodNote(Transform parent){if(game.Save.sandbox){FlowText((RectTransform)parent,"SandboxNoDeadline","サンドボックス：3年の終了なし。採点は検証用の参考値です。",17);return;}var rw=Row(parent,"FinalAssessment",88,game.Save.month>=33?new(.97f,.92f,.77f):Light);Text("FinalPeriodRecordStatus",rw,FinalPeriodStatus(),new(0,1),Vector2.one,new(12,-41),new(-12,-8),18,Green,TextAlignmentOptions.TopLeft).fontStyle=FontStyles.Bold;Text("FinalPeriodRecordMonths",rw,FinalPeriodMonths(),Vector2.zero,new(1,0),new(12,7),new(-12,36),15,Muted,TextAlignmentOptions.TopLeft);}
 void LeaveTitleCamera(){restoreTitleCamera?.Invoke();restoreTitleCamera=null;}
 void CreateTitleBackdrop(RectTransform host){var bg=Rect("TitleLandscape",host,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero).gameObject.AddComponent<RawImage>();bg.texture=Resources.Load<Texture2D>("Title/OnsenDay");bg.raycastTarget=false;bg.color=bg.texture?Color.white:new(.77f,.90f,.95f);var atm=Rect("TitleAtmosphere",host,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero).gameObject.AddComponent<StudyTitleAtmosphere>();atm.raycastTarget=false;atm.background=bg;}
 void TitlePageHeader(RectTransform card){PaperModal(card);TextMeshProUGUI title=card.Find("ModalTitle").GetComponent<TextMeshProUGUI>();title.rectTransform.offsetMin=new(62,-62);title.fontSizeMax=title.fontSize=30;JournalRule("PageTab",card,new(0,1),new(0,1),new(34,-56),new(41,-21),JournalRed);}
}
}
