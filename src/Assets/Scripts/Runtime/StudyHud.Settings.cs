/*
 * Builds the four-page settings journal in the HUD modal and its confirmation panels.
 * ShowSettingsPage rebuilds the whole card for a page from SettingRow rows whose hover text
 * appears in keyStatus, SettingChoice button groups and Sensitivity sliders; most changes save at
 * once. Display changes take two steps: PreviewDisplaySettings applies the size and opens a panel,
 * KeepDisplaySettings stores it, and TickSettingsDisplay reverts it once 15 seconds pass. Only one
 * panel exists at a time in settingsConfirm. Reset-all clears storage and reloads the title scene.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DralaRo
{
public sealed partial class StudyHud : MonoBehaviour
{
    /// <summary>
    /// The open confirmation panel or null; it is cleared on every page rebuild and by
    /// DismissSettingsConfirm.
    /// </summary>
    RectTransform settingsConfirm;
    void ShowSettings()=>ShowSettingsPage(0);
    public void ShowSettingsPage(int page,int group=0)
    {
        var card=Modal("設定",1240,840);
        // Pages clamp to 0 display, 1 controls, 2 game, 3 audio; the key group clamps to the
        // defined groups.
        settingsOpen=true;settingsPage=Mathf.Clamp(page,0,3);keySettingsOpen=settingsPage==1;keyGroup=Mathf.Clamp(group,0,StudyKeyBindings.Groups.Length-1);
        // Key buttons are emptied because page 1 re-registers them while rebuilding.
        settingsConfirm=null;keyButtons.Clear();
        BuildSettingsJournal(card);RefreshSettingsJournal();RefreshSettingsShortcuts();
        keyStatus.text="項目にカーソルを合わせると、ここに説明が出ます。変更はすぐに保存されます。";
        if(settingsPage==0)DisplaySettingsPage();else if(settingsPage==1)ControlSettingsPage();else if(settingsPage==2)GameSettingsPage();else AudioSettingsPage();
        // Forces layout so the list has its final size before focusing.
        Canvas.ForceUpdateCanvases();LayoutRebuilder.ForceRebuildLayoutImmediate(settingsList);
        // Page 1 focuses the key-group control; other pages focus their tab.
        FocusModalControl(settingsPage==1?"KeySettings":"SettingsTab"+settingsPage);
    }
    void CloseSettings()
    {
        // Closing first only closes an open panel; the reset-all panel goes through CancelResetAll
        // so its flag is cleared too.
        if(settingsConfirm!=null){if(resetAllDialog)CancelResetAll();else DismissSettingsConfirm();return;}
        // An unconfirmed display preview is reverted when settings close.
        if(displayPreview)RevertDisplaySettings();
        EndKeyCapture(null);settingsOpen=keySettingsOpen=false;
        // From the title, returns there with the settings entry focused.
        if(game.Phase==StudyPhase.Title){titleReturnChoice="TitleSettings";ShowTitle();return;}
        // When a menu caller handles the return, nothing else is done; otherwise the modal closes
        // back to the info view.
        if(ReturnToMenuCaller())return;
        CloseModal();ReturnFromInfo();
    }
    void SettingsJournalDialog(RectTransform parent)
    {
        // The card is remembered as the parent for confirmation panels.
        PaperModal(parent);parent.gameObject.AddComponent<StudySettingsJournalScope>();settingsCard=parent;
    }
    /// <summary>
    /// Strong rules are reddish and more opaque; plain ones are faint.
    /// </summary>
    void SettingLine(RectTransform parent,string name,Vector2 a,Vector2 b,bool strong=false)=>
        JournalRule(name,parent,Vector2.zero,new Vector2(1,0),a,b,strong?new Color(.65f,.29f,.22f,.55f):new Color(.6f,.53f,.38f,.24f));
    void SettingHeading(string text)
    {
        // Heading rows are 54 tall with a bold red bottom-left title and a strong rule under it.
        var row=Row(settingsList,"Heading"+text,54,Color.clear);
        var heading=JournalText("HeadingText",row,text,Vector2.zero,Vector2.one,new Vector2(6,6),new Vector2(-6,-8),22,JournalRed);
        heading.fontStyle=FontStyles.Bold;heading.alignment=TextAlignmentOptions.BottomLeft;
        SettingLine(row,"HeadingRule",new Vector2(0,0),new Vector2(0,2),true);
    }
    RectTransform SettingRow(string name,string label,string help,int height)
    {
        // The clear row fill still catches raycasts, so hovering anywhere on the row shows its
        // help.
        var row=Row(settingsList,name,height,Color.clear);var fill=row.GetComponent<Image>();fill.raycastTarget=true;
        var marker=Rect("FocusMarker",row,Vector2.zero,new Vector2(0,1),new Vector2(0,8),new Vector2(4,-8));
        // The focus marker is a 4-unit red bar on the left, hidden until StudySettingsRowFocus
        // shows it.
        var mark=marker.gameObject.AddComponent<Image>();mark.color=JournalRed;mark.raycastTarget=false;marker.gameObject.SetActive(false);
        var title=JournalText("SettingLabel",row,label,Vector2.zero,new Vector2(.42f,1),new Vector2(16,0),new Vector2(-8,0),19,Green);
        title.fontStyle=FontStyles.Bold;title.alignment=TextAlignmentOptions.MidlineLeft;
        var focus=row.gameObject.AddComponent<StudySettingsRowFocus>();focus.fill=fill;focus.marker=marker.gameObject;
        // Help text is not shown while a key is being captured.
        focus.focus=()=>{if(capturing==null&&keyStatus!=null)keyStatus.text=label+"　—　"+help;};
        SettingLine(row,"RowRule",new Vector2(12,0),new Vector2(-12,1));
        return row;
    }
    Button[] SettingChoice(string name,string label,string help,string[] choices,int current,Action<int> chosen)
    {
        var row=SettingRow(name,label,help,60);var buttons=new Button[choices.Length];
        for(int i=0;i<choices.Length;i++)
        {
            // The right 58% of the row is split into equal columns; with three choices they span
            // .42–.613, .613–.807 and .807–1.
            int index=i;float left=.42f+.58f*i/choices.Length,right=.42f+.58f*(i+1)/choices.Length;
            buttons[i]=SettingsButton(name+i,row,choices[i],new Vector2(left,0),new Vector2(right,1),new Vector2(4,9),new Vector2(-4,-9),()=>
            {
                // A click ends any key capture, reports the choice, restyles all buttons, then
                // runs chosen.
                EndKeyCapture(null);keyStatus.text=label+"を「"+choices[index]+"」にしました。";
                for(int j=0;j<buttons.Length;j++)StyleSettingsJournalChoice(buttons[j],j==index);
                chosen(index);
            },i==current);
            // Only the button at current is styled as selected; a current outside the range marks
            // none.
            PaperButton(buttons[i]);StyleSettingsJournalChoice(buttons[i],i==current);
        }
        return buttons;
    }
    /// <summary>
    /// The first label is index 0 and stores true; the second stores false.
    /// </summary>
    void SettingToggle(string name,string label,string help,string on,string off,string key,bool value)=>
        SettingChoice(name,label,help,new[]{on,off},value?0:1,i=>StudyPreferences.Bool(key,i==0));
    /// <summary>
    /// Percent sliders run 0–1 and show %, others run 0.5–2 and show 倍; SetValueWithoutNotify keeps
    /// the build from saving.
    /// </summary>
    void Sensitivity(string name,string label,string help,string key,float value,bool percent)
    {
        var row=SettingRow(name+"Row",label,help,64);
        var shown=JournalText(name+"Value",row,"",new Vector2(1,0),Vector2.one,new Vector2(-112,0),new Vector2(-16,0),19,Ink);shown.alignment=TextAlignmentOptions.MidlineRight;
        var area=Rect(name,row,new Vector2(.42f,.5f),new Vector2(1,.5f),new Vector2(14,-9),new Vector2(-132,9));
        var track=area.gameObject.AddComponent<Image>();track.color=new Color(.82f,.82f,.74f);
        var fill=Rect("Fill",Rect("FillArea",area,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero),Vector2.zero,new Vector2(0,1),Vector2.zero,Vector2.zero);
        var fillImage=fill.gameObject.AddComponent<Image>();fillImage.color=Green;fillImage.raycastTarget=false;
        var handle=Rect("Handle",Rect("HandleSlideArea",area,Vector2.zero,Vector2.one,new Vector2(9,0),new Vector2(-9,0)),Vector2.zero,new Vector2(0,1),new Vector2(-9,-7),new Vector2(9,7));
        var handleImage=handle.gameObject.AddComponent<Image>();handleImage.color=JournalRed;
        var slider=area.gameObject.AddComponent<Slider>();slider.fillRect=fill;slider.handleRect=handle;slider.targetGraphic=handleImage;slider.direction=Slider.Direction.LeftToRight;
        slider.minValue=percent?0f:.5f;slider.maxValue=percent?1f:2f;slider.SetValueWithoutNotify(value);
        void Show(float v)=>shown.text=percent?Mathf.RoundToInt(v*100)+"%":v.ToString("0.0")+"倍";
        Show(slider.value);
        slider.onValueChanged.AddListener(v=>
        {
            // Saved and shown values are rounded to 0.01 for percents (0.734 → 73%) and to 0.1 for
            // multipliers (1.26 → 1.3倍).
            v=percent?Mathf.Round(v*100)/100f:Mathf.Round(v*10)/10f;
            // BGM and effects volumes go through StudyAudio.SetVolume; other keys are stored as
            // floats.
            if(key==StudyAudio.BgmKey||key==StudyAudio.EffectsKey)StudyAudio.SetVolume(key==StudyAudio.BgmKey,v);else StudyPreferences.Float(key,v);
            Show(v);
        });
    }
    void DisplaySettingsPage()
    {
        var current=new Vector2Int(Screen.width,Screen.height);
        // During a preview the pending fullscreen choice is kept; otherwise it is read from the
        // current mode.
        resolutionDraft??=current;displayTargetFullscreen=displayPreview?displayTargetFullscreen:Screen.fullScreenMode!=FullScreenMode.Windowed;
        // Sizes of at least 960×600 plus the current one, without duplicates, smallest area first.
        var sizes=Screen.resolutions.Select(r=>new Vector2Int(r.width,r.height)).Where(s=>s.x>=960&&s.y>=600).Append(current).Distinct().OrderBy(s=>s.x*s.y).ToList();
        // With more than four, keeps current and draft, fills up with the largest others and
        // re-sorts; among six sizes with current smallest, current and the three largest remain.
        if(sizes.Count>4)sizes=sizes.Where(s=>s==current||s==resolutionDraft).Concat(sizes.Where(s=>s!=current&&s!=resolutionDraft).Reverse()).Take(4).OrderBy(s=>s.x*s.y).ToList();
        // A draft dropped from the list falls back to the current size, so IndexOf below finds it.
        if(!sizes.Contains(resolutionDraft.Value))resolutionDraft=current;
        SettingHeading("ディスプレイ");
        SettingChoice("DisplayMode","表示方式","ウィンドウか全画面かを選びます。「この表示を試す」で反映します。",new[]{"ウィンドウ","全画面"},displayTargetFullscreen?1:0,i=>displayTargetFullscreen=i==1);
        SettingChoice("Resolution","表示サイズ","画面の大きさを選びます。「この表示を試す」で反映します。",sizes.Select(s=>s.x+"×"+s.y).ToArray(),sizes.IndexOf(resolutionDraft.Value),i=>resolutionDraft=sizes[i]);
        var apply=SettingRow("DisplayApply","表示を確かめる","選んだ表示を試します。15秒以内に確定しなければ元の表示に戻ります。",64);
        PaperButton(SettingsButton("ApplyDisplay",apply,"この表示を試す",new Vector2(1,0),Vector2.one,new Vector2(-250,11),new Vector2(-24,-11),PreviewDisplaySettings,false,true,true));
        SettingHeading("文字・UI");
        // UI size applies at once; dialogue size applies from the next conversation.
        SettingChoice("UiSize","画面の文字と枠","メニューやボタンの大きさです。すぐに反映されます。",new[]{"小さめ","標準","大きめ"},StudyPreferences.UiSize,i=>{StudyPreferences.Option(StudyPreferences.UiSizeKey,i);ApplyUiScale();});
        SettingChoice("DialogueSize","会話の文字","物語・会話の文字の大きさです。次に開く会話から反映されます。",new[]{"小さめ","標準","大きめ"},StudyPreferences.DialogueSize,i=>StudyPreferences.Option(StudyPreferences.DialogueSizeKey,i));
        SettingHeading("描画品質");
        SettingChoice("Quality","画質","軽量は描画の解像度を下げ、高画質は輪郭をなめらかにします。",new[]{"軽量","標準","高画質"},StudyPreferences.GraphicsQuality,i=>{StudyPreferences.Option(StudyPreferences.QualityKey,i);ApplyGraphicsSettings();});
        SettingChoice("Shadows","影","影を描く距離です。なしにすると軽くなります。",new[]{"なし","標準","遠くまで"},StudyPreferences.Shadows,i=>{StudyPreferences.Option(StudyPreferences.ShadowsKey,i);ApplyGraphicsSettings();});
        SettingChoice("Fps","フレームレート","1秒あたりの描画回数の上限です。",new[]{"30","60","上限なし"},StudyPreferences.Fps,i=>{StudyPreferences.Option(StudyPreferences.FpsKey,i);ApplyGraphicsSettings();});
        SettingToggle("ReduceMotion","画面の動き","結果発表などの演出の動きを控えめにします。","通常","控えめ",StudyPreferences.MotionKey,!StudyPreferences.ReduceUiMotion);
    }
    void ControlSettingsPage()
    {
        SettingHeading("キー割り当て");
        // Choosing a group rebuilds page 1 with that group's keys.
        SettingChoice("KeyGroup","操作の分類","分類を選ぶと、その操作のキーが並びます。",StudyKeyBindings.Groups,keyGroup,i=>ShowSettingsPage(1,i));
        foreach(var definition in StudyKeyBindings.Definitions.Where(d=>d.group==keyGroup))
        {
            var command=definition.command;
            var row=SettingRow("KeyRow"+command,definition.label,"押してから新しいキーを入力します。使用中のキーは交換できます。",58);
            var key=SettingsButton("Key"+command,row,StudyKeyBindings.Name(command),new Vector2(1,0),Vector2.one,new Vector2(-250,9),new Vector2(-24,-9),()=>BeginKeyCapture(command));
            // Registered by command so capture code can relabel the button.
            PaperButton(key);keyButtons[command]=key;
        }
        var howTo=SettingRow("HowToRow","操作の説明","遊び方の手引きで、今のキー割り当てでの操作を確かめます。",64);
        PaperButton(SettingsButton("HowTo",howTo,"遊び方を開く",new Vector2(1,0),Vector2.one,new Vector2(-250,11),new Vector2(-24,-11),()=>ShowHelpBook(0)));
        SettingHeading("カメラ操作");
        Sensitivity("PanSpeed","移動の速さ","キーと右ドラッグで街を動かす速さです。",StudyPreferences.PanKey,StudyPreferences.Pan,false);
        Sensitivity("ZoomSpeed","拡大・縮小の速さ","ホイールとキーで拡大・縮小する速さです。",StudyPreferences.ZoomKey,StudyPreferences.Zoom,false);
        SettingToggle("InvertZoom","ホイールの向き","ホイールを回したときの拡大・縮小の向きです。","標準","反転",StudyPreferences.InvertKey,!StudyPreferences.InvertZoom);
    }
    void GameSettingsPage()
    {
        SettingHeading("営業中の動作");
        // Stored 0 shows ゆっくり; any other value shows 短め.
        SettingChoice("QuickMonth","ひと月の営業時間","営業を眺める時間です。短めにすると、ひと月が早く終わります。",new[]{"ゆっくり","短め"},PlayerPrefs.GetInt(StudyPreferences.QuickMonthKey,0)==0?0:1,i=>StudyPreferences.Option(StudyPreferences.QuickMonthKey,i));
        SettingToggle("PauseUnfocused","別の画面を見ているとき","ゲームの画面から離れたときに営業を止めるかどうかです。","止める","続ける",StudyPreferences.PauseKey,StudyPreferences.PauseUnfocused);
        SettingHeading("建設操作");
        SettingToggle("ContinueBuild","建てたあと","建設後も同じ施設を続けて置けるようにします。","続けて建てる","選択を解除",StudyPreferences.ContinueBuildKey,StudyPreferences.ContinueBuilding);
        SettingToggle("KeepRotation","建物の向き","次の施設を選んだときも、回転した向きを保ちます。","保つ","戻す",StudyPreferences.KeepRotationKey,StudyPreferences.KeepRotation);
        SettingToggle("ShowGrid","区画の線","建設中に区画の線を表示します。","表示する","表示しない",StudyPreferences.GridKey,StudyPreferences.ShowGrid);
        SettingHeading("タイトルの演出");
        // The saved-town backdrop is offered only when the save file exists; otherwise only the
        // painting is listed.
        bool saved=File.Exists(StudyStorage.FileName);
        SettingChoice("TitleBackdrop","タイトルの背景","タイトル画面の背景です。保存した温泉街を選ぶと、最後の記録の街を眺めます。",saved?new[]{"はじまりの絵","保存した温泉街"}:new[]{"はじまりの絵"},
            saved?Mathf.Clamp(PlayerPrefs.GetInt(StudyTitleSequence.BackdropKey,0),0,1):0,i=>{PlayerPrefs.SetInt(StudyTitleSequence.BackdropKey,i);PlayerPrefs.Save();});
        SettingChoice("TitleMotion","タイトルの動き","タイトル画面の登場の動きです。",new[]{"動かす","控える"},PlayerPrefs.GetInt(StudyTitleSequence.ReducedMotionKey,0)==0?0:1,i=>{PlayerPrefs.SetInt(StudyTitleSequence.ReducedMotionKey,i);PlayerPrefs.Save();});
        var import=SettingRow("DemoImportRow","体験版の引き継ぎ",StudyDemo.Enabled?"体験版の記録は、製品版の「設定 → ゲーム」から引き継げます。":"体験版で育てた街を、空いている手動の記録へ取り込みます。",64);
        if(StudyDemo.Enabled)JournalText("DemoImportNote",import,"製品版で引き継げます",new Vector2(.42f,0),Vector2.one,new Vector2(14,0),new Vector2(-24,0),17,JournalGrey).alignment=TextAlignmentOptions.MidlineRight;
        else PaperButton(SettingsButton("DemoImport",import,"体験版の記録を選ぶ",new Vector2(1,0),Vector2.one,new Vector2(-250,11),new Vector2(-24,-11),ShowDemoImport));
        // Reset-all is enabled only on the title and not while loading.
        bool title=game.Phase==StudyPhase.Title;
        var reset=SettingRow("ResetAllRow","全データ初期化",(title?"":"タイトル画面で実行できます。")+"すべての記録・写真・実績・設定を消して、はじめての状態に戻します。",64);
        PaperButton(SettingsButton("ResetAll",reset,"全データを初期化",new Vector2(1,0),Vector2.one,new Vector2(-250,11),new Vector2(-24,-11),ConfirmResetAll,false,title&&!StudyLoading.Active,true));
    }
    /// <summary>
    /// A larger UiScale gives a smaller reference resolution and bigger UI; 1.25 gives 1152×720.
    /// </summary>
    void ApplyUiScale(){var scaler=root.GetComponent<CanvasScaler>();if(scaler!=null)scaler.referenceResolution=new Vector2(1440,900)/StudyPreferences.UiScale;}
    void ApplyGraphicsSettings(){var graphics=game.GetComponent<StudyGraphicsPreferences>();if(graphics!=null)graphics.Apply();}
    RectTransform SettingsConfirm(string title,string explanation,string executeName,string executeLabel,Action execute,string cancelName,string cancelLabel,Action cancel)
    {
        // Replaces any earlier panel and ends key capture before building.
        DismissSettingsConfirm();EndKeyCapture(null);
        // The panel covers the whole settings card.
        settingsConfirm=Panel("SettingsConfirmation",settingsCard,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero,new Color(.974f,.965f,.926f,.995f));
        Text("ConfirmTitle",settingsConfirm,title,new Vector2(0,1),Vector2.one,new Vector2(65,-190),new Vector2(-65,-110),29,SettingsGreen,TextAlignmentOptions.TopLeft).fontStyle=FontStyles.Bold;
        // Rich text is off, so explanation text is shown literally.
        Text("ConfirmExplanation",settingsConfirm,explanation,Vector2.zero,Vector2.one,new Vector2(65,230),new Vector2(-65,-210),22,Ink,TextAlignmentOptions.TopLeft).richText=false;
        PaperButton(SettingsButton(executeName,settingsConfirm,executeLabel,new Vector2(.5f,0),new Vector2(.5f,0),new Vector2(-340,125),new Vector2(-15,180),execute,false,true,true));
        var back=SettingsButton(cancelName,settingsConfirm,cancelLabel,new Vector2(.5f,0),new Vector2(.5f,0),new Vector2(15,125),new Vector2(340,180),cancel,true);PaperButton(back);
        // Cancel gets the initial selection, so a submit press does not run the action.
        if(EventSystem.current!=null)EventSystem.current.SetSelectedGameObject(back.gameObject);
        return settingsConfirm;
    }
    void DismissSettingsConfirm()
    {
        if(settingsConfirm==null)return;
        // The field is cleared before destroying, and the panel is deactivated so it disappears
        // this frame even though Destroy is deferred.
        var panel=settingsConfirm;settingsConfirm=null;panel.gameObject.SetActive(false);Destroy(panel.gameObject);
    }
    void ConfirmResetSettings()
    {
        // Indexed by settingsPage, matching the four pages.
        string[] parts={"画面（表示・文字・画質）","操作（キー割り当て・カメラ）","ゲーム（営業・建設・タイトル）","音（BGM・効果音）"};
        SettingsConfirm("この分類を初期設定へ戻しますか？",parts[settingsPage]+"の設定を、はじめの状態に戻します。\n記録と実績は変わりません。","ExecuteResetSettings","初期設定へ戻す",ResetSettingsPage,"CancelResetSettings","取り消す",()=>{DismissSettingsConfirm();FocusModalControl("ResetKeys");});
    }
    void ResetSettingsPage()
    {
        // The page is read before dismissing. Page 1 resets bindings and camera keys, page 2 the
        // game and title keys, page 3 the volumes.
        int page=settingsPage;DismissSettingsConfirm();
        if(page==0)
        {
            // The window is reset only if a display mode had been stored.
            if(PlayerPrefs.HasKey(StudyPreferences.DisplayKey))Screen.SetResolution(1440,900,FullScreenMode.Windowed);
            foreach(var key in new[]{StudyPreferences.DisplayKey,StudyPreferences.WidthKey,StudyPreferences.HeightKey,StudyPreferences.UiSizeKey,StudyPreferences.DialogueSizeKey,StudyPreferences.QualityKey,StudyPreferences.ShadowsKey,StudyPreferences.FpsKey,StudyPreferences.MotionKey})PlayerPrefs.DeleteKey(key);
            resolutionDraft=null;
        }
        else if(page==1){StudyKeyBindings.Reset();foreach(var key in new[]{StudyPreferences.PanKey,StudyPreferences.ZoomKey,StudyPreferences.InvertKey})PlayerPrefs.DeleteKey(key);}
        else if(page==2)foreach(var key in new[]{StudyPreferences.QuickMonthKey,StudyPreferences.PauseKey,StudyPreferences.ContinueBuildKey,StudyPreferences.KeepRotationKey,StudyPreferences.GridKey,StudyTitleSequence.BackdropKey,StudyTitleSequence.ReducedMotionKey})PlayerPrefs.DeleteKey(key);
        else StudyAudio.ResetVolumes();
        // Saves, reapplies UI scale and graphics, then rebuilds the same page and group.
        PlayerPrefs.Save();ApplyUiScale();ApplyGraphicsSettings();
        ShowSettingsPage(page,keyGroup);keyStatus.text=JournalSettingsTitles[page]+"を初期設定に戻しました。";
    }
    void PreviewDisplaySettings()
    {
        // Does nothing without a draft or while a preview is already pending.
        if(resolutionDraft==null||displayPreview)return;
        // The old size and mode are kept for rollback.
        displayOldWidth=Screen.width;displayOldHeight=Screen.height;displayOldMode=Screen.fullScreenMode;
        displayTargetWidth=resolutionDraft.Value.x;displayTargetHeight=resolutionDraft.Value.y;
        Screen.SetResolution(displayTargetWidth,displayTargetHeight,displayTargetFullscreen?FullScreenMode.FullScreenWindow:FullScreenMode.Windowed);
        // The deadline uses unscaled time, so pausing does not stop it.
        displayPreview=true;displayDeadline=Time.unscaledTime+15f;
        var panel=SettingsConfirm("この表示でよろしいですか？",(displayTargetFullscreen?"全画面":"ウィンドウ")+"　"+displayTargetWidth+"×"+displayTargetHeight+"\n\n確定しなければ、元の表示に戻ります。","KeepDisplay","この表示にする",KeepDisplaySettings,"RevertDisplay","元に戻す",RevertDisplaySettings);
        displayCountdown=Text("DisplayCountdown",panel,"",Vector2.zero,new Vector2(1,0),new Vector2(65,195),new Vector2(-65,225),20,JournalRed,TextAlignmentOptions.Center);
        displayRollback=panel.gameObject.AddComponent<StudyDisplayRollback>();
        // Rollback restores the old mode only while a preview is pending, so it does nothing after
        // keep or revert.
        displayRollback.rollback=()=>{if(!displayPreview)return;displayPreview=false;Screen.SetResolution(displayOldWidth,displayOldHeight,displayOldMode);};
        // Fills the countdown at once instead of leaving it blank.
        TickSettingsDisplay();
    }
    void KeepDisplaySettings()
    {
        if(!displayPreview)return;
        // Display preferences are written only when the user keeps the change.
        displayPreview=false;PlayerPrefs.SetInt(StudyPreferences.DisplayKey,displayTargetFullscreen?1:0);
        PlayerPrefs.SetInt(StudyPreferences.WidthKey,displayTargetWidth);PlayerPrefs.SetInt(StudyPreferences.HeightKey,displayTargetHeight);PlayerPrefs.Save();
        DismissSettingsConfirm();keyStatus.text="表示を "+displayTargetWidth+"×"+displayTargetHeight+" にして保存しました。";FocusModalControl("ApplyDisplay");
    }
    void RevertDisplaySettings()
    {
        if(!displayPreview)return;
        // The draft goes back to the old size, so the rebuilt page selects it.
        displayPreview=false;Screen.SetResolution(displayOldWidth,displayOldHeight,displayOldMode);resolutionDraft=new Vector2Int(displayOldWidth,displayOldHeight);
        // The page is rebuilt only when settings are open on page 0.
        DismissSettingsConfirm();if(settingsOpen&&settingsPage==0){ShowSettingsPage(0);keyStatus.text="元の表示に戻しました。";}
    }
    void TickSettingsDisplay()
    {
        if(!displayPreview)return;
        float left=displayDeadline-Time.unscaledTime;
        // Each call reverts once the deadline has passed; otherwise it shows whole seconds rounded
        // up, so 3.2 s left shows 4.
        if(left<=0){RevertDisplaySettings();return;}
        if(displayCountdown!=null)displayCountdown.text=Mathf.CeilToInt(left)+"秒後に元の表示へ戻ります。";
    }
    void ConfirmResetAll()
    {
        // Only offered on the title screen.
        if(game.Phase!=StudyPhase.Title)return;
        SettingsConfirm("すべてのデータを初期化しますか？","手動・自動のすべての記録と写真、バックアップ、実績、解放した遊び方、設定とキー割り当てを消去します。\n初期化すると元には戻せません。","ExecuteResetAll","すべて初期化する",ExecuteResetAll,"CancelResetAll","取り消す",CancelResetAll);
        // Set after the panel is built, so CloseSettings routes through CancelResetAll.
        resetAllDialog=true;
    }
    void ExecuteResetAll()
    {
        // On failure the panel is cancelled and the error shown; on success the title scene is
        // reloaded.
        try{StudyStorage.ResetAll();}
        catch(Exception e){CancelResetAll();keyStatus.text="初期化できませんでした："+e.Message;return;}
        resetAllDialog=false;SceneManager.LoadScene(StudyEntry.TitleScene);
    }
    void CancelResetAll()
    {
        resetAllDialog=false;DismissSettingsConfirm();FocusModalControl("ResetAll");
    }
    void ShowDemoImport()
    {
        var card=Modal("体験版の引き継ぎ",1040,720);TitlePageHeader(card);demoImportOpen=true;
        Text("DemoImportIntro",card,"体験版で育てた街を、製品版の空いている手動の記録へ取り込みます。体験版の記録はそのまま残ります。",new Vector2(0,1),Vector2.one,new Vector2(34,-125),new Vector2(-34,-75),19,Green,TextAlignmentOptions.TopLeft);
        var list=Scroll("DemoImportList",card,new Vector2(34,123),new Vector2(-34,-140));
        var status=Text("DemoImportStatus",card,"",Vector2.zero,new Vector2(1,0),new Vector2(35,78),new Vector2(-35,114),16,JournalGrey,TextAlignmentOptions.TopLeft);
        // One row per demo record; the import button is disabled and labelled 取り込み済み once that
        // town has been imported.
        var entries=StudyDemo.ImportEntries();
        for(int i=0;i<entries.Count;i++)
        {
            var entry=entries[i];var row=Row(list,"DemoRecord"+i,96,Paper);
            Text("DemoRecordName",row,entry.Title,new Vector2(0,1),Vector2.one,new Vector2(18,-44),new Vector2(-290,-8),22,Green,TextAlignmentOptions.TopLeft).fontStyle=FontStyles.Bold;
            Text("DemoRecordDate",row,entry.Date+"　保存 "+entry.Time.ToString("yyyy/MM/dd HH:mm"),Vector2.zero,new Vector2(1,0),new Vector2(18,10),new Vector2(-290,44),17,JournalGrey,TextAlignmentOptions.TopLeft);
            bool done=StudyDemo.AlreadyImported(entry.save.townId);
            PaperButton(SettingsButton("ImportDemoRecord"+i,row,done?"取り込み済み":"この街を引き継ぐ",new Vector2(1,0),Vector2.one,new Vector2(-270,18),new Vector2(-18,-18),()=>
            {
                // A successful import clears the return targets and loads the new record; failures
                // show the message in red.
                try{var imported=StudyDemo.Import(entry);demoImportOpen=false;titleReturnChoice=null;menuOriginEntry=null;game.RequestLoadRecord(imported);}
                catch(Exception e){status.text="引き継げませんでした："+e.Message;status.color=Red;}
            },false,!done,true));
        }
        // The empty list gets an explanatory line instead of rows.
        if(entries.Count==0)FlowText(list,"NoDemoRecords","取り込める体験版の記録はありません。体験版を遊んだ同じ端末で開いてください。",19);
        PaperButton(SettingsButton("CloseDemoImport",card,"戻る",new Vector2(1,0),new Vector2(1,0),new Vector2(-245,23),new Vector2(-35,70),ReturnFromDemoImport));
        // Focuses the first import button, or the back button when the list is empty.
        FocusModalControl(entries.Count>0?"ImportDemoRecord0":"CloseDemoImport");
    }
    void ReturnFromDemoImport()
    {
        // Returns to the game page with the import button focused.
        demoImportOpen=false;ShowSettingsPage(2);FocusModalControl("DemoImport");
    }
}
}
