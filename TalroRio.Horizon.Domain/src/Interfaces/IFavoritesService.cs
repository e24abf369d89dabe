using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.ServerModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TalroRio.Horizon.Domain.Interfaces;

/// <summary>
/// Favorites are matched by server name and client key, and by username plus server id for
/// accounts. ValidateAndCleanupAsync keeps only favorites found in all three sets, so passing an
/// empty set removes every favorite that refers to that kind.
/// </summary>
public interface IFavoritesService
{
    Task<IReadOnlyList<Favorite>> GetFavoritesAsync();
    Task<Favorite> AddFavoriteAsync(PrimalServer server, PrimalClient client, PrimalAccount? account = null, string? displayName = null);
    Task<bool> RemoveFavoriteAsync(Guid favoriteId);
    Task UpdateOrderAsync(IEnumerable<Guid> orderedIds);
    Task<bool> ExistsAsync(string serverName, string clientKey, string? accountUsername);

    /// <summary>
    /// Removes all favorites associated with the specified server.
    /// </summary>
    Task<int> RemoveFavoritesByServerAsync(string serverName);

    /// <summary>
    /// Removes all favorites associated with the specified client (by key).
    /// </summary>
    Task<int> RemoveFavoritesByClientAsync(string clientKey);

    /// <summary>
    /// Removes all favorites associated with the specified account (by username and server).
    /// </summary>
    Task<int> RemoveFavoritesByAccountAsync(string username, string serverId);

    /// <summary>
    /// Validates favorites and removes any that reference non-existent servers, clients, or accounts.
    /// </summary>
    Task<int> ValidateAndCleanupAsync(
        IReadOnlySet<string> validServerNames,
        IReadOnlySet<string> validClientKeys,
        IReadOnlySet<(string Username, string ServerId)> validAccounts);

    /// <summary>
    /// This event has no payload, so subscribers re-read through GetFavoritesAsync.
    /// </summary>
    event Action? FavoritesChanged;
}
