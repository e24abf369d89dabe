/*
 * The two answers to an update prompt, where UpdateNow is zero and so is the default.
 */
namespace TalroRio.Horizon.Domain.Enums;
public enum UpdatePromptChoice
{
    UpdateNow,
    Cancel
}
