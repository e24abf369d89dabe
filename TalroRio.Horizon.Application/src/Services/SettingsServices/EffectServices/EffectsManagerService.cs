using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Effects;
using TalroRio.Horizon.Domain.Interfaces.Ini;
using TalroRio.Horizon.Domain.Interfaces.Wdb;

namespace TalroRio.Horizon.Application.Services.SettingsServices.EffectServices;

/// <summary>
/// Service for managing effects collections by enabling or disabling predefined sets of visual effects.
/// Consolidates effects across both 3DEffect.ini and 3DEffect.dbc files.
/// </summary>
/// <remarks>
/// This service supports two modes of operation:
/// 
/// 1. **Hardcoded Collections (Fallback)**: Uses predefined collections from EffectCollectionDefinitions.
///    Used when game client is not available or during initial setup.
/// 
/// 2. **Dynamic Collections (Preferred)**: Builds collections from actual MagicEffect.ini (or MagicType.dat), 
///    Action3DEffect.ini and 3DEffect.ini files in the game client. Provides accurate names, parent-child relationships,
///    and true effect sections (not individual component effects).
/// 
/// Dynamic collections are cached after first build to minimize parsing overhead.
/// </remarks>
public class EffectsManagerService(
    IIniEffectsService iniEffectsService,
    IWdbEffectsService wdbEffectsService,
    IDynamicEffectCollectionService dynamicEffectService,
    IStateService stateService,
    ILoggingService logger
) : IEffectsManagerService
{
    private readonly IIniEffectsService _iniEffectsService = iniEffectsService ?? throw new ArgumentNullException(nameof(iniEffectsService));
    private readonly IWdbEffectsService _wdbEffectsService = wdbEffectsService ?? throw new ArgumentNullException(nameof(wdbEffectsService));
    private readonly IDynamicEffectCollectionService _dynamicEffectService = dynamicEffectService ?? throw new ArgumentNullException(nameof(dynamicEffectService));
    private readonly IStateService _stateService = stateService ?? throw new ArgumentNullException(nameof(stateService));
    private readonly ILoggingService _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    
    // Cache for dynamically built collections (invalidated on client path change)
    private List<EffectCollectionData>? _cachedCollections;
    private string? _cachedClientPath;

    /// <summary>
    /// Retrieves all available effect collections with their status by reading 3DEffect.ini.
    /// </summary>
    /// <returns>List of effect collections with their enabled/disabled status.</returns>
    /// <remarks>
    /// This method uses hardcoded collection definitions. For dynamic collections built from
    /// game data files, use <see cref="GetEffectCollectionsAsync"/> instead.
    /// </remarks>
    public IReadOnlyList<EffectCollection> GetEffectCollections()
    {
        _iniEffectsService.Initialize(null);
        
        // Get all currently active effect sections from 3DEffect.ini
        var currentEffects = _iniEffectsService.GetEffectSections(null);
        // Section names are compared case-insensitively, consistent with the dynamic path.
        var currentEffectsSet = new HashSet<string>(currentEffects, StringComparer.OrdinalIgnoreCase);
        
        var collections = new List<EffectCollection>();
        
        foreach (var (collectionName, effectSectionNames) in EffectCollectionDefinitions.Collections)
        {
            // A collection is considered enabled if ALL its effects are present
            var isEnabled = effectSectionNames.All(sectionName => currentEffectsSet.Contains(sectionName));
            
            collections.Add(new EffectCollection
            {
                Name = collectionName,
                IsEnabled = isEnabled,
                EffectSectionNames = new List<string>(effectSectionNames)
            });
        }
        
        _logger.LogDebug("EFF-MGR", $"Retrieved {collections.Count} effect collections (hardcoded fallback)");
        return collections;
    }

    /// <summary>
    /// Asynchronously retrieves effect collections, building them dynamically from game data files if available.
    /// </summary>
    /// <param name="clientPath">
    /// Path to the game client installation. If null, uses the currently selected client from StateService.
    /// </param>
    /// <returns>
    /// List of effect collections with accurate names, icons, and effect sections.
    /// </returns>
    /// <remarks>
    /// **Dynamic Building Process**:
    /// 1. Builds the collections from the game data files
    /// 2. Drops effect references not present in the backup snapshot
    /// 3. Caches results to avoid repeated file parsing
    /// 4. Computes enable/disable state against the current game files
    /// 
    /// **Fallback**: If DAT files not found or build fails, falls back to hardcoded collections.
    /// </remarks>
    public async Task<IReadOnlyList<EffectCollection>> GetEffectCollectionsAsync(string? clientPath = null)
    {
        // Use provided clientPath if available, never the StateService value when one is provided
        var resolvedPath = clientPath ?? _stateService.SelectedClient?.ClientPath;
        
        _logger.LogDebug("EFF-MGR", $"GetEffectCollectionsAsync - Provided clientPath: {clientPath ?? "null"}, StateService path: {_stateService.SelectedClient?.ClientPath ?? "null"}, Resolved: {resolvedPath ?? "null"}");
        
        if (string.IsNullOrEmpty(resolvedPath))
        {
            _logger.LogWarning("EFF-MGR", "No client selected, using hardcoded collections");
            return GetEffectCollections();
        }
        
        // Initialisation and the backup check run before the cache check, so even a cache hit
        // reads state against this client's files.
        _iniEffectsService.Initialize(resolvedPath);
        // Ensure the c3.wdb backup exists for this client.
        _wdbEffectsService.EnsureBackup(resolvedPath);
        
        // Check cache first for THIS specific client path
        if (_cachedCollections != null && _cachedClientPath == resolvedPath)
        {
            _logger.LogDebug("EFF-MGR", "Using cached dynamic collections");
            // Cached structure is reused, but enable state is recomputed on every call because the
            // effect files may have changed since the last build.
            return BuildEffectCollectionsFromData(_cachedCollections, resolvedPath);
        }
        
        // Check if DAT files exist
        if (!_dynamicEffectService.DataFilesExist(resolvedPath))
        {
            _logger.LogWarning("EFF-MGR", $"DAT files not found in '{resolvedPath}', using hardcoded collections");
            return GetEffectCollections();
        }

        try
        {
            // Build dynamic collections from game data
            _logger.LogInfo("EFF-MGR", "Building dynamic effect collections from game data files...");
            var collectionsData = await _dynamicEffectService.BuildEffectCollectionsAsync(resolvedPath);

            // Hide collections whose effects aren't in the backup snapshot,
            // since they can't be restored anyway.
            var filteredCollections = FilterCollectionsAgainstBackup(collectionsData, resolvedPath);

            // Cache the FILTERED result
            _cachedCollections = filteredCollections;
            _cachedClientPath = resolvedPath;
            
            // Build UI collections and compute state (using current game's effects for enable/disable status)
            var result = BuildEffectCollectionsFromData(filteredCollections, resolvedPath);
            
            _logger.LogInfo("EFF-MGR", $"Built {result.Count} dynamic effect collections with {result.Sum(c => c.EffectCount)} total effects");
            
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError("EFF-MGR", $"Failed to build dynamic collections: {ex.Message}", ex);
            _logger.LogWarning("EFF-MGR", "Falling back to hardcoded collections");
            return GetEffectCollections();
        }
    }
    
    /// <summary>
    /// Builds UI-ready effect collections from dynamic collection data.
    /// Computes enable/disable state by comparing collection effects against current game state.
    /// For independent collections, the state is based on effects not shared with other collections.
    /// </summary>
    /// <param name="collectionsData">Dynamic collection data from DAT files</param>
    /// <param name="clientPath">Path to the game client</param>
    /// <returns>UI-ready effect collections with accurate enable/disable state</returns>
    private IReadOnlyList<EffectCollection> BuildEffectCollectionsFromData(
        List<EffectCollectionData> collectionsData,
        string clientPath)
    {
        // Current effect names from c3.wdb, or from 3DEffect.ini when no c3.wdb exists.
        var currentEffectsSet = GetAuthoritativeCurrentEffectNames(clientPath);
        
        // Build dictionary for cross-collection lookups: CollectionName → HashSet<EffectSections>
        var collectionEffectsMap = collectionsData
            .ToDictionary(d => d.Name, d => new HashSet<string>(d.Effects, StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase);
        
        // First pass: Calculate enable/disable state for each collection
        var collectionStates = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        foreach (var data in collectionsData)
        {
            bool isEnabled;
            
            if (data.IsIndependent)
            {
                // Never-protect collections (attack sounds) compute enable state
                // from ALL effects directly.
                if (NeverProtectCollections.Contains(data.Name))
                {
                    // Never-protect collections require every effect to be live. An empty
                    // collection counts as disabled instead of vacuously enabled.
                    isEnabled = data.Effects.Count > 0 && data.Effects.All(sectionName =>
                        currentEffectsSet.Contains(sectionName));
                }
                else
                {
                    // Independent collections: use ONLY unique effects (not shared with others)
                    // A collection is enabled if it has AT LEAST ONE unique effect that's active
                    var uniqueEffects = GetUniqueEffects(data.Name, data.Effects, collectionEffectsMap);
                    // Effects shared with another collection do not count toward an independent
                    // collection's state, so another collection's effects cannot make this one
                    // look enabled.
                    if (uniqueEffects.Count > 0)
                    {
                        isEnabled = uniqueEffects.Any(sectionName =>
                            currentEffectsSet.Contains(sectionName));
                    }
                    else
                    {
                        // No unique effects, just use any effect
                        isEnabled = data.Effects.Count > 0 && data.Effects.Any(sectionName =>
                            currentEffectsSet.Contains(sectionName));
                    }
                }
            }
            else
            {
                // Non-independent collections: enabled if any effect is active
                isEnabled = data.Effects.Count > 0 && data.Effects.Any(sectionName =>
                    currentEffectsSet.Contains(sectionName));
            }
            
            collectionStates[data.Name] = isEnabled;
        }
        
        // Second pass: Build UI collections with inheritance
        var result = new List<EffectCollection>();
        foreach (var data in collectionsData)
        {
            var isEnabled = collectionStates[data.Name];
            var isBlocked = false;
            
            // Check if blocked by parent (non-independent collections only)
            if (data.ParentCollectionName != null && !data.IsIndependent)
            {
                if (collectionStates.TryGetValue(data.ParentCollectionName, out var parentEnabled))
                {
                    isBlocked = parentEnabled;
                }
            }
            
            result.Add(new EffectCollection
            {
                Name = data.Name,
                Category = data.Category,
                IsEnabled = isEnabled,
                EffectSectionNames = new List<string>(data.Effects),
                ParentCollectionName = data.ParentCollectionName,
                IsBlocked = isBlocked,
                IsIndependent = data.IsIndependent
            });
        }
        
        return result;
    }
    
    /// <summary>
    /// Filters dynamic collections against the player's known-effects snapshot:
    /// effect refs not present in 3DEffect.ini.backup / c3.wdb.backup are dropped, and
    /// collections left empty are removed. This hides orphaned client-data entries whose
    /// backing effects can't be restored anyway.
    /// </summary>
    private List<EffectCollectionData> FilterCollectionsAgainstBackup(
        List<EffectCollectionData> collectionsData, string clientPath)
    {
        var knownEffects = GetAuthoritativeKnownEffectNames(clientPath);

        int totalBefore = 0, refsDropped = 0, collectionsDropped = 0;
        var filtered = new List<EffectCollectionData>(collectionsData.Count);
        foreach (var data in collectionsData)
        {
            totalBefore += data.Effects.Count;
            // Backup membership decides which references are kept, so effects that are currently
            // disabled but present in the backup survive the filter.
            var kept = data.Effects.Where(e => knownEffects.Contains(e)).ToList();
            refsDropped += data.Effects.Count - kept.Count;
            if (kept.Count == 0)
            {
                // Only collections that had effects and lost all of them are counted as dropped.
                // Collections that were already empty are removed without being counted.
                if (data.Effects.Count > 0) collectionsDropped++;
                continue; // collection became empty → hide it
            }
            // A with-expression creates a new record, so the builder's own data keeps its
            // unfiltered effect lists.
            filtered.Add(data with { Effects = kept });
        }

        _logger.LogDebug("EFF-MGR", $"FilterCollectionsAgainstBackup: known refs={knownEffects.Count}, " +
                                    $"dropped {refsDropped}/{totalBefore} effect refs not in backup, " +
                                    $"removed {collectionsDropped} now-empty collections, " +
                                    $"kept {filtered.Count}/{collectionsData.Count} collections");
        return filtered;
    }

    /// <summary>
    /// Returns unique effects in a collection (not shared with any other collection).
    /// Used for independent collections to determine which effects to enable/disable.
    /// </summary>
    /// <param name="collectionName">Name of the collection being checked</param>
    /// <param name="effects">Effects in this collection</param>
    /// <param name="allCollectionEffects">Cross-collection effect data for lookup</param>
    /// <returns>Effects unique to this collection (not in any other collection)</returns>
    private static List<string> GetUniqueEffects(
        string collectionName,
        List<string> effects,
        Dictionary<string, HashSet<string>> allCollectionEffects)
    {
        var uniqueEffects = new List<string>();
        
        foreach (var effect in effects)
        {
            // Check if this effect exists in ANY other collection
            var isShared = false;
            // The check is O(effects × collections) per collection, which makes a full state pass
            // quadratic in collection count.
            foreach (var (otherName, otherEffects) in allCollectionEffects)
            {
                if (!otherName.Equals(collectionName, StringComparison.OrdinalIgnoreCase) &&
                    otherEffects.Contains(effect))
                {
                    isShared = true;
                    break;
                }
            }
            
            // Only include if unique to this collection
            if (!isShared)
            {
                uniqueEffects.Add(effect);
            }
        }
        
        return uniqueEffects;
    }

    /// <summary>
    /// Clears the cached dynamic collections, forcing a rebuild on next access.
    /// Call this when game data files are updated or client path changes.
    /// </summary>
    public void ClearCache()
    {
        _cachedCollections = null;
        _cachedClientPath = null;
        _logger.LogDebug("EFF-MGR", "Cleared dynamic collections cache");
    }

    /// <summary>
    /// The set of effect record names actually loaded for the given client right now.
    /// Prefers the c3.wdb record names; falls back to the 3DEffect.ini sections when no wdb exists.
    /// </summary>
    private HashSet<string> GetAuthoritativeCurrentEffectNames(string clientPath)
    {
        var current = _wdbEffectsService.GetCurrentRecordNames(clientPath);
        // An empty result is read as "no c3.wdb", and the check falls back to 3DEffect.ini even
        // when the wdb exists with no records.
        if (current.Count > 0)
        {
            _logger.LogDebug("EFF-MGR", $"Authoritative current effects: {current.Count} records from c3.wdb");
            return new HashSet<string>(current, StringComparer.OrdinalIgnoreCase);
        }

        var sections = _iniEffectsService.GetEffectSections(clientPath);
        _logger.LogDebug("EFF-MGR", $"Authoritative current effects: {sections.Count} sections from 3DEffect.ini (no c3.wdb present)");
        return new HashSet<string>(sections, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The set of effect record names considered "known" for collection FILTERING.
    /// Unlike the current-state check, this must include disabled effects (a collection
    /// disabled in-game still exists). Prefers the backup snapshots, falling back to the live files.
    /// </summary>
    private HashSet<string> GetAuthoritativeKnownEffectNames(string clientPath)
    {
        // Preferred: the c3.wdb backup record names.
        var wdbBackup = _wdbEffectsService.GetBackupRecordNames(clientPath);
        // Each source is tried in turn, from wdb backup to live wdb to INI backup to live INI. The
        // first non-empty one wins, and the sources are never merged.
        if (wdbBackup.Count > 0)
        {
            _logger.LogDebug("EFF-MGR", $"Authoritative known effects: {wdbBackup.Count} records from c3.wdb.backup");
            return new HashSet<string>(wdbBackup, StringComparer.OrdinalIgnoreCase);
        }

        var currentWdb = _wdbEffectsService.GetCurrentRecordNames(clientPath);
        if (currentWdb.Count > 0)
        {
            _logger.LogDebug("EFF-MGR", $"Authoritative known effects: {currentWdb.Count} records from live c3.wdb (no backup yet)");
            return new HashSet<string>(currentWdb, StringComparer.OrdinalIgnoreCase);
        }

        // No wdb at all: fall back to the INI backup snapshot.
        var backupSections = _iniEffectsService.GetBackupEffectSections();
        if (backupSections.Count > 0)
        {
            _logger.LogDebug("EFF-MGR", $"Authoritative known effects: {backupSections.Count} sections from 3DEffect.ini.backup (no wdb)");
            return new HashSet<string>(backupSections, StringComparer.OrdinalIgnoreCase);
        }

        var sections = _iniEffectsService.GetEffectSections(clientPath);
        _logger.LogDebug("EFF-MGR", $"Authoritative known effects: {sections.Count} sections from live 3DEffect.ini (last-resort fallback)");
        return new HashSet<string>(sections, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Toggles a specific effect collection on or off using dual-file approach.
    /// Consolidates effects across 3DEffect.ini and 3DEffect.dbc for each collection.
    /// </summary>
    /// <param name="collectionName">The name of the collection to toggle (case-insensitive).</param>
    /// <param name="enabled">True to enable the collection; false to disable it.</param>
    /// <param name="clientPath">
    /// Optional path to the game client directory. If <c>null</c>, the currently selected
    /// client from <see cref="IStateService"/> is used.
    /// </param>
    /// <returns>True if the collection was successfully toggled; otherwise false.</returns>
    /// <remarks>
    /// When enabling a collection, effects are restored from backup in 3DEffect.ini, 3DEffect.dbc and c3.wdb.
    /// When disabling a collection, effects are removed from 3DEffect.ini, 3DEffect.dbc and c3.wdb.
    /// </remarks>
    public bool UpdateCollection(string collectionName, bool enabled, string? clientPath = null)
    {
        ArgumentNullException.ThrowIfNull(collectionName);

        var resolvedPath = clientPath ?? _stateService.SelectedClient?.ClientPath;

        // Cached collections belong to one client; drop them when a different client is targeted.
        if (_cachedCollections != null && _cachedClientPath != resolvedPath)
        {
            ClearCache();
        }

        // Reinitialize to ensure correct path and ensure the WDB backup exists for this client.
        if (!string.IsNullOrEmpty(resolvedPath))
        {
            _iniEffectsService.Initialize(resolvedPath);
            _wdbEffectsService.EnsureBackup(resolvedPath);
        }
        
        // Try to get effects from dynamic collections first
        List<string>? effectSections = null;
        
        // A cached dynamic collection takes precedence over a hardcoded one with the same name.
        // The name lookup ignores case, matching the dictionaries used elsewhere.
        if (_cachedCollections != null)
        {
            var dynamicCollection = _cachedCollections.FirstOrDefault(c => 
                c.Name.Equals(collectionName, StringComparison.OrdinalIgnoreCase));
            
            if (dynamicCollection != null)
            {
                effectSections = dynamicCollection.Effects;
            }
        }
        
        // Fallback to hardcoded collections
        if (effectSections == null && EffectCollectionDefinitions.Collections.TryGetValue(collectionName, out var hardcodedEffects))
        {
            effectSections = hardcodedEffects;
        }
        
        // A collection found with zero effects is treated the same as an unknown name and returns
        // false without touching any file.
        if (effectSections == null || effectSections.Count == 0)
        {
            _logger.LogWarning("EFF-MGR", $"Collection '{collectionName}' not found in definitions");
            return false;
        }

        try
        {
            int successCount;
            _logger.LogDebug("EFF-MGR", $"Toggling collection '{collectionName}' ({(enabled ? "enable" : "disable")}): [{string.Join(", ", effectSections)}]");
            
            // Check if this is an independent collection
            var isIndependent = _cachedCollections?.FirstOrDefault(c => 
                c.Name.Equals(collectionName, StringComparison.OrdinalIgnoreCase))?.IsIndependent == true;
            
            // For independent collections, find effects shared with any other collection
            HashSet<string>? sharedEffects = null;
            
            if (isIndependent && _cachedCollections != null)
            {
                sharedEffects = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var collectionEffectsMap = _cachedCollections
                    .ToDictionary(c => c.Name, c => new HashSet<string>(c.Effects, StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase);
                
                foreach (var effect in effectSections)
                {
                    foreach (var (otherName, otherEffects) in collectionEffectsMap)
                    {
                        if (!otherName.Equals(collectionName, StringComparison.OrdinalIgnoreCase) &&
                            otherEffects.Contains(effect))
                        {
                            sharedEffects.Add(effect);
                            break;
                        }
                    }
                }
                
                if (sharedEffects.Count > 0)
                {
                    _logger.LogDebug("EFF-MGR", $"Shared effects for independent collection: [{string.Join(", ", sharedEffects)}]");
                }
            }
            
            // Filter effects for independent collections
            var effectsToToggle = isIndependent && sharedEffects != null
                ? effectSections.Where(e => !sharedEffects.Contains(e)).ToList()
                : effectSections;
            
            var effectToggleCount = effectsToToggle.Count;
            
            // An independent collection whose effects are all shared leaves nothing of its own to
            // change, and this case is reported as success without touching any file.
            if (effectToggleCount == 0)
            {
                _logger.LogDebug("EFF-MGR", $"No unique effects to {(enabled ? "enable" : "disable")} for independent collection '{collectionName}'");
                return true;
            }

            // Build the set of effects currently used by ANY OTHER enabled collection, so a
            // DISABLE never deletes an effect (or an 3DEffect.dbc row) shared with a
            // still-enabled collection.
            HashSet<string>? protectedEffects = null;
            // Protection applies only to a disable that has a dynamic cache. It is skipped for the
            // never-protect list, so those collections can always remove their effects even when
            // the effects are shared.
            if (!enabled && _cachedCollections != null && !NeverProtectCollections.Contains(collectionName))
            {
                // "Enabled" = present in the current effect files (c3.wdb, or 3DEffect.ini when no c3.wdb exists).
                var currentEffects = GetAuthoritativeCurrentEffectNames(resolvedPath!);
                protectedEffects = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Track WHICH collection protects each effect, for diagnostics.
                var protectedBy = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var otherData in _cachedCollections)
                {
                    if (otherData.Name.Equals(collectionName, StringComparison.OrdinalIgnoreCase)) continue;
                    if (NeverProtectCollections.Contains(otherData.Name)) continue;
                    // Another collection is "active" if all of its effects are present in
                    // the current file set. Protect ALL of its effects so toggling this collection
                    // never removes pieces shared with it.
                    if (otherData.Effects.Count > 0 && otherData.Effects.All(e => currentEffects.Contains(e)))
                    {
                        foreach (var e in otherData.Effects)
                        {
                            // When two active collections share an effect, the first one in cache
                            // order is recorded for the log; the later one does not overwrite it.
                            if (protectedEffects.Add(e))
                            {
                                protectedBy[e] = otherData.Name;
                            }
                        }
                    }
                }
                if (protectedEffects.Count > 0)
                {
                    var protectedUsed = effectsToToggle
                        .Where(e => protectedEffects.Contains(e))
                        .Select(e => $"{e}<-{protectedBy.GetValueOrDefault(e, "?")}");
                    _logger.LogDebug("EFF-MGR", $"Protected effects blocking '{collectionName}': [{string.Join(", ", protectedUsed)}]");
                }
            }

            if (enabled)
            {
                // Restore ALL effects
                var iniRestored = _iniEffectsService.RestoreEffects(effectsToToggle, overwriteIfExists: true);
                var dbcRestored = _iniEffectsService.RestoreDbcEffects(effectsToToggle, overwriteIfExists: true);
                var wdbRestored = _wdbEffectsService.RestoreEffects(effectsToToggle, resolvedPath);
                // Enable counts as a success when any one of the three stores restored every
                // effect; the verdict is based on the highest of the three counts, not their sum,
                // so one file lagging behind the others is not reported as partial.
                successCount = Math.Max(wdbRestored, Math.Max(iniRestored, dbcRestored));
                
                _logger.LogDebug("EFF-MGR", $"Enable '{collectionName}': INI restored {iniRestored}/{effectToggleCount}, " +
                    $"DBC restored {dbcRestored}/{effectToggleCount}, WDB restored {wdbRestored}/{effectToggleCount}, success {successCount}/{effectToggleCount}");
            }
            else
            {
                // Delete effects from the files, but SKIP any that are shared with a still-enabled
                // collection (otherwise we'd remove an effect row another collection still needs).
                List<string> deletable;
                int skipped;
                if (protectedEffects != null && protectedEffects.Count > 0)
                {
                    deletable = effectsToToggle.Where(e => !protectedEffects.Contains(e)).ToList();
                    skipped = effectsToToggle.Count - deletable.Count;
                    if (skipped > 0)
                    {
                        _logger.LogDebug("EFF-MGR", $"Skipping delete of {skipped} effect(s) used by other enabled collections");
                    }
                }
                else
                {
                    deletable = effectsToToggle.ToList();
                    skipped = 0;
                }
                int iniDeleted = 0, dbcDeleted = 0, wdbDeleted = 0;
                if (deletable.Count > 0)
                {
                    iniDeleted = _iniEffectsService.DeleteEffects(deletable);
                    dbcDeleted = _iniEffectsService.DeleteDbcEffects(deletable);
                    wdbDeleted = _wdbEffectsService.DeleteEffects(deletable, resolvedPath);
                }
                // The disable verdict also uses the highest count across the three stores. For
                // example, 5 deletable effects with INI 5, DBC 3 and WDB 4 give touched 5.
                var touched = Math.Max(wdbDeleted, Math.Max(iniDeleted, dbcDeleted));
                _logger.LogDebug("EFF-MGR", $"Disable '{collectionName}': INI deleted {iniDeleted}/{deletable.Count}, " +
                    $"DBC deleted {dbcDeleted}/{deletable.Count}, WDB deleted {wdbDeleted}/{deletable.Count}, touched {touched}, protected (skipped) {skipped}");
                // This returns false only when every effect was held back by another active
                // collection. An empty list after shared-effect filtering has already returned
                // true above.
                if (deletable.Count == 0 && skipped > 0)
                {
                    _logger.LogWarning("EFF-MGR", $"Cannot disable '{collectionName}': all {skipped} effect(s) are shared with " +
                        $"other currently-enabled collections. Disable those collections first, or disable them together.");
                    return false;
                }
                // Treat protected (skipped) effects as satisfied for the disable verdict: they
                // are owned by another collection we're not touching, so the requested state
                // for them ("not this collection") is already honored.
                successCount = touched + skipped;
            }

            var isFullSuccess = successCount == effectToggleCount;
            var action = enabled ? "Enabled" : "Disabled";

            if (isFullSuccess)
            {
                _logger.LogInfo("EFF-MGR", $"{action} collection '{collectionName}' ({successCount}/{effectToggleCount} effects)");
            }
            else
            {
                _logger.LogWarning("EFF-MGR", $"Partially {action.ToLowerInvariant()} collection '{collectionName}' ({successCount}/{effectToggleCount} effects)");
            }

            return isFullSuccess;
        }
        catch (Exception ex)
        {
            _logger.LogError("EFF-MGR", $"Failed to update collection '{collectionName}'", ex);
            return false;
        }
    }

    /// <summary>
    /// Enables all effect collections by restoring the full UNFILTERED 3DEffect.ini and
    /// c3.wdb from backup.
    /// </summary>
    /// <param name="clientPath">
    /// Optional path to the game client directory. If <c>null</c>, the currently selected
    /// client from <see cref="IStateService"/> is used.
    /// </param>
    /// <returns>
    /// The total number of collections enabled. Returns 0 if both restore operations fail.
    /// </returns>
    /// <remarks>
    /// Uses RestoreFullEffectsFromBackup() (no data-file filter) to copy the full backup over each
    /// live file. This intentionally removes any effects the player has accumulated outside this
    /// manager - it is the designed "Enable All" fresh-reset.
    /// </remarks>
    public int EnableAllCollections(string? clientPath = null)
    {
        try
        {
            var resolvedPath = clientPath ?? _stateService.SelectedClient?.ClientPath;
            // Ensure the backup exists for this client.
            if (!string.IsNullOrEmpty(resolvedPath))
            {
                _iniEffectsService.Initialize(resolvedPath);
                _wdbEffectsService.EnsureBackup(resolvedPath);
            }

            // Restore the FULL unfiltered backup for BOTH INI and WDB (replace entire file).
            var iniRestored = _iniEffectsService.RestoreFullEffectsFromBackup(resolvedPath);
            var wdbRestored = _wdbEffectsService.RestoreFromBackup(resolvedPath);

            if (iniRestored || wdbRestored)
            {
                // The count returned is the number of known collections, whether from cache or
                // hardcoded, not the number verified as enabled.
                var totalCollections = GetAllCollectionNames().Count;
                _logger.LogInfo("EFF-MGR", $"Enabled all effects by restoring from backup ({totalCollections} collections, " +
                    $"INI restored: {iniRestored}, WDB restored: {wdbRestored})");
                return totalCollections;
            }

            _logger.LogWarning("EFF-MGR", "Failed to restore effects from backup (neither INI nor WDB)");
            return 0;
        }
        catch (Exception ex)
        {
            _logger.LogError("EFF-MGR", "Failed to enable all collections", ex);
            return 0;
        }
    }

    /// <summary>
    /// Disables all effect collections (cached dynamic collections, or the hardcoded definitions).
    /// </summary>
    /// <param name="clientPath">
    /// Optional path to the game client directory. If <c>null</c>, the currently selected
    /// client from <see cref="IStateService"/> is used.
    /// </param>
    /// <returns>The number of collections successfully disabled.</returns>
    public int DisableAllCollections(string? clientPath = null)
    {
        try
        {
            var resolvedPath = clientPath ?? _stateService.SelectedClient?.ClientPath;
            if (_cachedCollections != null && _cachedClientPath != resolvedPath)
            {
                ClearCache();
            }

            var collectionNames = GetAllCollectionNames();
            var successCount = 0;

            foreach (var name in collectionNames)
            {
                // Each disable runs against the current files, so collections earlier in the list
                // may already have unprotected effects that later ones share.
                if (UpdateCollection(name, false, clientPath))
                {
                    successCount++;
                }
            }

            _logger.LogInfo("EFF-MGR", $"Disabled {successCount} of {collectionNames.Count} collections");
            return successCount;
        }
        catch (Exception ex)
        {
            _logger.LogError("EFF-MGR", "Failed to disable all collections", ex);
            return 0;
        }
    }

    /// <summary>
    /// Resets all effect collections to defaults by enabling each collection.
    /// </summary>
    /// <param name="clientPath">
    /// Optional path to the game client directory. If <c>null</c>, the currently selected
    /// client from <see cref="IStateService"/> is used.
    /// </param>
    /// <returns>The number of collections successfully reset.</returns>
    public int ResetAllCollections(string? clientPath = null)
    {
        try
        {
            var resolvedPath = clientPath ?? _stateService.SelectedClient?.ClientPath;
            if (_cachedCollections != null && _cachedClientPath != resolvedPath)
            {
                ClearCache();
            }

            var collectionNames = GetAllCollectionNames();
            var successCount = 0;

            foreach (var name in collectionNames)
            {
                // Reset enables collections one at a time from their own lists. Unlike
                // EnableAllCollections, it does not copy the full backup.
                if (UpdateCollection(name, true, clientPath))
                {
                    successCount++;
                }
            }

            _logger.LogInfo("EFF-MGR", $"Reset {successCount} collections to defaults");
            return successCount;
        }
        catch (Exception ex)
        {
            _logger.LogError("EFF-MGR", "Failed to reset all collections", ex);
            return 0;
        }
    }

    /// <summary>
    /// Gets all collection names from cached dynamic collections (preferred) or hardcoded definitions (fallback).
    /// </summary>
    /// <returns>All available collection names</returns>
    private IReadOnlyList<string> GetAllCollectionNames()
    {
        // Prefer cached dynamic collections for bulk operations
        if (_cachedCollections != null && _cachedCollections.Count > 0)
        {
            _logger.LogDebug("EFF-MGR", $"Using {_cachedCollections.Count} cached dynamic collections for bulk operation");
            return _cachedCollections.Select(c => c.Name).ToList();
        }
        
        // Fallback to hardcoded collections
        _logger.LogDebug("EFF-MGR", $"Using {EffectCollectionDefinitions.Collections.Count} hardcoded collections for bulk operation (no cache available)");
        return EffectCollectionDefinitions.Collections.Keys.ToList();
    }
    
    // Collections that should NEVER be protected from cross-collection disabling
    private static readonly HashSet<string> NeverProtectCollections = new(StringComparer.OrdinalIgnoreCase)
    {
        "FastBlade",
        "Cyclone",
        "FastBlade (Hit)",
        "ScentSword (Hit)"
    };
}
