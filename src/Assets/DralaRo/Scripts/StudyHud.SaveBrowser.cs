/*
 * Builds the sandbox tools button and its modal, and the journal-style save browser used both to
 * write manual saves and to load saves. ShowSaveBrowser sets the mode flags, builds the card and
 * then calls RefreshSaveRecords. That method rebuilds the entry list and rows, then hands off to
 * SelectSaveRecord, which fills the detail panel, the preview image and the action buttons. Write,
 * load and restore go through SaveConfirm, an overlay that disables every control on the card and
 * restores each one's previous state when dismissed. The fields saveEntries, saveRows,
 * saveSelection and the saveBrowser flags carry state between these methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.EventSystems;
using UnityEngine.TextCore.LowLevel;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DralaRo
{
    public sealed partial class StudyHud : MonoBehaviour
    {
        public void CreateSandboxEntry()
        {
            // Anchored to the top-right corner of root; the label is then tuned to auto-size
            // between 13 and 17 without wrapping so the badge text fits the fixed button width.
            sandboxTools = Button("SandboxTools", root, "サンドボックス", new Vector2(1, 1), new Vector2(1, 1), new Vector2(-336, -137), new Vector2(-184, -97), ShowSandboxTools, true, Gold);
            var label = sandboxTools.GetComponentInChildren<TextMeshProUGUI>();
            label.name = "SandboxModeBadge";
            label.enableAutoSizing = true; label.fontSizeMin = 13; label.fontSizeMax = 17;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            // Applies the visibility rules right away so the button does not show before the first
            // refresh.
            RefreshSandboxHud();
        }
        public void RefreshSandboxHud()
        {
            // Returns silently if called before CreateSandboxEntry has made the button.
            if (sandboxTools == null) return;
            // Shown only for sandbox saves, outside the title phase and while no modal is open;
            // comparing with true treats a null Save as not sandbox.
            sandboxTools.gameObject.SetActive(game.Save?.sandbox == true
                && game.Phase != StudyPhase.Title && !ModalOpen);
            // While the game is locked or loading, the button stays visible but cannot be pressed.
            sandboxTools.interactable = !game.Locked && !StudyLoading.Active;
        }
        public void ShowSandboxTools()
        {
            // Checked again here because the modal can be reopened from its own refill button
            // after the state has changed.
            if (game.Save?.sandbox != true || game.Locked) return;
            var card = Modal("サンドボックスの検証", 850, 590);
            Text("SandboxFunds", card, "現在の資金　" + StudyRules.Money(game.Save.cash),
                new Vector2(0,1), Vector2.one, new Vector2(35,-122), new Vector2(-35,-78),
                24, Green, TextAlignmentOptions.TopLeft).fontStyle = FontStyles.Bold;
            Text("SandboxToolsHint", card,
                "建設・営業の費用と実績はそのまま記録します。",
                new Vector2(0,1), Vector2.one, new Vector2(35,-160), new Vector2(-35,-127), 17, Muted,
                TextAlignmentOptions.TopLeft);
            Button("RefillSandboxFunds", card, "資金を10億円まで補充", new Vector2(0,1), Vector2.one,
                new Vector2(35,-247), new Vector2(-35,-181), () => {
                    // Rebuilds the card only when the refill succeeded, so the funds line shows
                    // the new balance.
                    if (game.RefillSandboxFunds()) ShowSandboxTools(); }, true, Gold);
            Button("SandboxInstantMonth", card, "1か月を結果まで営業",
                new Vector2(0,1), Vector2.one, new Vector2(35,-329), new Vector2(-35,-263), () => {
                    // The modal is closed before the month is run so the result flow is not
                    // covered by this card.
                    CloseModal(); game.RequestOperateToResults();
                }, true);
            Text("SandboxFundsNote", card, "10億円以上ある場合、補充しても資金は減りません。",
                Vector2.zero, new Vector2(1,0), new Vector2(35,111), new Vector2(-35,147), 17, Muted,
                TextAlignmentOptions.Center);
            Button("SandboxReturn", card, "街へ戻る", new Vector2(.5f,0), new Vector2(.5f,0),
                new Vector2(-190,30), new Vector2(190,83), CloseModal);
        }

        private void ReleaseSaveBrowser()
        {
            // Clears the browser state and any confirmation overlay; the preview texture is
            // detached from the image before it is destroyed so the RawImage never points at a
            // destroyed texture.
            saveBrowserOpen = false; currentSavePreview = null; DismissSaveConfirm();
            if (saveImage != null) saveImage.texture = null;
            if (saveTexture != null) Destroy(saveTexture);
            saveTexture = null;
        }

        public void ShowSaveBrowser(bool writing = false, bool includeContinue = false)
        {
            // There is no running town to record on the title screen, so writing mode is refused
            // there.
            if (writing && game.Phase == StudyPhase.Title) return;
            var card = Modal("温泉街の営業日誌", 1240, 840);
            saveCard = card; saveBrowserOpen = true;
            // Read mode always offers the continue entry; the automatic tab starts off and the
            // selection goes back to the first row.
            saveBrowserWriting = writing; saveBrowserAutos = false; saveBrowserContinue = !writing;
            saveSelection = 0; saveConfirmation = null;
            BuildSaveJournal(card, writing);
            if (writing)
            {
                // Writing mode pre-fills the inn name and captures a picture of the current town;
                // if capture throws, the preview stays null and the reason is shown in the status
                // line.
                innNameInput.SetTextWithoutNotify(StudySaveLibrary.CleanName(game.Save.innName));
                try { currentSavePreview = game.World.CaptureSavePreview(); }
                catch (Exception e) { saveStatus.text = "画像を作成できませんでした：" + e.Message; }
            }
            // In read mode with no continue file, if no manual slot has a file or backup but
            // autosaves exist, the browser opens on the automatic tab so the player sees something
            // loadable.
            if (!writing && !File.Exists(StudyStorage.FileName) && !File.Exists(StudyStorage.BackupFileName))
            {
                if (!StudySaveLibrary.Manuals().Any(e => e.exists || e.backup) && StudySaveLibrary.Autos().Count > 0) saveBrowserAutos = true;
            }
            RefreshSaveRecords(true);
            // Focus goes to the action button when it is usable, otherwise to the first row, and
            // to the close button when the list is empty.
            FocusModalControl(saveAction.interactable ? "SaveRecordAction"
                : saveRows.Count > 0 ? saveRows[0].name : "CloseSaveBrowser");
        }
        public void RequestSaveBrowser(bool writing = false, bool includeContinue = false)
        {
            // Ignored while loading or before the game is ready; any failure while building the
            // browser is shown as an info dialog instead of escaping.
            if (StudyLoading.Active || !game.Ready) return;
            try { ShowSaveBrowser(writing, includeContinue); }
            catch (Exception e) { Info("記録の一覧を開けませんでした", e.Message); }
        }
        // Ordinary text-in-box input keeps the existing controller, keyboard, mouse, and IME-aware TMP field.
        private TMP_InputField CreateInnNameInput(RectTransform parent)
        {
            var row = Panel("InnNameInput", parent, new Vector2(1,1), Vector2.one,
                new Vector2(-590,-449), new Vector2(-44,-405), new Color(.994f,.985f,.947f,1));
            JournalText("InnNameLabel", row, "宿名", Vector2.zero, new Vector2(0,1),
                new Vector2(12,4), new Vector2(60,-4), 16, JournalGrey);
            // The RectMask2D on the text area clips long names to the field instead of letting
            // them spill over the row.
            var area = Rect("TextArea", row, Vector2.zero, Vector2.one, new Vector2(68,4), new Vector2(-12,-4));
            area.gameObject.AddComponent<RectMask2D>();
            var text = Text("NameText", area, "", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, 21, Ink,
                TextAlignmentOptions.Left);
            // Rich text is off so tags typed into a name show literally.
            text.richText = false; text.textWrappingMode = TextWrappingModes.NoWrap;
            var input = row.gameObject.AddComponent<TMP_InputField>();
            input.textViewport = area; input.textComponent = text;
            // Text generated at runtime is not part of the shipped material's
            // prebuilt font atlases; assign the same font explicitly.
            input.fontAsset = text.font; input.characterLimit = 24;
            input.lineType = TMP_InputField.LineType.SingleLine;
            // The row's background Image is the graphic that shows the field's selection and hover
            // tint.
            input.targetGraphic = row.GetComponent<Image>(); input.richText = false;
            return input;
        }
        private void ChangeSaveTab(bool automatic)
        {
            // No-op when already on the requested tab, and in writing mode, where only manual
            // slots can be written.
            if (saveBrowserAutos == automatic || saveBrowserWriting) return;
            saveBrowserAutos = automatic; saveSelection = 0; RefreshSaveRecords(true);
        }
        private void JournalRule(string name, Transform parent, Vector2 min, Vector2 max,
            Vector2 a, Vector2 b, Color color)
        {
            var rule = Rect(name, parent, min, max, a, b).gameObject.AddComponent<Image>();
            // Rules are decoration and must not catch clicks meant for rows beneath them.
            rule.color = color; rule.raycastTarget = false;
        }
        private TextMeshProUGUI JournalText(string name, Transform parent, string value, Vector2 min, Vector2 max,
                                            Vector2 a, Vector2 b, int size, Color color)
        {
            var text = Text(name, parent, value, min, max, a, b, size, color, TextAlignmentOptions.Left);
            text.richText = false; text.lineSpacing = 0;
            // Single-line text that ends in an ellipsis keeps long names and dates inside their
            // columns.
            text.textWrappingMode = TextWrappingModes.NoWrap; text.overflowMode = TextOverflowModes.Ellipsis;
            return text;
        }
        private void RefreshSaveRecords(bool resetScroll)
        {
            try
            {
            saveEntries = saveBrowserAutos ? StudySaveLibrary.Autos() : StudySaveLibrary.Manuals();
            // Read mode hides slots that have neither a file nor a backup; writing mode keeps
            // empty slots as targets.
            if (!saveBrowserWriting) saveEntries = saveEntries.Where(e => e.exists || e.backup).ToList();
            // The continue file is inserted at index 0 as slot 0; SelectSaveRecord later labels
            // slot 0 as the last played town.
            if (saveBrowserContinue && !saveBrowserAutos && (File.Exists(StudyStorage.FileName) || File.Exists(StudyStorage.BackupFileName)))
                saveEntries.Insert(0, StudySaveLibrary.Entry(StudyStorage.FileName, 0, false));
            }
            catch (Exception e) { saveEntries = new List<StudySaveEntry>(); saveStatus.text = "一覧を開けませんでした：" + e.Message; }
            // Tab 0 is manual and tab 1 is automatic; the matching one is highlighted.
            for (int i = 0; i < 2; i++) SetSettingsButtonChoice(saveTabs[i], saveBrowserAutos == (i == 1), false);
            Clear(saveList); saveRows.Clear();
            for (int i = 0; i < saveEntries.Count; i++) {
                CreateJournalRow(saveEntries[i], i);
            }
            if (saveEntries.Count == 0) CreateEmptyJournal();
            // When reset in read mode, the first valid entry is chosen; FindIndex returns -1 when
            // none is valid, and Max turns that into 0.
            if (resetScroll && saveBrowserContinue) saveSelection = Mathf.Max(0, saveEntries.FindIndex(e => e.Valid));
            // Keeps the selection inside the list, e.g. 7 with 5 entries becomes 4; with no
            // entries it becomes 0 and SelectSaveRecord then sees a null entry.
            saveSelection = Mathf.Clamp(saveSelection, 0, Mathf.Max(0, saveEntries.Count - 1));
            SelectSaveRecord(saveSelection);
            // The layout is rebuilt first so the scroll position below applies to the new content
            // height.
            Canvas.ForceUpdateCanvases(); LayoutRebuilder.ForceRebuildLayoutImmediate(saveList);
            // A vertical normalized position of 1 is the top of the list.
            if (resetScroll) saveList.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 1;
        }
        private void SetSaveImage(byte[] bytes, bool showCurrent)
        {
            // The previous texture is detached and destroyed before loading a new one, so only one
            // preview texture is alive at a time.
            saveImage.texture = null;
            if (saveTexture != null) Destroy(saveTexture);
            saveTexture = null;
            // Missing images and images of 2,097,152 bytes or more are skipped and the fallback is
            // shown.
            if (bytes != null && bytes.Length < 2 * 1024 * 1024)
            {
                // Release a partially loaded texture if a corrupt picture throws.
                var texture = new Texture2D(2, 2, TextureFormat.RGB24, false) { name = "Save library preview" };
                // If LoadImage returns false or throws, saveTexture never becomes this texture, so
                // the finally block destroys it.
                try { if (texture.LoadImage(bytes)) { texture.filterMode = FilterMode.Bilinear; saveTexture = texture; saveImage.texture = texture; } }
                finally { if (saveTexture != texture) Destroy(texture); }
            }
            // Either the picture or the fallback and note are shown, never both.
            saveImage.gameObject.SetActive(saveTexture != null);
            saveFallback.enabled = saveTexture == null;
            savePreviewNote.gameObject.SetActive(saveTexture == null);
            savePreviewNote.text = "";
            savePhotoCaption.text = saveTexture != null
                ? (showCurrent ? "今日の街を、この一頁に。" : "あの日の温泉街")
                : (saveBrowserWriting ? "街の写真は、次の記録に。" : "温泉街の風景を、ここに。");
        }
        private void SelectSaveRecord(int index)
        {
            saveSelection = index;
            var entry = saveEntries.ElementAtOrDefault(index);
            for (int i = 0; i < saveRows.Count; i++) StyleJournalRow(saveRows[i], i == index);
            // In writing mode a slot with no readable save (including an empty one) shows the
            // current town, since that is what will be written there.
            bool current = saveBrowserWriting && entry?.save == null;
            var save = current ? game.Save : entry?.save;
            // A slot with a file or backup but no readable save is reported as needing a check,
            // rather than as a blank page.
            saveJournalName.text = save == null ? (entry?.exists == true || entry?.backup == true ? "記録を確認してください" : "まだ白紙の一頁")
                                               : StudySaveLibrary.CleanName(save.innName);
            // Survival saves show the number of finished months; other saves show the in-game date
            // for their month.
            saveJournalStats[0].text = save == null ? "—" : SurvivalRules.Active(save) ? save.month + "か月終了" : StudyRules.Date(save.month);
            saveJournalStats[1].text = save == null ? "—" : StudyRules.Money(save.cash);
            saveJournalStats[2].text = save == null ? "—" : save.reputation + " / 100";
            saveDetails.text = save == null
                ? (entry?.exists == true || entry?.backup == true ? "読み込めない記録です。" + (entry.backup ? "\n「記録の管理」から復元できます。" : "\nバックアップはありません。自動保存も確認してください。") : "街を育てた日々を、ここに残していきましょう。")
                : JournalMode(save) + "  /  " + JapanEconomy.DifficultyNames[(int)save.difficulty]
                  + "\n" + (current ? "現在の温泉街を記録します。" : ("保存 " + entry.Time.ToString("yyyy.MM.dd  HH:mm")));
            // Writing accepts any existing entry, including empty slots; loading needs a valid
            // entry.
            saveAction.interactable = saveBrowserWriting ? entry != null : entry?.Valid == true;
            saveAction.GetComponentInChildren<TextMeshProUGUI>().text = saveBrowserWriting ? "この頁に記録する　→" : "この街の続きへ　→";
            // Restore is offered only in read mode and only when the entry has a backup.
            saveRecover.interactable = !saveBrowserWriting && entry?.backup == true;
            // If a stored save has no thumbnail but matches the running game (same town, and
            // either the same save id on the title screen or the same fingerprint as a snapshot of
            // the current save), the town is captured now and stored as its thumbnail.
            try { var preview = current ? currentSavePreview : StudySaveLibrary.ReadThumbnail(save);
                  if (preview == null && !current && save != null && save.townId == game.Save.townId
                      && ((game.Phase == StudyPhase.Title && save.saveId != null && save.saveId == game.Save.saveId)
                          || save.saveFingerprint == StudySaveLibrary.Snapshot(game.Save).saveFingerprint))
                  { preview = game.World.CaptureSavePreview(); StudySaveLibrary.EnsureThumbnail(save, preview); }
                  SetSaveImage(preview, current); }
            catch (Exception) { SetSaveImage(null, current); }
            // Writing mode warns that a save made mid-operation resumes from the monthly plan;
            // read mode describes where a valid entry came from, and readable-but-broken entries
            // get a warning.
            saveStatus.text = saveBrowserWriting
                ? (game.Phase == StudyPhase.Operating ? "営業途中の記録は、月初の計画から再開します。" : "手動保存は10頁。上書きする前に確認します。")
                : entry?.Valid == true ? (entry.slot == 0 ? "最後に遊んだ温泉街" : (entry.automatic ? "月末などに残した自動の記録" : "手動で残した記録"))
                : (entry?.exists == true ? "読めない記録は上書きせず、自動保存・復元をご確認ください。" : "");
        }
        private void SaveRecordAction()
        {
            var entry = saveEntries.ElementAtOrDefault(saveSelection);
            if (entry == null) return;
            if (saveBrowserWriting)
            {
                // A slot that already has a file or backup must be confirmed before it is
                // overwritten; an empty slot is written straight away.
                if (entry.exists || entry.backup) SaveConfirm("この枠を上書きしますか？", "No. " + entry.slot.ToString("00") + "  " + entry.Title + "\n" + entry.Date + "\n保存日時 " + entry.Time.ToString("yyyy/MM/dd HH:mm") + "\n\n保存後も直前の記録をバックアップに残します。", () => WriteSelectedRecord(entry));
                else WriteSelectedRecord(entry);
                return;
            }
            // Loading only needs confirmation when a game is running and its progress would be
            // left behind; from the title screen it loads at once.
            if (game.Phase != StudyPhase.Title) SaveConfirm("この記録から再開しますか？", entry.Title + "\n" + entry.Date + "\n\n今の確定済みの進行は自動保存に残します。\n営業途中の経過は月初からの再開になります。", () => LoadSelectedRecord(entry));
            else LoadSelectedRecord(entry);
        }
        private void WriteSelectedRecord(StudySaveEntry entry)
        {
            DismissSaveConfirm();
            StudyLoading.RunAction("温泉街の記録を保存しています", () => {
                // A fresh photo is preferred; when none can be taken, the preview captured when
                // the browser opened is kept.
                try { currentSavePreview = game.TryCaptureSavePhoto() ?? currentSavePreview;
                      // The list is refreshed without resetting the scroll so the written slot
                      // stays in view, and the game's message becomes the status.
                      game.SaveManual(entry.slot, entry.token, innNameInput.text, currentSavePreview); RefreshSaveRecords(false); saveStatus.text = game.Message; }
                catch (Exception e) { saveStatus.text = "保存できませんでした：" + e.Message; } }, null, false);
        }
        private void LoadSelectedRecord(StudySaveEntry entry)
        {
            DismissSaveConfirm();
            // Return-navigation targets are cleared so closing menus after the load does not go
            // back to where the browser was opened from.
            titleReturnChoice = null; menuOriginEntry = null;
            game.RequestLoadRecord(entry);
        }
        private void ConfirmRecordRecovery()
        {
            var entry = saveEntries.ElementAtOrDefault(saveSelection);
            // Only entries with a backup can be restored.
            if (entry?.backup != true) return;
            SaveConfirm("直前のバックアップに戻しますか？", entry.Title + "\n\n選んだ枠の内容を、上書き前の記録へ戻します。\n現在のファイルも別に保護します。\n復元後に内容を確認してから再開してください。", () => {
                DismissSaveConfirm();
                // On success the list is reloaded so the restored slot shows its new date and
                // contents.
                try { StudySaveLibrary.RestoreEntry(entry); RefreshSaveRecords(false); saveStatus.text = "復元しました。日時と内容を確認してから再開してください。"; }
                catch (Exception e) { saveStatus.text = "復元できませんでした：" + e.Message; } });
        }
        private void SaveConfirm(string title, string explanation, Action action)
        {
            // Any earlier overlay is dismissed first; otherwise its disabled states would be
            // recorded here as the originals and could not be restored.
            DismissSaveConfirm();
            // Each control's current interactable state is recorded before it is disabled, so
            // dismissing restores exactly what was enabled before.
            foreach (var selectable in saveCard.GetComponentsInChildren<Selectable>())
            { saveConfirmStates[selectable] = selectable.interactable; selectable.interactable = false; }
            // The panel fills the whole card and hides the journal behind the question.
            saveConfirmation = Panel("SaveConfirmation", saveCard, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, new Color(.974f,.965f,.926f,.995f));
            Text("ConfirmTitle", saveConfirmation, title, new Vector2(0,1), Vector2.one, new Vector2(65,-190), new Vector2(-65,-110), 29, SettingsGreen, TextAlignmentOptions.TopLeft).fontStyle = FontStyles.Bold;
            Text("ConfirmExplanation", saveConfirmation, explanation, Vector2.zero, Vector2.one, new Vector2(65,230), new Vector2(-65,-210), 22, Ink, TextAlignmentOptions.TopLeft).richText = false;
            SettingsButton("ConfirmSaveRecord", saveConfirmation, "実行する", new Vector2(.5f,0), new Vector2(.5f,0), new Vector2(-340,125), new Vector2(-15,180), action, true, true, false);
            SettingsButton("CancelSaveRecord", saveConfirmation, "取り消す", new Vector2(.5f,0), new Vector2(.5f,0), new Vector2(15,125), new Vector2(340,180), DismissSaveConfirm, false, true, false);
            // Focus goes to the last button under the overlay, the cancel button added after
            // confirm, so a stray press does not run the action.
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(saveConfirmation.GetComponentsInChildren<Button>().Last().gameObject);
        }
        private void DismissSaveConfirm()
        {
            // The overlay is hidden right away because Destroy only takes effect at the end of the
            // frame.
            if (saveConfirmation != null) { saveConfirmation.gameObject.SetActive(false); Destroy(saveConfirmation.gameObject); saveConfirmation = null; }
            // Controls destroyed since they were recorded compare equal to null and are skipped.
            foreach (var pair in saveConfirmStates) if (pair.Key != null) pair.Key.interactable = pair.Value;
            saveConfirmStates.Clear();
        }
        private void CloseSaveBrowser()
        {
            // Back works in layers: it closes the confirmation first, then the management panel,
            // then returns to the calling menu, and only then closes the browser.
            if (saveConfirmation != null) { DismissSaveConfirm(); return; }
            if (saveManagement != null && saveManagement.gameObject.activeSelf) { ToggleSaveManagement(); return; }
            if (ReturnToMenuCaller()) return;
            CloseModal(); ReturnFromInfo();
        }
        /// <summary>
        /// Survival is checked before sandbox, and sandbox before economy version 2; any other save
        /// is labelled by its era name.
        /// </summary>
        private string JournalMode(StudySave s) => SurvivalRules.Active(s) ? "サバイバル" : s.sandbox ? "自由建築" : s.economyVersion == 2 ? "3年間の経営" : JapanEconomy.EraNames[(int)s.era];
    }
}
