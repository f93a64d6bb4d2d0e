/*
 * Holds the saved state of an inn simulation: placed buildings and their footprints, employees
 * with a skill per role, one report per simulated month, and the whole save. Building gets its
 * width and height from the shared definition for its kind, and swaps them when rotated.
 * MonthReport stores raw monthly figures and computes sales, expenses, profit and cash flow from
 * them. It adds the finance terms only when the finance block carries schema 1. StudySave.New
 * builds a fresh save with a fixed starting layout and staff, then generates town access, sets the
 * service policy and normalizes story state, in that order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DralaRo
{
    [Serializable]
    public sealed class Building
    {
        public int id;
        public int x;
        public int z;
        public int floor;
        public BuildingKind kind;
        public bool rotated;
        public bool reversed;
        public int moveMonth;
        public int moveOriginX;
        public int moveOriginZ;
        public long investment;
        public bool fireDamaged;
        public int fireMonth;
        public long fireRepairCost;
        public long fireInsurance;
        public int ropewayPartner;
        /// <summary>
        /// A rotation adds one quarter turn, and reversal adds two, but only for kinds that
        /// WatermillRules.FourWay accepts. A rotated, reversed four-way kind gives 3, while any
        /// other kind ignores reversed here.
        /// </summary>
        public int QuarterTurns => (rotated ? 1 : 0) + (WatermillRules.FourWay(kind) && reversed ? 2 : 0);
        /// <summary>
        /// An Elevator has 3 storeys, a Lodge or Stairs has 2, and every other kind has 1.
        /// </summary>
        public int Storeys => kind == BuildingKind.Elevator ? 3 : kind == BuildingKind.Lodge || kind == BuildingKind.Stairs ? 2 : 1;
        /// <summary>
        /// W and H swap the definition's width and height when the building is rotated. A 2×3
        /// definition that is rotated gives W = 3 and H = 2.
        /// </summary>
        public int W => rotated ? StudyRules.Def(kind).h : StudyRules.Def(kind).w;
        public int H => rotated ? StudyRules.Def(kind).w : StudyRules.Def(kind).h;
        /// <summary>
        /// The footprint is half-open. A building with W = 2 placed at x = 4 covers cells 4 and 5,
        /// but not 6.
        /// </summary>
        public bool Contains(int px, int pz) => px >= x && px < x + W && pz >= z && pz < z + H;
        /// <summary>
        /// Integer division picks the middle cell. For an even size it takes the higher of the two
        /// middle cells, so W = 2 at x = 4 gives 5.
        /// </summary>
        public Vector2Int Cell => new Vector2Int(x + W / 2, z + H / 2);
    }

    public sealed class BuildingDef
    {
        /// <summary>
        /// w and h are the unrotated footprint, which Building.W and Building.H swap when rotated.
        /// </summary>
        public BuildingKind kind; public string name; public string detail; public int w; public int h; public int beds; public int category; public long cost; public long upkeep;
        public BuildingDef(BuildingKind k, string n, int width, int height, long price, long monthly, int capacity, int cat, string text)
        { kind = k; name = n; w = width; h = height; cost = price; upkeep = monthly; beds = capacity; category = cat; detail = text; }
    }

    [Serializable]
    public sealed class Employee
    {
        public int id;
        public int reception;
        public int cooking;
        public int cleaning;
        public int service;
        public int fatigue;
        public int experience;
        public string name;
        public StaffRole role;
        public long wage;
        public EmploymentContract contract;
        /// <summary>
        /// Returns the matching skill for the four staff roles and 0 for any other role.
        /// </summary>
        public int Skill(StaffRole r) => r == StaffRole.Reception ? reception : r == StaffRole.Cooking ? cooking : r == StaffRole.Cleaning ? cleaning : r == StaffRole.Service ? service : 0;
    }

    [Serializable]
    public sealed class MonthReport
    {
        public int month, nights, demand, beds, occupancy, satisfaction, reputation, rank, disconnected;
        public long lodging, shop, food, wages, upkeep, promotion, training, consumables, profit;
        public long support;
        /// <summary>
        /// Town, service-policy and campaign revenue each count as 0 when that report is null.
        /// </summary>
        public long Sales => lodging + shop + (town?.revenue ?? 0) + (servicePolicy?.Revenue ?? 0) + (campaign?.Revenue ?? 0);
        /// <summary>
        /// The net race result is payout minus stake, so a payout of 30000 against a stake of 50000
        /// gives -20000. It is 0 when there is no schema-1 finance block.
        /// </summary>
        public long RaceNet => HasFinance ? finance.racePayout - finance.raceStake : 0;
        public long Revenue => Sales + support + RaceNet;
        public int domesticDemand, inboundDemand, inboundNights;
        public EconomySnapshot market;
        public EconomyTuning economicTuning;
        public MonthlyFinance finance;
        public WelfareSnapshot welfare;
        public MonthlyRoomUsage roomUsage;
        public TownFireReport fire;
        public ServicePolicyReport servicePolicy;
        public ServicePolicyMode servicePolicyMode, serviceAssessmentStyle;
        public string[] servicePolicyAdjustments;
        public OperatingCapacitySnapshot operatingCapacity;
        public SolarMonthReport solar;
        public SpecialFacilityReport specialFacilities;
        public InfrastructureReport infrastructure;
        public CampaignReport campaign;
        public HorseGameBoomReport horseGameBoom;
        /// <summary>
        /// True only when finance is non-null and its schema is 1. Every finance term in the
        /// properties below is gated by this, so without it they fall back to the plain figures.
        /// </summary>
        public bool HasFinance => finance?.schema == 1;
        public long CashOperatingExpenses => food + wages + upkeep + promotion + training + consumables + (town?.variableCost ?? 0) + (servicePolicy?.ExtraCost ?? 0) + (campaign?.ExtraCost ?? 0) + (HasFinance ? finance.ExtraCashCosts : 0);
        /// <summary>
        /// Depreciation, property tax and stock loss enter operating expenses but not the cash
        /// expenses above.
        /// </summary>
        public long OperatingExpenses => CashOperatingExpenses + (HasFinance ? finance.depreciation + finance.propertyTax + finance.stockLoss : 0);
        public long OperatingProfit => Sales - OperatingExpenses;
        /// <summary>
        /// Support and the net race result sit outside operating profit, so they are added here,
        /// and loan interest is subtracted.
        /// </summary>
        public long PreTaxProfit => OperatingProfit + support + RaceNet - (HasFinance ? finance.loanInterest : 0);
        /// <summary>
        /// Income tax and loan interest appear only in this total, not in operating expenses.
        /// </summary>
        public long Expenses => OperatingExpenses + (HasFinance ? finance.incomeTax + finance.loanInterest : 0);
        /// <summary>
        /// Starts from the stored profit field, not from a computed profit. It adds depreciation
        /// back and subtracts the inventory change.
        /// </summary>
        public long OperatingCashFlow => profit + (HasFinance ? finance.depreciation - finance.inventoryDelta : 0);
        /// <summary>
        /// Adds hiring and fire repair cost, subtracts loan repayment, and then subtracts the net
        /// race result again.
        /// </summary>
        public long SettlementCashChange => OperatingCashFlow + (HasFinance ? finance.hiring + finance.fireRepairCost - finance.loanRepayment : 0) - RaceNet;
        /// <summary>
        /// Without a finance block this returns 0 rather than any balance.
        /// </summary>
        public long ClosingCash => HasFinance ? finance.operationCash + SettlementCashChange : 0;
        public float receptionRatio, cookingRatio, cleaningRatio, serviceRatio, bathRatio, diningRatio, workload;
        public string season, diagnosis;
        public TownReport town;
        public InnAssessment assessment;
        public SurvivalRound survival;
        public int survivalExtraDemand;
        public List<string> comments = new List<string>();
        /// <summary>
        /// A new MonthState is built on every read, and its themeIndex is the report's month
        /// number.
        /// </summary>
        public MonthState state => new MonthState(month);
    }

    // 帳簿の月の目印。同じ月の報告（BusinessReport.chartThemeIndex）と照らし合わせる。
    public readonly struct MonthState
    {
        public readonly int themeIndex;
        public MonthState(int themeIndex) { this.themeIndex = themeIndex; }
    }

    [Serializable]
    public sealed class StudySave
    {
        public string townId, innName, saveId, savedUtc, saveKind, saveReason, saveFingerprint;
        public bool sandbox;
        public bool hasConstructionReactionHistory;
        public List<BuildingKind> firstConstructionKinds;
        public long loanPrincipal, loanBalance, monthBorrowed;
        public bool demoOrigin;
        public SurvivalState survival;
        public TutorialProgress tutorial;
        public StoryEventProgress storyEvents;
        public ContentPackProgress contentPacks;
        public long saveOrdinal;
        public int month, advertising, training, nextBuilding = 1, nextStaff = 10;
        public long totalNights, totalTownVisits;
        public bool expanded, endingSeen;
        public int version = 1;
        public List<BuildingWing> wings;
        public InnBasinTerrain terrain;
        public TownAccess access;
        public int economyVersion;
        public long monthConstruction, monthHiring, monthDemolition, monthFireRepairs, monthInsuranceCovered;
        public EconomyTuning economicTuning;
        public int guestSystemVersion, guestPreferenceVersion;
        public RecruitmentTerms recruitment;
        public WelfarePlan welfare;
        public GuestTarget guestTarget;
        public int bathWomenShare;
        public EconomyEra era;
        public EconomyDifficulty difficulty;
        public RaceState racing;
        public HorseGameBoomState horseGameBoom;
        public RoadTransportState transport;
        public SupplyReserve supplyReserve;
        public int reputation = 42, price = 14000, meal = 1, amenities = 1;
        public long cash = 10000000;
        public ServicePolicySettings servicePolicy;
        public ServicePolicyMode servicePolicyMode;
        public ServicePolicyMode serviceAssessmentStyle;
        public CampaignPlan campaign;
        public List<Building> buildings = new List<Building>();
        public List<Employee> staff = new List<Employee>();
        public List<MonthReport> history = new List<MonthReport>();
        public List<string> readNews = new List<string>();
        /// <summary>
        /// MemberwiseClone is shallow, so the lists and every reference field stay shared with the
        /// original.
        /// </summary>
        internal StudySave ServicePolicyCopy() { return (StudySave)MemberwiseClone(); }
        /// <summary>
        /// Gives the copy its own buildings list, but the Building objects inside it are still
        /// shared. Adding or removing buildings leaves the original untouched, but editing one
        /// changes both.
        /// </summary>
        internal StudySave ConstructionPreviewCopy() { StudySave s = (StudySave)MemberwiseClone(); s.buildings = new List<Building>(buildings); return s; }
        public static StudySave New(int? terrainSeed = null)
        {
            // New saves get version 7 and a transport schema of 1, overriding the field default of
            // version = 1.
            StudySave s = new StudySave { townId = Guid.NewGuid().ToString("N"), innName = "山あいの宿", version = 7, transport = new RoadTransportState { schema = 1 } };
            s.hasConstructionReactionHistory = true;
            s.firstConstructionKinds = new List<BuildingKind>();
            s.demoOrigin = StudyDemo.Enabled;
            s.economicTuning = EconomyTuning.Standard();
            s.guestSystemVersion = 1;
            s.guestPreferenceVersion = 1;
            s.bathWomenShare = 50;
            // When no seed is given, the first four bytes of a fresh GUID serve as the terrain
            // seed.
            s.terrain = InnBasinGenerator.Generate(terrainSeed ?? BitConverter.ToInt32(Guid.NewGuid().ToByteArray(), 0));
            // Ids come from nextBuilding, starting at 1 and incrementing per building, and each
            // building's investment starts at its definition's cost.
            void Add(BuildingKind k, int x, int z) => s.buildings.Add(new Building { id = s.nextBuilding++, kind = k, x = x, z = z, investment = StudyRules.Def(k).cost });
            // Lays the path column at x = 5, from z = 0 to 8.
            for (int z = 0; z <= 8; z++) Add(BuildingKind.Path, 5, z);
            // Lays the path row at z = 4, skipping x = 5 because the column already placed a path
            // at (5, 4).
            for (int x = 1; x <= 10; x++) if (x != 5) Add(BuildingKind.Path, x, 4);
            Add(BuildingKind.Room, 1, 2); Add(BuildingKind.Room, 3, 2); Add(BuildingKind.Room, 6, 2); Add(BuildingKind.Room, 8, 2); Add(BuildingKind.Room, 3, 0); Add(BuildingKind.Room, 6, 0);
            Add(BuildingKind.Kitchen, 1, 5); Add(BuildingKind.Dining, 3, 5); Add(BuildingKind.Bath, 6, 5); Add(BuildingKind.StaffRoom, 8, 5); Add(BuildingKind.Garden, 1, 7); Add(BuildingKind.Garden, 10, 3);
            // The street row lies at z = -3, below the inn layout, which starts at z = 0. The
            // street cells at (5, -1) and (5, -2) line up with the path column at x = 5.
            for (int x = 0; x <= 11; x++) Add(BuildingKind.Street, x, -3);
            Add(BuildingKind.Street, 5, -1); Add(BuildingKind.Street, 5, -2); Add(BuildingKind.Street, 11, -2);
            Add(BuildingKind.TeaHouse, 1, -2); Add(BuildingKind.PublicBath, 8, -2); Add(BuildingKind.Footbath, 6, -4);
            string[] names = { "春野 さくら", "小山 修", "森田 みどり", "川辺 かな" };
            // Employee i gets role (StaffRole)i plus one strong skill: reception 68, cooking 72,
            // cleaning 65 or service 70, with the rest low. Employee 1 earns 240000 and the others
            // 210000. Ids run 1 to 4 while nextStaff starts at 10.
            for (int i = 0; i < 4; i++) s.staff.Add(new Employee { id = i + 1, name = names[i], reception = i == 0 ? 68 : 35, cooking = i == 1 ? 72 : 30, cleaning = i == 2 ? 65 : 38, service = i == 3 ? 70 : 40, role = (StaffRole)i, wage = i == 1 ? 240000 : 210000 });
            // Access is generated only after every building has been added, because it receives
            // the whole save.
            s.access = TownAccess.Generate(s);
            s.servicePolicy = ServicePolicyRules.Current(s); s.serviceAssessmentStyle = ServicePolicyMode.Standard;
            StoryRules.Normalize(s);
            return s;
        }
    }
}
