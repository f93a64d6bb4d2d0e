/*
 * Holds the core rules of an inn-and-town building game. It covers the bounded elliptical plot
 * grid, calendar and money formatting, placing and demolishing buildings with costs and refunds,
 * and staff ability. Forecast turns a save into a MonthReport by chaining demand, room use,
 * staffing ratios, satisfaction, town, campaign, fire, solar and finance results. Apply then
 * commits that report to the save once per month and advances the month counter. Validate
 * normalizes a loaded save before use, and Def reads building data from the Definitions table
 * built at the end.
 */
using System; using System.Collections.Generic; using System.Linq; using UnityEngine;

namespace DralaRo {
public static class StudyRules {
    /// <summary>
    /// Grid bounds: x runs from -29 to 40 and z from -22 to 31. Buildings may stack up to three
    /// floors.
    /// </summary>
    public const int Width=70,Height=54,MinX=-29,MinZ=-22,Floors=3,LastMonth=36;
    public const int MaxRecordedMonth=12000;
    public const int W=Width,H=Height;
    /// <summary>
    /// A running survival mode uses its own final month, a sandbox save allows 12000 months, and
    /// any other save stops at month 36.
    /// </summary>
    public static int MonthLimit(StudySave save) => SurvivalRules.Active(save)?SurvivalRules.FinalMonth:save!=null&&save.sandbox?MaxRecordedMonth:LastMonth;
    public const float BasinHalfWidth=80f, BasinHalfDepth=60f;
    public const int TownAppealGoal=75; public const int TownVisitGoal=15000;
    public const float FloorHeight=2.8f,CellSize=2.3f,StaffProductivity=2f;
    public static readonly Vector2Int[] Directions={Vector2Int.left,Vector2Int.right,Vector2Int.up,Vector2Int.down};
    /// <summary>
    /// Looks up by position, so Definitions must hold each kind's entry at the index equal to that
    /// kind's numeric value.
    /// </summary>
    public static BuildingDef Def(BuildingKind k)=>Definitions[(int)k];
    // Historical purchase cost used for the 1/3 demolition refund.
    public static long AcquisitionCost(Building b)=>b.investment>0?b.investment:(b.kind==BuildingKind.Stairs?450000:b.kind==BuildingKind.Room?700000:b.kind==BuildingKind.Suite?1350000:b.kind==BuildingKind.Lodge?1900000:b.kind==BuildingKind.Shop?300000:b.kind==BuildingKind.Souvenir?550000:b.kind==BuildingKind.ManjuShop?340000:b.kind==BuildingKind.CoffeeShop?720000:b.kind==BuildingKind.SobaShop?780000:b.kind==BuildingKind.Bath?950000:b.kind==BuildingKind.PublicBath?1400000:Def(b.kind).cost);
    public static readonly string[] Roles={"受付","料理","清掃","給仕","休養"};
    public static readonly string[] Categories={"客室","食事・温泉","売店・庭","管理・階段","温泉街"};
    /// <summary>
    /// Month index 0 maps to April: (0+3)%12+1 = 4. Index 8 gives 12, and index 9 wraps to January.
    /// </summary>
    public static int CalendarMonth(int index)=>(index+3)%12+1;
    /// <summary>
    /// Index 13 gives year 13/12+1 = 2 and calendar month (16%12)+1 = 5, so it reads "2年目 5月".
    /// </summary>
    public static string Date(int index)=>$"{index/12+1}年目 {CalendarMonth(index)}月";
    /// <summary>
    /// Amounts under 10,000 in absolute value print as whole yen. Larger ones print in units of
    /// 10,000 with one decimal, so 1,234,567 becomes "123.5万円" and -25,000 becomes "-2.5万円".
    /// </summary>
    public static string Money(long value)=>Math.Abs(value)<10000?value.ToString("#,0")+"円":(value/10000.0).ToString("#,0.0")+"万円";
    /// <summary>
    /// Indexed by calendar month, not game month. February is always 28 days.
    /// </summary>
    public static int Days(int month)=>new[]{31,28,31,30,31,30,31,31,30,31,30,31}[CalendarMonth(month)-1];
    /// <summary>
    /// Demand multiplier per calendar month: August is highest at 1.32 and June lowest at 0.76. The
    /// first game month, April, uses 1.04.
    /// </summary>
    public static float Season(int index)=>new[]{1.12f,.80f,.97f,1.04f,1.22f,.76f,1.05f,1.32f,.91f,1.14f,1.20f,1.30f}[CalendarMonth(index)-1];
    /// <summary>
    /// Above 1.15 (May, August, November, December) counts as peak. Below 0.85 (February, June)
    /// counts as off-season.
    /// </summary>
    public static string SeasonName(int index)=>Season(index)>1.15f?"繁忙期":Season(index)<.85f?"閑散期":"通常期";
    // Walkable land is an ellipse inside the grid rectangle.
    public static bool Inside(int x,int z){if(x<MinX||z<MinZ||x>=MinX+Width||z>=MinZ+Height)return false;
        // The ellipse is centred on cell (5.5, 4.5) in world units. Each cell is measured from its
        // far edge (+0.5) and scaled by CellSize. On the centre row, x=-28 passes ((33.5+0.5)*2.3
        // = 78.2 ≤ 79.5) but x=-29 fails, so the land spans x -28..39 and z -20..29 inside the
        // rectangle.
        float u=(Mathf.Abs(x-5.5f)+.5f)*CellSize/79.5f,v=(Mathf.Abs(z-4.5f)+.5f)*CellSize/59.5f;return u*u+v*v<=1f;}
    /// <summary>
    /// The save is not consulted, so every cell inside the ellipse counts as unlocked.
    /// </summary>
    public static bool Unlocked(StudySave s,int x,int z)=>Inside(x,z);
    public static bool PlotUsable(int x,int z)=>Inside(x,z);
    /// <summary>
    /// Same land test, plus a floor index from 0 to 2.
    /// </summary>
    public static bool PlotEditable(int x,int z,int floor)=>floor>=0&&floor<Floors&&Inside(x,z);
    /// <summary>
    /// Matches any building whose storeys span the floor. A two-storey building on floor 0 is
    /// therefore also returned for floor 1. The first match in list order wins.
    /// </summary>
    public static Building At(StudySave s,int x,int z,int floor=0)=>s.buildings.FirstOrDefault(b=>b.floor<=floor&&b.floor+b.Storeys>floor&&b.Contains(x,z));
    /// <summary>
    /// Ground-floor cells of everything reachable on foot.
    /// </summary>
    public static HashSet<Vector2Int> Paths(StudySave s)=> FloorRules.OnFloor(FloorRules.Reachable(s),0);
    /// <summary>
    /// Only cells that touch a side count; diagonal corners never become doors. For a 2x2 building
    /// at (2,3), the candidates are (2,2), (3,2), (2,5), (3,5), (1,3), (1,4), (4,3) and (4,4).
    /// </summary>
    public static List<Vector2Int> Doors(Building b,HashSet<Vector2Int> paths){var doors=new List<Vector2Int>();
// A building can have several entrances.
for(int x=b.x;x<b.x+b.W;x++){var n=new Vector2Int(x,b.z-1);if(paths.Contains(n))doors.Add(n);n=new Vector2Int(x,b.z+b.H);if(paths.Contains(n))doors.Add(n);}
for(int z=b.z;z<b.z+b.H;z++){var n=new Vector2Int(b.x-1,z);if(paths.Contains(n))doors.Add(n);n=new Vector2Int(b.x+b.W,z);if(paths.Contains(n))doors.Add(n);}
// Watermill buildings keep only the side cells their own entrance rule accepts.
if(b.kind==BuildingKind.WatermillSoba)doors=doors.Where(p=>WatermillRules.EntranceAllowed(b,p)).ToList();return doors;}
    public static List<Building> Connected(StudySave s){
        HashSet<Vector3Int> p=FloorRules.Reachable(s);var doors=FloorRules.Entrances(s);
        // Paths and arrival equipment always count. Other buildings need an external access point.
        // If they also have an entry in the entrance map, that entrance must be reachable from the
        // walkable set.
        return s.buildings.Where(b=>FloorRules.Walkable(b.kind)||FloorRules.ArrivalEquipment(b.kind)||(FloorRules.ExternalAccessPoint(b,p)&&(!doors.TryGetValue(b.id,out var o)||
        FloorRules.CanReach(p,o)))).ToList();
    }
    /// <summary>
    /// An empty history fails, because rank defaults to 300 and appeal is null, which fails the ≥
    /// comparison. Cash must not be negative, and the latest report must show rank 100 or better.
    /// </summary>
    public static bool TownGoalMet(StudySave s)=>s.cash>=0&&(s.history.LastOrDefault()?.rank??300)<=100
        &&s.history.LastOrDefault()?.town?.appeal>=TownAppealGoal&&s.totalTownVisits>=TownVisitGoal;

