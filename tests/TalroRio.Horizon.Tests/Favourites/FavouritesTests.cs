using System.Reactive.Linq;
using System.Reflection;
using System.Text.Json;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Client;
using TalroRio.Horizon.Client.ViewModels.Client.Favorites;
using TalroRio.Horizon.Client.ViewModels.Game;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;

namespace TalroRio.Horizon.Tests.Favourites;

/// <summary>
/// Tests in this collection share the StandIn fixture and, as one xUnit collection, never run
/// alongside each other.
/// </summary>
[Collection(StandInCollection.Name)]
public class FavouritesTests(StandIn standIn)
{
    /// <summary>
    /// As a user gets there: servers loaded, the stand-in game client imported (key "GameClient"),
    /// bob saved for "Local Online", and all three selected.
    /// </summary>
    private static async Task<IStateService> SelectAllAsync(ServiceProvider services)
    {
        var state = services.GetRequiredService<IStateService>();
        // Loads the server list; state.Servers[0] below relies on it being filled.
        await services.GetRequiredService<IPrimalServerSelectorService>().GetServerCollection();
        var software = services.GetRequiredService<IPrimalSoftwareService>();
        Assert.True(await software.ImportExistingClientAsync(Path.Combine(StandIn.Root, "stubs/GameClient"), "Game", "modern"));
        var accounts = services.GetRequiredService<IAccountService>();
        Assert.True(await accounts.SaveAccountAsync(new LoginInfo { Username = "bob", Key = "pw", ServerId = "Local Online", ServerName = "Local Online", SavePassword = true }));
        state.SelectedServer = state.Servers[0];
        state.SelectedClient = (await software.GetClientsByGameTypeAsync("modern")).Single();
        state.SelectedAccount = (await accounts.GetAccountsAsync()).Single();
        return state;
    }

