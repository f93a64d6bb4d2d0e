/*
 * Runs a single monthly win bet on a six-horse race, with outcomes fixed per town and month. Draw
 * hashes the terrain seed, town id, month and a salt, and Card, Winner and FinishTimes each use
 * their own salts. This lets the form text, winner and times be recomputed identically at any
 * time. TryBet first calls CanBet, which calls Validate, and then records one ticket per month in
 * save.racing and updates cash. Validate rejects any malformed record and recomputes each stored
 * payout from that ticket's own odds.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace DralaRo
{
    /// <summary>
    /// schema 0 means no racing has happened, and Validate then requires an empty history; schema 1
    /// is the only format that holds tickets.
    /// </summary>
    [Serializable]
    public sealed class RaceState
    {
        public int schema;
        public List<RaceResult> history = new List<RaceResult>();
    }

    [Serializable]
    public sealed class RaceResult
    {
        public int schema;
        public int month;
        public int buildingId;
        public int horse;
        public int winner;
        public long stake;
        public long payout;
        /// <summary>
        /// Stores the odds of all six horses at the moment the bet is placed. Validate recomputes
        /// the payout from these stored odds, not from the current card.
        /// </summary>
        public int[] oddsTenths;
        public float[] finishSeconds;
    }

    public sealed class RaceEntry
    {
        public int number;
        public string name;
        public string form;
        public int oddsTenths;
    }

    public static class RacingRules
    {
        public const int HorseCount = 6;
        public const int MaximumOddsTenths = 1000;
        public const long MaximumStake = 100000L;
        /// <summary>
        /// Equals Payout(MaximumStake, MaximumOddsTenths): 100000 × 1000 / 10.
        /// </summary>
        public const long MaximumPayout = 10000000L;
        private static readonly long[] StakeValues = { 10000L, 50000L,
            MaximumStake };
        /// <summary>
        /// The odds are in tenths, so 24 means 2.4× and 164 means 16.4×. The win weights add up to
        /// 100, and the favorites win most often.
        /// </summary>
        private static readonly int[] Odds = { 24, 34, 48, 68, 102, 164 };
        private static readonly int[] WinWeights = { 34, 24, 17, 12, 8, 5 };
        private static readonly string[] Names =
        {
            "ユノハナ", "ヤマノカゼ", "コモレビ", "タビノツキ", "サトノアカリ",
            "カスミザクラ"
        };
        private static readonly string[] Forms =
        {
            "軽やかな足取り", "落ち着いた気配", "元気いっぱい",
            "じっくり力をためる", "のびのび走る", "最後の直線に期待"
        };

        /// <summary>
        /// Returns a copy, so callers cannot change the stake list that TryBet and Validate check
        /// against.
        /// </summary>
        public static long[] Stakes => (long[])StakeValues.Clone();

        /// <summary>
        /// Starts from FNV-1a over the seed, the town id characters, the month and the salt, each
        /// integer fed in low byte first. A final shift-and-multiply finalizer then spreads the
        /// bits. A missing terrain or townId hashes as 0 or as empty.
        /// </summary>
        static uint Draw(StudySave save, int month, uint salt)
        {
            uint h = 2166136261u;
            void Mix(uint value)
            {
                for (int i = 0; i < 4; i++)
                {
                    h ^= (byte)value;
                    h *= 16777619u;
                    value >>= 8;
                }
            }
            Mix(unchecked((uint)(save.terrain?.seed ?? 0)));
            string town = save.townId ?? "";
            for (int i = 0; i < town.Length; i++)
            {
                h ^= town[i];
                h *= 16777619u;
            }
            Mix(unchecked((uint)month));
            Mix(salt);
            h ^= h >> 16;
            h *= 0x7feb352dU;
            h ^= h >> 15;
            h *= 0x846ca68bU;
            h ^= h >> 16;
            return h;
        }

        /// <summary>
        /// The form text for horse i comes from salt 100 + i, so it changes from month to month.
        /// The names and odds stay fixed by position.
        /// </summary>
        public static RaceEntry[] Card(StudySave save)
        {
            if (save == null) throw new ArgumentNullException(nameof(save));
            var entries = new RaceEntry[HorseCount];
            for (int i = 0; i < HorseCount; i++)
            {
                entries[i] = new RaceEntry
                {
                    number = i + 1,
                    name = Names[i],
                    form = Forms[Draw(save, save.month, (uint)(100 + i)) % (uint)Forms.Length],
                    oddsTenths = Odds[i]
                };
            }
            return entries;
        }

        public static RaceResult Current(StudySave save)
        {
            // Looks at schema-1 records only, and returns the first ticket whose month matches the
            // save's current month.
            if (save?.racing?.schema != 1) return null;
            var h = save.racing.history;
            return h == null ? null : h.FirstOrDefault(r => r != null && r.month
                == save.month);
        }

        public static long CurrentStake(StudySave save) => Current(save)?.stake
            ?? 0L;

        public static long CurrentPayout(StudySave save) =>
            Current(save)?.payout ?? 0L;

        public static bool CanBet(StudySave save, int buildingId, out string reason)
        {
            if (save == null || save.buildings == null)
            {
                reason = "街の記録がありません。";
                return false;
            }
            // Bets are allowed only before MonthLimit, even though Validate accepts a month equal
            // to it.
            if (save.month < 0 || save.month >= StudyRules.MonthLimit(save))
            {
                reason = "競馬を楽しめるのは3年間の計画中です。";
                return false;
            }
            // Validation runs before the purchase checks, so a corrupt record is reported as
            // corrupt instead of being read as "already bought".
            try { Validate(save); }
            catch (InvalidDataException)
            {
                reason = "競馬の記録が不正です。読み込む記録を確認してください。";
                return false;
            }
            if (Current(save) != null)
            {
                reason = "今月のレースは購入済みです。街全体で月1回参加できます。";
                return false;
            }
            // A month that appears in save.history counts as already settled and is closed to
            // betting.
            if (save.history?.Any(r => r != null && r.month == save.month) == true)
            {
                reason = "この月は精算済みです。";
                return false;
            }
            var racecourse = save.buildings.FirstOrDefault(b => b != null
                && b.id == buildingId);
            if (racecourse == null || racecourse.kind != BuildingKind.Racecourse
                || racecourse.floor != 0)
            {
                reason = "1階の競馬場を選んでください。";
                return false;
            }
            if (racecourse.fireDamaged)
            {
                reason = "火災で休業中です。施設を修繕するとレースを再開できます。";
                return false;
            }
            if (!FloorRules.Entrances(save).ContainsKey(buildingId))
            {
                reason = "競馬場の入口まで、街の入口から道をつないでください。";
                return false;
            }
            // Betting is refused when cash is below the smallest stake, 10000.
            if (save.cash < StakeValues[0])
            {
                reason = "馬券には1万円以上の資金が必要です。";
                return false;
            }
            reason = "単勝を1頭選べます。街全体で月1回参加できます。";
            return true;
        }

        static int Winner(StudySave save)
        {
            // Uses value 0–99 to walk the cumulative weights. For example, 60 gives 60-34 = 26,
            // then 26-24 = 2, and 2 < 17 selects horse index 2.
            int value = (int)(Draw(save, save.month, 1u) % 100u);
            for (int horse = 0; horse < HorseCount; horse++)
            {
                if (value < WinWeights[horse]) return horse;
                value -= WinWeights[horse];
            }
            // This line is reached only if the weights added up to less than 100.
            return HorseCount - 1;
        }

        static float[] FinishTimes(StudySave save, int winner)
        {
            var times = new float[HorseCount];
            for (int horse = 0; horse < HorseCount; horse++)
            {
                // The winner finishes in 16.00–16.80 seconds and every other horse in
                // 17.00–19.895. The extra horse × 0.001 keeps losers distinct even when two draws
                // match, which satisfies Validate's 16–20 range, fastest-winner and all-distinct
                // checks.
                times[horse] = horse == winner
                    ? 16f + (Draw(save, save.month, 2u) % 81u) * .01f
                    : 17f + (Draw(save, save.month, 10u + (uint)horse) % 290u)
                        * .01f + horse * .001f;
            }
            return times;
        }

        /// <summary>
        /// The multiplication is checked and then divided by 10. For example, 50000 at 34 gives
        /// 1700000 / 10 = 170000. Because stakes are multiples of 10000, the division loses
        /// nothing.
        /// </summary>
        static long Payout(long stake, int oddsTenths) =>
            checked(stake * oddsTenths) / 10L;

        /// <summary>
        /// A stake of 0 is valid only with a payout of 0. Otherwise the stake must be one of the
        /// three values and the payout must lie between 0 and stake × 100.
        /// </summary>
        internal static bool ValidCashAmounts(long stake, long payout) =>
            stake == 0L ? payout == 0L : StakeValues.Contains(stake)
                && payout >= 0L && payout <= Payout(stake, MaximumOddsTenths);

        public static bool TryBet(StudySave save, int buildingId, int horse,
            long stake, out RaceResult result, out string reason)
        {
            result = null;
            if (!CanBet(save, buildingId, out reason)) return false;
            if (horse < 0 || horse >= HorseCount)
            {
                reason = "出走する6頭から1頭を選んでください。";
                return false;
            }
            if (!StakeValues.Contains(stake))
            {
                reason = "馬券は1万円・5万円・10万円から選んでください。";
                return false;
            }
            if (save.cash < stake)
            {
                reason = "選んだ馬券を購入する資金が足りません。";
                return false;
            }
            var card = Card(save);
            int w = Winner(save);
            long payout, cash;
            try
            {
                // Only a winning pick pays out. The new cash is checked for overflow before
                // anything is stored, so a refused bet leaves the save untouched.
                payout = horse == w ? Payout(stake, card[horse].oddsTenths) : 0L;
                cash = checked(save.cash - stake + payout);
            }
            catch (OverflowException)
            {
                reason = "払戻後の資金が保存できる上限を超えます。";
                return false;
            }
            var ticket = new RaceResult
            {
                schema = 1,
                month = save.month,
                buildingId = buildingId,
                horse = horse,
                winner = w,
                stake = stake,
                payout = payout,
                oddsTenths = card.Select(entry => entry.oddsTenths).ToArray(),
                finishSeconds = FinishTimes(save, w)
            };
            // A schema-0 state is replaced instead of reused. Validate has already required its
            // history to be empty.
            var racing = save.racing?.schema == 1 ? save.racing : new RaceState
            {
                schema = 1
            };
            racing.history.Add(ticket);
            save.racing = racing;
            save.cash = cash;
            result = ticket;
            reason = "今月の単勝馬券を確定しました。結果と払戻は記録済みです。";
            return true;
        }

        static InvalidDataException Invalid() => new InvalidDataException(
            "保存内の競馬の記録が不正です。");

        public static void Validate(StudySave save)
        {
            // The month may equal MonthLimit here, which allows a save that has run to the end of
            // the plan.
            if (save == null || save.month < 0 || save.month >
                StudyRules.MonthLimit(save)) throw Invalid();
            var racing = save.racing;
            if (racing == null) return;
            if (racing.schema == 0)
            {
                if (racing.history?.Count > 0) throw Invalid();
                return;
            }
            if (racing.schema != 1 || racing.history == null
                || racing.history.Count > StudyRules.MonthLimit(save))
                throw Invalid();
            var months = new HashSet<int>();
            foreach (var ticket in racing.history)
            {
                // Each ticket must have a unique month that is no later than the save's month. It
                // also needs a building id of at least 1 (and not int.MaxValue), horse and winner
                // indexes below 6, a listed stake, odds between 10 and 1000, and six finite times
                // in the 16–20 range.
                if (ticket == null || ticket.schema != 1 || ticket.month < 0
                    || ticket.month >= StudyRules.MonthLimit(save)
                    || ticket.month > save.month || !months.Add(ticket.month)
                    || ticket.buildingId < 1 || ticket.buildingId == int.MaxValue
                    || ticket.horse < 0 || ticket.horse >= HorseCount
                    || ticket.winner < 0 || ticket.winner >= HorseCount
                    || ticket.stake == 0L || !ValidCashAmounts(ticket.stake,
                    ticket.payout) || ticket.oddsTenths == null
                    || ticket.oddsTenths.Length != HorseCount
                    || ticket.oddsTenths.Any(o => o < 10 || o > MaximumOddsTenths)
                    || ticket.finishSeconds == null || ticket.finishSeconds.Length
                    != HorseCount || ticket.finishSeconds.Any(t => float.IsNaN(t)
                    || float.IsInfinity(t) || t < 16f || t > 20f))
                    throw Invalid();
                float winningTime = ticket.finishSeconds[ticket.winner];
                // The winner must be strictly fastest and all six times must differ, matching what
                // FinishTimes produces.
                if (ticket.finishSeconds.Where((time, index) => index != ticket.winner)
                    .Any(time => time <= winningTime)
                    || ticket.finishSeconds.Distinct().Count() != HorseCount)
                    throw Invalid();
                long expected = ticket.horse == ticket.winner
                    ? Payout(ticket.stake, ticket.oddsTenths[ticket.horse]) : 0L;
                if (ticket.payout != expected) throw Invalid();
            }
        }
    }
}
