using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Domain.Interfaces;

namespace TalroRio.Horizon.Tests.Start;

[Collection(StandInCollection.Name)]
public class StartTests(StandIn standIn)
{
    [Fact]
    public async Task ServersLoadIntoStateAsAtStart()
    {
        using var services = standIn.Build(out _);

        // As App.LoadServersAsync does.
        await services.GetRequiredService<IPrimalServerSelectorService>().GetServerCollection();

        var servers = services.GetRequiredService<IStateService>().Servers;
        // Names must arrive in this order.
        Assert.Equal(["Local Online", "Down Server"], servers.Select(s => s.ServerName));
        Assert.Equal(standIn.GamePort, servers[0].Port);
    }
}
