// Stand-in for GSF: the action adapter base of GSF.TimeSeries.Adapters that SCADACalcBase builds on.
using System;
using System.Collections.Generic;

namespace GSF.TimeSeries.Adapters;

/// <summary>
/// Represents an adapter that takes measurements in as they come and publishes new ones.
/// </summary>
public abstract class FacileActionAdapterBase : AdapterBase
{
    private long m_latestTimestamp;

    /// <summary>
    /// Creates a new <see cref="FacileActionAdapterBase"/>.
    /// </summary>
    protected FacileActionAdapterBase() =>
        LatestMeasurements = new ImmediateMeasurements { RealTimeFunction = () => RealTime };

    /// <summary>
    /// Raised with the measurements the adapter publishes.
    /// </summary>
    public event EventHandler<ICollection<IMeasurement>> NewMeasurements;

    /// <summary>
    /// Gets or sets the expected number of frames per second.
    /// </summary>
    public virtual int FramesPerSecond { get; set; }

    /// <summary>
    /// Gets or sets whether <see cref="RealTime"/> is the local clock rather than the newest
    /// timestamp received.
    /// </summary>
    public virtual bool UseLocalClockAsRealTime { get; set; }

    /// <summary>
    /// Gets or sets how far, in seconds, an input's timestamp may lie before real time.
    /// </summary>
    public double LagTime
    {
        get => LatestMeasurements.LagTime;
        set => LatestMeasurements.LagTime = value;
    }

    /// <summary>
    /// Gets or sets how far, in seconds, an input's timestamp may lie after real time.
    /// </summary>
    public double LeadTime
    {
        get => LatestMeasurements.LeadTime;
        set => LatestMeasurements.LeadTime = value;
    }

    /// <summary>
    /// Gets or sets whether received measurements are kept in <see cref="LatestMeasurements"/>.
    /// </summary>
    public bool TrackLatestMeasurements { get; set; }

    /// <summary>
    /// Gets the latest received measurement of each signal.
    /// </summary>
    public ImmediateMeasurements LatestMeasurements { get; }

    /// <summary>
    /// Gets the current time: the local clock when <see cref="UseLocalClockAsRealTime"/> is set,
    /// otherwise the newest timestamp received.
    /// </summary>
    public Ticks RealTime => UseLocalClockAsRealTime ? DateTime.UtcNow : m_latestTimestamp;

    /// <summary>
    /// Initializes the adapter: also reads FramesPerSecond, UseLocalClockAsRealTime,
    /// TrackLatestMeasurements, LagTime and LeadTime from <see cref="AdapterBase.Settings"/>.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        if (Settings.TryGetValue(nameof(FramesPerSecond), out string setting))
            FramesPerSecond = int.Parse(setting);

        if (Settings.TryGetValue(nameof(UseLocalClockAsRealTime), out setting))
            UseLocalClockAsRealTime = setting.ParseBoolean();

        if (Settings.TryGetValue(nameof(TrackLatestMeasurements), out setting))
            TrackLatestMeasurements = setting.ParseBoolean();

        if (Settings.TryGetValue(nameof(LagTime), out setting))
            LagTime = double.Parse(setting);

        if (Settings.TryGetValue(nameof(LeadTime), out setting))
            LeadTime = double.Parse(setting);
    }

    /// <summary>
    /// Takes in measurements: each is kept in <see cref="LatestMeasurements"/> when tracking and
    /// counted in <see cref="AdapterBase.ProcessedMeasurements"/>.
    /// </summary>
    /// <param name="measurements">Received measurements.</param>
    public virtual void QueueMeasurementsForProcessing(IEnumerable<IMeasurement> measurements)
    {
        foreach (IMeasurement measurement in measurements)
        {
            m_latestTimestamp = Math.Max(m_latestTimestamp, measurement.Timestamp);

            if (TrackLatestMeasurements)
                LatestMeasurements.UpdateMeasurementValue(measurement);

            ProcessedMeasurements++;
        }
    }

    /// <summary>
    /// Publishes measurements by raising <see cref="NewMeasurements"/>.
    /// </summary>
    /// <param name="measurements">Measurements to publish.</param>
    protected virtual void OnNewMeasurements(ICollection<IMeasurement> measurements) =>
        NewMeasurements?.Invoke(this, measurements);
}
