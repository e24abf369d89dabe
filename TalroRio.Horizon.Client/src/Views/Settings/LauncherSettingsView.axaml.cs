/*
 * Avalonia user control whose constructor only loads its paired XAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TalroRio.Horizon.Client.Views.Settings;

public partial class LauncherSettingsView : UserControl
{
    public LauncherSettingsView()
    {
        InitializeComponent();
    }
}
