using TalroRio.Horizon.Client.ViewModels;

namespace TalroRio.Horizon.Client.Services;

/// <summary>
/// The page shown inside the settings area.
/// </summary>
public interface ISettingsNavigationService
{
    ViewModelBase? CurrentSettingsView { get; }
    void NavigateToSettingsView(ViewModelBase viewModel);
}
