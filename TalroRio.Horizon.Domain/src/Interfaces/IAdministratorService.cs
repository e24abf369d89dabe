/*
 * Checks for administrator rights and restarts elevated with optional arguments.
 */
namespace TalroRio.Horizon.Domain.Interfaces;

public interface IAdministratorService
{
    bool IsRunningAsAdministrator();
    bool IsUserAdministrator();
    bool RestartAsAdministrator(string[] args = null);
}
