/*
 * Serializable records of one month's fire check: chance and roll, fire depot and distance,
 * coverage, response cost, and each building fire with its repair cost.
 */
using System;
using System.Collections.Generic;

namespace DralaRo
{
    // 火災・消防拠点・復旧費の記録。
    [Serializable]
    public sealed class TownFireEvent
    {
        public int buildingId, month;
        public BuildingKind kind;
        public long repairCost;
    }

    [Serializable]
    public sealed class TownFireReport
    {
        public int schema;
        /// <summary>
        /// A default instance has schema 0 and is not valid.
        /// </summary>
        public bool Valid { get { return schema == 1; } }

        public int month;
        public int chancePercent;
        public int baseChancePercent;
        public int roll;
        public int fireDepotId;
        public int fireDepotDistance = -1;
        public float coverage;
        public long responseCost;
        public List<TownFireEvent> events = new List<TownFireEvent>();
    }
}
