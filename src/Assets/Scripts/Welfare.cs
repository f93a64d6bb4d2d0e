/*
 * Turns the welfare plan into monthly costs, fatigue relief and recruitment credit. Evaluate
 * copies the saved plan and marks each of the seven benefits ready when an open building supplies
 * it. A benefit is active only when it is enabled, ready and there is staff. Evaluate then sizes
 * users and yen costs by market indices and spreads fatigue relief across the staff in list order.
 * ValidateReport checks that a stored snapshot is consistent with the recorded welfare expense.
 * Every array uses the index order of WelfareRules.Names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem.UI;

namespace DralaRo
{
 // 福利厚生の施設と計画。月末の収支・疲労・採用へ直接接続する。
 public static class WelfareFacility
 {
  public static readonly BuildingDef Definition = new(BuildingKind.StaffDormitory, "従業員寮",
   3, 3, 2_400_000, 22_000, 0, 3, "4人分の住居。福利厚生で寮利用を選ぶと採用を支え、通勤疲労を1軽減。1人月3000円の生活費を別途計上。宿泊客は泊まりません。");
  public static readonly FacilityDescription Description = new(
   "従業員4人分の住まいを確保", Definition.detail,
   "旅館の通路へ入口を接続し、福利厚生の住居支援を「寮利用」にします。複数棟で定員を追加。上階も建設できます。",
   "未接続・火災損傷中は支援が休止。寮の定員を超える人には効果がありません。維持費・修繕・償却は別途。家賃補助との重複はしません。");
 }
 /// <summary>
 /// housing uses the values 0, 1 and 2 from the trailing comment. Meals default to on.
 /// </summary>
 [Serializable] public sealed class WelfarePlan
 { public int schema = 2; public bool staffDiscount, companyTrips, bathing, learning, townVouchers; public bool meals = true; public int housing; } // 0補助なし 1家賃補助 2寮利用。
 [Serializable] public sealed class WelfareSnapshot
 {
  public int schema = 1;
  /// <summary>
  /// These arrays are indexed 0 to 6 like WelfareRules.Names, and ValidateReport rejects any other
  /// length.
  /// </summary>
  public bool[] ready = new bool[7];
  public bool[] active = new bool[7];
  public long[] costs = new long[7];
  public int staffCount, mealUsers, housingUsers, familyRoomNights, learningUsers;
  public int[] employeeIds = Array.Empty<int>();
  public int[] fatigueRelief = Array.Empty<int>();
  public int housingMode;
  public bool discountReady => ready[0];
  public bool travelReady => ready[1];
  public bool discountActive => active[0];
  public bool tripsActive => active[1];
  public long discountCost => costs[0];
  public long tripCost => costs[1];
  /// <summary>
  /// Packs a change key. Bits 0 to 6 are the active flags, meal users are shifted by 8, housing
  /// users by 12, and the housing mode by 16 only while housing is active. For example, benefits 0
  /// and 2 with 3 meal users give 1 + 4 + 768 = 773.
  /// </summary>
  public int Key
   => active.Select((v, i) => v ? 1 << i : 0).Sum() + (mealUsers << 8) + (housingUsers << 12) + (active[3] ? housingMode << 16 : 0);
  public long TotalCost => costs.Sum();
  /// <summary>
  /// Returns the smallest relief any employee gets, or 0 when there is no staff.
  /// </summary>
  public int FatigueRelief => fatigueRelief.Length == 0 ? 0 : fatigueRelief.Min();
  /// <summary>
  /// Employees missing from the snapshot get no relief.
  /// </summary>
  public int Relief(int id) { int i = Array.IndexOf(employeeIds, id); return i < 0 ? 0 : fatigueRelief[i]; }
  /// <summary>
  /// Meal and housing weights are scaled by the share of staff they serve, and the total is capped
  /// at 0.22. All seven benefits at full coverage would sum to 0.32, so they are capped.
  /// </summary>
  public double RecruitmentCredit => Math.Min(.22, (active[0] ? .05 : 0) + (active[1] ? .08 : 0) + (active[2] ? .02 * mealUsers / Math.Max(1, staffCount) : 0) + (active[3] ? .08 * housingUsers / Math.Max(1, staffCount) : 0) + (active[4] ? .02 : 0) + (active[5] ? .04 : 0) + (active[6] ? .03 : 0));
  /// <summary>
  /// Up to two active benefits are named, joined with "・". More than two show only a count.
  /// </summary>
  public string Label => active.Count(v => v) <= 2
   ? (!active.Any(v => v) ? "未実施" : string.Join("・", Enumerable.Range(0, 7).Where(i => active[i]).Select(i => WelfareRules.Names[i]))) : $"福利厚生 {active.Count(v => v)}制度";
 }
 public static class WelfareRules
 {
  public static readonly string[] Names = { "本人・家族の宿泊優待", "旅行補助", "まかない補助", "住居支援", "仕事終わりの温泉", "資格・学習補助", "温泉街の社員券" };
  public static readonly string[] Requirements = { "接続した客室＋内湯か露天風呂", "街路につながる山里旅行代理店", "接続した従業員食堂（1室6人）", "家賃補助は施設不要／従業員寮は1棟4人", "接続した内湯か露天風呂", "接続した従業員研修室", "街路につながる飲食店・小売店" };
  public static readonly string[] Effects = { "予約後の空室を利用。採用の魅力と疲労軽減。", "休暇中の個人旅行を補助。疲労を2軽減。", "利用者の疲労増加を4軽減。", "住まいを支援し採用を補強。寮は通勤疲労も1軽減。", "営業時間外の入浴で疲労を2軽減。", "勤務中の担当技能を月1伸ばす（上限95）。", "街の買物を補助。採用を補強し疲労を1軽減。" };
  public static readonly string[] Costs = { "上限1人1室泊・1,500円／月。空室分だけ計上。", "1人3,000円／月。旅行補助の月平均。", "利用者1人6,000円／月。", "家賃補助1人15,000円／月、寮は1人3,000円＋建物維持費。", "1人800円／月。客の入浴枠は減りません。", "担当技能95未満の勤務者1人5,000円／月。", "1人2,000円相当／月。店の売上へ二重加算しません。" };

  /// <summary>
  /// Always returns a new object, so callers such as Cycle can edit the result without changing
  /// s.welfare. Out-of-range schema or housing values throw before anything is copied.
  /// </summary>
  public static WelfarePlan Copy(WelfarePlan p)
  {
   if (p != null && (p.schema is < 0 or > 2 || p.housing is < 0 or > 2)) throw new InvalidDataException("福利厚生の保存形式が異なります。");
   // A null plan or schema 0 becomes the default plan, with only meals on.
   if (p == null || p.schema == 0) return new WelfarePlan();
   // Schema 1 plans keep discount and trips, force meals on, and leave housing, bathing, learning
   // and vouchers off.
   return new WelfarePlan { staffDiscount = p.staffDiscount, companyTrips = p.companyTrips, meals = p.schema < 2 || p.meals, housing = p.schema < 2 ? 0 : p.housing, bathing = p.schema >= 2 && p.bathing, learning = p.schema >= 2 && p.learning, townVouchers = p.schema >= 2 && p.townVouchers };
  }
  public static WelfarePlan Current(StudySave s) => Copy(s.welfare);
  public static bool Enabled(WelfarePlan p, int i) => i switch { 0 => p.staffDiscount, 1 => p.companyTrips, 2 => p.meals, 3 => p.housing != 0, 4 => p.bathing, 5 => p.learning, 6 => p.townVouchers, _ => false };
  /// <summary>
  /// Every benefit except housing is toggled. Housing steps 0, 1, 2 and then back to 0.
  /// </summary>
  public static void Cycle(WelfarePlan p, int i) { switch (i) { case 0: p.staffDiscount = !p.staffDiscount; break; case 1: p.companyTrips = !p.companyTrips; break; case 2: p.meals = !p.meals; break; case 3: p.housing = (p.housing + 1) % 3; break; case 4: p.bathing = !p.bathing; break; case 5: p.learning = !p.learning; break; case 6: p.townVouchers = !p.townVouchers; break; } }
  /// <summary>
  /// Counts only priced catalogue offers whose group is TeaHouse or Souvenir.
  /// </summary>
  public static bool VoucherShop(BuildingKind kind) { TownOffer o = FacilityCatalogue.Offer(kind); return o != null && o.price > 0 && o.group is BuildingKind.TeaHouse or BuildingKind.Souvenir; }

  public static WelfareSnapshot Evaluate(StudySave s, bool inspectAvailability = false, MonthReport report = null)
  {
   WelfarePlan p = Current(s); List<Building> open = InnExpansion.Open(s); int staff = s.staff.Count;
   bool bath = open.Any(b => b.kind is BuildingKind.Bath or BuildingKind.OpenBath);
   var r = new WelfareSnapshot { staffCount = staff, housingMode = p.housing, employeeIds = s.staff.Select(e => e.id).ToArray(), fatigueRelief = new int[staff] };
   // Benefit 0 needs a bath and any open building with beds. Housing counts as ready unless
   // dormitory mode is chosen and no dormitory is open.
   r.ready = new[] { bath && open.Any(b => StudyRules.Def(b.kind).beds > 0), open.Any(b => b.kind == BuildingKind.TravelAgency), open.Any(b => b.kind == BuildingKind.StaffCanteen), p.housing != 2 || open.Any(b => b.kind == BuildingKind.StaffDormitory), bath, open.Any(b => b.kind == BuildingKind.Training), open.Any(b => VoucherShop(b.kind)) };
   for (int i = 0; i < 7; i++) r.active[i] = Enabled(p, i) && r.ready[i] && staff > 0;
   // Each open canteen serves 6 users and each dormitory 4, capped at the staff count. The rent
   // subsidy (housing 1) covers all staff.
   r.mealUsers = r.active[2] ? Math.Min(staff, open.Count(b => b.kind == BuildingKind.StaffCanteen) * 6) : 0;
   r.housingUsers = r.active[3] ? p.housing == 1 ? staff : Math.Min(staff, open.Count(b => b.kind == BuildingKind.StaffDormitory) * 4) : 0;
   // Learners are staff not on Rest whose skill in their own role is below 95.
   r.learningUsers = r.active[5] ? s.staff.Count(e => e.role != StaffRole.Rest && e.Skill(e.role) < 95) : 0;
   // Sums vacant room-nights (open rooms × days − room-nights sold, floored at 0 for each kind).
   // Without a valid report it falls back to the staff count. For example, 10 rooms over 30 days
   // with 295 sold leaves 5, so 8 staff get 5 family nights.
   int occupiedRooms = report?.roomUsage?.Valid == true ? report.roomUsage.kinds.Sum(k => Math.Max(0, k.openRooms * report.roomUsage.days - k.roomNights)) : staff;
   r.familyRoomNights = r.active[0] ? Math.Min(staff, occupiedRooms) : 0;
   EconomySnapshot market = report?.market ?? JapanEconomy.Current(s);

   EconomyTuning tuning = EconomyTuning.Current(s);
   // The yen base is scaled by a market index and then adjusted by the supplies tuning. Rent uses
   // the wage index and the dormitory uses the energy index.
   long MarketCost(long amount, float factor) => EconomyTuning.Money(JapanEconomy.Scale(amount, factor), tuning.supplies);
   r.costs[0] = MarketCost(r.familyRoomNights * 1_500L, (market.food + market.energy) / 2f);
   r.costs[1] = r.active[1] ? MarketCost(staff * 3_000L, market.spending) : 0;
   r.costs[2] = MarketCost(r.mealUsers * 6_000L, market.food);
   r.costs[3] = MarketCost(r.housingUsers * (p.housing == 1 ? 15_000L : 3_000L), p.housing == 1 ? market.wages : market.energy);
   r.costs[4] = r.active[4] ? MarketCost(staff * 800L, market.energy) : 0;
   r.costs[5] = MarketCost(r.learningUsers * 5_000L, market.wages);
   r.costs[6] = r.active[6] ? MarketCost(staff * 2_000L, market.spending) : 0;
   for (int i = 0; i < staff; i++)
   {
    // Relief goes to employees by list position. Only the first familyRoomNights, mealUsers or
    // dormitory housingUsers employees get those parts.
    int benefitRelief = (i < r.familyRoomNights ? 1 : 0) + (r.active[1] ? 2 : 0) + (i < r.mealUsers ? 4 : 0); int dormitoryRelief = p.housing == 2 && i < r.housingUsers ? 1 : 0;
    // The parts can add up to 11, but relief is capped at 8, the same bound ValidateReport
    // enforces.
    r.fatigueRelief[i] = Math.Min(8, benefitRelief + dormitoryRelief + (r.active[4] ? 2 : 0) + (r.active[6] ? 1 : 0));
   }
   return r;
  }
  public static void ValidateReport(MonthReport r)
  {
   WelfareSnapshot w = r.welfare;
   if (w == null) return;
   // Requires seven-entry arrays, non-negative costs, distinct employee ids aligned with relief
   // values between 0 and 8, and the finance welfare expense equal to TotalCost. A report with no
   // snapshot is accepted as it is.
   if (w.schema != 1 || w.costs == null || w.costs.Length != 7 || w.costs.Any(c => c < 0) || w.active == null || w.active.Length != 7 || w.ready == null || w.ready.Length != 7 || w.employeeIds == null || w.fatigueRelief == null || w.employeeIds.Length != w.fatigueRelief.Length || w.employeeIds.Distinct().Count() != w.employeeIds.Length || w.fatigueRelief.Any(v => v is < 0 or > 8) || r.finance == null || r.finance.staffWelfare != w.TotalCost) throw new InvalidDataException("福利厚生の営業記録と費用が一致しません。");
  }
 }
}
