/*
 * Recovers reactive power from apparent and real power by reading both inputs through GetValue.
 * Combinations with no real solution are rejected; otherwise the result is published with the
 * inputs' combined state flags.
 */
using GSF.TimeSeries;
using GSF.Units.EE;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SeldeRex
{
    [Description("Prirero SCADA Calc ELECTRIC_MVA_FROM_MW_AND_MVAR (MVAR): MVAR from MVA and MW (inverse direction).")]
    public class ElectricMvarFromMvaAndMw : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => new[] { "MVAR" };
        public override int MinimumArgumentCount => 3;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) => Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "MVA", "MVA"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "MW", "MW"),
            new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "MVAR", "MVAR")
        ]);

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            MeasurementKey mvaKey = InputMeasurementKeys[0];
            MeasurementKey mwKey = InputMeasurementKeys[1];

            double mva = GetValue(mvaKey);
            double mw = GetValue(mwKey);

            double radicand = (mva * mva) - (mw * mw);
            // When real power is larger in magnitude than apparent power there is no real
            // solution, and Math.Sqrt would return NaN, so zero is published flagged as bad data
            // instead.
            if (radicand < 0.0D)
            {
                PublishResult(0.0D, MeasurementStateFlags.BadData);
                return;
            }

            double mvar = Math.Sqrt(radicand);
            // OR-ing keeps every flag raised on either input. For example, 50 MVA and 30 MW give a
            // radicand of 1600 and a result of 40 MVAR.
            MeasurementStateFlags state = GetStateFlags(mvaKey) | GetStateFlags(mwKey);
            PublishResult(mvar, state);
        }
    }
}
