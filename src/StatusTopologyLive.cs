/*
 * Declares a filter under the LIVE name whose arguments are all DIGI inputs, with no output slot
 * in its layout.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Prirero SCADA Calc STATUS_TOPOLOGY_LIVE (LIVE): Topology-based live status filter for a DNP3-backed DIGI point.")]
    public class StatusTopologyLive : SCADAFilterBase
    {
        public override IReadOnlyList<string> EMSNames => new[] { "LIVE" };

        public override int MinimumArgumentCount => 1;

        public override int MaximumArgumentCount => int.MaxValue;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            var slots = new ArgumentSlot[populatedSlotCount];
            // Slot numbers are 1-based and each populated slot gets its own number, so three
            // populated slots yield slots 1, 2 and 3.
            for (int i = 1; i <= populatedSlotCount; i++)
            {
                slots[i - 1] = new ArgumentSlot(i, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Repeatable, "live-status", "LIVE");
            }
            return slots;
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
        }
    }
}
