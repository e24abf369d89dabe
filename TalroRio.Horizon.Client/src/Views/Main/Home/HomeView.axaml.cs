/*
 * Avalonia user control whose constructor just builds the layout declared in its XAML markup.
 */
using Avalonia.Controls;

namespace TalroRio.Horizon.Client.Views.Main.Home;

public partial class HomeView : UserControl
{
    public HomeView()
    {
        // Child controls declared in the markup do not exist until this call runs.
        InitializeComponent();
    }
}
