using System.Diagnostics;
using System.Reactive.Linq;
using System.Reflection;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Client.ViewModels.Account;
using TalroRio.Horizon.Client.ViewModels.Game;
using TalroRio.Horizon.Client.ViewModels.Main.Navigation;
using TalroRio.Horizon.Client.ViewModels.ManageAccounts;
using TalroRio.Horizon.Client.Views.Account;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Enums;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;
using Xilium.CefGlue.Avalonia;
using Xilium.CefGlue.Common.Events;

namespace TalroRio.Horizon.Tests.Play;

/// <summary>
/// Tests in this collection run one after another against the same StandIn fixture, so they do not
/// share its ports and game processes at the same time.
/// </summary>
[Collection(StandInCollection.Name)]
public class PlayTests(StandIn standIn)
{
    /// <summary>
    /// A copy of the stand-in game client imported as a modern client at version 1002, with the
    /// online server and the given route chosen, as the window's pickers leave them.
    /// </summary>
    private static async Task<PrimalClient> ChooseAsync(IServiceProvider services, string home, int route, string version = "1002")
    {
        // The server list has to be loaded before state.Servers is read below, or the Single
        // lookup finds nothing.
        await services.GetRequiredService<IPrimalServerSelectorService>().GetServerCollection();
        var source = Path.Combine(StandIn.Root, "stubs/GameClient");
        var folder = Path.Combine(home, "Alpha");
        // Any relative path starting with "bin" is left out of the copy, including a file such as
        // "binary.dat" at the top level.
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories).Where(f => !Path.GetRelativePath(source, f).StartsWith("bin")))
        {
            var target = Path.Combine(folder, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
        // version.dat sets the imported client's version. 1002 needs no patch, while 1001 (used by
        // the refusal test) is answered with UpdateRequired and patch 1002.
        File.WriteAllText(Path.Combine(folder, "version.dat"), version);
        var software = services.GetRequiredService<IPrimalSoftwareService>();
        // Each call needs its own home folder, because the Single below expects exactly one modern
        // client.
        Assert.True(await software.ImportExistingClientAsync(folder, "Alpha", "modern"));
        var state = services.GetRequiredService<IStateService>();
        state.SelectedServer = state.Servers.Single(s => s.ServerName == "Local Online");
        // route indexes the server's proxy array directly, so it has to be below that server's
        // proxy count.
        state.SelectedProxy = state.SelectedServer.Proxies![route];
        return state.SelectedClient = Assert.Single(await software.GetClientsByGameTypeAsync("modern"));
    }

    /// <summary>
    /// Polls up to 100 × 50 ms (about 5 s) until the file holds expected. The final read is
    /// unconditional, so a file that never appeared throws instead of failing an assertion.
    /// </summary>
    private static async Task<string> LaunchArgsAsync(PrimalClient client, string expected)
    {
        var file = Path.Combine(client.ClientPath!, "launch-args.txt");
        for (var i = 0; i < 100 && !(File.Exists(file) && File.ReadAllText(file).Contains(expected)); i++) await Task.Delay(50);
        return File.ReadAllText(file);
    }

    private static bool Running(int pid)
    {
        // GetProcessById throws ArgumentException when no process has that id, and that case
        // counts as not running.
        try { return !Process.GetProcessById(pid).HasExited; } catch (ArgumentException) { return false; }
    }

    [AvaloniaFact]
    public async Task SavedAccount_LaunchesQuickStartFromTheWindow_SessionTrackedAndStopped()
    {
        using var services = standIn.Build(out var home);
        var game = services.GetRequiredService<GameViewModel>();
        var client = await ChooseAsync(services, home, route: 0);
        // Runs the queued UI work so the route selector has the chosen server's proxies before
        // Proxies[1] is read.
        Dispatcher.UIThread.RunJobs();
        await game.RouteSelector.SelectRouteCommand.Execute(game.RouteSelector.Proxies![1]);
        var sessions = services.GetRequiredService<IGameSessionService>();
        try
        {
            // What the login toast's "save username and password" leaves after a launch.
            await services.GetRequiredService<IAccountService>().SaveAccountAsync(new LoginInfo
            {
                Username = "alice", Key = "secret1", ServerId = "Local Online", ServerName = "Local Online", SaveUsername = true, SavePassword = true
            });
            var accounts = services.GetRequiredService<AccountViewModel>();
            await accounts.LoadAccountsAsync();
            accounts.SelectedAccountDisplay = Assert.Single(accounts.Accounts, a => a.HasPassword);

            await game.LaunchGameCommand.Execute();

            // The selected saved account's password is passed on the command line. The wait keys
            // on "alice" so the file is read only after this launch wrote it.
            Assert.Equal($"cwd={client.ClientPath}\nargs=qs alice secret1 1\n", await LaunchArgsAsync(client, "alice"));
            using (var connect = JsonDocument.Parse(File.ReadAllText(Path.Combine(client.ClientPath!, "connect.json"))))
            {
                var route = connect.RootElement.GetProperty("Server1");
                Assert.Equal((2, "127.0.0.1", standIn.GamePort), (connect.RootElement.GetProperty("ServerCount").GetInt32(), route.GetProperty("Dns").GetString(), route.GetProperty("Port").GetInt32()));
            }
            // Exactly one session after the first launch; the quick login below must add a second
            // one.
            var first = Assert.Single(sessions.ActiveSessions);
            Assert.True(services.GetRequiredService<IStateService>().IsGameRunning);

            // The quick-login command with the same saved account logs in without asking.
            game.QuickLoginCommand.Execute().Subscribe();
            for (var i = 0; i < 100 && sessions.ActiveSessions.Count < 2; i++) await Task.Delay(50);
            Assert.Equal(2, sessions.ActiveSessions.Count);

            // The returned count must include both launches. Stopping has to end the processes,
            // not only drop the tracking.
            Assert.Equal(2, await services.GetRequiredService<IPrimalClientService>().StopSessionsByGameTypeAsync("modern"));
            Assert.False(Running(first.MainProcessId));
            Assert.False(sessions.IsGameRunning);
        }
        finally { await sessions.StopSessionsByGameTypeAsync("modern"); }
    }

    [Fact]
    public async Task QuickLogin_SessionFoundAgainAfterARestart_AndStopped()
    {
        // Not in a using, because the provider is disposed halfway through while the game keeps
        // running.
        var services = standIn.Build(out var home);
        var client = await ChooseAsync(services, home, route: 0);
        var connect = Path.Combine(client.ClientPath!, "connect.json");
        // Corrupting connect.json first checks that the launch rewrites it rather than failing to
        // parse it.
        File.WriteAllText(connect, "{ broken");
        var launch = await services.GetRequiredService<IPrimalClientService>().LaunchGameClientWithCheckAsync(client, LaunchOptions.QuickLogin,
            new LoginInfo { Username = "bob", Key = "pw42", CharacterName = "Hero" });
        Assert.Equal(LaunchStatus.Success, launch.Status);
        // The qln form carries the character name after the credentials.
        Assert.EndsWith("args=qln bob pw42 0 0 Hero\n", await LaunchArgsAsync(client, "bob"));
        // An unreadable connect.json is written anew.
        using (var written = JsonDocument.Parse(File.ReadAllText(connect)))
            Assert.Equal(2, written.RootElement.GetProperty("ServerCount").GetInt32());
        var pid = Assert.Single(services.GetRequiredService<IGameSessionService>().ActiveSessions).MainProcessId;
        // Disposing the launcher must leave the game running, as the same pid being found again
        // below shows.
        services.Dispose();

        // A new launcher over the same data folder, as App.DiscoverExistingGameSessionsAsync runs it.
        using var restarted = standIn.Build(out _);
        try
        {
            // The restarted provider knows no clients until the folder is imported again.
            Assert.True(await restarted.GetRequiredService<IPrimalSoftwareService>().ImportExistingClientAsync(client.ClientPath!, "Alpha", "modern"));
            var clients = (await restarted.GetRequiredService<IPrimalSoftwareService>().GetAllClientGroupsAsync()).Values.SelectMany(c => c);
            var sessions = restarted.GetRequiredService<IGameSessionService>();
            Assert.Equal(1, await sessions.DiscoverExistingSessionsAsync(clients));
            Assert.Equal(pid, Assert.Single(sessions.ActiveSessions).MainProcessId);
            // A second discovery finds nothing new, so sessions already tracked are not counted
            // twice.
            Assert.Equal(0, await sessions.DiscoverExistingSessionsAsync(clients));

            // The game type matches regardless of case: "MODERN" stops the "modern" session.
            Assert.Equal(1, await sessions.StopSessionsByGameTypeAsync("MODERN"));
            Assert.False(Running(pid));
        }
        finally { if (Running(pid)) Process.GetProcessById(pid).Kill(); }
    }

    [Fact]
    public async Task Launch_RefusedWithoutServerOrRoute_OrWhenAPatchIsDue()
    {
        using var services = standIn.Build(out var home);
        // Version 1001 makes patch 1002 due, so the first checked launch is refused.
        var client = await ChooseAsync(services, home, route: 0, version: "1001");
        var game = services.GetRequiredService<IPrimalClientService>();
        var state = services.GetRequiredService<IStateService>();
        var login = new LoginInfo { Username = "carol", Key = "pw" };

        var due = await game.LaunchGameClientWithCheckAsync(client, LaunchOptions.QuickStart, login);
        Assert.Equal((LaunchStatus.UpdateRequired, 1002, 1001), (due.Status, due.PatchIdAvailable, due.CurrentVersion));
        // With the trailing true, the update check no longer decides the result, so the refusals
        // below come from the server and proxy checks.
        Assert.Equal(LaunchStatus.Error, (await game.LaunchGameClientWithCheckAsync(client, LaunchOptions.Direct, login, true)).Status);
        state.SelectedProxy = null!;
        Assert.Equal("No proxy selected.", (await game.LaunchGameClientWithCheckAsync(client, LaunchOptions.QuickStart, login, true)).Message);
        // With both cleared, the message names the server, so the server is checked before the
        // proxy.
        state.SelectedServer = null!;
        Assert.Equal("No server selected.", (await game.LaunchGameClientWithCheckAsync(client, LaunchOptions.QuickStart, login, true)).Message);
        // The unchecked launch throws instead of returning a status.
        await Assert.ThrowsAsync<InvalidOperationException>(() => game.LaunchGameClientAsync(client, LaunchOptions.QuickStart, login));

        // None of the refused launches may start the game or record a session.
        Assert.False(File.Exists(Path.Combine(client.ClientPath!, "launch-args.txt")));
        Assert.Empty(services.GetRequiredService<IGameSessionService>().ActiveSessions);
    }

    [AvaloniaFact]
    public async Task Accounts_ListedPerServer_LogoutRemovesFromPickerAndManagePage()
    {
        using var services = standIn.Build(out var home);
        await ChooseAsync(services, home, route: 0);
        var store = services.GetRequiredService<IAccountService>();
        // carol belongs to another server: she is missing from the picker, which lists the
        // selected server only, but appears on the manage page.
        foreach (var (user, server) in new[] { ("alice", "Local Online"), ("bob", "Local Online"), ("carol", "Down Server") })
            await store.SaveAccountAsync(new LoginInfo { Username = user, Key = "pw", ServerId = server, ServerName = server, SaveUsername = true });
        // An account without a server id is not saved.
        Assert.False(await store.SaveAccountAsync(new LoginInfo { Username = "nobody", Key = "pw" }));

        var picker = services.GetRequiredService<AccountViewModel>();
        await picker.LoadAccountsAsync();
        Assert.Equal(["alice", "bob"], picker.Accounts.Select(a => a.Username).Order());
        // Only SaveUsername was set, so no listed account carries a password.
        Assert.DoesNotContain(picker.Accounts, a => a.HasPassword);
        var manage = services.GetRequiredService<ManageAccountsViewModel>();
        while (manage.IsLoading) Dispatcher.UIThread.RunJobs();
        // Groups are ordered by server name, and accounts by name within each group.
        Assert.Equal(["Down Server:carol", "Local Online:alice,bob"],
            manage.AccountGroups.Select(g => g.ServerName + ":" + string.Join(",", g.Accounts.Select(a => a.Username))));

        // Log out from the top bar's account menu: the account's favourites go with it.
        var state = services.GetRequiredService<IStateService>();
        var favorites = services.GetRequiredService<IFavoritesService>();
        await favorites.AddFavoriteAsync(state.SelectedServer, state.SelectedClient, picker.Accounts.Single(a => a.Username == "bob"));
        var topBar = services.GetRequiredService<TopBarViewModel>();
        await topBar.LogoutAccountCommand.Execute(picker.Accounts.Single(a => a.Username == "bob"));
        // Logout updates the picker asynchronously; this polls up to about 1 s while pumping the
        // dispatcher.
        for (var i = 0; i < 50 && picker.Accounts.Count > 1; i++) { await Task.Delay(20); Dispatcher.UIThread.RunJobs(); }
        Assert.Equal("alice", Assert.Single(picker.Accounts).Username);
        // Only the logged-out account leaves the store; carol on the other server stays.
        Assert.Equal(["alice", "carol"], (await store.GetAccountsAsync()).Select(a => a.Username).Order());
        Assert.Empty(await favorites.GetFavoritesAsync());
        await manage.RefreshCommand.Execute();
        Assert.Equal(2, manage.AccountGroups.Sum(g => g.Accounts.Count));
    }

    [Fact]
    public async Task Sessions_EndOnlyWhenTheGameAndItsChildrenHaveExited()
    {
        using var services = standIn.Build(out _);
        var sessions = services.GetRequiredService<IGameSessionService>();
        var ended = new TaskCompletionSource<GameSessionResult>();
        sessions.SessionEnded += result => ended.TrySetResult(result);
        // sh exits after 1.5 s but leaves a 3 s child sleeping. The session must outlast the
        // child, which is why the duration is checked to be at least 2.5 s.
        using var game = Process.Start("sh", ["-c", "sleep 3 & sleep 1.5"]);

        // StartSession tracks a process that is already running, given by its pid.
        sessions.StartSession(new PrimalClient { ClientName = "Alpha", GameType = "modern" }, game.Id);

        Assert.True(sessions.IsGameTypeRunning("MODERN"));
        var ending = await ended.Task.WaitAsync(TimeSpan.FromSeconds(15));
        Assert.True(ending.Duration >= TimeSpan.FromSeconds(2.5), ending.Duration.ToString());
        Assert.False(sessions.IsGameRunning);
    }

    [Fact]
    public async Task CredentialStore_MigratesAVersion2FileToEncryptedVersion3()
    {
        using var services = standIn.Build(out var home);
        // The account service reads credentials.dat from home/.config/Primal.
        var folder = Directory.CreateDirectory(Path.Combine(home, ".config", "Primal")).FullName;
        var file = Path.Combine(folder, "credentials.dat");
        File.WriteAllText(file, """{"version":2,"credentials":{"old":{"username":"dave","serverId":"Local Online","serverName":"Local Online","encryptedPassword":null}}}""");

        var account = Assert.Single(await services.GetRequiredService<IAccountService>().GetAccountsAsync());
        Assert.Equal(("dave", "Local Online", false), (account.Username, account.ServerId, account.HasPassword));
        // Reading a version-2 file keeps it as .v2.backup and rewrites the file so the username no
        // longer appears in plain text.
        Assert.Contains("dave", File.ReadAllText(file + ".v2.backup"));
        Assert.DoesNotContain("dave", File.ReadAllText(file));
    }

    [AvaloniaFact]
    public void RegistrationOverlay_OpensBrowser_FinishedRegistrationOffersSave_CloseCleansUp()
    {
        // Starts hidden and is shown after the window opens, so the browser is created when the
        // overlay becomes visible.
        var overlay = new RegisterAccountOverlay { IsVisible = false };
        new Window { Content = overlay }.Show();
        overlay.IsVisible = true;
        Dispatcher.UIThread.RunJobs();
        var container = overlay.FindControl<Border>("BrowserContainer")!;
        var browser = Assert.IsType<AvaloniaCefBrowser>(container.Child);
        Assert.Equal("https://registration.example/account/register", browser.Address);
        Assert.False(overlay.FindControl<StackPanel>("LoadingPanel")!.IsVisible);

        RegistrationCredentials? saved = null;
        var closed = 0;
        overlay.SaveAccountRequested += (_, c) => saved = c;
        overlay.CloseRequested += (_, _) => closed++;
        // The page's script reports a finished registration on the browser console.
        typeof(RegisterAccountOverlay).GetMethod("OnBrowserConsoleMessage", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(overlay,
            [browser, new ConsoleMessageEventArgs("""PRIMAL_REGISTRATION_SUCCESS:{"Username":"erin","Password":"pw:1","ServerId":"local","ServerName":"Local Online"}""")]);
        Dispatcher.UIThread.RunJobs();
        Assert.True(overlay.FindControl<Grid>("SaveAccountPanel")!.IsVisible);
        Assert.Equal(("erin", "Local Online"), (overlay.FindControl<TextBlock>("SaveUsernameText")!.Text, overlay.FindControl<TextBlock>("SaveServerText")!.Text));

        overlay.GetLogicalDescendants().OfType<Button>().Single(b => "Save Account".Equals(b.Content)).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // The password containing ':' arrives intact after the message prefix. Saving raises both
        // the save and the close request, exactly once.
        Assert.Equal(("erin", "pw:1", "local", 1), (saved!.Username, saved.Password, saved.ServerId, closed));

        // Cleanup removes the browser and returns the overlay to its registration panel.
        overlay.Cleanup();
        Assert.Null(container.Child);
        Assert.True(overlay.FindControl<Grid>("RegistrationPanel")!.IsVisible);
    }
}
