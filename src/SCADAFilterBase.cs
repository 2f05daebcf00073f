using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using GSF;
using GSF.Collections;
using GSF.IO;
using GSF.TimeSeries;
using GSF.TimeSeries.Adapters;
using GSF.TimeSeries.Data;
using GSF.Units.EE;

namespace SeldeRex
{
    /// <summary>
    /// Represents the base class for filter adapters used in SCADA (Supervisory Control and Data Acquisition) systems.
    /// </summary>
    /// <remarks>SCADAFilterBase provides common infrastructure for SCADA filter adapters, including support for
    /// persisted storage, measurement tracking, and standardized status handling. Derived classes should implement the
    /// abstract members to define specific SCADA filtering logic. The class is intended for use in scenarios requiring
    /// real-time measurement processing, status caching, and persistent value storage across adapter lifetimes.
    /// Disposal of this class must be handled according to the IDisposable pattern to ensure proper cleanup of
    /// persistent resources.</remarks>
    public abstract class SCADAFilterBase : FilterAdapterBase, ISCADACalc, IDisposable
    {
        // Default Constants

        /// <summary>
        /// Defines the default valid time tolerance value, in seconds.
        /// </summary>
        public const double DefaultValidTimeTolerance = SCADAHelpers.DefaultValidTimeTolerance;

        /// <summary>
        /// Default value for the <see cref="TrackLatestMeasurements"/> metadata setting.
        /// </summary>
        public const bool DefaultTrackLatestMeasurements = SCADAHelpers.DefaultTrackLatestMeasurements;

        /// <summary>
        /// Default value for the <see cref="TrackLastProcessedInputs"/> metadata setting.
        /// </summary>
        public const bool DefaultTrackLastProcessedInputs = true;

        // EMS / CIM derived-class contract

        /// <inheritdoc />
        public abstract IReadOnlyList<string> EMSNames { get; }

        /// <inheritdoc />
        public abstract IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount);

        // Fields
        private FileBackedDictionary<string, double> m_persistedStorage;
        private readonly ImmediateMeasurements m_latestMeasurements;
        private readonly Dictionary<MeasurementKey, IMeasurement> m_lastProcessedInputs = new();
        private readonly object m_lastProcessedInputsLock = new();
        private bool m_disposed;

        // Public Properties

        /// <summary>
        /// Defines flag that determines whether or not to track the latest received measurement values in a
        /// cache accessible to filter logic by overriding the virtual <see cref="OnProcessMeasurements"/>
        /// method.
        /// </summary>
        [ConnectionStringParameter]
        [DefaultValue(DefaultTrackLatestMeasurements)]
        [Description("Defines flag that determines whether or not to track the latest received measurement values in a cache accessible to filter logic.")]
        public virtual bool TrackLatestMeasurements { get; set; } = DefaultTrackLatestMeasurements;

        /// <summary>
        /// Defines flag that determines if last processed inputs should be tracked for diagnostic
        /// purposes (e.g. surfaced by <see cref="Status"/>). The cache is keyed by
        /// <see cref="MeasurementKey"/> and written under a private lock so that <see cref="Status"/>
        /// reads cannot race with worker-thread
        /// <see cref="ProcessMeasurements(IEnumerable{IMeasurement})"/> writes.
        /// </summary>
        [ConnectionStringParameter]
        [Description("Defines flag that determines if last processed inputs should be tracked for diagnostic purposes (e.g. surfaced by Status property).")]
        [DefaultValue(DefaultTrackLastProcessedInputs)]
        public bool TrackLastProcessedInputs { get; set; } = DefaultTrackLastProcessedInputs;

        /// <summary>
        /// Creates a new <see cref="SCADAFilterBase"/>.
        /// </summary>
        protected SCADAFilterBase()
        {
            // Lag and lead tolerances are judged against the local UTC clock rather than against
            // the newest measurement timestamp, so a stalled input stream does not move the
            // reference time.
            m_latestMeasurements = new ImmediateMeasurements
            {
                RealTimeFunction = () => DateTime.UtcNow
            };
        }

