/*
 * Derives a masked AVR status from unit status and AVR telemetry. When HasSBit holds for the unit
 * status, the output follows the AVR's S bit and quality; otherwise the output is built as masked
 * and takes its quality from the unit input.
 */
using GSF.TimeSeries;
using GSF.Units.EE;
using System.Collections.Generic;
using System.ComponentModel;

namespace SeldeRex
{
    [Description("Prirero SCADA Calc MASKING_AVR (CMAVPS): Masks AVR status when unit is offline.")]
    public class MaskingAVR : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => new[] { "CMAVPS" };
        public override int MinimumArgumentCount => 3;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) => Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "unit status", "UNIT"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "AVR telemetry", "AVR"),
            new ArgumentSlot(3, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "masked AVR", "AVR")
        ]);

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            MeasurementKey unitKey = InputMeasurementKeys[0];
            MeasurementKey avrKey = InputMeasurementKeys[1];

            bool unitHasValue = HasLatestMeasurement(unitKey);
            bool avrHasValue = HasLatestMeasurement(avrKey);

            bool avrMasked;
            MeasurementKey effectiveKey;
            if (unitHasValue && SCADAHelpers.HasSBit(GetStatus(unitKey)))
            {
                // A missing AVR value leaves the flag false rather than failing.
                avrMasked = avrHasValue && SCADAHelpers.HasSBit(GetStatus(avrKey));
                effectiveKey = avrKey;
            }
            else
            {
                avrMasked = true;
                effectiveKey = unitKey;
            }

            // Quality comes from whichever input decided the result, and becomes bad data when
            // that input has no latest measurement. With no unit value, the else branch picks the
            // unit key, so the output is masked with bad quality.
            var quality = (ReferenceEquals(effectiveKey, avrKey) ? avrHasValue : unitHasValue)
                ? GetStateFlags(effectiveKey)
                : MeasurementStateFlags.BadData;

            PublishResult(SCADAHelpers.BuildStatus(avrMasked, false), quality);
        }
    }
}
