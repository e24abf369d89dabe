using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TalroRio.Horizon.Domain.Interfaces.Ini;

/// <summary>
/// Service for managing effect sections in effects.ini and Flash_Login.cfg.
/// Supports deleting and restoring effect sections with backup functionality.
/// </summary>
public interface IIniEffectsService
{
    /// <summary>
    /// Initializes the service for a specific client path.
    /// </summary>
    /// <param name="clientPath">Optional specific client path.</param>
    /// <returns>True if initialized successfully.</returns>
    bool Initialize(string? clientPath = null);

    /// <summary>
    /// Initializes the service asynchronously.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if initialized successfully.</returns>
    Task<bool> InitializeAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the path to effects.ini.
    /// </summary>
    string? GetEffectsIniPath(string? clientPath = null);

    /// <summary>
    /// Gets the path to Flash_Login.cfg.
    /// </summary>
    string? GetFlashLoginIniPath(string? clientPath = null);

    /// <summary>
    /// Gets the list of effect section names in effects.ini.
    /// </summary>
    /// <param name="clientPath">Optional client path.</param>
    /// <returns>List of effect section names.</returns>
    IReadOnlyList<string> GetEffectSections(string? clientPath = null);

    /// <summary>
    /// Gets the list of effect section names in the backup file.
    /// </summary>
    /// <returns>List of backup section names.</returns>
    IReadOnlyList<string> GetBackupEffectSections();

    /// <summary>
    /// Deletes an effect section from effects.ini and removes it from Flash_Login.cfg [effectName].
    /// Creates a backup of effects.ini if it doesn't exist.
    /// </summary>
    /// <param name="sectionName">Name of the section to delete (e.g., "Character58").</param>
    /// <returns>True if successful.</returns>
    bool DeleteEffect(string sectionName);

    /// <summary>
    /// Deletes multiple effect sections. Creates a backup of effects.ini if it doesn't exist.
    /// </summary>
    /// <param name="sectionNames">Section names to delete.</param>
    /// <returns>Number of effects successfully deleted.</returns>
    int DeleteEffects(IEnumerable<string> sectionNames);

    /// <summary>
    /// Restores an effect section from backup to effects.ini.
    /// </summary>
    /// <param name="sectionName">Name of the section to restore.</param>
    /// <param name="overwriteIfExists">If true, overwrites existing section.</param>
    /// <returns>True if successful.</returns>
    bool RestoreEffect(string sectionName, bool overwriteIfExists = true);

    /// <summary>
    /// Restores multiple effect sections from backup.
    /// </summary>
    /// <param name="sectionNames">Section names to restore.</param>
    /// <param name="overwriteIfExists">If true, overwrites existing sections.</param>
    /// <returns>Number of effects successfully restored.</returns>
    int RestoreEffects(IEnumerable<string> sectionNames, bool overwriteIfExists = true);

    /// <summary>
    /// Creates or updates the backup file with all effect sections from effects.ini.
    /// This should be called after any effects.ini automatic update to ensure backup stays in sync.
    /// </summary>
    /// <param name="iniFilePath">Path to the effects.ini file.</param>
    /// <returns>Path to the backup file.</returns>
    string CreateOrUpdateBackup(string iniFilePath);

    /// <summary>
    /// Creates or updates the backup file with all effect sections from effects.ini asynchronously.
    /// </summary>
    /// <param name="iniFilePath">Path to the effects.ini file.</param>
    /// <param name="cancellationToken">Token to cancel the operation.</param>
    /// <returns>Path to the backup file.</returns>
    Task<string> CreateOrUpdateBackupAsync(string iniFilePath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes an effect section from effects.ini and removes it from Flash_Login.cfg [effectName].
    /// Creates a backup of effects.ini if it doesn't exist.
    /// </summary>
    /// <param name="iniFilePath">Path to the effects.ini file.</param>
    /// <param name="sectionName">Name of the section to delete (e.g., "Character58").</param>
    /// <returns>True if section was successfully deleted.</returns>
    bool DeleteSection(string iniFilePath, string sectionName);

    /// <summary>
    /// Deletes multiple effect sections. Creates a backup of effects.ini if it doesn't exist.
    /// </summary>
    /// <param name="iniFilePath">Path to the effects.ini file.</param>
    /// <param name="sectionNames">Section names to delete.</param>
    /// <returns>Number of effects successfully deleted.</returns>
    int DeleteSections(string iniFilePath, IEnumerable<string> sectionNames);

    /// <summary>
    /// Restores an effect section from bkp.ini to effects.ini.
    /// </summary>
    /// <param name="iniFilePath">Path to the effects.ini file.</param>
    /// <param name="sectionName">Name of the section to restore.</param>
    /// <param name="overwriteIfExists">If true, overwrites existing section.</param>
    /// <returns>True if section was successfully restored.</returns>
    bool RestoreSectionFromBackup(string iniFilePath, string sectionName, bool overwriteIfExists = true);

    /// <summary>
    /// Restores multiple effect sections from backup.
    /// </summary>
    /// <param name="iniFilePath">Path to the effects.ini file.</param>
    /// <param name="sectionNames">Section names to restore.</param>
    /// <param name="overwriteIfExists">If true, overwrites existing sections.</param>
    /// <returns>Number of effects successfully restored.</returns>
    int RestoreSectionsFromBackup(string iniFilePath, IEnumerable<string> sectionNames, bool overwriteIfExists = true);

    /// <summary>
    /// Gets the backup file path for a given INI file.
    /// </summary>
    /// <param name="iniFilePath">Path to the effects.ini file.</param>
    /// <returns>Path to the corresponding backup file.</returns>
    string GetBackupFilePath(string iniFilePath);

    /// <summary>
    /// Checks if a backup file exists for the given INI file.
    /// </summary>
    /// <param name="iniFilePath">Path to the effects.ini file.</param>
    /// <returns>True if backup exists.</returns>
    bool BackupExists(string iniFilePath);

    /// <summary>
    /// Gets list of section names from an INI file.
    /// </summary>
    /// <param name="iniFilePath">Path to the INI file.</param>
    /// <returns>List of section names.</returns>
    IReadOnlyList<string> GetSectionNames(string iniFilePath);

    /// <summary>
    /// Gets list of section names from backup file [EXPERIMENTAL].
    /// </summary>
    /// <param name="iniFilePath">Path to the INI file.</param>
    /// <returns>List of backup section names.</returns>
    IReadOnlyList<string> GetBackupSectionNames(string iniFilePath);

    /// <summary>
    /// Restores full effects.ini from backup file [EXPERIMENTAL].
    /// </summary>
    /// <param name="clientPath">Optional client path.</param>
    /// <returns>True if successful.</returns>
    bool RestoreFullEffectsFromBackup(string? clientPath = null);

    /// <summary>
    /// Deletes effect sections by ID. Section names can be EffectId, SubclassId, GroupClassId, or UniqueId.
    /// </summary>
    /// <param name="sectionNames">List of section names to delete.</param>
    /// <returns>Number of files updated.</returns>
    int DeleteDbcEffects(IEnumerable<string> sectionNames);

    /// <summary>
    /// Restores effect sections by ID. Section names can be EffectId, SubclassId, GroupClassId, or UniqueId.
    /// </summary>
    /// <param name="sectionNames">List of section names to restore.</param>
    /// <param name="overwriteIfExists">Whether to overwrite if section exists.</param>
    /// <returns>Number of files updated.</returns>
    int RestoreDbcEffects(IEnumerable<string> sectionNames, bool overwriteIfExists = true);
}
