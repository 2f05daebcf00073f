//******************************************************************************************************
//  CustomIntegrationAvg.cs - Prirero SCADA calc VAVG
//
//   Integration average with a configurable minimum sample gate and a
//   reset-trigger output that re-arms the adjacent VSUM/ISUM pair.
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
/// <b>Overview:</b> Prirero SCADA calculation <c>CUSTOM_INTEGRATION_AVG</c> (<c>VAVG</c>)<br /><br />
/// <pre>
/// Description: Integration average with reset-trigger output.
/// Arguments: sum(in), count(in), minimum_samples(in) | average(out), reset_trigger(out)
/// </pre>
/// <b>Algorithm:</b>
/// <pre>
/// if count &lt; 1e-34 and &gt; -1e-34 OR count &lt; (int)minimum_samples: average = 0.0, reset_trigger = 0.0
/// else: average = sum / count, reset_trigger = set
/// </pre>
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_INTEGRATION_AVG (VAVG): Integration average with minimum-samples gate and reset-trigger output to zero paired sum/count.")]
public class CustomIntegrationAvg : SCADACalcBase
{
    /// <summary>
    /// Gets the collection of EMS names initially associated with this <see cref="CustomIntegrationAvg"/> instance.
    /// </summary>
    public override IReadOnlyList<string> EMSNames => ["VAVG"];

    /// <summary>
    /// Gets the minimum number of calculation arguments associated with this <see cref="CustomIntegrationAvg"/> instance.
    /// </summary>
    public override int MinimumArgumentCount => 4;

    /// <summary>
    /// Gets the maximum number of calculation arguments associated with this <see cref="CustomIntegrationAvg"/> instance.
    /// </summary>
    public override int MaximumArgumentCount => 4;

    /// <inheritdoc/>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "sum", "SUM"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "count", "CNT"),
            new ArgumentSlot(3, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "minimum_samples", "MIN"),
            new ArgumentSlot(4, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "average", "AVG")
        ]);

    /// <inheritdoc/>
    public override IReadOnlyList<AdditionalParameter> AdditionalParameters =>
    [
        new AdditionalParameter("reset_trigger", SlotDirection.Output, SignalType.DIGI, 1)
    ];

    /// <inheritdoc/>
    public override void Initialize()
    {
        // Runs on a fixed schedule rather than per arriving measurement, so the average is
        // recomputed every 60,000 ms whether or not new sums or counts came in.
        EvaluationMode = EvaluationMode.Scheduled;
        ScheduleInterval = 60_000;
        base.Initialize();
    }

    /// <inheritdoc/>
    protected override void OnProcessScheduledEvent()
    {
        MeasurementKey sumKey = InputMeasurementKeys[0];
        MeasurementKey countKey = InputMeasurementKeys[1];

        // Presence is captured before any value is read so that a missing sum or count can be
        // flagged as bad data in the result flags further down.
        bool sumHasMeasurement = HasLatestMeasurement(sumKey);
        bool countHasMeasurement = HasLatestMeasurement(countKey);

        // Garbage quality on either operand publishes zeros for both the average and the reset
        // trigger, so the paired sum and count are not re-armed from an unusable reading.
        if (IsQualityGarbage(sumKey) || IsQualityGarbage(countKey))
        {
            PublishResults(new[] { 0.0, 0.0 }, MeasurementStateFlags.BadTime);
            return;
        }

        double sum = GetValue(sumKey);
        double count = GetValue(countKey);
        // The minimum is truncated toward zero, so a configured 2.9 gates at 2 samples.
        int minimumSamples = (int)GetValue(InputMeasurementKeys[2]);

        // The near-zero band keeps the division below from producing infinity or NaN. Counts under
        // the minimum also publish zeros and leave the trigger clear, so accumulation goes on
        // until enough samples exist.
        if ((count > -1e-34 && count < 1e-34) || count < minimumSamples)
        {
            PublishResults(new[] { 0.0, 0.0 }, MeasurementStateFlags.BadTime);
            return;
        }

        // Example: a sum of 1200 over a count of 10 gives an average of 120.
        double average = sum / count;
        // The flags of both operands are OR-combined, so a quality bit on either sum or count
        // carries into the average. A missing operand contributes BadData instead.
        MeasurementStateFlags resultFlags =
            (sumHasMeasurement ? GetStateFlags(sumKey) : MeasurementStateFlags.BadData) |
            (countHasMeasurement ? GetStateFlags(countKey) : MeasurementStateFlags.BadData);

        // The trigger is published set only after a valid average has been produced, which is what
        // lets the paired accumulator zero itself for the next window.
        PublishResults(
        [
            (average, resultFlags),
            (SCADAHelpers.BuildStatus(true, false), null)
        ]);
    }
}
