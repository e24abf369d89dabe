using System.Text;

namespace TalroRio.Horizon.Infrastructure.Helpers.IniFileParser.Extensions;

/// <summary>
///   Extension methods for SectionDataCollection model to enhance functionality.
/// </summary>
internal static class SectionDataCollectionExtensions
{
  /// <summary>
  ///   Creates a deep copy of this SectionDataCollection instance.
  /// </summary>
  /// <param name="source">The source SectionDataCollection instance.</param>
  /// <returns>A deep copy of the source SectionDataCollection.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static Models.SectionDataCollection Clone( this Models.SectionDataCollection source )
  {
    ArgumentNullException.ThrowIfNull( source );

    // The new collection is built empty and filled with a clone of each section, so editing the
    // result never touches the source's sections or keys.
    Models.SectionDataCollection result = new();

    foreach ( var section in source )
    {
      result.Add( section.Clone() );
    }

    return result;
  }

  /// <summary>
  ///   Merges another SectionDataCollection into this one (deep merge).
  ///   If a section exists in both, keys from the source override the target.
  /// </summary>
  /// <param name="target">The target SectionDataCollection to merge into.</param>
  /// <param name="source">The source SectionDataCollection to merge from.</param>
  /// <exception cref="ArgumentNullException">Thrown if target or source is null.</exception>
  public static void Merge( this Models.SectionDataCollection target, Models.SectionDataCollection source )
  {
    ArgumentNullException.ThrowIfNull( target );
    ArgumentNullException.ThrowIfNull( source );

    foreach ( var sourceSection in source )
    {
      // The indexer is expected to return null when the name is missing; that null is what sends a
      // new section down the clone branch.
      var targetSection = target[ sourceSection.Name ];

      if ( targetSection == null )
      {
        // A clone is added, not the source section itself, so the two collections never share a
        // section.
        target.Add( sourceSection.Clone() );
      }
      else
      {
        // A section found in both is merged in place, keeping the target section's object and
        // adding the source's comments and keys to it.
        targetSection.Merge( sourceSection );
      }
    }
  }

  /// <summary>
  ///   Clears all comments from all sections.
  /// </summary>
  /// <param name="source">The source SectionDataCollection instance.</param>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static void ClearAllComments( this Models.SectionDataCollection source )
  {
    ArgumentNullException.ThrowIfNull( source );

    foreach ( var section in source )
    {
      // Each section clears its own comments and those of every key inside it.
      section.ClearAllComments();
    }
  }

  /// <summary>
  ///   Validates all sections in the collection.
  /// </summary>
  /// <param name="source">The source SectionDataCollection instance.</param>
  /// <returns>A validation result mapping the names of invalid sections to their validation results.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static CollectionValidationResult ValidateAll( this Models.SectionDataCollection source )
  {
    ArgumentNullException.ThrowIfNull( source );

    CollectionValidationResult result = new();

    foreach ( var section in source )
    {
      // Only failing sections are recorded, keyed by name; a later section with the same name
      // overwrites the earlier entry.
      var sectionResult = section.Validate();

      if ( !sectionResult.IsValid )
      {
        result.InvalidSections[ section.Name ] = sectionResult;
      }
    }

    return result;
  }

  /// <summary>
  ///   Filters sections by a predicate function.
  /// </summary>
  /// <param name="source">The source SectionDataCollection instance.</param>
  /// <param name="predicate">The predicate to filter by.</param>
  /// <returns>A collection of matching sections.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source or predicate is null.</exception>
  public static IEnumerable<Models.SectionData> Where(
      this Models.SectionDataCollection source,
      Func<Models.SectionData, bool> predicate )
  {
    ArgumentNullException.ThrowIfNull( source );
    ArgumentNullException.ThrowIfNull( predicate );

    // Calling Enumerable.Where directly keeps this extension from calling itself; the filter is
    // deferred and runs on each enumeration.
    return Enumerable.Where( source, predicate );
  }

  /// <summary>
  ///   Gets collection statistics.
  /// </summary>
  /// <param name="source">The source SectionDataCollection instance.</param>
  /// <returns>Statistics about the collection.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static CollectionStats GetStats( this Models.SectionDataCollection source )
  {
    ArgumentNullException.ThrowIfNull( source );

    // SectionCount comes straight from Count, while keys and comments are summed section by
    // section below.
    CollectionStats stats = new()
    {
        SectionCount = source.Count,
        KeyCount = 0,
        CommentCount = 0
    };

    foreach ( var section in source )
    {
      var sectionStats = section.GetStats();
      stats.KeyCount += sectionStats.KeyCount;
      // Only section-level comments are summed here, so key comments are not part of CommentCount.
      stats.CommentCount += sectionStats.CommentCount;
    }

    return stats;
  }

  /// <summary>
  ///   Converts the collection to an INI formatted string.
  /// </summary>
  /// <param name="source">The source SectionDataCollection instance.</param>
  /// <param name="includeComments">Whether to include comments in the output.</param>
  /// <returns>An INI formatted string.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static string ToFormattedString( this Models.SectionDataCollection source, bool includeComments = true )
  {
    ArgumentNullException.ThrowIfNull( source );

    StringBuilder result = new();
    var isFirst = true;

    foreach ( var section in source )
    {
      // A blank line goes only between sections, so output never starts with one; each section
      // already ends with a line break.
      if ( !isFirst )
      {
        result.AppendLine();
      }

      result.Append( section.ToFormattedString( includeComments ) );
      isFirst = false;
    }

    return result.ToString();
  }
}

/// <summary>
///   Result of validating a collection.
/// </summary>
internal sealed class CollectionValidationResult
{
  /// <summary>
  ///   Dictionary of section names to validation results for invalid sections.
  /// </summary>
  public Dictionary<string, SectionValidationResult> InvalidSections { get; set; } = [];

  /// <summary>
  ///   Gets whether the collection has any invalid sections.
  /// </summary>
  public bool IsValid => InvalidSections.Count == 0;
}

/// <summary>
///   Statistics about a collection.
/// </summary>
internal sealed class CollectionStats
{
  public int SectionCount { get; set; }
  public int KeyCount { get; set; }
  public int CommentCount { get; set; }
}
