/*
 * ORs any number of status inputs into one status output. The S bits are ORed, and for a
 * three-state output the X bits are ORed too. The layout makes every populated slot except the
 * last a repeatable input and the last the output, and processing walks all input keys on each
 * pass.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Prirero SCADA Calc STATUS_OR (MOR): Logical OR of status inputs.")]
    public class StatusOr : SCADACalcBase
    {
        private bool m_isThreeState;

        public override IReadOnlyList<string> EMSNames => new[] { "MOR" };

        public override int MinimumArgumentCount => 2;

        public override int MaximumArgumentCount => int.MaxValue;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            // The output always takes the final slot; with 4 populated slots, slots 0 to 2 are
            // inputs and slot 3 is the output.
            int inputCount = populatedSlotCount - 1;
            var slots = new ArgumentSlot[populatedSlotCount];

            for (int i = 0; i < inputCount; i++)
            {
                slots[i] = new ArgumentSlot(1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Repeatable, "operand", "OR");
            }

            slots[populatedSlotCount - 1] = new ArgumentSlot(2, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "result", "OUT");
            return slots;
        }

        public override void Initialize()
        {
            base.Initialize();
            m_isThreeState = IsConcatenatedMeasurement(OutputMeasurements[0].Key);
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            bool s = false;
            bool x = false;

            // Every input is read even after S is found, because a later input may still need to
            // set X.
            foreach (var key in InputMeasurementKeys)
            {
                ushort status = GetStatus(key);
                if (SCADAHelpers.HasSBit(status))
                {
                    s = true;
                }

                if (m_isThreeState && SCADAHelpers.HasXBit(status))
                {
                    x = true;
                }
            }

            PublishResult(SCADAHelpers.BuildStatus(s, x));
        }
    }
}
