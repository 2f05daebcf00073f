/*
 * Passes one of two analog inputs through to the output according to a digital switch input. The
 * chosen value and its flags are kept in fields and persisted on each publish, and Initialize
 * restores them after a restart. If the switch or the selected analog has garbage quality, the
 * held value is republished with BadTime added, or zero with BadTime if nothing has been held yet.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Contoso SCADA Calc ANALOG_CONDITIONAL_REPLACEMENT (CREP,CRPA): Conditional analog replacement based on status.")]
    public class AnalogConditionalReplacement : SCADACalcBase
    {
        /// <summary>
        /// Last passed-through value; only read once m_hasPrevious is true.
        /// </summary>
        private double m_previousValue;
        private MeasurementStateFlags m_previousFlags = MeasurementStateFlags.BadData;
        private bool m_hasPrevious;

        public override IReadOnlyList<string> EMSNames => new[] { "CREP", "CRPA" };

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
            // Only the value key decides whether history is restored; missing flags default to
            // 0.0, meaning no flags.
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

            // The switch is checked before any analog, because without it the needed input is
            // unknown.
            if (IsQualityGarbage(statusKey))
            {
                PublishHold();
                return;
            }

            // Status 1 selects analog1, status 0 selects analog2.
            bool selectedAnalog1 = SCADAHelpers.HasSBit(GetStatus(statusKey));
            MeasurementKey selectedKey = selectedAnalog1 ? analog1Key : analog2Key;
            bool selectedLive = selectedAnalog1 ? analog1Live : analog2Live;

            // Only the selected analog's quality matters; for example with the switch set, a
            // garbage analog2 does not stop analog1 from being published.
            if (IsQualityGarbage(selectedKey))
            {
                PublishHold();
                return;
            }

            // The output flags OR the selected analog with the switch, and either one being stale
            // adds BadData.
            MeasurementStateFlags selectedFlags = (selectedLive ? GetStateFlags(selectedKey) : MeasurementStateFlags.BadData)
                                                | (statusLive ? GetStateFlags(statusKey) : MeasurementStateFlags.BadData);
            double selectedValue = GetValue(selectedKey);

            // The hold is updated before publishing so a later bad switch or input republishes
            // exactly this value.
            m_previousValue = selectedValue;
            m_previousFlags = selectedFlags;
            m_hasPrevious = true;
            SetPersistedValue("m_previousValue", m_previousValue);
            SetPersistedValue("m_previousFlags", (uint)m_previousFlags);

            PublishResult(selectedValue, selectedFlags);
        }

        /// <summary>
        /// Republishes the held value with BadTime added, or zero with BadTime before any history
        /// exists.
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
