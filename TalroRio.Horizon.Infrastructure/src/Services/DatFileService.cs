/*
 * Loads item and magic definitions for a game client from two encrypted files in the client's
 * "ini" folder and caches the parsed results per client path. Each public read method checks that
 * the file exists, returns a cached list if there is one, and otherwise decrypts the whole file
 * with DatCrypto on a thread-pool thread. It then parses the result as a 4-byte record count
 * followed by fixed-size records, and stores the list in the cache. Any failure is logged and
 * turned into an empty result rather than thrown. ClearCache empties both caches so the next read
 * goes back to disk.
 */
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using TalroRio.Horizon.Infrastructure.Helpers;

namespace TalroRio.Horizon.Infrastructure.Services;

public class DatFileService : IDatFileService
{
    private readonly ILoggingService _logger;
    /// <summary>
    /// Keyed by the exact clientPath string passed in, so two spellings of the same folder get
    /// separate entries. Stays null until the first successful item read.
    /// </summary>
    private Dictionary<string, List<ItemTypeInfo>>? _itemTypeCache;
    private Dictionary<string, List<MagicTypeInfo>>? _magicTypeCache;

    /// <summary>
    /// Stride between consecutive item records, in bytes. ParseItemTypeRecord reads only the first
    /// 105 bytes of each record; the stride skips the rest.
    /// </summary>
    private const int ITEMTYPE_RECORD_SIZE = 220;
    /// <summary>
    /// Stride between consecutive magic records, in bytes. ParseMagicTypeRecord reads only the
    /// first 141 bytes of each record; the stride skips the rest.
    /// </summary>
    private const int MAGICTYPE_RECORD_SIZE = 196;

    public DatFileService(ILoggingService logger)
    {
        _logger = logger;
    }

    public async Task<IEnumerable<ItemTypeInfo>> ReadItemTypesAsync(string clientPath)
    {
        try
        {
            var datPath = Path.Combine(clientPath, "ini", "itemtype.dat");
            
            // The existence check comes before the cache lookup, so a deleted file yields an empty
            // result even if an earlier read was cached.
            if (!File.Exists(datPath))
            {
                _logger.LogWarning("DAT", "itemtype.dat not found at: " + datPath);
                return [];
            }

            // On a cache hit this returns the cached list instance itself. The first, uncached
            // call returns the freshly parsed list instead, and the cache holds a separate copy of
            // it.
            if (_itemTypeCache?.ContainsKey(clientPath) == true)
            {
                return _itemTypeCache[clientPath];
            }

            _logger.LogInfo("DAT", "Reading itemtype.dat from: " + datPath);

            // Decryption runs through Task.Run so that reading and decrypting the whole file does
            // not block the caller.
            var decryptedData = await Task.Run(() => DatCrypto.DecryptFile(datPath, 17185));
            var itemTypes = ParseItemTypes(decryptedData);

            _itemTypeCache ??= new Dictionary<string, List<ItemTypeInfo>>();
            // Only results that got this far are cached. Missing files and exceptions are not
            // cached, so they are retried on every call.
            _itemTypeCache[clientPath] = itemTypes.ToList();

            _logger.LogInfo("DAT", $"Loaded {itemTypes.Count} item types from itemtype.dat");

            return itemTypes;
        }
        catch (Exception ex)
        {
            _logger.LogError("DAT", "Failed to read itemtype.dat: " + ex.Message, ex);
            // Failure, a missing file and a file with zero records all look the same to callers:
            // an empty sequence.
            return [];
        }
    }

    public async Task<IEnumerable<MagicTypeInfo>> ReadMagicTypesAsync(string clientPath)
    {
        try
        {
            var datPath = Path.Combine(clientPath, "ini", "MagicType.dat");
            
            if (!File.Exists(datPath))
            {
                _logger.LogWarning("DAT", "MagicType.dat not found at: " + datPath);
                return [];
            }

            // Same check-then-cache order as the item reader: the file must still exist before a
            // cached list is returned.
            if (_magicTypeCache?.ContainsKey(clientPath) == true)
            {
                return _magicTypeCache[clientPath];
            }

            _logger.LogInfo("DAT", "Reading MagicType.dat from: " + datPath);

            // Uses the same key and the same decryption step as itemtype.dat.
            var decryptedData = await Task.Run(() => DatCrypto.DecryptFile(datPath, 17185));
            var magicTypes = ParseMagicTypes(decryptedData);

            _magicTypeCache ??= new Dictionary<string, List<MagicTypeInfo>>();
            _magicTypeCache[clientPath] = magicTypes.ToList();

            _logger.LogInfo("DAT", $"Loaded {magicTypes.Count} magic types from MagicType.dat");

            return magicTypes;
        }
        catch (Exception ex)
        {
            _logger.LogError("DAT", "Failed to read MagicType.dat: " + ex.Message, ex);
            return [];
        }
    }

