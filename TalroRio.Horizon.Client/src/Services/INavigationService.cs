using TalroRio.Horizon.Client.ViewModels;

namespace TalroRio.Horizon.Client.Services;

/// <summary>
/// The main content area's page, with a back history.
/// </summary>
public interface INavigationService
{
    ViewModelBase CurrentView { get; }
    bool CanNavigateBack { get; }
    void NavigateTo(ViewModelBase viewModel);
    void NavigateBack();
}
