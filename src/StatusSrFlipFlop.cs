/*
 * Keeps a set-reset latch driven by two status inputs and publishes it as a status with the X bit
 * false. Initialize restores the latch from persisted storage when a value is present. Each
 * processing pass updates the latch and writes it back only when it changes, so a restart resumes
 * the last latched state.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Prirero SCADA Calc STATUS_SR_FLIP_FLOP (VPFF): Set-Reset latch. ARG1 sets, ARG2 resets, latch otherwise.")]
    public class StatusSrFlipFlop : SCADACalcBase
    {
        private bool m_latched;

        public override IReadOnlyList<string> EMSNames => new[] { "VPFF" };

        public override int MinimumArgumentCount => 3;

        public override bool CommutativeVariableInputs => false;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, new[]
            {
                new ArgumentSlot(1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "set", "SET"),
                new ArgumentSlot(2, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "reset", "RST"),
                new ArgumentSlot(3, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "result", "OUT")
            });
        }

        public override void Initialize()
        {
            base.Initialize();

            if (HasPersistedValue(nameof(m_latched)))
            {
                m_latched = GetPersistedStatus(nameof(m_latched), 0) != 0;
            }
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            var keySet = InputMeasurementKeys[0];
            var keyReset = InputMeasurementKeys[1];

            // An input counts as asserted only when its quality is not garbage and its value is
            // nonzero, so a set or reset input with garbage quality is treated as inactive.
            bool set = !IsQualityGarbage(keySet) && GetValue(keySet) != 0.0D;
            bool reset = !IsQualityGarbage(keyReset) && GetValue(keyReset) != 0.0D;

            bool old = m_latched;

            // Reset is tested first, so with both inputs asserted the latch ends false; with
            // neither asserted it keeps its value.
            if (reset)
            {
                m_latched = false;
            }
            else if (set)
            {
                m_latched = true;
            }

            if (m_latched != old)
            {
                SetPersistedStatus(nameof(m_latched), (ushort)(m_latched ? 1 : 0));
            }

            PublishResult(SCADAHelpers.BuildStatus(m_latched, false));
        }
    }
}
