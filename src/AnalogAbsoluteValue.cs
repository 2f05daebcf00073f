/*
 * Publishes the absolute value of a single analog input as the only output, flagged Normal. The
 * argument layout is one fixed input slot followed by one fixed output slot, and it is handed to
 * Validate together with the populated slot count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Contoso SCADA Calc ANALOG_ABSOLUTE_VALUE (ABS): Analog absolute value calculation.")]
    public class AnalogAbsoluteValue : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => new[] { "ABS" };

        public override int MinimumArgumentCount => 2;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, new[]
            {
                new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "input", "IN"),
                new ArgumentSlot(2, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "result", "OUT")
            });
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            // The first input key is read with no quality or liveness check here; for example an
            // input of −12.5 publishes 12.5.
            double value = Math.Abs(GetValue(InputMeasurementKeys[0]));
            PublishResult(value, MeasurementStateFlags.Normal);
        }
    }
}
