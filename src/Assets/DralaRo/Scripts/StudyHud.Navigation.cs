/*
 * Routes the HUD's modal screens and keyboard input. ToggleMenu works as the Escape/back handler,
 * passing each press to the open panel with the highest priority. CloseModal resets every panel
 * flag. Key rebinding is a small state machine: BeginKeyCapture starts it, HandleKeyCapture is
 * polled each frame, and EndKeyCapture or ConfirmKeySwap finishes it, while EventSystem navigation
 * is held off during capture and restored a few frames later. menuOriginEntry remembers which
 * game-menu entry opened a child screen, so that closing the child can reselect that entry.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace DralaRo
{
    public sealed partial class StudyHud : MonoBehaviour
    {
        public void CloseModal()
        {
            // Every panel flag that ToggleMenu checks must be cleared here, otherwise Escape would
            // still be routed to a panel that is already hidden. RememberStoryLibraryPosition runs
            // before StoryLibraryOpen is cleared, and EndKeyCapture(null) leaves the status text
            // unchanged.
            resetAllDialog = false; demoImportOpen=false; LeaveTitleCamera(); LeaveChampionTown(); storyBack = null; achievementsOpen=false; menuOriginEntry = null; helpOpen = false; tuningOpen = false;
            helpReturn = null; RememberStoryLibraryPosition(); StoryLibraryOpen=false; operatingDiagnosticsOpen=false; CloseRacing(); ReleaseSaveBrowser(); EndKeyCapture(null); settingsOpen=false;
            keySettingsOpen=false; financeOpen=false; servicePolicyOpen=false; policyResultsOpen=false; leagueOpen=false; economyOpen=false; scenarioOpen=false; newsOpen=false; newsReading=false;
            marketFromNews=false; guideOpen=false;
            if(modal) modal.gameObject.SetActive(false);
        }

        public void ShowTitle()
        {
            var sequence = modal ? modal.GetComponentInChildren<StudyTitleSequence>() : null;
            // Once the title has played, a sequence that is still running is not restarted unless
            // a replay was requested, so repeated calls cannot restart the animation partway
            // through.
            if (sequence && !sequence.Complete && titleHasPlayed && !titleReplayRequested) return;
            ShowLandscapeTitle();
        }
        public void ShowHelp() => ShowHelpBook(0);

        /// <summary>
        /// The checks run in a fixed priority order, and the first flag that is set handles the
        /// press. Order matters. For example, with both keySettingsOpen and settingsOpen set,
        /// Escape goes back to the settings page (ShowSettings) rather than closing settings. An
        /// unconfirmed display preview is reverted before settings can close.
        /// </summary>
        public void ToggleMenu()
        {
            if(storyBack!=null){storyBack();return;}
            if(resetAllDialog){CancelResetAll();return;}
            if(demoImportOpen){ReturnFromDemoImport();return;}
            if(achievementsOpen){CloseAchievements();return;}
            if(StoryLibraryOpen){CloseStories();return;}
            if(helpOpen){CloseHelp();return;}
            if(tuningOpen){ReturnToStreetOrMenu();return;}
            if(saveBrowserOpen){CloseSaveBrowser();return;}
            if(displayPreview){RevertDisplaySettings();return;}
            if(keySettingsOpen){ShowSettings();return;}
            if(settingsOpen){CloseSettings();return;}
            if(servicePolicyOpen){servicePolicyOpen=false;CloseModal();return;}
            if(policyResultsOpen){ClosePolicyResults();return;}
            if(operatingDiagnosticsOpen){ReturnFromOperatingDiagnostics();return;}
            if(financeOpen){CloseFinance();return;}
            if(guideOpen){CloseNationalGuide();return;}
            if(newsOpen){CloseNews();return;}
            if(economyOpen){CloseMarket();return;}
            // If the rules sub-view is open, Escape closes only that view; otherwise the scenario
            // screen returns to the title.
            if(scenarioOpen){if(scenarioRulesOpen)CloseScenarioRules(); else ShowTitle(); return;}
            if(leagueOpen){CloseCompetition();return;}
            if(game.Phase==StudyPhase.Title)
            {
                var sequence = modal ? modal.GetComponentInChildren<StudyTitleSequence>() : null;
                // On the title, the first press skips the running intro, and later presses rebuild
                // the title screen.
                if (sequence && !sequence.Complete) sequence.RequestSkip(); else ShowTitle();
                return;
            }
            // Escape cannot dismiss Results and Ending screens. Other modals close, and if no
            // modal is open the game menu opens.
            if (ModalOpen) { if (game.Phase==StudyPhase.Results||game.Phase==StudyPhase.Ending) return; CloseModal(); return; }
            ShowGameMenu();
        }
        /// <summary>
        /// Picks the screen that fits the current phase; on Results it shows the pending report and
        /// falls back to the last one.
        /// </summary>
        void ReturnFromInfo()
        {
            if (game.Phase == StudyPhase.Title) ShowTitle();
            else if (game.Phase == StudyPhase.Results) ShowResults(game.Pending ?? game.Last);
            else if (game.Phase == StudyPhase.Ending) ShowEnding();
            else CloseModal();
        }
        public void Info(string title,string text)
        {
            var m=Modal(title,780,400);
            Text("Info",m,text,Vector2.zero,Vector2.one,new Vector2(35,100),new Vector2(-35,-90),20);
            Button("CloseInfo",m,"閉じる",new Vector2(.5f,0),new Vector2(.5f,0),new Vector2(-140,30),new Vector2(140,80),ReturnFromInfo);
        }
        public void ShowLoadFailure(string detail)
        {
            // BackupAvailable is read once, so the message text and the button layout agree.
            bool backup=StudyStorage.BackupAvailable; var m=Modal("読み込めませんでした",840,480);
            Text("Info",m,"記録を読み込めませんでした。元の保存は変更していません。\n\n"+detail+"\n\n"+(backup?"直前の有効なバックアップがあります。復元する場合も、現在の記録は別に保護します。":"新しく始めることもできます。置き換える前に、現在の記録を別に保護します。"),Vector2.zero,Vector2.one,new Vector2(35,115),new Vector2(-35,-85),19);
            // If the restore throws, this dialog is reopened with the exception message instead of
            // letting the error escape the button callback.
            if(backup)Button("RestoreBackup",m,"バックアップを復元",Vector2.zero,new Vector2(.5f,0),new Vector2(35,30),new Vector2(-12,85),()=>{try{StudyStorage.RestoreBackup(); game.RequestLoadRecord(StudySaveLibrary.Entry(StudyStorage.FileName,0,false));}catch(Exception e){ShowLoadFailure(e.Message);}},true,Gold);
            // With a backup button present, Back takes the right half; otherwise it sits centred
            // between 230-unit insets.
            Button("CloseInfo",m,"戻る",new Vector2(backup?.5f:0,0),new Vector2(1,0),new Vector2(backup?12:230,30),new Vector2(backup?-35:-230,85),ReturnFromInfo);
        }
        /// <summary>
        /// Sizes a row to fit its text. The canvas is forced to update so content.rect.width is
        /// current, the text is measured at that width minus 30 (at least 180), and 30 is added for
        /// padding. For example, content 600 wide is measured at 570.
        /// </summary>
        void FlowText(RectTransform content,string name,string value,int size=19)
        {
            var row=Row(content,name+"Row",100,Paper);
            var text=Text(name,row,value,Vector2.zero,Vector2.one,new Vector2(14,12),new Vector2(-14,-12),size);
            Canvas.ForceUpdateCanvases();
            float width=Mathf.Max(180,content.rect.width-30);
            row.GetComponent<LayoutElement>().preferredHeight=text.GetPreferredValues(value,width,float.PositiveInfinity).y+30;
        }
        /// <summary>
        /// The label spans 0–0.6 and the right-aligned value spans 0.55–1. Negative amounts are
        /// shown in red, and total rows are taller, lighter and bold.
        /// </summary>
        void Account(RectTransform content,string label,long value,bool total=false)
        {
            var r=Row(content,"Account"+label,total?48:36,total?Light:Paper); var l=Text("AccountLabel",r,label,Vector2.zero,new Vector2(.6f,1),new Vector2(12,6),new Vector2(-4,-6),total?19:17);
            var v=Text("AccountValue",r,StudyRules.Money(value),new Vector2(.55f,0),Vector2.one,new Vector2(0,6),new Vector2(-12,-6),total?20:18,value<0?Red:Ink,TextAlignmentOptions.Right);
            if(total){l.fontStyle=FontStyles.Bold;v.fontStyle=FontStyles.Bold;}
        }
        public void ShowResults(MonthReport r) => ShowReceptionResults(r);
        public void ShowEnding() => ShowCompetition(false);

        string InfrastructureInfo(Building b)
        {
            // A ropewayPartner of 0 selects the unpaired wording.
            if(b.kind==BuildingKind.RopewayStation)return "ロープウェー駅\u3000"+(b.ropewayPartner==0?"相手の駅を設置してください。":"相手駅と組になっています。両駅へ道を接続。")+"\n乗車無料・所要時間あり。固定維持費と運行費を負担。";
            if(b.kind==BuildingKind.JointProcurementCenter)return "共同仕入れセンター\n"+(SpecialInfrastructure.RoadLinked(game.Save,b)?"入口からの車道に接続済み。":"稼働には、認可後の車道を入口から接続。")+"\n飲食・買物店が多いほど原価を軽減。運営費も発生。";
            // Any building that is neither a ropeway station nor the procurement centre gets the
            // mutual-aid text.
            return "旅館共済組合\n事故発生時の加入施設が対象。復旧費70%、1件300万円まで。\n毎月の共済料が必要。被災後の加入は対象外。";
        }
        void InfrastructureLedger(RectTransform content,MonthReport r,int page)
        {
            // The ?. check also covers a null summary; nothing is drawn on page 3.
            var s=r.infrastructure; if(s?.Valid!=true||page==3)return;
            FlowText(content,"InfrastructureHeading","街を支える特別設備",20);
            FlowText(content,"InfrastructureRopeway",$"ロープウェー {s.ropewayPairs}組 ／ 延べ乗車 {s.ropewayRides}回\r\n運行原価 {StudyRules.Money(s.ropewayCost)}（駅の固定費は別途）",16);
            FlowText(content,"InfrastructureInsurance","共済料 "+StudyRules.Money(s.premium)+" ／ 今月修繕した事故の補填 "+StudyRules.Money(s.insuranceCovered)+"\r\n補填は復旧費の自己負担を減額済み。事故時の加入状態で確定します。",16);
            FlowText(content,"InfrastructureProcurement",$"共同仕入れ {s.participants}店舗 ／ 原価軽減 {StudyRules.Money(s.procurementSavings)}\r\nセンター運営費 {StudyRules.Money(s.procurementFee)}\r\n仕入原価と各店舗の損益へ反映済み。費用や節約額をここで重ねて加減しません。",16);
        }
        void BeginKeyCapture(StudyCommand command)
        {
            // Ends any earlier capture first, so that capture's button gets its key name back.
            EndKeyCapture(null);
            capturing=command; captureArmed=false;
            // The original sendNavigationEvents is saved only on the first capture, so a repeated
            // capture cannot overwrite it with false. Turning navigation off keeps arrow keys from
            // moving focus while they are being captured.
            if(EventSystem.current){if(!navigationCaptured)navigationBeforeCapture=EventSystem.current.sendNavigationEvents;navigationCaptured=true;EventSystem.current.sendNavigationEvents=false;}
            // Cancels any navigation restore still pending from an earlier EndKeyCapture.
            navigationRestoreFrame=-1;
            keyCancel.gameObject.SetActive(true); settingsReset.gameObject.SetActive(false); keyStatus.text=$"「{StudyKeyBindings.Label(command)}」のキーを入力してください。Escで取消。";
            keyButtons[command].GetComponentInChildren<TextMeshProUGUI>().text="キー入力待ち…";
            StudyKeyBindings.ConsumeHeld();
        }
        void EndKeyCapture(string message)
        {
            if(capturing!=null)
            {
                if(keyButtons.TryGetValue(capturing.Value,out var button)&&button)button.GetComponentInChildren<TextMeshProUGUI>().text=StudyKeyBindings.Name(capturing.Value);
                // Restore fires in HandleKeyCapture only when frameCount exceeds frameCount+1, two
                // frames later, so the finishing key cannot also navigate the menu.
                navigationRestoreFrame=Time.frameCount+1;StudyKeyBindings.ConsumeHeld();
            }
            capturing=conflicting=null;captureArmed=false;
            if(keySwap)keySwap.gameObject.SetActive(false);
            if(keyCancel)keyCancel.gameObject.SetActive(false);
            if(settingsReset)settingsReset.gameObject.SetActive(true);
            if(keyStatus&&message!=null)keyStatus.text=message;
        }
        /// <summary>
        /// A swap that is refused clears only the conflict and hides the swap button; capture stays
        /// active so another key can be pressed.
        /// </summary>
        void ConfirmKeySwap()
        {
            if(capturing==null||conflicting==null)return;
            if(!StudyKeyBindings.Assign(capturing.Value,proposedKey,true)){keyStatus.text="その交換はできません。別のキーを入力するか、取り消してください。";conflicting=null;keySwap.gameObject.SetActive(false);return;}
            EndKeyCapture("割り当てを交換して保存しました。");RefreshKeyLabels();
        }
        void RefreshKeyLabels()
        {
            foreach(var pair in keyButtons)
                if(pair.Value)pair.Value.GetComponentInChildren<TextMeshProUGUI>().text=StudyKeyBindings.Name(pair.Key);
        }
        /// <summary>
        /// Polled every frame; true means capture is active and the frame's keys belong to it. The
        /// pending navigation restore is checked first, even when no capture is running.
        /// </summary>
        public bool HandleKeyCapture()
        {
            if(navigationRestoreFrame>=0&&Time.frameCount>navigationRestoreFrame){RestoreKeyNavigation();navigationRestoreFrame=-1;}
            if(capturing==null)return false;
            var keyboard=Keyboard.current;if(keyboard==null)return true;
            // Arms only after a frame in which no key is held, so the key that started capture is
            // not taken as the new binding.
            if(!captureArmed){if(!keyboard.allKeys.Any(k=>k.isPressed))captureArmed=true;return true;}
            // Escape cancels even while a conflict prompt is shown.
            if(keyboard.escapeKey.wasPressedThisFrame){EndKeyCapture("変更を取り消しました。");return true;}
            if(conflicting!=null)return true;
            // When several keys go down in the same frame, the first in allKeys order wins.
            var key=keyboard.allKeys.FirstOrDefault(k=>k.wasPressedThisFrame);if(key==null)return true;
            if(!StudyKeyBindings.Allowed(key.keyCode)){keyStatus.text="そのキーはメニュー操作用です。別のキーを入力してください。Escで取消。";return true;}
            // The key is stored in proposedKey so ConfirmKeySwap can assign it after the player
            // confirms.
            proposedKey=key.keyCode;conflicting=StudyKeyBindings.Conflict(capturing.Value,proposedKey);
            if(conflicting!=null){keyStatus.text=StudyKeyBindings.KeyName(proposedKey)+" は「"+StudyKeyBindings.Label(conflicting.Value)+"」に使用中です。\n交換するか、取り消してください。";keySwap.gameObject.SetActive(true);return true;}
            string label=StudyKeyBindings.Label(capturing.Value);
            StudyKeyBindings.Assign(capturing.Value,proposedKey,false);EndKeyCapture(label+" を "+StudyKeyBindings.KeyName(proposedKey)+" に変更・保存しました。");RefreshKeyLabels();
            return true;
        }
        void RestoreKeyNavigation(){if(navigationCaptured&&EventSystem.current)EventSystem.current.sendNavigationEvents=navigationBeforeCapture;navigationCaptured=false;}
        /// <summary>
        /// Help, Build, Management and Save each return at once. The remaining shortcuts can all
        /// fire in the same frame.
        /// </summary>
        public void HandleGameplayShortcuts()
        {
            if(StudyKeyBindings.Pressed(StudyCommand.Help)){ShowHelp();return;}
            if(StudyKeyBindings.Pressed(StudyCommand.Build)&&!game.Locked){RequestBuildCatalogue(-1);return;}
            if(StudyKeyBindings.Pressed(StudyCommand.Management)){ToggleManagement();return;}
            if(StudyKeyBindings.Pressed(StudyCommand.Save)){RequestSaveBrowser(true,false);return;}
            if(StudyKeyBindings.Pressed(StudyCommand.Pause)&&game.Phase==StudyPhase.Operating){game.Paused=!game.Paused;Refresh();}
            // Speed toggles between 1 and 3; any other value becomes 1.
            if(StudyKeyBindings.Pressed(StudyCommand.Speed)&&game.Phase==StudyPhase.Operating){game.Speed=game.Speed==1?3:1;Refresh();}
            if(StudyKeyBindings.Pressed(StudyCommand.RotateBuilding)&&game.Tool!=null&&!game.Locked)game.RotateConstruction();
            if(StudyKeyBindings.Pressed(StudyCommand.Interior))game.World.ToggleInterior();
            // Relies on the Floor commands being consecutive from Floor1, one for each of
            // StudyRules.Floors floors.
            for(int floor=0;floor<StudyRules.Floors;floor++)if(StudyKeyBindings.Pressed(StudyCommand.Floor1+floor))game.World.SetFloor(floor);
            if(StudyKeyBindings.Pressed(StudyCommand.Home))game.World.Home();
            if(StudyKeyBindings.Pressed(StudyCommand.Overview))game.World.Overview();
        }
        void OpenMenuChild(string entry,Action open)
        {
            // Records the entry before opening, so the child screen can come back to it.
            menuOriginEntry=entry;open();
        }
        bool ReturnToMenuCaller()
        {
            // Copied first because CloseModal sets menuOriginEntry to null.
            string entry=menuOriginEntry;
            if(string.IsNullOrEmpty(entry))return false;
            CloseModal();ShowGameMenu(entry);
            return true;
        }
        void ReturnToStreetOrMenu(){if(!ReturnToMenuCaller())CloseModal();}
        /// <summary>
        /// Without a menu origin, ToggleMenu then runs with every panel flag cleared.
        /// </summary>
        void CloseStories(){if(!ReturnToMenuCaller()){CloseModal();ToggleMenu();}}
        void CloseHelp()
        {
            // Captured before CloseModal, which clears helpReturn; an explicit return target takes
            // precedence over the menu origin and the phase screen.
            Action restore=helpReturn;
            if(restore!=null){CloseModal();restore();return;}
            if(ReturnToMenuCaller())return;
            CloseModal();ReturnFromInfo();
        }
        void FocusModalControl(string name)
        {
            // Forces a canvas update so newly built controls can be found; only an interactable
            // control with the exact name is selected.
            if(!modal||!EventSystem.current)return;Canvas.ForceUpdateCanvases();
            var target=modal.GetComponentsInChildren<Selectable>().FirstOrDefault(x=>x.name==name&&x.IsInteractable());
            if(target)EventSystem.current.SetSelectedGameObject(target.gameObject);
        }
        void ShowGameMenu(string selected="Resume")
        {
            // menuOriginEntry is cleared because the menu itself is now the caller.
            var m=Modal("ひと休みの頁",1120,800);menuOriginEntry=null;BuildGameMenuJournal(m);var items=m.GetComponentsInChildren<Button>();
            Selectable Target(string id)=>items.FirstOrDefault(x=>x.name==id&&x.IsInteractable());
            // Each row lists a button, then its up, down, left and right targets. An empty name or
            // a non-interactable target gives null, meaning no move in that direction. items.First
            // throws if a listed button is missing.
            var links=new[]{new[]{"Resume","ToTitle","MenuSave","",""},new[]{"MenuSave","Resume","MenuSettings","","MenuLoad"},
                new[]{"MenuLoad","Resume","Help","MenuSave",""},new[]{"MenuSettings","MenuSave","MenuFinance","","Help"},
                new[]{"Help","MenuLoad","MenuAchievements","MenuSettings",""},new[]{"MenuFinance","MenuSettings","ToTitle","","MenuAchievements"},
                new[]{"MenuAchievements","Help","ToTitle","MenuFinance",""},new[]{"ToTitle","MenuAchievements","Resume","",""}};
            foreach(var link in links)
            {
                var b=items.First(x=>x.name==link[0]);var n=b.navigation;n.mode=Navigation.Mode.Explicit;
                n.selectOnUp=Target(link[1]);n.selectOnDown=Target(link[2]);n.selectOnLeft=Target(link[3]);
                n.selectOnRight=Target(link[4]);
                if(b.name=="StoryLibrary")n.selectOnDown=Target("EconomyTuning")??Target("MenuAchievements");
                // ToTitle moves up to EconomyTuning when it exists and otherwise to achievements.
                if(b.name=="ToTitle")n.selectOnUp=Target("EconomyTuning")??Target("MenuAchievements");
                b.navigation=n;
            }
            FocusModalControl(selected);
        }
        void ReportMasthead(RectTransform card,int symbol)
        {
            var band=MountainBand("ReportCover",card,new Vector2(0,1),Vector2.one,new Vector2(8,-65),new Vector2(-8,-6));
            // Set as the first sibling so the band draws behind the title.
            band.SetAsFirstSibling();
            Icon("ReportEmblem",band,symbol,new Vector2(13,8),new Vector2(56,51),TravelGold);
            var title=card.Find("ModalTitle").GetComponent<TextMeshProUGUI>();
            // The title is moved right to 79 so it clears the emblem, which ends at 56.
            title.rectTransform.offsetMin=new Vector2(79,-62);title.color=TravelCream;
        }
        RectTransform MountainBand(string name,Transform parent,Vector2 min,Vector2 max,Vector2 a,Vector2 b)
        {
            var rect=Rect(name,parent,min,max,a,b);
            var print=rect.gameObject.AddComponent<StudyUiLandscape>();
            // Decorative, so it does not block clicks on controls beneath it.
            print.raycastTarget=false;
            return rect;
        }

        public void ShowNationalGuide(bool fromNews=false)
        {
            // Every open starts with filters, page and search text reset.
            guideFromNews=fromNews;guideCategory=-1;guideRegion=-1;guidePage=0;guideQuery="";DrawNationalGuide();
        }
        void CloseNationalGuide()
        {
            // Back from a detail page returns to the list; otherwise the guide closes to the news
            // it came from or to the competition screen.
            if(guideDetail){DrawNationalGuide();return;}
            guideOpen=false;
            if(guideFromNews){guideFromNews=false;ShowNews(newsMonth,newsCategory,true);return;}
            ShowCompetition(false);
        }
    }
}
