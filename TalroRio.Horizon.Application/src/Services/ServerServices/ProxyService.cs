using System.Collections.ObjectModel;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Application.Services.ServerServices;

/// <summary>
/// Provides the shared collection of proxies.
/// </summary>
public class ProxyService : IPrimalProxyService
{
    /// <summary>
    /// Static, so every ProxyService instance hands out the same collection. Changes made by one
    /// caller are seen by all.
    /// </summary>
    private static readonly ObservableCollection<PrimalProxy> _proxies = [];
    private static readonly object _proxyLock = new();

    /// <summary>
    /// Retrieves the shared list of proxies.
    /// </summary>
    public Task<ObservableCollection<PrimalProxy>> GetProxiesAsync()
    {
        lock (_proxyLock)
        {
            // The lock covers only handing out the reference. Callers work on the collection
            // itself, not on a copy.
            return Task.FromResult(_proxies);
        }
    }
}
