using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Dbc;
using TalroRio.Horizon.Domain.Interfaces.Ini;
using TalroRio.Horizon.Infrastructure.Services;
using System.Collections;

namespace TalroRio.Horizon.Application.Services.SettingsServices.EffectServices
{
    /// <summary>
    /// High-level service for managing effect-related configuration files (3DEffect.ini, 3dEffect.dbc) and related client files.
    /// </summary>
    public class EffectsService : IIniEffectsService
    {
        /// <summary>
        /// Prefix passed to every logger call so this service's entries can be filtered together.
        /// </summary>
        private const string LogComponent = "EffectsService";

        private readonly IniParserService _iniParser;
        private readonly IDbc3DEffectParser _dbcParser;
        private readonly IStateService _stateService;
        private readonly ILoggingService _logger;

        /// <summary>
        /// New backups are written as the full file name plus this suffix, e.g. "3DEffect.ini"
        /// becomes "3DEffect.ini.backup".
        /// </summary>
        private const string BackupExtension = ".backup";
        /// <summary>
        /// Backups under this extension replace the file's own extension, e.g. "3DEffect.ini" maps
        /// to "3DEffect.bak". They are read when present but never created here.
        /// </summary>
        private const string LegacyBackupExtension = ".bak";
        private const string EffectsIniFileName = "3DEffect.ini";
        private const string EffectsDbcFileName = "3DEffect.dbc";
        private const string FlashLoginIniFileName = "flashlogin.ini";
        /// <summary>
        /// All three managed files live in this folder under the client root, e.g.
        /// "&lt;client&gt;\ini\3DEffect.ini".
        /// </summary>
        private const string IniSubfolder = "ini";

