/*
 * Builds several HUD screens and runs the timer for one on-screen notice: the achievements journal
 * with its filter buttons, the achievement toast, the gate in front of the administration drawer
 * with the office-requirement page, the audio settings page, and the audio credits viewer with its
 * section-jump buttons. Each screen is rebuilt from scratch through the shared helpers (Modal,
 * Text, Row, Scroll, Button) whenever it is shown. Its state lives in the fields of this partial
 * class. The toast must be ticked every frame, and it only counts down while nothing else holds
 * the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace DralaRo
{
    public sealed partial class StudyHud : MonoBehaviour
    {
        bool achievementsOpen;
        /// <summary>
        /// Built once, on the first toast, by TickAchievementNotice and reused after that;
        /// achievementNoticeRemaining holds the seconds of unscaled time the toast has left.
        /// </summary>
        RectTransform achievementNotice;
        TextMeshProUGUI achievementNoticeText;
        float achievementNoticeRemaining;
        bool leagueOpen;
        bool leagueEntryOpen;
        string lastLeagueRevealKey;
        TextMeshProUGUI leagueBadge;
        string lastCeremonyKey;
        ConstructionArea catalogueArea;
        bool catalogueAffordable;
        BuildingKind? cataloguePreview;
        RectTransform catalogueList;
        TextMeshProUGUI catalogueCount;
        TextMeshProUGUI catalogueDetail;
        RectTransform catalogueDetailRow;
        TMP_InputField catalogueSearch;
        Button cataloguePlace;
        RectTransform catalogueIndex;
        Button catalogueAll;
        RawImage cataloguePortrait;
        StudyFacilityPreview previews;
        RectTransform reactionPanel;
        RawImage reactionFace;
        TextMeshProUGUI reactionName;
        TextMeshProUGUI reactionText;
        float reactionSeconds;
        float reactionWidth;
        float reactionPoints;
        float reactionInset;
        bool demoImportOpen;
        bool economyOpen;
        bool scenarioOpen;
        TextMeshProUGUI marketBadge;
        Button scenarioTutorial;
        TextMeshProUGUI scenarioSummary;
        TextMeshProUGUI scenarioDifficultyDetails;
        bool scenarioRulesOpen;
        TextMeshProUGUI catalogueTitle;
        TextMeshProUGUI catalogueCategoryLabel;
        TextMeshProUGUI catalogueCost;
        TextMeshProUGUI catalogueUpkeep;
        TextMeshProUGUI catalogueRole;
        TextMeshProUGUI catalogueFootprint;
        RectTransform catalogueStage;
        Button catalogueHelp;
        bool financeOpen;
        Button financeQuick;
        RectTransform helpBookCard;
        RectTransform helpBookContent;
        TextMeshProUGUI helpBookHeading;
        int helpBookPage;
        StudyGame game;
        RectTransform root;
        RectTransform left;
        RectTransform right;
        RectTransform footer;
        RectTransform modal;
        RectTransform body;
        TextMeshProUGUI header;
        TextMeshProUGUI message;
        TextMeshProUGUI time;
        int tab;
        bool settingsOpen;
        bool keySettingsOpen;
        bool captureArmed;
        bool navigationBeforeCapture;
        bool navigationCaptured;
        int keyGroup;
        StudyCommand? capturing;
        StudyCommand? conflicting;
        Key proposedKey;
        TextMeshProUGUI keyStatus;
        Button keySwap;
        Button keyCancel;
        string menuOriginEntry;
        bool helpOpen;
        bool tuningOpen;
        Action helpReturn;
        bool guideOpen;
        bool guideDetail;
        bool guideFromNews;
        int guidePage;
        List<GuideStanding> guideEntries;
        InnLeagueReview guideReview;
        RectTransform guideRows;
        TMP_InputField guideSearch;
        TextMeshProUGUI guidePageText;
        Button guidePrevious;
        Button guideNext;
        bool newsOpen;
        bool newsReading;
        bool marketFromNews;
        int newsCategory;
        RectTransform newsList;
        RectTransform newsToast;
        TextMeshProUGUI newsBadge;
        StudySave notifiedSave;
        float toastUntil;
        Sprite paperActionShape;
        Sprite paperTabShape;
        RectTransform selectionPlaque;
        RectTransform worldNameTag;
        TextMeshProUGUI constructionReason;
        Button buildCatalogueButton;
        string previousMessage;
        float messageUntil;
        bool raceOpen;
        bool raceFinishedShown;
        int raceBuilding;
        int raceHorse;
        int raceStakeIndex;
        RaceResult raceReceipt;
        StudyRacecourseView raceView;
        TextMeshProUGUI raceStatus;
        TextMeshProUGUI raceChoice;
        TextMeshProUGUI raceSummary;
        Button raceStart;
        Button raceSkip;
        Button[] raceHorseButtons;
        Button[] raceStakeButtons;
        RectTransform receptionNote;
        RectTransform receptionGoal;
        TextMeshProUGUI receptionOccupancy;
        TextMeshProUGUI receptionCapacity;
        TextMeshProUGUI leagueSchedule;
        TextMeshProUGUI leagueForecast;
        Button receptionAction;
        int receptionHintPage;
        RecruitmentTerms recruitmentDraft;
        TMP_InputField recruitmentSalary;
        TextMeshProUGUI recruitmentHours;
        TextMeshProUGUI recruitmentDays;
        TextMeshProUGUI recruitmentRole;
        TextMeshProUGUI recruitmentPay;
        TextMeshProUGUI recruitmentWork;
        TextMeshProUGUI recruitmentStatus;
        RectTransform recruitmentApplicants;
        Button recruitmentApply;
        Button sandboxTools;
        bool saveBrowserOpen;
        bool saveBrowserWriting;
        bool saveBrowserAutos;
        bool saveBrowserContinue;
        RectTransform saveCard;
        RectTransform saveList;
        RectTransform saveConfirmation;
        TextMeshProUGUI saveDetails;
        TextMeshProUGUI saveStatus;
        TextMeshProUGUI savePreviewNote;
        TextMeshProUGUI saveJournalName;
        TextMeshProUGUI savePhotoCaption;
        RectTransform saveManagement;
        StudySavePostcard saveFallback;
        TMP_InputField innNameInput;
        RawImage saveImage;
        Texture2D saveTexture;
        byte[] currentSavePreview;
        Button saveAction;
        Button saveRecover;
        List<StudySaveEntry> saveEntries;
        int saveSelection;
        ServicePolicySettings serviceDraft;
        CampaignPlan campaignDraft;
        int servicePage;
        bool servicePolicyOpen;
        bool policyResultsOpen;
        TextMeshProUGUI policyStatus;
        ScrollRect policyScroll;
        int policyMealDraft;
        int policyAmenityDraft;
        int settingsPage;
        RectTransform settingsList;
        RectTransform settingsCard;
        Vector2Int? resolutionDraft;
        Button settingsReset;
        bool displayPreview;
        bool displayTargetFullscreen;
        int displayOldWidth;
        int displayOldHeight;
        int displayTargetWidth;
        int displayTargetHeight;
        FullScreenMode displayOldMode;
        float displayDeadline;
        TextMeshProUGUI displayCountdown;
        StudyDisplayRollback displayRollback;
        bool resetAllDialog;
        TextMeshProUGUI settingsJournalHeading;
        TextMeshProUGUI settingsJournalHint;
        RectTransform settingsShortcuts;
        const int SimplePolicyPage = 5;
        ServicePolicyMode simplePolicyDraft;
        Action storyBack;
        Action restoreTownView;
        float townViewUntil;
        RectTransform businessSubtitle;
        TextMeshProUGUI businessSpeaker;
        TextMeshProUGUI businessLine;
        RawImage businessPortrait;
        float businessRemaining;
        bool operatingDiagnosticsOpen;
        Button constructionUndoButton;
        Button quickNextMonthButton;
        RectTransform finalAssessmentBanner;
        TextMeshProUGUI finalAssessmentStatus;
        TextMeshProUGUI finalAssessmentMonths;
        bool titleHasPlayed;
        bool titleReplayRequested;
        string titleReturnChoice;
        Action restoreTitleCamera;
        RectTransform tutorialCard;
        RectTransform tutorialFocus;
        RectTransform tutorialMetricFocus;
        TextMeshProUGUI tutorialStepLabel;
        TextMeshProUGUI tutorialTitle;
        TextMeshProUGUI tutorialBody;
        TextMeshProUGUI tutorialActionLabel;
        Button tutorialAction;
        Button tutorialFocusButton;
        Button tutorialShowSite;
        Button tutorialReviewNext;
        Button tutorialPolicyAction;
        bool tutorialPolicyLesson;
        RawImage tutorialHost;
        RawImage tutorialBookHost;
        string tutorialFocusName;
        Transform tutorialResultModal;
        Transform tutorialCatalogueModal;
        TextMeshProUGUI tutorialCatalogueHint;
        string tutorialCatalogueFocus;
        bool tutorialSitePrepared;
        StudySave tutorialShownSave;
        StudyTutorialShade tutorialShade;
        RectTransform tutorialCoach;
        TextMeshProUGUI tutorialCoachText;
        Button tutorialStreetExit;
        Button tutorialModalExit;
        Vector2Int? guidePlot;
        TMP_FontAsset uiFont;
        RectTransform topBar;
        RectTransform viewControls;
        RectTransform worldStatus;
        TextMeshProUGUI dateText;
        TextMeshProUGUI cashText;
        TextMeshProUGUI reputationText;
        TextMeshProUGUI drawerLeftLabel;
        TextMeshProUGUI drawerRightLabel;
        TextMeshProUGUI phaseText;
        Image monthFill;
        bool buildOpen;
        bool managementOpen;
        bool staffManagementWide;
        float buildAmount;
        float managementAmount;
        Vector2 lastLayoutSize;
        bool? titleHudHidden;
        TMP_FontAsset headerFont;
        Material headerInk;
        TextMeshProUGUI reputationNights;
        TextMeshProUGUI[] welfareDescriptions;
        Button[] welfareToggles;
        TextMeshProUGUI welfareTotal;
        TextMeshProUGUI welfareFeedback;

        /// <summary>
        /// Opens the journal with filter 0, which shows every achievement.
        /// </summary>
        public void ShowAchievements() => ShowAchievementsPage(0);

        /// <summary>
        /// Filter 0 shows all achievements, 1 only earned ones and 2 only unearned ones; choosing a
        /// filter rebuilds the whole modal by calling this method again.
        /// </summary>
        void ShowAchievementsPage(int filter)
        {
            var profile = StudyAchievements.ReadProfile();
            var panel = Modal("実績\u3000／\u3000温泉街の歩み", 1040, 760);
            TitlePageHeader(panel);
            achievementsOpen = true;

            // Loops over the definitions rather than the records, so an id with several earned
            // records still counts once.
            int earnedCount = StudyAchievements.Definitions.Count(d => profile.records.Any(r => r.id == d.id && r.Earned));
            Text("AchievementSummary", panel, $"達成 {earnedCount} / {StudyAchievements.Definitions.Length}\u3000\u3000この端末の全セーブ共通", new Vector2(0, 1), Vector2.one, new Vector2(34, -109), new Vector2(-34, -75), 21, Green, TextAlignmentOptions.TopLeft);

            var track = Rect("AchievementTrack", panel, new Vector2(.65f, 1), Vector2.one, new Vector2(0, -99), new Vector2(-34, -90));
            JournalRule("Track", track, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, new Color(.82f, .82f, .74f));
            // The green rule's right anchor is the earned fraction, so 3 of 12 achievements fill
            // the track to 0.25.
            JournalRule("Earned", track, Vector2.zero, new Vector2((float)earnedCount / StudyAchievements.Definitions.Length, 1), Vector2.zero, Vector2.zero, Green);

            string[] filters = { "すべて", "達成済み", "未達成" };
            for (int filterIndex = 0; filterIndex < filters.Length; filterIndex++)
            {
                // The C# for-loop variable is shared by every iteration, so without this copy each
                // lambda would see its final value of 3.
                int chosen = filterIndex;
                // Buttons sit 187 units apart and are each 175 wide; the one matching the current
                // filter is drawn as selected.
                var filterButton = SettingsButton($"AchievementFilter{filterIndex}", panel, filters[filterIndex], new Vector2(0, 1), new Vector2(0, 1), new Vector2(34 + filterIndex * 187, -166), new Vector2(209 + filterIndex * 187, -122),
                    () => ShowAchievementsPage(chosen), filter == filterIndex);
                PaperButton(filterButton);
            }
            var list = Scroll("AchievementList", panel, new Vector2(34, 123), new Vector2(-34, -186));
            foreach (var definition in StudyAchievements.Definitions)
            {
                // Find returns null when the profile has no record for this id, and that case
                // counts as unearned.
                var record = profile.records.Find(item => item.id == definition.id);
                bool earned = record?.Earned == true;
                // && binds tighter than ||, so earned-only skips unearned rows and unearned-only
                // skips earned rows.
                if (filter == 1 && !earned || filter == 2 && earned) continue;
                // Descriptions longer than 45 characters get a taller row, and the condition
                // text's bottom offset below is derived from this height.
                int rowHeight = definition.description.Length > 45 ? 148 : 114;
                var row = Row(list, $"Achievement_{definition.id}", rowHeight, earned ? new Color(.91f, .94f, .87f) : new Color(.96f, .95f, .91f));
                var mark = Panel("AchievementMark", row, new Vector2(0, .5f), new Vector2(0, .5f), new Vector2(14, -25), new Vector2(64, 25), earned ? Green : new Color(.80f, .81f, .76f));
                Text("AchievementStatus", mark, earned ? "済" : "―", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, 21, Color.white, TextAlignmentOptions.Center).fontStyle = FontStyles.Bold;
                Text("AchievementName", row, definition.title, new Vector2(0, 1), Vector2.one, new Vector2(80, -43), new Vector2(-210, -5), 22, earned ? Green : Ink, TextAlignmentOptions.TopLeft).fontStyle = FontStyles.Bold;
                // The bottom offset is measured from the top anchor: with a 114 row it is -80,
                // which leaves 34 units at the bottom for the date line.
                var condition = Text("AchievementCondition", row, definition.description, new Vector2(0, 1), Vector2.one, new Vector2(80, 34 - rowHeight), new Vector2(-20, -45), 18, Ink, TextAlignmentOptions.TopLeft);
                condition.enableAutoSizing = true;
                condition.fontSizeMin = 16;
                condition.fontSizeMax = 18;
                // A one-step goal shows only a status word; otherwise the stored value is capped
                // at the target, so 130 toward 100 shows "100 / 100" and a missing record shows 0.
                string progress = earned ? "達成済み" : definition.target == 1 ? "未達成" : $"{Math.Min(record?.value ?? 0, definition.target):N0} / {definition.target:N0}";
                Text("AchievementProgress", row, progress, new Vector2(1, 1), Vector2.one, new Vector2(-210, -37), new Vector2(-18, -9), 18, earned ? Green : JournalGrey, TextAlignmentOptions.MidlineRight);
                // record is non-null here because earned requires it. The date appears only if
                // earnedUtc parses; an unparseable date on a multi-step achievement falls through
                // to its progress note.
                string footer = earned && DateTimeOffset.TryParse(record.earnedUtc, out var earnedAt) ? "確認日 " + earnedAt.ToLocalTime().ToString("yyyy/MM/dd") : definition.target > 1 ? definition.progressNote : "";
                Text("AchievementDate", row, footer, Vector2.zero, new Vector2(1, 0), new Vector2(80, 7), new Vector2(-18, 29), 14, JournalGrey, TextAlignmentOptions.TopLeft);
            }
            // An empty list means the filter dropped every row: earned-only then reports that
            // nothing is earned yet, and any other filter reports that everything is earned.
            if (list.childCount == 0)
                FlowText(list, "NoAchievements", filter == 1 ? "まだ達成した実績はありません。最初の1か月から始めましょう。" : "すべての実績を達成しています。", 20);

            // A non-null LastError replaces the default note and turns it red.
            string note = StudyAchievements.LastError ?? "自由建築は対象外。以前の営業記録は、そのセーブを読み込むと反映します。";
            Text("AchievementNote", panel, note, Vector2.zero, new Vector2(1, 0), new Vector2(35, 78), new Vector2(-35, 114), 16, StudyAchievements.LastError == null ? JournalGrey : Red, TextAlignmentOptions.TopLeft);
            var close = Button("CloseAchievements", panel, "戻る", new Vector2(1, 0), new Vector2(1, 0), new Vector2(-245, 23), new Vector2(-35, 70), CloseAchievements, true, JournalRed);
            PaperButton(close, true);
            // Focuses the active filter button so that keyboard or pad focus starts on the current
            // choice.
            FocusModalControl($"AchievementFilter{filter}");
        }

        void CloseAchievements()
        {
            // From the title phase, closing records which title entry to return to; otherwise
            // ReturnFromInfo runs only when ReturnToMenuCaller reports false.
            if (game.Phase == StudyPhase.Title) { titleReturnChoice = "TitleAchievements"; ShowTitle(); }
            else if (!ReturnToMenuCaller()) ReturnFromInfo();
        }

        /// <summary>
        /// Runs each frame. The toast may only show when no modal, loading screen, drawer, business
        /// subtitle, placement tool or tutorial is active and the game is planning or operating.
        /// </summary>
        void TickAchievementNotice()
        {
            bool available = !ModalOpen && !StudyLoading.Active && !buildOpen && !managementOpen && !BusinessSubtitleBusy && !game.Tool.HasValue && !TutorialRules.Active(game.Save)
                && (game.Phase == StudyPhase.Planning || game.Phase == StudyPhase.Operating);
            // New notices are taken only after the previous toast has run out, so two toasts never
            // overlap.
            if (available && achievementNoticeRemaining <= 0)
            {
                var notices = StudyAchievements.TakeNotices();
                if (notices.Length > 0)
                {
                    // Raycasts are disabled on both the image and the canvas group, so the toast
                    // never swallows clicks meant for the world or the HUD below it.
                    if (achievementNotice == null)
                    {
                        achievementNotice = Panel("AchievementNotice", root, new Vector2(.5f, 0), new Vector2(.5f, 0), new Vector2(-210, 195), new Vector2(210, 325), new Color(.12f, .29f, .23f, 1));
                        achievementNotice.GetComponent<Image>().raycastTarget = false;
                        var group = achievementNotice.gameObject.AddComponent<CanvasGroup>();
                        group.blocksRaycasts = false; group.interactable = false;
                        Text("AchievementNoticeHeading", achievementNotice, "実績を達成しました", new Vector2(0, 1), Vector2.one, new Vector2(18, -42), new Vector2(-18, -7), 19, Gold, TextAlignmentOptions.TopLeft).fontStyle = FontStyles.Bold;
                        achievementNoticeText = Text("AchievementNoticeNames", achievementNotice, "", Vector2.zero, Vector2.one, new Vector2(18, 14), new Vector2(-18, -45), 20, Color.white, TextAlignmentOptions.TopLeft);
                        achievementNoticeText.enableAutoSizing = true; achievementNoticeText.fontSizeMin = 16; achievementNoticeText.fontSizeMax = 20;
                    }
                    // Lists at most two titles and summarises the rest; five notices show two
                    // names followed by "ほか3件".
                    achievementNoticeText.text = string.Join("\n", notices.Take(2).Select(id => StudyAchievements.Definitions.First(d => d.id == id).title)) + (notices.Length > 2 ? $"\u3000ほか{notices.Length - 2}件" : "");
                    // Six seconds, counted in unscaled time below.
                    achievementNoticeRemaining = 6;
                }
            }
            if (achievementNotice == null) return;
            // Hidden whenever it is unavailable. The countdown below also stops then, so a toast
            // cut off by a modal resumes with its remaining time once the modal closes.
            achievementNotice.gameObject.SetActive(available && achievementNoticeRemaining > 0);
            if (available && achievementNoticeRemaining > 0)
            {
                // Unscaled time keeps the toast timing independent of Time.timeScale, and the
                // clamp keeps the value from going below zero.
                achievementNoticeRemaining = Mathf.Max(0, achievementNoticeRemaining - Time.unscaledDeltaTime);
                // Moved to the end of root's children so it draws above HUD elements created after
                // it.
                achievementNotice.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Closes the drawer and redraws the HUD, whereas ResetAdministrationView leaves the office
        /// view in the world without calling Refresh.
        /// </summary>
        public void CloseAdministration()
        {
            managementOpen = false;
            Refresh();
        }

        public void ResetAdministrationView()
        {
            managementOpen = false;
            game.World.LeaveOffice();
        }

        /// <summary>
        /// Reopens on the last selected tab.
        /// </summary>
        void ToggleManagement()
        {
            if (managementOpen) CloseAdministration();
            else OpenManagement(tab);
        }

        /// <summary>
        /// Either way the management drawer ends up open on tab 2. When administration is
        /// unavailable, any modal is closed first and false tells the caller not to go on.
        /// </summary>
        bool RequireOffice()
        {
            if (AdministrationRules.Available(game.Save))
            {
                if (!managementOpen) OpenManagement(2);
                return true;
            }
            CloseModal();
            OpenManagement(2);
            return false;
        }

        /// <summary>
        /// Appends explanation rows to body. If the save has any office building, a button closes
        /// the drawer, focuses the world on the first office found and refreshes.
        /// </summary>
        void OfficeRequirement()
        {
            SectionHeading("事務室でできる仕事", null);
            Line("事務室が必要です", AdministrationRules.Requirement(game.Save), 104);
            Line("できること", "担当変更・採用・福利厚生・宣伝・研修を設定。\n帳簿と営業実績は事務室なしでも確認できます。", 112);
            var room = game.Save.buildings.FirstOrDefault(b => b.kind == BuildingKind.Office);
            if (room != null)
            {
                var already = Row(body, "FindOffice", 56);
                Button("FindDisconnectedOffice", already, "事務室の場所を確認", Vector2.zero, Vector2.one, new Vector2(8, 6), new Vector2(-8, -6), () => { CloseAdministration(); game.World.Focus(room.id); Refresh(); });
            }
            var build = Row(body, "OfficeBuildEntry", 60);
            // Preselects the office and clears the search text and the affordable-only filter, so
            // the catalogue opens with the office visible in it. The button is disabled while the
            // game is locked.
            Button("BuildOffice", build, "事務室を建てる　→", Vector2.zero, Vector2.one, new Vector2(8, 6), new Vector2(-8, -6), () =>
            {
                CloseAdministration();
                cataloguePreview = BuildingKind.Office;
                catalogueQuery = ""; catalogueAffordable = false;
                ShowBuildCatalogue(2);
            }, !game.Locked, Gold);
            // Cost and upkeep are computed from the current save each time the page is built, so
            // the figures follow any price changes.
            Line("建設の目安", $"2×2区画　建設 {StudyRules.Money(JapanEconomy.ConstructionCost(game.Save, BuildingKind.Office, 0))}\n維持 {StudyRules.Money(JapanEconomy.Upkeep(game.Save, BuildingKind.Office))} / 月\n営業中は建設不可。在籍者の仕事・契約は継続。", 128);
        }

        void AudioSettingsPage()
        {
            SettingHeading("音量");
            Sensitivity("BgmVolume", "BGM", "タイトル・経営・会話の音楽。0%で消音。変更はすぐに反映されます。", "OnsenInn.Settings.BgmVolume", StudyAudio.BgmVolume, true);
            Sensitivity("EffectsVolume", "効果音・環境音", "ボタン・建設の音と、水音・鳥の声。0%で消音。", "OnsenInn.Settings.EffectsVolume", StudyAudio.EffectsVolume, true);

            // Plays the confirm sound, which uses the effects volume, so the player can hear a
            // change right away while the music keeps playing.
            var preview = SettingRow("AudioPreview", "音を確かめる", "現在の効果音の音量で、決定音を鳴らします。BGMはそのまま流れます。", 64);
            SettingsButton("PreviewEffects", preview, "決定音を鳴らす", new Vector2(1, 0), Vector2.one, new Vector2(-250, 11), new Vector2(-24, -11), () => StudyAudio.Play(StudySound.Confirm));
        }

        /// <summary>
        /// Scrolls a credits view so that the line holding the character at sourceIndex sits near
        /// the top of the viewport.
        /// </summary>
        void JumpToCredit(TMPro.TextMeshProUGUI text, int sourceIndex)
        {
            // Forces a canvas and mesh update so that the rect sizes and textInfo describe the
            // current layout before they are measured.
            Canvas.ForceUpdateCanvases();
            text.ForceMeshUpdate();
            var scroll = text.GetComponentInParent<ScrollRect>();
            float overflow = scroll.content.rect.height - scroll.viewport.rect.height;
            // No overflow means the whole text already fits, so there is nothing to scroll.
            if (overflow <= 0) return;
            for (int i = 0; i < text.textInfo.characterCount; i++)
            {
                var character = text.textInfo.characterInfo[i];
                // Compares source indices because rich-text tags make the rendered character
                // positions differ from the string indices that IndexOf returned.
                if (character.index < sourceIndex) continue;
                var line = text.textInfo.lineInfo[character.lineNumber];
                var point = scroll.content.InverseTransformPoint(text.transform.TransformPoint(new Vector3(0, line.ascender)));
                scroll.StopMovement();
                scroll.verticalNormalizedPosition = 1f - Mathf.Clamp01((scroll.content.rect.yMax - point.y - 12) / overflow);
                return;
            }
        }

        public void ShowAudioCredits()
        {
            var panel = Modal("クレジット", 1040, 800);
            TitlePageHeader(panel);
            var list = Scroll("AudioCredits", panel, new Vector2(40, 100), new Vector2(-40, -155));
            var source = Resources.Load<TextAsset>("Audio/Credits");
            // A missing credits asset shows a fallback message instead of failing.
            FlowText(list, "AudioCreditsText", source != null ? source.text : "クレジットを読み込めませんでした。同梱のThirdPartyNotices/Credits.txtをご覧ください。", 19);
            // Takes the first text component in the list, which is the credits text just added,
            // since the content-pack credits are appended only later.
            var body = list.GetComponentInChildren<TextMeshProUGUI>();
            string[] groups = { "背景美術", "音楽・効果音", "フォント", "■ ライセンス" };
            string[] labels = { "背景", "音楽・効果音", "フォント", "ライセンス" };
            // A jump button appears only for headings found in the text; x is still derived from
            // i, so a missing heading leaves a gap, and i = 2 places its button at x = 524.
            for (int i = 0; i < groups.Length; i++)
            {
                // start is declared inside the loop, so each button's lambda keeps its own index.
                int start = body.text.IndexOf(groups[i], StringComparison.Ordinal);
                if (start < 0) continue;
                float x = 40 + i * 242;
                var jump = Button($"CreditJump{i}", panel, labels[i], new Vector2(0, 1), new Vector2(0, 1), new Vector2(x, -138), new Vector2(x + 228, -86), () => JumpToCredit(body, start));
                PaperButton(jump, true);
            }
            // Each content pack's credit is a separate text block after the main credits, so it
            // does not shift the indices the jump buttons use.
            foreach (string credit in ContentPacks.Credits) FlowText(list, "ContentPackCredit", "追加コンテンツ\n" + credit, 19);
            // Closes the modal and goes back to the title screen.
            var close = Button("CloseAudioCredits", panel, "タイトルへ戻る", new Vector2(1, 0), new Vector2(1, 0), new Vector2(-310, 25), new Vector2(-40, 75), () => { CloseModal(); ShowTitle(); });
            PaperButton(close);
            FocusModalControl("CreditJump0");
        }
    }
}
