/*
 * Keeps a list of favorite-item view models in step with the shared favorites collection held by
 * the state service, and lets the user apply, remove or toggle favorites. Any change to that
 * collection rebuilds the whole list, and any change to the selected server, client or account
 * re-marks which item matches the current selection. Each rebuilt item's Selected and
 * RemoveRequested events are wired to handlers here. Selecting an item applies its server, reloads
 * clients for that server's game type when needed, then selects the client and the account. Errors
 * in user actions are reported as toasts, while loading errors are swallowed.
 */
using Avalonia.Threading;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace TalroRio.Horizon.Client.ViewModels.Client.Favorites
{
    /// <summary>
    /// View model for the client favorites dropdown that handles loading and managing favorite selections.
    /// </summary>
    public class ClientFavoritesViewModel : ViewModelBase
    {
        private readonly IFavoritesService _favoritesService;
        private readonly IStateService _stateService;
        private readonly IPrimalSoftwareService _softwareService;
        private readonly IAccountService _accountService;
        private readonly IToastService _toastService;
        /// <summary>
        /// Replaced as a whole by LoadFavoritesAsync rather than edited in place, so bindings are
        /// notified through the property setter instead of through per-item collection events.
        /// </summary>
        private ObservableCollection<FavoriteItemViewModel> _favoriteItems = new();

        public ObservableCollection<FavoriteItemViewModel> FavoriteItems
        {
            get => _favoriteItems;
            set => this.RaiseAndSetIfChanged(ref _favoriteItems, value);
        }

        /// <summary>
        /// Computed without its own notification, so LoadFavoritesAsync raises its change by hand
        /// right after swapping the collection, which is the only place the count changes.
        /// </summary>
        public bool HasFavorites => FavoriteItems.Count > 0;

        public ClientFavoritesViewModel(
            IFavoritesService favoritesService,
            IStateService stateService,
            IPrimalServerSelectorService serverService,
            IPrimalSoftwareService softwareService,
            IAccountService accountService,
            IToastService toastService)
        {
            _favoritesService = favoritesService;
            _stateService = stateService;
            _softwareService = softwareService;
            _accountService = accountService;
            _toastService = toastService;

            // Listen for changes to the favorites collection
            _stateService.Favorites.CollectionChanged += OnFavoritesCollectionChanged;

            // Listen for changes in the current selection to update highlighting
            _stateService.ServerChanged += _ => UpdateFavoriteSelectionHighlight();
            _stateService.ClientChanged += _ => UpdateFavoriteSelectionHighlight();
            _stateService.AccountChanged += _ => UpdateFavoriteSelectionHighlight();

            // Load existing favorites
            LoadFavoritesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Every kind of change (add, remove, reset) triggers a full rebuild. The task is not
        /// awaited, so the handler returns at once, and any failure is absorbed inside
        /// LoadFavoritesAsync.
        /// </summary>
        private void OnFavoritesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reload favorites when the collection changes
            LoadFavoritesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// An item is highlighted only when all three parts match. Server names and client keys are
        /// compared case-insensitively, and each needs a current selection. For accounts, null is
        /// treated as an empty string, so a favorite without an account matches only when no
        /// account is selected. Example: favorite "Alpha"/"k1"/no account against current
        /// "ALPHA"/"K1"/null gives true, true, true, so the item is selected. With account "bob"
        /// selected, "" vs "bob" fails and the item is not selected.
        /// </summary>
        private void UpdateFavoriteSelectionHighlight()
        {
            // Access to current selection values through _stateService
            var currentServer = _stateService.SelectedServer;
            var currentClient = _stateService.SelectedClient;
            var currentAccount = _stateService.SelectedAccount;

            foreach (var favoriteItem in FavoriteItems)
            {
                bool isMatchingServer = currentServer != null &&
                    string.Equals(favoriteItem.ServerName, currentServer.ServerName, StringComparison.OrdinalIgnoreCase);

                bool isMatchingClient = currentClient != null &&
                    string.Equals(favoriteItem.Favorite.ClientKey, currentClient.ClientKey, StringComparison.OrdinalIgnoreCase);

                // Enhanced account matching - compare by username
                bool isMatchingAccount =
                    string.Equals(favoriteItem.AccountUsername ?? "", currentAccount?.Username ?? "", StringComparison.OrdinalIgnoreCase);

                favoriteItem.IsSelected = isMatchingServer && isMatchingClient && isMatchingAccount;
            }
        }

        /// <summary>
        /// Loads favorites from the service and updates the observable collection.
        /// </summary>
        public async Task LoadFavoritesAsync()
        {
            try
            {
                var favorites = _stateService.Favorites;

                // Create FavoriteItemViewModels for each favorite
                var favoriteItems = new ObservableCollection<FavoriteItemViewModel>();
                foreach (var favorite in favorites)
                {
                    // Update the favorite's IconColor to match the actual server if needed
                    if (string.IsNullOrEmpty(favorite.IconColor))
                    {
                        var actualServer = _stateService.Servers.FirstOrDefault(s =>
                            string.Equals(s.ServerName, favorite.ServerName, StringComparison.OrdinalIgnoreCase));

                        if (actualServer?.IconColor != null)
                        {
                            favorite.IconColor = actualServer.IconColor;
                        }
                    }

                    // Every rebuild creates new item objects and subscribes these handlers to
                    // them. The previous items are simply dropped with the old collection.
                    var favoriteItem = new FavoriteItemViewModel(favorite);
                    favoriteItem.Selected += OnFavoriteSelected;
                    favoriteItem.RemoveRequested += OnFavoriteRemoveRequested;
                    favoriteItems.Add(favoriteItem);
                }

                // Update the collection on the UI thread
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // Runs on the UI thread so bound controls see the swap there. HasFavorites
                    // must be raised after the assignment because it reads the new count. The
                    // highlight pass must follow as well, since it iterates the new FavoriteItems.
                    FavoriteItems = favoriteItems;
                    this.RaisePropertyChanged(nameof(HasFavorites));
                    UpdateFavoriteSelectionHighlight();
                });
            }
            catch (Exception)
            {
                // Handle error silently
            }
        }

        /// <summary>
        /// Handles when a favorite is selected - applies the server, client, and account selections.
        /// </summary>
        private async void OnFavoriteSelected(FavoriteItemViewModel favorite)
        {
            // An async void event handler, so this catch is the only place failures from the
            // awaited service calls surface, as an error toast. The chosen item is marked right
            // away. The selection changes below raise state events that re-run the highlight pass,
            // which recomputes the marking from the actual selection.
            try
            {
                // Update selection state for UI highlighting
                foreach (var item in FavoriteItems)
                {
                    item.IsSelected = false;
                }
                favorite.IsSelected = true;

                // Apply the server selection
                var server = _stateService.Servers.FirstOrDefault(s =>
                    string.Equals(s.ServerName, favorite.ServerName, StringComparison.OrdinalIgnoreCase));

                if (server != null)
                {
                    _stateService.SelectedServer = server;

                    // Load clients for the server's game type if needed
                    var clients = _stateService.Clients;
                    // Clients are reloaded only when the list is empty or holds no client of this
                    // server's game type. If at least one client of that type exists, the current
                    // list is kept as is. Replacement happens on the UI thread by clearing the
                    // list and then adding each loaded client.
                    if (clients.Count == 0 || !clients.Any(c => c.GameType == server.GameType))
                    {
                        var loadedClients = await _softwareService.GetClientsByGameTypeAsync(server.GameType);
                        // Update clients on UI thread
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            _stateService.Clients.Clear();
                            foreach (var client in loadedClients)
                            {
                                _stateService.Clients.Add(client);
                            }
                        });
                    }

                    // Find and select the client
                    var client = _stateService.Clients.FirstOrDefault(c =>
                        string.Equals(c.ClientKey, favorite.Favorite.ClientKey, StringComparison.OrdinalIgnoreCase));

                    // A missing client only produces a warning toast. The account step below still
                    // runs for the selected server.
                    if (client != null)
                    {
                        _stateService.SelectedClient = client;
                    }
                    else
                    {
                        // Show toast that client wasn't found
                        _toastService.ShowToast(
                            "Client Not Found",
                            $"The client '{favorite.ClientName}' is no longer available.",
                            ToastType.Warning);
                    }

                    // Apply account selection if specified
                    if (!string.IsNullOrEmpty(favorite.AccountUsername))
                    {
                        // Small delay to ensure client selection has completed and accounts are loaded
                        await Task.Delay(100);

                        // Accounts are fetched fresh for the server's name, or an empty string
                        // when that name is null, and matched by username case-insensitively. If
                        // no account matches, the current account selection is left unchanged.
                        var accounts = await _accountService.GetAccountsForServerAsync(server.ServerName ?? String.Empty);
                        var account = accounts.FirstOrDefault(a =>
                            string.Equals(a.Username, favorite.AccountUsername, StringComparison.OrdinalIgnoreCase));

                        if (account != null)
                        {
                            _stateService.SelectedAccount = account;
                        }
                    }
                    else
                    {
                        // If no account specified, clear current account selection
                        _stateService.SelectedAccount = null;
                    }
                }
                else
                {
                    // Show toast that server wasn't found
                    _toastService.ShowToast(
                        "Server Not Found",
                        $"The server '{favorite.ServerName}' is no longer available.",
                        ToastType.Warning);
                }
            }
            catch (Exception)
            {
                // Show error toast
                _toastService.ShowToast(
                    "Selection Error",
                    "Failed to apply favorite selection.",
                    ToastType.Error);
            }
        }

        /// <summary>
        /// Handles when a favorite removal is requested.
        /// </summary>
        private async void OnFavoriteRemoveRequested(FavoriteItemViewModel favorite)
        {
            // A false result shows no toast. The list is not edited here; it changes only when the
            // shared Favorites collection raises CollectionChanged and triggers a rebuild.
            try
            {
                var success = await _favoritesService.RemoveFavoriteAsync(favorite.Id);
                if (success)
                {
                    _toastService.ShowToast(
                        "Favorite Removed",
                        $"Removed '{favorite.DisplayName}' from favorites.",
                        ToastType.Info);
                }
            }
            catch (Exception)
            {
                _toastService.ShowToast(
                    "Remove Error",
                    "Failed to remove favorite.",
                    ToastType.Error);
            }
        }

        /// <summary>
        /// Adds the current server, client, and account selection as a favorite.
        /// If the current selection already matches an favorite, it removes it instead.
        /// </summary>
        public async Task AddCurrentSelectionAsFavoriteAsync()
        {
            var server = _stateService.SelectedServer;
            var client = _stateService.SelectedClient;
            var account = _stateService.SelectedAccount;

            // Server and client are required, while the account is optional. A null account means
            // the favorite is stored and matched without a username.
            if (server == null || client == null)
            {
                _toastService.ShowToast(
                    "Cannot Add Favorite",
                    "Please select a server and client first.",
                    ToastType.Warning);
                return;
            }

            // Check if this combination already exists as an favorite
            var existsAsFavorite = await _favoritesService.ExistsAsync(
                server.ServerName ?? string.Empty,
                client.ClientKey ?? string.Empty,
                account?.Username);

            // Existence is decided by the service, but the item to remove is looked up in the
            // local FavoriteItems using all three fields case-insensitively. Here two null
            // usernames count as equal. If the service reports a match but no local item matches,
            // nothing is removed and no toast is shown.
            if (existsAsFavorite)
            {
                // Find and remove the matching favorite
                var matchingFavorite = FavoriteItems.FirstOrDefault(f =>
                    string.Equals(f.Favorite.ServerName, server.ServerName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(f.Favorite.ClientKey, client.ClientKey, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(f.Favorite.AccountUsername, account?.Username, StringComparison.OrdinalIgnoreCase));

                if (matchingFavorite != null)
                {
                    try
                    {
                        var success = await _favoritesService.RemoveFavoriteAsync(matchingFavorite.Id);
                        if (success)
                        {
                            _toastService.ShowToast(
                                "Favorite Removed",
                                $"Removed '{matchingFavorite.DisplayName}' from favorites.",
                                ToastType.Info);
                        }
                    }
                    catch (Exception)
                    {
                        _toastService.ShowToast(
                            "Remove Error",
                            "Failed to remove favorite.",
                            ToastType.Error);
                    }
                }
            }
            else
            {
                // Add as new favorite
                try
                {
                    // Only the add and remove calls are wrapped in try/catch. An exception from
                    // the ExistsAsync call above propagates to the caller of this method.
                    await _favoritesService.AddFavoriteAsync(server, client, account, null);

                    _toastService.ShowToast(
                        "Favorite Added",
                        $"Added '{client.ClientName}' to favorites.",
                        ToastType.Success);
                }
                catch (Exception)
                {
                    _toastService.ShowToast(
                        "Add Error",
                        "Failed to add favorite.",
                        ToastType.Error);
                }
            }
        }
    }
}
