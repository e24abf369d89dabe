/*
 * Backs the top navigation bar by building commands that open the settings, client and account
 * screens, show the About dialog, open external links, exit the launcher, and run the launcher's
 * own update cycle. An update moves through check, optional confirmation, download and install.
 * IsCheckingForUpdates, IsDownloadingUpdate, HasPendingUpdateNotDownloaded, IsUpdateReady and
 * IsInstallingUpdate record the current stage, and their setters raise notifications for the
 * derived text and enablement properties. The constructor starts an account load and an update
 * check without awaiting them, reloads accounts whenever a magic link is processed, and copies
 * launcher download percentages from the progress stream. The event handlers and that subscription
 * are added to Disposables, which holds their unhook actions.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Client.Services;
using TalroRio.Horizon.Client.ViewModels.About;
using TalroRio.Horizon.Client.ViewModels.Game;
using TalroRio.Horizon.Client.ViewModels.ManageAccounts;
using TalroRio.Horizon.Client.ViewModels.ManageClients;
using TalroRio.Horizon.Client.ViewModels.Settings;
using TalroRio.Horizon.Client.Views.About;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using TalroRio.Horizon.Domain.ServerModels;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace TalroRio.Horizon.Client.ViewModels.Main.Navigation;

public class TopBarViewModel : ViewModelBase
{
    public GameTypeViewModel GameTypeViewModel { get; }

    private readonly INavigationService _navigationService;
    private readonly SettingsViewModel _settingsViewModel;
    private readonly IServiceProvider _serviceProvider;
    private readonly IAccountService _accountService;
    private readonly IUpdateService _updateService;
    private readonly IToastService _toastService;
    private readonly IProgressService _progressService;
    private readonly ILauncherSettingsService _launcherSettingsService;
    private readonly IThemeService _themeService;
    /// <summary>
    /// Replaced wholesale on each load rather than edited in place, so the setter raises a change
    /// for the new collection.
    /// </summary>
    private ObservableCollection<PrimalAccount> _savedAccounts = new();

    public ObservableCollection<PrimalAccount> SavedAccounts
    {
        get => _savedAccounts;
        set => this.RaiseAndSetIfChanged(ref _savedAccounts, value);
    }

    private bool _isUpdateAvailable;
    public bool IsUpdateAvailable
    {
        get => _isUpdateAvailable;
        set => this.RaiseAndSetIfChanged(ref _isUpdateAvailable, value);
    }

    private bool _isUpdateReady;
    public bool IsUpdateReady
    {
        get => _isUpdateReady;
        set => this.RaiseAndSetIfChanged(ref _isUpdateReady, value);
    }

    private UpdateInfo? _pendingUpdate;
    public UpdateInfo? PendingUpdate
    {
        get => _pendingUpdate;
        set
        {
            this.RaiseAndSetIfChanged(ref _pendingUpdate, value);
            // Any non-null update also sets IsUpdateAvailable, so the two properties never
            // disagree.
            IsUpdateAvailable = value != null;
        }
    }

    /// <summary>
    /// File location returned by the download step. InstallUpdateAsync does nothing while it is
    /// null or empty, and a fresh check clears it.
    /// </summary>
    private string? _pendingUpdatePath;

    private bool _hasPendingUpdateNotDownloaded;
    public bool HasPendingUpdateNotDownloaded
    {
        get => _hasPendingUpdateNotDownloaded;
        set
        {
            this.RaiseAndSetIfChanged(ref _hasPendingUpdateNotDownloaded, value);
            // CheckForUpdatesText reads this flag to show the download prompt, so it must be
            // re-raised by hand.
            this.RaisePropertyChanged(nameof(CheckForUpdatesText));
        }
    }

    private bool _isCheckingForUpdates;
    public bool IsCheckingForUpdates
    {
        get => _isCheckingForUpdates;
        set
        {
            this.RaiseAndSetIfChanged(ref _isCheckingForUpdates, value);
            // The three derived properties read this flag but hold no state of their own. Without
            // these calls, bound buttons would keep stale text or enablement.
            this.RaisePropertyChanged(nameof(IsCheckingOrDownloading));
            this.RaisePropertyChanged(nameof(CanCheckForUpdates));
            this.RaisePropertyChanged(nameof(CheckForUpdatesText));
        }
    }

    private bool _isInstallingUpdate;
    public bool IsInstallingUpdate
    {
        get => _isInstallingUpdate;
        set => this.RaiseAndSetIfChanged(ref _isInstallingUpdate, value);
    }

    private bool _isDownloadingUpdate;
    public bool IsDownloadingUpdate
    {
        get => _isDownloadingUpdate;
        set
        {
            this.RaiseAndSetIfChanged(ref _isDownloadingUpdate, value);
            this.RaisePropertyChanged(nameof(IsCheckingOrDownloading));
            this.RaisePropertyChanged(nameof(CanCheckForUpdates));
            this.RaisePropertyChanged(nameof(CheckForUpdatesText));
        }
    }

    private float _downloadProgress;
    public float DownloadProgress
    {
        get => _downloadProgress;
        set => this.RaiseAndSetIfChanged(ref _downloadProgress, value);
    }

    /// <summary>
    /// F0 rounds to a whole number, so 42.6 shows as "Downloading update: 43%".
    /// </summary>
    public string DownloadProgressText => $"Downloading update: {DownloadProgress:F0}%";

    public bool IsCheckingOrDownloading => IsCheckingForUpdates || IsDownloadingUpdate;

    public bool CanCheckForUpdates => !IsCheckingOrDownloading;

    public string CheckForUpdatesText
    {
        get
        {
            // Priority order is downloading, then checking, then the pending-download prompt. For
            // example, a download that starts right after a check shows only "Downloading
            // update...".
            if (IsDownloadingUpdate)
                return "Downloading update...";
            if (IsCheckingForUpdates)
                return "Checking for updates...";
            return HasPendingUpdateNotDownloaded ? "Download available update" : "Check for Updates";
        }
    }

    private bool isPrimalTheme;
    public bool IsPrimalTheme
    {
        get => isPrimalTheme;
        set
        {
            // Unlike the other setters, this one assigns and raises without comparing, so
            // TopBarHeight is notified even when the value is unchanged.
            isPrimalTheme = value;
            this.RaisePropertyChanged(nameof(IsPrimalTheme));
            this.RaisePropertyChanged(nameof(TopBarHeight));
        }
    }
    /// <summary>
    /// The Primal theme gets a bar 150 units high; any other theme gets 70.
    /// </summary>
    public double TopBarHeight => IsPrimalTheme ? 150 : 70;

    public ReactiveCommand<Unit, Unit> OpenSettingsCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenAboutCommand { get; }
    public ReactiveCommand<Unit, Unit> ManageClientsCommand { get; }
    public ReactiveCommand<Unit, Unit> ManageAccountsCommand { get; }
    public ReactiveCommand<Unit, Unit> CheckForUpdatesCommand { get; }
    public ReactiveCommand<Unit, Unit> InstallUpdateCommand { get; }
    public ReactiveCommand<Unit, Unit> VisitWebCommand { get; }
    public ReactiveCommand<Unit, Unit> DiscordCommand { get; }
    public ReactiveCommand<Unit, Unit> ExitCommand { get; }
    public ReactiveCommand<Unit, Unit> StartTutorialCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenLauncherSettingsCommand { get; }
    public ReactiveCommand<Unit, Unit> LoginNewAccountCommand { get; }
    public ReactiveCommand<PrimalAccount, Unit> LogoutAccountCommand { get; }

    public TopBarViewModel(
        INavigationService navigationService,
        SettingsViewModel settingsViewModel,
        IServiceProvider serviceProvider,
        IAccountService accountService,
        IMagicLinkService magicLinkService,
        GameTypeViewModel gameTypeViewModel,
        IUpdateService updateService,
        IToastService toastService,
        ITutorialService tutorialService,
        IProgressService progressService,
        ILauncherSettingsService launcherSettingsService,
        IThemeService themeService)
    {
        _navigationService = navigationService;
        _settingsViewModel = settingsViewModel;
        _serviceProvider = serviceProvider;
        _accountService = accountService;
        _updateService = updateService;
        _toastService = toastService;
        _progressService = progressService;
        _launcherSettingsService = launcherSettingsService;
        GameTypeViewModel = gameTypeViewModel;
        _themeService = themeService;

        StartTutorialCommand = ReactiveCommand.Create(() => tutorialService.StartTutorial());

        OpenLauncherSettingsCommand = ReactiveCommand.Create(OpenLauncherSettings);

        OpenSettingsCommand = ReactiveCommand.Create(() =>
        {
            _navigationService.NavigateTo(_settingsViewModel);
        });

        OpenAboutCommand = ReactiveCommand.CreateFromTask(ShowAboutWindowAsync);

        ManageClientsCommand = ReactiveCommand.Create(OpenManageClients);

        ManageAccountsCommand = ReactiveCommand.Create(OpenManageAccounts);

        CheckForUpdatesCommand = ReactiveCommand.CreateFromTask(CheckForUpdatesAsync);
        // Enabled only after a download has finished and while no install is in progress. The
        // condition is re-evaluated whenever either flag changes.
        InstallUpdateCommand = ReactiveCommand.CreateFromTask(
            InstallUpdateAsync,
            this.WhenAnyValue(x => x.IsUpdateReady, x => x.IsInstallingUpdate,
                (ready, installing) => ready && !installing));
        VisitWebCommand = ReactiveCommand.Create(OpenWebsite);
        DiscordCommand = ReactiveCommand.Create(OpenDiscord);
        ExitCommand = ReactiveCommand.CreateFromTask(ExitApplicationAsync);

        LoginNewAccountCommand = ReactiveCommand.Create(() =>
        {
        });

        // The command runs until logout completes. Errors from it are logged here rather than
        // reaching the UI thread.
        LogoutAccountCommand = ReactiveCommand.CreateFromTask<PrimalAccount>(async account =>
        {
            try
            {
                await LogoutAccount(account);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"TopBarViewModel: Error logging out account: {ex.Message}");
            }
        });

        _themeService.ThemeChanged += OnThemeChange;
        // Applied once immediately, so IsPrimalTheme and TopBarHeight match the current theme
        // before any change event arrives.
        OnThemeChange(_themeService.CurrentTheme);

        // Not awaited, so the constructor returns while accounts load. SavedAccounts stays an
        // empty collection until the load assigns its result.
        LoadSavedAccountsAsync();

        // Also not awaited. A user-triggered check that starts while this one runs returns early
        // through the guard in CheckForUpdatesAsync.
        CheckForUpdatesAsync();

        // Kept in a local so the same delegate instance can be unsubscribed in the disposal action
        // below. The bool argument is ignored.
        Action<bool> magicLinkHandler = async (_) =>
        {
            try
            {
                await LoadSavedAccountsAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"TopBarViewModel: Error reloading accounts: {ex.Message}");
            }
        };
        magicLinkService.OnMagicLinkProcessed += magicLinkHandler;

        var subscription = _progressService.ProgressUpdates.Subscribe(progress =>
        {
            // The progress stream is shared, so it is filtered by operation name,
            // case-insensitively, and only launcher operations move this bar. DownloadProgressText
            // is computed, so it has to be raised by hand.
            if (progress.Operation.Contains("Launcher", StringComparison.OrdinalIgnoreCase))
            {
                DownloadProgress = progress.PercentComplete;
                this.RaisePropertyChanged(nameof(DownloadProgressText));
            }
        });

        this.Disposables.Add(Disposable.Create(() =>
        {
            magicLinkService.OnMagicLinkProcessed -= magicLinkHandler;
            _themeService.ThemeChanged -= OnThemeChange;
        }));
        this.Disposables.Add(subscription);
    }

    private void OnThemeChange(AppTheme theme)
    {
        IsPrimalTheme = theme == AppTheme.PrimalOG;
    }

    private void OpenLauncherSettings()
    {
        // Resolved from the container on every call, so whether a new instance is created depends
        // on how it is registered.
        var launcherSettingsViewModel = _serviceProvider.GetRequiredService<LauncherSettingsViewModel>();
        _navigationService.NavigateTo(launcherSettingsViewModel);
    }

    private void OpenManageClients()
    {
        var manageClientsViewModel = _serviceProvider.GetRequiredService<ManageClientsViewModel>();
        _navigationService.NavigateTo(manageClientsViewModel);
    }

    private void OpenManageAccounts()
    {
        var manageAccountsViewModel = _serviceProvider.GetRequiredService<ManageAccountsViewModel>();
        _navigationService.NavigateTo(manageAccountsViewModel);
    }

    private async Task ShowAboutWindowAsync()
    {
        try
        {
            // Only a desktop lifetime has a MainWindow to own the modal dialog. Under any other
            // lifetime, the command completes without showing anything.
            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                var newsService = _serviceProvider.GetRequiredService<INewsService>();
                var aboutViewModel = new AboutViewModel(newsService);
                var aboutWindow = new AboutWindow(aboutViewModel);
                // Awaiting ShowDialog keeps OpenAboutCommand executing until the dialog closes.
                await aboutWindow.ShowDialog(desktop.MainWindow!);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"TopBarViewModel: Error showing About window: {ex.Message}");
        }
    }

    private async Task CheckForUpdatesAsync()
    {
        // Guards against re-entry: a call made while a check or download is running does nothing.
        if (IsCheckingForUpdates || IsDownloadingUpdate)
            return;

        try
        {
            // If the user earlier chose "Later", the same button downloads the known update
            // instead of checking again.
            if (HasPendingUpdateNotDownloaded && PendingUpdate != null)
            {
                await DownloadPendingUpdateAsync(PendingUpdate);
                return;
            }

            // Clears the results of any earlier check before querying, so a stale ready state or
            // path cannot carry over.
            IsCheckingForUpdates = true;
            IsUpdateReady = false;
            _pendingUpdatePath = null;
            DownloadProgress = 0;
            HasPendingUpdateNotDownloaded = false;

            UpdateInfo? updateInfo = await _updateService.CheckForUpdatesAsync();

            // A null result means no update. Assigning it clears IsUpdateAvailable, and the method
            // then falls through to the finally block.
            PendingUpdate = updateInfo;

            if (updateInfo != null)
            {
                // Cleared before the download or prompt, so the button text and CanCheckForUpdates
                // move on from the checking stage.
                IsCheckingForUpdates = false;

                if (_launcherSettingsService.Settings.AutoDownloadUpdates)
                {
                    await DownloadPendingUpdateAsync(updateInfo);
                }
                else
                {
                    var confirmation = await _toastService.ShowConfirmationToastAsync(
                        "Update Available",
                        $"Version {updateInfo.Version} is available. Download now?",
                        "Download",
                        "Later"
                    );

                    // A null result from the confirmation toast counts as declined, the same as
                    // choosing "Later".
                    if (confirmation?.Confirmed == true)
                    {
                        await DownloadPendingUpdateAsync(updateInfo);
                    }
                    else
                    {
                        // The update stays in PendingUpdate, and this flag turns the button into
                        // "Download available update" for a later retry.
                        HasPendingUpdateNotDownloaded = true;
                        _toastService.ShowToast(
                            "Update Available",
                            $"Version {updateInfo.Version} is available. Click 'Download available update' when ready.",
                            ToastType.Info
                        );
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"TopBarViewModel: Error checking for updates: {ex.Message}");
        }
        finally
        {
            // Runs on success, on failure and on the early return above, so the checking state
            // never stays stuck on.
            IsCheckingForUpdates = false;
        }
    }

    private async Task DownloadPendingUpdateAsync(UpdateInfo updateInfo)
    {
        IsDownloadingUpdate = true;
        // Cleared at the start so the button leaves its download prompt while the download runs.
        HasPendingUpdateNotDownloaded = false;

        try
        {
            _pendingUpdatePath = await _updateService.DownloadUpdateAsync(updateInfo);
            // Only a download that succeeds enables InstallUpdateCommand, through this flag and
            // the stored path.
            IsUpdateReady = true;

            _toastService.ShowToast(
                "Update Ready",
                $"Version {updateInfo.Version} is ready to install",
                ToastType.Success
            );
        }
        catch (Exception ex)
        {
            Console.WriteLine($"TopBarViewModel: Error downloading update: {ex.Message}");
            _toastService.ShowToast(
                "Download Failed",
                $"Failed to download update: {ex.Message}",
                ToastType.Error
            );
            // A failed download returns to the pending state, so the user can retry through the
            // same button.
            HasPendingUpdateNotDownloaded = true;
        }
        finally
        {
            IsDownloadingUpdate = false;
        }
    }

    private async Task InstallUpdateAsync()
    {
        // Nothing can be installed until a download has produced a path. This check also blocks
        // overlapping installs.
        if (PendingUpdate == null || IsInstallingUpdate || string.IsNullOrEmpty(_pendingUpdatePath))
            return;

        string updateName = $"Launcher v{PendingUpdate.Version}";

        try
        {
            IsInstallingUpdate = true;

            // The progress toast is started and then completed before ApplyUpdateAsync runs, with
            // pauses of 300 ms and 500 ms between the steps.
            _toastService.StartInstallationProgress(updateName, title: $"Installing Launcher v{PendingUpdate.Version}");

            await Task.Delay(300);

            _toastService.CompleteInstallationProgress(updateName);

            await Task.Delay(500);

            await _updateService.ApplyUpdateAsync(_pendingUpdatePath);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"TopBarViewModel: Error installing update: {ex.Message}");
            _toastService.FailInstallationProgress(updateName, ex.Message);
            // Reset only on failure. After a successful apply, the flag stays set and
            // InstallUpdateCommand stays disabled.
            IsInstallingUpdate = false;
        }
    }

    private void OpenWebsite()
    {
        try
        {
            var url = "https://launcher-site.example";
            // Shell execution hands the URL to the system's default handler. Any failure is only
            // logged.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine($"TopBarViewModel: Error opening website: {ex.Message}");
        }
    }

    private void OpenDiscord()
    {
        try
        {
            var url = "https://discord.com/invite/INVITE_CODE";
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine($"TopBarViewModel: Error opening Discord: {ex.Message}");
        }
    }


    private async Task ExitApplicationAsync()
    {
        // Resolved through the static App.Services. If the provider or the service is absent, the
        // exit goes ahead without a prompt.
        var gameSessionService = App.Services?.GetService<IGameSessionService>();

        if (gameSessionService != null && gameSessionService.IsGameRunning)
        {
            var sessions = gameSessionService.ActiveSessions;
            var sessionCount = sessions.Count;
            // Sessions whose client has no name are listed as "Unknown".
            var clientNames = string.Join(", ", sessions.Select(s => s.Client?.ClientName ?? "Unknown"));

            // The singular message names the client. Three sessions give "You have 3 game clients
            // running. Close the launcher anyway?".
            string message = sessionCount == 1
                ? $"You have a game client running ({clientNames}). Close the launcher anyway?"
                : $"You have {sessionCount} game clients running. Close the launcher anyway?";

            var confirmResult = await _toastService.ShowConfirmationToastAsync(
                "Game Running",
                message,
                "Close Launcher",
                "Cancel"
            );

            // Anything other than an explicit confirmation, including a null result, cancels the
            // exit.
            if (confirmResult?.Confirmed != true)
            {
                return;
            }
        }

        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // TryShutdown lets the desktop lifetime carry out the shutdown. Under any other
            // lifetime, nothing happens.
            desktop.TryShutdown();
        }
    }

    public async Task LoadSavedAccountsAsync()
    {
        var accounts = await _accountService.GetAccountsAsync();
        // Building a new collection raises a single SavedAccounts change instead of one event per
        // item.
        SavedAccounts = new ObservableCollection<PrimalAccount>(accounts);
    }

    private async Task LogoutAccount(PrimalAccount account)
    {
        await _accountService.DeleteAccountAsync(account);
        // The reload is started without awaiting, so the logout command can finish before
        // SavedAccounts reflects the deletion.
        LoadSavedAccountsAsync();
    }
}
