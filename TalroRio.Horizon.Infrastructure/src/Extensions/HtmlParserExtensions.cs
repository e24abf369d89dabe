using System.Globalization;
using System.Text.RegularExpressions;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Infrastructure.Extensions;

/// <summary>
///   Contains extension methods for parsing HTML content.
/// </summary>
public static partial class HtmlParserExtensions
{
  /// <summary>
  ///   Parses the HTML content and extracts the file information of the launcher package for the given version.
  /// </summary>
  /// <param name="html">The HTML content to parse.</param>
  /// <param name="launcherVersion">The launcher version to match in the file names.</param>
  /// <returns>The <see cref="PrimalFileInfo" /> of the file matching the version, or null if no match is found.</returns>
  public static PrimalFileInfo? ParseLauncherFileInfo( this string html, string launcherVersion )
  {
    // A blank page or version gives null without running the regex.
    if ( string.IsNullOrWhiteSpace( html ) || string.IsNullOrWhiteSpace( launcherVersion ) )
    {
      return null;
    }

    try
    {
      // "v4.9.9.8" -> "4.9.9.8"
      var version = launcherVersion.TrimStart( 'v', 'V' );
      var expectedFilename = $"TalroRio_{version}.7z";

      foreach ( Match match in FileListingRegex()
                   .Matches( html ) )
      {
        var filename = match.Groups[ "filename" ].Value;

        if ( !filename.Equals( expectedFilename, StringComparison.OrdinalIgnoreCase ) )
        {
          continue;
        }

        var dateStr = match.Groups[ "date" ].Value;
        var timeStr = match.Groups[ "time" ].Value;
        var sizeStr = match.Groups[ "size" ].Value;

        var lastModified = DateTime.MinValue;

        // The listing time has no zone, so it is taken as UTC; if parsing fails the date stays
        // DateTime.MinValue and the entry is still returned.
        if ( DateTime.TryParseExact( $"{dateStr} {timeStr}", "dd-MMM-yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var date ) )
        {
          lastModified = date;
        }

        long size = 0;

        // A size that does not parse, or is too large for a long, is returned as 0.
        if ( long.TryParse( sizeStr, out var parsedSize ) )
        {
          size = parsedSize;
        }

        // Only the first matching entry is returned; later entries with the same name are ignored.
        return new PrimalFileInfo( filename, lastModified, size );
      }

      return null;
    }
    catch
    {
      return null;
    }
  }

  /// <summary>
  /// Each match needs a link to a ".7z" file, then the date as "dd-MMM-yyyy", the time as "HH:mm"
  /// and a size given in digits only.
  /// </summary>
  [GeneratedRegex( @"<a\s+href=""(?<filename>[^""]+\.7z)"">.*?</a>\s+(?<date>\d{2}-\w{3}-\d{4})\s+(?<time>\d{2}:\d{2})\s+(?<size>\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled )]
  private static partial Regex FileListingRegex();
}
