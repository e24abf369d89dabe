/*
 * Reads and writes a table file whose 8-byte header is checked by DbcReader.ReadHeader and whose
 * records vary in length. Each record is a 66-byte header holding a 32-byte name and an Int16
 * amount, followed by amount 16-byte blocks. Parse walks records from the end of the file header
 * until the data runs out or a record fails its checks, keeping each record's bytes verbatim.
 * Serialize writes a fresh header with the list count and concatenates those raw bytes, so parsed
 * records round-trip unchanged.
 */
using System.Buffers.Binary;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces.Dbc;

namespace TalroRio.Horizon.Infrastructure.Helpers;

/// <summary>
/// Parser for <c>3DEffect.dbc</c> (magic <c>EFFE</c>).
/// </summary>
/// <remarks>
/// Each record:
/// <c>Char[32] Name</c> + <c>Int16 Amount</c> + the rest of a 66-byte record header + (<c>Amount</c> × 16-byte effect blocks).
/// </remarks>
public sealed class Dbc3DEffectParser : DbcReader, IDbc3DEffectParser
{
    private const int NameFieldSize = 32;
    private const int RecordHeaderSize = 66;
    private const int EffectBlockSize = 16;
    /// <summary>
    /// An amount outside 0 to 4096 stops parsing; the largest record therefore spans 66 + 4096 × 16
    /// = 65,602 bytes.
    /// </summary>
    private const int MaxReasonableAmount = 4096;

    private static readonly byte[] MagicBytes = "EFFE"u8.ToArray();

    protected override ReadOnlySpan<byte> Magic => MagicBytes;

    /// <inheritdoc/>
    public IReadOnlyList<Dbc3DEffectRecord> ParseFile(string filePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
        if (!File.Exists(filePath))
            throw new FileNotFoundException($"DBC file not found: {filePath}", filePath);

        var data = File.ReadAllBytes(filePath);
        return Parse(data);
    }

    /// <inheritdoc/>
    public IReadOnlyList<Dbc3DEffectRecord> Parse(byte[] data)
    {
        ArgumentNullException.ThrowIfNull(data);

        var recordCount = ReadHeader(data);
        // The header count only sizes the list, and the cap stops a large value from forcing a
        // large allocation. Parsing stops on data length, not on this count.
        var results = new List<Dbc3DEffectRecord>((int)Math.Min(recordCount, 65_536));
        var offset = HeaderSize;

        while (offset < data.Length)
        {
            if (offset + RecordHeaderSize > data.Length)
                break;

            var record = ReadRecord(data, ref offset);
            // Any bad record ends the table; bytes after it are ignored and are dropped by a later
            // Serialize.
            if (record is null)
                break;

            results.Add(record);
        }

        return results;
    }

    /// <inheritdoc/>
    public void WriteFile(string filePath, IReadOnlyList<Dbc3DEffectRecord> records)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
        ArgumentNullException.ThrowIfNull(records);

        var bytes = Serialize(records);
        File.WriteAllBytes(filePath, bytes);
    }

    /// <inheritdoc/>
    public byte[] Serialize(IReadOnlyList<Dbc3DEffectRecord> records)
    {
        ArgumentNullException.ThrowIfNull(records);

        var totalLength = HeaderSize;
        foreach (var record in records)
            totalLength += record.RawBytes.Length;

        var buffer = new byte[totalLength];
        var span = buffer.AsSpan();

        MagicBytes.AsSpan().CopyTo(span);
        // The count comes from the list being written, not from any previously parsed header.
        BinaryPrimitives.WriteInt32LittleEndian(span.Slice(4, 4), records.Count);

        var offset = HeaderSize;
        foreach (var record in records)
        {
            record.RawBytes.Span.CopyTo(span.Slice(offset));
            offset += record.RawBytes.Length;
        }

        return buffer;
    }

    private static Dbc3DEffectRecord? ReadRecord(byte[] data, ref int offset)
    {
        int recordStart = offset;
        var span = data.AsSpan();

        // Name: 32 bytes, fixed-size, null-padded
        var name = ReadFixedString(span.Slice(recordStart, NameFieldSize));
        // An empty name (first byte zero) marks the end of the records.
        if (string.IsNullOrEmpty(name))
            return null;

        short amount = BinaryPrimitives.ReadInt16LittleEndian(span.Slice(recordStart + NameFieldSize, 2));
        if (amount < 0 || amount > MaxReasonableAmount)
            return null; // Corrupt or end-of-table padding

        // Example: amount 3 gives 66 + 3 × 16 = 114 bytes.
        int recordSize = RecordHeaderSize + (amount * EffectBlockSize);
        if (recordStart + recordSize > data.Length)
            return null;

        // Copying makes the record independent of the input buffer.
        var copy = new byte[recordSize];
        span.Slice(recordStart, recordSize).CopyTo(copy);

        offset = recordStart + recordSize;

        return new Dbc3DEffectRecord
        {
            Name = name,
            Amount = amount,
            RawBytes = copy
        };
    }
}
