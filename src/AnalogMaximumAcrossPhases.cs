/*
 * Publishes the largest of three phase analogs, carrying that phase's own flags. If any phase is
 * old, telemetry-failed or garbage, the previous maximum is republished with BadTime added, or
 * nothing is published if no maximum is held yet. The held maximum and flags are persisted after
 * each computation and restored by Initialize, so a hold survives a restart.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Contoso SCADA Calc ANALOG_MAXIMUM_ACROSS_PHASES (AMPS): Maximum analog across 3 phases.")]
    public class AnalogMaximumAcrossPhases : SCADACalcBase
    {
        /// <summary>
        /// Held maximum; only read once m_hasPreviousMax is true.
        /// </summary>
        private double m_previousMax;
        private MeasurementStateFlags m_previousFlags = MeasurementStateFlags.BadData;
        private bool m_hasPreviousMax;

        public override IReadOnlyList<string> EMSNames => new[] { "AMPS" };

        public override int MinimumArgumentCount => 4;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, new[]
            {
                new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "phaseA", "PHA"),
                new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "phaseB", "PHB"),
                new ArgumentSlot(3, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "phaseC", "PHC"),
                new ArgumentSlot(4, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "max", "MAX")
            });
        }

        public override void Initialize()
        {
            base.Initialize();
            // Only the value key decides whether history is restored; missing flags default to
            // 0.0, meaning no flags.
            if (HasPersistedValue("m_previousMax"))
            {
                m_previousMax = GetPersistedValue("m_previousMax", SCADAHelpers.AnalogNullSentinel);
                m_previousFlags = (MeasurementStateFlags)(uint)GetPersistedValue("m_previousFlags", 0.0);
                m_hasPreviousMax = true;
            }
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            MeasurementKey phaseAKey = InputMeasurementKeys[0];
            MeasurementKey phaseBKey = InputMeasurementKeys[1];
            MeasurementKey phaseCKey = InputMeasurementKeys[2];

            bool phaseAHasValue = HasLatestMeasurement(phaseAKey);
            bool phaseBHasValue = HasLatestMeasurement(phaseBKey);
            bool phaseCHasValue = HasLatestMeasurement(phaseCKey);

            // A phase with no latest measurement gets BadData, which becomes the output flags if
            // that phase wins.
            MeasurementStateFlags flagsA = phaseAHasValue ? GetStateFlags(phaseAKey) : MeasurementStateFlags.BadData;
            MeasurementStateFlags flagsB = phaseBHasValue ? GetStateFlags(phaseBKey) : MeasurementStateFlags.BadData;
            MeasurementStateFlags flagsC = phaseCHasValue ? GetStateFlags(phaseCKey) : MeasurementStateFlags.BadData;

            // If any phase is struct-invalid, hold last previousMax.
            if (IsOld(phaseAKey) || IsTelemetryFailed(phaseAKey) || IsQualityGarbage(phaseAKey)
                || IsOld(phaseBKey) || IsTelemetryFailed(phaseBKey) || IsQualityGarbage(phaseBKey)
                || IsOld(phaseCKey) || IsTelemetryFailed(phaseCKey) || IsQualityGarbage(phaseCKey))
            {
                // With no held maximum nothing is published at all, so the output keeps whatever
                // it last had.
                if (m_hasPreviousMax)
                    PublishResult(m_previousMax, m_previousFlags | MeasurementStateFlags.BadTime);
                return;
            }

            // Values are read straight from the LatestMeasurements indexer rather than through
            // GetValue.
            double phaseA = LatestMeasurements[phaseAKey];
            double phaseB = LatestMeasurements[phaseBKey];
            double phaseC = LatestMeasurements[phaseCKey];

            double maxValue;
            MeasurementStateFlags maxFlags;
            // Ties go to the earlier phase: A beats an equal B or C, and B beats an equal C; for
            // example A = 5, B = 7, C = 7 gives B with flagsB.
            if (phaseA >= phaseB)
            {
                if (phaseA >= phaseC)
                {
                    maxValue = phaseA;
                    maxFlags = flagsA;
                }
                else
                {
                    maxValue = phaseC;
                    maxFlags = flagsC;
                }
            }
            else
            {
                if (phaseB >= phaseC)
                {
                    maxValue = phaseB;
                    maxFlags = flagsB;
                }
                else
                {
                    maxValue = phaseC;
                    maxFlags = flagsC;
                }
            }

            // The winner is stored and persisted before publishing so the invalid-phase branch
            // above can republish it.
            m_previousMax = maxValue;
            m_previousFlags = maxFlags;
            m_hasPreviousMax = true;
            SetPersistedValue("m_previousMax", m_previousMax);
            SetPersistedValue("m_previousFlags", (uint)m_previousFlags);

            PublishResult(maxValue, maxFlags);
        }
    }
}
