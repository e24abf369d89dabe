using TalroRio.Horizon.Domain.Interfaces.Ini;

namespace TalroRio.Horizon.Infrastructure.Helpers.IniFileParser.Models
{
	/// <summary>
	/// Represents a complete INI file document, including global keys and all sections.
	/// </summary>
	internal sealed class IniDocument : Domain.Interfaces.Ini.IIniDocument
	{
		#region Fields/Consts

		/// <summary>
		/// The delimiter used to separate section name and key name in compound key strings.
		/// </summary>
		public char SectionKeyDelimiter { get; set; } = '.';

		/// <summary>
		/// The collection of sections in the INI document.
		/// </summary>
		private readonly SectionDataCollection _sections;

		/// <summary>
		/// The collection of global keys (keys not associated with any section).
		/// </summary>
		private readonly KeyDataCollection _globalKeys;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="IniDocument"/> class with default settings.
		/// </summary>
		public IniDocument()
		{
			// Both section names and global key names match case-insensitively; each new section
			// inherits this comparer for its own keys through SectionDataCollection.
			_sections = new SectionDataCollection(StringComparer.OrdinalIgnoreCase);
			_globalKeys = new KeyDataCollection(StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Gets the collection of global keys in the document.
		/// </summary>
		public KeyDataCollection Global => _globalKeys;

		/// <summary>
		/// Gets the concrete collection of sections in the document.
		/// </summary>
		public SectionDataCollection Sections => _sections;

		/// <summary>
		/// Gets the read-only dictionary of sections in the document.
		/// </summary>
		IReadOnlyDictionary<string, IIniSection> IIniDocument.Sections => _sections.ToDictionary(s => s.Name, s => (IIniSection)new IniSectionAdapter(s), StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Gets a section by name.
		/// </summary>
		/// <param name="sectionName">The name of the section to retrieve.</param>
		/// <returns>The section instance, or null if not found.</returns>
		public IIniSection? GetSection(string sectionName)
		{
			// The indexer returns null for a missing name instead of throwing, which is what lets
			// this return null.
			SectionData? section = _sections[sectionName];
			return section != null ? new IniSectionAdapter(section) : null;
		}

		/// <summary>
		/// Gets or creates a section by name.
		/// </summary>
		/// <param name="sectionName">The name of the section to get or create.</param>
		/// <returns>The section instance, creating it if it does not exist.</returns>
		public IIniSection GetOrCreateSection(string sectionName)
		{
			SectionData section = _sections.GetOrAdd(sectionName);
			return new IniSectionAdapter(section);
		}

		/// <summary>
		/// Removes a section by name.
		/// </summary>
		/// <param name="sectionName">The name of the section to remove.</param>
		/// <returns>True if the section was removed; otherwise, false.</returns>
		public bool RemoveSection(string sectionName)
		{
			return _sections.Remove(sectionName);
		}

		/// <summary>
		/// Determines whether a section with the specified name exists.
		/// </summary>
		/// <param name="sectionName">The name of the section to check.</param>
		/// <returns>True if the section exists; otherwise, false.</returns>
		public bool HasSection(string sectionName)
		{
			return _sections.Contains(sectionName);
		}

		/// <summary>
		/// Gets the value of a key within a section.
		/// </summary>
		/// <param name="sectionName">The name of the section containing the key.</param>
		/// <param name="key">The name of the key to retrieve.</param>
		/// <returns>The value of the key, or null if the section or key does not exist.</returns>
		public string? GetValue(string sectionName, string key)
		{
			SectionData? section = _sections[sectionName];
			return section?.Keys[key];
		}

		/// <summary>
		/// Sets the value of a key within a section.
		/// </summary>
		/// <param name="sectionName">The name of the section containing the key.</param>
		/// <param name="key">The name of the key to set.</param>
		/// <param name="value">The value to set for the key.</param>
		public void SetValue(string sectionName, string key, string? value)
		{
			// Setting a value under an unknown section creates that section as a side effect.
			SectionData section = _sections.GetOrAdd(sectionName);
			section.Keys[key] = value;
		}

		/// <summary>
		/// Attempts to retrieve the value of a key using a compound key string.
		/// </summary>
		/// <param name="compoundKey">The compound key string (e.g., "Section.Key" or "GlobalKey").</param>
		/// <param name="value">When this method returns, contains the key's value if found; otherwise, null.</param>
		/// <returns>True if the key was found; otherwise, false.</returns>
		/// <exception cref="ArgumentException">Thrown when the compound key has an invalid format.</exception>
		public bool TryGetKey(string compoundKey, out string? value)
		{
			value = null;

			if (string.IsNullOrWhiteSpace(compoundKey))
				return false;

			// Split is not limited to two parts, so a key name containing the delimiter, such as
			// "A.b.c", throws instead of being read as section "A", key "b.c".
			string[] keyParts = compoundKey.Split(SectionKeyDelimiter);

			if (keyParts.Length > 2)
			{
				throw new ArgumentException("Compound key must be in the format 'Section.Key'");
			}

			if (keyParts.Length == 1)
			{
				// Global key
				value = _globalKeys[keyParts[0]];
				// A key stored with an empty value still counts as found, since stored values are
				// never null.
				return value != null;
			}
			else
			{
				// Section.Key
				string sectionName = keyParts[0];
				string keyName = keyParts[1];

				value = GetValue(sectionName, keyName);
				// "Main.Width" looks up key "Width" in section "Main"; a missing section and a
				// missing key both give false.
				return value != null;
			}
		}

		/// <summary>
		/// Gets the value of a key using a compound key string, or null if not found.
		/// </summary>
		/// <param name="compoundKey">The compound key string (e.g., "Section.Key" or "GlobalKey").</param>
		/// <returns>The key's value, or null if not found.</returns>
		public string? GetKey(string compoundKey)
		{
			// Can still throw ArgumentException for a compound key with more than one delimiter,
			// as TryGetKey does.
			return TryGetKey(compoundKey, out string? value) ? value : null;
		}

		/// <summary>
		/// Gets a global key value by key name.
		/// </summary>
		/// <param name="key">The name of the global key to retrieve.</param>
		/// <returns>The value of the global key, or null if not found.</returns>
		public string? GetGlobalValue(string key)
		{
			return _globalKeys[key];
		}

		/// <summary>
		/// Sets a global key value.
		/// </summary>
		/// <param name="key">The name of the global key to set.</param>
		/// <param name="value">The value to set for the global key.</param>
		public void SetGlobalValue(string key, string? value)
		{
			_globalKeys[key] = value;
		}
	}
}
