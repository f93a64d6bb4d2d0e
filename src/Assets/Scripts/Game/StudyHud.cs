/*
 * Builds three modal screens: the month-end ledger shown after a month is settled, the
 * guest-feedback list reached from it, and the recruitment-terms editor. The ledger reads a
 * MonthReport, the save's history and the competition review. It fills a money page on the left
 * half and a town page on the right, then wires buttons that open the settlement breakdown, guest
 * comments, competition, policy campaign, or continue to the next month. The guest screen rebuilds
 * the ledger through ShowResults with the same report. The recruitment screen edits the
 * recruitmentDraft copy; its input, step buttons and option pickers write into that draft and call
 * RefreshRecruitment, and only the apply button starts the task that commits it.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo {
public sealed partial class StudyHud:MonoBehaviour{
    /// <summary>
    /// Every block is placed by anchor pairs and pixel offsets inside the modal, so moving one
    /// block usually means adjusting the offsets of its neighbours as well.
    /// </summary>
    void ShowReceptionResults(MonthReport r) {
        RectTransform modal=Modal("月末帳簿",1180,816);
        // The generic title and divider are hidden because the ledger draws its own cover band,
        // month badge and headline in their place.
        modal.Find("ModalTitle").gameObject.SetActive(false);
        modal.Find("Divider").gameObject.SetActive(false);
        PaperModal(modal);
        Rect("MonthBook",modal,Vector2.zero,Vector2.one,new Vector2(10,9),new Vector2(-10,-9));
        MountainBand("LedgerCover",modal,new Vector2(0,1),Vector2.one,new Vector2(10,-125),new Vector2(-10,-8));
        // Maps the calendar month to a kanji numeral by indexing with the month minus one; for
        // example a calendar month of 3 picks "三" and the badge reads "三\n月". A value outside
        // 1..12 would index outside the array.
        string month=new[]{"一","二","三","四","五","六","七","八","九","十","十一","十二"}[StudyRules.CalendarMonth(r.month)-1];
        PaperMonthBadge(modal,month+"\n月",new Vector2(42,-116),new Vector2(126,-32));
        Text("MonthEyebrow",modal,game.Save.innName,new Vector2(0,1),Vector2.one,new Vector2(149,-36),new Vector2(-180,-16),14,TravelGold,TextAlignmentOptions.TopLeft).lineSpacing=0;
        var headline=Text("MonthTitle",modal,StudyRules.Date(r.month)+"　月末帳簿",new Vector2(0,1),Vector2.one,new Vector2(148,-83),new Vector2(-165,-42),33,TravelCream,TextAlignmentOptions.TopLeft);
        ReceptionHeading(headline);
        Text("ResultKind",modal,"月次決算",new Vector2(1,1),Vector2.one,new Vector2(-180,-82),new Vector2(-42,-54),17,TravelCream,TextAlignmentOptions.TopRight);

        RectTransform money=Rect("MoneyPage",modal,Vector2.zero,new Vector2(.5f,1),new Vector2(52,132),new Vector2(-30,-144));
        RectTransform town=Rect("TownPage",modal,new Vector2(.5f,0),Vector2.one,new Vector2(30,132),new Vector2(-42,-144));
        var profitCaption=Text("ProfitCaption",money,"今月の税引後利益",new Vector2(0,1),Vector2.one,new Vector2(0,-29),new Vector2(0,0),21,Green,TextAlignmentOptions.TopLeft);
        ReceptionHeading(profitCaption);
        // Zero or positive profit gets an explicit "+" and is coloured green; a negative profit
        // gets no prefix here and is coloured red.
        var profit=Text("Profit",money,(r.profit>=0?"+":"")+StudyRules.Money(r.profit),new Vector2(0,1),Vector2.one,new Vector2(-2,-100),new Vector2(0,-34),52,r.profit>=0?Green:Red,TextAlignmentOptions.TopLeft);
        ReceptionHeading(profit);
        // Wrapping is disabled and auto-sizing is limited to 34–52, so a long amount shrinks its
        // font instead of breaking onto a second line.
        profit.textWrappingMode=TextWrappingModes.NoWrap;
        profit.enableAutoSizing=true;
        profit.fontSizeMin=34;
        profit.fontSizeMax=52;
        DrawProfitHistory(money,r);

        // Takes the latest history entry that is strictly earlier than this report, so gaps are
        // tolerated: with history months 3, 5 and 7 and r.month 7, month 5 is chosen. The result
        // is null when no earlier entry exists, and that null also changes the occupancy subtitle
        // below.
        var previous=game.Save.history.Where(v=>v.month<r.month).OrderBy(v=>v.month).LastOrDefault();
        // Example: profit 120000 against a previous 150000 gives -30000, so no "+" is prepended.
        string comparison=previous==null?"開業して初めての月締めです":"前月比 "+(r.profit-previous.profit>=0?"+":"")+StudyRules.Money(r.profit-previous.profit);
        Text("ProfitComparison",money,comparison,new Vector2(0,1),Vector2.one,new Vector2(0,-159),new Vector2(-255,-131),15,Muted,TextAlignmentOptions.TopLeft).lineSpacing=0;

        // Receipt rows sit at fixed depths of 182, 226, 270 and 316 on the money page; the extra
        // true argument marks the last row as the total.
        ReceiptEntry(money,"Sales","売上",r.Sales,182);
        ReceiptEntry(money,"Support","固定費支援",r.support,226);
        ReceiptEntry(money,"Expenses","費用・税金",r.Expenses,270);
        ReceiptEntry(money,"ProfitTotal","差引利益",r.profit,316,true);

        // This is the operating change only; investments remain in the itemized detail.
        Text("CashChangeCaption",money,"営業による手元資金の増減",new Vector2(0,1),Vector2.one,new Vector2(0,-408),new Vector2(0,-382),16,Muted,TextAlignmentOptions.TopLeft).lineSpacing=0;
        // Sign and colour both come from SettlementCashChange, not from profit, so a profitable
        // month can still show red cash here.
        var cash=Text("CashChange",money,(r.SettlementCashChange>=0?"+":"")+StudyRules.Money(r.SettlementCashChange),new Vector2(0,1),Vector2.one,new Vector2(0,-447),new Vector2(0,-412),28,r.SettlementCashChange>=0?Green:Red,TextAlignmentOptions.TopLeft);
        cash.fontStyle=FontStyles.Bold;cash.lineSpacing=0;cash.textWrappingMode=TextWrappingModes.NoWrap;
        cash.enableAutoSizing=true;cash.fontSizeMin=20;cash.fontSizeMax=28;
        Text("CashNote",money,"利益には現金支出を伴わない減価償却も含みます。\n建設費を含む詳細は「収支の内訳」へ。",
            new Vector2(0,1),Vector2.one,new Vector2(0,-514),new Vector2(0,-465),15,Muted,TextAlignmentOptions.TopLeft).lineSpacing=0;

        // Lead with the monthly report from the front desk.
        var review=InnCompetition.Review(game.Save,r);
        // True only when the following month (r.month+1) is a multiple of InnCompetition.Period
        // and the review is official and ends exactly at that month. For example, if Period were
        // 6, r.month 5 would qualify provided review.endMonth is 6.
        bool reportDay=(r.month+1)%InnCompetition.Period==0&&review.official&&review.endMonth==r.month+1;
        var outcomeTitle=Text("OutcomeTitle",town,reportDay?InnCompetition.ReviewName(review):"帳場からの報告",
            new Vector2(0,1),Vector2.one,new Vector2(0,-28),new Vector2(0,0),20,Green,TextAlignmentOptions.Top);
        ReceptionHeading(outcomeTitle);
        var reports=BusinessReports.Monthly(r);
        // Row i is shifted down by 79 pixels per index; the portrait and its text line use the
        // same shift so they stay aligned.
        for(int i=0;i<reports.Length;i++){
            var report=reports[i];
            SetReportPortrait(ReportPortrait(town,new Vector2(0,1),new Vector2(0,-113-i*79),74),report.speaker,report.expression);
            var line=Text("MonthlyReport"+i,town,report.speaker+"："+report.text,new Vector2(0,1),Vector2.one,
                new Vector2(80,-117-i*79),new Vector2(0,-35-i*79),18,Ink,TextAlignmentOptions.TopLeft);
            line.lineSpacing=0;
            line.enableAutoSizing=true;
            line.fontSizeMin=16;
            line.fontSizeMax=18;
        }
        var monthlyPerformance=Rect("MonthPerformance",town,new Vector2(0,1),Vector2.one,new Vector2(0,-306),new Vector2(0,-208));
        // The performance strip is split into three equal thirds by anchors alone, with zero
        // offsets.
        var guests=Rect("GuestMetric",monthlyPerformance,Vector2.zero,new Vector2(1f/3f,1),Vector2.zero,Vector2.zero);
        var occupancy=Rect("OccupancyMetric",monthlyPerformance,new Vector2(1f/3f,0),new Vector2(2f/3f,1),Vector2.zero,Vector2.zero);
        var reputation=Rect("ReputationMetric",monthlyPerformance,new Vector2(2f/3f,0),Vector2.one,Vector2.zero,Vector2.zero);
        // When r.town is null the town visit count falls back to 0.
        ResultChange(guests,"Guests","宿泊",r.nights.ToString("#,0")+" 人泊","街の延べ利用 "+(r.town?.totalVisits??0).ToString("#,0")+" 回",0);
        ResultChange(occupancy,"Occupancy","客室稼働",r.occupancy+"%",previous==null?"定員に対する人泊の割合":$"前月 {previous.occupancy}%",0);
        // Satisfaction is only meaningful when guests stayed, so a month with zero nights shows a
        // no-rating note instead.
        ResultChange(reputation,"Reputation","宿の評判",r.reputation+" / 100",r.nights>0?"宿泊満足 "+r.satisfaction+" / 100":"今月は宿泊の評価なし",0);

        var noteSheet=PaperSheet("NextMonthNote",town,new Vector2(0,1),Vector2.one,new Vector2(-2,-538),new Vector2(2,-328));
        // Caption priority runs as follows: survival status while survival mode is active,
        // otherwise the competition rank on a report day, otherwise a generic tip. The colour is
        // green only on a report day.
        var nextCaption=Text("NextCaption",noteSheet,SurvivalRules.Active(game.Save)?SurvivalRules.Status(game.Save):reportDay?"審査結果："+LeagueRank(review,review.Player):"次のひと工夫",
            new Vector2(0,1),Vector2.one,new Vector2(16,-36),new Vector2(-16,-10),19,reportDay?Green:Vermilion);
        nextCaption.fontStyle=FontStyles.Bold;
        // The road notice applies only to the report for the month just settled, whose number is
        // one below the save's current month. It also requires valid transport data that the
        // report shows as not yet unlocked, and RoadTransportRules.CanBuild must now allow
        // building.
        bool roadOpened=r.month==game.Save.month-1&&r.town?.transport?.Valid==true&&
            !r.town.transport.unlocked&&RoadTransportRules.CanBuild(game.Save);
        var noteScroll=Scroll("NextNoteScroll",noteSheet,new Vector2(16,49),new Vector2(-14,-48));
        if(roadOpened){
            FlowText(noteScroll,"RoadOpened","入口道の舗装が完了しました。来月から、入口につないだ車道でバス停や駐車場へ車を迎えられます。",18);
        }
        var diagnosis=Row(noteScroll,"Diagnosis",160,Color.clear);
        // This is the larger monthly diagnosis and may grow with multiple causes/effects.
        string survivalText=SurvivalRules.Active(game.Save)
            ? $"今月 {r.survival.Player.rank}位 / {r.survival.before}軒　{r.survival.Player.Total}点\n"+
              (r.survival.grace?"準備期間：脱落なし":$"生存ライン {r.survival.cutoff}点 / 残存 {r.survival.remaining}軒")+"\n\n"
            : "";
        // When survival mode is active, its rank and cutoff lines are prepended to the operating
        // diagnosis.
        var diagnosisText=Text("DiagnosisText",diagnosis,survivalText+OperatingDiagnosisText(r),Vector2.zero,Vector2.one,
            new Vector2(0,3),new Vector2(-5,-3),17,Ink,TextAlignmentOptions.TopLeft);
        diagnosisText.lineSpacing=0;
        // The canvas is updated first so noteScroll's width is current before measuring. The text
        // is measured at a width of at least 300 and the row is kept at least 130 tall. For
        // example, a scroll width of 500 measures at 490, and a 200-tall text gives a height of
        // 212.
        Canvas.ForceUpdateCanvases();
        diagnosis.GetComponent<LayoutElement>().preferredHeight=
            Mathf.Max(130,diagnosisText.GetPreferredValues(diagnosisText.text,Mathf.Max(300,noteScroll.rect.width-10),float.PositiveInfinity).y+12);

        PaperButton(Button("ResultLedger",modal,"収支の内訳",Vector2.zero,Vector2.zero,new Vector2(42,29),new Vector2(200,84),ShowMonthlySettlement));
        PaperButton(Button("ResultGuests",modal,"お客さんの声",Vector2.zero,Vector2.zero,new Vector2(212,29),new Vector2(376,84),()=>ShowReceptionGuestDetails(r)));
        // The label shows the standings in survival mode. On a report day it shows the final
        // result when the review ends at StudyRules.LastMonth, otherwise the round number
        // endMonth/Period. On other days it shows the plain fair name, and the button turns gold
        // only on report days.
        PaperButton(Button("ResultCompetition",modal,SurvivalRules.Active(game.Save)?"大会順位表":reportDay?review.endMonth==StudyRules.LastMonth?"最終結果発表":$"第{review.endMonth/InnCompetition.Period}回 結果発表":"品評会",Vector2.zero,Vector2.zero,
            new Vector2(388,29),new Vector2(552,84),()=>ShowInnCompetition(r),true,reportDay?Gold:ButtonRest));
        PaperButton(Button("ResultPolicyCampaign",modal,"営業施策",Vector2.zero,Vector2.zero,new Vector2(564,29),new Vector2(712,84),
            ()=>{game.Sound.Sfx(2);ShowPolicyCampaignModal();}));
        // Once survival has ended, this button drops to 29..84 because the quick button below is
        // never created. Otherwise it sits at 55..96, leaving 12..47 free for the quick button.
        PaperButton(Button("NextMonth",modal,StudyDemo.Complete(game.Save)?"6か月の記録へ　→":
            SurvivalRules.Ended(game.Save)?SurvivalRules.Active(game.Save)?"大会の結果へ":"三年間の結果へ":"翌月の準備へ　→",new Vector2(1,0),new Vector2(1,0),
            new Vector2(-408,SurvivalRules.Ended(game.Save)?29:55),new Vector2(-42,SurvivalRules.Ended(game.Save)?84:96),ContinueAfterReceptionResult,true,Green));
        // The quick advance button exists only while the demo is incomplete, survival has not
        // ended and the save month is below the limit. Outside sandbox its label changes when the
        // save month is 33, and game.CanAdvanceQuickMonth decides whether it is clickable.
        if(!StudyDemo.Complete(game.Save)&&!SurvivalRules.Ended(game.Save)&&
           game.Save.month<StudyRules.MonthLimit(game.Save)){
            quickNextMonthButton=Button("NextMonthAndSettle",modal,!game.Save.sandbox&&game.Save.month==33?"次は最終対象月：結果まで営業":"翌月も結果まで営業",
                new Vector2(1,0),new Vector2(1,0),
                new Vector2(-408,12),new Vector2(-42,47),
                ()=>QuickNextMonth(),game.CanAdvanceQuickMonth,Gold);
            PaperButton(quickNextMonthButton,false);
        }
        // Flags a loss that happened with beds available, nothing disconnected, all six staff
        // ratios at 0.9 or more, and no unserved meals (or no valid service policy). In that case
        // only the label changes to point at expenses, and both labels open ShowMonthlySettlement.
        bool financialIssue=r.profit<0&&r.beds>0&&r.disconnected==0&&r.receptionRatio>=.9f&&r.cookingRatio>=.9f&&
            r.cleaningRatio>=.9f&&r.serviceRatio>=.9f&&r.bathRatio>=.9f&&r.diningRatio>=.9f&&(r.servicePolicy?.Valid!=true||r.servicePolicy.unservedBreakfasts+r.servicePolicy.unservedDinners==0);
        PaperButton(Button("ResultDiagnostics",noteSheet,financialIssue?"経費の内訳を見る　→":"原因と対応を見る　→",new Vector2(1,0),new Vector2(1,0),
            new Vector2(-231,7),new Vector2(-10,40),ShowMonthlySettlement));
        if(!game.Save.sandbox&&!SurvivalRules.Active(game.Save)){
            // Keeps story reports whose chart theme matches this report's theme and drops any
            // whose conversation is null. Even when several remain, the button starts only the
            // first one.
            var stories=game.Save.storyEvents.reports.Where(entry=>entry.chartThemeIndex==r.state.themeIndex)
                .Select(entry=>(entry.title,ReportConversation(entry))).Where(story=>story.Item2!=null).ToArray();
            if(stories.Length>0){
                string storyLabel=stories.Length==1?"小話："+stories[0].title:$"今月の小話（{stories.Length}件）";
                PaperButton(Button("ResultStory",noteSheet,storyLabel,new Vector2(0,0),new Vector2(0,0),
                    new Vector2(10,7),new Vector2(218,40),()=>StartConversation(stories[0].title,stories[0].Item2)));
            }
        }
        // The tutorial overlay is refreshed after the ledger is fully built, so it can target the
        // new buttons.
        RefreshTutorialHud();
    }
    /// <summary>
    /// The comment list is placed inside a scroll view, and the back button rebuilds the ledger
    /// from the same report.
    /// </summary>
    void ShowReceptionGuestDetails(MonthReport r) {
        RectTransform modal=Modal(StudyRules.Date(r.month)+"　お客さんの声",1000,780);
        RectTransform list=Scroll("GuestReview",modal,new Vector2(30,108),new Vector2(-30,-85));
        GuestMonthRow(list,r);
        // An empty month gets a placeholder row, while the month row above and the hint row below
        // are still added.
        if(r.comments.Count==0){
            var empty=Row(list,"NoGuestComments",76,Color.clear);
            Text("NoFeedback",empty,"今月は宿泊の感想がありません。来訪・施設利用の数も確認しましょう。",Vector2.zero,Vector2.one,new Vector2(10,10),new Vector2(-10,-10),20,null,TextAlignmentOptions.TopLeft);
        }
        for(int i=0;i<r.comments.Count;i++){
            var row=Row(list,"GuestComment"+i,94,ButtonRest);
            // The comment index is passed to Face, so different rows can get different faces.
            Face("Guest",row,new Vector2(10,12),new Vector2(74,82),i);
            Text("Comment",row,"「"+r.comments[i]+"」",Vector2.zero,Vector2.one,new Vector2(90,13),new Vector2(-15,-13),20,Ink,TextAlignmentOptions.MidlineLeft);
        }
        ResultHint(list,r);
        Button("BackToResults",modal,"月末帳簿へ戻る",new Vector2(.5f,0),new Vector2(.5f,0),new Vector2(-200,28),new Vector2(200,82),()=>ShowResults(r));
    }
    /// <summary>
    /// Returns early on the title screen, while loading, or when RequireOffice fails. Otherwise it
    /// resets recruitmentDraft from the save's current terms, so edits left from an earlier opening
    /// are discarded.
    /// </summary>
    public void ShowRecruitment() {
        if(game.Phase==StudyPhase.Title||StudyLoading.Active)return;
        if(!RequireOffice())return;
        recruitmentDraft=RecruitmentRules.Current(game.Save);
        var modal=Modal("採用・募集条件",1120,820);
        var help=Text("RecruitmentHelp",modal,"募集条件は今後の採用者に適用。在籍者の契約は変わりません。",
            new Vector2(0,1),Vector2.one,new Vector2(28,-116),new Vector2(-28,-78),17,Muted,TextAlignmentOptions.TopLeft);
        help.lineSpacing=0;
        var terms=Panel("RecruitmentTerms",modal,Vector2.zero,new Vector2(.39f,1),new Vector2(28,145),new Vector2(-12,-120),Pale);
        Text("TermsTitle",terms,"募 集 要 項",new Vector2(0,1),Vector2.one,new Vector2(12,-40),new Vector2(-12,-1),23,Green).fontStyle=FontStyles.Bold;
        var salary=StepField("RecruitmentSalaryField","基本月給（円）",0);
        var salaryInput=Panel("RecruitmentSalaryInput",salary,Vector2.zero,Vector2.one,new Vector2(59,6),new Vector2(-86,-34),Color.white);
        // The input field is assembled by hand: a viewport masked by RectMask2D clips the number
        // text, and that text component is assigned as the field's display.
        recruitmentSalary=salaryInput.gameObject.AddComponent<TMP_InputField>();
        var salaryViewport=Rect("TextViewport",salaryInput,Vector2.zero,Vector2.one,new Vector2(6,2),new Vector2(-6,-2));
        salaryViewport.gameObject.AddComponent<RectMask2D>();
        recruitmentSalary.textViewport=salaryViewport;
        recruitmentSalary.textComponent=Text("SalaryNumber",salaryViewport,"",Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero,23,Ink,TextAlignmentOptions.Center);
        recruitmentSalary.fontAsset=uiFont??game.Font;
        // Integer-only content with a six-character limit caps typed wages at 999999 before any
        // clamping.
        recruitmentSalary.contentType=TMP_InputField.ContentType.IntegerNumber;
        recruitmentSalary.characterLimit=6;
        recruitmentSalary.lineType=TMP_InputField.LineType.SingleLine;
        recruitmentSalary.interactable=!game.Locked;
        // SetTextWithoutNotify fills the field without firing onValueChanged, so the draft is not
        // re-read during setup.
        recruitmentSalary.SetTextWithoutNotify(recruitmentDraft.monthlyWage.ToString());
        // While typing, onValueChanged stores the raw value so the estimates update live. Clamping
        // happens only here at end of edit or in the step buttons, which then write the clamped
        // value back to the field.
        recruitmentSalary.onEndEdit.AddListener(value=>{
            ReadRecruitmentSalary();
            recruitmentDraft.monthlyWage=RecruitmentRules.ClampWage(game.Save,recruitmentDraft.monthlyWage);
            recruitmentSalary.SetTextWithoutNotify(recruitmentDraft.monthlyWage.ToString());
            RefreshRecruitment();
        });
        recruitmentSalary.onValueChanged.AddListener(value=>{ReadRecruitmentSalary();RefreshRecruitment();});
        // Each step first reads the typed text so an unfinished edit is not lost, then moves by
        // 5000 and clamps. For example, typing 182000 and pressing minus gives ClampWage(177000).
        Button("RecruitmentSalaryMinus",salary,"－",Vector2.zero,Vector2.zero,new Vector2(2,6),new Vector2(49,50),
            ()=>{ReadRecruitmentSalary();recruitmentDraft.monthlyWage=RecruitmentRules.ClampWage(game.Save,recruitmentDraft.monthlyWage-5000);recruitmentSalary.SetTextWithoutNotify(recruitmentDraft.monthlyWage.ToString());RefreshRecruitment();},!game.Locked);
        Button("RecruitmentSalaryPlus",salary,"＋",new Vector2(1,0),new Vector2(1,0),new Vector2(-76,6),new Vector2(-29,50),
            ()=>{ReadRecruitmentSalary();recruitmentDraft.monthlyWage=RecruitmentRules.ClampWage(game.Save,recruitmentDraft.monthlyWage+5000);recruitmentSalary.SetTextWithoutNotify(recruitmentDraft.monthlyWage.ToString());RefreshRecruitment();},!game.Locked);
        Text("SalaryUnit",salary,"円",new Vector2(1,0),new Vector2(1,0),new Vector2(-26,7),new Vector2(-1,48),17,Ink,TextAlignmentOptions.Center);
        // The option indices 1–3 follow the salary field at index 0. Each picked value passes
        // through its Sanitize rule before entering the draft.
        Option("RecruitmentHours","1日の勤務時間",1,v=>{recruitmentDraft.dailyHours=RecruitmentRules.SanitizeHours(v);RefreshRecruitment();},out recruitmentHours);
        Option("RecruitmentDays","週休の日数",2,v=>{recruitmentDraft.weeklyDaysOff=RecruitmentRules.SanitizeHolidays(v);RefreshRecruitment();},out recruitmentDays);
        Option("RecruitmentRole","募集する職種",3,v=>{recruitmentDraft.targetRole=RecruitmentRules.SanitizeRole(v);RefreshRecruitment();},out recruitmentRole);
        recruitmentPay=Text("RecruitmentPayEstimate",terms,"",new Vector2(0,1),Vector2.one,new Vector2(12,-446),new Vector2(-12,-400),15,Ink,TextAlignmentOptions.TopLeft);
        recruitmentPay.lineSpacing=0;
        recruitmentWork=Text("RecruitmentWorkEstimate",terms,"",new Vector2(0,1),Vector2.one,new Vector2(12,-528),new Vector2(-12,-452),15,Muted,TextAlignmentOptions.TopLeft);
        recruitmentWork.lineSpacing=0;
        recruitmentApplicants=Scroll("RecruitmentApplicants",modal,new Vector2(454,145),new Vector2(-28,-120));
        recruitmentStatus=Text("RecruitmentStatus",modal,"",Vector2.zero,new Vector2(1,0),new Vector2(28,87),new Vector2(-28,131),17,Green);
        recruitmentStatus.lineSpacing=0;
        // Reset replaces only the draft with the defaults; nothing is saved until apply is
        // pressed.
        Button("RecruitmentReset",modal,"条件を標準に戻す",Vector2.zero,Vector2.zero,new Vector2(28,25),new Vector2(290,75),()=>{
            recruitmentDraft=RecruitmentRules.Defaults();
            RefreshRecruitment();
        },!game.Locked);
        // Apply runs RecruitmentTask through SimulationTask.Start, whose message says the week
        // advances. When the task finishes, both the recruitment panel and the whole HUD are
        // refreshed.
        recruitmentApply=Button("RecruitmentApply",modal,"募集を更新・保存",new Vector2(.5f,0),new Vector2(.5f,0),new Vector2(-145,25),new Vector2(145,75),
            ()=>SimulationTask.Start("条件を更新して週を進めています…",RecruitmentTask,()=>{RefreshRecruitment();RefreshAll();}),!game.Locked,Vermilion);
        Button("RecruitmentClose",modal,"戻る",new Vector2(1,0),new Vector2(1,0),new Vector2(-244,25),new Vector2(-28,75),CloseModal);
        RefreshRecruitment();
    }
    /// <summary>
    /// Text that does not parse as a long, such as an empty field or a lone minus sign, leaves the
    /// previous wage in the draft unchanged.
    /// </summary>
    void ReadRecruitmentSalary(){
        if(long.TryParse(recruitmentSalary.text,out long amount))recruitmentDraft.monthlyWage=amount;
    }
}
}
