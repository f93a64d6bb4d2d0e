/*
 * Builds the in-town newspaper and the external-market screen, and each view fully rebuilds its
 * modal on every change. ShowNews lists one issue: either a timeline of all issues (last category)
 * or that issue's articles filtered by category. ReadNewsArticle opens one article, marks it read
 * and saves. It stores the list's scroll position, month and category in shared fields, so
 * ShowNews with reading=true returns to the same spot. ShowMarket shows the current indices with
 * month-on-month change and recent months. It also edits a draft of the economy multipliers in
 * marketDraft, which only game.SetEconomyTuning stores. marketFromNews sends CloseMarket back to
 * the newspaper.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo {
public sealed partial class StudyHud : MonoBehaviour {
    /// <summary>
    /// marketDraft is the unsaved working copy of the multipliers. marketTuningValues holds one
    /// label per multiplier, and marketStatus is the save-result line.
    /// </summary>
    EconomyTuning marketDraft; TextMeshProUGUI[] marketTuningValues; TextMeshProUGUI marketStatus;

    // ---------------- 湯けむりニュース ----------------
    void ShowNews()=>ShowNews(NewsCurrent,0,false);
    // reading：記事や名鑑から戻るとき、読んでいた紙面の位置に戻す。
    void ShowNews(int month,int category,bool reading) {
        // Clamps the requested issue to 0..NewsCurrent and the category to a valid tab. A category
        // past the end becomes the last tab, the timeline.
        month=Mathf.Clamp(month,0,NewsCurrent);category=Mathf.Clamp(category,0,InnNews.Categories.Length-1);
        var edition=InnNews.Edition(game.Save,month);
        // newsReading is reset here even when reading is true; reading only decides the scroll
        // position restored at the end.
        var m=Modal("湯けむりニュース　"+edition.date+"号",1180,820);newsOpen=true;newsReading=false;newsMonth=month;newsCategory=category;toastUntil=0;
        // The masthead is moved behind the other children and ignores raycasts. The title is then
        // whitened to stand on the blue.
        var mast=Panel("NewsMasthead",m,new(0,1),Vector2.one,new(8,-70),new(-8,-8),NewsBlue);mast.GetComponent<Image>().raycastTarget=false;mast.SetSiblingIndex(0);
        m.Find("ModalTitle").GetComponent<TextMeshProUGUI>().color=Color.white;
        // Tabs start at 24 and sit 150 apart, each 142 wide, so tab 2 spans x 324 to 466. The copy
        // c keeps each lambda on its own tab, and switching tabs returns to the top.
        for(int i=0;i<InnNews.Categories.Length;i++){int c=i;float x=24+i*150;
            var tab=Button("NewsCategory"+i,m,InnNews.Categories[i],new(0,1),new(0,1),new(x,-124),new(x+142,-82),()=>ShowNews(newsMonth,c,false));SetButtonSelected(tab,c==category);}
        // 前の号 is disabled on the first issue and 次の号 on the newest, so the clamp above only
        // catches direct calls.
        Button("NewsPrevious",m,"前の号",new(1,1),Vector2.one,new(-262,-124),new(-146,-82),()=>ShowNews(newsMonth-1,newsCategory,false),month>0);
        Button("NewsNext",m,"次の号",new(1,1),Vector2.one,new(-138,-124),new(-24,-82),()=>ShowNews(newsMonth+1,newsCategory,false),month<NewsCurrent);
        newsList=Scroll("NewsArticles",m,new(24,96),new(-24,-136));
        // The last category is not a filter. It lists every issue up to NewsCurrent, with the open
        // one highlighted.
        if(category==InnNews.Categories.Length-1){
            foreach(var a in InnNews.Timeline(game.Save,NewsCurrent)){int issue=a.month;
                var row=Row(newsList,"NewsTimeline"+a.month,74,issue==month?Light:Paper);
                // A label-less button fills the row under the text, which has raycasts turned off
                // so clicks reach the button. It opens that issue on the all-articles tab.
                Button("NewsIssue"+a.month,row,"",Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero,()=>ShowNews(issue,0,false),true,issue==month?Light:Paper);
                Text("Title",row,$"<size=15>{JapanEconomy.Current(game.Save,a.month).Date}　{a.label}</size>\n<b>{a.title}</b>",Vector2.zero,Vector2.one,new(16,6),new(-16,-6),19,NewsBlue,TextAlignmentOptions.MidlineLeft).raycastTarget=false;}
        } else {
            // Category 0 keeps every article; any other tab keeps only exact category matches.
            var articles=edition.articles.Where(a=>category==0||a.category==category).ToList();
            if(articles.Count==0)FlowText(newsList,"NewsEmpty","この号には、この分野の記事がありません。",19);
            for(int i=0;i<articles.Count;i++){var a=articles[i];var article=a;bool read=InnNews.Read(game.Save,a.id);
                var row=Row(newsList,"NewsRow"+i,104,NewsWhite);
                Button("NewsArticle"+i,row,"",Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero,()=>ReadNewsArticle(article),true,NewsWhite);
                Icon("ArticlePicture",row,a.picture,new(12,18),new(80,86));
                // Unread articles get a red marker. The article's category is clamped before
                // indexing, so an out-of-range value shows the last category name instead of
                // throwing.
                var text=Text("ArticleText",row,$"<size=15>{(read?"":"<color=#AE5747>● 未読</color>　")}{InnNews.Categories[Mathf.Clamp(a.category,0,InnNews.Categories.Length-1)]}　{a.label}</size>\n<b>{a.title}</b>\n<size=16>{a.lead}</size>",
                    Vector2.zero,Vector2.one,new(94,6),new(-16,-6),20,NewsBlue,TextAlignmentOptions.MidlineLeft);
                // Auto-sizing between 15 and 20 pt lets the three lines fit the 104 px row.
                text.raycastTarget=false;text.lineSpacing=0;text.enableAutoSizing=true;text.fontSizeMin=15;text.fontSizeMax=20;}
        }
        Text("NewsNote",m,"記事は本作の架空の紙面です（史実の記事は独自要約）。",Vector2.zero,new(1,0),new(24,62),new(-24,92),14,Muted,TextAlignmentOptions.MidlineLeft);
        // The close label follows the phase: the month-end ledger in Results, the results screen
        // in Ending, otherwise the town.
        Button("CloseNews",m,game.Phase==StudyPhase.Results?"月末帳簿へ戻る":game.Phase==StudyPhase.Ending?"結果へ戻る":"街へ戻る",new(.5f,0),new(.5f,0),new(-190,14),new(190,58),CloseNews,true,Gold);
        // Forces a layout pass so the scroll content has its size before the position is set. A
        // position of 1 is the top, and newsPosition is used only when returning from reading.
        Canvas.ForceUpdateCanvases();newsList.GetComponentInParent<ScrollRect>().verticalNormalizedPosition=reading?newsPosition:1;
    }
    void ReadNewsArticle(InnArticle a) {
        // Saves the list's scroll position before the modal is replaced.
        if(newsList!=null)newsPosition=newsList.GetComponentInParent<ScrollRect>().verticalNormalizedPosition;
        // The save and badge refresh happen only when MarkRead returns true.
        if(InnNews.MarkRead(game.Save,a.id)){game.SaveNow();RefreshNewsBadge();}
        // Month and category are read into locals before Modal and written back after it, so the
        // return to the list opens the same issue and tab.
        int month=newsMonth,category=newsCategory;
        var m=Modal(a.title,1060,800);newsOpen=true;newsReading=true;newsMonth=month;newsCategory=category;
        Text("ArticleLabel",m,$"{JapanEconomy.Current(game.Save,a.month).Date}　{InnNews.Categories[Mathf.Clamp(a.category,0,InnNews.Categories.Length-1)]}　{a.label}",new(0,1),Vector2.one,new(28,-108),new(-28,-74),16,Muted,TextAlignmentOptions.TopLeft);
        var page=Scroll("ArticleScroll",m,new(28,104),new(-28,-116));
        FlowText(page,"ArticleLead","<b>"+a.lead+"</b>",20);
        if(!string.IsNullOrEmpty(a.body))FlowText(page,"ArticleBody",a.body,19);
        // The source line is shown only when a source exists. A URL, when present, goes on its own
        // line beneath it.
        if(!string.IsNullOrEmpty(a.source))FlowText(page,"ArticleSource","出典："+a.source+(string.IsNullOrEmpty(a.sourceUrl)?"":"\n"+a.sourceUrl),15);
        Button("CloseArticle",m,"紙面へ戻る",new(.5f,0),new(.5f,0),new(-190,30),new(190,82),CloseNews,true,Gold);
        // A market article opens the market with marketFromNews set, so closing it comes back
        // here. Category 3 articles link to the national guide instead.
        if(a.key=="market")Button("ArticleMarket",m,"外部市場を見る →",new(1,0),new(1,0),new(-300,30),new(-28,82),()=>{marketFromNews=true;ShowMarket();},true);
        else if(a.category==3)Button("ArticleGuide",m,"全国旅館名鑑へ →",new(1,0),new(1,0),new(-300,30),new(-28,82),()=>ShowNationalGuide(true),true);
    }
    void NewsMonthRow(RectTransform parent,MonthReport r) {
        // Stops if RecordedReport yields nothing or the month's issue is later than NewsCurrent.
        r=RecordedReport(r);if(r==null||r.month>NewsCurrent)return;
        // Counts unread articles across the whole edition, regardless of category.
        var edition=InnNews.Edition(game.Save,r.month);var featured=InnNews.Featured(edition);int unread=edition.articles.Count(a=>!InnNews.Read(game.Save,a.id));int month=r.month;
        var row=Row(parent,"NewsMonth",82,NewsWhite);
        Icon("Paper",row,StudyUiIcon.Paper,new(13,18),new(62,67),NewsBlue);
        Text("NewsHeadline",row,$"湯けむりニュース　{edition.date}号　<size=16>{(unread>0?$"未読 {unread}件":"既読")}</size>\n<size=18>{featured.title}</size>",Vector2.zero,Vector2.one,new(79,8),new(-200,-8),21,NewsBlue,TextAlignmentOptions.MidlineLeft).lineSpacing=0;
        Button("NewsMonthOpen",row,"記事を読む ▶",new(1,0),Vector2.one,new(-190,14),new(-12,-14),()=>ShowNews(month,0,false));
    }

    // ---------------- 外部市場と経済の倍率 ----------------
    void ShowMarket() {
        bool fromNews=marketFromNews;var s=game.Save;var now=JapanEconomy.Current(s);
        var m=Modal("外部市場と経済の倍率",1200,820);economyOpen=true;marketFromNews=fromNews;
        var market=Panel("MarketNow",m,new(0,1),new(.5f,1),new(24,-330),new(-8,-82),Light);
        Text("MarketTitle",market,$"{now.Date}　<b>{now.title}</b>",new(0,1),Vector2.one,new(16,-44),new(-16,-8),22,Green,TextAlignmentOptions.TopLeft);
        var prev=s.month>0?JapanEconomy.Current(s,s.month-1):null;
        // Shows the value as a percentage with one decimal. The change is added only when a
        // previous month exists and is above zero. For example, 1.05 after 1.00 reads 105.0 and
        // +5.0%, and the 0.0 section keeps a zero change unsigned.
        string Index(string label,float v,float? before)=>$"{label} <b>{v*100:F1}</b>"+(before.HasValue&&before.Value>0?$"<size=14>（前月比 {(v/before.Value-1)*100:+0.0;-0.0;0.0}%）</size>":"");
        // A save without valid market data shows a note instead of the indices.
        Text("MarketIndices",market,now.Valid?Index("国内需要",now.domestic,prev?.domestic)+"\n"+Index("訪日需要",now.inbound,prev?.inbound)+"\n"+Index("食材費",now.food,prev?.food)+"\n"+Index("光熱費",now.energy,prev?.energy)+"\n"+Index("人件費",now.wages,prev?.wages)+"\n"+Index("客の支出",now.spending,prev?.spending)
            :"この保存は外部市場の導入前です。",Vector2.zero,new(.55f,1),new(16,10),new(-4,-50),18,Ink,TextAlignmentOptions.TopLeft).lineSpacing=0;
        Text("MarketNews",market,now.news+"\n\n"+now.advice,new(.55f,0),Vector2.one,new(4,10),new(-16,-50),16,Ink,TextAlignmentOptions.TopLeft).lineSpacing=0;
        var history=Scroll("MarketHistory",m,new(24,96),new(-608,-344));
        // Shows at most the six latest months, newest first.
        foreach(var h in s.history.OrderByDescending(h=>h.month).Take(6))MarketMonthRow(history,h);
        if(s.history.Count==0)FlowText(history,"MarketNoHistory","営業を終えると、各月の市場の記録が残ります。",18);
        var tuning=Panel("EconomyTuning",m,new(.5f,0),Vector2.one,new(8,96),new(-24,-82),Paper);
        Text("TuningHeading",tuning,"経済の倍率",new(0,1),Vector2.one,new(16,-42),new(-16,-8),22,Green).fontStyle=FontStyles.Bold;
        Text("TuningHelp",tuning,"市場とは別に、ゲームの費用と客足を倍率で調整します（10～500%）。",new(0,1),Vector2.one,new(16,-70),new(-16,-42),15,Muted).lineSpacing=0;
        // The draft starts from the normalized current multipliers. Editing is allowed only when
        // the game is not locked and the survival mode is not active.
        marketDraft=EconomyTuning.Normalize(EconomyTuning.Current(s));marketTuningValues=new TextMeshProUGUI[EconomyTuning.Count];
        bool editable=!game.Locked&&!SurvivalRules.Active(s);
        // Rows sit 66 px apart and are 60 px tall, so row 0 spans y -80 to -140 and row 1 spans y
        // -146 to -206.
        for(int i=0;i<EconomyTuning.Count;i++){int k=i;float y=-80-i*66;
            var row=Panel("Tuning"+i,tuning,new(0,1),Vector2.one,new(12,y-60),new(-12,y),Light);
            Text("Name",row,"<b>"+EconomyTuning.Names[i]+"</b>\n<size=13>"+EconomyTuning.Descriptions[i]+"</size>",Vector2.zero,Vector2.one,new(10,3),new(-190,-3),17,Ink,TextAlignmentOptions.MidlineLeft).lineSpacing=0;
            // The − and + buttons step the draft by 10 points; nothing is stored until 倍率を保存.
            Button("TuningMinus"+i,row,"－",new(1,0),new(1,0),new(-184,10),new(-142,50),()=>StepMarketTuning(k,-10),editable,Paper);
            marketTuningValues[i]=Text("TuningValue"+i,row,"",new(1,0),new(1,0),new(-138,10),new(-54,50),20,Green,TextAlignmentOptions.Center);
            Button("TuningPlus"+i,row,"＋",new(1,0),new(1,0),new(-50,10),new(-8,50),()=>StepMarketTuning(k,10),editable,Paper);}
        marketStatus=Text("TuningStatus",tuning,editable?"「倍率を保存」で次の営業から反映します。":SurvivalRules.Active(s)?"大会モードでは倍率を変えられません。":"倍率の変更は開店準備中に行えます。",Vector2.zero,new(1,0),new(16,60),new(-16,90),15,Muted,TextAlignmentOptions.MidlineLeft);
        // 標準に戻す resets only the draft, which still has to be saved.
        Button("TuningStandard",tuning,"標準に戻す",Vector2.zero,Vector2.zero,new(12,10),new(200,54),()=>{marketDraft=EconomyTuning.Standard();RefreshMarketTuning();},editable);
        // Reports the result of SetEconomyTuning. A failure appends game.SaveError when one is
        // set.
        Button("TuningApply",tuning,"倍率を保存",new(1,0),new(1,0),new(-200,10),new(-12,54),()=>{bool ok=game.SetEconomyTuning(marketDraft);marketStatus.text=ok?"保存しました。次の営業と、これからの建設に反映します。":"保存できませんでした。"+(game.SaveError??"");marketStatus.color=ok?Green:Red;},editable,Vermilion);
        Button("CloseMarket",m,fromNews?"ニュースへ戻る":game.Phase==StudyPhase.Results?"月末帳簿へ戻る":"街へ戻る",new(0,0),new(0,0),new(24,24),new(384,78),CloseMarket,true,Gold);
        // Fills the value labels from the draft once every row exists.
        RefreshMarketTuning();
    }
    void StepMarketTuning(int index,int delta){marketDraft.Set(index,marketDraft.Get(index)+delta);RefreshMarketTuning();}
    void RefreshMarketTuning(){for(int i=0;i<EconomyTuning.Count;i++)marketTuningValues[i].text=marketDraft.Get(i)+"%";}
    void CloseMarket() {
        economyOpen=false;
        // Returning to the newspaper passes reading=true, so the list reopens at its saved scroll
        // position.
        if(marketFromNews){marketFromNews=false;ShowNews(newsMonth,newsCategory,true);return;}
        // Otherwise ReturnToMenuCaller gets the first chance to handle the return, and
        // ReturnFromInfo runs only when it declines.
        if(ReturnToMenuCaller())return;
        ReturnFromInfo();
    }
    void MarketMonthRow(RectTransform parent,MonthReport r) {
        // Skips reports that are missing or lack valid market data. The ?. chain with !=true also
        // covers a null market.
        r=RecordedReport(r);if(r?.market?.Valid!=true)return;var x=r.market;
        var row=Row(parent,"MarketMonth",82,Light);
        Icon("Coin",row,StudyUiIcon.Coin,new(13,18),new(62,67));
        // Lists four of the indices as whole percentages.
        Text("MarketMonthText",row,$"{x.Date}の市場　<b>{x.title}</b>\n<size=16>国内需要 {x.domestic*100:F0} ／ 訪日需要 {x.inbound*100:F0} ／ 食材費 {x.food*100:F0} ／ 光熱費 {x.energy*100:F0}</size>",
            Vector2.zero,Vector2.one,new(79,8),new(-16,-8),20,Ink,TextAlignmentOptions.MidlineLeft).lineSpacing=0;
    }
}
}
