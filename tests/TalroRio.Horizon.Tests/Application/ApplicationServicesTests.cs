using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Tests.Application;

[Collection(StandInCollection.Name)]
public class ApplicationServicesTests(StandIn server) : IDisposable
{
    private readonly List<string> _homes = [];

    /// <summary>
    /// The services that fix their data folder are built at once, while HOME points at this test's folder.
    /// </summary>
    private ServiceProvider Build(string? home = null)
    {
        var provider = server.Build(home ?? NewHome());
        provider.GetRequiredService<IPrimalSoftwareService>();
        provider.GetRequiredService<IAccountService>();
        return provider;
    }

    private string NewHome()
    {
        var home = Directory.CreateTempSubdirectory("app-home").FullName;
        _homes.Add(home);
        return home;
    }

    private string ClientFolder(string version)
    {
        var folder = Directory.CreateDirectory(Path.Combine(NewHome(), "client" + _homes.Count)).FullName;
        File.WriteAllText(Path.Combine(folder, "Conquer.exe"), "#!/bin/sh\n");
        File.WriteAllText(Path.Combine(folder, "version.dat"), version);
        return folder;
    }

    private static PrimalServer Server(string name) => new(name, name.ToLower(), "modern", true, 5816, [], "#3FA34D", 1002);

    public void Dispose() => _homes.ForEach(home => Directory.Delete(home, true));

    [Fact]
    public void State_RaisesEachChangeOnce()
    {
        var state = Build().GetRequiredService<IStateService>();
        var seen = new List<string>();
        state.ServerChanged += _ => seen.Add("server");
        state.GameTypeChanged += type => seen.Add("type:" + type);
        state.ServersCollectionChanged += () => seen.Add("servers");
        state.FavoritesCollectionChanged += () => seen.Add("favorites");
        var server = Server("Alpha");

        state.SelectedServer = server;
        state.SelectedServer = server;
        state.SelectedGameType = "modern";
        var old = state.Servers;
        state.Servers = [];
        old.Add(server);
        state.Servers.Add(server);
        state.Favorites.Add(new Favorite());

        Assert.Equal(["server", "type:modern", "servers", "servers", "favorites"], seen);
        Assert.False(state.IsValidSelection());
        state.SelectedClient = new PrimalClient();
        Assert.True(state.IsValidSelection());
    }

    [Fact]
    public async Task Install_DownloadsUnpacksPatchesToTargetAndPersists()
    {
        var home = NewHome();
        var provider = Build(home);
        var progress = new Recorder();
        provider.GetRequiredService<IProgressService>().ProgressUpdates.Subscribe(progress);
        var software = provider.GetRequiredService<IPrimalSoftwareService>();

        Assert.True(await software.CheckAndInstallAsync("Modern", "Alpha", 1001, CancellationToken.None));

        var client = Assert.Single(await software.GetClientsByGameTypeAsync("modern"));
        Assert.Equal(("Alpha", "Alpha", 1001, false), (client.ClientName, client.ClientKey, client.CurrentVersion, client.IsImported));
        Assert.True(File.Exists(Path.Combine(client.ClientPath!, "Conquer.exe")));
        Assert.True(File.Exists(Path.Combine(client.ClientPath!, "data", "patch1001.txt")));
        Assert.False(File.Exists(Path.Combine(client.ClientPath!, "data", "patch1002.txt")));
        Assert.Contains(progress.Seen, p => p.Tag == "Alpha" && p.PercentComplete == 100f);

        var restarted = Build(home).GetRequiredService<IPrimalSoftwareService>();
        Assert.Equal(client.ClientPath, Assert.Single(await restarted.GetClientsByGameTypeAsync("MODERN")).ClientPath);
        await Assert.ThrowsAsync<InvalidOperationException>(() => software.CheckAndInstallAsync("modern", "Alpha", 0, CancellationToken.None));
    }

    [Fact]
    public async Task Patches_SelectedFromListAndAppendedToEveryClientOfTheType()
    {
        var software = Build().GetRequiredService<IPrimalSoftwareService>();
        var (newer, older) = (ClientFolder("1001"), ClientFolder("1000\n7"));
        Assert.True(await software.ImportExistingClientAsync(newer, "New", "Modern"));
        Assert.True(await software.ImportExistingClientAsync(older, "Old", "modern"));
        var clients = await software.GetClientsByGameTypeAsync("modern");
        var client = clients.Single(c => c.ClientPath == newer);
        Assert.True(client.IsImported);
        Assert.Equal(["modern/1000/7", "modern/1001/0"], (await software.GetAllClientGroupsAsync()).Keys.Order());

        Assert.Equal(1002, await software.CheckIfUpdateAvailableAsync(client, 5001));
        Assert.True(client.NeedsUpdate);
        Assert.Equal(0, await software.CheckIfUpdateAvailableAsync(client, 1001));
        Assert.False(client.NeedsUpdate);

        string? patchedType = null;
        var completed = new List<string?>();
        software.PatchingCompleted += type => patchedType = type;
        await software.AppendPatchAsync(1002, "modern", c => completed.Add(c.ClientName));

        Assert.Equal("modern", patchedType);
        Assert.Equal(["[I] New", "[I] Old"], completed.Order());
        Assert.Equal(["1002", "7"], File.ReadAllLines(Path.Combine(older, "version.dat")));
        Assert.True(File.Exists(Path.Combine(older, "data", "patch1001.txt")));
        Assert.False(File.Exists(Path.Combine(newer, "data", "patch1001.txt")));
        Assert.True(File.Exists(Path.Combine(newer, "data", "patch1002.txt")));
        Assert.Equal(["modern/1002/0", "modern/1002/7"], (await software.GetAllClientGroupsAsync()).Keys.Order());
    }

