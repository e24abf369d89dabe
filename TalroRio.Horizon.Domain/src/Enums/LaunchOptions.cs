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
    Authorized,

    /// <summary>
    /// Quick start: the client gets "qs &lt;username&gt; &lt;key&gt; &lt;proxy id&gt;".
    /// </summary>
    QuickStart,

    /// <summary>
    /// Quick login: as QuickStart, plus a character name ("qln ... 0 &lt;character&gt;").
    /// </summary>
    QuickLogin
}
