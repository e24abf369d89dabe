/*
 * Code-behind for an Avalonia splash screen window, whose constructor builds the window's content
 * from its paired markup file.
 */
using Avalonia.Controls;
using System.Diagnostics.CodeAnalysis;

namespace TalroRio.Horizon.Client.Views.Main;

public partial class SplashScreenWindowView : Window
{
    [SuppressMessage("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "AOT-safe XAML loader does not use reflection-based XAML binding.")]
    [SuppressMessage("AOT", "IL3050:Members annotated with RequiresDynamicCode", Justification = "AOT-safe XAML loader is used instead of runtime XamlLoader.")]
    public SplashScreenWindowView()
    {
        // Without this generated call the window shows no content from its markup.
        InitializeComponent();
    }
}
