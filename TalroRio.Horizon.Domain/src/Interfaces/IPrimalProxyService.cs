/*
 * Loads proxies asynchronously into an observable collection that raises change notifications.
 */
using TalroRio.Horizon.Domain.ServerModels;
using System.Collections.ObjectModel;
namespace TalroRio.Horizon.Domain.Interfaces;

public interface IPrimalProxyService
{
    Task<ObservableCollection<PrimalProxy>> GetProxiesAsync();
}
