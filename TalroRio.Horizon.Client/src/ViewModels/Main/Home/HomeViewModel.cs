/*
 * Composes the home screen from seven child view models passed in by the caller and exposes two
 * flags for the view. IsPrimalTheme tracks whether the current theme is PrimalOG: it is seeded
 * from the theme service at construction and then kept in step through the ThemeChanged event.
 * EnableBackgroundAnimation starts false and is switched on the first time the state service
 * reports a non-null server. Nothing in this class switches the animation flag off again.
 */
using TalroRio.Horizon.Client.ViewModels.Client;
using TalroRio.Horizon.Client.ViewModels.Client.Favorites;
using TalroRio.Horizon.Client.ViewModels.Featured;
using TalroRio.Horizon.Client.ViewModels.Game;
using TalroRio.Horizon.Client.ViewModels.News;
using TalroRio.Horizon.Client.ViewModels.Schedule;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using TalroRio.Horizon.Domain.ServerModels;
using ReactiveUI;

namespace TalroRio.Horizon.Client.ViewModels.Main.Home;

public class HomeViewModel : ViewModelBase
{

    public GameViewModel GameViewModel { get; }
    public ClientViewModel ClientViewModel { get; }
    public ClientFavoritesViewModel FavoritesViewModel { get; }
    public NewsViewModel NewsViewModel { get; }
    public GameTypeViewModel GameTypeViewModel { get; }
    public FeaturedViewModel FeaturedViewModel { get; }
    public ScheduleViewModel ScheduleViewModel { get; }

    /// <summary>
    /// Raises change notification, so bindings update whenever it changes.
    /// </summary>
    public bool EnableBackgroundAnimation
    {
        get => _enableBackgroundAnimation;
        set => this.RaiseAndSetIfChanged(ref _enableBackgroundAnimation, value);
    }

    private bool _enableBackgroundAnimation;


    private bool _isPrimalTheme;

    private readonly IStateService _stateService;
    private readonly IThemeService _themeService;


    public bool IsPrimalTheme
    {
        get => _isPrimalTheme;
        set => this.RaiseAndSetIfChanged(ref _isPrimalTheme, value);
    }

    public HomeViewModel(
     GameViewModel gameViewModel,
        ClientViewModel clientViewModel,
        ClientFavoritesViewModel favoritesViewModel,
        NewsViewModel newsViewModel,
        GameTypeViewModel gameTypeViewModel,
        FeaturedViewModel featuredViewModel,
        ScheduleViewModel scheduleViewModel,
        IThemeService themeService,
        IStateService stateService)
    {

        _stateService = stateService;
        _themeService = themeService;

        GameViewModel = gameViewModel;
        ClientViewModel = clientViewModel;
        FavoritesViewModel = favoritesViewModel;
        NewsViewModel = newsViewModel;
        GameTypeViewModel = gameTypeViewModel;
        FeaturedViewModel = featuredViewModel;
        ScheduleViewModel = scheduleViewModel;

        // Seeded before subscribing, so the flag is correct even if ThemeChanged never fires.
        IsPrimalTheme = _themeService.CurrentTheme == AppTheme.PrimalOG;
        _themeService.ThemeChanged += OnThemeChange;

        // The handler only ever raises the animation flag; server changes do not touch the child
        // view models here.
        _stateService.ServerChanged += OnServerChanged;
    }

    private void OnServerChanged(PrimalServer server)
    {
        // A null server leaves the flag unchanged, so switching to no server does not stop an
        // animation that is already running. The check on the current value skips a redundant
        // assignment once the flag is already true.
        if (server != null && !EnableBackgroundAnimation)
        {
            EnableBackgroundAnimation = true;
        }
    }

    private void OnThemeChange(AppTheme theme)
    {
        // Any theme other than PrimalOG sets the flag to false, so switching themes back and forth
        // keeps it accurate.
        IsPrimalTheme = theme == AppTheme.PrimalOG;
    }
}
