using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Domain.Interfaces;

/// <summary>
/// Service for managing active game sessions.
/// Tracks running game processes and provides session lifecycle management.
/// </summary>
public interface IGameSessionService
{
    /// <summary>
    /// Gets all currently active game sessions.
    /// </summary>
    IReadOnlyCollection<GameSession> ActiveSessions { get; }

    /// <summary>
    /// Gets whether any game is currently running.
    /// </summary>
    bool IsGameRunning { get; }

    /// <summary>
    /// Event raised when a session's status changes.
    /// </summary>
    event Action<GameSession> SessionChanged;

    /// <summary>
    /// Event raised when a session ends (process exits).
    /// </summary>
    event Action<GameSessionResult> SessionEnded;

    /// <summary>
    /// Starts tracking a new game session for the given client.
    /// </summary>
    /// <param name="client">The client being launched.</param>
    /// <param name="mainProcessId">The main process ID of the launched game.</param>
    /// <returns>The created session info.</returns>
    GameSession StartSession(PrimalClient client, int mainProcessId);

    /// <summary>
    /// Removes a session from tracking (after process exit or manual close).
    /// </summary>
    /// <param name="sessionId">The session ID to stop tracking.</param>
    void StopSession(Guid sessionId);

    /// <summary>
    /// Gets sessions for a specific game type.
    /// </summary>
    IReadOnlyCollection<GameSession> GetSessionsByGameType(string gameType);

    /// <summary>
    /// Stops all sessions of a specific game type by killing their processes.
    /// </summary>
    /// <param name="gameType">The game type to stop.</param>
    /// <returns>Number of sessions stopped.</returns>
    Task<int> StopSessionsByGameTypeAsync(string gameType);

    /// <summary>
    /// Checks if any game of the specified type is running.
    /// Uses session tracking AND direct process detection for reliability.
    /// </summary>
    /// <param name="gameType">The game type to check.</param>
    /// <returns>True if any game of this type is running.</returns>
    bool IsGameTypeRunning(string gameType);

    /// <summary>
    /// Kills all running game processes that match the executable paths in the installed clients.
    /// Used for remote logout from the server.
    /// </summary>
    /// <param name="gameType">The game type to filter by (e.g., "Legacy", "Classic", "Modern").</param>
    /// <param name="clients">The clients to use for executable path reference.</param>
    /// <returns>Number of processes killed.</returns>
    Task<int> KillProcessesByExecutablePathAsync(string gameType, IEnumerable<PrimalClient> clients);

    /// <summary>
    /// Scans for running game processes and creates session records for any
    /// that match known client executable paths but aren't already being tracked.
    /// This ensures sessions survive launcher restarts.
    /// </summary>
    /// <param name="clients">The installed clients to check against.</param>
    /// <returns>Number of orphaned sessions discovered and recovered.</returns>
    Task<int> DiscoverExistingSessionsAsync(IEnumerable<PrimalClient> clients);
}
