using System.Text;
using System.Text.Json;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;

namespace TalroRio.Horizon.Application.Services;

/// <summary>
/// A magic link is "primal://&lt;token&gt;", the token being base64url JSON of a login
/// ({"Username", "ServerId", "ServerName", "Key"}). The login is saved as an account, so the
/// account lists reload when OnMagicLinkProcessed fires.
/// </summary>
public class MagicLinkService(IAccountService accountService, ILoggingService logger) : IMagicLinkService
{
    private const string Scheme = "primal://";

    public event Action<bool>? OnMagicLinkProcessed;

    public async Task<bool> ProcessMagicLinkAsync(string url)
    {
        var success = false;
        try
        {
            if (url.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase))
            {
                var token = url[Scheme.Length..].Trim('/').Replace('-', '+').Replace('_', '/');
                var json = Encoding.UTF8.GetString(Convert.FromBase64String(token.PadRight((token.Length + 3) / 4 * 4, '=')));
                var login = JsonSerializer.Deserialize<LoginInfo>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                if (login != null && !string.IsNullOrEmpty(login.Username))
                {
                    login.SaveUsername = true;
                    login.SavePassword = !string.IsNullOrEmpty(login.Key);
                    success = await accountService.SaveAccountAsync(login);
                }
            }
        }
        catch (Exception ex) when (ex is FormatException or JsonException)
        {
            logger.LogWarning("MAGIC", "Magic link could not be read: " + ex.Message);
        }
        OnMagicLinkProcessed?.Invoke(success);
        return success;
    }
}
