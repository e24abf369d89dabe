/*
 * Settings screen for one game client at a time. It mirrors the client view model's filtered
 * client list, selects the client that matches the shared state's selection, and drives three
 * child view models (effects, shadows, display/audio) that load their settings from the selected
 * client's folder. Selection changes, view activation and SetLockedClient all end in Refresh calls
 * on the children with the client path. Shadows and display/audio are refreshed only for non-beta
 * clients. ImportSettingsCommand copies chosen settings files from another client of the same game
 * type into the selected client's folder and refreshes the affected children. Closing clears the
 * lock and navigates to the home view.
 */
using Avalonia;
using Avalonia.Layout;
using TalroRio.Horizon.Client.Services;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;
using TalroRio.Horizon.Client.ViewModels.Main.Home;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using TalroRio.Horizon.Client.ViewModels.Client;
using System.Collections.ObjectModel; 

namespace TalroRio.Horizon.Client.ViewModels.Settings
{
    public class SettingsViewModel : ViewModelBase, IActivatable
    {
        private readonly INavigationService _navigationService;
        private readonly HomeViewModel _homeViewModel;
        private readonly IStateService _stateService;
        private readonly ILoggingService _logger;
        private readonly IToastService _toastService;

        /// <summary>
        /// A local copy kept in step with the client view model's FilteredClients. The subscription
        /// below refills this same instance in place instead of replacing it.
        /// </summary>
        private ObservableCollection<PrimalClient> _clients = new ObservableCollection<PrimalClient>();
        public ObservableCollection<PrimalClient> Clients
        {
            get => _clients;
            set => this.RaiseAndSetIfChanged(ref _clients, value);
        }

        private PrimalClient? _selectedClient;
        public PrimalClient? SelectedClient
        {
            get => _selectedClient;
            set
            {
                // The setter also raises the three derived properties, because they have no
                // backing fields or notifications of their own.
                if (_selectedClient != value)
                {
                    _selectedClient = value; 
                    this.RaisePropertyChanged(nameof(SelectedClient));
                    this.RaisePropertyChanged(nameof(HasSelectedClient));
                    this.RaisePropertyChanged(nameof(IsSelectedClientBeta));
                    this.RaisePropertyChanged(nameof(ShowShadowsAndDisplaySettings));
                }
            }
        }

        // Property to check if a client is selected
        public bool HasSelectedClient => _selectedClient != null;
        
        // Property to check if selected client is a beta client
        public bool IsSelectedClientBeta => string.Equals(
            _selectedClient?.GameType, 
            "beta", 
            StringComparison.OrdinalIgnoreCase);
            
        // Property to show/hide shadows and display settings (hidden for beta)
        public bool ShowShadowsAndDisplaySettings => !IsSelectedClientBeta;

        // Lock state to prevent dropdown selection
        private bool _isClientLocked = false;
        /// <summary>
        /// Set by SetLockedClient and cleared by UnlockClient and the close command. Nothing in
        /// this class reads it before changing the selection.
        /// </summary>
        public bool IsClientLocked
        {
            get => _isClientLocked;
            set => this.RaiseAndSetIfChanged(ref _isClientLocked, value);
        }
        
        /// <summary>
        /// The three child view models are built by this constructor, one set per instance. They
        /// are only pointed at a folder through their Refresh calls.
        /// </summary>
        public EffectsSettingsViewModel EffectsSettings { get; }
        public ShadowsSettingsViewModel ShadowsSettings { get; }
        public DisplayAudioSettingsViewModel DisplayAudioSettings { get; }

        public ReactiveCommand<Unit, Unit> CloseSettingsCommand { get; }
        public ReactiveCommand<Unit, Unit> ImportSettingsCommand { get; }

        /// <summary>
        /// Gets clients that can import settings from (same game type, different client path)
        /// </summary>
        public System.Collections.Generic.IEnumerable<PrimalClient> CompatibleClients => 
            Clients.Where(c => c.ClientPath != SelectedClient?.ClientPath && 
                               c.GameType == SelectedClient?.GameType);

