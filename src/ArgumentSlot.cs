using GSF.Units.EE;

namespace SeldeRex;

// One slot in the resolved argument layout. CIMSlot is 1-based.
public sealed record ArgumentSlot(
    int CIMSlot,
    SlotDirection Direction,
    SignalType SignalType,
    SlotArityRole Arity,
    string RoleName,
    string ShortToken);
