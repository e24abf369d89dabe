/*
 * Loads the server collection, and the returned task carries no value.
 */
namespace TalroRio.Horizon.Domain.Interfaces;

public interface IPrimalServerSelectorService
{
    Task GetServerCollection();
}
