using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Dbc;
using TalroRio.Horizon.Domain.Interfaces.Wdb;

namespace TalroRio.Horizon.Infrastructure.Services;

/// <summary>
/// Concrete <see cref="IWdbEffectsService"/>: filesystem-based reads and
/// atomic user-intent transforms against the per-client c3.wdb binary
/// container. Every transform decodes the live blob, applies the
/// caller-supplied set change (delete or restore), serializes the updated
/// list, and rewrites the file. The on-disk EFFE slot is overwritten in
/// place; the new payload is zero-padded up to the slot's original length
/// so the surrounding file layout does not shift.
/// </summary>
public sealed class WdbEffectsService : IWdbEffectsService
{
    private const string LogComponent   = "WdbEffectsService";
    private const string WdbFileName    = "c3.wdb";
    private const string WdbBackupFileName = "c3.wdb.backup";

    // Both the live and the backup wdb live under "<install>/ini/".
    private const string IniSubfolder = "ini";

    // Cached EFFE slot location per file path. Computing the position
    // requires walking the whole EFFE record list, so the result is cached
    // once per file and reused on every subsequent op. Rewrites keep the
    // slot offset and length unchanged; RestoreFromBackup removes the
    // live file's entry because the backup's layout may differ.
    private readonly struct EffeSlot
    {
        public EffeSlot(int offset, int length)
        {
            Offset = offset;
            Length = length;
        }

        public int Offset { get; }
        public int Length { get; }
    }

    /// <summary>
    /// Keys compare paths case-insensitively, so two spellings of one path share a single entry.
    /// </summary>
    private readonly Dictionary<string, EffeSlot> _slotCache
        = new(StringComparer.OrdinalIgnoreCase);

    private readonly IDbc3DEffectParser _dbcParser;
    private readonly IStateService      _stateService;
    private readonly ILoggingService    _logger;

    public WdbEffectsService(
        IDbc3DEffectParser dbcParser,
        IStateService      stateService,
        ILoggingService    logger)
    {
        // All dependencies are required, and a null one fails at construction instead of at first
        // use.
        _dbcParser    = dbcParser    ?? throw new ArgumentNullException(nameof(dbcParser));
        _stateService = stateService ?? throw new ArgumentNullException(nameof(stateService));
        _logger       = logger       ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public string? GetWdbPath(string? clientPath = null)
    {
        // The path may be returned even when the file does not exist. Callers check existence
        // themselves.
        var resolved = ResolveClientPath(clientPath);
        return resolved is null ? null : Path.Combine(resolved, IniSubfolder, WdbFileName);
    }

    /// <inheritdoc />
    public string? GetWdbBackupPath(string? clientPath = null)
    {
        var resolved = ResolveClientPath(clientPath);
        return resolved is null ? null : Path.Combine(resolved, IniSubfolder, WdbBackupFileName);
    }

    /// <inheritdoc />
    public bool EnsureBackup(string? clientPath = null)
    {
        var livePath   = GetWdbPath(clientPath);
        var backupPath = GetWdbBackupPath(clientPath);
        if (string.IsNullOrEmpty(livePath) || string.IsNullOrEmpty(backupPath))
        {
            return false;
        }
        if (!File.Exists(livePath))
        {
            _logger.LogWarning(LogComponent,
                $"EnsureBackup: live wdb missing at '{livePath}'");
            return false;
        }
        // An existing backup is never replaced. It keeps the state of the live file from the first
        // successful call, so later edits to the live file do not reach it.
        if (File.Exists(backupPath))
        {
            return true;
        }

        try
        {
            // With overwrite set to false, a backup created concurrently after the existence check
            // makes this call fail instead of replacing that backup.
            File.Copy(livePath, backupPath, overwrite: false);
            _logger.LogInfo(LogComponent, $"EnsureBackup: created backup '{backupPath}'");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(LogComponent, $"EnsureBackup: failed to create backup at '{backupPath}'", ex);
            return false;
        }
    }

    /// <inheritdoc />
    public IReadOnlyList<string> GetCurrentRecordNames(string? clientPath = null)
    {
        var livePath = GetWdbPath(clientPath);
        if (string.IsNullOrEmpty(livePath) || !File.Exists(livePath))
        {
            return Array.Empty<string>();
        }
        try
        {
            var data    = File.ReadAllBytes(livePath);
            var slot    = LocateOrLoadSlot(livePath, data);
            var payload = ExtractSlot(data, slot);
            // Names come back in payload order. Any read or parse failure yields an empty list
            // rather than an exception.
            return _dbcParser.Parse(payload).Select(r => r.Name).ToList();
        }
        catch (Exception ex)
        {
            _logger.LogError(LogComponent, $"GetCurrentRecordNames: failed to read '{livePath}'", ex);
            return Array.Empty<string>();
        }
    }

    /// <inheritdoc />
    public IReadOnlyList<string> GetBackupRecordNames(string? clientPath = null)
    {
        var backupPath = GetWdbBackupPath(clientPath);
        if (string.IsNullOrEmpty(backupPath) || !File.Exists(backupPath))
        {
            return Array.Empty<string>();
        }
        try
        {
            var data    = File.ReadAllBytes(backupPath);
            var slot    = LocateOrLoadSlot(backupPath, data);
            var payload = ExtractSlot(data, slot);
            return _dbcParser.Parse(payload).Select(r => r.Name).ToList();
        }
        catch (Exception ex)
        {
            _logger.LogError(LogComponent, $"GetBackupRecordNames: failed to read '{backupPath}'", ex);
            return Array.Empty<string>();
        }
    }

    /// <inheritdoc />
    public int DeleteEffects(IEnumerable<string> sectionNames, string? clientPath = null)
    {
        ArgumentNullException.ThrowIfNull(sectionNames);
        // Matching is case-insensitive, and a name repeated in the input counts once.
        var namesToDelete = new HashSet<string>(sectionNames, StringComparer.OrdinalIgnoreCase);
        if (namesToDelete.Count == 0)
        {
            return 0;
        }
        return ApplyTransform(clientPath,
            currentRecords =>
            {
                var currentNames = currentRecords
                    .Select(r => r.Name)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);
                // Only requested names that are currently present are counted, so a name that is
                // already absent adds nothing to the returned count.
                var willChange = namesToDelete.Where(currentNames.Contains).ToList();
                if (willChange.Count == 0)
                {
                    // A null set tells ApplyTransform to skip the write entirely.
                    return (NewNames: null, ChangedCount: 0);
                }
                currentNames.ExceptWith(namesToDelete);
                return (currentNames, willChange.Count);
            },
            opName: "Delete");
    }

