namespace TalroRio.Horizon.Domain.ClientModels;

public class GameTypeItem : System.ComponentModel.INotifyPropertyChanged
{
    private bool _isActive;

    public string GameType { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string IconPath { get; set; } = string.Empty;
    public bool IsAvailable { get; set; } = true;
    /// <summary>
    /// Notifies, because the tab's highlight follows it after the item is shown.
    /// </summary>
    public bool IsActive
    {
        get => _isActive;
        set { _isActive = value; PropertyChanged?.Invoke(this, new(nameof(IsActive))); }
    }
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    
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
