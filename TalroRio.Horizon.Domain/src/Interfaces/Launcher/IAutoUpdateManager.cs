using TalroRio.Horizon.Domain.ClientModels;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TalroRio.Horizon.Domain.Interfaces.Launcher;

/// <summary>
/// Automatic update manager for the launcher application.
/// Handles scheduled update checks, download, and installation with user preferences.
/// </summary>
public interface IAutoUpdateManager : IDisposable
{
    /// <summary>
    /// Event raised when an update is available.
    /// </summary>
    event Action<UpdateInfo> UpdateAvailable;

    /// <summary>
    /// Event raised when download progress changes.
    /// </summary>
    event Action<float> DownloadProgress;

    /// <summary>
    /// Event raised when download is completed.
    /// </summary>
    event Action<string> DownloadCompleted;

    /// <summary>
    /// Event raised when an error occurs during update process.
    /// </summary>
    event Action<Exception> UpdateError;

    /// <summary>
    /// Current update settings.
    /// </summary>
    UpdateSettings Settings { get; }

    /// <summary>
    /// Starts automatic update monitoring with configured settings.
    /// </summary>
    void Start();

    /// <summary>
    /// Stops automatic update monitoring.
    /// </summary>
    void Stop();

    /// <summary>
    /// Checks for updates manually.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Update info if available, null otherwise.</returns>
    Task<UpdateInfo?> CheckForUpdatesAsync(CancellationToken ct = default);

    /// <summary>
    /// Downloads an available update.
    /// </summary>
    /// <param name="updateInfo">Update information.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Path to the downloaded file.</returns>
    Task<string?> DownloadUpdateAsync(UpdateInfo updateInfo, CancellationToken ct = default);

    /// <summary>
    /// Applies a downloaded update.
    /// </summary>
    /// <param name="updateFilePath">Path to the update file.</param>
    /// <param name="ct">Cancellation token.</param>
    Task ApplyUpdateAsync(string updateFilePath, CancellationToken ct = default);

    /// <summary>
    /// Applies a pending update from OnClose strategy or previous session.
    /// </summary>
    Task ApplyPendingUpdateAsync();

    /// <summary>
    /// Updates the update settings.
    /// </summary>
    /// <param name="settings">New update settings.</param>
    void UpdateSettings(UpdateSettings settings);

    /// <summary>
    /// Checks if there's a pending update ready to install.
    /// </summary>
    bool HasPendingUpdate();
}