    /// <summary>
    /// Returns true only when both files exist. It checks existence only and does not try to
    /// decrypt or parse them.
    /// </summary>
    public bool DatFilesExist(string clientPath)
    {
        var itemTypePath = Path.Combine(clientPath, "ini", "itemtype.dat");
        var magicTypePath = Path.Combine(clientPath, "ini", "MagicType.dat");
        
        return File.Exists(itemTypePath) && File.Exists(magicTypePath);
    }

    /// <summary>
    /// Layout is a 4-byte count at offset 0, then records packed back to back every
    /// ITEMTYPE_RECORD_SIZE bytes starting at offset 4. Input shorter than 4 bytes yields an empty
    /// list.
    /// </summary>
    private List<ItemTypeInfo> ParseItemTypes(byte[] data)
    {
        var items = new List<ItemTypeInfo>();
        
        if (data.Length < 4)
        {
            return items;
        }

        var recordCount = DatCrypto.ReadUInt32(data, 0);
        var offset = 4;

        _logger.LogDebug("DAT", $"Parsing {recordCount} item type records");

        // Stops at the declared count or when the next full record would overrun the buffer,
        // whichever comes first. For example, 764 bytes with a count of 5 gives records at offsets
        // 4, 224 and 444. At 664, 664 + 220 = 884 > 764, so parsing stops with 3 items.
        for (int i = 0; i < recordCount && offset + ITEMTYPE_RECORD_SIZE <= data.Length; i++)
        {
            try
            {
                var item = ParseItemTypeRecord(data, offset);
                items.Add(item);
                offset += ITEMTYPE_RECORD_SIZE;
            }
            catch (Exception ex)
            {
                _logger.LogWarning("DAT", $"Failed to parse item type record {i}: {ex.Message}");
                // A record that throws ends parsing, but the records already parsed are still
                // returned.
                break;
            }
        }

        return items;
    }

    /// <summary>
    /// Fields are read in a fixed order with no padding; each offset increment equals the width of
    /// the value just read. Reordering or resizing any read shifts every later field.
    /// </summary>
    private ItemTypeInfo ParseItemTypeRecord(byte[] data, int baseOffset)
    {
        int offset = baseOffset;
        var item = new ItemTypeInfo();

        item.Id = DatCrypto.ReadUInt32(data, offset); offset += 4;
        // Name is a fixed 32-byte slot, and the offset advances the full 32 bytes whatever the
        // string length.
        item.Name = DatCrypto.ReadString(data, offset, 32); offset += 32;
        item.Type = DatCrypto.ReadByte(data, offset); offset += 1;
        item.RequiredProfession = DatCrypto.ReadUInt32(data, offset); offset += 4;
        item.RequiredLevel = DatCrypto.ReadByte(data, offset); offset += 1;
        item.RequiredSex = DatCrypto.ReadByte(data, offset); offset += 1;
        item.RequiredWeaponSkill = DatCrypto.ReadUInt16(data, offset); offset += 2;
        item.Monopoly = DatCrypto.ReadUInt32(data, offset); offset += 4;
        item.Weight = DatCrypto.ReadUInt16(data, offset); offset += 2;
        item.Price = DatCrypto.ReadUInt32(data, offset); offset += 4;
        item.Action = DatCrypto.ReadUInt32(data, offset); offset += 4;
        item.MaxAttack = DatCrypto.ReadUInt16(data, offset); offset += 2;
        item.MinAttack = DatCrypto.ReadUInt16(data, offset); offset += 2;
        item.Defense = DatCrypto.ReadInt16(data, offset); offset += 2;
        item.Dexterity = DatCrypto.ReadInt16(data, offset); offset += 2;
        item.Dodge = DatCrypto.ReadInt16(data, offset); offset += 2;
        item.Life = DatCrypto.ReadInt16(data, offset); offset += 2;
        item.Mana = DatCrypto.ReadInt16(data, offset); offset += 2;
        item.AttackRange = DatCrypto.ReadUInt16(data, offset); offset += 2;
        item.AttackSpeed = DatCrypto.ReadUInt16(data, offset); offset += 2;
        item.MagicAttack = DatCrypto.ReadInt16(data, offset); offset += 2;
        item.MagicDefense = DatCrypto.ReadInt16(data, offset); offset += 2;
        item.Gem1 = DatCrypto.ReadByte(data, offset); offset += 1;
        item.Gem2 = DatCrypto.ReadByte(data, offset); offset += 1;
        item.Magic1 = DatCrypto.ReadUInt32(data, offset); offset += 4;
        item.Magic2 = DatCrypto.ReadUInt32(data, offset); offset += 4;
        item.Magic3 = DatCrypto.ReadUInt32(data, offset); offset += 4;
        item.Amount = DatCrypto.ReadUInt32(data, offset); offset += 4;
        item.AmountLimit = DatCrypto.ReadUInt32(data, offset); offset += 4;
        item.Status = DatCrypto.ReadByte(data, offset); offset += 1;
        // Last field read, ending at byte 105 of the record. There is no increment here because
        // nothing follows within this method.
        item.Color = DatCrypto.ReadByte(data, offset);

        return item;
    }

