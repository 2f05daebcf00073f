//******************************************************************************************************
//  CustomIntegrationSum.cs - Prirero SCADA calc VSUM/ISUM
//
//   Integration sum accumulator with reset-trigger semantics and persisted
//   state. Adds each sample value to a running sum and increments count.
//
//******************************************************************************************************
#region [ Using Statements ]

using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

#endregion

namespace SeldeRex;

/// <summary>
/// <b>Overview:</b> Prirero SCADA calculation <c>CUSTOM_INTEGRATION_SUM</c> (<c>VSUM</c> and <c>ISUM</c>)<br /><br />
/// <pre>
/// Description: Integration sum accumulator with reset-trigger semantics.
/// Arguments: sample(in), reset_trigger(in) | count(out), sum(out)
/// Registered alias: ISUM
/// </pre>
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_INTEGRATION_SUM (VSUM,ISUM): Integration sum accumulator with reset-trigger input.")]
public class CustomIntegrationSum : SCADACalcBase
{
    /// <summary>
    /// This name must match the additional-parameter name that the paired average calculation
    /// publishes its trigger under.
    /// </summary>
    internal const string ResetTriggerName = "reset_trigger";

    #region [ Members ]

    /// <summary>
    /// The running totals live across calls and are persisted, so the integration survives a
    /// restart.
    /// </summary>
    private double m_sum;
    private double m_count;
    private MeasurementStateFlags m_sumFlags;

    #endregion

    /// <summary>
    /// Gets the collection of EMS names initially associated with this <see cref="CustomIntegrationSum"/> instance.
    /// </summary>
    public override IReadOnlyList<string> EMSNames => ["VSUM", "ISUM"];

    /// <summary>
    /// Gets the minimum number of calculation arguments associated with this <see cref="CustomIntegrationSum"/> instance.
    /// </summary>
    public override int MinimumArgumentCount => 3;

    /// <summary>
    /// Gets the maximum number of calculation arguments associated with this <see cref="CustomIntegrationSum"/> instance.
    /// </summary>
    public override int MaximumArgumentCount => 3;

    /// <inheritdoc/>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "sample", "SMP"),
            new ArgumentSlot(2, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "count", "CNT"),
            new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "sum", "SUM")
        ]);

    /// <inheritdoc/>
    public override IReadOnlyList<AdditionalParameter> AdditionalParameters =>
    [
        new AdditionalParameter(ResetTriggerName, SlotDirection.Input, SignalType.DIGI, 3)
    ];

    /// <inheritdoc/>
    public override void Initialize()
    {
        base.Initialize();

        // Restore persisted state, if any
        if (HasPersistedValue(nameof(m_sum)))
        {
            m_sum = GetPersistedValue(nameof(m_sum), 0.0);
            m_count = GetPersistedValue(nameof(m_count), 0.0);
            // Flags are stored as a double and cast back through uint, so the round trip keeps
            // every bit as long as the flag set fits in 32 bits.
            m_sumFlags = (MeasurementStateFlags)(uint)GetPersistedValue(nameof(m_sumFlags), 0.0);
        }
    }

    /// <inheritdoc/>
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        MeasurementKey sampleKey = InputMeasurementKeys[0];
        MeasurementKey resetKey = InputMeasurementKeys[1];
        bool resetTriggered = false;
        bool sampleReceived = false;

        foreach (IMeasurement item in measurements)
        {
            // Keys are compared by reference, which relies on the framework handing out one shared
            // MeasurementKey instance per signal.
            if (ReferenceEquals(item.Key, resetKey))
            {
                // Any measurement with a non-zero value triggers a reset
                if (item.AdjustedValue != 0.0)
                    resetTriggered = true;
            }
            else if (ReferenceEquals(item.Key, sampleKey))
            {
                sampleReceived = true;
            }
        }

        // Process reset trigger
        if (resetTriggered)
        {
            // A reset is applied before the sample in the same batch, so that sample becomes the
            // first entry of the new window instead of being discarded.
            m_sum = 0.0;
            m_count = 0.0;
            m_sumFlags = MeasurementStateFlags.Normal;
            PersistState();
            // The zeroed totals are published straight away, even when no sample arrives in this
            // batch.
            PublishResults([m_count, m_sum], MeasurementStateFlags.Normal);
        }

        if (!sampleReceived)
            return;

        // Bad quality or null samples are not integrated and publish the current totals with an error state
        if (IsQualityGarbage(sampleKey) || IsQualitySuspect(sampleKey) || IsAnalogNull(sampleKey))
        {
            // Suspect samples are rejected along with garbage ones. The totals published with the
            // error state are the unchanged previous values.
            PublishResults([m_count, m_sum], MeasurementStateFlags.BadTime);
            return;
        }

        m_sum += GetValue(sampleKey);
        m_count += 1.0;
        // Flags accumulate by OR until the next reset, so one flagged sample marks the sum for the
        // rest of the window.
        m_sumFlags |= GetStateFlags(sampleKey);
        PersistState();

        // count output carries cleared flags; sum output carries the accumulated sample flags
        PublishResults(
        [
            (m_count, null),
            (m_sum, m_sumFlags & ~(MeasurementStateFlags.OverRangeError | MeasurementStateFlags.MeasurementError))
        ]);
    }

    /// <summary>
    /// Persisted after every change so that a restart resumes from the last integrated sample.
    /// </summary>
    private void PersistState()
    {
        SetPersistedValue(nameof(m_sum), m_sum);
        SetPersistedValue(nameof(m_count), m_count);
        SetPersistedValue(nameof(m_sumFlags), (uint)m_sumFlags);
    }
}
