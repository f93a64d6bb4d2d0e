/*
 * Builds two StudyHud modals. One replays a stored business report and then returns to the story
 * library at the same scroll position. The other is a loan form that previews the repayment
 * schedule for the entered amount and borrows through game.Borrow.
 */
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DralaRo
{
    public sealed partial class StudyHud : MonoBehaviour
    {
        void ShowStoredBusinessReport(BusinessReport report, DialogueBeat[] conversation)
        {
            // 筆文ビューアーで改行やスクロールを表示している間も、読んでいる紙面へ戻す。
            var scroll = content.GetComponentInParent<ScrollRect>();
            // Read before ShowDialogue replaces the view, so the rebuilt library can scroll back
            // to the same place.
            float position = scroll.verticalNormalizedPosition;
            // The bus-arrival report plays at the foothill and any other report in the guest room;
            // a supplied conversation replaces this single beat.
            bool foothill = report.id == "bus-arrival";
            DialogueBeat stage = new DialogueBeat(
                foothill ? "麓のバス停" : "宿での報告",
                foothill ? "Foothill" : "GuestRoom",
                report.speaker,
                report.text,
                report.expression,
                null);
            ShowDialogue(
                report.title,
                conversation ?? new[] { stage },
                () =>
                {
                    ShowStoryLibrary();
                    // Both callbacks rebuild the library, then force a layout pass so
                    // BusinessReportScroll has its size before its position is restored.
                    Canvas.ForceUpdateCanvases();
                    modal.GetComponentsInChildren<ScrollRect>().First(v => v.name == "BusinessReportScroll").verticalNormalizedPosition = position;
                },
                () =>
                {
                    ShowStoryLibrary();
                    Canvas.ForceUpdateCanvases();
                    modal.GetComponentsInChildren<ScrollRect>().First(v => v.name == "BusinessReportScroll").verticalNormalizedPosition = position;
                },
                "記録へ戻る");
        }

        void ShowTownLoan(long limit)
        {
            StudySave s = game.Save;
            string unavailable = s.difficulty == EconomyDifficulty.Tailwind ? "追い風モードでは借入できません。"
                : (limit == 0 ? "今月の売上見込が0円のため借入できません。" : "");
            OpenModal("融資を受ける", 1230, 760);
            TMP_InputField input = MakeInput(content);
            TextMeshProUGUI terms = MakeText(content, "");
            Button confirm = null;
            MakeButton(content, "半額", () =>
            {
                input.text = (limit / 2).ToString();
            });
            MakeButton(content, "上限額", () =>
            {
                input.text = limit.ToString();
            });
            input.onValueChanged.AddListener(entry =>
            {
                bool parsed = long.TryParse(entry, out long amount);
                bool valid = parsed && amount > 0 && amount <= limit;
                // Confirm is enabled only for 1 to limit while the game is unlocked and no
                // unavailable reason applies; under Tailwind the terms still show, with the reason
                // appended.
                confirm.interactable = valid && !game.Locked && unavailable == "";
                if (!valid)
                    terms.text = limit == 0 ? "今月の売上見込が0円のため借入できません。" : "1円から上限額までで入力してください。";
                else
                {
                    long remain = amount;
                    long interest = 0;
                    long last = 0;
                    int n = 0;
                    // Simulates at most six payments. Each adds 1% of the balance before that
                    // payment, truncated, so 10,000 adds 100 and 199 adds 1. The loop stops early
                    // once the balance is cleared, and n is the payment count used for the end
                    // date.
                    while (remain > 0 && n < 6)
                    {
                        long due = TownLoan.Payment(amount, n++);
                        long added = remain / 100;
                        interest += added;
                        last = due + added;
                        remain -= due;
                    }
                    // The first payment is recomputed with amount / 100 as interest, because the
                    // balance at iteration 0 is still the full amount.
                    terms.text = "月利 1%（残高に適用）　／　" + n + "回返済\n"
                        + "初回 " + Money(TownLoan.Payment(amount, 0) + amount / 100) + "　→　最終回 " + Money(last)
                        + "\n利息合計 " + Money(interest) + "　／　返済総額 " + ((decimal)amount + interest).ToString("#,0") + " 円\n"
                        + "完済予定　" + StudyRules.Date(s.month + n - 1)
                        + (unavailable == "" ? "" : "\n" + unavailable);
                }
            });
            confirm = MakeButton(content, "借りる", () =>
            {
                if (!long.TryParse(input.text, out long requested)) return;
                // Either outcome rebuilds this modal; after a successful loan, the borrowed amount
                // is passed as the new limit.
                if (game.Borrow(requested))
                    ShowTownLoan(requested);
                else
                    ShowTownLoan(limit);
            }, 190, 48);
            MakeButton(content, "閉じる", () =>
            {
                CloseModal();
                Refresh();
            });
            // Set last, so onValueChanged fires after confirm exists and fills in the terms and
            // button state for half the limit.
            input.text = (limit / 2).ToString(CultureInfo.InvariantCulture);
        }
    }
}
