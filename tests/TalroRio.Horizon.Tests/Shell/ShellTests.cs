using System.Text;
using Avalonia.Controls;
using System.Reactive.Linq;
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Client.ViewModels.Setup;
using TalroRio.Horizon.Client.ViewModels.Tutorial;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;

namespace TalroRio.Horizon.Tests.Shell;

[Collection(StandInCollection.Name)]
public class ShellTests(StandIn standIn)
{
    [AvaloniaFact]
    public async Task FirstStart_ContinueSavesTheChoices_TheNextStartSkipsIt()
    {
        using var services = standIn.Build(out var home);
        var setup = services.GetRequiredService<FirstStartupViewModel>();
        Assert.True(setup.ShouldShow());
        var completed = false;
        setup.SetupCompleted += () => completed = true;
        setup.Show();
        // Set to false and read back after the restart, so the test shows the choice itself is
        // saved, not only the completion.
        setup.MinimizeToTray = false;

        await setup.ContinueCommand.Execute();

        Assert.True(completed);
        Assert.False(setup.IsVisible);
        // Same home, so this provider reads what the first one wrote.
        using var restarted = standIn.Build(home);
        Assert.False(restarted.GetRequiredService<FirstStartupViewModel>().ShouldShow());
        Assert.False(restarted.GetRequiredService<ILauncherSettingsService>().Settings.MinimizeToTray);
    }

    [AvaloniaFact]
    public async Task Tutorial_NextPreviousSkip_FinishedOnceItDoesNotComeBack()
    {
        using var services = standIn.Build(out var home);
        var tutorial = services.GetRequiredService<ITutorialService>();
        var guide = services.GetRequiredService<TutorialGuideViewModel>();
        Assert.True(await tutorial.ShouldShowTutorialAsync());

        tutorial.StartTutorial();
        Assert.True(guide.IsVisible);
        Assert.False(guide.IsSpotlightVisible);
        // Previous on the first step stays at index 0 rather than wrapping or going negative.
        await guide.PreviousCommand.Execute();
        Assert.Equal(0, guide.CurrentStepIndex);
        await guide.NextCommand.Execute();
        Assert.Equal("TutorialTarget_ServerView", guide.CurrentStep!.TargetElementName);
        // The first step has no spotlight; the second one targets an element, so the spotlight
        // appears.
        Assert.True(guide.IsSpotlightVisible);
        await guide.PreviousCommand.Execute();
        Assert.Equal(0, guide.CurrentStepIndex);
        await guide.SkipCommand.Execute();
        Assert.False(guide.IsVisible);

        // Started again from the top bar, Next on the last step finishes it.
        tutorial.StartTutorial();
        // From step 0, TotalSteps presses of Next go past the last step. With 5 steps, 4 presses
        // reach the last and the 5th finishes.
        for (var i = 0; i < guide.TotalSteps; i++) await guide.NextCommand.Execute();
        Assert.False(guide.IsVisible);
        Assert.Null(guide.CurrentStep);
        Assert.False(guide.IsSpotlightVisible);

        using var restarted = standIn.Build(home);
        var again = restarted.GetRequiredService<ITutorialService>();
        // The completion is saved in the background.
        for (var i = 0; i < 50 && await again.ShouldShowTutorialAsync(); i++) await Task.Delay(100);
        Assert.False(await again.ShouldShowTutorialAsync());
    }

    /// <summary>A primal:// link, as a start or a second start hands it on, saves the login it carries.</summary>
    [Fact]
    public async Task MagicLink_SavesTheLoginItCarries()
    {
        using var services = standIn.Build(out _);
        var magicLinks = services.GetRequiredService<IMagicLinkService>();
        bool? processed = null;
        magicLinks.OnMagicLinkProcessed += ok => processed = ok;
        // Base64url with the padding stripped, as the link carries it; the key is compared as-is
        // after the round trip.
        var token = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"username\":\"eve\",\"serverId\":\"Alpha\",\"serverName\":\"Alpha\",\"key\":\"k?>\"}"))
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');

        // A trailing slash after the token is still accepted.
        Assert.True(await magicLinks.ProcessMagicLinkAsync("primal://" + token + "/"));
        Assert.True(processed);
        Assert.Equal("k?>", (await services.GetRequiredService<IAccountService>().GetSavedCredentialsAsync("Alpha", "eve")).Key);

        Assert.False(await magicLinks.ProcessMagicLinkAsync("primal://not*a*token"));
        // A failed link raises the event with false, replacing the earlier true.
        Assert.False(processed);
    }

    [AvaloniaFact]
    public void Tray_MenuOpensLaunchesAFavouriteAndExits()
    {
        using var services = standIn.Build(out _);
        var favorite = new Favorite { ServerName = "Local Online", AccountUsername = "alice" };
        services.GetRequiredService<IStateService>().Favorites.Add(favorite);
        var tray = services.GetRequiredService<ITrayIconService>();
        var seen = new List<object>();
        tray.OpenRequested += () => seen.Add("open");
        tray.FavoriteLaunchRequested += f => seen.Add(f);
        tray.ExitRequested += () => seen.Add("exit");

        tray.Show();

        // NativeMenuItemSeparator derives from NativeMenuItem, so OfType keeps separators and the
        // Where drops them.
        var items = TrayIcon.GetIcons(Avalonia.Application.Current!)!.Single().Menu!.Items
            .OfType<NativeMenuItem>().Where(i => i is not NativeMenuItemSeparator).ToList();
        Assert.Equal(["Open TalroRio", "Local Online - alice", "Exit"], items.Select(i => i.Header));
        // Raises each item's Clicked through the bridge interface, with no native menu needed.
        foreach (var item in items) ((INativeMenuItemExporterEventsImplBridge)item).RaiseClicked();
        // Handlers fire in menu order, and the favourite comes back as the same instance that was
        // added.
        Assert.Equal(["open", favorite, "exit"], seen);
        tray.Hide();
        Assert.Empty(TrayIcon.GetIcons(Avalonia.Application.Current!)!);
    }

    [Fact]
    public void LinkHandler_RegisteredUnderTheUsersApplicationsFolder_Once()
    {
        using var services = standIn.Build(out var home);
        var platform = services.GetRequiredService<IPlatformConfigurationService>();
        Assert.False(platform.IsConfigured());

        platform.Configure();

        // A fresh home has no ~/.local/share yet; xdg-open runs the Exec line's first word as it stands.
        var entry = File.ReadAllText(Path.Combine(home, ".local/share/applications/talrorio-primal.desktop"));
        // The trailing space checks that the process path is the whole first word, with arguments
        // after it.
        Assert.Contains($"Exec={Environment.ProcessPath} ", entry);
        Assert.Contains("MimeType=x-scheme-handler/primal;", entry);
        Assert.True(platform.IsConfigured());
    }
}
