/*
 * Builds and navigates the hot-spring competition modal: the results ranking, the latest score
 * sheet, the per-inn breakdown and the end-of-game screen. ShowCompetition picks the newest month
 * report with a valid assessment, asks InnCompetition for a review of it, and from that chooses
 * the empty state, the score cards, or a certificate plus ranking table. It resets the leagueOpen,
 * leagueEntryOpen and leagueCategory fields on every rebuild, and CloseCompetition reads them to
 * step back one level before restoring the results, ending or town screen. Every visual piece
 * comes from AwardArt and AwardText, which wrap the shared Rect and Text helpers.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DralaRo
{
    public sealed partial class StudyHud : MonoBehaviour
    {
        /// <summary>
        /// Delegates entirely to CreateReceptionGoal; no separate league button is built here.
        /// </summary>
        void CreateLeagueButton()=>CreateReceptionGoal();

        /// <summary>
        /// Delegates entirely to RefreshReceptionGoal, so the badge shows the reception goal's
        /// state.
        /// </summary>
        void RefreshLeagueBadge()=>RefreshReceptionGoal();

        /// <summary>
        /// Back navigation runs one level at a time: an open inn breakdown returns to the ranking
        /// view, a selected category returns to the score cards, and only then is the modal left
        /// for the screen that matches the game phase.
        /// </summary>
        void CloseCompetition()
        {
            if(leagueEntryOpen){ShowCompetition(false);return;}
            if(leagueCategory>=0){ShowCompetition(true);return;}
            leagueOpen=false;
            // Results prefer the pending report and fall back to the last one when Pending is
            // null.
            if(game.Phase==StudyPhase.Results)ShowResults(game.Pending??game.Last);
            else if(game.Phase==StudyPhase.Ending)ShowEnding();
            else CloseModal();
        }

        /// <summary>
        /// Only the player's entry uses the saved inn name, with a default label when that name is
        /// null, empty or whitespace; rival entries keep their own name.
        /// </summary>
        string LeagueInnName(InnLeagueEntry entry)
        {
            if(!entry.player)return entry.name;
            return string.IsNullOrWhiteSpace(game.Save.innName)?"あなたの旅館":game.Save.innName;
        }

        /// <summary>
        /// Returns the fallback when the array is null, the index is out of range, or the chosen
        /// element is blank, so callers need no bounds checks.
        /// </summary>
        static string AssessmentText(string[] values,int index,string fallback)
        {
            return values!=null&&index>=0&&index<values.Length&&!string.IsNullOrWhiteSpace(values[index])?values[index]:fallback;
        }

        /// <summary>
        /// Labels the three-month window ending at end. For end=6: start=3 and firstReport=5,
        /// giving Date(3) followed by CalendarMonth(5). For end=2: start is clamped to 0 and
        /// firstReport is 1.
        /// </summary>
        static string LeaguePeriod(int end)
        {
            int start=Mathf.Max(0,end-3);
            int firstReport=Mathf.Max(start,end-1);
            return StudyRules.Date(start)+"～"+StudyRules.CalendarMonth(firstReport)+"月";
        }

        /// <summary>
        /// An inn counts as tied when any other entry has the same rank number, and the tie marker
        /// is then put before the place.
        /// </summary>
        static string LeagueRank(InnLeagueReview review,InnLeagueEntry entry)
        {
            bool tied=review.entries.Count(other=>other.rank==entry.rank)>1;
            return (tied?"同率 ":"")+"第"+entry.rank+"位";
        }

        /// <summary>
        /// Returns the latest month whose assessment is valid, or null when no such report exists.
        /// This null is what drives the empty state in ShowCompetition.
        /// </summary>
        MonthReport CompetitionCurrentReport()
        {
            return game.Save.history.Where(r=>r.assessment?.Valid==true).OrderBy(r=>r.month).LastOrDefault();
        }

        /// <summary>
        /// A null report yields false. Otherwise only the recorded copy returned by RecordedReport
        /// decides, not the report that was passed in.
        /// </summary>
        bool CompetitionActual(MonthReport report)
        {
            MonthReport recorded=report==null?null:RecordedReport(report);
            return recorded?.assessment?.Valid==true;
        }

        string CompetitionReportLabel(MonthReport report)
        {
            return report==null?"営業実績はまだありません":StudyRules.Date(report.month)+" ・ 営業実績";
        }

        /// <summary>
        /// Creates a positioned rect and attaches a StudyAwardOrnament drawn in the ink colour. The
        /// accent defaults to Gold.
        /// </summary>
        RectTransform AwardArt(string name,Transform parent,AwardOrnamentKind kind,Vector2 min,Vector2 max,Vector2 a,Vector2 b,Color ink,Color? accent=null)
        {
            RectTransform rect=Rect(name,parent,min,max,a,b);
            StudyAwardOrnament ornament=rect.gameObject.AddComponent<StudyAwardOrnament>();
            ornament.kind=kind;
            ornament.color=ink;
            ornament.accent=accent??Gold;
            // Ornaments sit over clickable rows and buttons, so raycasts are turned off to let
            // clicks pass through.
            ornament.raycastTarget=false;
            // Marks the mesh for a rebuild so the kind and colours set above are used on the next
            // draw.
            ornament.SetVerticesDirty();
            return rect;
        }

        TextMeshProUGUI AwardText(string name,Transform parent,string text,Vector2 min,Vector2 max,Vector2 a,Vector2 b,int size,Color ink,TextAlignmentOptions alignment=TextAlignmentOptions.Center)
        {
            TextMeshProUGUI tmp=Text(name,parent,text,min,max,a,b,size,ink,alignment);
            // Zero line spacing keeps multi-line labels, such as the vertical seal text, tight.
            tmp.lineSpacing=0;
            return tmp;
        }

        public void ShowCompetition(bool details=false)
        {
            // Survival mode replaces the whole competition view with its own board.
            if(SurvivalRules.Active(game.Save)){ShowSurvivalBoard(details);return;}
            MonthReport currentReport=CompetitionCurrentReport();
            InnLeagueReview reviewRaw=currentReport==null?null:InnCompetition.Review(game.Save,currentReport);
            bool hasCurrentReport=currentReport!=null;
            bool scored=reviewRaw!=null&&reviewRaw.samples>0;
            // With a report but no scored samples the ranking tab is disabled, so the score-card
            // view is forced.
            if(hasCurrentReport&&!scored)details=true;
            bool ending=game.Phase==StudyPhase.Ending;
            // The final review applies only outside the sandbox, once the game has reached its
            // last month and the review window ends on that month. The champion flag also needs an
            // official review.
            bool final=!game.Save.sandbox&&game.Save.month>=StudyRules.LastMonth&&
                reviewRaw!=null&&reviewRaw.endMonth==StudyRules.LastMonth;
            bool champion=final&&reviewRaw.official&&InnCompetition.Champion(game.Save);
            RectTransform card=Modal("山里温泉品評会",1240,820);
            // These three fields describe the view that has just been built. Resetting them here
            // means CloseCompetition always sees the top level of the modal after any rebuild.
            leagueOpen=true;
            leagueEntryOpen=false;
            leagueCategory=-1;
            // The generic modal title and divider are hidden because a custom crest, heading and
            // rule replace them.
            card.Find("ModalTitle").gameObject.SetActive(false);
            card.Find("Divider").gameObject.SetActive(false);
            AwardArt("LeagueCrest",card,AwardOrnamentKind.Laurel,new Vector2(0,1),new Vector2(0,1),new Vector2(28,-67),new Vector2(78,-17),Green);
            TextMeshProUGUI title=AwardText("LeagueHeading",card,"山里温泉品評会",new Vector2(0,1),new Vector2(.55f,1),new Vector2(90,-65),new Vector2(-10,-15),30,Green,TextAlignmentOptions.MidlineLeft);
            ReceptionHeading(title);
            string review=hasCurrentReport?(details?CompetitionReportLabel(currentReport):InnCompetition.ReviewName(reviewRaw)):"未審査";
            AwardText("ReviewName",card,review,new Vector2(.55f,1),Vector2.one,new Vector2(0,-61),new Vector2(-30,-22),18,Muted,TextAlignmentOptions.MidlineRight);
            FlatPaper("LeagueHeaderRule",card,new Vector2(0,1),Vector2.one,new Vector2(26,-77),new Vector2(-26,-75),Green);
            // The ranking tab is enabled only when the review has samples. The score tab needs a
            // current report, and the national guide is always enabled.
            UnityEngine.UI.Button result=Button("LeagueRanking",card,"結果発表",new Vector2(0,1),new Vector2(0,1),new Vector2(26,-139),new Vector2(408,-94),
                ()=>ShowCompetition(false),scored);
            SetButtonSelected(result,scored&&!details);
            UnityEngine.UI.Button actuals=Button("LeagueScores",card,"直近の審査票",new Vector2(0,1),new Vector2(0,1),new Vector2(428,-139),new Vector2(810,-94),
                ()=>ShowCompetition(true),hasCurrentReport);
            SetButtonSelected(actuals,hasCurrentReport&&details);
            Button("NationalGuide",card,"全国の宿 1,000軒",new Vector2(0,1),new Vector2(0,1),new Vector2(830,-139),new Vector2(1214,-94),
                ()=>ShowNationalGuide(),true);
            if(!hasCurrentReport)
                AwardText("LeagueEmptyState",card,"営業実績はまだありません。\n\n1か月営業すると、実績の審査票が届きます。\n3か月ごとの品評会で近隣の宿と競います。",Vector2.zero,Vector2.one,new Vector2(70,225),new Vector2(-70,-230),25,Muted);
            else if(details)LeagueScoreCards(card,currentReport);
            else
            {
                // Official reviews get the stage layout. Unofficial ones show a certificate beside
                // a provisional table.
                if(reviewRaw.official)LeagueStage(card,reviewRaw,final,champion);
                else
                {
                    LeagueCertificate(card,reviewRaw,final,champion);
                    LeagueTable(card,reviewRaw);
                }
            }
            string rules=!hasCurrentReport?"六部門各100点。3か月ごとに実績を審査します。":
                details?"各部門100点。正式順位は3か月平均。":
                !reviewRaw.official?"営業済みの月を集計。3か月分の採点がそろうと正式審査。":
                "対象3か月の平均で審査。同点は同率。";
            // A final review that is not official overrides every other rule text with the
            // reference-only notice.
            if(final&&!reviewRaw.official)rules="採点のない月を除いた参考成績です。正式な受賞対象ではありません。";
            AwardText("LeagueRules",card,ending?"":rules,
                new Vector2(0,0),new Vector2(1,0),new Vector2(30,76),new Vector2(-30,108),15,Muted);
            // At the end of the game the rules line is blanked and replaced by the ending report.
            // The method returns early, so the usual close button is never added.
            if(ending)
            {
                BusinessReport report=BusinessReports.Ending(game.Save);
                SetReportPortrait(ReportPortrait(card,new Vector2(0,0),new Vector2(34,47),64),report.speaker,report.expression);
                Text("EndingReport",card,$"{report.speaker}：{report.text}",
                    new Vector2(0,0),new Vector2(1,0),new Vector2(110,72),new Vector2(-34,113),18,Green,TextAlignmentOptions.TopLeft);
                Vector2 anchor=new Vector2(.5f,0);
                string endingId=ManagementSceneRules.EndingId(game.Save);
                // Only these two ending ids get a story button. The title button then moves left
                // to make room for it, and is centred otherwise.
                bool story=endingId=="ending-champion"||endingId=="ending-restart";
                Button("EndingTitle",card,"タイトルへ戻る",anchor,anchor,story?new Vector2(-372,22):new Vector2(-190,22),story?new Vector2(-40,66):new Vector2(190,66),
                    ()=>SceneManager.LoadScene(StudyEntry.TitleScene),true);
                if(story)
                {
                    // The button caption follows the report's id, while the decision to show the
                    // button follows endingId.
                    bool won=report.id=="ending-champion";
                    Button("EndingStory",card,won?"優勝の翌朝へ\u3000›":"品評会の翌朝へ\u3000›",
                        anchor,anchor,new Vector2(0,22),new Vector2(372,66),OpenEndingStory,true);
                    if(!details)FocusModalControl("EndingStory");
                }
                return;
            }
            else
            {
                Button("CloseCompetition",card,game.Phase==StudyPhase.Results?"月末帳簿へ戻る":"街へ戻る",new Vector2(.5f,0),new Vector2(.5f,0),new Vector2(-195,22),new Vector2(195,66),CloseCompetition,true);
            }
        }

        /// <summary>
        /// The ending parameter receives the caller's final flag. Official state controls the frame
        /// colours, laurel and seal, and champion swaps the place for the overall-win label.
        /// </summary>
        void LeagueCertificate(RectTransform card,InnLeagueReview review,bool ending,bool champion)
        {
            bool official=review.official;
            RectTransform summary=FlatPaper("LeagueSummary",card,new Vector2(0,0),new Vector2(0,1),new Vector2(26,114),new Vector2(448,-157),new Color(.99f,.98f,.94f));
            AwardArt("LeagueCertificateFrame",summary,AwardOrnamentKind.CertificateFrame,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero,official?new Color(.55f,.43f,.24f):new Color(.55f,.6f,.52f),official?Gold:Light);
            AwardArt("LeagueCertificateCrest",summary,AwardOrnamentKind.Crest,new Vector2(.5f,1),new Vector2(.5f,1),new Vector2(-27,-82),new Vector2(27,-28),official?Green:Muted);
            // Title priority: champion, then official, then final reference, then a plain guide.
            string title=champion?"表彰状":(official?"審査結果通知":(ending?"参考成績通知":"審査のご案内"));
            AwardText("LeagueCertificateTitle",summary,title,new Vector2(0,1),Vector2.one,new Vector2(28,-146),new Vector2(-28,-94),32,Ink).font=game.Font;
            // An unofficial status shows a no-record label for reference reviews, and otherwise
            // how many of the three months are collected so far.
            string visibleStatus=official?(champion?LeagueRank(review,review.Player):"審査確定"):
                review.reference?"審査記録なし":"実績集計 ・ "+review.samples+" / 3か月";
            AwardText("LeagueStatus",summary,visibleStatus,new Vector2(0,1),Vector2.one,new Vector2(28,-181),new Vector2(-28,-147),16,official?Green:Muted);
            TextMeshProUGUI innName=AwardText("LeagueInnName",summary,LeagueInnName(review.Player),new Vector2(0,1),Vector2.one,new Vector2(30,-237),new Vector2(-30,-192),24,Ink);
            innName.fontStyle=FontStyles.Bold;
            // The name shrinks between 13 and 24 points and never wraps, so long inn names stay on
            // one line.
            innName.enableAutoSizing=true;
            innName.fontSizeMin=13;
            innName.fontSizeMax=24;
            innName.textWrappingMode=TextWrappingModes.NoWrap;
            AwardArt("LeagueAwardDecoration",summary,AwardOrnamentKind.Laurel,new Vector2(0,1),Vector2.one,new Vector2(27,-362),new Vector2(-27,-237),new Color(.61f,.48f,.24f)).gameObject.SetActive(official);
            string place=champion?"総合優勝":LeagueRank(review,review.Player);
            TextMeshProUGUI placeText=AwardText("LeaguePlace",summary,place,new Vector2(0,1),Vector2.one,new Vector2(45,-348),new Vector2(-45,-246),champion?46:49,official?Green:Muted);
            placeText.fontStyle=champion?FontStyles.Normal:FontStyles.Bold;
            placeText.enableAutoSizing=true;
            placeText.fontSizeMin=35;
            placeText.fontSizeMax=champion?46:49;
            placeText.textWrappingMode=TextWrappingModes.NoWrap;
            AwardText("LeagueTotal",summary,$"<b>{review.score.Total}</b><size=18> / 600点</size>",new Vector2(0,1),Vector2.one,new Vector2(42,-412),new Vector2(-42,-357),33,Ink);
            // A review with no end month yet shows the period of the next scheduled review.
            int awardedEnd=review.endMonth>0?review.endMonth:InnCompetition.NextReview(game.Save);
            AwardText("LeaguePeriod",summary,(official?"審査対象 ":"審査予定 ")+LeaguePeriod(awardedEnd),Vector2.zero,new Vector2(1,0),new Vector2(31,103),new Vector2(-132,141),14,Muted,TextAlignmentOptions.MidlineLeft);
            // Sandbox mode shows no deadline. The final view shows ending cash and flags negative
            // cash as ineligible; otherwise the end of the month before the next review is shown.
            string deadlineText=game.Save.sandbox?"サンドボックス / 3年の終了なし":
                (ending?"最終資金 "+StudyRules.Money(game.Save.cash)+(game.Save.cash<0?"\n資金不足で優勝対象外":!official?"\n参考成績":""):
                "次回 "+StudyRules.Date(InnCompetition.NextReview(game.Save)-1)+"末");
            AwardText("Deadline",summary,deadlineText,Vector2.zero,new Vector2(1,0),new Vector2(31,43),new Vector2(-132,96),15,ending&&game.Save.cash<0?Red:Muted,TextAlignmentOptions.MidlineLeft);
            RectTransform seal=Rect("LeagueOfficialSeal",summary,new Vector2(1,0),new Vector2(1,0),new Vector2(-112,29),new Vector2(-30,111));
            // The seal is tilted 8 degrees and appears only on official certificates.
            seal.localRotation=Quaternion.Euler(0,0,-8);
            seal.gameObject.SetActive(official);
            AwardArt("LeagueSealBorder",seal,AwardOrnamentKind.Seal,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero,Vermilion,Vermilion);
            AwardText("LeagueSealText",seal,"審\n査\n済",Vector2.zero,Vector2.one,new Vector2(8,6),new Vector2(-8,-6),16,Vermilion).fontStyle=FontStyles.Bold;
            if(official)
            {
                // The key joins town, end month, every category score and the champion flag. The
                // reveal animates only when this exact result was not the last one shown, and
                // never when reduced UI motion is on.
                string key=game.Save.townId+":"+review.endMonth+":"+string.Join(",",review.score.points)+":"+champion;
                bool animate=key!=lastLeagueRevealKey&&!StudyPreferences.ReduceUiMotion;
                lastLeagueRevealKey=key;
                card.gameObject.AddComponent<StudyCompetitionReveal>().Configure(seal,animate);
            }
        }

        /// <summary>
        /// Clears the button's sprite and hides its fixed shadow so table rows look like flat paper
        /// instead of raised buttons.
        /// </summary>
        void FlattenLeagueButton(RectTransform button)
        {
            Image image=ButtonContent(button).GetComponent<Image>();
            if(image!=null)image.sprite=null;
            Transform shadow=button.Find("FixedShadow");
            if(shadow!=null)shadow.gameObject.SetActive(false);
        }

        void LeagueTable(RectTransform card,InnLeagueReview review)
        {
            AwardText("LeagueBoardTitle",card,review.official?"審査番付":"途中集計",new Vector2(0,1),Vector2.one,new Vector2(478,-199),new Vector2(-30,-157),25,Green,TextAlignmentOptions.MidlineLeft);
            RectTransform header=FlatPaper("LeagueColumns",card,new Vector2(0,1),Vector2.one,new Vector2(474,-235),new Vector2(-26,-203),new Color(.91f,.93f,.88f));
            AwardText("Name",header,"順位\u3000\u3000\u3000旅館",Vector2.zero,Vector2.one,new Vector2(12,0),new Vector2(-180,0),15,Green,TextAlignmentOptions.MidlineLeft);
            AwardText("Total",header,"総合得点",new Vector2(1,0),Vector2.one,new Vector2(-178,0),new Vector2(-46,0),15,Green);
            // Rows step 67 units down from -246 and are 60 units tall. Row 0 spans -306 to -246
            // and row 1 spans -373 to -313, which leaves a 7-unit gap.
            for(int i=0;i<review.entries.Count;i++)
            {
                InnLeagueEntry entry=review.entries[i];
                float top=-246-i*67;
                // The player's row is always named with Player. Rival rows use the inn name.
                string row="LeagueInn"+(entry.player?"Player":entry.name);
                // Each row is a button that opens the six-category breakdown for its entry. The
                // player's row has a warmer fill.
                RectTransform rowRect=(RectTransform)Button(row,card,"",new Vector2(0,1),Vector2.one,new Vector2(474,top-60),new Vector2(-26,top),
                    ()=>ShowLeagueEntry(review,entry),true,
                    entry.player?new Color(.96f,.92f,.78f):Paper).transform;
                FlattenLeagueButton(rowRect);
                FlatPaper("LeagueRowRule",rowRect,Vector2.zero,new Vector2(1,0),Vector2.zero,new Vector2(0,1),new Color(.77f,.8f,.72f));
                if(entry.player)FlatPaper("LeaguePlayerMarker",rowRect,Vector2.zero,new Vector2(0,1),new Vector2(0,3),new Vector2(4,-3),Green);
                bool tied=review.entries.Count(other=>other.rank==entry.rank)>1;
                // Tied ranks show a small tie marker on a line above the number.
                TextMeshProUGUI rank=AwardText("Rank",rowRect,(tied?"<size=10>同率</size>\n":"")+entry.rank,
                    new Vector2(0,0),new Vector2(0,1),new Vector2(10,1),new Vector2(69,-1),26,entry.player?Green:Ink);
                rank.fontStyle=FontStyles.Bold;
                Face("Host",rowRect,new Vector2(78,5),new Vector2(124,55),entry.portrait,0);
                TextMeshProUGUI name=AwardText("InnName",rowRect,LeagueInnName(entry),
                    new Vector2(0,0),Vector2.one,new Vector2(139,6),new Vector2(-190,-6),22,Ink,TextAlignmentOptions.MidlineLeft);
                name.fontStyle=FontStyles.Bold;
                name.enableAutoSizing=true;
                name.fontSizeMin=12;
                name.fontSizeMax=22;
                name.textWrappingMode=TextWrappingModes.NoWrap;
                TextMeshProUGUI total=AwardText("TotalPoints",rowRect,$"{entry.Total}<size=15> 点</size>",
                    new Vector2(1,0),Vector2.one,new Vector2(-175,6),new Vector2(-48,-6),27,entry.player?Green:Ink);
                total.fontStyle=FontStyles.Bold;
                AwardText("LeagueEntryArrow",rowRect,"›",new Vector2(1,0),Vector2.one,new Vector2(-38,6),new Vector2(-12,-6),22,Green);
            }
            AwardText("LeagueBoardHint",card,"宿名を押すと六部門の内訳",new Vector2(0,0),Vector2.one,new Vector2(479,125),new Vector2(-28,-651),14,Muted,TextAlignmentOptions.TopLeft);
        }

    }
}
