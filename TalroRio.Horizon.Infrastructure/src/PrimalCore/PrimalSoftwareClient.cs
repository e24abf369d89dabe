/*
 * Downloads the full game client archive or numbered .7z patches into a Temp folder under the
 * application base directory, resuming partial files with an HTTP range request. Each public
 * download method wraps an IPrimalDownloads call in a delegate that takes the range header.
 * DownloadWithResumeAsync owns the retry loop, and DownloadStreamWithProgressServiceAsync appends
 * the body to disk under a per-read timeout. Progress goes to IProgressService: 10% at start, up
 * to 49.9% while streaming and 50% on completion. GetLatestClientPatchId reads numeric lines from
 * the server's info text.
 */
using System.Net;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Configuration;
using TalroRio.Horizon.Domain.ServerModels;
using TalroRio.Horizon.Domain.Enums;
using TalroRio.Horizon.Infrastructure.PrimalCore.Interfaces;
using TalroRio.Horizon.Domain.Interfaces;

namespace TalroRio.Horizon.Infrastructure.PrimalCore;

internal class PrimalSoftwareClient(
    IPrimalDownloads api, 
    IConfiguration configuration,
    IProgressService progressService) : IPrimalSoftwareClient
{
    private readonly IPrimalDownloads _api = api;
    private readonly IConfiguration _configuration = configuration;
    private readonly IProgressService _progressService = progressService;
    /// <summary>
    /// Temp files live under this directory, so a resume only finds partial files written from the
    /// same base directory.
    /// </summary>
    private static readonly string _path = Path.GetFullPath(AppContext.BaseDirectory);

    private const int BUFFER_SIZE = 8192;
    /// <summary>
    /// Three retries means at most four attempts per download; one counter is shared by every retry
    /// branch.
    /// </summary>
    private const int MAX_RETRIES = 3;
    /// <summary>
    /// The wait before retry n is n × 1000 ms: 1 s, then 2 s, then 3 s.
    /// </summary>
    private const int RETRY_DELAY_MS = 1000;

    public async Task<int> GetLatestClientPatchId()
    {
        var content = await _api.GetSoftwareInfoAsync();

        // List will contain 2D server version, 3D server version, and latest 2D then 3D patch version folders
        var result = new List<int>();
        using var reader = new StringReader(content);
        string? line;

        while ((line = reader.ReadLine()) != null)
        {
            if (int.TryParse(line, out int version))
            {
                result.Add(version);
            }
        }

        // Fewer than two numbers means the client version is absent, so the call throws.
        if (result.Count < 2)
        {
            throw new InvalidOperationException("Insufficient patch information received from server.");
        }

        // Last patch might not be for client version so take second value which is for client version
        return result[1];
    }

    public async Task<string> DownloadPrimalConquerAsync(string gametype, CancellationToken cancellationToken, string? progressTag = null)
    {
        // ClientFileName must be configured; it names both the server file and the base of the
        // local name.
        if (_configuration["ClientFileName"] is null)
        {
            throw new InvalidOperationException("Client file name is not configured.");
        }

        string fileName = _configuration["ClientFileName"]!;

        string extension = Path.GetExtension(fileName);
        // A GUID in N form (32 hex digits) makes each call's local file new: a configured
        // setup.zip becomes setup_<32 hex digits>.zip. Resuming therefore only happens across
        // retries inside one call.
        string uniqueFileName = $"{Path.GetFileNameWithoutExtension(fileName)}_{Guid.NewGuid():N}{extension}";
        string destinationPath = Path.Combine(_path, "Temp", uniqueFileName); // Cannot reuse download until finished.

        Func<string, Task<HttpContent>> downloadFunc = async (resumeHeader) =>
        {
            // The server is asked for the configured name with the game type lower-cased, not for
            // the unique local name.
            return await _api.DownloadMelveNexAsync(resumeHeader, gametype.ToLower(), fileName);
        };

        // Only this method forwards a cancellation token and progress tag; the patch downloads use
        // the defaults.
        return await DownloadWithResumeAsync(fileName, destinationPath, downloadFunc, cancellationToken, progressTag);
    }

    public async Task<PrimalClientPatch> DownloadClassicPatchAsync(int patchId)
    {
        string patchFileName = $"{patchId}.7z";
        // Patch files have a fixed name, so a partial file left by an earlier run is resumed
        // rather than restarted.
        string destinationPath = Path.Combine(_path, "Temp", patchFileName);  // Cannot reuse download until finished.

        Func<string, Task<HttpContent>> downloadFunc = async (resumeHeader) =>
        {
            return await _api.DownloadClassicPatchAsync(resumeHeader, patchFileName);
        };

        string actualFilePath = await DownloadWithResumeAsync(patchFileName, destinationPath, downloadFunc);
        Console.WriteLine($"Patch {patchId} ready for installation");
        // Classic patches are always tagged ClientType.Classic, while DownloadPatchAsync derives
        // the type from gameType.
        return new PrimalClientPatch(patchId.ToString(), actualFilePath, ClientType.Classic);
    }

    public async Task<PrimalClientPatch> DownloadPatchAsync(string gameType, int patchId)
    {
        string patchFileName = $"{patchId}.7z";
        string destinationPath = Path.Combine(_path, "Temp", patchFileName);  // Cannot reuse download until finished.

        Func<string, Task<HttpContent>> downloadFunc = async (resumeHeader) =>
        {
            return await _api.DownloadPatchAsync(resumeHeader, gameType, patchFileName);
        };

        string actualFilePath = await DownloadWithResumeAsync(patchFileName, destinationPath, downloadFunc);

        Console.WriteLine($"Patch {patchId} ready for installation");
        return new PrimalClientPatch(patchId.ToString(), actualFilePath, ClientTypeTools.GetClientType(gameType));
    }

    private async Task<string> DownloadWithResumeAsync(
        string fileName, 
        string destinationPath, 
        Func<string, Task<HttpContent>> downloadFunc,
        CancellationToken cancellationToken = default,
        string? progressTag = null)
    {
        int retryCount = 0;
        long existingFileSize = 0;

        EnsureTempDirectoryExists();

        // Report is the local function defined below; it stamps every update with progressTag.
        Report("Starting download", 10f, file: fileName);

        // An existing file sets where the first range starts, so the server is asked only for the
        // rest.
        if (File.Exists(destinationPath))
        {
            existingFileSize = new FileInfo(destinationPath).Length;
            Console.WriteLine($"Resuming download from {existingFileSize:N0} bytes");
        }

        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A failed attempt may have grown the file, so its size is re-read to avoid requesting
            // bytes already on disk.
            if (retryCount > 0 && File.Exists(destinationPath))
            {
                existingFileSize = new FileInfo(destinationPath).Length;
            }

            try
            {
                Console.WriteLine("Starting download of " + fileName + "...");
                DateTime downloadStartTime = DateTime.Now;
                // Requests from existingFileSize to the end; for example, 1,048,576 bytes on disk
                // gives bytes=1048576-.
                var response = await downloadFunc($"bytes={existingFileSize}-");
                // totalSize is the full file size from Content-Range, and contentLength covers
                // only this response's body; either is 0 when its header is absent.
                long totalSize = response.Headers.ContentRange?.Length ?? 0;
                long contentLength = response.Headers.ContentLength ?? 0;

                LogDownloadInfo(fileName, totalSize, contentLength, existingFileSize);

                // Append mode writes after the bytes already on disk, and FileShare.None keeps
                // other writers out while streaming.
                using (var contentStream = await response.ReadAsStreamAsync())
                using (var fileStream = new FileStream(destinationPath, FileMode.Append, FileAccess.Write, FileShare.None))
                {
                    await DownloadStreamWithProgressServiceAsync(contentStream, fileStream, existingFileSize, totalSize, contentLength, downloadStartTime, cancellationToken, progressTag);
                    await fileStream.FlushAsync(cancellationToken);
                    // Validation only checks that the file exists and is not empty.
                    ValidateDownloadedFile(destinationPath);

                    Report("Download completed", 50f, fileName + " ready");
                    return destinationPath;
                }
            }
            catch (Refit.ApiException ex) when (ex.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
            {
                // The RequestedRangeNotSatisfiable status is taken to mean the file is already
                // complete; the empty-file check still runs.
                Console.WriteLine($"File {fileName} is already fully downloaded ({existingFileSize:N0} bytes)");
                Report("Download completed", 50f, fileName + " already complete");
                ValidateDownloadedFile(destinationPath);
                return destinationPath;
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // This filter comes before the retry branch for OperationCanceledException, so
                // user cancellation is never retried.
                Console.WriteLine("Download cancelled by user");
                Report("Download cancelled", 0, "Operation cancelled by user");
                throw;
            }
            catch (OperationCanceledException) when (retryCount < MAX_RETRIES)
            {
                // Cancellation the caller did not request, such as a timeout surfacing as a
                // canceled task, is retried.
                retryCount++;
                Console.WriteLine($"Download cancelled (timeout), retrying ({retryCount}/{MAX_RETRIES})...");
                Report("Download retrying", 10f, $"Retry {retryCount}/{MAX_RETRIES}");
                // The delay observes the caller's token; a cancellation here is thrown from the
                // catch block and leaves the loop without a retry.
                await Task.Delay(RETRY_DELAY_MS * retryCount, cancellationToken);
            }
            catch (IOException ex) when (retryCount < MAX_RETRIES)
            {
                retryCount++;
                Console.WriteLine($"Download IO error, retrying ({retryCount}/{MAX_RETRIES}): {ex.Message}");
                Report("Download retrying", 10f, $"IO Error - Retry {retryCount}/{MAX_RETRIES}");
                await Task.Delay(RETRY_DELAY_MS * retryCount, cancellationToken);
            }
            catch (Refit.ApiException ex) when (ex.StatusCode != HttpStatusCode.RequestedRangeNotSatisfiable && retryCount < MAX_RETRIES)
            {
                // Other API status codes are retried; RequestedRangeNotSatisfiable is excluded
                // because the branch above handles it.
                retryCount++;
                Console.WriteLine($"Download API error, retrying ({retryCount}/{MAX_RETRIES}): {ex.StatusCode} - {ex.Message}");
                Report("Download retrying", 10f, $"API Error ({ex.StatusCode}) - Retry {retryCount}/{MAX_RETRIES}");
                await Task.Delay(RETRY_DELAY_MS * retryCount, cancellationToken);
            }
            catch (Exception ex) when ((ex is TimeoutException || (ex is TaskCanceledException && ex.InnerException is TimeoutException)) && retryCount < MAX_RETRIES)
            {
                // The TimeoutException raised by the 30-second read watchdog in
                // DownloadStreamWithProgressServiceAsync is retried here.
                retryCount++;
                Console.WriteLine($"Download timeout, retrying ({retryCount}/{MAX_RETRIES}): {ex.Message}");
                Report("Download retrying", 10f, $"Timeout - Retry {retryCount}/{MAX_RETRIES}");
                await Task.Delay(RETRY_DELAY_MS * retryCount, cancellationToken);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Download error: {ex.Message}");
                // Any other error, or a retriable one after the third retry, ends the download
                // with an InvalidOperationException that carries the message.
                throw new InvalidOperationException($"Error downloading {fileName}: {ex.Message}");
            }
        }

        void Report(
            string operation, 
            float percent, 
            string? file = null)
        {
            _progressService.ReportProgress(new Domain.ClientModels.ProgressInfo(
                operation, 
                percent, 
                file,
                Tag: progressTag));
        }
    }

    private async Task DownloadStreamWithProgressServiceAsync(
        Stream contentStream, 
        FileStream fileStream, 
        long existingFileSize, 
        long totalFileSizeForResume, 
        long httpContentLength, 
        DateTime downloadStartTime,
        CancellationToken cancellationToken = default,
        string? progressTag = null)
    {
        byte[] buffer = new byte[BUFFER_SIZE];
        // Counting starts at the bytes already on disk, so the total covers the whole file.
        long totalBytesRead = existingFileSize;
        int chunkCounter = 0;

        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();

            int bytesRead;
            // Each read gets a fresh 30-second timeout linked with the caller's token; both
            // sources are disposed at the end of each iteration.
            using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(30)); // 30 second timeout
            using var combinedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);

            try
            {
                bytesRead = await contentStream.ReadAsync(buffer, combinedCts.Token);

                // A zero-byte read marks the end of the response body.
                if (bytesRead == 0)
                    break;
            }
            catch (OperationCanceledException) when (timeoutCts.Token.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
            {
                // A watchdog expiry becomes a TimeoutException so the caller's retry logic can
                // tell it apart from user cancellation.
                throw new TimeoutException($"Download chunk timed out - no data received within {30} seconds");
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                throw;
            }

            await fileStream.WriteAsync(buffer.AsMemory(0, bytesRead), cancellationToken);
            totalBytesRead += bytesRead;

            chunkCounter++;
            // Progress is reported every 100 reads. That is at most every 819,200 bytes (100 ×
            // 8192), since a read may return fewer bytes.
            if (chunkCounter % 100 == 0)
            {
                long bytesDownloadedThisSession = totalBytesRead - existingFileSize;
                // With an unknown body length the fraction stays 0 and progress holds at 10%.
                long responseLength = httpContentLength > 0 ? httpContentLength : 0;
                // The fraction covers only this response, so a resumed download restarts near 10%.
                // Example: 1,638,400 of 8,192,000 bytes gives 0.2, so progress is 10 + 0.2 × 40 =
                // 18%.
                float downloadFraction = responseLength > 0 ? (float)bytesDownloadedThisSession / responseLength : 0f;
                downloadFraction = Math.Min(1f, downloadFraction);
                float overall = 10f + downloadFraction * 40f;
                // Capped below 50 so that only the completion report reaches 50%.
                overall = Math.Min(overall, 49.9f);
                _progressService.ReportProgress(new Domain.ClientModels.ProgressInfo(
                    "Downloading client archive",
                    overall,
                    "Downloading game client",
                    Tag: progressTag));
            }
        }

        LogDownloadCompletion(downloadStartTime, httpContentLength, totalBytesRead - existingFileSize);
    }

    private async static Task WriteContentWithProgressAsync(byte[] contentBytes, string destinationPath, DateTime downloadStartTime)
    {
        // Files over 1 MiB (1,048,576 bytes) are written in 81,920-byte chunks and smaller ones in
        // a single call; either way an existing file is overwritten.
        if (contentBytes.Length > 1048576) // Report progress every 1MB for large files
        {
            using var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write);
            int totalWritten = 0;
            DateTime lastProgressTime = DateTime.Now;

            for (int offset = 0; offset < contentBytes.Length; offset += 81920)
            {
                int chunkSize = Math.Min(81920, contentBytes.Length - offset);
                await fileStream.WriteAsync(contentBytes.AsMemory(offset, chunkSize));

                totalWritten += chunkSize;
                DateTime currentTime = DateTime.Now;
                if ((currentTime - lastProgressTime).TotalMilliseconds >= 500)
                {
                    lastProgressTime = currentTime;
                }
            }
        }
        else
        {
            await File.WriteAllBytesAsync(destinationPath, contentBytes);
        }

        var totalElapsed = DateTime.Now - downloadStartTime;
        var finalSize = new FileInfo(destinationPath).Length;
    }
    
    /// <summary>
    /// Advances the throttle window once 500 ms or 1 MiB has passed when the total is known, or
    /// after 1 s when it is not.
    /// </summary>
    private static void ReportProgress(long totalBytesRead, long totalSize, IProgress<float> progress, ref DateTime lastProgressReport, ref long lastBytesRead)
    {
        if (totalSize > 0)
        {
            DateTime now = DateTime.Now;
            TimeSpan timeSinceLastReport = now - lastProgressReport;
            long bytesSinceLastReport = totalBytesRead - lastBytesRead;

            if (timeSinceLastReport.TotalMilliseconds >= 500 || bytesSinceLastReport >= 1048576) // 1MB
            {
                lastProgressReport = now;
                lastBytesRead = totalBytesRead;
            }
        }
        else
        {
            DateTime now = DateTime.Now;
            TimeSpan timeSinceLastReport = now - lastProgressReport;
            if (timeSinceLastReport.TotalSeconds >= 1)
            {
                lastProgressReport = now;
                lastBytesRead = totalBytesRead;
            }
        }
    }
    private static void EnsureTempDirectoryExists()
    {
        // Creates the Temp folder under the base directory when it does not exist yet.
        if (!Directory.Exists(Path.Combine(_path, "Temp")))
        {
            Directory.CreateDirectory(Path.Combine(_path, "Temp"));
        }
    }
    
    private static void LogDownloadInfo(string fileName, long totalSize, long contentLength, long existingFileSize)
    {
    } 
    
    private static void LogDownloadCompletion(DateTime downloadStartTime, long contentLength, long actualBytesDownloaded)
    {
    }
    
    private static void ValidateDownloadedFile(string destinationPath)
    {
        // A missing or zero-length file is treated as a failed download.
        if (!File.Exists(destinationPath) || new FileInfo(destinationPath).Length == 0)
        {
            throw new InvalidOperationException("Download failed or resulted in an empty file.");
        }
    }
}
