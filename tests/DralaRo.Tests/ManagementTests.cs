/*
 * Drives the planning-month management screens through the shared Town helpers, pressing controls
 * by name and reading the screen text that Show returns, then checking both that text and the save
 * in Game.Save. Most tests start a town with the guide off, change a setting, and settle a month
 * so that Game.Last holds the report the change was used in. Hold puts full-edition buildings
 * straight into the running save, and the loan and racecourse test uses it to reach forms the
 * trial's catalogue does not offer. The last two tests start a town with the guide on and follow
 * or leave it by clicks.
 */
using System.Linq;
using DralaRo;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static DralaRo.Tests.Town;

namespace DralaRo.Tests
{
    // The management screens a player reaches in the planning month: policy, publicity, the office and its staff, relocation,
    // the town loan and the racecourse, and the opening guide (開業ガイド) followed click by click.
    public sealed class ManagementTests
    {
        // Full-edition buildings (not in the trial's list) set into the running town as a full-edition save holds them.
        static Building Hold(BuildingKind kind)
        {
            // The candidate is added to this live save, not to a copy, so anything it leaves
            // behind shows in the running town.
            StudySave s = Game.Save;
            // Each ring cell is tried unrotated and then rotated, so every cell gives two
            // candidates before the search moves outward.
            foreach (Vector2Int at in Rings(40))
                foreach (bool rotated in new[] { false, true })
                {
                    // Cells outside the study area are skipped before a building is made for them.
                    if (!StudyRules.Inside(at.x, at.y)) continue;
                    var b = new Building { id = s.nextBuilding, kind = kind, x = at.x, z = at.y, rotated = rotated };
                    // All three siting checks must pass; their reasons are thrown away because a
                    // refused cell only moves the search on.
                    if (!FloorRules.CanBuild(s, b, out _) || !MoreGuestFacilities.CanSite(s, b, out _) || !InnExpansion.CanSite(s, b, out _)) continue;
                    // The building goes into the list before the connection check because
                    // Connected reads the buildings from the save.
                    s.buildings.Add(b);
                    // Only a connected site is kept; the id counter advances and the world and HUD
                    // are rebuilt only then, so a refused try leaves the id free for the next
                    // candidate.
                    if (StudyRules.Connected(s).Contains(b)) { s.nextBuilding++; Game.World.Rebuild(); Game.Hud.Refresh(); return b; }
                    // Taking the refused building out again leaves the save as it was before the
                    // try.
                    s.buildings.Remove(b);
                }
            // This is reached only when no cell in the 40 rings, in either rotation, both passes
            // the checks and joins the town, so the test fails and names the kind.
            throw new Xunit.Sdk.XunitException("no site joins a " + kind);
        }

        /// <summary>
        /// Callers read Game.Last and the report screen only after both the Results phase and an
        /// open modal have been seen.
        /// </summary>
        static void SettleMonth(Player p)
        {
            ToResults(p);
            Until(p, () => Game.Phase == StudyPhase.Results && Game.Hud.ModalOpen, "the month-end report");
        }

        [Fact]
        public void ServicePolicyChangedOnEachTabRunsTheNextMonth()
        {
            // Each tab of the policy screen gets one change before a single apply, so the check
            // covers changes kept across tab switches.
            Player p = NewTown(false);
            Click(p, "PolicyQuick"); Click(p, "SimplePolicyDetails");
            Click(p, "RoomRatePlus");
            Click(p, "ServiceTab1"); Click(p, "ServiceStyle2");
            Click(p, "ServiceTab2"); Click(p, "AcceptPets1");
            Click(p, "ServiceTab3"); Click(p, "DayBath1");
            Click(p, "ApplyServicePolicy");
            Assert.Contains("保存しました。次の営業から適用します。", p.Show());
            Click(p, "CloseServicePolicy");
            SettleMonth(p);
            // Game.Last holds the settled month, so these are the settings the month actually ran
            // with, not only the ones saved.
            ServicePolicySettings used = Game.Last.servicePolicy.settings;
            Assert.Equal((9500, ServiceStyle.Attentive, true, true), (used.roomRate, used.service, used.acceptPets, used.dayBathEnabled));
            Click(p, "ResultPolicyCampaign"); Click(p, "OpenPolicyResults");
            Assert.Contains("経営方針の実績", p.Show());
            Assert.Contains("ペット対応は接続された離れ", p.Show());
            // Next month: the simple page's おまかせ, and 前月の実績 returns to the policy it was opened from.
            Click(p, "ClosePolicyResults"); Click(p, "ReopenResults"); Click(p, "NextMonth");
            // SimplePolicy3 on the simple page picks the Premium mode, and the check reads it back
            // from the save.
            Click(p, "PolicyQuick"); Click(p, "SimplePolicy3"); Click(p, "ApplyServicePolicy");
            Assert.Equal(ServicePolicyMode.Premium, Game.Save.servicePolicyMode);
            // When the results are opened from the policy screen, their close button leads back to
            // the policy, not to the report.
            Click(p, "PolicyLastResult");
            Assert.Contains("[ClosePolicyResults] 方針へ戻る", p.Show());
            Click(p, "ClosePolicyResults");
            Assert.Contains("[ApplyServicePolicy] この方針でおまかせ", p.Show());
        }

