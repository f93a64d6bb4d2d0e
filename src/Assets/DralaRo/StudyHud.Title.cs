/*
 * Builds the title screen and the new-town setup pages on the HUD's shared modal.
 * ShowLandscapeTitle reads the saved record and two PlayerPrefs flags to choose the painted
 * backdrop or the saved town. It then fills a new StudyTitleSequence with portraits, logo,
 * subtitle and a seven-entry menu, and calls Begin only after everything is assigned. Each menu
 * click records its name in titleReturnChoice so the next title screen can focus that entry again.
 * The scenario page keeps difficulty, guide and bath in fields that survive page rebuilds, and
 * RefreshScenarioOptions redraws them after every change.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo {
public sealed partial class StudyHud : MonoBehaviour {
 // タイトル：絵（または保存した街の遊覧）を背に、題字と選択肢を StudyTitleSequence が並べる。
 void ShowLandscapeTitle(){
  // True only when a title record exists; it enables Continue and is required for the town
  // backdrop.
  bool record=StudyGame.ReadTitleRecord()!=null;
  // The town backdrop needs both a record and the backdrop preference set to 1, so with no record
  // the painting is shown even if the preference asks for the town.
  bool town=record&&PlayerPrefs.GetInt(StudyTitleSequence.BackdropKey,0)==1;
  // Animates on the first showing or after a replay request, and only while reduced motion is off;
  // a second visit back from settings shows the title without animation.
  bool animate=(!titleHasPlayed||titleReplayRequested)&&PlayerPrefs.GetInt(StudyTitleSequence.ReducedMotionKey,0)==0;
  // Both flags are consumed here, so later showings stay static until another replay is requested.
  titleHasPlayed=true;titleReplayRequested=false;
  // The card Modal returns is hidden and the modal's own Image is made transparent, so only the
  // layers added under host appear over the landscape.
  Modal("",1,1).gameObject.SetActive(false);modal.GetComponent<Image>().color=Color.clear;
  // The painted landscape is handed to the sequence as its background and is switched off when the
  // saved town is the backdrop.
  var landscape=modal.Find("TitleLandscape").GetComponent<RawImage>();landscape.enabled=!town;
  // Full-size host over the modal; all title elements are parented here so the sequence can lay
  // them out.
  var host=Rect("TitleSequence",modal,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero);
  var sequence=host.gameObject.AddComponent<StudyTitleSequence>();sequence.background=landscape;sequence.town=town;
  // Portraits start at alpha 0 through their CanvasGroup and ignore raycasts, so they neither show
  // nor block clicks until the sequence fades them in.
  RawImage Portrait(string name,string texture){var r=Rect(name,host,new(0,1),new(0,1),Vector2.zero,Vector2.zero);r.gameObject.AddComponent<CanvasGroup>().alpha=0;
   var image=r.gameObject.AddComponent<RawImage>();image.texture=Resources.Load<Texture2D>(texture);image.raycastTarget=false;return image;}
  // Portraits exist only over the painting; in town mode childhood and daughter stay unassigned.
  if(!town){sequence.childhood=Portrait("TitleNatsuki","Innkeepers/NatsukiStandingSmile");sequence.daughter=Portrait("TitleKotone","Innkeepers/KotoneStandingSmile");}
  // The footer gets a CanvasRenderer for the StudyTitleVeil graphic added next, and the veil
  // ignores raycasts so the menu inside the footer still receives clicks.
  var footer=Rect("TitleFooter",host,new(0,1),new(0,1),Vector2.zero,Vector2.zero);footer.gameObject.AddComponent<CanvasRenderer>();
  var veil=footer.gameObject.AddComponent<StudyTitleVeil>();veil.town=town;veil.raycastTarget=false;
  sequence.footer=footer;
  sequence.logo=Rect("TitleLogo",host,new(0,1),new(0,1),Vector2.zero,Vector2.zero);
  // Ink and accent switch between the travel palette for the town and the green and vermilion
  // palette for the painting; every menu button captures these two colours.
  Color ink=town?TravelCream:Green,accent=town?TravelGold:Vermilion;
  sequence.mainTitle=Text("TitleName",sequence.logo,"湯けむりリスタート",new(0,1),new(0,1),Vector2.zero,Vector2.zero,60,ink,TextAlignmentOptions.BottomLeft);
  ReceptionHeading(sequence.mainTitle);sequence.mainTitle.textWrappingMode=TextWrappingModes.NoWrap;sequence.mainTitle.lineSpacing=0;
  sequence.subtitle=Text("TitleSubtitle",host,StudyDemo.Enabled?"山あいの温泉街を、もう一度　―　体験版":"山あいの温泉街を、もう一度",new(0,1),new(0,1),Vector2.zero,Vector2.zero,18,town?TravelGold:JournalRed,TextAlignmentOptions.MidlineLeft);
  sequence.subtitle.textWrappingMode=TextWrappingModes.NoWrap;sequence.subtitle.lineSpacing=0;
  sequence.menu=Rect("TitleMenu",footer,new(0,1),new(0,1),Vector2.zero,Vector2.zero);
  // Builds a text-only button in the menu; enabled=false leaves it visible but not interactable,
  // which only Continue uses.
  Button Choice(string name,string label,Action action,bool enabled=true){
   var r=Rect(name,sequence.menu,new(0,1),new(0,1),Vector2.zero,Vector2.zero);
   var text=r.gameObject.AddComponent<TextMeshProUGUI>();text.font=uiFont!=null?uiFont:game.Font;text.text=label;text.alignment=TextAlignmentOptions.Center;
   text.textWrappingMode=TextWrappingModes.NoWrap;text.fontStyle=FontStyles.Bold;text.raycastTarget=true;
   var button=r.gameObject.AddComponent<Button>();button.targetGraphic=text;button.transition=Selectable.Transition.None;button.interactable=enabled;
   // The disabled colour is the ink colour at 42% alpha.
   var colors=button.colors;colors.normalColor=ink;colors.highlightedColor=accent;colors.selectedColor=accent;colors.pressedColor=accent;colors.disabledColor=new Color(ink.r,ink.g,ink.b,.42f);button.colors=colors;
   // The name is stored before the action runs, so the next ShowLandscapeTitle can return focus to
   // this entry.
   button.onClick.AddListener(()=>{titleReturnChoice=name;action();});
   // The ▸ marker sits in an 18-unit strip just left of the button's left edge.
   var arrow=Text("ChoiceMarker",r,"▸",Vector2.zero,new(0,1),new(-18,0),new(0,0),20,accent,TextAlignmentOptions.MidlineRight).gameObject;
   // The wash is a 3-unit strip along the bottom edge, inset 4 units on each side, and does not
   // catch clicks.
   var wash=FlatPaper("ChoiceWash",r,Vector2.zero,new(1,0),new(4,0),new(-4,3),accent).gameObject;wash.GetComponent<Image>().raycastTarget=false;
   r.gameObject.AddComponent<StudyTitleChoice>().Bind(button,arrow,wash);
   return button;
  }
  // Fixed menu order. Only Continue can be disabled, when there is no record; locked Survival and
  // Sandbox entries only gain a 未解放 label and stay clickable.
  var choices=new[]{
   Choice("Continue","つづきから",()=>ShowSave(true),record),
   Choice("NewGame","はじめから",ShowScenarioOptions),
   Choice("TitleSurvival",SurvivalUnlock.Available()?"サバイバル":"サバイバル（未解放）",ShowSurvivalOptions),
   Choice("TitleSandbox",SandboxUnlock.Available()?"自由建築":"自由建築（未解放）",ShowSandboxOptions),
   Choice("TitleAchievements","実績",ShowAchievements),
   Choice("TitleSettings","設定",ShowSettings),
   Choice("TitleCredits","クレジット",ShowAudioCredits)};
  sequence.buttons=choices;
  // Prefers the remembered entry if it is still interactable, otherwise the first interactable
  // one. With no record, Continue is skipped and NewGame is focused.
  sequence.firstChoice=choices.FirstOrDefault(b=>b.name==titleReturnChoice&&b.interactable)??choices.First(b=>b.interactable);
  // In town mode the camera is framed on the finished town, the result is kept in
  // restoreTitleCamera, and the camera is handed to the sequence.
  if(town){restoreTitleCamera=game.World.FrameFinishedTown();sequence.SetTownCamera(game.World.Camera);}
  UpdateTitleHudVisibility();
  // Called last, after every reference on the sequence has been assigned.
  sequence.Begin(animate);
 }

 // 新しい街：難易度・開業ガイド・最初の外湯を選び、帰郷の物語のあとに街をつくる。
 static bool DifficultyOpen(EconomyDifficulty d)=>!StudyDemo.Enabled||StudyDemo.DifficultyAllowed(d);
 /// <summary>
 /// Bath toggle button, kept so RefreshScenarioOptions can relabel and restyle it.
 /// </summary>
 Button scenarioPublicBath;
 /// <summary>
 /// Rebuilds the whole page; the chosen difficulty, guide and bath live in fields, so they survive
 /// a trip to the rules page and back.
 /// </summary>
 public void ShowScenarioOptions(){
  var p=Modal("新しい温泉街をはじめる",1080,780);TitlePageHeader(p);scenarioOpen=true;scenarioRulesOpen=false;
  JournalText("ScenarioIntro",p,"難易度を選び、小さな旅館から3年間の経営をはじめます。",new(0,1),Vector2.one,new(62,-100),new(-44,-70),18,JournalGrey);
  Text("DifficultyCaption",p,"難易度",new(0,1),new(0,1),new(44,-146),new(330,-114),20,Green).fontStyle=FontStyles.Bold;
  // Buttons step down 64 units from y -152, each 56 tall; for i=2, y=-280 and the button spans
  // -336 to -280. The index is cast to EconomyDifficulty, so the array length must match the enum
  // values counted from 0.
  for(int i=0;i<scenarioDifficulties.Length;i++){var d=(EconomyDifficulty)i;bool allowed=DifficultyOpen(d);float y=-152-i*64;
   // d is declared inside the loop body, so each click lambda keeps its own difficulty. Locked
   // difficulties get the 製品版 tag and are passed as not allowed.
   scenarioDifficulties[i]=SettingsButton("Difficulty"+i,p,JapanEconomy.DifficultyNames[i]+(allowed?"":"　<size=14>製品版</size>"),new(0,1),new(0,1),new(44,y-56),new(330,y),()=>{chosenDifficulty=d;RefreshScenarioOptions();},chosenDifficulty==d,allowed);
   PaperButton(scenarioDifficulties[i],true);}
  scenarioDifficultyDetails=Text("DifficultyDetails",p,"",new(0,1),Vector2.one,new(362,-480),new(-44,-114),18,Ink);
  Text("GuideCaption",p,"はじめ方",new(0,0),new(0,0),new(44,256),new(330,288),20,Green).fontStyle=FontStyles.Bold;
  // Toggles flip their flag and redraw; their labels are blank until RefreshScenarioOptions fills
  // them.
  scenarioTutorial=SettingsButton("ScenarioTutorial",p,"",new(0,0),new(0,0),new(44,198),new(520,250),()=>{chosenTutorial=!chosenTutorial;RefreshScenarioOptions();});
  scenarioPublicBath=SettingsButton("ScenarioPublicBath",p,"",new(0,0),new(1,0),new(532,198),new(-44,250),()=>{chosenPublicBath=!chosenPublicBath;RefreshScenarioOptions();});
  PaperButton(scenarioTutorial);PaperButton(scenarioPublicBath);
  scenarioSummary=Text("ScenarioSummary",p,"",new(0,0),new(1,0),new(362,100),new(-44,188),16,Muted);
  Button("ScenarioRules",p,"遊び方と目標",new(0,0),new(0,0),new(44,110),new(330,160),ShowScenarioRules);
  Button("CancelScenario",p,"タイトルへ戻る",new(0,0),new(0,0),new(44,30),new(330,84),ShowTitle);
  // Start is enabled only for an open difficulty; RefreshScenarioOptions re-checks this after each
  // change.
  Button("StartScenario",p,"この条件で始める　→",new(1,0),new(1,0),new(-430,30),new(-44,84),StartScenario,DifficultyOpen(chosenDifficulty),Gold);
  // Refresh runs before focusing, so the blank labels and the summary are filled first.
  RefreshScenarioOptions();FocusModalControl("StartScenario");
 }
 void RefreshScenarioOptions(){
  // Skips destroyed or missing buttons and marks only the chosen difficulty as selected.
  for(int i=0;i<scenarioDifficulties.Length;i++)if(scenarioDifficulties[i])SetSettingsButtonChoice(scenarioDifficulties[i],chosenDifficulty==(EconomyDifficulty)i,false);
  scenarioDifficultyDetails.text=JapanEconomy.DifficultyNames[(int)chosenDifficulty]+"\n"+DifficultyPresets.Description(chosenDifficulty);
  scenarioTutorial.GetComponentInChildren<TextMeshProUGUI>().text="開業ガイド："+(chosenTutorial?"あり（最初の1か月を案内）":"なし");
  scenarioPublicBath.GetComponentInChildren<TextMeshProUGUI>().text="最初の外湯："+(chosenPublicBath?"あり":"なし");
  SetSettingsButtonChoice(scenarioTutorial,chosenTutorial,false);SetSettingsButtonChoice(scenarioPublicBath,chosenPublicBath,false);
  // Three summary lines: the goal (or the demo month limit), the starting bath, and a note that
  // the current record will be protected.
  scenarioSummary.text=(StudyDemo.Enabled?$"体験版：{StudyDemo.Months}か月まで。":"3年後の最終品評会で総合優勝を目指します。")+"\n"+(chosenPublicBath?"街には共同浴場がひとつ建っています。":"外湯のない更地から街をつくります。")+"\n始める前に、今の街の記録を保護します。";
  // Start is found by name among the modal's buttons and re-enabled or disabled for the chosen
  // difficulty.
  var start=modal.GetComponentsInChildren<Button>().FirstOrDefault(b=>b.name=="StartScenario");if(start)start.interactable=DifficultyOpen(chosenDifficulty);
 }
 void ShowScenarioRules(){
  // scenarioOpen stays true while the rules page is shown, and scenarioRulesOpen marks the
  // sub-page.
  var p=Modal("遊び方と目標",980,680);TitlePageHeader(p);scenarioOpen=true;scenarioRulesOpen=true;
  var list=Scroll("ScenarioRulesScroll",p,new(44,100),new(-44,-90));
  FlowText(list,"RulesGoal","<b>3年間で、よりよい宿へ</b>\n近隣の旅館と6部門・総合600点で競う品評会。3か月ごとの審査を手掛かりに、最後の3か月の平均で総合1位、資金0円以上を目指します。",19);
  FlowText(list,"RulesMonth","<b>ひと月の流れ</b>\n準備月に建設・方針・担当を整え、「営業を眺める」で1か月営業。月末の帳簿で、宿泊・収支・原因を確かめて翌月へ。",19);
  FlowText(list,"RulesDifficulty","<b>難易度</b>\n需要・物価・初期資金が変わります。「穏やか」「風まかせ」から始めるのがおすすめです。"+(StudyDemo.Enabled?"\n体験版では「穏やか」「風まかせ」の6か月を遊べます。":""),19);
  Button("CloseScenarioRules",p,"難易度の選択へ戻る",new(.5f,0),new(.5f,0),new(-220,26),new(220,78),CloseScenarioRules,true,Gold);
 }
 /// <summary>
 /// Clears the rules flag and rebuilds the options page with the choices kept.
 /// </summary>
 void CloseScenarioRules(){scenarioRulesOpen=false;ShowScenarioOptions();}
 void StartScenario(){
  // Repeats the check, so a locked demo difficulty cannot start even if this is called directly.
  if(!DifficultyOpen(chosenDifficulty))return;
  // Copies the choices now, so the homecoming continuation uses the values chosen at this moment.
  EconomyDifficulty difficulty=chosenDifficulty;bool tutorial=chosenTutorial,bath=chosenPublicBath;
  // Continue clears the remembered title choice and requests the new town. Going back reopens
  // these options, and 温泉街へ is the label shown.
  ShowHomecoming(()=>{titleReturnChoice=null;game.RequestNewDifficulty(difficulty,null,tutorial,bath);},ShowScenarioOptions,"温泉街へ");
 }
}
}
