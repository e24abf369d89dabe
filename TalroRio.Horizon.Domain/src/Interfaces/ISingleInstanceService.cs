using System;

namespace TalroRio.Horizon.Domain.Interfaces;

/// <summary>
/// Call TryAcquireInstance at startup. If it fails, forward the arguments with
/// SendArgsToRunningInstance, and the holder raises ArgumentsReceived. Dispose releases the lock on
/// shutdown.
/// </summary>
public interface ISingleInstanceService
{
    /// <summary>
    /// Checks if another instance of the application is already running.
    /// </summary>
    bool CheckIfInstanceRunning();

    /// <summary>
    /// Try to acquire the single-instance lock.
    /// </summary>
    /// <returns>True if acquired successfully, false if another instance holds it.</returns>
    bool TryAcquireInstance();

    /// <summary>
    /// Sends command-line arguments to the already running instance.
    /// </summary>
    void SendArgsToRunningInstance(string[] args);

    /// <summary>
    /// Cleanup - unmount/delete resources. Called on app shutdown.
    /// </summary>
    void Dispose();

    /// <summary>
    /// Event raised when arguments are received from another instance.
    /// </summary>
    event Action<string[]>? ArgumentsReceived;
}
