// Stand-in for GSF: the string extensions the SeldeRex adapters call.
using System;

namespace GSF;

/// <summary>
/// Defines extension methods for strings.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// Parses a setting as a boolean: "true"/"false" in any case, or a number where non-zero is true.
    /// </summary>
    /// <param name="value">Setting to parse.</param>
    /// <returns>Parsed boolean; <c>false</c> when the setting is neither.</returns>
    public static bool ParseBoolean(this string value)
    {
        value = value?.Trim();
        return bool.TryParse(value, out bool result) ? result : int.TryParse(value, out int number) && number != 0;
    }

    /// <summary>
    /// Centers a string within <paramref name="length"/> characters, cutting it when longer.
    /// </summary>
    /// <param name="value">String to center.</param>
    /// <param name="length">Width to center within.</param>
    /// <returns>Centered string, exactly <paramref name="length"/> characters long.</returns>
    public static string CenterText(this string value, int length)
    {
        value = value.TruncateRight(length);
        return value.PadLeft(value.Length + (length - value.Length) / 2).PadRight(length);
    }

    /// <summary>
    /// Cuts a string to at most <paramref name="length"/> characters, keeping its start.
    /// </summary>
    /// <param name="value">String to cut.</param>
    /// <param name="length">Maximum length.</param>
    /// <returns>The string, cut to at most <paramref name="length"/> characters.</returns>
    public static string TruncateRight(this string value, int length) =>
        value.Length > length ? value[..length] : value;
}
