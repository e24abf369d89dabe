/*
 * Bootstraps the application and runs its lifecycle. Initialize loads XAML and reads
 * appsettings.json. It then registers the services of each layer into one container, exposed
 * through the static Services property, applies the saved theme and subscribes to later theme
 * changes. OnFrameworkInitializationCompleted, on the desktop, wires forwarded arguments, platform
 * configuration, the auto-update manager and the shutdown handlers, and builds the main window. It
 * defers setup, tutorial, session discovery, server loading, beta cleanup and favorites validation
 * to the window's first Opened event, in that order. Shutdown runs at most once: it disposes
 * services, may delete stored credentials and apply a pending update, then removes temp update
 * files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Styling;
using Message.Avalonia;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Application.Extensions;
using TalroRio.Horizon.Client.Extensions;
using TalroRio.Horizon.Client.ViewModels.Setup;
using TalroRio.Horizon.Client.Views;
using TalroRio.Horizon.Client.Views.Main;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using TalroRio.Horizon.Domain.ServerModels;
using TalroRio.Horizon.Infrastructure.Extensions;

namespace TalroRio.Horizon.Client;

public class App : Avalonia.Application
{
    /// <summary>
    /// Launch arguments, an empty array when built through the parameterless constructor;
    /// registered in the container under the key "args" and replayed through OnArgumentsReceived at
    /// startup.
    /// </summary>
    private readonly string[] _args;
    /// <summary>
    /// Set only by the two-argument constructor, and registered in the container only when
    /// non-null, which is what lets OnFrameworkInitializationCompleted find it and subscribe to
    /// forwarded arguments.
    /// </summary>
    private readonly ISingleInstanceService _singleInstanceService;
    /// <summary>
    /// Assigned only on the desktop path; shutdown reads it to apply a pending update and to stop
    /// the manager.
    /// </summary>
    private IAutoUpdateManager _autoUpdateManager;
    private IThemeService _themeService;
    /// <summary>
    /// The custom theme dictionary currently merged into Resources, kept so ApplyTheme can remove
    /// it before adding another; it is null under Light, Dark or any theme without a resource file.
    /// </summary>
    private ResourceInclude _currentCustomTheme;

    /// <summary>
    /// Built once in Initialize and static so the static helpers below can resolve services; it is
    /// null until then, which is why later code reaches it through Services?.
    /// </summary>
    public static IServiceProvider Services { get; private set; }
    public static IConfiguration Configuration { get; private set; }
    /// <summary>
    /// Shared guard for OnShutdownRequested, which is reached from both ShutdownRequested and Exit,
    /// so the sequence runs once.
    /// </summary>
    private static bool _shutdownStarted;
    
    /// <summary>
    /// Null when the running Avalonia application is not an App instance.
    /// </summary>
    public new static App Current => Avalonia.Application.Current as App;

    public App(string[] args)
    {
        _args = args;
    }

    public App(string[] args, ISingleInstanceService singleInstanceService)
    {
        _args = args;
        _singleInstanceService = singleInstanceService;
    }

    /// <summary>
    /// Delegates with an empty array so _args is never null and _args.Length is always safe to
    /// read.
    /// </summary>
    public App() : this([])
    {
    }

    /// <summary>
    /// Timings are collected into steps and logged only after the provider is built, because the
    /// logging service itself comes from the container.
    /// </summary>
    public override void Initialize()
    {
        var initSw = System.Diagnostics.Stopwatch.StartNew();
        var steps = new List<(string Name, double Ms)>();

        var sw = System.Diagnostics.Stopwatch.StartNew();
        AvaloniaXamlLoader.Load(this);
        sw.Stop();
        steps.Add(("AvaloniaXamlLoader.Load", sw.Elapsed.TotalMilliseconds));

        sw.Restart();
        // With optional set to false, a missing appsettings.json throws here and Initialize fails;
        // reloadOnChange lets values refresh while running.
        Configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
            .Build();
        sw.Stop();
        steps.Add(("ConfigurationBuilder.Build", sw.Elapsed.TotalMilliseconds));

        sw.Restart();
        var serviceCollection = new ServiceCollection();
        serviceCollection
            .AddSingleton(Configuration)
            .AddKeyedSingleton("args", _args);
        sw.Stop();
        steps.Add(("ServiceCollection bootstrap", sw.Elapsed.TotalMilliseconds));

        sw.Restart();
        // Layers register in a fixed order: application, infrastructure, client, then view models;
        // infrastructure is the only one that receives the configuration.
        serviceCollection.AddApplicationServices();
        sw.Stop();
        steps.Add(("AddApplicationServices", sw.Elapsed.TotalMilliseconds));

        sw.Restart();
        serviceCollection.AddInfrastructureServices(Configuration);
        sw.Stop();
        steps.Add(("AddInfrastructureServices", sw.Elapsed.TotalMilliseconds));

        sw.Restart();
        serviceCollection.AddClientServices();
        sw.Stop();
        steps.Add(("AddClientServices", sw.Elapsed.TotalMilliseconds));

        sw.Restart();
        serviceCollection.AddViewModels();
        sw.Stop();
        steps.Add(("AddViewModels", sw.Elapsed.TotalMilliseconds));

        // Registered after the layer extensions; with this container, if any extension also
        // registered ISingleInstanceService, GetService returns this later instance. This step is
        // not timed.
        if (_singleInstanceService != null)
        {
            serviceCollection.AddSingleton(_singleInstanceService);
        }

        sw.Restart();
        // Anything added to serviceCollection after this line is not visible through Services.
        Services = serviceCollection.BuildServiceProvider();
        sw.Stop();
        steps.Add(("BuildServiceProvider", sw.Elapsed.TotalMilliseconds));

        // GetRequiredService throws if no logging service was registered, which aborts Initialize.
        var logger = Services.GetRequiredService<ILoggingService>();
        logger.LogInfo("APP", "Application services initialized");
        logger.LogInfo("APP", $"Config loaded from: {AppContext.BaseDirectory}");

        foreach (var (name, ms) in steps)
        {
            logger.LogDebug("STARTUP", $"Initialize: {name} = {ms:F1} ms");
        }

        // The theme can only be loaded once the container exists, and it is applied before any
        // window is created.
        sw.Restart();
        _themeService = Services.GetRequiredService<IThemeService>();
        var savedTheme = _themeService.LoadSavedTheme();
        ApplyTheme(savedTheme);
        sw.Stop();
        logger.LogDebug("STARTUP", $"Initialize: ThemeService load + apply = {sw.Elapsed.TotalMilliseconds:F1} ms");

        // Subscribed after the initial apply, so the saved theme is applied once here and later
        // changes go through OnThemeChanged.
        _themeService.ThemeChanged += OnThemeChanged;

        initSw.Stop();
        // The extra step is the timed theme load, which is not in the list: the eight list entries
        // plus the theme give "across 9 measured steps".
        logger.LogDebug("STARTUP", $"Initialize() TOTAL = {initSw.Elapsed.TotalMilliseconds:F1} ms " +
                                    $"(across {steps.Count + 1} measured steps)");
        // ProcessStart can be null, in which case the wall-clock line is skipped.
        if (Helpers.StartupTimings.ProcessStart != null)
        {
            logger.LogDebug("STARTUP", $"Wall-clock since process start (end of Initialize) = {Helpers.StartupTimings.ProcessStart.Elapsed.TotalMilliseconds:F1} ms");
        }
    }

    private void OnThemeChanged(AppTheme theme)
    {
        ApplyTheme(theme);
    }

    /// <summary>
    /// Resolves the logger with Services?. and GetService, so a call made before the container
    /// exists still applies the theme and just logs nothing.
    /// </summary>
    public void ApplyTheme(AppTheme theme)
    {
        var logger = Services?.GetService<ILoggingService>();
        logger?.LogInfo("APP", $"Applying theme: {theme}");

        // Remove previous custom theme resources
        if (_currentCustomTheme != null)
        {
            // Removing the previous dictionary first keeps at most one custom theme merged;
            // otherwise switching from Forest to Oled would leave both sets of resources in place.
            Resources.MergedDictionaries.Remove(_currentCustomTheme);
            _currentCustomTheme = null;
        }

        // Light and Dark only set the base variant and return without loading any custom
        // dictionary.
        if (theme == AppTheme.Light)
        {
            RequestedThemeVariant = Avalonia.Styling.ThemeVariant.Light;
            return;
        }

        if (theme == AppTheme.Dark)
        {
            RequestedThemeVariant = Avalonia.Styling.ThemeVariant.Dark;
            return;
        }

        // Determine the base FluentTheme variant
        RequestedThemeVariant = IsLightBasedTheme(theme)
            ? Avalonia.Styling.ThemeVariant.Light
            : Avalonia.Styling.ThemeVariant.Dark;

        // Load custom theme resources
        var themeUri = GetCustomThemeUri(theme);
        // A theme with no mapped URI still gets its base variant, just no extra resources.
        if (themeUri != null)
        {
            try
            {
                // The assembly base URI lets relative references inside the theme file resolve;
                // Source itself is an absolute avares URI.
                _currentCustomTheme = new ResourceInclude(new Uri("avares://TalroRio.Horizon.Client/")) { Source = themeUri };
                Resources.MergedDictionaries.Add(_currentCustomTheme);
                logger?.LogInfo("APP", $"Loaded custom theme resources from: {themeUri}");
            }
            catch (Exception ex)
            {
                logger?.LogError("APP", $"Failed to load custom theme: {ex.Message}", ex);
                // On a load failure the base variant falls back to Dark, so a failed EtherealLight
                // ends up dark rather than light.
                RequestedThemeVariant = Avalonia.Styling.ThemeVariant.Dark;
            }
        }
    }

    /// <summary>
    /// Maps each custom theme to an AXAML file inside this assembly; any other value, including
    /// Light and Dark, yields null.
    /// </summary>
    private static Uri GetCustomThemeUri(AppTheme theme) => theme switch
    {
        AppTheme.ConquerClassic  => new Uri("avares://TalroRio.Horizon.Client/Resources/Themes/ConquerClassicTheme.axaml"),
        AppTheme.MidnightBlue    => new Uri("avares://TalroRio.Horizon.Client/Resources/Themes/MidnightBlueTheme.axaml"),
        AppTheme.Forest          => new Uri("avares://TalroRio.Horizon.Client/Resources/Themes/ForestTheme.axaml"),
        AppTheme.Oled            => new Uri("avares://TalroRio.Horizon.Client/Resources/Themes/OledTheme.axaml"),
        AppTheme.Frappe          => new Uri("avares://TalroRio.Horizon.Client/Resources/Themes/FrappeTheme.axaml"),
        AppTheme.EtherealLight   => new Uri("avares://TalroRio.Horizon.Client/Resources/Themes/EtherealLightTheme.axaml"),
        AppTheme.PrimalOG        => new Uri("avares://TalroRio.Horizon.Client/Resources/Themes/PrimalOGTheme.axaml"),
        _ => null
    };

    /// <summary>
    /// Decides the base variant for custom themes: only EtherealLight is light-based, and every
    /// other value renders on Dark.
    /// </summary>
    private static bool IsLightBasedTheme(AppTheme theme) => theme switch
    {
        AppTheme.EtherealLight => true,
        _ => false
    };

    /// <summary>
    /// On the desktop the synchronous part wires services and builds the window, while slow I/O
    /// waits for the window's Opened event so the UI appears first; single-view only sets MainView.
    /// </summary>
    public override void OnFrameworkInitializationCompleted()
    {
        var logger = Services?.GetRequiredService<ILoggingService>();
        logger?.LogInfo("APP", "Framework initialization started");

        var totalSw = System.Diagnostics.Stopwatch.StartNew();
        var stepSw = new System.Diagnostics.Stopwatch();

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            logger?.LogInfo("APP", "Desktop application mode");
            stepSw.Restart();
            // Subscribing lets arguments sent by later launches reach this running instance.
            var singleInstanceService = Services?.GetService<ISingleInstanceService>();
            if (singleInstanceService != null)
            {
                logger?.LogDebug("APP", "Single instance service configured");
                singleInstanceService.ArgumentsReceived += OnArgumentsReceived;
            }
            stepSw.Stop();
            logger?.LogDebug("STARTUP", $"OnFrameworkInit: SingleInstance hookup = {stepSw.Elapsed.TotalMilliseconds:F1} ms");


            stepSw.Restart();
            // Startup arguments go through the same handler as forwarded ones, so a link passed on
            // first launch is processed the same way as one sent to a running instance.
            if (_args.Length > 0)
            {
                logger?.LogInfo("APP", $"Processing initial startup arguments: {_args.Length} argument(s)");
                OnArgumentsReceived(_args);
            }
            stepSw.Stop();
            logger?.LogDebug("STARTUP", $"OnFrameworkInit: Initial args processing = {stepSw.Elapsed.TotalMilliseconds:F1} ms");


            stepSw.Restart();
            var platformConfigService = Services?.GetRequiredService<IPlatformConfigurationService>();
            // Configure is skipped whenever IsConfigured already reports true.
            if (platformConfigService != null && !platformConfigService.IsConfigured())
            {
                logger?.LogInfo("APP", "Configuring platform services");
                platformConfigService.Configure();
            }
            stepSw.Stop();
            logger?.LogDebug("STARTUP", $"OnFrameworkInit: PlatformConfigurationService = {stepSw.Elapsed.TotalMilliseconds:F1} ms");


            stepSw.Restart();
            // Kept in the field because shutdown needs the same manager to apply a pending update
            // and stop it.
            _autoUpdateManager = Services?.GetRequiredService<IAutoUpdateManager>();
            if (_autoUpdateManager != null)
            {
                logger?.LogInfo("APP", "Starting auto-update manager");
                _autoUpdateManager.Start();
                _autoUpdateManager.UpdateAvailable += OnUpdateAvailable;
                _autoUpdateManager.UpdateError += OnUpdateError;
            }
            stepSw.Stop();
            logger?.LogDebug("STARTUP", $"OnFrameworkInit: AutoUpdateManager start = {stepSw.Elapsed.TotalMilliseconds:F1} ms");

            // ShutdownRequested and Exit both route to OnShutdownRequested; the _shutdownStarted
            // guard makes the second call return early.
            desktop.ShutdownRequested += OnShutdownRequested;
            // Closing the main window ends through Shutdown(), which raises only Exit, not ShutdownRequested.
            desktop.Exit += (s, _) => OnShutdownRequested(s, new ShutdownRequestedEventArgs());

            stepSw.Restart();
            // These crash-log markers bracket window construction, so a crash can be placed before
            // or after it.
            TalroRio.Horizon.Client.Helpers.CrashLogger.Write("Constructing MainWindow");
            var mainWindow = new MainWindow
            {
                DataContext = Services?.GetRequiredService<ViewModels.Main.MainViewModel>()
            };
            TalroRio.Horizon.Client.Helpers.CrashLogger.Write("MainWindow constructed; assigning to desktop.MainWindow");
            desktop.MainWindow = mainWindow;
            stepSw.Stop();
            logger?.LogDebug("STARTUP", $"OnFrameworkInit: MainWindow + MainViewModel construction = {stepSw.Elapsed.TotalMilliseconds:F1} ms");

            // Captured by the handler below and set on the first run, so later Opened events skip
            // the work.
            var postShowStarted = false;
            // The steps are awaited in order: servers load before beta cleanup and favorites
            // validation, and both of those read IStateService.Servers. Each helper catches its
            // own exceptions, so one failing step does not stop the next.
            mainWindow.Opened += async (sender, args) =>
            {
                // Opened comes again each time the window is shown from the tray; this work runs once.
                if (postShowStarted) return;
                postShowStarted = true;
                var openedTotalSw = System.Diagnostics.Stopwatch.StartNew();
                var openedStepSw = new System.Diagnostics.Stopwatch();
                logger?.LogDebug("STARTUP", "MainWindow.Opened: post-show async work begin");

                openedStepSw.Restart();
                var firstStartupViewModel = Services?.GetService<FirstStartupViewModel>();
                // The setup view shows only when ShouldShow reports true, after a 300 ms pause
                // once the window is open.
                if (firstStartupViewModel != null && firstStartupViewModel.ShouldShow())
                {
                    logger?.LogInfo("APP", "First launch detected - showing initial setup");
                    await System.Threading.Tasks.Task.Delay(300);
                    // The TaskCompletionSource turns the SetupCompleted event into something
                    // awaitable. The local handler unsubscribes itself, then completes the task,
                    // so every later step waits until setup finishes.
                    var tcs = new System.Threading.Tasks.TaskCompletionSource();
                    firstStartupViewModel.SetupCompleted += OnSetupCompleted;
                    firstStartupViewModel.Show();
                    await tcs.Task;
                    logger?.LogInfo("APP", "Initial setup completed");
                    void OnSetupCompleted()
                    {
                        firstStartupViewModel.SetupCompleted -= OnSetupCompleted;
                        tcs.SetResult();
                    }
                }
                openedStepSw.Stop();
                logger?.LogDebug("STARTUP", $"MainWindow.Opened: FirstStartup check = {openedStepSw.Elapsed.TotalMilliseconds:F1} ms");

                openedStepSw.Restart();
                var tutorialService = Services?.GetRequiredService<ITutorialService>();
                // Checked only after setup finishes; when it applies, the tutorial starts after a
                // 500 ms pause.
                if (tutorialService != null && await tutorialService.ShouldShowTutorialAsync())
                {
                    logger?.LogInfo("APP", "First launch detected - starting tutorial");
                    await System.Threading.Tasks.Task.Delay(500);
                    tutorialService.StartTutorial();
                }
                openedStepSw.Stop();
                logger?.LogDebug("STARTUP", $"MainWindow.Opened: Tutorial check = {openedStepSw.Elapsed.TotalMilliseconds:F1} ms");

                openedStepSw.Restart();
                await DiscoverExistingGameSessionsAsync();
                openedStepSw.Stop();
                logger?.LogDebug("STARTUP", $"MainWindow.Opened: DiscoverExistingGameSessions = {openedStepSw.Elapsed.TotalMilliseconds:F1} ms");

                openedStepSw.Restart();
                await LoadServersAsync();
                openedStepSw.Stop();
                logger?.LogDebug("STARTUP", $"MainWindow.Opened: LoadServers = {openedStepSw.Elapsed.TotalMilliseconds:F1} ms");

                openedStepSw.Restart();
                await CleanupStaleBetaClientsAsync();
                openedStepSw.Stop();
                logger?.LogDebug("STARTUP", $"MainWindow.Opened: CleanupStaleBetaClients = {openedStepSw.Elapsed.TotalMilliseconds:F1} ms");

                openedStepSw.Restart();
                await ValidateFavoritesOnStartupAsync();
                openedStepSw.Stop();
                logger?.LogDebug("STARTUP", $"MainWindow.Opened: ValidateFavorites = {openedStepSw.Elapsed.TotalMilliseconds:F1} ms");

                openedTotalSw.Stop();
                logger?.LogDebug("STARTUP", $"MainWindow.Opened: post-show async work TOTAL = {openedTotalSw.Elapsed.TotalMilliseconds:F1} ms");

                if (Helpers.StartupTimings.ProcessStart != null)
                {
                    // Stopping ProcessStart here fixes the total launch time at the end of the
                    // post-show work, so later reads of Elapsed return this value.
                    Helpers.StartupTimings.ProcessStart.Stop();
                    logger?.LogInfo("STARTUP", $"Total launch time (process start → main view ready) = {Helpers.StartupTimings.ProcessStart.Elapsed.TotalMilliseconds:F1} ms");
                }
            };
        }
        else if (ApplicationLifetime is ISingleViewApplicationLifetime singleViewPlatform)
        {
            logger?.LogInfo("APP", "Single view application mode");
            // Single-view gets only the view and its view model: no single-instance, update,
            // shutdown or post-show wiring.
            singleViewPlatform.MainView = new MainView
            {
                DataContext = Services?.GetRequiredService<ViewModels.Main.MainViewModel>()
            };
        }

        TalroRio.Horizon.Client.Helpers.CrashLogger.Write("Calling base.OnFrameworkInitializationCompleted()");
        // Called after MainWindow is assigned, so the base class sees the window already set.
        base.OnFrameworkInitializationCompleted();
        TalroRio.Horizon.Client.Helpers.CrashLogger.Write("base.OnFrameworkInitializationCompleted() returned");

        totalSw.Stop();
        logger?.LogDebug("STARTUP", $"OnFrameworkInitializationCompleted() TOTAL (sync portion) = {totalSw.Elapsed.TotalMilliseconds:F1} ms " +
                                    "(post-show async work runs separately on MainWindow.Opened)");
        if (Helpers.StartupTimings.ProcessStart != null)
        {
            logger?.LogDebug("STARTUP", $"Wall-clock since process start (end of OnFrameworkInit sync) = {Helpers.StartupTimings.ProcessStart.Elapsed.TotalMilliseconds:F1} ms");
        }
    }

    /// <summary>
    /// Each dispose and cleanup step sits in its own try block and logs failures as warnings, so a
    /// failure there does not stop the steps that follow.
    /// </summary>
    private void OnShutdownRequested(object sender, ShutdownRequestedEventArgs e)
    {
        if (_shutdownStarted)
        {
            Services?.GetService<ILoggingService>()?.LogDebug("APP", "Shutdown already in progress, skipping");
            return;
        }
        // Set before any work, so a re-entrant call that arrives during this sequence returns at
        // the guard.
        _shutdownStarted = true;

        var logger = Services?.GetService<ILoggingService>();
        logger?.LogInfo("APP", "Application shutdown requested");
        logger?.LogDebug("APP", "=== SHUTDOWN SEQUENCE START ===");

        try
        {
            logger?.LogDebug("APP", "Step 1: Disposing tray icon service");
            (Services?.GetService<ITrayIconService>() as IDisposable)?.Dispose();
            logger?.LogInfo("APP", "Tray icon service disposed");
        }
        catch (Exception ex)
        {
            logger?.LogWarning("APP", "Error disposing tray icon service (non-fatal): " + ex.Message);
        }

        // Comparing to true treats a missing settings service as Shared PC Mode off.
        if (Services?.GetService<ILauncherSettingsService>()?.Settings.SharedPCMode == true)
        {
            logger?.LogDebug("APP", "Step 2: Deleting credentials (Shared PC Mode)");
            logger?.LogInfo("APP", "Shared PC Mode enabled - deleting credentials");
            DeleteCredentialsFile(logger);
        }
        else
        {
            logger?.LogDebug("APP", "Step 2: Skipped (Shared PC Mode not enabled)");
        }

        // A pending update is applied here only under the OnClose strategy; with any other
        // strategy it is left pending.
        if (_autoUpdateManager != null && _autoUpdateManager.HasPendingUpdate())
        {
            if (_autoUpdateManager.Settings.Strategy == UpdateStrategy.OnClose)
            {
                logger?.LogDebug("APP", "Step 3: Applying pending update on close");
                logger?.LogInfo("APP", "Applying pending update on close");
                // Waited for off the UI thread: the cleanup below would delete the update's files.
                System.Threading.Tasks.Task.Run(_autoUpdateManager.ApplyPendingUpdateAsync).Wait();
            }
            else
            {
                logger?.LogDebug("APP", "Step 3: Skipped (update strategy is not OnClose)");
            }
        }
        else
        {
            logger?.LogDebug("APP", "Step 3: Skipped (no pending update)");
        }

        logger?.LogDebug("APP", "Step 4: Stopping auto-update manager");
        // Stopped only after any pending update has been applied.
        _autoUpdateManager?.Stop();

        logger?.LogDebug("APP", "Step 5: Stopping server status monitoring");
        Services?.GetService<IServerStatusService>()?.Stop();

        try
        {
            logger?.LogDebug("APP", "Step 5b: Disposing game session service");
            if (Services?.GetService<IGameSessionService>() is IDisposable gameDisp)
            {
                gameDisp.Dispose();
                logger?.LogInfo("APP", "Game session service disposed");
            }
        }
        catch (Exception ex)
        {
            logger?.LogWarning("APP", "Error disposing game session service (non-fatal): " + ex.Message);
        }

        try
        {
            logger?.LogDebug("APP", "Step 6: Cleaning up temp update files");
            // Runs last so any update applied above has already used its files.
            Services?.GetService<IUpdateService>()?.CleanupTempFiles();
        }
        catch (Exception ex)
        {
            logger?.LogWarning("APP", "Error cleaning up temp files (non-fatal): " + ex.Message);
        }

        logger?.LogDebug("APP", "=== SHUTDOWN SEQUENCE COMPLETE ===");
    }

    /// <summary>
    /// Always logs the version; a toast is shown only when a toast service is registered.
    /// </summary>
    private void OnUpdateAvailable(UpdateInfo updateInfo)
    {
        var logger = Services?.GetRequiredService<ILoggingService>();
        var toastService = Services?.GetService<IToastService>();

        logger?.LogInfo("APP", "Update available: " + updateInfo.Version);

        if (toastService != null)
        {
            toastService.ShowToast("Update Available", 
                "Version " + updateInfo.Version + " is available for download.", 
                ToastType.Info);
        }
    }

    /// <summary>
    /// Logs the exception with its stack and, if a toast service is registered, shows the message
    /// as an error toast.
    /// </summary>
    private void OnUpdateError(Exception ex)
    {
        var logger = Services?.GetRequiredService<ILoggingService>();
        var toastService = Services?.GetService<IToastService>();

        logger?.LogError("APP", "Update error: " + ex.Message, ex);

        if (toastService != null)
        {
            toastService.ShowToast("Update Error", 
                "Failed to check for updates: " + ex.Message, 
                ToastType.Error);
        }
    }

    private void OnArgumentsReceived(string[] args)
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var logger = Services?.GetRequiredService<ILoggingService>();
            var magicLinkService = Services?.GetRequiredService<IMagicLinkService>();

            logger?.LogInfo("APP", $"Args received: {args.Length} argument(s)");

            // Posting to the UI dispatcher keeps the window calls on the UI thread whichever
            // thread raised the event. Both branches restore the window; only the hidden case
            // logs.
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                if (desktop.MainWindow is MainWindow mainWindow)
                {
                    if (!mainWindow.IsVisible)
                    {
                        logger?.LogInfo("APP", "Restoring window from tray due to second instance launch");
                        mainWindow.ForceRestoreFromTray();
                    }
                    else
                    {
                        mainWindow.ForceRestoreFromTray();
                    }
                }
            });

            for (var i = 0; i < args.Length; i++)
            {
                logger?.LogDebug("APP", $"Arg[{i}]: {args[i].Substring(0, Math.Min(10, args[i].Length))}...");
            }

            if (args.Length > 0 && args[0].StartsWith("primal://"))
            {
                logger?.LogInfo("APP", "Magic link detected, processing");
                if (magicLinkService != null)
                {
                    // The returned task is discarded, so this handler neither waits for the link
                    // processing nor observes its exceptions.
                    _ = magicLinkService.ProcessMagicLinkAsync(args[0]);
                }
            }
            else if (args.Length > 0)
            {
                logger?.LogDebug("APP", "Non-magic link arg: " + args[0].Substring(0, Math.Min(10, args[0].Length)) + "...");
            }
            else
            {
                logger?.LogDebug("APP", "No arguments received");
            }
        }
    }

    /// <summary>
    /// Skips discovery when the session or software service is missing or no clients are
    /// configured. Executable config is loaded first when registered, then all client groups are
    /// flattened and passed to the session service.
    /// </summary>
    private static async System.Threading.Tasks.Task DiscoverExistingGameSessionsAsync()
    {
        var logger = Services?.GetService<ILoggingService>();
        try
        {
            var gameSessionService = Services?.GetService<IGameSessionService>();
            var softwareService = Services?.GetService<IPrimalSoftwareService>();
            var gameExecutablesConfig = Services?.GetService<IGameExecutablesConfigService>();

            if (gameSessionService == null || softwareService == null)
            {
                logger?.LogWarning("APP", "Cannot discover existing sessions - required services not available");
                return;
            }

            if (gameExecutablesConfig != null)
            {
                await gameExecutablesConfig.LoadAsync();
            }

            var allClients = await softwareService.GetAllClientGroupsAsync();
            // Groups are flattened into one list: two groups holding 2 and 1 clients give 3
            // entries.
            var clientsList = allClients.Values.SelectMany(c => c).ToList();

            if (clientsList.Count == 0)
            {
                logger?.LogDebug("APP", "No clients configured - skipping process discovery");
                return;
            }

            var discoveredCount = await gameSessionService.DiscoverExistingSessionsAsync(clientsList);
            if (discoveredCount > 0)
            {
                logger?.LogInfo("APP", $"Discovered {discoveredCount} running game session(s) from previous launcher instance");
            }
        }
        catch (Exception ex)
        {
            logger?.LogError("APP", "Error discovering existing game sessions: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// The collection GetServerCollection returns is not used; the logged count is read from
    /// IStateService.Servers and shows 0 when that service is missing.
    /// </summary>
    private static async System.Threading.Tasks.Task LoadServersAsync()
    {
        var logger = Services?.GetService<ILoggingService>();
        try
        {
            var serverService = Services?.GetService<IPrimalServerSelectorService>();
            if (serverService == null)
            {
                logger?.LogWarning("APP", "Cannot load servers - server service not available");
                return;
            }

            logger?.LogInfo("APP", "Loading servers into StateService");
            await serverService.GetServerCollection();
            var stateService = Services?.GetService<IStateService>();
            logger?.LogInfo("APP", $"Loaded {stateService?.Servers.Count ?? 0} active servers");
        }
        catch (Exception ex)
        {
            logger?.LogError("APP", "Error loading servers: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Builds the current sets of valid server names, client keys and account pairs, and lets the
    /// favorites service drop entries that match none of them.
    /// </summary>
    private static async System.Threading.Tasks.Task ValidateFavoritesOnStartupAsync()
    {
        var logger = Services?.GetService<ILoggingService>();
        try
        {
            logger?.LogInfo("APP", "Starting favorites validation");

            var favoritesService = Services?.GetService<IFavoritesService>();
            var stateService = Services?.GetService<IStateService>();
            var softwareService = Services?.GetService<IPrimalSoftwareService>();
            var accountService = Services?.GetService<IAccountService>();

            if (favoritesService == null || stateService == null || softwareService == null || accountService == null)
            {
                logger?.LogWarning("APP", "Cannot validate favorites - required services not available");
                return;
            }

            // Null server names and client keys become "", and both sets compare
            // case-insensitively, so "Alpha" and "ALPHA" count as the same.
            var validServerNames = new HashSet<string>(
                stateService.Servers.Select(s => s.ServerName ?? ""),
                StringComparer.OrdinalIgnoreCase);

            var allClients = await softwareService.GetAllClientGroupsAsync();
            var validClientKeys = new HashSet<string>(
                allClients.Values.SelectMany(c => c).Select(c => c.ClientKey ?? ""),
                StringComparer.OrdinalIgnoreCase);

            var allAccounts = await accountService.GetAccountsAsync();
            // Account pairs use default tuple equality, so Username and ServerId match
            // case-sensitively, unlike the two sets above.
            var validAccountKeys = new HashSet<(string Username, string ServerId)>(
                allAccounts.Select(a => (a.Username ?? "", a.ServerId ?? "")));

            var removedCount = await favoritesService.ValidateAndCleanupAsync(
                validServerNames, validClientKeys, validAccountKeys);

            if (removedCount > 0)
            {
                logger?.LogInfo("APP", $"Removed {removedCount} stale favorite(s) during startup validation");
            }
            else
            {
                logger?.LogDebug("APP", "Favorites validation complete - no stale favorites found");
            }
        }
        catch (Exception ex)
        {
            logger?.LogError("APP", "Error during favorites validation: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Uninstalls non-imported beta clients only once servers are loaded and none of them has
    /// GameType "beta".
    /// </summary>
    private static async System.Threading.Tasks.Task CleanupStaleBetaClientsAsync()
    {
        var logger = Services?.GetService<ILoggingService>();
        try
        {
            var stateService = Services?.GetService<IStateService>();
            var softwareService = Services?.GetService<IPrimalSoftwareService>();
            if (stateService == null || softwareService == null) return;

            // If Beta is active again, don't remove anything
            if (stateService.Servers.Count == 0) return;
            if (stateService.Servers.Any(s => string.Equals(s.GameType, "beta", StringComparison.OrdinalIgnoreCase)))
                return;

            var betaClients = await softwareService.GetClientsByGameTypeAsync("beta");
            if (betaClients.Count == 0) return;

            // Server is live and has no Beta — remove stale Beta clients
            foreach (var client in betaClients.Where(c => !c.IsImported).ToList())
            {
                logger?.LogInfo("APP", $"Removing stale beta client: {client.ClientName} ({client.ClientPath})");
                await softwareService.UninstallClientAsync(client);
            }

            // The completion line logs only when at least one non-imported beta client was
            // handled.
            if (betaClients.Any(c => !c.IsImported))
            {
                logger?.LogInfo("APP", "Stale beta client cleanup complete");
            }
        }
        catch (Exception ex)
        {
            logger?.LogError("APP", "Error cleaning up stale beta clients: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Deletes credentials.dat under the ApplicationData folder's Primal directory; a missing file
    /// is a no-op, and errors are logged rather than thrown, so shutdown continues.
    /// </summary>
    private static void DeleteCredentialsFile(ILoggingService logger)
    {
        try
        {
            var credentialsPath = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Primal", "credentials.dat");
            if (System.IO.File.Exists(credentialsPath))
            {
                System.IO.File.Delete(credentialsPath);
                logger?.LogInfo("APP", "Credentials file deleted (Shared PC Mode)");
            }
        }
        catch (Exception ex)
        {
            logger?.LogError("APP", "Failed to delete credentials file: " + ex.Message, ex);
        }
    }
}