        /// <summary>
        /// Gets the lower bound on the total number of CIM argument slots (inputs plus outputs combined)
        /// this calculation supports. Override to permit fewer than <see cref="FilterAdapterBase.InputMeasurementKeys"/>
        /// + <see cref="FilterAdapterBase.OutputMeasurements"/> live signals for some N values.
        /// </summary>
        /// <remarks>
        /// The value is the minimum total count of CIM argument slots for a valid
        /// configuration, NOT the number of external signals. Defaults to 1.
        /// </remarks>
        public virtual int MinimumArgumentCount => 1;

        /// <summary>
        /// Gets the upper bound on the total number of CIM argument slots (inputs plus outputs combined)
        /// this calculation supports. Override to permit more than <see cref="FilterAdapterBase.InputMeasurementKeys"/>
        /// + <see cref="FilterAdapterBase.OutputMeasurements"/> live signals for some N values.
        /// </summary>
        /// <remarks>
        /// The value is the maximum total count of CIM argument slots for a valid
        /// configuration, NOT the number of external signals. Defaults to <see cref="MinimumArgumentCount"/>
        /// for fixed arity.
        /// </remarks>
        public virtual int MaximumArgumentCount => MinimumArgumentCount;

        /// <summary>
        /// Gets a boolean value indicating that input arguments are considered to be commutative such that they can be rearranged
        /// to make for the optimal vectorized implementation based on input signal characteristics.
        /// </summary>
        public virtual bool CommutativeVariableInputs => true;

        /// <summary>
        /// Always returns an empty result. Under the EMS / CIM contract, output
        /// positions are derived from <see cref="GetArgumentLayout"/> and not
        /// republished via this property. Provided solely for
        /// <see cref="ISCADACalc"/> interface compliance.
        /// </summary>
        public IReadOnlyList<int> OutputArgumentIndexes => Array.Empty<int>();

        /// <summary>
        /// Gets the SCADA calculation's companion adapters, if any.
        /// </summary>
        /// <remarks>
        /// Derived classes that require companion adapters override this virtual to declare
        /// them. The base returns <c>null</c> (no companions).
        /// </remarks>
        public virtual IReadOnlyList<Type> CompanionAdapters => null;

        /// <summary>
        /// Gets any additional input and/or output parameters that should be defined for this SCADA calculation.
        /// </summary>
        public IReadOnlyList<AdditionalParameter> AdditionalParameters => null;

        /// <summary>
        /// Gets an indicator that the SCADA calculation should be loaded as a singleton.
        /// </summary>
        public bool IsSingleton => false;

        /// <summary>
        /// Gets the connection string template for the singleton SCADA calculation. This should be a standard applications connection
        /// string template, specified as key-value pairs, that will be embedded with instance-specific settings to configure the singleton.
        /// </summary>
        public string SingletonConnectionStringTemplate => null;

        /// <summary>Derived per-instance from <see cref="AdditionalParameters"/>.</summary>
        public IReadOnlyList<string> AdditionalInputParameters =>
            SCADAHelpers.FilterAdditionalParameterNames(AdditionalParameters, SlotDirection.Input);

        /// <summary>Derived per-instance from <see cref="AdditionalParameters"/>.</summary>
        public IReadOnlyList<string> AdditionalOutputParameters =>
            SCADAHelpers.FilterAdditionalParameterNames(AdditionalParameters, SlotDirection.Output);

