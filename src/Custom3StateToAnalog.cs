using System;
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex;

/// <summary>
/// Prirero SCADA Calc: Set an analog to the value of a 3-state point.
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_3_STATE_TO_ANALOG (3TOA): Set an analog to the value of a 3-state point.")]
public class Custom3StateToAnalog : SCADACalcBase
{
#region [ Properties ]

/// <summary>
/// Gets the EMS name of the SCADA calc.
/// </summary>
public override IReadOnlyList<string> EMSNames => new[]
{
    "3TOA"
};

/// <summary>
/// Gets the minimum total argument count of the SCADA calc (ST+III+OOO).
/// </summary>
public override int MinimumArgumentCount => 2;

/// <summary>
/// Gets the maximum total argument count of the SCADA calc (ST+III+OOO).
/// </summary>
public override int MaximumArgumentCount => 2;

#endregion

#region [ Methods ]

/// <summary>
/// Gets the argument layout for the supplied populated slot count.
/// Template: ARG1 INPUT (signal type 9, short: 3TOA), ARG2 OUTPUT (signal type 7, short: ALOG).
/// </summary>
/// <param name="populatedSlotCount">Number of populated argument slots in the connection string input.</param>
/// <returns>Argument layout for the calc.</returns>
public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
{
    return Validate(populatedSlotCount, new[]
    {
        new ArgumentSlot(1, SlotDirection.Input,  SignalType.DIGI, SlotArityRole.Fixed, "status", "3TOA"),
        new ArgumentSlot(2, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "analog", "ALOG"),
    });
}

/// <summary>
/// Initializes the SCADA calc.
/// </summary>
public override void Initialize()
{
    base.Initialize();

    // The input must be concatenated because the two status bits below are read from one combined
    // status.
    if (!IsConcatenatedMeasurement(InputMeasurementKeys[0]))
        throw new InvalidOperationException("Input measurement must be a concatenated measurement with two digital bits representing the 3-state point.");
}

/// <summary>
/// Processes measurements according to the SCADA calc equation.
/// </summary>
/// <param name="measurements">Measurements to be processed.</param>
protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
{
    ushort status = GetStatus(InputMeasurementKeys[0]);
    bool s = SCADAHelpers.HasSBit(status);
    bool x = SCADAHelpers.HasXBit(status);
    // S counts as 2 and X as 1, so the output is 0 to 3; S alone gives 2, both give 3.
    double value = s ? (x ? 3 : 2) : (x ? 1 : 0);

    // The result is always published with Normal flags, whatever the input quality.
    PublishResult(value, MeasurementStateFlags.Normal, 0);
}

#endregion
}
