/*
 * Backs the launcher settings screen. It seeds three toggles, a window resolution and the theme
 * from the settings and theme services, and writes each user change back to the settings service.
 * It also listens to both services' change events, so the screen follows changes made elsewhere.
 * Those handlers write the backing fields directly and raise notifications, so a change coming
 * from a service is not sent back to it. The manual update command lets the user pick a .7z
 * archive and reads version.txt inside it with an external 7-Zip executable. It compares that with
 * the running version and, after confirmation, passes a temporary copy to the update manager.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using TalroRio.Horizon.Client.Services;
using TalroRio.Horizon.Domain;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reflection;
using System.Threading.Tasks;

namespace TalroRio.Horizon.Client.ViewModels.Settings
{
    public class LauncherSettingsViewModel : ViewModelBase
    {
        private readonly ILauncherSettingsService _launcherSettingsService;
        private readonly IThemeService _themeService;
        private readonly INavigationService _navigationService;
        private readonly IAutoUpdateManager _autoUpdateManager;
        private readonly IToastService _toastService;
        private readonly IPlatformService _platformService;

        private bool _autoDownloadUpdates;
        private bool _sharedPCMode;
        private bool _minimizeToTray;
        private ResolutionOption _selectedResolution;
        private AppTheme _currentTheme;

        /// <summary>
        /// Name of the file that GetVersionFromArchive extracts from an update archive and parses
        /// as a Version.
        /// </summary>
        private const string VersionFileName = "version.txt";

        /// <summary>
        /// Shared by all instances. Each Index equals its position in the list, which is what lets
        /// a stored WindowResolutionIndex be used directly as a list index after clamping.
        /// </summary>
        public static ObservableCollection<ResolutionOption> ResolutionOptions { get; } = new ObservableCollection<ResolutionOption>
        {
            new ResolutionOption { Index = 0, DisplayName = "1280 x 720 (HD)", Width = 1280, Height = 720 },
            new ResolutionOption { Index = 1, DisplayName = "1366 x 768 (Default)", Width = 1366, Height = 768 },
            new ResolutionOption { Index = 2, DisplayName = "1600 x 900 (HD+)", Width = 1600, Height = 900 },
        };

        /// <summary>
        /// Lazy reads the running version on first use and returns that same Version, possibly
        /// null, for the rest of the process.
        /// </summary>
        private static readonly Lazy<Version> CachedCurrentVersion = new Lazy<Version>(ReadCurrentVersion);

        public bool AutoDownloadUpdates
        {
            get => _autoDownloadUpdates;
            set
            {
                // The equality check keeps a binding that re-sends the current value from
                // triggering another save, so only real changes reach the settings service;
                // SharedPCMode and MinimizeToTray follow the same pattern.
                if (_autoDownloadUpdates != value)
                {
                    this.RaiseAndSetIfChanged(ref _autoDownloadUpdates, value);
                    _launcherSettingsService.SetAutoDownloadUpdatesAsync(value);
                }
            }
        }

        public bool SharedPCMode
        {
            get => _sharedPCMode;
            set
            {
                if (_sharedPCMode != value)
                {
                    this.RaiseAndSetIfChanged(ref _sharedPCMode, value);
                    _launcherSettingsService.SetSharedPCModeAsync(value);
                }
            }
        }

        public bool MinimizeToTray
        {
            get => _minimizeToTray;
            set
            {
                if (_minimizeToTray != value)
                {
                    this.RaiseAndSetIfChanged(ref _minimizeToTray, value);
                    _launcherSettingsService.SetMinimizeToTrayAsync(value);
                }
            }
        }

        public ResolutionOption SelectedResolution
        {
            get => _selectedResolution;
            set
            {
                // Null is ignored, so clearing the selection in the view keeps the previous
                // resolution and stores nothing. A chosen option is saved by its Index, not by its
                // dimensions.
                if (_selectedResolution != value && value != null)
                {
                    this.RaiseAndSetIfChanged(ref _selectedResolution, value);
                    _launcherSettingsService.SetWindowResolutionIndexAsync(value.Index);
                }
            }
        }

        public AppTheme CurrentTheme
        {
            get => _currentTheme;
            // No save happens here: the theme is stored through SetThemeCommand, and this property
            // is updated from the theme service's ThemeChanged event.
            set => this.RaiseAndSetIfChanged(ref _currentTheme, value);
        }

        /// <summary>
        /// Each flag compares CurrentTheme with one AppTheme value, so at most one is true. Because
        /// they are computed, the ThemeChanged handler has to raise their notifications by name.
        /// </summary>
        public bool IsDarkTheme => CurrentTheme == AppTheme.Dark;
        public bool IsLightTheme => CurrentTheme == AppTheme.Light;
        public bool IsConquerClassicTheme => CurrentTheme == AppTheme.ConquerClassic;
        public bool IsMidnightBlueTheme => CurrentTheme == AppTheme.MidnightBlue;
        public bool IsForestTheme => CurrentTheme == AppTheme.Forest;
        public bool IsOledTheme => CurrentTheme == AppTheme.Oled;
        public bool IsFrappeTheme => CurrentTheme == AppTheme.Frappe;
        public bool IsEtherealLightTheme => CurrentTheme == AppTheme.EtherealLight;
        public bool IsPrimalTheme => CurrentTheme == AppTheme.PrimalOG;

        public ReactiveCommand<Unit, Unit> CloseCommand { get; }
        public ReactiveCommand<AppTheme, Unit> SetThemeCommand { get; }
        public ReactiveCommand<Unit, Unit> ApplyManualUpdateCommand { get; }

        public LauncherSettingsViewModel(
            ILauncherSettingsService launcherSettingsService,
            IThemeService themeService,
            INavigationService navigationService,
            IAutoUpdateManager autoUpdateManager,
            IToastService toastService,
            IPlatformService platformService)
        {
            _launcherSettingsService = launcherSettingsService;
            _themeService = themeService;
            _navigationService = navigationService;
            _autoUpdateManager = autoUpdateManager;
            _toastService = toastService;
            _platformService = platformService;

            _autoDownloadUpdates = _launcherSettingsService.Settings.AutoDownloadUpdates;
            _sharedPCMode = _launcherSettingsService.Settings.SharedPCMode;
            _minimizeToTray = _launcherSettingsService.Settings.MinimizeToTray;
            _currentTheme = _themeService.CurrentTheme;
            // Clamps the stored index into the list range before indexing, so a stale or
            // hand-edited value cannot throw: 5 becomes 2 (1600 x 900) and -1 becomes 0 (1280 x
            // 720).
            int safeIndex = Math.Clamp(_launcherSettingsService.Settings.WindowResolutionIndex, 0, ResolutionOptions.Count - 1);
            _selectedResolution = ResolutionOptions[safeIndex];

            CloseCommand = ReactiveCommand.Create(Close);
            SetThemeCommand = ReactiveCommand.Create<AppTheme>(SetTheme);
            ApplyManualUpdateCommand = ReactiveCommand.CreateFromTask(ApplyManualUpdateAsync);

            // Setting CurrentTheme does not notify the derived flags, so every Is*Theme property
            // is raised here after it.
            Action<AppTheme> themeHandler = (theme) =>
            {
                CurrentTheme = theme;
                this.RaisePropertyChanged(nameof(IsDarkTheme));
                this.RaisePropertyChanged(nameof(IsLightTheme));
                this.RaisePropertyChanged(nameof(IsConquerClassicTheme));
                this.RaisePropertyChanged(nameof(IsMidnightBlueTheme));
                this.RaisePropertyChanged(nameof(IsForestTheme));
                this.RaisePropertyChanged(nameof(IsOledTheme));
                this.RaisePropertyChanged(nameof(IsFrappeTheme));
                this.RaisePropertyChanged(nameof(IsEtherealLightTheme));
                this.RaisePropertyChanged(nameof(IsPrimalTheme));
            };
            _themeService.ThemeChanged += themeHandler;

            // Writes the fields, not the properties, so a change coming from the service is shown
            // without the setters saving it back. The resolution index is clamped the same way as
            // in the constructor.
            Action<LauncherSettings> settingsHandler = (settings) =>
            {
                _autoDownloadUpdates = settings.AutoDownloadUpdates;
                _sharedPCMode = settings.SharedPCMode;
                _minimizeToTray = settings.MinimizeToTray;
                int safeIndex = Math.Clamp(settings.WindowResolutionIndex, 0, ResolutionOptions.Count - 1);
                _selectedResolution = ResolutionOptions[safeIndex];

                this.RaisePropertyChanged(nameof(AutoDownloadUpdates));
                this.RaisePropertyChanged(nameof(SharedPCMode));
                this.RaisePropertyChanged(nameof(MinimizeToTray));
                this.RaisePropertyChanged(nameof(SelectedResolution));
            };
            _launcherSettingsService.SettingsChanged += settingsHandler;

            // Detaches both handlers when the view model's disposables are disposed, so the
            // services no longer hold a reference to this instance or call into it.
            Disposables.Add(Disposable.Create(() =>
            {
                _themeService.ThemeChanged -= themeHandler;
                _launcherSettingsService.SettingsChanged -= settingsHandler;
            }));
        }

        /// <summary>
        /// Any exception along the way, including a failed copy or a failure inside the update
        /// manager, ends in the catch, which logs the message and shows it in a toast.
        /// </summary>
        private async Task ApplyManualUpdateAsync()
        {
            try
            {
                // Only the main window of a classic desktop lifetime is used to reach the storage
                // provider. Under any other lifetime the top level is null, and an error toast is
                // shown instead of a picker.
                var topLevel = TopLevel.GetTopLevel(
                    (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);

                if (topLevel == null)
                {
                    _toastService.ShowToastCenterDown("Error", "Unable to open file picker", ToastType.Error);
                    return;
                }

                var filePickerOptions = new FilePickerOpenOptions
                {
                    Title = "Select Launcher Update Archive",
                    AllowMultiple = false,
                    FileTypeFilter = new List<FilePickerFileType>
                    {
                        new FilePickerFileType("7z Archives")
                        {
                            Patterns = new List<string> { "*.7z" }
                        }
                    }
                };

                var result = await topLevel.StorageProvider.OpenFilePickerAsync(filePickerOptions);
                // An empty result means the user cancelled the picker, and nothing is copied.
                if (result.Count == 0 || result[0] == null)
                {
                    return;
                }

                // The local path is read before the picked items are disposed, since only that
                // string is needed afterwards.
                var archivePath = result[0].Path.LocalPath;
                foreach (var file in result)
                {
                    file.Dispose();
                }

                // The archive is copied into a fixed folder under the system temp directory,
                // overwriting any earlier copy with the same file name. The user's file is left
                // untouched, and the update manager works on the copy.
                var updatesDir = Path.Combine(Path.GetTempPath(), "TalroRio_Updates");
                if (!Directory.Exists(updatesDir))
                {
                    Directory.CreateDirectory(updatesDir);
                }

                var tempPath = Path.Combine(updatesDir, Path.GetFileName(archivePath));
                File.Copy(archivePath, tempPath, true);

                var currentVersion = GetCurrentVersion();
                var archiveVersion = GetVersionFromArchive(tempPath);

                // Null here covers every failure of GetVersionFromArchive: no 7-Zip found, a
                // non-zero exit code, no version.txt, an exception, or text that Version.TryParse
                // rejects.
                if (archiveVersion == null)
                {
                    _toastService.ShowToastCenterDown(
                        "Invalid Update",
                        "Could not read version from the selected archive. Ensure it is a valid launcher publish.",
                        ToastType.Error);

                    // Every early exit after the copy deletes the temporary archive and ignores
                    // errors from the delete.
                    try { File.Delete(tempPath); } catch { }
                    return;
                }

                // Uses Version ordering: an archive at 2.1.0 against a running 2.0.5 goes on,
                // while 2.0.5 against 2.0.5 stops here. If the running version is null, comparing
                // with null treats any archive version as newer.
                if (archiveVersion <= currentVersion)
                {
                    _toastService.ShowToastCenterDown(
                        "Update Not Needed",
                        $"Selected version ({archiveVersion.ToString(3)}) is not newer than the current version ({currentVersion?.ToString(3) ?? "unknown"}).",
                        ToastType.Warning);

                    try { File.Delete(tempPath); } catch { }
                    return;
                }

                var confirm = await _toastService.ShowConfirmationToastAsync(
                    "Manual Update",
                    $"Update from {currentVersion?.ToString(3) ?? "unknown"} to {archiveVersion.ToString(3)}?\n\nThe launcher will restart after applying the update.",
                    "Apply",
                    "Cancel");

                // A null result, or any answer other than Confirmed, counts as a cancel.
                if (confirm?.Confirmed != true)
                {
                    try { File.Delete(tempPath); } catch { }
                    return;
                }

                // Reached only with a newer version and an explicit confirmation. The temporary
                // copy is handed over and is not deleted here.
                await _autoUpdateManager.ApplyUpdateAsync(tempPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("LauncherSettingsViewModel: Error in ApplyManualUpdateAsync: " + ex.Message);
                _toastService.ShowToastCenterDown("Update Failed", "Failed to apply update: " + ex.Message, ToastType.Error);
            }
        }

        private static Version GetCurrentVersion()
        {
            return CachedCurrentVersion.Value;
        }

        private static Version ReadCurrentVersion()
        {
            // Prefers the file version of the running executable. If its major, minor and build
            // parts are all zero, it falls back to the entry assembly's version, which is null
            // when there is no entry assembly.
            var processPath = Environment.ProcessPath;
            if (processPath != null)
            {
                var versionInfo = FileVersionInfo.GetVersionInfo(processPath);
                if (versionInfo.FileMajorPart != 0 || versionInfo.FileMinorPart != 0 || versionInfo.FileBuildPart != 0)
                {
                    return new Version(versionInfo.FileMajorPart, versionInfo.FileMinorPart, versionInfo.FileBuildPart, versionInfo.FilePrivatePart);
                }
            }

            return Assembly.GetEntryAssembly()?.GetName().Version;
        }

        private Version GetVersionFromArchive(string archivePath)
        {
            var sevenZipPath = Find7ZipExecutable();
            if (string.IsNullOrEmpty(sevenZipPath))
            {
                return null;
            }

            // A unique folder per call keeps repeated checks from reading each other's
            // version.txt, and the finally block removes it whatever the outcome.
            var tempDir = Path.Combine(Path.GetTempPath(), $"primal_update_check_{Guid.NewGuid()}");
            try
            {
                Directory.CreateDirectory(tempDir);

                var startInfo = new ProcessStartInfo
                {
                    FileName = sevenZipPath,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                // These are 7-Zip arguments: e extracts without folder paths, -o sets the output
                // folder, the file name limits extraction to version.txt, -r searches subfolders
                // for it and -y answers prompts with yes. A version.txt anywhere in the archive
                // therefore lands directly in tempDir.
                startInfo.ArgumentList.Add("e");
                startInfo.ArgumentList.Add(archivePath);
                startInfo.ArgumentList.Add("-o" + tempDir);
                startInfo.ArgumentList.Add(VersionFileName);
                startInfo.ArgumentList.Add("-r");
                startInfo.ArgumentList.Add("-y");

                using var process = Process.Start(startInfo);

                // Reading standard output to the end before waiting drains the pipe, so 7-Zip
                // cannot stall on a full output buffer.
                process?.StandardOutput.ReadToEnd();
                process?.WaitForExit();

                // A null process also takes this branch, because a null exit code is not equal to
                // 0.
                if (process?.ExitCode != 0)
                {
                    return null;
                }

                var versionFilePath = Path.Combine(tempDir, VersionFileName);
                if (!File.Exists(versionFilePath))
                {
                    return null;
                }

                // Surrounding whitespace and line breaks are trimmed. Text such as 2.3.1 parses;
                // anything else yields null.
                var versionText = File.ReadAllText(versionFilePath).Trim();
                return Version.TryParse(versionText, out var parsed) ? parsed : null;
            }
            catch
            {
                return null;
            }
            finally
            {
                try
                {
                    Directory.Delete(tempDir, recursive: true);
                }
                catch
                {
                }
            }
        }

        private string Find7ZipExecutable()
        {
            // Returns the first candidate, in the platform service's order, that exists on disk.
            // An error while checking one candidate moves on to the next.
            foreach (var candidate in _platformService.Get7ZipExecutablePaths())
            {
                try
                {
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Leaves the settings screen through the navigation service.
        /// </summary>
        private void Close() => _navigationService.NavigateBack();

        private void SetTheme(AppTheme theme)
        {
            // Only asks the settings service to store the theme; the view's CurrentTheme changes
            // when the theme service raises ThemeChanged.
            _launcherSettingsService.SetThemeAsync(theme);
        }
    }
}
