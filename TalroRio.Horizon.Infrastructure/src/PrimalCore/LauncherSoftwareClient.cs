/*
 * Checks for a newer launcher build and downloads it into a temporary file, reporting progress as
 * it goes. CheckForUpdatesAsync first consults UpdateTestMode. In local test mode it describes a
 * local file instead of asking the server. Otherwise it reads a software-info text, parses the
 * launcher version from it, and looks up that version's file name, date and size in a launcher
 * list. DownloadUpdateAsync takes the UpdateInfo from that check and uses the same test-mode
 * switch to either copy the local file or stream the server file. Both paths write BUFFER_SIZE
 * chunks to a new temp file, take percentages from FileSize, and delete the temp file before
 * rethrowing on failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;
using TalroRio.Horizon.Infrastructure.Extensions;
using TalroRio.Horizon.Domain.Helpers;
using TalroRio.Horizon.Infrastructure.PrimalCore.Interfaces;

namespace TalroRio.Horizon.Infrastructure.PrimalCore;

/// <summary>
/// Holds no mutable state between calls, so each check or download works only on its own locals and
/// the injected services.
/// </summary>
internal class LauncherSoftwareClient : ISoftwareClient
{
    public readonly ILoggingService _logger;
    private readonly IProgressService _progressService;
    private readonly IPrimalDownloads _api;

    /// <summary>
    /// Chunk size for both copy loops and the internal buffer size of every FileStream opened here;
    /// a single read fills at most this many bytes.
    /// </summary>
    private const int BUFFER_SIZE = 8192;

    public LauncherSoftwareClient(ILoggingService logger, IProgressService progressService, IPrimalDownloads api)
    {
        _logger = logger;
        _progressService = progressService;
        _api = api;
    }

    /// <summary>
    /// Any outcome other than a found update gives null rather than an exception: a missing test
    /// file, empty or unparseable info text, no matching file entry, a cancellation or any other
    /// error.
    /// </summary>
    public async Task<UpdateInfo?> CheckForUpdatesAsync(CancellationToken ct = default)
    {
        try
        {
            // LOCAL TEST MODE: Check if test update path is configured
            if (UpdateTestMode.IsVersionOverrideActive)
            {
                var testUpdatePath = UpdateTestMode.GetTestUpdatePath();

                // Only a configured path that does not exist on disk stops the check here; a blank
                // or empty path passes this guard and continues to the checks below.
                if (!string.IsNullOrWhiteSpace(testUpdatePath) && !File.Exists(testUpdatePath))
                {
                    _logger.LogError("UPD", $"LOCAL TEST MODE: Test update file NOT FOUND: {testUpdatePath}");
                    _logger.LogError("UPD", "LOCAL TEST MODE: Create a zip file at this path or update TALRORIO_TEST_UPDATE_PATH");
                    return null;
                }

                // In local mode the file's own name, last write time in UTC and length take the
                // place of server metadata, so FileSize equals the number of bytes
                // CopyLocalTestFileAsync will later copy.
                if (UpdateTestMode.IsLocalTestModeActive)
                {
                    var testVersion = UpdateTestMode.GetTestUpdateVersion()!;
                    var testFile = new FileInfo(testUpdatePath!);

                    _logger.LogWarning("UPD", $"LOCAL TEST MODE: Using local update file: {testUpdatePath}");
                    _logger.LogWarning("UPD", $"LOCAL TEST MODE: Test version: {testVersion}");

                    return new UpdateInfo(
                        FileName: testFile.Name,
                        Version: testVersion,
                        PublishedAt: testFile.LastWriteTimeUtc,
                        FileSize: testFile.Length
                    );
                }
            }

            _logger.LogInfo("UPD", "Checking for launcher updates...");

            // Add timeout for update checking (30 seconds total for both API calls)
            using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            using var combinedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);

            // Get the raw soft info text response first so we can follow with the html doc query
            var softwareInfoText = await _api.GetSoftwareInfoAsync(combinedCts.Token);

            if (string.IsNullOrEmpty(softwareInfoText))
            {
                _logger.LogInfo("UPD", "No update info available from server.");
                return null;
            }

            // The launcher version parsed here is the key that selects the matching file entry
            // from the list below, and it also becomes the Version of the returned UpdateInfo.
            var softwareInfo = softwareInfoText.ParseToUpdateInfo();
            if (softwareInfo == null || softwareInfo.LauncherVersion == null)
            {
                _logger.LogInfo("UPD", "Failed to parse update info.");
                return null;
            }

            var baseList = await _api.GetLauncherListHtmlAsync();

            // Parse the base list
            var fileInfo = baseList.ParseLauncherFileInfo(softwareInfo.LauncherVersion);
            if (fileInfo == null)
            {
                _logger.LogInfo("UPD", "No matching launcher info found on server.");
                return null;
            }

            return new UpdateInfo(
                fileInfo.FileName,
                softwareInfo.LauncherVersion,
                PublishedAt: fileInfo.PublishedAt,
                FileSize: fileInfo.FileSize
            );
        }
        catch (OperationCanceledException)
        {
            // Cancellation from either the caller's token or the 30-second timer lands here, and
            // both are logged as a timeout.
            _logger.LogWarning("UPD", "Update check timed out after 30 seconds.");
            return null;
        }
        catch (Exception ex)
        {
            _logger.LogError("UPD", "Error checking for launcher updates.", ex);
            return null;
        }
    }

    /// <summary>
    /// Routes by the same local-test switch used during the check. Nothing in this class deletes
    /// the returned temp file after success, so that is left to the caller.
    /// </summary>
    public async Task<string> DownloadUpdateAsync(UpdateInfo updateInfo, CancellationToken ct = default)
    {
        // LOCAL TEST MODE: Skip download if test file is configured
        if (UpdateTestMode.IsLocalTestModeActive)
        {
            return await CopyLocalTestFileAsync(updateInfo, ct);
        }

        return await DownloadFromServerAsync(updateInfo, ct);
    }

    private async Task<string> CopyLocalTestFileAsync(UpdateInfo updateInfo, CancellationToken ct)
    {
        // GetTempFileName creates an empty file at once, so the catch below can find and delete it
        // even when the failure happens before any byte is copied.
        var tempFilePath = Path.GetTempFileName();
        // For example, Version "2.4.1" gives the prefix "[Launcher v2.4.1]" on every progress
        // message for this download.
        var progressName = $"[Launcher v{updateInfo.Version}]";

        try
        {
            var testFilePath = UpdateTestMode.GetTestUpdatePath()!;

            _logger.LogWarning("UPD", $"LOCAL TEST MODE: Copying local file instead of downloading: {testFilePath}");
            _progressService.ReportProgress(new ProgressInfo(
                Operation: $"{progressName} Downloading update (TEST)",
                PercentComplete: 0
            ));

            // Simulate download by copying the local file
            using var sourceStream = new FileStream(testFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, BUFFER_SIZE, true);
            using var destStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write, FileShare.None, BUFFER_SIZE, true);

            var buffer = new byte[BUFFER_SIZE];
            long totalBytesRead = 0;
            int bytesRead;

            // ReadAsync returns 0 only at end of stream. Each pass writes just the first bytesRead
            // bytes, because the last chunk is usually shorter than 8192.
            while ((bytesRead = await sourceStream.ReadAsync(buffer.AsMemory(0, BUFFER_SIZE), ct)) > 0)
            {
                await destStream.WriteAsync(buffer.AsMemory(0, bytesRead), ct);
                totalBytesRead += bytesRead;

                // The percentage is measured against the size stored in UpdateInfo, so 16384 of
                // 65536 bytes gives 25. Here it is reported after every chunk, with no time
                // throttle.
                var percent = (float)totalBytesRead / updateInfo.FileSize * 100;
                _progressService.ReportProgress(new ProgressInfo(
                    Operation: $"{progressName} Downloading update (TEST)",
                    PercentComplete: percent
                ));

                // Small delay to simulate network transfer
                await Task.Delay(10, ct);
            }

            _logger.LogWarning("UPD", $"LOCAL TEST MODE: File copy completed.");
            _progressService.ReportProgress(new ProgressInfo(
                Operation: $"{progressName} Download complete",
                PercentComplete: 100
            ));

            return tempFilePath;
        }
        catch (Exception ex)
        {
            _logger.LogError("UPD", "Error copying local test file.", ex);
            // Any failure, cancellation included, removes the partial temp file and then rethrows
            // the original exception.
            if (File.Exists(tempFilePath))
                File.Delete(tempFilePath);
            throw;
        }
    }

    private async Task<string> DownloadFromServerAsync(UpdateInfo updateInfo, CancellationToken ct)
    {
        var tempFilePath = Path.GetTempFileName();
        var progressName = $"[Launcher v{updateInfo.Version}]";

        try
        {
            _logger.LogInfo("UPD", $"Starting download of launcher update: {updateInfo.FileName}");
            _progressService.ReportProgress(new ProgressInfo(
                Operation: $"{progressName} Downloading update",
                PercentComplete: 0
            ));

            // The first argument uses HTTP Range syntax, where "bytes=0-" denotes everything from
            // the first byte to the end.
            using var content = await _api.DownloadLauncherAsync("bytes=0-", updateInfo.FileName);
            using var responseStream = await content.ReadAsStreamAsync(ct);
            using var fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write, FileShare.None, BUFFER_SIZE, true);

            var buffer = new byte[BUFFER_SIZE];
            long totalBytesRead = 0;
            int bytesRead;
            // Starting the clock here means the first percentage report comes only after a full
            // second of downloading.
            var lastReportTime = DateTime.UtcNow;

            while ((bytesRead = await responseStream.ReadAsync(buffer.AsMemory(0, BUFFER_SIZE), ct)) > 0)
            {
                await fileStream.WriteAsync(buffer.AsMemory(0, bytesRead), ct);
                totalBytesRead += bytesRead;

                // Only update progress every 1 second to avoid UI flooding
                var now = DateTime.UtcNow;
                // For example, a transfer lasting 3.5 seconds reports at about 1, 2 and 3 seconds,
                // followed by the final 100 below.
                if ((now - lastReportTime).TotalSeconds >= 1)
                {
                    var percent = (float)totalBytesRead / updateInfo.FileSize * 100;
                    _progressService.ReportProgress(new ProgressInfo(
                        Operation: $"{progressName} Downloading update",
                        PercentComplete: percent
                    ));
                    lastReportTime = now;
                }
            }

            // The final report always states 100, whatever the last computed percentage was.
            _progressService.ReportProgress(new ProgressInfo(
                Operation: $"{progressName} Download complete",
                PercentComplete: 100
            ));

            _logger.LogInfo("UPD", "Launcher update download completed.");
            return tempFilePath;
        }
        catch (Exception ex)
        {
            _logger.LogError("UPD", "Error downloading launcher update.", ex);
            if (File.Exists(tempFilePath))
                File.Delete(tempFilePath);
            throw;
        }
    }

}
