namespace TalroRio.Horizon.Domain.ClientModels;

/// <summary>
/// Represents an effect entry in the 3DEffect.ini file
/// The Key is the effect section name (numeric ID with optional suffix, e.g., "2000" or "3255BO")
/// </summary>
public class EffectInfo
{
    /// <summary>
    /// The effect section name (e.g., "2000" or "3255BO")
    /// This is the identifier within the [Effect] section and cannot be changed
    /// </summary>
    public required string SectionName { get; init; }
}