    /// <inheritdoc />
    public int RestoreEffects(IEnumerable<string> sectionNames, string? clientPath = null)
    {
        ArgumentNullException.ThrowIfNull(sectionNames);
        var namesToRestore = new HashSet<string>(sectionNames, StringComparer.OrdinalIgnoreCase);
        if (namesToRestore.Count == 0)
        {
            return 0;
        }
        return ApplyTransform(clientPath,
            currentRecords =>
            {
                var currentNames = currentRecords
                    .Select(r => r.Name)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);
                // Only requested names that are currently missing are counted, so restoring an
                // enabled effect is a no-op.
                var willChange = namesToRestore.Where(n => !currentNames.Contains(n)).ToList();
                if (willChange.Count == 0)
                {
                    return (NewNames: null, ChangedCount: 0);
                }
                currentNames.UnionWith(namesToRestore);
                return (currentNames, willChange.Count);
            },
            opName: "Restore");
    }

    /// <inheritdoc />
    public bool RestoreFromBackup(string? clientPath = null)
    {
        var livePath   = GetWdbPath(clientPath);
        var backupPath = GetWdbBackupPath(clientPath);
        if (string.IsNullOrEmpty(livePath) || string.IsNullOrEmpty(backupPath))
        {
            return false;
        }
        if (!File.Exists(backupPath))
        {
            _logger.LogWarning(LogComponent,
                $"RestoreFromBackup: backup missing at '{backupPath}'");
            return false;
        }
        try
        {
            // This replaces the live file wholesale, which also re-enables every deleted effect.
            File.Copy(backupPath, livePath, overwrite: true);
            // Backup may have a different 3DEffectRecord list, so the
            // cached EFFE slot offset is no longer authoritative.
            lock (_slotCache)
            {
                // Later calls re-locate the slot in the restored bytes. The backup's own cache
                // entry stays, because the backup file itself is not changed here.
                _slotCache.Remove(livePath);
            }
            _logger.LogInfo(LogComponent,
                $"RestoreFromBackup: copied '{backupPath}' → '{livePath}'");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(LogComponent, "RestoreFromBackup: failed", ex);
            return false;
        }
    }

    // -----------------------------------------------------------------
    // Internal helpers
    // -----------------------------------------------------------------

    private int ApplyTransform(
        string? clientPath,
        Func<IReadOnlyList<Dbc3DEffectRecord>, (HashSet<string>? NewNames, int ChangedCount)> transform,
        string opName)
    {
        var livePath   = GetWdbPath(clientPath);
        var backupPath = GetWdbBackupPath(clientPath);
        if (string.IsNullOrEmpty(livePath) || !File.Exists(livePath))
        {
            _logger.LogDebug(LogComponent, $"{opName}: live wdb missing, skipping");
            return 0;
        }
        // Both transforms depend on the backup as the full catalog. Without it nothing is
        // rewritten and 0 is returned.
        if (string.IsNullOrEmpty(backupPath) || !File.Exists(backupPath))
        {
            _logger.LogDebug(LogComponent, $"{opName}: backup wdb missing, skipping");
            return 0;
        }

        try
        {
            // Decode the currently-enabled list from the live blob.
            var liveData       = File.ReadAllBytes(livePath);
            var liveSlot       = LocateOrLoadSlot(livePath, liveData);
            var livePayload    = ExtractSlot(liveData, liveSlot);
            var currentRecords = _dbcParser.Parse(livePayload);

            // The transform sees the records that are enabled now and returns null or zero when
            // nothing would change. In that case the file is left untouched.
            var (newEnabledNames, changedCount) = transform(currentRecords);
            if (newEnabledNames is null || changedCount == 0)
            {
                _logger.LogDebug(LogComponent, $"{opName}: no-op (no matching records)");
                return 0;
            }

            // Pull the unmodified master catalog off the backup; it is
            // re-read on every transform.
            var backupData    = File.ReadAllBytes(backupPath);
            var backupSlot    = LocateOrLoadSlot(backupPath, backupData);
            var backupPayload = ExtractSlot(backupData, backupSlot);
            var fullRecords   = _dbcParser.Parse(backupPayload);

            // Filter the catalog down to the requested enabled set,
            // then serialize.
            var filtered = fullRecords.Where(r => newEnabledNames.Contains(r.Name)).ToList();
            var newPayload = _dbcParser.Serialize(filtered);

            // Stage the new payload into a fresh buffer the size of the
            // original slot and zero-padded, so the rest of the file
            // doesn't have to shift. A payload larger than the slot
            // aborts the write.
            if (newPayload.Length > liveSlot.Length)
            {
                _logger.LogError(LogComponent,
                    $"{opName}: new payload {newPayload.Length} bytes exceeds " +
                    $"slot length {liveSlot.Length}; aborting");
                return 0;
            }

            // A new byte array is all zeros, so bytes past the new payload become padding. The
            // slot keeps its original length, which keeps the cached offset and length valid for
            // later calls.
            var paddedPayload = new byte[liveSlot.Length];
            Buffer.BlockCopy(newPayload, 0, paddedPayload, 0, newPayload.Length);

            Buffer.BlockCopy(paddedPayload, 0, liveData, liveSlot.Offset, liveSlot.Length);

            // Refuse to write if the slot lies inside the 16-byte file header.
            if (liveSlot.Offset < 16)
            {
                _logger.LogError(LogComponent,
                    $"{opName}: detected slot offset inside BDMG header; aborting");
                return 0;
            }

            File.WriteAllBytes(livePath, liveData);
            _logger.LogDebug(LogComponent,
                $"{opName}: rewrote slot at 0x{liveSlot.Offset:X} " +
                $"({filtered.Count} records, {newPayload.Length}/{liveSlot.Length} bytes used, " +
                $"{liveSlot.Length - newPayload.Length} bytes zero-padding); changed {changedCount}");
            return changedCount;
        }
        catch (Exception ex)
        {
            _logger.LogError(LogComponent, $"{opName}: failed to update '{livePath}'", ex);
            return 0;
        }
    }

    private string? ResolveClientPath(string? clientPath)
    {
        // The explicit clientPath argument wins on every call; otherwise
        // the currently selected client is used.
        if (!string.IsNullOrEmpty(clientPath))
        {
            return clientPath;
        }
        // Returns null when no client is selected, and every public operation then returns false,
        // 0 or an empty list.
        return _stateService.SelectedClient?.ClientPath;
    }

    // ------------------------------------------------------------------
    // EFFE slot location
    // ------------------------------------------------------------------

    /// <summary>
    /// Returns the cached EFFE slot for <paramref name="filePath"/>, or
    /// locates it in <paramref name="data"/> and caches it.
    /// </summary>
    private EffeSlot LocateOrLoadSlot(string filePath, byte[] data)
    {
        // The lock is not held while scanning. Two callers may both locate the same slot, and the
        // second store writes an equal value.
        lock (_slotCache)
        {
            // A cached slot is reused without checking the file's current bytes. It stays correct
            // only while writes go through ApplyTransform or RestoreFromBackup.
            if (_slotCache.TryGetValue(filePath, out var cached))
            {
                return cached;
            }
        }

        var slot = LocateEffeSlot(data);
        lock (_slotCache)
        {
            _slotCache[filePath] = slot;
        }
        return slot;
    }

    private EffeSlot LocateEffeSlot(byte[] data)
    {
        // The search starts past the 16-byte file header.
        var effeOffset = -1;
        // The loop stops 4 bytes before the end so the 4-byte comparison never reads past the
        // array. The first match wins.
        for (int i = 16; i < data.Length - 4; i++)
        {
            if (data[i    ] == EffeMagic[0] &&
                data[i + 1] == EffeMagic[1] &&
                data[i + 2] == EffeMagic[2] &&
                data[i + 3] == EffeMagic[3])
            {
                effeOffset = i;
                break;
            }
        }
        if (effeOffset < 0)
        {
            throw new InvalidDataException("c3.wdb does not contain an embedded EFFE payload past byte 16");
        }

        // Records vary in size, so walk them by their declared amounts to
        // find where EFFE ends, then scan forward to the next non-zero
        // section.
        var numRecords = System.Buffers.Binary.BinaryPrimitives.ReadInt32LittleEndian(
            data.AsSpan(effeOffset + 4, 4));
        // The record list begins 8 bytes after the magic: 4 bytes of "EFFE" followed by the int32
        // record count.
        var cursor = effeOffset + 8;
        for (int i = 0; i < numRecords; i++)
        {
            // This checks only the 66-byte prefix, which is enough to read the amount at +32. The
            // amount bytes themselves are not bounds-checked here.
            if (cursor + 66 > data.Length)
            {
                throw new InvalidDataException(
                    $"c3.wdb EFFE record {i}/{numRecords} truncated at " +
                    $"offset 0x{cursor:X}");
            }
            // Per-record layout: 66-byte fixed prefix + 16 bytes per amount,
            // with the int16 amount at +32.
            var amount = System.Buffers.Binary.BinaryPrimitives.ReadInt16LittleEndian(
                data.AsSpan(cursor + 32, 2));
            // A negative amount would move the cursor backwards and the walk could loop over the
            // same bytes.
            if (amount < 0)
            {
                throw new InvalidDataException(
                    $"c3.wdb EFFE record {i} has negative amount {amount} at offset 0x{cursor:X}");
            }
            // Each record takes a 66-byte fixed prefix plus 16 bytes per amount. For example,
            // amount 3 advances the cursor by 66 + 3 * 16 = 114 bytes, and amount 0 advances it by
            // exactly 66.
            cursor += 66 + amount * 16;
        }
        // Zero bytes after the last record count as part of the slot, so a later payload may fill
        // them.
        var effeEnd = ScanForwardToNextSection(data, cursor);
        // The slot spans the magic, the count, every record and any zero bytes that follow before
        // the next non-zero byte. For example, magic at 0x40 and the next section at 0x240 give a
        // length of 0x200. That trailing zero run is the space a rewrite can grow into.
        var effeLength = effeEnd - effeOffset;
        return new EffeSlot(effeOffset, effeLength);
    }

    /// <summary>Scan forward from <paramref name="start"/> until the first non-zero byte.</summary>
    private static int ScanForwardToNextSection(byte[] data, int start)
    {
        // If only zeros remain, the slot runs to the end of the file.
        for (int i = start; i < data.Length; i++)
        {
            if (data[i] != 0)
            {
                return i;
            }
        }
        return data.Length;
    }

    /// <summary>Copy a slot's bytes out of the source span.</summary>
    private static byte[] ExtractSlot(byte[] data, EffeSlot slot)
    {
        // The copy length comes from the slot, so an offset plus length beyond the array makes
        // BlockCopy throw.
        var slice = new byte[slot.Length];
        Buffer.BlockCopy(data, slot.Offset, slice, 0, slot.Length);
        return slice;
    }

    // ------------------------------------------------------------------
    // Constants
    // ------------------------------------------------------------------
    private static readonly byte[] EffeMagic = Encoding.ASCII.GetBytes("EFFE");
}
