/*
 * Maps each EconomyDifficulty to an economy era, Japanese display text and a starting setup. Apply
 * then adjusts each monthly EconomySnapshot for that difficulty. Undefined difficulties throw in
 * the text and era lookups.
 */
using System;
using UnityEngine;

namespace DralaRo
{
    /// <summary>Five preset starts; each applies its market response and income/cost multipliers.</summary>
    public static class DifficultyPresets
    {
        public static EconomyEra Era(EconomyDifficulty difficulty)
        {
            switch (difficulty)
            {
                case EconomyDifficulty.Tailwind: return EconomyEra.Practice;
                case EconomyDifficulty.Relaxed: return EconomyEra.Growth;
                case EconomyDifficulty.Standard: return EconomyEra.Contemporary;
                case EconomyDifficulty.Severe: return EconomyEra.Recovery;
                case EconomyDifficulty.Storm: return EconomyEra.Pandemic;
                default: throw new ArgumentOutOfRangeException("difficulty");
            }
        }
        public static string Theme(EconomyDifficulty difficulty)
        {
            switch (difficulty)
            {
                case EconomyDifficulty.Tailwind: return "安定した旅行市場";
                case EconomyDifficulty.Relaxed: return "観光客が増える時代";
                case EconomyDifficulty.Standard: return "好況と不況のある市場";
                case EconomyDifficulty.Severe: return "客足の回復と物価高";
                case EconomyDifficulty.Storm: return "長い旅行需要の落ち込み";
                default: throw new ArgumentOutOfRangeException("difficulty");
            }
        }
        public static string Summary(EconomyDifficulty difficulty)
        {
            switch (difficulty)
            {
                case EconomyDifficulty.Tailwind: return "客足は安定。低い費用で街づくりを学べます。";
                case EconomyDifficulty.Relaxed: return "観光が成長。終盤の客足の変化に備えましょう。";
                case EconomyDifficulty.Standard: return "好況と不況が巡る。風向きを読み、経営を工夫する3年間。";
                case EconomyDifficulty.Severe: return "旅行客は戻りますが、仕入れ・光熱費も上がります。";
                case EconomyDifficulty.Storm: return "好調期の備えと、不況中の料金・客層・費用の見直しが必要です。";
                default: throw new ArgumentOutOfRangeException("difficulty");
            }
        }
        /// <summary>
        /// Runs after JapanEconomy.Configure, so each building's investment is priced from the
        /// newly configured save.
        /// </summary>
        public static void Configure(StudySave save, EconomyDifficulty difficulty)
        {
            JapanEconomy.Configure(save, Era(difficulty), difficulty);
            save.economyVersion = 2; foreach (Building b in save.buildings) b.investment = JapanEconomy.ConstructionCost(save,b.kind,0);
        }
        public static string Description(EconomyDifficulty difficulty)
        {
            // StartYears is indexed by era number and InitialFunds by difficulty number, so both
            // arrays follow their enum order.
            string historyNote = JapanEconomy.Historical(Era(difficulty)) ? "\n" + JapanEconomy.StartYears[(int)Era(difficulty)] + "年4月からの3年間をもとにした経済。" : "\n架空の3年間の経済。";
            return "<b>" + Theme(difficulty) + "</b>\n\n" + Summary(difficulty) + "\n\n初期資金　<b>" + StudyRules.Money(JapanEconomy.InitialFunds[(int)difficulty]) + "</b>" + historyNote + "\n\n市場の変化と費用は、この難易度に含まれます。";
        }
        /// <summary>
        /// Standard and any other unlisted difficulty return the snapshot unchanged.
        /// </summary>
        public static EconomySnapshot Apply(EconomySnapshot m, int index)
        {
            float domestic, cost, response;
            switch (m.difficulty)
            {
                case EconomyDifficulty.Tailwind: domestic = 1.35f; cost = .80f; response = .40f; break;
                case EconomyDifficulty.Relaxed: domestic = 1.18f; cost = .90f; response = .65f; break;
                case EconomyDifficulty.Severe: domestic = 1f; cost = 1.02f; response = .65f; break;
                case EconomyDifficulty.Storm: domestic = 1.08f; cost = 1.06f; response = .30f; break;
                default: return m; // Match the preset's own neutral Standard economy.
            }
            // response shrinks each deviation from 1 before it is scaled. With Tailwind, domestic
            // 0.6 becomes 1-0.4×0.4=0.84, then 0.84×1.35≈1.13.
            m.domestic = Mathf.Max(.025f, 1f + (m.domestic - 1f) * response) * domestic; m.inbound = Mathf.Max(.001f, m.inbound) * domestic;
            // With Tailwind, food 1.5 becomes 1+0.5×0.4=1.2, then 1.2×0.8=0.96.
            m.food = (1f + (m.food - 1f) * response) * cost; m.energy = (1f + (m.energy - 1f) * response) * cost;
            m.wages = (1f + (m.wages - 1f) * response) * cost; m.construction = (1f + (m.construction - 1f) * response) * cost;
            if (m.difficulty == EconomyDifficulty.Storm)
            {
                // The index is clamped to 0–35, so erosion rises from 1 to about 1.09; index 24
                // gives 1.03²≈1.061.
                float erosion = Mathf.Pow(1.03f, Mathf.Clamp(index, 0, 35) / 12f);
                m.food *= erosion; m.energy *= erosion; m.wages *= erosion; m.construction *= erosion;
                // Storm also cuts support to 65% of its value.
                m.support *= .65f;
            }
            return m;
        }
    }
}
