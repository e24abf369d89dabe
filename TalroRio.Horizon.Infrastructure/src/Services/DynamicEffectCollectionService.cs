using TalroRio.Horizon.Domain.Enums;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Effects;
using TalroRio.Horizon.Domain.Interfaces.Ini;
using TalroRio.Horizon.Infrastructure.Helpers;
using System.Text;
using System.Text.RegularExpressions;

namespace TalroRio.Horizon.Infrastructure.Services;

/// <summary>
/// Service to dynamically build effect collections by parsing game data files.
/// Mirrors the client's ResetEffectCollectionName logic.
/// </summary>
public class DynamicEffectCollectionService : IDynamicEffectCollectionService
{
    private readonly ILoggingService _logger;

    // Seed used for DatCrypto when decrypting MagicType.dat
    private const int DatCryptoSeed = 9527;

    // Cache for built collections
    private List<EffectCollectionData>? _cachedCollections = null;
    private string? _cachedClientPath = null;

    private readonly IniParserService _iniParser;

    public DynamicEffectCollectionService(ILoggingService logger, IniParserService iniParser)
    {
        _logger = logger;
        _iniParser = iniParser ?? throw new ArgumentNullException(nameof(iniParser));
    }
    /// <summary>
    /// Builds the complete effect collection list following client logic
    /// </summary>
    public async Task<List<EffectCollectionData>> BuildEffectCollectionsAsync(string clientPath)
    {
        // Return cached collections if available and path hasn't changed
        if (_cachedCollections != null && _cachedClientPath == clientPath)
            return _cachedCollections;

        // Use a dictionary during building for easy merging
        var collectionsDict = new Dictionary<string, (List<string> Effects, EffectCategory Category)>(StringComparer.OrdinalIgnoreCase);

        try
        {
            // Step 1: Parse spell effects
            var spellEffects = await GetSpellEffectsAsync(clientPath);

            foreach (var (spellName, effects) in spellEffects)
            {
                var category = GetSpellCategory(spellName);
                collectionsDict[spellName] = (effects, category);
            }

            // Step 2: Parse item effects
            var itemEffects = await GetItemEffectsAsync(clientPath);

            foreach (var (itemName, effects) in itemEffects)
            {
                var category = GetCategoryForName(itemName);

                if (collectionsDict.ContainsKey(itemName))
                {
                    // Merge with existing collection (e.g., spell has effects in both systems)
                    var existingEffects = collectionsDict[itemName].Effects;
                    var combined = new HashSet<string>(existingEffects, StringComparer.OrdinalIgnoreCase);
                    combined.UnionWith(effects);
                    collectionsDict[itemName] = (combined.ToList(), category);
                }
                else
                {
                    collectionsDict[itemName] = (effects, category);
                }
            }

            // Step 3: Add hardcoded collections (SuperGem, LevelUp, etc.)
            AddHardcodedCollections(collectionsDict);

            // Step 4: Merge identical collections (client optimization)
            var mergedDict = MergeIdenticalCollections(collectionsDict);
            var beforeMiscDropCount = mergedDict.Count;

            // Step 5: Drop every MiscSpells collection — we only expose class-affiliated and effect-named collections
            mergedDict = mergedDict
                .Where(kvp => kvp.Value.Category != EffectCategory.MiscSpells)
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value, StringComparer.OrdinalIgnoreCase);
            var droppedMiscCount = beforeMiscDropCount - mergedDict.Count;
            if (droppedMiscCount > 0)
            {
                _logger.LogDebug("DYN-EFF", $"Dropped {droppedMiscCount} MiscSpells collection(s) after merge — only class-affiliated spells are exposed");
            }

            // Step 6: Detect subset relationships (master/slave/independent classification)
            var collectionsList = DetectSubsetRelationships(mergedDict);

            // Step 7: Add virtual "(Hit)" sub-collections for specific parents (client 1.7.12 tail)
            AddHitEffectSubCollections(collectionsList);

            // Step 8: Sort with hierarchy (masters alphabetically, slaves nested under parents)
            var sortedCollections = SortWithHierarchy(collectionsList);

            // Cache the result
            _cachedCollections = sortedCollections;
            _cachedClientPath = clientPath;

            _logger.LogInfo("DYN-EFF", $"Built {sortedCollections.Count} dynamic effect collections (after merging identical)");
            return sortedCollections;
        }
        catch (Exception ex)
        {
            _logger.LogError("DYN-EFF", "Failed to build dynamic effect collections", ex);
            // Return empty list on error
            return new List<EffectCollectionData>();
        }
    }

    /// <summary>
    /// Merges collections that contain identical effects, and consolidates their names.
    /// This matches client behavior to reduce the number of collections transmitted to the game client.
    /// Example: If effects [1,2,3,4,5] exist for "ScentSword (Hit)", "ScentSwordFlowers", and "ScentSword",
    /// merge them into a single collection named "ScentSword, ScentSword (Hit), ScentSwordFlowers"
    /// with a category other than Action3DEffectSections or MiscSpells where one is available.
    /// </summary>
    private Dictionary<string, (List<string> Effects, EffectCategory Category)> MergeIdenticalCollections(
        Dictionary<string, (List<string> Effects, EffectCategory Category)> collections)
    {
        // Build a signature for each collection: sorted effects joined with "|"
        var effectSignatures = new Dictionary<string, List<(string Name, EffectCategory Category)>>(StringComparer.Ordinal);

        foreach (var (name, (effects, category)) in collections)
        {
            // Create signature by joining sorted effects
            var sortedEffects = effects.OrderBy(e => e, StringComparer.OrdinalIgnoreCase).ToList();
            var signature = string.Join("|", sortedEffects);

            if (!effectSignatures.ContainsKey(signature))
                effectSignatures[signature] = new List<(string, EffectCategory)>();

            effectSignatures[signature].Add((name, category));
        }

        // Build merged collections
        var merged = new Dictionary<string, (List<string> Effects, EffectCategory Category)>(StringComparer.OrdinalIgnoreCase);
        int mergeCount = 0;

        foreach (var (signature, group) in effectSignatures)
        {
            var effects = signature.Split('|').ToList();

            if (group.Count == 1)
            {
                // Single collection - no merge needed
                merged[group[0].Name] = (effects, group[0].Category);
            }
            else
            {
                // Multiple collections with identical effects - merge them
                var names = group
                    .Select(c => c.Name)
                    .OrderBy(n => n)  // Match client ordering
                    .ToList();

                // Merged name: all collection names joined with ", "
                var mergedName = string.Join(", ", names);

                // Category: prefer anything but Action3DEffectSections, then anything but MiscSpells
                var bestCategory = group
                    .Select(c => c.Category)
                    .OrderBy(c => c == EffectCategory.Other ? 1 : 0)  // Prefer non-Other (Action3DEffect sections)
                    .ThenBy(c => c == EffectCategory.MiscSpells ? 1 : 0)  // Then prefer non-MiscSpells
                    .First();

                merged[mergedName] = (effects, bestCategory);
                mergeCount++;

                _logger.LogDebug("DYN-EFF", $"Merged {group.Count} collections with identical effects: [{mergedName}]");
            }
        }

        if (mergeCount > 0)
            _logger.LogInfo("DYN-EFF", $"Merged {mergeCount} groups of collections with identical effects");

        return merged;
    }

    /// <summary>
    /// Detects subset (slave) relationships between collections.
    /// Per client AddEffectCollection logic:
    /// - If collection A's effects are a subset of collection B's effects, and B has more effects than A,
    ///   then A is a slave of B
    /// - Master and slave collections indicate that when one is applied, the other won't trigger
    /// </summary>
    private List<EffectCollectionData> DetectSubsetRelationships(
        Dictionary<string, (List<string> Effects, EffectCategory Category)> collections)
    {
        var result = new List<EffectCollectionData>();
        var collectionsList = collections.ToList();

        int slaveCount = 0;
        foreach (var (collectionName, (effects, category)) in collectionsList)
        {
            var effectSet = new HashSet<string>(effects, StringComparer.OrdinalIgnoreCase);
            string? parentName = null;
            int smallestParentSize = int.MaxValue; // Track smallest valid parent

            // Independent collections are never assigned a parent
            if (IndependentCollections.Contains(collectionName))
            {
                result.Add(new EffectCollectionData(collectionName, effects, category, null, true));
                continue;
            }

            // Find if this collection is a subset of a larger one (look for SMALLEST valid parent)
            foreach (var (otherName, (otherEffects, _)) in collectionsList)
            {
                // Skip if comparing to itself
                if (collectionName.Equals(otherName, StringComparison.OrdinalIgnoreCase))
                    continue;

                // CRITICAL: Parent must have MORE effects than this collection
                if (otherEffects.Count <= effects.Count)
                    continue;

                // This collection is a subset of otherName?
                var otherSet = new HashSet<string>(otherEffects, StringComparer.OrdinalIgnoreCase);
                
                if (effectSet.IsProperSubsetOf(otherSet))
                {
                    // Found a parent - is it smaller than our current smallest?
                    if (otherEffects.Count < smallestParentSize)
                    {
                        smallestParentSize = otherEffects.Count;
                        parentName = otherName;
                    }
                }
            }

            if (parentName != null)
            {
                slaveCount++;
                _logger.LogDebug("DYN-EFF", $"Collection '{collectionName}' is a subset of '{parentName}' ({effects.Count} vs {smallestParentSize} effects)");
            }

            // Create collection with parent info if it's a subset
            result.Add(new EffectCollectionData(
                collectionName,
                effects,
                category,
                parentName,
                false
            ));
        }

        if (slaveCount > 0)
            _logger.LogInfo("DYN-EFF", $"Detected {slaveCount} subset (slave) collections");

        return result;
    }

    /// <summary>
    /// Sorts collections with parent-slave hierarchy.
    /// Within each category, masters come first (sorted alphabetically), each followed by its slaves
    /// (sorted alphabetically); collections without slaves follow (sorted alphabetically).
    /// </summary>
    private List<EffectCollectionData> SortWithHierarchy(List<EffectCollectionData> collections)
    {
        var result = new List<EffectCollectionData>();

        // Group by category first
        var byCategory = collections.GroupBy(c => c.Category).OrderBy(g => g.Key);

        foreach (var categoryGroup in byCategory)
        {
            var categoryCollections = categoryGroup.ToList();

            // Names referenced as a parent by at least one collection of this category
            var parentNames = new HashSet<string>(
                categoryCollections.Where(c => c.ParentCollectionName != null).Select(c => c.ParentCollectionName!),
                StringComparer.OrdinalIgnoreCase);

            // Masters: top-level collections that have slaves
            var masters = categoryCollections
                .Where(c => c.ParentCollectionName == null && parentNames.Contains(c.Name))
                .OrderBy(c => c.Name)
                .ToList();

            var slaves = categoryCollections
                .Where(c => c.ParentCollectionName != null)
                .ToList();

            // Standalone: top-level collections without slaves
            var standalone = categoryCollections
                .Where(c => c.ParentCollectionName == null && !parentNames.Contains(c.Name))
                .OrderBy(c => c.Name)
                .ToList();

            foreach (var master in masters)
            {
                result.Add(master);

                // Add children of THIS master
                var children = slaves
                    .Where(c => c.ParentCollectionName!.Equals(master.Name, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(c => c.Name);
                result.AddRange(children);
            }

            // Slaves whose parent is not a master of this category
            result.AddRange(slaves
                .Where(c => !masters.Any(m => m.Name.Equals(c.ParentCollectionName, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(c => c.Name));

            // Add standalone collections at the end
            result.AddRange(standalone);
        }

        return result;
    }

    private static EffectCategory GetCategoryForName(string name)
    {
        // Action3DEffect sections have exact mapping
        if (Action3DEffectSectionCategories.TryGetValue(name, out var section3dCategory))
            return section3dCategory;

        // Weapons and weapon-like items
        if (WeaponNames.Contains(name)) return EffectCategory.Weapons;

        // Weapon skills
        if (WeaponSkillNames.Contains(name)) return EffectCategory.WeaponSkills;

        // Class-affiliated spells
        if (TaoistSpellNames.Contains(name)) return EffectCategory.Taoist;
        if (ArcherSpellNames.Contains(name)) return EffectCategory.Archer;
        if (WarriorSpellNames.Contains(name)) return EffectCategory.Warrior;
        if (TrojanSpellNames.Contains(name)) return EffectCategory.Trojan;

        // Monster spawns / souls
        if (MonsterNames.Contains(name)) return EffectCategory.Monsters;

        // Character-class trait visuals (LevelUp ramp, Halo, SuperGemEffect)
        if (CharacterNames.Contains(name)) return EffectCategory.Character;

        // Standalone item effects ("Garment")
        if (ItemNames.Contains(name)) return EffectCategory.Items;

        // Anything else is an uncategorized Action3DEffect section
        return EffectCategory.Other;
    }

    private static EffectCategory GetSpellCategory(string name)
    {
        // WeaponSkills come from cq_magictype (skill:1 rows) and must be classified before falling through to MiscSpells
        if (WeaponSkillNames.Contains(name)) return EffectCategory.WeaponSkills;

        if (TaoistSpellNames.Contains(name)) return EffectCategory.Taoist;
        if (ArcherSpellNames.Contains(name)) return EffectCategory.Archer;
        if (WarriorSpellNames.Contains(name)) return EffectCategory.Warrior;
        if (TrojanSpellNames.Contains(name)) return EffectCategory.Trojan;

        if (XpSkillSpellNames.Contains(name)) return EffectCategory.XpSkills;

        // Anything else sourced from MagicEffect.ini / MagicType.dat
        // is treated as a misc spell — no need to enumerate every "don't care" spell explicitly
        return EffectCategory.MiscSpells;
    }

    public async Task<Dictionary<string, List<string>>> GetSpellEffectsAsync(string clientPath)
    {
        var magicEffectPath = Path.Combine(clientPath, "ini", "MagicEffect.ini");
        var magicTypeDatPath = Path.Combine(clientPath, "ini", "MagicType.dat");

        bool magicEffectIniExists = File.Exists(magicEffectPath);
        bool magicTypeDatExists = File.Exists(magicTypeDatPath);

        // Threshold below which we treat MagicEffect.ini's parse result as a
        // "stub" — i.e. a file that doesn't include real spell data. Anything
        // under the threshold triggers fallback to MagicType.dat if available;
        // anything at or above ships unchanged.
        const int minMagicEffectIniCollections = 5;

        if (magicEffectIniExists)
        {
            try
            {
                var effects = await GetSpellEffectsFromMagicEffectIniAsync(magicEffectPath);

                if (effects.Count >= minMagicEffectIniCollections || !magicTypeDatExists)
                {
                    return effects;
                }

                _logger.LogWarning("DYN-EFF",
                    $"MagicEffect.ini produced only {effects.Count} spell collection(s) " +
                    $"(below threshold {minMagicEffectIniCollections}); treating as a stub and falling back to MagicType.dat");
            }
            catch (Exception ex)
            {
                _logger.LogError("DYN-EFF", "Failed to parse spell effects from MagicEffect.ini, falling back to MagicType.dat", ex);
            }
        }

        return await GetSpellEffectsFromMagicTypeDatAsync(clientPath);
    }

    private async Task<Dictionary<string, List<string>>> GetSpellEffectsFromMagicEffectIniAsync(string magicEffectPath)
    {
        var spellEffects = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var iniPath = Path.GetDirectoryName(magicEffectPath) ?? string.Empty;
        var tmeCache = new Dictionary<string, IReadOnlyList<string>>(StringComparer.OrdinalIgnoreCase);
        int totalSections = 0;
        int sectionsWithName = 0;
        int skippedSkipList = 0;
        int skippedSortOfAct = 0;
        int skippedMessenger = 0;
        int sectionsWithEffects = 0;
        int totalRefsAdded = 0;
        int inheritedSections = 0;

        _logger.LogDebug("DYN-EFF", "GetSpellEffectsAsync: parsing INI sections from '" + magicEffectPath + "'");

        // Run blocking file I/O on background thread to prevent UI freezes
        // Use tolerant mode since MagicEffect.ini may have mixed format (some sections with/without spaces around =)
        var tolerantParser = new IniParserService(';', true, false, true, true, _logger);
        var iniDocument = await Task.Run(() => tolerantParser.ParseFile(magicEffectPath));

        // Track current collection name for unnamed sections (level overrides)
        string? currentCollectionName = null;
        bool currentWasFiltered = false;

        // Process each section
        foreach (var (sectionName, section) in iniDocument.Sections)
        {
            totalSections++;

            // Extract collection name from "Name=" field
            // Sections without "Name=" are level-override sections (e.g., Bolt level 2+).
            // They inherit the collection action from the preceding named section.
            var nameValue = section.GetValue("Name");
            string collectionName;

            if (string.IsNullOrWhiteSpace(nameValue))
            {
                // No Name - this is a level-override section, inherit from current collection
                if (currentCollectionName == null || currentWasFiltered)
                {
                    // No parent collection to inherit from, or parent was filtered - skip
                    continue;
                }
                collectionName = currentCollectionName;
                inheritedSections++;
            }
            else
            {
                sectionsWithName++;

                // Skip sections whose SortOfAct denotes mob-only or transform casts.
                // SortOfAct=0 is a base action and must not be skipped,
                // hence the explicit list of non-relevant values.
                var sortOfAct = section.GetValue("SortOfAct")?.Trim();
                if (sortOfAct != null && SkipSortOfActValues.Contains(sortOfAct))
                {
                    skippedSortOfAct++;
                    currentCollectionName = nameValue;
                    currentWasFiltered = true;
                    continue;
                }

                // Names with a "Messenger" or "Msgr" suffix refer to the messenger
                // variant, not the character-bearing spell.
                if (nameValue.EndsWith("Messenger", StringComparison.OrdinalIgnoreCase)
                    || nameValue.EndsWith("Msgr", StringComparison.OrdinalIgnoreCase))
                {
                    skippedMessenger++;
                    currentCollectionName = nameValue;
                    currentWasFiltered = true;
                    continue;
                }

                // Remove trailing digits and hyphens from collection name
                collectionName = Regex.Replace(nameValue, @"[\d-]+$", string.Empty);
                if (string.IsNullOrWhiteSpace(collectionName))
                {
                    collectionName = nameValue;
                }

                // Skip filtered collection names
                if (SkipSpellNames.Contains(collectionName))
                {
                    skippedSkipList++;
                    currentCollectionName = collectionName;
                    currentWasFiltered = true;
                    continue;
                }

                // Reset tracking for new collection
                currentCollectionName = collectionName;
                currentWasFiltered = false;
            }

            // Get per-collection exclusions: fields whose values should not be
            // streamed to the launcher's client.
            CollectionFieldExclusions.TryGetValue(collectionName, out var excludedFields);

            // Collect effect references from every field the client's Role3D init
            // dereferences. Fields outside this list are not part of the
            // visual resolution path.
            var effectSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var fieldName in MagicEffectRefFieldNames)
            {
                if (excludedFields != null && excludedFields.Contains(fieldName))
                    continue;

                var fieldValue = section.GetValue(fieldName);
                if (string.IsNullOrWhiteSpace(fieldValue))
                    continue;

                // A single field can carry a comma-separated list of refs
                // (most commonly Role3DEffectOfTarget*).
                var parts = fieldValue.Split(',', StringSplitOptions.RemoveEmptyEntries);
                foreach (var rawPart in parts)
                {
                    var part = rawPart.Trim();
                    if (part.Length == 0) continue;
                    if (IsValueExcludedForCollection(collectionName, part)) continue;

                    if (part.EndsWith(".tme", StringComparison.OrdinalIgnoreCase))
                    {
                        // TME files are containers holding multiple effect names — cache per
                        // filename so a TME referenced by many sections is parsed once.
                        if (!tmeCache.TryGetValue(part, out var tmeEffects))
                        {
                            tmeEffects = await ParseTmeFileAsync(iniPath, part);
                            tmeCache[part] = tmeEffects;
                        }

                        foreach (var tmeEffect in tmeEffects)
                        {
                            AddEffectIfValid(effectSet, tmeEffect);
                        }
                    }
                    else
                    {
                        AddEffectIfValid(effectSet, part);
                    }
                }
            }

            // Merge into collection if we found effects
            if (effectSet.Count > 0)
            {
                sectionsWithEffects++;
                totalRefsAdded += effectSet.Count;
                
                if (spellEffects.TryGetValue(collectionName, out var existing))
                {
                    var combined = new HashSet<string>(existing, StringComparer.OrdinalIgnoreCase);
                    combined.UnionWith(effectSet);
                    spellEffects[collectionName] = combined.ToList();
                }
                else
                {
                    spellEffects[collectionName] = effectSet.ToList();
                }

                // Note: currentCollectionName already set during collection name extraction
            }
        }

        _logger.LogDebug("DYN-EFF",
            $"GetSpellEffectsAsync: scanned {totalSections} sections → " +
            $"{sectionsWithName} with Name=, {inheritedSections} unnamed level-override sections inherited, " +
            $"skipped {skippedSortOfAct} (mob/transform SortOfAct), {skippedMessenger} (Messenger/Msgr), {skippedSkipList} (skip list); " +
            $"{sectionsWithEffects} produced effects, {totalRefsAdded} total refs added → " +
            $"{spellEffects.Count} unique spell collections");

        _logger.LogInfo("DYN-EFF", $"Parsed {spellEffects.Count} spell effect collections from MagicEffect.ini");

        // ScentSwordFlowers is a fixed collection; its effects are removed from ScentSword
        var flowerEffects = new List<string> { "flyflower", "flyflower-1", "flyflower-2" };
        spellEffects["ScentSwordFlowers"] = flowerEffects;
        if (spellEffects.TryGetValue("ScentSword", out var scentSwordEffects))
        {
            var flowersSet = new HashSet<string>(flowerEffects, StringComparer.OrdinalIgnoreCase);
            spellEffects["ScentSword"] = scentSwordEffects.Where(e => !flowersSet.Contains(e)).ToList();
        }

        return spellEffects;
    }

    private static bool IsValueExcludedForCollection(string collectionName, string value)
    {
        if (!CollectionValuePrefixExclusions.TryGetValue(collectionName, out var prefixes))
            return false;

        var stem = value;
        var lastDot = stem.LastIndexOf('.');
        if (lastDot > 0) stem = stem[..lastDot];

        foreach (var p in prefixes)
            if (stem.StartsWith(p, StringComparison.OrdinalIgnoreCase)) return true;

        return false;
    }
    private async Task<Dictionary<string, List<string>>> GetSpellEffectsFromMagicTypeDatAsync(string clientPath)
    {
        var spellEffects = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        try
        {
            var magicTypePath = Path.Combine(clientPath, "ini", "MagicType.dat");
            if (!File.Exists(magicTypePath))
            {
                _logger.LogWarning("DYN-EFF", "MagicType.dat not found: " + magicTypePath);
                return spellEffects;
            }

            _logger.LogDebug("DYN-EFF",
                $"GetSpellEffectsAsync: reading '{magicTypePath}' (seed=0x{DatCryptoSeed:X4})");

            // Decrypt binary format using DatCrypto helper
            var bytes = await Task.Run(() => DatCrypto.DecryptFile(magicTypePath, DatCryptoSeed));
            var content = Encoding.UTF8.GetString(bytes);

            _logger.LogDebug("DYN-EFF",
                $"GetSpellEffectsAsync: decrypted {bytes.Length} bytes → {content.Length} chars. " +
                $"First 80 chars: '{content[..Math.Min(80, content.Length)].Replace('\n', ' ').Replace('\r', ' ')}'");

            var lines = content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            _logger.LogDebug("DYN-EFF", $"GetSpellEffectsAsync: split into {lines.Length} non-empty lines");

            // Auto-detect delimiter from the first data line (skip empty / header lines)
            var firstDataLine = FindFirstDataLine(lines);
            var delimiter = firstDataLine != null ? DetectDelimiter(firstDataLine) : ' ';
            _logger.LogDebug("DYN-EFF",
                $"GetSpellEffectsAsync: detected field delimiter '{delimiter}' (0x{(int)delimiter:X2}) " +
                $"from line: '{(firstDataLine?.Length > 60 ? firstDataLine[..60] + "..." : firstDataLine ?? "<none>")}'");

            // Detect the column where spellname lives. The leading column is
            // "index" for most rows but "ActionSort" for some. Use the first
            // token containing a letter within the first few fields.
            var spellnameIdx = DetectSpellNameIndex(lines, delimiter);

            // Field positions relative to the spellname column.
            var actionsortIdx      = spellnameIdx - 1;
            var potentialIdx       = spellnameIdx + 9;
            var xpIdx              = spellnameIdx + 17;
            var sendereffectIdx    = spellnameIdx + 36;
            var targeteffectIdx    = spellnameIdx + 39;
            var groundeffectIdx    = spellnameIdx + 41;
            var traceeffectIdx     = spellnameIdx + 42;
            var minFieldCount      = traceeffectIdx + 1;

            _logger.LogDebug("DYN-EFF",
                $"GetSpellEffectsAsync: field layout — spellname={spellnameIdx}, actionsort={actionsortIdx}, " +
                $"potential={potentialIdx}, xp={xpIdx}, effects=[{sendereffectIdx},{targeteffectIdx},{groundeffectIdx},{traceeffectIdx}], " +
                $"minFields={minFieldCount}");

            var iniPath = Path.Combine(clientPath, "ini");

            // Per-line skip-reason counters so the file ends with a clear summary
            // instead of a noisy per-line trace that would dwarf normal logs.
            int totalLines = 0;
            int skippedAmount = 0;
            int skippedShortFields = 0;
            int skippedField19 = 0;
            int skippedFilter = 0;
            int skippedNoEffects = 0;
            int accepted = 0;

            foreach (var line in lines)
            {
                totalLines++;

                if (string.IsNullOrWhiteSpace(line) || line.StartsWith("Amount"))
                {
                    skippedAmount++;
                    continue;
                }

                var fields = line.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length < minFieldCount)
                {
                    skippedShortFields++;
                    continue;
                }

                // Rows flagged "1" in the xp column are skipped
                if (fields[xpIdx] == "1")
                {
                    skippedField19++;
                    continue;
                }

                var actionsort = fields[actionsortIdx];
                var spellname = fields[spellnameIdx];
                var potential = fields[potentialIdx];

                // Filter conditions per client ResetEffectCollectionName
                // - actionsort 23: skipped entirely
                // - Spell name ends with "Messenger" or "Msgr": skipped entirely
                // - potential "0100"/"0000"/"0": skipped, but the spell may still
                //   appear under another row with a different potential
                if (actionsort == "23" || potential == "0100" || potential == "0000" || potential == "0" ||
                    spellname.EndsWith("Messenger") || spellname.EndsWith("Msgr"))
                {
                    skippedFilter++;
                    continue;
                }

                var sendereffect = fields[sendereffectIdx];
                var targeteffect = fields[targeteffectIdx];
                var traceeffect = fields[traceeffectIdx];
                var groundeffect = fields[groundeffectIdx];

                // Collection name: remove all digits and hyphens
                var collectionName = Regex.Replace(spellname, @"[\d-]", string.Empty);

                // Check if this spell name should be skipped
                if (string.IsNullOrWhiteSpace(collectionName) || SkipSpellNames.Contains(collectionName))
                {
                    continue;
                }

                // Collect effects
                var effectSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // Ground effects referencing a .tme container contribute all of its effects
                if (!string.IsNullOrEmpty(groundeffect) && !groundeffect.Equals("NULL", StringComparison.OrdinalIgnoreCase) &&
                    groundeffect.EndsWith(".tme", StringComparison.OrdinalIgnoreCase))
                {
                    var tmeEffects = await ParseTmeFileAsync(iniPath, groundeffect);
                    effectSet.UnionWith(tmeEffects);
                }

                // Skip target effect for collections whose Role3DEffectOfTarget field is excluded
                if (!CollectionFieldExclusions.TryGetValue(collectionName, out var excl) ||
                    !excl.Contains("Role3DEffectOfTarget"))
                {
                    AddEffectIfValid(effectSet, targeteffect);
                }

                AddEffectIfValid(effectSet, sendereffect);
                AddEffectIfValid(effectSet, traceeffect);

                if (effectSet.Count == 0)
                {
                    skippedNoEffects++;
                    continue;
                }

                accepted++;

                // Merge or create collection
                if (spellEffects.TryGetValue(collectionName, out var existing))
                {
                    var combined = new HashSet<string>(existing, StringComparer.OrdinalIgnoreCase);
                    combined.UnionWith(effectSet);
                    spellEffects[collectionName] = combined.ToList();
                }
                else
                {
                    spellEffects[collectionName] = effectSet.ToList();
                }
            }

            _logger.LogDebug("DYN-EFF",
                $"GetSpellEffectsAsync: scanned {totalLines} lines → " +
                $"skipped {skippedAmount} (Amount/empty), {skippedShortFields} (<45 fields), " +
                $"{skippedField19} (field19=1), {skippedFilter} (actionsort/potential/Messenger), " +
                $"{skippedNoEffects} (no effects); {accepted} accepted → {spellEffects.Count} unique collections");

            // ScentSwordFlowers is a fixed collection; its effects are removed from ScentSword
            var flowerEffects = new List<string> { "flyflower", "flyflower-1", "flyflower-2" };
            spellEffects["ScentSwordFlowers"] = flowerEffects;
            if (spellEffects.TryGetValue("ScentSword", out var scentSwordEffects))
            {
                var flowersSet = new HashSet<string>(flowerEffects, StringComparer.OrdinalIgnoreCase);
                spellEffects["ScentSword"] = scentSwordEffects.Where(e => !flowersSet.Contains(e)).ToList();
            }

            _logger.LogInfo("DYN-EFF", $"Parsed {spellEffects.Count} spell effect collections from MagicType.dat");
        }
        catch (Exception ex)
        {
            _logger.LogError("DYN-EFF", "Failed to parse spell effects from MagicType.dat", ex);
        }

        return spellEffects;
    }

    /// <summary>
    /// Reads Action3DEffect.ini and resolves its weapon and section entries
    /// into readable item effect collections.
    /// </summary>
    public async Task<Dictionary<string, List<string>>> GetItemEffectsAsync(string clientPath)
    {
        var itemEffects = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        try
        {
            var action3DEffectPath = Path.Combine(clientPath, "ini", "Action3DEffect.ini");
            if (!File.Exists(action3DEffectPath))
            {
                _logger.LogWarning("DYN-EFF", "Action3DEffect.ini not found: " + action3DEffectPath);
                return itemEffects;
            }

            var format = await DetectAction3DEffectFormatAsync(action3DEffectPath);
            _logger.LogDebug("DYN-EFF", $"GetItemEffectsAsync: detected format '{format}' for '{action3DEffectPath}'");

            if (format == Action3DEffectFormat.IniSections)
            {
                await ParseAction3DEffectSectionsFormatAsync(action3DEffectPath, itemEffects);
            }
            else
            {
                await ParseAction3DEffectFlatFormatAsync(action3DEffectPath, itemEffects);
            }

            _logger.LogInfo("DYN-EFF", $"Parsed {itemEffects.Count} item effect collections from Action3DEffect.ini");
        }
        catch (Exception ex)
        {
            _logger.LogError("DYN-EFF", "Failed to parse item effects from Action3DEffect.ini", ex);
        }

        return itemEffects;
    }

    /// <summary>
    /// Whether Action3DEffect.ini uses flat key-value format or INI section format.
    /// Sectioned clients place per-weapon keys and effect refs in INI sections;
    /// the flat format uses weapon.N.M = effect lines.
    /// </summary>
    private enum Action3DEffectFormat { Flat, IniSections }

    private static async Task<Action3DEffectFormat> DetectAction3DEffectFormatAsync(string filePath)
    {
        using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize: 4096, useAsync: true);
        using var reader = new StreamReader(stream, Encoding.UTF8);

        int scanned = 0;
        string? line;
        while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null && scanned < 20)
        {
            var trimmed = line.Trim();
            if (trimmed.Length == 0 || trimmed.StartsWith("//") || trimmed.StartsWith(';'))
                continue;

            scanned++;
            return trimmed.StartsWith('[') ? Action3DEffectFormat.IniSections : Action3DEffectFormat.Flat;
        }

        return Action3DEffectFormat.IniSections; // Default for empty/comment-only files
    }

    /// <summary>
    /// Parses the sectioned format: the [weapon] section maps keys to weapons with comma-separated effect refs.
    /// Non-weapon sections (body, mount, wing, shield, etc.) are processed directly.
    /// </summary>
    private async Task ParseAction3DEffectSectionsFormatAsync(
        string action3DEffectPath,
        Dictionary<string, List<string>> itemEffects)
    {
        _logger.LogDebug("DYN-EFF", "ParseAction3DEffectSectionsFormat: parsing INI sections from '" + action3DEffectPath + "'");

        var iniDocument = await Task.Run(() => _iniParser.ParseFile(action3DEffectPath));

        int totalKeys = 0;
        int skippedNone = 0;
        int skippedSkipList = 0;
        int accepted = 0;

        foreach (var (sectionName, section) in iniDocument.Sections)
        {
            // Weapon section: special handling — keys → weapon groups, master/slave pairs
            if (sectionName.Equals("weapon", StringComparison.OrdinalIgnoreCase))
            {
                ParseWeaponSection(section, itemEffects, ref totalKeys, ref skippedNone, ref skippedSkipList, ref accepted);
                continue;
            }

            // Other sections (body, mount, wing, shield, helmet, etc.) — direct effect refs
            var collectionName = NormalizeSectionName(sectionName);
            var sectionSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var (fieldName, fieldValue) in section.Keys)
            {
                totalKeys++;

                if (string.IsNullOrWhiteSpace(fieldValue))
                {
                    skippedNone++;
                    continue;
                }

                // Comma-separated effect refs within each field
                foreach (var rawRef in fieldValue.Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    var part = rawRef.Trim();
                    if (part.Length == 0)
                        continue;

                    if (part.Equals("none", StringComparison.OrdinalIgnoreCase) ||
                        part.Equals("NULL", StringComparison.OrdinalIgnoreCase))
                    {
                        skippedNone++;
                        continue;
                    }

                    if (SkipEffects.Contains(part))
                    {
                        skippedSkipList++;
                        continue;
                    }

                    if (sectionSet.Add(part))
                        accepted++;
                }
            }

            if (sectionSet.Count > 0)
            {
                if (SkipItemCollectionNames.Contains(collectionName))
                {
                    _logger.LogDebug("DYN-EFF", $"ParseAction3DEffectSectionsFormat: skipped hidden collection '{collectionName}' " +
                        $"({sectionSet.Count} effect refs)");
                    continue;
                }

                itemEffects[collectionName] = sectionSet.ToList();
                _logger.LogDebug("DYN-EFF", $"ParseAction3DEffectSectionsFormat: section '[{sectionName}]' → collection '{collectionName}' " +
                    $"({sectionSet.Count} unique effect refs)");
            }
        }

        _logger.LogDebug("DYN-EFF",
            $"ParseAction3DEffectSectionsFormat: scanned {iniDocument.Sections.Count} sections, {totalKeys} keys → " +
            $"skipped {skippedNone} (none/empty), {skippedSkipList} (skip list); {accepted} accepted → {itemEffects.Count} item collections");
    }

    /// <summary>
    /// Parses flat format: weapon.N.M = effect
    /// Each line maps a group ID to an effect reference directly.
    /// </summary>
    private async Task ParseAction3DEffectFlatFormatAsync(
        string action3DEffectPath,
        Dictionary<string, List<string>> itemEffects)
    {
        _logger.LogDebug("DYN-EFF", "ParseAction3DEffectFlatFormat: reading '" + action3DEffectPath + "'");

        var lines = await File.ReadAllLinesAsync(action3DEffectPath, Encoding.UTF8);
        _logger.LogDebug("DYN-EFF", $"ParseAction3DEffectFlatFormat: read {lines.Length} lines");

        int totalLines = 0;
        int skippedCommentOrEmpty = 0;
        int skippedNoEquals = 0;
        int skippedShortIds = 0;
        int skippedNoTypeMatch = 0;
        int accepted = 0;

        foreach (string line in lines)
        {
            totalLines++;

            if (string.IsNullOrWhiteSpace(line) || line.StartsWith("//"))
            {
                skippedCommentOrEmpty++;
                continue;
            }

            var parts = line.Split('=');
            if (parts.Length < 2)
            {
                skippedNoEquals++;
                continue;
            }

            var effect = parts[1].Trim();

            var ids = parts[0].Split('.');
            if (ids.Length < 3)
            {
                skippedShortIds++;
                continue;
            }

            if (!uint.TryParse(ids[1] + ids[2], out uint itemId))
                continue;

            string? itemName = null;

            if (ids[1] == "999")
            {
                if (SpecialItemNames.TryGetValue(itemId, out var name))
                    itemName = name;
            }
            else if (ids[1] == "100")
            {
                // weapon.100.N keys back the Garment collection
                if (effect.Equals("bubble", StringComparison.OrdinalIgnoreCase))
                    continue; // bubble is filler, not a garment effect
                itemName = "Garment";
            }

            if (string.IsNullOrEmpty(itemName) || SkipEffects.Contains(effect))
            {
                skippedNoTypeMatch++;
                continue;
            }

            // Hidden item collections are not exposed
            if (SkipItemCollectionNames.Contains(itemName))
                continue;

            accepted++;

            if (itemEffects.TryGetValue(itemName, out var effects))
            {
                if (!effects.Contains(effect, StringComparer.OrdinalIgnoreCase))
                    effects.Add(effect);
            }
            else
            {
                itemEffects[itemName] = new List<string> { effect };
            }
        }

        _logger.LogDebug("DYN-EFF",
            $"ParseAction3DEffectFlatFormat: scanned {totalLines} lines → " +
            $"skipped {skippedCommentOrEmpty} (comments/empty), {skippedNoEquals} (no '='), " +
            $"{skippedShortIds} (<3 id parts), {skippedNoTypeMatch} (no item type match); " +
            $"{accepted} accepted → {itemEffects.Count} item collections");

        foreach (var (weaponName, effects) in itemEffects.Where(kvp => WeaponNames.Contains(kvp.Key)))
        {
            _logger.LogDebug("DYN-EFF", $"Weapon '{weaponName}': {effects.Count} effects = [{string.Join(", ", effects)}]");
        }
    }

    /// <summary>
    /// Parses the [weapon] section of a sectioned Action3DEffect.ini.
    /// Each key is resolved to a weapon name; unresolved keys go to "OtherWeapons".
    /// Values are comma-separated effect refs.
    /// Handles master/slave weapon pairs via explicit mapping.
    /// </summary>
    private void ParseWeaponSection(
        IIniSection section,
        Dictionary<string, List<string>> itemEffects,
        ref int totalKeys,
        ref int skippedNone,
        ref int skippedSkipList,
        ref int accepted)
    {
        var weapons = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        foreach (var (key, value) in section.Keys)
        {
            totalKeys++;

            // Skip none/empty values
            if (string.IsNullOrWhiteSpace(value))
            {
                skippedNone++;
                continue;
            }

            var weaponName = ResolveWeaponNameFromKey(key) ?? "OtherWeapons";
            if (!weapons.TryGetValue(weaponName, out var weaponSet))
            {
                weaponSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                weapons[weaponName] = weaponSet;
            }

            // Comma-separated effect ref list per weapon key
            foreach (var rawRef in value.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var part = rawRef.Trim();
                if (part.Length == 0)
                    continue;

                if (part.Equals("none", StringComparison.OrdinalIgnoreCase) ||
                    part.Equals("NULL", StringComparison.OrdinalIgnoreCase))
                {
                    skippedNone++;
                    continue;
                }

                if (SkipEffects.Contains(part))
                {
                    skippedSkipList++;
                    continue;
                }

                if (weaponSet.Add(part))
                    accepted++;
            }
        }

        // Master/slave weapon handling: the slave's set loses the effects it
        // shares with the master, so the shared effects belong to the master only.
        foreach (var (slaveName, masterName) in WeaponEffectMasters)
        {
            if (weapons.TryGetValue(slaveName, out var slaveSet) &&
                weapons.TryGetValue(masterName, out var masterSet))
            {
                var countBefore = slaveSet.Count;
                slaveSet.ExceptWith(masterSet);
                var dropped = countBefore - slaveSet.Count;
                if (dropped > 0)
                {
                    _logger.LogDebug("DYN-EFF", $"ParseWeaponSection: transferred {dropped} shared effect(s) from '{slaveName}' → '{masterName}' " +
                        $"(slave now {slaveSet.Count}, master stays {masterSet.Count})");
                }
            }
        }

        foreach (var (weaponName, weaponSet) in weapons)
        {
            if (weaponSet.Count == 0) continue;
            if (SkipItemCollectionNames.Contains(weaponName))
            {
                _logger.LogDebug("DYN-EFF", $"GetItemEffectsAsync: skipped hidden weapon collection '{weaponName}' " +
                    $"({weaponSet.Count} effect refs)");
                continue;
            }
            itemEffects[weaponName] = weaponSet.ToList();
            _logger.LogDebug("DYN-EFF", $"GetItemEffectsAsync: section '[weapon]' → collection '{weaponName}' " +
                $"({weaponSet.Count} unique effect refs)");
        }
    }

    /// <summary>
    /// Maps an Action3DEffect.ini [weapon] key (x.y.N) to a weapon name
    /// by looking up 999000 + N in SpecialItemNames.
    /// </summary>
    private static string? ResolveWeaponNameFromKey(string key)
    {
        if (string.IsNullOrEmpty(key))
            return null;

        var parts = key.Split('.');
        if (parts.Length < 3)
            return null;

        // Build composite ID: x.y.N → 999000 + N
        if (!uint.TryParse(parts[2], out uint weaponIndex))
            return null;

        uint compositeId = 999000 + weaponIndex;
        if (!SpecialItemNames.TryGetValue(compositeId, out var weaponName))
            return null;

        return weaponName;
    }

    /// <summary>
    /// Normalizes an INI section name by capitalizing first letter only.
    /// Example: "body" → "Body", "HELMET" → "Helmet", "MouseItem" → "Mouseitem"
    /// </summary>
    private static string NormalizeSectionName(string sectionName)
    {
        if (string.IsNullOrEmpty(sectionName))
            return sectionName;

        return char.ToUpperInvariant(sectionName[0]) + sectionName[1..].ToLowerInvariant();
    }

    /// <summary>
    /// Checks if all required data files exist
    /// </summary>
    public bool DataFilesExist(string clientPath)
    {
        // Either spell source suffices; both item files are required
        var magicEffectIni = Path.Combine(clientPath, "ini", "MagicEffect.ini");
        var magicTypeDat = Path.Combine(clientPath, "ini", "MagicType.dat");
        var action3DEffectIni = Path.Combine(clientPath, "ini", "Action3DEffect.ini");
        var effect3DIni = Path.Combine(clientPath, "ini", "3DEffect.ini");

        var hasSpellSource = File.Exists(magicEffectIni) || File.Exists(magicTypeDat);
        var hasItemFiles = File.Exists(action3DEffectIni) && File.Exists(effect3DIni);

        return hasSpellSource && hasItemFiles;
    }

    /// <summary>
    /// Parses a .tme file to extract effect names
    /// TME files contain (Count:4, [Name+Reserved+Data]... format)
    /// </summary>
    private async Task<List<string>> ParseTmeFileAsync(string iniPath, string tmeFileName)
    {
        var effects = new List<string>();

        try
        {
            var tmePath = Path.Combine(iniPath, "tme", tmeFileName);
            if (!File.Exists(tmePath))
            {
                return effects;
            }

            await Task.Run(() =>
            {
                using var reader = new BinaryReader(File.Open(tmePath, FileMode.Open, FileAccess.Read, FileShare.Read));

                var count = reader.ReadInt32();

                for (var i = 0; i < count && reader.BaseStream.Position < reader.BaseStream.Length; i++)
                {
                    // Read 128-byte name (null-terminated)
                    var nameBytes = reader.ReadBytes(128);
                    var nullIdx = Array.IndexOf(nameBytes, (byte)0);
                    var nameLength = nullIdx < 0 ? nameBytes.Length : nullIdx;

                    var effectName = RemoveSpecialCharacters(Encoding.UTF8.GetString(nameBytes, 0, nameLength));

                    // Skip 16 bytes (Reserved + Data)
                    reader.ReadUInt32(); // Reserved
                    reader.ReadUInt32(); // MovementSpeed
                    reader.ReadInt32();  // DonutFile index
                    reader.ReadInt32();  // GridFile index

                    if (!string.IsNullOrEmpty(effectName) && !SkipEffects.Contains(effectName))
                    {
                        effects.Add(effectName);
                    }
                }
            });
        }
        catch (Exception ex)
        {
            _logger.LogDebug("DYN-EFF", $"Failed to parse TME file {tmeFileName}: {ex.Message}");
        }

        return effects;
    }

    /// <summary>
    /// Removes special characters, keeping only ASCII 0x20-0x7E
    /// </summary>
    private static string RemoveSpecialCharacters(string str)
    {
        return Regex.Replace(str, @"[^\u0020-\u007E]", string.Empty).Trim();
    }

    /// <summary>
    /// Finds the first non-empty, non-"Amount" line so the auto-detector has a
    /// real MagicType row to inspect rather than the "Amount = N" header line.
    /// </summary>
    private static string? FindFirstDataLine(string[] lines)
    {
        foreach (var line in lines)
        {
            if (string.IsNullOrWhiteSpace(line)) continue;
            if (line.StartsWith("Amount", StringComparison.Ordinal)) continue;
            return line;
        }
        return null;
    }

    /// <summary>
    /// Locates the spellname column by scanning the first few data rows for a
    /// token that contains a letter. The "index" column is normally numeric
    /// and the ActionSort column can be numeric too, so the first column is skipped.
    /// </summary>
    private static int DetectSpellNameIndex(string[] lines, char delimiter)
    {
        int linesChecked = 0;
        foreach (var line in lines)
        {
            if (linesChecked++ >= 20) break;
            if (string.IsNullOrWhiteSpace(line)) continue;
            if (line.StartsWith("Amount")) continue;

            var fields = line.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length < 5) continue;

            for (int i = 1; i < Math.Min(fields.Length, 8); i++)
            {
                var token = fields[i];
                for (int ci = 0; ci < token.Length; ci++)
                {
                    if (char.IsLetter(token[ci]))
                    {
                        return i;
                    }
                }
            }
        }

        // Final fallback — the well-known live layout has index at 0 and
        // spellname at 2.
        return 2;
    }
    private static char DetectDelimiter(string firstLine)
    {
        if (string.IsNullOrEmpty(firstLine)) return ' ';

        // Skip a leading BOM, whitespace, an optional minus sign and the index
        // digits; the next character is the delimiter.
        int start = 0;
        if (firstLine[start] == '\uFEFF') start++;

        while (start < firstLine.Length && char.IsWhiteSpace(firstLine[start])) start++;
        if (start < firstLine.Length && firstLine[start] == '-') start++; // negative index
        while (start < firstLine.Length && char.IsDigit(firstLine[start])) start++; // index digits

        return start < firstLine.Length ? firstLine[start] : ' ';
    }

    /// <summary>
    /// Adds an effect to the set if it's valid (not empty, not NULL, not in skip list).
    /// </summary>
    private static void AddEffectIfValid(HashSet<string> effectSet, string effect)
    {
        if (string.IsNullOrEmpty(effect))
            return;

        // NULL, tj-s hit placeholders, hitlight, and filler (bubble) must not become collection entries
        if (effect.Equals("NULL", StringComparison.OrdinalIgnoreCase) || SkipEffects.Contains(effect))
            return;

        effectSet.Add(effect);
    }

    /// <summary>
    /// For FastBlade and ScentSword, adds a virtual sub-collection named "{ParentName} (Hit)"
    /// that carries hit-specific effects and takes the parent's category.
    /// </summary>
    private static void AddHitEffectSubCollections(List<EffectCollectionData> collections)
    {
        var hitCollections = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase)
        {
            ["FastBlade"] = new() { "zf2-e001" },
            ["ScentSword"] = new() { "ballblast1" }
        };

        foreach (var (parentName, hitEffects) in hitCollections)
        {
            var parent = collections.FirstOrDefault(c =>
                c.Name.Equals(parentName, StringComparison.OrdinalIgnoreCase));

            if (parent == null) continue;

            var hitName = parentName + " (Hit)";
            collections.Add(new EffectCollectionData(hitName, hitEffects, parent.Category, parentName, true));
        }
    }

    private void AddHardcodedCollections(Dictionary<string, (List<string> Effects, EffectCategory Category)> collections)
    {
        // SuperGemEffect — character-class trait glow, kept in Character
        collections["SuperGemEffect"] = (
            new List<string>
            {
                "dragonhate", "reddragon", "moon", "moon-1", "rainbow",
                "phoenix", "purpleray", "goldenkylin", "fastflash", "fastflash-1", "fastflash-2", "goldendragon"
            },
            EffectCategory.Character
        );

        // LevelUp — pure level-eval staircase
        collections["LevelUp"] = (
            new List<string>
            {
                "LevelUp", "LevelUp-1", "LevelUp-2", "LevelUp-3", "LevelUp-4", "LevelUp-5",
                "LevelUp-6", "LevelUp-7", "LevelUp-8", "LevelUp-9", "LevelUp-10", "LevelUp-11"
            },
            EffectCategory.Character
        );

        // MonsterSpawnEffect, MonsterSoul
        collections["MonsterSpawnEffect"] = (
            new List<string>
            {
                "MBGhost", "MBStandard", "BodyDisapear", "Disapear1", "Disapear2", "Disapear3",
                "Disapear4", "Disapear5", "Disapear6", "Disapear7", "Disapear9", "Disapear12",
                "Disapear13", "Disapear2-999"
            },
            EffectCategory.Monsters
        );

        // Halo (player halo effects - not in INI files)
        collections["Halo"] = (
            new List<string>
            {
                "gamebow", "gamefire", "gamewarrior", "gamewater", "gamegulp", "gamemain",
                "gameassistant", "gameweek", "gamemonth", "gamefighter", "PKchampion"
            },
            EffectCategory.Character
        );

        collections["MonsterSoul"] = (
            new List<string> { "expball", "fireball", "soul", "soul-1" },
            EffectCategory.Monsters
        );

        collections["Danger"] = (
            new List<string> { "danger1024", "danger800", "danger1024-1" },
            EffectCategory.UI  // HUD warning glow effects
        );

        // Append shadow + shadow2 into Cyclone.
        System.Collections.Generic.List<string> shadowEffects = new() { "shadow", "shadow2" };
        if (collections.TryGetValue("Cyclone", out var cyclone))
        {
            var merged = new HashSet<string>(cyclone.Effects, StringComparer.OrdinalIgnoreCase);
            merged.UnionWith(shadowEffects);
            collections["Cyclone"] = (merged.ToList(), cyclone.Category);
        }
        else
        {
            collections["Cyclone"] = (shadowEffects, EffectCategory.Trojan);
        }

        // Append SuperSoldier + SuperSoldier1 (Superman sitdown/standup raw effects) into Superman.
        System.Collections.Generic.List<string> supermanExtra = new() { "SuperSoldier", "SuperSoldier1" };
        if (collections.TryGetValue("Superman", out var superman))
        {
            var merged = new HashSet<string>(superman.Effects, StringComparer.OrdinalIgnoreCase);
            merged.UnionWith(supermanExtra);
            collections["Superman"] = (merged.ToList(), superman.Category);
        }
        else
        {
            collections["Superman"] = (supermanExtra, EffectCategory.Warrior);
        }

        _logger.LogDebug("DYN-EFF", "Added 8 hardcoded item effect collections");
    }


    /// <summary>
    /// Clears the cached collections (useful when client path changes or data is rebuilt)
    /// </summary>
    public void ClearCache()
    {
        _cachedCollections = null;
        _cachedClientPath = null;
        _logger.LogDebug("DYN-EFF", "Collection cache cleared");
    }

    // === Static data mappings ===

    /// <summary>
    /// Item ID mappings for Action3DEffect.ini weapon entries (999000 + N).
    /// </summary>
    private static readonly Dictionary<uint, string> SpecialItemNames = new()
    {
        // Weapons
        { 999530, "Poleaxe" },
        { 999430, "Hook" },
        { 999450, "Axe" },
        { 999601, "Katana" },
        { 999410, "Blade" },
        { 999480, "Club" },
        { 999440, "Whip" },
        { 999421, "Backsword" },
        { 999420, "Sword" },
        { 999540, "Longhammer" },
        { 999460, "Hammer" },
        { 999490, "Dagger" },
        { 999481, "Scepter" },
        { 999500, "Bow" },
        { 999510, "Glaive" },
        { 999560, "Spear" },
        { 999561, "Wand" },
        { 999580, "Halbert" },
        { 999900, "Shield" },
    };

    /// <summary>
    /// Item names that should be classified as Weapons
    /// </summary>
    private static readonly HashSet<string> WeaponNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "Poleaxe", "Hook", "Axe", "Katana", "Blade", "Club", "Whip",
        "Backsword", "Sword", "Longhammer", "Hammer", "Dagger", "Scepter",
        "Bow", "Glaive", "Spear", "Wand", "Halbert", "Shield"
    };

    // Weapon skills
    private static readonly HashSet<string> WeaponSkillNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "Boom",          // Used by many weapons
        "Boreas",        // Blade
        "Celestial",     // Backsword, Poleaxe
        "DragonTail",    // Poleaxe, Spear
        "Earthquake",    // Hammers
        "FastBlade",     // Many weapons
        "Halt",          // Glaive
        "Penetration",   // Dagger, Halbert, Spear, Wand
        "Phoenix",       // Axe, Hook, ScepterLong
        "Rage",          // Club
        "Roamer",        // Whip
        "ScentSword",    // Sword, Backsword
        "ScentSwordFlowers", // ScentSword variants
        "Seizer",        // Hook
        "Snow",          // Sword (looping), Whip/Hammers/ScepterLong ground snow
        "Speedgun",      // Bow
        "StrandedMonster", // Whip
        "TwofoldBlades", // Shield, buff variants
        "ViperFang",     // Blade, Halbert
        "WideStrike",    // Glaive
    };

    // Collections that are never assigned a parent collection
    private static readonly HashSet<string> IndependentCollections = new(StringComparer.OrdinalIgnoreCase)
    {
        "ScentSwordFlowers", "FastBlade (Hit)", "ScentSword (Hit)"
    };

    // Class-affiliated Taoist spells
    private static readonly HashSet<string> TaoistSpellNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "AdvancedCure", "Blaze", "Bomb", "Cure", "Dodge", "Fire", "FireArista",
        "FireBall", "FireCircle", "FireMeteor", "FireofHell", "FireRing",
        "HealingRain", "Inferno", "Invisibility", "Meditation", "Nectar",
        "Pervade", "Pray", "StarOfAccuracy", "Stigma", "Thunder", "Tornado",
        "Disguise", "WaterElf", "SpeedLightning", "Volcano"
    };

    // Class-affiliated Archer spells
    private static readonly HashSet<string> ArcherSpellNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "ArrowStorm", "Intensify", "RapidFire", "ArrowRain", "FreezingArrow", "IcyArrow", "Scatter"
    };

    // Class-affiliated Warrior spells
    private static readonly HashSet<string> WarriorSpellNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "Reflect", "Superman", "FlyingMoon", "Roar"
    };

    // Class-affiliated Trojan spells
    private static readonly HashSet<string> TrojanSpellNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "SpiritHealing", "CruelShade", "IronShirt", "Cyclone", "Hercules", "Accuracy"
    };

    // XP skill spells
    private static readonly HashSet<string> XpSkillSpellNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "XPFull", "NightDevil"
    };

    // Spell names excluded because they are server-side triggers without client-side 3D effects
    private static readonly HashSet<string> SkipSpellNames = new(StringComparer.OrdinalIgnoreCase)
    {
        // Server-side status/movement spells without client 3D effects
        "RandomTeleport", "ArcherBane", "BloodyBat", "Bolt", "Binding", "CounterKill",
        "Fortress", "GuardingSiren", "HellGuardian", "PoisonStar", "Rocket",
        "StandinBat", "Strike", "Stun", "Dispel", "AdvancedDispel",
        "TwofoldBlades", "Reflect",
        // Have MagicEffect.ini rows but must not ship to the launcher
        "FreezingArrow", "IcyArrow", "SpiritFocus"
    };

    // Item collections hidden from the launcher: the Katana weapon half, Mount,
    // and the catch-all for weapon keys that resolve to no known weapon.
    private static readonly HashSet<string> SkipItemCollectionNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "Katana",
        "Mount",
        "OtherWeapons"
    };

    // Monster collections
    private static readonly HashSet<string> MonsterNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "MonsterSpawnEffect", "MonsterSoul"
    };

    // Character collections (players, halos)
    private static readonly HashSet<string> CharacterNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "LevelUp", "Halo", "SuperGemEffect"
    };

    // Standalone item visuals outside the weapon list (Garment, from weapon.100.* entries)
    private static readonly HashSet<string> ItemNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "Garment"
    };

    // Effect names to skip during parsing
    // Note: Case-insensitive to match StringComparer.OrdinalIgnoreCase
    private static readonly HashSet<string> SkipEffects = new(StringComparer.OrdinalIgnoreCase)
    {
        // Filter only true placeholder/filler values (exact matches, not substrings):
        //   - NULL          : literal empty ref, never a real effect
        //   - tj-s          : hit placeholder
        //   - hitlight      : shared halo actor
        //   - bubble        : filler used in target slots
        "tj-s", "hitlight", "NULL", "bubble"
    };

    // Action3DEffect.ini section name → category mapping
    private static readonly Dictionary<string, EffectCategory> Action3DEffectSectionCategories = new(StringComparer.OrdinalIgnoreCase)
    {
        { "Weapon", EffectCategory.Weapons },
        { "Body",   EffectCategory.Character },
        { "Mount",  EffectCategory.Items },
        { "Wing",   EffectCategory.Character },
    };

    // SortOfAct field values (2-digit or 4-digit zero-padded form) whose sections are skipped.
    // 19 = transformation spawn
    // 23 = monster/mob pre-spawn
    // NOTE: field value 0 is the base action and is still processed, so we must NOT filter it.
    private static readonly HashSet<string> SkipSortOfActValues = new(StringComparer.Ordinal)
    {
        "19", "0019", "23"
    };

    // Reference fields in MagicEffect.ini that the client dereferences and builds
    // collection entries from.
    private static readonly HashSet<string> MagicEffectRefFieldNames = new(StringComparer.OrdinalIgnoreCase)
    {
        // Casting intone (charge-up pose before release) — runs once per cast
        "IntoneEffect", "IntoneEffect2",

        // Role3D attacker/performer effects (the overwhelming majority of spell visuals)
        "Role3DEffectOfAttaker",
        "Role3DEffectOfAttaker1", "Role3DEffectOfAttaker2",
        "Role3DEffectOfAttaker3", "Role3DEffectOfAttaker4",
        "Role3DEffectOfAttakerInitDir",
        "Role3DEffectOfAttakerSpecial", "Role3DEffectOfAttakerSpecial1",
        "Role3DEffectOfAttakerSpecial2", "Role3DEffectOfAttakerSpecial3",
        "Role3DeffectOfAttaker", "Role3DeffectOfAttakerInitDir",

        // Role3D target effects
        "Role3DEffectOfTarget", "Role3DEffectOfTarget1",
        "Role3DEffectOfTarget2", "Role3DEffectOfTarget3",
        "Role3DEffectOfTargetMiss",
        "Role3DEffectOfTargetExtraCmdBegin", "Role3DEffectOfTargetExtraCmdEndDel",
        "Role3DEffectOfAffectTarget",

        // Trace and terrain effects
        "TraceEffect", "TraceEffectInitDir",
        "TerrainEffect", "TerrainEffect1", "TerrainEffect2", "TerrainEffect3",
        "TerrainEffectInitDir",

        // Warning / turn / non-rotate Role3D fields
        "WarningEffectOfTarget",
        "HideStatus3DEffectOfTarget", "HideStatus3DEffectOfTargetRecoverExtraCmdEnd",
        "NonRotateEffectOfAttacker",
        "TurnRole3DEffectOfAttacker",

        // Main dialog / screen full effects
        "MainDlgEffect", "ScreenEffect"
    };

    /// <summary>
    /// Per-collection field exclusions: the listed fields are ignored for the collection.
    /// FastBlade's target effect is shipped through the virtual "FastBlade (Hit)" collection instead;
    /// the other weapon skills' target effect is an element attribute, not a skill visual.
    /// </summary>
    private static readonly Dictionary<string, HashSet<string>> CollectionFieldExclusions = new(StringComparer.OrdinalIgnoreCase)
    {
        ["FastBlade"] = new(StringComparer.OrdinalIgnoreCase) { "Role3DEffectOfTarget" },
        ["ScentSword"] = new(StringComparer.OrdinalIgnoreCase) { "Role3DEffectOfTarget" },
        ["DragonTail"] = new(StringComparer.OrdinalIgnoreCase) { "Role3DEffectOfTarget" },
        ["ViperFang"] = new(StringComparer.OrdinalIgnoreCase) { "Role3DEffectOfTarget" },
        ["Rage"] = new(StringComparer.OrdinalIgnoreCase) { "Role3DEffectOfTarget" },
        ["Speedgun"] = new(StringComparer.OrdinalIgnoreCase) { "Role3DEffectOfTarget" }
    };

    /// <summary>
    /// Per-collection prefix exclusions, applied to the effect ref's stem (text before
    /// the last dot). For DragonTail and ViperFang, windblade refs are an element
    /// attribute rather than the skill's own visual.
    /// </summary>
    private static readonly Dictionary<string, string[]> CollectionValuePrefixExclusions = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ViperFang"] = new[] { "windblade" },
        ["DragonTail"] = new[] { "windblade" }
    };

    // Slave weapon → master weapon. Effects the slave shares with its master are
    // removed from the slave so they are not listed twice in the weapons pool.
    private static readonly Dictionary<string, string> WeaponEffectMasters = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Sword"] = "Backsword"
    };
}
