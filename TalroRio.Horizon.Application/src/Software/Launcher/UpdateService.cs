/*
 * Checks a remote source for a newer launcher build, downloads the package into a temp folder, and
 * installs it by handing off to a generated batch or bash script after the running process exits.
 * The normal order is CheckForUpdatesAsync, then DownloadUpdateAsync, then ApplyUpdateAsync; the
 * last one extracts the archive, backs up each installed file the package will overwrite,
 * validates that backup, writes the platform script and ends the process. The script waits for the
 * old process ID to disappear, copies the new files over the install directory, and restores the
 * backed-up files if the copy fails or the executable is missing. It then restarts the executable
 * and deletes the update and backup folders. A backup_metadata.json file in each backup folder is
 * the contract shared by the C# backup, validation and restore code and by both scripts. Manual
 * rollback, backup listing and the cleanup methods work on the same two temp directories.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Text.Json;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Helpers;
using TalroRio.Horizon.Domain.Interfaces;

namespace TalroRio.Horizon.Application.Software.Launcher
{
    /// <summary>
    /// Construction changes the disk: it empties the update folder and removes every earlier backup
    /// folder. Creating an instance while an update is in progress therefore removes that update's
    /// working files.
    /// </summary>
    public class UpdateService : IUpdateService
    {
        /// <summary>
        /// Supplies the update metadata and downloads the package file, returning the path of the
        /// downloaded file.
        /// </summary>
        private readonly ISoftwareClient _softwareClient;
        private readonly ILoggingService _logger;
        /// <summary>
        /// Supplies the ordered list of candidate 7-Zip executable paths and the error text used
        /// when none of them exists.
        /// </summary>
        private readonly IPlatformService _platformService;
        /// <summary>
        /// Fixed name under the system temp folder, so every instance shares it. The generated
        /// scripts delete the whole folder after the restart step.
        /// </summary>
        private readonly string _tempUpdateDir;
        /// <summary>
        /// Holds one backup_{version}_{timestamp} folder per backup. The constructor clears it, so
        /// backups listed or rolled back later are normally only those made after construction.
        /// </summary>
        private readonly string _backupBaseDir;
        private const string UpdateTestMarkerFileName = "update-test-marker.txt";
        /// <summary>
        /// Read once in the constructor. A newer executable placed on disk does not change this
        /// value until the process restarts.
        /// </summary>
        private readonly string _cachedVersion;

        /// <summary>
        /// Used for both writing and reading the metadata. Property names keep their declared
        /// casing, which the scripts depend on: PowerShell reads .BackedUpFiles, and the bash
        /// filter drops lines naming BackupVersion, BackupDate and TargetVersion.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            WriteIndented = true
        };

        public UpdateService(ISoftwareClient softwareClient, ILoggingService logger, IPlatformService platformService)
        {
            _softwareClient = softwareClient;
            _logger = logger;
            _platformService = platformService;
            // Path.GetTempPath is per user on most systems, so the folder location follows the
            // account running the launcher.
            _tempUpdateDir = Path.Combine(Path.GetTempPath(), "TalroRio_Updates");
            _backupBaseDir = Path.Combine(Path.GetTempPath(), "TalroRio_Backups");

            // Clean up old update files on startup
            if (!Directory.Exists(_tempUpdateDir))
            {
                Directory.CreateDirectory(_tempUpdateDir);
            }
            else
            {
                // Clean up any old files from previous runs
                foreach (var file in Directory.GetFiles(_tempUpdateDir, "*", SearchOption.AllDirectories))
                {
                    // Deletes files at every depth but leaves the subdirectories in place. For
                    // example, an old "extracted" tree survives as empty folders, which
                    // ApplyUpdateAsync deletes again before extracting.
                    File.Delete(file);
                }
            }

            // Clean up old backup directories on startup
            if (!Directory.Exists(_backupBaseDir))
            {
                Directory.CreateDirectory(_backupBaseDir);
            }
            else
            {
                // Remove all old backup directories
                foreach (var oldBackup in Directory.GetDirectories(_backupBaseDir, "*", SearchOption.TopDirectoryOnly))
                {
                    // Recursive delete with no try/catch, so a locked file in an old backup makes
                    // the constructor throw.
                    Directory.Delete(oldBackup, true);
                }
            }

            // CheckForUpdatesAsync and CreateSelectiveBackup see this value through
            // GetCurrentVersion unless an override is set.
            _cachedVersion = ReadFileVersion();
            CheckForUpdateTestMarker();
        }

        private void CheckForUpdateTestMarker()
        {
        }

        /// <summary>
        /// Returns the override version when one is set, otherwise the cached file version. Every
        /// version comparison and every backup folder name goes through this method.
        /// </summary>
        public string GetCurrentVersion()
        {
            // A non-blank override wins and logs a warning on each call, so it appears several
            // times per update check.
            var overrideVersion = UpdateTestMode.GetVersionOverride();
            if (!string.IsNullOrWhiteSpace(overrideVersion))
            {
                _logger.LogWarning("UPD", $"Using version override: {overrideVersion} (set via {UpdateTestMode.VersionOverrideEnvVar})");
                return overrideVersion;
            }

            return GetActualVersion();
        }

        /// <summary>
        /// Always returns the version read at startup and ignores any override.
        /// </summary>
        public string GetActualVersion()
        {
            return _cachedVersion;
        }

        /// <summary>
        /// Prefers the native file version of the running executable and falls back to the assembly
        /// version.
        /// </summary>
        private static string ReadFileVersion()
        {
            // ProcessPath can be null when the path cannot be determined. The assembly fallback
            // covers that case.
            var processPath = Environment.ProcessPath;
            if (processPath != null)
            {
                var versionInfo = FileVersionInfo.GetVersionInfo(processPath);
                if (versionInfo.FileMajorPart != 0 || versionInfo.FileMinorPart != 0 || versionInfo.FileBuildPart != 0)
                {
                    return $"{versionInfo.FileMajorPart}.{versionInfo.FileMinorPart}.{versionInfo.FileBuildPart}.{versionInfo.FilePrivatePart}";
                }
            }

            // Fallback for environments where the native process/file version metadata is unavailable.
            var version = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
            // Version.ToString prints only the parts that are defined. "0.0.0" still parses, so
            // any server version above it counts as newer.
            return version?.ToString() ?? "0.0.0";
        }

        /// <summary>
        /// Returns the server's UpdateInfo only when its version is strictly newer. Null covers no
        /// update, bad data and any exception alike, so callers cannot tell a failure from "up to
        /// date".
        /// </summary>
        public async Task<UpdateInfo?> CheckForUpdatesAsync(CancellationToken ct = default)
        {
            try
            {
                _logger.LogInfo("UPD", "Checking for updates... (Current version: " + GetCurrentVersion() + ")");

                // A null result from the client is treated as "nothing to install", not as an
                // error.
                var updateInfo = await _softwareClient.CheckForUpdatesAsync(ct);

                if (updateInfo == null)
                {
                    _logger.LogInfo("UPD", "No updates available or update check failed");
                    return null;
                }

                if (string.IsNullOrWhiteSpace(updateInfo.Version))
                {
                    _logger.LogWarning("UPD", "Server returned empty version string");
                    return null;
                }

                // Parse versions
                if (!Version.TryParse(GetCurrentVersion(), out var currentVersion))
                {
                    _logger.LogError("UPD", "Invalid current version format: " + GetCurrentVersion(), null);
                    return null;
                }

                // Both strings must parse as System.Version, which needs two to four numeric
                // parts. For example, "1.3" parses, "v1.3" does not.
                if (!Version.TryParse(updateInfo.Version, out var serverVersion))
                {
                    _logger.LogWarning("UPD", $"Server returned invalid version format: '{updateInfo.Version}'");
                    return null;
                }

                if (serverVersion > currentVersion)
                {
                    _logger.LogInfo("UPD", $"Update available: {updateInfo.Version} (Current: {GetCurrentVersion()})");
                    _logger.LogInfo("UPD", $"Update file: {updateInfo.FileName} ({updateInfo.FileSize:N0} bytes)");
                    return updateInfo;
                }

                _logger.LogInfo("UPD", "Already running the latest version");
                return null;
            }
            catch (Exception ex)
            {
                // Cancellation also lands here. An OperationCanceledException is logged as an
                // error and turned into null.
                _logger.LogError("UPD", "Error checking for updates: " + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Unlike the check, failures are logged and rethrown, so the caller must handle them.
        /// </summary>
        public async Task<string?> DownloadUpdateAsync(UpdateInfo updateInfo, CancellationToken ct = default)
        {
            try
            {
                _logger.LogInfo("UPD", "Starting download of update: " + updateInfo.FileName);

                // Download the update using the existing download method
                var downloadPath = await _softwareClient.DownloadUpdateAsync(updateInfo, ct);

                // The client's returned path is verified because File.Move below needs an existing
                // source.
                if (!File.Exists(downloadPath))
                {
                    throw new FileNotFoundException("Downloaded file not found: " + downloadPath);
                }

                // Move to our update directory with proper extension
                var extension = Path.GetExtension(updateInfo.FileName);
                // The name TalroRio_{Version}{extension} is what ApplyUpdateAsync relies on. It
                // strips the prefix to recover the target version and checks the extension to
                // choose the extractor. For example, Version "1.3.10" with FileName "pkg.zip"
                // gives TalroRio_1.3.10.zip.
                var finalPath = Path.Combine(_tempUpdateDir, $"TalroRio_{updateInfo.Version}{extension}");

                // File.Move without overwrite throws when the destination exists, so an earlier
                // download of the same version is removed first.
                if (File.Exists(finalPath))
                {
                    File.Delete(finalPath);
                }

                File.Move(downloadPath, finalPath);

                _logger.LogInfo("UPD", "Update downloaded successfully: " + finalPath);
                return finalPath;
            }
            catch (Exception ex)
            {
                _logger.LogError("UPD", "Error downloading update: " + ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// On success this method does not return: LaunchUpdater ends the process. It only comes
        /// back to the caller by throwing.
        /// </summary>
        public async Task ApplyUpdateAsync(string updateFilePath, CancellationToken ct = default)
        {
            // Declared outside the try so the catch can tell whether a backup folder was already
            // created.
            string? backupDir = null;
            try
            {
                _logger.LogInfo("UPD", "Applying update from: " + updateFilePath);

                // The archive check is by file name only. Any name ending in .7z or .zip passes,
                // whatever its contents.
                if (!File.Exists(updateFilePath))
                {
                    throw new FileNotFoundException("Update file not found: " + updateFilePath);
                }

                // Check if update file is a 7z or zip archive
                if (!updateFilePath.EndsWith(".7z", StringComparison.OrdinalIgnoreCase) &&
                    !updateFilePath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("Update file must be a .7z or .zip archive");
                }

                // Get current application directory
                var appDirectory = AppContext.BaseDirectory;
                // One fixed folder is shared by all updates, and the generated script copies from
                // it after this process has exited.
                var updateExtractPath = Path.Combine(_tempUpdateDir, "extracted");

                // Extract version from filename (TalroRio_1.3.2.0.7z -> 1.3.2.0)
                var targetVersion = Path.GetFileNameWithoutExtension(updateFilePath).Replace("TalroRio_", "");

                // Clean and extract update
                if (Directory.Exists(updateExtractPath))
                {
                    // ZipFile.ExtractToDirectory throws when a destination file already exists, so
                    // leftovers from an earlier extraction must go first.
                    Directory.Delete(updateExtractPath, true);
                }
                Directory.CreateDirectory(updateExtractPath);

                _logger.LogInfo("UPD", "Extracting update package...");
                // Either extractor can throw. Nothing has been backed up yet at this point, so the
                // catch has nothing to restore.
                await ExtractArchiveAsync(updateFilePath, updateExtractPath, ct);

                // Handle nested folder structure (like Horizon.Client-Windows-x64/)
                var subDirs = Directory.GetDirectories(updateExtractPath);
                var files = Directory.GetFiles(updateExtractPath);

                // A lone wrapper folder with no loose files is treated as the package root. Only
                // one level is unwrapped: extracted/App/App/... would use extracted/App as the
                // root.
                if (subDirs.Length == 1 && files.Length == 0)
                {
                    // Direct nested structure: updateExtractPath/Horizon.Client-Windows-x64/
                    updateExtractPath = subDirs[0];
                    _logger.LogInfo("UPD", "Using nested extract path: " + updateExtractPath);
                }

                // Create selective backup of files that will be updated
                _logger.LogInfo("UPD", "Creating selective backup of files to be updated...");
                // Relative paths are taken from the possibly unwrapped root, so they match the
                // install layout that the script copies into.
                backupDir = CreateSelectiveBackup(updateExtractPath, appDirectory, targetVersion);

                // Validate backup was created successfully
                if (!ValidateBackup(backupDir))
                {
                    // ValidateBackup also fails when nothing was backed up. An update made only of
                    // files not yet installed is therefore aborted here.
                    throw new InvalidOperationException("Backup validation failed. Update aborted.");
                }

                // The script is built with this process's ID and the executable path, and the
                // backup folder is passed in, so it must be generated in the process that is about
                // to exit.
                _logger.LogInfo("UPD", "Backup validated successfully");

                // Create update script with rollback support
                var updateScriptPath = CreateUpdateScriptWithRollback(updateExtractPath, appDirectory, backupDir);

                _logger.LogInfo("UPD", "Created update script with rollback: " + updateScriptPath);
                // LaunchUpdater calls Environment.Exit(0) after starting the script, so no code
                // after it runs and the catch below is never reached for a successful launch.
                _logger.LogInfo("UPD", "Launching updater and exiting current application...");

                // Launch the update script and exit
                LaunchUpdater(updateScriptPath);
            }
            catch (Exception ex)
            {
                // Errors here happen before the script copies anything, so this method never wrote
                // to the install directory. The restore still copies every backed-up file over its
                // original. A restore failure is only logged, and the original exception is
                // rethrown.
                _logger.LogError("UPD", "Error applying update: " + ex.Message, ex);

                // Attempt rollback if backup exists
                if (backupDir != null && Directory.Exists(backupDir))
                {
                    try
                    {
                        _logger.LogInfo("UPD", "Attempting to rollback due to error...");
                        RestoreFromBackup(backupDir, AppContext.BaseDirectory);
                        _logger.LogInfo("UPD", "Rollback completed successfully");
                    }
                    catch (Exception rollbackEx)
                    {
                        _logger.LogError("UPD", "Rollback failed: " + rollbackEx.Message, rollbackEx);
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Returns the path of the written script. Every path, the process ID and the executable
        /// path are pasted into the script text when it is generated; nothing is passed at run
        /// time.
        /// </summary>
        private string CreateUpdateScriptWithRollback(string sourcePath, string targetPath, string backupPath)
        {
            var pid = Environment.ProcessId;
            // MainModule can be null. The fallback name is then joined to the install directory,
            // which is also the path the script checks for after copying.
            var exePath = Process.GetCurrentProcess().MainModule?.FileName ?? Path.Combine(targetPath, GetPlatformExecutableName());

            if (OperatingSystem.IsWindows())
            {
                var scriptPath = Path.Combine(_tempUpdateDir, "update.bat");
                var metadataPath = Path.Combine(backupPath, "backup_metadata.json");
                // In this verbatim interpolated string, "" becomes one quote character. The batch
                // script polls tasklist every second while a line for this PID that contains
                // "TalroRio" is listed, then copies the tree with xcopy. A nonzero errorlevel or a
                // missing executable jumps to ROLLBACK. Rollback reads BackedUpFiles through
                // PowerShell, turns / into \ with delayed expansion, and copies each existing
                // backup file back; the trailing * marks the destination as a file, so xcopy does
                // not ask. Both paths end at RESTART, which starts the executable and removes both
                // folders.
                var script = $@"@echo off
echo TalroRio Update Script with Rollback Support
echo Waiting for launcher to close...

:WAIT_LOOP
tasklist /FI ""PID eq {pid}"" 2>NUL | find /I /N ""TalroRio""
if ""%ERRORLEVEL%""==""0"" (
    timeout /t 1 /nobreak >nul
    goto WAIT_LOOP
)

echo Launcher closed. Applying update...
timeout /t 1 /nobreak >nul

echo Copying new files...
xcopy /E /Y /I ""{sourcePath}\*"" ""{targetPath}""
if errorlevel 1 goto ROLLBACK

echo Verifying update...
if not exist ""{exePath}"" goto ROLLBACK

echo Update applied successfully!
goto RESTART

:ROLLBACK
echo ERROR: Update failed! Rolling back to previous version...
if not exist ""{metadataPath}"" (
    echo ERROR: Backup metadata not found! Cannot rollback.
    goto RESTART
)

echo Restoring files from backup...
setlocal EnableDelayedExpansion
for /f ""tokens=*"" %%f in ('powershell -NoProfile -Command ""(Get-Content '{metadataPath}' | ConvertFrom-Json).BackedUpFiles""') do (
    set ""file=%%f""
    set ""file=!file:/=\!""
    if exist ""{backupPath}\!file!"" (
        xcopy /Y ""{backupPath}\!file!"" ""{targetPath}\!file!*""
    )
)
endlocal
echo Rollback completed.

:RESTART
echo Restarting launcher...
timeout /t 2 /nobreak >nul

start """" ""{exePath}""

echo Cleaning up...
timeout /t 2 /nobreak >nul
cd /d ""%TEMP%""
rd /s /q ""{_tempUpdateDir}""
rd /s /q ""{backupPath}""

exit
";
                // Overwrites any earlier update.bat in the update folder.
                File.WriteAllText(scriptPath, script);
                return scriptPath;
            }
            else if (OperatingSystem.IsLinux() || OperatingSystem.IsMacOS())
            {
                // Linux and macOS share one bash script. Any other OS throws below.
                var scriptPath = Path.Combine(_tempUpdateDir, "update.sh");
                var metadataPath = Path.Combine(backupPath, "backup_metadata.json");
                // {{ and }} produce literal braces for the bash function. kill -0 only tests
                // whether the PID still exists. The rollback pulls every quoted string from the
                // metadata and drops lines with the three excluded key names. A token is copied
                // back only when the backup folder holds a file with that name, so version and
                // date values fail the -f test. After a rollback the script continues to
                // verification and restart. The executable is started in the background before
                // both folders are deleted.
                var script = $@"#!/bin/bash
echo ""TalroRio Update Script with Rollback Support""
echo ""Waiting for launcher to close...""

# Wait for process to exit
while kill -0 {pid} 2>/dev/null; do
    sleep 1
done

echo ""Launcher closed. Applying update...""
sleep 1

# Function to perform rollback
rollback() {{
    echo ""ERROR: Update failed! Rolling back to previous version...""

    if [ ! -f ""{metadataPath}"" ]; then
        echo ""ERROR: Backup metadata not found! Cannot rollback.""
        return 1
    fi

    echo ""Restoring files from backup...""

    # Read backed up files from metadata and restore them
    cat ""{metadataPath}"" | grep -o '""[^""]*""' | grep -v ""BackupVersion\|BackupDate\|TargetVersion"" | sed 's/""//g' | while read -r file; do
        if [ -f ""{backupPath}/$file"" ]; then
            target_dir=""$(dirname ""{targetPath}/$file"")""
            mkdir -p ""$target_dir""
            cp -f ""{backupPath}/$file"" ""{targetPath}/$file""
            echo ""Restored: $file""
        fi
    done

    echo ""Rollback completed.""
    return 0
}}

echo ""Copying new files...""
if ! cp -Rf ""{sourcePath}/""* ""{targetPath}/""; then
    rollback
fi

echo ""Verifying update...""
if [ ! -f ""{exePath}"" ]; then
    rollback
fi

echo ""Update applied successfully!""
echo ""Restarting launcher...""
sleep 2

""{exePath}"" &

echo ""Cleaning up...""
sleep 2
cd /tmp
rm -rf ""{_tempUpdateDir}""
rm -rf ""{backupPath}""

exit 0
";
                File.WriteAllText(scriptPath, script);

                // Make script executable on Linux/macOS
                if (OperatingSystem.IsLinux() || OperatingSystem.IsMacOS())
                {
                    // Waits so the mode change is done before launch. Process.Start may return
                    // null, in which case ?. skips the wait.
                    Process.Start("chmod", $"+x \"{scriptPath}\"")?.WaitForExit();
                }

                return scriptPath;
            }
            else
            {
                throw new PlatformNotSupportedException("Update script creation not supported on this platform");
            }
        }

        /// <summary>
        /// Starts the script as a separate process and then ends this process with exit code 0.
        /// </summary>
        private void LaunchUpdater(string scriptPath)
        {
            var startInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                CreateNoWindow = false
            };

            if (OperatingSystem.IsWindows())
            {
                // With UseShellExecute set to true, Windows opens the .bat file directly through
                // its file association.
                startInfo.FileName = scriptPath;
            }
            else if (OperatingSystem.IsLinux() || OperatingSystem.IsMacOS())
            {
                // Runs the script through bash explicitly, with the path quoted so spaces in the
                // temp path survive.
                startInfo.FileName = "/bin/bash";
                startInfo.Arguments = $"\"{scriptPath}\"";
            }
            else
            {
                throw new PlatformNotSupportedException("Updater launch not supported on this platform");
            }

            // The script process is not awaited. It keeps running after Environment.Exit ends this
            // process.
            Process.Start(startInfo);

            // Exit so the updater can replace the files
            Environment.Exit(0);
        }

        private List<string> GetUpdateFileList(string archivePath)
        {
            if (archivePath.EndsWith(".7z", StringComparison.OrdinalIgnoreCase))
            {
                return GetFileListFrom7z(archivePath);
            }
            else
            {
                var fileList = new List<string>();

                using var archive = ZipFile.OpenRead(archivePath);
                foreach (var entry in archive.Entries)
                {
                    if (!string.IsNullOrEmpty(entry.Name))
                    {
                        fileList.Add(entry.FullName);
                    }
                }

                return fileList;
            }
        }

        private List<string> GetFileListFrom7z(string archivePath)
        {
            var sevenZipPath = Find7ZipExecutable();
            if (string.IsNullOrEmpty(sevenZipPath))
                throw new FileNotFoundException("7-Zip executable not found. " + _platformService.Get7ZipErrorMessage());

            var processInfo = new ProcessStartInfo
            {
                FileName = sevenZipPath,
                Arguments = $"l \"{archivePath}\" -slt",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            using var process = Process.Start(processInfo);
            if (process == null)
                throw new InvalidOperationException("Failed to start 7-Zip process");

            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            if (process.ExitCode != 0)
                throw new InvalidOperationException($"7-Zip listing failed with exit code {process.ExitCode}");

            var fileList = new List<string>();
            var lines = output.Split('\n', StringSplitOptions.TrimEntries);

            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].StartsWith("Path = ", StringComparison.Ordinal) && i > 0)
                {
                    var filePath = lines[i][7..]; // Remove "Path = " prefix
                    var isDirectory = false;

                    // Check if this is a directory entry by looking for "Folder = +" in the entry
                    for (int j = i + 1; j < lines.Length && !lines[j].StartsWith("Path = ", StringComparison.Ordinal); j++)
                    {
                        if (lines[j] == "Folder = +")
                        {
                            isDirectory = true;
                            break;
                        }
                    }

                    if (!isDirectory && !string.IsNullOrEmpty(filePath))
                    {
                        fileList.Add(filePath);
                    }
                }
            }

            return fileList;
        }

        /// <summary>
        /// Picks the extractor by extension. Anything not ending in .7z is opened as a zip, and
        /// ApplyUpdateAsync has already limited input to these two.
        /// </summary>
        private async Task ExtractArchiveAsync(string archivePath, string extractPath, CancellationToken ct)
        {
            if (archivePath.EndsWith(".7z", StringComparison.OrdinalIgnoreCase))
            {
                await Extract7zArchiveAsync(archivePath, extractPath, ct);
            }
            else
            {
                // The token only prevents the work from starting. Once extraction begins it runs
                // to completion.
                await Task.Run(() =>
                {
                    ZipFile.ExtractToDirectory(archivePath, extractPath);
                }, ct);
            }
        }

        /// <summary>
        /// Uses an external 7-Zip executable and throws when none is found, when it fails to start
        /// or when it exits nonzero.
        /// </summary>
        private async Task Extract7zArchiveAsync(string archivePath, string extractPath, CancellationToken ct)
        {
            var sevenZipPath = Find7ZipExecutable();
            if (string.IsNullOrEmpty(sevenZipPath))
                throw new FileNotFoundException("7-Zip executable not found. " + _platformService.Get7ZipErrorMessage());

            await Task.Run(() =>
            {
                // "x" extracts with full paths, -o takes the output folder with no space after it,
                // and -y answers yes to overwrite prompts.
                var processInfo = new ProcessStartInfo
                {
                    FileName = sevenZipPath,
                    Arguments = $"x \"{archivePath}\" -o\"{extractPath}\" -y",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };

                using var process = Process.Start(processInfo);
                if (process == null)
                    throw new InvalidOperationException("Failed to start 7-Zip process");

                // Standard output is drained before WaitForExit so a full redirected pipe cannot
                // block 7-Zip. Standard error is read only after a failure.
                _ = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    var error = process.StandardError.ReadToEnd();
                    throw new InvalidOperationException($"7-Zip extraction failed (exit code {process.ExitCode}): {error}");
                }
            }, ct);
        }

        /// <summary>
        /// Returns the first candidate that exists on disk, in the platform service's order, or
        /// null when none does.
        /// </summary>
        private string? Find7ZipExecutable()
        {
            var candidates = _platformService.Get7ZipExecutablePaths();

            foreach (var candidate in candidates)
            {
                try
                {
                    if (File.Exists(candidate))
                        return candidate;
                }
                catch { }
            }

            return null;
        }

        /// <summary>
        /// Copies each install file that the package would overwrite into a new timestamped folder,
        /// writes the metadata and returns the folder path. Files that are only in the package are
        /// not recorded.
        /// </summary>
        private string CreateSelectiveBackup(string extractedUpdatePath, string targetDirectory, string targetVersion)
        {
            try
            {
                // An override version, when set, names the backup and is stored as BackupVersion.
                var currentVersion = GetCurrentVersion();
                var backupDir = Path.Combine(_backupBaseDir, $"backup_{currentVersion}_{DateTime.Now:yyyyMMdd_HHmmss}");
                Directory.CreateDirectory(backupDir);

                _logger.LogInfo("UPD", "Creating selective backup in: " + backupDir);

                // Get list of files in update package
                var updateFiles = Directory.GetFiles(extractedUpdatePath, "*", SearchOption.AllDirectories)
                    .Select(f => Path.GetRelativePath(extractedUpdatePath, f))
                    .ToList();

                _logger.LogInfo("UPD", $"Update contains {updateFiles.Count} files");

                // Backup only files that will be overwritten
                var backedUpFiles = new List<string>();

                foreach (var relativePath in updateFiles)
                {
                    // Relative paths use the platform separator. The Windows script also turns any
                    // / into \ before copying back.
                    var targetFile = Path.Combine(targetDirectory, relativePath);

                    // Only backup if file exists in current installation
                    if (File.Exists(targetFile))
                    {
                        var backupFile = Path.Combine(backupDir, relativePath);
                        var backupFileDir = Path.GetDirectoryName(backupFile);

                        if (!string.IsNullOrEmpty(backupFileDir) && !Directory.Exists(backupFileDir))
                        {
                            Directory.CreateDirectory(backupFileDir);
                        }

                        // Overwrite is allowed, so the backup always holds the installed copy from
                        // this run.
                        File.Copy(targetFile, backupFile, true);
                        backedUpFiles.Add(relativePath);
                    }
                }

                _logger.LogInfo("UPD", $"Backed up {backedUpFiles.Count} files that will be updated");

                // Create backup metadata
                var metadata = new BackupMetadata
                {
                    BackupVersion = currentVersion,
                    BackupDate = DateTime.UtcNow,
                    BackedUpFiles = backedUpFiles,
                    TargetVersion = targetVersion
                };

                var metadataPath = Path.Combine(backupDir, "backup_metadata.json");
                // BackedUpFiles is the list that validation, the C# restore and both scripts walk.
                var metadataJson = JsonSerializer.Serialize(metadata, JsonOptions);
                File.WriteAllText(metadataPath, metadataJson);

                _logger.LogInfo("UPD", $"Backup metadata saved: {metadataPath}");

                return backupDir;
            }
            catch (Exception ex)
            {
                _logger.LogError("UPD", "Error creating selective backup: " + ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Returns false instead of throwing on any failure, including unreadable JSON.
        /// </summary>
        private bool ValidateBackup(string backupDir)
        {
            try
            {
                var metadataPath = Path.Combine(backupDir, "backup_metadata.json");

                if (!File.Exists(metadataPath))
                {
                    _logger.LogWarning("UPD", "Backup metadata not found");
                    return false;
                }

                var metadata = JsonSerializer.Deserialize<BackupMetadata>(File.ReadAllText(metadataPath), JsonOptions);
                // Null metadata or an empty file list both count as invalid.
                if (metadata == null || metadata.BackedUpFiles.Count == 0)
                {
                    _logger.LogWarning("UPD", "Invalid backup metadata");
                    return false;
                }

                // Verify that all backed up files exist
                foreach (var relativePath in metadata.BackedUpFiles)
                {
                    // Checks existence only. File contents and sizes are not compared.
                    var backupFile = Path.Combine(backupDir, relativePath);
                    if (!File.Exists(backupFile))
                    {
                        _logger.LogWarning("UPD", $"Backup file missing: {relativePath}");
                        return false;
                    }
                }

                _logger.LogInfo("UPD", $"Backup validated: {metadata.BackedUpFiles.Count} files");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("UPD", "Error validating backup: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Throws when the metadata is missing or unreadable. Listed files missing from the backup
        /// are skipped, and missing target folders are created.
        /// </summary>
        private void RestoreFromBackup(string backupDir, string targetDirectory)
        {
            try
            {
                _logger.LogInfo("UPD", "Restoring from backup: " + backupDir);

                var metadataPath = Path.Combine(backupDir, "backup_metadata.json");
                var metadata = JsonSerializer.Deserialize<BackupMetadata>(File.ReadAllText(metadataPath), JsonOptions);

                if (metadata == null)
                {
                    throw new InvalidOperationException("Failed to read backup metadata");
                }

                // Restore each backed up file
                foreach (var relativePath in metadata.BackedUpFiles)
                {
                    var backupFile = Path.Combine(backupDir, relativePath);
                    var targetFile = Path.Combine(targetDirectory, relativePath);

                    if (File.Exists(backupFile))
                    {
                        var targetFileDir = Path.GetDirectoryName(targetFile);

                        if (!string.IsNullOrEmpty(targetFileDir) && !Directory.Exists(targetFileDir))
                        {
                            Directory.CreateDirectory(targetFileDir);
                        }

                        // Overwrites the installed file. Files the update added, which have no
                        // backup, stay in place.
                        File.Copy(backupFile, targetFile, true);
                    }
                }

                _logger.LogInfo("UPD", $"Restored {metadata.BackedUpFiles.Count} files from backup");
            }
            catch (Exception ex)
            {
                _logger.LogError("UPD", "Error restoring from backup: " + ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Never throws. It returns an empty list when the base folder is missing, and folders with
        /// unreadable metadata are skipped with a warning.
        /// </summary>
        public async Task<List<BackupMetadata>> GetAvailableBackupsAsync()
        {
            var backups = new List<BackupMetadata>();

            try
            {
                if (!Directory.Exists(_backupBaseDir))
                {
                    return backups;
                }

                var backupDirs = Directory.GetDirectories(_backupBaseDir, "backup_*");

                foreach (var backupDir in backupDirs)
                {
                    try
                    {
                        var metadataPath = Path.Combine(backupDir, "backup_metadata.json");
                        if (File.Exists(metadataPath))
                        {
                            // ConfigureAwait(false) means the rest of the loop may continue off
                            // the caller's context.
                            var metadataJson = await File.ReadAllTextAsync(metadataPath).ConfigureAwait(false);
                            var metadata = JsonSerializer.Deserialize<BackupMetadata>(metadataJson, JsonOptions);

                            if (metadata != null)
                            {
                                backups.Add(metadata);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning("UPD", $"Failed to read backup metadata from {backupDir}: {ex.Message}");
                    }
                }

                _logger.LogInfo("UPD", $"Found {backups.Count} available backups");
            }
            catch (Exception ex)
            {
                _logger.LogError("UPD", "Error getting available backups: " + ex.Message, ex);
            }

            return backups;
        }

        /// <summary>
        /// Does all its work synchronously and returns a completed task. Every failure path returns
        /// false instead of throwing.
        /// </summary>
        public Task<bool> RollbackToBackupAsync(string backupVersion)
        {
            try
            {
                _logger.LogInfo("UPD", $"Attempting manual rollback to version: {backupVersion}");

                if (!Directory.Exists(_backupBaseDir))
                {
                    _logger.LogError("UPD", "Backup directory does not exist", null);
                    return Task.FromResult(false);
                }

                // Find the most recent backup for the specified version
                var backupDirs = Directory.GetDirectories(_backupBaseDir, $"backup_{backupVersion}_*");
                // One version can have several backups. The newest by folder creation time is
                // used.
                if (backupDirs.Length == 0)
                {
                    _logger.LogError("UPD", $"No backup found for version: {backupVersion}", null);
                    return Task.FromResult(false);
                }

                // Use the most recent backup
                var backupDir = backupDirs.OrderByDescending(d => Directory.GetCreationTime(d)).First();

                // Validate backup
                if (!ValidateBackup(backupDir))
                {
                    _logger.LogError("UPD", "Backup validation failed", null);
                    return Task.FromResult(false);
                }

                // Restore from backup
                var appDirectory = AppContext.BaseDirectory;
                // Copies backed-up files over the files of the application that is currently
                // running.
                RestoreFromBackup(backupDir, appDirectory);

                _logger.LogInfo("UPD", $"Successfully rolled back to version: {backupVersion}");
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                _logger.LogError("UPD", "Error during manual rollback: " + ex.Message, ex);
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Keeps the three newest backup folders by creation time. For example, five folders lose
        /// the two oldest, and with two folders the log reports "Kept 2".
        /// </summary>
        public void CleanupOldBackups()
        {
            try
            {
                if (Directory.Exists(_backupBaseDir))
                {
                    var backupDirs = Directory.GetDirectories(_backupBaseDir, "backup_*")
                        .Select(d => new DirectoryInfo(d))
                        .OrderByDescending(d => d.CreationTime)
                        .ToList();

                    // Keep only the 3 most recent backups
                    foreach (var backupDir in backupDirs.Skip(3))
                    {
                        try
                        {
                            Directory.Delete(backupDir.FullName, true);
                            _logger.LogDebug("UPD", "Deleted old backup: " + backupDir.Name);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning("UPD", $"Failed to delete old backup {backupDir.Name}: {ex.Message}");
                        }
                    }

                    // A folder that failed to delete is still counted as deleted in this message.
                    _logger.LogInfo("UPD", $"Cleaned up old backups. Kept {Math.Min(backupDirs.Count, 3)} most recent.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning("UPD", "Failed to cleanup old backups: " + ex.Message);
            }
        }

        /// <summary>
        /// Only top-level .zip and .7z files are considered, and only those last written more than
        /// seven days before now (local time) are deleted.
        /// </summary>
        public void CleanupOldUpdates()
        {
            try
            {
                if (Directory.Exists(_tempUpdateDir))
                {
                    var oldFiles = Directory.GetFiles(_tempUpdateDir, "*.zip")
                        .Concat(Directory.GetFiles(_tempUpdateDir, "*.7z"))
                        .ToArray();

                    foreach (var oldFile in oldFiles)
                    {
                        try
                        {
                            var fileInfo = new FileInfo(oldFile);
                            if (fileInfo.LastWriteTime < DateTime.Now.AddDays(-7)) // Remove files older than 7 days
                            {
                                File.Delete(oldFile);
                                _logger.LogDebug("UPD", "Deleted old update file: " + oldFile);
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning("UPD", $"Failed to delete old update file {oldFile}: {ex.Message}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning("UPD", "Failed to cleanup old updates: " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes both working folders entirely, plus temp-folder directories that look like patch
        /// folders. Each deletion is attempted separately, so one failure does not stop the rest.
        /// </summary>
        public void CleanupTempFiles()
        {
            // Clean up update-related temp directories
            TryDeleteDirectory(_tempUpdateDir, "temp update directory");
            TryDeleteDirectory(_backupBaseDir, "temp backup directory");

            // Also clean up any patch-related temp directories
            try
            {
                var patchTempDirs = Directory.GetDirectories(Path.GetTempPath())
                    .Where(d =>
                    {
                        var name = Path.GetFileName(d);
                        // 36 is the length of the hyphenated GUID form (8-4-4-4-12 hex digits).
                        // TryParse confirms the name really is a GUID.
                        return name.StartsWith("PrimalPatch_", StringComparison.OrdinalIgnoreCase) ||
                               (name.Length == 36 && Guid.TryParse(name, out _)); // GUID format
                    });

                foreach (var dir in patchTempDirs)
                {
                    TryDeleteDirectory(dir, Path.GetFileName(dir));
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning("UPD", "Failed to scan temp directory for cleanup: " + ex.Message);
            }
        }

        /// <summary>
        /// Recursive delete that only logs on failure. A missing path is silently ignored.
        /// </summary>
        private void TryDeleteDirectory(string path, string label)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                    _logger.LogInfo("UPD", $"Cleaned up {label}");
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning("UPD", $"Failed to cleanup {label}: {ex.Message}");
            }
        }

        /// <summary>
        /// Only used when MainModule is unavailable. Both non-Windows branches give the same name
        /// without an extension.
        /// </summary>
        private static string GetPlatformExecutableName()
        {
            return OperatingSystem.IsWindows()
                ? "TalroRio.Horizon.Client.Desktop.exe"
                : OperatingSystem.IsMacOS()
                    ? "TalroRio.Horizon.Client.Desktop"
                    : "TalroRio.Horizon.Client.Desktop";
        }
    }
}
