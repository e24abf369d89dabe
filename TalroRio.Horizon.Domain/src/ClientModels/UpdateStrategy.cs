/*
 * Lists four ways an update can be applied, from Manual to Automatic.
 */
namespace TalroRio.Horizon.Domain.ClientModels;

public enum UpdateStrategy
{
    Manual,
    OnClose,
    Prompt,
    Automatic
}
