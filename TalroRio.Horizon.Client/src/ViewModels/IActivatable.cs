namespace TalroRio.Horizon.Client.ViewModels;

/// <summary>
/// A page that refreshes itself each time navigation shows it.
/// </summary>
public interface IActivatable
{
    void OnActivated();
}
