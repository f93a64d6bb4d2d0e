/*
 * Dims the whole HUD with a shade and cuts bright windows in it for the opening guide's card, the
 * one button or catalogue item being taught, and the projected ground tile the player should
 * click. TutorialPlot picks the grid cell the current step expects, and TutorialFocusControl picks
 * a button name. UpdateTutorialSpotlight combines the two each time it is called, creating the
 * shade on first use. It stores guidePlot and tutorialFocusName for other code to read, and
 * HideTutorialSpotlight clears both together with the shade.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace DralaRo { public sealed partial class StudyHud:MonoBehaviour {
// The opening guide dims everything but its card and the one control (or ground tile) it is teaching.
public bool TutorialSpotlightActive=>tutorialShade!=null&&tutorialShade.gameObject.activeSelf;
/// <summary>
/// True only when the spotlight is showing, no modal is open, and the BuildRoom step has the Room
/// tool picked while the current rotation differs from the plan's. In that case TutorialPlot offers
/// no cell, so the player must rotate first.
/// </summary>
public bool TeachingRotation{get{
if(!TutorialSpotlightActive||ModalOpen||!TutorialRules.Active(game.Save)||game.Save.tutorial.step!=TutorialStep.BuildRoom||game.Tool!=BuildingKind.Room)return false;
var plan=game.TutorialGuide?.Plan;return plan!=null&&plan.valid&&game.Rotated!=plan.roomRotated;}}
/// <summary>
/// Returns the single cell the current step accepts, or null when outside planning, a modal is
/// open, the plan is missing or invalid, or the view is not the interior of the plan's floor.
/// BuildRoom also needs the Room tool and the plan's rotation, while ConnectRoom needs the Path
/// tool.
/// </summary>
Vector2Int? TutorialPlot(){
if(game.Save==null||!TutorialRules.Active(game.Save)||game.Phase!=StudyPhase.Planning||ModalOpen)return null;
var step=game.Save.tutorial.step;var plan=game.TutorialGuide?.Plan;
if(plan==null||!plan.valid||game.World.CurrentFloor!=plan.floor||!game.World.Interior)return null;
if(step==TutorialStep.BuildRoom&&game.Tool==BuildingKind.Room&&game.Rotated==plan.roomRotated)return new Vector2Int(plan.roomX,plan.roomZ);
// Only the first path cell is offered, and an empty path gives null.
if(step==TutorialStep.ConnectRoom&&game.Tool==BuildingKind.Path&&plan.path.Count>0)return plan.path[0];
return null;}
/// <summary>
/// The Vector2Int's y component carries the z coordinate.
/// </summary>
public bool TutorialAcceptsPlot(int x,int z){var plot=TutorialPlot();return plot.HasValue&&plot.Value.x==x&&plot.Value.y==z;}
public void LeaveSpotlightGuide(){
// The exit button sits on the shade, so this can be reached from inside a modal, which is closed
// before the guide is skipped.
if(ModalOpen)CloseModal();
HideTutorialSpotlight();
game.SkipTutorial();Refresh();}
void HideTutorialSpotlight(){
if(tutorialShade)tutorialShade.gameObject.SetActive(false);
if(tutorialCoach)tutorialCoach.gameObject.SetActive(false);
if(tutorialModalExit)tutorialModalExit.gameObject.SetActive(false);
// Clearing these tells readers of guidePlot and tutorialFocusName that nothing is targeted.
guidePlot=null;tutorialFocusName=null;}
/// <summary>
/// Names the HUD button to spotlight. During Operate this is Settle while operating or StartMonth
/// while planning. The build steps show a button only after the site is prepared and cash covers
/// what is still to buy: ConnectRoom needs pathCost, while BuildRoom needs roomCost plus pathCost
/// (for example 300 + 50 = 350). A wrong floor or exterior view points to "Floor" plus the floor
/// number, and a wrong tool points to the catalogue; otherwise null, and the ground tile takes
/// over.
/// </summary>
string TutorialFocusControl(TutorialStep step){
if(step==TutorialStep.Operate)return game.Phase==StudyPhase.Operating?"Settle":game.Phase==StudyPhase.Planning?"StartMonth":null;
if((step!=TutorialStep.BuildRoom&&step!=TutorialStep.ConnectRoom)||game.Phase!=StudyPhase.Planning||!tutorialSitePrepared)return null;
var plan=game.TutorialGuide?.Plan;if(plan==null||!plan.valid||game.Save.cash<(step==TutorialStep.ConnectRoom?plan.pathCost:plan.roomCost+plan.pathCost))return null;
if(game.World.CurrentFloor!=plan.floor||!game.World.Interior)return "Floor"+plan.floor;
if(game.Tool!=(step==TutorialStep.ConnectRoom?BuildingKind.Path:BuildingKind.Room))return "OpenCatalogue";
return null;}
/// <summary>
/// Maps the target's four world corners into the shade's local space and takes their bounds, padded
/// by 4 units on every side. This needs tutorialShade to exist.
/// </summary>
Rect ShadeRect(RectTransform target){
target.GetWorldCorners(tutorialCorners);var shade=tutorialShade.rectTransform;
Vector2 min=new Vector2(float.MaxValue,float.MaxValue),max=new Vector2(float.MinValue,float.MinValue);
foreach(var corner in tutorialCorners){Vector2 p=shade.InverseTransformPoint(corner);min=Vector2.Min(min,p);max=Vector2.Max(max,p);}
return UnityEngine.Rect.MinMaxRect(min.x-4,min.y-4,max.x+4,max.y+4);}
void CreateTutorialSpotlight(){
// The shade stretches over the whole root, and raycastTarget lets the dim area take clicks outside
// the windows.
tutorialShade=Rect("TutorialShade",root,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero).gameObject.AddComponent<StudyTutorialShade>();
tutorialShade.color=new Color(.03f,.08f,.07f,.46f);tutorialShade.raycastTarget=true;
tutorialShade.gameObject.SetActive(false);}
/// <summary>
/// Corners 1.15 units from the tile centre on X and Z, listed in order around the square so the
/// projected points form a quad.
/// </summary>
static readonly Vector3[] GuideTileOffsets={new Vector3(-1.15f,0,-1.15f),new Vector3(-1.15f,0,1.15f),new Vector3(1.15f,0,1.15f),new Vector3(1.15f,0,-1.15f)};
void UpdateTutorialSpotlight(TutorialStep step,bool visible){
// Loading, the prologue, a missing world, the office view and the title screen all hide the guide
// outright.
if(StudyLoading.Active||StudyPrologue.GameplayBlocked||game.World==null||game.World.OfficeViewActive||game.Phase==StudyPhase.Title){HideTutorialSpotlight();return;}
bool modalOpen=ModalOpen;
string focus=modalOpen?tutorialCatalogueFocus:TutorialFocusControl(step);
Vector2Int? plot=modalOpen?null:TutorialPlot();
// && binds tighter than ||: hide when a modal has no catalogue focus, or when no modal is open and
// the caller says the guide is not visible.
if(modalOpen&&focus==null||!modalOpen&&!visible){HideTutorialSpotlight();return;}
if(tutorialShade==null)CreateTutorialSpotlight();
if(tutorialModalExit==null)tutorialModalExit=Button("TutorialModalExit",tutorialShade.transform,"案内を閉じる",Vector2.one,Vector2.one,new Vector2(-206,-64),new Vector2(-20,-20),LeaveSpotlightGuide,true,Paper);
// Moving the shade to the last sibling draws it above everything under root, including modals
// created after it.
var shade=tutorialShade;shade.gameObject.SetActive(true);shade.transform.SetAsLastSibling();
tutorialModalExit.gameObject.SetActive(modalOpen);
// Windows and the tile are given between BeginFrame and EndFrame, so the cut-outs are rebuilt on
// every update.
shade.BeginFrame();
if(!modalOpen&&tutorialCard&&tutorialCard.gameObject.activeInHierarchy)shade.Window(ShadeRect(tutorialCard),true);
if(modalOpen)shade.Window(ShadeRect((RectTransform)tutorialModalExit.transform),true);
// Searches the modal when one is open, else the whole root, and takes the first active Button
// whose name equals focus; inactive duplicates are skipped.
Button target=focus==null?null:(modalOpen?modal:root).GetComponentsInChildren<Button>().FirstOrDefault(b=>b.name==focus&&b.gameObject.activeInHierarchy);
Rect targetRect=target!=null?ShadeRect((RectTransform)target.transform):default;
if(target!=null)shade.Window(targetRect,true);
if(modalOpen&&tutorialCatalogueHint&&tutorialCatalogueHint.gameObject.activeInHierarchy)shade.Window(ShadeRect(tutorialCatalogueHint.rectTransform),false);
tutorialFocusButton=target;tutorialFocusName=target!=null?focus:null;
guidePlot=plot;
if(plot.HasValue){
var plan=game.TutorialGuide.Plan;var cam=game.World.Camera;var center=StudyWorld.Position(plot.Value.x,plot.Value.y);
// Interior tiles sit .13 above the plan floor's height, while exterior tiles follow the terrain. A
// null camera in ScreenPointToLocalPointInRectangle is the form used for an overlay canvas.
center.y=game.World.Interior?.13f+plan.floor*StudyRules.FloorHeight:game.World.Landscape.Height(center.x,center.z);
for(int i=0;i<4;i++){Vector3 screen=cam.WorldToScreenPoint(center+GuideTileOffsets[i]);
RectTransformUtility.ScreenPointToLocalPointInRectangle(shade.rectTransform,screen,null,out guideTile[i]);}
shade.Tile(guideTile);}
shade.EndFrame();
// The focus frame copies the target window's centre and size, and hides when no button was found.
if(tutorialFocus){tutorialFocus.gameObject.SetActive(target!=null);
if(target!=null){tutorialFocus.position=shade.rectTransform.TransformPoint(targetRect.center);tutorialFocus.sizeDelta=targetRect.size;}}}
void ShowTutorialSite(){
var plan=game.TutorialGuide?.Plan;if(plan==null)return;
// TutorialFocusControl shows no build-step button until this flag is set.
tutorialSitePrepared=true;
if(plan.valid)game.TutorialGuide.ShowSite();
else if(!string.IsNullOrEmpty(plan.issue))Info("増築する場所",plan.issue);
Refresh();}
/// <summary>
/// Checks run in order and the first match wins. For occupancy 92 with a profit of -10, the loss
/// message is shown, because profit is checked first. Satisfaction is only judged when there were
/// guest nights.
/// </summary>
string TutorialNextImprovement(MonthReport r){
if(r.profit<0)return "赤字の月でした。料金と料理、接客の手間を見直してみましょう。";
if(r.occupancy<65)return $"稼働 {r.occupancy}% で空きが目立ちました。手頃な方針で、お客さんを増やせます。";
if(r.occupancy>=90)return $"稼働 {r.occupancy}% でほぼ満室。上質な方針なら、客単価を上げられます。";
if(r.nights>0&&r.satisfaction<60)return $"満足度は {r.satisfaction}。料理と接客を手厚くすると評判が育ちます。";
return $"稼働 {r.occupancy}%・利益 {StudyRules.Money(r.profit)}。方針を選ぶと、来月の料金とサービスが変わります。";}
}}
