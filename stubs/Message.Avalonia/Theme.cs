// A stand-in for the Message.Avalonia toast library, written from the client's markup
// (<msg:Theme /> in App.axaml): the styles of the host and of its toasts.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace Message.Avalonia;

public class Theme : Styles
{
    public Theme()
    {
        Add(new Style(x => x.OfType<MessageHost>())
        {
            Setters = { new Setter(StackPanel.SpacingProperty, 8d) }
        });
        Add(new Style(x => x.OfType<Border>().Class("message"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0xF0, 0x1E, 0x1E, 0x22))),
                new Setter(Border.BorderBrushProperty, Brushes.Gray),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(4)),
                new Setter(Decorator.PaddingProperty, new Thickness(12)),
                new Setter(Layoutable.MinWidthProperty, 260d),
                new Setter(Layoutable.MaxWidthProperty, 440d),
                new Setter(TextElement.ForegroundProperty, Brushes.White)
            }
        });
    }
}
