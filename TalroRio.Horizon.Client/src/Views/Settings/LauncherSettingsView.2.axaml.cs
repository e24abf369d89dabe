/*
 * Loads the view's markup when constructed and keeps a template that shows each item as text bound
 * to its DisplayName.
 */
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using TalroRio.Horizon.Client.Services.Settings;

namespace TalroRio.Horizon.Client.Views.Settings;

public partial class LauncherSettingsView : UserControl
{
    /// <summary>
    /// Static, so every view instance shares this one template.
    /// </summary>
    private static readonly FuncDataTemplate<object> DisplayNameItemTemplate = new((_, _) => new TextBlock
    {
        [!TextBlock.TextProperty] = new Binding("DisplayName")
    });

    public LauncherSettingsView()
    {
        InitializeComponent();
    }
}
