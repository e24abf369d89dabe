/*
 * Registers the client's view models with the container and returns the collection so calls can be
 * chained. Most are singletons, so every resolve returns the same instance and its state lasts as
 * long as the container. A few are transient and give a fresh instance on each resolve.
 */
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Client.ViewModels.Account;
using TalroRio.Horizon.Client.ViewModels.Client;
using TalroRio.Horizon.Client.ViewModels.Client.Favorites;
using TalroRio.Horizon.Client.ViewModels.Featured;
using TalroRio.Horizon.Client.ViewModels.Game;
using TalroRio.Horizon.Client.ViewModels.Installation;
using TalroRio.Horizon.Client.ViewModels.Login;
using TalroRio.Horizon.Client.ViewModels.Main;
using TalroRio.Horizon.Client.ViewModels.Main.Home;
using TalroRio.Horizon.Client.ViewModels.Main.Navigation;
using TalroRio.Horizon.Client.ViewModels.ManageAccounts;
using TalroRio.Horizon.Client.ViewModels.ManageClients;
using TalroRio.Horizon.Client.ViewModels.News;
using TalroRio.Horizon.Client.ViewModels.Route;
using TalroRio.Horizon.Client.ViewModels.Schedule;
using TalroRio.Horizon.Client.ViewModels.Server;
using TalroRio.Horizon.Client.ViewModels.Settings;
using TalroRio.Horizon.Client.ViewModels.Setup;
using TalroRio.Horizon.Client.ViewModels.Tutorial;

namespace TalroRio.Horizon.Client.Extensions;

public static class AddViewModelsExtension
{
    public static IServiceCollection AddViewModels(this IServiceCollection services)
    {
        // -------- Singleton ViewModels (UI State Containers) --------
        services.AddSingleton<HomeViewModel>();
        // Transient despite the section heading, so each resolve of the splash screen view model
        // builds a new instance.
        services.AddTransient<SplashScreenWindowViewModel>();
        services.AddSingleton<MainLogoViewModel>();
        services.AddSingleton<MainViewModel>();

        services.AddSingleton<ClientViewModel>();
        services.AddSingleton<ClientFavoritesViewModel>();

        services.AddSingleton<InstallationViewModel>();

        services.AddSingleton<LoginViewModel>();
        services.AddSingleton<ServerViewModel>();
        services.AddSingleton<RouteViewModel>();
        services.AddSingleton<AccountViewModel>();

        services.AddSingleton<NewsViewModel>();
        services.AddSingleton<FeaturedViewModel>();
        services.AddSingleton<ScheduleViewModel>();

        services.AddSingleton<SettingsViewModel>();

        services.AddSingleton<GameViewModel>();
        services.AddSingleton<GameTypeViewModel>();
        services.AddSingleton<TopBarViewModel>();
        // These three are transient, so each resolve starts from freshly constructed state.
        // Anything they hold is lost once the instance is dropped, unlike the singletons above.
        services.AddTransient<ManageClientsViewModel>();
        services.AddTransient<ManageAccountsViewModel>();
        services.AddTransient<LauncherSettingsViewModel>();

        // Singletons, so any state in the tutorial and first-startup view models carries over
        // between resolves.
        services.AddSingleton<TutorialGuideViewModel>();
        services.AddSingleton<FirstStartupViewModel>();

        return services;
    }
}