        /// <summary>
        /// Gets whether there are compatible clients available for import
        /// </summary>
        public bool HasCompatibleClients => CompatibleClients.Any();

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsViewModel"/> class.
        /// </summary>
        public SettingsViewModel(
            ClientViewModel clientViewModel,
            INavigationService navigationService,
            HomeViewModel homeViewModel,
            IStateService stateService,
            IEffectsManagerService effectsManagerService,
            IShadowManagerService shadowManagerService,
            ILoginMusicService loginMusicService,
            IGameSetupService gameSetupService,
            ILoggingService logger,
            IToastService toastService)
        {
            _navigationService = navigationService;
            _homeViewModel = homeViewModel;
            _stateService = stateService;
            _logger = logger;
            _toastService = toastService;

            // The effects and display/audio children get the same logger as this view model.
            EffectsSettings = new EffectsSettingsViewModel(effectsManagerService, logger);
            ShadowsSettings = new ShadowsSettingsViewModel(shadowManagerService);
            DisplayAudioSettings = new DisplayAudioSettingsViewModel(gameSetupService, loginMusicService, logger);

            CloseSettingsCommand = ReactiveCommand.Create(() =>
            {
                // Unlocking first means the next visit starts unlocked unless SetLockedClient is
                // called again.
                UnlockClient();
                _navigationService.NavigateTo(_homeViewModel);
            });

            // CreateFromTask keeps the command executing until ImportSettingsAsync finishes.
            ImportSettingsCommand = ReactiveCommand.CreateFromTask(ImportSettingsAsync);

            // Seeds the list with the current filtered clients. WhenAnyValue also emits the
            // current value on subscription, so the list is refilled once more right away. After
            // that it fires only when FilteredClients is replaced, not when items inside it
            // change.
            Clients = new ObservableCollection<PrimalClient>(clientViewModel.FilteredClients);

            // subscribe to changes in clientviewmodel's filteredclients
            clientViewModel.WhenAnyValue(vm => vm.FilteredClients)
                .Subscribe(clients =>
                {
                    // update local collection when filteredclients changes
                    Clients.Clear();
                    // Clear-and-add keeps the same collection instance, so bindings to Clients see
                    // item changes without a property change.
                    foreach (var client in clients)
                    {
                        Clients.Add(client);
                    }
                    // try again to select client from state after clients are loaded
                    TrySelectClientFromState();
                })
                .DisposeWith(Disposables);

            // initial attempt to select client
            TrySelectClientFromState();

            // watch for SelectedClient changes to refresh settings ViewModels
            this.WhenAnyValue(x => x.SelectedClient)
                .Skip(1) // skip initial binding setup, handle explicitly
                .Subscribe(client =>
                {
                    // Skip(1) drops the value emitted at subscription. Later values also come from
                    // the notifications raised in TrySelectClientFromState and SetLockedClient,
                    // not only from the setter. A null selection leaves the children showing their
                    // previous data.
                    if (client != null)
                    {
                        EffectsSettings.Refresh(client.ClientPath, false);
                        // Beta clients refresh only effects; their shadows and display/audio
                        // sections are hidden.
                        if (ShowShadowsAndDisplaySettings)
                        {
                            ShadowsSettings.Refresh(client.ClientPath);
                            DisplayAudioSettings.Refresh(client.ClientPath);
                        }
                    }
                })
                .DisposeWith(Disposables);
        }
        
        /// <summary>
        /// Called when the view is activated.
        /// </summary>
        public void OnActivated()
        {
            // ensure state is synced and refresh settings
            TrySelectClientFromState();
            
            // The refresh runs on the current selection even when TrySelectClientFromState found
            // no new match, so settings changed on disk while the view was hidden are reloaded.
            if (_selectedClient != null)
            {
                EffectsSettings.Refresh(_selectedClient.ClientPath, false);
                
                if (ShowShadowsAndDisplaySettings)
                {
                    ShadowsSettings.Refresh(_selectedClient.ClientPath);
                    DisplayAudioSettings.Refresh(_selectedClient.ClientPath);
                }
            }
        }

