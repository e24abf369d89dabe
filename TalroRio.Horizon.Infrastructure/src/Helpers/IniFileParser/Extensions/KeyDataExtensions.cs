namespace TalroRio.Horizon.Infrastructure.Helpers.IniFileParser.Extensions;

/// <summary>
///   Extension methods for KeyData model to enhance functionality.
/// </summary>
internal static class KeyDataExtensions
{
  /// <summary>
  ///   Creates a deep copy of this KeyData instance.
  /// </summary>
  /// <param name="source">The source KeyData instance.</param>
  /// <returns>A deep copy of the source KeyData.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static Models.KeyData Clone( this Models.KeyData source )
  {
    // Only the comment list is copied here; Key and Value are passed as they stand to the new
    // KeyData.
    ArgumentNullException.ThrowIfNull( source );

    // The collection spread builds a new list, so adding or removing comments on the clone leaves
    // the source's comment list unchanged.
    var result = new Models.KeyData( source.Key, source.Value )
    {
        Comments = [ ..source.Comments ]
    };

    return result;
  }

  /// <summary>
  ///   Gets the value, parsed as an integer.
  /// </summary>
  /// <param name="source">The source KeyData instance.</param>
  /// <param name="defaultValue">The default value to return if parsing fails (default: 0).</param>
  /// <returns>The parsed integer value or the default value if parsing fails.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static int GetAsInt( this Models.KeyData source, int defaultValue = 0 )
  {
    ArgumentNullException.ThrowIfNull( source );

    // int.TryParse uses the current culture and default integer style, so "1,000" or "0x10" fall
    // back to defaultValue.
    return int.TryParse( source.Value, out var result ) ? result : defaultValue;
  }

  /// <summary>
  ///   Gets the value, parsed as a nullable integer.
  /// </summary>
  /// <param name="source">The source KeyData instance.</param>
  /// <returns>The parsed integer value or null if parsing fails.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static int? GetAsIntOrNull( this Models.KeyData source )
  {
    ArgumentNullException.ThrowIfNull( source );

    // Unlike GetAsInt, a failed parse here gives null, so callers can tell a missing or bad value
    // from a stored zero.
    return int.TryParse( source.Value, out var result ) ? result : null;
  }

  /// <summary>
  ///   Gets the value, parsed as a boolean (accepts "true", "false", "yes", "no", "on", "off").
  /// </summary>
  /// <param name="source">The source KeyData instance.</param>
  /// <param name="defaultValue">The default value to return if parsing fails (default: false).</param>
  /// <returns>The parsed boolean value or the default value if parsing fails.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static bool GetAsBool( this Models.KeyData source, bool defaultValue = false )
  {
    ArgumentNullException.ThrowIfNull( source );

    // The value is lower-cased and trimmed before matching, so " YES " reads as true; a null value
    // skips both steps and falls through to defaultValue.
    return source.Value?.ToLowerInvariant()
                 .Trim() switch
    {
        "true" or "yes" or "on" or "1" => true,
        "false" or "no" or "off" or "0" => false,
        _ => defaultValue
    };
  }

  /// <summary>
  ///   Gets the value, parsed as a nullable boolean (accepts "true", "false", "yes", "no", "on", "off").
  /// </summary>
  /// <param name="source">The source KeyData instance.</param>
  /// <returns>The parsed boolean value or null if parsing fails.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static bool? GetAsBoolOrNull( this Models.KeyData source )
  {
    ArgumentNullException.ThrowIfNull( source );

    // Same table as GetAsBool, but anything unrecognised, null included, gives null instead of a
    // default.
    return source.Value?.ToLowerInvariant()
                 .Trim() switch
    {
        "true" or "yes" or "on" or "1" => true,
        "false" or "no" or "off" or "0" => false,
        _ => null
    };
  }

  /// <summary>
  ///   Gets the value, parsed as a double.
  /// </summary>
  /// <param name="source">The source KeyData instance.</param>
  /// <param name="defaultValue">The default value to return if parsing fails (default: 0.0).</param>
  /// <returns>The parsed double value or the default value if parsing fails.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static double GetAsDouble( this Models.KeyData source, double defaultValue = 0.0 )
  {
    ArgumentNullException.ThrowIfNull( source );

    // double.TryParse uses the invariant culture here, matching SetValue(double), so "1.5" written
    // by SetValue reads back as 1.5 on any system.
    return double.TryParse( source.Value,
                            System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands,
                            System.Globalization.CultureInfo.InvariantCulture,
                            out var result ) ? result : defaultValue;
  }

