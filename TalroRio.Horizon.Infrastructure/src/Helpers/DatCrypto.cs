/*
 * Reversibly scrambles byte buffers with a 128-byte key built from an integer seed, and offers
 * little-endian field readers, writers and zero-terminated string helpers for working on the plain
 * bytes. Encryption rotates each byte left by its position modulo 8 and then XORs it with
 * key[position % 128]. Decryption XORs first and then rotates right, so the two undo each other
 * only when both use the same seed. The file methods wrap the array versions, and the in-place
 * versions run the same loops on a caller's span. GenerateKey rebuilds the key from the seed on
 * every call, using the nested generator.
 */
using System.Buffers.Binary;
using System.Text;

namespace TalroRio.Horizon.Infrastructure.Helpers;

public static class DatCrypto
{
    /// <summary>
    /// Used by every crypto method here when the caller passes no seed; data encrypted with any
    /// other seed must be decrypted with that same seed.
    /// </summary>
    private const int DefaultSeed = 17185;

    /// <summary>
    /// A missing file throws before anything is read; the whole file is loaded into memory and
    /// decrypted as one buffer.
    /// </summary>
    public static byte[] DecryptFile(string filePath, int seed = DefaultSeed)
    {
        if (!File.Exists(filePath))
            throw new FileNotFoundException($"DAT file not found: {filePath}");
        
        byte[] encryptedData = File.ReadAllBytes(filePath);
        return Decrypt(encryptedData, seed);
    }

    /// <summary>
    /// Null or empty data encrypts to an empty array, so the file is then written with zero length.
    /// </summary>
    public static void EncryptFile(string filePath, byte[] data, int seed = DefaultSeed)
    {
        byte[] encryptedData = Encrypt(data, seed);
        File.WriteAllBytes(filePath, encryptedData);
    }

    public static byte[] Decrypt(byte[] data, int seed = DefaultSeed)
    {
        if (data == null || data.Length == 0)
            return Array.Empty<byte>();

        byte[] key = GenerateKey(seed);
        byte[] result = new byte[data.Length];
        // Working on a copy leaves the caller's array unchanged.
        Array.Copy(data, result, data.Length);

        // Decrypt: Apply inverse transformation
        for (int i = 0; i < result.Length; ++i)
        {
            // XOR comes first here because encryption applies it last; the key repeats every 128
            // bytes and the rotation every 8.
            int temp = result[i] ^ key[i % 128];
            int rotateBits = i % 8;
            // Rotates right by rotateBits. The two shifted parts share no bits, so + acts as OR,
            // and at rotateBits 0 the byte cast drops the temp << 8 part. Example at i = 9: an
            // XORed value 0x03 gives (0x03 << 7) + (0x03 >> 1) = 0x180 + 0x01 = 0x181, which the
            // cast turns into 0x81.
            result[i] = (byte)((temp << (8 - rotateBits)) + (temp >> rotateBits));
        }

        return result;
    }

    public static void DecryptInPlace(Span<byte> data, int seed = DefaultSeed)
    {
        if (data.IsEmpty)
            return;

        byte[] key = GenerateKey(seed);

        for (int i = 0; i < data.Length; ++i)
        {
            int temp = data[i] ^ key[i % 128];
            int rotateBits = i % 8;
            // Same transform as Decrypt, written straight into the caller's span instead of a new
            // array.
            data[i] = (byte)((temp << (8 - rotateBits)) + (temp >> rotateBits));
        }
    }

    public static byte[] Encrypt(byte[] data, int seed = DefaultSeed)
    {
        if (data == null || data.Length == 0)
            return Array.Empty<byte>();

        byte[] key = GenerateKey(seed);
        byte[] result = new byte[data.Length];
        Array.Copy(data, result, data.Length);

        for (int i = 0; i < result.Length; ++i)
        {
            int rotateBits = i % 8;
            // Rotates left by rotateBits. At i = 9, 0x81 becomes (0x81 >> 7) + (0x81 << 1) = 0x01
            // + 0x102 = 0x103, which the cast turns into 0x03; Decrypt turns that back into 0x81.
            byte temp = (byte)((result[i] >> (8 - rotateBits)) + (result[i] << rotateBits));
            // XOR is applied after the rotation, the reverse of Decrypt's order.
            result[i] = (byte)(temp ^ key[i % 128]);
        }

        return result;
    }

    public static void EncryptInPlace(Span<byte> data, int seed = DefaultSeed)
    {
        if (data.IsEmpty)
            return;

        byte[] key = GenerateKey(seed);

        for (int i = 0; i < data.Length; ++i)
        {
            int rotateBits = i % 8;
            byte temp = (byte)((data[i] >> (8 - rotateBits)) + (data[i] << rotateBits));
            data[i] = (byte)(temp ^ key[i % 128]);
        }
    }

    private static byte[] GenerateKey(int seed)
    {
        byte[] key = new byte[128];
        // A fresh generator per call means the same seed always yields the same 128 key bytes.
        var random = new MsRandom(seed);

        for (int i = 0; i < key.Length; ++i)
        {
            // Next returns 0 to 32767, so % 256 keeps only its low eight bits.
            key[i] = (byte)(random.Next() % 256);
        }

        return key;
    }

    public static string ReadString(byte[] data, int offset, int maxLength)
    {
        return ReadString(data.AsSpan(), offset, maxLength);
    }

