/*
 * Splits a plant's total MW among its units in proportion to each unit's own MW reading, counting
 * only units whose breaker status has the S bit set. The layout checks for and arranges a 3N+1
 * argument list. Processing reads the plant total, sums the MW of units with breakers set, and
 * scales each such unit's share to the plant total. It then publishes all N outputs together with
 * one shared quality flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Prirero SCADA Calc UNIT_N_MW (CUNITNMW): Prorated unit net MW from plant total.")]
    public class UnitNMW : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => new[] { "CUNITNMW" };
        public override int MinimumArgumentCount => 4;
        public override int MaximumArgumentCount => int.MaxValue;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            // Slot count must be 3N+1: one plant total, then N unit MWs, N breakers and N outputs,
            // in that order. Example: one plant total, two MWs, two breakers and two outputs make
            // 7, which is 3*2+1.
            if ((populatedSlotCount - 1) % 3 != 0)
            {
                throw new InvalidOperationException("Total CIM slot count must be of the form 3N+1 (plant total plus N unit MWs, N unit breakers, and N outputs).");
            }

            int numUnits = (populatedSlotCount - 1) / 3;
            var slots = new ArgumentSlot[populatedSlotCount];

            slots[0] = new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "plant total MW", "MW");

            for (int i = 0; i < numUnits; i++)
            {
                slots[1 + i] = new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "unit MW", "MW");
            }

            for (int i = 0; i < numUnits; i++)
            {
                slots[1 + numUnits + i] = new ArgumentSlot(3, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Repeatable, "unit breaker", "STAT");
            }

            for (int i = 0; i < numUnits; i++)
            {
                slots[1 + 2 * numUnits + i] = new ArgumentSlot(4, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Repeatable, "unit net MW", "NMW");
            }

            return slots;
        }

        public override bool CommutativeVariableInputs => false;

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            double plantMw = GetValue(InputMeasurementKeys[0]);

            // Input keys exclude the N outputs, so they number 2N+1; with 5 keys, N is 2.
            int numUnits = (InputMeasurementKeys.Length - 1) / 2;
            double[] outputs = new double[numUnits];

            bool garbageFlag = false;
            double sumMw = 0.0;

            for (int i = 0; i < numUnits; i++)
            {
                var keyMw = InputMeasurementKeys[1 + i];
                var keyStat = InputMeasurementKeys[1 + numUnits + i];

                // Garbage quality on any unit's MW or breaker flags every output BadData,
                // including outputs for units whose breaker is not set.
                if (IsQualityGarbage(keyMw) || IsQualityGarbage(keyStat))
                {
                    garbageFlag = true;
                }

                ushort stat = GetStatus(keyStat);
                if (SCADAHelpers.HasSBit(stat))
                {
                    sumMw += GetValue(keyMw);
                }
            }

            for (int i = 0; i < numUnits; i++)
            {
                var keyMw = InputMeasurementKeys[1 + i];
                var keyStat = InputMeasurementKeys[1 + numUnits + i];

                ushort stat = GetStatus(keyStat);
                // Example: a plant total of 100 and unit MWs of 30 and 20 with both breakers set
                // give a sum of 50 and outputs of 60 and 40. With the second breaker clear, the
                // sum is 30 and the outputs are 100 and 0. A sum within 0.001 of zero sets every
                // output to 0 instead of dividing.
                if (SCADAHelpers.HasSBit(stat) && Math.Abs(sumMw) > 0.001)
                {
                    outputs[i] = GetValue(keyMw) / sumMw * plantMw;
                }
                else
                {
                    outputs[i] = 0.0;
                }
            }

            PublishResults(outputs, garbageFlag ? MeasurementStateFlags.BadData : MeasurementStateFlags.Normal);
        }
    }
}
