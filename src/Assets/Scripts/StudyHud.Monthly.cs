/*
 * Rebuilds the study HUD from the current game state: Refresh clears and redraws the side panels,
 * the selection plaque text, the management tabs and the footer controls. Each management tab
 * fills the shared body scroll area through helpers such as Line and Stepper. When the same tab
 * stays open, Refresh keeps its earlier scroll position. Button callbacks that change pause, speed
 * or focus call Refresh again so that labels match the new state. Modal clears every overlay flag
 * and swaps any existing modal for a fresh dimmer with a centred card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo
{
    public sealed partial class StudyHud:MonoBehaviour
    {
/// <summary>
/// Exits early while root is unset, so nothing is built before the HUD skeleton exists.
/// </summary>
public void Refresh(){
if(root==null)return;
// The wide staff layout applies only on tab 2 once administration is available, and the drawer is
// laid out before any content is sized against it.
staffManagementWide=tab==2&&AdministrationRules.Available(game.Save);LayoutManagementDrawer();
ScrollRect priorScroll=body!=null?body.GetComponentInParent<ScrollRect>(true):null;
// The old position is reused only if the old content actually scrolled (more than 1 unit taller
// than the viewport) and the tab is unchanged; otherwise it is 1, the top in Unity's normalized
// scroll, so switching from tab 0 to tab 3 starts at the top.
float priorManagementScroll=priorScroll!=null&&priorScroll.content.rect.height>priorScroll.viewport.rect.height+1f&&managementScrollTab==tab?priorScroll.verticalNormalizedPosition:1;
left.gameObject.SetActive(true);right.gameObject.SetActive(true);Clear(left);Clear(right);
bool planning=!game.Locked;
buildCatalogueButton.interactable=planning;
BuildSidebar(planning);
Building selected=game.Save.buildings.FirstOrDefault(v=>v.id==game.Selected);
// Floors are stored from zero, so floor 0 shows as 1階. With nothing selected, the text describes
// the active tool, and tools that support linear plans get drag instructions.
string info=selected!=null?$"{selected.floor+1}階　{StudyRules.Def(selected.kind).name}\n維持 {StudyRules.Money(JapanEconomy.Upkeep(game.Save,selected.kind))} / 月":game.Tool.HasValue?StudyRules.Def(game.Tool.Value).name+"\n"+(LinearConstructionPlan.Supports(game.Tool.Value)?"左ドラッグで並べ、離して建設。":"空き区画をクリックで配置。"):"施設を選択";
if(selected!=null&&TownEconomy.IsTownFacility(selected.kind)){
// The supplement is 0 for a fire-damaged building or one outside the connected set, and the richer
// text below is used only when it is above 0.
long supplement=!selected.fireDamaged&&StudyRules.Connected(game.Save).Contains(selected)?FinanceRules.TownStaffSupplement(game.Save,selected.kind):0;
if(supplement>0)info=$"{selected.floor+1}階　{StudyRules.Def(selected.kind).name}\n月の施設費 {FinanceRules.FacilityCostLabel(game.Save,selected.kind)}\n維持 {StudyRules.Money(JapanEconomy.Upkeep(game.Save,selected.kind))} / スタッフ {(selected.kind==BuildingKind.BuffetRestaurant?"最大":"")}{StudyRules.Money(supplement)}\n原価・共通費等は別";
// For facilities priced at 0, the contribution is negated and shown as investment, so a
// contribution of -50000 reads as 50000.
TownFacilityResult recent=LatestOperatingReport?.town?.facilities.Find(f=>f.buildingId==selected.id);if(recent!=null)info+=$"\n{StudyRules.Date(LatestOperatingReport.month)}実績：利用 {recent.visits}人\n売上 {StudyRules.Money(recent.revenue)}\n"+(TownEconomy.Price(selected.kind)==0?"回遊への運営投資 "+StudyRules.Money(-recent.contribution):"店舗損益 "+StudyRules.Money(recent.contribution));else info+="\n営業実績なし";}
// Every check from here down overwrites info, so later lines win: a fire-damaged bus shelter ends
// with the transport text, and a selected building still yields to the road or bridge tool
// guidance.
if(selected!=null&&TownAmenities.IsLandscape(selected.kind))info=StudyRules.Def(selected.kind).name+"　景観用・接続不要\n近くの客室と街路の景観を改善\n維持 "+StudyRules.Money(JapanEconomy.Upkeep(game.Save,selected.kind))+" / 月";
if(selected?.kind==BuildingKind.GardenBench)info="木のベンチ　景観と街歩きの休憩\n街路に接すると、歩ける範囲を支えます。";
if(selected!=null&&TownAmenities.IsUtility(selected.kind))info=StudyRules.Def(selected.kind).name+"　売上なし\n"+(FloorRules.Entrances(game.Save).ContainsKey(selected.id)?"接続済："+TownAmenities.UtilityLabel(selected.kind)+"支援 +1（同系統は重複なし）":"未接続：街路につなぐと街歩きを支援")+"\n維持 "+StudyRules.Money(JapanEconomy.Upkeep(game.Save,selected.kind))+" / 月";
if(selected!=null&&SpecialInfrastructure.IsNew(selected.kind))info=InfrastructureInfo(selected);
if(selected?.fireDamaged==true)info=StudyRules.Def(selected.kind).name+"　火災休業中\n修繕 "+StudyRules.Money(SpecialInfrastructure.RepairCopay(selected))+"\n維持費は続きます。修繕で営業再開。";
// This must follow the previous line, because it replaces the plain fire text only when insurance
// is above 0.
if(selected?.fireDamaged==true&&selected.fireInsurance>0)info=StudyRules.Def(selected.kind).name+"　火災休業中\n復旧費 "+StudyRules.Money(selected.fireRepairCost)+" ／ 共済 "+StudyRules.Money(selected.fireInsurance)+"\n自己負担 "+StudyRules.Money(SpecialInfrastructure.RepairCopay(selected))+"で修繕。";
if(selected!=null&&(selected.kind==BuildingKind.BusShelter||selected.kind==BuildingKind.ParkingLot))info=TransportFacilityInfo(selected);
if(game.Tool==BuildingKind.MotorRoad)info="車道・道路橋を延ばします。\n入口道からバス停・駐車場へ。\n石畳は同じ場所で舗装できます。\n水面はコンクリート道路橋。";
if(game.Tool==BuildingKind.Bridge)info="木の橋を1区画ずつ配置。\nRで南北 / 東西に回転。\n両端を街路につなぎます。\n欄干の横は通れません。";
// The savings line is appended only when the last report carries valid solar data.
if(selected?.kind==BuildingKind.SolarArray){info="太陽光発電設備　維持 "+StudyRules.Money(JapanEconomy.Upkeep(game.Save,selected.kind))+"/月\n街の魅力 -4/基・近隣客室の眺めに影響";if(game.Last?.solar?.Valid==true)info+="\n"+StudyRules.Date(game.Last.month)+"の自家発電削減 "+StudyRules.Money(game.Last.solar.upkeepSavings)+"（街全体）";}
RefreshSelectionPlaque(selected,info,planning);
var managementTitle=Text("ManagementHeading",right,"経営メニュー",new Vector2(0,1),Vector2.one,new Vector2(18,-46),new Vector2(-62,-5),23,Green);managementTitle.fontStyle=FontStyles.Bold;
Button("CloseManagement",right,"×",new Vector2(1,1),Vector2.one,new Vector2(-52,-46),new Vector2(-12,-10),CloseAdministration,primary:true);
string[] tabs={"実績","方針","従業員","広報"};bool managementWide=staffManagementWide;
// Wide mode fits 5 tabs at 0.2 width each, and narrow mode fits 4 at 0.25. n copies i because the
// lambdas would otherwise all share the loop variable's final value.
for(int i=0;i<(managementWide?5:4);i++){int n=i;float width=managementWide?.2f:.25f;var button=Button("Tab"+i,right,i==4?"温泉街・店舗":tabs[i],new Vector2(i*width,1),new Vector2((i+1)*width,1),new Vector2(8,-90),new Vector2(-3,-52),()=>OpenManagement(n));SetButtonSelected(button,tab==i);}
// In narrow mode the town tab (index 4) gets its own full-width row under the other tabs.
if(!managementWide){var townTab=Button("Tab4",right,"温泉街・店舗の利用",new Vector2(0,1),new Vector2(1,1),new Vector2(12,-136),new Vector2(-12,-98),()=>OpenManagement(4));SetButtonSelected(townTab,tab==4);}
// ForceUpdateCanvases makes body.rect valid before the tab builders measure text widths in Line.
body=Scroll(managementWide?"StaffRosterScroll":"Details",right,new Vector2(managementWide?20:14,managementWide?12:14),new Vector2(managementWide?-20:-14,managementWide?-338:-150));Canvas.ForceUpdateCanvases();
if(tab==0)BusinessRecords();
if(tab==1)Policy();if(tab==2)Staff();
if(tab==3)Investment();if(tab==4)Town();
// The layout is rebuilt first so the content height is final before the normalized scroll position
// is applied.
LayoutRebuilder.ForceRebuildLayoutImmediate(body);
body.GetComponentInParent<ScrollRect>().verticalNormalizedPosition=priorManagementScroll;managementScrollTab=tab;
// Only the named persistent footer children survive. The others are deactivated first, because
// Destroy takes effect only at the end of the frame.
foreach(Transform c in footer)if(c.name!="Message"&&c.name!="Phase"&&c.name!="GameDock"&&c.name!="Attendant"&&c.name!="ShiftControls"){c.gameObject.SetActive(false);Destroy(c.gameObject);}
if(game.Phase==StudyPhase.Operating){
Button("Pause",footer,game.Paused?"▶ 再開":"Ⅱ 停止",new Vector2(1,0),new Vector2(1,0),new Vector2(-290,58),new Vector2(-160,98),()=>{game.Paused=!game.Paused;Refresh();});
// Any speed other than 1 switches back to 1.
Button("Speed",footer,game.Speed==1?"3倍速へ":"1倍速へ",new Vector2(1,0),new Vector2(1,0),new Vector2(-152,58),new Vector2(-18,98),()=>{game.Speed=game.Speed==1?3:1;Refresh();});
Button("Settle",footer,"月末へ　→",new Vector2(1,0),new Vector2(1,0),new Vector2(-290,12),new Vector2(-18,52),()=>game.RequestSettle(),true,Gold);
RectTransform monthGauge=Panel("MonthProgress",footer,new Vector2(0,1),Vector2.one,new Vector2(10,-7),new Vector2(-10,-3),Light);
// Turning off raycastTarget on the gauge and its fill keeps them from catching clicks meant for
// the footer.
monthGauge.GetComponent<Image>().raycastTarget=false;
RectTransform fill=Panel("MonthFill",monthGauge,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero,Gold);
monthFill=fill.GetComponent<Image>();monthFill.type=Image.Type.Filled;monthFill.fillMethod=Image.FillMethod.Horizontal;monthFill.fillOrigin=0;
monthFill.raycastTarget=false;
}else if(game.Phase==StudyPhase.Results){Button("ReopenResults",footer,"月末帳簿へ戻る　→",new Vector2(1,0),new Vector2(1,0),new Vector2(-290,14),new Vector2(-18,96),()=>ShowResults(game.Last),true,Gold);}
else if(StudyDemo.Complete(game.Save)){Button("DemoSummary",footer,"6か月の記録を見る",new Vector2(1,0),new Vector2(1,0),new Vector2(-290,14),new Vector2(-18,96),ShowDemoComplete,true,Gold);}
else{PlanningShortcuts();
// Closes the build and management drawers before starting the month, and the button is
// interactable only while planning.
var open=Button("StartMonth",footer,"営業を眺める　→",new Vector2(1,0),new Vector2(1,0),new Vector2(-290,55),new Vector2(-18,101),()=>{buildOpen=false;managementOpen=false;game.RequestStartMonth();},planning);
// The label is inset 52 units on the left to make room for the sign icon placed between x 11 and
// 47.
open.GetComponentInChildren<TextMeshProUGUI>().rectTransform.offsetMin=new Vector2(52,4);Icon("OpenSign",open.transform,8,new Vector2(11,6),new Vector2(47,40));
Button("StartAndSettleMonth",footer,"結果まで営業する",new Vector2(1,0),new Vector2(1,0),new Vector2(-290,12),new Vector2(-18,48),()=>{buildOpen=false;managementOpen=false;game.RequestOperateToResults();},planning,Gold);}
RefreshLeagueBadge();RefreshMarketBadge();RefreshNewsBadge();RefreshReception();RefreshConstructionUndo();Tick();
}
/// <summary>
/// height is a minimum: the row takes the larger of it and the measured text height plus 28. Text
/// is measured at body width minus 28, or at 276 while the body is 30 or narrower (not laid out
/// yet), so a 400-wide body measures at 372.
/// </summary>
void Line(string title,string text,int height=90){string full="<b>"+title+"</b>\n<size=17>"+text+"</size>";RectTransform row=Row(body,title,height+14);var tmp=Text("Content",row,full,Vector2.zero,Vector2.one,new Vector2(13,12),new Vector2(-13,-12),18);float textWidth=body.rect.width>30?body.rect.width-28:276;row.GetComponent<LayoutElement>().preferredHeight=Mathf.Max(height,tmp.GetPreferredValues(full,textWidth,float.PositiveInfinity).y+28);}
/// <summary>
/// Without a report, the empty-state text still comes with the finance links and current-facility
/// summary, and the method returns before the report-only lines.
/// </summary>
void BusinessRecords(){MonthReport report=LatestOperatingReport;SectionHeading("営業実績");FinalPeriodNote(body);if(report!=null)FlowText(body,"BusinessRecordPeriod",StudyRules.Date(report.month)+" の実績",17);
// Zero or positive profit gets a "+" and green; negative profit is red.
if(report!=null)Stat("税引後利益",(report.profit>=0?"+":"")+StudyRules.Money(report.profit),"",report.profit>=0?Green:Red);
else FlowText(body,"BusinessEmptyState","営業実績はまだありません。1か月営業すると、売上・費用・客室の利用状況を確認できます。",18);
RectTransform finance=Row(body,"FinanceLink",52);Button("OpenFinance",finance,"月次収支 →",Vector2.zero,Vector2.one,new Vector2(5,3),new Vector2(-5,-3),()=>ShowFinance(null,0),primary:true);
RectTransform usage=Row(body,"RoomUsageLink",52);Button("OpenRoomUsage",usage,"客室の利用状況 →",Vector2.zero,Vector2.one,new Vector2(5,3),new Vector2(-5,-3),()=>ShowFinance(null,3),primary:true);
// Capacity sums beds across connected buildings only.
List<Building> active=StudyRules.Connected(game.Save);Line("現在の設備",$"客室定員 {active.Sum(b=>StudyRules.Def(b.kind).beds)}人 / 日\n接続施設 {active.Count}軒",80);RoadTransportSummary();GuestSummaryButton();if(report==null)return;OperatingDiagnostics(body);MetricPair("定員の稼働率",report.occupancy+" %","日帰りの来訪",report.town==null?"未記録":report.town.dayVisitors+" 人");
// Margin is operating profit over sales, falling back to 0 when sales are 0; 200000 over 1000000
// shows as 20.0%.
Line("収支の内訳",$"売上　{StudyRules.Money(report.Sales)}\nうち温泉街　{(report.town==null?"未記録":StudyRules.Money(report.town.revenue))}\n費用・税金　{StudyRules.Money(report.Expenses)}\n営業利益率 {(report.Sales>0?(double)report.OperatingProfit/report.Sales:0):P1}",136);
// Satisfaction is shown only when at least one night was recorded.
Line("宿泊客の満足",report.nights>0?$"{report.satisfaction} / 100":"宿泊の利用記録はありません。",66);
Line("営業の振り返り",RecordedResultText(report.diagnosis),110);}
/// <summary>
/// With no town report, only the empty state and the fire, transport and guest summaries are drawn,
/// then the method returns.
/// </summary>
void Town(){MonthReport report=LatestOperatingReport;TownReport town=report?.town;if(town==null){SectionHeading("温泉街・店舗の利用");FlowText(body,"TownEmptyState","営業実績はまだありません。街を整えて1か月営業しましょう。",18);TownFireSummary();RoadTransportSummary();GuestSummaryButton();return;}SectionHeading("温泉街の営業実績");FlowText(body,"TownRecordPeriod",StudyRules.Date(report.month)+" の実績",17);MetricPair("街の魅力",town.appeal+" / 100","延べ利用",town.totalVisits+" 回");TownSafetySummary();TownFireSummary();RoadTransportSummary();GuestSummaryButton();Line("街歩きの記録",$"日帰り {town.dayVisitors}人・宿泊 {town.overnightVisitors}人\n2施設以上を回遊 {town.multiStopVisitors}人\n施設の延べ利用 {town.totalVisits}回\n街の魅力 {town.appeal} / 100",145);Line("街路の景観と生活施設",$"街の魅力への支援 +{town.amenitySupport} / 最大6\n景観 最大3、公共施設3系統 各1（重複なし）。売上なし・維持費あり。",132);
Line("改善の手掛かり",RecordedResultText(town.diagnosis),110);
Line("立寄りの見送り（回）",$"予算不足 {town.lostBudget}回　時間不足 {town.lostTime}回\n徒歩の負担 {town.lostWalk}回　にぎやかさ {town.lostNoise}回\n満員 {town.lostCapacity}回　外湯の男女枠 {town.lostBath}回\n行き先不足 {town.lostUnavailable}回",160);
// Facilities whose building is gone from the save are skipped. The row height starts at 200,
// becomes 225 for gender-split baths, and gains 24 when there is a security cost, so a split bath
// with trouble costs gets 249.
foreach(TownFacilityResult f in town.facilities){Building building=game.Save.buildings.Find(v=>v.id==f.buildingId);if(building==null)continue;int id=building.id;string finance=TownEconomy.Price(building.kind)==0?"回遊への運営投資 "+StudyRules.Money(-f.contribution):"店舗損益 "+StudyRules.Money(f.contribution);string genderLine=f.genderBath?$"\n女性 {f.womenVisits}/{f.womenCapacity}・男性 {f.menVisits}/{f.menCapacity}人":"";Line(StudyRules.Def(building.kind).name+$" #{id}",$"利用 {f.visits} / {f.capacity}人{genderLine}\n売上 {StudyRules.Money(f.revenue)}\n原価 {StudyRules.Money(f.variableCost)}・現在維持 {StudyRules.Money(JapanEconomy.Upkeep(game.Save,building.kind))}\n店舗スタッフ補填 {StudyRules.Money(f.staffCost)}"+(f.securityCost>0?"\nトラブル対応 "+StudyRules.Money(f.securityCost):"")+$"\n{finance}（共通費・税引前）\n{f.issue}",(f.genderBath?225:200)+(f.securityCost>0?24:0));
// Focusing then refreshing rebuilds the plaque for the newly focused building.
RectTransform row=Row(body,"Locate"+id,44);Button("Locate"+id,row,"この施設を見る",Vector2.zero,Vector2.one,new Vector2(8,5),new Vector2(-8,-5),()=>{game.World.Focus(id);Refresh();});}}
/// <summary>
/// field identifies the policy passed to game.Policy. Both steppers require an unlocked game as
/// well as the enabled flag.
/// </summary>
void Stepper(string label,string value,int field,bool enabled=true){RectTransform row=Row(body,"Policy"+field,94);Text("Title",row,label,new Vector2(0,1),Vector2.one,new Vector2(10,-38),new Vector2(-10,-5),19);
Button("Minus"+field,row,"－",Vector2.zero,new Vector2(0,0),new Vector2(10,8),new Vector2(50,45),()=>game.Policy(field,-1),!game.Locked&&enabled,Paper);
Text("Value",row,value,Vector2.zero,Vector2.one,new Vector2(58,8),new Vector2(-58,-42),18,align:TextAlignmentOptions.Center);
Button("Plus"+field,row,"＋",new Vector2(1,0),new Vector2(1,0),new Vector2(-50,8),new Vector2(-10,45),()=>game.Policy(field,1),!game.Locked&&enabled,Paper);
}
/// <summary>
/// The simple service mode is checked before individual settings, and the default text covers the
/// case where neither is active.
/// </summary>
void Policy(){SectionHeading("おもてなしの方針");Line("現在の方針",SimpleServicePolicyRules.Active(game.Save)?SimpleServicePolicyRules.Name(game.Save.servicePolicyMode)+"：料金とサービスを毎月調整。":ServicePolicyRules.Active(game.Save)?"個別に料金とサービスを設定中。":"これまでの料金・料理・備品で営業中。",84);
RectTransform editor=Row(body,"PolicyEditorEntry",58);Button("OpenServicePolicies",editor,"経営方針を選ぶ",Vector2.zero,Vector2.one,new Vector2(8,5),new Vector2(-8,-5),()=>OpenServicePolicies(-1),!game.Locked);}
void Staff(){if(!AdministrationRules.Available(game.Save)){OfficeRequirement();return;}StaffManagement();StaffTraining();}
/// <summary>
/// An active campaign's budget wins. Otherwise advertising (0 to 3) indexes the base table, which
/// is scaled by spending.
/// </summary>
void Investment(){if(!AdministrationRules.Available(game.Save)){OfficeRequirement();return;}SectionHeading("広報・企画");RectTransform campaign=Row(body,"CampaignEditorEntry",58);Button("OpenCampaignPlan",campaign,"広告・タイアップを設定",Vector2.zero,Vector2.one,new Vector2(8,5),new Vector2(-8,-5),OpenPublicity,!game.Locked);long advertisingBudget=CampaignRules.Active(game.Save)?CampaignRules.Current(game.Save).budget:JapanEconomy.Scale(new[]{0L,120000L,320000L,650000L}[game.Save.advertising],JapanEconomy.Current(game.Save).spending);Line("広告の月額予算",StudyRules.Money(advertisingBudget),70);}
void StaffTraining(){SectionHeading("従業員の研修");
bool trainable=StudyRules.Connected(game.Save).Any(b=>b.kind==BuildingKind.Training);
// The training level (0 to 2) picks the label, and field 4 routes the stepper to the training
// setting.
Stepper("従業員の研修",new[]{"実施しない","通常研修","集中研修"}[game.Save.training],4,trainable);
// The cost is training level times 70000, scaled by wages, so intensive training starts from
// 140000 before scaling.
Line("研修費 / 月",trainable?StudyRules.Money(JapanEconomy.Scale(game.Save.training*70000L,JapanEconomy.Current(game.Save).wages))+"\n月末に担当技能が向上。":"研修室の接続が必要です。",103);
}
/// <summary>
/// width and height set the centred card size, defaulting to 950 by 700.
/// </summary>
RectTransform Modal(string title,int width=950,int height=700){
LeaveTitleCamera();
LeaveChampionTown();
// Resetting every overlay flag leaves only the new modal considered open.
storyBack=null;achievementsOpen=false;StoryLibraryOpen=false;helpOpen=false;tuningOpen=false;helpReturn=null;resetAllDialog=false;demoImportOpen=false;CloseRacing();ReleaseSaveBrowser();EndKeyCapture(null);settingsOpen=false;keySettingsOpen=false;operatingDiagnosticsOpen=false;financeOpen=false;servicePolicyOpen=false;policyResultsOpen=false;leagueOpen=false;economyOpen=false;scenarioOpen=false;newsOpen=false;newsReading=false;guideOpen=false;
// Any existing modal is hidden at once and destroyed, so only one modal panel exists.
if(modal!=null){modal.gameObject.SetActive(false);Destroy(modal.gameObject);}
modal=Panel("Modal",root,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero,new Color(.06f,.14f,.11f,.78f));
// On the title screen the backdrop is drawn behind the card, with the landscape rule layered over
// it only when a title is given.
if(game.Phase==StudyPhase.Title){CreateTitleBackdrop(modal);if(!string.IsNullOrEmpty(title))JournalRule("QuietLandscape",modal,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero,new Color(.08f,.16f,.14f,.38f));}
RectTransform card=Panel("Card",modal,new Vector2(.5f,.5f),new Vector2(.5f,.5f),new Vector2(-width/2f,-height/2f),new Vector2(width/2f,height/2f),Paper);
// The heading never wraps; auto-sizing shrinks long titles from 27 down to 22.
var heading=Text("ModalTitle",card,title,new Vector2(0,1),Vector2.one,new Vector2(28,-64),new Vector2(-28,-12),27,Green,TextAlignmentOptions.MidlineLeft);heading.fontStyle=FontStyles.Bold;heading.textWrappingMode=TextWrappingModes.NoWrap;heading.enableAutoSizing=true;heading.fontSizeMin=22;heading.fontSizeMax=27;
// The canvas update lets FitModal read current sizes, and the title atmosphere crop is refreshed
// only after fitting.
Rule(card,-65);Canvas.ForceUpdateCanvases();FitModal(card);var atmosphere=modal.GetComponentInChildren<StudyTitleAtmosphere>();if(atmosphere!=null)atmosphere.RefreshCrop();
return card;
}    }
}
