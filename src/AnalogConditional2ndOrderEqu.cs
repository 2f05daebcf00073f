/*
 * Computes analog2 × analog1² while a digital switch input has its S bit set, and publishes zero
 * while it is clear. The last published value and flags are held in fields, persisted on each
 * update and restored by Initialize, so a hold survives a restart. When the switch has garbage
 * quality, or the switch is set and either analog has garbage quality, the held value is
 * republished with BadTime added, or zero with BadTime if nothing has been held yet. Inputs are
 * not commutative because each slot has a fixed role.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Contoso SCADA Calc ANALOG_CONDITIONAL_2ND_ORDER_EQU (CCLC): Conditional 2nd order equation.")]
    public class AnalogConditional2ndOrderEqu : SCADACalcBase
    {
        /// <summary>
        /// Last published result; only read once m_hasPrevious is true.
        /// </summary>
        private double m_previousValue;
        private MeasurementStateFlags m_previousFlags = MeasurementStateFlags.BadData;
        /// <summary>
        /// Set once a value is restored or computed, so PublishHold can tell a held zero apart from
        /// no history at all.
        /// </summary>
        private bool m_hasPrevious;

        public override IReadOnlyList<string> EMSNames => new[] { "CCLC" };

        public override int MinimumArgumentCount => 4;

        public override bool CommutativeVariableInputs => false;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, new[]
            {
                new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "analog1", "A1"),
                new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "analog2", "A2"),
                new ArgumentSlot(3, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "switch", "SW"),
                new ArgumentSlot(4, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "result", "OUT")
            });
        }

        public override void Initialize()
        {
            base.Initialize();
            // Only the value key decides whether history is restored; flags are stored as a
            // number, so they default to 0.0 (no flags) if missing and are cast back through uint.
            if (HasPersistedValue("m_previousValue"))
            {
                m_previousValue = GetPersistedValue("m_previousValue", SCADAHelpers.AnalogNullSentinel);
                m_previousFlags = (MeasurementStateFlags)(uint)GetPersistedValue("m_previousFlags", 0.0);
                m_hasPrevious = true;
            }
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            MeasurementKey analog1Key = InputMeasurementKeys[0];
            MeasurementKey analog2Key = InputMeasurementKeys[1];
            MeasurementKey statusKey = InputMeasurementKeys[2];

            bool analog1Live = HasLatestMeasurement(analog1Key);
            bool analog2Live = HasLatestMeasurement(analog2Key);
            bool statusLive = HasLatestMeasurement(statusKey);

            // The switch is checked first because it decides which inputs matter; a bad switch
            // holds the last output rather than picking a branch.
            if (IsQualityGarbage(statusKey))
            {
                PublishHold();
                return;
            }

            if (SCADAHelpers.HasSBit(GetStatus(statusKey)))
            {
                // Analog quality is only checked on the set branch, since the clear branch never
                // reads the analogs.
                if (IsQualityGarbage(analog1Key) || IsQualityGarbage(analog2Key))
                {
                    PublishHold();
                    return;
                }

                double analog1 = GetValue(analog1Key);
                double analog2 = GetValue(analog2Key);
                // The result carries the OR of all three inputs' flags, and a stale input
                // contributes BadData.
                var combinedFlags = (analog1Live ? GetStateFlags(analog1Key) : MeasurementStateFlags.BadData)
                                  | (analog2Live ? GetStateFlags(analog2Key) : MeasurementStateFlags.BadData)
                                  | (statusLive ? GetStateFlags(statusKey) : MeasurementStateFlags.BadData);
                // For example analog1 = 3 and analog2 = 2 give 2 × 3 × 3 = 18.
                double calc = analog2 * analog1 * analog1;
                UpdateHold(calc, combinedFlags);
                // UpdateHold has just stored calc in m_previousValue, so this publishes the new
                // result.
                PublishResult(m_previousValue, combinedFlags);
            }
            else
            {
                // With the switch clear the zero output carries only the switch's flags, since
                // neither analog was used.
                MeasurementStateFlags flags = statusLive ? GetStateFlags(statusKey) : MeasurementStateFlags.BadData;
                UpdateHold(0.0, flags);
                PublishResult(0.0, flags);
            }
        }

        /// <summary>
        /// Keeps the fields and the persisted store in step; the flags are saved as a uint-cast
        /// number that Initialize casts back.
        /// </summary>
        private void UpdateHold(double value, MeasurementStateFlags flags)
        {
            m_previousValue = value;
            m_previousFlags = flags;
            m_hasPrevious = true;
            SetPersistedValue("m_previousValue", m_previousValue);
            SetPersistedValue("m_previousFlags", (uint)m_previousFlags);
        }

        /// <summary>
        /// Republishes the held value with BadTime added so consumers see it is not fresh, or zero
        /// with BadTime before any history exists.
        /// </summary>
        private void PublishHold()
        {
            if (m_hasPrevious)
                PublishResult(m_previousValue, m_previousFlags | MeasurementStateFlags.BadTime);
            else
                PublishResult(0.0, MeasurementStateFlags.BadTime);
        }
    }
}
