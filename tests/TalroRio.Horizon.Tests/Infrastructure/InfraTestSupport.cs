using System.Reflection;
using TalroRio.Horizon.Domain.Interfaces;

namespace TalroRio.Horizon.Tests.Infrastructure;

/// <summary>
/// A logger that drops everything, and a do-nothing implementation of any interface whose members
/// a test never reaches.
/// </summary>
internal sealed class NullLog : ILoggingService
{
    public void LogInfo(string component, string message) { }
    public void LogWarning(string component, string message) { }
    public void LogError(string component, string message, Exception? exception = null) { }
    public void LogDebug(string component, string message) { }
}

public class Unused<T> : DispatchProxy where T : class
{
    public static T Create() => DispatchProxy.Create<T, Unused<T>>();
    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) => null;
}

/// <summary>
/// Tests that point HOME at a folder of their own run alone, so no other test moves it meanwhile.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class InfrastructureAppData
{
    public const string Name = "Infrastructure app data";
}

internal static class TempDirs
{
    public static string New()
    {
        var dir = Path.Combine(Path.GetTempPath(), "talrorio-tests-" + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// Points the application data folder (HOME, XDG_CONFIG_HOME) at a new temporary folder. The
    /// folder must exist: for a missing one GetFolderPath gives "" and data lands in the working folder.
    /// </summary>
    public static string NewAppData()
    {
        var home = New();
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(home, ".config")).FullName);
        return home;
    }
}
