/*
 * Holds the main window's child view models and mirrors the navigation service's current view into
 * its own CurrentView, but only for five main-area view model types. Any other view the service
 * navigates to leaves CurrentView showing the previous one. IsPrimalTheme is read from the theme
 * service once at construction and then kept current through its ThemeChanged event. Home is
 * navigated to before the navigation subscription is made. WhenAnyValue emits the current value on
 * subscribe, so the home view reaches CurrentView straight away.
 */
using System;
using ReactiveUI;
using TalroRio.Horizon.Client.Services;
using TalroRio.Horizon.Client.ViewModels.Main.Home;
using TalroRio.Horizon.Client.ViewModels.Main.Navigation;
using TalroRio.Horizon.Client.ViewModels.Settings;
using TalroRio.Horizon.Client.ViewModels.Tutorial;
using TalroRio.Horizon.Domain.Interfaces.Launcher;

namespace TalroRio.Horizon.Client.ViewModels.Main
{
    public class MainViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IThemeService _themeService;
        /// <summary>
        /// Stays null until the navigation subscription first delivers an accepted view.
        /// </summary>
        private ViewModelBase _currentView;
        private bool _isPrimalTheme;

        public ViewModelBase CurrentView
        {
            get => _currentView;
            // The setter is private, so CurrentView changes only through the navigation
            // subscription, never by direct assignment from outside.
            private set => this.RaiseAndSetIfChanged(ref _currentView, value);
        }

        public bool IsPrimalTheme
        {
            get => _isPrimalTheme;
            // The setter is public, but the constructor and the theme handler also overwrite it on
            // every theme change.
            set => this.RaiseAndSetIfChanged(ref _isPrimalTheme, value);
        }

        public TopBarViewModel TopBarViewModel { get; }
        public MainLogoViewModel MainLogoViewModel { get; }
        public HomeViewModel HomeViewModel { get; }
        public SettingsViewModel SettingsViewModel { get; }
        public TutorialGuideViewModel TutorialGuideViewModel { get; }

        public MainViewModel(
            INavigationService navigationService,
            TopBarViewModel topBarViewModel,
            HomeViewModel homeViewModel,
            SettingsViewModel settingsViewModel,
            MainLogoViewModel mainLogoViewModel,
            TutorialGuideViewModel tutorialGuideViewModel,
            IThemeService themeService)
        {
            _navigationService = navigationService;
            _themeService = themeService;
            
            TopBarViewModel = topBarViewModel;
            MainLogoViewModel = mainLogoViewModel;
            HomeViewModel = homeViewModel;
            SettingsViewModel = settingsViewModel;
            TutorialGuideViewModel = tutorialGuideViewModel;

            // Initialize theme detection
            IsPrimalTheme = _themeService.CurrentTheme == AppTheme.PrimalOG;
            
            // Subscribe to theme changes
            _themeService.ThemeChanged += theme =>
            {
                // Recomputed on every theme change, so anything bound to IsPrimalTheme follows
                // theme switches made after startup.
                IsPrimalTheme = theme == AppTheme.PrimalOG;
            };

            // Set initial view
            _navigationService.NavigateTo(homeViewModel);

            // Subscribe to navigation service changes
            var navSubscription = _navigationService
                .WhenAnyValue(x => x.CurrentView)
                .Subscribe(view =>
                {
                    // A filtered-out view, such as the tutorial guide or a null value, is ignored,
                    // so the previously shown main view stays on screen.
                    if (IsValidMainView(view))
                    {
                        CurrentView = view;
                    }
                });
            // The subscription is kept in the inherited Disposables collection rather than
            // discarded.
            Disposables.Add(navSubscription);
        }

        /// <summary>
        /// Plain type tests, so subclasses of these types also pass, and null gives false because
        /// an `is` test on null is false.
        /// </summary>
        private bool IsValidMainView(ViewModelBase view)
        {
            return view is HomeViewModel || 
                   view is SettingsViewModel || 
                   view is TalroRio.Horizon.Client.ViewModels.ManageClients.ManageClientsViewModel ||
                   view is TalroRio.Horizon.Client.ViewModels.ManageAccounts.ManageAccountsViewModel ||
                   view is TalroRio.Horizon.Client.ViewModels.Settings.LauncherSettingsViewModel;
        }

        // Navigation commands
        public void NavigateToHome() => _navigationService.NavigateTo(HomeViewModel);
        /// <summary>
        /// Goes through the service rather than setting CurrentView, so the change arrives via the
        /// subscription and passes the same filter.
        /// </summary>
        public void NavigateToSettings() => _navigationService.NavigateTo(SettingsViewModel);
    }
}
