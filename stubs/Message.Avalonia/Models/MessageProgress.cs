// A stand-in for the Message.Avalonia toast library, written from the client's calls: the handle a
// progress message's work reports through. A null value shows the bar as indeterminate.
using Avalonia.Threading;

namespace Message.Avalonia.Models;

public class MessageProgress
{
    private readonly Action<string, double?> _update;

    internal MessageProgress(Action<string, double?> update) => _update = update;

    public void Report(string message, double? value = null) =>
        Dispatcher.UIThread.Post(() => _update(message, value));
}
