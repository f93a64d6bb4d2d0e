/*
 * Turns a study save into readable operating diagnostics and draws the paper-style UI art around
 * them. OperatingCapacitySnapshot records staff and facility capacities at one moment, and month
 * reports store it for later. OperatingDiagnosticsSnapshot.Capture picks a past month report and
 * its previous month, then builds six department rows. Each row holds the daily load, coverage,
 * shortage and a cause text. Its string methods build Japanese summaries from the report and
 * previous month that Capture set. StudyPaperSurface builds the sheet, badge and button meshes in
 * code, and StudyPortraitExpressions maps expression names to portrait keys and resource paths.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityEngine.Video;


namespace DralaRo {
/// <summary>Snapshot of the daily staff and facility capacities.</summary>
[Serializable] public sealed class OperatingCapacitySnapshot {
    /// <summary>
    /// Version marker for the snapshot. Capture always writes 1, and diagnostics trust stored
    /// capacity only when it is 1.
    /// </summary>
    public int schema;
    public float reception, cooking, cleaning, service;
    /// <summary>
    /// Facility limits come from connected buildings only. Each kitchen adds 12, each bath 8, each
    /// open bath 12, so one bath plus one open bath gives 20.
    /// </summary>
    public float kitchen, bath, dining; public bool laundry;
    /// <summary>
    /// Number of staff per role, counted across all of save.staff no matter their capacity.
    /// </summary>
    public int receptionCount, cookingCount, cleaningCount, serviceCount;
    /// <summary>
    /// Takes every value from the save at call time, so a snapshot made at month end keeps the
    /// capacities that month ran with.
    /// </summary>
    public static OperatingCapacitySnapshot Capture(StudySave save) {
	    if (save == null) throw new ArgumentNullException("save");
	    var connected = StudyRules.Connected(save);
	    return new OperatingCapacitySnapshot { schema = 1,
		    reception = StudyRules.StaffDailyCapacity(save, StaffRole.Reception), cooking = StudyRules.StaffDailyCapacity(save, StaffRole.Cooking),
		    cleaning = StudyRules.StaffDailyCapacity(save, StaffRole.Cleaning), service = StudyRules.StaffDailyCapacity(save, StaffRole.Service),
		    kitchen = connected.Count(b => b.kind == BuildingKind.Kitchen) * 12, bath = connected.Count(b => b.kind == BuildingKind.Bath) * 8 + connected.Count(b => b.kind == BuildingKind.OpenBath) * 12,
		    dining = InnExpansion.DiningCapacity(connected), laundry = connected.Any(b => b.kind == BuildingKind.Laundry),
		    receptionCount = save.staff.Count(e => e.role == StaffRole.Reception), cookingCount = save.staff.Count(e => e.role == StaffRole.Cooking),
		    cleaningCount = save.staff.Count(e => e.role == StaffRole.Cleaning), serviceCount = save.staff.Count(e => e.role == StaffRole.Service) };
    }
    /// <summary>
    /// Index order is reception, cooking, cleaning, service; any other index gives 0. Laundry
    /// raises cleaning by a quarter, so 16 cleaning becomes 20.
    /// </summary>
    public float StaffCapacity(int index) { return index == 0 ? reception : index == 1 ? cooking : index == 2 ? cleaning * (laundry ? 1.25f : 1f) : index == 3 ? service : 0; }
    /// <summary>
    /// Adds facility limits to the staff values. Index 1 is capped by the kitchen, so 30 cooking
    /// with one kitchen gives 12. Index 4 is bath and index 5 is dining, with no staff part.
    /// </summary>
    public float Capacity(int index) { return index == 1 ? Math.Min(cooking, kitchen) : index == 4 ? bath : index == 5 ? dining : StaffCapacity(index); }
}
/// <summary>
/// One row per department. The recorded fields come from the stored month report, and
/// currentCapacity comes from the save as it is now.
/// </summary>
public sealed class OperatingDepartmentDiagnostic {
    public int index; public float recordedLoad, recordedCoverage, recordedShortage;
    public string name, cause; public float currentCapacity;
    /// <summary>
    /// hasRecordedLoad is false only when the report lacks the data to rebuild a department's load.
    /// Then recordedShortage stays 0, but the department can still count as short.
    /// </summary>
    public bool hasRecordedLoad, hasRecordedCause, wasShort;
}
public sealed class OperatingDiagnosticsSnapshot {
    public MonthReport report, previous; public OperatingCapacitySnapshot current; public OperatingDepartmentDiagnostic[] departments;
    /// <summary>
    /// Only looks at months before save.month, so the month now running is never used. With a
    /// candidate it returns the stored report of the same month. Without one it returns the latest.
    /// It returns null if there is no match or no history.
    /// </summary>
    public static MonthReport Recorded(StudySave save, MonthReport candidate = null) {
	    if (save?.history == null) return null; var past = save.history.Where(r => r != null && r.month < save.month);
	    return candidate != null ? past.FirstOrDefault(r => r.month == candidate.month) : past.OrderByDescending(r => r.month).FirstOrDefault();
    }
    /// <summary>
    /// Order matters: the current capacity and department names are set before the early return, so
    /// callers always get six departments even when no report exists.
    /// </summary>
    public static OperatingDiagnosticsSnapshot Capture(StudySave save, MonthReport candidate = null) {
	    if (save == null) throw new ArgumentNullException("save");
	    var report = Recorded(save, candidate); var result = new OperatingDiagnosticsSnapshot { report = report, current = OperatingCapacitySnapshot.Capture(save) };
	    // The previous month is the stored report whose month is one less. If that month is
	    // absent, the comparison texts report no record.
	    result.previous = report == null ? null : save.history.FirstOrDefault(r => r != null && r.month == report.month - 1);
	    // Department names in the index order that OperatingCapacitySnapshot.Capacity uses:
	    // reception, cooking, cleaning, service, bath, dining.
	    var names = new[] { "受付", "料理", "清掃", "給仕", "浴場", "食事処" };
	    result.departments = Enumerable.Range(0, 6).Select(i => new OperatingDepartmentDiagnostic { index = i, name = names[i], currentCapacity = result.current.Capacity(i) }).ToArray();
	    if (report == null) return result; var policy = report.servicePolicy; var days = StudyRules.Days(report.month);
	    // Coverage ratios stored with the report, in the same six-index order.
	    var coverage = new[] { report.receptionRatio, report.cookingRatio, report.cleaningRatio, report.serviceRatio, report.bathRatio, report.diningRatio };
	    // With a valid policy the recorded work totals are used. Otherwise reception, cooking,
	    // service and dining fall back to guest nights. Cleaning is weighted by room kind, and
	    // bath counts only nights not covered by a private bath; both are 0 without room usage.
	    var load = policy?.Valid == true
		    ? new[] { policy.receptionWork, policy.cookingWork, policy.cleaningWork, policy.serviceWork, policy.publicBathWork, policy.diningWork }
		    : new[] { report.nights, report.nights,
			    report.roomUsage?.Valid == true ? report.roomUsage.kinds.Sum(k => k.personNights * GuestRoomRules.CleaningWeight(k.kind)) : 0,
			    report.nights,
			    report.roomUsage?.Valid == true ? report.roomUsage.kinds.Sum(k => k.personNights * (1 - GuestRoomRules.PrivateBathShare(k.kind))) : 0,
			    report.nights };
	    var recordedCapacity = report.operatingCapacity;
	    // With cleaning robots, cleaning coverage is worked out again from the stored capacity.
	    // Example: capacity 10 a day over 30 days against 400 work gives 300/400 = 0.75. Near-zero
	    // work counts as fully covered.
	    if (report.specialFacilities?.robotWork > 0 && policy?.Valid == true && recordedCapacity != null && recordedCapacity.schema == 1) coverage[2] = policy.cleaningWork < .001f ? 1 : Mathf.Clamp01(recordedCapacity.Capacity(2) * days / policy.cleaningWork);
	    foreach (var department in result.departments) {
		    int i = department.index; var d = department;
		    // Only cleaning (2) and bath (4) need room usage or policy data to rebuild their load.
		    // The other departments always have nights.
		    d.hasRecordedLoad = policy?.Valid == true || (i != 2 && i != 4) || report.roomUsage?.Valid == true;
		    // Turns monthly totals into daily averages. Example: 300 cleaning work over 30 days is
		    // 10 a day, and coverage 0.8 leaves a shortage of 2.
		    d.recordedLoad = load[i] / days; d.recordedCoverage = Mathf.Clamp01(coverage[i]);
		    // The tolerances stop rounding from flagging full coverage. A department with an
		    // unknown load still counts as short when its coverage is below full.
		    d.wasShort = d.recordedCoverage < .999f && (!d.hasRecordedLoad || d.recordedLoad >= .001f);
		    d.recordedShortage = d.hasRecordedLoad ? d.recordedLoad * (1 - d.recordedCoverage) : 0; d.hasRecordedCause = recordedCapacity?.schema == 1;
		    // Cause text is checked in order: no shortage, then no stored snapshot to explain it,
		    // then a cause for each department.
		    if (!d.wasShort) d.cause = "日平均の不足なし"; else if (!d.hasRecordedCause) d.cause = "当時の能力・設備内訳は未記録";
		    else if (i == 1) { bool staff = recordedCapacity.cooking + .001f < d.recordedLoad, setting = recordedCapacity.kitchen + .001f < d.recordedLoad;
			    // Cooking can fail on staff, kitchen or both. Each is compared with the daily load
			    // with a 0.001 margin, and if neither is below the load the staff text is used.
			    d.cause = staff && setting ? "料理担当・厨房の両方が不足" : setting ? "厨房の上限が不足" : "料理担当の能力が不足"; }
		    else d.cause = i == 5 ? "接続した食事処の上限が不足" : i == 4 ? "接続した浴場の上限が不足" : i == 2 ? "清掃の対応能力が不足" : "担当者の対応能力が不足";
	    } return result;
    }
    /// <summary>
    /// Adds a plus sign only for positive values. Zero and negative values keep whatever
    /// StudyRules.Money gives them.
    /// </summary>
    public static string Signed(long value) { return (value > 0 ? "+" : "") + StudyRules.Money(value); }
    /// <summary>
    /// Needs Capture to have set report and previous. Money and night changes are always shown.
    /// </summary>
    public string MonthComparison() {
	    if (report == null) return "営業実績はまだありません。"; if (previous == null) return "前月との比較記録はありません。";
	    int nightDelta = report.nights - previous.nights, satDelta = report.satisfaction - previous.satisfaction;
	    // Satisfaction is compared only when both months had guests, since a month with no stays
	    // has no real score.
	    string satText = report.nights > 0 && previous.nights > 0 ? "満足 " + (satDelta > 0 ? "+" : "") + satDelta + "点" : "満足は比較なし（宿泊実績のない月あり）";
	    return StudyRules.Date(previous.month) + "比：売上 " + Signed(report.Sales - previous.Sales) + " ／ 税引後利益 " + Signed(report.profit - previous.profit) + "\n"
		+ "宿泊 " + (nightDelta > 0 ? "+" : "") + nightDelta + "人泊 ／ " + satText;
    }
    static string Meal(bool enabled) { return enabled ? "提供" : "なし"; }
    /// <summary>
    /// 0 and 1 have their own labels, and any other value shows the highest meal grade.
    /// </summary>
    public static string MealQuality(int value) { return value == 0 ? "定食" : value == 1 ? "季節の御膳" : "会席料理"; }
    /// <summary>
    /// Any style other than Attentive or Self shows the standard service label.
    /// </summary>
    public static string Style(ServiceStyle value) { return value == ServiceStyle.Attentive ? "手厚い接客" : value == ServiceStyle.Self ? "セルフ中心" : "標準の接客"; }
    public string AppliedPolicy() {
	    // Needs a valid policy with settings. Otherwise it says the applied settings were not
	    // recorded.
	    var policy = report?.servicePolicy; if (policy?.Valid != true || policy.settings == null) return "実際に適用した設定の内訳は未記録です。";
	    return "朝食 " + Meal(policy.settings.breakfastEnabled) + " ／ 夕食 " + Meal(policy.settings.dinnerEnabled) + " ／ 料理 " + MealQuality(policy.mealQuality) + "\n"
		+ Style(policy.settings.service) + " ／ 備品 " + (policy.settings.amenities == AmenityPolicy.Included ? "宿泊に含む" : policy.settings.amenities == AmenityPolicy.OnRequest ? "希望時に用意" : "有料貸出")
		+ " ／ 備品品質 " + new[] { "簡素", "標準", "上質" }[Mathf.Clamp(policy.amenityQuality, 0, 2)];
    }
    public string PolicyChanges() {
	    var current = report?.servicePolicy; var prior = previous?.servicePolicy;
	    // Both months need a valid policy with settings. If either is missing, nothing is
	    // compared.
	    if (current?.Valid != true || current.settings == null || prior?.Valid != true || prior.settings == null) return "前月の設定比較は未記録です。";
	    var changes = new List<string>();
	    // Compares display labels, not raw values. Meal quality 2 and 3 share a label, so a change
	    // between them is not listed.
	    void Change(string name, string before, string after) { if (before != after) changes.Add(name + " " + before + "→" + after); }
	    Change("朝食", Meal(prior.settings.breakfastEnabled), Meal(current.settings.breakfastEnabled));
	    Change("夕食", Meal(prior.settings.dinnerEnabled), Meal(current.settings.dinnerEnabled));
	    Change("料理", MealQuality(prior.mealQuality), MealQuality(current.mealQuality));
	    Change("接客", Style(prior.settings.service), Style(current.settings.service));
	    // Prices are compared as numbers and shown as money on both sides of the arrow.
	    if (prior.settings.roomRate != current.settings.roomRate) changes.Add("一般客室 " + StudyRules.Money(prior.settings.roomRate) + "→" + StudyRules.Money(current.settings.roomRate));
	    if (prior.settings.breakfastPrice != current.settings.breakfastPrice) changes.Add("朝食料金 " + StudyRules.Money(prior.settings.breakfastPrice) + "→" + StudyRules.Money(current.settings.breakfastPrice));
	    if (prior.settings.dinnerPrice != current.settings.dinnerPrice) changes.Add("夕食料金 " + StudyRules.Money(prior.settings.dinnerPrice) + "→" + StudyRules.Money(current.settings.dinnerPrice));
	    // Any change to amenity handling or amenity quality gives one generic entry with no before
	    // and after.
	    if (prior.settings.amenities != current.settings.amenities || prior.amenityQuality != current.amenityQuality) changes.Add("備品の提供・品質を変更");
	    return StudyRules.Date(previous.month) + "から：" + (changes.Count == 0 ? "食事・接客・備品・一般客室と食事料金の変更なし。" : string.Join(" ／ ", changes));
    }
    public string AdjustmentReason() {
	    // Returns empty text with no report, while the other summaries return a message in that
	    // case.
	    if (report == null) return "";
	    if (report.servicePolicyMode == ServicePolicyMode.Manual) return "手動設定で営業しました。";
	    var reasons = report.servicePolicyAdjustments; if (reasons == null || reasons.Length == 0) return "おまかせで営業しました。当時の調整理由は未記録です。";
	    // Blank reasons are dropped. The known sentence endings are changed from present to past
	    // tense, because the reasons were stored as plans when the month was set.
	    return "おまかせの調整理由：" + string.Join("\n", reasons.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Replace("調整します。", "調整しました。").Replace("提供します。", "提供しました。").Replace("提供しません。", "提供しませんでした。").Replace("停止しています。", "停止しました。")));
    }
    public string MealShortfalls() {
	    // Returns empty text unless the policy recorded at least one unserved breakfast or dinner.
	    var policy = report?.servicePolicy; if (policy?.Valid != true || policy.unservedBreakfasts + policy.unservedDinners == 0) return "";
	    // Cooking, service and dining (indexes 1, 3, 5) are the departments that limit meal
	    // service. This relies on the departments array that Capture always fills.
	    var diagnosed = departments.Where(d => d.index == 1 || d.index == 3 || d.index == 5).Any(d => d.wasShort);
	    return "食事の提供不足：朝食 " + policy.unservedBreakfasts + "食・夕食 " + policy.unservedDinners + "食。\n"
		+ (diagnosed ? "下の料理・給仕・食事処で、記録された日平均の不足を確認してください。" : "日平均の不足はありません。日別の混雑では厨房・給仕・食事処の提供上限に達するため、未提供が生じることがあります。")
		+ "\n未提供の件数だけでは、人手と設備のどちらが原因か断定できません。まず提供内容と設備を確認しましょう。";
    }
    /// <summary>
    /// An application is one accepted or one declined party, so 8 accepted plus 2 declined shows 10
    /// applications.
    /// </summary>
    public string PublicityOutcome() {
	    if (report == null) return "営業実績はまだありません。"; var policy = report.servicePolicy;
	    string accepted = policy?.Valid == true ? "宿泊の申込 " + (policy.acceptedParties + policy.rejectedParties) + "組 ／ 受入 " + policy.acceptedParties + "組・" + policy.arrivalPeople + "人 ／ 見送り " + policy.rejectedParties + "組・" + policy.rejectedPeople + "人" : "予約の受入・見送り内訳は未記録です。";
	    // Without a valid policy, only the stored guest nights are shown in place of the request
	    // and acceptance breakdown.
	    string demand = policy?.Valid == true ? "宿泊希望 " + policy.requestedPersonNights + "人泊 ／ 受入 " + policy.personNights + "人泊 ／ 見送り " + policy.rejectedPersonNights + "人泊" : "宿泊利用 " + report.nights + "人泊";
	    return StudyRules.Date(report.month) + "：広報費 " + StudyRules.Money(report.promotion) + "\n" + accepted + "\n" + demand
		+ "\n料金・季節・評判・受入条件も影響するため、広告だけの成約数や増収額は分離していません。";
    }
}
/// <summary>
/// A UI graphic that builds its own vertex mesh with flat vertex colours and zero UVs. It draws a
/// round badge when badge is set and otherwise a paper sheet; binding changes a corner radius, the
/// face colour and adds marks.
/// </summary>
[RequireComponent(typeof(CanvasRenderer))] public sealed class StudyPaperSurface : MaskableGraphic {
    public bool binding, badge;
    protected override void OnPopulateMesh(VertexHelper mesh) {
	    // The mesh is rebuilt from the rect each time, so the shape follows the RectTransform
	    // size.
	    mesh.Clear(); Rect r = GetPixelAdjustedRect();
	    // A rectangle from two triangles that share the first and third corners.
	    void Quad(float x, float y, float w, float h, Color c) { int i = mesh.currentVertCount; mesh.AddVert(new Vector3(x, y), c, Vector2.zero);
		    mesh.AddVert(new Vector3(x + w, y), c, Vector2.zero); mesh.AddVert(new Vector3(x + w, y + h), c, Vector2.zero); mesh.AddVert(new Vector3(x, y + h), c, Vector2.zero);
		    mesh.AddTriangle(i, i + 1, i + 2); mesh.AddTriangle(i, i + 2, i + 3); }
	    // A rounded rectangle drawn as a fan: one centre vertex plus 9 arc vertices for each of 4
	    // corners, 36 rim vertices in all.
	    void Sheet(float dy, Color c) { int a = mesh.currentVertCount; mesh.AddVert(new Vector3(r.center.x, r.center.y + dy), c, Vector2.zero);
		    // Corner radii are capped at 16% of the shorter side. Binding makes the bottom-right
		    // corner 24 in place of 14.
		    float max = Mathf.Min(r.width, r.height) * .16f; float[] rad = { Mathf.Min(4, max), Mathf.Min(binding ? 24 : 14, max), Mathf.Min(9, max), Mathf.Min(4, max) };
		    // Corners run bottom-left, bottom-right, top-right, top-left, and each sweeps a
		    // quarter turn starting at 180°, so the rim goes around in one direction.
		    for (int corner = 0; corner < 4; corner++) { float rr = rad[corner]; bool right = corner == 1 || corner == 2, upper = corner >= 2;
			    Vector2 center = new Vector2(right ? r.xMax - rr : r.xMin + rr, (upper ? r.yMax - rr : r.yMin + rr) + dy);
			    for (int i = 0; i <= 8; i++) { float angle = (180 + corner * 90 + i * 90f / 8) * Mathf.Deg2Rad; mesh.AddVert(center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * rr, c, Vector2.zero); } }
		    // Fan triangles; when i is 36, i % 36 + 1 wraps back to vertex 1 and closes the shape.
		    for (int i = 1; i <= 36; i++) mesh.AddTriangle(a, a + i, a + i % 36 + 1); }
	    // A filled disc made from a centre vertex and 65 rim vertices, where the last one repeats
	    // the first angle to close the fan of 64 triangles.
	    void Circle(float radius, Color c) { int a = mesh.currentVertCount; mesh.AddVert(r.center, c, Vector2.zero);
		    for (int i = 0; i <= 64; i++) { float angle = i * Mathf.PI * 2 / 64; mesh.AddVert(r.center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius, c, Vector2.zero);
			    if (i > 0) mesh.AddTriangle(a, a + i, a + i + 1); } }
	    // The badge is four discs around the centre, alternating dark ring and light face. It
	    // returns early, so no sheet is drawn.
	    if (badge) { float radius = Mathf.Min(r.width, r.height) * .48f; Circle(radius, new Color(.72f, .62f, .43f, .65f));
		    Circle(radius - 1.6f, new Color(.98f, .961f, .888f)); Circle(radius - 6, new Color(.9f, .88f, .78f)); Circle(radius - 7, new Color(.98f, .961f, .888f)); return; }
	    // Layers drawn back to front: two faint shadows shifted down, a darker edge, then the
	    // paper face. Later layers cover earlier ones.
	    Sheet(-5, new Color(.12f, .2f, .16f, .07f)); Sheet(-3, new Color(.12f, .2f, .16f, .1f));
	    Sheet(-1.5f, new Color(.84f, .81f, .71f)); Sheet(0, binding ? new Color(.981f, .971f, .936f) : new Color(.998f, .991f, .958f));
	    // Paper speckles on a 13-pixel grid inset 12 from each edge.
	    for (float y = r.yMin + 12; y < r.yMax - 12; y += 13) for (float x = r.xMin + 12; x < r.xMax - 12; x += 13) {
		    // A fixed hash of the position chooses the speckles, so the pattern stays the same
		    // between rebuilds. Example: x = y = 12 gives 2400 & 255 = 96, which is skipped. The &
		    // keeps n in 0–255 even for negative coordinates.
		    int n = ((int)x * 73 + (int)y * 127) & 255; if (n <= 150) continue;
		    // n % 5 moves each speck up to 4 pixels, and n % 3 picks a flat or an upright stroke.
		    Quad(x + n % 5, y, n % 3 == 0 ? 1.5f : .7f, n % 3 == 0 ? .6f : 1.8f, new Color(.44f, .37f, .24f, .026f)); }
	    // Binding marks go down the left edge every 57 pixels.
	    if (binding) for (float y = r.yMin + 38; y < r.yMax - 40; y += 57) Quad(r.xMin + 14, y, 1.4f, 18, new Color(.63f, .52f, .32f, .46f));
    }
    /// <summary>
    /// Makes a white 96×96 alpha mask with its own radius for each corner. Left corners use 3. The
    /// top-right uses 28 for a tab and 10 otherwise, and the bottom-right uses 3 for a tab and 14
    /// otherwise.
    /// </summary>
    public static Sprite ButtonShape(bool tab) {
	    var pixels = new Color[96 * 96];
	    for (int y = 0; y < 96; y++) for (int x = 0; x < 96; x++) {
		    // Pixel centres are used, and the quadrant picks which corner radius applies.
		    float px = x + .5f, py = y + .5f; bool right = px > 48, top = py > 48;
		    float rr = right ? (top ? (tab ? 28 : 10) : (tab ? 3 : 14)) : 3;
		    float cx = right ? 96 - rr : rr, cy = top ? 96 - rr : rr;
		    // Distance beyond the corner circle's centre on each axis; it is zero inside the
		    // straight part of the shape.
		    float dx = Mathf.Max(right ? px - cx : cx - px, 0), dy = Mathf.Max(top ? py - cy : cy - py, 0);
		    // Alpha falls from 1 to 0 across the one pixel at the arc edge, which smooths the
		    // curve. Inside the shape rr is at least 3, so the clamp gives 1.
		    float alpha = Mathf.Clamp01(rr - Mathf.Sqrt(dx * dx + dy * dy)); pixels[y * 96 + x] = new Color(1, 1, 1, alpha);
	    }
	    var texture = new Texture2D(96, 96, TextureFormat.RGBA32, false) { name = "Paper button silhouette", filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
	    // The second argument makes the texture no longer readable from script after upload.
	    texture.SetPixels(pixels); texture.Apply(false, true);
	    // A 30-pixel border on each side lets the sprite be nine-sliced; the largest corner
	    // radius, 28, fits inside it. Both objects are hidden and kept out of scene saving.
	    var sprite = Sprite.Create(texture, new Rect(0, 0, 96, 96), new Vector2(.5f, .5f), 100, 0, SpriteMeshType.FullRect, new Vector4(30, 30, 30, 30)); sprite.hideFlags = HideFlags.HideAndDontSave; return sprite;
    }
}
public static class StudyPortraitExpressions {
	/// <summary>
	/// An empty or null face counts as valid and means no expression is set.
	/// </summary>
	public static bool Valid(string face) => string.IsNullOrEmpty(face) || face == "default" || face == "calm" || face == "smile" ||
		face == "laugh" || face == "surprise" || face == "blush" || face == "concern";
	/// <summary>
	/// Only actors starting with childhood or daughter are remapped, and each reads its own
	/// expression field from the beat. Any other actor, or an empty face, returns the actor
	/// unchanged.
	/// </summary>
	public static string EventKey(string actor, PrologueBeat beat) {
		bool child = actor?.StartsWith("childhood") == true, daughter = actor?.StartsWith("daughter") == true;
		if (!child && !daughter) return actor;
		string face = child ? beat.natsukiExpression : beat.kotoneExpression;
		if (string.IsNullOrEmpty(face)) return actor;
		if (!Valid(face)) throw new InvalidOperationException("Unknown expression: " + face);
		string speaker = child ? "childhood" : "daughter";
		// default gives the bare speaker key. Childhood concern uses the calm art, daughter smile
		// uses the bare key, and other faces join speaker and face, such as daughter-blush.
		return face == "default" ? speaker : child && face == "concern" ? "childhood-calm" : daughter && face == "smile" ? "daughter" : speaker + "-" + face;
	}
	/// <summary>
	/// Keys with their own image paths; any other key gives null.
	/// </summary>
	public static string EventResource(string actor) => actor switch {
		"childhood" => "Title/ChildhoodPortrait", "daughter" => "Title/DaughterPortrait",
		"childhood-smile" => "Events/ChildhoodWorkSmile", "childhood-calm" => "Events/ChildhoodWorkCalm",
		"daughter-calm" => "Events/DaughterWorkCalm", "daughter-concern" => "Events/DaughterWorkConcern",
		"childhood-laugh" => "Events/ChildhoodWorkLaugh", "childhood-surprise" => "Events/ChildhoodWorkSurprise",
		"childhood-blush" => "Events/ChildhoodWorkBlush", "daughter-laugh" => "Events/DaughterWorkLaugh",
		"daughter-surprise" => "Events/DaughterWorkSurprise", "daughter-blush" => "Events/DaughterWorkBlush", _ => null };
	/// <summary>
	/// An empty face returns the legacy key given by the caller. Work layouts use the event keys by
	/// passing the face through a made-up beat.
	/// </summary>
	public static string PrologueKey(bool child, bool working, string face, string legacy) {
		if (string.IsNullOrEmpty(face)) return legacy;
		if (!Valid(face)) throw new InvalidOperationException("Unknown expression: " + face);
		if (working) return EventKey(child ? "childhood" : "daughter", new PrologueBeat { natsukiExpression = child ? face : null, kotoneExpression = child ? null : face });
		// Laugh, surprise and blush get casual art keys, such as DaughterCasualBlush from blush.
		if (face is "laugh" or "surprise" or "blush") return (child ? "ChildhoodCasual" : "DaughterCasual") + char.ToUpperInvariant(face[0]) + face.Substring(1);
		// The other faces fall into two groups: calm or concern, and the rest.
		return child ? face is "calm" or "concern" ? "ChildhoodConcern" : "ChildhoodWelcome" : face is "calm" or "concern" ? "DaughterSerious" : "DaughterCasual";
	}
	/// <summary>
	/// Maps portrait resource paths to standing innkeeper art. Any path not listed is returned as
	/// it is.
	/// </summary>
	public static string DisplayResource(string resource) => resource switch {
		"Prologue/ChildhoodConcern" => "Innkeepers/NatsukiStandingSerious",
		"Prologue/ChildhoodWelcome" or "Events/ChildhoodCasualLaugh" or "Events/ChildhoodCasualSurprise"
		or "Events/ChildhoodWorkLaugh" or "Events/ChildhoodWorkSmile" or "Events/ChildhoodWorkSurprise" => "Innkeepers/NatsukiStandingSmile",
		"Prologue/DaughterCasual" or "Prologue/DaughterSchoolMemory" or "Title/DaughterPortrait"
		or "Events/DaughterWorkCalm" => "Innkeepers/KotoneStandingNormal",
		"Prologue/DaughterSerious" or "Events/DaughterWorkConcern" => "Innkeepers/KotoneStandingSerious",
		"Prologue/SchoolMemory" or "Title/ChildhoodPortrait" or "Events/ChildhoodWorkCalm" => "Innkeepers/NatsukiStandingNormal",
		"Events/ChildhoodCasualBlush" or "Events/ChildhoodWorkBlush" => "Innkeepers/NatsukiStandingShy",
		"Events/DaughterCasualBlush" or "Events/DaughterWorkBlush" => "Innkeepers/KotoneStandingShy",
		"Events/DaughterCasualLaugh" or "Events/DaughterCasualSurprise" or
		"Events/DaughterWorkLaugh" or "Events/DaughterWorkSurprise" => "Innkeepers/KotoneStandingSmile",
		_ => resource };
	/// <summary>
	/// A key with no explicit path falls back to the Events folder, so ChildhoodCasualLaugh becomes
	/// Events/ChildhoodCasualLaugh.
	/// </summary>
	public static string Resource(string key) => EventResource(key) ?? "Events/" + key;
	/// <summary>
	/// Names the twelve work and casual laugh, surprise and blush portrait keys.
	/// </summary>
	public static readonly string[] NewAssets = {"ChildhoodWorkLaugh", "ChildhoodWorkSurprise", "ChildhoodWorkBlush", "DaughterWorkLaugh", "DaughterWorkSurprise", "DaughterWorkBlush", "ChildhoodCasualLaugh", "ChildhoodCasualSurprise", "ChildhoodCasualBlush", "DaughterCasualLaugh", "DaughterCasualSurprise", "DaughterCasualBlush"};
	/// <summary>
	/// Yields each portrait key the story's expressions need, once each, in first-use order. It
	/// runs lazily while enumerated.
	/// </summary>
	public static IEnumerable<string> PrologueKeys(PrologueStory story) {
		string layout = "none"; var emitted = new HashSet<string>();
		foreach (var beat in story.beats) {
			// A beat's layout stays in force for the following beats until another beat sets one.
			// Before any beat sets it, the layout is none.
			if (!string.IsNullOrEmpty(beat.layout)) layout = beat.layout;
			foreach (var child in new[] { true, false }) {
				string face = child ? beat.natsukiExpression : beat.kotoneExpression; if (string.IsNullOrEmpty(face)) continue;
				string portrait = PrologueKey(child, layout == "work", face, null);
				// The four basic non-work prologue portraits are skipped, so only the other keys
				// are yielded.
				if (portrait == "ChildhoodWelcome" || portrait == "ChildhoodConcern" ||
				portrait == "DaughterSerious" || portrait == "DaughterCasual") continue;
				// HashSet.Add returns false for a key already seen, which removes duplicates.
				if (emitted.Add(portrait)) yield return portrait;
			}
		}
	}
}
}
