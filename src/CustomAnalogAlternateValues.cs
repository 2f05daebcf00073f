using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex;

/// <summary>
/// Prirero SCADA Calc: Analog alternate values - selects first good input, flags inconsistency.
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_ANALOG_ALTERNATE_VALUES (VAC1,VAC2,VACA,VACM,VCA1,VCA2,VCA3,VCA4,VCM2): Analog alternate values - selects first good input, flags inconsistency.")]
public class CustomAnalogAlternateValues : SCADACalcBase
{
#region [ Properties ]

/// <summary>
/// Gets the EMS name of the SCADA calc.
/// </summary>
public override IReadOnlyList<string> EMSNames => new[]
{
    "VAC1", "VAC2", "VACA", "VACM", "VCA1", "VCA2", "VCA3", "VCA4", "VCM2"
};

/// <summary>
/// Gets the minimum total argument count of the SCADA calc (ST+III+OOO).
/// </summary>
public override int MinimumArgumentCount => 4;

/// <summary>
/// Gets the maximum total argument count of the SCADA calc (ST+III+OOO).
/// </summary>
public override int MaximumArgumentCount => int.MaxValue;

#endregion

#region [ Methods ]

/// <summary>
/// Gets the argument layout for the supplied populated slot count.
/// Template: ARG1 distinguished OUTPUT (signal type 9, short: ALM), ARG2 INPUT (signal type 7, short: TOL),
/// ARG3 OUTPUT (signal type 7, short: SEL), ARG4+ repeatable input of type 7 (ALT).
/// </summary>
/// <param name="populatedSlotCount">Number of populated argument slots in the connection string input.</param>
/// <returns>Argument layout for the calc.</returns>
public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
{
    // The array size follows the populated count, and the minimum count of 4 ensures the three
    // fixed slots and at least one alternate exist.
    ArgumentSlot[] slots = new ArgumentSlot[populatedSlotCount];

    slots[0] = new ArgumentSlot(1, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed,      "inconsistency_alarm", "ALM");
    slots[1] = new ArgumentSlot(2, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed,      "tolerance",           "TOL");
    slots[2] = new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed,      "selected",            "SEL");

    for (int i = 3; i < populatedSlotCount; i++)
        slots[i] = new ArgumentSlot(i + 1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "alternate", "ALT");

    return slots;
}

/// <summary>
/// Processes measurements according to the SCADA calc equation.
/// </summary>
/// <param name="measurements">Measurements to be processed.</param>
protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
{
    // Index 0 of the input keys is the tolerance, because outputs take no input index; alternates
    // start at index 1.
    double toleranceValue = GetValue(InputMeasurementKeys[0]);
    double selectedValue = 0.0D;
    bool foundGood = false;
    int goodCount = 0;
    double maxValue = double.MinValue;
    double minValue = double.MaxValue;
    MeasurementStateFlags selectedFlags = MeasurementStateFlags.Normal;

    for (int i = 1; i < InputMeasurementKeys.Length; i++)
    {
        MeasurementKey key = InputMeasurementKeys[i];

        // Garbage or suspect inputs are left out of the spread and of selection.
        if (IsQualityGarbage(key) || IsQualitySuspect(key))
            continue;

        double value = GetValue(key);
        goodCount++;

        if (value > maxValue)
            maxValue = value;

        if (value < minValue)
            minValue = value;

        // Replaced inputs still count toward the spread and min/max but are never selected; the
        // first good, unreplaced input in argument order wins.
        if (!foundGood && !IsReplaced(key))
        {
            selectedValue = value;
            selectedFlags = GetStateFlags(key);
            foundGood = true;
        }
    }

    // The spread is compared only when at least two inputs are good and the tolerance is positive;
    // with tolerance 1 and values 10 and 12, the 2 spread raises the alarm.
    bool inconsistent = goodCount >= 2 && toleranceValue > 0 && (maxValue - minValue) > toleranceValue;
    bool misconfigured = goodCount < 2;
    // With no selectable input the published value stays 0 and is flagged as bad data and bad
    // time.
    MeasurementStateFlags outputFlags = foundGood ? selectedFlags : MeasurementStateFlags.BadData | MeasurementStateFlags.BadTime;

    PublishResults((SCADAHelpers.BuildStatus(inconsistent, misconfigured), null),
        (selectedValue, outputFlags));
}

#endregion
}