        [Fact]
        public void PublicityNeedsAnOfficeThenItsCampaignRunsTheNextMonth()
        {
            Player p = NewTown(false);
            Click(p, "PublicityQuick");
            Assert.Contains("広告・企画の適用には、玄関につながる事務室が必要です。", p.Show());
            // Without a joined office the campaign is chosen and applied but stays inactive, and
            // the next assert proves it.
            Click(p, "CampaignMedia1"); Click(p, "ApplyServicePolicy");
            Assert.False(CampaignRules.Active(Game.Save));
            Click(p, "CloseServicePolicy");
            BuildOffice(p);
            Click(p, "PublicityQuick"); Click(p, "CampaignMedia1"); Click(p, "CampaignBudget1");
            Click(p, "ApplyServicePolicy");
            Assert.Contains("保存しました。次の営業から適用します。", p.Show());
            SettleMonth(p);
            CampaignReport c = Game.Last.campaign;
            Assert.True(c.Valid);
            // The settled report keeps the online media and an advertising cost of 50000, which
            // the one CampaignBudget1 press chose.
            Assert.Equal((CampaignMedia.Online, 50000L), (c.plan.media, c.advertisingCost));
        }

        [Fact]
        public void DrawerRosterAssignsARoleAndRecruitmentSavesTermsAndHires()
        {
            Player p = NewTown(false);
            // The quarter second gives the management drawer time to open before its tab list is
            // read.
            p.Key("M"); p.Seconds(.25f);
            Assert.Contains("[Tab4] 温泉街・店舗の利用", p.Show());
            Click(p, "CloseManagement");
            BuildOffice(p);
            // Assign1 then AssignRole1 sets the role of the staff member with id 1 to cooking, and
            // the roster line shows it.
            Click(p, "StaffQuick"); Click(p, "Assign1"); Click(p, "AssignRole1");
            Assert.Equal(StaffRole.Cooking, Game.Save.staff.Single(e => e.id == 1).role);
            Assert.Contains("[Assign1] 料理", p.Show());
            Click(p, "OpenRecruitment");
            Click(p, "RecruitmentSalaryPlus"); Click(p, "RecruitmentHoursMinus"); Click(p, "RecruitmentRolePlus");
            Assert.Contains("条件を更新すると、応募者を確認できます。", p.Show());
            // Applying the terms loads a new applicant list, so the wait needs both the loading to
            // end and the list heading to appear.
            Click(p, "RecruitmentApply");
            Until(p, () => !StudyLoading.Active && p.Show().Contains("今月の応募者"), "the applicants under the new terms");
            RecruitmentTerms t = Game.Save.recruitment;
            Assert.Equal((235000L, 7, 1), (t.monthlyWage, t.dailyHours, t.targetRole));
            long cash = Game.Save.cash;
            // The first line starting with a hire button gives its id; for example "[RecruitHire3]
            // …" splits at ']' to "[RecruitHire3", and trimming '[' leaves "RecruitHire3".
            string hire = p.Show().Split('\n').First(l => l.StartsWith("[RecruitHire")).Split(']')[0].TrimStart('[');
            Click(p, hire);
            Assert.Equal(5, Game.Save.staff.Count);
            Assert.Equal(7, Game.Save.staff.Last().contract.dailyHours);
            // Cash drops by exactly the hiring fee, so no wage is charged at the moment of hiring.
            Assert.Equal(cash - RecruitmentRules.HiringFee, Game.Save.cash);
            Assert.Contains("今月の採用 1/3人", p.Show());
        }

