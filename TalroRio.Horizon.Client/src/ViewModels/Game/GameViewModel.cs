/*
 * Runs the game tab of an Avalonia launcher built on ReactiveUI. It holds injected child view
 * models for game type, client, installation, login, server, account and favorites, and computes
 * the visibility and enablement flags the view binds to from the shared state service and the
 * client view model. Those flags have no backing fields, so handlers for state, favorites,
 * tutorial, theme and client events re-raise their change notifications. A launch runs a
 * pre-launch update check first, then either a beta launch or a credential lookup followed by a
 * quick-start launch. Client creation and install completion events chain installation and client
 * reload on background tasks.
 */
using Avalonia.Media;
using TalroRio.Horizon.Client.ViewModels.Client;
using TalroRio.Horizon.Client.ViewModels.Client.Favorites;
using TalroRio.Horizon.Client.ViewModels.Installation;
using TalroRio.Horizon.Client.ViewModels.Login;
using TalroRio.Horizon.Client.ViewModels.Route;
using TalroRio.Horizon.Client.ViewModels.Server;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Enums;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using TalroRio.Horizon.Domain.ServerModels;
using TalroRio.Horizon.Client.ViewModels.Account;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using TalroRio.Horizon.Client.ViewModels.Game;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace TalroRio.Horizon.Client.ViewModels.Game
{
    /// <summary>
    /// Most of its bindable state is read straight from the injected state service rather than
    /// copied. It stays consistent only while the event subscriptions made in the constructor are
    /// alive.
    /// </summary>
    public class GameViewModel : ViewModelBase, IActivatableViewModel, IActivatable
    {
        private readonly IPrimalClientService _gameClientService;
        private readonly IPrimalSoftwareService _softwareService;
        private readonly IAccountService _accountService;
        private readonly ICredentialStore _credentialStore;
        private readonly IStateService _stateService;
        private readonly IToastService _toastService;
        private readonly IFavoritesService _favoritesService;
        private readonly ITutorialService _tutorialService;
        private readonly IThemeService _themeService;

        /// <summary>
        /// Backing field for RouteSelector, seeded from the constructor argument so it is non-null
        /// before the first activation calls OnActivated on it.
        /// </summary>
        private RouteViewModel _routeSelector;
        /// <summary>
        /// Cached result of the last favorites lookup. Only CheckIfCurrentSelectionIsFavoritedAsync
        /// writes it, through the private setter.
        /// </summary>
        private bool _isCurrentSelectionFavorited;
        /// <summary>
        /// Mirrors the tutorial service. It is taken from the service once in the constructor and
        /// then follows its started and completed events.
        /// </summary>
        private bool _isTutorialActive;

        // Sub-ViewModels
        public GameTypeViewModel GameTypeViewModel { get; }
        public ClientViewModel ClientViewModel { get; }
        public InstallationViewModel InstallationViewModel { get; }
        public LoginViewModel LoginViewModel { get; }
        public ServerViewModel ServerViewModel { get; }
        public AccountViewModel AccountViewModel { get; }
        public ReactiveCommand<Unit, Unit> TestAccountSaveCommand { get; }
        public ReactiveCommand<Unit, Unit> QuickLoginCommand { get; }
        public ReactiveCommand<Unit, Unit> LaunchGameCommand { get; }
        public ReactiveCommand<Unit, Unit> AddToFavoritesCommand { get; }
        public ClientFavoritesViewModel FavoritesViewModel { get; }

        /// <summary>
        /// Writes through to the state service, so every view model sharing that service sees the
        /// same server. The setter raises only its own name; flags such as CanLaunchGame are
        /// re-raised by the state-change handlers below.
        /// </summary>
        public PrimalServer? SelectedServer
        {
            get => _stateService.SelectedServer;
            set
            {
                _stateService.SelectedServer = value;
                this.RaisePropertyChanged();
            }
        }

        public RouteViewModel RouteSelector
        {
            get => _routeSelector;
            set => this.RaiseAndSetIfChanged(ref _routeSelector, value);
        }

        public bool NoAccounts => true;

        /// <summary>
        /// Computed on each read, so it is re-raised by the client property handler and by
        /// OnClientChangedForQuickLogin. It is true only for a selected client that needs neither
        /// install nor update.
        /// </summary>
        public bool ShowQuickLogin =>
            _stateService.SelectedClient != null &&
            !ClientViewModel.NeedsInstall &&
            !ClientViewModel.NeedsUpdate;

        /// <summary>
        /// A client whose GameType is exactly "beta" bypasses every other condition. Otherwise a
        /// server is required, plus a proxy when that server has proxies, plus an installed client
        /// that is not updating. For example, a server with HasProxies true and no proxy selected
        /// gives false. NeedsUpdate alone does not block launching, because LaunchGameAsync patches
        /// first.
        /// </summary>
        public bool CanLaunchGame =>
            _stateService.SelectedClient != null &&
            (_stateService.SelectedClient.GameType == "beta" ||
             (_stateService.SelectedServer != null &&
              (_stateService.SelectedProxy != null || !_stateService.SelectedServer.HasProxies) &&
              !ClientViewModel.NeedsInstall &&
              !ClientViewModel.IsSelectedClientUpdating));

        /// <summary>
        /// The order of the checks decides ties. If IsSelectedClientUpdating and NeedsUpdate are
        /// both true, the text is "Updating Client".
        /// </summary>
        public string LaunchButtonText =>
            ClientViewModel.IsSelectedClientUpdating ? "Updating Client" :
            ClientViewModel.NeedsUpdate ? "Update" :
            "Launch Game";

        public bool IsPrimalTheme => _themeService.CurrentTheme == AppTheme.PrimalOG;
        public bool HasServers => _stateService.Servers.Count > 0;

        /// <summary>
        /// Compares the selected server's GameType with "beta" ignoring case, whereas CanLaunchGame
        /// checks the client's GameType with an exact match. A null server still shows the section
        /// when the other conditions hold.
        /// </summary>
        public bool ShowAccountSection =>
            HasServers &&
            !IsTutorialActive &&
            !ClientViewModel.NeedsInstall &&
            (_stateService.SelectedServer == null || !string.Equals(_stateService.SelectedServer.GameType, "beta", StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Favorites need both a server and a client, an installed client, and a server whose
        /// GameType is not "beta" in any letter case.
        /// </summary>
        public bool CanAddToFavorites =>
            _stateService.SelectedServer != null &&
            _stateService.SelectedClient != null &&
            !ClientViewModel.NeedsInstall &&
            !string.Equals(_stateService.SelectedServer.GameType, "beta", StringComparison.OrdinalIgnoreCase);

        public bool IsCurrentSelectionFavorited
        {
            get => _isCurrentSelectionFavorited;
            private set => this.RaiseAndSetIfChanged(ref _isCurrentSelectionFavorited, value);
        }

        /// <summary>
        /// RaiseAndSetIfChanged notifies only on a real change, but ShowBottomPanel is re-raised on
        /// every assignment because it is computed from this value.
        /// </summary>
        public bool IsTutorialActive
        {
            get => _isTutorialActive;
            private set
            {
                this.RaiseAndSetIfChanged(ref _isTutorialActive, value);
                this.RaisePropertyChanged(nameof(ShowBottomPanel));
            }
        }

        /// <summary>
        /// Re-raised by the IsTutorialActive setter and by the client handler when NeedsInstall
        /// changes, since it has no field of its own.
        /// </summary>
        public bool ShowBottomPanel => !IsTutorialActive && !ClientViewModel.NeedsInstall;

        /// <summary>
        /// Drives the WhenActivated block registered at the end of the constructor.
        /// </summary>
        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        /// <summary>
        /// Services are stored before any subscription is made, because the handlers read
        /// _stateService, _favoritesService and the child view models as soon as an event fires.
        /// </summary>
        public GameViewModel(
            IPrimalClientService gameClientService,
            IPrimalSoftwareService softwareService,
            IAccountService accountService,
            ICredentialStore credentialStore,
            IStateService stateService,
            IToastService toastService,
            IFavoritesService favoritesService,
            RouteViewModel routeSelectorViewModel,
            GameTypeViewModel gameTypeViewModel,
            ClientViewModel clientViewModel,
            InstallationViewModel installationViewModel,
            LoginViewModel loginViewModel,
            ServerViewModel serverViewModel,
            AccountViewModel accountViewModel,
            ClientFavoritesViewModel favoritesViewModel,
            ITutorialService tutorialService,
            IThemeService themeService)
        {
            _gameClientService = gameClientService;
            _softwareService = softwareService;
            _accountService = accountService;
            _credentialStore = credentialStore;
            _stateService = stateService;
            _toastService = toastService;
            _favoritesService = favoritesService;
            _tutorialService = tutorialService;
            _themeService = themeService;
            _routeSelector = routeSelectorViewModel;
            // The handler is removed again in the disposable registered below.
            _themeService.ThemeChanged += OnThemeChanged;

            // Use injected sub-ViewModels
            GameTypeViewModel = gameTypeViewModel;
            // Child view models are assigned before their events are subscribed, since the
            // subscriptions dereference these properties.
            ClientViewModel = clientViewModel;
            InstallationViewModel = installationViewModel;
            LoginViewModel = loginViewModel;
            ServerViewModel = serverViewModel;
            AccountViewModel = accountViewModel;
            FavoritesViewModel = favoritesViewModel;

            // Subscribe to client creation/installation events
            ClientViewModel.ClientCreationRequested += OnClientCreationRequested;
            // Together with ClientCreationRequested this forms a chain: a creation request starts
            // an install, and a finished install reloads the client list.
            InstallationViewModel.InstallationCompleted += OnInstallationCompleted;

            // Subscribe to client changes to invalidate QuickLogin
            PropertyChangedEventHandler clientPropertyChangedHandler = (_, e) =>
            {
                // These three client properties feed ShowQuickLogin, CanLaunchGame and
                // LaunchButtonText, so a change to any of them refreshes all three.
                if (e.PropertyName == nameof(ClientViewModel.NeedsInstall) ||
                    e.PropertyName == nameof(ClientViewModel.NeedsUpdate) ||
                    e.PropertyName == nameof(ClientViewModel.IsSelectedClientUpdating))
                {
                    this.RaisePropertyChanged(nameof(ShowQuickLogin));
                    this.RaisePropertyChanged(nameof(CanLaunchGame));
                    this.RaisePropertyChanged(nameof(LaunchButtonText));
                }
                
                // NeedsInstall changes affect account and favorites visibility
                if (e.PropertyName == nameof(ClientViewModel.NeedsInstall))
                {
                    // NeedsInstall also appears in ShowAccountSection, CanAddToFavorites and
                    // ShowBottomPanel, which the other two client properties do not affect.
                    this.RaisePropertyChanged(nameof(ShowAccountSection));
                    this.RaisePropertyChanged(nameof(CanAddToFavorites));
                    this.RaisePropertyChanged(nameof(ShowBottomPanel));
                }
            };
            // Attached after the handler is fully built, so no event can arrive at a half-built
            // delegate.
            ClientViewModel.PropertyChanged += clientPropertyChangedHandler;

            // Subscribe to state changes
            _stateService.ServerChanged += OnServerChanged;
            // Client, account, favorites and server changes all end in a favorite-status recheck,
            // because the favorite key is made of server, client and account.
            _stateService.ClientChanged += OnClientChangedForQuickLogin;
            _stateService.AccountChanged += OnAccountChanged;
            _stateService.ProxyChanged += OnProxyChanged;
            _stateService.ServersCollectionChanged += OnServersCollectionChanged;
            _favoritesService.FavoritesChanged += OnFavoritesChanged;
            _tutorialService.TutorialStarted += (_, _) =>
            {
                // The setter already raises ShowBottomPanel; ShowAccountSection is raised here
                // because it also depends on the tutorial state.
                IsTutorialActive = true;
                this.RaisePropertyChanged(nameof(ShowAccountSection));
            };
            _tutorialService.TutorialCompleted += (_, _) =>
            {
                IsTutorialActive = false;
                this.RaisePropertyChanged(nameof(ShowAccountSection));
            };
            // Initial sync, for the case where a tutorial is already running when this view model
            // is built.
            IsTutorialActive = _tutorialService.IsTutorialActive;

            // Disposal detaches each named handler from the longer-lived services and child view
            // models, so they stop calling into this instance.
            Disposables.Add(Disposable.Create(() =>
            {
                ClientViewModel.ClientCreationRequested -= OnClientCreationRequested;
                InstallationViewModel.InstallationCompleted -= OnInstallationCompleted;
                ClientViewModel.PropertyChanged -= clientPropertyChangedHandler;
                
                _stateService.ServerChanged -= OnServerChanged;
                _stateService.ServersCollectionChanged -= OnServersCollectionChanged;
                _stateService.ClientChanged -= OnClientChangedForQuickLogin;
                _stateService.AccountChanged -= OnAccountChanged;
                _stateService.ProxyChanged -= OnProxyChanged;
                _favoritesService.FavoritesChanged -= OnFavoritesChanged;
                _themeService.ThemeChanged -= OnThemeChanged;
            }));

            TestAccountSaveCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await _accountService.SaveAccountAsync(new LoginInfo
                {
                    Username = "TestUser",
                    Key = "TestKey"
                });
            });

            // Execute returns an observable that does nothing until it is subscribed, hence the
            // Subscribe call. This command returns at once and does not wait for the login command
            // to finish.
            QuickLoginCommand = ReactiveCommand.Create(() =>
            {
                LoginViewModel.QuickLoginCommand.Execute().Subscribe();
            });

            // LaunchGameAsync carries the whole launch flow; the command only wraps it.
            LaunchGameCommand = ReactiveCommand.CreateFromTask(LaunchGameAsync);

            // Adding is delegated to the favorites view model. The IsCurrentSelectionFavorited
            // flag is then refreshed through OnFavoritesChanged if the service raises
            // FavoritesChanged.
            AddToFavoritesCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await FavoritesViewModel.AddCurrentSelectionAsFavoriteAsync();
            });

            // Runs on every activation of the bound view, refreshing the children in the same
            // order as OnActivated.
            this.WhenActivated((CompositeDisposable d) =>
            {
                // When view activates (user switches to tab), refresh child ViewModels
                GameTypeViewModel.OnActivated();
                ClientViewModel.OnActivated();
                ServerViewModel.OnActivated();
                // RouteSelector is non-null here because the constructor seeded _routeSelector.
                RouteSelector.OnActivated();
            });
        }

        /// <summary>
        /// Lets a caller holding this as IActivatable trigger the same child refresh as view
        /// activation.
        /// </summary>
        public void OnActivated()
        {
            Console.WriteLine("GameViewModel: OnActivated called - refreshing child ViewModels");
            GameTypeViewModel.OnActivated();
            ClientViewModel.OnActivated();
            ServerViewModel.OnActivated();
            RouteSelector.OnActivated();
        }

        /// <summary>
        /// IsPrimalTheme is computed, so a theme change has to raise it by name.
        /// </summary>
        private void OnThemeChanged(AppTheme theme) => this.RaisePropertyChanged(nameof(IsPrimalTheme));

        /// <summary>
        /// The install runs fire-and-forget on the thread pool so the event raiser is not blocked.
        /// Any exception is caught and turned into an error toast instead of leaving a faulted task
        /// unobserved.
        /// </summary>
        private void OnClientCreationRequested(string clientName)
        {
            Task.Run(async () =>
            {
                try
                {
                    await InstallationViewModel.InstallClientAsync(clientName);
                }
                catch (Exception)
                {
                    _toastService.ShowToast("Installation Error", "Could not start the installation. Please try again.", ToastType.Error);
                }
            });
        }

        /// <summary>
        /// Reloads the client list on the thread pool, passing the name of the client just
        /// installed. A failure shows a warning toast and is not rethrown.
        /// </summary>
        private void OnInstallationCompleted(string gameType, string clientName)
        {
            Task.Run(async () =>
            {
                try
                {
                    await ClientViewModel.ReloadClientsAsync(clientName);
                }
                catch (Exception)
                {
                    _toastService.ShowToast("Refresh Error", "Could not refresh client list. Please restart the launcher.", ToastType.Warning);
                }
            });
        }

        /// <summary>
        /// Stores the new server in the state service and raises every flag that reads the server.
        /// The favorite check is started and deliberately not awaited; the discard keeps the
        /// handler synchronous.
        /// </summary>
        private void OnServerChanged(PrimalServer? server)
        {
            _stateService.SelectedServer = server;
            this.RaisePropertyChanged(nameof(SelectedServer));
            this.RaisePropertyChanged(nameof(HasServers));
                this.RaisePropertyChanged(nameof(CanLaunchGame));
                this.RaisePropertyChanged(nameof(CanAddToFavorites));
                this.RaisePropertyChanged(nameof(ShowAccountSection));

                // Check if current selection is favorited
                _ = CheckIfCurrentSelectionIsFavoritedAsync();
        }

        /// <summary>
        /// Only the flags derived from the server list and its selection are re-raised; the
        /// selection itself is left untouched.
        /// </summary>
        private void OnServersCollectionChanged()
        {
            this.RaisePropertyChanged(nameof(HasServers));
            this.RaisePropertyChanged(nameof(ShowAccountSection));
            this.RaisePropertyChanged(nameof(CanLaunchGame));
            this.RaisePropertyChanged(nameof(CanAddToFavorites));
        }

        /// <summary>
        /// CanLaunchGame is the only flag that reads the selected proxy.
        /// </summary>
        private void OnProxyChanged(PrimalProxy? proxy) => this.RaisePropertyChanged(nameof(CanLaunchGame));

        /// <summary>
        /// A client change affects quick login, launching and favoriting, and it changes the
        /// favorite key, so a recheck follows.
        /// </summary>
        private void OnClientChangedForQuickLogin(PrimalClient? client)
        {
            this.RaisePropertyChanged(nameof(ShowQuickLogin));
            this.RaisePropertyChanged(nameof(CanLaunchGame));
            this.RaisePropertyChanged(nameof(CanAddToFavorites));

            // Check if current selection is favorited
            _ = CheckIfCurrentSelectionIsFavoritedAsync();
        }

        /// <summary>
        /// The account's username is part of the favorite key, so the favorited flag is recomputed.
        /// </summary>
        private void OnAccountChanged(PrimalAccount? account)
        {
            this.RaisePropertyChanged(nameof(CanLaunchGame));

            // Check if current selection is favorited
            _ = CheckIfCurrentSelectionIsFavoritedAsync();
        }

        /// <summary>
        /// Any change to the favorites store may add or remove the current combination, so the flag
        /// is looked up again.
        /// </summary>
        private void OnFavoritesChanged()
        {
            _ = CheckIfCurrentSelectionIsFavoritedAsync();
        }

        /// <summary>
        /// Reads server, client and account once at the start, so all later work uses that
        /// snapshot. A missing server or client clears the flag without querying. A missing account
        /// passes a null username, and a null server or client name becomes an empty string. Any
        /// exception from the lookup is logged and treated as not favorited.
        /// </summary>
        private async Task CheckIfCurrentSelectionIsFavoritedAsync()
        {
            var server = _stateService.SelectedServer;
            var client = _stateService.SelectedClient;
            var account = _stateService.SelectedAccount;

            if (server == null || client == null)
            {
                IsCurrentSelectionFavorited = false;
                return;
            }

            try
            {
                IsCurrentSelectionFavorited = await _favoritesService.ExistsAsync(server.ServerName ?? string.Empty, client.ClientKey ?? string.Empty, account?.Username);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"GameViewModel: Error checking favorite status: {ex.Message}");
                IsCurrentSelectionFavorited = false;
            }
        }
        /// <summary>
        /// Steps run in a fixed order: require a client, run the update check, branch for beta,
        /// require a server, require an account, look up the password, then launch. Each failed
        /// step shows a toast or opens login and returns early.
        /// </summary>
        private async Task LaunchGameAsync()
        {
            Console.WriteLine("GameViewModel: LaunchGameAsync called");
            
            // The selections are captured once, so later changes to the state service during the
            // awaits do not change what gets launched.
            var selectedClient = _stateService.SelectedClient;
            var selectedServer = _stateService.SelectedServer;
            var selectedAccount = _stateService.SelectedAccount;

            Console.WriteLine($"GameViewModel: Client={selectedClient?.ClientName}, Server={selectedServer?.ServerName}, Account={selectedAccount?.Username}");

            // Validate selection
            if (selectedClient == null)
            {
                // This is the only validation that comes before the update check, since the check
                // needs a client.
                _toastService.ShowToastCenterDown("Launch Error", "Please select a client first.", ToastType.Error);
                return;
            }
            
            // Check for updates before launch
            var updateCheckResult = await CheckAndApplyUpdatesAsync(selectedClient);
            
            // Updated and NoUpdateNeeded continue. In the failure case the check has already shown
            // its own toast, so no second one is shown here.
            if (updateCheckResult == UpdateCheckResult.Cancelled || updateCheckResult == UpdateCheckResult.Failed)
            {
                // User cancelled, or the update check/apply failed and already showed a toast
                return;
            }
            
            // If the update was already applied, skip the update check in LaunchGameClientWithCheckAsync
            var skipUpdateCheck = updateCheckResult == UpdateCheckResult.Updated;
            
            // Handle beta launch (no server/account needed)
            if (selectedClient.GameType == "beta")
            {
                // The beta branch uses neither server nor account, and skipUpdateCheck is not
                // passed on this path.
                var betaResult = await _gameClientService.LaunchBetaClientAsync(selectedClient);
                if (betaResult.Status == LaunchStatus.Success)
                {
                    _toastService.ShowToastCenterDown("Game Launched", $"Starting {selectedClient.ClientName}", ToastType.Success);
                }
                else
                {
                    _toastService.ShowToastCenterDown("Launch Failed", betaResult.Message ?? "Failed to launch beta client", ToastType.Error);
                }
                return;
            }
            
            // For non-beta clients, validate server selection
            if (selectedServer == null)
            {
                // Reached only for non-beta clients, after any update has already been applied.
                _toastService.ShowToastCenterDown("Launch Error", "Please select a server first.", ToastType.Error);
                return;
            }
            
            // With no account, the login window is shown and this method returns; the launch does
            // not resume here after the login closes.
            if (selectedAccount == null)
            {
                // No account selected - open Quick Login window
                Console.WriteLine("GameViewModel: No account selected, showing Quick Login");
                await LoginViewModel.ShowLoginAsync();
                return;
            }
            
            // For non-beta clients, need account with password
            try
            {
                // The password is fetched by the account's ServerId, or an empty string when that
                // is null, together with its username. A null or empty result sends the user to
                // login instead of launching.
                Console.WriteLine($"GameViewModel: Launching with account: {selectedAccount.Username}");
                
                // Look up password from credential store
                var password = await _credentialStore.GetPasswordAsync(selectedAccount.ServerId ?? string.Empty, selectedAccount.Username);
                if (string.IsNullOrEmpty(password))
                {
                    Console.WriteLine($"GameViewModel: Password not found for account, showing Quick Login");
                    _toastService.ShowToastCenterDown("Credentials Required", "Please enter your password.", ToastType.Info);
                    await LoginViewModel.ShowLoginAsync();
                    return;
                }
                
                // Create LoginInfo with username and retrieved password
                var credentials = new LoginInfo
                {
                    Username = selectedAccount.Username,
                    Key = password
                };
                
                // When this method has just patched, skipUpdateCheck is true so the service does
                // not check for updates a second time.
                var result = await _gameClientService.LaunchGameClientWithCheckAsync(selectedClient, LaunchOptions.QuickStart, credentials, skipUpdateCheck);
                if (result.Status == LaunchStatus.Success)
                {
                    _toastService.ShowToastCenterDown("Game Launched", $"Starting {selectedClient.ClientName} with {selectedAccount.Username}", ToastType.Success);
                }
                else
                {
                    _toastService.ShowToastCenterDown("Launch Failed", result.Message ?? "Failed to launch game", ToastType.Error);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the credential store or the launch service ends up here and
                // is shown to the user with its message.
                Console.WriteLine($"GameViewModel: Error launching game: {ex.Message}");
                _toastService.ShowToastCenterDown("Launch Failed", $"Failed to launch: {ex.Message}", ToastType.Error);
            }
        }

        /// <summary>
        /// Outcome of CheckAndApplyUpdatesAsync that LaunchGameAsync branches on. Cancelled and
        /// Failed stop the launch; the other two let it continue.
        /// </summary>
        private enum UpdateCheckResult
        {
            /// <summary>
            /// Returned for any pre-launch status other than Error or a usable UpdateRequired
            /// result.
            /// </summary>
            NoUpdateNeeded,
            /// <summary>
            /// The patch was applied, so the launch service may skip its own check.
            /// </summary>
            Updated,
            /// <summary>
            /// The user chose Cancel in the update prompt.
            /// </summary>
            Cancelled,
            /// <summary>
            /// Either patching threw or validation returned Error; a toast has already been shown
            /// in both cases.
            /// </summary>
            Failed
        }
        
        /// <summary>
        /// Checks for client updates and applies them if needed with user consent.
        /// </summary>
        /// <param name="client">The client to check for updates</param>
        /// <returns>UpdateCheckResult indicating what happened</returns>
        private async Task<UpdateCheckResult> CheckAndApplyUpdatesAsync(PrimalClient client)
        {
            Console.WriteLine($"GameViewModel: Checking for updates before launch...");
            
            // A single call to the launch service yields the status, the current version and any
            // available patch id that drive the branches below.
            var prelaunchResult = await _gameClientService.ValidatePreLaunchAsync(client);
            
            // Only an update-required result that comes with an available patch id counts as "update
            // required". Any other non-Error status falls through to NoUpdateNeeded.
            if (prelaunchResult.Status == LaunchStatus.UpdateRequired && 
                prelaunchResult.PatchIdAvailable != null)
            {
                // Update required
                var currentVersion = prelaunchResult.CurrentVersion ?? client.CurrentVersion;
                // The version shown falls back to the client's CurrentVersion when the validation
                // result does not carry one.
                Console.WriteLine($"GameViewModel: Update required - current: {currentVersion}, available: {prelaunchResult.PatchIdAvailable}");
                
                // Show Y/N prompt
                var userChoice = await _toastService.ShowUpdateRequiredPromptAsync(
                    client.ClientName ?? "Game Client",
                    currentVersion,
                    prelaunchResult.PatchIdAvailable.Value);
                
                // Any choice other than Cancel is treated as "update now".
                if (userChoice == UpdatePromptChoice.Cancel)
                {
                    // Nothing has been changed at this point, so returning needs no cleanup.
                    Console.WriteLine("GameViewModel: User cancelled launch");
                    return UpdateCheckResult.Cancelled;
                }
                
                // User chose to update now
                Console.WriteLine("GameViewModel: User chose to update now");
                
                // The fallback name keeps the progress toast calls matched on one non-null key.
                var clientName = client.ClientName ?? "Client";
                
                // Show non-intrusive "Updating" toast
                _toastService.StartInstallationProgress(clientName, null, $"Patching {client.GameType} clients");
                
                // Sessions of this game type are stopped before the patch is appended, which keeps
                // the stop-then-patch order. GameType is assumed non-null on this path.
                try
                {
                    // Stop all sessions for this game type before patching
                    await _gameClientService.StopSessionsByGameTypeAsync(client.GameType!);
                    
                    // The patch id comes from the validation result and the target from the
                    // client's game type. The third argument is passed as null.
                    await _softwareService.AppendPatchAsync(
                        prelaunchResult.PatchIdAvailable.Value,
                        client.GameType!,
                        null);
                    
                    // Only after both awaits succeed is the toast completed and Updated returned.
                    _toastService.CompleteInstallationProgress(clientName);
                    return UpdateCheckResult.Updated;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"GameViewModel: Update failed: {ex.Message}");
                    // The exception message goes to the progress toast instead of being rethrown,
                    // so the launch stops quietly.
                    _toastService.FailInstallationProgress(clientName, ex.Message);
                    return UpdateCheckResult.Failed;
                }
            }
            else if (prelaunchResult.Status == LaunchStatus.Error)
            {
                // Error checking for updates
                Console.WriteLine($"GameViewModel: Pre-launch validation error: {prelaunchResult.Message}");
                // A validation error blocks the launch; the message is put in the toast text
                // as-is, even when it is null.
                _toastService.ShowToastCenterDown("Update Check Failed", 
                    $"Could not verify client version: {prelaunchResult.Message}", ToastType.Error);
                return UpdateCheckResult.Failed;
            }
            
            // The launch then goes ahead, and LaunchGameAsync leaves skipUpdateCheck false for the
            // service call.
            return UpdateCheckResult.NoUpdateNeeded;
        }
    }
}
