/*
 * Builds the HUD's guest report modal and its help book, plus the helpers that place rects, panels
 * and text inside them. The guest report first passes the given month report through
 * RecordedReport. It then fills a scroll view from the town's cohorts, as age-share bars and
 * per-cohort text. Its tab buttons flip the shared guestReportGroups flag and rebuild the whole
 * modal by calling ShowGuestReport again. The help book saves the settings screen's page, key
 * group, scroll and origin before opening, so that closing can restore them, and
 * SelectHelpBookPage clears and refills one shared content area per topic. Rect, Panel and Text
 * all parent through ButtonContent, so children of a button with a lifted face are placed on that
 * face.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

namespace DralaRo
{
    public sealed partial class StudyHud : MonoBehaviour
    {
        public Canvas Canvas { get; private set; }
        /// <summary>
        /// A modal that exists but whose object is inactive counts as closed.
        /// </summary>
        public bool ModalOpen => modal != null && modal.gameObject.activeSelf;
        public void ShowGuestReport(MonthReport report = null)
        {
            // The report may come back null; the rest copes through null-conditional access and
            // the saved flag.
            report = RecordedReport(report);
            var root = Modal("お客さんと街の相性", 1120, 820);
            ReportMasthead(root, 26);
            var town=report?.town;
            // Saved means only that some report exists, not that it holds guest data.
            bool saved=report!=null;
            Text("GuestReportPeriod", root, saved?"営業実績　"+StudyRules.Date(report.month):"営業実績はまだありません",new Vector2(0,1),Vector2.one,new Vector2(30,-107),new Vector2(-30,-75),21,Green,TextAlignmentOptions.TopLeft);
            // The group view needs both the stored flag and preference version 1. If the flag is
            // true for an older town, this falls back to the age view but keeps the flag for later
            // reports.
            bool groups=guestReportGroups&&town?.preferenceVersion==1;
            // Each tab sets the flag and rebuilds the modal from the same report, so no state is
            // patched in place.
            var tabAge=Button("GuestTabAge",root,"年代・性別",new Vector2(0,1),new Vector2(0,1),new Vector2(28,-164),new Vector2(315,-118),()=>{guestReportGroups=false;ShowGuestReport(report);});
            var tabGroups=Button("GuestTabGroups",root,"旅行グループ",new Vector2(0,1),new Vector2(0,1),new Vector2(329,-164),new Vector2(616,-118),()=>{guestReportGroups=true;ShowGuestReport(report);},town?.preferenceVersion==1);
            SetButtonSelected(tabAge,!groups);SetButtonSelected(tabGroups,groups);
            var content=Scroll("GuestReportScroll",root,new Vector2(26,92),new Vector2(-26,-176));
            // Cohort data is usable only with guest version 1 and a non-null cohort list. Without
            // it, the message depends on whether any report exists at all.
            if(town?.guestVersion!=1||town.cohorts==null)
            {
                FlowText(content,"NoGuestRecords",report==null?"営業実績はまだありません。営業後に客層と街歩きの記録を確認できます。":"この月の客層記録はありません。",21);
                SafetyGuestSummary(content,town,saved);
            }
            else if(groups)GuestGroupReport(content,report);
            else
            {
                // Total visits are the sum over cohorts, and the #,0 format groups thousands, e.g.
                // 12345 shows as 12,345.
                FlowText(content,"GuestOverview",$"<b>延べ来訪 {town.cohorts.Sum(g=>g.visitors):#,0}人</b>\u3000宿泊 {town.overnightVisitors:#,0}人泊 ／ 日帰り {town.dayVisitors:#,0}人\n街での支出 {StudyRules.Money(town.revenue)}\u3000途中の休憩 {town.restVisits}回",20);SafetyGuestSummary(content,town,saved);
                // The transport line appears only when the data is valid and brought at least one
                // visitor.
                if(town.transport?.Valid==true&&town.transport.TotalVisitors>0)FlowText(content,"TransportGuestSummary",$"<b>交通整備による日帰り追加</b>\nバス {town.transport.busVisitors:#,0}人・自家用車 {town.transport.carVisitors:#,0}人（車両と客は代表表示）。",18);
                // This total is the denominator for every age share below.
                int visitors=town.cohorts.Sum(g=>g.visitors);
                // Ages 0 to 2 index AgeNames and the three-colour array, so each band has a name
                // and a colour.
                for(int age=0;age<3;age++)
                {
                    // The enum is cast to int to match the loop index. For example, 250 of 1000
                    // visitors gives 25%, and the bar fill reaches anchor x 0.25.
                    int v=town.cohorts.Where(g=>(int)g.age==age).ToArray().Sum(g=>g.visitors);
                    var row=Row(content,"GuestAgeBar"+age,63,Light);
                    Text("Age",row,GuestSegments.AgeNames[age],Vector2.zero,Vector2.one,new Vector2(12,20),new Vector2(-160,-8),20,Green).fontStyle=FontStyles.Bold;
                    Text("Count",row,$"{v:#,0}人　{(visitors>0?(float)v/visitors:0):P0}",Vector2.zero,Vector2.one,new Vector2(12,5),new Vector2(-14,-28),16,Ink,TextAlignmentOptions.Right);
                    var track=Panel("ShareTrack",row,Vector2.zero,Vector2.one,new Vector2(110,11),new Vector2(-190,-37),new Color(0.83f,0.83f,0.71f));
                    // The fill's anchor max x is the share, and zero offsets make its width that
                    // fraction of the track. With zero visitors the width is 0, not a division by
                    // zero.
                    Panel("Share",track,Vector2.zero,new Vector2(visitors>0?(float)v/visitors:0,1),Vector2.zero,Vector2.zero,new[]{new Color(0.81f,0.58f,0.27f),Green,new Color(0.44f,0.57f,0.68f)}[age]);
                }
                // Version 1 towns get a general note; older towns get fixed age-group
                // descriptions.
                FlowText(content,"GuestNeeds",town.preferenceVersion==1?"年代は傾向の一つです。同行者との目的と、それぞれの好みが施設選びに重なります。":"<b>若年</b>　手頃な食べ歩き・遊び。価格に敏感。\n<b>就労世代</b>　食事・貸切風呂・買物。短い時間を有効に。\n<b>高齢</b>　温泉・静かな散策。道沿いの休憩が遠出を支えます。",19);
                foreach(var c in town.cohorts)
                {
                    // The average is shown only when the cohort has visitors; otherwise a dash.
                    string avg=c.visitors>0?StudyRules.Money(c.spent/c.visitors):"―";
                    // The object name joins the age and gender numbers, e.g. age 1 with gender 0
                    // gives Cohort10.
                    FlowText(content,"Cohort"+(int)c.age+(int)c.gender,$"<size=24><b>{c.Label}</b></size>　{c.visitors:#,0}人\n宿泊 {c.overnight} ／ 日帰り {c.day}　街で購入 {c.buyers}人\n支出 {StudyRules.Money(c.spent)} ／ 1人平均 {avg}\n施設利用 {c.visits}回・途中の休憩 {c.restVisits}回　街歩き満足 {(c.visitors>0?c.satisfaction.ToString():"―")} / 100\n<color=#95512F>見送り</color>　予算 {c.lostBudget}・時間 {c.lostTime}・徒歩 {c.lostWalk}\n満員 {c.lostCapacity}・外湯枠 {c.lostBath}・にぎやかさ {c.lostNoise}・行き先 {c.lostUnavailable}\n「{c.feedback}」",20);
                }
                FlowText(content,"GuestActions","<b>次に試せること</b>\n徒歩の見送り：道沿いにベンチ・足湯・東屋を置く。\n予算や時間不足：近くに手頃で短時間の店を足す。\n静けさ：遊技場と温泉・散策の場所を離す。\n外湯枠：方針で男女の受付枠を調整、または貸切風呂を用意。\n年代の集客：宣伝対象を選んで広告を実施。",20);
            }
            // Closing during the Results phase reopens the last results, so the report returns to
            // the screen it came from.
            Button("CloseGuestReport",root,"街へ戻る",Vector2.zero,new Vector2(0,0),new Vector2(28,25),new Vector2(270,75),()=>{CloseModal();if(game.Phase==StudyPhase.Results&&game.Last!=null)ShowResults(game.Last);});
            // The rebuild makes the scroll content size match the rows just added, not on the next
            // frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);
        }
        /// <summary>
        /// Adds a link only when the recorded report has guest version 1 data; otherwise the
        /// results screen gets no row.
        /// </summary>
        void GuestMonthRow(RectTransform content,MonthReport r)
        {
            r=RecordedReport(r);
            if(r?.town?.guestVersion!=1)return;
            var row=Row(content,"GuestMonthLink",72,Light);
            Button("ResultGuests",row,"客層別の支出・感想を見る　▶",Vector2.zero,Vector2.one,new Vector2(12,10),new Vector2(-12,-10),()=>ShowGuestReport(r));
        }
        /// <summary>
        /// Maps the current tutorial step to a help page index. Operate and Review share page 4,
        /// and no save, no tutorial or any other step gives page 0.
        /// </summary>
        int TutorialReferencePage()
        {
            switch(game.Save?.tutorial?.step)
            {
                case TutorialStep.BuildRoom: return 1;
                case TutorialStep.ConnectRoom: return 2;
                case TutorialStep.Operate:
                case TutorialStep.Review: return 4;
                default: return 0;
            }
        }
        void ShowHelpBook(int page)
        {
            // These values are read before Modal runs, since opening a new modal can change the
            // settings state they come from.
            bool fromSettings=settingsOpen;
            int returnPage=settingsPage, returnGroup=keyGroup;
            // Without a settings list, the saved scroll is 1, the top.
            float returnScroll=fromSettings&&settingsList!=null?settingsList.GetComponentInParent<ScrollRect>().verticalNormalizedPosition:1f;
            string origin=menuOriginEntry;
            var root=Modal("温泉街づくりの手引き",1160,820);
            helpOpen=true;helpBookCard=root;PaperModal(root);
            // The return callback is set only when the book was opened from settings. It restores
            // the origin entry, page, key group and scroll, then focuses the HowTo control.
            if(fromSettings)helpReturn=()=>{menuOriginEntry=origin;ShowSettingsPage(returnPage,returnGroup);settingsList.GetComponentInParent<ScrollRect>().verticalNormalizedPosition=returnScroll;FocusModalControl("HowTo");};
            var title=root.Find("ModalTitle").GetComponent<TextMeshProUGUI>();
            // The title is narrowed on the right to leave room for the stamp sheet.
            title.rectTransform.offsetMin=new Vector2(70,-66);title.rectTransform.offsetMax=new Vector2(-240,-20);title.fontSize=30;
            JournalRule("HelpSpine",root,new Vector2(0,1),new Vector2(0,1),new Vector2(44,-64),new Vector2(51,-24),JournalRed);
            JournalText("HelpSubtitle",root,"いま知りたい操作だけ、ひとつずつ。",new Vector2(0,1),Vector2.one,new Vector2(70,-95),new Vector2(-240,-65),17,JournalGrey);
            var stamp=PaperSheet("HelpStamp",root,new Vector2(1,1),Vector2.one,new Vector2(-192,-86),new Vector2(-44,-26));
            Text("HelpStampText",stamp,"操作手帳",Vector2.zero,Vector2.one,new Vector2(6,6),new Vector2(-6,-6),20,JournalRed,TextAlignmentOptions.Center).fontStyle=FontStyles.Bold;
            // Seven topic tabs are stacked 62 units apart. For example, i = 2 gives y = -243, so
            // that tab spans -293 to -243.
            for(int i=0;i<7;i++)
            {
                // idx is copied so each click lambda captures its own page, not the final loop
                // value.
                int idx=i;float y=-119-i*62;
                var c=SettingsButton("HelpTopic"+i,root,(i+1).ToString("00")+"　"+HelpBookTopics[i],new Vector2(0,1),new Vector2(0,1),new Vector2(44,y-50),new Vector2(290,y),()=>SelectHelpBookPage(idx));
                PaperButton(c,true);helpBookTabs[i]=c;
            }
            JournalRule("HelpGutter",root,new Vector2(0,0),new Vector2(0,1),new Vector2(318,113),new Vector2(320,-119),new Color(0.6f,0.53f,0.38f,0.18f));
            Rect("HelpInnSketch",root,Vector2.zero,Vector2.zero,new Vector2(62,126),new Vector2(272,245)).gameObject.AddComponent<StudySavePostcard>().raycastTarget=false;
            helpBookHeading=JournalText("HelpPageHeading",root,"",new Vector2(0,1),Vector2.one,new Vector2(350,-161),new Vector2(-44,-116),26,Green);helpBookHeading.fontStyle=FontStyles.Bold;
            helpBookContent=Scroll("HelpScroll",root,new Vector2(340,124),new Vector2(-44,-179));
            JournalRule("HelpFooter",root,Vector2.zero,new Vector2(1,0),new Vector2(44,105),new Vector2(-44,106),new Color(0.6f,0.53f,0.38f,0.24f));
            JournalText("HelpFooterNote",root,"キー表記は現在の割り当てです。変更はメニュー → 設定 → 操作。",Vector2.zero,new Vector2(1,0),new Vector2(48,70),new Vector2(-44,100),16,JournalGrey);
            var help=Button("TutorialHelp",root,"最初の1か月の案内",Vector2.zero,Vector2.zero,new Vector2(44,20),new Vector2(380,64),ShowTutorialHelp,true,JournalRed);PaperButton(help,false);
            var close=SettingsButton("CloseHelp",root,"戻る",new Vector2(1,0),new Vector2(1,0),new Vector2(-232,20),new Vector2(-44,64),CloseHelp);PaperButton(close,false);
            // Page selection runs before focus so the tabs are already coloured when the close
            // button takes focus.
            SelectHelpBookPage(page);FocusModalControl("CloseHelp");
        }
        void ShowTutorialHelp()
        {
            // && binds tighter than ||. The help closes when a tutorial is already active outside
            // the title screen, or when in Planning and StartTutorial succeeds. StartTutorial is
            // called only if the first test fails.
            if(game.Phase!=StudyPhase.Title&&TutorialRules.Active(game.Save)||game.Phase==StudyPhase.Planning&&game.StartTutorial()){CloseModal();Refresh();return;}
            // Otherwise an explanation is chosen in order: on the title screen, tutorial
            // completed, demo period over, or wrong time of month.
            Info("最初の1か月の案内",game.Phase==StudyPhase.Title?"街を始めると、最初の1か月の案内を開けます。":game.Save.tutorial?.completed==true?"最初の1か月の案内は終えています。\n操作はこの手引きの各項目で確かめられます。":
                StudyDemo.Complete(game.Save)?"体験版の営業期間を終えたため、案内は開けません。":"案内は月初の計画中に開けます。\n今月の営業を終えてから開いてください。");
        }
        void SelectHelpBookPage(int page)
        {
            // The page is clamped to the seven tabs, e.g. 9 becomes 6, the mode-specific page.
            helpBookPage=Mathf.Clamp(page,0,6);
            Clear(helpBookContent);
            for(int i=0;i<helpBookTabs.Length;i++)
            {
                var b=helpBookTabs[i];
                var colors=b.colors;bool selected=i==helpBookPage;
                colors.normalColor=selected?new Color(1,.94f,.78f):new Color(.94f,.94f,.88f);
                colors.selectedColor=new Color(.94f,.86f,.68f);
                colors.highlightedColor=new Color(1,.96f,.84f);
                colors.pressedColor=new Color(.87f,.8f,.65f);
                b.colors=colors;
                // Changing colors does not repaint the current state, so a zero-length crossfade
                // applies the new normal colour at once.
                b.targetGraphic.CrossFadeColor(colors.normalColor,0,true,true);
                b.GetComponentInChildren<TextMeshProUGUI>().color=selected?JournalRed:Green;
                // The stripe is looked up on the button's content face. Tabs without one simply
                // skip it.
                var stripe=ButtonContent(b.transform).Find("SelectedStripe");
                if(stripe!=null){stripe.gameObject.SetActive(selected);stripe.GetComponent<Image>().color=JournalRed;}
            }
            helpBookHeading.text=(helpBookPage+1).ToString("00")+"  /  "+HelpBookTopics[helpBookPage];
            FlowText(helpBookContent,"Help",HelpBookCopy(helpBookPage),20);
            // Only the first page appends the live key list, built from the current bindings each
            // time the page is shown.
            if(helpBookPage==0)FlowText(helpBookContent,"KeyReference","<b>現在のキー一覧</b>\n"+string.Join("\n",StudyKeyBindings.Definitions.Select(d=>d.label+"："+StudyKeyBindings.Name(d.command))),18);
            // Canvases update before the layout rebuild so the new text has its size, and the
            // scroll is then reset to the top.
            Canvas.ForceUpdateCanvases();LayoutRebuilder.ForceRebuildLayoutImmediate(helpBookContent);
            helpBookContent.GetComponentInParent<ScrollRect>().verticalNormalizedPosition=1f;
        }
        string HelpBookCopy(int page)
        {
            // Key names are read when the page text is built, so rebinding shows on the next page
            // selection.
            string K(StudyCommand command)=>StudyKeyBindings.Name(command);
            switch(page)
            {
                case 0:return $"<b>まず宿の周りを見てみよう</b>\nホイールで拡大・縮小。右ドラッグで視点を移動します。{K(StudyCommand.TurnLeft)} / {K(StudyCommand.TurnRight)} で視点を回転。迷ったら「宿へ」または {K(StudyCommand.Home)} で戻れます。\n\n<b>操作は、その場で少しずつ</b>\n左クリックで選択・建設。Esc は建設の解除、画面を閉じる、メニューの順に働きます。\n\n<b>最初は1室だけ増やそう</b>\n下の「最初の1か月の案内」から、建設 → 接続 → 営業 → 結果を順に試せます。案内中の「操作手帳」では、その手順の説明を開きます。";
                case 1:return $"<b>① 種類を選ぶ</b>\n「建てる」または {K(StudyCommand.Build)} →「旅館の増改築」「温泉街の整備」→ 用途。建物を選び、建設費・月の維持費・効果を確認して「この施設を建てる」。検索や予算の絞り込みも使えます。\n\n<b>② 入口を見て置く</b>\n半透明の見本と入口の印を確認。緑なら配置可能、赤なら配置できません。{K(StudyCommand.RotateBuilding)} で向きを変え、左クリックで確定。赤いときは画面の理由を確認します。\n\n<b>③ 失敗したら戻す</b>\nEsc で選択を解除。「建設を戻す」で同じ準備月の直近20件まで取り消せます。営業開始・手動保存・読込・タイトル移動で履歴は終了します。撤去では回収額を確認してください。";
                case 2:return "<b>館内と屋外を分ける</b>\n客室は「屋内の通路」で玄関へ。街の店舗は屋外の「街路」に接続します。道路は車用です。未接続の施設は、建てただけでは営業に使えません。\n\n<b>道や柵はドラッグで連続配置</b>\n選んで左ボタンを押し、直線に引いて離すと確定。途中で曲げず、曲がり角から引き直します。予告の色・配置数・合計費用を確認。取消はEscです。\n\n<b>上階へ増築する</b>\n"+K(StudyCommand.Interior)+" で外観／室内、"+K(StudyCommand.Floor1)+" / "+K(StudyCommand.Floor2)+" / "+K(StudyCommand.Floor3)+" で階層を切り替えます。選んだ施設はそのまま。上階は下の支えと、玄関から通じる階段・通路が必要です。橋は岸と岸をつなぐ水上の設備です。";
                case 3:return "<b>最初は標準のまま、1か月試す</b>\n客室・食事・温泉が接続されていれば、すべての設定を変えずに営業できます。結果を見て、翌月に1つだけ変えて比べましょう。\n\n<b>経営方針と広報は別の仕事</b>\n「経営方針」でお手頃・標準・上質を選び、必要なら料金やサービスを個別調整。「広報」で客層に合う宣伝や企画を選びます。客を呼んでも、定員・予算・提供能力が合わなければ利用にはつながりません。\n\n<b>人手を整える</b>\n従業員の管理には、玄関につながる事務室が必要です。担当の不足を確認し、配置や採用条件、福利厚生を調整します。先に設備を増やしすぎず、維持費と人件費も確認しましょう。";
                case 4:return $"<b>営業を始める</b>\n「営業を眺める」で客の動きを見ます。{K(StudyCommand.Pause)} で停止／再開、{K(StudyCommand.Speed)} で速度変更。「月末へ」で省略しても、「結果まで営業する」でも精算は同じです。表示する人物は月の客の代表例です。\n\n<b>月末は、この順番で読む</b>\n① 客室の稼働：何人泊まったか。人泊は1人が1泊する量。\n② 収支：売上だけでなく、費用・税金を引いた利益を確認。建設などの支払いもあるため、手元資金の増減とは別です。\n③「原因と対応を見る」：未接続、人手不足、料金などを確認。\n\n<b>翌月に1つ直して比べる</b>\n「翌月の準備へ」で建設・方針・担当を見直します。同じ条件を続けたいときは「翌月も結果まで営業」。部屋の種類別利用は帳簿で確認できます。";
                case 5:return $"<b>記録する・再開する</b>\n右上の保存、または {K(StudyCommand.Save)} から営業日誌へ。手動は10枠。記録先を選び、宿名・月・資金を見て保存します。「つづきから」では最新・手動・自動の記録を選べます。\n\n<b>営業途中の保存に注意</b>\n営業途中を保存しても、読込時は月初の計画から再開します。画面の客の移動途中までは保存しません。「保存してタイトルへ」でゲームを中断できます。\n\n<b>遊びやすく設定する</b>\nメニュー → 設定 →「画面」「操作」「ゲーム」。解像度は候補を選んで「適用」、確認しなければ元に戻ります。キー変更は重複時に交換できます。設定は自動保存です。";
                // Any page past 5 lands here, and the text is picked by mode in order: survival,
                // sandbox, then the standard contest.
                default:
                    if (SurvivalRules.Active(game.Save))
                        return $"<b>この街はサバイバル</b>\n最初の{3}か月は準備期間。その後は月ごとの脱落審査、最後に決勝を行います。今月の審査条件と順位は大会画面で確認してください。\n\n<b>料金・客層・投資を組み合わせる</b>\n集客だけでは勝てません。狙う客層に合うサービスを実際に提供し、資金を残しながら部門点を伸ばします。\n\n<b>比べるのは実績</b>\n月末の採点・稼働・利益を見て、不足している部門を1つ改善します。";
                    if (game.Save?.sandbox == true)
                        return "<b>この街は自由建築</b>\n通常の3年間の優勝を目指すモードではありません。好きな施設や配置を試し、営業の動きと結果を確認できます。\n\n<b>試す条件は1つずつ</b>\n施設を足す、料金を変える、担当を変える。記録を分けて比べると、効果が分かりやすくなります。";
                    return $"<b>3年間で、よりよい宿へ</b>\n品評会ではライバルと6部門・総合600点で競います。3か月ごとの審査を手掛かりに、最終3か月の平均で総合1位、資金0円以上を目指します。同点は同率です。\n\n<b>自分の弱い部門を知る</b>\n右側の品評会で順位と採点を確認。部門を押すと内訳・改善方法が見られます。全国の旅館一覧とは別に、品評会の対戦相手と順位を見てください。\n\n<b>上質だけが正解ではない</b>\nお手頃・標準・上質は、約束したサービスを提供できたかで審査されます。客層・料金・人員・設備を合わせ、月末の点数と利益を比べましょう。";
            }
        }
        static Transform ButtonContent(Transform parent)
        {
            // A null parent returns null; a parent without a lift or with no face returns itself.
            var lift = parent != null ? parent.GetComponent<StudyUiLift>() : null;
            return lift != null && lift.face != null ? lift.face : parent;
        }
        RectTransform Rect(string name, Transform parent, Vector2 min, Vector2 max, Vector2 a, Vector2 b)
        {
            var go=new GameObject(name,typeof(RectTransform));
            // worldPositionStays is false, so the offsets below are taken in the parent's local
            // space.
            var rt=(RectTransform)go.transform;rt.SetParent(ButtonContent(parent),false);
            rt.anchorMin=min;rt.anchorMax=max;
            // On a collapsed axis the pivot matches the anchor, otherwise it is centred. For
            // example, min (0,1) and max (0,1) give pivot (0,1), while min (0,1) and max (1,1)
            // give (0.5,1).
            rt.pivot=new Vector2(min.x==max.x?min.x:.5f,min.y==max.y?min.y:.5f);
            rt.offsetMin=a;rt.offsetMax=b;return rt;
        }
        RectTransform Panel(string name,Transform parent,Vector2 min,Vector2 max,Vector2 a,Vector2 b,Color color)
        {
            var rt=Rect(name,parent,min,max,a,b);
            var img=rt.gameObject.AddComponent<Image>();img.color=color;
            // An image inside a button gets no raycast target of its own, while standalone panels
            // keep one.
            img.raycastTarget = rt.GetComponentInParent<Button>() == null;
            // Structural names such as Modal, Header and Viewport skip Decorate. Card,
            // Construction, Management and ViewControls pass true as its second argument.
            if (name != "Modal" && name != "Header" && name != "Footer" && name != "Viewport" && name != "Divider") Decorate(rt, name == "Card" || name == "Construction" || name == "Management" || name == "ViewControls");
            return rt;
        }
        TextMeshProUGUI Text(string name,Transform parent,string value,Vector2 min,Vector2 max,Vector2 a,Vector2 b,int size=20,Color? color=null,TextAlignmentOptions align=TextAlignmentOptions.TopLeft)
        {
            var t=Rect(name,parent,min,max,a,b).gameObject.AddComponent<TextMeshProUGUI>();
            // The shared UI font falls back to the game font, and the colour defaults to Ink.
            t.font=uiFont!=null?uiFont:game.Font;t.text=value;t.fontSize=size;t.color=color??Ink;
            // Text never takes raycasts, so labels laid over buttons or panels do not catch their
            // clicks.
            t.alignment=align;t.raycastTarget=false;t.textWrappingMode=TextWrappingModes.Normal;t.lineSpacing=5;return t;
        }
    }
}
