using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces.Launcher;

namespace TalroRio.Horizon.Domain.ClientModels;

/// <summary>
/// Property initializers are the defaults for a fresh install and for any property missing from
/// stored settings.
/// </summary>
public class LauncherSettings
{
    /// <summary>
    /// Gets or sets whether to automatically download and apply game updates.
    /// </summary>
    public bool AutoDownloadUpdates { get; set; } = true;
    /// <summary>
    /// Dark theme is the default.
    /// </summary>
    public AppTheme Theme { get; set; } = AppTheme.Dark;
    /// <summary>
    /// Shared PC mode is off unless the user enables it.
    /// </summary>
    public bool SharedPCMode { get; set; } = false;

    /// <summary>
    /// Gets or sets whether to minimize the launcher to the system tray instead of exiting.
    /// </summary>
    public bool MinimizeToTray { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the initial setup has been completed.
    /// </summary>
    public bool InitialSetupCompleted { get; set; } = false;

    /// <summary>
    /// Gets or sets the window resolution index.
    /// </summary>
    public int WindowResolutionIndex { get; set; } = 1;

    /// <summary>
    /// Gets or sets whether the tray notification has been shown.
    /// </summary>
    public bool HasShownTrayNotification { get; set; } = false;
    
    /// <summary>
    /// Gets or sets the last selected server name.
    /// </summary>
    public string? LastSelectedServerName { get; set; } = null;
    
    /// <summary>
    /// Gets or sets whether event alarms are enabled for favorites.
    /// </summary>
    public bool EventAlarmEnabled { get; set; } = false;
}
