using System;
using System.Collections.Generic;
using GSF.TimeSeries;

namespace SeldeRex;

/// <summary>
/// Defines what a configuring host reads from a SCADA calculation or filter, and the latest-value
/// cache that <see cref="SCADAHelpers"/> reads inputs through.
/// </summary>
public interface ISCADACalc
{
    /// <summary>
    /// Gets the EMS names the calculation answers to.
    /// </summary>
    IReadOnlyList<string> EMSNames { get; }

    /// <summary>
    /// Gets the layout of input and output slots for a populated slot count.
    /// </summary>
    /// <param name="populatedSlotCount">Number of input and output slots populated.</param>
    /// <returns>Metadata of each slot, in layout order.</returns>
    IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount);

    /// <summary>
    /// Gets the least number of argument slots the calculation accepts.
    /// </summary>
    int MinimumArgumentCount { get; }

    /// <summary>
    /// Gets the greatest number of argument slots the calculation accepts.
    /// </summary>
    int MaximumArgumentCount { get; }

    /// <summary>
    /// Gets whether the variable inputs can be given in any order with the same result.
    /// </summary>
    bool CommutativeVariableInputs { get; }

    /// <summary>
    /// Gets the CIM slots of the output arguments.
    /// </summary>
    IReadOnlyList<int> OutputArgumentIndexes { get; }

    /// <summary>
    /// Gets the adapter types that must run beside the calculation, or <c>null</c> for none.
    /// </summary>
    IReadOnlyList<Type> CompanionAdapters { get; }

    /// <summary>
    /// Gets the parameters the calculation takes or publishes beyond its argument slots, or
    /// <c>null</c> for none.
    /// </summary>
    IReadOnlyList<AdditionalParameter> AdditionalParameters { get; }

    /// <summary>
    /// Gets the names of the input-direction additional parameters, or <c>null</c> for none.
    /// </summary>
    IReadOnlyList<string> AdditionalInputParameters { get; }

    /// <summary>
    /// Gets the names of the output-direction additional parameters, or <c>null</c> for none.
    /// </summary>
    IReadOnlyList<string> AdditionalOutputParameters { get; }

    /// <summary>
    /// Gets whether the host loads only one instance of the calculation.
    /// </summary>
    bool IsSingleton { get; }

    /// <summary>
    /// Gets the connection string the host gives the single instance, or <c>null</c> when the
    /// calculation is not a singleton.
    /// </summary>
    string SingletonConnectionStringTemplate { get; }

    /// <summary>
    /// Gets the latest received measurement of each input.
    /// </summary>
    ImmediateMeasurements LatestMeasurements { get; }
}
