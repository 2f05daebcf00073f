//******************************************************************************************************
//  ElectricMvaAndAmpsFromMwMvarKv.cs - Prirero SCADA calc MVAA
//
//   Dual-output calc: MVA from MW and MVAR, then AMPS from MVA and KV.
//
//******************************************************************************************************
#region [ Using Statements ]

using System;
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

#endregion

namespace SeldeRex;

/// <summary>
/// <b>Overview:</b> Prirero SCADA calculation <c>ELECTRIC_MVA_AND_AMPS_FROM_MW_MVAR_KV</c> (<c>MVAA</c>)<br /><br />
/// <pre>
/// Description: Calculates MVA from MW and MVAR, then AMPS from MVA and KV.
/// Arguments: MW(in) MVAR(in) KV(in) | MVA(out) amps(out)
/// </pre>
/// </summary>
[Description("Prirero SCADA Calc ELECTRIC_MVA_AND_AMPS_FROM_MW_MVAR_KV (MVAA): Dual output — MVA from MW/MVAR and AMPS from MVA/KV.")]
public class ElectricMvaAndAmpsFromMwMvarKv : SCADACalcBase
{
    /// <summary>
    /// Gets the collection of EMS names initially associated with this <see cref="ElectricMvaAndAmpsFromMwMvarKv"/> instance.
    /// </summary>
    public override IReadOnlyList<string> EMSNames => ["MVAA"];

    /// <summary>
    /// Gets the minimum number of calculation arguments associated with this <see cref="ElectricMvaAndAmpsFromMwMvarKv"/> instance.
    /// </summary>
    public override int MinimumArgumentCount => 5;

    /// <inheritdoc/>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "MW", "MW"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "MVAR", "MVAR"),
            new ArgumentSlot(3, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "KV", "KV"),
            new ArgumentSlot(4, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "MVA", "MVA"),
            new ArgumentSlot(5, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "amps", "AMP")
        ]);

    /// <inheritdoc/>
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        MeasurementKey mwKey = InputMeasurementKeys[0];
        MeasurementKey mvarKey = InputMeasurementKeys[1];
        MeasurementKey kvKey = InputMeasurementKeys[2];

        double mva;
        double amps;
        MeasurementStateFlags status = MeasurementStateFlags.Normal;

        // Step 1: any NON_EXISTING input → zero + error state
        if (IsAnalogNull(mwKey) || IsAnalogNull(mvarKey) || IsAnalogNull(kvKey))
        {
            mva = 0.0;
            amps = 0.0;
            status = MeasurementStateFlags.BadTime;
        }
        else
        {
            double mw = LatestMeasurements[mwKey];
            double mvar = LatestMeasurements[mvarKey];
            double kv = LatestMeasurements[kvKey];

            // MVA is still computed and published when kV is near zero; only the amps output is
            // zeroed.
            mva = Math.Sqrt(mw * mw + mvar * mvar);

            // Step 2: KV zero or near-zero → AMPS = 0 + error state
            if (kv == 0.0 || (kv < 1e-34 && kv > -1e-34))
            {
                amps = 0.0;
                // This error state covers both outputs, because they are published with a single
                // shared flag set.
                status = MeasurementStateFlags.BadTime;
            }
            else
            {
                // Example: 80 MW and 60 MVAR give 100 MVA, and at 230 kV that is about 251 A.
                amps = 1000.0 * mva / (Math.Sqrt(3.0) * kv);
            }
        }

        PublishResults(new[] { mva, amps }, status);
    }
}
