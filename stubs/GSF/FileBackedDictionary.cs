// Stand-in for GSF: a dictionary kept in a file, so SeldeRex calculation state survives a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GSF.Collections;

/// <summary>
/// Represents a dictionary whose contents are kept in a file: what was set is there again when a
/// new instance opens the same file.
/// </summary>
/// <typeparam name="TKey">Type of the keys.</typeparam>
/// <typeparam name="TValue">Type of the values.</typeparam>
public class FileBackedDictionary<TKey, TValue> : IDisposable
{
    // Named floating-point literals let NaN and infinities round-trip through the file.
    private static readonly JsonSerializerOptions s_options = new() { NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };

    private readonly string m_fileName;
    private readonly Dictionary<TKey, TValue> m_values;
    private readonly object m_valuesLock = new();

    /// <summary>
    /// Opens the dictionary kept in <paramref name="fileName"/>, loading what it holds.
    /// </summary>
    /// <param name="fileName">Path of the file that holds the dictionary.</param>
    public FileBackedDictionary(string fileName)
    {
        m_fileName = fileName;
        m_values = File.Exists(fileName) ? JsonSerializer.Deserialize<Dictionary<TKey, TValue>>(File.ReadAllText(fileName), s_options) : new();
    }

    /// <summary>
    /// Gets or sets the value of <paramref name="key"/>; a set is written to the file at once.
    /// </summary>
    /// <param name="key">Key of the value.</param>
    public TValue this[TKey key]
    {
        get
        {
            lock (m_valuesLock)
                return m_values[key];
        }
        set
        {
            lock (m_valuesLock)
            {
                m_values[key] = value;
                File.WriteAllText(m_fileName, JsonSerializer.Serialize(m_values, s_options));
            }
        }
    }

    /// <summary>
    /// Gets the value of <paramref name="key"/>, if present.
    /// </summary>
    /// <param name="key">Key of the value.</param>
    /// <param name="value">The value, when found.</param>
    /// <returns><c>true</c> when <paramref name="key"/> is present; otherwise <c>false</c>.</returns>
    public bool TryGetValue(TKey key, out TValue value)
    {
        lock (m_valuesLock)
            return m_values.TryGetValue(key, out value);
    }

    /// <summary>
    /// Determines whether <paramref name="key"/> is present.
    /// </summary>
    /// <param name="key">Key to look for.</param>
    /// <returns><c>true</c> when <paramref name="key"/> is present; otherwise <c>false</c>.</returns>
    public bool ContainsKey(TKey key)
    {
        lock (m_valuesLock)
            return m_values.ContainsKey(key);
    }

    /// <summary>
    /// Releases the dictionary; every set was already written, so nothing is left to flush.
    /// </summary>
    public void Dispose() => GC.SuppressFinalize(this);
}
