/*
 * Drives the built game through one scripted player scenario, chosen by command-line flag, and
 * appends a PASS or FAIL line per assertion to demo-flow.txt in the output folder. Run flattens
 * nested IEnumerator routines on its own stack. That lets scenarios yield helpers such as Wait,
 * Shot, the pointer injectors and shared story checks, while Unity only receives leaf yield
 * values. Check both logs and throws, so the first failed assertion, timeout or other exception
 * stops the run, and Run then writes FAIL; a finished run writes COMPLETE. Each top-level scenario
 * first asserts StudyStorage.IsIsolated, then changes game.Save, save files and PlayerPrefs,
 * restoring some of them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using TMPro;
using UnityEngine.UI;

namespace DralaRo
{
    // Player-facing checks that run inside the built game and log to demo-flow.txt.
    public static class StudyDemoPlayerChecks
    {
        /// <summary>
        /// Coroutine entry point: the caller starts it and supplies the output folder and an error
        /// sink. C# forbids yield return inside a try block that has a catch, so here each MoveNext
        /// sits inside try/catch and the yields happen outside it. This is how an exception thrown
        /// in any nested routine is caught and reported through error.
        /// </summary>
        public static IEnumerator Run(StudyGame game, string output, Action<string> error)
        {
            // Holds the chain of active routines with the innermost on top; only the selected
            // scenario is pushed at the start.
            var stack = new Stack<IEnumerator>();
            // Flags are tested in this order and the first one present wins, so passing two flags
            // runs only the earlier one. With none of them, the full Test scenario runs. The
            // chosen routine's body does not start until the first MoveNext.
            stack.Push(Environment.GetCommandLineArgs().Contains("--ending-dialogue-check")
                ? EndingDialogueCheck(game, output)
                : Environment.GetCommandLineArgs().Contains("--factory-reset-check")
                ? FactoryResetCheck(game, output)
                : Environment.GetCommandLineArgs().Contains("--save-photo-check")
                ? SavePhotoCheck(game, output)
                : Environment.GetCommandLineArgs().Contains("--menu-editions-check")
                ? MenuEditionCheck(game, output)
                : Environment.GetCommandLineArgs().Contains("--construction-reaction-check")
                ? ConstructionReactionCheck(game, output)
                : Test(game, output));
            // Set only by the catch below; it decides whether the trailing status line reads FAIL
            // or COMPLETE.
            bool failed = false;
            while (stack.Count > 0)
            {
                object current = null;
                bool advanced = false;
                try
                {
                    // Always advances the routine on top of the stack. A parent resumes only after
                    // its child is popped, so it continues right after the statement that yielded
                    // the child.
                    advanced = stack.Peek().MoveNext();
                    if (advanced) current = stack.Peek().Current;
                }
                catch (Exception ex) { error("Demo flow: " + ex); failed = true; break; }
                // An exhausted routine is dropped and the loop resumes its parent in the same
                // frame, without yielding to Unity.
                if (!advanced) { stack.Pop(); continue; }
                // A yielded IEnumerator becomes the new top and runs on the next pass of the loop,
                // still in this frame. Anything else, such as null, WaitForEndOfFrame or
                // WaitForSecondsRealtime, is passed to Unity, which suspends this coroutine
                // accordingly.
                if (current is IEnumerator nested) stack.Push(nested);
                else yield return current;
            }
            // After a break, the stack may still hold unfinished routines; they are never resumed.
            // The status line lands after every PASS/FAIL line written by Check.
            File.AppendAllText(Path.Combine(output, "demo-flow.txt"), failed ? "FAIL\n" : "COMPLETE\n");
        }

        /// <summary>
        /// The assertion used throughout. It appends "PASS text" or "FAIL text" and, on failure,
        /// throws with the same text, which unwinds through MoveNext into Run's catch. Calls from
        /// ordinary local functions, such as Place in the construction check, fail the run the same
        /// way because they execute inside the caller's MoveNext.
        /// </summary>
        static void Check(bool ok, string text, string output)
        {
            File.AppendAllText(Path.Combine(output, "demo-flow.txt"), (ok ? "PASS " : "FAIL ") + text + "\n");
            if (!ok) throw new Exception(text);
        }

        /// <summary>
        /// Polls ready once per frame with a 60-second budget measured by realtimeSinceStartup, so
        /// a zero timeScale does not stretch it. ready is evaluated before the first yield, so a
        /// condition that is already true finishes in the same frame. Exceeding the budget throws
        /// "Operation timed out", which Run reports as a failure.
        /// </summary>
        static IEnumerator Wait(Func<bool> ready)
        {
            float end = Time.realtimeSinceStartup + 60f;
            while (!ready())
            {
                if (Time.realtimeSinceStartup > end) throw new Exception("Operation timed out");
                yield return null;
            }
        }

        static IEnumerator Shot(string output, string name)
        {
            // One frame lets UI changes from earlier in this frame lay out. WaitForEndOfFrame then
            // waits until rendering has finished, which CaptureScreenshotAsTexture requires.
            yield return null;
            yield return new WaitForEndOfFrame();
            Texture2D shot = ScreenCapture.CaptureScreenshotAsTexture();
            // An existing file with the same name is overwritten. The temporary texture is
            // destroyed right after encoding, so repeated shots do not pile up.
            File.WriteAllBytes(Path.Combine(output, name + ".png"), shot.EncodeToPNG());
            UnityEngine.Object.Destroy(shot);
        }

        /// <summary>
        /// Counts report portraits actually showing a face: named ReportPortrait, enabled, holding
        /// a texture and not a raycast target, so they cannot swallow clicks.
        /// GetComponentsInChildren without includeInactive skips inactive objects, so hidden
        /// portraits never count.
        /// </summary>
        static int VisibleSpeakers(StudyGame game)
        {
            return game.Hud.Canvas.GetComponentsInChildren<RawImage>()
                .Count(i => i.name == "ReportPortrait" && i.enabled && i.texture != null && !i.raycastTarget);
        }

        /// <summary>
        /// Returns the texture name of the one enabled StandingPortrait, or null when none is
        /// enabled or it has no texture. SingleOrDefault throws if two are enabled at once, which
        /// fails the run.
        /// </summary>
        static string Standing(StudyGame game)
        {
            return game.Hud.Canvas.GetComponentsInChildren<RawImage>()
                .SingleOrDefault(t => t.name == "StandingPortrait" && t.enabled)?.texture?.name;
        }

        /// <summary>
        /// Verifies that the full-figure illustration fits the current resolution. Canvases are
        /// forced to update first, so rect sizes reflect a layout or resolution that just changed.
        /// The local Point maps a normalized position inside the figure rect to world space. The
        /// checks compare those points with Screen.width and Screen.height, so they treat canvas
        /// world units as screen pixels.
        /// </summary>
        static void CheckReunionLayout(StudyGame game, string output)
        {
            Canvas.ForceUpdateCanvases();
            RawImage opening = game.Hud.Canvas.GetComponentsInChildren<RawImage>().Single(t => t.name == "StandingPortrait");
            RectTransform band = game.Hud.Canvas.GetComponentInChildren<DialogueInkWash>().rectTransform;
            RectTransform figure = opening.rectTransform;
            Vector3 Point(float x, float y) => figure.TransformPoint(Rect.NormalizedToPoint(figure.rect, new Vector2(x, y)));
            Vector3 hand = Point(.36f, .295f);
            // World y of the ink-wash band's top edge, which the point named hand must stay above.
            float bandTop = band.TransformPoint(band.rect.max).y;
            Check(opening.enabled && opening.texture?.name == "NatsukiStandingSmile" &&
                !opening.raycastTarget && VisibleSpeakers(game) == 0,
                "reunion uses only the original standing illustration", output);
            // The hand point must sit more than 6 px above the band and in the right half of the
            // screen. The top-centre of the figure must be below the top edge, and the point at x
            // .79 left of the right edge. With bandTop at 300, for example, hand.y must exceed
            // 306; the message reports the rounded gap, such as 42px for 342.
            Check(hand.y > bandTop + 6f && Point(.5f, .99f).y < Screen.height && hand.x > Screen.width * .5f &&
                Point(.79f, .47f).x < Screen.width,
                "lower hand clears dialogue on right; head and sleeve fit " + Screen.width + "x" + Screen.height +
                " (hand clearance " + Mathf.RoundToInt(hand.y - bandTop) + "px)", output);
            TextMeshProUGUI line = game.Hud.Canvas.GetComponentsInChildren<TextMeshProUGUI>().Single(t => t.name == "DialogueLine");
            line.ForceMeshUpdate();
            RectTransform viewport = line.GetComponentInParent<ScrollRect>().viewport;
            // Takes the last visible character among the first characterCount entries, since the
            // characterInfo array can be longer than the text. Its bottom-left corner goes from
            // the text's local space to world and then into the viewport's local space, where it
            // can be compared with viewport.rect.yMin. Last throws if no character is visible.
            TMP_CharacterInfo last = line.textInfo.characterInfo.Take(line.textInfo.characterCount).Last(c => c.isVisible);
            Check(viewport.InverseTransformPoint(line.transform.TransformPoint(last.bottomLeft)).y >= viewport.rect.yMin,
                "last line fully visible in dialogue viewport", output);
            // 7/120 is about 0.058 of the figure height. The point there must have y below 0,
            // which puts it past the bottom edge of the screen.
            Check(Point(.5f, 7f / 120f).y < 0f, "curved clothing cut is below the viewport " + Screen.width + "x" + Screen.height, output);
            // Width over height must be within .002 of 2/3. A 400 x 600 rect gives 0.6667 and
            // passes; 410 x 600 gives 0.6833 and fails.
            Check(Mathf.Abs(figure.rect.width / figure.rect.height - 2f / 3f) < .002f,
                "standing illustration retains aspect ratio", output);
        }

        // Injects a real pointer event rather than invoking the component directly.
        static IEnumerator RightClickPage()
        {
            // Presses and releases the right button through a temporary mouse device. The current
            // mouse is remembered so it can be made current again afterwards.
            var previous = Mouse.current;
            // Enabled pointers are disabled for the duration so their unchanging state cannot
            // overwrite the injected device; the array records exactly which ones to re-enable.
            var others = InputSystem.devices.Where(d => d is Pointer && d.enabled).ToArray();
            foreach (var device in others) InputSystem.DisableDevice(device);
            // A layout extending Mouse with runInBackground enabled keeps the device processing
            // events when the window lacks focus.
            InputSystem.RegisterLayout(
                "{\"name\":\"StoryCheckMouse\",\"extend\":\"Mouse\",\"runInBackground\":\"enabled\"}");
            var mouse = (Mouse)InputSystem.AddDevice("StoryCheckMouse");
            try
            {
                mouse.MakeCurrent();
                // A neutral state first, followed by a frame, so the later press registers as a
                // change from released to pressed.
                InputSystem.QueueStateEvent(mouse, new MouseState(), -1);
                yield return null;
                // MouseButton.Right is 1, so the bitmask is 1 << 1 = 2; the position (25, 200) is
                // in screen pixels.
                InputSystem.QueueStateEvent(mouse, new MouseState
                {
                    buttons = (ushort)(1 << (int)MouseButton.Right), position = new Vector2(25, 200)
                }, -1);
                // The button stays held for .45 s of real time, unaffected by timeScale, before
                // the release is queued.
                yield return new WaitForSecondsRealtime(.45f);
                InputSystem.QueueStateEvent(mouse, new MouseState(), -1);
                yield return null;
            }
            finally
            {
                // Runs when the routine completes. The temporary device and layout are removed,
                // devices still present are re-enabled, and the previous mouse becomes current
                // again only if it still exists.
                InputSystem.RemoveDevice(mouse);
                InputSystem.RemoveLayout("StoryCheckMouse");
                foreach (var device in others) if (device.added) InputSystem.EnableDevice(device);
                if (previous != null && previous.added) previous.MakeCurrent();
            }
        }

        // The injected device must win over the window's stationary hardware mouse.
        static IEnumerator ClickTownCell(StudyGame game, Vector2Int cell, string output)
        {
            // Hovers a town cell with an injected mouse until the construction preview lights up,
            // asserts that, then clicks the left button once. Unlike RightClickPage, the device is
            // made current before the try block and again before every queued state.
            var previous = Mouse.current;
            var others = InputSystem.devices.Where(device => device is Pointer && device.enabled).ToArray();
            foreach (var device in others) InputSystem.DisableDevice(device);
            InputSystem.RegisterLayout(
                "{\"name\":\"GuidePlayerMouse\",\"extend\":\"Mouse\",\"runInBackground\":\"enabled\"}");
            var mouse = (Mouse)InputSystem.AddDevice("GuidePlayerMouse");
            mouse.MakeCurrent();
            try
            {
                // On the ground floor the height is the terrain height at the cell. Upper floors
                // use a flat 0.13 plus floor times StudyRules.FloorHeight, so floor 2 gives 0.13 +
                // 2 × FloorHeight. The point is then projected to screen pixels with the world
                // camera.
                Vector3 point = StudyWorld.Position(cell.x, cell.y);
                point.y = game.World.CurrentFloor == 0
                    ? game.World.Landscape.Height(point.x, point.z) : 0.13f + game.World.CurrentFloor * StudyRules.FloorHeight;
                Vector2 screen = (Vector2)game.World.Camera.WorldToScreenPoint(point);
                void SetMouse(ushort buttons)
                {
                    mouse.MakeCurrent();
                    InputSystem.QueueStateEvent(mouse, new MouseState { position = screen, buttons = buttons });
                }
                // Re-queues the hover position every frame for up to 5 s of unscaled time. The
                // do-while sends at least one state before testing the preview.
                float stop = Time.unscaledTime + 5f;
                do
                {
                    SetMouse(0);
                    yield return null;
                } while (!game.World.ConstructionPreviewVisible && Time.unscaledTime < stop);
                bool lit = game.World.ConstructionPreviewVisible;
                // The failure text gathers diagnostics: where the pointer landed versus where it
                // was sent, the selected tool, whether the device is current and enabled, and
                // whether the pointer is over UI.
                Check(lit, "world pointer reaches lit construction site (pointer " +
                    mouse.position.ReadValue() + ", expected " + screen + ", tool " +
                    game.Tool + ", current " + (mouse == Mouse.current) + ", enabled " + mouse.enabled +
                    ", over UI " + EventSystem.current.IsPointerOverGameObject() + ")", output);
                // Button bit 1 is the left button. It is pressed for one frame and released on the
                // next, giving one complete click.
                SetMouse(1);
                yield return null;
                SetMouse(0);
                yield return null;
            }
            finally
            {
                InputSystem.RemoveDevice(mouse);
                InputSystem.RemoveLayout("GuidePlayerMouse");
                foreach (var device in others) if (device.added) InputSystem.EnableDevice(device);
                if (previous != null && previous.added) previous.MakeCurrent();
            }
        }

        /// <summary>
        /// Tests the one-off dialogue shown the first time each facility kind is built. Covered
        /// cases: silence for the starter layout and for rejected placements, reactions in order,
        /// one history entry per kind across undo and rebuild, and history surviving a reload
        /// without replaying lines.
        /// </summary>
        static IEnumerator ConstructionReactionCheck(StudyGame game, string output)
        {
            // Places kind on the first legal plot found by scanning rows z, then columns x, from
            // StudyRules.MinZ/MinX across Height and Width with the current rotation. nextBuilding
            // must grow, proving Pick committed a building. A grid with no legal plot throws.
            void Place(BuildingKind kind)
            {
                game.Choose(kind);
                for (int z = StudyRules.MinZ; z < StudyRules.MinZ + StudyRules.Height; z++)
                {
                    for (int x = StudyRules.MinX; x < StudyRules.MinX + StudyRules.Width; x++)
                    {
                        if (StudyRules.CanPlace(game.Save, kind, x, z, game.Rotated, out string reason))
                        {
                            int next = game.Save.nextBuilding;
                            game.Pick(x, z);
                            Check(game.Save.nextBuilding > next, "committed placement " + kind, output);
                            return;
                        }
                    }
                }
                throw new Exception("Missing legal test plot: " + kind);
            }
            // Kinds with a linear plan, plus WideCorridor, count as linear.
            bool Linear(BuildingKind kind) => LinearConstructionPlan.Supports(kind) || kind == BuildingKind.WideCorridor;

            Check(StudyStorage.IsIsolated, "isolated player; demo=" + StudyDemo.Enabled, output);
            game.StoryAutoplayEnabled = false;
            Check(game.RequestNewDifficulty(EconomyDifficulty.Relaxed, 604461949, false, true), "new town", output);
            // Loading must finish and the planning phase begin before the HUD is touched.
            yield return Wait(() => !StudyLoading.Active && game.Phase == StudyPhase.Planning);
            game.Hud.CloseModal();
            // Holds the live history list of the current save. It is read again after undo and
            // rebuild, and after LoadGame it serves as the pre-reload history to compare against.
            var spoken = game.Save.firstConstructionKinds;
            Check(spoken.Count == 0, "starter layout is silent", output);
            // A clone with the history flag cleared and the list nulled imitates a town saved
            // without reaction history. Validate must then rebuild the list from buildings already
            // present, so Room is included and Laundry, not built yet, is not.
            StudySave oldTown = StudyRules.Clone(game.Save);
            oldTown.hasConstructionReactionHistory = false;
            oldTown.firstConstructionKinds = null;
            StudyRules.Validate(oldTown);
            Check(oldTown.firstConstructionKinds.Contains(BuildingKind.Room) &&
                !oldTown.firstConstructionKinds.Contains(BuildingKind.Laundry),
                "old town recognizes existing facilities only", output);
            // The != compares two booleans, so it acts as an exclusive or: a non-linear kind must
            // have a reaction entry and a linear kind must not. A non-linear kind with dialogue
            // gives true != false and passes; a linear kind with dialogue gives true != true and
            // fails.
            Check(ConstructionCatalogue.OfferedDefinitions.All(d => ConstructionReactions.ByKind.ContainsKey(d.kind) !=
                Linear(d.kind)),
                "every offered non-linear facility has dialogue", output);
            BuildingKind first = BuildingKind.TeaHouse;
            game.Choose(first);
            // Picking cell (5, 4) with this tool must commit nothing, and the history list stays
            // empty.
            game.Pick(5, 4);
            Check(spoken.Count == 0, "rejected placement stays silent", output);
            Place(first);
            Canvas canvas = game.Hud.Canvas;
            // Looked up afresh on every call, because the reaction card can be created, replaced
            // or removed between frames.
            TextMeshProUGUI reactionSpeaker() => canvas.GetComponentsInChildren<TextMeshProUGUI>()
                .FirstOrDefault(t => t.name == "ReactionSpeaker");
            yield return Wait(() => reactionSpeaker() != null && reactionSpeaker().text.StartsWith("琴音"));
            Transform card = reactionSpeaker().transform.parent;
            var group = card.GetComponent<CanvasGroup>();
            var line = card.Find("ReactionLine").GetComponent<TextMeshProUGUI>();
            line.ForceMeshUpdate();
            // The card must fit its line without overflow, and its CanvasGroup must neither block
            // raycasts nor take input, so the portrait never gets in the way of building.
            Check(!line.isTextOverflowing && !group.blocksRaycasts && !group.interactable && card.GetComponentInChildren<RawImage>().texture != null,
                "readable first line and nonblocking portrait", output);
            yield return Shot(output, "construction-kotone");
            Place(BuildingKind.Laundry);
            // The waits run in order: the first kind's label must be seen, then the laundry label.
            // This shows the two reactions appear one after the other.
            yield return Wait(() => reactionSpeaker() != null && reactionSpeaker().text == "夏希\u3000／\u3000甘味処");
            yield return Wait(() => reactionSpeaker() != null && reactionSpeaker().text == "夏希\u3000／\u3000洗濯室");
            yield return Shot(output, "construction-natsuki");
            // UndoConstruction removes the newest building, here the laundry. Rebuilding it must
            // not add a second laundry entry to the history.
            Check(game.UndoConstruction(), "undo newest building", output);
            Place(BuildingKind.Laundry);
            Check(spoken.Count(k => k == BuildingKind.Laundry) == 1, "undo and rebuild keep one first", output);
            // LoadGame replaces game.Save from storage. The reaction card must be gone, and the
            // reloaded history must equal the list captured before.
            game.LoadGame();
            yield return Wait(() => !StudyLoading.Active && game.Phase == StudyPhase.Planning);
            Check(reactionSpeaker() == null && game.Save.firstConstructionKinds.SequenceEqual(spoken),
                "saved history restored; old lines cleared", output);
            // The first kind is already in the restored history, so after one frame no reaction
            // card may exist.
            Place(first);
            yield return null;
            Check(reactionSpeaker() == null, "second copy after reload stays silent", output);
            game.Title();
        }

        // The public start is difficulty first; its optional tutorial follows the opening story.
        static IEnumerator GuidedOpening(StudyGame game, string output)
        {
            // Walks the optional tutorial from its welcome page to the end of the first guided
            // month, pressing controls only through raycast-checked pointer clicks. Control
            // returns null when a button is absent; Label uses Single and throws if the label is
            // missing or duplicated.
            Button Control(string id) => game.Hud.Canvas.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == id);
            TextMeshProUGUI Label(string id) => game.Hud.Canvas.GetComponentsInChildren<TextMeshProUGUI>().Single(t => t.name == id);
            // Simulates a real click. After a frame and a forced layout update, it raycasts at the
            // button's centre and requires the topmost hit to belong to that button, proving
            // nothing covers it; then it sends pointerClick up from the hit object. With no hits,
            // the Check throws before hits[0] is read. The null camera suits a screen-space
            // overlay canvas.
            IEnumerator Press(string id)
            {
                yield return null;
                Canvas.ForceUpdateCanvases();
                Button button = Control(id);
                Check(button != null && button.IsInteractable(), "guide control " + id, output);
                EventSystem events = EventSystem.current;
                var rect = (RectTransform)button.transform;
                var pointer = new PointerEventData(events)
                {
                    position = RectTransformUtility.WorldToScreenPoint(null, rect.TransformPoint(rect.rect.center))
                };
                var hits = new List<RaycastResult>();
                events.RaycastAll(pointer, hits);
                Check(hits.Count > 0 && hits[0].gameObject.GetComponentInParent<Button>() == button,
                    "guide click reaches " + id + " (hit " + (hits.Count > 0 ? hits[0].gameObject.name : "none") + ")", output);
                ExecuteEvents.ExecuteHierarchy(hits[0].gameObject, pointer, ExecuteEvents.pointerClickHandler);
                yield return null;
            }
            // The reverse of Press: a raycast at the named control's centre must hit TutorialShade
            // first, so the shade covers that control and blocks clicks on it.
            void AssertSpotlightMapping(string id)
            {
                EventSystem events = EventSystem.current;
                var rect = (RectTransform)Control(id).transform;
                var pointer = new PointerEventData(events)
                {
                    position = RectTransformUtility.WorldToScreenPoint(null, rect.TransformPoint(rect.rect.center))
                };
                var hits = new List<RaycastResult>();
                events.RaycastAll(pointer, hits);
                Check(hits.Count > 0 && hits[0].gameObject.name == "TutorialShade",
                    "shade intercepts " + id + " (hit " + (hits.Count > 0 ? hits[0].gameObject.name : "none") + ")", output);
            }

            yield return Wait(() => Control("TutorialAction") != null);
            Check(Label("TutorialStep").text.Contains("夏希") && VisibleSpeakers(game) > 0,
                "Natsuki guides opening", output);
            yield return Shot(output, "tutorial-welcome");
            AssertSpotlightMapping("PolicyQuick");
            // Skipping must hide the spotlight and its input shield, and ResumeTutorial must bring
            // the saved step back.
            yield return Press("TutorialSkip");
            Check(!game.Hud.TutorialSpotlightActive, "dismissal releases shield", output);
            Check(game.ResumeTutorial(), "resume saved spotlight", output);
            yield return null;
            yield return Press("TutorialAction");
            // Cash is zeroed only for this probe. With no funds, the plan and HUD are rebuilt, and
            // the action button must still be usable and show the expected operating text. The
            // finally restores the original cash and rebuilds both again, so later steps see the
            // real plan.
            long normalCash = game.Save.cash;
            try
            {
                game.Save.cash = 0;
                game.TutorialGuide.RefreshPlan();
                game.Hud.RefreshTutorialHud();
                Check(Control("TutorialAction").IsInteractable() &&
                    Control("TutorialAction").GetComponentInChildren<TextMeshProUGUI>().text.Contains("今の施設で営業"),
                    "insufficient construction funds keep an operating action", output);
            }
            finally
            {
                game.Save.cash = normalCash;
                game.TutorialGuide.RefreshPlan();
                game.Hud.RefreshTutorialHud();
            }
            // Floor0 is pressed only when the world currently shows the interior.
            if (!game.World.Interior) yield return Press("Floor0");
            yield return Press("OpenCatalogue");
            Check(Label("TutorialCatalogueHint").text.Contains("この施設を建てる"),
                "preselected room goes directly to construction", output);
            yield return Shot(output, "tutorial-catalogue-spotlight");
            AssertSpotlightMapping("AffordableOnly");
            yield return Press("PlaceFacility");
            TutorialPlacementPlan plan = game.TutorialGuide.Plan;
            // The spotlight expects the plan's rotation, so the action button is pressed once when
            // the current rotation differs.
            if (game.Rotated != plan.roomRotated) yield return Press("TutorialAction");
            yield return null;
            Check(game.Hud.TutorialAcceptsPlot(plan.roomX, plan.roomZ), "room spotlight matches anchor", output);
            long cashBefore = game.Save.cash;
            int countBefore = game.Save.buildings.Count;
            // One cell to the right of the planned anchor lies outside the spotlight, so neither
            // cash nor the building count may change.
            game.Pick(plan.roomX + 1, plan.roomZ);
            Check(cashBefore == game.Save.cash && countBefore == game.Save.buildings.Count, "adjacent plot cannot build", output);
            // A UI raycast at the anchor's screen position must hit nothing, so the hole in the
            // shade lets pointer input reach the world. The height comes from the terrain at the
            // anchor.
            Vector3 point = StudyWorld.Position(plan.roomX, plan.roomZ);
            point.y = game.World.Landscape.Height(point.x, point.z);
            Vector3 screen = game.World.Camera.WorldToScreenPoint(point);
            var worldHits = new List<RaycastResult>();
            EventSystem system = EventSystem.current;
            system.RaycastAll(new PointerEventData(system) { position = screen }, worldHits);
            Check(worldHits.Count == 0, "tile opening passes world pointer", output);
            yield return Shot(output, "tutorial-plot");
            // The real click on the anchor, after which the tutorial is awaited at its connection
            // step.
            yield return ClickTownCell(game, new Vector2Int(plan.roomX, plan.roomZ), output);
            yield return Wait(() => game.Save.tutorial.step == TutorialStep.ConnectRoom);
            yield return Press("OpenCatalogue");
            yield return Press("PlaceFacility");
            // Iterates a snapshot of the path. Each cell is clicked only once the spotlight
            // accepts it, so cells are built in path order.
            foreach (Vector2Int cell in game.TutorialGuide.Plan.path.ToArray())
            {
                yield return Wait(() => game.Hud.TutorialAcceptsPlot(cell.x, cell.y));
                yield return ClickTownCell(game, cell, output);
            }
            yield return Wait(() => game.Save.tutorial.step == TutorialStep.Operate);
            yield return Press("StartMonth");
            yield return Wait(() => game.Phase == StudyPhase.Operating);
            yield return Press("Settle");
            yield return Wait(() => Control("TutorialReviewNext") != null);
            // The diagnosis must contain game.Last.occupancy followed by a percent sign, for
            // example 64%.
            Check(Label("NextCaption").text.Contains("琴音") &&
                Label("DiagnosisText").text.Contains(game.Last.occupancy + "%"),
                "Kotone explains settled occupancy", output);
            yield return Shot(output, "tutorial-results");
            yield return Press("TutorialReviewNext");
            Check(Label("DiagnosisText").text.Contains(StudyRules.Money(game.Last.profit)),
                "guide explains actual profit", output);
            yield return Press("TutorialReviewNext");
            yield return Press("TutorialPolicyAction");
            Check(!Control("ApplyServicePolicy").interactable && Label("PolicyStatus").text.Contains("三つから選ぶ"),
                "manual policy explains how to enable apply", output);
            // Chooses one of the simple policies so the apply button can be pressed.
            yield return Press("SimplePolicy2");
            yield return Press("ApplyServicePolicy");
            yield return Press("NextMonth");
            // After one guided month, the save must be at month 1 with exactly one history entry,
            // the tutorial completed and the game back in planning.
            Check(game.Save.month == 1 && game.Save.history.Count == 1 &&
                game.Save.tutorial.completed && game.Phase == StudyPhase.Planning,
                "guided month completed exactly once", output);
        }

        /// <summary>
        /// Runs across two processes. Without --reset-relaunch, it builds real data, checks the
        /// reset button's guards and cancel path, executes the full reset and waits for a
        /// replacement StudyGame. With the flag, it skips that setup. Both runs then check that
        /// saves, photos, backups, unlock and achievement profiles and preferences are gone while a
        /// legacy import source survives; the relaunched run also starts a new game.
        /// </summary>
        static IEnumerator FactoryResetCheck(StudyGame game, string output)
        {
            // Single throws if the button is missing or duplicated, so every lookup also asserts
            // presence.
            Button Control(string name) => game.Hud.Canvas.GetComponentsInChildren<Button>().Single(b => b.name == name);

            // Unity's persistentDataPath includes the company name on desktop platforms, so this
            // confirms QA data sits apart from normal player data.
            Check(StudyStorage.IsIsolated && Application.companyName.StartsWith("QAFr", StringComparison.Ordinal) &&
                Application.persistentDataPath.Contains(Application.companyName),
                "separate QA saves and preferences", output);
            string legacy = StudyStorage.RootFolder;
            // A copy of the save placed under RootFolder/DemoSource acts as a legacy source that
            // the reset must leave alone.
            string imported = Path.Combine(legacy, "DemoSource", "dralaro.json");
            if (!Environment.GetCommandLineArgs().Contains("--reset-relaunch"))
            {
                // Only the first process creates local data; the reset then brings up a fresh game object.
                game.StoryAutoplayEnabled = false;
                Check(game.RequestNewDifficulty(EconomyDifficulty.Relaxed, 604461949, false, true), "create town", output);
                yield return Wait(() => game.Phase == StudyPhase.Planning && !StudyLoading.Active);
                game.SaveManual(1, "empty", "初期化検査の街", game.World.CaptureSavePreview());
                game.Hud.ShowSettingsPage(2);
                yield return null;
                // Page 2 of settings holds the reset control, which must be disabled while a town
                // is being played.
                Check(!Control("ResetAll").interactable, "destructive action disabled during play", output);
                game.RequestTitle();
                yield return Wait(() => game.Phase == StudyPhase.Title && !StudyLoading.Active);
                Directory.CreateDirectory(Path.GetDirectoryName(imported));
                File.Copy(StudyStorage.FileName, imported);
                // Each profile and its .bak copy are written with an empty record list, so the
                // reset has files to delete.
                foreach (string profile in new[] { SandboxUnlock.ProfilePath, SurvivalUnlock.ProfilePath, StudyAchievements.ProfilePath })
                {
                    File.WriteAllText(profile, "{\"schema\":1,\"records\":[]}");
                    File.Copy(profile, profile + ".bak", true);
                }
                PlayerPrefs.SetFloat("OnsenInn.Settings.BgmVolume", .2f);
                PlayerPrefs.SetInt("OnsenInn.Title.Backdrop", 1);
                PlayerPrefs.SetInt("OnsenInn.Settings.Grid", 0);
                PlayerPrefs.SetString("OnsenInn.Keys.v1", "qa");
                PlayerPrefs.Save();
                game.Hud.ShowSettingsPage(2);
                Control("ResetAll").onClick.Invoke();
                yield return null;
                // Opening the confirmation must put keyboard focus on cancel.
                Check(EventSystem.current.currentSelectedGameObject == Control("CancelResetAll").gameObject,
                    "confirmation defaults to cancel", output);
                Control("CancelResetAll").onClick.Invoke();
                yield return null;
                Check(File.Exists(StudyStorage.FileName) && StudySaveLibrary.Manuals()[0].Valid &&
                    PlayerPrefs.HasKey("OnsenInn.Settings.Grid"), "cancel preserves data", output);
                Control("ResetAll").onClick.Invoke();
                // The reset runs immediately after the confirmation is reopened.
                Control("ExecuteResetAll").onClick.Invoke();
                StudyGame old = game;
                // The lambda reassigns the captured game parameter, and the Control closure reads
                // the same variable, so every later lookup targets the new instance. The wait ends
                // when a different StudyGame is ready and loading has finished.
                yield return Wait(() => { game = UnityEngine.Object.FindAnyObjectByType<StudyGame>();
                    return game != null && game != old && game.Ready && !StudyLoading.Active; });
            }
            // After the reset, the title must open on the first title sequence with no town and
            // with Continue disabled.
            Check(game.Phase == StudyPhase.Title && !Control("Continue").interactable &&
                !game.Hud.Canvas.GetComponentInChildren<StudyTitleSequence>().town, "first title and no continue", output);
            Check(!File.Exists(StudyStorage.FileName) && !File.Exists(StudyStorage.BackupFileName) &&
                !StudySaveLibrary.Manuals().Any(e => e.exists || e.backup) && StudySaveLibrary.Autos().Count == 0 &&
                !Directory.Exists(Path.Combine(legacy, "Thumbnails")),
                "all save slots, photos and backups cleared", output);
            Check(!File.Exists(SandboxUnlock.ProfilePath) && !File.Exists(SurvivalUnlock.ProfilePath) &&
                !File.Exists(StudyAchievements.ProfilePath) && StudyAchievements.ReadProfile().records.Count == 0,
                "unlock records and achievements empty", output);
            Check(!SandboxUnlock.Available() && !SurvivalUnlock.Available(), "public modes start locked", output);
            // Grid was set to 0 before the reset, so ShowGrid reading true shows the preference
            // returned to its default.
            Check(!PlayerPrefs.HasKey("OnsenInn.Settings.BgmVolume") && !PlayerPrefs.HasKey("OnsenInn.Keys.v1") &&
                !PlayerPrefs.HasKey("OnsenInn.Title.Backdrop") && StudyPreferences.ShowGrid,
                "preferences reset", output);
            // Initializing the library with the legacy path must not import it: the source stays,
            // no main save appears, WasReset is set and no reset is still pending.
            StudySaveLibrary.EnsureInitialized(new[] { imported });
            Check(File.Exists(imported) && !File.Exists(StudyStorage.FileName) &&
                StudyStorage.WasReset && !StudyStorage.ResetPending,
                "legacy saves stay outside the reset library", output);
            if (Environment.GetCommandLineArgs().Contains("--reset-relaunch"))
            {
                // Only in the relaunched process: a new town must create a save file again.
                Check(game.RequestNewDifficulty(EconomyDifficulty.Relaxed, 604461950, false, true), "new game after restart", output);
                yield return Wait(() => game.Phase == StudyPhase.Planning && !StudyLoading.Active);
                Check(File.Exists(StudyStorage.FileName), "saving works after reset", output);
            }
        }

        /// <summary>
        /// Tests save photos: overwriting a manual slot replaces its image, checkpoints store the
        /// image present at save time, and archived checkpoints keep their own image. It first
        /// checks that legacy save discovery stays within the release folders.
        /// </summary>
        static IEnumerator SavePhotoCheck(StudyGame game, string output)
        {
            Button Control(string id) => game.Hud.Canvas.GetComponentsInChildren<Button>().Single(b => b.name == id);
            // Compares the visible SaveImage texture with png pixel by pixel. LoadImage resizes
            // the 2x2 texture to the image's size. The result is false when the shown texture is
            // not a Texture2D or decoding fails, and the temporary texture is always destroyed.
            bool PreviewMatches(byte[] png)
            {
                var shown = game.Hud.Canvas.GetComponentsInChildren<RawImage>().Single(i => i.name == "SaveImage").texture as Texture2D;
                var decoded = new Texture2D(2, 2);
                try
                {
                    return shown != null && decoded.LoadImage(png) && shown.GetPixels32().SequenceEqual(decoded.GetPixels32());
                }
                finally { UnityEngine.Object.Destroy(decoded); }
            }

            Check(StudyStorage.IsIsolated, "isolated save library", output);
            // Legacy migration may only pick sources from the sibling release folders.
            string[] buildRoots = { "WindowsKeyBindings", "WindowsCurrent", "WindowsOld" };
            // Three sibling build folders are created under output/Builds. Discovery starts from
            // WindowsCurrent and must include WindowsOld but nothing from WindowsKeyBindings.
            foreach (string root in buildRoots) Directory.CreateDirectory(Path.Combine(output, "Builds", root));
            string[] discovered = StudySaveLibrary.DiscoverLegacyPaths(Path.Combine(output, "Builds", "WindowsCurrent"),
                false).ToArray();
            Check(discovered.All(p => !p.Contains("WindowsKeyBindings")) &&
                discovered.Any(p => p.Contains("WindowsOld")),
                "legacy migration stays within release folders", output);
            game.StoryAutoplayEnabled = false;
            Check(game.RequestNewDifficulty(EconomyDifficulty.Relaxed, 604461949, false, true), "start fresh town", output);
            yield return Wait(() => game.Phase == StudyPhase.Planning && !StudyLoading.Active);
            Camera view = game.World.Camera; byte[] empty = game.World.CaptureSavePreview();
            game.SaveManual(1, "empty", "写真検査の宿", empty);
            // The newest storage record must carry exactly the bytes captured for the manual save.
            Check(StudySaveLibrary.ReadThumbnail(StudyStorage.Load()).SequenceEqual(empty), "latest record has the manual save photo", output);
            // Moving the camera 9 units along its right axis makes the next capture differ from
            // the first.
            view.transform.position += view.transform.right * 9;
            game.Hud.ShowSaveBrowser(true);
            yield return null; byte[] changed = game.World.CaptureSavePreview();
            Check(!empty.SequenceEqual(changed), "changed town view produces a different image", output);
            // Before the overwrite, the browser still shows the slot's stored image, not the new
            // view.
            Check(PreviewMatches(empty), "occupied slot previews its saved image before overwrite", output);
            // Pressing the same manual slot keeps its name and replaces only the image/checkpoint.
            Control("SaveRecordAction").onClick.Invoke();
            Control("ConfirmSaveRecord").onClick.Invoke();
            yield return Wait(() => !StudyLoading.Active); yield return null;
            // Reads manual slot 1's thumbnail back from disk. It must differ from the first image
            // and match what the browser now displays.
            byte[] replaced = StudySaveLibrary.ReadThumbnail(StudySaveLibrary.Entry(StudySaveLibrary.ManualPath(1), 1).save);
            Check(replaced != null && !replaced.SequenceEqual(empty) && PreviewMatches(replaced),
                "overwrite updates the stored image and visible detail", output);
            // A cash change makes a new checkpoint, and the browser opened in the other mode must
            // show that checkpoint's stored photo.
            game.Hud.CloseModal(); game.Save.cash += 123; game.SaveNow(); game.Hud.ShowSaveBrowser(false);
            yield return null;
            Check(PreviewMatches(StudySaveLibrary.ReadThumbnail(StudyStorage.Load())), "latest checkpoint repairs a missing photo", output);
            // A checkpoint taken on departure must store the image present at that moment.
            game.Hud.CloseModal();
            // Another cash change, so that leaving for the title creates a new checkpoint; its
            // photo must exist as Thumbnails/<saveId>.png under the storage root.
            game.Save.cash += 123;
            game.RequestTitle(); yield return Wait(() => !StudyLoading.Active && game.Phase == StudyPhase.Title);
            var latest = StudyStorage.Load();
            Check(File.Exists(Path.Combine(StudyStorage.RootFolder, "Thumbnails", latest.saveId + ".png")),
                "return to title stores a photo for that exact checkpoint", output);
            // The archived continue checkpoint keeps its own image.
            StudySaveLibrary.ArchiveContinue();
            // The archived auto entry is found by fingerprint, and Single throws if none or
            // several match.
            Check(StudySaveLibrary.ReadThumbnail(StudySaveLibrary.Autos().Single(e => e.Valid && e.save.saveFingerprint ==
                latest.saveFingerprint).save).SequenceEqual(StudySaveLibrary.ReadThumbnail(latest)),
                "archived checkpoint retains its own image", output);
        }

        /// <summary>
        /// Tests title and menu contents per edition. The demo edition has no import, while the
        /// full edition imports a demo town from settings. It also tests the saved-town title
        /// backdrop, and that achievements earned by an earlier town do not return after the
        /// profile is emptied.
        /// </summary>
        static IEnumerator MenuEditionCheck(StudyGame game, string output)
        {
            // SingleOrDefault returns null for absent buttons, which the absence checks rely on;
            // duplicates still throw.
            Button Control(string id) => game.Hud.Canvas.GetComponentsInChildren<Button>().SingleOrDefault(b => b.name == id);

            Check(StudyStorage.IsIsolated, "isolated save folder", output);
            game.StoryAutoplayEnabled = false;
            string backdropKey = "OnsenInn.Title.Backdrop";
            // -1 records that the key was absent, so the finally deletes it rather than storing a
            // value.
            int priorBackdrop = PlayerPrefs.GetInt(backdropKey, -1);
            try
            {
                Check(!game.Hud.Canvas.GetComponentInChildren<StudyTitleSequence>().town && Control("DemoImport") == null,
                    "first title opens on the illustration", output);
                Control("TitleSettings").onClick.Invoke();
                Control("SettingsTab2").onClick.Invoke();
                yield return null;
                Check(Control("TitleBackdrop1") == null, "first title has no saved town choice", output);
                // The import button must exist exactly when this is not the demo edition.
                Check((Control("DemoImport") != null) == !StudyDemo.Enabled, "import is in receiving edition settings", output);
                if (!StudyDemo.Enabled)
                {
                    Control("DemoImport").onClick.Invoke();
                    yield return null;
                    Check(Control("CloseDemoImport") != null && Control("ImportDemoRecord0") == null, "empty import screen", output);
                    // ToggleMenu acts as back here, returning from the import screen to settings.
                    game.Hud.ToggleMenu();
                    yield return null;
                    Check(Control("DemoImport") != null, "back returns to game settings", output);
                }
                // An earlier town earns achievements; the reset profile must stay empty afterwards.
                StudySave prior = StudySave.New(604461948);
                // One forecast month applied to a new save, then saved, must leave at least one
                // earned achievement in the profile. Both the profile and its .bak are then
                // overwritten with an empty AchievementProfile.
                DifficultyPresets.Configure(prior, EconomyDifficulty.Relaxed);
                StudyRules.Apply(prior, StudyRules.Forecast(prior));
                StudyStorage.Save(prior);
                Check(StudyAchievements.ReadProfile().records.Any(r => r.Earned), "previous town earned achievements", output);
                foreach (string profile in new[] { StudyAchievements.ProfilePath, StudyAchievements.ProfilePath + ".bak" })
                    File.WriteAllText(profile, JsonUtility.ToJson(new AchievementProfile()));
                game.Title();
                yield return null;
                StudySaveLibrary.ArchiveContinue();
                // Showing the title and archiving the prior town's continue checkpoint must leave
                // the emptied profile empty, while the archived town appears among the valid
                // autos.
                Check(StudyAchievements.ReadProfile().records.Count == 0 &&
                    StudySaveLibrary.Autos().Any(e => e.Valid && e.save.townId == prior.townId), "title preview and archiving keep reset profile empty", output);
                Check(game.RequestNewDifficulty(EconomyDifficulty.Relaxed, 604461949, false, true), "start town", output);
                yield return Wait(() => !StudyLoading.Active && game.Phase == StudyPhase.Planning);
                // The demo edition also copies this new save to handoff.json in the output folder.
                if (StudyDemo.Enabled) File.Copy(StudyStorage.FileName, Path.Combine(output, "handoff.json"));
                game.Hud.ToggleMenu();
                yield return null;
                Check(Control("EconomyTuning") == null && Control("StoryLibrary") == null,
                    "edition-specific journal entries", output);
                Check(Control("MenuFinance") != null && Control("MenuAchievements") != null,
                    "finance and achievements accessible", output);
                // Pressing down from Help must select the achievements entry.
                var navigation = Control("Help").navigation;
                Check(navigation.selectOnDown == Control("MenuAchievements"), "public menu keyboard link", output);
                Control("MenuSettings").onClick.Invoke();
                Control("SettingsTab2").onClick.Invoke();
                yield return null;
                // Backdrop 1 selects the saved-town tour, so the title reached next must show a
                // town. Finish ends the tour before settings are opened again, and backdrop 0
                // switches back to the illustration.
                Control("TitleBackdrop1").onClick.Invoke();
                Control("CloseTitleSettings").onClick.Invoke();
                Control("ToTitle").onClick.Invoke();
                yield return Wait(() => game.Phase == StudyPhase.Title && !StudyLoading.Active);
                Check(game.Hud.Canvas.GetComponentInChildren<StudyTitleSequence>().town, "saved month-zero town tour", output);
                game.Hud.Canvas.GetComponentInChildren<StudyTitleSequence>().Finish();
                Control("TitleSettings").onClick.Invoke();
                Control("SettingsTab2").onClick.Invoke();
                yield return null;
                Control("TitleBackdrop0").onClick.Invoke();
                Control("CloseTitleSettings").onClick.Invoke();
                yield return null;
                Check(!game.Hud.Canvas.GetComponentInChildren<StudyTitleSequence>().town,
                    "switch back to opening", output);
                if (!StudyDemo.Enabled)
                {
                    // Single requires exactly one --demo-source= argument. The file is copied into
                    // StudyDemo.ImportRoot as dralaro.json.
                    string source = Environment.GetCommandLineArgs().Single(a => a.StartsWith("--demo-source=")).Substring("--demo-source=".Length);
                    Directory.CreateDirectory(StudyDemo.ImportRoot);
                    string imported = Path.Combine(StudyDemo.ImportRoot, "dralaro.json");
                    File.Copy(source, imported);
                    Control("TitleSettings").onClick.Invoke();
                    Control("SettingsTab2").onClick.Invoke();
                    yield return null;
                    Control("DemoImport").onClick.Invoke();
                    yield return null;
                    var record = StudyDemo.ImportEntries().Single();
                    Control("ImportDemoRecord0").onClick.Invoke(); // one-button load into free slot
                    yield return Wait(() => game.Phase == StudyPhase.Planning && !StudyLoading.Active);
                    // The loaded town must match the import record and sit in a valid manual slot,
                    // and the source text must still equal the imported copy.
                    Check(game.Save.townId == record.save.townId && StudySaveLibrary.Manuals().Any(e => e.Valid &&
                        e.save.townId == game.Save.townId) && File.ReadAllText(source) == File.ReadAllText(imported),
                        "settings imports genuine demo town to free slot and keeps source", output);
                }
            }
            finally
            {
                // Restores the backdrop preference whether the scenario passed or stopped partway.
                if (priorBackdrop < 0) PlayerPrefs.DeleteKey(backdropKey);
                else PlayerPrefs.SetInt(backdropKey, priorBackdrop);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// The default scenario. Common steps cover title credits, the difficulty screen before the
        /// story, every opening page, and the first settled month with its optional stories. The
        /// demo branch then plays to the six-month limit and checks that every way past it is
        /// blocked. The full branch imports a month-six demo save, continues it, checks compact
        /// layouts and projects the town to the final-quarter letter and the three-year ending.
        /// </summary>
        static IEnumerator Test(StudyGame game, string output)
        {
            Button Control(string name) => game.Hud.Canvas.GetComponentsInChildren<Button>().Single(v => v.name == name);

            Check(StudyStorage.IsIsolated, "save isolation", output);
            game.StoryAutoplayEnabled = false;
            // Records which edition ran, as DEMO or FULL.
            File.WriteAllText(Path.Combine(output, "edition.txt"), StudyDemo.Enabled ? "DEMO" : "FULL");
            Control("TitleCredits").onClick.Invoke();
            yield return null;
            string credits = game.Hud.Canvas.GetComponentsInChildren<TextMeshProUGUI>().Single(t => t.name == "AudioCreditsText").text;
            Check(credits.Contains("AIPICT") && credits.Contains("haikyo_exterior02") && credits.Contains("みんちり") &&
                credits.Contains("田舎のバス停") && credits.Contains("和風の家の玄関ホール") && credits.Contains("旅館の客室っぽい和室"),
                "title credits include author and each background", output);
            yield return Shot(output, "credits-art");
            Control("CloseAudioCredits").onClick.Invoke();
            yield return null;
            Control("NewGame").onClick.Invoke();
            yield return null;
            Check(Control("StartScenario").interactable && !game.Hud.Canvas.GetComponentInChildren<StudyStoryCurtain>(),
                "difficulty precedes opening story", output);
            Control("Difficulty0").onClick.Invoke();
            // Toggles the tutorial choice; after going back with StoryPrev, the label check that
            // follows shows the choice was kept.
            Control("ScenarioTutorial").onClick.Invoke();
            Control("StartScenario").onClick.Invoke();
            Control("StoryPrev").onClick.Invoke();
            Check(Control("ScenarioTutorial").GetComponentInChildren<TextMeshProUGUI>().text.Contains("なし"),
                "back from opening retains guide choice", output);
            Control("StartScenario").onClick.Invoke();
            StudyStoryCurtain curtain = game.Hud.Canvas.GetComponentInChildren<StudyStoryCurtain>();
            Image shade = curtain.GetComponent<Image>();
            // The opening starts with the curtain playing, fully opaque and not a raycast target,
            // so it never absorbs input.
            Check(curtain.Playing && shade.color.a == 1f && !shade.raycastTarget,
                "opening starts under input-transparent curtain", output);
            // One entry per opening page: the expected scenery texture name, and the expected
            // standing texture name or null for a page with no standing figure.
            var opening = new (string, string)[]
            {
                ("VillageRuins", null), ("Foothill", "NatsukiStandingSmile"), ("Foothill", null),
                ("Foothill", "NatsukiStandingSerious"), ("Foothill", null), ("Foothill", "NatsukiStandingShy"),
                ("Doorway", "KotoneStandingNormal"), ("Doorway", null), ("Doorway", "KotoneStandingSerious"),
                ("Doorway", "KotoneStandingNormal"), ("Doorway", null), ("Doorway", "NatsukiStandingSmile"),
                ("Doorway", null), ("GuestRoom", "NatsukiStandingNormal")
            };
            for (int page = 0; page < opening.Length; page++)
            {
                // Every page waits until any curtain transition ends before it is inspected.
                yield return Wait(() => !curtain.Playing);
                RawImage scenery = game.Hud.Canvas.GetComponentsInChildren<RawImage>().Single(t => t.name == "Scenery");
                Check(scenery.texture != null && scenery.texture.name == opening[page].Item1 && !scenery.raycastTarget,
                    "licensed scene " + page, output);
                Check(Standing(game) == opening[page].Item2 && VisibleSpeakers(game) == 0,
                    "only the intended standing expression on opening page " + (page + 1), output);
                TextMeshProUGUI line = game.Hud.Canvas.GetComponentsInChildren<TextMeshProUGUI>().Single(t => t.name == "DialogueLine");
                line.ForceMeshUpdate();
                Check(!line.isTextOverflowing, "dialogue fits " + page, output);
                // The fitter's ratio must equal texture width over height; 1920 x 1080, for
                // example, gives 1.7778.
                Check(Mathf.Approximately(scenery.GetComponent<AspectRatioFitter>().aspectRatio,
                    (float)scenery.texture.width / scenery.texture.height), "scenery uses original proportions " + page, output);
                if (page == 0) yield return Shot(output, "village-homecoming");
                if (page == 1)
                {
                    // On this page, the layout is checked and captured, then the story goes one
                    // page back and forward. After the curtain ends, the same standing texture
                    // must return.
                    CheckReunionLayout(game, output);
                    yield return Shot(output, "opening-story");
                    Control("StoryPrev").onClick.Invoke();
                    Control("StoryNext").onClick.Invoke();
                    yield return Wait(() => !curtain.Playing);
                    Check(Standing(game) == opening[page].Item2, "rereading the reunion restores its expression", output);
                }
                if (page == 6) yield return Shot(output, "kotone-doorway");
                if (page == opening.Length - 1) yield return Shot(output, "opening-day");
                // Page 0 is advanced with an injected right-click instead of the button; every
                // other page uses StoryNext.
                if (page == 0) yield return RightClickPage();
                else Control("StoryNext").onClick.Invoke();
                // After the second-to-last advance, the wait lasts until the shade passes .96
                // opacity, so the screenshot shows the curtain.
                if (page == opening.Length - 2)
                {
                    yield return Wait(() => shade.color.a > .96f);
                    yield return Shot(output, "opening-curtain");
                }
                // When the next page keeps the same scenery, no curtain may start, so this check
                // runs right after the advance.
                if (page + 1 < opening.Length && opening[page].Item1 == opening[page + 1].Item1)
                    Check(!curtain.Playing, "same-location dialogue stays uninterrupted " + page, output);
                yield return null;
            }
            yield return Wait(() => !StudyLoading.Active && game.Phase == StudyPhase.Planning);
            // Month 0, the chosen Relaxed difficulty and an inactive tutorial.
            Check(game.Save.month == 0 && game.Save.difficulty == EconomyDifficulty.Relaxed && !TutorialRules.Active(game.Save),
                "opening leads straight to chosen town and guide setting", output);
            game.Hud.CloseModal();
            // Settles the opening month without the tutorial; Last then holds its report.
            Check(game.RequestOperateToResults(), "unguided opening month settles normally", output);
            yield return Wait(() => game.Phase == StudyPhase.Results);
            MonthReport firstSettlement = game.Last;
            Check(firstSettlement.nights > 0 && game.Save.storyEvents.reports.Any(r =>
                r.id == "first-guest" && r.month == firstSettlement.month),
                "real first overnight stay earns its story", output);
            // A clone with zero nights in its first history entry must not offer first-guest,
            // proving the story depends on real stays.
            StudySave noStay = StudyRules.Clone(game.Save);
            noStay.history[0].nights = 0;
            Check(!ManagementSceneRules.Available(noStay, true).Contains("first-guest"),
                "no first-guest invitation earned with zero overnight stays", output);
            // The whole save as JSON before the story is viewed. After closing, it must be
            // identical and Last the same object, so reading neither advanced nor resettled the
            // month.
            string ledger = JsonUtility.ToJson(game.Save);
            Control("ResultStory").onClick.Invoke();
            yield return null;
            // The ?. skips a missing story button silently, leaving the next check to fail.
            game.Hud.Canvas.GetComponentsInChildren<Button>().SingleOrDefault(b => b.name == "OpenMonthlyStory" &&
                b.GetComponentInChildren<TextMeshProUGUI>().text == "最初の宿泊")?.onClick.Invoke();
            Check(Standing(game) == "NatsukiStandingSmile", "first month's optional story opens from its ledger", output);
            Control("StoryNext").onClick.Invoke();
            yield return null;
            Check(Standing(game) == null && game.Hud.Canvas.GetComponentsInChildren<TextMeshProUGUI>()
                .Single(t => t.name == "DialogueSpeaker").text == "主人公", "owner answers Natsuki", output);
            Control("StoryNext").onClick.Invoke();
            Control("StoryNext").onClick.Invoke();
            // The chooser may close by itself after the story, so its close button is pressed only
            // when it is still present.
            if (game.Hud.Canvas.GetComponentsInChildren<Button>().Any(b => b.name == "CloseMonthlyStories"))
                Control("CloseMonthlyStories").onClick.Invoke();
            yield return null;
            Check(Control("ResultLedger") != null && game.Phase == StudyPhase.Results && game.Last == firstSettlement &&
                ledger == JsonUtility.ToJson(game.Save),
                "finishing story restores the same ledger without advancing or resettling", output);
            // A JSON round trip makes an independent copy of the story progress, so the sample
            // report added below never touches the real one. The finally puts the original back
            // and redraws the results.
            StoryEventProgress events = game.Save.storyEvents;
            game.Save.storyEvents = JsonUtility.FromJson<StoryEventProgress>(JsonUtility.ToJson(events));
            try
            {
                // A bus-arrival report dated to the same month gives two stories on one ledger.
                BusinessReport sample = BusinessReports.Create("bus-arrival", game.Save);
                sample.month = firstSettlement.month;
                BusinessReports.Remember(game.Save.storyEvents, sample);
                game.Hud.ShowResults(firstSettlement);
                Control("ResultStory").onClick.Invoke();
                Button[] stories = game.Hud.Canvas.GetComponentsInChildren<Button>().Where(b => b.name == "OpenMonthlyStory").ToArray();
                Check(stories.Length >= 2, "simultaneous earned stories both selectable", output);
                stories.Single(b => b.GetComponentInChildren<TextMeshProUGUI>().text == sample.title).onClick.Invoke();
                Check(Standing(game) == "NatsukiStandingShy", "choose the second monthly story", output);
                Control("StorySkip").onClick.Invoke();
                Control("CloseMonthlyStories").onClick.Invoke();
                Check(Control("ResultLedger") != null, "multiple-story chooser returns to ledger", output);
            }
            finally
            {
                game.Save.storyEvents = events;
                game.Hud.ShowResults(firstSettlement);
            }
            // Leaves the first results screen; after this, each branch loads a different town.
            game.NextMonth();
            yield return null;
            if (StudyDemo.Enabled)
            {
                Check(!SandboxUnlock.Available() && !SurvivalUnlock.Available(), "bonus modes unavailable", output);
                // Storm with a null second argument must be refused in the demo.
                Check(!game.RequestNewDifficulty(EconomyDifficulty.Storm, null, false, true), "unavailable difficulty rejected", output);
                game.Hud.ShowScenarioOptions();
                yield return Shot(output, "demo-options");
                game.Hud.CloseModal();
                // Unlike the other calls, the third argument is true here; the save must then have
                // demoOrigin set.
                Check(game.RequestNewDifficulty(EconomyDifficulty.Standard, 604461949, true, true), "begin compiled demo", output);
                yield return Wait(() => !StudyLoading.Active && game.Phase == StudyPhase.Planning);
                Check(game.Save.demoOrigin, "provenance in compiled demo", output);
                yield return Shot(output, "street-hud");
                game.Hud.Canvas.GetComponentsInChildren<Button>().Single(b => b.name == "OpenCatalogue").onClick.Invoke();
                yield return Shot(output, "facility-guide");
                Check(game.Hud.Canvas.GetComponentsInChildren<Button>().Single(b => b.name == "PlaceFacility").interactable,
                    "available facility can be selected", output);
                game.Hud.CloseModal();
                // The special area's catalogue must open with its build button disabled.
                game.Hud.ShowBuildCatalogue(-1, ConstructionArea.Special);
                yield return Shot(output, "locked-catalogue");
                Check(!game.Hud.Canvas.GetComponentsInChildren<Button>().Single(b => b.name == "PlaceFacility").interactable,
                    "restricted catalogue build button disabled", output);
                game.Hud.CloseModal();
                Check(!StudyRules.CanPlace(game.Save, BuildingKind.Racecourse, 0, 0, false, out string reason),
                    "restricted model construction blocked", output);
                // Choosing a restricted kind must leave no active tool.
                game.Choose(BuildingKind.Racecourse);
                Check(!game.Tool.HasValue, "restricted tool blocked", output);
                yield return GuidedOpening(game, output);
                // GuidedOpening ends at month 1, so the loop operates months 2 through 6. At index
                // m the save must reach month m + 1 with m + 1 history entries; m = 5, for
                // example, gives 6.
                for (int month = 1; month < 6; month++)
                {
                    Check(game.RequestOperateToResults(), "operate month " + (month + 1), output);
                    yield return Wait(() => game.Phase == StudyPhase.Results);
                    Check(game.Save.month == month + 1 && game.Save.history.Count == month + 1,
                        "single settlement " + (month + 1), output);
                    // After the second month, the first operating profit report must be dated to
                    // index 1 and be the only story on the button.
                    if (month == 1)
                    {
                        BusinessReport profit = game.Save.storyEvents.reports.Single(r => r.id == "first-operating-profit");
                        Button story = Control("ResultStory");
                        Check(profit.month == month && story.GetComponentInChildren<TextMeshProUGUI>().text == "小話：" + profit.title,
                            "second ledger offers only the newly earned profit story", output);
                        story.onClick.Invoke();
                        Check(Standing(game) == "NatsukiStandingSmile" && game.Hud.Canvas.GetComponentsInChildren<TextMeshProUGUI>()
                            .Single(t => t.name == "DialogueLine").text.Contains("黒字"),
                            "profit story opens on Natsuki and the first surplus", output);
                        Control("StorySkip").onClick.Invoke();
                    }
                    game.NextMonth();
                    yield return null;
                    // A save and reload after month 3 must resume at month 3.
                    if (month == 2)
                    {
                        Check(game.SaveNow(), "mid-demo save", output);
                        game.LoadGame();
                        yield return Wait(() => !StudyLoading.Active && game.Phase == StudyPhase.Planning);
                        Check(game.Save.month == 3, "mid-demo reload", output);
                    }
                }
                Check(VisibleSpeakers(game) == 1, "one guide at demo ending", output);
                Check(!game.Hud.Canvas.GetComponentsInChildren<Button>().Any(b => b.name == "EndingStory"),
                    "demo ending excludes championship epilogue", output);
                yield return Shot(output, "six-month-end");
                game.Hud.CloseModal();
                // At month 6 the game is locked, and every request into a seventh month returns
                // false.
                Check(game.Locked && !game.RequestOperateToResults() && !game.RequestStartMonth() && !game.NextMonthToResults(),
                    "all seventh-month entry paths blocked", output);
                Check(game.SaveNow(), "finished save", output);
                game.LoadGame();
                yield return Wait(() => !StudyLoading.Active && game.Phase == StudyPhase.Planning);
                Check(game.Save.month == 6 && game.Locked, "reload retains end limit", output);
                Check(!game.StartTutorial() && !game.ResumeTutorial(), "no new build tutorial after demo end", output);
                // Settling again while locked must not change the serialized save.
                string settled = JsonUtility.ToJson(game.Save);
                game.Settle();
                Check(settled == JsonUtility.ToJson(game.Save), "repeated settlement no-op", output);
                // The finished demo save is copied to demo-save.json in the output folder,
                // replacing any earlier copy.
                File.Copy(StudyStorage.FileName, Path.Combine(output, "demo-save.json"), true);
                // Optional: with --figure-review, a new Standard town is started and operated, and
                // StudyFigureChecks captures it.
                if (Environment.GetCommandLineArgs().Contains("--figure-review"))
                {
                    Check(game.RequestNewDifficulty(EconomyDifficulty.Standard, 604461949, false, true),
                        "open isolated figure review town", output);
                    yield return Wait(() => !StudyLoading.Active && game.Phase == StudyPhase.Planning);
                    Check(game.RequestStartMonth(), "operate figure review town", output);
                    yield return Wait(() => !StudyLoading.Active && game.Phase == StudyPhase.Operating);
                    yield return StudyFigureChecks.Capture(game, output);
                }
            }
            else
            {
                // The full edition needs a --demo-source= argument naming a demo save; without it,
                // the scenario throws before any check.
                string argument = Environment.GetCommandLineArgs().FirstOrDefault(a => a.StartsWith("--demo-source=", StringComparison.Ordinal));
                if (argument == null) throw new Exception("Full QA requires explicit compiled demo fixture");
                string source = Path.GetFullPath(argument.Substring("--demo-source=".Length));
                Check(File.Exists(source), "compiled demo source exists", output);
                string sourceText = File.ReadAllText(source);
                Directory.CreateDirectory(StudyDemo.ImportRoot);
                // The source text is written into ImportRoot. It must be the only entry, and it
                // must be at month 6.
                File.WriteAllText(Path.Combine(StudyDemo.ImportRoot, "dralaro.json"), sourceText);
                List<StudySaveEntry> entries = StudyDemo.ImportEntries();
                Check(entries.Count == 1 && entries[0].save.month == 6, "compiled demo save accepted by full player", output);
                StudySaveEntry record = StudyDemo.Import(entries[0]);
                Check(game.RequestLoadRecord(record), "full imports demo record", output);
                yield return Wait(() => !StudyLoading.Active && game.Phase == StudyPhase.Planning);
                // The imported town resumes at month 6 without the demo lock and with full
                // facilities.
                Check(game.Save.month == 6 && !game.Locked, "full edition resumes at October", output);
                Check(StudyDemo.CanBuild(BuildingKind.Racecourse), "full facilities retained", output);
                // The serialized save before the archive is browsed; rereading and skipping must
                // leave it identical.
                string faithful = JsonUtility.ToJson(game.Save);
                game.Hud.ShowStoryLibrary();
                yield return null;
                yield return CheckArchivedScenes(game, output);
                Control("ReadHomecoming").onClick.Invoke();
                Control("StorySkip").onClick.Invoke();
                yield return null;
                Check(game.Hud.StoryLibraryOpen && JsonUtility.ToJson(game.Save) == faithful,
                    "skipping a reread keeps save intact", output);
                game.Hud.CloseModal();
                // The compact 1280 x 720 checks wait until the resize has taken effect.
                Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
                yield return Wait(() => Screen.width == 1280 && Screen.height == 720);
                game.Hud.ShowStoryLibrary();
                Control("ReadHomecoming").onClick.Invoke();
                yield return null;
                // StoryNext is clicked through a raycast from its centre, proving the compact
                // layout leaves it uncovered. The speaker check that follows confirms the page
                // moved on.
                var next = Control("StoryNext");
                var es = EventSystem.current; var pointer = new PointerEventData(es);
                var targetRect = (RectTransform)next.transform;
                pointer.position = RectTransformUtility.WorldToScreenPoint(null, targetRect.TransformPoint(targetRect.rect.center));
                var hits = new List<RaycastResult>(); es.RaycastAll(pointer, hits);
                Check(hits.Count > 0 && hits[0].gameObject.GetComponentInParent<Button>() == next, "compact dialogue advance hit target", output);
                ExecuteEvents.ExecuteHierarchy(hits[0].gameObject, pointer, ExecuteEvents.pointerClickHandler);
                yield return Wait(() => !game.Hud.Canvas.GetComponentInChildren<StudyStoryCurtain>().Playing);
                yield return Shot(output, "story-compact");
                CheckReunionLayout(game, output);
                Check(game.Hud.Canvas.GetComponentsInChildren<TextMeshProUGUI>().Single(t => t.name == "DialogueSpeaker").text == "夏希",
                    "compact dialogue advances by pointer event", output);
                Control("StorySkip").onClick.Invoke(); game.Hud.CloseModal();
                yield return Shot(output, "street-compact");
                // The HUD construction button likewise receives a raycast-checked click and must
                // open the catalogue.
                var build = game.Hud.Canvas.GetComponentsInChildren<Button>().Single(b => b.name == "OpenCatalogue");
                es = EventSystem.current;
                var buildRect = (RectTransform)build.transform;
                pointer = new PointerEventData(es)
                {
                    position = RectTransformUtility.WorldToScreenPoint(null, buildRect.TransformPoint(buildRect.rect.center))
                };
                hits = new List<RaycastResult>(); es.RaycastAll(pointer, hits);
                Check(hits.Count > 0 && hits[0].gameObject.GetComponentInParent<Button>() == build, "compact HUD construction hit target exposed", output);
                ExecuteEvents.ExecuteHierarchy(hits[0].gameObject, pointer, ExecuteEvents.pointerClickHandler);
                yield return Shot(output, "guide-compact");
                Check(game.Hud.Canvas.GetComponentsInChildren<Button>().Any(b => b.name == "PlaceFacility" && b.interactable),
                    "compact catalogue opened from HUD pointer event", output);
                game.Hud.CloseModal();
                // The full edition accepts the seventh month and settles it once.
                Check(game.RequestOperateToResults(), "seventh month accepted in full", output);
                yield return Wait(() => game.Phase == StudyPhase.Results);
                Check(game.Save.month == 7 && game.Save.history.Count == 7, "seventh month settled once", output);
                yield return Shot(output, "ledger-compact");
                Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);
                yield return Wait(() => Screen.width == 1920 && Screen.height == 1080);
                yield return Shot(output, "imported-october");
                // The ledger shows exactly six month columns.
                Check(game.Hud.Canvas.GetComponentsInChildren<RectTransform>().Count(t => t.name.StartsWith("MonthColumn")) == 6,
                    "ledger displays last six months of actual profits", output);
                // Both the original source and the imported copy must still equal the text read
                // before the import.
                Check(File.ReadAllText(source) == sourceText &&
                    File.ReadAllText(Path.Combine(StudyDemo.ImportRoot, "dralaro.json")) == sourceText,
                    "demo sources unchanged", output);
                Check(StudyStorage.Load().month == 7, "full continuation persisted", output);
                Check(VisibleSpeakers(game) == 2, "monthly guest and finance guides", output);
                game.Hud.Canvas.GetComponentsInChildren<Button>().Single(b => b.name == "ResultLedger").onClick.Invoke();
                yield return Shot(output, "finance-detail");
                Check(game.Hud.Canvas.GetComponentsInChildren<Button>().Count(b => b.name.StartsWith("FinanceTab")) == 4,
                    "ledger detail retains four accounting tabs", output);
                game.Hud.CloseModal();
                game.Hud.ShowGuestReport(game.Last);
                yield return Shot(output, "guest-detail");
                game.Hud.CloseModal();
                // Only the isolated save is advanced; the demo files stay untouched.
                StudySave projected = StudyRules.Clone(game.Save);
                while (projected.month < 32) StudyRules.Apply(projected, StudyRules.Forecast(projected));
                // The clone above was advanced by one forecast and apply per month until month 32,
                // which from month 7 is 25 applications. projected stays at 32 for the ending
                // below; this second copy gets cash raised to at least 1,000,000, keeping any
                // higher balance.
                StudySave second32 = StudyRules.Clone(projected);
                second32.cash = Math.Max(second32.cash, 1_000_000);
                StudyStorage.Save(second32);
                game.LoadGame(); yield return null;
                // A loaded month-32 save must not yet hold the final-quarter letter.
                Check(!game.Save.storyEvents.reports.Any(r => r.id == "final-quarter"),
                    "no final-quarter letter before month 33 settles", output);
                Check(game.RequestOperateToResults(), "month 33 settles through the normal results path", output);
                yield return Wait(() => game.Phase == StudyPhase.Results);
                BusinessReport[] letters = game.Save.storyEvents.reports.Where(r => r.id == "final-quarter").ToArray();
                // Settling month 33 must create exactly one letter, dated 32.
                Check(game.Save.month == 33 && letters.Length == 1 && letters[0].month == 32,
                    "one dated letter for the approaching final quarter", output);
                // A clone with schema 2 and the letter removed imitates an older save. Normalize,
                // run twice, must restore the letter exactly once from settled history, so
                // repeating it does not duplicate.
                StudySave backfill = StudyRules.Clone(game.Save);
                backfill.storyEvents.schema = 2;
                backfill.storyEvents.reports.RemoveAll(r => r.id == "final-quarter");
                StoryRules.Normalize(backfill);
                StoryRules.Normalize(backfill);
                Check(backfill.storyEvents.reports.Count(r => r.id == "final-quarter" && r.month == 32) == 1,
                    "existing town recovers final-quarter story exactly once from settled history", output);
                game.Hud.Canvas.GetComponentsInChildren<Button>().Single(b => b.name == "ResultStory").onClick.Invoke();
                // FirstOrDefault and ?. let a missing letter button through silently, leaving the
                // standing check to fail.
                Button letter = game.Hud.Canvas.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == "OpenMonthlyStory" &&
                    b.GetComponentInChildren<TextMeshProUGUI>().text == letters[0].title);
                letter?.onClick.Invoke();
                Check(Standing(game) == "KotoneStandingNormal", "last quarter opens with Kotone before the final assessment", output);
                Control("StoryNext").onClick.Invoke();
                Check(Standing(game) == null, "owner remembers first review", output);
                Control("StoryNext").onClick.Invoke();
                Check(Standing(game) == "KotoneStandingSmile", "Kotone kept the first assessment", output);
                Control("StoryNext").onClick.Invoke();
                // The chooser is closed only when the letter was opened through it.
                if (letter != null)
                    game.Hud.Canvas.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == "CloseMonthlyStories")?.onClick.Invoke();
                // Recording the same month's reports again must not add a second letter.
                game.RecordMonthlyReports(game.Last);
                Check(game.Save.storyEvents.reports.Count(r => r.id == "final-quarter") == 1,
                    "revisiting reports adds no duplicate final-quarter story", output);
                while (projected.month < 35) StudyRules.Apply(projected, StudyRules.Forecast(projected));
                // projected has been carried from 32 to 35. beforeFinal keeps that state, and
                // projected receives one more month, becoming the final settled record that is
                // saved and loaded.
                StudySave beforeFinal = StudyRules.Clone(projected);
                StudyRules.Apply(projected, StudyRules.Forecast(projected));
                StudyStorage.Save(projected);
                game.LoadGame(); yield return null;
                // Loading the final record must land in the ending phase with one visible report
                // portrait.
                Check(game.Phase == StudyPhase.Ending && VisibleSpeakers(game) == 1,
                    "three-year result uses its speaker", output);
                yield return Shot(output, "three-year-ending");
                yield return ChampionMorningChecks(game, projected, beforeFinal, output);
            }
        }

        // A menu story repeats script only; the save's story progress is restored afterwards.
        static IEnumerator CheckArchivedScenes(StudyGame game, string output)
        {
            // Rereads each archived story from the menu and checks every page's speaker, portrait
            // and text fit. Story progress is swapped for a JSON copy before reports are added.
            // The finally restores the original and reopens the library, so reading leaves the
            // save's history as it was.
            void Press(string id) =>
                game.Hud.Canvas.GetComponentsInChildren<Button>().Single(b => b.name == id).onClick.Invoke();
            void OpenReport(string id) =>
                game.Hud.Canvas.GetComponentsInChildren<RectTransform>().Single(t => t.name == "BusinessRecord_" + id)
                    .GetComponentsInChildren<Button>().Single(b => b.name == "ReadReport").onClick.Invoke();
            // Spaces are removed so the position compares as, for example, "2/3".
            string Position() =>
                game.Hud.Canvas.GetComponentsInChildren<TextMeshProUGUI>().Single(t => t.name == "StoryPosition").text.Replace(" ", "");

            // Each pair is a report id and a string with one character per page. Its length is the
            // page count, and each character selects the expected speaker through the mapping in
            // the page loop.
            var expectations = new[]
            {
                ("reception-practice", "夏主琴夏"), ("first-guest", "夏主夏"), ("first-review", "琴夏主琴"),
                ("first-anniversary", "夏主琴夏"), ("final-quarter", "琴主琴"), ("bus-arrival", "夏琴夏"),
                ("idol-meeting", "琴夏琴"), ("footbath-socks", "夏琴夏"), ("office-nameplate", "琴主琴"),
                ("first-operating-profit", "夏主夏"), ("operating-deficit", "主琴夏"), ("detached-room", "琴夏琴"),
                ("anime-visitors", "夏琴夏"), ("airship-view", "琴夏琴"), ("watermill-lunch", "主夏主"),
                ("solar-tradeoff", "琴主")
            };
            var events = game.Save.storyEvents;
            game.Save.storyEvents = JsonUtility.FromJson<StoryEventProgress>(JsonUtility.ToJson(events));
            try
            {
                // These two ids must already be present in the imported progress, not added here.
                Check(events.reports.Any(r => r.id == "first-guest") &&
                    events.reports.Any(r => r.id == "first-review"),
                    "first stays and first review carried into full archive from actual demo accounting", output);
                // Ordinary report calculations supply the remaining archive entries.
                foreach (var item in expectations)
                    BusinessReports.Remember(game.Save.storyEvents, BusinessReports.Create(item.Item1, game.Save));
                // The library is shown and the save serialized only after the reports are added,
                // so the final comparison covers reading, not those additions.
                game.Hud.ShowStoryLibrary();
                string faithful = JsonUtility.ToJson(game.Save);
                foreach ((string id, string sequence) in expectations)
                {
                    OpenReport(id);
                    yield return null;
                    for (int page = 0; page < sequence.Length; page++)
                    {
                        char code = sequence[page];
                        string speaker = code == '夏' ? "夏希" : code == '琴' ? "琴音" : "主人公";
                        string standing = Standing(game);
                        var text = game.Hud.Canvas.GetComponentsInChildren<TextMeshProUGUI>();
                        // A page passes when the position reads page/total, such as "2/3", the
                        // speaker matches the code, no report portrait shows, and the standing
                        // figure fits. For the third code that means no standing figure; otherwise
                        // a texture whose name starts with the matching prefix.
                        bool deliberate = Position() == (page + 1) + "/" + sequence.Length &&
                            text.Single(t => t.name == "DialogueSpeaker").text == speaker &&
                            VisibleSpeakers(game) == 0 &&
                            (code == '主' ? standing == null : standing != null &&
                            standing.StartsWith(code == '夏' ? "NatsukiStanding" : "KotoneStanding"));
                        Check(deliberate, $"{id} speaker and portrait page {page + 1}", output);
                        var line = text.Single(t => t.name == "DialogueLine");
                        line.ForceMeshUpdate();
                        bool readable = !string.IsNullOrWhiteSpace(line.text) && !line.isTextOverflowing;
                        Check(readable, $"{id} readable page {page + 1}", output);
                        // Inspect the preceding page, then return to the current one.
                        if (page == 1)
                        {
                            if (id == "first-guest") yield return Shot(output, "first-guest-story");
                            Press("StoryPrev");
                            Check(Position() == "1/" + sequence.Length, $"{id} previous page", output);
                            Press("StoryNext");
                        }
                        // Advancing past the last page must return to the archive.
                        Press("StoryNext"); yield return null;
                    }
                    Check(game.Hud.StoryLibraryOpen, id + " returns to archive", output);
                }
                OpenReport("first-guest");
                Press("StorySkip"); yield return null;
                Check(game.Hud.StoryLibraryOpen, "skipping returns to archive", output);
                // month-finance-0 is an ordinary report: it shows no standing figure and exactly
                // one portrait beside the text.
                OpenReport("month-finance-0");
                yield return null;
                Check(Standing(game) == null && VisibleSpeakers(game) == 1,
                    "ordinary month report retains one face beside the text", output);
                yield return Shot(output, "report-reading");
                // Going back from the report must stay in the library, and the save JSON must
                // equal the snapshot taken after the reports were added.
                game.Hud.ToggleMenu();
                yield return null;
                Check(game.Hud.StoryLibraryOpen && JsonUtility.ToJson(game.Save) == faithful,
                    "reading, skipping and revisiting do not change the town or its reports", output);
            }
            finally
            {
                game.Save.storyEvents = events;
                game.Hud.ShowStoryLibrary();
            }
        }

        /// <summary>
        /// Full edition only. A new save holding 50,000,000 cash is projected to month 35 and one
        /// month further, then handed to ChampionMorningChecks as the final record and the state
        /// just before it.
        /// </summary>
        static IEnumerator EndingDialogueCheck(StudyGame game, string output)
        {
            Check(StudyStorage.IsIsolated && !StudyDemo.Enabled, "isolated full ending check", output);
            game.StoryAutoplayEnabled = false;
            StudySave champion = StudySave.New(2703);
            champion.cash = 50_000_000;
            while (champion.month < 35)
                StudyRules.Apply(champion, StudyRules.Forecast(champion));
            StudySave contract = StudyRules.Clone(champion);
            StudyRules.Apply(contract, StudyRules.Forecast(contract));
            yield return ChampionMorningChecks(game, contract, champion, output);
        }

        // Begins from the settled record and exercises the nonwinner and champion epilogues.
        static IEnumerator ChampionMorningChecks(
            StudyGame game, StudySave final, StudySave beforeFinal, string output)
        {
            // Starts from final and beforeFinal and loads several variants through storage: Reload
            // saves a variant and calls LoadGame, and a frame is yielded before the HUD is
            // inspected. It then settles a real last month into a champion and walks the epilogue,
            // its town view and a compact replay.
            Button Control(string id) => game.Hud.Canvas.GetComponentsInChildren<Button>().SingleOrDefault(b => b.name == id);
            string Speaker() => game.Hud.Canvas.GetComponentsInChildren<TextMeshProUGUI>().Single(t => t.name == "DialogueSpeaker").text;
            void Reload(StudySave save)
            {
                StudyStorage.Save(save);
                game.LoadGame();
            }

            // The winner clone clamps cash to zero or more and gives every assessment from month
            // 33 on six scores of 100. The nonwinner clone sets the same assessments to six zeros.
            StudySave winner = StudyRules.Clone(final);
            winner.cash = Math.Max(0, winner.cash);
            foreach (MonthReport report in winner.history.Where(r => r.month >= 33))
                report.assessment.points = Enumerable.Repeat(100, 6).ToArray();
            StudySave nonwinner = StudyRules.Clone(winner);
            foreach (MonthReport report in nonwinner.history.Where(r => r.month >= 33))
                report.assessment.points = new int[6];
            Reload(nonwinner);
            yield return null;
            Check(Control("EndingTitle") != null && Control("EndingStory") != null, "official nonwinner can open next morning", output);
            string unchanged = JsonUtility.ToJson(game.Save);
            Control("EndingStory").onClick.Invoke();
            // Nine pages with one speaker label each; StoryNext is clicked after each check, and
            // after the last the town view must offer its return button.
            foreach (string speaker in new[] { "夏希", "主人公", "夏希", "琴音", "夏希", "琴音", "主人公", "琴音", "夏希" })
            {
                Check(Speaker() == speaker, "nonwinner dialogue: " + speaker, output);
                Control("StoryNext").onClick.Invoke();
            }
            Check(Control("TownToResults") != null, "nonwinner sees own town", output);
            Control("TownToResults").onClick.Invoke();
            Check(Control("EndingStory") != null && JsonUtility.ToJson(game.Save) == unchanged,
                "nonwinner returns to result without altering save", output);
            StudySave deficit = StudyRules.Clone(winner);
            // Cash of -1 keeps rank one but must still lead to the nonwinner story.
            deficit.cash = -1;
            Reload(deficit);
            yield return null;
            Check(InnCompetition.Review(game.Save).Player.rank == 1 && Control("EndingStory") != null,
                "rank one with negative funds gets nonwinner story", output);
            Control("EndingStory").onClick.Invoke();
            Check(Speaker() == "夏希", "deficit opens nonwinner conversation", output);
            Control("StorySkip").onClick.Invoke();
            StudySave unassessed = StudyRules.Clone(winner);
            // With no assessment on the last record, the title button stays and the epilogue entry
            // is absent.
            unassessed.history.Last().assessment = null;
            Reload(unassessed);
            yield return null;
            Check(Control("EndingTitle") != null && Control("EndingStory") == null,
                "missing final assessment cannot open epilogue", output);
            // A survival save with 500,000,000 cash and forced scores of 100 every month is played
            // until SurvivalRules.Ended. Its outcome must be Winner, and only the survival ending
            // may show.
            StudySave survival = SurvivalRules.New(771);
            survival.cash = 500_000_000;
            while (!SurvivalRules.Ended(survival))
            {
                MonthReport report = StudyRules.Forecast(survival);
                report.assessment.points = Enumerable.Repeat(100, 6).ToArray();
                StudyRules.Apply(survival, report);
            }
            Check(survival.survival.outcome == SurvivalOutcome.Winner, "survival fixture reaches tournament victory", output);
            Reload(survival);
            yield return null;
            Check(Control("SurvivalTitle") != null && Control("EndingStory") == null,
                "survival winner keeps tournament ending", output);
            foreach (MonthReport report in beforeFinal.history.Where(r => r.month >= 33))
                report.assessment.points = Enumerable.Repeat(100, 6).ToArray();
            // beforeFinal also receives 100s from month 33 on and 50,000,000 cash, so settling the
            // last month with forced scores must produce the champion.
            beforeFinal.cash = 50_000_000;
            Reload(beforeFinal);
            yield return null;
            Check(game.Phase == StudyPhase.Planning && game.RequestStartMonth(), "open last operating month", output);
            // The pending month's scores are forced to 100 before settlement.
            game.Pending.assessment.points = Enumerable.Repeat(100, 6).ToArray();
            Check(game.RequestSettle(), "settle final test scores", output);
            yield return Wait(() => game.Phase == StudyPhase.Results);
            game.NextMonth();
            yield return null;
            Check(game.Phase == StudyPhase.Ending && InnCompetition.Champion(game.Save) && Control("EndingStory") != null,
                "qualified saved final shows epilogue entry", output);
            Camera view = game.World.Camera;
            // Counted before the story, so the count after the town view can be compared with it.
            int signs = OperationSigns();
            Check(signs > 0, "fixture contains visible operation signs", output);
            yield return Shot(output, "champion-award");
            // Camera position, orthographic size and interior flag are recorded; after the town
            // view they must be restored within .01.
            Vector3 position = view.transform.position;
            float size = view.orthographicSize;
            bool interior = game.World.Interior;
            string faithful = JsonUtility.ToJson(game.Save);
            Control("EndingStory").onClick.Invoke();
            yield return null;
            Check(Speaker() == "琴音" && Standing(game) == "KotoneStandingSmile" && VisibleSpeakers(game) == 0,
                "morning bridge decision", output);
            yield return Shot(output, "champion-morning");
            // StoryNext followed by StoryPrev checks that moving back a page restores the earlier
            // speaker.
            Control("StoryNext").onClick.Invoke();
            Check(Speaker() == "夏希" && Standing(game) == "NatsukiStandingSmile", "Natsuki answers the bridge news", output);
            Control("StoryPrev").onClick.Invoke();
            Check(Speaker() == "琴音", "previous page", output);
            foreach (string speaker in new[] { "夏希", "琴音", "主人公", "琴音", "夏希", "主人公", "夏希" })
            {
                Control("StoryNext").onClick.Invoke();
                Check(Speaker() == speaker, "champion dialogue: " + speaker, output);
            }
            yield return null;
            // The doorway scene is optional. With the resource present, the scenery must use it
            // and no standing figure shows; without it, the scenery falls back to Title/OnsenDay
            // with NatsukiStandingShy standing.
            Texture2D doorway = Resources.Load<Texture2D>("StoryScenery/ChampionMorning");
            RawImage scenery = game.Hud.Canvas.GetComponentsInChildren<RawImage>().Single(x => x.name == "Scenery");
            Check(Speaker() == "夏希" &&
                scenery.texture == (doorway != null ? doorway : Resources.Load<Texture2D>("Title/OnsenDay")) &&
                Standing(game) == (doorway == null ? "NatsukiStandingShy" : null) && VisibleSpeakers(game) == 0,
                "doorway art and portrait match installed illustration", output);
            yield return Shot(output, "champion-doorway");
            Control("StoryNext").onClick.Invoke();
            yield return null;
            Check(Control("TownToResults") != null && !game.World.Interior, "live town exterior", output);
            // During the town view the sign objects must not be active, so none are counted;
            // afterwards the original count must return.
            Check(OperationSigns() == 0, "no floating business signs over town", output);
            yield return Shot(output, "champion-town");
            // The town view returns by itself after a while; the wait ends when the epilogue
            // button reappears.
            yield return Wait(() => Control("EndingStory") != null);
            Check(Vector3.Distance(position, view.transform.position) < .01f && Mathf.Abs(size - view.orthographicSize) < .01f &&
                interior == game.World.Interior, "timed return restores camera", output);
            Check(OperationSigns() == signs, "operation signs restored after town view", output);
            Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
            yield return Wait(() => Screen.width == 1280 && Screen.height == 720);
            Control("EndingStory").onClick.Invoke();
            // At 1280 x 720, eight StoryNext clicks from the first page reach the town view again,
            // where the finish button is clicked through a raycast.
            for (int page = 0; page < 8; page++) Control("StoryNext").onClick.Invoke();
            yield return null;
            Button finish = Control("TownToResults");
            EventSystem events = EventSystem.current;
            var finishRect = (RectTransform)finish.transform;
            var pointer = new PointerEventData(events)
            {
                position = RectTransformUtility.WorldToScreenPoint(null, finishRect.TransformPoint(finishRect.rect.center))
            };
            var hits = new List<RaycastResult>();
            events.RaycastAll(pointer, hits);
            // Logs the hit objects before the Check, so a failing run shows what covered the
            // button.
            if (hits.Count == 0 || hits[0].gameObject.GetComponentInParent<Button>() != finish)
                Debug.LogWarning("Town return hit at " + pointer.position + ": " + string.Join(", ", hits.Select(h => h.gameObject.name)));
            Check(hits.Count > 0 && hits[0].gameObject.GetComponentInParent<Button>() == finish, "town finish hit target", output);
            ExecuteEvents.ExecuteHierarchy(hits[0].gameObject, pointer, ExecuteEvents.pointerClickHandler);
            Check(Control("EndingStory") != null, "pointer returns from town without waiting", output);
            Control("EndingStory").onClick.Invoke();
            Control("StorySkip").onClick.Invoke();
            Check(Control("EndingStory") != null, "skip returns directly to result", output);
            // Back on the first page must return to the result screen.
            Control("EndingStory").onClick.Invoke();
            game.Hud.ToggleMenu();
            Check(Control("EndingStory") != null, "back on first page returns to result", output);
            // The whole epilogue, town view and replay must leave the serialized save unchanged.
            Check(faithful == JsonUtility.ToJson(game.Save), "viewing and replay do not change business or save", output);
            game.LoadGame();
            yield return null;
            Check(Control("EndingStory") != null, "winning record reopens and can replay", output);
        }

        /// <summary>
        /// Counts active Transforms under the object found by this exact name whose names start
        /// with the sign prefix; GetComponentsInChildren skips inactive ones. If no such active
        /// object exists, Find returns null and the call throws, ending the run as a failure.
        /// </summary>
        static int OperationSigns()
        {
            return GameObject.Find("研究版の建物").GetComponentsInChildren<Transform>()
                .Count(t => t.name.StartsWith("営業状態の札 #"));
        }
    }
}
