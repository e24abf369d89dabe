/*
 * Registers the client's UI services as singletons. RegistrationService is registered under its
 * own type, and the interface resolves to that same instance. Both lookups therefore share one
 * object instead of creating two.
 */
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Client.Services;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;

namespace TalroRio.Horizon.Client.Extensions;

public static class AddClientServicesExtension
{
    public static IServiceCollection AddClientServices(this IServiceCollection services)
    {
        services.AddSingleton<INavigationService, NavigationService>();
        services.AddSingleton<RegistrationService>();
        services.AddSingleton<IRegistrationService>(sp => sp.GetRequiredService<RegistrationService>());
        services.AddSingleton<IToastService, ToastService>();
        services.AddSingleton<ISettingsNavigationService, SettingsNavigationService>();
        services.AddSingleton<ITrayIconService, TrayIconService>();

        return services;
    }
}
