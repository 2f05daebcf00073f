/*
 * Publishes how much an analog sample has changed since the previous accepted sample. The previous
 * value and flags are held in fields, persisted after each update and restored by Initialize. On a
 * cold start the second input seeds the previous value if usable; otherwise the first sample
 * becomes the baseline and zero is published flagged BadTime. Garbage, suspect or null samples
 * publish zero with BadTime and leave the baseline untouched.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Contoso SCADA Calc ANALOG_DIFFERENCE_AND_HOLD (SCDF): ARG3 = ARG1 - prev(ARG1); retained-state diff.")]
    public class AnalogDifferenceAndHold : SCADACalcBase
    {
        /// <summary>
        /// Baseline for the next difference; only valid once m_hasPrevious is true.
        /// </summary>
        private double m_previous;
        private bool m_hasPrevious;
        private MeasurementStateFlags m_previousFlags;

        public override IReadOnlyList<string> EMSNames => new[] { "SCDF" };

        public override int MinimumArgumentCount => 3;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, new[]
            {
                new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "sample", "SMP"),
                new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "previous", "PRV"),
                new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "difference", "DIF")
            });
        }

        public override void Initialize()
        {
            base.Initialize();
            if (HasPersistedValue("m_previous"))
            {
                m_previous = GetPersistedValue("m_previous", SCADAHelpers.AnalogNullSentinel);
                m_previousFlags = (MeasurementStateFlags)(uint)GetPersistedValue("m_previousFlags", 0.0);
                m_hasPrevious = true;
            }
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            MeasurementKey sampleKey = InputMeasurementKeys[0];
            MeasurementKey previousKey = InputMeasurementKeys[1];

            // Rejected samples return before the baseline moves, so the next good sample is
            // compared with the last good one.
            if (IsQualityGarbage(sampleKey) || IsQualitySuspect(sampleKey) || IsAnalogNull(sampleKey))
            {
                PublishResult(0.0, MeasurementStateFlags.BadTime);
                return;
            }

            double sample = GetValue(sampleKey);
            MeasurementStateFlags sampleFlags = GetStateFlags(sampleKey);

            // The second input is only consulted while there is no history; once a baseline is
            // restored or set it is ignored.
            if (!m_hasPrevious)
            {
                // The seed must be live, not garbage and not null; a suspect seed is still
                // accepted.
                if (HasLatestMeasurement(previousKey)
                    && !IsQualityGarbage(previousKey)
                    && !IsAnalogNull(previousKey))
                {
                    // The seeded baseline is not persisted here; PersistPrevious below stores the
                    // sample that replaces it.
                    m_previous = GetValue(previousKey);
                    m_previousFlags = GetStateFlags(previousKey);
                    m_hasPrevious = true;
                }
                else
                {
                    // Cold start with no previous input: capture sample as the new baseline
                    // and publish zero diff.
                    m_previous = sample;
                    m_previousFlags = sampleFlags;
                    m_hasPrevious = true;
                    PersistPrevious();
                    PublishResult(0.0, MeasurementStateFlags.BadTime);
                    return;
                }
            }

            // For example a previous value of 100 and a sample of 104.5 give 4.5, flagged with the
            // OR of the sample's and the baseline's flags.
            double difference = sample - m_previous;
            MeasurementStateFlags combined = sampleFlags | m_previousFlags;

            // The baseline advances to this sample before publishing, so each difference is taken
            // against the immediately preceding accepted sample.
            m_previous = sample;
            m_previousFlags = sampleFlags;
            PersistPrevious();

            PublishResult(difference, combined);
        }

        /// <summary>
        /// The flags are saved as a uint-cast number that Initialize casts back.
        /// </summary>
        private void PersistPrevious()
        {
            SetPersistedValue("m_previous", m_previous);
            SetPersistedValue("m_previousFlags", (uint)m_previousFlags);
        }
    }
}