    [Fact]
    public async Task RemoveClients_UnlinkKeepsFiles_UninstallDeletes_TheirFavoritesGo()
    {
        var provider = Build();
        var software = provider.GetRequiredService<IPrimalSoftwareService>();
        var favorites = provider.GetRequiredService<IFavoritesService>();
        var (kept, deleted) = (ClientFolder("1001"), ClientFolder("1001"));
        await software.ImportExistingClientAsync(kept, "Kept", "modern");
        await software.ImportExistingClientAsync(deleted, "Deleted", "modern");
        Assert.False(await software.ImportExistingClientAsync(kept, "Again", "modern"));
        Assert.False(await software.ImportExistingClientAsync(Path.Combine(kept, "missing"), "Missing", "modern"));
        foreach (var client in await software.GetClientsByGameTypeAsync("modern"))
            await favorites.AddFavoriteAsync(Server("Alpha"), client);

        var clients = await software.GetClientsByGameTypeAsync("modern");
        Assert.True(await software.UnlinkClientAsync(clients.Single(c => c.ClientPath == kept)));
        Assert.True(await software.UninstallClientAsync(clients.Single(c => c.ClientPath == deleted)));

        Assert.True(Directory.Exists(kept));
        Assert.False(Directory.Exists(deleted));
        Assert.Empty(await software.GetClientsByGameTypeAsync("modern"));
        Assert.Empty(await favorites.GetFavoritesAsync());
        Assert.False(await software.UnlinkClientAsync(clients[0]));
    }

    [Fact]
    public async Task Favorites_AddOrderPersistAndCleanUp()
    {
        var home = NewHome();
        var provider = Build(home);
        var favorites = provider.GetRequiredService<IFavoritesService>();
        var state = provider.GetRequiredService<IStateService>();
        var changes = 0;
        favorites.FavoritesChanged += () => changes++;
        var client = new PrimalClient { ClientKey = "c1", ClientName = "One" };
        var bob = new PrimalAccount { Username = "bob", ServerId = "Alpha" };

        var plain = await favorites.AddFavoriteAsync(Server("Alpha"), client);
        var withBob = await favorites.AddFavoriteAsync(Server("Alpha"), client, bob);
        var gone = await favorites.AddFavoriteAsync(Server("Gone"), client);
        Assert.Equal(("One (bob)", "#3FA34D"), (withBob.EffectiveDisplayName, withBob.IconColor));
        Assert.True(await favorites.ExistsAsync("ALPHA", "C1", null));
        Assert.True(await favorites.ExistsAsync("alpha", "c1", "BOB"));
        Assert.False(await favorites.ExistsAsync("alpha", "c1", "ann"));

        await favorites.UpdateOrderAsync([gone.Id, plain.Id]);
        Assert.Equal([gone.Id, plain.Id, withBob.Id], state.Favorites.Select(f => f.Id));
        var restarted = Build(home).GetRequiredService<IFavoritesService>();
        Assert.Equal([gone.Id, plain.Id, withBob.Id], (await restarted.GetFavoritesAsync()).Select(f => f.Id));

        var removed = await favorites.ValidateAndCleanupAsync(
            new HashSet<string>(["alpha"], StringComparer.OrdinalIgnoreCase),
            new HashSet<string>(["C1"], StringComparer.OrdinalIgnoreCase),
            new HashSet<(string, string)>());
        Assert.Equal(2, removed);
        Assert.Equal([plain.Id], state.Favorites.Select(f => f.Id));
        Assert.True(await favorites.RemoveFavoriteAsync(plain.Id));
        Assert.False(await favorites.RemoveFavoriteAsync(plain.Id));
        Assert.Equal(6, changes);
    }