    /// <summary>
    /// Polls at most 100 times with 20 ms pauses, so roughly two seconds plus job time, then fails
    /// the test if the condition still does not hold.
    /// </summary>
    private static async Task WaitFor(Func<bool> done)
    {
        for (var i = 0; i < 100 && !done(); i++)
        {
            // Runs work posted to the UI thread, so the favourites list can update while this loop
            // waits.
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        Assert.True(done());
    }

    [AvaloniaFact]
    public async Task AddToFavorites_ShowsTheCard_TheSameAgainRemovesIt()
    {
        using var services = standIn.Build(out _);
        await SelectAllAsync(services);
        var game = services.GetRequiredService<GameViewModel>();

        // The command finishes before the card list catches up, hence the wait that follows.
        await game.AddToFavoritesCommand.Execute();
        await WaitFor(() => game.FavoritesViewModel.FavoriteItems.Count == 1);
        var card = game.FavoritesViewModel.FavoriteItems[0];
        Assert.Equal(("Local Online", "GameClient", "bob", "[I] Game (bob)"), (card.ServerName, card.Favorite.ClientKey, card.AccountUsername, card.DisplayName));
        Assert.True(card.IsSelected);

        // ExistsAsync finds the same server, client and account, so the button takes it away.
        await game.AddToFavoritesCommand.Execute();
        await WaitFor(() => game.FavoritesViewModel.FavoriteItems.Count == 0);
        Assert.Empty(await services.GetRequiredService<IFavoritesService>().GetFavoritesAsync());
    }

    [AvaloniaFact]
    public async Task SelectCard_RestoresServerClientAndAccount()
    {
        using var services = standIn.Build(out _);
        var state = await SelectAllAsync(services);
        var favorites = services.GetRequiredService<IFavoritesService>();
        await favorites.AddFavoriteAsync(state.SelectedServer, state.SelectedClient, state.SelectedAccount);
        // The second favourite has no account, so selecting its card must leave no account
        // selected.
        await favorites.AddFavoriteAsync(state.SelectedServer, state.SelectedClient);
        var cards = services.GetRequiredService<ClientFavoritesViewModel>();
        await WaitFor(() => cards.FavoriteItems.Count == 2);
        // Both selections and the client list are emptied, so selecting a card has to restore the
        // server, client and account on its own.
        state.ClearAllSelections();
        state.Clients.Clear();

        // Cards follow the order the favourites were added: index 0 is the one with bob.
        await cards.FavoriteItems[0].SelectCommand.Execute();
        await WaitFor(() => state.SelectedAccount?.Username == "bob");
        Assert.Equal(("Local Online", "GameClient"), (state.SelectedServer.ServerName, state.SelectedClient.ClientKey));
        Assert.Equal([true, false], cards.FavoriteItems.Select(c => c.IsSelected));

        await cards.FavoriteItems[1].SelectCommand.Execute();
        await WaitFor(() => state.SelectedAccount == null);
        Assert.Equal([false, true], cards.FavoriteItems.Select(c => c.IsSelected));
    }

    [AvaloniaFact]
    public async Task RemoveCard_TakesItOutOfTheSavedList()
    {
        using var services = standIn.Build(out var home);
        var state = await SelectAllAsync(services);
        var favorites = services.GetRequiredService<IFavoritesService>();
        // The favourite without an account is added first and is the one expected to stay.
        var kept = await favorites.AddFavoriteAsync(state.SelectedServer, state.SelectedClient);
        await favorites.AddFavoriteAsync(state.SelectedServer, state.SelectedClient, state.SelectedAccount);
        var cards = services.GetRequiredService<ClientFavoritesViewModel>();
        await WaitFor(() => cards.FavoriteItems.Count == 2);

        // Index 1 is the favourite with the account.
        await cards.FavoriteItems[1].RemoveCommand.Execute();
        await WaitFor(() => cards.FavoriteItems.Count == 1);
        Assert.Equal(kept.Id, cards.FavoriteItems[0].Id);
        // Reads the saved file itself, so removal has to reach disk and not only the list.
        var saved = JsonSerializer.Deserialize<List<Favorite>>(File.ReadAllText(Path.Combine(home, ".config/TalroRio/favorites.json")))!;
        Assert.Equal([kept.Id], saved.Select(f => f.Id));
    }

    /// <summary>
    /// App.ValidateFavoritesOnStartupAsync, as the start runs it after loading the servers: server
    /// names and client keys match in any case; accounts by exact username and server id.
    /// </summary>
    [Fact]
    public async Task StartUpCleanup_DropsFavouritesWhoseServerClientOrAccountIsGone()
    {
        using var services = standIn.Build(out var home);
        // AccountServerId is set only when a username is given.
        Favorite Fav(string server, string key, string? user = null, string? serverId = "Local Online") =>
            new() { ServerName = server, ClientKey = key, AccountUsername = user, AccountServerId = user == null ? null : serverId };
        // Only the first two should survive: case-different server and client names still match.
        // The rest have an unknown server, an uninstalled client, a username in other case, or
        // another server id.
        var stored = new List<Favorite>
        {
            Fav("LOCAL ONLINE", "gameclient"), Fav("Local Online", "GameClient", "bob"),
            Fav("Gone Server", "GameClient"), Fav("Local Online", "Uninstalled"),
            Fav("Local Online", "GameClient", "BOB"), Fav("Local Online", "GameClient", "bob", "Down Server")
        };
        // Written as this test's saved favourites file, under its own HOME.
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(home, ".config/TalroRio")).FullName, "favorites.json"), JsonSerializer.Serialize(stored));
        await SelectAllAsync(services);

        // App.Services is static, so it is reset in the finally block and no other test sees this
        // provider.
        var appServices = typeof(App).GetProperty(nameof(App.Services))!;
        appServices.SetValue(null, services);
        try
        {
            // The method is non-public and static, so it is found and called through reflection;
            // its Task is awaited.
            await (Task)typeof(App).GetMethod("ValidateFavoritesOnStartupAsync", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null)!;
        }
        finally
        {
            appServices.SetValue(null, null);
        }

        // The survivors keep the order in which they were stored.
        Assert.Equal(stored.Take(2).Select(f => f.Id), (await services.GetRequiredService<IFavoritesService>().GetFavoritesAsync()).Select(f => f.Id));
    }
}
