using Avalonia.Controls;

namespace TalroRio.Horizon.Client.Views.ManageAccounts;

public partial class ManageAccountsView : UserControl
{
    public ManageAccountsView()
    {
        InitializeComponent();
    }
}
