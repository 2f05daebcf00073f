// Stand-in for GSF: the path helpers of GSF.IO that the SeldeRex adapters call.
using System;
using System.IO;

namespace GSF.IO;

/// <summary>
/// Defines helpers for file paths.
/// </summary>
public static class FilePath
{
    /// <summary>
    /// Gets the absolute path of <paramref name="path"/> taken from the application's folder;
    /// an empty path gives the application's folder itself, without a trailing separator.
    /// </summary>
    /// <param name="path">Path relative to the application's folder, or absolute.</param>
    /// <returns>Absolute path.</returns>
    public static string GetAbsolutePath(string path) =>
        Path.TrimEndingDirectorySeparator(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, path)));

    /// <summary>
    /// Adds a trailing directory separator to <paramref name="path"/> when it has none.
    /// </summary>
    /// <param name="path">Folder path.</param>
    /// <returns>Folder path ending with a directory separator.</returns>
    public static string AddPathSuffix(string path) =>
        Path.EndsInDirectorySeparator(path) ? path : path + Path.DirectorySeparatorChar;
}
