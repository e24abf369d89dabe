/*
 * Contract for the launcher update cycle: check for an UpdateInfo, download it to a nullable file
 * path, then apply that path, with each step cancellable. It also reports the current and actual
 * version strings, lists backups, rolls back to one by version, and cleans up old backups and
 * temporary files.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TalroRio.Horizon.Domain.ClientModels;

namespace TalroRio.Horizon.Domain.Interfaces;

/// <summary>
/// Service for checking, downloading and applying launcher updates.
/// </summary>
public interface IUpdateService
{
    Task<UpdateInfo?> CheckForUpdatesAsync(CancellationToken ct = default);
    Task<string?> DownloadUpdateAsync(UpdateInfo updateInfo, CancellationToken ct = default);
    Task ApplyUpdateAsync(string updateFilePath, CancellationToken ct = default);
    string GetCurrentVersion();
    string GetActualVersion();
    Task<List<BackupMetadata>> GetAvailableBackupsAsync();
    Task<bool> RollbackToBackupAsync(string backupVersion);
    void CleanupOldBackups();
    void CleanupTempFiles();
}
