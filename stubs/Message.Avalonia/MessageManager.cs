// A stand-in for the Message.Avalonia toast library, written from the client's calls: a manager
// sends the messages it builds to the MessageHost with the same HostId.
namespace Message.Avalonia;

public class MessageManager
{
    public static MessageManager Default { get; } = new();

    public string? HostId { get; init; }

    public MessageBuilder CreateMessage() => new(this);

    public MessageBuilder CreateProgress() => new(this);

    // Shows the message with one button per text; gives the clicked text, or null when closed.
    public Task<string?> ShowInformationMessage(string message, IEnumerable<string> buttons)
    {
        var builder = CreateMessage().WithMessage(message);
        builder.Buttons = buttons.ToList();
        builder.ShowInfo();
        return builder.Result.Task;
    }
}
