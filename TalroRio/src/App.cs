using System.Runtime.InteropServices;
using System.Windows;
using TalroRio.Core;

namespace TalroRio
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        [DllImport("kernel32")]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll")]
        private static extern bool FreeConsole();

        // Before the window's tasks run: the client sits in the launcher's folder, ServerConfig.json names the servers.
        private void App_Startup(object sender, StartupEventArgs e)
        {
            Settings.ClientPath = Environment.CurrentDirectory + "\\";
            Settings.GetServerConfig();
            Settings.Address = Settings.ServerConfig?.Address;
        }

    }
}
