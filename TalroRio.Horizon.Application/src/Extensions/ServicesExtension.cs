/*
 * Registers the application layer's services in a Microsoft dependency injection container, so
 * that hosts can ask for them by interface. Every registration here is a singleton. Each service
 * is therefore built once per container, the first time it is requested, and the same instance is
 * then handed to every consumer. Any state a service keeps is shared by all of them.
 */
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Application.Services;
using TalroRio.Horizon.Application.Services.AccountServices;
using TalroRio.Horizon.Application.Services.ClientServices;
using TalroRio.Horizon.Application.Services.GameSession;
using TalroRio.Horizon.Application.Services.NewsServices;
using TalroRio.Horizon.Application.Services.ServerServices;
using TalroRio.Horizon.Application.Services.SettingsServices;
using TalroRio.Horizon.Application.Services.SettingsServices.ShadowServices;
using TalroRio.Horizon.Application.Services.TutorialServices;
using TalroRio.Horizon.Application.Software;
using TalroRio.Horizon.Application.Software.Launcher;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Ini;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using TalroRio.Horizon.Application.Services.SettingsServices.EffectServices;

namespace TalroRio.Horizon.Application.Extensions
{
    public static class ServicesExtension
    {
        /// <summary>
        /// Call this during startup, before the service provider is built, because a provider that
        /// already exists does not see registrations added afterwards. Calling it twice adds every
        /// descriptor again. Resolving a single service then returns the last registration, while
        /// resolving an enumerable returns duplicates.
        /// </summary>
        public static IServiceCollection AddApplicationServices(this IServiceCollection services)
        {
            // Core Servers
            services.AddSingleton<IServerStatusService, ServerStatusService>();
            services.AddSingleton<IServerEventsService, ServerEventsService>();
            services.AddSingleton<IFavoritesService, FavoritesService>();

            // Game
            services.AddSingleton<IGameSessionService, GameSessionService>();

            // Software and Updates
            services.AddSingleton<IAutoUpdateManager, AutoUpdateManager>();
            services.AddSingleton<IUpdateService, UpdateService>();


            services.AddSingleton<ITutorialService, TutorialService>();

            // Settings
            services.AddSingleton<IGameSetupService, GameSetupService>();
            services.AddSingleton<ILoginMusicService, LoginMusicService>();
            services.AddSingleton<IShadowManagerService, ShadowManagerService>();

            // Effect Settings and Services
            services.AddSingleton<EffectCategorizationService>();
            services.AddSingleton<IEffectsManagerService, EffectsManagerService>();
            services.AddSingleton<IIniEffectsService, EffectsService>();
            services.AddSingleton<IProgressService, ProgressService>();

            services.AddSingleton<IMagicLinkService, MagicLinkService>();
            services.AddSingleton<IAccountService, AccountService>();
            services.AddSingleton<IConnectConfigurationService, ConnectConfigurationService>();
            services.AddSingleton<INewsService, NewsService>();
            services.AddSingleton<IPrimalCategoryService, CategoryService>();


            services.AddSingleton<IPrimalClientService, GameClientService>();
            services.AddSingleton<IPrimalProxyService, ProxyService>();

            services.AddSingleton<IPrimalSoftwareService, SoftwareService>();
            services.AddSingleton<IPrimalServerSelectorService, PrimalServerSelectorService>();

            services.AddSingleton<IStateService, StateService>();
            // The same collection is returned, so a caller can chain further registrations onto
            // this call.
            return services;
        }
    }
}
