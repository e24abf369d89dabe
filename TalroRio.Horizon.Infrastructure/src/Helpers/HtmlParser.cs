/*
 * Pulls patch archive names made of one to four digits followed by .7z out of HTML text, in order
 * of appearance, duplicates included.
 */
using System.Text.RegularExpressions;

namespace TalroRio.Horizon.Infrastructure.Helpers;

public static partial class HtmlParser
{

    [GeneratedRegex(@"\d{1,4}\.7z", RegexOptions.Multiline | RegexOptions.Compiled)]
    private static partial Regex PatchNameRegex();

    private static readonly Regex filePattern = PatchNameRegex();

    public static List<string> ParsePatchList(string html)
    {
        // The pattern is unanchored, so "12345.7z" yields "2345.7z".
        var matches = filePattern.Matches(html);
        var result = new List<string>();

        // Convert matches to list
        result.AddRange(matches.Select(m => m.Value));

        return result;
    }
}