        [Fact]
        public void WelfareSavesAndTrainingNeedsAJoinedTrainingRoom()
        {
            Player p = NewTown(false);
            BuildOffice(p);
            Click(p, "StaffQuick");
            Assert.Contains("研修室の接続が必要です。", p.Show());
            // With no training room joined yet, the plus button leaves the training level at 0.
            Click(p, "Plus4");
            Assert.Equal(0, Game.Save.training);
            Click(p, "OpenWelfare"); Click(p, "WelfareToggle4");
            Assert.True(Game.Save.welfare.bathing);
            Click(p, "WelfareClose");
            // The catalogue item id is the integer value of the Training kind, so the button name
            // follows the enum.
            Click(p, "OpenCatalogue"); Click(p, "CatalogueAreaInn"); Click(p, "CatalogueCategory2"); Click(p, "CatalogueItem" + (int)BuildingKind.Training);
            Click(p, "PlaceFacility");
            Vector2Int site = Site(BuildingKind.Training);
            // Escape leaves placement mode before the staff screen is opened again.
            PickCell(p, site.x, site.y); p.Key("Escape"); p.Seconds(.25f);
            Click(p, "StaffQuick"); Click(p, "Plus4");
            // Once the room is joined, the same plus button raises training from 0 to 1.
            Assert.Equal(1, Game.Save.training);
            Assert.Contains("通常研修", p.Show());
        }

        [Fact]
        public void RelocationRotatesTheOfficeAndItsInteriorOpensTheComputer()
        {
            Player p = NewTown(false);
            Building office = BuildOffice(p);
            PickCell(p, office.x, office.z);
            Click(p, "MoveFacility");
            // Three steps north pass the two-cell limit from the month's starting position, so the
            // screen shows the limit message instead of accepting the move.
            for (int i = 0; i < 3; i++) Click(p, "RelocateNorth");
            Assert.Contains("今月の元の位置から2マス以内を選んでください。", p.Show());
            // Reset returns the office to its starting cell, and rotating alone is a move the
            // check accepts.
            Click(p, "RelocateReset"); Click(p, "RelocateRotate");
            Assert.Contains("移設できます。", p.Show());
            Click(p, "ApplyRelocation");
            Assert.True(office.rotated);
            // The move is marked for the next month, one after the current Game.Save.month.
            Assert.Equal(Game.Save.month + 1, office.moveMonth);
            Assert.Contains("配置を変更しました。", p.Show());
            Click(p, "EnterOffice"); p.Seconds(1);
            Assert.True(Game.World.OfficeViewActive);
            Assert.True(Game.World.OfficeComputerReady);
            Assert.Contains("[EnterOffice] 事務室から出る", p.Show());
            // A second press on the same control leaves the office view, and the camera goes back
            // to orthographic.
            Click(p, "EnterOffice");
            Assert.False(Game.World.OfficeViewActive);
            Assert.True(Game.World.Camera.orthographic);
        }

        // The trial refuses to save a town that holds either building, so the loan and the ticket are refused at saving, and
        // neither the cash nor the record changes.
        [Fact]
        public void TownLoanAndRacecourseFromBehindTheTrialOpenTheirFormsAndKeepTheCash()
        {
            // The cash is taken before any building is placed, so every later comparison is
            // against the town's opening cash.
            Player p = NewTown(false);
            long cash = Game.Save.cash;
            Building lender = Hold(BuildingKind.TownLender);
            PickCell(p, lender.x, lender.z);
            Click(p, "LoanCounter");
            Assert.Contains("月利 1%（残高に適用）　／　6回返済", p.Show());
            // The maximum amount is twice the forecast sales; for example, a forecast of 1,200,000
            // in sales fills the field with 2,400,000.
            Click(p, "上限額");
            Assert.Contains("[ModalInput] " + StudyRules.Forecast(Game.Save).Sales * 2, p.Show());
            Click(p, "借りる");
            // The loan is refused at saving, so neither the cash nor the loan balance moves.
            Assert.Equal((cash, 0L), (Game.Save.cash, Game.Save.loanBalance));
            Assert.Equal("体験版では利用できない施設が含まれています。", Game.SaveError);
            // The form still offers the same maximum after the refusal, so the failed loan left
            // the forecast unchanged.
            Click(p, "上限額");
            Assert.Contains("[ModalInput] " + StudyRules.Forecast(Game.Save).Sales * 2, p.Show());
            Click(p, "閉じる");
            Building course = Hold(BuildingKind.Racecourse);
            PickCell(p, course.x + 1, course.z + 1);
            Click(p, "OpenRacecourse"); Click(p, "RaceHorse2"); Click(p, "RaceStake1");
            Assert.Contains("コモレビに5.0万円", p.Show());
            Click(p, "BuyRaceTicket");
            Assert.Contains("馬券を購入できませんでした。資金は変更していません：体験版では利用できない施設が含まれています。", p.Show());
            Assert.Equal(cash, Game.Save.cash);
            // No race ticket is recorded after the refused purchase.
            Assert.Null(RacingRules.Current(Game.Save));
        }

