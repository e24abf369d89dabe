/*
 * Holds the view model shown in the settings pane. Navigating just replaces it, with no history,
 * and raises a ReactiveUI change notification. It stays null until the first call.
 */
using TalroRio.Horizon.Client.ViewModels;
using ReactiveUI;

namespace TalroRio.Horizon.Client.Services;

public class SettingsNavigationService : ReactiveObject, ISettingsNavigationService
{
    private ViewModelBase? _currentSettingsView;

    public ViewModelBase? CurrentSettingsView
    {
        get => _currentSettingsView;
        private set => this.RaiseAndSetIfChanged(ref _currentSettingsView, value);
    }

    public void NavigateToSettingsView(ViewModelBase viewModel)
    {
        CurrentSettingsView = viewModel;
    }
}
