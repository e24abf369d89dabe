using System.Diagnostics;
using System.Reflection;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Styling;
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Application.Software.Launcher;
using TalroRio.Horizon.Client;
using TalroRio.Horizon.Client.ViewModels.Settings;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Helpers;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using TalroRio.Horizon.Infrastructure.Services;

namespace TalroRio.Horizon.Tests.Launcher;

[Collection(StandInCollection.Name)]
public class LauncherTests(StandIn standIn) : IDisposable
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

    /// <summary>Update files land under Path.GetTempPath(): each test gets its own (TMPDIR in its HOME).</summary>
    private ServiceProvider Build(out string home)
    {
        var services = standIn.Build(out home);
        Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(home, "tmp")).FullName);
        return services;
    }

    /// <summary>
    /// Clears the variables so later tests do not inherit them.
    /// </summary>
    public void Dispose()
    {
        foreach (var name in new[] { "TMPDIR", UpdateTestMode.VersionOverrideEnvVar, UpdateTestMode.TestUpdatePathEnvVar })
            Environment.SetEnvironmentVariable(name, null);
    }

    [AvaloniaFact]
    public async Task SetThemeCommandAppliesTheThemeAndTheNextStartLoadsIt()
    {
        using var services = Build(out _);
        var app = new App();
        // App.Initialize does not run here, so the handler is subscribed by hand.
        services.GetRequiredService<IThemeService>().ThemeChanged += app.ApplyTheme; // as App.Initialize subscribes
        var settingsPage = services.GetRequiredService<LauncherSettingsViewModel>();

        // Execute returns an observable that does nothing until subscribed.
        settingsPage.SetThemeCommand.Execute(AppTheme.Forest).Subscribe();

        Assert.True(settingsPage.IsForestTheme);
        Assert.Equal(ThemeVariant.Dark, app.RequestedThemeVariant);
        Assert.True(app.TryGetResource("PrimaryBrush", ThemeVariant.Dark, out var brush));
        Assert.Equal(Color.Parse("#111A14"), ((ISolidColorBrush)brush!).Color);
        await services.GetRequiredService<ILauncherSettingsService>().SaveSettingsAsync(); // after the save in flight
        var logger = services.GetRequiredService<ILoggingService>();
        // Fresh service instances read the file, not what is held in memory.
        Assert.Equal(AppTheme.Forest, new ThemeService(new LauncherSettingsService(logger)).LoadSavedTheme());
    }

    [AvaloniaFact]
    public async Task SettingsPageChangesAreReadAtTheNextStart()
    {
        using var services = Build(out _);
        var settingsPage = services.GetRequiredService<LauncherSettingsViewModel>();

        settingsPage.SharedPCMode = true;
        settingsPage.MinimizeToTray = false;
        settingsPage.AutoDownloadUpdates = false;
        // Index 2 should come back as WindowResolutionIndex 2.
        settingsPage.SelectedResolution = LauncherSettingsViewModel.ResolutionOptions[2];
        await services.GetRequiredService<ILauncherSettingsService>().SaveSettingsAsync();

        var saved = new LauncherSettingsService(services.GetRequiredService<ILoggingService>()).Settings;
        Assert.Equal((true, false, false, 2), (saved.SharedPCMode, saved.MinimizeToTray, saved.AutoDownloadUpdates, saved.WindowResolutionIndex));
    }

    [Fact]
    public async Task NewerLauncherOnTheStandInIsFoundDownloadedAndCleanedUpAtClose()
    {
        using var services = Build(out _);
        var updates = services.GetRequiredService<IUpdateService>();
        Environment.SetEnvironmentVariable(UpdateTestMode.VersionOverrideEnvVar, "1.0.0.0");

        var info = await updates.CheckForUpdatesAsync();
        Assert.Equal(("TalroRio_1.0.1.0.7z", "1.0.1.0"), (info!.FileName, info.Version));
        var path = await updates.DownloadUpdateAsync(info);

        using var http = new HttpClient();
        Assert.Equal(await http.GetByteArrayAsync($"{standIn.BaseUrl}/launcher/{info.FileName}"), await File.ReadAllBytesAsync(path!));
        // The downloaded size must match the size announced in the update info.
        Assert.Equal(info.FileSize, new FileInfo(path!).Length);
        updates.CleanupTempFiles();
        Assert.False(File.Exists(path));

        // The same version is not newer; the installed version keeps all four parts to compare so.
        Environment.SetEnvironmentVariable(UpdateTestMode.VersionOverrideEnvVar, "1.0.1.0");
        Assert.Null(await updates.CheckForUpdatesAsync());
        // GetActualVersion still reports the entry assembly's own version, not the override.
        Assert.Equal(Assembly.GetEntryAssembly()!.GetName().Version!.ToString(), updates.GetActualVersion());
    }

    [Fact]
    public async Task UpdateThatReplacesNoFileOfTheProgramIsRefused()
    {
        using var services = Build(out var home);
        var content = Directory.CreateDirectory(Path.Combine(home, "content")).FullName;
        File.WriteAllText(Path.Combine(content, "not-in-the-program.txt"), "x");
        var archive = Path.Combine(home, "TalroRio_9.0.0.0.7z");
        // Uses the first 7-Zip path that exists; this test needs 7-Zip installed.
        var sevenZip = services.GetRequiredService<IPlatformService>().Get7ZipExecutablePaths().First(File.Exists);
        // Archives the folder's contents, so the one file sits at the archive root.
        Process.Start(new ProcessStartInfo(sevenZip, ["a", archive, "."]) { WorkingDirectory = content, RedirectStandardOutput = true })!.WaitForExit();

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => services.GetRequiredService<IUpdateService>().ApplyUpdateAsync(archive));

        Assert.Equal("Backup validation failed. Update aborted.", error.Message);
        // The refused update must not have copied its file into the program folder.
        Assert.False(File.Exists(Path.Combine(AppContext.BaseDirectory, "not-in-the-program.txt")));
    }

    [Theory]
    [InlineData(UpdateStrategy.OnClose, true)]
    [InlineData(UpdateStrategy.Prompt, false)]
    public async Task StartupCheckInTestModeDownloadsForTheCloseOnlyUnderOnClose(UpdateStrategy strategy, bool downloads)
    {
        using var services = Build(out var home);
        var archive = Path.Combine(home, "TalroRio_local.7z");
        File.WriteAllBytes(archive, [1, 2, 3]);
        Environment.SetEnvironmentVariable(UpdateTestMode.TestUpdatePathEnvVar, archive);
        Assert.False(UpdateTestMode.IsLocalTestModeActive); // the path alone is not test mode
        Environment.SetEnvironmentVariable(UpdateTestMode.VersionOverrideEnvVar, "1.0.0.0");
        Assert.True(UpdateTestMode.IsLocalTestModeActive);

        var manager = services.GetRequiredService<IAutoUpdateManager>();
        // Continuations run asynchronously, so the manager's event raiser never runs the test's
        // code inline.
        var available = new TaskCompletionSource<UpdateInfo>(TaskCreationOptions.RunContinuationsAsynchronously);
        var downloaded = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        manager.UpdateAvailable += u => available.TrySetResult(u);
        manager.DownloadCompleted += p => downloaded.TrySetResult(p);
        // The background check is off, so only the check at start runs.
        manager.UpdateSettings(new UpdateSettings { Strategy = strategy, EnableBackgroundCheck = false });
        manager.Start();

        Assert.Equal("99.0.0", (await available.Task.WaitAsync(Timeout)).Version); // no test version set
        if (downloads)
            Assert.Equal([1, 2, 3], File.ReadAllBytes(await downloaded.Task.WaitAsync(Timeout)));
        Assert.Equal(downloads, manager.HasPendingUpdate());
        // A new manager reads the strategy back from the saved settings.
        var saved = new AutoUpdateManager(services.GetRequiredService<IUpdateService>(), services.GetRequiredService<ILoggingService>()).Settings;
        Assert.Equal(strategy, saved.Strategy);
    }
}
