using System.Buffers.Binary;
using System.Text;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Infrastructure.Helpers;
using TalroRio.Horizon.Infrastructure.Services;

namespace TalroRio.Horizon.Tests.Infrastructure;

public class BinaryFormatTests
{
    /// <summary>A 3DEffect record: 32-byte name, Int16 amount, 66-byte header, amount × 16 bytes.</summary>
    private static Dbc3DEffectRecord Record(string name, short amount, byte fill)
    {
        // For example, amount 2 gives 66 + 2 × 16 = 98 bytes.
        var bytes = new byte[66 + amount * 16];
        // Fills from byte 34 on, leaving the 32-byte name and the Int16 amount at bytes 32–33 to
        // be written below.
        Array.Fill(bytes, fill, 34, bytes.Length - 34);
        Encoding.ASCII.GetBytes(name).CopyTo(bytes, 0);
        BinaryPrimitives.WriteInt16LittleEndian(bytes.AsSpan(32), amount);
        return new Dbc3DEffectRecord { Name = name, Amount = amount, RawBytes = bytes };
    }

    [Fact]
    public async Task DatFileService_reads_itemtype_dat_scrambled_with_DatCrypto()
    {
        var client = TempDirs.New();
        Directory.CreateDirectory(Path.Combine(client, "ini"));
        // Header count says 2, but only one full 220-byte record follows: the partial tail is left out.
        var plain = new byte[4 + 220 + 100];
        DatCrypto.WriteUInt32(plain, 0, 2);
        DatCrypto.WriteUInt32(plain, 4, 410001);
        DatCrypto.WriteString(plain, 8, "Blade", 32);
        DatCrypto.EncryptFile(Path.Combine(client, "ini", "itemtype.dat"), plain);
        // The file on disk must differ from the plain bytes, so the read has to undo the
        // scrambling.
        Assert.NotEqual(plain, File.ReadAllBytes(Path.Combine(client, "ini", "itemtype.dat")));

        var service = new DatFileService(new NullLog());
        var item = Assert.Single(await service.ReadItemTypesAsync(client));
        Assert.Equal((410001u, "Blade"), (item.Id, item.Name));
        // Only itemtype.dat exists, which is not enough for DatFilesExist.
        Assert.False(service.DatFilesExist(client));
        // A missing magic file gives an empty list rather than an exception.
        Assert.Empty(await service.ReadMagicTypesAsync(client));
        Assert.Empty(DatCrypto.Decrypt([]));
    }

    [Fact]
    public void Dbc3DEffectParser_round_trips_and_rejects_bad_headers()
    {
        var parser = new Dbc3DEffectParser();
        var bytes = parser.Serialize([ Record("Star1", 2, 7), Record("Bolt", 0, 0) ]);
        Assert.Equal("EFFE", Encoding.ASCII.GetString(bytes, 0, 4));

        var records = parser.Parse(bytes);
        Assert.Equal([ "Star1", "Bolt" ], records.Select(r => r.Name));
        Assert.Equal(2, records[0].Amount);
        // Serializing the parsed records gives back identical bytes, so nothing of a record is
        // lost in parsing.
        Assert.Equal(bytes, parser.Serialize(records));

        // A record with an empty name ends the table.
        Assert.Single(parser.Parse(parser.Serialize([ Record("A", 0, 0), Record("", 0, 0), Record("C", 0, 0) ])));
        // Too short to hold the four-byte tag.
        Assert.Throws<InvalidDataException>(() => parser.Parse("EFF"u8.ToArray()));
        // Long enough, but the tag is not EFFE.
        Assert.Throws<InvalidDataException>(() => parser.Parse("WDBX\0\0\0\0"u8.ToArray()));
        Assert.Throws<FileNotFoundException>(() => parser.ParseFile(Path.Combine(TempDirs.New(), "3DEffect.dbc")));
    }

    [Fact]
    public void WdbEffectsService_deletes_and_restores_effects_inside_the_EFFE_slot()
    {
        var parser = new Dbc3DEffectParser();
        var client = TempDirs.New();
        Directory.CreateDirectory(Path.Combine(client, "ini"));
        // 16-byte header, the EFFE table, zero padding, then the next section.
        var wdb = "BDMG"u8.ToArray().Concat(Enumerable.Repeat((byte)1, 12))
            .Concat(parser.Serialize([ Record("A", 1, 5), Record("B", 2, 6) ]))
            .Concat(new byte[20]).Concat(Enumerable.Repeat((byte)0xFF, 8)).ToArray();
        var live = Path.Combine(client, "ini", "c3.wdb");
        File.WriteAllBytes(live, wdb);
        // The state service is never reached here; any call on it would return null.
        var service = new WdbEffectsService(parser, Unused<IStateService>.Create(), new NullLog());

        Assert.Equal(0, service.DeleteEffects([ "B" ], client)); // no backup yet: nothing is changed
        Assert.Equal(wdb, File.ReadAllBytes(live));

        Assert.True(service.EnsureBackup(client));
        // Names match in any case; a name with no record is not counted.
        Assert.Equal(1, service.DeleteEffects([ "b", "missing" ], client));
        Assert.Equal([ "A" ], service.GetCurrentRecordNames(client));
        Assert.Equal([ "A", "B" ], service.GetBackupRecordNames(client));
        var edited = File.ReadAllBytes(live);
        // Deleting keeps the file length, and the section after the EFFE slot is left untouched.
        Assert.Equal(wdb.Length, edited.Length);
        Assert.Equal(wdb[^8..], edited[^8..]);

        Assert.Equal(1, service.RestoreEffects([ "B" ], client));
        // Restoring from the backup gives back the original bytes exactly.
        Assert.Equal(wdb, File.ReadAllBytes(live));

        var other = TempDirs.New();
        Directory.CreateDirectory(Path.Combine(other, "ini"));
        File.WriteAllBytes(Path.Combine(other, "ini", "c3.wdb"), new byte[64]);
        Assert.Empty(service.GetCurrentRecordNames(other)); // no EFFE table in the file
    }
}