        public EffectsService(
            IniParserService iniParser,
            IDbc3DEffectParser dbcParser,
            IStateService stateService,
            ILoggingService logger)
        {
            _iniParser = iniParser ?? throw new ArgumentNullException(nameof(iniParser));
            _dbcParser = dbcParser ?? throw new ArgumentNullException(nameof(dbcParser));
            _stateService = stateService ?? throw new ArgumentNullException(nameof(stateService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Initializes backup for 3DEffect.ini when not already present.
        /// Should be called at startup; safe to call multiple times. Returns true if initialization succeeded or already done.
        /// </summary>
        public bool Initialize(string? clientPath = null)
        {
            // All three paths resolve from the same client root. With no clientPath they follow
            // the selected client in IStateService, which may be none.
            var effectsPath = GetEffectsIniPath(clientPath);
            var flashLoginPath = GetFlashLoginIniPath(clientPath);
            var effectsDbcPath = GetEffectsDbcPath(clientPath);
            _logger.LogDebug(LogComponent,
                $"Initialize: clientPath='{clientPath ?? "null"}', " +
                $"iniPath='{effectsPath ?? "null"}' (exists={System.IO.File.Exists(effectsPath ?? string.Empty)}), " +
                $"dbcPath='{effectsDbcPath ?? "null"}' (exists={System.IO.File.Exists(effectsDbcPath ?? string.Empty)}), " +
                $"flashLoginPath='{flashLoginPath ?? "null"}' (exists={System.IO.File.Exists(flashLoginPath ?? string.Empty)})");
            // The DBC path is not checked here because a missing DBC is allowed. The two INI paths
            // come from the same root, so in practice they are null together.
            if (string.IsNullOrEmpty(effectsPath) || string.IsNullOrEmpty(flashLoginPath))
            {
                _logger.LogWarning(LogComponent, "Initialize aborted: effectsPath or flashLoginPath is null/empty.");
                return false;
            }

            try
            {
                // Ensure INI has a backup so RestoreFullEffectsFromBackup works without needing to delete the main INI first
                if (System.IO.File.Exists(effectsPath))
                {
                    // An existing backup is returned as is and never refreshed. The first snapshot
                    // stays the restore point even if Initialize runs again after the INI was
                    // edited.
                    var iniBackupPath = CreateOrUpdateBackup(effectsPath);
                    _logger.LogDebug(LogComponent, $"Initialize: ensured INI backup at '{iniBackupPath}'");
                }

                if (System.IO.File.Exists(flashLoginPath))
                {
                    // This file is only backed up here. No method in this class restores it.
                    CreateOrUpdateBackup(flashLoginPath);
                }
                // Ensure DBC has a backup if present
                if (!string.IsNullOrEmpty(effectsDbcPath) && System.IO.File.Exists(effectsDbcPath))
                {
                    var dbcBackupPath = CreateOrUpdateBackup(effectsDbcPath);
                    _logger.LogDebug(LogComponent, $"Initialize: ensured DBC backup at '{dbcBackupPath}'");
                }
                // True even when none of the files exist, since a missing file is skipped rather
                // than treated as a failure.
                return true;
            }
            catch (Exception ex)
            {
                // A copy that fails partway can leave some backups created and others not. A later
                // call creates only the missing ones.
                _logger.LogError(LogComponent, "Initialize failed while creating backups", ex);
                return false;
            }
        }

        /// <summary>
        /// Async initialization for file operations.
        /// </summary>
        public async Task<bool> InitializeAsync(CancellationToken cancellationToken = default)
        {
            // Unlike Initialize, this overload has no clientPath parameter and always uses the
            // selected client.
            var effectsPath = GetEffectsIniPath();
            var flashLoginPath = GetFlashLoginIniPath();
            var effectsDbcPath = GetEffectsDbcPath();
            if (string.IsNullOrEmpty(effectsPath) || string.IsNullOrEmpty(flashLoginPath))
                return false;
            try
            {
                // Ensure INI has a backup so RestoreFullEffectsFromBackup works without needing to delete the main INI first
                if (System.IO.File.Exists(effectsPath))
                {
                    // The async copy also creates the backup only when none exists, so an existing
                    // backup is never replaced.
                    await CreateOrUpdateBackupAsync(effectsPath, cancellationToken).ConfigureAwait(false);
                }

                if (System.IO.File.Exists(flashLoginPath))
                {
                    await CreateOrUpdateBackupAsync(flashLoginPath, cancellationToken).ConfigureAwait(false);
                }
                // Ensure DBC has a backup if present
                if (!string.IsNullOrEmpty(effectsDbcPath) && System.IO.File.Exists(effectsDbcPath))
                    await CreateOrUpdateBackupAsync(effectsDbcPath, cancellationToken).ConfigureAwait(false);
                return true;
            }
            catch
            {
                // Cancellation and I/O errors are swallowed here and reported only as false, with
                // nothing logged.
                return false;
            }
        }

        /// <summary>
        /// Gets the full path to the 3DEffect.ini file.
        /// If clientPath is not provided, uses the currently selected client from IStateService.
        /// </summary>
        /// <param name="clientPath">Optional client path override.</param>
        /// <returns>Full path to 3DEffect.ini, or null if no client is selected/configured.</returns>
        public string? GetEffectsIniPath(string? clientPath = null)
        {
            if (string.IsNullOrEmpty(clientPath))
            {
                var selectedClient = _stateService.SelectedClient;
                // An empty clientPath argument counts as not given and falls back to the selected
                // client, rather than producing a path relative to the working directory.
                if (selectedClient?.ClientPath == null)
                    return null;
                clientPath = selectedClient.ClientPath;
            }

            // The path is built even if the file or folder does not exist. Callers must check
            // existence themselves.
            return System.IO.Path.Combine(clientPath, IniSubfolder, EffectsIniFileName);
        }
        /// <summary>Gets the full path to flashlogin.ini in the client's ini subfolder.</summary>
        public string? GetFlashLoginIniPath(string? clientPath = null)
        {
            if (string.IsNullOrEmpty(clientPath))
            {
                var selectedClient = _stateService.SelectedClient;
                if (selectedClient?.ClientPath == null)
                    return null;
                clientPath = selectedClient.ClientPath;
            }
            return System.IO.Path.Combine(clientPath, IniSubfolder, FlashLoginIniFileName);
        }

        private string? GetEffectsDbcPath(string? clientPath = null)
        {
            if (string.IsNullOrEmpty(clientPath))
            {
                var selectedClient = _stateService.SelectedClient;
                if (selectedClient?.ClientPath == null)
                    return null;
                clientPath = selectedClient.ClientPath;
            }
            return System.IO.Path.Combine(clientPath, IniSubfolder, EffectsDbcFileName);
        }

        // ---------------------------------------------------------------
        // 3DEffect.ini high-level helpers
        // ---------------------------------------------------------------

        /// <summary>
        /// Returns all effect section names from the current main 3dEffect.ini and 3DEffect.dbc (combined, unique, in INI-then-DBC order).
        /// Empty if missing or client not set.
        /// </summary>
        public IReadOnlyList<string> GetEffectSections(string? clientPath = null)
        {
            var iniPath = GetEffectsIniPath(clientPath);
            var dbcPath = GetEffectsDbcPath(clientPath);

            var iniExists = !string.IsNullOrEmpty(iniPath) && System.IO.File.Exists(iniPath);
            var dbcExists = !string.IsNullOrEmpty(dbcPath) && System.IO.File.Exists(dbcPath);

            _logger.LogDebug(LogComponent,
                $"GetEffectSections: iniPath='{iniPath ?? "null"}' (exists={iniExists}), " +
                $"dbcPath='{dbcPath ?? "null"}' (exists={dbcExists})");

            // The set ignores case, so "Fire" from the INI and "FIRE" from the DBC count as one
            // entry. The first spelling added is kept.
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Each source is read in its own try block. A broken INI still lets the DBC names come
            // through, and the reverse.
            if (iniExists)
            {
                try
                {
                    var names = GetSectionNames(iniPath!);
                    _logger.LogDebug(LogComponent, $"GetEffectSections: INI parsed → {names.Count} sections");
                    foreach (var name in names)
                        result.Add(name);
                }
                catch (Exception ex)
                {
                    _logger.LogError(LogComponent, $"GetEffectSections: failed to read INI '{iniPath}'", ex);
                }
            }

            if (dbcExists)
            {
                try
                {
                    var before = result.Count;
                    ReadDbcRecordNamesInto(dbcPath!, result);
                    _logger.LogDebug(LogComponent, $"GetEffectSections: DBC parsed → added {result.Count - before} new sections (total {result.Count})");
                }
                catch (Exception ex)
                {
                    _logger.LogError(LogComponent, $"GetEffectSections: failed to read DBC '{dbcPath}'", ex);
                }
            }

            _logger.LogDebug(LogComponent, $"GetEffectSections: returning {result.Count} unique sections");
            // The HashSet order is not guaranteed, so the INI-then-DBC order is not guaranteed
            // either.
            return result.ToList();
        }

        /// <summary>Same as <see cref="GetEffectSections"/> but uses backup INI and DBC for the selected client.</summary>
        public IReadOnlyList<string> GetBackupEffectSections()
        {
            // Always uses the selected client. There is no clientPath override for the backup
            // view.
            var iniPath = GetEffectsIniPath();
            var dbcPath = GetEffectsDbcPath();
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            if (!string.IsNullOrEmpty(iniPath))
            {
                // Returns nothing, rather than throwing, when the INI backup is missing. The live
                // INI does not need to exist.
                foreach (var name in GetBackupSectionNames(iniPath))
                    result.Add(name);
            }

            if (!string.IsNullOrEmpty(dbcPath))
            {
                // Resolves to .backup or the legacy .bak, the same way as for INI files.
                var backupDbcPath = GetBackupFilePath(dbcPath);
                if (System.IO.File.Exists(backupDbcPath))
                    ReadDbcRecordNamesInto(backupDbcPath, result);
            }

            return result.ToList();
        }

        /// <summary>
        /// Adds each DBC record name to the set passed in. A name repeated inside one DBC file is
        /// logged once per extra copy. A name already added from the INI is merged silently.
        /// </summary>
        private void ReadDbcRecordNamesInto(string dbcPath, ISet<string> sections)
        {
            // The duplicate check is per DBC file, kept apart from the caller's set, so overlap
            // with INI names is not reported as a duplicate.
            var seenInDbc = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var records = _dbcParser.ParseFile(dbcPath);
            foreach (var record in records)
            {
                if (!seenInDbc.Add(record.Name))
                {
                    _logger.LogWarning(
                        LogComponent,
                        $"Duplicate record '{record.Name}' in '{dbcPath}'. Skipping duplicate.");
                    continue;
                }
                sections.Add(record.Name);
            }
        }

        /// <summary>
        /// These wrappers act only on the INI of the selected client. DBC records have separate
        /// methods, DeleteDbcEffects and RestoreDbcEffects.
        /// </summary>
        public bool DeleteEffect(string sectionName)
        {
            var iniPath = GetEffectsIniPath();
            if (string.IsNullOrEmpty(iniPath)) return false;
            return DeleteSection(iniPath, sectionName);
        }

        public int DeleteEffects(IEnumerable<string> sectionNames)
        {
            var iniPath = GetEffectsIniPath();
            if (string.IsNullOrEmpty(iniPath)) return 0;
            return DeleteSections(iniPath, sectionNames);
        }

        public bool RestoreEffect(string sectionName, bool overwriteIfExists = true)
        {
            var iniPath = GetEffectsIniPath();
            if (string.IsNullOrEmpty(iniPath)) return false;
            // Throws FileNotFoundException when the INI or its backup is missing. Only a missing
            // client path gives false.
            return RestoreSectionFromBackup(iniPath, sectionName, overwriteIfExists);
        }

        public int RestoreEffects(IEnumerable<string> sectionNames, bool overwriteIfExists = true)
        {
            var iniPath = GetEffectsIniPath();
            if (string.IsNullOrEmpty(iniPath)) return 0;
            return RestoreSectionsFromBackup(iniPath, sectionNames, overwriteIfExists);
        }

        /// <summary>
        /// Gets the backup file path for the specified INI file.
        /// Returns the path that would exist (even if the backup file does not exist yet).
        /// Prefers .backup when either exists; falls back to .bak when only .bak exists (e.g. older backups).
        /// </summary>
        /// <param name="iniFilePath">Full path to the INI file.</param>
        /// <returns>Backup file path (e.g. "path\to\file.ini.backup" or "path\to\file.bak").</returns>
        public string GetBackupFilePath(string iniFilePath)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(iniFilePath);
            // .backup always wins. When both backup files exist, the .bak file is ignored.
            var preferred = iniFilePath + BackupExtension;
            if (System.IO.File.Exists(preferred))
                return preferred;
            // ChangeExtension replaces the last extension: "a\3DEffect.ini" becomes
            // "a\3DEffect.bak", and "flashlogin.ini" becomes "flashlogin.bak".
            var legacy = System.IO.Path.ChangeExtension(iniFilePath, LegacyBackupExtension);
            if (System.IO.File.Exists(legacy))
                return legacy;
            // When no backup exists, new backups always go to the .backup name, never to .bak.
            return preferred; // non-existent path for "would backup at this path"
        }

        /// <summary>
        /// Determines whether a backup exists for the specified INI file (checks .ini.backup and .ini.bak / .bak).
        /// </summary>
        /// <param name="iniFilePath">Full path to the INI file.</param>
        public bool BackupExists(string iniFilePath)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(iniFilePath);
            if (System.IO.File.Exists(iniFilePath + BackupExtension))
                return true;
            return System.IO.File.Exists(System.IO.Path.ChangeExtension(iniFilePath, LegacyBackupExtension));
        }

        /// <summary>
        /// Creates a backup of the specified INI file if a backup does not already exist in either format (.bak or .backup).
        /// </summary>
        /// <param name="iniFilePath">Full path to the INI file to back up.</param>
        /// <returns>Backup file path (existing backup if already present, otherwise newly created).</returns>
        /// <exception cref="ArgumentException">If <paramref name="iniFilePath"/> is null or whitespace.</exception>
        /// <exception cref="System.IO.FileNotFoundException">If the source INI file does not exist.</exception>
        public string CreateOrUpdateBackup(string iniFilePath)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(iniFilePath);
            if (!System.IO.File.Exists(iniFilePath))
            {
                throw new System.IO.FileNotFoundException($"INI file not found: {iniFilePath}");
            }
            // A legacy .bak found here counts as an existing backup, so no .backup copy is made
            // next to it.
            var backupPath = GetBackupFilePath(iniFilePath);
            if (System.IO.File.Exists(backupPath))
            {
                return backupPath;
            }
            // overwrite is false because the check above should have found any existing file. If
            // another process creates it in between, Copy throws instead of overwriting.
            System.IO.File.Copy(iniFilePath, backupPath, overwrite: false);
            return backupPath;
        }

