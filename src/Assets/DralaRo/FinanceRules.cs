/*
 * Defines the monthly accounting record saved with each month report and the rules that fill it in
 * and check it. Complete builds a record from the save's month counters and the report: it works
 * out opening cash, each cost line, extra staff pay per town facility and year-to-date income tax,
 * then sets profit. Validate checks a loaded report. Records with schema 0 may not carry race,
 * security or fire amounts, and schema 1 records must have non-negative costs, matching incident
 * costs and balanced tax and cash sums.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    /// <summary>
    /// One month's cost lines plus the opening cash, the taxable year-to-date profit and the tax
    /// already paid. Schema 0 is the form with no race, security or fire amounts; 1 is the form
    /// Complete writes.
    /// </summary>
    [Serializable]
    public sealed class MonthlyFinance
    {
        public int schema;
        public long employerCosts, townStaff, booking, utilities, linen, repairs, administration;
        public long depreciation, propertyTax, incomeTax, loanDraw, loanInterest, loanRepayment;
        public long construction, hiring, demolition, openingCash, operationCash;
        public long taxableYearToDate, previousTaxPaid;
        public long staffWelfare;
        public long specialOperating, stockLoss, inventoryDelta;
        public long infrastructureOperating;
        public long raceStake, racePayout, securityCost, fireResponseCost, fireRepairCost;
        /// <summary>
        /// Sums the cash cost lines. Depreciation, taxes, loan amounts, construction, demolition
        /// and race amounts are left out.
        /// </summary>
        public long ExtraCashCosts => employerCosts + townStaff + booking + utilities + linen
            + repairs + administration + hiring + staffWelfare + securityCost + fireResponseCost
            + fireRepairCost + specialOperating + infrastructureOperating;
    }
    public static class FinanceRules
    {
        public const decimal IncomeTaxRate = .30m;
        static long Round(decimal value) { return (long)Math.Round(value, MidpointRounding.AwayFromZero); }
        /// <summary>
        /// Sums acquisition costs of buildings other than walkable floor pieces and landscape. This
        /// basis drives repairs, depreciation and property tax.
        /// </summary>
        public static long AssetBasis(StudySave s) { return s.buildings.Where(b => !FloorRules.Walkable(b.kind) && !TownAmenities.IsLandscape(b.kind)).Sum(StudyRules.AcquisitionCost); }
        /// <summary>
        /// Negative income is taxed as zero. For example, 1,000,000 gives 300,000, and -50,000
        /// gives 0.
        /// </summary>
        public static long TaxDue(long income) { return Round(Math.Max(0, income) * IncomeTaxRate); }
        /// <summary>
        /// Extra monthly staff pay a facility needs beyond the 55% of upkeep already counted as
        /// staff. It is 0 when the facility has no capacity this month, is a closed private
        /// bathhouse, has no offer, or is priced at zero and not a new guest facility.
        /// </summary>
        public static long TownStaffSupplement(StudySave save,BuildingKind kind,EconomySnapshot market=null,int? visits=null)
        {
            var sale=FacilityCatalogue.Offer(kind);
            if(TownEconomy.Capacity(kind,save.month)<=0)return 0;
            if(kind==BuildingKind.PrivateBathhouse&&ServicePolicyRules.Active(save)
                &&ServicePolicyRules.Current(save).privateBath==PrivateBathPolicy.Closed)return 0;
            if(sale==null||sale.price<=0&&!GuestFacilities.IsNew(kind))return 0;
            if(market==null)market=JapanEconomy.Current(save);var tuning=EconomyTuning.Current(save);
            long Cost(long value)=>EconomyTuning.Money(JapanEconomy.Scale(value,market.wages),tuning.upkeep);
            decimal share=GuestFacilities.IsNew(kind)?GuestFacilities.StaffFactor(kind):sale.group==BuildingKind.PublicBath?.125m:sale.group==BuildingKind.TeaHouse||sale.group==BuildingKind.Souvenir?.08m:.65m;
            // A buffet scales with use: 50 visits against a capacity of 100 gives .60 + 1.20 × .5
            // = 1.20 of a 220,000 shift. The share ranges from .60 to 1.80.
            if(kind==BuildingKind.BuffetRestaurant&&visits.HasValue)
                share=.60m+1.20m*Math.Min(1m,Math.Max(0,visits.Value)/(decimal)Math.Max(1,TownEconomy.Capacity(kind,save.month)));
            long assignedShift=Cost(Round(220000m*share));
            long unchangedPublicStaff=Cost(Round(StudyRules.Def(kind).upkeep*.55m));
            // Each side is scaled separately, and the result is floored at 0.
            return Math.Max(0,assignedShift-unchangedPublicStaff);
        }
        public static long FacilityMonthlyCost(StudySave save,BuildingKind kind,bool operating=true,EconomySnapshot market=null)
        {
            if(market==null)market=JapanEconomy.Current(save);
            return JapanEconomy.Upkeep(save,kind,market)+(operating?TownStaffSupplement(save,kind,market):0);
        }
        public static string FacilityCostLabel(StudySave save,BuildingKind kind)
        {
            // Only the buffet gets the prefix, because in Complete its cost depends on visits.
            return (kind==BuildingKind.BuffetRestaurant?"最大":"")
                +StudyRules.Money(FacilityMonthlyCost(save,kind));
        }
        public static void Validate(MonthReport r)
        {
            // Reports with an active service policy or campaign must carry a schema 1 record.
            if((r.servicePolicy?.Valid??false)||(r.campaign?.Valid??false)){
                if(r.finance?.schema!=1)throw new InvalidDataException("追加サービス・企画の会計記録がありません。");
            }
            WelfareRules.ValidateReport(r);
            SpecialFacilities.ValidateReport(r);
            SpecialInfrastructure.ValidateReport(r);
            MonthlyFinance f=r.finance;long safety=r.town?.safety?.Valid==true?r.town.safety.responseCost:0;
            long fire=r.fire?.Valid==true?r.fire.responseCost:0;
            // A report with no record is accepted only if it has no security or fire cost.
            if(f==null){if(safety!=0||fire!=0)throw new InvalidDataException("治安・火災の会計記録がありません。");return;}
            // A schema 0 record skips every later check once its newer amounts are shown to be
            // zero.
            if(f.schema==0){
                if(f.raceStake!=0||f.racePayout!=0||f.securityCost!=0||safety!=0
                    ||f.fireResponseCost!=0||f.fireRepairCost!=0||fire!=0)
                    throw new InvalidDataException("月次会計の追加費用記録が不正です。");
                return;
            }
            if(f.schema!=1)throw new InvalidDataException("月次会計の保存形式が異なります。");
            // Income tax is not in this list because it is negative when the year-to-date profit
            // falls.
            if(new[]{f.employerCosts,f.townStaff,f.booking,f.utilities,f.linen,f.repairs,f.administration,
                f.depreciation,f.propertyTax,f.construction,f.hiring,f.demolition,f.previousTaxPaid,
                f.staffWelfare,f.raceStake,f.racePayout,f.securityCost,f.fireResponseCost,f.fireRepairCost,
                f.specialOperating,f.stockLoss,f.infrastructureOperating,f.loanDraw,f.loanRepayment,f.loanInterest}.
                Any(v=>v<0))
                throw new InvalidDataException("保存内の月次費用が不正です。");
            if(f.securityCost!=safety)throw new InvalidDataException("月次会計とトラブル対応費が一致しません。");
            if(f.fireResponseCost!=fire||f.fireRepairCost>TownFireRules.MaximumCost)
                throw new InvalidDataException("火災費用の会計記録が不正です。");
            if(!RacingRules.ValidCashAmounts(f.raceStake,f.racePayout))
                throw new InvalidDataException("月次会計の馬券金額が不正です。");
            // Tax must equal this year's due minus what earlier months paid. Cash must reconcile
            // from the opening to the closing balance.
            if(f.incomeTax!=TaxDue(f.taxableYearToDate)-f.previousTaxPaid||r.profit!=r.Revenue-r.Expenses
                ||f.openingCash+r.OperatingCashFlow-f.construction+f.demolition+f.loanDraw-f.loanRepayment!=r.ClosingCash)
                throw new InvalidDataException("保存内の月次会計と資金が一致しません。");
        }
        public static void Complete(StudySave s,MonthReport r)
        {
            long Cost(long amount,float marketFactor,int percent)=>EconomyTuning.Money(JapanEconomy.Scale(amount,marketFactor),percent);
            var market=r.market??JapanEconomy.Current(s);var tuning=EconomyTuning.Current(s);
            long raceStake=RacingRules.CurrentStake(s),racePayout=RacingRules.CurrentPayout(s);
            // Net race cash for the month. It is taken back out of opening cash below.
            long inventoryDelta=racePayout-raceStake;
            var f=new MonthlyFinance{schema=1,construction=s.monthConstruction,hiring=s.monthHiring,
                demolition=s.monthDemolition,fireRepairCost=s.monthFireRepairs,operationCash=s.cash,
                raceStake=raceStake,racePayout=racePayout,loanDraw=s.monthBorrowed,
                loanRepayment=TownLoan.Installment(s),loanInterest=s.loanBalance/100};
            // Undoes this month's cash moves on the current balance. For example, cash 1,000,000
            // with 200,000 borrowed and 300,000 of construction gives an opening of 1,100,000.
            f.openingCash=s.cash-s.monthBorrowed+s.monthConstruction+s.monthHiring
                +s.monthFireRepairs-s.monthDemolition-inventoryDelta;
            // The record is attached before WelfareRules, SpecialFacilities and
            // SpecialInfrastructure receive r.
            r.finance=f;
            f.employerCosts=Round(r.wages*.15m);
            var open=InnExpansion.Open(s);r.welfare=WelfareRules.Evaluate(s,false,r);
            f.staffWelfare=r.welfare.TotalCost;
            f.securityCost=r.town?.safety?.Valid==true?r.town.safety.responseCost:0;
            f.fireResponseCost=r.fire?.Valid==true?r.fire.responseCost:0;
            foreach(var site in r.town.facilities){
                var b=s.buildings.Find(x=>x.id==site.buildingId);var o=b==null?null:FacilityCatalogue.Offer(b.kind);
                // Only connected, undamaged facilities that have capacity are charged. The charge
                // is taken from the facility's contribution and added to town staff.
                if(site.connected&&!site.fireDamaged&&site.capacity>0&&o!=null)
                 if(o.price>0||GuestFacilities.IsNew(b.kind)){
                    site.staffCost=TownStaffSupplement(s,b.kind,market,site.visits);
                    site.contribution-=site.staffCost;f.townStaff+=site.staffCost;
                }
            }
            // Before market scaling, 10 beds and 200 nights give 60,000 + 35,000 + 220,000 =
            // 315,000.
            f.booking=Round(r.lodging*.09m);f.utilities=Cost(60000+r.beds*3500+r.nights*1100,market.energy,tuning.upkeep);
            f.linen=Cost(r.nights*650,market.food,tuning.supplies);
            if(InnExpansion.ColdFactor(open)<1)f.utilities+=Cost(8000,market.energy,tuning.upkeep);
            // The rate is 1.2% a year of the basis, charged monthly: a basis of 12,000,000 gives
            // 12,000 before scaling. A maintenance room cuts this to 80%.
            long basis=AssetBasis(s);f.repairs=Cost(Round(basis*.012m/12),market.construction,tuning.upkeep);
            if(InnExpansion.Has(open,BuildingKind.MaintenanceRoom))f.repairs=Round(f.repairs*.8m);
            SpecialFacilities.Complete(s,r);
            SpecialInfrastructure.Complete(s,r);
            f.administration=Cost(60000,market.wages,tuning.upkeep)+Round(r.Sales*.012m);
            // Basis/300 spreads depreciation over 300 months. Property tax on a 12,000,000 basis
            // is 6,000,000 × 1.4% / 12 = 7,000.
            f.depreciation=Round(basis/300.0m);f.propertyTax=Round(basis*.5m*1.4m/100/12);
            // Earlier months of the same year (month/12) that have a record. Income tax is worked
            // out after every cost line is set.
            var earlier=s.history.Where(h=>h.HasFinance&&h.month/12==s.month/12&&h.month<s.month).ToArray();
            f.taxableYearToDate=earlier.Sum(h=>h.PreTaxProfit)+r.PreTaxProfit;
            f.previousTaxPaid=earlier.Sum(h=>h.finance.incomeTax);
            // This month pays the change in year-to-date tax. Earlier pre-tax profit of 1,000,000
            // with 300,000 paid, plus -400,000 now, gives 180,000 due and a tax of -120,000.
            f.incomeTax=TaxDue(f.taxableYearToDate)-f.previousTaxPaid;r.profit=r.Revenue-r.Expenses;
            TownEconomy.RefreshDiagnosis(s,r.town);
        }
    }
}
