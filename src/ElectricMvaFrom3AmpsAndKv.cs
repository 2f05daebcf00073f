/*
 * Computes three-phase apparent power from three phase currents and one kV reading, then publishes
 * it through PublishResult. OnProcessMeasurements reads InputMeasurementKeys by position 0 to 3,
 * in the order GetArgumentLayout declares the input slots, so the two must change together.
 */
using GSF.TimeSeries;
using GSF.Units.EE;
using System.Collections.Generic;
using System.ComponentModel;

namespace SeldeRex
{
    [Description("Prirero SCADA Calc ELECTRIC_MVA_FROM_3_AMPS_AND_KV (MVA3): MVA from 3-phase Amps and KV.")]
    public class ElectricMvaFrom3AmpsAndKv : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => new[] { "MVA3" };
        public override int MinimumArgumentCount => 5;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) => Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "amps A", "AMP"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "amps B", "AMP"),
            new ArgumentSlot(3, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "amps C", "AMP"),
            new ArgumentSlot(4, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "KV", "KV"),
            new ArgumentSlot(5, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "MVA", "MVA")
        ]);

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            MeasurementKey ampA = InputMeasurementKeys[0];
            MeasurementKey ampB = InputMeasurementKeys[1];
            MeasurementKey ampC = InputMeasurementKeys[2];
            MeasurementKey kv = InputMeasurementKeys[3];

            // A null phase current counts as zero, so a missing phase lowers the sum instead of
            // suppressing the result.
            double ampAValue = IsAnalogNull(ampA) ? 0.0D : LatestMeasurements[ampA];
            double ampBValue = IsAnalogNull(ampB) ? 0.0D : LatestMeasurements[ampB];
            double ampCValue = IsAnalogNull(ampC) ? 0.0D : LatestMeasurements[ampC];

            double mva3 = 0.0D;

            // MVA3 derivation: null KV publishes zero for this sample
            if (!IsAnalogNull(kv))
            {
                double kvVal = LatestMeasurements[kv];
                // The divisor equals 1000 times the square root of 3, so this matches root 3 times
                // kV times the mean phase current over 1000. For 100 A on each phase at 138 kV,
                // 300 × 138 / 1732.05 gives about 23.90.
                mva3 = (ampAValue + ampBValue + ampCValue) * kvVal / 1732.0508075688772D;
            }

            PublishResult(mva3);
        }
    }
}
