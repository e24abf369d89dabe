/*
 * Contract with one method that shows a registration window.
 */
namespace TalroRio.Horizon.Domain.Interfaces.Launcher
{
    public interface IRegistrationService
    {
        void ShowRegistrationWindow();
    }
}
