using System.Text.Json;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;

namespace TalroRio.Horizon.Application.Services.ClientServices;

/// <summary>
/// Reads and writes connect.json in the client folder: "ServerCount" and one "ServerN" object per
/// entry (Icon, Name, Dns, Port).
/// </summary>
public class ConnectConfigurationService : IConnectConfigurationService
{
    private const string ConnectFileName = "connect.json";
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public string GetConnectJsonPath(string clientInstallPath) => Path.Combine(clientInstallPath, ConnectFileName);

    /// <summary>
    /// A missing or unreadable file gives null, so the caller writes a fresh one.
    /// </summary>
    public async Task<ConnectConfiguration?> ReadConnectConfigurationAsync(string filePath)
    {
        try
        {
            if (!File.Exists(filePath)) return null;
            await using var stream = File.OpenRead(filePath);
            return await JsonSerializer.DeserializeAsync<ConnectConfiguration>(stream, JsonOptions);
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>
    /// Replaces the whole file, so entries absent from the new configuration are dropped.
    /// </summary>
    public async Task UpdateClientServerConfigurationAsync(string clientInstallPath, ConnectConfiguration configuration)
    {
        await using var stream = File.Create(GetConnectJsonPath(clientInstallPath));
        await JsonSerializer.SerializeAsync(stream, configuration, JsonOptions);
    }
}
