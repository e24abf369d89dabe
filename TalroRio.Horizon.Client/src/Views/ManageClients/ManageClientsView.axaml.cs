/*
 * Avalonia user control whose constructor builds its XAML-declared layout.
 */
using Avalonia.Controls;

namespace TalroRio.Horizon.Client.Views.ManageClients;

public partial class ManageClientsView : UserControl
{
    public ManageClientsView()
    {
        // Named child controls stay unset until this call runs.
        InitializeComponent();
    }
}
