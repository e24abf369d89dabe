using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.ServerModels;
using System.Collections.ObjectModel;

namespace TalroRio.Horizon.Domain.Interfaces;

/// <summary>
/// Each collection and selection has a matching change event. Servers alone has a setter, so
/// replacing the whole collection is possible there.
/// </summary>
public interface IStateService
{
    // Collection properties - Caller can observe for changes by adding listener to the respected collection event.
    ObservableCollection<PrimalServer> Servers { get; set; }  // Setter for XAML binding
    ObservableCollection<PrimalClient> Clients { get; }
    ObservableCollection<GameTypeItem> GameTypes { get; }
    ObservableCollection<Favorite> Favorites { get; }

    // Collection change events
    event Action ServersCollectionChanged;
    event Action ClientsCollectionChanged;
    event Action GameTypesCollectionChanged;
    event Action FavoritesCollectionChanged;

    // Selection management with atomic updates
    string SelectedGameType { get; set; }
    PrimalServer SelectedServer { get; set; }
    PrimalProxy SelectedProxy { get; set; }
    PrimalClient SelectedClient { get; set; }
    PrimalAccount SelectedAccount { get; set; }

    // Selection change events
    event Action<string> GameTypeChanged;
    event Action<PrimalServer> ServerChanged;
    event Action<PrimalProxy> ProxyChanged;
    event Action<PrimalClient> ClientChanged;
    event Action<PrimalAccount> AccountChanged;

    // State validation and utility
    bool IsValidSelection();
    void ClearAllSelections();
    void ResetToDefaults();
    void ClearAll();

    // Game running state
    bool IsGameRunning { get; set; }
    event Action<bool> GameRunningChanged;
}
