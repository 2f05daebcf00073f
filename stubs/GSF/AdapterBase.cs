// Stand-in for GSF: the adapter base of GSF.TimeSeries.Adapters that the SeldeRex adapters build on.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GSF.Diagnostics;
using GSF.TimeSeries.Data;

namespace GSF.TimeSeries.Adapters;

/// <summary>
/// Represents an adapter that a host loads with a connection string and measurement metadata.
/// </summary>
public abstract class AdapterBase : IDisposable
{
    private string m_connectionString;

    /// <summary>
    /// Raised with the text of a status message.
    /// </summary>
    public event EventHandler<string> StatusMessage;

    /// <summary>
    /// Raised with an exception met while processing.
    /// </summary>
    public event EventHandler<Exception> ProcessException;

    /// <summary>
    /// Gets or sets the name of the adapter instance.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the measurement metadata, an ActiveMeasurements table among others.
    /// </summary>
    public DataSet DataSource { get; set; }

    /// <summary>
    /// Gets or sets the connection string, <c>key=value</c> pairs separated by <c>;</c>, where a
    /// value in braces may hold <c>;</c> itself; setting it fills <see cref="Settings"/>.
    /// </summary>
    public string ConnectionString
    {
        get => m_connectionString;
        set
        {
            m_connectionString = value;
            Settings = ParseKeyValuePairs(value ?? "");
        }
    }

