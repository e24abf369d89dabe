/*
 * Avalonia user control whose constructor only builds its interface from the paired XAML markup.
 */
using Avalonia.Controls;

#pragma warning disable CS8618

namespace TalroRio.Horizon.Client.Views.Settings
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
