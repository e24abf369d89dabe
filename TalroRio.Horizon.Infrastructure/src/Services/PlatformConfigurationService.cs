using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using TalroRio.Horizon.Domain.Interfaces;

namespace TalroRio.Horizon.Infrastructure.Services;

/// <summary>
/// Registers this launcher as the handler of primal:// links the way Linux desktops take it: an
/// xdg .desktop entry with MimeType=x-scheme-handler/primal in the user's applications folder
/// ($XDG_DATA_HOME/applications, ~/.local/share/applications), made the default with xdg-mime.
/// Other systems are left as they are.
/// </summary>
public class PlatformConfigurationService(ILoggingService logger) : IPlatformConfigurationService
{
    private const string DesktopFileName = "talrorio-primal.desktop";

    private static string DesktopFilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "applications", DesktopFileName);

    /// <summary>
    /// True when the entry on disk is the one this program would write, so a moved program is
    /// registered again.
    /// </summary>
    public bool IsConfigured()
        => !OperatingSystem.IsLinux()
           || ( File.Exists(DesktopFilePath) && File.ReadAllText(DesktopFilePath) == DesktopEntry() );

    public bool Configure()
    {
        if (!OperatingSystem.IsLinux())
            return false;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DesktopFilePath)!);
            File.WriteAllText(DesktopFilePath, DesktopEntry());
            using var xdgMime = Process.Start(new ProcessStartInfo("xdg-mime", $"default {DesktopFileName} x-scheme-handler/primal")
            {
                UseShellExecute = false
            });
            xdgMime?.WaitForExit(10000);
            logger.LogInfo("PLATFORM", "Registered the primal:// link handler: " + DesktopFilePath);
            return xdgMime?.ExitCode == 0;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or Win32Exception or InvalidOperationException)
        {
            logger.LogWarning("PLATFORM", "Could not register the primal:// link handler: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Started through the dotnet host, the entry names the host and the program's dll.
    /// </summary>
    private static string DesktopEntry()
    {
        var process = Environment.ProcessPath ?? "dotnet";
        var exec = Path.GetFileNameWithoutExtension(process) == "dotnet"
            ? $"{Quote(process)} {Quote(Assembly.GetEntryAssembly()?.Location ?? "")}"
            : Quote(process);
        return "[Desktop Entry]\nType=Application\nName=TalroRio Launcher\n" +
               $"Exec={exec} %u\nTerminal=false\nNoDisplay=true\nMimeType=x-scheme-handler/primal;\n";
    }

    /// <summary>
    /// xdg-open without a desktop runs the Exec line's first word as it stands, quotes and all, so
    /// only a path with a space is quoted.
    /// </summary>
    private static string Quote(string path) => path.Contains(' ') ? $"\"{path}\"" : path;
}
