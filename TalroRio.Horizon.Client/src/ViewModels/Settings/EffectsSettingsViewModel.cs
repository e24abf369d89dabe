/*
 * Backs the effects settings screen: it loads effect collections for a client install path from
 * the effects manager service, keeps the full result in an array and rebuilds a search-filtered
 * flat list and category groups from it on each ApplyFilters. Commands that change collections
 * call the service on a background task, then call Refresh to reload rather than editing local
 * state. IsLoading serves as one busy flag for loading and every command, so each entry point
 * returns early while it is set and must clear it before calling Refresh. A name-to-enabled
 * snapshot taken on each client's first load drives HasChangesFromInitial and RestoreAllAsync.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Enums;
using TalroRio.Horizon.Domain.Interfaces;
using ReactiveUI;

namespace TalroRio.Horizon.Client.ViewModels.Settings;

public class EffectsSettingsViewModel : ViewModelBase
{
    private readonly IEffectsManagerService _effectsManagerService;
    private readonly ILoggingService _logger;
    /// <summary>
    /// Unfiltered result of the last load; filtering, status counts and restore all read from this
    /// array, while Collections and CategoryGroups only hold the filtered view.
    /// </summary>
    private EffectCollection[] _allCollections = Array.Empty<EffectCollection>();

    /// <summary>
    /// Remembers each category's expander state across ApplyFilters rebuilds, which replace the
    /// group objects; it is emptied only by Clear.
    /// </summary>
    private readonly Dictionary<EffectCategory, bool> _categoryExpandedStates = new();
    private ObservableCollection<EffectCategoryGroup> _categoryGroups = new();
    private ObservableCollection<EffectCollection> _collections = new();
    private string? _currentClientPath;
    /// <summary>
    /// Enabled flag of each collection keyed by name, taken on the first load for a client path;
    /// null means no snapshot yet, which makes RestoreAllAsync return without changes and keeps
    /// HasChangesFromInitial false.
    /// </summary>
    private Dictionary<string, bool>? _initialCollectionStates;
    private bool _isLoading;
    private string _searchText = "";
    private string _statusText = string.Empty;
    private bool _hasChangesFromInitial;

    public EffectsSettingsViewModel(IEffectsManagerService effectsManagerService, ILoggingService logger)
    {
        _effectsManagerService = effectsManagerService ?? throw new ArgumentNullException(nameof(effectsManagerService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Initialize commands
        ToggleCollectionCommand = ReactiveCommand.CreateFromTask<EffectCollection>(ToggleCollectionAsync);
        // Each handler below checks IsLoading itself, which keeps different commands from running
        // over one another or over a load.
        EnableAllCommand = ReactiveCommand.CreateFromTask(EnableAllAsync);
        DisableAllCommand = ReactiveCommand.CreateFromTask(DisableAllAsync);
        RestoreAllCommand = ReactiveCommand.CreateFromTask(RestoreAllAsync);
        ClearFiltersCommand = ReactiveCommand.Create(ClearFilters);
    }

    public static string Title => "Effects Settings";

    /// <summary>
    ///     Grouped collections by category for expander display
    /// </summary>
    public ObservableCollection<EffectCategoryGroup> CategoryGroups
    {
        get => _categoryGroups;
        set => this.RaiseAndSetIfChanged(ref _categoryGroups, value);
    }

    /// <summary>
    ///     Filtered collections displayed in UI
    /// </summary>
    public ObservableCollection<EffectCollection> Collections
    {
        get => _collections;
        set => this.RaiseAndSetIfChanged(ref _collections, value);
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            // ApplyFilters runs on every set, even when RaiseAndSetIfChanged found the value
            // unchanged.
            this.RaiseAndSetIfChanged(ref _searchText, value);
            ApplyFilters();
        }
    }

    public bool IsLoading
    {
        get => _isLoading;
        set => this.RaiseAndSetIfChanged(ref _isLoading, value);
    }

    public string StatusText
    {
        get => _statusText;
        set => this.RaiseAndSetIfChanged(ref _statusText, value);
    }

    public bool HasChangesFromInitial
    {
        get => _hasChangesFromInitial;
        private set => this.RaiseAndSetIfChanged(ref _hasChangesFromInitial, value);
    }

    public ReactiveCommand<EffectCollection, Unit> ToggleCollectionCommand { get; }
    public ReactiveCommand<Unit, Unit> EnableAllCommand { get; }
    public ReactiveCommand<Unit, Unit> DisableAllCommand { get; }
    public ReactiveCommand<Unit, Unit> RestoreAllCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearFiltersCommand { get; }

    /// <summary>
    /// Public clear method called from View code-behind
    /// </summary>
    public void Clear()
    {
        // _currentClientPath is left as it is, so a later Refresh() without arguments reloads the
        // same client.
        _allCollections = Array.Empty<EffectCollection>();
        _initialCollectionStates = null;
        _categoryExpandedStates.Clear();
        CategoryGroups.Clear();
        Collections.Clear();
        StatusText = "Select a client to view effect collections";
        _logger.LogDebug("EFF-UI", "Cleared all effect collections");
    }

    /// <summary>
    /// Public refresh method called from View code-behind
    /// </summary>
    /// <param name="clientPath">Client install path to refresh (null = use current)</param>
    /// <param name="isInitialLoad">If true, captures current state as initial state for revert operations</param>
    public async void Refresh(string? clientPath = null, bool isInitialLoad = false)
    {
        // Use provided path or fall back to current
        if (clientPath == null)
            clientPath = _currentClientPath;

        // If no client path provided, clear everything
        if (string.IsNullOrEmpty(clientPath))
        {
            Clear();
            return;
        }

        // Detect if this is a client path change
        if (_currentClientPath != clientPath)
        {
            // A new path always counts as an initial load, so the revert snapshot belongs to the
            // newly selected client.
            isInitialLoad = true;
            _initialCollectionStates = null;
        }

        // The path is stored before the busy check, so a call rejected below still redirects a
        // load already running: that load discards its results and starts Refresh again in
        // finally.
        _currentClientPath = clientPath;

        if (IsLoading) return;

        IsLoading = true;
        StatusText = "Loading effect collections from game data...";

        try
        {
            var collections = await _effectsManagerService.GetEffectCollectionsAsync(clientPath);

            // A different client was selected while this load ran, so its results are discarded.
            if (_currentClientPath != clientPath) return;

            // Store all collections for filtering
            _allCollections = collections.ToArray();

            _logger.LogInfo("EFF-UI", $"Loaded {_allCollections.Length} effect collections with {_allCollections.Sum(c => c.EffectCount)} total effects");
            
            // Capture initial state on first load (for revert functionality)
            if (isInitialLoad || _initialCollectionStates == null)
            {
                // ToDictionary throws on duplicate names, which ends in the catch below and is
                // reported as a failed load.
                _initialCollectionStates = _allCollections.ToDictionary(c => c.Name, c => c.IsEnabled);
                _logger.LogDebug("EFF-UI", $"Captured initial state: {_initialCollectionStates.Count(s => s.Value)} of {_initialCollectionStates.Count} collections enabled");
            }

            // Apply current filters to update UI
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => ApplyFilters());
        }
        catch (Exception ex)
        {
            _logger.LogError("EFF-UI", "Failed to load effect collections", ex);
            StatusText = "Failed to load effect collections";
        }
        finally
        {
            IsLoading = false;
            // Reloads when the path changed during this load, since the call for the new path
            // returned at the IsLoading check. Example: load A runs, Refresh(B) sets the path to
            // B, nulls the snapshot and returns; A's results are discarded and this Refresh()
            // loads B, capturing B's snapshot because it is null.
            if (_currentClientPath != clientPath) Refresh();
        }
    }

    private void ApplyFilters()
    {
        // Starts from the full array each time, so clearing the search brings every collection
        // back; the query is lazy and is enumerated twice below over the same array.
        var filtered = _allCollections.AsEnumerable();

        // Apply search filter only
        if (!string.IsNullOrWhiteSpace(SearchText))
            filtered = filtered.Where(c =>
                c.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase));

        // Preserve expand/collapse state before recreating groups
        foreach (var group in CategoryGroups)
            _categoryExpandedStates[group.Category] = group.IsExpanded;

        // Group by category for expander display
        var groupedByCategory = filtered
            .GroupBy(c => c.Category)
            .OrderBy(g => g.Key)
            .Select(g => new EffectCategoryGroup(this)
            {
                Category = g.Key,
                Collections = new ObservableCollection<EffectCollection>(g),
                // Preserve expanded state, default to collapsed if not tracked
                IsExpanded = _categoryExpandedStates.TryGetValue(g.Key, out var expanded) && expanded
            })
            .ToList();

        // Update observable collections
        CategoryGroups.Clear();
        // Groups are ordered by the EffectCategory value, and a category not tracked yet starts
        // collapsed.
        foreach (var group in groupedByCategory) CategoryGroups.Add(group);

        // Also update flat collection
        Collections.Clear();
        foreach (var collection in filtered) Collections.Add(collection);

        // Update status
        var enabledCount = _allCollections.Count(c => c.IsEnabled);
        // These counts use the whole array rather than the filtered set, so the status text does
        // not change while searching.
        var totalEffects = _allCollections.Sum(c => c.EffectCount);
        var categoryCount = _allCollections.Select(c => c.Category).Distinct().Count();

        StatusText = $"{_allCollections.Length} collections in {categoryCount} categories ({totalEffects} effects), {enabledCount} enabled";
        
        // Runs on every rebuild, so each reload or search also refreshes the change flag.
        UpdateHasChangesFromInitial();

        _logger.LogDebug("EFF-UI", $"Displaying {Collections.Count} of {_allCollections.Length} collections in {CategoryGroups.Count} categories");
    }

    /// <summary>
    /// Check if current state differs from initial state
    /// </summary>
    private void UpdateHasChangesFromInitial()
    {
        // Without a snapshot or loaded collections there is nothing to compare; collections
        // missing from the snapshot are not counted as changes either.
        if (_initialCollectionStates == null || _allCollections.Length == 0)
        {
            HasChangesFromInitial = false;
            return;
        }

        // Check if any collection's current state differs from its initial state
        HasChangesFromInitial = _allCollections.Any(c =>
            _initialCollectionStates.TryGetValue(c.Name, out var initialState) &&
            c.IsEnabled != initialState);
    }

    private void ClearFilters()
    {
        // Goes through the SearchText setter, which rebuilds the filtered view.
        SearchText = "";
    }

    private async Task ToggleCollectionAsync(EffectCollection? collection)
    {
        if (collection == null) return;
        // The request is dropped, not queued, while a load or another command is busy.
        if (IsLoading) return;

        try
        {
            IsLoading = true;
            // The item itself is not changed here; its new flag comes back through the reload that
            // Refresh performs.
            var newState = !collection.IsEnabled;
            
            _logger.LogDebug("EFF-UI", $"Toggling collection '{collection.Name}' from {collection.IsEnabled} to {newState} ({collection.EffectCount} effects)");

            // The service call runs on a thread-pool task so the UI thread is not blocked; the !
            // assumes a client path has already been loaded.
            var success = await Task.Run(() => _effectsManagerService.UpdateCollection(collection.Name, newState, _currentClientPath!));

            // Reset loading BEFORE refresh to allow the new UI to load
            IsLoading = false;

            if (success)
            {
                _logger.LogDebug("EFF-UI", $"Successfully toggled collection '{collection.Name}' to {(newState ? "enabled" : "disabled")}");
                
                // Just redraw UI - no state manipulation needed
                Refresh();
            }
            else
            {
                // No reload happens on this branch, so the UI keeps showing the previous state.
                _logger.LogWarning("EFF-UI", $"Failed to toggle collection '{collection.Name}' - service returned false");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("EFF-UI", $"Failed to toggle collection '{collection.Name}'", ex);
            // Clears the busy flag set in the try, since no Refresh follows on this branch.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Sets every non-blocked collection of the category to the given state, calling the service
    /// only where the flag differs. Example: 5 collections, 1 blocked, 2 already at the target
    /// gives 2 service calls, and successCount counts those returning true.
    /// </summary>
    public async Task ToggleCategoryAsync(EffectCategory category, bool enabled)
    {
        if (IsLoading) return;

        try
        {
            IsLoading = true;
            var action = enabled ? "Enabling" : "Disabling";
            StatusText = $"{action} all {category} collections...";

            // Get all non-blocked collections in this category
            var collectionsToToggle = _allCollections
                .Where(c => c.Category == category && !c.IsBlocked)
                .ToList();

            _logger.LogDebug("EFF-UI", $"{action} {collectionsToToggle.Count} collections in category {category}");

            // Toggle all collections in the category
            var successCount = 0;
            await Task.Run(() =>
            {
                foreach (var collection in collectionsToToggle)
                {
                    if (collection.IsEnabled != enabled)
                    {
                        // successCount is written only from this one background task and read
                        // after the await completes.
                        if (_effectsManagerService.UpdateCollection(collection.Name, enabled, _currentClientPath!))
                            successCount++;
                    }
                }
            });

            _logger.LogInfo("EFF-UI", $"{action} {successCount} collections in category {category}");
            // Cleared before Refresh because Refresh returns early while IsLoading is set.
            IsLoading = false;
            Refresh();
        }
        catch (Exception ex)
        {
            _logger.LogError("EFF-UI", $"Failed to toggle category {category}", ex);
            StatusText = $"Failed to toggle {category} collections";
            IsLoading = false;
        }
    }

    private async Task EnableAllAsync()
    {
        if (IsLoading) return;

        try
        {
            IsLoading = true;
            StatusText = "Enabling all collections...";

            // The returned count is only logged; the displayed state comes from the Refresh below.
            var enabledCount = await Task.Run(() => _effectsManagerService.EnableAllCollections(_currentClientPath!));

            _logger.LogInfo("EFF-UI", $"Enabled {enabledCount} collections");
            IsLoading = false;
            Refresh();
        }
        catch (Exception ex)
        {
            _logger.LogError("EFF-UI", "Failed to enable all collections", ex);
            StatusText = "Failed to enable collections";
            IsLoading = false;
        }
    }

    private async Task DisableAllAsync()
    {
        if (IsLoading) return;

        try
        {
            IsLoading = true;
            StatusText = "Disabling all collections...";

            var disabledCount = await Task.Run(() => _effectsManagerService.DisableAllCollections(_currentClientPath!));

            _logger.LogInfo("EFF-UI", $"Disabled {disabledCount} collections");
            IsLoading = false;
            Refresh();
        }
        catch (Exception ex)
        {
            _logger.LogError("EFF-UI", "Failed to disable all collections", ex);
            StatusText = "Failed to disable collections";
            IsLoading = false;
        }
    }

    private async Task RestoreAllAsync()
    {
        if (IsLoading) return;
        // A snapshot exists only after a successful load for the current client.
        if (_initialCollectionStates == null)
        {
            _logger.LogWarning("EFF-UI", "Cannot restore: no initial state captured");
            return;
        }

        try
        {
            IsLoading = true;
            StatusText = "Restoring collections to initial state...";

            var restoredCount = 0;
            var totalChanges = 0;
            await Task.Run(() =>
            {
                // Restore each collection to its initial state
                foreach (var collection in _allCollections)
                {
                    // Only collections present in the snapshot and differing from it are written.
                    // Example: 3 differ and the service returns true for 2, so the log reads
                    // Restored 2 of 3.
                    if (_initialCollectionStates.TryGetValue(collection.Name, out var initialState))
                        if (collection.IsEnabled != initialState)
                        {
                            totalChanges++;
                            if (_effectsManagerService.UpdateCollection(collection.Name, initialState, _currentClientPath!))
                                restoredCount++;
                        }
                }
            });

            _logger.LogInfo("EFF-UI", $"Restored {restoredCount} of {totalChanges} collections to initial state");
            IsLoading = false;
            Refresh();
        }
        catch (Exception ex)
        {
            _logger.LogError("EFF-UI", "Failed to restore collections", ex);
            StatusText = "Failed to restore collections";
            IsLoading = false;
        }
    }
}
