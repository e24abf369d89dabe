/*
 * Keeps one current view model for the shell plus a stack of earlier ones: forward navigation
 * pushes the view being left, and back navigation pops. CurrentView raises ReactiveUI change
 * notifications. Both directions call OnActivated on view models that implement IActivatable.
 */
using System.Collections.Generic;
using TalroRio.Horizon.Client.ViewModels;
using ReactiveUI;

namespace TalroRio.Horizon.Client.Services;

public class NavigationService : ReactiveObject, INavigationService
{
    /// <summary>
    /// The most recent view is on top. When the stack is empty, NavigateBack does nothing.
    /// </summary>
    private readonly Stack<ViewModelBase> _navigationHistory = new();

    /// <summary>
    /// Starts as a bare ViewModelBase so CurrentView is not null before the first NavigateTo.
    /// NavigateTo never pushes that placeholder.
    /// </summary>
    private ViewModelBase _currentView = new ViewModelBase();

    public ViewModelBase CurrentView
    {
        get => _currentView;
        private set => this.RaiseAndSetIfChanged(ref _currentView, value);
    }

    public bool CanNavigateBack => _navigationHistory.Count > 0;

    public void NavigateTo(ViewModelBase viewModel)
    {
        // Don't add current view if it's the initial ViewModelBase placeholder.
        if (_currentView != null && _currentView.GetType() != typeof(ViewModelBase))
        {
            _navigationHistory.Push(_currentView);
        }

        CurrentView = viewModel;

        // Call OnActivated if the ViewModel implements IActivatable
        if (viewModel is IActivatable activatable)
            activatable.OnActivated();
    }

    public void NavigateBack()
    {
        if (_navigationHistory.Count > 0)
        {
            var previousView = _navigationHistory.Pop();
            // The view being left is dropped, not pushed, so repeated back steps walk down the
            // stack one entry at a time.
            CurrentView = previousView;

            if (previousView is IActivatable activatable)
                activatable.OnActivated();
        }
    }
}
