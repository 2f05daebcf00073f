/*
 * Reuses the AnalogAdd calculation under the OES and CES names and redefines only the argument
 * layout.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace SeldeRex;

[Description("Northbridge SCADA Calc ANALOG_OES (OES,CES): Analog OES calculation.")]
public class AnalogOes : AnalogAdd
{
    public override IReadOnlyList<string> EMSNames => new[] { "OES", "CES" };

    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        // The output comes first with CIM slot 2, and every other entry is a repeatable addend on
        // CIM slot 1. For example, 4 slots give one sum and three addends.
        int addendCount = populatedSlotCount - 1;
        var slots = new ArgumentSlot[populatedSlotCount];
        slots[0] = new ArgumentSlot(2, SlotDirection.Output, GSF.Units.EE.SignalType.ALOG, SlotArityRole.Fixed, "sum", "SUM");
        for (int i = 0; i < addendCount; i++)
            slots[1 + i] = new ArgumentSlot(1, SlotDirection.Input, GSF.Units.EE.SignalType.ALOG, SlotArityRole.Repeatable, "addend", "ADD");
        return slots;
    }
}