        /// <summary>
        /// Gets or sets primary keys of input measurements the filter adapter expects.
        /// </summary>
        [ConnectionStringParameter,
        CustomConfigurationEditor("GSF.TimeSeries.UI.WPF.dll", "GSF.TimeSeries.UI.Editors.MeasurementEditor"),
        DefaultValue(null),
        Description("Defines primary keys of input measurements the action adapter expects; can be one of a filter expression, measurement key, point tag or Guid.")]
        public override MeasurementKey[] InputMeasurementKeys
        {
            get => base.InputMeasurementKeys;
            set
            {
                // Assign the base keys first; the signal-type lookup and any later validation read
                // the new key set.
                base.InputMeasurementKeys = value;
                // Signal types are looked up again on every assignment so that index i of this
                // array always describes key i, which is the pairing that ValidateArgumentLayout
                // relies on.
                InputMeasurementKeyTypes = DataSource.GetSignalTypes(value, "ActiveMeasurements");
                
                // Cached values for keys that were just removed would otherwise still answer
                // GetValue and GetStatus calls.
                if (TrackLatestMeasurements)
                    LatestMeasurements.ClearMeasurementCache();
            }
        }

        /// <summary>
        /// Gets the <see cref="SignalType"/> values of the input measurements. The positions in the array map
        /// directly to the expected measurement input signals of the filter, if any, which are defined by the
        /// <see cref="FilterAdapterBase.InputMeasurementKeys"/> property.
        /// </summary>
        /// <remarks>
        /// A filter demands that its input signal types and count match, this array can be used to the
        /// filter logic to validate input signals.
        /// </remarks>
        public virtual SignalType[] InputMeasurementKeyTypes { get; private set; }

        /// <summary>
        /// Defines the allowed past time deviation tolerance, in seconds.
        /// </summary>
        [ConnectionStringParameter,
        DefaultValue(DefaultValidTimeTolerance),
        Description("Defines the allowed past time deviation tolerance, in seconds.")]
        public double LagTime
        {
            get => LatestMeasurements.LagTime;
            set => LatestMeasurements.LagTime = value;
        }

        /// <summary>
        /// Defines the allowed future time deviation tolerance, in seconds (can be sub-second).
        /// </summary>
        [ConnectionStringParameter,
        DefaultValue(DefaultValidTimeTolerance),
        Description("Defines the allowed future time deviation tolerance, in seconds (can be sub-second).")]
        public double LeadTime
        {
            get => LatestMeasurements.LeadTime;
            set => LatestMeasurements.LeadTime = value;
        }

        /// <summary>
        /// Gets any light-weight latest measurement cache available to filter logic.
        /// </summary>
        /// <remarks>
        /// This cache is only available if <see cref="TrackLatestMeasurements"/> is <c>true</c>.
        /// </remarks>
        public virtual ImmediateMeasurements LatestMeasurements => m_latestMeasurements;

        /// <summary>
        /// Measurements are processed only as they arrive and are never replayed over a past time
        /// range.
        /// </summary>
        public override bool SupportsTemporalProcessing => false;

        /// <summary>
        /// Returns the detailed status of the current <see cref="SCADAFilterBase"/>.
        /// </summary>
        public override string Status
        {
            get
            {
                StringBuilder status = new();

                status.Append(base.Status);
                status.AppendLine($"      Measurement tracking: {(TrackLatestMeasurements ? "Enabled" : "Disabled")}");
                status.AppendLine($"    Track processed inputs: {TrackLastProcessedInputs}");

                if (TrackLastProcessedInputs)
                {
                    // Read the property once so that the count and the loop below see the same
                    // array even if the keys are reassigned meanwhile.
                    MeasurementKey[] configuredInputs = InputMeasurementKeys;

                    if (configuredInputs is { Length: > 0 })
                    {
                        // Snapshot under the worker-thread lock so ToString() never races the
                        // indexer write in ProcessMeasurements. The snapshot is plain data.
                        Dictionary<MeasurementKey, IMeasurement> processedSnapshot;

                        // The copy is taken under the same lock that ProcessMeasurements writes
                        // under, and all formatting below reads only the copy, so the lock is held
                        // just for the copy.
                        lock (m_lastProcessedInputsLock)
                            processedSnapshot = new(m_lastProcessedInputs);

                        status.AppendLine();
                        // The snapshot count can exceed the configured count, because keys that
                        // are no longer configured, or that arrived without being configured, are
                        // still held in the cache.
                        status.AppendLine($"     Last processed inputs: {processedSnapshot.Count:N0} of {configuredInputs.Length:N0} measurement(s) processed");
                        status.AppendLine();

                        // Cap "last processed inputs" diagnostics — full S/X cardinality is unhelpful noise.
                        int displayCount = Math.Min(configuredInputs.Length, 10);

                        // Only the first ten configured keys are listed; for example, 25 inputs
                        // show 10 lines followed by "... and 15 additional input(s) not shown".
                        for (int i = 0; i < displayCount; i++)
                            SCADAHelpers.WriteMeasurementDetail(status, configuredInputs[i], processedSnapshot, "processed");

                        if (configuredInputs.Length > displayCount)
                            status.AppendLine($"... and {configuredInputs.Length - displayCount:N0} additional input(s) not shown".PadLeft(46));
                    }
                }

                status.AppendLine();

                return status.ToString();
            }
        }

