/*
 * Compares an analog value with a threshold using a deadband. The status output turns on at the
 * threshold and turns off only after the value drops below threshold minus deadband. The result
 * lives in m_outputState, which Initialize restores from persisted storage when a value exists.
 * Each processing pass updates the state, persists it only when it changes, and then publishes it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Prirero SCADA Calc CSTATUS_GREATER_THAN_OR_EQUAL_DB (AGEA,AGEC): Analog compare with deadband producing status output.")]
    public class StatusGreaterThanOrEqualDb : SCADACalcBase
    {
        /// <summary>
        /// Current output state; false at start unless Initialize finds a persisted value.
        /// </summary>
        private bool m_outputState;

        public override IReadOnlyList<string> EMSNames => new[] { "AGEA", "AGEC" };

        public override int MinimumArgumentCount => 4;

        public override bool CommutativeVariableInputs => false;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, new[]
            {
                new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "value", "IN"),
                new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "threshold", "GTE"),
                new ArgumentSlot(3, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "deadband", "DB"),
                new ArgumentSlot(4, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "result", "OUT")
            });
        }

        public override void Initialize()
        {
            base.Initialize();

            if (HasPersistedValue(nameof(m_outputState)))
            {
                m_outputState = GetPersistedStatus(nameof(m_outputState), 0) != 0;
            }
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            double inValue = GetValue(InputMeasurementKeys[0]);
            double threshold = GetValue(InputMeasurementKeys[1]);
            double deadband = GetValue(InputMeasurementKeys[2]);

            bool old = m_outputState;

            // Example with threshold 100 and deadband 5: 100 turns the output on, 97 keeps the
            // previous state, and 94.9 turns it off. Values inside the band leave the state
            // unchanged.
            if (inValue >= threshold)
            {
                m_outputState = true;
            }
            else if (inValue < threshold - deadband)
            {
                m_outputState = false;
            }

            if (m_outputState != old)
            {
                SetPersistedStatus(nameof(m_outputState), (ushort)(m_outputState ? 1 : 0));
            }

            PublishResult(SCADAHelpers.BuildStatus(m_outputState, false));
        }
    }
}
