/*
 * Opens the month-end screens from the ledger: moving on to the next month, the settlement and
 * competition views, a modal of policy and campaign results, a chooser for the month's short
 * stories, and the six-month trial summary. Every screen reads the last MonthReport, and each back
 * button leads to ShowResults with that report. The story and policy modals call one another
 * through callbacks, so each can be left and reopened without changing the save.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo {
public sealed partial class StudyHud:MonoBehaviour{
    // 月末帳簿の「翌月の準備へ」：翌月の計画へ（体験版の終了・三年間の結果は NextMonth が振り分ける）。
    void ContinueAfterReceptionResult()=>game.NextMonth();
    /// <summary>
    /// The HUD is only refreshed here when NextMonthToResults returns false.
    /// </summary>
    void QuickNextMonth(){if(!game.NextMonthToResults())Refresh();}
    void ShowMonthlySettlement()=>ShowFinance(game.Last);
    void ShowInnCompetition(MonthReport r){
        var review=InnCompetition.Review(game.Save,r);
        // A report day is one where the next month, r.month + 1, is a multiple of Period, and the
        // review is official and ends on that month. For example, with a Period of 3, month 5
        // qualifies when endMonth is 6. ShowCompetition gets true only off report days while
        // survival rules are inactive.
        bool reportDay=(r.month+1)%InnCompetition.Period==0&&review.official&&review.endMonth==r.month+1;
        ShowCompetition(!reportDay&&!SurvivalRules.Active(game.Save));
    }
    void ShowPolicyCampaignModal(){
        // Without a last report there is nothing to show, so no modal opens.
        MonthReport r=game.Last;if(r==null)return;
        var m=Modal(StudyRules.Date(r.month)+"　営業施策の実績",940,560);
        Text("PolicyCampaignNote",m,"今月の経営方針と広報・企画の結果。変更は翌月の準備で行えます。",new Vector2(0,1),Vector2.one,new Vector2(30,-112),new Vector2(-30,-78),18,Muted,TextAlignmentOptions.TopLeft);
        var p=r.servicePolicy;var c=r.campaign;
        var policy=Panel("PolicyCampaignService",m,new Vector2(0,1),Vector2.one,new Vector2(30,-268),new Vector2(-30,-126),Pale);
        Text("Heading",policy,"経営方針　"+SimpleServicePolicyRules.Name(game.Save.servicePolicyMode),new Vector2(0,1),Vector2.one,new Vector2(16,-44),new Vector2(-16,-8),22,Green).fontStyle=FontStyles.Bold;
        // p?.Valid==true treats a missing record the same as an invalid one and shows the fallback
        // line; the campaign panel below does the same.
        Text("Summary",policy,p?.Valid==true?$"受入 {p.acceptedParties:#,0}組・{p.arrivalPeople:#,0}人 ／ {p.personNights:#,0}人泊\nお断り {p.rejectedParties:#,0}組":"この月は部屋ごとの受入方針の記録がありません。",
            Vector2.zero,Vector2.one,new Vector2(16,10),new Vector2(-270,-48),17,Ink,TextAlignmentOptions.TopLeft).lineSpacing=0;
        // Passing false opens the policy results, and the campaign button passes true.
        Button("OpenPolicyResults",policy,"経営方針の実績 →",new Vector2(1,0),new Vector2(1,0),new Vector2(-250,14),new Vector2(-16,62),()=>ShowPolicyResults(r,false));
        var publicity=Panel("PolicyCampaignPublicity",m,new Vector2(0,1),Vector2.one,new Vector2(30,-426),new Vector2(-30,-284),Pale);
        Text("Heading",publicity,"広報・企画",new Vector2(0,1),Vector2.one,new Vector2(16,-44),new Vector2(-16,-8),22,Green).fontStyle=FontStyles.Bold;
        Text("Summary",publicity,c?.Valid==true?$"{c.title}\n広告費 {StudyRules.Money(c.AdvertisingCost)} ／ 企画の売上 {StudyRules.Money(c.Revenue)}":"この月は広告・企画を実施していません。",
            Vector2.zero,Vector2.one,new Vector2(16,10),new Vector2(-270,-48),17,Ink,TextAlignmentOptions.TopLeft).lineSpacing=0;
        Button("OpenCampaignResults",publicity,"広報の実績 →",new Vector2(1,0),new Vector2(1,0),new Vector2(-250,14),new Vector2(-16,62),()=>ShowPolicyResults(r,true));
        Button("ClosePolicyCampaign",m,"月末帳簿へ戻る",new Vector2(.5f,0),new Vector2(.5f,0),new Vector2(-200,28),new Vector2(200,80),()=>ShowResults(r),true,Gold);
    }
    // 月末帳簿の小話。同じ月に複数あれば選んで読む。読み終えると帳簿（または一覧）へ戻るだけで、記録は変えない。
    void StartConversation(string title,DialogueBeat[] beats){
        MonthReport r=game.Last;
        // Keeps story reports whose chartThemeIndex matches the last report's themeIndex, and
        // drops any that ReportConversation turns into null. When r is null, every entry is
        // rejected.
        var stories=game.Save.storyEvents.reports.Where(e=>r!=null&&e.chartThemeIndex==r.state.themeIndex)
            .Select(e=>(e.title,beats:ReportConversation(e))).Where(s=>s.beats!=null).ToArray();
        void Ledger()=>ShowResults(r);
        // With fewer than two stories, the caller's title and beats are played directly, and both
        // callbacks return to the ledger.
        if(stories.Length<2){ShowEventBeats(title,beats,Ledger,Ledger,"月末帳簿へ戻る",null);return;}
        void Chooser(){
            // The modal grows 66 units per story; with three stories it is 170 + 198 = 368 tall.
            var m=Modal(StudyRules.Date(r.month)+"　今月の小話",760,170+stories.Length*66);
            // Copying into story gives each button's lambda its own entry. Finishing or leaving a
            // story calls Chooser again, which rebuilds this list.
            for(int i=0;i<stories.Length;i++){var story=stories[i];
                Button("OpenMonthlyStory",m,story.title,new Vector2(0,1),Vector2.one,new Vector2(40,-136-i*66),new Vector2(-40,-82-i*66),()=>ShowEventBeats(story.title,story.beats,Chooser,Chooser,"小話の一覧へ",null));}
            Button("CloseMonthlyStories",m,"月末帳簿へ戻る",new Vector2(.5f,0),new Vector2(.5f,0),new Vector2(-180,24),new Vector2(180,74),Ledger,true,Gold);
        }
        Chooser();
    }
    // 体験版の6か月の区切り。続きは製品版で（StudyDemo の制限はそのまま）。
    public void ShowDemoComplete(){
        // Only months below StudyDemo.Months count, sorted so the rows run in order.
        var s=game.Save;var months=s.history.Where(h=>h.month<StudyDemo.Months).OrderBy(h=>h.month).ToArray();
        var m=Modal("体験版　6か月の記録",1080,780);
        Text("DemoLead",m,$"{s.innName}　{months.Length}か月の営業を終えました。体験版の営業はここまでです。",new Vector2(0,1),Vector2.one,new Vector2(30,-114),new Vector2(-30,-78),19,Green,TextAlignmentOptions.TopLeft);
        var sum=Panel("DemoTotals",m,new Vector2(0,1),Vector2.one,new Vector2(30,-210),new Vector2(-30,-124),Pale);
        // Nights are summed as long, so a large total cannot overflow int.
        long profit=months.Sum(h=>h.profit);long nights=months.Sum(h=>(long)h.nights);
        // Only non-negative totals get an explicit plus sign.
        Text("DemoTotalsText",sum,$"累計の税引後利益 <b>{(profit>=0?"+":"")}{StudyRules.Money(profit)}</b>　　累計 <b>{nights:#,0}</b> 人泊\n手元資金 {StudyRules.Money(s.cash)}　　評判 {s.reputation} / 100",
            Vector2.zero,Vector2.one,new Vector2(16,8),new Vector2(-16,-8),21,Ink,TextAlignmentOptions.MidlineLeft).lineSpacing=0;
        var list=Scroll("DemoMonths",m,new Vector2(30,232),new Vector2(-30,-222));
        foreach(var h in months){var row=Row(list,"DemoMonth"+h.month,44,Paper);
            Text("Month",row,StudyRules.Date(h.month),Vector2.zero,new Vector2(.3f,1),new Vector2(14,4),new Vector2(-4,-4),18,Green,TextAlignmentOptions.MidlineLeft);
            Text("Profit",row,(h.profit>=0?"+":"")+StudyRules.Money(h.profit),new Vector2(.3f,0),new Vector2(.6f,1),new Vector2(4,4),new Vector2(-4,-4),18,h.profit>=0?Green:Red,TextAlignmentOptions.MidlineRight);
            Text("Guests",row,$"{h.nights:#,0}人泊　稼働 {h.occupancy}%　評判 {h.reputation}",new Vector2(.6f,0),Vector2.one,new Vector2(14,4),new Vector2(-14,-4),17,Ink,TextAlignmentOptions.MidlineLeft);}
        // A cumulative profit of exactly zero still counts as being in the black.
        bool black=profit>=0;
        SetReportPortrait(ReportPortrait(m,Vector2.zero,new Vector2(30,112),96),"琴音",black?ReportExpression.Smile:ReportExpression.Normal);
        Text("DemoGuide",m,"琴音："+(black?"半年で黒字よ。帳簿、きちんと締めておいたわ。":"半年間、お疲れさま。帳簿は最後の月まで締めておいたわ。")+"\n製品版では、この記録を読み込んで7か月目から続けられます。",
            Vector2.zero,new Vector2(1,0),new Vector2(140,112),new Vector2(-30,214),18,Ink,TextAlignmentOptions.MidlineLeft).lineSpacing=0;
        Button("DemoLedger",m,"帳簿を見る",Vector2.zero,Vector2.zero,new Vector2(30,28),new Vector2(260,84),()=>ShowFinance(game.Last),game.Last!=null);
        Button("DemoTitle",m,"タイトルへ戻る",new Vector2(.5f,0),new Vector2(.5f,0),new Vector2(-150,28),new Vector2(150,84),ReturnToTitle);
        Button("CloseDemoComplete",m,"街を振り返る",new Vector2(1,0),new Vector2(1,0),new Vector2(-260,28),new Vector2(-30,84),CloseModal,true,Gold);
    }
}
}
