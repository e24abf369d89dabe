using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using TalroRio.Horizon.Domain.Interfaces;
using ReactiveUI;

namespace TalroRio.Horizon.Client.ViewModels.Settings;

/// <summary>
/// ViewModel for the Display & Audio settings section.
/// Manages resolution dropdown, fullscreen toggle, FPS cap and volume controls.
/// </summary>
public class DisplayAudioSettingsViewModel : ViewModelBase
{
    private readonly IGameSetupService _gameSetupService;
    private readonly ILoginMusicService _loginMusicService;
    private readonly ILoggingService _logger;

    private ResolutionOption? _selectedResolution;
    private bool _isFullscreen;
    private int _fpsCap;
    private int _volume;
    private bool _isAvailable;
    private string? _currentClientPath;

    /// <summary>
    /// Common resolution presets for the game (16:9 and 16:10 widescreen, plus legacy 4:3).
    /// </summary>
    public ObservableCollection<ResolutionOption> Resolutions { get; } = new()
    {
        new ResolutionOption { Index = 0, Width = 1024, Height = 768, DisplayName = "1024 x 768" },
        new ResolutionOption { Index = 1, Width = 1280, Height = 720, DisplayName = "1280 x 720" },
        new ResolutionOption { Index = 2, Width = 1280, Height = 800, DisplayName = "1280 x 800" },
        new ResolutionOption { Index = 3, Width = 1280, Height = 1024, DisplayName = "1280 x 1024" },
        new ResolutionOption { Index = 4, Width = 1366, Height = 768, DisplayName = "1366 x 768" },
        new ResolutionOption { Index = 5, Width = 1440, Height = 900, DisplayName = "1440 x 900" },
        new ResolutionOption { Index = 6, Width = 1600, Height = 900, DisplayName = "1600 x 900" },
        new ResolutionOption { Index = 7, Width = 1680, Height = 1050, DisplayName = "1680 x 1050" },
        new ResolutionOption { Index = 8, Width = 1920, Height = 1080, DisplayName = "1920 x 1080" },
        new ResolutionOption { Index = 9, Width = 2560, Height = 1440, DisplayName = "2560 x 1440" }
    };

    /// <summary>
    /// Currently selected resolution.
    /// </summary>
    public ResolutionOption? SelectedResolution
    {
        get => _selectedResolution;
        set
        {
            // The reference check skips the save when the same option is chosen again.
            if (_selectedResolution != value)
            {
                // Set the field BEFORE save so the save sees the new value
                this.RaiseAndSetIfChanged(ref _selectedResolution, value);
                // Saving from the setter means every user change is written to the client's config
                // immediately.
                SaveResolution();
            }
        }
    }

    /// <summary>
    /// Whether the game runs in fullscreen mode.
    /// </summary>
    public bool IsFullscreen
    {
        get => _isFullscreen;
        set
        {
            if (_isFullscreen != value)
            {
                // Set the field BEFORE save so the save sees the new value
                this.RaiseAndSetIfChanged(ref _isFullscreen, value);
                SaveFullscreen();
            }
        }
    }

    /// <summary>
    /// FPS cap for the game.
    /// </summary>
    public int FpsCap
    {
        get => _fpsCap;
        set
        {
            if (_fpsCap != value)
            {
                // Set the field BEFORE save so the save sees the new value
                this.RaiseAndSetIfChanged(ref _fpsCap, value);
                SaveFpsCap();
            }
        }
    }

    /// <summary>
    /// Music volume (0-100).
    /// </summary>
    public int Volume
    {
        get => _volume;
        set
        {
            if (_volume != value)
            {
                // Set the field BEFORE save so the save sees the new value
                this.RaiseAndSetIfChanged(ref _volume, value);
                SaveVolume();
            }
        }
    }

    /// <summary>
    /// Whether config files are available (a client is selected).
    /// </summary>
    public bool IsAvailable
    {
        get => _isAvailable;
        set => this.RaiseAndSetIfChanged(ref _isAvailable, value);
    }

    /// <summary>
    /// Initializes a new instance of <see cref="DisplayAudioSettingsViewModel"/>.
    /// </summary>
    public DisplayAudioSettingsViewModel(
        IGameSetupService gameSetupService,
        ILoginMusicService loginMusicService,
        ILoggingService logger)
    {
        _gameSetupService = gameSetupService;
        _loginMusicService = loginMusicService;
        _logger = logger;
    }

