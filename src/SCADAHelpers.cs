using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using GSF;
using GSF.Collections;
using GSF.Configuration;
using GSF.IO;
using GSF.TimeSeries;
using GSF.TimeSeries.Adapters;
using GSF.TimeSeries.Data;
using GSF.Units.EE;

namespace SeldeRex
{
    /// <summary>
    /// Supplies a set of helper methods shared by this assembly's EMS adapters. Centralizes
    /// the CIM-slot count math that turns the <c>inputArgs</c> array into
    /// actual signal counts.
    /// </summary>
    internal static class SCADAHelpers
    {
        #region [ Members ]

        // Constants

        /// <summary>Defines the default valid time tolerance value, in seconds.</summary>
        public const double DefaultValidTimeTolerance = 1200.0D;

        /// <summary>
        /// Default value for the <c>TrackLatestMeasurements</c> metadata setting.
        /// </summary>
        internal const bool DefaultTrackLatestMeasurements = true;

        /// <summary>
        /// This value marks an analog reading as "set to null".
        /// </summary>
        public const double AnalogNullSentinel = -1E+34D;
        /// <summary>
        /// Any value within this distance of the sentinel counts as null; for example, -9.95E+33
        /// and -1.05E+34 both qualify, while -1E+29 does not.
        /// </summary>
        public const double AnalogNullEpsilon = 1E+33D;

        /// <summary>
        /// These are fixed trigonometric constants: sqrt(3), sin 30° and cos 30°.
        /// </summary>
        public const double SquareRootOf3 = 1.7320508075688772;
        public const double SineOf30 = 0.5;
        public const double CosineOf30 = 0.8660254037844386;

        // Fields

        /// <summary>
        /// Mask of measurement state flags that mark a value as unreasonable.
        /// </summary>
        public const MeasurementStateFlags UnreasonableMask =
            MeasurementStateFlags.OverRangeError | MeasurementStateFlags.MeasurementError;

        /// <summary>
        /// This is null until the first access of ConfigurationCachePath, and is then reused for
        /// the life of the process.
        /// </summary>
        private static string s_configurationCachePath;

        #endregion

        #region [ Properties ]

        /// <summary>
        /// Gets the configuration cache path used by SCADA calculation adapters to persist derived-value state.
        /// The directory is created on first access.
        /// </summary>
        public static string ConfigurationCachePath
        {
            get
            {
                if (string.IsNullOrEmpty(s_configurationCachePath))
                {
                    // The default is a ConfigurationCache folder under the application root; it is
                    // used only if the config file supplies no value.
                    s_configurationCachePath = $"{FilePath.GetAbsolutePath("")}{Path.DirectorySeparatorChar}ConfigurationCache{Path.DirectorySeparatorChar}";

                    CategorizedSettingsElementCollection systemSettings = ConfigurationFile.Current.Settings["systemSettings"];

                    // This registers the default entry in systemSettings; the value read back on
                    // the next line is what the config file holds.
                    systemSettings.Add("ConfigurationCachePath", s_configurationCachePath, "Defines the path used to cache serialized phasor protocol configurations");
                    // A trailing separator is guaranteed, so callers can append file names.
                    s_configurationCachePath = FilePath.AddPathSuffix(systemSettings["ConfigurationCachePath"].Value);

                    if (!Directory.Exists(s_configurationCachePath))
                        Directory.CreateDirectory(s_configurationCachePath);
                }

                return s_configurationCachePath;
            }
        }

        #endregion

        #region [ Methods ]

        /// <summary>
        /// Resolves the upper-cased <c>Device</c> value that other
        /// adapter-private dictionary keys are scoped under, given a signal identifier.
        /// </summary>
        public static string LookupDevice(this DataSet dataSource, Guid signalID)
        {
            DataRow measurement = dataSource.LookupMetadata(signalID);
            string device = null;

            // If no metadata row exists for the signal, the result is null rather than an empty
            // string.
            if (measurement is not null)
                device = measurement["Device"].ToString();

            // The device name is upper-cased so that keys built from it match regardless of the
            // metadata's casing.
            return device?.ToUpper();
        }

