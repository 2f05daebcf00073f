/*
 * Raises the first analog input to the power of the second with Math.Pow and publishes the result
 * flagged Normal. The base slot is marked Distinguished and inputs are not commutative, because
 * swapping base and exponent changes the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Contoso SCADA Calc ANALOG_EXPONENTIATION (EXP): Analog exponentiation calculation.")]
    public class AnalogExponentiation : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => new[] { "EXP" };

        public override int MinimumArgumentCount => 3;

        public override bool CommutativeVariableInputs => false;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, new[]
            {
                new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Distinguished, "base", "BAS"),
                new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "exponent", "EXP"),
                new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "result", "OUT")
            });
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            // For example 2 and 3 give 8; no range check is made, so a NaN or infinity from
            // Math.Pow, such as (−8)^0.5 giving NaN, is published as Normal.
            double value = Math.Pow(GetValue(InputMeasurementKeys[0]), GetValue(InputMeasurementKeys[1]));
            PublishResult(value, MeasurementStateFlags.Normal);
        }
    }
}