    /// <summary>
    /// Refreshes the ViewModel with the current client path and loads config values.
    /// </summary>
    /// <param name="clientPath">The path to the selected client executable.</param>
    public void Refresh(string? clientPath = null)
    {
        _currentClientPath = clientPath;

        // No client path means nothing to read or write; fields are reset directly so the Save
        // methods are not called with an empty path.
        if (string.IsNullOrEmpty(clientPath))
        {
            IsAvailable = false;
            // Set backing fields directly WITHOUT triggering save
            _selectedResolution = null;
            _isFullscreen = false;
            _fpsCap = 0;
            _volume = 0;
            // Notify UI of changes
            this.RaisePropertyChanged(nameof(SelectedResolution));
            this.RaisePropertyChanged(nameof(IsFullscreen));
            this.RaisePropertyChanged(nameof(FpsCap));
            this.RaisePropertyChanged(nameof(Volume));
            return;
        }

        IsAvailable = true;

        // Load display settings (negative values mean "not set")
        var width = _gameSetupService.GetWidth(clientPath);
        var height = _gameSetupService.GetHeight(clientPath);
        // Negative means unset and falls back to 1024 x 768; e.g. width -1, height 600 gives 1024
        // x 600, which is not a preset, so the first entry is selected.
        var w = width >= 0 ? width : 1024;
        var h = height >= 0 ? height : 768;
        // A stored size that matches no preset, such as 1920 x 1200, falls back to the first
        // preset without writing it back.
        _selectedResolution = Resolutions.FirstOrDefault(r => r.Width == w && r.Height == h) ?? Resolutions[0];
        this.RaisePropertyChanged(nameof(SelectedResolution));

        _isFullscreen = _gameSetupService.GetFullscreen(clientPath);
        this.RaisePropertyChanged(nameof(IsFullscreen));

        var fps = _gameSetupService.GetFpsCap(clientPath);
        // Unset FPS cap shows as 60; nothing is saved until the user changes it.
        _fpsCap = fps >= 0 ? fps : 60;
        this.RaisePropertyChanged(nameof(FpsCap));

        _logger.LogDebug("DISPLAY-AUDIO-VM",
            $"Loaded: {_selectedResolution.DisplayName}, Fullscreen={_isFullscreen}, FPS={_fpsCap}");

        // Load audio settings
        var vol = _loginMusicService.GetVolume(clientPath);
        // Unset volume shows as 20, again without saving.
        _volume = vol >= 0 ? vol : 20;
        this.RaisePropertyChanged(nameof(Volume));

        _logger.LogDebug("DISPLAY-AUDIO-VM", $"Loaded volume: {_volume}");
    }

    /// <summary>
    /// Clears the ViewModel state (e.g., when no client is selected).
    /// </summary>
    public void Clear()
    {
        IsAvailable = false;
        // Set backing fields directly WITHOUT triggering save
        _selectedResolution = null;
        _isFullscreen = false;
        _fpsCap = 0;
        _volume = 0;
        // Notify UI of changes
        this.RaisePropertyChanged(nameof(SelectedResolution));
        this.RaisePropertyChanged(nameof(IsFullscreen));
        this.RaisePropertyChanged(nameof(FpsCap));
        this.RaisePropertyChanged(nameof(Volume));
        // Path is cleared last; IsAvailable already false blocks any save in between.
        _currentClientPath = null;
    }

    private void SaveResolution()
    {
        // Both the availability flag and path are checked, so a change made while no client is
        // loaded is kept in memory only.
        if (!IsAvailable || string.IsNullOrEmpty(_currentClientPath) || _selectedResolution == null)
            return;

        // Width and height are written separately; if only one succeeds the config holds a mixed
        // size and the warning is logged.
        var widthSaved = _gameSetupService.SetWidth(_selectedResolution.Width, _currentClientPath);
        var heightSaved = _gameSetupService.SetHeight(_selectedResolution.Height, _currentClientPath);

        if (widthSaved && heightSaved)
            _logger.LogDebug("DISPLAY-AUDIO-VM", "Saved resolution: " + _selectedResolution.DisplayName);
        else
            _logger.LogWarning("DISPLAY-AUDIO-VM", "Failed to save resolution: " + _selectedResolution.DisplayName);
    }

    private void SaveFullscreen()
    {
        if (!IsAvailable || string.IsNullOrEmpty(_currentClientPath))
            return;

        var saved = _gameSetupService.SetFullscreen(_isFullscreen, _currentClientPath);
        if (saved)
            _logger.LogDebug("DISPLAY-AUDIO-VM", $"Saved fullscreen: {_isFullscreen}");
        else
            _logger.LogWarning("DISPLAY-AUDIO-VM", $"Failed to save fullscreen: {_isFullscreen}");
    }

    private void SaveFpsCap()
    {
        if (!IsAvailable || string.IsNullOrEmpty(_currentClientPath))
            return;

        var saved = _gameSetupService.SetFpsCap(_fpsCap, _currentClientPath);
        if (saved)
            _logger.LogDebug("DISPLAY-AUDIO-VM", $"Saved FPS cap: {_fpsCap}");
        else
            _logger.LogWarning("DISPLAY-AUDIO-VM", $"Failed to save FPS cap: {_fpsCap}");
    }

    private void SaveVolume()
    {
        if (!IsAvailable || string.IsNullOrEmpty(_currentClientPath))
            return;

        var saved = _loginMusicService.SetVolume(_volume, _currentClientPath);
        if (saved)
            _logger.LogDebug("DISPLAY-AUDIO-VM", $"Saved volume: {_volume}");
        else
            _logger.LogWarning("DISPLAY-AUDIO-VM", $"Failed to save volume: {_volume}");
    }
}
