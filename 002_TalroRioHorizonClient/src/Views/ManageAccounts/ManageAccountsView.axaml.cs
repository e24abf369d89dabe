using Avalonia.Controls;
using System.CodeDom.Compiler;

namespace TalroRio.Horizon.Client.Views.ManageAccounts;

public class ManageAccountsView : UserControl
{
    public ManageAccountsView()
    {
        InitializeComponent();
    }

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.5.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
    }
}
