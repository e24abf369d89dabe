using System;
using System.Reactive;
using System.Reactive.Disposables;
using Avalonia;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using ReactiveUI;

namespace TalroRio.Horizon.Client.ViewModels.Tutorial;

/// <summary>
/// ViewModel for the guided tour tutorial overlay.
/// Manages the state of the tutorial UI including current step, navigation, and visibility.
/// </summary>
public class TutorialGuideViewModel : ViewModelBase
{
    private readonly ITutorialService _tutorialService;
    private bool _isVisible;
    private TutorialStep? _currentStep;
    private int _currentStepIndex;
    private int _totalSteps;
    private Rect _spotlightBounds;
    private bool _isSpotlightVisible;

    /// <summary>
    /// Gets or sets whether the tutorial overlay is visible.
    /// </summary>
    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    /// <summary>
    /// Gets or sets the current tutorial step.
    /// </summary>
    public TutorialStep? CurrentStep
    {
        get => _currentStep;
        set => this.RaiseAndSetIfChanged(ref _currentStep, value);
    }

    /// <summary>
    /// Gets or sets the current step index (0-based).
    /// </summary>
    public int CurrentStepIndex
    {
        get => _currentStepIndex;
        set => this.RaiseAndSetIfChanged(ref _currentStepIndex, value);
    }

    /// <summary>
    /// Gets or sets the total number of steps.
    /// </summary>
    public int TotalSteps
    {
        get => _totalSteps;
        set => this.RaiseAndSetIfChanged(ref _totalSteps, value);
    }

    /// <summary>
    /// Gets or sets the spotlight bounds (area to highlight).
    /// </summary>
    public Rect SpotlightBounds
    {
        get => _spotlightBounds;
        set => this.RaiseAndSetIfChanged(ref _spotlightBounds, value);
    }

    /// <summary>
    /// Gets or sets whether the spotlight should be visible.
    /// </summary>
    public bool IsSpotlightVisible
    {
        get => _isSpotlightVisible;
        set => this.RaiseAndSetIfChanged(ref _isSpotlightVisible, value);
    }

    /// <summary>
    /// Command to advance to the next step.
    /// </summary>
    public ReactiveCommand<Unit, Unit> NextCommand { get; }

    /// <summary>
    /// Command to go back to the previous step.
    /// </summary>
    public ReactiveCommand<Unit, Unit> PreviousCommand { get; }

    /// <summary>
    /// Command to skip the tutorial.
    /// </summary>
    public ReactiveCommand<Unit, Unit> SkipCommand { get; }

    /// <summary>
    /// The tutorial service outlives this view model, so its events hold a reference back here
    /// until Dispose removes the handlers.
    /// </summary>
    public TutorialGuideViewModel(ITutorialService tutorialService)
    {
        _tutorialService = tutorialService ?? throw new ArgumentNullException(nameof(tutorialService));
        // Read once at construction; later changes to the service's step list are not reflected
        // here.
        TotalSteps = _tutorialService.Steps.Count;

        // Initialize commands
        NextCommand = ReactiveCommand.Create(OnNext);
        PreviousCommand = ReactiveCommand.Create(OnPrevious);
        SkipCommand = ReactiveCommand.Create(OnSkip);

        // Subscribe to tutorial events
        _tutorialService.TutorialStarted += OnTutorialStarted;
        _tutorialService.TutorialCompleted += OnTutorialCompleted;
        _tutorialService.StepChanged += OnStepChanged;

        // Ensure we unsubscribe when disposed
        Disposables.Add(Disposable.Create(() =>
        {
            _tutorialService.TutorialStarted -= OnTutorialStarted;
            _tutorialService.TutorialCompleted -= OnTutorialCompleted;
            _tutorialService.StepChanged -= OnStepChanged;
        }));

        // Initialize state if tutorial is already active
        if (_tutorialService.IsTutorialActive)
        {
            IsVisible = true;
            CurrentStep = _tutorialService.CurrentStep;
            CurrentStepIndex = _tutorialService.CurrentStepIndex;
            UpdateSpotlightVisibility();
        }
    }

    /// <summary>
    /// Handles the Next button click.
    /// </summary>
    private void OnNext()
    {
        // Navigation only asks the service; the displayed step updates when the service raises
        // StepChanged.
        _tutorialService.NextStep();
    }

    /// <summary>
    /// Handles the Previous button click.
    /// </summary>
    private void OnPrevious()
    {
        _tutorialService.PreviousStep();
    }

    /// <summary>
    /// Handles the Skip button click.
    /// </summary>
    private void OnSkip()
    {
        _tutorialService.SkipTutorial();
    }

    /// <summary>
    /// Handles tutorial started event.
    /// </summary>
    private void OnTutorialStarted(object? sender, EventArgs e)
    {
        IsVisible = true;
        CurrentStep = _tutorialService.CurrentStep;
        CurrentStepIndex = _tutorialService.CurrentStepIndex;
        UpdateSpotlightVisibility();
    }

    /// <summary>
    /// Handles tutorial completed event.
    /// </summary>
    private void OnTutorialCompleted(object? sender, EventArgs e)
    {
        IsVisible = false;
        CurrentStep = null;
        // Minus one marks "no step" so no real index is shown after the tour ends.
        CurrentStepIndex = -1;
        IsSpotlightVisible = false;
    }

    /// <summary>
    /// Handles step changed event.
    /// </summary>
    private void OnStepChanged(object? sender, TutorialStepChangedEventArgs e)
    {
        // The step comes from the event arguments rather than the service, so the view shows the
        // step the event describes.
        CurrentStep = e.CurrentStep;
        CurrentStepIndex = e.CurrentStepIndex;
        UpdateSpotlightVisibility();
    }

    /// <summary>
    /// Updates spotlight visibility based on current step.
    /// </summary>
    private void UpdateSpotlightVisibility()
    {
        // Only show spotlight if the step has a target element
        IsSpotlightVisible = CurrentStep?.TargetElementName != null;
    }

    /// <summary>
    /// Updates the spotlight bounds (called by the view when positioning).
    /// </summary>
    public void UpdateSpotlightBounds(Rect bounds)
    {
        // Bounds are pushed by the view because only it knows where the target element sits on
        // screen.
        SpotlightBounds = bounds;
    }

    /// <summary>
    /// Starts the tutorial.
    /// </summary>
    public void StartTutorial()
    {
        _tutorialService.StartTutorial();
    }
}
