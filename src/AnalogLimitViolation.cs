/*
 * Sets a digital output when any analog input has no latest measurement or carries a
 * MeasurementError or OverRangeError flag. The output is the first slot and every later slot is a
 * repeatable input. If every input is stale, zero is published flagged BadData instead of a
 * status.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Contoso SCADA Calc ANALOG_LIMIT_VIOLATION (ADC): ARG1 = 1 (open) if ANY of ARG2..ARGN is in limit violation.")]
    public class AnalogLimitViolation : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => new[] { "ADC" };

        public override int MinimumArgumentCount => 2;

        public override int MaximumArgumentCount => int.MaxValue;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            // Slot positions match argument numbers: slot 1 is the output and slots 2 to N are
            // inputs; for example 4 slots give one output and inputs 2, 3 and 4.
            var slots = new ArgumentSlot[populatedSlotCount];
            slots[0] = new ArgumentSlot(1, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "violation", "VIO");
            for (int i = 2; i <= populatedSlotCount; i++)
                slots[i - 1] = new ArgumentSlot(i, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "input", "IN");
            return slots;
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            int staleCount = 0;
            bool anyFlagged = false;

            foreach (MeasurementKey key in InputMeasurementKeys)
            {
                // A stale input counts as a violation and also towards the all-stale test below.
                if (!HasLatestMeasurement(key))
                {
                    staleCount++;
                    anyFlagged = true;
                    continue;
                }

                MeasurementStateFlags flags = GetStateFlags(key);
                if ((flags & (MeasurementStateFlags.MeasurementError | MeasurementStateFlags.OverRangeError)) != 0)
                {
                    anyFlagged = true;
                    // Stopping early can leave staleCount short, which does no harm: the input
                    // that stopped the loop was live, so the all-stale test cannot hold anyway.
                    break;
                }
            }

            // When no input has a latest measurement, the output reports no data rather than a
            // violation; with no input keys at all, 0 equals the length and this branch is taken
            // too.
            if (staleCount == InputMeasurementKeys.Length)
            {
                PublishResult(0.0, MeasurementStateFlags.BadData);
                return;
            }

            // The status value is built from anyFlagged, so the output carries the violation state
            // while its own flags stay Normal.
            PublishResult(SCADAHelpers.BuildStatus(anyFlagged, false), MeasurementStateFlags.Normal);
        }
    }
}
