using System.Text.RegularExpressions;
using TalroRio.Horizon.Domain.Interfaces.Launcher;

namespace TalroRio.Horizon.Infrastructure.Services;

/// <summary>
/// The theme is one of the launcher settings: SetTheme saves it there, and any change of the
/// saved theme (also through ILauncherSettingsService.SetThemeAsync) raises ThemeChanged.
/// </summary>
public class ThemeService : IThemeService
{
    private readonly ILauncherSettingsService _settings;

    public ThemeService(ILauncherSettingsService settings)
    {
        _settings = settings;
        CurrentTheme = settings.Settings.Theme;
        settings.SettingsChanged += s =>
        {
            if (s.Theme == CurrentTheme)
                return;
            CurrentTheme = s.Theme;
            ThemeChanged?.Invoke(CurrentTheme);
        };
    }

    public AppTheme CurrentTheme { get; private set; }
    public event Action<AppTheme>? ThemeChanged;

    public void SetTheme(AppTheme theme) => _ = _settings.SetThemeAsync(theme);

    public AppTheme LoadSavedTheme() => CurrentTheme = _settings.Settings.Theme;

    /// <summary>
    /// Dark goes to Light; every other theme goes to Dark.
    /// </summary>
    public void ToggleTheme() => SetTheme(CurrentTheme == AppTheme.Dark ? AppTheme.Light : AppTheme.Dark);

    public IReadOnlyList<AppTheme> GetAvailableThemes() => Enum.GetValues<AppTheme>();

    /// <summary>
    /// The member name with spaces between its words, e.g. "MidnightBlue" gives "Midnight Blue".
    /// </summary>
    public string GetThemeDisplayName(AppTheme theme) => Regex.Replace(theme.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
}
