using TalroRio.Horizon.Domain.ClientModels;
using System;

namespace TalroRio.Horizon.Domain.Interfaces;

/// <summary>
/// Provides information about a tutorial step change.
/// </summary>
public class TutorialStepChangedEventArgs : EventArgs
{
    /// <summary>
    /// Gets the current tutorial step.
    /// </summary>
    public TutorialStep CurrentStep { get; }

    /// <summary>
    /// Gets the index of the current step (0-based).
    /// </summary>
    public int CurrentStepIndex { get; }

    /// <summary>
    /// Gets the total number of steps in the tutorial.
    /// </summary>
    public int TotalSteps { get; }

    /// <summary>
    /// Index is 0-based while TotalSteps is a count, so the last step has CurrentStepIndex equal to
    /// TotalSteps minus one; nothing here checks the range.
    /// </summary>
    public TutorialStepChangedEventArgs(TutorialStep currentStep, int currentStepIndex, int totalSteps)
    {
        CurrentStep = currentStep;
        CurrentStepIndex = currentStepIndex;
        TotalSteps = totalSteps;
    }
}
