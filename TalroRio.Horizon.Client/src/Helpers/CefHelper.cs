using System;
using System.IO;
using System.Runtime.InteropServices;
using Xilium.CefGlue;

namespace TalroRio.Horizon.Client.Helpers
{
    /// <summary>
    /// Starts CEF once per process. Double-checked locking on the volatile flag keeps later calls
    /// lock-free.
    /// </summary>
    public static class CefHelper
    {
        private static volatile bool _initialized;
        private static readonly object _initLock = new();

        public static void Initialize()
        {
            if (_initialized) return;

            lock (_initLock)
            {
                if (_initialized) return;
                InitializeCore();
            }
        }

        /// <summary>
        /// _initialized is set only after CefRuntime.Initialize succeeds. After a failure the
        /// exception is rethrown, and a later call will try again.
        /// </summary>
        private static void InitializeCore()
        {
            try
            {
                // CefGlue can find CEF in several locations
                // 1. Next to the executable
                // 2. In a "cef" subdirectory
                // 3. In runtimes folder (for packaged apps)
                string cefPath = GetCefPath();

                // Explicitly load the CEF library
                CefRuntime.Load(cefPath);

                // Set up log file path in app data for error logging
                var logFile = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Primal", "logs", "error.log");

                // The logs folder must exist before CEF is given the log file path.
                Directory.CreateDirectory(Path.GetDirectoryName(logFile)!);

                var settings = new CefSettings
                {
                    MultiThreadedMessageLoop = true,
                    LogSeverity = CefLogSeverity.Fatal,
                    LogFile = logFile,
                    CachePath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "Primal", "CefCache"),
                    PersistSessionCookies = true,
                    WindowlessRenderingEnabled = false
                };

                // Detect locale from system culture, falling back to en-US
                var localesPath = GetLocalesPath(cefPath);
                var locale = GetSystemLocale(
                    localesPath);
                settings.Locale = locale;
                Console.WriteLine($"CEF locale: {locale}");

                var mainArgs = new CefMainArgs(Environment.GetCommandLineArgs());
                var app = new CefAppImpl();

                CefRuntime.Initialize(mainArgs, settings, app, IntPtr.Zero);
                _initialized = true;

                Console.WriteLine("CEF initialized successfully");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to initialize CEF: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Returns the first candidate directory that holds the platform's CEF binary, checked in
        /// order.
        /// </summary>
        private static string? GetCefPath()
        {
            // Check various locations for CEF runtime
            var paths = new[]
            {
                AppContext.BaseDirectory,
                Path.Combine(AppContext.BaseDirectory, "cef"),
                Path.Combine(AppContext.BaseDirectory, "runtimes",
                    GetRuntimeIdentifier(), "native")
            };

            foreach (var path in paths)
            {
                if (Directory.Exists(path) && CefBinariesExist(path))
                {
                    return path;
                }
            }

            return null; // Let CefGlue try default locations
        }

        private static bool CefBinariesExist(string path)
        {
            // Check for platform-specific CEF binary
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return File.Exists(Path.Combine(path, "libcef.dll"));
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return File.Exists(Path.Combine(path, "libcef.so"));
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return File.Exists(Path.Combine(path,
                    "Chromium Embedded Framework.framework",
                    "Chromium Embedded Framework"));
            }
            return false;
        }

        /// <summary>
        /// A folder counts as a locales folder only if it contains en-US.pak. The locale found next
        /// near the CEF path is checked first.
        /// </summary>
        private static string? GetLocalesPath(string? cefPath)
        {
            var candidates = new[]
            {
                !string.IsNullOrEmpty(cefPath) ? Path.Combine(cefPath, "locales") : null,
                Path.Combine(AppContext.BaseDirectory, "runtimes", GetRuntimeIdentifier(), "native", "locales"),
                Path.Combine(AppContext.BaseDirectory, "locales")
            };

            foreach (var candidate in candidates)
            {
                if (!string.IsNullOrEmpty(candidate) && Directory.Exists(candidate)
                    && File.Exists(Path.Combine(candidate, "en-US.pak")))
                {
                    return candidate;
                }
            }

            return null; // Let CefGlue use its default locale discovery
        }

        /// <summary>
        /// Returns a Chromium-compatible locale string for the current system culture.
        /// If a .pak file exists for that locale, use it; otherwise fall back to en-US.
        /// </summary>
        private static string GetSystemLocale(string? localesPath)
        {
            try
            {
                var culture = System.Globalization.CultureInfo.CurrentUICulture;
                var candidates = new[] { culture.Name, culture.TwoLetterISOLanguageName };

                if (!string.IsNullOrEmpty(localesPath))
                {
                    foreach (var c in candidates)
                    {
                        if (!string.IsNullOrEmpty(c)
                            && File.Exists(Path.Combine(localesPath, c + ".pak")))
                        {
                            return c;
                        }
                    }
                }

                // No pak found — use the culture name anyway (CEF handles unknown
                // locales gracefully by falling back to en-US internally)
                if (!string.IsNullOrEmpty(culture.Name))
                    return culture.Name;
            }
            catch
            {
                // CultureInfo access shouldn't fail, but be safe
            }

            // Reached only when the culture name is empty or reading the culture throws.
            return "en-US";
        }

        /// <summary>
        /// Every non-x64 Linux process maps to linux-arm64, and every non-Arm64 Mac process maps to
        /// osx-x64.
        /// </summary>
        private static string GetRuntimeIdentifier()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return RuntimeInformation.ProcessArchitecture == Architecture.X64
                    ? "win-x64" : "win-x86";
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return RuntimeInformation.ProcessArchitecture == Architecture.X64
                    ? "linux-x64" : "linux-arm64";
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return RuntimeInformation.ProcessArchitecture == Architecture.Arm64
                    ? "osx-arm64" : "osx-x64";
            }
            return "unknown";
        }

        public static bool IsInitialized => _initialized;
    }

    // Custom CefApp implementation for advanced scenarios
    internal class CefAppImpl : CefApp
    {
        /// <summary>
        /// Runs for every CEF process type, so all of them get the same switches.
        /// </summary>
        protected override void OnBeforeCommandLineProcessing(
            string processType, CefCommandLine commandLine)
        {
            // Disable GPU rendering — forces software rendering to avoid
            // ANGLE/D3D11 and Vulkan initialization failures on systems
            // without complete GPU drivers (OTP pages, empty formData, etc.)
            commandLine.AppendSwitch("disable-gpu");
            commandLine.AppendSwitch("disable-gpu-compositing");
            commandLine.AppendSwitch("disable-gpu-shader-disk-cache");
            commandLine.AppendSwitch("disable-software-rasterizer");
            commandLine.AppendSwitch("use-angle", "swiftshader");
            commandLine.AppendSwitch("disable-vulkan");
        }
    }
}
