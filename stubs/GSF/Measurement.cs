// Stand-in for GSF: the measurement types of GSF.TimeSeries that the SeldeRex adapters and their host use.
using System;

namespace GSF.TimeSeries;

/// <summary>
/// Represents one time-stamped value of a signal.
/// </summary>
public interface IMeasurement
{
    /// <summary>
    /// Gets the key of the measurement's signal.
    /// </summary>
    MeasurementKey Key { get; }

    /// <summary>
    /// Gets or sets the raw value.
    /// </summary>
    double Value { get; set; }

    /// <summary>
    /// Gets the value with the signal's <see cref="MeasurementMetadata.Multiplier"/> and
    /// <see cref="MeasurementMetadata.Adder"/> applied.
    /// </summary>
    double AdjustedValue { get; }

    /// <summary>
    /// Gets the time of the value.
    /// </summary>
    Ticks Timestamp { get; }

    /// <summary>
    /// Gets the quality state of the value.
    /// </summary>
    MeasurementStateFlags StateFlags { get; }
}

/// <summary>
/// Represents one time-stamped value of a signal.
/// </summary>
public class Measurement : IMeasurement
{
    /// <inheritdoc/>
    public MeasurementKey Key { get; set; } = MeasurementKey.Undefined;

    /// <inheritdoc/>
    public double Value { get; set; }

    /// <inheritdoc/>
    public double AdjustedValue => Value * Key.Metadata.Multiplier + Key.Metadata.Adder;

    /// <inheritdoc/>
    public Ticks Timestamp { get; set; }

    /// <inheritdoc/>
    public MeasurementStateFlags StateFlags { get; set; }

    /// <summary>
    /// Creates a copy of <paramref name="source"/>, with its key and state flags, carrying a new
    /// value and timestamp.
    /// </summary>
    /// <param name="source">Measurement to copy.</param>
    /// <param name="value">Value of the copy.</param>
    /// <param name="timestamp">Timestamp of the copy.</param>
    /// <returns>The copy.</returns>
    public static Measurement Clone(IMeasurement source, double value, Ticks timestamp) =>
        new() { Key = source.Key, Value = value, Timestamp = timestamp, StateFlags = source.StateFlags };
}

/// <summary>
/// Defines the quality state of a measurement's value.
/// </summary>
[Flags]
public enum MeasurementStateFlags : uint
{
    /// <summary>No quality issue.</summary>
    Normal = 0,

    /// <summary>The value is bad.</summary>
    BadData = 1 << 0,

    /// <summary>The value is suspect.</summary>
    SuspectData = 1 << 1,

    /// <summary>The value stayed the same for too long.</summary>
    FlatlineAlarm = 1 << 2,

    /// <summary>The value was received already marked bad.</summary>
    ReceivedAsBad = 1 << 3,

    /// <summary>The value is above its high warning limit.</summary>
    WarningHigh = 1 << 4,

    /// <summary>The value is below its low warning limit.</summary>
    WarningLow = 1 << 5,

    /// <summary>The value is out of its measurable range.</summary>
    OverRangeError = 1 << 6,

    /// <summary>The measuring device reported an error.</summary>
    MeasurementError = 1 << 7,

    /// <summary>The timestamp is bad.</summary>
    BadTime = 1 << 8,

    /// <summary>The timestamp is suspect.</summary>
    SuspectTime = 1 << 9
}
