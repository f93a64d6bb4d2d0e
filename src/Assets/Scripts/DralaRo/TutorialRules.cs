/*
 * Keeps an optional guided tutorial record on a study save in step with the game. Active gates the
 * tutorial logic. Observe derives the next step from the save and the phase and returns the
 * existing instance when nothing changed, so callers can detect changes by reference. Validate
 * clears an all-default record and throws on an inconsistent one.
 */
using System.IO;
using System.Linq;

namespace DralaRo
{
    public static class TutorialRules
    {
        public static bool Active(StudySave s) => s?.tutorial is { schema: 1, active: true, completed: false };
        /// <summary>
        /// The start building id is clamped to at least 1, so a save whose nextBuilding is 0 starts
        /// counting rooms from id 1.
        /// </summary>
        public static TutorialProgress New(StudySave s) => new TutorialProgress { schema = 1, active = true, step = TutorialStep.Goal, startMonth = s.month, startBuildingId = System.Math.Max(1, s.nextBuilding) };
        public static TutorialProgress Copy(TutorialProgress t) => t == null ? null : new TutorialProgress { schema = t.schema, active = t.active, completed = t.completed, step = t.step, startMonth = t.startMonth, startBuildingId = t.startBuildingId, targetRoomId = t.targetRoomId, reviewPage = t.reviewPage, reviewAdjusted = t.reviewAdjusted };
        static bool Room(Building b) => b != null && StudyRules.Def(b.kind).beds > 0;
        public static Building Target(StudySave s) => s?.tutorial == null ? null : s.buildings.FirstOrDefault(b => b.id == s.tutorial.targetRoomId && Room(b));
        /// <summary>
        /// A missing history gives null, meaning the tutorial has no result yet.
        /// </summary>
        public static MonthReport Result(StudySave s) => s?.tutorial == null ? null : s.history?.LastOrDefault(r => r.month >= s.tutorial.startMonth);
        static bool Same(TutorialProgress a, TutorialProgress b) => a.schema == b.schema && a.active == b.active && a.completed == b.completed && a.step == b.step && a.startMonth == b.startMonth && a.startBuildingId == b.startBuildingId && a.targetRoomId == b.targetRoomId && a.reviewPage == b.reviewPage && a.reviewAdjusted == b.reviewAdjusted;
        public static TutorialProgress Observe(StudySave s, StudyPhase phase)
        {
            // Returns the current record, which may be null, without copying.
            var current = s?.tutorial; if (!Active(s) || phase == StudyPhase.Title) return current;
            var next = Copy(current);
            // A report from the start month or later moves the tutorial to Review in any phase.
            // The Operating phase forces Operate. Otherwise only the Planning phase past Goal
            // recomputes the step.
            if (Result(s)!=null) next.step=TutorialStep.Review; else if (phase==StudyPhase.Operating) next.step=TutorialStep.Operate;
            else if (current.step==TutorialStep.Goal || phase!=StudyPhase.Planning) return current;
            else {
                // Lowers the start id if nextBuilding fell below it; for example, a start of 5
                // with nextBuilding 3 becomes 3.
                next.startBuildingId=System.Math.Min(next.startBuildingId,System.Math.Max(1,s.nextBuilding));
                var rooms=s.buildings.Where(b=>b.id>=next.startBuildingId&&Room(b)).OrderBy(b=>b.id).ToArray();
                // Keeps the earlier target if it still qualifies, otherwise takes the lowest-id
                // room.
                var target=rooms.FirstOrDefault(b=>b.id==next.targetRoomId)??rooms.FirstOrDefault();
                if (target==null){next.targetRoomId=0;next.step=TutorialStep.BuildRoom;}
                else {
                    var connected=StudyRules.Connected(s).Select(b=>b.id).ToHashSet();
                    var joined=rooms.FirstOrDefault(b=>connected.Contains(b.id));
                    // A connected room overrides the kept target and advances the tutorial to
                    // Operate.
                    target=joined??target;next.targetRoomId=target.id;next.step=joined==null?TutorialStep.ConnectRoom:TutorialStep.Operate;
                }
            }
            return Same(current,next)?current:next;
        }
        public static void Validate(StudySave s)
        {
            var t=s.tutorial; if (t==null) return;
            // A record whose fields are all defaults is treated as no tutorial.
            if ((t.schema==0||t.schema==1)&&!t.active&&!t.completed&&t.step==0&&t.startMonth==0&&t.startBuildingId==0&&t.targetRoomId==0&&t.reviewPage==0)
            {s.tutorial=null;return;}
            // Besides the range checks, completed must match step Done, and a completed record
            // cannot be active.
            if(t.reviewPage<0||t.reviewPage>2||t.schema!=1||!System.Enum.IsDefined(typeof(TutorialStep),t.step)||t.startMonth<0||t.startMonth>s.month||t.startMonth>=StudyRules.MonthLimit(s)||t.startBuildingId<1||t.startBuildingId==int.MaxValue||t.targetRoomId<0||t.targetRoomId==int.MaxValue||t.completed!=(t.step==TutorialStep.Done)||t.completed&&t.active)
            throw new InvalidDataException("開業ガイドの記録が不正です。");
        }
    }
}
