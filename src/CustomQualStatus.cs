//******************************************************************************************************
//  CustomQualStatus.cs - Prirero SCADA calc PQUA
//
//   Partial RTU Fail calc. Raises an alarm when all voice-tie / link inputs
//   are bad quality.
//
//******************************************************************************************************
#region [ Using Statements ]

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GSF.TimeSeries;
using GSF.Units.EE;

#endregion

namespace SeldeRex;

/// <summary>
/// <b>Overview:</b> Prirero SCADA calculation <c>CUSTOM_QUAL_STATUS</c> (<c>PQUA</c>)<br /><br />
/// <pre>
/// Description: Calculates the Partial RTU Fail — determines validity of all link(s).
/// Arguments: input_status[1..] (in) | alarm (out)
/// </pre>
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_QUAL_STATUS (PQUA): Partial RTU Fail - raises alarm when all inputs are bad quality.")]
public class CustomQualStatus : SCADACalcBase
{
    /// <summary>
    /// Gets the collection of EMS names initially associated with this <see cref="CustomQualStatus"/> instance.
    /// </summary>
    public override IReadOnlyList<string> EMSNames => ["PQUA"];

    /// <summary>
    /// Gets the minimum number of calculation arguments associated with this <see cref="CustomQualStatus"/> instance.
    /// </summary>
    public override int MinimumArgumentCount => 2;

    /// <summary>
    /// Gets the maximum number of calculation arguments associated with this <see cref="CustomQualStatus"/> instance.
    /// </summary>
    public override int MaximumArgumentCount => int.MaxValue;

    /// <inheritdoc/>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        ArgumentSlot[] layout = new ArgumentSlot[populatedSlotCount];

        for (int i = 0; i < populatedSlotCount - 1; i++)
            layout[i] = new ArgumentSlot(i + 1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Repeatable, "input_status", "IN");

        layout[populatedSlotCount - 1] = new ArgumentSlot(populatedSlotCount, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "alarm", "ALM");

        return layout;
    }

    /// <inheritdoc/>
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // All input arguments are counted here.

        // Return alarm when no inputs are in good health.
        bool noGoodInputs = !InputMeasurementKeys.Any(IsQualityGood);
        // Inputs that are merely suspect or replaced still count as not good, so the alarm is
        // raised unless at least one input has good quality. The alarm output itself always
        // carries Normal flags.
        PublishResult(SCADAHelpers.BuildStatus(noGoodInputs, false), MeasurementStateFlags.Normal, 0);
    }
}
