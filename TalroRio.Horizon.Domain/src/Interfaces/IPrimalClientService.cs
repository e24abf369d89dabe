using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Enums;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Domain.Interfaces;

/// <summary>
/// Service for launching Conquer Online game clients.
/// </summary>
public interface IPrimalClientService
{
    /// <summary>
    /// This overload returns no result. For a checked launch, call ValidatePreLaunchAsync, then get
    /// credentials, then call LaunchGameClientWithCheckAsync, in that order.
    /// </summary>
    Task LaunchGameClientAsync(PrimalClient client, LaunchOptions launchOptions, LoginInfo loginInfo);

    /// <summary>
    /// Validates that a client can be launched and checks for updates.
    /// Shows appropriate toast notifications if validation fails.
    /// Call this BEFORE trying to retrieve login credentials.
    /// </summary>
    Task<LaunchResult> ValidatePreLaunchAsync(PrimalClient client);

    /// <summary>
    /// Launches the game client after validation passes.
    /// </summary>
    Task<LaunchResult> LaunchGameClientWithCheckAsync(
        PrimalClient client,
        LaunchOptions launchOptions,
        LoginInfo loginInfo,
        bool skipUpdateCheck = false);

    /// <summary>
    /// Stops all game sessions of the specified type via the session service.
    /// </summary>
    Task<int> StopSessionsByGameTypeAsync(string gameType);

    /// <summary>
    /// Launches a Beta client using the VirtualClient API.
    /// No login or update check required - initializes virtual client and runs scripts.
    /// </summary>
    /// <param name="client">The client to launch.</param>
    /// <returns>Launch result indicating success or failure.</returns>
    Task<LaunchResult> LaunchBetaClientAsync(PrimalClient client);
}
