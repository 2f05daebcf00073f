// Stand-in for GSF: the Ticks time value, as the SeldeRex adapters and their host use it.
using System;

namespace GSF;

/// <summary>
/// Represents a point in time as a count of 100-nanosecond ticks (UTC), convertible to and from
/// <see cref="long"/> and <see cref="DateTime"/>.
/// </summary>
public readonly struct Ticks
{
    /// <summary>
    /// Gets the count of 100-nanosecond ticks.
    /// </summary>
    public readonly long Value;

    /// <summary>
    /// Creates a new <see cref="Ticks"/> from a count of 100-nanosecond ticks.
    /// </summary>
    /// <param name="value">Count of 100-nanosecond ticks.</param>
    public Ticks(long value) => Value = value;

    /// <summary>
    /// Converts a tick count to <see cref="Ticks"/>.
    /// </summary>
    public static implicit operator Ticks(long value) => new(value);

    /// <summary>
    /// Converts <see cref="Ticks"/> to its tick count.
    /// </summary>
    public static implicit operator long(Ticks ticks) => ticks.Value;

    /// <summary>
    /// Converts a <see cref="DateTime"/> to <see cref="Ticks"/>.
    /// </summary>
    public static implicit operator Ticks(DateTime value) => new(value.Ticks);

    /// <summary>
    /// Converts <see cref="Ticks"/> to a UTC <see cref="DateTime"/>.
    /// </summary>
    public static implicit operator DateTime(Ticks ticks) => new(ticks.Value, DateTimeKind.Utc);
}
