/*
 * Works out racecourse crowding for the town in three steps. VisitorBonus turns how far the
 * least-used connected racecourse falls short of 90 visits into extra day visitors. Evaluate
 * searches the road graph breadth-first from each qualifying racecourse entrance and scores
 * incidents from the venue's own visits and from nearby izakayas. The closest reachable police box
 * prevents part of those incidents. Evaluate then zeroes every facility row's securityCost and
 * writes each venue's response cost back, so Validate can check a saved report against those rows
 * and the same limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DralaRo {
    /// <summary>Safety and crowding rules for racecourse venues and police boxes in the town.</summary>
    public static class TownSafetyRules {
        /// <summary>
        /// PoliceRange both stops the breadth-first search and sets how coverage falls off, so
        /// changing it alters which boxes are found and how much they prevent.
        /// </summary>
        public const int BaseExtraVisitors=480, BaseVisitorCap=720, FullPoliceDistance=4, PoliceRange=14,
            MaximumVenueIncidents=1000, MaximumIncidents=1000000;
        public const float MaximumCoverage=0.8f;
        public const long CostPerIncident=25000, MaximumResponseCost=1000000000000L;
        public const int MaximumExtraVisitors=3600;
        /// <summary>Extra visitors scale with how far the least-used connected racecourse falls short of 90 seats.</summary>
        public static int VisitorBonus(StudySave save, IEnumerable<(Building building,int visits)> connectedSites){
            if(save==null) throw new ArgumentNullException(nameof(save));
            // A null site list or an out-of-range month gives no bonus rather than an error; only
            // a null save throws.
            if(connectedSites==null || save.month<0 || save.month>=StudyRules.MonthLimit(save)) return 0;
            // The least-visited qualifying racecourse sets the shortage, and with no qualifying
            // site the minimum defaults to 90, which means zero shortage. For example, a lowest
            // count of 45 visits gives a shortage of 1-45/90 = 0.5.
            int populatedSeats=connectedSites.Where(site=>site.building!=null && site.building.kind==BuildingKind.Racecourse &&
                site.building.floor==0 && !site.building.fireDamaged && site.visits>=0).Select(site=>site.visits)
                .DefaultIfEmpty(90).Min(),
                capacity=90;
            double shortage=Math.Max(0,1-(double)populatedSeats/capacity);
            if(shortage<=0) return 0;
            EconomySnapshot economy=JapanEconomy.Current(save);EconomyTuning tuning=EconomyTuning.Current(save);
            // Reputation clamped to 0..100 maps to a 0.8..1.4 multiplier, and advertising clamped
            // to 0..3 maps to 1.0..1.105.
            double reputation=0.8+Math.Clamp(save.reputation,0,100)*0.006,promotion=1+Math.Clamp(save.advertising,0,3)*.035;
            // Example: shortage 0.5, season 1, travel 1, reputation 50 (1.1) and no advertising
            // give 480*0.5*1.1 = 264. The product is capped at 720 before rounding half to even.
            int scale=(int)Math.Round(Math.Clamp(BaseExtraVisitors*shortage*StudyRules.Season(save.month)*Math.Max(0,economy.Travel)*reputation*promotion,
                0,BaseVisitorCap),MidpointRounding.ToEven);
            // dayVisitors acts as a percentage of the 720 cap, so a dayBasis of 50 limits the
            // result to 360.
            int dayBasis=Math.Clamp(tuning.dayVisitors,10,500),maxDay=(int)((long)BaseVisitorCap*dayBasis/100);
            return Math.Clamp(EconomyTuning.People(scale,dayBasis),0,maxDay);
        }
        /// <summary>
        /// Records hop counts from `from`, but nodes at distance PoliceRange-1 are recorded without
        /// being expanded, so every stored distance is below PoliceRange. Neighbours that are not
        /// graph keys are skipped, and an unknown start gives an empty result.
        /// </summary>
        static Dictionary<Vector3Int,int> Distances(Dictionary<Vector3Int,List<Vector3Int>> graph,Vector3Int from){
            var result=new Dictionary<Vector3Int,int>();if(!graph.ContainsKey(from)) return result;var queue=new Queue<Vector3Int>();queue.Enqueue(from);result[from]=0;
            while(queue.Count>0){var node=queue.Dequeue();int next=result[node]+1;if(next>=PoliceRange) continue;
                foreach(var other in graph[node])if(graph.ContainsKey(other)&&!result.ContainsKey(other)){result[other]=next;queue.Enqueue(other);}}
            return result;
        }
        /// <summary>
        /// Zeroes every non-null row so a cost from an earlier evaluation cannot survive into this
        /// one.
        /// </summary>
        static void ClearCosts(IEnumerable<TownFacilityResult> rows){foreach(var row in rows)if(row!=null)row.securityCost=0;}
        /// <summary>Route-connected racecourse venues produce incidents, raised by nearby connected izakayas;
        /// connected police boxes within range prevent part of them.</summary>
        public static TownSafetyReport Evaluate(StudySave save,IReadOnlyCollection<TownFacilityResult> facilities,
            Dictionary<Vector3Int,List<Vector3Int>> graph,int extraVisitors,bool? operatingLender=null){
            if(save==null) throw new ArgumentNullException(nameof(save));if(facilities==null) throw new ArgumentNullException(nameof(facilities));
            // ToDictionary throws if two buildings share an id.
            bool lender=operatingLender??TownLoan.Open(save);var buildings=save.buildings.ToDictionary(b=>b.id);
            var assembly=facilities.Where(row=>row!=null&&row.connected&&buildings.TryGetValue(row.buildingId,out var candidate)&&candidate.kind==BuildingKind.Racecourse
                &&candidate.floor==0&&!candidate.fireDamaged).OrderBy(row=>row.buildingId).ToArray();
            // With no qualifying racecourse and no open lender, costs are cleared and null is
            // returned before graph is even required.
            if(assembly.Length==0&&!lender){ClearCosts(facilities);return null;}
            if(graph==null) throw new ArgumentNullException(nameof(graph));
            var doors=FloorRules.Entrances(save);
            // Racecourses whose entrance is not a graph node are dropped, because a search from
            // them would reach nothing.
            assembly=assembly.Where(row=>doors.TryGetValue(row.buildingId,out var d)&&graph.ContainsKey(d)).ToArray();
            if(assembly.Length==0&&!lender){ClearCosts(facilities);return null;}
            // Boxes are sorted by id, and only a strictly larger coverage replaces the current
            // pick, so ties go to the lowest id.
            var boxes=save.buildings.Where(b=>b.kind==BuildingKind.PoliceBox&&b.floor==0&&doors.TryGetValue(b.id,out var d)&&graph.ContainsKey(d)).OrderBy(b=>b.id).ToArray();
            // Izakayas need a known entrance but not a graph node; one the search never reaches
            // just contributes no strain.
            var venues=facilities.Where(row=>row!=null&&row.connected&&row.visits>0&&buildings.TryGetValue(row.buildingId,out var b)&&b.kind==BuildingKind.Izakaya&&b.floor==0&&doors.ContainsKey(b.id)).ToArray();
            var economy=JapanEconomy.Current(save);var tuning=EconomyTuning.Current(save);int days=StudyRules.Days(save.month);
            var report=new TownSafetyReport{schema=1,lenderOpen=lender,extraDayVisitors=Math.Clamp(extraVisitors,0,MaximumExtraVisitors),connectedPoliceBoxes=boxes.Length};
            foreach(var row in assembly){
                var distances=Distances(graph,doors[row.buildingId]);
                // Each izakaya within 12 hops adds its fullness (visits over days*12, capped at 1)
                // weighted by 1-d/13. An adjacent one at d=0 counts fully and one at 12 counts
                // 1/13, and the total is capped at 1.5.
                double strain=0;foreach(var site in venues){if(!distances.TryGetValue(doors[site.buildingId],out var d)||d>12)continue;
                    strain+=Math.Clamp(site.visits/(days*12.0),0,1)*(1-d/13.0);}strain=Math.Min(1.5,strain);
                // A venue with zero capacity is treated as full.
                double utilization=row.capacity>0?Math.Clamp((double)row.visits/row.capacity,0,1):1;
                double overflow=Math.Max(0,row.visits/(double)days-2),overcrowding=Math.Max(0,utilization-.1);
                double pressure=Math.Clamp(overflow/4,0,1);
                // Strain only matters once daily visits exceed 2, scaled by pressure. Example: 180
                // visits in 30 days at capacity 360 give overflow 4, overcrowding 0.4 and pressure
                // 1, so with strain 0.5 raw = round(1.4+0.8+0.75) = 3.
                int raw=row.visits<=0?0:(int)Math.Min(MaximumVenueIncidents,Math.Round(overflow*.35+overcrowding*2+strain*1.5*pressure,MidpointRounding.AwayFromZero));
                int police=0,policeDistance=-1;float coverage=0;
                foreach(var box in boxes){if(!distances.TryGetValue(doors[box.id],out var d))continue;
                    // Coverage is 0.8 at distance 4 or less and falls linearly to 0 at 14; for
                    // example, d=9 gives 0.8*0.5 = 0.4.
                    float candidate=MaximumCoverage*(float)Math.Clamp((PoliceRange-d)/10.0,0,1);
                    if(candidate>coverage){coverage=candidate;police=box.id;policeDistance=d;}}
                // Prevented rounds down, so raw 3 at coverage 0.4 prevents 1 and leaves 2 handled.
                int prevented=(int)Math.Floor((double)raw*coverage),handled=raw-prevented;
                long cost=EconomyTuning.Money(JapanEconomy.Scale(handled*CostPerIncident,economy.wages),tuning.upkeep);
                var venue=new TownSafetyVenue{buildingId=row.buildingId,visits=row.visits,rawIncidents=raw,incidents=handled,
                    preventedIncidents=prevented,policeId=police,policeDistance=policeDistance,coverage=coverage,responseCost=cost};
                report.venues.Add(venue);report.unprotectedIncidents+=raw;report.incidents+=handled;report.preventedIncidents+=prevented;report.responseCost+=cost;
            }
            // Each handled incident costs 7 points and an open lender 15, with the loss capped at
            // 90 so the score stays in 10..100. The penalty is the loss divided by 20, at most 4.
            // Example: 3 incidents plus the lender lose 36, giving score 64 and penalty 1.
            report.score=100-(int)Math.Min(90,report.incidents*7+(lender?15:0));report.satisfactionPenalty=Math.Min(4,(100-report.score)/20);
            report.diagnosis=report.unprotectedIncidents==0?"競馬場の利用による混雑対応はありません。"
                :(report.preventedIncidents>0?$"競馬場周辺の口論・迷惑行為への対応 {report.incidents}件。近隣交番の巡回で {report.preventedIncidents}件分を抑えています。"
                :$"競馬場周辺の口論・迷惑行為への対応 {report.incidents}件。入口近くへ道がつながった交番を置くと負担を抑えられます。");
            // A space is added before the lender note only when racecourse text precedes it.
            if(lender)report.diagnosis=(assembly.Length>0?report.diagnosis+" ":"")+$"融資窓口の営業で治安 −{15}。";
            ClearCosts(facilities);
            // Each venue came from a row in facilities, so First finds the row its cost is written
            // back to.
            foreach(var venue in report.venues)facilities.First(row=>row!=null&&row.buildingId==venue.buildingId).securityCost=venue.responseCost;
            return report;
        }
        static System.IO.InvalidDataException Invalid()=>new System.IO.InvalidDataException(
            "保存内の治安・混雑対応の記録が不正です。");
        /// <summary>
        /// A null town passes. A missing safety report or schema 0 counts as absent, which is only
        /// accepted when no row or venue carries a cost.
        /// </summary>
        public static void Validate(TownReport town){
            if(town==null)return;var s=town.safety;var rows=town.facilities;
            bool empty=s==null||s.schema==0;
            if(empty){
                if(rows!=null&&rows.Any(row=>row!=null&&row.securityCost!=0)||s!=null&&(s.responseCost!=0
                    ||s.venues!=null&&s.venues.Any(v=>v!=null&&v.responseCost!=0)))throw Invalid();
                return;
            }
            // The header must satisfy incidents + prevented = unprotected (summed as long) and
            // keep extra visitors within the town's day visitors. It needs at least one venue
            // unless the lender is open, and facility rows must be non-null with unique ids.
            if(s.schema!=1||s.score<10||s.score>100||s.incidents<0||s.incidents>MaximumIncidents||s.unprotectedIncidents<0
                ||s.unprotectedIncidents>MaximumIncidents||s.preventedIncidents<0||s.preventedIncidents>MaximumIncidents
                ||(long)s.incidents+s.preventedIncidents!=s.unprotectedIncidents||s.extraDayVisitors<0
                ||s.extraDayVisitors>MaximumExtraVisitors||s.extraDayVisitors>town.dayVisitors||s.satisfactionPenalty<0||s.satisfactionPenalty>4
                ||s.connectedPoliceBoxes<0||s.connectedPoliceBoxes>10000||s.responseCost<0||s.responseCost>MaximumResponseCost||s.venues==null
                ||s.venues.Count==0&&!s.lenderOpen||s.venues.Count>MaximumVenueIncidents||rows==null||rows.Any(row=>row==null||row.securityCost<0)
                ||rows.GroupBy(row=>row.buildingId).Any(group=>group.Count()!=1))throw Invalid();
            var result=rows.ToDictionary(row=>row.buildingId);var ids=new HashSet<int>();var policeIds=new HashSet<int>();long incidents=0,raw=0,prevented=0,cost=0;
            foreach(var venue in s.venues){
                // These checks mirror Evaluate: prevented may not exceed 80% of raw rounded down,
                // zero visits allow no raw incidents, and there is no cost without handled
                // incidents. The matching row must be connected, with the same visits and a
                // securityCost equal to responseCost.
                if(venue==null||venue.buildingId<1||venue.buildingId==int.MaxValue||!ids.Add(venue.buildingId)||venue.visits<0||venue.rawIncidents<0
                    ||venue.rawIncidents>MaximumVenueIncidents||venue.incidents<0||venue.preventedIncidents<0
                    ||(long)venue.incidents+venue.preventedIncidents!=venue.rawIncidents
                    ||venue.preventedIncidents>(int)Math.Floor(venue.rawIncidents*0.8m)||(venue.visits==0&&venue.rawIncidents!=0)||
                    float.IsNaN(venue.coverage)||float.IsInfinity(venue.coverage)||venue.coverage<0||venue.coverage>MaximumCoverage
                    ||venue.responseCost<0||venue.responseCost>MaximumResponseCost||(venue.incidents==0&&venue.responseCost!=0)
                    ||!result.TryGetValue(venue.buildingId,out var resultRow)||!resultRow.connected||resultRow.visits!=venue.visits||resultRow.securityCost!=venue.responseCost)throw Invalid();
                if(venue.policeId==0){
                    // policeId 0 means no box, which must come with Evaluate's defaults of
                    // distance -1, zero coverage and nothing prevented.
                    if(venue.policeDistance!=-1||venue.coverage!=0||venue.preventedIncidents!=0)throw Invalid();
                }else{
                    if(venue.policeId<1||venue.policeId==int.MaxValue||venue.policeId==venue.buildingId||venue.policeDistance<0||venue.policeDistance>=PoliceRange
                        ||venue.coverage<=0||venue.preventedIncidents>Math.Ceiling(venue.rawIncidents*(double)venue.coverage+.00001))throw Invalid();
                    policeIds.Add(venue.policeId);
                }
                incidents+=venue.incidents;raw+=venue.rawIncidents;prevented+=venue.preventedIncidents;cost+=venue.responseCost;
            }
            // Venue totals must equal the header, distinct boxes cannot outnumber connected ones,
            // and any row with a cost must belong to a listed venue.
            if(incidents!=s.incidents||raw!=s.unprotectedIncidents||prevented!=s.preventedIncidents||cost!=s.responseCost||policeIds.Count>s.connectedPoliceBoxes
                ||rows.Any(row=>row.securityCost!=0&&!ids.Contains(row.buildingId)))throw Invalid();
        }
    }
}
