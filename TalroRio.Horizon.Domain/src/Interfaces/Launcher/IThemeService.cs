/*
 * Contract to set, toggle and load the saved AppTheme, list themes and give their display names;
 * ThemeChanged passes an AppTheme.
 */
using System.Collections.Generic;

namespace TalroRio.Horizon.Domain.Interfaces.Launcher
{
    public interface IThemeService
    {
        AppTheme CurrentTheme { get; }
        event System.Action<AppTheme> ThemeChanged;
        void SetTheme(AppTheme theme);
        AppTheme LoadSavedTheme();
        void ToggleTheme();
        IReadOnlyList<AppTheme> GetAvailableThemes();
        string GetThemeDisplayName(AppTheme theme);
    }
}
