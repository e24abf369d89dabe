/*
 * Fetches servers, categories and server events, where the events come as a dictionary keyed by
 * string.
 */
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Domain.Interfaces;

public interface IPrimalServerClient
{
    Task<List<PrimalServer>> GetServersAsync();
    Task<List<PrimalCategory>> GetCategoriesAsync();
    Task<Dictionary<string, PrimalServerEvents>> GetServerEventsAsync();
}
