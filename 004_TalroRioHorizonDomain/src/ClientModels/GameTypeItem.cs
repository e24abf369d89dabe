namespace TalroRio.Horizon.Domain.ClientModels;

public class GameTypeItem
{
    public string GameType { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string IconPath { get; set; } = string.Empty;
    public bool IsAvailable { get; set; } = true;
    public bool IsActive { get; set; } = false;
    
    /// <summary>
    /// Gets the appropriate icon resource path for a given game type.
    /// </summary>
    /// <param name="gameType">The game type identifier (e.g., "conquer", "classic", "modern").</param>
    /// <returns>The resource path for the corresponding icon.</returns>
    public static string GetIconPath(string? gameType)
    {
        // Null input goes to the default arm; "conquer" shares the classic icon, and "beta"
        // currently maps to the same unknown icon as the fallback.
        return gameType?.ToLower() switch
        {
            "conquer" or "classic" => "avares://TalroRio.Horizon.Client/Assets/Icons/ClassicIcon.png",
            "modern" => "avares://TalroRio.Horizon.Client/Assets/Icons/ModernIcon.png",
            "beta" => "avares://TalroRio.Horizon.Client/Assets/Icons/UnknownIcon.png",
            _ => "avares://TalroRio.Horizon.Client/Assets/Icons/UnknownIcon.png"
        };
    }
}
