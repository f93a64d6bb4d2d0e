/*
 * Builds the construction catalogue grid and its detail pane, a facility help modal, and the
 * monthly finance report modal with tabbed ledger pages, along with small helpers that draw and
 * format ledger rows. RefreshCatalogue rebuilds the card grid from CatalogueMatches, keeps
 * cataloguePreview pointing at a visible match, and finishes by calling UpdateCatalogueSelection.
 * SelectCatalogue also calls UpdateCatalogueSelection when a card is clicked, and both share
 * cataloguePreview and the catalogueCards map from kind to card motion. ShowFinance sets
 * financeOpen, opens a modal and hands a recorded report to FinancePages, which builds four scroll
 * pages with matching tabs. CloseFinance clears financeOpen and routes back according to the menu
 * caller and the game phase.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo
{
    public sealed partial class StudyHud : MonoBehaviour
    {
        /// <summary>
        /// Rebuilds every card from scratch on each call. Passing false for resetScroll restores
        /// the vertical position read before the rebuild instead of jumping back to the top.
        /// </summary>
        private void RefreshCatalogue(bool resetScroll = true)
        {
            if (catalogueList == null)
            {
                return;
            }

            ScrollRect scroll = catalogueList.GetComponentInParent<ScrollRect>();
            // The position is captured before the list is cleared, because clearing and re-adding
            // rows changes the content height.
            float previousScroll = scroll.verticalNormalizedPosition;
            // Materialized once so the visible count, the preview check, the demo count and the
            // grid loop all work from the same list.
            BuildingDef[] matches = CatalogueMatches().ToArray();
            CatalogueVisibleCount = matches.Length;
            Clear(catalogueList);
            // Emptied together with the list's children so the map only holds cards created in
            // this pass.
            catalogueCards.Clear();

            // Keeps the current preview if it is still among the matches; otherwise it falls back
            // to the first match, or to null when nothing matches. For example, switching to a
            // section that lacks the previewed facility moves the preview to that section's first
            // card.
            if (!cataloguePreview.HasValue || !matches.Any(d => d.kind == cataloguePreview.Value))
            {
                if (matches.Length == 0)
                {
                    cataloguePreview = null;
                }
                else
                {
                    cataloguePreview = matches[0].kind;
                }
            }

            foreach (var tab in catalogueTabs)
            {
                // A tab is highlighted when its key cast to int equals catalogueCategory; a
                // negative catalogueCategory means no section filter and lights the catalogueAll
                // button instead.
                SetButtonSelected(tab.Value, catalogueCategory == (int)tab.Key);
            }
            foreach (var area in catalogueAreas)
            {
                SetButtonSelected(area.Value, catalogueArea == area.Key);
            }
            SetButtonSelected(catalogueAll, catalogueCategory < 0);

            // Found by GameObject name among every button under the modal; if no such button
            // exists, its highlight step is skipped.
            Button affordable = modal.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == "AffordableOnly");
            if (affordable != null)
            {
                SetButtonSelected(affordable, catalogueAffordable);
            }

            // With no section filter only the area name is shown; otherwise the area and section
            // names are joined by a full-width slash, with the int category cast back to
            // ConstructionSection.
            catalogueCategoryLabel.text = catalogueCategory < 0
                ? ConstructionCatalogue.AreaName(catalogueArea)
                : ConstructionCatalogue.AreaName(catalogueArea) + " ／ " + ConstructionCatalogue.SectionName((ConstructionSection)catalogueCategory);

            // In demo mode the label counts how many matches the demo lets the player build
            // against all matches. Otherwise it shows the matches against every offered
            // definition.
            catalogueCount.text = StudyDemo.Enabled
                ? string.Format("{0} 種類を体験 / {1} 種類掲載", matches.Count(d => StudyDemo.CanBuild(d.kind)), matches.Length)
                : string.Format("{0} 種類\u3000/\u3000全 {1} 種類", matches.Length, ConstructionCatalogue.OfferedDefinitions.Count());

            // (n + 2) / 3 is integer ceiling division for three cards per row. For example, 7
            // matches gives 9 / 3 = 3 rows, and the last row holds one card before the loop breaks
            // at index 7.
            for (int row = 0; row < (matches.Length + 2) / 3; row++)
            {
                RectTransform line = Row(catalogueList, "CatalogueRow" + row, 234, Color.clear);
                for (int column = 0; column < 3; column++)
                {
                    int index = row * 3 + column;
                    if (index >= matches.Length)
                    {
                        break;
                    }

                    BuildingDef def = matches[index];
                    // Each card spans a third of the row by its anchors. Column 2 runs from 0.667
                    // to 1.0, inset by 5 pixels horizontally and 3 pixels vertically.
                    float left = column / 3f;
                    // def is declared inside the loop body, so each click lambda captures its own
                    // kind.
                    Button card = Button("CatalogueItem" + (int)def.kind, line, "", new Vector2(left, 0f), new Vector2(left + 1f / 3f, 1f), new Vector2(5f, 3f), new Vector2(-5f, -3f), () => SelectCatalogue(def.kind), true, new Color(1f, 0.985f, 0.935f));
                    // The button's stock shadow and text are hidden because the card draws its own
                    // art, name and cost.
                    card.transform.Find("FixedShadow").gameObject.SetActive(false);
                    card.GetComponentInChildren<TextMeshProUGUI>().gameObject.SetActive(false);

                    // The ground tint is picked from BookTints by the icon of the kind's primary
                    // section, the same lookup the detail stage uses.
                    BookArt("DisplayGround", card.transform, new Vector2(0f, 1f), Vector2.one, new Vector2(8f, -176f), new Vector2(-8f, -14f), false, BookTints[ConstructionCatalogue.Icon(ConstructionCatalogue.PrimarySection(def.kind))]);
                    Preview(card.transform, def.kind, new Vector2(0f, 1f), Vector2.one, new Vector2(2f, -176f), new Vector2(-2f, -6f));
                    // Kept so the card's motion component can drive the preview picture.
                    RectTransform picture = (RectTransform)ButtonContent(card.transform).Find("FacilityPreview");

                    BookLabel("FacilityName", card.transform, def.name, new Vector2(0f, 1f), Vector2.one, new Vector2(10f, -199f), new Vector2(-10f, -172f), 17, Ink, TextAlignmentOptions.Center);
                    TextMeshProUGUI nameLabel = ButtonContent(card.transform).Find("FacilityName").GetComponent<TextMeshProUGUI>();
                    nameLabel.fontStyle = FontStyles.Bold;
                    // Auto-sizing between 14 and 17 lets long facility names shrink instead of
                    // overflowing the card width.
                    nameLabel.enableAutoSizing = true;
                    nameLabel.fontSizeMin = 14f;
                    nameLabel.fontSizeMax = 17f;

                    // The cost depends on the save and the current floor, so the same kind can
                    // show different prices on different floors. It turns red when it exceeds
                    // cash.
                    long cost = JapanEconomy.ConstructionCost(game.Save, def.kind, game.World.CurrentFloor);
                    BookLabel("FacilityCost", card.transform, StudyRules.Money(cost), Vector2.zero, new Vector2(1f, 0f), new Vector2(10f, 3f), new Vector2(-10f, 33f), 16, cost > game.Save.cash ? Red : Muted, TextAlignmentOptions.Center);

                    // Motor roads get a locked overlay while RoadTransportRules disallows them,
                    // but the card can still be selected.
                    if (def.kind == BuildingKind.MotorRoad && !RoadTransportRules.CanBuild(game.Save))
                    {
                        BookLabel("RoadLocked", card.transform, "未解放", new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(10f, -53f), new Vector2(-10f, -30f), 14, Red, TextAlignmentOptions.Center);
                    }

                    // The selected badge and the underline are created on every card and passed to
                    // the motion component, which UpdateCatalogueSelection then tells whether its
                    // card is the preview.
                    RectTransform selected = Panel("PictureSelected", card.transform, new Vector2(1f, 1f), Vector2.one, new Vector2(-59f, -29f), new Vector2(-7f, -7f), Green);
                    selected.GetComponent<Image>().sprite = null;
                    BookLabel("PictureSelectedText", selected, "選択中", Vector2.zero, Vector2.one, new Vector2(2f, 1f), new Vector2(-2f, -1f), 12, TravelCream, TextAlignmentOptions.Center);

                    RectTransform underline = Rect("SelectionUnderline", card.transform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(-23f, 1f), new Vector2(23f, 3f));
                    Image underlineImage = underline.gameObject.AddComponent<Image>();
                    underlineImage.color = Green;
                    underlineImage.raycastTarget = false;

                    StudyBookCardMotion motion = card.gameObject.AddComponent<StudyBookCardMotion>();
                    motion.selectionUnderline = underline.gameObject;
                    motion.picture = picture;
                    motion.frame = (Image)card.targetGraphic;
                    motion.selectedLabel = selected.gameObject;
                    // Registered by kind so UpdateCatalogueSelection can compare each card against
                    // cataloguePreview.
                    catalogueCards.Add(def.kind, motion);
                }
            }

            // When nothing matches, a single placeholder row with a picture and a hint replaces
            // the grid.
            if (matches.Length == 0)
            {
                RectTransform empty = Row(catalogueList, "NoCatalogueMatches", 280, Color.clear);
                Icon("NoMatchesPicture", empty, 29, new Vector2(255f, 125f), new Vector2(355f, 225f), null);
                BookLabel("NoMatches", empty, "お探しの施設が見つかりませんでした\n名前や分類を変えてみましょう", Vector2.zero, Vector2.one, new Vector2(12f, 24f), new Vector2(-12f, -170f), 20, Muted, TextAlignmentOptions.Center);
            }

            // Layout is rebuilt before the scroll position is applied, so the normalized value
            // refers to the new content height, where 1 is the top.
            LayoutRebuilder.ForceRebuildLayoutImmediate(catalogueList);
            scroll.verticalNormalizedPosition = resetScroll ? 1f : previousScroll;
            // Called last so the card highlights and the detail pane reflect the preview chosen
            // above.
            UpdateCatalogueSelection();
        }

        /// <summary>
        /// Card click handler: only the highlights and the detail pane update, and the grid is not
        /// rebuilt.
        /// </summary>
        private void SelectCatalogue(BuildingKind kind)
        {
            cataloguePreview = kind;
            UpdateCatalogueSelection();
        }

        private void UpdateCatalogueSelection()
        {
            foreach (var card in catalogueCards)
            {
                card.Value.Select(cataloguePreview == card.Key);
            }

            // Detail fields are blanked first so no values from a previous facility remain when
            // the early return below is taken.
            bool hasPreview = cataloguePreview.HasValue;
            catalogueHelp.interactable = hasPreview;
            cataloguePortrait.enabled = hasPreview;
            catalogueStage.gameObject.SetActive(hasPreview);
            catalogueFootprint.text = "";
            catalogueCost.text = catalogueUpkeep.text = catalogueRole.text = "";

            // Any existing lock label is hidden up front and re-shown below only for demo-locked
            // kinds, so it does not linger after switching to a buildable one.
            Transform previousLock = cataloguePortrait.transform.parent.Find("DemoPortraitLock");
            if (previousLock != null)
            {
                previousLock.gameObject.SetActive(false);
            }

            // With no preview, the pane shows a prompt, the place button is disabled with symbol
            // 29, and the method returns.
            if (!hasPreview)
            {
                catalogueTitle.text = "施設を探してみよう";
                catalogueDetail.text = "分類を選ぶか、絞り込みを解除すると施設を表示できます。";
                catalogueDetailRow.GetComponent<LayoutElement>().preferredHeight = 140f;
                cataloguePlace.interactable = false;
                cataloguePlace.GetComponentInChildren<TextMeshProUGUI>().text = "施設を選んでください";
                PlacementSymbol(29);
                return;
            }

            BuildingDef def = StudyRules.Def(cataloguePreview.Value);
            bool demoLocked = !StudyDemo.CanBuild(def.kind);
            catalogueTitle.text = def.name;
            // Demo-locked kinds hide the portrait and drop its texture, and the lock text shows in
            // its place.
            cataloguePortrait.enabled = !demoLocked;
            cataloguePortrait.texture = demoLocked ? null : previews.GetPortrait(def.kind);

            Transform portraitLock = cataloguePortrait.transform.parent.Find("DemoPortraitLock");
            // The lock label is created on first need and then reused through the name lookup.
            if (portraitLock == null)
            {
                portraitLock = Text("DemoPortraitLock", cataloguePortrait.transform.parent, "製品版で建設できます", Vector2.zero, Vector2.one, new Vector2(8f, 8f), new Vector2(-8f, -8f), 22, Muted, TextAlignmentOptions.Center).transform;
            }
            portraitLock.gameObject.SetActive(demoLocked);

            StudyFacilityBookArt art = catalogueStage.GetComponent<StudyFacilityBookArt>();
            art.tint = BookTints[ConstructionCatalogue.Icon(ConstructionCatalogue.PrimarySection(def.kind))];
            // Marks the graphic's vertices dirty so it redraws with the new tint.
            art.SetVerticesDirty();

            catalogueFootprint.text = string.Format("{0} × {1} 区画", def.w, def.h);
            long cost = JapanEconomy.ConstructionCost(game.Save, def.kind, game.World.CurrentFloor);
            // The half-price note is only appended for paths when CurrentFloor is above 0. The
            // amount itself comes from ConstructionCost.
            catalogueCost.text = StudyRules.Money(cost) + (def.kind == BuildingKind.Path && game.World.CurrentFloor > 0 ? "（半額）" : "");
            catalogueCost.color = cost > game.Save.cash ? Red : Ink;
            catalogueUpkeep.text = FinanceRules.FacilityCostLabel(game.Save, def.kind);
            catalogueRole.text = FacilityCatalogue.Role(def);
            catalogueRole.textWrappingMode = TextWrappingModes.NoWrap;
            catalogueRole.enableAutoSizing = true;
            catalogueRole.fontSizeMin = 14f;
            catalogueRole.fontSizeMax = 16f;

            catalogueDetail.text = FacilityDescriptions.Details(game.Save, def.kind);
            // The description is measured at 304 wide with unbounded height, plus 16 of padding,
            // so the row's preferred height fits the whole text.
            catalogueDetailRow.GetComponent<LayoutElement>().preferredHeight = catalogueDetail.GetPreferredValues(catalogueDetail.text, 304f, float.PositiveInfinity).y + 16f;
            ScrollRect detailScroll = catalogueDetail.GetComponentInParent<ScrollRect>();
            // Canvases are updated before the scroll reset so the new row height is applied and
            // position 1 means the top of the new text.
            Canvas.ForceUpdateCanvases();
            detailScroll.verticalNormalizedPosition = 1f;

            bool roadLocked = def.kind == BuildingKind.MotorRoad && !RoadTransportRules.CanBuild(game.Save);
            // Placement needs all four conditions: the demo allows the kind, the game is not
            // locked, roads are unlocked when relevant, and the cost is within cash.
            bool canPlace = !demoLocked && !game.Locked && !roadLocked && cost <= game.Save.cash;
            cataloguePlace.interactable = canPlace;
            // Symbol 24 is used when placement is possible, 28 when funds are short, and 16
            // otherwise.
            PlacementSymbol(canPlace ? 24 : cost > game.Save.cash ? 28 : 16);
            // Labels are checked in priority order: demo lock, placeable, road lock, finished
            // demo, locked game, then missing funds. For example, a locked game with too little
            // cash and an unfinished demo shows the locked-game text, because that check comes
            // before funds.
            cataloguePlace.GetComponentInChildren<TextMeshProUGUI>().text = demoLocked
                ? "製品版で建設できます"
                : canPlace
                    ? "この施設を建てる\u3000→"
                    : roadLocked
                        ? "道路整備の認可が必要"
                        : StudyDemo.Complete(game.Save)
                            ? "体験版の営業期間は終了しました"
                            : game.Locked
                                ? "営業中は建設できません"
                                : "建設資金が不足";
        }

        /// <summary>
        /// Finds the child icon named ActionIcon and redraws it with the new symbol; if no such
        /// icon exists, nothing happens.
        /// </summary>
        private void PlacementSymbol(int symbol)
        {
            StudyUiIcon icon = cataloguePlace.GetComponentsInChildren<StudyUiIcon>().FirstOrDefault(i => i.name == "ActionIcon");
            if (icon != null)
            {
                icon.symbol = symbol;
                icon.SetVerticesDirty();
            }
        }

        /// <summary>
        /// returnToCatalogue decides what the close button does: reopen the catalogue on the
        /// current category, or simply close the modal.
        /// </summary>
        public void ShowFacilityHelp(BuildingKind kind, bool returnToCatalogue = false)
        {
            BuildingDef def = StudyRules.Def(kind);
            RectTransform card = Modal(def.name + "\u3000効果・使い方", 920, 740);
            Text("FacilityHelpCost", card, "建設 " + StudyRules.Money(JapanEconomy.ConstructionCost(game.Save, kind, game.World.CurrentFloor)) + "\u3000／\u3000施設費 " + FinanceRules.FacilityCostLabel(game.Save, kind) + " / 月（営業時）", new Vector2(0f, 1f), Vector2.one, new Vector2(32f, -109f), new Vector2(-32f, -78f), 18, Muted, TextAlignmentOptions.TopLeft);

            RectTransform content = Scroll("FacilityHelpScroll", card, new Vector2(32f, 104f), new Vector2(-32f, -125f));
            RectTransform body = Row(content, "FacilityHelpBody", 500, Color.clear);
            TextMeshProUGUI helpText = Text("FacilityHelpText", body, FacilityDescriptions.Details(game.Save, kind), Vector2.zero, Vector2.one, new Vector2(7f, 6f), new Vector2(-12f, -6f), 20, Ink, TextAlignmentOptions.TopLeft);
            helpText.lineSpacing = 4f;
            Canvas.ForceUpdateCanvases();
            // Canvases are updated first so content.rect.width is current. The text is then
            // measured at that width less 24, but never narrower than 300, and 20 is added for
            // padding.
            body.GetComponent<LayoutElement>().preferredHeight = helpText.GetPreferredValues(helpText.text, Mathf.Max(300f, content.rect.width - 24f), float.PositiveInfinity).y + 20f;

            Button("CloseFacilityHelp", card, returnToCatalogue ? "施設案内へ戻る" : "街へ戻る", new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(-180f, 28f), new Vector2(180f, 80f), () =>
            {
                if (returnToCatalogue)
                {
                    ShowBuildCatalogue(catalogueCategory, null);
                    return;
                }
                CloseModal();
            }, true, null);
        }

        private void CreateFinanceButton()
        {
            // The quick button opens the finance modal with no report and the first page.
            financeQuick = Button("MonthlyFinance", root, "月次収支", new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(426f, -137f), new Vector2(566f, -94f), () => ShowFinance(null, 0), true, null);
        }

        /// <summary>
        /// Order matters: a menu caller takes priority, then the Results phase re-shows the pending
        /// report or else the last one, then the Ending phase, and only otherwise is the modal
        /// closed.
        /// </summary>
        private void CloseFinance()
        {
            financeOpen = false;
            if (ReturnToMenuCaller())
            {
                return;
            }
            if (game.Phase == StudyPhase.Results)
            {
                ShowResults(game.Pending ?? game.Last);
                return;
            }
            if (game.Phase == StudyPhase.Ending)
            {
                ShowEnding();
                return;
            }
            CloseModal();
        }

        /// <summary>
        /// Does nothing on the title screen. Without a recorded report, only a placeholder message
        /// is shown instead of the pages.
        /// </summary>
        public void ShowFinance(MonthReport report = null, int initialPage = 0)
        {
            if (game.Phase == StudyPhase.Title)
            {
                return;
            }

            MonthReport recorded = RecordedReport(report);
            RectTransform card = Modal(recorded != null ? StudyRules.Date(recorded.month) + "\u3000月次会計報告〈実績〉" : "月次会計報告", 1120, 840);
            ReportMasthead(card, 13);
            financeOpen = true;

            if (recorded != null)
            {
                FinancePages(card, recorded, 100, true, initialPage);
            }
            else
            {
                Text("NoFinanceRecords", card, "営業実績はまだありません。\n営業を終えると、収支と客室の利用状況を確認できます。", Vector2.zero, Vector2.one, new Vector2(45f, 190f), new Vector2(-45f, -190f), 25, Muted, TextAlignmentOptions.Center);
            }

            if (game.Phase == StudyPhase.Planning)
            {
                // The loan button appears only during planning, and only with an outstanding
                // balance or a TownLender building. Its limit is derived from the forecast sales.
                if (game.Save.loanBalance > 0L || game.Save.buildings.Exists(b => b.kind == BuildingKind.TownLender))
                {
                    Button("FinanceLoan", card, "融資・返済残高", Vector2.zero, Vector2.zero, new Vector2(25f, 25f), new Vector2(257f, 77f), () => ShowTownLoan(TownLoan.Limit(StudyRules.Forecast(game.Save).Sales)), true, null);
                }
            }

            // The close label depends on whether menuOriginEntry is set; CloseFinance does the
            // routing.
            Button("CloseFinance", card, string.IsNullOrEmpty(menuOriginEntry) ? "街・営業結果へ戻る" : "メニューへ戻る", new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(-220f, 25f), new Vector2(220f, 77f), CloseFinance, true, null);
        }

        /// <summary>
        /// Returns a host that fills the card and holds four scroll pages, with tabs each spanning
        /// a quarter of the width along the top.
        /// </summary>
        private RectTransform FinancePages(RectTransform card, MonthReport r, int bottom, bool actual, int initialPage = 0)
        {
            RectTransform host = Rect("AccountsHost", card, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            r = RecordedReport(r);
            if (r == null)
            {
                Text("NoFinanceRecords", host, "営業実績はまだありません。", Vector2.zero, Vector2.one, new Vector2(45f, bottom + 35), new Vector2(-45f, -180f), 25, Muted, TextAlignmentOptions.Center);
                return host;
            }

            actual = true;
            GameObject[] pages = new GameObject[4];
            Button[] tabs = new Button[4];
            string[] titles = { "損益計算書", "経費明細", "資金収支", "客室稼働" };
            // Out-of-range pages are clamped, so 7 opens page 3 and -1 opens page 0.
            initialPage = Mathf.Clamp(initialPage, 0, 3);

            for (int page = 0; page < 4; page++)
            {
                // A per-iteration copy for the tab lambda, because the for-loop variable is shared
                // across iterations and would read 4 by click time.
                int current = page;
                RectTransform content = Scroll("FinanceScroll" + page, host, new Vector2(26f, bottom), new Vector2(-26f, -142f));
                VerticalLayoutGroup layout = content.GetComponent<VerticalLayoutGroup>();
                layout.spacing = 0f;
                layout.padding = new RectOffset();
                PopulateFinance(content, r, page, actual);
                pages[page] = content.GetComponentInParent<ScrollRect>().gameObject;

                // Clicking a tab shows its page, hides the other three, recolors every tab and
                // prefixes the active title with a dot.
                tabs[page] = Button("FinanceTab" + page, host, titles[page], new Vector2(page / 4f, 1f), new Vector2((page + 1) / 4f, 1f), new Vector2(28f, -127f), new Vector2(-28f, -80f), () =>
                {
                    for (int other = 0; other < 4; other++)
                    {
                        pages[other].SetActive(other == current);
                        tabs[other].GetComponent<StudyUiLift>().face.GetComponent<Image>().color = other == current ? LedgerTint : ButtonRest;
                        tabs[other].GetComponentInChildren<TextMeshProUGUI>().text = (other == current ? "●\u3000" : "") + titles[other];
                    }
                }, true, page == initialPage ? LedgerTint : ButtonRest);

                // Only the initial page starts active; the others stay built but hidden until
                // their tab is clicked.
                pages[page].SetActive(page == initialPage);
            }

            // The initial tab gets its dot here because no click handler has run yet.
            tabs[initialPage].GetComponentInChildren<TextMeshProUGUI>().text = "●\u3000" + titles[initialPage];
            return host;
        }

        /// <summary>
        /// Draws a plain colored rectangle that ignores raycasts, so rules and fills never block
        /// clicks on the ledger.
        /// </summary>
        private RectTransform LedgerBlock(string name, Transform parent, Vector2 min, Vector2 max, Vector2 a, Vector2 b, Color color)
        {
            RectTransform block = Rect(name, parent, min, max, a, b);
            Image image = block.gameObject.AddComponent<Image>();
            image.color = color;
            image.raycastTarget = false;
            return block;
        }

        /// <summary>
        /// x0 and x1 are fractions of the parent width, while top and height are pixels down from
        /// the parent's top. For example, a top of 10 and a height of 30 give offsets from -40 to
        /// -10, with LedgerPaper as the default fill.
        /// </summary>
        private RectTransform LedgerBox(string name, Transform parent, float x0, float x1, float top, float height, Color? fill = null)
        {
            return LedgerBlock(name, parent, new Vector2(x0, 1f), new Vector2(x1, 1f), new Vector2(0f, -top - height), new Vector2(0f, -top), fill ?? LedgerPaper);
        }

        private TextMeshProUGUI LedgerText(string name, Transform parent, string value, float x0, float x1, int size = 18, bool bold = false, TextAlignmentOptions align = TextAlignmentOptions.MidlineLeft, Color? color = null)
        {
            TextMeshProUGUI label = Text(name, parent, value, new Vector2(x0, 0f), new Vector2(x1, 1f), new Vector2(9f, 1f), new Vector2(-9f, -1f), size, color ?? Ink, align);
            label.lineSpacing = 0f;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.fontStyle = bold ? FontStyles.Bold : FontStyles.Normal;
            // Only these value and share columns auto-size, shrinking from the requested size down
            // to 11 for shares or 14 for the others.
            if (name == "LedgerValue" || name == "ExpenseValue" || name == "CashIn" || name == "CashOut" || name == "CashBalance" || name == "LedgerShare" || name == "ExpenseShare" || name == "TaxValue")
            {
                label.enableAutoSizing = true;
                label.fontSizeMax = size;
                label.fontSizeMin = name.EndsWith("Share") ? 11 : 14;
            }
            return label;
        }

        private void LedgerEdge(RectTransform row, float x, float weight = 1.25f)
        {
            // A vertical rule centered on anchor x: the default weight of 1.25 spans -0.625 to
            // 0.625 pixels.
            LedgerBlock("ColumnRule", row, new Vector2(x, 0f), new Vector2(x, 1f), new Vector2(-weight / 2f, 0f), new Vector2(weight / 2f, 0f), LedgerRule);
        }

        private void LedgerLine(RectTransform row, bool strong = false)
        {
            // A rule along the bottom of the row. The strong variant is 2 pixels thick and adds a
            // 1-pixel line from 4 to 5 above it to form a double rule.
            LedgerBlock("RowRule", row, Vector2.zero, new Vector2(1f, 0f), Vector2.zero, new Vector2(0f, strong ? 2f : 1.25f), LedgerRule);
            if (strong)
            {
                LedgerBlock("DoubleRule", row, Vector2.zero, new Vector2(1f, 0f), new Vector2(0f, 4f), new Vector2(0f, 5f), LedgerRule);
            }
        }

        /// <summary>
        /// Negative amounts use a triangle prefix instead of a minus sign, with thousands
        /// separators, so -1234567 becomes "△ 1,234,567".
        /// </summary>
        private static string LedgerMoney(long value)
        {
            if (value >= 0L)
            {
                return value.ToString("#,0");
            }
            return "△ " + Math.Abs(value).ToString("#,0");
        }

        /// <summary>
        /// Gives value as a percentage of sales with one decimal, or a dash when sales is zero or
        /// below. For example, a value of -250 with sales of 1000 gives "△ 25.0%".
        /// </summary>
        private static string LedgerRatio(long value, long sales)
        {
            if (sales <= 0L)
            {
                return "―";
            }
            return (value < 0L ? "△ " : "") + ((double)Math.Abs(value) / sales * 100d).ToString("0.0") + "%";
        }
    }
}
