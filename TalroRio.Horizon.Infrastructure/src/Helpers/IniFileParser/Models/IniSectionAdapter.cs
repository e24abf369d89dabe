using TalroRio.Horizon.Domain.Interfaces.Ini;
using TalroRio.Horizon.Infrastructure.Helpers.IniFileParser.Extensions;

namespace TalroRio.Horizon.Infrastructure.Helpers.IniFileParser.Models
{
	/// <summary>
	/// Adapter that wraps a concrete parser <see cref="SectionData"/> instance
	/// and exposes it through the public <see cref="IIniSection"/> interface.
	/// </summary>
	/// <remarks>
	/// The parser works with mutable concrete types that expose richer internal
	/// state (e.g. comment lists).  This adapter presents a stable read-only
	/// façade while still allowing reads and value mutations so that
	/// round-trip editing scenarios (e.g. settings screens) can write back changes.
	/// </remarks>
	internal sealed class IniSectionAdapter : IIniSection
	{
		#region Fields/Consts

		/// <summary>
		/// The underlying section data being adapted.
		/// </summary>
		private readonly SectionData _sectionData;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="IniSectionAdapter"/> class.
		/// </summary>
		/// <param name="sectionData">The section data to wrap.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="sectionData"/> is null.</exception>
		internal IniSectionAdapter(SectionData sectionData)
		{
			// The adapter keeps a reference, not a copy, so every setter here changes the parsed
			// document directly.
			_sectionData = sectionData ?? throw new ArgumentNullException(nameof(sectionData));
		}

		#region IIniSection Implementation

		/// <summary>
		/// Gets the name of the section.
		/// </summary>
		public string Name => _sectionData.Name;

