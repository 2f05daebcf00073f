// Stand-in for GSF: the signal types of GSF.Units.EE that the SeldeRex adapters name.
namespace GSF.Units.EE;

/// <summary>
/// Defines the signal type of a measurement, as given by the SignalType column of its metadata.
/// </summary>
public enum SignalType
{
    /// <summary>
    /// The metadata gives no known signal type.
    /// </summary>
    NONE,

    /// <summary>
    /// Analog value.
    /// </summary>
    ALOG,

    /// <summary>
    /// Digital (status) value.
    /// </summary>
    DIGI
}
