/*
 * Forwards each news request to the injected news client and returns the client's task unchanged,
 * with no caching, filtering or error handling of its own.
 */
using System.Threading.Tasks;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Application.Services.NewsServices;

public class NewsService : INewsService
{
    private readonly INewsClient _newsClient;

    public NewsService(INewsClient newsClient)
    {
        _newsClient = newsClient;
    }

    /// <summary>
    /// Each method calls the client method of the same name, so callers await the client's task
    /// directly.
    /// </summary>
    public Task<System.Collections.Generic.IEnumerable<PrimalNews>> GetLatestNewsAsync() => _newsClient.GetLatestNewsAsync();
    public Task<System.Collections.Generic.IEnumerable<PrimalNews>> GetFeaturedAsync() => _newsClient.GetFeaturedAsync();
    public Task<System.Collections.Generic.IEnumerable<PrimalNews>> GetLauncherNewsAsync() => _newsClient.GetLauncherNewsAsync();
}
