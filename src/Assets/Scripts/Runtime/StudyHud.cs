/*
 * Builds the paper-styled settings journal and the simple service-policy picker, and writes the
 * special-facility lines of the monthly report. BuildSettingsJournal creates the category tabs,
 * page heading, shortcut strip, scroll list and footer buttons, and stores them in fields that
 * RefreshSettingsJournal, RefreshSettingsShortcuts and JumpToSettings later read, so it must run
 * before any of those. The policy picker keeps its choice in simplePolicyDraft and the detailed
 * drafts until the player applies it, so browsing tiles leaves the saved mode unchanged.
 * SpecialFacilityLedger picks which facility lines to print from the report page index.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using TMPro;

namespace DralaRo
{
public sealed partial class StudyHud : MonoBehaviour
{
    void BuildSettingsJournal(RectTransform c)
    {
        // SettingsJournalDialog must already have created a child named ModalTitle under c,
        // because the next line looks it up by name and restyles it.
        SettingsJournalDialog(c);
        var title=c.Find("ModalTitle").GetComponent<TextMeshProUGUI>();
        title.rectTransform.offsetMin=new Vector2(70,-66);title.rectTransform.offsetMax=new Vector2(-44,-20);
        title.fontSize=30;
        JournalRule("SettingsSpine",c,new Vector2(0,1),new Vector2(0,1),new Vector2(44,-64),new Vector2(51,-24),JournalRed);
        JournalText("SettingsSubtitle",c,"左の分類から変更する項目を選べます。",new Vector2(0,1),Vector2.one,new Vector2(70,-95),new Vector2(-240,-65),17,JournalGrey);
        string[] labels={"画面","操作","ゲーム","音"},notes={"表示サイズ・画質","キー・カメラ","営業・建設・演出","BGM・効果音"};
        for(int i=0;i<4;i++)
        {
            // index is a per-iteration copy so each tab's click lambda keeps its own page. Tabs
            // are 88 high on a 104 step, leaving a 16 gap: i=0 spans -204..-116 and i=3 spans
            // -516..-428.
            int index=i;float top=-116-i*104;
            // The second tab is named KeySettings instead of SettingsTab1. Clicking the tab of the
            // page already shown does nothing, so the page is not rebuilt.
            var tab=SettingsButton(i==1?"KeySettings":"SettingsTab"+i,c,"",new Vector2(0,1),new Vector2(0,1),new Vector2(44,top-88),new Vector2(285,top),()=>{if(settingsPage!=index)ShowSettingsPage(index);},settingsPage==i,true);
            // settingsTabs needs at least four slots; each tab is kept so its selected look can be
            // changed later.
            settingsTabs[i]=tab;PaperButton(tab,true);
            var glyph=Rect("CategoryGlyph",tab.transform,new Vector2(0,.5f),new Vector2(0,.5f),new Vector2(15,-21),new Vector2(57,21)).gameObject.AddComponent<StudySettingsGlyph>();
            // The glyph ignores raycasts so clicks over it still reach the tab button.
            glyph.kind=i;glyph.raycastTarget=false;
            JournalText("CategoryName",tab.transform,labels[i],new Vector2(0,1),Vector2.one,new Vector2(72,-45),new Vector2(-15,-9),24,Green).fontStyle=FontStyles.Bold;
            JournalText("CategoryNote",tab.transform,notes[i],Vector2.zero,Vector2.one,new Vector2(72,12),new Vector2(-8,-49),14,JournalGrey);
        }
        JournalRule("SettingsGutter",c,new Vector2(0,0),new Vector2(0,1),new Vector2(312,183),new Vector2(314,-116),new Color(.6f,.53f,.38f,.18f));
        settingsJournalHeading=JournalText("SettingsPageHeading",c,"",new Vector2(0,1),Vector2.one,new Vector2(350,-148),new Vector2(-44,-110),26,Green);
        settingsJournalHeading.fontStyle=FontStyles.Bold;
        settingsJournalHint=JournalText("SettingsPageHint",c,"",new Vector2(0,1),Vector2.one,new Vector2(350,-180),new Vector2(-44,-150),17,JournalGrey);
        // The hint stays hidden, but RefreshSettingsJournal still writes its text. The shortcut
        // strip below takes over roughly the same band.
        settingsJournalHint.gameObject.SetActive(false);
        settingsShortcuts=Rect("SettingsShortcuts",c,new Vector2(0,1),Vector2.one,new Vector2(350,-193),new Vector2(-44,-155));
        settingsList=Scroll("SettingsList",c,new Vector2(335,183),new Vector2(-44,-208));
        // Scroll returns the list's content, so the ScrollRect is found on a parent to restyle its
        // scrollbar.
        var scrollRect=settingsList.GetComponentInParent<ScrollRect>();
        var scroll=scrollRect.verticalScrollbar.GetComponent<Image>();scroll.sprite=null;scroll.color=new Color(.28f,.35f,.29f,.10f);
        scrollRect.verticalScrollbar.handleRect.GetComponent<Image>().color=new Color(.37f,.47f,.38f,.6f);
        SettingLine(c,"FooterRule",new Vector2(44,168),new Vector2(-44,169));
        JournalText("SettingsNoteLabel",c,"項目の説明",Vector2.zero,Vector2.zero,new Vector2(48,130),new Vector2(225,158),16,JournalRed);
        keyStatus=Text("KeyStatus",c,"",Vector2.zero,new Vector2(1,0),new Vector2(48,78),new Vector2(-48,132),18,JournalGrey);
        keyStatus.lineSpacing=3;
        settingsReset=SettingsButton("ResetKeys",c,"この分類を初期設定へ",Vector2.zero,Vector2.zero,new Vector2(44,22),new Vector2(322,68),()=>ConfirmResetSettings(),false);
        var close=Button("CloseTitleSettings",c,"戻る",new Vector2(1,0),new Vector2(1,0),new Vector2(-230,22),new Vector2(-44,68),CloseSettings,true,JournalRed);
        PaperButton(close,false);
        // The swap button sits in exactly the same rectangle as the reset button and starts
        // hidden.
        keySwap=SettingsButton("SwapKeys",c,"割り当てを交換",Vector2.zero,Vector2.zero,new Vector2(44,22),new Vector2(322,68),()=>ConfirmKeySwap(),true);
        keySwap.gameObject.SetActive(false);
        // Cancelling a capture ends it with a message shown to the player; the button starts
        // hidden.
        keyCancel=SettingsButton("CancelKeyCapture",c,"入力を取り消す",new Vector2(.5f,0),new Vector2(.5f,0),new Vector2(-132,22),new Vector2(132,68),()=>EndKeyCapture("変更を取り消しました。"),false);
        keyCancel.gameObject.SetActive(false);
    }
    void RefreshSettingsJournal()
    {
        // settingsPage indexes both title arrays directly, so it must stay within their bounds.
        if(settingsJournalHeading!=null)settingsJournalHeading.text=JournalSettingsTitles[settingsPage];
        if(settingsJournalHint!=null)settingsJournalHint.text=JournalSettingsHints[settingsPage];
    }
    void RefreshSettingsShortcuts()
    {
        Clear(settingsShortcuts);
        // Page 3 gets one target, page 0 three, page 1 two, and any other page the three game
        // targets. Each target must match a list child named "Heading"+target for the jump to
        // work.
        string[] targets=settingsPage==3?new[]{"音量"}:settingsPage==0?new[]{"ディスプレイ","文字・UI","描画品質"}:
            settingsPage==1?new[]{"キー割り当て","カメラ操作"}:new[]{"営業中の動作","建設操作","タイトルの演出"};
        // labels runs parallel to targets and must have the same length; the third game label
        // changes wording when StudyDemo.Enabled is true.
        string[] labels=settingsPage==3?new[]{"音量へ"}:settingsPage==0?new[]{"表示方式へ","文字サイズへ","画質・動きへ"}:
            settingsPage==1?new[]{"キー割り当てへ","カメラ感度へ"}:new[]{"営業へ","建設へ",StudyDemo.Enabled?"タイトルへ":"タイトル・引き継ぎへ"};
        for(int i=0;i<targets.Length;i++)
        {
            string target=targets[i];
            // Anchors split the strip into thirds: i=0 covers 0..1/3 and i=2 covers 2/3..1, so
            // pages with fewer targets leave thirds empty. The -10 right offset leaves a gap
            // between buttons.
            SettingsButton("SettingsJump"+i,settingsShortcuts,labels[i],new Vector2(i/3f,0),new Vector2((i+1)/3f,1),new Vector2(0,0),new Vector2(-10,0),()=>JumpToSettings(target),false);
        }
    }
    void JumpToSettings(string heading)
    {
        // Any key capture in progress ends silently (null message) before the list moves.
        EndKeyCapture(null);
        // An unknown heading returns quietly, leaving the scroll position and status unchanged.
        var d=settingsList.Find("Heading"+heading) as RectTransform;if(d==null)return;
        // StopMovement drops leftover inertia, which would otherwise move the list away from the
        // position set below.
        var scroll=settingsList.GetComponentInParent<ScrollRect>();scroll.StopMovement();
        // Layout is rebuilt first so the heading's bounds reflect the current contents.
        Canvas.ForceUpdateCanvases();LayoutRebuilder.ForceRebuildLayoutImmediate(settingsList);
        var bounds=RectTransformUtility.CalculateRelativeRectTransformBounds(scroll.viewport,d);
        // Raising content by the gap between viewport top and heading top aligns the two: with
        // viewport yMax 0 and the heading top at -300, p.y grows by 300.
        var p=scroll.content.anchoredPosition;p.y+=scroll.viewport.rect.yMax-bounds.max.y;
        // The range is 0 to content height minus viewport height. For content 1000 and viewport
        // 600 the maximum is 400; content shorter than the viewport pins at 0.
        p.y=Mathf.Clamp(p.y,0,Mathf.Max(0,scroll.content.rect.height-scroll.viewport.rect.height));
        scroll.content.anchoredPosition=p;
        if(keyStatus!=null)keyStatus.text=heading+"の項目へ移動しました。各項目にカーソルを合わせると説明を読めます。";
    }
    void StyleSettingsJournalChoice(Button button,bool chosen)
    {
        var colors=button.colors;
        colors.normalColor=chosen?new Color(1f,.94f,.78f):new Color(.94f,.94f,.88f);
        colors.highlightedColor=new Color(1f,.96f,.84f);colors.selectedColor=new Color(.94f,.86f,.68f);
        colors.pressedColor=new Color(.87f,.8f,.65f);colors.disabledColor=new Color(.89f,.89f,.84f,.55f);
        colors.fadeDuration=.08f;button.colors=colors;
        button.GetComponentInChildren<TextMeshProUGUI>().color=chosen?JournalRed:Green;
        // The zero-duration cross-fade applies the new normal or disabled color at once instead of
        // waiting for the button's next state change.
        button.targetGraphic.CrossFadeColor(button.interactable?colors.normalColor:colors.disabledColor,0,true,true);
        var content=ButtonContent(button.transform);
        var stripe=content.Find("SelectedStripe");
        // The stripe and the CategoryName text are optional children, so buttons without them are
        // still styled.
        if(stripe!=null){stripe.gameObject.SetActive(chosen);stripe.GetComponent<Image>().color=JournalRed;}
        var name=content.Find("CategoryName")?.GetComponent<TextMeshProUGUI>();
        if(name!=null)name.color=chosen?JournalRed:Green;
    }
    void MarkManualPolicyDraft()
    {
        // Only service pages below 4 mark the draft as Manual; edits on higher pages leave the
        // chosen mode as it was.
        if(servicePage<4)simplePolicyDraft=ServicePolicyMode.Manual;
    }
    void SelectSimplePolicy(ServicePolicyMode mode)
    {
        simplePolicyDraft=mode;
        // The plan's settings and qualities are copied into the detailed drafts, so the detailed
        // pages and the apply step see the same values as the chosen tile.
        var plan=SimpleServicePolicyRules.Build(game.Save,mode);
        serviceDraft=plan.settings;policyMealDraft=plan.mealQuality;policyAmenityDraft=plan.amenityQuality;
        RenderServicePolicies(SimplePolicyPage);
    }
    void ApplySimplePolicyDraft()
    {
        string error;
        // On failure the error shows in red and the editor stays where it is.
        if(!game.SetSimpleServicePolicy(simplePolicyDraft,out error))
        {policyStatus.text=error;policyStatus.color=Red;return;}
        // When the tutorial policy flow takes over, the editor is not reopened.
        if(ReturnFromTutorialPolicy())return;
        OpenPolicyEditor(SimplePolicyPage);policyStatus.text="保存しました。設備・人員・物価に合わせて毎月調整します。";policyStatus.color=Green;
    }
    void RenderSimplePolicies()
    {
        // servicePage and servicePolicyOpen are set before any tile is built, so the draft-marking
        // and apply logic see the simple page.
        var content=Modal("経営方針",1240,820);servicePage=SimplePolicyPage;servicePolicyOpen=true;
        Text("SimplePolicyIntro",content,"宿の方向性を選ぶだけ。料金・食事・接客・備品をおまかせ。",new Vector2(0,1),Vector2.one,new Vector2(32,-125),new Vector2(-32,-78),21,Green);
        string[] summaries={"料金を抑えた気軽な滞在。","料金とおもてなしの両立。","料理と接客を大切にした滞在。"};
        for(int i=0;i<3;i++)
        {
            // Tiles map to enum values 1, 2 and 3. Each builds its own plan so the tile can show
            // that mode's meals, style and room rate.
            var mode=(ServicePolicyMode)(i+1);var plan=SimpleServicePolicyRules.Build(game.Save,mode);
            // Tiles start at x 30, 429 and 828 with width 382, so the last ends at 1210 inside the
            // 1240-wide modal.
            bool chosen=simplePolicyDraft==mode;float left=30+i*399;
            var tile=Button("SimplePolicy"+(i+1),content,"",new Vector2(0,1),new Vector2(0,1),new Vector2(left,-394),new Vector2(left+382,-136),()=>SelectSimplePolicy(mode),!game.Locked);
            Text("SimplePolicyTitle"+(i+1),tile.transform,SimpleServicePolicyRules.Name(mode),new Vector2(0,1),Vector2.one,new Vector2(18,-63),new Vector2(-18,-18),26,Green).fontStyle=FontStyles.Bold;
            Text("SimplePolicyDescription"+(i+1),tile.transform,summaries[i]+"\n"+SimpleMealLabel(plan.settings)+" ／ "+
                SimpleStyleLabel(plan.settings.service),new Vector2(0,1),Vector2.one,new Vector2(18,-134),new Vector2(-18,-73),18,Ink);
            Text("SimplePolicyRate"+(i+1),tile.transform,"一般客室  "+plan.settings.roomRate.ToString("#,0")+"円",Vector2.zero,new Vector2(1,0),
                new Vector2(18,66),new Vector2(-18,102),22,Green).fontStyle=FontStyles.Bold;
            Text("SimplePolicyRateUnit"+(i+1),tile.transform,"1人1泊・食事別",Vector2.zero,new Vector2(1,0),new Vector2(18,41),new Vector2(-18,65),14,Muted);
            // The drafted mode wins over the saved one, so a tile that is both drafted and applied
            // shows the drafted mark.
            Text("SimplePolicySelection"+(i+1),tile.transform,chosen?"✓  選択中":game.Save.servicePolicyMode==mode?"適用中":"選んで比較",
                Vector2.zero,new Vector2(1,0),new Vector2(18,10),new Vector2(-18,38),17,Green);
            SetButtonSelected(tile,chosen);
        }
        string current=SimpleServicePolicyRules.Name(game.Save.servicePolicyMode);
        Text("SimplePolicyCurrent",content,"現在の方針："+current,new Vector2(0,1),Vector2.one,new Vector2(32,-441),new Vector2(-32,-409),20,Green).fontStyle=FontStyles.Bold;
        var preview=FlatPaper("SimplePolicyPreviewPaper",content,Vector2.zero,Vector2.one,new Vector2(30,151),new Vector2(-30,-453),Light);
        var summary=Text("SimplePolicySummary",preview,"",Vector2.zero,Vector2.one,new Vector2(16,14),new Vector2(-16,-12),18,Ink);
        summary.lineSpacing=2;
        // A Manual draft previews the live save. Any other mode previews a policy copy of the save
        // whose mode is set to the draft and then passed through ApplyToCopy.
        var selected=simplePolicyDraft==ServicePolicyMode.Manual?game.Save:SimpleServicePolicyRules.ApplyToCopy(SimplePolicyDraftSave());
        var selectedPolicy=simplePolicyDraft==ServicePolicyMode.Manual?ServicePolicyRules.Current(game.Save):
            ServicePolicyRules.Current(selected);
        string meal=SimpleMealLabel(selectedPolicy);
        string difference=simplePolicyDraft==ServicePolicyMode.Manual?
            "3つの方針を選ぶか、詳細設定で個別に変更できます。":
            string.Join("\n",SimpleServicePolicyRules.Build(game.Save,simplePolicyDraft).notes.Take(2));
        summary.text=SimpleServicePolicyRules.Name(simplePolicyDraft)+"\n"+
            meal+" ／ "+SimpleStyleLabel(selectedPolicy.service)+"\n"+difference;
        Text("SimplePolicyScope",content,"喫煙・受入条件・交通などのルールは維持。広報は別で設定します。",
            Vector2.zero,new Vector2(1,0),new Vector2(32,115),new Vector2(-32,143),16,Muted);
        policyStatus=Text("PolicyStatus",content,simplePolicyDraft==ServicePolicyMode.Manual?
            "方針を選び、「この方針でおまかせ」で保存します。":"選択中の内容です。適用するまで現在の営業は変わりません。",
            Vector2.zero,new Vector2(1,0),new Vector2(32,78),new Vector2(-32,110),16,Muted);
        Button("CloseServicePolicy",content,"戻る",Vector2.zero,Vector2.zero,new Vector2(30,23),new Vector2(217,68),CloseModal);
        Button("SimplePolicyDetails",content,"詳細設定",Vector2.zero,Vector2.zero,new Vector2(234,23),new Vector2(452,68),()=>RenderServicePolicies(0));
        Button("PolicyLastResult",content,"前月の実績",Vector2.zero,Vector2.zero,new Vector2(469,23),new Vector2(687,68),
            ()=>ShowPolicyResults(game.Last,false),game.Last!=null);
        // Applying is enabled only when the game is unlocked and a preset, not Manual, is drafted.
        Button("ApplyServicePolicy",content,"この方針でおまかせ",new Vector2(1,0),new Vector2(1,0),new Vector2(-348,23),
            new Vector2(-28,68),ApplyServiceDraft,!game.Locked&&simplePolicyDraft!=ServicePolicyMode.Manual,Vermilion);
        // The tutorial patch runs last, after every control it may adjust exists.
        PatchTutorialPolicy();
    }
    /// <summary>
    /// Order is both meals, breakfast only, dinner only, then none; e.g. breakfast on and dinner
    /// off gives the breakfast-only label.
    /// </summary>
    static string SimpleMealLabel(ServicePolicySettings p)=>p.breakfastEnabled&&p.dinnerEnabled?"朝食・夕食":p.breakfastEnabled?"朝食のみ":p.dinnerEnabled?"夕食のみ":"素泊まり";
    /// <summary>
    /// Any style other than Attentive or Self gets the standard label.
    /// </summary>
    static string SimpleStyleLabel(ServiceStyle s)=>s==ServiceStyle.Attentive?"手厚い接客":s==ServiceStyle.Self?"セルフ中心":"標準の接客";
    StudySave SimplePolicyDraftSave()
    {
        // The draft mode is set on the policy copy returned by ServicePolicyCopy, which feeds the
        // preview.
        var save=game.Save.ServicePolicyCopy();save.servicePolicyMode=simplePolicyDraft;return save;
    }
    void SpecialFacilityLedger(RectTransform content,MonthReport r,int page)
    {
        // Reports without valid special-facility data, including a null record, and page 3 get no
        // section.
        var x=r.specialFacilities;if(x?.Valid!=true||page==3)return;
        FlowText(content,"SpecialFacilityHeading","特別設備の営業記録",20);
        // Page 0 covers the booking center and robot cleaning, page 1 covers reserve usage, and
        // any other page falls through to the reserve cash summary.
        if(page==0)
        {
            // A centerId of 0 or less prints the single not-running line instead of the booking
            // figures.
            FlowText(content,"DirectBookingOutcome",x.centerId>0?$"直販 {x.directParties}組 ／ 対象の宿泊売上 {StudyRules.Money(x.directLodging)}\n"+
                $"送客手数料 {StudyRules.Money(x.bookingBefore)} → {StudyRules.Money(r.finance.booking)}（差額 {StudyRules.Money(x.bookingSaved)}）\n"+
                $"予約問い合わせは {x.demandBeforeDirect}人泊から {x.directDemandLost}人泊減少。"+
                "手数料の差額は費用へ反映済みです。":"予約センター：未稼働",16);
            // Robot work prints with at most one decimal, e.g. 3.25 prints as 3.3 and 4.0 as 4.
            FlowText(content,"RobotCleaningOutcome",$"床清掃の代行 {x.robotWork:0.#}仕事 ／ 稼働原価 {StudyRules.Money(x.robotCost)}\n"+
                "清掃の人手仕事量から代行分を差し引き済み。固定維持費は別途計上。",16);
            return;
        }
        if(page==1)
        {
            FlowText(content,"ReserveConsumption","備蓄の使用原価："+
                $"食材 {StudyRules.Money(x.foodUsed)} ／ 燃料 {StudyRules.Money(x.fuelUsed)}\n"+
                $"当月価格との差：食材 {SignedSpecial(x.foodSavings)} ／ 燃料 {SignedSpecial(x.fuelSavings)}\n正の差は費用軽減、"+
                "負の差は割高な在庫。経費明細へ反映済みです。",16);
            // The loss line appears only for a positive loss.
            if(x.stockLoss>0)FlowText(content,"ReserveLoss","在庫の損失・返品差損 "+StudyRules.Money(x.stockLoss)+
                "。費用へ計上し、現金支出とは区別しています。",16);
            return;
        }
        FlowText(content,"ReserveCashOutcome","備蓄資産："+
            $"月初 {StudyRules.Money(x.opening.Value)} → 月末 {StudyRules.Money(x.closing.Value)}\n"+
            $"今月の買い置き {StudyRules.Money(x.foodPurchase+x.fuelPurchase)} ／ 使用原価 {StudyRules.Money(x.foodUsed+x.fuelUsed)}\n"+
            $"返品 {StudyRules.Money(x.returnedStock)} ／ 損失 {StudyRules.Money(x.stockLoss)}\n"+
            "買い置きは資金から支払い、使った月に費用計上します。在庫増減を下の資金表で調整しています。",16);
    }
    /// <summary>
    /// The sign is added in front of the money text of the absolute value: 1500 gives "＋" plus
    /// Money(1500), -300 gives "−" plus Money(300), and 0 gets no sign.
    /// </summary>
    static string SignedSpecial(long v)=>(v>0?"＋":v<0?"−":"")+StudyRules.Money(Math.Abs(v));
}
}
