using System;
using System.Collections.Generic;

namespace TalroRio.Horizon.Domain.Interfaces;

/// <summary>
/// Tracks a platform process and its child processes.
/// Allows monitoring when a game client has fully terminated (including subprocesses).
/// </summary>
public interface IProcessTracker : IDisposable
{
    /// <summary>
    /// Starts tracking the specified process and monitors for child processes.
    /// </summary>
    /// <param name="processId">The process ID to track.</param>
    void StartTracking(int processId);

    /// <summary>
    /// Stops tracking all processes.
    /// </summary>
    void StopTracking();

    /// <summary>
    /// Gets all currently tracked process IDs (main + children still running).
    /// </summary>
    IReadOnlyCollection<int> TrackedProcessIds { get; }

    /// <summary>
    /// Raised when a new child process is discovered.
    /// </summary>
    event Action<int> ChildProcessStarted;

    /// <summary>
    /// Raised when any tracked process exits.
    /// </summary>
    event Action<int> ProcessExited;

    /// <summary>
    /// Raised when all tracked processes (main + children) have exited.
    /// </summary>
    event Action AllProcessesExited;
}
