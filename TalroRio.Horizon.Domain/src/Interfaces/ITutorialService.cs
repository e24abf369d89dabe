/*
 * Runs a step-based tutorial. StartTutorial begins it, NextStep and PreviousStep move through
 * Steps, and SkipTutorial or CompleteTutorial ends it. CurrentStep is nullable, and
 * CurrentStepIndex gives its position. Events report when a step changes, when the tutorial starts
 * and when it completes. ShouldShowTutorialAsync and ResetTutorialAsync decide whether it shows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TalroRio.Horizon.Domain.ClientModels;

namespace TalroRio.Horizon.Domain.Interfaces;

/// <summary>
/// Service for running the guided tutorial.
/// </summary>
public interface ITutorialService
{
    bool IsTutorialActive { get; }
    TutorialStep? CurrentStep { get; }
    IReadOnlyList<TutorialStep> Steps { get; }
    int CurrentStepIndex { get; }

    event EventHandler<TutorialStepChangedEventArgs>? StepChanged;
    event EventHandler? TutorialStarted;
    event EventHandler? TutorialCompleted;

    void StartTutorial();
    void NextStep();
    void PreviousStep();
    void SkipTutorial();
    void CompleteTutorial();
    Task<bool> ShouldShowTutorialAsync();
    Task ResetTutorialAsync();
}
