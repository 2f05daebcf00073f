// Stand-in for GSF: the message level and flags of GSF.Diagnostics that the SeldeRex adapters pass.
namespace GSF.Diagnostics;

/// <summary>
/// Defines the level of a status message.
/// </summary>
public enum MessageLevel
{
    /// <summary>
    /// Something is wrong but processing goes on.
    /// </summary>
    Warning
}

/// <summary>
/// Defines flags that qualify a status message.
/// </summary>
public enum MessageFlags
{
    /// <summary>
    /// No qualifying flags.
    /// </summary>
    None
}
