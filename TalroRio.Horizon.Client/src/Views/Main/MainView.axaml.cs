/*
 * Avalonia user control code-behind whose constructor only loads its markup layout.
 */
using Avalonia.Controls;

namespace TalroRio.Horizon.Client.Views.Main;

public partial class MainView : UserControl
{
    public MainView()
    {
        InitializeComponent();
    }
}
