/*
 * Spins a pressed image one full turn over 200 ms with cubic ease-in-out by animating the angle of
 * its rotate transform, which is created on the first press and reused after that.
 */
using System;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Styling;

namespace TalroRio.Horizon.Client.Views.Main.Navigation;

public partial class TopBarView : UserControl
{
    public TopBarView()
    {
        InitializeComponent();
    }

    private void OnPrimalCogPressed(object? sender, PointerPressedEventArgs e)
    {
        // Presses from any sender that is not an Image are ignored.
        if (sender is not Image image)
            return;

        // Ensure it has a rotation transform we can animate
        if (image.RenderTransform is not RotateTransform rotateTransform)
        {
            rotateTransform = new RotateTransform(0);
            image.RenderTransform = rotateTransform;
        }

        // Rotate around the centre of the image's current bounds
        rotateTransform.CenterX = image.Bounds.Width / 2.0;
        rotateTransform.CenterY = image.Bounds.Height / 2.0;

        var animation = new Animation
        {
            Duration = TimeSpan.FromMilliseconds(200),
            Easing = new CubicEaseInOut(),
            FillMode = FillMode.Forward,
            Children =
            {
                new KeyFrame
                {
                    Cue = new Cue(0d),
                    Setters = { new Setter(RotateTransform.AngleProperty, 0.0) }
                },
                new KeyFrame
                {
                    Cue = new Cue(1d),
                    Setters = { new Setter(RotateTransform.AngleProperty, 360.0) }
                }
            }
        };

        // The task is discarded, so the handler returns without awaiting the spin.
        _ = animation.RunAsync(image);
    }
}
