using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex;

/// <summary>
/// Publishes zero-valued samples on a fixed schedule for each constant measurement so that any
/// downstream Adder that consumes the constant value reads the latest sample and applies its
/// own offset. A measurement is treated as constant when its metadata Description contains
/// the substring <c> constant </c>.
/// </summary>
[Description("Prirero SCADA Calc CONSTANT_PUBLISHER: Publishes a zero-valued sample on a schedule for each configured constant measurement so Adder-applied routing yields the constant value downstream.")]
public class ConstantPublisher : SCADACalcBase
{
#region [ Members ]

/// <summary>
/// Defines the default publish interval in milliseconds.
/// </summary>
public const int DefaultScheduleInterval = 60000;

#endregion

#region [ Properties ]

/// <summary>
/// Gets the EMS name of the SCADA calc.
/// </summary>
public override IReadOnlyList<string> EMSNames => new[]
{
    "CONSTANT_PUBLISHER"
};

/// <summary>
/// Gets the minimum total argument count of the SCADA calc (ST+III+OOO).
/// </summary>
public override int MinimumArgumentCount => 0;

/// <summary>
/// Gets the maximum total argument count of the SCADA calc (ST+III+OOO).
/// </summary>
public override int MaximumArgumentCount => 0;

/// <summary>
/// Gets the argument layout for the supplied populated slot count. The template is empty (no fixed argument slots).
/// </summary>
/// <param name="populatedSlotCount">Number of populated argument slots in the connection string input.</param>
/// <returns>Argument layout for the calc.</returns>
public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
{
    // An empty template with zero minimum and maximum counts means no argument slots are accepted;
    // outputs come only from the singleton connection-string filter.
    return Validate(populatedSlotCount, Array.Empty<ArgumentSlot>());
}

/// <summary>
/// Gets flag indicating if this SCADA calc adapter is singleton, i.e., only one instance of
/// this adapter may be created in the action adapter collection. One instance lists all
/// constants and publishes them on a single shared schedule.
/// </summary>
public override bool IsSingleton => true;

/// <summary>
/// Gets singleton connection-string template for the CONSTANT_PUBLISHER chain. Constants are
/// selected by their metadata Description containing ' constant '.
/// </summary>
public override string SingletonConnectionStringTemplate =>
    $"OutputMeasurements={{FILTER ActiveMeasurements WHERE Description LIKE '% constant %'}}; " +
    $"EvaluationMode=Scheduled; ScheduleInterval={DefaultScheduleInterval}; UseLocalClockAsRealTime=true";

/// <summary>
/// Validates the argument layout after parsing. CONSTANT_PUBLISHER requires at least one output
/// measurement and checks the signal type of every output measurement.
/// </summary>
protected override void ValidateArgumentLayout()
{
    // A filter that matches no constants leaves no outputs, and this check stops such an instance.
    if (OutputMeasurements == null || OutputMeasurements.Length < 1)
        throw new InvalidOperationException("At least one output measurement must be defined for the calculation.");

    foreach (SignalType signalType in OutputMeasurementTypes)
    {
        // Every published sample is an analog zero, so any non-analog output is refused.
        if (signalType != SignalType.ALOG)
            throw new InvalidOperationException("All output measurements must be of type ALOG.");
    }
}

#endregion

#region [ Methods ]

/// <summary>
/// Initializes the SCADA calc by forcing Scheduled evaluation mode with the default publish
/// interval and verifying that every wired output measurement carries the constant
/// classifier substring in its metadata Description.
/// </summary>
public override void Initialize()
{
    // Mode and interval are set before the base call so that its setup sees Scheduled evaluation
    // at the default interval, whatever the connection string says.
    EvaluationMode = EvaluationMode.Scheduled;
    ScheduleInterval = DefaultScheduleInterval;
    base.Initialize();

    // Each output must carry the constant marker in its Description; this repeats the filter test
    // so hand-wired outputs cannot slip through.
    foreach (MeasurementKey outputKey in OutputMeasurements.Select(measurement => measurement.Key))
    {
        if (!IsConstantMeasurement(outputKey))
            throw new InvalidOperationException($"Output measurement '{outputKey}' is not marked as a constant — metadata Description must contain ' constant '.");
    }
}

/// <summary>
/// Called on each publish interval. Publishes a zero-valued sample on every constant output
/// measurement so downstream Adder chains consuming the constant value read a fresh sample.
/// </summary>
protected override void OnProcessScheduledEvent()
{
    // One sample per output is built in output order and sent as a single batch.
    IMeasurement[] heartbeats = new IMeasurement[OutputMeasurements.Length];

    for (int i = 0; i < OutputMeasurements.Length; i++)
    {
        // The value is always 0.0 and the time is the adapter's real time, with Normal flags, so
        // consumers see a fresh good sample each interval.
        Measurement heartbeat = Measurement.Clone(OutputMeasurements[i], 0.0D, RealTime);
        heartbeat.StateFlags = MeasurementStateFlags.Normal;
        heartbeats[i] = heartbeat;
    }

    OnNewMeasurements(heartbeats);
}

#endregion
}
