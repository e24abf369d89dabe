using TalroRio.Horizon.Domain.ServerModels;
using System.Collections.ObjectModel;

namespace TalroRio.Horizon.Domain.Interfaces;

/// <summary>
/// Two CheckAndInstallAsync overloads exist, and only the longer one takes a target patch and
/// supports cancellation. Uninstall removes the client folder from disk, which unlink is not
/// described as doing. Group keys take the form gameType/gameVersion/dataVersion.
/// </summary>
public interface IPrimalSoftwareService
{
	Task<bool> CheckAndInstallAsync(string gameType,string clientInstanceName);
	Task<bool> CheckAndInstallAsync(string gameType, string clientInstanceName, int targetPatchId, CancellationToken cancellationToken);
	Task<bool> ImportExistingClientAsync(string clientPath, string instanceName, string gameType);
	Task<int> CheckIfUpdateAvailableAsync(PrimalClient client, int targetPatchId);
	event Action<string> PatchingCompleted;
	Task AppendPatchAsync(int latestPatchId, string gameType, Action<PrimalClient>? onClientCompleted = null);
	Task<ObservableCollection<PrimalClient>> GetClientsByGameTypeAsync(string gameType);

	/// <summary>
	/// Uninstalls a client by removing its folder from disk.
	/// </summary>
	/// <param name="client">The client to uninstall.</param>
	/// <returns>True if the client was successfully uninstalled, false otherwise.</returns>
	Task<bool> UninstallClientAsync(PrimalClient client);

	/// <summary>
	/// Unlinks a client from its installation.
	/// </summary>
	/// <param name="client">The client to unlink.</param>
	/// <returns>True if successful, false otherwise.</returns>
	Task<bool> UnlinkClientAsync(PrimalClient client);

	/// <summary>
	/// Gets all client groups organized by category key (format: gameType/gameVersion/dataVersion).
	/// </summary>
	/// <returns>Dictionary of category keys mapping to observable collections of clients.</returns>
	Task<Dictionary<string, ObservableCollection<PrimalClient>>> GetAllClientGroupsAsync();
}
