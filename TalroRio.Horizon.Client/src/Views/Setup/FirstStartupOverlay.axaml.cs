/*
 * Avalonia user control whose constructor builds its content from the paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TalroRio.Horizon.Client.Views.Setup;

public partial class FirstStartupOverlay : UserControl
{
public FirstStartupOverlay()
{
InitializeComponent();
}
}
