/*
 * Empty view model that only inherits ViewModelBase and adds no members.
 */
namespace TalroRio.Horizon.Client.ViewModels.Main;

public class MainLogoViewModel : ViewModelBase
{
    
}
