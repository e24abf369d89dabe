using TalroRio.Horizon.Domain.ClientModels;

namespace TalroRio.Horizon.Infrastructure.Extensions;

public static class UpdateInfoExtensions
{
  /// <summary>
  ///   Parses the info string and retrieves the latest update information.
  /// </summary>
  /// <param name="infoString">The info string to parse.</param>
  /// <returns>An <see cref="SoftwareVersionInfo" /> object representing the latest update information.</returns>
  public static SoftwareVersionInfo? ParseToUpdateInfo( this string infoString )
  {
    // Both '\r' and '\n' split lines and empty pieces are removed, so CRLF and LF text give the
    // same lines.
    var lines = infoString.Split( [ '\r', '\n' ], StringSplitOptions.RemoveEmptyEntries )
                          .Select( line => line.Trim() )
                          .Where( line => !string.IsNullOrWhiteSpace( line ) )
                          .ToArray();

    // At least three non-blank lines are needed; the first line is not read.
    if ( lines.Length < 3 )
    {
      return null;
    }

    // The second line is the version and the third is passed as the first argument; for "x",
    // "1.0", "y" this gives SoftwareVersionInfo("y", "1.0").
    var version = lines[ 1 ];

    return new SoftwareVersionInfo( lines[ 2 ], version );
  }
}
