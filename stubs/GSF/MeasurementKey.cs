// Stand-in for GSF: the measurement key and metadata of GSF.TimeSeries, one shared key per signal.
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Globalization;

namespace GSF.TimeSeries;

/// <summary>
/// Identifies a signal. There is one instance per signal, so keys can be compared by reference.
/// </summary>
public class MeasurementKey
{
    private static readonly ConcurrentDictionary<Guid, MeasurementKey> s_keys = new();

    private readonly string m_id;

    private MeasurementKey(Guid signalID, string id)
    {
        SignalID = signalID;
        m_id = id;
    }

    /// <summary>
    /// Gets the key of no known signal.
    /// </summary>
    public static MeasurementKey Undefined { get; } = new(Guid.Empty, "_:0");

    /// <summary>
    /// Gets the unique identifier of the signal.
    /// </summary>
    public Guid SignalID { get; }

    /// <summary>
    /// Gets the metadata of the signal.
    /// </summary>
    public MeasurementMetadata Metadata { get; private set; } = new();

    /// <summary>
    /// Gets the key as <c>SOURCE:ID</c>.
    /// </summary>
    public override string ToString() => m_id;

    /// <summary>
    /// Gets the shared key of the signal of an ActiveMeasurements row, taking its metadata from
    /// the row's PointTag, Adder and Multiplier columns.
    /// </summary>
    internal static MeasurementKey LookUpOrCreate(DataRow row)
    {
        MeasurementKey key = s_keys.GetOrAdd(Guid.Parse(row["SignalID"].ToString()), signalID => new MeasurementKey(signalID, row["ID"].ToString()));

        key.Metadata = new MeasurementMetadata
        {
            TagName = row["PointTag"].ToString(),
            Adder = ReadNumber(row, "Adder", 0.0D),
            Multiplier = ReadNumber(row, "Multiplier", 1.0D)
        };

        return key;
    }

    private static double ReadNumber(DataRow row, string column, double defaultValue) =>
        row.Table.Columns.Contains(column) && double.TryParse(row[column].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : defaultValue;
}

/// <summary>
/// Represents the metadata of a signal.
/// </summary>
public class MeasurementMetadata
{
    /// <summary>
    /// Gets the point tag of the signal.
    /// </summary>
    public string TagName { get; init; }

    /// <summary>
    /// Gets the offset added to a value after <see cref="Multiplier"/>.
    /// </summary>
    public double Adder { get; init; }

    /// <summary>
    /// Gets the factor a value is multiplied by.
    /// </summary>
    public double Multiplier { get; init; } = 1.0D;
}
