/*
 * Compares an analog value with an analog threshold on each processing pass and publishes a status
 * whose S bit is set when the value is at or above the threshold. No state is kept between calls,
 * and the X bit is always false.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Prirero SCADA Calc STATUS_GREATER_THAN_OR_EQUAL (AGED): Produces status point based on analog comparison.")]
    public class StatusGreaterThanOrEqual : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => new[] { "AGED" };

        public override int MinimumArgumentCount => 3;

        public override bool CommutativeVariableInputs => false;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, new[]
            {
                new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "value", "IN"),
                new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "threshold", "GTE"),
                new ArgumentSlot(3, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "result", "OUT")
            });
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            double inValue = GetValue(InputMeasurementKeys[0]);
            double threshold = GetValue(InputMeasurementKeys[1]);
            // Equality counts as true, so a value of 5.0 against a threshold of 5.0 sets S.
            PublishResult(SCADAHelpers.BuildStatus(inValue >= threshold, false));
        }
    }
}
