/*
 * Account entry keyed by server id and username, with a colon-joined credential key that can be
 * split back into both parts.
 */
namespace TalroRio.Horizon.Domain.ServerModels;

public class PrimalAccount
{
    public string Username { get; set; } = string.Empty;
    public string ServerId { get; set; } = string.Empty;
    public string ServerName { get; set; } = string.Empty;
    public bool HasPassword { get; set; }

    public bool IsRealAccount => ServerId != "__none__";
    
    public string GetCredentialKey() => $"{ServerId}:{Username}";
    
    public static (string serverId, string username) ParseCredentialKey(string key)
    {
        var parts = key.Split(':', 2);
        // Splits at the first colon only, so "s1:a:b" gives ("s1", "a:b"), and a key with no colon
        // such as "abc" gives an empty server id and "abc" as the username.
        return parts.Length == 2 ? (parts[0], parts[1]) : (string.Empty, key);
    }
}
