namespace TalroRio.Horizon.Domain.Interfaces;

/// <summary>
/// Phases of a client installation.
/// </summary>
public enum InstallationPhase
{
    /// <summary>
    /// Completed is the last phase, reached after Moving.
    /// </summary>
    Downloading,
    Extracting,
    Moving,
    Completed
}
