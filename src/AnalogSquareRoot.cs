/*
 * Publishes the square root of one analog input. A missing or negative input publishes 0 with the
 * BadTime flag instead of a root.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.TimeSeries.Adapters;
using GSF.Units;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Northbridge SCADA Calc ANALOG_SQUARE_ROOT (SQRT): Analog square root calculation.")]
    public class AnalogSquareRoot : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => new[] { "SQRT" };

        public override int MinimumArgumentCount => 2;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
            Validate(populatedSlotCount, new[] {
                new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "input",  "IN"),
                new ArgumentSlot(2, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "result", "OUT")
            });

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            MeasurementKey inputKey = InputMeasurementKeys[0];
            bool hasInput = HasLatestMeasurement(inputKey);
            // When there is no latest measurement, the 0.0 placeholder never reaches a root,
            // because the branch below routes that case to the bad-quality result.
            double inputValue = hasInput ? LatestMeasurements[inputKey] : 0.0;

            double outputValue;
            MeasurementStateFlags flags;
            // Example: input 9 publishes 3 with Normal flags, while input -4 publishes 0 with
            // BadTime, which avoids the NaN that Math.Sqrt returns for negatives. Zero takes the
            // normal branch and yields 0.
            if (!hasInput || inputValue < 0.0)
            {
                outputValue = 0.0;
                flags = MeasurementStateFlags.BadTime;
            }
            else
            {
                outputValue = System.Math.Sqrt(inputValue);
                flags = MeasurementStateFlags.Normal;
            }

            PublishResult(outputValue, flags);
        }
    }
}
