/*
 * Divides a sum input by a count input on a schedule and publishes the average together with a
 * digital reset-trigger output. The trigger is declared as an additional output parameter, so
 * every PublishResults call emits two values in order: average first, trigger second. Garbage
 * quality on either input, or a count within ±1E-34, publishes zero for both outputs flagged
 * BadTime instead.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Contoso SCADA Calc ANALOG_AVERAGING__AVERAGE_PART (IAVG): Analog averaging average part with reset-trigger output to zero paired ISUM sum/count.")]
    public class AnalogAveragingAveragePart : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => new[] { "IAVG" };

        public override int MinimumArgumentCount => 3;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, new[]
            {
                new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "sum", "SUM"),
                new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "count", "CNT"),
                new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "average", "AVG")
            });
        }

        /// <summary>
        /// Declares the digital trigger as a second output outside the argument layout; it is the
        /// second value in each PublishResults call below.
        /// </summary>
        public override IReadOnlyList<AdditionalParameter> AdditionalParameters => new[]
        {
            new AdditionalParameter("reset_trigger", SlotDirection.Output, SignalType.DIGI, 1)
        };

        /// <summary>
        /// Evaluation mode and the interval of 60000 are set before base.Initialize runs, so the
        /// base initializes with scheduled evaluation already chosen and OnProcessScheduledEvent is
        /// the processing path.
        /// </summary>
        public override void Initialize()
        {
            EvaluationMode = EvaluationMode.Scheduled;
            ScheduleInterval = 60000;
            base.Initialize();
        }

        protected override void OnProcessScheduledEvent()
        {
            MeasurementKey sumKey = InputMeasurementKeys[0];
            MeasurementKey countKey = InputMeasurementKeys[1];

            // Liveness is captured up front; an input with no latest measurement still takes part
            // in the division but contributes BadData to the average's flags.
            bool sumLive = HasLatestMeasurement(sumKey);
            bool countLive = HasLatestMeasurement(countKey);

            if (IsQualityGarbage(sumKey) || IsQualityGarbage(countKey))
            {
                // A fresh double[2] holds zeros, so both the average and the trigger are published
                // as 0.
                PublishResults(new double[2], MeasurementStateFlags.BadTime);
                return;
            }

            double sum = GetValue(sumKey);
            double count = GetValue(countKey);

            // Counts within ±1E-34 are treated as zero; for example a count of 0 publishes zeros
            // flagged BadTime rather than dividing.
            if (count > -1E-34 && count < 1E-34)
            {
                PublishResults(new double[2], MeasurementStateFlags.BadTime);
                return;
            }

            // For example a sum of 120 over a count of 4 gives 30, flagged with the OR of both
            // inputs' flags.
            double average = sum / count;
            var avgFlags = (sumLive ? GetStateFlags(sumKey) : MeasurementStateFlags.BadData)
                         | (countLive ? GetStateFlags(countKey) : MeasurementStateFlags.BadData);

            // Whenever an average is published, the trigger value comes from BuildStatus(true,
            // false).
            PublishResults(
                (average, avgFlags),
                (SCADAHelpers.BuildStatus(true, false), null));
        }
    }
}
