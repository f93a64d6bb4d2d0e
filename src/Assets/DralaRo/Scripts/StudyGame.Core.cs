/*
 * Runs an inn-and-town management game as one Unity component. It owns the current StudySave, the
 * game phase, the selected tool and selection, and the StudyWorld and StudyHud components, and it
 * sends player actions to the rules classes. Most mutators follow one pattern: change Save, call
 * SaveNow, and put the old values back if the write fails, so memory and disk stay in step.
 * Construction edits become undo steps built from JSON snapshots. New, load, sandbox and survival
 * switches run as coroutines under StudyLoading, with the session captured first so a failure can
 * roll it back. A month runs StartMonth, then Progress in Update, then Settle, then NextMonth.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using TMPro;

namespace DralaRo
{
    public sealed class StudyGame : MonoBehaviour
    {
        /// <summary>
        /// Transitions, repairs and bets replace Save with another instance; other methods mutate
        /// it in place. Any code holding an older reference sees stale data after a swap.
        /// </summary>
        public StudySave Save { get; private set; }
        public StudyPhase Phase { get; private set; }
        public StudyWorld World { get; private set; }
        public StudyHud Hud { get; private set; }
        /// <summary>
        /// Looked up with GetComponent on every access. InitializeRoutine adds StudyAudio, so
        /// before that point this returns null.
        /// </summary>
        public StudyAudio Sound => GetComponent<StudyAudio>();
        public TMP_FontAsset Font;
        /// <summary>
        /// Null means no building tool is active. PlaceConstructionLine only proceeds when this
        /// equals the requested kind, and Escape in Update clears it before opening the menu.
        /// </summary>
        public BuildingKind? Tool;
        /// <summary>
        /// Together with Reversed this encodes orientation. For four-way kinds the pair is a
        /// two-bit quarter-turn state, with Rotated as bit 0 and Reversed as bit 1. For other kinds
        /// Reversed is kept false.
        /// </summary>
        public bool Rotated;
        public bool Reversed;
        /// <summary>
        /// Multiplier on how fast Progress fills while operating. Every session reset puts it back
        /// to 1.
        /// </summary>
        public int Speed = 1;
        public bool Paused;
        public MonthReport Pending { get; private set; }
        /// <summary>
        /// Id of the selected building, or -1 for none. It is passed straight to removal, so -1
        /// finds no building.
        /// </summary>
        public int Selected = -1;
        /// <summary>
        /// Fraction of the operating month shown so far. Update calls RequestSettle once it reaches
        /// 1.
        /// </summary>
        public float Progress;
        public string Message = "月ごとの計画で、小さな温泉旅館を育てましょう。";
        public string SaveError;
        /// <summary>
        /// Newest step is last. SaveConstruction drops the oldest once the list holds more than 20,
        /// and any start of a month, load, loan or manual save clears the whole list.
        /// </summary>
        private readonly List<ConstructionStep> constructionUndo = new List<ConstructionStep>();
        public bool StoryAutoplayEnabled = true;
        /// <summary>
        /// Unscaled-time moment before which TickStoryEvents does nothing. It is set 0.45 s ahead
        /// on a session reset and 1 s ahead after each check.
        /// </summary>
        private float nextStoryCheck;
        /// <summary>
        /// Earliest unscaled time at which NextMonthToResults may run again, spacing repeated quick
        /// advances by 0.4 s.
        /// </summary>
        private float quickMonthReadyAt;
        /// <summary>
        /// Throttle for TickTutorial. SaveTutorial sets it to 0 after a successful write and 2 s
        /// ahead after a failed one.
        /// </summary>
        private float tutorialNextCheck;

        /// <summary>
        /// Null while the history is empty, because LastOrDefault returns the default.
        /// </summary>
        public MonthReport Last { get { return Save.history.LastOrDefault(); } }
        /// <summary>
        /// Edits are allowed only in the Planning phase of a save whose demo limit is not reached.
        /// Nearly every mutator checks this first.
        /// </summary>
        public bool Locked { get { return Phase != StudyPhase.Planning || StudyDemo.Complete(Save); } }

        /// <summary>
        /// Wraps the building list because JsonUtility cannot serialize a bare list as the root.
        /// The wrapper serves both as a comparable fingerprint and as a snapshot that can be
        /// deserialized into fresh objects.
        /// </summary>
        [Serializable]
        sealed class ConstructionBuildings
        {
            public List<Building> items;
        }

        /// <summary>
        /// One undoable construction action. before and after are building JSON snapshots. The
        /// *Before fields hold values at capture time, and the deltas record how much the action
        /// changed cash and the month's cost totals.
        /// </summary>
        sealed class ConstructionStep
        {
            public string townId;
            public string before;
            public string after;
            public string description;
            public int month;
            /// <summary>
            /// Building id counter before and after the action. It is compared along with the
            /// fingerprint, so an action that only consumed an id still counts as a change.
            /// </summary>
            public int nextBefore;
            public int nextAfter;
            public long cashBefore;
            public long constructionBefore;
            public long demolitionBefore;
            /// <summary>
            /// Undo subtracts the deltas instead of restoring the *Before values. Other cash
            /// changes made after the action therefore survive the undo.
            /// </summary>
            public long cashDelta;
            public long constructionDelta;
            public long demolitionDelta;
        }

        /// <summary>
        /// Builds a straight run of one kind from start to end as a single transaction. Cells the
        /// plan marks as retained are skipped. Each remaining cell is placed in turn; if any
        /// placement fails, the snapshot taken before the first cell is restored, so no partial
        /// line remains. The whole run becomes one undo step. The reversed argument to Place is
        /// always false here.
        /// </summary>
        public bool PlaceConstructionLine(BuildingKind kind, Vector2Int start, Vector2Int end, int floor, bool rotated)
        {
            if (Locked || Hud.ModalOpen || StudyLoading.Active || StudyPrologue.GameplayBlocked || Tool != kind)
                return false;
            var plan = LinearConstructionPlan.Create(Save, kind, start, end, floor, rotated);
            // An invalid plan is rejected before anything changes, and its reason is appended to
            // the message.
            if (!plan.valid)
            {
                StudyAudio.Play(StudySound.Error);
                Message = "まとめて建設できません。" + plan.reason;
                Hud.SetConstructionFeedback(Message, true);
                Hud.Refresh();
                return false;
            }
            // Every cell in range already holds this kind, so nothing is charged and no undo step
            // is recorded.
            if (plan.ChangedCount == 0)
            {
                Message = "この範囲はすでに敷設済みです。費用はかかりません。";
                Hud.SetConstructionFeedback(Message, false);
                Hud.Refresh();
                return false;
            }
            // The snapshot must be taken before the loop. Its description combines the kind name,
            // the changed cell count and a fixed suffix, for example name + "3" + "区画の建設" for
            // three new cells.
            var before = ConstructionBefore(StudyRules.Def(kind).name + plan.ChangedCount + "区画の建設");
            for (var i = 0; i < plan.cells.Count; i++)
            {
                if (plan.retained[i])
                    continue;
                var cell = plan.cells[i];
                string reason;
                if (StudyRules.Place(Save, kind, cell.x, cell.y, plan.rotated, out reason, floor, false))
                    continue;
                StudyAudio.Play(StudySound.Error);
                // Restores buildings, id counter, cash and both monthly cost totals from the
                // snapshot, undoing the cells already placed in this loop.
                RestoreConstructionBefore(before);
                Message = "建設は取り消しました。" + reason;
                Hud.SetConstructionFeedback(Message, true);
                Hud.Refresh();
                return false;
            }
            // SaveConstruction has already rolled back and written the reason into Message when it
            // returns false.
            if (!SaveConstruction(before))
            {
                StudyAudio.Play(StudySound.Error);
                Hud.SetConstructionFeedback(Message, true);
                Hud.Refresh();
                return false;
            }
            // Takes the orientation the plan settled on, which may differ from the rotated
            // argument.
            Rotated = plan.rotated;
            Reversed = false;
            Selected = -1;
            Message = StudyRules.Def(kind).name + "を" + plan.ChangedCount + "区画建設しました（" + StudyRules.Money(plan.cost) + "）。";
            Hud.SetConstructionFeedback("", true);
            World.Rebuild();
            // May clear the tool, depending on the ContinueBuilding preference.
            CompletePlacementPreferences();
            Hud.Refresh();
            StudyAudio.Placement(kind);
            return true;
        }

        /// <summary>
        /// Writes a pending story checkpoint. It runs only when the checkpoint is dirty, belongs to
        /// the current Save object and has an id. The due time moves 4 s ahead before writing so
        /// the per-frame tick does not retry at once; a failed write pushes it 15 s ahead instead.
        /// After a successful write the stored beat comes from StoryRules.ResumeBeat, not from the
        /// last marked beat.
        /// </summary>
        public bool FlushStoryCheckpoint()
        {
            if (!storyCheckpointDirty || !ReferenceEquals(storyCheckpointOwner, Save) || Save == null || string.IsNullOrEmpty(storyCheckpointId))
                return false;
            storyCheckpointDue = Time.unscaledTime + 4f;
            if (!SaveNow())
            {
                storyCheckpointDue = Time.unscaledTime + 15f;
                return false;
            }
            storyCheckpointBeat = StoryRules.ResumeBeat(Save.storyEvents, storyCheckpointId);
            storyCheckpointDirty = false;
            return true;
        }
        /// <summary>
        /// Update calls this before any of its early returns, so a due checkpoint is written even
        /// during loading, the prologue or an open modal.
        /// </summary>
        private void TickStoryCheckpoint()
        {
            if (storyCheckpointDirty && Time.unscaledTime >= storyCheckpointDue)
                FlushStoryCheckpoint();
        }
        /// <summary>
        /// Quitting, and pausing the application (true when it goes to the background), both force
        /// an immediate flush attempt.
        /// </summary>
        private void OnApplicationQuit() { FlushStoryCheckpoint(); }
        private void OnApplicationPause(bool paused) { if (paused) FlushStoryCheckpoint(); }

        /// <summary>
        /// Checkpoint state. The owner reference keeps a checkpoint from being written into a
        /// different save after a switch.
        /// </summary>
        StudySave storyCheckpointOwner;
        string storyCheckpointId;
        int storyCheckpointBeat;
        float storyCheckpointDue;
        bool storyCheckpointDirty;
        /// <summary>
        /// Starts tracking a story for owner at the given beat. It begins clean, with the first due
        /// time 4 s ahead.
        /// </summary>
        void BeginStoryCheckpoint(StudySave owner, string id, int beat)
        {
            storyCheckpointOwner = owner;
            storyCheckpointId = id;
            storyCheckpointBeat = beat;
            storyCheckpointDirty = false;
            storyCheckpointDue = Time.unscaledTime + 4f;
        }
        /// <summary>
        /// Marks the checkpoint dirty only for the current Save and only when the beat differs from
        /// the last recorded one. Repeating the same beat is a no-op.
        /// </summary>
        void MarkStoryCheckpoint(int beat)
        {
            if (ReferenceEquals(storyCheckpointOwner, Save) && beat != storyCheckpointBeat)
                storyCheckpointDirty = true;
        }
        /// <summary>
        /// Clearing the owner also stops MarkStoryCheckpoint from dirtying anything until the next
        /// Begin.
        /// </summary>
        void ClearStoryCheckpoint()
        {
            storyCheckpointOwner = null;
            storyCheckpointId = null;
            storyCheckpointDirty = false;
        }

        /// <summary>
        /// JSON of the whole building list. Two states compare equal only when every serialized
        /// field of every building matches, in the same order.
        /// </summary>
        string BuildingFingerprint() { return JsonUtility.ToJson(new ConstructionBuildings { items = Save.buildings }); }
        /// <summary>
        /// Starts a new undo step. If the newest recorded step no longer matches the current state,
        /// because buildings, id counter, month or town changed outside construction, the whole
        /// history is dropped, since its snapshots would restore a stale town. The step returned is
        /// not yet in the list; only SaveConstruction adds it.
        /// </summary>
        ConstructionStep ConstructionBefore(string description)
        {
            if (constructionUndo.Count > 0 && !ConstructionMatches(constructionUndo[constructionUndo.Count - 1]))
                constructionUndo.Clear();
            return new ConstructionStep { townId = Save.townId, month = Save.month, before = BuildingFingerprint(), nextBefore = Save.nextBuilding, cashBefore = Save.cash, constructionBefore = Save.monthConstruction, demolitionBefore = Save.monthDemolition, description = description };
        }
        /// <summary>
        /// Compares the step's after-state with the live save. For example, a step recorded with
        /// nextAfter 12 stops matching once something else places a building and the counter
        /// becomes 13.
        /// </summary>
        bool ConstructionMatches(ConstructionStep step)
        {
            return Save != null && step.townId == Save.townId && step.month == Save.month && step.nextAfter == Save.nextBuilding && step.after == BuildingFingerprint();
        }
        /// <summary>
        /// Only the newest step is checked. Older steps are reachable only through it, and
        /// ConstructionBefore discards them all once it stops matching.
        /// </summary>
        public bool CanUndoConstruction { get { return !Locked && !StudyLoading.Active && constructionUndo.Count > 0 && ConstructionMatches(constructionUndo[constructionUndo.Count - 1]); } }
        public int ConstructionUndoCount { get { return CanUndoConstruction ? constructionUndo.Count : 0; } }
        /// <summary>
        /// With nothing to undo, this returns a hint that undo covers construction and demolition
        /// within the same planning month.
        /// </summary>
        public string ConstructionUndoDescription { get { return CanUndoConstruction ? constructionUndo[constructionUndo.Count - 1].description : "同じ準備月の建設・撤去を取り消せます"; } }
        void ClearConstructionUndo() { constructionUndo.Clear(); }
        /// <summary>
        /// Deserializing creates new Building objects. References held to the old instances, such
        /// as a Building passed into Relocate, no longer belong to Save.buildings afterwards.
        /// </summary>
        void RestoreConstructionBefore(ConstructionStep step)
        {
            Save.buildings = JsonUtility.FromJson<ConstructionBuildings>(step.before).items;
            Save.nextBuilding = step.nextBefore;
            Save.cash = step.cashBefore;
            Save.monthConstruction = step.constructionBefore;
            Save.monthDemolition = step.demolitionBefore;
        }
        /// <summary>
        /// Completes the step with the after snapshot and deltas, then writes the save. If the
        /// write fails the action is rolled back and Message explains why. The step joins the
        /// history only after a successful write.
        /// </summary>
        bool SaveConstruction(ConstructionStep step)
        {
            step.after = BuildingFingerprint();
            step.nextAfter = Save.nextBuilding;
            step.cashDelta = Save.cash - step.cashBefore;
            step.constructionDelta = Save.monthConstruction - step.constructionBefore;
            step.demolitionDelta = Save.monthDemolition - step.demolitionBefore;
            if (!SaveNow())
            {
                RestoreConstructionBefore(step);
                Message = "保存できなかったため、建設の変更は取り消しました。 " + SaveError;
                return false;
            }
            constructionUndo.Add(step);
            if (constructionUndo.Count > 20)
                constructionUndo.RemoveAt(0);
            return true;
        }
        /// <summary>
        /// With ContinueBuilding on, the tool stays active for the next placement. Otherwise the
        /// tool, preview and feedback are cleared.
        /// </summary>
        void CompletePlacementPreferences()
        {
            if (StudyPreferences.ContinueBuilding)
                return;
            Tool = null;
            World.HideConstructionPreview();
            Hud.SetConstructionFeedback("", true);
        }
        /// <summary>
        /// Places one building as an undoable, persisted action. For a kind that has a reaction
        /// entry and has not been built before, the kind is added to firstConstructionKinds before
        /// writing, so the write includes it, and removed again if the write fails. The reaction is
        /// queued only after a successful write. If Place itself rejects the cell, nothing has
        /// changed and no step is recorded.
        /// </summary>
        bool PlaceConstruction(BuildingKind kind, int x, int z, bool rotated, out string message, int floor, bool reversed)
        {
            var before = ConstructionBefore(StudyRules.Def(kind).name + "の建設");
            if (!StudyRules.Place(Save, kind, x, z, rotated, out message, floor, reversed))
                return false;
            var reaction = ConstructionReactions.ByKind.ContainsKey(kind) && !Save.firstConstructionKinds.Contains(kind);
            if (reaction)
                Save.firstConstructionKinds.Add(kind);
            Message = message;
            if (!SaveConstruction(before))
            {
                if (reaction)
                    Save.firstConstructionKinds.Remove(kind);
                // Passes SaveConstruction's failure text, which includes SaveError, back to the
                // caller in place of Place's message.
                message = Message;
                return false;
            }
            if (reaction)
                Hud.QueueConstructionReaction(kind);
            return true;
        }
        /// <summary>
        /// Only checks CanRemove and opens the demolition confirmation. It does not remove
        /// anything; removal happens in Remove.
        /// </summary>
        public bool RequestRemoveSelection()
        {
            if (Locked || Hud.ModalOpen || StudyLoading.Active)
                return false;
            string reason;
            if (!StudyRules.CanRemove(Save, Selected, out reason))
            {
                StudyAudio.Play(StudySound.Error);
                Message = reason;
                Hud.SetConstructionFeedback(reason, true);
                Hud.Refresh();
                return false;
            }
            Hud.ShowDemolitionConfirmation(Selected);
            return true;
        }
        /// <summary>
        /// Removes a building by id as an undoable step. An unknown id, including -1, returns false
        /// without touching Message.
        /// </summary>
        bool RemoveConstruction(int id)
        {
            if (Locked)
                return false;
            var target = Save.buildings.FirstOrDefault(v => v.id == id);
            if (target == null)
                return false;
            var before = ConstructionBefore(StudyRules.Def(target.kind).name + "の撤去");
            string message;
            if (!StudyRules.Remove(Save, id, out message))
            {
                Message = message;
                return false;
            }
            Message = message;
            return SaveConstruction(before);
        }
        /// <summary>
        /// Reverts the newest construction step. Buildings and the id counter come from the
        /// snapshot; cash and cost totals have the recorded deltas subtracted. For example, if a
        /// demolition refunded 5,000 (cashDelta +5,000) and only 3,000 remains, the undo would
        /// leave -2,000, so it is refused. The checked blocks throw OverflowException rather than
        /// wrap.
        /// </summary>
        public bool UndoConstruction()
        {
            if (!CanUndoConstruction)
            {
                StudyAudio.Play(StudySound.Error);
                Message = "取り消せる建設はありません。履歴はこの準備月だけ有効です。";
                Hud.Refresh();
                return false;
            }
            var step = constructionUndo[constructionUndo.Count - 1];
            var cash = checked(Save.cash - step.cashDelta);
            var construction = checked(Save.monthConstruction - step.constructionDelta);
            var demolition = checked(Save.monthDemolition - step.demolitionDelta);
            if (cash < 0 || construction < 0 || demolition < 0)
            {
                StudyAudio.Play(StudySound.Error);
                Message = "回収した資金が使用済みのため、この撤去はまだ戻せません。";
                Hud.Refresh();
                Hud.Info("取り消せません", Message);
                return false;
            }
            // Current values are kept so a failed write can put the live save back exactly as it
            // was.
            var currentBuildings = BuildingFingerprint();
            var currentNextBuilding = Save.nextBuilding;
            var currentCash = Save.cash;
            var currentConstruction = Save.monthConstruction;
            var currentDemolition = Save.monthDemolition;
            Save.buildings = JsonUtility.FromJson<ConstructionBuildings>(step.before).items;
            Save.nextBuilding = step.nextBefore;
            Save.cash = cash;
            Save.monthConstruction = construction;
            Save.monthDemolition = demolition;
            if (!SaveNow())
            {
                Save.buildings = JsonUtility.FromJson<ConstructionBuildings>(currentBuildings).items;
                Save.nextBuilding = currentNextBuilding;
                Save.cash = currentCash;
                Save.monthConstruction = currentConstruction;
                Save.monthDemolition = currentDemolition;
                StudyAudio.Play(StudySound.Error);
                Message = "保存できなかったため、取り消しは適用していません。 " + SaveError;
                Hud.Refresh();
                Hud.Info("取り消しを保存できません", Message);
                return false;
            }
            // The step is removed only after the undo has been written, so a failed write leaves
            // it available for another try.
            constructionUndo.RemoveAt(constructionUndo.Count - 1);
            Selected = -1;
            Message = step.description + "を取り消しました。資金も戻しています。";
            World.Rebuild();
            Hud.Refresh();
            StudyAudio.Play(StudySound.Undo);
            return true;
        }

        /// <summary>
        /// Set at the end of InitializeRoutine. Request methods refuse to run until then, because
        /// World and Hud do not exist earlier.
        /// </summary>
        public bool Ready { get; private set; }

        /// <summary>
        /// Runs initialization behind the loading screen and sends any exception to
        /// InitializationFailed.
        /// </summary>
        void Start()
        {
            StudyLoading.Run("温泉街を準備しています", InitializeRoutine, InitializationFailed, true);
        }

        /// <summary>
        /// Per-frame order: story checkpoint tick, then blocking checks, automatic story scenes,
        /// key bindings, key capture, Escape and menu handling, month progress, tutorial, and HUD
        /// tick.
        /// </summary>
        void Update()
        {
            TickStoryCheckpoint();
            if (Hud == null || StudyLoading.Active || StudyPrologue.GameplayBlocked)
                return;
            if (TickStoryEvents())
                return;
            StudyKeyBindings.Tick();
            // While a key is being captured for rebinding, the frame is consumed but the HUD still
            // ticks.
            if (Hud.HandleKeyCapture())
            {
                Hud.Tick();
                return;
            }
            var keyboard = Keyboard.current;
            // Escape counts only when bindings are not suppressed and a keyboard device is present
            // and added.
            var escape = !StudyKeyBindings.Suppressed && keyboard != null && keyboard.added && keyboard.escapeKey.wasPressedThisFrame;
            // During a tutorial spotlight, Escape leaves the guide, and rotation works only while
            // rotation is being taught. No other shortcut or menu key is handled.
            if (Hud.TutorialSpotlightActive)
            {
                if (escape)
                    Hud.LeaveSpotlightGuide();
                else if (Hud.TeachingRotation && StudyKeyBindings.Pressed(StudyCommand.RotateBuilding))
                    RotateConstruction();
            }
            else if (escape || !Hud.TextInputFocused && StudyKeyBindings.Pressed(StudyCommand.Menu))
            {
                if (Hud.ModalOpen)
                    Hud.ToggleMenu();
                else if (Tool != null)
                {
                    Tool = null;
                    Message = "建設を解除しました。";
                    Hud.Refresh();
                }
                else
                    Hud.ToggleMenu();
            }
            else if (Phase != StudyPhase.Title && !Hud.ModalOpen && !Hud.TextInputFocused)
                Hud.HandleGameplayShortcuts();
            // Progress uses unscaled time, so timeScale has no effect. With BusinessSeconds 60 and
            // Speed 2, a month fills in 30 real seconds. No progress is made while paused, with a
            // modal open, or while unfocused if PauseUnfocused is set.
            if (Phase == StudyPhase.Operating && !Paused && !Hud.ModalOpen && (!StudyPreferences.PauseUnfocused || Application.isFocused))
            {
                Progress += Time.unscaledDeltaTime * Speed / StudyPreferences.BusinessSeconds;
                if (Progress >= 1f)
                    RequestSettle();
            }
            TickTutorial();
            Hud.Tick();
        }

        /// <summary>
        /// Builds the session in dependency order: save library, audio and display settings, fonts,
        /// title art, the title record, World, then Hud and the tutorial guide. Hud comes after the
        /// world rebuild, and Ready is set last. Any exception ends the routine and reaches
        /// InitializationFailed.
        /// </summary>
        IEnumerator InitializeRoutine()
        {
            Application.runInBackground = true;
            StudyLoading.Report("保存した記録を確認しています…");
            yield return null;
            // The reset flag is read before the library opens. A library failure is fatal only
            // while a reset is pending; otherwise it is recorded in SaveError and startup
            // continues.
            var resetBeforeSave = StudyStorage.ResetPending;
            try { StudySaveLibrary.EnsureInitialized(null); }
            catch (Exception exception)
            {
                if (StudyStorage.ResetPending)
                    throw;
                SaveError = exception.Message;
                Debug.LogWarning("保存ライブラリを開けませんでした：" + exception.Message);
            }
            // After a storage reset, outside the editor, the window goes back to 1440×900
            // windowed.
            if (resetBeforeSave && !Application.isEditor)
                Screen.SetResolution(1440, 900, FullScreenMode.Windowed);
            gameObject.AddComponent<StudyAudio>();
            StudyPreferences.ApplyDisplay();
            gameObject.AddComponent<StudyGraphicsPreferences>().Apply();

            StudyLoading.Report("文字と画面の素材を読み込んでいます…");
            var font = Resources.LoadAsync<TMP_FontAsset>("InnFont");
            var uiFont = Resources.LoadAsync<TMP_FontAsset>("InnMaruUiFont");
            // Both fonts load in parallel. The main font is required; the UI font falls back to
            // it.
            yield return font;
            yield return uiFont;
            Font = font.asset as TMP_FontAsset;
            if (Font == null)
                throw new Exception("InnFont missing");
            StudyLoading.UseFont((uiFont.asset as TMP_FontAsset) ?? Font);
            string[] titlePaths = { "OnsenDay" };
            // The title textures are requested here only so progress can be reported until they
            // finish; the assets are not kept in this class.
            var requests = titlePaths.Select(p => Resources.LoadAsync<Texture2D>("Title/" + p)).ToArray();
            while (requests.Any(r => !r.isDone))
            {
                StudyLoading.Report("タイトルの絵を読み込んでいます… " + requests.Count(r => r.isDone) + " / " + requests.Length);
                yield return null;
            }
            StudyLoading.Report("盆地と温泉街を準備しています…");
            yield return null;
            var loaded = ReadTitleRecord();
            // With no readable record, the title screen shows a freshly generated save.
            Save = loaded ?? StudySave.New();
            Phase = StudyPhase.Title;
            World = gameObject.AddComponent<StudyWorld>();
            World.Create(this, true);
            yield return World.RebuildRoutine(StudyLoading.Report);
            StudyLoading.Report("メニューを整えています…");
            yield return null;
            Hud = gameObject.AddComponent<StudyHud>();
            Hud.Create(this);
            TutorialGuide = gameObject.AddComponent<TutorialPlacementGuide>();
            TutorialGuide.Initialize(this);
            Hud.ShowTitle();
            Ready = true;
        }

        /// <summary>
        /// Prefers the continue file. Any error reading it is swallowed and the newest valid entry
        /// among manual and automatic saves is used instead, ordered by Time. Returns null when
        /// nothing qualifies or the library fails.
        /// </summary>
        internal static StudySave ReadTitleRecord()
        {
            try
            {
                if (File.Exists(StudyStorage.FileName))
                    return StudyStorage.Load();
            }
            catch (Exception) { }
            try
            {
                return StudySaveLibrary.Manuals().Concat(StudySaveLibrary.Autos()).Where(e => e.Valid).OrderByDescending(e => e.Time).FirstOrDefault()?.save;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Hud does not exist yet if initialization failed before it was created, so the loading
        /// screen reports the failure instead.
        /// </summary>
        void InitializationFailed(Exception error)
        {
            SaveError = error.Message;
            Debug.LogError("起動準備に失敗しました：" + error.Message);
            if (Hud != null)
                Hud.Info("起動できませんでした", error.Message + "\n保存データは削除していません。いったんゲームを終了し、再起動してください。");
            else
                StudyLoading.ShowFailure(error.Message);
        }

        /// <summary>
        /// Snapshot of session fields taken before a transition, so a failed coroutine can restore
        /// them.
        /// </summary>
        sealed class TransitionState
        {
            public StudySave save;
            public StudyPhase phase;
            public MonthReport pending;
            public BuildingKind? tool;
            public int selected;
            public int speed;
            public float progress;
            public bool paused;
            public string message;
            public string error;
        }

        TransitionState CaptureTransition()
        {
            return new TransitionState { save = Save, phase = Phase, pending = Pending, tool = Tool, selected = Selected, speed = Speed, progress = Progress, paused = Paused, message = Message, error = SaveError };
        }
        /// <summary>
        /// Restores the captured session fields. The world is rebuilt only when Save was actually
        /// swapped, and operating visuals restart if the restored phase is Operating. If redrawing
        /// fails, the player is told to restart without deleting the save.
        /// </summary>
        void TransitionFailed(TransitionState previous, string title, Exception error)
        {
            var saveChanged = !ReferenceEquals(Save, previous.save);
            Save = previous.save;
            Phase = previous.phase;
            Pending = previous.pending;
            Tool = previous.tool;
            Selected = previous.selected;
            Speed = previous.speed;
            Progress = previous.progress;
            Paused = previous.paused;
            Message = previous.message;
            SaveError = previous.error;
            try
            {
                if (saveChanged)
                {
                    World.ResetView();
                    World.Rebuild();
                    if (Phase == StudyPhase.Operating)
                        World.Begin();
                }
                Hud.Refresh();
                Hud.Info(title, error.Message + "\n元の街と保存データは残しています。");
            }
            catch (Exception viewError)
            {
                Debug.LogError("画面の復帰に失敗しました：" + viewError.Message);
                Hud.Info(title, error.Message + "\n保存データを削除せず、ゲームを再起動してください。");
            }
        }
        /// <summary>
        /// Resets the session around a new or loaded save. A fresh save always starts in Planning,
        /// while a loaded save whose game has ended goes straight to Ending. Only the view is reset
        /// here; the calling routine runs World.RebuildRoutine afterwards.
        /// </summary>
        void SetTransitionSave(StudySave save, bool fresh)
        {
            Hud.ResetAdministrationView();
            ResetStorySession();
            StoryRules.Normalize(save);
            ClearConstructionUndo();
            Save = save;
            Phase = fresh || !SurvivalRules.Ended(save) ? StudyPhase.Planning : StudyPhase.Ending;
            Pending = null;
            Progress = 0f;
            Tool = null;
            Selected = -1;
            Paused = false;
            Speed = 1;
            SaveError = null;
            Message = fresh ? "3年後の品評会で総合優勝へ。まず1か月営業し、採点で得意と不足を確認しましょう。" : "街の記録を読み込みました。";
            if (!fresh)
                StudyAchievements.ObserveLoaded(save);
            World.ResetView();
        }
        /// <summary>
        /// Always takes the unified difficulty preset path of RequestNewScenario.
        /// </summary>
        public bool RequestNewDifficulty(EconomyDifficulty difficulty, int? seed = null, bool tutorial = false, bool openingBath = true)
        {
            return RequestNewScenario(DifficultyPresets.Era(difficulty), difficulty, seed, tutorial, true, openingBath);
        }

        /// <summary>
        /// Returns whether the loading job started, not whether the scenario succeeded. The real
        /// work runs in NewScenarioRoutine, and any exception restores the captured state.
        /// </summary>
        public bool RequestNewScenario(EconomyEra era, EconomyDifficulty difficulty, int? seed = null, bool tutorial = false, bool unified = false, bool openingBath = true)
        {
            if (StudyLoading.Active || !Ready || StudyDemo.Enabled && !StudyDemo.DifficultyAllowed(difficulty))
                return false;
            var previous = CaptureTransition();
            return StudyLoading.Run("新しい温泉街を準備しています", () => NewScenarioRoutine(era, difficulty, seed, tutorial, unified, openingBath), e => TransitionFailed(previous, "新しい街を開始できませんでした", e), true);
        }
        /// <summary>
        /// Archives the current town before replacing it, then builds and configures the new save.
        /// openingBath false removes the starting PublicBath buildings. unified chooses
        /// DifficultyPresets instead of JapanEconomy. The new save is written as the continue file
        /// before the opening autosave. An exception here leaves the transition to
        /// TransitionFailed.
        /// </summary>
        IEnumerator NewScenarioRoutine(EconomyEra era, EconomyDifficulty difficulty, int? seed, bool tutorial, bool unified, bool openingBath)
        {
            StudyLoading.Report("今の街の記録を保護しています…");
            yield return null;
            ArchiveBeforeSwitch();
            StudyLoading.Report("新しい盆地を生成しています…");
            yield return null;
            var started = StudySave.New(seed);
            if (!openingBath)
                started.buildings.RemoveAll(b => b.kind == BuildingKind.PublicBath);
            if (unified)
                DifficultyPresets.Configure(started, difficulty);
            else
                JapanEconomy.Configure(started, era, difficulty);
            if (tutorial)
                started.tutorial = TutorialRules.New(started);
            StoryRules.StartNew(started);
            SetTransitionSave(started, true);
            yield return World.RebuildRoutine(StudyLoading.Report);
            StudyLoading.Report("営業の計画と記録を準備しています…");
            yield return null;
            Hud.CloseModal();
            Hud.Refresh();
            StudyStorage.Save(Save, null);
            AutoSave("開業前");
            Message = JapanEconomy.Label(Save) + "。外部市場を見ながら3年後の品評会へ備えましょう。";
        }

        public bool RequestLoadRecord(StudySaveEntry entry)
        {
            if (StudyLoading.Active || !Ready)
                return false;
            var previous = CaptureTransition();
            return StudyLoading.Run("温泉街の記録を読み込んでいます", () => LoadRecordRoutine(entry), e => TransitionFailed(previous, "読み込めませんでした", e), true);
        }
        IEnumerator LoadRecordRoutine(StudySaveEntry entry)
        {
            StudyLoading.Report("保存データを確認しています…");
            yield return null;
            // The entry is read before archiving, so an unreadable record fails without touching
            // the current town.
            var loaded = StudySaveLibrary.ReadEntry(entry);
            StudyLoading.Report("今の街の記録を保護しています…");
            yield return null;
            ArchiveBeforeSwitch();
            SetTransitionSave(loaded, false);
            yield return World.RebuildRoutine(StudyLoading.Report);
            StudyLoading.Report("営業状況と画面を整えています…");
            yield return null;
            Hud.CloseModal();
            Hud.Refresh();
            if (Phase == StudyPhase.Ending)
                Hud.ShowEnding();
            // The loaded save becomes the continue file. A failed thumbnail is only logged and
            // does not fail the load.
            StudyStorage.Save(loaded, null);
            try { StudySaveLibrary.EnsureThumbnail(loaded, World.CaptureSavePreview()); }
            catch (Exception error) { Debug.LogWarning("記録の画像を作れませんでした：" + error.Message); }
        }

        /// <summary>
        /// Writes the current town with a photo before leaving for the title screen. If the write
        /// fails, the game stays in place and shows SaveError.
        /// </summary>
        public bool RequestTitle()
        {
            return StudyLoading.RunAction("タイトルを準備しています", () =>
            {
                if (SaveNow(TryCaptureSavePhoto()))
                    Title();
                else
                    Hud.Info("まだ保存できていません", SaveError);
            }, e => Hud.Info("タイトルへ戻れませんでした", e.Message), false);
        }

        /// <summary>
        /// Wraps StartMonth so exceptions become an info dialog and a false result.
        /// </summary>
        public bool RequestStartMonth()
        {
            if (StudyLoading.Active || StudyPrologue.GameplayBlocked || !Ready || Locked)
                return false;
            try
            {
                return StartMonth();
            }
            catch (Exception error)
            {
                Hud.Info("営業を開始できませんでした", error.Message);
                return false;
            }
        }

        public bool RequestNewSandbox(int? seed = null)
        {
            if (StudyLoading.Active || !Ready) return false;
            // While locked, the sandbox only sets Message with the unlock condition and returns
            // false.
            if (!SandboxUnlock.Available()) { Message = "難易度「風まかせ」以上で、3年目の最終品評会に優勝すると解放"; return false; }
            var previous = CaptureTransition();
            return StudyLoading.Run("検証用の温泉街を準備しています", () => NewSandboxRoutine(seed), e => TransitionFailed(previous, "サンドボックスを開始できませんでした", e), true);
        }

        IEnumerator NewSandboxRoutine(int? seed)
        {
            StudyLoading.Report("今の街の記録を保護しています…");
            yield return null;
            ArchiveBeforeSwitch();
            var sandbox = SandboxRules.New(seed);
            SetTransitionSave(sandbox, true);
            yield return World.RebuildRoutine(StudyLoading.Report);
            Hud.CloseModal();
            Hud.Refresh();
            StudyStorage.Save(Save, null);
            AutoSave("サンドボックス開始");
            Message = "サンドボックス。資金は検証メニューで補充できます。建設費と営業の計算は通常と同じです。";
        }

        /// <summary>
        /// Raises cash up to SandboxRules.InitialFunds and never lowers it. For example, 300
        /// million is raised to the initial amount, while a balance already above it stays. A
        /// failed write restores the old balance.
        /// </summary>
        public bool RefillSandboxFunds()
        {
            if (Save == null || !Save.sandbox || Locked || StudyLoading.Active) return false;
            var before = Save.cash;
            Save.cash = Math.Max(Save.cash, SandboxRules.InitialFunds);
            if (!SaveNow())
            {
                Save.cash = before;
                Hud.Refresh();
                return false;
            }
            Message = "検証資金を10億円まで補充しました。営業実績と費用の記録は保持しています。";
            Hud.Refresh();
            return true;
        }

        /// <summary>
        /// The synchronous new-game path, with no loading screen.
        /// </summary>
        public void NewGame()
        {
            NewGameWithSeed(null);
        }

        public void NewGameWithSeed(int? seed)
        {
            BeginNew(StudySave.New(seed));
        }

        /// <summary>
        /// Does nothing for a difficulty the demo disallows. The scenario label replaces the
        /// opening message only if BeginNew ended without a save error.
        /// </summary>
        public void NewScenario(EconomyEra era, EconomyDifficulty difficulty, int? seed = null)
        {
            if (StudyDemo.Enabled && !StudyDemo.DifficultyAllowed(difficulty))
                return;
            var started = StudySave.New(seed);
            JapanEconomy.Configure(started, era, difficulty);
            BeginNew(started);
            if (SaveError == null)
                Message = JapanEconomy.Label(Save) + "。外部市場を見ながら3年後の品評会へ備えましょう。";
        }

        /// <summary>
        /// If archiving the current town throws, the new save is not applied at all. After that the
        /// new save replaces the session and is written both as the continue file and as an opening
        /// autosave.
        /// </summary>
        void BeginNew(StudySave save)
        {
            try { ArchiveBeforeSwitch(); }
            catch (Exception error)
            {
                SaveError = error.Message;
                Hud.Info("今の記録を保護できませんでした", error.Message + "\n新しい街はまだ開始していません。");
                return;
            }
            Hud.ResetAdministrationView();
            StoryRules.StartNew(save);
            ResetStorySession();
            ClearConstructionUndo();
            Save = save;
            Phase = StudyPhase.Planning;
            Pending = null;
            Progress = 0;
            Tool = null;
            Selected = -1;
            Paused = false;
            Speed = 1;
            Message = "3年後の品評会で総合優勝へ。まず1か月営業し、採点で得意と不足を確認しましょう。";
            World.ResetView();
            World.Rebuild();
            Hud.CloseModal();
            SaveNow();
            AutoSave("開業前");
            Hud.Refresh();
        }

        /// <summary>
        /// Loads the continue file; any failure is shown through the HUD and the current session is
        /// kept.
        /// </summary>
        public void LoadGame()
        {
            try { ApplyLoaded(StudyStorage.Load()); }
            catch (Exception error) { Hud.ShowLoadFailure(error.Message); }
        }

        /// <summary>
        /// Synchronous counterpart of SetTransitionSave that also rebuilds the world and, for ended
        /// games, opens the ending.
        /// </summary>
        void ApplyLoaded(StudySave loaded)
        {
            Hud.ResetAdministrationView();
            ResetStorySession();
            StoryRules.Normalize(loaded);
            ClearConstructionUndo();
            Save = loaded;
            StudyAchievements.ObserveLoaded(loaded);
            Phase = SurvivalRules.Ended(Save) ? StudyPhase.Ending : StudyPhase.Planning;
            Pending = null;
            Tool = null;
            Selected = -1;
            Paused = false;
            Progress = 0;
            Speed = 1;
            SaveError = null;
            Message = "街の記録を読み込みました。";
            World.ResetView();
            World.Rebuild();
            Hud.CloseModal();
            Hud.Refresh();
            if (Phase == StudyPhase.Ending)
                Hud.ShowEnding();
        }
        /// <summary>
        /// Reads the entry, archives the current town, writes the loaded save as the continue file,
        /// then applies it. An exception from the read, archive or write leaves the session
        /// unchanged.
        /// </summary>
        public void LoadRecord(StudySaveEntry entry)
        {
            var loaded = StudySaveLibrary.ReadEntry(entry);
            ArchiveBeforeSwitch();
            StudyAchievements.ObserveLoaded(loaded);
            StudyStorage.Save(loaded, null);
            ApplyLoaded(loaded);
            try { StudySaveLibrary.EnsureThumbnail(loaded, World.CaptureSavePreview()); }
            catch (Exception error) { Debug.LogWarning("記録の画像を作れませんでした：" + error.Message); }
        }
        /// <summary>
        /// At the title screen the live Save may only be the title preview, so ArchiveContinue is
        /// called instead of auto-saving Save with a photo of the world.
        /// </summary>
        void ArchiveBeforeSwitch()
        {
            if (Phase == StudyPhase.Title)
            {
                StudySaveLibrary.ArchiveContinue();
                return;
            }
            StudySaveLibrary.SaveAuto(Save, World.CaptureSavePreview(), "街を切り替える前");
        }
        /// <summary>
        /// Writes a clone, with the cleaned name, to the slot. The live save then takes the name
        /// and the continue file is refreshed. Undo history is cleared even if the later continue
        /// write fails.
        /// </summary>
        public void SaveManual(int slot, string token, string name, byte[] preview)
        {
            var copy = StudyRules.Clone(Save);
            copy.innName = StudySaveLibrary.CleanName(name);
            StudySaveLibrary.SaveManual(slot, token, copy, preview);
            ClearConstructionUndo();
            Save.innName = copy.innName;
            if (SaveNow(preview))
                Message = "スロット " + slot.ToString("00") + " に保存しました。";
            else
                Message = "手動の記録は保存済みです。「つづきから」の更新に失敗しました：" + SaveError;
        }

        /// <summary>
        /// Returns null when capture fails; the save calls here accept a null preview.
        /// </summary>
        internal byte[] TryCaptureSavePhoto()
        {
            try { return World.CaptureSavePreview(); }
            catch (Exception error) { Debug.LogWarning("街の写真を撮影できませんでした：" + error.Message); return null; }
        }

        /// <summary>
        /// Never throws. A failure is recorded in SaveError and Message and logged.
        /// </summary>
        void AutoSave(string reason)
        {
            try { StudySaveLibrary.SaveAuto(Save, TryCaptureSavePhoto(), reason); }
            catch (Exception error)
            {
                SaveError = error.Message;
                Message = "自動保存に失敗しました：" + error.Message;
                Debug.LogWarning(Message);
            }
        }

        /// <summary>
        /// Central write of the continue file. It catches every exception, so callers only see the
        /// boolean and must undo their own changes on false. Success clears SaveError.
        /// </summary>
        public bool SaveNow(byte[] preview = null)
        {
            try
            {
                StudyStorage.Save(Save, preview);
                SaveError = null;
                return true;
            }
            catch (Exception error)
            {
                SaveError = error.Message;
                Message = "保存できませんでした：" + error.Message;
                Debug.LogError(Message);
                return false;
            }
        }

        /// <summary>
        /// Handles a click on cell (x, z) on the current floor. It always updates Selected, and
        /// with a tool active during planning it tries to place. The sound is held back until after
        /// the HUD refresh. In the tutorial's BuildRoom step, a placed kind with beds drops the
        /// tool even if ContinueBuilding is on.
        /// </summary>
        public void Pick(int x, int z)
        {
            if (Phase == StudyPhase.Title || Hud.ModalOpen || StudyPrologue.GameplayBlocked)
                return;
            if (Hud.TutorialSpotlightActive && !Hud.TutorialAcceptsPlot(x, z))
                return;
            StudySound? soundToPlay = null;
            var tool = Tool;
            var building = StudyRules.At(Save, x, z, World.CurrentFloor);
            Selected = building == null ? -1 : building.id;
            if (!Locked && tool != null)
            {
                string reason;
                var placed = PlaceConstruction(tool.Value, x, z, Rotated, out reason, World.CurrentFloor, Reversed);
                Message = reason;
                soundToPlay = placed ? StudyAudio.PlacementSound(tool.Value) : StudySound.Error;
                Hud.SetConstructionFeedback(placed ? "" : reason, true);
                if (placed)
                {
                    World.Rebuild();
                    if (TutorialRules.Active(Save) && Save.tutorial.step == TutorialStep.BuildRoom && StudyRules.Def(tool.Value).beds > 0)
                    {
                        Tool = null;
                        World.HideConstructionPreview();
                        Hud.SetConstructionFeedback("", true);
                        Message = "客室を建てました。次は屋内の通路で接続します。";
                    }
                    CompletePlacementPreferences();
                }
            }
            World.Select(Selected);
            Hud.Refresh();
            if (soundToPlay != null)
                StudyAudio.Play(soundToPlay.Value);
        }

        /// <summary>
        /// Activates a building tool. Kinds not offered, disallowed by the demo, or, for MotorRoad,
        /// not yet permitted by road rules are rejected. Orientation resets unless KeepRotation is
        /// set, and Reversed is always cleared for kinds that are not four-way. The hint text
        /// depends on whether the kind supports line placement.
        /// </summary>
        public void Choose(BuildingKind kind)
        {
            if (Locked || !ConstructionCatalogue.IsOffered(kind) || !StudyDemo.CanBuild(kind))
                return;
            Hud.SetConstructionFeedback("", true);
            if (kind == BuildingKind.MotorRoad && !RoadTransportRules.CanBuild(Save))
            {
                Message = RoadTransportRules.Requirement(Save);
                Hud.Refresh();
                return;
            }
            World.HideConstructionPreview();
            Hud.ResetAdministrationView();
            World.BeginConstruction();
            Tool = kind;
            if (!StudyPreferences.KeepRotation)
            {
                Rotated = false;
                Reversed = false;
            }
            if (!WatermillRules.FourWay(kind))
                Reversed = false;
            // During the tutorial room step with a valid guide plan, Rotated is set to the
            // negation of the plan's roomRotated flag.
            if (kind == BuildingKind.Room && TutorialRules.Active(Save) && Save.tutorial.step == TutorialStep.BuildRoom && TutorialGuide?.Plan?.valid == true)
                Rotated = !TutorialGuide.Plan.roomRotated;
            Selected = -1;
            Message = LinearConstructionPlan.Supports(kind) ? StudyRules.Def(kind).name + "：左ドラッグで直線に並べ、離して建設。右クリックで取消。" : kind == BuildingKind.WatermillSoba ? "水車を水面に、店と前庭を岸の平地に。" + StudyKeyBindings.Name(StudyCommand.RotateBuilding) + "で4方向回転。入口は建物の手前です。" : StudyRules.Def(kind).name + "：空き区画をクリック。" + StudyKeyBindings.Name(StudyCommand.RotateBuilding) + "で回転、Escで解除。";
            Hud.Refresh();
        }

        /// <summary>
        /// Four-way kinds step through quarter turns 0→1→2→3→0. For example, Rotated true with
        /// Reversed false is state 1, which becomes 2, giving Rotated false and Reversed true.
        /// Other kinds just toggle Rotated.
        /// </summary>
        public void RotateConstruction()
        {
            if (Locked || Tool == null)
                return;
            World.HideConstructionPreview();
            Hud.SetConstructionFeedback("", true);
            if (Tool != null && WatermillRules.FourWay(Tool.Value))
            {
                var state = (Rotated ? 1 : 0) + (Reversed ? 2 : 0);
                state = (state + 1) % 4;
                Rotated = (state & 1) != 0;
                Reversed = (state & 2) != 0;
            }
            else
            {
                Rotated = !Rotated;
                Reversed = false;
            }
            Hud.Refresh();
            StudyAudio.Play(StudySound.Rotate);
        }

        /// <summary>
        /// Removes the selected building as an undoable step. On failure it shows Message in an
        /// info dialog.
        /// </summary>
        public void Remove()
        {
            if (Locked)
                return;
            var removed = RemoveConstruction(Selected);
            if (removed)
            {
                Selected = -1;
                World.Rebuild();
            }
            Hud.Refresh();
            if (!removed)
                Hud.Info("撤去できません", Message);
            StudyAudio.Play(removed ? StudySound.Demolish : StudySound.Error);
        }

        /// <summary>
        /// Field codes: 0 price, 1 meal, 2 amenities, 3 advertising, 4 training, 5 guest target, 6
        /// women's bath share. Codes 3 to 5 need administration. Price moves in 1,000 steps within
        /// 8,000 to 30,000, so 29,500 plus one step becomes 30,000. Bath share moves in 15-point
        /// steps within 20 to 80. The write result is not checked.
        /// </summary>
        public void Policy(int field, int direction)
        {
            if (Locked)
                return;
            if (field == 3 || field == 4 || field == 5)
            {
                if (!CanAdminister())
                    return;
            }
            if (field == 0)
                Save.price = Mathf.Clamp(Save.price + direction * 1000, 8000, 30000);
            if (field == 1)
                Save.meal = Mathf.Clamp(Save.meal + direction, 0, 2);
            if (field == 2)
                Save.amenities = Mathf.Clamp(Save.amenities + direction, 0, 2);
            if (field == 3)
                Save.advertising = Mathf.Clamp(Save.advertising + direction, 0, 3);
            if (field == 4)
                Save.training = Mathf.Clamp(Save.training + direction, 0, 2);
            if (field == 5)
                Save.guestTarget = (GuestTarget)Mathf.Clamp((int)GuestSegments.Target(Save) + direction, 0, 3);
            if (field == 6)
                Save.bathWomenShare = Mathf.Clamp(GuestSegments.WomenShare(Save) + direction * 15, 20, 80);
            SaveNow();
            Hud.Refresh();
        }

        /// <summary>
        /// Refused during survival play. The tuning is normalized before it is stored.
        /// </summary>
        public bool SetEconomyTuning(EconomyTuning tuning)
        {
            if (Locked || tuning == null || SurvivalRules.Active(Save))
                return false;
            Save.economicTuning = EconomyTuning.Normalize(tuning);
            var saved = SaveNow();
            if (saved)
                Message = "経済の倍率を保存しました。次の営業と、これからの建設に反映します。";
            Hud.Refresh();
            return saved;
        }

        /// <summary>
        /// Sets Message to the requirement text and refreshes when administration is unavailable.
        /// </summary>
        bool CanAdminister()
        {
            if (AdministrationRules.Available(Save))
                return true;
            Message = AdministrationRules.Requirement(Save);
            Hud.Refresh();
            return false;
        }

        /// <summary>
        /// Cycles the role through its five values, so role 4 wraps to 0. The write result is not
        /// checked.
        /// </summary>
        public void Assign(int id)
        {
            if (Locked || !CanAdminister()) return;
            var e = Save.staff.Find(v => v.id == id);
            if (e == null) return;
            e.role = (StaffRole)(((int)e.role + 1) % 5);
            SaveNow();
            Hud.Refresh();
        }
        /// <summary>
        /// Rejects roles outside 0 to 4 and ignores a role the employee already has. A failed write
        /// restores the old role.
        /// </summary>
        public void Assign(int id, StaffRole role)
        {
            if (Locked || (int)role < 0 || (int)role >= 5 || !CanAdminister()) return;
            var target = Save.staff.Find(e => e.id == id);
            if (target == null || target.role == role) return;
            var oldRole = target.role;
            target.role = role;
            if (!SaveNow()) target.role = oldRole;
            else Message = target.name + "の担当を" + StudyRules.Roles[(int)role] + "に変更しました。";
            Hud.Refresh();
        }
        /// <summary>
        /// The rules' note is shown whether or not hiring succeeded.
        /// </summary>
        public void Hire(int candidate)
        {
            if (Locked || !CanAdminister()) return;
            string note;
            StudyRules.Hire(Save, candidate, out note);
            Message = note;
            SaveNow();
            Hud.Refresh();
        }
        /// <summary>
        /// A failed write restores the previous terms. Existing contracts are untouched.
        /// </summary>
        public bool SetRecruitmentTerms(RecruitmentTerms terms)
        {
            if (Locked || !CanAdminister()) return false;
            var before = Save.recruitment;
            Save.recruitment = RecruitmentRules.Normalize(terms);
            if (!SaveNow())
            {
                Save.recruitment = before;
                Hud.Refresh();
                return false;
            }
            Message = "募集条件を更新しました。在籍者の契約は変わりません。";
            Hud.Refresh();
            return true;
        }

        /// <summary>
        /// The save is written only when the hire succeeded.
        /// </summary>
        public bool HireApplicant(int applicantId, RecruitmentTerms advertised)
        {
            if (Locked || !CanAdminister()) return false;
            string reason;
            var hired = RecruitmentRules.Hire(Save, applicantId, advertised, out reason);
            Message = reason;
            if (hired) SaveNow();
            Hud.Refresh();
            return hired;
        }

        /// <summary>
        /// A copy of the plan is stored, and a failed write restores the previous one.
        /// </summary>
        public bool SetWelfarePlan(WelfarePlan plan)
        {
            if (Locked || plan == null || !CanAdminister()) return false;
            var before = Save.welfare;
            Save.welfare = WelfareRules.Copy(plan);
            if (!SaveNow())
            {
                Save.welfare = before;
                Hud.Refresh();
                return false;
            }
            Message = "福利厚生を更新しました。次の営業から適用します。";
            Hud.Refresh();
            return true;
        }
        public void Expand()
        {
            if (Locked)
                return;
            Message = "盆地全体に建設できます。敷地購入は不要です。";
            Hud.Refresh();
        }

        /// <summary>
        /// Starts operating for one month. It needs either connected beds or day visitors. Negative
        /// cash is allowed only in a sandbox or when the forecast's returned stock covers the gap:
        /// for example, cash of -200,000 with 300,000 returned is allowed. The simple policy is
        /// materialized and written first and rolled back if the write fails. The forecast becomes
        /// Pending, the report that Settle applies, and undo history is cleared.
        /// </summary>
        public bool StartMonth()
        {
            if (StudyDemo.Complete(Save))
            {
                Hud.ShowDemoComplete();
                return false;
            }
            if (Locked || SurvivalRules.Ended(Save) || Save.month >= StudyRules.MonthLimit(Save))
                return false;
            var forecast = StudyRules.Forecast(Save);
            if (forecast.beds == 0 && (forecast.town?.dayVisitors ?? 0) == 0)
            {
                Message = "接続された客室か、日帰り客を迎える街の施設が必要です。";
                Hud.Refresh();
                return false;
            }
            if (Save.cash < 0 && !Save.sandbox && Save.cash + (forecast.specialFacilities?.returnedStock ?? 0) < 0)
            {
                Message = "資金が不足しています。設備を整理してから営業を再開できます。";
                Hud.Refresh();
                return false;
            }
            var oldPolicy = Save.servicePolicy;
            var oldAssessment = Save.serviceAssessmentStyle;
            var oldMeal = Save.meal;
            var oldAmenities = Save.amenities;
            SimpleServicePolicyRules.Materialize(Save);
            if (!SaveNow())
            {
                Save.servicePolicy = oldPolicy;
                Save.serviceAssessmentStyle = oldAssessment;
                Save.meal = oldMeal;
                Save.amenities = oldAmenities;
                Hud.Refresh();
                return false;
            }
            ClearConstructionUndo();
            Hud.ResetAdministrationView();
            Pending = forecast;
            Progress = 0;
            Paused = false;
            Speed = 1;
            Tool = null;
            Phase = StudyPhase.Operating;
            World.Begin();
            Message = "1か月の営業風景です。表示する客は代表例。営業が終わると実績を確認できます。";
            Hud.Refresh();
            return true;
        }

        /// <summary>
        /// Applies the pending report. Road access is checked before and after so transport is
        /// refreshed only on the month roads unlock. The save is written and autosaved before the
        /// results are shown.
        /// </summary>
        public void Settle()
        {
            if (Phase != StudyPhase.Operating || Pending == null)
                return;
            var completedMonth = Pending;
            var hadRoads = RoadTransportRules.Current(Save).unlocked;
            World.LeaveOffice();
            StudyRules.Apply(Save, completedMonth);
            if (!hadRoads && RoadTransportRules.Current(Save).unlocked)
                World.RefreshTransportAccess();
            RecordMonthlyReports(completedMonth);
            Phase = StudyPhase.Results;
            Progress = 1;
            World.ClearActors();
            World.RefreshFireDamage(completedMonth.fire?.events?.Count > 0);
            SaveNow();
            AutoSave("月末精算後");
            Hud.Refresh();
            Hud.ShowResults(completedMonth);
        }
        /// <summary>
        /// Ends the results screen. Tutorial completion is handled first. A demo limit reached
        /// returns to Planning with the demo screen. An ended game goes to Ending and records
        /// endingSeen. Otherwise Planning resumes with the last diagnosis. The road notice is
        /// prepended only when roads are unlocked now and the last report's transport was
        /// explicitly locked.
        /// </summary>
        public void NextMonth()
        {
            if (Phase != StudyPhase.Results)
                return;
            FinishTutorialOnNextMonth();
            Hud.CloseModal();
            Pending = null;
            Selected = -1;
            if (StudyDemo.Complete(Save))
            {
                Phase = StudyPhase.Planning;
                Message = "体験版の6か月を終えました。街と帳簿を振り返れます。";
                World.ClearActors();
                Hud.Refresh();
                Hud.ShowDemoComplete();
                return;
            }
            if (SurvivalRules.Ended(Save))
            {
                Phase = StudyPhase.Ending;
                Save.endingSeen = true;
                SaveNow();
                Hud.Refresh();
                Hud.ShowEnding();
                return;
            }
            Phase = StudyPhase.Planning;
            Message = Save.buildings.Any(b => b.fireDamaged) ? "火災休業中の施設があります。施設を選択して修繕できます。 " + Last.diagnosis : Last.diagnosis;
            World.ClearActors();
            if (RoadTransportRules.Current(Save).unlocked && Last.town?.transport?.unlocked == false)
                Message = "道路整備が解放されました！ 建設の『道路・交通』から車道を敷き、バス停や駐車場につなげましょう。 " + Message;
            Hud.Refresh();
        }
        /// <summary>
        /// Resets the session to the title without writing anything; RequestTitle saves before
        /// calling this.
        /// </summary>
        public void Title()
        {
            ResetStorySession();
            ClearConstructionUndo();
            World.LeaveOffice();
            Phase = StudyPhase.Title;
            Pending = null;
            Tool = null;
            Selected = -1;
            Progress = 0;
            Paused = false;
            Speed = 1;
            World.ClearActors();
            Hud.ShowTitle();
        }

        /// <summary>
        /// Repairs on a clone and swaps it in only after the clone is written, so a failed write
        /// leaves cash and buildings as they were. The repair changes the building's JSON, so the
        /// newest undo step stops matching.
        /// </summary>
        public bool RepairFireDamage(int buildingId)
        {
            if (Locked || StudyLoading.Active || Save == null) { Message = "修繕は営業前の計画中に行えます。"; return false; }
            var recovered = StudyRules.Clone(Save);
            var target = recovered.buildings.FirstOrDefault(b => b.id == buildingId);
            if (target?.fireDamaged != true) { Message = "修繕する被災施設を選んでください。"; return false; }
            var cost = target.fireRepairCost;
            var insurance = target.fireInsurance;
            var copayment = SpecialInfrastructure.RepairCopay(target);
            // The monthly cap is checked as a subtraction from MaximumCost so the sum is never
            // formed. The cost must lie within the minimum and maximum range.
            if (cost < TownFireRules.MinimumRepairCost || cost > TownFireRules.MaximumCost || recovered.monthFireRepairs > TownFireRules.MaximumCost - copayment)
            { Message = "修繕の記録を確認してください。"; return false; }
            if (recovered.cash < copayment) { Message = "修繕資金が足りません。施設を選ぶと必要額を確認できます。"; return false; }
            recovered.cash -= copayment;
            recovered.monthFireRepairs += copayment;
            // Insurance is only tallied in the monthly total; cash is reduced by the copayment
            // alone.
            recovered.monthInsuranceCovered += insurance;
            target.fireDamaged = false;
            target.fireMonth = 0;
            target.fireRepairCost = 0L;
            target.fireInsurance = 0L;
            try { StudyStorage.Save(recovered, null); }
            catch (Exception error)
            {
                SaveError = error.Message;
                Message = "修繕を保存できませんでした。資金と施設は変更していません：" + error.Message;
                return false;
            }
            Save = recovered;
            SaveError = null;
            Message = StudyRules.Def(target.kind).name + "を修繕しました。次の営業から利用できます。";
            World.Rebuild();
            Hud.Refresh();
            return true;
        }

        /// <summary>
        /// Only valid while operating with a pending report. Exceptions become an info dialog, and
        /// the phase stays Operating.
        /// </summary>
        public bool RequestSettle()
        {
            if (StudyLoading.Active || !Ready || Phase != StudyPhase.Operating || Pending == null)
                return false;
            try
            {
                Settle();
                return true;
            }
            catch (Exception error)
            {
                Hud.Info("営業結果を表示できませんでした", error.Message);
                return false;
            }
        }

        /// <summary>
        /// Uses the same clone, write, then swap pattern as repairs. The result is read back from
        /// the swapped-in save only after it has been written.
        /// </summary>
        public bool BetRace(int buildingId, int horse, long stake, out RaceResult result)
        {
            result = null;
            if (Locked || StudyLoading.Active || Save == null)
            { Message = "馬券は営業前の計画中に購入できます。"; return false; }
            var recovered = StudyRules.Clone(Save);
            var reason = "";
            RaceResult choice;
            if (!RacingRules.TryBet(recovered, buildingId, horse, stake, out choice, out reason))
            { Message = reason; return false; }
            try { StudyStorage.Save(recovered, null); }
            catch (Exception error)
            { SaveError = error.Message; Message = "馬券を購入できませんでした。資金は変更していません：" + error.Message; return false; }
            Save = recovered;
            SaveError = null;
            result = RacingRules.Current(Save);
            Message = "今月の馬券を購入しました。選んだ馬を応援しましょう！";
            Hud.Refresh();
            return true;
        }

        // Rejecting an invalid choice leaves the existing policy in force.
        public bool SetServicePolicy(ServicePolicySettings settings, out string reason, int mealQuality = -1, int amenityQuality = -1)
        {
            // mealQuality or amenityQuality of -1 keeps the current value. The mode is always
            // switched to Manual. When the settings count as an unchanged legacy policy, the
            // stored policy object is kept instead of being normalized. Both rule sets must
            // validate the combined state; any failure, or a failed write, restores all five
            // fields and the tutorial.
            reason = "";
            if (Locked) { reason = "営業前に変更できます。"; return false; }
            var previousPolicy = Save.servicePolicy;
            var previousMode = Save.servicePolicyMode;
            var previousAssessment = Save.serviceAssessmentStyle;
            var oldMeal = Save.meal;
            var oldAmenities = Save.amenities;
            void Restore()
            {
                Save.servicePolicy = previousPolicy;
                Save.servicePolicyMode = previousMode;
                Save.serviceAssessmentStyle = previousAssessment;
                Save.meal = oldMeal;
                Save.amenities = oldAmenities;
            }
            var unchangedLegacy = ServicePolicyRules.IsUnchangedLegacy(Save, settings, mealQuality, amenityQuality);
            Save.serviceAssessmentStyle = SimpleServicePolicyRules.AssessmentStyle(Save);
            Save.servicePolicyMode = ServicePolicyMode.Manual;
            if (!unchangedLegacy)
                Save.servicePolicy = ServicePolicyRules.Normalize(settings);
            if (mealQuality >= 0) Save.meal = Mathf.Clamp(mealQuality, 0, 2);
            if (amenityQuality >= 0) Save.amenities = Mathf.Clamp(amenityQuality, 0, 2);
            try
            {
                ServicePolicyRules.ValidateState(Save);
                SimpleServicePolicyRules.ValidateState(Save);
            }
            catch (Exception error) { Restore(); reason = error.Message; return false; }
            var policyTutorial = Save.tutorial;
            Save.tutorial = TutorialPolicyProgress();
            if (!SaveNow())
            { Restore(); Save.tutorial = policyTutorial; reason = "保存できなかったため適用していません。"; return false; }
            Message = "営業方針を保存しました。";
            Hud.Refresh();
            return true;
        }

        /// <summary>
        /// Checks administration, tie-up changes and media availability before changing anything.
        /// Setting a campaign zeroes the simple advertising level, and both values come back on
        /// validation or write failure.
        /// </summary>
        public bool SetCampaignPlan(CampaignPlan settings, out string reason)
        {
            reason = "";
            if (Locked) { reason = "営業前に変更できます。"; return false; }
            if (!AdministrationRules.Available(Save)) { reason = AdministrationRules.Requirement(Save); return false; }
            var plan = CampaignRules.Normalize(settings, StudyRules.MonthLimit(Save));
            if (!CampaignRules.CanChangeTieUp(Save, plan, out reason) || !CampaignRules.MediaAvailable(Save, plan.media, out reason))
                return false;
            var oldCampaign = Save.campaign;
            var oldAdvertising = Save.advertising;
            Save.campaign = plan;
            Save.advertising = 0;
            try { CampaignRules.Validate(Save); }
            catch (Exception error)
            { Save.campaign = oldCampaign; Save.advertising = oldAdvertising; reason = error.Message; return false; }
            if (!SaveNow())
            { Save.campaign = oldCampaign; Save.advertising = oldAdvertising; reason = "保存できなかったため適用していません。"; return false; }
            Message = "広告・企画を保存しました。";
            Hud.Refresh();
            return true;
        }

        /// <summary>
        /// Accepts only modes from Budget to Premium in enum order. The mode is materialized into
        /// concrete settings and checked by both rule sets before writing.
        /// </summary>
        public bool SetSimpleServicePolicy(ServicePolicyMode mode, out string reason)
        {
            reason = "";
            if (Locked) { reason = "営業前に変更できます。"; return false; }
            if (mode < ServicePolicyMode.Budget || mode > ServicePolicyMode.Premium) { reason = "3つの方針から選んでください。"; return false; }
            var oldPolicy = Save.servicePolicy;
            var oldMode = Save.servicePolicyMode;
            var oldAssessment = Save.serviceAssessmentStyle;
            var oldMeal = Save.meal;
            var oldAmenities = Save.amenities;
            void Restore()
            {
                Save.servicePolicy = oldPolicy;
                Save.servicePolicyMode = oldMode;
                Save.serviceAssessmentStyle = oldAssessment;
                Save.meal = oldMeal;
                Save.amenities = oldAmenities;
            }
            try
            {
                Save.servicePolicyMode = mode;
                SimpleServicePolicyRules.Materialize(Save);
                SimpleServicePolicyRules.ValidateState(Save);
                ServicePolicyRules.ValidateState(Save);
            }
            catch (Exception error) { Restore(); reason = error.Message; return false; }
            var policyTutorial = Save.tutorial;
            Save.tutorial = TutorialPolicyProgress();
            if (!SaveNow())
            { Restore(); Save.tutorial = policyTutorial; reason = "保存できなかったため適用していません。"; return false; }
            Message = SimpleServicePolicyRules.Name(mode) + "で、料金とサービスを毎月調整します。";
            Hud.Refresh();
            return true;
        }

        /// <summary>
        /// Clears the checkpoint and HUD story state, and delays automatic story checks by 0.45 s.
        /// The HUD calls are null-conditional because Hud may not exist yet.
        /// </summary>
        void ResetStorySession()
        {
            ClearStoryCheckpoint();
            nextStoryCheck = Time.unscaledTime + 0.45f;
            Hud?.ClearBusinessSubtitle();
            Hud?.ClearConstructionReactions();
            Hud?.ResetStoryLibraryView();
        }

        public bool RefreshStoryUnlocks()
        {
            StoryRules.Normalize(Save);
            return StoryRules.Refresh(Save);
        }

        public void ConsiderIdolStory(CampaignTieUp tie)
        {
        }

        /// <summary>
        /// Stores the month's business reports in story progress. Management meetings are added
        /// only outside sandbox and survival, and only when the report's month is one less than
        /// Save.month. An idol meeting is added when a valid campaign had an idol tie-up and at
        /// least one participant. Meetings are taken in StoryRules.Ids order.
        /// </summary>
        public void RecordMonthlyReports(MonthReport report)
        {
            StoryRules.Normalize(Save);
            foreach (var businessReport in BusinessReports.Monthly(report))
                BusinessReports.Remember(Save.storyEvents, businessReport);
            if (!Save.sandbox && !SurvivalRules.Active(Save) && report.month == Save.month - 1)
            {
                var meetings = ManagementSceneRules.Available(Save, true);
                if (report.campaign?.Valid == true && report.campaign.plan != null && StoryRules.Idol(report.campaign.plan.tieUp) &&
                    report.campaign.participants > 0)
                    meetings.Add("idol-meeting");
                foreach (var id in StoryRules.Ids.Where(meetings.Contains))
                {
                    var businessReport = BusinessReports.Create(id, Save);
                    businessReport.month = report.month;
                    BusinessReports.Remember(Save.storyEvents, businessReport);
                }
            }
            ContentPacks.Settle(Save, report);
        }

        /// <summary>
        /// Picks at most one automatic scene per planning month, checking once per second, and only
        /// with no modal, subtitle, tool or active tutorial. Priority is the opening reception
        /// practice, then a management scene, then an unread content pack. Every path returns
        /// false, so Update never stops on it.
        /// </summary>
        public bool TickStoryEvents()
        {
            if (!StoryAutoplayEnabled || Save == null || Phase != StudyPhase.Planning || StudyLoading.Active || Hud.ModalOpen || Hud.BusinessSubtitleBusy || Tool != null || TutorialRules.Active(Save) || Time.unscaledTime < nextStoryCheck) return false;
            nextStoryCheck = Time.unscaledTime + 1f;
            RefreshStoryUnlocks();
            var progress = Save.storyEvents;
            if (Save.sandbox || SurvivalRules.Active(Save) || progress.autoShownMonth == Save.month) return false;
            var candidate = progress.openingPending ? "reception-practice" : null;
            if (candidate == null) candidate = ManagementSceneRules.AutoCandidate(Save, new System.Collections.Generic.HashSet<string>());
            if (candidate == null) candidate = ContentPacks.NextUnread(Save)?.id;
            if (candidate != null && (StoryRules.Ids.Contains(candidate) || ContentPacks.Recorded(Save, candidate) != null)) PlayStoryEvent(candidate, false, true);
            return false;
        }
        /// <summary>
        /// Shows a scene. A recorded content-pack entry is marked seen, and an automatic showing
        /// records the month. A built-in scene must be unlocked unless previewed. Non-preview
        /// changes are written first, and story progress is restored from a JSON snapshot if the
        /// write fails. A preview persists nothing.
        /// </summary>
        public bool PlayStoryEvent(string id, bool preview = false, bool automatic = false)
        {
            if (Save == null || Phase == StudyPhase.Title || StudyLoading.Active) return false;
            StoryRules.Normalize(Save);
            var recorded = ContentPacks.Recorded(Save, id);
            if (recorded != null)
            {
                if (!preview)
                {
                    var oldSeen = recorded.seen;
                    var oldAutomaticMonth = Save.storyEvents.autoShownMonth;
                    recorded.seen = true;
                    if (automatic) Save.storyEvents.autoShownMonth = Save.month;
                    if (!SaveNow()) { recorded.seen = oldSeen; Save.storyEvents.autoShownMonth = oldAutomaticMonth; return false; }
                }
                Hud.ShowBusinessSubtitle(recorded.Report());
                return true;
            }
            var report = BusinessReports.Create(id, Save);
            if (report == null) return false;
            if (!preview && !Save.storyEvents.unlocked.Contains(id)) return false;
            if (!preview)
            {
                var oldProgress = JsonUtility.ToJson(Save.storyEvents);
                StoryRules.Complete(Save.storyEvents, id);
                BusinessReports.Remember(Save.storyEvents, report);
                if (automatic) Save.storyEvents.autoShownMonth = Save.month;
                if (!SaveNow())
                {
                    Save.storyEvents = JsonUtility.FromJson<StoryEventProgress>(oldProgress);
                    return false;
                }
            }
            Hud.ShowBusinessSubtitle(report);
            return true;
        }

        /// <summary>
        /// Quick advance needs the results phase, months remaining, no ending or demo limit, and
        /// the 0.4 s spacing to have passed.
        /// </summary>
        public bool CanAdvanceQuickMonth { get { return !StudyDemo.Complete(Save) && Phase == StudyPhase.Results && !SurvivalRules.Ended(Save) && Save.month < StudyRules.MonthLimit(Save) && Time.unscaledTime >= quickMonthReadyAt; } }
        /// <summary>
        /// Starts the month and settles it at once, skipping the operating scene.
        /// </summary>
        public bool RequestOperateToResults()
        {
            if (StudyLoading.Active || !Ready || Locked || !RequestStartMonth()) return false;
            return RequestSettle();
        }
        public bool NextMonthToResults()
        {
            if (!CanAdvanceQuickMonth) return false;
            // The spacing is set before advancing, so even a failed advance blocks the next one
            // for 0.4 s.
            quickMonthReadyAt = Time.unscaledTime + 0.4f;
            NextMonth();
            return RequestOperateToResults();
        }
        /// <summary>
        /// TownLoan.Unavailable must return an empty string. The amount must be positive, within
        /// the limit derived from forecast sales, and must not push cash past long.MaxValue.
        /// Borrowed amount, balance and principal are all set to this amount. A failed write undoes
        /// all of it, and a successful loan clears undo history.
        /// </summary>
        internal bool Borrow(long amount)
        {
            if (Locked || amount <= 0 || TownLoan.Unavailable(Save) != "") return false;
            var limit = TownLoan.Limit(StudyRules.Forecast(Save).Sales);
            if (amount > limit || Save.cash > long.MaxValue - amount) return false;
            Save.cash += amount;
            Save.monthBorrowed = Save.loanBalance = Save.loanPrincipal = amount;
            if (!SaveNow()) { Save.cash -= amount; Save.monthBorrowed = Save.loanBalance = Save.loanPrincipal = 0L; return false; }
            ClearConstructionUndo();
            Message = StudyRules.Money(amount) + "を借り入れました。今月末から自動返済します。";
            return true;
        }
        /// <summary>
        /// Checks a move or turn for an existing building. Distance is measured from where the
        /// building stood at the start of the month, marked by moveMonth equal to month + 1. From
        /// origin (5,5), (6,6) is 2 steps and allowed, while (7,6) is 3 and refused. turn bit 0
        /// means rotated and bit 1 reversed. An unconnected result is still allowed; reason then
        /// carries a warning.
        /// </summary>
        internal bool CanRelocate(Building b, int x, int z, int turn, out string reason)
        {
            reason = "営業前に建物を選んでください。";
            if (Locked || b == null || !Save.buildings.Contains(b)) return false;
            if (!StudyRules.CanChangeSite(Save, b, out reason)) return false;
            var origin = b.moveMonth == Save.month + 1 ? new Vector2Int(b.moveOriginX, b.moveOriginZ) : new Vector2Int(b.x, b.z);
            if (Math.Abs(x - origin.x) + Math.Abs(z - origin.y) > 2)
            { reason = "今月の元の位置から2マス以内を選んでください。"; return false; }
            if (x == b.x && z == b.z && turn == b.QuarterTurns) { reason = "移動先か向きを選んでください。"; return false; }
            var copy = Save.ConstructionPreviewCopy();
            copy.buildings.Remove(b);
            var proposed = new Building { id = b.id, kind = b.kind, x = x, z = z, floor = b.floor, rotated = (turn & 1) != 0, reversed = (turn & 2) != 0, ropewayPartner = b.ropewayPartner };
            if (!FloorRules.CanBuild(copy, proposed, out reason) || !MoreGuestFacilities.CanSite(copy, proposed, out reason))
                return false;
            if (proposed.kind == BuildingKind.MotorRoad
                && StudyRules.At(copy, x, z, 0) != null) { reason = "移設先は空き区画を選んでください。"; return false; }
            copy.buildings.Add(proposed);
            // After the move, every building on a higher floor than the moved one must still be
            // supported.
            if (copy.buildings.Any(upper => upper.floor > b.floor && !FloorRules.Supported(copy, upper, null)))
            { reason = "上階を支える位置を選んでください。"; return false; }
            reason = FloorRules.Walkable(b.kind) || StudyRules.Connected(copy).Any(v => v.id == b.id) ? "移設できます。" : "移設後は未接続になります。";
            return true;
        }
        /// <summary>
        /// The origin is recorded only on the first move of the month, so later moves stay within 2
        /// of it. The building is changed in place; if the write fails, the snapshot restore
        /// replaces the whole list.
        /// </summary>
        internal bool Relocate(Building b, int x, int z, int turn)
        {
            string reason;
            if (!CanRelocate(b, x, z, turn, out reason)) { Message = reason; return false; }
            var before = ConstructionBefore(StudyRules.Def(b.kind).name + "の移設");
            if (b.moveMonth != Save.month + 1)
            { b.moveMonth = Save.month + 1; b.moveOriginX = b.x; b.moveOriginZ = b.z; }
            b.x = x; b.z = z; b.rotated = (turn & 1) != 0; b.reversed = (turn & 2) != 0;
            if (!SaveConstruction(before)) return false;
            World.Rebuild();
            Message = "配置を変更しました。";
            return true;
        }

        public bool RequestNewSurvival(int? seed = null)
        {
            if (StudyLoading.Active || !Ready) return false;
            if (!SurvivalUnlock.Available()) { Message = "難易度「荒波」で、3年目の最終品評会に優勝すると解放"; return false; }
            var previous = CaptureTransition();
            return StudyLoading.Run("サバイバル大会を準備しています", () => NewSurvivalRoutine(seed), e => TransitionFailed(previous, "大会を開始できませんでした", e), true);
        }
        /// <summary>
        /// Archives the current town and replaces it with a new survival save, then writes and
        /// autosaves it. Failures go through TransitionFailed.
        /// </summary>
        IEnumerator NewSurvivalRoutine(int? seed)
        {
            yield return null;
            ArchiveBeforeSwitch();
            SetTransitionSave(SurvivalRules.New(seed), true);
            yield return World.RebuildRoutine(StudyLoading.Report);
            Hud.CloseModal();
            Hud.Refresh();
            StudyStorage.Save(Save, null);
            AutoSave("サバイバル開幕");
            Message = "100軒で競争。最初の3か月は脱落なし。成績ボタンで大会を確認できます。";
        }

        public TutorialPlacementGuide TutorialGuide { get; private set; }

        /// <summary>
        /// Stores a tutorial state and writes it. A failure restores the old state and backs off 2
        /// s, while success lets TickTutorial check again next frame.
        /// </summary>
        bool SaveTutorial(TutorialProgress next, string message = null)
        {
            if (Save == null)
                return false;
            var previous = Save.tutorial;
            Save.tutorial = next;
            if (!SaveNow())
            {
                Save.tutorial = previous;
                tutorialNextCheck = Time.unscaledTime + 2f;
                Hud?.Refresh();
                return false;
            }
            tutorialNextCheck = 0f;
            if (message != null)
                Message = message;
            TutorialGuide?.RefreshPlan();
            Hud?.Refresh();
            return true;
        }

        /// <summary>
        /// Every 0.2 s it asks TutorialRules.Observe for the current state and writes only when a
        /// different instance comes back.
        /// </summary>
        public void TickTutorial()
        {
            if (!Ready || StudyLoading.Active || StudyPrologue.Active || Phase == StudyPhase.Title || !TutorialRules.Active(Save) || Time.unscaledTime < tutorialNextCheck)
                return;
            tutorialNextCheck = Time.unscaledTime + 0.2f;
            var observed = TutorialRules.Observe(Save, Phase);
            if (!ReferenceEquals(observed, Save.tutorial))
                SaveTutorial(observed);
        }

        /// <summary>
        /// A save that already has schema-1 tutorial progress resumes it instead of starting over.
        /// </summary>
        public bool StartTutorial()
        {
            if (StudyDemo.Complete(Save) || !Ready || StudyLoading.Active || StudyPrologue.Active || Phase != StudyPhase.Planning || Save.month >= StudyRules.MonthLimit(Save))
                return false;
            if (Save.tutorial?.schema == 1)
                return ResumeTutorial();
            return SaveTutorial(TutorialRules.New(Save), "最初の1か月を一緒に進めましょう。");
        }

        /// <summary>
        /// Moves from the goal page to the room-building step and shows the guide's site.
        /// </summary>
        public bool ContinueTutorial()
        {
            if (!Ready || StudyLoading.Active || !TutorialRules.Active(Save) || Save.tutorial.step != TutorialStep.Goal || Phase != StudyPhase.Planning)
                return false;
            var next = TutorialRules.Copy(Save.tutorial);
            next.step = TutorialStep.BuildRoom;
            if (!SaveTutorial(next))
                return false;
            TutorialGuide?.RefreshPlan();
            TutorialGuide?.ShowSite();
            return true;
        }

        /// <summary>
        /// Pages through the review; reviewPage goes 0, 1, 2 and stops there.
        /// </summary>
        public bool NextTutorialReview()
        {
            if (!Ready || StudyLoading.Active || StudyPrologue.Active || !TutorialRules.Active(Save) || TutorialRules.Result(Save) == null ||
                (Phase != StudyPhase.Results && Phase != StudyPhase.Planning) || Save.tutorial.reviewPage >= 2)
                return false;
            var next = TutorialRules.Copy(Save.tutorial);
            next.reviewPage++;
            return SaveTutorial(next);
        }

        public bool SkipTutorial()
        {
            if (!Ready || StudyLoading.Active || !TutorialRules.Active(Save))
                return false;
            var next = TutorialRules.Copy(Save.tutorial);
            next.active = false;
            return SaveTutorial(next, "案内を閉じました。メニューの遊び方から再開できます。");
        }

        /// <summary>
        /// Observes on a policy copy of the save, so the live tutorial changes only if SaveTutorial
        /// succeeds.
        /// </summary>
        public bool ResumeTutorial()
        {
            if (StudyDemo.Complete(Save) || !Ready || StudyLoading.Active || StudyPrologue.Active || Phase == StudyPhase.Title || Save.tutorial?.schema != 1 || Save.tutorial.completed)
                return false;
            var resumed = TutorialRules.Copy(Save.tutorial);
            resumed.active = true;
            var observationSave = Save.ServicePolicyCopy();
            observationSave.tutorial = resumed;
            resumed = TutorialRules.Observe(observationSave, Phase);
            return SaveTutorial(resumed, "開業ガイドを再開しました。");
        }

        /// <summary>
        /// During a review step that has a result, this returns a copy flagged reviewAdjusted;
        /// otherwise it returns the current instance unchanged.
        /// </summary>
        internal TutorialProgress TutorialPolicyProgress()
        {
            if (!TutorialRules.Active(Save) || Save.tutorial.step != TutorialStep.Review || TutorialRules.Result(Save) == null)
                return Save.tutorial;
            var adjusted = TutorialRules.Copy(Save.tutorial);
            adjusted.reviewAdjusted = true;
            return adjusted;
        }

        /// <summary>
        /// Returns from results to planning without NextMonth and without writing, so the player
        /// can improve before continuing.
        /// </summary>
        public bool PrepareTutorialImprovement()
        {
            if (!Ready || StudyLoading.Active || StudyPrologue.Active || !TutorialRules.Active(Save) || TutorialRules.Result(Save) == null ||
                ((Phase != StudyPhase.Results && Phase != StudyPhase.Planning) || SurvivalRules.Ended(Save)))
                return false;
            Phase = StudyPhase.Planning;
            Pending = null;
            Tool = null;
            Selected = -1;
            World.ClearActors();
            World.HideConstructionPreview();
            Hud.CloseModal();
            Hud.Refresh();
            return true;
        }

        /// <summary>
        /// In the results phase this goes through NextMonth, which finishes the tutorial, and
        /// reports whether completion was saved.
        /// </summary>
        public bool FinishTutorial()
        {
            if (!Ready || StudyLoading.Active || !TutorialRules.Active(Save) || TutorialRules.Result(Save) == null)
                return false;
            if (Phase == StudyPhase.Results)
            {
                NextMonth();
                return Save.tutorial.completed;
            }
            if (Phase != StudyPhase.Planning)
                return false;
            var completed = TutorialRules.Copy(Save.tutorial);
            completed.step = TutorialStep.Done;
            completed.active = false;
            completed.completed = true;
            if (!SaveTutorial(completed, "開業ガイドはここまで。月末の結果を手掛かりに、宿と街を育てていきましょう。"))
                return false;
            Hud.CloseModal();
            Hud.Refresh();
            return true;
        }

        /// <summary>
        /// Marks the tutorial done as NextMonth begins. A failed write is not reported here.
        /// </summary>
        void FinishTutorialOnNextMonth()
        {
            if (!TutorialRules.Active(Save) || TutorialRules.Result(Save) == null)
                return;
            var completed = TutorialRules.Copy(Save.tutorial);
            completed.step = TutorialStep.Done;
            completed.active = false;
            completed.completed = true;
            SaveTutorial(completed);
        }
    }
}
