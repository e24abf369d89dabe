#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Client.Services;
using TalroRio.Horizon.Client.ViewModels.Installation;
using TalroRio.Horizon.Client.ViewModels.Login;
using TalroRio.Horizon.Client.ViewModels.Settings;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using TalroRio.Horizon.Domain.ServerModels;
using ReactiveUI;

#endregion

namespace TalroRio.Horizon.Client.ViewModels.Client
{
  /// <summary>
  /// ViewModel for client management operations (creation, updating, uninstallation)
  /// </summary>
  public class ClientViewModel : ViewModelBase
  {
    #region Services

    private readonly IPrimalSoftwareService _softwareService;
    private readonly IToastService _toastService;
    private readonly IStateService _stateService;
    private readonly INavigationService _navigationService;
    private readonly IServiceProvider _serviceProvider;
    private readonly InstallationViewModel _installationViewModel;
    private readonly IThemeService _themeService;

    #endregion

    #region Events

    /// <summary>
    /// Event raised when user wants to create a new client with a specific name
    /// </summary>
    public event Action<string>? ClientCreationRequested;

    /// <summary>Event raised when the view should close any open flyouts.</summary>
    public event Action? RequestCloseFlyout;

    #endregion

    #region Properties - Client State

    private bool _needsUpdate;
    private int _selectedLatestPatch;

    /// <summary>Gets the clients filtered by the currently selected game mode.</summary>
    public IEnumerable<PrimalClient> FilteredClients
    {
      get
      {
        // The mode is lowered here, but the Where comparison also ignores case, so entries stored
        // in any casing still match. A null or empty mode yields an empty list, which makes
        // NeedsInstall true.
        var gameType = _stateService.SelectedGameType?.ToLower();
        if (string.IsNullOrEmpty(gameType)) return Enumerable.Empty<PrimalClient>();
        return _stateService.Clients.Where(c =>
          string.Equals(c.GameType, gameType, StringComparison.OrdinalIgnoreCase));
      }
    }

    /// <summary>Gets or sets the currently selected client.</summary>
    public PrimalClient? SelectedClient
    {
      get => _stateService.SelectedClient;
      set
      {
        // A null assignment, which can come from a list binding while its items are replaced, only
        // re-raises the notification so the view snaps back to the stored selection. It never
        // clears it. Clearing happens only through the state service, as in OnServerChanged.
        if (value == null)
        {
          RaisePropertyChanged();
          return;
        }

        _stateService.SelectedClient = value;
        RaisePropertyChanged();
        RaisePropertyChanged(nameof(IsSelectedClientBeta));
      }
    }

    /// <summary>Gets whether the current game type has no installed client yet.</summary>
    public bool NeedsInstall => !FilteredClients.Any();

    /// <summary>Gets whether the selected client needs an update.</summary>
    public bool NeedsUpdate
    {
      get => _needsUpdate;
      set
      {
        this.RaiseAndSetIfChanged(ref _needsUpdate, value);
        RaisePropertyChanged(nameof(ShowQuickLogin));
      }
    }

    private System.Collections.Generic.HashSet<string> _updatingClientPaths = new();

    private bool _isPrimalTheme;

    /// <summary>Gets or sets whether the active theme is PrimalDark.</summary>
    public bool IsPrimalTheme
    {
      get => _isPrimalTheme;
      set
      {
        this.RaiseAndSetIfChanged(ref _isPrimalTheme, value);
        RaisePropertyChanged(nameof(ShowStandardInstallButton));
        RaisePropertyChanged(nameof(ShowPrimalInstallButton));
      }
    }

    /// <summary>True when no client is installed AND we are not on the PrimalDark theme.</summary>
    public bool ShowStandardInstallButton => NeedsInstall && !IsPrimalTheme;

    /// <summary>True when no client is installed AND the PrimalDark theme is active.</summary>
    public bool ShowPrimalInstallButton => NeedsInstall && IsPrimalTheme;

