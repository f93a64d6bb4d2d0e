/*
 * Builds the inn-competition screens of the study HUD, plus a facility preview helper, a
 * text-focus check and a recent-builds list. Score data comes from recorded month reports and
 * league reviews and is drawn as labelled bars out of 100 per category and a total out of 600.
 * Rows on the ceremony ranking board open the per-inn breakdown, score cards open a category
 * detail sheet, and both modals close back through ShowCompetition. The leagueOpen,
 * leagueEntryOpen and leagueCategory fields record which league modal is showing. lastCeremonyKey
 * decides whether the ceremony animation replays.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Slider = UnityEngine.UI.Slider;

namespace DralaRo
{
    public sealed partial class StudyHud : MonoBehaviour
    {
        /// <summary>
        /// Opens the per-inn breakdown modal and marks it as the open league view, with
        /// leagueCategory reset to -1 so no category sheet is recorded as open.
        /// </summary>
        private void ShowLeagueEntry(InnLeagueReview review, InnLeagueEntry entry)
        {
            var p = Modal(LeagueInnName(entry) + " ・ 審査内訳", 870, 710);
            leagueOpen = true;
            leagueEntryOpen = true; leagueCategory = -1;
            // Official reviews show the period ending at endMonth; unofficial ones are labelled as
            // reference results instead of a period.
            AwardText("LeagueEntryPeriod", p, InnCompetition.ReviewName(review) + " ・ " + (review.official ? LeaguePeriod(review.endMonth) : "参考成績"), new Vector2(0, 1), Vector2.one, new Vector2(30, -117), new Vector2(-30, -78), 18, Muted, TextAlignmentOptions.MidlineLeft);
            AwardText("LeagueEntryRank", p, LeagueRank(review, entry), new Vector2(0, 1), Vector2.one, new Vector2(30, -170), new Vector2(-235, -121), 30, Green);
            AwardText("LeagueEntryTotal", p, entry.Total + " / 600点", new Vector2(1, 1), Vector2.one, new Vector2(-227, -170), new Vector2(-30, -121), 30, Green, TextAlignmentOptions.MidlineRight);
            // Draws exactly six category rows, so entry.points and InnCompetition.Categories must
            // each hold at least six items. Rows step down by 65 units: row 0 spans -242 to -184
            // and row 1 spans -307 to -249. The background alternates between Light and Paper.
            for (var i = 0; i < 6; i++)
            {
                var y = -184 - i * 65f;
                var b = FlatPaper("LeagueEntryCategory" + i, p, new Vector2(0, 1), Vector2.one, new Vector2(30, y - 58), new Vector2(-30, y), i % 2 == 0 ? Light : Paper);
                AwardText("Category", b, InnCompetition.Categories[i], Vector2.zero, new Vector2(.43f, 1), new Vector2(14, 4), new Vector2(-4, -4), 20, Ink);
                var track = FlatPaper("LeagueEntryTrack", b, new Vector2(.43f, .5f), new Vector2(.8f, .5f), new Vector2(0, -3), new Vector2(-10, 3), new Color(.81f, .84f, .76f));
                // The fill's right anchor is the score read out of 100, so 60 points fills 60% of
                // the track.
                FlatPaper("LeagueEntryFill", track, Vector2.zero, new Vector2(entry.points[i] / 100f, 1), Vector2.zero, Vector2.zero, Green);
                AwardText("LeagueEntryPoints" + i, b, entry.points[i] + " / 100", new Vector2(.8f, 0), Vector2.one, new Vector2(0, 4), new Vector2(-14, -4), 23, Green, TextAlignmentOptions.MidlineRight);
            }
            Button("CloseLeagueEntry", p, "結果発表へ戻る", new Vector2(.5f, 0), new Vector2(.5f, 0), new Vector2(-190, 24), new Vector2(190, 70), () => ShowCompetition(false), true);
        }

        /// <summary>
        /// Lays out the six category score cards for one month's report, but only after
        /// RecordedReport resolves the report and its assessment is valid; otherwise nothing is
        /// drawn.
        /// </summary>
        private void LeagueScoreCards(RectTransform card, MonthReport report)
        {
            report = RecordedReport(report);
            if (report?.assessment?.Valid != true) return;
            var s = report.assessment;
            var prefix = StudyRules.Date(report.month) + "の営業実績";
            AwardText("LeaguePlace", card, prefix, new Vector2(0, 1), new Vector2(.6f, 1), new Vector2(30, -197), new Vector2(0, -154), 23, Green);
            AwardText("LeagueTotal", card, s.Total + " / 600点", new Vector2(.6f, 1), Vector2.one, new Vector2(0, -197), new Vector2(-30, -154), 29, Green, TextAlignmentOptions.MidlineRight).fontStyle = FontStyles.Bold;
            // Cards form a two-column, three-row grid. Column is i % 2 and row is i / 2 (integer
            // division). For i = 3 that gives column 1 (px = 631) and row 1 (y = -212 - 151 =
            // -363).
            for (var i = 0; i < 6; i++)
            {
                var c = i % 2;
                var y = -212 - i / 2 * 151f;
                var px = 26 + c * 605f;
                // Copies the loop index so each click callback keeps its own category; the
                // for-loop variable is shared, so a closure over i would see 6 when clicked.
                var category = i;
                // The button has an empty label and is flattened; its children supply the visible
                // content. Clicking opens the detail sheet for this category and this report.
                var row = (RectTransform)Button("ScoreCategory" + i, card, "", new Vector2(0, 1), new Vector2(0, 1), new Vector2(px, y - 140), new Vector2(px + 578, y), () => ShowAssessmentDetail(category, s, report)).transform;
                FlattenLeagueButton(row);
                FlatPaper("ScorePaperRule", row, Vector2.zero, new Vector2(1, 0), Vector2.zero, new Vector2(0, 1), new Color(.76f, .8f, .71f));
                Icon("Picture", row, categoryPictures[i], new Vector2(16, 91), new Vector2(52, 127));
                AwardText("Category", row, InnCompetition.Categories[i], new Vector2(0, 1), Vector2.one, new Vector2(65, -53), new Vector2(-176, -8), 24, Green).fontStyle = FontStyles.Bold;
                AwardText("Score", row, s.points[i] + "<size=17> /100</size>", new Vector2(1, 1), Vector2.one, new Vector2(-168, -53), new Vector2(-18, -6), 29, Green, TextAlignmentOptions.MidlineRight).fontStyle = FontStyles.Bold;
                var track = FlatPaper("ScoreTrack", row, new Vector2(0, 0), new Vector2(1, 0), new Vector2(20, 46), new Vector2(-20, 53), new Color(.82f, .85f, .77f));
                FlatPaper("ScoreFill", track, Vector2.zero, new Vector2(s.points[i] / 100f, 1), Vector2.zero, Vector2.zero, Green);
                AwardText("DetailHint", row, "審査基準・内訳 →", Vector2.zero, new Vector2(1, 0), new Vector2(20, 11), new Vector2(-20, 36), 15, Muted, TextAlignmentOptions.MidlineRight);
            }
        }

        /// <summary>
        /// Returns the current competition report's assessment, or null when there is no report or
        /// no assessment.
        /// </summary>
        private InnAssessment OwnAssessment() => CompetitionCurrentReport()?.assessment;
        /// <summary>
        /// Shows the criteria sheet for one category. Indexes outside 0–5 are ignored. Without an
        /// explicit report it uses the current competition report. If the resolved report has no
        /// valid assessment, it falls back to the competition screen instead of opening a modal.
        /// The displayed score always comes from the resolved report's assessment, not from the
        /// argument.
        /// </summary>
        private void ShowAssessmentDetail(int category, InnAssessment score, MonthReport report = null)
        {
            if (category is < 0 or >= 6) return;
            report = RecordedReport(report ?? CompetitionCurrentReport());
            if (report?.assessment?.Valid != true) { ShowCompetition(true); return; }
            score = report.assessment;
            var p = Modal(InnCompetition.Categories[category] + "の審査票", 820, 580);
            leagueOpen = true;
            leagueCategory = category;
            leagueEntryOpen = false;
            var top = FlatPaper("AssessmentSummary", p, new Vector2(0, 1), Vector2.one, new Vector2(24, -191), new Vector2(-24, -83), Light);
            Icon("Picture", top, categoryPictures[category], new Vector2(22, 18), new Vector2(94, 90));
            AwardText("CategoryScore", top, score.points[category] + "<size=25> /100点</size>", Vector2.zero, Vector2.one, new Vector2(122, 20), new Vector2(-20, -16), 44, Green, TextAlignmentOptions.Center).fontStyle = FontStyles.Bold;
            var tabs = Scroll("ScoreBreakdown", p, new Vector2(28, 107), new Vector2(-28, -207));
            // Text is built in a fixed order: report label, the recorded breakdown, hints, then
            // the criteria. Breakdown and hints each have a fallback message for when
            // AssessmentText finds nothing for this category.
            string detail = InnCompetition.CriteriaFor(report, category), text = "<b>" + CompetitionReportLabel(report) + "</b>\n\n<b>採点の内訳</b>\n" + AssessmentText(score.details, category, "この記録の内訳は残っていません。") + "\n\n<b>次に試せること</b>\n" + AssessmentText(score.hints, category, "接続・人員・営業方針を見直しましょう。") + "\n\n<b>採点の基準</b>\n" + detail;
            FlowText(tabs, "Breakdown", text, 20);
            Button("CloseScoreDetail", p, "直近の審査票へ戻る", new Vector2(.5f, 0), new Vector2(.5f, 0), new Vector2(-210, 27), new Vector2(210, 81), () => ShowCompetition(true));
        }

        /// <summary>
        /// Adds one summary row for a month with a valid assessment and skips any other month. The
        /// previous report is the latest history entry before this month with a valid assessment.
        /// For example, 420 now against 390 before reads "+30点". A drop such as -15 carries its own
        /// minus sign, because "+" is prefixed only when delta is zero or more.
        /// </summary>
        private void CompetitionMonthRow(RectTransform parent, MonthReport r)
        {
            r = RecordedReport(r);
            if (r == null) return;
            if (r.assessment?.Valid != true) return;
            var score = r.assessment;
            var previous = System.Linq.Enumerable.LastOrDefault(System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Where(game.Save.history, h => h.month < r.month && h.assessment?.Valid == true), h => h.month));
            var delta = previous == null ? 0 : score.Total - previous.assessment.Total;
            // A month counts as a review month when month + 1 is divisible by 3, so months 2, 5, 8
            // and so on.
            var review = (r.month + 1) % 3 == 0;
            var box = Row(parent, "CompetitionMonth", 82, Gold);
            Icon("Cup", box, 12, new Vector2(13, 18), new Vector2(62, 67));
            var change = previous == null ? "初めての採点" : $"前月比 {(delta >= 0 ? "+" : "")}{delta}点";
            // NextReview yields a month number, and subtracting month + 1 turns it into a
            // countdown in months. Sandbox saves use the overload that takes the whole save.
            var next = $"次の品評会まで あと{(game.Save.sandbox ? InnCompetition.NextReview(game.Save) : InnCompetition.NextReview(r.month + 1)) - (r.month + 1)}か月";
            // On a review month the countdown is replaced by the review outcome: rank among six
            // inns when official, or a note that three scored months are needed.
            if (review)
            {
                var lastReview = InnCompetition.Review(game.Save, r);
                next = lastReview.official ? $"{InnCompetition.ReviewName(lastReview)}　{lastReview.Player.rank}位 / 6軒（3か月平均）" : "採点が3か月そろうと正式審査です。品評会の画面も確認しましょう。";
            }
            // Sandbox saves override whichever line was chosen above.
            if (game.Save.sandbox) next = "サンドボックス：当月と直近3か月の参考採点です。";
            Text("MonthScore", box, $"今月の旅館　<b>{score.Total} / 600点</b>　<size=17>{change}</size>\n<size=16>" + next + "</size>", Vector2.zero, Vector2.one, new Vector2(79, 12), new Vector2(-16, -10), 24, Ink, TextAlignmentOptions.TopLeft);
        }

        /// <summary>
        /// Builds the ceremony: a stage of plinths with entrant figures, a clickable ranking board,
        /// and a StudyCeremonySequence on the card. The sequence is given aligned arrays of entrant
        /// groups, board rows, ranks and names, plus announcement and finishing text, and then
        /// Begin runs or skips the animation.
        /// </summary>
        private void LeagueStage(RectTransform card, InnLeagueReview review, bool final, bool champion)
        {
            var stage = Rect("CompetitionStage", card, new Vector2(0, 1), new Vector2(0, 1), new Vector2(26, -641), new Vector2(856, -156));
            stage.gameObject.AddComponent<StudyCeremonyArt>();
            var banner = FlatPaper("StageBanner", stage, new Vector2(.5f, 1), new Vector2(.5f, 1), new Vector2(-242, -77), new Vector2(242, -24), new Color(.96f, .88f, .66f));
            // Regular banners number the round as endMonth / 3, so endMonth 6 gives round 2.
            AwardText("StageBannerText", banner, final ? "三年間の歩み ・ 最終品評会" : "第" + (review.endMonth / 3) + "回　山里温泉品評会", Vector2.zero, Vector2.one, new Vector2(10, 6), new Vector2(-10, -6), 23, Green, TextAlignmentOptions.Center).fontStyle = FontStyles.Bold;
            AwardArt("StageEmblem", stage, AwardOrnamentKind.Crest, new Vector2(.5f, 1), new Vector2(.5f, 1), new Vector2(-25, -145), new Vector2(25, -95), Gold);
            var board = FlatPaper("StageRankingBoard", card, new Vector2(0, 1), new Vector2(0, 1), new Vector2(872, -641), new Vector2(1214, -156), new Color(.94f, .94f, .88f));
            AwardText("StageBoardHeading", board, "近隣の宿 ・ 審査番付", new Vector2(0, 1), Vector2.one, new Vector2(16, -48), new Vector2(-16, -8), 22, Green).fontStyle = FontStyles.Bold;
            AwardText("StageBoardPeriod", board, LeaguePeriod(review.endMonth), new Vector2(0, 1), Vector2.one, new Vector2(16, -80), new Vector2(-16, -45), 15, Muted);
            var sequence = card.gameObject.AddComponent<StudyCeremonySequence>();
            var count = review.entries.Count;
            sequence.entrants = new CanvasGroup[count];
            sequence.rows = new CanvasGroup[count];
            // All sequence arrays are indexed in review.entries order, matching i in the loop
            // below.
            sequence.ranks = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(review.entries, e => e.rank));
            sequence.names = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(review.entries, LeagueInnName));
            // Maps entry index to one of six stage slots spaced 144 apart: index 0 goes to slot 3
            // (x = 487), index 1 to slot 2 (x = 343), index 2 to slot 4 (x = 631), and so on
            // outward. The table has six slots, so the entry count must not exceed six.
            int[] pedestal = { 3, 2, 4, 1, 5, 0 };
            for (var i = 0; i < count; i++)
            {
                var entry = review.entries[i];
                var x = 55 + pedestal[i] * 144f;
                // Plinth height follows rank: 145 for 1st, 115 for 2nd, 88 for 3rd and 60 for
                // every other rank.
                var height = entry.rank == 1 ? 145 : entry.rank == 2 ? 115 : entry.rank == 3 ? 88 : 60;
                var pedestalBox = FlatPaper("StagePlinth" + i, stage, Vector2.zero, Vector2.zero, new Vector2(x - 49, 88), new Vector2(x + 49, 88 + height), entry.rank == 1 ? new Color(.82f, .65f, .35f) : entry.rank <= 3 ? new Color(.56f, .68f, .62f) : new Color(.38f, .50f, .48f));
                FlatPaper("PlinthLip", pedestalBox, new Vector2(0, 1), Vector2.one, new Vector2(-3, -7), new Vector2(3, 0), new Color(.98f, .89f, .65f));
                // The figure stands on top of its plinth, starting at 88 + height and rising 113
                // units.
                var actor = Rect("StageEntrant" + i, stage, Vector2.zero, Vector2.zero, new Vector2(x - 45, 88 + height), new Vector2(x + 45, 88 + height + 113));
                var art = Rect("Representative", actor, Vector2.zero, Vector2.one, new Vector2(5, 3), new Vector2(-5, -10)).gameObject.AddComponent<StudyCeremonyArt>();
                art.representative = true;
                art.variant = entry.portrait;
                var entrant = actor.gameObject.AddComponent<CanvasGroup>();
                // The figure group does not block raycasts, so it never captures clicks meant for
                // controls underneath.
                entrant.blocksRaycasts = false;
                sequence.entrants[i] = entrant;
                var rank = AwardText("StageRank" + i, pedestalBox, LeagueRank(review, entry), Vector2.zero, Vector2.one, new Vector2(3, 8), new Vector2(-3, -10), entry.rank <= 3 ? 25 : 20, new Color(.99f, .97f, .89f), TextAlignmentOptions.Center);
                rank.fontStyle = FontStyles.Bold;
                rank.enableAutoSizing = true;
                rank.fontSizeMin = 14;
                rank.fontSizeMax = 25;
                // The rank label is laid out inside the plinth, then moved under the actor with
                // its world position kept. It stays in place on screen but fades with the
                // entrant's CanvasGroup.
                rank.transform.SetParent(actor, true);
                if (entry.player)
                {
                    var badge = FlatPaper("YourInnBadge", actor, new Vector2(.5f, 1), new Vector2(.5f, 1), new Vector2(-49, -12), new Vector2(49, 17), new Color(.98f, .88f, .55f));
                    AwardText("YourInnBadgeText", badge, "あなたの宿", Vector2.zero, Vector2.one, new Vector2(3, 1), new Vector2(-3, -1), 14, Green, TextAlignmentOptions.Center);
                }
                var y = -88 - i * 61f;
                // The player's row is named "Player" and others by inn name. Clicking any row
                // opens that inn's breakdown modal.
                var row = (RectTransform)Button("LeagueInn" + (entry.player ? "Player" : entry.name), board, "", new Vector2(0, 1), Vector2.one, new Vector2(10, y - 55), new Vector2(-10, y), () => ShowLeagueEntry(review, entry), true, entry.player ? new Color(.96f, .88f, .65f) : Paper).transform;
                FlattenLeagueButton(row);
                var content = ButtonContent(row);
                AwardText("Rank", content, entry.rank + "位", new Vector2(0, 0), new Vector2(0, 1), new Vector2(9, 4), new Vector2(58, -4), 21, Green, TextAlignmentOptions.Center).fontStyle = FontStyles.Bold;
                var name = AwardText("InnName", content, LeagueInnName(entry), Vector2.zero, Vector2.one, new Vector2(67, 24), new Vector2(-24, -3), 18, Ink);
                // Rich text is off so inn names are displayed literally and never parsed as tags.
                name.richText = false;
                name.enableAutoSizing = true;
                name.fontSizeMin = 10;
                name.fontSizeMax = 18;
                name.textWrappingMode = TextWrappingModes.NoWrap;
                AwardText("TotalPoints", content, entry.Total + "点" + (entry.player ? "　あなたの宿" : ""), Vector2.zero, Vector2.one, new Vector2(68, 2), new Vector2(-10, -29), 14, Muted);
                AwardText("EntryArrow", content, "›", new Vector2(1, 0), Vector2.one, new Vector2(-22, 5), new Vector2(-6, -5), 18, Green, TextAlignmentOptions.Center);
                sequence.rows[i] = row.gameObject.AddComponent<CanvasGroup>();
            }
            sequence.announcement = AwardText("StageAnnouncement", card, "", new Vector2(0, 1), Vector2.one, new Vector2(32, -692), new Vector2(-326, -649), 23, Green);
            sequence.announcement.richText = false;
            sequence.announcement.enableAutoSizing = true;
            sequence.announcement.fontSizeMin = 12;
            sequence.announcement.fontSizeMax = 23;
            // Champion takes precedence. Otherwise a final review with negative cash shows the
            // ineligibility notice, and any other review shows the plain final or regular heading.
            var finalState = champion ? "総合優勝！" : (final && game.Save.cash < 0 ? "資金不足のため優勝対象外" : (final ? "三年間の審査結果" : "今回の審査結果"));
            sequence.finishedText = finalState + "　" + LeagueRank(review, review.Player) + " ／ " + review.score.Total + "点";
            // The skip/replay button toggles the sequence, which also receives the button's label
            // through controlLabel so it can change the text.
            var replay = Button("StageSkipReplay", card, "結果をすぐ見る", new Vector2(1, 1), new Vector2(1, 1), new Vector2(-310, -692), new Vector2(-26, -649), sequence.Toggle);
            sequence.controlLabel = replay.GetComponentInChildren<TextMeshProUGUI>();
            // The key combines town, review month, category scores and champion flag. The
            // animation plays only when the key differs from the last ceremony shown and reduced
            // motion is off, so redrawing the same result shows it without replaying. The key is
            // stored before Begin runs.
            var key = game.Save.townId + ":" + review.endMonth + ":" + string.Join(",", review.score.points) + ":" + champion;
            var animate = lastCeremonyKey != key && !StudyPreferences.ReduceUiMotion;
            lastCeremonyKey = key;
            sequence.Begin(animate);
        }

        /// <summary>
        /// Adds a 3D facility preview area. The StudyFacilityPreview component on the game object
        /// is found or added once and cached in previews. Kinds the demo cannot build show a lock
        /// label and get no model.
        /// </summary>
        private void Preview(Transform parent, BuildingKind kind, Vector2 min, Vector2 max, Vector2 a, Vector2 b)
        {
            if (previews == null) previews = game.gameObject.GetComponent<StudyFacilityPreview>() ?? game.gameObject.AddComponent<StudyFacilityPreview>();
            var holder = Rect("FacilityPreview", parent, min, max, a, b);
            if (!StudyDemo.CanBuild(kind)) { Text("DemoFacilityLock", holder, "製品版", Vector2.zero, Vector2.one, new Vector2(8, 8), new Vector2(-8, -8), 22, Muted, TextAlignmentOptions.Center); return; }
            var raw = Rect("Model", holder, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero).gameObject.AddComponent<RawImage>();
            raw.raycastTarget = false;
            previews.Bind(raw, kind);
            // Keeps the bound image at 4:3 inside the holder, letterboxing instead of stretching.
            var fit = raw.gameObject.AddComponent<AspectRatioFitter>();
            fit.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
            fit.aspectRatio = 4f / 3f;
        }

        /// <summary>
        /// True when the selected object, or one of its parents, is an active focused TMP or legacy
        /// input field, or when the catalogue search box is focused. Works when no EventSystem is
        /// present, with nothing selected.
        /// </summary>
        public bool TextInputFocused
        {
            get
            {
                var selected = EventSystem.current?.currentSelectedGameObject;
                var input = selected != null ? selected.GetComponentInParent<TMP_InputField>() : null;
                if (input != null && input.isActiveAndEnabled && input.isFocused) return true;
                var legacy = selected != null ? selected.GetComponentInParent<InputField>() : null;
                if (legacy != null && legacy.isActiveAndEnabled && legacy.isFocused) return true;
                return catalogueSearch != null && catalogueSearch.isActiveAndEnabled && catalogueSearch.isFocused;
            }
        }
        public string CatalogueQuery => catalogueQuery;
        public int CatalogueVisibleCount { get; private set; }

        /// <summary>
        /// Keeps up to three most recent builds, newest first, ignoring kinds not offered. Adding D
        /// to [A, B, C] gives [D, A, B]; choosing B again from [A, B, C] gives [B, A, C] without a
        /// duplicate. The build and management panels are then closed and the kind is passed to
        /// game.Choose.
        /// </summary>
        private void RememberBuild(BuildingKind kind)
        {
            if (!ConstructionCatalogue.IsOffered(kind)) return;
            recentBuilds.Remove(kind);
            recentBuilds.Insert(0, kind);
            if (recentBuilds.Count > 3) recentBuilds.RemoveAt(3);
            buildOpen = false; managementOpen = false; game.Choose(kind);
        }
    }
}
