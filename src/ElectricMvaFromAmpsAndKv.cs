/*
 * Computes apparent power from one current and one kV reading, and serves both MVA2 and MVA5 with
 * the same formula. Input keys are read by position in the slot order declared by
 * GetArgumentLayout, and every pass through OnProcessMeasurements ends in one PublishResult call.
 */
using GSF.TimeSeries;
using GSF.Units.EE;
using System.Collections.Generic;
using System.ComponentModel;

namespace SeldeRex
{
    [Description("Prirero SCADA Calc ELECTRIC_MVA_FROM_AMPS_AND_KV (MVA2,MVA5): MVA from Amps and KV.")]
    public class ElectricMvaFromAmpsAndKv : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => new[] { "MVA2", "MVA5" };
        public override int MinimumArgumentCount => 3;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) => Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "amps", "AMP"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "KV", "KV"),
            new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "MVA", "MVA")
        ]);

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            MeasurementKey ampKey = InputMeasurementKeys[0];
            MeasurementKey kvKey = InputMeasurementKeys[1];

            double mva = 0.0D;

            // MVA2/MVA5 derivation: both inputs required; a missing input publishes zero
            if (HasLatestMeasurement(ampKey) && HasLatestMeasurement(kvKey))
            {
                // For 100 A at 138 kV, 1.732 × 100 × 138 / 1000 gives about 23.90, the same as the
                // three-phase calculation with 100 A on every phase.
                mva = SCADAHelpers.SquareRootOf3 * LatestMeasurements[ampKey] * LatestMeasurements[kvKey] / 1000.0D;
            }

            PublishResult(mva);
        }
    }
}
