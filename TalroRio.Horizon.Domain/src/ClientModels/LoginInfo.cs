/*
 * Holds what the login form collected and turns it into a PrimalAccount for storage, which gets
 * the username and server fields but not the Key.
 */
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Domain.ClientModels;

/// <summary>
/// HasPassword is true only when Key is non-empty and SavePassword is set; for example,
/// SavePassword true with Key null gives false.
/// </summary>
public static class LoginInfoExtensions
{
    /// <summary>
    /// Converts this LoginInfo to a PrimalAccount for storage.
    /// </summary>
    public static PrimalAccount ToPrimalAccount(this LoginInfo loginInfo) =>
        new()
        {
            Username = loginInfo.Username,
            ServerId = loginInfo.ServerId,
            ServerName = loginInfo.ServerName,
            HasPassword = !string.IsNullOrEmpty(loginInfo.Key) && loginInfo.SavePassword
        };
}

public class LoginInfo
{
    public string Username { get; set; } = String.Empty;
    public string ServerId { get; set; } = String.Empty;
    public string ServerName { get; set; } = String.Empty;
    /// <summary>
    /// Null or empty both count as no password in ToPrimalAccount.
    /// </summary>
    public string? Key { get; set; }
    public string? CharacterName { get; set; }
    public bool SaveUsername { get; set; }
    public bool SavePassword { get; set; }
}
