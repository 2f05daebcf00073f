/*
 * Reports whether an analog sample has changed by at least a threshold since the previous valid
 * sample, and publishes a status built from that boolean. The last accepted sample and the last
 * status survive restarts. Initialize restores them from persisted values, and PersistState
 * rewrites them after every accepted sample. Bad or null samples never move the baseline. Instead
 * they republish the latched status with bad flags.
 */
using GSF.Units;
using GSF.Units.EE;
using System.Collections.Generic;
using System.ComponentModel;

namespace SeldeRex;

[Description("Northbridge SCADA Calc ANALOG_MOVEMENT_DETECTOR (MVMT): ARG2=1 if |ARG1 - prev(ARG1)| >= ARG3 threshold, else 0.")]
public class AnalogMovementDetector : SCADACalcBase
{
    /// <summary>
    /// Baseline for the next comparison. Every accepted sample replaces it, so movement is measured
    /// from one sample to the next rather than from a fixed reference. For example, steps of 1
    /// against a tolerance of 2 never trigger.
    /// </summary>
    private double m_previous;
    private bool m_hasPrevious;
    private bool m_lastStatus;

    public override IReadOnlyList<string> EMSNames => new[] { "MVMT" };

    public override int MinimumArgumentCount => 4;

    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount, new[]
        {
            new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG,  SlotArityRole.Fixed, "sample",    "SMP"),
            new ArgumentSlot(2, SlotDirection.Output, SignalType.DIGI,  SlotArityRole.Fixed, "movement",  "MVT"),
            new ArgumentSlot(3, SlotDirection.Input,  SignalType.ALOG,  SlotArityRole.Fixed, "threshold", "TOL"),
            new ArgumentSlot(4, SlotDirection.Input,  SignalType.ALOG,  SlotArityRole.Fixed, "previous",  "PRV")
        });

    public override void Initialize()
    {
        base.Initialize();

        // Restore previous value and status across service restarts.
        if (HasPersistedValue("m_previous"))
        {
            m_previous = GetPersistedValue("m_previous", SCADAHelpers.AnalogNullSentinel);
            m_lastStatus = GetPersistedStatus("m_lastStatus", 0) != 0;
            // Only the presence of the persisted baseline marks it valid. The first sample after a
            // restart is therefore compared against it rather than treated as a new baseline.
            m_hasPrevious = true;
        }
    }

    protected override void OnProcessMeasurements(IEnumerable<GSF.TimeSeries.IMeasurement> measurements)
    {
        GSF.TimeSeries.MeasurementKey sampleKey = InputMeasurementKeys[0];
        GSF.TimeSeries.MeasurementKey toleranceKey = InputMeasurementKeys[1];

        // A bad or null sample leaves the baseline untouched. Until one valid sample has been
        // seen, nothing is published at all.
        if (IsQualityGarbage(sampleKey) || IsAnalogNull(sampleKey))
        {
            // Still publish latched value with bad flags so downstream knows quality degraded.
            if (m_hasPrevious)
            {
                PublishResult(SCADAHelpers.BuildStatus(m_lastStatus, false), GSF.TimeSeries.MeasurementStateFlags.BadTime, 0);
            }
            return;
        }

        double sample = GetValue(sampleKey);
        double tolerance = GetValue(toleranceKey);

        // First valid sample establishes baseline; no movement reported.
        if (!m_hasPrevious)
        {
            m_previous = sample;
            m_hasPrevious = true;
            m_lastStatus = false;
            PersistState();
            PublishResult(SCADAHelpers.BuildStatus(false, false), GSF.TimeSeries.MeasurementStateFlags.Normal);
            return;
        }

        // Example: previous 10, sample 12.5 and tolerance 2 give |2.5| >= 2, so moved is true. A
        // difference exactly equal to the tolerance also counts as movement.
        bool moved = System.Math.Abs(sample - m_previous) >= tolerance;
        m_lastStatus = moved;
        m_previous = sample;
        PersistState();
        PublishResult(SCADAHelpers.BuildStatus(moved, false), GSF.TimeSeries.MeasurementStateFlags.Normal);
    }

    private void PersistState()
    {
        SetPersistedValue("m_previous", m_previous);
        SetPersistedStatus("m_lastStatus", (ushort)(m_lastStatus ? 1 : 0));
    }
}
