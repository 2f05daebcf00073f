using System;
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex;

/// <summary>
/// Prirero SCADA Calc: Amps from MW/MVAR/KV without setting UNREAS.
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_AMPS_NO_UNREAS (AWVA,AWVV): Amps from MW/MVAR/KV without setting UNREAS.")]
public class CustomAmpsNoUnreas : SCADACalcBase
{
#region [ Properties ]

/// <summary>
/// Gets the EMS name of the SCADA calc.
/// </summary>
public override IReadOnlyList<string> EMSNames => new[]
{
    "AWVA", "AWVV"
};

/// <summary>
/// Gets the minimum total argument count of the SCADA calc (ST+III+OOO).
/// </summary>
public override int MinimumArgumentCount => 4;

/// <summary>
/// Gets the maximum total argument count of the SCADA calc (ST+III+OOO).
/// </summary>
public override int MaximumArgumentCount => 4;

#endregion

#region [ Methods ]

/// <summary>
/// Gets the argument layout for the supplied populated slot count.
/// Template: ARG1 INPUT (ALOG, MW), ARG2 INPUT (ALOG, MVAR), ARG3 INPUT (ALOG, KV), ARG4 OUTPUT (ALOG, AMPS).
/// </summary>
/// <param name="populatedSlotCount">Number of populated argument slots in the connection string input.</param>
/// <returns>Argument layout for the calc.</returns>
public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
{
    return Validate(populatedSlotCount, new[]
    {
        new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "mw",   "MW"),
        new ArgumentSlot(2, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "mvar", "MVAR"),
        new ArgumentSlot(3, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "kv",   "KV"),
        new ArgumentSlot(4, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "amps", "AMPS"),
    });
}

/// <summary>
/// Kilovolt magnitudes below this value yield zero amps instead of a division by a small voltage.
/// </summary>
private const double KvThreshold = 2.5;

/// <summary>
/// Processes measurements according to the SCADA calc equation.
/// </summary>
/// <param name="measurements">Measurements to be processed.</param>
protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
{
    MeasurementKey mwKey = InputMeasurementKeys[0];
    MeasurementKey mvarKey = InputMeasurementKeys[1];
    MeasurementKey kvKey = InputMeasurementKeys[2];

    double value;

    // If any of the three inputs has no latest value, zero is published.
    if (!HasLatestMeasurement(mwKey) || !HasLatestMeasurement(mvarKey) || !HasLatestMeasurement(kvKey))
    {
        value = 0.0D;
    }
    else
    {
        double mwValue = LatestMeasurements[mwKey];
        double mvarValue = LatestMeasurements[mvarKey];
        double kvValue = LatestMeasurements[kvKey];

        if (Math.Abs(kvValue) < KvThreshold)
        {
            value = 0.0D;
        }
        else
        {
            mwValue = Math.Abs(mwValue);
            mvarValue = Math.Abs(mvarValue);

            // Vector magnitude from MW and MVAR using an approximate hypotenuse.
            double magnitude;

            // When either component is under 0.1 the other alone is used as the magnitude.
            if (mwValue < 0.1D)
            {
                magnitude = mvarValue;
            }
            else if (mvarValue < 0.1D)
            {
                magnitude = mwValue;
            }
            else if (mwValue > mvarValue)
            {
                double ratio = mvarValue / mwValue;
                // A polynomial in the smaller-to-larger ratio approximates the square root of the
                // sum of squares; with 3 and 4, ratio 0.75 gives 4 × 1.2497 ≈ 5.0.
                magnitude = mwValue * (1.0D + ((0.53208D - (0.11753D * ratio)) * ratio * ratio));
            }
            else
            {
                double ratio = mwValue / mvarValue;
                magnitude = mvarValue * (1.0D + ((0.53208D - (0.11753D * ratio)) * ratio * ratio));
            }

            // After the threshold check above this guard cannot be reached with a value this
            // small, so it only repeats that protection.
            if (kvValue is > -1E-34D and < 1E-34D)
                value = 0.0D;
            else
                value = 1000.0D * magnitude / (Math.Sqrt(3.0D) * kvValue);
        }
    }

    // No quality flags are passed, so a zeroed result is not marked unreasonable.
    PublishResult(value);
}

#endregion
}
