/*
 * Computes (first OR second) AND third over status inputs, once on the S bits and, when the output
 * is three-state, again on the X bits, then publishes the combined status. The three-state choice
 * is made once in Initialize from the output key. Inputs are read in slot order, so swapping the
 * third input with either of the first two changes the result.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Prirero SCADA Calc STATUS_OR_AND (ORAD): (Input1 OR Input2) AND Input3.")]
    public class StatusOrAnd : SCADACalcBase
    {
        private bool m_isThreeState;

        public override IReadOnlyList<string> EMSNames => new[] { "ORAD" };

        public override int MinimumArgumentCount => 4;

        public override bool CommutativeVariableInputs => false;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, new[]
            {
                new ArgumentSlot(1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "operand", "OR"),
                new ArgumentSlot(2, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "operand", "OR"),
                new ArgumentSlot(3, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "operand", "AND"),
                new ArgumentSlot(4, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "result", "OUT")
            });
        }

        public override void Initialize()
        {
            base.Initialize();
            m_isThreeState = IsConcatenatedMeasurement(OutputMeasurements[0].Key);
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            ushort stat1 = GetStatus(InputMeasurementKeys[0]);
            ushort stat2 = GetStatus(InputMeasurementKeys[1]);
            ushort stat3 = GetStatus(InputMeasurementKeys[2]);

            // Example: S set on inputs 2 and 3 only gives true; S set on inputs 1 and 2 but not 3
            // gives false.
            bool s = (SCADAHelpers.HasSBit(stat1) || SCADAHelpers.HasSBit(stat2)) && SCADAHelpers.HasSBit(stat3);
            bool x = m_isThreeState && (SCADAHelpers.HasXBit(stat1) || SCADAHelpers.HasXBit(stat2)) && SCADAHelpers.HasXBit(stat3);

            PublishResult(SCADAHelpers.BuildStatus(s, x));
        }
    }
}
