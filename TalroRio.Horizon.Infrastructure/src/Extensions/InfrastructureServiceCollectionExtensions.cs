/*
 * Registers the infrastructure layer in dependency injection: two Refit HTTP clients share one
 * snake_case JSON setup, three client classes are registered as transient, and most of the
 * remaining services are registered as singletons. Registration only records recipes, and nothing
 * is constructed until it is first resolved. Because of that, the order of registrations within
 * the method does not decide whether dependencies resolve.
 */
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Dbc;
using TalroRio.Horizon.Domain.Interfaces.Effects;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using TalroRio.Horizon.Domain.Interfaces.Wdb;
using TalroRio.Horizon.Infrastructure.Helpers;
using TalroRio.Horizon.Infrastructure.PrimalCore;
using TalroRio.Horizon.Infrastructure.PrimalCore.Interfaces;
using TalroRio.Horizon.Infrastructure.Security;
using TalroRio.Horizon.Infrastructure.Services;
using Refit;

namespace TalroRio.Horizon.Infrastructure.Extensions;

/// <summary>
///   Contains extension methods for configuring infrastructure services in the dependency injection container.
/// </summary>
public static class InfrastructureServiceCollectionExtensions
{
  /// <summary>
  ///   Adds the infrastructure services to the service collection.
  /// </summary>
  /// <param name="services">The service collection to add the services to.</param>
  /// <param name="configuration">The configuration to bind the services to.</param>
  /// <returns>The updated service collection.</returns>
  public static IServiceCollection AddInfrastructureServices( this IServiceCollection services, IConfiguration configuration )
  {
    // Both Refit clients share this serializer setup. Property names map to lower snake_case, so
    // CommitHash matches "commit_hash", and incoming names also match without regard to case. An
    // explicit JsonPropertyName attribute overrides the policy.
    RefitSettings refitSettings = new()
    {
        ContentSerializer = new SystemTextJsonContentSerializer(
                                                                new JsonSerializerOptions
                                                                {
                                                                    PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
                                                                    PropertyNameCaseInsensitive = true
                                                                }
                                                               )
    };

    // Each CMS request times out after 30 seconds. The custom handler closes pooled connections
    // after 90 seconds, which makes later connections resolve DNS again, and drops idle ones after
    // 45 seconds. It may also open extra HTTP/2 connections when one is saturated, and
    // SetHandlerLifetime rotates the handler at the same 90-second pace.
    services.AddRefitClient<IPrimalCms>( refitSettings )
            .ConfigureHttpClient(
                                 c =>
                                 {
                                   // A missing "CmsBaseUrl" key falls back to the built-in
                                   // address, and a malformed value makes new Uri throw when the
                                   // client is created.
                                   var baseUrl = configuration[ "CmsBaseUrl" ] ?? "https://cms.game-portal.example";
                                   c.BaseAddress = new Uri( baseUrl );
                                   c.Timeout = TimeSpan.FromSeconds( 30 );
                                 }
                                )
            .ConfigurePrimaryHttpMessageHandler(
                                                static () => new SocketsHttpHandler
                                                {
                                                    PooledConnectionLifetime = TimeSpan.FromSeconds( 90 ),
                                                    PooledConnectionIdleTimeout = TimeSpan.FromSeconds( 45 ),
                                                    EnableMultipleHttp2Connections = true
                                                }
                                               )
            .SetHandlerLifetime( TimeSpan.FromSeconds( 90 ) );

    // The downloads client uses the default primary handler and keeps each handler for 30 minutes.
    services.AddRefitClient<IPrimalDownloads>( refitSettings )
            .ConfigureHttpClient(
                                 c =>
                                 {
                                   // The "DownloadsBaseUrl" key falls back to its built-in address
                                   // in the same way as the CMS client.
                                   var baseUrl = configuration[ "DownloadsBaseUrl" ] ?? "https://downloads.game-portal.example";
                                   c.BaseAddress = new Uri( baseUrl );
                                   // With no client timeout, a long transfer ends only through a
                                   // cancellation token passed by the caller or through a network
                                   // failure.
                                   c.Timeout = Timeout.InfiniteTimeSpan;
                                 }
                                )
            .SetHandlerLifetime( TimeSpan.FromMinutes( 30 ) );

    // Transient registrations build a new instance on every resolve.
    services.AddTransient<IPrimalSoftwareClient, PrimalSoftwareClient>();
    services.AddTransient<IPrimalServerClient, PrimalServerClient>();
    services.AddTransient<INewsClient, PrimalNewsClient>();

    // There is one instance per container. Any transient dependency it takes is held for that
    // instance's lifetime.
    services.AddSingleton<ISoftwareClient, LauncherSoftwareClient>();

    // From here on, each consumer shares one instance, so any state these services keep is shared
    // across the app.
    services.AddSingleton<ILauncherSettingsService, LauncherSettingsService>();
    services.AddSingleton<IGameExecutablesConfigService, GameExecutablesConfigService>();

    services.AddSingleton<IDynamicEffectCollectionService, DynamicEffectCollectionService>();

    // These four singletons cover game data files and effect parsing.
    services.AddSingleton<IDatFileService, DatFileService>();
    services.AddSingleton<IShadowFileService, ShadowFileService>();
    services.AddSingleton<IWdbEffectsService, WdbEffectsService>();
    services.AddSingleton<IDbc3DEffectParser, Dbc3DEffectParser>();

    services.AddSingleton<IThemeService, ThemeService>();

    // Built with a factory because the constructor takes plain settings besides the logger: ';'
    // starts a comment, duplicate keys are allowed, duplicate sections and invalid lines are skipped.
    services.AddSingleton( sp =>
                               new IniParserService(
                                                    ';',
                                                    allowDuplicateKeys: true,
                                                    allowDuplicateSections: false,
                                                    skipDuplicateSections: true,
                                                    skipInvalidLines: true,
                                                    sp.GetRequiredService<ILoggingService>()
                                                   )
                         );

    // These services cover single-instance enforcement, platform configuration and administrator
    // handling, each shared as one instance.
    services.AddSingleton<ISingleInstanceService, SingleInstanceService>();
    services.AddSingleton<IPlatformConfigurationService, PlatformConfigurationService>();
    services.AddSingleton<IPlatformService, PlatformService>();
    services.AddSingleton<IAdministratorService, AdministratorService>();

    services.AddSingleton<ICredentialStore, SecureCredentialStore>();
    // Registering the logger after the services that depend on it is fine, because resolution
    // happens only after the whole collection is built.
    services.AddSingleton<ILoggingService, FileLoggingService>();

    return services;
  }
}
