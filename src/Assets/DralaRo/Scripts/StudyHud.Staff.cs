/*
 * Builds the staff screen of the study HUD: a summary strip with headcount, monthly payroll and
 * total labor cost, four department cards with daily capacity, and a roster table with one row per
 * employee. Each department card and roster row reads game.Save directly. Changes to an employee's
 * role go through a modal that closes itself before calling game.Assign. The same partial class
 * holds portrait and dialogue-beat helpers keyed to two speakers. It also runs the champion
 * ending, which frames the finished town, keeps the callback that restores the previous view in
 * restoreTownView, and clears it when the town is left.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace DralaRo{public sealed partial class StudyHud:MonoBehaviour{void StaffManagement(){MonthReport report=LatestOperatingReport;int staff=game.Save.staff.Count;int working=game.Save.staff.Count(e=>e.role!=StaffRole.Rest);long payroll=game.Save.staff.Sum(e=>JapanEconomy.Wage(game.Save,e));long mandatory=(long)Math.Round(payroll*0.15m,MidpointRounding.AwayFromZero);long cost=payroll+mandatory+WelfareRules.Evaluate(game.Save).TotalCost;if(game.Locked)Text("StaffViewState",right,"閲覧のみ",new Vector2(.65f,1),new Vector2(.9f,1),new Vector2(4,-44),new Vector2(-4,-13),16,Muted,TextAlignmentOptions.TopLeft).lineSpacing=0;
var summary=FlatPaper("StaffManagementSummary",right,new Vector2(0,1),Vector2.one,new Vector2(20,-156),new Vector2(-20,-99),Paper);
// Resting count is staff minus working, because working counts everyone whose role is not Rest;
// the "/ 12" is a fixed figure in the label.
Text("StaffHeadcount",summary,$"在籍 <b>{staff}</b> / 12人　勤務 {working}人　休養 {staff-working}人",new Vector2(0,1),new Vector2(.43f,1),new Vector2(2,-39),new Vector2(-4,-1),21,Green).lineSpacing=0;
Text("StaffPayroll",summary,"月給計 <b>"+StudyRules.Money(payroll)+"</b>",new Vector2(.43f,1),Vector2.one,new Vector2(4,-38),new Vector2(-348,-1),20,Green).lineSpacing=0;
// cost is payroll plus a 15% mandatory share rounded away from zero plus the welfare total;
// payroll 300,000 gives 45,000, so cost is 345,000 plus welfare.
Text("StaffCostBreakdown",summary,"人件費 "+StudyRules.Money(cost)+" / 月",Vector2.zero,Vector2.one,new Vector2(2,1),new Vector2(-348,-33),13,Muted).lineSpacing=0;
// Unlike the roster's assign buttons, these two pass a constant true rather than !game.Locked.
Button("OpenRecruitment",summary,"募集条件・採用",new Vector2(1,0),Vector2.one,new Vector2(-332,8),new Vector2(-166,-5),()=>ShowRecruitment(),true,Green);
Button("OpenWelfare",summary,"福利厚生",new Vector2(1,0),Vector2.one,new Vector2(-154,8),new Vector2(-2,-5),()=>ShowStaffWelfare(),true);
// One snapshot is taken and shared by all four cards, so they show the same report month.
var diagnostic=OperatingDiagnosticsSnapshot.Capture(game.Save);
// The loop index is used as the StaffRole value, the snapshot's department slot and the label
// index in StudyRules.Roles, so these must stay in the same order.
for(int i=0;i<4;i++)StaffDepartmentCard((StaffRole)i,i,diagnostic);
// A negative operatingDepartmentFocus means no department is focused and the prefix is empty.
string focus=operatingDepartmentFocus>=0?StudyRules.Roles[operatingDepartmentFocus]+"を確認中。":"";
Text("StaffManagementHelp",right,focus+"部署の上限には勤務条件と設備を反映します。",new Vector2(0,1),Vector2.one,new Vector2(22,-307),new Vector2(-240,-280),14,Muted).lineSpacing=0;
// The link to last month's diagnosis appears only when an operating report exists.
if(report!=null)Button("StaffRecordedDiagnosis",right,"前月の不足・実績 →",new Vector2(1,1),Vector2.one,new Vector2(-224,-307),new Vector2(-22,-280),()=>ShowOperatingDiagnostics(report));
var headings=FlatPaper("StaffRosterHeadings",right,new Vector2(0,1),Vector2.one,new Vector2(20,-335),new Vector2(-32,-309),new Color(.88f,.91f,.86f));
// StaffColumns holds column boundaries, so column c spans StaffColumns[c] to StaffColumns[c+1] and
// seven columns need eight entries; heading offsets replace StaffCell's vertical inset of 4 with
// 0.
foreach(int c in Enumerable.Range(0,7)){var heading=StaffCell("StaffColumn"+c,headings,StaffColumnLabels[c],c,14,Green);heading.rectTransform.offsetMin=new Vector2(7,0);heading.rectTransform.offsetMax=new Vector2(-7,0);}
RectTransform skillHeader=Rect("StaffSkillHeadings",headings,new Vector2(StaffColumns[2],0),new Vector2(StaffColumns[3],1),new Vector2(3,0),new Vector2(-3,0));
// Column 2 is split into four quarter-width sub-headings that line up with the per-row skill cells
// built in StaffRosterRow.
foreach(int skill in Enumerable.Range(0,4))Text("StaffSkillHeading"+skill,skillHeader,StudyRules.Roles[skill],new Vector2(skill*.25f,0),new Vector2((skill+1)*.25f,1),Vector2.zero,Vector2.zero,13,Green,TextAlignmentOptions.Center).lineSpacing=0;
body.GetComponent<VerticalLayoutGroup>().spacing=4;
foreach(var employee in game.Save.staff)StaffRosterRow(employee,report);
// With no staff, a single help row replaces the empty roster.
if(staff==0){var empty=Row(body,"NoStaff",110,Paper);Text("NoStaffHelp",empty,"従業員がいません。採用してください。",Vector2.zero,Vector2.one,new Vector2(16,22),new Vector2(-16,-22),20,Green,TextAlignmentOptions.MidlineLeft);}
}
/// <summary>
/// Cleaning capacity is raised by 25% when any connected building is a laundry, so a base of 20
/// becomes 25.
/// </summary>
void StaffDepartmentCard(StaffRole role,int index,OperatingDiagnosticsSnapshot diagnostic){var connected=StudyRules.Connected(game.Save);int assigned=game.Save.staff.Count(e=>e.role==role);float capacity=StudyRules.StaffDailyCapacity(game.Save,role);bool washes=role==StaffRole.Cleaning&&connected.Any(b=>b.kind==BuildingKind.Laundry);if(washes)capacity*=1.25f;
// Cooking is capped at 12 per connected kitchen: with two kitchens and a base of 30 the card shows
// 24, and with no kitchen it shows 0.
float kitchenCapacity=connected.Count(b=>b.kind==BuildingKind.Kitchen)*12f;if(role==StaffRole.Cooking)capacity=Mathf.Min(capacity,kitchenCapacity);
// Cards take a quarter of the width each; the outer edges are inset 20 px and the inner edges 5
// px.
var card=FlatPaper("StaffDepartment"+index,right,new Vector2(index*.25f,1),new Vector2((index+1)*.25f,1),new Vector2(index==0?20:5,-274),new Vector2(index==3?-20:-5,-162),new Color(.922f,.946f,.901f));
FlatPaper("StaffDepartmentEdge",card,new Vector2(0,1),Vector2.one,new Vector2(0,-3),Vector2.zero,Green);
Text("StaffDepartmentTitle"+index,card,$"{StudyRules.Roles[index]}　<b>{assigned}人</b>"+(operatingDepartmentFocus==index?"　確認中":""),new Vector2(0,1),Vector2.one,new Vector2(12,-37),new Vector2(-10,-5),17,Green).lineSpacing=0;
Text("StaffCapacity"+index,card,$"<size=14>部署上限</size>　<b>{capacity:0.#}</b> <size=13>人分 / 日</size>",new Vector2(0,1),Vector2.one,new Vector2(12,-70),new Vector2(-10,-32),24,Green,TextAlignmentOptions.MidlineLeft).lineSpacing=0;
// The basis line explains where the number came from: the kitchen cap (or a missing-kitchen notice
// when it is 0), the laundry multiplier, or the sum of assigned staff.
string basis=role==StaffRole.Cooking?kitchenCapacity==0?"接続した厨房が必要":$"厨房上限 {kitchenCapacity:0.#}人分 / 日":washes?"洗濯室 ×1.25":"担当者の能力合計";
var department=diagnostic.departments[index];
// With a report, recorded load and shortage are shown when the department has them; otherwise
// coverage is shown as a whole percentage.
if(diagnostic.report!=null)basis+="\n"+StudyRules.Date(diagnostic.report.month)+(department.hasRecordedLoad?$" 負荷 {department.recordedLoad:0.#} / 不足 {department.recordedShortage:0.#}":$" 充足 {department.recordedCoverage:P0}");
Text("StaffStatus"+index,card,basis,Vector2.zero,new Vector2(1,0),new Vector2(12,4),new Vector2(-12,42),12,Muted).lineSpacing=0;
}
/// <summary>
/// Cells are placed horizontally by column boundaries with a 7×4 inset and left-middle alignment;
/// callers reset offsets afterwards when they need other padding.
/// </summary>
TextMeshProUGUI StaffCell(string name,Transform parent,string value,int column,int size=17,Color?color=null){var cell=Text(name,parent,value,new Vector2(StaffColumns[column],0),new Vector2(StaffColumns[column+1],1),new Vector2(7,4),new Vector2(-7,-4),size,color,TextAlignmentOptions.MidlineLeft);cell.lineSpacing=0;return cell;}
void StaffRosterRow(Employee employee,MonthReport report){int id=employee.id;bool resting=employee.role==StaffRole.Rest;
// Resting rows get a greyer tint; the sprite is cleared so the flat colour shows, and a 1-pixel
// line marks the row's bottom edge.
var row=Row(body,"Staff"+id,60,resting?new Color(.94f,.944f,.923f):Paper);row.GetComponent<Image>().sprite=null;FlatPaper("StaffRowLine",row,Vector2.zero,new Vector2(1,0),new Vector2(0,0),new Vector2(0,1),new Color(.81f,.84f,.78f));
// Face variant 1 is used at fatigue 65 or more, the same threshold that turns the fatigue text and
// bar red.
Face("Portrait",row,new Vector2(5,8),new Vector2(45,53),id,employee.fatigue>=65?1:0);
// The name cell is pushed 52 px right to clear the portrait, shrinks between 13 and 17 pt, and
// ends in an ellipsis instead of wrapping.
var naming=StaffCell("Name",row,employee.name,0,17,Green);naming.rectTransform.offsetMin=new Vector2(52,4);naming.rectTransform.offsetMax=new Vector2(-5,-4);naming.enableAutoSizing=true;naming.fontSizeMin=13;naming.fontSizeMax=17;naming.textWrappingMode=TextWrappingModes.NoWrap;naming.overflowMode=TextOverflowModes.Ellipsis;naming.fontStyle=FontStyles.Bold;
// The id is captured rather than the employee, so the modal looks the employee up again when it
// opens.
Button("Assign"+id,row,StudyRules.Roles[(int)employee.role],new Vector2(StaffColumns[1],0),new Vector2(StaffColumns[2],1),new Vector2(6,10),new Vector2(-6,-10),()=>ShowStaffAssignment(id),!game.Locked,resting?Light:ButtonRest);
var skills=Rect("Skills",row,new Vector2(StaffColumns[2],0),new Vector2(StaffColumns[3],1),new Vector2(3,4),new Vector2(-3,-4));
// The skill cell whose index equals the current role's value is filled green with bold
// paper-coloured text.
foreach(int k in Enumerable.Range(0,4)){bool selected=(int)employee.role==k;var cell=FlatPaper("StaffSkillCell"+k,skills,new Vector2(k*.25f,0),new Vector2((k+1)*.25f,1),new Vector2(3,9),new Vector2(-3,-9),selected?Green:Color.clear);Text("StaffSkill"+k,cell,employee.Skill((StaffRole)k).ToString(),Vector2.zero,Vector2.one,new Vector2(0,1),new Vector2(0,-1),17,selected?Paper:Muted,TextAlignmentOptions.Center).fontStyle=selected?FontStyles.Bold:FontStyles.Normal;}
StaffCell("StaffPersonalCapacity",row,resting?"—":StudyRules.EmployeeDailyCapacity(employee,employee.role).ToString("0.#"),3,20,resting?Muted:Ink);
var fatigue=StaffCell("Fatigue",row,employee.fatigue+" / 100",4,15,employee.fatigue>=65?Red:Ink);fatigue.rectTransform.offsetMin=new Vector2(8,22);fatigue.rectTransform.offsetMax=new Vector2(-7,-6);
var track=FlatPaper("StaffFatigueTrack",row,new Vector2(StaffColumns[4],0),new Vector2(StaffColumns[5],0),new Vector2(8,12),new Vector2(-14,16),new Color(.82f,.85f,.78f));
// The fill width is fatigue/100 clamped to 0–1, so 40 gives 0.4 and values above 100 stay full.
FlatPaper("StaffFatigueFill",track,Vector2.zero,new Vector2(Mathf.Clamp01(employee.fatigue/100f),1),Vector2.zero,Vector2.zero,employee.fatigue>=65?Red:Gold);
StaffCell("Wage",row,StudyRules.Money(JapanEconomy.Wage(game.Save,employee)),5);
// Contract figures are used only when a contract exists with schema 1; otherwise 8 hours and 2
// days off are shown.
StaffCell("StaffContract",row,$"1日 {(employee.contract?.schema==1?employee.contract.dailyHours:8)}時間\n週休 {(employee.contract?.schema==1?employee.contract.weeklyDaysOff:2)}日",6,14,Muted);
}
/// <summary>
/// The modal returns silently when the office check fails or the id is no longer on staff.
/// </summary>
void ShowStaffAssignment(int id){if(!RequireOffice())return;var employee=game.Save.staff.Find(e=>e.id==id);if(employee==null)return;var panel=Modal(employee.name+"の担当を選ぶ",930,318);
// Choices sit at x = 28 + i·176 with width 166, leaving 10 px gaps; the last spans 732–898 inside
// the 930-wide panel. The modal is closed before Assign runs, and role is a fresh local per
// iteration, so each button's closure keeps its own role.
for(int i=0;i<5;i++){StaffRole role=(StaffRole)i;float x=28+i*176;var choice=Button("AssignRole"+i,panel,StudyRules.Roles[i],Vector2.zero,Vector2.zero,new Vector2(x,156),new Vector2(x+166,226),()=>{CloseModal();game.Assign(id,role);},!game.Locked);
SetButtonSelected(choice,employee.role==role);string text=role==StaffRole.Rest?"疲労を回復":$"技能 {employee.Skill(role)}　対応 {StudyRules.EmployeeDailyCapacity(employee,role):0.#}人/日";Text("AssignmentCapacity"+i,panel,text,Vector2.zero,Vector2.zero,new Vector2(x,116),new Vector2(x+166,149),14,Muted,TextAlignmentOptions.Center).lineSpacing=0;}
Text("AssignmentNote",panel,game.Locked?"営業中は閲覧のみ。":"休養中も給与は発生します。",Vector2.zero,new Vector2(1,0),new Vector2(30,76),new Vector2(-30,108),14,Muted).lineSpacing=0;
Button("AssignmentClose",panel,"変更せず戻る",new Vector2(.5f,0),new Vector2(.5f,0),new Vector2(-130,22),new Vector2(130,65),CloseModal);}
RawImage ReportPortrait(Transform parent,Vector2 anchor,Vector2 corner,float size){var portrait=Rect("ReportPortrait",parent,anchor,anchor,corner,corner+Vector2.one*size).gameObject.AddComponent<RawImage>();portrait.raycastTarget=false;return portrait;}
/// <summary>
/// Only the two known speakers map to a texture; any other speaker leaves the texture null and the
/// image disabled. Each speaker gets its own crop.
/// </summary>
static void SetReportPortrait(RawImage image,string speaker,ReportExpression expression){string character=speaker=="夏希"?"Natsuki":speaker=="琴音"?"Kotone":null;image.texture=character==null?null:Resources.Load<Texture2D>("Innkeepers/"+character+expression);image.uvRect=speaker=="夏希"?new Rect(.1f,.47f,.72f,.48f):new Rect(.13f,.46f,.72f,.48f);image.enabled=image.texture!=null;}
/// <summary>
/// Unlike SetReportPortrait, any other speaker throws; the background name is the character,
/// "Standing" and the expression joined.
/// </summary>
static DialogueBeat Standing(string place,string scenery,string speaker,string line,ReportExpression expression=ReportExpression.Normal)=>new(place,scenery,speaker,line,expression,(speaker=="夏希"?"Natsuki":speaker=="琴音"?"Kotone":throw new ArgumentException(speaker))+"Standing"+expression);
void ShowHomecoming(Action done,Action back,string finish)=>ShowDialogue("帰郷",HomecomingBeats,done,back,finish,paceHomecoming:true);
/// <summary>
/// Only the champion branch loads a scenery texture; the other branch passes null.
/// </summary>
void ShowFinalMorning(bool champion){void Results(){ShowEnding();FocusModalControl("EndingStory");}var scenery=champion?Resources.Load<Texture2D>("StoryScenery/ChampionMorning"):null;ShowDialogue(champion?"優勝の翌朝":"品評会の翌朝",champion?ChampionMorning:AfterFinalReview,ShowChampionTown,Results,"温泉街を眺める",scenery,Results,false);}
/// <summary>
/// The modal is created and then hidden and made transparent so the framed town stays visible. The
/// view stays for six seconds of unscaled time, so timeScale does not affect it. A 91 px band at
/// the bottom holds the inn name and the return control, which is also set as storyBack.
/// </summary>
void ShowChampionTown(){Modal("",1120,728).gameObject.SetActive(false);modal.GetComponent<Image>().color=Color.clear;restoreTownView=game.World.FrameFinishedTown();UpdateTitleHudVisibility();townViewUntil=Time.unscaledTime+6;var wash=Rect("ChampionTown",modal,Vector2.zero,new Vector2(1,0),Vector2.zero,new Vector2(0,91));wash.gameObject.AddComponent<DialogueInkWash>().raycastTarget=false;Text("TownName",wash,game.Save.innName,Vector2.zero,Vector2.one,new Vector2(48,10),new Vector2(-225,-23),24,TravelCream,TextAlignmentOptions.MidlineLeft);DialogueControl("TownToResults",wash,"結果へ戻る",-210,-32,FinishChampionTown,false);storyBack=FinishChampionTown;FocusModalControl("TownToResults");}
void FinishChampionTown(){ShowEnding();FocusModalControl("EndingStory");}
/// <summary>
/// Does nothing when no restore callback is stored; clearing it after the call makes later calls
/// no-ops.
/// </summary>
void LeaveChampionTown(){if(restoreTownView==null)return;restoreTownView();restoreTownView=null;UpdateTitleHudVisibility();}}}
