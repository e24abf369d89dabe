// A stand-in for Xilium.CefGlue, written from the client's calls (CefHelper): no browser engine
// is loaded here; Load and Initialize accept the settings and do nothing, so the caller goes on.
namespace Xilium.CefGlue;

public static class CefRuntime
{
    public static void Load(string? path) { }

    public static void Initialize(CefMainArgs args, CefSettings settings, CefApp? application, IntPtr windowsSandboxInfo) { }
}

public sealed class CefMainArgs(string[] args)
{
    public string[] Args { get; } = args;
}

public enum CefLogSeverity { Default, Fatal }

public sealed class CefSettings
{
    public bool MultiThreadedMessageLoop { get; set; }
    public CefLogSeverity LogSeverity { get; set; }
    public string? LogFile { get; set; }
    public string? CachePath { get; set; }
    public bool PersistSessionCookies { get; set; }
    public bool WindowlessRenderingEnabled { get; set; }
    public string? Locale { get; set; }
}

public abstract class CefApp
{
    protected virtual void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine) { }
}

public sealed class CefCommandLine
{
    internal CefCommandLine() { }

    // Without an engine there is no command line to add to.
    public void AppendSwitch(string name, string? value = null) { }
}
