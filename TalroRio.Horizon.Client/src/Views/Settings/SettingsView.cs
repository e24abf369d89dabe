/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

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