        /// <summary>
        /// attempts to select the client matching the current state service selection.
        /// </summary>
        private void TrySelectClientFromState() 
        {
            // With no selection in the shared state, the current local selection is kept.
            if (_stateService.SelectedClient == null) return;
            // Already on a client with the same path, so nothing is reselected and no extra
            // refresh is triggered.
            if (_selectedClient != null && _selectedClient.ClientPath == _stateService.SelectedClient.ClientPath) return;

            _logger.LogDebug("SETTINGS", $"TrySelectClientFromState - Looking for: {_stateService.SelectedClient.ClientName}, Clients count: {Clients.Count}");

            // find match by clientpath property and assign backing field
            var match = Clients.FirstOrDefault(c => c.ClientPath == _stateService.SelectedClient.ClientPath);
            // No match, for example before the clients are loaded, leaves the selection unchanged.
            // The FilteredClients subscription calls this again once the list arrives.
            if(match != null)
            {
                _logger.LogDebug("SETTINGS", $"TrySelectClientFromState - Found match: {match.ClientName}");
                // Writes the field directly and raises the same four notifications as the setter.
                _selectedClient = match;
                this.RaisePropertyChanged(nameof(SelectedClient));
                this.RaisePropertyChanged(nameof(HasSelectedClient));
                this.RaisePropertyChanged(nameof(IsSelectedClientBeta));
                this.RaisePropertyChanged(nameof(ShowShadowsAndDisplaySettings));
            }
        }

        /// <summary>
        /// Sets the selected client and locks the selection to prevent changes.
        /// </summary>
        /// <param name="client">The client to select and lock.</param>
        public void SetLockedClient(PrimalClient client)
        {
            IsClientLocked = true;
            // Prefers the instance held in Clients with the same path, so SelectedClient is an
            // item of the list. It falls back to the passed object when that client is not listed.
            var match = Clients.FirstOrDefault(c => c.ClientPath == client.ClientPath) ?? client;

            _selectedClient = match;
            this.RaisePropertyChanged(nameof(SelectedClient));
            this.RaisePropertyChanged(nameof(HasSelectedClient));
            this.RaisePropertyChanged(nameof(IsSelectedClientBeta));
            this.RaisePropertyChanged(nameof(ShowShadowsAndDisplaySettings));
            _logger.LogDebug("SETTINGS", "SetLockedClient - Locked to: " + client.ClientName);

            // Refreshes explicitly with the matched client's path, which has the same path as the
            // passed client.
            EffectsSettings.Refresh(_selectedClient.ClientPath, false);
            
            if (ShowShadowsAndDisplaySettings)
            {
                ShadowsSettings.Refresh(_selectedClient.ClientPath);
                DisplayAudioSettings.Refresh(_selectedClient.ClientPath);
            }
        }

        /// <summary>
        /// Unlocks the client selection to allow changes.
        /// </summary>
        public void UnlockClient()
        {
            IsClientLocked = false;
            _logger.LogDebug("SETTINGS", "Client selection unlocked");
        }

