/*
 * Sums a variable number of analog inputs into one output flagged Normal. The layout is built to
 * fit the populated slot count: one fixed addend first, then one repeatable addend per extra
 * input, and the sum output last. Processing skips inputs flagged as analog null and totals the
 * rest.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Contoso SCADA Calc ANALOG_ADD (ADD,ADDC,ADDT,CADD,CNTADD): Analog add calculation.")]
    public class AnalogAdd : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => new[] { "ADD", "ADDC", "ADDT", "CADD", "CNTADD" };

        public override int MinimumArgumentCount => 2;

        public override int MaximumArgumentCount => int.MaxValue;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            // Two slots are reserved, the first fixed addend and the trailing output; for example
            // 5 populated slots leave 3 repeatable addends between them, so 4 addends in all.
            int inputCount = populatedSlotCount - 2;
            var slots = new ArgumentSlot[populatedSlotCount];
            slots[0] = new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "addend", "ADD");
            for (int i = 0; i < inputCount; i++)
                slots[1 + i] = new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "addend", "ADD");
            slots[populatedSlotCount - 1] = new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "sum", "SUM");
            return slots;
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            // Null inputs are dropped rather than added as a value; if every input is null, Sum
            // over the empty sequence gives 0, which is still published as Normal.
            double sum = InputMeasurementKeys
                .Where(key => !IsAnalogNull(key))
                .Sum(GetValue);
            PublishResult(sum, MeasurementStateFlags.Normal);
        }
    }
}
