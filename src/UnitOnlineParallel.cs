/*
 * Decides whether a generating unit is online from its MW reading and one or more parallel breaker
 * statuses, and publishes a status with a quality flag. The layout puts unit MW first, then the
 * repeatable breakers, then four fixed analog settings, then the output. Processing finds the
 * settings by counting back from the end of the input keys and computes an online MW threshold. It
 * then scans the breakers and lets a good MW reading override the breaker result.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Prirero SCADA Calc UNIT_ONLINE_PARALLEL (CUOLP): Unit online detection from MW and parallel breakers.")]
    public class UnitOnlineParallel : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => new[] { "CUOLP" };

        public override int MinimumArgumentCount => 7;

        public override int MaximumArgumentCount => int.MaxValue;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            // Six slots are fixed, so the rest are breakers; the minimum of 7 ensures at least one
            // breaker.
            int numBreakers = populatedSlotCount - 6;
            var slots = new ArgumentSlot[populatedSlotCount];

            slots[0] = new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "unit MW", "MW");

            for (int i = 0; i < numBreakers; i++)
            {
                slots[1 + i] = new ArgumentSlot(2, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Repeatable, "unit breaker", "OLP");
            }

            int firstVarIdx = 1 + numBreakers;
            slots[firstVarIdx] = new ArgumentSlot(3, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "lower threshold", "TOL");
            slots[firstVarIdx + 1] = new ArgumentSlot(4, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "upper threshold", "TOL");
            slots[firstVarIdx + 2] = new ArgumentSlot(5, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "nameplate MW", "MW");
            slots[firstVarIdx + 3] = new ArgumentSlot(6, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "nameplate percent", "TOL");
            slots[firstVarIdx + 4] = new ArgumentSlot(7, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "unit online status", "STAT");

            return slots;
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            int n = InputMeasurementKeys.Length;
            var keyMw = InputMeasurementKeys[0];

            double threshLower = GetValue(InputMeasurementKeys[n - 4]);
            double threshUpper = GetValue(InputMeasurementKeys[n - 3]);
            double nameplateMw = GetValue(InputMeasurementKeys[n - 2]);
            // The threshold is the nameplate MW times the percent over 100, clamped to the lower
            // and upper limits. Example: nameplate 200 at 5 percent gives 10, which stays 10 with
            // limits of 2 and 15; 20 percent gives 40, which is clamped to 15.
            double onlineMwThreshold = GetValue(InputMeasurementKeys[n - 1]) / 100.0 * nameplateMw;

            if (onlineMwThreshold <= threshLower)
                onlineMwThreshold = threshLower;
            // The upper clamp runs last, so if the lower limit exceeds the upper, the upper limit
            // wins.
            if (onlineMwThreshold >= threshUpper)
                onlineMwThreshold = threshUpper;

            bool mwGood = IsQualityGood(keyMw);
            bool mwOnline = mwGood && GetValue(keyMw) >= onlineMwThreshold;

            bool hasParallel = false;
            bool anyBreakerUp = false;

            // Breakers occupy indices 1 through n-5. A breaker counts as present, or as up, only
            // when its quality is good.
            for (int i = 1; i < n - 4; i++)
            {
                var keyBreaker = InputMeasurementKeys[i];
                bool breakerGood = IsQualityGood(keyBreaker);

                if (breakerGood)
                {
                    hasParallel = true;
                }

                ushort stat = GetStatus(keyBreaker);
                if (SCADAHelpers.HasSBit(stat) && breakerGood)
                {
                    anyBreakerUp = true;
                }
            }

            bool outVal = false;
            bool isGarbage = false;

            if (anyBreakerUp)
            {
                outVal = true;
            }

            if (!mwGood || !hasParallel)
            {
                isGarbage = true;
            }

            // A good MW reading decides the output whatever the breakers say. Breakers decide only
            // when MW quality is not good, and that case is also flagged BadData. Example: a good
            // MW of 12 against a threshold of 10 with no breaker up gives true, flagged BadData.
            if (mwGood && mwOnline)
            {
                outVal = true;
                if (!anyBreakerUp)
                {
                    isGarbage = true;
                }
            }

            if (mwGood && !mwOnline)
            {
                outVal = false;
            }

            PublishResult(SCADAHelpers.BuildStatus(outVal, false), isGarbage ? MeasurementStateFlags.BadData : MeasurementStateFlags.Normal);
        }
    }
}