        /// <summary>
        /// The storage file is opened lazily on first use, so adapters that never persist anything
        /// create no file. The name is fixed at that moment, so renaming the adapter later does not
        /// move the file.
        /// </summary>
        private FileBackedDictionary<string, double> PersistedStorage =>
            m_persistedStorage ??= SCADAHelpers.InitializePersistedStorage(Name);

        // Public Methods

        /// <inheritdoc />
        public override void Initialize()
        {
            // The base class parses the connection string into Settings and assigns keys;
            // everything below depends on that having happened.
            base.Initialize();

            // Capture adapter settings that require manual parsing, populate others manually
            Dictionary<string, string> settings = Settings;

            // These flags are read again by hand, before the lag and lead settings, because the
            // branch below depends on TrackLatestMeasurements.
            if (settings.TryGetValue(nameof(TrackLatestMeasurements), out string setting))
                TrackLatestMeasurements = setting.ParseBoolean();

            if (settings.TryGetValue(nameof(TrackLastProcessedInputs), out setting))
                TrackLastProcessedInputs = setting.ParseBoolean();

            if (TrackLatestMeasurements)
            {
                // double.Parse uses the current culture and throws on malformed text. When
                // tracking is off, the cache keeps whatever tolerances it already had.
                LatestMeasurements.LagTime = settings.TryGetValue(nameof(LagTime), out setting) ? double.Parse(setting) : DefaultValidTimeTolerance;
                LatestMeasurements.LeadTime = settings.TryGetValue(nameof(LeadTime), out setting) ? double.Parse(setting) : DefaultValidTimeTolerance;
                // A measurement outside the lag/lead window is still cached but marked bad, so the
                // quality helpers report it rather than silently dropping it.
                LatestMeasurements.OutlierOperation = TemporalOutlierOperation.PublishWithBadState;
            }

            // This runs last so that keys, signal types and tracking flags are final. A layout
            // mismatch throws InvalidOperationException and fails initialization.
            ValidateArgumentLayout();
        }
        
        protected override void Dispose(bool disposing)
        {
            // Repeated Dispose calls are no-ops because the flag is set in the finally block
            // below.
            if (m_disposed)
                return;

            try
            {
                // On the finalizer path the storage object is not touched, since it may already
                // have been finalized itself.
                if (!disposing)
                    return;

                m_persistedStorage?.Dispose();
                // Clearing the field means a later persisted-value access would lazily open the
                // file again.
                m_persistedStorage = null;
            }
            finally
            {
                // Setting the flag and calling the base in finally ensures both happen even if
                // disposing the storage throws.
                m_disposed = true;
                base.Dispose(disposing);
            }
        }

        protected virtual void ValidateArgumentLayout()
        {
            // The output count and output types are passed as zero and empty, so only input keys
            // and additional parameters are counted against the layout here.
            SCADAHelpers.ValidateArgumentLayout(
                MinimumArgumentCount,
                MaximumArgumentCount,
                GetArgumentLayout,
                InputMeasurementKeys?.Length ?? 0,
                /* actualOutputs */ 0,
                InputMeasurementKeyTypes,
                Array.Empty<SignalType>(),
                AdditionalParameters);
        }

