// Stand-in for GSF: the categorized settings of GSF.Configuration, held in memory for this process.
using System;
using System.Collections.Concurrent;

namespace GSF.Configuration;

/// <summary>
/// Represents the application's configuration.
/// </summary>
public class ConfigurationFile
{
    /// <summary>
    /// Gets the configuration of the running application.
    /// </summary>
    public static ConfigurationFile Current { get; } = new();

    /// <summary>
    /// Gets the categories of settings.
    /// </summary>
    public CategorizedSettingsSection Settings { get; } = new();
}

/// <summary>
/// Represents the settings of a configuration, grouped by category.
/// </summary>
public class CategorizedSettingsSection
{
    private readonly ConcurrentDictionary<string, CategorizedSettingsElementCollection> m_categories = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets the settings of <paramref name="category"/>, which is created empty on first use.
    /// </summary>
    /// <param name="category">Name of the category.</param>
    public CategorizedSettingsElementCollection this[string category] => m_categories.GetOrAdd(category, _ => new());
}

/// <summary>
/// Represents the settings of one category.
/// </summary>
public class CategorizedSettingsElementCollection
{
    private readonly ConcurrentDictionary<string, CategorizedSettingsElement> m_elements = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Registers a setting with its default value; a setting already present keeps its value.
    /// </summary>
    /// <param name="name">Name of the setting.</param>
    /// <param name="value">Default value of the setting.</param>
    /// <param name="description">What the setting is for; this stand-in keeps no descriptions.</param>
    public void Add(string name, object value, string description) =>
        m_elements.TryAdd(name, new CategorizedSettingsElement { Value = value?.ToString() });

    /// <summary>
    /// Gets the setting named <paramref name="name"/>, or <c>null</c> when it was never added.
    /// </summary>
    /// <param name="name">Name of the setting.</param>
    public CategorizedSettingsElement this[string name] => m_elements.TryGetValue(name, out CategorizedSettingsElement element) ? element : null;
}

/// <summary>
/// Represents one setting.
/// </summary>
public class CategorizedSettingsElement
{
    /// <summary>
    /// Gets or sets the value of the setting.
    /// </summary>
    public string Value { get; set; }
}
