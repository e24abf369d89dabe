/*
 * Checks whether the platform setup is done and performs it, returning success.
 */
namespace TalroRio.Horizon.Domain.Interfaces;

public interface IPlatformConfigurationService
{
    bool IsConfigured();

    bool Configure();
}
