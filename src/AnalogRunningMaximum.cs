/*
 * Tracks the largest valid analog value seen and republishes it on every pass, together with the
 * state flags of the sample that set it. The maximum and its flags are persisted whenever they
 * change and restored in Initialize, so the running value survives restarts.
 */
using GSF.TimeSeries;
using GSF.Units.EE;
using System.Collections.Generic;
using System.ComponentModel;

namespace SeldeRex;

[Description("Northbridge SCADA Calc ANALOG_RUNNING_MAXIMUM (MAX): Running maximum of input value.")]
public class AnalogRunningMaximum : SCADACalcBase
{
    public override IReadOnlyList<string> EMSNames => new[] { "MAX" };

    public override int MinimumArgumentCount => 2;

    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount, new[] {
            new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "value", "VAL"),
            new ArgumentSlot(2, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "max",   "MAX")
        });

    private double m_max = double.MinValue;
    private GSF.TimeSeries.MeasurementStateFlags m_maxFlags = GSF.TimeSeries.MeasurementStateFlags.BadData;
    private bool m_hasValue;

    public override void Initialize()
    {
        base.Initialize();
        if (HasPersistedValue("m_max"))
        {
            m_max = GetPersistedValue("m_max", SCADAHelpers.AnalogNullSentinel);
            // The flags are stored as a uint converted to double, so they are cast back through
            // uint.
            m_maxFlags = (GSF.TimeSeries.MeasurementStateFlags)(uint)GetPersistedValue("m_maxFlags", 0d);
            m_hasValue = true;
        }
    }

    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        MeasurementKey valueKey = InputMeasurementKeys[0];
        // Bad or null input leaves the maximum unchanged. Once a value exists, it is republished
        // with BadTime added to its stored flags.
        if (IsQualityGarbage(valueKey) || IsAnalogNull(valueKey))
        {
            if (m_hasValue)
                PublishResult(m_max, m_maxFlags | GSF.TimeSeries.MeasurementStateFlags.BadTime);
            return;
        }

        double value = GetValue(valueKey);
        GSF.TimeSeries.MeasurementStateFlags flags = GetStateFlags(valueKey);

        // Strictly greater only; ties retain prior.
        if (!m_hasValue || value > m_max)
        {
            // Example: inputs 4, 7, 7, 2 publish 4, 7, 7, 7, and the flags of the first 7 are
            // kept.
            m_max = value;
            m_maxFlags = flags;
            m_hasValue = true;
            SetPersistedValue("m_max", m_max);
            SetPersistedValue("m_maxFlags", (uint)m_maxFlags);
        }

        PublishResult(m_max, m_maxFlags);
    }
}