    /// <summary>
    /// The checks run in a fixed order and stop at the first failure, which supplies the reason
    /// text. The probe building is only tested, never added to the save.
    /// </summary>
    public static bool CanPlace(StudySave s,BuildingKind kind,int x,int z,bool rotated,out string reason,int floor=0,bool reversed=false){
        if(StudyDemo.Complete(s)){reason="体験版の営業期間は終了しました。製品版で続けられます。";return false;}
        if(!StudyDemo.CanBuild(kind)){reason="この施設は製品版で建設できます。";return false;}
        if(kind==BuildingKind.MotorRoad&&!RoadTransportRules.CanBuild(s)){reason=RoadTransportRules.Requirement(s);return false;}
        // The reversed flag is kept only for kinds that allow four orientations. Every other kind
        // is probed unreversed.
        var probe=new Building{kind=kind,x=x,z=z,rotated=rotated,reversed=WatermillRules.FourWay(kind)&&reversed,floor=floor};
        if(!FloorRules.CanBuild(s,probe,out reason))return false;
        if(!MoreGuestFacilities.CanSite(s,probe,out reason))return false;
        if(!InnExpansion.CanSite(s,probe,out reason))return false;
        // Cost depends on kind and floor, so the same kind can be affordable on one floor and not
        // another.
        if(s.cash<JapanEconomy.ConstructionCost(s,kind,floor)){reason="建設資金が足りません。";return false;}
        reason="設置できます。";return true;
    }
    public static bool Place(StudySave s,BuildingKind k,int x,int z,bool rotate,out string reason,int floor=0,bool reversed=false){
        if(!CanPlace(s,k,x,z,rotate,out reason,floor,reversed))return false;
        var priced=JapanEconomy.ConstructionCost(s,k,floor);
        // A motor road placed on the ground floor looks for an existing building at that cell to
        // pave rather than adding a new one.
        var target=k==BuildingKind.MotorRoad&&floor==0?At(s,x,z,0):null;
        // Paving converts the street in place and keeps its id. The new investment is the street's
        // old acquisition cost plus the paving price, so a later refund covers both: a street
        // bought for 12,000 and paved for 80,000 holds 92,000 and refunds 30,666.
        if(target!=null&&target.kind==BuildingKind.Street){s.cash-=priced;s.monthConstruction+=priced;target.investment=AcquisitionCost(target)+priced;target.kind=BuildingKind.MotorRoad;reason="石畳を車道に舗装しました。車両用の接続を確認してください。";return true;}
        s.cash-=priced;s.monthConstruction+=priced;
        // Ids come from the nextBuilding counter, which is then incremented. The paid price is
        // stored as investment and becomes the basis of the demolition refund.
        s.buildings.Add(new Building{id=s.nextBuilding++,kind=k,x=x,z=z,rotated=rotate,reversed=WatermillRules.FourWay(k)&&reversed,floor=floor,investment=priced});
        // The newly added building is last in the list, which is how the ropeway hook receives it.
        RopewayRules.OnPlaced(s,s.buildings.Last());
        reason=$"{floor+1}階に{Def(k).name}を建設しました。";return true;
    }
    // Permanent construction/change operations have one small eligibility helper.
    internal static bool CanChangeSite(StudySave s,Building b,out string reason){
        // Callers pass the result of an id lookup, so an unknown id arrives here as null.
        if(b==null){reason="建物を選んでください。";return false;}
        // The ground-floor path at cell (5,0) is the fixed entrance walkway and can never be
        // changed.
        if(b.kind==BuildingKind.Path&&b.floor==0&&b.x==5&&b.z==0){reason="玄関の通路は撤去できません。";return false;}
        // Ground-floor cells reserved for the town access road are protected too.
        if(b.floor==0&&TownAccess.Reserved(s,b.x,b.z)){reason="入口の道の接続部は撤去できません。";return false;}
        reason="";return true;
    }
    public static bool CanRemove(StudySave s,int id,out string reason){var b=s.buildings.FirstOrDefault(v=>v.id==id);
        if(!CanChangeSite(s,b,out reason))return false;
        // Removal is refused while the floor rules report that something above depends on this
        // building.
        if(!FloorRules.CanRemove(s,b)){reason="上階を支えています。上の施設を先に撤去してください。";return false;}
        reason="撤去できます。";return true;}
    /// <summary>
    /// Integer division truncates: a room with no stored investment falls back to 700,000 and
    /// refunds 233,333. A fire-damaged building refunds nothing.
    /// </summary>
    public static long DemolitionRecovery(Building b)=>b.fireDamaged?0:AcquisitionCost(b)/3;
    public static bool Remove(StudySave s,int id,out string reason){
        // CanRemove only succeeds when the id exists, so First finds the building here.
        if(!CanRemove(s,id,out reason))return false;var b=s.buildings.First(v=>v.id==id);
        var recovery=DemolitionRecovery(b);s.cash+=recovery;s.monthDemolition+=recovery;
        // Any building paired with the removed one by ropeway has its partner id reset to 0, so no
        // link points at a missing id.
        foreach(var pair in s.buildings.Where(v=>v.ropewayPartner==b.id))pair.ropewayPartner=0;
        s.buildings.Remove(b);reason=b.fireDamaged?"被災した建物を撤去しました。回収できる資材はありません。":"撤去し、建設時の費用の3分の1を回収しました。";return true;
    }
    public static Employee[] Candidates(StudySave s)=>RecruitmentRules.Candidates(s);
    /// <summary>
    /// The argument is an index into the current candidate list. It is converted to that
    /// candidate's id before hiring.
    /// </summary>
    public static bool Hire(StudySave s,int candidate,out string reason)
    {
        var candidates=Candidates(s);
        if(candidate<0||candidate>=candidates.Length){reason="現在の採用候補を選んでください。";return false;}
        return RecruitmentRules.Hire(s,candidates[candidate].id,RecruitmentRules.Current(s),out reason);
    }
    public static float EmployeeAbility(Employee e,StaffRole role){
        // The resting role contributes no ability. For other roles, skill 45 at zero fatigue gives
        // (0.55+0.45) × 1 × work factor × 2. Fatigue 50 scales that by 0.775, and fatigue 100 by
        // 0.55.
        if(role==StaffRole.Rest)return 0;
        // Fatigue multiplies the whole ability.
        return (.55f+e.Skill(role)/100f)*Mathf.Lerp(1f,.55f,e.fatigue/100f)*RecruitmentRules.WorkFactor(e)*StudyRules.StaffProductivity;
    }
    public static float Ability(StudySave s,StaffRole role)=>s.staff.Where(e=>e.role==role).Sum(e=>EmployeeAbility(e,role));
    /// <summary>
    /// One ability point handles 8 cleaning units or 9 units of other work per day.
    /// </summary>
    public static float EmployeeDailyCapacity(Employee e,StaffRole role)=>EmployeeAbility(e,role)*(role==StaffRole.Cleaning?8:9);
    public static float StaffDailyCapacity(StudySave s,StaffRole role)=>Ability(s,role)*(role==StaffRole.Cleaning?8:9);

