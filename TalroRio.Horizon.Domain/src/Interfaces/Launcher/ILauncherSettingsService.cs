/*
 * Contract for a LauncherSettings holder: load and save it, change single settings asynchronously,
 * and ask whether initial setup should still be shown. Two events carry updates: SettingsChanged
 * passes a LauncherSettings, and WindowResolutionChanged passes an int.
 */
using TalroRio.Horizon.Domain.ClientModels;
using System.Threading.Tasks;

namespace TalroRio.Horizon.Domain.Interfaces.Launcher
{
    public interface ILauncherSettingsService
    {
        LauncherSettings Settings { get; }
        event System.Action<LauncherSettings> SettingsChanged;
        Task<LauncherSettings> LoadSettingsAsync();
        Task SaveSettingsAsync();
        Task SetAutoDownloadUpdatesAsync(bool enabled);
        Task SetSharedPCModeAsync(bool enabled);
        Task SetThemeAsync(AppTheme theme);
        Task CompleteInitialSetupAsync();
        bool ShouldShowInitialSetup();
        Task SetMinimizeToTrayAsync(bool enabled);
        Task SetWindowResolutionIndexAsync(int index);
        Task SetLastSelectedServerNameAsync(string serverName);
        event System.Action<int> WindowResolutionChanged;
        Task SetEventAlarmEnabledAsync(bool enabled);
    }
}
