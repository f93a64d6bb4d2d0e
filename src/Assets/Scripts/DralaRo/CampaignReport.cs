/*
 * Serializable month-end result of a campaign: its plan, demand estimates, actual turnout,
 * connections and costs. Only schema 1 counts as valid; for any other schema the money properties
 * return 0, so such a report adds no revenue or cost.
 */
using System;

namespace DralaRo
{
    // 月末の広告・企画の実績。CampaignRules.Evaluate が作り、ValidateReport が読み込み時に照合する。
    [Serializable] public sealed class CampaignReport
    {
        public int schema, month;
        public CampaignPlan plan;
        public string title, diagnosis;
        public int baselineDemand, expectedDemand, estimatedDemandIncrease, actualNights, actualArrivals, dayVisitors, lostDemand;
        public bool officeConnected, shopConnected, roadConnected;
        public float fit, pressure;
        public int requestedParticipants, capacity, participants, goodsUnits, satisfactionDelta;
        public long advertisingCost, contractCost, productionCost, goodsCost, goodsRevenue, eventRevenue;

        public bool Valid => schema == 1;
        public long Revenue => Valid ? goodsRevenue + eventRevenue : 0L;
        public long ExtraCost => Valid ? contractCost + productionCost + goodsCost : 0L;
        public long AdvertisingCost => Valid ? advertisingCost : 0L;
    }
}
