using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using TalroRio.Horizon.Client.Services;
using TalroRio.Horizon.Client.ViewModels.Installation;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;
using ReactiveUI;

namespace TalroRio.Horizon.Client.ViewModels.ManageClients;

/// <summary>
/// ViewModel for the Manage Clients page.
/// Displays installed and imported clients with full management options.
/// </summary>
public class ManageClientsViewModel : ViewModelBase
{
    private readonly IPrimalSoftwareService _softwareService;
    private readonly INavigationService _navigationService;
    private readonly IToastService _toastService;
    private readonly InstallationViewModel _installationViewModel;
    private readonly IStateService _stateService;

    private ClientItemViewModel? _selectedClient;
    private bool _isLoading;
    private bool _isUninstalling;

    /// <summary>
    /// Gets or sets the currently selected client.
    /// </summary>
    public ClientItemViewModel? SelectedClient
    {
        get => _selectedClient;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedClient, value);
            // SelectedClientActionText is computed from SelectedClient, so it has no setter to
            // raise its own change; without this notification the button label would stay stale
            // after a selection change.
            this.RaisePropertyChanged(nameof(SelectedClientActionText));
        }
    }

    /// <summary>
    /// Gets the action button text based on whether the selected client is imported.
    /// </summary>
    public string SelectedClientActionText => 
        SelectedClient?.IsImported == true ? "Unlink" : "Uninstall";

    /// <summary>
    /// Gets or sets whether the view is currently loading.
    /// </summary>
    public bool IsLoading
    {
        get => _isLoading;
        set => this.RaiseAndSetIfChanged(ref _isLoading, value);
    }

    /// <summary>
    /// Gets or sets whether an uninstall operation is in progress.
    /// </summary>
    public bool IsUninstalling
    {
        get => _isUninstalling;
        set => this.RaiseAndSetIfChanged(ref _isUninstalling, value);
    }

    /// <summary>
    /// Gets the collection of client groups organized by game type.
    /// </summary>
    public ObservableCollection<ClientGroupViewModel> ClientGroups { get; } = new();

    /// <summary>
    /// Gets the command to refresh the client list.
    /// </summary>
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    /// <summary>
    /// Gets the command to uninstall the selected client.
    /// </summary>
    public ReactiveCommand<Unit, Unit> UninstallSelectedCommand { get; }

    /// <summary>
    /// Gets the command to close the Manage Clients page.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ManageClientsViewModel"/> class.
    /// </summary>
    public ManageClientsViewModel(
        IPrimalSoftwareService softwareService,
        INavigationService navigationService,
        IToastService toastService,
        InstallationViewModel installationViewModel,
        IStateService stateService)
    {
        _softwareService = softwareService;
        _navigationService = navigationService;
        _toastService = toastService;
        _installationViewModel = installationViewModel;
        _stateService = stateService;

        // Subscribe to state service client collection changes for real-time updates
        _stateService.ClientsCollectionChanged += OnClientsCollectionChanged;

        // Subscribe to installation completed events for immediate UI refresh
        _installationViewModel.InstallationCompleted += OnInstallationCompleted;

        // Register disposable
        Disposables.Add(System.Reactive.Disposables.Disposable.Create(() =>
        {
            // Unhooking both events on dispose matters because the state service and installation
            // view model can outlive this page; left subscribed, they would keep it alive and keep
            // rebuilding a page nobody sees.
            _stateService.ClientsCollectionChanged -= OnClientsCollectionChanged;
            _installationViewModel.InstallationCompleted -= OnInstallationCompleted;
        }));

        RefreshCommand = ReactiveCommand.CreateFromTask(RefreshClientsAsync);
        // The button is enabled only while a client is selected and no uninstall is running, which
        // blocks a second concurrent removal from the same button.
        UninstallSelectedCommand = ReactiveCommand.CreateFromTask(
            UninstallSelectedClientAsync,
            this.WhenAnyValue(x => x.SelectedClient, x => x.IsUninstalling,
                (client, uninstalling) => client != null && !uninstalling));
        CloseCommand = ReactiveCommand.Create(Close);

        // Initial load
        _ = RefreshClientsAsync();
    }

    /// <summary>
    /// Handles state service client collection changes for real-time UI updates.
    /// </summary>
    private void OnClientsCollectionChanged()
    {
        // The collection-changed event may be raised off the UI thread, so the rebuild is posted
        // to the dispatcher before touching ClientGroups.
        Dispatcher.UIThread.Post(() => RebuildClientGroups());
    }

    /// <summary>
    /// Handles installation completed event for immediate UI refresh.
    /// </summary>
    private void OnInstallationCompleted(string gameType, string clientName)
    {
        // Refresh the client list when an installation completes
        _ = RefreshClientsAsync();
    }

    /// <summary>
    /// Refreshes the client list.
    /// </summary>
    private async Task RefreshClientsAsync()
    {
        IsLoading = true;
        try
        {
            // The service call runs off the UI thread; only the state mutation below is marshalled
            // back, because Clients and ClientGroups are bound to the UI.
            var clientGroups = await _softwareService.GetAllClientGroupsAsync();

            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // Store selected path to restore after refresh
                var previousSelectedPath = _stateService.SelectedClient?.ClientPath;
                // Path and game type are captured before Clear wipes the list, since the selected
                // instance may not survive the reload.
                var previousSelectedGameType = _stateService.SelectedClient?.GameType;

                // Update all clients in state service
                _stateService.Clients.Clear();
                foreach (var group in clientGroups)
                {
                    foreach (var client in group.Value)
                    {
                        _stateService.Clients.Add(client);
                    }
                }

                // Restore selection
                if (!string.IsNullOrEmpty(previousSelectedPath))
                {
                    // Selection is matched by path, case-insensitively, because the reloaded
                    // objects are new instances and reference equality would never match.
                    var client = _stateService.Clients.FirstOrDefault(c => 
                        string.Equals(c.ClientPath, previousSelectedPath, StringComparison.OrdinalIgnoreCase));
                    if (client != null)
                    {
                        _stateService.SelectedClient = client;
                    }
                    else if (!string.IsNullOrEmpty(previousSelectedGameType))
                    {
                        // If the old path is gone, the first client of the same game is chosen;
                        // this may be null, which clears the selection. With no previous path, the
                        // selection is left untouched.
                        var sameGameClient = _stateService.Clients.FirstOrDefault(c => 
                            string.Equals(c.GameType, previousSelectedGameType, StringComparison.OrdinalIgnoreCase));
                        _stateService.SelectedClient = sameGameClient;
                    }
                }

                // The rebuild runs inside the dispatcher call so the groups are built from the
                // list just filled.
                RebuildClientGroups();
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine($"ManageClientsViewModel: Error loading clients: {ex.Message}");
            _toastService.ShowToast("Error", "Failed to load clients", ToastType.Error);
        }
        finally
        {
            // IsLoading is reset in finally so a failed load still hides the loading state.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Rebuilds the client groups from the current state.
    /// </summary>
    private void RebuildClientGroups()
    {
        // Groups are rebuilt from scratch rather than diffed, so every ClientItemViewModel is new
        // and any bound item reference, including SelectedClient, no longer points into the list.
        ClientGroups.Clear();

        // Group clients by game type - capitalize the display name
        var grouped = _stateService.Clients
            .GroupBy(c => c.GameType?.ToLower() ?? "unknown")
            .OrderBy(g => g.Key);

        foreach (var group in grouped)
        {
            // Capitalize first letter for display
            var displayName = char.ToUpper(group.Key[0]) + group.Key.Substring(1);
            var groupVm = new ClientGroupViewModel(group.Key, this, displayName);
            foreach (var client in group.OrderBy(c => c.ClientName))
            {
                groupVm.Clients.Add(new ClientItemViewModel(client, this));
            }
            ClientGroups.Add(groupVm);
        }
    }

    /// <summary>
    /// Uninstalls the selected client.
    /// </summary>
    private async Task UninstallSelectedClientAsync()
    {
        if (SelectedClient == null) return;

        // The client and its imported flag are captured before the confirmation await, so a
        // selection change during the dialog does not change which client is acted on.
        var client = SelectedClient.Client;
        var clientName = client.ClientName ?? "Unknown Client";
        var isImported = client.IsImported;
        var actionName = isImported ? "Unlink" : "Uninstall";
        var actionDescription = isImported 
            ? $"This will remove '{clientName}' from the launcher but keep the files on disk."
            : $"This will permanently delete '{clientName}' and all its files.";

        var result = await _toastService.ShowConfirmationToastAsync(
            $"{actionName} Client",
            $"Are you sure you want to {actionName.ToLower()} this client?\n\n{actionDescription}",
            actionName,
            "Cancel");

        // A null result or a cancel both abort.
        if (result?.Confirmed != true) return;

        try
        {
            IsUninstalling = true;

            bool success;
            if (isImported)
            {
                // Unlink only the selected client
                success = await _softwareService.UnlinkClientAsync(client);
                if (success)
                {
                    _toastService.ShowToast("Unlinked", $"{clientName} has been unlinked", ToastType.Success);
                }
            }
            else
            {
                // Uninstall the client
                _toastService.StartUninstallProgress(clientName);
                
                try
                {
                    // For uninstall, the progress toast itself reports failure, so no extra error
                    // toast is shown below; the throw reaches the outer catch for logging only.
                    success = await _softwareService.UninstallClientAsync(client);
                    if (success)
                    {
                        _toastService.CompleteUninstallProgress(clientName);
                    }
                    else
                    {
                        _toastService.FailUninstallProgress(clientName, "Uninstall failed");
                    }
                }
                catch (Exception ex)
                {
                    _toastService.FailUninstallProgress(clientName, ex.Message);
                    throw;
                }
            }

            if (success)
            {
                // Remove from state service
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // Remove relies on the same PrimalClient instance still being in Clients; if a
                    // refresh replaced it meanwhile, nothing is removed, though the rebuild still
                    // runs.
                    _stateService.Clients.Remove(client);
                    
                    RebuildClientGroups();
                });
                
                // Cleared unconditionally because the rebuild discarded the old item view model.
                SelectedClient = null;
            }
            else if (isImported)
            {
                _toastService.ShowToast("Error", $"Failed to unlink {clientName}", ToastType.Error);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"ManageClientsViewModel: Error {actionName.ToLower()}ing client: {ex.Message}");
            // Only unlink failures get a toast here; uninstall failures were already reported by
            // FailUninstallProgress.
            if (isImported)
            {
                _toastService.ShowToast("Error", $"Failed to {actionName.ToLower()}: {ex.Message}", ToastType.Error);
            }
        }
        finally
        {
            IsUninstalling = false;
        }
    }

    /// <summary>
    /// Closes the Manage Clients page.
    /// </summary>
    private void Close()
    {
        _navigationService.NavigateBack();
    }

    /// <summary>
    /// Adds a new client to the specified group.
    /// </summary>
    public async Task AddClientToGroupAsync(ClientGroupViewModel group)
    {
        try
        {
            var result = await _toastService.ShowClientCreationToastAsync();
            
            // A null result means the dialog was cancelled; whitespace names are ignored silently.
            if (result != null && !string.IsNullOrWhiteSpace(result.ClientName))
            {
                // Store current server to restore after installation
                var previousServer = _stateService.SelectedServer;
                
                // Create a minimal server for installation context (using game type only)
                _stateService.SelectedServer = new PrimalServer(
                    "Installation", "installation", group.GameType, false, 0, [], "", 0);
                
                try
                {
                    // Start installation with permanent progress toast
                    await _installationViewModel.InstallClientAsync(result.ClientName);
                    
                    // Refresh the client list
                    await RefreshClientsAsync();
                }
                finally
                {
                    // Restore previous server selection
                    _stateService.SelectedServer = previousServer;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"ManageClientsViewModel: Error adding client: {ex.Message}");
            _toastService.ShowToast("Error", $"Failed to add client: {ex.Message}", ToastType.Error);
        }
    }

    /// <summary>
    /// Removes a client (uninstall or unlink).
    /// </summary>
    public async Task RemoveClientAsync(ClientItemViewModel clientItem)
    {
        var clientName = clientItem.ClientName ?? "Unknown Client";
        var isImported = clientItem.IsImported;
        var actionName = isImported ? "Unlink" : "Uninstall";
        
        try
        {
            var actionDescription = isImported 
                ? $"This will remove '{clientName}' from the launcher but keep the files on disk."
                : $"This will permanently delete '{clientName}' and all its files.";

            var result = await _toastService.ShowConfirmationToastAsync(
                $"{actionName} Client",
                $"Are you sure you want to {actionName.ToLower()} this client?\n\n{actionDescription}",
                actionName,
                "Cancel");

            if (result?.Confirmed != true) return;

            bool success;
            if (isImported)
            {
                // Unlink only this specific client
                success = await _softwareService.UnlinkClientAsync(clientItem.Client);
                if (success)
                {
                    _toastService.ShowToast("Unlinked", $"'{clientName}' has been unlinked", ToastType.Success);
                }
            }
            else
            {
                // Uninstall only this specific client
                _toastService.StartUninstallProgress(clientName);
                
                try
                {
                    success = await _softwareService.UninstallClientAsync(clientItem.Client);
                    if (success)
                    {
                        _toastService.CompleteUninstallProgress(clientName);
                    }
                    else
                    {
                        _toastService.FailUninstallProgress(clientName, "Uninstall failed");
                    }
                }
                catch (Exception ex)
                {
                    _toastService.FailUninstallProgress(clientName, ex.Message);
                    throw;
                }
            }

            if (success)
            {
                // Remove from state service
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    _stateService.Clients.Remove(clientItem.Client);
                    RebuildClientGroups();
                });
                
                // The selection is cleared only when it is this very item, compared by reference.
                if (ReferenceEquals(SelectedClient, clientItem))
                {
                    SelectedClient = null;
                }
            }
            else if (isImported)
            {
                _toastService.ShowToast("Error", $"Failed to unlink '{clientName}'", ToastType.Error);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"ManageClientsViewModel: Error {actionName.ToLower()}ing client: {ex.Message}");
            // Unlike the selected-client path, this shows an error toast for uninstall exceptions
            // too, on top of the failed progress toast.
            _toastService.ShowToast("Error", $"Failed to {actionName.ToLower()} client: {ex.Message}", ToastType.Error);
        }
    }
}
