using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.Reactive;

namespace TalroRio.Horizon.Client.ViewModels.Game;

/// <summary>
/// Shows the game types found among the loaded servers and mirrors the shared selection kept in the
/// state service.
/// </summary>
public class GameTypeViewModel : ViewModelBase
{
    private readonly IPrimalServerSelectorService _serverSelectorService;
    private readonly IStateService _stateService;
    private IToastService _toastService;


    private bool _isInitialized = false;

    /// <summary>
    /// The collection belongs to the state service and is shared, so items added here are seen by
    /// every consumer.
    /// </summary>
    public ObservableCollection<GameTypeItem> GameTypes => _stateService.GameTypes;

    public GameTypeItem? SelectedGameType
    {
        // Matching is case-insensitive because server game types are lower-cased when added, while
        // the stored selection may not be.
        get => GameTypes.FirstOrDefault(gt => gt.GameType.ToLower() == _stateService.SelectedGameType?.ToLower());
    }

    public ReactiveCommand<GameTypeItem, Unit> SelectGameTypeCommand { get; }


    public GameTypeViewModel(IPrimalServerSelectorService serverSelectorService, IStateService stateService, IToastService toastService)
    {
        _serverSelectorService = serverSelectorService;
        _stateService = stateService;
        _toastService = toastService;

        SelectGameTypeCommand = ReactiveCommand.Create<GameTypeItem>(OnGameTypeSelected);

        // Subscribe to state changes
        _stateService.GameTypeChanged += OnGameTypeChanged;
        _stateService.ServerChanged += OnServerChanged;
        // Unsubscribes on dispose; the state service can outlive this view model, and without this
        // it would keep it alive.
        Disposables.Add(System.Reactive.Disposables.Disposable.Create(() =>
        {
            _stateService.GameTypeChanged -= OnGameTypeChanged;
            _stateService.ServerChanged -= OnServerChanged;
        }));

        // Don't load game types here - wait for OnActivated to be called when navigation completes
        // This ensures all servers from ALL channels are loaded before we check for available game types
        Console.WriteLine("GameTypeViewModel: Initialized (lazy load on activation)");
    }

    public void OnActivated()
    {
        Console.WriteLine($"GameTypeViewModel: View activated - initialized: {_isInitialized}");

        // Raised on every activation because the shared collection and selection may have changed
        // while the view was hidden.
        this.RaisePropertyChanged(nameof(GameTypes));
        this.RaisePropertyChanged(nameof(SelectedGameType));

        // Only load if we haven't already loaded them
        if (!_isInitialized)
        {
            // Loading runs once; servers added after the first activation do not add game types
            // (unless it found none: see OnServerChanged).
            LoadAvailableGameTypes();
        }
        else
        {
            Console.WriteLine($"GameTypeViewModel: Already initialized with {GameTypes.Count} game types, selection preserved");
        }
    }

    private void LoadAvailableGameTypes()
    {
        try
        {
            // Update availability based on actual servers
            foreach (string gameType in _stateService.Servers.Select(s => s.GameType.ToLower()).Distinct().ToList())
            {
                GameTypeItem? existingItem = GameTypes.FirstOrDefault(gt => gt.GameType.ToLower() == gameType);
                if (existingItem is not null)
                {
                    existingItem.IsAvailable = true;
                }
                else
                {
                    GameTypes.Add(new GameTypeItem
                    {
                        GameType = gameType,
                        DisplayName = $"{char.ToUpper(gameType[0])}{gameType.Substring(1)}", // Capitalize first letter
                        IsAvailable = true,
                        IconPath = GameTypeItem.GetIconPath(gameType)
                    });
                }
            }

            // Keep existing selection if user already has one, otherwise select first available
            if (string.IsNullOrEmpty(_stateService.SelectedGameType) && GameTypes.Count > 0)
            {
                _stateService.SelectedGameType = GameTypes[0].GameType;
                Console.WriteLine($"GameTypeViewModel: Auto-selected initial GameType: {GameTypes[0].GameType}");
            }
            else if (!string.IsNullOrEmpty(_stateService.SelectedGameType))
            {
                Console.WriteLine($"GameTypeViewModel: GameType already selected: {_stateService.SelectedGameType}");
                
                // Verify the selected GameType still exists in available types, if not fallback to first
                if (!GameTypes.Any(gt => gt.GameType.ToLower() == _stateService.SelectedGameType?.ToLower()) && GameTypes.Count > 0)
                {
                    _stateService.SelectedGameType = GameTypes[0].GameType;
                    Console.WriteLine($"GameTypeViewModel: Selected GameType not available, switched to: {GameTypes[0].GameType}");
                }
            }

            // Run after any auto-selection so the active flags match the final choice; assigning
            // SelectedGameType may already have done this through GameTypeChanged.
            UpdateActiveStates();
            _isInitialized = true;
            Console.WriteLine($"GameTypeViewModel: Initialized {GameTypes.Count} game types");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"GameTypeViewModel: Error loading available game types: {ex.Message}");
        }
    }

    /// <summary>
    /// At start the servers load after the view first activates, so while no game types were found
    /// they are read again once a server is chosen (on the UI thread: GameTypes is bound).
    /// </summary>
    private void OnServerChanged(PrimalServer? server)
    {
        if (server != null && GameTypes.Count == 0)
            Avalonia.Threading.Dispatcher.UIThread.Post(LoadAvailableGameTypes);
    }

    private void OnGameTypeChanged(string gameType)
    {
        UpdateActiveStates();
        this.RaisePropertyChanged(nameof(SelectedGameType));
    }

    private void UpdateActiveStates()
    {
        foreach (GameTypeItem item in GameTypes)
        {
            item.IsActive = item.GameType.ToLower() == _stateService.SelectedGameType?.ToLower();
        }
    }

    private void OnGameTypeSelected(GameTypeItem selectedItem)
    {
        _stateService.SelectedGameType = selectedItem.GameType;
    }
}
