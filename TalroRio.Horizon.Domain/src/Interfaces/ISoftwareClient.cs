using TalroRio.Horizon.Domain.ClientModels;
using System.Threading;

namespace TalroRio.Horizon.Domain.Interfaces;

/// <summary>
/// Client interface for communicating with the software repository.
/// </summary>
public interface ISoftwareClient
{
    /// <summary>
    /// Checks if there is a new launcher version available.
    /// </summary>
    Task<UpdateInfo?> CheckForUpdatesAsync(CancellationToken ct = default);

    /// <summary>
    /// Downloads the update package to a temporary location.
    /// </summary>
    Task<string?> DownloadUpdateAsync(UpdateInfo updateInfo, CancellationToken ct = default);
}