        /// <summary>
        /// Async version of CreateOrUpdateBackup for better performance with large files.
        /// </summary>
        public async Task<string> CreateOrUpdateBackupAsync(string iniFilePath, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(iniFilePath);
            if (!System.IO.File.Exists(iniFilePath))
            {
                throw new System.IO.FileNotFoundException($"INI file not found: {iniFilePath}");
            }

            var backupPath = GetBackupFilePath(iniFilePath);
            // The existence check and the FileMode.Create open below are separate steps. A backup
            // created between them would be overwritten.
            if (System.IO.File.Exists(backupPath)) return backupPath;
            // Use async file copy for better performance
            using var sourceStream = new System.IO.FileStream(iniFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read, 4096, true);
            // FileShare.None keeps others from reading a half-written backup during the copy. A
            // cancelled or failed copy removes the partial file at this path.
            using var destStream = new System.IO.FileStream(backupPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None, 4096, true);
            try
            {
                await sourceStream.CopyToAsync(destStream, cancellationToken).ConfigureAwait(false);
                await destStream.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                destStream.Dispose();
                System.IO.File.Delete(backupPath);
                throw;
            }

            return backupPath;
        }

        /// <summary>
        /// Deletes a section from the specified INI file.
        /// </summary>
        /// <param name="iniFilePath">Full path to the INI file.</param>
        /// <param name="sectionName">Name of the section to delete.</param>
        /// <returns>True if the section existed and was deleted, false if it did not exist.</returns>
        /// <exception cref="ArgumentException">If <paramref name="iniFilePath"/> or <paramref name="sectionName"/> are null or whitespace.</exception>
        /// <exception cref="System.IO.FileNotFoundException">If the INI file does not exist.</exception>
        public bool DeleteSection(string iniFilePath, string sectionName)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(iniFilePath);
            ArgumentException.ThrowIfNullOrWhiteSpace(sectionName);
            if (!System.IO.File.Exists(iniFilePath))
            {
                throw new System.IO.FileNotFoundException($"INI file not found: {iniFilePath}");
            }

