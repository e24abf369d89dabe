using System.Collections;
using System.Collections.Generic;

namespace TalroRio.Horizon.Infrastructure.Helpers.IniFileParser.Models
{
	/// <summary>
	/// Represents a collection of key-value pairs with enhanced operations.
	/// </summary>
	internal sealed class KeyDataCollection : IEnumerable<KeyData>
	{
		#region Fields/Consts

		/// <summary>
		/// Internal dictionary storing the key data.
		/// </summary>
		private readonly Dictionary<string, KeyData> _keyDataDictionary;

		/// <summary>
		/// Equality comparer used for key comparisons.
		/// </summary>
		private readonly IEqualityComparer<string> _comparer;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="KeyDataCollection"/> class.
		/// </summary>
		public KeyDataCollection()
			: this(StringComparer.OrdinalIgnoreCase)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="KeyDataCollection"/> class with a specified comparer.
		/// </summary>
		/// <param name="comparer">The equality comparer to use for key comparisons.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="comparer"/> is null.</exception>
		public KeyDataCollection(IEqualityComparer<string> comparer)
		{
			_comparer = comparer ?? throw new ArgumentNullException(nameof(comparer));
			_keyDataDictionary = new(_comparer);
		}

		/// <summary>
		/// Gets or sets the value of the key with the specified name.
		/// </summary>
		/// <param name="key">The name of the key.</param>
		/// <returns>The value of the key, or null if the key doesn't exist.</returns>
		public string? this[string key]
		{
			// Getter returns null for a missing key, and setter never stores null, so null from
			// the getter always means the key is absent.
			get => _keyDataDictionary.TryGetValue(key, out KeyData? keyData) ? keyData.Value : null;
			set
			{
				if (!_keyDataDictionary.ContainsKey(key))
				{
					// Creating an entry here keeps the caller's spelling of the key; later writes
					// with different casing match it case-insensitively and update the value
					// without renaming.
					_keyDataDictionary[key] = new KeyData(key, value ?? string.Empty);
				}
				else
				{
					_keyDataDictionary[key].Value = value ?? string.Empty;
				}
			}
		}

		/// <summary>
		/// Gets the number of key-value pairs in the collection.
		/// </summary>
		public int Count => _keyDataDictionary.Count;

		/// <summary>
		/// Adds a new key with an empty value to the collection.
		/// </summary>
		/// <param name="key">The name of the key to add.</param>
		/// <returns>True if the key was added; false if the key already exists.</returns>
		public bool AddKey(string key)
		{
			// Unlike the indexer, AddKey rejects blank names and never overwrites, returning false
			// instead.
			if (string.IsNullOrWhiteSpace(key) || _keyDataDictionary.ContainsKey(key))
				return false;

			_keyDataDictionary[key] = new KeyData(key, string.Empty);
			return true;
		}

		/// <summary>
		/// Adds a key with comments to the collection.
		/// </summary>
		/// <param name="keyData">The key data object to add.</param>
		/// <returns>True if the key was added; false if the key already exists.</returns>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="keyData"/> is null.</exception>
		public bool AddKey(KeyData keyData)
		{
			ArgumentNullException.ThrowIfNull(keyData);
			// No blank-name check on this overload, unlike the two string overloads.
			if (_keyDataDictionary.ContainsKey(keyData.Key)) return false;

			_keyDataDictionary[keyData.Key] = keyData;
			return true;
		}

		/// <summary>
		/// Adds a key with an initial value to the collection.
		/// </summary>
		/// <param name="key">The name of the key to add.</param>
		/// <param name="value">The initial value for the key.</param>
		/// <returns>True if the key was added; false if the key already exists.</returns>
		public bool AddKey(string key, string value)
		{
			if (string.IsNullOrWhiteSpace(key) || _keyDataDictionary.ContainsKey(key))
				return false;

			_keyDataDictionary[key] = new KeyData(key, value);
			return true;
		}

		/// <summary>
		/// Removes a key from the collection.
		/// </summary>
		/// <param name="key">The name of the key to remove.</param>
		/// <returns>True if the key was removed; false if the key wasn't found.</returns>
		public bool RemoveKey(string key)
		{
			return _keyDataDictionary.Remove(key);
		}

		/// <summary>
		/// Determines whether the collection contains a key with the specified name.
		/// </summary>
		/// <param name="key">The name of the key to check.</param>
		/// <returns>True if the key is found; otherwise, false.</returns>
		public bool HasKey(string key)
		{
			return _keyDataDictionary.ContainsKey(key);
		}

		/// <summary>
		/// Gets the key data object for the specified key.
		/// </summary>
		/// <param name="key">The name of the key.</param>
		/// <returns>The KeyData object, or null if the key wasn't found.</returns>
		public KeyData? GetKeyData(string key)
		{
			return _keyDataDictionary.TryGetValue(key, out KeyData? keyData) ? keyData : null;
		}

		/// <summary>
		/// Sets the key data object, adding it if it doesn't exist.
		/// </summary>
		/// <param name="keyData">The key data object to set.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="keyData"/> is null.</exception>
		public void SetKeyData(KeyData keyData)
		{
			ArgumentNullException.ThrowIfNull(keyData);
			// Replaces any existing entry with the same key, discarding its comments, unlike the
			// indexer which keeps the existing KeyData.
			_keyDataDictionary[keyData.Key] = keyData;
		}

		/// <summary>
		/// Removes all keys from the collection.
		/// </summary>
		public void Clear()
		{
			_keyDataDictionary.Clear();
		}

		/// <summary>
		/// Retrieves the internal search comparer used by this collection.
		/// </summary>
		/// <returns>The internal search comparer.</returns>
		internal IEqualityComparer<string> SearchComparer()
		{
			return _comparer;
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		public IEnumerator<KeyData> GetEnumerator()
		{
			// Order follows the dictionary; it matches insertion order only while no keys have
			// been removed.
			return _keyDataDictionary.Values.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
