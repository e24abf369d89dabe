namespace TalroRio.Horizon.Domain.Enums;

/// <summary>
/// Specifies the method used to launch the game client.
/// </summary>
public enum LaunchOptions
{
    /// <summary>
    /// Launches the client directly without any login credentials.
    /// </summary>
    Direct,

    /// <summary>
    /// Launches the client with authenticated login using credentials.
    /// </summary>
    Authorized
}
