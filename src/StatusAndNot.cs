/*
 * Computes a status output that is set when the first status input's S bit is set and the second's
 * is clear, and does the same with the X bits when the output is three-state. Initialize decides
 * once whether the X bit is computed. Each OnProcessMeasurements call then reads both inputs'
 * latest statuses and publishes a newly built status.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Prirero SCADA Calc STATUS_AND_NOT (ADNT): Input1 AND NOT Input2.")]
    public class StatusAndNot : SCADACalcBase
    {
        /// <summary>
        /// Set once in Initialize from the output key; when false, the published X bit stays false
        /// whatever the inputs hold.
        /// </summary>
        private bool m_isThreeState;

        public override IReadOnlyList<string> EMSNames => new[] { "ADNT" };

        public override int MinimumArgumentCount => 3;

        public override bool CommutativeVariableInputs => false;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, new[]
            {
                new ArgumentSlot(1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "operand", "AND"),
                new ArgumentSlot(2, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "operand", "NOT"),
                new ArgumentSlot(3, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "result", "OUT")
            });
        }

        public override void Initialize()
        {
            base.Initialize();
            m_isThreeState = IsConcatenatedMeasurement(OutputMeasurements[0].Key);
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            ushort statusAnd = GetStatus(InputMeasurementKeys[0]);
            ushort statusNot = GetStatus(InputMeasurementKeys[1]);

            // Example: first S set and second S clear gives S true; if the second also has S set,
            // S is false.
            bool s = SCADAHelpers.HasSBit(statusAnd) && !SCADAHelpers.HasSBit(statusNot);
            bool x = m_isThreeState && SCADAHelpers.HasXBit(statusAnd) && !SCADAHelpers.HasXBit(statusNot);

            PublishResult(SCADAHelpers.BuildStatus(s, x));
        }
    }
}