        /// <summary>
        /// Indicates whether <c>value</c> has the standard 16-bit quality status S-bit set.
        /// </summary>
        public static bool HasSBit(ushort value) => (value & 1) != 0;

        /// <summary>
        /// Indicates whether <c>value</c> has the standard 16-bit quality status X-bit set.
        /// </summary>
        public static bool HasXBit(ushort value) => (value & 2) != 0;

        /// <summary>
        /// Builds a 16-bit quality status from an S-bit and an optional X-bit:
        /// S at bit 0 (bit value 1), X at bit 1 (bit value 2).
        /// </summary>
        public static ushort BuildStatus(bool sBit, bool xBit = false)
        {
            // For example, sBit true and xBit true give 3; sBit true alone gives 1; both false
            // give 0.
            ushort result = 0;

            if (sBit) result |= 1;
            if (xBit) result |= 2;

            return result;
        }

        /// <summary>
        /// Computes the total count of populated CIM slots across <c>inputArgs</c> +
        /// <c>outputArgs</c> from the actual configured input/output signal counts.
        /// Additional input/output parameters occupy their own dedicated
        /// slots at the end of their respective arrays and are subtracted out per direction.
        /// </summary>
        internal static int GetTotalCIMSlotCount(int inputCount, int outputCount, IReadOnlyList<AdditionalParameter> additionalParameters)
        {
            // Additional parameters are counted per direction so they can be removed from the
            // total.
            int additionalInputCount = 0;
            int additionalOutputCount = 0;

            if (additionalParameters is not null)
            {
                foreach (AdditionalParameter param in additionalParameters)
                {
                    if (param.Direction == SlotDirection.Input)
                        additionalInputCount += 1;
                    else
                        additionalOutputCount += 1;
                }
            }

            // Example: 5 input keys, 1 output and 1 additional input parameter give 5 + 1 - 1 = 5
            // CIM slots.
            return (inputCount + outputCount) - additionalInputCount - additionalOutputCount;
        }

        /// <summary>
        /// Shared shell for <c>fixedLayout</c> implementations. Enforces the populated-count equals
        /// declared-slot-count contract and returns the layout, avoiding N implementations repeating
        /// an identical <c>if (populatedSlotCount != layout.Length) throw …; return layout;</c> sequence.
        /// </summary>
        internal static IReadOnlyList<ArgumentSlot> ValidateFixedLayout(
            int populatedSlotCount,
            IReadOnlyList<ArgumentSlot> layout)
        {
            // Fixed-arity layouts accept exactly their own length; any other populated count
            // throws.
            if (layout.Count != populatedSlotCount)
            {
                throw new InvalidOperationException(
                    $"Fixed-arity calculation expects exactly {layout.Count:N0} CIM argument slot(s) but was invoked with {populatedSlotCount:N0}.");
            }

            return layout;
        }

        /// <summary>
        /// Returns the <see cref="ArgumentSlot.CIMSlot"/> of every
        /// <see cref="SlotDirection.Output"/> slot in the given CIM layout.
        /// </summary>
        internal static IReadOnlyList<int> GetOutputArgumentIndexes(IReadOnlyList<ArgumentSlot> layout)
        {
            // The result follows layout order, not CIMSlot order.
            List<int> indexes = new();

            foreach (ArgumentSlot slot in layout)
            {
                if (slot.Direction == SlotDirection.Output)
                    indexes.Add(slot.CIMSlot);
            }

            return indexes;
        }

        /// <summary>
        /// Filters an <c>AdditionalParameter</c> list to the names of the
        /// parameters whose <c>Direction</c> matches <paramref name="direction"/>, or
        /// returns <c>null</c> when no such parameter is declared (preserving the
        /// <c>ISCADACalc.AdditionalInputParameters</c> /
        /// <c>AdditionalOutputParameters</c> nullability contract).
        /// </summary>
        /// <remarks>
        /// Keeping this in one place avoids each SCADA calc member writing an identical
        /// <c>{ Input/Output }</c> filter lambda.
        /// </remarks>
        internal static IReadOnlyList<string> FilterAdditionalParameterNames(
            IReadOnlyList<AdditionalParameter> parameters,
            SlotDirection direction)
        {
            // A null list passes through as null.
            if (parameters is null)
                return null;

            List<string> names = new();

            foreach (AdditionalParameter param in parameters)
            {
                if (param.Direction == direction)
                    names.Add(param.Name);
            }

            // An empty match also returns null, so callers see no parameters as null, never as an
            // empty list.
            return names.Count > 0 ? names : null;
        }

