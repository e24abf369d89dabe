/*
 * Carries a launch attempt's outcome as a status, with an optional message, available patch id and
 * current version.
 */
namespace TalroRio.Horizon.Domain.ClientModels;

public record LaunchResult(
    LaunchStatus Status,
    string? Message = null,
    int? PatchIdAvailable = null,
    int? CurrentVersion = null);

public enum LaunchStatus
{
    Success,
    UpdateRequired,
    Cancelled,
    Error
}
