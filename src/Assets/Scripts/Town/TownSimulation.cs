/*
 * Declares a ground-marker component, an animated fountain-water component, and serializable
 * records for facility results, single guest trips and a town-wide report. TownWaterMotion builds
 * five sphere drops under a given parent and moves them every frame along arcs around a stored
 * origin. It reads Time.unscaledTime, so the drops keep moving even when the time scale is zero.
 * TownReport gathers facility results, trips and rest uses, but its trip list is left out of
 * serialization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DralaRo
{
    public sealed class TownGroundTag : MonoBehaviour { public BuildingKind kind; }
    public sealed class TownWaterMotion : MonoBehaviour
    {
        readonly List<Transform> drops = new();
        Vector3 origin;
        /// <summary>
        /// Call this once before Update has anything to animate. A second call adds five more drops
        /// and moves the shared origin for all of them.
        /// </summary>
        public void Create(Transform p, Vector3 at)
        {
            origin = at;
            for (int i = 0; i < 5; i++)
                drops.Add(OnsenStyle.Round(p,"噴水の水滴",PrimitiveType.Sphere,at,new Vector3(.1f,.15f,.1f),"FountainDrop",new Color(.61f,.81f,.78f)).transform);
        }
        void Update()
        {
            for (int i = 0; i < drops.Count; i++)
            {
                // k is a phase from 0 to 1 that repeats about every 1.43 s, and each drop is
                // offset by 0.2 of a cycle. a spreads the five drops 72° apart, so drop 2 sits at
                // 0.8π, or 144°.
                float k = Mathf.Repeat(Time.unscaledTime*.7f+i*.2f,1), a = i*Mathf.PI*.4f;
                // Horizontal reach grows linearly to 0.64 as k goes from 0 to 1. Height follows
                // sin(kπ), peaking at 0.87 when k is 0.5 and returning to the origin height at 1,
                // so each drop traces an arc and then restarts.
                drops[i].localPosition = origin + new Vector3(Mathf.Cos(a)*k*.64f, Mathf.Sin(k*Mathf.PI)*.87f, Mathf.Sin(a)*k*.64f);
            }
        }
    }
    [Serializable] public sealed class TownFacilityResult
        { public int buildingId, visits, capacity, menVisits, womenVisits, menCapacity, womenCapacity; public bool genderBath; public int declinedWalk, declinedChildrenWalk, declinedBudget, declinedTime, declinedNoise, declinedCapacity; public long revenue, variableCost, staffCost, securityCost; public string issue; public bool connected, fireDamaged; public long contribution; }
    [Serializable] public sealed class TownTrip
        { public bool overnight, innDayBath, hasInnMeals, privateRoomBath, missedInnMeal, byBus; public int bookingId,roomBuildingId,bookingMember,mealDay,transportBuildingId; public bool mealMorning; public Vector3Int arrivalNode; public string purpose; public int budget,timeBudget,spent,timeSpent,remainingBudget,remainingTime,travelTime;
      public GuestProfile guest; public int walkSinceRest, satisfaction, ropewayRides; public List<int> stops=new(), paid=new(), itinerary=new(), rests=new(); public string feedback;
      /// <summary>
      /// guests is 1 for an overnight trip and 0 otherwise. facilityIds returns the same list
      /// object as stops, so a change through either one shows in both.
      /// </summary>
      public int guests => overnight ? 1 : 0; public List<int> facilityIds => stops; }
    [Serializable] public sealed class TownReport
    {
        public int dayVisitors, overnightVisitors, totalVisits, lostVisits, appeal, buyers, multiStopVisitors, lostBudget, lostTime, lostCapacity, lostUnavailable, amenitySupport, guestVersion, lostWalk, lostBath, lostNoise, restVisits, preferenceVersion, overnightSatisfaction;
        public float demandBonus;
        public long revenue, variableCost, lenderPurchases;
        public string diagnosis;
        public TownGroupCohort[] groups; public TownSafetyReport safety; public RoadTransportReport transport; public float[] ageMix;
        /// <summary>
        /// trips is not serialized. Only facilities and restUses are stored with the report.
        /// </summary>
        public List<TownFacilityResult> facilities = new(); [NonSerialized] public List<TownTrip> trips = new(); public List<GuestRestUse> restUses = new();
        public GuestCohort[] cohorts;
    }
}
