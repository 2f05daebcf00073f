using System;
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex;

/// <summary>
/// Prirero SCADA Calc: Bus summation tolerance check.
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_BUS_SUMMATION (BUSS): Bus summation tolerance check.")]
public class CustomBusSummation : SCADACalcBase
{
#region [ Properties ]

/// <summary>
/// Gets the EMS name of the SCADA calc.
/// </summary>
public override IReadOnlyList<string> EMSNames => new[]
{
    "BUSS"
};

/// <summary>
/// Gets the minimum total argument count of the SCADA calc (ST+III+OOO).
/// </summary>
public override int MinimumArgumentCount => 3;

/// <summary>
/// Gets the maximum total argument count of the SCADA calc (ST+III+OOO).
/// </summary>
public override int MaximumArgumentCount => int.MaxValue;

#endregion

#region [ Methods ]

/// <summary>
/// Gets the argument layout for the supplied populated slot count.
/// Template: ARG1 INPUT (signal type 7, short: TOL), ARG2 distinguished OUTPUT (signal type 9, short: STA),
/// ARG3+ repeatable input of type 7 (SUM).
/// </summary>
/// <param name="populatedSlotCount">Number of populated argument slots in the connection string input.</param>
/// <returns>Argument layout for the calc.</returns>
public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
{
    ArgumentSlot[] slots = new ArgumentSlot[populatedSlotCount];

    slots[0] = new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed,      "tolerance", "TOL");
    slots[1] = new ArgumentSlot(2, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed,      "status",    "STA");

    for (int i = 2; i < populatedSlotCount; i++)
        slots[i] = new ArgumentSlot(i + 1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "summand", "SUM");

    return slots;
}

/// <summary>
/// Processes measurements according to the SCADA calc equation.
/// </summary>
/// <param name="measurements">Measurements to be processed.</param>
protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
{
    // Tolerance is input index 0, since the status output occupies argument 2 and has no input
    // index.
    double toleranceValue = GetValue(InputMeasurementKeys[0]);

    double totalSummand = 0.0d;
    MeasurementStateFlags maxFlags = MeasurementStateFlags.Normal;

    for (int i = 1; i < InputMeasurementKeys.Length; i++)
    {
        MeasurementKey key = InputMeasurementKeys[i];
        totalSummand += GetValue(key);
        // The flags of all summands are OR-ed together, so any bad flag on an input reaches the
        // status output.
        maxFlags |= GetStateFlags(key);
    }

    // Reaching the tolerance counts as a breach; with summands 5 and -3 and tolerance 2, the net
    // of 2 is a breach.
    bool breach = Math.Abs(totalSummand) >= toleranceValue;
    PublishResult(SCADAHelpers.BuildStatus(breach, false), maxFlags);
}

#endregion
}
