// Stand-in for GSF: the filter adapter base of GSF.TimeSeries.Adapters that SCADAFilterBase and BitInverter build on.
using System.Collections.Generic;

namespace GSF.TimeSeries.Adapters;

/// <summary>
/// Represents an adapter that sees each batch of measurements before the host routes it, and may
/// change the measurements in place.
/// </summary>
public abstract class FilterAdapterBase : AdapterBase
{
    /// <summary>
    /// Gets or sets the order in which the host runs its filters.
    /// </summary>
    public virtual int ExecutionOrder { get; set; }

    /// <summary>
    /// Hands a batch of measurements to the filter before the host routes it.
    /// </summary>
    /// <param name="measurements">Batch of measurements, which the filter may change in place.</param>
    public void HandleNewMeasurements(ICollection<IMeasurement> measurements)
    {
        ProcessMeasurements(measurements);
        ProcessedMeasurements += measurements.Count;
    }

    /// <summary>
    /// Filters a batch of measurements.
    /// </summary>
    /// <param name="measurements">Batch of measurements, which the filter may change in place.</param>
    protected abstract void ProcessMeasurements(IEnumerable<IMeasurement> measurements);
}
