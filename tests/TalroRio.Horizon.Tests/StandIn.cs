using System.Diagnostics;
using Avalonia.Headless;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Application.Extensions;
using TalroRio.Horizon.Client.Extensions;
using TalroRio.Horizon.Infrastructure.Extensions;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(TalroRio.Horizon.Tests.StandIn))]

namespace TalroRio.Horizon.Tests;

/// <summary>
/// Starts the stand-in portal server (stubs/PortalServer) on a free loopback port, and builds the
/// service provider the way App.Initialize does, from the launcher's own appsettings.json pointed at it.
/// </summary>
public sealed class StandIn : IDisposable
{
    public static readonly string Root = FindRoot();
    private readonly Process _server;

    public string BaseUrl { get; }
    public int GamePort { get; }

    public StandIn()
    {
        var dll = Path.Combine(Root, "stubs/PortalServer/bin/Debug/net10.0/PortalServer.dll");
        _server = Process.Start(new ProcessStartInfo("dotnet", [dll, "--port", "0"]) { RedirectStandardOutput = true })!;
        while (_server.StandardOutput.ReadLine() is { } line)
        {
            if (line.StartsWith("Game port: ")) GamePort = int.Parse(line[11..]);
            var at = line.IndexOf("Now listening on: ", StringComparison.Ordinal);
            if (at < 0) continue;
            BaseUrl = line[(at + 18)..].Trim();
            break;
        }
        if (BaseUrl == null) throw new InvalidOperationException("The stand-in server did not start.");
        _ = _server.StandardOutput.ReadToEndAsync();
    }

    /// <summary>
    /// Points HOME and XDG_CONFIG_HOME at a new temporary folder (the folder must exist, or .NET gives
    /// "" for the application data folder) and builds the launcher's services against the stand-in.
    /// </summary>
    public ServiceProvider Build(out string home) => Build(home = Directory.CreateTempSubdirectory("talrorio-home").FullName);

    /// <summary>The same on a data folder given, as a restart of the launcher finds it.</summary>
    public ServiceProvider Build(string home)
    {
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(home, ".config")).FullName);
        var configuration = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(Root, "TalroRio/src/Horizon/Client/Desktop/appsettings.json"))
            .AddInMemoryCollection(new Dictionary<string, string?> { ["CmsBaseUrl"] = BaseUrl, ["DownloadsBaseUrl"] = BaseUrl })
            .Build();
        var services = new ServiceCollection().AddSingleton<IConfiguration>(configuration).AddKeyedSingleton("args", Array.Empty<string>());
        services.AddApplicationServices();
        services.AddInfrastructureServices(configuration);
        services.AddClientServices();
        services.AddViewModels();
        return services.BuildServiceProvider();
    }

    /// <summary>The headless Avalonia platform for tests marked [AvaloniaFact].</summary>
    public static Avalonia.AppBuilder BuildAvaloniaApp() =>
        Avalonia.ReactiveUI.AppBuilderExtensions.UseReactiveUI(Avalonia.AppBuilder.Configure<Avalonia.Application>()
            .UseHeadless(new Avalonia.Headless.AvaloniaHeadlessPlatformOptions()));

    public void Dispose()
    {
        _server.Kill();
        _server.WaitForExit();
    }

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "TalroRio.sln"))) dir = dir.Parent!;
        return dir.FullName;
    }
}

/// <summary>
/// Tests that move HOME share one stand-in server and run one at a time.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class StandInCollection : ICollectionFixture<StandIn>
{
    public const string Name = "Stand-in";
}
