//******************************************************************************************************
//  ElectricGroundCurrent.cs - Prirero SCADA calc GNDC
//
//   Computes the magnitude of the vector sum of three-phase amps.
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
/// <b>Overview:</b> Prirero SCADA calculation <c>ELECTRIC_GROUND_CURRENT</c> (<c>GNDC</c>)<br /><br />
/// <pre>
/// Description: Electric Ground Current (magnitude of the vector sum of the 3-phase amps).
/// Arguments: ampsA(in) ampsB(in) ampsC(in) | groundCurrent(out)
/// </pre>
/// </summary>
[Description("Prirero SCADA Calc ELECTRIC_GROUND_CURRENT (GNDC): Magnitude of vector sum of 3-phase amps.")]
public class ElectricGroundCurrent : SCADACalcBase
{
    /// <summary>
    /// Gets the collection of EMS names initially associated with this <see cref="ElectricGroundCurrent"/> instance.
    /// </summary>
    public override IReadOnlyList<string> EMSNames => ["GNDC"];

    /// <summary>
    /// Gets the minimum number of calculation arguments associated with this <see cref="ElectricGroundCurrent"/> instance.
    /// </summary>
    public override int MinimumArgumentCount => 4;

    /// <inheritdoc/>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "amps A", "AMP"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "amps B", "AMP"),
            new ArgumentSlot(3, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "amps C", "AMP"),
            new ArgumentSlot(4, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "ground current", "GND")
        ]);

    /// <inheritdoc/>
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        MeasurementKey ampsAKey = InputMeasurementKeys[0];
        MeasurementKey ampsBKey = InputMeasurementKeys[1];
        MeasurementKey ampsCKey = InputMeasurementKeys[2];

        // A null phase is treated as 0 A rather than failing the whole result, and the output
        // flags stay Normal regardless.
        double ampsA = IsAnalogNull(ampsAKey) ? 0.0 : LatestMeasurements[ampsAKey];
        double ampsB = IsAnalogNull(ampsBKey) ? 0.0 : LatestMeasurements[ampsBKey];
        double ampsC = IsAnalogNull(ampsCKey) ? 0.0 : LatestMeasurements[ampsCKey];

        // This is the real part of Ia + Ib·e^(-j120°) + Ic·e^(+j120°), which assumes the inputs
        // are magnitudes on an ideal 120° spacing.
        double realAmps = ampsA - (ampsB + ampsC) * SCADAHelpers.SineOf30;
        double imaginaryAmps = (ampsB - ampsC) * SCADAHelpers.CosineOf30; // Sin(60°) equals cos(30°)
        // Example: balanced phases of 100 A each give a real part of 0 and an imaginary part of 0,
        // so the result is 0. Phase A at 100 A with B and C at 0 A gives 100 A.
        double ground = Math.Sqrt(realAmps * realAmps + imaginaryAmps * imaginaryAmps);

        PublishResult(ground, MeasurementStateFlags.Normal, 0);
    }
}
