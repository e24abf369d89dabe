using System.Collections;
using System.Collections.Generic;

namespace TalroRio.Horizon.Infrastructure.Helpers.IniFileParser.Models
{
	/// <summary>
	/// Represents a collection of INI sections, indexed by section name.
	/// </summary>
	internal class SectionDataCollection : IEnumerable<SectionData>
	{
		/// <summary>
		/// The internal dictionary storing sections.
		/// </summary>
		private readonly Dictionary<string, SectionData> _sections;

		/// <summary>
		/// The comparer used for key comparisons. This is passed to each new SectionData.
		/// </summary>
		private readonly IEqualityComparer<string> _comparer;

		/// <summary>
		/// Initializes a new instance of the <see cref="SectionDataCollection"/> class.
		/// </summary>
		public SectionDataCollection()
			: this(StringComparer.OrdinalIgnoreCase) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="SectionDataCollection"/> class with a specified comparer.
		/// </summary>
		/// <param name="comparer">The equality comparer to use for section and key comparisons.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="comparer"/> is null.</exception>
		public SectionDataCollection(IEqualityComparer<string> comparer)
		{
			_comparer = comparer ?? throw new ArgumentNullException(nameof(comparer));
			_sections = new Dictionary<string, SectionData>(_comparer);
		}

		/// <summary>
		/// Gets or sets the section with the specified name.
		/// </summary>
		/// <param name="sectionName">The name of the section.</param>
		/// <returns>The SectionData object for the specified section, or null if it doesn't exist.</returns>
		public SectionData? this[string sectionName]
		{
			// Missing names return null rather than throwing; assigning null through the setter
			// removes the section.
			get => _sections.TryGetValue(sectionName, out SectionData? section) ? section : null;
			set
			{
				if (value == null)
				{
					_sections.Remove(sectionName);
				}
				else
				{
					// The stored SectionData keeps its own Name, so assigning under a different
					// key leaves the two names out of step.
					_sections[sectionName] = value;
				}
			}
		}

		/// <summary>
		/// Gets the number of sections in the collection.
		/// </summary>
		public int Count => _sections.Count;

		/// <summary>
		/// Retrieves the internal search comparer used by this collection.
		/// </summary>
		/// <returns>The internal search comparer.</returns>
		internal IEqualityComparer<string> SearchComparer => _comparer;

		/// <summary>
		/// Adds a section to the collection.
		/// </summary>
		/// <param name="section">The section to add.</param>
		/// <returns>True if the section was added; false if a section with the same name already exists.</returns>
		public bool Add(SectionData section)
		{
			ArgumentNullException.ThrowIfNull(section);

			// Matching uses this collection's comparer, so a section differing only by case is
			// refused.
			if (_sections.ContainsKey(section.Name))
				return false;

			_sections[section.Name] = section;
			return true;
		}

		/// <summary>
		/// Gets or creates a section with the specified name.
		/// </summary>
		/// <param name="sectionName">The name of the section.</param>
		/// <returns>The existing section or a newly created one if it didn't exist.</returns>
		public SectionData GetOrAdd(string sectionName)
		{
			if (!_sections.ContainsKey(sectionName))
			{
				SectionData newSection = new(sectionName, _comparer);
				_sections[sectionName] = newSection;
				return newSection;
			}
			return _sections[sectionName];
		}

		/// <summary>
		/// Removes a section from the collection.
		/// </summary>
		/// <param name="sectionName">The name of the section to remove.</param>
		/// <returns>True if the section was removed; false if the section wasn't found.</returns>
		public bool Remove(string sectionName)
		{
			return _sections.Remove(sectionName);
		}

		/// <summary>
		/// Determines whether the collection contains a section with the specified name.
		/// </summary>
		/// <param name="sectionName">The name of the section to check.</param>
		/// <returns>True if the section is found; otherwise, false.</returns>
		public bool Contains(string sectionName)
		{
			return _sections.ContainsKey(sectionName);
		}

		/// <summary>
		/// Removes all sections from the collection.
		/// </summary>
		public void Clear()
		{
			_sections.Clear();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		public IEnumerator<SectionData> GetEnumerator()
		{
			return _sections.Values.GetEnumerator();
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
