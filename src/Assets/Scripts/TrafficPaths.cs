/*
 * Geometry helpers for vehicles moving along sampled routes. RoadCorner appends a circular arc
 * through a turn, Round swaps polyline corners for quadratic curves, and Resample splits segments
 * so no step exceeds a spacing. Round ends with Resample, so its output is evenly stepped. Tangent
 * and SpeedLimit read such a path at a step index and position to give a blended heading and a
 * speed cap that respects corners and the route's end. TutorialPlacementPlan only holds fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DralaRo {
    /// <summary>Small helpers for sampling, smoothing and following traffic routes.</summary>
    public static class TrafficPaths {
        /// <summary>
        /// Appends to the caller's list. The arc starts 1.15 back along incoming and ends 1.15
        /// along outgoing, each shifted sideways by lane. It sweeps leg1 about the pivot by the
        /// signed angle in at least 4 steps, or arc length divided by spacing.
        /// </summary>
        public static void RoadCorner(List<Vector3>points,Vector3 center,Vector3 incoming,Vector3 outgoing,float lane,float spacing=.1f){
            const float cutDistance=1.15f;
            Vector3 startCenter=center-incoming*cutDistance,endCenter=center+outgoing*cutDistance;
            Vector3 start=startCenter-Vector3.Cross(Vector3.up,incoming)*lane;
            Vector3 end=endCenter-Vector3.Cross(Vector3.up,outgoing)*lane;
            Vector3 pivot=startCenter+outgoing*cutDistance;
            Vector3 leg1=start-pivot,leg2=end-pivot;
            float clockwise=Vector3.SignedAngle(leg1,leg2,Vector3.up);
            int steps=Mathf.Max(4,Mathf.CeilToInt(Mathf.Abs(clockwise)*Mathf.Deg2Rad*leg1.magnitude/spacing));
            for(int index=0;index<=steps;index++)points.Add(pivot+Quaternion.AngleAxis(clockwise*index/steps,Vector3.up)*leg1);
        }
        /// <summary>Arc-length sampled route, matching the existing 10 cm traffic step.</summary>
        public static List<Vector3>Resample(IReadOnlyList<Vector3>source,float spacing=.1f){
            // Each segment is split into ceil(length/spacing) equal parts, so spacing is an upper
            // bound; a 0.25 segment at 0.1 gives three steps of about 0.083. Near-duplicate points
            // under 0.0001 apart are skipped.
            var result=new List<Vector3>();if(source.Count==0)return result;result.Add(source[0]);
            for(int index=1;index<source.Count;index++){
                float length=Vector3.Distance(source[index-1],source[index]);if(length<.0001f)continue;
                int parts=Mathf.Max(1,Mathf.CeilToInt(length/spacing));
                for(int part=1;part<=parts;part++)result.Add(Vector3.Lerp(source[index-1],source[index],(float)part/parts));
            }
            return result;
        }
        /// <summary>Replaces polyline corners with quadratic curves while preserving the same endpoints.</summary>
        public static List<Vector3>Round(IReadOnlyList<Vector3>source,float cut=.48f){
            // With fewer than two points there are no corners, so the input is only resampled.
            const float segmentSpacing=.08f;if(source.Count<2)return Resample(source);
            var result=new List<Vector3>();result.Add(source[0]);
            for(int index=1;index<source.Count-1;index++){
                var a=source[index]-source[index-1];var b=source[index+1]-source[index];
                // The cut is at most 45% of either neighbouring segment, so two curves cannot
                // overlap on a shared segment. Tiny cuts and near-straight corners (dot above
                // 0.999) keep the original point.
                float offset=Mathf.Min(cut,a.magnitude*.45f,b.magnitude*.45f);
                if(offset<.025f||Vector3.Dot(a.normalized,b.normalized)>.999f){result.Add(source[index]);continue;}
                var start=source[index]-a.normalized*offset;var end=source[index]+b.normalized*offset;
                result.Add(start);
                // A quadratic curve uses the original corner as its control point, with at least 5
                // steps, roughly one per 0.08 of its span.
                int steps=Mathf.Max(5,Mathf.CeilToInt((offset*2)/segmentSpacing));
                for(int step=1;step<=steps;step++){
                    float u=(float)step/steps;
                    result.Add((1-u)*(1-u)*start+2*(1-u)*u*source[index]+u*u*end);
                }
            }
            result.Add(source[source.Count-1]);return Resample(result);
        }
        public static Vector3 Tangent(IReadOnlyList<Vector3>path,int step,Vector3 position){
            // The step is clamped to 1..Count-1 and picks the segment ending at path[next].
            // `twice` is the position's projected fraction along that segment (0..1), or 1 for a
            // degenerate segment. It slerps from the direction averaged with the previous segment
            // to the one averaged with the next.
            if(path.Count<2)return Vector3.forward;int next=Mathf.Clamp(step,1,path.Count-1);
            var segment=path[next]-path[next-1];
            float twice=segment.sqrMagnitude>.000001f?Mathf.Clamp01(Vector3.Dot(position-path[next-1],segment)/segment.sqrMagnitude):1;
            var current=segment.normalized;
            var direction=current;
            if(next>1)direction=(current+(path[next-1]-path[next-2]).normalized).normalized;
            var end=current;
            if(next+1<path.Count)end=(current+(path[next+1]-path[next]).normalized).normalized;
            var corner=Vector3.Slerp(direction,end,twice);
            return corner.sqrMagnitude>.00001f?corner.normalized:Vector3.forward;
        }
        /// <summary>Comfort speed-profile boundary along the sampled route. Corners slow to at most 3.2 m/s² lateral acceleration,
        /// so shallow arcs can stay faster while sharp corners remain clearly slower.</summary>
        public static float SpeedLimit(IReadOnlyList<Vector3>path,int step,Vector3 at,float cruise,float speed,float braking=5.5f){
            // Lookahead is the braking distance from the current speed plus 0.8, at least 1.8;
            // speed 5 with braking 5.5 looks about 3.07 ahead.
            float distance=0,limit=cruise,lookahead=Mathf.Max(1.8f,speed*speed/(2*braking)+.8f);
            int first=Mathf.Clamp(step,0,path.Count-1);
            for(int index=first;index<path.Count;index++){
                distance+=Vector3.Distance(index==first?at:path[index-1],path[index]);
                // At the last point the cap is sqrt(2*braking*distance), so the vehicle can stop
                // there.
                if(index==path.Count-1)limit=Mathf.Min(limit,Mathf.Sqrt(2*braking*distance));
                else if(index>0){
                    var incoming=Vector3.ProjectOnPlane(path[index]-path[index-1],Vector3.up);
                    var outgoing=Vector3.ProjectOnPlane(path[index+1]-path[index],Vector3.up);
                    // Curvature is the turn angle in radians over the mean segment length, and
                    // sqrt(3.2/curvature) keeps v²·κ at 3.2. A 90° turn between 1 m segments gives
                    // about 1.43. Adding 2*braking*distance allows more speed now if it can still
                    // slow in time.
                    float curvature=Vector3.Angle(incoming,outgoing)*Mathf.Deg2Rad/Mathf.Max(.015f,(incoming.magnitude+outgoing.magnitude)*.5f);
                    if(curvature>.025f){
                        float cornerLimit=Mathf.Sqrt(3.2f/curvature);
                        limit=Mathf.Min(limit,Mathf.Sqrt(cornerLimit*cornerLimit+2*braking*distance));
                    }
                }
                if(distance>lookahead)break;
            }
            // The result never exceeds cruise and never drops below 0.16.
            return Mathf.Min(cruise,Mathf.Max(.16f,limit));
        }
    }
    public sealed class TutorialPlacementPlan{
        public bool valid,roomRotated;public int roomX,roomZ,floor,targetRoomId;public long roomCost,pathCost;
        public List<Vector2Int>path=new List<Vector2Int>();public string issue="";
    }
}
