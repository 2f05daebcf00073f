using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex;

/// <summary>
/// Prirero SCADA Calc: Division without setting unreasonable flag.
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_DIV_NO_UNREAS (DIVZ): Division without setting unreasonable flag.")]
public class CustomDivNoUnreas : SCADACalcBase
{
#region [ Properties ]

/// <summary>
/// Gets the EMS name of the SCADA calc.
/// </summary>
public override IReadOnlyList<string> EMSNames => new[]
{
    "DIVZ"
};

/// <summary>
/// Gets the minimum total argument count of the SCADA calc (ST+III+OOO).
/// </summary>
public override int MinimumArgumentCount => 3;

/// <summary>
/// Gets the maximum total argument count of the SCADA calc (ST+III+OOO).
/// </summary>
public override int MaximumArgumentCount => 3;

/// <summary>
/// Gets flag indicating whether the variable inputs are commutative; division is not.
/// </summary>
public override bool CommutativeVariableInputs => false;

#endregion

#region [ Methods ]

/// <summary>
/// Gets the argument layout for the supplied populated slot count.
/// Template: ARG1 distinguished INPUT (signal type 7, short: TOP), ARG2 repeatable INPUT (type 7, BOT), ARG3 OUTPUT (type 7, DIV).
/// </summary>
/// <param name="populatedSlotCount">Number of populated argument slots in the connection string input.</param>
/// <returns>Argument layout for the calc.</returns>
public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
{
    return Validate(populatedSlotCount, new[]
    {
        new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Distinguished, "dividend", "TOP"),
        new ArgumentSlot(2, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Repeatable,  "divisor",  "BOT"),
        new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed,       "quotient", "DIV"),
    });
}

/// <summary>
/// Processes measurements according to the SCADA calc equation.
/// </summary>
/// <param name="measurements">Measurements to be processed.</param>
protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
{
    MeasurementKey topKey = InputMeasurementKeys[0];
    MeasurementKey botKey = InputMeasurementKeys[1];

    double value;

    // If either operand has no latest value the quotient is zero.
    if (!HasLatestMeasurement(topKey) || !HasLatestMeasurement(botKey))
    {
        value = 0.0D;
    }
    else
    {
        double topValue = LatestMeasurements[topKey];
        double botValue = LatestMeasurements[botKey];

        // Threshold guard against a near-zero divisor
        bool degenerate = botValue == 0.0D || botValue is > -1E-34D and < 1E-34D;

        value = degenerate ? 0.0d : topValue / botValue;
    }

    // No quality flags are passed, so a zero quotient from a degenerate divisor is published
    // without being marked bad.
    PublishResult(value);
}

#endregion
}
