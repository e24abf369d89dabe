/*
 * Code-behind for a news view. When the control loads, it asks its NewsViewModel to start loading
 * if needed. Pressing the news link opens a fixed web address with the system's default handler,
 * picking the launcher by operating system. Any exception while opening the link is caught and
 * ignored, so the view is unaffected.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using TalroRio.Horizon.Client.ViewModels.News;

namespace TalroRio.Horizon.Client.Views.News;

public partial class NewsView : UserControl
{
    public NewsView()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);

        // With any other or a null DataContext, nothing is loaded here.
        if (DataContext is NewsViewModel vm)
        {
            vm.BeginLoadIfNeeded();
        }
    }

    private void OnNewsLinkPressed(object? sender, PointerPressedEventArgs e)
    {
        try
        {
            OpenUrl("https://news-portal.example/news");
        }
        catch
        {
        }
    }

    private static void OpenUrl(string url)
    {
        try
        {
            // Windows opens the address through the shell, Linux through xdg-open and macOS
            // through open. On any other platform no process starts.
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url)
                {
                    UseShellExecute = true
                });
            }
            else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
            {
                System.Diagnostics.Process.Start("xdg-open", url);
            }
            else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
            {
                System.Diagnostics.Process.Start("open", url);
            }
        }
        catch
        {
        }
    }
}
