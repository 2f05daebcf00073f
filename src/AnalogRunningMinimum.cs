/*
 * Tracks the smallest valid analog value seen and republishes it on every pass, together with the
 * state flags of the sample that set it. The minimum and its flags are persisted whenever they
 * change and restored in Initialize, so the running value survives restarts.
 */
using GSF.TimeSeries;
using GSF.Units.EE;
using System.Collections.Generic;
using System.ComponentModel;

namespace SeldeRex;

[Description("Northbridge SCADA Calc ANALOG_RUNNING_MINIMUM (MIN): Running minimum of input value.")]
public class AnalogRunningMinimum : SCADACalcBase
{
    public override IReadOnlyList<string> EMSNames => new[] { "MIN" };

    public override int MinimumArgumentCount => 2;

    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount, new[] {
            new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "value", "VAL"),
            new ArgumentSlot(2, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "min",   "MIN")
        });

    private double m_min = double.MaxValue;
    private GSF.TimeSeries.MeasurementStateFlags m_minFlags = GSF.TimeSeries.MeasurementStateFlags.BadData;
    private bool m_hasValue;

    public override void Initialize()
    {
        base.Initialize();
        if (HasPersistedValue("m_min"))
        {
            m_min = GetPersistedValue("m_min", SCADAHelpers.AnalogNullSentinel);
            // The flags are stored as a uint converted to double, so they are cast back through
            // uint.
            m_minFlags = (GSF.TimeSeries.MeasurementStateFlags)(uint)GetPersistedValue("m_minFlags", 0d);
            m_hasValue = true;
        }
    }

    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        MeasurementKey valueKey = InputMeasurementKeys[0];
        // Bad or null input leaves the minimum unchanged. Once a value exists, it is republished
        // with BadTime added to its stored flags.
        if (IsQualityGarbage(valueKey) || IsAnalogNull(valueKey))
        {
            if (m_hasValue)
                PublishResult(m_min, m_minFlags | GSF.TimeSeries.MeasurementStateFlags.BadTime);
            return;
        }

        double value = GetValue(valueKey);
        GSF.TimeSeries.MeasurementStateFlags flags = GetStateFlags(valueKey);

        // Strictly less only; ties retain prior.
        if (!m_hasValue || value < m_min)
        {
            // Example: inputs 5, 2, 2, 8 publish 5, 2, 2, 2, and the flags of the first 2 are
            // kept.
            m_min = value;
            m_minFlags = flags;
            m_hasValue = true;
            SetPersistedValue("m_min", m_min);
            SetPersistedValue("m_minFlags", (uint)m_minFlags);
        }

        PublishResult(m_min, m_minFlags);
    }
}