    /// <summary>
    /// Same count-then-fixed-records layout and stopping rules as ParseItemTypes, using
    /// MAGICTYPE_RECORD_SIZE as the stride.
    /// </summary>
    private List<MagicTypeInfo> ParseMagicTypes(byte[] data)
    {
        var magics = new List<MagicTypeInfo>();
        
        if (data.Length < 4)
        {
            return magics;
        }

        var recordCount = DatCrypto.ReadUInt32(data, 0);
        var offset = 4;

        _logger.LogDebug("DAT", $"Parsing {recordCount} magic type records");

        for (int i = 0; i < recordCount && offset + MAGICTYPE_RECORD_SIZE <= data.Length; i++)
        {
            try
            {
                var magic = ParseMagicTypeRecord(data, offset);
                magics.Add(magic);
                offset += MAGICTYPE_RECORD_SIZE;
            }
            catch (Exception ex)
            {
                _logger.LogWarning("DAT", $"Failed to parse magic type record {i}: {ex.Message}");
                // As with items, a failing record truncates the list instead of discarding the
                // records already parsed.
                break;
            }
        }

        return magics;
    }

    /// <summary>
    /// The sequential reads cover 141 bytes. Field widths differ from the item layout, for example
    /// Sort is 2 bytes where item Type is 1.
    /// </summary>
    private MagicTypeInfo ParseMagicTypeRecord(byte[] data, int baseOffset)
    {
        int offset = baseOffset;
        var magic = new MagicTypeInfo();

        magic.Id = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.Name = DatCrypto.ReadString(data, offset, 32); offset += 32;
        magic.Sort = DatCrypto.ReadUInt16(data, offset); offset += 2;
        magic.Ground = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.Multi = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.Target = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.Crime = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.ReqProf = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.ReqLevel = DatCrypto.ReadByte(data, offset); offset += 1;
        magic.UseMp = DatCrypto.ReadUInt16(data, offset); offset += 2;
        magic.Power = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.IntoneSpeed = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.Percent = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.Step = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.Range = DatCrypto.ReadUInt16(data, offset); offset += 2;
        magic.Distance = DatCrypto.ReadUInt16(data, offset); offset += 2;
        magic.Status = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.NeedProf = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.NeedExp = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.NeedLevel = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.UseXp = DatCrypto.ReadByte(data, offset); offset += 1;
        magic.WeaponHit = DatCrypto.ReadByte(data, offset); offset += 1;
        magic.UseItem = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.NextMagic = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.DelayMs = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.UseItemNum = DatCrypto.ReadUInt16(data, offset); offset += 2;
        magic.Target_Type = DatCrypto.ReadByte(data, offset); offset += 1;
        magic.AutoActive = DatCrypto.ReadByte(data, offset); offset += 1;
        magic.FloorAttr = DatCrypto.ReadByte(data, offset); offset += 1;
        magic.AutoLearn = DatCrypto.ReadByte(data, offset); offset += 1;
        magic.LearnLevel = DatCrypto.ReadByte(data, offset); offset += 1;
        magic.DropWeapon = DatCrypto.ReadByte(data, offset); offset += 1;
        magic.UseEp = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.WeaponSubtype = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.ActiveTimes = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.AutoLearnBattleeff = DatCrypto.ReadUInt32(data, offset); offset += 4;
        magic.UseEpRate = DatCrypto.ReadUInt16(data, offset); offset += 2;
        // Final 4-byte field, ending at byte 141 of the record.
        magic.Type = DatCrypto.ReadUInt32(data, offset);

        return magic;
    }

    /// <summary>
    /// Clears the dictionaries without setting them to null, so later reads reuse the same
    /// instances. The null-conditional calls make this a no-op for a cache that was never filled.
    /// </summary>
    public void ClearCache()
    {
        _itemTypeCache?.Clear();
        _magicTypeCache?.Clear();
        _logger.LogInfo("DAT", "DAT file cache cleared");
    }
}
