using System.Collections.ObjectModel;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Application.Services;

/// <summary>
/// The selections and collections every view shares. A selection event fires only when the value
/// really changes; a collection event fires on every change of that collection.
/// </summary>
public class StateService : IStateService
{
    private ObservableCollection<PrimalServer> _servers = [];
    /// <summary>
    /// The selections start as null despite their non-nullable types, so the getters return null
    /// until something is selected.
    /// </summary>
    private string _selectedGameType = null!;
    private PrimalServer _selectedServer = null!;
    private PrimalProxy _selectedProxy = null!;
    private PrimalClient _selectedClient = null!;
    private PrimalAccount _selectedAccount = null!;
    private bool _isGameRunning;

    public StateService()
    {
        // Servers uses a named handler because its setter must detach it from the old collection;
        // the other three collections are get-only, so their lambdas never need removing.
        _servers.CollectionChanged += OnServersChanged;
        Clients.CollectionChanged += (_, _) => ClientsCollectionChanged?.Invoke();
        GameTypes.CollectionChanged += (_, _) => GameTypesCollectionChanged?.Invoke();
        Favorites.CollectionChanged += (_, _) => FavoritesCollectionChanged?.Invoke();
    }

    public ObservableCollection<PrimalServer> Servers
    {
        get => _servers;
        set
        {
            // The handler moves to the new collection, so later edits of it still raise the event.
            _servers.CollectionChanged -= OnServersChanged;
            // Assigning null stores a new empty collection, so Servers is never null.
            _servers = value ?? [];
            _servers.CollectionChanged += OnServersChanged;
            // This fires on every assignment, even when the same collection is set again.
            ServersCollectionChanged?.Invoke();
        }
    }

    public ObservableCollection<PrimalClient> Clients { get; } = [];
    public ObservableCollection<GameTypeItem> GameTypes { get; } = [];
    public ObservableCollection<Favorite> Favorites { get; } = [];

    public event Action? ServersCollectionChanged;
    public event Action? ClientsCollectionChanged;
    public event Action? GameTypesCollectionChanged;
    public event Action? FavoritesCollectionChanged;

    public event Action<string>? GameTypeChanged;
    public event Action<PrimalServer>? ServerChanged;
    public event Action<PrimalProxy>? ProxyChanged;
    public event Action<PrimalClient>? ClientChanged;
    public event Action<PrimalAccount>? AccountChanged;
    public event Action<bool>? GameRunningChanged;

    public string SelectedGameType
    {
        get => _selectedGameType;
        set { if (Set(ref _selectedGameType, value)) GameTypeChanged?.Invoke(value); }
    }

    public PrimalServer SelectedServer
    {
        get => _selectedServer;
        set { if (Set(ref _selectedServer, value)) ServerChanged?.Invoke(value); }
    }

    public PrimalProxy SelectedProxy
    {
        get => _selectedProxy;
        set { if (Set(ref _selectedProxy, value)) ProxyChanged?.Invoke(value); }
    }

    public PrimalClient SelectedClient
    {
        get => _selectedClient;
        set { if (Set(ref _selectedClient, value)) ClientChanged?.Invoke(value); }
    }

    public PrimalAccount SelectedAccount
    {
        get => _selectedAccount;
        set { if (Set(ref _selectedAccount, value)) AccountChanged?.Invoke(value); }
    }

    public bool IsGameRunning
    {
        get => _isGameRunning;
        set { if (Set(ref _isGameRunning, value)) GameRunningChanged?.Invoke(value); }
    }

    /// <summary>
    /// A launch needs a server and a client, and a proxy when the server offers proxies.
    /// </summary>
    public bool IsValidSelection() =>
        _selectedServer != null && _selectedClient != null && (!_selectedServer.HasProxies || _selectedProxy != null);

    public void ClearAllSelections()
    {
        // Each setter raises its own changed event with null, but only for a selection that was
        // not already null; the order is server, proxy, client, account.
        SelectedServer = null!;
        SelectedProxy = null!;
        SelectedClient = null!;
        SelectedAccount = null!;
    }

    public void ResetToDefaults()
    {
        ClearAllSelections();
        // The game type is cleared last, so GameTypeChanged fires after the other selection
        // events.
        SelectedGameType = null!;
    }

    public void ClearAll()
    {
        ResetToDefaults();
        // Each Clear raises its collection's changed event, which is relayed to the matching
        // collection event.
        Servers.Clear();
        Clients.Clear();
        GameTypes.Clear();
        Favorites.Clear();
    }

    private void OnServersChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        => ServersCollectionChanged?.Invoke();

    private static bool Set<T>(ref T field, T value)
    {
        // Uses T's default equality, so a different object that compares equal is not stored and
        // raises no event.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        return true;
    }
}
