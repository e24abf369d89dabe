using System.Text.RegularExpressions;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using TalroRio.Horizon.Domain.ClientModels;

namespace TalroRio.Horizon.Application.Services.SettingsServices.EffectServices;

public class EffectCategorizationService
{
    private readonly IDatFileService _datFileService;
    private readonly ILoggingService _logger;
    
    public EffectCategorizationService(IDatFileService datFileService, ILoggingService logger)
    {
        _datFileService = datFileService;
        _logger = logger;
    }
    
    private static readonly Dictionary<string, List<string>> CategoryPatterns = new()
    {
        ["Weapon Effects"] = new List<string>
        {
            "Poleaxe", "Hook", "Axe", "Katana", "Blade", "Club", "Whip", "Backsword", "Sword", 
            "Longhammer", "Hammer", "Dagger", "Scepter", "Bow", "Glaive", "Spear", "Wand", "Halbert", "Shield"
        },
        ["Level Up"] = new List<string>
        {
            "LevelUp" // LevelUp, LevelUp-1, LevelUp-2, etc.
        },
        ["Super Gem Effects"] = new List<string>
        {
            "dragonhate", "reddragon", "moon", "rainbow", "phoenix", "purpleray", "goldenkylin", "fastflash", "goldendragon"
        },
        ["Halos & Auras"] = new List<string>
        {
            "gamebow", "gamefire", "gamewarrior", "gamewater", "gamegulp", "gamemain", "gameassistant", 
            "gameweek", "gamemonth", "gamefighter", "PKchampion", "halo"
        },
        ["Monster Effects"] = new List<string>
        {
            "MBGhost", "MBStandard", "BodyDisapear", "Disapear", "expball", "fireball", "soul"
        },
        ["XP Skills"] = new List<string>
        {
            "Tornado", "eddy", "SuperXp", "superxp"
        },
        ["Garment Effects"] = new List<string>
        {
            "Garment", "bubble"
        },
        ["ScentSword"] = new List<string>
        {
            "flyflower", "sword-l"
        }
    };
    
