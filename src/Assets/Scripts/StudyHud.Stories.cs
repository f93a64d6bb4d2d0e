/*
 * Plays story dialogue and shows short, non-blocking reactions to newly built facilities. The
 * story methods wrap their content in DialogueBeat arrays and pass them to ShowDialogue together
 * with a completion callback and a back callback. Construction reaction lines are queued per
 * building kind and shown one at a time in a panel that lets clicks pass through.
 * TickConstructionReaction is the only method that counts down reactionSeconds, in unscaled time,
 * and moves on to the next line, so it has to be called repeatedly for the queue to advance.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo
{
    public sealed partial class StudyHud : MonoBehaviour
    {
        // ---------------- Story events ----------------

        // 小話を再生する。recollection があれば記録からの読み返し：読み終え・読み飛ばしの後は back（記録）へ戻る。
        void ShowEventBeats(string title, DialogueBeat[] beats, Action done, Action back, string finish, DialogueBeat[] recollection)
        {
            bool reread = recollection != null;
            // Finish is passed both as the completion callback and as the final argument of
            // ShowDialogue. Either way, done runs first and, on a reread, back runs after it.
            void Finish() { done?.Invoke(); if (reread) back?.Invoke(); }
            ShowDialogue(title, reread ? recollection : beats, Finish, back, finish ?? (reread ? "記録へ戻る" : "閉じる"), null, Finish);
        }

        void ShowBusinessReport(BusinessReport report, Action back)
        {
            // Only the report with id "bus-arrival" uses the foothill setting; every other report
            // is set in the guest room.
            bool foothill = report.id == "bus-arrival";
            var beat = new DialogueBeat(foothill ? "麓のバス停" : "宿での報告", foothill ? "Foothill" : "GuestRoom", report.speaker, report.text, report.expression);
            // back is passed as both the completion and the back callback, so any way out returns
            // to the record.
            ShowDialogue(report.title + "　" + StudyRules.Date(report.month), new[] { beat }, back, back, "記録へ戻る");
        }

        /// <summary>
        /// Both finishing and going back return to the story library.
        /// </summary>
        void OpenHomecoming() => ShowHomecoming(ShowStoryLibrary, ShowStoryLibrary, "記録へ戻る");

        /// <summary>
        /// Passes true only when the ending report's id is "ending-champion".
        /// </summary>
        void OpenEndingStory() => ShowFinalMorning(BusinessReports.Ending(game.Save).id == "ending-champion");

        // ---------------- Construction reactions ----------------

        float reactionHeight; // 札の高さ。幅・文字の大きさ・行が変わったときだけ測り直す。

        // 初めて建てた施設への、夏希と琴音のひとこと。建てた順に一行ずつ、操作を妨げない札で出す。
        public void QueueConstructionReaction(BuildingKind kind)
        {
            // Building kinds without reaction lines queue nothing.
            if (!ConstructionReactions.ByKind.TryGetValue(kind, out var lines)) return;
            foreach (var line in lines) constructionLines.Enqueue((kind, line));
            // Starts showing right away only when nothing is on screen. Otherwise the new lines
            // wait until the current one times out.
            if (reactionSeconds <= 0f) NextConstructionReaction();
        }

        public void ClearConstructionReactions()
        {
            constructionLines.Clear();
            reactionSeconds = 0f;
            if (reactionPanel != null) reactionPanel.gameObject.SetActive(false);
        }

        void NextConstructionReaction()
        {
            // An empty queue resets the timer and hides the panel.
            if (constructionLines.Count == 0) { ClearConstructionReactions(); return; }
            var (kind, line) = constructionLines.Dequeue();
            // The panel and its parts are built once on first use and reused for every later line.
            if (reactionPanel == null)
            {
                reactionPanel = Rect("ConstructionReaction", root, new Vector2(.5f, 0), new Vector2(.5f, 0), new Vector2(-340, 195), new Vector2(340, 300));
                var background = reactionPanel.gameObject.AddComponent<Image>();
                // The background is not a raycast target, and the CanvasGroup below blocks no
                // raycasts, so clicks pass through the panel to the game.
                background.color = new Color(.080f, .150f, .140f, .900f); background.raycastTarget = false;
                var group = reactionPanel.gameObject.AddComponent<CanvasGroup>();
                group.blocksRaycasts = false; group.interactable = false;
                reactionFace = ReportPortrait(reactionPanel, new Vector2(0, .5f), new Vector2(8, -46), 92);
                reactionName = Text("ReactionSpeaker", reactionPanel, "", new Vector2(0, 1), Vector2.one, new Vector2(20, -34), new Vector2(-20, -9), 19, TravelGold, TextAlignmentOptions.TopLeft);
                reactionName.fontStyle = FontStyles.Bold;
                reactionText = Text("ReactionLine", reactionPanel, "", Vector2.zero, Vector2.one, new Vector2(20, 10), new Vector2(-20, -40), 21, Color.white, TextAlignmentOptions.TopLeft);
                reactionText.lineSpacing = 0; reactionText.enableAutoSizing = false;
            }
            SetReportPortrait(reactionFace, line.Speaker, line.Face);
            // The text indent leaves room for the portrait only when one is shown.
            reactionInset = reactionFace.enabled ? 112 : 20;
            reactionName.text = line.Speaker + "\u3000／\u3000" + StudyRules.Def(kind).name;
            reactionText.text = line.Text;
            // Zeroing the cached width and font size forces the next tick to measure the new text
            // again.
            reactionWidth = reactionPoints = 0f;
            // Display time is 2.5s plus 0.09s per character, clamped to 4..8. A 20-character line
            // gets 4.3s, a 10-character line is raised to 4s, and an 80-character line is capped
            // at 8s.
            reactionSeconds = Mathf.Clamp(2.5f + line.Text.Length * .09f, 4f, 8f);
            // Ticks at once so the panel is laid out in the same frame the line changes.
            TickConstructionReaction();
        }

        void TickConstructionReaction()
        {
            if (reactionPanel == null) return;
            // While a modal is open, loading is running or the title is up, the panel is hidden
            // and the early return skips the countdown, which pauses the line.
            bool visible = reactionSeconds > 0f && !ModalOpen && !StudyLoading.Active && game.Phase != StudyPhase.Title;
            reactionPanel.gameObject.SetActive(visible);
            if (!visible) return;
            float width = Mathf.Min(720f, root.rect.width - 60f);
            if (width != reactionWidth || reactionPoints != StudyPreferences.DialoguePoints)
            {
                reactionWidth = width; reactionPoints = StudyPreferences.DialoguePoints; reactionText.fontSize = reactionPoints;
                reactionName.rectTransform.offsetMin = new Vector2(reactionInset, -34);
                reactionText.rectTransform.offsetMin = new Vector2(reactionInset, 10);
                // The height is the text's preferred height at the available width plus 58 for the
                // name and padding, and never less than 107.
                reactionHeight = Mathf.Max(107f, reactionText.GetPreferredValues(reactionText.text, width - reactionInset - 20f, float.PositiveInfinity).y + 58f);
            }
            // The panel sits 12 units above the business subtitle while that is busy and visible,
            // and otherwise at 195.
            float bottom = BusinessSubtitleBusy && businessSubtitle != null && businessSubtitle.gameObject.activeSelf ? businessSubtitle.offsetMax.y + 12f : 195f;
            reactionPanel.offsetMin = new Vector2(-width / 2f, bottom);
            reactionPanel.offsetMax = new Vector2(width / 2f, bottom + reactionHeight);
            reactionPanel.SetAsLastSibling();
            // Uses unscaled time so the countdown still runs when the time scale is 0.
            reactionSeconds -= Time.unscaledDeltaTime;
            if (reactionSeconds <= 0f) NextConstructionReaction();
        }
    }
}
