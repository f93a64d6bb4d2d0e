/*
 * Draws part of the study HUD's report and menu screens: a monthly cash-flow ledger, a town fire
 * notice with repair shortcuts, the paper-style game menu and a per-group guest report.
 * FinanceCashSheet builds three parallel arrays (row names, captions and signed amounts) and
 * splices optional rows into them. It then draws them with a running balance, and the sheet height
 * it asks for grows by 32 for each spliced row. The menu builders place widgets at fixed pixel
 * offsets, and BuildGameMenuJournal calls PaperModal before it reads that modal's ModalTitle
 * child.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace DralaRo
{

    public sealed partial class StudyHud : MonoBehaviour
    {
        void FinanceCashSheet(RectTransform content,MonthReport r,bool actual)
        {
            // Each optional ledger row is 32 tall, so these values reserve sheet height before any
            // row exists; without finance data every extra is zero.
            bool hasRace=r.HasFinance && (r.finance.raceStake>0 || r.finance.racePayout>0);
            // A loan draw adds one row, and a repayment adds two (interest and principal), hence
            // 32 and 64.
            int loanRows=r.HasFinance ? (r.finance.loanDraw>0 ? 32:0)+(r.finance.loanRepayment>0?64:0) : 0;
            int repairRows=r.HasFinance && r.finance.fireRepairCost>0 ? 32 : 0, stockRows=r.HasFinance && (r.finance.inventoryDelta != 0L || r.finance.stockLoss != 0L) ? 32 : 0;
            // The base 580 holds the header, twelve rows and the closing note; with race rows and
            // a repair row, for example, the height is 580+64+32=676.
            var sheet=LedgerSheet(content,"資 金 収 支 表",r,actual,580+(hasRace ? 64 : 0)+repairRows+stockRows+loanRows,"金額：円　｜　△：マイナス");
            // Months without finance data get only the note and return before r.finance is read.
            if(!r.HasFinance){LedgerNote(sheet,"LegacyCash","旧会計では月初・月末の現金残高を記録していません。\nこの月の資金収支表は作成せず、記録された利益を損益計算書に表示します。",90f,110);return;}
            var f=r.finance;var head=LedgerBox("CashColumnHeading",sheet,0,1,76f,32f,LedgerTint);
            // Column boundaries as fractions of the row width: six edges around five columns.
            float[]cols={0,.055f,.4f,.6f,.8f,1};string[]heads={"No.","摘　要","入金","出金","残高"};
            for(int i=0;i<5;i++)
            {
                LedgerText("Heading"+i,head,heads[i],cols[i],cols[i+1],16,true,i>=2?TextAlignmentOptions.MidlineRight:TextAlignmentOptions.MidlineLeft);
                if(i>0)LedgerEdge(head,cols[i]);
            }
            LedgerLine(head);
            string[] labels={"OpeningCash","Construction","Hiring","Demolition","BeforeBusiness","CashSales","CashSupport","CashCosts","CashAssetTax","CashIncomeTax","CashRefund","ClosingCash"};
            string[] notes={"計画前の繰越資金","建設・設備の支払","採用費（計画時に支払）","撤去・資材回収","営業開始時の資金","売上の入金","支援金の入金","営業費用の支払（採用費を除く）","固定資産税の支払","利益への税・納付","税の精算還付","月末資金"};
            // Positive amounts go to the In column and negative ones to Out; the zero rows
            // (opening, before business, closing) only show the balance. Operating costs subtract
            // hiring and fire repair because those have their own rows. Income tax splits by sign:
            // 300 gives a 300 outflow and no refund, while -300 gives no tax and a 300 refund.
            long[] flow={0,-f.construction,-f.hiring,f.demolition,0,r.Sales,r.support,-(r.CashOperatingExpenses-f.hiring-f.fireRepairCost),-f.propertyTax,-System.Math.Max(0,f.incomeTax),System.Math.Max(0,-f.incomeTax),0};
            if(hasRace)
            {
                var ls=new List<string>(labels); var ns=new List<string>(notes); var fs=new List<long>(flow);
                // Index 4 is just before BeforeBusiness, so stake and payout count toward the
                // balance at the start of business.
                ls.InsertRange(4,new[]{"RaceStake","RacePayout"}); ns.InsertRange(4,new[]{"馬券購入（計画時に支払）","馬券払戻（受取済み）"}); fs.InsertRange(4,new[]{-f.raceStake,f.racePayout});
                labels=ls.ToArray();notes=ns.ToArray();flow=fs.ToArray();
            }
            if(f.fireRepairCost>0)
            {
                var ls=new List<string>(labels); var ns=new List<string>(notes); var fs=new List<long>(flow);
                // The repair row goes between Hiring and Demolition; the operating row is found by
                // name because insertions move indices.
                ls.Insert(3,"FireRepairPaid"); ns.Insert(3,"被災施設の修繕（支払済）"); fs.Insert(3,-f.fireRepairCost); int operating=ls.IndexOf("CashCosts"); ns[operating]="営業費用（支払済分を除く）"; labels=ls.ToArray();notes=ns.ToArray();flow=fs.ToArray();
            }
            if(stockRows>0)
            { var ls=new List<string>(labels); var ns=new List<string>(notes); var fs=new List<long>(flow);
              // Placed just before ClosingCash with the sign flipped: inventoryDelta 5000 with no
              // loss is a 5000 outflow, and a delta of -2000 is a 2000 inflow.
              int p=ls.IndexOf("ClosingCash"); ls.Insert(p,"InventoryWorkingCapital"); ns.Insert(p,"備蓄の購入・取崩調整"); fs.Insert(p,-f.inventoryDelta-f.stockLoss); labels=ls.ToArray(); notes=ns.ToArray(); flow=fs.ToArray(); }
            if(loanRows>0)
            {
                var ls=new List<string>(labels); var ns=new List<string>(notes); var fs=new List<long>(flow);
                // Looks up the anchor row's position on every call, so earlier insertions cannot
                // misplace the new row.
                void LoanRow(string after,string label,string note,long amount){int p=ls.IndexOf(after);ls.Insert(p+1,label);ns.Insert(p+1,note);fs.Insert(p+1,amount);}
                if(f.loanDraw>0)LoanRow("BeforeBusiness","LoanDraw","借入金の受取",f.loanDraw);
                // Both calls anchor on the row just before ClosingCash, so interest goes in first
                // and principal lands between it and ClosingCash.
                if(f.loanRepayment>0){LoanRow(ls[ls.IndexOf("ClosingCash")-1],"LoanInterest","借入利息",-f.loanInterest);LoanRow(ls[ls.IndexOf("ClosingCash")-1],"LoanPrincipal","借入元金の返済",-f.loanRepayment);}
                labels=ls.ToArray();notes=ns.ToArray();flow=fs.ToArray();
            }
            // OpeningCash has a zero flow, so the first row shows the opening balance unchanged
            // and ClosingCash shows it plus every flow.
            long balance=f.openingCash;
            for(int i=0;i<labels.Length;i++)
            {
                // Rows start at 108, just below the header (76+32), and stack 32 apart; twelve
                // base rows end at 108+12*32=492.
                balance+=flow[i];bool strong=labels[i]=="OpeningCash" || labels[i]=="BeforeBusiness" || labels[i]=="ClosingCash"; var row=LedgerBox("Ledger"+labels[i],sheet,0,1,108+i*32f,32f,strong?LedgerTint:LedgerPaper);
                // An amount appears in only one column, so a zero flow shows a dash in both; a
                // negative balance is drawn in red.
                LedgerText("CashCode",row,(i+1).ToString("00"),0,.055f,13,false,TextAlignmentOptions.MidlineLeft,Muted); LedgerText("CashLabel",row,notes[i],.055f,.4f,17,strong); LedgerText("CashIn",row,flow[i]>0?"<mspace=0.55em>"+LedgerMoney(flow[i])+"</mspace>":"―",.4f,.6f,18,false,TextAlignmentOptions.MidlineRight); LedgerText("CashOut",row,flow[i]<0?"<mspace=0.55em>"+LedgerMoney(-flow[i])+"</mspace>":"―",.6f,.8f,18,false,TextAlignmentOptions.MidlineRight); LedgerText("CashBalance",row,"<mspace=0.55em>"+LedgerMoney(balance)+"</mspace>",.8f,1,18,strong,TextAlignmentOptions.MidlineRight,balance<0?Red:Ink); for(int j=1;j<5;j++)LedgerEdge(row,cols[j]); LedgerLine(row,strong);
            }
            // The note's top is 500 plus the same extras, which keeps it 8 below the last row
            // however many rows were spliced in.
            LedgerNote(sheet,"CashReconciliation","営業時の資金増減 "+LedgerMoney(r.SettlementCashChange)+" 円\n"+ (f.loanRepayment>0 ? "元金返済は資金支出、支払利息は費用です。" : "利益との差は償却・在庫増減・計画中の支払によります。"),500+(hasRace?64:0)+repairRows+stockRows+loanRows,56);
        }
        void TownFireSummary()
        {
            // Damaged buildings come from the save, not the report, so the notice can appear in a
            // month with no new fire.
            var r=LatestOperatingReport; var fire=r?.fire; var damaged=game.Save.buildings.Where(b=>b.fireDamaged).ToArray();
            // Nothing is drawn when there is neither a valid fire with events nor a damaged
            // building.
            if(!(fire?.Valid==true && fire.events?.Count>0) && damaged.Length==0)return;
            // Comparing with true covers a null report or a null fire record.
            string summary=(fire?.Valid==true && fire.events?.Count>0)
                ?StudyRules.Date(r.month)+"の火災："+string.Join("・",fire.events.Select(e=>StudyRules.Def(e.kind).name))+"\n緊急対応 "+StudyRules.Money(fire.responseCost)
                :"現在、火災で休業している施設があります。";
            FlowText(body,"TownFireSummary","<b>防火と施設の復旧</b>\n"+summary+"\n火災休業 "+damaged.Length+"軒。施設を選択して修繕できます。\n消防団の詰所を近い道でつなぐと防火に役立ちます。",17);
            foreach(var b in damaged)
            {
                // Each button clears the active tool, focuses the building, sets it as selected in
                // both the game state and the world, then closes the administration view.
                RectTransform repair=Row(body,"FireRecovery"+b.id,52); Button("LocateFire"+b.id,repair,StudyRules.Def(b.kind).name+"を確認・修繕　→",Vector2.zero,Vector2.one,new Vector2(8,5),new Vector2(-8,-5),()=>{game.Tool=null;game.World.Focus(b.id);game.Selected=b.id;game.World.Select(b.id);CloseAdministration();});
            }
        }
        void BuildGameMenuJournal(RectTransform c)
        {
            // The title is narrowed and inset so the stamp fits on its right.
            PaperModal(c);var title=c.Find("ModalTitle").GetComponent<TextMeshProUGUI>();title.rectTransform.offsetMin=new Vector2(70,-66);title.rectTransform.offsetMax=new Vector2(-240,-20);title.fontSize=30;
            JournalRule("MenuSpine",c,new(0,1),new(0,1),new(44,-64),new(51,-24),JournalRed);
            JournalText("MenuSubtitle",c,"宿と街の記録を、ここでひとまとめに。",new(0,1),Vector2.one,new(70,-95),new(-240,-65),17,JournalGrey);
            var stamp=PaperSheet("MenuStamp",c,new(1,1),Vector2.one,new(-192,-86),new(-44,-26),false);Text("MenuStampText",stamp,"メニュー",Vector2.zero,Vector2.one,new(6,6),new(-6,-6),20,JournalRed,TextAlignmentOptions.Center).fontStyle=FontStyles.Bold;
            var postcard=PaperSheet("MenuInnPostcard",c,new(0,1),new(0,1),new(44,-325),new(330,-116),false);
            // With raycastTarget off, the sketch does not catch clicks meant for widgets under it.
            var innSketch=Rect("MenuInnSketch",postcard,Vector2.zero,Vector2.one,new(10,30),new(-10,-10)).gameObject.AddComponent<StudySavePostcard>();innSketch.raycastTarget=false;
            JournalText("MenuPhotoCaption",postcard,"温泉街の覚え書き",Vector2.zero,new(1,0),new(14,2),new(-12,28),14,JournalGrey);
            JournalRule("MenuPhotoTape",postcard,new(.5f,1),new(.5f,1),new(-38,-7),new(38,6),new(.85f,.75f,.49f,.55f));
            // Auto-sizing between 17 and 26 lets long inn names shrink rather than overflow the
            // 282-wide box.
            var innName=JournalText("MenuInnName",c,StudySaveLibrary.CleanName(game.Save.innName),new(0,1),new(0,1),new(48,-373),new(330,-335),26,Green);innName.fontStyle=FontStyles.Bold;innName.enableAutoSizing=true;innName.fontSizeMin=17;innName.fontSizeMax=26;
            JournalText("MenuDate",c,StudyRules.Date(game.Save.month),new(0,1),new(0,1),new(48,-412),new(330,-379),22,Ink);
            // Phases are tested in order; outside the three named phases, month 0 tells
            // first-opening preparation apart from later months.
            string phase=game.Phase==StudyPhase.Operating?"営業中・ひと休み":game.Phase==StudyPhase.Results?"月末の振り返り":game.Phase==StudyPhase.Ending?"歩みの節目":game.Save.month==0?"開業の準備":"営業の準備";
            JournalText("MenuPhase",c,phase,new(0,1),new(0,1),new(48,-447),new(330,-415),17,JournalRed);
            // The icon value also names each ledger row, so the two rows must use different icons.
            MenuLedgerRow("手元資金",StudyRules.Money(game.Save.cash),StudyUiIcon.Coin,-467);
            MenuLedgerRow("宿の評判",game.Save.reputation+" / 100",27,-546);
            JournalRule("MenuGutter",c,new(0,0),new(0,1),new(354,165),new(356,-116),new(.6f,.53f,.38f,.18f));
            var resume=Button("Resume",c,game.Phase==StudyPhase.Operating?"営業へ戻る":"街へ戻る",new(0,1),Vector2.one,new(386,-176),new(-44,-116),CloseModal,true,JournalRed);PaperButton(resume);
            // Save and load close the menu before opening the save browser.
            MenuEntry("記録をつづる",-190,"MenuSave","記録を保存",18,()=>{CloseModal();ShowSave(false);},"MenuLoad","記録を読み込む",6,()=>{CloseModal();ShowSave(true);});
            MenuEntry("自分のペースで",-310,"MenuSettings","設定・キー割り当て",15,ShowSettings,"Help","遊び方",14,ShowHelp);
            MenuEntry("街の歩みを読む",-430,"MenuFinance","月次収支を見る",11,()=>ShowFinance(),"MenuAchievements","実績を見る",27,ShowAchievements);
            JournalRule("MenuFooterRule",c,Vector2.zero,new(1,0),new(44,151),new(-44,152),new(.6f,.53f,.38f,.24f));
            var note=Text("SaveNote",c,"手動保存10枠・自動保存あり\n営業途中の保存は、月初の計画から再開します。",Vector2.zero,new(1,0),new(48,88),new(-44,140),17,JournalGrey,TextAlignmentOptions.TopLeft);note.lineSpacing=3;
            JournalText("MenuSignature",c,"湯けむりリスタート",Vector2.zero,Vector2.zero,new(48,29),new(480,70),17,JournalGrey);
            var saveTitle=SettingsButton("ToTitle",c,"保存してタイトルへ　→",new(1,0),new(1,0),new(-385,26),new(-44,78),()=>ReturnToTitle(),false,true,false);PaperButton(saveTitle,false);StyleMenuJournalButton(saveTitle);
        }
        void MenuJournalEntry(string id,string label,int icon,Transform parent,Vector2 a,Vector2 b,System.Action action)
        {
            // The button gets an empty label; its icon and title are added as separate children.
            var buttonObject=SettingsButton(id,parent,"",new(0,1),new(0,1),a,b,action,false,true,false);PaperButton(buttonObject);StyleMenuJournalButton(buttonObject);
            var icn=Rect("MenuEntryIcon",buttonObject.transform,new(0,.5f),new(0,.5f),new(17,-19),new(55,19)).gameObject.AddComponent<StudyUiIcon>();icn.symbol=icon;icn.raycastTarget=false;
            var title=JournalText("MenuEntryTitle",buttonObject.transform,label,Vector2.zero,Vector2.one,new(69,8),new(-18,-8),21,Green);title.fontStyle=FontStyles.Bold;
        }
        void MenuEntry(string heading,int top,string nameA,string labelA,int iconA,System.Action actionA,string nameB,string labelB,int iconB,System.Action actionB)
        {
            // Widgets go into the modal's Card child, not a container passed in by the caller.
            var c=(RectTransform)modal.Find("Card");
            // The heading fills the 30 above each pair; the two buttons span 386–721 and 741–1076
            // and are 76 tall.
            JournalText("MenuHeading"+nameA,c,heading,new(0,1),new(0,1),new(390,top-30),new(1076,top),17,JournalRed);
            // Clicks go through OpenMenuChild along with the button's name rather than calling the
            // action directly.
            MenuJournalEntry(nameA,labelA,iconA,c,new(386,top-112),new(721,top-36),()=>OpenMenuChild(nameA,actionA));
            MenuJournalEntry(nameB,labelB,iconB,c,new(741,top-112),new(1076,top-36),()=>OpenMenuChild(nameB,actionB));
        }
        void MenuLedgerRow(string label,string value,int icon,int top)
        {
            // Each block is 72 tall, hanging down from top.
            var box=Rect("MenuLedger"+icon,modal.Find("Card"),new(0,1),new(0,1),new(44,top-72),new(330,top));
            var mark=Rect("MenuLedgerIcon",box,new(0,1),new(0,1),new(0,-28),new(26,-2)).gameObject.AddComponent<StudyUiIcon>();mark.symbol=icon;mark.raycastTarget=false;
            JournalText("MenuLedgerLabel",box,label,new(0,1),Vector2.one,new(34,-28),new(0,-2),16,JournalGrey);
            var amount=JournalText("MenuLedgerValue",box,value,Vector2.zero,Vector2.one,new(4,8),new(0,-32),24,Ink);amount.fontStyle=FontStyles.Bold;amount.enableAutoSizing=true;amount.fontSizeMin=17;amount.fontSizeMax=24;
            JournalRule("MenuLedgerRule",box,Vector2.zero,new(1,0),new(0,0),new(0,1),new(.6f,.53f,.38f,.24f));
        }
        /// <summary>
        /// Load mode and save mode are passed as two opposite flags.
        /// </summary>
        void ShowSave(bool load)=>RequestSaveBrowser(!load,load);
        void StyleMenuJournalButton(Button button)
        {
            var colors=button.colors;
            colors.normalColor=new(.94f,.94f,.88f);colors.highlightedColor=new(1,.96f,.84f);colors.selectedColor=new(1,.94f,.78f);colors.pressedColor=new(.87f,.8f,.65f);colors.disabledColor=new(.89f,.89f,.84f,.55f);
            // A zero-length cross-fade applies the tint for the current interactable state at
            // once, rather than waiting for the next state change.
            button.colors=colors;button.targetGraphic.CrossFadeColor(button.interactable?colors.normalColor:colors.disabledColor,0,true,true);
        }
        void GuestGroupReport(RectTransform content,MonthReport report)
        {
            // Totals are sums over the groups, so an empty list shows 0 groups and 0 people.
            var audit=report.town;int total=audit.groups.Sum(g=>g.groups),people=audit.groups.Sum(g=>g.visitors);
            // "#,0" adds thousands separators, so 12345 prints as 12,345 and zero still prints as
            // 0.
            FlowText(content,"GroupOverview",$"<b>{total:#,0}組・{people:#,0}人の街歩き</b>　街での消費 {StudyRules.Money(audit.revenue)}",21);
            FlowText(content,"GroupRuleNote","グループで旅の目的を共有し、個人の好み・予算・距離・混雑によって立寄り先が変わります。",17);
            // Sorting by kind keeps a stable order; the kind is cast to an index into PartyNames,
            // so every kind needs an entry there.
            foreach(var g in audit.groups.OrderBy(g=>g.kind))
            {
                RectTransform line=Row(content,"TravelGroup"+g.kind,154,Light);
                Text("GroupName",line,GuestPreferenceRules.PartyNames[(int)g.kind],new(0,1),new(.38f,1),new(13,-44),new(-8,-3),22,Green,TextAlignmentOptions.TopLeft).fontStyle=FontStyles.Bold;
                Text("GroupCount",line,$"{g.groups:#,0}組 / {g.visitors:#,0}人",new(.38f,1),new(.69f,1),new(8,-38),new(-8,-6),20,Ink,TextAlignmentOptions.MidlineRight);
                Text("GroupSpent",line,StudyRules.Money(g.spent),new(.69f,1),Vector2.one,new(8,-38),new(-13,-6),22,Ink,TextAlignmentOptions.MidlineRight).fontStyle=FontStyles.Bold;
                Text("GroupPurpose",line,"主な目的　"+GuestPreferenceRules.CommonPurpose(g),new(0,1),Vector2.one,new(13,-78),new(-13,-45),18,Green,TextAlignmentOptions.TopLeft);
                Text("GroupServices",line,GuestPreferenceRules.PopularServices(g),new(0,1),Vector2.one,new(13,-112),new(-13,-80),19,Ink,TextAlignmentOptions.TopLeft);
                // Counts of visits the group passed up, by reason: budget, time, full capacity and
                // noise.
                Text("GroupMisses",line,$"見送り　予算 {g.lostBudget}・時間 {g.lostTime}・満員 {g.lostCapacity}・にぎやかさ {g.lostNoise}",Vector2.zero,new(1,0),new(13,8),new(-13,37),16,Muted,TextAlignmentOptions.TopLeft);
            }
            FlowText(content,"GroupCountBasis","組数は街を訪れた同行グループです。施設利用は人ごとに数え、無料の立寄りも含みます。",16);
        }
        void GuestSummaryButton()
        {
            // Opens the guest report with null instead of a specific month's report.
            var panel=Row(body,"GuestSummaryLink",55,Gold);Button("GuestDetails",panel,"客層と街歩きの内訳　▶",Vector2.zero,Vector2.one,new(8,6),new(-8,-6),()=>ShowGuestReport(null),true);
        }
    }
}
