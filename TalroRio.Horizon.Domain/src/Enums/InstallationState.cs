/*
 * Five installation states, where NotStarted is zero and so is the default for any unset field.
 */
namespace TalroRio.Horizon.Domain.Enums;

public enum InstallationState
{
    NotStarted,
    Installing,
    Cancelled,
    Completed,
    Failed
}
