using System.Collections.Generic;
using System.Threading.Tasks;

namespace TalroRio.Horizon.Domain.Interfaces.Effects;

/// <summary>
/// Service for dynamically building effect collections by joining
/// 3DEffect.dbc, magictype.dat, and itemtype.dat files.
/// Extracts sprite (.spr), mesh (.msh), and particle (.par) filenames from each effect.
/// </summary>
public interface IDynamicEffectCollectionService
{
    /// <summary>
    /// Builds dynamic effect collections by parsing the three data files.
    /// </summary>
    /// <param name="clientPath">Path to the Conquer client installation.</param>
    /// <returns>List of dynamic effect collections.</returns>
    Task<List<EffectCollectionData>> BuildEffectCollectionsAsync(string clientPath);

    /// <summary>
    /// Gets mapping of EffectId to spell names from magictype.dat.
    /// </summary>
    /// <param name="clientPath">Path to the Conquer client installation.</param>
    /// <returns>Dictionary of EffectId to list of spell names.</returns>
    Task<Dictionary<string, List<string>>> GetSpellEffectsAsync(string clientPath);

    /// <summary>
    /// Gets mapping of EffectId to item names from itemtype.dat.
    /// </summary>
    /// <param name="clientPath">Path to the Conquer client installation.</param>
    /// <returns>Dictionary of EffectId to list of item names.</returns>
    Task<Dictionary<string, List<string>>> GetItemEffectsAsync(string clientPath);

    /// <summary>
    /// Checks if the required data files exist.
    /// </summary>
    /// <param name="clientPath">Path to the Conquer client installation.</param>
    /// <returns>True if all required files exist: MagicEffect.ini or MagicType.dat, Action3DEffect.ini and 3DEffect.ini.</returns>
    bool DataFilesExist(string clientPath);
}
