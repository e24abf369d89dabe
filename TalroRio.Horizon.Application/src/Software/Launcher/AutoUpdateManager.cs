/*
 * Checks for, downloads and applies application updates according to persisted settings, which are
 * read from a JSON file under the user's application-data folder when the manager is constructed.
 * After Start, an optional startup check and a repeating timer both call PerformUpdateCheckAsync.
 * That method asks the update service, records the check time, raises UpdateAvailable and passes
 * the result to HandleUpdateStrategyAsync, which does nothing, downloads only, or downloads and
 * applies. DownloadUpdateAsync and ApplyUpdateAsync set or clear the pending update path and
 * version and write the settings file after each change, so a finished download survives a restart
 * and ApplyPendingUpdateAsync can apply it later. Stop and Dispose tear down the timer, cancel a
 * running download and save the settings.
 */
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace TalroRio.Horizon.Application.Software.Launcher
{
    /// <summary>
    /// Manages automatic update checking and application based on configurable strategies
    /// Implements background checking, user prompts, and auto-update capabilities
    /// </summary>
    public class AutoUpdateManager : IAutoUpdateManager, IDisposable
    {
        private readonly IUpdateService _updateService;
        private readonly ILoggingService _logger;
        private readonly string _settingsPath;
        /// <summary>
        /// Null whenever the manager is stopped or background checks are off; it is rebuilt rather
        /// than reconfigured whenever the interval or background flag changes.
        /// </summary>
        private Timer _updateCheckTimer;
        private bool _isRunning;
        /// <summary>
        /// True for the length of one PerformUpdateCheckAsync call, so a startup check and a timer
        /// tick that overlap do not both run the check.
        /// </summary>
        private bool _isCheckingForUpdates;
        /// <summary>
        /// Source for the download in progress, linked to the caller's token so that Stop can also
        /// cancel it; null when no download is running.
        /// </summary>
        private CancellationTokenSource _downloadCts;

        /// <summary>
        /// Shared by LoadSettings and SaveSettings, so the settings file is both written and read
        /// with indented output.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true };

        // Events
        public event Action<UpdateInfo> UpdateAvailable;
        public event Action<float> DownloadProgress;
        public event Action<string> DownloadCompleted;
        public event Action<Exception> UpdateError;

        // Settings
        public UpdateSettings Settings { get; private set; }

        public AutoUpdateManager(IUpdateService updateService, ILoggingService logger)
        {
            _updateService = updateService;
            _logger = logger;

            // Determine settings file path
            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The folder is created here, before anything is saved, so that later SaveSettings
            // calls have a directory to write into.
            var primalPath = Path.Combine(appDataPath, "TalroRio");

            if (!Directory.Exists(primalPath))
            {
                Directory.CreateDirectory(primalPath);
            }

            _settingsPath = Path.Combine(primalPath, "update_settings.json");

            // Load settings
            Settings = LoadSettings();

            _logger.LogInfo("AUTO-UPD", "AutoUpdateManager initialized");
        }

        /// <summary>
        /// Starts the automatic update manager
        /// Begins periodic update checks based on settings
        /// </summary>
        public void Start()
        {
            // A second Start returns early, so a second timer and a second startup check are never
            // created.
            if (_isRunning)
            {
                _logger.LogWarning("AUTO-UPD", "AutoUpdateManager already running");
                return;
            }

            _isRunning = true;
            _logger.LogInfo("AUTO-UPD", $"Starting AutoUpdateManager (Strategy: {Settings.Strategy}, Check Interval: {Settings.CheckIntervalHours}h)");

            // Perform initial check if configured
            if (Settings.CheckOnStartup)
            {
                _logger.LogInfo("AUTO-UPD", "Performing startup update check");
                // Runs on the thread pool without being awaited, so Start returns before the check
                // finishes; PerformUpdateCheckAsync catches its own errors.
                Task.Run(async () => await PerformUpdateCheckAsync());
            }

            // Start background timer if enabled
            if (Settings.EnableBackgroundCheck && Settings.CheckIntervalHours > 0)
            {
                // An interval of zero or below disables periodic checks even when
                // EnableBackgroundCheck is true.
                StartBackgroundTimer();
            }

            // Clean up old updates
            CleanupOldUpdates();
            // Both cleanups run on every Start, but they only take effect when the injected
            // service is the concrete UpdateService.
            CleanupOldBackups();
        }

        /// <summary>
        /// Stops the automatic update manager
        /// </summary>
        public void Stop()
        {
            if (!_isRunning)
                return;

            // Stopping clears the flag, disposes the timer, cancels any download and writes the
            // settings, in that order; a manager that was never started returns above without
            // saving.
            _logger.LogInfo("AUTO-UPD", "Stopping AutoUpdateManager");
            _isRunning = false;

            // Stop timer
            if (_updateCheckTimer != null)
            {
                _updateCheckTimer.Stop();
                _updateCheckTimer.Dispose();
                _updateCheckTimer = null;
            }

            // Cancel any ongoing downloads
            _downloadCts?.Cancel();

            // Save settings
            SaveSettings();
        }

        /// <summary>
        /// Checks for available updates
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Update information if available</returns>
        public async Task<UpdateInfo> CheckForUpdatesAsync(CancellationToken ct = default)
        {
            try
            {
                // Any exception, including cancellation, is logged, raised through UpdateError and
                // turned into null, so callers see a failed check and "no update" the same way.
                return await _updateService.CheckForUpdatesAsync(ct);
            }
            catch (Exception ex)
            {
                _logger.LogError("AUTO-UPD", $"Error checking for updates: {ex.Message}", ex);
                UpdateError?.Invoke(ex);
                return null;
            }
        }

        /// <summary>
        /// Downloads an available update
        /// </summary>
        /// <param name="updateInfo">Update information</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Downloaded file path</returns>
        public async Task<string> DownloadUpdateAsync(UpdateInfo updateInfo, CancellationToken ct = default)
        {
            try
            {
                // The linked source lets either the caller's token or Stop cancel the download.
                _downloadCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                var filePath = await _updateService.DownloadUpdateAsync(updateInfo, _downloadCts.Token);

                // Save pending update info
                Settings.PendingUpdatePath = filePath;
                // The pending path and version are saved before DownloadCompleted fires, so a
                // handler that calls HasPendingUpdate sees the download as pending, provided the
                // file exists.
                Settings.PendingUpdateVersion = updateInfo.Version;
                SaveSettings();

                DownloadCompleted?.Invoke(filePath);
                return filePath;
            }
            catch (Exception ex)
            {
                _logger.LogError("AUTO-UPD", $"Error downloading update: {ex.Message}", ex);
                UpdateError?.Invoke(ex);
                // Unlike a failed check, a failed download is rethrown after UpdateError is
                // raised, so callers must handle it too.
                throw;
            }
            finally
            {
                // Disposed and cleared whether the download succeeded or failed, so a later Stop
                // has nothing to cancel.
                _downloadCts?.Dispose();
                _downloadCts = null;
            }
        }

        /// <summary>
        /// Applies a downloaded update
        /// </summary>
        /// <param name="updateFilePath">Path to downloaded update</param>
        /// <param name="ct">Cancellation token</param>
        public async Task ApplyUpdateAsync(string updateFilePath, CancellationToken ct = default)
        {
            try
            {
                // The pending fields are cleared only after the service reports success; on
                // failure they are kept, and ApplyPendingUpdateAsync clears them itself.
                await _updateService.ApplyUpdateAsync(updateFilePath, ct);

                // Clear pending update
                Settings.PendingUpdatePath = null;
                Settings.PendingUpdateVersion = null;
                SaveSettings();
            }
            catch (Exception ex)
            {
                _logger.LogError("AUTO-UPD", $"Error applying update: {ex.Message}", ex);
                UpdateError?.Invoke(ex);
                throw;
            }
        }

        /// <summary>
        /// Applies a pending update that was downloaded previously
        /// </summary>
        public async Task ApplyPendingUpdateAsync()
        {
            // Returns quietly unless the path, the file on disk and the version all exist.
            if (!HasPendingUpdate())
                return;

            try
            {
                _logger.LogInfo("AUTO-UPD", $"Applying pending update: {Settings.PendingUpdateVersion}");
                // Called without a cancellation token, so this apply cannot be cancelled from
                // outside.
                await ApplyUpdateAsync(Settings.PendingUpdatePath);
            }
            catch (Exception ex)
            {
                // The exception is swallowed here; UpdateError has already been raised inside
                // ApplyUpdateAsync.
                _logger.LogError("AUTO-UPD", $"Failed to apply pending update: {ex.Message}", ex);

                // Clear invalid pending update
                Settings.PendingUpdatePath = null;
                // Cleared so that the next call does not retry the same failing file.
                Settings.PendingUpdateVersion = null;
                SaveSettings();
            }
        }

        /// <summary>
        /// Updates the update settings
        /// </summary>
        /// <param name="settings">New settings</param>
        public void UpdateSettings(UpdateSettings settings)
        {
            // The old values are captured before the replacement, because they are needed to
            // decide whether the timer must be rebuilt.
            var oldInterval = Settings.CheckIntervalHours;
            var oldBackgroundEnabled = Settings.EnableBackgroundCheck;

            // The caller's object becomes Settings itself and is written to disk at once.
            Settings = settings;
            SaveSettings();

            // Restart timer if interval changed
            if (_isRunning && (oldInterval != settings.CheckIntervalHours || oldBackgroundEnabled != settings.EnableBackgroundCheck))
            {
                // The timer is rebuilt only while the manager is running and only if the interval
                // or the background flag changed; a change of strategy alone needs no timer change
                // and is applied at the next check.
                if (_updateCheckTimer != null)
                {
                    _updateCheckTimer.Stop();
                    _updateCheckTimer.Dispose();
                    _updateCheckTimer = null;
                }

                if (settings.EnableBackgroundCheck && settings.CheckIntervalHours > 0)
                {
                    StartBackgroundTimer();
                }
            }

            _logger.LogInfo("AUTO-UPD", $"Settings updated: Strategy={settings.Strategy}, Interval={settings.CheckIntervalHours}h");
        }

        /// <summary>
        /// Checks if there is a pending update ready to apply
        /// </summary>
        public bool HasPendingUpdate()
        {
            // A path whose file has been deleted counts as no pending update, but the stale path
            // stays in Settings.
            return !string.IsNullOrEmpty(Settings.PendingUpdatePath) &&
                   File.Exists(Settings.PendingUpdatePath) &&
                   !string.IsNullOrEmpty(Settings.PendingUpdateVersion);
        }

        /// <summary>
        /// Starts the background update check timer
        /// </summary>
        private void StartBackgroundTimer()
        {
            // Hours become milliseconds; for example, 24 hours gives 24 × 60 × 60 × 1000 =
            // 86,400,000 ms.
            var intervalMs = Settings.CheckIntervalHours * 60 * 60 * 1000;
            _updateCheckTimer = new Timer(intervalMs);
            // The async handler is not awaited by the timer, and AutoReset makes it fire again
            // after every interval.
            _updateCheckTimer.Elapsed += async (sender, args) => await PerformUpdateCheckAsync();
            _updateCheckTimer.AutoReset = true;
            _updateCheckTimer.Start();

            _logger.LogInfo("AUTO-UPD", $"Background update timer started (interval: {Settings.CheckIntervalHours} hours)");
        }

        /// <summary>
        /// Performs an update check according to the configured strategy
        /// </summary>
        private async Task PerformUpdateCheckAsync()
        {
            // A check that starts while another is running is skipped, not queued.
            if (_isCheckingForUpdates)
            {
                _logger.LogDebug("AUTO-UPD", "Update check already in progress, skipping");
                return;
            }

            try
            {
                _isCheckingForUpdates = true;

                var updateInfo = await CheckForUpdatesAsync();

                // Update last check time
                Settings.LastCheckTime = DateTime.UtcNow;
                // The check time is recorded even when the check failed, because
                // CheckForUpdatesAsync returns null on error just as it does when no update
                // exists.
                SaveSettings();

                if (updateInfo != null)
                {
                    _logger.LogInfo("AUTO-UPD", $"Update available: {updateInfo.Version}");

                    // Notify subscribers
                    UpdateAvailable?.Invoke(updateInfo);

                    // Handle according to strategy
                    await HandleUpdateStrategyAsync(updateInfo);
                }
                else
                {
                    _logger.LogDebug("AUTO-UPD", "No updates available");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("AUTO-UPD", $"Error during background update check: {ex.Message}", ex);
                UpdateError?.Invoke(ex);
            }
            finally
            {
                // Reset even after an exception, so a failed check does not block later ones.
                _isCheckingForUpdates = false;
            }
        }

        /// <summary>
        /// Handles update according to the configured strategy
        /// </summary>
        private async Task HandleUpdateStrategyAsync(UpdateInfo updateInfo)
        {
            // Manual and Prompt only log and rely on UpdateAvailable; OnClose leaves the download
            // pending for ApplyPendingUpdateAsync; Automatic downloads and then applies; any other
            // value does nothing.
            switch (Settings.Strategy)
            {
                case UpdateStrategy.Manual:
                    _logger.LogInfo("AUTO-UPD", "Manual strategy: waiting for user action");
                    // Do nothing, user will be notified via UpdateAvailable event
                    break;

                case UpdateStrategy.OnClose:
                    _logger.LogInfo("AUTO-UPD", "OnClose strategy: downloading update for later");
                    // Download now, apply on close
                    try
                    {
                        await DownloadUpdateAsync(updateInfo);
                    }
                    catch (Exception ex)
                    {
                        // This catch is needed because DownloadUpdateAsync rethrows; without it
                        // the error would reach PerformUpdateCheckAsync's catch and UpdateError
                        // would be raised a second time.
                        _logger.LogError("AUTO-UPD", $"Failed to download update: {ex.Message}", ex);
                    }
                    break;

                case UpdateStrategy.Prompt:
                    _logger.LogInfo("AUTO-UPD", "Prompt strategy: UI should prompt user");
                    // UI should handle prompting based on UpdateAvailable event
                    break;

                case UpdateStrategy.Automatic:
                    _logger.LogInfo("AUTO-UPD", "Automatic strategy: downloading and applying update");
                    // Download and apply immediately
                    try
                    {
                        var filePath = await DownloadUpdateAsync(updateInfo);
                        // Runs only when the download succeeded, using the path it returned.
                        await ApplyUpdateAsync(filePath);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("AUTO-UPD", $"Failed to auto-update: {ex.Message}", ex);
                    }
                    break;
            }
        }

        /// <summary>
        /// Loads update settings from file
        /// </summary>
        private UpdateSettings LoadSettings()
        {
            try
            {
                // A missing file, a read or parse failure, or JSON that deserializes to null all
                // fall through to the defaults, which are not written until the next SaveSettings.
                if (File.Exists(_settingsPath))
                {
                    var json = File.ReadAllText(_settingsPath);
                    var settings = JsonSerializer.Deserialize<UpdateSettings>(json, JsonOptions);

                    if (settings != null)
                    {
                        _logger.LogDebug("AUTO-UPD", "Loaded update settings from file");
                        return settings;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning("AUTO-UPD", $"Failed to load update settings: {ex.Message}");
            }

            // Return default settings
            _logger.LogDebug("AUTO-UPD", "Using default update settings");
            return new UpdateSettings();
        }

        /// <summary>
        /// Saves update settings to file
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                var json = JsonSerializer.Serialize(Settings, JsonOptions);
                // If the write fails, only a warning is logged, and the in-memory Settings keeps
                // the new values.
                File.WriteAllText(_settingsPath, json);
                _logger.LogDebug("AUTO-UPD", "Saved update settings to file");
            }
            catch (Exception ex)
            {
                _logger.LogWarning("AUTO-UPD", $"Failed to save update settings: {ex.Message}");
            }
        }

        /// <summary>
        /// Cleans up old update files
        /// </summary>
        private void CleanupOldUpdates()
        {
            try
            {
                // With any other IUpdateService implementation the cast gives null and cleanup is
                // skipped.
                var updateService = _updateService as UpdateService;
                updateService?.CleanupOldUpdates();
            }
            catch (Exception ex)
            {
                _logger.LogWarning("AUTO-UPD", $"Failed to cleanup old updates: {ex.Message}");
            }
        }

        /// <summary>
        /// Cleans up old backup files
        /// </summary>
        private void CleanupOldBackups()
        {
            try
            {
                var updateService = _updateService as UpdateService;
                updateService?.CleanupOldBackups();
            }
            catch (Exception ex)
            {
                _logger.LogWarning("AUTO-UPD", $"Failed to cleanup old backups: {ex.Message}");
            }
        }

        public void Dispose()
        {
            // Stop cancels a running download but does not dispose its source, so the source is
            // disposed here.
            Stop();
            _downloadCts?.Dispose();
        }
    }
}
