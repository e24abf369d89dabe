using Refit;

namespace TalroRio.Horizon.Infrastructure.PrimalCore.Interfaces;

/// <summary>
/// The download server (DownloadsBaseUrl): the software info text, the patch and launcher file
/// listings (HTML) and the archives, which honour a "Range: bytes=N-" header.
/// </summary>
public interface IPrimalDownloads
{
  /// <summary>Lines: 2D server version, 3D server version, then the latest patch numbers.</summary>
  [Get( "/softinfo.txt" )]
  Task<string> GetSoftwareInfoAsync( CancellationToken ct = default );

  [Get( "/{gametype}/client/{clientFileName}" )]
  Task<HttpContent> DownloadMelveNexAsync( [Header( "Range" )] string range, string gametype, string clientFileName );

  [Get( "/{gametype}/patches/{patchId}" )]
  Task<HttpContent> DownloadPatchAsync( [Header( "Range" )] string range, string gametype, string patchId );

  [Get( "/classic/patches/{patchId}" )]
  Task<HttpContent> DownloadClassicPatchAsync( [Header( "Range" )] string range, string patchId );

  [Get( "/patches/" )]
  Task<string> GetPatchListHtmlAsync();

  [Get( "/launcher/" )]
  Task<string> GetLauncherListHtmlAsync();

  [Get( "/launcher/{launcherFileName}" )]
  Task<HttpContent> DownloadLauncherAsync( [Header( "Range" )] string range, string launcherFileName );
}
