using System;
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex;

/// <summary>
/// Prirero SCADA Calc: Deadman monitor for remote-computer control signal.
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_DEADMAN_MONITOR (DMA): Deadman monitor for remote-computer control signal.")]
public class CustomDeadmanMonitor : SCADACalcBase
{
#region [ Members ]

/// <summary>
/// These fields are persisted, so the baseline and cycle count survive restarts.
/// </summary>
private double m_previousDeadman;
private bool m_hasPreviousDeadman;
private double m_noChangeCycles;

#endregion

#region [ Properties ]

/// <summary>
/// Gets or sets the evaluation mode. Defaults to <see cref="EvaluationMode.Scheduled"/> because
/// the no-change cycle counting runs on a fixed cadence.
/// </summary>
public override EvaluationMode EvaluationMode { get; set; } = EvaluationMode.Scheduled;

/// <summary>
/// Gets the EMS name of the SCADA calc.
/// </summary>
public override IReadOnlyList<string> EMSNames => new[]
{
    "DMA"
};

/// <summary>
/// Gets the minimum total argument count of the SCADA calc (ST+III+OOO).
/// </summary>
public override int MinimumArgumentCount => 8;

/// <summary>
/// Gets the maximum total argument count of the SCADA calc (ST+III+OOO).
/// </summary>
public override int MaximumArgumentCount => 8;

#endregion

#region [ Methods ]

/// <summary>
/// Gets the argument layout for the supplied populated slot count.
/// Template: ARG1 INPUT (signal type 7, short: CLK), ARG2 OUTPUT (signal type 7, short: PREV),
/// ARG3 INPUT (signal type 7, short: DLTA), ARG4 OUTPUT (signal type 7, short: CNT),
/// ARG5 INPUT (signal type 7, short: CYCS), ARG6 INPUT (signal type 7, short: RAWR),
/// ARG7 OUTPUT (signal type 9, short: ALM), ARG8 OUTPUT (signal type 7, short: REQ).
/// </summary>
/// <param name="populatedSlotCount">Number of populated argument slots in the connection string input.</param>
/// <returns>Argument layout for the calc.</returns>
public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
{
    return Validate(populatedSlotCount, new[]
    {
        new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "deadman",          "CLK"),
        new ArgumentSlot(2, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "previous_deadman", "PREV"),
        new ArgumentSlot(3, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "required_change",  "DLTA"),
        new ArgumentSlot(4, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "cycle_count",      "CNT"),
        new ArgumentSlot(5, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "max_cycles",       "CYCS"),
        new ArgumentSlot(6, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "operative",        "RAWR"),
        new ArgumentSlot(7, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "alarm",            "ALM"),
        new ArgumentSlot(8, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "resultant",        "REQ"),
    });
}

/// <summary>
/// Initializes the SCADA calc.
/// </summary>
public override void Initialize()
{
    // Scheduled mode and a 60-second interval are forced before the base call, so each cycle is
    // one minute.
    EvaluationMode = EvaluationMode.Scheduled;
    ScheduleInterval = 60000;
    base.Initialize();

    // The previous value and count are restored only when a saved baseline exists; otherwise the
    // first cycle has no baseline.
    if (HasPersistedValue(nameof(m_previousDeadman)))
    {
        m_previousDeadman = GetPersistedValue(nameof(m_previousDeadman), SCADAHelpers.AnalogNullSentinel);
        m_noChangeCycles = GetPersistedValue(nameof(m_noChangeCycles), 0.0d);
        m_hasPreviousDeadman = true;
    }
}

/// <summary>
/// Processes scheduled events: counts cycles without a sufficient deadman change and raises
/// the alarm once the maximum cycle count is reached. State is persisted across restarts.
/// </summary>
protected override void OnProcessScheduledEvent()
{
    MeasurementKey deadmanKey = InputMeasurementKeys[0];
    // Input indexes skip the output slots: 0 is deadman, 1 required change, 2 max cycles, 3
    // operative.
    double requiredChange = GetValue(InputMeasurementKeys[1]);
    double maxCycles = GetValue(InputMeasurementKeys[2]);
    double operative = GetValue(InputMeasurementKeys[3]);
    double deadmanValue = GetValue(deadmanKey);
    bool unreliable = IsTelemetryFailed(deadmanKey) || IsOld(deadmanKey);
    bool deadmanChanged = m_hasPreviousDeadman && Math.Abs(deadmanValue - m_previousDeadman) >= requiredChange;

    bool okay;
    MeasurementStateFlags alarmFlags = MeasurementStateFlags.Normal;

    // An unreliable signal, a missing baseline or too small a change each count as a no-change
    // cycle.
    if (unreliable || !m_hasPreviousDeadman || !deadmanChanged)
    {
        // Once the count reaches max cycles it stops growing and the alarm stays raised until a
        // real change resets it; with max 3 the fourth stale cycle alarms.
        if (m_noChangeCycles >= maxCycles)
        {
            okay = false;
            alarmFlags = MeasurementStateFlags.BadData;
        }
        else
        {
            m_noChangeCycles++;
            okay = true;
        }
    }
    else
    {
        m_noChangeCycles = 0.0d;
        okay = true;
    }

    // The baseline is updated even for unreliable samples, so the next change is measured from the
    // latest reading.
    m_previousDeadman = deadmanValue;
    m_hasPreviousDeadman = true;
    SetPersistedValue(nameof(m_previousDeadman), m_previousDeadman);
    SetPersistedValue(nameof(m_noChangeCycles), m_noChangeCycles);

    // Outputs go in slot order: previous deadman, count, alarm status, then the operative value
    // flagged as bad data while alarmed.
    PublishResults((deadmanValue, null), (m_noChangeCycles, null), (SCADAHelpers.BuildStatus(okay, false), null), (operative, alarmFlags));
}

#endregion
}
