using System.Text;

namespace TalroRio.Horizon.Infrastructure.Helpers.IniFileParser.Extensions;

/// <summary>
///   Extension methods for SectionData model to enhance functionality.
/// </summary>
internal static class SectionDataExtensions
{
  /// <summary>
  ///   Creates a deep copy of this SectionData instance.
  /// </summary>
  /// <param name="source">The source SectionData instance.</param>
  /// <returns>A deep copy of the source SectionData.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static Models.SectionData Clone( this Models.SectionData source )
  {
    ArgumentNullException.ThrowIfNull( source );

    // The search comparer is carried over so that name lookups in the clone match the source in
    // case handling.
    Models.SectionData result = new( source.Name, source.SearchComparer );

    foreach ( var comment in source.Comments )
    {
      result.Comments.Add( comment );
    }

    // Keys are cloned first and then merged into the empty key set, so the new section holds
    // copies, not the source's key objects.
    result.Keys.Merge( source.Keys.Clone() );

    return result;
  }

  /// <summary>
  ///   Merges another SectionData into this one (merging keys that don't already exist).
  /// </summary>
  /// <param name="target">The target SectionData to merge into.</param>
  /// <param name="source">The source SectionData to merge from.</param>
  /// <exception cref="ArgumentNullException">Thrown if target or source is null.</exception>
  public static void Merge( this Models.SectionData target, Models.SectionData source )
  {
    ArgumentNullException.ThrowIfNull( target );
    ArgumentNullException.ThrowIfNull( source );

    // Section comments are appended with no duplicate check, so merging the same section twice
    // repeats its comments.
    foreach ( var comment in source.Comments )
    {
      target.Comments.Add( comment );
    }

    // How clashing keys are handled is up to the key collection's Merge.
    target.Keys.Merge( source.Keys );
  }

  /// <summary>
  ///   Clears all comments from this section and all its keys.
  /// </summary>
  /// <param name="source">The source SectionData instance.</param>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static void ClearAllComments( this Models.SectionData source )
  {
    ArgumentNullException.ThrowIfNull( source );

    source.Comments.Clear();

    source.Keys.ClearAllComments();
  }

  /// <summary>
  ///   Adds a comment with validation (non-empty).
  /// </summary>
  /// <param name="source">The source SectionData instance.</param>
  /// <param name="comment">The comment to add (without the leading semicolon).</param>
  /// <returns>This instance for fluent chaining.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  /// <exception cref="ArgumentException">Thrown if comment is empty or whitespace.</exception>
  public static Models.SectionData AddComment( this Models.SectionData source, string comment )
  {
    ArgumentNullException.ThrowIfNull( source );
    // Unlike KeyData.AddComment, which drops a blank comment quietly, this one throws
    // ArgumentException for null, empty or whitespace.
    ArgumentException.ThrowIfNullOrWhiteSpace( comment );

    source.Comments.Add( comment );
    return source;
  }

  /// <summary>
  ///   Validates this section for potential issues.
  /// </summary>
  /// <param name="source">The source SectionData instance.</param>
  /// <returns>A validation result with any issues found.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static SectionValidationResult Validate( this Models.SectionData source )
  {
    ArgumentNullException.ThrowIfNull( source );

    SectionValidationResult result = new()
    {
        SectionName = source.Name
    };

    // The else-if means a blank name gives one issue only; the bracket check runs only on a name
    // that is not blank.
    if ( string.IsNullOrWhiteSpace( source.Name ) )
    {
      result.Issues.Add( "Section name is empty or whitespace." );
    }
    else if ( source.Name.Contains( '[' ) || source.Name.Contains( ']' ) )
    {
      result.Issues.Add( "Section name contains invalid characters: [ or ]" );
    }

    // Key problems are listed apart from section issues, and either one makes IsValid false.
    var keyValidationResult = source.Keys.ValidateKeys();
    result.InvalidKeys.AddRange( keyValidationResult.InvalidKeys );

    return result;
  }

  /// <summary>
  ///   Gets statistics about this section.
  /// </summary>
  /// <param name="source">The source SectionData instance.</param>
  /// <returns>A stats object containing counts and other information about the section.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static SectionStats GetStats( this Models.SectionData source )
  {
    ArgumentNullException.ThrowIfNull( source );

    return new()
    {
        SectionName = source.Name,
        KeyCount = source.Keys.Count,
        CommentCount = source.Comments.Count,
        TotalCommentCount = source.Comments.Count + source.Keys.Sum( k => k.Comments.Count )
    };
  }

  /// <summary>
  ///   Converts this section to an INI formatted string.
  /// </summary>
  /// <param name="source">The source SectionData instance.</param>
  /// <param name="includeComments">Whether to include comments in the output.</param>
  /// <returns>An INI formatted string.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static string ToFormattedString( this Models.SectionData source, bool includeComments = true )
  {
    ArgumentNullException.ThrowIfNull( source );

    StringBuilder stringBuilder = new();

    if ( includeComments )
    {
      foreach ( var comment in source.Comments )
      {
        // Comments are written with a "; " prefix, so text added without a semicolon gets one
        // here.
        stringBuilder.AppendLine( $"; {comment}" );
      }
    }

    // The name is written as it stands, so a name holding '[' or ']' gives a header that will not
    // read back; Validate reports such names.
    stringBuilder.AppendLine( $"[{source.Name}]" );

    foreach ( var kvp in source.Keys )
    {
      if ( includeComments )
      {
        foreach ( var comment in kvp.Comments )
        {
          stringBuilder.AppendLine( $"; {comment}" );
        }
      }

      // Values are written unquoted and unescaped, one "key=value" line per key, in the key
      // collection's order.
      stringBuilder.AppendLine( $"{kvp.Key}={kvp.Value}" );
    }

    return stringBuilder.ToString();
  }

  /// <summary>
  ///   Checks if this section has any comments at all (section or key level).
  /// </summary>
  /// <param name="source">The source SectionData instance.</param>
  /// <returns>True if this section or any of its keys have comments; otherwise, false.</returns>
  public static bool HasComments( this Models.SectionData source )
  {
    // Returns at the first comment found, whether it is on the section or on one of its keys.
    return source.Comments.Count > 0 || source.Keys.Any( k => k.Comments.Count > 0 );
  }
}

/// <summary>
///   Result of validating a section.
/// </summary>
internal sealed class SectionValidationResult
{
  /// <summary>
  ///   Gets or sets the name of the section.
  /// </summary>
  public string SectionName { get; set; } = string.Empty;

  /// <summary>
  ///   Gets the list of issues with the section.
  /// </summary>
  public List<string> Issues { get; } = [ ];

  /// <summary>
  ///   Gets the list of invalid keys.
  /// </summary>
  public List<string> InvalidKeys { get; } = [ ];

  /// <summary>
  ///   Gets whether the section is valid (no issues or invalid keys).
  /// </summary>
  public bool IsValid => Issues.Count == 0 && InvalidKeys.Count == 0;
}

/// <summary>
///   Statistics about a section.
/// </summary>
internal sealed class SectionStats
{
  /// <summary>
  ///   Gets or sets the name of the section.
  /// </summary>
  public string SectionName { get; set; } = string.Empty;

  /// <summary>
  ///   Gets or sets the number of keys in the section.
  /// </summary>
  public int KeyCount { get; set; }

  /// <summary>
  ///   Gets or sets the number of section-level comments.
  /// </summary>
  public int CommentCount { get; set; }

  /// <summary>
  ///   Gets or sets the total number of comments (section + all keys).
  /// </summary>
  public int TotalCommentCount { get; set; }
}