        /// <summary>
        /// Shared enforcer for the argument layout contract. Performs the total-count
        /// range check, the per-direction CIM-slot vs. additional-parameter count check, and the
        /// zip-validate of slot signal types against the actual signal types passed in.
        /// Thread safety: does not lock any adapter state — reads only
        /// the passed-in arrays and caller-supplied <paramref name="getArgumentLayout"/>. Callers must
        /// serialize their own property-setter access to the three arrays passed in.
        /// </summary>
        /// <param name="minArgCount">Minimum allowed total CIM slot count (<c>MinimumArgumentCount</c>).</param>
        /// <param name="maxArgCount">Maximum allowed total CIM slot count (<c>MaximumArgumentCount</c>).</param>
        /// <param name="getArgumentLayout">Function that returns the calc's layout for a given total slot count.</param>
        /// <param name="actualInputs">Configured number of input measurement keys.</param>
        /// <param name="actualOutputs">Configured number of output measurements.</param>
        /// <param name="inputMeasurementKeyTypes">Per-input-key <see cref="SignalType"/> values, indexed 0..actualInputs-1.</param>
        /// <param name="outputMeasurementTypes">Per-output <see cref="SignalType"/> values, indexed 0..actualOutputs-1.</param>
        /// <param name="additionalParameters">Calc-declared additional parameter slots.</param>
        /// <exception cref="InvalidOperationException">
        /// Thrown when the count is outside <paramref name="minArgCount"/>..<paramref name="maxArgCount"/>,
        /// when the layout does not align exactly with actuals and additional parameters, or when any
        /// input/output actual does not match the layout slot's <see cref="ArgumentSlot.SignalType"/>.
        /// </exception>
        internal static void ValidateArgumentLayout(
            int minArgCount,
            int maxArgCount,
            Func<int, IReadOnlyList<ArgumentSlot>> getArgumentLayout,
            int actualInputs,
            int actualOutputs,
            SignalType[] inputMeasurementKeyTypes,
            SignalType[] outputMeasurementTypes,
            IReadOnlyList<AdditionalParameter> additionalParameters)
        {
            // The range check is made against CIM slots, which exclude additional parameters; it
            // is not made against raw key counts.
            int totalArgCount = GetTotalCIMSlotCount(
                actualInputs,
                actualOutputs,
                additionalParameters);

            if (totalArgCount < minArgCount || totalArgCount > maxArgCount)
            {
                // int.MaxValue as the maximum is treated as unbounded, so the message reads "at
                // least N".
                string rangeDesc = minArgCount == maxArgCount
                    ? $"exactly {minArgCount:N0}"
                    : maxArgCount == int.MaxValue
                        ? $"at least {minArgCount:N0}"
                        : $"between {minArgCount:N0} and {maxArgCount:N0}";

                throw new InvalidOperationException(
                    $"Total CIM argument slot count {totalArgCount:N0} is outside the declared range for this calculation ({rangeDesc}).");
            }

            // The layout is requested for exactly the validated count, so variable-arity
            // calculations size their repeatable slots from it.
            IReadOnlyList<ArgumentSlot> layout = getArgumentLayout(totalArgCount);

            // A layout of the wrong length would misalign the type check below, so it is rejected
            // before any indexing.
            if (layout.Count != totalArgCount)
            {
                throw new InvalidOperationException(
                    $"'{nameof(ISCADACalc.GetArgumentLayout)}({totalArgCount:N0})' returned {layout.Count:N0} slots — expected exactly {totalArgCount:N0}.");
            }

            // CIM input/output slots only — additional parameters not counted on this side.
            int layoutInputs = 0;
            int layoutOutputs = 0;

            foreach (ArgumentSlot slot in layout)
            {
                if (slot.Direction == SlotDirection.Input) layoutInputs++;
                else layoutOutputs++;
            }

            int additionalInputCount = 0;
            int additionalOutputCount = 0;

            if (additionalParameters is not null)
            {
                foreach (AdditionalParameter param in additionalParameters)
                {
                    if (param.Direction == SlotDirection.Input) additionalInputCount += 1;
                    else additionalOutputCount += 1;
                }
            }

            // Each direction must match on its own; totals that agree can still hide inputs
            // swapped for outputs.
            if (actualInputs != layoutInputs + additionalInputCount)
            {
                throw new InvalidOperationException(
                    $"Configured input count {actualInputs:N0} does not match layout's {layoutInputs:N0} CIM input slot(s) plus {additionalInputCount:N0} additional input parameter(s).");
            }

            if (actualOutputs != layoutOutputs + additionalOutputCount)
            {
                throw new InvalidOperationException(
                    $"Configured output count {actualOutputs:N0} does not match layout's {layoutOutputs:N0} CIM output slot(s) plus {additionalOutputCount:N0} additional output parameter(s).");
            }

            // Zip-validate types against actuals. CIM input/output actuals first; additional
            // parameters follow in their respective directions.
            int inputCursor = 0;
            int outputCursor = 0;

            // Types are compared in layout order, so the n-th input slot of the layout must match
            // the n-th configured input key.
            foreach (ArgumentSlot slot in layout)
            {
                if (slot.Direction == SlotDirection.Input)
                {
                    // The count checks above keep the cursor within the number of configured
                    // inputs. The types array must hold an entry for each one.
                    SignalType actualType = inputMeasurementKeyTypes[inputCursor];

                    if (actualType != slot.SignalType)
                    {
                        throw new InvalidOperationException(
                            $"Input slot {inputCursor + 1:N0} ({slot.RoleName}, CIM ARG{slot.CIMSlot:000}) must be of type {slot.SignalType} but is {actualType}.");
                    }

                    inputCursor++;
                }
                else
                {
                    SignalType actualType = outputMeasurementTypes[outputCursor];

                    if (actualType != slot.SignalType)
                    {
                        throw new InvalidOperationException(
                            $"Output slot {outputCursor + 1:N0} ({slot.RoleName}, CIM ARG{slot.CIMSlot:000}) must be of type {slot.SignalType} but is {actualType}.");
                    }

                    outputCursor++;
                }
            }

            // Additional parameters occupy the remaining positions of each direction and are
            // checked against their declared SignalType.
            if (additionalParameters is not null)
            {
                // Additional parameters continue from where the CIM cursors stopped, so they must
                // be configured after all CIM inputs or outputs of their direction.
                foreach (AdditionalParameter param in additionalParameters)
                {
                    if (param.Direction == SlotDirection.Input)
                    {
                        SignalType actualType = inputMeasurementKeyTypes[inputCursor];

                        if (actualType != param.SignalType)
                        {
                            throw new InvalidOperationException(
                                $"Additional input parameter '{param.Name}' must be of type {param.SignalType} but is {actualType}.");
                        }

                        inputCursor++;
                    }
                    else
                    {
                        SignalType actualType = outputMeasurementTypes[outputCursor];

                        if (actualType != param.SignalType)
                        {
                            throw new InvalidOperationException(
                                $"Additional output parameter '{param.Name}' must be of type {param.SignalType} but is {actualType}.");
                        }

                        outputCursor++;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileBackedDictionary{K,V}"/> used by SCADA calculation adapters to persist
        /// derived-value state.
        /// </summary>
        /// <param name="name">The name used to compose the storage file name.</param>
        /// <returns>The new file-backed dictionary instance.</returns>
        /// <remarks>
        /// <para>Path composition: <c>{ConfigurationCachePath}{name}-PersistedStorage.bin</c>.</para>
        /// </remarks>
        internal static FileBackedDictionary<string, double> InitializePersistedStorage(string name)
        {
            // Example path: {ConfigurationCachePath}MyCalc-PersistedStorage.bin for an adapter
            // named MyCalc. Two adapters with the same name share one file.
            return new FileBackedDictionary<string, double>(Path.Combine(ConfigurationCachePath, $"{name}-PersistedStorage.bin"));
        }

        /// <summary>
        /// Gets the persisted value of the specified <c>variableName</c> in the given
        /// <paramref name="persistedStorage"/>, if found; otherwise <paramref name="defaultValue"/>.
        /// </summary>
        /// <param name="persistedStorage">The file-backed dictionary owned by the SCADA calculation adapter.</param>
        /// <param name="variableName">The key for which to fetch the persisted value.</param>
        /// <param name="defaultValue">The value returned when <paramref name="variableName"/> is not present in storage.</param>
        /// <returns>The persisted value for <paramref name="variableName"/>, or <paramref name="defaultValue"/> when not previously set.</returns>
        internal static double GetPersistedValue(
            FileBackedDictionary<string, double> persistedStorage,
            string variableName,
            double defaultValue)
        {
            // Only a missing key returns the default; a stored value, including the sentinel, is
            // returned as stored.
            return persistedStorage.TryGetValue(variableName, out double value) ? value : defaultValue;
        }

        /// <summary>
        /// Determines whether a persisted value has been set for the specified variable name
        /// in the given <paramref name="persistedStorage"/>.
        /// </summary>
        /// <param name="persistedStorage">The file-backed dictionary owned by the SCADA calculation adapter.</param>
        /// <param name="variableName">The key to test for a persisted value.</param>
        /// <returns><c>true</c> if a persisted value is stored for <paramref name="variableName"/>; otherwise, <c>false</c>.</returns>
        internal static bool HasPersistedValue(
            FileBackedDictionary<string, double> persistedStorage,
            string variableName) =>
            persistedStorage.ContainsKey(variableName);

        /// <summary>
        /// Persists the specified value for the specified variable name in the given
        /// <paramref name="persistedStorage"/>.
        /// </summary>
        /// <param name="persistedStorage">The file-backed dictionary owned by the SCADA calculation adapter.</param>
        /// <param name="variableName">The key under which to persist the value.</param>
        /// <param name="value">The numeric value to persist.</param>
        internal static void SetPersistedValue(
            FileBackedDictionary<string, double> persistedStorage,
            string variableName,
            double value)
        {
            persistedStorage[variableName] = value;
        }

        /// <summary>
        /// Gets the persisted status of the specified <c>variableName</c> in the given
        /// <paramref name="persistedStorage"/>, if found; otherwise <paramref name="defaultStatus"/>.
        /// </summary>
        /// <param name="persistedStorage">The file-backed dictionary owned by the SCADA calculation adapter.</param>
        /// <param name="variableName">The key for which to fetch the persisted status.</param>
        /// <param name="defaultStatus">The status returned when <paramref name="variableName"/> is not present in storage.</param>
        /// <returns>The persisted status for <paramref name="variableName"/>, or <paramref name="defaultStatus"/> when not previously set.</returns>
        internal static ushort GetPersistedStatus(
            FileBackedDictionary<string, double> persistedStorage,
            string variableName,
            ushort defaultStatus)
        {
            // A stored status comes back through a double-to-ushort cast; a value written by
            // SetPersistedStatus round-trips exactly.
            return (ushort)GetPersistedValue(persistedStorage, variableName, defaultStatus);
        }

        /// <summary>
        /// Persists the specified status for the specified variable name in the given
        /// <paramref name="persistedStorage"/>.
        /// </summary>
        /// <param name="persistedStorage">The file-backed dictionary owned by the SCADA calculation adapter.</param>
        /// <param name="variableName">The key under which to persist the status.</param>
        /// <param name="status">The 16-bit quality status to persist.</param>
        internal static void SetPersistedStatus(
            FileBackedDictionary<string, double> persistedStorage,
            string variableName,
            ushort status)
        {
            // ushort widens to double without loss, so any status from 0 to 65535 is stored
            // exactly.
            SetPersistedValue(persistedStorage, variableName, status);
        }

        /// <summary>
        /// Determines whether the device source of the requested measurement <paramref name="key"/> is
        /// marked as a concatenated phasor.
        /// </summary>
        /// <param name="dataSource">The adapter's <see cref="DataSet"/>; callers pass <c>this.DataSource</c>.</param>
        /// <param name="key">Measurement key to test.</param>
        /// <returns><c>true</c> if the requested measurement <paramref name="key"/> is marked as a concatenated phasor; otherwise <c>false</c>.</returns>
        /// <remarks>
        /// Convention is that phasor device source measurements have a source description
        /// containing the word "concatenated" to indicate this is a concatenated phasor.
        /// </remarks>
        internal static bool IsConcatenatedMeasurement(this DataSet dataSource, MeasurementKey key)
        {
            // A signal with no metadata row is reported as not concatenated.
            DataRow measurement = dataSource.LookupMetadata(key.SignalID);

            if (measurement is null)
                return false;

            string description = measurement.Field<string>("Description");

            // The match needs a space on both sides, so "concatenated" at the very start or end of
            // the description, or next to punctuation, is not detected.
            return description is not null && description.Contains(" concatenated ");
        }

        /// <summary>
        /// Determines whether the device source of the requested measurement <paramref name="key"/> is
        /// marked as a constant phasor.
        /// </summary>
        /// <param name="dataSource">The adapter's <see cref="DataSet"/>; callers pass <c>this.DataSource</c>.</param>
        /// <param name="key">Measurement key to test.</param>
        /// <returns><c>true</c> if the requested measurement <paramref name="key"/> is marked as a constant phasor; otherwise <c>false</c>.</returns>
        /// <remarks>
        /// Convention is that phasor device source measurements have a source description
        /// containing the word "constant" to indicate this is a constant phasor.
        /// </remarks>
        internal static bool IsConstantMeasurement(this DataSet dataSource, MeasurementKey key)
        {
            // A signal with no metadata row is reported as not constant.
            DataRow measurement = dataSource.LookupMetadata(key.SignalID);

            if (measurement is null)
                return false;

            string description = measurement.Field<string>("Description");

            // As with " concatenated ", the word must be surrounded by spaces to match.
            return description is not null && description.Contains(" constant ");
        }

        /// <summary>
        /// Determines whether latest measurements are available for the specified
        /// measurement <paramref name="key"/>.
        /// </summary>
        /// <param name="adapter">The calling SCADA calculation adapter; callers pass <c>this</c>.</param>
        /// <param name="key">Measurement key to test.</param>
        /// <returns><c>true</c> if latest measurements are available for the specified <paramref name="key"/>; otherwise <c>false</c>.</returns>
        /// <remarks>
        /// The calling adapter must be configured with <c>TrackLatestMeasurements = true</c>.
        /// </remarks>
        internal static bool HasLatestMeasurement(this ISCADACalc adapter, MeasurementKey key) =>
            adapter.LatestMeasurements.HasMeasurementID(key);

        /// <summary>
        /// Determines whether the requested measurement <paramref name="key"/> is a representation
        /// of a NULL, i.e., the sentinel "set to null" value.
        /// </summary>
        /// <param name="adapter">The calling SCADA calculation adapter; callers pass <c>this</c>.</param>
        /// <param name="key">Measurement key to test.</param>
        /// <returns><c>true</c> if measured value for specified <paramref name="key"/> is a representation of a NULL; otherwise <c>false</c>.</returns>
        /// <remarks>
        /// The calling adapter must be configured with <c>TrackLatestMeasurements = true</c>.
        /// </remarks>
        internal static bool IsAnalogNull(this ISCADACalc adapter, MeasurementKey key)
        {
            // A key with no cached value counts as null, so callers get "null" both before the
            // first update and when tracking is off.
            if (!adapter.HasLatestMeasurement(key))
                return true;

            // When value is null it will be marked with a -1E+34 value
            return Math.Abs(adapter.LatestMeasurements[key] - AnalogNullSentinel) < AnalogNullEpsilon;
        }

        /// <summary>
        /// Gets the current value of the requested measurement <paramref name="key"/>.
        /// </summary>
        /// <param name="adapter">The calling SCADA calculation adapter; callers pass <c>this</c>.</param>
        /// <param name="key">Measurement key for which to request value.</param>
        /// <returns>The current value of the requested measurement <paramref name="key"/>, or zero when not available.</returns>
        /// <remarks>
        /// <para>The calling adapter must be configured with <c>TrackLatestMeasurements = true</c>
        /// for this to consistently return expected results.</para>
        /// <para>Use <c>IsAnalogNull</c> to check if value is marked as a representation
        /// of a NULL ("set to null"); method will return a zero value when measurement value has not been
        /// cached or is marked as a representation of a NULL.</para>
        /// </remarks>
        internal static double GetValue(this ISCADACalc adapter, MeasurementKey key)
        {
            // A missing key yields zero, which cannot be told apart from a real zero without
            // HasLatestMeasurement.
            if (!adapter.HasLatestMeasurement(key))
                return 0.0D;

            return adapter.LatestMeasurements[key];
        }

        /// <summary>
        /// Gets the current status of the requested measurement <paramref name="key"/>.
        /// </summary>
        /// <param name="adapter">The calling SCADA calculation adapter; callers pass <c>this</c>.</param>
        /// <param name="key">Measurement key for which to request status value.</param>
        /// <returns>The current quality status of the requested measurement <paramref name="key"/>, or zero when not available.</returns>
        /// <remarks>
        /// <para>The calling adapter must be configured with <c>TrackLatestMeasurements = true</c>
        /// for this to consistently return expected results.</para>
        /// <para>Status measurements will never have been set to null.</para>
        /// </remarks>
        internal static ushort GetStatus(this ISCADACalc adapter, MeasurementKey key)
        {
            // The cached double is cast to ushort; a missing key gives status 0, which has neither
            // the S nor the X bit set.
            return (ushort)adapter.GetValue(key);
        }

        /// <summary>
        /// Gets the current value of the <c>StateFlags</c> of the requested measurement <paramref name="key"/>.
        /// </summary>
        /// <param name="adapter">The calling SCADA calculation adapter; callers pass <c>this</c>.</param>
        /// <param name="key">Measurement key for which to request state flags.</param>
        /// <returns>The current value of the <c>StateFlags</c> of the requested measurement <paramref name="key"/>, if found; otherwise <c>MeasurementStateFlags.BadData</c>.</returns>
        /// <remarks>
        /// The calling adapter must be configured with <c>TrackLatestMeasurements = true</c>
        /// for this to consistently return expected results.
        /// </remarks>
        internal static MeasurementStateFlags GetStateFlags(this ISCADACalc adapter, MeasurementKey key)
        {
            if (!adapter.HasLatestMeasurement(key))
                return MeasurementStateFlags.BadData;

            // Both a missing entry and a null measurement report BadData.
            return adapter.LatestMeasurements.Measurement(key)?.StateFlags ?? MeasurementStateFlags.BadData;
        }

        /// <summary>
        /// Determines whether the requested measured value for specified <paramref name="key"/> has a good quality.
        /// </summary>
        /// <param name="adapter">The calling SCADA calculation adapter; callers pass <c>this</c>.</param>
        /// <param name="key">Measurement key for which to request quality.</param>
        /// <returns><c>true</c> if the requested measured value for specified <paramref name="key"/> has a good quality; otherwise <c>false</c>.</returns>
        /// <remarks>
        /// Good quality is defined as the value not being marked with any of the measurement
        /// state flags <c>BadData</c>, <c>SuspectData</c>, <c>BadTime</c> or <c>SuspectTime</c>.
        /// <para>The calling adapter must be configured with <c>TrackLatestMeasurements = true</c>
        /// for this to consistently return expected results.</para>
        /// </remarks>
        internal static bool IsQualityGood(this ISCADACalc adapter, MeasurementKey key)
        {
            // A key with no cached value is never good.
            if (!adapter.HasLatestMeasurement(key))
                return false;

            // Quality is good only when none of the four bad or suspect data and time flags are
            // set.
            return (adapter.LatestMeasurements.Measurement(key)?.StateFlags & (MeasurementStateFlags.BadData | MeasurementStateFlags.SuspectData | MeasurementStateFlags.BadTime | MeasurementStateFlags.SuspectTime)) == 0;
        }

        /// <summary>
        /// Determines whether the requested measured value for specified <paramref name="key"/> has a garbage/bad quality.
        /// </summary>
        /// <param name="adapter">The calling SCADA calculation adapter; callers pass <c>this</c>.</param>
        /// <param name="key">Measurement key for which to request quality.</param>
        /// <returns><c>true</c> if the requested measured value for specified <paramref name="key"/> has a garbage/bad quality; otherwise <c>false</c>.</returns>
        /// <remarks>
        /// Garbage/Bad quality is defined as the value being marked with the measurement
        /// state flag <c>BadData</c>.
        /// <para>The calling adapter must be configured with <c>TrackLatestMeasurements = true</c>
        /// for this to consistently return expected results.</para>
        /// </remarks>
        internal static bool IsQualityGarbage(this ISCADACalc adapter, MeasurementKey key)
        {
            // A key with no cached value counts as garbage, so a never-seen input reads as bad
            // data rather than suspect.
            if (!adapter.HasLatestMeasurement(key))
                return true;

            // Only BadData counts here; suspect flags alone do not make a value garbage.
            return (adapter.LatestMeasurements.Measurement(key)?.StateFlags & MeasurementStateFlags.BadData) != 0;
        }

        /// <summary>
        /// Determines whether the requested measured value for specified <paramref name="key"/> has a suspect quality.
        /// </summary>
        /// <param name="adapter">The calling SCADA calculation adapter; callers pass <c>this</c>.</param>
        /// <param name="key">Measurement key for which to request quality.</param>
        /// <returns><c>true</c> if the requested measured value for specified <paramref name="key"/> has a suspect quality; otherwise <c>false</c>.</returns>
        /// <remarks>
        /// Suspect quality is defined as the value being marked with the measurement
        /// state flag <c>SuspectData</c>.
        /// <para>The calling adapter must be configured with <c>TrackLatestMeasurements = true</c>
        /// for this to consistently return expected results.</para>
        /// </remarks>
        internal static bool IsQualitySuspect(this ISCADACalc adapter, MeasurementKey key)
        {
            // A key with no cached value is not reported as suspect; IsQualityGarbage covers that
            // case.
            if (!adapter.HasLatestMeasurement(key))
                return false;

            // A null measurement is treated as Normal flags, so it is not suspect.
            return ((adapter.LatestMeasurements.Measurement(key)?.StateFlags ?? MeasurementStateFlags.Normal) & MeasurementStateFlags.SuspectData) != 0;
        }

        /// <summary>
        /// Appends a per-signal detail line to the given status builder for the shared <c>Status</c>
        /// diagnostic pattern: measurement tag (or <c>MeasurementKey</c> fallback), adjusted value,
        /// timestamp, and quality flags — or <c>&lt;not yet &lt;operation&gt;&gt;</c> when the
        /// snapshot has no entry for the key yet.
        /// </summary>
        /// <param name="status">The <see cref="StringBuilder"/> being assembled by the caller's <c>Status</c> override.</param>
        /// <param name="key">The signal whose measurement metadata and latest snapshot value to render.</param>
        /// <param name="snapshot">A thread-safe snapshot dictionary; callers must snapshot under their own lock before calling and pass only the snapshot here.</param>
        /// <param name="operation">The verb that failed to materialize yet — typically <c>"processed"</c> or <c>"computed"</c>.</param>
        internal static void WriteMeasurementDetail(
            StringBuilder status,
            MeasurementKey key,
            Dictionary<MeasurementKey, IMeasurement> snapshot,
            string operation)
        {
            MeasurementMetadata metadata = key.Metadata;
            // The key's string form stands in when no tag name exists, so every line has a label.
            string tag = string.IsNullOrEmpty(metadata.TagName) ? key.ToString() : metadata.TagName;
            string detail;

            // Only the snapshot passed in is read, so no adapter lock is needed here.
            if (snapshot.TryGetValue(key, out IMeasurement measurement))
                detail = $"{measurement.AdjustedValue:G6} @ {(DateTime)measurement.Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{measurement.StateFlags}]";
            else
                detail = $"<not yet {operation}>";

            // Labels are cut to 40 characters and right-aligned so that the " = " separators line
            // up.
            status.Append(tag.TruncateRight(40).PadLeft(40));
            status.Append(" = ");
            status.AppendLine(detail);
        }

        #endregion
    }
}
