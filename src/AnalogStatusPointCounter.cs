/*
 * Counts how many digital inputs have their S bit set and publishes the count as an analog value
 * with normal flags.
 */
using GSF.TimeSeries;
using GSF.Units;
using GSF.Units.EE;
using System.Collections.Generic;
using System.ComponentModel;

namespace SeldeRex;

[Description("Northbridge SCADA Calc ANALOG_STATUS_POINT_COUNTER (SCNT): Counts status points that are set TRUE.")]
public class AnalogStatusPointCounter : SCADACalcBase
{
    public override IReadOnlyList<string> EMSNames => new[] { "SCNT" };

    public override int MinimumArgumentCount => 2;

    public override int MaximumArgumentCount => int.MaxValue;

    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        int inputCount = populatedSlotCount - 1;
        var slots = new ArgumentSlot[populatedSlotCount];
        // Every input entry shares CIM slot 1 and the output uses CIM slot 2, whatever the input
        // count. For example, 3 populated slots give two status inputs and one count.
        for (int i = 0; i < inputCount; i++)
            slots[i] = new ArgumentSlot(1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Repeatable, "status", "STS");
        slots[populatedSlotCount - 1] = new ArgumentSlot(2, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "count", "CNT");
        return slots;
    }

    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        double count = 0;
        foreach (MeasurementKey inputKey in InputMeasurementKeys)
        {
            // Example: three inputs of which two carry the S bit publish 2. Inputs are not checked
            // for quality or null here.
            if (SCADAHelpers.HasSBit(GetStatus(inputKey)))
                count++;
        }
        PublishResult(count, GSF.TimeSeries.MeasurementStateFlags.Normal);
    }
}
