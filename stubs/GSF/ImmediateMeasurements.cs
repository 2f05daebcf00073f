// Stand-in for GSF: the latest-value cache of GSF.TimeSeries that the SeldeRex adapters read their inputs from.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace GSF.TimeSeries;

/// <summary>
/// Defines what a latest-value cache does with a measurement whose timestamp is outside the
/// lag/lead window.
/// </summary>
public enum TemporalOutlierOperation
{
    /// <summary>
    /// The measurement is not cached.
    /// </summary>
    Drop,

    /// <summary>
    /// The measurement is cached with <see cref="MeasurementStateFlags.BadTime"/> added.
    /// </summary>
    PublishWithBadState
}

/// <summary>
/// Represents a cache of the latest measurement of each signal.
/// </summary>
public class ImmediateMeasurements : IEnumerable<IMeasurement>
{
    private readonly ConcurrentDictionary<MeasurementKey, IMeasurement> m_measurements = new();

    /// <summary>
    /// Gets or sets the function that gives the time the lag/lead window is judged against.
    /// </summary>
    public Func<Ticks> RealTimeFunction { get; set; } = () => DateTime.UtcNow;

    /// <summary>
    /// Gets or sets how far, in seconds, a timestamp may lie before real time.
    /// </summary>
    public double LagTime { get; set; } = 1200.0D;

    /// <summary>
    /// Gets or sets how far, in seconds, a timestamp may lie after real time.
    /// </summary>
    public double LeadTime { get; set; } = 1200.0D;

    /// <summary>
    /// Gets or sets what is done with a measurement outside the lag/lead window.
    /// </summary>
    public TemporalOutlierOperation OutlierOperation { get; set; }

    /// <summary>
    /// Gets the latest adjusted value of <paramref name="key"/>, or NaN when none was received.
    /// </summary>
    /// <param name="key">Key of the signal.</param>
    public double this[MeasurementKey key] => m_measurements.TryGetValue(key, out IMeasurement measurement) ? measurement.AdjustedValue : double.NaN;

    /// <summary>
    /// Determines whether a measurement of <paramref name="key"/> is cached.
    /// </summary>
    /// <param name="key">Key of the signal.</param>
    /// <returns><c>true</c> when a measurement is cached; otherwise <c>false</c>.</returns>
    public bool HasMeasurementID(MeasurementKey key) => m_measurements.ContainsKey(key);

    /// <summary>
    /// Gets the latest measurement of <paramref name="key"/>, with its state flags, or <c>null</c>.
    /// </summary>
    /// <param name="key">Key of the signal.</param>
    /// <returns>The latest measurement, or <c>null</c> when none was received.</returns>
    public IMeasurement Measurement(MeasurementKey key) => m_measurements.TryGetValue(key, out IMeasurement measurement) ? measurement : null;

    /// <summary>
    /// Caches <paramref name="measurement"/> as the latest of its signal, applying
    /// <see cref="OutlierOperation"/> when its timestamp is outside the lag/lead window.
    /// </summary>
    /// <param name="measurement">Received measurement.</param>
    public void UpdateMeasurementValue(IMeasurement measurement)
    {
        // A copy is cached so that later changes to the caller's measurement do not reach it.
        Measurement latest = TimeSeries.Measurement.Clone(measurement, measurement.Value, measurement.Timestamp);
        double age = TimeSpan.FromTicks(RealTimeFunction().Value - measurement.Timestamp.Value).TotalSeconds;

        if (age > LagTime || -age > LeadTime)
        {
            if (OutlierOperation != TemporalOutlierOperation.PublishWithBadState)
                return;

            latest.StateFlags |= MeasurementStateFlags.BadTime;
        }

        m_measurements[measurement.Key] = latest;
    }

    /// <summary>
    /// Removes every cached measurement.
    /// </summary>
    public void ClearMeasurementCache() => m_measurements.Clear();

    /// <inheritdoc/>
    public IEnumerator<IMeasurement> GetEnumerator() => m_measurements.Values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
