/*
 * Serializable advertising or tie-up plan: medium, budget, purpose, target guests, tie-up, start
 * month, length and scale, with schema marking the stored format.
 */
using System;

namespace DralaRo
{
    // 広告・タイアップの計画。CampaignRules.Normalize で月限に合わせて整えて使う保存形式。
    [Serializable] public sealed class CampaignPlan
    {
        public int schema;
        public CampaignMedia media;
        public long budget;
        public CampaignPurpose purpose;
        public GuestTarget target;
        public CampaignTieUp tieUp;
        public int startMonth, months, scale;
    }
}