    public static MonthReport Forecast(StudySave s){
        // Adjustment notes are read from the save as passed in, before the variable is switched to
        // the policy-adjusted copy used for the rest of the forecast.
        string[] serviceAdjustments=SimpleServicePolicyRules.Active(s)?SimpleServicePolicyRules.Build(s,s.servicePolicyMode).notes:null;
        s=SimpleServicePolicyRules.ApplyToCopy(s);
        var market=JapanEconomy.Current(s,null);
        var tuning=EconomyTuning.Current(s);
        var boom=HorseGameBoomRules.Plan(s);
        var connected=Connected(s);
        float solarReduction=SolarPowerRules.Reduction(s,connected);
        var policyActive=ServicePolicyRules.Active(s);var policy=policyActive?ServicePolicyRules.Current(s):null;
        // Only connected buildings supply beds. Unconnected rooms add nothing to capacity.
        int beds=connected.Sum(b=>Def(b.kind).beds);int days=Days(s.month);
        float suiteBeds=connected.Where(b=>b.kind==BuildingKind.Suite).Sum(b=>Def(b.kind).beds);
        // Suites add 15 times their share of beds. Other bed buildings add a bed-weighted quality
        // over all beds. With 4 suite beds out of 10, suites alone add 6 points.
        float quality=beds==0?0:suiteBeds/beds*15+connected.Where(b=>Def(b.kind).beds>0&&b.kind!=BuildingKind.Suite).Sum(b=>Def(b.kind).beds*GuestRoomRules.QualityPoints(s,b,connected))/beds;
        // Each room counts garden weight within 4 cells, capped at 3. The average per room is
        // doubled, then the solar-panel scenery penalty is subtracted.
        float view=connected.Where(b=>Def(b.kind).beds>0).Sum(b=>Mathf.Min(3,connected.Where(g=>Vector2Int.Distance(g.Cell,b.Cell)<4).Sum(g=>TownAmenities.GardenWeight(g.kind)))); float viewBonus=(connected.Count(b=>Def(b.kind).beds>0)==0?0:view/connected.Count(b=>Def(b.kind).beds>0)*2)-SolarPowerRules.RoomSceneryPenalty(s,connected);
        // No workload gives a full ratio of 1. Otherwise capacity over workload is clamped to
        // 0..1, so 9 of capacity against 12 of work gives 0.75.
        float LoadRatio(float capacity,float workload)=>workload<.001f?1:Mathf.Clamp01(capacity/workload);
        // Up to two open baths add 10% each, and any shop adds 2.5%. Town demand bonus multiplies
        // the result.
        float localDemand=(1+Mathf.Min(2,connected.Count(b=>b.kind==BuildingKind.OpenBath))*.10f+Mathf.Min(1,connected.Count(b=>b.kind==BuildingKind.Shop))*.025f)*(1+TownEconomy.DemandBonus(s));
        // Reference nightly rate: reputation 50, meal level 1 and quality 10 give 14000 + 1750 + 0
        // + 1600 = 17,350 before market spending.
        float modestRate=(14000+s.reputation*35+(s.meal-1)*1800+quality*160)*market.spending;
        if(policyActive)modestRate=(12500+s.reputation*35+quality*160+(policy.breakfastEnabled?600:0)+(policy.dinnerEnabled?1800:0)+(policy.service==ServiceStyle.Attentive?1200:policy.service==ServiceStyle.Self?-900:0))*market.spending;
        float priceFactor=policyActive?ServicePolicyRules.PriceFactor(s,connected,modestRate):TownEconomy.LodgingPriceFactor(s,market.spending,modestRate);
        float attraction=(105+s.reputation*2.6f+s.advertising*55)*Season(s.month)*priceFactor*localDemand;
        if(policyActive)attraction*=ServicePolicyRules.DemandMultiplier(s,connected);
        // Guests split 88% domestic and 12% inbound, each scaled by its own market index.
        int domestic=Mathf.RoundToInt(attraction*.88f*market.domestic);
        int inbound=Mathf.RoundToInt(attraction*.12f*market.inbound);
        domestic=EconomyTuning.People(domestic,tuning.lodgingDemand);inbound=EconomyTuning.People(inbound,tuning.lodgingDemand);
        // Without a valid market, the whole attraction becomes demand and the domestic/inbound
        // split is ignored.
        int baseDemand=market.Valid?domestic+inbound:EconomyTuning.People(Mathf.RoundToInt(attraction),tuning.lodgingDemand);
        // Boom guests are added to domestic only. The value kept in demand is taken before
        // campaign and later factors and is what CampaignRules.Evaluate receives.
        int boomDemand=Mathf.RoundToInt(domestic*boom.lodgingDemandPercent/100f);domestic+=boomDemand;baseDemand+=boomDemand;int demand=baseDemand;
        if(CampaignRules.Active(s)){float factor=CampaignRules.DemandMultiplier(s);domestic=Mathf.RoundToInt(domestic*factor);inbound=Mathf.RoundToInt(inbound*factor);
            baseDemand=market.Valid?domestic+inbound:Mathf.RoundToInt(demand*factor);}
        // Demand after the campaign but before direct-booking and survival changes, passed to
        // SpecialFacilities.Create.
        int campaignDemand=baseDemand;
        // A booking factor of 1 or more is ignored; only reductions apply.
        float directBookingFactor=SpecialFacilities.DemandFactor(connected);if(directBookingFactor<1){domestic=Mathf.RoundToInt(domestic*directBookingFactor);inbound=Mathf.RoundToInt(inbound*directBookingFactor);baseDemand=market.Valid?domestic+inbound:Mathf.RoundToInt(baseDemand*directBookingFactor);}
        var survivalExtra=SurvivalRules.ExtraDemand(s,baseDemand);baseDemand+=survivalExtra;domestic+=survivalExtra;
        // Nights cannot exceed bed capacity: 10 beds in a 30-day month cap nights at 300.
        int nights=Mathf.Min(baseDemand,beds*days);
        var pre=new MonthReport{month=s.month,beds=beds,nights=nights,demand=baseDemand,market=market,economicTuning=tuning};
        // After Capture, the policy report is read from pre. Under an active policy, the night
        // count is also taken back from pre.
        var roomUse=RoomUsageRules.Capture(s,pre,connected);var policyReport=pre.servicePolicy;if(policyActive)nights=pre.nights;
        // Cleaning load per day weights each room kind's person-nights by its cleaning weight.
        float perDay=(float)nights/days;float cleaningWork=roomUse.kinds.Sum(k=>k.personNights*GuestRoomRules.CleaningWeight(k.kind))/days;
        if(!policyActive)cleaningWork=Mathf.Max(0,cleaningWork-SpecialFacilities.RobotWork(s,roomUse,connected)/days);
        // Public bath load excludes the share of guests using a private bath.
        float publicWork=roomUse.kinds.Sum(k=>k.personNights*(1-GuestRoomRules.PrivateBathShare(k.kind)))/days;
        // Cooking is capped at 12 per connected kitchen, whatever the staff capacity. A laundry
        // raises cleaning capacity by 25%.
        float reception=LoadRatio(StaffDailyCapacity(s,StaffRole.Reception),perDay),cooking=LoadRatio(Mathf.Min(connected.Count(b=>b.kind==BuildingKind.Kitchen)*12,StaffDailyCapacity(s,StaffRole.Cooking)),perDay),cleaning=LoadRatio(StaffDailyCapacity(s,StaffRole.Cleaning)*(connected.Any(b=>b.kind==BuildingKind.Laundry)?1.25f:1),cleaningWork);
        float service=LoadRatio(StaffDailyCapacity(s,StaffRole.Service),perDay),bath=LoadRatio(connected.Count(b=>b.kind==BuildingKind.Bath)*8+connected.Count(b=>b.kind==BuildingKind.OpenBath)*12,publicWork),dining=LoadRatio(InnExpansion.DiningCapacity(connected),perDay);
        // With a service policy, each ratio is recomputed from the policy report's workloads
        // instead of nightly guests.
        if(policyActive){
            reception=LoadRatio(StaffDailyCapacity(s,StaffRole.Reception),policyReport.receptionWork/days);
            cooking=LoadRatio(Mathf.Min(connected.Count(b=>b.kind==BuildingKind.Kitchen)*12,StaffDailyCapacity(s,StaffRole.Cooking)),policyReport.cookingWork/days);
            cleaning=LoadRatio(StaffDailyCapacity(s,StaffRole.Cleaning)*(connected.Any(b=>b.kind==BuildingKind.Laundry)?1.25f:1),policyReport.cleaningWork/days);
            service=LoadRatio(StaffDailyCapacity(s,StaffRole.Service),policyReport.serviceWork/days);
            bath=LoadRatio(connected.Count(b=>b.kind==BuildingKind.Bath)*8+connected.Count(b=>b.kind==BuildingKind.OpenBath)*12,policyReport.publicBathWork/days);
            dining=LoadRatio(InnExpansion.DiningCapacity(connected),policyReport.diningWork/days);
        }
        float robotWork=policyActive?policyReport.robotCleaningWork:SpecialFacilities.RobotWork(s,roomUse,connected);
        // Robot work is added to both capacity and workload, so it raises the ratio without
        // passing 1. Capacity 10, work 20 and robots 5 give 15/25 = 0.6 instead of 0.5.
        if(robotWork>0){var baseWork=policyActive?policyReport.cleaningWork/days:cleaningWork;cleaning=LoadRatio(StaffDailyCapacity(s,StaffRole.Cleaning)*(connected.Any(b=>b.kind==BuildingKind.Laundry)?1.25f:1)+robotWork/days,baseWork+robotWork/days);}
        // Every 900 yen charged above the reference rate costs one satisfaction point. A price of
        // 20,000 against 17,350 gives about 2.9.
        float price=policyActive?ServicePolicyRules.AverageRate(s,connected)+(policyReport.personNights>0?((float)policyReport.breakfastMeals*policy.breakfastPrice+(float)policyReport.dinnerMeals*policy.dinnerPrice)/policyReport.personNights:0):s.price;float extra=Mathf.Max(0,price-modestRate)/900;
        float sat=80+(s.meal-1)*7+(s.amenities-1)*4+quality+viewBonus+Mathf.Min(1,connected.Count(b=>b.kind==BuildingKind.OpenBath))*5-extra;
        if(policyActive)sat=80+quality+viewBonus+Mathf.Min(1,connected.Count(b=>b.kind==BuildingKind.OpenBath))*5-extra+policyReport.satisfactionDelta;
        // Shortfalls subtract by weight. A cooking ratio of 0.8 costs 0.2 × 25 = 5 points.
        sat-=(1-reception)*18+(1-cooking)*25+(1-cleaning)*22+(1-service)*18+(1-bath)*24+(1-dining)*18;
        // Average staff fatigue costs 0.08 points per fatigue point, but only when there are
        // guests and staff.
        if(perDay>0&&s.staff.Count>0)sat-=(float)s.staff.Average(e=>e.fatigue)*.08f;
        // A month with no nights scores 0. Otherwise satisfaction is held between 10 and 98.
        int satisfaction=nights==0?0:Mathf.Clamp(Mathf.RoundToInt(sat),10,98);
        // Occupancy is a percentage of bed-nights, so 240 nights on 10 beds over 30 days is 80.
        // Inbound nights keep inbound's share of demand.
        var r=new MonthReport{month=s.month,nights=nights,demand=baseDemand,beds=beds,occupancy=beds==0?0:Mathf.RoundToInt(nights*100f/(beds*days)),satisfaction=satisfaction,season=SeasonName(s.month),
            market=market,economicTuning=EconomyTuning.Normalize(tuning),
            domesticDemand=market.Valid?domestic:baseDemand,inboundDemand=market.Valid?inbound:0,inboundNights=market.Valid&&baseDemand>0?Mathf.RoundToInt((float)(nights*inbound)/baseDemand):0,
            receptionRatio=reception,cookingRatio=cooking,cleaningRatio=cleaning,serviceRatio=service,bathRatio=bath,diningRatio=dining};
        // Counts non-path, non-landscape buildings missing from the connected set.
        r.disconnected=s.buildings.Count(b=>!FloorRules.Walkable(b.kind)&&!TownAmenities.IsLandscape(b.kind))-connected.Count(b=>!FloorRules.Walkable(b.kind)&&!TownAmenities.IsLandscape(b.kind));
        r.horseGameBoom=boom;
        r.roomUsage=roomUse;r.servicePolicy=policyReport;r.servicePolicyMode=s.servicePolicyMode;r.serviceAssessmentStyle=SimpleServicePolicyRules.AssessmentStyle(s);r.servicePolicyAdjustments=serviceAdjustments;r.operatingCapacity=OperatingCapacitySnapshot.Capture(s);r.specialFacilities=SpecialFacilities.Create(s,r,connected,campaignDemand);
        // When the town reports guest cohorts, overnight town satisfaction is blended in at 10%.
        r.town=TownEconomy.Forecast(s,policyReport!=null?policyReport.arrivalPeople:nights,policyReport,boom);if(nights>0&&r.town.cohorts!=null){float overnight=r.town.overnightSatisfaction;satisfaction=Mathf.Clamp(Mathf.RoundToInt(satisfaction*.9f+overnight*.1f),10,98);r.satisfaction=satisfaction;}
        r.lodging=roomUse.LodgingRevenue;
        // Shops sell at most to all guests, at 65% per shop. One shop with 300 nights,
        // satisfaction 80 and full service gives 300 × 0.65 × 0.8 × 1900 = 296,400 before tuning.
        r.shop=EconomyTuning.Money((long)Math.Round(nights*Mathf.Min(1,connected.Count(b=>b.kind==BuildingKind.Shop)*.65f)*satisfaction/100f*service*1900),tuning.spending);
        // Food cost per night by meal level is 1,400, 2,400 or 3,900, scaled by the cooking ratio.
        r.food=policyActive?policyReport.mealFoodCost:EconomyTuning.Money(JapanEconomy.Scale((long)Math.Round(nights*new[]{1400,2400,3900}[s.meal]*cooking),market.food),tuning.supplies);
        // Shop goods cost 48% of shop revenue and are booked with consumables.
        r.consumables=policyActive?policyReport.amenityCost+EconomyTuning.Money(JapanEconomy.Scale((long)(r.shop*.48),market.food),tuning.supplies):EconomyTuning.Money(JapanEconomy.Scale(nights*(new[]{350,650,1100}[s.amenities]+350L)+(long)(r.shop*.48),market.food),tuning.supplies);
        r.wages=s.staff.Sum(e=>JapanEconomy.Wage(s,e,market));r.upkeep=s.buildings.Sum(b=>JapanEconomy.Upkeep(s,b.kind,market,solarReduction));
        // Advertising levels 0 to 3 select a monthly promotion cost.
        r.promotion=JapanEconomy.Scale(new[]{0L,120000,320000,650000}[s.advertising],market.spending);
        // Training costs 70,000 per level, only while a training room is connected.
        r.training=connected.Any(b=>b.kind==BuildingKind.Training)?JapanEconomy.Scale((long)s.training*70000,market.wages):0;
        r.support=JapanEconomy.Support(market,r.wages);
        r.campaign=CampaignRules.Evaluate(s,r,demand);
        // A valid campaign adds its advertising cost and, if there were guests, shifts
        // satisfaction within 10..98.
        if(r.campaign?.Valid??false){r.promotion+=r.campaign.AdvertisingCost;if(nights>0){satisfaction=Mathf.Clamp(satisfaction+r.campaign.satisfactionDelta,10,98);r.satisfaction=satisfaction;}}
        // FinanceRules.Complete runs after the income and cost lines above are set. The profit
        // read by the diagnosis below is only read after this call.
        r.fire=TownFireRules.Evaluate(s,r);r.solar=SolarPowerRules.Capture(s,r,solarReduction);FinanceRules.Complete(s,r);r.survivalExtraDemand=survivalExtra;
        r.assessment=InnCompetition.Assess(s,r);
        // Reputation moves 24% toward satisfaction: 50 with satisfaction 80 becomes 57. A month
        // without guests loses 3, not going below 0.
        r.reputation=nights>0?Mathf.Clamp(Mathf.RoundToInt(Mathf.Lerp(s.reputation,satisfaction,.24f)),0,100):Mathf.Max(0,s.reputation-3);
        // Rank 300 is worst and 1 is best. Reputation 57 with 1,000 total nights gives 300 - 114 -
        // 45 = 141.
        r.rank=Mathf.Clamp(300-r.reputation*2-Mathf.RoundToInt(Mathf.Log10(Mathf.Max(1,s.totalNights+nights))*15),1,300);
        // Load is four tasks per guest-day over 18 units per worker. With 9 guests a day and work
        // factor 4, that is 36/72 = 0.5. Guests with no working staff force 3. The policy path and
        // campaign participants replace or add to this load.
        float work=s.staff.Where(e=>!(e.role==StaffRole.Rest)).Sum(RecruitmentRules.WorkFactor);r.workload=work==0?(perDay>0?3:0):perDay*4/(work*9*2);if(work>0&&r.specialFacilities?.robotWork>0)r.workload=Mathf.Max(0,r.workload-r.specialFacilities.robotWork/days/(work*9*2));if(policyActive)r.workload=work==0?(policyReport.receptionWork+policyReport.cookingWork+policyReport.cleaningWork+policyReport.serviceWork>0?3:0):(policyReport.receptionWork+policyReport.cookingWork+policyReport.cleaningWork+policyReport.serviceWork)/(days*work*9*2);if(r.campaign?.participants>0&&work>0)r.workload+=r.campaign.participants*.12f/(days*work*9*2);
        float[] ratios={reception,cooking,cleaning,service,bath,dining};string[] bottleneck={"受付の担当が不足しています。","調理能力が不足。厨房と料理担当を確認してください。","清掃が追いつきません。清掃担当・洗濯室を検討しましょう。","給仕が不足しています。担当を増やすと食事と物販を支えられます。","入浴設備が混雑します。温泉を増やす余地があります。","食事処の受入人数が不足しています。"};
        // On ties, the first role in the array is reported.
        int weakest=Array.IndexOf(ratios,ratios.Min());
        // Messages are checked in order: no connected rooms, unconnected buildings, a ratio under
        // 0.9, a loss, occupancy under 65, then tired staff.
        r.diagnosis=beds==0?"玄関とつながった客室がありません。通路を確認してください。":r.disconnected>0?$"未接続の施設が{r.disconnected}件。維持費は発生しますが営業に使えません。":ratios[weakest]<.9f?bottleneck[weakest]:r.profit<0?"今月は"+Money(-r.profit)+"の赤字です。帳簿で費用の内訳を確認しましょう。":r.occupancy<65?"空室に余裕があります。宣伝か料金を見直す方法があります。":s.staff.Any(e=>e.fatigue>65)?"疲れた従業員がいます。休養や休憩室を検討しましょう。":"営業に余裕があります。需要と運営能力を見ながら増改築できます。";
        // One player-facing voice per generation, taken from its largest cohort.
        foreach(var age in new[]{GuestAge.Young,GuestAge.Adult,GuestAge.Senior}){var spoken=r.town.cohorts?.Where(g=>g.age==age&&g.visitors>0).OrderByDescending(g=>g.visitors).FirstOrDefault();if(spoken!=null)r.comments.Add(spoken.Label+"："+spoken.feedback);}
        if(boom.dayFans>0)r.comments.Add($"{HorseGameBoomRules.PhaseName(boom.phase)}：ゲームをきっかけにした日帰り客 {boom.dayFans:N0}人。"+(boom.phase==HorseGameBoomPhase.Regulars?"ブーム後も温泉街を訪れる常連が残っています。":"来客増は一時的です。満員や予算不足で利用できない客もいます。"));
        if(r.fire?.events?.Count>0)r.comments.Add("月末の火災で営業を休止した施設があります。計画中に修繕できます。");
        // A weak external market prepends a note to whichever diagnosis was chosen.
        if(market.Valid&&market.domestic<.75f)r.diagnosis=$"外部市場の旅行需要が低迷しています（国内需要指数{market.domestic*100:F0}）。値下げや宣伝だけで完全には戻りません。資金と固定費を確認。 "+r.diagnosis;
        // A month without guests returns early with town-based diagnosis and comments, skipping
        // the guest comments below.
        if(nights==0){r.diagnosis=r.town.dayVisitors>0?(r.profit<0?"宿泊のない月も旅館の給与・基本維持費がかかり、全体は赤字です。客室を接続するか、余分な施設・宣伝を見直しましょう。 ":"")+r.town.diagnosis:"営業できる客室か街の施設を、玄関から通路でつないでください。";if(r.town.facilities.Any(f=>f.visits>0&&s.buildings.Any(b=>b.id==f.buildingId&&b.kind==BuildingKind.PublicBath)))r.comments.Add("外湯を楽しみに日帰りで訪れました。");if(r.town.multiStopVisitors>0)r.comments.Add("歩いて何軒か回れる温泉通りがよかったです。");if(r.town.revenue>0)r.comments.Add("散策の途中でお店に寄ることができました。");return r;}
        // One comment about meals, one about baths and one about stay quality are added, each
        // picking the first condition that matches.
        r.comments.Add(policyActive?(policyReport.unservedBreakfasts+policyReport.unservedDinners>0?"予約した食事の提供に不足がありました。":policyReport.dinnerMeals>0?"宿で夕食を楽しめました。":policyReport.breakfastMeals>0?"宿で朝食をとり、日中は街を楽しめました。":"素泊まりを選び、自分の予定で街を楽しめました。"):cooking<.9?"料理の提供に余裕がないようでした。":s.meal==2?"夕食の会席が旅の楽しみになりました。":"温かい夕食をゆっくり楽しめました。");
        r.comments.Add(bath<.9?"お風呂が混んでいました。":connected.Count(b=>b.kind==BuildingKind.OpenBath)>0?"露天風呂からの眺めが印象に残りました。":"温泉に入ってのんびりできました。");
        r.comments.Add(SolarPowerRules.RoomSceneryPenalty(s,connected)>1?"窓の近くに太陽光パネルが広がり、山里の眺めが少し残念でした。":cleaning<.9?"客室の清掃が気になりました。":extra>6?"設備やサービスに対して料金が高く感じます。":viewBonus>2?"部屋から小庭が見えるのがよかったです。":"落ち着いて過ごせました。");
        return r;
    }
    /// <summary>
    /// Refuses finished demo or survival runs, saves past the month limit, reports for a different
    /// month, and months already recorded, so each month settles only once.
    /// </summary>
    public static void Apply(StudySave s,MonthReport r){if(StudyDemo.Complete(s)||SurvivalRules.Ended(s)||s.month>=MonthLimit(s)||r.month!=s.month||s.history.Any(v=>v.month==r.month))throw new InvalidOperationException("この月は精算済みです。");
        // Feature hooks run before the cash change, in this order, and each sees the save before
        // the month is recorded.
        HorseGameBoomRules.ValidateTransition(s,r);var survivalRound=SurvivalRules.Prepare(s,r);SpecialFacilities.Apply(s,r);TownFireRules.Apply(s,r);SpecialInfrastructure.Apply(s,r);HorseGameBoomRules.Apply(s,r);RoadTransportRules.ObserveSettlement(s,r);s.cash+=r.SettlementCashChange;
        // A loan repaid to exactly zero also clears its principal.
        s.loanBalance-=r.finance?.loanRepayment??0;if(s.loanBalance==0)s.loanPrincipal=0;
        // Per-month counters reset so the next month starts from zero.
        s.monthBorrowed=0;s.monthConstruction=s.monthHiring=s.monthDemolition=s.monthFireRepairs=s.monthInsuranceCovered=0;
        // The report joins history here, before fatigue updates, so the history check in the guard
        // blocks a second settlement.
        s.reputation=r.reputation;s.totalNights+=r.nights;s.totalTownVisits+=r.town?.totalVisits??0;s.history.Add(r);
        // Each connected staff room covers four staff. Staffing above that adds fatigue below.
        int capacity=Connected(s).Count(b=>b.kind==BuildingKind.StaffRoom)*4;bool trained=r.training>0;
        var welfare=r.welfare??WelfareRules.Evaluate(s);
        foreach(var e in s.staff){
            int relief=welfare.Relief(e.id);
            // Resting staff recover 45 plus welfare relief and skip workload, experience and
            // training.
            if(e.role==StaffRole.Rest){e.fatigue=Mathf.Max(0,e.fatigue-45-relief);continue;}
            // Load 0.5 adds 15 × 0.5 - 8 = about 0. Staff beyond the room capacity add 8,
            // otherwise 3 is removed; personal adjustment and relief follow.
            int delta=Mathf.RoundToInt(r.workload*15)-8+(s.staff.Count>capacity?8:-3)+RecruitmentRules.FatigueAdjustment(e)-relief;
            e.fatigue=Mathf.Clamp(e.fatigue+delta,0,100);e.experience+=r.nights>0?1:0;
            // Training adds its level, and welfare slot 5 adds 1, to the skill of the employee's
            // current role, capped at 95.
            if(trained||welfare.active[5]){int gain=(trained?s.training:0)+(welfare.active[5]?1:0);
                if(e.role==StaffRole.Reception)e.reception=Mathf.Min(95,e.reception+gain);
                if(e.role==StaffRole.Cooking)e.cooking=Mathf.Min(95,e.cooking+gain);
                if(e.role==StaffRole.Cleaning)e.cleaning=Mathf.Min(95,e.cleaning+gain);
                if(e.role==StaffRole.Service)e.service=Mathf.Min(95,e.service+gain);
            }
        }
        SurvivalRules.Commit(s,r,survivalRound);

        // The month advances last, after every hook and staff update.
        s.month++;
    }
    // Every save and load: repairs lists and ranges, migrates older versions, and throws on an unusable save.
    public static void Validate(StudySave s){
        System.IO.InvalidDataException Invalid(string m)=>new System.IO.InvalidDataException(m);
        // Only versions 1 to 7 with a month within the save's limit and known economy enums are
        // accepted.
        if(s==null||s.version<1||s.version>7||s.month<0||s.month>MonthLimit(s)||!Enum.IsDefined(typeof(EconomyEra),s.era)||!Enum.IsDefined(typeof(EconomyDifficulty),s.difficulty))throw Invalid("保存データの形式が異なります。");
        s.buildings??=new List<Building>();s.staff??=new List<Employee>();s.history??=new List<MonthReport>();s.readNews??=new List<string>();s.readNews.RemoveAll(string.IsNullOrEmpty);
        // Any invalid building, or any repeated building id, rejects the whole save.
        if(s.buildings.Any(b=>b==null||!Enum.IsDefined(typeof(BuildingKind),b.kind)||b.floor<0||b.floor+b.Storeys>Floors||!Inside(b.x,b.z))||s.buildings.Select(b=>b.id).Distinct().Count()!=s.buildings.Count)throw Invalid("施設の情報が不正です。");
        if(s.staff.Any(e=>e==null||!Enum.IsDefined(typeof(StaffRole),e.role))||s.staff.Select(e=>e.id).Distinct().Count()!=s.staff.Count)throw Invalid("従業員の情報が不正です。");
        // History months must be earlier than the current month and each may appear once.
        if(s.history.Any(r=>r==null||r.month<0||r.month>=s.month)||s.history.Select(r=>r.month).Distinct().Count()!=s.history.Count)throw Invalid("営業記録が不正です。");
        LegacyWingMigration.Convert(s);
        // Keeps the id counter above every existing id. An empty list leaves at least 1.
        s.nextBuilding=Math.Max(s.nextBuilding,s.buildings.Select(b=>b.id+1).DefaultIfEmpty(1).Max());
        // Settings are clamped into range rather than rejected: price becomes 8,000..30,000, meal
        // 0..2 and advertising 0..3.
        s.reputation=Mathf.Clamp(s.reputation,0,100);s.price=Mathf.Clamp(s.price,8000,30000);s.meal=Mathf.Clamp(s.meal,0,2);s.amenities=Mathf.Clamp(s.amenities,0,2);s.advertising=Mathf.Clamp(s.advertising,0,3);s.training=Mathf.Clamp(s.training,0,2);
        if(!Enum.IsDefined(typeof(GuestTarget),s.guestTarget))s.guestTarget=GuestTarget.Everyone;
        // A town saved before construction reactions has already built what it holds.
        if(!s.hasConstructionReactionHistory){s.firstConstructionKinds=s.buildings.Select(b=>b.kind).Distinct().ToList();s.hasConstructionReactionHistory=true;}
        s.firstConstructionKinds??=new List<BuildingKind>();
        // Missing terrain is created before access, since access generation works from the save.
        if(s.terrain==null)s.terrain=InnBasinGenerator.Legacy();InnBasinGenerator.Validate(s.terrain);
        if(s.access==null)s.access=TownAccess.Generate(s);TownAccess.Validate(s);
        // The version is raised to 7 only after migration and repairs above have run.
        s.version=7;
        StudyDemo.Validate(s);RecruitmentRules.Validate(s);TutorialRules.Validate(s);ServicePolicyRules.ValidateState(s);SimpleServicePolicyRules.ValidateState(s);CampaignRules.Validate(s);
        RoadTransportRules.ValidateAndMigrate(s);HorseGameBoomRules.Validate(s);SurvivalRules.Validate(s);RacingRules.Validate(s);TownFireRules.ValidateState(s);SpecialInfrastructure.ValidateState(s);
        // Every stored report is checked too, not just the current state.
        foreach(var r in s.history){FinanceRules.Validate(r);ServicePolicyRules.ValidateReport(r);TownFireRules.ValidateReport(r);TownSafetyRules.Validate(r.town);RoadTransportRules.ValidateReport(r.town?.transport);}
        StoryRules.Normalize(s);ContentPacks.Normalize(s);
    }
    /// <summary>
    /// A JSON round trip through JsonUtility, so the copy holds only what JsonUtility serializes.
    /// </summary>
    public static StudySave Clone(StudySave s)=> UnityEngine.JsonUtility.FromJson<StudySave>(UnityEngine.JsonUtility.ToJson(s));
    /// <summary>
    /// Tables from other classes are appended in a fixed order. Because Def reads by position, that
    /// order must keep each entry at its kind's numeric value.
    /// </summary>
    public static readonly BuildingDef[] Definitions=new[]{
      new BuildingDef(BuildingKind.Path,"通路",1,1,20000,800,0,2,"玄関から施設の辺までつなぐ。通路と接する施設だけ営業できます。"), new BuildingDef(BuildingKind.Room,"和室",2,2,2000000,16000,2,0,"2人用の基本客室。食事・温泉・従業員にも余裕を。"),
      new BuildingDef(BuildingKind.Suite,"上級和室",2,2,3500000,27000,2,0,"2人用。客室単価が25%高く、客室の満足も向上します。"),
      new BuildingDef(BuildingKind.Lodge,"二階建て客室棟",2,3,8000000,54000,6,0,"6人分を収容。料理・清掃・風呂の負担も増えます。"),
      new BuildingDef(BuildingKind.Kitchen,"厨房",2,1,650000,20000,0,1,"一日12人分の調理設備。料理担当が必要です。"),
      new BuildingDef(BuildingKind.Dining,"食事処",2,2,600000,18000,0,1,"一日8人分の食事を受け入れます。給仕担当も必要です。"),
      new BuildingDef(BuildingKind.Bath,"内湯",2,2,5000000,35000,0,1,"一日8人分の入浴。利用客が多すぎると評価が下がります。"),
      new BuildingDef(BuildingKind.OpenBath,"露天風呂",3,2,1650000,53000,0,1,"一日12人分。眺めを楽しめる旅館の看板施設です。"),
      new BuildingDef(BuildingKind.Shop,"土産売店",1,1,500000,11000,0,2,"宿泊客の買い物で追加売上。給仕の余裕と満足度が購買に作用。"),
      new BuildingDef(BuildingKind.StaffRoom,"従業員休憩室",2,2,550000,14000,0,3,"4人分の休憩環境。疲労の回復を助けます。"),
      new BuildingDef(BuildingKind.Garden,"小庭",1,1,70000,2200,0,2,"近くの客室の景観を改善。通路接続は不要です。"),
      new BuildingDef(BuildingKind.Laundry,"洗濯室",1,1,250000,10000,0,3,"清掃担当の処理能力を25%改善。通路につなぎます。"),
      new BuildingDef(BuildingKind.Training,"従業員研修室",2,1,700000,16000,0,3,"従業員画面で研修を設定できます。担当能力を少しずつ伸ばします。"),
      new BuildingDef(BuildingKind.Stairs,"階段",1,2,400000,6000,0,3,"この階と上階を接続。下側の上がり口を玄関につながる通路へ接続して建設。Rで90度ずつ4方向に回転。上側の降り口から上階の通路を延ばせます。"),
      new BuildingDef(BuildingKind.Street,"屋外の街路",1,1,12000,400,0,4,"玄関から街へ。屋根のない石畳。街の施設と接続します。"),
      new BuildingDef(BuildingKind.TeaHouse,"甘味処",2,2,650000,65000,0,4,"散策の途中でお茶と甘味を。維持費とは別に営業スタッフ補填がかかります。"),
      new BuildingDef(BuildingKind.PublicBath,"共同浴場",3,2,10000000,95000,0,4,"宿泊客も日帰り客も訪れる外湯。維持費とは別に営業スタッフ補填がかかります。"),
      new BuildingDef(BuildingKind.Souvenir,"街の土産店",2,1,3000000,55000,0,4,"旅の思い出を買う店。客の予算と通りからの距離が売上に影響。"),
      new BuildingDef(BuildingKind.Footbath,"足湯広場",2,1,280000,16000,0,4,"無料の休憩場所。売上はなく、街を巡る魅力になります。"),
      new BuildingDef(BuildingKind.ViewDeck,"見晴らし台",2,2,380000,11000,0,4,"短い寄り道の行き先。眺めと休憩を楽しむ無料施設。"),
      new BuildingDef(BuildingKind.Bridge,"木の橋",1,1,45000,1000,0,4,"川を埋めずに渡す歩道橋。並べて延ばし、両端を街路へ。Rで向きを回転。"),
    }.Concat(FacilityCatalogue.Additions.Select(s=>s.definition)).Concat(TownAmenities.Definitions).Concat(TownDetails.Definitions).Concat(new[]{
      new BuildingDef(BuildingKind.Office,"事務室",2,2,350000,8000,0,3,"従業員の担当・採用・福利厚生と、宣伝・研修の事務を行います。旅館の通路につないでください。"),
      new BuildingDef(BuildingKind.DetachedRoom,"離れ",3,3,4500000,36000,2,0,"2人用の独立した平屋客室。庭と静けさで客室料金が上がります。広い敷地と多めの清掃が必要です。"),
      new BuildingDef(BuildingKind.DetachedBathRoom,"露天風呂付き離れ",4,3,7500000,68000,2,0,"2人用の離れに専用露天風呂。泊まる客だけ大浴場の負担を減らします。維持費と清掃負担は高めです。"),
      new BuildingDef(BuildingKind.FamilyRoom,"大部屋",3,2,3000000,26000,4,0,"4人用の広い和室。1人当たりの料金は控えめ。清掃・食事・入浴の受入能力を整えて使います。"),
      new BuildingDef(BuildingKind.Racecourse,"山あい競馬場",10,7,25000000,450000,0,4,"盆地に突然現れる大きな競馬場。観戦客を呼び、月1回は自分も単勝で参加できます。広い平地と街路への接続が必要です。"),
      new BuildingDef(BuildingKind.MotorRoad,"車道・道路橋",1,1,80000,1500,0,4,"道路整備の認可後に建設。マップ外からバス停・駐車場へつなぎます。既存の石畳を舗装でき、水面では道路橋になります。"),
    }).Concat(OddFacilities.Definitions).Concat(new[]{
      new BuildingDef(BuildingKind.SolarArray,"太陽光パネルアレイ",6,4,3000000,15000,0,3,"景観と広い敷地を犠牲に、設備の維持費の電力相当分を削減。1基35%、2基以上50%上限。自身・道・景観は対象外です。")}).Concat(WatermillFacility.Definitions).Concat(ExpandedGuestRooms.Definitions).Concat(GuestFacilities.Definitions).Concat(InnExpansion.Definitions).Concat(SpecialFacilities.Definitions).Concat(SpecialInfrastructure.Definitions).Concat(new[]{WelfareFacility.Definition,TownLoan.Definition}).ToArray();
}}
