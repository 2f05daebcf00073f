/*
 * Inverts a single status input: the published S bit is the negation of the input's S bit. When
 * the output is three-state, the X bit is negated the same way. Initialize fixes the three-state
 * choice from the output key before any processing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Prirero SCADA Calc STATUS_NOT (NOT): Logical NOT of a status input.")]
    public class StatusNot : SCADACalcBase
    {
        private bool m_isThreeState;

        public override IReadOnlyList<string> EMSNames => new[] { "NOT" };

        public override int MinimumArgumentCount => 2;

        public override bool CommutativeVariableInputs => false;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, new[]
            {
                new ArgumentSlot(1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "operand", "NOT"),
                new ArgumentSlot(2, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "result", "OUT")
            });
        }

        public override void Initialize()
        {
            base.Initialize();
            m_isThreeState = IsConcatenatedMeasurement(OutputMeasurements[0].Key);
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            ushort status = GetStatus(InputMeasurementKeys[0]);
            bool s = !SCADAHelpers.HasSBit(status);
            // For an output that is not three-state, X stays false rather than being inverted, so
            // an input with X clear does not produce X set.
            bool x = m_isThreeState && !SCADAHelpers.HasXBit(status);
            PublishResult(SCADAHelpers.BuildStatus(s, x));
        }
    }
}
