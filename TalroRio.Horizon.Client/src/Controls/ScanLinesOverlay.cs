using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace TalroRio.Horizon.Client.Controls;

/// <summary>
/// Thin dark horizontal lines every 3 pixels, laid over a panel for a CRT look.
/// </summary>
public class ScanLinesOverlay : Control
{
    private static readonly IBrush LineBrush = new SolidColorBrush(Color.FromArgb(60, 0, 0, 0));

    public override void Render(DrawingContext context)
    {
        for (double y = 0; y < Bounds.Height; y += 3)
            context.FillRectangle(LineBrush, new Rect(0, y, Bounds.Width, 1));
    }
}
