//******************************************************************************************************
//  ElectricAmpsFromMwMvarKv.cs - Prirero SCADA calc AMPC
//
//   Computes per-phase-wire amps from MW, MVAR, and KV.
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
/// <b>Overview:</b> Prirero SCADA calculation <c>ELECTRIC_AMPS_FROM_MW_MVAR_KV</c> (<c>AMPC</c>)<br /><br />
/// <pre>
/// Description: Electric Amps from MW, MVAR, and KV.
/// Arguments: MW(in) MVAR(in) KV(in) | amps(out)
/// </pre>
/// </summary>
[Description("Prirero SCADA Calc ELECTRIC_AMPS_FROM_MW_MVAR_KV (AMPC): Electric Amps from MW, MVAR, and KV.")]
public class ElectricAmpsFromMwMvarKv : SCADACalcBase
{
    /// <summary>
    /// Gets the collection of EMS names initially associated with this <see cref="ElectricAmpsFromMwMvarKv"/> instance.
    /// </summary>
    public override IReadOnlyList<string> EMSNames => ["AMPC"];

    /// <summary>
    /// Gets the minimum number of calculation arguments associated with this <see cref="ElectricAmpsFromMwMvarKv"/> instance.
    /// </summary>
    public override int MinimumArgumentCount => 4;

    /// <inheritdoc/>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "MW", "MW"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "MVAR", "MVAR"),
            new ArgumentSlot(3, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "KV", "KV"),
            new ArgumentSlot(4, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "amps", "AMP")
        ]);

    /// <inheritdoc/>
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        MeasurementKey mwKey = InputMeasurementKeys[0];
        MeasurementKey mvarKey = InputMeasurementKeys[1];
        MeasurementKey kvKey = InputMeasurementKeys[2];

        double amps;
        MeasurementStateFlags status;

        // Any NON_EXISTING input → error state with zero output
        if (IsAnalogNull(mwKey) || IsAnalogNull(mvarKey) || IsAnalogNull(kvKey))
        {
            amps = 0.0;
            status = MeasurementStateFlags.BadTime;
        }
        else
        {
            double mw = LatestMeasurements[mwKey];
            double mvar = LatestMeasurements[mvarKey];
            double kv = LatestMeasurements[kvKey];

            // The near-zero band guards the division below; the explicit == 0.0 test is already
            // inside that band.
            if (kv == 0.0 || (kv < 1e-34 && kv > -1e-34))
            {
                amps = 0.0;
                status = MeasurementStateFlags.BadTime;
            }
            else
            {
                double mva = Math.Sqrt(mw * mw + mvar * mvar);
                // This is the three-phase current I = S / (sqrt(3) x V), with the factor 1000
                // converting MVA per kV to amps. Example: 100 MW and 0 MVAR at 115 kV gives about
                // 502 A.
                amps = 1000.0 * mva / (Math.Sqrt(3.0) * kv);
                status = MeasurementStateFlags.Normal;
            }
        }

        // Single output bundled with state flags.
        PublishResult(amps, status, 0);
    }
}
