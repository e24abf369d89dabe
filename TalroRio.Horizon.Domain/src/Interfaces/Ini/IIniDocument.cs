using System.Collections.Generic;

namespace TalroRio.Horizon.Domain.Interfaces.Ini;

/// <summary>
/// Represents a complete INI file with sections and key-value pairs.
/// </summary>
public interface IIniDocument
{
    /// <summary>
    /// Gets the delimiter used to separate section names from keys in compound key strings (e.g., "SectionName/Key").
    /// Default delimiter is '/'.
    /// </summary>
    char SectionKeyDelimiter { get; set; }

    /// <summary>
    /// Gets all sections by name.
    /// </summary>
    IReadOnlyDictionary<string, IIniSection> Sections { get; }

    /// <summary>
    /// Gets a section by name. Returns null if not found.
    /// </summary>
    IIniSection? GetSection(string name);

    /// <summary>
    /// Gets a section or creates it if it doesn't exist.
    /// </summary>
    IIniSection GetOrCreateSection(string name);

    /// <summary>
    /// Removes a section by name. Returns true if section was found and removed.
    /// </summary>
    bool RemoveSection(string name);

    /// <summary>
    /// Checks if a section exists.
    /// </summary>
    bool HasSection(string name);

    /// <summary>
    /// Gets a value from a section by section name and key. Returns null if not found.
    /// </summary>
    string? GetValue(string sectionName, string key);

    /// <summary>
    /// Sets a value in a section.
    /// </summary>
    void SetValue(string sectionName, string key, string value);

    /// <summary>
    /// Gets a value from the global section.
    /// </summary>
    string? GetGlobalValue(string key);

    /// <summary>
    /// Sets a value in the global section.
    /// </summary>
    void SetGlobalValue(string key, string value);

    /// <summary>
    /// Tries to get a value for a compound key string (e.g., "SectionName/Key").
    /// </summary>
    bool TryGetKey(string compoundKey, out string? value);

    /// <summary>
    /// Gets a value for a compound key string (e.g., "SectionName/Key"). Returns null if not found.
    /// </summary>
    string? GetKey(string compoundKey);
}
