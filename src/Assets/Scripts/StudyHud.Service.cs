/*
 * Builds the editing pages of the service policy and campaign modal, and shows last month's policy
 * and publicity results. Each page method reads the shared drafts (serviceDraft, campaignDraft,
 * policyMealDraft, policyAmenityDraft) and lays out rows with PolicyChoice, PolicyToggle and
 * PolicyAmount. Every button in those rows writes a clamped value into a draft and then calls
 * PolicyEdited, which marks the draft as manual and redraws the current page. The results modal
 * remembers which policy page it was opened from and returns there when closed. During the
 * tutorial, the policy close button is relabelled and rewired so that it leads to the tutorial
 * results.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo {
public sealed partial class StudyHud : MonoBehaviour {
    /// <summary>
    /// PolicyChoice uses the position in this array as the enum value: ServiceGuestPage selects
    /// (int)p.partyTarget and casts the picked index back, so the order must follow PartyTarget.
    /// </summary>
    static readonly string[] PartyTargetNames={"こだわらない","ひとり旅","カップル","家族","団体","長期滞在","友人同士"};
    /// <summary>
    /// The positions here must follow ServicePurposeTarget, because the picked index is cast
    /// straight to that enum.
    /// </summary>
    static readonly string[] PurposeTargetNames={"こだわらない","温泉","料理","遊び","静けさ","街歩き","お得さ","仕事"};
    /// <summary>
    /// ServiceCampaignPage casts the picked position to GuestTarget, so the order must match that
    /// enum.
    /// </summary>
    static readonly string[] GuestTargetNames={"全員","若い世代","大人","シニア"};
    // ---------- Service policy editors (draft only; ApplyServiceDraft saves) ----------
    void PolicyEdited(){MarkManualPolicyDraft();RenderServicePolicies(servicePage);}
    void PolicyChoice(RectTransform content,string name,string label,string[] options,int current,Action<int> pick){
        // Options wrap four to a line, and the line count is a ceiling division: 7 options give
        // (7+3)/4 = 2 lines and a row height of 50 + 2*50 = 150.
        int rows=(options.Length+3)/4;RectTransform row=Row(content,name,50+rows*50);
        Text("Label",row,label,new Vector2(0,1),Vector2.one,new Vector2(12,-40),new Vector2(-12,-6),19,Ink);
        // Each lambda captures index rather than the shared loop variable i, so each button picks
        // its own option. For option 5, x is (5%4)/4 = .25 and top is -46 - 50 = -96, which places
        // it in the second column of the second line.
        for(int i=0;i<options.Length;i++){int index=i;float x=(i%4)/4f;float top=-46-(i/4)*50;
            // Buttons are disabled while game.Locked. pick runs before PolicyEdited, so the redraw
            // already sees the new value.
            Button choice=Button(name+i,row,options[i],new Vector2(x,1),new Vector2(x+.25f,1),new Vector2(8,top-44),new Vector2(-4,top),()=>{pick(index);PolicyEdited();},!game.Locked);
            SetButtonSelected(choice,i==current);}
    }
    /// <summary>
    /// The two-option choice stands in for a bool: index 1 means true.
    /// </summary>
    void PolicyToggle(RectTransform content,string name,string label,bool current,Action<bool> pick)=>PolicyChoice(content,name,label,new[]{"なし","あり"},current?1:0,v=>pick(v==1));
    /// <summary>
    /// The buttons pass value-step and value+step unclamped, so each caller's set lambda must do
    /// its own clamping. When enabled is false, the row stays visible but the label and value are
    /// greyed and both buttons are disabled.
    /// </summary>
    void PolicyAmount(RectTransform content,string name,string label,int value,int step,string unit,Action<int> set,bool enabled=true){
        RectTransform row=Row(content,name,64);
        Text("Label",row,label,Vector2.zero,new Vector2(.5f,1),new Vector2(12,6),new Vector2(-6,-6),19,enabled?Ink:Muted,TextAlignmentOptions.MidlineLeft);
        Button(name+"Minus",row,"－",new Vector2(.5f,0),new Vector2(.5f,1),new Vector2(0,10),new Vector2(56,-10),()=>{set(value-step);PolicyEdited();},!game.Locked&&enabled);
        // The "#,0" format groups thousands, so 12500 with unit 円 shows as 12,500円.
        Text("Value",row,value.ToString("#,0")+unit,new Vector2(.5f,0),new Vector2(1,1),new Vector2(62,6),new Vector2(-72,-6),20,enabled?Green:Muted,TextAlignmentOptions.Center).fontStyle=FontStyles.Bold;
        Button(name+"Plus",row,"＋",new Vector2(1,0),Vector2.one,new Vector2(-66,10),new Vector2(-10,-10),()=>{set(value+step);PolicyEdited();},!game.Locked&&enabled);
    }
    /// <summary>
    /// True when the save holds at least one building of this kind.
    /// </summary>
    bool HasPolicyRoom(BuildingKind kind)=>game.Save.buildings.Any(b=>b.kind==kind);
    void ServicePricePage(RectTransform page){
        // Every room rate set on this page is clamped to the range lo..hi taken from
        // ServicePolicyRules.
        ServicePolicySettings p=serviceDraft;int lo=ServicePolicyRules.MinimumRate,hi=ServicePolicyRules.MaximumRate;
        PolicySection(page,"客室料金","1人1泊・食事別。同じ部屋の種類にまとめて適用します。");
        PolicyAmount(page,"RoomRate",StudyRules.Def(BuildingKind.Room).name,p.roomRate,500,"円",v=>p.roomRate=Mathf.Clamp(v,lo,hi));
        (BuildingKind kind,Func<int> get,Action<int> set)[] rates={
            (BuildingKind.Suite,()=>p.suiteRate,v=>p.suiteRate=v),(BuildingKind.Lodge,()=>p.lodgeRate,v=>p.lodgeRate=v),
            (BuildingKind.DetachedRoom,()=>p.detachedRate,v=>p.detachedRate=v),(BuildingKind.DetachedBathRoom,()=>p.detachedBathRate,v=>p.detachedBathRate=v),
            (BuildingKind.FamilyRoom,()=>p.familyRate,v=>p.familyRate=v),(BuildingKind.SingleRoom,()=>p.singleRate,v=>p.singleRate=v),
            (BuildingKind.JapaneseWesternRoom,()=>p.japaneseWesternRate,v=>p.japaneseWesternRate=v),(BuildingKind.OpenAirBathRoom,()=>p.openAirBathRate,v=>p.openAirBathRate=v)};
        // A room type is hidden only when no such building exists and its rate is still 0. A
        // non-zero rate stays editable even after the building is gone.
        foreach(var r in rates){var rate=r;if(!HasPolicyRoom(rate.kind)&&rate.get()==0)continue;
            // A rate of 0 is displayed as the base room rate, so the first press steps from that
            // value. For example, with roomRate 8000 and suiteRate 0, the row shows 8,000 and plus
            // sets suiteRate to 8,500.
            int shown=rate.get()==0?p.roomRate:rate.get();
            PolicyAmount(page,"Rate"+(int)rate.kind,StudyRules.Def(rate.kind).name,shown,500,"円",v=>rate.set(Mathf.Clamp(v,lo,hi)));}
        PolicySection(page,"食事","食事の提供と料金、料理の質を選びます。");
        PolicyToggle(page,"Breakfast","朝食",p.breakfastEnabled,v=>p.breakfastEnabled=v);
        // The price row is disabled while breakfast is off, but the stored price is kept.
        PolicyAmount(page,"BreakfastPrice","朝食の料金",p.breakfastPrice,100,"円",v=>p.breakfastPrice=Mathf.Clamp(v,0,20000),p.breakfastEnabled);
        PolicyToggle(page,"Dinner","夕食",p.dinnerEnabled,v=>p.dinnerEnabled=v);
        PolicyAmount(page,"DinnerPrice","夕食の料金",p.dinnerPrice,100,"円",v=>p.dinnerPrice=Mathf.Clamp(v,0,20000),p.dinnerEnabled);
        // The meal quality lives in policyMealDraft, not in the settings draft. It is clamped to
        // 0..2 only for display, and the picked index is stored as is.
        PolicyChoice(page,"MealQuality","料理の質",new[]{"簡素","標準","上質"},Mathf.Clamp(policyMealDraft,0,2),v=>policyMealDraft=v);
    }
    void ServiceHospitalityPage(RectTransform page){
        ServicePolicySettings p=serviceDraft;
        PolicySection(page,"接客","人手の仕事量と満足度が変わります。");
        // The option order must match ServiceStyle, because the enum is cast to the selected index
        // and back.
        PolicyChoice(page,"ServiceStyle","接客の方針",new[]{"セルフ中心","標準の接客","手厚い接客"},(int)p.service,v=>p.service=(ServiceStyle)v);
        PolicySection(page,"アメニティ・備品");
        PolicyChoice(page,"Amenities","アメニティ",new[]{"客室に用意","希望者に用意","有料で貸出"},(int)p.amenities,v=>p.amenities=(AmenityPolicy)v);
        // The rental price can be edited only while amenities are set to Paid.
        PolicyAmount(page,"AmenityRentalPrice","貸出料金",p.amenityRentalPrice,100,"円",v=>p.amenityRentalPrice=Mathf.Clamp(v,0,10000),p.amenities==AmenityPolicy.Paid);
        PolicyChoice(page,"AmenityQuality","備品の質",new[]{"簡素","標準","上質"},Mathf.Clamp(policyAmenityDraft,0,2),v=>policyAmenityDraft=v);
        PolicySection(page,"喫煙");
        PolicyChoice(page,"Smoking","喫煙のルール",new[]{"館内禁煙","喫煙所のみ","喫煙できる客室"},(int)p.smoking,v=>p.smoking=(SmokingPolicy)v);
        // The percentage moves in steps of 10 within 0..100 and can be edited only under the
        // SmokingRooms rule.
        PolicyAmount(page,"SmokingRoomPercent","喫煙できる客室の割合",p.smokingRoomPercent,10,"%",v=>p.smokingRoomPercent=Mathf.Clamp(v,0,100),p.smoking==SmokingPolicy.SmokingRooms);
        PolicySection(page,"チェックイン・アウト");
        PolicyAmount(page,"CheckIn","チェックイン",p.checkInHour,1,"時",v=>p.checkInHour=Mathf.Clamp(v,12,20));
        // The upper bound on check-out depends on the current check-in, as min(12, checkIn-2). A
        // check-in at 13 caps check-out at 11. Since check-in is at least 12, the bound never
        // falls below 10, so the range 6.. stays non-empty.
        PolicyAmount(page,"CheckOut","チェックアウト",p.checkOutHour,1,"時",v=>p.checkOutHour=Mathf.Clamp(v,6,Math.Min(12,p.checkInHour-2)));
        PolicyToggle(page,"PaidExtension","有料の延長",p.paidExtension,v=>p.paidExtension=v);
        PolicyAmount(page,"ExtensionPrice","延長料金 / 時間",p.extensionHourlyPrice,100,"円",v=>p.extensionHourlyPrice=Mathf.Clamp(v,0,10000),p.paidExtension);
        // Extension hours are limited to 0..4, and both extension rows are disabled while paid
        // extension is off.
        PolicyAmount(page,"ExtensionHours","延長できる時間",p.extensionMaxHours,1,"時間",v=>p.extensionMaxHours=Mathf.Clamp(v,0,4),p.paidExtension);
    }
    void ServiceGuestPage(RectTransform page){
        ServicePolicySettings p=serviceDraft;
        PolicySection(page,"受入条件","断ったお客さんは、その月の宿泊に加わりません。");
        PolicyToggle(page,"AcceptChildren","子ども連れ",p.acceptChildren,v=>p.acceptChildren=v);
        PolicyToggle(page,"AcceptGroups","団体",p.acceptGroups,v=>p.acceptGroups=v);
        PolicyToggle(page,"AcceptPets","ペット同伴",p.acceptPets,v=>p.acceptPets=v);
        PolicyAmount(page,"PetFee","ペット料金",p.petFee,500,"円",v=>p.petFee=Mathf.Clamp(v,0,20000),p.acceptPets);
        PolicySection(page,"客層","予約で優先する旅の形と目的を選びます。");
        // Both choices take their option lists from the static arrays above, so their order
        // decides the enum values that get stored.
        PolicyChoice(page,"PartyTarget","旅の形",PartyTargetNames,(int)p.partyTarget,v=>p.partyTarget=(PartyTarget)v);
        PolicyChoice(page,"PurposeTarget","旅の目的",PurposeTargetNames,(int)p.purposeTarget,v=>p.purposeTarget=(ServicePurposeTarget)v);
    }
    void ServiceFacilitiesPage(RectTransform page){
        ServicePolicySettings p=serviceDraft;
        PolicySection(page,"貸切風呂");
        // Option positions map to PrivateBathPolicy, and the price row below is enabled only for
        // Paid.
        PolicyChoice(page,"PrivateBath","貸切風呂の利用",new[]{"無料","有料","休止"},(int)p.privateBath,v=>p.privateBath=(PrivateBathPolicy)v);
        PolicyAmount(page,"PrivateBathPrice","貸切風呂の料金",p.privateBathPrice,100,"円",v=>p.privateBathPrice=Mathf.Clamp(v,0,20000),p.privateBath==PrivateBathPolicy.Paid);
        PolicySection(page,"日帰り入浴");
        PolicyToggle(page,"DayBath","日帰り入浴",p.dayBathEnabled,v=>p.dayBathEnabled=v);
        PolicyAmount(page,"DayBathPrice","日帰り入浴の料金",p.dayBathPrice,100,"円",v=>p.dayBathPrice=Mathf.Clamp(v,0,10000),p.dayBathEnabled);
        // The daily limit moves one person at a time within 0..50.
        PolicyAmount(page,"DayBathLimit","1日の受入上限",p.dayBathDailyLimit,1,"人",v=>p.dayBathDailyLimit=Mathf.Clamp(v,0,50),p.dayBathEnabled);
        PolicySection(page,"送迎・駐車場");
        PolicyToggle(page,"Shuttle","駅からの送迎",p.shuttleEnabled,v=>p.shuttleEnabled=v);
        // The label shows the fixed daily cost of the scheduled shuttle, formatted with
        // StudyRules.Money.
        PolicyToggle(page,"ScheduledShuttle","定時便（1日 "+StudyRules.Money(ServicePolicyRules.ScheduledShuttleDailyCost)+"）",p.scheduledShuttle,v=>p.scheduledShuttle=v);
        PolicyAmount(page,"ShuttlePrice","送迎の料金",p.shuttlePrice,100,"円",v=>p.shuttlePrice=Mathf.Clamp(v,0,10000),p.shuttleEnabled);
        PolicyToggle(page,"Parking","駐車場",p.parkingEnabled,v=>p.parkingEnabled=v);
        PolicyAmount(page,"ParkingPrice","駐車料金",p.parkingPrice,100,"円",v=>p.parkingPrice=Mathf.Clamp(v,0,10000),p.parkingEnabled);
    }
    void ServiceCampaignPage(RectTransform page){
        CampaignPlan c=campaignDraft;
        // Changing the media, budget or tie-up restarts the plan from the current month, but only
        // when no campaign is currently active. Purpose, target, scale and months leave the start
        // month alone.
        void Starting(){if(!CampaignRules.Active(game.Save))c.startMonth=game.Save.month;}
        PolicySection(page,"広告","媒体と月額予算を選びます。予算は毎月の費用になります。");
        PolicyChoice(page,"CampaignMedia","広告媒体",CampaignRules.MediaNames,(int)c.media,v=>{c.media=(CampaignMedia)v;Starting();});
        // IndexOf returns -1 when the stored budget is not one of the listed amounts, so no budget
        // button shows as selected.
        int budget=Array.IndexOf(CampaignRules.Budgets,c.budget);
        // A budget of 0 is labelled as none; any other amount is shown as money.
        PolicyChoice(page,"CampaignBudget","月額予算",CampaignRules.Budgets.Select(v=>v==0?"なし":StudyRules.Money(v)).ToArray(),budget,v=>{c.budget=CampaignRules.Budgets[v];Starting();});
        PolicyChoice(page,"CampaignPurpose","訴求する魅力",CampaignRules.PurposeNames,(int)c.purpose,v=>c.purpose=(CampaignPurpose)v);
        PolicyChoice(page,"CampaignTarget","届けたい客層",GuestTargetNames,(int)c.target,v=>c.target=(GuestTarget)v);
        PolicySection(page,"タイアップ・企画","期間限定の企画。契約費と制作費がかかります。");
        PolicyChoice(page,"CampaignTieUp","企画",CampaignRules.TieUpNames,(int)c.tieUp,v=>{c.tieUp=(CampaignTieUp)v;Starting();});
        // Scale and months are stored from 1 and shown from index 0. months 3 selects the third
        // option, and an out-of-range 5 is clamped so it also selects the third.
        PolicyChoice(page,"CampaignScale","規模",CampaignRules.ScaleNames,Mathf.Clamp(c.scale-1,0,2),v=>c.scale=v+1);
        PolicyChoice(page,"CampaignMonths","期間",new[]{"1か月","2か月","3か月"},Mathf.Clamp(c.months-1,0,2),v=>c.months=v+1);
        // The contract estimate is computed from the plan after CampaignRules.Normalize has
        // applied the save's month limit, and it appears only when a tie-up is chosen.
        if(c.tieUp!=CampaignTieUp.None)FlowText(page,"CampaignContract","契約費の目安 "+StudyRules.Money(CampaignRules.ContractCost(game.Save,CampaignRules.Normalize(c,StudyRules.MonthLimit(game.Save)))),17);
    }
    // ---------- Last month's policy results ----------
    void ShowPolicyResults(MonthReport r,bool publicity){
        // A null report opens nothing.
        if(r==null)return;
        // Keeps the page that was open if the results came from the policy modal, or -1 otherwise,
        // so that closing can go back to it.
        int back=servicePolicyOpen?servicePage:-1;
        RectTransform panel=Modal(StudyRules.Date(r.month)+(publicity?"　広報の実績":"　経営方針の実績"),1100,780);
        policyResultsOpen=true;policyResultsReturnPage=back;
        RectTransform list=Scroll("PolicyResults",panel,new Vector2(30,100),new Vector2(-30,-85));
        if(publicity){
            CampaignReport c=r.campaign;
            // The ?.Valid != true test covers a null campaign record as well as an invalid one.
            if(c?.Valid!=true)FlowText(list,"NoCampaignResult","この月の広告・企画の記録はありません。",19);
            else{
                PolicySection(list,c.title??"広告・企画");
                FlowText(list,"CampaignDemand",$"見込みの予約 {c.baselineDemand:#,0} → {c.expectedDemand:#,0}人泊（増加 {c.estimatedDemandIncrease:#,0}）\n実際の宿泊 {c.actualNights:#,0}人泊 ／ 日帰り {c.dayVisitors:#,0}人",18);
                FlowText(list,"CampaignMoney","広告費 "+StudyRules.Money(c.AdvertisingCost)+" ／ 企画費 "+StudyRules.Money(c.ExtraCost)+"\n企画の売上 "+StudyRules.Money(c.Revenue),18);
                // The participation line appears only when the event actually had participants.
                if(c.participants>0)FlowText(list,"CampaignEvent",$"参加 {c.participants:#,0} / {c.capacity:#,0}人（希望 {c.requestedParticipants:#,0}人）",18);
                if(!string.IsNullOrEmpty(c.diagnosis))FlowText(list,"CampaignDiagnosis",c.diagnosis,18);
            }
        }else{
            ServicePolicyReport p=r.servicePolicy;
            // Without a valid report, a single line states that the month ran on the previous
            // settings.
            if(p?.Valid!=true)FlowText(list,"NoPolicyResult","この月は、これまでの料金・料理・備品で営業しました。",19);
            else{
                PolicySection(list,"予約と受入");
                FlowText(list,"PolicyBookings",$"予約の希望 {p.requestedPersonNights:#,0}人泊 → 宿泊 {p.personNights:#,0}人泊\n受け入れ {p.acceptedParties:#,0}組 ／ お断り {p.rejectedParties:#,0}組（{p.rejectedPeople:#,0}人）\n"+
                    $"お断りの内訳：満室 {p.rejectedCapacity} ／ 料金 {p.rejectedPrice} ／ 子ども {p.rejectedChildren} ／ 団体 {p.rejectedGroups} ／ ペット {p.rejectedPets} ／ 喫煙 {p.rejectedSmoking}",18);
                FlowText(list,"PolicyParties",$"ひとり {p.soloParties} ／ カップル {p.coupleParties} ／ 家族 {p.familyParties} ／ 団体 {p.groupParties} ／ 長期 {p.longStayParties} ／ 友人 {p.friendParties}組",17);
                PolicySection(list,"付帯サービス");
                FlowText(list,"PolicyServices",$"朝食 {p.breakfastMeals:#,0}食 ／ 夕食 {p.dinnerMeals:#,0}食（提供できず 朝{p.unservedBreakfasts}・夕{p.unservedDinners}）\n"+
                    "付帯売上 "+StudyRules.Money(p.Revenue)+" ／ 追加費用 "+StudyRules.Money(p.ExtraCost)+" ／ 食材 "+StudyRules.Money(p.mealFoodCost)+"\n"+
                    $"満足度への影響 {(p.satisfactionDelta>=0?"+":"")}{p.satisfactionDelta}",18);
                if(!string.IsNullOrEmpty(p.diagnosis))FlowText(list,"PolicyDiagnosis",p.diagnosis,18);
                // Each note gets its own smaller text block after the diagnosis.
                foreach(string note in p.notes)FlowText(list,"PolicyNote",note,16);
            }
        }
        // The button label and its behaviour both depend on back: return to the policy page, or
        // close.
        Button("ClosePolicyResults",panel,back>=0?"方針へ戻る":"閉じる",new Vector2(.5f,0),new Vector2(.5f,0),new Vector2(-180,26),new Vector2(180,78),ClosePolicyResults);
    }
    void ClosePolicyResults(){
        // The return page is reset before it is used, so a later results modal opened from
        // elsewhere closes normally. A value of 0 or more redraws that policy page instead of
        // closing the modal.
        policyResultsOpen=false;int back=policyResultsReturnPage;policyResultsReturnPage=-1;
        if(back>=0)RenderServicePolicies(back);else CloseModal();
    }
    // ---------- Tutorial: reviewing the policy after the first month ----------
    void PatchTutorialPolicy(){
        // Acts only during the tutorial policy lesson, while the tutorial is active, the status
        // text exists and a modal is open.
        if(!tutorialPolicyLesson||!TutorialRules.Active(game.Save)||policyStatus==null||!ModalOpen)return;
        // On the simple page, the hint depends on whether the simple draft is still Manual. Any
        // other page gets the general apply hint.
        if(servicePage==SimplePolicyPage)
            policyStatus.text=simplePolicyDraft==ServicePolicyMode.Manual?"琴音\u3000上の三つから選ぶと「この方針でおまかせ」を押せます。":
                "琴音\u3000よければ「この方針でおまかせ」で保存しましょう。";
        else policyStatus.text="琴音\u3000変えたい項目を選び、「経営方針を適用」で保存します。";
        policyStatus.color=Green;
        // The close button is found by its object name; if it is missing, the label and handler
        // stay as they were.
        Button back=modal.GetComponentsInChildren<Button>().FirstOrDefault(b=>b.name=="CloseServicePolicy");
        if(back==null)return;
        back.GetComponentInChildren<TextMeshProUGUI>().text="帳簿へ戻る";
        // RemoveAllListeners drops the normal close handler, so the button only ends the lesson.
        // If no tutorial result can be shown, it falls back to closing the modal.
        back.onClick.RemoveAllListeners();back.onClick.AddListener(()=>{servicePolicyOpen=false;if(!ReturnFromTutorialPolicy())CloseModal();});
    }
    bool ReturnFromTutorialPolicy(){
        // The lesson flag is cleared before any other check, so this path runs at most once per
        // lesson.
        if(!tutorialPolicyLesson)return false;
        tutorialPolicyLesson=false;
        MonthReport report=TutorialRules.Result(game.Save);
        // Returns true only when the tutorial is still active and a result report exists, after
        // showing it.
        if(!TutorialRules.Active(game.Save)||report==null)return false;
        ShowTutorialResults(report);
        return true;
    }
}}