    /// <summary>
    /// Categorizes an effect based on its file name patterns
    /// </summary>
    /// <param name="effectName">The effect name to categorize</param>
    /// <returns>The category name</returns>
    public string CategorizeEffect(string effectName)
    {
        if (string.IsNullOrWhiteSpace(effectName))
            return "Uncategorized";
            
        var name = effectName.Trim();
        
        // First, try to match against predefined patterns (including numbered variants)
        foreach (var (category, patterns) in CategoryPatterns)
        {
            // Patterns are tried in dictionary order and the first hit wins, so order matters.
            // "Backsword" must come before "Sword", and "Longhammer" before "Hammer", or the
            // shorter pattern's prefix match would claim them. Since "Weapon Effects" is checked
            // first, "Bow" and "Shield" also take names like "bowfire" or "ShieldOfX" ahead of
            // every later category.
            foreach (var pattern in patterns)
            {
                // Direct match
                if (name.Equals(pattern, StringComparison.OrdinalIgnoreCase))
                    return category;
                    
                // Base name match - strip numbered suffixes for comparison
                var baseEffectName = System.Text.RegularExpressions.Regex.Replace(name, @"[-_]\d+$", string.Empty);
                // The suffix regex removes one trailing "-digits" or "_digits" group, so
                // "LevelUp-10" becomes "LevelUp" and "fastflash_2" becomes "fastflash".
                // "SuperXp-1-3" loses only "-3", leaving "SuperXp-1", which still matches by
                // prefix. The regex runs again for every pattern even though the name doesn't
                // change between them.
                if (baseEffectName.Equals(pattern, StringComparison.OrdinalIgnoreCase))
                    return category;
                    
                // Starts with match (for things like "SuperXp-1", "ldralab(Female)", etc.)
                if (name.StartsWith(pattern, StringComparison.OrdinalIgnoreCase))
                    return category;
                
                // Base name starts with pattern
                if (baseEffectName.StartsWith(pattern, StringComparison.OrdinalIgnoreCase))
                    return category;
            }
        }
        
        // Magic patterns - effects starting with M_
        if (System.Text.RegularExpressions.Regex.IsMatch(name, @"^M_", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            return "Magic Effects";
            
        // Combat patterns
        if (System.Text.RegularExpressions.Regex.IsMatch(name, @"hit|attack|strike", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            return "Combat Effects";
            
        // Healing patterns  
        if (System.Text.RegularExpressions.Regex.IsMatch(name, @"heal|recover|cure", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            return "Healing Effects";
            
        // Elemental patterns
        if (System.Text.RegularExpressions.Regex.IsMatch(name, @"fire|flame|burn", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            return "Fire Effects";
            
        // "ice" also matches inside words such as "device" or "slice". Each of these regex checks
        // matches substrings with no word boundaries, and the first one to hit wins.
        if (System.Text.RegularExpressions.Regex.IsMatch(name, @"ice|frost|freeze", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            return "Ice Effects";
            
        if (System.Text.RegularExpressions.Regex.IsMatch(name, @"light|holy|divine", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            return "Light Effects";
            
        if (System.Text.RegularExpressions.Regex.IsMatch(name, @"dark|shadow|curse", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            return "Dark Effects";
            
        if (System.Text.RegularExpressions.Regex.IsMatch(name, @"poison|toxic|venom", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            return "Poison Effects";
            
        if (System.Text.RegularExpressions.Regex.IsMatch(name, @"thunder|lightning|electric", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            return "Thunder Effects";
            
        if (System.Text.RegularExpressions.Regex.IsMatch(name, @"water|aqua|wave", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            return "Water Effects";
            
        if (System.Text.RegularExpressions.Regex.IsMatch(name, @"wind|tornado|cyclone", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            return "Wind Effects";
            
        if (System.Text.RegularExpressions.Regex.IsMatch(name, @"earth|stone|rock", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            return "Earth Effects";
            
        // Buff/Debuff patterns
        if (System.Text.RegularExpressions.Regex.IsMatch(name, @"buff|bless|enhance", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            return "Buff Effects";
            
        // "debuff" contains "buff", and the Buff check above runs first, so names containing
        // "debuff" are classed as Buff Effects here and never reach this category.
        if (System.Text.RegularExpressions.Regex.IsMatch(name, @"debuff|weaken|reduce", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            return "Debuff Effects";
            
        // Shield/Protection patterns
        if (System.Text.RegularExpressions.Regex.IsMatch(name, @"shield|protect|defend", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            return "Defense Effects";
            
        // Summon patterns
        if (System.Text.RegularExpressions.Regex.IsMatch(name, @"summon|call|invoke", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            return "Summon Effects";
            
        return "Uncategorized";
    }
    
    /// <summary>
    /// Groups a list of effects by their categories
    /// </summary>
    /// <param name="effects">List of effect names</param>
    /// <returns>Dictionary with category names as keys and lists of effects as values</returns>
    public Dictionary<string, List<string>> GroupEffectsByCategory(IEnumerable<string> effects)
    {
        var grouped = new Dictionary<string, List<string>>();
        
        foreach (var effect in effects)
        {
            var category = CategorizeEffect(effect);
            
            // The dictionary holds only categories that occur in the input, so a category with no
            // matching effects is absent rather than mapped to an empty list.
            if (!grouped.ContainsKey(category))
                grouped[category] = new List<string>();
                
            grouped[category].Add(effect);
        }
        
        // Sort effects within each category
        foreach (var category in grouped.Keys.ToList())
        {
            // OrderBy uses the default culture-aware string comparer, not ordinal, so "LevelUp-10"
            // sorts before "LevelUp-2".
            grouped[category] = grouped[category].OrderBy(e => e).ToList();
        }
        
        return grouped;
    }
    
    /// <summary>
    /// Gets all available categories
    /// </summary>
    /// <returns>Collection of category names</returns>
    public IEnumerable<string> GetAllCategories()
    {
        // The list of names here must be kept in step with the return values of CategorizeEffect.
        // Categories produced only by the DAT-based pass ("Equipment Effects", "Special Effects",
        // "Item Effects") are not listed.
        var categories = new HashSet<string>();
        
        // Add pattern-based categories
        foreach (var category in CategoryPatterns.Keys)
            categories.Add(category);
            
        // Add standard categories
        categories.Add("Magic Effects");
        categories.Add("Combat Effects");
        categories.Add("Healing Effects");
        categories.Add("Fire Effects");
        categories.Add("Ice Effects");
        categories.Add("Light Effects");
        categories.Add("Dark Effects");
        categories.Add("Poison Effects");
        categories.Add("Thunder Effects");
        categories.Add("Water Effects");
        categories.Add("Wind Effects");
        categories.Add("Earth Effects");
        categories.Add("Buff Effects");
        categories.Add("Debuff Effects");
        categories.Add("Defense Effects");
        categories.Add("Summon Effects");
        categories.Add("Uncategorized");
        
        return categories.OrderBy(c => c);
    }
    
    /// <summary>
    /// Filters effects by category
    /// </summary>
    /// <param name="effects">Effects to filter</param>
    /// <param name="category">Category to filter by (null for all)</param>
    /// <returns>Filtered effects</returns>
    public IEnumerable<string> FilterEffectsByCategory(IEnumerable<string> effects, string? category)
    {
        // A null or blank category returns the input sequence itself, unfiltered.
        if (string.IsNullOrWhiteSpace(category))
            return effects;
            
        // Filtering is deferred: it re-runs categorization on each enumeration and never consults
        // DAT data, so DAT-derived categories can disagree with it.
        return effects.Where(effect => 
            CategorizeEffect(effect).Equals(category, StringComparison.OrdinalIgnoreCase));
    }
    
    /// <summary>
    /// Searches effects by name
    /// </summary>
    /// <param name="effects">Effects to search</param>
    /// <param name="searchTerm">Search term</param>
    /// <returns>Matching effects</returns>
    public IEnumerable<string> SearchEffects(IEnumerable<string> effects, string? searchTerm)
    {
        if (string.IsNullOrWhiteSpace(searchTerm))
            return effects;
            
        // A blank search term returns everything. Otherwise the term is matched as a raw
        // substring, including any whitespace it contains.
        return effects.Where(effect => 
            effect.Contains(searchTerm, StringComparison.OrdinalIgnoreCase));
    }
    
    /// <summary>
    /// Enhanced categorization that uses DAT file data to properly classify effects
    /// </summary>
    /// <param name="effects">Effect names to categorize</param>
    /// <param name="clientPath">Path to the game client directory</param>
    /// <returns>Dictionary with category names as keys and lists of effects as values</returns>
    public async Task<Dictionary<string, List<string>>> GroupEffectsByCategoryWithDatDataAsync(IEnumerable<string> effects, string clientPath)
    {
        try
        {
            // Check if DAT files are available
            if (!_datFileService.DatFilesExist(clientPath))
            {
                _logger.LogWarning("EFFECTS", "DAT files not found, falling back to pattern-based categorization");
                return GroupEffectsByCategory(effects);
            }

            // Read item types for weapon/armor categorization
            var itemTypes = await _datFileService.ReadItemTypesAsync(clientPath);
            var magicTypes = await _datFileService.ReadMagicTypesAsync(clientPath);
            
            // Count() may enumerate the sequences an extra time for logging. They are enumerated
            // again for each effect below.
            _logger.LogInfo("EFFECTS", $"Loaded {itemTypes.Count()} item types and {magicTypes.Count()} magic types from DAT files");

            var grouped = new Dictionary<string, List<string>>();
            
            foreach (var effect in effects)
            {
                // The pattern-only fallback is not given clientPath, and none of this work is
                // asynchronous, so awaiting here adds no concurrency.
                var category = await CategorizeEffectWithDatDataAsync(effect, clientPath, itemTypes, magicTypes);
                
                // Only an "Uncategorized" result from the DAT-based pass falls through to the name
                // patterns. Any DAT hit, even the generic "Item Effects" or "Magic Effects",
                // overrides them.
                if (category == "Uncategorized")
                {
                    // Fallback to pattern-based categorization
                    category = CategorizeEffect(effect);
                }
                
                if (!grouped.ContainsKey(category))
                    grouped[category] = new List<string>();
                    
                grouped[category].Add(effect);
            }
            
            // Sort effects within each category
            foreach (var category in grouped.Keys.ToList())
            {
                grouped[category] = grouped[category].OrderBy(e => e).ToList();
            }
            
            return grouped;
        }
        catch (Exception ex)
        {
            // Any failure, including a failed DAT read, discards partial results and regroups the
            // whole input by patterns. This means effects is enumerated a second time, so it
            // should be a re-enumerable collection.
            _logger.LogError("EFFECTS", $"Error grouping effects with DAT data: {ex.Message}", ex);
            // Fallback to pattern-based categorization
            return GroupEffectsByCategory(effects);
        }
    }

    /// <summary>
    /// Categorizes an effect using DAT file data for more accurate classification
    /// </summary>
    /// <param name="effectName">The effect name to categorize</param>
    /// <param name="clientPath">Path to the game client directory</param>
    /// <param name="itemTypes">Available item types from DAT files</param>
    /// <param name="magicTypes">Available magic types from DAT files</param>
    /// <returns>The category name</returns>
    private Task<string> CategorizeEffectWithDatDataAsync(
        string effectName, 
        string clientPath, 
        IEnumerable<ItemTypeInfo> itemTypes, 
        IEnumerable<MagicTypeInfo> magicTypes)
    {
        if (string.IsNullOrWhiteSpace(effectName))
            return Task.FromResult("Uncategorized");
            
        var name = effectName.Trim();
        
        // Check against magic types for spell effects
        foreach (var magic in magicTypes)
        {
            // Matching uses Contains on DAT names, so a short magic or item name can claim any
            // effect that holds it as a substring. The first magic hit wins, and magic names are
            // checked before item names.
            if (!string.IsNullOrEmpty(magic.Name) && name.Contains(magic.Name, StringComparison.OrdinalIgnoreCase))
            {
                return Task.FromResult(CategorizeMagicType(magic));
            }
        }
        
        // Check against item types for equipment effects
        foreach (var item in itemTypes)
        {
            if (!string.IsNullOrEmpty(item.Name) && name.Contains(item.Name, StringComparison.OrdinalIgnoreCase))
            {
                return Task.FromResult(CategorizeItemType(item));
            }
        }
        
        // Try to match by ID if the effect name contains numbers
        var match = System.Text.RegularExpressions.Regex.Match(name, @"[_](\d+)");
        // Only an underscore followed by digits is read as an id, so "moon-1" yields none while
        // "effect_1024" yields 1024. If the digits overflow uint, TryParse fails and the id lookup
        // is skipped. Magic ids are tried first, so an id that exists in both tables resolves as
        // magic.
        if (match.Success && uint.TryParse(match.Groups[1].Value, out var id))
        {
            // Check if it's a magic ID
            var magic = magicTypes.FirstOrDefault(m => m.Id == id);
            if (magic != null)
            {
                return Task.FromResult(CategorizeMagicType(magic));
            }
            
            // Check if it's an item ID
            var item = itemTypes.FirstOrDefault(i => i.Id == id);
            if (item != null)
            {
                return Task.FromResult(CategorizeItemType(item));
            }
        }
        
        return Task.FromResult("Uncategorized");
    }

    /// <summary>
    /// Categorizes a magic type based on its properties
    /// </summary>
    /// <param name="magic">Magic type information</param>
    /// <returns>The category name</returns>
    private string CategorizeMagicType(MagicTypeInfo magic)
    {
        // Name is lower-cased with the current culture here, whereas the public matching elsewhere
        // uses ordinal ignore-case comparison.
        var name = magic.Name.ToLower();
        
        // XP-related effects
        if (name.Contains("xp") || name.Contains("tornado") || name.Contains("eddy"))
            return "XP Skills";
            
        // Healing effects
        if (name.Contains("heal") || name.Contains("cure") || name.Contains("recover"))
            return "Healing Effects";
            
        // Buff effects
        if (name.Contains("buff") || name.Contains("bless") || name.Contains("shield"))
            return "Buff Effects";
            
        // Debuff effects
        if (name.Contains("debuff") || name.Contains("curse") || name.Contains("weaken"))
            return "Debuff Effects";
            
        // Elemental effects
        if (name.Contains("fire") || name.Contains("flame"))
            return "Fire Effects";
        // The same substring rule holds here. "tornado" already returned XP Skills above, so the
        // "tornado" half of the Wind check never fires.
        if (name.Contains("ice") || name.Contains("frost"))
            return "Ice Effects";
        if (name.Contains("thunder") || name.Contains("lightning"))
            return "Thunder Effects";
        if (name.Contains("water") || name.Contains("aqua"))
            return "Water Effects";
        if (name.Contains("wind") || name.Contains("tornado"))
            return "Wind Effects";
        if (name.Contains("earth") || name.Contains("stone"))
            return "Earth Effects";
            
        // Combat effects
        if (magic.Power > 0 || name.Contains("attack") || name.Contains("strike"))
            return "Combat Effects";
            
        return "Magic Effects";
    }

    /// <summary>
    /// Categorizes an item type based on its properties
    /// </summary>
    /// <param name="item">Item type information</param>
    /// <returns>The category name</returns>
    private string CategorizeItemType(ItemTypeInfo item)
    {
        var name = item.Name.ToLower();
        
        // Weapon types
        if (item.Type >= 420 && item.Type <= 460) // Melee weapons
        {
            // Sub-categorize by name
            if (name.Contains("sword") || name.Contains("blade") || name.Contains("katana"))
                return "Weapon Effects";
            if (name.Contains("bow") || name.Contains("arrow"))
                return "Weapon Effects";
            if (name.Contains("hammer") || name.Contains("axe") || name.Contains("club"))
                return "Weapon Effects";
            if (name.Contains("spear") || name.Contains("poleaxe") || name.Contains("glaive"))
                return "Weapon Effects";
            if (name.Contains("wand") || name.Contains("scepter"))
                return "Weapon Effects";
                
            return "Weapon Effects";
        }
        
        // Armor types
        if (item.Type >= 181 && item.Type <= 189) // Armor types
            return "Garment Effects";
            
        // Super gems and special items
        if (item.Type >= 700 && item.Type <= 730) // Special item types
            return "Super Gem Effects";
            
        // Effect-based items
        if (item.Magic1 > 0 || item.Magic2 > 0 || item.Magic3 > 0)
        {
            // Check if it's a weapon type based on ID range
            if (item.Type < 200) // Non-weapon, non-armor with magic
                return "Equipment Effects";
            else
                return "Special Effects";
        }
            
        return "Item Effects";
    }
}

internal static class EffectCollectionDefinitions
{
    public static readonly Dictionary<string, List<string>> Collections = new()
    {
        ["ScentSwordFlowers"] = new List<string> { "flyflower", "flyflower-1", "flyflower-2" },
        ["XpSkills"] = new List<string> { "Tornado", "eddy", "SuperXp", "superxp2", "superxp2-1", "superxp2-2", "superxp2-3", "superxp2-4", "SuperXp-1", "SuperXp-2", "SuperXp-3", "SuperXp-4", "SuperXp-5", "SuperXp-6", "SuperXp-1-1", "SuperXp-1-2", "SuperXp-1-3", "SuperXp-1-4", "SuperXp-1-5", "SuperXp-1-6", "superxp2-1-1", "superxp2-1-2", "superxp2-1-3" },
        ["SuperGemEffect"] = new List<string> { "dragonhate", "reddragon", "moon", "moon-1", "rainbow", "phoenix", "purpleray", "goldenkylin", "fastflash", "fastflash-1", "fastflash-2", "goldendragon" },
        ["LevelUp"] = new List<string> { "LevelUp", "LevelUp-1", "LevelUp-2", "LevelUp-3", "LevelUp-4", "LevelUp-5", "LevelUp-6", "LevelUp-7", "LevelUp-8", "LevelUp-9", "LevelUp-10", "LevelUp-11" },
        ["MonsterSpawnEffect"] = new List<string> { "MBGhost", "MBStandard", "BodyDisapear", "Disapear1", "Disapear2", "Disapear3", "Disapear4", "Disapear5", "Disapear6", "Disapear7", "Disapear9", "Disapear12", "Disapear13", "Disapear2-999" },
        ["Halo"] = new List<string> { "gamebow", "gamefire", "gamewarrior", "gamewater", "gamegulp", "gamemain", "gameassistant", "gameweek", "gamemonth", "gamefighter", "PKchampion" },
        ["MonsterSoul"] = new List<string> { "expball", "fireball", "soul", "soul-1" }
    };
}
