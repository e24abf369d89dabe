/*
 * Start and Stop control server status checks, and results arrive through ping and patch-number
 * events. A single ping returns a nullable bool.
 */
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Domain.Interfaces;

public interface IServerStatusService
{
    event Action<PrimalServer>? ServerPingCompleted;
    event Action<PrimalServer, int>? PatchNumberChanged;

    void Start();
    void Stop();
    Task<bool?> PingServerAsync(PrimalServer server);
}