    /// <summary>Gets whether the selected client path is currently mutating.</summary>
    public bool IsSelectedClientUpdating
    {
      get => _isSelectedClientUpdating;
      private set => this.RaiseAndSetIfChanged(ref _isSelectedClientUpdating, value);
    }

    private bool _isSelectedClientUpdating;

    /// <summary>Gets whether the client selection dropdown should be enabled based on server selection.</summary>
    public bool IsClientSelectionEnabled => _stateService.SelectedServer != null;

    /// <summary>Gets the action label shown for the selected client card.</summary>
    public string SelectedClientActionText => SelectedClient?.IsImported == true ? "Unlink" : "Uninstall";

    /// <summary>Gets the destructive remove action label for settings.</summary>
    public string RemoveClientButtonText => SelectedClient?.IsImported == true ? "Unlink Client" : "Remove Client";

    /// <summary>
    /// Gets whether the selected client is a Primal Amethyst client (vs. Classic Primal).
    /// </summary>
    public bool IsSelectedClientBeta =>
      string.Equals(SelectedClient?.GameType, "beta", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether the quick login should be visible (when client is installed and doesn't need update)
    /// </summary>
    public bool ShowQuickLogin => !NeedsInstall && !NeedsUpdate && SelectedClient != null;

    #endregion

    #region Commands

    /// <summary>
    /// Command to update the selected client
    /// </summary>
    public ReactiveCommand<Unit, Unit> UpdateClientCommand { get; }

    /// <summary>
    /// Command to uninstall the selected client
    /// </summary>
    public ReactiveCommand<PrimalClient, Unit> UninstallClientCommand { get; }

    /// <summary>
    /// Command to trigger client creation with input validation
    /// </summary>
    public ReactiveCommand<Unit, Unit> CreateNewClientCommand { get; }


    /// <summary>
    /// Command to import an existing Primal Conquer client folder
    /// </summary>
    public ReactiveCommand<Unit, Unit> ImportExistingClientCommand { get; }

    /// <summary>
    /// Command to open server settings for the selected client
    /// </summary>
    public ReactiveCommand<PrimalClient, Unit> OpenSelectedClientConfigurationCommand { get; }

    /// <summary>Command to run a client update check against the latest server patch.</summary>
    public ReactiveCommand<Unit, Unit> ClientCheckUpdatesCommand { get; }

    /// <summary>Command to remove the provided client from the launcher and disk.</summary>
    public ReactiveCommand<PrimalClient, Unit> RemoveSelectedClientCommand { get; }

    /// <summary>Command to clear log and debug directories for the supplied client.</summary>
    public ReactiveCommand<PrimalClient, Unit> ClearClientLogsCommand { get; }

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of ClientViewModel
    /// </summary>
    public ClientViewModel(
      IPrimalSoftwareService softwareService,
      IToastService toastService,
      IStateService stateService,
      INavigationService navigationService,
      IServiceProvider serviceProvider,
      InstallationViewModel installationViewModel,
      LoginViewModel loginViewModel,
      IThemeService themeService)
    {
      _softwareService = softwareService ?? throw new ArgumentNullException(nameof(softwareService));
      _toastService = toastService ?? throw new ArgumentNullException(nameof(toastService));
      _stateService = stateService ?? throw new ArgumentNullException(nameof(stateService));
      _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
      _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
      _installationViewModel = installationViewModel ?? throw new ArgumentNullException(nameof(installationViewModel));
      _themeService = themeService ?? throw new ArgumentNullException(nameof(themeService));

      // Initialize theme flag and subscribe to future theme changes
      IsPrimalTheme = _themeService.CurrentTheme == AppTheme.PrimalOG;
      // This handler is never removed in the dispose block, so the theme service keeps a reference
      // to this instance for its whole lifetime.
      _themeService.ThemeChanged += theme => IsPrimalTheme = theme == AppTheme.PrimalOG;

      // Subscribe to state changes from other ViewModels
      _stateService.ClientChanged += OnClientChanged;
      _stateService.ClientsCollectionChanged += OnClientsCollectionChanged;
      _stateService.GameTypeChanged += OnGameTypeChanged;
      _stateService.ServerChanged += OnServerChanged;

      // Subscribe to software service events
      _softwareService.PatchingCompleted += OnPatchingCompleted;

      // Cleanup subscriptions when disposed
      Disposables.Add(Disposable.Create(() =>
      {
        _stateService.ClientChanged -= OnClientChanged;
        _stateService.ClientsCollectionChanged -= OnClientsCollectionChanged;
        _stateService.GameTypeChanged -= OnGameTypeChanged;
        _stateService.ServerChanged -= OnServerChanged;
        _softwareService.PatchingCompleted -= OnPatchingCompleted;
      }));

      // Create commands
      UpdateClientCommand = ReactiveCommand.CreateFromTask(UpdateClientAsync,
        this.WhenAnyValue(x => x.SelectedClient, x => x.NeedsUpdate,
          (client, needsUpdate) => client != null && needsUpdate));

      UninstallClientCommand = ReactiveCommand.CreateFromTask<PrimalClient>(UninstallClientAsync);

      CreateNewClientCommand = ReactiveCommand.CreateFromTask(HandleCreateNewClientAsync);

      ImportExistingClientCommand = ReactiveCommand.CreateFromTask(AddExistingClientAsync);

      OpenSelectedClientConfigurationCommand = ReactiveCommand.Create<PrimalClient>(OpenClientConfiguration);

      ClientCheckUpdatesCommand = ReactiveCommand.CreateFromTask(CheckForUpdates,
        this.WhenAnyValue(x => x.SelectedClient, (PrimalClient? client) => client != null));

      // This wraps the same uninstall flow, but unlike UninstallClientCommand it is enabled only
      // while a client is selected.
      RemoveSelectedClientCommand = ReactiveCommand.CreateFromTask<PrimalClient>(
        async client => { await UninstallClientAsync(client); },
        this.WhenAnyValue(x => x.SelectedClient, (PrimalClient? client) => client != null));

      ClearClientLogsCommand = ReactiveCommand.CreateFromTask<PrimalClient>(
        ClearClientLogsAsync,
        this.WhenAnyValue(x => x.SelectedClient, (PrimalClient? client) => client != null));

      // Load initial data
      _ = LoadClientsAsync();
    }

    /// <summary>
    /// Called when the view becomes visible - restore proper selection
    /// </summary>
    public void OnActivated()
    {
      System.Console.WriteLine($"ClientViewModel: View activated - selection: {_stateService.SelectedClient?.ClientName ?? "None"}");
      // Refresh clients when view becomes visible
      _ = LoadClientsAsync();
    }

    /// <summary>
    /// Directly reloads the client list from software service and optionally selects a client by name.
    /// Use this instead of waiting for notification cascades.
    /// </summary>
    public async Task ReloadClientsAsync(string? selectClientName = null)
    {
      await LoadClientsAsync();

      if (!string.IsNullOrEmpty(selectClientName))
      {
        // The lookup runs after the reload, against the refreshed list. If no client has that name
        // the selection chosen by the reload is kept.
        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
          var match = FilteredClients.FirstOrDefault(c =>
            string.Equals(c.ClientName, selectClientName, StringComparison.OrdinalIgnoreCase));
          if (match != null)
          {
            _stateService.SelectedClient = match;
            RaisePropertyChanged(nameof(SelectedClient));
          }
        });
      }
    }

