/*
 * Builds the hotel's facility catalogue as a book-styled modal and fills it with the facilities
 * that pass the current filters. RequestBuildCatalogue picks the section and area, and during the
 * room-building tutorial steps it also picks the previewed kind. It then calls ShowBuildCatalogue,
 * which rebuilds the whole modal on every call. The area tabs, the section index, the search box
 * and the budget toggle each update shared fields (catalogueArea, catalogueCategory,
 * catalogueQuery, catalogueAffordable) and then refresh the index or the results. CatalogueMatches
 * turns those fields into the filtered, ordered list of definitions, and cataloguePreview holds
 * the facility the detail sheet and build button act on.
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
        /// <summary>
        /// Category -1 means no section filter, and a null area keeps the area from the last time
        /// the catalogue was open. The whole modal, including every widget field assigned below, is
        /// created anew on each call.
        /// </summary>
        public void ShowBuildCatalogue(int category = -1, ConstructionArea? area = null)
        {
            // The lock check runs before any field is written, so a locked game keeps its old
            // filters. The category is stored even when it is -1, which clears any section chosen
            // before.
            if (game.Locked) return; catalogueCategory = category;
            if (area != null) catalogueArea = area.Value;
            // A non-negative category overrides the area argument with that section's own area, so
            // the area and section shown never disagree.
            if (category >= 0) catalogueArea = ConstructionCatalogue.SectionArea((ConstructionSection)category);
            // When nothing was previewed before, Room is shown, so the detail sheet and the build
            // button always have a kind to act on. An earlier choice is kept.
            cataloguePreview ??= BuildingKind.Room;
            RectTransform modal = Modal("施設案内", 1328, 816);
            // The default title and divider made by Modal are hidden so the cover band and the
            // book title below stand in for them.
            modal.Find("ModalTitle").gameObject.SetActive(false); modal.Find("Divider").gameObject.SetActive(false);
            PaperModal(modal);
            Rect("OpenGuidebook", modal, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            MountainBand("FacilityCover", modal, new Vector2(0, 1), Vector2.one, new Vector2(10, -99), new Vector2(-10, -8));
            Icon("BookEmblem", modal, 0, new Vector2(40, 746), new Vector2(84, 790), TravelGold);
            BookLabel("BookTitle", modal, "温泉街の施設案内", new Vector2(0, 1), new Vector2(0, 1),
                new Vector2(100, -79), new Vector2(510, -30), 35, TravelCream, TextAlignmentOptions.TopLeft);
            ReceptionHeading(modal.Find("BookTitle").GetComponent<TextMeshProUGUI>());
            BookLabel("BookWalletCaption", modal, "建設資金", new Vector2(1, 1), Vector2.one, new Vector2(-405, -39), new Vector2(-94, -18), 14, TravelGold, TextAlignmentOptions.TopRight);
            BookLabel("BookWallet", modal, StudyRules.Money(game.Save.cash), new Vector2(1, 1), Vector2.one, new Vector2(-405, -86), new Vector2(-94, -41), 27, TravelCream, TextAlignmentOptions.TopRight);
            Button("CloseCatalogue", modal, "×", Vector2.one, Vector2.one, new Vector2(-69, -71), new Vector2(-28, -30), CloseModal, true, new Color(.84f, .88f, .74f));
            // The dictionary is cleared and refilled each time the modal is built, so it only
            // points at this modal's area buttons.
            catalogueAreas.Clear(); Button inn = Button("CatalogueAreaInn", modal, ConstructionCatalogue.AreaName(ConstructionArea.Inn), new Vector2(0, 1), new Vector2(0, 1), new Vector2(34, -156), new Vector2(298, -112), () => ChangeCatalogueArea(ConstructionArea.Inn));
            Button town = Button("CatalogueAreaTown", modal, ConstructionCatalogue.AreaName(ConstructionArea.Town), new Vector2(0, 1), new Vector2(0, 1), new Vector2(310, -156), new Vector2(574, -112), () => ChangeCatalogueArea(ConstructionArea.Town));
            Button special = Button("CatalogueAreaSpecial", modal, ConstructionCatalogue.AreaName(ConstructionArea.Special), new Vector2(0, 1), new Vector2(0, 1), new Vector2(586, -156), new Vector2(798, -112), () => ChangeCatalogueArea(ConstructionArea.Special));
            Button all = Button("CatalogueAreaAll", modal, "全施設", new Vector2(0, 1), new Vector2(0, 1), new Vector2(810, -156), new Vector2(928, -112), () => ChangeCatalogueArea(ConstructionArea.All));
            catalogueAreas[ConstructionArea.All] = all; catalogueAreas[ConstructionArea.Inn] = inn;
            catalogueAreas[ConstructionArea.Town] = town; catalogueAreas[ConstructionArea.Special] = special;
            // Clears only the section filter and keeps the current area.
            catalogueAll = Button("CatalogueAll", modal, "用途すべて", new Vector2(0, 1), new Vector2(0, 1), new Vector2(34, -250), new Vector2(160, -198), () => { catalogueCategory = -1; RefreshCatalogue(true); });
            // The index column must exist before RefreshCatalogueIndex, which clears and refills
            // it.
            catalogueIndex = Scroll("CatalogueIndex", modal, new Vector2(34, 90), new Vector2(172 - modal.rect.width, -260));
            VerticalLayoutGroup indexGroup = catalogueIndex.GetComponent<VerticalLayoutGroup>();
            indexGroup.spacing = 5; indexGroup.padding = new RectOffset(0, 0, 0, 8);
            RefreshCatalogueIndex();
            catalogueCategoryLabel = Text("BookSection", modal, "", new Vector2(0, 1), new Vector2(0, 1), new Vector2(196, -196), new Vector2(630, -164), 22, Green);
            catalogueCategoryLabel.fontStyle = FontStyles.Bold;
            catalogueCategoryLabel.enableAutoSizing = true; catalogueCategoryLabel.fontSizeMin = 17;
            catalogueCategoryLabel.fontSizeMax = 22;
            catalogueCount = Text("CatalogueCount", modal, "", new Vector2(0, 1), new Vector2(0, 1), new Vector2(196, -224), new Vector2(630, -200), 14, Muted);
            catalogueCount.lineSpacing = 0;
            RectTransform searchBox = Panel("CatalogueSearch", modal, new Vector2(0, 1), new Vector2(0, 1), new Vector2(659, -214), new Vector2(928, -170), new Color(.944f, .946f, .895f));
            catalogueSearch = searchBox.gameObject.AddComponent<TMP_InputField>();
            Icon("SearchPicture", searchBox, 17, new Vector2(9, 9), new Vector2(28, 28), null);
            RectTransform searchViewport = Rect("TextViewport", searchBox, Vector2.zero, Vector2.one, new Vector2(35, 3), new Vector2(-38, -3));
            searchViewport.gameObject.AddComponent<RectMask2D>();
            TextMeshProUGUI content = Text("SearchText", searchViewport, "", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, 17);
            TextMeshProUGUI placeholder = Text("Placeholder", searchViewport, "名前・用途でさがす", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, 16, Muted);
            content.alignment = placeholder.alignment = TextAlignmentOptions.Left;
            // SetTextWithoutNotify restores the previous query without a refresh, because the
            // listener is added only afterwards. After that, each edit stores the text in
            // catalogueQuery and refreshes the list. The font falls back to game.Font when no UI
            // font is assigned.
            catalogueSearch.textViewport = searchViewport; catalogueSearch.textComponent = content; catalogueSearch.placeholder = placeholder; catalogueSearch.lineType = TMP_InputField.LineType.SingleLine; catalogueSearch.fontAsset = uiFont != null ? uiFont : game.Font; catalogueSearch.SetTextWithoutNotify(catalogueQuery); catalogueSearch.onValueChanged.AddListener(v => { catalogueQuery = v; RefreshCatalogue(true); });
            // Setting text through the property does fire onValueChanged, so the query is cleared
            // and the list refreshed by the listener above. The field is then focused again for
            // typing.
            Button("ClearSearch", searchBox, "×", new Vector2(1, 0), Vector2.one, new Vector2(-32, 3), new Vector2(-3, -3), () => { catalogueSearch.text = ""; catalogueSearch.ActivateInputField(); }, true, new Color(.88f, .9f, .78f));
            RectTransform results = Rect("CatalogueResults", modal, Vector2.zero, new Vector2(0, 1), new Vector2(196, 90), new Vector2(928, -236));
            catalogueList = Scroll("CatalogueScroll", results, Vector2.zero, Vector2.zero);
            // Scrolling is made faster than the default so a wheel step moves a good part of a
            // result card.
            catalogueList.GetComponent<VerticalLayoutGroup>().spacing = 12; catalogueList.GetComponentInParent<ScrollRect>().scrollSensitivity = 48;
            RectTransform detail = Rect("CatalogueDetail", modal, Vector2.zero, new Vector2(0, 1), new Vector2(956, 28), new Vector2(1295, -164));
            PaperSheet("SelectedFacilityPaper", detail, Vector2.zero, Vector2.one, new Vector2(-15, -5), new Vector2(13, 10), false);
            FlatPaper("DetailStripe", detail, new Vector2(0, 1), Vector2.one, new Vector2(0, 4), new Vector2(0, 8), Green);
            BookLabel("DetailSection", detail, "施設の仕様", new Vector2(0, 1), new Vector2(0, 1), new Vector2(5, -29), new Vector2(150, -4), 15, Muted);
            // Does nothing until a facility is previewed.
            catalogueHelp = Button("CatalogueHelp", detail, "詳しく", new Vector2(1, 1), Vector2.one, new Vector2(-91, -30), new Vector2(-3, 0), () => { if (cataloguePreview != null) ShowFacilityHelp(cataloguePreview.Value, true); });
            TextMeshProUGUI helpLabel = catalogueHelp.GetComponentInChildren<TextMeshProUGUI>();
            helpLabel.fontSizeMin = 13; helpLabel.fontSizeMax = 14; helpLabel.lineSpacing = 0;
            helpLabel.rectTransform.offsetMin = new Vector2(6, 2); helpLabel.rectTransform.offsetMax = new Vector2(-6, -2);
            catalogueTitle = Text("SelectedFacilityName", detail, "", new Vector2(0, 1), Vector2.one, new Vector2(4, -76), new Vector2(-4, -36), 25, Green);
            catalogueTitle.fontStyle = FontStyles.Bold; catalogueTitle.enableAutoSizing = true; catalogueTitle.fontSizeMin = 20;
            catalogueTitle.fontSizeMax = 25;
            catalogueStage = BookArt("SelectedDisplayGround", detail, new Vector2(0, 1), Vector2.one, new Vector2(-2, -322), new Vector2(2, -84)).transform as RectTransform;
            RectTransform portraitFrame = Rect("PortraitFrame", detail, new Vector2(0, 1), Vector2.one, new Vector2(-5, -323), new Vector2(5, -82));
            cataloguePortrait = Rect("SelectedFacilityPreview", portraitFrame, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero).gameObject.AddComponent<RawImage>();
            cataloguePortrait.raycastTarget = false;
            AspectRatioFitter fit = cataloguePortrait.gameObject.AddComponent<AspectRatioFitter>();
            // FitInParent with a 1024/768 ratio (4:3) keeps the preview picture inside its frame
            // at its own proportions, letterboxed rather than stretched.
            fit.aspectMode = AspectRatioFitter.AspectMode.FitInParent; fit.aspectRatio = 1024f / 768f;
            catalogueFootprint = Text("SelectedFootprint", detail, "", new Vector2(0, 1), Vector2.one, new Vector2(8, -324), new Vector2(-8, -302), 14, Muted, TextAlignmentOptions.TopRight);
            BookLabel("ConstructionCostCaption", detail, "建設費", new Vector2(0, 1), new Vector2(.61f, 1), new Vector2(8, -350), new Vector2(-4, -330), 13, Muted);
            catalogueCost = Text("ConstructionCost", detail, "", new Vector2(0, 1), new Vector2(.61f, 1), new Vector2(8, -393), new Vector2(-4, -353), 24, Ink);
            catalogueCost.fontStyle = FontStyles.Bold; catalogueCost.lineSpacing = 0;
            BookLabel("UpkeepCaption", detail, "月の施設費", new Vector2(.61f, 1), Vector2.one, new Vector2(4, -350), new Vector2(-8, -330), 13, Muted);
            catalogueUpkeep = Text("UpkeepCost", detail, "", new Vector2(.61f, 1), Vector2.one, new Vector2(4, -384), new Vector2(-8, -353), 19, Ink);
            catalogueRole = Text("SelectedRole", detail, "", new Vector2(0, 1), Vector2.one, new Vector2(8, -432), new Vector2(-8, -406), 16, Green); catalogueRole.fontStyle = FontStyles.Bold;
            RectTransform descriptionViewport = Scroll("CatalogueDetailScroll", detail, new Vector2(6, 74), new Vector2(-4, -442));
            catalogueDetailRow = Row(descriptionViewport, "CatalogueDetailText", 200, Color.clear);
            // Removing the sprite with a clear colour leaves the description row as a plain layout
            // holder behind the text.
            catalogueDetailRow.GetComponent<Image>().sprite = null;
            catalogueDetail = Text("CatalogueDescription", catalogueDetailRow, "", Vector2.zero, Vector2.one, new Vector2(2, 4), new Vector2(-4, -4), 16);
            catalogueDetail.lineSpacing = 3;
            // The kind is copied into a local before CloseModal, so RememberBuild receives the
            // facility chosen here whatever closing the modal does to the fields.
            cataloguePlace = Button("PlaceFacility", detail, "この施設を建てる　→", Vector2.zero, new Vector2(1, 0), new Vector2(3, 0), new Vector2(-3, 56), () => {
                if (cataloguePreview == null) return; BuildingKind selected = cataloguePreview.Value; CloseModal(); RememberBuild(selected); }, true, Vermilion);
            // Toggles the budget filter. CatalogueMatches then hides facilities whose cost on the
            // current floor is above the cash on hand.
            Button("AffordableOnly", modal, "予算内", Vector2.zero, Vector2.zero, new Vector2(196, 28), new Vector2(316, 84), () => { catalogueAffordable = !catalogueAffordable; RefreshCatalogue(true); });
            // The search text is cleared without notify so this reset causes one refresh, not two.
            // Area and section are left as they are.
            Button("ResetCatalogue", modal, "検索・予算を解除", Vector2.zero, Vector2.zero, new Vector2(328, 28), new Vector2(548, 84), () => { catalogueAffordable = false; catalogueQuery = ""; catalogueSearch.SetTextWithoutNotify(""); RefreshCatalogue(true); });
            // Tab-like buttons (area tabs, section buttons made by RefreshCatalogueIndex, and the
            // all-uses button) get the true style, and every other button in the modal gets false.
            foreach (Button extra in modal.GetComponentsInChildren<Button>())
            {
                PaperButton(extra, extra.name.StartsWith("CatalogueArea") || extra.name.StartsWith("CatalogueCategory") || extra == catalogueAll);
            }
            // Runs only after every widget it fills has been created.
            RefreshCatalogue(true);
            // In the tutorial, the tutorial overlay is refreshed and the canvases are forced to
            // update, so layout positions are current this frame rather than next.
            if (TutorialRules.Active(game.Save))
            {
                RefreshTutorialHud();
                Canvas.ForceUpdateCanvases();
            }
        }
        /// <summary>
        /// Main way to open the catalogue. It does nothing while the game is locked or loading.
        /// </summary>
        public void RequestBuildCatalogue(int category = -1)
        {
            if (game.Locked || StudyLoading.Active) return;
            if (TutorialRules.Active(game.Save))
            {
                TutorialStep step = game.Save.tutorial.step;
                // During these two tutorial steps the catalogue always opens on the kind the step
                // needs: Room for BuildRoom, Path for ConnectRoom. It opens in the Inn area at
                // that kind's primary section.
                if (step == TutorialStep.BuildRoom || step == TutorialStep.ConnectRoom)
                {
                    BuildingKind kind = step == TutorialStep.BuildRoom ? BuildingKind.Room : BuildingKind.Path;
                    // Search and budget filters are cleared because either could otherwise hide
                    // the kind the tutorial asks for.
                    catalogueQuery = ""; catalogueAffordable = false; cataloguePreview = kind;
                    ShowBuildCatalogue((int)ConstructionCatalogue.PrimarySection(kind),
                        ConstructionArea.Inn);
                    return;
                }
            }
            // A negative argument reopens the last chosen section. For example, after picking
            // section 3, a later RequestBuildCatalogue() calls ShowBuildCatalogue(3).
            ShowBuildCatalogue(category >= 0 ? category : catalogueCategory);
        }
        /// <summary>
        /// The set of sections depends on the area, so the index is rebuilt and the section filter
        /// dropped before the results are refreshed.
        /// </summary>
        private void ChangeCatalogueArea(ConstructionArea area)
        {
            catalogueArea = area;
            catalogueCategory = -1;
            RefreshCatalogueIndex();
            RefreshCatalogue(true);
        }
        /// <summary>
        /// Rebuilds the section buttons for the current area and records each one in catalogueTabs
        /// by section.
        /// </summary>
        private void RefreshCatalogueIndex()
        {
            Clear(catalogueIndex);
            catalogueTabs.Clear();
            ConstructionArea? lastArea = null;
            foreach (ConstructionSection section in ConstructionCatalogue.Sections(catalogueArea))
            {
                ConstructionArea sectionArea = ConstructionCatalogue.SectionArea(section);
                // In the All view, a heading row is added whenever a section's area differs from
                // the one before it. Sections that come grouped by area therefore get one heading
                // per area.
                if (catalogueArea == ConstructionArea.All && lastArea != sectionArea)
                {
                    lastArea = sectionArea;
                    RectTransform heading = Row(catalogueIndex, "IndexArea" + sectionArea,
                        30, Color.clear);
                    Text("IndexAreaLabel", heading, ConstructionCatalogue.AreaName(sectionArea),
                        Vector2.zero, Vector2.one, new Vector2(2, 2), new Vector2(-2, -2),
                        13, Muted).lineSpacing = 0;
                }
                RectTransform row = Row(catalogueIndex, "IndexSection" + (int)section, 56, Color.clear);
                // InnService gets a hand-written two-line label, and every other section uses its
                // catalogue name.
                string indexLabel = section == ConstructionSection.InnService
                    ? "食事・入浴\n売店" : ConstructionCatalogue.SectionName(section);
                Button button = Button("CatalogueCategory" + (int)section, row, indexLabel,
                    Vector2.zero, Vector2.one, new Vector2(0, 2), new Vector2(0, -2), () => {
                        catalogueCategory = (int)section;
                        if (catalogueArea == ConstructionArea.All)
                        {
                            catalogueArea = ConstructionCatalogue.SectionArea(section);
                            RefreshCatalogueIndex();
                        }
                        RefreshCatalogue(true); });
                TextMeshProUGUI buttonLabel = button.GetComponentInChildren<TextMeshProUGUI>();
                buttonLabel.fontSizeMin = 14; buttonLabel.fontSizeMax = 16;
                buttonLabel.lineSpacing = 0;
                buttonLabel.rectTransform.offsetMin = new Vector2(4, 3);
                buttonLabel.rectTransform.offsetMax = new Vector2(-4, -3);
                PaperButton(button, true); catalogueTabs.Add(section, button);
            }
            // The layout is rebuilt at once so the content size is right before the scroll is
            // reset. A normalized position of 1 is the top.
            LayoutRebuilder.ForceRebuildLayoutImmediate(catalogueIndex);
            catalogueIndex.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 1;
        }
        /// <summary>
        /// The trimmed, lowercased query is read when this method is called. Area, section, budget
        /// and cash are read each time the lazy result is enumerated. An empty query matches
        /// everything. Otherwise the query must appear as a substring of the lowercased name,
        /// detail and both sets of search terms joined by spaces. For example, " Bath " becomes
        /// "bath". Results are ordered by primary section, then by kind number.
        /// </summary>
        public IEnumerable<BuildingDef> CatalogueMatches()
        {
            string query = catalogueQuery.Trim().ToLowerInvariant();
            return ConstructionCatalogue.OfferedDefinitions.Where(d =>
                ConstructionCatalogue.Matches(d.kind, catalogueArea, catalogueCategory)
                && (!catalogueAffordable || JapanEconomy.ConstructionCost(game.Save, d.kind, game.World.CurrentFloor) <= game.Save.cash)
                && (query.Length == 0 || (d.name + " " + d.detail + " "
                    + FacilityCatalogue.SearchTerms(d.kind)
                    + " " + ConstructionCatalogue.SearchTerms(d.kind)).ToLowerInvariant().Contains(query)))
                .OrderBy(d => (int)ConstructionCatalogue.PrimarySection(d.kind))
                .ThenBy(d => (int)d.kind);
        }
    }
}
