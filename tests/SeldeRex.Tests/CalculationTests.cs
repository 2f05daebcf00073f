/*
 * Runs each SeldeRex adapter through the test Host and compares what it publishes, written as
 * TAG=VALUE[:FLAGS] text, against an expected string. Host builds the adapter from its type and
 * connection string, initializes and starts it, feeds the '|'-separated batches and formats the
 * output, so every test is a string in and a string out. Four groups of tests cover per-batch
 * results, timer-driven results, a singleton publisher started from its own template, and state
 * carried to a new instance that reuses the first one's name. Each Host is disposed by its using
 * statement, which stops the adapter.
 */
using System;
using SeldeRex;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// One test a job: each adapter run as the host runs it, checked on what it publishes.
/// </summary>
public class CalculationTests
{
    /// <summary>
    /// Each row gives the adapter type, its connection string, batches separated by '|' and the
    /// expected outputs joined by " | ", one part per batch, with "-" where a batch led to no
    /// publication. Later batches name only the inputs that change, so AnalogDivision's "A1=10
    /// A2=4|A2=0" expects the second batch to still see A1=10. Values are shown to six significant
    /// digits, so 502.044 stands for a longer result. For the BitInverter filter row each part is
    /// the whole batch after filtering, so D3, which is not among its inputs, is shown as received.
    /// </summary>
    [Theory]
    [InlineData(typeof(AnalogAbsoluteValue), "InputMeasurementKeys={A1}; OutputMeasurements={A2}", "A1=-5.2", "A2=5.2")]
    [InlineData(typeof(AnalogAdd), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={A4}", "A1=2 A2=3|A3=-1E34|A3=4", "A4=5 | A4=5 | A4=9")]
    [InlineData(typeof(AnalogOes), "InputMeasurementKeys={A1;A2}; OutputMeasurements={A3}", "A1=1 A2=2", "A3=3")]
    [InlineData(typeof(AnalogSubtract), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={A4}", "A1=100 A2=30 A3=20", "A4=50")]
    [InlineData(typeof(AnalogMultiplication), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={A4}", "A1=2 A2=3 A3=-1E34", "A4=6")]
    [InlineData(typeof(AnalogDivision), "InputMeasurementKeys={A1;A2}; OutputMeasurements={A3}", "A1=10 A2=4|A2=0", "A3=2.5 | A3=0:BadTime")]
    [InlineData(typeof(CustomDivNoUnreas), "InputMeasurementKeys={A1;A2}; OutputMeasurements={A3}", "A1=10|A2=4|A2=0", "A3=0 | A3=2.5 | A3=0")]
    [InlineData(typeof(AnalogExponentiation), "InputMeasurementKeys={A1;A2}; OutputMeasurements={A3}", "A1=2 A2=10", "A3=1024")]
    [InlineData(typeof(AnalogSquareRoot), "InputMeasurementKeys={A1}; OutputMeasurements={A2}", "A1=16|A1=-4", "A2=4 | A2=0:BadTime")]
    [InlineData(typeof(AnalogRunningMaximum), "InputMeasurementKeys={A1}; OutputMeasurements={A2}", "A1=5|A1=3|A1=7|A1=9:BadData", "A2=5 | A2=5 | A2=7 | A2=7:BadTime")]
    [InlineData(typeof(AnalogRunningMinimum), "InputMeasurementKeys={A1}; OutputMeasurements={A2}", "A1=5|A1=7|A1=3", "A2=5 | A2=5 | A2=3")]
    [InlineData(typeof(AnalogDifferenceAndHold), "InputMeasurementKeys={A1;A2}; OutputMeasurements={A3}", "A1=100|A1=103.5|A1=90:SuspectData", "A3=0:BadTime | A3=3.5 | A3=0:BadTime")]
    [InlineData(typeof(AnalogMovementDetector), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={D1}", "A2=0.5 A1=10|A1=10.5|A1=10.7|A1=-1E34|A1=10.9", "D1=0 | D1=1 | D1=0 | D1=0:BadTime | D1=0")]
    [InlineData(typeof(AnalogConditionalReplacement), "InputMeasurementKeys={A1;A2;D1}; OutputMeasurements={A3}", "A1=1 A2=2 D1=1|D1=0|D1=1:BadData", "A3=1 | A3=2 | A3=2:BadTime")]
    [InlineData(typeof(AnalogConditional2ndOrderEqu), "InputMeasurementKeys={A1;A2;D1}; OutputMeasurements={A3}", "A1=3 A2=2 D1=1|D1=1:BadData|D1=0", "A3=18 | A3=18:BadTime | A3=0")]
    [InlineData(typeof(AnalogMaximumAcrossPhases), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={A4}", "A1=1 A2=5 A3=3|A1=9:BadData|A3=8 A1=1", "A4=5 | A4=5:BadTime | A4=8")]
    [InlineData(typeof(AnalogLimitViolation), "InputMeasurementKeys={A1;A2}; OutputMeasurements={D1}", "A1=1|A2=2|A2=3:OverRangeError", "D1=1 | D1=0 | D1=1")]
    [InlineData(typeof(AnalogStatusPointCounter), "InputMeasurementKeys={D1;D2;D3}; OutputMeasurements={A1}", "D1=1 D2=0 D3=3", "A1=2")]
    [InlineData(typeof(AnalogThresholdCounter), "InputMeasurementKeys={A1;A2;A3;A4}; OutputMeasurements={A5}", "A1=5 A2=10 A3=15 A4=10", "A5=1")]
    [InlineData(typeof(CustomIntegrationSum), "InputMeasurementKeys={A1;D1}; OutputMeasurements={A2;A3}; reset_trigger=D1", "A1=5|A1=7|D1=1|A1=2|A1=-1E34", "A2=1 A3=5 | A2=2 A3=12 | A2=0 A3=0 | A2=1 A3=2 | A2=1:BadTime A3=2:BadTime")]
    [InlineData(typeof(CustomAvgNInputs), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={A4}", "A1=10 A2=20 A3=30", "A4=20")]
    [InlineData(typeof(CustomAnalogAlternateValues), "InputMeasurementKeys={A1;A2;A3;A4}; OutputMeasurements={D1;A5}", "A1=1 A2=10:WarningHigh A3=10.5 A4=12:SuspectData|A3=12", "D1=0 A5=10.5 | D1=1 A5=12")]
    [InlineData(typeof(CustomBusSummation), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={D1}", "A1=2 A2=5 A3=-3|A3=-4", "D1=1 | D1=0")]
    [InlineData(typeof(CustomKVSelection), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={A4}; NominalKVs=115,230,13.8", "A1=60 A2=120 A3=20|A1=50|A2=100", "A4=60 | A4=120 | A4=20")]
    [InlineData(typeof(CustomAmpsNoUnreas), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={A4}", "A1=3 A2=4 A3=13.8|A3=1", "A4=209.137 | A4=0")]
    [InlineData(typeof(CustomDemandScan), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={D1}", "A1=1|A1=2|A2=5|A1=3:SuspectData|A1=-1E34|A1=3", "- | D1=1 | - | - | - | -")]
    [InlineData(typeof(CustomQualStatus), "InputMeasurementKeys={D1;D2}; OutputMeasurements={D3}", "D1=1:BadData D2=0:SuspectData|D2=0", "D3=1 | D3=0")]
    [InlineData(typeof(CustomXor), "InputMeasurementKeys={X1;X2}; OutputMeasurements={X3}", "X1=1 X2=2|X1=3 X2=3", "X3=3 | X3=0")]
    [InlineData(typeof(Custom3StateToAnalog), "InputMeasurementKeys={X1}; OutputMeasurements={A1}", "X1=2|X1=3", "A1=1 | A1=3")]
    [InlineData(typeof(ElectricAmpsFromMwMvarKv), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={A4}", "A1=100 A2=0 A3=115|A3=0", "A4=502.044 | A4=0:BadTime")]
    [InlineData(typeof(ElectricMvaAndAmpsFromMwMvarKv), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={A4;A5}", "A1=80 A2=60 A3=230|A3=0", "A4=100 A5=251.022 | A4=100:BadTime A5=0:BadTime")]
    [InlineData(typeof(ElectricMvaFromMwAndMvar), "InputMeasurementKeys={A1;A2}; OutputMeasurements={A3}", "A1=30 A2=40", "A3=50")]
    [InlineData(typeof(ElectricMvarFromMvaAndMw), "InputMeasurementKeys={A1;A2}; OutputMeasurements={A3}", "A1=50 A2=30|A2=60", "A3=40 | A3=0:BadData")]
    [InlineData(typeof(ElectricMvaFromAmpsAndKv), "InputMeasurementKeys={A1;A2}; OutputMeasurements={A3}", "A1=200 A2=13.8", "A3=4.78046")]
    [InlineData(typeof(ElectricMvaFrom3AmpsAndKv), "InputMeasurementKeys={A1;A2;A3;A4}; OutputMeasurements={A5}", "A1=100 A2=200 A3=300 A4=13.8", "A5=4.78046")]
    [InlineData(typeof(ElectricKvaFrom3AmpsAndKv), "InputMeasurementKeys={A1;A2;A3;A4}; OutputMeasurements={A5}", "A1=100 A2=200 A3=300 A4=13.8", "A5=4780.46")]
    [InlineData(typeof(ElectricGroundCurrent), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={A4}", "A1=100 A2=0 A3=0|A2=100|A3=100", "A4=100 | A4=100 | A4=0")]
    [InlineData(typeof(MaskingAVR), "InputMeasurementKeys={D1;D2}; OutputMeasurements={D3}", "D1=1 D2=0|D1=0", "D3=0 | D3=1")]
    [InlineData(typeof(StatusAnd), "InputMeasurementKeys={X1;X2}; OutputMeasurements={X3}", "X1=3 X2=3|X2=1|X2=2", "X3=3 | X3=1 | X3=2")]
    [InlineData(typeof(StatusOr), "InputMeasurementKeys={D1;D2}; OutputMeasurements={D3}", "D1=0 D2=2|D2=3", "D3=0 | D3=1")]
    [InlineData(typeof(StatusNot), "InputMeasurementKeys={X1}; OutputMeasurements={X2}", "X1=0|X1=3|X1=1", "X2=3 | X2=0 | X2=2")]
    [InlineData(typeof(StatusNot), "InputMeasurementKeys={X1}; OutputMeasurements={D1}", "X1=0", "D1=1")]
    [InlineData(typeof(StatusAndNot), "InputMeasurementKeys={D1;D2}; OutputMeasurements={D3}", "D1=1 D2=0|D2=1", "D3=1 | D3=0")]
    [InlineData(typeof(StatusOrAnd), "InputMeasurementKeys={D1;D2;D3}; OutputMeasurements={D4}", "D1=0 D2=1 D3=1|D3=0|D2=0 D3=1", "D4=1 | D4=0 | D4=0")]
    [InlineData(typeof(StatusGreaterThanOrEqual), "InputMeasurementKeys={A1;A2}; OutputMeasurements={D1}", "A1=10 A2=10|A1=9", "D1=1 | D1=0")]
    [InlineData(typeof(StatusGreaterThanOrEqualDb), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={D1}", "A1=100 A2=100 A3=5|A1=96|A1=94|A1=99", "D1=1 | D1=1 | D1=0 | D1=0")]
    [InlineData(typeof(StatusSrFlipFlop), "InputMeasurementKeys={D1;D2}; OutputMeasurements={D3}", "D1=1|D1=0|D2=1 D1=1|D2=1:BadData", "D3=1 | D3=1 | D3=0 | D3=1")]
    [InlineData(typeof(StatusDrivesQualityOfReal), "InputMeasurementKeys={D1;A1}; OutputMeasurements={A2}", "D1=1:SuspectData A1=7|D1=1:ReceivedAsBad|D1=1:FlatlineAlarm", "A2=7:SuspectData | A2=7:ReceivedAsBad | A2=7:FlatlineAlarm")]
    [InlineData(typeof(UnitNMW), "InputMeasurementKeys={A1;A2;A3;D1;D2}; OutputMeasurements={A4;A5}", "A1=90 A2=20 A3=40 D1=1 D2=1|D2=0|A3=40:BadData", "A4=30 A5=60 | A4=90 A5=0 | A4=90:BadData A5=0:BadData")]
    [InlineData(typeof(UnitOnlineParallel), "InputMeasurementKeys={A1;D1;D2;A2;A3;A4;A5}; OutputMeasurements={D3}", "A1=50 D1=0 D2=1 A2=5 A3=20 A4=200 A5=5|A1=5|A1=50 D2=0", "D3=1 | D3=0 | D3=1:BadData")]
    [InlineData(typeof(BitInverter), "TargetBits=1; InputMeasurementKeys={D1;D2}", "D1=1 D2=2 D3=2", "D1=0 D2=3 D3=2")]
    [InlineData(typeof(StatusTopologyLive), "InputMeasurementKeys={D1;D2}", "D1=1 D2=2", "D1=1 D2=2")]
    public void AdapterPublishesWhatItComputesFromItsInputs(Type adapterType, string connectionString, string batches, string expected)
    {
        using Host host = new(adapterType, connectionString);
        // Feed returns all batch parts in one string, so a mismatch in any batch fails the whole
        // row, and the failure message shows every part side by side.
        Assert.Equal(expected, host.Feed(batches));
    }

    /// <summary>
    /// Scheduled calculations publish from a timer rather than per batch, so each row feeds one
    /// batch and then waits for as many published measurements as the expected string has
    /// space-separated entries. For example, "A3=120 D1=1" waits for 2, and the
    /// CustomDeadmanMonitor row waits for 12.
    /// </summary>
    [Theory]
    [InlineData(typeof(AnalogAveragingAveragePart), "InputMeasurementKeys={A1;A2}; OutputMeasurements={A3;D1}", "A1=1200 A2=10", "A3=120 D1=1")]
    [InlineData(typeof(AnalogAveragingAveragePart), "InputMeasurementKeys={A1;A2}; OutputMeasurements={A3;D1}", "A1=1200 A2=0", "A3=0:BadTime D1=0:BadTime")]
    [InlineData(typeof(CustomIntegrationAvg), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={A4;D1}", "A1=1200 A2=10 A3=5", "A4=120 D1=1")]
    [InlineData(typeof(CustomIntegrationAvg), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={A4;D1}", "A1=1200 A2=10 A3=20", "A4=0:BadTime D1=0:BadTime")]
    [InlineData(typeof(CustomDeadmanMonitor), "InputMeasurementKeys={A1;A2;A3;A4}; OutputMeasurements={A5;A6;D1;A7}", "A1=1 A2=1 A3=2 A4=42",
        "A5=1 A6=1 D1=1 A7=42 A5=1 A6=2 D1=1 A7=42 A5=1 A6=2 D1=0 A7=42:BadData")]
    public void ScheduledCalculationPublishesOnItsTimer(Type adapterType, string connectionString, string batch, string expected)
    {
        // ScheduleInterval is read after the calculation's own default, so a short one can be set.
        using Host host = new(adapterType, $"{connectionString}; ScheduleInterval=200");
        // Feed's own result is ignored because WaitFor counts from the first measurement ever
        // published, so whatever the timer publishes while Feed runs is still included.
        host.Feed(batch);
        // WaitFor gives up after ten seconds and returns what it has, so too few publications fail
        // the assertion with a short string instead of blocking the test.
        Assert.Equal(expected, host.WaitFor(expected.Split(' ').Length));
    }

    /// <summary>
    /// ConstantPublisher is started from the connection string template it offers as a singleton,
    /// with a short ScheduleInterval appended so the test does not wait for its default period.
    /// </summary>
    [Fact]
    public void ConstantPublisherRunsFromItsSingletonTemplate()
    {
        // This instance is made only to read its catalogue properties and is never initialized or
        // started; the running adapter is a separate one created by Host.
        ConstantPublisher catalogue = new();
        // The template is used as the whole connection string below, so the test first checks that
        // the adapter declares itself a singleton.
        Assert.True(catalogue.IsSingleton);

        using Host host = new(typeof(ConstantPublisher), $"{catalogue.SingletonConnectionStringTemplate}; ScheduleInterval=200");
        // No batch is fed, so everything comes from the timer. The expected four measurements need
        // KV115 and KV230 each published twice within WaitFor's ten seconds.
        Assert.Equal("KV115=115 KV230=230 KV115=115 KV230=230", host.WaitFor(4));
    }

    /// <summary>
    /// Each row feeds "before" to one instance, disposes it, then feeds "after" to a second
    /// instance with the same name and checks only the second's output. For AnalogRunningMaximum, a
    /// fresh instance fed A1=5 publishes A2=5 in the first theory, so the expected A2=7 holds only
    /// if the 7 seen by the first instance reached the second.
    /// </summary>
    [Theory]
    [InlineData(typeof(AnalogRunningMaximum), "InputMeasurementKeys={A1}; OutputMeasurements={A2}", "A1=7", "A1=5", "A2=7")]
    [InlineData(typeof(AnalogRunningMinimum), "InputMeasurementKeys={A1}; OutputMeasurements={A2}", "A1=3", "A1=5", "A2=3")]
    [InlineData(typeof(AnalogDifferenceAndHold), "InputMeasurementKeys={A1;A2}; OutputMeasurements={A3}", "A1=100", "A1=103.5", "A3=3.5")]
    [InlineData(typeof(AnalogMovementDetector), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={D1}", "A2=0.5 A1=10", "A2=0.5 A1=10.5", "D1=1")]
    [InlineData(typeof(AnalogConditionalReplacement), "InputMeasurementKeys={A1;A2;D1}; OutputMeasurements={A3}", "A1=1 A2=2 D1=1", "D1=1:BadData", "A3=1:BadTime")]
    [InlineData(typeof(AnalogConditional2ndOrderEqu), "InputMeasurementKeys={A1;A2;D1}; OutputMeasurements={A3}", "A1=3 A2=2 D1=1", "D1=1:BadData", "A3=18:BadTime")]
    [InlineData(typeof(AnalogMaximumAcrossPhases), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={A4}", "A1=1 A2=5 A3=3", "A1=9:BadData", "A4=5:BadTime")]
    [InlineData(typeof(CustomIntegrationSum), "InputMeasurementKeys={A1;D1}; OutputMeasurements={A2;A3}; reset_trigger=D1", "A1=5", "A1=7", "A2=2 A3=12")]
    [InlineData(typeof(CustomDemandScan), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={D1}", "A1=1", "A1=2", "D1=1")]
    [InlineData(typeof(StatusGreaterThanOrEqualDb), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={D1}", "A1=100 A2=100 A3=5", "A1=96 A2=100 A3=5", "D1=1")]
    [InlineData(typeof(StatusSrFlipFlop), "InputMeasurementKeys={D1;D2}; OutputMeasurements={D3}", "D1=1", "D1=0", "D3=1")]
    public void NewInstanceOfTheSameNameRestoresPersistedState(Type adapterType, string connectionString, string before, string after, string expected)
    {
        // A fresh GUID keeps this name apart from every other test and run, while both hosts below
        // still share it.
        string name = $"{adapterType.Name}-{Guid.NewGuid():N}";

        // The using block disposes the first host, stopping its adapter, before the second is
        // created, so the two never run at the same time.
        using (Host first = new(adapterType, connectionString, name))
            first.Feed(before);

        using Host second = new(adapterType, connectionString, name);
        // Only the output for the after batch is compared; the first instance's output is not
        // checked.
        Assert.Equal(expected, second.Feed(after));
    }
}