  /// <summary>
  ///   Gets the value, parsed as a nullable double.
  /// </summary>
  /// <param name="source">The source KeyData instance.</param>
  /// <returns>The parsed double value or null if parsing fails.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static double? GetAsDoubleOrNull( this Models.KeyData source )
  {
    ArgumentNullException.ThrowIfNull( source );

    return double.TryParse( source.Value,
                            System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands,
                            System.Globalization.CultureInfo.InvariantCulture,
                            out var result ) ? result : null;
  }

  /// <summary>
  ///   Sets the value as an integer.
  /// </summary>
  /// <param name="source">The source KeyData instance.</param>
  /// <param name="value">The integer value to set.</param>
  /// <returns>This instance for fluent chaining.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static Models.KeyData SetValue( this Models.KeyData source, int value )
  {
    ArgumentNullException.ThrowIfNull( source );

    // The invariant culture keeps the stored text free of culture-specific signs, so -5 is always
    // written as "-5".
    source.Value = value.ToString( System.Globalization.CultureInfo.InvariantCulture );
    return source;
  }

  /// <summary>
  ///   Sets the value as a boolean (stored as "true" or "false").
  /// </summary>
  /// <param name="source">The source KeyData instance.</param>
  /// <param name="value">The boolean value to set.</param>
  /// <returns>This instance for fluent chaining.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static Models.KeyData SetValue( this Models.KeyData source, bool value )
  {
    ArgumentNullException.ThrowIfNull( source );

    // Always lower case; GetAsBool reads it back regardless of case.
    source.Value = value ? "true" : "false";
    return source;
  }

  /// <summary>
  ///   Sets the value as a double.
  /// </summary>
  /// <param name="source">The source KeyData instance.</param>
  /// <param name="value">The double value to set.</param>
  /// <returns>This instance for fluent chaining.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static Models.KeyData SetValue( this Models.KeyData source, double value )
  {
    ArgumentNullException.ThrowIfNull( source );

    // "G" with the invariant culture always writes a dot decimal separator, e.g. 1.5 becomes
    // "1.5".
    source.Value = value.ToString( "G", System.Globalization.CultureInfo.InvariantCulture );
    return source;
  }

  /// <summary>
  ///   Adds a comment to this key.
  /// </summary>
  /// <param name="source">The source KeyData instance.</param>
  /// <param name="comment">The comment to add (without the leading semicolon).</param>
  /// <returns>This instance for fluent chaining.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static Models.KeyData AddComment( this Models.KeyData source, string comment )
  {
    ArgumentNullException.ThrowIfNull( source );

    // Null, empty and whitespace-only comments are dropped quietly, where SectionData.AddComment
    // throws for them instead.
    if ( !string.IsNullOrWhiteSpace( comment ) )
    {
      source.Comments.Add( comment );
    }

    return source;
  }

  /// <summary>
  ///   Clears all comments from this key.
  /// </summary>
  /// <param name="source">The source KeyData instance.</param>
  /// <returns>This instance for fluent chaining.</returns>
  /// <exception cref="ArgumentNullException">Thrown if source is null.</exception>
  public static Models.KeyData ClearComments( this Models.KeyData source )
  {
    ArgumentNullException.ThrowIfNull( source );

    source.Comments.Clear();
    return source;
  }

  /// <summary>
  ///   Checks if this key has any comments.
  /// </summary>
  /// <param name="source">The source KeyData instance.</param>
  /// <returns>True if the key has comments; otherwise, false.</returns>
  public static bool HasComments( this Models.KeyData source )
  {
    // There is no null check here, so a null source throws NullReferenceException instead of
    // ArgumentNullException.
    return source.Comments.Count > 0;
  }

  /// <summary>
  ///   Checks if this key is valid (not empty and doesn't contain invalid characters).
  /// </summary>
  /// <param name="source">The source KeyData instance.</param>
  /// <returns>True if the key is valid; otherwise, false.</returns>
  public static bool IsValidKey( this Models.KeyData source )
  {
    // A key is rejected if it is blank or holds '=', '[' or ']', any of which would make the
    // written "key=value" line read back differently.
    return !string.IsNullOrWhiteSpace( source.Key ) &&
           !source.Key.Contains( '=' ) &&
           !source.Key.Contains( '[' ) &&
           !source.Key.Contains( ']' );
  }
}
