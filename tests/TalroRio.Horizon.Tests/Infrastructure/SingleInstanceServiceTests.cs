using TalroRio.Horizon.Infrastructure.Services;

namespace TalroRio.Horizon.Tests.Infrastructure;

[Collection(InfrastructureAppData.Name)]
public class SingleInstanceServiceTests
{
    [Fact]
    public async Task A_second_start_hands_its_arguments_to_the_first_and_cannot_take_the_lock()
    {
        // Points the instance lock and channel at a new HOME.
        TempDirs.NewAppData();
        using var first = new SingleInstanceService();
        Assert.False(first.CheckIfInstanceRunning());
        Assert.True(first.TryAcquireInstance());
        var received = new TaskCompletionSource<string[]>();
        // Subscribed before the second instance sends, so no message is missed.
        first.ArgumentsReceived += args => received.TrySetResult(args);

        using var second = new SingleInstanceService();
        Assert.True(second.CheckIfInstanceRunning());
        Assert.False(second.TryAcquireInstance());
        // The argument contains a space and must arrive as one item.
        second.SendArgsToRunningInstance([ "primal://login?token=a b" ]);
        // The timeout makes a lost message fail the test instead of hanging it.
        Assert.Equal([ "primal://login?token=a b" ], await received.Task.WaitAsync(TimeSpan.FromSeconds(10)));

        // Disposing the first instance frees the lock for the second.
        first.Dispose();
        Assert.False(second.CheckIfInstanceRunning());
        Assert.True(second.TryAcquireInstance());
    }
}
