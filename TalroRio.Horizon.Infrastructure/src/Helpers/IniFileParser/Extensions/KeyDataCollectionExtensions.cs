using System.Runtime.CompilerServices;
using TalroRio.Horizon.Infrastructure.Helpers.IniFileParser.Models;

namespace TalroRio.Horizon.Infrastructure.Helpers.IniFileParser.Extensions
{
	/// <summary>
	/// Provides extension methods for manipulating collections of key-value pairs.
	/// </summary>
	internal static class KeyDataCollectionExtensions
	{
		/// <summary>
		/// Creates a deep copy of the key data collection.
		/// </summary>
		/// <param name="source">The key data collection to copy.</param>
		/// <returns>A new key data collection with the same key-value pairs.</returns>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="source"/> is null.</exception>
		public static KeyDataCollection Clone(this KeyDataCollection source)
		{
			ArgumentNullException.ThrowIfNull(source);
			// The copy always uses the default case-insensitive comparer, not the source's
			// comparer.
			KeyDataCollection newCollection = new KeyDataCollection();

			foreach (KeyData key in source)
			{
				newCollection.AddKey(key.Clone());
			}

			return newCollection;
		}

		/// <summary>
		/// Merges this collection with another collection, with the other collection's values taking precedence in case of conflicts.
		/// </summary>
		/// <param name="target">The collection to merge into.</param>
		/// <param name="source">The collection to merge from.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="target"/> or <paramref name="source"/> is null.</exception>
		public static void Merge(this KeyDataCollection target, KeyDataCollection source)
		{
			ArgumentNullException.ThrowIfNull(target);
			ArgumentNullException.ThrowIfNull(source);

			foreach (KeyData key in source)
			{
				KeyData? existingValue = target.GetKeyData(key.Key);
				if (existingValue == null)
				{
					target.AddKey(key.Clone());
				}
				else
				{
					// Comments are appended rather than replaced, so merging the same source twice
					// doubles them.
					existingValue.Comments.AddRange(key.Comments);
					existingValue.Value = key.Value;
				}
			}
		}

		/// <summary>
		/// Merges this collection with another collection, with conflict resolution options.
		/// </summary>
		/// <param name="target">The collection to merge into.</param>
		/// <param name="source">The collection to merge from.</param>
		/// <param name="conflictResolution">Specifies how to handle key conflicts.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="target"/> or <paramref name="source"/> is null.</exception>
		public static void Merge(
			this KeyDataCollection target,
			KeyDataCollection source,
			MergeConflictResolution conflictResolution)
		{
			ArgumentNullException.ThrowIfNull(target);
			ArgumentNullException.ThrowIfNull(source);

			foreach (KeyData key in source)
			{
				KeyData? existingValue = target.GetKeyData(key.Key);
				if (existingValue == null)
				{
					target.AddKey(key.Clone());
				}
				else
				{
					switch (conflictResolution)
					{
						// Keys missing from the target are still added under every option; the
						// option affects only keys present in both.
						case MergeConflictResolution.KeepExisting:
							// Do nothing - keep the existing value
							break;
						case MergeConflictResolution.Overwrite:
							// Overwrite replaces the whole entry, so the target's own comments for
							// that key are lost.
							target.SetKeyData(key.Clone());
							break;
						case MergeConflictResolution.AppendComments:
							existingValue.Comments.AddRange(key.Comments);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Resets all comments in the collection.
		/// </summary>
		/// <param name="source">The collection to modify.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="source"/> is null.</exception>
		public static void ClearAllComments(this KeyDataCollection source)
		{
			ArgumentNullException.ThrowIfNull(source);

			foreach (KeyData key in source)
			{
				key.Comments.Clear();
			}
		}

		/// <summary>
		/// Returns an enumerable collection of key-value pairs that satisfy a specified condition.
		/// </summary>
		/// <param name="source">The key data collection to filter.</param>
		/// <param name="predicate">A function to test each key-value pair for a condition.</param>
		/// <returns>An enumerable of key-value pairs that satisfy the condition.</returns>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="source"/> or <paramref name="predicate"/> is null.</exception>
		public static IEnumerable<KeyData> Where(this KeyDataCollection source, Func<KeyData, bool> predicate)
		{
			ArgumentNullException.ThrowIfNull(source);
			ArgumentNullException.ThrowIfNull(predicate);

			return Enumerable.Where(source, predicate);
		}

		/// <summary>
		/// Validates all keys in the collection.
		/// </summary>
		/// <param name="source">The key data collection to validate.</param>
		/// <returns>A validation result containing the invalid keys.</returns>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="source"/> is null.</exception>
		public static ValidationResult ValidateKeys(this KeyDataCollection source)
		{
			ArgumentNullException.ThrowIfNull(source);

			ValidationResult result = new ValidationResult();

			foreach (KeyData key in source)
			{
				if (!key.IsValidKey())
				{
					result.InvalidKeys.Add(key.Key);
				}
			}

			return result;
		}
	}

	/// <summary>
	/// Represents a validation result for keys in a collection.
	/// </summary>
	internal sealed class ValidationResult
	{
		/// <summary>
		/// Gets a value indicating whether all keys in the collection are valid.
		/// </summary>
		public bool IsValid => InvalidKeys.Count == 0;

		/// <summary>
		/// Gets the list of invalid keys in the collection.
		/// </summary>
		public List<string> InvalidKeys { get; } = [];
	}
}
