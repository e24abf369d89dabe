using System.Text.RegularExpressions;

namespace TalroRio.Horizon.Domain.ClientModels;

public partial class ShadowInfo
{
    public required string Name { get; init; }

    /// <summary>
    /// Display name extracted from bracketed content in Name.
    /// For example, "shadow_1_3072[Normal-Elfheart]" returns "Normal-Elfheart".
    /// If no brackets are found, returns the original Name.
    /// </summary>
    public string DisplayName => ExtractDisplayName(Name);

    public required string PreviewPath { get; init; }

    public bool IsActive { get; set; }

    /// <summary>
    /// Null or empty names come back unchanged, and so does a name without a bracket pair.
    /// </summary>
    private static string ExtractDisplayName(string fullName)
    {
        if (string.IsNullOrEmpty(fullName))
        {
            return fullName;
        }

        var match = BracketRegex().Match(fullName);

        if (!match.Success)
        {
            return fullName;
        }

        // Only the first bracketed group is used, so "a[X]b[Y]" yields "X".
        return match.Groups[1].Value;
    }

    /// <summary>
    /// Empty brackets "[]" do not match, because at least one character is required between them.
    /// </summary>
    [GeneratedRegex(@"\[([^\]]+)\]")]
    private static partial Regex BracketRegex();
}