    [Fact]
    public async Task Accounts_SaveWithOrWithoutPassword_DeleteTakesItsFavorites()
    {
        var provider = Build();
        var accounts = provider.GetRequiredService<IAccountService>();
        var favorites = provider.GetRequiredService<IFavoritesService>();
        var changes = 0;
        accounts.AccountsChanged += () => changes++;

        Assert.True(await accounts.SaveAccountAsync(new LoginInfo { Username = "bob", ServerId = "Alpha", ServerName = "Alpha", Key = "pw", SavePassword = true }));
        Assert.True(await accounts.SaveAccountAsync(new LoginInfo { Username = "ann", ServerId = "Alpha", ServerName = "Alpha", Key = "secret", SaveUsername = true }));
        Assert.False(await accounts.SaveAccountAsync(new LoginInfo { Username = "nobody", Key = "x" }));

        Assert.Equal("pw", (await accounts.GetSavedCredentialsAsync("Alpha", "bob")).Key);
        Assert.Null((await accounts.GetSavedCredentialsAsync("Alpha", "ann")).Key);
        Assert.Null(await accounts.GetSavedCredentialsAsync("Beta", "bob"));
        var bob = (await accounts.GetAccountsForServerAsync("Alpha")).Single(a => a.Username == "bob");
        Assert.True(bob.HasPassword);

        await favorites.AddFavoriteAsync(Server("Alpha"), new PrimalClient { ClientKey = "c" }, bob);
        await accounts.DeleteAccountAsync(bob);

        Assert.Equal(["ann"], (await accounts.GetAccountsAsync()).Select(a => a.Username));
        Assert.Empty(await favorites.GetFavoritesAsync());
        Assert.Equal(3, changes);
    }

    [Fact]
    public async Task MagicLink_SavesTheLoginItCarries()
    {
        var provider = Build();
        var magicLinks = provider.GetRequiredService<IMagicLinkService>();
        var accounts = provider.GetRequiredService<IAccountService>();
        bool? processed = null;
        magicLinks.OnMagicLinkProcessed += ok => processed = ok;
        var token = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"username\":\"eve\",\"serverId\":\"Alpha\",\"serverName\":\"Alpha\",\"key\":\"k?>\"}"))
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');

        Assert.True(await magicLinks.ProcessMagicLinkAsync("primal://" + token + "/"));
        Assert.True(processed);
        Assert.Equal("k?>", (await accounts.GetSavedCredentialsAsync("Alpha", "eve")).Key);

        Assert.False(await magicLinks.ProcessMagicLinkAsync("primal://not*a*token"));
        Assert.False(processed);
    }

    [Fact]
    public async Task ConnectFile_UpdateReplacesTheServers_UnreadableReadsNull()
    {
        var connect = Build().GetRequiredService<IConnectConfigurationService>();
        var folder = NewHome();
        var path = connect.GetConnectJsonPath(folder);
        Assert.Equal(Path.Combine(folder, "connect.json"), path);
        Assert.Null(await connect.ReadConnectConfigurationAsync(path));
        File.WriteAllText(path, "{ broken");
        Assert.Null(await connect.ReadConnectConfigurationAsync(path));

        await connect.UpdateClientServerConfigurationAsync(folder, new ConnectConfiguration
        {
            ServerCount = 2,
            Servers = { ["Server0"] = new ServerInfo { Name = "A" }, ["Server1"] = new ServerInfo { Name = "B", Icon = 1 } }
        });
        await connect.UpdateClientServerConfigurationAsync(folder, new ConnectConfiguration
        {
            ServerCount = 1,
            Servers = { ["Server0"] = new ServerInfo { Name = "Local - X", Dns = "127.0.0.1", Port = 5816 } }
        });

        var read = await connect.ReadConnectConfigurationAsync(path);
        Assert.Equal(1, read!.ServerCount);
        var server0 = (JsonElement)Assert.Single(read.Servers, s => s.Key == "Server0").Value;
        Assert.Single(read.Servers);
        Assert.Equal(("127.0.0.1", 5816), (server0.GetProperty("Dns").GetString(), server0.GetProperty("Port").GetInt32()));
    }

    [Fact]
    public async Task Sessions_EndOnlyWhenTheGameAndItsChildrenHaveExited()
    {
        var sessions = Build().GetRequiredService<IGameSessionService>();
        var ended = new TaskCompletionSource<GameSessionResult>();
        sessions.SessionEnded += result => ended.TrySetResult(result);
        using var game = Process.Start("sh", ["-c", "sleep 3 & sleep 1.5"]);

        sessions.StartSession(new PrimalClient { ClientName = "Alpha", GameType = "modern" }, game.Id);

        Assert.True(sessions.IsGameTypeRunning("MODERN"));
        var ending = await ended.Task.WaitAsync(TimeSpan.FromSeconds(15));
        Assert.True(ending.Duration >= TimeSpan.FromSeconds(2.5), ending.Duration.ToString());
        Assert.False(sessions.IsGameRunning);
    }

    private sealed class Recorder : IObserver<ProgressInfo>
    {
        public List<ProgressInfo> Seen { get; } = [];
        public void OnNext(ProgressInfo value) { lock (Seen) Seen.Add(value); }
        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }
}
