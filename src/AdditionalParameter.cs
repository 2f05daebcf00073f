/*
 * Describes an extra named slot: direction, signal type and pairing slot.
 */
using GSF.Units.EE;

namespace SeldeRex;

public sealed record AdditionalParameter(string Name, SlotDirection Direction, SignalType SignalType, int PairingCIMSlot = 0);