    /// <summary>
    /// Gets the settings of the connection string, with keys matched without regard to case.
    /// </summary>
    public Dictionary<string, string> Settings { get; private set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets or sets the keys of the measurements the adapter takes in.
    /// </summary>
    public virtual MeasurementKey[] InputMeasurementKeys { get; set; }

    /// <summary>
    /// Gets or sets the measurements the adapter publishes.
    /// </summary>
    public virtual IMeasurement[] OutputMeasurements { get; set; }

    /// <summary>
    /// Gets the number of measurements processed so far.
    /// </summary>
    public long ProcessedMeasurements { get; protected set; }

    /// <summary>
    /// Gets whether the adapter can process measurements over a past time range.
    /// </summary>
    public abstract bool SupportsTemporalProcessing { get; }

    /// <summary>
    /// Gets the detailed status of the adapter.
    /// </summary>
    public virtual string Status
    {
        get
        {
            StringBuilder status = new();

            status.AppendLine($"              Adapter name: {Name}");
            status.AppendLine($"    Processed measurements: {ProcessedMeasurements:N0}");
            status.AppendLine($"        Input measurements: {InputMeasurementKeys?.Length ?? 0:N0}");
            status.AppendLine($"       Output measurements: {OutputMeasurements?.Length ?? 0:N0}");

            return status.ToString();
        }
    }

    /// <summary>
    /// Initializes the adapter: reads <see cref="InputMeasurementKeys"/> and
    /// <see cref="OutputMeasurements"/> from <see cref="Settings"/>.
    /// </summary>
    public virtual void Initialize()
    {
        if (Settings.TryGetValue(nameof(InputMeasurementKeys), out string setting))
            InputMeasurementKeys = ParseInputMeasurementKeys(DataSource, true, setting);

        if (Settings.TryGetValue(nameof(OutputMeasurements), out setting))
            OutputMeasurements = ParseOutputMeasurements(DataSource, true, setting);
    }

    /// <summary>
    /// Starts the adapter; the base adapter has nothing to start.
    /// </summary>
    public virtual void Start()
    {
    }

    /// <summary>
    /// Stops the adapter; the base adapter has nothing to stop.
    /// </summary>
    public virtual void Stop()
    {
    }

    /// <summary>
    /// Gets a one-line status of the adapter.
    /// </summary>
    /// <param name="maxLength">Number of characters available.</param>
    /// <returns>The status, centered within <paramref name="maxLength"/> characters.</returns>
    public virtual string GetShortStatus(int maxLength) =>
        $"Processed {ProcessedMeasurements:N0} measurements so far...".CenterText(maxLength);

    /// <summary>
    /// Releases the adapter.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the adapter's resources.
    /// </summary>
    /// <param name="disposing"><c>true</c> to release managed resources as well.</param>
    protected virtual void Dispose(bool disposing)
    {
    }

    /// <summary>
    /// Raises <see cref="StatusMessage"/>.
    /// </summary>
    /// <param name="level">Level of the message.</param>
    /// <param name="status">Text of the message.</param>
    /// <param name="eventName">Name of the event the message tells of, if any.</param>
    /// <param name="flags">Flags that qualify the message.</param>
    protected void OnStatusMessage(MessageLevel level, string status, string eventName = null, MessageFlags flags = MessageFlags.None) =>
        StatusMessage?.Invoke(this, $"[{level}] {status}");

    /// <summary>
    /// Raises <see cref="ProcessException"/>.
    /// </summary>
    /// <param name="level">Level of the exception.</param>
    /// <param name="exception">Exception met while processing.</param>
    protected void OnProcessException(MessageLevel level, Exception exception) =>
        ProcessException?.Invoke(this, exception);

    /// <summary>
    /// Parses measurement keys from <c>;</c>-separated items, kept in the order listed: a
    /// <c>FILTER ActiveMeasurements WHERE &lt;expression&gt;</c> (the matching rows), a Guid
    /// (SignalID), a <c>SOURCE:ID</c> key (ID) or a point tag (PointTag). An item that places no
    /// measurement gives <see cref="MeasurementKey.Undefined"/>.
    /// </summary>
    /// <param name="dataSource">Metadata holding the ActiveMeasurements table.</param>
    /// <param name="allowSelect">Kept for the callers' form; FILTER items are always allowed.</param>
    /// <param name="value">Items to parse.</param>
    /// <returns>Parsed keys.</returns>
    public static MeasurementKey[] ParseInputMeasurementKeys(DataSet dataSource, bool allowSelect, string value)
    {
        List<MeasurementKey> keys = new();
        DataTable activeMeasurements = dataSource.Tables["ActiveMeasurements"];

        foreach (string item in value.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            Match filter = Regex.Match(item, @"^FILTER\s+(\w+)\s+WHERE\s+(.+)$", RegexOptions.IgnoreCase);

            if (filter.Success)
            {
                keys.AddRange(dataSource.Tables[filter.Groups[1].Value].Select(filter.Groups[2].Value).Select(MeasurementKey.LookUpOrCreate));
                continue;
            }

            string column = item.Contains(':') ? "ID" : "PointTag";

            DataRow row = Guid.TryParse(item, out Guid signalID)
                ? dataSource.LookupMetadata(signalID)
                : activeMeasurements.Rows.Cast<DataRow>().FirstOrDefault(candidate => string.Equals(candidate[column].ToString(), item, StringComparison.OrdinalIgnoreCase));

            keys.Add(row is null ? MeasurementKey.Undefined : MeasurementKey.LookUpOrCreate(row));
        }

        return keys.ToArray();
    }

    /// <summary>
    /// Parses output measurements from the same items as <see cref="ParseInputMeasurementKeys"/>.
    /// </summary>
    /// <param name="dataSource">Metadata holding the ActiveMeasurements table.</param>
    /// <param name="allowSelect">Kept for the callers' form; FILTER items are always allowed.</param>
    /// <param name="value">Items to parse.</param>
    /// <returns>One measurement per parsed key.</returns>
    public static IMeasurement[] ParseOutputMeasurements(DataSet dataSource, bool allowSelect, string value) =>
        ParseInputMeasurementKeys(dataSource, allowSelect, value).Select(key => (IMeasurement)new Measurement { Key = key }).ToArray();

    private static Dictionary<string, string> ParseKeyValuePairs(string connectionString)
    {
        Dictionary<string, string> settings = new(StringComparer.OrdinalIgnoreCase);
        int depth = 0, start = 0;

        for (int i = 0; i <= connectionString.Length; i++)
        {
            // A ';' inside braces belongs to the value; the end of the string closes the last pair.
            if (i < connectionString.Length)
            {
                char c = connectionString[i];
                depth += c == '{' ? 1 : c == '}' ? -1 : 0;

                if (c != ';' || depth > 0)
                    continue;
            }

            string pair = connectionString[start..i];
            int separator = pair.IndexOf('=');
            start = i + 1;

            if (separator < 0)
                continue;

            string value = pair[(separator + 1)..].Trim();

            if (value.StartsWith('{') && value.EndsWith('}'))
                value = value[1..^1].Trim();

            settings[pair[..separator].Trim()] = value;
        }

        return settings;
    }
}

/// <summary>
/// Defines extension methods for adapters.
/// </summary>
public static class AdapterBaseExtensions
{
    /// <summary>
    /// Gets the keys of the adapter's output measurements.
    /// </summary>
    /// <param name="adapter">Adapter whose output keys to get.</param>
    /// <returns>Keys of <see cref="AdapterBase.OutputMeasurements"/>, empty when there are none.</returns>
    public static MeasurementKey[] OutputMeasurementKeys(this AdapterBase adapter) =>
        adapter.OutputMeasurements?.Select(measurement => measurement.Key).ToArray() ?? [];
}

/// <summary>
/// Marks a property that can be set through the connection string.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ConnectionStringParameterAttribute : Attribute
{
}

/// <summary>
/// Names the editor a configuring host shows for a connection string property.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class CustomConfigurationEditorAttribute : Attribute
{
    /// <summary>
    /// Names the editor of a connection string property; only a configuring host reads it, so
    /// this stand-in keeps nothing.
    /// </summary>
    /// <param name="assemblyName">File name of the assembly that holds the editor.</param>
    /// <param name="typeName">Full name of the editor's type.</param>
    public CustomConfigurationEditorAttribute(string assemblyName, string typeName)
    {
    }
}