        [Fact]
        public void TutorialFollowedByClicksFromTheFirstStepToItsEnd()
        {
            // Without the false argument the town opens with the guide running, and its first page
            // shows step 1 of 5.
            Player p = NewTown();
            Assert.Contains("夏希　1 / 5", p.Show());
            Click(p, "TutorialAction");
            Assert.Equal(TutorialStep.BuildRoom, Game.Save.tutorial.step);
            Assert.Contains("「建てる」を開こう", p.Show());
            Click(p, "OpenCatalogue");
            Assert.Contains("「和室」で準備できたわ。", p.Show());
            Click(p, "PlaceFacility");
            Assert.True(Game.Hud.TeachingRotation);
            // This action moves the guide on from teaching rotation, and the room placement plan
            // is read only after it.
            Click(p, "TutorialAction");
            TutorialPlacementPlan plan = Game.TutorialGuide.Plan;
            // The room count is taken first so the next pick, off the spotlight plot, can be shown
            // to add no room.
            int rooms = Game.Save.buildings.Count(b => b.kind == BuildingKind.Room);
            PickCell(p, plan.roomX + 3, plan.roomZ, plan.floor);   // the spotlight takes only its own plot
            Assert.Equal(rooms, Game.Save.buildings.Count(b => b.kind == BuildingKind.Room));
            PickCell(p, plan.roomX, plan.roomZ, plan.floor);
            Assert.Equal(TutorialStep.ConnectRoom, Game.Save.tutorial.step);
            Click(p, "OpenCatalogue"); Click(p, "PlaceFacility");
            // The plan is read again on each pass, so each pick goes to whatever first path cell
            // the guide holds then; the loop ends when the step leaves ConnectRoom or after 20
            // picks.
            for (int i = 0; i < 20 && Game.Save.tutorial.step == TutorialStep.ConnectRoom; i++)
                PickCell(p, Game.TutorialGuide.Plan.path[0].x, Game.TutorialGuide.Plan.path[0].y, plan.floor);
            Assert.Equal(TutorialStep.Operate, Game.Save.tutorial.step);
            Assert.Contains("通路がつながったわ！", p.Show());
            Click(p, "StartMonth"); Click(p, "Settle");
            // Settling leads to the Results phase with the guide's first review page on screen.
            Until(p, () => Game.Phase == StudyPhase.Results && p.Show().Contains("琴音　1 / 3　何人泊まった？"), "the first review page");
            Click(p, "TutorialReviewNext");
            Assert.Contains("琴音　2 / 3　いくら残った？", p.Show());
            Click(p, "TutorialReviewNext"); Click(p, "TutorialPolicyAction");
            Assert.Contains("[CloseServicePolicy] 帳簿へ戻る", p.Show());
            // SimplePolicy1 on the simple page is the Budget mode that the guide's last check
            // expects.
            Click(p, "SimplePolicy1"); Click(p, "ApplyServicePolicy");
            Assert.Contains("方針を保存しました。来月の稼働と利益、どう変わるか楽しみですね。", p.Show());
            Click(p, "NextMonth");
            // Going on to the next month ends the guide and shows its closing line.
            Assert.False(TutorialRules.Active(Game.Save));
            Assert.Contains("開業ガイドはここまで。", p.Show());
            Assert.Equal(ServicePolicyMode.Budget, Game.Save.servicePolicyMode);
        }

        [Fact]
        public void TutorialSpotlightExitClosesTheCatalogueAndEndsTheGuide()
        {
            Player p = NewTown();
            // Opening the catalogue during the guide's building step turns the spotlight on, which
            // the exit then has to clear.
            Click(p, "TutorialAction"); Click(p, "OpenCatalogue");
            Assert.True(Game.Hud.TutorialSpotlightActive);
            Click(p, "TutorialModalExit");
            // One exit closes the modal, turns off the spotlight and ends the guide together.
            Assert.False(Game.Hud.ModalOpen || Game.Hud.TutorialSpotlightActive || TutorialRules.Active(Game.Save));
            Assert.DoesNotContain("[TutorialAction]", p.Show());
        }
    }
}
