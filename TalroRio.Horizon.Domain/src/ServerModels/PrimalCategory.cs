/*
 * Immutable pair of a category name and its version.
 */
namespace TalroRio.Horizon.Domain.ServerModels;

public class PrimalCategory(string category, string version)
{
    public string Category { get; init; } = category;
    public string Version { get; init; } = version;
}
