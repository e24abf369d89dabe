using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Application.Services.AccountServices;

/// <summary>
/// Saved accounts live in the encrypted credential store, keyed by server id and username. Every
/// save or delete raises AccountsChanged.
/// </summary>
public class AccountService(ICredentialStore credentialStore, IFavoritesService favoritesService) : IAccountService
{
    public event Action? AccountsChanged;

    public Task<List<PrimalAccount>> GetAccountsAsync() => credentialStore.GetAccountsAsync();

    public Task<List<PrimalAccount>> GetAccountsForServerAsync(string serverId) => credentialStore.GetAccountsForServerAsync(serverId);

    [Obsolete("Use GetAccountsAsync instead.")]
    public Task<List<PrimalAccount>> GetPrimalAccountsAsync() => GetAccountsAsync();

    /// <summary>
    /// The password is kept only when one was entered and SavePassword is set; otherwise only the
    /// username is remembered.
    /// </summary>
    public async Task<bool> SaveAccountAsync(LoginInfo loginInfo)
    {
        var saved = await credentialStore.StoreCredentialAsync(new SavedCredential
        {
            Username = loginInfo.Username,
            ServerId = loginInfo.ServerId,
            ServerName = loginInfo.ServerName,
            EncryptedPassword = loginInfo.ToPrimalAccount().HasPassword ? loginInfo.Key : null
        });
        if (saved) AccountsChanged?.Invoke();
        return saved;
    }

    /// <summary>
    /// Null when nothing is saved for the pair; Key is the stored password or null.
    /// </summary>
    public async Task<LoginInfo> GetSavedCredentialsAsync(string serverId, string username)
    {
        var credential = await credentialStore.GetCredentialAsync(serverId, username);
        if (credential == null) return null!;
        var key = credential.HasPassword ? await credentialStore.GetPasswordAsync(serverId, username) : null;
        return new LoginInfo
        {
            Username = credential.Username,
            ServerId = credential.ServerId,
            ServerName = credential.ServerName,
            Key = key,
            SaveUsername = true,
            SavePassword = !string.IsNullOrEmpty(key)
        };
    }

    /// <summary>
    /// Favorites that name the account go with it.
    /// </summary>
    public async Task DeleteAccountAsync(PrimalAccount account)
    {
        await credentialStore.DeleteCredentialAsync(account.ServerId, account.Username);
        await favoritesService.RemoveFavoritesByAccountAsync(account.Username, account.ServerId);
        AccountsChanged?.Invoke();
    }
}
