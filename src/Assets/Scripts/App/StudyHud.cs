/*
 * Drives the tutorial overlay of the HUD. It picks the guide card's title, body and button text
 * for each tutorial step, decides what the card's main button does, and adds step-specific hints
 * and buttons to the build catalogue and the month-end ledger modal. RefreshTutorialHud is the
 * hub: it hides everything when the tutorial is inactive, clears per-save flags when the save
 * changes, fills the card from TutorialCopy, then calls the two patch methods.
 * TutorialPlacementCopy and TutorialPrimary test similar conditions (plan, funds, floor, tool,
 * rotation), so the button usually acts on whatever the card is describing. Fields such as
 * tutorialCatalogueModal and tutorialResultModal record which modal instance was already patched,
 * so its extra widgets are built only once.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace DralaRo { public sealed partial class StudyHud:MonoBehaviour {
(string title,string body,string next) TutorialCopy(TutorialStep step)=>step switch {
TutorialStep.Goal=>("宿をひと部屋広げよう",(game.Save.sandbox?"今日は増築の練習ね。":SurvivalRules.Active(game.Save)?"この大会、毎月の順位が大事よ。":StudyDemo.Enabled?"体験版は半年。まずは最初のひと月ね。":"三年後の品評会、一緒に優勝しようね。")+"\nまずは和室をひとつ建てましょ。空いてる場所、私が案内するわ。","増築する場所へ\u3000→"),
TutorialStep.BuildRoom=>TutorialPlacementCopy(false),
TutorialStep.ConnectRoom=>TutorialPlacementCopy(true),
TutorialStep.Operate=>game.Phase==StudyPhase.Operating?("営業の様子を見てみよう",
    "お客さんの様子を見てみよっか。\n今は眺めていて大丈夫。待たずに今月の売上を見るなら、右下の「月末へ」よ。",
    "月末へ\u3000→"):("お客さんを迎えよう",TutorialCapacityCopy()+
    "\n右下の「営業を眺める」で宿を開けましょ。","営業を眺める\u3000→"),
TutorialStep.Review=>game.Phase==StudyPhase.Operating?("今月の営業を進めよう","前月の結果も保存されています。\n今月の営業が終わったら、\n新しい結果を確認しましょう。","今月の月末へ\u3000→"):("営業結果を確かめよう","お疲れさまでした。帳簿を開きましょう。何人泊まって、いくら手元に残ったでしょう？","営業結果を確認\u3000→"),
_=>("最初の1か月を終えました","配置と営業を見直しながら、\n自分の温泉街を育てましょう。","")};
/// <summary>
/// Beds are summed over connected buildings only. The celebratory line appears only when the
/// tutorial target is among them and its definition has beds; e.g. connected rooms with 4 and 6
/// beds, target 6, gives "あと6人", "全体10人".
/// </summary>
string TutorialCapacityCopy(){
var all=StudyRules.Connected(game.Save);
int beds=all.Sum(b=>StudyRules.Def(b.kind).beds);
var target=TutorialRules.Target(game.Save);
// A null target, or one not yet connected, leaves added at 0 and falls back to the plain capacity
// line.
bool connected=target!=null&&all.Any(b=>b.id==target.id);
int added=connected?StudyRules.Def(target.kind).beds:0;
if(added<=0)return $"営業できる定員は {beds}人 / 日。";
return $"通路がつながったわ！\u3000この部屋で毎日あと{added}人、宿全体で{beds}人泊まれるわよ。";
}
(string title,string body,string action) TutorialPlacementCopy(bool path){
var plan = game.TutorialGuide?.Plan;
if(plan == null) return ("増築場所を確認しよう","「場所を映す」で宿のそばへ。\n建てられる区画を確認します。","場所を映す\u3000→");
// Negative cash outside sandbox is reported before plan validity, and its action label is empty.
if (game.Save.cash < 0 && !game.Save.sandbox) return ("資金を立て直そう","資金が足りないわ。直前の建設を戻すか、案内を閉じて不要な施設を撤去してね。","");
if(!plan.valid)return("今の宿で営業しよう",path?"ここまで通路を引ける空きがないみたい。今月はつながっている施設で営業しましょ。":"宿のそばに増築できる場所が見つからないわ。今ある施設で営業しましょ。","今の施設で営業\u3000→");
// Connecting needs only the path, but building needs room and path together; e.g. roomCost 50000
// and pathCost 3000 require 53000 in hand.
long cost=path?plan.pathCost:plan.roomCost+plan.pathCost;
if(game.Save.cash<cost)return("建設資金を確認しよう","あと"+StudyRules.Money(cost)+"必要ね。手元は"+StudyRules.Money(game.Save.cash)+"。今月は今の施設でお客さんを迎えましょ。","今の施設で営業\u3000→");
// Floors are shown one-based, so plan.floor 0 reads "1階".
if(game.World.CurrentFloor!=plan.floor||!game.World.Interior)return($"{(plan.floor+1).ToString()}階の室内を開こう",$"下の「{(plan.floor+1).ToString()}階」を押します。\n案内の枠と通路を、\n同じ階で確認しましょう。",$"{(plan.floor+1).ToString()}階を開く\u3000→");
if(!tutorialSitePrepared)return("増築する場所を見よう","和室を置ける場所を探しておいたわ。宿のそばの①まで案内するね。","場所を映す\u3000→");
if(game.Tool!=(path?BuildingKind.Path:BuildingKind.Room))return path?("「屋内の通路」を選ぼう","和室に入れるように、玄関とつなごう。左下の「建てる」を押してね。","屋内の通路を選ぶ\u3000→"):("「建てる」を開こう","①が新しい和室の場所よ。左下の「建てる」を押してね。","「建てる」を開く\u3000→");
// Rotation is checked only for the room step; paths have no orientation requirement here.
if(!path&&game.Rotated!=plan.roomRotated)return("建てる前に回転してみよう","入口の矢印を見て。"+StudyKeyBindings.Name(StudyCommand.RotateBuilding)+" キーか下のボタンで、和室をくるっと回してみて。","和室を回転する");
if(path)return("番号順に通路をつなごう",
$"地面の「②-1」をクリックしてね。残り{plan.path.Count}マス、合計{StudyRules.Money(plan.pathCost)}。光ったマスをひとつずつつなごう。",
"");
return("①の丸をクリック","地面の①にマウスを合わせて。建物が緑に光ったら左クリックで建設よ。光っているマスに置いてね。","");
}
/// <summary>
/// When the card is visible the reception goal panel moves down by 36, e.g. offsets -623/-423
/// become -659/-459.
/// </summary>
void LayoutTutorialGoal(bool cardVisible){
if(!receptionGoal)return;
float extra=cardVisible?36:0;
receptionGoal.offsetMin=new Vector2(-326f,-623-extra);receptionGoal.offsetMax=new Vector2(-20f,-423-extra);
}
public void RefreshTutorialHud(){
if(!tutorialCard||game.Save==null)return;
bool show=TutorialRules.Active(game.Save)&&game.Phase!=StudyPhase.Title&&game.Phase!=StudyPhase.Ending;
if(!show){
HideTutorialSpotlight();tutorialCard.gameObject.SetActive(false);tutorialFocus.gameObject.SetActive(false);tutorialMetricFocus.gameObject.SetActive(false);tutorialFocusButton=null;tutorialResultModal=null;LayoutTutorialGoal(false);
if(tutorialCatalogueHint)tutorialCatalogueHint.gameObject.SetActive(false);
return;
}
// A different save object resets the site and policy flags, so a loaded or new save starts the
// guide fresh.
if(tutorialShownSave!=game.Save){tutorialShownSave=game.Save;tutorialSitePrepared=false;tutorialPolicyLesson=false;}
var step=game.Save.tutorial.step;
// The card hides while any modal, the management panel (including while its amount is still above
// 0.01), loading or the prologue blocks play.
var blockingModal=ModalOpen||managementOpen||managementAmount>=.01f||StudyLoading.Active||StudyPrologue.GameplayBlocked;
tutorialCard.gameObject.SetActive(!blockingModal);LayoutTutorialGoal(!blockingModal);
if(!blockingModal){
// The step counter is clamped to 1..5, and the portrait is reset only when the label text actually
// changes.
var copy=TutorialCopy(step);bool review=step==TutorialStep.Review;string tutorialSpeaker="夏希";ReportExpression tutorialExpression=review?ReportExpression.Normal:(step==TutorialStep.Operate?ReportExpression.Smile:ReportExpression.Normal);string steptext=tutorialSpeaker+"\u3000"+Mathf.Clamp((int)step+1,1,5)+" / 5";if(tutorialStepLabel.text!=steptext){tutorialStepLabel.text=steptext;SetReportPortrait(tutorialHost,tutorialSpeaker,tutorialExpression);}tutorialTitle.text=copy.title;tutorialBody.text=copy.body;tutorialActionLabel.text=copy.next;
tutorialAction.interactable=step==TutorialStep.Goal||step==TutorialStep.Review||game.Phase==StudyPhase.Planning||game.Phase==StudyPhase.Operating;
tutorialShowSite.gameObject.SetActive(false);
if(tutorialShowSite.gameObject.activeSelf)tutorialShowSite.interactable=game.TutorialGuide?.Plan?.valid==true;
}
// These run even while the card is hidden, because they decorate the open modal and drive the
// spotlight.
PatchTutorialCatalogue(step);PatchTutorialResult();UpdateTutorialSpotlight(step,!blockingModal);
}
void TutorialPrimary(){
if(!TutorialRules.Active(game.Save))return;
var step=game.Save.tutorial.step;
// In planning on the build or connect step, an invalid or unaffordable plan turns the button into
// "start the month", using the same cost rule as the card. If that request fails without opening a
// modal, game.Message is shown instead.
if(game.Phase == StudyPhase.Planning && (step == TutorialStep.BuildRoom || step == TutorialStep.ConnectRoom)){var plan=game.TutorialGuide?.Plan;if(plan != null && (!plan.valid || game.Save.cash < (step == TutorialStep.ConnectRoom ? plan.pathCost : plan.roomCost + plan.pathCost))) {if(!game.RequestStartMonth() && !ModalOpen) Info("営業の準備",game.Message);return;}}
switch(step){
case TutorialStep.Goal:
    // A successful continue marks the site as prepared so the next step skips the site preview.
    if(game.ContinueTutorial()){tutorialSitePrepared=true;Refresh();}
    break;
case TutorialStep.BuildRoom:
    // Each press resolves one missing condition and stops: preview site, switch floor, open the
    // catalogue, or rotate. Once the tool and rotation match, the press does nothing and the
    // player must click the ground.
    if(game.Phase!=StudyPhase.Planning)break;if(!tutorialSitePrepared){ShowTutorialSite();break;}
    var p=game.TutorialGuide?.Plan;if(p==null||!p.valid){ShowTutorialSite();break;}
    if(game.World.CurrentFloor!=p.floor||!game.World.Interior){game.World.SetFloor(p.floor);break;}
    if(game.Tool==BuildingKind.Room){if(game.Rotated!=p.roomRotated)game.RotateConstruction();}
    else{catalogueQuery="";catalogueAffordable=false;cataloguePreview=BuildingKind.Room;ShowBuildCatalogue(0,ConstructionArea.Inn);break;}
    break;
case TutorialStep.ConnectRoom:
    if(game.Phase!=StudyPhase.Planning)break;if(!tutorialSitePrepared){ShowTutorialSite();break;}
    var q=game.TutorialGuide?.Plan;if(q==null||!q.valid){ShowTutorialSite();break;}
    if(game.World.CurrentFloor!=q.floor||!game.World.Interior){game.World.SetFloor(q.floor);break;}
    // Connecting skips the catalogue and selects the path tool directly after closing both panels.
    buildOpen=false;managementOpen=false;game.Choose(BuildingKind.Path);break;
case TutorialStep.Operate:
    buildOpen=false;managementOpen=false;
    // While operating the press settles the month; in planning it starts the month.
    if(game.Phase==StudyPhase.Operating){game.RequestSettle();break;}if(game.Phase==StudyPhase.Planning){game.RequestStartMonth();break;}
    break;
case TutorialStep.Review:
    if(game.Phase==StudyPhase.Operating){game.RequestSettle();break;}
    // Outside operation the review step reopens the stored tutorial result.
    ShowTutorialResults(TutorialRules.Result(game.Save));
    break;}}
/// <summary>
/// A null report is ignored; the refresh afterwards lets PatchTutorialResult decorate the newly
/// opened ledger.
/// </summary>
public void ShowTutorialResults(MonthReport report){if(report==null)return;ShowResults(report);RefreshTutorialHud();}
void PatchTutorialCatalogue(TutorialStep step){
tutorialCatalogueFocus=null;
// The focus is cleared on every call, so the spotlight has no catalogue target unless the open
// modal is the catalogue and the step is build or connect.
if(!ModalOpen||!modal.Find("Card/OpenGuidebook")||(step!=TutorialStep.BuildRoom&&step!=TutorialStep.ConnectRoom))return;
// The hint text is created once per catalogue modal instance and reused on later refreshes.
if(tutorialCatalogueModal!=modal){
tutorialCatalogueModal=modal;
Transform parent=modal.Find("Card");
tutorialCatalogueHint=Text("TutorialCatalogueHint",parent,"",Vector2.zero,Vector2.zero,new Vector2(568,27),new Vector2(928,84),16,Green,TextAlignmentOptions.MidlineLeft);
tutorialCatalogueHint.fontStyle=FontStyles.Bold;
tutorialCatalogueHint.lineSpacing=1;
}
var wanted=step==TutorialStep.BuildRoom?BuildingKind.Room:BuildingKind.Path;
var name=StudyRules.Def(wanted).name;
var section=ConstructionCatalogue.PrimarySection(wanted);
// Only an active item for the wanted kind counts; a filtered-out or hidden entry leads to the
// guidance below.
var item=modal.GetComponentsInChildren<Button>().FirstOrDefault(b=>b.name=="CatalogueItem"+(int)wanted&&b.gameObject.activeInHierarchy);
// When the item is not listed, the causes are resolved in order: search or budget filter first,
// then a non-inn area, then the category.
if(item==null){
if(catalogueQuery.Length>0||catalogueAffordable){
tutorialCatalogueFocus="ResetCatalogue";
tutorialCatalogueHint.text="案内：「検索・予算を解除」を押し、\n「"+name+"」を探します。";
}else if(catalogueArea!=ConstructionArea.Inn&&catalogueArea!=ConstructionArea.All){
tutorialCatalogueFocus="CatalogueAreaInn";
tutorialCatalogueHint.text="案内：上の「旅館の増改築」を\n押してください。";
}else{
tutorialCatalogueFocus="CatalogueCategory"+(int)section;
tutorialCatalogueHint.text="案内：左の「"+ConstructionCatalogue.SectionName(section)+"」を\n押してください。";
}
return;
}
if(cataloguePreview!=wanted){
tutorialCatalogueFocus=item.name;
tutorialCatalogueHint.text="案内：一覧の「"+name+"」を押します。\n見えないときは一覧を上へ。";
return;
}
// A disabled place button means the facility is unaffordable; focus stays null so nothing is
// highlighted.
if(cataloguePlace!=null&&!cataloguePlace.interactable){
tutorialCatalogueHint.text="案内：この施設の建設資金が不足。\n×で閉じ、今ある客室で営業できます。";
return;
}
tutorialCatalogueFocus="PlaceFacility";
tutorialCatalogueHint.text="夏希\u3000「"+name+"」で準備できたわ。\n右下の「この施設を建てる」を押してね。";
}
void PatchTutorialResult(){
// Only the review step's month-end ledger is patched.
if(!ModalOpen||game.Save.tutorial.step!=TutorialStep.Review||!modal.Find("Card/MonthBook"))return;
var texts=modal.GetComponentsInChildren<TextMeshProUGUI>(true);
var title=texts.FirstOrDefault(t=>t.name=="MonthTitle");
// The report is matched by comparing the modal title with each report's formatted date; the latest
// match wins.
var report=game.Save.history.LastOrDefault(r=>title!=null&&title.text==StudyRules.Date(r.month)+"\u3000月末帳簿");
// Ledgers from before the tutorial started are left untouched.
if(report==null||report.month<game.Save.tutorial.startMonth)return;
int page=Mathf.Clamp(game.Save.tutorial.reviewPage,0,2);
// Nothing is redrawn when this modal already shows the same page.
if(tutorialResultModal==modal&&tutorialReviewPage==page)return;
var label=texts.FirstOrDefault(t=>t.name=="NextCaption");
var diagnosis=texts.FirstOrDefault(t=>t.name=="DiagnosisText");
if(label==null||diagnosis==null)return;
// One-time setup per ledger: a portrait, plus the next and policy buttons sharing the left half of
// the bottom row, while the chart button is moved to the right half.
if(tutorialResultModal!=modal){
tutorialResultModal=modal;
var parent=label.transform.parent;
tutorialBookHost=ReportPortrait(parent,new Vector2(0,1),new Vector2(12,-47),42);
tutorialReviewNext=Button("TutorialReviewNext",parent,"",
    Vector2.zero,new Vector2(.5f,0),new Vector2(10,7),new Vector2(-5,40),
    ()=>game.NextTutorialReview(),true,Gold);
PaperButton(tutorialReviewNext);
tutorialPolicyAction=Button("TutorialPolicyAction",parent,"方針を見直す →",
    Vector2.zero,new Vector2(.5f,0),new Vector2(10,7),new Vector2(-5,40),
    BeginTutorialPolicy,true,Gold);
PaperButton(tutorialPolicyAction);tutorialPolicyAction.GetComponentInChildren<TextMeshProUGUI>().fontSizeMax=16;
var reviewLabel=tutorialReviewNext.GetComponentInChildren<TextMeshProUGUI>();reviewLabel.fontSizeMax=16;reviewLabel.fontSizeMin=14;
var buttons=modal.GetComponentsInChildren<Button>(true);
var chart=buttons.FirstOrDefault(b=>b.name=="ResultDiagnostics");
if(chart!=null){
var chartRect=(RectTransform)chart.transform;chartRect.anchorMin=new Vector2(.5f,0);chartRect.anchorMax=new Vector2(1,0);chartRect.offsetMin=new Vector2(5,7);chartRect.offsetMax=new Vector2(-10,40);
var chartLabel=chart.GetComponentInChildren<TextMeshProUGUI>();chartLabel.fontSizeMax=16;chartLabel.fontSizeMin=14;
}
var closeButton=buttons.FirstOrDefault(b=>b.name=="NextMonth");
// The close button is relabelled by phase. While operating it only closes the ledger; in planning
// it finishes the tutorial.
if(closeButton!=null&&game.Phase==StudyPhase.Operating){
closeButton.GetComponentInChildren<TextMeshProUGUI>().text="今月の営業へ戻る\u3000→";
closeButton.onClick.RemoveAllListeners();
closeButton.onClick.AddListener(CloseModal);
}else if(closeButton!=null&&game.Phase==StudyPhase.Planning){
closeButton.GetComponentInChildren<TextMeshProUGUI>().text="翌月の準備へ\u3000→";
closeButton.onClick.RemoveAllListeners();
closeButton.onClick.AddListener(()=>{
    var original=modal;
    if(game.FinishTutorial()){
        // The ledger is closed only if it is still the open modal, since FinishTutorial may have
        // replaced it.
        if(modal==original)CloseModal();
        Refresh();
    }
});
}
}
tutorialReviewPage=page;
SetReportPortrait(tutorialBookHost, "琴音", page==2&&game.Save.tutorial.reviewAdjusted?ReportExpression.Smile:ReportExpression.Normal);
label.text=page==1 ? "琴音\u30002 / 3\u3000いくら残った？" : page==0 ? "琴音\u30001 / 3\u3000何人泊まった？" : "琴音\u30003 / 3\u3000来月の準備";
label.lineSpacing=0;label.alignment=TextAlignmentOptions.MidlineLeft;
label.rectTransform.offsetMin=new Vector2(62,-45);label.rectTransform.offsetMax=new Vector2(-15,-8);
if(page==0){
    // The monthly capacity is beds times days in the month; e.g. 10 beds over 30 days gives 300
    // person-nights. Occupancy below 65 adds a pricing hint.
    int monthNights=report.beds*StudyRules.Days(report.month);
    diagnosis.text=$"宿泊 {report.nights:#,0}人泊 ／ 定員 {report.beds:#,0}人/日\n"+
        (monthNights>0?$"稼働 {report.occupancy}% ／ 月の枠 {monthNights:#,0}人泊。":"接続された客室がなく、受入枠は0です。")+"\nお一人が二晩泊まると「2人泊」です。"+(report.occupancy<65?"\n空きが多い月は、料金も見てみましょう。":"");
}else if(page==1){
    string tax=report.HasFinance?StudyRules.Money(report.finance.incomeTax):"未記録";
    // The betting net and its term in the formula line appear only when it is non-zero.
    string race=report.RaceNet!=0?" ／ 馬券差引 "+StudyRules.Money(report.RaceNet):"";
    diagnosis.text="売上 "+StudyRules.Money(report.Sales)+" ／ 営業費用 "+StudyRules.Money(report.OperatingExpenses)+
        "\n所得税 "+tax+" ／ 税引後利益 "+StudyRules.Money(report.profit)+
        "\n固定費支援 "+StudyRules.Money(report.support)+race+
        "\n"+(report.RaceNet!=0?"売上＋支援＋馬券差引−費用−税＝利益。":"売上＋支援−費用−税＝利益。");
}else{
    // After the policy has been adjusted, the last page confirms it; otherwise it suggests the
    // next improvement plus a phase-specific instruction.
    diagnosis.text=game.Save.tutorial.reviewAdjusted?"方針を保存しました。来月の稼働と利益、どう変わるか楽しみですね。\n「翌月の準備へ」でご案内はおしまいです。"
        :TutorialNextImprovement(report)+"\n"+(game.Phase==StudyPhase.Operating?"「今月の営業へ戻る」で続けられます。":"方針を選択→適用。事務室は不要です。");
}
diagnosis.fontSize=17;diagnosis.lineSpacing=0;
var layout=diagnosis.GetComponentInParent<LayoutElement>();
// Height is at least 112, measured at a width of at least 300 plus 8 of padding, so short texts
// keep a stable box.
if(layout != null) layout.preferredHeight = Mathf.Max(112, diagnosis.GetPreferredValues(diagnosis.text, Mathf.Max(300, diagnosis.rectTransform.rect.width), float.PositiveInfinity).y + 8);
var scroll=diagnosis.GetComponentInParent<ScrollRect>();
// An immediate rebuild lets the new height take effect before the view scrolls to the top.
if(scroll!=null){LayoutRebuilder.ForceRebuildLayoutImmediate(scroll.content);scroll.verticalNormalizedPosition=1;}
// The policy button shows only on the last page outside operation; the next button covers pages 0
// and 1.
tutorialPolicyAction.gameObject.SetActive(page==2&&game.Phase!=StudyPhase.Operating);
tutorialPolicyAction.GetComponentInChildren<TextMeshProUGUI>().text=game.Save.tutorial.reviewAdjusted?"方針をもう一度見る →":"方針を見直す →";
tutorialReviewNext.gameObject.SetActive(page<2&&game.Phase!=StudyPhase.Operating);
if(page<2)tutorialReviewNext.GetComponentInChildren<TextMeshProUGUI>().text=page==0?"収支を見る\u3000→":"次の一手へ\u3000→";
}
/// <summary>
/// Opens the service policies only if the game accepts starting the improvement lesson, and flags
/// that lesson for later refreshes.
/// </summary>
void BeginTutorialPolicy(){
if(!game.PrepareTutorialImprovement())return;
tutorialPolicyLesson=true;OpenServicePolicies(-1);
}
}
}
