using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Principal;
using TalroRio.Horizon.Domain.Interfaces;

namespace TalroRio.Horizon.Infrastructure.Services;

/// <summary>
/// Cross-platform implementation for administrator privilege detection and elevation.
/// Supports Windows (UAC), Linux (pkexec/sudo), and macOS (authorization).
/// </summary>
public class AdministratorService : IAdministratorService
{
    /// <summary>
    /// P/Invoke declaration for Linux geteuid function.
    /// </summary>
    /// <returns>Effective user ID of the current process</returns>
    [DllImport("libc", SetLastError = true)]
    private static extern int geteuid();

    /// <summary>
    /// Checks if the current process is running with administrator privileges.
    /// Platform-specific implementation using the most reliable method for each OS.
    /// </summary>
    /// <returns>True if running as administrator/root, false otherwise</returns>
    public bool IsRunningAsAdministrator()
    {
        // Windows asks the security token whether the process is elevated. Elsewhere a process
        // counts as elevated if the user name is root or the effective user ID is 0. Because
        // GetEuid returns -1 on failure, an error never reads as root.
        if (OperatingSystem.IsWindows())
        {
            // On Windows, only process role matters - check if currently elevated
            return IsRunningAsAdministratorWindows();
        }

        // On Linux/macOS, check effective user ID using system call
        // This will return true only if actually running with root privileges
        return Environment.UserName == "root" || GetEuid() == 0;
    }

    /// <summary>
    /// Checks if the current user has administrator privileges (can be elevated).
    /// This is different from IsRunningAsAdministrator - it checks if the user CAN be admin,
    /// not if the current process IS running elevated.
    /// </summary>
    /// <returns>True if user is in administrators group or can elevate, false otherwise</returns>
    public bool IsUserAdministrator()
    {
        // Off Windows this starts a sudo process and waits for it, so the call blocks. It should
        // not be made on a UI thread in a tight loop.
        if (OperatingSystem.IsWindows())
        {
            // On Windows, this is same as IsRunningAsAdministrator since UAC handles elevation
            return IsRunningAsAdministratorWindows();
        }

        // On Linux, check if user can use sudo/pkexec (has elevation capability)
        return CanUseSudo();
    }

    /// <summary>
    /// Restarts the current application with administrator privileges.
    /// Uses the most appropriate method for each platform.
    /// </summary>
    /// <param name="args">Command line arguments to pass to the new process</param>
    /// <returns>True if restart was successful, false if user cancelled or restart failed</returns>
    public bool RestartAsAdministrator(string[] args = null)
    {
        try
        {
            // MainModule is the host executable. When the app is started through the dotnet host,
            // this is that host and not the app's own file. MainModule is null when the process
            // has no main module.
            var executablePath = Process.GetCurrentProcess().MainModule?.FileName;
            if (string.IsNullOrEmpty(executablePath))
            {
                Console.WriteLine("Cannot determine executable path for restart.");
                return false;
            }

            // Prepare arguments string with proper quoting for arguments containing spaces
            var arguments = args != null ? string.Join(" ", args.Select(arg => $"\"{arg}\"")) : "";

            // Each branch either ends this process through Environment.Exit or returns false. True
            // is never actually seen by a caller.
            if (OperatingSystem.IsWindows())
            {
                return RestartAsAdministratorWindows(executablePath, arguments);
            }
            else if (OperatingSystem.IsLinux())
            {
                return RestartAsAdministratorLinux(executablePath, arguments);
            }
            else if (OperatingSystem.IsMacOS())
            {
                return RestartAsAdministratorMacOS(executablePath, args != null ? string.Join(" ", args.Select(QuoteForShell)) : "");
            }
            else
            {
                Console.WriteLine("Administrator restart is not supported on this platform.");
                return false;
            }
        }
        catch (Exception ex)
        {
            // All failures are reported as false, so callers never have to catch here. On Windows
            // this includes the user declining the UAC prompt, because Process.Start then throws.
            Console.WriteLine($"Failed to restart as administrator: {ex.Message}");
            return false;
        }
    }