            // The whole file is parsed and rewritten even to remove one section. Formatting that
            // the parser does not keep is lost on write.
            var document = _iniParser.ParseFile(iniFilePath);
            if (!document.HasSection(sectionName))
            {
                return false;
            }

            document.RemoveSection(sectionName);
            // The backup flag passes to the parser's writer. This service's own .backup snapshot
            // is only created by CreateOrUpdateBackup.
            _iniParser.WriteToFile(document, iniFilePath, backup: true);
            return true;
        }

        /// <summary>
        /// Deletes multiple sections from the same INI file in a single write operation.
        /// </summary>
        /// <param name="iniFilePath">Full path to the INI file.</param>
        /// <param name="sectionNames">Names of the sections to delete.</param>
        /// <returns>Number of sections that existed and were removed.</returns>
        /// <exception cref="ArgumentException">If <paramref name="iniFilePath"/> is null or whitespace.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="sectionNames"/> is null.</exception>
        /// <exception cref="System.IO.FileNotFoundException">If the INI file does not exist.</exception>
        public int DeleteSections(string iniFilePath, IEnumerable<string> sectionNames)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(iniFilePath);
            ArgumentNullException.ThrowIfNull(sectionNames);
            if (!System.IO.File.Exists(iniFilePath))
            {
                throw new System.IO.FileNotFoundException($"INI file not found: {iniFilePath}");
            }

