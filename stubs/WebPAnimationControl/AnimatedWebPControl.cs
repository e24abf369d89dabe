// A stand-in for the WebPAnimationControl library, written from the client's markup: the
// animated WebP control takes the properties the markup sets and draws a blank placeholder.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace WebPAnimationControl.Controls;

public class AnimatedWebPControl : Control
{
    public static readonly StyledProperty<string?> SourceProperty =
        AvaloniaProperty.Register<AnimatedWebPControl, string?>(nameof(Source));
    public static readonly StyledProperty<bool> AutoStartProperty =
        AvaloniaProperty.Register<AnimatedWebPControl, bool>(nameof(AutoStart));
    public static readonly StyledProperty<bool> LoopProperty =
        AvaloniaProperty.Register<AnimatedWebPControl, bool>(nameof(Loop));
    public static readonly StyledProperty<Stretch> StretchProperty =
        AvaloniaProperty.Register<AnimatedWebPControl, Stretch>(nameof(Stretch), Stretch.Uniform);

    public string? Source { get => GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    public bool AutoStart { get => GetValue(AutoStartProperty); set => SetValue(AutoStartProperty, value); }
    public bool Loop { get => GetValue(LoopProperty); set => SetValue(LoopProperty, value); }
    public Stretch Stretch { get => GetValue(StretchProperty); set => SetValue(StretchProperty, value); }
}
