using System;
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.TimeSeries.Adapters;

namespace SeldeRex;

/// <summary>
/// Represents a bit inverter which inverts specified bits on the values of all target input measurements.
/// </summary>
[Description("Bit Inverter: Inverts specified bits on all target input measurements.")]
public class BitInverter : FilterAdapterBase
{
/// <summary>
/// Defines the default value for the <see cref="ExecutionOrder"/> property.
/// </summary>
public const int DefaultExecutionOrder = 0;

/// <summary>
/// Gets or sets value that determines the order in which filter adapters are executed.
/// </summary>
[ConnectionStringParameter]
[Description("Defines the value that determines the order in which filter adapters are executed.")]
[DefaultValue(DefaultExecutionOrder)]
public override int ExecutionOrder { get; set; }

/// <summary>
/// Gets or sets bits which should be inverted, e.g. 1 for bit 01, 2 for bit 10, 3 for bits 11, etc.
/// </summary>
[ConnectionStringParameter]
[Description("Defines bits which should be inverted, e.g., 1 for bit 01, 2 for bit 10, 3 for bits 11, etc.")]
public int TargetBits { get; set; }

/// <summary>
/// Gets flag indicating if this <see cref="BitInverter"/> supports temporal processing.
/// </summary>
public override bool SupportsTemporalProcessing => false;

/// <summary>
/// Initializes <see cref="BitInverter"/> based on implementation specific connection string parameters.
/// </summary>
public override void Initialize()
{
// The base call runs first so Settings holds the parsed connection string before it is read below.
base.Initialize();

// ExecutionOrder falls back to its default when absent or unparsable, but TargetBits has no
// default and a missing or non-integer value stops initialization.
Dictionary<string, string> settings = Settings;

// Parse execution order
ExecutionOrder = settings.TryGetValue(nameof(ExecutionOrder), out string setting) && int.TryParse(setting, out int value) ? value : DefaultExecutionOrder;

// Lookup required bits to be inverted
if (settings.TryGetValue(nameof(TargetBits), out setting))
{
// Parse specified bits to invert
if (int.TryParse(setting, out value))
TargetBits = value;
else
throw new InvalidOperationException($"Failed to parse specified \"{nameof(TargetBits)}\" property value \"{setting}\" as an integer. Cannot initialize \"{nameof(BitInverter)}\" adapter.");
}
else
{
// Input bits to invert is a required parameter
throw new InvalidOperationException($"Value for \"{nameof(TargetBits)}\" property was not defined. Cannot initialize \"{nameof(BitInverter)}\" adapter.");
}
}

/// <summary>
/// Provides new measurements for <see cref="BitInverter"/> to process.
/// </summary>
/// <param name="measurements">Measurements for adapter to process</param>
protected override void ProcessMeasurements(IEnumerable<IMeasurement> measurements)
{
// Invert specified bits for each target input measurement
foreach (IMeasurement measurement in measurements)
measurement.Value = ((int)measurement.Value ^ TargetBits);
}
}
