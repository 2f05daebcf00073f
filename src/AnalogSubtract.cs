/*
 * Subtracts every later analog input from the first and publishes the difference with normal
 * flags, under six calculation names.
 */
using GSF.Units;
using GSF.Units.EE;
using System.Collections.Generic;
using System.ComponentModel;

namespace SeldeRex;

[Description("Northbridge SCADA Calc ANALOG_SUBTRACT (SUB,SUBAC,SUBC,CSBC,CSBA,CSUB): Analog subtract calculation.")]
public class AnalogSubtract : SCADACalcBase
{
    public override IReadOnlyList<string> EMSNames => new[] { "SUB", "SUBAC", "SUBC", "CSBC", "CSBA", "CSUB" };

    public override int MinimumArgumentCount => 3;

    public override int MaximumArgumentCount => int.MaxValue;

    /// <summary>
    /// Input order matters for this calculation, so the inputs after the minuend are declared
    /// non-commutative.
    /// </summary>
    public override bool CommutativeVariableInputs => false;

    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        ArgumentSlot[] slots = new ArgumentSlot[populatedSlotCount];
        slots[0] = new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Distinguished, "minuend", "MIN");
        // CIM slots run in order: slot 1 is the minuend, slots 2 through n-1 are subtrahends and
        // slot n is the output. For example, 4 slots give two subtrahends.
        for (int slot = 2; slot < populatedSlotCount; slot++)
            slots[slot - 1] = new ArgumentSlot(slot, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "subtrahend", "SUB");
        slots[populatedSlotCount - 1] = new ArgumentSlot(populatedSlotCount, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "difference", "DIF");
        return slots;
    }

    protected override void OnProcessMeasurements(IEnumerable<GSF.TimeSeries.IMeasurement> measurements)
    {
        double difference = GetValue(InputMeasurementKeys[0]);
        // Example: inputs 10, 3, 2 publish 10 - 3 - 2 = 5.
        for (int i = 1; i < InputMeasurementKeys.Length; i++)
            difference -= GetValue(InputMeasurementKeys[i]);
        PublishResult(difference, GSF.TimeSeries.MeasurementStateFlags.Normal);
    }
}
