// Stand-in for GSF: the metadata lookups of GSF.TimeSeries.Data that the SeldeRex adapters call.
using System;
using System.Data;
using System.Linq;
using GSF.Units.EE;

namespace GSF.TimeSeries.Data;

/// <summary>
/// Defines lookups in measurement metadata.
/// </summary>
public static class DataSourceLookups
{
    /// <summary>
    /// Gets the metadata row of a signal.
    /// </summary>
    /// <param name="dataSource">Metadata to look in.</param>
    /// <param name="signalID">Unique identifier of the signal (SignalID column).</param>
    /// <param name="tableName">Table to look in.</param>
    /// <returns>The signal's row, or <c>null</c> when there is none.</returns>
    public static DataRow LookupMetadata(this DataSet dataSource, Guid signalID, string tableName = "ActiveMeasurements") =>
        dataSource?.Tables[tableName]?.Rows.Cast<DataRow>().FirstOrDefault(row => Guid.TryParse(row["SignalID"].ToString(), out Guid rowID) && rowID == signalID);

    /// <summary>
    /// Gets the signal type (SignalType column) of each key, in the same order.
    /// </summary>
    /// <param name="dataSource">Metadata to look in.</param>
    /// <param name="keys">Keys of the signals.</param>
    /// <param name="tableName">Table to look in.</param>
    /// <returns>One signal type per key; <see cref="SignalType.NONE"/> where the metadata gives none.</returns>
    public static SignalType[] GetSignalTypes(this DataSet dataSource, MeasurementKey[] keys, string tableName = "ActiveMeasurements") =>
        (keys ?? []).Select(key => dataSource.LookupMetadata(key.SignalID, tableName) is DataRow row && Enum.TryParse(row["SignalType"].ToString(), true, out SignalType signalType) ? signalType : SignalType.NONE).ToArray();

    /// <summary>
    /// Gets the signal type (SignalType column) of each measurement, in the same order.
    /// </summary>
    /// <param name="dataSource">Metadata to look in.</param>
    /// <param name="measurements">Measurements of the signals.</param>
    /// <param name="tableName">Table to look in.</param>
    /// <returns>One signal type per measurement; <see cref="SignalType.NONE"/> where the metadata gives none.</returns>
    public static SignalType[] GetSignalTypes(this DataSet dataSource, IMeasurement[] measurements, string tableName = "ActiveMeasurements") =>
        dataSource.GetSignalTypes(measurements?.Select(measurement => measurement.Key).ToArray(), tableName);
}
