/*
 * Multiplies all non-null analog inputs together and publishes the product as a normal-quality
 * analog. The last argument slot is the output, and every earlier slot is a repeatable factor.
 */
using GSF.TimeSeries.Adapters;
using GSF.Units;
using GSF.Units.EE;
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;

namespace SeldeRex;

[Description("Northbridge SCADA Calc ANALOG_MULTIPLICATION (CMLC,MULC,MULT,MULX): Analog multiplication calculation.")]
public class AnalogMultiplication : SCADACalcBase
{
    public override IReadOnlyList<string> EMSNames => new[] { "CMLC", "MULC", "MULT", "MULX" };

    public override int MinimumArgumentCount => 2;

    public override int MaximumArgumentCount => int.MaxValue;

    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        ArgumentSlot[] slots = new ArgumentSlot[populatedSlotCount];
        for (int slot = 1; slot < populatedSlotCount; slot++)
            slots[slot - 1] = new ArgumentSlot(slot, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "factor", "MUL");
        slots[populatedSlotCount - 1] = new ArgumentSlot(populatedSlotCount, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "product", "PRD");
        return slots;
    }

    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // Starting at 1 lets null inputs drop out of the product. Inputs 2, null, 3 give 6, and
        // all-null inputs publish 1.
        double product = 1;
        foreach (MeasurementKey inputKey in InputMeasurementKeys)
        {
            if (IsAnalogNull(inputKey))
                continue;

            // Reads LatestMeasurements directly, so the null check is the only filter on inputs
            // here and quality flags are not consulted.
            product *= LatestMeasurements[inputKey];
        }

        PublishResult(product, GSF.TimeSeries.MeasurementStateFlags.Normal);
    }
}
