using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Timers;
using GSF;
using GSF.Collections;
using GSF.Diagnostics;
using GSF.TimeSeries;
using GSF.TimeSeries.Adapters;
using GSF.TimeSeries.Data;

namespace SeldeRex;

/// <summary>
/// Represents a common base implementation for SCADA calculations where most calculations are filtering
/// and similar, use this class as the base implementation for these types of calculations. This class is
/// MIMO (Multiple-Input, Multiple-Output), but most calculations will be MISO (Multiple-Input, Single-Output).<br/>
/// <para>
/// SCADA calculations in openPDC are relatively simple. The base architecture of the calculation framework
/// assumes that the most recent data available is required. When inputs are received, the calculation is evaluated,
/// and results are produced. No queues are typically used and emphasis is on minimal latency. Calculations are
/// primarily intended for real-time data streams, while most calculations are not temporally dependent, basic
/// integration helpers, such as <see cref="GetPersistedValue"/> (and related) are provided.
/// </para>
/// <para>
/// Adapter calculations are sharded by adapter. Data is generally received from input subscriber and will be
/// published from this adapter via an output subscription. The connected Consumer node listed on the input subscription
/// can be used as an aggregation node. To enable optimal internode Subscription routing and failover, input adapter
/// filters must be as narrow as possible to segment the calculation load. For example, rather than subscribing to an entire
/// region, segment subscriptions to just a voltage level or another sensible subsection of the data. Note that the
/// <see cref="InputMeasurementKeys"/> do not have to be the actual receive measurements associated with SCADA calculation,
/// where a filter on the input subscription may narrow the search. All measurements in these arguments are optional in the
/// sense the calculations will still run. No metadata is available about input arguments, these are just measurements
/// received from the input filter. If input measurements are required, <see cref="HasLatestMeasurement"/> and related
/// functions can be used to determine if measurement is available.
/// </para>
/// <para>
/// Argument layout is controlled by <see cref="GetArgumentLayout"/> which is passed the total number of input and
/// output arguments determined from the configured channale count of all input and output arguments which includes
/// both measurements and additional parameters. All inputs and outputs are specified with metadata.</para>
/// <para>
/// By default, evaluations occur when new data is received and inputs are considered changed. Scheduled evaluations
/// can be used when calculations main rely on aging of inputs where receive values never actually change, but the
/// calculation still needs to evaluate. Using <see cref="EvaluationMode.Scheduled"/>, <see cref="ScheduleInterval"/> needs to be defined.
/// </para>
/// <para>
/// By default, a most recent copy of all received values is tracked in <see cref="FacileActionAdapterBase.LatestMeasurements"/> using
/// a time threshold of <see cref="DefaultValidTimeTolerance"/> and may be in configured using the <see cref="LagTime"/> and
/// <see cref="LeadTime"/> settings. By default, a cache of all previously calculated values is tracked in
/// <see cref="m_lastPublishedOutputs"/> and may be disabled with the <see cref="TrackLastPublishedOutputs"/>.
/// </para>
/// <para>
/// Custom status is generated for <see cref="SCADACalcBase"/> that diagnose related operations for the running instance.
/// Status can show, based on defined settings, latest data received for inputs, or latest data sent for output arguments.
/// It also shows how much evaluation has occurred so far.
/// </para>
/// </summary>
public abstract class SCADACalcBase : FacileActionAdapterBase, ISCADACalc
{
    public const double DefaultValidTimeTolerance = SCADAHelpers.DefaultValidTimeTolerance;

    public const EvaluationMode DefaultEvaluationMode = EvaluationMode.OnValueChange;

    public const int DefaultScheduleInterval = 0;

    public const bool DefaultTrackLastPublishedOutputs = true;

    #region [ Members ]

    // Fields
    private readonly Dictionary<MeasurementKey, IMeasurement> m_lastPublishedOutputs = new();
    private readonly object m_lastPublishedOutputsLock = new();
    private FileBackedDictionary<string, double>? m_persistedStorage;
    private Timer? m_scheduleTimer;
    private Dictionary<string, MeasurementKey>? m_additionalInputKeys;
    private bool m_disposed;

    #endregion

    #region [ Properties ]

    /// <summary>
    /// Gets EMS file names for exported SCADA calculation project.
    /// </summary>
    /// <remarks>
    /// No defaults, EMS names must be defined by implementation. Return an empty list to indicate no EMS names are needed for the calculation.
    /// </remarks>
    public abstract IReadOnlyList<string> EMSNames { get; }