            var document = _iniParser.ParseFile(iniFilePath);
            var removedCount = 0;
            // Blank names are skipped rather than thrown. Duplicate names count once, because the
            // second RemoveSection finds nothing.
            foreach (var sectionName in sectionNames)
            {
                if (string.IsNullOrWhiteSpace(sectionName)) continue;
                if (document.RemoveSection(sectionName)) removedCount++;
            }

            // No write when nothing matched, so the file is left unchanged.
            if (removedCount > 0)
                _iniParser.WriteToFile(document, iniFilePath, backup: true);

            return removedCount;
        }

        /// <summary>
        /// Restores a specific section from the backup INI file into the current INI file.
        /// </summary>
        /// <param name="iniFilePath">Full path to the current INI file (target).</param>
        /// <param name="sectionName">Name of the section to restore from the backup.</param>
        /// <param name="overwriteIfExists">If true, existing section in the target file will be replaced; if false, it will be preserved.</param>
        /// <returns>True if the section existed in the backup and was restored, false if it was missing from the backup.</returns>
        /// <exception cref="ArgumentException">If <paramref name="iniFilePath"/> or <paramref name="sectionName"/> are null or whitespace.</exception>
        /// <exception cref="System.IO.FileNotFoundException">If either the INI file or its backup does not exist.</exception>
        public bool RestoreSectionFromBackup(string iniFilePath, string sectionName, bool overwriteIfExists = true)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(iniFilePath);
            ArgumentException.ThrowIfNullOrWhiteSpace(sectionName);

            if (!System.IO.File.Exists(iniFilePath))
            {
                throw new System.IO.FileNotFoundException($"INI file not found: {iniFilePath}");
            }

            var backupPath = GetBackupFilePath(iniFilePath);
            if (!System.IO.File.Exists(backupPath))
            {
                throw new System.IO.FileNotFoundException($"Backup file not found: {backupPath}");
            }

            var backupDocument = _iniParser.ParseFile(backupPath);
            var backupSection = backupDocument.GetSection(sectionName);
            if (backupSection == null)
            {
                return false;
            }

            // The backup is checked first, so a section missing from it returns false without
            // reading the target.
            var targetDocument = _iniParser.ParseFile(iniFilePath);

            if (targetDocument.HasSection(sectionName))
            {
                if (!overwriteIfExists)
                {
                    // False here means the section was left as it is, which is not the same as
                    // missing from the backup. Callers cannot tell the two cases apart.
                    return false;
                }

                // The section is removed first so keys that exist only in the live copy do not
                // survive the restore. The result holds exactly the backup's keys.
                targetDocument.RemoveSection(sectionName);
            }

            // A section removed above is recreated, and the position this gives it depends on the
            // parser.
            var targetSection = targetDocument.GetOrCreateSection(sectionName);
            foreach (var kvp in backupSection.Keys)
            {
                targetSection.SetValue(kvp.Key, kvp.Value);
            }

            _iniParser.WriteToFile(targetDocument, iniFilePath, backup: true);
            return true;
        }

        /// <summary>
        /// Restores multiple sections from the backup INI file into the current INI file in a single write operation.
        /// </summary>
        /// <param name="iniFilePath">Full path to the current INI file (target).</param>
        /// <param name="sectionNames">Names of the sections to restore from the backup.</param>
        /// <param name="overwriteIfExists">If true, existing sections in the target file will be replaced; if false, they will be preserved.</param>
        /// <returns>Number of sections that were restored (existing backup section count that matched the requested names).</returns>
        /// <exception cref="ArgumentException">If <paramref name="iniFilePath"/> is null or whitespace.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="sectionNames"/> is null.</exception>
        /// <exception cref="System.IO.FileNotFoundException">If either the INI file or its backup does not exist.</exception>
        public int RestoreSectionsFromBackup(string iniFilePath, IEnumerable<string> sectionNames, bool overwriteIfExists = true)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(iniFilePath);
            ArgumentNullException.ThrowIfNull(sectionNames);

            if (!System.IO.File.Exists(iniFilePath))
            {
                throw new System.IO.FileNotFoundException($"INI file not found: {iniFilePath}");
            }

            var backupPath = GetBackupFilePath(iniFilePath);
            if (!System.IO.File.Exists(backupPath))
            {
                throw new System.IO.FileNotFoundException($"Backup file not found: {backupPath}");
            }

            var backupDocument = _iniParser.ParseFile(backupPath);
            var targetDocument = _iniParser.ParseFile(iniFilePath);

            var restoredCount = 0;
            foreach (var sectionName in sectionNames)
            {
                // A name given twice counts twice when overwriting, because the section is removed
                // and copied again each time.
                if (string.IsNullOrWhiteSpace(sectionName)) continue;

                var backupSection = backupDocument.GetSection(sectionName);
                if (backupSection == null) continue;

                if (targetDocument.HasSection(sectionName))
                {
                    if (!overwriteIfExists) continue;
                    targetDocument.RemoveSection(sectionName);
                }

                var targetSection = targetDocument.GetOrCreateSection(sectionName);
                foreach (var kvp in backupSection.Keys)
                {
                    targetSection.SetValue(kvp.Key, kvp.Value);
                }

                // Counts sections copied in, not distinct names. The write happens once after the
                // loop.
                restoredCount++;
            }

            if (restoredCount > 0)
            {
                _iniParser.WriteToFile(targetDocument, iniFilePath, backup: true);
            }

            return restoredCount;
        }

        /// <summary>
        /// Gets all section names from an INI file.
        /// </summary>
        /// <param name="iniFilePath">Full path to the INI file.</param>
        /// <returns>List of section names found in the INI file.</returns>
        public IReadOnlyList<string> GetSectionNames(string iniFilePath)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(iniFilePath);
            if (!System.IO.File.Exists(iniFilePath))
            {
                throw new System.IO.FileNotFoundException($"INI file not found: {iniFilePath}");
            }
            _logger.LogDebug(LogComponent, $"GetSectionNames: parsing INI '{iniFilePath}'");
            var document = _iniParser.ParseFile(iniFilePath);
            var names = document.Sections.Keys.ToList();
            _logger.LogDebug(LogComponent, $"GetSectionNames: parsed {names.Count} sections from '{iniFilePath}'");
            return names;
        }

        /// <summary>
        /// Gets all section names from a backup INI file.
        /// </summary>
        /// <param name="iniFilePath">Full path to the original (non-backup) INI file.</param>
        /// <returns>List of section names found in the backup INI file, or empty list if the backup file does not exist.</returns>
        public IReadOnlyList<string> GetBackupSectionNames(string iniFilePath)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(iniFilePath);
            var backupPath = GetBackupFilePath(iniFilePath);
            if (!System.IO.File.Exists(backupPath))
            {
                // A missing backup returns an empty list. The live INI itself need not exist.
                return [];
            }

            var document = _iniParser.ParseFile(backupPath);
            return document.Sections.Keys.ToList();
        }

        /// <summary>
        /// Restores the main 3DEffect.ini for the selected client from its backup.
        /// Overwrites ini/3DEffect.ini with ini/3DEffect.ini.backup contents if the backup exists.
        /// </summary>
        /// <param name="clientPath">Optional client path override; if null, uses the currently selected client.</param>
        /// <returns>True if the INI file was restored; false if client/paths are missing or the backup file does not exist.</returns>
        public bool RestoreFullEffectsFromBackup(string? clientPath = null)
        {
            var iniPath = GetEffectsIniPath(clientPath);
            if (string.IsNullOrEmpty(iniPath))
                return false;

            // A legacy .bak is used as the source when it is the only backup.
            var backupPath = GetBackupFilePath(iniPath);
            if (!System.IO.File.Exists(backupPath))
                return false;

            try
            {
                // Delete then Copy instead of Copy with overwrite. If Copy fails after the delete,
                // the live INI is gone until the next restore.
                if (System.IO.File.Exists(iniPath))
                    System.IO.File.Delete(iniPath);

                System.IO.File.Copy(backupPath, iniPath);

                // Also restore the binary DBC if a backup exists
                var dbcPath = GetEffectsDbcPath(clientPath);
                if (!string.IsNullOrEmpty(dbcPath))
                {
                    var dbcBackupPath = GetBackupFilePath(dbcPath!);
                    if (System.IO.File.Exists(dbcBackupPath))
                    {
                        if (System.IO.File.Exists(dbcPath))
                            System.IO.File.Delete(dbcPath);
                        System.IO.File.Copy(dbcBackupPath, dbcPath!);
                    }
                }

                return true;
            }
            catch
            {
                // An exception while restoring the DBC returns false even though the INI was
                // already replaced.
                return false;
            }
        }

        /// <summary>
        /// Deletes effect records from the main 3dEffect.dbc for the selected client by rewriting the file without the specified records.
        /// </summary>
        /// <param name="sectionNames">Effect/record names to remove.</param>
        /// <returns>Number of records removed.</returns>
        public int DeleteDbcEffects(IEnumerable<string> sectionNames)
        {
            ArgumentNullException.ThrowIfNull(sectionNames);

            var dbcPath = GetEffectsDbcPath();
            if (string.IsNullOrEmpty(dbcPath) || !System.IO.File.Exists(dbcPath))
                return 0;

            // Matching ignores case, and a name given twice removes nothing extra. Every DBC
            // record with a matching name is dropped, including duplicates, so removedCount can
            // exceed the number of names.
            var namesToRemove = new HashSet<string>(sectionNames, StringComparer.OrdinalIgnoreCase);
            if (namesToRemove.Count == 0)
                return 0;

            try
            {
                var records = _dbcParser.ParseFile(dbcPath);
                var count = records.Count;
                var kept = new List<TalroRio.Horizon.Domain.ClientModels.Dbc3DEffectRecord>(count);
                var removedCount = 0;

                foreach (var record in records)
                {
                    if (namesToRemove.Contains(record.Name))
                    {
                        removedCount++;
                        continue;
                    }

                    kept.Add(record);
                }

                // The file is rewritten only when something changed, which avoids touching the DBC
                // for names it does not contain.
                if (removedCount == 0)
                    return 0;

                // The whole record list is written back. Record order is kept, minus the removed
                // ones.
                _dbcParser.WriteFile(dbcPath, kept);
                _logger.LogDebug(LogComponent, $"DeleteDbcEffects: removed {removedCount}/{count} records from '{dbcPath}'");
                return removedCount;
            }
            catch (Exception ex)
            {
                _logger.LogError(LogComponent, $"DeleteDbcEffects: failed to update '{dbcPath}'", ex);
                // Parse or write errors are logged and reported as 0, so callers cannot tell a
                // failure from a name that was not found.
                return 0;
            }
        }

        /// <summary>
        /// Restores effect records from the main 3dEffect.dbc backup for the selected client by updating the live DBC in-place.
        /// </summary>
        /// <param name="sectionNames">Effect/record names to restore.</param>
        /// <param name="overwriteIfExists">If true, replaces existing records in the live DBC with the backup's version; if false, preserves existing records.</param>
        /// <returns>Number of records restored.</returns>
        public int RestoreDbcEffects(IEnumerable<string> sectionNames, bool overwriteIfExists = true)
        {
            ArgumentNullException.ThrowIfNull(sectionNames);

            var dbcPath = GetEffectsDbcPath();
            if (string.IsNullOrEmpty(dbcPath) || !System.IO.File.Exists(dbcPath))
                return 0;

            var backupPath = GetBackupFilePath(dbcPath);
            if (!System.IO.File.Exists(backupPath))
                return 0;

            var requested = new HashSet<string>(sectionNames, StringComparer.OrdinalIgnoreCase);
            if (requested.Count == 0)
                return 0;

            try
            {
                var currentRecords = _dbcParser.ParseFile(dbcPath).ToList();
                var backupRecords = _dbcParser.ParseFile(backupPath);

                // Index current records by name
                var indexByName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                for (var i = 0; i < currentRecords.Count; i++)
                {
                    // With duplicate names in the live DBC, the last one wins the index, so only
                    // that copy is replaced.
                    indexByName[currentRecords[i].Name] = i;
                }

                var restoredCount = 0;
                // Records keep their backup order. Names not in the live DBC are appended at the
                // end.
                foreach (var backupRecord in backupRecords)
                {
                    if (!requested.Contains(backupRecord.Name))
                        continue;

                    if (indexByName.TryGetValue(backupRecord.Name, out var existingIndex))
                    {
                        if (!overwriteIfExists)
                            continue;

                        currentRecords[existingIndex] = backupRecord;
                    }
                    else
                    {
                        // New names are indexed too, so a duplicate of the same name later in the
                        // backup replaces this entry instead of adding it again. That duplicate is
                        // still counted, even when overwriteIfExists is false.
                        indexByName[backupRecord.Name] = currentRecords.Count;
                        currentRecords.Add(backupRecord);
                    }

                    restoredCount++;
                }

                if (restoredCount == 0)
                    return 0;

                _dbcParser.WriteFile(dbcPath, currentRecords);
                _logger.LogDebug(LogComponent, $"RestoreDbcEffects: restored {restoredCount} records into '{dbcPath}' from '{backupPath}'");
                return restoredCount;
            }
            catch (Exception ex)
            {
                _logger.LogError(LogComponent, $"RestoreDbcEffects: failed to update '{dbcPath}'", ex);
                return 0;
            }
        }
    }
}
