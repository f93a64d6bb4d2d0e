/*
 * Holds serializable data for inn service pricing and rules, and for the results of applying them.
 * ServicePolicySettings carries room rates, meal, bath and transport options, and guest acceptance
 * switches. ServicePolicyReport pairs those settings with counts of accepted and rejected guests,
 * revenues, costs, work totals and readiness flags. Its totals are computed only when its schema
 * equals 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DralaRo
{
    [Serializable] public sealed class ServicePolicySettings {
        public int schema, roomRate, suiteRate, lodgeRate, detachedRate, detachedBathRate, familyRate, singleRate, japaneseWesternRate, openAirBathRate;
        public bool breakfastEnabled, dinnerEnabled;
        public int breakfastPrice, dinnerPrice;
        public ServiceStyle service; public AmenityPolicy amenities; public int amenityRentalPrice;
        public SmokingPolicy smoking; public int smokingRoomPercent;
        public bool acceptChildren, acceptGroups, acceptPets; public int petFee;
        public PartyTarget partyTarget; public ServicePurposeTarget purposeTarget;
        public PrivateBathPolicy privateBath; public int privateBathPrice;
        public bool dayBathEnabled; public int dayBathPrice, dayBathDailyLimit;
        public int checkInHour, checkOutHour;
        public bool paidExtension; public int extensionHourlyPrice, extensionMaxHours;
        public bool shuttleEnabled, scheduledShuttle, parkingEnabled; public int shuttlePrice, parkingPrice;
        public ServicePolicySettings() {  }
    }

    /// <summary>
    /// The reports count guests, rejections by reason, meals, revenue in long, work in float, and a
    /// satisfaction change.
    /// </summary>
    [Serializable] public sealed class ServicePolicyReport {
        public int schema; public ServicePolicySettings settings;
        public int requestedPersonNights, rejectedPersonNights, personNights, arrivalPeople;
        public int acceptedParties, rejectedParties, rejectedPeople;
        public int roomNights, children, pets, mealQuality, amenityQuality, smokingAreaVisits, smokingRoomNights;
        public int soloParties, coupleParties, familyParties, groupParties, longStayParties, friendParties;
        public int rejectedChildren, rejectedGroups, rejectedPets, rejectedCapacity, rejectedPrice, rejectedSmoking, rejectedDates;
        public int breakfastMeals, dinnerMeals, unservedBreakfasts, unservedDinners, amenityRentals, extensionHours, shuttlePassengers, scheduledShuttleStopDays, parkedCars;
        public int dayBathVisitors, dayBathCapacity, privateBathVisits, smokingAreaBuildingId;
        public long breakfastRevenue, dinnerRevenue, amenityRevenue, petRevenue, dayBathRevenue, extensionRevenue, shuttleRevenue, parkingRevenue;
        public long mealFoodCost, amenityCost, cleaningCost, bathCost, transportCost, extensionCost, scheduledShuttleCost;
        public float receptionWork, cookingWork, cleaningWork, serviceWork, diningWork, publicBathWork, robotCleaningWork;
        public int satisfactionDelta;
        public bool kitchenReady, diningReady, shuttleReady, parkingReady, petReady, dayBathReady, smokingAreaReady;
        public string diagnosis;

        /// <summary>
        /// Any schema other than 1, including the default 0, makes the report invalid. An invalid
        /// report gives zero for Revenue and ExtraCost.
        /// </summary>
        public bool Valid => schema == 1;
        public long Revenue => Valid ? breakfastRevenue + dinnerRevenue + amenityRevenue + petRevenue + dayBathRevenue + extensionRevenue + shuttleRevenue + parkingRevenue : 0L;
        /// <summary>
        /// Only cleaning, bath, transport and extension costs are added here. Meal food, amenity
        /// and scheduled shuttle costs are left out of this total.
        /// </summary>
        public long ExtraCost => Valid ? cleaningCost + bathCost + transportCost + extensionCost : 0L;
        public List<string> notes = new List<string>();
        /// <summary>
        /// Guest and booking lists are excluded from serialization, unlike notes, so they exist
        /// only in memory.
        /// </summary>
        [NonSerialized] public List<GuestProfile> overnightGuests = new List<GuestProfile>();
        [NonSerialized] public List<RoomReservation> bookings = new List<RoomReservation>();
    }
}
