/*
 * Gets the latest client patch id and downloads a full client for a game type, with cancellation
 * and an optional progress tag. It also downloads single patches, where a null result is allowed.
 */
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Domain.Interfaces;

public interface IPrimalSoftwareClient
{
    Task<int> GetLatestClientPatchId();
    Task<string> DownloadPrimalConquerAsync(string gametype, CancellationToken cancellationToken, string? progressTag = null);
    Task<PrimalClientPatch?> DownloadClassicPatchAsync(int patchId);
    Task<PrimalClientPatch?> DownloadPatchAsync(string gameType, int patchId);
}
