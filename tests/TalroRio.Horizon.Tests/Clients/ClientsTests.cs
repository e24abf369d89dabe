using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Message.Avalonia;
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Client.ViewModels.Client;
using TalroRio.Horizon.Client.ViewModels.Installation;
using TalroRio.Horizon.Client.ViewModels.ManageClients;
using TalroRio.Horizon.Client.ViewModels.Settings;
using TalroRio.Horizon.Client.Services;
using TalroRio.Horizon.Client.Views.Components;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;

namespace TalroRio.Horizon.Tests.Clients;

/// <summary>
/// The client jobs as the main window runs them: the view models' commands against the stand-in,
/// with the toasts shown in a window holding both toast hosts and answered by their own buttons.
/// </summary>
[Collection(StandInCollection.Name)]
public class ClientsTests(StandIn standIn)
{
    private static async Task<T> Toast<T>(Window window) where T : Control
    {
        for (var i = 0; i < 200; i++, await Task.Delay(25))
        {
            Dispatcher.UIThread.RunJobs();
            if (window.GetVisualDescendants().OfType<T>().FirstOrDefault() is { } toast) return toast;
        }
        throw new TimeoutException(typeof(T).Name);
    }

    private static void Click(Control toast, string button) =>
        toast.FindControl<Button>(button)!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>Servers loaded as at start, "Local Online" (modern, patch 1002) chosen, toast hosts on screen.</summary>
    private static async Task<(ClientViewModel, Window)> Start(IServiceProvider services)
    {
        await services.GetRequiredService<IPrimalServerSelectorService>().GetServerCollection();
        var state = services.GetRequiredService<IStateService>();
        state.SelectedGameType = "modern";
        var clients = services.GetRequiredService<ClientViewModel>();
        state.SelectedServer = state.Servers[0];
        var window = new Window { Content = new Panel { Children = { new MessageHost(), new MessageHost { HostId = "CenterDown" } } } };
        window.Show();
        return (clients, window);
    }

    [AvaloniaFact]
    public async Task Install_ThroughCreationToast_ThenManageClientsUninstalls()
    {
        using var services = standIn.Build(out var home);
        var (clients, window) = await Start(services);
        var progress = new List<ProgressInfo>();
        using var watch = services.GetRequiredService<IProgressService>().ProgressUpdates.Subscribe(progress.Add);

        // No name given: the install takes the game type's name instead of the type's own folder.
        await services.GetRequiredService<InstallationViewModel>().InstallClientCommand.Execute("").ToTask();
        var creating = clients.CreateNewClientCommand.Execute().ToTask();
        var card = await Toast<ClientCreationToastCard>(window);
        card.FindControl<TextBox>("ClientNameBox")!.Text = "  ";
        Assert.False(card.FindControl<Button>("CreateButton")!.IsEnabled);
        card.FindControl<TextBox>("ClientNameBox")!.Text = "Alpha";
        Click(card, "CreateButton");
        await creating;

        Assert.Equal(["Alpha", "modern"], clients.FilteredClients.Select(c => c.ClientName).Order());
        var client = clients.FilteredClients.First(c => c.ClientName == "Alpha");
        Assert.Equal(1002, client.CurrentVersion);
        Assert.True(File.Exists(Path.Combine(client.ClientPath!, "data", "patch1002.txt")));
        Assert.Contains(progress, p => p.Tag == "Alpha" && p.Status == OperationStatus.Extracting);
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            services.GetRequiredService<IPrimalSoftwareService>().CheckAndInstallAsync("Modern", "Alpha", 0, CancellationToken.None));
        using (var restarted = standIn.Build(home))
            Assert.Contains(await restarted.GetRequiredService<IPrimalSoftwareService>().GetClientsByGameTypeAsync("modern"), c => c.ClientPath == client.ClientPath);

        var manage = services.GetRequiredService<ManageClientsViewModel>();
        await manage.RefreshCommand.Execute().ToTask();
        manage.SelectedClient = Assert.Single(manage.ClientGroups).Clients.First(c => c.ClientName == "Alpha");
        var removing = manage.UninstallSelectedCommand.Execute().ToTask();
        Click(await Toast<ConfirmationToastCard>(window), "ConfirmButton");
        await removing;

        Assert.False(Directory.Exists(client.ClientPath));
        Assert.Equal("modern", Assert.Single(Assert.Single(manage.ClientGroups).Clients).ClientName);
        window.Close();
    }

    [AvaloniaFact]
    public async Task Imported_IsPatchedToTheServersPatch_ThenUnlinkKeepsItsFiles()
    {
        using var services = standIn.Build(out var home);
        var (clients, window) = await Start(services);
        var folder = Path.Combine(home, "Game");
        System.Diagnostics.Process.Start("cp", ["-r", Path.Combine(StandIn.Root, "stubs/GameClient"), folder])!.WaitForExit();
        File.WriteAllText(Path.Combine(folder, "version.dat"), "1000\n7\n");
        var software = services.GetRequiredService<IPrimalSoftwareService>();

        Assert.True(await software.ImportExistingClientAsync(folder, "Old", "modern"));
        Assert.False(await software.ImportExistingClientAsync(folder, "Again", "modern"));
        Assert.False(await software.ImportExistingClientAsync(Path.Combine(folder, "missing"), "Missing", "modern"));
        await clients.ReloadClientsAsync();
        var raised = new List<string?>();
        clients.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        await clients.ClientCheckUpdatesCommand.Execute().ToTask();
        Assert.Equal(("[I] Old", 1000, true), (clients.SelectedClient!.ClientName, clients.SelectedClient.CurrentVersion, clients.NeedsUpdate));
        // Quick login hides once the check finds the client outdated.
        Assert.Contains(nameof(clients.ShowQuickLogin), raised.SkipWhile(name => name != nameof(clients.NeedsUpdate)));

        await clients.UpdateClientCommand.Execute().ToTask();
        // The patch number replaces the first line only.
        Assert.Equal(["1002", "7"], File.ReadAllLines(Path.Combine(folder, "version.dat")));
        Assert.False(clients.NeedsUpdate);

        await clients.ClearClientLogsCommand.Execute(clients.SelectedClient).ToTask();
        Assert.False(Directory.Exists(Path.Combine(folder, "LOG")));
        clients.OpenSelectedClientConfigurationCommand.Execute(clients.SelectedClient).Subscribe();
        Assert.Equal("[I] Old", ((SettingsViewModel)services.GetRequiredService<INavigationService>().CurrentView).SelectedClient?.ClientName);

        var favorites = services.GetRequiredService<IFavoritesService>();
        await favorites.AddFavoriteAsync(services.GetRequiredService<IStateService>().SelectedServer, clients.SelectedClient);
        var removing = clients.RemoveSelectedClientCommand.Execute(clients.SelectedClient).ToTask();
        Click(await Toast<ConfirmationToastCard>(window), "ConfirmButton");
        await removing;
        Assert.True(File.Exists(Path.Combine(folder, "Conquer.exe")));
        Assert.Empty(await favorites.GetFavoritesAsync());
        Assert.True(clients.NeedsInstall);
        window.Close();
    }
}
