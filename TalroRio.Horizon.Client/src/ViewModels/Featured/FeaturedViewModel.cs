/*
 * Drives a carousel of featured news items. The constructor starts loading items from the news
 * service in the background and starts a timer that moves SelectedIndex forward. The previous and
 * next commands wrap SelectedIndex around both ends of the list and restart that timer.
 * IsPrimalTheme follows the theme service, and the open-link command hands web addresses to the
 * operating system.
 */
using Avalonia.Threading;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using TalroRio.Horizon.Domain.ServerModels;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Timers;
using Timer = System.Timers.Timer;

namespace TalroRio.Horizon.Client.ViewModels.Featured;

/// <summary>
/// ViewModel for the featured banner carousel
/// </summary>
public class FeaturedViewModel : ViewModelBase
{
    private readonly ILoggingService _logger;
    private readonly INewsService _newsService;
    private readonly IThemeService _themeService;
    /// <summary>
    /// Fires on a thread-pool thread, not the UI thread, so OnAutoRotateTimerElapsed posts its work
    /// to the UI thread.
    /// </summary>
    private readonly Timer _autoRotateTimer;
    private int _selectedIndex;
    private bool _isPrimalTheme;

    private const int AutoRotateIntervalMs = 10000;

    /// <summary>
    /// The URL of the featured cms
    /// </summary>
    public string ImageUrlSource { get; } = "http://cms.example/assets/";

    /// <summary>
    /// Gets the collection of featured news items to display in the banner
    /// </summary>
    public ObservableCollection<PrimalNews> FeaturedItems { get; } = new();

    public int SelectedIndex
    {
        get => _selectedIndex;
        set => this.RaiseAndSetIfChanged(ref _selectedIndex, value);
    }

    /// <summary>
    /// Whether the current theme is the Primal theme
    /// </summary>
    public bool IsPrimalTheme
    {
        get => _isPrimalTheme;
        set => this.RaiseAndSetIfChanged(ref _isPrimalTheme, value);
    }

    /// <summary>
    /// whether the navigation buttons should be visible
    /// </summary>
    public bool CanNavigate => FeaturedItems.Count > 1;

    public ReactiveCommand<Unit, Unit> PreviousCommand { get; }
    public ReactiveCommand<Unit, Unit> NextCommand { get; }
    public ReactiveCommand<string, Unit> OpenLinkCommand { get; }

    public FeaturedViewModel(INewsService newsService, ILoggingService logger, IThemeService themeService)
    {
        _newsService = newsService;
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _themeService = themeService;
        // Set once from the current theme, then updated by the handler below on each ThemeChanged
        // event.
        IsPrimalTheme = _themeService.CurrentTheme == AppTheme.PrimalOG;
        _themeService.ThemeChanged += theme => IsPrimalTheme = theme == AppTheme.PrimalOG;

        PreviousCommand = ReactiveCommand.Create(MoveToPrevious);
        NextCommand = ReactiveCommand.Create(MoveToNext);
        OpenLinkCommand = ReactiveCommand.Create<string>(OpenLink);

        // Setup auto-rotate timer
        _autoRotateTimer = new Timer(AutoRotateIntervalMs);

        _autoRotateTimer.Elapsed += OnAutoRotateTimerElapsed;
        _autoRotateTimer.AutoReset = true;
        // Rotation starts while items are still loading, and ticks before they arrive do nothing
        // because of the empty check.
        _autoRotateTimer.Start();

        // When Disposables is disposed, this stops the timer, unhooks its handler and disposes it,
        // so ticks stop calling back into this object.
        Disposables.Add(
            global::System.Reactive.Disposables.Disposable.Create(() =>
            {
                _autoRotateTimer.Stop();
                _autoRotateTimer.Elapsed -= OnAutoRotateTimerElapsed;
                _autoRotateTimer.Dispose();
            }));
        // The constructor does not await this call, so it returns with FeaturedItems still empty
        // and the list fills later.
        LoadFeaturedItems();
    }

    private async void LoadFeaturedItems()
    {
        var items = await _newsService.GetFeaturedAsync();

        FeaturedItems.Clear();
        foreach (var item in items)
        {
            FeaturedItems.Add(item);
        }

        // CanNavigate is computed from Count and raises no change of its own, so the view only
        // sees the new value after this notification.
        this.RaisePropertyChanged(nameof(CanNavigate));

        _logger.LogDebug("FEATURED", $"Loaded {FeaturedItems.Count} featured items");
    }

    private void OnAutoRotateTimerElapsed(object sender, ElapsedEventArgs e)
    {
        // Must dispatch back to UI thread for property change
        Dispatcher.UIThread.Post(() =>
        {
            // Avoids taking a modulo by zero while the list is empty.
            if (FeaturedItems.Count > 0)
            {
                // With 3 items, index 2 becomes (2 + 1) % 3 = 0, which goes back to the first
                // banner.
                SelectedIndex = (SelectedIndex + 1) % FeaturedItems.Count;
            }
        });
    }

    /// <summary>
    /// Stopping and then starting the timer begins a fresh interval, so the next automatic move
    /// comes a full AutoRotateIntervalMs after a manual one.
    /// </summary>
    private void ResetAutoRotateTimer()
    {
        _autoRotateTimer.Stop();
        _autoRotateTimer.Start();
    }

    private void MoveToPrevious()
    {
        if (FeaturedItems.Count == 0)
            return;

        // Wraps from the first item to the last, so with 4 items index 0 becomes 3.
        SelectedIndex = SelectedIndex > 0
            ? SelectedIndex - 1
            : FeaturedItems.Count - 1;

        ResetAutoRotateTimer();
    }

    private void MoveToNext()
    {
        if (FeaturedItems.Count == 0)
            return;

        SelectedIndex = (SelectedIndex + 1) % FeaturedItems.Count;

        ResetAutoRotateTimer();
    }

    private void OpenLink(string url)
    {
        if (string.IsNullOrEmpty(url))
            return;
        // Opens only absolute http or https addresses. Relative paths, file paths and other
        // schemes are logged and dropped.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            _logger.LogDebug("FEATURED", $"Ignoring link that is not a web address: {url}");
            return;
        }
        // UseShellExecute lets the operating system open the address with its default handler. A
        // launch failure is logged rather than thrown.
        try
        {
            // Use ProcessStartInfo with UseShellExecute to properly launch URLs
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            _logger.LogError("FEATURED", $"Failed to open link: {url}", ex);
        }
    }
}
