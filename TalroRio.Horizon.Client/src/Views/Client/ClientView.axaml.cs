/*
 * Hides the flyout on the ClientSelect control's optional button whenever a ClientViewModel
 * assigned as this view's data context raises its close request.
 */
using Avalonia.Controls;
using TalroRio.Horizon.Client.ViewModels.Client;

namespace TalroRio.Horizon.Client.Views.Client;

public partial class ClientView : UserControl
{
    public ClientView()
    {
        InitializeComponent();

        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object? sender, System.EventArgs e)
    {
        if (DataContext is ClientViewModel vm)
        {
            vm.RequestCloseFlyout += OnRequestCloseFlyout;
        }
    }

    private void OnRequestCloseFlyout()
    {
        // Does nothing when that content is not a Flyout.
        if (ClientSelect.OptionalButton1FlyoutContent is Flyout flyout)
        {
            flyout.Hide();
        }
    }
}
