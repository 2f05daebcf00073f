namespace SeldeRex;

/// <summary>
/// Defines how an argument slot takes part in a layout's arity.
/// </summary>
public enum SlotArityRole
{
    /// <summary>
    /// The slot appears exactly once.
    /// </summary>
    Fixed,

    /// <summary>
    /// The slot repeats as many times as the populated slot count allows.
    /// </summary>
    Repeatable,

    /// <summary>
    /// The slot appears once and has a role that sets it apart from the slots around it, such as
    /// a dividend before its divisor.
    /// </summary>
    Distinguished
}
