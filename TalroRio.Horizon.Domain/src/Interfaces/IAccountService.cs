/*
 * Contract for reading, saving and deleting saved accounts, listed in full or by server id, with
 * credentials looked up by server id and username. AccountsChanged signals changes.
 * GetPrimalAccountsAsync is obsolete in favor of GetAccountsAsync.
 */
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Domain.Interfaces;

public interface IAccountService
{
    event Action AccountsChanged;
    Task<List<PrimalAccount>> GetAccountsAsync();
    Task<List<PrimalAccount>> GetAccountsForServerAsync(string serverId);
    Task<bool> SaveAccountAsync(LoginInfo loginInfo);
    Task<LoginInfo> GetSavedCredentialsAsync(string serverId, string username);
    Task DeleteAccountAsync(PrimalAccount account);

    [Obsolete("Use GetAccountsAsync instead.")]
    Task<List<PrimalAccount>> GetPrimalAccountsAsync();
}
