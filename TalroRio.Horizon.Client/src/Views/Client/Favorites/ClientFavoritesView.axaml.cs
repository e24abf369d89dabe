/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace TalroRio.Horizon.Client.Views.Client.Favorites;

public partial class ClientFavoritesView : UserControl
{
    public ClientFavoritesView()
    {
        InitializeComponent();
    }
}