        /// <summary>
        /// Normalizes a fixed-arity CIM layout into an <see cref="IReadOnlyList{T}"/>.
        /// </summary>
        /// <remarks>
        /// Fixed-arity calcs can simply <c>return Validate(populatedSlotCount, ...);</c>.
        /// </remarks>
        protected static IReadOnlyList<ArgumentSlot> Validate(int populatedSlotCount, IReadOnlyList<ArgumentSlot> layout) =>
            SCADAHelpers.ValidateFixedLayout(populatedSlotCount, layout);

        /// <inheritdoc />
        public override string GetShortStatus(int maxLength) =>
            string.Format("Filtered {0:N0} so far...", ProcessedMeasurements).CenterText(maxLength);

        /// <summary>
        /// Processes a collection of <see cref="IMeasurement"/> values to publish them to consumers.
        /// Will also update temporal measurements and last processed inputs, as configured.
        /// </summary>
        /// <param name="measurements">Incoming measurements to process.</param>
        /// <remarks>
        /// Note that all signal measurements should not be assumed to have been provided in
        /// the order requested as inputs, it is recommended to use the adapter's signal ID
        /// to reference input measurement parameter indexes, see <see cref="IndexOfInputMeasurementKey"/>.
        /// Also any unexpected input signals will show up in the collection this method is called with;
        /// do not assume inputs will always match expected signal ID's.
        /// Inheritors are expected to utilize the <see cref="OnProcessMeasurements"/> method to do
        /// their filter processing since this method does not expose a way to publish new measurements.
        /// </remarks>
        protected override void ProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            // The input is materialized into a list at most once, because it is enumerated up to
            // three times below and the source may be enumerable only once.
            IList<IMeasurement> inputs = measurements as IList<IMeasurement> ?? new List<IMeasurement>(measurements);

            // Both caches are updated before OnProcessMeasurements so that derived-class logic
            // reading GetValue or GetStatus sees this batch.
            if (TrackLatestMeasurements)
            {
                foreach (IMeasurement measurement in inputs)
                    m_latestMeasurements.UpdateMeasurementValue(measurement);
            }

            if (TrackLastProcessedInputs)
            {
                // Each key keeps only its latest measurement; within one batch, a later duplicate
                // overwrites an earlier one.
                lock (m_lastProcessedInputsLock)
                {
                    foreach (IMeasurement measurement in inputs)
                        m_lastProcessedInputs[measurement.Key] = measurement;
                }
            }

