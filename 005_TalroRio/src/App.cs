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

    }
}
