using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.ServerModels;
namespace TalroRio.Horizon.Domain.Interfaces;

/// <summary>
/// GetNextEventsAsync returns at most count events, six by default. ClearCache forces the next
/// query to reload.
/// </summary>
public interface IServerEventsService
{
    /// <summary>
    /// Gets events for a specific server configuration.
    /// </summary>
    Task<PrimalServerEvents?> GetServerEventsAsync(string serverConfig);

    /// <summary>
    /// Gets the next scheduled events for a server.
    /// </summary>
    Task<List<ScheduleEvent>> GetNextEventsAsync(string serverConfig, int count = 6);

    /// <summary>
    /// Clears the event cache.
    /// </summary>
    void ClearCache();
}
