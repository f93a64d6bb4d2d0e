/*
 * Serializable records for a month's special-facility report, with food and fuel reserves held as
 * unit counts plus values.
 */
using System;

namespace DralaRo {
    /// <summary>
    /// Copy duplicates all four fields into a new reserve, Same compares all four and is false for
    /// null, and Value sums only the two value fields.
    /// </summary>
    [Serializable]
    public sealed class SupplyReserve {
        public long foodUnits, foodValue, fuelUnits, fuelValue;
        public long Value => foodValue + fuelValue;
        public SupplyReserve Copy() => new SupplyReserve { foodUnits=foodUnits,
            foodValue=foodValue, fuelUnits=fuelUnits, fuelValue=fuelValue };
        public bool Same(SupplyReserve other) => other != null && foodUnits == other.foodUnits &&
            foodValue == other.foodValue && fuelUnits == other.fuelUnits &&
            fuelValue == other.fuelValue;
    }

    /// <summary>
    /// InventoryDelta is the closing reserve value minus the opening one, counting a missing
    /// reserve as 0; Valid checks only the schema number.
    /// </summary>
    [Serializable]
    public sealed class SpecialFacilityReport {
        public int schema, month, centerId, warehouseId;
        public int demandBeforeDirect, directDemandLost, directParties;
        public int robotBases;
        public long directLodging, bookingBefore, bookingSaved;
        public long robotCost;
        public float robotWork;
        public SupplyReserve opening, closing;
        public long foodPurchase, fuelPurchase, foodBoughtUnits, fuelBoughtUnits;
        public long foodUsed, fuelUsed, foodUsedUnits, fuelUsedUnits;
        public long foodSavings, fuelSavings, returnedStock, stockLoss;
        public long InventoryDelta => (closing?.Value ?? 0) - (opening?.Value ?? 0);
        public bool Valid => schema == 1;
    }
}
