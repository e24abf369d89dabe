/*
 * Mutable snapshot of an installation's state: the current phase, progress overall and within that
 * phase, and the current file and operation.
 */
namespace TalroRio.Horizon.Domain.Interfaces;

public class InstallationProgress
{
    public InstallationPhase CurrentPhase { get; set; }
    public float OverallProgress { get; set; }
    public float PhaseProgress { get; set; }
    public string CurrentFile { get; set; } = string.Empty;
    public string Operation { get; set; } = string.Empty;
}
