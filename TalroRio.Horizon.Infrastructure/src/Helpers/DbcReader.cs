using System.Buffers.Binary;
using System.Text;

namespace TalroRio.Horizon.Infrastructure.Helpers;

/// <summary>
/// Shared low-level DBC parsing. Subclasses handle their specific record layout.
/// </summary>
/// <remarks>
/// Header is 8 bytes: 4-byte ASCII magic + Int32 LE record count.
/// </remarks>
public abstract class DbcReader
{
    protected const int HeaderSize = 8;

    protected abstract ReadOnlySpan<byte> Magic { get; }

    /// <summary>Validates the magic and reads the record count.</summary>
    protected uint ReadHeader(ReadOnlySpan<byte> data)
    {
        var magic = Magic;
        // Subclasses must supply exactly 4 magic bytes, because the header compares only 4.
        if (magic.Length != 4)
            throw new InvalidOperationException("DBC magic must be exactly 4 bytes.");

        if (data.Length < HeaderSize)
            throw new InvalidDataException($"DBC data too short to contain a header (got {data.Length} bytes, expected at least {HeaderSize}).");

        if (data[0] != magic[0] || data[1] != magic[1] || data[2] != magic[2] || data[3] != magic[3])
            throw new InvalidDataException(
                $"Invalid DBC magic. Expected '{Encoding.ASCII.GetString(magic)}', " +
                $"got '{Encoding.ASCII.GetString(data[..4])}'.");

        // The count is returned unchecked; callers decide how far to trust it.
        return BinaryPrimitives.ReadUInt32LittleEndian(data.Slice(4, 4));
    }

    protected static string ReadFixedString(ReadOnlySpan<byte> span)
    {
        var terminator = span.IndexOf((byte)0);
        var valueLength = terminator < 0 ? span.Length : terminator;
        // Reads up to the first zero byte, or the whole span if there is none, as ASCII.
        return valueLength == 0 ? string.Empty : Encoding.ASCII.GetString(span[..valueLength]);
    }
}
