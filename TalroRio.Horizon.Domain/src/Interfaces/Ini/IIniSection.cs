using System.Collections.Generic;

namespace TalroRio.Horizon.Domain.Interfaces.Ini;

/// <summary>
/// Represents a section in an INI file containing key-value pairs.
/// </summary>
public interface IIniSection
{
    /// <summary>
    /// Gets the name of the section.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets all key-value pairs in this section.
    /// </summary>
    IReadOnlyDictionary<string, string> Keys { get; }

    /// <summary>
    /// Gets a value by key. Returns null if key doesn't exist.
    /// </summary>
    string? GetValue(string key);

    /// <summary>
    /// Gets a value by key. Returns the default value if key doesn't exist.
    /// </summary>
    string GetValue(string key, string defaultValue);

    /// <summary>
    /// Sets a value for a key.
    /// </summary>
    void SetValue(string key, string value);

    /// <summary>
    /// Gets an integer value by key. Returns null if key doesn't exist or value can't be parsed.
    /// </summary>
    int? GetIntValue(string key);

    /// <summary>
    /// Gets an integer value by key. Returns the default value if key doesn't exist or value can't be parsed.
    /// </summary>
    int GetIntValue(string key, int defaultValue);

    /// <summary>
    /// Sets an integer value for a key.
    /// </summary>
    void SetIntValue(string key, int value);

    /// <summary>
    /// Gets a boolean value by key. Returns null if key doesn't exist or value can't be parsed.
    /// </summary>
    bool? GetBoolValue(string key);

    /// <summary>
    /// Gets a boolean value by key. Returns the default value if key doesn't exist or value can't be parsed.
    /// </summary>
    bool GetBoolValue(string key, bool defaultValue);

    /// <summary>
    /// Sets a boolean value for a key.
    /// </summary>
    void SetBoolValue(string key, bool value);

    /// <summary>
    /// Gets a double value by key. Returns null if key doesn't exist or value can't be parsed.
    /// </summary>
    double? GetDoubleValue(string key);

    /// <summary>
    /// Gets a double value by key. Returns the default value if key doesn't exist or value can't be parsed.
    /// </summary>
    double GetDoubleValue(string key, double defaultValue);

    /// <summary>
    /// Sets a double value for a key.
    /// </summary>
    void SetDoubleValue(string key, double value);

    /// <summary>
    /// Removes a key from the section. Returns true if key was found and removed.
    /// </summary>
    bool RemoveKey(string key);

    /// <summary>
    /// Checks if a key exists in the section.
    /// </summary>
    bool HasKey(string key);

    /// <summary>
    /// Clears all keys in the section.
    /// </summary>
    void Clear();

    /// <summary>
    /// Gets the count of keys in the section.
    /// </summary>
    int Count { get; }
}