    #endregion

    #region Client Loading

    /// <summary>
    /// Loads all clients and relevant server data
    /// </summary>
    private async Task LoadClientsAsync()
    {
      var gameType = _stateService.SelectedGameType;
      if (string.IsNullOrEmpty(gameType)) return;

      try
      {
        var clients = await _softwareService.GetClientsByGameTypeAsync(gameType.ToLower());
        
        // The collection is bound to the UI, so the remove and add steps and the selection fix-up
        // all run together on the UI thread.
        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
          var previousSelectedPath = _stateService.SelectedClient?.ClientPath;

          // Only clients of this game type are replaced, so entries of other modes in the shared
          // collection survive the reload. The comparison ignores case because the service is
          // queried with the lowered name.
          var toRemove = _stateService.Clients
            .Where(c => string.Equals(c.GameType, gameType, StringComparison.OrdinalIgnoreCase)).ToList();
          foreach (var c in toRemove)
            _stateService.Clients.Remove(c);

          foreach (var client in clients)
            _stateService.Clients.Add(client);

          RefreshUI();

          // Maintain selection if possible
          var filtered = FilteredClients.ToList();
          if (!string.IsNullOrEmpty(previousSelectedPath))
          {
            var matchingClient = filtered.FirstOrDefault(c =>
              string.Equals(c.ClientPath, previousSelectedPath, StringComparison.OrdinalIgnoreCase));

            // When the previously selected path no longer exists, for example after an uninstall,
            // the first remaining client is selected, or none when the list is empty.
            _stateService.SelectedClient = matchingClient ?? filtered.FirstOrDefault();
          }
          else if (filtered.Any())
          {
            _stateService.SelectedClient = filtered.First();
          }
        });
      }
      catch (Exception ex)
      {
        System.Console.WriteLine($"ClientViewModel: Error loading clients: {ex.Message}");
      }
    }

    /// <summary>
    /// Updates UI properties
    /// </summary>
    private void RefreshUI()
    {
      RaisePropertyChanged(nameof(FilteredClients));
      RaisePropertyChanged(nameof(NeedsInstall));
      RaisePropertyChanged(nameof(ShowStandardInstallButton));
      RaisePropertyChanged(nameof(ShowPrimalInstallButton));
      RaisePropertyChanged(nameof(SelectedClient));
      RaisePropertyChanged(nameof(ShowQuickLogin));
      RaisePropertyChanged(nameof(SelectedClientActionText));
      RaisePropertyChanged(nameof(RemoveClientButtonText));
    }

    #endregion

    #region State Event Handlers

    private void OnClientChanged(PrimalClient? client)
    {
      // The flag is reset at once so the update button and quick login do not reflect the previous
      // client while the background check for the new one is running.
      NeedsUpdate = false;

      RaisePropertyChanged(nameof(SelectedClient));
      RaisePropertyChanged(nameof(ShowQuickLogin));
      RaisePropertyChanged(nameof(SelectedClientActionText));
      RaisePropertyChanged(nameof(RemoveClientButtonText));
      UpdateIsSelectedClientUpdating();

      // Check for updates
      _ = Task.Run(CheckForUpdates);
    }

    private void OnClientsCollectionChanged()
    {
      // Update UI but preserve the current selection
      Dispatcher.UIThread.Post(() => RefreshUI());
    }

    private void OnGameTypeChanged(string gameType)
    {
      if (string.IsNullOrEmpty(gameType)) return;

      // Reload clients for new game type
      _ = LoadClientsAsync();
    }

    private void OnPatchingCompleted(string gameType)
    {
      _ = Task.Run(CheckForUpdates);
    }

    private void OnServerChanged(PrimalServer? server)
    {
      Console.WriteLine($"ClientViewModel: Server changed to: {server?.ServerName ?? "None"}");
      RaisePropertyChanged(nameof(IsClientSelectionEnabled));

      // Without a server the selection is cleared, because client selection is disabled until a
      // server is chosen.
      if (server == null)
      {
        _stateService.SelectedClient = null;
        RefreshUI();
      }
      else
      {
        _ = LoadClientsAsync();
      }
    }

    private void OpenClientConfiguration(PrimalClient? client)
    {
      if (client == null) return;
      
      RequestCloseFlyout?.Invoke();

      var settingsVm = _serviceProvider.GetRequiredService<SettingsViewModel>();
      settingsVm.SetLockedClient(client);

      _navigationService.NavigateTo(settingsVm);
    }

    #endregion

    #region Command Handlers

    /// <summary>
    /// Handles the new client creation process with validation
    /// </summary>
    private async Task HandleCreateNewClientAsync()
    {
      if (_stateService.SelectedServer == null)
      {
        System.Console.WriteLine("ClientViewModel: Cannot create client - No server selected");
        return;
      }

      try
      {
        // Without a selected game mode the handler falls back to "classic".
        var gameType = _stateService.SelectedGameType?.ToLower() ?? "classic";

        var result = await _toastService.ShowClientCreationToastAsync(gameType: gameType);

        if (result == null || string.IsNullOrWhiteSpace(result.ClientName)) return;

        // An import needs both the flag and a non-blank path. Otherwise the result falls through
        // to a normal install.
        if (result.IsImport && !string.IsNullOrWhiteSpace(result.ImportPath))
        {
          await _softwareService.ImportExistingClientAsync(result.ImportPath, result.ClientName, gameType);
          await LoadClientsAsync();
          return;
        }

        // Handle install request
        if (ClientCreationRequested != null)
          ClientCreationRequested(result.ClientName);
        else
        {
          await _installationViewModel.InstallClientAsync(result.ClientName);
          await LoadClientsAsync();
        }
      }
      catch (Exception ex)
      {
        System.Console.WriteLine($"ClientViewModel: Error in HandleCreateNewClientAsync: {ex.Message}");
        _toastService.ShowToastCenterDown("Error", $"Failed to create client: {ex.Message}", ToastType.Error);
      }
    }

    /// <summary>
    /// Updates the selected client
    /// </summary>
    private async Task UpdateClientAsync()
    {
      if (SelectedClient == null)
        throw new InvalidOperationException("No client selected.");

      // The selected client's own flag gates the work, while the command's can-execute uses the
      // view model's NeedsUpdate, and the two may briefly differ until CheckForUpdates copies one
      // into the other.
      if (!SelectedClient.NeedsUpdate)
        return;

      RequestCloseFlyout?.Invoke();

      var clientName = SelectedClient.ClientName ?? "Client";
      var typeStr = _stateService.SelectedGameType?.ToLower() ?? "classic";
      try
      {
        // Track all clients needing updates immediately so the UI shows progress
        foreach (var client in FilteredClients.Where(c => c.NeedsUpdate && c.ClientPath != null))
          _updatingClientPaths.Add(client.ClientPath!);
        UpdateIsSelectedClientUpdating();

        _toastService.StartInstallationProgress(clientName, null, $"Patching {typeStr} clients");

        // The patch number comes from the last CheckForUpdates run. If no check has finished yet
        // it is still zero.
        await _softwareService.AppendPatchAsync(_selectedLatestPatch, typeStr,
          onClientCompleted: completedClient =>
          {
            // Each client finishes independently - remove from updating set immediately
            _ = Dispatcher.UIThread.InvokeAsync(() =>
            {
              if (completedClient.ClientPath != null)
                _updatingClientPaths.Remove(completedClient.ClientPath);

              // Refresh the individual client's update status on the UI
              if (SelectedClient != null && SelectedClient.ClientPath == completedClient.ClientPath)
                NeedsUpdate = completedClient.NeedsUpdate;

              UpdateIsSelectedClientUpdating();
              RaisePropertyChanged(nameof(FilteredClients));
            });
          });

        _toastService.CompleteInstallationProgress(clientName);
      }
      catch (Exception ex)
      {
        System.Console.WriteLine($"ClientViewModel: Error updating client: {ex.Message}");
        _toastService.FailInstallationProgress(clientName, ex.Message);
        throw;
      }
      finally
      {
        // Clearing the whole set, not only the paths added above, means no client is left marked
        // as updating after a failure, even when the per-client callbacks never ran or are still
        // queued.
        _updatingClientPaths.Clear();
        UpdateIsSelectedClientUpdating();
      }

      // The reload and the check run only after a success. On failure the exception is rethrown
      // above, so the list keeps its state from before the patch.
      await LoadClientsAsync();
      await CheckForUpdates();
    }

    /// <summary>Recomputes which client is currently mutating for UI controls.</summary>
    private void UpdateIsSelectedClientUpdating()
      => IsSelectedClientUpdating = SelectedClient?.ClientPath != null &&
          _updatingClientPaths.Contains(SelectedClient.ClientPath);

    /// <summary>
    /// Uninstalls or unlinks the selected client from storage and UI.
    /// </summary>
    private async Task UninstallClientAsync(PrimalClient? client)
    {
      if (client == null)
        throw new ArgumentNullException(nameof(client));

      RequestCloseFlyout?.Invoke();

      // Capture client info before confirmation (in case SelectedClient changes)
      var clientName = client.ClientName ?? "Unknown Client";
      var isImported = client.IsImported;
      var actionName = isImported ? "Unlink" : "Uninstall";
        var message = isImported
          ? $"This will remove '{clientName}' from the launcher but keep the files on disk."
          : $"This will permanently delete '{clientName}' and all its files.";

        var confirmResult = await _toastService.ShowConfirmationToastAsync(
          $"{actionName} Client",
          $"Are you sure you want to {actionName.ToLower()} this client?\n\n{message}",
          actionName,
          "Cancel");

        if (confirmResult?.Confirmed != true)
          return;

      try
      {
        if (isImported)
        {
          // For imported clients, just unlink (quick operation, no progress needed)
          var success = await _softwareService.UnlinkClientAsync(client);
          if (success)
          {
            // After a successful unlink or uninstall, the pause comes before the reload. For
            // uninstalls it gives the file handles time to be released.
            await Task.Delay(200);
            await LoadClientsAsync();
            _toastService.ShowToast("Unlinked", $"{clientName} has been unlinked", ToastType.Success);
          }
          else
          {
            _toastService.ShowToast("Error", $"Failed to unlink {clientName}", ToastType.Error);
          }
        }
        else
        {
          // For installed clients, show progress toast
          _toastService.StartUninstallProgress(clientName);
        
          try
          {
            var success = await _softwareService.UninstallClientAsync(client);
            if (success)
            {
              // Small delay to allow file handles to be released
              await Task.Delay(200);
              await LoadClientsAsync();
              _toastService.CompleteUninstallProgress(clientName);
            }
            else
            {
              _toastService.FailUninstallProgress(clientName, "Uninstall failed");
            }
          }
          catch (Exception uninstallEx)
          {
            _toastService.FailUninstallProgress(clientName, uninstallEx.Message);
            // The exception is rethrown only so the outer handler logs it. The outer handler skips
            // the toast for installs because the progress toast already shows the error.
            throw;
          }
        }
      }
      catch (Exception ex)
      {
        System.Console.WriteLine($"ClientViewModel: Exception during {actionName.ToLower()}: {ex.Message}");
        if (isImported)
          _toastService.ShowToast("Error", $"Error unlinking {clientName}: {ex.Message}", ToastType.Error);
        // For uninstall, the progress toast already shows the error
      }
    }

    /// <summary>Clears log and debug directories for the supplied client.</summary>
    private async Task ClearClientLogsAsync(PrimalClient? client)
    {
      if (client?.ClientPath == null) return;

      RequestCloseFlyout?.Invoke();

      var logPath = Path.Combine(client.ClientPath, "LOG");
      var debugPath = Path.Combine(client.ClientPath, "debug");
      // The folders' presence is recorded before deletion so the toast lists only folders that
      // existed and are now gone. If the deletion throws, the exception reaches the command and no
      // toast is shown.
      var hadLog = Directory.Exists(logPath);
      var hadDebug = Directory.Exists(debugPath);

      await Task.Run(() =>
      {
        if (Directory.Exists(logPath)) Directory.Delete(logPath, true);
        if (Directory.Exists(debugPath)) Directory.Delete(debugPath, true);
      });

      var folders = new List<string>();
      // The names here are the same literals as the folder paths above, so they must be changed
      // together.
      if (hadLog && !Directory.Exists(logPath)) folders.Add("LOG");
      if (hadDebug && !Directory.Exists(debugPath)) folders.Add("debug");

      if (folders.Count > 0)
        _toastService.ShowToast("Cleared", $"Removed {string.Join(" & ", folders)} folders", ToastType.Success);
      else
        _toastService.ShowToast("Nothing to Clear", "No cached data found", ToastType.Info);
    }

    /// <summary>
    /// Checks for client updates
    /// </summary>
    private async Task CheckForUpdates()
    {
      if (SelectedClient == null)
      {
        await Dispatcher.UIThread.InvokeAsync(() => NeedsUpdate = false);
        return;
      }

      // With no server selected the latest patch is taken as 0.
      var latestPatch = _stateService.SelectedServer?.PatchNumber ?? 0;

      // The service may change SelectedClient.NeedsUpdate. That flag, not the returned patch
      // number, is what is copied into NeedsUpdate below.
      _selectedLatestPatch = await _softwareService.CheckIfUpdateAvailableAsync(SelectedClient, latestPatch);
      
      // SelectedClient is read again inside the callback and can differ from the client that was
      // checked if the selection changed meanwhile.
      await Dispatcher.UIThread.InvokeAsync(() => NeedsUpdate = SelectedClient.NeedsUpdate);
    }

    /// <summary>Imports an existing client folder.</summary>
    private async Task AddExistingClientAsync()
    {
      try
      {
        // Get TopLevel using Avalonia 11 recommended method
        TopLevel? topLevel = null;
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktopLifetime)
        {
          topLevel = TopLevel.GetTopLevel(desktopLifetime.MainWindow);
        }

        if (topLevel == null)
        {
          _toastService.ShowToastCenterDown("Error", "Unable to open file picker", ToastType.Error);
          return;
        }

        var folders = await topLevel.StorageProvider.OpenFolderPickerAsync(
          new FolderPickerOpenOptions
          {
            Title = "Select Game Folder",
            AllowMultiple = false
          });

        if (folders.Count > 0 && folders[0] != null)
        {
          // The local path and the folder's display name come from the single picked folder, and
          // that name becomes the client name.
          var folderPath = folders[0].Path.LocalPath;
          var folderName = folders[0].Name;

          var gameType = _stateService.SelectedGameType?.ToLower() ?? "classic";

          // For the "beta" mode the folder is imported without the Conquer.exe check. Every other
          // mode requires that file at the folder root.
          var isAmethyst = string.Equals(gameType, "beta", StringComparison.OrdinalIgnoreCase);
          if (isAmethyst || File.Exists(Path.Combine(folderPath, "Conquer.exe")))
          {
            await _softwareService.ImportExistingClientAsync(folderPath, folderName, gameType);
            await LoadClientsAsync();
          }
          else
          {
            _toastService.ShowToast("Error", "Selected folder is not a Primal Conquer folder", ToastType.Error);
          }
        }
      }
      catch (Exception ex)
      {
        System.Console.WriteLine($"ClientViewModel: Error in AddExistingClientAsync: {ex.Message}");
        _toastService.ShowToastCenterDown("Error", $"Failed to import client: {ex.Message}", ToastType.Error);
      }
    }

    #endregion
  }
}
