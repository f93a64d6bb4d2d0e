/*
 * Serializable records: offered hiring terms, with defaults of 8-hour days, two days off a week
 * and a 230000 monthly wage, plus an agreed contract's hire month and hours.
 */
using System;

namespace DralaRo
{
    [Serializable]
    public sealed class RecruitmentTerms
    {
        public int schema = 1;
        public int targetRole;
        public int dailyHours = 8;
        public int weeklyDaysOff = 2;
        public long monthlyWage = 230000L;
        public int welfareKey;
    }

    [Serializable]
    public sealed class EmploymentContract
    {
        public int schema;
        public int hiredMonth;
        public int dailyHours;
        public int weeklyDaysOff;
    }
}
