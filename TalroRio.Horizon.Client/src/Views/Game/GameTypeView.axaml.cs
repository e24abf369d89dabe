/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
namespace TalroRio.Horizon.Client.Views.Game;
public partial class GameTypeView : UserControl
{
    public GameTypeView()
    {
        InitializeComponent();
    }
}
