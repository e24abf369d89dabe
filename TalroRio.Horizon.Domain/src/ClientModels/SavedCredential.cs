namespace TalroRio.Horizon.Domain.ClientModels;

/// <summary>
/// Represents a saved login credential with an encrypted password.
/// The password is encrypted using Windows DPAPI (CurrentUser scope).
/// </summary>
public class SavedCredential
{
    /// <summary>
    /// The username/account name.
    /// </summary>
    public string Username { get; set; } = string.Empty;

    /// <summary>
    /// The server identifier (name@port).
    /// </summary>
    public string ServerId { get; set; } = string.Empty;

    /// <summary>
    /// The encrypted password (Base64-encoded DPAPI ciphertext).
    /// Null if password is not saved.
    /// </summary>
    public string? EncryptedPassword { get; set; }

    /// <summary>
    /// The server display name.
    /// </summary>
    public string ServerName { get; set; } = string.Empty;

    /// <summary>
    /// Whether the password is saved for this credential.
    /// </summary>
    public bool HasPassword => !string.IsNullOrEmpty(EncryptedPassword);

    /// <summary>
    /// Unique key for this credential (serverId:username).
    /// </summary>
    public string GetKey() => $"{ServerId}:{Username}";
}