    #region Private Helper Methods

    /// <summary>
    /// Windows implementation of administrator check using Windows Identity.
    /// </summary>
    /// <returns>True if running with Windows administrator privileges</returns>
    [SupportedOSPlatform("windows")]
    private static bool IsRunningAsAdministratorWindows()
    {
        try
        {
            // The identity wraps an OS token handle, so it is disposed at the end of the block.
            using var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        catch
        {
            // Any failure to read the token is treated as not elevated.
            return false;
        }
    }

    /// <summary>
    /// Windows implementation of restart as administrator using UAC elevation.
    /// </summary>
    /// <param name="executablePath">Path to the executable to restart</param>
    /// <param name="arguments">Command line arguments</param>
    /// <returns>True if restart was initiated successfully</returns>
    private static bool RestartAsAdministratorWindows(string executablePath, string arguments)
    {
        // Verb only takes effect with UseShellExecute set to true. Without it, runas is ignored
        // and no elevation prompt appears.
        var processInfo = new ProcessStartInfo
        {
            FileName = executablePath,
            UseShellExecute = true,
            Verb = "runas", // This triggers UAC elevation on Windows
            Arguments = arguments
        };

        Console.WriteLine("Restarting application with administrator privileges...");
        Process.Start(processInfo);
        // The old instance ends right after the new one is started, so two launchers never run
        // side by side. The return below is not reached.
        Environment.Exit(0); // Terminate current instance
        return true;
    }

    /// <summary>
    /// Linux implementation of restart as administrator using pkexec or sudo.
    /// </summary>
    /// <param name="executablePath">Path to the executable to restart</param>
    /// <param name="arguments">Command line arguments</param>
    /// <returns>True if restart was initiated successfully</returns>
    private static bool RestartAsAdministratorLinux(string executablePath, string arguments)
    {
        // Try pkexec first (GUI-friendly PolicyKit authentication)
        if (TryStartWithPkexec(executablePath, arguments))
        {
            // Success here only means pkexec was started. Whether authentication works is decided
            // after this process has exited.
            Environment.Exit(0);
            return true;
        }

        // Try sudo with terminal emulator as fallback
        if (TryStartWithTerminalSudo(executablePath, arguments))
        {
            Environment.Exit(0);
            return true;
        }

        // Last resort - provide user instructions
        Console.WriteLine("Could not restart with administrator privileges. Please run with 'sudo' manually.");
        return false;
    }

    /// <summary>
    /// Attempts to restart the application using pkexec (PolicyKit).
    /// </summary>
    /// <param name="executablePath">Path to the executable</param>
    /// <param name="arguments">Command line arguments</param>
    /// <returns>True if pkexec restart was initiated successfully</returns>
    private static bool TryStartWithPkexec(string executablePath, string arguments)
    {
        try
        {
            // UseShellExecute false means a missing pkexec makes Process.Start throw. That sends
            // control to the catch and then to the terminal fallback.
            var processInfo = new ProcessStartInfo
            {
                FileName = "pkexec",
                Arguments = $"\"{executablePath}\" {arguments}",
                UseShellExecute = false
            };

            Console.WriteLine("Requesting administrator privileges via PolicyKit...");
            Process.Start(processInfo);
            return true;
        }
        catch
        {
            return false; // pkexec not available or failed
        }
    }

    /// <summary>
    /// Attempts to restart the application using sudo in a terminal emulator.
    /// </summary>
    /// <param name="executablePath">Path to the executable</param>
    /// <param name="arguments">Command line arguments</param>
    /// <returns>True if terminal sudo restart was initiated successfully</returns>
    private static bool TryStartWithTerminalSudo(string executablePath, string arguments)
    {
        // Try common terminal emulators that support sudo
        foreach (var (term, args) in new[]
        {
            ("gnome-terminal", $"-- sudo \"{executablePath}\" {arguments}"),
            ("konsole", $"-e sudo \"{executablePath}\" {arguments}"),
            ("xfce4-terminal", $"-e \"sudo \\\"{executablePath}\\\" {arguments}\""),
            ("xterm", $"-e \"sudo \\\"{executablePath}\\\" {arguments}\"")
        })
        {
            // Terminals are tried in array order and the first one that starts wins. A terminal
            // not found on the PATH throws and is skipped.
            try
            {
                var processInfo = new ProcessStartInfo
                {
                    FileName = term,
                    Arguments = args,
                    UseShellExecute = false
                };

                Process.Start(processInfo);
                Console.WriteLine($"Requesting administrator privileges via {term}...");
                return true;
            }
            catch
            {
                continue; // Try next terminal emulator
            }
        }

        return false; // No suitable terminal emulator found
    }

    /// <summary>
    /// macOS implementation of restart as administrator using osascript and authorization.
    /// </summary>
    /// <param name="executablePath">Path to the executable to restart</param>
    /// <param name="arguments">Command line arguments</param>
    /// <returns>True if restart was initiated successfully</returns>
    private static bool RestartAsAdministratorMacOS(string executablePath, string arguments)
    {
        try
        {
            // Use osascript to request administrator privileges with authorization dialog
            var command = $"{QuoteForShell(executablePath)} {arguments}";
            var script = $"do shell script \"{command.Replace("\\", "\\\\").Replace("\"", "\\\"")}\" with administrator privileges";

            // ArgumentList passes the script as a single argument, so the runtime does not split
            // it again on spaces. Quotes inside arguments are escaped for the AppleScript string
            // literal built above.
            var processInfo = new ProcessStartInfo
            {
                FileName = "osascript",
                UseShellExecute = false
            };
            processInfo.ArgumentList.Add("-e");
            processInfo.ArgumentList.Add(script);

            Console.WriteLine("Requesting administrator privileges via macOS authorization...");
            Process.Start(processInfo);
            Environment.Exit(0);
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to restart with administrator privileges on macOS: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Gets the effective user ID using the Linux geteuid() system call.
    /// </summary>
    /// <returns>Effective user ID, or -1 if unable to determine</returns>
    private static int GetEuid()
    {
        // -1 can never equal 0, so unsupported platforms read as not root.
        if (!OperatingSystem.IsLinux() && !OperatingSystem.IsMacOS())
        {
            return -1; // geteuid() is Unix-specific
        }

        try
        {
            // If libc or its geteuid entry point cannot be loaded, the exception is caught below.
            return geteuid();
        }
        catch
        {
            return -1; // System call failed
        }
    }

    /// <summary>
    /// Checks if the user can use sudo (has elevation capability).
    /// </summary>
    /// <returns>True if user appears to have sudo access</returns>
    private static bool CanUseSudo()
    {
        if (OperatingSystem.IsWindows())
        {
            return false; // Windows uses different elevation mechanism
        }

        try
        {
            // -n makes sudo fail instead of asking for a password. That keeps WaitForExit from
            // hanging on a prompt no one can see. Exit code 0 also covers cached credentials, not
            // only passwordless sudo.
            var processInfo = new ProcessStartInfo
            {
                FileName = "sudo",
                Arguments = "-n true", // Non-interactive test
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using var process = new Process { StartInfo = processInfo };
            process.Start();
            // Waits without a timeout. The redirected output is never read, which works only
            // because `sudo -n true` writes little or nothing.
            process.WaitForExit();

            // Exit code 0 means sudo is available and user has privileges (or passwordless sudo)
            return process.ExitCode == 0;
        }
        catch
        {
            return false; // sudo not available or user cannot use it
        }
    }

    /// <summary>
    /// Wraps a value in single quotes so a POSIX shell treats it as one literal word.
    /// </summary>
    /// <param name="value">Value to quote</param>
    /// <returns>Single-quoted shell word</returns>
    private static string QuoteForShell(string value)
    {
        return "'" + value.Replace("'", "'\\''") + "'";
    }

    #endregion
}
