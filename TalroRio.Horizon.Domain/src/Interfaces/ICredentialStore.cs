/*
 * Contract for saved credentials keyed by server id and username. It can store a credential and
 * report success, read the whole record or only the password (both nullable), delete, and list
 * credentials in full or for one server. It also lists accounts in full or by server. The legacy
 * calls take a single string key with no server id, and each is obsolete in favor of the
 * server-scoped method its attribute names.
 */
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Domain.Interfaces;

public interface ICredentialStore
{
    Task<bool> StoreCredentialAsync(SavedCredential credential);
    Task<SavedCredential?> GetCredentialAsync(string serverId, string username);
    Task<string?> GetPasswordAsync(string serverId, string username);
    Task DeleteCredentialAsync(string serverId, string username);
    Task<List<SavedCredential>> ListCredentialsAsync();
    Task<List<SavedCredential>> ListCredentialsForServerAsync(string serverId);
    #region Account methods
    Task<List<PrimalAccount>> GetAccountsAsync();
    Task<List<PrimalAccount>> GetAccountsForServerAsync(string serverId);
    #endregion

    #region Legacy methods
    [Obsolete("Use StoreCredentialAsync instead for server-specific credentials.")]
    Task<bool> StoreKey(string key, string value);

    [Obsolete("Use GetPasswordAsync instead for server-specific credentials.")]
    Task<string?> GetKey(string key);

    [Obsolete("Use DeleteCredentialAsync instead for server-specific credentials.")]
    Task DeleteKey(string key);

    [Obsolete("Use ListCredentialsAsync instead for server-specific credentials.")]
    Task<List<string>> ListKeys();
    #endregion
}
