//******************************************************************************************************
//  CustomKVSelection.cs - Prirero SCADA calc CGKV
//
//   Selects a candidate bus kV from multiple local kV inputs. Uses a
//   configurable custom property (NominalKVs) to supply per-input nominal
//   kV values; inputs with good or replaced quality at or above 50% of
//   nominal are preferred over the fallback (last input).
//
//******************************************************************************************************
#region [ Using Statements ]

using System;
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.TimeSeries.Adapters;
using GSF.Units.EE;

#endregion

namespace SeldeRex;

/// <summary>
/// <b>Overview:</b> Prirero SCADA calculation <c>CUSTOM_KV_SELECTION</c> (<c>CGKV</c>)<br /><br />
/// <pre>
/// Description: Custom KV selection from local bus kV inputs.
/// Arguments: kv_alternate[1..n](in) | selected(out)
/// </pre>
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_KV_SELECTION (CGKV): Selects first good/replaced KV input above 50% of nominal voltage, else last input.")]
public class CustomKVSelection : SCADACalcBase
{
    #region [ Members ]

    /// <summary>
    /// An empty array disables the 50%-of-nominal check. Otherwise it holds exactly one entry per
    /// input, in input order.
    /// </summary>
    private double[] m_nominalKVs = [];

    #endregion

    /// <summary>
    /// Gets/sets comma-delimited nominal KV values, one per analog input, used for the 50%-of-nominal threshold check.
    /// </summary>
    [ConnectionStringParameter]
    [DefaultValue("")]
    [Description("Defines comma-delimited nominal KV values, one per analog input, used for the 50%-of-nominal threshold check.")]
    public string NominalKVs { get; set; } = "";

    /// <summary>
    /// Gets the collection of EMS names initially associated with this <see cref="CustomKVSelection"/> instance.
    /// </summary>
    public override IReadOnlyList<string> EMSNames => ["CGKV"];

    /// <summary>
    /// Gets the minimum number of calculation arguments associated with this <see cref="CustomKVSelection"/> instance.
    /// </summary>
    public override int MinimumArgumentCount => 2;

    /// <summary>
    /// Gets the maximum number of calculation arguments associated with this <see cref="CustomKVSelection"/> instance.
    /// </summary>
    public override int MaximumArgumentCount => int.MaxValue;

    /// <summary>
    /// CGKV's kv_alternate inputs represent distinct local bus measurements — commuted variants would represent a different bus and must not auto-share.
    /// </summary>
    public override bool CommutativeVariableInputs => false;

    /// <inheritdoc/>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        ArgumentSlot[] layout = new ArgumentSlot[populatedSlotCount];

        // Every slot except the last is a repeatable kV input, and the last slot is always the
        // single output, so at least 2 slots are required.
        for (int i = 0; i < populatedSlotCount - 1; i++)
            layout[i] = new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "kv_alternate", "KV");

        layout[populatedSlotCount - 1] = new ArgumentSlot(2, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "selected", "SEL");
        return layout;
    }

    /// <inheritdoc/>
    public override void Initialize()
    {
        static double[] parseNominalKVs(string setting)
        {
            if (string.IsNullOrWhiteSpace(setting))
                return [];

            // Empty entries are dropped, so "115,,230" yields two values rather than failing on
            // the blank.
            string[] entries = setting.Split([','], StringSplitOptions.RemoveEmptyEntries);
            List<double> values = new();

            for (int i = 0; i < entries.Length; i++)
            {
                string trimmed = entries[i].Trim();
                if (trimmed.Length == 0)
                    continue;

                // Parsing uses the current culture, so the decimal separator in the setting must
                // match the host's culture.
                if (!double.TryParse(trimmed, out double parsed))
                    throw new InvalidOperationException($"{nameof(NominalKVs)} entry #{values.Count + 1} (\"{trimmed}\") is not a valid floating-point number.");

                values.Add(parsed);
            }

            return values.ToArray();
        }

        base.Initialize();

        if (Settings.TryGetValue(nameof(NominalKVs), out string setting))
            NominalKVs = setting;

        m_nominalKVs = parseNominalKVs(NominalKVs);

        if (m_nominalKVs.Length == 0)
        {
            OnStatusMessage(GSF.Diagnostics.MessageLevel.Warning, $"{nameof(NominalKVs)} not configured — 50%-of-nominal threshold check is disabled; selection falls back to first good/replaced input.", null, GSF.Diagnostics.MessageFlags.None);
            return;
        }

        // A count mismatch stops initialization here, because the selection loop indexes nominal
        // values by input position.
        if (m_nominalKVs.Length != InputMeasurementKeys.Length)
            throw new InvalidOperationException($"{nameof(NominalKVs)} count ({m_nominalKVs.Length:N0}) does not match input measurement count ({InputMeasurementKeys.Length:N0}); supply one nominal-KV value per analog input.");
    }

    /// <inheritdoc/>
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        int lastIndex = InputMeasurementKeys.Length - 1;
        MeasurementKey lastKey = InputMeasurementKeys[lastIndex];

        // The last input is the fallback and is published as-is, whatever its quality, when no
        // input qualifies.
        double selectedValue = GetValue(lastKey);
        MeasurementStateFlags selectedFlags = GetStateFlags(lastKey);

        bool useNominalThreshold = m_nominalKVs.Length > 0;

        for (int i = 0; i < InputMeasurementKeys.Length; i++)
        {
            MeasurementKey key = InputMeasurementKeys[i];

            // Per-input nominal values are supplied by the NominalKVs custom property.
            if (useNominalThreshold)
            {
                double nominalKV = m_nominalKVs[i];
                // A nominal of zero or less excludes that input. Example: 60 kV read against a 115
                // kV nominal is about 52%, so it passes; 50 kV is about 43%, so it is skipped.
                if (nominalKV <= 0 || (Math.Abs(GetValue(key)) / nominalKV * 100.0) < 50.0)
                    continue;
            }

            // The first qualifying input in configured order wins, so input order sets the
            // priority.
            if (IsQualityGood(key) || IsReplaced(key))
            {
                selectedValue = GetValue(key);
                selectedFlags = GetStateFlags(key);
                break;
            }
        }

        PublishResult(selectedValue, selectedFlags, 0);
    }
}
