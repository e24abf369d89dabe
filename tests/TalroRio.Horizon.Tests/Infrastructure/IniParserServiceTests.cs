using TalroRio.Horizon.Infrastructure.Services;

namespace TalroRio.Horizon.Tests.Infrastructure;

public class IniParserServiceTests
{
    /// <summary>
    /// Covers a ";;;" comment, a padded section name, a repeated Width, a tab-indented key and a
    /// value that itself holds "=".
    /// </summary>
    private const string Text = ";;; tuning\nVersion = 2\n[ Resolution ]\n  Width =  800 \nWidth=1024\nHeight = 768\n\tNote = a = b\n[bgMusic]\nVolume=50\n";

    [Fact]
    public void Parses_trimmed_taking_the_last_of_duplicate_keys_writes_and_reads_back_with_a_backup()
    {
        var dir = TempDirs.New();
        var path = Path.Combine(dir, "GameSetUp.ini");
        File.WriteAllText(path, Text);
        var parser = new IniParserService(';');

        var doc = parser.ParseFile(path);
        Assert.Equal("2", doc.GetGlobalValue("Version"));
        // Section names are looked up in any case.
        Assert.Equal(768, doc.GetSection("resolution")!.GetIntValue("Height"));
        // Width keeps the position of its first line although its value comes from the last.
        Assert.Equal("Width", doc.Sections["Resolution"].Keys.Keys.First());
        // Only the first "=" splits the key from the value.
        Assert.Equal(("1024", "a = b"), (doc.GetValue("Resolution", "Width"), doc.GetValue("Resolution", "Note")));

        doc.GetOrCreateSection("Resolution").SetValue("Width", "1280");
        doc.RemoveSection("bgMusic");
        parser.WriteToFile(doc, path, backup: true);

        // The backup takes the .bak extension in the same folder and holds the text before the
        // write.
        Assert.Equal(Text, File.ReadAllText(Path.Combine(dir, "GameSetUp.bak")));
        Assert.True(parser.TryParseFile(path, out var again));
        Assert.Equal("1280", again!.GetValue("Resolution", "Width"));
        Assert.Equal("2", again.GetGlobalValue("Version"));
        Assert.False(again.HasSection("bgMusic"));
        // The comment is written back with a single marker.
        Assert.StartsWith("; tuning\n", File.ReadAllText(path));
    }

    [Fact]
    public void Strict_parser_rejects_bad_lines_and_duplicate_sections_the_tolerant_one_skips_them()
    {
        const string bad = "[A]\nx=1\nnot a pair\n[A]\nx=2\n[B]\ny=3\n";
        var strict = new IniParserService(';');
        Assert.Throws<InvalidDataException>(() => strict.Parse(bad));
        Assert.Throws<InvalidDataException>(() => strict.Parse("[A]\n[A]\n"));
        // With the second argument false, a repeated key throws.
        Assert.Throws<InvalidDataException>(() => new IniParserService(';', false).Parse("[A]\nx=1\nx=2\n"));
        Assert.Throws<InvalidDataException>(() => strict.Parse("=1\n"));
        // Whitespace-only input is an ArgumentException, not InvalidDataException; TryParse
        // returns false for it.
        Assert.Throws<ArgumentException>(() => strict.Parse(" \n"));
        Assert.False(strict.TryParse("   ", out _));
        Assert.False(strict.TryParseFile(Path.Combine(TempDirs.New(), "missing.ini"), out _));

        var tolerant = new IniParserService(';', true, false, true, true, new NullLog());
        var doc = tolerant.Parse(bad);
        // The repeated [A] is skipped, so x keeps its first value.
        Assert.Equal("1", doc.GetValue("A", "x"));
        Assert.Equal("3", doc.GetValue("B", "y"));
    }
}
