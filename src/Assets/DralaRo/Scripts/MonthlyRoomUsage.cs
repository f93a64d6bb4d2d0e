/*
 * Serializable records for one month of room use: totals per room kind, and each reservation with
 * the rooms it holds. MonthlyRoomUsage gets its totals by summing the per-kind rows. Its Valid
 * check accepts only schema values 1 to 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.EventSystems;

namespace DralaRo {
    [Serializable] public sealed class RoomKindUsage {
        public BuildingKind kind;
        /// <summary>
        /// Counts for one room kind in the month. lodgingRevenue is kept as a long so that the
        /// totals below stay long.
        /// </summary>
        public int installedRooms, openRooms, installedCapacity, capacity, personNights, roomNights;
        public long lodgingRevenue;
        public float rateMultiplier;
        public float cleaningWeight;
    }
    [Serializable] public sealed class ReservedRoom {
        public int buildingId, roomIndex, capacity, people;
        public BuildingKind kind;
        public bool smoking;
        public long lodgingRevenue;
    }
    [Serializable] public sealed class RoomReservation {
        public int bookingId, arrivalDay, nights, people, children, pets;
        public PartyTarget party;
        public GuestPurpose purpose;
        public int preferenceVersion;
        public TravelPartyKind partyKind;
        public TravelInterest groupInterest;
        public bool smokingRequired;
        public bool requestBreakfast, requestDinner;
        public int mealServiceVersion;
        /// <summary>
        /// Unlike rooms, mealDays has no initializer, so it stays null until it is assigned.
        /// </summary>
        public List<ReservedMealDay> mealDays;
        public int extensionHours;
        public int transportBuildingId;
        public int transportRouteNodes;
        public int parkedCars;
        public bool byBus;
        public UnityEngine.Vector3Int arrivalNode;
        /// <summary>
        /// Starts as an empty list, so code can add rooms to a new reservation without a null
        /// check.
        /// </summary>
        public List<ReservedRoom> rooms = new();
    }
    [Serializable] public sealed class MonthlyRoomUsage {
        public int schema, days;
        public List<RoomKindUsage> kinds = new();
        public List<RoomReservation> reservations = new();
        /// <summary>
        /// A new instance has schema 0, so it is not Valid until its schema is set to 1, 2 or 3.
        /// </summary>
        public bool Valid => schema == 1 || schema == 2 || schema == 3;
        /// <summary>
        /// Each total goes through kinds again every time it is read. An empty list gives 0. LINQ
        /// Sum throws OverflowException rather than wrapping.
        /// </summary>
        public int InstalledRooms => kinds.Sum(k => k.installedRooms);
        public int OpenRooms => kinds.Sum(k => k.openRooms);
        public int InstalledCapacity => kinds.Sum(k => k.installedCapacity);
        public long LodgingRevenue => kinds.Sum(k => k.lodgingRevenue);
    }
}
