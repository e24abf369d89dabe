using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using System.Reactive.Linq;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Client.Converters;
using TalroRio.Horizon.Client.ViewModels.Featured;
using TalroRio.Horizon.Client.ViewModels.Game;
using TalroRio.Horizon.Client.ViewModels.News;
using TalroRio.Horizon.Client.ViewModels.Route;
using TalroRio.Horizon.Client.ViewModels.Schedule;
using TalroRio.Horizon.Client.ViewModels.Server;
using TalroRio.Horizon.Client.Views.Components;
using TalroRio.Horizon.Domain.Enums;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Tests.Servers;

/// <summary>
/// The main window's server list, game types, routes, news, featured posts and schedule, through the
/// view models the views bind, against the stand-in's data.
/// </summary>
[Collection(StandInCollection.Name)]
public class ServersTests(StandIn standIn)
{
    /// <summary>
    /// Polls up to 200 × 50 ms (about 10 s), then asserts, so a timeout fails on the condition
    /// itself.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++) await Task.Delay(50);
        Assert.True(done());
    }

    [AvaloniaFact]
    public async Task Servers_ShowLiveStatus_AndTheChosenRouteLandsInState()
    {
        using var services = standIn.Build(out _);
        var servers = services.GetRequiredService<ServerViewModel>();
        var routes = services.GetRequiredService<RouteViewModel>();
        var state = services.GetRequiredService<IStateService>();

        // The server box as the main window shows it, while the list is filled off the UI thread as a retry does.
        var box = new FloatingHeaderComboBox { ItemsSource = servers.Servers };
        new Window { Content = box }.Show();
        // Fills the list from a worker thread. RunJobs then applies the queued UI updates before
        // the box is checked.
        await Task.Run(services.GetRequiredService<IPrimalServerSelectorService>().GetServerCollection);
        Dispatcher.UIThread.RunJobs();
        Assert.False(box.IsEmpty);

        // The status monitor started by the load pings both: the stand-in listens on the first one's port.
        await Until(() => servers.Servers.All(s => s.LastStatusCheck != DateTime.MinValue));
        // The status order follows the server order: the first server is reachable and the second
        // is not.
        Assert.Equal([true, false], servers.Servers.Select(s => s.Status));

        servers.SelectedServer = servers.Servers[1];
        Dispatcher.UIThread.RunJobs();
        Assert.Same(servers.Servers[1], state.SelectedServer);
        // The second server has no proxies, so the route picker is empty.
        Assert.False(routes.HasProxies);

        servers.SelectedServer = servers.Servers[0];
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(["Loopback A", "Loopback B"], routes.Proxies!.Select(p => p.Location));
        // Choosing a server with proxies puts its first route into state straight away.
        Assert.Same(routes.Proxies![0], state.SelectedProxy);
        routes.SelectRouteCommand.Execute(routes.Proxies![1]).Subscribe();
        Assert.Equal(1, state.SelectedProxy.Id);
    }

    [Fact]
    public async Task Status_AllProxiesUp_SomeUp_OrNoProxyHost()
    {
        using var services = standIn.Build(out _);
        var status = services.GetRequiredService<IServerStatusService>();
        // Every test server uses the GamePort, so only the proxy address decides whether something
        // answers.
        PrimalServer Server(params string[] addresses) => new("S", "local", "modern", true, standIn.GamePort,
            addresses.Select(a => new PrimalProxy { Address = a }).ToArray(), "", 0);

        // Both proxies reach the listener, so every proxy is up and the result is true.
        Assert.True(await status.PingServerAsync(Server("127.0.0.1", "127.0.0.1")));
        // 127.0.0.2 is loopback too, but nothing listens there.
        Assert.Null(await status.PingServerAsync(Server("127.0.0.1", "127.0.0.2")));
        // Without proxies the host is server_config + the portal's domain, which does not resolve here.
        Assert.False(await status.PingServerAsync(Server()));
    }

    [AvaloniaFact]
    public async Task GameTypeTabs_ComeFromTheServers_AndSelectTheType()
    {
        using var services = standIn.Build(out _);
        var tabs = services.GetRequiredService<GameTypeViewModel>();
        var state = services.GetRequiredService<IStateService>();

        // As at start: the view activates before the servers are there.
        tabs.OnActivated();
        await services.GetRequiredService<IPrimalServerSelectorService>().GetServerCollection();
        Dispatcher.UIThread.RunJobs();

        Assert.Equal(["Modern", "Classic"], tabs.GameTypes.Select(t => t.DisplayName));
        Assert.Equal("modern", state.SelectedGameType);
        var seen = new List<string?>();
        // IsActive has to raise a change notification, or the bound tabs would keep their old
        // look.
        tabs.GameTypes[1].PropertyChanged += (_, e) => seen.Add(e.PropertyName);
        tabs.SelectGameTypeCommand.Execute(tabs.GameTypes[1]).Subscribe();
        Assert.Equal("classic", state.SelectedGameType);
        Assert.Equal([false, true], tabs.GameTypes.Select(t => t.IsActive));
        Assert.Contains("IsActive", seen);

        var categories = services.GetRequiredService<IPrimalCategoryService>();
        Assert.Equal("Classic", (await categories.GetCategoryByFileVersionAsync("1001"))?.Category);
        // A file version with no category gives null rather than a default category.
        Assert.Null(await categories.GetCategoryByFileVersionAsync("4242"));
    }

    [Fact]
    public async Task News_ListsPublishedNonFeaturePosts_NewestFirst_WithTheirTypes()
    {
        using var services = standIn.Build(out _);
        var news = services.GetRequiredService<NewsViewModel>();

        await news.LoadNewsAsync();

        Assert.Equal([(1, NewsType.news), (2, NewsType.changelog), (3, NewsType.news), (4, NewsType.launcher)],
            news.NewsItems.Select(n => (n.Id, n.Type)));
        // Compared in UTC so the result does not depend on the machine's time zone.
        Assert.Equal(("Team", new DateTime(2026, 1, 5, 10, 0, 0)), (news.NewsItems[0].Author, news.NewsItems[0].Date.ToUniversalTime()));
    }

    [AvaloniaFact]
    public void HtmlBody_NestedTagsAreRenderedOnce()
    {
        var inlines = (List<Inline>)HtmlToInlinesConverter.Instance.Convert("<p>A <b>b <i>c</i><br>d</b> e</p>", typeof(object), null, null!)!;

        // Each text piece appears once even inside nested tags. <br> and the closing </p> each
        // become a line break.
        Assert.Equal(["A ", "b ", "c", "\n", "d", " e", "\n"], inlines.Select(i => i is Run r ? r.Text : "\n"));
        var c = (Run)inlines[2];
        Assert.Equal((FontWeight.Bold, FontStyle.Italic), (c.FontWeight, c.FontStyle));
        // " e" follows the closing </b>, so it goes back to normal weight.
        Assert.Equal(FontWeight.Normal, ((Run)inlines[5]).FontWeight);
    }

    [AvaloniaFact]
    public async Task Featured_RotatesThroughTheFeaturePosts_WithImagesOnThePortal()
    {
        using var services = standIn.Build(out _);
        var featured = services.GetRequiredService<FeaturedViewModel>();

        // Featured posts load on their own after construction; nothing else triggers the load.
        await Until(() => featured.FeaturedItems.Count > 0);
        Assert.Equal(["New season", "Double experience week"], featured.FeaturedItems.Select(f => f.Title));
        Assert.Equal(standIn.BaseUrl + "/assets/feature1.png", featured.FeaturedItems[0].Image);

        // Going back from index 0 wraps to the last of the two posts, and Next wraps back to 0.
        featured.PreviousCommand.Execute().Subscribe();
        Assert.Equal(1, featured.SelectedIndex);
        featured.NextCommand.Execute().Subscribe();
        Assert.Equal(0, featured.SelectedIndex);
    }

    [AvaloniaFact]
    public async Task Schedule_ShowsTheNextWeeklyMonthlyAndSingleEvents_InOrder_AndTheAlarmChoiceIsSaved()
    {
        using var services = standIn.Build(out var home);
        var schedule = services.GetRequiredService<ScheduleViewModel>();
        await services.GetRequiredService<IPrimalServerSelectorService>().GetServerCollection();

        await Until(() => schedule.Events.Count > 0);
        Assert.Equal("Local Online", schedule.ServerName);

        // The stand-in's "local" events, worked out day by day (UTC): weekly on their weekday,
        // ThirdWednesday on the 15th-21st, LastFriday in the month's last seven days.
        var now = DateTimeOffset.UtcNow;
        var today = DateOnly.FromDateTime(now.UtcDateTime);
        DateTimeOffset At(DateOnly d, int h, int m = 0) => new(d.ToDateTime(new TimeOnly(h, m)), TimeSpan.Zero);
        // 62 days always hold each monthly event at least once. Keeping events whose end has not
        // passed means an event in progress still counts.
        var expected = Enumerable.Range(0, 62).Select(today.AddDays).SelectMany(d => new (string Name, DateTimeOffset Start, DateTimeOffset End)?[]
            {
                d.DayOfWeek == DayOfWeek.Saturday ? ("Guild War", At(d, 19), At(d, 20)) : null,
                d.DayOfWeek == DayOfWeek.Tuesday ? ("Treasure Hunt", At(d, 12), At(d, 12, 30)) : null,
                d.DayOfWeek == DayOfWeek.Thursday ? ("Treasure Hunt", At(d, 20), At(d, 20)) : null,
                d.DayOfWeek == DayOfWeek.Wednesday && d.Day is >= 15 and <= 21 ? ("Monthly Tournament", At(d, 18), At(d, 19, 30)) : null,
                d.DayOfWeek == DayOfWeek.Friday && d.AddDays(7).Month != d.Month ? ("Month-End Market", At(d, 16), At(d, 16)) : null,
            })
            .OfType<(string Name, DateTimeOffset Start, DateTimeOffset End)>()
            .Where(e => e.End >= now).OrderBy(e => e.Start).Take(6).Select(e => (e.Name, e.Start));
        Assert.Equal(expected, schedule.Events.Select(e => (e.Header, e.StartTime)));
        // UpcomingEvents is every event after the first.
        Assert.Equal(schedule.Events.Skip(1), schedule.UpcomingEvents);

        await schedule.ToggleAlarmCommand.Execute();
        Assert.True(schedule.AlarmEnabled);
        Assert.Contains("\"EventAlarmEnabled\": true", File.ReadAllText(Path.Combine(home, ".config/TalroRio/launcher-settings.json")));
    }
}