    /// <summary>
    /// Counts bytes up to the first zero, maxLength or the end of data, whichever comes first, then
    /// decodes them as UTF-8. An offset at or past the end gives an empty string.
    /// </summary>
    public static string ReadString(ReadOnlySpan<byte> data, int offset, int maxLength)
    {
        int length = 0;
        for (int i = 0; i < maxLength && offset + i < data.Length; ++i)
        {
            if (data[offset + i] == 0) break;
            length++;
        }

        if (length == 0)
            return string.Empty;

        return Encoding.UTF8.GetString(data.Slice(offset, length));
    }

    public static uint ReadUInt32(byte[] data, int offset)
    {
        // Each reader and writer checks that the whole field fits after offset and throws
        // ArgumentOutOfRangeException if it does not; all multi-byte values are little-endian.
        if (offset + 4 > data.Length)
            throw new ArgumentOutOfRangeException(nameof(offset));

        return BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset));
    }

    public static uint ReadUInt32(ReadOnlySpan<byte> data, int offset)
    {
        if (offset + 4 > data.Length)
            throw new ArgumentOutOfRangeException(nameof(offset));

        return BinaryPrimitives.ReadUInt32LittleEndian(data.Slice(offset));
    }

    public static int ReadInt32(byte[] data, int offset)
    {
        if (offset + 4 > data.Length)
            throw new ArgumentOutOfRangeException(nameof(offset));

        return BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(offset));
    }

    public static ushort ReadUInt16(byte[] data, int offset)
    {
        if (offset + 2 > data.Length)
            throw new ArgumentOutOfRangeException(nameof(offset));

        return BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(offset));
    }

    public static ushort ReadUInt16(ReadOnlySpan<byte> data, int offset)
    {
        if (offset + 2 > data.Length)
            throw new ArgumentOutOfRangeException(nameof(offset));

        return BinaryPrimitives.ReadUInt16LittleEndian(data.Slice(offset));
    }

    public static short ReadInt16(byte[] data, int offset)
    {
        if (offset + 2 > data.Length)
            throw new ArgumentOutOfRangeException(nameof(offset));

        return BinaryPrimitives.ReadInt16LittleEndian(data.AsSpan(offset));
    }

    public static byte ReadByte(byte[] data, int offset)
    {
        if (offset >= data.Length)
            throw new ArgumentOutOfRangeException(nameof(offset));

        return data[offset];
    }

    public static void WriteUInt32(byte[] data, int offset, uint value)
    {
        if (offset + 4 > data.Length)
            throw new ArgumentOutOfRangeException(nameof(offset));

        BinaryPrimitives.WriteUInt32LittleEndian(data.AsSpan(offset), value);
    }

    public static void WriteUInt32(Span<byte> data, int offset, uint value)
    {
        if (offset + 4 > data.Length)
            throw new ArgumentOutOfRangeException(nameof(offset));

        BinaryPrimitives.WriteUInt32LittleEndian(data.Slice(offset), value);
    }

    public static void WriteInt32(byte[] data, int offset, int value)
    {
        if (offset + 4 > data.Length)
            throw new ArgumentOutOfRangeException(nameof(offset));

        BinaryPrimitives.WriteInt32LittleEndian(data.AsSpan(offset), value);
    }

    public static void WriteUInt16(byte[] data, int offset, ushort value)
    {
        if (offset + 2 > data.Length)
            throw new ArgumentOutOfRangeException(nameof(offset));

        BinaryPrimitives.WriteUInt16LittleEndian(data.AsSpan(offset), value);
    }

    public static void WriteInt16(byte[] data, int offset, short value)
    {
        if (offset + 2 > data.Length)
            throw new ArgumentOutOfRangeException(nameof(offset));

        BinaryPrimitives.WriteInt16LittleEndian(data.AsSpan(offset), value);
    }

    public static int WriteString(byte[] data, int offset, string value, int maxLength)
    {
        return WriteString((Span<byte>)data, offset, value, maxLength);
    }

    public static int WriteString(Span<byte> data, int offset, string value, int maxLength)
    {
        // Null or empty text writes only a terminator, and only when offset is inside the buffer;
        // the method reports 1 byte either way.
        if (string.IsNullOrEmpty(value))
        {
            if (offset < data.Length)
                data[offset] = 0;
            return 1;
        }

        byte[] stringBytes = Encoding.UTF8.GetBytes(value);
        // One byte of maxLength is kept for the terminator, so longer text is cut. For example,
        // "abcd" with maxLength 3 writes 'a', 'b', 0 and returns 3.
        int bytesToWrite = Math.Min(stringBytes.Length, maxLength - 1);

        // The check covers the text plus its terminator before anything is written.
        if (offset + bytesToWrite + 1 > data.Length)
            throw new ArgumentOutOfRangeException(nameof(offset));

        stringBytes.AsSpan(0, bytesToWrite).CopyTo(data.Slice(offset));
        data[offset + bytesToWrite] = 0;

        return bytesToWrite + 1;
    }

    /// <summary>
    /// Linear congruential generator: each Next multiplies the state, adds a constant and returns
    /// bits 16 to 30, giving a value from 0 to 32767.
    /// </summary>
    private class MsRandom
    {
        private long _seed;

        public MsRandom(int seed)
        {
            _seed = seed;
        }

        public int Next()
        {
            _seed = (_seed * 0x343FD + 0x269EC3);
            return (int)((_seed >> 16) & 0x7FFF);
        }
    }
}