            // Derived classes receive every measurement in the batch, including unconfigured keys,
            // in arrival order.
            OnProcessMeasurements(inputs);
        }

        /// <summary>
        /// Processes a collection of <see cref="IMeasurement"/> values that can be used by
        /// inheritors to calculate new measurements. Use <see cref="FilterAdapterBase.OutputMeasurements"/>
        /// or <see cref="FilterAdapterBase.PublishMeasurements(IEnumerable{IMeasurement})"/> to
        /// publish any newly calculated measurements.
        /// </summary>
        /// <param name="measurements">Incoming measurements to process.</param>
        protected virtual void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
        }

        /// <summary>
        /// Gets the persisted value of specified <paramref name="variableName"/>, if found; otherwise <paramref name="defaultValue"/>.
        /// </summary>
        /// <param name="variableName">Name of variable for which to fetch persisted value.</param>
        /// <param name="defaultValue">Default value to return if specified <paramref name="variableName"/> was not found.</param>
        /// <returns>Persisted value of specified <paramref name="variableName"/>, if found; otherwise <paramref name="defaultValue"/>.</returns>
        protected double GetPersistedValue(string variableName, double defaultValue = SCADAHelpers.AnalogNullSentinel)
        {
            // A missing variable yields the analog-null sentinel by default, so IsAnalogNull-style
            // checks can tell "never stored" from a stored zero.
            return SCADAHelpers.GetPersistedValue(PersistedStorage, variableName, defaultValue);
        }

        /// <summary>
        /// Sets the persisted <paramref name="value"/> of specified <paramref name="variableName"/>.
        /// </summary>
        /// <param name="variableName">Name of variable for which to persist value.</param>
        /// <param name="value">Persisted value of specified <paramref name="variableName"/>.</param>
        protected void SetPersistedValue(string variableName, double value)
        {
            SCADAHelpers.SetPersistedValue(PersistedStorage, variableName, value);
        }

        /// <summary>
        /// Gets the persisted status of specified <paramref name="variableName"/>, if found; otherwise <paramref name="defaultStatus"/>.
        /// </summary>
        /// <param name="variableName">Name of variable for which to fetch persisted status.</param>
        /// <param name="defaultStatus">Default status to return if specified <paramref name="variableName"/> was not found.</param>
        /// <returns>Persisted value of specified <paramref name="variableName"/>, if found; otherwise <paramref name="defaultStatus"/>.</returns>
        protected ushort GetPersistedStatus(string variableName, ushort defaultStatus = 0)
        {
            // Status values share the same double-valued store as analog values, keyed by name, so
            // a value and a status under one name overwrite each other.
            return SCADAHelpers.GetPersistedStatus(PersistedStorage, variableName, defaultStatus);
        }

        /// <summary>
        /// Sets the persisted <paramref name="status"/> of specified <paramref name="variableName"/>.
        /// </summary>
        /// <param name="variableName">Name of variable for which to persist status.</param>
        /// <param name="status">Persisted status of specified <paramref name="variableName"/>.</param>
        protected void SetPersistedStatus(string variableName, ushort status)
        {
            SCADAHelpers.SetPersistedStatus(PersistedStorage, variableName, status);
        }

        /// <summary>
        /// Determines if a persisted value has been set for <paramref name="variableName"/>.
        /// </summary>
        /// <param name="variableName">Name of variable to check for persisted value.</param>
        /// <returns><c>true</c> if a persisted value has been set for <paramref name="variableName"/>; otherwise <c>false</c>.</returns>
        protected bool HasPersistedValue(string variableName) =>
            SCADAHelpers.HasPersistedValue(PersistedStorage, variableName);

        /// <summary>
        /// Determines whether latest measurements are available for the specified measurement <paramref name="key"/>.
        /// </summary>
        /// <param name="key">Measurement key to test.</param>
        /// <returns><c>true</c> if latest measurements are available for the specified measurement <paramref name="key"/>; otherwise <c>false</c>.</returns>
        /// <remarks>
        /// Note that <see cref="TrackLatestMeasurements"/> must be <c>true</c> for latest measurements to be available.
        /// </remarks>
        protected bool HasLatestMeasurement(MeasurementKey key) =>
            SCADAHelpers.HasLatestMeasurement(this, key);

        /// <summary>
        /// Determines whether measured value for specified measurement <paramref name="key"/> is a representation of a NULL,
        /// i.e., the sentinel "set to null" value.
        /// </summary>
        /// <param name="key">Measurement key to test.</param>
        /// <returns><c>true</c> if measured value for specified measurement <paramref name="key"/> is a representation of a NULL; otherwise <c>false</c>.</returns>
        protected bool IsAnalogNull(MeasurementKey key) =>
            SCADAHelpers.IsAnalogNull(this, key);

        /// <summary>
        /// Gets the current value of the requested measurement <paramref name="key"/>.
        /// </summary>
        /// <param name="key">Measurement key for which to request value.</param>
        /// <returns>The current value of the requested measurement <paramref name="key"/>.</returns>
        /// <remarks>
        /// <para>Note that <see cref="TrackLatestMeasurements"/> must be set to true for this method
        /// to consistently return expected results.</para>
        /// <para>Also, use <see cref="IsAnalogNull(GSF.TimeSeries.MeasurementKey)" /> to check if
        /// value is marked as a representation of a NULL ("set to null"); method will return a zero value
        /// if measurement value has not been cached or is marked as a representation of a NULL.
        /// </para></remarks>
        protected double GetValue(MeasurementKey key) =>
            SCADAHelpers.GetValue(this, key);

        /// <summary>
        /// Gets the current status of the requested measurement <paramref name="key"/>.
        /// </summary>
        /// <param name="key">Measurement key for which to request status value.</param>
        /// <returns>The current status of the requested measurement <paramref name="key"/>.</returns>
        /// <remarks>
        /// <para>Note that <see cref="TrackLatestMeasurements"/> must be set to true for this method
        /// to consistently return expected results.</para>
        /// <para>Status measurements will never have been set to null.</para>
        /// </remarks>
        protected ushort GetStatus(MeasurementKey key) =>
            SCADAHelpers.GetStatus(this, key);

        /// <summary>
        /// Gets the current value of the <see cref="IMeasurement.StateFlags" /> of the requested measurement <paramref name="key"/>.
        /// </summary>
        /// <param name="key">Measurement key for which to request state flags.</param>
        /// <returns>The current value of the <see cref="IMeasurement.StateFlags" /> of the requested measurement <paramref name="key"/>, if found; otherwise <see cref="MeasurementStateFlags.BadData"/>.</returns>
        /// <remarks>
        /// Note that <see cref="TrackLatestMeasurements"/> must be set to true for this method
        /// to consistently return expected results.
        /// </remarks>
        protected MeasurementStateFlags GetStateFlags(MeasurementKey key) =>
            SCADAHelpers.GetStateFlags(this, key);

        /// <summary>
        /// Determines whether the requested measured value for specified <paramref name="key"/> has a good quality.
        /// </summary>
        /// <param name="key">Measurement key for which to request quality.</param>
        /// <returns><c>true</c> if the requested measured value for specified <paramref name="key"/> has a good quality; otherwise <c>false</c>.</returns>
        protected bool IsQualityGood(MeasurementKey key) =>
            SCADAHelpers.IsQualityGood(this, key);

        /// <summary>
        /// Determines whether the requested measured value for specified <paramref name="key"/> has a garbage/bad quality.
        /// </summary>
        /// <param name="key">Measurement key for which to request quality.</param>
        /// <returns><c>true</c> if the requested measured value for specified <paramref name="key"/> has a garbage/bad quality; otherwise <c>false</c>.</returns>
        protected bool IsQualityGarbage(MeasurementKey key) =>
            SCADAHelpers.IsQualityGarbage(this, key);

        /// <summary>
        /// Determines whether the requested measured value for specified <paramref name="key"/> has a suspect quality.
        /// </summary>
        /// <param name="key">Measurement key for which to request quality.</param>
        /// <returns><c>true</c> if the requested measured value for specified <paramref name="key"/> has a suspect quality; otherwise <c>false</c>.</returns>
        protected bool IsQualitySuspect(MeasurementKey key) =>
            SCADAHelpers.IsQualitySuspect(this, key);

        /// <summary>
        /// Determines whether the requested measurement <paramref name="key"/> is marked as a concatenated phasor.
        /// </summary>
        /// <param name="key">Measurement key to test.</param>
        /// <returns><c>true</c> if the requested measurement <paramref name="key"/> is marked as a concatenated phasor; otherwise <c>false</c>.</returns>
        protected bool IsConcatenatedMeasurement(MeasurementKey key) =>
            SCADAHelpers.IsConcatenatedMeasurement(DataSource, key);

        /// <summary>
        /// Determines whether the requested measurement <paramref name="key"/> is marked as a constant phasor.
        /// </summary>
        /// <param name="key">Measurement key to test.</param>
        /// <returns><c>true</c> if the requested measurement <paramref name="key"/> is marked as a constant phasor; otherwise <c>false</c>.</returns>
        protected bool IsConstantMeasurement(MeasurementKey key) =>
            SCADAHelpers.IsConstantMeasurement(DataSource, key);
    }
}
