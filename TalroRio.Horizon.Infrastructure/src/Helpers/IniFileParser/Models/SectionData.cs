namespace TalroRio.Horizon.Infrastructure.Helpers.IniFileParser.Models
{
	/// <summary>
	/// Represents a single INI section, including its name, comments, and key-value pairs.
	/// </summary>
	internal sealed class SectionData
	{
		#region Fields/Consts

		/// <summary>
		/// The collection of key-value pairs within this section.
		/// </summary>
		private readonly KeyDataCollection _keys;

		/// <summary>
		/// The list of comments associated with this section.
		/// </summary>
		private readonly List<string> _comments;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="SectionData"/> class with the specified section name.
		/// </summary>
		/// <param name="name">The name of the section.</param>
		/// <exception cref="ArgumentException">Thrown when <paramref name="name"/> is null, empty, or consists only of whitespace.</exception>
		public SectionData(string name)
			: this(name, StringComparer.OrdinalIgnoreCase)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SectionData"/> class with the specified section name and comparer.
		/// </summary>
		/// <param name="name">The name of the section.</param>
		/// <param name="comparer">The equality comparer used for key comparisons within this section.</param>
		/// <exception cref="ArgumentException">Thrown when <paramref name="name"/> is null, empty, or consists only of whitespace.</exception>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="comparer"/> is null.</exception>
		public SectionData(string name, IEqualityComparer<string> comparer)
		{
			// A blank name is refused here, which is why the parser checks for an empty header
			// before calling GetOrAdd.
			ArgumentException.ThrowIfNullOrWhiteSpace(name);

			Name = name;
			_keys = new KeyDataCollection(comparer ?? throw new ArgumentNullException(nameof(comparer)));
			_comments = [];
			// The comparer was already checked on the line above, so the fallback here is never
			// reached.
			SearchComparer = comparer ?? StringComparer.OrdinalIgnoreCase;
		}

		/// <summary>
		/// Gets or sets the name of the section.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets the list of comments associated with this section.
		/// </summary>
		public List<string> Comments => _comments;

		/// <summary>
		/// Gets the collection of key-value pairs within this section.
		/// </summary>
		public KeyDataCollection Keys => _keys;

		/// <summary>
		/// Gets the search comparer.
		/// </summary>
		public IEqualityComparer<string> SearchComparer { get; }

		/// <summary>
		/// Removes all keys from this section.
		/// </summary>
		public void ClearKeyData()
		{
			_keys.Clear();
		}

		/// <summary>
		/// Returns a string representation of the section data.
		/// </summary>
		public override string ToString()
		{
			return $"[{Name}] ({_keys.Count} keys)";
		}
	}
}
