using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo {
public sealed partial class StudyHud : MonoBehaviour {
    /// <summary>
    /// Rebuilds the whole guide modal. Category, region, page and query live in fields, so a redraw
    /// returns to the same view.
    /// </summary>
    void DrawNationalGuide() {
        var report = RecordedAssessmentReport;
        guideReview = report == null ? null : InnCompetition.Review(game.Save, report);
        // With no report or no samples, a notice is shown and the method returns before
        // guideEntries is rebuilt.
        if (guideReview == null || guideReview.samples == 0) { var empty = Modal("全国旅館名鑑", 1000, 680); guideOpen = true; guideDetail = false; Text("NoGuideRecords", empty, "この審査期間の採点記録はまだありません。\n営業後に、全国の宿との成績を確認できます。", Vector2.zero, Vector2.one, new(45, 180), new(-45, -170), 25, Muted, TextAlignmentOptions.Center); Button("CloseNationalGuide", empty, "戻る", new(0.5f,0), new(0.5f,0), new(-180,25), new(180,75), CloseNationalGuide); return; }
        guideEntries = NationalInnGuide.Standings(game.Save, guideReview, guideCategory);
        var m = Modal(game.Save.sandbox ? "全国旅館名鑑　サンドボックス参考" : "全国旅館名鑑　1,000のライバル", 1220, 820); guideOpen = true; guideDetail = false;
        // Single requires exactly one player entry in the standings.
        var player = guideEntries.Single(e=>e.player); var summary=Panel("GuideSummary",m,new(0,1),Vector2.one,new(24,-152),new(-24,-78),Gold); Icon("Cup",summary,12,new(12,10),new(65,63));
        string c=guideCategory<0?"総合":InnCompetition.Categories[guideCategory];
        // The 1,001 is the 1,000 rivals plus the player.
        Text("GuidePlayerRank", summary, $"あなたの宿　<b>{player.rank:#,0}位</b> / 1,001軒　{c} <b>{player.Value(guideCategory)}点</b>", Vector2.zero, Vector2.one, new(80,13), new(-385,-11), 26, Ink, TextAlignmentOptions.TopLeft);
        Text("GuidePeriod", summary, InnCompetition.ReviewName(guideReview)+"\nライバル1,000軒＋あなたの宿", new(1,0), Vector2.one, new(-365,9), new(-14,-9), 17, Ink, TextAlignmentOptions.TopLeft);
        // Button 0 is the overall tab (category -1); buttons 1..6 map to Categories[0..5]. ci is
        // copied per iteration so each closure keeps its own value. Changing the category restarts
        // at page 0.
        for(int i=0;i<7;i++){ int ci=i-1;float x=24+i*168;var b=Button("GuideCategory"+i,m,i==0?"総合":InnCompetition.Categories[ci],new(0,1),new(0,1),new(x,-207),new(x+159,-166),()=>{guideCategory=ci;guidePage=0;DrawNationalGuide();});SetButtonSelected(b,guideCategory==ci);}
        // Button 0 is nationwide (-1); buttons 1..8 map to Regions[0..7].
        for(int i=0;i<9;i++){ int ri=i-1;float x=24+i*131;var b=Button("GuideRegion"+i,m,i==0?"全国":NationalInnGuide.Regions[ri],new(0,1),new(0,1),new(x,-253),new(x+122,-219),()=>{guideRegion=ri;guidePage=0;DrawNationalGuide();});SetButtonSelected(b,guideRegion==ri);}
        var inputRect=Panel("GuideSearch",m,new(0,1),new(0,1),new(24,-309),new(595,-266),Light);
        guideSearch=inputRect.gameObject.AddComponent<TMP_InputField>();
        var viewport=Rect("TextViewport",inputRect,Vector2.zero,Vector2.one,new(10,2),new(-37,-2));
        viewport.gameObject.AddComponent<RectMask2D>();
        guideSearch.textViewport=viewport;
        guideSearch.textComponent=Text("SearchText",viewport,"",Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero,19,null,TextAlignmentOptions.TopLeft);
        guideSearch.placeholder=Text("Placeholder",viewport,"宿名・地域・宿の売りで検索",Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero,18,Muted,TextAlignmentOptions.TopLeft);
        // SetTextWithoutNotify restores the query on redraw without firing onValueChanged, which
        // would reset the page.
        guideSearch.fontAsset=uiFont!=null?uiFont:game.Font; guideSearch.lineType=TMP_InputField.LineType.SingleLine; guideSearch.SetTextWithoutNotify(guideQuery);
        // Typing refreshes only the rows, not the modal, so the input field keeps focus.
        guideSearch.onValueChanged.AddListener(v=>{guideQuery=v;guidePage=0;RefreshGuideRows();});
        // Setting text fires onValueChanged, which clears the query and refreshes the rows.
        Button("ClearGuideSearch",inputRect,"×",new(1,0),Vector2.one,new(-34,2),new(-2,-2),()=>{guideSearch.text="";guideSearch.ActivateInputField();},true,Green);
        // Clears all filters, then jumps to the page holding the player in the unfiltered list.
        // Index 245 with PageSize 20 gives page 12.
        Button("GuideNearPlayer",m,"自分の順位へ",new(0,1),new(0,1),new(610,-309),new(800,-266),()=>{guideRegion=-1;guideQuery="";guidePage=guideEntries.FindIndex(e=>e.player)/NationalInnGuide.PageSize;DrawNationalGuide();});
        // Keeps the filters and only returns to the first page.
        Button("GuideTop",m,"上位から見る",new(0,1),new(0,1),new(812,-309),new(998,-266),()=>{guidePage=0;RefreshGuideRows();});
        Button("GuideClear",m,"絞込解除",new(0,1),new(0,1),new(1010,-309),new(1196,-266),()=>{guideRegion=-1;guideQuery="";guidePage=0;DrawNationalGuide();});
        var header=Rect("GuideColumns",m,new(0,1),Vector2.one,new(24,-347),new(-24,-319));
        Text("Name", header, "全国順位　旅館名・地域", Vector2.zero, Vector2.one, new(10,0), new(-725,0), 16, Green, TextAlignmentOptions.TopLeft);
        Text("Style", header, "宿の売り", new(0,0), new(0,1), new(456,0), new(715,0), 16, Green, TextAlignmentOptions.TopLeft);
        Text("Selected", header, guideCategory<0?"得意部門":c+"点", new(0,0), new(0,1), new(735,0), new(846,0), 16, Green, TextAlignmentOptions.Center);
        Text("Total", header, "総合 /600", new(0,0), new(0,1), new(872,0), new(1008,0), 16, Green, TextAlignmentOptions.Center);
        Text("Change", header, "総合の前回比", new(1,0), Vector2.one, new(-158,0), new(-6,0), 16, Green, TextAlignmentOptions.Center);
        guideRows=Rect("GuideRows",m,new(0,1),Vector2.one,new(24,-711),new(-24,-354));
        guidePrevious=Button("GuidePrevious",m,"前へ",new(0,0),new(0,0),new(24,66),new(135,104),()=>{guidePage--;RefreshGuideRows();});
        guideNext=Button("GuideNext",m,"次へ",new(1,0),new(1,0),new(-135,66),new(-24,104),()=>{guidePage++;RefreshGuideRows();});
        guidePageText=Text("GuidePage", m, "", Vector2.zero, new(1,0), new(150,77), new(-150,104), 15, Muted, TextAlignmentOptions.Center);
        Text("GuideNote", m, "部門ごとの全国順位。同点は同率。絞り込んでも順位は変わりません。宿を押すと特徴と自分との差を確認。", Vector2.zero, new(1,0), new(24,6), new(-24,27), 14, Muted, TextAlignmentOptions.Center);
        Button("CloseNationalGuide", m, guideFromNews ? "ニュースへ戻る" : "近隣の品評会へ戻る", new(.5f,0), new(.5f,0), new(-230,30), new(230,70), CloseNationalGuide, true, Gold);
        RefreshGuideRows();
    }
    void RefreshGuideRows() {
        // There is always at least one page, so an empty result reads 1 / 1. The page is clamped
        // because filtering can leave it past the end. 45 rows at PageSize 20 give 3 pages.
        Clear(guideRows); var rows=NationalInnGuide.Filter(guideEntries,guideRegion,guideQuery).ToArray(); int pages=Mathf.Max(1,(rows.Length+NationalInnGuide.PageSize-1)/NationalInnGuide.PageSize); guidePage=Mathf.Clamp(guidePage,0,pages-1);
        guidePrevious.interactable=guidePage>0;guideNext.interactable=guidePage<pages-1;guidePageText.text=$"{guidePage+1} / {pages}ページ　　{rows.Length:#,0}軒を表示　｜　宿名から詳しく見る";
        if(rows.Length==0)Text("GuideEmpty", guideRows, "見つかりませんでした。地域を『全国』に戻すか、別の言葉で探してみましょう。", Vector2.zero, Vector2.one, new(18,160), new(-18,-130), 22, Green, TextAlignmentOptions.Center);
        int line=0;foreach(var e in rows.Skip(guidePage*NationalInnGuide.PageSize).Take(NationalInnGuide.PageSize)){
            // Rows step 45 and are 41 high. n is a per-row copy for the closure. The player's own
            // row opens the competition instead of a profile.
            var n=e;float y=-line++*45;var b=Button("GuideInn"+e.inn.id,guideRows,"",new(0,1),Vector2.one,new(0,y-41),new(0,y),()=>{if(n.player)ShowCompetition(true);else ShowGuideDetail(n);},true,e.player?new(1,.88f,.47f):Light);var r=(RectTransform)b.transform;Text("Rank",r,e.rank.ToString("#,0"),Vector2.zero,new(0,1),new(6,1),new(79,-1),23,Green,TextAlignmentOptions.Center).fontStyle=FontStyles.Bold;
            Face("Host",r,new(85,2),new(123,39),e.inn.portrait,0);
            var nameText = Text("GuideInnName",r,e.inn.name+"　<size=13>"+NationalInnGuide.Regions[e.inn.region]+"</size>",Vector2.zero,new(0,1),new(136,4),new(448,-4),20,Ink,TextAlignmentOptions.MidlineLeft);
            nameText.enableAutoSizing = true; nameText.fontSizeMin = 16; nameText.fontSizeMax = 20;
            Text("GuideSignature",r,e.player?"配置・方針・人員から採点":e.inn.signature,Vector2.zero,new(0,1),new(456,4),new(715,-4),16,Ink,TextAlignmentOptions.MidlineLeft);
            // IndexOf takes the first maximum, so tied categories show the lowest index.
            int best=Array.IndexOf(e.points,e.points.Max());
            string value=guideCategory<0?e.points[best]+"<size=12> "+InnCompetition.Categories[best]+"</size>":e.Value(guideCategory).ToString();Text("GuideSelected",r,value,Vector2.zero,new(0,1),new(735,1),new(846,-1),23,Green,TextAlignmentOptions.Center);
            // Positive deltas get a "+". Zero shows green with no sign. Entries without a previous
            // review show a first-time marker.
            Text("GuideTotal",r,e.Total.ToString(),Vector2.zero,new(0,1),new(872,4),new(1008,-4),21,Ink,TextAlignmentOptions.Center);Text("GuideDelta",r,e.hasPrevious?(e.delta>0?"+":"")+e.delta+"点":"初回",new(1,0),Vector2.one,new(-158,4),new(-6,-4),18,e.delta<0?Red:Green,TextAlignmentOptions.Center);
            if(e.player)SetButtonSelected(r.GetComponent<Button>(),true);
        }
    }
    void ShowGuideDetail(GuideStanding e) {
        // Replaces the list modal. guidePage is untouched, so going back redraws the same page.
        var inn=e.inn;var m=Modal(inn.name+"　宿のプロフィール",1050,780);guideOpen=true;guideDetail=true;var player=guideEntries.Single(g=>g.player);
        var s=Panel("GuideInnSummary",m,new(0,1),Vector2.one,new(24,-211),new(-24,-78),Gold);
        Face("Host",s,new(12,15),new(100,118),inn.portrait,0);
        Text("GuideProfileTitle",s,NationalInnGuide.Regions[inn.region]+"　"+NationalInnGuide.Grades[inn.grade]+"\n<b>"+inn.signature+"</b>\n<size=17>客室 "+inn.rooms+"室　　一泊目安 "+StudyRules.Money(inn.price)+"</size>",Vector2.zero,Vector2.one,new(116,13),new(-245,-13),24,Ink,TextAlignmentOptions.TopLeft);
        Text("GuideProfileRank",s,$"{e.rank:#,0}位\n<size=18>"+(guideCategory<0?"総合":InnCompetition.Categories[guideCategory])+" "+e.Value(guideCategory)+"点</size>",new(1,0),Vector2.one,new(-225,15),new(-14,-15),35,Green,TextAlignmentOptions.Center);
        // Six categories in two columns of three rows. A positive diff means the rival scores
        // higher than the player.
        for(int i=0;i<6;i++){int col=i%2,row=i/2;float x=24+col*510,y=-229-row*70;var p=Panel("GuideComparison"+i,m,new(0,1),new(0,1),new(x,y-61),new(x+492,y),Light);Text("Category",p,InnCompetition.Categories[i],Vector2.zero,Vector2.one,new(12,5),new(-268,-5),18,Green,TextAlignmentOptions.MidlineLeft);int diff=e.points[i]-player.points[i];Text("Comparison",p,$"<b>{e.points[i]}</b>　<size=16>あなた {player.points[i]}　差 {(diff>0?"+":"")}{diff}</size>",Vector2.zero,Vector2.one,new(222,5),new(-12,-5),22,Ink,TextAlignmentOptions.MidlineRight);}
        var story=Scroll("GuideProfileScroll",m,new(25,111),new(-25,-448));FlowText(story,"GuideProfileStory",$"<b>帳場のこぼれ話</b>\n{inn.story}\n\n<b>宿の方針</b>\n{inn.style}。{(inn.local?"近隣の品評会でも競う、おなじみの宿です。":"全国のガイドに載る宿です。得意分野と伸び方がそれぞれ違います。")}",20);
        FlowText(story,"GuideProfileNote","全国名鑑は架空の宿の評点モデルです。客室数・料金・取材は設定で、各宿の建物や資金を独立に運営している表示ではありません。3年間の本目標は近隣6軒の品評会です。",15);
        Button("BackNationalGuide",m,"名鑑の同じページへ",new(0.5f,0),new(0.5f,0),new(-220,30),new(220,84),DrawNationalGuide,true,Gold);
    }
    /// <summary>
    /// Results step back one month, and Ending uses month-1; both are clamped to 0..MonthLimit-1.
    /// In Results at month 5 the edition is 4.
    /// </summary>
    int NewsLatest=>Mathf.Clamp(game.Save.month-(game.Phase==StudyPhase.Results?1:0),0,StudyRules.MonthLimit(game.Save)-1);int NewsCurrent=>game.Phase==StudyPhase.Ending?Mathf.Clamp(game.Save.month-1,0,StudyRules.MonthLimit(game.Save)-1):NewsLatest;
    void CreateNewsControls() {
        var buttonRect=Button("News",root,"ニュース",new(0,1),new(0,1),new(370,-137),new(492,-97),()=>ShowNews(),true);newsBadge=buttonRect.GetComponentInChildren<TextMeshProUGUI>();
        newsBadge.fontSizeMax=16;newsBadge.fontSizeMin=13;
        newsToast=Panel("NewsToast",root,new(0,0),new(0,0),new(20,197),new(484,382),NewsWhite);var head=Panel("ToastMasthead",newsToast,new(0,1),Vector2.one,new(6,-43),new(-6,-6),NewsBlue);
        Text("Name",head,"湯けむりニュース　新しい号が届きました",Vector2.zero,Vector2.one,new(10,5),new(-44,-5),16,Color.white,TextAlignmentOptions.TopLeft).fontStyle=FontStyles.Bold;
        Button("DismissNewsToast",head,"×",new(1,0),Vector2.one,new(-37,1),new(-1,-1),()=>toastUntil=0,true,NewsBlue);
        Button("OpenNewsToast",newsToast,"",Vector2.zero,Vector2.one,new(10,12),new(-10,-50),()=>ShowNews(),true,NewsWhite);
        Text("ToastHeadlines",newsToast,"",Vector2.zero,Vector2.one,new(24,20),new(-24,-57),18,NewsBlue,TextAlignmentOptions.TopLeft);
        newsToast.gameObject.SetActive(false);
    }
    void TickNews() {
        if(newsToast==null)return;
        // The toast fires once per save object and month. ReferenceEquals catches a different save
        // loaded at the same month number.
        if(game.Phase==StudyPhase.Planning&&(!ReferenceEquals(notifiedSave,game.Save)||notifiedMonth!=game.Save.month)&&!ModalOpen){
            notifiedSave=game.Save;notifiedMonth=game.Save.month;toastUntil=Time.unscaledTime+9;
            var edition=InnNews.Edition(game.Save,NewsCurrent);
            var text=newsToast.GetComponentsInChildren<TextMeshProUGUI>(true).Single(t=>t.name=="ToastHeadlines");
            // The second headline prefers Economy, or Local when the featured story is Economy;
            // OrderByDescending on a bool puts matches first. First needs at least one other
            // article.
            var featured=InnNews.Featured(edition);var second=edition.articles.Where(a=>a.id!=featured.id).OrderByDescending(a=>a.category==(featured.category==NationalCategory.Economy?NationalCategory.Local:NationalCategory.Economy)).First();
            text.text=$"{edition.date} 配信　　記事を読む →\n<b>{featured.title}</b>\n{second.title}";
            text.enableAutoSizing=true;text.fontSizeMin=15;text.fontSizeMax=18;
        }
        // Visibility is recomputed every tick. Dismissing or closing the news sets toastUntil to
        // 0, which ends it.
        newsToast.gameObject.SetActive(!game.World.ConnectionTraceVisible&&!TutorialRules.Active(game.Save)&&game.Phase==StudyPhase.Planning&&!ModalOpen&&!buildOpen&&!managementOpen&&!game.Tool.HasValue&&game.Selected<0&&Time.unscaledTime<toastUntil);
    }
    void RefreshNewsBadge() {
        // Counts unread articles in the current edition only.
        if(newsBadge==null)return;int unread=InnNews.Edition(game.Save,NewsCurrent).articles.Count(a=>!InnNews.Read(game.Save,a.id));
        newsBadge.text=unread==0?"ニュース":"記事 "+unread;
    }
    /// <summary>
    /// From an open article this returns to the edition. Otherwise it clears the toast and restores
    /// the phase's own screen.
    /// </summary>
    void CloseNews(){if(newsReading){ShowNews(newsMonth,newsCategory,true);return;}newsOpen=false;toastUntil=0;if(game.Phase==StudyPhase.Results)ShowResults(game.Pending??game.Last);else if(game.Phase==StudyPhase.Ending)ShowEnding();else CloseModal();}
}
}
