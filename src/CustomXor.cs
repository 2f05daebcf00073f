//******************************************************************************************************
//  CustomXor.cs - Prirero SCADA calc VXOR
//
//   N-input XOR — a status output is true when inputs contain at least one
//   true state AND at least one false state. Supports single-state and
//   three-state (adds the X=INVALID/unknown bit) contexts.
//
//******************************************************************************************************
#region [ Using Statements ]

using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

#endregion

namespace SeldeRex;

/// <summary>
/// <b>Overview:</b> Prirero SCADA calculation <c>CUSTOM_XOR</c> (<c>VXOR</c>)<br /><br />
/// <pre>
/// Description: N-input XOR — output is true when inputs contain at least one true AND at least one false.
/// Arguments: input_status[1..n](in) | xor(out)
/// </pre>
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_XOR (VXOR): True when inputs contain at least one true AND at least one false.")]
public class CustomXor : SCADACalcBase
{
    #region [ Members ]

    /// <summary>
    /// Fixed at initialization from the output key; this is not re-evaluated per batch.
    /// </summary>
    private bool m_isThreeState;

    #endregion

    /// <summary>
    /// Gets the collection of EMS names initially associated with this <see cref="CustomXor"/> instance.
    /// </summary>
    public override IReadOnlyList<string> EMSNames => ["VXOR"];

    /// <summary>
    /// Gets the minimum number of calculation arguments associated with this <see cref="CustomXor"/> instance.
    /// </summary>
    public override int MinimumArgumentCount => 3;

    /// <summary>
    /// Gets the maximum number of calculation arguments associated with this <see cref="CustomXor"/> instance.
    /// </summary>
    public override int MaximumArgumentCount => int.MaxValue;

    /// <inheritdoc/>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        ArgumentSlot[] layout = new ArgumentSlot[populatedSlotCount];

        for (int i = 0; i < populatedSlotCount - 1; i++)
            layout[i] = new ArgumentSlot(i + 1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Repeatable, "input_status", "IN");

        layout[populatedSlotCount - 1] = new ArgumentSlot(populatedSlotCount, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "xor", "XOR");

        return layout;
    }

    /// <inheritdoc/>
    public override void Initialize()
    {
        base.Initialize();

        // Three-state evaluation applies when the output is a concatenated measurement
        m_isThreeState = IsConcatenatedMeasurement(OutputMeasurements[0].Key);
    }

    /// <inheritdoc/>
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // Each input sets exactly one of the S flags below, so with at least two inputs the XOR is
        // false only when every input agrees.
        bool hasSetBit = false;     // at least one input is true (S=SET)
        bool hasClearBit = false;   // at least one input is false (S=CLEAR)
        bool hasXBit = false;       // at least one input is unknown (X=INVALID) — three-state only
        bool hasClearXBit = false;  // at least one X=CLEAR — three-state only

        // Tally inputs using SCADAHelpers.HasSBit/HasXBit
        foreach (MeasurementKey key in InputMeasurementKeys)
        {
            ushort status = GetStatus(key);

            if (SCADAHelpers.HasSBit(status))
                hasSetBit = true;
            else
                hasClearBit = true;

            // In single-state mode the X tallies stay false and resultX is never set.
            if (!m_isThreeState)
                continue;

            if (SCADAHelpers.HasXBit(status))
                hasXBit = true;
            else
                hasClearXBit = true;
        }

        // XOR = true when (at least one SET) AND (at least one CLEAR)
        bool result = hasSetBit && hasClearBit;
        // The X result follows the same mixed-state rule as the S result, but it is computed
        // independently: the inputs that are invalid need not be the ones that are set.
        bool resultX = false;

        // Three-state variant additionally requires (at least one X=INVALID) AND (at least one X=CLEAR)
        if (m_isThreeState && hasXBit && hasClearXBit)
            resultX = true;

        // The output always carries Normal flags; input quality shows up only through the S and X
        // bits.
        PublishResult(SCADAHelpers.BuildStatus(result, resultX), MeasurementStateFlags.Normal, 0);
    }
}
