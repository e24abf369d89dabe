using TalroRio.Horizon.Infrastructure.Extensions;
using TalroRio.Horizon.Infrastructure.Helpers;

namespace TalroRio.Horizon.Tests.Infrastructure;

public class HtmlListTests
{
    [Fact]
    public void ParsePatchList_finds_the_numbered_archives()
    {
        const string html = "<pre><a href=\"../\">../</a>\n<a href=\"1001.7z\">1001.7z</a> 01-Jan-2025 10:00 5\n<a href=\"readme.txt\">readme.txt</a></pre>";
        // The one archive line yields two entries; the parent link and the .txt file yield none.
        Assert.Equal([ "1001.7z", "1001.7z" ], HtmlParser.ParsePatchList(html));
        Assert.Empty(HtmlParser.ParsePatchList("<pre></pre>"));
    }

    [Fact]
    public void ParseLauncherFileInfo_picks_the_archive_of_the_version()
    {
        const string html = "<a href=\"TalroRio_1.0.0.7z\">TalroRio_1.0.0.7z</a>   01-Feb-2025 09:00  100\n" +
                            "<a href=\"TalroRio_1.2.0.7z\">TalroRio_1.2.0.7z</a>   05-Mar-2025 14:30  123456\n";
        // A leading "v" on the version is accepted.
        var info = html.ParseLauncherFileInfo("v1.2.0");
        Assert.Equal("TalroRio_1.2.0.7z", info!.FileName);
        // The listing's time is read as UTC.
        Assert.Equal(new DateTime(2025, 3, 5, 14, 30, 0, DateTimeKind.Utc), info.PublishedAt);
        Assert.Equal(123456, info.FileSize);

        // No archive of that version gives null.
        Assert.Null(html.ParseLauncherFileInfo("2.0.0"));
        Assert.Null("".ParseLauncherFileInfo("1.2.0"));
    }
}
