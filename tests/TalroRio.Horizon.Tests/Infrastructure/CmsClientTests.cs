using System.Net;
using System.Text;
using System.Text.Json;
using Refit;
using TalroRio.Horizon.Infrastructure.PrimalCore;

namespace TalroRio.Horizon.Tests.Infrastructure;

/// <summary>
/// The content API's replies, in the JSON shape the stand-in server serves, read through the
/// generated Refit client with the serializer settings AddInfrastructureServices uses.
/// </summary>
public class CmsClientTests
{
    /// <summary>
    /// Answers from the table by path; any other path gets a 500.
    /// </summary>
    private sealed class Replies(Dictionary<string, string> byPath) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
            => Task.FromResult(byPath.TryGetValue(request.RequestUri!.AbsolutePath, out var json)
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json"), RequestMessage = request }
                : new HttpResponseMessage(HttpStatusCode.InternalServerError) { RequestMessage = request });
    }

    private static PrimalServerClient Client(Dictionary<string, string> byPath)
    {
        // Snake-case naming maps JSON names such as server_name to ServerName.
        var settings = new RefitSettings
        {
            ContentSerializer = new SystemTextJsonContentSerializer(new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower, PropertyNameCaseInsensitive = true
            })
        };
        // Nothing listens on this address; the handler answers every request.
        var http = new HttpClient(new Replies(byPath)) { BaseAddress = new Uri("http://127.0.0.1:9") };
        return new PrimalServerClient(RestService.For<IPrimalCms>(http, settings));
    }

    [Fact]
    public async Task Servers_and_server_events_map_to_the_domain()
    {
        var client = Client(new()
        {
            ["/items/servers"] = """
                {"data":{"server_collection":[{"server_name":"Local","server_config":"local","game_type":"modern",
                 "is_active":true,"port":5816,"icon_color":"#3FA34D","patch_number":1002,
                 "proxies":[{"location":"A","address":"127.0.0.1"},{"location":"B","address":"127.0.0.2"}]}]}}
                """,
            ["/items/server_events"] = """
                {"data":{"collection":[{"server_config_value":"Local",
                 "weekly_events":[{"name":"War","schedule":[{"day":"Saturday","start_time_utc":"19:00","end_time_utc":"20:30"}]}],
                 "monthly_events":[{"name":"Cup","pattern":"ThirdWednesday","start_time_utc":"18:00"}],
                 "single_events":[{"name":"Party","start":"2030-06-01T18:00:00+00:00","end":null}]}]}}
                """
        });

        var server = Assert.Single(await client.GetServersAsync());
        Assert.Equal(("Local", "local", "modern", 5816, 1002), (server.ServerName, server.ServerConfig, server.GameType, server.Port, server.PatchNumber));
        // Proxies get ids 0, 1, … by their position in the reply.
        Assert.Equal([ (byte)0, (byte)1 ], server.Proxies!.Select(p => p.Id));
        Assert.Equal("127.0.0.2", server.Proxies![1].Address);

        // Looked up as "local" although the reply says "Local".
        var events = (await client.GetServerEventsAsync())["local"];
        var weekly = Assert.Single(Assert.Single(events.WeeklyEvents).Schedule);
        Assert.Equal((DayOfWeek.Saturday, new TimeOnly(19, 0), new TimeOnly(20, 30)), (weekly.Day, weekly.StartTimeUtc, weekly.EndTimeUtc));
        var monthly = Assert.Single(events.MonthlyEvents);
        // A monthly event without end_time_utc has the default TimeOnly as its end.
        Assert.Equal((Domain.ServerModels.MonthlyPattern.ThirdWednesday, default(TimeOnly)), (monthly.Pattern, monthly.EndTimeUtc));
        Assert.Null(Assert.Single(events.SingleEvents).End);
    }

    [Fact]
    public async Task Unreadable_or_failing_event_replies_give_no_events()
    {
        // "Caturday" is no day: the whole reply yields no events rather than an exception.
        var client = Client(new() { ["/items/server_events"] = """{"data":{"collection":[{"server_config_value":"x","weekly_events":[{"name":"W","schedule":[{"day":"Caturday","start_time_utc":"1:00"}]}]}]}}""" });
        Assert.Empty(await client.GetServerEventsAsync());
        // No route matches, so the reply is a 500, which also yields no events.
        Assert.Empty(await Client(new()).GetServerEventsAsync());
    }
}
