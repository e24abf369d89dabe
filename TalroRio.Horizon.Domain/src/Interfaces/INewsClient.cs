/*
 * Fetches three news feeds asynchronously: latest, featured and launcher news, each as a sequence
 * of PrimalNews.
 */
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Domain.Interfaces;

public interface INewsClient
{
    Task<IEnumerable<PrimalNews>> GetLatestNewsAsync();
    Task<IEnumerable<PrimalNews>> GetFeaturedAsync();
    Task<IEnumerable<PrimalNews>> GetLauncherNewsAsync();
}
