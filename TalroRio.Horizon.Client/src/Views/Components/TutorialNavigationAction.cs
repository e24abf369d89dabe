namespace TalroRio.Horizon.Client.Views.Components;

/// <summary>
/// The button a tutorial step card was left by.
/// </summary>
public enum TutorialNavigationAction
{
    Next,
    Previous,
    Skip
}
