using System.Text.Json;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Application.Services.ClientServices;

/// <summary>
/// Keeps the favorites in the shared state collection, ordered by Order, and saves them to
/// favorites.json in the launcher data folder after every change.
/// </summary>
public class FavoritesService : IFavoritesService
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    private readonly IStateService _stateService;
    private readonly string _filePath;
    private readonly SemaphoreSlim _lock = new(1, 1);

    public event Action? FavoritesChanged;

    public FavoritesService(IStateService stateService)
    {
        _stateService = stateService;
        var dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TalroRio");
        Directory.CreateDirectory(dataPath);
        _filePath = Path.Combine(dataPath, "favorites.json");

        // A missing or damaged file starts an empty list rather than failing the launcher start.
        List<Favorite> stored = [];
        try
        {
            if (File.Exists(_filePath))
                stored = JsonSerializer.Deserialize<List<Favorite>>(File.ReadAllText(_filePath)) ?? [];
        }
        catch (JsonException) { }
        _stateService.Favorites.Clear();
        foreach (var favorite in stored.OrderBy(f => f.Order))
            _stateService.Favorites.Add(favorite);
    }

    public Task<IReadOnlyList<Favorite>> GetFavoritesAsync() =>
        Task.FromResult<IReadOnlyList<Favorite>>(_stateService.Favorites.ToList());

    public Task<Favorite> AddFavoriteAsync(PrimalServer server, PrimalClient client, PrimalAccount? account = null, string? displayName = null) =>
        ChangeAsync(favorites =>
        {
            var favorite = new Favorite
            {
                ServerName = server.ServerName,
                ClientKey = client.ClientKey ?? string.Empty,
                ClientName = client.ClientName ?? string.Empty,
                DisplayName = displayName,
                AccountUsername = account?.Username,
                AccountServerId = account?.ServerId,
                Order = favorites.Count == 0 ? 0 : favorites.Max(f => f.Order) + 1,
                IconColor = server.IconColor
            };
            favorites.Add(favorite);
            return favorite;
        });

    public async Task<bool> RemoveFavoriteAsync(Guid favoriteId) =>
        await RemoveWhereAsync(f => f.Id == favoriteId) > 0;

    /// <summary>
    /// Ids get orders 0, 1, 2... in the given sequence; favorites left out keep their order after
    /// them.
    /// </summary>
    public Task UpdateOrderAsync(IEnumerable<Guid> orderedIds) =>
        ChangeAsync(favorites =>
        {
            var ids = orderedIds.ToList();
            var sorted = favorites.OrderBy(f => ids.IndexOf(f.Id) is var i and >= 0 ? i : int.MaxValue).ThenBy(f => f.Order).ToList();
            for (var i = 0; i < sorted.Count; i++) sorted[i].Order = i;
            favorites.Clear();
            favorites.AddRange(sorted);
            return true;
        });

    /// <summary>
    /// Names and keys compare ignoring case; no account matches a favorite without one.
    /// </summary>
    public Task<bool> ExistsAsync(string serverName, string clientKey, string? accountUsername) =>
        Task.FromResult(_stateService.Favorites.Any(f =>
            string.Equals(f.ServerName, serverName, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(f.ClientKey, clientKey, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(f.AccountUsername ?? "", accountUsername ?? "", StringComparison.OrdinalIgnoreCase)));

    public Task<int> RemoveFavoritesByServerAsync(string serverName) =>
        RemoveWhereAsync(f => string.Equals(f.ServerName, serverName, StringComparison.OrdinalIgnoreCase));

    public Task<int> RemoveFavoritesByClientAsync(string clientKey) =>
        RemoveWhereAsync(f => string.Equals(f.ClientKey, clientKey, StringComparison.OrdinalIgnoreCase));

    public Task<int> RemoveFavoritesByAccountAsync(string username, string serverId) =>
        RemoveWhereAsync(f => f.AccountUsername == username && f.AccountServerId == serverId);

    /// <summary>
    /// The sets carry their own comparers; a favorite without an account is checked only for its
    /// server and client.
    /// </summary>
    public Task<int> ValidateAndCleanupAsync(
        IReadOnlySet<string> validServerNames,
        IReadOnlySet<string> validClientKeys,
        IReadOnlySet<(string Username, string ServerId)> validAccounts) =>
        RemoveWhereAsync(f =>
            !validServerNames.Contains(f.ServerName) ||
            !validClientKeys.Contains(f.ClientKey) ||
            (!string.IsNullOrEmpty(f.AccountUsername) && !validAccounts.Contains((f.AccountUsername, f.AccountServerId ?? ""))));

    private Task<int> RemoveWhereAsync(Func<Favorite, bool> predicate) =>
        ChangeAsync(favorites => favorites.RemoveAll(f => predicate(f)));

    /// <summary>
    /// Applies the change to a copy, then saves, updates the shared collection and raises
    /// FavoritesChanged; nothing is saved or raised when the change returns 0.
    /// </summary>
    private async Task<T> ChangeAsync<T>(Func<List<Favorite>, T> change)
    {
        await _lock.WaitAsync();
        try
        {
            var favorites = _stateService.Favorites.ToList();
            var result = change(favorites);
            if (result is 0) return result;
            await File.WriteAllTextAsync(_filePath, JsonSerializer.Serialize(favorites, JsonOptions));
            // Only the differences reach the shared collection, so its watchers see one event per
            // favorite that came, went or moved.
            var shared = _stateService.Favorites;
            foreach (var gone in shared.Except(favorites).ToList())
                shared.Remove(gone);
            for (var i = 0; i < favorites.Count; i++)
            {
                var at = shared.IndexOf(favorites[i]);
                if (at < 0) shared.Insert(i, favorites[i]);
                else if (at != i) shared.Move(at, i);
            }
            FavoritesChanged?.Invoke();
            return result;
        }
        finally
        {
            _lock.Release();
        }
    }
}
