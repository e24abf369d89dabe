using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.ReactiveUI;
using TalroRio.Horizon.Client.Helpers;
using TalroRio.Horizon.Infrastructure.Services;
using Avalonia.Fonts.Inter;

namespace TalroRio.Horizon.Client.Desktop;

class Program
{
    private static string[] _args;

    public static string[] Args => _args;

    [STAThread]
    public static void Main(string[] args)
    {
        // The stopwatch starts before anything else so that startup timings include the handler
        // setup and the single-instance checks.
        StartupTimings.ProcessStart = Stopwatch.StartNew();

        // Crash handlers are attached before any other work so that failures in the
        // single-instance or CEF paths are still logged.
        AppDomain.CurrentDomain.UnhandledException += static (_, e) =>
        {
            CrashLogger.Write("AppDomain.UnhandledException", e.ExceptionObject as Exception, e.IsTerminating);
        };
        TaskScheduler.UnobservedTaskException += static (_, e) =>
        {
            CrashLogger.Write("TaskScheduler.UnobservedTaskException", e.Exception, false);
            // Marking the exception observed stops it from being escalated after it has been
            // logged.
            e.SetObserved();
        };
        CrashLogger.Write("Program.Main entered", null, false);

        // The args are stored before any branch so that the Avalonia builders can pass them to App
        // through Args.
        _args = args;

        // CEF spawns renderer/GPU/utility subprocesses by re-executing this binary with a
        // --type=... switch. Those child processes must not touch single-instance IPC or
        // start an Avalonia window.
        if (Array.Exists(args, static a => a.StartsWith("--type=")))
        {
            // Helper processes return right after CEF setup, so they never reach the
            // single-instance lock or the window.
            try { CefHelper.Initialize(); } catch { /* best-effort; main process surfaces errors */ }
            return;
        }

        var singleInstanceService = new SingleInstanceService();

        // A second launch only forwards its arguments to the running copy and exits without
        // opening a window.
        if (singleInstanceService.CheckIfInstanceRunning())
        {
            singleInstanceService.SendArgsToRunningInstance(args);
            return;
        }

        // This covers the case where no other instance answered but the lock still could not be
        // taken, such as two launches racing.
        if (!singleInstanceService.TryAcquireInstance())
        {
            Console.WriteLine("Failed to acquire single instance lock. Exiting.");
            return;
        }

        try
        {
            CrashLogger.Write("Calling StartWithClassicDesktopLifetime", null, false);
            BuildAvaloniaApp(singleInstanceService)
                .StartWithClassicDesktopLifetime(args);
            CrashLogger.Write("StartWithClassicDesktopLifetime returned normally", null, false);
        }
        catch (Exception ex)
        {
            CrashLogger.Write("StartWithClassicDesktopLifetime threw", ex, false);
            // The exception is rethrown after logging so that the process still fails as
            // unhandled.
            throw;
        }
        finally
        {
            // The instance lock is released on both the normal and the failing exit paths.
            singleInstanceService.Dispose();
        }
    }

    /// <summary>
    /// This returns true only when the process is already elevated or an elevated restart was
    /// started; every other path waits for a key and returns false.
    /// </summary>
    public static bool CheckAdministratorPrivileges()
    {
        var adminService = new AdministratorService();

        if (adminService.IsRunningAsAdministrator())
        {
            return true;
        }

        // Check OS-specific administrator requirements
        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
        {
            Console.WriteLine("⚠️  Administrator privileges are required but not granted.");
            Console.WriteLine("Please run the application as administrator or allow the UAC prompt.");

            if (adminService.IsUserAdministrator())
            {
                Console.WriteLine("Attempting to restart with administrator privileges...");
                // The full original command line is handed to the elevated copy, and the caller is
                // expected to exit when this returns true.
                return adminService.RestartAsAdministrator(Environment.GetCommandLineArgs());
            }
            else
            {
                Console.WriteLine("❌ Current user is not an administrator. Please contact your system administrator.");
            }

            Console.WriteLine("Press any key to exit...");
        }
        else
        {
            Console.WriteLine("⚠️  This application requires elevated privileges.");
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux) ||
                System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
            {
                Console.WriteLine("Please run the application with sudo:");
                Console.WriteLine($"sudo dotnet run --project \"{AppContext.BaseDirectory}\"");
                Console.WriteLine($"Or:");
                Console.WriteLine($"sudo ./{AppDomain.CurrentDomain.FriendlyName}");
            }

            Console.WriteLine("Press any key to exit...");
        }

        SafeReadKey();
        return false;
    }
    
    /// <summary>
    /// This never throws, and when there is no usable console it waits briefly instead of blocking
    /// on input.
    /// </summary>
    private static void SafeReadKey()
    {
        try
        {
            // Check if we have a real console that can handle input
            if (Console.KeyAvailable || Environment.UserInteractive)
            {
                Console.ReadKey();
            }
            else
            {
                // Fallback: wait a few seconds then continue
                System.Threading.Thread.Sleep(2000);
            }
        }
        catch (InvalidOperationException)
        {
            // Console input not available - common when started from script
            // Brief pause to allow reading the message before continuing
            System.Threading.Thread.Sleep(2000);
        }
        catch (Exception)
        {
            // Any other console-related exception - just continue
            System.Threading.Thread.Sleep(1000);
        }
    }

    /// <summary>
    /// Avalonia entrypoint.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure(() => new App(Args ?? Array.Empty<string>()))
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace()
            .UseReactiveUI();

    /// <summary>
    /// Avalonia entrypoint for a full application with single-instance handling.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp(SingleInstanceService singleInstanceService)
        => AppBuilder.Configure(() => new App(Args ?? [], singleInstanceService))
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace()
            .UseReactiveUI();
}
