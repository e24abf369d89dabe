using TalroRio.Horizon.Domain.ClientModels;
using System.Threading.Tasks;

namespace TalroRio.Horizon.Domain.Interfaces;

/// <summary>
/// Service for reading and updating Connect.json configuration files.
/// </summary>
public interface IConnectConfigurationService
{
    /// <summary>
    /// A null result means no configuration could be read from filePath. Callers get that path from
    /// GetConnectJsonPath.
    /// </summary>
    Task<ConnectConfiguration?> ReadConnectConfigurationAsync(string filePath);
    string GetConnectJsonPath(string clientInstallPath);
    Task UpdateClientServerConfigurationAsync(string clientInstallPath, ConnectConfiguration configuration);
}
