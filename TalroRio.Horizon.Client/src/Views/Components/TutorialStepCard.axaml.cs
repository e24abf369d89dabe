/*
 * Shows one tutorial step in a card and reports the user's navigation choice to a host. The host
 * calls SetStep for each step and keeps the step position itself. Next, Back and Skip each raise
 * Completed with the matching action, and the host must call SetStep again to move on.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Lucide.Avalonia;
using TalroRio.Horizon.Domain.ClientModels;

namespace TalroRio.Horizon.Client.Views.Components;

/// <summary>
/// Card component for displaying a guided tutorial step.
/// </summary>
public partial class TutorialStepCard : UserControl
{
    /// <summary>
    /// Raised by all three buttons, not only on finishing; handlers read the chosen action from the
    /// event args.
    /// </summary>
    public event EventHandler<TutorialStepCardEventArgs>? Completed;

    public TutorialStepCard()
    {
        InitializeComponent();

        NextButton.Click += OnNextClick;
        BackButton.Click += OnBackClick;
        SkipButton.Click += OnSkipClick;
    }

    /// <summary>
    /// Updates the card with the current step information.
    /// </summary>
    public void SetStep(TutorialStep step, int currentIndex, int totalSteps)
    {
        TitleText.Text = step.Title;
        DescriptionText.Text = step.Description;
        StepIndicator.Text = $"Step {step.StepNumber} of {totalSteps}";

        // Index is zero-based, so index 2 of 5 steps gives (2+1)/5*100 = 60, and the last step
        // reaches 100.
        var progress = (double)(currentIndex + 1) / totalSteps * 100;
        StepProgress.Value = progress;

        // Set icon  
        if (Enum.TryParse<LucideIconKind>(step.IconKind, out var iconKind))
        {
            // An IconKind that names no LucideIconKind member leaves the previous icon in place.
            StepIcon.Kind = iconKind;
        }

        // Hide back button on first step
        BackButton.IsVisible = currentIndex > 0;

        // Finish still raises the Next action.
        var isLast = currentIndex == totalSteps - 1;
        NextButtonText.Text = isLast ? "Finish" : "Next";
        NextButtonIcon.Kind = isLast ? LucideIconKind.Check : LucideIconKind.ArrowRight;
    }

    private void OnNextClick(object? sender, RoutedEventArgs e)
    {
        Completed?.Invoke(this, new TutorialStepCardEventArgs(TutorialNavigationAction.Next));
    }

    private void OnBackClick(object? sender, RoutedEventArgs e)
    {
        Completed?.Invoke(this, new TutorialStepCardEventArgs(TutorialNavigationAction.Previous));
    }

    private void OnSkipClick(object? sender, RoutedEventArgs e)
    {
        Completed?.Invoke(this, new TutorialStepCardEventArgs(TutorialNavigationAction.Skip));
    }

    /// <summary>
    /// Focuses the next button for keyboard accessibility.
    /// </summary>
    public void FocusNextButton()
    {
        NextButton.Focus();
    }
}
