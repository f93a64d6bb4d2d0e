/*
 * Builds and positions the study HUD: helpers that create decorated panels, icons, labels, stat
 * rows and the warm header bar, plus a per-frame TickLayout that slides the build and management
 * drawers and toggles what is visible. CreateWarmHeader builds the top bar once from StatusPlaque,
 * HeaderMedallion and HeaderAction, and LayoutScaledHeader later narrows its tokens whenever
 * TickLayout sees the root size change. UpdateTitleHudVisibility caches the last hidden state and
 * child count so it only walks root's children when one of them changes. Skins retained while
 * building are released in OnDestroy.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo {
public sealed partial class StudyHud : MonoBehaviour {
/// <summary>
/// Expects p to already carry an Image. A pixelsPerUnitMultiplier of 2 draws the sliced rounded
/// borders at half their sprite size.
/// </summary>
void Decorate(RectTransform p,bool shadow=false) {
var i=p.GetComponent<Image>();i.sprite=StudyUiSkin.Rounded;i.type=Image.Type.Sliced;i.pixelsPerUnitMultiplier=2;
if(shadow){var d=p.gameObject.AddComponent<Shadow>();d.effectColor=new Color(.06f,.15f,.11f,.2f);d.effectDistance=new Vector2(0,-3);d.useGraphicAlpha=true;}
}
/// <summary>
/// Both anchors sit at the parent's bottom-left corner, so a and b are absolute corner offsets from
/// that corner. Raycasts are off so the icon never swallows clicks meant for what lies beneath.
/// </summary>
void Icon(string name,Transform parent,int symbol,Vector2 a,Vector2 b,Color? color=null) {
var r=Rect(name,parent,Vector2.zero,Vector2.zero,a,b);r.gameObject.AddComponent<CanvasRenderer>();var i=r.gameObject.AddComponent<StudyUiIcon>();i.symbol=symbol;i.color=color??Color.white;i.raycastTarget=false;
}
/// <summary>
/// Builds a strip one unit high, anchored to the parent's top edge and inset 16 on each side; y =
/// -40 covers -41 to -40 below the top.
/// </summary>
void Rule(Transform parent,float y) {
Panel("Divider",parent,new Vector2(0,1),Vector2.one,new Vector2(16,y-1),new Vector2(-16,y),new Color(.2f,.35f,.27f,.14f)).GetComponent<Image>().raycastTarget=false;
}
/// <summary>
/// Anchors stretch over the whole parent, so a and b act as insets from its edges; colour falls
/// back to Muted.
/// </summary>
void Label(Transform parent,string name,string text,Vector2 a,Vector2 b,int size=16,Color? color=null) =>
Text(name,parent,text,Vector2.zero,Vector2.one,a,b,size,color??Muted);
/// <summary>
/// Recolours the background and every child label, then shows or hides a gold stripe that is
/// created the first time it is not found. The stripe is 4 units wide on the left edge, inset 8 at
/// top and bottom.
/// </summary>
void SetButtonSelected(Button b,bool selected) {
b.targetGraphic.color=selected?Green:ButtonRest;
foreach(var label in b.GetComponentsInChildren<TextMeshProUGUI>()) label.color=selected?Paper:Ink;
var existing=ButtonContent(b.transform).Find("SelectedStripe");
if(existing==null) {
var stripe=Panel("SelectedStripe",b.transform,Vector2.zero,new Vector2(0,1),new Vector2(0,8),new Vector2(4,-8),Gold);
stripe.GetComponent<Image>().raycastTarget=false;
existing=stripe;
}
existing.gameObject.SetActive(selected);
}
void TickLayout() {
buildAmount=Mathf.MoveTowards(buildAmount,buildOpen?1:0,Time.unscaledDeltaTime*5);
managementAmount=Mathf.MoveTowards(managementAmount,managementOpen?1:0,Time.unscaledDeltaTime*5);
Vector2 s=root.rect.size;
// At buildAmount 1 the left drawer spans x 12..292; at 0 it shifts 310 left to -298..-18,
// completely off screen.
left.offsetMin=new Vector2(12-(1-buildAmount)*310,194);left.offsetMax=new Vector2(292-(1-buildAmount)*310,-146);
// The management drawer is a pure slide from the window's right edge.
right.anchorMin=new Vector2(1,0);right.anchorMax=Vector2.one;
LayoutManagementDrawer();
right.gameObject.SetActive(managementAmount>0);
// View controls hide only while the wide staff panel is at least partly open.
if(viewControls!=null)viewControls.gameObject.SetActive(!staffManagementWide||!(managementAmount>0));
left.gameObject.SetActive(buildAmount>0);
var viewport=new Rect(0,0,1,1);
// Assigns only on a change, since ResetAspect recalculates the camera aspect.
if(game.World.Camera.rect!=viewport){game.World.Camera.rect=viewport;game.World.Camera.ResetAspect();}
// Header and modal are refitted only when the root size differs from the cached lastLayoutSize.
if(lastLayoutSize!=s){lastLayoutSize=s;LayoutScaledHeader();if(modal!=null)FitModal(modal.Find("Card") as RectTransform);}
drawerLeftLabel.text=buildOpen?"◀ 道具をしまう":"道・増築 ▶";
drawerRightLabel.text=managementOpen?"経営をしまう ▶":"◀ 経営";
// The selection plaque shows only in the planning phase with both drawers and any modal closed.
if(selectionPlaque!=null)selectionPlaque.gameObject.SetActive(!buildOpen&&!managementOpen&&!ModalOpen&&game.Phase==StudyPhase.Planning);
UpdateTitleHudVisibility();
}
void LayoutManagementDrawer() {
// Wide mode uses up to 1160 units, less on narrow roots (root 1000 gives 968). When fully closed,
// hiddenDistance is width+32, so offsetMin.x = 20 and the drawer sits just beyond the right edge.
float width=staffManagementWide?Mathf.Min(1160,root.rect.width-32):378, hiddenDistance=(1-managementAmount)*(width+32);
right.offsetMin=new Vector2(-width-12+hiddenDistance,staffManagementWide?138:194);right.offsetMax=new Vector2(-12+hiddenDistance,-146);
}
void UpdateTitleHudVisibility() {
bool hidden=game.Phase==StudyPhase.Title||restoreTownView!=null;
// Checking the child count as well means newly added HUD children still receive a CanvasGroup even
// when the hidden state is unchanged.
if(titleHudHidden==hidden&&titleHudChildCount==root.childCount)return;
titleHudHidden=hidden;titleHudChildCount=root.childCount;
for(int i=0;i<root.childCount;i++) {
// The modal is skipped so dialogs stay usable on the title screen.
var child=root.GetChild(i);if(child.name=="Modal")continue;
var group=child.GetComponent<CanvasGroup>();if(group==null)group=child.gameObject.AddComponent<CanvasGroup>();
group.alpha=hidden?0:1;
// These three display-only overlays never take input or block clicks, even while the HUD is shown.
bool interactable=!hidden&&child.name!="BusinessSubtitle"&&child.name!="AchievementNotice"&&child.name!="ConstructionReaction";
group.interactable=interactable;group.blocksRaycasts=interactable;
}
}
void FitModal(RectTransform card) {
if(card==null)return;
float width=card.rect.width,height=card.rect.height;
// Scales the card down to fit with an 18-unit margin on every side and never enlarges it; a card
// 800 wide in a 600 root gets (600-36)/800 = 0.705.
float fit=Mathf.Min(1f,(root.rect.width-36)/width,(root.rect.height-36)/height);
card.localScale=Vector3.one*fit;
// Called after fitting so a newly added modal's siblings are brought in line with the current
// title state.
UpdateTitleHudVisibility();
}
void OnDestroy() {
// Pairs with the Retain calls made while building, such as the one in CreateWarmHeader.
ReleaseSaveBrowser();RestoreKeyNavigation();StudyUiSkin.Release();StudyWarmUiSkin.Release();ReleasePaperUi();
}
void SectionHeading(string title,string subtitle=null) {
// The row grows from 36 to 58 with a subtitle, and the title's bottom lifts to 25 so the note fits
// in the bottom 24 units.
var row=Row(body,"Section"+title,subtitle==null?36:58,Paper);
Text("SectionTitle",row,title,Vector2.zero,Vector2.one,new Vector2(2,subtitle==null?2:25),new Vector2(-2,-3),20,Green).fontStyle=FontStyles.Bold;
if(subtitle!=null)Text("SectionNote",row,subtitle,Vector2.zero,new Vector2(1,0),new Vector2(2,0),new Vector2(-2,24),14,Muted);
}
void Stat(string name,string value,string note,Color? accent=null) {
// Height is 104, or 132 when there is a note; an accent switches to a pale green background and
// tints the number.
var row=Row(body,name,string.IsNullOrEmpty(note)?104:132,accent==null?Light:new Color(.88f,.92f,.85f));
Text("Caption",row,name,new Vector2(0,1),Vector2.one,new Vector2(14,-37),new Vector2(-14,-5),16,Muted);
Text("Number",row,value,new Vector2(0,1),Vector2.one,new Vector2(14,-93),new Vector2(-14,-37),30,accent??Ink).fontStyle=FontStyles.Bold;
if(!string.IsNullOrEmpty(note))Text("Note",row,note,Vector2.zero,new Vector2(1,0),new Vector2(14,10),new Vector2(-14,32),15,Muted);
}
void MetricPair(string leftName,string leftValue,string rightName,string rightValue) {
var row=Row(body,"Metrics",86,Paper);
// Each cell takes half the row, with 5 units trimmed at the centre, leaving a 10-unit gap between
// the two metrics.
for(int i=0;i<2;i++) {
float x=i*.5f;var cell=Panel("Metric",row,new Vector2(x,0),new Vector2(x+.5f,1),new Vector2(i==0?0:5,0),new Vector2(i==0?-5:0,0),Light);
Text("MetricLabel",cell,i==0?leftName:rightName,new Vector2(0,1),Vector2.one,new Vector2(12,-36),new Vector2(-10,-6),15,Muted);
Text("MetricValue",cell,i==0?leftValue:rightValue,Vector2.zero,new Vector2(1,0),new Vector2(12,10),new Vector2(-10,48),24,Green).fontStyle=FontStyles.Bold;
}
}
/// <summary>
/// Null checks keep TMP's current font or material when a resource failed to load.
/// UpdateMeshPadding refreshes the padding after the material swap.
/// </summary>
void HeaderLettering(TextMeshProUGUI text) {
if(headerFont!=null)text.font=headerFont;
if(headerInk!=null)text.fontSharedMaterial=headerInk;
text.fontStyle=FontStyles.Normal;
text.lineSpacing=0;text.enableAutoSizing=false;
text.UpdateMeshPadding();
}
RectTransform StatusPlaque(string name,Vector2 min,Vector2 max,Vector2 a,Vector2 b) {
// Parents to topBar, so topBar must already exist, as CreateWarmHeader ensures.
var token=Panel(name,topBar,min,max,a,b,WarmPaper);
Image background=token.GetComponent<Image>();
background.sprite=StudyWarmUiSkin.Paper;background.type=Image.Type.Sliced;background.pixelsPerUnitMultiplier=1;
var shadow=token.gameObject.AddComponent<Shadow>();shadow.effectDistance=new Vector2(0,-2);shadow.effectColor=new Color(.16f,.25f,.20f,.12f);
return token;
}
RectTransform HeaderMedallion(string name,Transform parent,Vector2 a,Vector2 b) {
var seal=Rect(name,parent,Vector2.zero,Vector2.zero,a,b);
var picture=seal.gameObject.AddComponent<Image>();picture.sprite=StudyWarmUiSkin.Seal;picture.color=WarmPaper;picture.raycastTarget=false;
var shadow=seal.gameObject.AddComponent<Shadow>();shadow.effectDistance=new Vector2(1,-3);shadow.effectColor=new Color(.23f,.14f,.07f,.3f);
return seal;
}
Button HeaderAction(string name,string label,Vector2 a,Vector2 b,Action action) {
// Anchored to the right edge, so a and b are negative offsets measured back from the top bar's
// right side.
var holder=Rect(name,topBar,new Vector2(1,0),Vector2.one,a,b);
var hit=holder.gameObject.AddComponent<Image>();hit.color=Color.clear;hit.raycastTarget=true;
// The wood shadow stays 5 units down while StudyUiLift moves only the face, which is also the
// button's tinted target graphic.
var shadow=Rect("FixedShadow",holder,Vector2.zero,Vector2.one,new Vector2(0,-5),new Vector2(0,-5)).gameObject.AddComponent<Image>();
shadow.sprite=StudyWarmUiSkin.Wood;shadow.type=Image.Type.Sliced;shadow.color=new Color(.47f,.3f,.16f);shadow.raycastTarget=false;
var face=Rect("MovingFace",holder,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero);
var picture=face.gameObject.AddComponent<Image>();picture.sprite=StudyWarmUiSkin.Wood;picture.type=Image.Type.Sliced;picture.color=new Color(1f,.96f,.83f);picture.raycastTarget=false;
var button=holder.gameObject.AddComponent<Button>();button.targetGraphic=picture;
var colors=button.colors;colors.normalColor=Color.white;colors.highlightedColor=new Color(1f,.99f,.91f);colors.pressedColor=new Color(.93f,.85f,.69f);colors.selectedColor=Color.white;colors.fadeDuration=.08f;
button.colors=colors;button.onClick.AddListener(()=>action?.Invoke());
// The left inset of 27 clears the icon drawn at 6..24. Save gets a larger font (21 vs 17) and
// symbol 18 instead of 19.
var text=Text("Label",face,label,Vector2.zero,Vector2.one,new Vector2(27,5),new Vector2(-4,-5),name=="Save"?21:17,Ink,TextAlignmentOptions.Center);
HeaderLettering(text);
var iconRect=Rect("ActionIcon",face,new Vector2(0,.5f),new Vector2(0,.5f),new Vector2(6,-9),new Vector2(24,9));
iconRect.gameObject.AddComponent<CanvasRenderer>();var icon=iconRect.gameObject.AddComponent<StudyUiIcon>();
icon.symbol=name=="Save"?18:19;icon.raycastTarget=false;
holder.gameObject.AddComponent<StudyUiButtonState>().Bind(button,text);
holder.gameObject.AddComponent<StudyUiLift>().face=face;
return button;
}
void LayoutScaledHeader() {
if(topBar==null)return;
// Header widths scale linearly below 1406 units of bar width; a 993-wide bar gives (993-580)/826 =
// 0.5.
float scale=Mathf.Min(1,(topBar.rect.width-580)/826);
void Width(string name,float a,float b) {
// Only the horizontal offsets scale, and tokens that are missing are skipped.
if(!(topBar.Find(name) is RectTransform token))return;
token.offsetMin=new Vector2(a*scale,token.offsetMin.y);
token.offsetMax=new Vector2(b*scale,token.offsetMax.y);
}
// These numbers match the ones in CreateWarmHeader, so scale 1 restores the built layout; the
// right-anchored reputation token is left alone.
Width("CalendarToken",244,466);Width("PurseToken",494,826);
if(topBar.Find("Title") is RectTransform title)title.offsetMax=new Vector2(210*scale,title.offsetMax.y);
}
void CreateWarmHeader() {
StudyWarmUiSkin.Retain();
headerFont=Resources.Load<TMP_FontAsset>("InnMaruHeading");
headerInk=Resources.Load<Material>("InnHeaderInk");
// The bar is 80 units tall, 8 below the window top and inset 12 on each side.
topBar=Panel("ResourceBar",root,new Vector2(0,1),Vector2.one,new Vector2(12,-88),new Vector2(-12,-8),WarmPaper);
var backdrop=topBar.GetComponent<Image>();backdrop.sprite=null;backdrop.color=Paper;
MountainBand("HeaderMountains",topBar,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero);
var lowerRail=Rect("WalnutLowerRail",topBar,Vector2.zero,new Vector2(1,0),new Vector2(0,-3),new Vector2(0,1)).gameObject.AddComponent<Image>();
lowerRail.color=Green;lowerRail.raycastTarget=false;
Icon("Onsen",topBar,1,new Vector2(14,23),new Vector2(54,63),TravelGold);
var title=Text("Title",topBar,"湯けむり\nリスタート",Vector2.zero,new Vector2(0,1),new Vector2(66,5),new Vector2(210,-3),25,TravelCream,TextAlignmentOptions.MidlineLeft);
ReceptionHeading(title);
// Autosizing between 16 and 25 with no wrapping lets the title shrink when LayoutScaledHeader
// narrows it.
title.enableAutoSizing=true;title.fontSizeMin=16;title.fontSizeMax=25;title.textWrappingMode=TextWrappingModes.NoWrap;
var calendarToken=StatusPlaque("CalendarToken",Vector2.zero,new Vector2(0,1),new Vector2(244,10),new Vector2(466,-10));
var calendarSeal=HeaderMedallion("CalendarSeal",calendarToken,new Vector2(-24,-6),new Vector2(46,64));
Icon("CalendarPicture",calendarSeal,9,new Vector2(13,12),new Vector2(57,57));
// Date, cash and reputation texts start empty and are kept in fields for later updates.
dateText=Text("Date",calendarToken,"",Vector2.zero,Vector2.one,new Vector2(56,4),new Vector2(-12,-4),26,Ink,TextAlignmentOptions.MidlineLeft);HeaderLettering(dateText);
var cashToken=StatusPlaque("PurseToken",Vector2.zero,new Vector2(0,1),new Vector2(494,10),new Vector2(826,-10));
var purseSeal=HeaderMedallion("CoinSeal",cashToken,new Vector2(-26,-8),new Vector2(48,66));
Icon("CoinPicture",purseSeal,StudyUiIcon.Coin,new Vector2(8,8),new Vector2(66,66));
cashText=Text("Cash",cashToken,"",Vector2.zero,Vector2.one,new Vector2(61,3),new Vector2(-13,-3),31,Ink,TextAlignmentOptions.MidlineLeft);HeaderLettering(cashText);
var reputationToken=StatusPlaque("ReputationToken",new Vector2(1,0),Vector2.one,new Vector2(-552,10),new Vector2(-220,-10));
var reputationSeal=HeaderMedallion("ReputationSeal",reputationToken,new Vector2(-25,-7),new Vector2(47,65));
Face("ReputationFace",reputationSeal,new Vector2(8,6),new Vector2(64,65));
Icon("ReviewBadge",reputationSeal,27,new Vector2(47,3),new Vector2(68,24));
reputationText=Text("Reputation",reputationToken,"",Vector2.zero,Vector2.one,new Vector2(61,19),new Vector2(-12,-1),21,Ink,TextAlignmentOptions.MidlineLeft);HeaderLettering(reputationText);
reputationNights=Text("ReputationNights",reputationToken,"",Vector2.zero,new Vector2(1,0),new Vector2(62,0),new Vector2(-12,23),15,Ink,TextAlignmentOptions.MidlineLeft);HeaderLettering(reputationNights);
// Save and Menu sit side by side within the rightmost 206 units of the bar.
HeaderAction("Save","保存",new Vector2(-206,13),new Vector2(-119,-13),()=>RequestSaveBrowser(true));
HeaderAction("Menu","メニュー",new Vector2(-108,13),new Vector2(-9,-13),ToggleMenu);
}
}
}
