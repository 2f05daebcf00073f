/*
 * Counts how many analog inputs lie strictly above a threshold input and publishes that count with
 * normal flags.
 */
using GSF.TimeSeries;
using GSF.Units.EE;
using System.Collections.Generic;
using System.ComponentModel;

namespace SeldeRex;

[Description("Northbridge SCADA Calc ANALOG_THRESHOLD_COUNTER (TCNT): Counts analog inputs exceeding a threshold.")]
public class AnalogThresholdCounter : SCADACalcBase
{
    public override IReadOnlyList<string> EMSNames => new[] { "TCNT" };

    public override int MinimumArgumentCount => 3;

    public override int MaximumArgumentCount => int.MaxValue;

    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        // The slot before the output is the threshold operand; the slots before it are inputs compared against it.
        var slots = new ArgumentSlot[populatedSlotCount];
        // With 3 populated slots the loop runs once, so slot 1 is a value, slot 2 the threshold
        // and slot 3 the count.
        for (int slot = 1; slot < populatedSlotCount - 1; slot++)
            slots[slot - 1] = new ArgumentSlot(slot, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "value", "VAL");
        slots[populatedSlotCount - 2] = new ArgumentSlot(populatedSlotCount - 1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "threshold", "TOL");
        slots[populatedSlotCount - 1] = new ArgumentSlot(populatedSlotCount, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "count", "CNT");
        return slots;
    }

    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // The input list ends with the threshold, so valueCount keeps it out of the loop and
        // indexes it directly.
        int valueCount = InputMeasurementKeys.Length - 1;
        double threshold = GetValue(InputMeasurementKeys[valueCount]);
        double count = 0;
        for (int i = 0; i < valueCount; i++)
        {
            // The comparison is strictly greater. Values 5, 7, 3 with threshold 5 count only the
            // 7, so 1 is published.
            if (GetValue(InputMeasurementKeys[i]) > threshold)
                count++;
        }
        PublishResult(count, GSF.TimeSeries.MeasurementStateFlags.Normal);
    }
}