    /// <summary>
    /// Gets the current protocol agnostic argument layout as a collection of metadata
    /// </summary>
    /// <param name="populatedSlotCount">Number of input and output slots populated</param>
    /// <returns>Collection of metadata for layout of inputs and outputs.</returns>
    public abstract IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount);

    /// <summary>
    /// Gets the minimum number of arguments supported for the adapter. Total number of arguments are determined from
    /// the configured channale count of all input/output measurements (and parameters) on the adapter.<br/>
    /// Defaults to 1.
    /// </summary>
    public virtual int MinimumArgumentCount => 1;

    /// <summary>
    /// Gets the maximum number of arguments supported for the adapter. Total number of arguments are determined from
    /// the configured channale count of all input/output measurements (and parameters) on the adapter.<br/>
    /// Defaults to the same value as <see cref="MinimumArgumentCount"/>.
    /// </summary>
    public virtual int MaximumArgumentCount => MinimumArgumentCount;

    /// <summary>
    /// Gets flag that determines whether the inputs to the SCADA calculation are truly commutative - meaning that
    /// they can be fed in any order regardless of the results. In other words, this means are OK with align inputs
    /// per CIM order or the listed order in connection string, knowing that either way, the results will be the same.
    /// </summary>
    /// <remarks>
    /// Defaults to true. Set to false if inputs are not truly commutative, meaning that input order does matter.
    /// </remarks>
    public virtual bool CommutativeVariableInputs => true;

    /// <summary>
    /// Gets the indexes within input and output measurements for output slots. Total number of argument indexes are
    /// determined from the configured channale count of all input/output measurements (and parameters) on the adapter.
    /// </summary>
    /// <returns>Collection of argument indexes for output slots.</returns>
    public virtual IReadOnlyList<int> OutputArgumentIndexes
    {
        get
        {
            // Zero when no keys, outputs or extra parameters are set, and then GetArgumentLayout
            // is never called.
            int totalSlots = SCADAHelpers.GetTotalCIMSlotCount(InputMeasurementKeys?.Length ?? 0, OutputMeasurements?.Length ?? 0, AdditionalParameters);

            return totalSlots > 0
                ? SCADAHelpers.GetOutputArgumentIndexes(GetArgumentLayout(totalSlots))
                : Array.Empty<int>();
        }
    }

    /// <inheritdoc />
    public virtual IReadOnlyList<Type>? CompanionAdapters => null;

    /// <inheritdoc />
    public virtual IReadOnlyList<AdditionalParameter>? AdditionalParameters => null;

    /// <inheritdoc />
    public IReadOnlyList<string> AdditionalInputParameters =>
        SCADAHelpers.FilterAdditionalParameterNames(AdditionalParameters, SlotDirection.Input);

    /// <inheritdoc />
    public IReadOnlyList<string> AdditionalOutputParameters =>
        SCADAHelpers.FilterAdditionalParameterNames(AdditionalParameters, SlotDirection.Output);

    /// <inheritdoc />
    public virtual bool IsSingleton => false;

    /// <inheritdoc />
    public virtual string? SingletonConnectionStringTemplate => null;

    /// <summary>
    /// Defines primary keys of input measurements the action adapter expects; can be one of a filter expression, measurement key, point tag or Guid.
    /// </summary>
    [ConnectionStringParameter]
    [Description("Defines primary keys of input measurements the action adapter expects; can be one of a filter expression, measurement key, point tag or Guid.")]
    [DefaultValue((string?)null)]
    [CustomConfigurationEditor("GSF.TimeSeries.UI.WPF.dll", "GSF.TimeSeries.UI.Editors.MeasurementEditor")]
    public override MeasurementKey[] InputMeasurementKeys
    {
        get => base.InputMeasurementKeys;
        set
        {
            base.InputMeasurementKeys = value;
            // Signal types are looked up again on each assignment so the two arrays stay the same
            // length and order.
            InputMeasurementKeyTypes = DataSourceLookups.GetSignalTypes(DataSource, value);
        }
    }

    /// <summary>
    /// Gets the signal types of the input measurement keys, if available.
    /// </summary>
    public virtual GSF.Units.EE.SignalType[]? InputMeasurementKeyTypes { get; private set; }

    /// <summary>
    /// Defines primary keys of output measurements the action adapter expects; can be one of a filter expression, measurement key, point tag or Guid.
    /// </summary>
    [ConnectionStringParameter]
    [Description("Defines primary keys of output measurements the action adapter expects; can be one of a filter expression, measurement key, point tag or Guid.")]
    [DefaultValue((string?)null)]
    [CustomConfigurationEditor("GSF.TimeSeries.UI.WPF.dll", "GSF.TimeSeries.UI.Editors.MeasurementEditor")]
    public override IMeasurement[] OutputMeasurements
    {
        get => base.OutputMeasurements;
        set
        {
            base.OutputMeasurements = value;
            // Refreshed with OutputMeasurements so validation compares matching arrays.
            OutputMeasurementTypes = DataSourceLookups.GetSignalTypes(DataSource, value);
        }
    }

    /// <summary>
    /// Gets the signal types of the output measurement keys, if available.
    /// </summary>
    public virtual GSF.Units.EE.SignalType[]? OutputMeasurementTypes { get; private set; }

    /// <summary>
    /// Defines the allowed past time deviation tolerance, in seconds.
    /// </summary>
    [ConnectionStringParameter]
    [Description("Defines the allowed past time deviation tolerance, in seconds.")]
    [DefaultValue(DefaultValidTimeTolerance)]
    public new double LagTime
    {
        get => base.LagTime;
        set => base.LagTime = value;
    }

    /// <summary>
    /// Defines the allowed future time deviation tolerance, in seconds (can be sub-second).
    /// </summary>
    [ConnectionStringParameter]
    [Description("Defines the allowed future time deviation tolerance, in seconds (can be sub-second).")]
    [DefaultValue(DefaultValidTimeTolerance)]
    public new double LeadTime
    {
        get => base.LeadTime;
        set => base.LeadTime = value;
    }

    /// <summary>
    /// Defines the evaluation cadence for the calculation: OnValueChange
    /// (run per input update) or Scheduled (run on a fixed timer interval).
    /// </summary>
    [ConnectionStringParameter]
    [Description("Defines the evaluation cadence for the calculation: OnValueChange (run per input update) or Scheduled (run on a fixed timer interval).")]
    [DefaultValue(DefaultEvaluationMode)]
    public virtual EvaluationMode EvaluationMode { get; set; }

    /// <summary>
    /// Defines the timer interval, in milliseconds, at which the calculation runs when
    /// <see cref="EvaluationMode"/> is <see cref="EvaluationMode.Scheduled"/>. Required
    /// &gt; 0 in Scheduled mode; ignored in <see cref="EvaluationMode.OnValueChange"/> mode.
    /// </summary>
    [ConnectionStringParameter]
    [Description("Defines the timer interval, in milliseconds, at which the calculation runs when EvaluationMode is Scheduled. Required > 0 in Scheduled mode; ignored in OnValueChange mode.")]
    [DefaultValue(DefaultScheduleInterval)]
    public virtual int ScheduleInterval { get; set; } // 1000: 1s, 10000: 10s, 60000: 1m, 300000: 5m, 900000: 15m

    // Hide these settings since they are forced
    /// <inheritdoc/>
    [EditorBrowsable(EditorBrowsableState.Never), DefaultValue(1)]
    public override int FramesPerSecond
    {
        get => base.FramesPerSecond;
        set => base.FramesPerSecond = value;
    }

    /// <inheritdoc/>
    [EditorBrowsable(EditorBrowsableState.Never), DefaultValue(true)]
    public override bool UseLocalClockAsRealTime
    {
        get => base.UseLocalClockAsRealTime;
        set => base.UseLocalClockAsRealTime = value;
    }

    /// <inheritdoc/>
    public override bool SupportsTemporalProcessing => false;

    /// <summary>
    /// Defines flag that determines if last published outputs should be tracked for diagnostic purposes (e.g. surfaced by Status property).
    /// </summary>
    [ConnectionStringParameter]
    [Description("Defines flag that determines if last published outputs should be tracked for diagnostic purposes (e.g. surfaced by Status property).")]
    [DefaultValue(DefaultTrackLastPublishedOutputs)]
    public bool TrackLastPublishedOutputs { get; set; } = DefaultTrackLastPublishedOutputs;

    /// <summary>
    /// Returns the detailed status of the data input source.
    /// </summary>
    public override string Status
    {
        get
        {
            StringBuilder status = new();

            status.Append(base.Status);
            status.AppendLine($"     Calculation eval mode: {EvaluationMode}{(EvaluationMode == EvaluationMode.Scheduled ? $" on {ScheduleInterval:N0} ms interval" : "")}");
            status.AppendLine($"   Track published outputs: {TrackLastPublishedOutputs}");

            if (TrackLatestMeasurements)
            {
                if (InputMeasurementKeys?.Length > 0)
                {
                    // Create a lookup dictionary where key is the measurement key and value is the measurement
                    var inputsLookup = LatestMeasurements.ToDictionary(tm => tm.Key, tm => (IMeasurement)tm);

                    status.AppendLine();
                    status.AppendLine($"       Latest measurements: {inputsLookup.Count:N0} of {InputMeasurementKeys.Length:N0} measurements(s) received");
                    status.AppendLine();

                    // At most ten inputs are listed; for example 25 keys show ten lines and "15
                    // additional".
                    int keysToShow = Math.Min(InputMeasurementKeys.Length, 10);

                    for (int i = 0; i < keysToShow; i++)
                        SCADAHelpers.WriteMeasurementDetail(status, InputMeasurementKeys[i], inputsLookup, "received");

                    if (InputMeasurementKeys.Length > keysToShow)
                        status.AppendLine($"... and {InputMeasurementKeys.Length - keysToShow:N0} additional inputs(s) not shown".PadLeft(46));
                }
            }

            if (TrackLastPublishedOutputs)
            {
                var outputKeys = this.OutputMeasurementKeys();

                if (outputKeys is { Length: > 0 })
                {
                    Dictionary<MeasurementKey, IMeasurement> lastPublishedOutputs;

                    lock (m_lastPublishedOutputsLock)
                        lastPublishedOutputs = new Dictionary<MeasurementKey, IMeasurement>(m_lastPublishedOutputs);

                    status.AppendLine();
                    status.AppendLine($"   Last calculated outputs: {lastPublishedOutputs.Count:N0} of {outputKeys.Length:N0} measurement(s) published");
                    status.AppendLine();

                    int keysToShow = Math.Min(outputKeys.Length, 10);

                    for (int i = 0; i < keysToShow; i++)
                        SCADAHelpers.WriteMeasurementDetail(status, outputKeys[i], lastPublishedOutputs, "published");

                    if (outputKeys.Length > keysToShow)
                        status.AppendLine($"... and {outputKeys.Length - keysToShow:N0} additional output(s) not shown".PadLeft(46));
                }
            }

            status.AppendLine();

            return status.ToString();
        }
    }

    /// <summary>
    /// Created on first access so values are restored once, after overridden members such as Name
    /// are set; Dispose releases it only if something touched it.
    /// </summary>
    private FileBackedDictionary<string, double> PersistedStorage
    {
        // We lazy-load the persisted storage to ensure values are restored exactly once
        // Deferring loading until actual first use allows time for overridden properties
        // to initialize like InstanceName
        get => m_persistedStorage ??= SCADAHelpers.InitializePersistedStorage(Name);
    }

    #endregion

    #region [ Methods ]

    /// <summary>
    /// Provides default initialization for SCADA calculations.
    /// </summary>
    public override void Initialize()
    {
        // Settings is edited in place before base.Initialize runs, so the forced values win over
        // anything supplied in the connection string.
        Dictionary<string, string> settings = Settings;

        // Calculation priorities is time-driven, so data needs to be processed as it arrives, queueing is counter productive, so we turn down frames per second
        settings[nameof(FramesPerSecond)] = "1";
        settings[nameof(UseLocalClockAsRealTime)] = "true";
        settings[nameof(TrackLatestMeasurements)] = "true";

        // Base initialization must come before the calls below: they read InputMeasurementKeys,
        // OutputMeasurements and LatestMeasurements, which it populates.
        base.Initialize();

        // An unparsable or absent value leaves the property at its current value rather than
        // failing.
        if (settings.TryGetValue(nameof(EvaluationMode), out string? setting) && Enum.TryParse(setting, true, out EvaluationMode evaluationMode))
            EvaluationMode = evaluationMode;

        // A non-numeric interval is ignored here, but in Scheduled mode a value of zero or less
        // still fails further down.
        if (settings.TryGetValue(nameof(ScheduleInterval), out setting) && int.TryParse(setting, out int scheduleInterval))
            ScheduleInterval = scheduleInterval;

        if (settings.TryGetValue(nameof(TrackLastPublishedOutputs), out setting))
            TrackLastPublishedOutputs = setting.ParseBoolean();

        // Set an outlier operation mode that will mark latest measurements outside the lag and lead times with a bad state
        LatestMeasurements.OutlierOperation = TemporalOutlierOperation.PublishWithBadState;

        // Validate configured layout against declared metadata and adapter arguments
        ValidateArgumentLayout();

        // Resolve input-direction additional parameters to concrete MeasurementKeys up front
        ResolveAdditionalInputKeys();

        // Setup schedule timer when using schedule based evaluation mode
        if (EvaluationMode == EvaluationMode.Scheduled)
        {
            // Without this check a zero interval would reach the timer constructor, which rejects
            // values of zero or less with its own exception.
            if (ScheduleInterval <= 0)
                throw new InvalidOperationException("ScheduleInterval must be greater than zero when EvaluationMode is Scheduled.");

            // Created disabled so ticks only begin in Start, after the base adapter is running;
            // AutoReset keeps it firing every interval.
            m_scheduleTimer = new Timer(ScheduleInterval)
            {
                AutoReset = true,
                Enabled = false
            };

            m_scheduleTimer.Elapsed += ScheduleTimerElapsed;
        }
    }

    /// <summary>
    /// Releases the unmanaged resources used by the <see cref="SCADACalcBase"/> object and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
        // Repeated Dispose calls do nothing after the first pass sets the flag in the finally
        // block.
        if (m_disposed)
            return;

        try
        {
            // On the finalizer path managed objects are left alone, but the finally block still
            // marks disposal and calls the base.
            if (!disposing)
                return;

            if (m_scheduleTimer is not null)
            {
                // Stopped and unsubscribed before disposal so no further tick reaches a released
                // adapter.
                m_scheduleTimer.Stop();
                m_scheduleTimer.Elapsed -= ScheduleTimerElapsed;
                m_scheduleTimer.Dispose();
                m_scheduleTimer = null;
            }

            // Only a store created by PersistedStorage is disposed; reading the property here
            // would create one just to close it.
            if (!ReferenceEquals(m_persistedStorage, null))
            {
                m_persistedStorage.Dispose();
                m_persistedStorage = null;
            }
        }
        finally
        {
            m_disposed = true;          // Prevent duplicate dispose
            base.Dispose(disposing);    // Call base class Dispose().
        }
    }

    /// <summary>
    /// Validates configured argument layout against declared metadata and adapter arguments.
    /// </summary>
    /// <remarks>
    /// Default implementation forwards to <see cref="SCADAHelpers.ValidateArgumentLayout"/>.
    /// Additional checks can be added in overriding class by calling base method first and
    /// then adding additional checks.<br/>
    /// If <see cref="CommutativeVariableInputs"/> is true then all inputs need an associated
    /// <see cref="ArgumentSlot.Name"/> value, where each <see cref="ArgumentSlot.Name"/> value
    /// must be unique.
    /// </remarks>
    protected virtual void ValidateArgumentLayout()
    {
        // Counts of zero are passed when keys or outputs are unset, so the helper checks an empty
        // layout instead of hitting null.
        SCADAHelpers.ValidateArgumentLayout(
            MinimumArgumentCount,
            MaximumArgumentCount,
            GetArgumentLayout,
            InputMeasurementKeys?.Length ?? 0,
            OutputMeasurements?.Length ?? 0,
            InputMeasurementKeyTypes,
            OutputMeasurementTypes,
            AdditionalParameters
        );
    }

    /// <summary>
    /// Parses each <see cref="SlotDirection.Input"/>-direction entry of
    /// <see cref="AdditionalParameters"/>'s connection-string value to a single concrete
    /// <see cref="MeasurementKey"/> and stores it in <see cref="m_additionalInputKeys"/>.
    /// </summary>
    /// <remarks>
    /// A missing value, a value that parses to no measurement key and a key that does not
    /// resolve to a known measurement are all fatal during initialization — they would
    /// otherwise surface as NaN-cascade runtime values that are tricky to diagnose.
    /// An ambiguous resolution (multiple candidates) is non-fatal: the first parsed key
    /// is used and a warning status message is emitted.
    /// </remarks>
    private void ResolveAdditionalInputKeys()
    {
        // Read once because the property is virtual and may build a new list on each call.
        IReadOnlyList<AdditionalParameter>? parameters = AdditionalParameters;

        if (parameters is null)
            return;

        Dictionary<string, MeasurementKey>? resolved = null;

        foreach (AdditionalParameter parameter in parameters)
        {
            // Output-direction parameters are skipped, so they never get an entry and
            // GetAdditionalInputKey throws for them.
            if (parameter.Direction != SlotDirection.Input)
                continue;

            // A value of only spaces counts as missing, the same as an absent setting.
            if (!Settings.TryGetValue(parameter.Name, out string? raw) || string.IsNullOrWhiteSpace(raw))
                throw new InvalidOperationException($"Required additional input parameter \"{parameter.Name}\" is missing from the adapter connection string — cross-adapter pairing was not wired.");

            MeasurementKey[] parsed = ParseInputMeasurementKeys(DataSource, false, raw);
            MeasurementKey key;

            // No key is stored when parsing yields nothing; initialization stops instead.
            if (parsed.Length == 0)
                throw new InvalidOperationException($"Failed to parse additional input parameter \"{parameter.Name}\" value \"{raw}\" into a valid measurement key.");

            // With several matches only a warning is raised and the first key is kept, for example
            // three matches use parsed[0].
            if (parsed.Length > 1)
                OnStatusMessage(MessageLevel.Warning, $"Additional input parameter \"{parameter.Name}\" value \"{raw}\" parsed to {parsed.Length:N0} measurement keys; using the first one ({parsed[0]}).");

            key = parsed[0];

            // Compared by reference because the parser returns the shared Undefined instance for a
            // value it cannot place.
            if (ReferenceEquals(key, MeasurementKey.Undefined))
                throw new InvalidOperationException($"Additional input parameter \"{parameter.Name}\" value \"{raw}\" did not resolve to a known measurement.");

            // Created only when at least one input parameter exists, so the field stays null when
            // there are none; names match without regard to case.
            resolved ??= new Dictionary<string, MeasurementKey>(StringComparer.OrdinalIgnoreCase);
            resolved[parameter.Name] = key;
        }

        m_additionalInputKeys = resolved;
    }

    /// <summary>
    /// Returns the resolved <see cref="MeasurementKey"/> for the named
    /// <see cref="SlotDirection.Input"/>-direction additional parameter. Throws
    /// <see cref="InvalidOperationException"/> when the named parameter was not configured
    /// or has not been resolved (which only happens for parameters with
    /// <see cref="SlotDirection.Output"/> direction).
    /// </summary>
    /// <param name="name">Name of the <see cref="SlotDirection.Input"/>-direction additional parameter.</param>
    /// <returns>Resolved measurement key for the parameter.</returns>
    protected MeasurementKey GetAdditionalInputKey(string name)
    {
        // Null field, unknown name and null entry all end in the same exception.
        if (m_additionalInputKeys is not null && m_additionalInputKeys.TryGetValue(name, out MeasurementKey key) && !ReferenceEquals(key, null))
            return key;

        throw new InvalidOperationException($"No input-direction additional parameter named \"{name}\" was resolved for this adapter.");
    }

    /// <summary>
    /// Helper method to validate extracted arguments against layout metadata.
    /// </summary>
    /// <param name="populatedSlotCount">Number of input and output slots populated</param>
    /// <param name="layout">Metadata layout for measurements.</param>
    /// <returns>[As Is] Validated layout (I/O validation verified)</returns>
    protected static IReadOnlyList<ArgumentSlot> Validate(int populatedSlotCount, IReadOnlyList<ArgumentSlot> layout) =>
        SCADAHelpers.ValidateFixedLayout(populatedSlotCount, layout);

    /// <summary>
    /// Start calculations, overriden to start schedule timer when using schedule based evaluation mode.
    /// </summary>
    public override void Start()
    {
        // The timer starts after the base adapter so scheduled runs never precede it; Stop
        // reverses this order.
        base.Start();
        m_scheduleTimer?.Start();
    }

    /// <summary>
    /// Stop calculations, overriden to stop schedule timer when using schedule based evaluation mode.
    /// </summary>
    public override void Stop()
    {
        // Timer stops first so no tick evaluates while the base adapter is stopping.
        m_scheduleTimer?.Stop();
        base.Stop();
    }

    // Watch for any exceptions raised on schedule elapsed event
    private void ScheduleTimerElapsed(object sender, ElapsedEventArgs e)
    {
        // Exceptions are caught here because they would otherwise escape on the timer thread
        // without being reported through the adapter.
        try
        {
            OnProcessScheduledEvent();
        }
        catch (Exception ex)
        {
            // The original exception is kept as the inner exception, and the timer keeps running
            // after a failure.
            OnProcessException(MessageLevel.Warning, new InvalidOperationException($"Scheduled evaluation failed: {ex.Message}", ex));
        }
    }

    /// <summary>
    /// Overrides <see cref="QueueMeasurementsForProcessing"/> to forward received data to <see cref="FacileActionAdapterBase"/>
    /// and also calls <see cref="OnProcessMeasurements"/> to allow binary-math derived classes - like <see cref="TransformationAdapterBase"/>
    /// and <see cref="FilteredAdapterBase"/>), to also receieve measurements.
    /// </summary>
    /// <param name="measurements">Measurements to queue for processing.</param>
    public override void QueueMeasurementsForProcessing(IEnumerable<IMeasurement> measurements)
    {
        // Enumerated once into a list so a one-pass sequence is not consumed by the base before
        // OnProcessMeasurements sees it.
        IList<IMeasurement> measurementList = measurements as IList<IMeasurement> ?? new List<IMeasurement>(measurements);

        base.QueueMeasurementsForProcessing(measurementList);
        // Called after the base has stored latest values, so the override reads values that
        // include this batch.
        OnProcessMeasurements(measurementList);
    }

    /// <summary>
    /// Derived classes should implement this method for custom handling of incoming measurements.
    /// </summary>
    /// <param name="measurements">Incoming measurements.</param>
    /// <remarks>
    /// For compatibility with binary-math adapters, implementation classes should only override this
    /// method instead of <see cref="QueueMeasurementsForProcessing"/>.
    /// </remarks>
    protected virtual void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
    }

    /// <summary>
    /// Derived classes should implement this method for custom handling of scheduled events. This
    /// method is only applicable when <see cref="EvaluationMode"/> is set to <see cref="EvaluationMode.Scheduled"/>.
    /// </summary>
    protected virtual void OnProcessScheduledEvent()
    {
    }

    /// <summary>
    /// Tracks last published outputs for diagnostics
    /// </summary>
    /// <param name="measurements">Measurements to send for processing.</param>
    protected override void OnNewMeasurements(ICollection<IMeasurement> measurements)
    {
        // Publishing still goes ahead when tracking is off; only the diagnostic cache is skipped.
        if (TrackLastPublishedOutputs)
        {
            // The lock matches the one in Status, which copies the cache while this method may run
            // on another thread.
            lock (m_lastPublishedOutputsLock)
            {
                foreach (IMeasurement measurement in measurements)
                    m_lastPublishedOutputs[measurement.Key] = measurement;
            }
        }

        base.OnNewMeasurements(measurements);
    }

    /// <summary>
    /// Gets a short one-line status of this <see cref="SCADACalcBase"/>.
    /// </summary>
    /// <param name="maxLength">Maximum number of available characters for display.</param>
    /// <returns>A short one-line summary of the current status of this <see cref="SCADACalcBase"/>.</returns>
    /// <remarks>
    /// Derived classes should override this function to provide a custom short status.
    /// </remarks>
    public override string GetShortStatus(int maxLength)
    {
        // Counts processed measurements, not evaluations, so one batch of several inputs adds
        // several.
        return $"Calculated {ProcessedMeasurements:N0} so far...".CenterText(maxLength);
    }

    /// <summary>
    /// Gets persisted analog value from calculation.
    /// </summary>
    /// <param name="variableName">Name (or index) of persisted variable name -- number will be converted to a string value.</param>
    /// <param name="defaultValue">Default value to use if persisted value has not been set yet.</param>
    /// <returns>Persisted value, if set; otherwise <paramref name="defaultValue"/>.</returns>
    protected double GetPersistedValue(string variableName, double defaultValue = SCADAHelpers.AnalogNullSentinel) =>
        SCADAHelpers.GetPersistedValue(PersistedStorage, variableName, defaultValue);

    /// <summary>
    /// Sets persisted analog value from calculation.
    /// </summary>
    /// <param name="variableName">Name (or index) of persisted variable name -- number will be converted to a string value.</param>
    /// <param name="value">Value of persisted variable.</param>
    protected void SetPersistedValue(string variableName, double value) =>
        SCADAHelpers.SetPersistedValue(PersistedStorage, variableName, value);

    /// <summary>
    /// Gets persisted status flags value from calculation.
    /// </summary>
    /// <param name="variableName">Name (or index) of persisted variable name -- number will be converted to a string value.</param>
    /// <param name="defaultStatus">Default value to use if persisted value has not been set yet. Generally should be one of the "Normal" statuses.</param>
    /// <returns>Persisted value, if set; otherwise <paramref name="defaultStatus"/>.</returns>
    protected ushort GetPersistedStatus(string variableName, ushort defaultStatus = 0) =>
        SCADAHelpers.GetPersistedStatus(PersistedStorage, variableName, defaultStatus);

    /// <summary>
    /// Sets persisted status flags value from calculation.
    /// </summary>
    /// <param name="variableName">Name (or index) of persisted variable name -- number will be converted to a string value.</param>
    /// <param name="status">Status flags value of persisted variable.</param>
    /// <remarks>
    /// Note that this function has to store values as a double typed value in a <see cref="FileBackedDictionary{TKey,TValue}"/>,
    /// this transformation will be seamless as long as the encoded value is less than ~9.007199254740990e15, which it will be
    /// with a ushort typed flags value.
    /// </remarks>
    protected void SetPersistedStatus(string variableName, ushort status) =>
        SCADAHelpers.SetPersistedStatus(PersistedStorage, variableName, status);

    /// <summary>
    /// Determines if persisted variable exists.
    /// </summary>
    /// <param name="variableName">Name (or index) of persisted variable name -- number will be converted to a string value.</param>
    /// <returns>Flag that determines if persisted value exists.</returns>
    protected bool HasPersistedValue(string variableName) => SCADAHelpers.HasPersistedValue(PersistedStorage, variableName);

    #region [ Input Measurement Helper Functions ]

    /// <summary>
    /// Determines if the measurement key has a received latest measurement.
    /// </summary>
    /// <param name="key">Measurement key to check for.</param>
    /// <returns><c>true</c> if <paramref name="key"/> has a received latest measurement; otherwise, <c>false</c>.</returns>
    protected bool HasLatestMeasurement(MeasurementKey key) => SCADAHelpers.HasLatestMeasurement(this, key);

    /// <summary>
    /// Determines if the measurement key is analog and received latest measurement indicates analog NaN value.
    /// </summary>
    /// <param name="key">Measurement key key to check for analog null values.</param>
    /// <returns><c>true</c> if <paramref name="key"/> is analog and has an analog NaN value; otherwise, <c>false</c>.</returns>
    protected bool IsAnalogNull(MeasurementKey key) => SCADAHelpers.IsAnalogNull(this, key);

    /// <summary>
    /// Publishes calculated value to <see cref="FacileActionAdapterBase.OutputMeasurements"/> at specified index.
    /// </summary>
    /// <param name="value">Calculated value.</param>
    /// <param name="flags">Quality state flags for calculated value.</param>
    /// <param name="index">Zero-based output measurement index for calculated value.</param>
    /// <remarks>
    /// Uses <see cref="MeasurementBase"/> cloning to preserve metadata downstream.
    /// </remarks>
    protected void PublishResult(double value, MeasurementStateFlags flags = MeasurementStateFlags.Normal, int index = 0)
    {
        // Throws when index is outside OutputMeasurements; the clone keeps the output's key and
        // metadata and takes RealTime as its timestamp.
        Measurement cloned = Measurement.Clone(OutputMeasurements[index], value, RealTime);
        cloned.StateFlags = flags;
        // Goes through OnNewMeasurements so the published value is also recorded for Status.
        OnNewMeasurements(new List<IMeasurement>(1) { cloned });
    }

    /// <summary>
    /// Publishes calculated values to <see cref="FacileActionAdapterBase.OutputMeasurements"/>.
    /// </summary>
    /// <param name="values">Calculated values in order of output measurements.</param>
    /// <param name="flags">Quality state flags for calculated values.</param>
    /// <remarks>
    /// Uses <see cref="MeasurementBase"/> cloning to preserve metadata downstream.
    /// </remarks>
    protected void PublishResults(double[] values, MeasurementStateFlags flags = MeasurementStateFlags.Normal)
    {
        // Values map one to one to outputs by position; an array longer than OutputMeasurements
        // throws, and a shorter one publishes only the leading outputs.
        IMeasurement[] measurements = new IMeasurement[values.Length];

        // Every value in the batch gets the same flags; use the tuple overload for flags per
        // value.
        for (int i = 0; i < values.Length; i++)
        {
            Measurement cloned = Measurement.Clone(OutputMeasurements[i], values[i], RealTime);
            cloned.StateFlags = flags;
            measurements[i] = cloned;
        }

        OnNewMeasurements(measurements);
    }

    /// <summary>
    /// Publishes calculated values and state flags to <see cref="FacileActionAdapterBase.OutputMeasurements"/>.
    /// </summary>
    /// <param name="args">Tuple values of calculated arguments and state flags.</param>
    /// <remarks>
    /// Uses <see cref="MeasurementBase"/> cloning to preserve metadata downstream.
    /// </remarks>
    protected void PublishResults(params (double value, MeasurementStateFlags? stateFlags)[] args)
    {
        IMeasurement[] measurements = new IMeasurement[args.Length];

        for (int i = 0; i < args.Length; i++)
        {
            var (value, stateFlags) = args[i];
            Measurement cloned = Measurement.Clone(OutputMeasurements[i], value, RealTime);
            // A null flag means Normal, so callers only give flags where the quality differs.
            cloned.StateFlags = stateFlags ?? MeasurementStateFlags.Normal;
            measurements[i] = cloned;
        }

        OnNewMeasurements(measurements);
    }

    /// <summary>
    /// Determines if measurement key has concatenated qualifier value per Accenergy Labs Alliance.
    /// </summary>
    /// <param name="key">Measurement key key to check.</param>
    /// <returns><c>true</c> if <paramref name="key"/> is concatenated; otherwise, <c>false</c>.</returns>
    /// <remarks>
    /// .NET value of <see cref="MeasurementStateFlags"/> does not correctly identify concatenated state.
    /// Qualifier bit 7 fits 0x0080 hex, which is the indicator of concatenated measurement -- based on the following split:
    /// <list type="table">
    ///     <item><term>Bit 7</term><description>Concatenated</description></item>
    ///     <item><term>Bit 6</term><description>Replaced</description></item>
    ///     <item><term>Bit 5</term><description>Constant</description></item>
    /// </list>
    /// </remarks>
    protected bool IsConcatenatedMeasurement(MeasurementKey key) => SCADAHelpers.IsConcatenatedMeasurement(DataSource, key);

    /// <summary>
    /// Determines if measurement key has constant qualifier value per Accenergy Labs Alliance.
    /// </summary>
    /// <param name="key">Measurement key key to check.</param>
    /// <returns><c>true</c> if <paramref name="key"/> is constant; otherwise, <c>false</c>.</returns>
    /// <remarks>
    /// .NET value of <see cref="MeasurementStateFlags"/> does not correctly identify constant state.
    /// Qualifier bit 5 fits 0x0020 hex, which is the indicator of constant measurement -- based on the following split:
    /// <list type="table">
    ///     <item><term>Bit 7</term><description>Concatenated</description></item>
    ///     <item><term>Bit 6</term><description>Replaced</description></item>
    ///     <item><term>Bit 5</term><description>Constant</description></item>
    /// </list>
    /// </remarks>
    protected bool IsConstantMeasurement(MeasurementKey key) => SCADAHelpers.IsConstantMeasurement(DataSource, key);

    /// <summary>
    /// Gets state flags for received latest measurement per Accenergy Labs Alliance.
    /// </summary>
    /// <param name="key">Measurement key key to retrieve received latest measurement state flags.</param>
    /// <returns>State flags for received latest measurement per Accenergy Labs Alliance.</returns>
    /// <remarks>
    /// <para>
    /// .NET <see cref="MeasurementStateFlags"/> adds customizations on top of what is defined by Accenergy Labs Alliance
    /// modifying the default interpretation. This function returns the Accenergy Labs Alliance status for a measurement.
    /// </para>
    /// These flags are reported as follows:
    /// <list type="table">
    ///     <item><term>BIT 15</term><description>Reserved for future standardization.</description></item>
    ///     <item><term>BIT 14</term><description>Reserved for future standardization, but historically using to indicate 0 = normal, 1 = test mode.</description></item>
    ///     <item><term>BIT 13</term><description>Configuration Changed</description></item>
    ///     <item><term>BIT 12</term><description>Telemetry Error</description></item>
    ///     <item><term>BITS 11-8</term><description>Reserved for future standardization.</description></item>
    ///     <item><term>BIT 7</term><description>Concatenated</description></item>
    ///     <item><term>BIT 6</term><description>Replaced</description></item>
    ///     <item><term>BIT 5</term><description>Constant</description></item>
    ///     <item><term>BIT 4</term><description>Reserved for future standardization.</description></item>
    ///     <item><term>BITS 3-0</term><description>Timetag Quality (16 values, 0 = Valid, 1 = Reserved, 2 to 15 = Invalid)</description></item>
    /// </list>
    /// See Accenergy Labs Alliance 2011-1022805, Guideline for Exchange and Use of Time-synchronized Phasor Measurements
    /// for Power Systems, for more information.
    /// </remarks>
    protected ushort GetStatus(MeasurementKey key) => SCADAHelpers.GetStatus(this, key);

    /// <summary>
    /// Gets raw value for received latest measurement.
    /// </summary>
    /// <param name="key">Measurement key key to retrieve received latest measurement value.</param>
    /// <returns>Raw value for received latest measurement.</returns>
    protected double GetValue(MeasurementKey key) => SCADAHelpers.GetValue(this, key);

    /// <summary>
    /// Determines if quality flags for the received latest measurement indicates a quality state state of "Good".
    /// </summary>
    /// <param name="key">Measurement key to check for quality state of good.</param>
    /// <returns><c>true</c> if received latest measurement key has a quality state of "Good"; otherwise, <c>false</c>.</returns>
    protected bool IsQualityGood(MeasurementKey key) => SCADAHelpers.IsQualityGood(this, key);

    /// <summary>
    /// Determines if quality flags for the received latest measurement indicates a quality state state of "Garbage", which also includes unknown received values.
    /// </summary>
    /// <param name="key">Measurement key to check for quality state of garbage.</param>
    /// <returns><c>true</c> if received latest measurement key has a quality state of "Garbage" or if received value is unknown; otherwise, <c>false</c>.</returns>
    protected bool IsQualityGarbage(MeasurementKey key) => SCADAHelpers.IsQualityGarbage(this, key);

    /// <summary>
    /// Determines if quality flags for the received latest measurement indicates a quality state state of "Old".
    /// </summary>
    /// <param name="key">Measurement key to check for quality state of old.</param>
    /// <returns><c>true</c> if received latest measurement key has a quality state of "Old"; otherwise, <c>false</c>.</returns>
    protected bool IsOld(MeasurementKey key)
    {
        // A key with no received value counts as not Old, so callers must check presence
        // separately.
        if (!HasLatestMeasurement(key))
            return false;

        // Old is read from two .NET flags; either one set is enough.
        return (GetStateFlags(key) & (MeasurementStateFlags.BadData | MeasurementStateFlags.FlatlineAlarm)) != 0U;
    }

    /// <summary>
    /// Determines if quality flags for the received latest measurement indicates a quality state state of "Failed Telemetry".
    /// </summary>
    /// <param name="key">Measurement key to check for quality state of failed telemetry.</param>
    /// <returns><c>true</c> if received latest measurement key has a quality state of "Failed Telemetry"; otherwise, <c>false</c>.</returns>
    protected bool IsTelemetryFailed(MeasurementKey key)
    {
        if (!HasLatestMeasurement(key))
            return false;

        // Only ReceivedAsBad marks failed telemetry; the other bad-data flags are not part of this
        // check.
        return (GetStateFlags(key) & MeasurementStateFlags.ReceivedAsBad) != 0U;
    }

    /// <summary>
    /// Determines if quality flags for the received latest measurement indicates a quality state state of "Unreasonable" or "Invalid".
    /// </summary>
    /// <param name="key">Measurement key to check for quality state of unreasonable or invalid.</param>
    /// <returns><c>true</c> if received latest measurement key has a quality state of "Unreasonable" or "Invalid"; otherwise, <c>false</c>.</returns>
    protected bool IsUnreasonable(MeasurementKey key)
    {
        if (!HasLatestMeasurement(key))
            return false;

        // Either error flag, measurement or over-range, makes the value count as unreasonable.
        return (GetStateFlags(key) & (MeasurementStateFlags.MeasurementError | MeasurementStateFlags.OverRangeError)) != 0U;
    }

    /// <summary>
    /// Determines if quality flags for the received latest measurement indicates a quality state state of "Replaced" or "Estimated".
    /// </summary>
    /// <param name="key">Measurement key to check for quality state of replaced or estimated.</param>
    /// <returns><c>true</c> if received latest measurement key has a quality state of "Replaced" or "Estimated"; otherwise, <c>false</c>.</returns>
    protected bool IsReplaced(MeasurementKey key)
    {
        if (!HasLatestMeasurement(key))
            return false;

        // Replaced and Estimated are carried in the WarningHigh and WarningLow bits here, so a
        // real high or low warning also returns true.
        return (GetStateFlags(key) & (MeasurementStateFlags.WarningHigh | MeasurementStateFlags.WarningLow)) != 0U;
    }

    /// <summary>
    /// Determines if measurement quality value per Accenergy Labs Alliance has any suspect flags set.
    /// </summary>
    /// <param name="key">Measurement key key to check.</param>
    /// <returns><c>true</c> if any quality issues are detected; otherwise, <c>false</c>.</returns>
    /// <remarks>
    /// Just because some quality issue is detected does not necessarily mean measurement should not be used. Logic should
    /// be customized to match the conditions where the measurement will and will not be acceptable.
    /// </remarks>
    protected bool IsQualitySuspect(MeasurementKey key) => SCADAHelpers.IsQualitySuspect(this, key);

    /// <summary>
    /// Gets <see cref="MeasurementStateFlags"/> for the latest received measurement.
    /// </summary>
    /// <param name="key">Measurement key to retrieve received latest measurement.</param>
    /// <returns>Measurement state flags for the latest received measurement.</returns>
    protected MeasurementStateFlags GetStateFlags(MeasurementKey key) => SCADAHelpers.GetStateFlags(this, key);

    #endregion

    #endregion
}
