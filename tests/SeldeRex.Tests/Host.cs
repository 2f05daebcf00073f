using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using GSF.TimeSeries;
using GSF.TimeSeries.Adapters;

namespace SeldeRex.Tests;

/// <summary>
/// Does the host's part for one adapter in a test: connection string and the example's
/// ActiveMeasurements -> Initialize -> Start -> batches of <c>TAG=VALUE[:FLAGS]</c> in -> what it
/// publishes out, written back in the same form.
/// </summary>
internal sealed class Host : IDisposable
{
    private static readonly DataSet s_metadata = ReadMetadata();
    private readonly List<IMeasurement> m_published = new();

    /// <summary>
    /// Creates, initializes and starts an adapter; a new unique name is used unless one is given.
    /// </summary>
    public Host(Type adapterType, string connectionString, string name = null)
    {
        Adapter = (AdapterBase)Activator.CreateInstance(adapterType);
        Adapter.Name = name ?? $"{adapterType.Name}-{Guid.NewGuid():N}";
        Adapter.DataSource = s_metadata;
        Adapter.ConnectionString = connectionString;

        if (Adapter is FacileActionAdapterBase calculation)
            calculation.NewMeasurements += (_, measurements) => { lock (m_published) m_published.AddRange(measurements); };

        Adapter.Initialize();
        Adapter.Start();
    }

    public AdapterBase Adapter { get; }

    /// <summary>
    /// Hands each <c>|</c>-separated batch in turn, timestamped <paramref name="timestamp"/> or now and
    /// routed as the host does (only the adapter's inputs, all when it has none, nothing when none
    /// is), and gives what each published (a filter: the batch as it then stands), <c>-</c> for nothing.
    /// </summary>
    public string Feed(string batches, DateTime? timestamp = null) =>
        string.Join(" | ", batches.Split('|').Select(batch =>
        {
            List<IMeasurement> measurements = batch.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(item => Parse(item, timestamp ?? DateTime.UtcNow)).ToList();
            List<IMeasurement> routed = Adapter.InputMeasurementKeys is { Length: > 0 } inputs ? measurements.Where(measurement => inputs.Contains(measurement.Key)).ToList() : measurements;
            int publishedBefore;

            lock (m_published)
                publishedBefore = m_published.Count;

            if (routed.Count > 0)
            {
                if (Adapter is FilterAdapterBase filter)
                    filter.HandleNewMeasurements(routed);
                else
                    ((FacileActionAdapterBase)Adapter).QueueMeasurementsForProcessing(routed);
            }

            if (Adapter is FilterAdapterBase)
                return Show(measurements);

            lock (m_published)
                return Show(m_published.Skip(publishedBefore));
        }));

    /// <summary>
    /// Waits for the first <paramref name="count"/> published measurements of scheduled runs.
    /// </summary>
    public string WaitFor(int count)
    {
        SpinWait.SpinUntil(() => { lock (m_published) return m_published.Count >= count; }, TimeSpan.FromSeconds(10));

        lock (m_published)
            return Show(m_published.Take(count));
    }

    public void Dispose()
    {
        Adapter.Stop();
        Adapter.Dispose();
    }

    private IMeasurement Parse(string item, DateTime timestamp)
    {
        string[] parts = item.Split('=', ':');

        return new Measurement
        {
            Key = AdapterBase.ParseInputMeasurementKeys(s_metadata, false, parts[0])[0],
            Value = double.Parse(parts[1], CultureInfo.InvariantCulture),
            Timestamp = timestamp,
            StateFlags = parts.Length > 2 ? Enum.Parse<MeasurementStateFlags>(parts[2]) : MeasurementStateFlags.Normal
        };
    }

    private static string Show(IEnumerable<IMeasurement> measurements)
    {
        string shown = string.Join(" ", measurements.Select(measurement =>
            $"{measurement.Key.Metadata.TagName}={measurement.AdjustedValue.ToString("G6", CultureInfo.InvariantCulture)}" +
            (measurement.StateFlags == MeasurementStateFlags.Normal ? "" : $":{measurement.StateFlags}".Replace(" ", ""))));

        return shown.Length > 0 ? shown : "-";
    }

    private static DataSet ReadMetadata()
    {
        string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ActiveMeasurements.csv"));
        DataTable table = new("ActiveMeasurements");

        foreach (string column in lines[0].Split(','))
            table.Columns.Add(column);

        foreach (string line in lines.Skip(1))
            table.Rows.Add(line.Split(','));

        DataSet metadata = new();
        metadata.Tables.Add(table);
        return metadata;
    }
}
