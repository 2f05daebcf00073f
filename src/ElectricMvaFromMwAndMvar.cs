/*
 * Computes apparent power as the hypotenuse of real and reactive power. It reads MW and MVAR
 * through GetValue in the slot order GetArgumentLayout declares, then publishes the magnitude.
 */
using GSF.TimeSeries;
using GSF.Units.EE;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SeldeRex
{
    [Description("Prirero SCADA Calc ELECTRIC_MVA_FROM_MW_AND_MVAR (MVA,MVA1,MVA4): MVA from MW and MVAR (forward direction).")]
    public class ElectricMvaFromMwAndMvar : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => new[] { "MVA", "MVA1", "MVA4" };
        public override int MinimumArgumentCount => 3;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) => Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "MW", "MW"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "MVAR", "MVAR"),
            new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "MVA", "MVA")
        ]);

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            double mw = GetValue(InputMeasurementKeys[0]);
            double mvar = GetValue(InputMeasurementKeys[1]);
            // Squaring drops the signs, so the result is never negative for finite inputs; 30 MW
            // and 40 MVAR, or −30 and −40, both give 50.
            double mva = Math.Sqrt((mw * mw) + (mvar * mvar));
            PublishResult(mva);
        }
    }
}
