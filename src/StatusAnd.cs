using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex;

/// <summary>
/// Prirero SCADA Calc <c>STATUS_AND</c> (<c>MAND</c>): Logical AND of status
/// inputs.
/// </summary>
/// <remarks>
/// <para>
/// This adapter AND-reduces over all configured input signals.
/// </para>
/// <para>
/// Truth table:
/// </para>
/// <code>
///   In1  In2 | Out
///    0    0  |  0
///    0    1  |  0
///    1    0  |  0
///    1    1  |  1
/// </code>
/// <para>
/// Output status bits are computed as:
/// </para>
/// <code>
///   Output.SBit = In1.SBit AND In2.SBit
///   Output.XBit = In1.XBit AND In2.XBit   (XS measurements only)
/// </code>
/// <para>
/// The X-bit path is exercised when the output measurement is marked as concatenated.
/// </para>
/// </remarks>
[Description("Prirero SCADA Calc STATUS_AND (MAND): Logical AND of status inputs.")]
public class StatusAnd : SCADACalcBase
{
    /// <summary>
    /// This calculation answers to the EMS name MAND.
    /// </summary>
    public override IReadOnlyList<string> EMSNames => ["MAND"];

    /// <summary>
    /// Two slots are the smallest valid layout: one operand and the result.
    /// </summary>
    public override int MinimumArgumentCount => 2;

    /// <summary>
    /// There is no upper bound on the slot count; the range message reads "at least 2".
    /// </summary>
    public override int MaximumArgumentCount => int.MaxValue;

    /// <summary>
    /// Every slot but the last is a DIGI operand, followed by one DIGI result; for example, 4 slots
    /// give 3 operands and 1 result.
    /// </summary>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        [
            ..Enumerable.Repeat(
                new ArgumentSlot(1,
                                SlotDirection.Input,
                                SignalType.DIGI,
                                SlotArityRole.Repeatable,
                                RoleName: "operand",
                                ShortToken: "AND"),
                populatedSlotCount - 1),
            new ArgumentSlot(2,
                             SlotDirection.Output,
                             SignalType.DIGI,
                             SlotArityRole.Fixed,
                             RoleName: "result",
                             ShortToken: "OUT")
        ];

    // ----- per-instance capabilities, detected once at Initialize -----

    // XS-sensitive: reads/writes the XBit only when the output measurement is marked as
    // concatenated. Detected once at Initialize from the configured output measurement.
    private bool m_isThreeState;

    public override void Initialize()
    {
        // Base initialization validates the layout first, so at least one output is configured by
        // the time it is indexed below.
        base.Initialize();
        // Three-state handling is fixed at Initialize; changing the output's description later has
        // no effect until the adapter is initialized again.
        m_isThreeState = IsConcatenatedMeasurement(OutputMeasurements[0].Key);
    }

    // AND-reduces the S-bit (and, for three-state outputs, the X-bit) across all input statuses.
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // Both bits start true, which is the identity for AND, and any input lacking a bit clears
        // it.
        bool sBit = true;
        // When the output is not three-state, the X bit starts false and stays false, so only bit
        // 0 can be set.
        bool xBit = m_isThreeState;

        // Every configured input is read from the latest-value cache, not only those in this
        // batch; an input never received reads as status 0 and clears both bits.
        foreach (MeasurementKey key in InputMeasurementKeys)
        {
            ushort inputStatus = GetStatus(key);

            if (!SCADAHelpers.HasSBit(inputStatus))
                sBit = false;

            if (m_isThreeState && !SCADAHelpers.HasXBit(inputStatus))
                xBit = false;
        }

        // The result is published with Normal flags whatever the quality of the inputs.
        PublishResult(
            SCADAHelpers.BuildStatus(sBit, xBit),
            MeasurementStateFlags.Normal);
    }
}
