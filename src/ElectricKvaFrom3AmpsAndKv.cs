//******************************************************************************************************
//  ElectricKvaFrom3AmpsAndKv.cs - Prirero SCADA calc KVA
//
//   Computes KVA from three-phase amps and KV.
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
/// <b>Overview:</b> Prirero SCADA calculation <c>ELECTRIC_KVA_FROM_3_AMPS_AND_KV</c> (<c>KVA</c>)<br /><br />
/// <pre>
/// Description: Electric KVA calculation using 3-phase amps and KV.
/// Arguments: ampsA(in) ampsB(in) ampsC(in) KV(in) | KVA(out)
/// </pre>
/// </summary>
[Description("Prirero SCADA Calc ELECTRIC_KVA_FROM_3_AMPS_AND_KV (KVA): KVA from 3-phase Amps and KV.")]
public class ElectricKvaFrom3AmpsAndKv : SCADACalcBase
{
    /// <summary>
    /// Gets the collection of EMS names initially associated with this <see cref="ElectricKvaFrom3AmpsAndKv"/> instance.
    /// </summary>
    public override IReadOnlyList<string> EMSNames => ["KVA"];

    /// <summary>
    /// Gets the minimum number of calculation arguments associated with this <see cref="ElectricKvaFrom3AmpsAndKv"/> instance.
    /// </summary>
    public override int MinimumArgumentCount => 5;

    /// <inheritdoc/>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "amps A", "AMP"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "amps B", "AMP"),
            new ArgumentSlot(3, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "amps C", "AMP"),
            new ArgumentSlot(4, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "KV", "KV"),
            new ArgumentSlot(5, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "KVA", "KVA")
        ]);

    /// <inheritdoc/>
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        MeasurementKey ampsAKey = InputMeasurementKeys[0];
        MeasurementKey ampsBKey = InputMeasurementKeys[1];
        MeasurementKey ampsCKey = InputMeasurementKeys[2];
        MeasurementKey kvKey = InputMeasurementKeys[3];

        // A null phase counts as 0 A, so the result understates the total instead of being marked
        // bad.
        double ampsA = IsAnalogNull(ampsAKey) ? 0.0 : LatestMeasurements[ampsAKey];
        double ampsB = IsAnalogNull(ampsBKey) ? 0.0 : LatestMeasurements[ampsBKey];
        double ampsC = IsAnalogNull(ampsCKey) ? 0.0 : LatestMeasurements[ampsCKey];

        // A null KV input yields a zero KVA output
        double kva = 0.0;

        if (!IsAnalogNull(kvKey))
        {
            double kv = LatestMeasurements[kvKey];
            // Uses the sum of the phase amps times kV over sqrt(3). Example: 100 A on each phase
            // at 13.8 kV gives 300 × 13.8 / 1.732, or about 2390 kVA.
            kva = (ampsA + ampsB + ampsC) * kv / Math.Sqrt(3.0);
        }

        // Flags are always Normal, even when an input was null and was replaced by zero.
        PublishResult(kva, MeasurementStateFlags.Normal, 0);
    }
}
