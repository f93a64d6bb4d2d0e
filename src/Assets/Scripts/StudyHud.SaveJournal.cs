/*
 * Builds the paper-style save/load journal modal and its record rows, and drives the
 * service-policy and publicity editor. BuildSaveJournal lays out the modal once and stores its
 * widgets in shared fields (saveList, saveImage, saveJournalStats, saveDetails, saveAction,
 * saveManagement and others). CreateJournalRow and CreateEmptyJournal fill saveList, and
 * StyleJournalRow marks the chosen row. On the policy side, OpenPolicyEditor reloads every draft
 * from the current save and then calls RenderServicePolicies, which rebuilds the modal for one
 * page. RememberPolicyScroll and RestorePolicyScroll bracket each rebuild so every page keeps its
 * scroll offset, and ApplyServiceDraft commits the drafts and re-renders.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace DralaRo {
public sealed partial class StudyHud : MonoBehaviour {
    /// <summary>
    /// The writing flag switches the modal between save and load. It changes the wording, shows the
    /// inn-name input instead of the name label, and changes the labels of the tab and action
    /// button. saveBrowserContinue only changes the manual tab's caption.
    /// </summary>
    void BuildSaveJournal(RectTransform c,bool writing){
        PaperModal(c);
        TextMeshProUGUI title=c.Find("ModalTitle").GetComponent<TextMeshProUGUI>();
        title.rectTransform.offsetMin=new Vector2(70,-66);title.rectTransform.offsetMax=new Vector2(-240,-20);title.fontSize=30;
        JournalRule("BookSpine",c,new Vector2(0,1),new Vector2(0,1),new Vector2(44,-64),new Vector2(51,-24),JournalRed);
        JournalText("JournalSubtitle",c,writing?"保存先の頁を選んでください。":"再開する街と保存日時を確認できます。",new Vector2(0,1),Vector2.one,new Vector2(70,-95),new Vector2(-240,-65),17,JournalGrey);
        RectTransform stamp=PaperSheet("JournalStamp",c,new Vector2(1,1),Vector2.one,new Vector2(-192,-86),new Vector2(-44,-26),false);
        Text("SaveLoadLabel",stamp,writing?"セーブ":"ロード",Vector2.zero,Vector2.one,new Vector2(6,6),new Vector2(-6,-6),20,JournalRed,TextAlignmentOptions.Center).fontStyle=FontStyles.Bold;
        saveTabs[0]=SettingsButton("ManualSaves",c,saveBrowserContinue?"最新・手動の記録":"手動の記録 / 10頁",new Vector2(0,1),new Vector2(0,1),new Vector2(44,-151),new Vector2(310,-108),()=>ChangeSaveTab(false),true,true,false);
        saveTabs[1]=SettingsButton("AutomaticSaves",c,"自動の記録",new Vector2(0,1),new Vector2(0,1),new Vector2(322,-151),new Vector2(590,-108),()=>ChangeSaveTab(true),false,!writing,false);
        foreach(Button tab in saveTabs)PaperButton(tab);
        JournalText("ChooseJournal",c,writing?"記録する頁をえらぶ":"もう一度、訪れる街をえらぶ",new Vector2(0,1),new Vector2(0,1),new Vector2(48,-187),new Vector2(590,-157),17,JournalGrey);
        // Scroll returns the list content that carries the VerticalLayoutGroup, so rows added
        // later stack with 14 units between them. Row methods climb to the ScrollRect with
        // GetComponentInParent.
        saveList=Scroll("SaveRecords",c,new Vector2(44,112),new Vector2(-650,-199));saveList.GetComponent<VerticalLayoutGroup>().spacing=14;
        JournalRule("SaveDivider",c,new Vector2(0,0),new Vector2(0,1),new Vector2(615,110),new Vector2(617,-110),new Color(.6f,.53f,.38f,.18f));
        RectTransform snap=PaperSheet("TownSnapshot",c,new Vector2(1,1),Vector2.one,new Vector2(-590,-390),new Vector2(-44,-108),false);
        RectTransform area=Rect("PictureArea",snap,Vector2.zero,Vector2.one,new Vector2(10,30),new Vector2(-10,-10));
        // The postcard sits on the picture area, and the RawImage is its child, so the image draws
        // over the postcard. The RawImage is letterboxed to 16:9 inside the area by the fitter
        // below.
        saveFallback=area.gameObject.AddComponent<StudySavePostcard>();saveFallback.raycastTarget=false;
        saveImage=Rect("SaveImage",area,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero).gameObject.AddComponent<RawImage>();saveImage.raycastTarget=false;
        AspectRatioFitter fit=saveImage.gameObject.AddComponent<AspectRatioFitter>();fit.aspectMode=AspectRatioFitter.AspectMode.FitInParent;fit.aspectRatio=1920f/1080f;
        savePreviewNote=Text("PreviewPlaceholder",snap,"",Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero,16,JournalGrey);
        savePhotoCaption=JournalText("PhotoCaption",snap,"",Vector2.zero,new Vector2(1,0),new Vector2(16,2),new Vector2(-16,28),15,JournalGrey);
        for(int i=0;i<2;i++)JournalRule("PhotoTape"+i,snap,new Vector2(i,1),new Vector2(i,1),new Vector2(i==0?25:-93,-7),new Vector2(i==0?93:-25,6),new Color(.85f,.75f,.49f,.55f));
        saveJournalName=JournalText("JournalInnName",c,"",new Vector2(1,1),Vector2.one,new Vector2(-590,-453),new Vector2(-44,-402),28,Green);
        saveJournalName.fontStyle=FontStyles.Bold;saveJournalName.enableAutoSizing=true;saveJournalName.fontSizeMin=19;saveJournalName.fontSizeMax=28;
        // Exactly one of the name label and the inn-name input is active: the label when loading,
        // the input when saving.
        saveJournalName.gameObject.SetActive(!writing);
        innNameInput=CreateInnNameInput(c);innNameInput.gameObject.SetActive(writing);
        // Labels and icon symbols are parallel arrays read with the same index i, so they must
        // keep the same length as the loop count of 3.
        string[] stat={"営業の記録","手元資金","宿の評判"};int[] icon={9,10,27};
        for(int i=0;i<3;i++){
            // Boxes are 174 wide at a 184 step. For example, i=1 gives left -406 and right -232,
            // which leaves a 10-unit gap between boxes. The last box ends at -48.
            float left=-590+i*184;RectTransform box=Rect("JournalStat"+i,c,new Vector2(1,1),Vector2.one,new Vector2(left,-541),new Vector2(left+174,-469));
            StudyUiIcon mark=Rect("StatIcon",box,new Vector2(0,1),new Vector2(0,1),new Vector2(0,-26),new Vector2(24,-2)).gameObject.AddComponent<StudyUiIcon>();mark.symbol=icon[i];mark.raycastTarget=false;
            JournalText("StatLabel",box,stat[i],new Vector2(0,1),Vector2.one,new Vector2(30,-27),new Vector2(0,0),16,JournalGrey);
            saveJournalStats[i]=JournalText("StatValue"+i,box,"",Vector2.zero,Vector2.one,new Vector2(0,0),new Vector2(0,-28),22,Ink);saveJournalStats[i].fontStyle=FontStyles.Bold;
            saveJournalStats[i].enableAutoSizing=true;saveJournalStats[i].fontSizeMin=17;saveJournalStats[i].fontSizeMax=22;
        }
        JournalRule("DetailsRule",c,new Vector2(1,1),Vector2.one,new Vector2(-590,-557),new Vector2(-44,-556),new Color(.6f,.53f,.38f,.28f));
        saveDetails=Text("SaveDetails",c,"",new Vector2(1,1),Vector2.one,new Vector2(-590,-648),new Vector2(-44,-569),18,JournalGrey,TextAlignmentOptions.TopLeft);
        // Rich text is off, so tag-like characters in save details show literally.
        saveDetails.richText=false;saveDetails.lineSpacing=5;
        saveAction=Button("SaveRecordAction",c,writing?"この頁に記録する　→":"この街の続きへ　→",new Vector2(1,0),new Vector2(1,0),new Vector2(-590,112),new Vector2(-44,170),SaveRecordAction,true,JournalRed);PaperButton(saveAction,false);
        SettingLine(c,"SaveFooterRule",new Vector2(44,96),new Vector2(-44,97),false);
        saveStatus=JournalText("SaveBrowserStatus",c,"",Vector2.zero,new Vector2(1,0),new Vector2(48,66),new Vector2(-48,94),16,JournalGrey);
        Button manage=SettingsButton("ManageSaveRecords",c,"記録の管理　⋯",Vector2.zero,Vector2.zero,new Vector2(44,20),new Vector2(235,60),ToggleSaveManagement,false,true,false);
        PaperButton(manage);
        Button back=SettingsButton("CloseSaveBrowser",c,"戻る",new Vector2(1,0),new Vector2(1,0),new Vector2(-208,20),new Vector2(-44,60),CloseSaveBrowser,false,true,false);PaperButton(back,false);
        // The management sheet takes raycasts, so clicks on its blank paper do not fall through to
        // the buttons under it. It starts hidden and is opened by ToggleSaveManagement.
        saveManagement=PaperSheet("SaveManagement",c,Vector2.zero,Vector2.zero,new Vector2(44,68),new Vector2(595,210),false);
        saveManagement.GetComponent<StudyPaperSurface>().raycastTarget=true;
        JournalText("ManagementTitle",saveManagement,"記録の管理",new Vector2(0,1),Vector2.one,new Vector2(20,-44),new Vector2(-55,-8),20,Green);
        SettingsButton("CloseSaveManagement",saveManagement,"×",new Vector2(1,1),Vector2.one,new Vector2(-48,-44),new Vector2(-10,-8),ToggleSaveManagement,false,true,false);
        // Refreshes the list with true, then closes the panel through the same toggle.
        SettingsButton("ReloadSaveList",saveManagement,"一覧を更新",Vector2.zero,Vector2.zero,new Vector2(20,20),new Vector2(186,74),()=>{RefreshSaveRecords(true);ToggleSaveManagement();},false,true,false);
        saveRecover=SettingsButton("RecoverRecord",saveManagement,"直前の記録を復元",new Vector2(1,0),new Vector2(1,0),new Vector2(-340,20),new Vector2(-20,74),ConfirmRecordRecovery,false,true,false);
        saveManagement.gameObject.SetActive(false);
    }
    /// <summary>
    /// Flips the panel's visibility. On opening, it moves the panel to last sibling so it draws
    /// above the list and footer, and it gives focus to the reload button. On closing, focus
    /// returns to the manage button.
    /// </summary>
    void ToggleSaveManagement(){bool open=!saveManagement.gameObject.activeSelf;saveManagement.gameObject.SetActive(open);if(open)saveManagement.SetAsLastSibling();FocusModalControl(open?"ReloadSaveList":"ManageSaveRecords");}

    /// <summary>
    /// Adds one 130-high row to saveList for an entry. The row's button captures index for
    /// SelectSaveRecord and is appended to saveRows.
    /// </summary>
    void CreateJournalRow(StudySaveEntry entry,int index){
        RectTransform row=Rect("RecordRow"+index,saveList,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero);
        row.gameObject.AddComponent<LayoutElement>().preferredHeight=130;
        Button button=SettingsButton("SaveSlot"+index,row,"",Vector2.zero,Vector2.one,new Vector2(0,0),new Vector2(-5,0),()=>SelectSaveRecord(index),false,true,false);
        // The button's own label is blanked because the row draws its own tag, title and summary.
        PaperButton(button);saveRows.Add(button);button.GetComponentInChildren<TextMeshProUGUI>().text="";
        RectTransform photo=Rect("RecordPhoto",button.transform,new Vector2(0,.5f),new Vector2(0,.5f),new Vector2(14,-40),new Vector2(142,40));
        StudySavePostcard fallback=photo.gameObject.AddComponent<StudySavePostcard>();fallback.raycastTarget=false;
        // A thumbnail is built only for valid entries. It receives the save record, the list
        // viewport and the postcard, and the postcard stays underneath as the fallback picture.
        if(entry.Valid){RawImage image=Rect("Thumbnail",photo,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero).gameObject.AddComponent<RawImage>();image.raycastTarget=false;AspectRatioFitter fit=image.gameObject.AddComponent<AspectRatioFitter>();fit.aspectMode=AspectRatioFitter.AspectMode.FitInParent;fit.aspectRatio=1920f/1080f;StudyJournalThumbnail thumb=image.gameObject.AddComponent<StudyJournalThumbnail>();thumb.record=entry.save;thumb.viewport=saveList.GetComponentInParent<ScrollRect>().viewport;thumb.fallback=fallback;}
        // Automatic entries get the auto tag, slot 0 gets the latest-progress tag, and other slots
        // are zero-padded, so slot 7 reads 第 07 頁.
        string tag=entry.automatic?"自動の記録":entry.slot==0?"最新の進行":"第 "+entry.slot.ToString("00")+" 頁";JournalText("RecordTag",button.transform,tag,new Vector2(0,1),Vector2.one,new Vector2(158,-29),new Vector2(-56,-7),14,JournalRed);
        // Valid entries show the cleaned inn name. Entries that exist or have a backup ask to be
        // checked, and all others read as a blank page.
        JournalText("RecordTitle",button.transform,entry.Valid?StudySaveLibrary.CleanName(entry.save.innName):(entry.exists||entry.backup?"記録を確認":"まだ白紙の一頁"),new Vector2(0,1),Vector2.one,new Vector2(158,-66),new Vector2(-20,-32),22,Ink).fontStyle=FontStyles.Bold;
        // Valid entries get two lines: Date, then Time in yyyy.MM.dd  HH:mm. Otherwise backup is
        // tested before exists, so an entry with both gets the restore-from-backup text.
        TextMeshProUGUI desc=Text("RecordSummary",button.transform,entry.Valid?entry.Date+"\n"+entry.Time.ToString("yyyy.MM.dd  HH:mm"):(entry.backup?"直前の記録から復元できます":(entry.exists?"自動保存・復元をご確認ください":"ここから、新しい記録を。")),Vector2.zero,Vector2.one,new Vector2(158,8),new Vector2(-14,-71),15,JournalGrey,TextAlignmentOptions.TopLeft);
        // No wrapping and ellipsis overflow keep long text on one line inside the fixed-height
        // row.
        desc.richText=false;desc.lineSpacing=2;desc.textWrappingMode=TextWrappingModes.NoWrap;desc.overflowMode=TextOverflowModes.Ellipsis;
        // The seal is created visible; StyleJournalRow later shows it only on the chosen row.
        Text("SelectedSeal",button.transform,"選",new Vector2(1,1),Vector2.one,new Vector2(-46,-29),new Vector2(-12,-5),17,JournalRed,TextAlignmentOptions.Center).fontStyle=FontStyles.Bold;
        button.gameObject.AddComponent<StudyJournalSelection>().scroll=saveList.GetComponentInParent<ScrollRect>();
    }
    /// <summary>
    /// Sets the chosen or unchosen colour set. It then cross-fades the graphic to the normal colour
    /// over zero seconds, so the change shows at once instead of at the next state transition. A
    /// SelectedStripe is optional and is only styled when present.
    /// </summary>
    void StyleJournalRow(Button button,bool chosen){
        ColorBlock colors=button.colors;
        colors.normalColor=chosen?new Color(1,.94f,.78f):new Color(.96f,.95f,.90f);
        colors.highlightedColor=new Color(1,.96f,.84f);colors.selectedColor=new Color(.95f,.86f,.66f);
        colors.pressedColor=new Color(.89f,.83f,.68f);button.colors=colors;button.targetGraphic.CrossFadeColor(colors.normalColor,0,true,true);
        Transform content=ButtonContent(button.transform);content.Find("SelectedSeal").gameObject.SetActive(chosen);
        Transform stripe=content.Find("SelectedStripe");if(stripe!=null){stripe.gameObject.SetActive(chosen);stripe.GetComponent<Image>().color=JournalRed;}
    }
    /// <summary>
    /// Placeholder shown when the list has no entries. It has a 340-high sketch area, and its
    /// message depends on whether the automatic tab is open.
    /// </summary>
    void CreateEmptyJournal(){
        RectTransform row=Rect("EmptyJournal",saveList,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero);
        row.gameObject.AddComponent<LayoutElement>().preferredHeight=340;
        RectTransform emptySketch=Rect("EmptySketch",row,new Vector2(.5f,1),new Vector2(.5f,1),new Vector2(-170,-210),new Vector2(170,-20));
        StudySavePostcard sketch=emptySketch.gameObject.AddComponent<StudySavePostcard>();sketch.raycastTarget=false;
        TextMeshProUGUI label=Text("NoAutoRecords",row,saveBrowserAutos?"自動の記録は、まだありません。\n開業時と月末に、この日誌へ。":"まだ記録がありません。\nあなたの温泉街の、最初の一頁を。",Vector2.zero,Vector2.one,new Vector2(10,15),new Vector2(-10,-235),22,Green,TextAlignmentOptions.Top);
        label.lineSpacing=8;
    }
    // ---------- Service policies ---------------------------------------------------
    void RememberPolicyScroll(){
        // Nothing is recorded unless the policy modal is open, servicePage indexes
        // policyScrollOffsets, and the scroll exists and is active.
        if(!servicePolicyOpen||servicePage<0||servicePage>=policyScrollOffsets.Length||policyScroll==null||!policyScroll.gameObject.activeInHierarchy)return;
        policyScroll.StopMovement();
        // Stops inertia, then stores y clamped to the scrollable range. With content 1200 high and
        // viewport 500, the range is 0..700; content shorter than the viewport clamps to 0.
        policyScrollOffsets[servicePage]=Mathf.Clamp(policyScroll.content.anchoredPosition.y,0,Mathf.Max(0,policyScroll.content.rect.height-policyScroll.viewport.rect.height));
    }
    void RestorePolicyScroll(){
        // Canvases and the content layout are rebuilt first so content height reflects the rows
        // just built. A stale height would clamp the saved offset wrongly.
        Canvas.ForceUpdateCanvases();LayoutRebuilder.ForceRebuildLayoutImmediate(policyScroll.content);Canvas.ForceUpdateCanvases();
        // Stopping movement first means leftover velocity cannot carry the list off the restored
        // position.
        policyScroll.StopMovement();
        Vector2 position=policyScroll.content.anchoredPosition;
        position.y=Mathf.Clamp(policyScrollOffsets[servicePage],0,Mathf.Max(0,policyScroll.content.rect.height-policyScroll.viewport.rect.height));
        // The clamped value is written back, so later saves start from a reachable offset.
        policyScroll.content.anchoredPosition=position;policyScrollOffsets[servicePage]=position.y;
    }
    /// <summary>
    /// A negative page opens the simple page; any other value is clamped to 0..3. Page 4,
    /// publicity, is opened only by OpenPublicity.
    /// </summary>
    public void OpenServicePolicies(int page=-1){OpenPolicyEditor(page<0?SimplePolicyPage:Mathf.Clamp(page,0,3));}
    public void OpenPublicity(){
        OpenPolicyEditor(4);
        // Runs after OpenPolicyEditor has reloaded campaignDraft, so it sees the current tie-up.
        game.ConsiderIdolStory(campaignDraft.tieUp);
    }
    void OpenPolicyEditor(int page){
        // Clearing offsets and the scroll reference makes a new session start at the top. It also
        // stops RenderServicePolicies from recording from a scroll left over from an earlier
        // modal.
        Array.Clear(policyScrollOffsets,0,policyScrollOffsets.Length);policyScroll=null;
        // Detailed drafts come from the StudySave returned by ApplyToCopy, not from game.Save
        // itself. simplePolicyDraft keeps the saved mode.
        StudySave previewed=SimpleServicePolicyRules.ApplyToCopy(game.Save);simplePolicyDraft=game.Save.servicePolicyMode;
        serviceDraft=ServicePolicyRules.Current(previewed);policyMealDraft=previewed.meal;policyAmenityDraft=previewed.amenities;
        campaignDraft=CampaignRules.Current(game.Save);
        // When there is no campaign object but advertising is set, the draft becomes an online
        // campaign whose budget is read from the table by level. For example, level 2 gives
        // 320000.
        if(game.Save.campaign==null&&game.Save.advertising>0){campaignDraft.media=CampaignMedia.Online;campaignDraft.budget=new long[]{0,120000,320000,650000}[game.Save.advertising];campaignDraft.target=game.Save.guestTarget;}
        RenderServicePolicies(page);
    }
    void RenderServicePolicies(int page){
        // The current page's offset is remembered before the modal is rebuilt. The simple page
        // goes to its own renderer, and other pages clamp servicePage to 0..4, with 4 meaning
        // publicity.
        RememberPolicyScroll();policyScroll=null;if(page==SimplePolicyPage){RenderSimplePolicies();return;}servicePage=Mathf.Clamp(page,0,4);bool publicity=servicePage==4;RectTransform panel=Modal(publicity?"広報・タイアップ":"経営方針",1240,820);
        servicePolicyOpen=true;policyResultsOpen=false;
        if(publicity)Text("PublicitySubtitle",panel,"広告出稿と、期間限定の企画を設定します。",new Vector2(0,1),Vector2.one,new Vector2(32,-126),new Vector2(-32,-85),21,Green);
        // Tabs are skipped on the publicity page. index is copied so each closure keeps its own
        // page. Tabs step 300 wide, so tab 1 spans 326..611.
        for(int i=0;!publicity&&i<ServicePages.Length;i++){int index=i;Button tab=Button("ServiceTab"+i,panel,ServicePages[i],new Vector2(0,1),new Vector2(0,1),new Vector2(26+i*300,-129),new Vector2(311+i*300,-82),()=>RenderServicePolicies(index));SetButtonSelected(tab,index==page);}
        if(!publicity)Button("SimplePolicyBack",panel,"かんたん設定へ",new Vector2(1,1),Vector2.one,new Vector2(-276,-65),new Vector2(-26,-23),()=>RenderServicePolicies(SimplePolicyPage));
        RectTransform scroll=Scroll("ServicePolicyList",panel,new Vector2(30,116),new Vector2(-30,-150));
        // The new ScrollRect becomes the target of the Remember and Restore calls.
        policyScroll=scroll.GetComponentInParent<ScrollRect>();
        if(page==0)ServicePricePage(scroll);
        if(page==1)ServiceHospitalityPage(scroll);
        if(page==2)ServiceGuestPage(scroll);
        if(page==3)ServiceFacilitiesPage(scroll);
        if(page==4)ServiceCampaignPage(scroll);
        // The status text picks the first matching case: publicity, simple mode active, detailed
        // rules inactive, a non-standard assessment style, or the plain apply hint.
        policyStatus=Text("PolicyStatus",panel,publicity?"変更は「適用」で保存します。":
            (SimpleServicePolicyRules.Active(game.Save)?"詳細の適用で手動へ。審査基準は「"+SimpleServicePolicyRules.Name(SimpleServicePolicyRules.AssessmentStyle(game.Save))+"」を維持します。":
            (!ServicePolicyRules.Active(game.Save)?"旧記録は無変更なら維持。内容を変えると、部屋ごとの予約・受入条件による営業へ移行します。":
            (SimpleServicePolicyRules.AssessmentStyle(game.Save)!=ServicePolicyMode.Standard?"審査基準：「"+SimpleServicePolicyRules.Name(SimpleServicePolicyRules.AssessmentStyle(game.Save))+"」。変更は「適用」で保存します。":"変更は「適用」で保存します。"))),
            Vector2.zero,new Vector2(1,0),new Vector2(32,78),new Vector2(-32,110),16,Muted,TextAlignmentOptions.MidlineLeft);
        Button("CloseServicePolicy",panel,"戻る",Vector2.zero,Vector2.zero,new Vector2(30,23),new Vector2(217,68),()=>{servicePolicyOpen=false;CloseModal();});
        // The flag argument is game.Last!=null, and the handler shows last month's results for
        // this page.
        Button("PolicyLastResult",panel,"前月の実績",Vector2.zero,Vector2.zero,new Vector2(234,23),new Vector2(452,68),()=>ShowPolicyResults(game.Last,publicity),game.Last!=null);
        // The apply flag is false while the game is locked, or on page 4 when
        // AdministrationRules.Available fails. In that second case the status line below states
        // the reason in red.
        Button("ApplyServicePolicy",panel,publicity?"広報を適用":(SimpleServicePolicyRules.Active(game.Save)?"手動設定として適用":"経営方針を適用"),new Vector2(1,0),new Vector2(1,0),new Vector2(-348,23),new Vector2(-28,68),ApplyServiceDraft,!game.Locked&&(page!=4||AdministrationRules.Available(game.Save)),Vermilion);
        if(page==4&&!AdministrationRules.Available(game.Save)){policyStatus.text="広告・企画の適用には、玄関につながる事務室が必要です。";policyStatus.color=Red;}
        // Restore runs after the page content is built, so the height it clamps against is that of
        // the new rows.
        RestorePolicyScroll();PatchTutorialPolicy();
    }
    /// <summary>
    /// The simple page is delegated. The campaign or service setter reports failure through its out
    /// message, shown in red, and the drafts stay as they are for correction.
    /// </summary>
    void ApplyServiceDraft(){
        if(servicePage==SimplePolicyPage){ApplySimplePolicyDraft();return;}
        bool ok=servicePage==4?game.SetCampaignPlan(campaignDraft,out string message):game.SetServicePolicy(serviceDraft,out message,policyMealDraft,policyAmenityDraft);
        if(!ok){policyStatus.text=message;policyStatus.color=Red;return;}
        // A tutorial policy return ends here before any draft is reloaded.
        if(servicePage!=4&&ReturnFromTutorialPolicy())return;
        if(servicePage==4)campaignDraft=CampaignRules.Current(game.Save);
        else{simplePolicyDraft=ServicePolicyMode.Manual;serviceDraft=ServicePolicyRules.Current(game.Save);policyMealDraft=game.Save.meal;policyAmenityDraft=game.Save.amenities;}
        // After success, drafts are reloaded from the save and the detailed mode becomes Manual in
        // the draft. The page is re-rendered keeping its scroll, and only then is the success text
        // set, because rendering replaces policyStatus.
        RenderServicePolicies(servicePage);policyStatus.text="保存しました。次の営業から適用します。";policyStatus.color=Green;
    }
    /// <summary>
    /// Section header rows are 42 high, or 72 when a note is shown beneath the title.
    /// </summary>
    void PolicySection(RectTransform content,string label,string note=null){
        RectTransform row=Row(content,"PolicySection",note==null?42:72,Color.clear);
        TextMeshProUGUI title=Text("PolicySectionTitle",row,label,new Vector2(0,1),Vector2.one,new Vector2(4,-35),new Vector2(-4,0),23,Green);
        ReceptionHeading(title);
        if(note!=null)Text("PolicySectionNote",row,note,Vector2.zero,new Vector2(1,0),new Vector2(4,0),new Vector2(-4,32),15,Muted,TextAlignmentOptions.TopLeft);
    }
}}
