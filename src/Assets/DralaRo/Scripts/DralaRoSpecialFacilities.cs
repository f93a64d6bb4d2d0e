/*
 * Handles three optional inn facilities (a direct booking center, a reserve warehouse and cleaning
 * robot bases) and their monthly accounting. Create snapshots the opening reserve stock and the
 * robot workload into a SpecialFacilityReport. Complete then rewrites the month's booking fee,
 * robot running cost, food and utility costs and stock movement on the MonthReport and its
 * finance. Apply validates the finished report, checks that the save's stock still matches the
 * opening snapshot, and commits the closing stock. ValidateReport recomputes the fee and stock
 * balances, so a record whose figures disagree is rejected. The classes at the end are plain
 * serializable report records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
namespace DralaRo {
 public static class SpecialFacilities {
  public const long FoodCapacity=500000,FuelCapacity=300000,MaximumStockValue=1000000000;public const float RobotDaily=12f;
  /// <summary>
  /// Description looks entries up by each kind's offset from DirectBookingCenter, so this array
  /// must follow the enum order of the three kinds.
  /// </summary>
  public static readonly BuildingDef[] Definitions={new BuildingDef(BuildingKind.DirectBookingCenter,"自社予約センター",3,2,1800000,26000,0,3,"予約問い合わせは12%減少。実予約の一部を直販にし、該当する宿泊売上の送客手数料を省きます。複数棟でも加算しません。"),new BuildingDef(BuildingKind.ReserveWarehouse,"大型備蓄倉庫",4,3,2400000,24000,0,3,"保存食と燃料を買い置きし、価格変動を緩和。使用前の購入にも現金が必要で、下落時は割高な在庫が残ります。"),new BuildingDef(BuildingKind.CleaningRobotBase,"清掃ロボット基地",3,2,2600000,30000,0,3,"同階の客室の床清掃を代行。清掃仕事の40%まで、1日12仕事が上限。布団・浴室等は人手に残り、稼働原価もかかります。")};
  public static bool IsNew(BuildingKind k){return k==BuildingKind.DirectBookingCenter||k==BuildingKind.ReserveWarehouse||k==BuildingKind.CleaningRobotBase;}
  public static List<Building> Open(StudySave s){return StudyRules.Connected(s).Where(b=>!b.fireDamaged).ToList();}
  /// <summary>
  /// Re-checks fireDamaged, so callers may pass lists that were not filtered by Open.
  /// </summary>
  public static bool Has(IEnumerable<Building> open,BuildingKind kind){return open.Any(b=>b.kind==kind&&!b.fireDamaged);}
  /// <summary>
  /// Any number of undamaged centers gives the same 0.88, and none gives 1, so extra centers never
  /// stack.
  /// </summary>
  public static float DemandFactor(IEnumerable<Building> open){return Has(open,BuildingKind.DirectBookingCenter)?0.88f:1;}
  /// <summary>
  /// Keeps one base per floor, the one with the lowest id, so a second base on a floor adds no
  /// capacity.
  /// </summary>
  public static Building[] RobotBases(IEnumerable<Building> open){return open.Where(b=>b.kind==BuildingKind.CleaningRobotBase&&!b.fireDamaged).GroupBy(b=>b.floor).Select(g=>g.OrderBy(b=>b.id).First()).ToArray();}
  public static float RobotWork(StudySave s,MonthlyRoomUsage usage,IReadOnlyCollection<Building> open){
   Building[] bases=RobotBases(open);
   if(bases.Length==0||usage==null)return 0;
   float work=0;
   ServicePolicySettings policy=ServicePolicyRules.Current(s);
   // A narrower gap between check-out and check-in raises the load: hours 10 and 15 give 5/5 = 1,
   // and 11 and 14 give 1.67. A zero or negative gap lands on a clamp bound.
   float robotLoad=Mathf.Clamp(5f/(policy.checkInHour-policy.checkOutHour),.65f,2.5f);
   foreach(Building dock in bases){
    float covered=0;
    if(usage.reservations!=null&&usage.reservations.Count>0){
     foreach(RoomReservation res in usage.reservations)foreach(ReservedRoom room in res.rooms){
      // Rooms whose building is missing from open, or on another floor, add nothing for this dock.
      Building b=open.FirstOrDefault(v=>v.id==room.buildingId);
      // Per room this is people×nights×0.65 + 1.2. For example, 2 people for 3 nights give 5.1
      // before the weight, linen and load factors.
      if(b!=null&&b.floor==dock.floor)covered+=GuestRoomRules.CleaningWeight(b.kind)*(room.people*res.nights*.65f+1.2f)*InnExpansion.LinenFactor(b,open)*robotLoad;
     }
    }else foreach(RoomKindUsage kind in usage.kinds){
     // Without reservations, person-nights are split by the share of that kind's beds on the
     // dock's floor. For example, 4 of 10 beds gives 40%.
     int total=open.Where(b=>b.kind==kind.kind).Sum(b=>StudyRules.Def(b.kind).beds),same=open.Where(b=>b.kind==kind.kind&&b.floor==dock.floor).Sum(b=>StudyRules.Def(b.kind).beds);
     if(total>0)covered+=kind.personNights*GuestRoomRules.CleaningWeight(kind.kind)*same/total;
    }
    // Each base takes at most 40% of its floor's work and at most 12 jobs a day, for example 360
    // over 30 days.
    work+=Mathf.Min(covered*.4f,RobotDaily*usage.days);
   }
   return work;
  }
  public static SpecialFacilityReport Create(StudySave s,MonthReport r,IReadOnlyCollection<Building> open,int beforeDemand){
   // Returns null only when no building of the three kinds exists in any state and the reserve
   // holds no units.
   if(!s.buildings.Any(b=>IsNew(b.kind))&&((s.supplyReserve?.foodUnits??0)+(s.supplyReserve?.fuelUnits??0))==0)return null;
   open=open.Where(b=>!b.fireDamaged).ToArray();
   SpecialFacilityReport x=new SpecialFacilityReport{schema=1,month=s.month};
   x.centerId=open.FirstOrDefault(b=>b.kind==BuildingKind.DirectBookingCenter)?.id??0;
   x.warehouseId=open.FirstOrDefault(b=>b.kind==BuildingKind.ReserveWarehouse)?.id??0;
   // Clamped at zero, so a month where demand rose records no loss.
   x.demandBeforeDirect=beforeDemand;x.directDemandLost=Math.Max(0,beforeDemand-r.demand);x.robotBases=RobotBases(open).Length;
   x.opening=(s.supplyReserve??new SupplyReserve()).Copy();
   // A valid service-policy record already holds the robot work, so that figure is preferred over
   // recomputing it.
   x.robotWork=r.servicePolicy?.Valid==true?r.servicePolicy.robotCleaningWork:RobotWork(s,r.roomUsage,open);
   // Closing starts equal to opening; Complete replaces it with the month's stock movement.
   x.closing=x.opening.Copy();return x;
  }
  public static void Complete(StudySave s,MonthReport r){
   // Needs Create's report already stored on r. On entry f.booking must be 9% of lodging, because
   // ValidateReport checks bookingBefore against that.
   SpecialFacilityReport x=r.specialFacilities;if(x?.Valid!=true)return;
   MonthlyFinance f=r.finance;EconomySnapshot market=r.market;EconomyTuning tuning=EconomyTuning.Current(s);x.bookingBefore=f.booking;
   if(x.centerId>0){
    if(r.roomUsage?.reservations!=null&&r.roomUsage.reservations.Count>0){
     // Parties with an even bookingId count as direct sales. Without reservation data, half of
     // lodging is used instead.
     var d=r.roomUsage.reservations.Where(b=>(b.bookingId&1)==0).ToArray();
     x.directParties=d.Length;x.directLodging=d.Sum(b=>b.rooms.Sum(v=>v.lodgingRevenue));
    } else x.directLodging=r.lodging/2;
    // The fee is charged only on non-direct lodging. For example, lodging 1,000,000 with 400,000
    // direct gives 54,000.
    f.booking=Money((decimal)Math.Max(0,r.lodging-x.directLodging)*.09m);
    x.bookingSaved=x.bookingBefore-f.booking;
   }
   // Each robot job costs a base of 120, scaled by the energy index and the supplies tuning. For
   // example, 100 jobs cost a base of 12,000.
   x.robotCost=EconomyTuning.Money(JapanEconomy.Scale(Money((decimal)x.robotWork*120m),market.energy),tuning.supplies);f.specialOperating=x.robotCost;
   SupplyReserve stock=x.closing;
   if(x.warehouseId==0){
    // A damaged warehouse writes off the whole stock. A removed or disconnected one returns 80% of
    // it, for example 80,000 returned and 20,000 lost from a stock worth 100,000.
    if(s.buildings.Any(b=>b.kind==BuildingKind.ReserveWarehouse&&b.fireDamaged))x.stockLoss=stock.Value;else{
     x.returnedStock=Money(stock.Value*.8m);x.stockLoss=stock.Value-x.returnedStock;}
    x.closing=new SupplyReserve();f.stockLoss=x.stockLoss;f.inventoryDelta=x.InventoryDelta;return;
   }
   // A small reserve mitigates, but does not immunise, supply-price spikes.
   long foodQuote=r.food/2,utilityQuote=f.utilities/2;
   // The factors turn base-cost units into market prices. Food and fuel share one budget of a
   // quarter of cash, and food is processed first.
   decimal foodFactor=(decimal)Math.Max(.001f,market.food)*(decimal)tuning.supplies/100m,energyFactor=(decimal)Math.Max(.001f,market.energy)*(decimal)tuning.upkeep/100m;long budget=Math.Max(0,s.cash/4);
   long Process(long quote,decimal factor,long limit,bool food){
    long units=food?stock.foodUnits:stock.fuelUnits,value=food?stock.foodValue:stock.fuelValue;
    // targetValue is the month's need in base-cost units. Stock covers it up to what is on hand.
    long targetValue=factor>0?Math.Max(0,Money((decimal)quote/factor)):0,used=Math.Min(units,targetValue);
    // Stock used is valued at average cost, in proportion to units taken.
    long usedValue=units==0?0:used==units?value:(long)Math.Floor((decimal)value*used/units);
    // The part of the need that stock does not cover is paid at the quote's market rate.
    long usedCost=targetValue==0?quote:Money((decimal)quote*(targetValue-used)/targetValue);
    units-=used;value-=usedValue;
    long bought=0,cost=0;
    if(factor>0){
     // Refills up to one month's need, capped by capacity and by what the remaining budget can
     // buy.
     bought=Math.Max(0,Math.Min(Math.Min(targetValue,limit)-units,(long)Math.Floor(budget/factor)));
     cost=Money((decimal)bought*factor);
     // Rounding can push the cost one unit over budget, so one unit is dropped.
     if(cost>budget&&bought>0){bought--;cost=Money((decimal)bought*factor);}
     if(cost==0)bought=0;
     budget-=cost;
    }
    units+=bought;value+=cost;
    // Direct purchases leave this monthly usage but remain on hand for later months.
    if(food){stock.foodUnits=units;stock.foodValue=value;x.foodPurchase=cost;x.foodBoughtUnits=bought;x.foodUsed=usedValue;x.foodUsedUnits=used;x.foodSavings=quote-usedValue-usedCost;}
    else{stock.fuelUnits=units;stock.fuelValue=value;x.fuelPurchase=cost;x.fuelBoughtUnits=bought;x.fuelUsed=usedValue;x.fuelUsedUnits=used;x.fuelSavings=quote-usedValue-usedCost;}
    // This replaces the half quote in the month's costs. The cost of new purchases is carried in
    // stock rather than spent this month.
    return usedValue+usedCost;
   }
   r.food=r.food-foodQuote+Process(foodQuote,foodFactor,FoodCapacity,true);if(r.servicePolicy?.Valid==true)r.servicePolicy.mealFoodCost=r.food;
   f.utilities=f.utilities-utilityQuote+Process(utilityQuote,energyFactor,FuelCapacity,false);
   f.inventoryDelta=x.InventoryDelta;
  }
  /// <summary>
  /// Rounds halves away from zero, so 2.5 gives 3 and -2.5 gives -3.
  /// </summary>
  public static long Money(decimal v){return (long)Math.Round(v,0,MidpointRounding.AwayFromZero);}
  public static void Apply(StudySave s,MonthReport r){
   ValidateReport(r);SpecialFacilityReport x=r.specialFacilities;if(x?.Valid!=true)return;
   // Throws if the save's stock changed between Create and Apply.
   if(!(s.supplyReserve??new SupplyReserve()).Same(x.opening))throw new InvalidOperationException("備蓄の開始在庫が営業記録と一致しません。");
   s.supplyReserve=x.closing.Copy();
  }
  public static void ValidateStock(SupplyReserve q){
   if(q==null)return;
   // Units and values must lie within their limits, and units are zero exactly when value is zero.
   if(q.foodUnits<0||q.foodUnits>FoodCapacity||q.fuelUnits<0||q.fuelUnits>FuelCapacity||q.foodValue<0||q.fuelValue<0||q.foodValue>MaximumStockValue||q.fuelValue>MaximumStockValue||q.foodUnits==0!=(q.foodValue==0)||q.fuelUnits==0!=(q.fuelValue==0))throw new InvalidDataException("備蓄在庫の数量または金額が不正です。");
  }
  public static void ValidateReport(MonthReport r){
   SpecialFacilityReport x=r.specialFacilities;
   // With no report, the finance record must carry no special-facility amounts.
   if(x==null||x.schema==0){if(r.finance!=null&&(r.finance.specialOperating!=0||r.finance.stockLoss!=0||r.finance.inventoryDelta!=0))throw new InvalidDataException("特別設備の会計記録が欠けています。");return;}
   ValidateStock(x.opening);ValidateStock(x.closing);
   // The robot work may exceed bases × 12 × days by no more than 0.1, to allow for float error.
   if(x.schema!=1||x.month!=r.month||x.opening==null||x.closing==null||x.centerId<0||x.warehouseId<0||x.directLodging<0||x.directLodging>r.lodging||x.bookingSaved<0||x.bookingBefore<0||x.bookingSaved>x.bookingBefore||x.robotCost<0||float.IsNaN(x.robotWork)||float.IsInfinity(x.robotWork)||x.robotWork<0||x.robotBases<0||x.robotBases>StudyRules.Floors||x.robotWork>x.robotBases*SpecialFacilities.RobotDaily*StudyRules.Days(r.month)+.1f)throw new InvalidDataException("特別設備の営業記録が不正です。");
   // Value is conserved: opening plus purchases, minus amounts used, returned and lost, must equal
   // closing. Units must balance when a warehouse is open, and must be zero when it is not.
   if(new long[]{x.foodPurchase,x.fuelPurchase,x.foodBoughtUnits,x.fuelBoughtUnits,x.foodUsed,x.fuelUsed,x.foodUsedUnits,x.fuelUsedUnits,x.returnedStock,x.stockLoss}.Any(v=>v<0)||x.opening.Value+x.foodPurchase+x.fuelPurchase-x.foodUsed-x.fuelUsed-x.returnedStock-x.stockLoss!=x.closing.Value||r.finance?.schema!=1||r.finance.inventoryDelta!=x.InventoryDelta||r.finance.specialOperating!=x.robotCost||r.finance.stockLoss!=x.stockLoss||r.finance.booking!=x.bookingBefore-x.bookingSaved||x.bookingBefore!=Money((decimal)r.lodging*.09m)||r.finance.booking!=Money((decimal)(r.lodging-x.directLodging)*.09m)||x.foodUsedUnits>x.opening.foodUnits||x.fuelUsedUnits>x.opening.fuelUnits||x.foodUsed>x.opening.foodValue||x.fuelUsed>x.opening.fuelValue||x.foodBoughtUnits==0!=(x.foodPurchase==0)||x.fuelBoughtUnits==0!=(x.fuelPurchase==0)||(x.warehouseId>0&&(x.opening.foodUnits+x.foodBoughtUnits-x.foodUsedUnits!=x.closing.foodUnits||x.opening.fuelUnits+x.fuelBoughtUnits-x.fuelUsedUnits!=x.closing.fuelUnits))||(x.warehouseId==0&&(x.closing.foodUnits!=0||x.closing.fuelUnits!=0))||x.directDemandLost!=x.demandBeforeDirect-r.demand||x.directDemandLost<0||(x.centerId==0&&(x.directLodging!=0||x.directParties!=0||x.directDemandLost!=0)))throw new InvalidDataException("特別設備の在庫・費用・資金が一致しません。");
  }
  public static FacilityDescription Description(BuildingKind k){
   BuildingDef b=SpecialFacilities.Definitions[(int)k-(int)BuildingKind.DirectBookingCenter];
   // Adds a per-kind effect text after the definition's own detail.
   string effect=k==BuildingKind.DirectBookingCenter?"問い合わせ減少は新規の宿泊需要へ適用。予約番号が偶数の組を直販とし、その実際の宿泊売上を送客手数料から除外。食事・店の売上に追加の割引や収益を作りません。":k==BuildingKind.ReserveWarehouse?"対象は宿泊食材費と共通光熱費の各半分。購入額は現金から支払い、使用分を費用化します。基準原価で食材50万円・燃料30万円分まで、補充に使う資金は営業開始時現金の1/4まで。複数棟でも上限は増えません。撤去・未接続時は次の営業精算で残在庫を80%の金額で返品し、差額を損失処理。損傷時は在庫損失を記録。":"同階の客室のみ。基地は各階1棟分まで有効。人員配置は変更せず、代行した分を清掃の仕事量から除外します。代行1仕事につき基準120円の稼働原価。浴室・布団・ペット対応の人手は別に必要です。";
   return new FacilityDescription(b.name,$"{b.detail} {effect}","玄関へつながる通路に入口を接続。未接続・損傷中は稼働しません。",$"基準建設費{b.cost:#,0}円、月維持費{b.upkeep:#,0}円。維持費・修繕・税等の負担があり、建てた月から必ず黒字になる設備ではありません。");
  }
 }
 [Serializable] public sealed class ProcurementSaving{public int buildingId;public long before;public long saved;}
 [Serializable] public sealed class InsuranceAward{public int buildingId;public long gross;public long covered;}
 [Serializable] public sealed class InfrastructureReport{
  public int schema,month,insuranceId,procurementId,participants,ropewayPairs,ropewayRides;
  public long premium,procurementFee,ropewayCost,procurementSavings,insuranceCovered;
  /// <summary>
  /// Cost sums premium, procurementFee and ropewayCost.
  /// </summary>
  public bool Valid=>schema==1;public long Cost=>premium+procurementFee+ropewayCost;
  public List<ProcurementSaving> savings=new List<ProcurementSaving>();
  public List<InsuranceAward> awards=new List<InsuranceAward>();
 }
}
