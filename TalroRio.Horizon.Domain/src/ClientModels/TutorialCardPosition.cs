/*
 * Lists the six places where a tutorial card can be shown.
 */
namespace TalroRio.Horizon.Domain.ClientModels;

public enum TutorialCardPosition
{
    Below,
    Above,
    Left,
    Right,
    CenterScreen,
    TopLeft
}
