namespace SeldeRex;

/// <summary>
/// Defines whether an argument slot or additional parameter is taken in or published.
/// </summary>
public enum SlotDirection
{
    /// <summary>
    /// The slot is an input measurement.
    /// </summary>
    Input,

    /// <summary>
    /// The slot is an output measurement.
    /// </summary>
    Output
}
