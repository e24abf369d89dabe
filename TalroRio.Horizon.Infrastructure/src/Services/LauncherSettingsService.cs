using System.Text.Json;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;

namespace TalroRio.Horizon.Infrastructure.Services;

/// <summary>
/// Keeps the launcher settings in ApplicationData/TalroRio/launcher-settings.json. They are read
/// when the service is made (defaults when the file is missing or unreadable); every setter raises
/// SettingsChanged and saves the file.
/// </summary>
public class LauncherSettingsService : ILauncherSettingsService
{
    /// <summary>
    /// Indented output keeps the saved file readable when edited by hand.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    private readonly string _path = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TalroRio", "launcher-settings.json");
    private readonly ILoggingService _logger;
    private readonly SemaphoreSlim _saveLock = new(1, 1);

    public LauncherSettingsService(ILoggingService logger)
    {
        _logger = logger;
        // Read in the constructor so Settings is never null, even before LoadSettingsAsync is
        // called.
        Settings = Read();
    }

    public LauncherSettings Settings { get; private set; }
    public event Action<LauncherSettings>? SettingsChanged;
    public event Action<int>? WindowResolutionChanged;

    public Task<LauncherSettings> LoadSettingsAsync()
    {
        Settings = Read();
        // Settings is a new object after this; listeners get the new instance, and references to
        // the old one no longer track changes.
        SettingsChanged?.Invoke(Settings);
        return Task.FromResult(Settings);
    }

    private LauncherSettings Read()
    {
        try
        {
            if (File.Exists(_path))
                return JsonSerializer.Deserialize<LauncherSettings>(File.ReadAllText(_path)) ?? new();
        }
        catch (Exception ex) when (ex is IOException or JsonException)
        {
            // Only IO and JSON errors fall back to defaults; any other exception leaves the
            // constructor or LoadSettingsAsync.
            _logger.LogError("SETTINGS", "Failed to read launcher settings, using defaults", ex);
        }
        return new();
    }

    public async Task SaveSettingsAsync()
    {
        // One write at a time, so two setters running together cannot interleave writes to the
        // same file. Each write saves Settings as it stands when the lock is taken.
        await _saveLock.WaitAsync();
        try
        {
            // Makes the TalroRio folder on the first save.
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            await File.WriteAllTextAsync(_path, JsonSerializer.Serialize(Settings, JsonOptions));
        }
        catch (IOException ex)
        {
            // Save failures are logged, not thrown, so the setters' tasks still complete.
            _logger.LogError("SETTINGS", "Failed to save launcher settings", ex);
        }
        finally
        {
            _saveLock.Release();
        }
    }

    private async Task UpdateAsync(Action<LauncherSettings> change)
    {
        // Raised before the write, on the caller's thread, so listeners (the UI) see the change at once.
        change(Settings);
        SettingsChanged?.Invoke(Settings);
        await SaveSettingsAsync();
    }

    public Task SetAutoDownloadUpdatesAsync(bool enabled) => UpdateAsync(s => s.AutoDownloadUpdates = enabled);
    public Task SetSharedPCModeAsync(bool enabled) => UpdateAsync(s => s.SharedPCMode = enabled);
    public Task SetThemeAsync(AppTheme theme) => UpdateAsync(s => s.Theme = theme);
    public Task CompleteInitialSetupAsync() => UpdateAsync(s => s.InitialSetupCompleted = true);
    public bool ShouldShowInitialSetup() => !Settings.InitialSetupCompleted;
    public Task SetMinimizeToTrayAsync(bool enabled) => UpdateAsync(s => s.MinimizeToTray = enabled);
    public Task SetLastSelectedServerNameAsync(string serverName) => UpdateAsync(s => s.LastSelectedServerName = serverName);
    public Task SetEventAlarmEnabledAsync(bool enabled) => UpdateAsync(s => s.EventAlarmEnabled = enabled);

    public async Task SetWindowResolutionIndexAsync(int index)
    {
        await UpdateAsync(s => s.WindowResolutionIndex = index);
        // Raised after the save, while SettingsChanged came before it.
        WindowResolutionChanged?.Invoke(index);
    }
}
