/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace TalroRio.Horizon.Client.Views.Route
{
    public partial class RouteView : UserControl
    {
        public RouteView()
        {
            InitializeComponent();
        }
        
    }
}
