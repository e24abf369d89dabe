/*
 * Offers the same three news queries as INewsClient: latest, featured and launcher items.
 */
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Domain.Interfaces;

public interface INewsService
{
    Task<IEnumerable<PrimalNews>> GetLatestNewsAsync();
    Task<IEnumerable<PrimalNews>> GetFeaturedAsync();
    Task<IEnumerable<PrimalNews>> GetLauncherNewsAsync();
}
