namespace TalroRio.Horizon.Infrastructure.Helpers.IniFileParser.Models
{
	/// <summary>
	/// Represents a key-value pair within an INI file section, including optional comments.
	/// </summary>
	internal sealed class KeyData
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="KeyData"/> class.
		/// </summary>
		/// <param name="key">The key name.</param>
		/// <param name="value">The value associated with the key.</param>
		public KeyData(string key, string value)
		{
			// The value is stored as given; only KeyDataCollection's indexer turns null into an
			// empty string.
			Key = key;
			Value = value;
			Comments = [];
		}

		/// <summary>
		/// Gets or sets the key name.
		/// </summary>
		public string Key { get; set; }

		/// <summary>
		/// Gets or sets the value associated with the key.
		/// </summary>
		public string Value { get; set; }

		/// <summary>
		/// Gets or sets the list of comments associated with this key.
		/// </summary>
		public List<string> Comments { get; set; }

		/// <summary>
		/// Returns a string representation of the key-value pair.
		/// </summary>
		public override string ToString()
		{
			// Used for display only; the comments are not included.
			return $"{Key}={Value}";
		}
	}
}
