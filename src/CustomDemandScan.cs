using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex;

/// <summary>
/// Prirero SCADA Calc: Emit scan-trigger pulse when ARG1 changes state and is good.
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_DEMAND_SCAN (VRTU, VADS): Emit scan-trigger pulse when ARG1 changes state and is good.")]
public class CustomDemandScan : SCADACalcBase
{
#region [ Members ]

/// <summary>
/// Defines the name of the additional scan-trigger output parameter, which has no argument slot.
/// </summary>
internal const string ScanTriggerName = "scan_trigger";

private double m_previousValue;
private bool m_hasPreviousValue;

#endregion

#region [ Properties ]

/// <summary>
/// Gets the EMS name of the SCADA calc.
/// </summary>
public override IReadOnlyList<string> EMSNames => new[]
{
    "VADS", "VRTU"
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
/// Gets the additional output parameter <c>scan_trigger</c>, which is published without a
/// corresponding argument slot.
/// </summary>
public override IReadOnlyList<AdditionalParameter> AdditionalParameters => new[]
{
    new AdditionalParameter(ScanTriggerName, SlotDirection.Output, SignalType.DIGI, 0)
};

/// <summary>
/// Initializes the SCADA calc.
/// </summary>
public override void Initialize()
{
    base.Initialize();

    if (HasPersistedValue(nameof(m_previousValue)))
    {
        m_previousValue = GetPersistedValue(nameof(m_previousValue), SCADAHelpers.AnalogNullSentinel);
        m_hasPreviousValue = true;
    }
}

/// <summary>
/// Gets the argument layout for the supplied populated slot count.
/// Template: ARG1 INPUT (signal type 7, short: TRIG), ARG2 INPUT (signal type 7, short: TG1), ARG3 INPUT (signal type 7, short: TG2).
/// </summary>
/// <param name="populatedSlotCount">Number of populated argument slots in the connection string input.</param>
/// <returns>Argument layout for the calc.</returns>
public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
{
    return Validate(populatedSlotCount, new[]
    {
        new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "trigger",      "TRIG"),
        new ArgumentSlot(2, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "target_id_1", "TG1"),
        new ArgumentSlot(3, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "target_id_2", "TG2"),
    });
}

/// <summary>
/// Processes measurements according to the SCADA calc equation.
/// </summary>
/// <param name="measurements">Measurements to be processed.</param>
protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
{
    MeasurementKey key = InputMeasurementKeys[0];

    // Only evaluate when the trigger measurement is part of this batch
    bool found = false;

    foreach (IMeasurement measurement in measurements)
    {
        if (measurement.Key == key)
        {
            found = true;
            break;
        }
    }

    // Batches that do not contain the trigger are ignored, so changes to the target inputs alone
    // never fire. A null trigger is ignored too, so it never becomes the baseline.
    if (!found || IsAnalogNull(key))
        return;

    double trigger = GetValue(key);

    // Establish the "previous" baseline on first encounter without publishing.
    // State persisted so restart preserves the baseline.
    if (!m_hasPreviousValue)
    {
        m_previousValue = trigger;
        m_hasPreviousValue = true;
        SetPersistedValue(nameof(m_previousValue), m_previousValue);
        return;
    }

    // Any exact difference counts as a change; there is no deadband.
    bool changed = trigger != m_previousValue;

    // Update baseline AFTER comparison so the next call sees this sample as the new "previous".
    m_previousValue = trigger;

    // Persistence happens only on change, since an unchanged value leaves the saved baseline
    // correct.
    if (changed)
        SetPersistedValue(nameof(m_previousValue), m_previousValue);

    if (!changed)
        return;

    // Only fire when the trigger quality is good.
    if (IsQualityGarbage(key) || IsQualitySuspect(key))
        return;

    // Only a pulse is published; nothing here publishes a reset.
    PublishResult(SCADAHelpers.BuildStatus(true, false));
}

#endregion
}
