using System;

namespace TalroRio.Horizon.Client.Views.Components;

/// <summary>
/// Event payload describing a tutorial card action triggered from the client UI.
/// </summary>
/// <param name="action">Requested tutorial navigation action.</param>
public class TutorialStepCardEventArgs(TutorialNavigationAction action) : EventArgs
{
    /// <summary>
    /// Read-only and set once at construction, so every handler of one event sees the same action.
    /// </summary>
    public TutorialNavigationAction Action { get; } = action;
}
