/*
 * Republishes a value input, analog or status, with its quality flags widened by the condition of
 * a separate status driver input. The layout takes the type of the value slot and the output from
 * the configured second input type, and Initialize rejects any type other than ALOG or DIGI. Each
 * processing pass starts from the value's own flags, ORs in flags derived from the driver, and
 * publishes either a rebuilt status or the analog value with those flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GSF.TimeSeries;
using GSF.Units.EE;

namespace SeldeRex
{
    [Description("Prirero SCADA Calc STATUS_DRIVES_QUALITY_OF_REAL (SFNR): Status drives quality of real or status value.")]
    public class StatusDrivesQualityOfReal : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => new[] { "SFNR" };

        public override int MinimumArgumentCount => 3;

        public override bool CommutativeVariableInputs => false;

        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            // Before input types are known, the value and output slots default to ALOG.
            SignalType valueType = InputMeasurementKeyTypes != null && InputMeasurementKeyTypes.Length >= 2 ? InputMeasurementKeyTypes[1] : SignalType.ALOG;
            return new[]
            {
                new ArgumentSlot(1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "driver", "IN"),
                new ArgumentSlot(2, SlotDirection.Input, valueType, SlotArityRole.Fixed, "value", "IN"),
                new ArgumentSlot(3, SlotDirection.Output, valueType, SlotArityRole.Fixed, "result", "OUT")
            };
        }

        public override void Initialize()
        {
            base.Initialize();
            if (InputMeasurementKeyTypes[1] != SignalType.DIGI && InputMeasurementKeyTypes[1] != SignalType.ALOG)
            {
                throw new InvalidOperationException("Second input measurement (value) must be of type ALOG or DIGI.");
            }
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            var keyDriver = InputMeasurementKeys[0];
            var keyValue = InputMeasurementKeys[1];

            bool hasDriver = HasLatestMeasurement(keyDriver);
            MeasurementStateFlags stateValue = HasLatestMeasurement(keyValue)
                ? GetStateFlags(keyValue)
                : MeasurementStateFlags.BadData;

            // Flags are only ever ORed in, never cleared, so a value that arrives bad stays bad
            // even when the driver is healthy.
            if (!hasDriver)
            {
                stateValue |= MeasurementStateFlags.BadData | MeasurementStateFlags.ReceivedAsBad;
            }
            else
            {
                if (IsOld(keyDriver))
                {
                    // Only the driver's BadData and FlatlineAlarm bits are copied, so its other
                    // flags do not pass to the output.
                    stateValue |= GetStateFlags(keyDriver) & (MeasurementStateFlags.BadData | MeasurementStateFlags.FlatlineAlarm);
                }

                if (IsTelemetryFailed(keyDriver))
                {
                    stateValue |= MeasurementStateFlags.ReceivedAsBad;
                }

                if (IsQualitySuspect(keyDriver))
                {
                    stateValue |= MeasurementStateFlags.SuspectData;
                }
            }

            // The output type picks the form: a DIGI output is rebuilt from just the value's S and
            // X bits, and an analog output carries the value itself.
            if (OutputMeasurementTypes[0] == SignalType.DIGI)
            {
                ushort valueStatus = GetStatus(keyValue);
                PublishResult(SCADAHelpers.BuildStatus(SCADAHelpers.HasSBit(valueStatus), SCADAHelpers.HasXBit(valueStatus)), stateValue);
            }
            else
            {
                PublishResult(GetValue(keyValue), stateValue);
            }
        }
    }
}
