/*
 * Tests the rules shared by the adapters: each case builds a Host from an adapter type and a
 * connection string, then asserts on the exception, on the text Feed returns, or on the adapter's
 * status and catalogue properties. Feed takes batches separated by '|', each a list of key=value
 * samples with an optional ':flag'. Its result joins each batch's outputs with " | ".
 */
using System;
using SeldeRex;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// The shared rules the jobs rest on: layout validation, additional parameters, scheduling,
/// input quality, status and the catalogue a configuring host reads.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Each case pairs an adapter with settings it must reject and a fragment of the expected
    /// message. For example, AnalogAdd given three inputs fails because its layout has two input
    /// slots.
    /// </summary>
    [Theory]
    [InlineData(typeof(AnalogAbsoluteValue), "InputMeasurementKeys={A1;A2}; OutputMeasurements={A3}", "slot count 3 is outside the declared range for this calculation (exactly 2)")]
    [InlineData(typeof(AnalogAdd), "InputMeasurementKeys={A1;A2;A3}", "Configured input count 3 does not match layout's 2 CIM input slot(s)")]
    [InlineData(typeof(AnalogAdd), "InputMeasurementKeys={A1;D1}; OutputMeasurements={A3}", "Input slot 2 (addend, CIM ARG002) must be of type ALOG but is DIGI")]
    [InlineData(typeof(AnalogAdd), "InputMeasurementKeys={A1;A2}; OutputMeasurements={D1}", "Output slot 1 (sum, CIM ARG003) must be of type ALOG but is DIGI")]
    [InlineData(typeof(CustomIntegrationSum), "InputMeasurementKeys={A1;A2}; OutputMeasurements={A3;A4}; reset_trigger=A2", "Additional input parameter 'reset_trigger' must be of type DIGI but is ALOG")]
    [InlineData(typeof(CustomIntegrationSum), "InputMeasurementKeys={A1;D1}; OutputMeasurements={A2;A3}", "\"reset_trigger\" is missing")]
    [InlineData(typeof(CustomIntegrationSum), "InputMeasurementKeys={A1;D1}; OutputMeasurements={A2;A3}; reset_trigger={;}", "Failed to parse additional input parameter \"reset_trigger\"")]
    [InlineData(typeof(CustomIntegrationSum), "InputMeasurementKeys={A1;D1}; OutputMeasurements={A2;A3}; reset_trigger=NOPE", "did not resolve to a known measurement")]
    [InlineData(typeof(AnalogAdd), "InputMeasurementKeys={A1;A2}; OutputMeasurements={A3}; EvaluationMode=Scheduled", "ScheduleInterval must be greater than zero")]
    [InlineData(typeof(UnitNMW), "InputMeasurementKeys={A1;A2;D1;A3}; OutputMeasurements={A4}", "Total CIM slot count must be of the form 3N+1")]
    [InlineData(typeof(CustomKVSelection), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={A4}; NominalKVs=115,230", "NominalKVs count (2) does not match input measurement count (3)")]
    [InlineData(typeof(CustomKVSelection), "InputMeasurementKeys={A1;A2}; OutputMeasurements={A4}; NominalKVs=115,kV", "NominalKVs entry #2 (\"kV\") is not a valid floating-point number")]
    [InlineData(typeof(ConstantPublisher), "OutputMeasurements={A1}", "is not marked as a constant")]
    [InlineData(typeof(ConstantPublisher), "", "At least one output measurement")]
    [InlineData(typeof(Custom3StateToAnalog), "InputMeasurementKeys={D1}; OutputMeasurements={A1}", "must be a concatenated measurement")]
    [InlineData(typeof(StatusTopologyLive), "InputMeasurementKeys={D1;A1}", "Input slot 2 (live-status, CIM ARG002) must be of type DIGI but is ALOG")]
    [InlineData(typeof(BitInverter), "", "Value for \"TargetBits\" property was not defined")]
    [InlineData(typeof(BitInverter), "TargetBits=x", "Failed to parse specified \"TargetBits\" property value \"x\"")]
    public void InitializeRejectsWhatTheLayoutOrSettingsDoNotAllow(Type adapterType, string connectionString, string message)
    {
        // Rejection has to happen while the Host is being built, so bad settings fail before any
        // data is fed.
        InvalidOperationException exception = Assert.Throws<InvalidOperationException>(() => new Host(adapterType, connectionString));
        // The check is Contains, so only the quoted fragment has to match and the rest of the
        // message can change.
        Assert.Contains(message, exception.Message);
    }

    /// <summary>
    /// In the first two cases, batch one publishes the maximum, 5. A2=6 then arrives flagged
    /// invalid, so the output holds 5 and carries BadTime. In the last case no earlier maximum
    /// exists, so "-" is expected.
    /// </summary>
    [Theory]
    [InlineData("A1=1 A2=5 A3=3|A2=6:FlatlineAlarm", "A4=5 | A4=5:BadTime")]
    [InlineData("A1=1 A2=5 A3=3|A2=6:ReceivedAsBad", "A4=5 | A4=5:BadTime")]
    [InlineData("A2=6:BadData", "-")]
    public void InvalidPhaseHoldsTheLastMaximum(string batches, string expected)
    {
        using Host host = new(typeof(AnalogMaximumAcrossPhases), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={A4}");
        Assert.Equal(expected, host.Feed(batches));
    }

    /// <summary>
    /// The status input D1 decides the quality of the real value A1 that is copied to A2.
    /// </summary>
    [Fact]
    public void InputOutsideTheLagWindowIsKeptWithBadTime()
    {
        using Host host = new(typeof(StatusDrivesQualityOfReal), "InputMeasurementKeys={D1;A1}; OutputMeasurements={A2}; LagTime=60");
        // The batch is stamped an hour back, which is outside the 60 LagTime. The value is still
        // published, but flagged BadTime.
        Assert.Equal("A2=7:BadTime", host.Feed("D1=1 A1=7", DateTime.UtcNow.AddHours(-1)));
        // The next batch is at the current time and comes out unflagged, so BadTime is not carried
        // over from the late batch.
        Assert.Equal("A2=7", host.Feed("A1=7"));
    }

    /// <summary>
    /// The first case is a calculator that has seen two of its three inputs. The second is a filter
    /// that has seen one of its two inputs. Status has to show received and missing measurements
    /// alike.
    /// </summary>
    [Theory]
    [InlineData(typeof(AnalogAdd), "InputMeasurementKeys={A1;A2;A3}; OutputMeasurements={A4}", "A1=2 A2=3", "Calculated 2 so far...",
        "Latest measurements: 2 of 3 measurements(s) received", "A3 = <not yet received>", "Last calculated outputs: 1 of 1 measurement(s) published", "A4 = 5 @")]
    [InlineData(typeof(StatusTopologyLive), "InputMeasurementKeys={D1;D2}", "D1=1", "Filtered 1 so far...",
        "Last processed inputs: 1 of 2 measurement(s) processed", "D1 = 1 @", "D2 = <not yet processed>", "Measurement tracking: Enabled")]
    public void StatusListsInputsReceivedAndOutputsPublished(Type adapterType, string connectionString, string batch, string shortStatus, params string[] lines)
    {
        using Host host = new(adapterType, connectionString);
        host.Feed(batch);

        // Trim removes any padding up to the requested width of 40, so only the words are
        // compared.
        Assert.Equal(shortStatus, host.Adapter.GetShortStatus(40).Trim());

        // Each line only has to appear somewhere in Status; their order is not checked.
        foreach (string line in lines)
            Assert.Contains(line, host.Adapter.Status);
    }

    [Fact]
    public void CatalogueDerivesOutputIndexesAndParameterNamesFromTheLayout()
    {
        using Host oes = new(typeof(AnalogOes), "InputMeasurementKeys={A1;A2}; OutputMeasurements={A3}");
        using Host sum = new(typeof(CustomIntegrationSum), "InputMeasurementKeys={A1;D1}; OutputMeasurements={A2;A3}; reset_trigger=D1");

        // Output indexes follow the input slots, so two inputs put the single output at index 2.
        Assert.Equal([2], ((ISCADACalc)oes.Adapter).OutputArgumentIndexes);
        Assert.Equal([2, 3], ((ISCADACalc)sum.Adapter).OutputArgumentIndexes);
        Assert.Equal(["reset_trigger"], ((ISCADACalc)sum.Adapter).AdditionalInputParameters);
        // With no extra outputs, the property is null rather than an empty array.
        Assert.Null(((ISCADACalc)sum.Adapter).AdditionalOutputParameters);
        // A bare instance with no connection string still reports its extra parameter names.
        Assert.Equal(["reset_trigger"], new CustomIntegrationAvg().AdditionalOutputParameters);
        // AnalogDivision has a fixed layout of three slots, so asking for four throws instead of
        // stretching the layout.
        Assert.Contains("expects exactly 3 CIM argument slot(s) but was invoked with 4", Assert.Throws<InvalidOperationException>(() => new AnalogDivision().GetArgumentLayout(4)).Message);
    }
}
