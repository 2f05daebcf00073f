using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex;

/// <summary>
/// Prirero SCADA Calc: Average of N analog inputs.
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_AVG_N_INPUTS (AKV): Average of N analog inputs.")]
public class CustomAvgNInputs : SCADACalcBase
{
#region [ Properties ]

/// <summary>
/// Gets the EMS name of the SCADA calc.
/// </summary>
public override IReadOnlyList<string> EMSNames => new[]
{
    "AKV"
};

/// <summary>
/// Gets the minimum total argument count of the SCADA calc (ST+III+OOO).
/// </summary>
public override int MinimumArgumentCount => 2;

/// <summary>
/// Gets the maximum total argument count of the SCADA calc (ST+III+OOO).
/// </summary>
public override int MaximumArgumentCount => int.MaxValue;

#endregion

#region [ Methods ]

/// <summary>
/// Gets the argument layout for the supplied populated slot count.
/// Template: ARG1 distinguished OUTPUT (signal type 7, short: AVG), ARG2+ repeatable input of type 7 (IN).
/// </summary>
/// <param name="populatedSlotCount">Number of populated argument slots in the connection string input.</param>
/// <returns>Argument layout for the calc.</returns>
public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
{
    // Slot 1 is the output, and every remaining populated slot becomes an input.
    ArgumentSlot[] slots = new ArgumentSlot[populatedSlotCount];

    slots[0] = new ArgumentSlot(1, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "average", "AVG");

    for (int i = 1; i < populatedSlotCount; i++)
        slots[i] = new ArgumentSlot(i + 1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "input", "IN");

    return slots;
}

/// <summary>
/// Processes measurements according to the SCADA calc equation.
/// </summary>
/// <param name="measurements">Measurements to be processed.</param>
protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
{
    double averageValue = 0;
    int inputCount = 0;

    // Every input is averaged regardless of quality, and missing values count at whatever GetValue
    // returns.
    foreach (MeasurementKey key in InputMeasurementKeys)
    {
        averageValue += GetValue(key);
        inputCount++;
    }

    // With inputs 10, 20 and 30 the result is 20; an empty input list gives 0 instead of NaN.
    double value = inputCount > 0 ? averageValue / inputCount : 0.0D;

    PublishResult(value);
}

#endregion
}
