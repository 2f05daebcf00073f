/*
 * Divides the first analog input by the second and publishes the quotient flagged Normal, or zero
 * flagged BadTime when the divisor is within ±1E-34. The dividend slot is marked Distinguished and
 * inputs are not commutative, since swapping them changes the result.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Contoso SCADA Calc ANALOG_DIVISION (DIV,DIVC): Analog division calculation.")]
    public class AnalogDivision : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => new[] { "DIV", "DIVC" };

        public override int MinimumArgumentCount => 3;

        public override bool CommutativeVariableInputs => false;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, new[]
            {
                new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Distinguished, "dividend", "DVD"),
                new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "divisor", "DVS"),
                new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "quotient", "QOT")
            });
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            // Both values are read with no quality or liveness check here.
            double dividend = GetValue(InputMeasurementKeys[0]);
            double divisor = GetValue(InputMeasurementKeys[1]);
            double result;
            MeasurementStateFlags flags;

            const double EpsilonRange = 1E-34;
            // For example a divisor of 0 or 1E-40 publishes 0 with BadTime, while 10 over 4
            // publishes 2.5 as Normal; a NaN divisor fails both comparisons and reaches the
            // division.
            if (divisor > -EpsilonRange && divisor < EpsilonRange)
            {
                result = 0.0;
                flags = MeasurementStateFlags.BadTime;
            }
            else
            {
                result = dividend / divisor;
                flags = MeasurementStateFlags.Normal;
            }

            PublishResult(result, flags);
        }
    }
}
