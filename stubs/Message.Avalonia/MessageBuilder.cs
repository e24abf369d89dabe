// A stand-in for the Message.Avalonia toast library, written from the client's calls: the fluent
// builder of one toast. Show* puts it into its host; it goes on Dismiss, the close button, a
// button's click, the end of its duration or the end of its progress work.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Message.Avalonia.Models;

namespace Message.Avalonia;

public class MessageBuilder
{
    private readonly MessageManager _manager;
    private readonly CancellationTokenSource _cts = new();
    private string? _title, _message;
    private object? _content;
    private (IBrush? Brush, Thickness Thickness, CornerRadius Radius)? _border;
    private double? _duration;
    private bool _hideIcon, _hideClose;
    private Func<MessageProgress, CancellationToken, Task>? _work;
    private Border? _toast;
    internal List<string>? Buttons;
    internal readonly TaskCompletionSource<string?> Result = new();

    internal MessageBuilder(MessageManager manager) => _manager = manager;

    public MessageBuilder WithTitle(string title) { _title = title; return this; }
    public MessageBuilder WithMessage(string message) { _message = message; return this; }
    public MessageBuilder WithContent(object content) { _content = content; return this; }
    public MessageBuilder WithBorder(IBrush? brush, Thickness thickness, CornerRadius cornerRadius) { _border = (brush, thickness, cornerRadius); return this; }
    public MessageBuilder WithDuration(double seconds) { _duration = seconds; return this; }
    public MessageBuilder HideIcon() { _hideIcon = true; return this; }
    public MessageBuilder HideClose() { _hideClose = true; return this; }
    // The token is cancelled when the message is closed; the message goes when the work ends.
    public MessageBuilder WithProgress(Func<MessageProgress, CancellationToken, Task> work) { _work = work; return this; }
    public MessageBuilder WithProgress(Func<MessageProgress, Task> work) => WithProgress((p, _) => work(p));

    public void ShowInfo() => Show("info", "ℹ", Colors.DeepSkyBlue);
    public void ShowSuccess() => Show("success", "✔", Colors.LimeGreen);
    public void ShowWarning() => Show("warning", "⚠", Colors.Orange);
    public void ShowError() => Show("error", "✖", Colors.IndianRed);

    public void Dismiss()
    {
        _cts.Cancel();
        Result.TrySetResult(null);
        Dispatcher.UIThread.Post(() => { if (_toast != null) MessageHost.Remove(_toast); });
    }

    private void Show(string kind, string glyph, Color color) => Dispatcher.UIThread.Post(() =>
    {
        var body = new StackPanel { Spacing = 6 };
        if (_title != null) body.Children.Add(new TextBlock { Text = _title, FontWeight = FontWeight.Bold, TextWrapping = TextWrapping.Wrap });
        if (_message != null) body.Children.Add(new TextBlock { Text = _message, TextWrapping = TextWrapping.Wrap });
        if (_content != null) body.Children.Add(new ContentControl { Content = _content });
        if (Buttons != null)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var text in Buttons)
            {
                var button = new Button { Content = text };
                button.Click += (_, _) => { Result.TrySetResult(text); Dismiss(); };
                row.Children.Add(button);
            }
            body.Children.Add(row);
        }

        var panel = new DockPanel();
        if (!_hideIcon)
        {
            var icon = new TextBlock { Text = glyph, Foreground = new SolidColorBrush(color), FontSize = 18, Margin = new Thickness(0, 0, 10, 0) };
            DockPanel.SetDock(icon, Dock.Left);
            panel.Children.Add(icon);
        }
        if (!_hideClose)
        {
            var close = new Button { Content = "✕", VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(10, 0, 0, 0) };
            close.Click += (_, _) => Dismiss();
            DockPanel.SetDock(close, Dock.Right);
            panel.Children.Add(close);
        }
        panel.Children.Add(body);

        _toast = new Border { Child = panel, Classes = { "message", kind } };
        if (_border is var (brush, thickness, radius))
        {
            _toast.BorderBrush = brush;
            _toast.BorderThickness = thickness;
            _toast.CornerRadius = radius;
        }
        MessageHost.Place(_manager.HostId, _toast);

        if (_duration is { } seconds) DispatcherTimer.RunOnce(Dismiss, TimeSpan.FromSeconds(seconds));
        if (_work != null)
        {
            var status = new TextBlock { TextWrapping = TextWrapping.Wrap };
            var bar = new ProgressBar { IsIndeterminate = true, Minimum = 0, Maximum = 100 };
            body.Children.Add(status);
            body.Children.Add(bar);
            _ = Run(new MessageProgress((text, value) =>
            {
                status.Text = text;
                bar.IsIndeterminate = value is null;
                bar.Value = value ?? 0;
            }));
        }
    });

    private async Task Run(MessageProgress progress)
    {
        try { await _work!(progress, _cts.Token); }
        catch (Exception ex) { Console.WriteLine($"Message.Avalonia: progress work failed: {ex.Message}"); }
        finally { Dismiss(); }
    }
}
