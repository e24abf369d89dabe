using System.Collections.Generic;
using System.Threading.Tasks;
using TalroRio.Horizon.Domain.ClientModels;

namespace TalroRio.Horizon.Domain.Interfaces.Launcher;

/// <summary>
/// Service for reading and parsing Conquer .dat files (itemtype.dat and magictype.dat).
/// </summary>
public interface IDatFileService
{
    /// <summary>
    /// Reads itemtype.dat and returns list of all items with their ItemId and Name.
    /// </summary>
    Task<IEnumerable<ItemTypeInfo>> ReadItemTypesAsync(string clientPath);

    /// <summary>
    /// Reads magictype.dat and returns list of all magic types with their ID and Name
    /// only if the name has length > 0.
    /// </summary>
    Task<IEnumerable<MagicTypeInfo>> ReadMagicTypesAsync(string clientPath);

    /// <summary>
    /// Checks if both .dat files exist in the specified client path.
    /// </summary>
    bool DatFilesExist(string clientPath);
}
