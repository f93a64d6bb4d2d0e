/*
 * Builds a staffing snapshot from a month report, or from a fresh forecast when none is given. It
 * compares each department's daily workload with what its staff, and for cooking the kitchens, can
 * handle. Totals come from the report's wages and finance figures. Each department row holds its
 * own capacity, shortage, coverage and a diagnosis string chosen from those numbers.
 */
using System.Linq;

namespace DralaRo
{
    public sealed class StaffManagementSummary
    {
        public StaffDepartmentSummary[] departments;
        public int staffCount, workingCount, restingCount;
        public long payroll, restingPayroll, employerCosts, welfare, total;

        /// <summary>
        /// Returns null for a role with no row.
        /// </summary>
        public StaffDepartmentSummary Department(StaffRole role) =>
            departments.FirstOrDefault(department => department.role == role);

        public static StaffManagementSummary Capture(StudySave save, MonthReport report = null)
        {
            if (save == null) throw new System.ArgumentNullException(nameof(save));
            var forecast = report ?? StudyRules.Forecast(save);
            var buildings = StudyRules.Connected(save);
            int days = StudyRules.Days(forecast.month);
            // Without a valid service policy, every department except cleaning needs one unit of
            // work per occupied night per day.
            float occupiedPerDay = (float)forecast.nights / days;
            var usage = forecast.roomUsage?.Valid == true
                ? forecast.roomUsage
                : RoomUsageRules.Capture(save, forecast, buildings);
            // Cleaning demand weights each person-night by the room kind's cleaning weight.
            float roomPortionsPerDay = usage.kinds.Sum(row =>
                row.personNights * GuestRoomRules.CleaningWeight(row.kind)) / days;
            bool hasLaundry = buildings.Any(building => building.kind == BuildingKind.Laundry);
            // A connected laundry raises cleaning capacity by 25%.
            float laundryMultiplier = hasLaundry ? 1.25f : 1f;
            int kitchenCount = buildings.Count(building => building.kind == BuildingKind.Kitchen);
            // Each connected kitchen handles 12 units a day. This only limits cooking, while other
            // roles get an unlimited equipment capacity.
            float kitchenCapacity = kitchenCount * 12f;
            // Rows are indexed by the StaffRole value 0 to 3, and the loop casts each index back
            // to a role.
            var departments = new StaffDepartmentSummary[4];
            var summary = new StaffManagementSummary
            {
                staffCount = save.staff.Count,
                workingCount = save.staff.Count(employee => employee.role != StaffRole.Rest),
                restingCount = save.staff.Count(employee => employee.role == StaffRole.Rest),
                payroll = forecast.wages,
                restingPayroll = save.staff.Where(employee => employee.role == StaffRole.Rest)
                    .Sum(employee => JapanEconomy.Wage(save, employee, forecast.market)),
                employerCosts = forecast.HasFinance ? forecast.finance.employerCosts : 0,
                welfare = forecast.HasFinance ? forecast.finance.staffWelfare : 0,
                departments = departments,
            };
            // restingPayroll is reported separately and not added to total.
            summary.total = summary.payroll + summary.employerCosts + summary.welfare;
            for (int i = 0; i < departments.Length; i++)
            {
                var role = (StaffRole)i;
                var members = save.staff.Where(employee => employee.role == role).ToArray();
                float staffCapacity = StudyRules.StaffDailyCapacity(save, role);
                float multiplier = role == StaffRole.Cleaning ? laundryMultiplier : 1f;
                float equipmentCapacity = role == StaffRole.Cooking ? kitchenCapacity : float.PositiveInfinity;
                float required = role == StaffRole.Cleaning ? roomPortionsPerDay : occupiedPerDay;
                if (forecast.servicePolicy?.Valid == true)
                {
                    var policy = forecast.servicePolicy;
                    // Any role other than reception, cooking or cleaning draws from the policy's
                    // service work.
                    float totalWork = role == StaffRole.Reception ? policy.receptionWork
                        : role == StaffRole.Cooking ? policy.cookingWork
                        : role == StaffRole.Cleaning ? policy.cleaningWork : policy.serviceWork;
                    required = totalWork / days;
                }
                float effectiveCapacity = System.Math.Min(staffCapacity * multiplier, equipmentCapacity);
                // Demand below 0.001 counts as none, which avoids dividing by zero and forces
                // coverage to 1.
                bool hasRequirement = required >= 0.001f;
                // For example, cooking with staff capacity 20, one kitchen and demand 15 gets an
                // effective capacity of 12, a shortage of 3 and coverage of 0.8. That is flagged
                // as an equipment shortage only.
                bool staffShortage = hasRequirement && staffCapacity * multiplier < required;
                bool equipmentShortage = hasRequirement && equipmentCapacity < required;
                departments[i] = new StaffDepartmentSummary
                {
                    role = role,
                    count = members.Length,
                    requiredPerDay = required,
                    staffCapacity = staffCapacity,
                    equipmentCapacity = equipmentCapacity,
                    capacityMultiplier = multiplier,
                    effectiveCapacity = effectiveCapacity,
                    // カバー率と不足組数は、同じ需要・能力の値から導く。
                    shortage = hasRequirement ? System.Math.Max(0, required - effectiveCapacity) : 0,
                    coverage = hasRequirement
                        ? System.Math.Clamp(effectiveCapacity / required, 0, 1) : 1,
                    staffShortage = staffShortage,
                    equipmentShortage = equipmentShortage,
                    diagnosis = !hasRequirement ? "需要なし"
                        : staffShortage && equipmentShortage ? "人員・厨房不足"
                        : equipmentShortage ? "厨房不足" : staffShortage ? "人員不足" : "不足なし",
                    payroll = members.Sum(employee => JapanEconomy.Wage(save, employee, forecast.market)),
                };
            }
            return summary;
        }
    }

    /// <summary>
    /// One row per department. equipmentCapacity is infinite for every role except cooking.
    /// </summary>
    public sealed class StaffDepartmentSummary
    {
        public StaffRole role;
        public int count;
        public float requiredPerDay, staffCapacity, equipmentCapacity, capacityMultiplier,
            effectiveCapacity, shortage, coverage;
        public bool staffShortage, equipmentShortage;
        public string diagnosis;
        public long payroll;
    }
}