		/// <summary>
		/// Gets the read-only dictionary of key-value pairs in the section.
		/// </summary>
		public IReadOnlyDictionary<string, string> Keys =>
			_sectionData.Keys.ToDictionary(
				k => k.Key,
				k => k.Value,
				StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Retrieves the value associated with the specified key.
		/// </summary>
		/// <param name="key">The key whose value to retrieve.</param>
		/// <returns>The value of the key, or null if the key does not exist.</returns>
		public string? GetValue(string key) => _sectionData.Keys[key];

		/// <summary>
		/// Retrieves the value associated with the specified key, or a default value if the key does not exist.
		/// </summary>
		/// <param name="key">The key whose value to retrieve.</param>
		/// <param name="defaultValue">The default value to return if the key does not exist.</param>
		/// <returns>The value of the key, or the default value if the key does not exist.</returns>
		public string GetValue(string key, string defaultValue) => GetValue(key) ?? defaultValue;

		/// <summary>
		/// Sets the value of a key (creating it if it does not already exist).
		/// </summary>
		/// <param name="key">The key to set.</param>
		/// <param name="value">The value to assign to the key.</param>
		public void SetValue(string key, string value) => _sectionData.Keys[key] = value;

		/// <summary>
		/// Gets the value of a key as an integer, or null if the key doesn't exist or isn't a valid integer.
		/// </summary>
		/// <param name="key">The key to retrieve.</param>
		/// <returns>The integer value, or null if not found or not an integer.</returns>
		public int? GetIntValue(string key)
		{
			KeyData? keyData = _sectionData.Keys.GetKeyData(key);
			return keyData?.GetAsIntOrNull();
		}

		/// <summary>
		/// Gets the value of a key as an integer, or the default value if the key doesn't exist or isn't a valid integer.
		/// </summary>
		/// <param name="key">The key to retrieve.</param>
		/// <param name="defaultValue">The default value to return if the key doesn't exist or isn't an integer.</param>
		/// <returns>The integer value or the default value.</returns>
		public int GetIntValue(string key, int defaultValue)
		{
			KeyData? keyData = _sectionData.Keys.GetKeyData(key);
			// The outer fallback covers a missing key; the inner default covers a value that does
			// not convert.
			return keyData?.GetAsInt(defaultValue) ?? defaultValue;
		}

		/// <summary>
		/// Sets the value of a key as an integer (creates the key if it doesn't exist).
		/// </summary>
		/// <param name="key">The key to set.</param>
		/// <param name="value">The integer value to set.</param>
		public void SetIntValue(string key, int value)
		{
			// Goes through KeyData so the typed conversion lives in the KeyData extension methods
			// rather than in this adapter.
			KeyData keyData = GetOrCreateKeyData(key);
			keyData.SetValue(value);
		}

		/// <summary>
		/// Gets the value of a key as a boolean, or null if the key doesn't exist or isn't a valid boolean.
		/// </summary>
		/// <param name="key">The key to retrieve.</param>
		/// <returns>The boolean value, or null if not found or not a boolean.</returns>
		public bool? GetBoolValue(string key)
		{
			KeyData? keyData = _sectionData.Keys.GetKeyData(key);
			return keyData?.GetAsBoolOrNull();
		}

		/// <summary>
		/// Gets the value of a key as a boolean, or the default value if the key doesn't exist or isn't a valid boolean.
		/// </summary>
		/// <param name="key">The key to retrieve.</param>
		/// <param name="defaultValue">The default value to return if the key doesn't exist or isn't a boolean.</param>
		/// <returns>The boolean value or the default value.</returns>
		public bool GetBoolValue(string key, bool defaultValue)
		{
			KeyData? keyData = _sectionData.Keys.GetKeyData(key);
			return keyData?.GetAsBool(defaultValue) ?? defaultValue;
		}

		/// <summary>
		/// Sets the value of a key as a boolean (creates the key if it doesn't exist).
		/// </summary>
		/// <param name="key">The key to set.</param>
		/// <param name="value">The boolean value to set.</param>
		public void SetBoolValue(string key, bool value)
		{
			KeyData keyData = GetOrCreateKeyData(key);
			keyData.SetValue(value);
		}

		/// <summary>
		/// Gets the value of a key as a double, or null if the key doesn't exist or isn't a valid double.
		/// </summary>
		/// <param name="key">The key to retrieve.</param>
		/// <returns>The double value, or null if not found or not a double.</returns>
		public double? GetDoubleValue(string key)
		{
			KeyData? keyData = _sectionData.Keys.GetKeyData(key);
			return keyData?.GetAsDoubleOrNull();
		}

		/// <summary>
		/// Gets the value of a key as a double, or the default value if the key doesn't exist or isn't a valid double.
		/// </summary>
		/// <param name="key">The key to retrieve.</param>
		/// <param name="defaultValue">The default value to return if the key doesn't exist or isn't a double.</param>
		/// <returns>The double value or the default value.</returns>
		public double GetDoubleValue(string key, double defaultValue)
		{
			KeyData? keyData = _sectionData.Keys.GetKeyData(key);
			return keyData?.GetAsDouble(defaultValue) ?? defaultValue;
		}

		/// <summary>
		/// Sets the value of a key as a double (creates the key if it doesn't exist).
		/// </summary>
		/// <param name="key">The key to set.</param>
		/// <param name="value">The double value to set.</param>
		public void SetDoubleValue(string key, double value)
		{
			KeyData keyData = GetOrCreateKeyData(key);
			keyData.SetValue(value);
		}

		/// <summary>
		/// Removes the key (and any associated <see cref="KeyData"/> record) from this section.
		/// </summary>
		/// <param name="key">The key to remove.</param>
		/// <returns>True if the key was removed; otherwise, false.</returns>
		public bool RemoveKey(string key) => _sectionData.Keys.RemoveKey(key);

		/// <summary>
		/// Determines whether the section contains a key with the specified name.
		/// </summary>
		/// <param name="key">The key to check.</param>
		/// <returns>True if the key exists; otherwise, false.</returns>
		public bool HasKey(string key) => _sectionData.Keys.HasKey(key);

		/// <summary>
		/// Removes all keys from this section.
		/// </summary>
		public void Clear() => _sectionData.ClearKeyData();

		/// <summary>
		/// Gets or creates a <see cref="KeyData"/> entry for the specified key.
		/// </summary>
		/// <param name="key">The key name.</param>
		/// <returns>The existing or newly created <see cref="KeyData"/> instance.</returns>
		private KeyData GetOrCreateKeyData(string key)
		{
			// AddKey refuses blank names, so for a blank key nothing is added and the
			// null-forgiving GetKeyData below would return null.
			if (!_sectionData.Keys.HasKey(key))
			{
				_sectionData.Keys.AddKey(key);
			}

			return _sectionData.Keys.GetKeyData(key)!;
		}

		#endregion

		/// <summary>
		/// Gets the underlying <see cref="SectionData"/> instance.
		/// </summary>
		/// <returns>The underlying concrete <see cref="SectionData"/> object.</returns>
		internal SectionData GetSectionData() => _sectionData;

		/// <summary>
		/// Number of keys currently present in this section.
		/// </summary>
		public int Count => _sectionData.Keys.Count;
	}
}
