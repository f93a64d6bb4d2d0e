/*
 * Builds the racecourse screen and the relocation dialog. ShowRacecourse lays out the course view,
 * the horse card and the stake buttons, keeping its state in the race* fields. RefreshRacing then
 * recomputes the highlights, enabled states and texts from the save and this month's result.
 * BuyRaceTicket bets through game.BetRace and starts playback. TickRacing reveals the outcome once
 * the view reports the race complete, and CloseRacing destroys the view and drops the references.
 * ShowRelocation keeps the candidate position and facing in locals captured by its buttons, and
 * game.CanRelocate rechecks them after every change.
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
        // ---------- Racecourse: one win ticket a month, watched on the course view ----------
        void ShowRacecourse(int buildingId)
        {
            // The screen is not available on the title screen or while loading.
            if (game.Phase == StudyPhase.Title || StudyLoading.Active) return;
            RectTransform panel = Modal("競馬場　レース・馬券", 1240, 820);
            // raceReceipt holds this month's existing bet, if any. When present, the view jumps
            // straight to the finished race and the outcome is shown at once.
            raceOpen = true; raceBuilding = buildingId; raceFinishedShown = false; raceReceipt = RacingRules.Current(game.Save);
            // The chosen horse and stake persist between openings, so they are clamped back into
            // range.
            raceHorse = Mathf.Clamp(raceHorse, 0, RacingRules.HorseCount - 1); raceStakeIndex = Mathf.Clamp(raceStakeIndex, 0, RacingRules.Stakes.Length - 1);
            RectTransform screen = Panel("RaceScreen", panel, new Vector2(0, 1), new Vector2(0, 1), new Vector2(30, -476), new Vector2(702, -98), Ink);
            RawImage image = Rect("RaceView", screen, Vector2.zero, Vector2.one, new Vector2(4, 4), new Vector2(-4, -4)).gameObject.AddComponent<RawImage>();
            raceView = image.gameObject.AddComponent<StudyRacecourseView>();
            raceView.Create(uiFont ?? game.Font);
            if (raceReceipt != null) { raceView.ShowFinished(raceReceipt); raceFinishedShown = true; }
            raceSummary = Text("RaceSummary", panel, "", new Vector2(0, 1), new Vector2(0, 1), new Vector2(30, -600), new Vector2(702, -486), 19, Ink, TextAlignmentOptions.TopLeft);
            Text("RaceCardTitle", panel, "出 走 表　単勝", new Vector2(0, 1), Vector2.one, new Vector2(730, -134), new Vector2(-30, -96), 22, Green).fontStyle = FontStyles.Bold;
            RaceEntry[] card = RacingRules.Card(game.Save);
            raceHorseButtons = new Button[card.Length];
            for (int i = 0; i < card.Length; i++)
            {
                // Horse rows are 62 px apart and 56 px tall, so horse 0 spans y -142 to -198.
                int horse = i; float top = -142 - i * 62;
                // Odds are stored in tenths: 35 is shown as 3.5倍.
                raceHorseButtons[i] = Button("RaceHorse" + i, panel, $"{card[i].number}  {card[i].name}　{card[i].oddsTenths / 10f:0.0}倍　{card[i].form}",
                    new Vector2(0, 1), Vector2.one, new Vector2(730, top - 56), new Vector2(-30, top), () => { raceHorse = horse; RefreshRacing(); });
            }
            long[] stakes = RacingRules.Stakes;
            raceStakeButtons = new Button[stakes.Length];
            for (int i = 0; i < stakes.Length; i++)
            {
                // Stake buttons are 154 px wide and 162 px apart, starting at x 730.
                int stake = i; float left = 730 + i * 162;
                raceStakeButtons[i] = Button("RaceStake" + i, panel, StudyRules.Money(stakes[i]), new Vector2(0, 1), new Vector2(0, 1),
                    new Vector2(left, -578), new Vector2(left + 154, -522), () => { raceStakeIndex = stake; RefreshRacing(); });
            }
            raceChoice = Text("RaceChoice", panel, "", new Vector2(0, 1), Vector2.one, new Vector2(730, -650), new Vector2(-30, -586), 18, Ink, TextAlignmentOptions.TopLeft);
            raceStatus = Text("RaceStatus", panel, "", Vector2.zero, new Vector2(1, 0), new Vector2(30, 84), new Vector2(-30, 126), 17, Green, TextAlignmentOptions.MidlineLeft);
            Button("CloseRacecourse", panel, "戻る", Vector2.zero, Vector2.zero, new Vector2(30, 24), new Vector2(220, 72), () => { CloseModal(); Refresh(); });
            // Lets the view jump to the end of a race in progress.
            raceSkip = Button("SkipRace", panel, "結果まで進める", new Vector2(.5f, 0), new Vector2(.5f, 0), new Vector2(-150, 24), new Vector2(150, 72), () => { raceView?.Skip(); });
            raceStart = Button("BuyRaceTicket", panel, "この馬券を買う　→", new Vector2(1, 0), new Vector2(1, 0), new Vector2(-350, 24), new Vector2(-30, 72), BuyRaceTicket, true, Vermilion);
            RefreshRacing();
        }
        void RefreshRacing()
        {
            if (!raceOpen) return;
            RaceEntry[] card = RacingRules.Card(game.Save);
            long stake = RacingRules.Stakes[raceStakeIndex];
            // Betting needs CanBet and an unlocked game. reason is shown as the status either way.
            bool open = RacingRules.CanBet(game.Save, raceBuilding, out string reason) && !game.Locked;
            // After a purchase, the bought horse is highlighted instead of the current pick.
            for (int i = 0; i < raceHorseButtons.Length; i++) { SetButtonSelected(raceHorseButtons[i], i == (raceReceipt?.horse ?? raceHorse)); raceHorseButtons[i].interactable = open; }
            // For a bought ticket, the stake button is found by amount, since the receipt stores
            // the stake rather than its index.
            for (int i = 0; i < raceStakeButtons.Length; i++) { SetButtonSelected(raceStakeButtons[i], raceReceipt != null ? RacingRules.Stakes[i] == raceReceipt.stake : i == raceStakeIndex); raceStakeButtons[i].interactable = open; }
            raceChoice.text = raceReceipt != null ? $"購入済み：{card[raceReceipt.horse].name}　{StudyRules.Money(raceReceipt.stake)}"
                : $"{card[raceHorse].name}に{StudyRules.Money(stake)}\n的中すると払戻 {StudyRules.Money(stake * card[raceHorse].oddsTenths / 10)}";
            // Buying also needs cash of at least the stake.
            raceStart.interactable = open && game.Save.cash >= stake;
            raceSkip.interactable = raceView != null && raceView.Playing;
            raceStatus.text = game.Locked ? "馬券は営業前の計画中に購入できます。" : reason;
            // The status turns red only when betting is closed and nothing has been bought.
            raceStatus.color = open || raceReceipt != null ? Green : Red;
            // The summary has three states: an explanation before betting, a cheer while the race
            // runs, and the outcome once the finish has been shown.
            if (raceReceipt == null) raceSummary.text = "6頭から1頭を選び、単勝馬券を買います。\n購入するとすぐにレースが始まります。";
            else if (raceFinishedShown) raceSummary.text = RaceOutcome(raceReceipt, card);
            else raceSummary.text = $"{card[raceReceipt.horse].name}を応援中…";
        }
        /// <summary>
        /// A positive payout counts as a win and shows the net gain, payout minus stake. Otherwise
        /// it shows the stake spent.
        /// </summary>
        static string RaceOutcome(RaceResult r, RaceEntry[] card) =>
            $"1着　{card[r.winner].number}番 {card[r.winner].name}\n" + (r.payout > 0
                ? $"的中！　払戻 {StudyRules.Money(r.payout)}（収支 {StudyRules.Money(r.payout - r.stake)}）"
                : $"{card[r.horse].name}は届きませんでした。　購入 {StudyRules.Money(r.stake)}");
        void BuyRaceTicket()
        {
            // On failure the game's message is shown in red, and the selection and receipt stay as
            // they were.
            if (!game.BetRace(raceBuilding, raceHorse, RacingRules.Stakes[raceStakeIndex], out RaceResult result))
            { raceStatus.text = game.Message; raceStatus.color = Red; return; }
            // Keeps the outcome hidden until the view finishes playing.
            raceReceipt = result; raceFinishedShown = false;
            raceView.Play(result);
            RefreshRacing();
            // Overwrites the reason set by RefreshRacing with the purchase message.
            raceStatus.text = game.Message;
        }
        void TickRacing()
        {
            if (!raceOpen || raceView == null || raceSkip == null) return;
            raceSkip.interactable = raceView.Playing;
            // Reveals the outcome only once, the first time the view completes after a purchase.
            if (raceReceipt != null && raceView.Complete && !raceFinishedShown) { raceFinishedShown = true; RefreshRacing(); }
        }
        void CloseRacing()
        {
            raceOpen = false;
            // Deactivating first hides the view at once, because Destroy takes effect only at the
            // end of the frame.
            if (raceView != null) { raceView.gameObject.SetActive(false); Destroy(raceView.gameObject); }
            // Clearing the buttons makes TickRacing's null checks stop further updates.
            raceView = null; raceHorseButtons = null; raceStakeButtons = null; raceStart = null; raceSkip = null;
        }

        // ---------- Relocation: within 2 cells of this month's origin, or a new facing ----------
        void ShowRelocation(Building b)
        {
            if (b == null) return;
            // x, z and turn are the candidate placement and start at the building's current one.
            // Kinds that WatermillRules.FourWay reports have four facings; the rest have two.
            int x = b.x, z = b.z, turn = b.QuarterTurns, turns = WatermillRules.FourWay(b.kind) ? 4 : 2;
            RectTransform panel = Modal("移設・回転　" + StudyRules.Def(b.kind).name, 820, 600);
            Text("RelocationHelp", panel, "今月の元の位置から2マス以内へ移せます。向きも変えられます。", new Vector2(0, 1), Vector2.one, new Vector2(30, -116), new Vector2(-30, -78), 18, Muted);
            TextMeshProUGUI place = Text("RelocationPlace", panel, "", new Vector2(0, 1), Vector2.one, new Vector2(30, -170), new Vector2(-30, -124), 21, Green);
            TextMeshProUGUI status = Text("RelocationStatus", panel, "", Vector2.zero, new Vector2(1, 0), new Vector2(30, 90), new Vector2(-30, 140), 18, Green);
            Button apply = null;
            // Show reads apply, which is assigned before the first call below.
            void Show()
            {
                // Offsets are signed relative to the current position: two cells right reads +2,
                // and no change reads 0.
                place.text = $"移設先　左右 {x - b.x:+0;-0;0}マス ／ 奥行 {z - b.z:+0;-0;0}マス ／ 向き {turn * 90}°";
                // The move buttons do not bound x and z themselves; CanRelocate decides and its
                // reason becomes the status.
                bool ok = game.CanRelocate(b, x, z, turn, out string reason);
                status.text = reason; status.color = ok ? Green : Red; apply.interactable = ok;
            }
            (string name, string label, int dx, int dz, float cx, float cy)[] moves = {
                ("RelocateNorth", "↑ 奥へ", 0, 1, 0, 1), ("RelocateSouth", "↓ 手前へ", 0, -1, 0, -1),
                ("RelocateWest", "← 左へ", -1, 0, -1, 0), ("RelocateEast", "→ 右へ", 1, 0, 1, 0) };
            foreach (var m in moves)
            {
                // Positions follow cx = -120 + dx × 170 and cy = -300 + dy × 70, so north sits at
                // (-120, -230) and east at (50, -300).
                var move = m; float cx = -120 + move.cx * 170, cy = -300 + move.cy * 70;
                Button(move.name, panel, move.label, new Vector2(.5f, 1), new Vector2(.5f, 1), new Vector2(cx - 75, cy - 28), new Vector2(cx + 75, cy + 28),
                    () => { x += move.dx; z += move.dz; Show(); }, !game.Locked);
            }
            // Turning cycles modulo the facing count, so a two-way building toggles between 0 and
            // 1.
            Button("RelocateRotate", panel, "向きを変える", new Vector2(.5f, 1), new Vector2(.5f, 1), new Vector2(-195, -328), new Vector2(-45, -272), () => { turn = (turn + 1) % turns; Show(); }, !game.Locked);
            Button("RelocateReset", panel, "元に戻す", new Vector2(.5f, 1), new Vector2(.5f, 1), new Vector2(180, -328), new Vector2(330, -272), () => { x = b.x; z = b.z; turn = b.QuarterTurns; Show(); }, !game.Locked);
            Button("CloseRelocation", panel, "戻る", Vector2.zero, Vector2.zero, new Vector2(30, 24), new Vector2(220, 72), CloseModal);
            // The apply button starts disabled until Show enables it.
            apply = Button("ApplyRelocation", panel, "ここへ移す　→", new Vector2(1, 0), new Vector2(1, 0), new Vector2(-330, 24), new Vector2(-30, 72), () =>
            {
                // On success the dialog closes and the HUD refreshes. On failure the game's
                // message is shown in red.
                if (game.Relocate(b, x, z, turn)) { CloseModal(); Refresh(); }
                else { status.text = game.Message; status.color = Red; }
            }, false, Vermilion);
            Show();
        }
    }
}
