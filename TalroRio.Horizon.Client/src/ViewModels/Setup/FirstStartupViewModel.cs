using System;
using System.Reactive;
using System.Threading.Tasks;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using ReactiveUI;

namespace TalroRio.Horizon.Client.ViewModels.Setup;

/// <summary>
/// ViewModel for the First Startup Slim-Down Wizard.
/// Collects initial user preferences during fresh launcher installation.
/// </summary>
public class FirstStartupViewModel : ViewModelBase
{
    private readonly ILauncherSettingsService _launcherSettingsService;

    #region Observable Properties

    private bool _sharedPCMode;
    private bool _isVisible;

    /// <summary>
    /// Gets or sets whether to automatically download client updates when a server is selected.
    /// </summary>
    public bool AutoDownloadUpdates
    {
        get => _autoDownloadUpdates;
        set => this.RaiseAndSetIfChanged(ref _autoDownloadUpdates, value);
    }
    /// <summary>
    /// Defaults to true but is overwritten in the constructor by the stored setting.
    /// </summary>
    private bool _autoDownloadUpdates = true;

    /// <summary>
    /// Gets or sets whether to show account picker on every game launch.
    /// </summary>
    public bool SharedPCMode
    {
        get => _sharedPCMode;
        set => this.RaiseAndSetIfChanged(ref _sharedPCMode, value);
    }

    /// <summary>
    /// Gets or sets whether to minimize to system tray instead of closing.
    /// </summary>
    public bool MinimizeToTray
    {
        get => _minimizeToTray;
        set => this.RaiseAndSetIfChanged(ref _minimizeToTray, value);
    }
    private bool _minimizeToTray = true;

    /// <summary>
    /// Gets or sets whether the wizard is visible.
    /// </summary>
    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    /// <summary>
    /// Event raised when setup is completed.
    /// </summary>
    public event Action? SetupCompleted;

    #endregion

    #region Commands

    /// <summary>
    /// Command to complete the setup wizard.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ContinueCommand { get; }

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of <see cref="FirstStartupViewModel"/>.
    /// </summary>
    public FirstStartupViewModel(ILauncherSettingsService launcherSettingsService)
    {
        // No null check here, so a null service fails on the next line with
        // NullReferenceException.
        _launcherSettingsService = launcherSettingsService;

        // Initialize with current settings
        AutoDownloadUpdates = _launcherSettingsService.Settings.AutoDownloadUpdates;
        SharedPCMode = _launcherSettingsService.Settings.SharedPCMode;
        MinimizeToTray = _launcherSettingsService.Settings.MinimizeToTray;

        // Initialize command
        ContinueCommand = ReactiveCommand.CreateFromTask(CompleteSetupAsync);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Completes the setup wizard and saves all selections.
    /// </summary>
    private async Task CompleteSetupAsync()
    {
        // Save selections
        await _launcherSettingsService.SetAutoDownloadUpdatesAsync(AutoDownloadUpdates);
        // Saves run one after another; if one throws, later settings are not saved, initial setup
        // is not marked complete and the wizard stays visible.
        await _launcherSettingsService.SetSharedPCModeAsync(SharedPCMode);
        await _launcherSettingsService.SetMinimizeToTrayAsync(MinimizeToTray);
        // Marked complete only after all three preferences are saved, so an interrupted save lets
        // the wizard show again.
        await _launcherSettingsService.CompleteInitialSetupAsync();

        // Hide the wizard
        IsVisible = false;

        // Notify listeners
        SetupCompleted?.Invoke();
    }

    /// <summary>
    /// Checks whether the initial setup wizard should be shown.
    /// </summary>
    public bool ShouldShow()
    {
        return _launcherSettingsService.ShouldShowInitialSetup();
    }

    /// <summary>
    /// Shows the wizard.
    /// </summary>
    public void Show()
    {
        IsVisible = true;
    }

    #endregion
}