        /// <summary>
        /// Imports settings from another client to the selected client.
        /// </summary>
        private async Task ImportSettingsAsync()
        {
            // Reading SelectedClient here and below uses the selection as it stands when each line
            // runs, including after the awaited toast.
            if (SelectedClient == null)
            {
                _toastService.ShowToast("No client selected", "Please select a target client first.", ToastType.Warning);
                return;
            }

            // Compatible means the same GameType and a different ClientPath. Example: if the
            // selected client is beta at path A, a beta client at B is offered, while a non-beta
            // client at C and any other client at A are not.
            if (!HasCompatibleClients)
            {
                _toastService.ShowToast("No compatible clients", "No other clients of the same game type available to import from.", ToastType.Warning);
                return;
            }

            // show toast with options
            var result = await _toastService.ShowImportSettingsToastAsync(CompatibleClients);
            // Null means the import toast was dismissed without a choice, so nothing is copied.
            if (result == null)
                return;

            var sourceClient = result.SourceClient;

            try
            {
                var sourcePath = sourceClient.ClientPath;
                var targetPath = SelectedClient.ClientPath;

                // Either path being null or empty stops the import before any file is touched.
                if (string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(targetPath))
                {
                    _toastService.ShowToast("Invalid Path", "Client paths are not configured correctly.", ToastType.Error);
                    return;
                }

                // Each CopySettingsFile call adds 1 or 0. Example: a non-beta target with effects
                // and display/audio chosen, and all three source files present, gives 1 + 2 = 3.
                int filesCopied = 0;
                var isBetaClient = string.Equals(SelectedClient.GameType, "beta", StringComparison.OrdinalIgnoreCase);

                // import effects settings
                if (result.ImportEffects)
                {
                    filesCopied += CopySettingsFile(sourcePath, targetPath, System.IO.Path.Combine("ini", "3DEffect.ini"));
                    // The check uses the target's game type. Because the source was picked from
                    // CompatibleClients, it shares that type, so both sides are beta here.
                    if (isBetaClient)
                    {
                        filesCopied += CopySettingsFile(sourcePath, targetPath, System.IO.Path.Combine("ini", "3DEffect.dbc"));
                        filesCopied += CopySettingsFile(sourcePath, targetPath, System.IO.Path.Combine("ini", "c3.wdb"));
                    }
                }

                // import shadows (skip for beta)
                if (result.ImportShadows && !isBetaClient)
                {
                    // Shadows are copied only for non-beta targets, matching the hidden shadows
                    // section.
                    filesCopied += CopySettingsFile(sourcePath, targetPath, System.IO.Path.Combine("data", "pic", "shadow", "simpleShadow.dds"));
                }

                // import display & audio settings
                if (result.ImportDisplayAudio)
                {
                    filesCopied += CopySettingsFile(sourcePath, targetPath, System.IO.Path.Combine("ini", "GameSetUp.ini"));
                    filesCopied += CopySettingsFile(sourcePath, targetPath, System.IO.Path.Combine("ini", "flashlogin.ini"));
                }

                // Zero means none of the chosen source files existed. Then nothing is refreshed
                // and a warning is shown.
                if (filesCopied > 0)
                {
                    // refresh affected settings view models
                    if (result.ImportEffects)
                        EffectsSettings.Refresh(targetPath, false);
                    // Each child is refreshed only for the sections that were chosen and that it
                    // shows for this client type.
                    if (result.ImportShadows && !isBetaClient)
                        ShadowsSettings.Refresh(targetPath);
                    // DisplayAudioSettings is refreshed only when its section is shown (non-beta).
                    if (result.ImportDisplayAudio && !isBetaClient)
                        DisplayAudioSettings.Refresh(targetPath);

                    _toastService.ShowToast(
                        "Import Successful",
                        $"Imported settings from {sourceClient.ClientName} ({filesCopied} files copied).",
                        ToastType.Success);
                }
                else
                {
                    _toastService.ShowToast("No Files Found", $"No settings files found in {sourceClient.ClientName}.", ToastType.Warning);
                }
            }
            catch (Exception ex)
            {
                // Also catches file-system errors from creating directories or copying. Files
                // copied before the failure stay copied.
                _logger.LogError("SETTINGS", $"Failed to import settings: {ex.Message}");
                _toastService.ShowToast("Import Failed", ex.Message, ToastType.Error);
            }
        }

        /// <summary>
        /// Copies a settings file from source to target client.
        /// </summary>
        /// <returns>1 if copied, 0 if source file doesn't exist.</returns>
        private int CopySettingsFile(string sourcePath, string targetPath, string relativePath)
        {
            // The same relative path is joined under both roots, so the file lands at the matching
            // place. Example: ini/3DEffect.ini goes from <source>/ini/3DEffect.ini to
            // <target>/ini/3DEffect.ini.
            var sourceFile = System.IO.Path.Combine(sourcePath, relativePath);
            var targetFile = System.IO.Path.Combine(targetPath, relativePath);

            if (!System.IO.File.Exists(sourceFile))
                return 0;

            // ensure target directory exists
            var targetDir = System.IO.Path.GetDirectoryName(targetFile);
            // GetDirectoryName returns null for a root path, so the directory creation is skipped
            // in that case.
            if (targetDir != null && !System.IO.Directory.Exists(targetDir))
            {
                System.IO.Directory.CreateDirectory(targetDir);
            }

            // copy with overwrite
            System.IO.File.Copy(sourceFile, targetFile, overwrite: true);
            _logger.LogDebug("SETTINGS", $"Copied {relativePath} from {sourcePath} to {targetPath}");
            // The return value of 1 is what the caller adds to its filesCopied count.
            return 1;
        }

    }
}
