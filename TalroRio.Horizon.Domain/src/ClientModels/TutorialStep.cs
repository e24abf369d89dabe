namespace TalroRio.Horizon.Domain.ClientModels;

/// <summary>
/// Represents a single step in the tutorial overlay.
/// </summary>
public record TutorialStep(
    int StepNumber,
    string TargetElementName,
    string Title,
    string Description,
    string IconKind,
    TutorialCardPosition PreferredPosition = TutorialCardPosition.Below
);

// A repeat of TutorialCardPosition.cs, which has CenterScreen too; kept out of the build.
#if TUTORIAL_STEP_OWN_POSITION
/// <summary>
/// Preferred position for the tutorial card relative to the target element.
/// </summary>
public enum TutorialCardPosition
{
    /// <summary>
    /// Below is the first member and the default PreferredPosition of a tutorial step.
    /// </summary>
    Below,
    Above,
    Left,
    Right
}
#endif
